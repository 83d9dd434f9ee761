/*
 * Maps key-command internal names such as 'Transport|Start' to default image paths. The list is
 * built on the first read of DefaultImages. Add writes straight into the backing field, so it
 * works only after that field has been created.
 */
using System.Collections.Generic;

namespace StreamDeck_Cubase
{
    class DisplayKeyImage
    {
        public string Name;
        public string Image;
    }

    class DisplayKeyImages
    {
        public static string CommandNotDefinedImage = "Images\\Cubase\\CommandNotDefined.png";

        private static List<DisplayKeyImage> defaultImages;

        public static List<DisplayKeyImage> DefaultImages
        {
            get
            {
                if (defaultImages == null)
                {
                    defaultImages = new List<DisplayKeyImage>();
                    Add("Transport|Start", "Images\\Cubase\\Transport\\Play.png");
                }
                return defaultImages;
            }
        }

        private static void Add(string name, string image)
        {
            defaultImages.Add(new DisplayKeyImage { Name = name, Image = image });
        }
    }
}
