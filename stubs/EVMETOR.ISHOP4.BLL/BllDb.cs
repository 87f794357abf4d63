// Stand-in for the maker's older business-logic library (namespace below), which no registry
// serves: the classes and members this program calls, doing their work on this program's database.
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ISHOP4.BLL
{
    /// <summary>
    /// Runs a query on the program's database and returns its rows as a table.
    /// </summary>
    internal static class BllDb
    {
        public static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            string connectionString;
            using (var repository = new EvmetorRepository())
                connectionString = repository.Database.Connection.ConnectionString;
            var table = new DataTable();
            using (var conn = new SqlConnection(connectionString))
            using (var adapter = new SqlDataAdapter(sql, conn))
            {
                adapter.SelectCommand.Parameters.AddRange(parameters);
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// "@p0,@p1,..." for the values, with their parameters added to the list.
        /// </summary>
        public static string InList(string prefix, string[] values, System.Collections.Generic.List<SqlParameter> parameters)
        {
            var names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                names[i] = "@" + prefix + i;
                parameters.Add(new SqlParameter(names[i], values[i]));
            }
            return names.Length == 0 ? "NULL" : string.Join(",", names);
        }
    }
}
