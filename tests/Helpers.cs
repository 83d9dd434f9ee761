/*
 * Finds each plugin's build output from the test's own output folder, and polls a condition with a
 * time limit.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace StreamDeck.Tests
{
    static class Helpers
    {
        /// <summary>
        /// The build output of a plugin ("Cubase" or "Nuendo") in the configuration of the tests.
        /// </summary>
        public static string Folder(string plugin)
        {
            // Four levels up from the test output, such as tests/bin/Debug/<framework>/, is the
            // solution root. The rest of that path is then reused under the plugin's project,
            // giving root/001_StreamDeckCubase/bin/Debug/<framework>.
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            string output = Path.GetRelativePath(Path.Combine(root, "tests"), AppContext.BaseDirectory);
            // Any name other than "Cubase" maps to the 002 folder.
            return Path.Combine(root, (plugin == "Cubase" ? "001" : "002") + "_StreamDeck" + plugin, output);
        }

        public static string Executable(string plugin) => Path.Combine(Folder(plugin), "StreamDeck" + plugin);

        public static string Log(string plugin) => Path.Combine(Folder(plugin), "pluginlog.log");

        public static async Task WaitUntil(Func<bool> condition)
        {
            // Checks the condition first, then every 20 ms, and throws TimeoutException once about
            // ten seconds have passed.
            for (DateTime end = DateTime.Now.AddSeconds(10); !condition(); await Task.Delay(20))
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException();
                }
            }
        }
    }
}
