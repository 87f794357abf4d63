using System;
using System.ComponentModel;
using System.Reflection;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>Small helpers on values the sheets show or test: emptiness of text, the display text of a value.</summary>
    public static class ValueExtensions
    {
        /// <summary>Whether the text is null or empty.</summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The display text of a value: an enum member's [Description] (its name without one); any other value its text;
        /// null an empty text.
        /// </summary>
        public static string GetEnumDescription(this object value)
        {
            if (value == null)
                return string.Empty;
            Enum member = value as Enum;
            if (member == null)
                return Convert.ToString(value);
            FieldInfo field = member.GetType().GetField(member.ToString());
            DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description == null ? member.ToString() : description.Description;
        }
    }
}
