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
    /// <summary>
    /// Runs a batch or sp_executesql call with a fresh variable scope: ScriptDom statements go
    /// through ExecuteStatement and Execute, which keep variables, SET options and the transaction
    /// count in the session. Queries, DML and DDL are translated and run on one Npgsql connection,
    /// each inside a savepoint while a transaction is open. Failures become SQL Server errors; a
    /// few end only their statement, the others end the batch, and inside TRY they go to the CATCH
    /// block.
    /// </summary>
    public sealed class Variable
    {
        public string Name;
        public SqlType Type;
        public object Value;
        public string Table;        // table variables: the PostgreSQL temp table that holds the rows
        public TableInfo TableInfo;
        public bool OwnsTable;      // the table goes when the variable's batch or procedure ends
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
        private Dictionary<string, Variable> _vars = NewScope();
        private int _tranCount;
        private int _error;
        private bool _xactAbort;
        private TSqlStatement _stmt;
        private readonly List<Action> _undo = new List<Action>();   // catalog changes a rollback takes back

        private static Dictionary<string, Variable> NewScope() => new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        public string DatabaseName { get; private set; }
        public int DateFirst { get; private set; } = 7;
        public bool NoCount;
        public long RowCount { get; private set; }
        public object ScopeIdentity { get; private set; }
        public Catalog Catalog => _db.Catalog;
        public bool InTransaction => _tx != null;
        public int TranCount => _tx == null ? 0 : Math.Max(_tranCount, 1);
        public int ErrorNumber => _error;

        public SqlSession(Database db, string database)
        {
            _db = db;
            DatabaseName = database;
        }

        private NpgsqlConnection Conn
        {
            get
            {
                if (_conn != null && _conn.State != System.Data.ConnectionState.Open)
                {
                    // PostgreSQL ended the connection (a statement broke it): a new one, without the lost transaction
                    Log.Write("PostgreSQL connection lost; opening a new one");
                    _conn.Dispose();
                    _conn = null;
                    _tx = null; _tranCount = 0; _txId = 0;
                    _temps.Clear();
                }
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
            _vars = NewScope();   // variables live for one batch
            var frame = new Frame(resp, 0xFD);
            try { Run(sql, frame); }
            finally { EndScope(_vars, null); }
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
                ExecuteProcedureRpc(name, pars, frame);
                return;
            }
            var saved = _vars;
            _vars = NewScope();
            try
            {
                string stmt = pars.Count > 0 ? pars[0].Value as string : null;
                string decl = pars.Count > 1 ? pars[1].Value as string : null;
                var declared = ParseParamDeclarations(decl);
                bool ok = RunTop(() =>
                {
                    for (int i = 2; i < pars.Count; i++)
                    {
                        var p = pars[i];
                        string pname = string.IsNullOrEmpty(p.Name) ? (i - 2 < declared.Count ? declared[i - 2].Name : "@p" + i) : p.Name;
                        if (p.Value is TableValue tv) { _vars[pname] = NewTableParameter(pname, tv); continue; }
                        var type = declared.FirstOrDefault(d => string.Equals(d.Name, pname, StringComparison.OrdinalIgnoreCase))?.Type ?? p.Type;
                        _vars[pname] = new Variable { Name = pname, Type = type, Value = Values.ConvertTo(p.Value, type) };
                    }
                }, frame) && (stmt == null || Run(stmt, frame));
                resp.ReturnStatus(ok ? 0 : -6);
                for (int i = 2; i < pars.Count; i++)
                {
                    var p = pars[i];
                    if (!p.IsOutput) continue;
                    var v = _vars.TryGetValue(p.Name ?? "", out var vv) ? vv.Value : null;
                    resp.ReturnValue(i, p.Name, p.Type, Values.ConvertTo(v, p.Type));
                }
                resp.Done(0xFE, ok ? DoneStatus.Final : DoneStatus.Error, CurCmd.None, 0);
            }
            finally { EndScope(_vars, null); _vars = saved; }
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
                _vars = NewScope();
                foreach (var st in batch.Statements)
                {
                    var frame = new Frame(resp, 0xFD);
                    try { Execute(st, frame); }
                    catch (ControlFlow) { }
                    catch (Exception e) { errors.Add("line " + st.StartLine + ": " + ToSqlError(e).Message); }
                }
                EndScope(_vars, null);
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
                _tx.Dispose(); _tx = null; _txId = 0; _tranCount = 0;
                for (int i = _undo.Count - 1; i >= 0; i--) _undo[i]();
                _undo.Clear();
            }
            _vars = NewScope();
            NoCount = false; DateFirst = 7; _isolation = IsolationLevel.ReadCommitted; _xactAbort = false; _error = 0;
            if (_tx == null && _conn != null)
            {
                _temps.Clear();
                _cursors.Clear();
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
            DropGlobalTables();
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
            // A SNAPSHOT level is begun as PostgreSQL REPEATABLE READ, which in PostgreSQL is
            // itself snapshot isolation. Other levels go to PostgreSQL as they are, and there READ
            // UNCOMMITTED behaves as READ COMMITTED, unlike SQL Server, where it reads rows that
            // are not yet committed.
            _tx = Conn.BeginTransaction(level == IsolationLevel.Snapshot ? IsolationLevel.RepeatableRead : level);
            _tranCount = 1;
            _txId = System.Threading.Interlocked.Increment(ref _nextTransaction);
            resp.EnvChangeBytes(8, BitConverter.GetBytes(_txId), null);
        }

        public void Commit(Response resp)
        {
            if (_tx == null) { resp.Error(3902, 16, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION."); return; }
            _undo.Clear();
            try { _tx.Commit(); }
            catch (PostgresException e) { var se = SqlError.FromPostgres(e); resp.Error(se.Number, se.Class, se.Message); }
            finally { EndTransaction(9, resp); }
        }

        public void Rollback(Response resp)
        {
            if (_tx == null) { resp.Error(3903, 16, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION."); return; }
            try { _tx.Rollback(); } catch (Exception) { }
            finally { EndTransaction(10, resp); }
            for (int i = _undo.Count - 1; i >= 0; i--) _undo[i]();
            _undo.Clear();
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
            _tranCount = 0;
            resp.EnvChangeBytes(envType, null, BitConverter.GetBytes(_txId));
            _txId = 0;
        }

        // ---- batches -----------------------------------------------------------------------------------------

        /// <summary>Where the tokens of the statements of one request go. A capturing frame (INSERT ... EXEC)
        /// keeps the result sets instead of sending them.</summary>
        private sealed class Frame
        {
            public readonly Response Resp;
            public readonly int DoneToken;
            public readonly List<ResultSet> Capture;
            private long _lastDone = -1;

            public Frame(Response resp, int doneToken, List<ResultSet> capture = null) { Resp = resp; DoneToken = doneToken; Capture = capture; }

            public void Done(int status, int curCmd, long count)
            {
                if (Capture != null) return;
                _lastDone = Resp.W.Length + 1;
                Resp.Done(DoneToken, status | DoneStatus.More, curCmd, count);
            }

            /// <summary>Ends the response with a final DONE: the last statement's, unless tokens came after it
            /// (messages, transaction changes), which the final DONE must follow.</summary>
            public void Finish()
            {
                if (DoneToken != 0xFD) return;
                if (_lastDone < 0 || Resp.W.Length != _lastDone + 12) { Resp.Done(0xFD, DoneStatus.Final, CurCmd.None, 0); return; }
                Resp.W.PatchUShort(_lastDone, Resp.W.ReadUShortAt(_lastDone) & ~DoneStatus.More);
            }
        }

        /// <summary>RETURN, BREAK, CONTINUE and cancellation leave statements by exceptions of this kind.</summary>
        private class ControlFlow : Exception { }
        private sealed class LoopControl : ControlFlow { public readonly bool Break; public LoopControl(bool b) { Break = b; } }
        private sealed class ReturnControl : ControlFlow { public readonly int Value; public ReturnControl(int v) { Value = v; } }
        private sealed class Cancelled : ControlFlow { }

        private static TSqlScript Parse(string sql, out IList<ParseError> errors)
        {
            var parser = new TSql160Parser(true, SqlEngineType.All);
            return parser.Parse(new StringReader(sql), out errors) as TSqlScript;
        }

        private static SqlError SyntaxError(string sql, ParseError e)
        {
            Log.Write("parse error: " + e.Message + " in: " + Shorten(sql));
            return new SqlError(102, "Incorrect syntax near '" + Near(sql, e) + "'. (" + e.Message + ")", 15) { Line = e.Line };
        }

        /// <summary>Runs every statement of a batch text; returns false when one failed.</summary>
        private bool Run(string sql, Frame frame)
        {
            var script = Parse(sql, out var errors);
            if (errors.Count > 0)
            {
                Report(SyntaxError(sql, errors[0]), frame);
                return false;
            }
            return RunTop(() => { foreach (var batch in script.Batches) ExecuteList(batch.Statements, frame); }, frame);
        }

        /// <summary>Runs a request's statements; an error that ends the batch is sent, and false returned.</summary>
        private bool RunTop(Action body, Frame frame)
        {
            try { body(); return true; }
            catch (ReturnControl) { return true; }
            catch (LoopControl) { return true; }
            catch (Cancelled) { return false; }
            catch (Exception ex)
            {
                var se = Annotate(ex, _stmt);
                if (_xactAbort && _tx != null) Rollback(frame.Resp);
                Report(se, frame);
                return false;
            }
        }

        private void Report(SqlError se, Frame frame)
        {
            frame.Resp.Error(se.Number, se.Class, se.Message, Math.Max(se.Line, 1), se.State, se.Procedure ?? "");
            frame.Done(DoneStatus.Error, CurCmd.None, 0);
        }

        private static string Near(string sql, ParseError e)
        {
            int off = Math.Max(0, Math.Min(e.Offset, sql.Length));
            var rest = sql.Substring(off);
            var end = rest.IndexOfAny(new[] { ' ', '\n', '\r', '\t' });
            return end > 0 ? rest.Substring(0, end) : rest.Length > 30 ? rest.Substring(0, 30) : rest;
        }

        private static string Shorten(string s) => s.Length > 600 ? s.Substring(0, 600) + "..." : s;

        /// <summary>The SQL Server error for an exception.</summary>
        private static SqlError ToSqlError(Exception ex) => ex switch
        {
            SqlError se => se,
            PostgresException pe => SqlError.FromPostgres(pe),
            FormatException _ => new SqlError(245, "Conversion failed: " + ex.Message),
            OverflowException _ => new SqlError(8115, "Arithmetic overflow error converting expression to data type."),
            _ => new SqlError(50000, ex.GetType().Name + ": " + ex.Message)
        };

        /// <summary>The error with the procedure and line it happened at, logged once.</summary>
        private SqlError Annotate(Exception ex, TSqlStatement st)
        {
            var se = ToSqlError(ex);
            if (se.Line != 0 || se.Procedure != null) return se;
            if (st != null && (se.Number == 207 || se.Number == 208)) se = Respelled(se, Translator.Text(st));
            if (!(ex is SqlError || ex is PostgresException || ex is FormatException || ex is OverflowException)) Log.Write("unexpected: " + ex);
            se.Procedure = _procName;
            se.Line = st == null ? 1 : Math.Max(1, st.StartLine - _procLine + 1);
            Log.Write("error " + se.Number + ": " + se.Message + (_procName != null ? " (procedure " + _procName + ")" : "") + " in: " + (st == null ? "" : Shorten(Translator.Text(st))));
            return se;
        }

        /// <summary>An unknown column or object named as the statement spells it (PostgreSQL gives it in lower case).</summary>
        private static SqlError Respelled(SqlError se, string text)
        {
            int a = se.Message.IndexOf('\''), b = a >= 0 ? se.Message.IndexOf('\'', a + 1) : -1;
            if (b <= a + 1) return se;
            string name = se.Message.Substring(a + 1, b - a - 1);
            var m = System.Text.RegularExpressions.Regex.Match(text, @"(?<![\w#@])" + System.Text.RegularExpressions.Regex.Escape(name) + @"(?!\w)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success || m.Value == name) return se;
            return new SqlError(se.Number, se.Message.Substring(0, a + 1) + m.Value + se.Message.Substring(b), se.Class, se.State);
        }

        /// <summary>Errors that end only their statement on SQL Server; the batch goes on, with @@ERROR set.</summary>
        private static bool EndsStatementOnly(int number) => number is 2627 or 2601 or 547 or 515 or 8152 or 2714 or 3902 or 3903;

        private void ExecuteList(IList<TSqlStatement> list, Frame frame)
        {
            foreach (var st in list)
            {
                if (_cancelled) throw new Cancelled();
                ExecuteStatement(st, frame);
            }
        }

        private void ExecuteStatement(TSqlStatement st, Frame frame)
        {
            _stmt = st;
            try
            {
                Execute(st, frame);
                if (!(st is IfStatement || st is WhileStatement || st is BeginEndBlockStatement || st is TryCatchStatement)) _error = 0;
            }
            catch (Exception ex) when (!(ex is ControlFlow))
            {
                var se = Annotate(ex, st);
                // Any error number outside the EndsStatementOnly list ends the whole batch here,
                // unlike SQL Server, where other errors, such as divide by zero (8134), also end
                // only their statement.
                if (_tryDepth > 0 || _xactAbort || !EndsStatementOnly(se.Number))
                {
                    if (ReferenceEquals(se, ex)) throw;
                    throw se;
                }
                Report(se, frame);
                _error = se.Number;
            }
        }

        // ---- statements --------------------------------------------------------------------------------------

        private void Execute(TSqlStatement st, Frame frame)
        {
            switch (st)
            {
                case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable):
                    AssignFromSelect(sel, qs, frame);
                    break;
                case SelectStatement sel when sel.Into != null:
                    {
                        RunQuery(st, frame, out var pg);
                        string into = sel.Into.BaseIdentifier.Value;
                        if (into.StartsWith("#") && !into.StartsWith("##")) { TempCreated(into, ReadTempInfo(into, pg.Aliases)); break; }
                        if (into.StartsWith("##")) _globals.Add(into);
                        // result columns keep the spelling of the select list, as for tables made by CREATE TABLE
                        foreach (var kv in pg.Aliases)
                            if (kv.Value != kv.Key)
                                try { Exec("COMMENT ON COLUMN " + Translator.TableSql(into, this) + "." + Translator.Ident(kv.Key) + " IS " + Values.Quote(kv.Value)); }
                                catch (PostgresException) { }   // an alias of a subquery, not a column of the new table
                        _db.Catalog.Refresh(Conn, new[] { into });
                        break;
                    }
                case InsertStatement ins when ins.InsertSpecification.InsertSource is ExecuteInsertSource eis:
                    InsertExec(ins.InsertSpecification, eis, frame);
                    break;
                case SelectStatement _:
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                    RunQuery(st, frame, out _);
                    break;
                case PredicateSetStatement ps:
                    // Only NOCOUNT and XACT_ABORT are kept. Every other ON/OFF option of this
                    // statement, such as ANSI_NULLS or QUOTED_IDENTIFIER, is accepted and has no
                    // effect here, unlike SQL Server, which applies them.
                    if ((ps.Options & SetOptions.NoCount) != 0) NoCount = ps.IsOn;
                    if ((ps.Options & SetOptions.XactAbort) != 0) _xactAbort = ps.IsOn;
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
                // These are accepted and do nothing here, unlike SQL Server, where SET
                // IDENTITY_INSERT ON allows explicit values in an identity column and SET
                // STATISTICS adds output to the response.
                case SetIdentityInsertStatement _:
                case SetStatisticsStatement _:
                case SetOnOffStatement _:
                    break;
                case DeclareVariableStatement dv:
                    // a DECLARE that runs again (in a loop) keeps the variable; only its initial value is assigned again
                    foreach (var d in dv.Declarations)
                    {
                        _vars.TryGetValue(d.VariableName.Value, out var old);
                        if (d.DataType is UserDataTypeReference u && _db.Catalog.TableType(u.Name.BaseIdentifier.Value) is TableTypeInfo tt)
                        {
                            if (old?.Table == null) _vars[d.VariableName.Value] = NewTableVariable(d.VariableName.Value, tt.Definition);
                            continue;
                        }
                        var type = SqlType.Parse(Translator.Text(d.DataType));
                        var v = old ?? (_vars[d.VariableName.Value] = new Variable { Name = d.VariableName.Value, Type = type });
                        if (d.Value != null) v.Value = Values.ConvertTo(EvaluateScalar(d.Value), type);
                    }
                    break;
                case DeclareTableVariableStatement dt:
                    if (!_vars.TryGetValue(dt.Body.VariableName.Value, out var declared) || declared.Table == null)
                        _vars[dt.Body.VariableName.Value] = NewTableVariable(dt.Body.VariableName.Value, dt.Body.Definition);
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
                    if (_tx != null) _tranCount++;
                    else BeginTransaction(_isolation, frame.Resp);
                    break;
                case CommitTransactionStatement _:
                    if (_tx != null && _tranCount > 1) _tranCount--;
                    else if (_tx == null) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    else Commit(frame.Resp);
                    break;
                case RollbackTransactionStatement rb:
                    // Any name that is not a savepoint of this session rolls back the whole
                    // transaction. SQL Server does that only for the name given at BEGIN
                    // TRANSACTION and fails with error 6401 for an unknown name.
                    if (rb.Name != null && _tx != null)
                    {
                        string sp = SavepointName(rb.Name.Value);
                        try { _tx.Rollback(sp.Trim('"')); } catch (Exception) { Rollback(frame.Resp); }
                    }
                    else if (_tx == null) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    else Rollback(frame.Resp);
                    break;
                case SaveTransactionStatement sv:
                    SaveTransaction(sv.Name?.Value, frame.Resp);
                    break;
                case UseStatement use:
                    // Any database name is taken without a check and only the name changes, on the
                    // same PostgreSQL connection. SQL Server instead fails with an error for a
                    // database that does not exist.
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
                    ExecuteList(block.StatementList.Statements, frame);
                    break;
                case IfStatement ifs:
                    if (Test(ifs.Predicate)) ExecuteStatement(ifs.ThenStatement, frame);
                    else if (ifs.ElseStatement != null) ExecuteStatement(ifs.ElseStatement, frame);
                    break;
                case WhileStatement ws:
                    for (int guard = 0; !_cancelled && Test(ws.Predicate); guard++)
                    {
                        // SQL Server has no such limit. Here a loop that has run more than ten
                        // million times fails with error 50000, while on SQL Server it would go on
                        // until cancelled.
                        if (guard > 10_000_000) throw new SqlError(50000, "WHILE loop ran away in the stand-in");
                        try { ExecuteStatement(ws.Statement, frame); }
                        catch (LoopControl lc) when (lc.Break) { break; }
                        catch (LoopControl) { }
                    }
                    break;
                case BreakStatement _: throw new LoopControl(true);
                case ContinueStatement _: throw new LoopControl(false);
                case ReturnStatement ret:
                    throw new ReturnControl(ret.Expression == null ? 0 : Convert.ToInt32(Values.ConvertTo(EvaluateScalar(ret.Expression), new SqlType(SqlKind.Int)), CultureInfo.InvariantCulture));
                case TryCatchStatement tc:
                    TryCatch(tc, frame);
                    break;
                case RaiseErrorStatement re:
                    RaiseError(re, frame);
                    break;
                case ThrowStatement th:
                    if (th.ErrorNumber == null)
                        throw _caught ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.", 15);
                    // The number is used as it is, unlike SQL Server, which rejects a THROW error
                    // number below 50000.
                    throw new SqlError(Convert.ToInt32(EvaluateScalar(th.ErrorNumber), CultureInfo.InvariantCulture),
                                       Convert.ToString(EvaluateScalar(th.Message), CultureInfo.InvariantCulture), 16,
                                       Convert.ToInt32(EvaluateScalar(th.State), CultureInfo.InvariantCulture));
                case ExecuteStatement ex:
                    ExecuteProcedure(ex.ExecuteSpecification, frame);
                    break;
                case CreateProcedureStatement _:
                case AlterProcedureStatement _:
                case CreateOrAlterProcedureStatement _:
                    CreateProcedure((ProcedureStatementBody)st, frame);
                    break;
                case CreateFunctionStatement _:
                case AlterFunctionStatement _:
                case CreateOrAlterFunctionStatement _:
                    CreateFunction((FunctionStatementBody)st, frame);
                    break;
                case DropProcedureStatement dp:
                    DropModules(dp.Objects, dp.IsIfExists, true, frame);
                    break;
                case DropFunctionStatement df:
                    DropModules(df.Objects, df.IsIfExists, false, frame);
                    break;
                case DeclareCursorStatement _:
                case OpenCursorStatement _:
                case FetchCursorStatement _:
                case CloseCursorStatement _:
                case DeallocateCursorStatement _:
                    Cursor(st);
                    break;
                default:
                    throw SqlError.NotSupported("the statement " + st.GetType().Name);
            }
        }

        private int _tryDepth;
        private SqlError _caught;

        public SqlError CaughtError => _caught;

        private void TryCatch(TryCatchStatement tc, Frame frame)
        {
            SqlError caught = null;
            _tryDepth++;
            try { ExecuteList(tc.TryStatements.Statements, frame); }
            catch (Exception ex) when (!(ex is ControlFlow)) { caught = Annotate(ex, _stmt); }
            finally { _tryDepth--; }
            if (caught == null) return;
            var saved = _caught;
            _caught = caught;
            _error = caught.Number;
            try { ExecuteList(tc.CatchStatements.Statements, frame); }
            finally { _caught = saved; }
        }

        /// <summary>RAISERROR(msg, severity, state, args...): below 11 a message, else an error that does not end
        /// the batch (inside TRY it goes to CATCH).</summary>
        private void RaiseError(RaiseErrorStatement re, Frame frame)
        {
            object first = EvaluateScalar(re.FirstParameter);
            int severity = Convert.ToInt32(EvaluateScalar(re.SecondParameter), CultureInfo.InvariantCulture);
            int state = Convert.ToInt32(EvaluateScalar(re.ThirdParameter), CultureInfo.InvariantCulture);
            var args = re.OptionalParameters.Select(EvaluateScalar).ToList();
            int number = first is string ? 50000 : Convert.ToInt32(first, CultureInfo.InvariantCulture);
            // A numeric first argument gives only the text 'Error N.' here. SQL Server instead
            // takes the message for that number from sys.messages and formats it with the
            // arguments.
            string message = first is string fmt ? FormatMessage(fmt, args) : "Error " + number + ".";
            if (severity <= 10)
            {
                frame.Resp.Info(number, message);
                return;
            }
            // Severity is capped at 25, and the batch goes on even at 20 and above. On SQL Server,
            // RAISERROR above 18 needs WITH LOG and sysadmin rights, and severities 20 to 25 end
            // the client connection.
            var se = new SqlError(number, message, Math.Min(severity, 25), state) { Procedure = _procName, Line = Math.Max(1, re.StartLine - _procLine + 1) };
            if (_tryDepth > 0) throw se;
            Log.Write("raiserror " + number + ": " + message);
            Report(se, frame);
            _error = number;
        }

        /// <summary>printf-style substitution of RAISERROR: %s %d %i %u %x and %%.</summary>
        private static string FormatMessage(string fmt, List<object> args)
        {
            var sb = new StringBuilder();
            int next = 0;
            for (int i = 0; i < fmt.Length; i++)
            {
                if (fmt[i] != '%' || i + 1 >= fmt.Length) { sb.Append(fmt[i]); continue; }
                if (fmt[i + 1] == '%') { sb.Append('%'); i++; continue; }
                int j = i + 1;
                while (j < fmt.Length && "-+ #0123456789.lh".IndexOf(fmt[j]) >= 0) j++;
                if (j >= fmt.Length) { sb.Append(fmt, i, fmt.Length - i); break; }
                object a = next < args.Count ? args[next++] : null;
                string v = a == null ? "(null)" : fmt[j] == 'x' || fmt[j] == 'X'
                    ? Convert.ToInt64(a, CultureInfo.InvariantCulture).ToString(fmt[j] == 'x' ? "x" : "X")
                    : TdsTypes.ToText(a);
                sb.Append(v);
                i = j;
            }
            return sb.ToString();
        }

        /// <summary>Evaluates a search condition (IF/WHILE) through PostgreSQL.</summary>
        private bool Test(BooleanExpression predicate)
        {
            using var cmd = NewCommand("SELECT CASE WHEN " + Translator.TranslateFragment(predicate, this) + " THEN 1 ELSE 0 END");
            return InTry(() => System.Convert.ToInt32(cmd.ExecuteScalar()) == 1);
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
            return InTry(() => Values.FromPg(cmd.ExecuteScalar()));
        }

        /// <summary>Inside TRY an error must leave the transaction usable for the CATCH block.</summary>
        private T InTry<T>(Func<T> body) => _tryDepth > 0 ? Guarded(body) : body();

        private void AssignFromSelect(SelectStatement sel, QuerySpecification qs, Frame frame)
        {
            var targets = new List<SelectSetVariable>();
            foreach (var e in qs.SelectElements)
            {
                if (e is SelectSetVariable ssv) targets.Add(ssv);
                else throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15);
            }
            // SELECT @s = @s + col + ',' FROM ...: each row adds to the value the row before left; the query gives
            // what each row adds, the session does the adding
            var parts = new Dictionary<SelectSetVariable, (ScalarExpression rest, ScalarExpression seed)>();
            foreach (var t in targets)
                if (t.AssignmentKind == AssignmentKind.Equals && Accumulator(t.Expression, t.Variable.Name, out var rest, out var seed)) parts[t] = (rest, seed);
            var seeds = parts.ToDictionary(kv => kv.Key, kv => kv.Value.seed == null ? null : EvaluateScalar(kv.Value.seed));
            var pg = Translator.TranslateAssignmentSelect(sel, qs, this, t => parts.TryGetValue(t, out var p) ? p.rest : null);
            int rows = 0;
            Guarded(() =>
            {
                using var cmd = NewCommand(pg.Sql);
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
                            if (parts.ContainsKey(targets[i])) value = Values.Compound(AssignmentKind.AddEquals, v.Value ?? seeds[targets[i]], value);
                            else if (targets[i].AssignmentKind != AssignmentKind.Equals) value = Values.Compound(targets[i].AssignmentKind, v.Value, value);
                            v.Value = Values.ConvertTo(value, v.Type);
                        }
                    }
                }
                finally { _current = null; }
                return 0;
            });
            RowCount = rows;
            if (!NoCount) frame.Done(DoneStatus.Count, CurCmd.Select, rows);
        }

        /// <summary>Whether e is @v + a + b ... (or ISNULL(@v, x) + a + ...): then rest is a + b ... and seed is x.</summary>
        private static bool Accumulator(ScalarExpression e, string name, out ScalarExpression rest, out ScalarExpression seed)
        {
            rest = null; seed = null;
            var right = new List<ScalarExpression>();
            while (e is ParenthesisExpression p) e = p.Expression;
            while (e is BinaryExpression b && b.BinaryExpressionType == BinaryExpressionType.Add)
            {
                right.Insert(0, b.SecondExpression);
                e = b.FirstExpression;
                while (e is ParenthesisExpression p2) e = p2.Expression;
            }
            if (right.Count == 0) return false;
            if (e is FunctionCall f && f.CallTarget == null && string.Equals(f.FunctionName.Value, "isnull", StringComparison.OrdinalIgnoreCase) && f.Parameters.Count == 2)
            {
                seed = f.Parameters[1];
                e = f.Parameters[0];
            }
            if (!(e is VariableReference v && string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase))) return false;
            rest = right[0];
            for (int i = 1; i < right.Count; i++)
                rest = new BinaryExpression { BinaryExpressionType = BinaryExpressionType.Add, FirstExpression = rest, SecondExpression = right[i] };
            return true;
        }

        private NpgsqlCommand NewCommand(string sql)
        {
            Log.Debug("pg: " + sql);
            return new NpgsqlCommand(sql, Conn, _tx) { CommandTimeout = 0 };
        }

        private void Exec(string sql) => Guarded(() => { using var cmd = NewCommand(sql); cmd.ExecuteNonQuery(); return 0; });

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

        private void RunQuery(TSqlStatement st, Frame frame, out PgStatement pg)
        {
            var q = pg = Translator.Translate(st, this);
            Guarded(() =>
            {
                using var cmd = NewCommand(q.Sql);
                _current = cmd;
                try
                {
                    using var r = cmd.ExecuteReader();
                    if (q.ReturnsIdentity)
                    {
                        long n = 0; object last = null;
                        while (r.Read()) { n++; last = r.GetValue(0); }
                        if (last != null) ScopeIdentity = last;
                        RowCount = n;
                        if (!NoCount) frame.Done(DoneStatus.Count, q.CurCmd, n);
                        return 0;
                    }
                    if (r.FieldCount > 0)
                    {
                        var set = Results.Read(r, q, this);
                        if (frame.Capture != null) frame.Capture.Add(set);
                        else Results.Write(set, frame.Resp);
                        RowCount = set.Rows.Count;
                        // The row count goes with this DONE token even under SET NOCOUNT ON. SQL
                        // Server leaves the count out for SELECT too when NOCOUNT is on.
                        frame.Done(DoneStatus.Count, CurCmd.Select, set.Rows.Count);
                        return 0;
                    }
                    r.Close();
                    long affected = Math.Max(0, r.RecordsAffected);
                    RowCount = affected;
                    if (!NoCount) frame.Done(DoneStatus.Count, q.CurCmd, affected);
                    else frame.Done(0, q.CurCmd, 0);
                    return 0;
                }
                finally { _current = null; }
            });
        }

        private void RunDdl(TSqlStatement st, Frame frame)
        {
            foreach (var sql in Ddl.Translate(st, this)) Exec(sql);
            bool refresh = true;
            switch (st)
            {
                case CreateTableStatement ct:
                    {
                        string name = ct.SchemaObjectName.BaseIdentifier.Value;
                        if (name.StartsWith("##")) _globals.Add(name);
                        else if (name.StartsWith("#")) { TempCreated(name, Ddl.Info(name, ct.Definition)); refresh = false; }
                        break;
                    }
                case DropTableStatement dt:
                    refresh = false;
                    foreach (var o in dt.Objects)
                    {
                        string name = o.BaseIdentifier.Value;
                        if (name.StartsWith("##")) { _globals.Remove(name); refresh = true; }
                        else if (name.StartsWith("#")) { _temps.Remove(name); _scopeTemps?.Remove(name); }
                        else refresh = true;
                    }
                    break;
                case TruncateTableStatement _:
                    refresh = false;
                    break;
                case CreateTypeTableStatement tt:
                    {
                        string name = tt.Name.BaseIdentifier.Value;
                        if (_tx != null) _undo.Add(() => { lock (_db.Catalog.TableTypes) _db.Catalog.TableTypes.Remove(name); });
                        refresh = false;
                        break;
                    }
                case AlterTableAddTableElementStatement a when a.SchemaObjectName.BaseIdentifier.Value.StartsWith("#") && !a.SchemaObjectName.BaseIdentifier.Value.StartsWith("##"):
                    RefreshTemp(a.SchemaObjectName.BaseIdentifier.Value);
                    refresh = false;
                    break;
                case CreateIndexStatement ci when ci.OnName.BaseIdentifier.Value.StartsWith("#") && !ci.OnName.BaseIdentifier.Value.StartsWith("##"):
                    refresh = false;
                    break;
            }
            if (refresh)
            {
                var tables = DdlTables(st);
                _db.Catalog.Refresh(Conn, tables);
                if (_tx != null) _undo.Add(() => { try { _db.Catalog.Refresh(Conn, tables); } catch (Exception) { } });   // a rollback brings the tables back as they were
            }
            frame.Done(0, CurCmd.None, 0);
        }

        /// <summary>The tables a DDL statement changes (null: any), so that the catalog reads those again only and
        /// keeps what other sessions' open transactions have made.</summary>
        private static List<string> DdlTables(TSqlStatement st) => st switch
        {
            CreateTableStatement ct => new List<string> { ct.SchemaObjectName.BaseIdentifier.Value },
            DropTableStatement dt => dt.Objects.Select(o => o.BaseIdentifier.Value).ToList(),
            AlterTableStatement at => new List<string> { at.SchemaObjectName.BaseIdentifier.Value },
            CreateIndexStatement ci => new List<string> { ci.OnName.BaseIdentifier.Value },
            _ => null
        };

        // ---- ITranslateContext -------------------------------------------------------------------------------

        public bool TryGetVariable(string name, out SqlType type, out object value)
        {
            if (_vars.TryGetValue(name, out var v)) { type = v.Type; value = v.Value; return true; }
            type = null; value = null;
            return false;
        }

        public string VariableSql(string name) => null;

        public string TableVariable(string name)
        {
            if (_vars.TryGetValue(name, out var v) && v.Table != null) return v.Table;
            throw new SqlError(1087, "Must declare the table variable \"" + name + "\".", 15);
        }

        public TableInfo FindTable(string name)
        {
            if (name == null) return null;
            if (name.StartsWith("@")) return _vars.TryGetValue(name, out var v) ? v.TableInfo : null;
            if (name.StartsWith("#") && !name.StartsWith("##")) return _temps.TryGetValue(name, out var t) ? t : null;
            return _db.Catalog.Table(name);
        }

        /// <summary>The declared spelling of a column name (temp tables first), for result column names.</summary>
        public string DeclaredName(string lower)
        {
            foreach (var t in _temps.Values)
                foreach (var c in t.Columns)
                    if (string.Equals(c.Name, lower, StringComparison.OrdinalIgnoreCase)) return c.Name;
            var name = _db.Catalog.DeclaredName(lower);
            if (name != null) return name;
            foreach (var f in _db.Catalog.Functions.Values)
                foreach (var c in f.Columns)
                    if (string.Equals(c.Name, lower, StringComparison.OrdinalIgnoreCase)) return c.Name;
            return null;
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
