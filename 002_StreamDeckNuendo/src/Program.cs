/*
 * Starts a plugin through BarRaider's SDWrapper and defines the small data types it uses for
 * commands, categories and images. Main can first block until a debugger attaches, then hands
 * control to SDWrapper.Run, passing OnPluginDisconnect, which cleans up the DAW and MIDI file
 * controllers, the user settings and the logger in that order. Commands are named
 * "Category|Command". DisplayKeyCommand builds and splits these names, and ButtonType matches them
 * to decide when a key acts. The default image lists are built on first access and keep the same
 * list instance afterwards.
 */
using BarRaider.SdTools;
using Cubendo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StreamDeck_Nuendo
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // A marker file in the plugin folder turns on a loop that polls every 500 ms until
                // a debugger attaches; the empty catch lets startup continue if the check throws.
                if (File.Exists(Path.Combine(Tools.PluginPath, "WaitForDebug.txt")))
                {
                    // WaitForDebug
                    while (!System.Diagnostics.Debugger.IsAttached)
                        System.Threading.Thread.Sleep(500);
                }
            }
            catch { }
            try
            {
                // Any exception escaping the wrapper is logged at ERROR level and not rethrown, so
                // Main still returns normally.
                BarRaider.SdTools.SDWrapper.Run(OnPluginDisconnect, args);
            }
            catch (Exception ex)
            {
                MyLogger.Log(TracingLevel.ERROR, $"Program:Main [Exception: {ex}]");
            }
        }

        static void OnPluginDisconnect()
        {
            // The ShouldILog check skips building the debug message when debug logging is off.
            if (MyLogger.ShouldILog) MyLogger.Log(TracingLevel.DEBUG, "Program:OnPluginDisconnect [CleanUp start]");
            DawController.CleanUp();
            MidiFileController.CleanUp();
            UserSettings.CleanUp();
            MyLogger.CleanUp();
            MyLogger.Log(TracingLevel.INFO, "Program:OnPluginDisconnect [CleanUp finished]");
        }
    }

    class ButtonType
    {

        // Since there is no way to decide if a button is pushed quickly or down-then-up we need to know
        // here if a button should do something on down or up.
        static List<string> HoldButtons = new List<string> { "Transport|Fast Forward", "Transport|Fast Rewind", "Transport|Forward", "Transport|Rewind" };
        /// <summary>
        /// The match is exact and case-sensitive on the full internal name: "Transport|Rewind"
        /// gives false here, but "transport|rewind" gives true. IsHoldButton always returns the
        /// opposite result for the same input.
        /// </summary>
        public static bool IsPushButton(string command)
        {
            if (ButtonType.HoldButtons.Contains(command))
                return false;
            return true;
        }

        public static bool IsHoldButton(string command)
        {
            if (ButtonType.HoldButtons.Contains(command))
                return true;
            return false;
        }
    }

    internal class DisplayKeyCategory
    {
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Two categories are equal only by InternalName, so differing display Names still match. A
    /// null on either side is unequal, even when both are null. A null category or a null
    /// InternalName hashes to 0, which stays consistent with Equals.
    /// </summary>
    class DisplayKeyCategoryComparer : EqualityComparer<DisplayKeyCategory>
    {
        public override bool Equals(DisplayKeyCategory x, DisplayKeyCategory y)
        {
            if (x == null || y == null)
                return false;

            return x.InternalName == y.InternalName;
        }

        public override int GetHashCode(DisplayKeyCategory category)
        {
            if (Object.ReferenceEquals(category, null))
                return 0;

            return category.InternalName == null ? 0 : category.InternalName.GetHashCode();
        }
    }

    class DisplayKeyCommand
    {
        [JsonProperty(PropertyName = "DisplayName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        /// <summary>
        /// InternalName must be non-null. The name must split into exactly two parts:
        /// "Transport|Start" gives "Transport", while "A|B|C" or "Start" gives an empty string.
        /// </summary>
        public string Category
        {
            get
            {
                var parts = this.InternalName.Split("|".ToCharArray());
                if (parts.Length == 2)
                    return parts[0];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same two-part rule as Category, returning the part after the separator, or an
        /// empty string.
        /// </summary>
        public string Command
        {
            get
            {
                var parts = this.InternalName.Split("|".ToCharArray());
                if (parts.Length == 2)
                    return parts[1];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Does a case-insensitive substring test on DisplayName, which must be non-null. "Command
        /// Not Defined" counts as undefined.
        /// </summary>
        public bool Isdefined
        {
            get
            {
                return !this.DisplayName.ToLower().Contains("not defined");
            }
        }

        /// <summary>
        /// Round-trips with SplitInternalName only when neither argument contains '|'. ("A|B","C")
        /// builds "A|B|C", which splits into three parts and comes back as two empty strings.
        /// </summary>
        public static string BuildInternalName(string category, string command)
        {
            return category + "|" + command;
        }

        public static CategoryAndName SplitInternalName(string internalname)
        {
            var parts = internalname.Split("|".ToCharArray());
            if (parts.Length == 2)
                return new CategoryAndName { Category = parts[0], Name = parts[1] };
            else
                return new CategoryAndName { Category = string.Empty, Name = string.Empty };
        }

        public override string ToString()
        {
            return this.DisplayName;
        }
    }

    class CategoryAndName
    {
        public string Category { get; set; }
        public string Name { get; set; }
    }

    class DisplayKeyImage
    {
        public string Name;
        public string Image;
    }

    internal class DisplayKeyImages
    {
        private static List<DisplayKeyImage> defaultImages;
        /// <summary>
        /// Add writes straight to the backing field, so it only works after that field has been
        /// assigned here.
        /// </summary>
        public static List<DisplayKeyImage> DefaultImages
        {
            get
            {
                if (defaultImages == null)
                {
                    defaultImages = new List<DisplayKeyImage>();

                    Add("Transport|Start", @"Images\Nuendo\Transport\Play.png");
                }
                return defaultImages;
            }
        }

        static void Add(string name, string image)
        {
            defaultImages.Add(new DisplayKeyImage { Name = name, Image = image });
        }

        public static string CommandNotDefinedImage = @"Images\Nuendo\CommandNotDefined.png";
    }

    class DisplayMidiCommand
    {
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        public override string ToString()
        {
            return this.Name + " : " + this.InternalName;
        }
    }

    class DisplayMidiImage
    {
        public string Name;
        public string Image;
    }

    internal class DisplayMidiImages
    {
        private static List<DisplayMidiImage> defaultOnImages;
        private static List<DisplayMidiImage> defaultOffImages;
        /// <summary>
        /// The on and off lists use the same Name keys, so a command's two images pair up by Name.
        /// Each getter builds its list once and then returns the same instance.
        /// </summary>
        public static List<DisplayMidiImage> DefaultOnImages
        {
            get
            {
                if (defaultOnImages == null)
                {
                    defaultOnImages = new List<DisplayMidiImage>();

                    defaultOnImages.Add(new DisplayMidiImage { Name = "Transport|4015", Image = @"Images\Nuendo\Play_On.png" });
                    defaultOnImages.Add(new DisplayMidiImage { Name = "Transport|4016", Image = @"Images\Nuendo\Stop_On.png" });
                }
                return defaultOnImages;
            }
        }

        public static List<DisplayMidiImage> DefaultOffImages
        {
            get
            {
                if (defaultOffImages == null)
                {
                    defaultOffImages = new List<DisplayMidiImage>();

                    defaultOffImages.Add(new DisplayMidiImage { Name = "Transport|4015", Image = @"Images\Nuendo\Play_Off.png" });
                    defaultOffImages.Add(new DisplayMidiImage { Name = "Transport|4016", Image = @"Images\Nuendo\Stop_Off.png" });
                }
                return defaultOffImages;
            }
        }

        public static string CommandNotDefinedImage = @"Images\Nuendo\CommandNotDefined.png";
    }

    /// <summary>
    /// Takes both values only through the constructor. There is no parameterless constructor.
    /// </summary>
    class DisplayMidiItem
    {
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        public DisplayMidiItem(string name, string iname)
        {
            Name = name;
            InternalName = iname;
        }

        /// <summary>
        /// Uses " | " with spaces, so this text differs from the separator in internal names and
        /// cannot be split back with SplitInternalName.
        /// </summary>
        public override string ToString()
        {
            return Name + " | " + InternalName;
        }
    }
}
