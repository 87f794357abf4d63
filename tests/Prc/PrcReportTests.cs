/*
 * Each test starts with a fresh promotion plan PRPL1 for store PR01: the constructor first deletes
 * every plan row coded PR, and Dispose deletes them again. Report calls post straight through the
 * fixture and read the count from result.total. The voucher test makes its own rows and removes
 * them in finally, while the ten-threshold plan PRFE1 is left to the PR cleanup in Dispose.
 */
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Prc
{
    /// <summary>
    /// The promotion plan reports with one date of the range or none, and the member voucher report, as the
    /// administrator at the head office: the number of rows (CreateReportSum) over one plan and one voucher that the
    /// tests make (codes starting PR, April 2019); and the thresholds of a full-gift plan as the plan guide reads them.
    /// </summary>
    [Collection("web")]
    public class PrcReportTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// Remove runs first, so rows left by an aborted run don't collide. PRPL1 is approved, runs
        /// from 1 to 30 April 2019 at PR01, and prices item PRI1 at 7 against a sale price of 8.
        /// </summary>
        public PrcReportTests(WebHostFixture web)
        {
            _web = web;
            Remove();
            TestDb.Exec(@"INSERT INTO t_rm_plan_rule (rule_no, range_flag, rule_describe) VALUES ('PRX', 'I', 'Prc special price');
INSERT INTO t_rm_plan_master (plan_no, plan_name, rule_no, range_flag, approve_flag, begin_date, end_date, vip_type, oper_date)
VALUES ('PRPL1', 'Prc plan', 'PRX', 'I', '1', '2019-04-01', '2019-04-30', 'ALL', '2019-03-30');
INSERT INTO t_rm_plan_branch (plan_no, branch_no) VALUES ('PRPL1', 'PR01');
INSERT INTO t_rm_plan_detail (plan_no, row_id, rule_para, rule_val) VALUES ('PRPL1', 1, 'ITEM', 'PRI1'), ('PRPL1', 1, 'R1', '7');
INSERT INTO t_rm_plan_flow (plan_no, plan_name, rule_no, range_flag, item_no, begin_date, end_date, sale_price, price, qty, amt, rate, ex_amt)
VALUES ('PRPL1', 'Prc plan', 'PRXI', 'I', 'PRI1', '2019-04-01', '2019-04-30', 8, 7, 0, 0, 0, 0);");
        }

        public void Dispose()
        {
            Remove();
        }

        /// <summary>
        /// rule_no LIKE 'PR%' takes the rule PRX, and the plan rows of PRFE1 fall under plan_no
        /// LIKE 'PR%' too.
        /// </summary>
        private static void Remove()
        {
            TestDb.Exec(@"DELETE FROM t_rm_plan_master WHERE plan_no LIKE 'PR%';
DELETE FROM t_rm_plan_branch WHERE plan_no LIKE 'PR%';
DELETE FROM t_rm_plan_detail WHERE plan_no LIKE 'PR%';
DELETE FROM t_rm_plan_flow WHERE plan_no LIKE 'PR%';
DELETE FROM t_rm_plan_rule WHERE rule_no LIKE 'PR%';");
        }

        /// <summary>
        /// Each case gives one date against PRPL1's range of 1 to 30 April. A begin or end date of
        /// 15 April lies inside the range and gives 1 row. 1 May is after its end and 31 March
        /// before its start, and each gives 0.
        /// </summary>
        [Theory]
        [InlineData("RptPromotionPlanBranchQueryAppService", "", 1)]
        [InlineData("RptPromotionPlanQueryAppService", ",\"beginDate\":\"2019-04-15\"", 1)]
        [InlineData("RptPromotionPlanQueryAppService", ",\"beginDate\":\"2019-05-01\"", 0)]
        [InlineData("RptPromotionPlanQueryAppService", ",\"endDate\":\"2019-04-15\"", 1)]
        [InlineData("RptPromotionPlanQueryAppService", ",\"endDate\":\"2019-03-31\"", 0)]
        public void A_plan_is_listed_when_it_meets_the_one_date_given_or_when_none_is(string service, string dates, int rows)
        {
            // The dates fragment starts with a comma and is spliced in after branch_no; an empty
            // string leaves the conditions with the branch only.
            string json = "{\"conditions\":{\"branch_no\":\"PR01\"" + dates + "},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
            string answer;
            HttpStatusCode status = _web.Post("api/Prc/" + service + "/CreateReportSum", json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + ": " + answer);
            Assert.Equal(rows, (int)JObject.Parse(answer)["result"]["total"]);
        }

        [Fact]
        public void A_member_voucher_paid_and_sent_by_different_people_is_listed_once()
        {
            // The same deletes clear the rows before the inserts and clean up in finally.
            const string rows = @"DELETE FROM t_rm_gift_certificate WHERE giftcert_no = 'PRG1';
DELETE FROM t_rm_payflow WHERE flow_no IN ('PRF1', 'PRF2');
DELETE FROM t_rm_saleman WHERE sale_id IN ('PRS1', 'PRS2');
DELETE FROM t_sys_operator WHERE oper_id IN ('PRO1', 'PRO2');";
            // The payment flow PRF1 carries cashier PRO1 and salesman PRS1, and the send flow PRF2
            // carries PRO2 and PRS2. One row with a gift_money of 20, not 40, shows the voucher is
            // not counted once per person.
            TestDb.Exec(rows + @"
INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, gift_type, gift_money, status, card_id, flow_no, send_flowno, oper_date, begin_date, end_date)
VALUES ('PRG1', 'PRC', '0', 20, '1', 'PRV1', 'PRF1', 'PRF2', '2019-04-01', '2019-04-01', '2019-04-30');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, oper_id, sale_man, pay_way, pay_amount, sell_way, oper_date)
VALUES ('PRF1', 1, 'PR01', 'PRO1', 'PRS1', 'RMB', 20, 'A', '2019-04-01'), ('PRF2', 1, 'PR01', 'PRO2', 'PRS2', 'RMB', 20, 'A', '2019-04-01');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no) VALUES ('PRS1', 'Prc salesman 1', 'PR01'), ('PRS2', 'Prc salesman 2', 'PR01');
INSERT INTO t_sys_operator (oper_id, oper_name, branch_no) VALUES ('PRO1', 'Prc cashier 1', 'PR01'), ('PRO2', 'Prc cashier 2', 'PR01');");
            try
            {
                string json = "{\"conditions\":{\"giftcert_no\":\"PRG1\",\"status\":\"\"},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
                string answer;
                HttpStatusCode status = _web.Post("api/Prc/RptGiftCertificateQueryVipAppService/CreateReportSum", json, out answer);
                Assert.True(status == HttpStatusCode.OK, answer);
                JToken sum = JObject.Parse(answer)["result"];
                Assert.Equal(1, (int)sum["total"]);
                Assert.Equal(20m, (decimal)sum["row"]["gift_money"]);
            }
            finally
            {
                TestDb.Exec(rows);
            }
        }

        [Fact]
        public void A_full_gift_plan_of_ten_thresholds_gives_them_in_order_with_their_limits()
        {
            // Each threshold i is stored as T i with value i, then L(2i−1) and L(2i); for i = 3
            // that gives T3 = 3, L5 = 5 and L6 = 6. The check by position then needs T10, L19 and
            // L20 to come last, where a text sort would put T10 right after T1.
            var rows = new System.Text.StringBuilder("INSERT INTO t_rm_plan_master (plan_no, plan_name, rule_no, range_flag, approve_flag, begin_date, end_date, vip_type) VALUES ('PRFE1', 'Prc gift plan', 'FE', 'I', '0', '2019-04-01', '2019-04-30', 'ALL');");
            for (int i = 1; i <= 10; i++)
                rows.AppendFormat(" INSERT INTO t_rm_plan_detail (plan_no, row_id, rule_para, rule_val) VALUES ('PRFE1', 1, 'T{0}', '{0}'), ('PRFE1', 1, 'L{1}', '{1}'), ('PRFE1', 1, 'L{2}', '{2}');", i, 2 * i - 1, 2 * i);
            TestDb.Exec(rows.ToString());

            string answer;
            HttpStatusCode status = _web.Post("api/Prc/PromotionGuideAppService/GetFEPromotionRuleDeatils", "{\"planNo\":\"PRFE1\"}", out answer);
            Assert.True(status == HttpStatusCode.OK, answer);
            var rules = (JArray)JObject.Parse(answer)["result"];
            Assert.Equal(10, rules.Count);
            for (int i = 1; i <= 10; i++)
            {
                Assert.Equal(i, (decimal)rules[i - 1]["full_qty"]);
                Assert.Equal(2 * i - 1, (decimal)rules[i - 1]["limit_qty"]);
                Assert.Equal(2 * i, (decimal)rules[i - 1]["limit_amt"]);
            }
        }
    }
}
