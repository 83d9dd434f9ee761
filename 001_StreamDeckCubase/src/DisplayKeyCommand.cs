/*
 * Models one key command read from JSON, whose InternalName packs a category and a command as
 * 'category|command'. The Category and Command properties and SplitInternalName split on '|' and
 * accept only exactly two parts, while BuildInternalName joins the two back together.
 */
using Newtonsoft.Json;

namespace StreamDeck_Cubase
{
    class DisplayKeyCommand
    {
        [JsonProperty(PropertyName = "DisplayName")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        public string Category
        {
            get
            {
                // For 'Transport|Start' this gives 'Transport'. A name with no '|', or with more
                // than one, gives an empty string.
                string[] splits = InternalName.Split("|".ToCharArray());
                if (splits.Length == 2)
                    return splits[0];
                return string.Empty;
            }
        }

        public string Command
        {
            get
            {
                string[] splits = InternalName.Split("|".ToCharArray());
                if (splits.Length == 2)
                    return splits[1];
                return string.Empty;
            }
        }

        public bool Isdefined
        {
            get
            {
                // Lower-casing first makes the test case-insensitive, so any DisplayName
                // containing 'Not Defined' marks the command as undefined.
                return !this.DisplayName.ToLower().Contains("not defined");
            }
        }

        public static string BuildInternalName(string category,string command)
        {
            return category + "|" + command;
        }


        public  static CategoryAndName SplitInternalName(string internalname)
        {
            string[] splits = internalname.Split("|".ToCharArray());
            if (splits.Length == 2)
                return new CategoryAndName {Category=splits[0], Name=splits[1] };
            // A malformed name yields empty strings rather than null.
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
}
