// The wholesale rankings' Excel export through the program's handler, on WsmReportRows: the file under
// web/ExportFiles holds the customer's row with the margin the export works out (profit over sales before returns)
// and the totals row last.
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Wsm
{
    [Collection("web")]
    public class WsmExportTests : IClassFixture<WsmReportRows>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// WsmReportRows is requested only so xUnit inserts the 9W rows before these tests and
        /// removes them after; the instance is not kept.
        /// </summary>
        public WsmExportTests(WebHostFixture web, WsmReportRows rows) { _web = web; }

        [Theory]
        [InlineData("RptWholesaleRankingByAmtAppService", "sml_amt", 40)]
        [InlineData("RptWholesaleRankingByNumAppService", "sub_qty", 10)]
        public void Ranking_export_writes_the_customer_its_margin_and_the_total(string service, string counted, decimal total)
        {
            // Ending at 23:59:59 keeps the fixture's 10:00 sheets inside the day. supcust_no
            // narrows the ranking to the test customer.
            var conditions = new JObject { ["beginDate"] = WsmReportRows.Day, ["endDate"] = WsmReportRows.Day + " 23:59:59", ["supcust_no"] = "9WC1" };
            JArray rows;
            // The column order fixes the cell indexes read below: 0 is the customer code, 1 the
            // margin, and 2 the counted figure (sml_amt or sub_qty).
            List<string[]> file = ExportedFile.ExportReport(_web, "Wsm", service, conditions,
                ExportedFile.Columns("supcust_no", "客户", "profit_per", "毛利率", counted, "数"), out rows);
            JToken row = Assert.Single(rows);
            Assert.Equal(3, file.Count);
            Assert.Equal("9WC1", file[1][0]);
            // The margin is worked from the row's own fields. For example, avg_amt 10 over sub_amt
            // 50 gives 20, written as 20.00% with two decimals and a percent sign.
            decimal margin = (decimal)row["avg_amt"] / (decimal)row["sub_amt"] * 100;
            Assert.Equal(margin.ToString("0.00") + "%", file[1][1]);
            // The totals cell is text, so it is parsed before comparing with 40 for the amount
            // ranking or 10 for the quantity ranking.
            Assert.Equal(total, ExportedFile.Number(file[2][2]));
        }
    }

    /// <summary>
    /// The line export of the seasonal customer return (UI) as the screen calls it: the lines of the saved sheet go
    /// into the table the screen writes (code, name, unit, quantity, price, amount), the code export into a table of
    /// code and quantity, under the file name the service gives; a sheet without lines refuses.
    /// </summary>
    [Collection("web")]
    public class WsmSheetExportTests : IClassFixture<WsmSheetRows>
    {
        private readonly WebHostFixture _web;

        public WsmSheetExportTests(WebHostFixture web, WsmSheetRows rows) { _web = web; }

        [Fact]
        public void Return_line_export_fills_the_table_with_the_lines_of_the_sheet()
        {
            // Amounts are price × quantity: 10 × 4.5 = 45 and 2 × 1.5 = 3, the sub_amt values
            // checked below.
            var lines = new JArray(Line("9TI001", 10, 4.5m), Line("9TI002", 2, 1.5m));
            JObject saved = Call("SaveSheet", new JObject
            {
                ["mstDTO"] = new JObject
                {
                    ["sheet_no"] = null, ["branch_no"] = "9T01", ["cust_no"] = "9TC1", ["sale_man"] = "1001", ["order_man"] = "1001",
                    ["pay_way"] = "1", ["oper_id"] = "1001", ["oper_date"] = "2024-05-06 10:00:00", ["valid_date"] = "2030-01-01"
                },
                ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = "9T01", ["branchName"] = "批发仓", ["err"] = ""
            });
            string sheetNo = (string)saved["result"]["sheet_no"];
            // An empty sheet number means the save was refused, and out.err then becomes the
            // failure text.
            Assert.False(string.IsNullOrEmpty(sheetNo), (string)saved["out"]["err"]);

            // The table goes out empty and comes back filled under args.dt. Sorting by code below
            // makes the check independent of the service's row order.
            JObject details = Call("Convert2ItemDetailExportDataTable", new JObject { ["sheetNo"] = sheetNo, ["dt"] = new JArray(), ["error"] = "" });
            Assert.True((bool)details["result"], (string)details["out"]["error"]);
            var table = ((JArray)details["args"]["dt"]).OrderBy(r => (string)r["item_no"]).ToList();
            Assert.Equal(new[] { "9TI001", "9TI002" }, table.Select(r => (string)r["item_no"]));
            Assert.Equal("牛奶", (string)table[0]["item_name"]);
            Assert.Equal(new[] { 10m, 2m }, table.Select(r => (decimal)r["real_qty"]));
            Assert.Equal(new[] { 45m, 3m }, table.Select(r => (decimal)r["sub_amt"]));

            JObject codes = Call("Convert2ItemNoExportDataTable", new JObject { ["sheetNo"] = sheetNo, ["dt"] = new JArray(), ["error"] = "" });
            Assert.True((bool)codes["result"], (string)codes["out"]["error"]);
            // Formatting quantities without decimals turns each row into code:quantity, for
            // example 9TI001:10, and sorting makes the comparison order-free.
            Assert.Equal(new[] { "9TI001:10", "9TI002:2" }, ((JArray)codes["args"]["dt"])
                .Select(r => (string)r["item_no"] + ":" + ((decimal)r["real_qty"]).ToString("0")).OrderBy(c => c));

            string name = (string)Call("GenerateItemDetailsExportFileName", new JObject { ["sheetNo"] = sheetNo })["result"];
            // The expected name is the sheet number as it is, then _ItemDetails_, digits shaped
            // like yyyy-MM-dd, an underscore, six digits and .xls.
            Assert.Matches("^" + sheetNo + "_ItemDetails_\\d{4}-\\d\\d-\\d\\d_\\d{6}\\.xls$", name);

            // 9TNONE is no saved sheet's number, so no lines are found and the service answers
            // false with the refusal text in out.error.
            JObject none = Call("Convert2ItemDetailExportDataTable", new JObject { ["sheetNo"] = "9TNONE", ["dt"] = new JArray(), ["error"] = "" });
            Assert.False((bool)none["result"]);
            Assert.Equal("没有查询到任何数据！", (string)none["out"]["error"]);
        }

        /// <summary>
        /// Builds a new line (flow_id 0) with cost 1 for the yoghurt 9TI002 and 3 for any other
        /// item.
        /// </summary>
        private static JObject Line(string item, decimal qty, decimal price)
        {
            return new JObject
            {
                ["flow_id"] = 0, ["item_no"] = item, ["real_qty"] = qty, ["send_qty"] = 0, ["order_qty"] = 0, ["large_qty"] = 0,
                ["valid_price"] = price, ["sub_amt"] = price * qty, ["orgi_price"] = price, ["sale_price"] = price, ["tax"] = 0.13m,
                ["cost_price"] = item == "9TI002" ? 1m : 3m
            };
        }

        private JObject Call(string method, JObject args)
        {
            return ExportedFile.Call(_web, "Wsm", "UIAppService", method, args);
        }
    }
}
