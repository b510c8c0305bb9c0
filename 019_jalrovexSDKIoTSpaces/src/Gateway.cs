/*
 * Builds a gateway's rooms and devices from a voice-control JSON document and keeps them in two
 * lists. InitFromVoiceControlJson walks the top-level items: each ROOM becomes a Room child of the
 * gateway, each DEVICE becomes a direct device child, and devices nested in a room are attached
 * under that room. ParseVoiceDeviceJson turns one device object into a typed device, names it, and
 * converts its traits into DeviceTrait entries with binding keys plus DeviceAttribute entries
 * whose values are mostly JSON text fragments. Every parsed device, in a room or not, is also
 * appended to the flat Devices list, so Devices.Count counts them all.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace jalrovex.SDK.IoT.Spaces
{
    /// <summary>
    /// A Device that also owns the rooms and devices read from the voice document. Its own Traits,
    /// Attributes, SecuritySettings and OnMessage start as null, and nothing in this class sets
    /// them.
    /// </summary>
    public class Gateway : Device
    {
        #region Properties
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override bool IsOnline { get; set; }
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        /// <summary>
        /// Fixed to ItemType.Gateway with no setter, so every instance reports the same type.
        /// </summary>
        public override ItemType ItemType { get; } = ItemType.Gateway;

        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceSecurity SecuritySettings { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }

        /// <summary>
        /// Flat list of every parsed device, whether it sits in a room or directly under the
        /// gateway. Only InitFromVoiceControlJson adds to it and nothing clears it, so a second
        /// call appends a second copy of each device.
        /// </summary>
        public List<Device> Devices { get; private set; } = new List<Device>();
        /// <summary>
        /// Rooms in document order. Each room is added here and made a child before its nested
        /// devices are parsed, so a room whose devices all fail still appears.
        /// </summary>
        public List<Room> Rooms { get; private set; } = new List<Room>();
        #endregion

        #region Constructors
        /// <summary>
        /// The ID given here is kept only until InitFromVoiceControlJson finds a voiceUuid, which
        /// replaces it.
        /// </summary>
        public Gateway(string ID) : base()
        {
            this.ID = ID;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Does no work and returns true; the gateway's contents come from InitFromVoiceControlJson
        /// instead.
        /// </summary>
        public override bool Init()
        {
            return true;
        }

        /// <summary>
        /// Returns false only when an exception reaches the outer catch. The expected shape is an
        /// object with voiceUuid and items, where each item has name, nodeType and id, and a ROOM
        /// may carry its own items array of device objects.
        /// </summary>
        public bool InitFromVoiceControlJson(string jsonData)
        {
            // Null or empty input leaves Rooms and Devices untouched and returns true.
            if (!string.IsNullOrEmpty(jsonData))
            {
                try
                {
                    // Any parse failure, or any exception thrown outside the per-device try in a
                    // room, ends in the outer catch, which returns false. Items read before that
                    // point stay in Rooms and Devices, and the rest of the items are not read.
                    JObject o = JObject.Parse(jsonData);
                    // A document without voiceUuid or items is skipped without error and the call
                    // still returns true. JObject.Parse throws for JSON whose root is not an
                    // object, and the outer catch turns that into false.
                    if (o != null && o.ContainsKey("voiceUuid") && o.ContainsKey("items"))
                    {
                        // The ID is overwritten before the emptiness check, so an empty voiceUuid
                        // leaves the gateway with an empty ID and no items read. Hyphens are
                        // dropped: a voiceUuid of "ab-12-cd" becomes "ab12cd", which then prefixes
                        // every device ID.
                        this.ID = o["voiceUuid"].ToString().Replace("-", "");
                        if (!string.IsNullOrEmpty(this.ID))
                        {
                            // If items is not a JSON array, the as-cast yields null and the
                            // foreach throws into the outer catch. An element that is not an
                            // object fails the JObject cast the same way.
                            foreach (JObject item in o["items"] as JArray)
                            {
                                // Items lacking name, nodeType or id are passed over silently, as
                                // are nodeType values other than ROOM and DEVICE.
                                if (item != null && item.ContainsKey("name") && item.ContainsKey("nodeType") && item.ContainsKey("id"))
                                {
                                    string name = item["name"].ToString();
                                    string nodeType = item["nodeType"].ToString();

                                    switch (nodeType)
                                    {
                                        case "ROOM":
                                            // Room IDs use the raw id text, without the gateway
                                            // prefix that device IDs receive. No check for
                                            // repeated ids is made, so a duplicate room is added
                                            // twice.
                                            Room room = new Room(item["id"].ToString());
                                            room.Name = new ItemName() { Name = name };
                                            this.Rooms.Add(room);
                                            // Rooms become direct children of the gateway; their
                                            // devices are attached to the room below.
                                            this.AddChild(room);

                                            if (item.ContainsKey("items"))
                                            {
                                                // This foreach and its JObject cast sit outside the
                                                // per-device try, so a non-array items value or a
                                                // non-object entry throws to the outer catch and
                                                // stops the whole load.
                                                foreach (JObject nestedItem in item["items"] as JArray)
                                                {
                                                    // Only failures for a single device are absorbed
                                                    // here: that device is skipped and the loop goes on
                                                    // with the next entry.
                                                    try
                                                    {
                                                        // Passing the room's name sets RoomName on each
                                                        // nested device.
                                                        Device device = ParseVoiceDeviceJson(nestedItem, this.ID, room.Name.Name);
                                                        if (device != null)
                                                        {
                                                            // Init runs before the device is attached, so a
                                                            // device whose Init throws is never added to the
                                                            // room or to Devices.
                                                            device.Init();
                                                            // Room devices are children of the room, not of the
                                                            // gateway, yet still go into the gateway's flat
                                                            // Devices list.
                                                            room.AddChild(device);
                                                            this.Devices.Add(device);
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                    }
                                                }
                                            }
                                            break;
                                        case "DEVICE":
                                            // Top-level devices get the default empty room name
                                            // and become direct children of the gateway. This call
                                            // has no try of its own, so any exception here ends
                                            // the whole call with false.
                                            Device d = ParseVoiceDeviceJson(item, this.ID);
                                            if (d != null)
                                            {
                                                d.Init();
                                                this.AddChild(d);
                                                this.Devices.Add(d);
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // True once the document was read to its end, whether or not it held rooms or
            // devices. Callers must inspect Rooms and Devices to learn what was loaded.
            return true;
        }

        /// <summary>
        /// Returns null, which both callers skip, when the object is null, lacks id or traits, or
        /// has a deviceType not matched below. Exceptions are not caught here; they go to whichever
        /// catch the caller provides.
        /// </summary>
        private Device ParseVoiceDeviceJson(JObject device, string gatewayID = "", string roomName = "")
        {
            Device d = null;
            if (device != null && device.ContainsKey("id")
                && device.ContainsKey("traits"))
            {
                string deviceID = device["id"].ToString();
                // With gatewayID "ab12" and id "7" the device ID becomes "ab12_d_7"; an empty
                // gatewayID keeps the bare id.
                if (!string.IsNullOrEmpty(gatewayID)) { deviceID = gatewayID + "_d_" + deviceID; }

                // A missing deviceType makes this indexer return null and throws here. For a
                // device inside a room, the per-device catch absorbs this. For a top-level device,
                // the outer catch in InitFromVoiceControlJson takes it and returns false.
                switch (device["deviceType"].ToString())
                {
                    // Each case matches the deviceType text exactly and case-sensitively, builds
                    // the matching device class and gives it an empty attribute list, which the
                    // trait parsing below appends to.
                    case "BLINDS":
                        d = new Items.Blinds(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "CURTAIN":
                        d = new Items.Curtain(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "GATE":
                        d = new Items.Gate(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "LOCK":
                        d = new Items.Lock(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SHUTTER":
                        d = new Items.Shutter(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SWITCH":
                        d = new Items.Switch(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "WINDOW":
                        d = new Items.Window(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "VALVE":
                        d = new Items.Valve(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "FAN":
                        d = new Items.Fan(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "TELEVISION":
                        d = new Items.Television(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SOUNDBAR":
                        d = new Items.SoundBar(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SPRINKLER":
                        d = new Items.Sprinkler(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "OUTLET":
                        d = new Items.Outlet(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "KETTLE":
                        d = new Items.Kettle(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "GARAGE_DOOR":
                        d = new Items.GarageDoor(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "DOOR":
                        d = new Items.Door(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SCENE":
                        d = new Items.Scene(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "LIGHT":
                        d = new Items.Light(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "THERMOSTAT":
                        d = new Items.Thermostat(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "AC_UNIT":
                        d = new Items.AcUnit(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "AIR_FRESHENER":
                        d = new Items.AirFreshener(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "AIR_PURIFIER":
                        d = new Items.AirPurifier(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "AWNING":
                        d = new Items.Awning(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "BOILER":
                        d = new Items.Boiler(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "CLOSET":
                        d = new Items.Closet(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "DRAWER":
                        d = new Items.Drawer(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "HEATER":
                        d = new Items.Heater(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "HOOD":
                        d = new Items.Hood(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "PERGOLA":
                        d = new Items.Pergola(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "REFRIGERATOR":
                        d = new Items.Refrigerator(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SHOWER":
                        d = new Items.Shower(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "SPEAKER":
                        d = new Items.Speaker(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                    case "WATER_HEATER":
                        d = new Items.WaterHeater(deviceID);
                        d.Attributes = new List<DeviceAttribute>();
                        break;
                };

                // Everything below runs only for a recognised deviceType.
                if (d != null)
                {
                    // A nicknames value that is missing or not an array leaves the device with
                    // just its name. The name itself is required: a missing name makes
                    // device["name"] null and ToString throws, which drops the device in a room or
                    // fails the load at top level.
                    JArray nicknames = device["nicknames"] as JArray;
                    if (nicknames != null)
                    {
                        d.Name = new ItemName();
                        d.Name.Name = device["name"].ToString();
                        foreach (JToken n in nicknames)
                        {
                            // Each nickname token is converted to a string and added in document
                            // order; repeats are not filtered.
                            string tmpName = (string)n;
                            d.Name.Nicknames.Add(tmpName);
                        }
                    }
                    else
                    {
                        d.Name = new ItemName();
                        d.Name.Name = device["name"].ToString();
                    }

                    // Version, manufacturer and model are fixed text set on every parsed device,
                    // not read from the document.
                    d.HardwareVersion = "1.0.0";
                    d.Manufacturer = "Jalrovex S.r.l.";
                    d.Model = "IoT Smart Device";
                    d.SoftwareVersion = "1.0.0";
                    d.RoomName = roomName;

                    // Traits that are missing or not an array give an empty trait list. Each trait
                    // needs traitType and a non-empty eveBind to be considered; otherwise trType
                    // stays Unknown and the trait is left out.
                    JArray traits = device["traits"] as JArray;
                    List<DeviceTrait> t = new List<DeviceTrait>();
                    if (traits != null)
                    {
                        // The JObject cast throws for a non-object trait entry, which drops the
                        // whole device.
                        foreach (JObject trait in traits)
                        {
                            TraitType trType = TraitType.Unknown;
                            // Collects the binding keys of this one trait: every recognised case
                            // adds "eveBind", and some add further keys such as
                            // temperatureInfoEveBind or muteSwitchEveBind.
                            Dictionary<string, string> eveBind = new Dictionary<string, string>();
                            if (trait.ContainsKey("traitType") && trait.ContainsKey("eveBind") && !string.IsNullOrEmpty(trait["eveBind"].ToString()))
                            {
                                // Attributes go on the device, not on the trait, so two traits of
                                // the same type add repeated attribute names and nothing removes
                                // them. Values are mostly JSON text: strings carry their own
                                // quotes and booleans are lowercase true or false.
                                switch (trait["traitType"].ToString())
                                {
                                    case "ON_OFF":
                                        trType = TraitType.OnOff;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());
                                        break;
                                    case "COLOR_SETTINGS":
                                        trType = TraitType.ColorSettings;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        if (trait.ContainsKey("colorMode"))
                                        {
                                            // Any colorMode other than exactly "hsv" becomes
                                            // "rgb", as does a missing colorMode. The value keeps
                                            // its quotes so it reads as a JSON string.
                                            string colorModel = trait["colorMode"].ToString() == "hsv" ? "hsv" : "rgb";
                                            d.Attributes.Add(new DeviceAttribute() { Name = "colorModel", Value = $"\"{colorModel}\"" });
                                        }
                                        else
                                        {
                                            d.Attributes.Add(new DeviceAttribute() { Name = "colorModel", Value = $"\"rgb\"" });
                                        }

                                        // The extra binding is added whenever both keys exist,
                                        // even if hasColorTemperature is false. The range
                                        // attribute also needs hasColorTemperature to parse as
                                        // true and both limits to parse as whole numbers, so a
                                        // limit of "2700.5" leaves it out.
                                        if (trait.ContainsKey("hasColorTemperature") && trait.ContainsKey("temperatureInfoEveBind"))
                                        {
                                            eveBind.Add("temperatureInfoEveBind", trait["temperatureInfoEveBind"].ToString());
                                            bool colorTemperature = false;
                                            int temperatureMin = 0;
                                            int temperatureMax = 0;
                                            if ((trait.ContainsKey("hasColorTemperature") && Boolean.TryParse(trait["hasColorTemperature"].ToString(), out colorTemperature)) && colorTemperature &&
                                                trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") &&
                                                Int32.TryParse(trait["temperatureMin"].ToString(), out temperatureMin) && Int32.TryParse(trait["temperatureMax"].ToString(), out temperatureMax))
                                            {
                                                // Limits are clamped to 2000..9000 K: min 1500 and
                                                // max 10000 give
                                                // {"temperatureMinK":2000,"temperatureMaxK":9000}.
                                                // The min is only raised and the max only lowered,
                                                // and their order is not compared.
                                                if (temperatureMin < 2000) { temperatureMin = 2000; }
                                                if (temperatureMax > 9000) { temperatureMax = 9000; }
                                                d.Attributes.Add(new DeviceAttribute() { Name = "colorTemperatureRange", Value = $"{{\"temperatureMinK\":{temperatureMin},\"temperatureMaxK\":{temperatureMax}}}" });
                                            }
                                        }
                                        break;
                                    case "BRIGHTNESS":
                                        trType = TraitType.Brightness;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());
                                        break;
                                    case "OPEN_CLOSE":
                                        trType = TraitType.OpenClose;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        // Each of the three flags below is added only when its key
                                        // exists and parses as a boolean, and the parsed value is
                                        // written in lowercase, so false is stored as well as
                                        // true.
                                        if (trait.ContainsKey("supportOnlyFullOpenClose"))
                                        {
                                            bool val;
                                            if (Boolean.TryParse(trait["supportOnlyFullOpenClose"].ToString(), out val))
                                            {
                                                d.Attributes.Add(new DeviceAttribute() { Name = "discreteOnlyOpenClose", Value = $"{val.ToString().ToLower()}" });
                                            }
                                        }

                                        if (trait.ContainsKey("commandOnly"))
                                        {
                                            bool val;
                                            if (Boolean.TryParse(trait["commandOnly"].ToString(), out val))
                                            {
                                                d.Attributes.Add(new DeviceAttribute() { Name = "commandOnlyOpenClose", Value = $"{val.ToString().ToLower()}" });
                                            }
                                        }

                                        if (trait.ContainsKey("queryOnly"))
                                        {
                                            bool val;
                                            if (Boolean.TryParse(trait["queryOnly"].ToString(), out val))
                                            {
                                                d.Attributes.Add(new DeviceAttribute() { Name = "queryOnlyOpenClose", Value = $"{val.ToString().ToLower()}" });
                                            }
                                        }

                                        // Directions match case-insensitively and are written in
                                        // uppercase, with unknown entries dropped:
                                        // ["up","Left","diag"] gives ["UP","LEFT"].
                                        if (trait.ContainsKey("directions"))
                                        {
                                            JArray dirArray = trait["directions"] as JArray;
                                            if (dirArray != null)
                                            {
                                                string directions = "[";
                                                foreach (JToken dir in dirArray)
                                                {
                                                    switch (((string)dir).ToLower())
                                                    {
                                                        case "up":
                                                            directions += "\"UP\",";
                                                            break;
                                                        case "down":
                                                            directions += "\"DOWN\",";
                                                            break;
                                                        case "left":
                                                            directions += "\"LEFT\",";
                                                            break;
                                                        case "right":
                                                            directions += "\"RIGHT\",";
                                                            break;
                                                        case "in":
                                                            directions += "\"IN\",";
                                                            break;
                                                        case "out":
                                                            directions += "\"OUT\",";
                                                            break;
                                                    }
                                                }
                                                // The trailing comma is trimmed before the closing
                                                // bracket is added; an empty array gives [].
                                                if (dirArray.Count() > 0) { directions = directions.Substring(0, directions.Length - 1); }
                                                directions += "]";
                                                d.Attributes.Add(new DeviceAttribute() { Name = "openDirection", Value = directions });
                                            }
                                        }
                                        break;
                                    case "ROTATION":
                                        trType = TraitType.Rotation;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        int rotMin = 0;
                                        int rotMax = 0;
                                        // supportsPercent and supportsDegrees are set only when
                                        // both rotation limits parse as whole numbers; rotationMin
                                        // 0 and rotationMax 180 give
                                        // {"rotationDegreesMin":0,"rotationDegreesMax":180}.
                                        if (trait.ContainsKey("rotationMin") && trait.ContainsKey("rotationMax") && Int32.TryParse(trait["rotationMin"].ToString(), out rotMin) && Int32.TryParse(trait["rotationMax"].ToString(), out rotMax))
                                        {
                                            d.Attributes.Add(new DeviceAttribute() { Name = "supportsPercent", Value = $"true" });
                                            d.Attributes.Add(new DeviceAttribute() { Name = "supportsDegrees", Value = $"true" });
                                            d.Attributes.Add(new DeviceAttribute() { Name = "rotationDegreesRange", Value = $"{{\"rotationDegreesMin\":{rotMin},\"rotationDegreesMax\":{rotMax}}}" });
                                        }

                                        bool cRot;
                                        // Read from the key supportContinuosRotation exactly as
                                        // spelled there, and stored under the attribute name
                                        // supportsContinuousRotation.
                                        if (trait.ContainsKey("supportContinuosRotation") && Boolean.TryParse(trait["supportContinuosRotation"].ToString(), out cRot))
                                        {
                                            d.Attributes.Add(new DeviceAttribute() { Name = "supportsContinuousRotation", Value = $"{cRot.ToString().ToLower()}" });
                                        }
                                        break;
                                    case "LOCK_UNLOCK":
                                        trType = TraitType.LockUnlock;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());
                                        break;
                                    case "FAN_SPEED":
                                        trType = TraitType.FanSpeed;
                                        eveBind.Add("eveBind", trait["speeds"].ToString());

                                        // speedsLanguage must be an array of objects; each entry
                                        // becomes one speed, in order, named speed_0, speed_1 and
                                        // so on.
                                        if (trait.ContainsKey("speedsLanguage"))
                                        {
                                            JObject speeds = new JObject();
                                            JArray speedsArray = new JArray();
                                            JArray speedsLanguageArray = trait["speedsLanguage"] as JArray;
                                            if (speedsLanguageArray != null)
                                            {
                                                int it = 0;
                                                foreach (JObject languageSpeed in speedsLanguageArray)
                                                {
                                                    JObject singleSpeed = new JObject();
                                                    JArray values = new JArray();
                                                    singleSpeed.Add("speed_name", $"speed_{it}");
                                                    // An entry without value or lang still uses up an
                                                    // index and yields a speed with an empty
                                                    // speed_values array.
                                                    if (languageSpeed.ContainsKey("value") && languageSpeed.ContainsKey("lang"))
                                                    {
                                                        JObject singleValue = new JObject();
                                                        JArray synonyms = new JArray();
                                                        synonyms.Add(languageSpeed["value"].ToString());
                                                        singleValue.Add("speed_synonym", synonyms);
                                                        string lang = languageSpeed["lang"].ToString();
                                                        // Only "it" and "it-it" become "it"; any other text,
                                                        // including "IT", becomes "en", since the match is
                                                        // case-sensitive.
                                                        switch (lang)
                                                        {
                                                            case "it":
                                                            case "it-it":
                                                                lang = "it";
                                                                break;
                                                            case "en":
                                                            case "en-en":
                                                            default:
                                                                lang = "en";
                                                                break;
                                                        }
                                                        singleValue.Add("lang", lang);
                                                        values.Add(singleValue);
                                                    }
                                                    singleSpeed.Add("speed_values", values);
                                                    speedsArray.Add(singleSpeed);

                                                    it++;
                                                }
                                                speeds.Add("speeds", speedsArray);
                                                speeds.Add("ordered", true);
                                                // [{"value":"low","lang":"it-it"}] gives
                                                // {"speeds":[{"speed_name":"speed_0","speed_values":[{"speed_synonym":["low"],"lang":"it"}]}],"ordered":true}.
                                                // Unlike most attributes, the value is a JObject
                                                // rather than JSON text.
                                                d.Attributes.Add(new DeviceAttribute() { Name = "availableFanSpeeds", Value = speeds });
                                            }
                                        }
                                        break;
                                    case "VOLUME":
                                        trType = TraitType.Volume;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        int volMin = 0;
                                        int volMax = 0;
                                        // Both limits must parse as whole numbers, and the maximum
                                        // is stored as an int.
                                        if (trait.ContainsKey("volumeMin") && trait.ContainsKey("volumeMax") && Int32.TryParse(trait["volumeMin"].ToString(), out volMin) && Int32.TryParse(trait["volumeMax"].ToString(), out volMax))
                                        {
                                            d.Attributes.Add(new DeviceAttribute() { Name = "volumeMaxLevel", Value = volMax });
                                        }

                                        int stepVol = 0;
                                        if (trait.ContainsKey("incrementStep") && Int32.TryParse(trait["incrementStep"].ToString(), out stepVol))
                                        {
                                            // The step is stored as an int, added only when
                                            // incrementStep parses as a whole number.
                                            d.Attributes.Add(new DeviceAttribute() { Name = "levelStepSize", Value = stepVol });
                                        }

                                        int volDef = 0;
                                        if (trait.ContainsKey("defaultValue") && Int32.TryParse(trait["defaultValue"].ToString(), out volDef))
                                        {
                                            // When defaultValue parses, it is stored as
                                            // volumeDefaultPercentage.
                                            d.Attributes.Add(new DeviceAttribute() { Name = "volumeDefaultPercentage", Value = volDef });
                                        }

                                        // The presence of muteSwitchEveBind alone turns on mute
                                        // support; its value is only copied into the bindings.
                                        if (trait.ContainsKey("muteSwitchEveBind"))
                                        {
                                            eveBind.Add("muteSwitchEveBind", trait["muteSwitchEveBind"].ToString());
                                            d.Attributes.Add(new DeviceAttribute() { Name = "volumeCanMuteAndUnmute", Value = $"true" });
                                        }
                                        break;
                                    case "SENSOR_STATE":
                                        trType = TraitType.SensorState;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());
                                        break;
                                    case "TEMPERATURE_SETTINGS":
                                        trType = TraitType.TemperatureSettings;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        int limitMin = 0;
                                        int limitMax = 0;
                                        int bufferHeatCool = 0;

                                        // All eight keys must exist, and min, max and
                                        // bufferHeatcoolRange must parse as whole numbers. If any
                                        // part fails, this trait gets no attributes and no extra
                                        // bindings, though the trait itself is still kept with its
                                        // eveBind.
                                        if (trait.ContainsKey("modes") && trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && trait.ContainsKey("incrementStep") && trait.ContainsKey("unit") && trait.ContainsKey("bufferHeatcoolRange") && trait.ContainsKey("currentTemperatureAmbientEveBind") && trait.ContainsKey("currentActiveModeEveBind") && Int32.TryParse(trait["temperatureMin"].ToString(), out limitMin) && Int32.TryParse(trait["temperatureMax"].ToString(), out limitMax) && Int32.TryParse(trait["bufferHeatcoolRange"].ToString(), out bufferHeatCool))
                                        {
                                            eveBind.Add("currentTemperatureAmbientEveBind", trait["currentTemperatureAmbientEveBind"].ToString());
                                            eveBind.Add("currentActiveModeEveBind", trait["currentActiveModeEveBind"].ToString());

                                            JArray modesArray = trait["modes"] as JArray;
                                            if (modesArray != null)
                                            {
                                                string modes = "[";
                                                foreach (JToken mode in modesArray)
                                                {
                                                    // Modes match case-insensitively and are written in
                                                    // lowercase; "fanOnly" becomes "fan-only" and
                                                    // unknown modes are dropped, so ["Heat","cool","x"]
                                                    // gives ["heat","cool"].
                                                    switch (((string)mode).ToLower())
                                                    {
                                                        case "off":
                                                            modes += "\"off\",";
                                                            break;
                                                        case "heat":
                                                            modes += "\"heat\",";
                                                            break;
                                                        case "cool":
                                                            modes += "\"cool\",";
                                                            break;
                                                        case "on":
                                                            modes += "\"on\",";
                                                            break;
                                                        case "heatcool":
                                                            modes += "\"heatcool\",";
                                                            break;
                                                        case "auto":
                                                            modes += "\"auto\",";
                                                            break;
                                                        case "fanonly":
                                                            modes += "\"fan-only\",";
                                                            break;
                                                        case "purifier":
                                                            modes += "\"purifier\",";
                                                            break;
                                                        case "eco":
                                                            modes += "\"eco\",";
                                                            break;
                                                        case "dry":
                                                            modes += "\"dry\",";
                                                            break;
                                                    }
                                                }
                                                // Checking for a trailing comma means an array with
                                                // no recognised modes still gives [].
                                                if (modes.EndsWith(",")) { modes = modes.Substring(0, modes.Length - 1); }
                                                modes += "]";
                                                d.Attributes.Add(new DeviceAttribute() { Name = "availableThermostatModes", Value = modes });
                                            }

                                            // The limits are inserted as read: 16 and 30 give
                                            // {"minThresholdCelsius":16,"maxThresholdCelsius":30}.
                                            d.Attributes.Add(new DeviceAttribute() { Name = "thermostatTemperatureRange", Value = $"{{\"minThresholdCelsius\":{limitMin},\"maxThresholdCelsius\":{limitMax}}}" });
                                            // Only exactly "F" keeps Fahrenheit; any other unit
                                            // text becomes "C".
                                            string unit = trait["unit"].ToString() == "F" ? "F" : "C";
                                            d.Attributes.Add(new DeviceAttribute() { Name = "thermostatTemperatureUnit", Value = $"\"{unit}\"" });
                                            // The buffer is stored as an int, not as text.
                                            d.Attributes.Add(new DeviceAttribute() { Name = "bufferRangeCelsius", Value = bufferHeatCool });
                                        }
                                        break;
                                    case "TEMPERATURE_CONTROL":
                                        trType = TraitType.TemperatureControl;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        float limit_min = 0f;
                                        float limit_max = 0f;
                                        // Limits may be fractional here. Output uses the invariant
                                        // culture, so the fragment always has a dot as decimal
                                        // separator: 17.5 and 30 give
                                        // {"minThresholdCelsius":17.5,"maxThresholdCelsius":30}.
                                        if (trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && Single.TryParse(trait["temperatureMin"].ToString(), out limit_min) && Single.TryParse(trait["temperatureMax"].ToString(), out limit_max))
                                        {
                                            d.Attributes.Add(new DeviceAttribute() { Name = "temperatureRange", Value = $"{{\"minThresholdCelsius\":{limit_min.ToString(CultureInfo.InvariantCulture)},\"maxThresholdCelsius\":{limit_max.ToString(CultureInfo.InvariantCulture)}}}" });
                                        }

                                        float stepTemp = 0f;
                                        if (trait.ContainsKey("incrementStep") && Single.TryParse(trait["incrementStep"].ToString(), out stepTemp))
                                        {
                                            // The step is stored as a float, not as text.
                                            d.Attributes.Add(new DeviceAttribute() { Name = "temperatureStepCelsius", Value = stepTemp });
                                        }

                                        // Unlike in TEMPERATURE_SETTINGS, the unit is optional
                                        // here and read on its own, with the same "F" or "C"
                                        // choice.
                                        if (trait.ContainsKey("unit"))
                                        {
                                            string unit = trait["unit"].ToString() == "F" ? "F" : "C";
                                            d.Attributes.Add(new DeviceAttribute() { Name = "temperatureUnitForUX", Value = $"\"{unit}\"" });
                                        }
                                        break;
                                    case "SCENE":
                                        trType = TraitType.Scene;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        bool reversible;
                                        // Added only when isReversible parses as a boolean; either
                                        // value is stored in lowercase.
                                        if (trait.ContainsKey("isReversible") && Boolean.TryParse(trait["isReversible"].ToString(), out reversible))
                                        {
                                            d.Attributes.Add(new DeviceAttribute() { Name = "sceneReversible", Value = $"{reversible.ToString().ToLower()}" });
                                        }
                                        break;
                                    case "START_STOP":
                                        trType = TraitType.StartStop;
                                        eveBind.Add("eveBind", trait["eveBind"].ToString());

                                        bool pausable;
                                        // pausable is set to whichever boolean was parsed, and
                                        // only when pauseSwitchEveBind is also present; without
                                        // it, neither the binding nor the attribute is added.
                                        if (trait.ContainsKey("isPausable") && Boolean.TryParse(trait["isPausable"].ToString(), out pausable) && trait.ContainsKey("pauseSwitchEveBind"))
                                        {
                                            eveBind.Add("pauseSwitchEveBind", trait["pauseSwitchEveBind"].ToString());
                                            d.Attributes.Add(new DeviceAttribute() { Name = "pausable", Value = $"{pausable.ToString().ToLower()}" });
                                        }
                                        break;
                                    // Unrecognised trait types stay Unknown and are dropped below.
                                    default:
                                        trType = TraitType.Unknown;
                                        break;
                                }

                                // Only recognised traits are kept, each with its own binding
                                // dictionary.
                                if (trType != TraitType.Unknown)
                                {
                                    t.Add(new DeviceTrait()
                                    {
                                        TraitType = trType,
                                        EveParametersBind = eveBind
                                    });
                                }
                            }
                        }
                    }
                    // Every created device gets a non-null trait list, empty when no trait
                    // qualified.
                    d.Traits = t;
                }
            }
            return d;
        }

        /// <summary>
        /// The counts are appended after the base text: with 2 rooms and 5 devices the suffix is
        /// [ROOMS][2][DEVICES][5].
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}[ROOMS][{Rooms.Count}][DEVICES][{Devices.Count}]";
        }

        public override JObject ToJson()
        {
            JObject result = new JObject();
            return result;
        }
        #endregion
    }
}
