/*
 * Builds a gateway device and its child devices from a voice-control JSON description, registers
 * them through CloudIoTSDKBase, and publishes messages over a managed MQTTnet client.
 * InitFromVoiceControlJson is the entry point. It parses rooms and devices, turning each device
 * into a typed CloudIoTDevice with traits and attributes through ParseVoiceDeviceJson. It then
 * calls Init on every child before the gateway's own Init, binds each child to the gateway, and
 * starts MQTT only if every step reported success. Devices and Rooms hold the parsed results.
 * SendMessage and StopMQTTConnection share the mqttClient field.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Extensions.ManagedClient;
using MQTTnet.Protocol;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace jalrovex.Cloud.SDK.CloudIoTSDK
{
	public partial class CloudIoTGateway : CloudIoTDevice
	{
		/// <summary>
		/// Managed MQTT client, null until a connection is started and set back to null by
		/// StopMQTTConnection; SendMessage checks it before publishing.
		/// </summary>
		private IManagedMqttClient mqttClient = null;

		#region CloudIoTDevice

		public override string ID { get; set; } = "";
		public override List<CloudIoTDeviceTrait> Traits { get; set; }
		public override List<CloudIoTDeviceAttribute> Attributes { get; set; }
		public override string HardwareVersion { get; set; } = "";
		public override string Manufacturer { get; set; } = "";
		public override string Model { get; set; } = "";
		public override string SoftwareVersion { get; set; } = "";
		public override string RoomName { get; set; } = "";
		public override CloudIoTItemName Name { get; set; } = new CloudIoTItemName();
		/// <summary>
		/// Fixed to Gateway; Init formats it into the device_type metadata value, giving
		/// "devices.types.Gateway".
		/// </summary>
		public override CloudIoTItemType ItemType { get; } = CloudIoTItemType.Gateway;
		public override string RSAPublicKey { get; set; } = "";
		public override string RSAPrivateKey { get; set; } = "";
		public override CloudIoTDeviceMessageEvent OnMessage { get; set; }
		public override List<CloudIoTPluginSupported> PluginsSupported { get; set; } = new List<CloudIoTPluginSupported>();

		#endregion

		#region CloudIoTGateway

		/// <summary>
		/// Flat list of every parsed device, whether it sits inside a room or directly under the
		/// gateway; InitFromVoiceControlJson binds each entry to the gateway.
		/// </summary>
		public List<CloudIoTDevice> Devices { get; private set; } = new List<CloudIoTDevice>();
		/// <summary>
		/// Rooms found in the voice-control JSON, in input order; a room's devices are held as its
		/// children and also appear in Devices.
		/// </summary>
		public List<CloudIoTRoom> Rooms { get; private set; } = new List<CloudIoTRoom>();

		#endregion

		#region Constructor

		/// <summary>
		/// The ID given here is kept only if InitFromVoiceControlJson finds no valid voiceUuid;
		/// otherwise it is replaced by the derived "g_" identifier.
		/// </summary>
		public CloudIoTGateway(string ID)
		{
			this.ID = ID;
		}

		#endregion

		#region CloudIoTDevice

		/// <summary>
		/// Registers this gateway through CloudIoTSDKBase.CreateGateway and returns its result. The
		/// device config is a JSON object with traits, roomHint and attributes, UTF-8 encoded and
		/// then Base64 encoded. The metadata dictionary carries the type, versions, model and name.
		/// The created cloud Device returned through the out parameter is not kept.
		/// </summary>
		public override bool Init()
		{
			// Traits
			string traitsS = string.Empty;
			// Builds a comma-separated list of quoted enum names, e.g. traits OnOff and Brightness
			// give "OnOff","Brightness" after the last comma is cut; a null or empty list leaves
			// an empty array in the config.
			if (this.Traits != null && this.Traits.Count > 0)
			{
				foreach (CloudIoTDeviceTrait t in this.Traits)
				{
					traitsS += string.Format("\"{0}\",", t.TraitType);
				}
				traitsS = traitsS.Substring(0, traitsS.Length - 1);
			}

			// Attributes
			string attributesS = string.Empty;
			if (this.Attributes != null && this.Attributes.Count > 0)
			{
				foreach (CloudIoTDeviceAttribute a in this.Attributes)
				{
					// Example: Name "colorModel" with JsonValue "rgb" (quotes included) appends
					// "colorModel":"rgb", to the object body.
					attributesS += string.Format("\"{0}\":{1},", a.Name, a.JsonValue);
				}
				// Trims the final comma so the pairs form a valid JSON object body. Each JsonValue is
				// inserted raw, not quoted, so string values must already carry their own quotes.
				attributesS = attributesS.Substring(0, attributesS.Length - 1);
			}

			// Placeholders
			this.HardwareVersion = "1.0.0";
			// These assignments run on every Init call and overwrite any version, manufacturer or
			// model the caller set beforehand, so the metadata always carries these fixed values.
			this.Manufacturer = "Jalrovex S.r.l.";
			this.Model = "IoT Smart Device";
			this.SoftwareVersion = "1.0.0";

			// Create
			return CloudIoTSDKBase.CreateGateway(
				this.ID,
				out Google.Apis.CloudIot.v1.Data.Device cloudDevice,
				new Google.Apis.CloudIot.v1.Data.DeviceConfig
				{
					BinaryData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"traits\":[" + traitsS + "],\"roomHint\":\"" + this.RoomName + "\",\"attributes\":{" + attributesS + "}}"))
				},
				new Dictionary<string, string>
				{
					{ "device_type", String.Format("devices.types.{0}", this.ItemType) },
					{ "hw_version", this.HardwareVersion },
					{ "manufacturer", this.Manufacturer },
					{ "model", this.Model },
					{ "name", this.Name.Name },
					{ "sw_version",this.SoftwareVersion }
				},
				this.RSAPublicKey
			);
		}

		#endregion

		#region CloudIoTGateway

		/// <summary>
		/// Returns true only when every child Init, the gateway Init and every binding succeed. A
		/// null or empty string, or JSON that fails to parse, skips child creation, but the gateway
		/// is still initialised with whatever ID it already has. Devices and rooms added before a
		/// parse exception stay in Devices and Rooms. RSAPublicKey should be set before calling,
		/// because each parsed child copies it.
		/// </summary>
		public bool InitFromVoiceControlJson(string jsonData)
		{
			// Combined with &= below, which does not short-circuit, so later Init and BindDevice
			// calls still run after an earlier one has failed.
			bool res = true;

			if (!String.IsNullOrEmpty(jsonData))
			{
				try
				{
					JObject root = JObject.Parse(jsonData);
					if (root != null && root.ContainsKey("voiceUuid") && root.ContainsKey("items"))
					{
						// Example: voiceUuid "1a2b-3c4d" gives ID "g_1a2b3c4d". This prefix is
						// also what ParseVoiceDeviceJson puts in front of each child ID.
						this.ID = "g_" + root["voiceUuid"].ToString().Replace("-", "");
						if (!String.IsNullOrEmpty(this.ID))
						{
							JArray items = root["items"] as JArray;
							// Only entries that have name, nodeType and id are processed; any
							// nodeType other than ROOM or DEVICE is ignored.
							foreach (JObject item in items)
							{
								if (item != null && item.ContainsKey("name") && item.ContainsKey("nodeType") && item.ContainsKey("id"))
								{
									string name = item["name"].ToString();
									string nodeType = item["nodeType"].ToString();
									switch (nodeType)
									{
										// A room is added to Rooms and as a child of the gateway
										// before its devices are parsed. Its devices receive the
										// room name so their config carries it as roomHint.
										case "ROOM":
											{
												// Create and add node
												CloudIoTRoom newRoom = new CloudIoTRoom(item["id"].ToString())
												{
													Name = new CloudIoTItemName
													{
														Name = name
													}
												};
												this.Rooms.Add(newRoom);
												this.AddChild(newRoom);

												// Add childDevices
												if (item.ContainsKey("items"))
												{
													JArray childDevices = item["items"] as JArray;
													// Each child device is wrapped in its own try, so an
													// exception for one device skips only that device
													// and the rest of the room is still parsed.
													foreach (JObject childDevice in childDevices)
													{
														try
														{
															CloudIoTDevice b = this.ParseVoiceDeviceJson(childDevice, this.ID, newRoom.Name.Name);
															if (b != null)
															{
																// The child's Init runs before it is attached to the
																// room or listed in Devices, but it is attached even
																// when Init returns false; only res records the
																// failure.
																res &= b.Init();
																newRoom.AddChild(b);
																this.Devices.Add(b);
															}
														}
														catch (Exception)
														{
														}
													}
												}
											}
											break;

										// A device at the top level is attached directly to the
										// gateway and gets an empty room name.
										case "DEVICE":
											{
												CloudIoTDevice b = this.ParseVoiceDeviceJson(item, this.ID);
												if (b != null)
												{
													res &= b.Init();
													this.AddChild(b);
													this.Devices.Add(b);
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

			// Init
			res &= this.Init();

			// Add devices
			if (this.Devices != null && this.Devices.Count > 0)
			{
				// Binding happens after both the children's Init and the gateway's Init have run,
				// so each call to AddDeviceToGateway refers to IDs that have already been
				// submitted for creation.
				foreach (CloudIoTDevice d in this.Devices)
				{
					res &= this.BindDevice(d.ID);
				}
			}

			// Send actual states
			if (res)
			{
				// The MQTT connection is started only when res is still true after all Init and
				// bind calls.
				this.StartMQTTConnection();
			}

			// Return
			return res;
		}

		/// <summary>
		/// Maps one device JSON object to a typed CloudIoTDevice, or returns null when id or traits
		/// is missing or deviceType matches none of the listed names. Each concrete type starts
		/// with an empty attribute list, which the trait parsing below fills with capability
		/// attributes. Each recognised trait becomes a CloudIoTDeviceTrait whose EveParametersBind
		/// dictionary holds the bind strings taken from the JSON.
		/// </summary>
		private CloudIoTDevice ParseVoiceDeviceJson(JObject device, string gatewayID = "", string roomName = "")
		{
			CloudIoTDevice res = null;

			// Init
			if (device != null && device.ContainsKey("id") && device.ContainsKey("traits"))
			{
				string id = device["id"].ToString();
				if (!String.IsNullOrEmpty(gatewayID))
				{
					// Example: gateway "g_1a2b3c4d" and device id "17" give "g_1a2b3c4d_d_17";
					// with no gateway ID the raw id is used unchanged.
					id = gatewayID + "_d_" + id;
				}

				switch (device["deviceType"].ToString())
				{
					case "BLINDS":
						res = new CloudIoTBlind(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "CURTAIN":
						res = new CloudIoTCurtain(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "GATE":
						res = new CloudIoTGate(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "LOCK":
						res = new CloudIoTLock(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SHUTTER":
						res = new CloudIoTShutter(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SWITCH":
						res = new CloudIoTSwitch(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "WINDOW":
						res = new CloudIoTWindow(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "VALVE":
						res = new CloudIoTValve(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "FAN":
						res = new CloudIoTFan(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "TELEVISION":
						res = new CloudIoTTelevision(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SOUNDBAR":
						res = new CloudIoTSoundBar(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SPRINKLER":
						res = new CloudIoTSprinkler(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "OUTLET":
						res = new CloudIoTOutlet(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "KETTLE":
						res = new CloudIoTKettle(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "GARAGE_DOOR":
						res = new CloudIoTGarageDoor(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "DOOR":
						res = new CloudIoTDoor(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SCENE":
						res = new CloudIoTScene(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "LIGHT":
						res = new CloudIoTLight(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "THERMOSTAT":
						res = new CloudIoTThermostat(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "AC_UNIT":
						res = new CloudIoTAcUnit(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "AIR_FRESHENER":
						res = new CloudIoTAirFreshener(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "AIR_PURIFIER":
						res = new CloudIoTAirPurifier(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "AWNING":
						res = new CloudIoTAwning(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "BOILER":
						res = new CloudIoTBoiler(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "CLOSET":
						res = new CloudIoTCloset(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "DRAWER":
						res = new CloudIoTDrawer(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "HEATER":
						res = new CloudIoTHeater(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "HOOD":
						res = new CloudIoTHood(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "PERGOLA":
						res = new CloudIoTPergola(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "REFRIGERATOR":
						res = new CloudIoTRefrigerator(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SHOWER":
						res = new CloudIoTShower(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "SPEAKER":
						res = new CloudIoTSpeaker(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;

					case "WATER_HEATER":
						res = new CloudIoTWaterHeater(id)
						{
							// NOTE: default values
							Attributes = new List<CloudIoTDeviceAttribute>()
						};
						break;
				}

				// Set
				if (res != null)
				{
					// Both branches set Name from the "name" field; nicknames are appended only
					// when "nicknames" is a JSON array.
					JArray nicknames = device["nicknames"] as JArray;
					if (nicknames != null)
					{
						res.Name = new CloudIoTItemName();
						res.Name.Name = device["name"].ToString();
						foreach (string nickname in nicknames)
						{
							res.Name.Nicknames.Add(nickname);
						}
					}
					else
					{
						res.Name = new CloudIoTItemName();
						res.Name.Name = device["name"].ToString();
					}
					// Fixed metadata, the same values the gateway's own Init assigns to itself.
					res.HardwareVersion = "1.0.0";
					res.Manufacturer = "Jalrovex S.r.l.";
					res.Model = "IoT Smart Device";
					res.SoftwareVersion = "1.0.0";
					// Empty for devices that are not inside a room; the device's Init uses it as
					// roomHint.
					res.RoomName = roomName;
					// Traits
					JArray traits = device["traits"] as JArray;
					List<CloudIoTDeviceTrait> lt = new List<CloudIoTDeviceTrait>();
					if (traits != null)
					{
						// Several traits can add attributes to the same res.Attributes list, so a
						// device with two traits of the same kind can end up with repeated
						// attribute names.
						foreach (JObject trait in traits)
						{
							CloudIoTTraitType type = CloudIoTTraitType.Unknown;
							Dictionary<string, string> gateSettings = new Dictionary<string, string>();
							// A trait is considered only when it has a traitType and a non-empty
							// eveBind; other traits are skipped with no attribute or trait added.
							if (trait.ContainsKey("traitType") && trait.ContainsKey("eveBind") && !String.IsNullOrEmpty(trait["eveBind"].ToString()))
							{
								switch (trait["traitType"].ToString())
								{
									case "ON_OFF":
										type = CloudIoTTraitType.OnOff;
										gateSettings.Add("eveBind", trait["eveBind"].ToString());
										break;

									case "COLOR_SETTINGS":
										type = CloudIoTTraitType.ColorSettings;
										gateSettings.Add("eveBind", trait["eveBind"].ToString());
										if (trait.ContainsKey("colorMode"))
										{
											// Only "hsv" is kept as is; any other colorMode value,
											// and a missing one, gives "rgb".
											string value = (trait["colorMode"].ToString() == "hsv") ? "hsv" : "rgb";
											res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "colorModel", Value = "\"" + value + "\"" });
										}
										else
										{
											res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "colorModel", Value = "\"rgb\"" });
										}
										if (trait.ContainsKey("hasColorTemperature") && trait.ContainsKey("temperatureInfoEveBind"))
										{
											gateSettings.Add("temperatureInfoEveBind", trait["temperatureInfoEveBind"].ToString());
											bool hasColorTemperature;
											int temperatureMin, temperatureMax;
											// The color temperature range is added only when
											// hasColorTemperature parses as true and both limits
											// parse as integers; the bind is stored even when that
											// test fails.
											if (trait.ContainsKey("hasColorTemperature") && bool.TryParse(trait["hasColorTemperature"].ToString(), out hasColorTemperature) && hasColorTemperature &&
												trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && Int32.TryParse(trait["temperatureMin"].ToString(), out temperatureMin) && Int32.TryParse(trait["temperatureMax"].ToString(), out temperatureMax))
											{
												// Limits
												if (temperatureMin < 2000)
													temperatureMin = 2000;
												// Example: min 1500 and max 10000 are clamped to
												// 2000 and 9000, giving
												// {"temperatureMinK":2000,"temperatureMaxK":9000}.
												if (temperatureMax > 9000)
													temperatureMax = 9000;

												// Direct addition
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "colorTemperatureRange", Value = "{\"temperatureMinK\":" + temperatureMin.ToString() + ",\"temperatureMaxK\":" + temperatureMax.ToString() + "}" });
											}
										}
										break;

									case "BRIGHTNESS":
										type = CloudIoTTraitType.Brightness;
										gateSettings.Add("eveBind", trait["eveBind"].ToString());
										break;

									case "OPEN_CLOSE":
										{
											type = CloudIoTTraitType.OpenClose;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											// Attributes
											bool discreteOnlyOpenClose;
											// Each flag is added only when the key exists and
											// parses as a bool; bool.ToString gives "True" or
											// "False", and ToLower turns it into the JSON literal
											// true or false.
											if (trait.ContainsKey("supportOnlyFullOpenClose") && bool.TryParse(trait["supportOnlyFullOpenClose"].ToString(), out discreteOnlyOpenClose))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "discreteOnlyOpenClose", Value = discreteOnlyOpenClose.ToString().ToLower() });
											}
											bool commandOnlyOpenClose;
											if (trait.ContainsKey("commandOnly") && bool.TryParse(trait["commandOnly"].ToString(), out commandOnlyOpenClose))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "commandOnlyOpenClose", Value = commandOnlyOpenClose.ToString().ToLower() });
											}
											bool queryOnlyOpenClose;
											if (trait.ContainsKey("queryOnly") && bool.TryParse(trait["queryOnly"].ToString(), out queryOnlyOpenClose))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "queryOnlyOpenClose", Value = queryOnlyOpenClose.ToString().ToLower() });
											}
											// Directions
											if (trait.ContainsKey("directions"))
											{
												JArray directions = trait["directions"] as JArray;
												if(directions!=null) {
													string directionsS = "[";
													// Matching ignores case and unknown words are
													// dropped. Example: ["Up","in","diagonal"] gives
													// ["UP","IN"].
													foreach (string direction in directions)
													{
														switch (direction.ToLower())
														{
															case "up":
																directionsS += "\"UP\",";
																break;

															case "down":
																directionsS += "\"DOWN\",";
																break;

															case "left":
																directionsS += "\"LEFT\",";
																break;

															case "right":
																directionsS += "\"RIGHT\",";
																break;

															case "in":
																directionsS += "\"IN\",";
																break;

															case "out":
																directionsS += "\"OUT\",";
																break;
														}
													}
													// Trims the trailing comma only when the array had
													// entries.
													if (directions.Count() > 0)
													{
														directionsS = directionsS.Substring(0, directionsS.Length - 1);
													}
													directionsS += "]";
													res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "openDirection", Value = directionsS });
												}
											}
											break;
										}

									case "ROTATION":
										{
											type = CloudIoTTraitType.Rotation;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											int rotationMin;
											int rotationMax;
											// The three rotation attributes are added together
											// only when both limits parse as integers, e.g. 0 and
											// 90 give
											// {"rotationDegreesMin":0,"rotationDegreesMax":90}.
											if (trait.ContainsKey("rotationMin") && trait.ContainsKey("rotationMax") && Int32.TryParse(trait["rotationMin"].ToString(), out rotationMin) && Int32.TryParse(trait["rotationMax"].ToString(), out rotationMax))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "supportsPercent", Value = "true" });
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "supportsDegrees", Value = "true" });
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "rotationDegreesRange", Value = "{\"rotationDegreesMin\":" + rotationMin.ToString() + ",\"rotationDegreesMax\":" + rotationMax.ToString() + "}" });
											}
											bool continuous;
											// The input key is spelled supportContinuosRotation,
											// while the output attribute is
											// supportsContinuousRotation.
											if (trait.ContainsKey("supportContinuosRotation") && bool.TryParse(trait["supportContinuosRotation"].ToString(), out continuous))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "supportsContinuousRotation", Value = continuous.ToString().ToLower() });
											}
										}
										break;

									case "LOCK_UNLOCK":
										type = CloudIoTTraitType.LockUnlock;
										gateSettings.Add("eveBind", trait["eveBind"].ToString());
										break;

									case "FAN_SPEED":
										{
											type = CloudIoTTraitType.FanSpeed;
											// Here the eveBind entry takes the text of the trait's
											// "speeds" field, although the trait must still have a
											// non-empty eveBind to reach this case.
											gateSettings.Add("eveBind", trait["speeds"].ToString());
											// Attributes
											if (trait.ContainsKey("speedsLanguage"))
											{
												JObject availableFanSpeeds = new JObject();
												JArray speeds = new JArray();
												JArray speedsLanguage = trait["speedsLanguage"] as JArray;
												if (speedsLanguage != null)
												{
													int i = 0;
													// Each entry becomes speed_0, speed_1 and so on, by
													// position. Example:
													// [{"value":"low","lang":"it-it"},{"value":"high","lang":"fr"}]
													// gives speed_0 with synonym "low" in "it" and
													// speed_1 with "high" in "en". An entry without
													// value or lang still takes a name and an index,
													// with empty speed_values.
													foreach (JObject speedLanguage in speedsLanguage)
													{
														JObject speed = new JObject();
														JArray speedValues = new JArray();
														speed.Add("speed_name", String.Format("speed_{0}", i));
														if (speedLanguage.ContainsKey("value") && speedLanguage.ContainsKey("lang"))
														{
															JObject speedValue = new JObject();
															JArray speedSynonym = new JArray();
															speedSynonym.Add(speedLanguage["value"].ToString());
															speedValue.Add("speed_synonym", speedSynonym);
															string language = speedLanguage["lang"].ToString();
															// "it" and "it-it" become "it"; every other
															// language, including unknown ones, falls into the
															// default branch and becomes "en".
															switch (language)
															{
																case "it":
																case "it-it":
																	language = "it";
																	break;

																default:
																case "en":
																case "en-en":
																	language = "en";
																	break;
															}
															speedValue.Add("lang", language);
															speedValues.Add(speedValue);
														}
														speed.Add("speed_values", speedValues);
														speeds.Add(speed);
														i++;
													}
													availableFanSpeeds.Add("speeds", speeds);
													availableFanSpeeds.Add("ordered", true);
													res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "availableFanSpeeds", Value = availableFanSpeeds });
												}
											}
										}
										break;

									case "VOLUME":
										{
											type = CloudIoTTraitType.Volume;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											int volumeMin, volumeMax;
											if (trait.ContainsKey("volumeMin") && trait.ContainsKey("volumeMax") && Int32.TryParse(trait["volumeMin"].ToString(), out volumeMin) && Int32.TryParse(trait["volumeMax"].ToString(), out volumeMax))
											{
												// These Values are ints rather than quoted strings,
												// so they go into the config JSON as numbers.
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "volumeMaxLevel", Value = volumeMax });
											}
											int incrementStep;
											if (trait.ContainsKey("incrementStep") && Int32.TryParse(trait["incrementStep"].ToString(), out incrementStep))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "levelStepSize", Value = incrementStep });
											}
											int defaultValue;
											if (trait.ContainsKey("defaultValue") && Int32.TryParse(trait["defaultValue"].ToString(), out defaultValue))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "volumeDefaultPercentage", Value = defaultValue });
											}
											// A mute bind adds both a second bind entry and the
											// mute capability attribute.
											if (trait.ContainsKey("muteSwitchEveBind"))
											{
												gateSettings.Add("muteSwitchEveBind", trait["muteSwitchEveBind"].ToString());
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "volumeCanMuteAndUnmute", Value = "true" });
											}
										}
										break;

									case "SENSOR_STATE":
										type = CloudIoTTraitType.SensorState;
										gateSettings.Add("eveBind", trait["eveBind"].ToString());
										break;

									case "TEMPERATURE_SETTINGS":
										{
											type = CloudIoTTraitType.TemperatureSettings;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											int temperatureMin, temperatureMax, bufferHeatcoolRange;
											// All eight keys must be present and the three
											// integers must parse; otherwise only the eveBind
											// entry is kept and no thermostat attributes are
											// added.
											if (trait.ContainsKey("modes") && trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && trait.ContainsKey("incrementStep") && trait.ContainsKey("unit") && trait.ContainsKey("bufferHeatcoolRange") && trait.ContainsKey("currentTemperatureAmbientEveBind") && trait.ContainsKey("currentActiveModeEveBind") &&
												Int32.TryParse(trait["temperatureMin"].ToString(), out temperatureMin) && Int32.TryParse(trait["temperatureMax"].ToString(), out temperatureMax) && Int32.TryParse(trait["bufferHeatcoolRange"].ToString(), out bufferHeatcoolRange))
											{
												gateSettings.Add("currentTemperatureAmbientEveBind", trait["currentTemperatureAmbientEveBind"].ToString());
												gateSettings.Add("currentActiveModeEveBind", trait["currentActiveModeEveBind"].ToString());
												// Modes
												JArray modes = trait["modes"] as JArray;
												if (modes != null)
												{
													string modesS = "[";
													// Modes are lowercased, and only the ten listed
													// names are kept, in input order. Example:
													// ["HEAT","Cool","turbo"] gives ["heat","cool"].
													foreach (string m in modes)
													{
														switch (m.ToLower())
														{
															case "off":
																modesS += "\"off\",";
																break;

															case "heat":
																modesS += "\"heat\",";
																break;

															case "cool":
																modesS += "\"cool\",";
																break;

															case "on":
																modesS += "\"on\",";
																break;

															case "heatcool":
																modesS += "\"heatcool\",";
																break;

															case "auto":
																modesS += "\"auto\",";
																break;

															case "fan-only":
																modesS += "\"fan-only\",";
																break;

															case "purifier":
																modesS += "\"purifier\",";
																break;

															case "eco":
																modesS += "\"eco\",";
																break;

															case "dry":
																modesS += "\"dry\",";
																break;
														}
													}
													if (modes.Count() > 0)
													{
														modesS = modesS.Substring(0, modesS.Length - 1);
													}
													modesS += "]";
													res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "availableThermostatModes", Value = modesS });
												}
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "thermostatTemperatureRange", Value = "{\"minThresholdCelsius\":" + temperatureMin.ToString() + ",\"maxThresholdCelsius\":" + temperatureMax.ToString() + "}" });
												// Unit
												string thermostatTemperatureUnit = (trait["unit"].ToString() == "F") ? "F" : "C";
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "thermostatTemperatureUnit", Value = "\"" + thermostatTemperatureUnit + "\"" });
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "bufferRangeCelsius", Value = bufferHeatcoolRange });
											}
										}
										break;

									case "TEMPERATURE_CONTROL":
										{
											type = CloudIoTTraitType.TemperatureControl;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											float temperatureMin, temperatureMax;
											// Parsing goes through the token's raw value with the
											// invariant culture, so both a JSON number 18.5 and
											// the string "18.5" parse, while "18,5" fails; a
											// non-value token gives an empty string and fails too.
											if (trait.ContainsKey("temperatureMin") && trait.ContainsKey("temperatureMax") && Single.TryParse(Convert.ToString((trait["temperatureMin"] as JValue)?.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out temperatureMin) && Single.TryParse(Convert.ToString((trait["temperatureMax"] as JValue)?.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out temperatureMax))
											{
												// The floats are formatted with the invariant culture,
												// so the decimal separator is always a dot, as JSON
												// requires.
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "temperatureRange", Value = "{\"minThresholdCelsius\":" + temperatureMin.ToString(CultureInfo.InvariantCulture) + ",\"maxThresholdCelsius\":" + temperatureMax.ToString(CultureInfo.InvariantCulture) + "}" });
											}
											float incrementStep;
											if (trait.ContainsKey("incrementStep") && Single.TryParse(Convert.ToString((trait["incrementStep"] as JValue)?.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out incrementStep))
											{
												// A float Value, so a step such as 0.5 keeps its
												// fractional part.
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "temperatureStepCelsius", Value = incrementStep });
											}
											if (trait.ContainsKey("unit"))
											{
												// Temperature unit
												string temperatureUnit = (trait["unit"].ToString() == "F") ? "F" : "C";
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "temperatureUnitForUX", Value = "\"" + temperatureUnit + "\"" });
											}
										}
										break;

									case "SCENE":
										{
											type = CloudIoTTraitType.Scene;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											bool isReversible;
											// sceneReversible is added only when isReversible
											// parses as a bool.
											if (trait.ContainsKey("isReversible") && bool.TryParse(trait["isReversible"].ToString(), out isReversible))
											{
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "sceneReversible", Value = isReversible.ToString().ToLower() });
											}
											break;
										}

									case "START_STOP":
										{
											type = CloudIoTTraitType.StartStop;
											gateSettings.Add("eveBind", trait["eveBind"].ToString());
											bool isPausable;
											// The pause bind and pausable attribute are added only
											// when isPausable parses and pauseSwitchEveBind
											// exists; isPausable false still adds the attribute as
											// false.
											if (trait.ContainsKey("isPausable") && bool.TryParse(trait["isPausable"].ToString(), out isPausable) && trait.ContainsKey("pauseSwitchEveBind"))
											{
												gateSettings.Add("pauseSwitchEveBind", trait["pauseSwitchEveBind"].ToString());
												res.Attributes.Add(new CloudIoTDeviceAttribute() { Name = "pausable", Value = isPausable.ToString().ToLower() });
											}
											break;
										}

									default:
										type = CloudIoTTraitType.Unknown;
										break;
								}

								// Trait types that fall to the default case are dropped, so they
								// add no trait even though they passed the eveBind check.
								if (type!=CloudIoTTraitType.Unknown)
								{
									lt.Add(new CloudIoTDeviceTrait()
									{
										TraitType = type,
										EveParametersBind = gateSettings
									});
								}
							}
						}
					}
					// A device whose traits all fail the checks still gets an empty trait list and
					// is returned, not null.
					res.Traits = lt;
					// Children reuse the gateway's public key, so it must be assigned before
					// parsing.
					res.RSAPublicKey = this.RSAPublicKey;
				}
			}

			// Return
			return res;
		}

		/// <summary>
		/// Delegates to CloudIoTSDKBase.AddDeviceToGateway with this gateway's current ID, so it
		/// should be called after the ID is final.
		/// </summary>
		public bool BindDevice(string deviceID)
		{
			return CloudIoTSDKBase.AddDeviceToGateway(deviceID, this.ID);
		}
		public bool UnbindDevice(string deviceID)
		{
			return false;
		}

		/// <summary>
		/// Publishes only when the client exists, is started and is connected; otherwise the
		/// message is dropped with no error. It uses QoS AtMostOnce and blocks the caller until the
		/// PublishAsync task completes.
		/// </summary>
		public void SendMessage(string topic, byte[] message)
		{
			// Send
			if (this.mqttClient != null && this.mqttClient.IsStarted && this.mqttClient.IsConnected)
			{
				this.mqttClient.PublishAsync(new ManagedMqttApplicationMessage()
				{
					ApplicationMessage = new MqttApplicationMessage()
					{
						Topic = topic,
						Payload = message,
						QualityOfServiceLevel = MqttQualityOfServiceLevel.AtMostOnce
					}
				}).GetAwaiter().GetResult();
			}
		}

		#endregion
		
		#region MQTT

		/// <summary>
		/// StopAsync runs only while connected, but the client is disposed whenever it exists, so a
		/// client that is started but disconnected is disposed without being stopped.
		/// </summary>
		private void StopMQTTConnection()
		{
			// Clean
			if (this.mqttClient != null)
			{
				if (this.mqttClient.IsConnected)
					this.mqttClient.StopAsync().GetAwaiter().GetResult();
				this.mqttClient.Dispose();
			}
			// Resetting to null makes SendMessage skip publishing until a new client is assigned.
			this.mqttClient = null;
		}

		#endregion
	}
}
