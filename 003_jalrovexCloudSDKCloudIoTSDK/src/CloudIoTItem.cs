using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
    /* cloudIoT item */
    public abstract class CloudIoTItem : Tree, ICloudIoTItem
    {
        //properties
        #region properties

        //ID
        /// <summary>
        /// the ID of the item returned from the console
        /// this is used for all communication with the server
        /// </summary>
        public abstract string ID { get; set; }

        //Item Name
        /// <summary>
        /// the name of the item that the user gets to see when addressing the device in Google Assistant i.e. "Lamp"
        /// </summary>
        public abstract CloudIoTItemName Name { get; set; }

        //ItemType
        /// <summary>
        /// the item type of the item
        /// there is a human readable type in the abstract class cloudIoTItemTypes which
        /// is used by plugins which implement their own custom item
        /// </summary>
        public abstract CloudIoTItemType ItemType { get; }

        //RSA
        /// <summary>
        /// the public key of the device which is used for authentication for communications with the google api
        /// </summary>
        public abstract string RSAPublicKey { get; set; }

        /// <summary>
        /// the private key of the device which is used for authentication for communications with the google api
        /// </summary>
        public abstract string RSAPrivateKey { get; set; }

        #endregion

        //functions
        #region functions

        /// <summary>
        /// initializes the item object and registers the object in the service object
        /// </summary>
        /// <returns>returns true if initializing succeeded, false if not</returns>
        public abstract bool Init();

        #endregion
    }

    /* type device */
    public abstract class CloudIoTDevice : CloudIoTItem
    {
        //properties
        #region properties

        //HardwareVersion
        /// <summary>
        /// the HardwareVersion of the item, is also displayed in Google Assistant when asking for more information about the item
        /// </summary>
        public abstract string HardwareVersion { get; set; }

        //Manufacturer
        /// <summary>
        /// the Manufactur of the item, is also displayed in Google Assistant when asking for more information about the item
        /// </summary>
        public abstract string Manufacturer { get; set; }

        //Model
        /// <summary>
        /// the Model of the item, is also displayed in Google Assistant when asking for more information about the item
        /// </summary>
        public abstract string Model { get; set; }


        //SoftwareVersion
        /// <summary>
        /// the SoftwareVersion of the item, is also displayed in Google Assistant when asking for more information about the item
        /// </summary>
        public abstract string SoftwareVersion { get; set; }

        //Room Name
        /// <summary>
        /// the RoomName of the item, is also displayed in Google Assistant when asking for more information about the item
        /// </summary>
        public abstract string RoomName { get; set; }


        //Traits
        /// <summary>
        /// all traits of an item which are sumed up will determine the possible actions which are exposed to the google api
        /// </summary>
        public abstract List<CloudIoTDeviceTrait> Traits { get; set; }

        //Attributes
        public abstract List<CloudIoTDeviceAttribute> Attributes { get; set; }

        //Plugins supported
        /// <summary>
        /// this list determines which plugins can be added to this item to give the item additional functionality
        /// only plugins which are both in this list and the loaded plugins can be added
        /// </summary>
        public abstract List<CloudIoTPluginSupported> PluginsSupported { get; set; }

        //on message
        /// <summary>
        /// the event handler called when a google api query addresses this item
        /// </summary>
        public abstract CloudIoTDeviceMessageEvent OnMessage { get; set; }
        
        #endregion
    }

    //Name
    /// <summary>
    /// class representing the name of an item, the name attribute is what the type of the itme is called in the app view in google assistant and is what the user sees
    /// nicknames are other ways of calling the item
    /// </summary>
    public class CloudIoTItemName
    {
        /// <summary>
        /// the name of the item i.e. "Lamp"
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// the nicknames of the item i.e. "Room Light"
        /// </summary>
        public List<string> Nicknames { get; set; } = new List<string>();

        /// <summary>
        /// Returning only Name lets the item name print or bind as plain text; the nicknames are
        /// left out of this text.
        /// </summary>
        public override string ToString()
        {
            // If Name has been set to null this returns null, not an empty string, so callers that
            // format it should allow for that.
            return this.Name;
        }
    }

    //DeviceTrait
    /// <summary>
    /// represents a trait of a device
    /// </summary>
    public class CloudIoTDeviceTrait
    {
        /// <summary>
        /// setting and parameters of the trait.
        /// the setting key is a setting string is defined in the trait definition
        /// the setting value is the plugin type the setting is bound to
        /// i.e.
        /// setting key: last_attribute_value
        /// setting value: string / empty string if no plugin is bound to the setting
        /// </summary>
        public Dictionary<string, string> EveParametersBind { get; set; }

        /// <summary>
        /// the trait type of the trait
        /// this defines what functions the device has in total (i.e. a tv can be turned on/off and can change the color temperature which are two different traits)
        /// </summary>
        public CloudIoTTraitType TraitType { get; set; } = CloudIoTTraitType.Unknown;

    }

    //Attribute
    public class CloudIoTDeviceAttribute
    {
        /// <summary>
        /// Name starts as an empty string rather than null, so it can be compared or written out
        /// without a null check unless something later sets it to null.
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// Value is typed as object, so it may hold a number, bool, string or nested object;
        /// Newtonsoft.Json writes it by its runtime type, so it starts out as a JSON string until
        /// something assigns another value.
        /// </summary>
        public object Value { get; set; } = "";
        /// <summary>
        /// Value as it goes into a device's config JSON: text is taken as a ready JSON literal (a
        /// text value carries its own quotes), the empty default as "", any other value (number,
        /// bool, object) as Newtonsoft.Json writes it, so true gives true, not True.
        /// </summary>
        public string JsonValue => Value is string text ? (text == "" ? "\"\"" : text) : Newtonsoft.Json.JsonConvert.SerializeObject(Value);
    }

    /* type room, unsupported for most actions*/
    public class CloudIoTRoom : CloudIoTItem
    {
        //properties
        #region properties

        //id
        public override string ID { get; set; } = "";

        //item name
        public override CloudIoTItemName Name { get; set; } = new CloudIoTItemName();

        //item type
        public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Room;

        //RSA
        public override string RSAPublicKey { get; set; } = "";
        /// <summary>
        /// A room starts with empty key strings rather than null, so code that reads either key
        /// gets a string unless something later assigns null.
        /// </summary>
        public override string RSAPrivateKey { get; set; } = "";

        #endregion

        //contructor
        public CloudIoTRoom(string ID)
        {
            // The "" initializer runs before this body, so the argument always replaces it;
            // passing null leaves ID null, because nothing here checks the value.
            this.ID = ID;
        }

        //functions
        #region functions

        //Init
        public override bool Init()
        {
            // A room has nothing to set up, so Init always reports success; callers can rely on
            // this call never returning false for a room.
            return true;
        }

        #endregion
    }
}
