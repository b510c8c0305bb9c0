/*
 * Implements a room as a minimal Item: the constructor sets the ID, ItemType is fixed to Room,
 * Init always returns true, and ToJson writes only id, name and item_type, the same leading keys
 * Device.ToJson uses.
 */
using Newtonsoft.Json.Linq;

namespace jalrovex.iot.spaces
{
    public class Room : Item
    {
        public override string ID { get; set; } = "";
        public override ItemName Name
        {
            get; set;
        } = new ItemName();

        public Room(string ID) { this.ID = ID; }

        public override ItemType ItemType { get; } = ItemType.Room;

        public override bool Init()
        {
            return true;
        }
        public override JObject ToJson()
        {
            JObject json = new JObject();
            json.Add("id", ID);
            json.Add("name", Name.ToJson());
            json.Add("item_type", ItemType.ToString());
            return json;
        }
    }
}
