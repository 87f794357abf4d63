// The member reports that run a procedure first (db/40_procs_Vip.sql) or need conditions of their own, through
// the program's handler on the data of VipSeed: each report takes the conditions its parameters read, answers
// its rows and totals, and the ones the data reaches answer rows; a few answer the figures the data gives.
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
    /// Runs in the shared web collection, so it uses the same WebHostFixture as the other member
    /// test classes.
    /// </summary>
    [Collection("web")]
    public class VipProcedureReportTests : IClassFixture<VipSeed>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// The VipSeed fixture is only needed so that the seeded members, stores and sales exist;
        /// it is not kept.
        /// </summary>
        public VipProcedureReportTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>Report, its own conditions ({today}, {year}, {ly_from}, {ly_to}, {ago41} stand for dates), whether the seed reaches it.</summary>
        public static IEnumerable<object[]> Reports()
        {
            // Each line is report|conditions|flag, where the conditions are extra JSON merged over
            // the base period. Every line here ends in 1, so each of these reports is required to
            // answer at least one row.
            const string list = @"
RptVipActiveBrandConsume|{""flag"":""3""}|1
RptVipActiveClassConsume|{""flag"":""2""}|1
RptVipClassStatistics|{""flag"":""2""}|1
RptVipClassCover|{""span"":""80"",""flag"":""2""}|1
RptVipBrandCrossRate|{""brandNo"":"""",""brandNo1"":""VB1"",""brandNo2"":""VB2"",""brandNo3"":""X"",""flag"":""3""}|1
RptVipClassCrossRate|{""clsNo"":"""",""clsNo1"":""V1"",""clsNo2"":""V2"",""clsNo3"":""X"",""flag"":""2""}|1
RptVipClassCrossBuyAnalysis|{""branchNo"":"""",""clsNo"":"""",""flag"":""2""}|1
RptVipBranchSummary|{""branch_no"":""VR"",""saleId"":"""",""babySex"":"""",""card_type"":""""}|1
RptVipBranchSummaryForDate|{""branch_no"":""VR"",""saleId"":"""",""babySex"":"""",""card_type"":""""}|1
RptVipNewCardSummary|{""branch_no"":""VR"",""saleId"":"""",""babySex"":"""",""card_type"":""""}|1
RptVipNewCardSummaryForDate|{""branch_no"":""VR"",""saleId"":"""",""babySex"":"""",""card_type"":""""}|1
RptVipSalemanSummary|{""branch_no"":""VR"",""saleId"":"""",""babySex"":"""",""card_type"":""""}|1
RptVipGenerateComseqAnalysisForAge|{""beginDate2"":""{ly_from}"",""endDate2"":""{ly_to}"",""clsNo"":"""",""vipFlag"":""1"",""tempTable"":""##vip_test_age""}|1
RptVipGenerateComseqAnalysisForBranch|{""beginDate2"":""{ly_from}"",""endDate2"":""{ly_to}"",""clsNo"":"""",""vipFlag"":"""",""tempTable"":""""}|1
RptVipGenerateComseqAnalysisForCls|{""beginDate2"":""{ly_from}"",""endDate2"":""{ly_to}"",""clsNo"":""V"",""vipFlag"":"""",""tempTable"":""""}|1
RptVipPurchaseConversionForBranch|{""branch_no"":""VR"",""saleId"":""""}|1
RptVipPurchaseConversionForSaleman|{""branch_no"":""VR"",""saleId"":""""}|1
RptVipPurchaseConversionForVip|{""branch_no"":""VR"",""saleId"":"""",""cardType"":"""",""buyCount"":1}|1
RptVipNewTacticsAnalysis|{""year"":""{year}"",""branchNo"":""""}|1
RptVipDevelopmentTransformation|{""beginDate2"":""{ly_from}"",""endDate2"":""{ly_to}"",""branch_no"":""""}|1
RptVipNewEvaluationAnalysisForBranch|{""branchNo"":"""",""saleId"":"""",""sectionBegin"":"""",""sectionEnd"":"""",""tempTable"":""""}|1
RptVipNewEvaluationAnalysisForSaleman|{""branchNo"":"""",""saleId"":"""",""sectionBegin"":""VS1"",""sectionEnd"":""VS2"",""tempTable"":""""}|1
RptVipOverviewAnalysis|{""year"":""{year}"",""branchNo"":"""",""saleId"":""""}|1
RptVipStructuralAnalysisQueryActivity|{""branch_no"":"""",""saleId"":"""",""sectionBegin"":"""",""sectionEnd"":""""}|1
RptVipStructuralAnalysisQueryStructure|{""branch_no"":"""",""saleId"":"""",""sectionBegin"":"""",""sectionEnd"":""""}|1
RptVipStructuralAnalysisQueryCousume|{""sectionBegin"":"""",""sectionEnd"":""""}|1
RptVipNewCustomerRecruitmentAnalysisBranch|{}|1
RptVipStructuralAnalysisQueryMom|{""divMomStartDate"":""30"",""divMomEndDate"":""40"",""branch_no"":""VR""}|1
RptVipStructureComparedAnalysis|{""currentDate"":""{today}"",""compareDate"":""{ago41}"",""branchNo"":"""",""saleId"":"""",""sectionBegin"":"""",""sectionEnd"":""""}|1
RptVipRFMAnalysisVip|{""branchNo"":"""",""vipType"":""""}|1
RptVipRFMAnalysisLatitude|{""branchNo"":"""",""statisticalDimensions"":""M"",""statisticalRange"":""100""}|1
RptVipSaleAnalysis1|{""vipbranch_no"":""VR"",""numDays"":""30"",""numMonths"":""3"",""numCi"":""1"",""numMonths1"":""3"",""numMonery"":""100""}|1
RptVipSalemanSaleAnalysis|{""branchNo"":"""",""saleId"":""""}|1
RptVipSaleManSalePlanAnalysis|{""timeType"":""m"",""branchNo"":"""",""saleId"":""""}|1
RptVipPurchaseFrequencyFSaleManSum|{""sale_man"":""""}|1
RptVipConsumeAnalysis|{""branchNo"":"""",""sectionBegin"":"""",""sectionEnd"":"""",""itemClsNo"":"""",""itemBrand"":"""",""itemNo"":"""",""itemName"":""""}|1
RptVipSavePlanReserveAnalysis|{}|1";
            // Splitting on newline with empty entries removed drops the blank first line of the
            // verbatim string, and Trim strips the indentation and any carriage return. The flag
            // is true only for the text 1, and the JSON may hold no bar because the bar is the
            // field separator.
            return list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim().Split('|'))
                .Select(p => new object[] { p[0], p[1], p[2] == "1" });
        }

        /// <summary>
        /// Fills the date placeholders relative to the current day. {ly_from}..{ly_to} is the
        /// 43-day window that ends exactly one year back, {ago41} is 41 days ago and {year} is the
        /// current year. The placeholders don't overlap, so the order of the replacements doesn't
        /// matter.
        /// </summary>
        private static string Dates(string conditions)
        {
            DateTime today = DateTime.Today;
            return conditions.Replace("{today}", today.ToString("yyyy-MM-dd")).Replace("{year}", today.Year.ToString())
                .Replace("{ly_from}", today.AddYears(-1).AddDays(-43).ToString("yyyy-MM-dd"))
                .Replace("{ly_to}", today.AddYears(-1).ToString("yyyy-MM-dd"))
                .Replace("{ago41}", today.AddDays(-41).ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// The base conditions are the year up to today and IsVipOnly 0; keys in the extra override
        /// them. With Json.NET's default merge settings a null in the extra is not copied, so a
        /// null key ends up absent rather than null.
        /// </summary>
        private static string Conditions(string extra)
        {
            var c = new JObject
            {
                ["beginDate"] = DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd"),
                ["endDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                ["IsVipOnly"] = "0"
            };
            c.Merge(JObject.Parse(Dates(extra)));
            return c.ToString();
        }

        /// <summary>
        /// Same posting helper as the print tests, except that the branch sent is 0000 rather than
        /// a member store.
        /// </summary>
        private JObject Call(string service, string method, string args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args, out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Asks for rows 1 to 50 unsorted. The conditions text is spliced in raw, so it must be a
        /// JSON object, and result must be an array or the cast throws.
        /// </summary>
        private JArray Query(string service, string conditions)
        {
            string args = "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}";
            return (JArray)Call(service, "Query", args)["result"];
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_with_its_conditions_answers_its_rows_and_totals(string report, string extra, bool seeded)
        {
            // Each report's service is its name with AppService appended.
            string service = report + "AppService";
            string conditions = Conditions(extra);
            JArray rows = Query(service, conditions);
            if (seeded) Assert.NotEmpty(rows);
            // The sum call carries the same conditions but no paging or time fields.
            string args = "{\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
            // Checks only that the total is a non-negative integer, not that it matches the row
            // count.
            Assert.True((int)Call(service, "CreateReportSum", args)["result"]["total"] >= 0);
        }

        /// <summary>
        /// Each case drops most of the keys the report list sends, or sends a date as null or
        /// empty, and the procedure must still answer rows. Nulls are lost in the merge, so those
        /// keys simply aren't sent.
        /// </summary>
        [Theory]
        [InlineData("RptVipNewCardSummary", "{\"branch_no\":\"VR\"}")]
        [InlineData("RptVipNewCardSummaryForDate", "{\"branch_no\":\"VR\"}")]
        [InlineData("RptVipSalemanSummary", "{\"branch_no\":\"VR\"}")]
        [InlineData("RptVipNewEvaluationAnalysisForBranch", "{}")]
        [InlineData("RptVipNewEvaluationAnalysisForSaleman", "{\"sectionBegin\":\"VS1\",\"sectionEnd\":\"VS2\"}")]
        [InlineData("RptVipGenerateComseqAnalysisForAge", "{\"beginDate2\":null,\"endDate2\":null,\"vipFlag\":\"1\"}")]
        [InlineData("RptVipGenerateComseqAnalysisForBranch", "{\"beginDate2\":\"{ly_from}\",\"endDate2\":\"{ly_to}\"}")]
        [InlineData("RptVipGenerateComseqAnalysisForCls", "{\"beginDate2\":\"\",\"endDate2\":null,\"clsNo\":\"V\"}")]
        [InlineData("RptVipPurchaseConversionForBranch", "{}")]
        [InlineData("RptVipPurchaseConversionForSaleman", "{}")]
        [InlineData("RptVipPurchaseConversionForVip", "{}")]
        [InlineData("RptVipRFMAnalysisLatitude", "{}")]
        [InlineData("RptVipSaleAnalysis1", "{\"vipbranch_no\":\"VR\"}")]
        [InlineData("RptVipSaleManSalePlanAnalysis", "{\"timeType\":\"m\"}")]
        [InlineData("RptVipSalemanSaleAnalysis", "{}")]
        [InlineData("RptVipStructuralAnalysisQueryActivity", "{}")]
        [InlineData("RptVipStructuralAnalysisQueryStructure", "{\"beginDate\":\"\",\"endDate\":\"\"}")]
        [InlineData("RptVipStructuralAnalysisQueryCousume", "{\"beginDate\":\"\",\"endDate\":\"\"}")]
        public void Procedure_report_with_a_condition_left_out_or_null_answers_its_rows(string report, string extra)
        {
            Assert.NotEmpty(Query(report + "AppService", Conditions(extra)));
        }

        [Fact]
        public void Class_report_counts_the_buying_members_by_baby_stage()
        {
            // Exactly one row for item class V1 is expected among the class rows.
            JToken milk = Query("RptVipActiveClassConsumeAppService", Conditions("{\"flag\":\"2\"}")).Single(r => (string)r["item_clsno"] == "V1");
            Assert.Equal(1m, (decimal)milk["pregnant_num"]);
            Assert.Equal(1m, (decimal)milk["oxmonth_num"]);
            // Two buying members, one counted in each of the two stage columns checked, spent 300
            // in total. The per-member figure is 300 / 2 = 150.
            Assert.Equal(2m, (decimal)milk["active_talnum"]);
            Assert.Equal(300m, (decimal)milk["cust_amount"]);
            Assert.Equal(150m, (decimal)milk["cust_price"]);
        }

        [Fact]
        public void Conversion_counts_the_new_members_who_bought()
        {
            // Branch VR is the condition, and the row for store VR01 is picked out of the answer.
            JToken store = Query("RptVipPurchaseConversionForBranchAppService", Conditions("{\"branch_no\":\"VR\",\"saleId\":\"\"}"))
                .Single(r => (string)r["branch_no"] == "VR01");
            // The store's 2 new members are both counted in saledate_one_num, and none in
            // saledate_two_num.
            Assert.Equal(2m, (decimal)store["n_vip_num"]);
            Assert.Equal(2m, (decimal)store["saledate_one_num"]);
            Assert.Equal(0m, (decimal)store["saledate_two_num"]);
        }

        [Fact]
        public void Stage_comparison_by_store_puts_each_sale_in_the_stage_of_its_period()
        {
            // The comparison needs both the ordinary year period and the second window from a year
            // back; flag 2 is sent with an empty class number.
            var conditions = JObject.Parse(Conditions("{\"beginDate2\":\"{ly_from}\",\"endDate2\":\"{ly_to}\",\"branchNo\":\"VR\",\"clsNo\":\"\",\"flag\":\"2\"}"));
            // QueryDynamic takes the operator and login branch inside whereCondition instead of
            // the current* fields that Query takes.
            var args = new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions,
                ["whereCondition"] = new JObject { ["currentOperId"] = "1001", ["loginBranchNo"] = "0000" }, ["time"] = null
            };
            // The answer's columns are named from stage codes, such as qty_VS1 and last_OTHE, so a
            // seed change to those codes changes the column names.
            JToken store = ((JArray)Call("RptVipAgeClsComseqAnalysisAppService", "QueryDynamic", args.ToString())["result"])
                .Single(r => (string)r["branch_no"] == "VR01");
            Assert.Equal(250m, (decimal)store["qty_VS1"]);
            Assert.Equal(100m, (decimal)store["qty_VS2"]);
            Assert.Equal(100m, (decimal)store["last_OTHE"]);
        }

        [Fact]
        public void Point_ledger_shows_each_card_entry_with_its_sign()
        {
            try
            {
                // Two ledger entries for VC001, five and two days ago and so inside the base year:
                // 25 points with db_flag 1 and a remaining balance of 25, then 4 points with
                // db_flag -1 leaving 21.
                TestDb.Exec(@"INSERT INTO t_rm_vip_acclist (card_id, card_no, card_type, branch_no, flow_no, acc_num, db_flag, remain_acc, oper_des, oper_type, oper_id, ope_date, sale_amount)
                              VALUES ('VC001', 'VC001', 'VQ', 'VR01', 'VA001', 25, '1', '25', N'会员消费积分', '1', '1001', @d1, 250),
                                     ('VC001', 'VC001', 'VQ', 'VR01', 'VA002', 4, '-1', '21', N'积分兑换', '2', '1001', @d2, 0)",
                    "@d1", DateTime.Today.AddDays(-5), "@d2", DateTime.Today.AddDays(-2));
                // Rows are ordered by flow_no so that the first assertion doesn't depend on the
                // order the report answers in.
                var rows = Query("RptScoreFlowAppService", Conditions("{\"card_id\":\"VC001\"}")).OrderBy(r => (string)r["flow_no"]).ToList();
                Assert.Equal(new[] { "VA001", "VA002" }, rows.Select(r => (string)r["flow_no"]));
                // The first entry's 25 points come back as 25, and its sale_amount of 250 comes
                // back as sub_amt.
                Assert.Equal(25m, (decimal)rows[0]["acc_num"]);
                Assert.Equal(250m, (decimal)rows[0]["sub_amt"]);
                // The second entry is stored as a positive 4 with db_flag -1 and is shown as -4,
                // so the sign comes from the flag. The member name is filled from the member
                // table.
                Assert.Equal(-4m, (decimal)rows[1]["acc_num"]);
                Assert.Equal("张一", (string)rows[1]["vip_name"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_vip_acclist WHERE flow_no IN ('VA001', 'VA002')"); }
        }

        [Fact]
        public void Member_portrait_shows_the_member_what_was_bought_and_the_account()
        {
            // Unlike the other reports, the portrait takes an error field as well, and it answers
            // a single object, not an array.
            var args = new JObject
            {
                ["conditions"] = JObject.Parse(Conditions("{\"card_id\":\"VC001\"}")), ["currentOperId"] = "1001", ["currentBranchNo"] = "0000",
                ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null, ["error"] = ""
            };
            // The result has Base, Sale and Acc sections that the assertions below read.
            JToken portrait = Call("RptVipPortraitAnalysisAppService", "Query", args.ToString())["result"];
            Assert.Equal("张一", (string)portrait["Base"]["vip_name"]);
            Assert.Equal("导购甲", (string)portrait["Base"]["sale_name"]);
            // The seeded member shows one purchase worth 250 in total.
            Assert.Equal(1, (int)portrait["Base"]["consume_num"]);
            Assert.Equal(250m, (decimal)portrait["Base"]["consume_amt"]);
            // The first of the sold items must be VI001 with 200 of the 250, and the brands must
            // come in the order VB1, VB2.
            JToken milk = portrait["Sale"]["items"].First;
            Assert.Equal("VI001", (string)milk["code"]);
            Assert.Equal(200m, (decimal)milk["sale_amt"]);
            Assert.Equal(new[] { "VB1", "VB2" }, portrait["Sale"]["brands"].Select(b => (string)b["code"]));
            // The member has no stored value, so save_amt is 0.
            Assert.Equal(0m, (decimal)portrait["Acc"]["save_amt"]);
        }

        [Fact]
        public void Referral_sales_show_what_the_recommended_members_bought()
        {
            try
            {
                // VC002 is made a referral of VC001 only for this check, and finally clears it
                // again even on failure.
                TestDb.Exec("UPDATE t_rm_vip_info SET referrer_id = 'VC001' WHERE card_id = 'VC002'");
                // Exactly one recommended member is expected: VC002, whose 100 in sales is shown
                // with the referrer's name and the salesman.
                JToken member = Query("RptVipRecommendSaleDetailAppService", Conditions("{\"referrer_id\":\"VC001\"}")).Single();
                Assert.Equal("VC002", (string)member["card_id"]);
                Assert.Equal(100m, (decimal)member["sale_money"]);
                Assert.Equal("张一", (string)member["ref_vip_name"]);
                Assert.Equal("导购甲", (string)member["sale_name"]);
                // The sum report gives one row per referrer, with VC001 credited with VC002's 100.
                JToken referrer = Query("RptVipRecommendSaleSumAppService", Conditions("{\"referrer_id\":\"VC001\"}")).Single();
                Assert.Equal("VC001", (string)referrer["card_id"]);
                Assert.Equal(100m, (decimal)referrer["sale_money"]);
                // A min_money of 150 is above the 100, so the referrer drops out and the answer is
                // empty.
                Assert.Empty(Query("RptVipRecommendSaleSumAppService", Conditions("{\"referrer_id\":\"VC001\",\"min_money\":\"150\"}")));
            }
            finally { TestDb.Exec("UPDATE t_rm_vip_info SET referrer_id = NULL WHERE card_id = 'VC002'"); }
        }

        [Fact]
        public void Project_recharges_are_summed_by_store_and_item()
        {
            try
            {
                // Two recharge sheets dated three days ago: CFV001 has approve_flag 1 with 3 ×
                // VI002, and CFV002 has approve_flag 0 with 1 × VI002.
                TestDb.Exec(@"INSERT INTO t_rm_tend_vip_conver_master (sheet_no, trans_no, branch_no, card_id, card_no, approve_flag, work_date, oper_date, sheet_amt, pay_way)
                              VALUES ('CFV001', 'CF', 'VR01', 'VC001', 'VC001', '1', @d, @d, 60, 'RMB'), ('CFV002', 'CF', 'VR01', 'VC002', 'VC002', '0', @d, @d, 20, 'RMB');
                              INSERT INTO t_rm_tend_vip_conver_detail (sheet_no, item_no, real_qty, num1, sale_price) VALUES ('CFV001', 'VI002', 3, 1, 20), ('CFV002', 'VI002', 1, 0, 20);",
                    "@d", DateTime.Today.AddDays(-3));
                // The branch condition VR still answers the VR01 line.
                JToken line = Query("RptVipTendSumQuerySaveSumAppService", Conditions("{\"branch_no\":\"VR\"}")).Single();
                Assert.Equal("VR01", (string)line["branch_no"]);
                Assert.Equal("拉拉裤", (string)line["item_name"]);
                // A single line with real_qty 3 and num1 1 matches CFV001 alone, so the sheet that
                // isn't approved is left out of the sum.
                Assert.Equal(3m, (decimal)line["real_qty"]);
                Assert.Equal(1m, (decimal)line["num1"]);
            }
            finally
            {
                // Detail lines are deleted before their masters, for both sheet numbers.
                TestDb.Exec("DELETE FROM t_rm_tend_vip_conver_detail WHERE sheet_no IN ('CFV001', 'CFV002'); DELETE FROM t_rm_tend_vip_conver_master WHERE sheet_no IN ('CFV001', 'CFV002')");
            }
        }

        public static IEnumerable<object[]> ProcedureReports()
        {
            // These are the seven reports at the head of the list, each run with a flag or code of
            // its own there.
            return new[] { "RptVipActiveBrandConsume", "RptVipActiveClassConsume", "RptVipClassStatistics", "RptVipClassCover",
                "RptVipBrandCrossRate", "RptVipClassCrossRate", "RptVipClassCrossBuyAnalysis" }.Select(r => new object[] { r });
        }

        [Theory]
        [MemberData(nameof(ProcedureReports))]
        public void Procedure_report_without_its_optional_conditions_answers_its_rows(string report)
        {
            // Only the base period and IsVipOnly are sent, so flag, span and the cross codes are
            // all absent.
            Assert.NotEmpty(Query(report + "AppService", Conditions("{}")));
        }

        [Theory]
        [InlineData("RptVipClassCrossRate", "beginDate,endDate")]
        [InlineData("RptVipConsumeAnalysis", "beginDate,endDate,sectionBegin,sectionEnd,branchNo,itemClsNo,itemBrand,itemNo,itemName")]
        public void Report_takes_a_condition_sent_as_null_as_blank(string report, string keys)
        {
            JObject conditions = JObject.Parse(Conditions("{}"));
            // The nulls are set after the merge, so they reach the server as JSON null and are not
            // dropped the way the merge drops them.
            foreach (string key in keys.Split(',')) conditions[key] = JValue.CreateNull();
            Assert.NotEmpty(Query(report + "AppService", conditions.ToString()));
        }

        [Theory]
        [InlineData("RptVipBrandCrossRateAppService", "QueryBrands", "{\"queryText\":\"Y7\",\"currentOperId\":\"1001\",\"pageIndex\":1,\"pageSize\":2}")]
        [InlineData("RptVipClassCrossRateAppService", "QueryItemCls", "{\"currentOperId\":\"1001\",\"strClsNo\":\"\",\"strClsQuery\":\"Y7\",\"pageIndex\":1,\"pageSize\":2}")]
        [InlineData("RptVipClassCrossBuyAnalysisAppService", "QueryItemCls", "{\"currentOperId\":\"1001\",\"strClsNo\":\"\",\"strClsQuery\":\"Y7\",\"pageIndex\":1,\"pageSize\":2}")]
        public void Top_level_lookup_pages_and_counts_only_the_top_level(string service, string method, string args)
        {
            try
            {
                // Class and brand codes Y7 and Y8 are two characters long, while Y701 and Y702 are
                // longer codes that begin with Y7. Y8 has a different code but a name holding the
                // text Y7.
                TestDb.Exec(@"INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('Y701', N'测一段'), ('Y7', N'测大类'), ('Y702', N'测二段'), ('Y8', N'测Y7相关');
                              INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('Y701', N'测子牌一'), ('Y7', N'测品牌'), ('Y702', N'测子牌二'), ('Y8', N'测Y7相关');");
                // Each lookup searches for Y7 with page size 2 on page 1.
                JObject answer = Call(service, method, args);
                // Only the two-character codes are answered: Y7 by its code and Y8 by its name,
                // never the longer Y701 or Y702. The out total counts those same 2.
                Assert.Equal(new[] { "Y7", "Y8" }, answer["result"].Select(r => (string)r["id"]));
                Assert.Equal(2, (int)answer["out"]["total"]);
            }
            finally
            {
                // Both code tables are cleared of all four codes, whichever lookup ran.
                TestDb.Exec("DELETE FROM t_bd_item_cls WHERE item_clsno IN ('Y7', 'Y701', 'Y702', 'Y8'); DELETE FROM t_bd_item_brand WHERE item_brand IN ('Y7', 'Y701', 'Y702', 'Y8')");
            }
        }

        [Fact]
        public void Conversion_report_pages_by_store()
        {
            try
            {
                // A member created 20 days ago at store VR02 gives that store a current count of
                // 1.
                TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, oper_date) VALUES ('VZC01', 'VZC01', N'赵六', 'VQ', 'VR02', '0', @d)",
                    "@d", DateTime.Today.AddDays(-20));
                // Positions 2 to 2 ask for the second row only, so one store must rank ahead of
                // VR02 for VR02 to be the answer.
                string args = "{\"beginPosition\":2,\"endPosition\":2,\"sort\":null,\"asc\":true,\"conditions\":"
                    + Conditions("{\"beginDate2\":\"{ly_from}\",\"endDate2\":\"{ly_to}\",\"branch_no\":\"VR\"}")
                    + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}";
                JToken store = ((JArray)Call("RptVipDevelopmentTransformationAppService", "Query", args)["result"]).Single();
                Assert.Equal("VR02", (string)store["branch_no"]);
                // rn is the row's rank as the report numbers it, and it must equal the requested
                // position.
                Assert.Equal(2, (int)store["rn"]);
                Assert.Equal(1m, (decimal)store["zc_current_num"]);
            }
            finally { TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = 'VZC01'"); }
        }

        [Fact]
        public void Salesman_target_shows_what_was_reached()
        {
            // A monthly (m) target for salesman VS01 at store VR; the row for VS01 is picked from
            // the answer.
            JToken target = Query("RptVipSaleManSalePlanAnalysisAppService", Conditions("{\"timeType\":\"m\",\"branchNo\":\"VR\",\"saleId\":\"VS01\"}"))
                .Single(r => (string)r["sale_id"] == "VS01");
            Assert.Equal(1000m, (decimal)target["total_money"]);
        }
    }
}
