// The sheet-line exports of the pricing sheets (Prc DM and PDelivery, Pur PF) and the purchase sheets' import of an
// item-code file (PurchaseBusinessAppService through PO) through the program's handler, on the store E201, the
// supplier E2S1 and the item E2I1 the test makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.GARRITIX;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Pur
{
    /// <summary>
    /// Shares the web collection's fixture with the other sheet tests, so these calls don't run
    /// alongside theirs.
    /// </summary>
    [Collection("web")]
    public class PurExportTests : IDisposable
    {
        /// <summary>
        /// All rows the constructor inserts and Dispose deletes hang on these codes. The JSON in
        /// Sheets writes E201, E2S1 and E2I1 literally, so those literals must match them.
        /// </summary>
        private const string Branch = "E201", Supplier = "E2S1", Item = "E2I1";
        private readonly WebHostFixture _web;

        public PurExportTests(WebHostFixture web)
        {
            _web = web;
            // Clears leftovers first so the inserts start with none of these codes present.
            Dispose();
            // The trailing arguments pair each SQL parameter name with its value.
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_header, trade_type) VALUES (@b, 'E2 store', '0000', '0')", "@b", Branch);
            TestDb.Exec("INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES (@s, 'E2 supplier', 'S')", "@s", Supplier);
            // The item names the supplier as main_supcust and has a price of 10, which the import
            // test expects back as the line price. Its class E2 and brand E2B are inserted next.
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, item_stock, sale_flag, combine_sta, unit_no, main_supcust, purchase_tax, purchase_spec, item_clsno, item_brand)" +
                        " VALUES (@a, 'E2 apple', @a, 10, 15, '1', '1', '0', '0', 'kg', @s, 0.13, 1, 'E2', 'E2B')", "@a", Item, "@s", Supplier);
            TestDb.Exec("INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('E2', 'E2 class'); INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('E2B', 'E2 brand')");
        }

        public void Dispose()
        {
            // The three prefixes build the DM, PF and PD table names; PD holds the delivery sheets
            // whose numbers start with ZZ. Each sheet's detail rows are found through its master,
            // so the details are deleted first.
            foreach (string t in new[] { "dm", "pf", "pd" })
            {
                TestDb.Exec("DELETE FROM t_" + t + "_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_" + t + "_sheet_master WHERE branch_no = @b)", "@b", Branch);
                // Only the promotion sheet has a branch table, and it is cleared by branch code
                // directly.
                if (t == "dm") TestDb.Exec("DELETE FROM t_dm_sheet_branch WHERE branch_no = @b", "@b", Branch);
                TestDb.Exec("DELETE FROM t_" + t + "_sheet_master WHERE branch_no = @b", "@b", Branch);
            }
            TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no = @a", "@a", Item);
            TestDb.Exec("DELETE FROM t_bd_item_cls WHERE item_clsno = 'E2'; DELETE FROM t_bd_item_brand WHERE item_brand = 'E2B'");
            TestDb.Exec("DELETE FROM t_bd_supcust_info WHERE supcust_no = @s", "@s", Supplier);
            TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = @b", "@b", Branch);
        }

        /// <summary>Module, service, sheet prefix, the master and line the screen fills, a column of the export and its value.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // Each row follows the theory's parameter order. The expected value is the one the
            // line JSON sets for the named column, for example spec_saleprice 12 on the DM line.
            // The delivery sheet's numbers start with ZZ.
            return new List<object[]>
            {
                new object[] { "Prc", "DMAppService", "DM", "{\"branch_no\":\"E201\",\"vip_type\":\"ALL\",\"start_date\":\"2019-05-01\",\"end_date\":\"2019-05-31\"}",
                    "{\"item_no\":\"E2I1\",\"old_price\":15,\"spec_saleprice\":12,\"limit_qty\":0,\"pre_saleqty\":10,\"rate_flag\":\"不启用\"}", "spec_saleprice", 12m },
                new object[] { "Prc", "PDeliveryAppService", "ZZ", "{\"branch_list\":\"E201\",\"start_date\":\"2019-05-01\",\"end_date\":\"2019-05-31\"}",
                    "{\"item_no\":\"E2I1\",\"scheme_price\":11,\"plan_scheme_price\":12,\"diff_price\":1}", "plan_scheme_price", 12m },
                new object[] { "Pur", "PFAppService", "PF", "{\"branch_list\":\"E201\",\"sup_no\":\"E2S1\",\"dm_flag\":\"1\",\"start_date\":\"2019-05-01\",\"end_date\":\"2019-05-31\"}",
                    "{\"item_no\":\"E2I1\",\"old_price\":10,\"new_price\":9,\"old_saleprice\":15,\"spec_saleprice\":13}", "new_price", 9m },
            };
        }

        /// <summary>A saved sheet's lines go to an .xls file under ExportFiles named after the sheet, item code first.</summary>
        [Theory]
        [MemberData(nameof(Sheets))]
        public void The_lines_of_a_pricing_sheet_are_exported_to_a_file(string module, string service, string prefix, string master, string line, string column, decimal value)
        {
            JObject detail = JObject.Parse(line);
            // Every saved line carries flow_id 0, which the line JSON leaves out.
            detail["flow_id"] = 0;
            JObject saved = SheetLineExport.Call(_web, module, service, "SaveSheet", new JObject
            {
                ["mstDTO"] = JObject.Parse(master), ["detDTOs"] = new JArray(detail), ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch, ["branchName"] = "E2 store", ["err"] = ""
            }, Branch);
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // For example, a DM sheet at E201 starts with DME201.
            Assert.StartsWith(prefix + Branch, sheetNo);
            string file;
            // Export returns the file's rows, each a dictionary from header to cell text, and
            // returns the file path through out.
            List<Dictionary<string, string>> rows = SheetLineExport.Export(_web, module, service, sheetNo, Branch, out file);
            // The finally deletes the file even when an assertion fails.
            try
            {
                Assert.Equal(Garritix.SiteFile("ExportFiles"), Path.GetDirectoryName(file));
                Assert.StartsWith(sheetNo + "_ItemDetails_", Path.GetFileName(file));
                // Single also checks that the one saved line gave exactly one row.
                Dictionary<string, string> row = rows.Single();
                Assert.Equal("item_no", row.Keys.First());
                Assert.Equal(Item, row["item_no"]);
                // The cell text is parsed back to a decimal, so 12 and 12.00 both match.
                Assert.Equal(value, decimal.Parse(row[column]));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The purchase order's import of an item-code file (.xls with the header item_no, real_qty): the known code becomes a
        /// line priced for the supplier, rows of one code add up, an unknown code goes to a file under ExportFiles.
        /// </summary>
        [Fact]
        public void A_purchase_order_imports_an_item_code_file()
        {
            string file = Path.Combine(Path.GetTempPath(), "E2-po-import.xls");
            var book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("items");
            // A header plus three rows, all written as text: E2I1 with 4, the unknown E2NOPE with
            // 1, and E2I1 again with 2.
            string[][] cells = { new[] { "item_no", "real_qty" }, new[] { Item, "4" }, new[] { "E2NOPE", "1" }, new[] { Item, "2" } };
            for (int r = 0; r < cells.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < 2; c++) row.CreateCell(c).SetCellValue(cells[r][c]);
            }
            // The stream is closed before the import opens the file.
            using (var stream = File.Create(file)) book.Write(stream);
            JObject answer;
            // The temporary file is deleted whether or not the call throws.
            try
            {
                answer = SheetLineExport.Call(_web, "Pur", "POAppService", "GetImportNo", new JObject
                {
                    ["filePath"] = file, ["fileExtension"] = ".xls", ["stockNo"] = Branch,
                    ["dicQueryParams"] = new JObject { ["branchNo"] = Branch, ["supplyNo"] = Supplier }, ["currentOperId"] = "1001", ["currentBranchNo"] = Branch,
                    ["total"] = 0, ["txtFilePath"] = "", ["serverMapPath"] = Garritix.SiteFile("ExportFiles"), ["hasHeadCol"] = false, ["invailditems"] = ""
                }, Branch);
            }
            finally
            {
                File.Delete(file);
            }
            // hasHeadCol is sent as false and comes back true for this file's header row.
            Assert.True((bool)answer["out"]["hasHeadCol"]);
            // The total of 3 counts the data rows without the header, the unknown code included.
            Assert.Equal(3, (int)answer["out"]["total"]);
            // One line remains: E2NOPE is left out and the two E2I1 rows become one.
            JToken line = ((JArray)answer["result"]).Single();
            Assert.Equal(Item, (string)line["item_no"]);
            Assert.Equal("E2 apple", (string)line["item_name"]);
            // The quantities of the two E2I1 rows add up: 4 + 2 = 6.
            Assert.Equal(6m, (decimal)line["real_qty"]);
            // 10 is the price column the constructor set for the item.
            Assert.Equal(10m, (decimal)line["price"]);
            // txtFilePath comes back as a name that SiteFile turns into a full path; that file
            // lists the unknown code.
            string invalid = Garritix.SiteFile((string)answer["out"]["txtFilePath"]);
            Assert.Contains("E2NOPE", SheetLineExport.Cells(invalid));
            File.Delete(invalid);
        }
    }
}
