using System;
using System.Linq;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Copies between the distribution DTOs and their entities by property name: Cast makes the entity of a DTO
    /// line (AP approval), MapTo writes a set of values back onto a DTO (DI import, which drops the trailing zeros
    /// of its quantities and amounts that way).
    /// </summary>
    public static class DTOExtensions
    {
        /// <summary>A new T holding the DTO's values of the properties both have.</summary>
        public static T Cast<T>(this BaseEntityDTO dto) where T : new()
        {
            return dto.MapTo(new T());
        }

        /// <summary>
        /// Sets each writable property of dest from the readable property of the same name of source whose value
        /// it can take; decimals are written without trailing zeros (1.5000 as 1.5). Returns dest.
        /// </summary>
        public static TDest MapTo<TDest>(this object source, TDest dest)
        {
            if (source == null || dest == null) return dest;
            foreach (PropertyInfo to in dest.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                PropertyInfo from = source.GetType().GetProperty(to.Name, BindingFlags.Public | BindingFlags.Instance);
                if (from == null || !from.CanRead || from.GetIndexParameters().Length > 0) continue;
                Type fromType = Nullable.GetUnderlyingType(from.PropertyType) ?? from.PropertyType;
                Type toType = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                if (!toType.IsAssignableFrom(fromType)) continue;
                object value = from.GetValue(source, null);
                if (value == null && to.PropertyType.IsValueType && Nullable.GetUnderlyingType(to.PropertyType) == null) continue;
                if (value is decimal) value = (decimal)value / 1.000000000000000000000000000000000m;
                to.SetValue(dest, value, null);
            }
            return dest;
        }
    }
}
