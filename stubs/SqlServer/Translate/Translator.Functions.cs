// Stand-in for SQL Server: translation of built-in functions, CONVERT/CAST, operators, LIKE and CASE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Translate
{
    public sealed partial class Translator
    {
        private static readonly Dictionary<string, string> DateParts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["year"] = "year", ["yy"] = "year", ["yyyy"] = "year",
            ["quarter"] = "quarter", ["qq"] = "quarter", ["q"] = "quarter",
            ["month"] = "month", ["mm"] = "month", ["m"] = "month",
            ["dayofyear"] = "dayofyear", ["dy"] = "dayofyear", ["y"] = "dayofyear",
            ["day"] = "day", ["dd"] = "day", ["d"] = "day",
            ["week"] = "week", ["wk"] = "week", ["ww"] = "week",
            ["weekday"] = "weekday", ["dw"] = "weekday", ["w"] = "weekday",
            ["hour"] = "hour", ["hh"] = "hour",
            ["minute"] = "minute", ["mi"] = "minute", ["n"] = "minute",
            ["second"] = "second", ["ss"] = "second", ["s"] = "second",
            ["millisecond"] = "millisecond", ["ms"] = "millisecond",
        };

        private string DatePart(ScalarExpression e)
        {
            string name = e is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value
                        : e is StringLiteral s ? s.Value : Text(e);
            if (!DateParts.TryGetValue(name.Trim(), out var part)) throw new SqlError(155, "'" + name + "' is not a recognized datepart option.", 15);
            return "'" + part + "'";
        }

        private void ArgList(IList<ScalarExpression> args, bool all)
        {
            for (int i = 0; i < args.Count; i++)
            {
                if (i > 0) Out(", ");
                Emit(args[i]);
            }
        }

        private string Args(IList<ScalarExpression> args, int from = 0) => string.Join(", ", args.Skip(from).Select(a => Sub(a)));

        private void Function(FunctionCall fc)
        {
            string name = fc.FunctionName.Value.ToLowerInvariant();
            var a = fc.Parameters;
            if (fc.CallTarget != null)
            {
                var udf = UserFunction(fc);
                if (udf == null && IsXmlMethod(name) && !(fc.CallTarget is MultiPartIdentifierCallTarget mp && mp.MultiPartIdentifier.Count == 1 && IsSchema(mp.MultiPartIdentifier[0].Value)))
                {
                    XmlMethod(fc);
                    return;
                }
                // dbo.fn_x(...) and other user functions: the schema goes, the function is looked up by name
                Out(Ident(fc.FunctionName.Value) + "(" + UdfArgs(a, udf) + ")");
                return;
            }
            string over = fc.OverClause != null ? " " + Sub(fc.OverClause) : "";
            string distinct = fc.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
            switch (name)
            {
                case "isnull":
                    {
                        // ISNULL has its first argument's type: an integer or decimal keeps its type when the second
                        // argument is wider, which PostgreSQL's coalesce would widen to (Prelude.sql: tsql_isnull)
                        Need(a, 2, name);
                        var ta = TypeOf(a[0]);
                        var tb = TypeOf(a[1]);
                        bool widens = tb != null && (tb.Kind is SqlKind.Float or SqlKind.Real
                                          ? ta == null || ta.Kind is SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.Decimal or SqlKind.Money
                                          : tb.Kind is SqlKind.Decimal or SqlKind.Money or SqlKind.BigInt && (ta == null || ta.Kind is SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int));
                        Out((widens ? "tsql_isnull(" : "coalesce(") + Sub(a[0]) + ", " + Coerce(a[1], ta) + ")");
                        return;
                    }
                case "getdate": case "current_timestamp": Out("getdate()"); return;
                case "sysdatetime": case "sysdatetimeoffset": Out("sysdatetime()"); return;
                case "getutcdate": case "sysutcdatetime": Out("getutcdate()"); return;
                case "dateadd": Need(a, 3, name); Out("dateadd(" + DatePart(a[0]) + ", " + Sub(a[1]) + ", " + Sub(a[2]) + ")"); return;
                case "datediff": case "datediff_big": Need(a, 3, name); Out("datediff(" + DatePart(a[0]) + ", " + Sub(a[1]) + ", " + Sub(a[2]) + ")"); return;
                case "datepart":
                    {
                        Need(a, 2, name);
                        string part = DatePart(a[0]);
                        Out("datepart(" + part + ", " + Sub(a[1]) + (part == "'weekday'" || part == "'week'" ? ", " + _ctx.DateFirst : "") + ")");
                        return;
                    }
                case "datename": Need(a, 2, name); Out("datename(" + DatePart(a[0]) + ", " + Sub(a[1]) + ")"); return;
                case "year": case "month": case "day": Need(a, 1, name); Out("datepart('" + name + "', " + Sub(a[0]) + ")"); return;
                case "eomonth": Out("eomonth(" + Args(a) + ")"); return;
                case "count": Out("CAST(count(" + distinct + (a.Count == 0 ? "*" : Args(a)) + ")" + over + " AS integer)"); return;
                case "count_big": Out("count(" + distinct + (a.Count == 0 ? "*" : Args(a)) + ")" + over); return;
                case "len": Out("len(" + Args(a) + ")"); return;
                case "datalength": Out("datalength(" + Args(a) + ")"); return;
                case "charindex": Out("charindex(" + Args(a) + ")"); return;
                case "patindex": Out("patindex(" + Args(a) + ")"); return;
                case "substring": Need(a, 3, name); Out("\"substring\"(" + Args(a) + ")"); return;
                // PostgreSQL repeat yields an empty string for a negative count, whereas SQL
                // Server's REPLICATE returns NULL.
                case "replicate": Out("repeat(" + Args(a) + ")"); return;
                // A negative count gives an empty string here, whereas SQL Server's SPACE returns
                // NULL.
                case "space": Out("repeat(' ', " + Args(a) + ")"); return;
                // chr accepts codes above 255, whereas SQL Server's CHAR (unlike NCHAR) returns
                // NULL for a code outside 0 to 255.
                case "char": case "nchar": Out("chr(" + Args(a) + ")"); return;
                case "unicode": Out("ascii(" + Args(a) + ")"); return;
                case "log": Out(a.Count == 2 ? "log(" + Sub(a[1]) + ", " + Sub(a[0]) + ")" : "ln(" + Args(a) + ")"); return;
                case "log10": Out("log(" + Args(a) + ")"); return;
                // RAND drops its argument here, so RAND(seed) does not give the repeatable value
                // SQL Server returns for a given seed.
                case "rand": Out("random()"); return;
                case "newid": Out("gen_random_uuid()"); return;
                case "square": Out("power(" + Args(a) + ", 2)"); return;
                case "atn2": Out("atan2(" + Args(a) + ")"); return;
                // IDENT_CURRENT ignores its table name here and gives the same value as
                // SCOPE_IDENTITY, whereas SQL Server returns the last identity generated for that
                // table in any session and scope.
                case "scope_identity": case "ident_current": Out(IdentityLiteral()); return;
                case "db_name": Out(Values.Quote(_ctx.DatabaseName)); return;
                // DB_ID is fixed at 5 and ignores any database name, whereas SQL Server returns
                // the actual id of the current or named database.
                case "db_id": Out("5"); return;
                // These are fixed at 'dbo' here, whereas SQL Server reports the session's actual
                // user name or default schema.
                case "user_name": case "current_user": case "schema_name": Out("'dbo'"); return;
                // The login name is fixed at 'sa' here, whereas SQL Server returns the login of
                // the current session.
                case "suser_sname": case "suser_name": case "system_user": Out("'sa'"); return;
                // HOST_NAME is fixed at 'localhost' here, whereas SQL Server returns the
                // workstation name the client sent.
                case "host_name": Out("'localhost'"); return;
                // APP_NAME is always an empty string here, whereas SQL Server returns the
                // application name the client gave when connecting.
                case "app_name": Out("''"); return;
                case "object_id": Out("object_id(" + Args(a) + ")"); return;
                case "error_message": Out(_ctx.CaughtError == null ? "CAST(NULL AS text)" : Values.Quote(_ctx.CaughtError.Message)); return;
                case "error_number": Out(_ctx.CaughtError == null ? "CAST(NULL AS integer)" : _ctx.CaughtError.Number.ToString(CultureInfo.InvariantCulture)); return;
                case "error_severity": Out(_ctx.CaughtError == null ? "CAST(NULL AS integer)" : _ctx.CaughtError.Class.ToString(CultureInfo.InvariantCulture)); return;
                case "error_state": Out(_ctx.CaughtError == null ? "CAST(NULL AS integer)" : _ctx.CaughtError.State.ToString(CultureInfo.InvariantCulture)); return;
                case "error_line": Out(_ctx.CaughtError == null ? "CAST(NULL AS integer)" : _ctx.CaughtError.Line.ToString(CultureInfo.InvariantCulture)); return;
                case "error_procedure": Out(_ctx.CaughtError?.Procedure == null ? "CAST(NULL AS text)" : Values.Quote(_ctx.CaughtError.Procedure)); return;
                // XACT_STATE gives only 1 or 0 here, whereas SQL Server also returns -1 when the
                // open transaction can no longer be committed.
                case "xact_state": Out(_ctx.InTransaction ? "1" : "0"); return;
                case "str": Out("str(" + Args(a) + ")"); return;
                case "string_agg": Out("string_agg(" + Args(a) + ")"); return;
                default:
                    Out(name + "(" + distinct + (a.Count == 1 && a[0] is ColumnReferenceExpression w && w.ColumnType == ColumnType.Wildcard ? "*" : Args(a)) + ")" + over);
                    return;
            }
        }

        /// <summary>The user function a call names (dbo.fn_x(...)), or null.</summary>
        private FunctionInfo UserFunction(FunctionCall fc)
            => fc.CallTarget is MultiPartIdentifierCallTarget ? _ctx.Catalog.Function(fc.FunctionName.Value) : null;

        /// <summary>Arguments of a user function call, converted to the parameters' types as SQL Server converts them.</summary>
        private string UdfArgs(IList<ScalarExpression> args, FunctionInfo fi)
        {
            if (fi == null) return Args(args);
            if (args.Count > fi.Parameters.Count) throw new SqlError(8144, "Procedure or function " + fi.Name + " has too many arguments specified.");
            var list = new List<string>();
            for (int i = 0; i < args.Count; i++)
            {
                var p = fi.Parameters[i];
                var arg = args[i];
                if (Unparen(arg) is DefaultLiteral)
                {
                    if (p.Default == null) { list.Add("NULL"); continue; }
                    arg = p.Default;
                }
                list.Add(Capture(() => ConvertCore(p.Type, false, arg, "0")));
            }
            if (args.Count < fi.Parameters.Count) throw new SqlError(313, "An insufficient number of arguments were supplied for the procedure or function " + fi.Name + ".");
            return string.Join(", ", list);
        }

        /// <summary>A PostgreSQL expression converted to a SQL Server type as an assignment converts it
        /// (variables of compiled functions, xml values, inserted rows).</summary>
        public static string AssignPg(string e, SqlType t)
        {
            switch (t.Kind)
            {
                case SqlKind.VarChar: case SqlKind.NVarChar: case SqlKind.Xml:
                    return t.Length > 0 ? "left(tsql_tostr(" + e + ", 0), " + t.Length + ")" : "tsql_tostr(" + e + ", 0)";
                case SqlKind.TinyInt: case SqlKind.SmallInt: case SqlKind.Int: case SqlKind.BigInt:
                    return "CAST(tsql_toint(" + e + ") AS " + PgTypes.ToPg(t) + ")";
                case SqlKind.Bit:
                    return "tsql_tobit(" + e + ")";
                case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.DateTimeOffset:
                    return "CAST(tsql_todatetime(" + e + ", 0) AS " + PgTypes.ToPg(t) + ")";
                case SqlKind.Date:
                    return "CAST(tsql_todatetime(" + e + ", 0) AS date)";
                default:
                    return "CAST(" + e + " AS " + PgTypes.ToPg(t) + ")";
            }
        }

        private static void Need(IList<ScalarExpression> a, int n, string name)
        {
            if (a.Count < n) throw new SqlError(174, "The " + name + " function requires " + n + " argument(s).", 15);
        }

        private void Parameterless(ParameterlessCall pc)
        {
            switch (pc.ParameterlessCallType)
            {
                case ParameterlessCallType.CurrentTimestamp: Out("getdate()"); return;
                // The user is fixed at 'dbo' and SYSTEM_USER at 'sa' here, whereas SQL Server
                // returns the names of the session's actual user and login.
                case ParameterlessCallType.CurrentUser: case ParameterlessCallType.SessionUser: case ParameterlessCallType.User: Out("'dbo'"); return;
                case ParameterlessCallType.SystemUser: Out("'sa'"); return;
                default: EmitDefault(pc); return;
            }
        }

        /// <summary>CONVERT(type, x[, style]) and CAST(x AS type), with SQL Server's conversion rules.</summary>
        private void Convert(DataTypeReference dtr, ScalarExpression x, ScalarExpression styleExpr)
            => ConvertCore(SqlType.Parse(Text(dtr)), dtr is SqlDataTypeReference sd && IsFixedChar(sd), x, styleExpr == null ? "0" : Sub(styleExpr));

        private void ConvertCore(SqlType target, bool fixedChar, ScalarExpression x, string style)
        {
            string arg = Sub(x);
            var source = TypeOf(x);
            switch (target.Kind)
            {
                case SqlKind.VarChar: case SqlKind.NVarChar:
                    {
                        string s = source != null && source.IsString ? arg : "tsql_tostr(" + arg + ", " + style + ")";
                        if (target.Length > 0)
                            s = fixedChar ? "rpad(" + s + ", " + target.Length + ")" : "left(" + s + ", " + target.Length + ")";
                        else if (source != null && !source.IsString) s = "CAST(" + s + " AS text)";
                        Out(s);
                        return;
                    }
                case SqlKind.Xml:
                    Out("CAST(" + arg + " AS text)");
                    return;
                case SqlKind.TinyInt: case SqlKind.SmallInt: case SqlKind.Int: case SqlKind.BigInt:
                    Out("CAST(tsql_toint(" + arg + ") AS " + PgTypes.ToPg(target) + ")");
                    return;
                case SqlKind.Decimal: case SqlKind.Money:
                    Out("CAST(" + (source != null && source.IsString ? "tsql_tonum(" + arg + ")" : arg) + " AS " + PgTypes.ToPg(target) + ")");
                    return;
                case SqlKind.Real: case SqlKind.Float:
                    Out("CAST(" + (source != null && source.IsString ? "tsql_tonum(" + arg + ")" : arg) + " AS " + PgTypes.ToPg(target) + ")");
                    return;
                case SqlKind.Bit:
                    Out("tsql_tobit(" + arg + ")");
                    return;
                case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.DateTimeOffset:
                    Out("CAST(tsql_todatetime(" + arg + ", " + style + ") AS " + PgTypes.ToPg(target) + ")");
                    return;
                case SqlKind.Date:
                    Out("CAST(tsql_todatetime(" + arg + ", " + style + ") AS date)");
                    return;
                case SqlKind.Time:
                    Out("CAST(tsql_todatetime(" + arg + ", " + style + ") AS time)");
                    return;
                case SqlKind.VarBinary when source != null && source.IsString:
                    Out("tsql_tobin(" + arg + ", " + style + ")");
                    return;
                default:
                    Out("CAST(" + arg + " AS " + PgTypes.ToPg(target, fixedChar) + ")");
                    return;
            }
        }

        private void Binary(BinaryExpression be)
        {
            string op = be.BinaryExpressionType switch
            {
                BinaryExpressionType.Add => "+", BinaryExpressionType.Subtract => "-", BinaryExpressionType.Multiply => "*",
                BinaryExpressionType.Divide => "/", BinaryExpressionType.Modulo => "%", BinaryExpressionType.BitwiseAnd => "&",
                BinaryExpressionType.BitwiseOr => "|", BinaryExpressionType.BitwiseXor => "#", _ => "+"
            };
            if (be.BinaryExpressionType == BinaryExpressionType.Add)
            {
                var lt = TypeOf(be.FirstExpression);
                var rt = TypeOf(be.SecondExpression);
                bool ls = lt != null && lt.IsString, rs = rt != null && rt.IsString;
                bool ln = lt != null && (lt.IsNumeric || lt.IsDate), rn = rt != null && (rt.IsNumeric || rt.IsDate);
                if ((ls && !rn) || (rs && !ln))
                {
                    // string + string is concatenation
                    Out("(" + StrArg(be.FirstExpression, lt) + " || " + StrArg(be.SecondExpression, rt) + ")");
                    return;
                }
            }
            Out("(" + Sub(be.FirstExpression) + " " + op + " " + Sub(be.SecondExpression) + ")");
        }

        private string StrArg(ScalarExpression e, SqlType t)
        {
            string s = Sub(e);
            if (t == null && Unparen(e) is NullLiteral) return "CAST(NULL AS text)";
            return t == null || t.IsString ? s : "CAST(" + s + " AS text)";
        }

        private void Like(LikePredicate lp)
        {
            var lt = TypeOf(lp.FirstExpression);
            string left = lt != null && !lt.IsString ? "tsql_tostr(" + Sub(lp.FirstExpression) + ", 0)" : Sub(lp.FirstExpression);
            if (Unparen(lp.SecondExpression) is StringLiteral pat && lp.EscapeExpression == null && pat.Value.Contains('['))
            {
                // [..] character classes: SIMILAR TO knows them, LIKE does not
                Out("(lower(" + left + ")" + (lp.NotDefined ? " NOT" : "") + " SIMILAR TO " + Values.Quote(LikeToSimilar(pat.Value.ToLowerInvariant())) + ")");
                return;
            }
            Out(left + (lp.NotDefined ? " NOT ILIKE " : " ILIKE ") + Sub(lp.SecondExpression));
            if (lp.EscapeExpression != null) Out(" ESCAPE " + Sub(lp.EscapeExpression));
        }

        private static string LikeToSimilar(string p)
        {
            var sb = new StringBuilder();
            bool inClass = false;
            foreach (char c in p)
            {
                if (inClass) { sb.Append(c); if (c == ']') inClass = false; continue; }
                switch (c)
                {
                    case '[': inClass = true; sb.Append(c); break;
                    case '|': case '*': case '+': case '?': case '{': case '}': case '(': case ')': case '\\':
                        sb.Append('\\').Append(c); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private void SearchedCase(SearchedCaseExpression sc)
        {
            var t = CaseType(sc.WhenClauses.Select(w => w.ThenExpression).Append(sc.ElseExpression));
            Out("CASE");
            foreach (var w in sc.WhenClauses) { Out(" WHEN "); Emit(w.WhenExpression); Out(" THEN " + Coerce(w.ThenExpression, t)); }
            if (sc.ElseExpression != null) Out(" ELSE " + Coerce(sc.ElseExpression, t));
            Out(" END");
        }

        private void SimpleCase(SimpleCaseExpression sc)
        {
            var t = CaseType(sc.WhenClauses.Select(w => w.ThenExpression).Append(sc.ElseExpression));
            Out("CASE ");
            Emit(sc.InputExpression);
            foreach (var w in sc.WhenClauses) { Out(" WHEN "); Emit(w.WhenExpression); Out(" THEN " + Coerce(w.ThenExpression, t)); }
            if (sc.ElseExpression != null) Out(" ELSE " + Coerce(sc.ElseExpression, t));
            Out(" END");
        }

        private SqlType CaseType(IEnumerable<ScalarExpression> branches)
        {
            SqlType best = null;
            foreach (var b in branches)
            {
                if (b == null) continue;
                var t = TypeOf(b);
                if (t == null) continue;
                if (best == null || Rank(t) > Rank(best)) best = t;
            }
            return best;
        }

        /// <summary>An expression converted to the given type as SQL Server converts it implicitly
        /// (ISNULL's second argument, CASE branches, inserted and assigned values).</summary>
        private string Coerce(ScalarExpression e, SqlType target)
        {
            var inner = Unparen(e);
            if (target == null || inner is NullLiteral) return Sub(e);
            var source = TypeOf(e);
            if (target.Kind == SqlKind.Bit)
            {
                if (inner is IntegerLiteral il) return il.Value == "0" ? "false" : "true";
                if (source != null && source.IsNumeric && source.Kind != SqlKind.Bit) return "((" + Sub(e) + ") <> 0)";
                return Sub(e);
            }
            if (target.IsNumeric)
            {
                if (inner is StringLiteral sl)
                {
                    string v = sl.Value.Trim();
                    if (v.Length == 0) return "0";
                    return Sub(e);
                }
                if (source != null && source.IsString)
                    return target.Kind is SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt or SqlKind.Float or SqlKind.Real
                        ? AssignPg(Sub(e), target) : "tsql_tonum(" + Sub(e) + ")";
                if (source != null && source.Kind == SqlKind.Bit) return "CAST(" + Sub(e) + " AS integer)";
                return Sub(e);
            }
            if (target.IsString)
            {
                if (source != null && !source.IsString) return "tsql_tostr(" + Sub(e) + ", 0)";
                return Sub(e);
            }
            if (target.IsDate)
            {
                if (inner is StringLiteral sd) return sd.Value.Trim().Length == 0 ? "CAST('1900-01-01' AS timestamp)" : "CAST(" + Sub(e) + " AS timestamp)";
                if (source != null && source.IsString) return "tsql_todatetime(" + Sub(e) + ", 0)";
                return Sub(e);
            }
            return Sub(e);
        }

        /// <summary>A comparison of a string literal with a number or a date compares the literal converted to
        /// the other side's type ('' is 0 or 1900-01-01).</summary>
        private void Comparison(BooleanComparisonExpression bc)
        {
            string op = bc.ComparisonType switch
            {
                BooleanComparisonType.Equals => "=", BooleanComparisonType.NotEqualToBrackets => "<>", BooleanComparisonType.NotEqualToExclamation => "<>",
                BooleanComparisonType.GreaterThan => ">", BooleanComparisonType.LessThan => "<", BooleanComparisonType.GreaterThanOrEqualTo => ">=",
                BooleanComparisonType.LessThanOrEqualTo => "<=", BooleanComparisonType.NotLessThan => ">=", BooleanComparisonType.NotGreaterThan => "<=",
                _ => null
            };
            if (op == null) { EmitDefault(bc); return; }
            Out(LiteralSide(bc.FirstExpression, bc.SecondExpression) + " " + op + " " + LiteralSide(bc.SecondExpression, bc.FirstExpression));
        }

        /// <summary>x [NOT] BETWEEN a AND b: string bounds convert to x's type as in comparisons.</summary>
        private void Between(BooleanTernaryExpression bt)
        {
            Out(Sub(bt.FirstExpression) + (bt.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ")
                + LiteralSide(bt.SecondExpression, bt.FirstExpression) + " AND " + LiteralSide(bt.ThirdExpression, bt.FirstExpression));
        }

        private string LiteralSide(ScalarExpression e, ScalarExpression other)
        {
            // a string literal, or a string variable whose value is put into the statement as a literal
            var inner = Unparen(e);
            bool literal = inner is StringLiteral
                || (inner is VariableReference v && _ctx.VariableSql(v.Name) == null && _ctx.TryGetVariable(v.Name, out var vt, out _) && vt != null && vt.IsString);
            if (!literal) return Sub(e);
            var t = TypeOf(other);
            return t != null && !ReferenceEquals(t, StringLiteralType) && (t.IsDate || (t.IsNumeric && t.Kind != SqlKind.Bit)) ? Coerce(e, t) : Sub(e);
        }

        /// <summary>The column types of a UNION/EXCEPT/INTERSECT: per column the type of highest precedence among
        /// its branches, or null where the translator cannot tell.</summary>
        private List<SqlType> SetTypes(QueryExpression q)
        {
            var leaves = new List<QuerySpecification>();
            void Collect(QueryExpression x)
            {
                switch (x)
                {
                    case QueryParenthesisExpression p: Collect(p.QueryExpression); break;
                    case BinaryQueryExpression b: Collect(b.FirstQueryExpression); Collect(b.SecondQueryExpression); break;
                    case QuerySpecification qs: leaves.Add(qs); break;
                }
            }
            Collect(q);
            var types = new List<SqlType>();
            var outer = _scope;
            try
            {
                foreach (var leaf in leaves)
                {
                    if (leaf.SelectElements.Any(e => !(e is SelectScalarExpression))) return null;
                    _scope = BuildScope(leaf.FromClause, outer);
                    for (int i = 0; i < leaf.SelectElements.Count; i++)
                    {
                        var t = TypeOf(((SelectScalarExpression)leaf.SelectElements[i]).Expression);
                        if (i >= types.Count) types.Add(t);
                        else if (t != null && (types[i] == null || Rank(t) > Rank(types[i]))) types[i] = t;
                    }
                }
            }
            finally { _scope = outer; }
            return types;
        }

        /// <summary>A set operation's branch item converted to the column's type where PostgreSQL would not
        /// (strings to numbers and dates, bit to numbers), or null when it is emitted as it is.</summary>
        private string SetItem(ScalarExpression e, List<SqlType> types, int i)
        {
            if (types == null || i >= types.Count || types[i] == null) return null;
            var target = types[i];
            if (!(target.IsNumeric || target.IsDate) || target.Kind == SqlKind.Bit) return null;
            var t = TypeOf(e);
            if (t == null) return null;
            if (Unparen(e) is StringLiteral || t.Kind == SqlKind.Bit) return Coerce(e, target);
            return t.IsString ? AssignPg(Sub(e), target) : null;
        }

        /// <summary>SQL Server's data type precedence: the higher one wins in an expression of mixed types.</summary>
        private static int Rank(SqlType t)
        {
            if (ReferenceEquals(t, StringLiteralType)) return 0;
            return t.Kind switch
            {
                SqlKind.Xml => 20, SqlKind.DateTimeOffset => 19, SqlKind.DateTime2 => 18, SqlKind.DateTime => 17, SqlKind.Date => 16,
                SqlKind.Time => 15, SqlKind.Float => 14, SqlKind.Real => 13, SqlKind.Decimal => 12, SqlKind.Money => 11,
                SqlKind.BigInt => 10, SqlKind.Int => 9, SqlKind.SmallInt => 8, SqlKind.TinyInt => 7, SqlKind.Bit => 6,
                SqlKind.Guid => 5, SqlKind.NVarChar => 4, SqlKind.VarChar => 3, SqlKind.VarBinary => 2, _ => 1
            };
        }
    }
}
