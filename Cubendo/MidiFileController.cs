/*
 * Writes one debug line on cleanup when logging is on, and does nothing else.
 */
using BarRaider.SdTools;

namespace Cubendo
{
    public static class MidiFileController
    {
        public static void CleanUp()
        {
            if (MyLogger.ShouldILog)
                MyLogger.Log(TracingLevel.DEBUG, "MidiFileController:CleanUp [done]");
        }
    }
}
