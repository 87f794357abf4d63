// Stand-in for SQL Server: an error reported to the client as a SQL Server ERROR token.
using System;
using Npgsql;

namespace SqlServerStandIn.Engine
{
    public sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly int Class;
        public readonly int State;
        public string Procedure;        // the stored procedure the error happened in
        public int Line;

        public SqlError(int number, string message, int cls = 16, int state = 1) : base(message)
        {
            Number = number; Class = cls; State = state;
        }

        public static SqlError NotSupported(string what)
            => new SqlError(40000, "The SQL Server stand-in does not support " + what + " yet.", 16);

        /// <summary>Gives a PostgreSQL error the number and wording SQL Server uses for the same fault.</summary>
        public static SqlError FromPostgres(PostgresException e)
        {
            string m = e.MessageText;
            switch (e.SqlState)
            {
                case "42P01": return new SqlError(208, "Invalid object name '" + Quoted(m) + "'. (" + m + ")");
                case "42703": return new SqlError(207, "Invalid column name '" + Quoted(m) + "'. (" + m + ")");
                case "42883": return new SqlError(195, m + " (not a recognized built-in function or operator in the stand-in)");
                case "42601": return new SqlError(102, "Incorrect syntax: " + m);
                case "42P07": return new SqlError(2714, "There is already an object named '" + Quoted(m) + "' in the database. (" + m + ")");
                // Every unique violation becomes 2627 here. SQL Server gives 2627 only for PRIMARY
                // KEY and UNIQUE constraints, and reports a duplicate in a unique index as error
                // 2601, "Cannot insert duplicate key row".
                case "23505": return new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE constraint '" + e.ConstraintName + "'. Cannot insert duplicate key in object '" + e.TableName + "'. (" + m + ")", 14);
                case "23502": return new SqlError(515, "Cannot insert the value NULL into column '" + e.ColumnName + "', table '" + e.TableName + "'; column does not allow nulls. INSERT fails.");
                case "23503": return new SqlError(547, "The statement conflicted with the FOREIGN KEY constraint '" + e.ConstraintName + "'. (" + m + ")");
                case "23514": return new SqlError(547, "The statement conflicted with the CHECK constraint '" + e.ConstraintName + "'. (" + m + ")");
                case "22012": return new SqlError(8134, "Divide by zero error encountered.");
                case "22001": return new SqlError(8152, "String or binary data would be truncated. (" + m + ")");
                case "22003": return new SqlError(8115, "Arithmetic overflow error converting expression to data type. (" + m + ")");
                case "22P02": case "22007": case "22008": return new SqlError(245, "Conversion failed: " + m);
                case "40001": return new SqlError(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13);
                case "40P01": return new SqlError(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13);
                case "57014": return new SqlError(3980, "The request failed to run because the batch is aborted (cancelled).");
                default: return new SqlError(50000, m + " [" + e.SqlState + "]");
            }
        }

        private static string Quoted(string m)
        {
            int a = m.IndexOf('"'); int b = a >= 0 ? m.IndexOf('"', a + 1) : -1;
            if (a < 0 && m.StartsWith("column ") && m.EndsWith(" does not exist"))
            {
                // column a.x does not exist: SQL Server names the column alone
                string name = m.Substring(7, m.Length - 7 - 15);
                return name.Substring(name.LastIndexOf('.') + 1);
            }
            return (a >= 0 && b > a ? m.Substring(a + 1, b - a - 1) : m).Replace("tsql_global.", "");
        }
    }
}
