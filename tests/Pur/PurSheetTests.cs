/*
 * Drives the purchasing web API the way the screens do, posting JSON through the shared web host
 * as operator 1001 of the test's own store, and checks each outcome both in the answer and
 * directly in the database through TestDb. The constructor seeds a store, a supplier, a class and
 * brand, two items and one stock row, all coded from one random key, and Dispose deletes the
 * sheets made there and then those rows. Item looks an item up through the service under test,
 * Line prices a sheet line from it, and Master and SaveArgs wrap lines in the request shape that
 * SaveSheet and ApproveSheet take. Most tests first save a sheet and then use the sheet number
 * from that answer in every later call.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Pur
{
    /// <summary>
    /// The purchasing sheets as the program serves them: items looked up by code, a sheet saved, read back,
    /// changed and approved, for the purchase (PI), the purchase order (PO) and the return (RO). Each test makes
    /// its own store, supplier and items under a random code and removes them again.
    /// </summary>
    [Collection("web")]
    public class PurSheetTests : IDisposable
    {
        /// <summary>
        /// Host shared by the "web" collection; every request in this class goes through it in
        /// Call.
        /// </summary>
        private readonly WebHostFixture _web;
        /// <summary>
        /// All five codes come from one key, and _class serves as both the class number and the
        /// brand code.
        /// </summary>
        private readonly string _branch, _supplier, _apple, _pear, _class;

        public PurSheetTests(WebHostFixture web)
        {
            _web = web;
            // Next(100, 999) gives 100 to 998, so key 417 gives store 8417, supplier PS417, items
            // PA417 and PP417, and class and brand PC417.
            string key = new Random().Next(100, 999).ToString();
            _branch = "8" + key;
            _supplier = "PS" + key;
            _apple = "PA" + key;
            _pear = "PP" + key;
            _class = "PC" + key;
            // The store hangs under head office 0000 with trade type 0, the same trade type the
            // other requests send.
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_header, trade_type) VALUES (@b, 'pur test store', '0000', '0')", "@b", _branch);
            TestDb.Exec("INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES (@s, 'pur test supplier', 'S')", "@s", _supplier);
            TestDb.Exec("INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES (@c, 'pur test class')", "@c", _class);
            TestDb.Exec("INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES (@c, 'pur test brand')", "@c", _class);
            // Apple costs 10 and pear 8 to buy; Item asserts the 10 and Line prices every line
            // from these prices. Both have combine_sta '0', so neither is a bundle, and both name
            // the test supplier as main supplier.
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, item_stock, sale_flag, combine_sta, item_clsno, item_brand, unit_no, purchase_spec, main_supcust, purchase_tax)" +
                        " VALUES (@a, 'apple', @a, 10, 15, '1', '1', '0', '0', @c, @c, 'kg', 12, @s, 0.13), (@p, 'pear', @p, 8, 12, '1', '1', '0', '0', @c, @c, 'kg', 6, @s, 0.13)",
                "@a", _apple, "@p", _pear, "@s", _supplier, "@c", _class);
            // Apple gets 5 in stock at average cost 9.5 in the store, and the direct-delivery test
            // reads that 5 back as stock_qty; pear has no stock row.
            TestDb.Exec("INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES (@b, @a, 5, 9.5)", "@b", _branch, "@a", _apple);
        }

        public void Dispose()
        {
            // Details go before masters, because the sub-select finds them through their master's
            // branch and would find none once the masters were gone.
            TestDb.Exec("DELETE FROM t_pm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_pm_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_pm_sheet_master WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_zm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_zm_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_zm_sheet_master WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_im_branch_stock WHERE branch_no = @b", "@b", _branch);
            // Removes the bundle's component rows, since the bundle test deletes only the bundle
            // item itself.
            TestDb.Exec("DELETE FROM t_bd_item_combsplit WHERE item_no IN (@a, @p)", "@a", _apple, "@p", _pear);
            TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no IN (@a, @p)", "@a", _apple, "@p", _pear);
            TestDb.Exec("DELETE FROM t_bd_item_cls WHERE item_clsno = @c", "@c", _class);
            TestDb.Exec("DELETE FROM t_bd_item_brand WHERE item_brand = @c", "@c", _class);
            TestDb.Exec("DELETE FROM t_bd_supcust_info WHERE supcust_no = @s", "@s", _supplier);
            TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = @b", "@b", _branch);
        }

        /// <summary>
        /// Each service is paired with the table prefix its sheets are stored under, either
        /// t_pm_sheet or t_zm_sheet, each with _master and _detail tables.
        /// </summary>
        [Theory]
        [InlineData("PIAppService", "t_pm_sheet")]
        [InlineData("POAppService", "t_pm_sheet")]
        [InlineData("ROAppService", "t_pm_sheet")]
        [InlineData("YXAppService", "t_pm_sheet")]
        [InlineData("ReturnGuideAppService", "t_pm_sheet")]
        [InlineData("ZOAppService", "t_zm_sheet")]
        public void SheetIsSavedWithItemsByCodeReadBackChangedAndApproved(string service, string table)
        {
            // The sheet type is the service's first two letters, so PIAppService gives PI and
            // YXAppService gives YX, except ReturnGuideAppService, whose sheets are asserted as
            // RO.
            string type = service == "ReturnGuideAppService" ? "RO" : service.Substring(0, 2);
            JToken apple = Item(service, _apple);
            Assert.Equal(10m, (decimal)apple["price"]);
            JToken pear = Item(service, _pear);

            // A master with no sheet number makes a new sheet: one apple line of 2 at 10, so
            // sub_amt is 20, with no added or deleted lists.
            JObject saved = Call(service, "SaveSheet", SaveArgs(Master(null), new JArray(Line(apple, 2, 0)), null, null));
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The new number starts with the type and the store, for example PI8417.
            Assert.StartsWith(type + _branch, sheetNo);
            Assert.Equal(type, ((string)TestDb.Scalar("SELECT trans_no FROM " + table + "_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            // The master amount is the single line's 2 × 10.
            Assert.Equal(20m, SheetAmount(table, sheetNo));

            // PI, RO and ZO read their lines with their own query (the item, place, stock and licence columns)
            JObject args = new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true, ["total"] = 0 };
            if (service == "PIAppService" || service == "ROAppService" || service == "ZOAppService")
            {
                args["dicParams"] = new JObject { ["branchNo"] = _branch };
                args["branchNo"] = _branch;
            }
            JObject read = Call(service, "GetDetails", args);
            Assert.Equal(1, (int)read["out"]["total"]);
            Assert.Equal(_apple, (string)read["result"][0]["item_no"]);
            // The stored apple line's flow_id, which the next save needs in order to name that
            // line as deleted.
            decimal appleFlow = (decimal)read["result"][0]["flow_id"];

            JObject pearLine = Line(pear, 3, 0);
            // The change sends the full new set (pear alone), pear again as added, and apple with
            // its stored flow_id as deleted. The checks that follow expect only pear to remain, at
            // 3 × 8 = 24.
            JObject updated = Call(service, "SaveSheet", SaveArgs(Master(sheetNo), new JArray(pearLine), new JArray(pearLine), new JArray(Line(apple, 2, appleFlow))));
            Assert.Equal("", (string)updated["out"]["err"]);
            DataTable lines = Lines(table, sheetNo);
            Assert.Equal(1, lines.Rows.Count);
            Assert.Equal(_pear, ((string)lines.Rows[0]["item_no"]).Trim());
            Assert.Equal(24m, SheetAmount(table, sheetNo));

            // Approval gets the pear line with the flow_id it was stored under, read from the
            // detail table.
            JObject approved = Call(service, "ApproveSheet", new JObject
            {
                ["mstDTO"] = Master(sheetNo), ["detDTOs"] = new JArray(Line(pear, 3, Convert.ToDecimal(lines.Rows[0]["flow_id"]))),
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "pur test store", ["err"] = ""
            });
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.True((bool)approved["result"]["isApproved"]);
            // The approver is recorded in confirm_man; both columns are trimmed so that any
            // trailing padding in the stored values does not affect the compare.
            DataTable stored = TestDb.Table("SELECT approve_flag, confirm_man FROM " + table + "_master WHERE sheet_no = @n", "@n", sheetNo);
            Assert.Equal("1", ((string)stored.Rows[0]["approve_flag"]).Trim());
            Assert.Equal("1001", ((string)stored.Rows[0]["confirm_man"]).Trim());
        }

        [Fact]
        public void BundleOnAPurchaseComesInAsItsComponentsAtTheSameAmount()
        {
            // The bundle's code reuses the key, for example PB417.
            string bundle = "PB" + _apple.Substring(2);
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, combine_sta, main_supcust, purchase_tax) VALUES (@b, 'fruit box', @b, 26, 40, '1', '1', @s, 0.13)",
                "@b", bundle, "@s", _supplier);
            // One bundle holds 1 apple and 2 pears, which at purchase prices cost 10 + 2 × 8 = 26,
            // the bundle's own price.
            TestDb.Exec("INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES (@b, @a, 1), (@b, @p, 2)", "@b", bundle, "@a", _apple, "@p", _pear);
            // Three bundles at 26 make 78.
            JObject line = new JObject { ["flow_id"] = 0, ["item_no"] = bundle, ["real_qty"] = 3, ["price"] = 26, ["sub_amt"] = 78 };
            JObject saved = Call("PIAppService", "SaveSheet", SaveArgs(Master(null), new JArray(line), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The save still returns a sheet number, while err names the bundle.
            Assert.Contains(bundle, (string)saved["out"]["err"]);

            // Lines are read in row_id order, so apple, listed first among the components, comes
            // first.
            DataTable lines = TestDb.Table("SELECT item_no, real_qty, valid_price, sub_amt FROM t_pm_sheet_detail WHERE sheet_no = @n ORDER BY row_id", "@n", sheetNo);
            Assert.Equal(2, lines.Rows.Count);
            Assert.Equal(_apple, ((string)lines.Rows[0]["item_no"]).Trim());
            Assert.Equal(3m, Convert.ToDecimal(lines.Rows[0]["real_qty"]));
            // 3 bundles × 1 apple = 3 apples at 10, which is 30.
            Assert.Equal(30m, Convert.ToDecimal(lines.Rows[0]["sub_amt"]));
            Assert.Equal(_pear, ((string)lines.Rows[1]["item_no"]).Trim());
            Assert.Equal(6m, Convert.ToDecimal(lines.Rows[1]["real_qty"]));
            Assert.Equal(8m, Convert.ToDecimal(lines.Rows[1]["valid_price"]));
            // 3 bundles × 2 pears = 6 pears at 8, which is 48, and 30 + 48 = 78, the amount of the
            // bundle line.
            Assert.Equal(48m, Convert.ToDecimal(lines.Rows[1]["sub_amt"]));
            Assert.Equal(78m, SheetAmount("t_pm_sheet", sheetNo));
            // Only the bundle item is removed here; its component rows go in Dispose.
            TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no = @b", "@b", bundle);
        }

        [Fact]
        public void PurchaseTakesItsLinesFromAFileAndItsLicencesAndPrintsItsSlip()
        {
            // The file name carries the apple code, so each run's key gives its own file.
            string file = Path.Combine(Path.GetTempPath(), "pur_import_" + _apple + ".txt");
            // A tab-separated file with a header row and three rows; NOSUCH matches no item.
            File.WriteAllText(file, "code\tqty\n" + _apple + "\t4\n" + _pear + "\t2\nNOSUCH\t1\n");
            // Maps the file's header names onto the line fields item_no and real_qty.
            var maps = new JArray(new JObject { ["source"] = "code", ["dest"] = "item_no" }, new JObject { ["source"] = "qty", ["dest"] = "real_qty" });
            JObject imported = Call("PIAppService", "GetImportData", new JObject
            {
                ["filePath"] = file, ["hasColumnHeader"] = true, ["columnMaps"] = maps, ["stockNo"] = _branch,
                ["dicQueryParams"] = new JObject { ["branchNo"] = _branch, ["supplyNo"] = _supplier }, ["currentOperId"] = "1001", ["currentBranchNo"] = _branch,
                ["lstInvalidItemNo"] = null, ["invailditems"] = "", ["serverMapPath"] = null, ["txtFilePath"] = ""
            });
            // The file is sent by path, so it must exist until GetImportData returns; it is
            // removed straight after.
            File.Delete(file);
            JArray lines = (JArray)imported["result"];
            // The unknown code yields no line, and the two known codes keep the file's order.
            Assert.Equal(new[] { _apple, _pear }, lines.Select(l => (string)l["item_no"]).ToArray());
            Assert.Equal(4m, (decimal)lines[0]["real_qty"]);
            // The price is not in the file; it comes from the item's purchase price.
            Assert.Equal(10m, (decimal)lines[0]["price"]);
            // The unknown code comes back in lstInvalidItemNo.
            Assert.Equal(new[] { "NOSUCH" }, imported["out"]["lstInvalidItemNo"].Select(c => (string)c).ToArray());

            // Saves the imported lines, 4 apples and 2 pears, with Line reading the code and price
            // from the imported tokens.
            JObject saved = Call("PIAppService", "SaveSheet", SaveArgs(Master(null), new JArray(Line(lines[0], 4, 0), Line(lines[1], 2, 0)), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The branch and supplier names are added to the master only for the printed slip.
            JObject master = Master(sheetNo);
            master["branch_name"] = "pur test store";
            master["sup_name"] = "pur test supplier";
            JObject read = Call("PIAppService", "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true, ["total"] = 0 });
            // The slip text is built from the master and the lines just read back; it must hold
            // the slip heading, the sheet number and the pear code.
            string slip = (string)Call("PIAppService", "CreateBluetoothPrintContent", new JObject { ["master"] = master, ["details"] = read["result"] })["result"];
            Assert.Contains("采购收货单", slip);
            Assert.Contains(sheetNo, slip);
            Assert.Contains(_pear, slip);

            // the item's licence goes under the site's ExportFiles/Licence and is noted on its lines
            string licence = Path.Combine(Path.GetTempPath(), "licence_" + _apple + ".jpg");
            File.WriteAllBytes(licence, new byte[] { 1, 2, 3 });
            // SiteFile finds the site folder holding Web.config, and the licence folder under it
            // is sent as serverMapPath.
            string licenceDir = Path.Combine(Path.GetDirectoryName(SiteFile("Web.config")), "ExportFiles", "Licence");
            JObject stored = Call("PIAppService", "ImportLicence", new JObject
            {
                ["filePath"] = licence, ["fileExtension"] = ".jpg", ["sheetNo"] = sheetNo, ["dicQueryParams"] = new JObject { ["item_no"] = _apple, ["item_barcode"] = "" },
                ["currentOperId"] = "1001", ["currentBranchNo"] = _branch, ["total"] = 0, ["txtFilePath"] = "", ["serverMapPath"] = licenceDir, ["err"] = ""
            });
            File.Delete(licence);
            Assert.True((bool)stored["result"], (string)stored["out"]["err"]);
            // For sheet PI8417… and item PA417 this gives Licence_PI8417…_PA417_.jpg.
            string name = "Licence_" + sheetNo + "_" + _apple + "_.jpg";
            // The returned path is compared character for character, separators included.
            Assert.Equal(@"ExportFiles\Licence/" + name, (string)stored["out"]["txtFilePath"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(licenceDir, name)));
            // The stored copy is removed before the database check, so a failing check does not
            // leave it behind.
            File.Delete(Path.Combine(licenceDir, name));
            // The apple line's licence_info holds just the file name.
            Assert.Equal(name, ((string)TestDb.Scalar("SELECT licence_info FROM t_pm_sheet_detail WHERE sheet_no = @n AND item_no = @a", "@n", sheetNo, "@a", _apple)).Trim());

            // an open sheet is deleted with its lines
            JObject deleted = Call("PIAppService", "DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "1001", ["branchNo"] = _branch, ["err"] = "" });
            // Success means DeleteSheet returned true and no detail rows are left; Dispose removes
            // any remaining master row by branch.
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_pm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo)));
        }

        [Fact]
        public void ApprovedPurchaseOrderIsStopped()
        {
            JToken apple = Item("POAppService", _apple);
            // A purchase order of 5 apples is saved, approved and then stopped.
            JObject saved = Call("POAppService", "SaveSheet", SaveArgs(Master(null), new JArray(Line(apple, 5, 0)), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            DataTable lines = Lines("t_pm_sheet", sheetNo);
            // The same arguments object is posted to ApproveSheet and then to StopSheet.
            JObject args = new JObject
            {
                ["mstDTO"] = Master(sheetNo), ["detDTOs"] = new JArray(Line(apple, 5, Convert.ToDecimal(lines.Rows[0]["flow_id"]))),
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "pur test store", ["err"] = ""
            };
            Assert.Equal("", (string)Call("POAppService", "ApproveSheet", args)["out"]["err"]);
            JObject stopped = Call("POAppService", "StopSheet", args);
            Assert.Equal("", (string)stopped["out"]["err"]);
            // Stopping leaves order_status 5 on the master.
            Assert.Equal("5", ((string)TestDb.Scalar("SELECT order_status FROM t_pm_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
        }

        [Fact]
        public void ApprovedDirectDeliveryOrderIsPickedAndItsLinesTakenIntoANewOne()
        {
            JToken apple = Item("ZOAppService", _apple);
            JObject saved = Call("ZOAppService", "SaveSheet", SaveArgs(Master(null), new JArray(Line(apple, 5, 0)), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The stored line's flow_id is read so the approval can name it.
            DataTable lines = Lines("t_zm_sheet", sheetNo);
            Assert.Equal("", (string)Call("ZOAppService", "ApproveSheet", new JObject
            {
                ["mstDTO"] = Master(sheetNo), ["detDTOs"] = new JArray(Line(apple, 5, Convert.ToDecimal(lines.Rows[0]["flow_id"]))),
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "pur test store", ["err"] = ""
            })["out"]["err"]);

            // Searching by the sheet number finds just the approved sheet, with the store and
            // supplier names of the rows the constructor seeded.
            JObject picked = Call("ZOAppService", "QuerySheetNoList", new JObject
            {
                ["sheetType"] = "ZO", ["loginBranchNo"] = _branch, ["tradeType"] = "0", ["query"] = sheetNo, ["orderBy"] = null, ["asc"] = true,
                ["pageIndex"] = 1, ["pageSize"] = 20, ["total"] = 0
            });
            Assert.Equal(1, (int)picked["out"]["total"]);
            Assert.Equal(sheetNo, (string)picked["result"][0]["sheet_no"]);
            Assert.Equal("pur test store", (string)picked["result"][0]["branch_name"]);
            Assert.Equal("pur test supplier", (string)picked["result"][0]["supply_name"]);

            // Takes the approved sheet's lines into a new sheet for the same store.
            JObject taken = Call("ZOAppService", "ImportVoucherOrderDetailsForZO", new JObject
            {
                ["voucherNo"] = sheetNo, ["curBranchNo"] = _branch, ["inBranchNo"] = _branch, ["outBranchNo"] = "", ["pageIndex"] = 1, ["pageSize"] = 20, ["total"] = 0
            });
            JToken line = taken["result"][0];
            Assert.Equal(_apple, (string)line["item_no"]);
            Assert.Equal(5m, (decimal)line["real_qty"]);
            // flow_id 0 marks the line as not yet saved, the same value Line uses for new lines.
            Assert.Equal(0m, (decimal)line["flow_id"]);
            // The 5 in stock comes from the constructor's stock row, independent of the ordered 5.
            Assert.Equal(5m, (decimal)line["stock_qty"]);
        }

        [Fact]
        public void ReturnPaidInTwoPartsKeepsBothPayments()
        {
            // A fixed number, for example RO8417PAY, inserted directly as an approved return of
            // 100 with nothing paid yet.
            string sheetNo = "RO" + _branch + "PAY";
            TestDb.Exec("INSERT INTO t_pm_sheet_master (sheet_no, trans_no, branch_no, supcust_no, approve_flag, sheet_amt, paid_amt, oper_id) VALUES (@n, 'RO', @b, @s, '1', 100, 0, '1001')",
                "@n", sheetNo, "@b", _branch, "@s", _supplier);
            try
            {
                // Two payments of 50; each must succeed and echo its own amount in payMoney, and
                // paid_amt must end at 50 + 50 = 100.
                foreach (decimal part in new[] { 50m, 50m })
                {
                    JObject paid = Call("ROAppService", "PayMoneyAfterApprove", new JObject
                    {
                        ["sheet_no"] = sheetNo, ["pay_type"] = "0", ["pay_way"] = "1", ["pay_money"] = part, ["operId"] = "1001", ["err"] = "", ["payMoney"] = 0
                    });
                    Assert.True((bool)paid["result"], (string)paid["out"]["err"]);
                    Assert.Equal(part, (decimal)paid["out"]["payMoney"]);
                }
                Assert.Equal(100m, Convert.ToDecimal(TestDb.Scalar("SELECT paid_amt FROM t_pm_sheet_master WHERE sheet_no = @n", "@n", sheetNo)));
            }
            finally
            {
                // The payment masters are found through the detail rows, so they are deleted
                // first; the return's master goes in Dispose by branch.
                TestDb.Exec("DELETE FROM t_fm_recpay_gx_master WHERE sheet_no IN (SELECT sheet_no FROM t_fm_recpay_detail WHERE voucher_no = @n)", "@n", sheetNo);
                TestDb.Exec("DELETE FROM t_fm_recpay_detail WHERE voucher_no = @n", "@n", sheetNo);
            }
        }

        [Theory]
        [InlineData("ROAppService")]
        [InlineData("PIAppService")]
        public void LineIsReadOnceWhenItsPlaceNumberIsAlsoUsedInAnotherBranch(string service)
        {
            // The place code reuses the store code, for example PL8417, and the second branch
            // swaps the leading 8 for 9, giving 9417.
            string place = "PL" + _branch, other = "9" + _branch.Substring(1);
            // Two place rows share one number in two branches under different names.
            TestDb.Exec("INSERT INTO t_bd_item_place (branch_no, place_no, place_name, status) VALUES (@b, @p, 'shelf here', '0'), (@o, @p, 'shelf there', '0')",
                "@b", _branch, "@o", other, "@p", place);
            // Apple's stock target in the test store points at that place number.
            TestDb.Exec("INSERT INTO t_im_stock_target (branch_no, item_no, place_no) VALUES (@b, @a, @p)", "@b", _branch, "@a", _apple, "@p", place);
            try
            {
                JToken apple = Item(service, _apple);
                string sheetNo = (string)Call(service, "SaveSheet", SaveArgs(Master(null), new JArray(Line(apple, 2, 0)), null, null))["result"]["sheet_no"];
                JObject read = Call(service, "GetDetails", new JObject
                {
                    ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true, ["total"] = 0,
                    ["dicParams"] = new JObject { ["branchNo"] = _branch }, ["branchNo"] = _branch
                });
                // With two place rows under one number, exactly one line named "shelf here" shows
                // the place was matched within the store.
                JToken line = Assert.Single((JArray)read["result"]);
                Assert.Equal(place, (string)line["place_no"]);
                Assert.Equal("shelf here", (string)line["place_name"]);
            }
            finally
            {
                // Removes the stock target and both place rows, whichever branch each belongs to.
                TestDb.Exec("DELETE FROM t_im_stock_target WHERE branch_no = @b", "@b", _branch);
                TestDb.Exec("DELETE FROM t_bd_item_place WHERE place_no = @p", "@p", place);
            }
        }

        /// <summary>With po_auto_calc_price on, a purchase line amount off price × quantity is set back to the product.</summary>
        [Fact]
        public void PurchaseLineAmountOffThePriceIsStoredAsPriceTimesQuantity()
        {
            // The system setting exists only for this test and is deleted in finally.
            TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('po_auto_calc_price', '1')");
            try
            {
                JObject line = Line(Item("PIAppService", _apple), 3, 0);
                // The line is 3 apples at 10, which makes 30, but it is sent with 31.
                line["sub_amt"] = 31;
                string sheetNo = (string)Call("PIAppService", "SaveSheet", SaveArgs(Master(null), new JArray(line), null, null))["result"]["sheet_no"];
                // The stored amount is 10 × 3 = 30, not the 31 that was sent.
                Assert.Equal(30m, Convert.ToDecimal(Lines("t_pm_sheet", sheetNo).Rows[0]["sub_amt"]));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'po_auto_calc_price'");
            }
        }

        /// <summary>A file of the site (web/).</summary>
        private static string SiteFile(string name)
        {
            // Walks up from the test's base folder until a folder holds web/Web.config. The
            // TrimEnd makes GetDirectoryName go up a level when the path ends in a slash.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web", "Web.config"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "web", name);
        }

        private JToken Item(string service, string code)
        {
            // An exact match on the code, limited to the store and supplier; result is the match
            // count and the item comes back in out.itemDTO.
            JObject items = Call(service, "GetItems", new JObject
            {
                ["stockNo"] = _branch,
                ["queryParams"] = new JObject { ["itemNo"] = code, ["isItemExactMatch"] = true, ["branchNo"] = _branch, ["supplyNo"] = _supplier },
                ["curOperId"] = "1001", ["curBranchNo"] = _branch, ["msg"] = ""
            });
            // Exactly one match is required, and the whole answer is shown if not.
            Assert.True(1 == (int)items["result"], items.ToString());
            Assert.Equal(code, (string)items["out"]["itemDTO"]["item_no"]);
            return items["out"]["itemDTO"];
        }

        private JObject Master(string sheetNo)
        {
            // A null sheet number makes SaveSheet create a sheet; valid_date is three days ahead
            // in yyyy-MM-dd.
            return new JObject { ["sheet_no"] = sheetNo, ["branch_no"] = _branch, ["sup_no"] = _supplier, ["valid_date"] = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") };
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // Every call is under module Pur as operator 1001 of the test's store.
            HttpStatusCode status = _web.Post("api/Pur/" + service + "/" + method, args.ToString(), out answer, "1001", _branch);
            Assert.True(status == HttpStatusCode.OK, answer);
            // Returns the whole answer, so callers read both result and out.
            return JObject.Parse(answer);
        }

        private JObject SaveArgs(JObject master, JArray lines, JArray added, JArray deleted)
        {
            // updatedDetDTOs is always null, so each change is sent as added and deleted lines
            // alongside the full set in detDTOs.
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = added, ["deletedDetDTOs"] = deleted, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "pur test store", ["err"] = ""
            };
        }

        private static JObject Line(JToken item, decimal qty, decimal flowId)
        {
            decimal price = (decimal)item["price"];
            // order_qty equals real_qty and sub_amt is price × quantity, so pear at 8 with
            // quantity 3 gives 24.
            return new JObject { ["flow_id"] = flowId, ["item_no"] = item["item_no"], ["real_qty"] = qty, ["order_qty"] = qty, ["price"] = price, ["sub_amt"] = price * qty };
        }

        private static decimal SheetAmount(string table, string sheetNo)
        {
            // The prefix is completed here, so t_pm_sheet reads t_pm_sheet_master.
            return Convert.ToDecimal(TestDb.Scalar("SELECT sheet_amt FROM " + table + "_master WHERE sheet_no = @n", "@n", sheetNo));
        }

        private static DataTable Lines(string table, string sheetNo)
        {
            // Lines come back in flow_id order, so Rows[0] is the earliest stored line.
            return TestDb.Table("SELECT flow_id, item_no, real_qty, valid_price, sub_amt FROM " + table + "_detail WHERE sheet_no = @n ORDER BY flow_id", "@n", sheetNo);
        }
    }
}
