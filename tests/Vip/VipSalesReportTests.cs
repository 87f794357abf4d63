// Member sales reports over data of their own (every key starts with QC): each report's rows and one of its totals
// as its SQL computes them from that data, as the administrator at the head office runs it.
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
    /// Runs in the "web" collection, so it shares the same WebHostFixture as the other web test
    /// classes. IClassFixture gives this class one Seed: its rows are written before the first case
    /// and deleted after the last one.
    /// </summary>
    [Collection("web")]
    public class VipSalesReportTests : IClassFixture<VipSalesReportTests.Seed>
    {
        /// <summary>Conditions every case is given: June 2017 (the month of the seed's sales), all members.</summary>
        private const string Conditions = "{\"beginDate\":\"2017-06-01\",\"endDate\":\"2017-06-30\",\"IsVipOnly\":\"0\"}";

        /// <summary>
        /// Posts every request to the web host that the collection fixture supplies.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// Seed is taken only so that xUnit builds the fixture before any case runs. The
        /// constructor never reads it.
        /// </summary>
        public VipSalesReportTests(WebHostFixture web, Seed seed) { _web = web; }

        /// <summary>
        /// Each yielded array is one theory case: report name, expected row count, field to check,
        /// expected value, and extra conditions. Unless a case's own comment says otherwise, the
        /// expected numbers come from the June 2017 seed rows. Member sales there are QCF01 (200 +
        /// 50), QCF02 (100) and QCF03 (150), which total 500. The walk-in sale QCF04 (50) raises
        /// the store total to 550.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            // Two spellings exist because the reports read the store filter under different keys:
            // "branch_no" for most of them, "branchNo" for the proportion reports. A condition
            // under the wrong key would not narrow the report to the QC stores.
            const string qc = "{\"branch_no\":\"QC\"}", qcBranch = "{\"branchNo\":\"QC\"}";
            // 550 is every June 2017 sale in both stores, walk-in included: 250 + 100 + 150 + 50.
            // The 2 rows are the stores QC01 and QC02.
            yield return R("RptVipBranchOperatingConditions", 2, "sale_amt", 550m, "{\"branchNo\":\"QC\",\"dateMonth\":\"2017-06\"}");
            // The seed has 200 recharged and a reversal of 50 with db_flag -1 on 5 and 6 June.
            // These net to 150. The 300 recharge of 1 July falls outside June.
            yield return R("RptVipBrandCreditGrantDateQuery", 1, "consum_amt", 150m, qc);
            // The members' June purchases are 250, 100 and 150, and their average is 500 / 3 ≈
            // 166.67. Only 250 lies above that average, which gives the expected 1.
            yield return R("RptVipCustomerPriceAnalysisCustomerPrice", 1, "num_card_g", 1m);
            // QC01's members spent 250 and 100, an average of 175, and one member is above it.
            // QC02's only member spent 150, which is its own average. The expected total of 2
            // therefore counts one member per store.
            yield return R("RptVipCustomerPriceAnalysisCustomerPriceBranch", 2, "num_card_g", 2m, qc);
            // With one month row, the members below the overall average of about 166.67 are those
            // who spent 100 and 150, which gives 2.
            yield return R("RptVipCustomerPriceAnalysisCustomerPriceMonthSum", 1, "num_card_d", 2m, qc);
            // the store-wide counts of the salesman's members are shown on the row, not totalled
            yield return R("RptVipCustomerPriceAnalysisCustomerPriceSaleMan", 1, "first:num_branch_g", 1m, "{\"sale_man\":\"QC\"}");
            // only members whose card was made in the last 30 days: the one made five days ago, who bought two days ago
            yield return R("RptVipNewSale", 1, "first_sale_money", 100m, "{\"branch_no\":\"QC\",\"beginDate\":\"" + DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd")
                + "\",\"endDate\":\"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"}");
            // The two rows are the seed's two baby stages: QCV01 has a baby and QCV02 is
            // expecting. Their June purchases, 250 and 100, total 350.
            yield return R("RptVipPurchaseFrequencyFBabyAge", 2, "sale_amt", 350m, qc);
            // The row count is 2 because the branch filter "QC" covers both seed stores.
            yield return R("RptVipPurchaseFrequencyFBranchSaleManSum", 2, "num_card_g", 3m, qc);
            yield return R("RptVipPurchaseFrequencyFBranchSum", 2, "num_card_g", 3m, qc);
            yield return R("RptVipPurchaseFrequencyFSum", 1, "num_card_g", 3m);
            // Three rows, one per member with a June purchase. Their total, 500, excludes the
            // walk-in sale because that sale has no card_id.
            yield return R("RptVipSaleAnalysis", 3, "sale_money", 500m, qc);
            // The seed records three salesman reassignments in June, covering three members across
            // the two salesmen QCS1 and QCS2.
            yield return R("RptVipSaleManQueryCnt", 2, "vip_cnt", 3m, "{\"sale_man\":\"QC\"}");
            // The first row's previous salesman is QCS2's name. QCS2 was the earlier salesman of
            // both QCV01 and QCV02 before they moved to QCS1.
            yield return R("RptVipSaleManQueryDetail", 2, "first:old_sale_name", "导购丁", "{\"sale_man\":\"QC\"}");
            // Member sales of 500 are spread over the two stores: 350 at QC01 and 150 at QC02.
            yield return R("RptVipSaleProportionForBranch", 2, "vip_salemoney", 500m, qcBranch);
            yield return R("RptVipSaleProportionForBrand", 3, "vip_salemoney", 500m, qcBranch);
            yield return R("RptVipSaleProportionForCls", 3, "sale_money", 550m, qcBranch);
            // The "top" condition limits the ranking to at most two rows, and the seed has exactly
            // two stores.
            yield return R("RptVipSaleProportionRanking", 2, "vip_percent", 0.8m, "{\"branchNo\":\"QC\",\"top\":\"2\"}");
            // The member quantities of June are 2 + 1 + 1 + 3 = 7. The walk-in unit of QCF04 is
            // not counted.
            yield return R("RptVipSaleQueryBrand", 2, "sale_qty", 7m, qc);
            yield return R("RptVipSaleQueryClass", 3, "sale_money", 500m, qc);
            yield return R("RptVipSaleQueryItemDetail", 4, "avg_amt", 170m, qc);
            yield return R("RptVipSaleQueryItemSum", 2, "sale_money", 500m, qc);
            yield return R("RptVipSaleQueryVipDetail", 3, "sale_qty", 7m, qc);
            // There are three member purchases in June: QCF01, QCF02 and QCF03. QCF01 has two
            // lines but counts as one purchase.
            yield return R("RptVipSaleQueryVipSum", 3, "sale_count", 3m, qc);
            yield return R("RptVipSaleRankBranch", 2, "sale_money", 500m, qc);
            yield return R("RptVipSaleRankBrand", 2, "sale_qty", 7m, qc);
            yield return R("RptVipSaleRankClass", 2, "sale_money", 500m, qc);
            yield return R("RptVipSaleRankItem", 2, "sale_qty", 7m, qc);
            yield return R("RptVipSaleSummaryBySaleMan", 3, "sale_money", 500m, qc);
            // 190 matches June 2017's day sums taken as sale amount minus quantity times cost.
            // That is 60 + 20 + 30 + 80: 200 - 2×70, 50 - 30, 100 - 70 and 200 - 4×30.
            yield return R("RptYearOnYearBasisAnalysis", 2, "thisyear_profit", 190m, qc);
        }

        /// <summary>
        /// Packs one case in the theory's parameter order. A null "own" means the report runs on
        /// the shared Conditions alone.
        /// </summary>
        private static object[] R(string report, int rows, string field, object value, string own = null)
        {
            return new object[] { report, rows, field, value, own };
        }

        /// <summary>The totals (CreateReportSum) and the first page (Query) of a report: as many rows as its SQL finds,
        /// and the field's value in the totals row (or, for "first:field", in the first row).</summary>
        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_gives_the_rows_and_total_its_SQL_computes(string report, int rows, string field, object value, string own)
        {
            // Each case gets a fresh JObject, so merging one case's own conditions never changes
            // another case's.
            JObject c = JObject.Parse(Conditions);
            // Merge adds the case's keys and overwrites those already present. For example,
            // RptVipNewSale's own beginDate and endDate replace the June dates.
            if (own != null) c.Merge(JObject.Parse(own));
            // The conditions are serialized compactly because they are spliced into the request
            // JSON as raw text.
            string conditions = c.ToString(Newtonsoft.Json.Formatting.None);
            // Totals are requested first because the Query call below passes on the "time" value
            // this reply returns. The current branch "0000" with trade type "0" is the head-office
            // login.
            JToken sum = Call(report, "CreateReportSum", "{\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            // "total" is the number of rows the report's SQL finds; "row" holds the totals line
            // checked below.
            Assert.Equal(rows, (int)sum["total"]);
            // Positions 1 to 50 cover every case's row count, so the page should hold all rows.
            JToken page = Call(report, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":\"" + (string)sum["time"] + "\"}");
            // The page must hold exactly as many rows as the totals call counted.
            Assert.Equal(rows, page.Count());
            // The "first:" prefix is six characters long. "first:num_branch_g" reads num_branch_g
            // from the first page row instead of from the totals row.
            JToken actual = field.StartsWith("first:", StringComparison.Ordinal) ? page[0][field.Substring(6)] : sum["row"][field];
            // Expected values are either decimal or string, as the Reports list supplies them.
            // Each is compared after converting the token to the same type.
            if (value is decimal) Assert.Equal((decimal)value, (decimal)actual);
            else Assert.Equal((string)value, (string)actual);
        }

        /// <summary>
        /// This case logs in as operator QCO1 at store QC01 with trade type "3" instead of the head
        /// office.
        /// </summary>
        [Fact]
        public void Store_login_runs_the_store_average_report_on_its_own_members()
        {
            // The extra member and sale are removed in the finally block even if an assertion
            // fails, so the theory cases keep seeing only the seed data.
            try
            {
                // The member is made in May and buys once in June for 80 at QC01. Both the member
                // and the sale fall inside the shared June conditions.
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, isviponly, oper_date) VALUES ('QCZV1', 'QCZV1', N'周五', 'QC', 'QC01', '0', '0', '2017-05-01');
                              INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, oper_id)
                              VALUES ('QCZF1', 1, 'QCZV1', 'QCI01', 'QC01', '2017-06-12 10:00', 1, 80, 80, 70, 'A', '1001')");
                string answer;
                // The last two arguments log the request in as QCO1 at QC01, matching the
                // currentOperId and currentBranchNo in the body.
                HttpStatusCode status = _web.Post("api/Vip/RptVipCustomerPriceAnalysisCustomerPriceBranchAppService/Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions
                    + ",\"currentOperId\":\"QCO1\",\"currentBranchNo\":\"QC01\",\"currentBranchTradeType\":\"3\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}", out answer, "QCO1", "QC01");
                // The reply text is the failure message, so a server error shows its body.
                Assert.True(status == HttpStatusCode.OK, answer);
                // Single() fails unless the store login yields exactly one row.
                JToken store = JObject.Parse(answer)["result"].Single();
                Assert.Equal("QC01", (string)store["branch_no"]);
                // An average of 80 and one member above the line are this member's single purchase
                // alone.
                Assert.Equal(80m, (decimal)store["num_freq"]);
                Assert.Equal(1, (int)store["num_card_g"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'QCZF1'; DELETE FROM t_rm_vip_info WHERE card_id = 'QCZV1'"); }
        }

        /// <summary>
        /// The same store login as the previous case, run on the monthly report with the
        /// member-only filter switched on.
        /// </summary>
        [Fact]
        public void Store_login_runs_the_monthly_average_report_on_its_own_members()
        {
            // The finally block deletes the inserted sale before its member.
            try
            {
                // This member is flagged isviponly '1' and buys once for 90 in June.
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, isviponly, oper_date) VALUES ('QCYV1', 'QCYV1', N'吴六', 'QC', 'QC01', '0', '1', '2017-05-01');
                              INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, oper_id)
                              VALUES ('QCYF1', 1, 'QCYV1', 'QCI01', 'QC01', '2017-06-13 10:00', 1, 90, 90, 70, 'A', '1001')");
                JObject c = JObject.Parse(Conditions);
                // Only IsVipOnly changes; the June dates stay as in Conditions.
                c["IsVipOnly"] = "1";
                string answer;
                HttpStatusCode status = _web.Post("api/Vip/RptVipCustomerPriceAnalysisCustomerPriceMonthSumAppService/Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + c.ToString(Newtonsoft.Json.Formatting.None)
                    + ",\"currentOperId\":\"QCO1\",\"currentBranchNo\":\"QC01\",\"currentBranchTradeType\":\"3\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}", out answer, "QCO1", "QC01");
                // On failure, the response body is shown as the message.
                Assert.True(status == HttpStatusCode.OK, answer);
                // Single() requires exactly one month row, which must be 2017-06.
                JToken month = JObject.Parse(answer)["result"].Single();
                Assert.Equal("2017-06", (string)month["vip_month"]);
                // The expected average of 90 is this member's one purchase alone.
                Assert.Equal(90m, (decimal)month["num_freq"]);
                Assert.Equal(1, (int)month["num_card_g"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'QCYF1'; DELETE FROM t_rm_vip_info WHERE card_id = 'QCYV1'"); }
        }

        /// <summary>
        /// Runs at the head office without IsVipOnly, filtered to the QC stores.
        /// </summary>
        [Fact]
        public void Baby_age_band_sums_its_members_of_different_birth_dates()
        {
            // Cleanup deletes the sale, then the baby record, then the member.
            try
            {
                // This member's baby, born 2016-03-01, falls in the same 0–100000-day stage as
                // QCV01's baby. The member buys 50 in June.
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, oper_date) VALUES ('QCXV1', 'QCXV1', N'郑七', 'QC', 'QC01', '0', '2017-05-01');
                              INSERT INTO t_rm_vip_info_spec_mombaby (card_id, baby_birthday, baby_name, baby_sex, pre_birthdate, birth_flag) VALUES ('QCXV1', '2016-03-01', N'宝七', 'M', NULL, '1');
                              INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, oper_id)
                              VALUES ('QCXF1', 1, 'QCXV1', 'QCI02', 'QC01', '2017-06-14 10:00', 2, 50, 25, 30, 'A', '1001')");
                // The stage is picked by its name, which comes from the seed's
                // t_vip_baby_section_set row for QCA, so the pregnancy stage is ignored.
                JToken band = Call("RptVipPurchaseFrequencyFBabyAge", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":"
                    + "{\"beginDate\":\"2017-06-01\",\"endDate\":\"2017-06-30\",\"branch_no\":\"QC\"},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}")
                    .Single(r => (string)r["section_name"] == "丙宝宝");
                // The stage has two members: QCV01 and the one inserted here.
                Assert.Equal(2m, (decimal)band["num_card_id"]);
                // The stage's sales are QCV01's 250 plus this member's 50, which is 300.
                Assert.Equal(300m, (decimal)band["sale_amt"]);
                // The average per member is 300 / 2 = 150.
                Assert.Equal(150m, (decimal)band["avg_price"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'QCXF1'; DELETE FROM t_rm_vip_info_spec_mombaby WHERE card_id = 'QCXV1'; DELETE FROM t_rm_vip_info WHERE card_id = 'QCXV1'"); }
        }

        /// <summary>
        /// This case filters on salesman QCS1 alone, whose members are QCV01 and QCV02.
        /// </summary>
        [Fact]
        public void Salesman_report_counts_each_member_above_and_below_the_salesman_average()
        {
            // QCS1's members: QCV01 spends 250 in one purchase, QCV02 100; the average purchase is 175
            JToken row = Call("RptVipCustomerPriceAnalysisCustomerPriceSaleMan", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":"
                + "{\"beginDate\":\"2017-06-01\",\"endDate\":\"2017-06-30\",\"IsVipOnly\":\"0\",\"sale_man\":\"QCS1\"}"
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}").Single();
            // 175 is (250 + 100) / 2.
            Assert.Equal(175m, (decimal)row["num_freq"]);
            // Only QCV01's 250 lies above 175.
            Assert.Equal(1, (int)row["num_card_g"]);
            // Only QCV02's 100 lies below 175.
            Assert.Equal(1, (int)row["num_card_d"]);
        }

        /// <summary>
        /// The conditions carry only card dates, with no beginDate or endDate.
        /// </summary>
        [Fact]
        public void New_member_sales_filter_on_the_card_date_without_a_sale_date()
        {
            // The local function joins the card_id of each returned row, each followed by ";". An
            // empty result gives "", so a whole row set can be compared as one string.
            string Rows(int from, int to) => Call("RptVipNewSale", "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":"
                + "{\"IsVipOnly\":\"0\",\"branch_no\":\"QC\",\"cardbeginDate\":\"" + DateTime.Today.AddDays(from).ToString("yyyy-MM-dd") + "\",\"cardendDate\":\"" + DateTime.Today.AddDays(to).ToString("yyyy-MM-dd") + "\"}"
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}")
                .Aggregate("", (a, r) => a + (string)r["card_id"] + ";");
            // QCV04's card was made five days ago
            Assert.Equal("QCV04;", Rows(-6, 0));
            // The window from 20 to 6 days ago holds none of the seed's cards. QCV04 was made five
            // days ago and the other cards date from 2016 and 2017.
            Assert.Equal("", Rows(-20, -6));
        }

        /// <summary>
        /// Every call logs in as operator 1001 at branch 0000. The URL is the report name with
        /// "AppService" appended, followed by the method.
        /// </summary>
        private JToken Call(string report, string method, string json)
        {
            string answer;
            // The reply body comes back through the out parameter and the HTTP status is returned.
            HttpStatusCode status = _web.Post("api/Vip/" + report + "AppService/" + method, json, out answer, "1001", "0000");
            // The failure message names the report and method, followed by the reply body.
            Assert.True(status == HttpStatusCode.OK, report + "." + method + ": " + answer);
            // Callers get only the "result" token of the reply.
            return JObject.Parse(answer)["result"];
        }

        /// <summary>Two stores (QC01, QC02), two top classes with a class each, two brands, two items, two salesmen, four
        /// members (one made in May 2017 with a baby, one in June 2017 expecting, one in 2016, one five days ago), member
        /// and walk-in sales in June 2017 (with their member account lines and daily sums), one in May 2017, one in June
        /// 2016 and one two days ago, two baby stages, salesman reassignments and a stored-value grant with its recharges.
        /// Written when the class starts (after deleting any left over) and deleted when it ends.</summary>
        public sealed class Seed : IDisposable
        {
            public Seed() { TestDb.Exec(Sql, "@t", DateTime.Today); }

            public void Dispose()
            {
                // Keeps only the lines of Sql that start with DELETE, so teardown runs the same
                // deletes that clear leftovers before seeding. This relies on each DELETE being
                // written on a single line of its own.
                TestDb.Exec(string.Join("\n", Sql.Split('\n').Where(l => l.TrimStart().StartsWith("DELETE", StringComparison.Ordinal))));
            }

            /// <summary>
            /// The DELETEs come before the INSERTs so that rows left by an interrupted run cannot
            /// clash with the new ones. Each delete is limited to keys starting with QC.
            /// </summary>
            private const string Sql = @"
DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'QC%';
DELETE FROM t_bd_item_cls WHERE item_clsno LIKE 'QC%';
DELETE FROM t_bd_item_brand WHERE item_brand LIKE 'QC%';
DELETE FROM t_bd_item_info WHERE item_no LIKE 'QC%';
DELETE FROM t_rm_vip_type WHERE type_id LIKE 'QC%';
DELETE FROM t_rm_saleman WHERE sale_id LIKE 'QC%';
DELETE FROM t_rm_vip_info WHERE card_id LIKE 'QC%';
DELETE FROM t_rm_vip_info_spec_mombaby WHERE card_id LIKE 'QC%';
DELETE FROM t_rm_saleflow WHERE flow_no LIKE 'QC%';
DELETE FROM t_da_jxc_daysum WHERE branch_no LIKE 'QC%';
DELETE FROM t_rm_vip_saleman_flow WHERE card_id LIKE 'QC%';
DELETE FROM t_sys_saving_grant WHERE branch_no LIKE 'QC%';
DELETE FROM t_rm_vip_savelist WHERE flow_no LIKE 'QC%';
DELETE FROM t_rm_vip_acclist WHERE card_id LIKE 'QC%';
DELETE FROM t_vip_baby_section_set WHERE section_id LIKE 'QC%';
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('QC01', N'会员丙一店', '3'), ('QC02', N'会员丙二店', '3');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('QC1', N'奶粉'), ('QC101', N'一段奶粉'), ('QC2', N'纸尿裤'), ('QC201', N'拉拉裤');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('QCB1', N'丙甲品牌'), ('QCB2', N'丙乙品牌');
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, sale_price, price) VALUES ('QCI01', N'一段奶粉', 'QC101', 'QCB1', 100, 70), ('QCI02', N'拉拉裤', 'QC201', 'QCB2', 50, 30);
INSERT INTO t_rm_vip_type (type_id, type_name, saving_flag) VALUES ('QC', N'丙卡', '1');
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no) VALUES ('QCS1', N'导购丙', 'QC01'), ('QCS2', N'导购丁', 'QC02');
INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, sale_id, mobile, vip_sex, oper_date, vip_start_date, card_status) VALUES
 ('QCV01', 'QCV01', N'赵一', 'QC', 'QC01', 'QCS1', '13700000001', 'F', '2017-05-20 09:00', '2017-05-20', '0'),
 ('QCV02', 'QCV02', N'钱二', 'QC', 'QC01', 'QCS1', '13700000002', 'F', '2017-06-03 09:00', '2017-06-03', '0'),
 ('QCV03', 'QCV03', N'孙三', 'QC', 'QC02', NULL, '13700000003', 'M', '2016-01-10 09:00', '2016-01-10', '0'),
 ('QCV04', 'QCV04', N'李四', 'QC', 'QC02', 'QCS2', '13700000004', 'F', DATEADD(day, -5, @t), DATEADD(day, -5, @t), '0');
INSERT INTO t_rm_vip_info_spec_mombaby (card_id, baby_birthday, baby_name, baby_sex, pre_birthdate, birth_flag) VALUES
 ('QCV01', '2017-02-01', N'宝丙', 'F', NULL, '1'), ('QCV02', NULL, NULL, NULL, '2017-08-01', '0');
INSERT INTO t_vip_baby_section_set (section_id, section_name, section_start, section_end, time_type, preg_type) VALUES
 ('QCA', N'丙宝宝', 0, 100000, 'D', '0'), ('QCP', N'丙孕期', 0, 10000, 'W', '1');
INSERT INTO t_rm_saleflow (flow_no, flow_id, card_id, item_no, branch_no, oper_date, sale_qnty, sale_money, sale_price, cost_price, sell_way, sale_man, oper_id) VALUES
 ('QCF01', 1, 'QCV01', 'QCI01', 'QC01', '2017-06-05 10:00', 2, 200, 100, 70, 'A', 'QCS1', '1001'),
 ('QCF01', 2, 'QCV01', 'QCI02', 'QC01', '2017-06-05 10:00', 1, 50, 50, 30, 'A', 'QCS1', '1001'),
 ('QCF02', 1, 'QCV02', 'QCI01', 'QC01', '2017-06-07 11:00', 1, 100, 100, 70, 'A', 'QCS1', '1001'),
 ('QCF03', 1, 'QCV03', 'QCI02', 'QC02', '2017-06-09 12:00', 3, 150, 50, 30, 'A', NULL, '1001'),
 ('QCF04', 1, NULL, 'QCI02', 'QC02', '2017-06-09 13:00', 1, 50, 50, 30, 'A', NULL, '1001'),
 ('QCF05', 1, 'QCV01', 'QCI02', 'QC01', '2017-05-25 10:00', 1, 50, 50, 30, 'A', 'QCS1', '1001'),
 ('QCF06', 1, 'QCV01', 'QCI01', 'QC01', '2016-06-10 10:00', 1, 100, 100, 70, 'A', 'QCS1', '1001'),
 ('QCF07', 1, 'QCV04', 'QCI01', 'QC02', DATEADD(hour, 10, DATEADD(day, -2, @t)), 1, 100, 100, 70, 'A', 'QCS2', '1001');
INSERT INTO t_rm_vip_acclist (card_id, branch_no, oper_type, oper_des, flow_no, sale_amount, ope_date) VALUES
 ('QCV01', 'QC01', '0', N'会员消费', 'QCF01', 250, '2017-06-05 10:00'), ('QCV02', 'QC01', '0', N'会员消费', 'QCF02', 100, '2017-06-07 11:00'),
 ('QCV03', 'QC02', '2', N'会员消费积分', 'QCF03', 150, '2017-06-09 12:00'), ('QCV01', 'QC01', '1', N'积分调整', 'QCA01', 999, '2017-06-06 10:00');
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, pos_amt, pos_ret_amt, pos_qty, pos_ret_qty, pos_send_qty, cost_price) VALUES
 ('QC01', 'QCI01', '2017-06-05', 200, 0, 2, 0, 0, 70), ('QC01', 'QCI02', '2017-06-05', 50, 0, 1, 0, 0, 30),
 ('QC01', 'QCI01', '2017-06-07', 100, 0, 1, 0, 0, 70), ('QC02', 'QCI02', '2017-06-09', 200, 0, 4, 0, 0, 30),
 ('QC01', 'QCI01', '2016-06-10', 100, 0, 1, 0, 0, 70);
INSERT INTO t_rm_vip_saleman_flow (card_id, old_saleid, oper_date, oper_id, sale_id) VALUES
 ('QCV01', 'QCS2', '2017-06-02 09:00', '1001', 'QCS1'), ('QCV02', 'QCS2', '2017-06-02 15:00', '1001', 'QCS1'), ('QCV03', 'QCS1', '2017-06-04 09:00', '1001', 'QCS2');
INSERT INTO t_sys_saving_grant (branch_no, grant_type, grant_amt, begin_date, end_date) VALUES ('QC01', 'm', 1000, '2017-06-01', '2017-06-30 23:59:59');
INSERT INTO t_rm_vip_savelist (flow_no, branch_no, card_id, oper_des, oper_type, consum_amt, db_flag, ope_date) VALUES
 ('QCL01', 'QC01', 'QCV01', N'储值卡充值', '1', 200, 1, '2017-06-05 10:00'), ('QCL02', 'QC01', 'QCV01', N'储值卡反冲', '1', 50, -1, '2017-06-06 10:00'),
 ('QCL03', 'QC01', 'QCV02', N'储值卡充值', '1', 300, 1, '2017-07-01 10:00');
";
        }
    }
}
