/*
 * Defines what every concrete item must supply, an ID, an ItemName, a fixed ItemType, Init and
 * JSON output, on top of the Tree base, and renders these in ToString as bracketed tags.
 */
using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces
{
    public abstract class Item : Tree, IItem
    {
        public abstract string ID { get; set; }
        public abstract ItemName Name { get; set; }
        public abstract ItemType ItemType { get; }

        //Abstract methods from IItem interface
        public abstract bool Init();
        public abstract JObject ToJson();

        //Object representation
        public override string ToString()
        {
            return $"[{ItemType}][ID][{ID}][NAME][{Name}]";
        }
    }
}
