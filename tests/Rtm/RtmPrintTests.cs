// The receipt prints of the store income/expense sheet (AO) through the program's handler, on the store R201 of
// RtmSeed: the sheet is saved, its lines read back (GetDetailDTOBySheetNo) and the sheet the screen holds is printed
// by CreatePosPrintContent and CreateBluetoothPrintContent, whose text holds the number, store, handler, the
// direction of the sheet, each fee line and the total; the bluetooth receipt names the company when pos_print_cor_name
// is on; SetPrintNumber counts the print on the sheet.
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rtm
{
    /// <summary>
    /// Shares the "web" collection's host and uses RtmSeed, which provides store R201.
    /// </summary>
    [Collection("web")]
    public class RtmPrintTests : IClassFixture<RtmSeed>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit builds RtmSeed because of the IClassFixture declaration; the tests read nothing
        /// from the instance.
        /// </summary>
        public RtmPrintTests(WebHostFixture web, RtmSeed data) { _web = web; }

        private JObject Call(string method, JObject args)
        {
            string answer;
            // Every call goes to AOAppService with R201 in both extra Post arguments and fails
            // unless the status is OK.
            HttpStatusCode status = _web.Post("api/Rtm/AOAppService/" + method, args.ToString(), out answer, "R201", "R201");
            Assert.True(status == HttpStatusCode.OK, method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>Sets pos_print_cor_name through the settings service, which drops the value the program has cached.</summary>
        private JObject Setting(string value)
        {
            string answer;
            // The setting travels as {"dic":{"pos_print_cor_name":value}}.
            HttpStatusCode status = _web.Post("api/Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { ["pos_print_cor_name"] = value } }.ToString(), out answer, "R201", "R201");
            Assert.True(status == HttpStatusCode.OK, answer);
            return JObject.Parse(answer);
        }

        [Fact]
        public void An_income_and_expense_receipt_prints_its_fee_lines_and_total()
        {
            // sheetNo stays null until the save succeeds, so the finally block deletes only a
            // sheet that was created.
            string sheetNo = null;
            // Two fee codes of type IN are recreated. LIKE 'P1%' also clears codes left by an
            // earlier run.
            TestDb.Exec(@"DELETE FROM t_bd_base_code WHERE type_no = 'IN' AND code_id LIKE 'P1%';
                          INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('IN', 'P1F1', N'打印水费'), ('IN', 'P1F2', N'打印电费')");
            try
            {
                // The screen holds the names of the store, handler and payment it picked.
                var master = new JObject
                {
                    ["branch_no"] = "R201", ["branch_name"] = "七七一店", ["order_man"] = "R201", ["order_manName"] = "七七收银员", ["pay_way"] = "RMB",
                    ["pay_name"] = "人民币", ["inout_flag"] = 1, ["pay_date"] = "2011-03-08", ["memo"] = "P1收支"
                };
                // The sheet is saved with the two fee lines as its initial lines and empty added,
                // deleted and updated lists.
                JObject saved = Call("SaveSheet", new JObject
                {
                    ["mstDTO"] = master, ["detDTOs"] = new JArray(new JObject { ["fee_code"] = "P1F1", ["fee_amount"] = 30.5, ["memo"] = "水" }, new JObject { ["fee_code"] = "P1F2", ["fee_amount"] = 20.25 }),
                    ["addedDetDTOs"] = new JArray(), ["deletedDetDTOs"] = new JArray(), ["updatedDetDTOs"] = new JArray(),
                    ["operId"] = "R201", ["operName"] = "七七收银员", ["branchNo"] = "R201", ["branchName"] = "七七一店", ["err"] = ""
                });
                // On success "result" is the saved master object; otherwise the error from out.err
                // is shown.
                Assert.True(saved["result"].Type == JTokenType.Object, (string)saved["out"]["err"]);
                sheetNo = (string)saved["result"]["sheet_no"];
                // The saved master doubles as the sheet the screen holds. It is reused for both
                // prints and later changed in memory.
                JObject held = (JObject)saved["result"];
                // Two lines read back confirm that both fee lines were stored.
                JArray lines = (JArray)Call("GetDetailDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"];
                Assert.Equal(2, lines.Count);

                // The print answer returns printDto under "args", where content and tbWidth are
                // read.
                JObject printed = Call("CreatePosPrintContent", new JObject { ["printDto"] = new JObject { ["fontSize"] = "12px" }, ["master"] = held, ["details"] = lines });
                // The content is HTML-encoded, so it is decoded before the assertions search it as
                // plain text.
                string content = WebUtility.HtmlDecode((string)printed["args"]["printDto"]["content"]);
                Assert.Equal("300px", (string)printed["args"]["printDto"]["tbWidth"]);
                // The HTML receipt shows the sheet number trimmed; the bluetooth receipt is
                // matched against the untrimmed number.
                Assert.Contains("No：" + sheetNo.Trim() + "</td>", content);
                Assert.Contains("分店：七七一店</td>", content);
                Assert.Contains("经手人：七七收银员</td>", content);
                Assert.Contains("收支方式：应收款</td>", content);
                Assert.Contains("付款方式：人民币</td>", content);
                Assert.Contains("[P1F1]应收款</td><td  align=\"center\" >30.5", content);
                Assert.Contains("[P1F2]应收款</td><td  align=\"center\" >20.25", content);
                // The total is 30.5 + 20.25 = 50.75.
                Assert.Contains("合计:</td><td align=\"right\">50.75", content);

                string bluetooth = (string)Call("CreateBluetoothPrintContent", new JObject { ["master"] = held, ["details"] = lines })["result"];
                Assert.Contains("No:" + sheetNo, bluetooth);
                Assert.Contains("经手人:七七收银员\n", bluetooth);
                Assert.Contains("[P1F1]应收款", bluetooth);
                // The bluetooth receipt prints amounts with two decimals, so 30.5 appears as
                // 30.50.
                Assert.Contains("30.50", bluetooth);
                // The total is right-aligned in 21 characters after "合计:".
                Assert.Contains("合计:" + "50.75".PadLeft(21), bluetooth);
                // With the setting not yet on, no company line appears.
                Assert.DoesNotContain("公司名称:", bluetooth);
                Call("SetPrintNumber", new JObject { ["sheetNo"] = sheetNo });
                // One SetPrintNumber call leaves print_num at 1 on the stored master.
                Assert.Equal(1, System.Convert.ToInt32(TestDb.Scalar("SELECT print_num FROM t_fm_cash_master WHERE sheet_no = @n", "@n", sheetNo)));

                // A payable sheet prints as such; with pos_print_cor_name on, the bluetooth receipt names the company.
                Assert.True((bool)Setting("1")["result"]);
                // The company named on the bluetooth receipt is read from t_sys_customer.
                TestDb.Exec("INSERT INTO t_sys_customer (name) VALUES (N'P1打印公司')");
                // Only the in-memory master flips to -1 (payable); the stored sheet keeps 1.
                held["inout_flag"] = -1;
                printed = Call("CreatePosPrintContent", new JObject { ["printDto"] = new JObject { ["fontSize"] = "12px" }, ["master"] = held, ["details"] = lines });
                content = WebUtility.HtmlDecode((string)printed["args"]["printDto"]["content"]);
                Assert.Contains("收支方式：应付款</td>", content);
                Assert.Contains("[P1F1]应付款</td>", content);
                bluetooth = (string)Call("CreateBluetoothPrintContent", new JObject { ["master"] = held, ["details"] = lines })["result"];
                // The company line comes directly before the direction line.
                Assert.Contains("公司名称:P1打印公司\n收支方式:应付款\n", bluetooth);
            }
            finally
            {
                // The detail lines are deleted before the master.
                if (sheetNo != null) TestDb.Exec("DELETE FROM t_fm_cash_detail WHERE sheet_no = @n; DELETE FROM t_fm_cash_master WHERE sheet_no = @n", "@n", sheetNo);
                TestDb.Exec("DELETE FROM t_bd_base_code WHERE type_no = 'IN' AND code_id LIKE 'P1%'; DELETE FROM t_sys_customer WHERE name = N'P1打印公司'");
                // The setting is switched back through the service, which drops the cached value,
                // and then its row is removed so later tests see no setting at all.
                Setting("0");
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'pos_print_cor_name'");
            }
        }
    }
}
