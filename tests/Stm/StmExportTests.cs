// The count sheets (CR) and pre-count sheets (YP) have no sheet-line export of their own; the file they write under
// ExportFiles is the list of the codes of an item-code file that name no item. Through the program's handler, on the
// stock room 9S0101 of StmData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.GARRITIX;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Stm
{
    [Collection("web")]
    public class StmExportTests : IDisposable
    {
        private const string Room = "9S0101";
        private readonly WebHostFixture _web;

        public StmExportTests(WebHostFixture web)
        {
            _web = web;
            StmData.Make();
        }

        public void Dispose()
        {
            StmData.Clear();
        }

        /// <summary>Service and the line field the file's quantity goes to.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            yield return new object[] { "CRAppService", "real_qty" };
            yield return new object[] { "YPAppService", "c_qty" };
        }

        /// <summary>
        /// A header-less file of item codes and quantities: rows of one item add up into one line, an unknown code is
        /// listed in an .xls file under ExportFiles whose site path the import answers.
        /// </summary>
        [Theory]
        [MemberData(nameof(Sheets))]
        public void An_item_code_file_is_imported_and_its_unknown_codes_exported(string service, string qtyField)
        {
            string file = Path.Combine(Path.GetTempPath(), "E2-" + service + ".txt");
            File.WriteAllText(file, "9SI001\t3\nE2NOPE\t1\n9SI001\t2\n");
            JObject answer;
            try
            {
                answer = SheetLineExport.Call(_web, "Stm", service, "GetImportNo", new JObject
                {
                    ["filePath"] = file, ["fileExtension"] = ".txt", ["stockNo"] = Room, ["dicQueryParams"] = new JObject { ["branchNo"] = Room },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = Room, ["serverMapPath"] = Garritix.SiteFile("ExportFiles"),
                    ["total"] = 0, ["txtFilePath"] = "", ["hasHeadCol"] = false, ["invailditems"] = ""
                }, Room);
            }
            finally
            {
                File.Delete(file);
            }
            JToken line = ((JArray)answer["result"]).Single();
            Assert.Equal("9SI001", (string)line["item_no"]);
            Assert.Equal(5m, (decimal)line[qtyField]);
            string path = (string)answer["out"]["txtFilePath"];
            Assert.StartsWith("ExportFiles/InvalidItemNo_", path);
            string invalid = Garritix.SiteFile(path);
            Assert.Contains("E2NOPE", SheetLineExport.Cells(invalid));
            File.Delete(invalid);
        }
    }
}
