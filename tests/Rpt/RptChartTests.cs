using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    /// <summary>
    /// The home-page dashboards and the phone's reports over RptData, as the administrator at the head office: the
    /// points (or rows) each gives and the total of their values.
    /// </summary>
    [Collection("web")]
    public class RptChartTests : IClassFixture<RptDataFixture>
    {
        private readonly WebHostFixture _web;

        public RptChartTests(WebHostFixture web)
        {
            _web = web;
        }

        public static IEnumerable<object[]> Charts()
        {
            yield return C("ChartBigClsSaleAnalysisAppService", 1, 50);
            yield return C("ChartBranchSaleAnalysisAppService", 2, 50);
            yield return C("ChartConsumPeriodAmtAnalysisAppService", 24, 90);
            yield return C("ChartConsumPeriodAnalysisAppService", 24, 3);
            yield return C("ChartCouponAnalysisAppService", 12, 2);
            yield return C("ChartSaleQtyAnalysisAppService", 2, 4);
            yield return C("ChartSaleQtyAnalysisClsAppService", 1, 4);
            yield return C("ClsChartSaleRateAnalysisAppService", 1, 60);
            yield return C("ChartVipSaleRateAnalysisAppService", 1, 1);
            yield return C("ChartVipSaleRateAmtAnalysisAppService", 1, 30);
            yield return C("ChartSaleQtyAnalysisBrandAppService", 1, 4);
            yield return C("ChartBigBrandSaleAnalysisAppService", 1, 50, "{\"noZero\":true}");
            yield return C("ChartBigBrandSaleAnalysisAppService", 1, 50);
        }

        private static object[] C(string service, int points, decimal total, string conditions = null)
        {
            return new object[] { service, points, total, conditions };
        }

        [Theory]
        [MemberData(nameof(Charts))]
        public void ChartGivesItsPoints(string service, int points, decimal total, string own)
        {
            JArray chart = Call(service, "Query", "{\"conditions\":" + RptReportTests.ConditionsOf(own)
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            Assert.Equal(points, chart.Count);
            Assert.Equal(total, chart.Sum(p => p["value"].Type == JTokenType.Array ? p["value"].Sum(v => (decimal)v) : ((decimal?)p["value"] ?? 0)));
        }

        /// <summary>The phone's reports of a day: the rows per store and their total sales.</summary>
        [Theory]
        [InlineData("ChartSalesAmountOfToDayAppService", 1, "sale_amt", 40)]
        [InlineData("ChartTodaySalesAppService", 2, "sale_amt", 40)]
        public void PhoneReportGivesTheDay(string service, int rows, string field, decimal total)
        {
            string args = "{\"conditions\":" + RptReportTests.Conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
            JArray page = Call(service, "Query", args);
            JObject sum = Call(service, "CreateReportSum", args);
            Assert.Equal(rows, page.Count);
            Assert.Equal(rows, (int)sum["total"]);
            Assert.Equal(total, (decimal)sum["row"][field]);
        }

        /// <summary>
        /// The charts over the whole company, which no store filter narrows: today's sales by hour, today's payments by
        /// pay way, and the payments with and without a member card. Other rows may add to them, so RptData's part is
        /// checked: today's sale of 10 in its hour, the one payment in cash, the card payments.
        /// </summary>
        [Fact]
        public void CompanyChartsCountTodaysSale()
        {
            string args = "{\"conditions\":" + RptReportTests.Conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
            JArray hours = Call("ChartTodaySaleAnalysisAppService", "Query", args);
            Assert.Equal(24, hours.Count);
            int slot = System.DateTime.Now.AddMinutes(-1).Hour + 1;
            Assert.True((decimal)hours.Single(p => (string)p["name"] == slot.ToString())["value"][0] >= 10m);
            JArray payWays = Call("ChartPayWayRateAnalysisAppService", "Query", args);
            Assert.Equal(1, (int)payWays.Single(p => (string)p["name"] == "Rpt cash")["value"]);
            JArray cards = Call("ChartSaleFlowRateAnalysisAppService", "Query", args);
            Assert.Equal(new[] { "vipsale", "novipsale" }, cards.Select(p => (string)p["name"]).ToArray());
            Assert.True((decimal)cards[0]["value"] >= 80m);
        }

        /// <summary>The phone's sales of today per store with the members' top-ups (a batch of temporary tables, listed only).</summary>
        [Fact]
        public void PhoneSalesListTheStores()
        {
            JArray rows = Call("MRptTodaySalesAppservice", "Query", "{\"conditions\":" + RptReportTests.Conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            Assert.Equal(new[] { "9R01", "9R02" }, rows.Select(r => (string)r["branch_no"]).OrderBy(b => b).ToArray());
            Assert.Equal(10m, rows.Sum(r => (decimal)r["sale_amt"]));
            Assert.Equal(50m, rows.Sum(r => (decimal)r["czcz_amt"]));
        }

        /// <summary>The salesman's commission of this month, computed step by step of the plan on the phone.</summary>
        [Fact]
        public void SalesmanPlanIsComputedForTheMonth()
        {
            JArray steps = Call("MRptSaleManPlanAnalysisAppservice", "Query", "{\"conditions\":{\"sale_id\":\"9RM1\"}"
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            Assert.Equal(new[] { 10m, 20m }, steps.Select(r => (decimal)r["deduct_num"]).OrderBy(v => v).ToArray());
        }

        private const string StoreClerk = ",\"currentOperId\":\"9RO1\",\"currentBranchNo\":\"9R01\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
        private const string Admin = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";

        /// <summary>The member visit chart for a store's clerk, whose rights limit it to the store.</summary>
        [Fact]
        public void MemberVisitChartRunsForAStoreClerk()
        {
            JArray chart = Call("ChartVipSaleRateAnalysisAppService", "Query", "{\"conditions\":" + RptReportTests.Conditions + StoreClerk);
            Assert.Equal(1, chart.Sum(p => (int)p["value"]));
        }

        /// <summary>The member payment chart counts only the payments of sales of the chosen class.</summary>
        [Fact]
        public void MemberPaymentChartFollowsTheClass()
        {
            JArray chart = Call("ChartVipSaleRateAmtAnalysisAppService", "Query", "{\"conditions\":" + RptReportTests.ConditionsOf("{\"item_clsno\":\"9Z\"}") + Admin);
            Assert.Empty(chart);
        }

        /// <summary>A daily row without wholesale figures still counts its POS sale of 20 (store 1, 4 March).</summary>
        [Fact]
        public void DailyRowWithoutWholesaleCounts()
        {
            TestDb.Exec(@"INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, main_sup, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, so_qty, so_amt)
VALUES ('9R01', '9RI002', '2019-03-04', '9RS1', 2, 20, 0, 0, 0, NULL, NULL)");
            try
            {
                string args = "{\"conditions\":" + RptReportTests.Conditions + Admin;
                JArray classes = Call("ClsChartSaleRateAnalysisAppService", "Query", args);
                Assert.Equal(80m, (decimal)classes.Single()["value"]);
                JObject day = Call("ChartSalesAmountOfToDayAppService", "CreateReportSum", args);
                Assert.Equal(60m, (decimal)day["row"]["sale_amt"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no = '9R01' AND item_no = '9RI002' AND oper_date = '2019-03-04'");
            }
        }

        /// <summary>The phone's sales of today, a page of them in ascending order with no column chosen.</summary>
        [Fact]
        public void PhoneSalesPageInTheDefaultOrder()
        {
            JArray rows = Call("MRptTodaySalesAppservice", "SalesQuery", "{\"data\":" + RptReportTests.ConditionsOf("{\"pageIndex\":1,\"pageSize\":10,\"sort\":\"asc\"}")
                + ",\"CurrentOperId\":\"1001\",\"CurrentBranchNo\":\"0000\",\"CurrentBranchTradeType\":\"0\",\"IsAreaLogin\":false,\"CurrentAreaNo\":null}");
            Assert.Equal(new[] { "9R01", "9R02" }, rows.Select(r => (string)r["branch_no"]).OrderBy(b => b).ToArray());
        }

        /// <summary>The commissions of all salesmen when none is chosen, 9RM1's among them.</summary>
        [Fact]
        public void SalesmanPlanIsComputedForAllSalesmen()
        {
            JArray steps = Call("MRptSaleManPlanAnalysisAppservice", "Query", "{\"conditions\":{}" + Admin);
            Assert.Equal(new[] { 10m, 20m }, steps.Where(r => (string)r["deduct_no"] == "9RD1").Select(r => (decimal)r["deduct_num"]).OrderBy(v => v).ToArray());
        }

        /// <summary>The requisitions of a class, pivoted per store, and the totals of the stores of a code prefix.</summary>
        [Fact]
        public void RequisitionTableFiltersTheClassAndSumsTheStoresOfAPrefix()
        {
            const string where = "{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false,\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\"}";
            const string conditions = "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"supcust_no\":\"[9RS1]Rpt supplier\"";
            JToken row = ((JArray)Call("FindGoodsTableAppService", "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":"
                + conditions + ",\"item_clsno\":\"9R\"},\"whereCondition\":" + where + "}")).Single();
            Assert.Equal(6m, (decimal)row["qty_9R01"]);
            Assert.Empty((JArray)Call("FindGoodsTableAppService", "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":"
                + conditions + ",\"item_clsno\":\"9Z\"},\"whereCondition\":" + where + "}"));
            JObject sum = Call("FindGoodsTableAppService", "CreateReportDynamicSum", "{\"conditions\":" + conditions + ",\"branch_no\":\"9R\"},\"whereCondition\":" + where + "}");
            Assert.Equal(6m, (decimal)sum["row"]["qty_9R01"]);
        }

        /// <summary>The tour group commission reports of the agency with no type, rate or per-head price entered.</summary>
        [Theory]
        [InlineData("RptAgencyExtractClassAppService")]
        [InlineData("RptAgencyExtractReceptionAppService")]
        [InlineData("RptAgencyExtractSummaryAppService")]
        public void CommissionReportRunsWithoutRates(string service)
        {
            string args = "{\"conditions\":{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"agency_no\":\"9RA1\"}" + Admin;
            JObject sum = Call(service, "CreateReportSum", args);
            Assert.Equal(1, (int)sum["total"]);
            Assert.Equal(30m, (decimal)sum["row"]["sale_amt"]);
        }

        /// <summary>Two groups of 10 people of the agency: 20 people at 5 a head.</summary>
        [Fact]
        public void AgencySummaryCountsEachGroup()
        {
            TestDb.Exec(@"INSERT INTO t_rm_record_sheet (record_no, reception_no, agency_no, branch_no, person_num, recept_date, status) VALUES ('9RR2', '9RN2', '9RA1', '9R01', 10, '2019-03-05 09:00:00', '1');
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, oper_id, sale_price, sale_qnty, sale_money, source_price, sell_way, cost_price)
VALUES ('9RF0021', 1, '9R01', '9RI001', '2019-03-05 10:00:00', '9RO1', 10, 2, 20, 10, 'A', 5);
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, oper_date, oper_id, pay_way, pay_amount, sale_amount, sell_way, pay_flag, record_no)
VALUES ('9RF0021', 1, '9R01', '2019-03-05 10:00:00', '9RO1', '9RC', 20, 20, 'A', '1', '9RR2');");
            try
            {
                JObject sum = Call("RptAgencyExtractSummaryAppService", "CreateReportSum", "{\"conditions\":"
                    + RptReportTests.ConditionsOf("{\"person_price\":\"5\"}") + Admin);
                Assert.Equal(50m, (decimal)sum["row"]["sale_amt"]);
                Assert.Equal(20m, (decimal)sum["row"]["person_num"]);
                Assert.Equal(100m, (decimal)sum["row"]["person_extract_amt"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_record_sheet WHERE record_no = '9RR2'; DELETE FROM t_rm_saleflow WHERE flow_no = '9RF0021'; DELETE FROM t_rm_payflow WHERE flow_no = '9RF0021';");
            }
        }

        /// <summary>The daily area report of store 1's clerk: only store 1's sales and cash (15 of the 40 taken in cash on 4 March).</summary>
        [Fact]
        public void AreaDayReportKeepsToTheClerksStore()
        {
            TestDb.Exec(@"INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, oper_date, oper_id, pay_way, pay_amount, sale_amount, sell_way, pay_flag, coin_rate)
VALUES ('9RF0031', 1, '9R01', '2019-03-04 11:00:00', '9RO1', 'RMB', 15, 15, 'A', '1', 1), ('9RF0032', 1, '9R02', '2019-03-04 12:00:00', '9RO1', 'RMB', 25, 25, 'A', '1', 1);");
            try
            {
                JObject sum = Call("RptAreaSaleQueryDayAppService", "CreateReportSum", "{\"conditions\":" + RptReportTests.Conditions + StoreClerk);
                Assert.Equal(1, (int)sum["total"]);
                Assert.Equal(40m, (decimal)sum["row"]["so_amt"]);
                Assert.Equal(15m, (decimal)sum["row"]["rmb_amt"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_payflow WHERE flow_no IN ('9RF0031', '9RF0032')");
            }
        }

        private dynamic Call(string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rpt/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }
    }
}
