// The wholesale (Wsm) sheet validators: what each refuses before a save, and a sheet each accepts.
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Wholesale sheets share one master and line type; each test varies one field through the
    /// builders' named arguments.
    /// </summary>
    public class WsmValidatorTests
    {
        /// <summary>
        /// By default both a customer and a branch are set; passing an empty or null value targets
        /// a single rule.
        /// </summary>
        private static t_wm_sheet_master Wm(string customer = "C01", string branch = "000101")
        {
            return new t_wm_sheet_master { sheet_no = "SS000100000001", branch_no = branch, supcust_no = customer };
        }

        private static t_wm_sheet_detail Line(string item = "1001", decimal? qty = 1)
        {
            return new t_wm_sheet_detail { item_no = item, real_qty = qty, valid_price = 4 };
        }

        [Fact]
        public void SS_needs_the_customer()
        {
            // An empty customer code is refused for SS and focuses supcust_no.
            Refused(new SSValidator(), Wm(customer: ""), Lines(Line()), "客户不能为空！", "supcust_no");
            Accepted(new SSValidator(), Wm(), Lines(Line()));
        }

        [Fact]
        public void SO_refuses_a_line_without_item()
        {
            // A null item code is refused at row index 0, and this message carries no item code in
            // brackets.
            Refused(new SOValidator(), Wm(), Lines(Line(item: null)), "第1行商品编码为空！", "item_no", 0);
            Accepted(new SOValidator(), Wm(), Lines(Line()));
        }

        [Fact]
        public void RI_refuses_a_negative_quantity()
        {
            Refused(new RIValidator(), Wm(), Lines(Line(qty: -3)), "第1行商品[1001]数量不能为负数！", "real_qty", 0);
            Accepted(new RIValidator(), Wm(), Lines(Line()));
        }

        [Fact]
        public void MM_needs_its_branch_but_no_customer()
        {
            // MM refuses a missing branch, yet accepts a null customer below, so it does not
            // require the customer that SS does.
            Refused(new MMValidator(), Wm(branch: null), Lines(Line()), "机构不能为空！", "branch_no");
            Accepted(new MMValidator(), Wm(customer: null), Lines(Line()));
        }
    }
}
