// Stand-in for SQL Server: entry point. Listens on 127.0.0.1 and speaks TDS; PostgreSQL does the data work.
// Usage: SqlServerStandIn --port 1433 --pg "Host=127.0.0.1;Port=55432;Username=postgres;Database=eshop5" [--load file.sql ...]
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SqlServerStandIn.Engine;
using SqlServerStandIn.Tds;

namespace SqlServerStandIn
{
    /// <summary>
    /// Reads --port, --pg and --load, sets up an empty database, loads the listed SQL files, then
    /// accepts TDS clients on loopback forever with one background thread each.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            string pg = "Host=127.0.0.1;Port=55432;Username=postgres;Database=eshop5";
            var files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--pg": pg = args[++i]; break;
                    case "--load": while (i + 1 < args.Length && !args[i + 1].StartsWith("--")) files.Add(args[++i]); break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }
            var db = new Database(pg);
            db.CreateEmpty();
            int failures = db.LoadFiles(files);
            if (failures > 0) Log.Write(failures + " statements of the loaded files failed");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Log.Write("SQL Server stand-in listening on 127.0.0.1:" + port + ", PostgreSQL database " + db.PgDatabase);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                var conn = new TdsConnection(client, db);
                new Thread(conn.Run) { IsBackground = true, Name = "tds" }.Start();
            }
        }
    }
}
