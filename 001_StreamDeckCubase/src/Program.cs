/*
 * Entry point of the Stream Deck plugin. It hands control to SDWrapper.Run with the command-line
 * args and a disconnect callback, and that callback releases the plugin's controllers, settings
 * and logger.
 */
using BarRaider.SdTools;
using Cubendo;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StreamDeck_Cubase
{
    // Handle to start / stop the plugin
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // When WaitForDebug.txt sits in the plugin folder, startup blocks until a debugger
                // attaches, checking every 500 ms. Errors in this check are ignored so startup
                // continues.
                if (File.Exists(Path.Combine(Tools.PluginPath, "WaitForDebug.txt")))
                {
                    while (!Debugger.IsAttached)
                    {
                        Thread.Sleep(500);
                    }
                }
            }
            catch
            {

            }

            try
            {
                SDWrapper.Run(OnPluginDisconnect, args);
            }
            catch (Exception ex)
            {
                MyLogger.Log(TracingLevel.ERROR, $"Program:Main [Exception: {ex.ToString()}]");
            }
        }

        private static void OnPluginDisconnect()
        {
            if (MyLogger.ShouldILog) MyLogger.Log(TracingLevel.DEBUG, "Program:OnPluginDisconnect [CleanUp start]");

            DawController.CleanUp();
            MidiFileController.CleanUp();
            UserSettings.CleanUp();
            MyLogger.CleanUp();

            MyLogger.Log(TracingLevel.INFO, "Program:OnPluginDisconnect [CleanUp finished]");
        }
    }
}
