using System;
using System.Globalization;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes DateTime / DateTime? as local text "yyyy-MM-dd HH:mm:ss" and reads that text back
    /// (and the other usual date forms). Null, and an empty string on reading, stand for no date;
    /// a non-nullable property then gets DateTime.MinValue.
    /// </summary>
    public class EvmetorDateTimeConverter : JsonConverter
    {
        protected virtual string Format
        {
            get { return "yyyy-MM-dd HH:mm:ss"; }
        }

        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(DateTime);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(((DateTime)value).ToString(Format, CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var nullable = Nullable.GetUnderlyingType(objectType) != null;
            DateTime? value;
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.Undefined:
                    value = null;
                    break;
                case JsonToken.Date:
                    value = reader.Value is DateTimeOffset ? ((DateTimeOffset)reader.Value).LocalDateTime : (DateTime)reader.Value;
                    break;
                case JsonToken.String:
                    var text = (string)reader.Value;
                    value = SIConverter.TryDateTime(text);
                    if (value == null && !string.IsNullOrWhiteSpace(text))
                        throw new JsonSerializationException(string.Format("日期格式不正确：{0}（{1}）", text, reader.Path));
                    break;
                default:
                    throw new JsonSerializationException(string.Format("日期格式不正确：{0}（{1}）", reader.Value, reader.Path));
            }
            if (value == null) return nullable ? (object)null : DateTime.MinValue;
            return value.Value;
        }
    }

    /// <summary>
    /// The date-only form of <see cref="EvmetorDateTimeConverter"/>: writes "yyyy-MM-dd".
    /// </summary>
    public class EvmetorDateTimeYMDConverter : EvmetorDateTimeConverter
    {
        protected override string Format
        {
            get { return "yyyy-MM-dd"; }
        }
    }
}
