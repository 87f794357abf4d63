// The receipt prints of the member sheets through the program's handler, on the store VR01, member VC001 and items
// of VipSeed: the member fee sheet (VF), the project recharge (CF) and the plus-price plan (PL) are saved, read back
// as the screen reads them (GetMaster, GetDetailDTOBySheetNo) and handed to CreatePosPrintContent and
// CreateBluetoothPrintContent, whose text holds the sheet's number, its line count and its amount.
using System.Collections.Generic;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    [Collection("web")]
    public class VipPrintTests : IClassFixture<VipSeed>
    {
        /// <summary>
        /// The web host that every call in this class is posted through.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// The seed is taken only so that xUnit builds it before the tests run; nothing here reads
        /// it afterwards.
        /// </summary>
        public VipPrintTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>The service, its head fields, its lines, the amount the sheet totals to, and its head and line tables.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // The two fee lines total 20 + 5.5 = 25.5, which the receipt is expected to print with
            // two decimals as 25.50.
            yield return new object[] { "VFAppSerivce", "{\"card_id\":\"VC001\",\"pay_way\":\"RMB\"}",
                "[{\"charge_no\":\"01\",\"charge_name\":\"会员费\",\"fee_amount\":20},{\"charge_no\":\"02\",\"charge_name\":\"工本费\",\"fee_amount\":5.5}]", "25.50", "t_vf_sheet_master", "t_vf_sheet_detail" };
            // Here the head's sheet_amt of 40 and the single line of 1 × 40 agree, and 40.00 is
            // the expected printed amount.
            yield return new object[] { "CFAppService", "{\"card_id\":\"VC001\",\"pay_way\":\"RMB\",\"sheet_amt\":40,\"sale_id\":\"VS01\"}",
                "[{\"item_no\":\"VI002\",\"num1\":1,\"num2\":1,\"sale_price\":40,\"old_qty\":0,\"old_amt\":0}]", "40.00", "t_rm_tend_vip_conver_master", "t_rm_tend_vip_conver_detail" };
            // The plan has no amount, so the expected amount is the empty string.
            yield return new object[] { "PLAppService", "{\"plan_name\":\"加价购\",\"start_date\":\"2030-01-01\",\"end_date\":\"2030-02-01\"}",
                "[{\"item_no\":\"VI001\",\"plus_price\":5,\"sale_price\":100},{\"item_no\":\"VI002\",\"plus_price\":3,\"sale_price\":50}]", "", "t_rm_vip_plusmaster", "t_rm_vip_plusdetail" };
        }

        [Theory]
        [MemberData(nameof(Sheets))]
        public void Receipt_prints_the_saved_sheet_number_lines_and_amount(string service, string head, string lines, string amount, string headTable, string lineTable)
        {
            // Stays null until SaveSheet answers a sheet number, so the cleanup in finally deletes
            // only a sheet that was really saved and never runs a delete with a null parameter.
            string sheetNo = null;
            try
            {
                // The head fields of the data row are parsed into a fresh object on each run, so
                // the fields set next don't leak into the other rows of the theory.
                JObject master = JObject.Parse(head);
                // A blank sheet_no makes the server assign the number; the number it answers is
                // then used for the read-back, the print checks and the cleanup.
                master["sheet_no"] = ""; master["branch_no"] = "VR01"; master["memo"] = "P1小票";
                // The whole line list goes in detDTOs, while the added, deleted and updated lists
                // are null, as for a sheet being saved for the first time.
                JObject saved = Call(service, "SaveSheet", Oper(new JObject
                {
                    ["mstDTO"] = master, ["detDTOs"] = JArray.Parse(lines), ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null
                }));
                // The result must be an object holding sheet_no; the full answer is the failure
                // message, so a server error text shows up in the test output.
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                sheetNo = (string)saved["result"]["sheet_no"];

                // The head and lines are read back through the same calls the screen uses, so the
                // print works from what was stored and not from the request the test built.
                JObject stored = (JObject)Call(service, "GetMaster", new JObject { ["sheetNo"] = sheetNo })["result"];
                JArray read = (JArray)Call(service, "GetDetailDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"];
                // The expected line count comes from the input lines: the two fee lines give 2,
                // the one recharge line gives 1 and the two plan lines give 2.
                int count = JArray.Parse(lines).Count;
                Assert.Equal(count, read.Count);

                // The POS receipt is answered in args.printDto.content, not in result, and it is
                // built from the title, table width and font size sent here.
                JObject printed = Call(service, "CreatePosPrintContent", new JObject
                {
                    ["printDto"] = new JObject { ["title"] = "P1", ["tbWidth"] = "248px", ["fontSize"] = "12px" }, ["master"] = stored, ["details"] = read
                });
                // The content is HTML-decoded before matching, because the checks below look for
                // literal table markup followed by the value.
                string content = WebUtility.HtmlDecode((string)printed["args"]["printDto"]["content"]);
                // Each figure sits in a right-aligned cell right after its label cell, so the
                // label, the cell markup and the value must appear together.
                Assert.Contains("No:</td><td align=\"right\">" + sheetNo + "</td>", content);
                Assert.Contains("行数:</td><td align=\"right\">" + count + "</td>", content);
                // For the plus-price plan the amount is the empty string, so the receipt's amount
                // cell must be empty.
                Assert.Contains("金额:</td><td align=\"right\">" + amount + "</td>", content);

                // The Bluetooth text comes back in result and only needs to hold the number and
                // amount somewhere; with the plan's empty amount that second check holds for any
                // text.
                string bluetooth = (string)Call(service, "CreateBluetoothPrintContent", new JObject { ["master"] = stored, ["details"] = read })["result"];
                Assert.Contains(sheetNo, bluetooth);
                Assert.Contains(amount, bluetooth);
            }
            finally
            {
                // Lines are deleted before the head, both matched by the same @n parameter, with
                // the table names taken from the data row.
                if (sheetNo != null) TestDb.Exec("DELETE FROM " + lineTable + " WHERE sheet_no = @n; DELETE FROM " + headTable + " WHERE sheet_no = @n", "@n", sheetNo);
            }
        }

        /// <summary>
        /// Adds the operator and branch fields to the save arguments in place and returns the same
        /// object; the branch is VR01, the same store the sheet is saved for.
        /// </summary>
        private static JObject Oper(JObject args)
        {
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = "VR01"; args["branchName"] = "会员一店"; args["err"] = "";
            return args;
        }

        /// <summary>
        /// Posts the JSON to api/Vip/{service}/{method} as operator 1001 at branch VR01; any status
        /// other than 200 fails with the response body, and the body is then parsed as a JSON
        /// object.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args.ToString(), out answer, "1001", "VR01");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
