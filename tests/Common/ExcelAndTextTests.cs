/*
 * Exercises the Excel and text import/export helpers by writing files and reading them back.
 * GenerateExcel and GenerateExcelXLSX write objects or DataTables using column definitions,
 * per-field formatters and named cell formats. GetDataTable reads a sheet back, either with the
 * first row as headers or raw with columns named C0, C1 and so on, and TxtHelper.GetDatatable
 * reads delimited text the same way. xUnit builds a new instance per test, so each test gets its
 * own temporary folder, created in the constructor and deleted recursively in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Common
{
    public class ExcelAndTextTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form gives each instance a folder name of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "common-tests-" + Guid.NewGuid().ToString("N"));

        public ExcelAndTextTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Export row type; the nullable fields check how empty cells come back.
        /// </summary>
        public class ReportRow
        {
            public string item_no { get; set; }
            public string approve_flag { get; set; }
            public decimal? sale_amt { get; set; }
            public DateTime? oper_date { get; set; }
        }

        private static List<ReportRow> Rows()
        {
            return new List<ReportRow>
            {
                new ReportRow { item_no = "0012", approve_flag = "1", sale_amt = 1234.5m, oper_date = new DateTime(2022, 5, 6) },
                new ReportRow { item_no = "6901234567890", approve_flag = "0", sale_amt = null, oper_date = null }
            };
        }

        /// <summary>
        /// The columns are listed out of order and sorted by orderIndex, so they are exported as
        /// item_no, approve_flag, oper_date, sale_amt. A column's style names a key in the styles
        /// dictionary passed to the export.
        /// </summary>
        private static List<ExcelColumn> Columns()
        {
            return new List<ExcelColumn>
            {
                new ExcelColumn { field = "oper_date", title = "日期", orderIndex = 3, style = "date" },
                new ExcelColumn { field = "item_no", title = "货号", orderIndex = 1 },
                new ExcelColumn { field = "approve_flag", title = "审核", orderIndex = 2 },
                new ExcelColumn { field = "sale_amt", title = "金额", orderIndex = 4, style = "amount" },
            }.OrderBy(c => c.orderIndex).ToList();
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void Export_with_columns_is_read_back_with_its_header(string ext)
        {
            // The formatter replaces the stored flag with display text: "1" is written as the
            // approved label and anything else as the not-approved label.
            var formatters = new Dictionary<string, ExcelColumnFormatter>
            {
                { "approve_flag", new ExcelColumnFormatter(v => (string)v == "1" ? "已审核" : "未审核") }
            };
            var styles = new Dictionary<string, string> { { "date", "yyyy-MM-dd" }, { "amount", "0.00" } };
            // The callers build the path with a Windows separator.
            var path = _dir + "\\report" + ext;
            if (ext == ".xls") ExcelHelper.GenerateExcel(Rows(), Columns(), formatters, styles, path);
            else ExcelHelper.GenerateExcelXLSX(Rows(), Columns(), formatters, styles, path);

            // The file is written through a backslash path and read back with Path.Combine, and
            // the test expects both to reach the same file. The true argument makes the first row
            // the column names.
            var dt = ExcelHelper.GetDataTable(Path.Combine(_dir, "report" + ext), true, null, false);
            Assert.Equal(new[] { "货号", "审核", "日期", "金额" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, dt.Rows.Count);
            // Every cell reads back as text. The date uses the yyyy-MM-dd style, the amount comes
            // back as "1234.5" despite the "0.00" format, and the leading zeros of "0012" survive.
            // Null values come back as DBNull.
            Assert.Equal(new object[] { "0012", "已审核", "2022-05-06", "1234.5" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "6901234567890", "未审核", DBNull.Value, DBNull.Value }, dt.Rows[1].ItemArray);

            // Without headers the title row is data, giving two rows plus the header, three in
            // all, in columns named C0, C1 and so on.
            var raw = ExcelHelper.GetDataTable(Path.Combine(_dir, "report" + ext), false);
            Assert.Equal(3, raw.Rows.Count);
            Assert.Equal("货号", raw.Rows[0]["C0"]);
        }

        [Fact]
        public void Rejected_codes_and_tables_are_written_with_their_captions()
        {
            var path = Path.Combine(_dir, "InvalidItemNo.xls");
            // The first list holds the rejected codes and the second their row numbers. With fewer
            // row numbers than codes, the missing cell reads back as DBNull.
            ExcelHelper.GenerateExcel(new List<string> { "X1", "X2" }, new List<int> { 3 }, path);
            var dt = ExcelHelper.GetDataTable(path, true);
            Assert.Equal(new[] { "无效编码", "行号" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "X1", "3" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "X2", DBNull.Value }, dt.Rows[1].ItemArray);

            // A column's Caption, when set, becomes its header, while a column without one keeps
            // its name (real_qty). The decimal 2m reads back as "2".
            var table = new[] { new { item_no = "A1", real_qty = 2m } }.ToDataTable();
            table.Columns["item_no"].Caption = "货号";
            ExcelHelper.GenerateExcelXLSX(table, Path.Combine(_dir, "items.xlsx"));
            var back = ExcelHelper.GetDataTable(Path.Combine(_dir, "items.xlsx"), true);
            Assert.Equal(new[] { "货号", "real_qty" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "A1", "2" }, back.Rows[0].ItemArray);
        }

        [Fact]
        public void Text_import_splits_on_tab_comma_or_blanks_and_reads_gbk()
        {
            var path = Path.Combine(_dir, "import.txt");
            // The data lines use a tab, a comma plus a space, and a run of spaces as separators,
            // with one blank line between them. The blank line is dropped, and each separator
            // yields two trimmed fields.
            File.WriteAllText(path, "货号\t数量\r\nA01\t2\r\n\r\nB02, 3\r\nC03   4\r\n", Encoding.UTF8);
            var dt = TxtHelper.GetDatatable(path, true);
            Assert.Equal(new[] { "货号", "数量" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "A01|2", "B02|3", "C03|4" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]));

            // GB18030 bytes are written with no byte order mark, and the reader is expected to
            // decode them correctly. Without headers, the comma-separated line fills C0 and C1.
            File.WriteAllBytes(path, Encoding.GetEncoding("GB18030").GetBytes("商品一,5\n"));
            var gbk = TxtHelper.GetDatatable(path, false);
            Assert.Equal("商品一", gbk.Rows[0]["C0"]);
            Assert.Equal("5", gbk.Rows[0]["C1"]);
        }
    }
}
