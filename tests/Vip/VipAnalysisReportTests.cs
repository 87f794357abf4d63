// Member analysis and salesman reports on data of their own (every key starts with QD): each case runs the
// report's totals (CreateReportSum) and first page (Query) through the handler, narrowed to the seed's store,
// salesman or card, and checks the number of rows and one figure its SQL computes from the data (the total row's,
// or where the report has no totals, the rows' sum or the first row's text).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    [Collection("web")]
    public class VipAnalysisReportTests : IClassFixture<VipAnalysisSeed>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// The seed parameter is not stored. Taking it makes xUnit build VipAnalysisSeed before any
        /// test of this class runs, and dispose it after the last one. The web host comes from the
        /// "web" collection, so tests in that collection do not run in parallel with each other.
        /// </summary>
        public VipAnalysisReportTests(WebHostFixture web, VipAnalysisSeed seed) { _web = web; }

        /// <summary>The month of the seed's member sales (no other test sells then): the policy-support reports have no
        /// store or card filter.</summary>
        private const string Policy = "{\"beginDate\":\"2003-06-01\",\"endDate\":\"2003-06-30\"}";

        /// <summary>
        /// This JSON object is deliberately left unclosed. Each case appends either further
        /// properties and a closing brace, or just "}". The "QD" values are the start shared by the
        /// seed's store QD01 and salesman QDS1.
        /// </summary>
        private const string SalePlan = "{\"timeType\":\"m\",\"branchNo\":\"QD\",\"saleId\":\"QD\",\"beginDate\":\"2003-06-01\",\"endDate\":\"2003-06-30\"";

        /// <summary>
        /// Each yielded array is the seven arguments of the theory below. R rows check the totals
        /// call and N rows check the page. As an example, the first case expects one row whose
        /// total vipnums is 2, the two seeded members of salesman QDS1.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            yield return R("RptSaleManCreateVip", 1, "vipnums", 2, "{\"branch_no\":\"QD\"}");
            // 35 is the sum of the two seeded deduction results of that month for QDS1: 15 for
            // QDD1 plus 20 for QDD2. That gives two rows.
            yield return R("RptSaleManDeductDetail", 2, "deduct_amt", 35, "{\"date\":\"2019-03\",\"sale_id\":\"QD\"}");
            yield return R("RptSaleManDeductSum", 2, "deduct_amt", 35, "{\"date\":\"2019-03\",\"sale_id\":\"QD\"}");
            yield return N("RptVipAppointment", 2, "card_id", "QDC02", "{\"branch_no\":\"QD\"}");
            // Both seeded birthdays fall in month 1. now_acc_num is acc_num less dec_num per
            // member: QDC01 gives 10 − 4 = 6, QDC02 gives 5 − 0 = 5, and 6 + 5 = 11.
            yield return R("RptVipBirthday", 2, "now_acc_num", 11, "{\"branch_no\":\"QD\",\"dateType\":\"month\",\"month\":\"1\"}");
            // A single row is expected, and its total of 100 equals QDC01's consum_amt. QDC01 is
            // also the only card with a new card number in the seeded operation list.
            yield return R("RptVipCardChangeQuery", 1, "consum_amt", 100, "{\"branch_no\":\"QD\"}");
            yield return N("RptVipCardOperateQuery", 2, "card_id", "QDC02", "{\"branch_no\":\"QD\"}");
            // The seeded commission results are 5 for QDC01 and 3 for QDC02, so the total
            // deduct_amt is 8 over two rows.
            yield return R("RptVipFenxiaoTichengQueryExtTichengDetail", 2, "deduct_amt", 8, "{\"branch_no\":\"QD\"}");
            // Empty begin and end dates replace the defaults from Conditions. The rows' now_acc
            // sum to 11, the same 6 + 5 as the birthday case.
            yield return N("RptVipMombabySpecQuery", 2, "now_acc", 11, "{\"branch_no\":\"QD\",\"beginDate\":\"\",\"endDate\":\"\"}");
            // QDC02 is the member whose baby record has birth_flag 0 and an expected date 30 days
            // ahead. Here it is the only row.
            yield return N("RptVipPreBirthQuery", 1, "card_id", "QDC02", "{\"branch_no\":\"QD\",\"endDate\":\"\"}");
            // Baby sex "A" still yields only QDC01, the one member with a baby record that has a
            // sex.
            yield return N("RptVipStructuralAnalysisQueryBaby", 1, "card_id", "QDC01", "{\"branch_no\":\"QD\",\"baby_sex\":\"A\"}");
            yield return N("VipAllocationQuery", 2, "card_id", "QDC01", "{\"card_no\":\"QDC\"}");
            yield return N("RptVipPJQueryForEnvironmentAndServe", 1, "card_id", "QDC01", "{\"branch_no\":\"QD\"}");
            // Every policy-support report over the seed's sale month sums to 160: QDC01's 100 plus
            // QDC02's 60. That is one row per member, two in all.
            yield return R("RptVipPolicySupportSex", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportCareer", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportInShop", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportMarriageStatus", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportVipType", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportAgeStage", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportDuty", 2, "sale_money", 160, Policy);
            yield return R("RptVipPolicySupportTrade", 2, "sale_money", 160, Policy);
            yield return R("RptVipNewCustomerRecruitmentAnalysisSaleMan", 1, "onesale_amt", 100, "{\"sale_man\":\"QD\"}");
            // The range from 3010 to 2990 days ago brackets QDC01's baby birthday, which is 3000
            // days ago. So only QDC01's 100 is counted.
            yield return R("RptVipNewCustomerRecruitmentAnalysisMonthAge", 1, "onesale_saleamt", 100,
                "{\"monthage_start\":\"" + Day(-3010) + "\",\"monthage_end\":\"" + Day(-2990) + "\"}");
            yield return N("VisitSelect", 2, "card_id", "QDC01", "{\"branch_no\":\"QD\"}");
            // The same 7 rows and count_1 of 2 are expected with and without the visit subject
            // filter. Both seeded visits carry subject QDV1.
            yield return R("VisitChart", 7, "count_1", 2, "{\"subject_no\":\"QDV1\",\"branch_no\":\"QD\"}");
            yield return R("VisitChart", 7, "count_1", 2, "{\"branch_no\":\"QD\"}");
            // The count-card commission fact below uses the same 150: 150 × 0.1 = 15 with the
            // salesman's rate.
            yield return R("RptJCComsum", 1, "real_money", 150, "{\"tc\":\"0\",\"branch_no\":\"QD\"}");
            // The two cases differ only in the rate condition. Given 0.1, the return is 15; with
            // no rate it is 0.
            yield return R("RptVipRebateSum", 1, "return_amt", 15, "{\"rate\":\"0.1\",\"branch_no\":\"QD\"}");
            yield return R("RptVipRebateSum", 1, "return_amt", 0, "{\"branch_no\":\"QD\"}");
            // The mobile "138" matches the start of both seeded members' numbers. The amount range
            // 0–1000 leaves a single row of 100.
            yield return R("RptVipRecommendSaleDetail", 1, "sale_money", 100, "{\"sale_man\":\"QD\",\"mobile\":\"138\",\"min_money\":\"0\",\"max_money\":\"1000\"}");
            yield return R("RptVipRecommendSaleSum", 1, "sale_money", 100, "{\"sale_man\":\"QD\",\"mobile\":\"138\",\"min_money\":\"0\",\"max_money\":\"1000\"}");
            // Only QDCF1, the approved sheet with quantity 3, is expected in the sum. The
            // unapproved QDCF2 would have added 1.
            yield return R("RptVipTendSumQuerySaveSum", 1, "real_qty", 3, "{\"item_no\":\"QDI\",\"card_id\":\"QDC\"}");
            // now_acc_num 6 is QDC01's 10 − 4. The row is read from the page, since this report
            // has no totals.
            yield return N("VipBatchDowngrade", 1, "now_acc_num", 6, "{\"newbeginDate\":\"\",\"newendDate\":\"\",\"lBeginDate\":\"\",\"lEndDate\":\"\",\"branch_no\":\"QD\"}");
            // The same row and figure are expected with and without the plan and send filters.
            yield return N("VGSheetPlanQuery", 1, "pay_nums", 100, "{\"plan_no\":\"QDVG\",\"isSend\":\"1\",\"branch_no\":\"QD\"}");
            yield return N("VGSheetPlanQuery", 1, "pay_nums", 100, "{\"branch_no\":\"QD\"}");
            // the seed's coupons and its member sales of June 2003 (no other test has data then)
            yield return R("RptVipGiftCertificateUseAnalysis", 1, "sale_amt", 100, "{\"couponType\":\"QDG\",\"planNo\":\"\",\"typeFlag\":\"\",\"beginDate\":\"2003-06-01\",\"endDate\":\"2003-06-30\"}");
            // The two sent coupons are 20 each, so 40 is sent. Only QDGC1 was paid, so the
            // no-branch report's gift amount is 20.
            yield return R("RptMonthOnMonthBasisBranch", 1, "sendgift_amount", 40, "{\"monthDate\":\"2003-06-15\",\"branch_no\":\"QD\"}");
            yield return R("RptMonthOnMonthBasisNoBranch", 1, "gift_amount", 20, "{\"monthDate\":\"2003-06-15\"}");
            // period takes the values 0 to 3 across these four cases. With period 0 the branch TB
            // report gives 60, which is QDP2's sale on the case date alone. The wider cases
            // include QDP1's 100 as well.
            yield return R("RptVipBigClsComseqAnalysisForHB", 1, "cust_amount", 160, "{\"date\":\"2003-06-11\",\"period\":\"3\",\"tempTable\":\"\"}");
            yield return R("RptVipBigClsComseqAnalysisForTB", 1, "cust_amount", 160, "{\"date\":\"2003-06-11\",\"period\":\"2\",\"tempTable\":\"\"}");
            yield return R("RptVipBranchComseqAnalysisForHB", 1, "cust_amount", 160, "{\"date\":\"2003-06-11\",\"period\":\"1\",\"tempTable\":\"\"}");
            yield return R("RptVipBranchComseqAnalysisForTB", 1, "cust_amount", 60, "{\"date\":\"2003-06-11\",\"period\":\"0\",\"tempTable\":\"\"}");
            // The targets are a brand QDB1 and a class QD1; QDI1, sold for 100, belongs to both.
            // The item target QDI2 was sold for 60, which explains the different figure on the
            // item case.
            yield return N("RptVipSaleManSalePlanAnalysisBrand", 1, "complete_money", 100, SalePlan + ",\"brandNo\":\"\"}");
            yield return N("RptVipSaleManSalePlanAnalysisBrand", 1, "complete_money", 100, SalePlan + "}");
            yield return N("RptVipSaleManSalePlanAnalysisClass", 1, "complete_money", 100, SalePlan + ",\"clsNo\":\"\"}");
            yield return N("RptVipSaleManSalePlanAnalysisItem", 1, "complete_money", 60, SalePlan + ",\"itemNo\":\"\"}");
            // The "before" report fills the global temporary table ##vip_qd_age that the detail
            // report then reads. Condition QDA1 is the 2990–3010 day baby section, which holds
            // QDC01's 3000-day-old baby.
            yield return N("RptVipAgeClsComseqAnalysisDetail", 1, "card_id", "QDC01", "{\"condType\":\"QDA1\",\"tempTable\":\"##vip_qd_age\"}",
                "RptVipGenerateComseqAnalysisForAge|{\"beginDate2\":\"2003-06-01\",\"endDate2\":\"2003-06-30\",\"clsNo\":\"QD\",\"vipFlag\":\"1\",\"tempTable\":\"##vip_qd_age\"}");
            // Here the detail report is given an empty temp_table. It relies only on the "before"
            // call having run first, over the seed's store and sale month.
            yield return N("RptVipDevelopmentTransformationInfo", 2, "card_id", "QDC01", "{\"branch_no\":\"QD01\",\"flag\":\"注册会员\",\"curr_or_cont\":\"0\",\"temp_table\":\"\"}",
                "RptVipDevelopmentTransformation|{\"beginDate2\":\"2003-06-01\",\"endDate2\":\"2003-06-30\",\"branch_no\":\"QD\"}");
            // The overview is run for the current year over the seed's store, and then its detail
            // is listed.
            yield return N("RptVipOverviewAnalysisDetail", 2, "card_id", "QDC01", "{\"typeId\":\"1\",\"branchNo\":\"QD01\",\"condId\":\"12\",\"tempTable\":\"\"}",
                "RptVipOverviewAnalysis|{\"year\":\"" + DateTime.Today.Year + "\",\"branchNo\":\"QD\",\"saleId\":\"\"}");
            // The compare date of 41 days ago lies before both cards were made, which was 30 and
            // 20 days ago. The current date of today lies after both.
            yield return N("RptVipStructureComparedAnalysisDetail", 2, "card_id", "QDC01", "{\"cardType\":\"QDT\",\"tempTable\":\"\"}",
                "RptVipStructureComparedAnalysis|{\"currentDate\":\"" + Day(0) + "\",\"compareDate\":\"" + Day(-41) + "\",\"branchNo\":\"QD\",\"saleId\":\"\",\"sectionBegin\":\"\",\"sectionEnd\":\"\"}");
        }

        /// <summary>
        /// The date is today offset by the given number of days, as yyyy-MM-dd, matching what the
        /// report conditions expect.
        /// </summary>
        private static string Day(int days)
        {
            return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");
        }

        /// <summary>A case checked on the report's total row.</summary>
        private static object[] R(string report, int rows, string field, decimal value, string conditions)
        {
            // The element order matches the theory's parameters. total is true and before is null.
            return new object[] { report, rows, field, value, conditions, true, null };
        }

        /// <summary>A case of a report without totals: checked on its rows' sum, or for a text on its first row. A member
        /// list behind a figure names the report ("report|conditions") that leaves the list it reads.</summary>
        private static object[] N(string report, int rows, string field, object value, string conditions, string before = null)
        {
            // total is false, so the theory checks the page. A string value is compared with the
            // first row and a number with the rows' sum.
            return new object[] { report, rows, field, value, conditions, false, before };
        }

        /// <summary>The past year, all stores' members, with the case's own conditions over them.</summary>
        private static string Conditions(string own)
        {
            // These defaults cover one year back to today over all stores' members.
            var c = new JObject
            {
                ["beginDate"] = DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd"),
                ["endDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                ["IsVipOnly"] = "0"
            };
            // Merge replaces a default with any same-named property of the case. Empty strings
            // replace too, so "endDate":"" clears the default end date; they are not ignored the
            // way nulls would be.
            c.Merge(JObject.Parse(own));
            // The output is compact JSON so it can be spliced directly into the request bodies
            // below.
            return c.ToString(Newtonsoft.Json.Formatting.None);
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_computes_its_rows_and_total_from_the_data(string report, int rows, string field, object value, string own, bool total, string before)
        {
            // The part before '|' names the service and the part after it holds that service's own
            // conditions. Its result is discarded. It must run before the report's calls so the
            // list it leaves exists when the report reads it.
            if (before != null)
                Call(before.Split('|')[0] + "AppService", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":"
                    + Conditions(before.Split('|')[1]) + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}");
            // Both the totals call and the page call use the same merged conditions. The order
            // matters: Query is passed the "time" value that CreateReportSum returned.
            string service = report + "AppService", conditions = Conditions(own);
            JToken sum = Call(service, "CreateReportSum", "{\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            // The "total" count is checked only for R cases; N reports are checked on their page
            // instead.
            if (total) Assert.Equal(rows, (int)sum["total"]);
            JToken page = Call(service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":\"" + (string)sum["time"] + "\"}");
            // The page window is positions 1 to 50. Every expected row count is far below 50, so
            // the page holds all rows.
            Assert.Equal(rows, page.Count());
            if (total) Assert.Equal(Convert.ToDecimal(value), (decimal)sum["row"][field]);
            else if (value is string) Assert.Equal(value, (string)page.First()[field]);
            else Assert.Equal(Convert.ToDecimal(value), page.Sum(r => (decimal)r[field]));
        }

        /// <summary>
        /// The salesman's seeded rate is 0.1, giving 150 × 0.1 = 15. A given rate of 0.125 gives
        /// 18.75, whereas a rate rounded to 0.13 would give 19.5.
        /// </summary>
        [Fact]
        public void The_count_card_commission_takes_the_salesman_rate_without_a_given_one_and_all_decimals_of_a_given_one()
        {
            foreach (var c in new[] { Tuple.Create("{\"branch_no\":\"QD\"}", 15m), Tuple.Create("{\"branch_no\":\"QD\",\"tc\":\"0.125\"}", 18.75m) })
            {
                JToken row = ((JArray)Call("RptJCComsumAppService", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions(c.Item1)
                    + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}")).Single();
                Assert.Equal(c.Item2, (decimal)row["tc"]);
            }
        }

        /// <summary>
        /// This uses the same operator 1001 and branch 0000 as Call's headers. The leading comma
        /// lets it be appended after the conditions.
        /// </summary>
        private const string Admin = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null";

        [Theory]
        [InlineData("RptVipPolicySupportSex")]
        [InlineData("RptVipPolicySupportMarriageStatus")]
        [InlineData("RptVipPolicySupportCareer")]
        [InlineData("RptVipPolicySupportInShop")]
        [InlineData("RptVipPolicySupportAgeStage")]
        public void Profit_chart_amount_range_takes_each_customers_total(string report)
        {
            // The finally block removes the extra sale even when an assert fails, so other tests
            // see only the seed.
            try
            {
                // QDC02 buys twice for 60 in June 2003 (120 in all), QDC01 once for 100
                TestDb.Exec(@"INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, sale_man, oper_id)
                              VALUES ('QDYP1', 1, 'QDC02', 'QDI2', 'QD01', '2003-06-12 10:00', 1, 60, 60, 40, 'A', 'QDS1', '1001')");
                // TrimEnd reopens Policy so amtbegin can be appended. With the extra sale, QDC02
                // totals 120 and is above 110, while QDC01's 100 is below. That leaves one
                // customer and 120.
                string conditions = Conditions(Policy.TrimEnd('}') + ",\"amtbegin\":\"110\"}");
                JToken page = Call(report + "AppService", "QueryProfit", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions + Admin + ",\"time\":null}");
                Assert.Equal(120m, page.Sum(r => (decimal)r["sale_money"]));
                Assert.Equal(1, page.Sum(r => (int)r["count"]));
                JToken sum = Call(report + "AppService", "CreateProfitReportSum", "{\"conditions\":" + conditions + Admin + "}");
                Assert.Equal(120m, (decimal)sum["row"]["sale_money"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'QDYP1'"); }
        }

        [Theory]
        [InlineData("RptVipPolicySupportTrade")]
        [InlineData("RptVipPolicySupportDuty")]
        public void Profit_report_answers_the_amount_and_profit_less_a_return(string report)
        {
            try
            {
                // QDC02 returns its June 2003 purchase (60, cost 40): only QDC01's 100 (profit 40) stays
                TestDb.Exec(@"INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, sale_man, oper_id)
                              VALUES ('QDYB1', 1, 'QDC02', 'QDI2', 'QD01', '2003-06-12 10:00', 1, 60, 60, 40, 'B', 'QDS1', '1001')");
                // The return cancels QDC02's 60. What stays is QDC01's 100, at a cost of 2 × 30,
                // giving a profit of 100 − 60 = 40.
                JToken sum = Call(report + "AppService", "CreateProfitReportSum", "{\"conditions\":" + Conditions(Policy) + Admin + "}");
                Assert.Equal(100m, (decimal)sum["row"]["total_amt"]);
                Assert.Equal(40m, (decimal)sum["row"]["prof_amt"]);
                JToken page = Call(report + "AppService", "QueryProfit", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions(Policy) + Admin + ",\"time\":null}");
                Assert.Equal(100m, page.Sum(r => (decimal)r["total_amt"]));
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'QDYB1'"); }
        }

        [Theory]
        [InlineData("RptVipPolicySupportTrade")]
        [InlineData("RptVipPolicySupportDuty")]
        public void Item_report_filters_by_card_item_and_amount(string report)
        {
            // Every filter matches QDC01's sale in the seed's sale month: card QDC01, type QDT,
            // item starting QDI, and an amount within 50–1000. So the total is its 100.
            string conditions = Conditions(Policy.TrimEnd('}') + ",\"card_id\":\"QDC01\",\"card_type\":\"QDT\",\"branch_no\":\"QD\",\"item_no\":\"QDI\",\"min_money\":\"50\",\"max_money\":\"1000\"}");
            JToken sum = Call(report + "AppService", "CreateReportSum", "{\"conditions\":" + conditions + Admin + "}");
            Assert.Equal(100m, (decimal)sum["row"]["sale_money"]);
            JToken page = Call(report + "AppService", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions + Admin + ",\"time\":null}");
            Assert.Equal(100m, page.Sum(r => (decimal)r["sale_money"]));
        }

        [Fact]
        public void Store_login_lists_the_commission_of_its_members()
        {
            try
            {
                // The @t parameter is today. This builds a separate store QDY1 with one member and
                // a commission of 7 from three days ago, beside the seed's QD01 results of 5 and
                // 3.
                TestDb.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, isviponly) VALUES ('QDY1', N'会员D二店', '3', '0');
                              INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, oper_date) VALUES ('QDYC1', 'QDYC1', N'孙三', 'QDT', 'QDY1', '0', DATEADD(day, -30, @t));
                              INSERT INTO t_vip_fa_plan_result (flow_no, card_id, branch_no, deduct_amt, oper_date, Fa_status) VALUES ('QDYF1', 'QDYC1', 'QDY1', 7, DATEADD(day, -3, @t), '0');
                              INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id, sale_amount, pay_amount, sell_way, oper_date) VALUES ('QDYF1', 1, 'QDY1', 'QDYC1', 70, 70, 'A', DATEADD(day, -3, @t))",
                    "@t", DateTime.Today);
                string answer;
                // The post goes through _web directly instead of Call because it logs in as
                // operator QDO1 at store QDY1 rather than as 1001 at 0000. Only QDY1's member is
                // expected in the result.
                HttpStatusCode status = _web.Post("api/Vip/RptVipFenxiaoTichengQueryExtTichengDetailAppService/Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions("{}")
                    + ",\"currentOperId\":\"QDO1\",\"currentBranchNo\":\"QDY1\",\"currentBranchTradeType\":\"3\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}", out answer, "QDO1", "QDY1");
                Assert.True(status == HttpStatusCode.OK, answer);
                JToken row = JObject.Parse(answer)["result"].Single();
                Assert.Equal("QDYC1", (string)row["card_id"]);
                Assert.Equal(7m, (decimal)row["deduct_amt"]);
            }
            finally
            {
                // Rows are removed in the reverse order of their inserts.
                TestDb.Exec(@"DELETE FROM t_rm_payflow WHERE flow_no = 'QDYF1'; DELETE FROM t_vip_fa_plan_result WHERE flow_no = 'QDYF1';
                              DELETE FROM t_rm_vip_info WHERE card_id = 'QDYC1'; DELETE FROM t_bd_branch_info WHERE branch_no = 'QDY1'");
            }
        }

        /// <summary>
        /// The request is posted as operator 1001 at branch 0000. A non-OK status fails the test
        /// with the service, method and response body, and the response's "result" is returned.
        /// </summary>
        private JToken Call(string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, json, out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }
    }

    /// <summary>The data of VipAnalysisReportTests: a store QD01 with its salesman (commission rate 0.1) and two
    /// members of a stored-value type (cards made 30 and 20 days ago; the first one's baby 3000 days old, the second
    /// expecting in 30 days and the first one's referrer), the members' deductions, appointments, card operations,
    /// commission results, visits, rating, allocations, stored value, recharges, project recharges, a repurchase plan;
    /// two items sold to them in June 2003 with the coupons, targets and a baby stage that go with them, and three
    /// sales of the last weeks (one returned). Written at start after deleting any left over, deleted at the end.</summary>
    public sealed class VipAnalysisSeed : IDisposable
    {
        /// <summary>
        /// Sql begins with its own DELETE statements, so rows left by an earlier aborted run are
        /// removed before the inserts. Only then does the seed data go in, dated relative to today.
        /// </summary>
        public VipAnalysisSeed()
        {
            TestDb.Exec(Sql, "@t", DateTime.Today);
        }

        public void Dispose()
        {
            // Only Sql's DELETE lines are rerun. This works because each DELETE fits on one line.
            // INSERT, UPDATE and continuation lines are all dropped, and the DELETEs use no @t, so
            // no parameter is passed.
            TestDb.Exec(string.Join("\n", Sql.Split('\n').Where(l => l.TrimStart().StartsWith("DELETE", StringComparison.Ordinal))));
        }

        private const string Sql = @"
DELETE FROM t_bd_branch_info WHERE branch_no = 'QD01';
DELETE FROM t_rm_saleman WHERE sale_id = 'QDS1';
DELETE FROM t_rm_vip_type WHERE type_id = 'QDT';
DELETE FROM t_rm_vip_info WHERE card_id IN ('QDC01','QDC02');
DELETE FROM t_vip_saleman_deduct_result WHERE sale_id = 'QDS1';
DELETE FROM t_vip_saleman_deduct_type WHERE deduct_no IN ('QDD1','QDD2');
DELETE FROM t_rm_vip_appointment WHERE branch_no = 'QD01';
DELETE FROM t_rm_vip_operlist WHERE branch_no = 'QD01';
DELETE FROM t_vip_fa_plan_result WHERE flow_no IN ('QDF1','QDF2');
DELETE FROM t_rm_payflow WHERE flow_no IN ('QDF1','QDF2');
DELETE FROM t_rm_vip_info_spec_mombaby WHERE card_id IN ('QDC01','QDC02');
DELETE FROM t_vip_allocation_flow WHERE card_id IN ('QDC01','QDC02');
DELETE FROM wxsf_vip_sale_evaluate WHERE orderno = 'QDO1';
DELETE FROM t_bd_supcust_info WHERE supcust_no = 'QDSUP';
DELETE FROM t_bd_item_info WHERE item_no IN ('QDI1','QDI2');
DELETE FROM t_rm_saleflow WHERE flow_no IN ('QDP1','QDP2','QDR1','QDR2','QDR3');
DELETE FROM t_vip_baby_section_set WHERE section_id = 'QDA1';
DELETE FROM t_rm_vip_visit WHERE branch_no = 'QD01';
DELETE FROM t_rm_vip_visit_master WHERE visit_subjectno = 'QDV1';
DELETE FROM t_rm_vip_stored WHERE sheet_no = 'QDJ1';
DELETE FROM t_rm_vip_stored_saleflow WHERE sheet_no = 'QDJ1';
DELETE FROM t_rm_vip_savelist WHERE flow_no IN ('QDS01','QDS02');
DELETE FROM t_rm_tend_vip_conver_detail WHERE sheet_no IN ('QDCF1','QDCF2');
DELETE FROM t_rm_tend_vip_conver_master WHERE sheet_no IN ('QDCF1','QDCF2');
DELETE FROM t_vip_repurchase_plan_master WHERE plan_no = 'QDVG';
DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'QDG1';
DELETE FROM t_rm_gift_certificate WHERE giftcert_no IN ('QDGC1','QDGC2');
DELETE FROM t_vip_saleman_target WHERE sale_id = 'QDS1';
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('QD01', N'会员D店', '3');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no, return_rate) VALUES ('QDS1', N'导购D', 'QD01', 0.1);
INSERT INTO t_rm_vip_type (type_id, type_name, saving_flag) VALUES ('QDT', N'D卡', '1');
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, sale_id, mobile, vip_sex, oper_date, vip_start_date, card_status) VALUES
 ('QDC01', 'QDC01', N'赵一', 'QDT', 'QD01', 'QDS1', '13800000001', 'F', DATEADD(day, -30, @t), DATEADD(day, -30, @t), '0'),
 ('QDC02', 'QDC02', N'钱二', 'QDT', 'QD01', 'QDS1', '13800000002', 'M', DATEADD(day, -20, @t), DATEADD(day, -20, @t), '0');
UPDATE t_rm_vip_info SET birthday = '1990-01-15', bth_flag = '0', acc_num = 10, dec_num = 4, consum_amt = 100, consum_count = 3, openid = 'QDOPEN1',
 use_num = 1, vip_end_date = DATEADD(year, 1, @t), referrer_id = 'QDC02',
 vip_work = N'教师', vip_intent = N'常来', marriage = N'已婚' WHERE card_id = 'QDC01';
UPDATE t_rm_vip_info SET birthday = '1992-01-20', bth_flag = '0', acc_num = 5, dec_num = 0, consum_amt = 40, consum_count = 1,
 vip_work = N'医生', vip_intent = N'偶尔', marriage = N'未婚' WHERE card_id = 'QDC02';
INSERT INTO t_vip_saleman_deduct_type (deduct_no, deduct_name, deduct_way) VALUES ('QDD1', N'按会员', '0'), ('QDD2', N'固定', '2');
INSERT INTO t_vip_saleman_deduct_result (sale_id, month_date, deduct_no, ladder_flag, saleplan_flag, current_sum, deduct_num, deduct_rate, deduct_amt, start_goal, end_goal) VALUES
 ('QDS1', '2019-03', 'QDD1', '0', '0', 5, 5, 3, 15, 0, 10), ('QDS1', '2019-03', 'QDD2', '0', '0', 2, 1, 0, 20, 0, 5);
INSERT INTO t_rm_vip_appointment (branch_no, card_id, appointment_date, begin_date, end_date, oper_id) VALUES
 ('QD01', 'QDC01', DATEADD(day, -5, @t), '09:00', '10:00', '1001'),
 ('QD01', 'QDC02', DATEADD(day, -3, @t), '14:00', '15:00', '1001');
INSERT INTO t_rm_vip_operlist (branch_no, card_id, card_no, card_type, new_cardno, ope_date, oper_des, oper_id, oper_type) VALUES
 ('QD01', 'QDC01', 'QDC01', 'QDT', 'QDC01N', DATEADD(day, -4, @t), N'换卡', '1001', 'F'), ('QD01', 'QDC02', 'QDC02', 'QDT', NULL, DATEADD(day, -2, @t), N'挂失', '1001', 'L');
INSERT INTO t_vip_fa_plan_result (flow_no, card_id, branch_no, deduct_amt, oper_date, Fa_status) VALUES
 ('QDF1', 'QDC01', 'QD01', 5, DATEADD(day, -10, @t), '0'), ('QDF2', 'QDC02', 'QD01', 3, DATEADD(day, -8, @t), '0');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, card_id, sale_amount, pay_amount, sell_way, oper_date) VALUES
 ('QDF1', 1, 'QD01', 'QDC01', 100, 100, 'A', DATEADD(day, -10, @t)), ('QDF2', 1, 'QD01', 'QDC02', 60, 60, 'A', DATEADD(day, -8, @t));
INSERT INTO t_rm_vip_info_spec_mombaby (card_id, baby_birthday, baby_name, baby_sex, birth_flag, pre_birthdate, mother_name) VALUES
 ('QDC01', DATEADD(day, -3000, @t), N'宝D', 'F', '1', NULL, N'赵一'), ('QDC02', NULL, NULL, NULL, '0', DATEADD(day, 30, @t), N'孙妈');
INSERT INTO t_vip_allocation_flow (card_id, old_oper_id, new_oper_id, oper_id, oper_date) VALUES
 ('QDC01', NULL, 'QDS1', '1001', DATEADD(day, -6, @t)), ('QDC02', NULL, 'QDS1', '1001', DATEADD(day, -5, @t));
INSERT INTO wxsf_vip_sale_evaluate (orderno, order_date, branch_no, openid, score_sve, score_env, adultscontent, oper_date) VALUES
 ('QDO1', DATEADD(day, -7, @t), 'QD01', 'QDOPEN1', 5, 4, N'好', DATEADD(day, -7, @t));
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('QDSUP', N'D供应商', 'S');
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, unit_no, main_supcust, sale_price, price) VALUES
 ('QDI1', N'D奶粉', 'QD1', 'QDB1', N'罐', 'QDSUP', 50, 30), ('QDI2', N'D纸尿裤', 'QD2', 'QDB2', N'包', 'QDSUP', 60, 40);
INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, sale_man, oper_id) VALUES
 ('QDP1', 1, 'QDC01', 'QDI1', 'QD01', '2003-06-10 10:00', 2, 100, 50, 30, 'A', 'QDS1', '1001'),
 ('QDP2', 1, 'QDC02', 'QDI2', 'QD01', '2003-06-11 10:00', 1, 60, 60, 40, 'A', 'QDS1', '1001'),
 ('QDR1', 1, 'QDC01', 'QDI1', 'QD01', DATEADD(hour, 10, DATEADD(day, -15, @t)), 2, 100, 50, 30, 'A', 'QDS1', '1001'),
 ('QDR2', 1, 'QDC02', 'QDI2', 'QD01', DATEADD(hour, 10, DATEADD(day, -12, @t)), 1, 60, 60, 40, 'A', 'QDS1', '1001'),
 ('QDR3', 1, 'QDC02', 'QDI2', 'QD01', DATEADD(hour, 10, DATEADD(day, -11, @t)), 1, 60, 60, 40, 'B', 'QDS1', '1001');
INSERT INTO t_vip_baby_section_set (section_id, section_name, section_start, section_end, time_type, preg_type) VALUES ('QDA1', N'D八岁', 2990, 3010, 'D', '0');
INSERT INTO t_rm_vip_visit_master (visit_subjectno, visit_subject) VALUES ('QDV1', N'D回访');
INSERT INTO t_rm_vip_visit (branch_no, card_id, visit_date, visit_id, visit_status, visit_subjectno, satisfaction_degree, visit_oper_id) VALUES
 ('QD01', 'QDC01', DATEADD(day, -3, @t), 'QDVI1', '2', 'QDV1', '1234', '1001'), ('QD01', 'QDC02', DATEADD(day, -3, @t), 'QDVI2', '3', 'QDV1', '4321', '1001');
INSERT INTO t_rm_vip_stored (sheet_no, branch_no, server_no, card_id, real_money, deduct_amt, sale_man, approve_flag, approve_date) VALUES
 ('QDJ1', 'QD01', 'QDSV1', 'QDC01', 200, 0, 'QDS1', '1', DATEADD(day, -9, @t));
INSERT INTO t_rm_vip_stored_saleflow (sheet_no, branch_no, server_no, consume_amt, sale_way) VALUES ('QDJ1', 'QD01', 'QDSV1', 50, 'B');
INSERT INTO t_rm_vip_savelist (flow_no, branch_no, card_id, card_no, consum_amt, real_amt, db_flag, oper_type, oper_des, ope_date) VALUES
 ('QDS01', 'QD01', 'QDC01', 'QDC01', 200, 180, 1, '4', N'储值卡充值', DATEADD(day, -5, @t)),
 ('QDS02', 'QD01', 'QDC01', 'QDC01', 50, 0, -1, '5', N'储值卡消费', DATEADD(day, -4, @t));
INSERT INTO t_rm_tend_vip_conver_master (sheet_no, trans_no, branch_no, card_id, card_no, approve_flag, work_date, oper_date, sheet_amt, pay_way) VALUES
 ('QDCF1', 'CF', 'QD01', 'QDC01', 'QDC01', '1', DATEADD(day, -3, @t), DATEADD(day, -3, @t), 60, 'RMB'),
 ('QDCF2', 'CF', 'QD01', 'QDC02', 'QDC02', '0', DATEADD(day, -3, @t), DATEADD(day, -3, @t), 20, 'RMB');
INSERT INTO t_rm_tend_vip_conver_detail (sheet_no, item_no, real_qty, num1, sale_price) VALUES ('QDCF1', 'QDI2', 3, 1, 20), ('QDCF2', 'QDI2', 1, 0, 20);
INSERT INTO t_vip_repurchase_plan_master (plan_no, plan_name, purchase_num, chk_amt, approve_flag) VALUES ('QDVG', N'D复购', 1, 50, '1');
INSERT INTO t_rm_giftcert_baseinfo (cert_code, memo, cert_type) VALUES ('QDG1', N'D代金券', '0');
INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, plan_no, card_id, gift_money, gift_type, status, oper_date, send_branch, pay_date, pay_branch, flow_no) VALUES
 ('QDGC1', 'QDG1', 'QDGP', 'QDC01', 20, '0', '3', '2003-06-05', 'QD01', '2003-06-10 10:00', 'QD01', 'QDP1'),
 ('QDGC2', 'QDG1', 'QDGP', 'QDC02', 20, '0', '0', '2003-06-05', 'QD01', NULL, NULL, NULL);
INSERT INTO t_vip_saleman_target (branch_no, sale_id, time_type, plan_time, plan_type, project_no, project_name, total_money, total_profit) VALUES
 ('QD01', 'QDS1', 'm', '2003-06', 'B', 'QDB1', N'D品牌', 500, 100), ('QD01', 'QDS1', 'm', '2003-06', 'C', 'QD1', N'D类', 400, 100),
 ('QD01', 'QDS1', 'm', '2003-06', 'I', 'QDI2', N'D纸尿裤', 300, 100);
";
    }
}
