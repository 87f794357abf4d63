// A wholesale import and read-back through the program's handler, on the store 9T01 of WsmSheetRows: the seasonal
// order US imports a two-line file priced for the customer; the milk order MM reads its lines back with their
// delivery data.
using System;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Wsm
{
    [Collection("web")]
    public class WsmReadBackTests : IClassFixture<WsmSheetRows>
    {
        private const string Branch = "9T01";
        private readonly WebHostFixture _web;

        /// <summary>
        /// The fixture is taken only so xUnit creates store 9T01 with its customer, items and stock
        /// before these tests run.
        /// </summary>
        public WsmReadBackTests(WebHostFixture web, WsmSheetRows rows) { _web = web; }

        [Fact]
        public void Seasonal_order_imports_a_two_line_file_at_the_wholesale_prices()
        {
            // A Guid in N form keeps the temp file name unique between runs; the finally below
            // deletes the file even when an assert fails.
            string file = Path.Combine(Path.GetTempPath(), "us-import-" + Guid.NewGuid().ToString("N") + ".txt");
            // The file is tab-separated with a header line, matching hasColumnHeader true; the two
            // maps copy each column to the field of the same name.
            File.WriteAllText(file, "item_no\treal_qty\n9TI001\t4\n9TI002\t2\n");
            try
            {
                var maps = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" }, new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" });
                JObject imported = Call("US", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true, ["columnMaps"] = maps, ["stockNo"] = Branch,
                    ["dicQueryParams"] = new JObject { ["branchNo"] = Branch, ["supplyNo"] = "9TC1" }, ["currentOperId"] = "1001",
                    ["currentBranchNo"] = Branch, ["serverMapPath"] = null
                });
                var lines = (JArray)imported["result"];
                // The prices are the store's base_price for each item, which the file does not
                // give. The 0.## format drops trailing zeros, so 4.50 prints as 4.5 and quantity 4
                // as 4.
                Assert.Equal(new[] { "9TI001:4.5:4", "9TI002:1.5:2" },
                    lines.Select(l => (string)l["item_no"] + ":" + ((decimal)l["base_price"]).ToString("0.##") + ":" + ((decimal)l["total_qty"]).ToString("0.##")));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Milk_order_lines_are_read_back_with_their_quantities_and_delivery_data()
        {
            // One line of 3 at 4.5, so sub_amt is 13.5.
            var line = new JObject
            {
                ["flow_id"] = 0, ["item_no"] = "9TI001", ["real_qty"] = 3, ["valid_price"] = 4.5m, ["sub_amt"] = 13.5m, ["sale_price"] = 5, ["tax"] = 0.13m
            };
            var master = new JObject { ["branch_no"] = Branch, ["cust_no"] = "9TC1", ["order_man"] = "1001", ["oper_id"] = "1001", ["valid_date"] = "2030-01-01" };
            // The number of the saved MM sheet is used to write the line's extension row and to
            // read the line back.
            string sheetNo = (string)Call("MM", "SaveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(line), ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch, ["branchName"] = "批发仓", ["err"] = ""
            })["result"]["sheet_no"];
            // The delivery data of the line (nothing in the sheet service writes it).
            TestDb.Exec("INSERT INTO t_wm_sheet_detail_extension (flow_id, vip_card_id, vip_name, area_name, is_paid) " +
                        "SELECT flow_id, '9TV1', N'张三', N'东区', 0 FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo);

            // Reads page 1 of 20 lines sorted by flow_id. The single line must carry its own
            // fields, VipName from the extension row, item_name from the item and stock_qty 100
            // from the store's stock row.
            JToken read = Assert.Single((JArray)Call("MM", "GetDetails", new JObject
            {
                ["sheetNo"] = sheetNo, ["branchNo"] = Branch, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = "flow_id", ["asc"] = true
            })["result"]);
            Assert.Equal("9TI001", (string)read["item_no"]);
            Assert.Equal(3m, (decimal)read["real_qty"]);
            Assert.Equal(13.5m, (decimal)read["sub_amt"]);
            Assert.Equal("张三", (string)read["VipName"]);
            Assert.Equal("牛奶", (string)read["item_name"]);
            Assert.Equal(100m, (decimal)read["stock_qty"]);
        }

        private JObject Call(string service, string method, JObject args)
        {
            // Routes to Wsm/{service}AppService/{method} as operator 1001 at store 9T01, so US
            // reaches the seasonal order service and MM the milk order service.
            return Api.Call(_web, "Wsm/" + service + "AppService/" + method, args, "1001", Branch);
        }
    }
}
