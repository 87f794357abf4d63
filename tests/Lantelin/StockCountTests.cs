// The stock-count sheet DC of store TL01 through the program's handler: a count is saved against a count
// record, its bundles counted as their components; changed to another record (the first is released, the new
// one quoted); read back, approved and printed for a Bluetooth printer; a second count is deleted and frees its
// record; a count without its count batch is refused.
using System;
using System.Data;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Lantelin
{
    /// <summary>
    /// Joins the xUnit "web" collection, so these tests don't run in parallel with that
    /// collection's other classes, and they get its WebHostFixture through the constructor.
    /// </summary>
    [Collection("web")]
    public class StockCountTests : IDisposable
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit builds the class anew for each test, so the seed and the two count records are set
        /// up before every test. Both records start approved and not quoted, and the first test
        /// moves a count from TLYP1 to TLYP2.
        /// </summary>
        public StockCountTests(WebHostFixture web)
        {
            _web = web;
            LantelinSeed.Items();
            TestDb.Exec("INSERT INTO t_im_checkrecord_master (sheet_no, branch_no, trans_no, approve_flag, is_quote) VALUES ('TLYP1', 'TL01', 'YP', '1', '0'), ('TLYP2', 'TL01', 'YP', '1', '0')");
        }

        public void Dispose()
        {
            LantelinSeed.Drop();
        }

        /// <summary>
        /// Every call goes to the DC service as operator 1001 at the seed store. The answer's
        /// "result" holds the return value, and "out" holds the out parameters such as err and
        /// total.
        /// </summary>
        private JObject Call(string method, JObject args)
        {
            return Api.Call(_web, "Lantelin/DCAppService/" + method, args, "1001", LantelinSeed.Store);
        }

        /// <summary>
        /// Builds the sheet header: voucher_no is the count record the sheet is counted against,
        /// and check_no is the count batch. Without sheetNo, SaveSheet makes and numbers a new
        /// sheet; with it, the existing sheet is changed. A null checkNo drives the refusal in the
        /// last test.
        /// </summary>
        private static JObject Master(string voucherNo, string sheetNo = null, string checkNo = "TLPD1")
        {
            var master = new JObject { ["branch_no"] = LantelinSeed.Store, ["check_no"] = checkNo, ["check_cls"] = "1", ["voucher_no"] = voucherNo, ["memo"] = "月盘" };
            if (sheetNo != null)
                master["sheet_no"] = sheetNo;
            return master;
        }

        /// <summary>
        /// A flowId of 0 marks a new line. Passing the flow_id read back from GetDetails lets a
        /// save change that stored row instead of adding one.
        /// </summary>
        private static JObject Line(string item, decimal counted, decimal cost, decimal salePrice, decimal stock, decimal flowId = 0)
        {
            return new JObject { ["flow_id"] = flowId, ["item_no"] = item, ["real_qty"] = counted, ["cost_price"] = cost, ["sale_price"] = salePrice, ["stock_qty"] = stock };
        }

        /// <summary>
        /// detDTOs carries every line sent; when a sheet is changed, the changed lines go in
        /// updatedDetDTOs as well. The service writes its message back into out.err.
        /// </summary>
        private static JObject Save(JObject master, JArray lines, JArray updated = null)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = updated,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = LantelinSeed.Store, ["branchName"] = "后厨店", ["err"] = ""
            };
        }

        /// <summary>
        /// Lists the test's records now marked quoted, sorted and comma-joined: "" when none,
        /// "TLYP1,TLYP2" when both. Trim drops any trailing spaces the column gives back.
        /// </summary>
        private static string Quoted()
        {
            return string.Join(",", TestDb.Table("SELECT sheet_no FROM t_im_checkrecord_master WHERE sheet_no LIKE 'TLYP%' AND is_quote = '1' ORDER BY sheet_no")
                .Rows.Cast<DataRow>().Select(r => ((string)r[0]).Trim()));
        }

        [Fact]
        public void Count_is_saved_against_its_record_moved_to_another_approved_printed_and_a_draft_deleted()
        {
            // The bundle notice comes back in out.err while the sheet is still saved. So for this
            // call err is a warning, and result still carries the new sheet_no.
            JObject saved = Call("SaveSheet", Save(Master("TLYP1"), new JArray(Line("TLR01", 18, 4, 8, 20), Line("TLB01", 2, 10, 20, 0))));
            Assert.Equal("商品[TLB01]是捆绑商品，将被转换成成分商品盘点!", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("DC" + LantelinSeed.Store, sheetNo);
            Assert.Equal("TLYP1", Quoted());

            // 2 bundles are counted as 4 milk and 2 buns at their own prices: 18×8 + 4×3 + 2×5.
            var lines = (JArray)Call("GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 50, ["sort"] = null, ["asc"] = true })["result"];
            // Sorting the "code:qty" strings makes the check independent of row order, and "0.##"
            // turns a stored 4.0000 into "4".
            Assert.Equal(new[] { "TLC01:4", "TLC02:2", "TLR01:18" },
                lines.Select(l => (string)l["item_no"] + ":" + ((decimal)l["real_qty"]).ToString("0.##")).OrderBy(s => s).ToArray());
            // The total is read from the table, so the sheet total is checked as SaveSheet stored
            // it.
            Assert.Equal(166m, Convert.ToDecimal(TestDb.Scalar("SELECT sheet_amt FROM t_im_check_master WHERE sheet_no = @n", "@n", sheetNo)));

            decimal breadFlow = (decimal)lines.Single(l => (string)l["item_no"] == "TLR01")["flow_id"];
            JObject bread = Line("TLR01", 17, 4, 8, 20, breadFlow);
            // Giving the sheet number with voucher TLYP2 changes the existing sheet. Bread goes in
            // both lists with its flow_id, so its stored row is set from 18 to 17.
            JObject moved = Call("SaveSheet", Save(Master("TLYP2", sheetNo), new JArray(bread), new JArray(bread)));
            Assert.Equal("", (string)moved["out"]["err"]);
            Assert.Equal("TLYP2", Quoted());
            Assert.Equal(17m, Convert.ToDecimal(TestDb.Scalar("SELECT real_qty FROM t_im_check_detail WHERE flow_id = @f", "@f", breadFlow)));

            JObject approved = Call("ApproveSheet", new JObject
            {
                ["mstDTO"] = Master("TLYP2", sheetNo), ["detDTOs"] = new JArray(bread), ["operId"] = "1001", ["operName"] = "admin",
                ["branchNo"] = LantelinSeed.Store, ["branchName"] = "后厨店", ["err"] = ""
            });
            // The err message is passed as the assertion message, so a refused approval shows why.
            Assert.True((bool)approved["result"]["isApproved"], (string)approved["out"]["err"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_im_check_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());

            // The print call is given the master and detail here. Its text is expected to hold
            // "No:" with the sheet number, and the line as code and name joined by a slash.
            string print = (string)Call("CreateBluetoothPrintContent", new JObject
            {
                ["master"] = new JObject { ["sheet_no"] = sheetNo, ["oper_name"] = "admin" },
                ["details"] = new JArray(new JObject { ["item_no"] = "TLR01", ["item_name"] = "吐司", ["real_qty"] = 17 })
            })["result"];
            Assert.Contains("No:" + sheetNo, print);
            Assert.Contains("TLR01/吐司", print);

            // TLYP1 was freed by the move, so a new sheet can be counted against it; both records
            // are then quoted.
            string draft = (string)Call("SaveSheet", Save(Master("TLYP1"), new JArray(Line("TLC01", 1, 2, 3, 0))))["result"]["sheet_no"];
            Assert.Equal("TLYP1,TLYP2", Quoted());
            // Deleting the draft returns true, frees TLYP1 again and leaves no detail rows for it.
            JObject deleted = Call("DeleteSheet", new JObject { ["sheetNo"] = draft, ["operId"] = "1001", ["branchNo"] = LantelinSeed.Store, ["err"] = "" });
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            Assert.Equal("TLYP2", Quoted());
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_check_detail WHERE sheet_no = @n", "@n", draft)));
        }

        /// <summary>The pickers of stores and count records give the whole number of matches for the pager.</summary>
        [Fact]
        public void Store_and_count_record_pickers_count_all_matches()
        {
            // Puts TL01 and TL02 under head office 0000, the loginBranchNo of the query, so both
            // match "TL0". The two extra records for TL01 are unapproved.
            TestDb.Exec("UPDATE t_bd_branch_info SET branch_header = '0000' WHERE branch_no IN ('TL01', 'TL02');"
                + " INSERT INTO t_im_checkrecord_master (sheet_no, branch_no, trans_no, approve_flag, is_quote) VALUES ('TLYP3', 'TL01', 'YP', '0', '0'), ('TLYP4', 'TL01', 'YP', '0', '0')");
            JObject stores = Call("QueryBranches", new JObject
            {
                ["isArea"] = false, ["areaNo"] = "", ["queryParams"] = new JObject { ["query"] = "TL0", ["loginBranchNo"] = "0000" }, ["pageIndex"] = 1, ["pageSize"] = 1
            });
            Assert.Single((JArray)stores["result"]);
            // With pageSize 1 the page holds one row, so a total of 2 shows the count covers
            // matches beyond the page.
            Assert.Equal(2, (int)stores["out"]["total"]);
            JObject records = Call("QuerySheetNoList", new JObject { ["branchNo"] = LantelinSeed.Store, ["query"] = "", ["pageIndex"] = 1, ["pageSize"] = 1 });
            Assert.Single((JArray)records["result"]);
            Assert.Equal(2, (int)records["out"]["total"]);
        }

        /// <summary>Count lines imported from a file of codes and quantities carry the item's sale price.</summary>
        [Fact]
        public void Imported_count_lines_carry_the_sale_price()
        {
            // The file holds one line of code and quantity and no price, so the 8 in sale_price
            // has to come from TLR01's item data.
            string file = Path.Combine(Path.GetTempPath(), "tl_import_no_DC.txt");
            File.WriteAllText(file, "TLR01,7\n");
            try
            {
                JObject answer = Call("GetImportNo", new JObject
                {
                    ["filePath"] = file, ["fileExtension"] = ".txt", ["stockNo"] = LantelinSeed.Store, ["dicQueryParams"] = new JObject(),
                    ["currentOperId"] = "1001", ["currentBranchNo"] = LantelinSeed.Store, ["serverMapPath"] = LantelinSeed.ExportDir()
                });
                JToken bread = ((JArray)answer["result"]).Single();
                Assert.Equal(7m, (decimal)bread["real_qty"]);
                Assert.Equal(8m, (decimal?)bread["sale_price"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>A batch-managed item imported by its sub-code keeps the quantity of its batch.</summary>
        [Fact]
        public void Batch_item_imported_by_its_sub_code_keeps_its_quantity()
        {
            // stock_type 'P' makes TLR01 batch-managed for this test. The file's first line names
            // the columns; hasColumnHeader skips that line, and columnMaps ties the columns to the
            // fields.
            TestDb.Exec("UPDATE t_bd_item_info SET stock_type = 'P' WHERE item_no = 'TLR01'");
            string file = Path.Combine(Path.GetTempPath(), "tl_import_batch_DC.txt");
            File.WriteAllText(file, "item_no,item_barcode,real_qty\nTS01,B1,7\n");
            try
            {
                // With importSubId set, the code TS01 is expected to come back as TLR01, with the
                // quantity 7 of its row.
                JObject answer = Call("GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" },
                        new JObject { ["source"] = "item_barcode", ["dest"] = "item_barcode" }, new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" }),
                    ["stockNo"] = LantelinSeed.Store, ["dicQueryParams"] = new JObject { ["branchNo"] = LantelinSeed.Store, ["importSubId"] = true },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = LantelinSeed.Store, ["serverMapPath"] = LantelinSeed.ExportDir()
                });
                JToken bread = ((JArray)answer["result"]).Single();
                Assert.Equal("TLR01", (string)bread["item_no"]);
                Assert.Equal(7m, (decimal?)bread["real_qty"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>The item picker of a class sorts all matches before it cuts the page: by item number downwards, page 1 of 1 row.</summary>
        [Fact]
        public void Item_picker_sorts_before_paging()
        {
            TestDb.Exec("UPDATE t_bd_item_info SET day_clean = '1' WHERE item_no IN ('TLC01', 'TLC02')");
            // Sorted descending by item_no with one row per page, only TLR01 can come back if the
            // class's three matches are sorted before the page is cut.
            JObject answer = Call("LoadSelectItems", new JObject
            {
                ["type"] = "cls", ["id"] = "TLRC", ["stockNo"] = LantelinSeed.Store, ["dicQueryParams"] = new JObject { ["sort"] = "item_no", ["order"] = "desc" },
                ["currentOperId"] = "1001", ["currentBranchNo"] = LantelinSeed.Store, ["pageIndex"] = 1, ["pageSize"] = 1
            });
            Assert.Equal(3, (int)answer["out"]["total"]);
            Assert.Equal("TLR01", (string)((JArray)answer["result"]).Single()["item_no"]);
        }

        [Fact]
        public void Count_without_its_count_batch_is_refused()
        {
            // Both voucher and batch are null here. The expected message is the count-batch one,
            // and result comes back as a JSON null rather than missing.
            JObject refused = Call("SaveSheet", Save(Master(null, checkNo: null), new JArray(Line("TLR01", 18, 4, 8, 20))));
            Assert.Equal(JTokenType.Null, refused["result"].Type);
            Assert.Equal("盘点批号不能为空！", (string)refused["out"]["err"]);
        }
    }
}
