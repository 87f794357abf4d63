// The receipt prints of the distribution sheets (src/GARRITIX) through the program's handler: a sheet is saved,
// read back as the screen reads it (GetMaster, GetDetails) and handed to CreatePosPrintContent, whose
// receipt (the printDto the call leaves in "args") holds the sheet's number, its line and the total; the division
// guide's print gets its store columns titled by branch.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>The print call of a sheet service: the sheet read back and the receipt its service builds of it.</summary>
    internal static class SheetPrint
    {
        /// <summary>
        /// The receipt of a sheet. GetMaster and GetDetails leave the names the screen shows beside the codes
        /// (branches, supplier, operators, items) empty for some sheets: the screen's own names (shown) fill those.
        /// </summary>
        public static string PosContent(WebHostFixture web, string path, string sheetNo, string branch, JObject shown, string itemName)
        {
            JObject master = Post(web, path + "/GetMaster", new JObject { ["sheetNo"] = sheetNo }, branch);
            JObject details = Post(web, path + "/GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 100, ["sort"] = null, ["asc"] = true }, branch);
            AsShown((JObject)master["result"], (JArray)details["result"], shown, itemName);
            JObject printed = Post(web, path + "/CreatePosPrintContent", new JObject
            {
                ["printDto"] = new JObject { ["title"] = "PRT2", ["tbWidth"] = "248px", ["fontSize"] = "12px", ["titleHeight"] = "30px", ["CurrentOperId"] = "1001" },
                ["master"] = master["result"], ["details"] = details["result"]
            }, branch);
            return (string)printed["args"]["printDto"]["content"];
        }

        /// <summary>The sheet as the screen holds it: the names it shows filled in where the service left them empty.</summary>
        public static void AsShown(JObject master, JArray details, JObject shown, string itemName)
        {
            foreach (JProperty name in shown.Properties())
                if (master[name.Name] == null || master[name.Name].Type == JTokenType.Null)
                    master[name.Name] = name.Value;
            foreach (JToken line in details)
                if (line["item_name"] == null || line["item_name"].Type == JTokenType.Null)
                    line["item_name"] = itemName;
        }

        public static JObject Post(WebHostFixture web, string path, JObject args, string branch)
        {
            string answer;
            HttpStatusCode status = web.Post("api/" + path, args.ToString(), out answer, "1001", branch);
            Assert.True(status == HttpStatusCode.OK, path + ": " + answer);
            return JObject.Parse(answer);
        }
    }

    [Collection("web")]
    public class GarritixPrintTests : IClassFixture<GarritixSeed>
    {
        private readonly WebHostFixture _web;

        public GarritixPrintTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>Service, login branch, master, the receipt's total row (the quantities; ZI the amount too).</summary>
        public static IEnumerable<object[]> Sheets()
        {
            const string toStore = "{\"branch_no\":\"G901\",\"d_branch_no\":\"G902\",\"order_man\":\"1001\",\"memo\":\"P2\"}";
            const string transfer = "{\"branch_no\":\"G902\",\"out_branch_no\":\"G901\",\"sup_no\":\"G9S01\",\"order_man\":\"1001\",\"memo\":\"P2\"}";
            return new List<object[]>
            {
                new object[] { "TAAppService", "G901", toStore, "合计:</td><td align=\"right\">6&nbsp;" },
                new object[] { "TIAppService", "G901", toStore, "合计:</td><td align=\"right\">6&nbsp;" },
                new object[] { "TNAppService", "G901", toStore, "合计:</td><td align=\"right\">6&nbsp;" },
                new object[] { "TOAppService", "G901", toStore, "合计:</td><td align=\"right\">6&nbsp;" },
                new object[] { "TYAppService", "G901", toStore, "合计:</td><td align=\"right\">6&nbsp;" },
                new object[] { "ZIAppService", "G902", transfer, "金额合计:</td><td align=\"right\">60<" },
                new object[] { "ZRAppService", "G902", transfer, "合计:</td><td align=\"right\">6<" },
            };
        }

        [Theory]
        [MemberData(nameof(Sheets))]
        public void A_saved_sheet_prints_its_number_line_and_total(string service, string branch, string master, string total)
        {
            JObject saved = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(JObject.Parse(master), new JArray(Garritix.Line(6)), null, branch), branch);
            Assert.True(saved["result"].Type == JTokenType.Object, service + ": " + saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];

            string centre = "九九配送中心", store = "九九一店";
            var shown = new JObject { ["branch_name"] = branch == "G901" ? centre : store, ["d_branch_name"] = branch == "G901" ? store : centre, ["sup_name"] = "九九供应商", ["oper_name"] = "admin", ["confirm_manName"] = "" };
            string content = SheetPrint.PosContent(_web, "GARRITIX/" + service, sheetNo, branch, shown, "九九饼干");
            Assert.Contains("No:" + sheetNo, content);
            Assert.Contains("G900001/", content);
            Assert.Contains(WebUtility.HtmlEncode("九九饼干"), content);
            Assert.Contains(WebUtility.HtmlEncode(branch == "G901" ? centre : store), content);
            Assert.Contains(total, content);
        }

        /// <summary>
        /// The division's print takes the stores' columns of its table (QueryBTDetails with isBT "1"): each quantity column
        /// is titled by the branch it names, right-aligned with the qty format, and the item columns stay out.
        /// </summary>
        [Fact]
        public void The_division_print_titles_each_store_column_by_its_branch()
        {
            var row = new JObject
            {
                ["item_no"] = "G900001", ["item_name"] = "九九饼干", ["unit_no"] = "包", ["dc|G901|stock_qty"] = 100, ["yh|G902|dy_qty"] = 12, ["bt|G902|bt_qty"] = 10
            };
            JObject answer = Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "LoadDynamicPrintCols", new JObject
            {
                ["page_id"] = "DivisionOfGoodsGuide", ["temp_no"] = 7, ["dt"] = new JArray(row), ["cols"] = new JArray()
            });
            var cols = (JArray)answer["args"]["cols"];
            Assert.Equal(new[] { "unit_no", "dc|G901|stock_qty", "yh|G902|dy_qty", "bt|G902|bt_qty" }, cols.Select(c => (string)c["field"]).ToArray());
            Assert.Equal(new[] { "", "九九配送中心库存数量", "九九一店要货数量", "九九一店配送数量" }, cols.Select(c => (string)c["title"]).ToArray());
            Assert.Equal(new[] { "left", "right", "right", "right" }, cols.Select(c => (string)c["align"]).ToArray());
            Assert.Equal(new[] { "", "qty", "qty", "qty" }, cols.Select(c => (string)c["formatter"]).ToArray());
            Assert.Equal(new[] { 2, 3, 4, 5 }, cols.Select(c => (int)c["orderIndex"]).ToArray());
            Assert.All(cols, c => Assert.Equal(7m, (decimal)c["temp_no"]));
        }

        /// <summary>
        /// With the stock column on (purchase_kcsl "1") the supplier receipt (ZI) and return (ZR) print each line as code/name
        /// over its quantity and a stock column (0: the sheets' lines carry no stock).
        /// </summary>
        [Theory]
        [InlineData("ZIAppService")]
        [InlineData("ZRAppService")]
        public void With_the_stock_column_a_supplier_sheet_prints_code_name_quantity_and_stock(string service)
        {
            const string transfer = "{\"branch_no\":\"G902\",\"out_branch_no\":\"G901\",\"sup_no\":\"G9S01\",\"order_man\":\"1001\"}";
            JObject saved = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(JObject.Parse(transfer), new JArray(Garritix.Line(6)), null, "G902"), "G902");
            string sheetNo = (string)saved["result"]["sheet_no"];
            var shown = new JObject { ["branch_name"] = "九九一店", ["sup_name"] = "九九供应商", ["oper_name"] = "admin", ["confirm_manName"] = "" };
            SheetPrint.Post(_web, "Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { ["purchase_kcsl"] = "1" } }, "G902");
            try
            {
                string content = SheetPrint.PosContent(_web, "GARRITIX/" + service, sheetNo, "G902", shown, "九九饼干");
                Assert.Contains("数量</td><td  style=\"width:30%\" align=\"right\">库存数量</td>", content);
                Assert.Contains("<tr><td colspan=\"3\">G900001/" + WebUtility.HtmlEncode("九九饼干") + "</td></tr><tr><td></td><td colspan=\"1\" align=\"right\">6</td><td colspan=\"1\" align=\"right\">0</td></tr>", content);
            }
            finally
            {
                SheetPrint.Post(_web, "Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { ["purchase_kcsl"] = "0" } }, "G902");
            }
        }
    }
}
