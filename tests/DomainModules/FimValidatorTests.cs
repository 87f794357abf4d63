// The finance (Fim) sheet validators: what each refuses before a save, and a sheet each accepts.
using System;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Drives each finance sheet validator through the shared Refused and Accepted helpers, usually
    /// refusing a master-and-lines pair first and then accepting it once one field is repaired.
    /// Several tests change one master object between calls, so each call's outcome depends on the
    /// assignments above it, and the same master is often handed to more than one validator. A
    /// refusal passes the expected message, the field the focus should land on and, for line
    /// errors, a zero-based row index, while the message counts rows from one.
    /// </summary>
    public class FimValidatorTests
    {
        /// <summary>
        /// Fixed reference day for the period tests; start and end are set relative to it, so only
        /// their order matters and the sheets stay deterministic.
        /// </summary>
        private static readonly DateTime May1 = new DateTime(2024, 5, 1);

        [Fact]
        public void CP_and_DP_need_the_supplier_and_a_line()
        {
            // The supplier is blank while the line is complete, so the supplier check is the only
            // thing that can fail for CP.
            var master = new t_fm_recpay_gx_master { sheet_no = "CP000100000001", branch_no = "000101", sup_no = "" };
            var line = new t_fm_recpay_detail { voucher_no = "PI000100000001", sheet_amt = 10 };
            Refused(new CPValidator(), master, Lines(line), "供应商不能为空！", "sup_no");
            // Repairing the same master lets the next three calls reuse it; with the supplier set,
            // DP's refusal below can only come from the empty line list.
            master.sup_no = "S01";
            Accepted(new CPValidator(), master, Lines(line));
            // An empty list is refused with null as the expected field, as there is no header
            // field or row to point at.
            Refused(new DPValidator(), master, Lines<t_fm_recpay_detail>(), "单据明细为空，请录入商品！", null);
            Accepted(new DPValidator(), master, Lines(line));
        }

        [Fact]
        public void Joint_operation_sheets_need_a_period_that_does_not_end_before_it_starts()
        {
            // End is one day before start, so each joint-operation validator must refuse on
            // end_date; LY and DX take the same line type, while DZ takes its own.
            var master = new t_fm_recpay_ly_master { sheet_no = "LY000100000001", branch_no = "000101", sup_no = "S01",
                start_date = May1, end_date = May1.AddDays(-1) };
            var lyLine = new t_fm_recpay_ly_detail { item_no = "1001" };
            Refused(new LYValidator(), master, Lines(lyLine), "开始日期不能大于结束日期！", "end_date");
            Refused(new DXValidator(), master, Lines(lyLine), "开始日期不能大于结束日期！", "end_date");
            Refused(new DZValidator(), master, Lines(new t_fm_recpay_dz_detail { item_no = "1001" }), "开始日期不能大于结束日期！", "end_date");
            // Equal start and end is accepted, so only an end strictly before the start fails.
            master.end_date = May1;
            Accepted(new LYValidator(), master, Lines(lyLine));
            Accepted(new DXValidator(), master, Lines(lyLine));
            Accepted(new DZValidator(), master, Lines(new t_fm_recpay_dz_detail { item_no = "1001" }));
        }

        [Fact]
        public void DX_and_DZ_lines_name_their_item()
        {
            // No period is set on this master, so any refusal comes from the line: DX gets a line
            // whose item_no is null, and DZ gets a single space, which is also treated as empty.
            var master = new t_fm_recpay_ly_master { sheet_no = "DX000100000001", branch_no = "000101", sup_no = "S01" };
            Refused(new DXValidator(), master, Lines(new t_fm_recpay_ly_detail()), "第1行商品编码为空！", "item_no", 0);
            Refused(new DZValidator(), master, Lines(new t_fm_recpay_dz_detail { item_no = " " }), "第1行商品编码为空！", "item_no", 0);
        }

        [Fact]
        public void Charge_sheets_name_the_charge_of_each_line()
        {
            var master = new t_fm_charge_master { sheet_no = "HB000100000001", branch_no = "000101", supcust_no = "S01" };
            // The first line is valid and the second lacks charge_no, so the message counts row 2
            // while the expected row index is 1.
            Refused(new HBValidator(), master, Lines(new t_fm_charge_detail { charge_no = "01" }, new t_fm_charge_detail()),
                "第2行费用项目为空！", "charge_no", 1);
            // A negative sub_amt is accepted, so HB does not refuse that amount for its sign.
            Accepted(new HBValidator(), master, Lines(new t_fm_charge_detail { charge_no = "01", sub_amt = -5 }));
            // Clearing supcust_no on the shared master turns the same sheet into an FG refusal; it
            // is set again before the FG acceptance.
            master.supcust_no = null;
            Refused(new FGValidator(), master, Lines(new t_fm_charge_detail { charge_no = "01" }), "供应商不能为空！", "supcust_no");
            master.supcust_no = "S01";
            Accepted(new FGValidator(), master, Lines(new t_fm_charge_detail { charge_no = "01" }));
        }

        [Fact]
        public void Sharing_sheets_need_their_party_and_a_line()
        {
            var master = new t_fm_recpay_ft_master { sheet_no = "FS000100000001", branch_no = "000101" };
            var line = new t_fm_recpay_ft_detail { share_amt = 3 };
            // With supcust_no unset, FS refuses but FB accepts the same sheet, so the party rule
            // belongs to FS; FB is refused below on branch_no instead.
            Refused(new FSValidator(), master, Lines(line), "供应商不能为空！", "supcust_no");
            Accepted(new FBValidator(), master, Lines(line));
            master.supcust_no = "S01";
            Accepted(new FSValidator(), master, Lines(line));
            // The master now has a supplier but an empty branch, which FB refuses.
            master.branch_no = "";
            Refused(new FBValidator(), master, Lines(line), "机构不能为空！", "branch_no");
        }

        [Fact]
        public void KB_refuses_a_negative_new_price()
        {
            var master = new t_kb_sheet_master { sheet_no = "KB000100000001", branch_no = "000101", supcust_no = "S01" };
            // The message carries the line's item number in brackets as well as its row.
            Refused(new KBValidator(), master, Lines(new t_kb_sheet_detail { item_no = "1001", new_price = -1 }),
                "第1行商品[1001]价格不能为负数！", "new_price", 0);
            // A negative kb_qty passes, so KB does not refuse that quantity for its sign.
            Accepted(new KBValidator(), master, Lines(new t_kb_sheet_detail { item_no = "1001", new_price = 1, kb_qty = -2 }));
        }

        [Fact]
        public void Receipts_and_payments_need_the_trading_partner()
        {
            // No branch is set on this master, yet all three validators accept once supcust_no is
            // filled, so none of them requires a branch for this sheet.
            var master = new t_fm_recpay_master { sheet_no = "RP000100000001" };
            // The negative line amount stays in every call, so the acceptances show these
            // validators allow it.
            var line = new t_fm_recpay_detail { sheet_amt = -10 };
            Refused(new RPValidator(), master, Lines(line), "往来单位不能为空！", "supcust_no");
            Refused(new RVValidator(), master, Lines(line), "往来单位不能为空！", "supcust_no");
            Refused(new ZPValidator(), master, Lines(line), "往来单位不能为空！", "supcust_no");
            master.supcust_no = "S01";
            Accepted(new RPValidator(), master, Lines(line));
            Accepted(new RVValidator(), master, Lines(line));
            Accepted(new ZPValidator(), master, Lines(line));
        }

        [Fact]
        public void GF_refuses_a_negative_rebate_rate()
        {
            // Begin and end fall on the same day, which passes, leaving the rebate rate as the
            // only failing value.
            var master = new t_fm_rebate_master { sheet_no = "GF000100000001", branch_no = "000101", begin_date = May1, end_date = May1 };
            Refused(new GFValidator(), master, Lines(new t_fm_rebate_detail { item_no = "1001", rebate_rate = -0.1m }),
                "第1行返利比例不能为负数！", "rebate_rate", 0);
            Accepted(new GFValidator(), master, Lines(new t_fm_rebate_detail { item_no = "1001", rebate_rate = 0.1m }));
        }

        [Fact]
        public void Rebate_plans_name_the_object_of_each_line()
        {
            // The plan is keyed by rebate_no and rebate_name rather than a sheet number and
            // branch, with a thirty-day period that passes.
            var master = new t_rm_rebate_master { rebate_no = "R01", rebate_name = "plan", begin_date = May1, end_date = May1.AddDays(30) };
            // A line with obj_type but no obj_no is refused on obj_no; the next call names an
            // object but gives it a negative branch_rate.
            Refused(new RebatePlanValidator(), master, Lines(new t_rm_rebate_detail { obj_type = "0" }), "第1行返利对象为空！", "obj_no", 0);
            Refused(new RebatePlanValidator(), master, Lines(new t_rm_rebate_detail { obj_no = "1001", branch_rate = -1 }),
                "第1行返利比例不能为负数！", "branch_rate", 0);
            // A reg_rate of 1 with branch_rate left unset is accepted.
            Accepted(new RebatePlanValidator(), master, Lines(new t_rm_rebate_detail { obj_no = "1001", reg_rate = 1 }));
        }
    }
}
