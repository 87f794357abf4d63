// Member stored-value and count-card reports over data of their own: each case is a report, its conditions, the
// number of rows its SQL computes from VipStoredValueAndCountCardSeed and one total (the totals row, or the first
// row where the report totals no such column).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// Two stores (QA01, QA02), a stored-value card type, a salesman, two items (one used up in 30 days), two members
    /// (QAC1 made 10 days ago, QAC2 100 days ago), a count-card service sold as 10 uses and a month card, their uses
    /// and a returned use, stored-value top-ups, a payment, a privilege-card payment, a points transfer, privilege top-ups, a milk plan, and
    /// a sale paid by the card. Dates are days before today. Every key starts with QA.
    /// </summary>
    public sealed class VipStoredValueAndCountCardSeed : IDisposable
    {
        public VipStoredValueAndCountCardSeed()
        {
            TestDb.Exec(Sql, "@t", DateTime.Today);
        }

        /// <summary>
        /// Cleanup reuses the seed's own key list, so what is removed is exactly what the
        /// constructor wrote.
        /// </summary>
        public void Dispose()
        {
            // Keeps only the lines whose trimmed text starts with DELETE and joins them back into
            // one batch; no parameters are passed because none of the DELETEs use @t. A new table
            // in Sql needs its DELETE written on one line for this filter to pick it up.
            TestDb.Exec(string.Join("\n", Sql.Split('\n').Where(l => l.TrimStart().StartsWith("DELETE", StringComparison.Ordinal))));
        }

        /// <summary>
        /// Keys are prefixed QA so the report conditions in this class can select just these rows.
        /// Most dated rows fall 2 to 10 days back, inside the 20-days-ago-to-yesterday window that
        /// Conditions builds; the QAF08 sale at 30 days back lies outside it.
        /// </summary>
        private const string Sql = @"
DELETE FROM t_bd_branch_info WHERE branch_no IN ('QA01','QA02');
DELETE FROM t_rm_vip_type WHERE type_id = 'QAT';
DELETE FROM t_rm_saleman WHERE sale_id = 'QAS1';
DELETE FROM t_bd_item_info WHERE item_no IN ('QAI1','QAI2');
DELETE FROM t_rm_vip_info WHERE card_id IN ('QAC1','QAC2');
DELETE FROM t_bd_payment_info WHERE pay_way = 'QAP';
DELETE FROM t_bd_base_code WHERE type_no = 'JC' AND code_id = 'QAJ';
DELETE FROM t_rm_vip_storedinfo WHERE server_no IN ('QASV1','QASV2');
DELETE FROM t_rm_vip_stored WHERE sheet_no IN ('QAST1','QAST2');
DELETE FROM t_rm_vip_stored_saleflow WHERE sheet_no IN ('QAST1','QAST2');
DELETE FROM t_rm_vip_savelist WHERE flow_no LIKE 'QAF%';
DELETE FROM t_rm_vip_acclist WHERE flow_no LIKE 'QAF%';
DELETE FROM t_rm_vip_specsav WHERE savelist_flowno LIKE 'QAF%';
DELETE FROM t_rm_payflow WHERE flow_no LIKE 'QAF%';
DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'QAF%';
DELETE FROM t_rm_vip_reserve_milk_plan WHERE card_id IN ('QAC1','QAC2');
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, isviponly) VALUES ('QA01', N'储值一店', '3', '0'), ('QA02', N'储值二店', '3', '0');
INSERT INTO t_rm_vip_type (type_id, type_name, saving_flag) VALUES ('QAT', N'储值卡', '1');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no, return_rate) VALUES ('QAS1', N'导购乙', 'QA01', 0.1);
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, sale_price, price, used_days) VALUES ('QAI1', N'奶粉罐', 'V101', 35, 20, 30), ('QAI2', N'湿巾', 'V201', 10, 6, 0);
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, sale_id, mobile, card_status, oper_id, oper_date, vip_start_date) VALUES
 ('QAC1', 'QAC1', N'赵储', 'QAT', 'QA01', 'QAS1', '13900000011', '0', '1001', DATEADD(day, -10, @t), DATEADD(day, -10, @t)),
 ('QAC2', 'QAC2', N'钱储', 'QAT', 'QA02', NULL, '13900000012', '0', '1001', DATEADD(day, -100, @t), DATEADD(day, -100, @t));
INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag) VALUES ('QAP', N'储值测试现金', '0');
INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('JC', 'QAJ', N'洗护类');
INSERT INTO t_rm_vip_storedinfo (server_no, branch_no, server_id, server_name, stored_flag) VALUES ('QASV1', 'ALL', 'QAJ', N'洗护十次', '0'), ('QASV2', 'ALL', 'QAJ', N'洗护月卡', '1');
INSERT INTO t_rm_vip_stored (sheet_no, card_id, cust_no, cust_name, tel_no, branch_no, server_no, server_type_code, tot_num, tot_money, real_money, ret_num, approve_flag, approve_date, oper_date, oper_id, sale_man, pay_way, valid_date) VALUES
 ('QAST1', 'QAC1', 'QAC1', N'赵储', '13900000011', 'QA01', 'QASV1', 'QAJ', 10, 500, 450, 0, '1', DATEADD(hour, 9, DATEADD(day, -10, @t)), DATEADD(hour, 9, DATEADD(day, -10, @t)), '1001', 'QAS1', 'QAP', DATEADD(day, 300, @t)),
 ('QAST2', 'QAC2', 'QAC2', N'钱储', '13900000012', 'QA02', 'QASV2', 'QAJ', 0, 300, 300, 0, '1', DATEADD(hour, 9, DATEADD(day, -9, @t)), DATEADD(hour, 9, DATEADD(day, -9, @t)), '1001', 'QAS1', 'QAP', DATEADD(day, 20, @t));
INSERT INTO t_rm_vip_stored_saleflow (sheet_no, server_no, branch_no, sale_way, consume_count, consume_amt, sale_man, approve_flag, approve_date, oper_date, oper_id, memo) VALUES
 ('QAST1', 'QASV1', 'QA01', 'A', 2, 90, 'QAS1', '1', DATEADD(hour, 10, DATEADD(day, -8, @t)), DATEADD(hour, 10, DATEADD(day, -8, @t)), '1001', N'计次消费'),
 ('QAST1', 'QASV1', 'QA02', 'A', 1, 45, 'QAS1', '1', DATEADD(hour, 10, DATEADD(day, -7, @t)), DATEADD(hour, 10, DATEADD(day, -7, @t)), '1001', N'计次消费'),
 ('QAST1', 'QASV1', 'QA01', 'B', 1, 45, 'QAS1', '1', DATEADD(hour, 10, DATEADD(day, -6, @t)), DATEADD(hour, 10, DATEADD(day, -6, @t)), '1001', N'计次退单');
INSERT INTO t_rm_vip_savelist (flow_no, flow_id, card_id, card_no, branch_no, oper_type, db_flag, consum_amt, real_amt, remain_amt, gwqamt, oper_des, ope_date, oper_id, specsav_flag) VALUES
 ('QAF01', 1, 'QAC1', 'QAC1', 'QA01', '4', 1, 100, 90, 100, 0, N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -10, @t)), '1001', '0'),
 ('QAF02', 1, 'QAC1', 'QAC1', 'QA01', '5', 1, 30, 0, 70, 15, N'储值卡消费', DATEADD(hour, 9, DATEADD(day, -9, @t)), '1001', '0'),
 ('QAF03', 1, 'QAC1', 'QAC1', 'QA01', '4', -1, 5, 0, 75, 0, N'储值卡金额返还', DATEADD(hour, 9, DATEADD(day, -8, @t)), '1001', '0'),
 ('QAF04', 1, 'QAC2', 'QAC2', 'QA02', '6', 1, 20, 0, 20, 0, N'积分转储值', DATEADD(hour, 9, DATEADD(day, -7, @t)), '1001', '0'),
 ('QAF05', 1, 'QAC1', 'QAC1', 'QA01', '4', 1, 50, 40, 50, 0, N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -6, @t)), '1001', '1'),
 ('QAF06', 1, 'QAC2', 'QAC2', 'QA02', '4', 1, 20, 0, 20, 0, N'营销赠送', DATEADD(hour, 9, DATEADD(day, -5, @t)), '1001', '2'),
 ('QAF07', 1, 'QAC1', 'QAC1', 'QA01', '5', 1, 8, 0, 42, 0, N'特权卡消费', DATEADD(hour, 9, DATEADD(day, -4, @t)), '1001', '1');
INSERT INTO t_rm_vip_acclist (flow_no, card_id, card_no, branch_no, acc_num, oper_type, oper_des, ope_date, oper_id) VALUES
 ('QAF04', 'QAC2', 'QAC2', 'QA02', -200, '6', N'积分转储值', DATEADD(hour, 9, DATEADD(day, -7, @t)), '1001');
INSERT INTO t_rm_vip_specsav (savelist_flowno, card_id, acc_num, real_num, dec_num, last_num, last_date, value_type, check_flag, check_items) VALUES
 ('QAF05', 'QAC1', 50, 40, 10, 40, DATEADD(day, -3, @t), '0', 'C', 'V1'),
 ('QAF06', 'QAC2', 20, 0, 5, 15, DATEADD(day, -2, @t), '1', 'I', 'QAI2');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id, pay_card, pay_way, pay_amount, sale_amount, sell_way, memo, oper_date, oper_id, com_no, sale_man, coin_rate) VALUES
 ('QAF01', 1, 'QA01', 'QAC1', NULL, 'QAP', 90, 90, 'A', N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -10, @t)), '1001', 'QAF01', 'QAS1', 1),
 ('QAF02', 1, 'QA01', 'QAC1', 'QAC1', 'SAV', 30, 40, 'A', N'储值卡付款', DATEADD(hour, 9, DATEADD(day, -9, @t)), '1001', 'QAF02', 'QAS1', 1),
 ('QAF05', 1, 'QA01', 'QAC1', NULL, 'QAP', 40, 40, 'A', N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -6, @t)), '1001', 'QAF05', 'QAS1', 1);
INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, source_price, sell_way, oper_id) VALUES
 ('QAF02', 1, 'QAC1', 'QAI1', 'QA01', DATEADD(hour, 9, DATEADD(day, -9, @t)), 1, 30, 30, 35, 'A', '1001'),
 ('QAF02', 2, 'QAC1', 'QAI2', 'QA01', DATEADD(hour, 9, DATEADD(day, -9, @t)), 1, 10, 10, 10, 'A', '1001'),
 ('QAF08', 1, 'QAC2', 'QAI1', 'QA02', DATEADD(hour, 9, DATEADD(day, -30, @t)), 1, 35, 35, 35, 'A', '1001');
INSERT INTO t_rm_vip_reserve_milk_plan (card_id, item_no, branch_no, unit_price, total_price, item_quantity, left_quantity, used_quantity, begin_date, end_date, plan_state) VALUES
 ('QAC1', 'QAI1', 'QA01', 35, 140, 4, 3, 1, DATEADD(day, -10, @t), DATEADD(day, -2, @t), '0');
";
    }

    /// <summary>
    /// Joins the "web" collection to share the one WebHostFixture with the other web tests; the
    /// seed rows are written once for the class and removed after its last test.
    /// </summary>
    [Collection("web")]
    public class VipStoredValueAndCountCardReportTests : IClassFixture<VipStoredValueAndCountCardSeed>
    {
        /// <summary>
        /// The host every call posts through; it is the only state the tests keep.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// The seed is declared through IClassFixture and not taken here; only the host is kept.
        /// </summary>
        public VipStoredValueAndCountCardReportTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Each case gives the report, the row count expected from both CreateReportSum's total and
        /// the Query page, the field checked, its expected value and the report's own conditions.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            // Each value is the prefix shared by the seed's store keys or card keys, so the
            // conditions reach both QA01 and QA02 (or QAC1 and QAC2).
            const string branch = "{\"branch_no\":\"QA\"}", card = "{\"card_id\":\"QAC\"}";
            // 135 is the two uses sold as 'A', 90 at QA01 plus 45 at QA02; the 45 returned as 'B'
            // is not part of it.
            yield return R("RptJCConBill", 2, "real_money", 135, branch);
            yield return R("RptJCQueryBranchConsumSum", 2, "real_money", 135, branch);
            yield return R("RptJCQueryBranchRechargeSum", 2, "real_money", 750, branch);
            // Three rows, one for each use row in t_rm_vip_stored_saleflow, returned one included:
            // 90 + 45 + 45 = 180.
            yield return R("RptJCQueryConsumDetail", 3, "consum_amt", 180, branch);
            // One row, the month card QASV2 (stored_flag '1'), sold on QAST2 for 300.
            yield return R("RptJCQueryNoLimitCount", 1, "real_money", 300, branch);
            // 750 is the real_money of both count-card sales, 450 for QAST1 plus 300 for QAST2.
            yield return R("RptJCQueryRechargeDetail", 2, "real_money", 750, branch);
            yield return R("RptJCQueryRechargeSum", 2, "real_money", 750, branch);
            // Only the 'B' use row of 45 is a returned order.
            yield return R("RptJCQueryRetOrder", 1, "ret_money", 45, branch);
            yield return R("RptJCQuerySaleManConsumSum", 1, "real_money", 135, branch);
            yield return R("RptJCQuerySaleManRechargeSum", 2, "real_money", 750, branch);
            yield return R("RptReserveMilk", 1, "TotalPrice", 140, branch);
            yield return R("RptGoodsUseDaysTS", 1, "sale_qty", 1, branch);
            yield return R("RptSaveAndPay", 2, "save_amt", 165, branch);
            yield return R("RptSaveAndPayDetail", 10, "sub_amt", 213, branch);
            yield return R("RptSaveCardPaysumBranch", 2, "pay_amount", 105, branch);
            yield return R("RptSaveCardPaysumRecharge", 4, "consum_amt", 190, card);
            yield return R("RptSaveCardPaysumVip", 2, "settle_amt", 157, card);
            yield return R("RptSaveComsumItemSum", 2, "sale_money", 40, card);
            yield return R("RptSaveComsumPayDetail", 2, "cons_amt", 25, card);
            yield return R("RptSaveComsumPaySum", 1, "cons_amt", 25, card);
            yield return R("RptSaveComsumPointTo", 1, "acc_num", -200, card);
            yield return R("RptSaveComsumSaleDetail", 1, "pay_amount", 30, card);
            yield return R("RptSpecSaveComsumQuery", 1, "consum_amt", 8, card);
            yield return R("RptSpecSaveComsumRechargeFlow", 1, "consum_amt", 50, card);
            yield return R("RptSpecSaveComsumRechargeSummary", 1, "consum_amt", 50, card);
            yield return R("RptSpecSaveComsumSaveQuery", 1, "acc_num", 50, card);
            // The 20 is the acc_num of the QAF06 privilege row, the one flagged specsav_flag '2'.
            yield return R("RptSpecSaveSendQuery", 1, "acc_num", 20, card);
            yield return R("RptVipAmountInOut", 2, "saveCZFKJE", 25, branch);
            yield return R("RptVipCanSum", 1, "sale_money", 40, card);
            // 15 is the gwqamt on the QAF02 stored-value payment, the only non-zero one in the
            // seed.
            yield return R("RptVipGWQAmtQuery", 1, "gwqAmt", 15, card);
            yield return R("RptVipNewRecharge", 1, "recharge_money", 155, card);
            // This report filters on vipbranch_no instead of branch_no and is given the full store
            // key QA01, not the prefix.
            yield return R("RptVipResidualAmountQueryBranchSum", 1, "residual_amt", 0, "{\"vipbranch_no\":\"QA01\"}");
        }

        /// <summary>
        /// Packs the values in the same order as the theory's parameters; the int literals for
        /// value are widened to decimal at the call, so the object[] holds a decimal as the theory
        /// parameter requires.
        /// </summary>
        private static object[] R(string report, int rows, string field, decimal value, string conditions)
        {
            return new object[] { report, rows, field, value, conditions };
        }

        /// <summary>
        /// Builds every report's conditions: a window from 20 days ago to yesterday, all customers
        /// (IsVipOnly "0"), and then the case's own keys.
        /// </summary>
        private static string Conditions(string own)
        {
            var c = new JObject
            {
                ["beginDate"] = DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd"),
                ["endDate"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"),
                ["IsVipOnly"] = "0"
            };
            // Merge adds the case's keys and overwrites any base key of the same name, so a case
            // may also narrow the dates.
            c.Merge(JObject.Parse(own));
            // Written without indentation because the result is spliced verbatim into hand-built
            // JSON request bodies.
            return c.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Posts as operator 1001 at branch 0000 by default callers; a non-OK status fails the test
        /// with the response body, otherwise only the "result" member is returned.
        /// </summary>
        private JToken Call(string service, string method, string args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args, out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_computes_its_rows_and_total_from_the_data(string report, int rows, string field, decimal value, string own)
        {
            // The service name is the report name plus "AppService", matching the
            // api/Vip/{service}/{method} route Call posts to.
            string service = report + "AppService", conditions = Conditions(own);
            // CreateReportSum must run first: it answers the total count, the optional totals row
            // and the "time" that Query is then given.
            JToken sum = Call(service, "CreateReportSum", "{\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            // Passes the "time" from the totals on to Query, or the JSON literal null when the
            // totals carry none; rows 1 to 50 cover every case here, since the largest expects 10.
            JToken page = Call(service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":" + (sum["time"] == null ? "null" : sum["time"].ToString(Newtonsoft.Json.Formatting.None)) + "}");
            // Both replies go into the failure message so a wrong count or total shows what the
            // service sent.
            string seen = report + " sum " + sum.ToString(Newtonsoft.Json.Formatting.None) + " page " + page.ToString(Newtonsoft.Json.Formatting.None);
            // The expected count must match both the totals' "total" and the rows actually
            // returned.
            Assert.True(rows == (int)sum["total"] && rows == page.Count(), seen);
            // ?? binds tighter than ?:, so with any rows the totals row's field is used and the
            // first page row only when the totals carry no row or no such field; for
            // RptVipGWQAmtQuery either source must give 15.
            decimal? total = rows == 0 ? 0 : (decimal?)sum["row"]?[field] ?? (decimal?)page[0][field];
            Assert.True(value == total, seen);
        }

        /// <summary>
        /// Query alone, with time null and no CreateReportSum first; operator and branch can be
        /// changed to see what a store login is shown.
        /// </summary>
        private JArray Rows(string report, string own, string operId = "1001", string branchNo = "0000")
        {
            return (JArray)Call(report + "AppService", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions(own)
                + ",\"currentOperId\":\"" + operId + "\",\"currentBranchNo\":\"" + branchNo + "\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}");
        }

        /// <summary>
        /// Checks that a flow split over several payment rows is not multiplied by joining them.
        /// </summary>
        [Fact]
        public void A_flow_paid_in_several_payment_rows_is_counted_once()
        {
            // The same key list clears leftovers before the inserts and is run again in finally,
            // so the QZ rows never reach the other tests.
            const string keys = @"
DELETE FROM t_bd_branch_info WHERE branch_no = 'QZ01';
DELETE FROM t_bd_item_info WHERE item_no = 'QZI1';
DELETE FROM t_rm_vip_info WHERE card_id IN ('QZC1','QZC2');
DELETE FROM t_rm_vip_savelist WHERE flow_no = 'QZF1';
DELETE FROM t_rm_payflow WHERE flow_no IN ('QZF1','QZF2');
DELETE FROM t_rm_saleflow WHERE flow_no = 'QZF2';";
            // The members use card type QAT, which exists only while this class's seed is in
            // place.
            try
            {
                // QZF1 is one 100 top-up paid as 60 plus 40, each payment row carrying sale_amount
                // 100; QZF2 is one 30 sale paid by two SAV rows of 15 each from two different
                // cards.
                TestDb.Exec(keys + @"
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, isviponly) VALUES ('QZ01', N'多付店', '3', '0');
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, sale_price, price) VALUES ('QZI1', N'奶瓶', 'V101', 30, 20);
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, oper_id, oper_date) VALUES
 ('QZC1', 'QZC1', N'孙付', 'QAT', 'QZ01', '0', '1001', DATEADD(day, -10, @t)), ('QZC2', 'QZC2', N'李付', 'QAT', 'QZ01', '0', '1001', DATEADD(day, -10, @t));
INSERT INTO t_rm_vip_savelist (flow_no, flow_id, card_id, card_no, branch_no, oper_type, db_flag, consum_amt, real_amt, remain_amt, gwqamt, oper_des, ope_date, oper_id, specsav_flag) VALUES
 ('QZF1', 1, 'QZC1', 'QZC1', 'QZ01', '4', 1, 100, 100, 100, 0, N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -5, @t)), '1001', '0');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id, pay_card, pay_way, pay_amount, sale_amount, sell_way, memo, oper_date, oper_id, coin_rate) VALUES
 ('QZF1', 1, 'QZ01', 'QZC1', NULL, 'RMB', 60, 100, 'A', N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -5, @t)), '1001', 1),
 ('QZF1', 2, 'QZ01', 'QZC1', NULL, 'ZFB', 40, 100, 'A', N'储值卡充值', DATEADD(hour, 9, DATEADD(day, -5, @t)), '1001', 1),
 ('QZF2', 1, 'QZ01', 'QZC1', 'QZC1', 'SAV', 15, 30, 'A', N'储值卡付款', DATEADD(hour, 10, DATEADD(day, -5, @t)), '1001', 1),
 ('QZF2', 2, 'QZ01', 'QZC1', 'QZC2', 'SAV', 15, 30, 'A', N'储值卡付款', DATEADD(hour, 10, DATEADD(day, -5, @t)), '1001', 1);
INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, source_price, sell_way, oper_id) VALUES
 ('QZF2', 1, 'QZC1', 'QZI1', 'QZ01', DATEADD(hour, 10, DATEADD(day, -5, @t)), 1, 30, 30, 30, 'A', '1001');", "@t", DateTime.Today);

                // One top-up row with consum_amt 100, not 200 from counting it once per payment
                // row.
                JToken recharge = Rows("RptSaveCardPaysumRecharge", "{\"card_id\":\"QZC\"}").Single();
                Assert.Equal(100m, (decimal)recharge["consum_amt"]);
                // One item row with quantity 1 and money 30, not doubled by QZF2's two card
                // payments.
                JToken item = Rows("RptSaveComsumItemSum", "{\"card_id\":\"QZC\"}").Single();
                Assert.Equal(1m, (decimal)item["sale_qty"]);
                Assert.Equal(30m, (decimal)item["sale_money"]);
            }
            finally
            {
                // Runs even if an assertion fails, removing every QZ row written above.
                TestDb.Exec(keys);
            }
        }

        /// <summary>
        /// Both stored-value reports must restrict a store operator to that store's rows.
        /// </summary>
        [Theory]
        [InlineData("RptSaveAndPayDetail")]
        [InlineData("RptSaveAndPay")]
        public void A_store_operator_sees_the_stored_value_of_its_own_store_only(string report)
        {
            // Operator QA9 logged in at QA01, with conditions that would otherwise reach both QA
            // stores.
            JArray rows = Rows(report, "{\"branch_no\":\"QA\"}", "QA9", "QA01");
            // Without at least one row the All check below would pass on an empty page.
            Assert.NotEmpty(rows);
            // Trim lets a space-padded branch_no still compare equal to QA01.
            Assert.All(rows, r => Assert.Equal("QA01", ((string)r["branch_no"]).Trim()));
        }

        /// <summary>
        /// The tc condition is a rate applied to each store's consumption, and its third decimal
        /// must survive.
        /// </summary>
        [Fact]
        public void A_given_commission_rate_is_applied_with_all_its_decimals()
        {
            // 0.125 needs three decimals; rounded to two it would give other commissions.
            JArray rows = Rows("RptJCConBill", "{\"branch_no\":\"QA\",\"tc\":\"0.125\"}");
            // QA01 consumed 90 in its 'A' use: 90 × 0.125 = 11.25.
            Assert.Equal(11.25m, (decimal)rows.Single(r => ((string)r["branch_no"]).Trim() == "QA01")["tc"]);
            // QA02 consumed 45: 45 × 0.125 = 5.625, which needs all three decimals.
            Assert.Equal(5.625m, (decimal)rows.Single(r => ((string)r["branch_no"]).Trim() == "QA02")["tc"]);
        }

        /// <summary>
        /// A payment at branch QA0101 must be summed into the QA01 row, not listed as a store of
        /// its own.
        /// </summary>
        [Fact]
        public void Stored_value_of_a_sub_branch_is_summed_into_its_store_row()
        {
            try
            {
                // Adds a stored-value payment of 10 (oper_type '5') at QA0101 three days back,
                // inside the Conditions window; QAX91 lies outside the seed's QAF% deletes, hence
                // its own delete in finally.
                TestDb.Exec(@"INSERT INTO t_rm_vip_savelist (flow_no, flow_id, card_id, card_no, branch_no, oper_type, db_flag, consum_amt, real_amt, remain_amt, gwqamt, oper_des, ope_date, oper_id, specsav_flag)
                              VALUES ('QAX91', 1, 'QAC1', 'QAC1', 'QA0101', '5', 1, 10, 0, 32, 0, N'储值卡消费', @d, '1001', '0')", "@d", DateTime.Today.AddDays(-3));
                JArray page = Rows("RptVipAmountInOut", "{\"branch_no\":\"QA\"}");
                // Only the two stores come back, in this order, with no QA0101 row.
                Assert.Equal(new[] { "QA01", "QA02" }, page.Select(r => (string)r["branch_no"]));
                // QA01's stored-value payments go from the seed's 25 to 35 with the added 10.
                Assert.Equal(35m, (decimal)page[0]["saveCZFKJE"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_vip_savelist WHERE flow_no = 'QAX91'"); }
        }
    }
}
