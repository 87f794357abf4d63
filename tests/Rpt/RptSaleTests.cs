// Sales reports on data of their own (codes 7M, June 2017): a store whose two tills report the same day, a day of
// wholesale only (no till columns), a till sale and a wholesale sheet of equal totals, stores of two areas, an item
// priced by both stores, two brands of different margins, two tax invoices, and the sales summaries' columns for
// clerks with one price right each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rpt
{
    /// <summary>The rows of RptSaleTests, made for the class and taken out again.</summary>
    public sealed class RptSaleDataFixture : IDisposable
    {
        /// <summary>
        /// xUnit makes this once for RptSaleTests, before its first test, and disposes it after the
        /// last; the constructor deletes first so that 7M rows left by an earlier run that never
        /// reached Dispose are not counted twice.
        /// </summary>
        public RptSaleDataFixture()
        {
            Dispose();
            // The 5 June rows are filed under the till codes 7M0101 and 7M0102, not 7M01, and the
            // tests expect a 7M01 filter to gather both. Each operator's price_grant string has
            // its single 1 at a different place.
            TestDb.Exec(@"
INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('7M', 'Sale area M'), ('7N', 'Sale area N');
INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, branch_header, trade_type, IsClose, isSupVisible)
VALUES ('7M01', 'Sale store 1', '7M', '0000', '0', '0', '1'), ('7M02', 'Sale store 2', '7N', '0000', '0', '0', '1');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname, cls_parent) VALUES ('7M', 'Sale class', '');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('7MB', 'Sale brand'), ('7MC', 'Sale brand C');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, sale_way, branch_grant, supcust_clsno) VALUES ('7MS1', 'Sale supplier', 'S', 'A', '0000', '');
INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, main_supcust, unit_no, item_size, price, sale_price,
                            purchase_tax, sale_tax, item_stock, item_sup_flag, build_date, status, sale_flag, travel_flag, combine_sta)
VALUES ('7MI001', '7M1', 'Sale item 1', '7M', '7MB', '7MS1', 'pc', 'S', 5, 10, 0, 0, '1', 'A', '2017-01-01', '1', '0', '1', '0'),
       ('7MI002', '7M2', 'Sale item 2', '7M', '7MB', '7MS1', 'pc', 'S', 8, 20, 0, 0, '1', 'A', '2017-01-01', '1', '0', '1', '0'),
       ('7MI003', '7M3', 'Sale item 3', '7M', '7MC', '7MS1', 'pc', 'S', 5, 20, 0, 0, '1', 'A', '2017-01-01', '1', '0', '1', '0');
-- item 1 has the branch prices of both stores, from the same supplier
INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag, supcust_no)
VALUES ('7M01', '7MI001', 5, 10, '0', '7MS1'), ('7M02', '7MI001', 5, 10, '0', '7MS1');
-- 5 June: the two tills 7M0101 and 7M0102 of store 7M01 sell 30 and 20
-- 6 June: store 7M02 sells 40 wholesale only; its till columns are empty
-- 7 June: store 7M01 sells item 1 for 15 and item 3 for 20, one each at cost 5
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, main_sup, cost_price, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, so_qty, so_amt, avg_cost_amt, avg_profit_amt, kb_amt2)
VALUES ('7M0101', '7MI001', '2017-06-05', '7MS1', 5, 3, 30, 0, 0, 0, 0, 0, 15, 15, 0),
       ('7M0102', '7MI001', '2017-06-05', '7MS1', 5, 2, 20, 0, 0, 0, 0, 0, 10, 10, 0),
       ('7M02', '7MI002', '2017-06-06', '7MS1', 8, NULL, NULL, NULL, NULL, NULL, 2, 40, 16, 24, 0),
       ('7M01', '7MI001', '2017-06-07', '7MS1', 5, 1, 15, 0, 0, 0, 0, 0, 5, 10, 0),
       ('7M01', '7MI003', '2017-06-07', '7MS1', 5, 1, 20, 0, 0, 0, 0, 0, 5, 15, 0);
-- 8 June, store 7M01: a till sale and an approved wholesale sheet, each 1 of item 1 for 10 at cost 6
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, oper_id, sale_price, sale_qnty, sale_money, source_price, sell_way, cost_price)
VALUES ('7MF0001', 1, '7M01', '7MI001', '2017-06-08 10:00:00', '7MO1', 10, 1, 10, 6, 'A', 6);
INSERT INTO t_wm_sheet_master (sheet_no, trans_no, db_no, branch_no, supcust_no, approve_flag, work_date, oper_date, sheet_amt)
VALUES ('7MSO01', 'SO', '-', '7M01', '7MS1', '1', '2017-06-08', '2017-06-08', 10);
INSERT INTO t_wm_sheet_detail (sheet_no, item_no, real_qty, send_qty, orgi_price, valid_price, sub_amt)
VALUES ('7MSO01', '7MI001', 1, 0, 6, 10, 10);
-- two tax invoices; a clerk with the cost right only and one with the sale price right only; the default columns of
-- the branch and supplier sales summaries
INSERT INTO t_rm_tax_ticket (sale_flow_no, branch_no, ticket_no, ticket_code, amount, oper_date, oper_id, destroy, printed_times)
VALUES ('7MF0001', '7M01', '7MT1', '7MTC', 10, '2017-06-08 11:00:00', '7MO1', '0', 0), ('7MF0002', '7M01', '7MT2', '7MTC', 20, '2017-06-08 12:00:00', '7MO1', '0', 0);
INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, price_grant, stock_flag, sup_grant_flag, oper_status)
VALUES ('7MO1', 'Sale clerk 1', '7M01', '10000', '0', '0', '1'), ('7MO2', 'Sale clerk 2', '7M01', '01000', '0', '0', '1'),
       ('7MO3', 'Sale clerk 3', '7M01', '00100', '0', '0', '1');
INSERT INTO t_sys_grid_column_setting (operId, flag, field, title, width, orderIndex, hidden, sortable, isPrint) VALUES
('', 'RptSaleSummaryBranch', 'branch_no', '门店', 100, 1, '0', '1', '1'), ('', 'RptSaleSummarySup', 'supcust_no', '供应商', 100, 1, '0', '1', '1'),
('', 'RptSaleSummaryBrand', 'item_brand', '品牌', 100, 1, '0', '1', '1');");
        }

        /// <summary>
        /// Runs both at setup and at teardown. It also clears RptSalesDayAnalysis for the 7M items,
        /// which the constructor does not insert into, so whatever that table holds for them goes
        /// too.
        /// </summary>
        public void Dispose()
        {
            // t_da_jxc_daysum is cleared by item code, so this also removes the till-coded rows
            // and the 9 June row that the margin test adds if that test is stopped. The invoice
            // 7MF0002 has no sale flow and is removed by its ticket number.
            TestDb.Exec(@"
DELETE FROM t_bd_branch_area WHERE branch_clsno IN ('7M', '7N');
DELETE FROM t_bd_branch_info WHERE branch_no LIKE '7M%';
DELETE FROM t_bd_item_cls WHERE item_clsno = '7M';
DELETE FROM t_bd_item_brand WHERE item_brand IN ('7MB', '7MC');
DELETE FROM t_bd_supcust_info WHERE supcust_no = '7MS1';
DELETE FROM t_bd_item_info WHERE item_no LIKE '7MI%';
DELETE FROM t_da_jxc_daysum WHERE item_no LIKE '7MI%';
DELETE FROM t_pc_branch_price WHERE item_no LIKE '7MI%';
DELETE FROM RptSalesDayAnalysis WHERE item_no LIKE '7MI%';
DELETE FROM t_rm_saleflow WHERE flow_no LIKE '7MF%';
DELETE FROM t_wm_sheet_detail WHERE sheet_no LIKE '7MSO%';
DELETE FROM t_wm_sheet_master WHERE sheet_no LIKE '7MSO%';
DELETE FROM t_rm_tax_ticket WHERE ticket_no LIKE '7MT%';
DELETE FROM t_sys_operator WHERE oper_id IN ('7MO1', '7MO2', '7MO3');
DELETE FROM t_sys_grid_column_setting WHERE flag IN ('RptSaleSummaryBranch', 'RptSaleSummarySup', 'RptSaleSummaryBrand') AND operId = '';");
        }
    }

    /// <summary>
    /// Being in the web collection, these tests share the one WebHostFixture with the other report
    /// classes and do not run in parallel with them. Each test posts JSON to a report service and
    /// checks the totals or a page against the fixture's rows.
    /// </summary>
    [Collection("web")]
    public class RptSaleTests : IClassFixture<RptSaleDataFixture>
    {
        /// <summary>
        /// The host given by the collection. Grid and Call post through it; this class does not
        /// dispose it.
        /// </summary>
        private readonly WebHostFixture _web;

        public RptSaleTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>The report conditions of RptReportTests with the given ones over them.</summary>
        private static string Conditions(string own)
        {
            return RptReportTests.ConditionsOf(own);
        }

        [Fact]
        public void Daily_sales_count_each_till_of_a_store_once()
        {
            // The 7M01 filter takes in both tills of 5 June. One row of 30 + 20 = 50 shows that
            // the tills are summed into the store, neither listed apart nor counted twice.
            JObject sum = Sum("RptSaleStatusDailyAppService", Conditions("{\"beginDate\":\"2017-06-05\",\"endDate\":\"2017-06-05\",\"branch_no\":\"7M01\"}"));
            Assert.Equal(1, (int)sum["total"]);
            Assert.Equal(50m, (decimal)sum["row"]["pos_amt"]);
        }

        [Fact]
        public void Daily_sales_take_an_empty_begin_date_as_no_bound()
        {
            // Parsed rather than written as text, so that beginDate can be set to JSON null. No
            // 7M01 row lies before 5 June, so the unbounded result must equal the bounded one.
            JObject conditions = JObject.Parse(Conditions("{\"endDate\":\"2017-06-05\",\"branch_no\":\"7M01\"}"));
            conditions["beginDate"] = JValue.CreateNull();
            // Formatting.None writes the object on one line, ready to be placed inside the request
            // JSON.
            JObject sum = Sum("RptSaleStatusDailyAppService", conditions.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(1, (int)sum["total"]);
            Assert.Equal(50m, (decimal)sum["row"]["pos_amt"]);
        }

        public static IEnumerable<object[]> SalesSummaries()
        {
            yield return new object[] { "RptSaleSummaryClassAppService" };
            yield return new object[] { "RptSaleSummaryBigClassAppService" };
            yield return new object[] { "RptSaleSummaryBranchAppService" };
            yield return new object[] { "RptSaleSummaryBranchBigClassAppService" };
            yield return new object[] { "RptSaleSummaryBranchBigClassDateAppService" };
            yield return new object[] { "RptSaleSummaryBrandAppService" };
            yield return new object[] { "RptSaleSummaryDateProfitAppService" };
            yield return new object[] { "RptSaleSummaryItemAppService" };
            yield return new object[] { "RptSaleSummarySupAppService" };
        }

        /// <summary>A day of wholesale only, its till columns empty: its sales still count.</summary>
        [Theory]
        [MemberData(nameof(SalesSummaries))]
        public void Sales_summary_counts_a_day_of_wholesale_only(string service)
        {
            // The only row of 6 June is store 7M02's wholesale of 2 of item 2 for 40, with NULL
            // till columns. One row and an so_amt of 40 show that the NULLs neither drop the row
            // nor blank the sum.
            string conditions = Conditions("{\"beginDate\":\"2017-06-06\",\"endDate\":\"2017-06-06\",\"branch_no\":\"7M02\",\"item_clsno\":\"7M\"}");
            JObject sum = Sum(service, conditions);
            Assert.Equal(1, (int)sum["total"]);
            // Page has to follow Sum, because it sends back the time string from the totals
            // answer. The page's so_amt is then summed here.
            JToken page = Page(service, conditions, (string)sum["time"]);
            Assert.Equal(40m, page.Sum(r => (decimal)r["so_amt"]));
        }

        public static IEnumerable<object[]> TransferProfits()
        {
            yield return new object[] { "RptTransferProfitBranchAppService" };
            yield return new object[] { "RptTransferProfitBranchItemAppService" };
            yield return new object[] { "RptTransferProfitBrandAppService" };
            yield return new object[] { "RptTransferProfitClassAppService" };
            yield return new object[] { "RptTransferProfitItemAppService" };
        }

        /// <summary>A till sale and a wholesale sheet of equal totals both count.</summary>
        [Theory]
        [MemberData(nameof(TransferProfits))]
        public void Transfer_profit_counts_a_till_sale_and_an_equal_wholesale_sheet(string service)
        {
            // 8 June at 7M01 has the till sale 7MF0001 and the approved wholesale sheet 7MSO01,
            // each 1 of item 1 for 10. Two equal amounts must not collapse into one, so the page
            // must sum to 20 and a quantity of 2.
            string conditions = Conditions("{\"beginDate\":\"2017-06-08\",\"endDate\":\"2017-06-08\",\"branch_no\":\"7M01\",\"item_clsno\":\"7M\"}");
            JObject sum = Sum(service, conditions);
            JToken page = Page(service, conditions, (string)sum["time"]);
            Assert.Equal(20m, page.Sum(r => (decimal)r["sale_amt"]));
            Assert.Equal(2m, page.Sum(r => (decimal)r["sale_qty"]));
        }

        [Fact]
        public void Daily_branch_analysis_keeps_to_the_chosen_area()
        {
            // query_time and create_month pick June 2017. branch_no 7M would match both stores,
            // but branch_area 7M leaves only 7M01, since 7M02 is in area 7N.
            string conditions = Conditions("{\"query_time\":\"2017-06\",\"create_month\":\"2017-06\",\"branch_no\":\"7M\",\"branch_area\":\"7M\"}");
            JObject sum = Sum("RptSalesDayAnalysisBranchAppService", conditions);
            JToken page = Page("RptSalesDayAnalysisBranchAppService", conditions, (string)sum["time"]);
            // The group code is trimmed so that the comparison holds even if it comes back padded.
            Assert.Equal(new[] { "7M01" }, page.Select(r => ((string)r["group_no"]).Trim()));
            // amt_7 is expected to hold 7 June's sales at 7M01: item 1 for 15 plus item 3 for 20.
            Assert.Equal(35m, (decimal)page[0]["amt_7"]);
        }

        /// <summary>The brand summary's total margin is the total profit over the total sales: 25 on 35.</summary>
        [Fact]
        public void Brand_summary_total_margin_is_the_margin_of_the_totals()
        {
            // Items 1 and 3 belong to brands 7MB and 7MC, hence two rows. Profits 10 + 15 = 25
            // over sales 15 + 20 = 35 give 0.7143, whereas averaging the rows' own margins (10/15
            // and 15/20) would give about 0.7083.
            JObject sum = Sum("RptSaleSummaryPpAppService", Conditions("{\"beginDate\":\"2017-06-07\",\"endDate\":\"2017-06-07\",\"branch_no\":\"7M01\",\"item_clsno\":\"7M\"}"));
            Assert.Equal(2, (int)sum["total"]);
            // Rounded to four places because 25/35 has no exact decimal.
            Assert.Equal(0.7143m, Math.Round((decimal)sum["row"]["pos_profit_per"], 4));
        }

        public static IEnumerable<object[]> SupplierRankings()
        {
            yield return new object[] { "RptSupplierSaleRankingSumAppService" };
            yield return new object[] { "RptSupplierSaleRankingGoodsAppService" };
            yield return new object[] { "RptSupplierSaleRankingTopAppService" };
        }

        /// <summary>A directly run store ranks the suppliers' sales once, however many stores price the item.</summary>
        [Theory]
        [MemberData(nameof(SupplierRankings))]
        public void Supplier_ranking_of_a_directly_run_store_counts_each_sale_once(string service)
        {
            // branch_no 7M covers both stores, and item 1 has branch prices at both 7M01 and 7M02.
            // Even so, the total must stay at 5 June's 30 + 20 = 50.
            string conditions = Conditions("{\"beginDate\":\"2017-06-05\",\"endDate\":\"2017-06-05\",\"branch_no\":\"7M\",\"item_clsno\":\"7M\"}");
            // The login is store 7M01 with trade type 1 instead of the defaults 0000 and 0.
            JObject sum = Sum(service, conditions, "7M01", "1");
            Assert.Equal(50m, (decimal)sum["row"]["sale_amt"]);
            // Only the goods ranking is also paged, to check that unit_no comes back as item 1's
            // unit, pc; the other two rankings stop after the total.
            if (service != "RptSupplierSaleRankingGoodsAppService") return;
            JToken page = Page(service, conditions, (string)sum["time"], "7M01", "1");
            Assert.Equal(new[] { "pc" }, page.Select(r => ((string)r["unit_no"]).Trim()));
        }

        /// <summary>A day of wholesale only, its till columns empty: the suppliers' rankings count its sales.</summary>
        [Theory]
        [MemberData(nameof(SupplierRankings))]
        public void Supplier_ranking_counts_a_day_of_wholesale_only(string service)
        {
            // The wholesale-only day again: the ranking's sale_amt must reach 40 from the
            // wholesale columns alone.
            JObject sum = Sum(service, Conditions("{\"beginDate\":\"2017-06-06\",\"endDate\":\"2017-06-06\",\"branch_no\":\"7M02\",\"item_clsno\":\"7M\"}"));
            Assert.Equal(40m, (decimal)sum["row"]["sale_amt"]);
        }

        [Fact]
        public void Supplier_top_ranking_counts_the_quantity_of_a_day_of_wholesale_only()
        {
            // The same day by quantity: so_qty 2 must appear both in the total and in the page's
            // single row.
            string conditions = Conditions("{\"beginDate\":\"2017-06-06\",\"endDate\":\"2017-06-06\",\"branch_no\":\"7M02\",\"item_clsno\":\"7M\"}");
            JObject sum = Sum("RptSupplierSaleRankingTopAppService", conditions);
            Assert.Equal(2m, (decimal)sum["row"]["sale_qty"]);
            Assert.Equal(2m, (decimal)Page("RptSupplierSaleRankingTopAppService", conditions, (string)sum["time"]).Single()["sale_qty"]);
        }

        [Fact]
        public void Tax_invoices_are_counted_by_their_search_key_as_found()
        {
            // The search key goes under dic.key. 7MT1 must find only invoice 7MT1, not 7MT2, which
            // shares the code 7MTC, and CountBy must agree with the list.
            JArray found = (JArray)Call("RptTaxTicketAppServiceForPos", "FindBy", "{\"dic\":{\"key\":\"7MT1\"}}");
            Assert.Equal(new[] { "7MT1" }, found.Select(t => (string)t["ticket_no"]));
            Assert.Equal(1, (int)Call("RptTaxTicketAppServiceForPos", "CountBy", "{\"dic\":{\"key\":\"7MT1\"}}"));
        }

        [Fact]
        public void Sales_summary_columns_follow_the_price_rights()
        {
            // Each clerk reads a different grid: 7MO1 the branch summary, which must offer
            // profitamt, 7MO2 the supplier summary and 7MO3 the brand summary.
            JToken branch = Grid("LoadGridColumns", "{\"gridFlag\":\"RptSaleSummaryBranch\",\"sheetType\":\"\",\"operId\":\"7MO1\"}");
            Assert.Contains("profitamt", branch.Select(c => (string)c["field"]));
            JToken sup = Grid("LoadGridColumns", "{\"gridFlag\":\"RptSaleSummarySup\",\"sheetType\":\"\",\"operId\":\"7MO2\"}");
            // Where keeps the columns in their returned order, so the expected array also fixes
            // price before sale_price before pi_amt.
            Assert.Equal(new[] { "price", "sale_price", "pi_amt" }, sup.Select(c => (string)c["field"]).Where(f => f == "price" || f == "sale_price" || f == "pi_amt"));
            JToken brand = Grid("LoadGridColumns", "{\"gridFlag\":\"RptSaleSummaryBrand\",\"sheetType\":\"\",\"operId\":\"7MO3\"}");
            // sale_rate must appear exactly once, neither missing nor duplicated.
            Assert.Equal(1, brand.Count(c => (string)c["field"] == "sale_rate"));
        }

        [Fact]
        public void Big_class_sales_summary_counts_kb_amt2_once_in_the_margin()
        {
            // The try also wraps the insert, so the finally deletes the 9 June row even when the
            // insert or an assert fails.
            try
            {
                // 9 June, store 7M01: sales 200, profit 30 and kb_amt2 10 give a margin of 0.2
                TestDb.Exec(@"INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, main_sup, cost_price, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, so_qty, so_amt, avg_cost_amt, avg_profit_amt, kb_amt2)
                              VALUES ('7M01', '7MI001', '2017-06-09', '7MS1', 5, 20, 200, 0, 0, 0, 0, 0, 170, 30, 10)");
                string conditions = Conditions("{\"beginDate\":\"2017-06-09\",\"endDate\":\"2017-06-09\",\"branch_no\":\"7M01\",\"item_clsno\":\"7M\"}");
                JObject sum = Sum("RptSaleSummaryBigClassAppService", conditions);
                // The margin is (30 + 10) / 200. Adding kb_amt2 twice would give 50 / 200 = 0.25.
                Assert.Equal(0.2m, (decimal)sum["row"]["avg_rate"]);
                JToken row = Page("RptSaleSummaryBigClassAppService", conditions, (string)sum["time"]).Single();
                // The class row on the page must show the same margin as the totals.
                Assert.Equal(0.2m, (decimal)row["avg_rate"]);
                // the totals count the class rows by the same margin, so a filter on it keeps the row
                string filtered = Conditions("{\"beginDate\":\"2017-06-09\",\"endDate\":\"2017-06-09\",\"branch_no\":\"7M01\",\"item_clsno\":\"7M\",\"filter\":\"avg_rate < 0.22\"}");
                // 0.22 lies between the right margin of 0.2 and the 0.25 of a double count, so the
                // row survives the filter only if the totals use the same margin.
                Assert.Equal(1, (int)Sum("RptSaleSummaryBigClassAppService", filtered)["total"]);
            }
            finally { TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE item_no = '7MI001' AND oper_date = '2017-06-09'"); }
        }

        /// <summary>
        /// Posts to the application's shared grid service instead of api/Rpt. It fails the test
        /// with the answer text unless the status is 200, and returns the result member.
        /// </summary>
        private JToken Grid(string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Application/GridCommonAppService/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }

        /// <summary>
        /// Adds the login fields to the conditions as administrator 1001. branchNo and tradeType
        /// default to 0000 and 0, and the supplier ranking test overrides them.
        /// </summary>
        private JObject Sum(string service, string conditions, string branchNo = "0000", string tradeType = "0")
        {
            return (JObject)Call(service, "CreateReportSum", "{\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"" + branchNo
                + "\",\"currentBranchTradeType\":\"" + tradeType + "\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
        }

        /// <summary>
        /// Asks for positions 1 to 50 with no sort, which covers every row these tests make. time
        /// should be the value from a Sum of the same conditions.
        /// </summary>
        private JToken Page(string service, string conditions, string time, string branchNo = "0000", string tradeType = "0")
        {
            return Call(service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"" + branchNo + "\",\"currentBranchTradeType\":\"" + tradeType
                + "\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":\"" + time + "\"}");
        }

        /// <summary>
        /// The single path for Sum, Page and the invoice calls: it posts to
        /// api/Rpt/{service}/{method} and puts the body in the assert message, so a server error
        /// shows its text. It returns the result member, or null if the answer has none.
        /// </summary>
        private JToken Call(string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rpt/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }
    }
}
