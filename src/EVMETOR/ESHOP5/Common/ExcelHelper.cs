using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EVMETOR.ESHOP5.Common.Attributes;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes exports to Excel workbooks (GenerateExcel: .xls, GenerateExcelXLSX: .xlsx) and reads
    /// uploaded .xls/.xlsx files into a DataTable (GetDataTable). Everything goes on the first
    /// sheet; a written sheet starts with a bold header row. A .xls sheet holds at most 65536 rows,
    /// so the callers switch to .xlsx for larger exports.
    /// </summary>
    public static class ExcelHelper
    {
        private const string DateTimeText = "yyyy-MM-dd HH:mm:ss";

        #region 导出

        /// <summary>
        /// Writes one row per item with the given columns, in the order of the list. A cell takes
        /// the row's value of the column's field, passed through formatters[field] when there is
        /// one; numbers and dates get the number format styles[column.style] (or styles[field]).
        /// </summary>
        public static void GenerateExcel<T>(IEnumerable<T> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string path)
        {
            WriteColumns(new HSSFWorkbook(), rows, columns, formatters, styles, path);
        }

        /// <summary>As <see cref="GenerateExcel{T}(IEnumerable{T}, List{ExcelColumn}, Dictionary{string, ExcelColumnFormatter}, Dictionary{string, string}, string)"/>, as .xlsx.</summary>
        public static void GenerateExcelXLSX<T>(IEnumerable<T> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string path)
        {
            WriteColumns(new XSSFWorkbook(), rows, columns, formatters, styles, path);
        }

        /// <summary>Writes the table with its column captions as headers (.xls).</summary>
        public static void GenerateExcel(DataTable dt, string path)
        {
            WriteTable(new HSSFWorkbook(), dt, path);
        }

        /// <summary>Writes the table with its column captions as headers (.xlsx).</summary>
        public static void GenerateExcelXLSX(DataTable dt, string path)
        {
            WriteTable(new XSSFWorkbook(), dt, path);
        }

        /// <summary>
        /// The report of an import's rejected codes (.xls): each code with the file line it came
        /// from. The two lists are paired by position; a list that is shorter leaves its cells empty.
        /// </summary>
        public static void GenerateExcel(List<string> invalidNos, List<int> lineNos, string path)
        {
            var dt = new DataTable();
            dt.Columns.Add("no", typeof(string)).Caption = "无效编码";
            dt.Columns.Add("line", typeof(int)).Caption = "行号";
            var count = Math.Max(invalidNos == null ? 0 : invalidNos.Count, lineNos == null ? 0 : lineNos.Count);
            for (var i = 0; i < count; i++)
            {
                dt.Rows.Add(invalidNos != null && i < invalidNos.Count ? (object)invalidNos[i] : DBNull.Value,
                    lineNos != null && i < lineNos.Count ? (object)lineNos[i] : DBNull.Value);
            }
            GenerateExcel(dt, path);
        }

        /// <summary>
        /// Writes one row per item and one column per public property (.xls). The header is the
        /// property's [ExportEntity] header or [DesCn] text, else its name; [ExportExcelConfig(Hide
        /// = true)] leaves a property out, and [Precision] rounds a number to its scale.
        /// </summary>
        public static void GenerateExcel<T>(IEnumerable<T> rows, string path)
        {
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Where(p => !p.GetCustomAttributes(typeof(ExportExcelConfigAttribute), true).Cast<ExportExcelConfigAttribute>().Any(a => a.Hide))
                .ToList();
            var dt = new DataTable();
            foreach (var p in props)
            {
                var export = p.GetCustomAttributes(typeof(ExportEntityAttribute), true).Cast<ExportEntityAttribute>().FirstOrDefault();
                var desCn = p.GetCustomAttributes(typeof(DesCnAttribute), true).Cast<DesCnAttribute>().FirstOrDefault();
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                var column = dt.Columns.Add(p.Name, type.IsEnum ? typeof(string) : type);
                column.Caption = export != null && !string.IsNullOrEmpty(export.Header) ? export.Header
                    : desCn != null && !string.IsNullOrEmpty(desCn.Description) ? desCn.Description : p.Name;
            }
            foreach (var item in rows ?? Enumerable.Empty<T>())
            {
                var values = new object[props.Count];
                for (var i = 0; i < props.Count; i++)
                {
                    var v = item == null ? null : props[i].GetValue(item, null);
                    var precision = props[i].GetCustomAttributes(typeof(PrecisionAttribute), true).Cast<PrecisionAttribute>().FirstOrDefault();
                    if (precision != null && v is decimal) v = Math.Round((decimal)v, precision.Scale, MidpointRounding.AwayFromZero);
                    if (v is Enum) v = v.ToString();
                    values[i] = v ?? DBNull.Value;
                }
                dt.Rows.Add(values);
            }
            GenerateExcel(dt, path);
        }

        private static void WriteColumns<T>(IWorkbook workbook, IEnumerable<T> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, string path)
        {
            if (columns == null) throw new ArgumentNullException("columns");
            var sheet = workbook.CreateSheet("Sheet1");
            var cellStyles = new CellStyles(workbook);
            var header = sheet.CreateRow(0);
            for (var c = 0; c < columns.Count; c++)
                SetHeader(header.CreateCell(c), columns[c].title ?? columns[c].field, cellStyles);

            var formats = columns.Select(col => FormatOf(col, styles)).ToArray();
            var getters = new Dictionary<Type, Func<object, object>[]>();
            var r = 1;
            foreach (var item in rows ?? Enumerable.Empty<T>())
            {
                var row = sheet.CreateRow(r++);
                if (item == null) continue;
                Func<object, object>[] get;
                if (!getters.TryGetValue(item.GetType(), out get))
                {
                    get = columns.Select(col => Getter(item.GetType(), col.field)).ToArray();
                    getters[item.GetType()] = get;
                }
                for (var c = 0; c < columns.Count; c++)
                {
                    var value = get[c](item);
                    ExcelColumnFormatter formatter;
                    if (columns[c].field != null && formatters != null && formatters.TryGetValue(columns[c].field, out formatter) && formatter != null)
                        value = formatter.Format(value);
                    SetCell(row.CreateCell(c), value, formats[c], cellStyles);
                }
            }
            Save(workbook, path);
        }

        private static void WriteTable(IWorkbook workbook, DataTable dt, string path)
        {
            if (dt == null) throw new ArgumentNullException("dt");
            var sheet = workbook.CreateSheet(string.IsNullOrEmpty(dt.TableName) ? "Sheet1" : dt.TableName);
            var cellStyles = new CellStyles(workbook);
            var header = sheet.CreateRow(0);
            for (var c = 0; c < dt.Columns.Count; c++)
                SetHeader(header.CreateCell(c), dt.Columns[c].Caption, cellStyles);
            for (var r = 0; r < dt.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (var c = 0; c < dt.Columns.Count; c++)
                    SetCell(row.CreateCell(c), dt.Rows[r][c], null, cellStyles);
            }
            Save(workbook, path);
        }

        private static string FormatOf(ExcelColumn column, Dictionary<string, string> styles)
        {
            if (styles == null) return null;
            string format;
            if (!string.IsNullOrEmpty(column.style) && styles.TryGetValue(column.style, out format)) return format;
            if (!string.IsNullOrEmpty(column.field) && styles.TryGetValue(column.field, out format)) return format;
            return null;
        }

        /// <summary>
        /// Reads a field of a row object: a property (exact name first, then ignoring case), a
        /// DataRow column or a dictionary key. An unknown field reads as empty.
        /// </summary>
        private static Func<object, object> Getter(Type type, string field)
        {
            if (string.IsNullOrEmpty(field)) return o => null;
            if (typeof(DataRow).IsAssignableFrom(type))
                return o => ((DataRow)o).Table.Columns.Contains(field) ? ((DataRow)o)[field] : null;
            if (typeof(IDictionary<string, object>).IsAssignableFrom(type))
                return o => { object v; return ((IDictionary<string, object>)o).TryGetValue(field, out v) ? v : null; };
            if (typeof(IDictionary).IsAssignableFrom(type))
                return o => ((IDictionary)o).Contains(field) ? ((IDictionary)o)[field] : null;
            var prop = type.GetProperty(field, BindingFlags.Public | BindingFlags.Instance)
                       ?? type.GetProperty(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (prop != null && prop.GetIndexParameters().Length == 0) return o => prop.GetValue(o, null);
            var member = type.GetField(field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (member != null) return o => member.GetValue(o);
            return o => null;
        }

        private static void SetHeader(ICell cell, string text, CellStyles styles)
        {
            cell.SetCellValue(text ?? string.Empty);
            cell.CellStyle = styles.Header;
        }

        private static void SetCell(ICell cell, object value, string format, CellStyles styles)
        {
            if (value == null || value is DBNull) return;
            if (value is DateTime)
            {
                if (string.IsNullOrEmpty(format))
                {
                    cell.SetCellValue(((DateTime)value).ToString(DateTimeText, CultureInfo.InvariantCulture));
                    return;
                }
                cell.SetCellValue((DateTime)value);
            }
            else if (value is bool)
                cell.SetCellValue((bool)value);
            else if (value is decimal || value is double || value is float || value is int || value is long
                     || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte)
                cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else
            {
                cell.SetCellValue(value.ToString());
                return;
            }
            if (!string.IsNullOrEmpty(format)) cell.CellStyle = styles.Of(format);
        }

        private static void Save(IWorkbook workbook, string path)
        {
            using (var stream = new FileStream(FileOper.LocalPath(path), FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
        }

        /// <summary>One cell style per number format: a .xls workbook holds about 4000 styles.</summary>
        private class CellStyles
        {
            private readonly IWorkbook _workbook;
            private readonly Dictionary<string, ICellStyle> _byFormat = new Dictionary<string, ICellStyle>();

            public CellStyles(IWorkbook workbook)
            {
                _workbook = workbook;
                var font = workbook.CreateFont();
                font.Boldweight = (short)FontBoldWeight.Bold;
                Header = workbook.CreateCellStyle();
                Header.SetFont(font);
            }

            public ICellStyle Header { get; private set; }

            public ICellStyle Of(string format)
            {
                ICellStyle style;
                if (!_byFormat.TryGetValue(format, out style))
                {
                    style = _workbook.CreateCellStyle();
                    style.DataFormat = _workbook.CreateDataFormat().GetFormat(format);
                    _byFormat[format] = style;
                }
                return style;
            }
        }

        #endregion

        #region 导入

        /// <summary>
        /// Reads a sheet of an .xls or .xlsx file (the kind is taken from the content) into a table
        /// of text columns. With a header row the columns are named by it; without one, and for a
        /// blank header cell, they are named C0, C1 ... by position. Numbers are read as
        /// plain decimal text (no exponent), dates as "yyyy-MM-dd HH:mm:ss" (or "yyyy-MM-dd" at
        /// midnight), formulas by their last result; an empty cell is DBNull.
        /// </summary>
        /// <param name="filePath">the uploaded file</param>
        /// <param name="hasColumnHeader">the first row holds the column names</param>
        /// <param name="sheetName">the sheet to read; null for the first one</param>
        /// <param name="keepEmptyRows">keep rows without any value (they are skipped otherwise)</param>
        public static DataTable GetDataTable(string filePath, bool hasColumnHeader, string sheetName = null, bool keepEmptyRows = false)
        {
            IWorkbook workbook;
            using (var stream = new FileStream(FileOper.LocalPath(filePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = WorkbookFactory.Create(stream);
            }
            var sheet = sheetName == null ? workbook.GetSheetAt(0) : workbook.GetSheet(sheetName);
            if (sheet == null) throw new ArgumentException(string.Format("Excel文件中没有工作表{0}！", sheetName), "sheetName");

            var rows = new List<string[]>();
            for (var r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                var values = new string[row == null || row.LastCellNum < 0 ? 0 : row.LastCellNum];
                for (var c = 0; c < values.Length; c++)
                    values[c] = CellText(row.GetCell(c));
                rows.Add(values);
            }
            return TxtHelper.ToTable(rows, hasColumnHeader, keepEmptyRows);
        }

        private static string CellText(ICell cell)
        {
            if (cell == null) return null;
            var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        var dt = cell.DateCellValue;
                        return dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : DateTimeText, CultureInfo.InvariantCulture);
                    }
                    var d = cell.NumericCellValue;
                    // double → decimal keeps the 15 significant digits Excel shows, so 0.1 stays 0.1
                    // and a 13-digit barcode is not written with an exponent.
                    return Math.Abs(d) < 7.9e28 ? ((decimal)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        #endregion
    }
}
