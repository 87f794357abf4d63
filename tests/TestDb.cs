/*
 * Gives the tests direct SQL access. Each call opens its own connection, runs one batch with
 * name/value parameters and disposes everything before it returns. No connection or transaction is
 * shared between calls.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Tests
{
    /// <summary>The tests' own access to the program's database (the SQL Server stand-in), to make and read their data.</summary>
    public static class TestDb
    {
        /// <summary>
        /// Decodes the configured issESHOP5 connection string from Base64 to ASCII on every read. A
        /// missing entry or text that is not valid Base64 throws here.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return Encoding.ASCII.GetString(Convert.FromBase64String(
                    ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString));
            }
        }

        /// <summary>Runs a batch; the parameters are given as name, value pairs ("@no", "0001", ...).</summary>
        public static int Exec(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = Command(connection, sql, nameValues))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = Command(connection, sql, nameValues))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static DataTable Table(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = Command(connection, sql, nameValues))
            using (var adapter = new SqlDataAdapter(command))
            {
                var table = new DataTable();
                // Fill opens and closes the connection itself, which is why this method has no
                // Open call.
                adapter.Fill(table);
                return table;
            }
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] nameValues)
        {
            var command = new SqlCommand(sql, connection);
            // Reads the arguments in pairs. For example, ("@id", "X", "@v", null) adds @id = 'X'
            // and @v = DBNull, because a plain null value would send no value at all. An odd
            // trailing element is ignored.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return command;
        }
    }
}
