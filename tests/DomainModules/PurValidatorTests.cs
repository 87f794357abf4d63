// The purchase (Pur) sheet validators: what each refuses before a save, and a sheet each accepts.
using System;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Checks the purchase sheet validators with Pm and Line builders whose defaults give an
    /// accepted sheet, each test overriding one argument to get the refusal. ZO and PF build their
    /// own masters: ZO has no supplier and still passes, and PF reuses one master across three
    /// calls, changing its end between them.
    /// </summary>
    public class PurValidatorTests
    {
        private static t_pm_sheet_master Pm(string supplier = "S01", string branch = "000101")
        {
            return new t_pm_sheet_master { sheet_no = "PI000100000001", branch_no = branch, supcust_no = supplier };
        }

        /// <summary>
        /// Every line uses the same item, which is why the price message expects that item number
        /// in brackets.
        /// </summary>
        private static t_pm_sheet_detail Line(decimal? qty = 1, decimal? price = 2)
        {
            return new t_pm_sheet_detail { item_no = "1001", real_qty = qty, valid_price = price };
        }

        [Fact]
        public void PI_needs_the_supplier()
        {
            Refused(new PIValidator(), Pm(supplier: ""), Lines(Line()), "供应商不能为空！", "supcust_no");
            Accepted(new PIValidator(), Pm(), Lines(Line()));
        }

        [Fact]
        public void PO_needs_the_branch()
        {
            // A space-only branch is refused, and the acceptance uses a zero quantity, which also
            // passes.
            Refused(new POValidator(), Pm(branch: " "), Lines(Line()), "机构不能为空！", "branch_no");
            Accepted(new POValidator(), Pm(), Lines(Line(qty: 0)));
        }

        [Fact]
        public void RO_refuses_a_negative_return_price()
        {
            Refused(new ROValidator(), Pm(), Lines(Line(price: -1)), "第1行商品[1001]价格不能为负数！", "valid_price", 0);
            Accepted(new ROValidator(), Pm(), Lines(Line()));
        }

        [Fact]
        public void YX_needs_the_supplier()
        {
            Refused(new YXValidator(), Pm(supplier: null), Lines(Line()), "供应商不能为空！", "supcust_no");
            Accepted(new YXValidator(), Pm(), Lines(Line()));
        }

        [Fact]
        public void ZO_needs_no_supplier_but_lines()
        {
            // No supplier is set, so the refusal and the acceptance both show ZO checks only its
            // lines here.
            var master = new t_zm_sheet_master { sheet_no = "ZO000100000001", branch_no = "000101" };
            Refused(new ZOValidator(), master, Lines<t_zm_sheet_detail>(), "单据明细为空，请录入商品！", null);
            Accepted(new ZOValidator(), master, Lines(new t_zm_sheet_detail { item_no = "1001", real_qty = 1 }));
        }

        [Fact]
        public void PF_refuses_a_period_that_ends_before_it_starts_and_a_negative_new_price()
        {
            // End is one day before start, so the first call fails on end_date.
            var master = new t_pf_sheet_master { sheet_no = "PF000100000001", supcust_no = "S01",
                start_date = new DateTime(2024, 5, 2), end_date = new DateTime(2024, 5, 1) };
            var line = new t_pf_sheet_detail { item_no = "1001", new_price = 5 };
            Refused(new PFValidator(), master, Lines(line), "开始日期不能大于结束日期！", "end_date");
            // End is now eight hours after start on the same day, so the period passes and the
            // fresh line's negative price becomes the failure.
            master.end_date = new DateTime(2024, 5, 2, 8, 0, 0);
            Refused(new PFValidator(), master, Lines(new t_pf_sheet_detail { item_no = "1001", new_price = -5 }),
                "第1行商品[1001]价格不能为负数！", "new_price", 0);
            // The original line with a positive new_price is accepted under the corrected period.
            Accepted(new PFValidator(), master, Lines(line));
        }
    }
}
