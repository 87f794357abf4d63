using System;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Application log. Each call appends one entry to Log/yyyyMMdd.log under the application's
    /// base directory. Strings are written as they are, exceptions with their stack trace, and any
    /// other object as JSON. An entry that cannot be written goes to the trace
    /// listeners and never breaks the caller.
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();

        /// <summary>Folder of the log files.</summary>
        public static readonly string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public static void Debug(object message)
        {
            Write("DEBUG", message);
        }

        public static void Info(object message)
        {
            Write("INFO", message);
        }

        public static void InfoFormat(string format, params object[] args)
        {
            Write("INFO", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void Error(object message)
        {
            Write("ERROR", message);
        }

        /// <summary>Entries of the licence (lock) conversation, kept in their own file.</summary>
        public static void LogNew(string message)
        {
            Write("LOCK", message, "lock_");
        }

        private static string Render(object message)
        {
            if (message == null) return string.Empty;
            if (message is string || message is Exception) return message.ToString();
            try { return JsonConvert.SerializeObject(message); }
            catch (JsonException) { return message.ToString(); }
        }

        private static void Write(string level, object message, string prefix = "")
        {
            var now = DateTime.Now;
            var line = now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + level + "] " + Render(message) + Environment.NewLine;
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, prefix + now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"), line, Encoding.UTF8);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // The file cannot be written: the entry goes to the trace listeners instead.
                System.Diagnostics.Trace.Write(line);
            }
        }
    }
}
