// The processing (Lantelin) sheet validators: what each refuses before a save, and a sheet each accepts.
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Checks the processing sheet validators, fed by the Ms and Line builders except for DC, which
    /// takes a stock-check master and detail. MC is held as IMBValidator, so its refusal and
    /// acceptance run through that contract type. Each test breaks one default: the branch, a
    /// line's item, price or quantity, or the line list itself.
    /// </summary>
    public class LantelinValidatorTests
    {
        private static t_ms_sheet_master Ms(string branch = "000101")
        {
            return new t_ms_sheet_master { sheet_no = "MB000100000001", branch_no = branch };
        }

        private static t_ms_sheet_detail Line(string item = "1001", decimal? qty = 1, decimal? price = 1)
        {
            return new t_ms_sheet_detail { item_no = item, real_qty = qty, valid_price = price };
        }

        [Fact]
        public void MB_needs_its_branch()
        {
            Refused(new MBValidator(), Ms(""), Lines(Line()), "机构不能为空！", "branch_no");
            Accepted(new MBValidator(), Ms(), Lines(Line()));
        }

        [Fact]
        public void MC_is_read_through_the_MB_contract_and_refuses_a_negative_price()
        {
            // This declaration compiles only because MCValidator is assignable to the MB contract.
            IMBValidator validator = new MCValidator();
            Refused(validator, Ms(), Lines(Line(price: -1)), "第1行商品[1001]价格不能为负数！", "valid_price", 0);
            Accepted(validator, Ms(), Lines(Line()));
        }

        [Fact]
        public void MI_refuses_a_negative_quantity()
        {
            Refused(new MIValidator(), Ms(), Lines(Line(qty: -1)), "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            // A null quantity is accepted, so only a set negative value fails.
            Accepted(new MIValidator(), Ms(), Lines(Line(qty: null)));
        }

        [Fact]
        public void MK_needs_lines()
        {
            // Null stands in place of the line list and is refused as having no lines.
            Refused(new MKValidator(), Ms(), null, "单据明细为空，请录入商品！", null);
            Accepted(new MKValidator(), Ms(), Lines(Line()));
        }

        [Fact]
        public void Material_out_and_back_refuse_a_line_without_item()
        {
            Refused(new LliaoOutValidator(), Ms(), Lines(Line(item: "")), "第1行商品编码为空！", "item_no", 0);
            Accepted(new LliaoOutValidator(), Ms(), Lines(Line()));
            // LliaoBack is refused on a null branch while its line is valid.
            Refused(new LliaoBackValidator(), Ms(null), Lines(Line()), "机构不能为空！", "branch_no");
            Accepted(new LliaoBackValidator(), Ms(), Lines(Line()));
        }

        [Fact]
        public void DC_counts_like_CR()
        {
            // check_no is filled alongside sheet_no, so only the negative counted quantity can
            // fail.
            var master = new t_im_check_master { sheet_no = "DC000100000001", branch_no = "000101", check_no = "PD000100000001" };
            Refused(new DCValidator(), master, Lines(new t_im_check_detail { item_no = "1001", real_qty = -2 }),
                "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            Accepted(new DCValidator(), master, Lines(new t_im_check_detail { item_no = "1001", real_qty = 2 }));
        }
    }
}
