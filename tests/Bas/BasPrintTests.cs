// The receipt prints of the price-change sheet (PX) through the program's handler: a sheet that changes the prices
// of two items of the store P101 is saved, read back as the screen reads it (GetMaster, GetDetailDTOBySheetNo) and
// handed to CreatePosPrintContent and CreateBluetoothPrintContent, whose text holds its number, line count and memo.
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    [Collection("web")]
    public class BasPrintTests
    {
        private readonly WebHostFixture _web;

        public BasPrintTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Posts to the PXAppService handler as user 1001 of branch 0000 and returns the parsed
        /// answer. Any status other than OK fails the test, with the answer as the message.
        /// </summary>
        private JObject Call(string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Bas/PXAppService/" + method, args.ToString(), out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, method + ": " + answer);
            return JObject.Parse(answer);
        }

        [Fact]
        public void Price_change_receipt_prints_the_saved_sheet_number_lines_and_memo()
        {
            // The masters are deleted first because their subquery reads the detail rows that the
            // next statement removes.
            const string clean = @"DELETE FROM t_pc_price_flow_master WHERE sheet_no IN (SELECT sheet_no FROM t_pc_price_flow_detail WHERE item_no LIKE 'P1X%');
                DELETE FROM t_pc_price_flow_detail WHERE item_no LIKE 'P1X%'; DELETE FROM t_pc_branch_price WHERE item_no LIKE 'P1X%';
                DELETE FROM t_bd_item_info WHERE item_no LIKE 'P1X%'; DELETE FROM t_bd_branch_info WHERE branch_no = 'P101';";
            // The cleanup also runs before the inserts, so rows left by an earlier failed run are
            // gone.
            TestDb.Exec(clean + @"
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('P101', N'打印店');
                INSERT INTO t_bd_item_info (item_no, item_name, price, sale_price, status, sale_flag, combine_sta) VALUES ('P1X01', N'打印品一', 5, 10, '1', '0', '0'), ('P1X02', N'打印品二', 2, 4, '1', '0', '0');
                INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag) VALUES ('P101', 'P1X01', 5, 10, '0'), ('P101', 'P1X02', 2, 4, '0');");
            // finally runs the cleanup even when an assertion fails.
            try
            {
                // The sheet changes only sale prices at P101, 10 to 9 and 4 to 3.5. The added,
                // deleted and updated lists are empty.
                JObject saved = Call("SaveSheet", new JObject
                {
                    ["mstDTO"] = new JObject { ["branch_area"] = "0000", ["branch_list"] = "P101", ["price_list"] = "01000000000000000000", ["memo"] = "P1调价" },
                    ["detDTOs"] = new JArray(new JObject { ["item_no"] = "P1X01", ["old_price"] = 5, ["price"] = 5, ["old_sale_price"] = 10, ["sale_price"] = 9 },
                                             new JObject { ["item_no"] = "P1X02", ["old_price"] = 2, ["price"] = 2, ["old_sale_price"] = 4, ["sale_price"] = 3.5 }),
                    ["addedDetDTOs"] = new JArray(), ["deletedDetDTOs"] = new JArray(), ["updatedDetDTOs"] = new JArray(),
                    ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = "0000", ["branchName"] = "", ["err"] = ""
                });
                // On success result is the saved master object; otherwise the whole answer becomes
                // the message.
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                string sheetNo = (string)saved["result"]["sheet_no"];
                // The print calls get master and lines as read back, not the request, so the print
                // reflects what was stored.
                JObject stored = (JObject)Call("GetMaster", new JObject { ["sheetNo"] = sheetNo })["result"];
                JArray lines = (JArray)Call("GetDetailDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"];
                Assert.Equal(2, lines.Count);

                JObject printed = Call("CreatePosPrintContent", new JObject
                {
                    ["printDto"] = new JObject { ["title"] = "调价单", ["tbWidth"] = "248px", ["fontSize"] = "12px" }, ["master"] = stored, ["details"] = lines
                });
                // The POS content comes back inside args.printDto, not in result, and is
                // HTML-encoded, so it is decoded before matching its table cells.
                string content = WebUtility.HtmlDecode((string)printed["args"]["printDto"]["content"]);
                Assert.Contains(">调价单</td>", content);
                Assert.Contains("No:</td><td align=\"right\">" + sheetNo + "</td>", content);
                // The line count must match the two detail lines passed in.
                Assert.Contains("行数:</td><td align=\"right\">2</td>", content);
                Assert.Contains("备注:</td><td align=\"right\">P1调价</td>", content);

                // The Bluetooth content is text in result and is only checked for the sheet number
                // and the memo.
                string bluetooth = (string)Call("CreateBluetoothPrintContent", new JObject { ["master"] = stored, ["details"] = lines })["result"];
                Assert.Contains(sheetNo, bluetooth);
                Assert.Contains("P1调价", bluetooth);
            }
            finally
            {
                TestDb.Exec(clean);
            }
        }
    }
}
