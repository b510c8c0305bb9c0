/*
 * Data models for Z-Wave device descriptions and their JSON mapping. ZWaveNode holds raw node
 * bytes (device class bytes, endpoint, command class buffer) next to descriptive product fields
 * bound to JSON names through JsonProperty. ControlledCommandClass and Document are the element
 * types of two of its lists. Zwave.FromJson and the ToJson extension read and write JSON with the
 * same Converter.Settings, so both directions handle dates and metadata alike.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace ZennoRo
{
    /// <summary>
    /// The first six properties have no JsonProperty attribute, so Newtonsoft reads and writes them
    /// under their own property names.
    /// </summary>
    public class ZWaveNode
    {
        public long NodeId { get; set; }
        public byte Basic { get; set; }
        public byte Generic { get; set; }
        public byte Specific { get; set; }
        public byte Endpoint { get; set; }
        /// <summary>
        /// The constructor fills this with a 40-byte buffer. Any other length must be assigned
        /// explicitly.
        /// </summary>
        public Byte[] CommandClasses { get; set; }
        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Brand")]
        public string Brand { get; set; }

        [JsonProperty("Identifier")]
        public string Identifier { get; set; }

        [JsonProperty("CertificationNumber")]
        public string CertificationNumber { get; set; }

        [JsonProperty("OemVersion")]
        public string OemVersion { get; set; }

        [JsonProperty("HardwarePlatform")]
        public string HardwarePlatform { get; set; }

        [JsonProperty("ZWaveVersion")]
        public string ZWaveVersion { get; set; }

        [JsonProperty("LibraryType")]
        public string LibraryType { get; set; }

        [JsonProperty("SpecificDeviceClass")]
        public string SpecificDeviceClass { get; set; }

        [JsonProperty("GenericDeviceClass")]
        public string GenericDeviceClass { get; set; }

        [JsonProperty("DeviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("ManufacturerId")]
        public string ManufacturerId { get; set; }

        [JsonProperty("ProductTypeId")]
        public string ProductTypeId { get; set; }

        [JsonProperty("ProductId")]
        public string ProductId { get; set; }

        /// <summary>
        /// This list and the other list properties are never initialised here. They stay null
        /// unless the JSON supplies them.
        /// </summary>
        [JsonProperty("Frequencies")]
        public List<string> Frequencies { get; set; }

        /// <summary>
        /// Newtonsoft converts the JSON string into a Uri while reading. A string it cannot parse
        /// as a URI makes deserialization fail.
        /// </summary>
        [JsonProperty("ProductUrl")]
        public Uri ProductUrl { get; set; }

        [JsonProperty("SupportUrl")]
        public Uri SupportUrl { get; set; }

        [JsonProperty("Categories")]
        public List<string> Categories { get; set; }

        /// <summary>
        /// Elements typed as object are read as raw JSON tokens (JObject, JArray or JValue), not
        /// typed models.
        /// </summary>
        [JsonProperty("SupportedCommandClasses")]
        public List<object> SupportedCommandClasses { get; set; }

        [JsonProperty("ControlledCommandClasses")]
        public List<ControlledCommandClass> ControlledCommandClasses { get; set; }

        [JsonProperty("S2Classes")]
        public List<object> S2Classes { get; set; }

        [JsonProperty("AssociationGroups")]
        public List<object> AssociationGroups { get; set; }

        [JsonProperty("ConfigurationParameters")]
        public List<object> ConfigurationParameters { get; set; }

        [JsonProperty("Features")]
        public List<object> Features { get; set; }

        [JsonProperty("Documents")]
        public List<Document> Documents { get; set; }

        [JsonProperty("Texts")]
        public List<object> Texts { get; set; }

        [JsonProperty("SupportedMultilevelSensors")]
        public List<object> SupportedMultilevelSensors { get; set; }

        [JsonProperty("ControlledMultilevelSensors")]
        public List<object> ControlledMultilevelSensors { get; set; }

        [JsonProperty("SupportedSwitchMultilevel")]
        public List<object> SupportedSwitchMultilevel { get; set; }

        [JsonProperty("SupportedNotificationTypes")]
        public List<object> SupportedNotificationTypes { get; set; }

        [JsonProperty("ControlledNotificationTypes")]
        public List<object> ControlledNotificationTypes { get; set; }

        [JsonProperty("SupportedControlledMeterTypes")]
        public List<object> SupportedControlledMeterTypes { get; set; }

        /// <summary>
        /// The JSON key Supports_NWI differs from the property name, so this attribute is what
        /// links them. The same holds for the three flags below.
        /// </summary>
        [JsonProperty("Supports_NWI")]
        public bool SupportsNwi { get; set; }

        [JsonProperty("Supports_Explorer")]
        public bool SupportsExplorer { get; set; }

        [JsonProperty("is_FLiRS")]
        public bool IsFLiRs { get; set; }

        [JsonProperty("Supports_SmartStart")]
        public bool SupportsSmartStart { get; set; }

        /// <summary>
        /// Any new node starts at endpoint 0 with a zeroed 40-byte command class buffer.
        /// </summary>
        public ZWaveNode()
        {
            Endpoint = 0;
            this.CommandClasses = new Byte[40];
        }
    }

    public class ControlledCommandClass
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Identifier")]
        public string Identifier { get; set; }
    }

    public class Document
    {
        [JsonProperty("Id")]
        public long Id { get; set; }

        /// <summary>
        /// The Document keys mix casing (Id, product_id, description), so each attribute must match
        /// the incoming key exactly.
        /// </summary>
        [JsonProperty("product_id")]
        public long ProductId { get; set; }

        [JsonProperty("Type")]
        public long Type { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("not_public")]
        public bool NotPublic { get; set; }
    }

    public class Zwave
    {
        /// <summary>
        /// Uses the shared settings, so reading and writing apply the same date and metadata rules.
        /// </summary>
        public static Zwave FromJson(string json) => JsonConvert.DeserializeObject<Zwave>(json, Converter.Settings);
    }

    public static class Serialize
    {
        /// <summary>
        /// An extension method, so callers write zwave.ToJson() as the counterpart of
        /// Zwave.FromJson.
        /// </summary>
        public static string ToJson(this Zwave self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// MetadataPropertyHandling.Ignore reads keys such as $type as ordinary properties.
        /// DateParseHandling.None keeps date-like strings in object-typed values as plain strings.
        /// The IsoDateTimeConverter treats DateTime text without an offset as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
