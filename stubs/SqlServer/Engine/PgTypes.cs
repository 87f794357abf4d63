// Stand-in for SQL Server: how SQL Server types are held in PostgreSQL and described back to the client.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn.Engine
{
    /// <summary>
    /// Unlike SQL Server, tinyint is held as smallint with no 0 to 255 limit, datetime keeps whole
    /// milliseconds instead of rounding to 1/300 second, and datetime2 keeps at most six fractional
    /// digits, not seven.
    /// </summary>
    public static class PgTypes
    {
        /// <summary>The PostgreSQL type that holds a SQL Server type.</summary>
        public static string ToPg(SqlType t, bool fixedChar = false) => t.Kind switch
        {
            SqlKind.Bit => "boolean",
            SqlKind.TinyInt or SqlKind.SmallInt => "smallint",
            SqlKind.Int => "integer",
            SqlKind.BigInt => "bigint",
            SqlKind.Decimal => "numeric(" + t.Precision + "," + t.Scale + ")",
            SqlKind.Money => "numeric(" + t.Precision + ",4)",
            SqlKind.Real => "real",
            SqlKind.Float => "double precision",
            SqlKind.DateTime => "timestamp(3)",
            SqlKind.DateTime2 => "timestamp(" + Math.Min((int)t.Scale, 6) + ")",
            SqlKind.DateTimeOffset => "timestamptz",
            SqlKind.Date => "date",
            SqlKind.Time => "time",
            SqlKind.Guid => "uuid",
            SqlKind.VarBinary => "bytea",
            SqlKind.Xml => "text",
            _ => t.Length < 0 ? "text" : (fixedChar ? "char(" : "varchar(") + t.Length + ")"
        };

        private static readonly Regex Args = new Regex(@"\((\d+)(?:,\s*(\d+))?\)");

        /// <summary>Maps format_type() output or a reader's data type name to the SQL Server type.</summary>
        public static SqlType FromPgTypeName(string name)
        {
            name = name.ToLowerInvariant();
            var m = Args.Match(name);
            int a1 = m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : -1;
            int a2 = m.Success && m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : -1;
            string bare = m.Success ? name.Remove(m.Index, m.Length) : name;
            bare = bare.Replace("  ", " ").Trim();
            switch (bare)
            {
                case "boolean": return new SqlType(SqlKind.Bit);
                case "smallint": return new SqlType(SqlKind.SmallInt);
                case "integer": return new SqlType(SqlKind.Int);
                case "bigint": return new SqlType(SqlKind.BigInt);
                case "numeric":
                    return a1 > 0 ? SqlType.Of(SqlKind.Decimal, -1, (byte)Math.Min(a1, 38), (byte)Math.Max(a2, 0)) : SqlType.Of(SqlKind.Decimal, -1, 0, 255);
                case "real": return new SqlType(SqlKind.Real);
                case "double precision": return new SqlType(SqlKind.Float);
                case "timestamp without time zone": case "timestamp": return new SqlType(SqlKind.DateTime);
                // A timestamptz column is described as datetime, not datetimeoffset as SQL Server
                // would describe it.
                case "timestamp with time zone": case "timestamptz": return new SqlType(SqlKind.DateTime);
                case "date": return new SqlType(SqlKind.Date);
                case "time without time zone": case "time": return SqlType.Of(SqlKind.Time, -1, 16, 7);
                case "uuid": return new SqlType(SqlKind.Guid);
                case "bytea": return SqlType.Of(SqlKind.VarBinary, -1);
                case "character varying": case "varchar": case "character": case "bpchar": case "char":
                    return SqlType.Of(SqlKind.VarChar, a1 > 0 ? a1 : -1);
                default: return SqlType.Of(SqlKind.NVarChar, -1);
            }
        }
    }
}
