/*
 * Builds a Space from a voice-control JSON document, turning its items into Room and Device
 * objects, and exports the result back to JSON. FromVoiceControl creates an empty Space and calls
 * InitFromVoiceControlJson, which walks the top-level items. ROOM entries become rooms whose
 * nested devices are parsed, and DEVICE entries become devices placed directly under the space.
 * ParseVoiceDeviceJson maps each device type to a concrete class and turns its names, traits and
 * security block into names, traits, attributes and security settings on that device. Every parsed
 * device ends up in the flat Devices list, whichever branch produced it, while rooms are kept in
 * Rooms; ToJson and ToString read both lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using jalrovex.SDK.IoT.Spaces.Items;

namespace jalrovex.SDK.IoT.Spaces
{
    /// <summary>
    /// Class that rappresents a Space (Jalrovex Home)
    /// </summary>
    public class Space : Item
    {
        /// <summary>
        /// THe ID of the Space
        /// </summary>
        public override string ID { get; set; } = "";
        /// <summary>
        /// The Name of the Space
        /// </summary>
        public override ItemName Name { get; set; } = new ItemName();
        /// <summary>
        /// The types of item
        /// </summary>
        public override ItemType ItemType { get; } = ItemType.Space;
        /// <summary>
        /// The Devices of the Space
        /// </summary>
        public List<Device> Devices { get; private set; } = new List<Device>();
        /// <summary>
        /// The Rooms of the Space
        /// </summary>
        public List<Room> Rooms { get; private set; } = new List<Room>();

        /// <summary>
        /// Constructor of the Space class
        /// </summary>
        /// <param name="ID">The ID of the Space</param>
        public Space(string ID)
        {
            // The constructor only stores the ID. Devices, Rooms and Name keep their initializers,
            // so a new Space is empty until InitFromVoiceControlJson fills it; FromVoiceControl
            // passes an empty ID that the parse later replaces with the voiceUuid value.
            this.ID = ID;
        }

        /// <summary>
        /// Abstract function that Init some values from a Space
        /// </summary>
        /// <returns>True if the init is successfull, otherwise false</returns>
        public override bool Init()
        {
            // Init does no work for a space and reports success unconditionally; a space gets its
            // content from the voice-control parse instead.
            return true;
        }

        /// <summary>
        /// Factory for a Space built from voice-control JSON text. Null or empty input yields null
        /// without any parsing. For any other text the result depends on InitFromVoiceControlJson,
        /// which returns true on every path, so any non-empty string yields a Space. If the JSON is
        /// malformed or lacks the expected keys, that Space may have an empty ID and no rooms or
        /// devices.
        /// </summary>
        public static Space FromVoiceControl(string voiceControlData)
        {
            // An empty string is treated like null, so no Space object is created for it.
            if (!String.IsNullOrEmpty(voiceControlData))
            {
                // The placeholder empty ID is overwritten from voiceUuid once parsing reaches it;
                // if parsing stops before that point the ID stays empty.
                Space newSpace = new Space("");
                if (newSpace.InitFromVoiceControlJson(voiceControlData))
                {
                    return newSpace;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        #region Init from Voice Control Data

        /// <summary>
        /// Function that init the space from a Voice Control json
        /// </summary>
        /// <param name="jsonData">The Voice Control json</param>
        /// <returns>True if the init is sucefull, other false</returns>
        private bool InitFromVoiceControlJson(string jsonData)
        {
            // Parsing happens only for non-empty text. The method returns true in every case, so a
            // caller has to judge the outcome from ID, Rooms and Devices rather than from the
            // return value.
            if (!String.IsNullOrEmpty(jsonData))
            {
                // One try block covers the whole document. An exception outside the per-device
                // try, such as invalid JSON, an items value that is not an array or an element
                // that is not an object, ends the parse. Rooms and devices already added stay in
                // the lists.
                try
                {
                    // JObject.Parse throws on text that is not a JSON object; the exception lands
                    // in the catch below and leaves the Space empty.
                    JObject jData = JObject.Parse(jsonData);
                    if (jData != null)
                    {
                        // Both voiceUuid and items must be present at the top level; if either is
                        // missing, nothing is parsed and the ID stays empty.
                        if (jData.ContainsKey("voiceUuid") && jData.ContainsKey("items"))
                        {
                            // Dashes are stripped from the UUID to form the ID, so a voiceUuid of
                            // 1a2b-3c4d becomes 1a2b3c4d. The same ID is passed to every device
                            // parse as its gateway argument.
                            ID = jData["voiceUuid"].ToString().Replace("-", "");
                            // If the ID is empty after stripping, the items are not read at all.
                            if (!String.IsNullOrEmpty(ID))
                            {
                                //Parse Data
                                foreach (JObject jItem in jData["items"] as JArray)
                                {
                                    if (jItem != null)
                                    {
                                        // An item needs name, nodeType and id. Items lacking any
                                        // of them are skipped without notice, and their nested
                                        // devices are never looked at.
                                        if (jItem.ContainsKey("name") && jItem.ContainsKey("nodeType") && jItem.ContainsKey("id"))
                                        {
                                            string itemName = jItem["name"].ToString();
                                            string itemType = jItem["nodeType"].ToString();
                                            // nodeType decides where the item goes. ROOM builds a
                                            // Room with its own device list, DEVICE attaches a
                                            // device directly to the space, and any other value is
                                            // ignored by the default branch. Matching is
                                            // case-sensitive.
                                            switch (itemType)
                                            {
                                                case "ROOM":
                                                    //This is a room, we must parse it
                                                    Room newRoom = new Room(jItem["id"].ToString());
                                                    // The room gets a fresh ItemName that holds only the
                                                    // item's name, with no nicknames. The same name is
                                                    // passed to each nested device as its room name.
                                                    newRoom.Name = new ItemName() { Name = itemName };
                                                    // The room is recorded in Rooms and linked as a
                                                    // child before its devices are parsed, so a failure
                                                    // among its devices still leaves the room itself in
                                                    // place.
                                                    Rooms.Add(newRoom);
                                                    // AddChild, inherited through Item from Tree, links
                                                    // the room under this space.
                                                    AddChild(newRoom);
                                                    //Now we add the devices of the room
                                                    if (jItem.ContainsKey("items"))
                                                    {
                                                        // Nested devices are read from the room's own items
                                                        // array. The foreach casts each element to JObject.
                                                        foreach (JObject jDevice in jItem["items"] as JArray)
                                                        {
                                                            // This inner try isolates each nested device. An
                                                            // exception while parsing one device is swallowed
                                                            // and the loop moves on to the next, so one bad
                                                            // entry does not drop the rest of the room's
                                                            // devices.
                                                            try
                                                            {
                                                                // The room name is passed so that the device records
                                                                // which room it sits in; the space ID goes in as the
                                                                // gatewayID argument.
                                                                Device newDevice = ParseVoiceDeviceJson(jDevice, ID, newRoom.Name.Name);
                                                                // A null result means the deviceType was not
                                                                // recognised or id, traits or deviceType was
                                                                // missing, and the entry is skipped.
                                                                if (newDevice != null)
                                                                {
                                                                    // Init runs before the device is linked in. Its
                                                                    // boolean result is not checked, so the device is
                                                                    // added whatever Init returns.
                                                                    newDevice.Init();
                                                                    // A room device is linked as a child of the room,
                                                                    // not of the space, but it is also added to the
                                                                    // space-wide Devices list. That list therefore holds
                                                                    // the devices of every room plus those placed
                                                                    // directly in the space.
                                                                    newRoom.AddChild(newDevice);
                                                                    Devices.Add(newDevice);
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                        }
                                                    }
                                                    break;
                                                case "DEVICE":
                                                    //This is a device directly nested in the space, not inside a room
                                                    Device newUnknownDevice = ParseVoiceDeviceJson(jItem, ID);
                                                    // A top-level device has no room, so roomName keeps
                                                    // its default empty string. Unlike the room loop,
                                                    // this call has no try of its own: an exception here
                                                    // goes to the outer catch and stops the parse of any
                                                    // later items.
                                                    if (newUnknownDevice != null)
                                                    {
                                                        newUnknownDevice.Init();
                                                        // Direct devices become children of the space itself
                                                        // and are also recorded in Devices.
                                                        AddChild(newUnknownDevice);
                                                        Devices.Add(newUnknownDevice);
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            // True is returned whatever was parsed and whether or not an exception was caught.
            return true;
        }
        /// <summary>
        /// Function that parse a device json
        /// </summary>
        /// <param name="device">A device json</param>
        /// <param name="gatewayID">The ID of the gateway</param>
        /// <param name="roomName">The name of the Room</param>
        /// <returns>A new Device, otherwise null</returns>
        private Device ParseVoiceDeviceJson(JObject device, string gatewayID = "", string roomName = "")
        {
            // newDevice stays null unless deviceType matches one of the cases below. Null is what
            // callers get for an unknown type or for a device missing id, traits or deviceType.
            Device newDevice = null;
            if (device != null)
            {
                // id, traits and deviceType must all be present before any object is created.
                if (device.ContainsKey("id") && device.ContainsKey("traits") && device.ContainsKey("deviceType"))
                {
                    // The id is read through ToString, so a numeric id in the JSON becomes its
                    // text form.
                    string deviceID = device["id"].ToString();
                    //Parse the Device data
                    switch (device["deviceType"].ToString())
                    {
                        // Each case maps one deviceType string to its Device subclass and gives it
                        // a new empty Attributes list. The trait parsing further down appends to
                        // that list, so the list must exist before traits are read. Matching is
                        // case-sensitive, so a lower-case light matches no case and the device is
                        // dropped.
                        case "BLINDS":
                            newDevice = new Blinds(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "CURTAIN":
                            newDevice = new Curtain(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "GATE":
                            newDevice = new Gate(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "LOCK":
                            newDevice = new Lock(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "SHUTTER":
                            newDevice = new Shutter(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "SWITCH":
                            newDevice = new Switch(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "WINDOW":
                            newDevice = new Window(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "VALVE":
                            newDevice = new Valve(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "FAN":
                            newDevice = new Fan(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "TELEVISION":
                            newDevice = new Television(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "SOUNDBAR":
                            newDevice = new SoundBar(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "SPRINKLER":
                            newDevice = new Sprinkler(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "OUTLET":
                            newDevice = new Outlet(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "KETTLE":
                            newDevice = new Kettle(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "GARAGE_DOOR":
                            newDevice = new GarageDoor(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "DOOR":
                            newDevice = new Door(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        // SCENE here is a device type; the separate SCENE trait type, handled
                        // further down, adds the reversible-scene attribute.
                        case "SCENE":
                            newDevice = new Scene(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "LIGHT":
                            newDevice = new Light(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "THERMOSTAT":
                            newDevice = new Thermostat(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "AC_UNIT":
                            newDevice = new AcUnit(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "AIR_FRESHENER":
                            newDevice = new AirFreshener(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "AIR_PURIFIER":
                            newDevice = new AirPurifier(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "AWNING":
                            newDevice = new Awning(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "BOILER":
                            newDevice = new Boiler(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "CLOSET":
                            newDevice = new Closet(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "DRAWER":
                            newDevice = new Drawer(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "HEATER":
                            newDevice = new Heater(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "HOOD":
                            newDevice = new Hood(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "PERGOLA":
                            newDevice = new Pergola(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "REFRIGERATOR":
                            newDevice = new Refrigerator(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "SHOWER":
                            newDevice = new Shower(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "SPEAKER":
                            newDevice = new Speaker(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                        case "WATER_HEATER":
                            newDevice = new WaterHeater(deviceID);
                            newDevice.Attributes = new List<DeviceAttribute>();
                            break;
                    }

                    // Every remaining step runs only for a recognised device type.
                    if (newDevice != null)
                    {
                        //Parse names
                        JArray nicknames = device["nicknames"] as JArray;
                        // nicknames is optional. When it is missing or is not an array, the cast
                        // gives null and only the main name is set.
                        if (nicknames != null)
                        {
                            // Both branches build a new ItemName from the device's name field;
                            // this branch then adds each nickname in array order.
                            newDevice.Name = new ItemName();
                            newDevice.Name.Name = device["name"].ToString();
                            foreach (string nickname in nicknames)
                            {
                                newDevice.Name.Nicknames.Add(nickname);
                            }
                        }
                        else
                        {
                            newDevice.Name = new ItemName();
                            newDevice.Name.Name = device["name"].ToString();
                        }
                        //Try to Set DEVICE INFO
                        newDevice.HardwareVersion = "1.0.0";
                        // Manufacturer, model, hardware and software version are fixed values
                        // written on every parsed device; nothing in the JSON overrides them.
                        newDevice.Manufacturer = "Jalrovex S.r.l.";
                        newDevice.Model = "IoT Smart Device";
                        newDevice.SoftwareVersion = "1.0.0";
                        // roomName is empty for devices placed directly in the space.
                        newDevice.RoomName = roomName;

                        // traits was required to exist above, but a value that is not an array
                        // gives null here, and the device then ends up with an empty trait list.
                        JArray traits = device["traits"] as JArray;
                        // newTraits collects only the traits whose type is recognised. It is
                        // assigned to the device even when empty.
                        List<DeviceTrait> newTraits = new List<DeviceTrait>();
                        if (traits != null)
                        {
                            //Parse Traits
                            foreach (JObject trait in traits)
                            {
                                // Each trait starts as Unknown with its own parameter dictionary,
                                // and a case below must set a known type for the trait to be kept.
                                TraitType traitType = TraitType.Unknown;
                                // The dictionary maps parameter names to bind strings. Every kept
                                // trait gets an eveBind entry, and some cases add extra keys such
                                // as temperatureInfoEveBind, muteSwitchEveBind or
                                // pauseSwitchEveBind.
                                Dictionary<string, string> eveBindParameter = new Dictionary<string, string>();

                                // A trait is considered only if it has a traitType and a non-empty
                                // eveBind. Otherwise it stays Unknown and is not added. This holds
                                // for FAN_SPEED too, although that case fills its eveBind entry
                                // from a different key.
                                if (trait.ContainsKey("traitType") && trait.ContainsKey("eveBind") &&
                                    (!String.IsNullOrEmpty(trait["eveBind"].ToString())))
                                {
                                    //Parse Eve Parameters
                                    switch (trait["traitType"].ToString())
                                    {
                                        // ON_OFF needs nothing beyond the eveBind string and adds
                                        // no attributes.
                                        case "ON_OFF":
                                            traitType = TraitType.OnOff;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            break;
                                        // COLOR_SETTINGS always adds a colorModel attribute and
                                        // may also add a colour temperature range.
                                        case "COLOR_SETTINGS":
                                            traitType = TraitType.ColorSettings;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Arguments
                                            if (trait.ContainsKey("colorMode"))
                                            {
                                                // Only the exact text hsv selects hsv; any other
                                                // colorMode, including HSV in upper case, becomes
                                                // rgb. The stored value includes the double quotes,
                                                // so it reads as a JSON string literal.
                                                string colorModel = trait["colorMode"].ToString() == "hsv" ? "hsv" : "rgb";
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "colorModel",
                                                    Value = $"\"{colorModel}\""
                                                });
                                            }
                                            else
                                            {
                                                // Without a colorMode key the model defaults to rgb.
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "colorModel",
                                                    Value = "\"rgb\""
                                                });
                                            }
                                            //Check temperature
                                            if (trait.ContainsKey("hasColorTemperature") && trait.ContainsKey("temperatureInfoEveBind"))
                                            {
                                                // The temperature bind is recorded as soon as both
                                                // keys exist, even when the range below turns out
                                                // not to be added.
                                                eveBindParameter.Add("temperatureInfoEveBind", trait["temperatureInfoEveBind"].ToString());

                                                bool hasTemperatureData;
                                                int minTemperature;
                                                int maxTemperature;
                                                // The range attribute needs hasColorTemperature to
                                                // parse as true and both limits to parse as
                                                // integers. If hasColorTemperature is false or any
                                                // value fails to parse, no range is stored.
                                                if ((trait.ContainsKey("hasColorTemperature") && bool.TryParse(trait["hasColorTemperature"].ToString(), out hasTemperatureData) && hasTemperatureData) &&
                                                    trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") &&
                                                    int.TryParse(trait["temperatureMin"].ToString(), out minTemperature) && int.TryParse(trait["temperatureMax"].ToString(), out maxTemperature))
                                                {
                                                    // The bounds are clamped to 2000 through 9000. For
                                                    // temperatureMin 1500 and temperatureMax 10000 the
                                                    // stored text is
                                                    // {"temperatureMinK":2000,"temperatureMaxK":9000},
                                                    // while 2700 and 6500 pass through unchanged as
                                                    // {"temperatureMinK":2700,"temperatureMaxK":6500}.
                                                    if (minTemperature < 2000)
                                                    {
                                                        minTemperature = 2000;
                                                    }
                                                    if (maxTemperature > 9000)
                                                    {
                                                        maxTemperature = 9000;
                                                    }
                                                    newDevice.Attributes.Add(new DeviceAttribute()
                                                    {
                                                        Name = "colorTemperatureRange",
                                                        Value = "{\"temperatureMinK\":" + minTemperature + ",\"temperatureMaxK\":" + maxTemperature + "}"
                                                    });
                                                }
                                            }
                                            break;
                                        // BRIGHTNESS, LOCK_UNLOCK and SENSOR_STATE add only the
                                        // eveBind entry and no attributes.
                                        case "BRIGHTNESS":
                                            traitType = TraitType.Brightness;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Arguments are all nested in the device
                                            break;
                                        // OPEN_CLOSE reads three optional boolean flags and an
                                        // optional directions list. Each flag is stored only when
                                        // its value parses as a bool, independently of the others.
                                        case "OPEN_CLOSE":
                                            traitType = TraitType.OpenClose;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Parse Arguments
                                            bool useOnlyFullOpenClose;
                                            if (trait.ContainsKey("supportOnlyFullOpenClose") && bool.TryParse(trait["supportOnlyFullOpenClose"].ToString(), out useOnlyFullOpenClose))
                                            {
                                                // bool.ToString gives True or False, so ToLower
                                                // turns the value into the JSON literals true and
                                                // false; the same pattern is used for every boolean
                                                // attribute below.
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "discreteOnlyOpenClose",
                                                    Value = useOnlyFullOpenClose.ToString().ToLower()
                                                });
                                            }
                                            bool commandOnly;
                                            // commandOnly and queryOnly follow the same rule as
                                            // the full open-close flag, each stored under its own
                                            // attribute name.
                                            if (trait.ContainsKey("commandOnly") && bool.TryParse(trait["commandOnly"].ToString(), out commandOnly))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "commandOnlyOpenClose",
                                                    Value = commandOnly.ToString().ToLower()
                                                });
                                            }
                                            bool queryOnly;
                                            if (trait.ContainsKey("queryOnly") && bool.TryParse(trait["queryOnly"].ToString(), out queryOnly))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "queryOnlyOpenClose",
                                                    Value = queryOnly.ToString().ToLower()
                                                });
                                            }
                                            if (trait.ContainsKey("directions"))
                                            {
                                                JArray directions = trait["directions"] as JArray;
                                                if (directions != null)
                                                {
                                                    // Unknown directions are dropped, but the trailing
                                                    // comma is trimmed whenever the input array is
                                                    // non-empty. For ["up","x"] this gives "[\"UP\"]".
                                                    string dir = "[";
                                                    foreach (string direction in directions)
                                                    {
                                                        // Directions are compared in lower case, so Up and
                                                        // up both give "UP".
                                                        switch (direction.ToLower())
                                                        {
                                                            case "up":
                                                                dir += "\"UP\",";
                                                                break;
                                                            case "down":
                                                                dir += "\"DOWN\",";
                                                                break;
                                                            case "left":
                                                                dir += "\"LEFT\",";
                                                                break;
                                                            case "right":
                                                                dir += "\"RIGHT\",";
                                                                break;
                                                            case "in":
                                                                dir += "\"IN\",";
                                                                break;
                                                            case "out":
                                                                dir += "\"OUT\",";
                                                                break;
                                                        }
                                                    }
                                                    if (directions.Count > 0)
                                                    {
                                                        dir = dir.Substring(0, dir.Length - 1);
                                                    }
                                                    dir += "]";
                                                    // The attribute value is JSON array text, not a
                                                    // JArray; an empty directions array yields [].
                                                    newDevice.Attributes.Add(new DeviceAttribute() { Name = "openDirection", Value = dir });
                                                }
                                            }
                                            break;
                                        case "ROTATION":
                                            traitType = TraitType.Rotation;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Parse arguments
                                            //Rotation Range
                                            int rotationMinDegress;
                                            int rotationMaxDegress;
                                            // All three rotation attributes are added together,
                                            // and only when rotationMin and rotationMax both parse
                                            // as integers. For 0 and 180 the range text is
                                            // {"rotationDegreesMin":0,"rotationDegreesMax":180},
                                            // alongside supportsPercent and supportsDegrees set to
                                            // true.
                                            if (trait.ContainsKey("rotationMin") && trait.ContainsKey("rotationMax") &&
                                                int.TryParse(trait["rotationMin"].ToString(), out rotationMinDegress) && int.TryParse(trait["rotationMax"].ToString(), out rotationMaxDegress))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "supportsPercent",
                                                    Value = "true"
                                                });
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "supportsDegrees",
                                                    Value = "true"
                                                });
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "rotationDegreesRange",
                                                    Value = "{\"rotationDegreesMin\":" + rotationMinDegress + ",\"rotationDegreesMax\":" + rotationMaxDegress + "}"
                                                });
                                            }
                                            //Continuous Rotation
                                            bool continuosRotationSupported;
                                            // The continuous-rotation flag does not depend on the
                                            // range and is stored whenever
                                            // supportContinuosRotation parses as a bool.
                                            if (trait.ContainsKey("supportContinuosRotation") && bool.TryParse(trait["supportContinuosRotation"].ToString(), out continuosRotationSupported))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "supportsContinuousRotation",
                                                    Value = continuosRotationSupported.ToString().ToLower()
                                                });
                                            }
                                            break;
                                        case "LOCK_UNLOCK":
                                            traitType = TraitType.LockUnlock;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Arguments are nested inside the device
                                            break;
                                        case "FAN_SPEED":
                                            traitType = TraitType.FanSpeed;
                                            // The eveBind entry for FAN_SPEED is filled from the
                                            // trait's speeds value, not from its eveBind key; the
                                            // eveBind key is only checked above for being
                                            // non-empty.
                                            eveBindParameter.Add("eveBind", trait["speeds"].ToString());
                                            //Parse Speeds
                                            if (trait.ContainsKey("speedsLanguage"))
                                            {
                                                // The speed list is built as a JObject and stored
                                                // directly as the attribute value, whereas most
                                                // attributes here hold JSON text.
                                                JObject speed = new JObject();
                                                JArray speeds = new JArray();
                                                // speedsLanguage must be an array; otherwise no
                                                // availableFanSpeeds attribute is added.
                                                JArray speedLanguages = trait["speedsLanguage"] as JArray;
                                                if (speedLanguages != null)
                                                {
                                                    //Parse data
                                                    int speedCount = 0;
                                                    // Each element becomes one speed, named speed_0,
                                                    // speed_1 and so on in input order. An element
                                                    // missing value or lang still produces a speed, with
                                                    // an empty speed_values array, and still advances
                                                    // the counter.
                                                    foreach (JObject languageSpeed in speedLanguages)
                                                    {
                                                        JObject newSpeed = new JObject();
                                                        JArray newSpeedValues = new JArray();
                                                        //Set Name
                                                        newSpeed.Add("speed_name", String.Format("speed_{0}", speedCount));
                                                        //Parse value
                                                        if (languageSpeed.ContainsKey("value") && languageSpeed.ContainsKey("lang"))
                                                        {
                                                            // Each speed carries exactly one synonym, the
                                                            // element's value, paired with a normalised language
                                                            // code. For the first element
                                                            // {"value":"low","lang":"it-it"} the speed becomes
                                                            // {"speed_name":"speed_0","speed_values":[{"speed_synonym":["low"],"lang":"it"}]}.
                                                            JObject newSpeedValue = new JObject();
                                                            JArray newValues = new JArray();
                                                            newValues.Add(languageSpeed["value"].ToString());
                                                            newSpeedValue.Add("speed_synonym", newValues);
                                                            //Language
                                                            string lang = languageSpeed["lang"].ToString();
                                                            // Only it and it-it map to it. en, en-en and every
                                                            // other code, for example de, give en, because
                                                            // default shares the first switch section.
                                                            switch (lang)
                                                            {
                                                                default:
                                                                case "en":
                                                                case "en-en":
                                                                    lang = "en";
                                                                    break;
                                                                case "it":
                                                                case "it-it":
                                                                    lang = "it";
                                                                    break;
                                                            }
                                                            newSpeedValue.Add("lang", lang);
                                                            //Add to value
                                                            newSpeedValues.Add(newSpeedValue);
                                                        }
                                                        //Add to speed
                                                        newSpeed.Add("speed_values", newSpeedValues);
                                                        //Add to list
                                                        speeds.Add(newSpeed);

                                                        //Increase count
                                                        speedCount++;
                                                    }
                                                    //Add data
                                                    speed.Add("speeds", speeds);
                                                    // ordered is always set to true alongside the speeds
                                                    // array.
                                                    speed.Add("ordered", true);

                                                    //Add info to device
                                                    newDevice.Attributes.Add(new DeviceAttribute()
                                                    {
                                                        Name = "availableFanSpeeds",
                                                        Value = speed
                                                    });
                                                }
                                            }
                                            break;
                                        case "VOLUME":
                                            traitType = TraitType.Volume;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Parse value
                                            int minVolume;
                                            int maxVolume;
                                            // Both volumeMin and volumeMax must parse as integers,
                                            // but only the maximum is stored, as volumeMaxLevel.
                                            // Volume values are stored as int rather than as JSON
                                            // text.
                                            if (trait.ContainsKey("volumeMin") && trait.ContainsKey("volumeMax") &&
                                                int.TryParse(trait["volumeMin"].ToString(), out minVolume) &&
                                                int.TryParse(trait["volumeMax"].ToString(), out maxVolume))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "volumeMaxLevel",
                                                    Value = maxVolume
                                                });
                                            }
                                            int stepSize;
                                            // incrementStep is stored as levelStepSize whenever it
                                            // parses as an integer.
                                            if (trait.ContainsKey("incrementStep") && int.TryParse(trait["incrementStep"].ToString(), out stepSize))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "levelStepSize",
                                                    Value = stepSize
                                                });
                                            }
                                            int defaultLevel;
                                            if (trait.ContainsKey("defaultValue") && int.TryParse(trait["defaultValue"].ToString(), out defaultLevel))
                                            {
                                                // defaultValue is stored only as the default volume
                                                // percentage.
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "volumeDefaultPercentage",
                                                    Value = defaultLevel
                                                });
                                            }

                                            //Check Mute
                                            if (trait.ContainsKey("muteSwitchEveBind"))
                                            {
                                                // The presence of muteSwitchEveBind alone turns on
                                                // mute support: its bind is recorded and
                                                // volumeCanMuteAndUnmute is set to true, whatever
                                                // the bind's text.
                                                eveBindParameter.Add("muteSwitchEveBind", trait["muteSwitchEveBind"].ToString());
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "volumeCanMuteAndUnmute",
                                                    Value = "true"
                                                });
                                            }
                                            break;
                                        case "SENSOR_STATE":
                                            traitType = TraitType.SensorState;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Arguments directely from the device
                                            break;
                                        case "TEMPERATURE_SETTINGS":
                                            traitType = TraitType.TemperatureSettings;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Parse Other Arguments
                                            int minTemperatureRange;
                                            int maxTemperatureRange;
                                            int bufferSetPoint;
                                            // The settings attributes are all-or-nothing. modes,
                                            // temperatureMin, temperatureMax, incrementStep, unit,
                                            // bufferHeatcoolRange and the two extra binds must all
                                            // be present, and min, max and buffer must parse as
                                            // integers. incrementStep only has to exist; its value
                                            // is not read in this case. If any check fails, only
                                            // eveBind is kept.
                                            if (trait.ContainsKey("modes") && trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && trait.ContainsKey("incrementStep")
                                                && trait.ContainsKey("unit") && trait.ContainsKey("bufferHeatcoolRange") && trait.ContainsKey("currentTemperatureAmbientEveBind") && trait.ContainsKey("currentActiveModeEveBind") &&
                                                int.TryParse(trait["temperatureMin"].ToString(), out minTemperatureRange) && int.TryParse(trait["temperatureMax"].ToString(), out maxTemperatureRange) &&
                                                int.TryParse(trait["bufferHeatcoolRange"].ToString(), out bufferSetPoint))
                                            {
                                                // The ambient temperature and active mode binds join
                                                // the dictionary only when the full settings block
                                                // passes the checks.
                                                eveBindParameter.Add("currentTemperatureAmbientEveBind", trait["currentTemperatureAmbientEveBind"].ToString());
                                                eveBindParameter.Add("currentActiveModeEveBind", trait["currentActiveModeEveBind"].ToString());
                                                //Parse Modes
                                                JArray modes = trait["modes"] as JArray;
                                                // modes must be an array for
                                                // availableThermostatModes to be added; the range,
                                                // unit and buffer attributes are added either way.
                                                // For temperatureMin 10 and temperatureMax 30 the
                                                // range text is
                                                // {"minThresholdCelsius":10,"maxThresholdCelsius":30}.
                                                if (modes != null)
                                                {
                                                    string mode = "[";
                                                    foreach (string authMode in modes)
                                                    {
                                                        // Modes are matched in lower case, unknown ones are
                                                        // dropped, and fanonly is written as fan-only. For
                                                        // ["Heat","FanOnly","boost"] the text becomes
                                                        // ["heat","fan-only"].
                                                        switch (authMode.ToLower())
                                                        {
                                                            case "off":
                                                                mode += "\"off\",";
                                                                break;
                                                            case "heat":
                                                                mode += "\"heat\",";
                                                                break;
                                                            case "cool":
                                                                mode += "\"cool\",";
                                                                break;
                                                            case "on":
                                                                mode += "\"on\",";
                                                                break;
                                                            case "heatcool":
                                                                mode += "\"heatcool\",";
                                                                break;
                                                            case "auto":
                                                                mode += "\"auto\",";
                                                                break;
                                                            case "fanonly":
                                                                mode += "\"fan-only\",";
                                                                break;
                                                            case "purifier":
                                                                mode += "\"purifier\",";
                                                                break;
                                                            case "eco":
                                                                mode += "\"eco\",";
                                                                break;
                                                            case "dry":
                                                                mode += "\"dry\",";
                                                                break;
                                                        }
                                                    }
                                                    // The trailing comma is removed only when one was
                                                    // written, so an array with no recognised modes
                                                    // gives [].
                                                    if (mode.EndsWith(","))
                                                    {
                                                        mode = mode.Substring(0, mode.Length - 1);
                                                    }
                                                    mode += "]";
                                                    //Add Modes
                                                    newDevice.Attributes.Add(new DeviceAttribute()
                                                    {
                                                        Name = "availableThermostatModes",
                                                        Value = mode
                                                    });
                                                }
                                                //Settings
                                                ///Temperature range
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "thermostatTemperatureRange",
                                                    Value = "{\"minThresholdCelsius\":" + minTemperatureRange + ",\"maxThresholdCelsius\":" + maxTemperatureRange + "}"
                                                });
                                                ///Unit F-C
                                                string temperatureUnit = trait["unit"].ToString() == "F" ? "F" : "C";
                                                // Only an exact F selects Fahrenheit; f, C or
                                                // anything else is stored as C. The value is quoted
                                                // as a JSON string.
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "thermostatTemperatureUnit",
                                                    Value = $"\"{temperatureUnit}\""
                                                });
                                                ///Buffer changes
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "bufferRangeCelsius",
                                                    Value = bufferSetPoint
                                                });

                                            }
                                            break;
                                        case "TEMPERATURE_CONTROL":
                                            traitType = TraitType.TemperatureControl;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            //Parse Arguments
                                            float minTargetTemperatureRange;
                                            float maxTargetTemperatureRange;
                                            // TEMPERATURE_CONTROL parses its limits as floats, so
                                            // fractional values such as 16.5 are kept, and the
                                            // range is added only when both parse.
                                            if (trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") &&
                                                float.TryParse(trait["temperatureMin"].ToString(), out minTargetTemperatureRange) && float.TryParse(trait["temperatureMax"].ToString(), out maxTargetTemperatureRange))
                                            {
                                                // InvariantCulture makes the numbers use a decimal
                                                // point, so 16.5 and 30 give
                                                // {"minThresholdCelsius":16.5,"maxThresholdCelsius":30}
                                                // whatever culture the machine uses.
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "temperatureRange",
                                                    Value = "{\"minThresholdCelsius\":" + minTargetTemperatureRange.ToString(CultureInfo.InvariantCulture) + ",\"maxThresholdCelsius\":" + maxTargetTemperatureRange.ToString(CultureInfo.InvariantCulture) + "}"
                                                });
                                            }
                                            float incrementStep;
                                            // The step is stored as a float value rather than as
                                            // text.
                                            if (trait.ContainsKey("incrementStep") && float.TryParse(trait["incrementStep"].ToString(), out incrementStep))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "temperatureStepCelsius",
                                                    Value = incrementStep
                                                });
                                            }
                                            if (trait.ContainsKey("unit"))
                                            {
                                                // The same unit rule as the thermostat case applies:
                                                // exactly F gives F and anything else gives C;
                                                // without a unit key no attribute is added.
                                                string unit = trait["unit"].ToString() == "F" ? "F" : "C";
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "temperatureUnitForUX",
                                                    Value = $"\"{unit}\""
                                                });
                                            }
                                            break;
                                        case "SCENE":
                                            traitType = TraitType.Scene;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            bool reversible;
                                            // The reverse-scene bind is considered only when
                                            // isReversible parses as a bool, so a
                                            // reverseSceneEveBind without a valid isReversible is
                                            // ignored. When the flag does parse, the bind is
                                            // recorded even if the flag is false.
                                            if (trait.ContainsKey("isReversible") && bool.TryParse(trait["isReversible"].ToString(), out reversible))
                                            {
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "sceneReversible",
                                                    Value = reversible.ToString().ToLower()
                                                });
                                                if (trait.ContainsKey("reverseSceneEveBind"))
                                                {
                                                    eveBindParameter.Add("reverseSceneEveBind", trait["reverseSceneEveBind"].ToString());
                                                }
                                            }
                                            break;
                                        case "START_STOP":
                                            traitType = TraitType.StartStop;
                                            eveBindParameter.Add("eveBind", trait["eveBind"].ToString());
                                            bool pausable;
                                            // The pausable attribute and the pause bind are added
                                            // together, only when isPausable parses and
                                            // pauseSwitchEveBind exists. A false isPausable still
                                            // stores pausable as false.
                                            if (trait.ContainsKey("isPausable") && bool.TryParse(trait["isPausable"].ToString(), out pausable) &&
                                                trait.ContainsKey("pauseSwitchEveBind"))
                                            {
                                                eveBindParameter.Add("pauseSwitchEveBind", trait["pauseSwitchEveBind"].ToString());
                                                newDevice.Attributes.Add(new DeviceAttribute()
                                                {
                                                    Name = "pausable",
                                                    Value = pausable.ToString().ToLower()
                                                });
                                            }
                                            break;
                                        default:
                                            // Unrecognised trait types stay Unknown and are
                                            // dropped by the check below.
                                            traitType = TraitType.Unknown;
                                            break;
                                    }

                                    // Only recognised traits become DeviceTrait entries, each
                                    // holding the dictionary built for it.
                                    if (traitType != TraitType.Unknown)
                                    {
                                        newTraits.Add(new DeviceTrait()
                                        {
                                            TraitType = traitType,
                                            EveParametersBind = eveBindParameter
                                        });
                                    }
                                }
                            }
                        }
                        // The trait list is assigned as a whole, so the device's traits are
                        // exactly those this parse found.
                        newDevice.Traits = newTraits;

                        //Parse SECURITY
                        if (device.ContainsKey("security"))
                        {
                            JObject securityJson = null;
                            securityJson = device["security"] as JObject;
                            // security must be an object with both ack and pin; otherwise
                            // SecuritySettings is left as it was.
                            if ((securityJson != null) && securityJson.ContainsKey("ack") && securityJson.ContainsKey("pin"))
                            {
                                bool ackRequired = false;
                                // The pin is kept as text, exactly as given.
                                string pin = securityJson["pin"].ToString();
                                // An ack that does not parse as a bool counts as not required: yes
                                // gives false, while true or True gives true.
                                if (!bool.TryParse(securityJson["ack"].ToString(), out ackRequired))
                                {
                                    ackRequired = false;
                                }
                                newDevice.SecuritySettings = new DeviceSecurity()
                                {
                                    AckRequired = ackRequired,
                                    ConfirmationPin = pin
                                };
                            }
                        }
                    }
                }
            }
            // Returns the populated device, or null when the type was unknown or a required key
            // was missing.
            return newDevice;
        }

        #endregion
        /// <summary>
        /// Convert the Space to a string
        /// </summary>
        /// <returns>The string rappresentation of the Space</returns>
        public override string ToString()
        {
            // Room and device counts are appended to the base text, e.g. [ROOMS][2][DEVICES][7].
            // The device count includes devices inside rooms, since Devices holds both kinds.
            return base.ToString() + $"[ROOMS][{Rooms.Count}][DEVICES][{Devices.Count}]";
        }

        /// <summary>
        /// Serialises the space as an object with id, name, item_type, rooms and devices, in that
        /// order. devices lists every entry of the flat list, including devices that belong to
        /// rooms.
        /// </summary>
        public override JObject ToJson()
        {
            JObject space = new JObject();
            space.Add(new JProperty("id", ID));
            space.Add(new JProperty("name", Name.ToJson()));
            // item_type is the enum member's name, which is Space for this class.
            space.Add(new JProperty("item_type", ItemType.ToString()));

            // If any device or room fails to serialise, the whole result becomes null instead of a
            // partial object.
            try
            {

                // Both arrays are filled before either is attached, so the rooms and devices
                // properties are added only after every item has serialised.
                JArray devices = new JArray();
                JArray rooms = new JArray();

                //Add devices
                foreach (Device device in Devices)
                {
                    devices.Add(device.ToJson());
                }
                //Add Rooms
                foreach (Room room in Rooms)
                {
                    rooms.Add(room.ToJson());
                }

                space.Add(new JProperty("rooms", rooms));
                space.Add(new JProperty("devices", devices));
            }
            catch
            {
                space = null;
            }

            // Callers must be ready for a null return when serialisation failed.
            return space;
        }
    }
}
