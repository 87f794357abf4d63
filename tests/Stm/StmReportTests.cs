using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Stm
{
    /// <summary>
    /// The stock reports (Stm, Ixviro), run as the screens run them, as the administrator at the head office: the
    /// totals (CreateReportSum) and the first page (Query) over StmData, filtered to its stores, class and days.
    /// One case per report: the number of rows and one total its query computes from the data.
    /// </summary>
    [Collection("web")]
    public class StmReportTests : IDisposable
    {
        private const string Conditions = "{\"beginDate\":\"2019-04-08\",\"endDate\":\"2019-04-09\",\"branch_no\":\"9S\",\"item_clsno\":\"9S\"}";
        private const string Login = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null";

        private readonly WebHostFixture _web;

        public StmReportTests(WebHostFixture web)
        {
            _web = web;
            StmData.Make();
        }

        public void Dispose()
        {
            StmData.Clear();
        }

        public static IEnumerable<object[]> Reports()
        {
            // stock on hand: 16 of item 1 (cost 80) and 4 of item 2 (cost 32), 4 and 2 boxes
            yield return R("Stm", "RptBatchStockQueryAppService", 1, "stock_qty", 16);
            yield return R("Stm", "RptStockQueryBranchAppService", 2, "stock_qty", 20);
            yield return R("Stm", "RptStockQueryBigClassAppService", 1, "stock_amt", 112);
            yield return R("Stm", "RptStockQueryBrandAppService", 1, "large_qty", 6);
            yield return R("Stm", "RptStockQueryClassAppService", 1, "stock_amt", 112);
            yield return R("Stm", "RptStockQuerySupplyAppService", 1, "stock_amt", 112);
            yield return R("Stm", "RptStockQueryWSNoneSubSumAppService", 2, "stock_qty", 20);
            yield return R("Ixviro", "RptStockQueryItemAppService", 2, "stock_qty", 20);
            // retail value 240 less cost 112
            yield return R("Stm", "RptStockQuerySummaryCcAppService", 2, "jxc_diff_amt", 128);
            // item 1 is 4 below its lower limit of 20: 34 to reach the upper limit of 50
            yield return R("Stm", "RptStockWarningAppService", 1, "pur_qty", 34);
            // the loss sheet: 2 at 5, against 10 received
            yield return R("Stm", "RptBreakageQuerySumAppService", 1, "real_qty", 2);
            yield return R("Stm", "RptLossQueryBranchSumAppService", 1, "jo_qty", 2);
            yield return R("Stm", "RptLossQueryItemBrandAppService", 1, "di_qty", 10);
            yield return R("Stm", "RptLossQueryItemClsAppService", 1, "jo_qty", 2);
            yield return R("Stm", "RptLossQueryItemDetailAppService", 1, "jo_qty", 2);
            // the transfer-out: 1 at 8
            yield return R("Stm", "RptStockAdjustQuerySumAppService", 1, "real_qty", -1);
            yield return R("Stm", "RptStockAdjustQueryTopAppService", 1, "sub_amt", -8);
            // the count: 15 found of 16, one missing at 5 (retail 10)
            yield return R("Stm", "RptPDSheetAnalysisBranchAppService", 1, "balance_qty", -1);
            yield return R("Stm", "RptPDSheetAnalysisBrandAppService", 1, "balance_amt", -5);
            yield return R("Stm", "RptPDSheetAnalysisClsAppService", 1, "sale_amt", -10);
            yield return R("Stm", "RptPDSheetAnalysisSupplierAppService", 1, "balance_sale_amt", -10);
            yield return R("Stm", "RptPDSheetAnalysisWSAppService", 1, "check_qty", 15);
            // the counted item lies outside the count's class range
            yield return R("Stm", "RptPDSheetAnalysisMoreAppService", 1, null, 0);
            // the stock ledger: in 10, out 2 and 1 (18 at cost)
            yield return R("Stm", "RptStockInOutNotSmallAppService", 3, "out_qty", 3);
            // the places of the stock rooms: item 1 on shelf 9SP1 (counted once per item), item 2 on none
            yield return R("Stm", "RptStockQueryPlaceAppService", 2, "stock_qty", 16);
            yield return R("Stm", "RptStockInOutSummaryAppService", 2, "out_amt", 18);
        }

        private static object[] R(string module, string service, int rows, string field, decimal value)
        {
            return new object[] { module, service, rows, field, value };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void ReportTotalsAndPageCountItsRows(string module, string service, int rows, string field, decimal value)
        {
            JObject sum = Call(module, service, "CreateReportSum", "{\"conditions\":" + Conditions + Login + "}")["result"];
            Assert.Equal(rows, (int)sum["total"]);
            if (field != null) Assert.Equal(value, (decimal)sum["row"][field]);
            JToken page = Call(module, service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions
                + Login + ",\"time\":\"" + (string)sum["time"] + "\"}")["result"];
            Assert.Equal(rows, page.Count());
        }

        public static IEnumerable<object[]> GroupReports()
        {
            // per store and reason, per item and reason, per stock room and place, per store and item: a subtotal after each group
            yield return R("Stm", "RptBreakageQueryBranchReasonGroupAppService", 2, "sub_amt", 10);
            yield return R("Stm", "RptStockAdjustQueryBranchResonGroupAppService", 2, "sub_amt", -8);
            yield return R("Stm", "RptStockAdjustQuerySumGroupAppService", 2, "Csub_amt", -8);
            yield return R("Stm", "RptStockQueryWSAppService", 4, "stock_qty", 20);
            yield return R("Stm", "RptStockQueryWStockAppService", 4, "stock_qty", 20);
            yield return R("Stm", "RptStockInOutAppService", 5, "in_qty", 10);
        }

        /// <summary>
        /// A report grouped into subtotals: its totals, the shown rows (CreateMapping: the row numbers with a subtotal
        /// row after each group, whose subtotals add up to the total) and its rows (Query).
        /// </summary>
        [Theory]
        [MemberData(nameof(GroupReports))]
        public void GroupedReportAddsSubtotals(string module, string service, int shownRows, string field, decimal value)
        {
            JObject sum = Call(module, service, "CreateReportSum", "{\"conditions\":" + Conditions + Login + "}")["result"];
            Assert.Equal(value, (decimal)sum["row"][field]);
            string time = ",\"time\":\"" + (string)sum["time"] + "\"}";
            JObject mapping = Call(module, service, "CreateMapping", "{\"sort\":null,\"asc\":true,\"conditions\":" + Conditions + Login + time)["result"];
            Assert.Equal(shownRows, mapping.Count);
            List<JToken> subtotals = mapping.Properties().Select(p => p.Value).Where(v => v.Type == JTokenType.Object).ToList();
            Assert.All(subtotals, s => Assert.Equal(1, (int)s["level"]));
            Assert.Equal(value, subtotals.Sum(r => (decimal)r[field]));
            JToken page = Call(module, service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions + Login + time)["result"];
            Assert.Equal((int)sum["total"], page.Count());
            Assert.Equal(shownRows - subtotals.Count, page.Count());
        }

        /// <summary>The stock per stock room side by side: a column per chosen room, the rows and the totals per room.</summary>
        [Fact]
        public void StockByRoomHasAColumnPerRoom()
        {
            const string service = "RptStockQueryBranchHorRowAppService";
            const string rooms = "Stm stock room 1[9S0101];Stm stock room 2[9S0201]";
            string conditions = "{\"branch_no\":\"" + rooms + "\",\"item_no\":\"9S\"}";
            string where = "{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false}";
            JArray columns = Call("Stm", service, "GetGridColumnsDynamic", "{\"dic\":{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false,\"branch_no\":\"" + rooms + "\"}}")["result"];
            Assert.Contains(columns, c => (string)c["field"] == "qty_9S0201");
            JArray page = Call("Stm", service, "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(2, page.Count);
            Assert.Equal(16m, (decimal)page.Single(r => (string)r["item_no"] == "9SI001")["qty_9S0101"]);
            JObject sum = Call("Stm", service, "CreateReportDynamicSum", "{\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(4m, (decimal)sum["row"]["qty_9S0201"]);
            Assert.Equal(20m, (decimal)sum["row"]["total_qty"]);
        }

        /// <summary>A store login without the other-stock right that chooses another store's room gets neither its column nor its rows.</summary>
        [Fact]
        public void StockByRoomLeavesOutChosenRoomsNotManaged()
        {
            const string service = "RptStockQueryBranchHorRowAppService";
            TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id = '9SO3'; INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, stock_flag, other_stock_flag, sup_grant_flag)"
                + " VALUES ('9SO3', 'Stm clerk 3', '9S01', '1', '0', '0')");
            try
            {
                string conditions = "{\"branch_no\":\"Stm stock room 1[9S0101];Stm stock room 2[9S0201]\",\"item_no\":\"9S\"}";
                string where = "{\"currentOperId\":\"9SO3\",\"loginBranchNo\":\"9S01\",\"loginTradeType\":\"0\",\"isArea\":false}";
                JArray page = Call("Stm", service, "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
                Assert.Equal("9SI001", (string)page.Single()["item_no"]);
                Assert.Null(page.Single()["qty_9S0201"]);
                JObject sum = Call("Stm", service, "CreateReportDynamicSum", "{\"conditions\":" + conditions + ",\"whereCondition\":" + where + "}")["result"];
                Assert.Equal(16m, (decimal)sum["row"]["total_qty"]);
                Assert.Null(sum["row"]["qty_9S0201"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id = '9SO3'");
            }
        }

        /// <summary>
        /// The item stock report shows a store's stock only to an operator with the stock right for it: at the head
        /// office every store is another store, so the other-stock right decides (9SO1 has it, 9SO2 has only the
        /// right for its own store).
        /// </summary>
        [Fact]
        public void ItemStockIsShownByTheOperatorsStockRights()
        {
            TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id IN ('9SO1', '9SO2'); INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, stock_flag, other_stock_flag, sup_grant_flag)"
                + " VALUES ('9SO1', 'Stm clerk 1', '0000', '1', '1', '0'), ('9SO2', 'Stm clerk 2', '0000', '1', '0', '0')");
            try
            {
                string conditions = "{\"item_no\":\"9SI\"}";
                string login = ",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
                JObject seen = Call("Ixviro", "RptStockQueryItemAppService", "CreateReportSum", "{\"conditions\":" + conditions + ",\"currentOperId\":\"9SO1\"" + login)["result"];
                JObject hidden = Call("Ixviro", "RptStockQueryItemAppService", "CreateReportSum", "{\"conditions\":" + conditions + ",\"currentOperId\":\"9SO2\"" + login)["result"];
                Assert.Equal(2, (int)seen["total"]);
                Assert.Equal(20m, (decimal)seen["row"]["stock_qty"]);
                Assert.Equal(2, (int)hidden["total"]);
                Assert.Equal(0m, (decimal)hidden["row"]["stock_qty"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id IN ('9SO1', '9SO2')");
            }
        }

        /// <summary>The item stock report run with no filter lists only stock-managed items (item_stock '1').</summary>
        [Fact]
        public void ItemStockWithoutFilterLeavesOutItemsNotStockManaged()
        {
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, unit_no, price, sale_price, purchase_spec, item_stock, status, sale_flag, combine_sta)"
                + " VALUES ('9SN01', '9SN', 'Stm service', '9S01', 'pc', 5, 10, 1, '0', '1', '0', '0');"
                + " INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost, cost_amt) VALUES ('9S0101', '9SN01', 3, 5, 15)");
            JObject sum = Call("Ixviro", "RptStockQueryItemAppService", "CreateReportSum", "{\"conditions\":{}" + Login + "}")["result"];
            JToken page = Call("Ixviro", "RptStockQueryItemAppService", "Query", "{\"beginPosition\":1,\"endPosition\":100000,\"sort\":null,\"asc\":true,\"conditions\":{}"
                + Login + ",\"time\":\"" + (string)sum["time"] + "\"}")["result"];
            Assert.Contains(page, r => ((string)r["item_no"]).Trim() == "9SI001");
            Assert.DoesNotContain(page, r => ((string)r["item_no"]).Trim() == "9SN01");
        }

        /// <summary>The loss rate is worked out for the exported rows: 2 lost of 10 received is 20.00%.</summary>
        [Fact]
        public void LossExportWritesTheRate()
        {
            const string service = "RptLossQueryItemClsAppService";
            string conditions = Conditions.Replace("{", "{\"reportName\":\"stm-loss\",");
            JObject sum = Call("Stm", service, "CreateReportSum", "{\"conditions\":" + conditions + Login + "}")["result"];
            JObject answer = Call("Stm", service, "Export", "{\"sort\":null,\"asc\":true,\"sum\":" + sum.ToString()
                + ",\"columns\":[{\"field\":\"item_clsno\",\"title\":\"类别\",\"orderIndex\":1},{\"field\":\"jo_rate\",\"title\":\"损耗率\",\"orderIndex\":2}],"
                + "\"conditions\":" + conditions + Login + ",\"filePath\":null,\"error\":null}");
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            string webDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(webDir, "web", "Web.config"))) webDir = Path.GetDirectoryName(webDir.TrimEnd('/'));
            string file = Path.Combine(webDir, "web", (string)answer["out"]["filePath"]);
            try
            {
                IWorkbook book;
                using (var stream = File.OpenRead(file)) book = WorkbookFactory.Create(stream);
                ISheet sheet = book.GetSheetAt(0);
                var texts = Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null)
                    .SelectMany(r => r.Cells).Select(c => c.ToString()).ToList();
                Assert.Contains("9S", texts);
                Assert.Contains("20.00%", texts);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The count also found item 2 as in stock (4 of 4, no difference): the option to show only the lines with a
        /// difference leaves it out, and without the option it is counted.
        /// </summary>
        [Theory]
        [InlineData("RptPDSheetAnalysisBranchAppService")]
        [InlineData("RptPDSheetAnalysisWSAppService")]
        public void CountAnalysisShowsOnlyDifferencesWhenAsked(string service)
        {
            TestDb.Exec("INSERT INTO t_im_check_sum (sheet_no, branch_no, item_no, stock_qty, check_qty, balance_qty, in_price, sale_price, process_status, row_id)"
                + " VALUES ('9SPD1', '9S0101', '9SI002', 4, 4, 0, 8, 20, '1', 2)");
            JObject only = Call("Stm", service, "CreateReportSum", "{\"conditions\":" + Conditions.Replace("{", "{\"only_validStock\":true,") + Login + "}")["result"];
            JObject all = Call("Stm", service, "CreateReportSum", "{\"conditions\":" + Conditions.Replace("{", "{\"only_validStock\":false,") + Login + "}")["result"];
            Assert.Equal(15m, (decimal)only["row"]["check_qty"]);
            Assert.Equal(19m, (decimal)all["row"]["check_qty"]);
        }

        /// <summary>A second loss of 1 of item 1 at store 1 on the next day: the detail shows store 1 and item 1 once, with 3 lost of 10 received.</summary>
        [Fact]
        public void LossDetailShowsAStoreAndItemOncePerPeriod()
        {
            TestDb.Exec("INSERT INTO t_im_sheet_master (sheet_no, trans_no, db_no, branch_no, d_branch_no, approve_flag, order_status, reason_no, order_man, oper_id, oper_date, work_date, sheet_amt)"
                + " VALUES ('9SJO2', 'JO', '-', '9S01', '', '1', '0', '9S1', '1001', '1001', '2019-04-09 10:00:00', '2019-04-09 10:00:00', 5);"
                + " INSERT INTO t_im_sheet_detail (sheet_no, item_no, db_no, real_qty, valid_price, price, sale_price, sub_amt, item_barcode, row_id)"
                + " VALUES ('9SJO2', '9SI001', '-', 1, 5, 5, 10, 5, '9SB0001', 1)");
            const string service = "RptLossQueryItemDetailAppService";
            JObject sum = Call("Stm", service, "CreateReportSum", "{\"conditions\":" + Conditions + Login + "}")["result"];
            JArray page = Call("Stm", service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions
                + Login + ",\"time\":\"" + (string)sum["time"] + "\"}")["result"];
            JToken row = page.Single();
            Assert.Equal(3m, (decimal)row["jo_qty"]);
            Assert.Equal(10m, (decimal)sum["row"]["di_qty"]);
        }

        /// <summary>
        /// Store 1 is the store of a second stock room too: with no stock room chosen the report has one column of it,
        /// and runs.
        /// </summary>
        [Fact]
        public void StockByRoomWithoutChoiceHasOneColumnPerBranch()
        {
            const string service = "RptStockQueryBranchHorRowAppService";
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, branch_header, trade_type, IsClose, isSupVisible, apply_branch_no)"
                + " VALUES ('9S0102', 'Stm stock room 1b', '9S', '9S01', '0', '0', '1', '9S01')");
            string where = "{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false}";
            JArray columns = Call("Stm", service, "GetGridColumnsDynamic", "{\"dic\":{\"currentOperId\":\"1001\",\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\",\"isArea\":false}}")["result"];
            Assert.Single(columns, c => (string)c["field"] == "qty_9S01");
            JArray page = Call("Stm", service, "QueryDynamic", "{\"beginPosition\":1,\"endPosition\":10,\"sort\":null,\"asc\":true,\"conditions\":{\"item_no\":\"9S\"},\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(16m, (decimal)page.Single(r => (string)r["item_no"] == "9SI001")["qty_9S0101"]);
            JObject sum = Call("Stm", service, "CreateReportDynamicSum", "{\"conditions\":{\"item_no\":\"9S\"},\"whereCondition\":" + where + "}")["result"];
            Assert.Equal(20m, (decimal)sum["row"]["total_qty"]);
        }

        /// <summary>The stock by place, filtered in its grid on the item code: the page holds the row the totals count.</summary>
        [Fact]
        public void StockByPlaceFilteredOnTheItemCodePagesItsRow()
        {
            string args = "{\"conditions\":" + Conditions.TrimEnd('}') + ",\"filter\":\"item_no = '9SI001'\"}" + Login;
            JObject sum = Call("Stm", "RptStockQueryPlaceAppService", "CreateReportSum", args + "}")["result"];
            Assert.Equal(1, (int)sum["total"]);
            JToken page = Call("Stm", "RptStockQueryPlaceAppService", "Query", args + ",\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"time\":\"" + (string)sum["time"] + "\"}")["result"];
            Assert.Equal("9SI001", (string)page.Single()["item_no"]);
        }

        /// <summary>The supplier typed as its plain code, not picked as "name[code]": the store stock of its items.</summary>
        [Fact]
        public void StoreStockTakesASupplierCodeWithoutBrackets()
        {
            JObject sum = Call("Stm", "RptStockQueryBranchAppService", "CreateReportSum", "{\"conditions\":" + Conditions.Replace("{", "{\"supcust_no\":\"9SS1\",") + Login + "}")["result"];
            Assert.Equal(20m, (decimal)sum["row"]["stock_qty"]);
        }

        private dynamic Call(string module, string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/" + module + "/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
