// The retail reports that are not paged through Query: the store sales pivot and the sales-and-stock sheet build
// their columns from the branches (QueryDynamic), the hourly sales run a procedure (QueryProc); and the Excel
// export of a report, written under the site's ExportFiles folder. Data: RtmSeed.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rtm
{
    /// <summary>
    /// Runs in the "web" collection, so xUnit hands it the shared WebHostFixture and does not run
    /// it at the same time as the other classes of that collection. The RtmSeed class fixture is
    /// built once, before the first test of the class.
    /// </summary>
    [Collection("web")]
    public class RtmReportEntryTests : IClassFixture<RtmSeed>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// The seed arrives as a parameter but is not kept. The tests see its rows only through the
        /// site's answers.
        /// </summary>
        public RtmReportEntryTests(WebHostFixture web, RtmSeed data)
        {
            _web = web;
        }

        /// <summary>
        /// The whereCondition the dynamic reports are called with: operator 1001 logged in at
        /// branch 0000, trade type 0, no area. The test that needs another login builds its own.
        /// </summary>
        private static readonly JObject Login = new JObject
        {
            ["currentOperId"] = "1001", ["loginBranchNo"] = "0000", ["loginTradeType"] = "0", ["areaNo"] = "", ["isArea"] = false
        };

        /// <summary>
        /// Posts the JSON to api/Rtm/{service}/{method}. It fails the test unless the status is
        /// 200, with the service, method and reply body as the message, so a server error shows its
        /// text. The parsed reply carries the return value under "result" and out-parameters under
        /// "out".
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rtm/" + service + "/" + method, args.ToString(), out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        [Fact]
        public void Dynamic_reports_put_each_branch_in_a_column_of_its_own()
        {
            // Franchise store R202 sold 24 on 2011-03-05 (t_da_jxc_daysum).
            var args = new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["whereCondition"] = Login,
                ["conditions"] = new JObject { ["beginDate"] = "2011-03-01", ["endDate"] = "2011-03-31", ["branch_no"] = "R202" }
            };
            // QueryDynamic names a column after each branch, "dynamic" plus its number, so the
            // branch R202 becomes dynamicR202. There is one row because only one day of the month
            // has sales there.
            JArray rows = (JArray)Call("RptBranchSaleTotalAppService", "QueryDynamic", args)["result"];
            Assert.Single(rows);
            Assert.Equal("2011-03-05", (string)rows[0]["oper_date"]);
            Assert.Equal(24m, (decimal)rows[0]["dynamicR202"]);
            // The totals take the same conditions and login but no paging. Here dynamic_total
            // equals the 24 of the single branch column.
            JObject sum = (JObject)Call("RptBranchSaleTotalAppService", "CreateReportDynamicSum", new JObject { ["conditions"] = args["conditions"], ["whereCondition"] = Login })["result"];
            Assert.Equal(24m, (decimal)sum["row"]["dynamic_total"]);

            // Sales and stock of the R2 items per branch: biscuits sold 2 net at R201 with 20 in stock.
            args["conditions"] = new JObject { ["beginDate"] = "2011-03-01", ["endDate"] = "2011-03-31", ["item_no"] = "R2" };
            // Keeps the paging and login and replaces only the conditions. This report names its
            // branch columns qty_ and amt_ plus the branch number.
            rows = (JArray)Call("RptSaleStockAppService", "QueryDynamic", args)["result"];
            JToken biscuit = rows.Single(r => (string)r["item_no"] == "R200001");
            Assert.Equal(2m, (decimal)biscuit["qty_R201"]);
            Assert.Equal(20m, (decimal)biscuit["amt_R201"]);
            sum = (JObject)Call("RptSaleStockAppService", "CreateReportDynamicSum", new JObject { ["conditions"] = args["conditions"], ["whereCondition"] = Login })["result"];
            // total counts every row of the report, so it matches the page only because
            // endPosition 50 reaches past the last row.
            Assert.Equal(rows.Count, (int)sum["total"]);
            Assert.Equal(34m, (decimal)sum["row"]["total_amt"]);
        }

        [Fact]
        public void Sales_and_stock_leave_out_a_chosen_branch_the_store_does_not_manage()
        {
            // Store R201 logged in chooses R20201, a branch under another store (R202), with 7 of R200002 in stock.
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, trade_type, branch_header, IsClose, isSupVisible) VALUES ('R20201', N'七七加盟二店', 'R2', '0', '0000', '0', '1');"
                + "INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('R20201', 'R200002', 7, 3)");
            // The finally removes the branch and its stock even when an assertion fails, so no
            // later test sees R20201.
            try
            {
                // Logged in at R201 rather than 0000, so the chosen branch is judged against
                // R201's login.
                var login = new JObject { ["currentOperId"] = "1001", ["loginBranchNo"] = "R201", ["loginTradeType"] = "0", ["areaNo"] = "", ["isArea"] = false };
                var conditions = new JObject { ["beginDate"] = "2011-03-01", ["endDate"] = "2011-03-31", ["branch_no"] = "R20201" };
                var args = new JObject { ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["whereCondition"] = login, ["conditions"] = conditions };
                JArray rows = (JArray)Call("RptSaleStockAppService", "QueryDynamic", args)["result"];
                // Assert.All also passes on an empty array, so this checks only that no returned
                // row carries a column for R20201.
                Assert.All(rows, r => Assert.Null(r["amt_R20201"]));
                JObject sum = (JObject)Call("RptSaleStockAppService", "CreateReportDynamicSum", new JObject { ["conditions"] = conditions, ["whereCondition"] = login })["result"];
                Assert.Null(sum["row"]["amt_R20201"]);
                // 0 because the only chosen branch is left out, so its 7 pieces add nothing.
                Assert.Equal(0m, (decimal)sum["row"]["total_amt"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_im_branch_stock WHERE branch_no = 'R20201'; DELETE FROM t_bd_branch_info WHERE branch_no = 'R20201'");
            }
        }

        [Fact]
        public void Hourly_sales_come_from_the_procedure_by_hour_and_by_class()
        {
            // Receipt 1 (36) at 10:00 with 4 visitors counted that hour; the return receipt (-12) at 15:00.
            var args = new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = "ahour", ["asc"] = true, ["time"] = null,
                ["conditions"] = new JObject { ["beginDate"] = "2011-03-05", ["endDate"] = "2011-03-05", ["branch_no"] = "R201" },
                ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = ""
            };
            // QueryProc answers the procedure's result sets keyed by table name. Table holds one
            // row per hour, Table1 the totals and Table2 the row count.
            JObject set = (JObject)Call("RptTimeSaleAppService", "QueryProc", args)["result"];
            JArray hours = (JArray)set["Table"];
            // Only hours with receipts appear, ascending because sort is ahour with asc true.
            Assert.Equal(new[] { "10:00-11:00", "15:00-16:00" }, hours.Select(h => (string)h["ahour"]).ToArray());
            Assert.Equal(36m, (decimal)hours[0]["sale_amt"]);
            Assert.Equal(0.5m, (decimal)hours[0]["kl_rate"]);
            Assert.Equal(4, (int)hours[0]["passenger_num"]);
            Assert.Equal(0.25m, (decimal)hours[0]["conversion"]);
            // The total of 24 is the receipt's 36 plus the return's -12, and Table2 counts the two
            // hour rows.
            Assert.Equal(24m, (decimal)set["Table1"][0]["sale_amt"]);
            Assert.Equal(2, (int)set["Table2"][0]["total"]);

            // The class report gets the same args and answers the same three tables, its hour rows
            // carrying the item class.
            set = (JObject)Call("RptTimeSaleClassAppService", "QueryProc", args)["result"];
            Assert.Equal(new[] { "R20101" }, ((JArray)set["Table"]).Select(h => (string)h["item_clsno"]).Distinct().ToArray());
            Assert.Equal("七七小类", (string)set["Table"][0]["item_clsname"]);
            Assert.Equal(2, (int)set["Table2"][0]["total"]);
        }

        [Fact]
        public void Reports_export_their_rows_and_totals_to_an_Excel_file_under_ExportFiles()
        {
            // Each column gives the row field to write, the header title and its position; only
            // these fields go into the sheet.
            var columns = new JArray
            {
                new JObject { ["field"] = "oper_name", ["title"] = "收银员", ["orderIndex"] = 1 },
                new JObject { ["field"] = "real_amt", ["title"] = "实收金额", ["orderIndex"] = 2 }
            };
            // reportName travels inside the conditions. filePath and error are sent empty and come
            // back filled under "out".
            var conditions = new JObject { ["beginDate"] = "2011-03-01", ["endDate"] = "2011-03-31", ["branch_no"] = "R201", ["reportName"] = "RtmCashierDiscount" };
            var args = new JObject
            {
                ["sort"] = null, ["asc"] = true, ["sum"] = null, ["columns"] = columns, ["conditions"] = conditions, ["currentOperId"] = "1001",
                ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = "", ["filePath"] = "", ["error"] = ""
            };
            JObject answer = Call("RptCashierDiscountSumAppService", "Export", args);
            // When the export answers false, the error text from "out" becomes the failure
            // message.
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            // The cells are read by the titles given in columns, which the sheet uses as its
            // column names.
            DataTable sheet = ExcelHelper.GetDataTable(SiteFile((string)answer["out"]["filePath"]), true);
            Assert.Equal("七七收银员", Convert.ToString(sheet.Rows[0]["收银员"]));
            Assert.Equal(24m, Convert.ToDecimal(sheet.Rows[0]["实收金额"]));

            // The hourly report exports what its procedure gives, with the totals as the last line.
            columns = new JArray
            {
                new JObject { ["field"] = "ahour", ["title"] = "小时段", ["orderIndex"] = 1 },
                new JObject { ["field"] = "sale_amt", ["title"] = "销售金额", ["orderIndex"] = 2 }
            };
            args["columns"] = columns;
            args["conditions"] = new JObject { ["beginDate"] = "2011-03-05", ["endDate"] = "2011-03-05", ["branch_no"] = "R201", ["reportName"] = "RtmTimeSale" };
            answer = Call("RptTimeSaleAppService", "Export", args);
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            sheet = ExcelHelper.GetDataTable(SiteFile((string)answer["out"]["filePath"]), true);
            // Three rows: the procedure's two hours, then the totals line last, whose 24 is 36
            // less the 12 returned.
            Assert.Equal(3, sheet.Rows.Count);
            Assert.Equal(24m, Convert.ToDecimal(sheet.Rows[2]["销售金额"]));
        }

        /// <summary>The physical file of a path the site answered ("ExportFiles/x.xls").</summary>
        internal static string SiteFile(string sitePath)
        {
            // Walks up from the test binaries' folder until one holds web/Web.config. If none
            // does, GetDirectoryName gives null at the root and Path.Combine throws, so the test
            // stops there.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web", "Web.config"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string file = Path.Combine(dir, "web", sitePath);
            // Fails with the full path as the message when the site named a file that is not on
            // disk.
            Assert.True(File.Exists(file), file);
            return file;
        }
    }
}
