// Stand-in for the Stream Deck SDK (BarRaider.SdTools): helpers, logging levels and event payloads.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BarRaider.SdTools
{
    public static class Tools
    {
        /// <summary>
        /// The folder of the running plugin.
        /// </summary>
        public static string PluginPath => AppContext.BaseDirectory;

        public static bool IsWindows()
        {
            return OperatingSystem.IsWindows();
        }
    }

    public enum TracingLevel
    {
        DEBUG,
        INFO,
        ERROR
    }

    public class ReceivedGlobalSettingsPayload
    {
        [JsonProperty(PropertyName = "settings")]
        public JObject Settings { get; set; }
    }
}
