using BarRaider.SdTools;

namespace Cubendo
{
    /// <summary>
    /// Holds the MIDI ports and the verify flag that the global settings hand it.
    /// </summary>
    public static class DawController
    {
        public const string MidiInDefaultPort = "Cubendo In";
        public const string MidiOutDefaultPort = "Cubendo Out";

        public static string MidiInPort { get; set; } = MidiInDefaultPort;
        public static string MidiOutPort { get; set; } = MidiOutDefaultPort;
        public static bool VerifyPorts { get; set; }

        public static void CleanUp()
        {
            if (MyLogger.ShouldILog)
                MyLogger.Log(TracingLevel.DEBUG, $"DawController:CleanUp [MidiInPort=({MidiInPort}), MidiOutPort=({MidiOutPort})]");
        }
    }
}
