/*
 * Integration tests for the Rpt analytics services, run with RptDataFixture attached as a class
 * fixture. Each test posts JSON through Call, which sends it to api/Rpt/{service}/{method} on the
 * shared web host, fails on any status other than OK with the body in the message, and parses the
 * answer. Data comes back under "result" and out parameters under "out", such as page totals, file
 * paths and errors. The dynamic reports pair a where-condition carrying the login context with
 * conditions carrying the filters. The export and tax invoice tests remove the file or ticket they
 * create, so reruns start from the same state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    /// <summary>
    /// The sales analytics services that are not plain reports: the phone's sale and member monitors, the paged item
    /// analysis, the reports whose columns follow the data, the Excel export and the POS tax invoices.
    /// </summary>
    [Collection("web")]
    public class RptServiceTests : IClassFixture<RptDataFixture>
    {
        /// <summary>
        /// The host shared by every class in the "web" collection. All calls in this class go
        /// through it.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit builds RptDataFixture from the IClassFixture declaration, even though the
        /// constructor takes only the web host.
        /// </summary>
        public RptServiceTests(WebHostFixture web)
        {
            _web = web;
        }

        [Fact]
        public void PhoneMonitorsShowTodayAndTheMonth()
        {
            // Call returns dynamic, so assigning "result" to a JObject is a runtime cast and fails
            // if the service answers with anything else. One sheet for store 9R is paid 10, and it
            // is a member sheet, so the total count and the member count are both 1.
            JObject today = Call("MSaleMonitorAppservice", "Query", "{\"currentOperId\":\"1001\",\"branch_no\":\"9R\"}")["result"];
            Assert.Equal(10m, (decimal)today["pay_amount"]);
            Assert.Equal(1m, (decimal)today["all_sheet_cnt"]);
            Assert.Equal(1m, (decimal)today["vip_sheet_cnt"]);
            // QueryProfitRatio takes the same operator and store as Query but is checked for the
            // month's profit.
            JObject month = Call("MSaleMonitorAppservice", "QueryProfitRatio", "{\"currentOperId\":\"1001\",\"branch_no\":\"9R\"}")["result"];
            Assert.Equal(5m, (decimal)month["profit_amt"]);
            // dateType "day" asks the member analysis for today's member payments and recharges.
            JObject vip = Call("MVipAnalysisAppservice", "Query", "{\"currentOperId\":\"1001\",\"branch_no\":\"9R\",\"dateType\":\"day\"}")["result"];
            Assert.Equal(10m, (decimal)vip["vip_pay"]);
            Assert.Equal(50m, (decimal)vip["recharge_amt"]);
        }

        [Fact]
        public void MixedItemAnalysisPagesTheItems()
        {
            // Each page holds one item, and two items match the filter, so total is 2 and
            // pageCount is 2 (2 items / 1 per page). Ordered by sale_qty_sum, the first page holds
            // 9RI001 with 4 sold and 16 in stock at the store. item_clsno is empty.
            JObject answer = Call("RptMixedItemAnalysisAppService", "QueryItems",
                "{\"conditions\":{\"begin_date\":\"2019-03-04\",\"end_date\":\"2019-03-05\",\"item_no\":\"9RI\",\"orderby\":\"sale_qty_sum\",\"currentOperId\":\"1001\"},"
                + "\"item_clsno\":\"\",\"pageSize\":1,\"pageIndex\":1}");
            Assert.Equal(2, (int)answer["out"]["total"]);
            Assert.Equal(2, (int)answer["out"]["pageCount"]);
            // Single also proves the page holds exactly one row.
            JToken row = ((JArray)answer["result"]).Single();
            Assert.Equal("9RI001", (string)row["item_no"]);
            Assert.Equal(4m, (decimal)row["sale_qty_sum"]);
            Assert.Equal(16m, (decimal)row["stock_qty_branch"]);
        }

        [Fact]
        public void BranchDailyTableHasAColumnPerClass()
        {
            // The login context (operator, login store 0000, trade type, not an area login) and
            // the dates. It goes in as "dic" when building columns and as "whereCondition" when
            // querying.
            const string where = "{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false,\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\"}";
            // The column list follows the data, so the class 9R must yield a field named amt_9R.
            JArray columns = Call("RptBranchDailySummaryTableAppService", "GetGridColumnsDynamic", "{\"dic\":" + where + "}")["result"];
            Assert.Contains(columns, c => (string)c["field"] == "amt_9R");
            string conditions = "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"branch_no\":\"9R\"}";
            // Rows 1 to 10 are requested, sorted by branch_no ascending, and filtered to branch
            // 9R.
            JArray rows = Call("RptBranchDailySummaryTableAppService", "QueryDynamic",
                "{\"beginPosition\":1,\"endPosition\":10,\"sort\":\"branch_no\",\"asc\":true,\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
            // Two rows come back, in branch order, with 30 and then 20 in the amt_9R column.
            Assert.Equal(new[] { 30m, 20m }, rows.Select(r => (decimal)r["amt_9R"]).ToArray());
        }

        /// <summary>The reports whose columns follow the data (a column per store or class): rows and one total.</summary>
        [Theory]
        [InlineData("RptSaleClassSummaryHorRowAppService", 1, "amt_9R02", 20)]
        [InlineData("RptSaleSummaryHorRowAppService", 2, "total_amt", 60)]
        [InlineData("RptBranchDailyDetailTableAppService", 1, "amt_9R", 30)]
        public void DynamicReportSpreadsColumns(string service, int rows, string field, decimal total)
        {
            // Unlike the daily table, this where-condition has no dates; the dates travel in the
            // conditions.
            const string where = "{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false}";
            const string conditions = "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"branch_no\":\"Rpt store 1[9R01];Rpt store 2[9R02]\",\"item_clsno\":\"9R\"}";
            // Both HorRow services keep the store filter, written as "name[code];name[code]". The
            // branch daily detail gets the same conditions with the branch_no pair cut out.
            string filtered = service == "RptSaleClassSummaryHorRowAppService" || service == "RptSaleSummaryHorRowAppService" ? conditions : conditions.Replace(",\"branch_no\":\"Rpt store 1[9R01];Rpt store 2[9R02]\"", "");
            JArray page = Call(service, "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":" + filtered + ",\"whereCondition\":" + where + "}")["result"];
            // The sum call returns "total", the row count, and "row", the totals per column. For
            // example, the sale summary gives 2 rows and a total_amt of 60.
            JObject sum = Call(service, "CreateReportDynamicSum", "{\"conditions\":" + filtered + ",\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(rows, page.Count);
            Assert.Equal(rows, (int)sum["total"]);
            Assert.Equal(total, (decimal)sum["row"][field]);
        }

        /// <summary>A store login that chooses a store outside its own gets neither that store's columns nor its rows.</summary>
        [Theory]
        [InlineData("RptSaleSummaryHorRowAppService", 1)]
        [InlineData("RptSaleClassSummaryHorRowAppService", 1)]
        public void DynamicReportLeavesOutChosenStoresNotManaged(string service, int rows)
        {
            // A store login: operator 9RO1 at store 9R01, while the conditions still choose both
            // 9R01 and 9R02.
            const string where = "{\"currentOperId\":\"9RO1\",\"loginBranchNo\":\"9R01\",\"loginTradeType\":\"0\",\"isArea\":false}";
            const string conditions = "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"branch_no\":\"Rpt store 1[9R01];Rpt store 2[9R02]\",\"item_clsno\":\"9R\"}";
            JArray page = Call(service, "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
            JObject sum = Call(service, "CreateReportDynamicSum", "{\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(rows, page.Count);
            // A JObject indexer returns null for a missing property, so these checks pass only
            // when the amt_9R02 column is absent, not merely zero.
            Assert.All(page, r => Assert.Null(r["amt_9R02"]));
            Assert.NotNull(sum["row"]["amt_9R01"]);
            Assert.Null(sum["row"]["amt_9R02"]);
        }

        /// <summary>The approved requisitions per item and supplier, pivoted into a column per store, and their totals.</summary>
        [Fact]
        public void RequisitionTablePivotsTheStores()
        {
            // The login context with dates, used both to build the store columns and to filter the
            // query.
            const string where = "{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false,\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\"}";
            JArray columns = Call("FindGoodsTableAppService", "GetGridColumnsDynamic", "{\"dic\":" + where + "}")["result"];
            Assert.Contains(columns, c => (string)c["field"] == "qty_9R02");
            // The supplier filter is written as "[code]name".
            const string conditions = "{\"beginDate\":\"2019-03-04\",\"endDate\":\"2019-03-05\",\"supcust_no\":\"[9RS1]Rpt supplier\"}";
            JToken row = ((JArray)Call("FindGoodsTableAppService", "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":"
                + conditions + ",\"whereCondition\":" + where + "}")["result"]).Single();
            Assert.Equal("9RI001", (string)row["item_no"]);
            // The 9R02 column exists for every store, so a store with no requisition shows 0
            // rather than missing.
            Assert.Equal(6m, (decimal)row["qty_9R01"]);
            Assert.Equal(0m, (decimal)row["qty_9R02"]);
            JObject sum = Call("FindGoodsTableAppService", "CreateReportDynamicSum", "{\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(1, (int)sum["total"]);
            Assert.Equal(6m, (decimal)sum["row"]["qty_9R01"]);
            // one store chosen: its column alone is totalled
            sum = Call("FindGoodsTableAppService", "CreateReportDynamicSum", "{\"conditions\":" + conditions.Replace("}", ",\"branch_no\":\"9R01\"}") + ",\"whereCondition\":" + where + "}")["result"];
            // With branch_no 9R01 added to the conditions, only the qty_9R01 total appears and
            // qty_9R02 is absent.
            Assert.Equal(6m, (decimal)sum["row"]["qty_9R01"]);
            Assert.Null(sum["row"]["qty_9R02"]);
        }

        [Fact]
        public void ExportWritesTheRowsAndTotals()
        {
            // Reuses the conditions of RptReportTests and puts reportName after each "{". The
            // export file name then starts with rpt-brand_.
            string conditions = RptReportTests.Conditions.Replace("{", "{\"reportName\":\"rpt-brand\",");
            // The totals are fetched first and handed to Export as "sum", so the file gets the
            // totals along with the rows.
            JObject sum = Call("RptSaleSummaryBrandAppService", "CreateReportSum", "{\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}")["result"];
            // Each column gives its field, title and orderIndex. filePath and error are out
            // parameters the service fills in.
            JObject answer = Call("RptSaleSummaryBrandAppService", "Export", "{\"sort\":null,\"asc\":true,\"sum\":" + sum.ToString()
                + ",\"columns\":[{\"field\":\"item_brand\",\"title\":\"品牌\",\"orderIndex\":1},{\"field\":\"so_amt\",\"title\":\"销售金额\",\"orderIndex\":2}],"
                + "\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\","
                + "\"isAreaLogin\":false,\"currentAreaNo\":null,\"filePath\":null,\"error\":null}");
            // On failure, the error text the service returned becomes the assertion message.
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            string path = (string)answer["out"]["filePath"];
            Assert.StartsWith("ExportFiles/rpt-brand_", path);
            // Climbs from the test's base directory until it finds a folder holding
            // web/Web.config. TrimEnd removes a trailing slash so that GetDirectoryName moves up
            // one level each pass.
            string webDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(webDir, "web", "Web.config"))) webDir = Path.GetDirectoryName(webDir.TrimEnd('/'));
            string file = Path.Combine(webDir, "web", path);
            Assert.True(new FileInfo(file).Length > 0);
            // The export is deleted so test runs do not pile up files.
            File.Delete(file);
        }

        [Fact]
        public void TaxInvoiceIsSavedPrintedAndVoided()
        {
            // Ticket 9RT2 from an earlier run is removed so the first save meets no existing
            // ticket.
            TestDb.Exec("DELETE FROM t_rm_tax_ticket WHERE ticket_no = '9RT2'");
            // The amount is sent as a string.
            const string invoice = "{\"sale_flow_no\":\"9RF0002\",\"branch_no\":\"9R02\",\"ticket_no\":\"9RT2\",\"ticket_code\":\"9RTC\",\"amount\":\"40\"}";
            JObject saved = Call("RptTaxTicketAppServiceForPos", "SaveTaxTicket", "{\"dtos\":[" + invoice + "],\"err\":null}");
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            // The same invoice pointing at an unknown sale flow is refused, and the reason comes
            // back in out.err.
            JObject refused = Call("RptTaxTicketAppServiceForPos", "SaveTaxTicket", "{\"dtos\":[" + invoice.Replace("9RF0002", "9RF9999") + "],\"err\":null}");
            Assert.False((bool)refused["result"]);
            Assert.Equal("单据不存在", (string)refused["out"]["err"]);

            // A fresh ticket is found by its flow number with printed_times 0.
            JArray found = Call("RptTaxTicketAppServiceForPos", "FindBy", "{\"dic\":{\"flow_no\":\"9RF0002\"}}")["result"];
            Assert.Equal(0, (int)found.Single()["printed_times"]);
            // UpdatePrint finds the ticket by code and number together.
            Assert.True((bool)Call("RptTaxTicketAppServiceForPos", "UpdatePrint", "{\"ticket_code\":\"9RTC\",\"ticket_no\":\"9RT2\",\"err\":null}")["result"]);
            // Voiding goes by flow number. Afterwards FindBy and CountBy need destroy "1" to see
            // the ticket, and the print count of 1 is kept.
            Assert.True((bool)Call("RptTaxTicketAppServiceForPos", "DestroyTaxTicket", "{\"flow_no\":\"9RF0002\",\"err\":null}")["result"]);
            JToken voided = ((JArray)Call("RptTaxTicketAppServiceForPos", "FindBy", "{\"dic\":{\"flow_no\":\"9RF0002\",\"destroy\":\"1\"}}")["result"]).Single();
            Assert.Equal(1, (int)voided["printed_times"]);
            Assert.Equal(1, (int)Call("RptTaxTicketAppServiceForPos", "CountBy", "{\"dic\":{\"flow_no\":\"9RF0002\",\"destroy\":\"1\"}}")["result"]);
        }

        /// <summary>
        /// Any non-OK status fails the test at once, with the service, method and body in the
        /// message. The result is dynamic so callers can cast "result" to whatever shape they
        /// expect.
        /// </summary>
        private dynamic Call(string service, string method, string json)
        {
            string answer;
            // The response body comes back through the out parameter.
            HttpStatusCode status = _web.Post("api/Rpt/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
