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
                        var info = new TableTypeInfo { Name = tt.Name.BaseIdentifier.Value };
                        foreach (var c in tt.Definition.ColumnDefinitions)
                            info.Columns.Add(new ColumnInfo { Name = c.ColumnIdentifier.Value, Type = SqlType.Parse(Translator.Text(c.DataType)) });
                        lock (ctx.Catalog.TableTypes) ctx.Catalog.TableTypes[info.Name] = info;
                        break;
                    }
                case CreateTypeUddtStatement ut:
                    list.Add("DROP DOMAIN IF EXISTS " + Ident(ut.Name.BaseIdentifier.Value));
                    list.Add("CREATE DOMAIN " + Ident(ut.Name.BaseIdentifier.Value) + " AS " + PgType(ut.DataType));
                    break;
                case CreateIndexStatement ci:
                    {
                        string table = ci.OnName.BaseIdentifier.Value;
                        string sql = "CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX " + Ident(table + "__" + ci.Name.Value) + " ON " + Ident(table) + " (" +
                                     string.Join(", ", ci.Columns.Select(c => Ident(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")";
                        if (ci.IncludeColumns.Count > 0) sql += " INCLUDE (" + string.Join(", ", ci.IncludeColumns.Select(c => Ident(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")";
                        if (ci.FilterPredicate != null) sql += " WHERE " + Translator.TranslateFragment(ci.FilterPredicate, ctx);
                        list.Add(sql);
                        break;
                    }
                case DropTableStatement dt:
                    foreach (var o in dt.Objects) list.Add("DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + Ident(o.BaseIdentifier.Value));
                    break;
                case TruncateTableStatement tr:
                    list.Add("TRUNCATE TABLE " + Ident(tr.TableName.BaseIdentifier.Value) + " RESTART IDENTITY");
                    break;
                case AlterTableAddTableElementStatement at:
                    {
                        string table = Ident(at.SchemaObjectName.BaseIdentifier.Value);
                        foreach (var c in at.Definition.ColumnDefinitions)
                        {
                            list.Add("ALTER TABLE " + table + " ADD COLUMN " + Column(c, ctx, null));
                            Comment(at.SchemaObjectName.BaseIdentifier.Value, c.ColumnIdentifier.Value, list);
                        }
                        foreach (var k in at.Definition.TableConstraints)
                        {
                            if (k is DefaultConstraintDefinition dc)
                                list.Add("ALTER TABLE " + table + " ALTER COLUMN " + Ident(dc.Column.Value) + " SET DEFAULT " + Translator.TranslateExpression(dc.Expression, ctx));
                            else
                            {
                                var s = Constraint(k, ctx);
                                if (s != null) list.Add("ALTER TABLE " + table + " ADD " + s);
                            }
                        }
                        break;
                    }
                case AlterTableAlterColumnStatement ac:
                    {
                        string table = Ident(ac.SchemaObjectName.BaseIdentifier.Value);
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
                        string table = Ident(ad.SchemaObjectName.BaseIdentifier.Value);
                        foreach (var e in ad.AlterTableDropTableElements)
                            list.Add("ALTER TABLE " + table + (e.TableElementType == TableElementType.Column ? " DROP COLUMN " : " DROP CONSTRAINT ") + Ident(e.Name.Value));
                        break;
                    }
                default:
                    throw SqlError.NotSupported(st.GetType().Name);
            }
            return list;
        }

        private static string PgType(DataTypeReference d)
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
            bool temp = name.StartsWith("#");
            var parts = new List<string>();
            foreach (var c in ct.Definition.ColumnDefinitions) parts.Add(Column(c, ctx, name));
            foreach (var k in ct.Definition.TableConstraints)
            {
                var s = Constraint(k, ctx);
                if (s != null) parts.Add(s);
            }
            list.Add("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Ident(name) + " (" + string.Join(", ", parts) + ")");
            foreach (var k in ct.Definition.TableConstraints)
                if (k is DefaultConstraintDefinition dc)
                    list.Add("ALTER TABLE " + Ident(name) + " ALTER COLUMN " + Ident(dc.Column.Value) + " SET DEFAULT " + Translator.TranslateExpression(dc.Expression, ctx));
            if (!temp)
            {
                if (name != name.ToLowerInvariant()) list.Add("COMMENT ON TABLE " + Ident(name) + " IS " + Values.Quote(name));
                foreach (var c in ct.Definition.ColumnDefinitions) Comment(name, c.ColumnIdentifier.Value, list);
            }
        }

        private static void Comment(string table, string column, List<string> list)
        {
            if (column != column.ToLowerInvariant()) list.Add("COMMENT ON COLUMN " + Ident(table) + "." + Ident(column) + " IS " + Values.Quote(column));
        }

        private static string Column(ColumnDefinition c, ITranslateContext ctx, string table)
        {
            string sql = Ident(c.ColumnIdentifier.Value) + " ";
            if (c.ComputedColumnExpression != null) throw SqlError.NotSupported("computed columns");
            var type = SqlType.Parse(Translator.Text(c.DataType));
            sql += PgType(c.DataType);
            if (c.IdentityOptions != null)
            {
                string seed = c.IdentityOptions.IdentitySeed != null ? Translator.Text(c.IdentityOptions.IdentitySeed) : "1";
                string inc = c.IdentityOptions.IdentityIncrement != null ? Translator.Text(c.IdentityOptions.IdentityIncrement) : "1";
                // BY DEFAULT: explicit values are accepted, as with SET IDENTITY_INSERT ON
                sql += " GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + inc + ")";
            }
            foreach (var k in c.Constraints)
            {
                switch (k)
                {
                    case NullableConstraintDefinition n: sql += n.Nullable ? " NULL" : " NOT NULL"; break;
                    case UniqueConstraintDefinition u: sql += u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE"; break;
                    case CheckConstraintDefinition chk: sql += " CHECK (" + Translator.TranslateFragment(chk.CheckCondition, ctx) + ")"; break;
                    case ForeignKeyConstraintDefinition fk:
                        sql += " REFERENCES " + Ident(fk.ReferenceTableName.BaseIdentifier.Value) +
                               (fk.ReferencedTableColumns.Count > 0 ? " (" + string.Join(", ", fk.ReferencedTableColumns.Select(x => Ident(x.Value))) + ")" : "");
                        break;
                }
            }
            if (c.DefaultConstraint != null) sql += " DEFAULT " + DefaultValue(c.DefaultConstraint.Expression, type, ctx);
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
