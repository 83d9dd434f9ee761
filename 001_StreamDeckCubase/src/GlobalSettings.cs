/*
 * Holds the plugin's Stream Deck global settings in one static instance and keeps the DAW
 * controller's MIDI ports and port-verify flag in step with them. Initialize fills the defaults
 * from the controller and asks the connection for the stored settings. The reply reaches
 * ReceivedGlobalSettings, which copies its values onto the instance and the controller and marks
 * the settings received. Until that happens, SetExistingButtonsPresent lets button settings supply
 * the ports. NewsToDisplay compares the stored news version with the current one once per run,
 * saves the current version and picks a news page.
 */
using BarRaider.SdTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cubendo;

namespace StreamDeck_Cubase
{
    class GlobalSettings
    {
        /// <summary>
        /// Set on the first call of NewsToDisplay, so every later call returns an empty string.
        /// </summary>
        private static bool NewsDisplayed = false;
        /// <summary>
        /// Set once any button reports its settings, so a first-run user who already has buttons is
        /// not shown the new-user page.
        /// </summary>
        static bool ExistingButtonsPresent = false;
        /// <summary>
        /// True only while NewsToDisplay calls the save, so settings that arrive during that call
        /// are dropped.
        /// </summary>
        private static bool IgnoreReceivedSettings = false;
        /// <summary>
        /// Time the last payload was applied; payloads that arrive within 1000 ms of it are
        /// ignored.
        /// </summary>
        private static DateTime ReceivedGlobalSettingsAt = DateTime.MinValue;
        internal static bool IsInitialized = false;
        internal static bool IsReceived = false;

        /// <summary>
        /// Single shared instance; its four properties, under their JsonProperty names, are what
        /// SaveGlobalSettings serializes.
        /// </summary>
        internal static GlobalSettings globalSettings = new GlobalSettings();

        [JsonProperty(PropertyName = "newsDisplayedForVersion")]
        public string newsDisplayedForVersion { get; set; }
        [JsonProperty(PropertyName = "selectedMidiInPort")]
        public string selectedMidiInPort { get; set; }
        [JsonProperty(PropertyName = "selectedMidiOutPort")]
        public string selectedMidiOutPort { get; set; }
        [JsonProperty(PropertyName = "verifyPorts")]
        public bool verifyPorts { get; set; }

        public static string NewsToDisplay(string current, SDConnection connection)
        {
            try
            {


                if (!NewsDisplayed)
                {
                    bool firstRun = string.IsNullOrWhiteSpace(globalSettings.newsDisplayedForVersion);
                    // A null stored version is treated as "1.0", so on a first run with current
                    // "2.1" the news is shown.
                    Version forversion = new Version(globalSettings.newsDisplayedForVersion ?? "1.0");
                    Version currentversion = new Version(current);
                    // CompareTo returns -1 only when the stored version is older than the current
                    // one; for example, 1.5 against 2.0 shows news, while 2.0 against 2.0 does
                    // not.
                    bool showNews = forversion.CompareTo(currentversion) == -1;
                    NewsDisplayed = true;
                    if (showNews)
                    {
                        globalSettings.newsDisplayedForVersion = current;
                        IgnoreReceivedSettings = true;
                        SaveGlobalSettings(connection);
                        IgnoreReceivedSettings = false;
                        // With no stored version and no existing buttons, the new-user page is
                        // chosen. With a stored version, the page depends on that version. With no
                        // stored version but existing buttons, the code falls through to
                        // PluginNews.html.
                        if (firstRun && !ExistingButtonsPresent)
                        {
                            return "PluginNewUser.html";
                        }
                        else if (!firstRun )
                        {
                            // For example, a stored 1.9 gives PluginNews.html, and a stored 2.0.0
                            // or later gives PluginNews2.html.
                            if(forversion < new Version("2.0.0"))
                                return "PluginNews.html";

                            return "PluginNews2.html";
                        }

                        return "PluginNews.html";

                    }

                    return string.Empty;
                }


                return string.Empty;
            }
            catch
            {
                // Any exception yields an empty string; NewsDisplayed may already be true by then,
                // so no news is shown this run.
                return string.Empty;
            }
        }


        /// <summary>
        /// Button-supplied values apply only while no global payload has been received; a blank
        /// port or a null verifyport leaves the current value in place.
        /// </summary>
        public static void SetExistingButtonsPresent(string midiin = null, string midiout = null, bool? verifyport = null)
        {
            ExistingButtonsPresent = true;
            if (!IsReceived)
            {
                if (!string.IsNullOrWhiteSpace(midiin))
                {
                    globalSettings.selectedMidiInPort = midiin;
                    DawController.MidiInPort = midiin;
                }
                if (!string.IsNullOrWhiteSpace(midiout))
                {
                    globalSettings.selectedMidiOutPort = midiout;
                    DawController.MidiOutPort = midiout;
                }
                if(verifyport != null)
                {
                    globalSettings.verifyPorts = verifyport.Value;
                    DawController.VerifyPorts = verifyport.Value;
                }
            }
        }

        /// <summary>
        /// Runs once; the stored settings come back later through ReceivedGlobalSettings and
        /// overwrite these defaults.
        /// </summary>
        public static void Initialize(SDConnection connection)
        {
            if (!IsInitialized)
            {
                GetDefaultValues();
                connection.GetGlobalSettingsAsync();
                IsInitialized = true;
            }
        }

        private static void GetDefaultValues()
        {
            globalSettings.selectedMidiInPort = DawController.MidiInDefaultPort;
            globalSettings.selectedMidiOutPort = DawController.MidiOutDefaultPort;
            // Port verification defaults to on only when running on Windows.
            globalSettings.verifyPorts = Tools.IsWindows();
        }

        internal static void ReceivedGlobalSettings(ReceivedGlobalSettingsPayload payload)
        {
            if (!IgnoreReceivedSettings)
            {
                // A payload within one second of the last applied one is discarded entirely, and
                // IsReceived is not set for it.
                if (DateTime.Now - ReceivedGlobalSettingsAt > TimeSpan.FromMilliseconds(1000))
                {
                    List<JToken> tokens = payload.Settings.Children().ToList();

                    foreach (JToken token in tokens)
                    {
                        try
                        {
                            // Each setting is read as a string; a failed cast or conversion skips
                            // only that token.
                            JProperty prop = (JProperty)token;
                            string valuename = prop.Name;
                            string value = prop.Value.ToObject<string>();

                            switch (valuename)
                            {
                                case "newsDisplayedForVersion":
                                    // Blank values keep whatever is already stored.
                                    if (!string.IsNullOrWhiteSpace(value))
                                    {
                                        globalSettings.newsDisplayedForVersion = value;
                                    }

                                    break;
                                case "selectedMidiInPort":
                                    if (!string.IsNullOrWhiteSpace(value))
                                    {
                                        globalSettings.selectedMidiInPort = value;
                                        DawController.MidiInPort = value;
                                    }
                                    break;
                                case "selectedMidiOutPort":
                                    if (!string.IsNullOrWhiteSpace(value))
                                    {
                                        globalSettings.selectedMidiOutPort = value;
                                        DawController.MidiOutPort = value;
                                    }
                                    break;
                                case "verifyPorts":
                                    // A value that is not "true" or "false" (case-insensitive)
                                    // throws, and the catch skips it; the controller is updated
                                    // only when the flag actually changes.
                                    bool v = bool.Parse(value);
                                    if (v != globalSettings.verifyPorts)
                                    {
                                        globalSettings.verifyPorts = v;
                                        DawController.VerifyPorts = v;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch { }
                    }

                    // The timestamp is taken after processing, so the one-second window starts
                    // from the end of this update.
                    ReceivedGlobalSettingsAt = DateTime.Now;

                    if (MyLogger.ShouldILog)
                        MyLogger.Log(TracingLevel.DEBUG, $"GlobalSettings:ReceivedGlobalSettings [" +
                        $"newsDisplayedForVersion=({globalSettings.newsDisplayedForVersion})" +
                        $", selectedMidiInPort=({globalSettings.selectedMidiInPort})" +
                        $", selectedMidiOutPort=({globalSettings.selectedMidiOutPort})" +
                        $", verifyPorts=({globalSettings.verifyPorts})" +
                        $"]");
                    // Once this is set, SetExistingButtonsPresent no longer changes the ports.
                    IsReceived = true;
                }
            }
        }

        internal static Task SaveGlobalSettings(SDConnection connection)
        {
            if (MyLogger.ShouldILog)
                MyLogger.Log(TracingLevel.DEBUG, $"GlobalSettings:SaveGlobalSettings [" +
                    $"newsDisplayedForVersion=({globalSettings.newsDisplayedForVersion})" +
                    $", MidiInDefaultPort=({globalSettings.selectedMidiInPort})" +
                    $", MidiOutDefaultPort=({globalSettings.selectedMidiOutPort})" +
                    $"]");
            // Serializes the whole instance, so verifyPorts is saved too, although the log line
            // above omits it.
            return connection.SetGlobalSettingsAsync(JObject.FromObject(globalSettings), true);
        }
    }
}
