using System;
using System.Linq;
using System.Reflection;

namespace EVMETOR.ESHOP5.AutoMapper
{
    /// <summary>Copies an entity onto a DTO (or the other way) by property name.</summary>
    public static class AutoMapperHelper
    {
        /// <summary>
        /// Sets every writable property of <paramref name="dest"/> from the readable property of
        /// <paramref name="source"/> of the same name whose value it can take (a nullable and its
        /// underlying type both count); the other properties keep their values. Returns dest.
        /// </summary>
        public static TDest MapTo<TSource, TDest>(TSource source, TDest dest)
        {
            if (source == null || dest == null) return dest;
            foreach (PropertyInfo to in typeof(TDest).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                PropertyInfo from = typeof(TSource).GetProperty(to.Name, BindingFlags.Public | BindingFlags.Instance);
                if (from == null || !from.CanRead || from.GetIndexParameters().Length > 0) continue;
                Type fromType = Nullable.GetUnderlyingType(from.PropertyType) ?? from.PropertyType;
                Type toType = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                if (!toType.IsAssignableFrom(fromType)) continue;
                object value = from.GetValue(source, null);
                if (value == null && to.PropertyType.IsValueType && Nullable.GetUnderlyingType(to.PropertyType) == null) continue;
                to.SetValue(dest, value, null);
            }
            return dest;
        }

        /// <summary>A new TDest with the source's values copied into the properties of the same name.</summary>
        public static TDest Map<TDest>(this object source) where TDest : new()
        {
            if (source == null) return new TDest();
            MethodInfo mapTo = typeof(AutoMapperHelper).GetMethod("MapTo").MakeGenericMethod(source.GetType(), typeof(TDest));
            return (TDest)mapTo.Invoke(null, new object[] { source, new TDest() });
        }
    }
}
