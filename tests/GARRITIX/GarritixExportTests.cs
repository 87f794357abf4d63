// The sheet-line export and the line import of the transfer sheets (src/GARRITIX) through the program's handler.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>
    /// Belongs to the "web" collection, whose fixture supplies the WebHostFixture injected below.
    /// xUnit writes GarritixSeed before this class's first test and disposes it after its last.
    /// </summary>
    [Collection("web")]
    public class GarritixExportTests : IClassFixture<GarritixSeed>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// The host is only held here, not disposed. Its lifetime belongs to the collection
        /// fixture.
        /// </summary>
        public GarritixExportTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>Service, login branch, the master the screen fills, a column of its own export and the value it holds.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // TN is saved at the centre G901. ZI and ZR are saved at the store G902, with G901 as
            // out branch and G9S01 as supplier. The ZR value 60 is sub_amt of Line(6) at the
            // default price 10.
            return new List<object[]>
            {
                new object[] { "TNAppService", "G901", "{\"branch_no\":\"G901\",\"d_branch_no\":\"G902\",\"order_man\":\"1001\"}", "item_name", "九九饼干" },
                new object[] { "ZIAppService", "G902", "{\"branch_no\":\"G902\",\"out_branch_no\":\"G901\",\"sup_no\":\"G9S01\",\"order_man\":\"1001\"}", "item_size", "100g" },
                new object[] { "ZRAppService", "G902", "{\"branch_no\":\"G902\",\"out_branch_no\":\"G901\",\"sup_no\":\"G9S01\",\"order_man\":\"1001\"}", "sub_amt", "60" },
            };
        }

        /// <summary>A saved sheet's lines go to an .xls file under ExportFiles named after the sheet.</summary>
        [Theory]
        [MemberData(nameof(Sheets))]
        public void The_lines_of_a_sheet_are_exported_to_a_file(string service, string branch, string master, string column, string value)
        {
            // Saves a one-line sheet of 6 of item G900001. The same branch is sent in the body and
            // as the login branch.
            JObject saved = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(JObject.Parse(master), new JArray(Garritix.Line(6)), null, branch), branch);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // Export assigns file through its out parameter as soon as the path is known. If an
            // earlier service call fails, file stays null and the cleanup skips the delete.
            string file = null;
            try
            {
                List<Dictionary<string, string>> rows = SheetLineExport.Export(_web, "GARRITIX", service, sheetNo, branch, out file);
                // The written file must sit directly in the site's ExportFiles folder, as located
                // by SiteFile.
                Assert.Equal(Garritix.SiteFile("ExportFiles"), Path.GetDirectoryName(file));
                Assert.Contains(sheetNo + "_ItemDetails_", Path.GetFileName(file));
                // Single throws unless the export holds exactly one data row, the saved line.
                Dictionary<string, string> row = rows.Single();
                Assert.Equal("G900001", row["item_no"]);
                Assert.Equal(6m, decimal.Parse(row["real_qty"]));
                // The failure message lists every column=value pair of the row, so a mismatch
                // shows what the export actually held.
                Assert.True(value == row[column], string.Join(";", row.Select(c => c.Key + "=" + c.Value)));
            }
            finally
            {
                if (file != null) File.Delete(file);
                // The sheet is deleted whether or not the asserts passed, so saved test sheets do
                // not pile up between runs.
                Garritix.Call(_web, service, "DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "1001", ["branchNo"] = branch, ["err"] = "" }, branch);
            }
        }

        /// <summary>The transfer-in sheet's own import: known codes become lines of the branch, an unknown one is listed in a file under ExportFiles.</summary>
        [Fact]
        public void The_transfer_in_sheet_imports_its_lines_from_a_file()
        {
            // A tab-separated file with a header line. G900001 appears twice (5 and 2) and E2NOPE
            // once.
            string file = Path.Combine(Path.GetTempPath(), "E2-zi-import.txt");
            File.WriteAllText(file, "code\tqty\nG900001\t5\nE2NOPE\t1\nG900001\t2\n");
            JObject answer;
            try
            {
                // columnMaps map the file's code and qty headers onto item_no and real_qty.
                // serverMapPath is the folder where the service writes its list of unknown codes.
                answer = Garritix.Call(_web, "ZIAppService", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "code", ["dest"] = "item_no" }, new JObject { ["source"] = "qty", ["dest"] = "real_qty" }),
                    ["stockNo"] = "G902", ["dicQueryParams"] = new JObject { ["branchNo"] = "G902", ["supplyNo"] = "G9S01" }, ["currentOperId"] = "1001",
                    ["currentBranchNo"] = "G902", ["serverMapPath"] = Garritix.SiteFile("ExportFiles")
                }, "G902");
            }
            finally
            {
                // The input file is removed before the asserts run, so a failing assert cannot
                // leave it in the temp folder.
                File.Delete(file);
            }
            // The two G900001 rows come back merged into one line of 5 + 2 = 7. E2NOPE is not a
            // line; it appears only in lstInvalidItemNo.
            JToken line = ((JArray)answer["result"]).Single();
            Assert.Equal("G900001", (string)line["item_no"]);
            Assert.Equal(7m, (decimal)line["real_qty"]);
            Assert.Equal(new[] { "E2NOPE" }, answer["out"]["lstInvalidItemNo"].ToObject<string[]>());
            // txtFilePath is site-relative. SiteFile turns it into the path on disk before the
            // file is read and deleted.
            string invalid = Garritix.SiteFile((string)answer["out"]["txtFilePath"]);
            Assert.Contains("E2NOPE", SheetLineExport.Cells(invalid));
            File.Delete(invalid);
        }

        /// <summary>The transfer-in sheet takes the lines of a transfer request (ZR) picked as voucher, with the item's name.</summary>
        [Fact]
        public void The_transfer_in_sheet_takes_the_lines_of_a_transfer_request()
        {
            var master = JObject.Parse("{\"branch_no\":\"G902\",\"out_branch_no\":\"G901\",\"sup_no\":\"G9S01\",\"order_man\":\"1001\"}");
            // The ZR sheet saved here is the voucher that the ZI call reads its lines from.
            string voucherNo = (string)Garritix.Call(_web, "ZRAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(6)), null, "G902"), "G902")["result"]["sheet_no"];
            try
            {
                JObject answer = Garritix.Call(_web, "ZIAppService", "ImportVoucherOrderDetails", new JObject
                {
                    ["voucherNo"] = voucherNo, ["inbranchNo"] = "G902", ["outBranchNo"] = "G901", ["curOperId"] = "1001", ["curBranchNo"] = "G902",
                    ["pageIndex"] = 1, ["pageSize"] = 20, ["total"] = 0
                }, "G902");
                JToken line = ((JArray)answer["result"]).Single();
                Assert.Equal("G900001", (string)line["item_no"]);
                Assert.Equal("九九饼干", (string)line["item_name"]);
                Assert.Equal(6m, (decimal)line["real_qty"]);
                // The voucher line comes back with flow_id 0, and out.total reports the single
                // line.
                Assert.Equal(0m, (decimal)line["flow_id"]);
                Assert.Equal(1, (int)answer["out"]["total"]);
            }
            finally
            {
                Garritix.Call(_web, "ZRAppService", "DeleteSheet", new JObject { ["sheetNo"] = voucherNo, ["operId"] = "1001", ["branchNo"] = "G902", ["err"] = "" }, "G902");
            }
        }
    }

    /// <summary>
    /// The screen's export of a sheet's lines: the service fills the table (Convert2ItemDetailExportDataTable), names the
    /// file and gives the site's export folder; the table is written there as .xls and read back with NPOI.
    /// </summary>
    internal static class SheetLineExport
    {
        public static List<Dictionary<string, string>> Export(WebHostFixture web, string module, string service, string sheetNo, string branch, out string file)
        {
            // result reports success, and the table is filled through the dt argument, which the
            // reply returns under args. An empty array is sent as the table to fill.
            JObject filled = Call(web, module, service, "Convert2ItemDetailExportDataTable", new JObject { ["sheetNo"] = sheetNo, ["dt"] = new JArray(), ["error"] = "" }, branch);
            Assert.True((bool)filled["result"], (string)filled["out"]["error"]);
            string name = (string)Call(web, module, service, "GenerateItemDetailsExportFileName", new JObject { ["sheetNo"] = sheetNo }, branch)["result"];
            string dir = (string)Call(web, module, service, "GenerateExportDir", new JObject(), branch)["result"];
            file = Path.Combine(dir, name);
            // The returned dt JSON is turned back into a DataTable, which ExcelHelper writes at
            // dir/name.
            ExcelHelper.GenerateExcel(filled["args"]["dt"].ToObject<DataTable>(), file);

            ISheet sheet;
            // The workbook is loaded inside the using block. The sheet is then read from that
            // loaded workbook after the stream closes.
            using (var stream = File.OpenRead(file)) sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
            IRow header = sheet.GetRow(0);
            var rows = new List<Dictionary<string, string>>();
            // Row 0 holds the column titles. Each later row becomes a dictionary keyed by those
            // titles, and rows NPOI reports as absent are skipped.
            for (int r = 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                // A missing cell gives an empty string through Convert.ToString(null). Two header
                // cells with the same title would make ToDictionary throw.
                rows.Add(header.Cells.ToDictionary(c => c.StringCellValue, c => Convert.ToString(row.GetCell(c.ColumnIndex))));
            }
            return rows;
        }

        /// <summary>The texts of the cells of an Excel file's first sheet.</summary>
        public static List<string> Cells(string file)
        {
            ISheet sheet;
            using (var stream = File.OpenRead(file)) sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
            // Visits rows 0 through LastRowNum inclusive, drops absent rows, and collects each
            // present cell's text in row order.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null)
                .SelectMany(r => r.Cells).Select(c => c.ToString()).ToList();
        }

        /// <summary>
        /// Works like Garritix.Call, but the module is part of the path, so the export helpers can
        /// address any module's services.
        /// </summary>
        public static JObject Call(WebHostFixture web, string module, string service, string method, JObject args, string branch)
        {
            string answer;
            HttpStatusCode status = web.Post("api/" + module + "/" + service + "/" + method, args.ToString(), out answer, "1001", branch);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}
