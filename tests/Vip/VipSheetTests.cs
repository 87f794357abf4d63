// The member sheets through the program's handler, on the stores, items and member type of VipSeed: the member
// fee sheet is totalled, approved and found by card; the birthday discount and the member special price are saved
// for a store, listed, approved and stopped (an unknown member type and a repeated item refused, an import lists
// the codes it does not know in a file); the plus-price plan puts its items on sale when approved and takes them
// off when stopped; the cumulative gift sheet drops its empty lines on approval; count-card packages are made for
// each chosen store, approved, stopped and resumed; members are moved to another card type in a batch.
using System;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// xUnit runs every class in the same named collection one at a time, so these tests never
    /// overlap with others that share the web host and database. The WebHostFixture comes from that
    /// collection, and VipSeed is built once for the whole class before its first test.
    /// </summary>
    [Collection("web")]
    public class VipSheetTests : IClassFixture<VipSeed>
    {
        /// <summary>
        /// This is the one piece of state the tests share: every Call posts through it, and all the
        /// data the tests check then sits in the database it serves.
        /// </summary>
        private readonly WebHostFixture _web;

        public VipSheetTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>
        /// Posts args as JSON to api/Vip/{service}/{method}; for Call("VBAppService", "Insert", …)
        /// the path is api/Vip/VBAppService/Insert. The tests then read the parsed reply under
        /// result and under out.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // The last two arguments carry the same operator 1001 and store VR01 that Oper writes
            // into the bodies.
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args.ToString(), out answer, "1001", "VR01");
            // Only the HTTP status is checked here. Refusals such as an unknown member type still
            // come back as 200 with the message inside out, so callers assert on that themselves.
            // A failed status puts the service, the method and the whole reply in the test
            // message.
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Writes operator 1001 and store VR01 into the given object and returns that same object,
        /// so callers pass fresh objects or clones. The empty error slot is named per service:
        /// VBAppService and VSAppService read out.error (errorName "error"), and the others read
        /// out.err (the default).
        /// </summary>
        private static JObject Oper(JObject args, string errorName = "err")
        {
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = "VR01"; args["branchName"] = "会员一店"; args[errorName] = "";
            return args;
        }

        /// <summary>
        /// Builds the save shape of a sheet: the master in mstDTO, every line in detDTOs, and null
        /// for the added, deleted and updated lists. A save is therefore sent as whole lines only.
        /// </summary>
        private static JObject NewSheet(JObject master, JArray lines)
        {
            return Oper(new JObject { ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null });
        }

        /// <summary>
        /// Reads one value and trims it, so padded text columns compare equal to "1001" or "VC001".
        /// Convert.ToString turns null or DBNull into an empty string, so a missing row fails on
        /// the comparison instead of throwing.
        /// </summary>
        private static string Text(string sql, params object[] nameValues)
        {
            return Convert.ToString(TestDb.Scalar(sql, nameValues)).Trim();
        }

        [Fact]
        public void A_member_fee_sheet_is_totalled_approved_and_found_by_card()
        {
            // Stays null until the save answers, so cleanup runs only for a sheet that was made.
            string sheetNo = null;
            try
            {
                // The sheet_no is left empty here; the number used afterwards is the one the save
                // returns in its result.
                var master = new JObject { ["sheet_no"] = "", ["card_id"] = "VC001", ["branch_no"] = "VR01", ["pay_way"] = "RMB" };
                var lines = new JArray(new JObject { ["charge_no"] = "01", ["charge_name"] = "会员费", ["fee_amount"] = 20 },
                                       new JObject { ["charge_no"] = "02", ["charge_name"] = "工本费", ["fee_amount"] = 5 });
                JObject saved = Call("VFAppSerivce", "SaveSheet", NewSheet(master, lines));
                sheetNo = (string)saved["result"]["sheet_no"];
                // The total is the sum of the lines' fee_amount: 20 + 5 = 25.
                Assert.Equal(25m, (decimal)saved["result"]["sheet_amt"]);

                // The approval is sent the same master and lines as the save, now carrying the
                // returned number.
                master["sheet_no"] = sheetNo;
                JObject approved = Call("VFAppSerivce", "ApproveSheet", Oper(new JObject { ["mstDTO"] = master, ["detDTOs"] = lines }));
                Assert.True((bool)approved["result"]["isApproved"], approved.ToString());

                // Lists the first 20 sheets of card VC001; Single fails if the new sheet is
                // missing or appears twice.
                JObject orders = Call("VFAppSerivce", "GetOrders", new JObject { ["dic"] = new JObject { ["card_no"] = "VC001" }, ["wheres"] = null, ["pageIndex"] = 1, ["pageSize"] = 20, ["orderBy"] = null, ["asc"] = false });
                JToken order = orders["result"].Single(o => (string)o["sheet_no"] == sheetNo);
                Assert.True((bool)order["approved"]);
                // vip_name was not part of the saved sheet, so the listing brings it in from the
                // member of card VC001.
                Assert.Equal("张一", (string)order["vip_name"]);
                // Querying another card must leave the sheet out, which shows that the card filter
                // is applied rather than ignored.
                JObject none = Call("VFAppSerivce", "GetOrders", new JObject { ["dic"] = new JObject { ["card_no"] = "VC002" }, ["wheres"] = null, ["pageIndex"] = 1, ["pageSize"] = 20, ["orderBy"] = null, ["asc"] = false });
                Assert.DoesNotContain(none["result"], o => (string)o["sheet_no"] == sheetNo);
            }
            finally
            {
                // Details go before the master that shares the sheet_no.
                if (sheetNo != null) TestDb.Exec("DELETE FROM t_vf_sheet_detail WHERE sheet_no = @s; DELETE FROM t_vf_sheet_master WHERE sheet_no = @s", "@s", sheetNo);
            }
        }

        [Fact]
        public void A_birthday_discount_is_saved_for_a_store_listed_approved_and_stopped()
        {
            string planNo = null;
            try
            {
                // A plan running from today for one year, for member type VQ at store VR01 only,
                // with one detail line for item V1. Dates are sent as yyyy-MM-dd strings.
                var data = new JObject
                {
                    ["PlanName"] = "生日折扣", ["BeginDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["EndDate"] = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"),
                    ["VipType"] = "VQ", ["DayType"] = "1", ["DiscountValue"] = 0.9, ["MaxNum"] = 2, ["PlanType"] = 1,
                    ["BranchNoList"] = new JArray(new JObject { ["BranchNo"] = "VR01" }),
                    ["details"] = new JArray(new JObject { ["PlanType"] = 1, ["item_no"] = "V1" })
                };
                // This service reports problems in out.error, hence the "error" slot name.
                JObject saved = Call("VBAppService", "Insert", Oper(new JObject { ["data"] = data }, "error"));
                planNo = (string)saved["result"]["PlanNo"];
                // The result carries the number the service assigned, prefixed VB.
                Assert.StartsWith("VB", planNo);
                // VipType comes back as the type's name followed by its code in brackets, not as
                // the bare VQ that was sent.
                Assert.Equal("金卡[VQ]", (string)saved["result"]["VipType"]);

                // The plan's stores are exactly the one entry of BranchNoList.
                Assert.Equal(new[] { "VR01" }, Call("VBAppService", "QueryBranchList", new JObject { ["planNo"] = planNo })["result"].Select(b => (string)b));
                // Details are read per store and per page; the single line is the V1 item saved
                // above.
                JObject details = Call("VBAppService", "GetDetails", new JObject { ["planNo"] = planNo, ["branchNo"] = "VR01", ["pageIndex"] = 1, ["pageSize"] = 20 });
                Assert.Equal("V1", (string)details["result"].Single()["item_no"]);

                // Approval and stop are both keyed by a list of plan numbers. Each call gets its
                // own clone because Oper writes the operator fields into the object it receives.
                var keys = new JObject { ["planNoList"] = new JArray(planNo) };
                Assert.True((bool)Call("VBAppService", "ApproveSheet", Oper((JObject)keys.DeepClone(), "error"))["result"]);
                // Approval records the operator from operId as confirm_man; the stop below records
                // it as stop_man.
                Assert.Equal("1001", Text("SELECT confirm_man FROM t_vip_birthday_plan_master WHERE plan_no = @p", "@p", planNo));
                Assert.True((bool)Call("VBAppService", "StopSheet", Oper((JObject)keys.DeepClone(), "error"))["result"]);
                Assert.Equal("1001", Text("SELECT stop_man FROM t_vip_birthday_plan_master WHERE plan_no = @p", "@p", planNo));
            }
            finally
            {
                // Detail and branch rows go before the master.
                if (planNo != null)
                    TestDb.Exec(@"DELETE FROM t_vip_birthday_plan_detail WHERE plan_no = @p; DELETE FROM t_vip_birthday_plan_branch WHERE plan_no = @p;
                                  DELETE FROM t_vip_birthday_plan_master WHERE plan_no = @p", "@p", planNo);
            }
        }

        [Fact]
        public void A_member_special_price_keeps_its_prices_and_refuses_unknown_types_and_repeated_items()
        {
            string sheetNo = null;
            try
            {
                // Builds an Insert body for a given member type and set of lines, each at store
                // VR01, for the month starting today.
                Func<string, JArray, JObject> sheet = (type, lines) => Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["SheetMemo"] = "会员特价", ["BeginDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["EndDate"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                        ["VipType"] = type, ["BranchNoList"] = new JArray(new JObject { ["BranchNo"] = "VR01" }), ["details"] = lines
                    }
                }, "error");
                // VX is not a member type, so the insert is refused with its message in out.error
                // while the call itself still succeeds.
                JObject unknown = Call("VSAppService", "Insert", sheet("VX", new JArray(new JObject { ["item_no"] = "VI001", ["SalePrice"] = 88 })));
                Assert.Equal("会员等级【VX】不存在！", (string)unknown["out"]["error"]);
                // The same item twice is refused even though the two lines carry different prices
                // (88 and 80).
                JObject repeated = Call("VSAppService", "Insert", sheet("VQ", new JArray(new JObject { ["item_no"] = "VI001", ["SalePrice"] = 88 }, new JObject { ["item_no"] = "VI001", ["SalePrice"] = 80 })));
                Assert.Equal("不能录入重复的商品，请检查", (string)repeated["out"]["error"]);

                // The valid sheet has one line for VI001 at 88 with VipQty 5; its number starts
                // with VS.
                JObject saved = Call("VSAppService", "Insert", sheet("VQ", new JArray(new JObject { ["item_no"] = "VI001", ["SalePrice"] = 88, ["VipQty"] = 5 })));
                sheetNo = (string)saved["result"]["SheetNo"];
                Assert.StartsWith("VS", sheetNo);
                JToken line = Call("VSAppService", "GetDetails", new JObject { ["planNo"] = sheetNo, ["branchNo"] = "VR01", ["pageIndex"] = 1, ["pageSize"] = 20 })["result"].Single();
                Assert.Equal(88m, (decimal)line["SalePrice"]);
                Assert.Equal(5m, (decimal)line["VipQty"]);
                // Ori_Sale_Price was not sent; the details fill it from item VI001's own price,
                // 100, beside the special price 88.
                Assert.Equal(100m, (decimal)line["Ori_Sale_Price"]);

                // Same keyed approve-and-stop flow as the birthday plan, checked here against the
                // special-price master.
                var keys = new JObject { ["planNoList"] = new JArray(sheetNo) };
                Assert.True((bool)Call("VSAppService", "ApproveSheet", Oper((JObject)keys.DeepClone(), "error"))["result"]);
                Assert.Equal("1001", Text("SELECT confirm_man FROM t_rm_vip_speprice_master WHERE sheet_no = @s", "@s", sheetNo));
                Assert.True((bool)Call("VSAppService", "StopSheet", Oper((JObject)keys.DeepClone(), "error"))["result"]);
                Assert.Equal("1001", Text("SELECT stop_man FROM t_rm_vip_speprice_master WHERE sheet_no = @s", "@s", sheetNo));
            }
            finally
            {
                if (sheetNo != null)
                    TestDb.Exec(@"DELETE FROM t_rm_vip_speprice_detail WHERE sheet_no = @s; DELETE FROM t_rm_vip_speprice_branch WHERE sheet_no = @s;
                                  DELETE FROM t_rm_vip_speprice_master WHERE sheet_no = @s", "@s", sheetNo);
            }
        }

        [Fact]
        public void A_special_price_import_lists_the_codes_it_does_not_know()
        {
            // Each run gets a folder of its own: the GUID in "N" form is 32 hex digits. The folder
            // also serves as serverMapPath, so the error file is written inside it.
            string dir = Path.Combine(Path.GetTempPath(), "vip-import-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // Deleting before inserting leaves exactly one row for 9700001, even if an earlier
                // run left one. 9700009 is never inserted, so it is the code the import should not
                // know.
                TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no = '9700001'; INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, sale_price, price) VALUES ('9700001', N'数字码商品', 'V101', 'VB1', 10, 7)");
                string file = Path.Combine(dir, "vs.txt");
                // Tab-separated with a header row, matching hasColumnHeader: true. There are two
                // data lines, one with a known code and one with an unknown code.
                File.WriteAllText(file, "item_no\tprice\n9700001\t8\n9700009\t1\n");
                // columnMaps ties the file's header names to fields: item_no stays item_no, and
                // price becomes SalePrice.
                JObject imported = Call("VSAppService", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true, ["stockNo"] = "VR01", ["dicQueryParams"] = new JObject(),
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" }, new JObject { ["source"] = "price", ["dest"] = "SalePrice" }),
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "VR01", ["serverMapPath"] = dir
                });
                // Only the unknown code is listed, because 9700001 is found in the item table.
                Assert.Equal(new[] { "9700009" }, imported["out"]["lstInvalidItemNo"].Select(c => (string)c));
                string errorFile = (string)imported["out"]["txtFilePath"];
                // The returned path is relative, starting with ExportFiles/InvalidItemNo_.
                Assert.StartsWith("ExportFiles/InvalidItemNo_", errorFile);
                // Directory.GetFiles looks only at the top level of dir, so a file with that name
                // must lie directly in the folder given as serverMapPath, not in a subfolder.
                Assert.Contains(Directory.GetFiles(dir), f => f.EndsWith(Path.GetFileName(errorFile), StringComparison.Ordinal));
            }
            finally
            {
                // Runs whether or not the import worked; the recursive delete below also removes
                // the error file.
                TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no = '9700001'");
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_plus_price_plan_puts_its_items_on_when_approved_and_off_when_stopped()
        {
            string sheetNo = null;
            try
            {
                var master = new JObject { ["sheet_no"] = "", ["plan_name"] = "加价购", ["start_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"), ["branch_no"] = "VR01" };
                var lines = new JArray(new JObject { ["item_no"] = "VI001", ["plus_price"] = 5, ["sale_price"] = 100 });
                JObject saved = Call("PLAppService", "SaveSheet", NewSheet(master, lines));
                sheetNo = (string)saved["result"]["sheet_no"];
                Assert.StartsWith("PL", sheetNo);

                // Only the sheet number is needed in the master to approve; the lines are the ones
                // that were saved.
                JObject approved = Call("PLAppService", "ApproveSheet", Oper(new JObject { ["mstDTO"] = new JObject { ["sheet_no"] = sheetNo }, ["detDTOs"] = lines }));
                Assert.True((bool)approved["result"]["isApproved"], approved.ToString());
                // Approval writes the line into t_rm_vip_plus_iteminfo with its plus_price of 5.
                // Convert.ToDecimal accepts whatever numeric type the column returns.
                Assert.Equal(5m, Convert.ToDecimal(TestDb.Scalar("SELECT plus_price FROM t_rm_vip_plus_iteminfo WHERE sheet_no = @s AND item_no = 'VI001'", "@s", sheetNo)));

                // Stopping needs no lines. It sets stop_flag to "1" and removes every row of this
                // sheet from t_rm_vip_plus_iteminfo, leaving a count of 0.
                JObject stopped = Call("PLAppService", "StopSheet", Oper(new JObject { ["mstDTO"] = new JObject { ["sheet_no"] = sheetNo }, ["detDTOs"] = new JArray() }));
                Assert.Equal("1", (string)stopped["result"]["stop_flag"]);
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_plus_iteminfo WHERE sheet_no = @s", "@s", sheetNo)));
            }
            finally
            {
                // The iteminfo rows are deleted too, since a failed stop would leave them behind.
                if (sheetNo != null)
                    TestDb.Exec(@"DELETE FROM t_rm_vip_plus_iteminfo WHERE sheet_no = @s; DELETE FROM t_rm_vip_plusdetail WHERE sheet_no = @s;
                                  DELETE FROM t_rm_vip_plusmaster WHERE sheet_no = @s", "@s", sheetNo);
            }
        }

        [Fact]
        public void A_cumulative_gift_sheet_drops_its_empty_lines_on_approval()
        {
            // Two sheets are made; the finally clears whichever of them got a number.
            string sheetNo = null, empty = null;
            try
            {
                // Master for plan VZP1 with buy_qty 5 and gift_qty 1. The lines give VC001
                // real_qty 1 and VC002 real_qty 0.
                var master = new JObject { ["sheet_no"] = "", ["plan_no"] = "VZP1", ["branch_no"] = "VR01", ["buy_qty"] = 5, ["gift_qty"] = 1 };
                JObject saved = Call("ZSAppService", "SaveSheet", NewSheet(master, new JArray(
                    new JObject { ["card_id"] = "VC001", ["plan_no"] = "VZP1", ["real_qty"] = 1 }, new JObject { ["card_id"] = "VC002", ["plan_no"] = "VZP1", ["real_qty"] = 0 })));
                sheetNo = (string)saved["result"]["sheet_no"];
                Assert.StartsWith("ZS", sheetNo);

                // The lines as the sheet shows them again (with their line numbers) go to the approval.
                var lines = (JArray)Call("ZSAppService", "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true })["result"];
                // The zero-quantity line is still there after the save; it is dropped only on
                // approval.
                Assert.Equal(2, lines.Count);
                master["sheet_no"] = sheetNo;
                JObject approved = Call("ZSAppService", "ApproveSheet", Oper(new JObject { ["mstDTO"] = master, ["detDTOs"] = lines }));
                Assert.True((bool)approved["result"]["isApproved"], approved.ToString());
                // Approval sets approve_flag to "1" and leaves VC001's line, the one with real_qty
                // 1, as the detail read back.
                Assert.Equal("1", Text("SELECT approve_flag FROM t_rm_vipmmzs_master WHERE sheet_no = @s", "@s", sheetNo));
                Assert.Equal("VC001", Text("SELECT card_id FROM t_rm_vipmmzs_detail WHERE sheet_no = @s", "@s", sheetNo));

                // A second sheet whose only line has real_qty 0. Once that line is dropped nothing
                // remains, so approval must refuse.
                JObject second = Call("ZSAppService", "SaveSheet", NewSheet(new JObject { ["sheet_no"] = "", ["plan_no"] = "VZP1", ["branch_no"] = "VR01" },
                    new JArray(new JObject { ["card_id"] = "VC002", ["plan_no"] = "VZP1", ["real_qty"] = 0 })));
                empty = (string)second["result"]["sheet_no"];
                var emptyLines = Call("ZSAppService", "GetDetails", new JObject { ["sheetNo"] = empty, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true })["result"];
                JObject refused = Call("ZSAppService", "ApproveSheet", Oper(new JObject { ["mstDTO"] = new JObject { ["sheet_no"] = empty, ["plan_no"] = "VZP1", ["branch_no"] = "VR01" }, ["detDTOs"] = emptyLines }));
                // The refusal comes in out.err, the default slot name that Oper wrote.
                Assert.Equal("明细商品数量为0,请录入!", (string)refused["out"]["err"]);
                // A refused sheet keeps approve_flag "0".
                Assert.Equal("0", Text("SELECT approve_flag FROM t_rm_vipmmzs_master WHERE sheet_no = @s", "@s", empty));
            }
            finally
            {
                foreach (string s in new[] { sheetNo, empty }.Where(s => s != null))
                    TestDb.Exec("DELETE FROM t_rm_vipmmzs_detail WHERE sheet_no = @s; DELETE FROM t_rm_vipmmzs_master WHERE sheet_no = @s", "@s", s);
            }
        }

        [Fact]
        public void A_count_card_package_is_made_for_each_store_approved_stopped_and_resumed()
        {
            try
            {
                // A count-card plan VJ01 at VR01: 200 for 10 uses, valid for 90 days, usable at
                // VR01. Deleting first clears rows left by an earlier run.
                TestDb.Exec(@"DELETE FROM t_rm_vip_stored_usebranch WHERE server_no = 'VJ01'; DELETE FROM t_rm_vip_storedinfo WHERE server_no = 'VJ01';
                              INSERT INTO t_rm_vip_storedinfo (server_no, branch_no, consum_amt, consum_count, server_name, stop_flag, stored_flag, valid_days) VALUES ('VJ01', 'VR01', 200, 10, N'游泳十次', '0', '1', 90);
                              INSERT INTO t_rm_vip_stored_usebranch (server_no, branch_no) VALUES ('VJ01', 'VR01');");
                // The plan lookup answers 1 in result and puts the line it builds in
                // out.packageDTO.
                JObject plan = Call("JiCiPackageAppService", "GetJiCiPlan", new JObject { ["server_no"] = "VJ01", ["queryParams"] = new JObject { ["branch_no"] = "VR01" }, ["msg"] = "" });
                Assert.Equal(1, (int)plan["result"]);
                JToken line = plan["out"]["packageDTO"];
                // consum_num takes the plan's consum_count, 10.
                Assert.Equal(10, (int)line["consum_num"]);
                // The default valid date is today plus valid_days, 90 days ahead; .Date drops any
                // time of day before comparing.
                Assert.Equal(DateTime.Today.AddDays(90), ((DateTime)line["default_valid_date"]).Date);

                // branch_no lists two stores separated by a semicolon; the save makes one package
                // per store under the same package_id VP1.
                var master = new JObject { ["package_id"] = "VP1", ["package_name"] = "游泳套餐", ["branch_no"] = "VR01;VR02", ["consum_amt"] = 200, ["sale_amt"] = 180, ["pack_way"] = "1" };
                // The line reuses the valid date the plan lookup produced, and sells the 200
                // service for 180.
                var lines = new JArray(new JObject { ["server_no"] = "VJ01", ["server_qty"] = 1, ["consum_amt"] = 180, ["original_consum_amt"] = 200, ["default_valid_date"] = line["default_valid_date"] });
                JObject saved = Call("JiCiPackageAppService", "SaveSheet", NewSheet(master, lines));
                // An empty err means the save reported no problem.
                Assert.Equal("", (string)saved["out"]["err"]);
                // Ordering by branch_no puts VR01 first, so Rows[0] is VR01's package. branch_no
                // is trimmed like the values Text reads.
                var packages = TestDb.Table("SELECT package_no, branch_no FROM t_rm_vip_packageinfo WHERE package_id = 'VP1' ORDER BY branch_no");
                Assert.Equal(new[] { "VR01", "VR02" }, packages.Rows.Cast<System.Data.DataRow>().Select(r => ((string)r["branch_no"]).Trim()));
                string packageNo = (string)packages.Rows[0]["package_no"];
                // Each of the two packages gets its own copy of the VJ01 line, giving 2 detail
                // rows in all.
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_packageinfo_detail WHERE server_no = 'VJ01' AND package_no IN (SELECT package_no FROM t_rm_vip_packageinfo WHERE package_id = 'VP1')")));

                // The master is reused to approve only VR01's package: both sheet_no and
                // package_no carry its number, and branch_no is narrowed to VR01.
                master["sheet_no"] = packageNo; master["package_no"] = packageNo; master["branch_no"] = "VR01"; master["stop_flag"] = "0";
                JObject approved = Call("JiCiPackageAppService", "ApproveSheet", Oper(new JObject { ["mstDTO"] = master, ["detDTOs"] = lines }));
                Assert.Equal("1", (string)approved["result"]["approve_flag"]);
                // Stop and resume need only the package number; each answer's stop_flag is checked
                // against the stored row.
                var key = new JObject { ["sheet_no"] = packageNo, ["package_no"] = packageNo };
                Assert.Equal("1", (string)Call("JiCiPackageAppService", "StopSheet", Oper(new JObject { ["mstDTO"] = key, ["detDTOs"] = new JArray() }))["result"]["stop_flag"]);
                Assert.Equal("1", Text("SELECT stop_flag FROM t_rm_vip_packageinfo WHERE package_no = @p", "@p", packageNo));
                Assert.Equal("0", (string)Call("JiCiPackageAppService", "ResumeSheet", Oper(new JObject { ["mstDTO"] = key, ["detDTOs"] = new JArray() }))["result"]["stop_flag"]);
                Assert.Equal("0", Text("SELECT stop_flag FROM t_rm_vip_packageinfo WHERE package_no = @p", "@p", packageNo));
            }
            finally
            {
                // Cleanup by package_id reaches both stores' packages and their details before the
                // plan rows.
                TestDb.Exec(@"DELETE FROM t_rm_vip_packageinfo_detail WHERE package_no IN (SELECT package_no FROM t_rm_vip_packageinfo WHERE package_id = 'VP1');
                              DELETE FROM t_rm_vip_packageinfo WHERE package_id = 'VP1';
                              DELETE FROM t_rm_vip_stored_usebranch WHERE server_no = 'VJ01'; DELETE FROM t_rm_vip_storedinfo WHERE server_no = 'VJ01';");
            }
        }

        [Fact]
        public void Members_move_to_another_card_type_in_a_batch_once()
        {
            try
            {
                // Sets up target type VQ2 and two members of type VQ at VR01, deleting first so
                // that reruns start clean.
                TestDb.Exec(@"DELETE FROM t_rm_vip_type WHERE type_id = 'VQ2'; INSERT INTO t_rm_vip_type (type_id, type_name) VALUES ('VQ2', N'银卡');
                              DELETE FROM t_rm_vip_info WHERE card_id IN ('VSD01', 'VSD02');
                              INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status) VALUES ('VSD01', 'VSD01', N'降级一', 'VQ', 'VR01', '0'), ('VSD02', 'VSD02', N'降级二', 'VQ', 'VR01', '0');");
                // The same args go to both calls; they never pass through Oper, so they stay
                // unchanged.
                var args = new JObject { ["card_type"] = "VQ2", ["operId"] = "1001", ["cardIDs"] = new JArray("VSD01", "VSD02") };
                // The result counts the members moved: both cards.
                Assert.Equal(2, (int)Call("VipBatchDowngradeAppService", "BatchUpgrade", args)["result"]);
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_info WHERE card_id IN ('VSD01', 'VSD02') AND card_type = 'VQ2'")));
                // Each move leaves a record holding the old type VQ, marked with the oper_des
                // value the batch writes.
                Assert.Equal("VQ", Text("SELECT old_cardtype FROM t_rm_vip_manualgrade_record WHERE card_id = 'VSD01' AND oper_des = '批量升降级'"));
                // Run again with both cards already at VQ2, the batch moves 0 members.
                Assert.Equal(0, (int)Call("VipBatchDowngradeAppService", "BatchUpgrade", args)["result"]);
            }
            finally
            {
                // Records go before the members, then the added type.
                TestDb.Exec(@"DELETE FROM t_rm_vip_manualgrade_record WHERE card_id IN ('VSD01', 'VSD02'); DELETE FROM t_rm_vip_info WHERE card_id IN ('VSD01', 'VSD02');
                              DELETE FROM t_rm_vip_type WHERE type_id = 'VQ2';");
            }
        }

        [Fact]
        public void A_plus_price_plan_opens_before_it_is_approved()
        {
            string sheetNo = null;
            try
            {
                // An operator of its own, so the name shown can only come from this row.
                TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id = 'VYO1'; INSERT INTO t_sys_operator (oper_id, oper_name) VALUES ('VYO1', N'加价员')");
                var master = new JObject { ["sheet_no"] = "", ["plan_name"] = "加价购未审", ["start_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"), ["branch_no"] = "VR01" };
                sheetNo = (string)Call("PLAppService", "SaveSheet", NewSheet(master, new JArray(new JObject { ["item_no"] = "VI001", ["plus_price"] = 5, ["sale_price"] = 100 })))["result"]["sheet_no"];
                // The saved master is pointed at VYO1 directly in the table. oper_name must
                // therefore be looked up from t_sys_operator rather than echoed from the save.
                TestDb.Exec("UPDATE t_rm_vip_plusmaster SET oper_id = 'VYO1' WHERE sheet_no = @s", "@s", sheetNo);

                // The lookup answers with an array; Single demands exactly one master for the
                // number.
                JToken opened = ((JArray)Call("PLAppService", "GetMasterDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"]).Single();
                Assert.Equal("加价员", (string)opened["oper_name"]);
                // The sheet is not approved, so confirm_manName is present with a null value. If
                // the property were missing, opened["confirm_manName"] would be null and reading
                // Type would throw.
                Assert.Equal(JTokenType.Null, opened["confirm_manName"].Type);
            }
            finally
            {
                // There are no iteminfo rows to remove, since the sheet was never approved.
                if (sheetNo != null)
                    TestDb.Exec("DELETE FROM t_rm_vip_plusdetail WHERE sheet_no = @s; DELETE FROM t_rm_vip_plusmaster WHERE sheet_no = @s", "@s", sheetNo);
                // The operator is removed whether or not the save worked.
                TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id = 'VYO1'");
            }
        }

        [Fact]
        public void The_count_card_plans_of_a_store_leave_out_stopped_ones_and_count_all_pages()
        {
            try
            {
                // Three plans at VR01 whose codes all start with VYJ: VYJ1 has stop_flag "1",
                // while VYJ2 and VYJ3 are active.
                TestDb.Exec(@"DELETE FROM t_rm_vip_stored_usebranch WHERE server_no IN ('VYJ1','VYJ2','VYJ3'); DELETE FROM t_rm_vip_storedinfo WHERE server_no IN ('VYJ1','VYJ2','VYJ3');
                              INSERT INTO t_rm_vip_storedinfo (server_no, branch_no, consum_amt, consum_count, server_name, stop_flag, stored_flag, valid_days) VALUES
                               ('VYJ1', 'VR01', 100, 5, N'停用五次', '1', '1', 30), ('VYJ2', 'VR01', 100, 5, N'洗澡五次', '0', '1', 30), ('VYJ3', 'VR01', 200, 10, N'洗澡十次', '0', '1', 30);
                              INSERT INTO t_rm_vip_stored_usebranch (server_no, branch_no) VALUES ('VYJ1', 'VR01'), ('VYJ2', 'VR01'), ('VYJ3', 'VR01');");
                // Filtered by the VYJ prefix at VR01, with one plan per page.
                JObject page = Call("JiCiPackageAppService", "LoadSelectPlans", new JObject
                {
                    ["id"] = "VYJ", ["branch_no"] = "VR01", ["dicQueryParams"] = new JObject { ["branch_no"] = "VR01" },
                    ["CurrentOperId"] = "1001", ["CurrentBranchNo"] = "VR01", ["pageIndex"] = 1, ["pageSize"] = 1
                });
                // total counts the matches over all pages: the two active plans, even though the
                // page holds only one.
                Assert.Equal(2, (int)page["out"]["total"]);
                // The one row on page 1 is VYJ2, and the stopped VYJ1 is not among the results.
                Assert.Equal("VYJ2", (string)((JArray)page["result"]).Single()["server_no"]);
                // With pageIndex and pageSize set to null, the whole list comes back.
                JObject all = Call("JiCiPackageAppService", "LoadSelectPlans", new JObject
                {
                    ["id"] = "VYJ", ["branch_no"] = "VR01", ["dicQueryParams"] = new JObject { ["branch_no"] = "VR01" },
                    ["CurrentOperId"] = "1001", ["CurrentBranchNo"] = "VR01", ["pageIndex"] = null, ["pageSize"] = null
                });
                // Sorted before comparing, so the test does not depend on the order the service
                // returns.
                Assert.Equal(new[] { "VYJ2", "VYJ3" }, ((JArray)all["result"]).Select(p => (string)p["server_no"]).OrderBy(n => n));
            }
            finally
            {
                // Usable-branch rows go before the plans.
                TestDb.Exec("DELETE FROM t_rm_vip_stored_usebranch WHERE server_no IN ('VYJ1','VYJ2','VYJ3'); DELETE FROM t_rm_vip_storedinfo WHERE server_no IN ('VYJ1','VYJ2','VYJ3');");
            }
        }
    }
}
