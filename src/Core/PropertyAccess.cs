using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Reads, writes and copies columns by name for the generic sheet and info services, which
    /// know their entities and DTOs only as type parameters. A property that a subclass hides
    /// with its own declaration of the same name is taken from the most derived class.
    /// </summary>
    internal static class PropertyAccess
    {
        public static PropertyInfo Find(Type type, string name)
        {
            PropertyInfo found = null;
            int depth = -1;
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.Name != name || p.GetIndexParameters().Length > 0)
                    continue;
                int d = Depth(p.DeclaringType);
                if (d > depth)
                {
                    found = p;
                    depth = d;
                }
            }
            return found;
        }

        public static object Get(object target, string name)
        {
            if (target == null)
                return null;
            PropertyInfo p = Find(target.GetType(), name);
            return p != null && p.CanRead ? p.GetValue(target, null) : null;
        }

        /// <summary>
        /// Sets the property when the object has it, it is writable and the value fits its type;
        /// returns whether it was set.
        /// </summary>
        public static bool Set(object target, string name, object value)
        {
            if (target == null)
                return false;
            PropertyInfo p = Find(target.GetType(), name);
            if (p == null || !p.CanWrite || !Fits(p.PropertyType, value))
                return false;
            p.SetValue(target, value, null);
            return true;
        }

        /// <summary>
        /// Copies every readable property of the source to the writable property of the same
        /// name on the destination when the value fits; returns the destination.
        /// </summary>
        public static TDest Copy<TSource, TDest>(TSource source, TDest dest)
        {
            if (source == null || dest == null)
                return dest;
            foreach (PropertyInfo sp in Readable(source.GetType()))
            {
                PropertyInfo dp = Find(dest.GetType(), sp.Name);
                if (dp == null || !dp.CanWrite || !Assignable(dp.PropertyType, sp.PropertyType))
                    continue;
                object value = sp.GetValue(source, null);
                if (Fits(dp.PropertyType, value))
                    dp.SetValue(dest, value, null);
            }
            return dest;
        }

        /// <summary>
        /// Copy for the destination's properties that are still empty (null): the values the
        /// destination already holds stay.
        /// </summary>
        public static TDest CopyMissing<TSource, TDest>(TSource source, TDest dest)
        {
            if (source == null || dest == null)
                return dest;
            foreach (PropertyInfo sp in Readable(source.GetType()))
            {
                PropertyInfo dp = Find(dest.GetType(), sp.Name);
                if (dp == null || !dp.CanWrite || !dp.CanRead || dp.GetIndexParameters().Length > 0 || dp.GetValue(dest, null) != null
                    || !Assignable(dp.PropertyType, sp.PropertyType))
                    continue;
                object value = sp.GetValue(source, null);
                if (Fits(dp.PropertyType, value))
                    dp.SetValue(dest, value, null);
            }
            return dest;
        }

        /// <summary>
        /// x =&gt; x.name == value, with the value sent to the database as a parameter.
        /// </summary>
        public static Expression<Func<T, bool>> IsEqual<T, TValue>(string name, TValue value)
        {
            ParameterExpression x = Expression.Parameter(typeof(T), "x");
            Expression member = Member(x, typeof(T), name);
            Expression constant = Expression.Field(Expression.Constant(new Holder<TValue> { Value = value }), "Value");
            if (member.Type != typeof(TValue))
                constant = Expression.Convert(constant, member.Type);
            return Expression.Lambda<Func<T, bool>>(Expression.Equal(member, constant), x);
        }

        /// <summary>
        /// x =&gt; values.Contains(x.name).
        /// </summary>
        public static Expression<Func<T, bool>> IsIn<T>(string name, List<string> values)
        {
            ParameterExpression x = Expression.Parameter(typeof(T), "x");
            Expression member = Member(x, typeof(T), name);
            MethodInfo contains = typeof(Enumerable).GetMethods()
                .Single(m => m.Name == "Contains" && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(string));
            Expression list = Expression.Field(Expression.Constant(new Holder<List<string>> { Value = values }), "Value");
            return Expression.Lambda<Func<T, bool>>(Expression.Call(contains, list, member), x);
        }

        /// <summary>
        /// x =&gt; (object)x.name, or null when T has no such property.
        /// </summary>
        public static Expression<Func<T, object>> Selector<T>(string name)
        {
            if (string.IsNullOrEmpty(name) || Find(typeof(T), name) == null)
                return null;
            ParameterExpression x = Expression.Parameter(typeof(T), "x");
            return Expression.Lambda<Func<T, object>>(Expression.Convert(Member(x, typeof(T), name), typeof(object)), x);
        }

        /// <summary>
        /// Projects each source row into a new TDest, filling the properties of the same name (a
        /// nullable column fills a plain property, with its default for NULL); built as one
        /// expression so that the database does the work.
        /// </summary>
        public static IQueryable<TDest> Project<TSource, TDest>(IQueryable<TSource> source)
        {
            ParameterExpression x = Expression.Parameter(typeof(TSource), "x");
            var bindings = new List<MemberBinding>();
            foreach (PropertyInfo sp in Readable(typeof(TSource)))
            {
                PropertyInfo dp = Find(typeof(TDest), sp.Name);
                bool lifted = dp != null && Nullable.GetUnderlyingType(sp.PropertyType) == dp.PropertyType;
                if (dp == null || !dp.CanWrite || (!lifted && !Assignable(dp.PropertyType, sp.PropertyType)))
                    continue;
                Expression value = Member(x, typeof(TSource), sp.Name);
                if (lifted)
                    value = Expression.Coalesce(value, Expression.Constant(Activator.CreateInstance(dp.PropertyType), dp.PropertyType));
                else if (value.Type != dp.PropertyType)
                    value = Expression.Convert(value, dp.PropertyType);
                bindings.Add(Expression.Bind(dp, value));
            }
            Expression body = Expression.MemberInit(Expression.New(typeof(TDest)), bindings);
            return source.Select(Expression.Lambda<Func<TSource, TDest>>(body, x));
        }

        /// <summary>
        /// Orders by the key selector. A boxing conversion to object is taken off first, because
        /// LINQ to Entities cannot sort by object.
        /// </summary>
        public static IQueryable<T> Sort<T>(IQueryable<T> query, LambdaExpression keySelector, bool asc)
        {
            Expression body = keySelector.Body;
            while ((body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked) && body.Type == typeof(object))
                body = ((UnaryExpression)body).Operand;
            LambdaExpression key = Expression.Lambda(body, keySelector.Parameters);
            MethodInfo method = typeof(Queryable).GetMethods()
                .Single(m => m.Name == (asc ? "OrderBy" : "OrderByDescending") && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(T), body.Type);
            return (IQueryable<T>)method.Invoke(null, new object[] { query, key });
        }

        /// <summary>
        /// Pages with a 1-based page index (0 reads as the first page) when both values are given.
        /// </summary>
        public static IQueryable<T> Page<T>(IQueryable<T> query, int? pageIndex, int? pageSize)
        {
            if (pageIndex.HasValue && pageSize.HasValue)
                query = query.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value);
            return query;
        }

        private static Expression Member(ParameterExpression x, Type type, string name)
        {
            PropertyInfo p = Find(type, name);
            if (p == null)
                throw new NotSupportedException(string.Format("{0} has no column {1}.", type.Name, name));
            return Expression.Property(x, p);
        }

        private static IEnumerable<PropertyInfo> Readable(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First());
        }

        private static bool Assignable(Type dest, Type source)
        {
            return dest.IsAssignableFrom(source) || Nullable.GetUnderlyingType(dest) == source;
        }

        private static bool Fits(Type type, object value)
        {
            if (value == null)
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            return type.IsInstanceOfType(value) || Nullable.GetUnderlyingType(type) == value.GetType();
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (Type t = type; t != null; t = t.BaseType)
                depth++;
            return depth;
        }

        internal sealed class Holder<TValue>
        {
            public TValue Value;
        }
    }
}
