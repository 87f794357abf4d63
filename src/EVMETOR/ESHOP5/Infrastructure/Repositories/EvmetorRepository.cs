/*
 * A DbContext that maps each eligible entity class to a table of the same name and offers generic
 * add, remove and update helpers plus filtered, sorted and paged queries over Set<T>. Writes are
 * only staged: the helpers change the tracking state of instances, and nothing reaches the
 * database until Save. Before an update or removal, Tracked resolves the caller's object to the
 * one instance the context tracks for that key, so a detached copy can be passed in. Two raw-SQL
 * readers bypass the model, and both join any transaction already open on the context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EntityKey = System.Data.Entity.Core.EntityKey;
using EntityState = System.Data.Entity.EntityState;

namespace EVMETOR.ESHOP5.Infrastructure.Repositories
{
    /// <summary>
    /// The application's unit of work over the SQL Server database named by the connection string
    /// issESHOP5 (stored Base64-encoded). The schema is given; nothing here creates or migrates it.
    /// </summary>
    public partial class EvmetorRepository : DbContext
    {
        static EvmetorRepository()
        {
            // A null initializer makes EF skip its database existence and model compatibility
            // checks, so a class that does not match its table fails only when a query touches the
            // mismatched column.
            System.Data.Entity.Database.SetInitializer<EvmetorRepository>(null);
        }

        public EvmetorRepository()
            : base(ConnectionString())
        {
        }

        /// <summary>
        /// Decodes issESHOP5. The password is kept in the opened connection's string, because
        /// callers build their own SqlConnection from Database.Connection.ConnectionString.
        /// </summary>
        private static string ConnectionString()
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["issESHOP5"];
            if (setting == null || string.IsNullOrEmpty(setting.ConnectionString))
            {
                throw new ConfigurationErrorsException("The connection string issESHOP5 is not configured.");
            }
            // The setting must be Base64 text of an ASCII connection string. Text that is not
            // valid Base64 makes Convert throw FormatException, and an unknown keyword makes the
            // builder throw ArgumentException.
            string decoded = Encoding.ASCII.GetString(Convert.FromBase64String(setting.ConnectionString));
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(decoded);
            builder.PersistSecurityInfo = true;
            return builder.ConnectionString;
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Tables are named exactly as the classes, so t_wm_express maps to the table
            // t_wm_express, not a plural form.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // Decimal properties get 16 digits with 4 after the point, so values reach at most
            // 999999999999.9999.
            modelBuilder.Properties<decimal>().Configure(p => p.HasPrecision(16, 4));
            // A second rule, added after the general one, gives the decimals marked as identity,
            // such as the flow_id keys, 18 digits and no fraction.
            modelBuilder.Properties<decimal>()
                .Where(p => p.GetCustomAttributes(typeof(DatabaseGeneratedAttribute), true)
                    .Cast<DatabaseGeneratedAttribute>().Any(a => a.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity))
                .Configure(p => p.HasPrecision(18, 0));
            // Tables the code reaches only through Set<T>, Add, Remove or SqlQuery have no DbSet.
            foreach (Type type in typeof(t_bd_item_info).Assembly.GetTypes())
            {
                // Only concrete classes in the namespace of t_bd_item_info whose names start with
                // t_ or mess_t_ are registered. The comparison is ordinal and case-sensitive, so
                // classes such as ti stay out of the model.
                if (type.IsClass && !type.IsAbstract && type.Namespace == typeof(t_bd_item_info).Namespace
                    && (type.Name.StartsWith("t_", StringComparison.Ordinal) || type.Name.StartsWith("mess_t_", StringComparison.Ordinal)))
                {
                    // Registration puts the type in the model without a DbSet property, so
                    // Set<T>() works for it; each registered class needs a key EF can find, or
                    // building the model throws.
                    modelBuilder.RegisterEntityType(type);
                }
            }
        }

        /// <summary>Writes the pending changes; returns the number of rows written.</summary>
        public int Save()
        {
            return SaveChanges();
        }

        public void Add<T>(T entity) where T : class
        {
            Set<T>().Add(entity);
        }

        public void Add<T>(List<T> entities) where T : class
        {
            Set<T>().AddRange(entities);
        }

        /// <summary>
        /// A detached copy with the right key can be removed without loading the row. An entity
        /// still in the Added state is detached instead, and no DELETE is sent for it.
        /// </summary>
        public void Remove<T>(T entity) where T : class
        {
            Set<T>().Remove(Tracked(entity));
        }

        public void Remove<T>(List<T> entities) where T : class
        {
            foreach (T entity in entities.ToList())
            {
                Remove(entity);
            }
        }

        /// <summary>Writes every column of the row.</summary>
        public void Update<T>(T entity) where T : class
        {
            T tracked = Tracked(entity);
            DbEntityEntry<T> entry = Entry(tracked);
            if (!ReferenceEquals(tracked, entity))
            {
                // The context tracks one object per key, so when another instance was already
                // loaded, the caller's scalar values are copied onto it. Example: row P1 is loaded
                // as A and passed in again as B; B's values go into A, and A is written.
                entry.CurrentValues.SetValues(entity);
            }
            // A pending insert keeps the Added state and is still inserted. Any other state
            // becomes Modified, which writes every mapped column, and SaveChanges throws
            // DbUpdateConcurrencyException if no row has that key.
            if (entry.State != EntityState.Added)
            {
                entry.State = EntityState.Modified;
            }
        }

        public void Update<T>(List<T> entities) where T : class
        {
            foreach (T entity in entities)
            {
                Update(entity);
            }
        }

        /// <summary>Marks the row changed again, so that every column is written back.</summary>
        public void UpdateRelative<T>(T entity) where T : class
        {
            Update(entity);
        }

        /// <summary>Writes only the named columns of the row; with no list (null), every column.</summary>
        public void UpdateProperties<T>(T entity, List<Expression<Func<T, object>>> properties) where T : class
        {
            // An empty list still attaches a detached entity but marks no column, so Save writes
            // nothing for it.
            if (properties == null)
            {
                Update(entity);
                return;
            }
            T tracked = Tracked(entity);
            DbEntityEntry<T> entry = Entry(tracked);
            foreach (Expression<Func<T, object>> property in properties)
            {
                // PropertyName reduces the expression to one property, e.g. e => e.send_qty ?? 0
                // gives send_qty; an expression that names no property throws ArgumentException.
                DbPropertyEntry column = entry.Property(PropertyName(property));
                if (!ReferenceEquals(tracked, entity))
                {
                    column.CurrentValue = typeof(T).GetProperty(column.Name).GetValue(entity, null);
                }
                if (entry.State != EntityState.Added)
                {
                    // Only the flagged columns enter the UPDATE. An Added entity needs no flag,
                    // because every column is inserted.
                    column.IsModified = true;
                }
            }
        }

        public void UpdateProperties<T>(List<T> entities, List<Expression<Func<T, object>>> properties) where T : class
        {
            foreach (T entity in entities)
            {
                UpdateProperties(entity, properties);
            }
        }

        public IQueryable<T> Find<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Set<T>().Where(predicate);
        }

        public IQueryable<T> GetByExpression<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            return Set<T>().Where(predicate);
        }

        /// <summary>
        /// orderBy may box a value-type key to object, e.g. e =&gt; e.oper_date; Sort strips that
        /// conversion so the sort translates to SQL. A null orderBy leaves the rows unsorted.
        /// </summary>
        public IQueryable<T> Query<T>(Expression<Func<T, bool>> predicate, Expression<Func<T, object>> orderBy, bool asc = true) where T : class
        {
            return Sort(Set<T>().Where(predicate), orderBy, asc);
        }

        public IQueryable<T> Query<T, TKey>(Expression<Func<T, bool>> predicate, Expression<Func<T, TKey>> orderBy, bool asc = true) where T : class
        {
            return Sort(Set<T>().Where(predicate), orderBy, asc);
        }

        /// <summary>
        /// Filters and sorts. withDefaultQuery asks for the table's default filter on top; no
        /// table of this model defines one, so every row that matches the predicates is read.
        /// </summary>
        public IQueryable<T> Query<T, TKey>(List<Expression<Func<T, bool>>> predicate, Expression<Func<T, TKey>> orderBy, bool asc = true,
            bool withDefaultQuery = false) where T : class
        {
            return Sort(Filter(predicate), orderBy, asc);
        }

        public IQueryable<T> Query<T, TKey>(List<Expression<Func<T, bool>>> predicate, Expression<Func<T, TKey>> orderBy,
            int? pageIndex, int? pageSize, out int total) where T : class
        {
            return Query(predicate, orderBy, true, pageIndex, pageSize, out total);
        }

        /// <summary>
        /// Filters, counts and sorts (by the key when no order is given); with both pageIndex
        /// (1-based) and pageSize given, returns that page only. total is the count before paging.
        /// </summary>
        public IQueryable<T> Query<T, TKey>(List<Expression<Func<T, bool>>> predicate, Expression<Func<T, TKey>> orderBy, bool asc,
            int? pageIndex, int? pageSize, out int total) where T : class
        {
            IQueryable<T> query = Filter(predicate);
            // Count runs its own SQL before paging, so total covers all matches; 45 matches with
            // pageSize 20 give total 45 and three pages.
            total = query.Count();
            // The query is always sorted before Page, because LINQ to Entities allows Skip only on
            // ordered input. Without orderBy the key order stands in, which also keeps pages
            // stable between calls.
            return Page(orderBy == null ? SortByKey(query, asc) : Sort(query, orderBy, asc), pageIndex, pageSize);
        }

        /// <summary>
        /// As above, with the order given as a function, which fixes the direction itself; a null
        /// order pages in key order.
        /// </summary>
        public IQueryable<T> Query<T>(List<Expression<Func<T, bool>>> predicate, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy, bool asc,
            int? pageIndex, int? pageSize, out int total) where T : class
        {
            IQueryable<T> query = Filter(predicate);
            total = query.Count();
            return Page(orderBy == null ? SortByKey(query, asc) : orderBy(query), pageIndex, pageSize);
        }

        /// <summary>Runs a query inside a READ UNCOMMITTED transaction.</summary>
        public List<T> QueryReadUncommitted<T>(string sql, params object[] parameters)
        {
            // Inside an open transaction the query joins it at that transaction's isolation level,
            // not READ UNCOMMITTED, and leaves it for its owner to finish.
            if (Database.CurrentTransaction != null)
            {
                return Database.SqlQuery<T>(sql, parameters).ToList();
            }
            using (DbContextTransaction transaction = Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                // SqlQuery is lazy, so ToList runs it now, while the transaction is open; if it
                // throws, disposing the transaction without Commit rolls it back.
                List<T> result = Database.SqlQuery<T>(sql, parameters).ToList();
                transaction.Commit();
                return result;
            }
        }

        /// <summary>
        /// Reads each row of the query into a T: a column fills the property of the same name;
        /// the other columns fill the remaining properties in order.
        /// </summary>
        public List<T> GetBySqlDictionary<T>(string sql) where T : new()
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();
            List<T> result = new List<T>();
            DbConnection connection = Database.Connection;
            // The connection is closed afterwards only if this method opened it, so a connection
            // already held open by the context or a transaction stays open.
            bool opened = connection.State != ConnectionState.Open;
            if (opened)
            {
                connection.Open();
            }
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // SqlClient refuses a command on a connection with a pending local transaction
                    // unless the command names that transaction.
                    if (Database.CurrentTransaction != null)
                    {
                        command.Transaction = Database.CurrentTransaction.UnderlyingTransaction;
                    }
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(ReadRow<T>(reader, properties));
                        }
                    }
                }
            }
            finally
            {
                if (opened)
                {
                    connection.Close();
                }
            }
            return result;
        }

        private static T ReadRow<T>(IDataRecord record, PropertyInfo[] properties) where T : new()
        {
            T item = new T();
            List<PropertyInfo> free = properties.Where(p => !Enumerable.Range(0, record.FieldCount)
                .Any(i => string.Equals(record.GetName(i), p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
            for (int i = 0; i < record.FieldCount; i++)
            {
                PropertyInfo property = properties.FirstOrDefault(p => string.Equals(p.Name, record.GetName(i), StringComparison.OrdinalIgnoreCase));
                // An unmatched column takes the next free property. Example: with properties Code,
                // Name, Qty and columns code, total, cnt, code fills Code, total fills Name and
                // cnt fills Qty. A column left over when no free property remains is dropped.
                if (property == null && free.Count > 0)
                {
                    property = free[0];
                    free.RemoveAt(0);
                }
                // A NULL leaves the property at its default, but its column has still used up a
                // free property.
                if (property != null && !record.IsDBNull(i))
                {
                    // Convert.ChangeType cannot target Nullable<T>, so the value is converted to
                    // the underlying type: a decimal 3.7 into an int? becomes 4, and non-numeric
                    // text throws FormatException.
                    Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(item, Convert.ChangeType(record.GetValue(i), target), null);
                }
            }
            return item;
        }

        private IQueryable<T> Filter<T>(IEnumerable<Expression<Func<T, bool>>> predicates) where T : class
        {
            IQueryable<T> query = Set<T>();
            if (predicates != null)
            {
                foreach (Expression<Func<T, bool>> predicate in predicates)
                {
                    query = query.Where(predicate);
                }
            }
            return query;
        }

        /// <summary>
        /// pageIndex is 1-based: index 3 with size 20 skips 40 rows and returns rows 41 to 60. If
        /// either value is null, the query comes back unpaged.
        /// </summary>
        private static IQueryable<T> Page<T>(IQueryable<T> query, int? pageIndex, int? pageSize)
        {
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                query = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return query;
        }

        /// <summary>Sorts by the key selector; a boxing conversion to object is dropped, as LINQ to Entities cannot sort by object.</summary>
        private static IQueryable<T> Sort<T>(IQueryable<T> query, LambdaExpression keySelector, bool asc)
        {
            if (keySelector == null)
            {
                return query;
            }
            Expression body = keySelector.Body;
            // e => (object)e.oper_date wraps the member in a Convert to object; stripping it gives
            // a DateTime? key, which OrderBy can translate. Other conversions are kept.
            while (body.NodeType == ExpressionType.Convert && body.Type == typeof(object))
            {
                body = ((UnaryExpression)body).Operand;
            }
            LambdaExpression key = Expression.Lambda(body, keySelector.Parameters);
            // Queryable has OrderBy overloads with and without a comparer; the two-parameter test
            // picks the one without, which is then closed over T and the key type known only at
            // run time.
            MethodInfo method = typeof(Queryable).GetMethods()
                .Single(m => m.Name == (asc ? "OrderBy" : "OrderByDescending") && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(T), body.Type);
            return (IQueryable<T>)method.Invoke(null, new object[] { query, key });
        }

        private IQueryable<T> SortByKey<T>(IQueryable<T> query, bool asc) where T : class
        {
            ObjectContext context = ((IObjectContextAdapter)this).ObjectContext;
            ParameterExpression parameter = Expression.Parameter(typeof(T), "e");
            bool first = true;
            // KeyMembers follows the key order set by Column(Order), so t_vip_ws_plan_stored sorts
            // by plan_no, then branch_no, then server_no, all in the one direction given by asc.
            foreach (var member in context.CreateObjectSet<T>().EntitySet.ElementType.KeyMembers)
            {
                LambdaExpression key = Expression.Lambda(Expression.Property(parameter, member.Name), parameter);
                string name = first ? (asc ? "OrderBy" : "OrderByDescending") : (asc ? "ThenBy" : "ThenByDescending");
                MethodInfo method = typeof(Queryable).GetMethods()
                    .Single(m => m.Name == name && m.GetParameters().Length == 2)
                    .MakeGenericMethod(typeof(T), key.Body.Type);
                query = (IQueryable<T>)method.Invoke(null, new object[] { query, key });
                first = false;
            }
            return query;
        }

        /// <summary>
        /// The instance this context tracks for the entity's key: the entity itself once attached,
        /// or the copy already loaded under the same key.
        /// </summary>
        private T Tracked<T>(T entity) where T : class
        {
            if (Entry(entity).State != EntityState.Detached)
            {
                return entity;
            }
            ObjectContext context = ((IObjectContextAdapter)this).ObjectContext;
            EntityKey key = context.CreateEntityKey(context.CreateObjectSet<T>().EntitySet.Name, entity);
            ObjectStateEntry loaded;
            // An instance already loaded under this key is returned, because attaching a second
            // object with the same key would throw. The type test skips state entries that hold no
            // entity object.
            if (context.ObjectStateManager.TryGetObjectStateEntry(key, out loaded) && loaded.Entity is T)
            {
                return (T)loaded.Entity;
            }
            // With nothing loaded under that key, the caller's object is attached as Unchanged
            // without reading the row.
            Set<T>().Attach(entity);
            return entity;
        }

        private static Expression Unconvert(Expression body)
        {
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
                body = ((UnaryExpression)body).Operand;
            return body;
        }

        private static string PropertyName<T>(Expression<Func<T, object>> property)
        {
            Expression body = property.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }
            // A column given with a default for NULL (e => e.qty == null ? 0 : e.qty, e => e.qty ?? 0) names that column.
            var conditional = body as ConditionalExpression;
            // The false branch is tried first, so e => e.qty == null ? 0 : e.qty gives qty. In e
            // => e.qty != null ? e.qty : 0 the false branch is a constant, so the true branch
            // gives qty.
            if (conditional != null)
                body = Unconvert(conditional.IfFalse) as MemberExpression ?? Unconvert(conditional.IfTrue);
            else if (body.NodeType == ExpressionType.Coalesce)
                body = Unconvert(((BinaryExpression)body).Left);
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Not a property of " + typeof(T).Name + ": " + property, "property");
            }
            return member.Member.Name;
        }
    }
}
