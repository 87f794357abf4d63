// The delivery (GARRITIX) sheet validators: what each refuses before a save, and a sheet each accepts.
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Exercises each delivery sheet validator with small builders whose defaults make the accepted
    /// sheet in most tests, so each test overrides one named argument to produce the refusal. Im
    /// and ImLine serve the transfer-style validators on the in-store sheet, Pm and PmLine the DY
    /// and YD sheets, and Zm the ZI and ZR sheets. Refusals go through the shared Refused helper
    /// with the expected message, the focus field and, for line errors, the zero-based row index.
    /// </summary>
    public class GarritixValidatorTests
    {
        /// <summary>
        /// The defaults give two different branches, which the DO and MD acceptances rely on; other
        /// is stored as d_branch_no.
        /// </summary>
        private static t_im_sheet_master Im(string branch = "000101", string other = "000201")
        {
            return new t_im_sheet_master { sheet_no = "DO000100000001", branch_no = branch, d_branch_no = other };
        }

        /// <summary>
        /// Quantity and price are nullable so tests can pass null and show an unset value is not
        /// taken as negative.
        /// </summary>
        private static t_im_sheet_detail ImLine(string item = "1001", decimal? qty = 2, decimal? price = 3)
        {
            return new t_im_sheet_detail { item_no = item, real_qty = qty, valid_price = price };
        }

        private static t_pm_sheet_master Pm(string branch = "000101")
        {
            return new t_pm_sheet_master { sheet_no = "DY000100000001", branch_no = branch, supcust_no = "S01" };
        }

        private static t_pm_sheet_detail PmLine(string item = "1001", decimal? qty = 2, decimal? price = 3)
        {
            return new t_pm_sheet_detail { item_no = item, real_qty = qty, valid_price = price };
        }

        /// <summary>
        /// supplier may be null or blank so ZI and ZR can be refused on supcust_no.
        /// </summary>
        private static t_zm_sheet_master Zm(string supplier = "S01")
        {
            return new t_zm_sheet_master { sheet_no = "ZI000100000001", branch_no = "000101", supcust_no = supplier };
        }

        [Fact]
        public void DO_needs_two_different_branches()
        {
            // Only d_branch_no is overridden, made equal to branch_no.
            Refused(new DOValidator(), Im(other: "000101"), Lines(ImLine()), "调出机构与调入机构不能相同！", "d_branch_no");
            Accepted(new DOValidator(), Im(), Lines(ImLine()));
        }

        [Fact]
        public void AP_needs_the_receiving_branch()
        {
            // A single space is refused as if the field were empty.
            Refused(new APValidator(), Im(other: " "), Lines(ImLine()), "对方机构不能为空！", "d_branch_no");
            Accepted(new APValidator(), Im(), Lines(ImLine()));
        }

        [Fact]
        public void MD_refuses_a_transfer_to_its_own_branch()
        {
            // d_branch_no carries a trailing space, yet MD still refuses it as the same branch, so
            // that space is ignored in the comparison.
            Refused(new MDValidator(), Im("000101", "000101 "), Lines(ImLine()), "调出机构与调入机构不能相同！", "d_branch_no");
            Accepted(new MDValidator(), Im(), Lines(ImLine()));
        }

        [Fact]
        public void TC_needs_the_other_branch()
        {
            Refused(new TCValidator(), Im(other: null), Lines(ImLine()), "对方机构不能为空！", "d_branch_no");
            Accepted(new TCValidator(), Im(), Lines(ImLine()));
        }

        [Fact]
        public void DI_needs_the_source_branch_but_may_stay_in_its_own()
        {
            Refused(new DIValidator(), Im(other: ""), Lines(ImLine()), "对方机构不能为空！", "d_branch_no");
            // DI accepts a sheet whose other branch equals its own, unlike DO and MD.
            Accepted(new DIValidator(), Im("000101", "000101"), Lines(ImLine()));
        }

        [Fact]
        public void CH_needs_its_branch()
        {
            Refused(new CHValidator(), Im(branch: ""), Lines(ImLine()), "机构不能为空！", "branch_no");
            Accepted(new CHValidator(), Im(), Lines(ImLine()));
        }

        [Fact]
        public void TA_refuses_a_sheet_without_lines()
        {
            Refused(new TAValidator(), Im(), Lines<t_im_sheet_detail>(), "单据明细为空，请录入商品！", null);
            Accepted(new TAValidator(), Im(), Lines(ImLine()));
        }

        [Fact]
        public void TI_refuses_a_line_without_item()
        {
            // The second line's item is a space, so the message counts row 2 and the expected
            // index is 1.
            Refused(new TIValidator(), Im(), Lines(ImLine(), ImLine(item: " ")), "第2行商品编码为空！", "item_no", 1);
            Accepted(new TIValidator(), Im(), Lines(ImLine(), ImLine("1002")));
        }

        [Fact]
        public void TN_refuses_a_negative_quantity_but_keeps_zero_lines()
        {
            Refused(new TNValidator(), Im(), Lines(ImLine(qty: -1)), "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            // Zero quantity is accepted; only values below zero fail.
            Accepted(new TNValidator(), Im(), Lines(ImLine(qty: 0)));
        }

        [Fact]
        public void TO_refuses_a_negative_price()
        {
            // One cent below zero is enough to refuse, and the acceptance below leaves the price
            // null.
            Refused(new TOValidator(), Im(), Lines(ImLine(price: -0.01m)), "第1行商品[1001]价格不能为负数！", "valid_price", 0);
            Accepted(new TOValidator(), Im(), Lines(ImLine(price: null)));
        }

        [Fact]
        public void TY_needs_its_branch()
        {
            Refused(new TYValidator(), Im(branch: null), Lines(ImLine()), "机构不能为空！", "branch_no");
            // TY accepts a missing other branch, so only branch_no is required of it here.
            Accepted(new TYValidator(), Im(other: null), Lines(ImLine()));
        }

        [Fact]
        public void DY_needs_item_lines()
        {
            // A null line list is refused with the same message an empty list gets elsewhere.
            Refused(new DYValidator(), Pm(), null, "单据明细为空，请录入商品！", null);
            Accepted(new DYValidator(), Pm(), Lines(PmLine()));
        }

        [Fact]
        public void YD_refuses_a_negative_quantity()
        {
            Refused(new YDValidator(), Pm(), Lines(PmLine(qty: -2)), "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            Accepted(new YDValidator(), Pm(), Lines(PmLine()));
        }

        [Fact]
        public void ZI_and_ZR_need_the_supplier()
        {
            // The accepted line has a zero price, so zero is allowed for these sheets.
            var line = new t_zm_sheet_detail { item_no = "1001", real_qty = 1, valid_price = 0 };
            Refused(new ZIValidator(), Zm(" "), Lines(line), "供应商不能为空！", "supcust_no");
            Accepted(new ZIValidator(), Zm(), Lines(line));
            Refused(new ZRValidator(), Zm(null), Lines(line), "供应商不能为空！", "supcust_no");
            Accepted(new ZRValidator(), Zm(), Lines(line));
        }

        [Fact]
        public void Picking_lists_refuse_a_negative_quantity_and_have_no_price()
        {
            var master = new t_jh_sheet_master { sheet_no = "JH000100000001", branch_no = "000101" };
            // Only the item and quantity are set; the negative quantity is refused with the item
            // in the message.
            Refused(new FruitPickingListValidator(), master, Lines(new t_jh_sheet_detail { item_no = "1001", real_qty = -1 }),
                "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            Accepted(new FruitPickingListValidator(), master, Lines(new t_jh_sheet_detail { item_no = "1001", real_qty = 5 }));
        }
    }
}
