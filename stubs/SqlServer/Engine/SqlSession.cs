// Stand-in for SQL Server: one client session. Walks the ScriptDom statements of each batch, carries out what
// belongs to the session (variables, SET options, transactions) and hands queries, DML and DDL on to PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using IsolationLevel = System.Data.IsolationLevel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using SqlServerStandIn.Tds;
using SqlServerStandIn.Translate;

namespace SqlServerStandIn.Engine
{
    public sealed class Variable
    {
        public string Name;
        public SqlType Type;
        public object Value;
    }

    public sealed partial class SqlSession : IDisposable, ITranslateContext
    {
        private static long _nextTransaction = 1;
        private readonly Database _db;
        private NpgsqlConnection _conn;
        private NpgsqlTransaction _tx;
        private long _txId;
        private volatile NpgsqlCommand _current;
        private volatile bool _cancelled;
        private IsolationLevel _isolation = IsolationLevel.ReadCommitted;
        private Dictionary<string, Variable> _vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        public string DatabaseName { get; private set; }
        public int DateFirst { get; private set; } = 7;
        public bool NoCount;
        public long RowCount { get; private set; }
        public object ScopeIdentity { get; private set; }
        public Catalog Catalog => _db.Catalog;
        public bool InTransaction => _tx != null;

        public SqlSession(Database db, string database)
        {
            _db = db;
            DatabaseName = database;
        }

        private NpgsqlConnection Conn
        {
            get
            {
                if (_conn == null)
                {
                    _conn = _db.Open();
                    SetSessionSettings();
                }
                return _conn;
            }
        }

        // ---- entry points ------------------------------------------------------------------------------------

        /// <summary>A SQL batch message.</summary>
        public void ExecuteBatch(string sql, IList<RpcParam> unused, Response resp)
        {
            _cancelled = false;
            _vars.Clear();   // variables live for one batch
            var frame = new Frame(resp, 0xFD);
            Run(sql, frame);
            frame.Finish();
        }

        /// <summary>An RPC request: sp_executesql with typed parameters.</summary>
        public void ExecuteRpc(string proc, List<RpcParam> pars, Response resp)
        {
            _cancelled = false;
            var frame = new Frame(resp, 0xFF);
            string name = proc.ToLowerInvariant();
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            name = name.Trim('[', ']');
            if (name != "sp_executesql")
            {
                resp.Error(2812, 16, "Could not find stored procedure '" + proc + "'.");
                resp.Done(0xFE, DoneStatus.Error, 0, 0);
                return;
            }
            var saved = _vars;
            _vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string stmt = pars.Count > 0 ? pars[0].Value as string : null;
                string decl = pars.Count > 1 ? pars[1].Value as string : null;
                var declared = ParseParamDeclarations(decl);
                for (int i = 2; i < pars.Count; i++)
                {
                    var p = pars[i];
                    string pname = string.IsNullOrEmpty(p.Name) ? (i - 2 < declared.Count ? declared[i - 2].Name : "@p" + i) : p.Name;
                    var type = declared.FirstOrDefault(d => string.Equals(d.Name, pname, StringComparison.OrdinalIgnoreCase))?.Type ?? p.Type;
                    _vars[pname] = new Variable { Name = pname, Type = type, Value = Values.ConvertTo(p.Value, type) };
                }
                bool ok = stmt == null || Run(stmt, frame);
                resp.ReturnStatus(ok ? 0 : -6);
                for (int i = 2; i < pars.Count; i++)
                {
                    var p = pars[i];
                    if (!p.IsOutput) continue;
                    var v = _vars.TryGetValue(p.Name ?? "", out var vv) ? vv.Value : null;
                    resp.ReturnValue(i, p.Name, p.Type, Values.ConvertTo(v, p.Type));
                }
                resp.Done(0xFE, ok ? DoneStatus.Final : DoneStatus.Error, 0, 0);
            }
            finally { _vars = saved; }
        }

        /// <summary>Runs a script file at start-up; returns the errors instead of sending them.</summary>
        public List<string> ExecuteScript(string text, Response resp)
        {
            var errors = new List<string>();
            var script = Parse(text, out var parseErrors);
            foreach (var pe in parseErrors) errors.Add("line " + pe.Line + ": " + pe.Message);
            if (script == null) return errors;
            foreach (var batch in script.Batches)
            {
                foreach (var st in batch.Statements)
                {
                    var frame = new Frame(resp, 0xFD);
                    try { Execute(st, frame); }
                    catch (SqlError e) { errors.Add("line " + st.StartLine + ": " + e.Message); }
                    catch (PostgresException e) { errors.Add("line " + st.StartLine + ": " + SqlError.FromPostgres(e).Message); }
                }
            }
            return errors;
        }

        public void Cancel()
        {
            _cancelled = true;
            try { _current?.Cancel(); } catch { }
        }

        public void Reset(bool keepTransaction)
        {
            if (!keepTransaction && _tx != null)
            {
                try { _tx.Rollback(); } catch { }
                _tx.Dispose(); _tx = null; _txId = 0;
            }
            _vars.Clear();
            NoCount = false; DateFirst = 7; _isolation = IsolationLevel.ReadCommitted;
            if (_tx == null && _conn != null)
            {
                // drops temporary tables and other session state, as a new SQL Server session would have none
                try { using var c = new NpgsqlCommand("DISCARD ALL", _conn); c.ExecuteNonQuery(); SetSessionSettings(); } catch { }
            }
        }

        private void SetSessionSettings()
        {
            using var c = new NpgsqlCommand("SELECT set_config('tsql.database', @db, false)", _conn);
            c.Parameters.AddWithValue("db", DatabaseName ?? "");
            c.ExecuteNonQuery();
        }

        public void Dispose()
        {
            try { _tx?.Rollback(); } catch { }
            _tx = null;
            _conn?.Dispose();
            _conn = null;
        }

        // ---- transactions ------------------------------------------------------------------------------------

        public void BeginTransaction(IsolationLevel level, Response resp)
        {
            if (_tx != null)
            {
                resp.Error(3902, 16, "A transaction is already open in this session (nested transactions are not supported by the stand-in).");
                return;
            }
            _tx = Conn.BeginTransaction(level == IsolationLevel.Snapshot ? IsolationLevel.RepeatableRead : level);
            _txId = System.Threading.Interlocked.Increment(ref _nextTransaction);
            resp.EnvChangeBytes(8, BitConverter.GetBytes(_txId), null);
        }

        public void Commit(Response resp)
        {
            if (_tx == null) { resp.Error(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION."); return; }
            try { _tx.Commit(); }
            catch (PostgresException e) { var se = SqlError.FromPostgres(e); resp.Error(se.Number, se.Class, se.Message); }
            finally { EndTransaction(9, resp); }
        }

        public void Rollback(Response resp)
        {
            if (_tx == null) { resp.Error(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION."); return; }
            try { _tx.Rollback(); } catch (Exception) { }
            finally { EndTransaction(10, resp); }
        }

        public void SaveTransaction(string name, Response resp)
        {
            if (_tx == null) { resp.Error(628, 16, "Cannot issue SAVE TRANSACTION when there is no active transaction."); return; }
            _tx.Save(SavepointName(name));
        }

        private static string SavepointName(string name) => "\"sp_" + (name ?? "").Replace("\"", "") + "\"";

        private void EndTransaction(int envType, Response resp)
        {
            _tx.Dispose();
            _tx = null;
            resp.EnvChangeBytes(envType, null, BitConverter.GetBytes(_txId));
            _txId = 0;
        }

        // ---- batches -----------------------------------------------------------------------------------------

        /// <summary>Where the tokens of the statements of one request go.</summary>
        private sealed class Frame
        {
            public readonly Response Resp;
            public readonly int DoneToken;
            private long _lastDone = -1;

            public Frame(Response resp, int doneToken) { Resp = resp; DoneToken = doneToken; }

            public void Done(int status, int curCmd, long count)
            {
                _lastDone = Resp.W.Length + 1;
                Resp.Done(DoneToken, status | DoneStatus.More, curCmd, count);
            }

            public void Finish()
            {
                if (DoneToken != 0xFD) return;
                if (_lastDone < 0) { Resp.Done(0xFD, DoneStatus.Final, 0, 0); return; }
                Resp.W.PatchUShort(_lastDone, Resp.W.ReadUShortAt(_lastDone) & ~DoneStatus.More);
            }
        }

        private static TSqlScript Parse(string sql, out IList<ParseError> errors)
        {
            var parser = new TSql160Parser(true, SqlEngineType.All);
            return parser.Parse(new StringReader(sql), out errors) as TSqlScript;
        }

        /// <summary>Runs every statement of a batch text; returns false when one failed.</summary>
        private bool Run(string sql, Frame frame)
        {
            var script = Parse(sql, out var errors);
            if (errors.Count > 0)
            {
                var e = errors[0];
                Log.Write("parse error: " + e.Message + " in: " + Shorten(sql));
                frame.Resp.Error(102, 15, "Incorrect syntax near '" + Near(sql, e) + "'. (" + e.Message + ")", e.Line);
                frame.Done(DoneStatus.Error, 0, 0);
                return false;
            }
            foreach (var batch in script.Batches)
            {
                foreach (var st in batch.Statements)
                {
                    if (_cancelled) return false;
                    try
                    {
                        Execute(st, frame);
                    }
                    catch (Exception ex) when (!(ex is LoopControl))
                    {
                        var se = ex as SqlError ?? (ex is PostgresException pe ? SqlError.FromPostgres(pe) : new SqlError(50000, ex.GetType().Name + ": " + ex.Message));
                        if (!(ex is SqlError || ex is PostgresException)) Log.Write("unexpected: " + ex);
                        Log.Write("error " + se.Number + ": " + se.Message + " in: " + Shorten(Translator.Text(st)));
                        frame.Resp.Error(se.Number, se.Class, se.Message, st.StartLine, se.State);
                        frame.Done(DoneStatus.Error, 0, 0);
                        return false;
                    }
                }
            }
            return true;
        }

        private static string Near(string sql, ParseError e)
        {
            int off = Math.Max(0, Math.Min(e.Offset, sql.Length));
            var rest = sql.Substring(off);
            var end = rest.IndexOfAny(new[] { ' ', '\n', '\r', '\t' });
            return end > 0 ? rest.Substring(0, end) : rest.Length > 30 ? rest.Substring(0, 30) : rest;
        }

        private static string Shorten(string s) => s.Length > 600 ? s.Substring(0, 600) + "..." : s;

        // ---- statements --------------------------------------------------------------------------------------

        private void Execute(TSqlStatement st, Frame frame)
        {
            switch (st)
            {
                case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable):
                    AssignFromSelect(sel, qs, frame);
                    break;
                case SelectStatement _:
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                    RunQuery(st, frame);
                    break;
                case PredicateSetStatement ps:
                    if ((ps.Options & SetOptions.NoCount) != 0) NoCount = ps.IsOn;
                    break;
                case SetCommandStatement sc:
                    foreach (var c in sc.Commands)
                        if (c is GeneralSetCommand g && g.CommandType == GeneralSetCommandType.DateFirst)
                            DateFirst = Convert.ToInt32(Values.Evaluate(this, g.Parameter), CultureInfo.InvariantCulture);
                    break;
                case SetTransactionIsolationLevelStatement iso:
                    _isolation = iso.Level switch
                    {
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.ReadUncommitted => IsolationLevel.ReadUncommitted,
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.RepeatableRead => IsolationLevel.RepeatableRead,
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.Serializable => IsolationLevel.Serializable,
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.Snapshot => IsolationLevel.Snapshot,
                        _ => IsolationLevel.ReadCommitted
                    };
                    break;
                case SetIdentityInsertStatement _:
                case SetStatisticsStatement _:
                case SetOnOffStatement _:
                    break;
                case DeclareVariableStatement dv:
                    foreach (var d in dv.Declarations)
                    {
                        var type = SqlType.Parse(Translator.Text(d.DataType));
                        _vars[d.VariableName.Value] = new Variable
                        {
                            Name = d.VariableName.Value, Type = type,
                            Value = d.Value == null ? null : Values.ConvertTo(EvaluateScalar(d.Value), type)
                        };
                    }
                    break;
                case SetVariableStatement sv:
                    {
                        var v = Var(sv.Variable.Name);
                        object value = EvaluateScalar(sv.Expression);
                        if (sv.AssignmentKind != AssignmentKind.Equals) value = Values.Compound(sv.AssignmentKind, v.Value, value);
                        v.Value = Values.ConvertTo(value, v.Type);
                        break;
                    }
                case BeginTransactionStatement _:
                    BeginTransaction(_isolation, frame.Resp);
                    break;
                case CommitTransactionStatement _:
                    Commit(frame.Resp);
                    break;
                case RollbackTransactionStatement rb:
                    if (rb.Name != null && _tx != null)
                    {
                        string sp = SavepointName(rb.Name.Value);
                        try { _tx.Rollback(sp.Trim('"')); } catch (Exception) { Rollback(frame.Resp); }
                    }
                    else Rollback(frame.Resp);
                    break;
                case SaveTransactionStatement sv:
                    SaveTransaction(sv.Name?.Value, frame.Resp);
                    break;
                case UseStatement use:
                    frame.Resp.EnvChange(1, use.DatabaseName.Value, DatabaseName);
                    DatabaseName = use.DatabaseName.Value;
                    break;
                case PrintStatement pr:
                    frame.Resp.Info(0, Convert.ToString(EvaluateScalar(pr.Expression), CultureInfo.InvariantCulture) ?? "");
                    break;
                case CreateTableStatement _:
                case CreateTypeTableStatement _:
                case CreateIndexStatement _:
                case DropTableStatement _:
                case TruncateTableStatement _:
                case AlterTableAddTableElementStatement _:
                case AlterTableAlterColumnStatement _:
                case AlterTableDropTableElementStatement _:
                case CreateTypeUddtStatement _:
                    RunDdl(st, frame);
                    break;
                case BeginEndBlockStatement block:
                    foreach (var inner in block.StatementList.Statements) { if (_cancelled) break; Execute(inner, frame); }
                    break;
                case IfStatement ifs:
                    if (Test(ifs.Predicate)) Execute(ifs.ThenStatement, frame);
                    else if (ifs.ElseStatement != null) Execute(ifs.ElseStatement, frame);
                    break;
                case WhileStatement ws:
                    for (int guard = 0; !_cancelled && Test(ws.Predicate); guard++)
                    {
                        if (guard > 10_000_000) throw new SqlError(50000, "WHILE loop ran away in the stand-in");
                        try { Execute(ws.Statement, frame); }
                        catch (LoopControl lc) when (lc.Break) { break; }
                        catch (LoopControl) { }
                    }
                    break;
                case BreakStatement _: throw new LoopControl(true);
                case ContinueStatement _: throw new LoopControl(false);
                case ExecuteStatement ex:
                    throw new SqlError(2812, "Could not find stored procedure '" + (ex.ExecuteSpecification?.ExecutableEntity as ExecutableProcedureReference)?.ProcedureReference?.ProcedureReference?.Name?.BaseIdentifier?.Value + "'.");
                default:
                    throw SqlError.NotSupported("the statement " + st.GetType().Name);
            }
        }

        private sealed class LoopControl : Exception { public readonly bool Break; public LoopControl(bool b) { Break = b; } }

        /// <summary>Evaluates a search condition (IF/WHILE) through PostgreSQL.</summary>
        private bool Test(BooleanExpression predicate)
        {
            using var cmd = NewCommand("SELECT CASE WHEN " + Translator.TranslateFragment(predicate, this) + " THEN 1 ELSE 0 END");
            return System.Convert.ToInt32(cmd.ExecuteScalar()) == 1;
        }

        private Variable Var(string name)
        {
            if (_vars.TryGetValue(name, out var v)) return v;
            throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
        }

        /// <summary>Evaluates a scalar expression through PostgreSQL (SELECT expr).</summary>
        private object EvaluateScalar(ScalarExpression e)
        {
            if (e is Literal || e is VariableReference) return Values.Evaluate(this, e);
            var pg = Translator.TranslateExpression(e, this);
            using var cmd = NewCommand("SELECT " + pg);
            return Values.FromPg(cmd.ExecuteScalar());
        }

        private void AssignFromSelect(SelectStatement sel, QuerySpecification qs, Frame frame)
        {
            var targets = new List<SelectSetVariable>();
            foreach (var e in qs.SelectElements)
            {
                if (e is SelectSetVariable ssv) targets.Add(ssv);
                else throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
            }
            var pg = Translator.TranslateAssignmentSelect(sel, qs, this);
            int rows = 0;
            using (var cmd = NewCommand(pg.Sql))
            {
                _current = cmd;
                try
                {
                    using var r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        rows++;
                        for (int i = 0; i < targets.Count; i++)
                        {
                            var v = Var(targets[i].Variable.Name);
                            object value = Values.FromPg(r.GetValue(i));
                            if (targets[i].AssignmentKind != AssignmentKind.Equals) value = Values.Compound(targets[i].AssignmentKind, v.Value, value);
                            v.Value = Values.ConvertTo(value, v.Type);
                        }
                    }
                }
                finally { _current = null; }
            }
            RowCount = rows;
            if (!NoCount) frame.Done(DoneStatus.Count, CurCmd.Select, rows);
        }

        private NpgsqlCommand NewCommand(string sql)
        {
            Log.Debug("pg: " + sql);
            return new NpgsqlCommand(sql, Conn, _tx) { CommandTimeout = 0 };
        }

        /// <summary>Runs one statement inside a savepoint when a transaction is open, so that a failing
        /// statement leaves the transaction usable, as it does on SQL Server.</summary>
        private T Guarded<T>(Func<T> body)
        {
            if (_tx == null) return body();
            using (var sp = NewCommand("SAVEPOINT standin_stmt")) sp.ExecuteNonQuery();
            try
            {
                var result = body();
                using (var rel = NewCommand("RELEASE SAVEPOINT standin_stmt")) rel.ExecuteNonQuery();
                return result;
            }
            catch (PostgresException)
            {
                using (var rb = NewCommand("ROLLBACK TO SAVEPOINT standin_stmt")) rb.ExecuteNonQuery();
                throw;
            }
        }

        private void RunQuery(TSqlStatement st, Frame frame)
        {
            var pg = Translator.Translate(st, this);
            Guarded(() =>
            {
                using var cmd = NewCommand(pg.Sql);
                _current = cmd;
                try
                {
                    using var r = cmd.ExecuteReader();
                    if (pg.ReturnsIdentity)
                    {
                        long n = 0; object last = null;
                        while (r.Read()) { n++; last = r.GetValue(0); }
                        if (last != null) ScopeIdentity = last;
                        RowCount = n;
                        if (!NoCount) frame.Done(DoneStatus.Count, pg.CurCmd, n);
                        return 0;
                    }
                    if (r.FieldCount > 0)
                    {
                        long n = Results.Send(r, pg, this, frame.Resp);
                        RowCount = n;
                        frame.Done(DoneStatus.Count, CurCmd.Select, n);
                        return 0;
                    }
                    r.Close();
                    long affected = Math.Max(0, r.RecordsAffected);
                    RowCount = affected;
                    if (!NoCount) frame.Done(DoneStatus.Count, pg.CurCmd, affected);
                    else frame.Done(0, pg.CurCmd, 0);
                    return 0;
                }
                finally { _current = null; }
            });
        }

        private void RunDdl(TSqlStatement st, Frame frame)
        {
            foreach (var sql in Ddl.Translate(st, this))
            {
                Guarded(() => { using var cmd = NewCommand(sql); cmd.ExecuteNonQuery(); return 0; });
            }
            if (!(st is CreateTableStatement ct && ct.SchemaObjectName.BaseIdentifier.Value.StartsWith("#"))) _db.Catalog.Refresh(Conn);
            frame.Done(0, CurCmd.None, 0);
        }

        // ---- ITranslateContext -------------------------------------------------------------------------------

        public bool TryGetVariable(string name, out SqlType type, out object value)
        {
            if (_vars.TryGetValue(name, out var v)) { type = v.Type; value = v.Value; return true; }
            type = null; value = null;
            return false;
        }

        public static List<Variable> ParseParamDeclarations(string decl)
        {
            var list = new List<Variable>();
            if (string.IsNullOrWhiteSpace(decl)) return list;
            int depth = 0, start = 0;
            var parts = new List<string>();
            for (int i = 0; i < decl.Length; i++)
            {
                if (decl[i] == '(') depth++;
                else if (decl[i] == ')') depth--;
                else if (decl[i] == ',' && depth == 0) { parts.Add(decl.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(decl.Substring(start));
            foreach (var raw in parts)
            {
                var p = raw.Trim();
                if (p.Length == 0) continue;
                int sp = p.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
                if (sp < 0) continue;
                string name = p.Substring(0, sp).Trim();
                string type = p.Substring(sp + 1).Trim();
                foreach (var suffix in new[] { " output", " out", " readonly" })
                    if (type.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) type = type.Substring(0, type.Length - suffix.Length).Trim();
                if (type.StartsWith("as ", StringComparison.OrdinalIgnoreCase)) type = type.Substring(3).Trim();
                int eq = type.IndexOf('=');
                if (eq >= 0) type = type.Substring(0, eq).Trim();
                list.Add(new Variable { Name = name, Type = SqlType.Parse(type) });
            }
            return list;
        }
    }
}
