// The validators of the price (Prc, Bas) and retail (Rtm) sheets: what each refuses before a save,
// and a sheet each accepts.
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Covers the price, base and retail validators; most tests go through the shared Refused and
    /// Accepted helpers, while the delivery plan test calls the validator's typed methods directly
    /// and asserts the error text and the FocusHelper field itself. PX and PA are held through
    /// their contract interfaces, and PX's price lookup is also called with an empty item list.
    /// Each refusal is paired with an acceptance that changes one value.
    /// </summary>
    public class OtherModuleValidatorTests
    {
        /// <summary>
        /// Fixed reference day; periods are built from it so only their length and order matter.
        /// </summary>
        private static readonly DateTime May1 = new DateTime(2024, 5, 1);

        [Fact]
        public void DM_refuses_a_negative_limit()
        {
            var master = new t_dm_sheet_master { sheet_no = "DM000100000001", start_date = May1, end_date = May1.AddDays(7) };
            Refused(new DMValidator(), master, Lines(new t_dm_sheet_detail { item_no = "1001", spec_saleprice = 1, limit_qty = -1 }),
                "第1行商品[1001]数量不能为负数！", "limit_qty", 0);
            // A zero limit is accepted, so only values below zero fail.
            Accepted(new DMValidator(), master, Lines(new t_dm_sheet_detail { item_no = "1001", spec_saleprice = 1, limit_qty = 0 }));
        }

        [Fact]
        public void A_delivery_plan_checks_its_own_lines_through_the_typed_overloads()
        {
            var validator = new PDeliveryValidator();
            var master = new t_pd_sheet_master { sheet_no = "PD000100000001", start_date = May1, end_date = May1 };
            // err is passed by ref and filled by the validator on failure; it is reset to null
            // before each later call so each assertion reads that call's message.
            string err = null;
            // The helper is handed to the failing check and reports, through FieldName, the field
            // it points at.
            var focus = new FocusHelper();
            Assert.False(validator.ValidateBeforeNewSave(master, new List<t_pd_sheet_detail> { new t_pd_sheet_detail { item_no = "1001", scheme_price = -1 } }, ref err, focus));
            Assert.Equal("第1行商品[1001]价格不能为负数！", err);
            Assert.Equal("scheme_price", focus.FieldName);
            err = null;
            // Approval is refused for an empty line list; no focus helper is passed to this call.
            Assert.False(validator.ValidateBeforeApprove(master, new List<t_pd_sheet_detail>(), ref err));
            Assert.Equal("单据明细为空，请录入商品！", err);
            err = null;
            // This call omits the focus helper, and err is passed as the assertion message so a
            // failure shows the validator's text.
            Assert.True(validator.ValidateBeforeNewSave(master, new List<t_pd_sheet_detail> { new t_pd_sheet_detail { item_no = "1001", scheme_price = 2 } }, ref err), err);
        }

        [Fact]
        public void PX_refuses_a_negative_new_price()
        {
            IPXValidator validator = new PXValidator();
            var master = new t_pc_price_flow_master { sheet_no = "PX000100000001", branch_no = "000101" };
            Refused(validator, master, Lines(new t_pc_price_flow_detail { item_no = "1001", new_price = -3 }), "第1行商品[1001]价格不能为负数！", "new_price", 0);
            Accepted(validator, master, Lines(new t_pc_price_flow_detail { item_no = "1001", new_price = 3 }));
            // An empty item list yields an empty price list for the branch.
            Assert.Empty(validator.GetPXPriceList(new List<string>(), "000101"));
        }

        [Fact]
        public void PA_rules_name_the_price_they_set()
        {
            IPAValidator validator = new PAValidator();
            var master = new t_pc_price_auto_master { sheet_no = "PA000100000001", branch_no = "000101", start_date = May1, end_date = May1 };
            Refused(validator, master, Lines(new t_pc_price_auto_detail { item_no = "1001" }), "第1行价格类型为空！", "price_type", 0);
            // The accepted line sets price_type but no item_no, so PA does not require an item on
            // its lines.
            Accepted(validator, master, Lines(new t_pc_price_auto_detail { price_type = "2" }));
        }

        [Fact]
        public void AO_lines_name_their_fee()
        {
            var master = new t_fm_cash_master { sheet_no = "AO000100000001", branch_no = "000101" };
            Refused(new AOValidator(), master, Lines(new t_fm_cash_detail { fee_amount = 5 }), "第1行费用项目为空！", "fee_code", 0);
            // A negative fee_amount passes, so only the missing fee_code is refused here.
            Accepted(new AOValidator(), master, Lines(new t_fm_cash_detail { fee_code = "01", fee_amount = -5 }));
        }

        [Fact]
        public void JK_refuses_a_negative_pay_in()
        {
            var master = new t_rm_payin_master { sheet_no = "JK000100000001", branch_no = "000101" };
            // pay_way is set, so the negative amount is the only fault.
            Refused(new JKValidator(), master, Lines(new t_rm_payin_detail { pay_way = "RMB", amount = -1 }), "第1行金额不能为负数！", "amount", 0);
            Accepted(new JKValidator(), master, Lines(new t_rm_payin_detail { pay_way = "RMB", amount = 100 }));
        }
    }
}
