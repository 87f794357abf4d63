// Stand-in for SQL Server: TDS data types, column metadata, value encoding and decoding.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn.Tds
{
    public enum SqlKind { Null, Bit, TinyInt, SmallInt, Int, BigInt, Decimal, Money, Real, Float, DateTime, Date, Time, DateTime2, DateTimeOffset, NVarChar, VarChar, VarBinary, Guid, Xml }

    /// <summary>The SQL Server type of a column, parameter or variable.</summary>
    public sealed class SqlType
    {
        public SqlKind Kind;
        public int Length = -1;      // characters or bytes; -1 = max
        public byte Precision = 18;
        public byte Scale;

        public SqlType(SqlKind kind) { Kind = kind; }
        public static SqlType Of(SqlKind kind, int length = -1, byte precision = 18, byte scale = 0)
            => new SqlType(kind) { Length = length, Precision = precision, Scale = scale };

        public bool IsString => Kind == SqlKind.NVarChar || Kind == SqlKind.VarChar || Kind == SqlKind.Xml;
        public bool IsNumeric => Kind is SqlKind.Bit or SqlKind.TinyInt or SqlKind.SmallInt or SqlKind.Int or SqlKind.BigInt or SqlKind.Decimal or SqlKind.Money or SqlKind.Real or SqlKind.Float;
        public bool IsDate => Kind is SqlKind.DateTime or SqlKind.Date or SqlKind.DateTime2 or SqlKind.DateTimeOffset or SqlKind.Time;

        /// <summary>Parses a T-SQL type name such as "nvarchar(4000)" or "decimal(18,2)".</summary>
        public static SqlType Parse(string text)
        {
            text = text.Trim().ToLowerInvariant().Replace("[", "").Replace("]", "");
            string name = text, args = null;
            int p = text.IndexOf('(');
            if (p >= 0) { name = text.Substring(0, p).Trim(); args = text.Substring(p + 1).TrimEnd(')', ' '); }
            var parts = args == null ? new string[0] : args.Split(',');
            int Arg(int i, int def) => i < parts.Length && int.TryParse(parts[i].Trim(), out var v) ? v : (i < parts.Length && parts[i].Trim() == "max" ? -1 : def);
            switch (name)
            {
                case "bit": return new SqlType(SqlKind.Bit);
                case "tinyint": return new SqlType(SqlKind.TinyInt);
                case "smallint": return new SqlType(SqlKind.SmallInt);
                case "int": return new SqlType(SqlKind.Int);
                case "bigint": return new SqlType(SqlKind.BigInt);
                case "decimal": case "numeric": return Of(SqlKind.Decimal, -1, (byte)Arg(0, 18), (byte)Arg(1, 0));
                case "money": return Of(SqlKind.Money, -1, 19, 4);
                // smallmoney becomes the same 8-byte money type as money, and smalldatetime below
                // becomes the same 8-byte datetime, where SQL Server keeps both as 4-byte types
                // with narrower ranges, smalldatetime also rounding to the minute.
                case "smallmoney": return Of(SqlKind.Money, -1, 10, 4);
                case "real": return new SqlType(SqlKind.Real);
                case "float": return Arg(0, 53) <= 24 ? new SqlType(SqlKind.Real) : new SqlType(SqlKind.Float);
                case "datetime": case "smalldatetime": return new SqlType(SqlKind.DateTime);
                case "datetime2": return Of(SqlKind.DateTime2, -1, 27, (byte)Arg(0, 7));
                case "datetimeoffset": return Of(SqlKind.DateTimeOffset, -1, 34, (byte)Arg(0, 7));
                case "date": return new SqlType(SqlKind.Date);
                case "time": return Of(SqlKind.Time, -1, 16, (byte)Arg(0, 7));
                // char and nchar map to the variable-length kinds, while SQL Server's char and
                // nchar are fixed-length and pad with spaces.
                case "char": case "varchar": return Of(SqlKind.VarChar, Arg(0, name == "char" && args == null ? 1 : 8000));
                case "nchar": case "nvarchar": case "sysname": return Of(SqlKind.NVarChar, name == "sysname" ? 128 : Arg(0, name == "nchar" && args == null ? 1 : 4000));
                case "text": return Of(SqlKind.VarChar, -1);
                case "ntext": return Of(SqlKind.NVarChar, -1);
                case "xml": return Of(SqlKind.Xml, -1);
                // timestamp and rowversion become varbinary(8000) rather than SQL Server's 8-byte
                // binary row version.
                case "binary": case "varbinary": case "timestamp": case "rowversion": return Of(SqlKind.VarBinary, Arg(0, 8000));
                case "image": return Of(SqlKind.VarBinary, -1);
                case "uniqueidentifier": return new SqlType(SqlKind.Guid);
                // Any other name, including real types such as sql_variant or hierarchyid, becomes
                // nvarchar(max), where SQL Server rejects a type name it does not know.
                default: return Of(SqlKind.NVarChar, -1);
            }
        }
    }

    /// <summary>The rows of a table-valued parameter (SqlDbType.Structured) as the client sent them.</summary>
    public sealed class TableValue
    {
        public string TypeName;
        public List<bool> Sent;              // per column of the table type: whether values are sent for it
        public readonly List<object[]> Rows = new List<object[]>();
    }

    /// <summary>One result column as it is described to the client.</summary>
    public sealed class TdsColumn
    {
        public string Name;
        public SqlType Type;
    }

    public static class TdsTypes
    {
        /// <summary>Chinese_PRC_CI_AS: LCID 0x0804, case-insensitive, accent-sensitive.</summary>
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        static TdsTypes() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public static Encoding EncodingOf(byte[] collation)
        {
            int lcid = collation == null || collation.Length < 4 ? 0x0804 : (collation[0] | collation[1] << 8 | (collation[2] & 0x0F) << 16);
            int sortId = collation == null || collation.Length < 5 ? 0 : collation[4];
            // Only a zero sort id with one of four Chinese, Japanese or Korean locale groups picks
            // another code page; every other locale and every SQL sort order decode as code page
            // 1252, where SQL Server maps each collation to its own code page, such as 1251 for
            // Cyrillic.
            int cp = 1252;
            if (sortId == 0)
            {
                switch (lcid & 0xFFFF)
                {
                    case 0x0804: case 0x1004: cp = 936; break;
                    case 0x0404: case 0x0C04: case 0x1404: cp = 950; break;
                    case 0x0411: cp = 932; break;
                    case 0x0412: cp = 949; break;
                }
            }
            return Encoding.GetEncoding(cp);
        }

        // ---- metadata ----------------------------------------------------------------------------------

        public static void WriteTypeInfo(TdsWriter w, SqlType t)
        {
            switch (t.Kind)
            {
                case SqlKind.Bit: w.Byte(0x68); w.Byte(1); break;
                case SqlKind.TinyInt: w.Byte(0x26); w.Byte(1); break;
                case SqlKind.SmallInt: w.Byte(0x26); w.Byte(2); break;
                case SqlKind.Int: w.Byte(0x26); w.Byte(4); break;
                case SqlKind.BigInt: w.Byte(0x26); w.Byte(8); break;
                case SqlKind.Real: w.Byte(0x6D); w.Byte(4); break;
                case SqlKind.Float: w.Byte(0x6D); w.Byte(8); break;
                case SqlKind.Money: w.Byte(0x6E); w.Byte(8); break;
                case SqlKind.Decimal: w.Byte(0x6C); w.Byte(DecimalBytes(t.Precision)); w.Byte(t.Precision); w.Byte(t.Scale); break;
                case SqlKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case SqlKind.Date: w.Byte(0x28); break;
                case SqlKind.Time: w.Byte(0x29); w.Byte(t.Scale); break;
                case SqlKind.DateTime2: w.Byte(0x2A); w.Byte(t.Scale); break;
                case SqlKind.DateTimeOffset: w.Byte(0x2B); w.Byte(t.Scale); break;
                case SqlKind.Guid: w.Byte(0x24); w.Byte(16); break;
                case SqlKind.VarBinary:
                    w.Byte(0xA5); w.UShort(t.Length < 0 || t.Length > 8000 ? 0xFFFF : t.Length); break;
                default: // all strings go out as nvarchar
                    // This includes varchar and xml, so clients see nvarchar columns where SQL
                    // Server would send varchar in its collation or the XML type.
                    w.Byte(0xE7); w.UShort(t.Length < 0 || t.Length > 4000 ? 0xFFFF : Math.Max(t.Length, 1) * 2); w.Bytes(Collation); break;
            }
        }

        private static byte DecimalBytes(byte precision) => (byte)(precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);

        public static void WriteColMetadata(TdsWriter w, IList<TdsColumn> cols)
        {
            w.Byte(0x81);
            w.UShort(cols.Count);
            foreach (var c in cols)
            {
                w.UInt(0);          // user type
                // Every column is reported nullable, even one declared NOT NULL, and never as
                // identity or computed, which SQL Server does report.
                w.UShort(0x0009);   // nullable, updateable unknown
                WriteTypeInfo(w, c.Type);
                w.BVarChar(c.Name ?? "");
            }
        }

        // ---- values --------------------------------------------------------------------------------------

        public static void WriteValue(TdsWriter w, SqlType t, object v)
        {
            if (v is DBNull) v = null;
            switch (t.Kind)
            {
                case SqlKind.Bit:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(1); w.Byte(Convert.ToBoolean(v, CultureInfo.InvariantCulture) ? 1 : 0); return;
                case SqlKind.TinyInt:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(1); w.Byte(Convert.ToByte(v, CultureInfo.InvariantCulture)); return;
                case SqlKind.SmallInt:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(2); w.UShort((ushort)Convert.ToInt16(v, CultureInfo.InvariantCulture)); return;
                case SqlKind.Int:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(4); w.Int(Convert.ToInt32(v is bool b1 ? (b1 ? 1 : 0) : v, CultureInfo.InvariantCulture)); return;
                case SqlKind.BigInt:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(8); w.Long(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
                case SqlKind.Real:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v, CultureInfo.InvariantCulture))); return;
                case SqlKind.Float:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); return;
                case SqlKind.Money:
                    {
                        if (v == null) { w.Byte(0); return; }
                        long m = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m);
                        w.Byte(8); w.Int((int)(m >> 32)); w.UInt((uint)(m & 0xFFFFFFFF)); return;
                    }
                case SqlKind.Decimal:
                    {
                        if (v == null) { w.Byte(0); return; }
                        decimal d = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture), t.Scale, MidpointRounding.AwayFromZero);
                        var mag = BigInteger.Abs(new BigInteger(decimal.Truncate(d * Pow10(t.Scale))));
                        int n = DecimalBytes(t.Precision) - 1;
                        var bytes = mag.ToByteArray();
                        w.Byte(n + 1); w.Byte(d < 0 ? 0 : 1);
                        for (int i = 0; i < n; i++) w.Byte(i < bytes.Length ? bytes[i] : 0);
                        return;
                    }
                case SqlKind.DateTime:
                    {
                        if (v == null) { w.Byte(0); return; }
                        var dt = ToDateTime(v);
                        int days = (int)(dt.Date - Epoch1900).TotalDays;
                        long ticks300 = (long)Math.Round((dt - dt.Date).Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks300 >= 300L * 86400) { days++; ticks300 = 0; }
                        w.Byte(8); w.Int(days); w.UInt((uint)ticks300); return;
                    }
                case SqlKind.Date:
                    {
                        if (v == null) { w.Byte(0); return; }
                        int days = ToDateTime(v).Date.Subtract(DateTime.MinValue).Days;
                        w.Byte(3); w.Byte(days & 0xFF); w.Byte((days >> 8) & 0xFF); w.Byte((days >> 16) & 0xFF); return;
                    }
                case SqlKind.Time:
                    {
                        if (v == null) { w.Byte(0); return; }
                        var ts = v is TimeSpan s ? s : ToDateTime(v).TimeOfDay;
                        int len = TimeBytes(t.Scale);
                        w.Byte(len); WriteTime(w, ts, t.Scale, len); return;
                    }
                case SqlKind.DateTime2:
                    {
                        if (v == null) { w.Byte(0); return; }
                        var dt = ToDateTime(v);
                        int len = TimeBytes(t.Scale);
                        w.Byte(len + 3); WriteTime(w, dt.TimeOfDay, t.Scale, len);
                        int days = dt.Date.Subtract(DateTime.MinValue).Days;
                        w.Byte(days & 0xFF); w.Byte((days >> 8) & 0xFF); w.Byte((days >> 16) & 0xFF); return;
                    }
                case SqlKind.DateTimeOffset:
                    {
                        if (v == null) { w.Byte(0); return; }
                        var dto = v is DateTimeOffset o ? o : new DateTimeOffset(ToDateTime(v), TimeSpan.Zero);
                        var utc = dto.UtcDateTime;
                        int len = TimeBytes(t.Scale);
                        w.Byte(len + 5); WriteTime(w, utc.TimeOfDay, t.Scale, len);
                        int days = utc.Date.Subtract(DateTime.MinValue).Days;
                        w.Byte(days & 0xFF); w.Byte((days >> 8) & 0xFF); w.Byte((days >> 16) & 0xFF);
                        w.UShort((short)dto.Offset.TotalMinutes); return;
                    }
                case SqlKind.Guid:
                    if (v == null) { w.Byte(0); return; }
                    w.Byte(16); w.Bytes(v is Guid g ? g.ToByteArray() : Guid.Parse(v.ToString()).ToByteArray()); return;
                case SqlKind.VarBinary:
                    {
                        // Non-binary values become the UTF-8 bytes of their text; SQL Server
                        // converting nvarchar to varbinary yields UTF-16 bytes, and varchar yields
                        // bytes in the collation's code page.
                        byte[] b = v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString());
                        if (t.Length < 0 || t.Length > 8000) { WritePlp(w, b); return; }
                        if (b == null) { w.UShort(0xFFFF); return; }
                        w.UShort(b.Length); w.Bytes(b); return;
                    }
                default:
                    {
                        string s = v == null ? null : ToText(v);
                        byte[] b = s == null ? null : Encoding.Unicode.GetBytes(s);
                        if (t.Length < 0 || t.Length > 4000) { WritePlp(w, b); return; }
                        if (b == null) { w.UShort(0xFFFF); return; }
                        w.UShort(b.Length); w.Bytes(b); return;
                    }
            }
        }

        /// <summary>
        /// A DateTime sent in a string column comes out as yyyy-MM-dd HH:mm:ss.fff text, while SQL
        /// Server's implicit datetime to nvarchar conversion gives the mon dd yyyy hh:miAM form.
        /// </summary>
        public static string ToText(object v) => v switch
        {
            string s => s,
            bool b => b ? "1" : "0",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString()
        };

        private static void WritePlp(TdsWriter w, byte[] b)
        {
            if (b == null) { w.ULong(0xFFFFFFFFFFFFFFFF); return; }
            w.ULong((ulong)b.Length);
            if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
            w.Int(0);
        }

        private static int TimeBytes(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

        private static void WriteTime(TdsWriter w, TimeSpan ts, int scale, int len)
        {
            long units = ts.Ticks / (long)Math.Pow(10, 7 - scale);
            for (int i = 0; i < len; i++) { w.Byte((int)(units & 0xFF)); units >>= 8; }
        }

        private static decimal Pow10(int n) { decimal d = 1; for (int i = 0; i < n; i++) d *= 10; return d; }

        public static DateTime ToDateTime(object v) => v switch
        {
            DateTime d => d,
            DateTimeOffset o => o.DateTime,
            DateOnly d => d.ToDateTime(TimeOnly.MinValue),
            string s => DateTime.Parse(s, CultureInfo.InvariantCulture),
            _ => Convert.ToDateTime(v, CultureInfo.InvariantCulture)
        };

        // ---- parameter values sent by the client -------------------------------------------------------------

        /// <summary>Reads TYPE_INFO and the value of one RPC parameter.</summary>
        public static object ReadParamValue(TdsReader r, out SqlType type)
        {
            var info = ReadTypeInfo(r);
            type = info.Type;
            return info.Token == 0xF3 ? ReadTable(r, info) : ReadValue(r, info);
        }

        /// <summary>The TYPE_INFO of a parameter or of a table-valued parameter's column.</summary>
        public sealed class TypeInfo
        {
            public byte Token;
            public int Max;
            public byte[] Collation;
            public SqlType Type;
            public string TypeName;                          // table-valued parameters
            public List<TypeInfo> Columns;
            public List<bool> Sent;                          // false: a default column, no values are sent for it
        }

        public static TypeInfo ReadTypeInfo(TdsReader r)
        {
            var i = new TypeInfo { Token = r.Byte() };
            switch (i.Token)
            {
                case 0x26: i.Max = r.Byte(); i.Type = new SqlType(i.Max == 1 ? SqlKind.TinyInt : i.Max == 2 ? SqlKind.SmallInt : i.Max == 4 ? SqlKind.Int : SqlKind.BigInt); break;
                case 0x30: i.Type = new SqlType(SqlKind.TinyInt); break;
                case 0x34: i.Type = new SqlType(SqlKind.SmallInt); break;
                case 0x38: i.Type = new SqlType(SqlKind.Int); break;
                case 0x7F: i.Type = new SqlType(SqlKind.BigInt); break;
                case 0x32: i.Type = new SqlType(SqlKind.Bit); break;
                case 0x68: i.Max = r.Byte(); i.Type = new SqlType(SqlKind.Bit); break;
                case 0x6D: i.Max = r.Byte(); i.Type = new SqlType(i.Max == 4 ? SqlKind.Real : SqlKind.Float); break;
                case 0x3E: i.Type = new SqlType(SqlKind.Float); break;
                case 0x3B: i.Type = new SqlType(SqlKind.Real); break;
                case 0x6E: i.Max = r.Byte(); i.Type = SqlType.Of(SqlKind.Money, -1, 19, 4); break;
                case 0x6A: case 0x6C:
                    {
                        i.Max = r.Byte(); byte prec = r.Byte(); byte scale = r.Byte();
                        i.Type = SqlType.Of(SqlKind.Decimal, -1, prec, scale);
                        break;
                    }
                case 0x6F: i.Max = r.Byte(); i.Type = new SqlType(SqlKind.DateTime); break;
                case 0x3D: i.Type = new SqlType(SqlKind.DateTime); break;
                case 0x28: i.Type = new SqlType(SqlKind.Date); break;
                case 0x29: case 0x2A: case 0x2B:
                    {
                        byte scale = r.Byte();
                        i.Type = SqlType.Of(i.Token == 0x29 ? SqlKind.Time : i.Token == 0x2A ? SqlKind.DateTime2 : SqlKind.DateTimeOffset, -1, 27, scale);
                        break;
                    }
                case 0x24: i.Max = r.Byte(); i.Type = new SqlType(SqlKind.Guid); break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: // (N)VARCHAR/(N)CHAR
                    {
                        i.Max = r.UShort(); i.Collation = r.Bytes(5);
                        bool unicode = i.Token == 0xE7 || i.Token == 0xEF;
                        i.Type = SqlType.Of(unicode ? SqlKind.NVarChar : SqlKind.VarChar, i.Max == 0xFFFF ? -1 : (unicode ? i.Max / 2 : i.Max));
                        break;
                    }
                case 0xA5: case 0xAD: // VARBINARY/BINARY
                    i.Max = r.UShort();
                    i.Type = SqlType.Of(SqlKind.VarBinary, i.Max == 0xFFFF ? -1 : i.Max);
                    break;
                case 0x23: case 0x63: case 0x22: // TEXT, NTEXT, IMAGE
                    r.Int(); i.Collation = i.Token == 0x22 ? null : r.Bytes(5);
                    i.Type = SqlType.Of(i.Token == 0x22 ? SqlKind.VarBinary : i.Token == 0x63 ? SqlKind.NVarChar : SqlKind.VarChar, -1);
                    break;
                case 0xF1: // XML
                    {
                        int schemaPresent = r.Byte();
                        if (schemaPresent != 0) { r.BVarChar(); r.BVarChar(); r.UsVarChar(); }
                        i.Type = SqlType.Of(SqlKind.Xml, -1);
                        break;
                    }
                case 0xF3: // TVP: type name, column metadata, optional ordering tokens
                    {
                        r.BVarChar(); r.BVarChar(); i.TypeName = r.BVarChar();
                        i.Type = SqlType.Of(SqlKind.NVarChar, -1);
                        i.Columns = new List<TypeInfo>();
                        i.Sent = new List<bool>();
                        int count = r.UShort();
                        if (count != 0xFFFF)
                            for (int c = 0; c < count; c++)
                            {
                                r.UInt();                       // user type
                                int flags = r.UShort();
                                var col = ReadTypeInfo(r);
                                r.BVarChar();                   // column name (empty)
                                i.Columns.Add(col);
                                i.Sent.Add((flags & 0x0200) == 0);
                            }
                        while (true)
                        {
                            byte token = r.Byte();
                            if (token == 0x00) break;
                            if (token == 0x10) { int n = r.UShort(); r.Skip(n * 3); }
                            else if (token == 0x11) { int n = r.UShort(); r.Skip(n * 2); }
                            else throw new NotSupportedException("unknown table-valued parameter token 0x" + token.ToString("X2"));
                        }
                        break;
                    }
                default:
                    // Types such as sql_variant and CLR user-defined types, which SQL Server
                    // accepts as parameters, throw here, and HandleRpc turns the exception into
                    // error 40000.
                    throw new NotSupportedException("parameter TDS type 0x" + i.Token.ToString("X2") + " is not supported by the stand-in");
            }
            return i;
        }

        /// <summary>A value of the type TYPE_INFO describes (TYPE_VARBYTE).</summary>
        public static object ReadValue(TdsReader r, TypeInfo info)
        {
            switch (info.Token)
            {
                case 0x26:
                    {
                        int len = r.Byte();
                        if (len == 0) return null;
                        return len switch { 1 => (object)(int)r.Byte(), 2 => (int)r.Short(), 4 => r.Int(), _ => r.Long() };
                    }
                case 0x30: return (int)r.Byte();
                case 0x34: return (int)r.Short();
                case 0x38: return r.Int();
                case 0x7F: return r.Long();
                case 0x32: return r.Byte() != 0;
                case 0x68: { int len = r.Byte(); return len == 0 ? null : (object)(r.Byte() != 0); }
                case 0x6D:
                    {
                        int len = r.Byte();
                        if (len == 0) return null;
                        return len == 4 ? (object)(double)BitConverter.ToSingle(r.Bytes(4), 0) : BitConverter.ToDouble(r.Bytes(8), 0);
                    }
                case 0x3E: return BitConverter.ToDouble(r.Bytes(8), 0);
                case 0x3B: return (double)BitConverter.ToSingle(r.Bytes(4), 0);
                case 0x6E:
                    {
                        int len = r.Byte();
                        if (len == 0) return null;
                        if (len == 4) return r.Int() / 10000m;
                        long hi = r.Int(); long lo = r.UInt();
                        return ((hi << 32) | lo) / 10000m;
                    }
                case 0x6A: case 0x6C:
                    {
                        int len = r.Byte();
                        if (len == 0) return null;
                        int sign = r.Byte();
                        var mag = r.Bytes(len - 1);
                        var bi = new BigInteger(mag, isUnsigned: true, isBigEndian: false);
                        decimal d = (decimal)bi / Pow10(info.Type.Scale);
                        return sign == 0 ? -d : d;
                    }
                case 0x6F:
                    {
                        int len = r.Byte();
                        if (len == 0) return null;
                        if (len == 4) { int d = r.UShort(); int m = r.UShort(); return Epoch1900.AddDays(d).AddMinutes(m); }
                        int days = r.Int(); uint t300 = r.UInt();
                        return Epoch1900.AddDays(days).AddTicks((long)Math.Round(t300 * (TimeSpan.TicksPerSecond / 300.0)));
                    }
                case 0x3D:
                    {
                        int days = r.Int(); uint t300 = r.UInt();
                        return Epoch1900.AddDays(days).AddTicks((long)Math.Round(t300 * (TimeSpan.TicksPerSecond / 300.0)));
                    }
                case 0x28:
                    {
                        int len = r.Byte();
                        if (len == 0) return null;
                        int days = r.Byte() | r.Byte() << 8 | r.Byte() << 16;
                        return DateTime.MinValue.AddDays(days);
                    }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int scale = info.Type.Scale;
                        int len = r.Byte();
                        if (len == 0) return null;
                        int tl = TimeBytes(scale);
                        long units = 0;
                        for (int i = 0; i < tl; i++) units |= (long)r.Byte() << (8 * i);
                        var time = new TimeSpan(units * (long)Math.Pow(10, 7 - scale));
                        if (info.Token == 0x29) return time;
                        int days = r.Byte() | r.Byte() << 8 | r.Byte() << 16;
                        var dt = DateTime.MinValue.AddDays(days).Add(time);
                        if (info.Token == 0x2A) return dt;
                        short off = r.Short();
                        // The offset is dropped: the result is a plain DateTime holding the clock
                        // time at the sent offset, where SQL Server keeps the datetimeoffset
                        // together with its offset.
                        return new DateTimeOffset(dt.AddMinutes(off), TimeSpan.FromMinutes(off)).DateTime;
                    }
                case 0x24: { int len = r.Byte(); return len == 0 ? null : (object)new Guid(r.Bytes(16)); }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                    {
                        bool unicode = info.Token == 0xE7 || info.Token == 0xEF;
                        byte[] b;
                        if (info.Max == 0xFFFF) b = r.Plp();
                        else { int len = r.UShort(); b = len == 0xFFFF ? null : r.Bytes(len); }
                        if (b == null) return null;
                        return unicode ? Encoding.Unicode.GetString(b) : EncodingOf(info.Collation).GetString(b);
                    }
                case 0xA5: case 0xAD:
                    {
                        if (info.Max == 0xFFFF) return r.Plp();
                        int len = r.UShort();
                        return len == 0xFFFF ? null : r.Bytes(len);
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        int len = r.Int();
                        if (len == -1) return null;
                        var b = r.Bytes(len);
                        return info.Token == 0x22 ? b : info.Token == 0x63 ? Encoding.Unicode.GetString(b) : (object)EncodingOf(info.Collation).GetString(b);
                    }
                case 0xF1:
                    {
                        var b = r.Plp();
                        return b == null ? null : Encoding.Unicode.GetString(b);
                    }
                default:
                    throw new NotSupportedException("parameter TDS type 0x" + info.Token.ToString("X2") + " is not supported by the stand-in");
            }
        }

        /// <summary>The rows of a table-valued parameter: TVP_ROW tokens up to TVP_END_TOKEN.</summary>
        private static TableValue ReadTable(TdsReader r, TypeInfo info)
        {
            var tv = new TableValue { TypeName = info.TypeName, Sent = info.Sent };
            while (true)
            {
                byte token = r.Byte();
                if (token == 0x00) break;
                if (token != 0x01) throw new NotSupportedException("unknown table-valued parameter row token 0x" + token.ToString("X2"));
                var row = new List<object>();
                for (int c = 0; c < info.Columns.Count; c++)
                    if (info.Sent[c]) row.Add(ReadValue(r, info.Columns[c]));
                tv.Rows.Add(row.ToArray());
            }
            return tv;
        }
    }
}
