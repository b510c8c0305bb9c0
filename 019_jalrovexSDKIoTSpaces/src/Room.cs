/*
 * Implements Item for rooms. A room's ID is set by the constructor, and its JSON carries only id,
 * name and item_type.
 */
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Spaces
{
    public class Room : Item
    {
        public override string ID { get; set; } = "";

        public override ItemName Name { get; set; } = new ItemName();

        public override ItemType ItemType { get; } = ItemType.Room;

        public Room(string ID)
        {
            this.ID = ID;
        }

        /// <summary>
        /// A room has nothing to prepare, so initialization always reports success.
        /// </summary>
        public override bool Init()
        {
            return true;
        }

        
        public override JObject ToJson()
        {
            JObject Result = new JObject();
            Result.Add("id", ID);
            Result.Add("name", Name.ToJson());
            Result.Add("item_type", ItemType.ToString());
            return Result;
        }
    }
}
