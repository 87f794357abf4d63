// Stand-in for SQL Server: console log.
using System;

namespace SqlServerStandIn.Engine
{
    public static class Log
    {
        public static bool Verbose = Environment.GetEnvironmentVariable("SQLSTANDIN_VERBOSE") == "1";
        private static readonly object Gate = new object();

        public static void Write(string text)
        {
            lock (Gate) Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }

        public static void Debug(string text) { if (Verbose) Write(text); }
    }
}
