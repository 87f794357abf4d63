// Stand-in for SQL Server: CREATE FUNCTION in T-SQL turned into a PostgreSQL function of the same name, so that
// queries call it inside PostgreSQL. Scalar and multi-statement table-valued functions become PL/pgSQL (T-SQL
// variables become PL/pgSQL variables named "@x", the returned table variable a temp table); inline table-valued
// functions become SQL functions over the translated SELECT.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    public sealed class Routines : ITranslateContext
    {
        private sealed class Var { public SqlType Type; public string Table; public TableInfo Info; }

        private readonly ITranslateContext _outer;
        private readonly string _name;
        private readonly Dictionary<string, Var> _vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        private readonly StringBuilder _decl = new StringBuilder();
        private readonly StringBuilder _body = new StringBuilder();
        private readonly StringBuilder _tables = new StringBuilder();     // table variables, made once at the start
        private SqlType _returnType;
        private string _returnTable;
        private bool _volatile;
        private int _tableCount;

        private Routines(ITranslateContext outer, string name) { _outer = outer; _name = name; }

        private static string Ident(string s) => Translator.Ident(s);

        /// <summary>The PostgreSQL statements that create the function, and what the catalog keeps of it.
        /// describe gives the column names and types of a PostgreSQL query (for inline table-valued functions).</summary>
        public static List<string> CreateFunction(FunctionStatementBody fn, ITranslateContext ctx, Func<string, List<(string name, string type)>> describe, out FunctionInfo info)
        {
            info = new FunctionInfo { Name = fn.Name.BaseIdentifier.Value };
            var c = new Routines(ctx, info.Name);
            foreach (var p in fn.Parameters)
            {
                var t = SqlType.Parse(Translator.Text(p.DataType));
                info.Parameters.Add(new ParamInfo { Name = p.VariableName.Value, Type = t, Default = p.Value });
                c._vars[p.VariableName.Value] = new Var { Type = t };
            }
            string head = "CREATE FUNCTION " + Ident(info.Name) + "(" +
                          string.Join(", ", info.Parameters.Select(p => Ident(p.Name) + " " + VarPgType(p.Type))) + ")";
            var list = new List<string> { "DROP FUNCTION IF EXISTS " + Ident(info.Name) };
            switch (fn.ReturnType)
            {
                case ScalarFunctionReturnType s:
                    info.Type = "FN";
                    info.ReturnType = c._returnType = SqlType.Parse(Translator.Text(s.DataType));
                    c.Statements(fn.StatementList.Statements);
                    // A scalar function whose statements can end without RETURN gets a final
                    // RETURN NULL here, so such a call returns NULL, whereas SQL Server refuses to
                    // create it because the last statement of a function must be a return
                    // statement (error 455).
                    list.Add(head + " RETURNS " + PgTypes.ToPg(info.ReturnType) + c.PlPgSql("RETURN NULL;"));
                    break;
                case TableValuedFunctionReturnType tv:
                    {
                        info.Type = "TF";
                        var body = tv.DeclareTableVariableBody;
                        var table = Ddl.Info(body.VariableName.Value, body.Definition);
                        info.Columns.AddRange(table.Columns);
                        c._returnTable = "tvf_" + info.Name.ToLowerInvariant();
                        c._vars[body.VariableName.Value] = new Var { Table = c._returnTable, Info = table };
                        c._volatile = true;
                        c._tables.Append("DROP TABLE IF EXISTS pg_temp." + Ident(c._returnTable) + ";\n" + Ddl.CreateTemp(c._returnTable, body.Definition, c) + ";\n");
                        c.Statements(fn.StatementList.Statements);
                        string cols = string.Join(", ", body.Definition.ColumnDefinitions.Select(d => Ident(d.ColumnIdentifier.Value) + " " + Ddl.PgType(d.DataType)));
                        list.Add(head + " RETURNS TABLE(" + cols + ")" + c.PlPgSql(c.ReturnTable()));
                        break;
                    }
                case SelectFunctionReturnType sf:
                    {
                        info.Type = "IF";
                        var pg = Translator.Translate(sf.SelectStatement, c);
                        string args = info.Parameters.Count == 0 ? "1 AS __none"
                            : string.Join(", ", info.Parameters.Select(p => "CAST(NULL AS " + VarPgType(p.Type) + ") AS " + Ident(p.Name)));
                        var cols = describe("SELECT __q.* FROM (SELECT " + args + ") AS __params CROSS JOIN LATERAL (" + pg.Sql + ") AS __q");
                        foreach (var (name, type) in cols)
                            info.Columns.Add(new ColumnInfo { Name = pg.Aliases.TryGetValue(name, out var declared) ? declared : name, Type = PgTypes.FromPgTypeName(type) });
                        list.Add(head + " RETURNS TABLE(" + string.Join(", ", cols.Select(x => Ident(x.name) + " " + x.type)) + ") LANGUAGE sql STABLE AS $tsql$ " + pg.Sql + " $tsql$");
                        break;
                    }
                default:
                    throw SqlError.NotSupported("this kind of function");
            }
            return list;
        }

        /// <summary>Strings are held as text (SQL Server truncates on assignment; see Translator.AssignPg).</summary>
        private static string VarPgType(SqlType t) => t.IsString ? "text" : PgTypes.ToPg(t);

        private string PlPgSql(string tail)
            => " LANGUAGE plpgsql " + (_volatile ? "VOLATILE" : "STABLE") + " AS $tsql$\n#variable_conflict use_column\nDECLARE\n__r record;\n" +
               _decl + "BEGIN\n" + _tables + _body + tail + "\nEND $tsql$";

        private string ReturnTable() => "RETURN QUERY SELECT * FROM pg_temp." + Ident(_returnTable) + ";\nRETURN;";

        // ---- statements ------------------------------------------------------------------------------------

        private void Statements(IList<TSqlStatement> list)
        {
            foreach (var st in list) Statement(st);
        }

        private string Expr(ScalarExpression e) => Translator.TranslateExpression(e, this);

        private Var Variable(string name)
        {
            if (_vars.TryGetValue(name, out var v)) return v;
            throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
        }

        private void Assign(string name, AssignmentKind kind, string pgExpr)
        {
            var v = Variable(name);
            if (kind != AssignmentKind.Equals)
            {
                string op = kind switch
                {
                    AssignmentKind.AddEquals => v.Type.IsString ? "||" : "+", AssignmentKind.SubtractEquals => "-", AssignmentKind.MultiplyEquals => "*",
                    AssignmentKind.DivideEquals => "/", AssignmentKind.ModEquals => "%", _ => throw SqlError.NotSupported("this compound assignment")
                };
                pgExpr = "(" + Ident(name) + " " + op + " (" + pgExpr + "))";
            }
            _body.Append(Ident(name) + " := " + Translator.AssignPg(pgExpr, v.Type) + ";\n");
        }

        private void TableVariable(string name, TableDefinition def)
        {
            if (_vars.TryGetValue(name, out var old) && old.Table != null) return;
            string pg = "tvf_" + _name.ToLowerInvariant() + "_" + (++_tableCount);
            _vars[name] = new Var { Table = pg, Info = Ddl.Info(name, def) };
            _volatile = true;
            _tables.Append("DROP TABLE IF EXISTS pg_temp." + Ident(pg) + ";\n" + Ddl.CreateTemp(pg, def, this) + ";\n");
        }

        private void Statement(TSqlStatement st)
        {
            switch (st)
            {
                case BeginEndBlockStatement b:
                    Statements(b.StatementList.Statements);
                    break;
                case DeclareVariableStatement dv:
                    foreach (var d in dv.Declarations)
                    {
                        string name = d.VariableName.Value;
                        if (d.DataType is UserDataTypeReference u && _outer.Catalog.TableType(u.Name.BaseIdentifier.Value) is TableTypeInfo tt)
                        {
                            TableVariable(name, tt.Definition);
                            continue;
                        }
                        var type = SqlType.Parse(Translator.Text(d.DataType));
                        if (!_vars.ContainsKey(name)) _decl.Append(Ident(name) + " " + VarPgType(type) + ";\n");
                        _vars[name] = new Var { Type = type };
                        if (d.Value != null) Assign(name, AssignmentKind.Equals, Expr(d.Value));
                    }
                    break;
                case DeclareTableVariableStatement dt:
                    TableVariable(dt.Body.VariableName.Value, dt.Body.Definition);
                    break;
                case SetVariableStatement sv:
                    Assign(sv.Variable.Name, sv.AssignmentKind, Expr(sv.Expression));
                    break;
                case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.All(e => e is SelectSetVariable):
                    {
                        // SELECT @a = x FROM ...: every row assigns, the last one stays; no row leaves the variables as they were
                        var pg = Translator.TranslateAssignmentSelect(sel, qs, this);
                        var targets = qs.SelectElements.Cast<SelectSetVariable>().ToList();
                        _body.Append("FOR __r IN SELECT * FROM (" + pg.Sql + ") AS __q(" + string.Join(", ", targets.Select((t, i) => "c" + i)) + ") LOOP\n");
                        for (int i = 0; i < targets.Count; i++) Assign(targets[i].Variable.Name, targets[i].AssignmentKind, "__r.c" + i);
                        _body.Append("END LOOP;\n");
                        break;
                    }
                case IfStatement ifs:
                    _body.Append("IF " + Translator.TranslateFragment(ifs.Predicate, this) + " THEN\n");
                    Statement(ifs.ThenStatement);
                    if (ifs.ElseStatement != null) { _body.Append("ELSE\n"); Statement(ifs.ElseStatement); }
                    _body.Append("END IF;\n");
                    break;
                case WhileStatement ws:
                    _body.Append("WHILE " + Translator.TranslateFragment(ws.Predicate, this) + " LOOP\n");
                    Statement(ws.Statement);
                    _body.Append("END LOOP;\n");
                    break;
                case BreakStatement _: _body.Append("EXIT;\n"); break;
                case ContinueStatement _: _body.Append("CONTINUE;\n"); break;
                case ReturnStatement r:
                    if (_returnTable != null) _body.Append(ReturnTable() + "\n");
                    else _body.Append("RETURN " + (r.Expression == null ? "NULL" : Translator.AssignPg(Expr(r.Expression), _returnType)) + ";\n");
                    break;
                // INSERT, UPDATE and DELETE are translated whatever table they target, whereas SQL
                // Server allows them inside a function only on the function's own table variables
                // and rejects any other target with error 443.
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                    {
                        var pg = Translator.Translate(st, this);
                        string sql = pg.Sql;
                        if (pg.ReturnsIdentity) sql = sql.Substring(0, sql.LastIndexOf(" RETURNING ", StringComparison.Ordinal));
                        _body.Append(sql + ";\n");
                        break;
                    }
                // SET options inside a function are skipped without effect here, whereas SQL
                // Server rejects a SET statement in a function body as a side-effecting operator
                // (error 443).
                case PredicateSetStatement _:
                case SetOnOffStatement _:
                    break;
                default:
                    throw SqlError.NotSupported(st.GetType().Name + " inside a function");
            }
        }

        // ---- ITranslateContext: variables are PL/pgSQL variables ---------------------------------------------

        public bool TryGetVariable(string name, out SqlType type, out object value)
        {
            value = null;
            if (_vars.TryGetValue(name, out var v)) { type = v.Type; return true; }
            type = null;
            return false;
        }

        public string VariableSql(string name)
        {
            var v = Variable(name);
            if (v.Table != null) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            return Ident(name);
        }

        public string TableVariable(string name)
        {
            if (_vars.TryGetValue(name, out var v) && v.Table != null) return v.Table;
            throw new SqlError(1087, "Must declare the table variable \"" + name + "\".", 15);
        }

        public TableInfo FindTable(string name)
            => name.StartsWith("@") ? (_vars.TryGetValue(name, out var v) ? v.Info : null) : _outer.FindTable(name);

        public SqlError CaughtError => null;
        public int DateFirst => _outer.DateFirst;
        public long RowCount => 0;
        public object ScopeIdentity => null;
        public string DatabaseName => _outer.DatabaseName;
        public bool InTransaction => false;
        public int TranCount => 0;
        public int ErrorNumber => 0;
        public int FetchStatus => -1;
        public Catalog Catalog => _outer.Catalog;
    }
}
