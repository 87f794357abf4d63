// The imports of the price-difference compensation sheet (KB) through the program's handler, on the store 9U01,
// supplier 9US1 and item 9UI001 of FimSheetRows.
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.GARRITIX;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Fim
{
    /// <summary>
    /// The "web" collection shares one WebHostFixture across its classes. FimSheetRows is built
    /// once for this class before its tests run.
    /// </summary>
    [Collection("web")]
    public class FimExportTests : IClassFixture<FimSheetRows>
    {
        private const string Branch = "9U01";
        private readonly WebHostFixture _web;

        public FimExportTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>A file of codes and quantities becomes lines priced for the store; an unknown code goes to a file under ExportFiles.</summary>
        [Fact]
        public void Compensation_lines_are_imported_from_a_file()
        {
            // A temporary tab-separated file with a header row: one known code with quantity 5 and
            // one unknown code with quantity 1.
            string file = Path.Combine(Path.GetTempPath(), "E2-kb-import.txt");
            File.WriteAllText(file, "code\tqty\n9UI001\t5\nE2NOPE\t1\n");
            JObject answer;
            try
            {
                // hasColumnHeader makes the first line supply the names that columnMaps matches to
                // item_no and kb_qty. serverMapPath gives the site folder where the file of
                // invalid codes is written.
                answer = SheetLineExport.Call(_web, "Fim", "KBAppService", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "code", ["dest"] = "item_no" }, new JObject { ["source"] = "qty", ["dest"] = "kb_qty" }),
                    ["stockNo"] = Branch, ["dicQueryParams"] = new JObject { ["branchNo"] = Branch, ["supplyNo"] = "9US1" }, ["currentOperId"] = "1001",
                    ["currentBranchNo"] = Branch, ["serverMapPath"] = Garritix.SiteFile("ExportFiles")
                }, Branch);
            }
            finally
            {
                // The input file is removed even when the call or parse throws, so a failed run
                // leaves no temp file behind.
                File.Delete(file);
            }
            // Single: the unknown code yields no line, only the known item comes back.
            JToken line = ((JArray)answer["result"]).Single();
            Assert.Equal("9UI001", (string)line["item_no"]);
            Assert.Equal("代销品", (string)line["item_name"]);
            Assert.Equal(5m, (decimal)line["kb_qty"]);
            Assert.Equal(3m, (decimal)line["price"]);
            Assert.Equal(new[] { "E2NOPE" }, answer["out"]["lstInvalidItemNo"].ToObject<string[]>());
            // txtFilePath is answered relative to the site, so SiteFile resolves it before the
            // file is read and then deleted.
            string invalid = Garritix.SiteFile((string)answer["out"]["txtFilePath"]);
            Assert.Contains("E2NOPE", SheetLineExport.Cells(invalid));
            File.Delete(invalid);
        }

        /// <summary>The lines of a price adjustment (PF) picked as voucher become compensation lines with their prices.</summary>
        [Fact]
        public void Compensation_lines_are_taken_from_a_price_adjustment()
        {
            // The adjustment line is written straight to the table, so the voucher lookup finds
            // exactly one line for 9UI001.
            TestDb.Exec("INSERT INTO t_pf_sheet_detail (sheet_no, item_no, old_price, new_price, row_id) VALUES ('E2PF0001', '9UI001', 3, 2.5, 1)");
            try
            {
                JObject answer = SheetLineExport.Call(_web, "Fim", "KBAppService", "ImportVoucherOrderDetails", new JObject
                {
                    ["voucherNo"] = "E2PF0001", ["branchNo"] = Branch, ["pageIndex"] = 1, ["pageSize"] = 20, ["total"] = 0
                }, Branch);
                JToken line = ((JArray)answer["result"]).Single();
                Assert.Equal("9UI001", (string)line["item_no"]);
                Assert.Equal("代销品", (string)line["item_name"]);
                Assert.Equal(3m, (decimal)line["old_price"]);
                Assert.Equal(2.5m, (decimal)line["new_price"]);
                // The out parameter total reports the one matching line for the page of 20 that
                // was asked for.
                Assert.Equal(1, (int)answer["out"]["total"]);
            }
            finally
            {
                // Removes the inserted line whether or not the asserts passed, keeping later runs
                // to a single match.
                TestDb.Exec("DELETE FROM t_pf_sheet_detail WHERE sheet_no = 'E2PF0001'");
            }
        }
    }
}
