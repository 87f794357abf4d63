// The history of the member repurchase plans (db/40_procs_VipAnalysis.sql), run by the statement of
// VipRepurchaseMarketingJob.ProcHistoryData. The job itself runs it only with its value-added function on (vafunc_19),
// which stays off here: tests/Timingtask shows the job refusing; this runs the job's statement on the plan and sales
// it makes. Rows are made under keys of the test's own (TJRP...) and removed afterwards.
using System;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.VipAnalysis
{
    public class RepurchaseHistoryTests
    {
        /// <summary>
        /// Child rows go before the rows they refer to: plan flows, coupons and services before the
        /// plan master, issued coupons before their definition, and members last. The same list
        /// runs before and after the test.
        /// </summary>
        private static void Clean()
        {
            foreach (string sql in new[]
            {
                "DELETE FROM t_vip_repurchase_plan_flow WHERE plan_no = 'TJRP0001'",
                "DELETE FROM t_vip_repurchase_plan_cert WHERE plan_no = 'TJRP0001'",
                "DELETE FROM t_vip_repurchase_plan_jc WHERE plan_no = 'TJRP0001'",
                "DELETE FROM t_vip_repurchase_plan_master WHERE plan_no = 'TJRP0001'",
                "DELETE FROM t_rm_gift_certificate WHERE cert_code = 'TJRPC1'",
                "DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'TJRPC1'",
                "DELETE FROM t_rm_vip_stored WHERE card_id LIKE 'TJRP%'",
                "DELETE FROM t_rm_vip_storedinfo WHERE server_no = 'TJRPS1'",
                "DELETE FROM t_rm_vip_acclist WHERE card_id LIKE 'TJRP%'",
                "DELETE FROM t_rm_vip_savelist WHERE card_id LIKE 'TJRP%'",
                "DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'TJRPF%'",
                "DELETE FROM t_rm_vip_info WHERE card_id LIKE 'TJRP%'"
            })
                TestDb.Exec(sql);
        }

        [Fact]
        public void Members_whose_sales_at_the_plan_stores_reach_its_count_get_its_points_value_coupons_and_services_once()
        {
            // Cleaning first means the counts and Single checks below see only this run's rows.
            Clean();
            try
            {
                DateTime now = DateTime.Now;
                // The plan is approved and active from ten days back to ten days ahead. It is for
                // card type TJ at stores TJ01 and TJ02, needs 2 purchases, and gives 50 points, 30
                // stored value, coupons and services.
                TestDb.Exec("INSERT INTO t_vip_repurchase_plan_master (plan_no, plan_name, approve_flag, begin_date, end_date, vip_type, branch_list, purchase_num,"
                    + " chk_acc, send_acc, chk_amt, send_amt, chk_cert, chk_jc, confirm_man) VALUES ('TJRP0001', 'repurchase', '1', @b, @e, 'TJ', 'TJ01|TJ02', 2,"
                    + " '1', '50', 1, 30, '1', '1', '1001')", "@b", now.AddDays(-10), "@e", now.AddDays(10));
                TestDb.Exec("INSERT INTO t_rm_giftcert_baseinfo (cert_code, cert_amt, cert_type, validity_type, end_date) VALUES ('TJRPC1', 10, '0', '1', @e)", "@e", now.Date.AddDays(30));
                TestDb.Exec("INSERT INTO t_vip_repurchase_plan_cert (plan_no, cert_code, send_num) VALUES ('TJRP0001', 'TJRPC1', 2)");
                TestDb.Exec("INSERT INTO t_rm_vip_storedinfo (server_no, server_id, server_name, consum_count, valid_days, stop_flag, stored_flag, branch_no)"
                    + " VALUES ('TJRPS1', '01', 'wash', 5, 30, '0', '0', 'ALL')");
                TestDb.Exec("INSERT INTO t_vip_repurchase_plan_jc (plan_no, jc_plan_no, branch_no) VALUES ('TJRP0001', 'TJRPS1', 'TJ01')");
                // TJRP0001 buys three times at the plan's stores (TJ0201 is a store of TJ02); TJRP0002 once there and once
                // elsewhere; TJRP0003 twice there but holds another card type.
                foreach (var member in new[] { Tuple.Create("TJRP0001", "TJ"), Tuple.Create("TJRP0002", "TJ"), Tuple.Create("TJRP0003", "TX") })
                    TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_no, card_type, card_status, vip_name, acc_num, dec_num, residual_amt) VALUES (@c, @c, @t, '0', @c, 100, 20, @r)",
                        "@c", member.Item1, "@t", member.Item2, "@r", LockOper.AmountEncrypt(5m));
                // Each tuple holds the sale's flow number, card, store and day offset from now.
                var sales = new[]
                {
                    Tuple.Create("TJRPF1", "TJRP0001", "TJ01", -5), Tuple.Create("TJRPF2", "TJRP0001", "TJ0201", -4), Tuple.Create("TJRPF3", "TJRP0001", "TJ01", -3),
                    Tuple.Create("TJRPF4", "TJRP0002", "TJ01", -5), Tuple.Create("TJRPF5", "TJRP0002", "TJ09", -4),
                    Tuple.Create("TJRPF6", "TJRP0003", "TJ01", -5), Tuple.Create("TJRPF7", "TJRP0003", "TJ01", -4)
                };
                // Each sale gets two lines under one flow number. Since the reward falls on
                // TJRPF2, two lines of one flow count as one purchase. Otherwise TJRPF1 alone
                // would reach the count of 2.
                foreach (var sale in sales)
                    for (int line = 1; line <= 2; line++)
                        TestDb.Exec("INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, branch_no, oper_date, sell_way, sale_money) VALUES (@f, @l, @c, @b, @d, 'A', 10)",
                            "@f", sale.Item1, "@l", line, "@c", sale.Item2, "@b", sale.Item3, "@d", now.AddDays(sale.Item4));

                // The second run must give nothing more; the Single checks on flow, points, ledger
                // and service rows prove this.
                TestDb.Exec("exec pr_vip_repurchase_plan_flow_proc");
                TestDb.Exec("exec pr_vip_repurchase_plan_flow_proc");

                DataTable flow = TestDb.Table("SELECT card_id, flow_no, branch_no, send_no FROM t_vip_repurchase_plan_flow WHERE plan_no = 'TJRP0001'");
                DataRow rewarded = Assert.Single(flow.Rows.Cast<DataRow>());
                Assert.Equal("TJRP0001", rewarded["card_id"]);
                Assert.Equal("TJRPF2", rewarded["flow_no"]);
                string sendNo = (string)rewarded["send_no"];

                DataRow vip = TestDb.Table("SELECT acc_num, residual_amt FROM t_rm_vip_info WHERE card_id = 'TJRP0001'").Rows[0];
                // 100 + 50 points gives 150, and the encoded balance goes from 5 to 35 with the
                // plan's 30. The points row's remain_acc of 130 equals 150 minus the member's
                // dec_num of 20.
                Assert.Equal(150m, Convert.ToDecimal(vip["acc_num"]));
                Assert.Equal(35m, LockOper.AmountDecrypt((string)vip["residual_amt"]));
                DataRow points = TestDb.Table("SELECT acc_num, remain_acc, oper_type FROM t_rm_vip_acclist WHERE card_id LIKE 'TJRP%'").Rows.Cast<DataRow>().Single();
                Assert.Equal(50m, Convert.ToDecimal(points["acc_num"]));
                Assert.Equal(130m, Convert.ToDecimal(points["remain_acc"]));
                DataRow value = TestDb.Table("SELECT flow_no, consum_amt, remain_amt FROM t_rm_vip_savelist WHERE card_id LIKE 'TJRP%'").Rows.Cast<DataRow>().Single();
                Assert.Equal(sendNo, value["flow_no"]);
                Assert.Equal(35m, Convert.ToDecimal(value["remain_amt"]));

                DataTable coupons = TestDb.Table("SELECT card_id, gift_money, status, send_flowno FROM t_rm_gift_certificate WHERE cert_code = 'TJRPC1'");
                // The plan sends two of coupon TJRPC1, so two rows of 10 each, both tied to the
                // rewarding sale.
                Assert.Equal(2, coupons.Rows.Count);
                Assert.All(coupons.Rows.Cast<DataRow>(), c =>
                {
                    Assert.Equal("TJRP0001", c["card_id"]);
                    Assert.Equal(10m, Convert.ToDecimal(c["gift_money"]));
                    Assert.Equal("TJRPF2", c["send_flowno"]);
                });
                DataRow service = TestDb.Table("SELECT card_id, sheet_no, ret_num, valid_date, approve_flag FROM t_rm_vip_stored WHERE card_id LIKE 'TJRP%'").Rows.Cast<DataRow>().Single();
                Assert.Equal("TJRP0001", service["card_id"]);
                // The service row takes its 5 uses and its validity of 30 days from now's date
                // from the service definition.
                Assert.Equal(5m, Convert.ToDecimal(service["ret_num"]));
                Assert.Equal(now.Date.AddDays(30), Convert.ToDateTime(service["valid_date"]));
                Assert.Equal("1", service["approve_flag"]);
            }
            finally
            {
                Clean();
            }
        }
    }
}
