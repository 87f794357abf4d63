using System;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// One column of an Excel export, as the client's grid sends it: the row property
    /// (<see cref="field"/>), the header text, the position, and the key of its number or date
    /// format in the export's style dictionary.
    /// </summary>
    public class ExcelColumn
    {
        public string field { get; set; }

        public string title { get; set; }

        public int orderIndex { get; set; }

        /// <summary>
        /// Key into the styles dictionary given to <see cref="ExcelHelper"/> ("date", "amount",
        /// "percent" ...). When it is empty or not a key, the field name is looked up instead.
        /// </summary>
        public string style { get; set; }
    }

    /// <summary>
    /// Turns a column's raw value into the value written to the cell (a code into its text, for
    /// example). The export looks formatters up by the column's field name.
    /// </summary>
    public class ExcelColumnFormatter
    {
        private readonly Func<object, object> _format;

        public ExcelColumnFormatter(Func<object, object> format)
        {
            if (format == null) throw new ArgumentNullException("format");
            _format = format;
        }

        public object Format(object value)
        {
            return _format(value);
        }
    }
}
