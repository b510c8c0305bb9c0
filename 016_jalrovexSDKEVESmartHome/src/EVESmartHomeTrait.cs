/*
 * Declares the JSON contract for one trait: its MQTT topic, parameter name and ID, trait type, and
 * an attribute dictionary added to through AddAttribute. Also declares the enum that picks a state
 * layout.
 */
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    public interface EVESmartHomeTrait
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "topic")]
        string Topic { get; set; }

        /// <summary>
        /// ParameterName and TraitType have only getters here, while Topic and ParameterID can be
        /// reassigned.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "parameterName")]
        string ParameterName { get; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "parameterID")]
        string ParameterID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "traitType")]
        EVETraitType TraitType { get; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "attributes")]
        Dictionary<string, object> Attributes { get; }

        void AddAttribute(string name, object value);
    }

    /// <summary>
    /// Chooses the key layout GetStates uses; JALROVEX is the default there.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EVEStateFormatType
    {
        JALROVEX,
        GOOGLE
    }
}
