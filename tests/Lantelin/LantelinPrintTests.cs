// The receipt prints of the back-room sheets of store TL01 (src/Lantelin) through the program's handler: a
// sheet of bread and milk is saved, read back as the screen reads it and handed to CreatePosPrintContent, whose
// receipt holds the sheet's number, both lines and the total quantity.
using System.Net;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.GARRITIX;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Lantelin
{
    /// <summary>
    /// These tests share the "web" collection's host with the sheet tests and run one at a time
    /// alongside them.
    /// </summary>
    [Collection("web")]
    public class LantelinPrintTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// Items runs before each test and starts with Drop, so every print starts from fresh seed
        /// rows.
        /// </summary>
        public LantelinPrintTests(WebHostFixture web)
        {
            _web = web;
            LantelinSeed.Items();
        }

        /// <summary>
        /// Dispose deletes the seed rows and TL01's sheets after each test.
        /// </summary>
        public void Dispose()
        {
            LantelinSeed.Drop();
        }

        /// <summary>
        /// flow_id is fixed at 0, so every line built here is saved as a new line.
        /// </summary>
        private static JObject Line(string item, decimal qty, decimal price, decimal salePrice)
        {
            return new JObject
            {
                ["flow_id"] = 0, ["item_no"] = item, ["real_qty"] = qty, ["price"] = price, ["valid_price"] = price,
                ["sale_price"] = salePrice, ["sub_amt"] = qty * price
            };
        }

        [Theory]
        [InlineData("MBAppService")]
        [InlineData("MCAppService")]
        [InlineData("MIAppService")]
        [InlineData("MKAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void A_saved_sheet_prints_its_number_lines_and_total(string service)
        {
            // The "P2早班" memo is what the last assertion looks for in the receipt.
            var master = new JObject
            {
                ["branch_no"] = LantelinSeed.Store, ["order_man"] = "TLO1", ["memo"] = "P2早班", ["bom_branch_no"] = LantelinSeed.Store,
                ["bom_item_no"] = "TLR01", ["Com_item_qty"] = 1, ["com_item_qty"] = 1
            };
            // The save carries milk at the fractional quantity 2.5, so the receipt has to show the
            // decimal.
            JObject saved = Api.Call(_web, "Lantelin/" + service + "/SaveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(Line("TLR01", 5, 4, 8), Line("TLC01", 2.5m, 2, 3)), ["addedDetDTOs"] = null,
                ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null, ["operId"] = "1001", ["operName"] = "admin",
                ["branchNo"] = LantelinSeed.Store, ["branchName"] = "后厨店", ["err"] = ""
            }, "1001", LantelinSeed.Store);
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];

            // These are the names the screen supplies with the sheet. confirm_manName is empty
            // because the sheet is not approved.
            var shown = new JObject { ["branch_name"] = "后厨店", ["d_branch_name"] = "后厨店", ["oper_name"] = "admin", ["confirm_manName"] = "" };
            string content = SheetPrint.PosContent(_web, "Lantelin/" + service, sheetNo, LantelinSeed.Store, shown, null);
            Assert.Contains("No:" + sheetNo, content);
            // The item name is matched in HTML-encoded form, right before its right-aligned
            // quantity cell.
            Assert.Contains(WebUtility.HtmlEncode("吐司") + "</td><td align=\"right\">5<", content);
            Assert.Contains(WebUtility.HtmlEncode("牛奶") + "</td><td align=\"right\">2.5<", content);
            // The total quantity is 5 + 2.5 = 7.5.
            Assert.Contains("合计:</td><td align=\"right\">7.5&nbsp;", content);
            Assert.Contains(WebUtility.HtmlEncode("P2早班"), content);
        }
    }
}
