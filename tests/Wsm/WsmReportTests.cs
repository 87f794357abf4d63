// The wholesale (Wsm) reports through the program's handler: each report answers the rows and the totals its SQL
// computes from one approved sale (SO) and one customer return (RI), two customer orders (SS, one open and expired,
// one stopped) and the stock-flow rows of the salesman, all made by the test on 6 May 2019 with codes starting 9W.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Wsm
{
    /// <summary>
    /// The sale 9WSO01 sells 10 of the item 9WI001 at 5 (50, tax 25%) with 2 more free, at cost 3; the return 9WRI01
    /// takes back 2 at 5 (10). Net: 10 pieces, 40 of sales, cost 30, profit 10, tax 8.
    /// </summary>
    public sealed class WsmReportRows : IDisposable
    {
        public const string Day = "2019-05-06";

        /// <summary>
        /// Calling Dispose first clears any 9W rows left by an earlier run that stopped before
        /// cleanup, so the inserts below do not collide with them.
        /// </summary>
        public WsmReportRows()
        {
            Dispose();
            // @d is 10:00 on the day, used for the sheet and flow times. The stopped order 9WSS02
            // gets only an origin line, and 9WSS01 carries order_qty 2 of its 6. The flow rows
            // hold a profit of 14 for the sale and -4 for the return, which net to the 10 the
            // profit reports expect.
            TestDb.Exec(@"
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('9W01', N'批发中心', '0');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('9WC1', N'批发客户', 'C'), ('9WS1', N'批发供应商', 'S');
INSERT INTO t_sys_operator (oper_id, oper_name) VALUES ('9WO1', N'业务员甲');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('9W', N'批发类');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('9WB', N'批发牌');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, item_clsno, item_brand, main_supcust, purchase_spec)
VALUES ('9WI001', N'牛奶', '9WI001', 3, 5, '9W', '9WB', '9WS1', 1);
INSERT INTO t_wm_sheet_master (sheet_no, trans_no, db_no, branch_no, supcust_no, order_man, oper_id, confirm_man, approve_flag, order_status, work_date, oper_date, valid_date, sheet_amt, delivery_status)
VALUES ('9WSO01', 'SO', '-', '9W01', '9WC1', '9WO1', '9WO1', '9WO1', '1', '2', @d, @d, @d, 50, '0'),
       ('9WRI01', 'RI', '+', '9W01', '9WC1', '9WO1', '9WO1', '9WO1', '1', '2', @d, @d, @d, 10, '0'),
       ('9WSS01', 'SS', '-', '9W01', '9WC1', '9WO1', '9WO1', '9WO1', '1', '0', @d, @d, @d, 30, '0'),
       ('9WSS02', 'SS', '-', '9W01', '9WC1', '9WO1', '9WO1', '9WO1', '1', '3', @d, @d, @d, 20, '0');
INSERT INTO t_wm_sheet_detail_origin (flow_id, sheet_no, item_no, real_qty, send_qty, order_qty, valid_price, sub_amt, cost_price, tax)
VALUES (970001, '9WSO01', '9WI001', 10, 2, 0, 5, 50, 3, 0.25),
       (970002, '9WRI01', '9WI001', 2, 0, 0, 5, 10, 3, 0.25),
       (970003, '9WSS01', '9WI001', 6, 0, 2, 5, 30, 3, 0.25),
       (970004, '9WSS02', '9WI001', 4, 0, 0, 5, 20, 3, 0.25);
INSERT INTO t_wm_sheet_detail (sheet_no, item_no, real_qty, send_qty, order_qty, valid_price, sub_amt, cost_price, tax)
VALUES ('9WSO01', '9WI001', 10, 2, 0, 5, 50, 3, 0.25), ('9WRI01', '9WI001', 2, 0, 0, 5, 10, 3, 0.25),
       ('9WSS01', '9WI001', 6, 0, 2, 5, 30, 3, 0.25);
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, cost_price) VALUES ('9W01', '9WI001', @day, 3);
INSERT INTO t_im_flow (branch_no, item_no, trans_no, db_no, oper_date, order_man, sheet_amt, brand_rate, cls_rate, profit_amt, voucher_no)
VALUES ('9W01', '9WI001', 'SO', '-', @d, '9WO1', 50, 0.1, 0.2, 14, '9WSO01'), ('9W01', '9WI001', 'RI', '+', @d, '9WO1', 10, 0.1, 0.2, -4, '9WRI01');",
                "@d", new DateTime(2019, 5, 6, 10, 0, 0), "@day", Day);
        }

        public void Dispose()
        {
            // Lines are deleted before their sheet heads, and items before the class and brand
            // they name. Every filter keys on the 9W codes, the 9WO1 salesman or the 9WI001 item.
            TestDb.Exec(@"
DELETE FROM t_im_flow WHERE order_man = '9WO1';
DELETE FROM t_da_jxc_daysum WHERE item_no = '9WI001';
DELETE FROM t_wm_sheet_detail WHERE sheet_no LIKE '9W%';
DELETE FROM t_wm_sheet_detail_origin WHERE sheet_no LIKE '9W%';
DELETE FROM t_wm_sheet_master WHERE sheet_no LIKE '9W%';
DELETE FROM t_bd_item_info WHERE item_no = '9WI001';
DELETE FROM t_bd_item_brand WHERE item_brand = '9WB';
DELETE FROM t_bd_item_cls WHERE item_clsno = '9W';
DELETE FROM t_sys_operator WHERE oper_id = '9WO1';
DELETE FROM t_bd_supcust_info WHERE supcust_no IN ('9WC1', '9WS1');
DELETE FROM t_bd_branch_info WHERE branch_no = '9W01';");
        }
    }

    /// <summary>
    /// Each class using WsmReportRows gets its own instance, whose constructor deletes and
    /// re-inserts the same 9W rows.
    /// </summary>
    [Collection("web")]
    public class WsmReportTests : IClassFixture<WsmReportRows>
    {
        private readonly WebHostFixture _web;

        public WsmReportTests(WebHostFixture web, WsmReportRows rows) { _web = web; }

        /// <summary>Report, its own conditions, the rows it answers, and a total with the value the SQL gives.</summary>
        public static IEnumerable<object[]> Reports()
        {
            // These extra conditions are merged into the date range: the customer filter for
            // sales, rankings and orders, the branch filter for profit and query reports, and the
            // salesman for commissions.
            const string cust = "{\"supcust_no\":\"9WC1\"}", branch = "{\"branch_no\":\"9W01\"}";
            yield return new object[] { "RptCustSaleQueryCusBigCls", cust, 1, "sml_amt", 40m };
            yield return new object[] { "RptCustSaleQueryCusBigCls", cust, 1, "cost_amt", 30m };
            yield return new object[] { "RptCustSaleQueryCusOper", cust, 1, "avg_amt", 10m };
            // 8 is the tax inside the net 40 at rate 0.25: 40 − 40 / 1.25.
            yield return new object[] { "RptCustSaleQueryDetail", cust, 1, "tax_amt", 8m };
            yield return new object[] { "RptWholesaleRankingByAmt", cust, 1, "sml_amt", 40m };
            yield return new object[] { "RptWholesaleRankingByNum", cust, 1, "sub_qty", 10m };
            yield return new object[] { "RptWholesaleProfitBranchSummary", branch, 1, "profit_amt", 10m };
            yield return new object[] { "RptWholesaleProfitClsSummary", branch, 1, "avg_cost_amt", 30m };
            yield return new object[] { "RptWholesaleProfitBigClsSummary", branch, 1, "sub_amt", 40m };
            yield return new object[] { "RptWholesaleProfitBrandSummary", branch, 1, "real_qty", 10m };
            // Two rows, one per sheet: the sale and the return.
            yield return new object[] { "RptWholesaleProfitSheetSummary", branch, 2, "profit_amt", 10m };
            // A null column checks only the row count, with no total value.
            yield return new object[] { "RptWholesaleQuery", branch, 1, null, 0m };
            // 4 and 8 match the net flow amount of 40 (50 sold, 10 returned) times brand_rate 0.1
            // and cls_rate 0.2.
            yield return new object[] { "RptSaleCommissionsBrand", "{\"operId\":\"9WO1\"}", 1, "dpfm_amt", 4m };
            yield return new object[] { "RptSaleCommissionsCls", "{\"operId\":\"9WO1\"}", 1, "dpfm_amt", 8m };
            // The stopped report finds 9WSS02. The expired report finds the open 9WSS01, whose
            // valid_date is the sale day and whose sheet_amt is 30.
            yield return new object[] { "RptStopOrderQuery", cust, 1, null, 0m };
            yield return new object[] { "RptExpiredOrderQuery", cust, 1, "sheet_amt", 30m };
            // unreal_qty 4 matches the 6 of the 9WSS01 line less its order_qty of 2.
            yield return new object[] { "WsmOrderStatus", cust, 1, "unreal_qty", 4m };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_answers_the_rows_and_totals_of_the_sheets(string report, string extra, int rows, string total, decimal value)
        {
            // The date range covers the whole day; Merge then adds the report's own filter from
            // the JSON text.
            var conditions = new JObject { ["beginDate"] = WsmReportRows.Day, ["endDate"] = WsmReportRows.Day + " 23:59:59" };
            conditions.Merge(JObject.Parse(extra));
            // Positions 1 to 50 leave room for every row the data can give; the caller is operator
            // 1001 at branch 0000.
            JArray found = (JArray)Call(report, "Query", new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions,
                ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
            })["result"];
            Assert.Equal(rows, found.Count);
            // CreateReportSum takes the same conditions without paging, so its total must equal
            // the query's row count.
            JToken sum = Call(report, "CreateReportSum", new JObject
            {
                ["conditions"] = conditions, ["currentOperId"] = "1001", ["currentBranchNo"] = "0000",
                ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null
            })["result"];
            // The sum's row holds the total of the named column.
            Assert.Equal(rows, (int)sum["total"]);
            if (total != null)
                Assert.Equal(value, (decimal)sum["row"][total]);
        }

        [Fact]
        public void Wholesale_query_lists_the_sale_with_its_customer_and_approver()
        {
            // No date range is sent here, only the branch. The single row is the sale 9WSO01, with
            // its customer and confirmer names resolved from their codes.
            JToken row = Call("RptWholesaleQuery", "Query", new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true,
                ["conditions"] = new JObject { ["branch_no"] = "9W01" },
                ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
            })["result"][0];
            Assert.Equal("9WSO01", (string)row["sheet_no"]);
            Assert.Equal("批发客户", (string)row["sup_name"]);
            Assert.Equal("业务员甲", (string)row["confirm_manName"]);
            Assert.Equal(50m, (decimal)row["sheet_amt"]);
        }

        [Fact]
        public void A_sheet_discount_counts_once_however_many_lines_the_sheet_has()
        {
            // A second sale at 11:00 has 50 over two lines (20 + 30) and a sheet discount dis_amt
            // of 4.
            TestDb.Exec(@"INSERT INTO t_wm_sheet_master (sheet_no, trans_no, db_no, branch_no, supcust_no, approve_flag, work_date, oper_date, sheet_amt, dis_amt)
VALUES ('9WSO02', 'SO', '-', '9W01', '9WC1', '1', @d, @d, 50, 4);
INSERT INTO t_wm_sheet_detail (sheet_no, item_no, real_qty, send_qty, valid_price, sub_amt, cost_price, tax)
VALUES ('9WSO02', '9WI001', 4, 0, 5, 20, 3, 0.25), ('9WSO02', '9WI001', 6, 0, 5, 30, 3, 0.25);", "@d", new DateTime(2019, 5, 6, 11, 0, 0));
            // The try keeps the extra sale away from the other tests: finally deletes its lines
            // and head whether or not the asserts pass.
            try
            {
                var conditions = new JObject { ["beginDate"] = WsmReportRows.Day, ["endDate"] = WsmReportRows.Day + " 23:59:59", ["branch_no"] = "9W01" };
                JArray found = (JArray)Call("RptWholesaleProfitSheetSummary", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions,
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                    ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"];
                // The sale is picked by sheet number, since the fixture's sale and return fall in
                // the same range.
                JToken sheet = found.First(r => (string)r["sheet_no"] == "9WSO02");
                // 46 is 50 − 4, the discount taken once; taking it on each of the two lines would
                // give 42. 16 is 46 less the cost of 10 × 3 = 30.
                Assert.Equal(46m, (decimal)sheet["notcontain_dis_amt"]);
                Assert.Equal(16m, (decimal)sheet["notdis_profit_amt"]);
            }
            finally { TestDb.Exec("DELETE FROM t_wm_sheet_detail WHERE sheet_no = '9WSO02'; DELETE FROM t_wm_sheet_master WHERE sheet_no = '9WSO02';"); }
        }

        [Fact]
        public void An_item_in_two_combinations_counts_once_in_the_customer_ranking()
        {
            // Two combinations, 9WK1 and 9WK2, each hold one 9WI001 through t_bd_item_combsplit.
            TestDb.Exec(@"INSERT INTO t_bd_item_info (item_no, item_name, item_subno, combine_sta) VALUES ('9WK1', N'套装一', '9WK1', '4'), ('9WK2', N'套装二', '9WK2', '4');
INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('9WK1', '9WI001', 1), ('9WK2', '9WI001', 1);");
            try
            {
                var conditions = new JObject { ["beginDate"] = WsmReportRows.Day, ["endDate"] = WsmReportRows.Day + " 23:59:59", ["supcust_no"] = "9WC1" };
                JToken row = Call("RptWholesaleRankingByAmt", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions,
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                    ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"][0];
                // The totals stay 40 and 10; counting the item once per combination would double
                // them to 80 and 20.
                Assert.Equal(40m, (decimal)row["sml_amt"]);
                Assert.Equal(10m, (decimal)row["sub_qty"]);
            }
            finally { TestDb.Exec("DELETE FROM t_bd_item_combsplit WHERE comb_item_no LIKE '9WK%'; DELETE FROM t_bd_item_info WHERE item_no LIKE '9WK%';"); }
        }

        [Fact]
        public void Cost_and_profit_columns_are_hidden_only_from_an_operator_without_price_rights()
        {
            // Adds a column setting under the grid's flag with an empty operId; finally removes
            // every row under that flag.
            TestDb.Exec("INSERT INTO t_sys_grid_column_setting (operId, flag, field, title, width, orderIndex, hidden, sortable, isPrint) VALUES ('', 'RptWholesaleProfitBigClsSummary', 'sub_amt', N'金额', 80, 5, '0', '1', '1')");
            try
            {
                // 9WO1 is expected to be refused the cost and profit columns and 1001 to see them,
                // so hidden must be true only for 9WO1.
                foreach (var oper in new[] { "9WO1", "1001" })
                {
                    string answer;
                    Assert.Equal(HttpStatusCode.OK, _web.Post("api/Application/GridCommonAppService/LoadGridColumns",
                        "{\"gridFlag\":\"RptWholesaleProfitBigClsSummary\",\"sheetType\":\"\",\"operId\":\"" + oper + "\"}", out answer));
                    var cols = (JArray)JObject.Parse(answer)["result"];
                    // First matches on field, so each of these columns must be present in the
                    // answer for both operators.
                    Assert.Equal(oper == "9WO1", (bool)cols.First(c => (string)c["field"] == "avg_cost_amt")["hidden"]);
                    Assert.Equal(oper == "9WO1", (bool)cols.First(c => (string)c["field"] == "profit_amt")["hidden"]);
                }
            }
            finally { TestDb.Exec("DELETE FROM t_sys_grid_column_setting WHERE flag = 'RptWholesaleProfitBigClsSummary'"); }
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // Posts as operator 1001 at branch 0000. A non-OK status or an error field fails the
            // test with the full answer text.
            HttpStatusCode status = _web.Post("api/Wsm/" + service + "AppService/" + method, args.ToString(), out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            JObject result = JObject.Parse(answer);
            Assert.True(result["error"] == null, service + "." + method + ": " + answer);
            return result;
        }
    }
}
