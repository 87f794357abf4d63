// Stand-in for SQL Server: stored procedures (run by the session statement by statement, as batches are),
// EXEC in its forms (procedures, RPC calls, dynamic SQL, INSERT ... EXEC), user functions (handed to PostgreSQL
// by Translate/Routines), table variables and table-valued parameters, #temp and ##global tables, cursors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using SqlServerStandIn.Tds;
using SqlServerStandIn.Translate;

namespace SqlServerStandIn.Engine
{
    public sealed partial class SqlSession
    {
        private readonly Dictionary<string, TableInfo> _temps = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _globals = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private List<string> _scopeTemps;      // #temp tables the running procedure created (they go when it ends)
        private string _procName;
        private int _procLine = 1;
        private int _depth;
        private int _tableCounter;
        private int _fetchStatus = -1;

        public int FetchStatus => _fetchStatus;

        // ---- temp tables and table variables ------------------------------------------------------------------

        private void TempCreated(string name, TableInfo info)
        {
            _temps[name] = info;
            _scopeTemps?.Add(name);
        }

        /// <summary>What PostgreSQL holds of a #temp table, with names spelled as the statement that made it spells them.</summary>
        private TableInfo ReadTempInfo(string name, IDictionary<string, string> aliases)
        {
            var t = new TableInfo { Name = name };
            using var cmd = NewCommand(@"select a.attname, format_type(a.atttypid, a.atttypmod),
                a.attidentity <> '' or coalesce(pg_get_expr(d.adbin, d.adrelid) like 'nextval(%', false)
                from pg_attribute a left join pg_attrdef d on d.adrelid = a.attrelid and d.adnum = a.attnum
                where a.attrelid = to_regclass('pg_temp.' || quote_ident(@n)) and a.attnum > 0 and not a.attisdropped order by a.attnum");
            cmd.Parameters.AddWithValue("n", name.ToLowerInvariant());
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                string col = r.GetString(0);
                var c = new ColumnInfo
                {
                    Name = aliases != null && aliases.TryGetValue(col, out var declared) ? declared : _temps.TryGetValue(name, out var old) ? old.Find(col)?.Name ?? col : col,
                    Type = PgTypes.FromPgTypeName(r.GetString(1)), IsIdentity = r.GetBoolean(2)
                };
                t.Columns.Add(c);
                if (c.IsIdentity) t.Identity = c;
            }
            return t;
        }

        private void RefreshTemp(string name) => _temps[name] = ReadTempInfo(name, null);

        private string NewTableName(string name)
            => "tv" + (++_tableCounter) + "_" + Regex.Replace(name.TrimStart('@').ToLowerInvariant(), "[^a-z0-9_]", "");

        /// <summary>DECLARE @t TABLE (...): a temp table that lives until the batch or procedure ends.</summary>
        private Variable NewTableVariable(string name, TableDefinition def)
        {
            string pg = NewTableName(name);
            Exec(Ddl.CreateTemp(pg, def, this));
            return new Variable { Name = name, Table = pg, TableInfo = Ddl.Info(name, def), OwnsTable = true };
        }

        /// <summary>A table-valued parameter: a table variable of its table type, filled with the rows sent.</summary>
        private Variable NewTableParameter(string name, TableValue tv)
        {
            var type = _db.Catalog.TableType(tv.TypeName)
                       ?? throw new SqlError(2715, "Column, parameter, or variable " + name + ": Cannot find data type " + tv.TypeName + ".");
            var v = NewTableVariable(name, type.Definition);
            var cols = new List<ColumnInfo>();
            for (int i = 0; i < type.Columns.Count && i < tv.Sent.Count; i++)
                if (tv.Sent[i]) cols.Add(type.Columns[i]);
            InsertRows(Translator.Ident(v.Table), cols.Select(c => c.Name).ToList(), cols.Select(c => c.Type).ToList(), tv.Rows);
            return v;
        }

        /// <summary>Inserts rows of values, converted to the columns' types as SQL Server converts them.</summary>
        private long InsertRows(string tableSql, List<string> columns, List<SqlType> types, IEnumerable<object[]> rows)
        {
            long n = 0;
            var sb = new StringBuilder();
            void Flush()
            {
                if (sb.Length == 0) return;
                Exec("INSERT INTO " + tableSql + " (" + string.Join(", ", columns.Select(Translator.Ident)) + ") VALUES " + sb);
                sb.Clear();
            }
            foreach (var row in rows)
            {
                if (row.Length != columns.Count) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                if (sb.Length > 0) sb.Append(", ");
                sb.Append('(');
                for (int i = 0; i < row.Length; i++)
                {
                    if (i > 0) sb.Append(", ");
                    var t = types[i];
                    sb.Append(Values.Literal(t, t == null ? row[i] : Values.ConvertTo(row[i], t)));
                }
                sb.Append(')');
                if (++n % 500 == 0) Flush();
            }
            Flush();
            return n;
        }

        /// <summary>Drops what a batch, procedure or dynamic SQL leaves behind: its table variables and, for
        /// procedures, the #temp tables it created.</summary>
        private void EndScope(Dictionary<string, Variable> vars, List<string> temps)
        {
            var drop = new List<string>();
            foreach (var v in vars.Values) if (v.OwnsTable && v.Table != null) drop.Add("pg_temp." + Translator.Ident(v.Table));
            if (temps != null)
                foreach (var t in temps) { drop.Add("pg_temp." + Translator.Ident(t)); _temps.Remove(t); }
            if (drop.Count == 0 || _conn == null) return;
            try { Exec("DROP TABLE IF EXISTS " + string.Join(", ", drop)); }
            catch (Exception e) { Log.Debug("cleanup failed: " + e.Message); }
        }

        /// <summary>##global tables go when the session that made them ends, as on SQL Server.</summary>
        private void DropGlobalTables()
        {
            if (_globals.Count == 0) return;
            try
            {
                using var c = _db.Open();
                using var cmd = new NpgsqlCommand("DROP TABLE IF EXISTS " + string.Join(", ", _globals.Select(g => "tsql_global." + Translator.Ident(g))), c);
                cmd.ExecuteNonQuery();
                _db.Catalog.Refresh(c, _globals);
            }
            catch (Exception e) { Log.Write("dropping ## tables failed: " + e.Message); }
            _globals.Clear();
        }

        // ---- CREATE / DROP PROCEDURE and FUNCTION ---------------------------------------------------------------

        private void CreateProcedure(ProcedureStatementBody body, Frame frame)
        {
            string name = body.ProcedureReference.Name.BaseIdentifier.Value;
            var old = _db.Catalog.Procedure(name);
            if (body is CreateProcedureStatement && old != null)
                throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            if (body is AlterProcedureStatement && old == null)
                throw new SqlError(208, "Invalid object name '" + name + "'.");
            var proc = new ProcedureInfo { Name = name, Body = body.StatementList, ObjectId = old?.ObjectId ?? RegisterModule(name, "P") };
            foreach (var p in body.Parameters)
            {
                var info = new ParamInfo { Name = p.VariableName.Value, IsOutput = p.Modifier == ParameterModifier.Output, Default = p.Value };
                if (p.DataType is UserDataTypeReference u && _db.Catalog.TableType(u.Name.BaseIdentifier.Value) != null) info.TableType = u.Name.BaseIdentifier.Value;
                else info.Type = SqlType.Parse(Translator.Text(p.DataType));
                proc.Parameters.Add(info);
            }
            _db.Catalog.Procedures[name] = proc;
            if (_tx != null) _undo.Add(() => { if (old != null) _db.Catalog.Procedures[name] = old; else _db.Catalog.Procedures.TryRemove(name, out _); });
            frame.Done(0, CurCmd.None, 0);
        }

        private void CreateFunction(FunctionStatementBody body, Frame frame)
        {
            string name = body.Name.BaseIdentifier.Value;
            var old = _db.Catalog.Function(name);
            if (body is CreateFunctionStatement && old != null)
                throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
            if (body is AlterFunctionStatement && old == null)
                throw new SqlError(208, "Invalid object name '" + name + "'.");
            var statements = Routines.CreateFunction(body, this, Describe, out var info);
            foreach (var sql in statements) Exec(sql);
            info.ObjectId = old?.ObjectId ?? RegisterModule(name, info.Type);
            if (old != null && old.Type != info.Type) Exec("UPDATE sys.tsql_modules SET type = " + Values.Quote(info.Type) + " WHERE object_id = " + info.ObjectId);
            _db.Catalog.Functions[name] = info;
            if (_tx != null) _undo.Add(() => { if (old != null) _db.Catalog.Functions[name] = old; else _db.Catalog.Functions.TryRemove(name, out _); });
            frame.Done(0, CurCmd.None, 0);
        }

        /// <summary>The names and types of a query's columns, read from a temporary view of it.</summary>
        private List<(string, string)> Describe(string sql)
        {
            var list = new List<(string, string)>();
            Guarded(() =>
            {
                using (var create = NewCommand("CREATE TEMP VIEW __tsql_probe AS " + sql)) create.ExecuteNonQuery();
                using (var cmd = NewCommand("SELECT attname, format_type(atttypid, atttypmod) FROM pg_attribute WHERE attrelid = 'pg_temp.__tsql_probe'::regclass AND attnum > 0 ORDER BY attnum"))
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) list.Add((r.GetString(0), r.GetString(1)));
                using (var drop = NewCommand("DROP VIEW pg_temp.__tsql_probe")) drop.ExecuteNonQuery();
                return 0;
            });
            return list;
        }

        /// <summary>A row of sys.objects for a procedure or function; gives its object_id.</summary>
        private int RegisterModule(string name, string type)
        {
            using var cmd = NewCommand("INSERT INTO sys.tsql_modules (name, type) VALUES (@n, @t) RETURNING object_id");
            cmd.Parameters.AddWithValue("n", name);
            cmd.Parameters.AddWithValue("t", type);
            return Guarded(() => System.Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture));
        }

        private void DropModules(IList<SchemaObjectName> names, bool ifExists, bool procedures, Frame frame)
        {
            foreach (var o in names)
            {
                string name = o.BaseIdentifier.Value;
                if (procedures)
                {
                    if (!_db.Catalog.Procedures.TryRemove(name, out var old))
                    {
                        if (ifExists) continue;
                        throw new SqlError(3701, "Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.", 11);
                    }
                    if (_tx != null) _undo.Add(() => _db.Catalog.Procedures[name] = old);
                    Exec("DELETE FROM sys.tsql_modules WHERE object_id = " + old.ObjectId);
                }
                else
                {
                    if (!_db.Catalog.Functions.TryRemove(name, out var old))
                    {
                        if (ifExists) continue;
                        throw new SqlError(3701, "Cannot drop the function '" + name + "', because it does not exist or you do not have permission.", 11);
                    }
                    if (_tx != null) _undo.Add(() => _db.Catalog.Functions[name] = old);
                    Exec("DROP FUNCTION IF EXISTS " + Translator.Ident(name));
                    Exec("DELETE FROM sys.tsql_modules WHERE object_id = " + old.ObjectId);
                }
            }
            frame.Done(0, CurCmd.None, 0);
        }

        // ---- EXEC ----------------------------------------------------------------------------------------------

        /// <summary>One argument of a procedure call, matched to its parameter.</summary>
        private sealed class Arg
        {
            public string Name;          // @name = value, or null when given by position
            public object Value;
            public string Table;         // a table variable given for a table-valued parameter
            public bool IsDefault;
            public bool IsOutput;
            public string Target;        // EXEC: the caller's variable that receives an OUTPUT value
            public ParamInfo Param;
        }

        private static string ProcName(string name)
        {
            name = name.Trim();
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            return name.Trim('[', ']', '"');
        }

        /// <summary>EXEC proc args, a batch that starts with a procedure name, EXEC (@sql) and EXEC sp_executesql.</summary>
        private void ExecuteProcedure(ExecuteSpecification spec, Frame frame)
        {
            if (spec.ExecutableEntity is ExecutableStringList sl)
            {
                RunDynamic(string.Concat(sl.Strings.Select(x => Convert.ToString(EvaluateScalar(x), CultureInfo.InvariantCulture))), NewScope(), frame);
                return;
            }
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            string name = pr.ProcedureReference.ProcedureReference?.Name?.BaseIdentifier?.Value
                          ?? ProcName(Convert.ToString(Var(pr.ProcedureReference.ProcedureVariable.Name).Value, CultureInfo.InvariantCulture) ?? "");
            var args = new List<Arg>();
            foreach (var p in pr.Parameters)
            {
                var a = new Arg { Name = p.Variable?.Name, IsOutput = p.IsOutput, IsDefault = p.ParameterValue is DefaultLiteral };
                if (p.ParameterValue is VariableReference vr && _vars.TryGetValue(vr.Name, out var v) && v.Table != null) a.Table = v.Table;
                else if (!a.IsDefault) a.Value = EvaluateScalar(p.ParameterValue);
                if (p.IsOutput && p.ParameterValue is VariableReference target) a.Target = target.Name;
                args.Add(a);
            }
            if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                ExecuteSql(args, frame);
                return;
            }
            var proc = _db.Catalog.Procedure(name) ?? throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var vars = Bind(proc, args);
            int rc = CallProcedure(proc, vars, frame);
            // Values come back only for parameters the procedure declares OUTPUT. Passing OUTPUT
            // for an input parameter is silently ignored here, while SQL Server rejects that call
            // with error 8162.
            foreach (var a in args)
                if (a.Target != null && a.Param.IsOutput)
                {
                    var caller = Var(a.Target);
                    caller.Value = Values.ConvertTo(vars[a.Param.Name].Value, caller.Type);
                }
            if (spec.Variable != null) Var(spec.Variable.Name).Value = rc;
        }

        /// <summary>EXEC sp_executesql @stmt, N'@a int, @b int OUTPUT', @a = 1, @b = @x OUTPUT.</summary>
        private void ExecuteSql(List<Arg> args, Frame frame)
        {
            if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            string stmt = Convert.ToString(args[0].Value, CultureInfo.InvariantCulture);
            var declared = ParseParamDeclarations(args.Count > 1 ? Convert.ToString(args[1].Value, CultureInfo.InvariantCulture) : null);
            var vars = NewScope();
            var bound = new List<(Arg arg, Variable v)>();
            for (int i = 2; i < args.Count; i++)
            {
                var a = args[i];
                var d = a.Name != null ? declared.FirstOrDefault(x => string.Equals(x.Name, a.Name, StringComparison.OrdinalIgnoreCase)) : (i - 2 < declared.Count ? declared[i - 2] : null);
                if (d == null) throw new SqlError(8145, (a.Name ?? "Parameter " + (i + 1)) + " is not a parameter for procedure sp_executesql.");
                var v = a.Table != null ? new Variable { Name = d.Name, Table = a.Table, TableInfo = _vars.Values.FirstOrDefault(x => x.Table == a.Table)?.TableInfo }
                                        : new Variable { Name = d.Name, Type = d.Type, Value = a.IsDefault ? null : Values.ConvertTo(a.Value, d.Type) };
                vars[d.Name] = v;
                bound.Add((a, v));
            }
            foreach (var d in declared) if (!vars.ContainsKey(d.Name)) vars[d.Name] = new Variable { Name = d.Name, Type = d.Type };
            RunDynamic(stmt, vars, frame);
            foreach (var (a, v) in bound)
                if (a.Target != null)
                {
                    var caller = Var(a.Target);
                    caller.Value = Values.ConvertTo(v.Value, caller.Type);
                }
        }

        /// <summary>Dynamic SQL: its own variables, and its #temp tables go when it ends.</summary>
        private void RunDynamic(string sql, Dictionary<string, Variable> vars, Frame frame)
        {
            var script = Parse(sql, out var errors);
            if (errors.Count > 0) throw SyntaxError(sql, errors[0]);
            var saved = (_vars, _scopeTemps);
            _vars = vars;
            _scopeTemps = new List<string>();
            try
            {
                foreach (var batch in script.Batches) ExecuteList(batch.Statements, frame);
            }
            catch (ReturnControl) { }
            finally
            {
                var temps = _scopeTemps;
                (_vars, _scopeTemps) = saved;
                EndScope(vars, temps);
            }
        }

        /// <summary>Matches the arguments to the procedure's parameters: by position, then by name; defaults fill the rest.</summary>
        private Dictionary<string, Variable> Bind(ProcedureInfo proc, List<Arg> args)
        {
            var vars = NewScope();
            bool named = false;
            for (int i = 0; i < args.Count; i++)
            {
                var a = args[i];
                ParamInfo p;
                if (a.Name != null)
                {
                    named = true;
                    p = proc.Parameters.FirstOrDefault(x => string.Equals(x.Name, a.Name, StringComparison.OrdinalIgnoreCase))
                        ?? throw new SqlError(8145, a.Name + " is not a parameter for procedure " + proc.Name + ".", 16);
                }
                else
                {
                    if (named) throw new SqlError(119, "Must pass parameter number " + (i + 1) + " and subsequent parameters as '@name = value'. After the form '@name = value' has been used, all subsequent parameters must be passed in the form '@name = value'.", 15);
                    if (i >= proc.Parameters.Count) throw new SqlError(8144, "Procedure or function " + proc.Name + " has too many arguments specified.");
                    p = proc.Parameters[i];
                }
                a.Param = p;
                if (vars.ContainsKey(p.Name)) throw new SqlError(8143, "Parameter '" + p.Name + "' was supplied multiple times.");
                if (a.IsDefault) continue;
                if (p.TableType != null)
                {
                    if (a.Table == null) throw new SqlError(206, "Operand type clash: " + p.Name + " is not a table of type " + p.TableType + ".");
                    vars[p.Name] = new Variable { Name = p.Name, Table = a.Table, TableInfo = Ddl.Info(p.Name, _db.Catalog.TableType(p.TableType).Definition) };
                }
                else vars[p.Name] = new Variable { Name = p.Name, Type = p.Type, Value = Values.ConvertTo(a.Value, p.Type) };
            }
            foreach (var p in proc.Parameters)
            {
                if (vars.ContainsKey(p.Name)) continue;
                if (p.TableType != null) vars[p.Name] = NewTableVariable(p.Name, _db.Catalog.TableType(p.TableType).Definition);
                else if (p.Default != null) vars[p.Name] = new Variable { Name = p.Name, Type = p.Type, Value = Values.ConvertTo(EvaluateScalar(p.Default), p.Type) };
                else throw new SqlError(201, "Procedure or function '" + proc.Name + "' expects parameter '" + p.Name + "', which was not supplied.");
            }
            return vars;
        }

        /// <summary>Runs a procedure's body with its parameters as variables; gives its RETURN value.</summary>
        private int CallProcedure(ProcedureInfo proc, Dictionary<string, Variable> vars, Frame frame)
        {
            if (_depth >= 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
            var saved = (_vars, _scopeTemps, _procName, _procLine, NoCount, DateFirst, _xactAbort);
            _vars = vars;
            _scopeTemps = new List<string>();
            _procName = proc.Name;
            _procLine = proc.Body.StartLine;
            _depth++;
            try
            {
                ExecuteList(proc.Body.Statements, frame);
                return 0;
            }
            catch (ReturnControl rc) { return rc.Value; }
            catch (Exception ex) when (!(ex is ControlFlow)) { throw Annotate(ex, _stmt); }
            finally
            {
                _depth--;
                var temps = _scopeTemps;
                // SET options a procedure changes last until it ends
                (_vars, _scopeTemps, _procName, _procLine, NoCount, DateFirst, _xactAbort) = saved;
                EndScope(vars, temps);
            }
        }

        /// <summary>An RPC request naming a stored procedure (CommandType.StoredProcedure): output parameters go back
        /// as RETURNVALUE tokens, the RETURN value as RETURNSTATUS.</summary>
        private void ExecuteProcedureRpc(string name, List<RpcParam> pars, Frame frame)
        {
            var resp = frame.Resp;
            var saved = _vars;
            _vars = NewScope();
            Dictionary<string, Variable> vars = null;
            var outputs = new List<(int, object)>();
            int rc = 0;
            try
            {
                bool ok = RunTop(() =>
                {
                    var proc = _db.Catalog.Procedure(name) ?? throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                    var args = new List<Arg>();
                    foreach (var p in pars)
                    {
                        var a = new Arg { Name = string.IsNullOrEmpty(p.Name) ? null : p.Name, IsOutput = p.IsOutput };
                        if (p.Value is TableValue tv)
                        {
                            var v = NewTableParameter(a.Name ?? "@p", tv);
                            _vars["@tvp" + _vars.Count] = v;   // dropped with this request's scope
                            a.Table = v.Table;
                        }
                        else a.Value = p.Value;
                        args.Add(a);
                    }
                    vars = Bind(proc, args);
                    rc = CallProcedure(proc, vars, frame);
                    for (int i = 0; i < pars.Count; i++)
                        if (pars[i].IsOutput) outputs.Add((i, vars.TryGetValue(args[i].Param.Name, out var v) ? v.Value : null));
                }, frame);
                if (ok)
                {
                    resp.ReturnStatus(rc);
                    foreach (var (i, value) in outputs) resp.ReturnValue(i, pars[i].Name, pars[i].Type, Values.ConvertTo(value, pars[i].Type));
                }
                resp.Done(0xFE, ok ? DoneStatus.Final : DoneStatus.Error, CurCmd.None, 0);
            }
            finally { EndScope(_vars, null); _vars = saved; }
        }

        /// <summary>INSERT [INTO] t [(cols)] EXEC proc ...: the procedure's result sets become rows of t.</summary>
        private void InsertExec(InsertSpecification spec, ExecuteInsertSource src, Frame frame)
        {
            string table = spec.Target is NamedTableReference nt ? nt.SchemaObject.BaseIdentifier.Value
                         : spec.Target is VariableTableReference vt ? vt.Variable.Name : throw SqlError.NotSupported("this INSERT ... EXEC target");
            var info = FindTable(table);
            List<string> cols;
            if (spec.Columns.Count > 0) cols = spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList();
            else if (info != null) cols = info.Columns.Where(c => !c.IsIdentity).Select(c => c.Name).ToList();
            else throw new SqlError(208, "Invalid object name '" + table + "'.");
            var types = cols.Select(c => info?.Find(c)?.Type).ToList();
            var capture = new Frame(frame.Resp, frame.DoneToken, new List<ResultSet>());
            ExecuteProcedure(src.Execute, capture);
            long n = 0;
            foreach (var set in capture.Capture)
            {
                if (set.Columns.Count != cols.Count) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                var rowTypes = types.Select((t, i) => t ?? set.Columns[i].Type).ToList();
                n += InsertRows(Translator.TableSql(table, this), cols, rowTypes, set.Rows);
            }
            RowCount = n;
            if (!NoCount) frame.Done(DoneStatus.Count, CurCmd.Insert, n);
        }

        // ---- cursors ---------------------------------------------------------------------------------------

        private sealed class CursorState
        {
            public SelectStatement Select;
            public List<object[]> Rows;
            public int Position;
        }

        private readonly Dictionary<string, CursorState> _cursors = new Dictionary<string, CursorState>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Cursors read their rows at OPEN (as STATIC cursors do) and hand them out at FETCH NEXT.</summary>
        private void Cursor(TSqlStatement st)
        {
            switch (st)
            {
                case DeclareCursorStatement dc:
                    // A second DECLARE with a name already in the dictionary replaces the earlier
                    // cursor without error here. SQL Server refuses to declare a cursor whose name
                    // already exists, with error 16915.
                    _cursors[dc.Name.Value] = new CursorState { Select = dc.CursorDefinition.Select };
                    break;
                case OpenCursorStatement oc:
                    {
                        var c = CursorOf(oc.Cursor);
                        if (c.Rows != null) throw new SqlError(16905, "The cursor is already open.");
                        var pg = Translator.Translate(c.Select, this);
                        var rows = new List<object[]>();
                        Guarded(() =>
                        {
                            using var cmd = NewCommand(pg.Sql);
                            using var r = cmd.ExecuteReader();
                            while (r.Read())
                            {
                                var row = new object[r.FieldCount];
                                for (int i = 0; i < row.Length; i++) row[i] = Values.FromPg(r.GetValue(i));
                                rows.Add(row);
                            }
                            return 0;
                        });
                        c.Rows = rows;
                        c.Position = 0;
                        break;
                    }
                case FetchCursorStatement fc:
                    {
                        var c = CursorOf(fc.Cursor);
                        if (c.Rows == null) throw new SqlError(16917, "Cursor is not open.");
                        var orientation = fc.FetchType?.Orientation ?? FetchOrientation.Next;
                        if (orientation != FetchOrientation.Next && orientation != FetchOrientation.None) throw SqlError.NotSupported("FETCH " + orientation);
                        if (c.Position >= c.Rows.Count) { _fetchStatus = -1; break; }
                        var row = c.Rows[c.Position++];
                        // A FETCH without INTO has zero variables, so it fails this check and
                        // throws here. SQL Server instead sends the fetched row to the client as a
                        // one-row result set.
                        if (fc.IntoVariables.Count != row.Length)
                            throw new SqlError(16924, "Cursorfetch: The number of variables declared in the INTO list must match that of selected columns.");
                        for (int i = 0; i < row.Length; i++)
                        {
                            var v = Var(fc.IntoVariables[i].Name);
                            v.Value = Values.ConvertTo(row[i], v.Type);
                        }
                        _fetchStatus = 0;
                        break;
                    }
                case CloseCursorStatement cc:
                    // Closing a cursor that is not open just clears its rows here. SQL Server
                    // raises error 16917, "Cursor is not open".
                    CursorOf(cc.Cursor).Rows = null;
                    break;
                case DeallocateCursorStatement dc:
                    CursorOf(dc.Cursor);
                    _cursors.Remove(dc.Cursor.Name.Identifier?.Value ?? "");
                    break;
            }
        }

        private CursorState CursorOf(CursorId id)
        {
            string name = id.Name.Identifier?.Value ?? Convert.ToString(EvaluateScalar(id.Name.ValueExpression), CultureInfo.InvariantCulture);
            return _cursors.TryGetValue(name, out var c) ? c : throw new SqlError(16916, "A cursor with the name '" + name + "' does not exist.");
        }
    }
}
