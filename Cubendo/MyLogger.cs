using BarRaider.SdTools;
using System;
using System.IO;

namespace Cubendo
{
    /// <summary>
    /// Appends lines to pluginlog.log in the plugin folder; safe from several threads.
    /// </summary>
    public static class MyLogger
    {
#if DEBUG
        public static bool ShouldILog = true;
#else
        public static bool ShouldILog = false;
#endif

        private static readonly object locker = new object();
        private static StreamWriter writer;

        public static void Log(TracingLevel level, string message)
        {
            lock (locker)
            {
                // Reopened when needed, so a line logged after CleanUp is still written.
                if (writer == null)
                {
                    writer = new StreamWriter(Path.Combine(Tools.PluginPath, "pluginlog.log"), true) { AutoFlush = true };
                }
                writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level}: {message}");
            }
        }

        public static void CleanUp()
        {
            lock (locker)
            {
                writer?.Dispose();
                writer = null;
            }
        }
    }
}
