// Stand-in for SQL Server: the SQL Server type of an expression, as far as the translator needs it
// (implicit conversions of ISNULL, CASE, string '+', inserted values). Unknown types give null, and the
// prelude's operators and function overloads decide in PostgreSQL instead.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    public sealed partial class Translator
    {
        /// <summary>The type of a string literal: a string that converts to whatever it meets.</summary>
        private static readonly SqlType StringLiteralType = SqlType.Of(SqlKind.VarChar, 8000);

        private sealed class Source
        {
            public string Alias;
            public TableInfo Table;
            public Dictionary<string, SqlType> Columns;

            public bool TryFind(string column, out SqlType type)
            {
                type = null;
                if (Table != null) { var c = Table.Find(column); if (c != null) { type = c.Type; return true; } return false; }
                if (Columns != null && Columns.TryGetValue(column, out type)) return true;
                return false;
            }
        }

        private sealed class Scope
        {
            public readonly List<Source> Sources = new List<Source>();
            public Scope Parent;
        }

        private Scope ScopeOfTable(string table, string alias, Scope parent)
        {
            var s = new Scope { Parent = parent };
            s.Sources.Add(new Source { Alias = alias ?? table, Table = _ctx.FindTable(table) });
            return s;
        }

        private Scope BuildScope(FromClause from, Scope parent)
        {
            var s = new Scope { Parent = parent };
            if (from != null) foreach (var r in from.TableReferences) AddSources(s, r);
            return s;
        }

        private void AddSources(Scope s, TableReference r)
        {
            switch (r)
            {
                case NamedTableReference nt:
                    {
                        string name = nt.SchemaObject.BaseIdentifier.Value;
                        string alias = nt.Alias?.Value ?? name;
                        if (nt.SchemaObject.SchemaIdentifier == null && _ctes.TryGetValue(name, out var cols))
                            s.Sources.Add(new Source { Alias = alias, Columns = cols });
                        else
                            s.Sources.Add(new Source { Alias = alias, Table = _ctx.FindTable(name) });
                        break;
                    }
                case VariableTableReference vt:
                    s.Sources.Add(new Source { Alias = vt.Alias?.Value ?? vt.Variable.Name, Table = _ctx.FindTable(vt.Variable.Name) });
                    break;
                case PivotedTableReference pv:
                    s.Sources.Add(new Source { Alias = pv.Alias?.Value, Columns = PivotColumns(pv, s.Parent, out _) });
                    break;
                case SchemaObjectFunctionTableReference ft when _ctx.Catalog.Function(ft.SchemaObject.BaseIdentifier.Value) is FunctionInfo fi:
                    {
                        var cols = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < fi.Columns.Count; i++) cols[i < ft.Columns.Count ? ft.Columns[i].Value : fi.Columns[i].Name] = fi.Columns[i].Type;
                        s.Sources.Add(new Source { Alias = ft.Alias?.Value ?? fi.Name, Columns = cols });
                        break;
                    }
                case QueryDerivedTable dt:
                    s.Sources.Add(new Source { Alias = dt.Alias?.Value, Columns = SafeOutputTypes(dt.QueryExpression, dt.Columns, s.Parent) });
                    break;
                case JoinTableReference j:
                    AddSources(s, j.FirstTableReference);
                    AddSources(s, j.SecondTableReference);
                    break;
                case JoinParenthesisTableReference jp:
                    AddSources(s, jp.Join);
                    break;
                case TableReferenceWithAlias wa:
                    s.Sources.Add(new Source { Alias = wa.Alias?.Value, Columns = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase) });
                    break;
            }
        }

        private Dictionary<string, SqlType> SafeOutputTypes(QueryExpression q, IList<Identifier> names, Scope parent)
        {
            var saved = _scope;
            _scope = parent;
            try { return OutputTypes(q, names); }
            finally { _scope = saved; }
        }

        /// <summary>The column names and types a query gives.</summary>
        private Dictionary<string, SqlType> OutputTypes(QueryExpression q, IList<Identifier> names)
        {
            var result = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            while (q is QueryParenthesisExpression qp) q = qp.QueryExpression;
            if (q is BinaryQueryExpression bq)
            {
                // the first branch names the columns; their types are the branches' highest
                var first = OutputTypes(bq.FirstQueryExpression, names);
                var types = SetTypes(bq);
                var keys = first.Keys.ToList();
                if (types != null) for (int i = 0; i < keys.Count && i < types.Count; i++) if (types[i] != null) first[keys[i]] = types[i];
                return first;
            }
            if (!(q is QuerySpecification qs)) return result;
            var outer = _scope;
            _scope = BuildScope(qs.FromClause, outer);
            try
            {
                int i = 0;
                foreach (var e in qs.SelectElements)
                {
                    switch (e)
                    {
                        case SelectScalarExpression se:
                            {
                                string name = se.ColumnName?.Value ?? (Unparen(se.Expression) is ColumnReferenceExpression c && c.MultiPartIdentifier != null ? c.MultiPartIdentifier.Identifiers.Last().Value : null);
                                if (names != null && i < names.Count) name = names[i].Value;
                                result[name ?? "\u0001" + i] = TypeOf(se.Expression);   // unnamed: a scalar subquery's value
                                i++;
                                break;
                            }
                        case SelectStarExpression star:
                            foreach (var src in _scope.Sources)
                            {
                                if (star.Qualifier != null && !string.Equals(src.Alias, star.Qualifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase)) continue;
                                if (src.Table != null) foreach (var c in src.Table.Columns) result.TryAdd(c.Name, c.Type);
                                else if (src.Columns != null) foreach (var kv in src.Columns) result.TryAdd(kv.Key, kv.Value);
                            }
                            break;
                    }
                }
            }
            finally { _scope = outer; }
            return result;
        }

        private SqlType ColumnTypeOf(ColumnReferenceExpression c) => ColumnSource(c, out var t) != null ? t : null;

        /// <summary>The source (table, derived table, CTE) in scope that a column reference names, and its type.</summary>
        private Source ColumnSource(ColumnReferenceExpression c, out SqlType type) => ColumnSource(c, out type, out _);

        private Source ColumnSource(ColumnReferenceExpression c, out SqlType type, out Scope scope)
        {
            type = null;
            scope = null;
            if (c.ColumnType != Microsoft.SqlServer.TransactSql.ScriptDom.ColumnType.Regular || c.MultiPartIdentifier == null) return null;
            var ids = c.MultiPartIdentifier.Identifiers;
            string col = ids[ids.Count - 1].Value;
            string qual = ids.Count >= 2 ? ids[ids.Count - 2].Value : null;
            for (var s = _scope; s != null; s = s.Parent)
            {
                foreach (var src in s.Sources)
                {
                    if (qual != null && !string.Equals(src.Alias, qual, StringComparison.OrdinalIgnoreCase)) continue;
                    if (src.TryFind(col, out type)) { scope = s; return src; }
                }
            }
            return null;
        }

        /// <summary>The scope whose sources hold the column a reference names, or null.</summary>
        private Scope ColumnScope(ColumnReferenceExpression c) => ColumnSource(c, out _, out var scope) != null ? scope : null;

        /// <summary>The column name as its table declares it (temp tables included), for result column names.</summary>
        private string DeclaredColumn(ColumnReferenceExpression c)
        {
            var src = ColumnSource(c, out _);
            return src?.Table?.Find(c.MultiPartIdentifier.Identifiers.Last().Value)?.Name;
        }

        /// <summary>The SQL Server type of an expression, or null when the translator cannot tell.</summary>
        private SqlType TypeOf(ScalarExpression e)
        {
            switch (e)
            {
                case null: return null;
                case ParenthesisExpression p: return TypeOf(p.Expression);
                // Every string literal gets varchar(8000) here, with its length and any N prefix
                // ignored; SQL Server types 'abc' as varchar(3) and N'abc' as nvarchar(3).
                case StringLiteral _: return StringLiteralType;
                // Any literal of more than nine digits gives bigint here, so 2147483647 is bigint;
                // SQL Server keeps that value int and types a literal beyond the int range as
                // numeric, for example 3000000000 as numeric(10,0).
                case IntegerLiteral i: return new SqlType(i.Value.Length > 9 ? SqlKind.BigInt : SqlKind.Int);
                // Precision is always 38 here, and the scale counts the digits after the point, so
                // 1.25 gives decimal(38,2); SQL Server types 1.25 as numeric(3,2).
                case NumericLiteral n: return SqlType.Of(SqlKind.Decimal, -1, 38, (byte)Math.Max(0, n.Value.Length - n.Value.IndexOf('.') - 1));
                case MoneyLiteral _: return SqlType.Of(SqlKind.Money, -1, 19, 4);
                case RealLiteral _: return new SqlType(SqlKind.Float);
                case BinaryLiteral _: return SqlType.Of(SqlKind.VarBinary, -1);
                case NullLiteral _: return null;
                case VariableReference v: return _ctx.TryGetVariable(v.Name, out var vt, out _) ? vt : null;
                // Every @@ variable is typed int here; SQL Server types some of them as strings,
                // such as @@VERSION and @@SERVERNAME as nvarchar.
                case GlobalVariableExpression _: return new SqlType(SqlKind.Int);
                case ColumnReferenceExpression c: return ColumnTypeOf(c);
                case UnaryExpression u: return TypeOf(u.Expression);
                case BinaryExpression b:
                    {
                        var l = TypeOf(b.FirstExpression); var r = TypeOf(b.SecondExpression);
                        if (l == null || r == null) return l != null && !l.IsString ? l : r != null && !r.IsString ? r : (l ?? r);
                        // Two strings joined with + give varchar(8000) here; SQL Server adds the
                        // two lengths and gives nvarchar when either side is nvarchar.
                        if (b.BinaryExpressionType == BinaryExpressionType.Add && l.IsString && r.IsString) return SqlType.Of(SqlKind.VarChar, 8000);
                        return Rank(l) >= Rank(r) ? l : r;
                    }
                case ConvertCall cc: return SqlType.Parse(Text(cc.DataType));
                case CastCall ca: return SqlType.Parse(Text(ca.DataType));
                case TryConvertCall tc: return SqlType.Parse(Text(tc.DataType));
                case TryCastCall tca: return SqlType.Parse(Text(tca.DataType));
                // LEFT and RIGHT give varchar(8000) here; SQL Server returns nvarchar for an
                // nvarchar argument.
                case LeftFunctionCall _: case RightFunctionCall _: return SqlType.Of(SqlKind.VarChar, 8000);
                case ParameterlessCall pc: return pc.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? new SqlType(SqlKind.DateTime) : SqlType.Of(SqlKind.NVarChar, 128);
                case SearchedCaseExpression sc: return CaseType(sc.WhenClauses.Select(w => w.ThenExpression).Append(sc.ElseExpression));
                case SimpleCaseExpression smc: return CaseType(smc.WhenClauses.Select(w => w.ThenExpression).Append(smc.ElseExpression));
                case CoalesceExpression co: return CaseType(co.Expressions);
                case NullIfExpression ni: return TypeOf(ni.FirstExpression);
                case IIfCall iif: return CaseType(new[] { iif.ThenExpression, iif.ElseExpression });
                case ScalarSubquery sq:
                    {
                        var cols = OutputTypes(sq.QueryExpression, null);
                        return cols.Count > 0 ? cols.Values.First() : null;
                    }
                case FunctionCall fc: return FunctionType(fc);
                default: return null;
            }
        }

        private SqlType FunctionType(FunctionCall fc)
        {
            if (fc.CallTarget != null)
                return UserFunction(fc)?.ReturnType ?? (IsXmlMethod(fc.FunctionName.Value) && fc.FunctionName.Value.ToLowerInvariant() == "value" ? XmlValueType(fc) : null);
            var a = fc.Parameters;
            string name = fc.FunctionName.Value.ToLowerInvariant();
            switch (name)
            {
                case "isnull": case "abs": case "round": case "ceiling": case "floor": case "max": case "min": case "sign":
                    {
                        // a string argument converts to float
                        var t = a.Count > 0 ? TypeOf(a[0]) : null;
                        return t != null && t.IsString && name != "isnull" && name != "max" && name != "min" ? new SqlType(SqlKind.Float) : t;
                    }
                case "power":
                    {
                        var t = a.Count > 0 ? TypeOf(a[0]) : null;
                        return t != null && (t.IsNumeric && t.Kind != SqlKind.Bit) ? t : new SqlType(SqlKind.Float);
                    }
                case "sum":
                    {
                        var t = a.Count > 0 ? TypeOf(a[0]) : null;
                        return t != null && (t.Kind == SqlKind.TinyInt || t.Kind == SqlKind.SmallInt || t.Kind == SqlKind.Bit) ? new SqlType(SqlKind.Int) : t;
                    }
                case "avg": return a.Count > 0 ? TypeOf(a[0]) : null;
                case "count": case "len": case "charindex": case "datepart": case "datediff": case "year": case "month": case "day":
                case "patindex": case "datalength": case "isnumeric": case "ascii": case "unicode":
                    return new SqlType(SqlKind.Int);
                case "count_big": case "row_number": case "rank": case "dense_rank": case "ntile":
                    return new SqlType(SqlKind.BigInt);
                // SYSDATETIME gives datetime here, whereas SQL Server returns datetime2(7).
                // DATEADD also gives datetime whatever its date argument, whereas SQL Server keeps
                // that argument's type.
                case "getdate": case "sysdatetime": case "getutcdate": case "dateadd":
                    return new SqlType(SqlKind.DateTime);
                case "eomonth": return new SqlType(SqlKind.Date);
                case "newid": return new SqlType(SqlKind.Guid);
                case "substring": case "replace": case "upper": case "lower": case "ltrim": case "rtrim": case "trim": case "replicate":
                case "space": case "stuff": case "reverse": case "char": case "nchar": case "datename": case "str": case "concat":
                case "string_agg": case "db_name": case "user_name": case "suser_sname": case "host_name": case "object_name":
                    // These all give varchar(8000) here; SQL Server returns nvarchar for nvarchar
                    // input, and DB_NAME, USER_NAME, SUSER_SNAME, HOST_NAME and OBJECT_NAME return
                    // nvarchar(128).
                    return SqlType.Of(SqlKind.VarChar, 8000);
                case "sqrt": case "exp": case "log": case "log10": case "rand": case "pi": case "sin": case "cos":
                    return new SqlType(SqlKind.Float);
                case "error_message": case "error_procedure":
                    return SqlType.Of(SqlKind.NVarChar, 4000);
                case "error_number": case "error_severity": case "error_state": case "error_line": case "xact_state":
                    return new SqlType(SqlKind.Int);
                case "scope_identity": case "ident_current":
                    return SqlType.Of(SqlKind.Decimal, -1, 38, 0);
                default: return null;
            }
        }
    }
}
