/*
 * Holds a key-command category read from JSON and compares categories by InternalName alone, so
 * two objects with the same InternalName but different display Names count as equal in hashed
 * collections.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace StreamDeck_Cubase
{
    class DisplayKeyCategory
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

    class DisplayKeyCategoryComparer : EqualityComparer<DisplayKeyCategory>
    {
        public override bool Equals(DisplayKeyCategory x, DisplayKeyCategory y)
        {
            // A null on either side is never equal, even when both are null.
            if (x == null || y == null) { return false; }
            return x.InternalName == y.InternalName;
        }

        public override int GetHashCode(DisplayKeyCategory category)
        {
            if (category == null) { return 0; }
            return (category.InternalName == null) ? 0 : category.InternalName.GetHashCode();
        }
    }
}
