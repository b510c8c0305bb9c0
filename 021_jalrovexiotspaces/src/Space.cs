/*
 * Builds a space's object graph from a voice-control JSON description. InitFromVoiceControlJson
 * takes the space ID from voiceUuid and walks the top-level items: ROOM entries become Room
 * objects with their nested devices, and DEVICE entries become devices attached directly to the
 * space. ParseVoiceDeviceJson maps each device entry's deviceType to a concrete device class and
 * turns its traits into DeviceTrait bindings plus DeviceAttribute entries, most of them holding
 * JSON fragments as text. Each room and device is stored twice, in the flat Rooms or Devices list
 * and, through AddChild, in the tree, with room devices placed under their room. ToString and
 * ToJson read only the flat lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using jalrovex.iot.spaces.items;
using System.Linq;
using System.Globalization;


namespace jalrovex.iot.spaces
{
    /// <summary>
    /// Space is the root of the parsed hierarchy. Its ID starts as the constructor argument and is
    /// overwritten once InitFromVoiceControlJson finds voiceUuid and items. Devices collects every
    /// parsed device, those nested in rooms as well as top-level ones, while Rooms holds only
    /// rooms.
    /// </summary>
    public class Space : Item
    {
        //Space identifier 
        public override string ID { get; set; } = "";

        //Space name
        public override ItemName Name { get; set; } = new ItemName();

        //Space type
        public override ItemType ItemType { get; } = ItemType.Space;

        //Devices binded for this space
        public List<Device> Devices { get; private set; } = new List<Device>();

        //Rooms binded for this space
        public List<Room> Rooms { get; private set; } = new List<Room>();

        //Constructor for space object
        public Space(string ID)
        {
            //Set space unique identifier
            this.ID = ID;
        }

        /// <summary>
        /// Does no parsing and reports success. A Space is filled only by InitFromVoiceControlJson,
        /// so calling Init alone leaves Rooms and Devices empty.
        /// </summary>
        public override bool Init() {
            return true;
        }

        //Method to parse JSON voice device structure
        //and fill the relative object properties
        public bool InitFromVoiceControlJson(string jsonData)
        {
            //Check for valid specification
            if (!string.IsNullOrEmpty(jsonData))
            {
                // The method returns true on every path, including null, empty or unparseable
                // input, because the catch below swallows failures; the result of a call shows
                // only in ID, Rooms and Devices. An exception outside the per-device try, for
                // example an items value that is not an array or an entry that is not an object,
                // ends the whole walk, but rooms and devices added before it stay in the lists.
                try
                {
                    //Parse specification as JSON object
                    JObject jsonObject = JObject.Parse(jsonData);

                    //Check for valid object
                    if (jsonObject != null)
                        if (jsonObject.ContainsKey("voiceUuid") && jsonObject.ContainsKey("items"))
                        {
                            //Extract voiceid from JSON
                            this.ID = jsonObject["voiceUuid"].ToString().Replace("-", "");

                            //check for valid ID
                            if (!string.IsNullOrEmpty(this.ID))
                            {
                                //Read rooms
                                foreach (JObject roomJsonObject in jsonObject["items"] as JArray)
                                {
                                    //check for valid room correct
                                    if (roomJsonObject != null)
                                        if (roomJsonObject.ContainsKey("name") && roomJsonObject.ContainsKey("nodeType") && roomJsonObject.ContainsKey("id"))
                                        {
                                            //Create room object
                                            var roomName = roomJsonObject["name"].ToString();
                                            // An entry is used only when it has name, nodeType and
                                            // id. The ID was just replaced with voiceUuid minus
                                            // its hyphens, so "ab-12-cd" becomes "ab12cd"; a
                                            // voiceUuid that yields empty text leaves ID empty and
                                            // skips the items list.
                                            var roomType = roomJsonObject["nodeType"].ToString();
                                            // nodeType is compared case-sensitively. Only ROOM and
                                            // DEVICE are handled, and an entry with any other
                                            // value is passed over with nothing added.
                                            switch (roomType)
                                            {
                                                // The room is registered in Rooms and in the tree
                                                // before its devices are read, so a failure among
                                                // its devices still leaves the room in place. A room
                                                // without an items key stays empty.
                                                case "ROOM":
                                            {
                                                        //Create new room
                                                        Room room = new Room(roomJsonObject["id"].ToString());
                                                        // A new ItemName is built with only Name set, so
                                                        // rooms carry no nicknames.
                                                        room.Name = new ItemName() { Name = roomName };

                                                        //Add room to space
                                                        this.Rooms.Add(room);

                                                        //Add child to tree structure
                                                        AddChild(room);

                                                        //Check for items in room
                                                        if (roomJsonObject.ContainsKey("items"))
                                                        {
                                                            //Read devices associated in this room
                                                            foreach (JObject deviceJsonObject in roomJsonObject["items"] as JArray)
                                                            {
                                                                // This try covers parsing, Init and attachment of a
                                                                // single device, so one bad device is skipped while
                                                                // its siblings still load. The enumeration itself
                                                                // lies outside the try, so a non-array items value
                                                                // or a non-object element ends the whole walk
                                                                // through the outer catch. Room devices receive the
                                                                // space ID as gatewayID and the room's name as
                                                                // roomName.
                                                                try
                                                                {
                                                                    //Try parsing device json structure
                                                                    Device device = ParseVoiceDeviceJson(deviceJsonObject, ID, room.Name.Name);
                                                                    // ParseVoiceDeviceJson returns null when id, traits
                                                                    // or deviceType is missing or when deviceType is not
                                                                    // recognized, and such entries are skipped without
                                                                    // error.
                                                                    if (device != null)
                                                                    {
                                                                        // Init runs before attachment and its bool result is
                                                                        // not checked. If Init throws, the catch drops the
                                                                        // device before it reaches the room or Devices; if
                                                                        // the room's AddChild throws, the device stays out
                                                                        // of Devices as well.
                                                                        device.Init();
                                                                        room.AddChild(device);
                                                                        // A nested device sits in its room's tree children
                                                                        // and in the space-wide Devices list, not among the
                                                                        // space's own tree children.
                                                                        Devices.Add(device);
                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {
                                                                    //Something went wrong ... 
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                                // A top-level DEVICE entry is parsed with the space
                                                // ID and the default empty roomName. No inner try
                                                // surrounds it, so an exception here goes to the
                                                // outer catch and the remaining entries are not
                                                // read.
                                                case "DEVICE":
                                                    {
                                                        //Try parsing device json structure
                                                        Device device = ParseVoiceDeviceJson(roomJsonObject, ID);
                                                        if (device != null)
                                                        {
                                                            device.Init();
                                                            // Same order as for room devices, Init, then the
                                                            // tree, then Devices; top-level devices become tree
                                                            // children of the space itself, beside the rooms.
                                                            AddChild(device);
                                                            Devices.Add(device);
                                                        }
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
                }
            }
            return true;
        }

        //Method to parse JSON device structure
        //and fill the relative object properties
        private Device ParseVoiceDeviceJson(JObject device, string gatewayID = "", string roomName = "")
        {

            //Fill common parameters
            if (device == null)
                return null;
            // The method returns null unless id, traits and deviceType are present; only presence
            // is checked. Otherwise it picks the device class from deviceType, sets names, the
            // fixed descriptive fields and roomName, and converts each usable trait into a
            // DeviceTrait and attributes. A traits value that isn't an array yields an empty trait
            // list, and name is not checked, so a missing name throws from ToString below and the
            // exception leaves this method.
            if (!device.ContainsKey("id"))
                return null;
            if (!device.ContainsKey("traits"))
                return null;
            if (!device.ContainsKey("deviceType"))
                return null;

            //Parse device name structure
            Device result = null;
            // The device id is kept as text exactly as given; unlike the space ID, its hyphens are
            // not removed.
            string deviceID = device["id"].ToString();

            //Depending by device type ...
            switch (device["deviceType"].ToString())
            {
                // deviceType is matched case-sensitively against the listed names, and an unlisted
                // value leaves result null, so the method returns null. Each branch gives the new
                // device an empty Attributes list for the trait parsing below to append to,
                // replacing any list the constructor set.
                case "BLINDS":
                    result = new Blinds(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "CURTAIN":
                    result = new Curtain(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "GATE":
                    result = new Gate(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "LOCK":
                    result = new Lock(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SHUTTER":
                    result = new Shutter(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SWITCH":
                    result = new Switch(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "WINDOW":
                    result = new Window(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "VALVE":
                    result = new Valve(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "FAN":
                    result = new Fan(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "TELEVISION":
                    result = new Television(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SOUNDBAR":
                    result = new SoundBar(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SPRINKLER":
                    result = new Sprinkler(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "OUTLET":
                    result = new Outlet(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "KETTLE":
                    result = new Kettle(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "GARAGE_DOOR":
                    result = new GarageDoor(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "DOOR":
                    result = new Door(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SCENE":
                    result = new Scene(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "LIGHT":
                    result = new Light(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "THERMOSTAT":
                    result = new Thermostat(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "AC_UNIT":
                    result = new AcUnit(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "AIR_FRESHENER":
                    result = new AirFreshener(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "AIR_PURIFIER":
                    result = new AirPurifier(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "AWNING":
                    result = new Awning(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "BOILER":
                    result = new Boiler(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "CLOSET":
                    result = new Closet(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "DRAWER":
                    result = new Drawer(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "HEATER":
                    result = new Heater(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "HOOD":
                    result = new Hood(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "PERGOLA":
                    result = new Pergola(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "REFRIGERATOR":
                    result = new Refrigerator(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SHOWER":
                    result = new Shower(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "SPEAKER":
                    result = new Speaker(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
                case "WATER_HEATER":
                    result = new WaterHeater(deviceID);
                    result.Attributes = new List<DeviceAttribute>();
                    break;
            }

            //Check for valid device
            if (result != null)
            {
                //Parse names array
                var names = device["nicknames"] as JArray;
                // nicknames is optional; when it is missing or not an array, the device keeps only
                // its main name. Both branches build a new ItemName, so any name set by the device
                // constructor is replaced.
                if (names != null)
                {
                    result.Name = new ItemName();
                    result.Name.Name = device["name"].ToString();
                    foreach (var deviceName in names)
                    {
                        // Each element is cast to string and added in source order; duplicates are
                        // kept.
                        string nickname = (string)deviceName;
                        result.Name.Nicknames.Add(nickname);
                    }
                }
                else
                {
                    result.Name = new ItemName();
                    result.Name.Name = device["name"].ToString();
                }

                //--- BEGIN
                result.HardwareVersion = "1.0.0";
                // These descriptive fields are not read from the JSON and get the same fixed
                // values for every device. roomName is empty for top-level devices and holds the
                // room's name for devices nested in a room.
                result.Manufacturer = "Jalrovex S.r.l.";
                result.Model = "IoT Smart Device";
                result.SoftwareVersion = "1.0.0";
                result.RoomName = roomName;
                //--- END

                //Parse traits
                var traits = device["traits"] as JArray;
                // The list is assigned to Traits even when it stays empty, so a device whose
                // traits value is not an array ends up with an empty list, not null.
                List<DeviceTrait> traitsList = new List<DeviceTrait>();
                if (traits != null)
                {
                    // Each trait element must be a JSON object; anything else makes the foreach
                    // cast throw an InvalidCastException, which leaves this method.
                    foreach (JObject trait in traits)
                    {
                        //Initialize parameters
                        TraitType traitType = TraitType.Unknown;
                        // Bindings map keys such as eveBind to text copied from the trait. Within
                        // one trait each branch adds distinct keys, so Dictionary.Add never meets
                        // a duplicate.
                        Dictionary<string, string> traitsParameters = new Dictionary<string, string>();

                        //Add common parameters
                        if (trait.ContainsKey("traitType") && trait.ContainsKey("eveBind") && (!string.IsNullOrEmpty(trait["eveBind"].ToString())))
                        {
                            // A trait is considered only when traitType exists and eveBind is
                            // present with non-empty text; any other trait is skipped with nothing
                            // recorded. FAN_SPEED must pass this check too, although it stores its
                            // binding from speeds.
                            switch (trait["traitType"].ToString())
                            {
                                //On off style device
                                case "ON_OFF":
                                    // ON_OFF, BRIGHTNESS, LOCK_UNLOCK and SENSOR_STATE record only
                                    // the eveBind binding and add no attributes.
                                    traitType = TraitType.OnOff;
                                    traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                    break;
                                //Color settings
                                case "COLOR_SETTINGS":
                                    {
                                        //Parse trait
                                        traitType = TraitType.ColorSettings;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());

                                        //Extract color modalities
                                        if (trait.ContainsKey("colorMode"))
                                        {
                                            // colorMode must equal "hsv" exactly, including case,
                                            // to select hsv; "HSV", any other value and a missing
                                            // key all give rgb. The stored text includes the
                                            // double quotes, which makes it a JSON string literal.
                                            string model = trait["colorMode"].ToString().Equals("hsv") ? "hsv" : "rgb";
                                            result.Attributes.Add(new DeviceAttribute() { Name = "colorModel", Value = $"\"{model}\"" });
                                        }
                                        else
                                            result.Attributes.Add(new DeviceAttribute() { Name = "colorModel", Value = $"\"rgb\"" });

                                        
                                        // The temperature binding is stored whenever both keys
                                        // exist, even when hasColorTemperature is false or
                                        // unparseable; only the range attribute below depends on
                                        // that flag parsing as true.
                                        if (trait.ContainsKey("hasColorTemperature") && trait.ContainsKey("temperatureInfoEveBind"))
                                        {
                                            traitsParameters.Add("temperatureInfoEveBind", trait["temperatureInfoEveBind"].ToString());
                                            if ((trait.ContainsKey("hasColorTemperature") && bool.TryParse(trait["hasColorTemperature"].ToString(), out bool hasTemperature)) && hasTemperature)
                                            {
                                                if (trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && int.TryParse(trait["temperatureMin"].ToString(), out int min) && int.TryParse(trait["temperatureMax"].ToString(), out int max))
                                                {
                                                    // Each limit is clamped on its own into 2000 to 9000
                                                    // K, so min 1500 and max 10000 give
                                                    // {"temperatureMinK":2000,"temperatureMaxK":9000}.
                                                    // The range is added only when both limits parse as
                                                    // integers.
                                                    if (min < 2000) min = 2000;
                                                    if (max > 9000) max = 9000;
                                                    result.Attributes.Add(new DeviceAttribute() { Name = "colorTemperatureRange", Value = "{\"temperatureMinK\":" + min.ToString() + ",\"temperatureMaxK\":" + max.ToString() + "}" });
                                                }
                                            }
                                        }
                                    }
                                    break;
                                //Brightness
                                case "BRIGHTNESS":
                                    traitType = TraitType.Brightness;
                                    traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                    break;
                                //Open close
                                case "OPEN_CLOSE":
                                    {
                                        // Each optional boolean flag is added only when its text
                                        // parses, and the value is lowercased, so "True" is stored
                                        // as true; text that doesn't parse adds nothing.
                                        traitType = TraitType.OpenClose;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                        if (trait.ContainsKey("supportOnlyFullOpenClose") && bool.TryParse(trait["supportOnlyFullOpenClose"].ToString(), out bool supportOnlyFullOpenClose))
                                            //Check if the thing device supports partial openclose
                                            result.Attributes.Add(new DeviceAttribute() { Name = "discreteOnlyOpenClose", Value = supportOnlyFullOpenClose.ToString().ToLower() });
                                        
                                        // commandOnly and queryOnly follow the same rule, becoming
                                        // commandOnlyOpenClose and queryOnlyOpenClose.
                                        if (trait.ContainsKey("commandOnly") && bool.TryParse(trait["commandOnly"].ToString(), out bool commandOnly))
                                            result.Attributes.Add(new DeviceAttribute() { Name = "commandOnlyOpenClose", Value = commandOnly.ToString().ToLower() });
                                        if (trait.ContainsKey("queryOnly") && bool.TryParse(trait["queryOnly"].ToString(), out bool queryOnly))
                                            result.Attributes.Add(new DeviceAttribute() { Name = "queryOnlyOpenClose", Value = queryOnly.ToString().ToLower() });

                                        // Directions become the text of a JSON array of upper-case
                                        // names, matched without regard to case: each match is
                                        // appended with a comma, and the final comma is cut before
                                        // the closing bracket. For example ["up","In"] gives
                                        // ["UP","IN"]; unrecognized entries are skipped.
                                        if (trait.ContainsKey("directions"))
                                        {
                                            var directions = trait["directions"] as JArray;
                                            if (directions != null)
                                            {
                                                string availableDirections = "[";
                                                foreach (var direction in directions)
                                                {
                                                    switch (((string)direction).ToLower())
                                                    {
                                                        case "up":
                                                            availableDirections += "\"UP\",";
                                                            break;
                                                        case "down":
                                                            availableDirections += "\"DOWN\",";
                                                            break;
                                                        case "left":
                                                            availableDirections += "\"LEFT\",";
                                                            break;
                                                        case "right":
                                                            availableDirections += "\"RIGHT\",";
                                                            break;
                                                        case "in":
                                                            availableDirections += "\"IN\",";
                                                            break;
                                                        case "out":
                                                            availableDirections += "\"OUT\",";
                                                            break;
                                                    }
                                                }
                                                if (directions.Count() > 0)
                                                    availableDirections = availableDirections.Substring(0, availableDirections.Length - 1);
                                                availableDirections += "]";
                                                result.Attributes.Add(new DeviceAttribute() { Name = "openDirection", Value = availableDirections });
                                            }
                                        }
                                    }
                                    break;
                                //Rotation
                                case "ROTATION":
                                    {
                                        // A rotation range needs both limits to parse as integers
                                        // and then turns on percent and degree support together,
                                        // so rotationMin 0 and rotationMax 180 give
                                        // {"rotationDegreesMin":0,"rotationDegreesMax":180}. The
                                        // continuous flag is read from the key
                                        // supportContinuosRotation as spelled there and added only
                                        // if it parses.
                                        traitType = TraitType.Rotation;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                        
                                        //Check for rotation range support
                                        if (trait.ContainsKey("rotationMin") &&
                                            trait.ContainsKey("rotationMax") &&
                                            int.TryParse(trait["rotationMin"].ToString(), out int rotationMin) &&
                                            int.TryParse(trait["rotationMax"].ToString(), out int rotationMax))
                                        {
                                            result.Attributes.Add(new DeviceAttribute() { Name = "supportsPercent", Value = "true" });
                                            result.Attributes.Add(new DeviceAttribute() { Name = "supportsDegrees", Value = "true" });
                                            result.Attributes.Add(new DeviceAttribute() { Name = "rotationDegreesRange", Value = "{\"rotationDegreesMin\":" + rotationMin.ToString() + ",\"rotationDegreesMax\":" + rotationMax.ToString() + "}" });
                                        }

                                        //Check for rotation continuous
                                        if (trait.ContainsKey("supportContinuosRotation") &&
                                            bool.TryParse(trait["supportContinuosRotation"].ToString(), out bool supportsContinuosRotation))
                                        {
                                            result.Attributes.Add(new DeviceAttribute() { Name = "supportsContinuousRotation", Value = supportsContinuosRotation.ToString().ToLower() });
                                        }
                                    }
                                    break;
                                //LockUnlock
                                case "LOCK_UNLOCK":
                                    traitType = TraitType.LockUnlock;
                                    traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                    break;
                                //Fan speed
                                case "FAN_SPEED":
                                    {
                                        // The binding stored under eveBind is the text of the
                                        // speeds entry; when speeds is missing, calling ToString
                                        // on the null token throws and the exception leaves this
                                        // method.
                                        traitType = TraitType.FanSpeed;
                                        traitsParameters.Add("eveBind", trait["speeds"].ToString());

                                        //Check for language speeds
                                        if (trait.ContainsKey("speedsLanguage"))
                                        {
                                            // Builds {"speeds":[...],"ordered":true}, naming each
                                            // source record speed_N by its position. For example
                                            // [{"value":"low","lang":"it-it"}] gives speed_0 with
                                            // speed_values
                                            // [{"speed_synonym":["low"],"lang":"it"}]. A record
                                            // lacking value or lang still takes a name and an
                                            // index but has empty speed_values.
                                            JObject availableFanSpeed = new JObject();
                                            JArray availableFanSpeeds = new JArray();

                                            //Parse JSON structure
                                            var speeds = trait["speedsLanguage"] as JArray;
                                            if (speeds != null)
                                            {
                                                int speedIndex = 0;
                                                // Every record must be a JSON object; otherwise the
                                                // foreach cast throws.
                                                foreach (JObject speedRecord in speeds)
                                                {
                                                    JObject speed = new JObject();
                                                    JArray values = new JArray();
                                                    speed.Add("speed_name", $"speed_{speedIndex}");
                                                    if (speedRecord.ContainsKey("value") && speedRecord.ContainsKey("lang"))
                                                    { 
                                                        JObject speedValue = new JObject();
                                                        JArray synonyms = new JArray();
                                                        synonyms.Add(speedRecord["value"].ToString());
                                                        speedValue.Add("speed_synonym", synonyms);
                                                        var lang = speedRecord["lang"].ToString();
                                                        // Language codes reduce to two values: it and it-it
                                                        // give it, and every other code, en included, gives
                                                        // en because default shares the en case.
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
                                                        speedValue.Add("lang", lang);
                                                        values.Add(speedValue);

                                                    }
                                                    speed.Add("speed_values", values);
                                                    availableFanSpeeds.Add(speed);
                                                    // The index advances for every record, valid or not,
                                                    // so speed names keep matching source positions.
                                                    speedIndex++;
                                                }
                                                availableFanSpeed.Add("speeds", availableFanSpeeds);
                                                availableFanSpeed.Add("ordered", true);
                                                // Unlike most attributes, this value is a JObject
                                                // and not JSON text.
                                                result.Attributes.Add(new DeviceAttribute() { Name = "availableFanSpeeds", Value = availableFanSpeed });
                                            }
                                        }
                                    }
                                    break;
                                //Volume
                                case "VOLUME":
                                    {
                                        // Volume attributes hold the parsed integers rather than
                                        // text. volumeMaxLevel is added only when volumeMin also
                                        // parses, but only the maximum is stored.
                                        traitType = TraitType.Volume;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());

                                        //Check for volume settings
                                        if (trait.ContainsKey("volumeMin") &&
                                            trait.ContainsKey("volumeMax") &&
                                            int.TryParse(trait["volumeMin"].ToString(), out int volumeMinimumLevel) &&
                                            int.TryParse(trait["volumeMax"].ToString(), out int volumeMaximumLevel))
                                        {
                                            result.Attributes.Add(new DeviceAttribute() { Name = "volumeMaxLevel", Value = volumeMaximumLevel });
                                        }

                                        // incrementStep and defaultValue are independent of each
                                        // other and of the limits; each is added only when present
                                        // and an integer.
                                        if ( trait.ContainsKey("incrementStep") &&
                                            int.TryParse(trait["incrementStep"].ToString(), out int levelStepSize))
                                        {
                                            result.Attributes.Add(new DeviceAttribute() { Name = "levelStepSize", Value = levelStepSize });
                                        }

                                        if (trait.ContainsKey("defaultValue") &&
                                            int.TryParse(trait["defaultValue"].ToString(), out int defaultValue))
                                        {
                                            // A defaultValue is emitted as the default volume
                                            // percentage.
                                            result.Attributes.Add(new DeviceAttribute() { Name = "volumeDefaultPercentage", Value = defaultValue });
                                        }

                                        // The presence of muteSwitchEveBind alone enables muting.
                                        // Its text is not checked for emptiness, and it is kept as
                                        // a second binding beside eveBind.
                                        if (trait.ContainsKey("muteSwitchEveBind"))
                                        {
                                            traitsParameters.Add("muteSwitchEveBind", trait["muteSwitchEveBind"].ToString());
                                            result.Attributes.Add(new DeviceAttribute() { Name = "volumeCanMuteAndUnmute", Value = "true" });
                                        }
                                    }
                                    break;

                                //Sensor state
                                case "SENSOR_STATE":
                                    traitType = TraitType.SensorState;
                                    traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                    break;

                                //Temperature settings
                                case "TEMPERATURE_SETTINGS":
                                    {
                                        // Everything beyond eveBind needs all eight keys plus
                                        // integer temperatureMin, temperatureMax and
                                        // bufferHeatcoolRange. If any key is missing or any value
                                        // isn't an integer, the trait keeps only its eveBind
                                        // binding and no thermostat attributes.
                                        traitType = TraitType.TemperatureSettings;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());
                                        if (trait.ContainsKey("modes") && 
                                            trait.ContainsKey("temperatureMin") && 
                                            trait.ContainsKey("temperatureMax") && 
                                            trait.ContainsKey("incrementStep") &&
                                            trait.ContainsKey("unit") &&
                                            trait.ContainsKey("bufferHeatcoolRange") &&
                                            trait.ContainsKey("currentTemperatureAmbientEveBind") &&
                                            trait.ContainsKey("currentActiveModeEveBind") &&
                                            int.TryParse(trait["temperatureMin"].ToString(), out int minTemp) &&
                                            int.TryParse(trait["temperatureMax"].ToString(), out int maxTemp) &&
                                            int.TryParse(trait["bufferHeatcoolRange"].ToString(), out int bufferRange))
                                        {
                                            traitsParameters.Add("currentTemperatureAmbientEveBind", trait["currentTemperatureAmbientEveBind"].ToString());
                                            traitsParameters.Add("currentActiveModeEveBind", trait["currentActiveModeEveBind"].ToString());

                                            // Modes map without regard to case to their output
                                            // names, with fanonly written as fan-only, so
                                            // ["Heat","COOL","fanonly"] gives
                                            // ["heat","cool","fan-only"]; unknown modes are
                                            // dropped. A modes value that isn't an array skips
                                            // only this attribute, and the range, unit and buffer
                                            // below are still added.
                                            var modes = trait["modes"] as JArray;
                                            if (modes != null)
                                            {
                                                //Parse available thermostat mode
                                                string availableThermostatModes = "[";
                                                foreach (var mode in modes)
                                                {
                                                    switch (((string)mode).ToLower())
                                                    {
                                                        case "off":
                                                            availableThermostatModes += "\"off\",";
                                                            break;
                                                        case "heat":
                                                            availableThermostatModes += "\"heat\",";
                                                            break;
                                                        case "cool":
                                                            availableThermostatModes += "\"cool\",";
                                                            break;
                                                        case "on":
                                                            availableThermostatModes += "\"on\",";
                                                            break;
                                                        case "heatcool":
                                                            availableThermostatModes += "\"heatcool\",";
                                                            break;
                                                        case "auto":
                                                            availableThermostatModes += "\"auto\",";
                                                            break;
                                                        case "fanonly":
                                                            availableThermostatModes += "\"fan-only\",";
                                                            break;
                                                        case "purifier":
                                                            availableThermostatModes += "\"purifier\",";
                                                            break;
                                                        case "eco":
                                                            availableThermostatModes += "\"eco\",";
                                                            break;
                                                        case "dry":
                                                            availableThermostatModes += "\"dry\",";
                                                            break;
                                                    }
                                                }
                                                // The trailing comma is trimmed only when a mode
                                                // matched.
                                                if (availableThermostatModes.EndsWith(","))
                                                    availableThermostatModes = availableThermostatModes.Substring(0, availableThermostatModes.Length - 1);
                                                availableThermostatModes += "]";
                                                result.Attributes.Add(new DeviceAttribute() { Name = "availableThermostatModes", Value = availableThermostatModes });
                                            }

                                            //Fill the specific parameters
                                            result.Attributes.Add(
                                                new DeviceAttribute()
                                                {
                                                    Name = "thermostatTemperatureRange",
                                                    Value = "{\"minThresholdCelsius\":" + minTemp.ToString() + ",\"maxThresholdCelsius\":" + maxTemp.ToString() + "}"
                                                });

                                            // Only the exact text F selects Fahrenheit; any other
                                            // text, lower-case f included, gives C. The range
                                            // attribute above is written the same way whatever the
                                            // unit, so limits 16 and 30 give
                                            // {"minThresholdCelsius":16,"maxThresholdCelsius":30}.
                                            var unit = trait["unit"].ToString() == "F" ? "F" : "C";
                                            result.Attributes.Add(new DeviceAttribute() { Name = "thermostatTemperatureUnit", Value = $"\"{unit}\"" });
                                            // The buffer is stored as the parsed integer, not as
                                            // text.
                                            result.Attributes.Add(new DeviceAttribute() { Name = "bufferRangeCelsius", Value = bufferRange });
                                        }
                                    }
                                    break;

                                //Temperature control
                                case "TEMPERATURE_CONTROL":
                                    {
                                        // Unlike the thermostat trait, the values here parse as
                                        // float, and each attribute is optional on its own: the
                                        // range needs both limits, the step needs incrementStep
                                        // and the unit needs unit.
                                        traitType = TraitType.TemperatureControl;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());

                                        //Check for available temperature setting
                                        if (trait.ContainsKey("temperatureMin") &&
                                            trait.ContainsKey("temperatureMax") &&
                                            float.TryParse(trait["temperatureMin"].ToString(), out float temperatureMin) &&
                                            float.TryParse(trait["temperatureMax"].ToString(), out float temperatureMax))
                                        {
                                            // The float limits are written with ToString in the
                                            // invariant culture, so the JSON text uses a decimal
                                            // point.
                                            result.Attributes.Add(new DeviceAttribute() { Name = "temperatureRange", Value = "{\"minThresholdCelsius\":" + temperatureMin.ToString(CultureInfo.InvariantCulture) + ",\"maxThresholdCelsius\":" + temperatureMax.ToString(CultureInfo.InvariantCulture) + "}" });
                                        }

                                        if (trait.ContainsKey("incrementStep") && float.TryParse(trait["incrementStep"].ToString(), out float temperatureStep))
                                        {
                                            // The step is stored as the parsed float, not as text.
                                            result.Attributes.Add(new DeviceAttribute() { Name = "temperatureStepCelsius", Value = temperatureStep });
                                        }

                                        if (trait.ContainsKey("unit"))
                                        {
                                            // Same rule as the thermostat unit: only the exact
                                            // text F gives F, anything else gives C.
                                            string unitTemperature = trait["unit"].ToString() == "F" ? "F" : "C";
                                            result.Attributes.Add(new DeviceAttribute() { Name = "temperatureUnitForUX", Value = $"\"{unitTemperature}\"" });
                                        }
                                    }
                                    break;

                                //Scene
                                case "SCENE":
                                    {
                                        // sceneReversible is added whenever isReversible parses,
                                        // even as false. reverseSceneEveBind is stored only in
                                        // that case and only when present, so without a parseable
                                        // isReversible it is not read.
                                        traitType = TraitType.Scene;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());

                                        if (trait.ContainsKey("isReversible") && bool.TryParse(trait["isReversible"].ToString(), out bool reversible))
                                        {
                                            result.Attributes.Add(new DeviceAttribute() { Name = "sceneReversible", Value = reversible.ToString().ToLower() });
                                            if (trait.ContainsKey("reverseSceneEveBind"))
                                            {
                                                traitsParameters.Add("reverseSceneEveBind", trait["reverseSceneEveBind"].ToString());
                                            }
                                        }
                                    }
                                    break;

                                //StartStop
                                case "START_STOP":
                                    {
                                        // pausable is added only when isPausable parses and
                                        // pauseSwitchEveBind exists, and then the pause binding is
                                        // stored too; either one alone adds nothing.
                                        traitType = TraitType.StartStop;
                                        traitsParameters.Add("eveBind", trait["eveBind"].ToString());

                                        if (trait.ContainsKey("isPausable") && bool.TryParse(trait["isPausable"].ToString(), out bool pausable))
                                        {
                                            if (trait.ContainsKey("pauseSwitchEveBind"))
                                            {
                                                traitsParameters.Add("pauseSwitchEveBind", trait["pauseSwitchEveBind"].ToString());
                                                result.Attributes.Add(new DeviceAttribute() { Name = "pausable", Value = pausable.ToString().ToLower() });
                                            }
                                        }
                                    }
                                    break;

                                default:
                                    // Unrecognized trait types end here, and the check below
                                    // discards whatever bindings were collected for them.
                                    traitType = TraitType.Unknown;
                                    break;
                            }

                            //Add trait to the trait list
                            if (traitType != TraitType.Unknown)
                            {
                                // Traits are appended in source order without deduplication, so a
                                // repeated traitType gives two DeviceTrait entries, and the
                                // attributes of both accumulate on the device.
                                traitsList.Add(new DeviceTrait() { TraitType = traitType, EveParametersBind = traitsParameters });
                            }
                        }
                    }
                }
                // Traits is replaced as a whole by the list built here.
                result.Traits = traitsList;
            }
            return result;
        }

        //Object representation
        public override string ToString()
        {
            // Appends the sizes of the flat lists to the base tags, so 2 rooms and 5 devices add
            // [ROOMS][2][DEVICES][5]; the device count includes devices nested in rooms.
            return base.ToString() +
                $"[ROOMS][{Rooms.Count}][DEVICES][{Devices.Count}]";

        }
        //Object serialization
        public override JObject ToJson()
        {
            // id, name and item_type are written first. Rooms and devices come from the flat
            // lists, so devices holds room devices as well as top-level ones.
            var result = new JObject();
            result.Add("id", ID);
            result.Add("name", Name.ToJson());
            result.Add("item_type", ItemType.ToString());
            // If serializing any room or device throws, the whole result becomes null, so callers
            // get a complete object or null, never a partial one. An exception from Name.ToJson
            // above the try is not caught here.
            try
            {
                var devices = new JArray();
                var rooms = new JArray();
                foreach (Device device in Devices)
                {
                    devices.Add(device.ToJson());
                }
                foreach (Room room in Rooms)
                {
                    rooms.Add(room.ToJson());
                }
                result.Add("rooms", rooms);
                result.Add("devices", devices);
            }
            catch
            {
                result = null;
            }
            return result;
        }
    }
}
