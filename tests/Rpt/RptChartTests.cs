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
            yield return C("ChartBigClsSaleAnalysisAppService", 2, 50);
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

        private dynamic Call(string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rpt/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }
    }
}
