// Stand-in for SQL Server: what the stand-in knows of the tables it holds (names as declared, types, identity columns).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Engine
{
    public sealed class ColumnInfo
    {
        public string Name;        // as declared in T-SQL
        public SqlType Type;
        public bool IsIdentity;
    }

    public sealed class TableInfo
    {
        public string Name;        // as declared in T-SQL
        public readonly List<ColumnInfo> Columns = new List<ColumnInfo>();
        public ColumnInfo Identity;

        public ColumnInfo Find(string name)
        {
            foreach (var c in Columns) if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) return c;
            return null;
        }
    }

    /// <summary>Table types declared with CREATE TYPE ... AS TABLE (used by table-valued parameters).</summary>
    public sealed class TableTypeInfo
    {
        public string Name;
        public readonly List<ColumnInfo> Columns = new List<ColumnInfo>();
        public Microsoft.SqlServer.TransactSql.ScriptDom.TableDefinition Definition;
    }

    /// <summary>A parameter of a stored procedure or function.</summary>
    public sealed class ParamInfo
    {
        public string Name;                 // with the @
        public SqlType Type;
        public string TableType;            // READONLY table-valued parameter: the table type's name
        public bool IsOutput;
        public Microsoft.SqlServer.TransactSql.ScriptDom.ScalarExpression Default;
    }

    /// <summary>A stored procedure: the stand-in runs its T-SQL body statement by statement.</summary>
    public sealed class ProcedureInfo
    {
        public string Name;
        public int ObjectId;
        public readonly List<ParamInfo> Parameters = new List<ParamInfo>();
        public Microsoft.SqlServer.TransactSql.ScriptDom.StatementList Body;
    }

    /// <summary>A user function, held by PostgreSQL as a function of the same name.</summary>
    public sealed class FunctionInfo
    {
        public string Name;
        public int ObjectId;
        public string Type;                 // FN scalar, IF inline table-valued, TF multi-statement table-valued
        public readonly List<ParamInfo> Parameters = new List<ParamInfo>();
        public SqlType ReturnType;          // scalar functions
        public readonly List<ColumnInfo> Columns = new List<ColumnInfo>();   // table-valued functions
    }

    public sealed class Catalog
    {
        private readonly object _gate = new object();
        private volatile Dictionary<string, TableInfo> _tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        private volatile Dictionary<string, string> _names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, TableTypeInfo> TableTypes = new Dictionary<string, TableTypeInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly ConcurrentDictionary<string, ProcedureInfo> Procedures = new ConcurrentDictionary<string, ProcedureInfo>(StringComparer.OrdinalIgnoreCase);
        public readonly ConcurrentDictionary<string, FunctionInfo> Functions = new ConcurrentDictionary<string, FunctionInfo>(StringComparer.OrdinalIgnoreCase);

        public TableTypeInfo TableType(string name)
        {
            lock (TableTypes) return name != null && TableTypes.TryGetValue(name, out var t) ? t : null;
        }

        public ProcedureInfo Procedure(string name) => name != null && Procedures.TryGetValue(name, out var p) ? p : null;
        public FunctionInfo Function(string name) => name != null && Functions.TryGetValue(name, out var f) ? f : null;

        public TableInfo Table(string name) => name != null && _tables.TryGetValue(name, out var t) ? t : null;

        /// <summary>The declared spelling of a column or table name, for result column names.</summary>
        public string DeclaredName(string lower) => _names.TryGetValue(lower, out var n) ? n : null;

        /// <summary>Reads the public schema of the PostgreSQL database (names as declared are kept in comments):
        /// all of it, or the tables named (the others stay as they were read).</summary>
        public void Refresh(NpgsqlConnection conn, ICollection<string> only = null)
        {
            var tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string sql = @"select c.relname, a.attname, format_type(a.atttypid, a.atttypmod),
                a.attidentity <> '' or coalesce(pg_get_expr(d.adbin, d.adrelid) like 'nextval(%', false),
                coalesce(obj_description(c.oid, 'pg_class'), c.relname), coalesce(col_description(c.oid, a.attnum), a.attname)
                from pg_class c join pg_namespace n on n.oid = c.relnamespace join pg_attribute a on a.attrelid = c.oid
                left join pg_attrdef d on d.adrelid = a.attrelid and d.adnum = a.attnum
                where n.nspname in ('public', 'tsql_global') and c.relkind in ('r','v','p') and a.attnum > 0 and not a.attisdropped" +
                (only != null ? " and c.relname = any(@only)" : "") + @"
                order by c.relname, a.attnum";
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                if (only != null) cmd.Parameters.AddWithValue("only", only.Select(n => n.ToLowerInvariant()).ToArray());
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    string table = r.GetString(0);
                    if (!tables.TryGetValue(table, out var t))
                    {
                        t = new TableInfo { Name = r.GetString(4) };
                        tables[table] = t;
                        names.TryAdd(table, t.Name);
                    }
                    var col = new ColumnInfo { Name = r.GetString(5), Type = PgTypes.FromPgTypeName(r.GetString(2)), IsIdentity = r.GetBoolean(3) };
                    t.Columns.Add(col);
                    if (col.IsIdentity) t.Identity = col;
                    names.TryAdd(r.GetString(1), col.Name);
                }
            }
            if (only == null)
            {
                lock (_gate) { _tables = tables; _names = names; }
                return;
            }
            lock (_gate)
            {
                var allTables = new Dictionary<string, TableInfo>(_tables, StringComparer.OrdinalIgnoreCase);
                foreach (var n in only) allTables.Remove(n);
                foreach (var kv in tables) allTables[kv.Key] = kv.Value;
                var allNames = new Dictionary<string, string>(_names, StringComparer.OrdinalIgnoreCase);
                foreach (var kv in names) allNames.TryAdd(kv.Key, kv.Value);
                _tables = allTables;
                _names = allNames;
            }
        }
    }
}
