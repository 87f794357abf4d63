using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// One sort key: a property name and its direction.
    /// </summary>
    public class SortCondition
    {
        public SortCondition(string propertyName, ListSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; private set; }

        public ListSortDirection Direction { get; private set; }
    }

    /// <summary>
    /// Orders a query by property names given at run time.
    /// </summary>
    public static class CollectionPropertySorter<T>
    {
        /// <summary>
        /// Orders the source by the conditions, the first one being the main key (OrderBy, then
        /// ThenBy). A name that is not a public property of <typeparamref name="T"/> throws.
        /// </summary>
        public static IQueryable<T> GetOrderSource(IQueryable<T> source, IEnumerable<SortCondition> sortConditions)
        {
            var first = true;
            foreach (var condition in sortConditions ?? Enumerable.Empty<SortCondition>())
            {
                var parameter = Expression.Parameter(typeof(T), "e");
                var property = Expression.Property(parameter, condition.PropertyName);
                var key = Expression.Lambda(property, parameter);
                var method = (first ? "OrderBy" : "ThenBy") + (condition.Direction == ListSortDirection.Descending ? "Descending" : string.Empty);
                source = source.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                    new[] { typeof(T), property.Type }, source.Expression, Expression.Quote(key)));
                first = false;
            }
            return source;
        }
    }
}
