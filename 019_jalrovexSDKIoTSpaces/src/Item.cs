using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.IoT.Spaces
{
    /// <summary>
    /// Abstract Class that rappresent a generic Item
    /// </summary>
    public abstract class Item : Tree, IItem
    {
        /// <summary>
        /// The ID of the item
        /// </summary>
        public abstract string ID { get; set; }
        /// <summary>
        /// The Name of the item
        /// </summary>
        public abstract ItemName Name { get; set; }
        /// <summary>
        /// The Type of the item
        /// </summary>
        public abstract ItemType ItemType { get; }
        /// <summary>
        /// Abstract function that Init some values from a Device, a Space or so on
        /// </summary>
        /// <returns></returns>
        public abstract bool Init();
        /// <summary>
        /// Override function th return a rappresentation of this item as a json object
        /// </summary>
        /// <returns>The json object rappresentation of the item</returns>
        public abstract JObject ToJson();
        /// <summary>
        /// Convert the Item to a string
        /// </summary>
        /// <returns>The string rappresentation of the Item</returns>
        public override string ToString()
        {
            // Name is formatted through its own ToString. A null Name gives an empty field and
            // does not throw.
            return $"[{ItemType}][ID][{ID}][NAME][{Name}]";
        }
    }
}
