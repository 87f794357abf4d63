// Stand-in for SQL Server: the PostgreSQL database behind the stand-in, created empty at start.
using System;
using System.Collections.Generic;
using System.IO;
using Npgsql;

namespace SqlServerStandIn.Engine
{
    public sealed class Database
    {
        public readonly string ConnectionString;
        public readonly Catalog Catalog = new Catalog();
        public readonly string PgDatabase;

        public Database(string pgConnectionString)
        {
            var b = new NpgsqlConnectionStringBuilder(pgConnectionString);
            PgDatabase = string.IsNullOrEmpty(b.Database) ? "eshop5" : b.Database;
            b.Database = PgDatabase;
            b.SearchPath = "public,pg_catalog";
            b.Pooling = true;
            b.MaxPoolSize = 200;
            b.NoResetOnClose = false;
            ConnectionString = b.ConnectionString;
        }

        public NpgsqlConnection Open()
        {
            var c = new NpgsqlConnection(ConnectionString);
            c.Open();
            return c;
        }

        /// <summary>Drops and creates the PostgreSQL database, then installs the SQL Server functions and operators.</summary>
        public void CreateEmpty()
        {
            var admin = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres", Pooling = false, SearchPath = null };
            using (var c = new NpgsqlConnection(admin.ConnectionString))
            {
                c.Open();
                // Unlike SQL Server, whose databases outlast a restart, this drops the PostgreSQL
                // database with FORCE, so each start begins with no data and open sessions on it
                // are cut off.
                Exec(c, "DROP DATABASE IF EXISTS \"" + PgDatabase + "\" WITH (FORCE)");
                Exec(c, "CREATE DATABASE \"" + PgDatabase + "\" TEMPLATE template0 ENCODING 'UTF8' LC_COLLATE 'C' LC_CTYPE 'C.UTF-8'");
            }
            using (var c = Open())
            {
                using var s = typeof(Database).Assembly.GetManifestResourceStream("SqlServerStandIn.Prelude.sql");
                Exec(c, new StreamReader(s).ReadToEnd());
                Catalog.Refresh(c);
            }
        }

        private static void Exec(NpgsqlConnection c, string sql)
        {
            using var cmd = new NpgsqlCommand(sql, c);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Runs T-SQL script files (GO-separated batches) in the order given.</summary>
        public int LoadFiles(IEnumerable<string> files)
        {
            int failures = 0;
            foreach (var file in files)
            {
                using var session = new SqlSession(this, "ESHOP5");
                var resp = new Tds.Response();
                var errors = session.ExecuteScript(File.ReadAllText(file), resp);
                foreach (var e in errors) { Log.Write(Path.GetFileName(file) + ": " + e); failures++; }
                Log.Write("loaded " + file + (errors.Count > 0 ? " with " + errors.Count + " errors" : ""));
            }
            using (var c = Open()) Catalog.Refresh(c);
            return failures;
        }
    }
}
