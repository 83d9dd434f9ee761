using Newtonsoft.Json;

namespace StreamDeck_Cubase
{

    /// <summary>
    /// visual representation of the Name and Iname of the midicontrol
    /// </summary>
    class DisplayMidiItem
    {
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        /// <summary>
        /// Sets both values directly with no checks, so either may be null.
        /// </summary>
        public DisplayMidiItem(string name, string iname)
        {
            this.Name = name;
            this.InternalName = iname;
        }

        public override string ToString()
        {
            // Uses " | " with spaces, unlike the bare bar used in key command internal names.
            return this.Name + " | " + this.InternalName;
        }
    }
}
