// The member reports' Excel export through the program's handler, on the data of VipSeed (and VipAnalysisSeed
// for the month-on-month report): each export writes its file under web/ExportFiles with the columns asked for, one
// row a report row in the order of the grid and the totals row the report builds last.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using Xunit;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>Reads back what an export wrote: the first sheet's cells as text (numbers as their value).</summary>
    internal static class ExportedFile
    {
        public static string PathOf(string relative)
        {
            string webDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(webDir, "web", "Web.config"))) webDir = Path.GetDirectoryName(webDir.TrimEnd('/'));
            return Path.Combine(webDir, "web", relative);
        }

        /// <summary>The rows of the file under web/ (header first); the file is deleted once read.</summary>
        public static List<string[]> Read(string relative)
        {
            Assert.StartsWith("ExportFiles/", relative);
            string file = PathOf(relative);
            Assert.True(File.Exists(file), file);
            try
            {
                IWorkbook book;
                using (var stream = File.OpenRead(file)) book = WorkbookFactory.Create(stream);
                ISheet sheet = book.GetSheetAt(0);
                return Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow)
                    .Select(r => r == null ? new string[0] : Enumerable.Range(0, Math.Max((int)r.LastCellNum, 0)).Select(i => Text(r.GetCell(i))).ToArray())
                    .ToList();
            }
            finally { File.Delete(file); }
        }

        private static string Text(ICell cell)
        {
            if (cell == null) return "";
            if (cell.CellType == CellType.Numeric) return ((decimal)cell.NumericCellValue).ToString(CultureInfo.InvariantCulture);
            return cell.ToString();
        }

        public static decimal Number(string text)
        {
            return text == "" ? 0m : decimal.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A report's export as the screen asks for it: the totals (CreateReportSum), then Export with the grid's columns
        /// and the totals' time (with the grid's order, or without one: the overload of the default order); answers the
        /// rows Query gives for the same conditions and the file's rows.
        /// </summary>
        public static List<string[]> ExportReport(WebHostFixture web, string module, string service, JObject conditions, JArray columns, out JArray rows, bool sorted = true)
        {
            conditions["reportName"] = "E1-" + service;
            var login = new JObject
            {
                ["conditions"] = conditions, ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false, ["currentAreaNo"] = null
            };
            JObject sum = (JObject)Call(web, module, service, "CreateReportSum", login)["result"];
            var query = (JObject)login.DeepClone();
            query["beginPosition"] = 1; query["endPosition"] = 500; query["sort"] = null; query["asc"] = true; query["time"] = sum["time"];
            rows = (JArray)Call(web, module, service, "Query", query)["result"];
            var export = (JObject)login.DeepClone();
            if (sorted) { export["sort"] = null; export["asc"] = true; }
            export["sum"] = sum; export["columns"] = columns; export["filePath"] = null; export["error"] = null;
            JObject answer = Call(web, module, service, "Export", export);
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            return Read((string)answer["out"]["filePath"]);
        }

        public static JArray Columns(params string[] fieldsAndTitles)
        {
            var columns = new JArray();
            for (int i = 0; i < fieldsAndTitles.Length; i += 2)
                columns.Add(new JObject { ["field"] = fieldsAndTitles[i], ["title"] = fieldsAndTitles[i + 1], ["orderIndex"] = i / 2 + 1 });
            return columns;
        }

        public static JObject Call(WebHostFixture web, string module, string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = web.Post("api/" + module + "/" + service + "/" + method, args.ToString(), out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }
    }
}

namespace EVMETOR.ESHOP5.Tests.Vip
{
    [Collection("web")]
    public class VipExportTests : IClassFixture<VipSeed>, IClassFixture<VipAnalysisSeed>
    {
        private readonly WebHostFixture _web;

        public VipExportTests(WebHostFixture web, VipSeed seed, VipAnalysisSeed analysisSeed) { _web = web; }

        /// <summary>Report, its own conditions ({year}, {ly_from}, {ly_to} stand for dates), the key and the counted
        /// column, the title the file shows for the counted column (given "数"), whether a totals row ends it, and whether the
        /// export is asked with the grid's order (the structure reports also answer the overload without one).</summary>
        public static IEnumerable<object[]> Reports()
        {
            const string structure = "{\"branch_no\":\"\",\"saleId\":\"\",\"sectionBegin\":\"\",\"sectionEnd\":\"\"}";
            yield return new object[] { "RptMonthOnMonthBasisBranch", "{\"monthDate\":\"2003-06-15\",\"branch_no\":\"QD\"}", "branch_no", "sendgift_amount", "数", true, true };
            yield return new object[] { "RptVipDevelopmentTransformation", "{\"beginDate2\":\"{ly_from}\",\"endDate2\":\"{ly_to}\",\"branch_no\":\"\"}", "branch_no", "zc_current_num", "注册会员_数", true, true };
            yield return new object[] { "RptVipNewTacticsAnalysis", "{\"year\":\"{year}\",\"branchNo\":\"\"}", "month", "n_vip_num", "数", false, true };
            yield return new object[] { "RptVipPurchaseConversionForBranch", "{\"branch_no\":\"VR\",\"saleId\":\"\"}", "branch_no", "n_vip_num", "数", true, true };
            yield return new object[] { "RptVipPurchaseConversionForSaleman", "{\"branch_no\":\"VR\",\"saleId\":\"\"}", "sale_id", "n_vip_num", "数", true, true };
            yield return new object[] { "RptVipStructuralAnalysisQueryActivity", structure, "vip_type", "vip_count", "数", true, true };
            yield return new object[] { "RptVipStructuralAnalysisQueryStructure", structure, "section_name", "vip_count", "数", true, true };
            yield return new object[] { "RptVipStructuralAnalysisQueryCousume", "{\"sectionBegin\":\"\",\"sectionEnd\":\"\"}", "section_name", "vip_count", "数", true, true };
            yield return new object[] { "RptVipStructuralAnalysisQueryActivity", structure, "vip_type", "vip_count", "数", true, false };
            yield return new object[] { "RptVipStructuralAnalysisQueryStructure", structure, "section_name", "vip_count", "数", true, false };
            yield return new object[] { "RptVipStructuralAnalysisQueryCousume", "{\"sectionBegin\":\"\",\"sectionEnd\":\"\"}", "section_name", "vip_count", "数", true, false };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Export_writes_the_rows_of_the_grid_and_their_totals(string report, string own, string key, string counted, string title, bool totals, bool sorted)
        {
            DateTime today = DateTime.Today;
            var conditions = new JObject
            {
                ["beginDate"] = today.AddYears(-1).ToString("yyyy-MM-dd"), ["endDate"] = today.ToString("yyyy-MM-dd"), ["IsVipOnly"] = "0"
            };
            conditions.Merge(JObject.Parse(own.Replace("{year}", today.Year.ToString())
                .Replace("{ly_from}", today.AddYears(-1).AddDays(-43).ToString("yyyy-MM-dd")).Replace("{ly_to}", today.AddYears(-1).ToString("yyyy-MM-dd"))));
            JArray rows;
            List<string[]> file = ExportedFile.ExportReport(_web, "Vip", report + "AppService", conditions, ExportedFile.Columns(key, "键", counted, "数"), out rows, sorted);

            Assert.NotEmpty(rows);
            Assert.Equal(new[] { key == "month" ? today.Year + "年键" : "键", title }, file[0]);
            Assert.Equal(rows.Count + (totals ? 1 : 0), file.Count - 1);
            for (int i = 0; i < rows.Count; i++)
            {
                Assert.Equal((string)rows[i][key] ?? "", file[i + 1][0]);
                Assert.Equal((decimal?)rows[i][counted] ?? 0m, ExportedFile.Number(file[i + 1][1]));
            }
            if (totals)
                Assert.Equal(rows.Sum(r => (decimal?)r[counted] ?? 0m), ExportedFile.Number(file.Last()[1]));
        }
        /// <summary>The member-number import of the batch change: the members found come back, the numbers it does not
        /// know go to a file under web/ExportFiles with the line each stood on (the header line is told apart).</summary>
        [Fact]
        public void Member_number_import_finds_the_members_and_files_the_unknown_numbers()
        {
            string file = Path.Combine(Path.GetTempPath(), "E1-cards-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "card_no\nVC001\nE1X999\nVC002\n");
            try
            {
                JObject answer = ExportedFile.Call(_web, "Vip", "BatchChangeVipInfoAppService", "GetImportNo", new JObject
                {
                    ["filePath"] = file, ["fileExtension"] = ".txt", ["stockNo"] = "", ["dicQueryParams"] = new JObject(),
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["serverMapPath"] = ExportedFile.PathOf("ExportFiles")
                });
                Assert.Equal(new[] { "VC001", "VC002" }, answer["result"].Select(m => (string)m["card_no"]).OrderBy(c => c));
                Assert.Equal(4, (int)answer["out"]["total"]);
                Assert.True((bool)answer["out"]["hasHeadCol"]);
                List<string[]> invalid = ExportedFile.Read((string)answer["out"]["txtFilePath"]);
                Assert.Equal(new[] { "无效编码", "行号" }, invalid[0]);
                Assert.Equal(new[] { "E1X999", "3" }, invalid.Skip(1).Single());
            }
            finally { File.Delete(file); }
        }
    }
}
