/*
 * Pairs a MIDI command's display Name with its InternalName for JSON binding, and shows both as
 * 'Name : InternalName' in text.
 */
using Newtonsoft.Json;

namespace StreamDeck_Cubase
{
    class DisplayMidiCommand
    {
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "InternalName")]
        public string InternalName { get; set; }

        public override string ToString()
        {
            return this.Name + " : " + InternalName;
        }
    }

}
