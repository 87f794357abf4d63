// Stand-in for SQL Server: DDL (CREATE TABLE / TYPE / INDEX, ALTER, DROP, TRUNCATE) as PostgreSQL statements.
// Names are kept lower-case in PostgreSQL; the names as declared go into comments, so that result columns
// carry SQL Server's spelling.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    /// <summary>
    /// Turns one parsed T-SQL DDL statement into a list of PostgreSQL statements that must run in
    /// list order. Sequences come before the CREATE TABLE that uses them. For CREATE TABLE,
    /// sequence ownership, rowversion triggers, defaults given as table constraints,
    /// case-insensitive indexes and name comments come after it. CREATE TYPE ... AS TABLE gives no
    /// statement and only records the type in the shared catalog, under a lock on its table-type
    /// map. Any statement type not matched is refused with a not-supported error.
    /// </summary>
    public static class Ddl
    {
        private static string Ident(string s) => Translator.Ident(s);

        public static List<string> Translate(TSqlStatement st, ITranslateContext ctx)
        {
            var list = new List<string>();
            switch (st)
            {
                case CreateTableStatement ct:
                    CreateTable(ct, ctx, list);
                    break;
                case CreateTypeTableStatement tt:
                    {
                        var info = new TableTypeInfo { Name = tt.Name.BaseIdentifier.Value, Definition = tt.Definition };
                        foreach (var c in tt.Definition.ColumnDefinitions)
                            info.Columns.Add(new ColumnInfo { Name = c.ColumnIdentifier.Value, Type = SqlType.Parse(Translator.Text(c.DataType)) });
                        lock (ctx.Catalog.TableTypes) ctx.Catalog.TableTypes[info.Name] = info;
                        break;
                    }
                case CreateTypeUddtStatement ut:
                    // SQL Server fails CREATE TYPE when a type of that name already exists; here
                    // an existing domain of that name is dropped first and replaced.
                    list.Add("DROP DOMAIN IF EXISTS " + Ident(ut.Name.BaseIdentifier.Value));
                    list.Add("CREATE DOMAIN " + Ident(ut.Name.BaseIdentifier.Value) + " AS " + PgType(ut.DataType));
                    break;
                case CreateIndexStatement ci:
                    {
                        string table = ci.OnName.BaseIdentifier.Value;
                        // CLUSTERED or NONCLUSTERED is never read: SQL Server keeps a table's rows
                        // in clustered-index order, while here every index, clustered or not,
                        // becomes an ordinary PostgreSQL index.
                        string sql = "CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX " + Ident(table + "__" + ci.Name.Value) + " ON " + Table(table, ctx) + " (" +
                                     string.Join(", ", ci.Columns.Select(c => Ident(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")";
                        if (ci.IncludeColumns.Count > 0) sql += " INCLUDE (" + string.Join(", ", ci.IncludeColumns.Select(c => Ident(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")";
                        if (ci.FilterPredicate != null) sql += " WHERE " + Translator.TranslateFragment(ci.FilterPredicate, ctx);
                        list.Add(sql);
                        if (ci.FilterPredicate == null)
                            CiIndex(table, ci.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value), ctx.FindTable(table), null, ctx, list);
                        break;
                    }
                case DropTableStatement dt:
                    foreach (var o in dt.Objects) list.Add("DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + Table(o.BaseIdentifier.Value, ctx));
                    break;
                case TruncateTableStatement tr:
                    list.Add("TRUNCATE TABLE " + Table(tr.TableName.BaseIdentifier.Value, ctx) + " RESTART IDENTITY");
                    break;
                case AlterTableAddTableElementStatement at:
                    {
                        string table = Table(at.SchemaObjectName.BaseIdentifier.Value, ctx);
                        foreach (var c in at.Definition.ColumnDefinitions)
                        {
                            var before = new List<string>();
                            var after = new List<string>();
                            string name = at.SchemaObjectName.BaseIdentifier.Value;
                            string col = Column(c, ctx, name, IsTemp(name), before, after);
                            list.AddRange(before);
                            list.Add("ALTER TABLE " + table + " ADD COLUMN " + col);
                            list.AddRange(after);
                            Comment(table, c.ColumnIdentifier.Value, list);
                        }
                        foreach (var k in at.Definition.TableConstraints)
                        {
                            if (k is DefaultConstraintDefinition dc)
                                list.Add("ALTER TABLE " + table + " ALTER COLUMN " + Ident(dc.Column.Value) + " SET DEFAULT " + Translator.TranslateExpression(dc.Expression, ctx));
                            else
                            {
                                var s = Constraint(k, ctx);
                                if (s != null) list.Add("ALTER TABLE " + table + " ADD " + s);
                                if (k is UniqueConstraintDefinition u)
                                    CiIndex(at.SchemaObjectName.BaseIdentifier.Value, u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value),
                                            ctx.FindTable(at.SchemaObjectName.BaseIdentifier.Value), null, ctx, list);
                            }
                        }
                        break;
                    }
                case AlterTableAlterColumnStatement ac:
                    {
                        string table = Table(ac.SchemaObjectName.BaseIdentifier.Value, ctx);
                        string col = Ident(ac.ColumnIdentifier.Value);
                        if (ac.DataType != null) list.Add("ALTER TABLE " + table + " ALTER COLUMN " + col + " TYPE " + PgType(ac.DataType));
                        if (ac.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NoOptionDefined && ac.DataType != null)
                        {
                            bool notNull = Translator.Text(ac).IndexOf("NOT NULL", StringComparison.OrdinalIgnoreCase) >= 0;
                            list.Add("ALTER TABLE " + table + " ALTER COLUMN " + col + (notNull ? " SET NOT NULL" : " DROP NOT NULL"));
                        }
                        break;
                    }
                case AlterTableDropTableElementStatement ad:
                    {
                        string table = Table(ad.SchemaObjectName.BaseIdentifier.Value, ctx);
                        foreach (var e in ad.AlterTableDropTableElements)
                            list.Add("ALTER TABLE " + table + (e.TableElementType == TableElementType.Column ? " DROP COLUMN " : " DROP CONSTRAINT ") + Ident(e.Name.Value));
                        break;
                    }
                default:
                    throw SqlError.NotSupported(st.GetType().Name);
            }
            return list;
        }

        private static string Table(string name, ITranslateContext ctx) => Translator.TableSql(name, ctx);

        /// <summary>CREATE TEMP TABLE for a table variable or a table-valued parameter, from its T-SQL definition.</summary>
        public static string CreateTemp(string pgName, TableDefinition def, ITranslateContext ctx)
        {
            var parts = new List<string>();
            var before = new List<string>();
            var after = new List<string>();
            foreach (var c in def.ColumnDefinitions) parts.Add(Column(c, ctx, pgName, true, before, after));
            foreach (var k in def.TableConstraints)
            {
                var s = Constraint(k, ctx);
                if (s != null) parts.Add(s);
            }
            return string.Join("; ", before.Append("CREATE TEMP TABLE " + Ident(pgName) + " (" + string.Join(", ", parts) + ")").Concat(after));
        }

        /// <summary>What the translator knows of a table from its definition (declared names and types).</summary>
        public static TableInfo Info(string name, TableDefinition def)
        {
            var t = new TableInfo { Name = name };
            foreach (var c in def.ColumnDefinitions)
            {
                var col = new ColumnInfo { Name = c.ColumnIdentifier.Value, Type = SqlType.Parse(Translator.Text(c.DataType)), IsIdentity = c.IdentityOptions != null };
                t.Columns.Add(col);
                if (col.IsIdentity) t.Identity = col;
            }
            return t;
        }

        public static string PgType(DataTypeReference d)
        {
            var t = SqlType.Parse(Translator.Text(d));
            bool fixedChar = d is SqlDataTypeReference s && (s.SqlDataTypeOption == SqlDataTypeOption.Char || s.SqlDataTypeOption == SqlDataTypeOption.NChar);
            if (d is UserDataTypeReference u && !IsBuiltIn(u.Name.BaseIdentifier.Value)) return Ident(u.Name.BaseIdentifier.Value);
            return PgTypes.ToPg(t, fixedChar);
        }

        private static bool IsBuiltIn(string name) => name.ToLowerInvariant() is "sysname" or "xml" or "hierarchyid" or "geography" or "geometry";

        private static void CreateTable(CreateTableStatement ct, ITranslateContext ctx, List<string> list)
        {
            string name = ct.SchemaObjectName.BaseIdentifier.Value;
            // Only a single # marks a temporary table. A ## name, which is a global temporary
            // table in SQL Server, is created here without TEMP, as an ordinary table, so nothing
            // drops it when the creating session ends.
            bool temp = name.StartsWith("#") && !name.StartsWith("##");
            var parts = new List<string>();
            var before = new List<string>();
            var after = new List<string>();
            foreach (var c in ct.Definition.ColumnDefinitions) parts.Add(Column(c, ctx, name, temp, before, after));
            list.AddRange(before);
            foreach (var k in ct.Definition.TableConstraints)
            {
                var s = Constraint(k, ctx);
                if (s != null) parts.Add(s);
            }
            list.Add("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Table(name, ctx) + " (" + string.Join(", ", parts) + ")");
            list.AddRange(after);
            foreach (var k in ct.Definition.TableConstraints)
                if (k is DefaultConstraintDefinition dc)
                    list.Add("ALTER TABLE " + Table(name, ctx) + " ALTER COLUMN " + Ident(dc.Column.Value) + " SET DEFAULT " + Translator.TranslateExpression(dc.Expression, ctx));
            if (!temp)
            {
                foreach (var c in ct.Definition.ColumnDefinitions)
                    if (c.Constraints.Any(k => k is UniqueConstraintDefinition)) CiIndex(name, new[] { c.ColumnIdentifier.Value }, null, ct.Definition, ctx, list);
                foreach (var k in ct.Definition.TableConstraints)
                    if (k is UniqueConstraintDefinition u) CiIndex(name, u.Columns.Select(c => c.Column.MultiPartIdentifier.Identifiers.Last().Value), null, ct.Definition, ctx, list);
                if (name != name.ToLowerInvariant()) list.Add("COMMENT ON TABLE " + Table(name, ctx) + " IS " + Values.Quote(name));
                foreach (var c in ct.Definition.ColumnDefinitions) Comment(Table(name, ctx), c.ColumnIdentifier.Value, list);
            }
        }

        /// <summary>Strings compare as SQL Server's collation compares them (Prelude.sql: case-insensitive, trailing
        /// spaces ignored); an index on the same expression lets keys and indexed codes still be looked up by index.</summary>
        private static void CiIndex(string table, IEnumerable<string> columns, TableInfo info, TableDefinition def, ITranslateContext ctx, List<string> list)
        {
            var exprs = new List<string>();
            bool anyString = false;
            foreach (var col in columns)
            {
                var type = info?.Find(col)?.Type
                           ?? (def?.ColumnDefinitions.FirstOrDefault(c => string.Equals(c.ColumnIdentifier.Value, col, StringComparison.OrdinalIgnoreCase)) is ColumnDefinition cd
                               ? SqlType.Parse(Translator.Text(cd.DataType)) : null);
                bool str = type != null && type.IsString;
                anyString |= str;
                exprs.Add(str ? "lower(rtrim(" + Ident(col) + "::text, ' '))" : Ident(col));
            }
            if (anyString) list.Add("CREATE INDEX ON " + Table(table, ctx) + " (" + string.Join(", ", exprs) + ")");
        }

        private static void Comment(string table, string column, List<string> list)
        {
            if (column != column.ToLowerInvariant()) list.Add("COMMENT ON COLUMN " + table + "." + Ident(column) + " IS " + Values.Quote(column));
        }

        private static bool IsTemp(string name) => name.StartsWith("#") && !name.StartsWith("##");

        private static string Column(ColumnDefinition c, ITranslateContext ctx, string table, bool temp, List<string> before, List<string> after)
        {
            string sql = Ident(c.ColumnIdentifier.Value) + " ";
            if (c.ComputedColumnExpression != null) throw SqlError.NotSupported("computed columns");
            var type = SqlType.Parse(Translator.Text(c.DataType));
            sql += PgType(c.DataType);
            if (c.IdentityOptions != null)
            {
                string seed = c.IdentityOptions.IdentitySeed != null ? Translator.Text(c.IdentityOptions.IdentitySeed) : "1";
                string inc = c.IdentityOptions.IdentityIncrement != null ? Translator.Text(c.IdentityOptions.IdentityIncrement) : "1";
                if (type.Kind is SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt)
                {
                    // BY DEFAULT: explicit values are accepted, as with SET IDENTITY_INSERT ON
                    sql += " GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + inc + ")";
                }
                else
                {
                    // numeric(18,0) IDENTITY: PostgreSQL's identity columns are integers only, so a sequence of the
                    // table gives the values (the catalog counts a nextval default as identity)
                    string seq = Translator.TableSql(table + "_" + c.ColumnIdentifier.Value + "_seq", ctx);
                    before.Add("CREATE " + (temp ? "TEMP " : "") + "SEQUENCE " + seq + " START WITH " + seed + " INCREMENT BY " + inc);
                    after.Add("ALTER SEQUENCE " + seq + " OWNED BY " + Translator.TableSql(table, ctx) + "." + Ident(c.ColumnIdentifier.Value));
                    sql += " DEFAULT nextval(" + Values.Quote(seq) + ")";
                }
            }
            foreach (var k in c.Constraints)
            {
                switch (k)
                {
                    case NullableConstraintDefinition n: sql += n.Nullable ? " NULL" : " NOT NULL"; break;
                    // UNIQUE is passed on as it stands, so PostgreSQL's rule applies: many rows
                    // may hold NULL in the column, where SQL Server allows only one.
                    case UniqueConstraintDefinition u: sql += u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE"; break;
                    case CheckConstraintDefinition chk: sql += " CHECK (" + Translator.TranslateFragment(chk.CheckCondition, ctx) + ")"; break;
                    case ForeignKeyConstraintDefinition fk:
                        sql += " REFERENCES " + Ident(fk.ReferenceTableName.BaseIdentifier.Value) +
                               (fk.ReferencedTableColumns.Count > 0 ? " (" + string.Join(", ", fk.ReferencedTableColumns.Select(x => Ident(x.Value))) + ")" : "");
                        break;
                }
            }
            if (c.DefaultConstraint != null) sql += " DEFAULT " + DefaultValue(c.DefaultConstraint.Expression, type, ctx);
            // rowversion (timestamp): the server gives the row a new database-wide number on every insert and update
            if (c.DataType is SqlDataTypeReference rv && rv.SqlDataTypeOption is SqlDataTypeOption.Timestamp or SqlDataTypeOption.Rowversion)
                after.Add("CREATE TRIGGER tsql_rowversion BEFORE INSERT OR UPDATE ON " + Translator.TableSql(table, ctx) +
                          " FOR EACH ROW EXECUTE FUNCTION tsql_rowversion_set(" + Values.Quote(c.ColumnIdentifier.Value.ToLowerInvariant()) + ")");
            return sql;
        }

        private static string DefaultValue(ScalarExpression e, SqlType type, ITranslateContext ctx)
        {
            while (e is ParenthesisExpression p) e = p.Expression;
            if (type.Kind == SqlKind.Bit && e is IntegerLiteral il) return il.Value == "0" ? "false" : "true";
            if (type.IsNumeric && e is StringLiteral sl && sl.Value.Trim().Length == 0) return "0";
            return "(" + Translator.TranslateExpression(e, ctx) + ")";
        }

        private static string Constraint(ConstraintDefinition k, ITranslateContext ctx)
        {
            string name = k.ConstraintIdentifier != null ? "CONSTRAINT " + Ident(k.ConstraintIdentifier.Value) + " " : "";
            switch (k)
            {
                // As with column constraints, a UNIQUE table constraint here lets PostgreSQL
                // accept several rows with NULL keys, unlike SQL Server.
                case UniqueConstraintDefinition u:
                    return name + (u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE") + " (" +
                           string.Join(", ", u.Columns.Select(c => Ident(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")";
                case CheckConstraintDefinition chk:
                    return name + "CHECK (" + Translator.TranslateFragment(chk.CheckCondition, ctx) + ")";
                case ForeignKeyConstraintDefinition fk:
                    return name + "FOREIGN KEY (" + string.Join(", ", fk.Columns.Select(x => Ident(x.Value))) + ") REFERENCES " +
                           Ident(fk.ReferenceTableName.BaseIdentifier.Value) +
                           (fk.ReferencedTableColumns.Count > 0 ? " (" + string.Join(", ", fk.ReferencedTableColumns.Select(x => Ident(x.Value))) + ")" : "");
                default:
                    return null;
            }
        }
    }
}
