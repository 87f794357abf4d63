// The distribution sheets' own jobs (src/GARRITIX) through the program's handler: importing lines from a file,
// the quick distribution of a requisition, the receipt of a distribution sheet, picking a requisition as voucher,
// the head office's agreement to a transfer request, stopping, checking a sheet against its voucher and printing.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>
    /// Shares the "web" collection with the print and report tests. These tests switch settings and
    /// save sheets in the shared database, so they never run alongside those classes.
    /// </summary>
    [Collection("web")]
    public class GarritixSheetJobTests : IClassFixture<GarritixSeed>
    {
        /// <summary>
        /// The shared host; all calls go through it.
        /// </summary>
        private readonly WebHostFixture _web;

        public GarritixSheetJobTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>The sheets with their own import (AP, DI, DO, DY) and one on the base import (TC), with the price each gives.</summary>
        public static IEnumerable<object[]> Imports()
        {
            // AP, DI, DO and DY each expect price 8 on the imported line. TC expects none, which
            // reads back as a null decimal.
            return new List<object[]>
            {
                new object[] { "APAppService", 8m }, new object[] { "DIAppService", 8m }, new object[] { "DOAppService", 8m },
                new object[] { "DYAppService", 8m }, new object[] { "TCAppService", null },
            };
        }

        /// <summary>A file of item codes and quantities becomes sheet lines; an unknown code is listed in a file under ExportFiles.</summary>
        [Theory]
        [MemberData(nameof(Imports))]
        public void Lines_are_imported_from_a_file_and_unknown_codes_listed(string service, decimal? price)
        {
            // Each service gets its own temp file, so the theory's cases never read each other's
            // file.
            string file = Path.Combine(Path.GetTempPath(), "garritix-import-" + service + ".txt");
            // A header row, then one known code with 6, then one code for which the data has no
            // item.
            File.WriteAllText(file, "item_no,real_qty\r\nG900001,6\r\nNOPE01,1\r\n");
            // The two columns map one to one. serverMapPath is the directory that holds
            // ExportFiles, where the list of unknown codes is written.
            JObject answer = Garritix.Call(_web, service, "GetImportData", new JObject
            {
                ["filePath"] = file, ["hasColumnHeader"] = true,
                ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" }, new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" }),
                ["stockNo"] = "G90101", ["dicQueryParams"] = new JObject { ["branchNo"] = "G901", ["dBranchNo"] = "G902" }, ["currentOperId"] = "1001",
                ["currentBranchNo"] = "G901", ["serverMapPath"] = Path.GetDirectoryName(Garritix.SiteFile("ExportFiles/x"))
            });
            // The unknown code gives no line, so exactly one line comes back.
            JToken line = ((JArray)answer["result"]).Single();
            Assert.Equal("G900001", (string)line["item_no"]);
            Assert.Equal("九九饼干", (string)line["item_name"]);
            Assert.Equal(6m, (decimal)line["real_qty"]);
            // The 6 units come back as large_qty 1.
            Assert.Equal(1m, (decimal)line["large_qty"]);
            Assert.Equal(price, (decimal?)line["price"]);
            // The unknown code is returned in out.lstInvalidItemNo, not as a line.
            Assert.Equal(new[] { "NOPE01" }, answer["out"]["lstInvalidItemNo"].ToObject<string[]>());
            // txtFilePath is a path within the site. SiteFile turns it into a file path, so the
            // test can check that the list was written.
            Assert.True(File.Exists(Garritix.SiteFile((string)answer["out"]["txtFilePath"])));
        }

        /// <summary>Approving a requisition on the fast direct-transfer service makes and approves its DO at once.</summary>
        [Fact]
        public void A_fast_requisition_makes_its_approved_distribution_sheet_when_approved()
        {
            // A valid_date far ahead keeps the requisition in force when it is approved.
            var master = new JObject { ["branch_no"] = "G902", ["d_branch_no"] = "G901", ["order_man"] = "1001", ["valid_date"] = "2099-12-31" };
            // Saved at G902, the requesting store, with G901 as the supplying branch.
            string sheetNo = (string)Garritix.Call(_web, "DYNewAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(6)), null, "G902"), "G902")["result"]["sheet_no"];
            master["sheet_no"] = sheetNo;
            // Requisition lines sit in t_pm_sheet_detail. The saved line's flow_id is read so the
            // approve call's line carries it.
            decimal flowId = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_pm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            JObject approved = Garritix.Call(_web, "DYNewAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(Garritix.Line(6, flowId)), "G902"), "G902");
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            // The DO made by approval carries the requisition's number as voucher_no. It is joined
            // to its details to read quantity and price.
            DataTable made = TestDb.Table("SELECT m.sheet_no, m.branch_no, m.d_branch_no, m.approve_flag, m.sheet_amt, d.real_qty, d.valid_price FROM t_im_sheet_master m " +
                                          "JOIN t_im_sheet_detail d ON d.sheet_no = m.sheet_no WHERE m.voucher_no = @v AND m.trans_no = 'DO'", "@v", sheetNo);
            Assert.Equal(1, made.Rows.Count);
            // Values are trimmed because char columns can come back padded. The DO goes out of
            // G90101 to store G902 and is approved.
            Assert.Equal("G90101", ((string)made.Rows[0]["branch_no"]).Trim());
            Assert.Equal("G902", ((string)made.Rows[0]["d_branch_no"]).Trim());
            Assert.Equal("1", ((string)made.Rows[0]["approve_flag"]).Trim());
            Assert.Equal(6m, Convert.ToDecimal(made.Rows[0]["real_qty"]));
            // 6 at a line price of 10 makes 60, the amount the rounding test below also expects of
            // Line(6).
            Assert.Equal(60m, Convert.ToDecimal(made.Rows[0]["sheet_amt"]));
            // The approve answer's err text names the DO it made.
            Assert.Contains((string)made.Rows[0]["sheet_no"], (string)approved["out"]["err"]);
        }

        /// <summary>
        /// The receiving store makes the receipt (DI) of an approved DO, once; with fast receipt on, approving a DO
        /// makes its approved receipt at once.
        /// </summary>
        [Fact]
        public void The_receiving_store_receives_an_approved_distribution_sheet_once()
        {
            // An approved DO of 6 units, made fresh so this test receives it first.
            string doNo = Garritix.ApprovedDO(_web, 6);
            // msg is the out value the service fills with its refusal text.
            var args = new JObject { ["sheetNo"] = doNo, ["operId"] = "1001", ["branchNo"] = "G902", ["msg"] = "" };
            // Called at G902, the receiving branch.
            JObject made = Garritix.Call(_web, "DOAppService", "CreateDIOrder", args, "G902");
            Assert.True((bool)made["result"], (string)made["out"]["msg"]);
            DataTable receipt = TestDb.Table("SELECT m.branch_no, m.d_branch_no, m.approve_flag, d.real_qty FROM t_im_sheet_master m JOIN t_im_sheet_detail d ON d.sheet_no = m.sheet_no " +
                                             "WHERE m.voucher_no = @v AND m.trans_no = 'DI'", "@v", doNo);
            // The receipt lands in G90201, is approved at once, and takes the DO's 6.
            Assert.Equal("G90201", ((string)receipt.Rows[0]["d_branch_no"]).Trim());
            Assert.Equal("1", ((string)receipt.Rows[0]["approve_flag"]).Trim());
            Assert.Equal(6m, Convert.ToDecimal(receipt.Rows[0]["real_qty"]));
            // The same call a second time is refused, and the message names the DO.
            JObject again = Garritix.Call(_web, "DOAppService", "CreateDIOrder", args, "G902");
            Assert.False((bool)again["result"]);
            Assert.Equal("[" + doNo + "]出库单已做了直调入库单，不能重复收货！", (string)again["out"]["msg"]);

            // The old row is deleted first so the insert cannot duplicate it. This turns fast
            // receipt on.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'garritix_fast_in'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('garritix_fast_in', 'garritix_fast_in', '1')");
            try
            {
                // With fast receipt on, approving the DO alone leaves an approved DI, without any
                // CreateDIOrder call.
                string fastNo = Garritix.ApprovedDO(_web, 3);
                Assert.Equal("1", Convert.ToString(TestDb.Scalar("SELECT approve_flag FROM t_im_sheet_master WHERE voucher_no = @v AND trans_no = 'DI'", "@v", fastNo)).Trim());
            }
            finally
            {
                // Fast receipt is turned off again for the other tests.
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'garritix_fast_in'");
            }
        }

        /// <summary>The centre picks the open requisition it supplies as voucher of a DO or transfer, or its purchase receipt, and takes the lines.</summary>
        [Fact]
        public void A_distribution_sheet_takes_an_open_requisition_as_voucher()
        {
            JArray vouchers = (JArray)Garritix.Call(_web, "DOAppService", "QuerySheetNoListForDY", new JObject
            {
                ["tradeType"] = "1", ["curBranchNo"] = "G901", ["isArea"] = false, ["areaNo"] = "", ["query"] = "DYG9", ["orderBy"] = null, ["asc"] = true,
                ["pageIndex"] = null, ["pageSize"] = null, ["branch_no"] = "", ["d_branch_no"] = "", ["sort"] = null
            })["result"];
            // Picked by number, since other requisitions may match the query text too.
            JToken voucher = vouchers.Single(v => (string)v["sheet_no"] == "DYG9000001");
            Assert.Equal("九九一店", (string)voucher["branch_name"]);
            // The seeded transfer request names it already.
            Assert.Equal("1", (string)voucher["Used_Voucher"]);
            Assert.Equal("已引用", (string)voucher["Used_VoucherText"]);
            // The transfer service lists the same requisition, and only that one.
            JToken forTransfer = ((JArray)Garritix.Call(_web, "MDAppService", "QuerySheetNoListForDY", new JObject
            {
                ["tradeType"] = "1", ["curBranchNo"] = "G901", ["isArea"] = false, ["areaNo"] = "", ["query"] = "DYG9", ["pageIndex"] = null, ["pageSize"] = null
            })["result"]).Single();
            Assert.Equal("DYG9000001", (string)forTransfer["sheet_no"]);

            // A receipt of the centre, with MaxPISheetSelect off ("0"): the DO takes it as voucher too.
            JToken receipt = ((JArray)Garritix.Call(_web, "DOAppService", "QuerySheetNoListForPI", new JObject
            {
                ["curBranchNo"] = "G901", ["doBranchNo"] = "G901", ["isArea"] = false, ["areaNo"] = "", ["query"] = "PIG9", ["pageIndex"] = null, ["pageSize"] = null,
                ["sort"] = null, ["asc"] = false
            })["result"]).Single();
            // The seeded purchase receipt comes back with its supplier name and sheet date.
            Assert.Equal("PIG9000001", (string)receipt["sheet_no"]);
            Assert.Equal("九九供应商", (string)receipt["supply_name"]);
            Assert.Equal("2011-05-08", ((DateTime)receipt["SheetDate"]).ToString("yyyy-MM-dd"));

            // Taking the requisition as voucher gives its single line, with the 24 it asked for.
            JToken line = ((JArray)Garritix.Call(_web, "DOAppService", "ImportVoucherOrderDetails", new JObject
            {
                ["voucherNo"] = "DYG9000001", ["sheetType"] = "DY", ["pageIndex"] = null, ["pageSize"] = null
            })["result"]).Single();
            Assert.Equal("G900001", (string)line["item_no"]);
            Assert.Equal(24m, (decimal)line["real_qty"]);
        }

        /// <summary>
        /// The cigarette order (DYKT) and the pre-order (YD) take an item the supplying centre sells, and refuse one
        /// it has retired (sale_flag 2) or stopped buying (3).
        /// </summary>
        [Theory]
        [InlineData("DYKTAppService")]
        [InlineData("YDAppService")]
        public void An_order_refuses_an_item_the_centre_retired_or_stopped(string service)
        {
            // Looks one item up by exact code, as store G902 ordering from centre G901 into
            // warehouse G90201. A result of 1 means found; 0 means refused, with the reason in
            // out.msg.
            Func<string, JObject> lookup = item => Garritix.Call(_web, service, "GetItems", new JObject
            {
                ["stockNo"] = "G90201", ["queryParams"] = new JObject { ["itemNo"] = item, ["isItemExactMatch"] = true, ["branchNo"] = "G902", ["dBranchNo"] = "G901" },
                ["curOperId"] = "1001", ["curBranchNo"] = "G902", ["msg"] = ""
            }, "G902");
            // Before any centre price row exists, the biscuit is found with its name.
            JObject found = lookup("G900001");
            Assert.Equal(1, (int)found["result"]);
            Assert.Equal("九九饼干", (string)found["out"]["itemDTO"]["item_name"]);
            // Centre price rows mark G900001 with sale_flag 2 and G900002 with sale_flag 3.
            TestDb.Exec("INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag) VALUES ('G901', 'G900001', 8, 12, '2'), ('G901', 'G900002', 3, 5, '3')");
            try
            {
                // The same lookup now refuses the biscuit with the retired message.
                JObject retired = lookup("G900001");
                Assert.Equal(0, (int)retired["result"]);
                Assert.Equal("该商品【G900001】已经淘汰,不允许发生业务！", (string)retired["out"]["msg"]);
                // G900002 is refused with the stopped-buying message.
                JObject stopped = lookup("G900002");
                Assert.Equal(0, (int)stopped["result"]);
                Assert.Equal("该商品【G900002】已经停购,禁止门店要货！", (string)stopped["out"]["msg"]);
            }
            finally
            {
                // Removes every G901 price row, the two above included.
                TestDb.Exec("DELETE FROM t_pc_branch_price WHERE branch_no = 'G901'");
            }
        }

        /// <summary>With head-office agreement on, an approved transfer request waits for it; the head office agrees.</summary>
        [Fact]
        public void The_head_office_agrees_to_an_approved_transfer_request()
        {
            // Turns head-office agreement on. The old row is deleted first so the insert cannot
            // duplicate it.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'trans_appr_hq'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('trans_appr_hq', 'trans_appr_hq', '1')");
            try
            {
                var master = new JObject { ["branch_no"] = "G902", ["d_branch_no"] = "G901", ["order_man"] = "1001" };
                // A transfer request of 5 units, from G902 to G901.
                string sheetNo = (string)Garritix.Call(_web, "APAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(5)), null, "G902"), "G902")["result"]["sheet_no"];
                master["sheet_no"] = sheetNo;
                JObject approved = Garritix.Call(_web, "APAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(Garritix.Line(5)), "G902"), "G902");
                Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
                // Approved, yet other_appr_flag is still 0: the request waits for the head office.
                Assert.Equal("0", Convert.ToString(TestDb.Scalar("SELECT other_appr_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());

                // The screen's copy is marked approved, with the head office's and the area's
                // agreement by 1001. This copy is what AgreeOrDisagreeSheet receives.
                master["isApproved"] = true;
                master["other_appr_flag"] = "1";
                master["other_appr_man"] = "1001";
                master["area_appr_flag"] = "1";
                master["area_appr_man"] = "1001";
                // Called at login branch 0000. A refusal text comes back in out.error.
                JObject agreed = Garritix.Call(_web, "APAppService", "AgreeOrDisagreeSheet", new JObject
                {
                    ["loginBranchNo"] = "0000", ["operId"] = "1001", ["operName"] = "admin", ["mstDTO"] = master, ["isAreaOper"] = false, ["error"] = ""
                }, "0000");
                Assert.True(agreed["result"].Type == JTokenType.Object, (string)agreed["out"]["error"]);
                // The stored master takes both agreement flags and the agreeing operator.
                DataTable head = TestDb.Table("SELECT other_appr_flag, other_appr_man, area_appr_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo);
                Assert.Equal("1", ((string)head.Rows[0]["other_appr_flag"]).Trim());
                Assert.Equal("1001", ((string)head.Rows[0]["other_appr_man"]).Trim());
                Assert.Equal("1", ((string)head.Rows[0]["area_appr_flag"]).Trim());
            }
            finally
            {
                // Head-office agreement is turned off again.
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'trans_appr_hq'");
            }
        }

        /// <summary>A requisition is stopped, and a stopped requisition is not approved.</summary>
        [Fact]
        public void A_stopped_requisition_is_not_approved()
        {
            // A valid_date far ahead keeps the requisition in force, so only the stop can refuse
            // its approval.
            var master = new JObject { ["branch_no"] = "G902", ["d_branch_no"] = "G901", ["order_man"] = "1001", ["valid_date"] = "2099-12-31" };
            string sheetNo = (string)Garritix.Call(_web, "DYAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(2)), null, "G902"), "G902")["result"]["sheet_no"];
            master["sheet_no"] = sheetNo;
            // StopSheet takes the approve arguments, with no lines.
            JObject stopped = Garritix.Call(_web, "DYAppService", "StopSheet", Garritix.ApproveArgs(master, new JArray(), "G902"), "G902");
            Assert.True(stopped["result"].Type == JTokenType.Object, (string)stopped["out"]["err"]);
            // Stopping leaves order_status 5 on the requisition master.
            Assert.Equal("5", Convert.ToString(TestDb.Scalar("SELECT order_status FROM t_pm_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            JObject approved = Garritix.Call(_web, "DYAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(Garritix.Line(2)), "G902"), "G902");
            // Approving the stopped sheet gives a null result and leaves approve_flag at 0.
            Assert.Equal(JTokenType.Null, approved["result"].Type);
            Assert.Equal("0", Convert.ToString(TestDb.Scalar("SELECT approve_flag FROM t_pm_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
        }

        /// <summary>A delivery check sheet (CH) of a DO shows per item what the DO sent against what was counted.</summary>
        [Fact]
        public void A_check_sheet_is_set_against_its_distribution_sheet()
        {
            // A check sheet at G902 that names the seeded DO as its voucher.
            var master = new JObject { ["branch_no"] = "G902", ["d_branch_no"] = "G901", ["voucher_no"] = "DOG9000001", ["order_man"] = "1001" };
            // 10 of the biscuit counted, matched through its barcode.
            JObject line = Garritix.Line(10);
            line["item_barcode"] = "G900001";
            string sheetNo = (string)Garritix.Call(_web, "CHAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(line), null, "G902"), "G902")["result"]["sheet_no"];
            // Sets the saved check sheet against the DO. The answer holds the check sheet's master
            // and one row per item.
            JObject contrast = Garritix.Call(_web, "CHAppService", "ContrastSheet", new JObject
            {
                ["sheetNo"] = sheetNo, ["voucherNo"] = "DOG9000001", ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = "G902", ["branchName"] = "", ["err"] = ""
            }, "G902");
            Assert.Equal(sheetNo, (string)contrast["result"]["master"]["sheet_no"]);
            JArray rows = (JArray)contrast["result"]["rows"];
            JToken biscuit = rows.Single(r => (string)r["item_no"] == "G900001");
            // The DO sent 12 and 10 were counted, so qty_err is 1.
            Assert.Equal(12m, (decimal)biscuit["orgi_qty"]);
            Assert.Equal(10m, (decimal)biscuit["real_qty"]);
            Assert.Equal(1, (int)biscuit["qty_err"]);
            // The candy was sent (20) but not counted, so it shows 0 counted.
            JToken candy = rows.Single(r => (string)r["item_no"] == "G900002");
            Assert.Equal(20m, (decimal)candy["orgi_qty"]);
            Assert.Equal(0m, (decimal)candy["real_qty"]);
        }

        /// <summary>The DO's slip for the handheld printer names the sheet, its branches and its lines with their total.</summary>
        [Fact]
        public void A_distribution_sheet_prints_its_slip()
        {
            // The slip is plain text with lines ending in "\n", built from the master and details
            // passed in.
            string slip = (string)Garritix.Call(_web, "DOAppService", "CreateBluetoothPrintContent", new JObject
            {
                ["master"] = new JObject { ["sheet_no"] = "DOG9000001", ["branch_name"] = "九九配送中心", ["d_branch_name"] = "九九一店", ["memo"] = "早班" },
                ["details"] = new JArray(new JObject { ["item_no"] = "G900001", ["item_name"] = "九九饼干", ["real_qty"] = 12 },
                                         new JObject { ["item_no"] = "G900002", ["item_name"] = "九九糖果", ["real_qty"] = 20 })
            })["result"];
            Assert.StartsWith("直调出库单\n", slip);
            Assert.Contains("No:DOG9000001\n", slip);
            Assert.Contains("调出:九九配送中心\n", slip);
            Assert.Contains("G900001/九九饼干\n", slip);
            // Only the text from the total label on is searched, so the 32 (12 + 20) must stand in
            // the total rather than in an item code.
            Assert.Contains("32", slip.Substring(slip.IndexOf("合计:", StringComparison.Ordinal)));
            Assert.Contains("备注:早班\n", slip);
        }

        [Fact]
        public void A_distribution_sheet_prints_its_pos_slip()
        {
            // The receipt comes back in args.printDto.content. Its title comes back filled in,
            // though it was sent empty.
            var answer = Garritix.Call(_web, "DOAppService", "CreatePosPrintContent", new JObject
            {
                ["printDto"] = new JObject { ["title"] = "", ["tbWidth"] = "248px", ["fontSize"] = "12px" },
                ["master"] = new JObject { ["sheet_no"] = "DOG9000001", ["branch_name"] = "九九配送中心", ["d_branch_name"] = "九九一店", ["memo"] = "早班" },
                ["details"] = new JArray(new JObject { ["item_no"] = "G900001", ["item_name"] = "九九饼干", ["unit_no"] = "包", ["real_qty"] = 12 },
                                         new JObject { ["item_no"] = "G900002", ["item_name"] = "九九糖果", ["unit_no"] = "袋", ["real_qty"] = 20.5 })
            });
            // Decoded so the names and the memo compare as plain text.
            var content = System.Net.WebUtility.HtmlDecode((string)answer["args"]["printDto"]["content"]);
            Assert.Equal("直调出库单", (string)answer["args"]["printDto"]["title"]);
            Assert.Contains("No:DOG9000001", content);
            // Each line shows name(unit) with its quantity right-aligned.
            Assert.Contains("九九饼干(包)</td><td align=\"right\">12</td>", content);
            // 12 + 20.5 gives 32.5, so a fractional quantity is kept in the total.
            Assert.Contains("合计:</td><td align=\"right\">32.5", content);
            Assert.Contains("备注：早班", content);
        }

        /// <summary>Page 1 of a DO's lines, one a page, holds one line and counts both.</summary>
        [Fact]
        public void A_page_of_distribution_lines_counts_all_lines()
        {
            // Page 1, with a page size of 1, of the seeded two-line DO.
            JObject page = Garritix.Call(_web, "DOAppService", "GetDetails", new JObject
            {
                ["sheetNo"] = "DOG9000001", ["branchNo"] = "G901", ["pageIndex"] = 1, ["pageSize"] = 1, ["sort"] = null, ["asc"] = true, ["total"] = 0
            });
            // The page holds one line, while out.total counts both.
            Assert.Single((JArray)page["result"]);
            Assert.Equal(2, (int)page["out"]["total"]);
        }

        /// <summary>With hand-entered amounts on, a DO line whose amount is off price times quantity is stored at price times quantity.</summary>
        [Fact]
        public void A_distribution_line_amount_off_its_price_is_stored_at_price_times_quantity()
        {
            // Writes do_auto_calc_price through the settings service at G901.
            Func<string, JObject> setting = value => SheetPrint.Post(_web, "Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { ["do_auto_calc_price"] = value } }, "G901");
            // Turned on for this test only.
            setting("1");
            try
            {
                var master = new JObject { ["branch_no"] = "G901", ["d_branch_no"] = "G902", ["order_man"] = "1001" };
                JObject line = Garritix.Line(6);
                // 59, set against 6 × 10 = 60.
                line["sub_amt"] = 59;
                string sheetNo = (string)Garritix.Call(_web, "DOAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(line), null, "G901"))["result"]["sheet_no"];
                // The stored amount is 60, not the 59 that was sent.
                Assert.Equal(60m, Convert.ToDecimal(TestDb.Scalar("SELECT sub_amt FROM t_im_sheet_detail WHERE sheet_no = @n", "@n", sheetNo)));
            }
            finally
            {
                // Set empty through the service, then the row is removed directly.
                setting("");
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'do_auto_calc_price'");
            }
        }

        /// <summary>With the store's price update on, a receipt (DI) of an item the store has no price row for is approved.</summary>
        [Fact]
        public void A_receipt_of_an_item_without_a_store_price_is_approved_with_price_update_on()
        {
            // Turns the store price update on for receipts.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'di_auto_price'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('di_auto_price', 'di_auto_price', '1')");
            try
            {
                var master = new JObject { ["branch_no"] = "G901", ["d_branch_no"] = "G902", ["order_man"] = "1001" };
                // A receipt of G900001 saved at G902, which has no price row for that item here.
                string sheetNo = (string)Garritix.Call(_web, "DIAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(6)), null, "G902"), "G902")["result"]["sheet_no"];
                master["sheet_no"] = sheetNo;
                // Receipt lines sit in t_im_sheet_detail. The stored line's flow_id goes into the
                // approve line.
                decimal flowId = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_im_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
                JObject approved = Garritix.Call(_web, "DIAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(Garritix.Line(6, flowId)), "G902"), "G902");
                Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
                // approve_flag 1 shows that the approval went through.
                Assert.Equal("1", Convert.ToString(TestDb.Scalar("SELECT approve_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'di_auto_price'");
            }
        }

        /// <summary>A requisition imports an item that has no purchase spec, with no large quantity.</summary>
        [Fact]
        public void A_requisition_imports_an_item_without_purchase_spec()
        {
            // This import gets its own temp file.
            string file = Path.Combine(Path.GetTempPath(), "garritix-import-dy-nospec.txt");
            File.WriteAllText(file, "item_no,real_qty\r\nG900002,5\r\n");
            // G900002 loses its purchase spec for this test.
            TestDb.Exec("UPDATE t_bd_item_info SET purchase_spec = NULL WHERE item_no = 'G900002'");
            try
            {
                JObject answer = Garritix.Call(_web, "DYAppService", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" }, new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" }),
                    ["stockNo"] = "G90101", ["dicQueryParams"] = new JObject { ["branchNo"] = "G901", ["dBranchNo"] = "G902" }, ["currentOperId"] = "1001",
                    ["currentBranchNo"] = "G901", ["serverMapPath"] = Path.GetDirectoryName(Garritix.SiteFile("ExportFiles/x"))
                });
                JToken line = ((JArray)answer["result"]).Single();
                Assert.Equal("G900002", (string)line["item_no"]);
                Assert.Equal(5m, (decimal)line["real_qty"]);
                // Without a spec, the 5 units give large_qty 0.
                Assert.Equal(0m, (decimal)line["large_qty"]);
            }
            finally
            {
                // The spec is restored to 10 for the other tests.
                TestDb.Exec("UPDATE t_bd_item_info SET purchase_spec = 10 WHERE item_no = 'G900002'");
            }
        }

        /// <summary>The receiving store looks an item up by code and gets the centre's delivery (scheme) price.</summary>
        [Fact]
        public void A_receipt_looks_an_item_up_with_its_delivery_price()
        {
            // A centre price row for the biscuit, with scheme_price 9 beside price 8.
            TestDb.Exec("INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, scheme_price, sale_flag) VALUES ('G901', 'G900001', 8, 12, 9, '0')");
            try
            {
                // Looked up by store G902 from warehouse G90201, with G901 as branchNo.
                JObject found = Garritix.Call(_web, "DIAppService", "GetItems", new JObject
                {
                    ["stockNo"] = "G90201", ["queryParams"] = new JObject { ["itemNo"] = "G900001", ["isItemExactMatch"] = true, ["branchNo"] = "G901", ["dBranchNo"] = "G902" },
                    ["curOperId"] = "1001", ["curBranchNo"] = "G902", ["msg"] = ""
                }, "G902");
                Assert.Equal(1, (int)found["result"]);
                // The line price is the scheme price 9, not the price 8.
                Assert.Equal(9m, (decimal)found["out"]["itemDTO"]["price"]);
            }
            finally
            {
                // Removes every G901 price row.
                TestDb.Exec("DELETE FROM t_pc_branch_price WHERE branch_no = 'G901'");
            }
        }

        /// <summary>With head-office agreement on and no area approval, the head office agrees to a transfer request that no area manager signed.</summary>
        [Fact]
        public void The_head_office_agrees_to_a_transfer_request_no_area_manager_signed()
        {
            // Turns head-office agreement on, as in the agreement test above.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'trans_appr_hq'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('trans_appr_hq', 'trans_appr_hq', '1')");
            try
            {
                var master = new JObject { ["branch_no"] = "G902", ["d_branch_no"] = "G901", ["order_man"] = "1001" };
                string sheetNo = (string)Garritix.Call(_web, "APAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(5)), null, "G902"), "G902")["result"]["sheet_no"];
                master["sheet_no"] = sheetNo;
                JObject approved = Garritix.Call(_web, "APAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(Garritix.Line(5)), "G902"), "G902");
                Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);

                // Unlike the test above, the copy sets no area approval flag or area approver.
                master["isApproved"] = true;
                master["other_appr_flag"] = "1";
                master["other_appr_man"] = "1001";
                JObject agreed = Garritix.Call(_web, "APAppService", "AgreeOrDisagreeSheet", new JObject
                {
                    ["loginBranchNo"] = "0000", ["operId"] = "1001", ["operName"] = "admin", ["mstDTO"] = master, ["isAreaOper"] = false, ["error"] = ""
                }, "0000");
                Assert.True(agreed["result"].Type == JTokenType.Object, (string)agreed["out"]["error"]);
                // The head office's agreement is stored all the same.
                Assert.Equal("1", Convert.ToString(TestDb.Scalar("SELECT other_appr_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'trans_appr_hq'");
            }
        }

        /// <summary>An unapproved trial transfer request (TA) is not agreed to, whatever approval the screen's copy claims.</summary>
        [Fact]
        public void The_head_office_does_not_agree_to_an_unapproved_trial_transfer_request()
        {
            // A TA sheet that is saved but never approved.
            var master = new JObject { ["branch_no"] = "G901", ["d_branch_no"] = "G902", ["order_man"] = "1001" };
            string sheetNo = (string)Garritix.Call(_web, "TAAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(5)), null, "G901"))["result"]["sheet_no"];
            master["sheet_no"] = sheetNo;
            // The copy claims approval and agreement.
            master["isApproved"] = true;
            master["other_appr_flag"] = "1";
            JObject agreed = Garritix.Call(_web, "TAAppService", "AgreeOrDisagreeSheet", new JObject
            {
                ["loginBranchNo"] = "0000", ["operId"] = "1001", ["operName"] = "admin", ["mstDTO"] = master, ["isAreaOper"] = false, ["error"] = ""
            }, "0000");
            // The stored sheet decides: the result is null, the must-approve-first message comes
            // back, and the flag stays unset.
            Assert.Equal(JTokenType.Null, agreed["result"].Type);
            Assert.Equal("请先审核单据，才可以进行同意和不同意操作！", (string)agreed["out"]["error"]);
            Assert.NotEqual("1", Convert.ToString(TestDb.Scalar("SELECT other_appr_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
        }

        /// <summary>The trial transfer's branch picker (TO) pages the branches and counts them all in total.</summary>
        [Fact]
        public void The_trial_transfer_branch_picker_counts_every_branch()
        {
            // With pageIndex and pageSize null, every branch of class G9 is listed.
            var args = new JObject
            {
                ["clsNo"] = "G9", ["loginBranchNo"] = "0000", ["loginTradeType"] = "0", ["branchHeader"] = "0000", ["tradeType"] = "", ["filterTradeType"] = "",
                ["query"] = "", ["pageIndex"] = null, ["pageSize"] = null, ["total"] = 0, ["currentOperId"] = "1001", ["isArea"] = false, ["curAreaNo"] = ""
            };
            // The count of the unpaged list.
            int all = ((JArray)Garritix.Call(_web, "TOAppService", "GetFromBranches", args)["result"]).Count;
            args["pageIndex"] = 1;
            args["pageSize"] = 1;
            // The same query, now for page 1 with a page size of 1.
            JObject page = Garritix.Call(_web, "TOAppService", "GetFromBranches", args);
            // There is more than one branch, so a one-row page shows that paging took place.
            Assert.True(all > 1);
            Assert.Single((JArray)page["result"]);
            // out.total still counts every branch, not just the page.
            Assert.Equal(all, (int)page["out"]["total"]);
        }

        /// <summary>An unapproved transfer request (AP) is not agreed to, whatever approval the screen's copy claims.</summary>
        [Fact]
        public void The_head_office_does_not_agree_to_an_unapproved_transfer_request()
        {
            // Turns head-office agreement on, so a refusal can come only from the sheet not being
            // approved.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'trans_appr_hq'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('trans_appr_hq', 'trans_appr_hq', '1')");
            try
            {
                var master = new JObject { ["branch_no"] = "G902", ["d_branch_no"] = "G901", ["order_man"] = "1001" };
                string sheetNo = (string)Garritix.Call(_web, "APAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(5)), null, "G902"), "G902")["result"]["sheet_no"];
                master["sheet_no"] = sheetNo;
                // The copy claims approval and agreement, though the stored sheet was only saved.
                master["isApproved"] = true;
                master["other_appr_flag"] = "1";
                master["other_appr_man"] = "1001";
                JObject agreed = Garritix.Call(_web, "APAppService", "AgreeOrDisagreeSheet", new JObject
                {
                    ["loginBranchNo"] = "0000", ["operId"] = "1001", ["operName"] = "admin", ["mstDTO"] = master, ["isAreaOper"] = false, ["error"] = ""
                }, "0000");
                // Refused: the result is null and the stored flag is never set.
                Assert.Equal(JTokenType.Null, agreed["result"].Type);
                Assert.NotEqual("1", Convert.ToString(TestDb.Scalar("SELECT other_appr_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'trans_appr_hq'");
            }
        }

        /// <summary>The warehouse picker of a receipt or a DO answers an unknown sheet type with no warehouse.</summary>
        [Theory]
        [InlineData("DIAppService")]
        [InlineData("DOAppService")]
        public void The_warehouse_picker_lists_none_for_an_unknown_type(string service)
        {
            // Asks with type 9, a type the pickers do not know.
            JObject answer = Garritix.Call(_web, service, "FindBrancheWarehouseInSend", new JObject
            {
                ["queryParams"] = new JObject { ["type"] = "9", ["loginBranchNo"] = "G901" }, ["pageIndex"] = null, ["pageSize"] = null, ["total"] = 0
            });
            // No warehouse comes back, and the total is 0.
            Assert.Empty((JArray)answer["result"]);
            Assert.Equal(0, (int)answer["out"]["total"]);
        }

        /// <summary>With price data rights on, an operator with no data rights imports no line into a receipt; the code is listed.</summary>
        [Fact]
        public void A_receipt_imports_no_line_for_an_operator_without_data_rights()
        {
            // This import gets its own temp file, with one line of G900001.
            string file = Path.Combine(Path.GetTempPath(), "garritix-import-di-rights.txt");
            File.WriteAllText(file, "item_no,real_qty\r\nG900001,6\r\n");
            // Price data rights are turned on. This test writes no grant rows.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'price_data_grant'; INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('price_data_grant', '1')");
            try
            {
                // Imports as operator G901 at store G902.
                JObject answer = Garritix.Call(_web, "DIAppService", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" }, new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" }),
                    ["stockNo"] = "G90201", ["dicQueryParams"] = new JObject { ["branchNo"] = "G901", ["dBranchNo"] = "G902" }, ["currentOperId"] = "G901",
                    ["currentBranchNo"] = "G902", ["serverMapPath"] = Path.GetDirectoryName(Garritix.SiteFile("ExportFiles/x"))
                }, "G902");
                // No line comes back, and the code is listed as invalid.
                Assert.Empty((JArray)answer["result"]);
                Assert.Equal(new[] { "G900001" }, answer["out"]["lstInvalidItemNo"].ToObject<string[]>());
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'price_data_grant'");
            }
        }

        /// <summary>A transfer (MD) or DO made from a transfer request (voucher MD...) is complete once approved.</summary>
        [Theory]
        [InlineData("MDAppService")]
        [InlineData("DOAppService")]
        public void A_sheet_of_a_transfer_request_is_complete_when_approved(string service)
        {
            // A voucher beginning with MD marks the sheet as made from a transfer request.
            var master = new JObject { ["branch_no"] = "G901", ["d_branch_no"] = "G902", ["order_man"] = "1001", ["voucher_no"] = "MDG9000009" };
            string sheetNo = (string)Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(6)), null, "G901"))["result"]["sheet_no"];
            master["sheet_no"] = sheetNo;
            // The stored line's flow_id goes into the approve line.
            decimal flowId = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_im_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            JObject approved = Garritix.Call(_web, service, "ApproveSheet", Garritix.ApproveArgs(master, new JArray(Garritix.Line(6, flowId)), "G901"));
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            // The master is read back after approval.
            DataTable head = TestDb.Table("SELECT approve_flag, order_status, md_flag FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo);
            Assert.Equal("1", ((string)head.Rows[0]["approve_flag"]).Trim());
            // order_status 2 and md_flag 1 mark the sheet complete as soon as it is approved.
            Assert.Equal("2", ((string)head.Rows[0]["order_status"]).Trim());
            Assert.Equal("1", ((string)head.Rows[0]["md_flag"]).Trim());
        }
    }
}
