/*
 * Turns a voice-control JSON document into a tree of rooms and devices under one gateway.
 * InitFromVoiceControlJson walks the top-level items. ROOM entries become Room children of the
 * gateway, and their nested items become devices under that room. DEVICE entries become direct
 * children of the gateway. Every device built on either path is also appended to the flat Devices
 * list. ParseVoiceDeviceJson maps a deviceType string to a device class, fills in the name,
 * nicknames and fixed version fields, and turns each recognised trait into a DeviceTrait with its
 * bind keys, plus DeviceAttribute entries whose values are often JSON fragments held as strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace jalrovex.iot.spaces
{
    /// <summary>
    /// Root item of the tree. It keeps its rooms and devices both in the base child tree (through
    /// AddChild) and in its own Rooms and Devices lists, so the lists can be counted or scanned
    /// without walking the tree.
    /// </summary>
    public class Gateway : Device
    {
        /// <summary>
        /// Traits and Attributes start null on a gateway; only the devices built by
        /// ParseVoiceDeviceJson get these lists filled.
        /// </summary>
        public override List<DeviceTrait> Traits { get; set; }
        public override List<DeviceAttribute> Attributes { get; set; }
        public override DeviceMessageEvent OnMessage { get; set; }
        /// <summary>
        /// Starts as the constructor argument and is replaced by the dash-stripped voiceUuid once
        /// InitFromVoiceControlJson finds both required top-level keys.
        /// </summary>
        public override string ID { get; set; } = "";
        public override string HardwareVersion { get; set; } = "";
        public override string Manufacturer { get; set; } = "";
        public override string Model { get; set; } = "";
        public override string SoftwareVersion { get; set; } = "";
        public override string RoomName { get; set; } = "";
        public override ItemName Name { get; set; } = new ItemName();
        /// <summary>
        /// Fixed per class and has no setter, so callers can tell a gateway from its children by
        /// ItemType alone.
        /// </summary>
        public override ItemType ItemType { get; } = ItemType.Gateway;
        public override List<PluginSupported> PluginsSupported { get; set; } = new List<PluginSupported>();

        /// <summary>
        /// Holds devices from inside rooms as well as direct gateway devices. The lists are only
        /// ever appended to, so calling InitFromVoiceControlJson twice on the same instance adds a
        /// second copy of everything.
        /// </summary>
        public List<Device> Devices { get; private set; } = new List<Device>();
        /// <summary>
        /// Rooms in document order. Each one is also added as a base child, so a room shows up in
        /// both structures.
        /// </summary>
        public List<Room> Rooms { get; private set; } = new List<Room>();

        /// <summary>
        /// The ID given here is kept only until a readable voiceUuid overwrites it.
        /// </summary>
        public Gateway(string ID)
        {
            this.ID = ID;
        }

        /// <summary>
        /// Does no loading of its own; the room and device tree is filled only by
        /// InitFromVoiceControlJson.
        /// </summary>
        public override bool Init()
        {
            return true;
        }

        /// <summary>
        /// Returns false when the document can't be read to its end (malformed JSON, or a
        /// top-level item that throws); rooms and devices added before that stay in the lists.
        /// Empty input, or a document without voiceUuid or items, reads nothing and returns true.
        /// </summary>
        public bool InitFromVoiceControlJson(string jsonData)
        {
            // A null or empty string skips all parsing and falls through to the final return true,
            // leaving the gateway as it was.
            if (!string.IsNullOrEmpty(jsonData))
            {
                try
                {
                    // JObject.Parse throws on malformed text or on a root that is not an object;
                    // the outer catch turns that into a false result.
                    JObject jGatewayObj = JObject.Parse(jsonData);
                    // Both keys are required. A document missing either one reads nothing, keeps
                    // the constructor ID and still returns true.
                    if (jGatewayObj != null && jGatewayObj.ContainsKey("voiceUuid") && jGatewayObj.ContainsKey("items"))
                    {
                        // The ID is overwritten before any item is read, so it stays changed even
                        // if a later item aborts the read. For example, a voiceUuid of "12ab-34cd"
                        // becomes "12ab34cd".
                        this.ID = jGatewayObj["voiceUuid"].ToString().Replace("-", "");
                        // An ID that is empty after stripping, such as "" or "--", stops the read
                        // here with a true result.
                        if (!string.IsNullOrEmpty(ID))
                        {
                            // The as cast yields null when items is not an array; the foreach then
                            // throws, and the outer catch returns false.
                            JArray jItemsList = jGatewayObj["items"] as JArray;
                            // Each element is cast to JObject. A non-object entry throws and ends
                            // the whole read with false, while the rooms and devices added before
                            // it stay in place.
                            foreach (JObject jItem in jItemsList)
                            {
                                // Entries missing any of name, nodeType or id are skipped
                                // silently, and the loop goes on with the next one.
                                if (jItem != null && jItem.ContainsKey("name") && jItem.ContainsKey("nodeType") && jItem.ContainsKey("id"))
                                {
                                    string itemName = jItem["name"].ToString();
                                    string itemNodeType = jItem["nodeType"].ToString();

                                    // The match is case-sensitive. Only "ROOM" and "DEVICE" are
                                    // handled, and any other nodeType is ignored.
                                    switch (itemNodeType)
                                    {
                                        case "ROOM":
                                            {
                                                // A room keeps the raw id from the JSON, whereas
                                                // devices get the gateway prefix added in
                                                // ParseVoiceDeviceJson.
                                                Room newRoom = new Room(jItem["id"].ToString());
                                                newRoom.Name = new ItemName() { Name = itemName };
                                                this.Rooms.Add(newRoom);
                                                base.AddChild(newRoom);

                                                // Room children are optional. A room without items
                                                // still gets added, just with no devices.
                                                if (jItem.ContainsKey("items"))
                                                {
                                                    // The as JArray cast is null when the room's items
                                                    // is not an array. The foreach then throws outside
                                                    // the inner try, which aborts the whole read with
                                                    // false.
                                                    foreach (JObject jRoomItem in jItem["items"] as JArray)
                                                    {
                                                        // The try is per child. A room device that throws
                                                        // (for example one whose deviceType is missing) is
                                                        // skipped, and its siblings are still read. This
                                                        // differs from a top-level DEVICE, whose exception
                                                        // ends the whole read.
                                                        try
                                                        {
                                                            // The room name is passed so the device's RoomName
                                                            // matches the room. The gateway ID is passed so the
                                                            // device ID gets its prefix.
                                                            Device newDevice = this.ParseVoiceDeviceJson(jRoomItem, this.ID, newRoom.Name.Name);
                                                            if (newDevice != null)
                                                            {
                                                                // Init runs only after parsing has set Traits and
                                                                // Attributes, so whatever a device class does in
                                                                // Init can see them.
                                                                newDevice.Init();
                                                                // The device hangs under the room in the tree but is
                                                                // still added to the gateway's flat Devices list.
                                                                newRoom.AddChild(newDevice);
                                                                Devices.Add(newDevice);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        { }
                                                    }
                                                }
                                                break;
                                            }
                                        case "DEVICE":
                                            {
                                                // No room name is passed, so a top-level device
                                                // keeps an empty RoomName. Exceptions from parsing
                                                // are not caught here and end the read with false.
                                                Device newDevice = this.ParseVoiceDeviceJson(jItem, this.ID);
                                                if (newDevice != null)
                                                {
                                                    newDevice.Init();
                                                    // Direct child of the gateway in the tree, unlike
                                                    // room devices, which are children of their room.
                                                    base.AddChild(newDevice);
                                                    Devices.Add(newDevice);
                                                }
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                { return false; }
            }
            // Reached for empty input, for missing top-level keys, for an empty ID and for a full
            // read, so true does not by itself mean anything was added.
            return true;
        }

        /// <summary>
        /// Builds one device from a JSON item. It returns null when id or traits is missing or when
        /// deviceType matches no known class, and callers skip a null result. It throws when
        /// deviceType or name is absent, or when a traits element is not an object.
        /// </summary>
        private Device ParseVoiceDeviceJson(JObject device, string gatewayID = "", string roomName = "")
        {
            Device deviceItem = null;
            // traits must exist as a key, but its value may still be a non-array. In that case the
            // device is built with an empty trait list.
            if (device != null && device.ContainsKey("id") && device.ContainsKey("traits"))
            {
                string itemId = device["id"].ToString();
                // With a gateway ID the device ID is prefixed. For example, gateway "12ab34cd" and
                // id "7" give "12ab34cd_d_7". An empty gatewayID leaves the raw id.
                if (!string.IsNullOrEmpty(gatewayID))
                {
                    itemId = gatewayID + "_d_" + itemId;
                }

                // The deviceType key is not checked first. If it is absent, the indexer returns
                // null and ToString throws to the caller.
                string deviceType = device["deviceType"].ToString();

                // The match is exact and case-sensitive. An unlisted type such as "light" or
                // "CAMERA" leaves deviceItem null, and the rest of the method is skipped.
                switch (deviceType)
                {
                    case "BLINDS": deviceItem = new jalrovex.iot.spaces.items.Blinds(itemId); break;
                    case "CURTAIN": deviceItem = new jalrovex.iot.spaces.items.Curtain(itemId); break;
                    case "GATE": deviceItem = new jalrovex.iot.spaces.items.Gate(itemId); break;
                    case "LOCK": deviceItem = new jalrovex.iot.spaces.items.Lock(itemId); break;
                    case "SHUTTER": deviceItem = new jalrovex.iot.spaces.items.Shutter(itemId); break;
                    case "SWITCH": deviceItem = new jalrovex.iot.spaces.items.Switch(itemId); break;
                    case "WINDOW": deviceItem = new jalrovex.iot.spaces.items.Window(itemId); break;
                    case "VALVE": deviceItem = new jalrovex.iot.spaces.items.Valve(itemId); break;
                    case "FAN": deviceItem = new jalrovex.iot.spaces.items.Fan(itemId); break;
                    case "TELEVISION": deviceItem = new jalrovex.iot.spaces.items.Television(itemId); break;
                    case "SOUNDBAR": deviceItem = new jalrovex.iot.spaces.items.SoundBar(itemId); break;
                    case "SPRINKLER": deviceItem = new jalrovex.iot.spaces.items.Sprinkler(itemId); break;
                    case "OUTLET": deviceItem = new jalrovex.iot.spaces.items.Outlet(itemId); break;
                    case "KETTLE": deviceItem = new jalrovex.iot.spaces.items.Kettle(itemId); break;
                    case "GARAGE_DOOR": deviceItem = new jalrovex.iot.spaces.items.GarageDoor(itemId); break;
                    case "DOOR": deviceItem = new jalrovex.iot.spaces.items.Door(itemId); break;
                    case "SCENE": deviceItem = new jalrovex.iot.spaces.items.Scene(itemId); break;
                    case "LIGHT": deviceItem = new jalrovex.iot.spaces.items.Light(itemId); break;
                    case "THERMOSTAT": deviceItem = new jalrovex.iot.spaces.items.Thermostat(itemId); break;
                    case "AC_UNIT": deviceItem = new jalrovex.iot.spaces.items.AcUnit(itemId); break;
                    case "AIR_FRESHENER": deviceItem = new jalrovex.iot.spaces.items.AirFreshener(itemId); break;
                    case "AIR_PURIFIER": deviceItem = new jalrovex.iot.spaces.items.AirPurifier(itemId); break;
                    case "AWNING": deviceItem = new jalrovex.iot.spaces.items.Awning(itemId); break;
                    case "BOILER": deviceItem = new jalrovex.iot.spaces.items.Boiler(itemId); break;
                    case "CLOSET": deviceItem = new jalrovex.iot.spaces.items.Closet(itemId); break;
                    case "DRAWER": deviceItem = new jalrovex.iot.spaces.items.Drawer(itemId); break;
                    case "HEATER": deviceItem = new jalrovex.iot.spaces.items.Heater(itemId); break;
                    case "HOOD": deviceItem = new jalrovex.iot.spaces.items.Hood(itemId); break;
                    case "PERGOLA": deviceItem = new jalrovex.iot.spaces.items.Pergola(itemId); break;
                    case "REFRIGERATOR": deviceItem = new jalrovex.iot.spaces.items.Refrigerator(itemId); break;
                    case "SHOWER": deviceItem = new jalrovex.iot.spaces.items.Shower(itemId); break;
                    case "SPEAKER": deviceItem = new jalrovex.iot.spaces.items.Speaker(itemId); break;
                    case "WATER_HEATER": deviceItem = new jalrovex.iot.spaces.items.WaterHeater(itemId); break;
                }

                if (deviceItem != null)
                {
                    // Attributes is replaced with a fresh list, so the trait cases below only ever
                    // append to this device's own list.
                    deviceItem.Attributes = new List<DeviceAttribute>();

                    // Nicknames are read only when the value is a JSON array. In both branches the
                    // name key is read without a check and must be present, or ToString throws.
                    if (device["nicknames"] is JArray jNicknamesArray)
                    {
                        deviceItem.Name = new ItemName();
                        deviceItem.Name.Name = device["name"].ToString();

                        // Each array element is converted to string through the foreach cast, in
                        // array order.
                        foreach (string jNick in jNicknamesArray)
                        {
                            deviceItem.Name.Nicknames.Add(jNick);
                        }
                    }
                    else
                    {
                        deviceItem.Name = new ItemName();
                        deviceItem.Name.Name = device["name"].ToString();
                    }

                    // The version, manufacturer and model fields are fixed constants for every
                    // parsed device and are not read from the JSON.
                    deviceItem.HardwareVersion = "1.0.0";
                    deviceItem.Manufacturer = "Jalrovex S.r.l.";
                    deviceItem.Model = "IoT Smart Device";
                    deviceItem.SoftwareVersion = "1.0.0";
                    deviceItem.RoomName = roomName;

                    // The as cast makes a non-array traits value null; such a device gets an empty
                    // trait list rather than null.
                    JArray jTraitsArray = device["traits"] as JArray;
                    List<DeviceTrait> newTraits = new List<DeviceTrait>();

                    if (jTraitsArray != null)
                    {
                        // Elements are cast to JObject. A non-object element throws out of this
                        // method and into the caller's handling.
                        foreach (JObject jTrait in jTraitsArray)
                        {
                            // Stays Unknown for any unrecognised or incomplete trait, and an
                            // Unknown trait is not added to the device.
                            TraitType traitType = TraitType.Unknown;
                            // A new dictionary for each trait maps bind names to values. eveBind
                            // is the main one; some traits add extra keys such as
                            // temperatureInfoEveBind or muteSwitchEveBind.
                            Dictionary<string, string> eveParametersBind = new Dictionary<string, string>();

                            //https://developers.google.com/assistant/smarthome/traits?hl=it
                            if (jTrait.ContainsKey("traitType") && jTrait.ContainsKey("eveBind") && !string.IsNullOrEmpty(jTrait["eveBind"].ToString()))
                            {
                                switch (jTrait["traitType"].ToString())
                                {
                                    case "ON_OFF":
                                        {
                                            traitType = TraitType.OnOff;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());
                                            break;
                                        }
                                    case "COLOR_SETTINGS":
                                        {
                                            traitType = TraitType.ColorSettings;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            if (jTrait.ContainsKey("colorMode"))
                                            {
                                                // Any colorMode other than exactly "hsv" becomes
                                                // "rgb". The value is stored with its quotes (for
                                                // example "hsv" in quotes) so it can be dropped into
                                                // JSON text as a string literal.
                                                string colorModel = jTrait["colorMode"].ToString() == "hsv" ? "hsv" : "rgb";
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "colorModel", Value = $"\"{colorModel}\"" });
                                            }
                                            else deviceItem.Attributes.Add(new DeviceAttribute { Name = "colorModel", Value = "\"rgb\"" });

                                            // The extra bind needs both keys present. The range
                                            // attribute below also needs hasColorTemperature to
                                            // parse as true and both limits to parse as integers.
                                            if (jTrait.ContainsKey("hasColorTemperature") && jTrait.ContainsKey("temperatureInfoEveBind"))
                                            {
                                                eveParametersBind.Add("temperatureInfoEveBind", jTrait["temperatureInfoEveBind"].ToString());

                                                // bool.TryParse ignores case, so a JSON true
                                                // (rendered as "True") or the string "true" both
                                                // pass; a value of false skips the range.
                                                if ((jTrait.ContainsKey("hasColorTemperature") && bool.TryParse(jTrait["hasColorTemperature"].ToString(), out bool hasColorTemp)) && hasColorTemp
                                                    && jTrait.ContainsKey("temperatureMin") && jTrait.ContainsKey("temperatureMax")
                                                    && int.TryParse(jTrait["temperatureMin"].ToString(), out int temperatureMin)
                                                    && int.TryParse(jTrait["temperatureMax"].ToString(), out int temperatureMax))
                                                {
                                                    // Each bound is clamped on one side only. For
                                                    // example, 1500 and 10000 become
                                                    // {"temperatureMinK":2000,"temperatureMaxK":9000}. A
                                                    // minimum above 9000 or a maximum below 2000 passes
                                                    // through unchanged.
                                                    if (temperatureMin < 2000) temperatureMin = 2000;
                                                    if (temperatureMax > 9000) temperatureMax = 9000;
                                                    deviceItem.Attributes.Add(new DeviceAttribute
                                                    {
                                                        Name = "colorTemperatureRange",
                                                        Value = $"{{\"temperatureMinK\":{temperatureMin.ToString()},\"temperatureMaxK\":{temperatureMax.ToString()}}}"
                                                    });
                                                }
                                            }
                                            break;
                                        }
                                    case "BRIGHTNESS":
                                        {
                                            traitType = TraitType.Brightness;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());
                                            break;
                                        }
                                    case "OPEN_CLOSE":
                                        {
                                            traitType = TraitType.OpenClose;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            // Boolean values are lower-cased so they read as JSON
                                            // literals: a parsed True is stored as "true". A value
                                            // that fails to parse adds no attribute.
                                            if (jTrait.ContainsKey("supportOnlyFullOpenClose")
                                                && bool.TryParse(jTrait["supportOnlyFullOpenClose"].ToString(), out bool discreteOnlyOpenClose))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "discreteOnlyOpenClose", Value = discreteOnlyOpenClose.ToString().ToLower() });
                                            }

                                            if (jTrait.ContainsKey("commandOnly")
                                                && bool.TryParse(jTrait["commandOnly"].ToString(), out bool commandOnlyOpenClose))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "commandOnlyOpenClose", Value = commandOnlyOpenClose.ToString().ToLower() });
                                            }

                                            if (jTrait.ContainsKey("queryOnly")
                                                && bool.TryParse(jTrait["queryOnly"].ToString(), out bool queryOnlyOpenClose))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "queryOnlyOpenClose", Value = queryOnlyOpenClose.ToString().ToLower() });
                                            }

                                            // A directions value that is not an array adds no
                                            // openDirection attribute.
                                            if (jTrait.ContainsKey("directions"))
                                            {
                                                JArray jDirections = jTrait["directions"] as JArray;
                                                if (jDirections != null)
                                                {
                                                    var openDirections = "[";
                                                    // Matching ignores case, and output is upper-case.
                                                    // For example, "up" and "Left" give "UP" and "LEFT",
                                                    // and unlisted strings add nothing.
                                                    foreach (string direction in jDirections)
                                                    {
                                                        switch (direction.ToLower())
                                                        {
                                                            case "up": openDirections += "\"UP\","; break;
                                                            case "down": openDirections += "\"DOWN\","; break;
                                                            case "left": openDirections += "\"LEFT\","; break;
                                                            case "right": openDirections += "\"RIGHT\","; break;
                                                            case "in": openDirections += "\"IN\","; break;
                                                            case "out": openDirections += "\"OUT\","; break;
                                                        }
                                                    }
                                                    // Drops the trailing comma left by the loop, as in
                                                    // ["UP","DOWN", becoming ["UP","DOWN". The test
                                                    // counts input entries, not matched ones, so a list
                                                    // with only unrecognised directions gives "" and
                                                    // then "]".
                                                    if (jDirections.Count() > 0) openDirections = openDirections.Substring(0, openDirections.Length - 1);
                                                    openDirections += "]";
                                                    deviceItem.Attributes.Add(new DeviceAttribute { Name = "openDirection", Value = openDirections });
                                                }
                                            }
                                            break;
                                        }
                                    case "ROTATION":
                                        {
                                            traitType = TraitType.Rotation;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            // Both limits must parse as integers. When they do,
                                            // three attributes are added, and supportsPercent and
                                            // supportsDegrees are both fixed at "true". For
                                            // example, 0 and 90 give
                                            // {"rotationDegreesMin":0,"rotationDegreesMax":90}.
                                            if (jTrait.ContainsKey("rotationMin") && jTrait.ContainsKey("rotationMax")
                                                && int.TryParse(jTrait["rotationMin"].ToString(), out int rotationMin)
                                                && int.TryParse(jTrait["rotationMax"].ToString(), out int rotationMax))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "supportsPercent", Value = "true" });
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "supportsDegrees", Value = "true" });
                                                deviceItem.Attributes.Add(new DeviceAttribute
                                                {
                                                    Name = "rotationDegreesRange",
                                                    Value = $"{{\"rotationDegreesMin\":{rotationMin.ToString()},\"rotationDegreesMax\":{rotationMax.ToString()}}}"
                                                });
                                            }

                                            // The input key is read under the spelling
                                            // supportContinuosRotation, while the output attribute
                                            // is supportsContinuousRotation.
                                            if (jTrait.ContainsKey("supportContinuosRotation")
                                                && bool.TryParse(jTrait["supportContinuosRotation"].ToString(), out bool supportContinuosRotation))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "supportsContinuousRotation", Value = supportContinuosRotation.ToString().ToLower() });
                                            }
                                            break;
                                        }
                                    case "LOCK_UNLOCK":
                                        {
                                            traitType = TraitType.LockUnlock;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());
                                            break;
                                        }
                                    case "FAN_SPEED":
                                        {
                                            traitType = TraitType.FanSpeed;
                                            // This case takes its bind value from the speeds key
                                            // rather than eveBind, though the eveBind check above
                                            // still applies. If speeds is missing, ToString throws
                                            // out of the method.
                                            eveParametersBind.Add("eveBind", jTrait["speeds"].ToString());

                                            // Builds a JSON object for availableFanSpeeds. For
                                            // example, [{"value":"low","lang":"it-it"}] gives
                                            // {"speeds":[{"speed_name":"speed_0","speed_values":[{"speed_synonym":["low"],"lang":"it"}]}],"ordered":true}.
                                            if (jTrait.ContainsKey("speedsLanguage"))
                                            {
                                                JObject jFanSpeedObject = new JObject();
                                                JArray jFanSpeedArray = new JArray();
                                                JArray jRawArray = jTrait["speedsLanguage"] as JArray;
                                                // A speedsLanguage value that is not an array adds
                                                // no attribute.
                                                if (jRawArray != null)
                                                {
                                                    // Names come from position, not from the JSON. An
                                                    // entry lacking value or lang still uses up a number
                                                    // and gets an empty speed_values array.
                                                    int speedId = 0;
                                                    foreach (JObject jSpeedLang in jRawArray)
                                                    {
                                                        JObject jFanSpeedItemObject = new JObject();
                                                        JArray jFanSpeedItemValueArray = new JArray();

                                                        //ADD NAME
                                                        jFanSpeedItemObject.Add("speed_name", $"speed_{speedId}");
                                                        //ADD SYNONYMS
                                                        if (jSpeedLang.ContainsKey("value") && jSpeedLang.ContainsKey("lang"))
                                                        {
                                                            JObject jFanSpeedSynonymObject = new JObject();
                                                            JArray jSpeedSynonymObjectArray = new JArray();
                                                            jSpeedSynonymObjectArray.Add(jSpeedLang["value"].ToString());
                                                            jFanSpeedSynonymObject.Add("speed_synonym", jSpeedSynonymObjectArray);
                                                            string lang = jSpeedLang["lang"].ToString();
                                                            // Only "it" and "it-it" map to "it". Every other
                                                            // string, including "IT" or "fr", falls into the
                                                            // shared default section and becomes "en".
                                                            switch (lang)
                                                            {
                                                                case "it":
                                                                case "it-it":
                                                                    lang = "it";
                                                                    break;
                                                                default:
                                                                case "en":
                                                                case "en-en":
                                                                    lang = "en";
                                                                    break;
                                                            }
                                                            jFanSpeedSynonymObject.Add("lang", lang);

                                                            jFanSpeedItemValueArray.Add(jFanSpeedSynonymObject);
                                                        }
                                                        jFanSpeedItemObject.Add("speed_values", jFanSpeedItemValueArray);

                                                        jFanSpeedArray.Add(jFanSpeedItemObject);
                                                        speedId += 1;
                                                    }
                                                    jFanSpeedObject.Add("speeds", jFanSpeedArray);

                                                    jFanSpeedObject.Add("ordered", true);
                                                    // Here Value receives the JObject itself, not a JSON
                                                    // string as in most other attributes.
                                                    deviceItem.Attributes.Add(new DeviceAttribute { Name = "availableFanSpeeds", Value = jFanSpeedObject });

                                                }
                                            }
                                            break;
                                        }
                                    case "VOLUME":
                                        {
                                            traitType = TraitType.Volume;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            // Both limits must parse, but only the maximum, held
                                            // in the variable rotationMax, is stored, as an
                                            // integer volumeMaxLevel.
                                            if (jTrait.ContainsKey("volumeMin") && jTrait.ContainsKey("volumeMax")
                                                && int.TryParse(jTrait["volumeMin"].ToString(), out int volumeMin)
                                                && int.TryParse(jTrait["volumeMax"].ToString(), out int rotationMax))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "volumeMaxLevel", Value = rotationMax });
                                            }

                                            if (jTrait.ContainsKey("incrementStep")
                                                && int.TryParse(jTrait["incrementStep"].ToString(), out int incrementStep))
                                            {
                                                // Stored as an integer, not a string; a non-numeric
                                                // step adds nothing.
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "levelStepSize", Value = incrementStep });
                                            }

                                            // defaultValue is written as the default percentage.
                                            if (jTrait.ContainsKey("defaultValue") && int.TryParse(jTrait["defaultValue"].ToString(), out int defaultValue))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "volumeDefaultPercentage", Value = defaultValue });
                                            }

                                            // Adds a second bind key to this trait and marks the
                                            // device as able to mute. The mute value itself is not
                                            // parsed.
                                            if (jTrait.ContainsKey("muteSwitchEveBind"))
                                            {
                                                eveParametersBind.Add("muteSwitchEveBind", jTrait["muteSwitchEveBind"].ToString());
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "volumeCanMuteAndUnmute", Value = "true" });
                                            }
                                            break;
                                        }
                                    case "SENSOR_STATE":
                                        {
                                            traitType = TraitType.SensorState;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());
                                            break;
                                        }
                                    case "TEMPERATURE_SETTINGS":
                                        {
                                            traitType = TraitType.TemperatureSettings;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            // All eight keys must be present, and three must parse
                                            // as integers. If any check fails, the trait keeps
                                            // only eveBind and adds no thermostat attributes or
                                            // extra binds.
                                            if (jTrait.ContainsKey("modes")
                                                && jTrait.ContainsKey("temperatureMin") && jTrait.ContainsKey("temperatureMax")
                                                && jTrait.ContainsKey("incrementStep") && jTrait.ContainsKey("unit")
                                                && jTrait.ContainsKey("bufferHeatcoolRange")
                                                && jTrait.ContainsKey("currentTemperatureAmbientEveBind")
                                                && jTrait.ContainsKey("currentActiveModeEveBind")
                                                && int.TryParse(jTrait["temperatureMin"].ToString(), out int temperatureMin)
                                                && int.TryParse(jTrait["temperatureMax"].ToString(), out int temperatureMax)
                                                && int.TryParse(jTrait["bufferHeatcoolRange"].ToString(), out int bufferHeatcoolRange))
                                            {
                                                // The two extra bind keys are added only when the
                                                // whole check above passes.
                                                eveParametersBind.Add("currentTemperatureAmbientEveBind", jTrait["currentTemperatureAmbientEveBind"].ToString());
                                                eveParametersBind.Add("currentActiveModeEveBind", jTrait["currentActiveModeEveBind"].ToString());

                                                JArray jModesArray = jTrait["modes"] as JArray;
                                                if (jModesArray != null)
                                                {
                                                    string modes = "[";
                                                    // Matching ignores case, and "fanonly" is written as
                                                    // "fan-only". Because the comma is trimmed by an
                                                    // EndsWith test, a list with only unknown modes
                                                    // gives "[]".
                                                    foreach (string mode in jModesArray)
                                                    {
                                                        switch (mode.ToLower())
                                                        {
                                                            case "off": modes += $"\"off\","; break;
                                                            case "heat": modes += $"\"heat\","; break;
                                                            case "cool": modes += $"\"cool\","; break;
                                                            case "on": modes += $"\"on\","; break;
                                                            case "heatcool": modes += $"\"heatcool\","; break;
                                                            case "auto": modes += $"\"auto\","; break;
                                                            case "fanonly": modes += $"\"fan-only\","; break;
                                                            case "purifier": modes += $"\"purifier\","; break;
                                                            case "eco": modes += $"\"eco\","; break;
                                                            case "dry": modes += $"\"dry\","; break;
                                                        }
                                                    }
                                                    // Removes the trailing comma before closing the
                                                    // array; a mix like ["heat","foo"] gives ["heat"].
                                                    if (modes.EndsWith(",")) modes = modes.Substring(0, modes.Length - 1);
                                                    modes += "]";
                                                    deviceItem.Attributes.Add(new DeviceAttribute { Name = "availableThermostatModes", Value = modes });
                                                }

                                                // Integer thresholds go in as written under the
                                                // Celsius names, whatever the unit. For example, 16
                                                // and 30 give
                                                // {"minThresholdCelsius":16,"maxThresholdCelsius":30}.
                                                deviceItem.Attributes.Add(new DeviceAttribute
                                                {
                                                    Name = "thermostatTemperatureRange",
                                                    Value = $"{{\"minThresholdCelsius\":{temperatureMin.ToString()},\"maxThresholdCelsius\":{temperatureMax.ToString()}}}"
                                                });

                                                // Only an exact "F" keeps Fahrenheit; "f" or any
                                                // other value becomes "C".
                                                string unit = jTrait["unit"].ToString() == "F" ? "F" : "C";
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "thermostatTemperatureUnit", Value = $"\"{unit}\"" });
                                                // Stored as an integer value, unlike the quoted
                                                // string attributes around it.
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "bufferRangeCelsius", Value = bufferHeatcoolRange });
                                            }
                                            break;
                                        }
                                    case "TEMPERATURE_CONTROL":
                                        {
                                            traitType = TraitType.TemperatureControl;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            // Floats are formatted with the invariant culture, so
                                            // 18.5 renders as 18.5 inside the JSON text.
                                            if (jTrait.ContainsKey("temperatureMin") && jTrait.ContainsKey("temperatureMax")
                                                && float.TryParse(jTrait["temperatureMin"].ToString(), out float temperatureMin)
                                                && float.TryParse(jTrait["temperatureMax"].ToString(), out float temperatureMax))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute
                                                {
                                                    Name = "temperatureRange",
                                                    Value = $"{{\"minThresholdCelsius\":{temperatureMin.ToString(CultureInfo.InvariantCulture)},\"maxThresholdCelsius\":{temperatureMax.ToString(CultureInfo.InvariantCulture)}}}"
                                                });
                                            }

                                            // The step is stored as a float value, not text, and
                                            // is added only when it parses.
                                            if (jTrait.ContainsKey("incrementStep")
                                                && float.TryParse(jTrait["incrementStep"].ToString(), out float incrementStep))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "temperatureStepCelsius", Value = incrementStep });
                                            }

                                            if (jTrait.ContainsKey("unit"))
                                            {
                                                // The same rule as the thermostat unit: exactly "F"
                                                // gives F, and anything else gives C.
                                                string unit = jTrait["unit"].ToString() == "F" ? "F" : "C";
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "temperatureUnitForUX", Value = $"\"{unit}\"" });
                                            }
                                            break;
                                        }
                                    case "SCENE":
                                        {
                                            traitType = TraitType.Scene;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());

                                            // Added only when isReversible parses as a boolean;
                                            // the value is stored lower-cased.
                                            if (jTrait.ContainsKey("isReversible")
                                               && bool.TryParse(jTrait["isReversible"].ToString(), out bool isReversible))
                                            {
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "sceneReversible", Value = isReversible.ToString().ToLower() });
                                            }
                                            break;
                                        }
                                    case "START_STOP":
                                        {
                                            traitType = TraitType.StartStop;
                                            eveParametersBind.Add("eveBind", jTrait["eveBind"].ToString());
                                            // The pause bind and the pausable attribute need
                                            // isPausable to parse and pauseSwitchEveBind to be
                                            // present. A parsed false still adds pausable as
                                            // "false" along with the bind.
                                            if (jTrait.ContainsKey("isPausable")
                                                && bool.TryParse(jTrait["isPausable"].ToString(), out bool isPausable) && jTrait.ContainsKey("pauseSwitchEveBind"))
                                            {
                                                eveParametersBind.Add("pauseSwitchEveBind", jTrait["pauseSwitchEveBind"].ToString());
                                                deviceItem.Attributes.Add(new DeviceAttribute { Name = "pausable", Value = isPausable.ToString().ToLower() });
                                            }
                                            break;
                                        }
                                    default:
                                        traitType = TraitType.Unknown;
                                        break;
                                }
                                // Recognised traits are added in input order. Two entries of the
                                // same traitType both become separate DeviceTrait items.
                                if (traitType != TraitType.Unknown) newTraits.Add(new DeviceTrait { TraitType = traitType, EveParametersBind = eveParametersBind });
                            }
                        }
                    }
                    // Always assigned, so a built device never has null Traits, though the list
                    // may be empty.
                    deviceItem.Traits = newTraits;
                }
            }
            return deviceItem;
        }
        public override string ToString()
        {
            // Adds the list counts to the base text, for example "[ROOMS][2][DEVICES][5]" after
            // the base part.
            return base.ToString() + string.Format("[ROOMS][{0}][DEVICES][{1}]", Rooms.Count, Devices.Count);
        }
        public override JObject ToJson()
        {
            JObject jGateway = new JObject();
            return jGateway;
        }
    }
}
