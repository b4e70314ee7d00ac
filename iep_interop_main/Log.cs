using System;
using System.IO;

namespace iep_interop_main
{
    /// <summary>
    /// Static log: each call writes one line with the time and the level to the log file picked by
    /// LogInitialize.
    /// </summary>
    public class Log
    {
        private static readonly object log_lock = new object();
        private static StreamWriter writer;

        public Log()
        {
        }

        /// <summary>
        /// A null dir or name picks iep_app.log under LocalApplicationData\iep_app; append keeps
        /// the old lines. level and id are not used by this log.
        /// </summary>
        public static void LogInitialize(string dir, string name, int level, bool append, int id)
        {
            lock (log_lock)
            {
                dir = dir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "iep_app");
                Directory.CreateDirectory(dir);
                writer?.Dispose();
                writer = new StreamWriter(Path.Combine(dir, name ?? "iep_app.log"), append) { AutoFlush = true };
            }
        }

        private static void Write(string tag, string format, object[] args)
        {
            lock (log_lock)
            {
                if (writer == null)
                    return;
                string text = args == null || args.Length == 0 ? format : string.Format(format, args);
                writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, tag, text);
            }
        }

        public static void LogInfo(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void LogWarn(string format, params object[] args)
        {
            Write("WARN", format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public static void LogShutDown()
        {
            lock (log_lock)
            {
                writer?.Dispose();
                writer = null;
            }
        }
    }
}
