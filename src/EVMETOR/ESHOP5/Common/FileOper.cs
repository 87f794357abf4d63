using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// File helpers shared by the exports, the imports and the scheduled jobs.
    /// </summary>
    public static class FileOper
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// The callers build paths with Windows separators (serverMapPath + "\\" + name); on a
        /// system whose separator is '/' those are turned into '/'.
        /// </summary>
        public static string LocalPath(string path)
        {
            if (path == null || Path.DirectorySeparatorChar == '\\') return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Appends a time-stamped line to a text file (UTF-8), creating the file. Like the
        /// application log, a line that cannot be written goes to the trace listeners instead of
        /// failing the caller (the jobs call this from their error handlers).
        /// </summary>
        public static void WriteLog(string path, string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine;
            try
            {
                lock (Sync)
                {
                    File.AppendAllText(LocalPath(path), line, Encoding.UTF8);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
            {
                System.Diagnostics.Trace.Write(path + ": " + line);
            }
        }
    }
}
