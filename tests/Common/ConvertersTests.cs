/*
 * Pins down the shared conversion helpers. It covers the Try* family, which turns loose input
 * (strings, DBNull, JSON values) into typed values with a fallback. It also covers display-width
 * string cutting, strict Parse, DataTable-to-model mapping, the custom JSON converters for dates
 * and decimals, and the round trip of encoded stored-value amounts. The helpers are called both as
 * static methods and as extension methods, with the same expected results either way.
 */
using System;
using System.Data;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Common
{
    public class ConvertersTests
    {
        [Fact]
        public void TryConversions_fall_back_to_the_default_on_bad_input()
        {
            // With no default given, TryDec falls back to 0, and DBNull with a default of -1 gives
            // -1. The next line shows that surrounding blanks and a thousands separator are
            // accepted: " 1,234.50 " becomes 1234.5.
            Assert.Equal(0m, SIConverter.TryDec("abc"));
            Assert.Equal(-1m, SIConverter.TryDec(DBNull.Value, -1m));
            Assert.Equal(1234.5m, SIConverter.TryDec(" 1,234.50 "));
            Assert.Equal(2.5m, new JValue(2.5).TryDec());
            // A decimal string with a zero fraction is accepted ("3.0" gives 3). A number beyond
            // the int range does not throw; it falls back to the default.
            Assert.Equal(3, SIConverter.TryInt("3.0"));
            Assert.Equal(1, SIConverter.TryInt("x", 1));
            Assert.Equal(1, SIConverter.TryInt("99999999999", 1));
            // "1" counts as true, and so does a JValue holding "True". An unknown word gives
            // false, or the supplied default as in "maybe".TryBool(true).
            Assert.True(SIConverter.TryBool("1"));
            Assert.True(SIConverter.TryBool(new JValue("True")));
            Assert.False(SIConverter.TryBool("maybe"));
            Assert.True("maybe".TryBool(true));
            // TryStr treats null and the empty string alike as missing and returns the fallback.
            Assert.Equal("false", SIConverter.TryStr(null, "false"));
            Assert.Equal("false", SIConverter.TryStr("", "false"));
            Assert.Equal("A01", "A01".TryStr());
            // Both the compact yyyyMMdd form and the dashed form with a time parse. Unparseable
            // text and DBNull give null instead of throwing.
            Assert.Equal(new DateTime(2020, 1, 5), SIConverter.TryDateTime("20200105"));
            Assert.Equal(new DateTime(2020, 1, 5, 8, 30, 0), SIConverter.TryDateTime("2020-01-05 08:30:00"));
            Assert.Null(SIConverter.TryDateTime("not a date"));
            Assert.Null(SIConverter.TryDateTime(DBNull.Value));
            Assert.True(SIConverter.IsHasChinese("A01商品"));
            Assert.False("A-01".IsHasChinese());
            // A null string is reported as having no Chinese characters rather than throwing.
            Assert.False(SIConverter.IsHasChinese(null));
        }

        [Fact]
        public void GetString_cuts_by_display_width_and_Parse_is_strict()
        {
            // A Chinese character counts as two columns. "ab" takes 2 and "商" brings the width to
            // 4, but "品" would make 6 > 5, so the cut stops at "ab商". A limit beyond the width
            // returns the string whole.
            Assert.Equal("ab商", SIConverter.GetString("ab商品", 5));
            Assert.Equal("abc", SIConverter.GetString("abc", 20));
            Assert.True(SIConverter.Parse<bool>("false") == false);
            // Parse<bool> is strict: "yes" throws FormatException where TryBool would fall back.
            Assert.Throws<FormatException>(() => SIConverter.Parse<bool>("yes"));
        }

        [Fact]
        public void ConvertToModel_fills_matching_properties_and_skips_nulls()
        {
            // Column names match properties without regard to case (ITEM_NO fills item_no). The
            // extra column has no property and is ignored, and a DBNull cell leaves the nullable
            // property null.
            var dt = new DataTable();
            dt.Columns.Add("ITEM_NO", typeof(string));
            dt.Columns.Add("qty", typeof(decimal));
            dt.Columns.Add("extra", typeof(int));
            dt.Rows.Add("A1", 2.5m, 7);
            dt.Rows.Add("A2", DBNull.Value, 8);
            var rows = new System.Collections.Generic.List<Line>(SIConverter.ConvertToModel<Line>(dt));
            Assert.Equal(2, rows.Count);
            Assert.Equal("A1", rows[0].item_no);
            Assert.Equal(2.5m, rows[0].qty);
            Assert.Null(rows[1].qty);
        }

        /// <summary>
        /// Target model for ConvertToModel; only these two properties receive values.
        /// </summary>
        public class Line
        {
            public string item_no { get; set; }
            public decimal? qty { get; set; }
        }

        /// <summary>
        /// Each property carries one custom converter, on nullable and non-nullable types, so one
        /// round trip checks them all.
        /// </summary>
        public class Sheet
        {
            [JsonConverter(typeof(EvmetorDateTimeConverter))]
            public DateTime? oper_date { get; set; }

            [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
            public DateTime valid_date { get; set; }

            [JsonConverter(typeof(EvmetorDecimalConverter))]
            public decimal? sheet_amt { get; set; }

            [JsonConverter(typeof(EvmetorDecimalConverter))]
            public decimal price { get; set; }
        }

        [Fact]
        public void Json_converters_write_their_formats_and_read_them_back()
        {
            var sheet = new Sheet { oper_date = new DateTime(2021, 3, 4, 5, 6, 7), valid_date = new DateTime(2021, 12, 31, 23, 0, 0), sheet_amt = 12.5000m, price = 3.0000m };
            var json = JsonConvert.SerializeObject(sheet);
            // The full-date converter writes "yyyy-MM-dd HH:mm:ss" and the YMD one drops the time.
            // The decimal converter trims trailing zeros but keeps one place for whole numbers
            // (3.0000 is written as 3.0).
            Assert.Equal("{\"oper_date\":\"2021-03-04 05:06:07\",\"valid_date\":\"2021-12-31\",\"sheet_amt\":12.5,\"price\":3.0}", json);

            var back = JsonConvert.DeserializeObject<Sheet>(json);
            Assert.Equal(sheet.oper_date, back.oper_date);
            // Only the date part survives the YMD form, so 23:00 on 31 Dec reads back as midnight.
            Assert.Equal(new DateTime(2021, 12, 31), back.valid_date);
            Assert.Equal(12.5m, back.sheet_amt);
            Assert.Equal(3m, back.price);

            // Empty strings and null read as null for nullable targets, and as DateTime.MinValue
            // for the non-nullable date. A quoted number is parsed as a decimal.
            var blanks = JsonConvert.DeserializeObject<Sheet>("{\"oper_date\":\"\",\"valid_date\":null,\"sheet_amt\":\"\",\"price\":\"7.25\"}");
            Assert.Null(blanks.oper_date);
            Assert.Equal(DateTime.MinValue, blanks.valid_date);
            Assert.Null(blanks.sheet_amt);
            Assert.Equal(7.25m, blanks.price);

            // A malformed date or a non-numeric decimal is not swallowed; it reaches the caller as
            // JsonSerializationException.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Sheet>("{\"oper_date\":\"31/31/2021\"}"));
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Sheet>("{\"price\":\"abc\"}"));
        }

        [Fact]
        public void Stored_value_amounts_decode_to_what_was_encoded()
        {
            // AmountEncrypt accepts a decimal or a string, and its output is not the plain number.
            var a = LockOper.AmountEncrypt(1234.56m);
            var b = LockOper.AmountEncrypt("0");
            Assert.NotEqual("1234.56", a);
            Assert.Equal(1234.56m, LockOper.AmountDecrypt(a));
            // An empty string decodes as 0, while plain unencoded digits are rejected with
            // FormatException.
            Assert.Equal(0m, LockOper.AmountDecrypt(""));
            // BatchAmountDecrypt takes encoded values joined by quote, newline, quote and returns
            // each one decoded as a plain string.
            Assert.Equal(new[] { "1234.56", "0" }, LockOper.BatchAmountDecrypt(string.Join("'\n'", a, b)));
            Assert.Throws<FormatException>(() => LockOper.AmountDecrypt("1234.56"));
        }
    }
}
