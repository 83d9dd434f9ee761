/*
 * Starts each built plugin executable as its own process and checks it from outside. The checks go
 * through the Host class and through the pluginlog.log the plugin writes in its folder. The log is
 * deleted first, so each case reads only lines from its own run.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using StreamDeckHost;
using Xunit;
using static StreamDeck.Tests.Helpers;

namespace StreamDeck.Tests
{
    /// <summary>
    /// Runs the built plugins as processes; one class, so that no two share a plugin folder at once.
    /// </summary>
    public class PluginStartTests
    {
        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public async Task Start_RegistersAndCleansUpWhenTheAppCloses(string plugin)
        {
            File.Delete(Log(plugin));
            Host host = new Host();

            // Closing starts once the first message has arrived. The plugin is then expected to
            // exit with 0 and to log the end of its cleanup as its last line.
            int exitCode = await host.RunAsync(Executable(plugin), () => WaitUntil(() => host.Received.Count > 0));

            // Single means the plugin sent nothing but its registration during the whole run.
            JObject register = Assert.Single(host.Received);
            Assert.Equal("registerPlugin", (string)register["event"]);
            Assert.Equal(host.PluginUUID, (string)register["uuid"]);
            Assert.Equal(0, exitCode);
            Assert.EndsWith("INFO: Program:OnPluginDisconnect [CleanUp finished]", File.ReadAllLines(Log(plugin)).Last());
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void Start_WithoutPort_LogsTheError(string plugin)
        {
            File.Delete(Log(plugin));
            using (Process process = Process.Start(Executable(plugin)))
            {
                // With no arguments, the plugin is expected to log the ArgumentException about
                // -port and exit within 30 seconds.
                Assert.True(process.WaitForExit(30000));
            }
            Assert.Contains("ERROR: Program:Main [Exception: System.ArgumentException: Missing argument -port", File.ReadAllText(Log(plugin)));
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void Start_WithWaitForDebug_WaitsForADebugger(string plugin)
        {
            string marker = Path.Combine(Folder(plugin), "WaitForDebug.txt");
            File.Delete(Log(plugin));
            File.WriteAllText(marker, string.Empty);
            try
            {
                using (Process process = Process.Start(Executable(plugin)))
                {
                    // Without the marker the plugin would log the missing port and exit at once.
                    Assert.False(process.WaitForExit(2000));
                    process.Kill();
                }
                // No log file at all means the plugin was still waiting and had not yet written
                // its first line.
                Assert.False(File.Exists(Log(plugin)));
            }
            finally
            {
                File.Delete(marker);
            }
        }
    }
}
