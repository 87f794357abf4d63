// The module rules that read the database: stored-state checks of a sheet keyed by its own number,
// the count-batch check, the milk-plan check, the customer credit check, and the member-area and
// home-page figures. Needs the SQL Server stand-in running (bash stubs/SqlServer/run.sh start) with
// the tables of db/. Each test writes its rows under keys of its own and deletes them afterwards.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.DomainModules
{
    public class DomainModuleDatabaseTests
    {
        private static void Sql(string sql, params object[] values)
        {
            using (var repository = new EvmetorRepository())
            {
                repository.Database.ExecuteSqlCommand(sql, values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray());
            }
        }

        [Fact]
        public void A_plan_keyed_by_its_own_number_is_changed_only_while_stored_and_open()
        {
            // The validator looks the plan up by its rebate_no: T7R1 is stored and open, T7R2 is
            // approved, and T7R3 has no row.
            var validator = new RebatePlanValidator();
            var plan = new t_rm_rebate_master { rebate_no = "T7R1", rebate_name = "plan" };
            var lines = new List<t_rm_rebate_detail> { new t_rm_rebate_detail { obj_no = "1001" } };
            try
            {
                // One @p0 fills both sheet_no and rebate_no with the same value.
                Sql("INSERT INTO t_rm_rebate_master (sheet_no, rebate_no, approve_flag) VALUES (@p0, @p0, '0')", "T7R1");
                Sql("INSERT INTO t_rm_rebate_master (sheet_no, rebate_no, approve_flag) VALUES (@p0, @p0, '1')", "T7R2");
                string err = null;
                // err serves as the assertion message, so an unexpected refusal shows its reason.
                Assert.True(validator.ValidateBeforeUpdateSave(plan, lines, null, null, null, ref err), err);
                Assert.True(validator.ValidateBeforeDelete("T7R1", ref err), err);
                plan.rebate_no = "T7R2";
                // The same err variable is overwritten by each call. Approving the approved plan
                // and deleting it are each refused with their own message.
                Assert.False(validator.ValidateBeforeApprove(plan, lines, ref err));
                Assert.Equal("单据已审核，不能重复审核！", err);
                Assert.False(validator.ValidateBeforeDelete("T7R2", ref err));
                Assert.Equal("单据已被审核，不允许删除该单据！", err);
                plan.rebate_no = "T7R3";
                // An update of a plan with no stored row is reported as deleted.
                Assert.False(validator.ValidateBeforeUpdateSave(plan, lines, null, null, null, ref err));
                Assert.Equal("单据已被删除，请刷新！", err);
            }
            finally
            {
                Sql("DELETE FROM t_rm_rebate_master WHERE rebate_no LIKE 'T7R%'");
            }
        }

        [Fact]
        public void Count_lines_go_only_into_a_stored_batch_that_is_not_approved()
        {
            var validator = new CRValidator();
            try
            {
                // Two batches for branch 0001: T7PD1 open and T7PD2 approved.
                Sql("INSERT INTO t_im_check_init (sheet_no, branch_no, approve_flag) VALUES ('T7PD1', '0001', '0')");
                Sql("INSERT INTO t_im_check_init (sheet_no, branch_no, approve_flag) VALUES ('T7PD2', '0001', '1')");
                string err = null;
                // The check number is trimmed before the lookup, so " T7PD1 " finds T7PD1. The
                // approved batch is refused with its number in the message, and an unknown number
                // is reported as missing.
                Assert.True(validator.ValidateBeforeBatchInputDetails(new Dictionary<string, object> { { "checkNo", " T7PD1 " } }, ref err), err);
                Assert.False(validator.ValidateBeforeBatchInputDetails(new Dictionary<string, object> { { "checkNo", "T7PD2" } }, ref err));
                Assert.Equal("盘点批号[T7PD2]已审核，不能再录入盘点明细！", err);
                Assert.False(validator.ValidateBeforeBatchInputDetails(new Dictionary<string, object> { { "checkNo", "T7PD9" } }, ref err));
                Assert.Equal("盘点批号[T7PD9]不存在！", err);
            }
            finally
            {
                Sql("DELETE FROM t_im_check_init WHERE sheet_no LIKE 'T7PD%'");
            }
        }

        [Fact]
        public void A_milk_sheet_stops_on_a_paused_or_unknown_plan()
        {
            var validator = new MMValidator();
            try
            {
                // Two plans for one card, the first with plan_state 0 and the second with 1. Their
                // identity ids are read back in insert order.
                Sql("INSERT INTO t_rm_vip_reserve_milk_plan (card_id, plan_state) VALUES ('T7MILK', '0')");
                Sql("INSERT INTO t_rm_vip_reserve_milk_plan (card_id, plan_state) VALUES ('T7MILK', '1')");
                List<int> ids;
                using (var repository = new EvmetorRepository())
                {
                    ids = repository.t_rm_vip_reserve_milk_plan.Where(p => p.card_id == "T7MILK").OrderBy(p => p.id).Select(p => p.id).ToList();
                }
                string err = null;
                var running = new t_wm_sheet_detail_extension { plan_id = ids[0] };
                // A line whose plan_id was never set makes the check return false.
                Assert.False(validator.ValidateMilkPlanFlag(new List<t_wm_sheet_detail_extension> { running, new t_wm_sheet_detail_extension() }, ref err));
                // The paused plan still gives true, but leaves in err a message for the line,
                // counting lines from 1. An unknown id such as -7 likewise gives true with a
                // not-found message.
                Assert.True(validator.ValidateMilkPlanFlag(new List<t_wm_sheet_detail_extension> { running, new t_wm_sheet_detail_extension { plan_id = ids[1] } }, ref err));
                Assert.Equal(string.Format("第2行订奶计划[{0}]已暂停或退订，不能送货！", ids[1]), err);
                Assert.True(validator.ValidateMilkPlanFlag(new List<t_wm_sheet_detail_extension> { new t_wm_sheet_detail_extension { plan_id = -7 } }, ref err));
                Assert.Equal("第1行订奶计划[-7]不存在！", err);
            }
            finally
            {
                Sql("DELETE FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'T7MILK'");
            }
        }

        [Fact]
        public void A_customer_is_over_credit_when_unpaid_sales_less_returns_exceed_the_line()
        {
            var validator = new CustomerValidator();
            try
            {
                // T7C1 has a credit line of 100. Approved sales leave 150 - 20 = 130 unpaid, the
                // approved return takes off 40, leaving 90, and the unapproved sale of 500 is
                // ignored. Adding 10 reaches exactly 100 and is not over, while 10.01 is. T7C2's
                // line of 0 gives false despite 500 unpaid.
                Sql("INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, credit_amt) VALUES ('T7C1', 'C', 100)");
                Sql("INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, credit_amt) VALUES ('T7C2', 'C', 0)");
                Sql("INSERT INTO t_wm_sheet_master (sheet_no, trans_no, supcust_no, approve_flag, sheet_amt, paid_amt) VALUES ('T7SS1', 'SS', 'T7C1', '1', 150, 20)");
                Sql("INSERT INTO t_wm_sheet_master (sheet_no, trans_no, supcust_no, approve_flag, sheet_amt, paid_amt) VALUES ('T7RI1', 'RI', 'T7C1', '1', 40, 0)");
                Sql("INSERT INTO t_wm_sheet_master (sheet_no, trans_no, supcust_no, approve_flag, sheet_amt, paid_amt) VALUES ('T7SS2', 'SS', 'T7C1', '0', 500, 0)");
                Sql("INSERT INTO t_wm_sheet_master (sheet_no, trans_no, supcust_no, approve_flag, sheet_amt, paid_amt) VALUES ('T7SS3', 'SS', 'T7C2', '1', 500, 0)");
                Assert.False(new CustomerValidator().ValidOverCredit("T7C1", 10));
                Assert.True(validator.ValidOverCredit("T7C1", 10.01m));
                Assert.False(validator.ValidOverCredit("T7C2", 1));
            }
            finally
            {
                Sql("DELETE FROM t_wm_sheet_master WHERE sheet_no LIKE 'T7%'");
                Sql("DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE 'T7C%'");
            }
        }

        [Fact]
        public void Members_managed_by_area_see_the_card_types_of_their_area_or_else_those_of_all()
        {
            var settings = new VipSettingService();
            try
            {
                // Card types of class 77 cover branch T701 (class 7701) and the class 7709 passed
                // below, but not T702 (class 7801).
                Sql("INSERT INTO t_bd_branch_info (branch_no, branch_clsno) VALUES ('T701', '7701')");
                Sql("INSERT INTO t_bd_branch_info (branch_no, branch_clsno) VALUES ('T702', '7801')");
                Sql("INSERT INTO t_rm_vip_type (type_id, branch_clsno) VALUES ('T7A', '77')");
                // The type id with a quote checks that quotes are doubled in the returned SQL
                // list.
                Sql("INSERT INTO t_rm_vip_type (type_id, branch_clsno) VALUES ('T7''B', '77')");
                // Without the vip_manage_by_area row the method returns "", meaning no list.
                Assert.Equal("", settings.IsVipManageByAreaActive("1001", "T701", false, null));
                Sql("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('vip_manage_by_area', '1')");
                // The list comes in no fixed order, so it is sorted ordinally first. A quote (39)
                // sorts before "A" (65), which puts 'T7''B' ahead of 'T7A'.
                Assert.Equal("'T7''B','T7A'", string.Join(",", settings.IsVipManageByAreaActive("1001", "T701", false, null).Split(',').OrderBy(t => t, StringComparer.Ordinal)));
                // With true and a class passed, that class is used in place of the branch's own,
                // and 0000 has no row here.
                Assert.Equal("'T7''B','T7A'", string.Join(",", settings.IsVipManageByAreaActive("1001", "0000", true, "7709").Split(',').OrderBy(t => t, StringComparer.Ordinal)));
                string allTypes = settings.IsVipManageByAreaActive("1001", "T702", false, null);
                // T702's class lies outside 77, so the types of that area are left out of its
                // list.
                Assert.DoesNotContain("T7A", allTypes);
            }
            finally
            {
                Sql("DELETE FROM t_sys_system WHERE sys_var_id = 'vip_manage_by_area'");
                Sql("DELETE FROM t_rm_vip_type WHERE type_id LIKE 'T7%'");
                Sql("DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'T70%'");
            }
        }

        [Fact]
        public void Home_page_sales_count_returns_against_sales_and_leave_other_sell_ways_out()
        {
            var home = new TipMessageService();
            DateTime day = new DateTime(2001, 2, 3, 10, 0, 0);
            try
            {
                // T70101 and T70102 begin with T701, while T702 does not. Sell way A is a sale, B
                // a return, and C another way that should not count.
                Sql("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, sell_way, sale_qnty, sale_money, cost_price) VALUES ('T7F1', 1, 'T70101', 'T7I', @p0, 'A', 2, 30, 10)", day);
                Sql("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, sell_way, sale_qnty, sale_money, cost_price) VALUES ('T7F2', 1, 'T70102', 'T7I', @p0, 'B', 1, 15, 10)", day);
                Sql("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, sell_way, sale_qnty, sale_money, cost_price) VALUES ('T7F3', 1, 'T70101', 'T7I', @p0, 'C', 9, 99, 10)", day);
                Sql("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, sell_way, sale_qnty, sale_money, cost_price) VALUES ('T7F4', 1, 'T702', 'T7I', @p0, 'A', 1, 50, 10)", day);
                // Sales less returns give 30 - 15 = 15. Profit is (30 - 2 × 10) - (15 - 1 × 10) =
                // 10 - 5 = 5. The C row and branch T702 are left out.
                SaleStatistic sale = home.SaleStatistics(day.Date, day.Date, "T701");
                Assert.Equal(15m, sale.SaleAmt);
                Assert.Equal(5m, sale.SaleSaleProfitAmt);
                // A day with no rows gives 0, not null.
                Assert.Equal(0m, home.SaleStatistics(day.Date.AddDays(1), day.Date.AddDays(1), "T701").SaleAmt);
            }
            finally
            {
                Sql("DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'T7F%'");
            }
        }

        [Fact]
        public void A_supplier_code_found_exactly_wins_over_partial_matches()
        {
            var supplies = new SupplyService();
            try
            {
                // T7S1 and T7S10 are suppliers (flag S), and T7S11 is a customer (flag C).
                Sql("INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('T7S1', 'S', 'one')");
                Sql("INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('T7S10', 'S', 'ten')");
                Sql("INSERT INTO t_bd_supcust_info (supcust_no, supcust_flag, sup_name) VALUES ('T7S11', 'C', 'customer')");
                // The trailing blank is trimmed, and an exact code match returns that supplier
                // alone. A partial code returns the suppliers matching it, in code order, without
                // the customer.
                Assert.Equal(new[] { "T7S1" }, supplies.GetSuppliesLike("T7S1 ").Select(s => s.supcust_no.Trim()).ToArray());
                Assert.Equal(new[] { "T7S1", "T7S10" }, supplies.GetSuppliesLike("T7S").Select(s => s.supcust_no.Trim()).ToArray());
                // The customer search keeps to flag C, so it returns only T7S11, even though T7S1
                // is an exact supplier code.
                Assert.Equal(new[] { "T7S11" }, new CustomerService().GetCustomersLike("T7S1").Select(s => s.supcust_no.Trim()).ToArray());
            }
            finally
            {
                Sql("DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE 'T7S%'");
            }
        }
    }
}
