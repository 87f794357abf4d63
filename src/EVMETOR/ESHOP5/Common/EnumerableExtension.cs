using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Extensions on sequences and queries.
    /// </summary>
    public static class EnumerableExtension
    {
        /// <summary>Runs the action on each item of the sequence, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }

        /// <summary>
        /// A table with one column per public readable property of <typeparamref name="T"/> (named
        /// as the property, typed by it, nullable types by their underlying type) and one row per
        /// item; a null value is DBNull.
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> source)
        {
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToList();
            var dt = new DataTable(typeof(T).Name);
            foreach (var p in props)
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            if (source == null) return dt;
            foreach (var item in source)
            {
                var row = dt.NewRow();
                foreach (var p in props)
                    row[p.Name] = (item == null ? null : p.GetValue(item, null)) ?? DBNull.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Keeps the items that match any of the predicates. The predicates are joined into one
        /// OR expression, so an Entity Framework query still runs as one SQL statement. With no
        /// predicate the query is returned unchanged.
        /// </summary>
        public static IQueryable<T> WhereOR<T>(this IQueryable<T> source, params Expression<Func<T, bool>>[] predicates)
        {
            if (predicates == null || predicates.Length == 0) return source;
            var parameter = Expression.Parameter(typeof(T), "e");
            Expression body = null;
            foreach (var predicate in predicates)
            {
                var part = new ParameterReplacer(predicate.Parameters[0], parameter).Visit(predicate.Body);
                body = body == null ? part : Expression.OrElse(body, part);
            }
            return source.Where(Expression.Lambda<Func<T, bool>>(body, parameter));
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }

    /// <summary>
    /// DataTable conversions.
    /// </summary>
    public static class DataTableExtensions
    {
        /// <summary>The table of the items, as <see cref="EnumerableExtension.ToDataTable{T}"/>.</summary>
        public static DataTable ToDataTable<T>(IEnumerable<T> source)
        {
            return source.ToDataTable();
        }
    }
}
