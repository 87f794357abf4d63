// The receipt prints of the stock-take sheets (src/Stm) through the program's handler: a count sheet (CR) saved
// in a stock-take prints its number, line and total both as the POS receipt and as the bluetooth text (with the
// company name when pos_print_cor_name is on); the
// approved stock-take 9SPD1 of StmData prints its differences (PD): stock, count and difference of each item
// and their totals.
using System.Net;
using EVMETOR.ESHOP5.Tests.GARRITIX;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Stm
{
    /// <summary>
    /// Shares the "web" host, and StmData is made before and cleared after each test.
    /// </summary>
    [Collection("web")]
    public class StmPrintTests : System.IDisposable
    {
        private const string Room = "9S0101";
        private readonly WebHostFixture _web;

        public StmPrintTests(WebHostFixture web)
        {
            _web = web;
            StmData.Make();
        }

        public void Dispose()
        {
            StmData.Clear();
        }

        [Fact]
        public void A_count_sheet_prints_its_number_line_and_total_on_the_receipt_and_by_bluetooth()
        {
            // A stock-take is started first, because the count sheet is saved under its check_no.
            var pd = new StmSheetCalls(_web, "PDAppService", Room);
            var cr = new StmSheetCalls(_web, "CRAppService", Room);
            JObject take = pd.Call("SaveCheckNo", new JObject
            {
                ["mstDTO"] = new JObject { ["branch_no"] = Room, ["oper_range"] = "2", ["check_cls"] = "9S01" },
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Room, ["branchName"] = "Stm stock room 1", ["err"] = ""
            });
            Assert.Equal("", (string)take["out"]["err"]);
            string checkNo = (string)take["result"]["sheet_no"];
            // A count of 3.5 shows how fractional quantities are printed.
            JObject scan = cr.Call("GetScanDetail", new JObject
            {
                ["stockNo"] = Room, ["itemNo"] = "9SI002", ["count"] = 3.5, ["dicQueryParams"] = new JObject { ["checkNo"] = checkNo },
                ["curOperId"] = "1001", ["curBranchNo"] = Room, ["msg"] = ""
            });
            Assert.Equal(1, (int)scan["result"]);
            JObject line = (JObject)scan["out"]["detailDTO"];
            line["flow_id"] = 0;
            // The memo "P2" comes back as the remark line of the bluetooth text.
            JObject head = new JObject { ["branch_no"] = Room, ["branch_name"] = "Stm stock room 1", ["check_no"] = checkNo, ["oper_range"] = "2", ["check_cls"] = "9S01", ["memo"] = "P2" };
            JObject saved = cr.Save(head, new JArray(line));
            Assert.Equal("", (string)saved["out"]["err"]);
            string countNo = (string)saved["result"]["sheet_no"];

            // Values the screen shows beside the sheet, which the prints expect to be supplied.
            var shown = new JObject { ["branch_name"] = "Stm stock room 1", ["oper_name"] = "admin", ["confirm_manName"] = "" };
            string content = SheetPrint.PosContent(_web, "Stm/CRAppService", countNo, Room, shown, "Stm item 2");
            Assert.Contains("No:" + countNo, content);
            Assert.Contains("9SI002/", content);
            // The item name is HTML-encoded inside the receipt markup, with its quantity of 3.5 in
            // the right-aligned cell after it.
            Assert.Contains(WebUtility.HtmlEncode("Stm item 2") + "</td><td align=\"right\">3.5<", content);
            Assert.Contains("合计:</td><td align=\"right\">3.5&nbsp;", content);

            // The bluetooth text is built from the head and lines read back, after
            // SheetPrint.AsShown adds the shown values and the item name.
            JObject master = cr.Call("GetMaster", new JObject { ["sheetNo"] = countNo });
            JArray details = cr.Details(countNo);
            SheetPrint.AsShown((JObject)master["result"], details, shown, "Stm item 2");
            JObject bluetooth = cr.Call("CreateBluetoothPrintContent", new JObject { ["master"] = master["result"], ["details"] = details });
            string text = (string)bluetooth["result"];
            Assert.Contains("No:" + countNo + "\n", text);
            Assert.Contains("9SI002/Stm item 2\n", text);
            // The line quantity is printed right-aligned with two decimals (3.50), while the total
            // line prints 3.5.
            Assert.Contains("                            3.50\n", text);
            Assert.Contains("合计:                        3.5\n", text);
            Assert.Contains("备注:P2\n", text);
            // With the setting off, no company line is printed.
            Assert.DoesNotContain("公司名称", text);

            // with pos_print_cor_name on, the text names the company of t_sys_customer
            TestDb.Exec("IF NOT EXISTS (SELECT 1 FROM t_sys_customer) INSERT INTO t_sys_customer (name) VALUES (N'P2 公司')");
            // The name is read back rather than assumed, since the insert only runs when the table
            // is empty.
            string company = (string)TestDb.Scalar("SELECT MIN(name) FROM t_sys_customer");
            // The setting is turned on through the settings service; finally turns it off and
            // deletes only the row the test inserted.
            SheetPrint.Post(_web, "Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { ["pos_print_cor_name"] = "1" } }, Room);
            try
            {
                text = (string)cr.Call("CreateBluetoothPrintContent", new JObject { ["master"] = master["result"], ["details"] = details })["result"];
                Assert.Contains("制单人:admin\n公司名称:" + company + "\n", text);
            }
            finally
            {
                SheetPrint.Post(_web, "Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { ["pos_print_cor_name"] = "0" } }, Room);
                TestDb.Exec("DELETE FROM t_sys_customer WHERE name = N'P2 公司'");
            }
        }

        [Fact]
        public void An_approved_stock_take_prints_the_stock_count_and_difference_of_its_items()
        {
            var shown = new JObject { ["branch_name"] = "Stm stock room 1", ["oper_name"] = "admin", ["confirm_manName"] = "admin" };
            // 9SPD1 of StmData is already approved, so only its print is built.
            string content = SheetPrint.PosContent(_web, "Stm/PDAppService", "9SPD1", Room, shown, "Stm item 1");
            Assert.Contains("No:9SPD1", content);
            // The check-type label appears HTML-encoded in the receipt.
            Assert.Contains(WebUtility.HtmlEncode("类别盘点"), content);
            // For 9SI001: stock 16, count 15, difference 15 − 16 = −1.
            Assert.Contains("9SI001</td><td style=\"text-align: right\">16</td><td style=\"text-align: right\">15</td><td style=\"text-align: right\">-1</td>", content);
            Assert.Contains("Stm item 1", content);
            // The totals row repeats 16, 15 and −1, each value followed by &ensp;.
            Assert.Contains("合计:</td><td style=\"text-align: right\">16&ensp;</td><td style=\"text-align: right\">15&ensp;</td><td style=\"text-align: right\">-1&ensp;</td>", content);
        }
    }
}
