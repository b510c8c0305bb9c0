/*
 * Declares plain property classes that Json.NET fills from a project document and can write back
 * out. Root is the top level: users bind to the typed User graph, while gateways and components
 * are left as raw JArray tokens. Project_Component models one component, with nested Descriptor,
 * Icon, Value and TextFormat objects, and its attribute sends its conversion through the named
 * converter. Keys that contain slashes are bound through JsonProperty names. None of these classes
 * holds logic or shared state, so the only rules are the type and nullability of each property.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVE.JSONUtils
{
    /// <summary>
    /// C# names cannot start with a digit, hence the underscore prefix; with no JsonProperty
    /// attribute, Json.NET binds these by the literal names _0, _1000 and _60000.
    /// </summary>
    public class Descriptions
    {
        public string _0 { get; set; }
        public string _1000 { get; set; }
        public string _60000 { get; set; }
    }

    /// <summary>
    /// Holds a component's settings descriptor; min, max and value are strings, so any numeric
    /// range check has to parse them first.
    /// </summary>
    public class Descriptor
    {
        public bool editable { get; set; }
        public string value { get; set; }
        /// <summary>
        /// Because action and type are non-nullable ints, a missing key leaves 0, and a JSON null
        /// makes Json.NET throw instead of binding.
        /// </summary>
        public int action { get; set; }
        public string min { get; set; }
        public string max { get; set; }
        public int type { get; set; }
        public Descriptions descriptions { get; set; }
    }

    public class Color
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }

    /// <summary>
    /// Size and SetSize have the same shape but are separate types, so one cannot be assigned to
    /// the other without copying h and w.
    /// </summary>
    public class Size
    {
        public int h { get; set; }
        public int w { get; set; }
    }

    public class SetSize
    {
        public int h { get; set; }
        public int w { get; set; }
    }

    /// <summary>
    /// Icon has the same members as LogoutIcon except status, which is nullable here.
    /// </summary>
    public class Icon
    {
        public Position position { get; set; }
        public Color color { get; set; }
        public Size size { get; set; }
        public SetSize setSize { get; set; }
        public int scaleFactor { get; set; }
        public bool enableColors { get; set; }
        public string iconsPanId { get; set; }
        /// <summary>
        /// Nullable, so a JSON null binds as null here, where LogoutIcon.status would throw and a
        /// missing key there would read as 0.
        /// </summary>
        public int? status { get; set; }
        public string srcId { get; set; }
    }

    public class Viewmodelist
    {
        public int id { get; set; }
        public string label { get; set; }
    }

    /// <summary>
    /// Holds both val and value as separate strings; they are independent properties and nothing
    /// here keeps them in step.
    /// </summary>
    public class Value
    {
        public string val { get; set; }
        public int status { get; set; }
        public string value { get; set; }
        public string description { get; set; }
        public bool hideInApp { get; set; }
    }

    /// <summary>
    /// Every format field is a string, including digits, decimals and div, so a consumer must parse
    /// them before doing arithmetic.
    /// </summary>
    public class Format
    {
        public string digits { get; set; }
        public string decimals { get; set; }
        public string div { get; set; }
        public string suffix { get; set; }
    }

    public class TextFormat
    {
        public List<Format> format { get; set; }
    }

    /// <summary>
    /// JsonConverterAttribute makes Json.NET use GarvoTix.JSONComponentConverter for this type
    /// rather than its default object contract, so how the properties below are read and written
    /// depends on that converter.
    /// </summary>
    [JsonConverter(typeof(GarvoTix.JSONComponentConverter))]
    public class Project_Component
    {
        public string UId { get; set; }
        public string type { get; set; }
        public string UUID { get; set; }
        public Descriptor descriptor { get; set; }
        public bool history { get; set; }
        public bool savelastvalue { get; set; }
        public bool cache { get; set; }
        public bool uservisibility { get; set; }
        public string tags { get; set; }
        public string usertitle { get; set; }
        public string customData { get; set; }
        public string note { get; set; }
        public List<Icon> icons { get; set; }
        /// <summary>
        /// Non-nullable int: a missing key reads as 0, which cannot be told apart from an explicit
        /// 0.
        /// </summary>
        public int iconsLinkToComponentUID { get; set; }
        public string gateway { get; set; }
        public string gatewayname { get; set; }
        public int defaultViewMode { get; set; }
        public string name { get; set; }
        public string special { get; set; }
        public string parentUId { get; set; }
        public List<Viewmodelist> viewmodelist { get; set; }
        public string EVEUIStyle { get; set; }
        /// <summary>
        /// The later view modes are nullable, unlike defaultViewMode, so "not set" stays distinct
        /// from 0.
        /// </summary>
        public int? defaultViewMode2 { get; set; }
        public int? defaultViewMode3 { get; set; }
        public int? defaultViewMode4 { get; set; }
        public int? defaultViewMode5 { get; set; }
        public List<Value> values { get; set; }
        public Ghost ghost { get; set; }


        /// <summary>
        /// Slash-separated keys cannot be C# identifiers, so each one is mapped onto an
        /// underscore-named property by its JsonProperty name.
        /// </summary>
        [JsonProperty("logic/type")]
        public string logic_type { get; set; }

        /// <summary>
        /// Json.NET's default contract skips this property, so any value it holds comes from code
        /// that sets it directly, not from the default key mapping.
        /// </summary>
        [JsonIgnore]
        public TextFormat textFormat { get; set; }

        [JsonProperty("ghost/userdata")]
        public string GhostUserdata { get; set; }

        /// <summary>
        /// Nullable bool keeps an absent or null key (null) apart from an explicit false.
        /// </summary>
        [JsonProperty("ghost/virtual-feedback")]
        public bool? GhostVirtualFeedback { get; set; }

        [JsonProperty("ghost/default")]
        public string GhostDefault { get; set; }

        [JsonProperty("any/executescenario")]
        public string Any_ExecuteScenario { get; set; }

        [JsonProperty("knx/virtual-feedback")]
        public string knx_virtual_feedback { get; set; }
        [JsonProperty("knx/gateway_mode")]
        public string knx_gateway_mode { get; set; }

        [JsonProperty("knx/read-init")]
        public string knx_read_init { get; set; }

        [JsonProperty("knx/write-address")]
        public string knx_write_address { get; set; }

        [JsonProperty("knx/feedback-address")]
        public string knx_feedback_address { get; set; }

        [JsonProperty("satel/items-list")]
        public string satel_items_list { get; set; }
        [JsonProperty("satel/event_text")]
        public string satel_event_text { get; set; }
        [JsonProperty("satel/command-id")]
        public string satel_command_id { get; set; }

        [JsonProperty("gui/checkValue")]
        public string gui_checkValue { get; set; }

        /// <summary>
        /// Plain bool, unlike GhostVirtualFeedback: a missing key reads as false, and a JSON null
        /// fails to bind.
        /// </summary>
        [JsonProperty("gui/componentEnabled")]
        public bool gui_componentEnabled { get; set; }

        [JsonProperty("gui/andComponent")]
        public string gui_andComponent { get; set; }

        [JsonProperty("gui/andComponent_uuid")]
        public string gui_andComponent_uuid { get; set; }

        [JsonProperty("gui/andComponentValue")]
        public string gui_andComponentValue { get; set; }

        [JsonProperty("gui/triggerComponent")]
        public string gui_triggerComponent { get; set; }

        [JsonProperty("gui/checkInterval")]
        public string gui_checkInterval { get; set; }

        [JsonProperty("gui/ifcomponent")]
        public string gui_ifcomponent { get; set; }

        [JsonProperty("gui/condition")]
        public string gui_condition { get; set; }
        [JsonProperty("gui/ignoreStartupValue")]
        public string gui_ignoreStartupValue { get; set; }
        [JsonProperty("gui/compare_as_text")]
        public string gui_compare_as_text { get; set; }
        [JsonProperty("gui/checkComponentValue")]
        public string gui_checkComponentValue { get; set; }
        /// <summary>
        /// The "1" suffixed keys repeat the condition fields above as a second, separate set with
        /// the same string types.
        /// </summary>
        [JsonProperty("gui/ifcomponent1")]
        public string gui_ifcomponent1 { get; set; }
        [JsonProperty("gui/condition1")]
        public string gui_condition1 { get; set; }
        [JsonProperty("gui/ignoreStartupValue1")]
        public string gui_ignoreStartupValue1 { get; set; }
        [JsonProperty("gui/compare_as_text1")]
        public string gui_compare_as_text1 { get; set; }
        [JsonProperty("gui/checkValue1")]
        public string gui_checkValue1 { get; set; }
        [JsonProperty("gui/checkComponentValue1")]
        public string gui_checkComponentValue1 { get; set; }
        /// <summary>
        /// The then and else keys are all strings, including the skip flags and values, so callers
        /// compare and parse them as text.
        /// </summary>
        [JsonProperty("gui/thencomponent")]
        public string gui_thencomponent { get; set; }
        [JsonProperty("gui/setValue")]
        public string gui_setValue { get; set; }
        [JsonProperty("gui/thenvaluecomponent")]
        public string gui_thenvaluecomponent { get; set; }
        [JsonProperty("gui/then_skip_if_equal")]
        public string gui_then_skip_if_equal { get; set; }
        [JsonProperty("gui/elsecomponent")]
        public string gui_elsecomponent { get; set; }
        [JsonProperty("gui/setElseValue")]
        public string gui_setElseValue { get; set; }
        [JsonProperty("gui/else_set_to_previous_value")]
        public string gui_else_set_to_previous_value { get; set; }
        [JsonProperty("gui/elsevaluecomponent")]
        public string gui_elsevaluecomponent { get; set; }
        [JsonProperty("gui/else_skip_if_equal")]
        public string gui_else_skip_if_equal { get; set; }
        [JsonProperty("gui/linkedto")]
        public string gui_linkedto { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET stores whatever JSON is there, a JArray or JObject for
        /// containers or a primitive for scalars, and callers must check the runtime type.
        /// </summary>
        [JsonProperty("gui/linkedComponents")]
        public object gui_linkedComponents { get; set; }

        [JsonProperty("bticino/who")]
        public string bticino_who { get; set; }
        [JsonProperty("bticino/interface")]
        public string bticino_interface { get; set; }
        [JsonProperty("bticino/type")]
        public string bticino_type { get; set; }
        [JsonProperty("bticino/address")]
        public string bticino_address { get; set; }
        [JsonProperty("bticino/function")]
        public string bticino_function { get; set; }
        [JsonProperty("bticino/zone")]
        public string bticino_zone { get; set; }

        /// <summary>
        /// Like the other slash keys, the port is kept as a string and not parsed.
        /// </summary>
        [JsonProperty("bacnet_device/port")]
        public string bacnet_device_port { get; set; }
        [JsonProperty("gui/disable_week")]
        public string gui_disable_week { get; set; }
    }

    /// <summary>
    /// Its status is a non-nullable int, unlike Icon.status, so a null status in the document fails
    /// to bind here.
    /// </summary>
    public class LogoutIcon
    {
        public Position position { get; set; }
        public Color color { get; set; }
        public Size size { get; set; }
        public SetSize setSize { get; set; }
        public int scaleFactor { get; set; }
        public bool enableColors { get; set; }
        public string iconsPanId { get; set; }
        public int status { get; set; }
        public string srcId { get; set; }
    }

    /// <summary>
    /// Canvas stores width before height, the reverse of Size, but the keys bind by name, so the
    /// order does not matter.
    /// </summary>
    public class Canvas
    {
        public int w { get; set; }
        public int h { get; set; }
    }

    /// <summary>
    /// Permission keys use the same underscore-prefixed naming as Descriptions and bind by those
    /// literal names, each to a string.
    /// </summary>
    public class Permissions
    {
        public string _1 { get; set; }
        public string _10 { get; set; }
        public string _11 { get; set; }
        public string _12 { get; set; }
        public string _13 { get; set; }
        public string _21 { get; set; }
        public string _30 { get; set; }
    }

    /// <summary>
    /// One user entry of the project; password is held as a plain string, exactly as read.
    /// </summary>
    public class User
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string password { get; set; }
        public LogoutIcon logoutIcon { get; set; }
        public Canvas canvas { get; set; }
        public int leftBar { get; set; }
        public string flipLeftBar { get; set; }
        public string flipTopBar { get; set; }
        public int topBar { get; set; }
        public string barColor { get; set; }
        public string barAlpha { get; set; }
        public string barBlur { get; set; }
        /// <summary>
        /// A List of object gives Json.NET no element type, so each entry becomes a JToken or a
        /// primitive value.
        /// </summary>
        public List<object> UI { get; set; }
        public string UIxml { get; set; }
        public Permissions permissions { get; set; }
        public string backgroundImage { get; set; }
        public string primaryBarFontsHeight { get; set; }
        public string userInterfaceStyle { get; set; }
        public bool isArabic { get; set; }
        public string locale { get; set; }
        public string backgroundColor { get; set; }
        public bool backgroundLetterBox { get; set; }
        public bool mainmenutextvisible { get; set; }
        public bool submenutextvisible { get; set; }
        public bool barmenutextvisible { get; set; }
        public string userlevel { get; set; }
        public string linkedUserId { get; set; }
        public string satelinfocomponent { get; set; }
        public string satelcommandfeedback { get; set; }
    }

    /// <summary>
    /// Only the format string is bound; any other MQTT export keys in the document are dropped on
    /// deserialization.
    /// </summary>
    public class MQTTExport
    {
        public string format { get; set; }
    }

    /// <summary>
    /// The root object mixes typed and raw sections: Users bind to User objects, while Gateways and
    /// Components stay as JArray tokens.
    /// </summary>
    public class Root
    {
        public Application Application { get; set; }
        /// <summary>
        /// As JArray, gateways and components keep their full JSON; nothing in Root converts the
        /// entries to Project_Component.
        /// </summary>
        public JArray Gateways { get; set; }
        public JArray Components { get; set; }
        public List<User> Users { get; set; }
        /// <summary>
        /// Relations use untyped entries, so each is left as a JToken or a primitive after
        /// deserialization.
        /// </summary>
        public List<object> Relations { get; set; }
        public MQTTExport MQTTExport { get; set; }
    }
}
