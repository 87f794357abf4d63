using System;
using System.Globalization;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Writes decimal / decimal? amounts and quantities (and whole counts) as JSON numbers without the trailing zeros
    /// of the column scale (12.5000 is written 12.5, 3.0000 as 3), and reads numbers or numeric
    /// text back. Null, and an empty string on reading, give null (0 for a non-nullable property).
    /// </summary>
    public class EvmetorDecimalConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(decimal);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // Dividing by 1 with the highest scale drops the trailing zeros and keeps the value.
            writer.WriteValue(Convert.ToDecimal(value, CultureInfo.InvariantCulture) / 1.0000000000000000000000000000m);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var nullable = Nullable.GetUnderlyingType(objectType) != null;
            decimal? value;
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                case JsonToken.Undefined:
                    value = null;
                    break;
                case JsonToken.Integer:
                case JsonToken.Float:
                    value = Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
                    break;
                case JsonToken.String:
                    var text = ((string)reader.Value).Trim();
                    decimal d;
                    if (text.Length == 0)
                        value = null;
                    else if (decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out d))
                        value = d;
                    else
                        throw new JsonSerializationException(string.Format("数值格式不正确：{0}（{1}）", text, reader.Path));
                    break;
                default:
                    throw new JsonSerializationException(string.Format("数值格式不正确：{0}（{1}）", reader.Value, reader.Path));
            }
            if (value == null) return nullable ? (object)null : 0m;
            return value.Value;
        }
    }
}
