// The member (Vip) sheet and plan validators: what each refuses before a save, and a sheet each accepts.
using System;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Prm.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;
using static EVMETOR.ESHOP5.Tests.DomainModules.SheetCheck;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    /// <summary>
    /// Same pattern as the stock tests: one fault per Refused call, then a sheet with the fault
    /// removed passes Accepted.
    /// </summary>
    public class VipValidatorTests
    {
        /// <summary>
        /// A fixed date, so the period checks do not depend on the day the tests run.
        /// </summary>
        private static readonly DateTime May1 = new DateTime(2024, 5, 1);

        [Fact]
        public void Conversion_sheets_need_the_member_card()
        {
            // No card_id on the master: both CC and CF refuse it with the same message and field
            // before any line rule is reached.
            var master = new t_rm_tend_vip_conver_master { sheet_no = "CC000100000001", branch_no = "000101" };
            var line = new t_rm_tend_vip_conver_detail { item_no = "1001", real_qty = 1, sale_price = 2 };
            Refused(new CCValidator(), master, Lines(line), "会员卡号不能为空！", "card_id");
            Refused(new CFValidator(), master, Lines(line), "会员卡号不能为空！", "card_id");
            master.card_id = "V001";
            Accepted(new CCValidator(), master, Lines(line));
            Refused(new CFValidator(), master, Lines(new t_rm_tend_vip_conver_detail { item_no = "1001", sale_price = -2 }),
                "第1行商品[1001]价格不能为负数！", "sale_price", 0);
            Accepted(new CFValidator(), master, Lines(line));
        }

        [Fact]
        public void VF_refuses_a_negative_fee()
        {
            // card_id is filled here, so the negative fee on the line is the only fault left to
            // find.
            var master = new t_vf_sheet_master { sheet_no = "VF000100000001", branch_no = "000101", card_id = "V001" };
            Refused(new VFValidator(), master, Lines(new t_vf_sheet_detail { charge_no = "01", fee_amount = -1 }), "第1行金额不能为负数！", "fee_amount", 0);
            Accepted(new VFValidator(), master, Lines(new t_vf_sheet_detail { charge_no = "01", fee_amount = 1 }));
        }

        [Fact]
        public void PL_refuses_a_negative_plus_price()
        {
            // Start and end are the same day; the accepted sheet below shows a one-day period is
            // not refused.
            var master = new t_rm_vip_plusmaster { sheet_no = "PL000100000001", branch_no = "000101", start_date = May1, end_date = May1 };
            Refused(new PLValidator(), master, Lines(new t_rm_vip_plusdetail { item_no = "1001", plus_price = -1 }),
                "第1行商品[1001]价格不能为负数！", "plus_price", 0);
            Accepted(new PLValidator(), master, Lines(new t_rm_vip_plusdetail { item_no = "1001", plus_price = 1 }));
        }

        [Fact]
        public void Communication_records_name_their_plan_and_members()
        {
            // The variable is typed by the communication interface and passed to the
            // ISheetValidator asserts, so that interface must extend ISheetValidator with the same
            // type arguments.
            ICommunicationValidator<t_vip_ta_flow_master, t_vip_ta_flow_detail> validator = new ComRegValidator();
            var master = new t_vip_ta_flow_master { sheet_no = "TA000100000001" };
            Refused(validator, master, Lines(new t_vip_ta_flow_detail { card_id = "V001" }), "沟通计划不能为空！", "plan_no");
            master.plan_no = "P01";
            // The plan is set now, and a line with no card_id is refused on card_id at row 0.
            Refused(validator, master, Lines(new t_vip_ta_flow_detail()), "第1行会员卡号为空！", "card_id", 0);
            Accepted(validator, master, Lines(new t_vip_ta_flow_detail { card_id = "V001" }));
        }

        [Fact]
        public void Communication_plans_need_a_name_and_a_proper_period()
        {
            ICommunicationValidator<t_vip_gt_plan_master, t_vip_gt_plan_detail> validator = new ComPlanValidator();
            // The end date is three days before the begin date, and the focus goes to end_date
            // rather than begin_date.
            var master = new t_vip_gt_plan_master { plan_no = "P01", plan_name = "call", begin_date = May1, end_date = May1.AddDays(-3) };
            var line = new t_vip_gt_plan_detail { card_id = "V001" };
            Refused(validator, master, Lines(line), "开始日期不能大于结束日期！", "end_date");
            // A null end date passes, so a plan without an end is not checked against its start.
            master.end_date = null;
            Accepted(validator, master, Lines(line));
        }

        [Fact]
        public void Service_packages_refuse_a_negative_count()
        {
            // The head is complete, so the -1 server_qty on the first line is the only fault.
            var master = new t_rm_vip_packageinfo { package_no = "K01", branch_no = "000101", package_name = "wash" };
            Refused(new JiCiPackageValidator(), master, Lines(new t_rm_vip_packageinfo_detail { server_no = "S1", server_qty = -1 }),
                "第1行次数不能为负数！", "server_qty", 0);
            Accepted(new JiCiPackageValidator(), master, Lines(new t_rm_vip_packageinfo_detail { server_no = "S1", server_qty = 3, consum_amt = 9 }));
        }

        [Fact]
        public void Birthday_plans_need_a_name()
        {
            // A single space counts as an empty name, and an empty detail list is not refused for
            // this plan.
            var master = new t_vip_birthday_plan_master { plan_no = "B01", plan_name = " " };
            Refused(new VBValidator(), master, Lines<t_vip_birthday_plan_detail>(), "方案名称不能为空！", "plan_name");
            master.plan_name = "birthday";
            Accepted(new VBValidator(), master, Lines<t_vip_birthday_plan_detail>());
        }

        [Fact]
        public void ZS_needs_its_plan_and_member_lines()
        {
            // No plan_no on the master; once it is set, the negative real_qty on a member line
            // becomes the refusal.
            var master = new t_rm_vipmmzs_master { sheet_no = "ZS000100000001" };
            var line = new t_rm_vipmmzs_detail { card_id = "V001", real_qty = 1 };
            Refused(new ZSValidator(), master, Lines(line), "方案不能为空！", "plan_no");
            master.plan_no = "P01";
            Refused(new ZSValidator(), master, Lines(new t_rm_vipmmzs_detail { card_id = "V001", real_qty = -1 }), "第1行数量不能为负数！", "real_qty", 0);
            Accepted(new ZSValidator(), master, Lines(line));
        }
    }
}
