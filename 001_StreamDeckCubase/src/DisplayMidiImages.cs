/*
 * Gives default on and off button images for MIDI commands, keyed by internal names in the
 * 'category|number' form. Each list is created on its first read and then reused. The two lists
 * hold the same names in the same order, so a name can be looked up in both.
 */
using System.Collections.Generic;

namespace StreamDeck_Cubase
{
    class DisplayMidiImage
    {
        public string Name;
        public string Image;
    }

    class DisplayMidiImages
    {

        public static string CommandNotDefinedImage = "Images\\Cubase\\CommandNotDefined.png";


        private static List<DisplayMidiImage> defaultOnImages;

        public static List<DisplayMidiImage> DefaultOnImages
        {
            get
            {
                if (defaultOnImages == null)
                {
                    defaultOnImages = new List<DisplayMidiImage>();
                    defaultOnImages.Add(new DisplayMidiImage { Name = "Transport|4015", Image = "Images\\Cubase\\Play_On.png" });
                    defaultOnImages.Add(new DisplayMidiImage { Name = "Transport|4016", Image = "Images\\Cubase\\Stop_On.png" });
                }
                return defaultOnImages;
            }
        }

        private static List<DisplayMidiImage> defaultOffImages;

        public static List<DisplayMidiImage> DefaultOffImages
        {
            get
            {
                if (defaultOffImages == null)
                {
                    defaultOffImages = new List<DisplayMidiImage>();
                    // Uses the same names as the on list, such as 'Transport|4015', here paired
                    // with the matching _Off image.
                    defaultOffImages.Add(new DisplayMidiImage { Name = "Transport|4015", Image = "Images\\Cubase\\Play_Off.png" });
                    defaultOffImages.Add(new DisplayMidiImage { Name = "Transport|4016", Image = "Images\\Cubase\\Stop_Off.png" });
                }
                return defaultOffImages;
            }
        }
    }
}
