/*
 * Models a mop that accepts the Dock, Locator, Modes, OnOff, RunCycle, StartStop and Toggles
 * traits, plus a list of attribute objects that ToJSON merges into one "attributes" object.
 * AddTrait and RemoveTrait edit Traits, SetAttribute appends to Attributes, and ToJSON serializes
 * the whole device, including the fixed Type, WillReportState and IsOnline values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalrovex.SDK.Google.SmartHome.Device
{
	public class GoogleSmartHomeMop : GoogleSmartHomeDevice
	{
		public string ID { get; set; } = "";
		public List<GoogleSmartHomeLocalDescriptor> OtherDeviceIds { get; set; } = new List<GoogleSmartHomeLocalDescriptor>();
		public string RoomHint { get; set; } = "";
		public string Pin { get; set; } = "";
		public bool ACKNeeded { get; set; } = false;
		public GoogleSmartHomeDeviceType Type { get; } = GoogleSmartHomeDeviceType.MOP;
		public GoogleSmartHomeDeviceName Name { get; set; } = new GoogleSmartHomeDeviceName();
		public List<GoogleSmartHomeDeviceTraitType> Traits { get; internal set; } = new List<GoogleSmartHomeDeviceTraitType>();
		public bool WillReportState { get; } = true;
		public bool IsOnline { get; } = true;
		public List<object> Attributes { get; internal set; } = new List<object>();
		
		public void AddTrait(GoogleSmartHomeDeviceTraitType traitType)
		{
			// A trait that is already listed, or one that is not among the seven accepted here, is
			// silently ignored, so Traits never holds a duplicate.
			if (Traits.Contains(traitType) == false)
			{
				if (traitType == GoogleSmartHomeDeviceTraitType.Dock || traitType == GoogleSmartHomeDeviceTraitType.Locator || traitType == GoogleSmartHomeDeviceTraitType.Modes || traitType == GoogleSmartHomeDeviceTraitType.OnOff || traitType == GoogleSmartHomeDeviceTraitType.RunCycle || traitType == GoogleSmartHomeDeviceTraitType.StartStop || traitType == GoogleSmartHomeDeviceTraitType.Toggles)
				{
					Traits.Add(traitType);
				}
			}
		}
		public void RemoveTrait(GoogleSmartHomeDeviceTraitType traitType)
		{
			// Removing a trait that is absent does nothing.
			if (Traits.Contains(traitType) == true)
			{
				Traits.Remove(traitType);
			}
		}
		public void Execute(GoogleSmartHomeDeviceTraitCommandType commandType, Dictionary<string, object> parameters)
		{
			
		}
		public Dictionary<string, object> Query()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			return data;
		}
		public void SetAttribute(object attribute)
		{
			// Attributes are stored in call order with no de-duplication, and that order decides
			// key precedence in ToJSON.
			Attributes.Add(attribute);
		}
		public string ToJSON()
		{
			JObject data = JObject.FromObject(this);

			try
			{
				// The key is reset first so that if the merge throws, no partial attributes object
				// is left in the output.
				data["attributes"] = null;
				JObject attributes = new JObject();

				foreach (object attribute in Attributes)
				{
					try
					{
						// An attribute that does not serialize to a JSON object, such as a plain
						// string or number, throws here and is skipped as a whole.
						JObject jsonAttribute = JObject.FromObject(attribute);

						foreach (KeyValuePair<string, JToken> jsonAttributeField in jsonAttribute)
						{
							// The first attribute to supply a key wins: {d:1} followed by {d:2,
							// r:3} gives {d:1, r:3}.
							if (attributes.ContainsKey(jsonAttributeField.Key) == false)
							{
								if (GoogleSmartHomeUtility.IsNullOrEmpty(jsonAttributeField.Value) == false)
								{
									attributes.Add(jsonAttributeField.Key, jsonAttributeField.Value);
								}
							}
						}
					}
					catch
					{

					}
				}

				data["attributes"] = JObject.FromObject(attributes, new JsonSerializer()
				{
					NullValueHandling = NullValueHandling.Ignore
				});
			}

			catch
			{

			}

			return JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings()
			{
				NullValueHandling = NullValueHandling.Ignore
			});
		}
	}
}
