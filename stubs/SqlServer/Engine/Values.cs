// Stand-in for SQL Server: conversions of values between the client's types, PostgreSQL's and SQL text.
using System;
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn.Tds;
using SqlServerStandIn.Translate;

namespace SqlServerStandIn.Engine
{
    /// <summary>
    /// Converts values between the PostgreSQL driver's types, SQL Server variable types and
    /// PostgreSQL literal text inlined into translated statements, with FromPg normalizing driver
    /// values first in both ConvertTo and Literal. Evaluate reads literals and declared variables
    /// without a query, and Compound applies compound assignments on decimals, or joins text for +=
    /// with a string.
    /// </summary>
    public static class Values
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object FromPg(object v) => v switch
        {
            DBNull => null,
            DateOnly d => d.ToDateTime(TimeOnly.MinValue),
            TimeOnly t => t.ToTimeSpan(),
            DateTimeOffset o => o.LocalDateTime,
            _ => v
        };

        /// <summary>Converts a value as SQL Server converts it on assignment to a variable or parameter of that type.</summary>
        public static object ConvertTo(object v, SqlType t)
        {
            v = FromPg(v);
            if (v == null || t == null) return v;
            switch (t.Kind)
            {
                case SqlKind.VarChar: case SqlKind.NVarChar: case SqlKind.Xml:
                    {
                        string s = v is DateTime dt ? dt.ToString(dt.TimeOfDay == TimeSpan.Zero && dt.Millisecond == 0 ? "MMM d yyyy h:mmtt" : "MMM d yyyy h:mmtt", Inv) : TdsTypes.ToText(v);
                        return t.Length > 0 && s.Length > t.Length ? s.Substring(0, t.Length) : s;
                    }
                case SqlKind.Bit:
                    if (v is bool) return v;
                    if (v is string bs) return bs.Trim() == "1" || bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                    return Convert.ToDecimal(v, Inv) != 0;
                // TinyInt and SmallInt are not range-checked and come back as int here, whereas
                // SQL Server raises an arithmetic overflow error for, say, 300 assigned to a
                // tinyint.
                case SqlKind.TinyInt: case SqlKind.SmallInt: case SqlKind.Int:
                    if (v is bool b1) return b1 ? 1 : 0;
                    if (v is string s1) return int.Parse(s1.Trim(), NumberStyles.Integer, Inv);
                    return (int)decimal.Truncate(Convert.ToDecimal(v, Inv));
                case SqlKind.BigInt:
                    if (v is bool b2) return b2 ? 1L : 0L;
                    if (v is string s2) return long.Parse(s2.Trim(), NumberStyles.Integer, Inv);
                    return (long)decimal.Truncate(Convert.ToDecimal(v, Inv));
                case SqlKind.Decimal: case SqlKind.Money:
                    {
                        if (v is bool b3) return b3 ? 1m : 0m;
                        decimal d = v is string s3 ? decimal.Parse(s3.Trim(), NumberStyles.Float, Inv) : Convert.ToDecimal(v, Inv);
                        return t.Scale <= 28 ? Math.Round(d, t.Scale, MidpointRounding.AwayFromZero) : d;
                    }
                case SqlKind.Real: case SqlKind.Float:
                    // Real is kept as a double here, while SQL Server's real is a 4-byte float
                    // that drops digits beyond single precision.
                    return v is string s4 ? double.Parse(s4.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);
                case SqlKind.DateTime: case SqlKind.DateTime2: case SqlKind.Date: case SqlKind.DateTimeOffset:
                    {
                        var dt = v is string s5 ? Dates.Parse(s5) : TdsTypes.ToDateTime(v);
                        // A datetime is not rounded to SQL Server's 1/300-second steps here, and a
                        // datetimeoffset loses its offset and comes back as a plain DateTime.
                        return t.Kind == SqlKind.Date ? dt.Date : dt;
                    }
                case SqlKind.Time:
                    return v is TimeSpan ? v : v is string s6 ? TimeSpan.Parse(s6, Inv) : TdsTypes.ToDateTime(v).TimeOfDay;
                case SqlKind.Guid:
                    return v is Guid ? v : Guid.Parse(v.ToString());
                case SqlKind.VarBinary:
                    return v is byte[] ? v : Encoding.UTF8.GetBytes(v.ToString());
            }
            return v;
        }

        /// <summary>The value of a literal or variable without a trip to PostgreSQL; throws for anything else.</summary>
        public static object Evaluate(ITranslateContext ctx, ScalarExpression e)
        {
            switch (e)
            {
                case IntegerLiteral i: return long.TryParse(i.Value, NumberStyles.Integer, Inv, out var l) ? (l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l) : decimal.Parse(i.Value, Inv);
                case NumericLiteral n: return decimal.Parse(n.Value, NumberStyles.Float, Inv);
                case StringLiteral s: return s.Value;
                case NullLiteral _: return null;
                case VariableReference v:
                    if (ctx.TryGetVariable(v.Name, out _, out var value)) return value;
                    throw new SqlError(137, "Must declare the scalar variable \"" + v.Name + "\".", 15);
                default: throw new SqlError(40000, "not a constant");
            }
        }

        public static object Compound(AssignmentKind kind, object current, object value)
        {
            if (current == null || value == null) return null;
            if (kind == AssignmentKind.AddEquals && (current is string || value is string)) return TdsTypes.ToText(current) + TdsTypes.ToText(value);
            decimal a = Convert.ToDecimal(current, Inv), b = Convert.ToDecimal(value, Inv);
            return kind switch
            {
                AssignmentKind.AddEquals => a + b,
                AssignmentKind.SubtractEquals => a - b,
                AssignmentKind.MultiplyEquals => a * b,
                AssignmentKind.DivideEquals => a / b,
                AssignmentKind.ModEquals => a % b,
                _ => value
            };
        }

        /// <summary>The PostgreSQL text of a value of the given type (parameters are inlined as literals, so that
        /// PostgreSQL types them from their context as SQL Server converts them implicitly).</summary>
        public static string Literal(SqlType t, object v)
        {
            v = FromPg(v);
            if (v == null)
            {
                if (t == null || t.IsString) return "NULL";
                return "CAST(NULL AS " + PgTypes.ToPg(t) + ")";
            }
            switch (v)
            {
                case string s: return Quote(s);
                case bool b: return b ? "true" : "false";
                case int or long or short or byte:
                    {
                        string s = Convert.ToString(v, Inv);
                        return s.StartsWith("-") ? "(" + s + ")" : s;
                    }
                case decimal d:
                    {
                        string s = d.ToString(Inv);
                        if (!s.Contains('.')) s += ".0";
                        if (t != null && t.Kind == SqlKind.Decimal && t.Scale <= 38) s = "CAST(" + s + " AS numeric(" + Math.Max((int)t.Precision, 1) + "," + t.Scale + "))";
                        return s.StartsWith("-") ? "(" + s + ")" : s;
                    }
                case double or float:
                    return "CAST('" + Convert.ToDouble(v, Inv).ToString("R", Inv) + "' AS double precision)";
                case DateTime dt:
                    if (t != null && t.Kind == SqlKind.Date) return "CAST('" + dt.ToString("yyyy-MM-dd", Inv) + "' AS date)";
                    return "CAST('" + dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv) + "' AS timestamp" + (t != null && t.Kind == SqlKind.DateTime ? "(3)" : "") + ")";
                case TimeSpan ts: return "CAST('" + ts.ToString("c", Inv) + "' AS time)";
                case Guid g: return "CAST('" + g.ToString("D") + "' AS uuid)";
                case byte[] bytes: return "'\\x" + Convert.ToHexString(bytes) + "'::bytea";
                default: return Quote(TdsTypes.ToText(v));
            }
        }

        public static string Quote(string s) => "'" + s.Replace("'", "''").Replace("\0", "") + "'";
    }

    public static class Dates
    {
        private static readonly string[] Formats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss",
            "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy-M-d", "yyyy-M-d H:m:s", "yyyy/M/d", "yyyy/M/d H:m:s", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy.MM.dd"
        };

        public static DateTime Parse(string s)
        {
            s = s.Trim();
            if (DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
