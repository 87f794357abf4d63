// The base-data exports through the program's handler, on rows the test makes (codes start with E1): the price
// sheet's item-code export, the picture-import item list and the class SKU limits each write their file under
// web/ExportFiles with the rows asked for.
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    [Collection("web")]
    public class BasExportTests : System.IDisposable
    {
        /// <summary>
        /// One script cleans up both before the inserts and in Dispose, so the E1 rows exist only
        /// while a test runs. Detail rows are deleted before their masters.
        /// </summary>
        private const string Clean = @"DELETE FROM t_pc_price_flow_detail WHERE sheet_no LIKE 'E1PX%'; DELETE FROM t_pc_price_flow_master WHERE sheet_no LIKE 'E1PX%';
            DELETE FROM t_bd_item_info WHERE item_no LIKE 'E1I%'; DELETE FROM t_bd_branchcls_sku WHERE branch_no = 'E1B1'; DELETE FROM t_bd_item_cls WHERE item_clsno = 'E1C';";

        private readonly WebHostFixture _web;

        public BasExportTests(WebHostFixture web)
        {
            _web = web;
            // Sheet E1PX1 gets two lines and E1PX2 none, so the same export is seen with data and
            // without.
            TestDb.Exec(Clean + @"
                INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('E1C', N'导出类');
                INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_clsno, unit_no, price, sale_price, status)
                    VALUES ('E1I01', N'导出商品一', 'E1S1', 'E1C', N'个', 6, 10, '1'), ('E1I02', N'导出商品二', 'E1S2', 'E1C', N'个', 3, 5, '1');
                INSERT INTO t_pc_price_flow_master (sheet_no, trans_no, branch_no, branch_list, approve_flag, oper_date) VALUES ('E1PX1', 'PX', '0000', '0000', '0', GETDATE()), ('E1PX2', 'PX', '0000', '0000', '0', GETDATE());
                INSERT INTO t_pc_price_flow_detail (sheet_no, item_no, old_price1, new_price1) VALUES ('E1PX1', 'E1I01', 10, 9), ('E1PX1', 'E1I02', 5, 4);
                INSERT INTO t_bd_branchcls_sku (branch_no, item_clsno, sku, memo) VALUES ('E1B1', 'E1C', 30, N'导出');");
        }

        public void Dispose() { TestDb.Exec(Clean); }

        [Fact]
        public void Price_sheet_item_code_export_lists_the_codes_of_its_lines()
        {
            // sheetNo picks the sheet; filePath and error come back in the answer's out part.
            JObject answer = ExportedFile.Call(_web, "Bas", "PXAppService", "DealExportItemNoData", new JObject { ["sheetNo"] = "E1PX1", ["filePath"] = "", ["error"] = "" });
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            string path = (string)answer["out"]["filePath"];
            // The file name starts with the sheet number and _ItemNo_; the rest of the name is not
            // checked.
            Assert.StartsWith("ExportFiles/E1PX1_ItemNo_", path);
            List<string[]> file = ExportedFile.Read(path);
            // The header is a single column. The codes are sorted before comparing, so the file's
            // row order does not matter here.
            Assert.Equal(new[] { "货号" }, file[0]);
            Assert.Equal(new[] { "E1I01", "E1I02" }, file.Skip(1).Select(r => r[0]).OrderBy(c => c));

            // A sheet without lines returns false, an error that no data was found, and an empty
            // filePath.
            JObject empty = ExportedFile.Call(_web, "Bas", "PXAppService", "DealExportItemNoData", new JObject { ["sheetNo"] = "E1PX2", ["filePath"] = "", ["error"] = "" });
            Assert.False((bool)empty["result"]);
            Assert.Equal("没有查询到任何数据！", (string)empty["out"]["error"]);
            Assert.Equal("", (string)empty["out"]["filePath"]);
        }

        [Fact]
        public void Picture_import_item_export_writes_the_items_found()
        {
            JArray rows;
            // item_no E1I matches both items. The report's rows come back through out beside the
            // file's rows.
            List<string[]> file = ExportedFile.ExportReport(_web, "Bas", "RptBatchImportPicAppService", new JObject { ["item_no"] = "E1I" },
                ExportedFile.Columns("item_no", "货号", "item_name", "品名"), out rows);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "货号", "品名" }, file[0]);
            // Here row order is checked, E1I01 before E1I02.
            Assert.Equal(new[] { "E1I01", "导出商品一" }, file[1]);
            Assert.Equal(new[] { "E1I02", "导出商品二" }, file[2]);
        }

        [Fact]
        public void Class_sku_export_writes_the_limits_of_the_branches()
        {
            // Columns pairs each field with its header title and sets the file's column order.
            JObject answer = ExportedFile.Call(_web, "Bas", "BranchSkuSettingAppService", "Export", new JObject
            {
                ["exps"] = new JArray(), ["orderBy"] = null, ["asc"] = null, ["filePath"] = "", ["error"] = "",
                ["columns"] = ExportedFile.Columns("branch_no", "门店", "item_clsno", "类别", "sku", "SKU数"),
                ["conditions"] = new JObject { ["reportName"] = "E1-sku" }
            });
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            List<string[]> file = ExportedFile.Read((string)answer["out"]["filePath"]);
            Assert.Equal(new[] { "门店", "类别", "SKU数" }, file[0]);
            // With empty exps, the file holds every row of t_bd_branchcls_sku, not only E1B1's.
            // The header row is left out of the count.
            Assert.Equal(System.Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_bd_branchcls_sku")), file.Count - 1);
            Assert.Contains(file, r => r.SequenceEqual(new[] { "E1B1", "E1C", "30" }));
        }
    }
}
