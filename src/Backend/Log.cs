using System;
using System.IO;
using System.Text;

namespace connect_kiosk.Backend
{
    /// <summary>Timestamped lines in a log file in the data folder, for support to read.</summary>
    internal static class Log
    {
        private static readonly object Gate = new object();

        // No byte-order mark, so the file opens as plain text wherever support reads it.
        private static readonly Encoding Text = new UTF8Encoding(false);

        public static string Path
        {
            get { return System.IO.Path.Combine(AppInfo.DataDirectory, "vantage.log"); }
        }

        public static void Write(string message)
        {
            Write(message, null);
        }

        public static void Write(string message, Exception error)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + message;
                if (error != null)
                    line += Environment.NewLine + "    " + error.ToString().Replace(Environment.NewLine, Environment.NewLine + "    ");

                lock (Gate)
                    File.AppendAllText(Path, line + Environment.NewLine, Text);
            }
            catch (Exception)
            {
                // A log that can't be written must never take down what it was reporting on.
            }
        }
    }
}
