using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// 软加密2.0: what the licence requests of LogInAppService take from this installation. The
    /// licence server runs on the database's machine, so its host and the database name come from
    /// the connection string issESHOP5.
    /// </summary>
    public static class LicenseHelperV2Common
    {
        /// <summary>
        /// This program's product number at the licence server.
        /// </summary>
        public const int ProductId = 5;

        /// <summary>
        /// The lowest licence-plugin version this program works with (the 2.0 licence).
        /// </summary>
        public const string MIN_V = "2.0.0.0";

        private const string DynamicKeyVarId = "lic_dynamic_key";

        private static string _dynamicKey;

        /// <summary>
        /// Host of the database server (the Data Source without port or instance).
        /// </summary>
        public static string DB_HOST
        {
            get
            {
                string host = new SqlConnectionStringBuilder(ConnectionString()).DataSource;
                if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
                    host = host.Substring(4);
                int end = host.IndexOfAny(new[] { ',', '\\' });
                return end >= 0 ? host.Substring(0, end) : host;
            }
        }

        public static string DB_NAME
        {
            get { return new SqlConnectionStringBuilder(ConnectionString()).InitialCatalog; }
        }

        /// <summary>
        /// The database version (system setting DataBase_Version).
        /// </summary>
        public static string Db_V
        {
            get { return ReadSystemValue("DataBase_Version"); }
        }

        /// <summary>
        /// The dynamic key the licence server handed out at the last login; kept in the database.
        /// </summary>
        public static string DynamicKey
        {
            get
            {
                if (_dynamicKey == null)
                    _dynamicKey = ReadSystemValue(DynamicKeyVarId);
                return _dynamicKey;
            }
            set { _dynamicKey = value; }
        }

        /// <summary>
        /// Stores the dynamic key in the database.
        /// </summary>
        public static void DbDynamicKey(string dynamicKey)
        {
            using (var conn = new SqlConnection(ConnectionString()))
            using (var cmd = new SqlCommand(@"update t_sys_system set sys_var_value=@value where sys_var_id=@id
                    if @@ROWCOUNT=0 insert into t_sys_system(sys_var_id, sys_var_value, sys_var_name) values(@id, @value, @id)", conn))
            {
                cmd.Parameters.AddWithValue("@id", DynamicKeyVarId);
                cmd.Parameters.AddWithValue("@value", dynamicKey ?? string.Empty);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Posts the JSON text to the licence server and returns its answer.
        /// </summary>
        public static string Post(string url, string content)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(content);
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static string ConnectionString()
        {
            return Encoding.ASCII.GetString(Convert.FromBase64String(ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString));
        }

        private static string ReadSystemValue(string varId)
        {
            using (var conn = new SqlConnection(ConnectionString()))
            using (var cmd = new SqlCommand("select sys_var_value from t_sys_system where sys_var_id=@id", conn))
            {
                cmd.Parameters.AddWithValue("@id", varId);
                conn.Open();
                object value = cmd.ExecuteScalar();
                return value == null || value is DBNull ? string.Empty : value.ToString().Trim();
            }
        }
    }
}
