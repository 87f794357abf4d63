// The receipt prints of the supplier-settlement sheets (Fim) through the program's handler: each sheet is saved on
// the store, supplier and item of FimSheetRows, read back as the screen reads it (GetMaster, GetDetailDTOBySheetNo)
// and handed to CreatePosPrintContent and CreateBluetoothPrintContent, whose text holds the sheet's number, its line
// count and its amount; SetPrintNumber, which the screen calls once printed, counts the print on the sheet.
using System.Collections.Generic;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Fim
{
    /// <summary>
    /// Each sheet goes through a full round trip on the running site: save, read back, both prints,
    /// and for most of them the print counter.
    /// </summary>
    [Collection("web")]
    public class FimPrintTests : IClassFixture<FimSheetRows>
    {
        private const string Branch = "9U01";
        private readonly WebHostFixture _web;

        public FimPrintTests(WebHostFixture web, FimSheetRows rows) { _web = web; }

        /// <summary>
        /// One payment line of 20 against a voucher; its amount is why the recpay sheets expect
        /// "20.00" on the receipt.
        /// </summary>
        private const string Pay = "{\"voucher_no\":\"PIP10001\",\"sheet_amt\":20,\"sheet_amt_native\":20,\"other_amt\":0,\"discount\":1,\"chr_selected\":\"1\"}";
        private const string Supplier = "{\"sup_no\":\"9US1\",\"pay_way\":\"RMB\"}";
        private const string LyHead = "{\"sup_no\":\"9US1\",\"start_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\"}";
        /// <summary>
        /// A joint-operation line with sale_amount 10, matching the "10.00" expected for DX and LY.
        /// </summary>
        private const string LyLine = "{\"branch_no\":\"9U01\",\"item_no\":\"9UI001\",\"sale_qty\":2,\"sale_amount\":10,\"sup_ly_rate\":0.1,\"sup_ly_amount\":1,\"tax\":0.13,\"ac_amount\":9}";
        /// <summary>
        /// One charge of 15, matching the "15.00" expected for FG and HB.
        /// </summary>
        private const string Charge = "{\"charge_no\":\"01\",\"sub_amt\":15,\"remark\":\"r\"}";

        /// <summary>The service, its head fields, one line, the amount the sheet totals to, whether the service counts its prints (SetPrintNumber; CP does not), and its head and line tables.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // CP is the one row with counted false, so its test skips SetPrintNumber and the
            // print_num check.
            yield return new object[] { "CPAppService", Supplier, Pay, "20.00", false, "t_fm_recpay_gx_master", "t_fm_recpay_detail" };
            yield return new object[] { "RPAppService", Supplier, Pay, "20.00", true, "t_fm_recpay_master", "t_fm_recpay_detail" };
            yield return new object[] { "ZPAppService", Supplier, Pay, "20.00", true, "t_fm_recpay_master", "t_fm_recpay_detail" };
            // RV names its counterpart through VipId instead of sup_no, but saves into the same
            // tables as RP and ZP.
            yield return new object[] { "RVAppService", "{\"VipId\":\"9US1\",\"pay_way\":\"RMB\"}", Pay, "20.00", true, "t_fm_recpay_master", "t_fm_recpay_detail" };
            yield return new object[] { "DXAppService", LyHead, LyLine, "10.00", true, "t_fm_recpay_ly_master", "t_fm_recpay_ly_detail" };
            yield return new object[] { "LYAppService", LyHead, LyLine, "10.00", true, "t_fm_recpay_ly_master", "t_fm_recpay_ly_detail" };
            yield return new object[] { "FGAppSerivce", "{\"sup_no\":\"9US1\",\"inout_flag\":1}", Charge, "15.00", true, "t_fm_charge_master", "t_fm_charge_detail" };
            yield return new object[] { "HBAppService", "{\"sup_no\":\"9US1\",\"inout_flag\":1}", Charge, "15.00", true, "t_fm_charge_master", "t_fm_charge_detail" };
            // GF saves a rebate scheme head with one rebate line into the rebate tables.
            yield return new object[] { "GFAppService", "{\"scheme_name\":\"返佣\",\"begin_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\",\"inout_flag\":1,\"pay_way\":\"RMB\"}",
                "{\"type_no\":\"1\",\"item_no\":\"9UI001\",\"rebate_rate\":5}", "", true, "t_fm_rebate_master", "t_fm_rebate_detail" };
        }

        [Theory]
        [MemberData(nameof(Sheets))]
        public void Receipt_prints_the_saved_sheet_number_lines_and_amount(string service, string head, string line, string amount, bool counted, string headTable, string lineTable)
        {
            // Left null until the save answers, so the finally block deletes only when a sheet was
            // created.
            string sheetNo = null;
            try
            {
                // Save sends sheet_no as null, so the number read here is the one the service
                // assigned.
                sheetNo = (string)Save(service, head, line)["sheet_no"];
                // The sheet is read back the way the screen reads it, so the prints get the stored
                // master and lines rather than the JSON that was sent.
                JObject stored = (JObject)Call(service, "GetMaster", new JObject { ["sheetNo"] = sheetNo })["result"];
                JArray lines = (JArray)Call(service, "GetDetailDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"];
                Printed(service, sheetNo, stored, lines, amount);
                if (counted)
                {
                    // One SetPrintNumber call is expected to leave print_num at 1 on the head row.
                    Call(service, "SetPrintNumber", new JObject { ["sheetNo"] = sheetNo });
                    Assert.Equal(1, System.Convert.ToInt32(TestDb.Scalar("SELECT print_num FROM " + headTable + " WHERE sheet_no = @n", "@n", sheetNo)));
                }
            }
            finally
            {
                // The line rows are deleted before the head row, and both statements share the
                // single @n parameter.
                if (sheetNo != null) TestDb.Exec("DELETE FROM " + lineTable + " WHERE sheet_no = @n; DELETE FROM " + headTable + " WHERE sheet_no = @n", "@n", sheetNo);
            }
        }

        [Fact]
        public void Rebate_plan_receipt_prints_the_plan_the_screen_holds()
        {
            // A plan is kept under its plan number (rebate_no): the screen prints the plan it saved with the lines of GetDetailBySheetNo.
            string plan = null;
            try
            {
                // A rebate plan is saved through the same Save helper but is identified by
                // rebate_no, and the saved object itself is used as the printed master.
                JObject saved = Save("RebatePlanAppService", "{\"rebate_name\":\"门店返利\",\"rebate_type\":\"1\",\"begin_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\",\"branch_flag\":\"9U01\"}",
                    "{\"obj_type\":\"1\",\"obj_no\":\"9U01\",\"bigReg_rate\":0.1,\"reg_rate\":0.05,\"branch_rate\":0.02,\"chr_selected\":\"1\"}");
                plan = (string)saved["rebate_no"];
                JArray lines = (JArray)Call("RebatePlanAppService", "GetDetailBySheetNo", new JObject { ["sheetNo"] = plan })["result"];
                Printed("RebatePlanAppService", plan, saved, lines, "");
                // This service takes the plan under rebateNo, not sheetNo.
                Call("RebatePlanAppService", "SetPrintNumber", new JObject { ["rebateNo"] = plan });
                Assert.Equal(1, System.Convert.ToInt32(TestDb.Scalar("SELECT print_num FROM t_rm_rebate_master WHERE rebate_no = @r", "@r", plan)));
            }
            finally
            {
                // Besides its detail and head, a plan also has rows in t_rm_rebate_branch, which
                // are cleared here as well.
                if (plan != null)
                    TestDb.Exec(@"DELETE FROM t_rm_rebate_detail WHERE rebate_no = @r; DELETE FROM t_rm_rebate_branch WHERE rebate_no = @r;
                                  DELETE FROM t_rm_rebate_master WHERE rebate_no = @r", "@r", plan);
            }
        }

        private JObject Save(string service, string head, string line)
        {
            JObject master = JObject.Parse(head);
            // A null sheet_no lets the service number the sheet. The memo set here is the text
            // Printed looks for in both prints.
            master["sheet_no"] = null; master["branch_no"] = Branch; master["oper_date"] = "2024-05-06 10:00:00"; master["memo"] = "P1小票";
            JObject detail = JObject.Parse(line);
            detail["flow_id"] = 0;
            // All lines go in detDTOs, with the added, deleted and updated lists left null.
            JObject saved = Call(service, "SaveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(detail), ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch, ["branchName"] = "结算分店", ["err"] = ""
            });
            // A save that does not answer an object fails the test with the whole answer as its
            // message.
            Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
            return (JObject)saved["result"];
        }

        /// <summary>Both prints of the sheet: the receipt's rows and the bluetooth text hold its number, one line, its amount and memo.</summary>
        private void Printed(string service, string sheetNo, JObject master, JArray lines, string amount)
        {
            // Exactly one line must have been stored, matching the line count of 1 checked on the
            // receipt.
            Assert.Single(lines);
            JObject printed = Call(service, "CreatePosPrintContent", new JObject
            {
                ["printDto"] = new JObject { ["title"] = "P1", ["tbWidth"] = "248px", ["fontSize"] = "12px" }, ["master"] = master, ["details"] = lines
            });
            // The receipt text comes back HTML-encoded inside args.printDto, so it is decoded
            // before the cells are matched.
            string content = WebUtility.HtmlDecode((string)printed["args"]["printDto"]["content"]);
            // Each check pairs a label cell with the right-aligned value cell after it; for
            // example, the sheet number must follow "No:".
            Assert.Contains("No:</td><td align=\"right\">" + sheetNo + "</td>", content);
            Assert.Contains("行数:</td><td align=\"right\">1</td>", content);
            Assert.Contains("金额:</td><td align=\"right\">" + amount + "</td>", content);
            Assert.Contains("备注:</td><td align=\"right\">P1小票</td>", content);

            // The bluetooth text is checked only for containing each piece, not for where the
            // pieces sit.
            string bluetooth = (string)Call(service, "CreateBluetoothPrintContent", new JObject { ["master"] = master, ["details"] = lines })["result"];
            Assert.Contains("No:", bluetooth);
            Assert.Contains(sheetNo, bluetooth);
            Assert.Contains(amount, bluetooth);
            Assert.Contains("P1小票", bluetooth);
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // Posts to api/Fim/{service}/{method} as operator 1001 on the test store.
            HttpStatusCode status = _web.Post("api/Fim/" + service + "/" + method, args.ToString(), out answer, "1001", Branch);
            // A status other than OK fails the test and shows which service method answered what.
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
