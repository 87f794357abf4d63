// Stand-in for SQL Server: sends a PostgreSQL result set to the client as SQL Server columns and rows.
using System;
using System.Collections.Generic;
using Npgsql;
using SqlServerStandIn.Tds;
using SqlServerStandIn.Translate;

namespace SqlServerStandIn.Engine
{
    /// <summary>One result set, read whole before it is sent (or inserted, for INSERT ... EXEC).</summary>
    public sealed class ResultSet
    {
        public List<TdsColumn> Columns;
        public List<object[]> Rows;
    }

    public static class Results
    {
        public static long Send(NpgsqlDataReader r, PgStatement pg, SqlSession session, Response resp)
        {
            var set = Read(r, pg, session);
            Write(set, resp);
            return set.Rows.Count;
        }

        public static void Write(ResultSet set, Response resp)
        {
            resp.ColMetadata(set.Columns);
            foreach (var row in set.Rows) resp.Row(set.Columns, row);
        }

        /// <summary>
        /// Unlike SQL Server, which streams rows as they are produced, every row is read into
        /// memory before the column metadata goes out, because some column sizes are worked out
        /// from the values.
        /// </summary>
        public static ResultSet Read(NpgsqlDataReader r, PgStatement pg, SqlSession session)
        {
            int n = r.FieldCount;
            var schema = r.GetColumnSchema();
            var cols = new List<TdsColumn>(n);
            for (int i = 0; i < n; i++)
            {
                var type = PgTypes.FromPgTypeName(r.GetDataTypeName(i));
                var sc = schema[i];
                if (type.Kind == SqlKind.Decimal && sc.NumericPrecision is int p && p > 0 && p <= 38)
                {
                    type.Precision = (byte)p; type.Scale = (byte)(sc.NumericScale ?? 0);
                }
                if (type.Kind == SqlKind.VarChar && sc.ColumnSize is int size && size > 0) type.Length = size;
                cols.Add(new TdsColumn { Name = ColumnName(r.GetName(i), pg, session), Type = type });
            }
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object v;
                    try { v = Values.FromPg(r.GetValue(i)); }
                    catch (InvalidCastException) { v = r.GetFieldValue<string>(i); }
                    catch (OverflowException) { v = r.GetFieldValue<string>(i); }
                    row[i] = v;
                }
                rows.Add(row);
            }
            for (int i = 0; i < n; i++) SizeFromValues(cols[i].Type, rows, i);
            return new ResultSet { Columns = cols, Rows = rows };
        }

        private static string ColumnName(string pgName, PgStatement pg, SqlSession session)
        {
            if (pgName.StartsWith(Translator.NoName, StringComparison.Ordinal)) return "";
            if (pg.Aliases.TryGetValue(pgName, out var alias)) return alias;
            return session.DeclaredName(pgName) ?? pgName;
        }

        /// <summary>Column sizes that PostgreSQL does not tell: string lengths and the scale of untyped numerics.</summary>
        private static void SizeFromValues(SqlType t, List<object[]> rows, int i)
        {
            if (t.Kind == SqlKind.Decimal && t.Precision == 0)
            {
                int scale = 0;
                foreach (var row in rows)
                    if (row[i] is decimal d) scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                t.Precision = 38;
                t.Scale = (byte)Math.Min(scale, 12);
            }
            else if (t.IsString && (t.Length <= 0 || t.Length > 4000))
            {
                // Strings of unknown or over-4000 length are described as 4000 or max from the
                // longest value read, not from a declared length as SQL Server does.
                int max = 0;
                foreach (var row in rows) if (row[i] != null) max = Math.Max(max, TdsTypes.ToText(row[i]).Length);
                t.Length = max <= 4000 ? 4000 : -1;
            }
            else if (t.Kind == SqlKind.VarBinary)
            {
                int max = 0;
                foreach (var row in rows) if (row[i] is byte[] b) max = Math.Max(max, b.Length);
                t.Length = max <= 8000 ? 8000 : -1;
            }
        }
    }
}
