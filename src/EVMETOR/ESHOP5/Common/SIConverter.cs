using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Lenient conversions of loosely typed values (query dictionaries, JSON tokens, imported
    /// cells, DataRow fields). The Try* methods never throw: null, DBNull, blank text and text that
    /// does not parse all give the default. They are extension methods as well, so
    /// <c>SIConverter.TryDec(x)</c> and <c>x.TryDec()</c> are the same call.
    /// </summary>
    public static class SIConverter
    {
        private static readonly Regex ChineseChars = new Regex("[\u4e00-\u9fa5]");

        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd", "yyyy/M/d H:mm:ss", "yyyy/M/d", "yyyyMMdd", "yyyyMMddHHmmss"
        };

        /// <summary>
        /// Unwraps a JSON value to its CLR value, and turns DBNull into null.
        /// </summary>
        private static object Unwrap(object value)
        {
            var jv = value as JValue;
            if (jv != null) value = jv.Value;
            return value is DBNull ? null : value;
        }

        private static string Text(object value)
        {
            value = Unwrap(value);
            if (value == null) return null;
            var s = value as string;
            if (s != null) return s;
            var f = value as IFormattable;
            return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>
        /// The value as text; null, DBNull and the empty string give <paramref name="def"/>.
        /// </summary>
        public static string TryStr(this object value, string def = "")
        {
            var s = Text(value);
            return string.IsNullOrEmpty(s) ? def : s;
        }

        /// <summary>
        /// The value's text (or <paramref name="def"/>, as in TryStr) converted to
        /// <typeparamref name="T"/>; text that does not convert gives <paramref name="def"/>
        /// converted.
        /// </summary>
        public static T TryStr<T>(this object value, string def)
        {
            try
            {
                return Parse<T>(TryStr(value, def));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return Parse<T>(def);
            }
        }

        /// <summary>
        /// The value as an int: numbers are rounded, text is parsed (a whole-valued "3.0" is 3).
        /// </summary>
        public static int TryInt(this object value, int def = 0)
        {
            value = Unwrap(value);
            if (value == null) return def;
            if (value is int) return (int)value;
            if (value is bool) return (bool)value ? 1 : 0;
            decimal d;
            if (!TryDecimal(value, out d) || d > int.MaxValue || d < int.MinValue) return def;
            return (int)Math.Round(d, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The value as a decimal; text may carry thousands separators and surrounding blanks.
        /// </summary>
        public static decimal TryDec(this object value, decimal def = 0m)
        {
            decimal d;
            return TryDecimal(Unwrap(value), out d) ? d : def;
        }

        private static bool TryDecimal(object value, out decimal d)
        {
            d = 0m;
            if (value == null) return false;
            if (value is decimal) { d = (decimal)value; return true; }
            if (value is double || value is float)
            {
                var dbl = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(dbl) || double.IsInfinity(dbl) || Math.Abs(dbl) > (double)decimal.MaxValue) return false;
                d = (decimal)dbl;
                return true;
            }
            if (value is IConvertible && !(value is string) && !(value is char) && !(value is DateTime) && !(value is bool))
            {
                try { d = Convert.ToDecimal(value, CultureInfo.InvariantCulture); return true; }
                catch (OverflowException) { return false; }
            }
            var s = Text(value);
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Trim();
            return decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out d)
                || decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out d);
        }

        /// <summary>
        /// The value as a bool: "true"/"false" in any case, "1"/"0", or a number (non-zero is true).
        /// </summary>
        public static bool TryBool(this object value, bool def = false)
        {
            value = Unwrap(value);
            if (value == null) return def;
            if (value is bool) return (bool)value;
            var s = Text(value).Trim();
            bool b;
            if (bool.TryParse(s, out b)) return b;
            decimal d;
            return TryDecimal(s, out d) ? d != 0m : def;
        }

        /// <summary>
        /// The value as a date, or null when it is empty or not a date. Besides the culture's own
        /// forms, "yyyy-MM-dd[ HH:mm:ss]", "yyyy/MM/dd" and "yyyyMMdd" are read.
        /// </summary>
        public static DateTime? TryDateTime(this object value)
        {
            value = Unwrap(value);
            if (value == null) return null;
            if (value is DateTime) return (DateTime)value;
            if (value is DateTimeOffset) return ((DateTimeOffset)value).DateTime;
            var s = Text(value).Trim();
            if (s.Length == 0) return null;
            DateTime dt;
            if (DateTime.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out dt)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            return null;
        }

        /// <summary>
        /// True when the text holds at least one Chinese character (codes must not).
        /// </summary>
        public static bool IsHasChinese(this string value)
        {
            return !string.IsNullOrEmpty(value) && ChineseChars.IsMatch(value);
        }

        /// <summary>
        /// Cuts the text to at most <paramref name="length"/> display columns, a character outside
        /// ASCII counting two (the width of a varchar column that stores it in a double-byte code).
        /// </summary>
        public static string GetString(string value, int length)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var width = 0;
            for (var i = 0; i < value.Length; i++)
            {
                width += value[i] > 0x7F ? 2 : 1;
                if (width > length) return value.Substring(0, i);
            }
            return value;
        }

        /// <summary>
        /// Rounds to the given number of decimal places, as Math.Round does (to even at a tie).
        /// </summary>
        public static decimal Round(this decimal value, int decimals)
        {
            return Math.Round(value, decimals);
        }

        /// <summary>
        /// Strict conversion of text to <typeparamref name="T"/>; bad input throws.
        /// </summary>
        public static T Parse<T>(this string value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (string.IsNullOrEmpty(value) && type != typeof(T)) return default(T);
            if (type.IsEnum) return (T)Enum.Parse(type, value, true);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps each row to a new <typeparamref name="T"/>, filling the public writable properties
        /// whose names match a column (case-insensitive) with the converted cell value.
        /// </summary>
        public static IEnumerable<T> ConvertToModel<T>(this DataTable table) where T : new()
        {
            if (table == null) yield break;
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && table.Columns.Contains(p.Name))
                .ToList();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var p in props)
                {
                    var v = row[p.Name];
                    if (v == DBNull.Value) continue;
                    p.SetValue(item, ChangeType(v, p.PropertyType), null);
                }
                yield return item;
            }
        }

        internal static object ChangeType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return Enum.ToObject(target, value);
            if (target == typeof(Guid)) return new Guid(value.ToString());
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
