// A business sheet saved with two lines and read back (GetMaster, GetDetails) prints its receipt with the items'
// names: the read-back lines take the item's name, unit, own code and size from the item (BaseSheetAppService).
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    [Collection("web")]
    public class ReadBackPrintTests : IClassFixture<GarritixSeed>
    {
        private readonly WebHostFixture _web;

        public ReadBackPrintTests(WebHostFixture web)
        {
            _web = web;
        }

        [Fact]
        public void A_DO_sheet_read_back_prints_its_lines_with_the_item_names()
        {
            var master = new JObject { ["branch_no"] = "G901", ["d_branch_no"] = "G902", ["order_man"] = "1001" };
            var lines = new JArray(Garritix.Line(6), Garritix.Line(4, item: "G900002", price: 4));
            JObject saved = Garritix.Call(_web, "DOAppService", "SaveSheet", Garritix.SaveArgs(master, lines, null, "G901"));
            string sheetNo = (string)saved["result"]["sheet_no"];

            var shown = new JObject { ["branch_name"] = "九九配送中心", ["d_branch_name"] = "九九一店" };
            string content = SheetPrint.PosContent(_web, "GARRITIX/DOAppService", sheetNo, "G901", shown, null);
            Assert.Contains(WebUtility.HtmlEncode("九九饼干(包)") + "</td><td align=\"right\">6<", content);
            Assert.Contains(WebUtility.HtmlEncode("九九糖果(袋)") + "</td><td align=\"right\">4<", content);
        }
    }
}
