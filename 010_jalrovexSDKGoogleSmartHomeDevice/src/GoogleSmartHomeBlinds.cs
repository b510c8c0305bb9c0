/*
 * Models window blinds as a device limited to the Modes, OpenClose and Rotation traits, and builds
 * its JSON description. Callers shape the device with AddTrait, RemoveTrait and SetAttribute, then
 * call ToJSON. ToJSON serializes the object, clears its attributes entry, and fills it with one
 * object merged from the stored attributes, where the first value for a key is kept and empty
 * values are skipped. An attribute that fails to convert is dropped without affecting the others.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeBlinds : GoogleSmartHomeDevice {
        
        
          public string ID { get; set; } = "";


          /// <summary>
          /// This and the other [JsonIgnore] properties below are left out when ToJSON serializes
          /// the object.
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
          /// Get-only and initialized to BLINDS, so every instance reports this type.
          /// </summary>
          public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.BLINDS;


        
          public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();


        
          /// <summary>
          /// Public code reads Traits but changes it only through AddTrait and RemoveTrait. Only
          /// the assembly can replace the list.
          /// </summary>
          public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();


        
          public bool WillReportState { get; }  = true;


        
          public bool IsOnline { get; } = true;


        
        

          public List<object> Attributes { get; internal set; } = new List<object>();

          public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
              // Modes, OpenClose and Rotation are the only traits accepted, and each is added at
              // most once. Other traits are ignored without an error.
              if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OpenClose || traitType == GoogleSmartHomeDeviceTraitType.Rotation)) {
                  Traits.Add(traitType);
              }
          }

          public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType) {
              // Removing a trait that is not present does nothing, because of the Contains check.
              if (Traits.Contains(traitType)) {
                  Traits.Remove(traitType);
              }
          }
        
          public void Execute (GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters) {

          }

          public Dictionary<string, object> Query () {
              Dictionary<string, object> result = new Dictionary<string, object>();

              return result;
          }


          public void SetAttribute (object attribute) {
              // Attributes are appended unchecked. The first attribute to define a key decides its
              // value in ToJSON.
              Attributes.Add(attribute);
          }


          public string ToJSON() {
              JObject jResult = JObject.FromObject(this);

              try {
                  // Nulling the key first means a failure in the merge leaves null here instead of
                  // the serialized list.
                  jResult["attributes"] = null;

                  JObject augmentedAttributes = new JObject();

                  foreach(object attribute in this.Attributes) {
                      try {
                          // Values such as strings or arrays do not serialize to a JSON object and
                          // throw here. The inner catch skips them.
                          JObject attributeAsObject = JObject.FromObject(attribute);
                          foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                              // For example, {angle:0} followed by {angle:90, open:true} merges to
                              // {angle:0, open:true}. Values flagged by
                              // GoogleSmartHomeUtility.IsNullOrEmpty are not copied.
                              if (augmentedAttributes.ContainsKey(keyValue.Key) == false && GoogleSmartHomeUtility.IsNullOrEmpty(keyValue.Value) == false) {
                                  augmentedAttributes.Add(keyValue.Key, keyValue.Value);
                              }
                          }
                      } catch { }
                  }

                  jResult["attributes"] = JObject.FromObject(augmentedAttributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
              } catch { }

              // Produces compact JSON with merged attributes, or with null attributes if the merge
              // failed.
              return JsonConvert.SerializeObject(jResult, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
          }

    }
}
