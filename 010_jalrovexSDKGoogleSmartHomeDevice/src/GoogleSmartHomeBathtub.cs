/*
 * Models a bathtub device that accepts only the Fill and OnOff traits, and produces its JSON
 * description. Attribute objects added through SetAttribute are combined by ToJSON into a single
 * "attributes" object: duplicate keys keep their first value, and empty values are dropped.
 * Properties marked [JsonIgnore] stay off the wire, while Type, WillReportState and IsOnline are
 * fixed values that are always written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeBathtub : GoogleSmartHomeDevice {


        

          public string ID { get; set; } = "";


          /// <summary>
          /// This and the next three [JsonIgnore] properties are carried on the object but are
          /// omitted from the serialized JSON.
          /// </summary>
          [JsonIgnore]
          public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();


        
          [JsonIgnore]
          public string RoomHint { get; set; } = "";


        
          [JsonIgnore]
          public string Pin { get; set; } = "";


        
          [JsonIgnore]
          public bool ACKNeeded { get; set; } = false;


        
          /// <summary>
          /// Get-only with a fixed value, so every bathtub instance reports BATHTUB in its JSON.
          /// </summary>
          public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.BATHTUB;


        
          public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();


        
          public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();


        
          public bool WillReportState { get; }  = true;


        
          public bool IsOnline { get; } = true;

        

          public List<object> Attributes { get; internal set; } = new List<object>();

          public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
              // Fill and OnOff are the only traits this device takes. Repeats and other traits are
              // ignored without an error.
              if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.Fill || traitType == GoogleSmartHomeDeviceTraitType.OnOff)) {
                  Traits.Add(traitType);
              }
          }

        
          public void Execute (GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters) {
  
          }

          public Dictionary<string, object> Query () {

              return null;
          }

          public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType) {
              // Removes the first matching entry. AddTrait keeps traits unique, so a single call
              // is enough for lists that were built only through AddTrait.
              if (Traits.Contains(traitType)) {
                  Traits.Remove(traitType);
              }
          }

          public void SetAttribute (object attribute) {
              // Attributes accumulate in order, and an earlier attribute wins any key clash in
              // ToJSON.
              Attributes.Add(attribute);
          }


          public string ToJSON() {
              JObject jResult = JObject.FromObject(this);

              try {
                  // Nulling the key first means that a merge failure leaves null here instead of
                  // the raw serialized attribute list.
                  jResult["attributes"] = null;

                  JObject augmentedAttributes = new JObject();

                  foreach(object attribute in this.Attributes) {
                      try {
                          // Non-object attributes throw here and are skipped by the inner catch,
                          // so one bad attribute does not stop the rest.
                          JObject attributeAsObject = JObject.FromObject(attribute);
                          foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                              // With {fill:"half"} followed by {fill:"full", level:2}, the merged
                              // object is {fill:"half", level:2}. Values that
                              // GoogleSmartHomeUtility.IsNullOrEmpty flags are skipped.
                              if (augmentedAttributes.ContainsKey(keyValue.Key) == false && GoogleSmartHomeUtility.IsNullOrEmpty(keyValue.Value) == false) {
                                  augmentedAttributes.Add(keyValue.Key, keyValue.Value);
                              }
                          }
                      } catch { }
                  }

                  jResult["attributes"] = JObject.FromObject(augmentedAttributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
              } catch { }

              // Produces compact, single-line JSON.
              return JsonConvert.SerializeObject(jResult, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
          }
    }
}
