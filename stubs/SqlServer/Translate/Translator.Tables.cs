// Stand-in for SQL Server: table sources PostgreSQL spells differently (PIVOT, table-valued function calls,
// the xml type's nodes()/value() methods) and FOR XML PATH string building.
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
        // ---- PIVOT -------------------------------------------------------------------------------------------

        /// <summary>The columns a source table reference gives, in order.</summary>
        private Dictionary<string, SqlType> SourceColumns(TableReference r, Scope parent)
        {
            switch (r)
            {
                case QueryDerivedTable dt:
                    return SafeOutputTypes(dt.QueryExpression, dt.Columns, parent);
                case NamedTableReference nt when nt.SchemaObject.SchemaIdentifier == null && _ctes.TryGetValue(nt.SchemaObject.BaseIdentifier.Value, out var cte):
                    return cte;
                case NamedTableReference nt:
                    return TableColumns(_ctx.FindTable(nt.SchemaObject.BaseIdentifier.Value));
                case VariableTableReference vt:
                    return TableColumns(_ctx.FindTable(vt.Variable.Name));
                default:
                    return null;
            }
        }

        private static Dictionary<string, SqlType> TableColumns(TableInfo t)
        {
            if (t == null) return null;
            var d = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in t.Columns) d.TryAdd(c.Name, c.Type);
            return d;
        }

        /// <summary>PIVOT's output: the source's other columns (the grouping), then one column per IN value.</summary>
        private Dictionary<string, SqlType> PivotColumns(PivotedTableReference pv, Scope parent, out List<string> groupCols)
        {
            var src = SourceColumns(pv.TableReference, parent);
            // A PIVOT whose source columns the translator cannot work out throws here, whereas SQL
            // Server pivots over any table source.
            if (src == null || src.Count == 0) throw SqlError.NotSupported("PIVOT over a source whose columns the stand-in cannot see");
            string pivotCol = pv.PivotColumn.MultiPartIdentifier.Identifiers.Last().Value;
            var valueCols = new HashSet<string>(pv.ValueColumns.Select(v => v.MultiPartIdentifier.Identifiers.Last().Value), StringComparer.OrdinalIgnoreCase);
            groupCols = src.Keys.Where(k => !string.Equals(k, pivotCol, StringComparison.OrdinalIgnoreCase) && !valueCols.Contains(k)).ToList();
            var result = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
            foreach (var g in groupCols) result[g] = src[g];
            string agg = pv.AggregateFunctionIdentifier.Identifiers.Last().Value.ToLowerInvariant();
            src.TryGetValue(valueCols.First(), out var vt);
            if (agg == "count") vt = new SqlType(SqlKind.Int);
            foreach (var i in pv.InColumns) result[i.Value] = vt;
            return result;
        }

        private void Pivot(PivotedTableReference pv)
        {
            PivotColumns(pv, _scope, out var groupCols);
            if (pv.ValueColumns.Count != 1) throw SqlError.NotSupported("PIVOT with several value columns");
            string srcAlias = (pv.TableReference as TableReferenceWithAlias)?.Alias?.Value
                              ?? (pv.TableReference as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;
            string q = srcAlias != null ? Ident(srcAlias) + "." : "";
            string agg = pv.AggregateFunctionIdentifier.Identifiers.Last().Value.ToLowerInvariant();
            string pivotCol = q + Ident(pv.PivotColumn.MultiPartIdentifier.Identifiers.Last().Value);
            string valueCol = q + Ident(pv.ValueColumns[0].MultiPartIdentifier.Identifiers.Last().Value);
            var items = groupCols.Select(g => q + Ident(g)).ToList();
            // strings match as SQL Server's case-insensitive collation matches them
            var srcCols = SourceColumns(pv.TableReference, _scope);
            bool text = srcCols != null && srcCols.TryGetValue(pv.PivotColumn.MultiPartIdentifier.Identifiers.Last().Value, out var pt) && pt != null && pt.IsString;
            foreach (var i in pv.InColumns)
            {
                // A string pivot column is matched case-insensitively here in every case, through
                // lower() on both sides, whereas SQL Server compares by the column's collation,
                // which may be case-sensitive.
                string cond = "CASE WHEN " + (text ? "lower(" + pivotCol + ") = " + Values.Quote(i.Value.ToLowerInvariant()) : pivotCol + " = " + Values.Quote(i.Value))
                              + " THEN " + valueCol + " END";
                items.Add((agg == "count" ? "CAST(count(" + cond + ") AS integer)" : agg + "(" + cond + ")") + " AS " + Ident(i.Value));
                _result.Aliases.TryAdd(i.Value.ToLowerInvariant(), i.Value);
            }
            Out("(SELECT " + string.Join(", ", items) + " FROM ");
            Emit(pv.TableReference);
            if (groupCols.Count > 0) Out(" GROUP BY " + string.Join(", ", groupCols.Select(g => q + Ident(g))));
            Out(") AS " + Ident(pv.Alias?.Value ?? "pvt"));
        }

        // ---- table-valued functions and xml methods ---------------------------------------------------------

        private static bool IsXmlMethod(string name) => name.ToLowerInvariant() is "nodes" or "value" or "exist" or "query";

        private void FunctionTable(SchemaObjectFunctionTableReference ft)
        {
            var so = ft.SchemaObject;
            string name = so.BaseIdentifier.Value;
            var fi = _ctx.Catalog.Function(name);
            if (fi == null && so.SchemaIdentifier != null && IsXmlMethod(name) && !IsSchema(so.SchemaIdentifier.Value))
            {
                // column.nodes('/path') AS T(C), column qualified or not
                string col = (so.DatabaseIdentifier != null ? Ident(so.DatabaseIdentifier.Value) + "." : "") + Ident(so.SchemaIdentifier.Value);
                XmlNodes(name, col, ft.Parameters, ft.Alias, ft.Columns);
                return;
            }
            Out(Ident(name) + "(" + UdfArgs(ft.Parameters, fi) + ")");
            if (ft.Alias != null) Out(" AS " + Ident(ft.Alias.Value));
            if (ft.Columns.Count > 0) Out("(" + string.Join(", ", ft.Columns.Select(c => Ident(c.Value))) + ")");
        }

        private static bool IsSchema(string s) => s.ToLowerInvariant() is "dbo" or "sys";

        /// <summary>xml.nodes('/path') AS T(C): one row per matching node, C holding the node's xml text.</summary>
        private void XmlNodes(string method, string target, IList<ScalarExpression> args, Identifier alias, IList<Identifier> columns)
        {
            if (!string.Equals(method, "nodes", StringComparison.OrdinalIgnoreCase) || args.Count != 1) throw SqlError.NotSupported("the xml method " + method + " as a table");
            Out("tsql_xml_nodes(" + target + ", " + Sub(args[0]) + ") AS " + Ident(alias?.Value ?? "nodes") + "(" + Ident(columns.Count > 0 ? columns[0].Value : "c") + ")");
        }

        /// <summary>x.value('path', 'type'), x.exist('path'), x.query('path') on xml held as text.</summary>
        private void XmlMethod(FunctionCall fc)
        {
            string target = fc.CallTarget is ExpressionCallTarget ect ? Sub(ect.Expression)
                : string.Join(".", ((MultiPartIdentifierCallTarget)fc.CallTarget).MultiPartIdentifier.Identifiers.Select(i => Ident(i.Value)));
            var a = fc.Parameters;
            switch (fc.FunctionName.Value.ToLowerInvariant())
            {
                case "value":
                    Need(a, 2, "value");
                    Out(AssignPg("tsql_xml_value(" + target + ", " + Sub(a[0]) + ")", XmlValueType(fc)));
                    return;
                case "exist": Need(a, 1, "exist"); Out("tsql_xml_exist(" + target + ", " + Sub(a[0]) + ")"); return;
                case "query": Need(a, 1, "query"); Out("tsql_xml_query(" + target + ", " + Sub(a[0]) + ")"); return;
                default: throw SqlError.NotSupported("the xml method " + fc.FunctionName.Value);
            }
        }

        private static SqlType XmlValueType(FunctionCall fc)
            => fc.Parameters.Count > 1 && fc.Parameters[1] is StringLiteral t ? SqlType.Parse(t.Value) : SqlType.Of(SqlKind.NVarChar, -1);

        // ---- FOR XML PATH --------------------------------------------------------------------------------

        /// <summary>SELECT ... FOR XML PATH('x'): the rows' elements joined into one string, as SQL Server's
        /// STUFF((SELECT ',' + col ... FOR XML PATH('')), 1, 1, '') idiom uses it.</summary>
        private void ForXmlPath(QuerySpecification q, XmlForClause xml)
        {
            // Only PATH is translated, and other options such as ROOT or TYPE are not read, so the
            // result is a plain string with no root element; SQL Server also supports the RAW,
            // AUTO and EXPLICIT modes and applies those options.
            var path = xml.Options.FirstOrDefault(o => o.OptionKind == XmlForClauseOptions.Path);
            if (path == null) throw SqlError.NotSupported("FOR XML modes other than PATH");
            string rowName = path.Value != null ? path.Value.Value : "row";
            var outer = _scope;
            _scope = BuildScope(q.FromClause, outer);
            _topQuery = null;
            try
            {
                var parts = new List<string>();
                foreach (var e in q.SelectElements)
                {
                    if (!(e is SelectScalarExpression se)) throw SqlError.NotSupported("this select item in FOR XML PATH");
                    string name = se.ColumnName?.Value ?? se.ColumnName?.Identifier?.Value
                                  ?? (Unparen(se.Expression) is ColumnReferenceExpression c && c.ColumnType == ColumnType.Regular ? c.MultiPartIdentifier.Identifiers.Last().Value : null);
                    string v = "tsql_xml_escape(tsql_tostr(" + Sub(se.Expression) + ", 126))";
                    // A name starting with @ throws just below, whereas SQL Server turns such an
                    // item into an attribute of the row element.
                    if (name == null || name == "text()" || name == "data()" || name == "*") parts.Add("coalesce(" + v + ", '')");
                    else if (name.StartsWith("@")) throw SqlError.NotSupported("attributes in FOR XML PATH");
                    else parts.Add("coalesce('<" + name + ">' || " + v + " || '</" + name + ">', '')");
                }
                string row = parts.Count == 0 ? "''" : string.Join(" || ", parts);
                if (rowName.Length > 0) row = "'<" + rowName + ">' || " + row + " || '</" + rowName + ">'";
                Out("SELECT string_agg(__forxml.__x, '') FROM (SELECT ");
                if (q.UniqueRowFilter == UniqueRowFilter.Distinct) Out("DISTINCT ");
                Out(row + " AS __x");
                if (q.FromClause != null) { Out(" FROM "); FromList(q.FromClause.TableReferences); }
                if (q.WhereClause != null) { Out(" WHERE "); Emit(q.WhereClause.SearchCondition); }
                if (q.GroupByClause != null) { Out(" "); EmitDefault(q.GroupByClause); }
                if (q.HavingClause != null) { Out(" HAVING "); Emit(q.HavingClause.SearchCondition); }
                OrderAndOffset(q.OrderByClause, q.OffsetClause, q.TopRowFilter);
                Out(") AS __forxml");
            }
            finally { _scope = outer; }
        }
    }
}
