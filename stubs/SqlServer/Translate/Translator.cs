// Stand-in for SQL Server: translates one T-SQL statement (a ScriptDom tree) into PostgreSQL text.
// Every fragment without a rule of its own is copied token by token, with its child fragments translated;
// the rules below rewrite what PostgreSQL spells or evaluates differently. SQL Server's results are kept:
// functions and operators that PostgreSQL lacks are installed by Engine/Prelude.sql.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    public sealed partial class Translator
    {
        public const string NoName = "__noname";
        private readonly ITranslateContext _ctx;
        private readonly StringBuilder _sb = new StringBuilder();
        private readonly PgStatement _result = new PgStatement();
        private IList<TSqlParserToken> _tokens;
        private Scope _scope;
        private readonly Dictionary<string, Dictionary<string, SqlType>> _ctes = new Dictionary<string, Dictionary<string, SqlType>>(StringComparer.OrdinalIgnoreCase);
        private QueryExpression _topQuery;
        private List<SqlType> _setTypes;     // the column types of the set operation whose branch is emitted next
        private readonly List<(Scope scope, HashSet<string> exprs)> _grouped = new List<(Scope, HashSet<string>)>();
        private int _noName;
        private bool _qualify;
        private Func<SelectSetVariable, ScalarExpression> _assigned;

        private Translator(ITranslateContext ctx) { _ctx = ctx; }

        // ---- entry points ------------------------------------------------------------------------------------

        public static PgStatement Translate(TSqlStatement st, ITranslateContext ctx)
        {
            var t = new Translator(ctx) { _tokens = st.ScriptTokenStream };
            switch (st)
            {
                case SelectStatement s:
                    t._result.CurCmd = CurCmd.Select;
                    t.SelectStatement(s);
                    break;
                case InsertStatement i:
                    t._result.CurCmd = CurCmd.Insert;
                    t.Insert(i);
                    break;
                case UpdateStatement u:
                    t._result.CurCmd = CurCmd.Update;
                    t.Update(u);
                    break;
                case DeleteStatement d:
                    t._result.CurCmd = CurCmd.Delete;
                    t.Delete(d);
                    break;
                default:
                    t.Emit(st);
                    break;
            }
            t._result.Sql = t._sb.ToString().Trim();
            return t._result;
        }

        public static string TranslateExpression(ScalarExpression e, ITranslateContext ctx)
        {
            var t = new Translator(ctx) { _tokens = e.ScriptTokenStream };
            t.Emit(e);
            return t._sb.ToString();
        }

        public static string TranslateFragment(TSqlFragment f, ITranslateContext ctx)
        {
            var t = new Translator(ctx) { _tokens = f.ScriptTokenStream };
            t.Emit(f);
            return t._sb.ToString();
        }

        /// <summary>SELECT @a = x, @b = y FROM ... becomes SELECT x, y FROM ...; the session assigns the values.</summary>
        public static PgStatement TranslateAssignmentSelect(SelectStatement sel, QuerySpecification qs, ITranslateContext ctx,
                                                             Func<SelectSetVariable, ScalarExpression> expression = null)
        {
            var t = new Translator(ctx) { _tokens = sel.ScriptTokenStream, _assigned = expression };
            if (sel.WithCtesAndXmlNamespaces != null) t.Emit(sel.WithCtesAndXmlNamespaces);
            t.QuerySpec(qs, assignment: true);
            t._result.Sql = t._sb.ToString();
            return t._result;
        }

        // ---- output ------------------------------------------------------------------------------------------

        private void Out(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            if (_sb.Length > 0 && IsWordChar(_sb[_sb.Length - 1]) && IsWordChar(s[0])) _sb.Append(' ');
            _sb.Append(s);
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '"' || c == '\'' || c == '@' || c == '#' || c == '$';

        private string Capture(Action a)
        {
            int start = _sb.Length;
            a();
            string s = _sb.ToString(start, _sb.Length - start);
            _sb.Length = start;
            return s;
        }

        private string Sub(TSqlFragment f) => f == null ? "" : Capture(() => Emit(f));

        public static string Ident(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

        /// <summary>The PostgreSQL name of a table: ##global tables live in schema tsql_global, table variables
        /// in session temp tables, #temp tables are PostgreSQL temp tables.</summary>
        public static string TableSql(string name, ITranslateContext ctx)
        {
            if (name.StartsWith("@")) return Ident(ctx.TableVariable(name));
            if (name.StartsWith("##")) return "tsql_global." + Ident(name);
            return Ident(name);
        }

        /// <summary>The T-SQL text of a fragment.</summary>
        public static string Text(TSqlFragment f)
        {
            if (f == null || f.FirstTokenIndex < 0) return "";
            var sb = new StringBuilder();
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++) sb.Append(f.ScriptTokenStream[i].Text);
            return sb.ToString();
        }

        // ---- generic emission --------------------------------------------------------------------------------

        private static readonly Dictionary<Type, PropertyInfo[]> ChildProps = new Dictionary<Type, PropertyInfo[]>();

        private static IEnumerable<TSqlFragment> Children(TSqlFragment f)
        {
            PropertyInfo[] props;
            lock (ChildProps)
            {
                if (!ChildProps.TryGetValue(f.GetType(), out props))
                {
                    props = f.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.GetIndexParameters().Length == 0 && p.Name != "ScriptTokenStream" &&
                                    (typeof(TSqlFragment).IsAssignableFrom(p.PropertyType) ||
                                     (p.PropertyType.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType) &&
                                      typeof(TSqlFragment).IsAssignableFrom(p.PropertyType.GetGenericArguments()[0]))))
                        .ToArray();
                    ChildProps[f.GetType()] = props;
                }
            }
            foreach (var p in props)
            {
                var v = p.GetValue(f);
                if (v is TSqlFragment c) yield return c;
                else if (v is System.Collections.IEnumerable list)
                    foreach (var o in list) if (o is TSqlFragment cc) yield return cc;
            }
        }

        private void EmitDefault(TSqlFragment f)
        {
            if (f.FirstTokenIndex < 0) return;
            var kids = Children(f).Where(c => c.FirstTokenIndex >= f.FirstTokenIndex && c.LastTokenIndex <= f.LastTokenIndex)
                                  .OrderBy(c => c.FirstTokenIndex).ToList();
            int i = f.FirstTokenIndex;
            foreach (var c in kids)
            {
                if (c.FirstTokenIndex < i) continue;
                EmitTokens(i, c.FirstTokenIndex - 1);
                Emit(c);
                i = c.LastTokenIndex + 1;
            }
            EmitTokens(i, f.LastTokenIndex);
        }

        private void EmitTokens(int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                var tok = _tokens[i];
                switch (tok.TokenType)
                {
                    case TSqlTokenType.WhiteSpace:
                    case TSqlTokenType.SingleLineComment:
                    case TSqlTokenType.MultilineComment:
                        if (_sb.Length > 0 && _sb[_sb.Length - 1] != ' ') _sb.Append(' ');
                        break;
                    case TSqlTokenType.Semicolon:
                    case TSqlTokenType.Exists:      // written by ExistsPredicate
                        break;
                    case TSqlTokenType.QuotedIdentifier:
                        Out(Ident(tok.Text.Substring(1, tok.Text.Length - 2)));
                        break;
                    case TSqlTokenType.Identifier:
                        Out(tok.Text.StartsWith("#") ? Ident(tok.Text) : tok.Text.ToLowerInvariant());
                        break;
                    case TSqlTokenType.AsciiStringLiteral:
                        Out(tok.Text);
                        break;
                    case TSqlTokenType.UnicodeStringLiteral:
                        Out(tok.Text.Substring(1));
                        break;
                    default:
                        Out(tok.Text);
                        break;
                }
            }
        }

        private void Emit(TSqlFragment f)
        {
            if (_grouped.Count > 0 && !_qualify && IsGroupable(f))
            {
                string text = Capture(() => EmitNode(f));
                Out(OuterGrouped((ScalarExpression)f) ? "min(" + text + ")" : text);
                return;
            }
            EmitNode(f);
            // Chinese_PRC collations order Chinese text by pinyin, as ICU's Chinese collation does.
            if (f is PrimaryExpression pe && pe.Collation != null
                && pe.Collation.Value.StartsWith("Chinese_PRC", StringComparison.OrdinalIgnoreCase))
                Out(" COLLATE \"zh-x-icu\"");
        }

        private static bool IsGroupable(TSqlFragment f) => f is FunctionCall || f is LeftFunctionCall || f is RightFunctionCall || f is ConvertCall || f is CastCall || f is BinaryExpression;

        /// <summary>An expression with every column qualified by the source it resolves to, so that a GROUP BY
        /// expression and the same expression spelt otherwise in a subquery (t.col for col) compare equal.</summary>
        private string GroupKey(ScalarExpression e)
        {
            bool saved = _qualify;
            _qualify = true;
            try { return Capture(() => EmitNode(e)); }
            finally { _qualify = saved; }
        }

        /// <summary>SQL Server lets a subquery use an expression that the outer query groups by; PostgreSQL only
        /// accepts it inside an aggregate of the outer query, which min() over the constant group value is.</summary>
        private bool OuterGrouped(ScalarExpression e)
        {
            if (_grouped.TrueForAll(g => ReferenceEquals(g.scope, _scope))) return false;
            var cols = new ColumnCollector();
            e.Accept(cols);
            if (cols.Columns.Count == 0) return false;
            string key = null;
            for (int i = _grouped.Count - 1; i >= 0; i--)
            {
                var (scope, exprs) = _grouped[i];
                if (ReferenceEquals(scope, _scope)) continue;
                key ??= GroupKey(e);
                if (!exprs.Contains(key)) continue;
                var inner = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (var s = _scope; s != null && !ReferenceEquals(s, scope); s = s.Parent)
                    foreach (var src in s.Sources) if (src.Alias != null) inner.Add(src.Alias);
                foreach (var c in cols.Columns)
                {
                    // each column must be one of the grouped query's: found there, or named by one of its aliases
                    var found = ColumnScope(c);
                    if (found != null) { if (!ReferenceEquals(found, scope)) return false; continue; }
                    var ids = c.MultiPartIdentifier?.Identifiers;
                    if (ids == null || ids.Count < 2 || inner.Contains(ids[ids.Count - 2].Value)) return false;
                }
                return true;
            }
            return false;
        }

        private sealed class ColumnCollector : TSqlFragmentVisitor
        {
            public readonly List<ColumnReferenceExpression> Columns = new List<ColumnReferenceExpression>();
            public override void Visit(ColumnReferenceExpression node) => Columns.Add(node);
        }

        private void EmitNode(TSqlFragment f)
        {
            switch (f)
            {
                case null: return;
                case Identifier id: Out(Ident(id.Value)); return;
                case SchemaObjectName son: SchemaObject(son); return;
                case StringLiteral s: Out(Values.Quote(s.Value)); return;
                case IntegerLiteral i: Out(i.Value); return;
                case NumericLiteral n: Out(n.Value.StartsWith(".") ? "0" + n.Value : n.Value); return;
                case RealLiteral r: Out("CAST(" + r.Value + " AS double precision)"); return;
                case MoneyLiteral m: Out(m.Value.TrimStart('$')); return;
                case NullLiteral _: Out("NULL"); return;
                case BinaryLiteral b: Out("'\\x" + b.Value.Substring(2) + "'::bytea"); return;
                case DefaultLiteral _: Out("DEFAULT"); return;
                case VariableReference v: Variable(v.Name); return;
                case GlobalVariableExpression g: GlobalVariable(g.Name); return;
                case ColumnReferenceExpression c: Column(c); return;
                case SelectStatement s: SelectStatement(s); return;
                case QuerySpecification q: QuerySpec(q, false); return;
                case BinaryQueryExpression bq: BinaryQuery(bq); return;
                case QueryParenthesisExpression qp: QueryParen(qp); return;
                case WithCtesAndXmlNamespaces w: Ctes(w); return;
                case SelectScalarExpression sse: SelectScalar(sse); return;
                case SelectStarExpression star: SelectStar(star); return;
                case NamedTableReference nt: NamedTable(nt); return;
                case VariableTableReference vt:
                    Out(TableSql(vt.Variable.Name, _ctx));
                    if (vt.Alias != null) Out(" AS " + Ident(vt.Alias.Value));
                    return;
                case PivotedTableReference pv: Pivot(pv); return;
                case SchemaObjectFunctionTableReference ft: FunctionTable(ft); return;
                case VariableMethodCallTableReference vm: XmlNodes(vm.MethodName.Value, Sub(vm.Variable), vm.Parameters, vm.Alias, vm.Columns); return;
                case QueryDerivedTable dt: DerivedTable(dt); return;
                case UnqualifiedJoin uj: UnqualifiedJoin(uj); return;
                case FunctionCall fc: Function(fc); return;
                case LeftFunctionCall lf: Out("left("); ArgList(lf.Parameters, true); Out(")"); return;
                case RightFunctionCall rf: Out("right("); ArgList(rf.Parameters, true); Out(")"); return;
                case ConvertCall cc: Convert(cc.DataType, cc.Parameter, cc.Style); return;
                case TryConvertCall tc: Convert(tc.DataType, tc.Parameter, tc.Style); return;
                case CastCall ca: Convert(ca.DataType, ca.Parameter, null); return;
                case TryCastCall tca: Convert(tca.DataType, tca.Parameter, null); return;
                case ParameterlessCall pc: Parameterless(pc); return;
                case IIfCall iif: Out("CASE WHEN "); Emit(iif.Predicate); Out(" THEN "); Emit(iif.ThenExpression); Out(" ELSE "); Emit(iif.ElseExpression); Out(" END"); return;
                case SearchedCaseExpression sc: SearchedCase(sc); return;
                case SimpleCaseExpression smc: SimpleCase(smc); return;
                case BinaryExpression be: Binary(be); return;
                case LikePredicate lp: Like(lp); return;
                case BooleanComparisonExpression bc: Comparison(bc); return;
                case BooleanTernaryExpression bt: Between(bt); return;
                case ExistsPredicate ep: Out(" EXISTS "); Emit(ep.Subquery); return;   // its tokens start at '(', without EXISTS
                case ExpressionWithSortOrder es: SortItem(es); return;
                case SqlDataTypeReference dtr: Out(PgTypes.ToPg(SqlType.Parse(Text(dtr)), IsFixedChar(dtr))); return;
                case UserDataTypeReference udt: Out(PgTypes.ToPg(SqlType.Parse(Text(udt)))); return;
                case TopRowFilter _: return;
                case TableHint _: return;
                case OptimizerHint _: return;
                default: EmitDefault(f); return;
            }
        }

        private static bool IsFixedChar(SqlDataTypeReference d) => d.SqlDataTypeOption == SqlDataTypeOption.Char || d.SqlDataTypeOption == SqlDataTypeOption.NChar;

        // ---- names -------------------------------------------------------------------------------------------

        private void SchemaObject(SchemaObjectName son)
        {
            string schema = son.SchemaIdentifier?.Value?.ToLowerInvariant();
            string name = son.BaseIdentifier.Value;
            if (schema == "sys") Out("sys." + Ident(name));
            else if (schema == "information_schema") Out("tsql_information_schema." + Ident(name));
            else Out(TableSql(name, _ctx));
        }

        private void Column(ColumnReferenceExpression c)
        {
            switch (c.ColumnType)
            {
                case ColumnType.Wildcard:
                    if (c.MultiPartIdentifier != null && c.MultiPartIdentifier.Identifiers.Count > 0)
                        Out(Ident(c.MultiPartIdentifier.Identifiers.Last().Value) + ".*");
                    else Out("*");
                    return;
                case ColumnType.IdentityCol:
                case ColumnType.RowGuidCol:
                    // SQL Server accepts $IDENTITY and $ROWGUID as column references, but this
                    // stub throws on them.
                    throw SqlError.NotSupported("$IDENTITY / $ROWGUID");
            }
            var ids = c.MultiPartIdentifier.Identifiers;
            if (_qualify && ColumnSource(c, out _) is Source src && src.Alias != null) Out(Ident(src.Alias) + "." + Ident(ids[ids.Count - 1].Value));
            else if (ids.Count >= 2) Out(Ident(ids[ids.Count - 2].Value) + "." + Ident(ids[ids.Count - 1].Value));
            else Out(Ident(ids[0].Value));
        }

        private void Variable(string name)
        {
            var pgVar = _ctx.VariableSql(name);
            if (pgVar != null) { Out(pgVar); return; }
            if (!_ctx.TryGetVariable(name, out var type, out var value))
                throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            Out(Values.Literal(type, value));
        }

        private void GlobalVariable(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "@@rowcount": Out(_ctx.RowCount.ToString(CultureInfo.InvariantCulture)); return;
                case "@@identity": Out(IdentityLiteral()); return;
                case "@@datefirst": Out(_ctx.DateFirst.ToString(CultureInfo.InvariantCulture)); return;
                case "@@trancount": Out(_ctx.TranCount.ToString(CultureInfo.InvariantCulture)); return;
                case "@@error": Out(_ctx.ErrorNumber.ToString(CultureInfo.InvariantCulture)); return;
                // @@NESTLEVEL and @@PROCID are always 0 in this stub, while SQL Server gives the
                // current nesting level of module calls and the object ID of the running module,
                // so the two differ inside a procedure or trigger.
                case "@@nestlevel": case "@@procid": Out("0"); return;
                // @@SPID here is the PostgreSQL backend process ID, not a SQL Server session ID.
                case "@@spid": Out("pg_backend_pid()"); return;
                // The stub always gives this fixed text, while SQL Server's @@VERSION reports the
                // instance's actual build and operating system.
                case "@@version": Out("'Microsoft SQL Server 2014 - 12.0.2000.8 (stand-in on PostgreSQL)'"); return;
                // Both names give the same fixed text here, while SQL Server gives the local
                // server name for @@SERVERNAME and the instance's service name (MSSQLSERVER for a
                // default instance) for @@SERVICENAME.
                case "@@servername": case "@@servicename": Out("'ESHOP5-STANDIN'"); return;
                // The stub always gives us_english, while SQL Server's @@LANGUAGE follows the
                // login's default language and any SET LANGUAGE in the session.
                case "@@language": Out("'us_english'"); return;
                case "@@fetch_status": Out("(" + _ctx.FetchStatus.ToString(CultureInfo.InvariantCulture) + ")"); return;
                default: throw SqlError.NotSupported(name);
            }
        }

        private string IdentityLiteral() => _ctx.ScopeIdentity == null ? "CAST(NULL AS numeric(38,0))" : "CAST(" + System.Convert.ToString(_ctx.ScopeIdentity, CultureInfo.InvariantCulture) + " AS numeric(38,0))";

        // ---- queries -----------------------------------------------------------------------------------------

        private void SelectStatement(SelectStatement s)
        {
            if (s.Into != null)
            {
                string into = s.Into.BaseIdentifier.Value;
                bool temp = into.StartsWith("#") && !into.StartsWith("##");
                Out(temp ? "CREATE TEMP TABLE " : "CREATE TABLE ");
                Emit(s.Into);
                Out(" AS ");
            }
            if (s.WithCtesAndXmlNamespaces != null) { Emit(s.WithCtesAndXmlNamespaces); Out(" "); }
            _topQuery = s.QueryExpression;
            Emit(s.QueryExpression);
        }

        private void Ctes(WithCtesAndXmlNamespaces w)
        {
            Out("WITH RECURSIVE ");
            bool first = true;
            foreach (var cte in w.CommonTableExpressions)
            {
                if (!first) Out(", ");
                first = false;
                Out(Ident(cte.ExpressionName.Value));
                if (cte.Columns.Count > 0) Out("(" + string.Join(", ", cte.Columns.Select(c => Ident(c.Value))) + ")");
                Out(" AS (");
                var saved = _topQuery; _topQuery = null;
                Emit(cte.QueryExpression);
                _topQuery = saved;
                Out(")");
                _ctes[cte.ExpressionName.Value] = OutputTypes(cte.QueryExpression, cte.Columns);
            }
        }

        private static bool NeedsParens(QueryExpression q) => q is QuerySpecification qs && (qs.TopRowFilter != null || qs.OrderByClause != null || qs.OffsetClause != null);

        private void BinaryQuery(BinaryQueryExpression bq)
        {
            bool top = ReferenceEquals(_topQuery, bq);
            var types = _setTypes ?? SetTypes(bq);
            foreach (var (side, i) in new[] { (bq.FirstQueryExpression, 0), (bq.SecondQueryExpression, 1) })
            {
                if (i == 1)
                {
                    Out(bq.BinaryQueryExpressionType switch
                    {
                        BinaryQueryExpressionType.Except => " EXCEPT ",
                        BinaryQueryExpressionType.Intersect => " INTERSECT ",
                        _ => " UNION "
                    });
                    if (bq.All) Out("ALL ");
                }
                bool paren = NeedsParens(side);
                if (paren) Out("(");
                if (top) _topQuery = side;
                _setTypes = types;
                Emit(side);
                _setTypes = null;
                if (paren) Out(")");
            }
            if (top) _topQuery = bq;
            OrderAndOffset(bq.OrderByClause, bq.OffsetClause, null);
        }

        private void QueryParen(QueryParenthesisExpression qp)
        {
            bool top = ReferenceEquals(_topQuery, qp);
            Out("(");
            if (top) _topQuery = qp.QueryExpression;
            Emit(qp.QueryExpression);
            Out(")");
            OrderAndOffset(qp.OrderByClause, qp.OffsetClause, null);
        }

        private void QuerySpec(QuerySpecification q, bool assignment)
        {
            var setTypes = q.SelectElements.Any(e => e is SelectStarExpression) ? null : _setTypes;   // positions are known without *
            _setTypes = null;
            if (q.ForClause is XmlForClause xml) { ForXmlPath(q, xml); return; }
            var outer = _scope;
            _scope = BuildScope(q.FromClause, outer);
            bool top = ReferenceEquals(_topQuery, q);
            _topQuery = null;
            bool grouped = false;
            if (q.GroupByClause != null)
            {
                var exprs = new HashSet<string>();
                foreach (var g in q.GroupByClause.GroupingSpecifications)
                    if (g is ExpressionGroupingSpecification eg && IsGroupable(Unparen(eg.Expression))) exprs.Add(GroupKey(Unparen(eg.Expression)));
                if (exprs.Count > 0) { _grouped.Add((_scope, exprs)); grouped = true; }
            }
            try
            {
                Out("SELECT ");
                if (q.UniqueRowFilter == UniqueRowFilter.Distinct) Out("DISTINCT ");
                for (int i = 0; i < q.SelectElements.Count; i++)
                {
                    var e = q.SelectElements[i];
                    if (i > 0) Out(", ");
                    if (e is SelectSetVariable ssv)
                    {
                        Emit(_assigned?.Invoke(ssv) ?? ssv.Expression);
                        continue;
                    }
                    string converted = e is SelectScalarExpression sse ? SetItem(sse.Expression, setTypes, i) : null;
                    if (top && e is SelectScalarExpression se && se.ColumnName == null && !(Unparen(se.Expression) is ColumnReferenceExpression))
                    {
                        if (converted != null) Out(converted); else Emit(se.Expression);
                        Out(" AS " + Ident(NoName + (++_noName)));
                        continue;
                    }
                    if (converted != null) SelectScalar((SelectScalarExpression)e, converted);
                    else Emit(e);
                }
                if (q.FromClause != null) { Out(" FROM "); FromList(q.FromClause.TableReferences); }
                if (q.WhereClause != null) { Out(" WHERE "); Emit(q.WhereClause.SearchCondition); }
                if (q.GroupByClause != null) { Out(" "); EmitDefault(q.GroupByClause); }
                if (q.HavingClause != null) { Out(" HAVING "); Emit(q.HavingClause.SearchCondition); }
                OrderAndOffset(q.OrderByClause, q.OffsetClause, q.TopRowFilter);
            }
            finally
            {
                if (grouped) _grouped.RemoveAt(_grouped.Count - 1);
                _scope = outer;
            }
        }

        private void FromList(IList<TableReference> refs)
        {
            bool first = true;
            foreach (var r in refs)
            {
                if (!first) Out(", ");
                first = false;
                Emit(r);
            }
        }

        private void OrderAndOffset(OrderByClause order, OffsetClause offset, TopRowFilter top)
        {
            if (order != null)
            {
                Out(" ORDER BY ");
                bool first = true;
                foreach (var e in order.OrderByElements) { if (!first) Out(", "); first = false; Emit(e); }
            }
            if (offset != null)
            {
                Out(" OFFSET "); Emit(offset.OffsetExpression); Out(" ROWS");
                if (offset.FetchExpression != null) { Out(" FETCH NEXT "); Emit(offset.FetchExpression); Out(" ROWS ONLY"); }
            }
            if (top != null)
            {
                // SQL Server supports TOP (n) PERCENT, but this stub rejects it.
                if (top.Percent) throw SqlError.NotSupported("TOP ... PERCENT");
                if (top.WithTies) { Out(" FETCH FIRST ("); Emit(top.Expression); Out(") ROWS WITH TIES"); }
                else { Out(" LIMIT "); Emit(top.Expression); }
            }
        }

        private void SortItem(ExpressionWithSortOrder es)
        {
            Emit(es.Expression);
            // SQL Server sorts NULL as the lowest value
            Out(es.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " ASC NULLS FIRST");
        }

        private void SelectScalar(SelectScalarExpression se, string converted = null)
        {
            if (converted != null) Out(converted); else Emit(se.Expression);
            if (se.ColumnName != null)
            {
                string alias = se.ColumnName.Value ?? se.ColumnName.Identifier?.Value;
                if (alias != null)
                {
                    Out(" AS " + Ident(alias));
                    _result.Aliases.TryAdd(alias.ToLowerInvariant(), alias);
                }
            }
            else if (Unparen(se.Expression) is ColumnReferenceExpression cr && cr.ColumnType == ColumnType.Regular)
            {
                string name = cr.MultiPartIdentifier.Identifiers.Last().Value;
                string declared = DeclaredColumn(cr) ?? _ctx.Catalog.DeclaredName(name.ToLowerInvariant());
                _result.Aliases.TryAdd(name.ToLowerInvariant(), declared ?? name);
            }
        }

        private void SelectStar(SelectStarExpression star)
        {
            if (star.Qualifier != null && star.Qualifier.Identifiers.Count > 0) Out(Ident(star.Qualifier.Identifiers.Last().Value) + ".*");
            else Out("*");
        }

        private void NamedTable(NamedTableReference nt)
        {
            Emit(nt.SchemaObject);
            if (nt.Alias != null) Out(" AS " + Ident(nt.Alias.Value));
        }

        private void DerivedTable(QueryDerivedTable dt)
        {
            Out("(");
            var saved = _topQuery; _topQuery = null;
            Emit(dt.QueryExpression);
            _topQuery = saved;
            Out(")");
            Out(" AS " + Ident(dt.Alias?.Value ?? "derived"));
            if (dt.Columns.Count > 0) Out("(" + string.Join(", ", dt.Columns.Select(c => Ident(c.Value))) + ")");
        }

        private void UnqualifiedJoin(UnqualifiedJoin uj)
        {
            Emit(uj.FirstTableReference);
            switch (uj.UnqualifiedJoinType)
            {
                case UnqualifiedJoinType.CrossJoin: Out(" CROSS JOIN "); Emit(uj.SecondTableReference); break;
                case UnqualifiedJoinType.CrossApply: Out(" CROSS JOIN LATERAL "); Emit(uj.SecondTableReference); break;
                case UnqualifiedJoinType.OuterApply: Out(" LEFT JOIN LATERAL "); Emit(uj.SecondTableReference); Out(" ON true"); break;
            }
        }

        private static ScalarExpression Unparen(ScalarExpression e)
        {
            while (e is ParenthesisExpression p) e = p.Expression;
            return e;
        }

        // ---- DML ---------------------------------------------------------------------------------------------

        private string TargetName(TableReference t)
        {
            if (t is NamedTableReference nt) return nt.SchemaObject.BaseIdentifier.Value;
            if (t is VariableTableReference vt) return vt.Variable.Name;
            throw SqlError.NotSupported("this kind of DML target");
        }

        private void Insert(InsertStatement ins)
        {
            var spec = ins.InsertSpecification;
            if (ins.WithCtesAndXmlNamespaces != null) { Emit(ins.WithCtesAndXmlNamespaces); Out(" "); }
            // INSERT TOP (n) is valid T-SQL, but this stub rejects it.
            if (spec.TopRowFilter != null) throw SqlError.NotSupported("INSERT TOP");
            string table = TargetName(spec.Target);
            var info = _ctx.FindTable(table);
            Out("INSERT INTO " + TableSql(table, _ctx));
            var colTypes = new List<SqlType>();
            if (spec.Columns.Count > 0)
            {
                Out(" (" + string.Join(", ", spec.Columns.Select(c => Ident(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
                foreach (var c in spec.Columns) colTypes.Add(info?.Find(c.MultiPartIdentifier.Identifiers.Last().Value)?.Type);
            }
            else if (info != null)
                foreach (var c in info.Columns) if (!c.IsIdentity) colTypes.Add(c.Type);
            Out(" ");
            switch (spec.InsertSource)
            {
                case ValuesInsertSource v when v.IsDefaultValues:
                    Out("DEFAULT VALUES");
                    break;
                case ValuesInsertSource v:
                    Out("VALUES ");
                    bool firstRow = true;
                    foreach (var row in v.RowValues)
                    {
                        if (!firstRow) Out(", ");
                        firstRow = false;
                        Out("(");
                        for (int i = 0; i < row.ColumnValues.Count; i++)
                        {
                            if (i > 0) Out(", ");
                            Out(Coerce(row.ColumnValues[i], i < colTypes.Count ? colTypes[i] : null));
                        }
                        Out(")");
                    }
                    break;
                case SelectInsertSource s:
                    // the selected values convert to the columns' types as the VALUES above ('' is 0 or 1900-01-01)
                    if (colTypes.Count > 0) _setTypes = colTypes;
                    Emit(s.Select);
                    _setTypes = null;
                    break;
                default:
                    // SQL Server allows INSERT ... EXEC, but this stub throws on it and on any
                    // other insert source not handled above.
                    throw SqlError.NotSupported("INSERT ... EXEC");
            }
            // SQL Server supports OUTPUT and OUTPUT INTO on INSERT, UPDATE and DELETE, but this
            // stub throws on them here and in Update and Delete.
            if (spec.OutputClause != null || spec.OutputIntoClause != null) throw SqlError.NotSupported("the OUTPUT clause");
            if (info?.Identity != null)
            {
                Out(" RETURNING " + Ident(info.Identity.Name));
                _result.ReturnsIdentity = true;
            }
        }

        /// <summary>Finds the FROM-clause table that an UPDATE/DELETE target names (by alias or by table name).</summary>
        private static TableReferenceWithAlias FindTarget(IList<TableReference> refs, string name)
        {
            foreach (var r in refs)
            {
                switch (r)
                {
                    case NamedTableReference nt:
                        if (string.Equals(nt.Alias?.Value, name, StringComparison.OrdinalIgnoreCase) ||
                            (nt.Alias == null && string.Equals(nt.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase))) return nt;
                        break;
                    case VariableTableReference vt:
                        if (string.Equals(vt.Alias?.Value, name, StringComparison.OrdinalIgnoreCase) ||
                            (vt.Alias == null && string.Equals(vt.Variable.Name, name, StringComparison.OrdinalIgnoreCase))) return vt;
                        break;
                    case JoinTableReference j:
                        var f = FindTarget(new[] { j.FirstTableReference, j.SecondTableReference }, name);
                        if (f != null) return f;
                        break;
                    case JoinParenthesisTableReference jp:
                        var g = FindTarget(new[] { jp.Join }, name);
                        if (g != null) return g;
                        break;
                }
            }
            return null;
        }

        private void Update(UpdateStatement up)
        {
            var spec = up.UpdateSpecification;
            if (up.WithCtesAndXmlNamespaces != null) { Emit(up.WithCtesAndXmlNamespaces); Out(" "); }
            if (spec.OutputClause != null || spec.OutputIntoClause != null) throw SqlError.NotSupported("the OUTPUT clause");
            // SQL Server supports WHERE CURRENT OF a cursor in UPDATE and DELETE, but this stub
            // rejects it in both.
            if (spec.WhereClause?.Cursor != null) throw SqlError.NotSupported("WHERE CURRENT OF");
            string target = TargetName(spec.Target);
            var inFrom = spec.FromClause == null ? null : FindTarget(spec.FromClause.TableReferences, target);
            string table = inFrom != null ? TargetName(inFrom) : target;
            var info = _ctx.FindTable(table);
            var outer = _scope;
            string alias = (spec.Target as TableReferenceWithAlias)?.Alias?.Value;
            _scope = spec.FromClause != null ? BuildScope(spec.FromClause, outer) : ScopeOfTable(table, alias, outer);
            try
            {
                var sets = new List<(string col, string value)>();
                foreach (var sc in spec.SetClauses)
                {
                    // SQL Server lets an UPDATE's SET assign variables, as in SET @v = col = expr,
                    // but this stub accepts only column assignments.
                    if (!(sc is AssignmentSetClause a && a.Column != null)) throw SqlError.NotSupported("SET @variable in UPDATE");
                    string col = a.Column.MultiPartIdentifier.Identifiers.Last().Value;
                    var ctype = info?.Find(col)?.Type;
                    if (a.AssignmentKind == AssignmentKind.Equals) { sets.Add((col, Coerce(a.NewValue, ctype))); continue; }
                    string op = a.AssignmentKind switch
                    {
                        AssignmentKind.AddEquals => "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*",
                        AssignmentKind.DivideEquals => "/", AssignmentKind.ModEquals => "%", _ => throw SqlError.NotSupported("this compound assignment")
                    };
                    string self = inFrom != null ? Qualifier(inFrom, table) + "." : spec.TopRowFilter != null ? Ident(alias ?? table) + "." : "";
                    sets.Add((col, self + Ident(col) + " " + op + " (" + Sub(a.NewValue) + ")"));
                }
                if (inFrom == null && spec.TopRowFilter == null)
                {
                    Out("UPDATE " + TableSql(table, _ctx) + " SET " + string.Join(", ", sets.Select(x => Ident(x.col) + " = " + x.value)));
                    if (spec.FromClause != null) { Out(" FROM "); FromList(spec.FromClause.TableReferences); }
                    if (spec.WhereClause != null) { Out(" WHERE "); Emit(spec.WhereClause.SearchCondition); }
                    return;
                }
                // the target is one of the FROM tables (UPDATE alias SET ... FROM ... JOIN), or TOP limits the rows:
                // the new values are worked out over the FROM rows, then written to the target rows they came from
                string q = inFrom != null ? Qualifier(inFrom, table) : Ident(alias ?? table);
                Out("UPDATE " + TableSql(table, _ctx) + " AS __upd SET " + string.Join(", ", sets.Select((x, i) => Ident(x.col) + " = __src.__v" + i)));
                Out(" FROM (SELECT " + q + ".ctid AS __ctid" + string.Concat(sets.Select((x, i) => ", " + x.value + " AS __v" + i)) + " FROM ");
                if (spec.FromClause != null) FromList(spec.FromClause.TableReferences);
                else Out(TableSql(table, _ctx) + " AS " + q);
                if (spec.WhereClause != null) { Out(" WHERE "); Emit(spec.WhereClause.SearchCondition); }
                if (spec.TopRowFilter != null) { Out(" LIMIT "); Emit(spec.TopRowFilter.Expression); }
                Out(") AS __src WHERE __upd.ctid = __src.__ctid");
            }
            finally { _scope = outer; }
        }

        private string Qualifier(TableReferenceWithAlias r, string table)
            => r.Alias != null ? Ident(r.Alias.Value) : table.StartsWith("@") ? Ident(_ctx.TableVariable(table)) : Ident(table);

        private void Delete(DeleteStatement del)
        {
            var spec = del.DeleteSpecification;
            if (del.WithCtesAndXmlNamespaces != null) { Emit(del.WithCtesAndXmlNamespaces); Out(" "); }
            if (spec.OutputClause != null || spec.OutputIntoClause != null) throw SqlError.NotSupported("the OUTPUT clause");
            if (spec.WhereClause?.Cursor != null) throw SqlError.NotSupported("WHERE CURRENT OF");
            string target = TargetName(spec.Target);
            var inFrom = spec.FromClause == null ? null : FindTarget(spec.FromClause.TableReferences, target);
            string table = inFrom != null ? TargetName(inFrom) : target;
            string alias = (spec.Target as TableReferenceWithAlias)?.Alias?.Value;
            var outer = _scope;
            _scope = spec.FromClause != null ? BuildScope(spec.FromClause, outer) : ScopeOfTable(table, alias, outer);
            try
            {
                if (inFrom == null && spec.TopRowFilter == null)
                {
                    Out("DELETE FROM " + TableSql(table, _ctx));
                    if (spec.FromClause != null) { Out(" USING "); FromList(spec.FromClause.TableReferences); }
                    if (spec.WhereClause != null) { Out(" WHERE "); Emit(spec.WhereClause.SearchCondition); }
                    return;
                }
                // the target is one of the FROM tables, or TOP limits the rows: the rows to go are picked by ctid
                string q = inFrom != null ? Qualifier(inFrom, table) : Ident(alias ?? table);
                Out("DELETE FROM " + TableSql(table, _ctx) + " AS __del WHERE __del.ctid IN (SELECT " + q + ".ctid FROM ");
                if (spec.FromClause != null) FromList(spec.FromClause.TableReferences);
                else Out(TableSql(table, _ctx) + " AS " + q);
                if (spec.WhereClause != null) { Out(" WHERE "); Emit(spec.WhereClause.SearchCondition); }
                if (spec.TopRowFilter != null) { Out(" LIMIT "); Emit(spec.TopRowFilter.Expression); }
                Out(")");
            }
            finally { _scope = outer; }
        }
    }
}
