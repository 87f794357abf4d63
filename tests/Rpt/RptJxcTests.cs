using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    /// <summary>
    /// Reports over RptData and the rows added here (codes 9Q, taken out again after each case): the monthly
    /// stock-movement reports with items of differing kb amounts and suppliers in one store, the item reports by
    /// payment with change and gift payments, and the tour-group reports with two guides, a sale paid in two
    /// lines and a store the clerk may not see.
    /// </summary>
    [Collection("web")]
    public class RptJxcTests : IClassFixture<RptDataFixture>
    {
        private const string Clean = @"
DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE '9Q%';
DELETE FROM t_bd_item_info WHERE item_no LIKE '9Q%';
DELETE FROM t_da_jxc_month WHERE item_no LIKE '9Q%';
DELETE FROM t_rm_saleflow WHERE flow_no LIKE '9Q%';
DELETE FROM t_rm_payflow WHERE flow_no LIKE '9Q%';
DELETE FROM t_bd_travel_guide WHERE guide_no LIKE '9Q%';
DELETE FROM t_rm_record_sheet WHERE record_no LIKE '9Q%';
DELETE FROM t_rm_record_sheet_guide WHERE record_no LIKE '9Q%';";

        private const string Seed = @"
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, sale_way, branch_grant, supcust_clsno) VALUES ('9QS2', 'Jxc supplier 2', 'S', 'A', '0000', '');
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, main_supcust, unit_no, item_size, price, sale_price,
                            purchase_tax, sale_tax, item_stock, item_sup_flag, build_date, status, sale_flag, travel_flag, combine_sta)
VALUES ('9QI003', '9Q3', 'Jxc item 3', '9R01', '9RB', '9QS2', 'pc', 'L', 4, 10, 0, 0, '1', 'A', '2019-03-01', '1', '0', '1', '0');
-- item 3 of the supplier 9QS2 in March: store 1 sold 1 for 10 with a kb amount of 5, store 2 sold 2 for 20 with 7
INSERT INTO t_da_jxc_month (branch_no, item_no, oper_date, cost_price, pos_price, init_qty, init_amt, init_amt2, pi_qty, pi_amt, so_qty, so_amt,
       pos_qty, pos_amt, mi_qty, mi_amt, mo_qty, mo_amt, oo_qty, oo_amt, oo_cost_amt, mo_cost_amt, avg_cost_amt, avg_profit_amt, kb_amt2,
       settle_qty, settle_amt, settle_amt2, cost_change_amt)
VALUES ('9R01', '9QI003', '201903', 4, 10, 0, 0, 0, 0, 0, 0, 0, 1, 10, 0, 0, 0, 0, 0, 0, 0, 0, 4, 6, 5, 0, 0, 0, 0),
       ('9R02', '9QI003', '201903', 4, 10, 0, 0, 0, 0, 0, 0, 0, 2, 20, 0, 0, 0, 0, 0, 0, 0, 0, 8, 12, 7, 0, 0, 0, 0);
-- a sale of 30 at the till 9Q01 paid 35 in cash with 10 change and a gift of 5
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, oper_id, sale_price, sale_qnty, sale_money, source_price, sell_way, cost_price)
VALUES ('9QF0001', 1, '9Q01', '9RI001', '2019-03-04 11:00:00', '9RO1', 10, 3, 30, 10, 'A', 5);
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, oper_date, oper_id, pay_way, pay_amount, sale_amount, sell_way, pay_flag)
VALUES ('9QF0001', 1, '9Q01', '2019-03-04 11:00:00', '9RO1', '9RC', 35, 30, 'A', '1'),
       ('9QF0001', 2, '9Q01', '2019-03-04 11:00:00', '9RO1', '9RC', 10, 30, 'D', '1'),
       ('9QF0001', 3, '9Q01', '2019-03-04 11:00:00', '9RO1', '9QG', 5, 30, 'C', '1');
-- a second tour group at store 2 with two guides: a sale of 20 and one of 40 paid in two lines
INSERT INTO t_bd_travel_guide (guide_no, guide_name, guide_cls_no, branch_no, phone) VALUES ('9QG2', 'Jxc guide 2', '9RGC', '9R02', '138');
INSERT INTO t_rm_record_sheet (record_no, reception_no, agency_no, branch_no, person_num, recept_date, status) VALUES ('9QR1', '9QN1', '9RA1', '9R02', 6, '2019-03-05 09:00:00', '1');
INSERT INTO t_rm_record_sheet_guide (record_no, guide_no, other_fee) VALUES ('9QR1', '9RG1', 0), ('9QR1', '9QG2', 0);
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, oper_id, sale_price, sale_qnty, sale_money, source_price, sell_way, cost_price)
VALUES ('9QF0002', 1, '9R02', '9RI002', '2019-03-05 11:00:00', '9RO1', 20, 1, 20, 20, 'A', 8),
       ('9QF0003', 1, '9R02', '9RI002', '2019-03-05 12:00:00', '9RO1', 20, 2, 40, 20, 'A', 8);
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, oper_date, oper_id, pay_way, pay_amount, sale_amount, sell_way, pay_flag, record_no)
VALUES ('9QF0002', 1, '9R02', '2019-03-05 11:00:00', '9RO1', '9RC', 20, 20, 'A', '1', '9QR1'),
       ('9QF0003', 1, '9R02', '2019-03-05 12:00:00', '9RO1', '9RC', 30, 40, 'A', '1', '9QR1'),
       ('9QF0003', 2, '9R02', '2019-03-05 12:00:00', '9RO1', '9RK', 10, 40, 'A', '1', '9QR1');";

        private const string Admin = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\"";
        private const string Clerk = ",\"currentOperId\":\"9RO1\",\"currentBranchNo\":\"9R01\"";

        private readonly WebHostFixture _web;

        public RptJxcTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>Items of one store with differing kb amounts make one row of their class or brand, the kb amounts summed.</summary>
        [Theory]
        [InlineData("RptMonthJXCBigClassAnalysisAppService")]
        [InlineData("RptMonthJXCBrandAnalysisAppService")]
        [InlineData("RptMonthJXCClassAnalysisAppService")]
        [InlineData("RptMonthJXCMidClassAnalysisAppService")]
        public void MonthReportSumsTheKbAmountsOfAStore(string service)
        {
            WithRows(() =>
            {
                JArray page = Report(service, RptReportTests.ConditionsOf("{\"branch_no\":\"9R01\"}"), Admin, 1);
                Assert.Equal(40m, (decimal)page[0]["pos_amt"]);
                Assert.Equal(5m, (decimal)page[0]["kb_sale_amt"]);
            });
        }

        [Fact]
        public void MonthItemSumAddsTheStoresOfAnItem()
        {
            WithRows(() =>
            {
                JArray page = Report("RptMonthJXCItemSumAnalysisAppService", RptReportTests.ConditionsOf("{\"item_no\":\"9QI003\"}"), Admin, 1);
                Assert.Equal(30m, (decimal)page[0]["pos_amt"]);
                Assert.Equal(12m, (decimal)page[0]["kb_sale_amt"]);
            });
        }

        /// <summary>The supplier summary gives a subtotal for each supplier of the store, after that supplier's rows.</summary>
        [Fact]
        public void MonthSupplierSummaryHasASubtotalPerSupplier()
        {
            WithRows(() =>
            {
                string conditions = RptReportTests.ConditionsOf("{\"branch_no\":\"9R01\"}");
                JToken page = Call("RptMonthJXCAnalysisGroupAppService", "Query", "{\"mapping\":null,\"pageIndex\":1,\"pageSize\":50,\"sort\":null,\"asc\":true,\"conditions\":"
                    + conditions + Admin + ",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}")["result"];
                Assert.Equal(new[] { "9QI003", null, "9RI001", null }, page.Select(r => (string)r["item_no"]).ToArray());
                Assert.Equal(new[] { 10m, 30m }, page.Where(r => (int?)r["level"] == 1).Select(r => (decimal)r["pos_amt"]).ToArray());
            });
        }

        /// <summary>A filter sent as null is no filter.</summary>
        [Fact]
        public void MonthItemReportTakesANullFilter()
        {
            JArray page = Report("RptMonthItemJXCAnalysisAppService", RptReportTests.Conditions.Replace("{", "{\"item_no\":null,"), Admin, 2);
            Assert.Equal(50m, page.Sum(r => (decimal)r["pos_amt"]));
        }

        /// <summary>Without a class level the share report lists the items' own classes.</summary>
        [Fact]
        public void ClassShareReportRunsWithoutALevel()
        {
            JArray page = Report("RptSaleMaxClsRateService", RptReportTests.Conditions, Admin, 2);
            Assert.Equal(60m, page.Sum(r => (decimal)r["totalall"]));
        }

        /// <summary>With price data rights on, the clerk granted the brand 9R sees the class sales of its store.</summary>
        [Fact]
        public void ClassSalesKeepToTheClerksBrands()
        {
            const string clean = "DELETE FROM t_sys_system WHERE sys_var_id = 'price_data_grant'; DELETE FROM t_sys_oper_data_grant WHERE oper_id = '9RO1';";
            TestDb.Exec(clean + "INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('price_data_grant', '1');"
                + "INSERT INTO t_sys_oper_data_grant (oper_id, data_type, data_no, data_grant) VALUES ('9RO1', '1', '9R', '1');");
            try
            {
                JArray page = Report("RptSaleClsSummaryAppService", RptReportTests.Conditions, Clerk, 1);
                Assert.Equal(40m, (decimal)page[0]["sale_amt"]);
            }
            finally
            {
                TestDb.Exec(clean);
            }
        }

        /// <summary>The guides' commission without a commission type, rate or head price.</summary>
        [Fact]
        public void GuideCommissionRunsWithoutRateOrPrice()
        {
            JArray page = Report("RptGuideExtractSummaryAppService", "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\"}", Admin, 1);
            Assert.Equal(30m, (decimal)page[0]["sale_amt"]);
            Assert.Equal(0m, (decimal)page[0]["all_extract_amt"]);
        }

        /// <summary>A sale paid in cash less the change and with a gift: the cash less the change is spread over it, the gift counts 0.</summary>
        [Theory]
        [InlineData("RptItemPayWayDetailAppService", 3)]
        [InlineData("RptItemPayWaySumAppService", 2)]
        public void PaymentsWithChangeAndGiftAreSpreadOverTheItems(string service, int rows)
        {
            WithRows(() =>
            {
                JArray page = Report(service, "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"branch_no\":\"9Q\"}", Admin, rows);
                Assert.Equal(25m, page.Sum(r => (decimal?)r["assign_amount"] ?? 0m));
            });
        }

        /// <summary>A tour group with two guides: each sale once, the group once with all its sales.</summary>
        [Fact]
        public void TourGroupWithTwoGuidesCountsItsSalesOnce()
        {
            WithRows(() =>
            {
                const string conditions = "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"record_no\":\"9QR1\"}";
                JArray lines = Report("RptReceptAnalysisDetailAppService", conditions, Admin, 2);
                Assert.Equal(60m, lines.Sum(r => (decimal)r["sale_money"]));
                JArray groups = Report("RptReceptAnalysisSummaryAppService", conditions, Admin, 1);
                Assert.Equal(60m, (decimal)groups[0]["sale_amt"]);
            });
        }

        /// <summary>The clerk of store 1 sees the tour groups of store 1 only.</summary>
        [Theory]
        [InlineData("RptReceptAnalysisDetailAppService")]
        [InlineData("RptReceptAnalysisSummaryAppService")]
        [InlineData("RptReceptProvinceAnalysisAppService")]
        public void TourGroupReportsKeepToTheClerksStore(string service)
        {
            WithRows(() =>
            {
                JArray page = Report(service, "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\"}", Clerk, 1);
                Assert.Equal("9R01", (string)page[0]["branch_no"]);
            });
        }

        private void WithRows(System.Action test)
        {
            TestDb.Exec(Clean + Seed);
            try
            {
                test();
            }
            finally
            {
                TestDb.Exec(Clean);
            }
        }

        /// <summary>The report's totals and first page as the given operator; both count the given rows.</summary>
        private JArray Report(string service, string conditions, string login, int rows)
        {
            JObject sum = (JObject)Call(service, "CreateReportSum", "{\"conditions\":" + conditions + login + ",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}")["result"];
            Assert.Equal(rows, (int)sum["total"]);
            JArray page = (JArray)Call(service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions + login
                + ",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":\"" + (string)sum["time"] + "\"}")["result"];
            Assert.Equal(rows, page.Count);
            return page;
        }

        private JObject Call(string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rpt/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
