using jalrovex.SDK.EVE.MQTT;
using System.Collections.Generic;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Componente di tipo sconosciuto: conserva nome, figli e dati comuni, ma non ha trait né valori.
    /// </summary>
    public class EVEComponentUnknown : EVEComponentBase
    {
        public override string UUID { get; set; } = "";
        public override EVEComponentType ComponentType { get; set; } = EVEComponentType.UNKNOWN;
        public override string ParameterID { get; set; } = "";
        public override List<EVESmartHomePluginType> SmartHomePlugins { get; set; } = new List<EVESmartHomePluginType>();
        public override EVEComponentName Name { get; set; } = new EVEComponentName();
        public override List<EVEComponent> Children { get; set; } = new List<EVEComponent>();
        public override List<EVESmartHomeTrait> Traits { get; } = new List<EVESmartHomeTrait>();

        public override bool UpdateValue(string parameterID, object data) => false;
        public override bool UpdateValue(EVETraitType traitType, object data) => false;
        public override MqttMessage UpdateMqtt(string parameterID, object data) => null;
        public override MqttMessage UpdateMqtt(EVETraitType traitType, object data) => null;
        public override UpdateTraitInfo UpdateTraitByTopic(string topic, object data) => null;
        public override void AddTrait(EVETraitType traitType) { }
        public override void AddTrait(EVETraitType traitType, string ID) { }
        public override void AddTrait(EVETraitType traitType, string ID, string topic) { }
        public override Dictionary<string, object> GetStates(EVEStateFormatType formatType = EVEStateFormatType.JALROVEX) => new Dictionary<string, object>();
        public override void SetStates(Dictionary<string, object> states) { }
    }
}
