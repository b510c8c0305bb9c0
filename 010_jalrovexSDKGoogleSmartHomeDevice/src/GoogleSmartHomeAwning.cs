/*
 * Holds an awning's device data, which is limited to the Modes and OpenClose traits, and renders
 * it as compact JSON. Traits are managed through AddTrait and RemoveTrait, and attribute objects
 * are queued through SetAttribute. ToJSON serializes the public, non-ignored properties, then
 * swaps the attributes entry for one object merged from the queued attributes, where the first
 * value for a key wins. Any attribute that cannot become a JSON object is skipped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device {
    public class GoogleSmartHomeAwning : GoogleSmartHomeDevice {
        

        
          public string ID { get; set; } = "";


          /// <summary>
          /// OtherDeviceIds and the three ignored properties below are excluded from ToJSON by
          /// [JsonIgnore].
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
          /// Read-only and set to AWNING at construction, so a caller cannot change the type this
          /// object reports.
          /// </summary>
          public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.AWNING;


        
          public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();


        
          /// <summary>
          /// Traits can be read by anyone but replaced only inside the assembly. Outside callers
          /// change it through AddTrait and RemoveTrait.
          /// </summary>
          public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();


        
          public bool WillReportState { get; }  = true;


        
          public bool IsOnline { get; } = true;

        

          public List<object> Attributes { get; internal set; } = new List<object>();

          public void AddTrait(GoogleSmartHomeDeviceTraitType traitType) {
              // Only Modes and OpenClose pass this check, and only when they are not already
              // present. Other traits are ignored without an error.
              if (Traits.Contains(traitType) == false && (traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OpenClose)) {
                  Traits.Add(traitType);
              }
          }

          public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType) {
              // Checking Contains first makes removing an absent trait a no-op.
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
              // Each call adds another object, even one equal to an earlier one. ToJSON later
              // decides which key values survive.
              Attributes.Add(attribute);
          }


          public string ToJSON() {
              JObject jResult = JObject.FromObject(this);

              try {
                  // Resetting the key first means that a failure in the merge leaves null here,
                  // rather than the form that serialization produced.
                  jResult["attributes"] = null;

                  JObject augmentedAttributes = new JObject();

                  foreach(object attribute in this.Attributes) {
                      try {
                          // JObject.FromObject throws for values that do not serialize to a JSON
                          // object, such as a number or a list. The catch below then skips that
                          // attribute.
                          JObject attributeAsObject = JObject.FromObject(attribute);
                          foreach(KeyValuePair<string, JToken> keyValue in attributeAsObject) {
                              // Keys already taken, and values flagged by
                              // GoogleSmartHomeUtility.IsNullOrEmpty, are not copied. For example,
                              // {a:1}, {a:2, b:3} gives {a:1, b:3}.
                              if (augmentedAttributes.ContainsKey(keyValue.Key) == false && GoogleSmartHomeUtility.IsNullOrEmpty(keyValue.Value) == false) {
                                  augmentedAttributes.Add(keyValue.Key, keyValue.Value);
                              }
                          }
                      } catch { }
                  }

                  jResult["attributes"] = JObject.FromObject(augmentedAttributes, new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
              } catch { }

              // The result is single-line JSON that includes the merged attributes, if the merge
              // succeeded.
              return JsonConvert.SerializeObject(jResult, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
          }
          
    }
}
