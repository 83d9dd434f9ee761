/*
 * On cleanup, writes a single debug line to the plugin log if logging is on.
 */
using BarRaider.SdTools;

namespace Cubendo
{
    public static class UserSettings
    {
        public static void CleanUp()
        {
            if (MyLogger.ShouldILog)
                MyLogger.Log(TracingLevel.DEBUG, "UserSettings:CleanUp [done]");
        }
    }
}
