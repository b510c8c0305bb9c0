/*
 * Loads the plugin's JSON settings from plugins/Bot/config under the executable folder and opens a
 * SQLite connection there. Once components are ready, it scans every "botroom" component once,
 * builds a map from "placement|idbot" keys to lists of msBotDevice, and subscribes to changes of
 * the EVEInfo999998 component. Each request written to that component by the cloud sender carries
 * a "bot" JSON. Its actions pick devices by room or by token and write new values to their target
 * components according to each component's type. An acknowledgement Response is then written back
 * onto the same component. The BotOnOff component and updateInfo keep pluginStatus and that switch
 * in step and save the configuration.
 */
using System;
using System.Threading;
using Logic.Components.EVE;
using Newtonsoft.Json;
using GarvoTix;
using System.Collections.Generic;
using fastJSON;
using System.Linq;
using ms.Bot;
using SQLite;
using IO = System.IO;

namespace Bot_Plugin
{
	public class Bot_Base : EVESuperBase
	{
		public int parameterID = -1;

		/// <summary>
		/// Passed as the second argument to PlugIn.loadPluginConfig in both start and getInfo; it
		/// sets pluginStatus to "disabled".
		/// </summary>
		private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Bot_Plugin\",\"pluginStatus\":\"disabled\"}";
		public bool firstRequest = true;
 
		/// <summary>
		/// Opened in start; it stays null if the SQLiteAsyncConnection constructor throws, because
		/// the exception is only printed.
		/// </summary>
		public SQLiteAsyncConnection db;
		private String sqliteDbFile;

		/// <summary>
		/// Keys are built as placement_it (spaces removed, lowercased) + "|" + idbot (spaces
		/// removed, case kept), for example "livingroom|Bot1". The map is filled once in
		/// startAfterComponentsReady and only read afterwards, by splitting the key on '|' and
		/// matching either part against a room or a token.
		/// </summary>
		private Dictionary<string, List<msBotDevice>> _botCmps = new Dictionary<string, List<msBotDevice>>();

		/// <summary>
		/// Set in start and replaced on every updateInfo call; updateComponentFromLogic serializes
		/// it without a null check.
		/// </summary>
		private PluginConfig pluginConfig;
		static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };

		/// <summary>
		/// Guards startAfterComponentsReady so that repeated ready events neither rebuild _botCmps
		/// nor attach the Change handler a second time.
		/// </summary>
		private bool alreadyStarted = false;

		public override void setComponentInitVar() 
		{
			base.setComponentInitVar();
			this.name = "Bot_Base";
			this.company = "JALROVEX";
			this.originalUID = "Bot_Base";
		}

		/// <summary>
		/// Returns 0 even when the database could not be opened, so callers cannot tell a failed
		/// connection from a good one.
		/// </summary>
		public override int start()
		{
			this.basePath = PlugIn.exeFolder();
			configFileFolder = IO.Path.Combine(basePath, "plugins", "Bot", "config");
			// The configuration is read before the folder is ensured below, so the folder creation
			// only matters for the database file.
			pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));

			if (!IO.Directory.Exists(configFileFolder))
				IO.Directory.CreateDirectory(configFileFolder);

			// The database file sits beside the plugin configuration in the folder created just
			// above.
			sqliteDbFile = IO.Path.Combine(configFileFolder, "plugindb.sqlite");

			try
			{
				db = new SQLiteAsyncConnection(sqliteDbFile);
			}
			catch (System.Exception ex)
			{
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
			return 0;
		}

		/// <summary>
		/// Logs, runs the one-time device scan, then only reports whether a configuration object
		/// was loaded; any exception is printed to the console and not rethrown.
		/// </summary>
		public override void EVEcomponentsReady(object s = null, EventArgs e = null)
		{
			try
			{
				EVEdebug("Bot plugin Started", this);
				this.startAfterComponentsReady();
				if (this.pluginConfig != null)
					EVEdebug("Configuration loaded", this);
				else
					EVEdebug("Configuration not found", this);
			}
			catch (System.Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Only the BotOnOff component is handled. A value of "true" or "false" (any case) sets the
		/// status; any other value leaves it as it is but still re-saves the configuration.
		/// </summary>
		public override void updateComponentFromLogic(Component c)
		{
			if (c.uid == "BotOnOff")
			{
				if (c.value.ToString().ToLower() == "true")
				{
					pluginConfig.pluginStatus = "enabled";
				}
				if (c.value.ToString().ToLower() == "false")
				{
					pluginConfig.pluginStatus = "disabled";
				}
				// Going through updateInfo keeps saving and switch syncing on one path. Because
				// the switch already holds the matching value, updateInfo does not write it again,
				// so no second update comes back here.
				this.updateInfo(JsonConvert.SerializeObject(pluginConfig));
			}
		}

		/// <summary>
		/// Any pluginStatus other than exactly "disabled" is treated as enabled and drives BotOnOff
		/// to "true". The text saved is the incoming json after unescaping, not a re-serialization
		/// of pluginConfig, so fields not in PluginConfig are kept on disk. The method always
		/// returns an empty string.
		/// </summary>
		public override string updateInfo(string json)
		{
			// Unescapes embedded quotes so escaped JSON parses: {\"pluginStatus\":\"enabled\"}
			// becomes {"pluginStatus":"enabled"}.
			json = json.Replace("\\\"", "\"");
			this.pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(json);
			if (this.pluginConfig.pluginStatus == "disabled")
			{
				var enableDisablePlugin = PlugIn.globalComponentList.searchUID("BotOnOff");
				// The switch is written only when it disagrees with the status; this is what stops
				// updateComponentFromLogic and updateInfo from calling each other repeatedly.
				if (enableDisablePlugin.value.ToString().ToLower() == "true")
				{
					enableDisablePlugin.updateValue("false");
				}
			}
			else
			{
				var enableDisablePlugin = PlugIn.globalComponentList.searchUID("BotOnOff");
				if (enableDisablePlugin.value.ToString().ToLower() == "false")
				{
					enableDisablePlugin.updateValue("true");
				}
			}
			// Saved after the switch sync, so getInfo afterwards returns exactly this text.
			PlugIn.savePluginConfig(this.configFileFolder, json);
			EVEdebug("New configuration saved", this);
			return "";
		}

		/// <summary>
		/// Reads the file on every call rather than serializing pluginConfig, so it reflects the
		/// last saved json.
		/// </summary>
		public override string getInfo()
		{
			return PlugIn.loadPluginConfig(this.configFileFolder, this.defaultConfig);
		}

		public override void addedComponentFromLogic(Component c)
		{
		}

		public override void startAfterComponentsReady()
		{
			if (this.alreadyStarted)
			{
				return;
			}
			this.alreadyStarted = true;

			// An exception anywhere in this block, such as a botroom missing placement_it or
			// idbot, ends the scan of the remaining rooms and skips the Change subscription below;
			// OnInitComplete still runs.
			try
			{
				// The list is reversed before the loop. Since the first entry for a key is kept,
				// the botroom that comes last in the original order wins when two rooms share the
				// same key.
				List<Component> botRooms = PlugIn.globalComponentList.findComponentsForSpecificPlugin("botroom");
				//Componenti EVE
				botRooms.Reverse();

				foreach (var botRoom in botRooms)
				{
					string powerCompsString = botRoom.customData;
					// The room's customData is expected to hold placement_it, idbot and a
					// botdevices array; if it deserializes to null, the room is skipped.
					dynamic powerCompsJson = JsonConvert.DeserializeObject<dynamic>(powerCompsString);

					if (powerCompsJson != null)
					{
						// Normalized the same way as incoming room names: "Living Room" becomes
						// "livingroom". idbot only loses spaces, so "Bot 1" becomes "Bot1".
						string placementIt = ((string)powerCompsJson.placement_it).Replace(" ", "").ToLower();
						string idPlugin = ((string)powerCompsJson.idbot).Replace(" ", "");

						if (!string.IsNullOrEmpty(placementIt) && !string.IsNullOrEmpty(idPlugin))
						{
							List<msBotDevice> botDevices = new List<msBotDevice>();

							// The botdevices token is turned back into text and reparsed with
							// fastJSON to get a List<object> whose elements are cast to
							// dictionaries in the loop below.
							var botDevicesJson = fastJSON.JSON.Parse(powerCompsJson["botdevices"].ToString()) as List<object>;
							foreach (Dictionary<string, object> botDeviceKV in botDevicesJson)
							{
								if (botDeviceKV != null)
								{
									if (botDeviceKV.ContainsKey("UId"))
									{
										// UId is a parameter id. That parameter's customData
										// describes the device, and the device is bound to a
										// different component named inside that customData.
										EVEParameter param = this.searchByParameterId(Convert.ToInt32(botDeviceKV["UId"].ToString()));

										if (param != null)
										{
											EVEParameter comp = null;
											string nameDevice = "";
											string offset = "";

											// The parameter's customData supplies device_it (the
											// spoken name), offset (the step size) and component
											// (the id of the parameter actually written).
											string customData = ((Component)param).customData;
											dynamic customDataJson = JsonConvert.DeserializeObject<dynamic>(customData);

											if (customDataJson != null)
											{

												// A missing device_it or offset field makes Replace
												// throw on null, and the empty catch drops just this
												// device. An offset field must exist, but it may be
												// an empty string.
												try
												{
													nameDevice = ((string)customDataJson.device_it).Replace(" ", "").ToLower();

													offset = ((string)customDataJson.offset).Replace(" ", "").ToLower();

													comp = this.searchByParameterId(Convert.ToInt32(customDataJson.component.ToString()));

													// A device needs a non-empty name and a resolvable
													// target component; an empty offset is allowed and
													// later falls back to customData.step.
													if (!string.IsNullOrEmpty(nameDevice) && comp != null)
													{
														msBotDevice device = new msBotDevice();
														device.name = nameDevice;
														device.offset = offset;
														device.component = comp;

														botDevices.Add(device);
													}
												}
												catch (Exception)
												{
												}
											}

										}
									}
								}
							}

							// Duplicate keys keep the first list seen, which, because of the
							// reversal above, is the last botroom in the original order.
							if (!_botCmps.ContainsKey(placementIt + "|" + idPlugin))
							{
								_botCmps.Add(placementIt + "|" + idPlugin, botDevices);
							}
						}
					}
				}

				//Componenti inputs di Logic con cui parla EVE
				var cmp = PlugIn.globalComponentList.searchUID("EVEInfo999998") as EVEInfo;
				// The as cast yields null if the component is missing or is not an EVEInfo; in
				// that case no requests are ever handled.
				if (cmp != null)
				{
					cmp.Change += LogicDataTunnel_Change;
				}
			}
			catch (Exception)
			{
				this.EVEdebug("Error checking input parameters", null);
			}

			// Called whether or not the scan above succeeded.
			this.OnInitComplete();
		}

		private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
		{
			// Only values written to the tunnel carry messages. If writing the acknowledgement
			// back to this component raises the event again, the message is a Response and is
			// ignored at the Request check.
			if (ca._msg.changeType != Component.eChangeType.write) return;

			// The whole message travels as the component's string value.
			string v = ((EVEInfo)sender).getValueAsString();

			if (!string.IsNullOrEmpty(v) && !string.IsNullOrWhiteSpace(v))
			{
				try
				{
					LogicDataTunnelProtocol request = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(v, LogicDataTunnelProtocol.EVELogicID);
					LogicDataTunnelProtocol response = null;

					// Only Request messages are handled, which is why the Response written back
					// below does not loop.
					if (request != null && request.command == ELogicDataTunnelCommandType.Request)
					{
						var parameters = msUPnPMessage.DecodeMessageParameters(request.parameters);
						// Messages without a "bot" parameter, or from any sender other than
						// EVECloudID, get no reply at all.
						if (parameters.ContainsKey("bot") && request.senderID == LogicDataTunnelProtocol.EVECloudID)
						{                            
							try
							{
								// The expected shape is {"token": ..., "actions": [ {...}, ... ]};
								// if either key is missing, nothing runs and no acknowledgement is
								// sent.
								var botJson = fastJSON.JSON.Parse(parameters["bot"]) as Dictionary<string, object>;

								if (botJson != null && botJson.ContainsKey("actions") && botJson.ContainsKey("token"))
								{
									var op = "";
									// When an action has no room, the token is compared with both
									// parts of each _botCmps key. It is not lowercased or
									// stripped, so token "Bot1" matches key "kitchen|Bot1" but
									// "bot 1" does not.
									op = botJson["token"].ToString();

									var actionsJson = botJson["actions"] as List<object>;

									bool changed = false;

									if (botJson != null)
									{
										// Each action is handled by the first kind it matches: one
										// with both "action" and "device" keys, else one with
										// "statement", else one with "joke".
										foreach (Dictionary<string, object> actionJson in actionsJson)
										{
											if (actionJson.ContainsKey("action") &&
												actionJson.ContainsKey("device"))
											{
												string myAction = actionJson["action"].ToString();
												// Normalized exactly like device_it at scan time so
												// the names compare equal: "Main Light" becomes
												// "mainlight".
												string device = actionJson["device"].ToString().Replace(" ", "").ToLower();
												string room = "";
												string offset = "";

												// The optional "value" becomes offset, read later as
												// a step size, an absolute level, a brightness
												// percentage or a color name, depending on component
												// type and action code.
												if(actionJson.ContainsKey("value"))
												{
													offset = actionJson["value"].ToString();
												}

												if (actionJson.ContainsKey("room"))
												{
													room = actionJson["room"].ToString().Replace(" ", "").ToLower();
												}

												if (!string.IsNullOrEmpty(myAction) && !string.IsNullOrEmpty(device))
												{
													List<msBotDevice> botDevices = new List<msBotDevice>();
													List<msBotDevice> devices = new List<msBotDevice>();
													List<Component> _cmps = new List<Component>();
                                                    
													// With a room, every key whose placement or idbot
													// part equals the room is searched; without one,
													// keys are matched on the token. A device listed
													// under several matching keys is collected once per
													// key, so its component is updated that many times.
													foreach (string k in _botCmps.Keys)
													{
														string[] locations = k.Split('|');

														if (!string.IsNullOrEmpty(room))
														{
															if (locations.Contains(room))
															{
																if (_botCmps.TryGetValue(k, out botDevices))
																{
																	foreach (var dev in botDevices)
																	{
																		if (dev.name == device)
																		{
																			devices.Add(dev);
																		}
																	}
																}
															}
														}
														else if (locations.Contains(op))
														{
															if (_botCmps.TryGetValue(k, out botDevices))
															{
																foreach (var dev in botDevices)
																{
																	if (dev.name == device)
																	{
																		devices.Add(dev);
																	}
																}
															}
														}
													}

													foreach (var dev in devices)
													{
														if (dev != null && dev.component != null)
														{
															_cmps.Add(dev.component);
														}
													}

													foreach (EVEParameter cmp in _cmps)
													{
														if (cmp != null)
														{
															// The returned codes drive the switch below: for
															// numeric types "-1", "0" and "1" mean decrease, set
															// and increase; for colors "1" to "4" mean color by
															// name or brightness, brightness, on and off.
															List<string> vals = ms.Bot.msUtility.ActionToValue(myAction, cmp.EVEComponentType);

															if (vals != null && vals.Count > 0)
															{
																switch (cmp.EVEComponentType)
																{
																	// Each returned value is written in turn, so the
																	// last one remains.
																	case EVEComponentTypes.TYPE_FLOAT:
																		foreach (var v1 in vals)
																		{
																			cmp.updateValue(v1);
																			changed = true;
																		}
																		break;
																	// Integer components hold a 0 to 1000 scale of
																	// customData.max. Each of the "-1", "0" and "1"
																	// blocks runs if its code is present, in that order.
																	case EVEComponentTypes.TYPE_INT:
																		if(vals.Contains("-1"))
																		{
																			dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																			try
																			{
																				// Step source: the request value if given;
																				// otherwise, for each device entry bound to this
																				// component, its own offset, or customData.step when
																				// that offset is empty. Several entries bound to one
																				// component each apply their step.
																				if(!string.IsNullOrEmpty(offset))
																				{
																					if (customData != null && customData.max != null)
																					{
																						float max = float.MinValue;
																						float paramOffset = float.MinValue;
																						if (float.TryParse((string)customData.max, out max) && float.TryParse(offset, out paramOffset))
																						{
																							// Converts to units, subtracts and converts back.
																							// With max 100, current 500 and value "10":
																							// ((500/1000*100 - 10)/100)*1000 = 400.
																							cmp.updateValue(((cmp.getValueAsFloat() / 1000.0f * max - paramOffset) / max) * 1000.0f);
																							changed = true;
																						}
																					}
																				}
																				else
																				{
																					var cols = devices.Where(x => x.component == cmp).ToList();

																					foreach (var col in cols)
																					{
																						if (string.IsNullOrEmpty(col.offset))
																						{
																							if (customData != null && customData.max != null)
																							{
																								float max = float.MinValue;
																								float paramOffset = float.MinValue;
																								if (float.TryParse((string)customData.max, out max) && float.TryParse((string)customData.step, out paramOffset))
																								{
																									cmp.updateValue(((cmp.getValueAsFloat() / 1000.0f * max - paramOffset) / max) * 1000.0f);
																									changed = true;
																								}
																							}
																						}
																						else
																						{
																							float max = float.MinValue;
																							float paramOffset = float.MinValue;
																							if (float.TryParse((string)customData.max, out max) && float.TryParse(col.offset, out paramOffset))
																							{
																								cmp.updateValue(((cmp.getValueAsFloat() / 1000.0f * max - paramOffset) / max) * 1000.0f);
																								changed = true;
																							}
																						}
																					}
																				}																				
																			}
																			catch (Exception)
																			{
																			}
																		}
																		// Sets an absolute percentage:
																		// offset/100*max/max*1000 reduces to offset*10, so
																		// value "30" writes 300. There is no fallback step
																		// here, so without a request value nothing is
																		// written.
																		if (vals.Contains("0"))
																		{
																			dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																			try
																			{
																				if (customData != null && customData.max != null)
																				{
																					float max = float.MinValue;
																					float paramOffset = float.MinValue;
																					if (float.TryParse((string)customData.max, out max) && float.TryParse(offset, out paramOffset))
																					{
																						cmp.updateValue(paramOffset / 100.0f * max / max * 1000.0f);
																						changed = true;
																					}
																				}
																			}
																			catch (Exception)
																			{
																			}
																		}
																		// The same step selection as the decrease block
																		// above, but adding: max 100, current 500 and value
																		// "10" give 600.
																		if (vals.Contains("1"))
																		{
																			dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																			try
																			{
																				if (!string.IsNullOrEmpty(offset))
																				{
																					if (customData != null && customData.max != null)
																					{
																						float max = float.MinValue;
																						float paramOffset = float.MinValue;
																						if (float.TryParse((string)customData.max, out max) && float.TryParse(offset, out paramOffset))
																						{
																							cmp.updateValue(((cmp.getValueAsFloat() / 1000.0f * max + paramOffset) / max) * 1000.0f);
																							changed = true;
																						}
																					}
																				}
																				else
																				{
																					var cols = devices.Where(x => x.component == cmp).ToList();

																					foreach (var col in cols)
																					{
																						if (string.IsNullOrEmpty(col.offset))
																						{
																							if (customData != null && customData.max != null)
																							{
																								float max = float.MinValue;
																								float paramOffset = float.MinValue;
																								if (float.TryParse((string)customData.max, out max) && float.TryParse((string)customData.step, out paramOffset))
																								{
																									cmp.updateValue(((cmp.getValueAsFloat() / 1000.0f * max + paramOffset) / max) * 1000.0f);
																									changed = true;
																								}
																							}
																						}
																						else
																						{
																							float max = float.MinValue;
																							float paramOffset = float.MinValue;
																							if (float.TryParse((string)customData.max, out max) && float.TryParse(col.offset, out paramOffset))
																							{
																								cmp.updateValue(((cmp.getValueAsFloat() / 1000.0f * max + paramOffset) / max) * 1000.0f);
																								changed = true;
																							}
																						}
																					}
																				}
																			}
																			catch (Exception)
																			{
																			}
																		}
																		break;
																	// Boolean and setpoint values are changed in raw
																	// units without the 0 to 1000 scaling. max still has
																	// to parse, even though it is not used in the
																	// arithmetic.
																	case EVEComponentTypes.TYPE_BOOLEAN:
																	case EVEComponentTypes.TYPE_SETPOINT:
																		if (vals.Contains("-1"))
																		{
																			dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																			try
																			{
																				if (!string.IsNullOrEmpty(offset))
																				{
																					if (customData != null && customData.max != null)
																					{
																						float max = float.MinValue;
																						float paramOffset = float.MinValue;
																						if (float.TryParse((string)customData.max, out max) && float.TryParse(offset, out paramOffset))
																						{
																							// For example, current 21 with value "0.5" becomes
																							// 20.5.
																							cmp.updateValue((cmp.getValueAsFloat() - paramOffset));
																							changed = true;
																						}
																					}
																				}
																				else
																				{
																					var cols = devices.Where(x => x.component == cmp).ToList();                                                                                    

																					foreach (var col in cols)
																					{
																						if (string.IsNullOrEmpty(col.offset))
																						{                                                                                            
																							if (customData != null && customData.max != null)
																							{
																								float max = float.MinValue;
																								float paramOffset = float.MinValue;
																								if (float.TryParse((string)customData.max, out max) && float.TryParse((string)customData.step, out paramOffset))
																								{
																									cmp.updateValue((cmp.getValueAsFloat() - paramOffset));
																									changed = true;
																								}
																							}
																						}
																						else
																						{
																							float max = float.MinValue;
																							float paramOffset = float.MinValue;
																							if (float.TryParse((string)customData.max, out max) && float.TryParse(col.offset, out paramOffset))
																							{
																								cmp.updateValue((cmp.getValueAsFloat() - paramOffset));
																								changed = true;
																							}
																						}
																					}
																				}
																			}
																			catch (Exception)
																			{
																			}
																		}
																		if (vals.Contains("0"))
																		{
																			dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																			try
																			{
																				if (customData != null && customData.max != null)
																				{
																					float max = float.MinValue;
																					float paramOffset = float.MinValue;
																					if (float.TryParse((string)customData.max, out max) && float.TryParse(offset, out paramOffset))
																					{
																						// Writes the request value itself, so "22" sets 22.
																						cmp.updateValue(paramOffset);
																						changed = true;
																					}
																				}
																			}
																			catch (Exception)
																			{
																			}
																		}
																		if (vals.Contains("1"))
																		{
																			dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																			try
																			{
																				if (!string.IsNullOrEmpty(offset))
																				{
																					if (customData != null && customData.max != null)
																					{
																						float max = float.MinValue;
																						float paramOffset = float.MinValue;
																						if (float.TryParse((string)customData.max, out max) && float.TryParse(offset, out paramOffset))
																						{
																							// For example, current 21 with value "0.5" becomes
																							// 21.5.
																							cmp.updateValue((cmp.getValueAsFloat() + paramOffset));
																							changed = true;
																						}
																					}
																				}
																				else
																				{
																					var cols = devices.Where(x => x.component == cmp).ToList();

																					foreach (var col in cols)
																					{
																						if (string.IsNullOrEmpty(col.offset))
																						{                                                                                            
																							if (customData != null && customData.max != null)
																							{
																								float max = float.MinValue;
																								float paramOffset = float.MinValue;
																								if (float.TryParse((string)customData.max, out max) && float.TryParse((string)customData.step, out paramOffset))
																								{
																									cmp.updateValue((cmp.getValueAsFloat() + paramOffset));
																									changed = true;
																								}
																							}
																						}
																						else
																						{
																							float max = float.MinValue;
																							float paramOffset = float.MinValue;
																							if (float.TryParse((string)customData.max, out max) && float.TryParse(col.offset, out paramOffset))
																							{
																								cmp.updateValue((cmp.getValueAsFloat() + paramOffset));
																								changed = true;
																							}
																						}
																					}
																				}
																			}
																			catch (Exception)
																			{
																			}
																		}
																		break;
																	case EVEComponentTypes.TYPE_COMMAND:
																		// Each value is written with a 100 ms pause after
																		// it, so consecutive writes stay separate; the pause
																		// blocks the thread raising the Change event.
																		foreach (var v1 in vals)
																		{
																			cmp.updateValue(v1);
																			System.Threading.Thread.Sleep(100);
																			changed = true;
																		}
																		break;
																	case EVEComponentTypes.TYPE_LOGIC_INPUT:
																		foreach (var v1 in vals)
																		{
																			cmp.updateValue(v1);
																			changed = true;
																		}
																		break;
																	case EVEComponentTypes.TYPE_TEXT:
																		foreach (var v1 in vals)
																		{
																			cmp.updateValue(v1);
																			changed = true;
																		}
																		break;
																	// colVal holds the request value when it parses as a
																	// number, which decides between a color name and a
																	// brightness.
																	case EVEComponentTypes.TYPE_COLOR:
																		float colVal = float.MinValue;
																		// Code "1" with a non-numeric value is a color name;
																		// spaces are removed before it is looked up as hex.
																		if (vals.Contains("1") && !float.TryParse(offset, out colVal))
																		{
																			string hex = ms.Alexa.msUtility.ColorNameToHex(offset.Replace(" ", ""));

																			uint prevColor = cmp.getValueAsUInt();

																			// Reverses the byte order of the stored value to get
																			// the hex order msColor is built from: 0x11223344
																			// becomes 0x44332211.
																			uint originalHexColor = (
																			((prevColor >> 24) & (0xFF)) |
																			((prevColor >> 16) & (0xFF)) << 0x08 |
																			((prevColor >> 8) & (0xFF)) << 0x10 |
																			((prevColor >> 0) & (0xFF)) << 0x18);

																			// Appending "FF" gives the eight hex digits the
																			// other msColor constructions here produce with
																			// ToString("X8").
																			msColor mscolor = new msColor(hex + "FF");
																			HSBColor hsBColor = new HSBColor(mscolor);

																			msColor prevMSColor = new msColor(originalHexColor.ToString("X8"));
																			HSBColor prevHSBColor = new HSBColor(prevMSColor);

																			// The new color keeps the previous brightness. A
																			// brightness of 0 is raised to 1 so that naming a
																			// color on a dark light also lights it.
																			if (prevHSBColor.b == 0)
																			{
																				prevHSBColor.b = 1;
																			}

																			hsBColor.b = prevHSBColor.b;
																			hex = hsBColor.ToColor().ToHexColor();

																			if (!string.IsNullOrEmpty(hex))
																			{
																				// Converted back to the component's own value format
																				// before writing.
																				cmp.updateValue(ms.Alexa.msUtility.HexColorToEVEColor(hex, false));
																				changed = true;
																			}
																		}
																		else if ((vals.Contains("2") || vals.Contains("1")) && float.TryParse(offset, out colVal))
																		{
																			//Metodo per luminosita
																			uint currentColor = cmp.getValueAsUInt();
																			// Code "2", or "1" with a numeric value, treats the
																			// value as a brightness percentage; hue and
																			// saturation come from the current color after the
																			// same byte reversal.
																			uint hexColor = (
																			((currentColor >> 24) & (0xFF)) |
																			((currentColor >> 16) & (0xFF)) << 0x08 |
																			((currentColor >> 8) & (0xFF)) << 0x10 |
																			((currentColor >> 0) & (0xFF)) << 0x18);

																			msColor mscolor = new msColor(hexColor.ToString("X8"));
																			HSBColor colorGlass = new HSBColor(mscolor);
																			// The percentage maps onto the 0 to 1 brightness
																			// scale: "50" gives 0.5.
																			colorGlass.b = colVal / 100;

																			msColor laterColor = colorGlass.ToColor();

																			string key = ms.Alexa.msUtility.HexColorToEVEColor(laterColor.ToHexColor(), false);
																			cmp.updateValue(key);
																			changed = true;
																		}
																		else if (vals.Contains("3"))
																		{
																			// Code "3" prefers a separate switch parameter whose
																			// id is in customData "switch" and writes 1 to it. A
																			// missing or non-numeric id, or a customData that
																			// fails to parse, falls back to setting brightness 1
																			// on the color itself.
																			bool hasSwitch = false;
																			try
																			{
																				dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																				string idCmp = (string)customData["switch"];

																				int idc = -1;

																				if(int.TryParse(idCmp, out idc))
																				{
																					EVEParameter ep = this.searchByParameterId(idc);
																					if (ep != null)
																					{
																						ep.updateValue(1);
																						hasSwitch = true;
																						changed = true;
																					}
																				}                                                                                
																			}
																			catch (Exception)
																			{
																			}

																			if (!hasSwitch)
																			{
																				uint currentColor = cmp.getValueAsUInt();
																				uint hexColor = (
																				((currentColor >> 24) & (0xFF)) |
																				((currentColor >> 16) & (0xFF)) << 0x08 |
																				((currentColor >> 8) & (0xFF)) << 0x10 |
																				((currentColor >> 0) & (0xFF)) << 0x18);

																				msColor mscolor = new msColor(hexColor.ToString("X8"));
																				HSBColor colorGlass = new HSBColor(mscolor);
																				colorGlass.b = 1;

																				msColor laterColor = colorGlass.ToColor();

																				string key = ms.Alexa.msUtility.HexColorToEVEColor(laterColor.ToHexColor(), false);
																				cmp.updateValue(key);
																				changed = true;
																			}
																		}
																		else if (vals.Contains("4"))
																		{
																			// Code "4" mirrors code "3": it writes 0 to the
																			// switch parameter if one resolves, otherwise it
																			// sets brightness 0.
																			bool hasSwitch = false;
																			try
																			{
																				dynamic customData = JsonConvert.DeserializeObject<dynamic>(cmp.customData);
																				string idCmp = (string)customData["switch"];

																				int idc = -1;

																				if(int.TryParse(idCmp, out idc))
																				{
																					EVEParameter ep = this.searchByParameterId(idc);
																					if (ep != null)
																					{
																						ep.updateValue(0);
																						hasSwitch = true;
																						changed = true;
																					}
																				}                                                                                

																			}
																			catch (Exception)
																			{
																			}

																			if (!hasSwitch)
																			{
																				uint currentColor = cmp.getValueAsUInt();
																				uint hexColor = (
																				((currentColor >> 24) & (0xFF)) |
																				((currentColor >> 16) & (0xFF)) << 0x08 |
																				((currentColor >> 8) & (0xFF)) << 0x10 |
																				((currentColor >> 0) & (0xFF)) << 0x18);

																				msColor mscolor = new msColor(hexColor.ToString("X8"));
																				HSBColor colorGlass = new HSBColor(mscolor);
																				colorGlass.b = 0;

																				msColor laterColor = colorGlass.ToColor();

																				string key = ms.Alexa.msUtility.HexColorToEVEColor(laterColor.ToHexColor(), false);
																				cmp.updateValue(key);
																				changed = true;
																			}
																		}
																		break;
																}
															}
														}
													}
												}
											}
											else if (actionJson.ContainsKey("statement"))
											{
												// The statement is normalized, mapped through
												// ToITStatement and compared with device names. Room
												// or token selection works as for device actions,
												// and only TYPE_LOGIC_INPUT targets are set to true.
												string statement = ms.Bot.msUtility.ToITStatement(actionJson["statement"].ToString().Replace(" ", "").ToLower());
												string room = "";

												if (actionJson.ContainsKey("room"))
												{
													room = actionJson["room"].ToString().Replace(" ", "").ToLower();
												}

												if (!string.IsNullOrEmpty(statement))
												{
													List<msBotDevice> botDevices = new List<msBotDevice>();
													List<msBotDevice> devices = new List<msBotDevice>();
													List<Component> _cmps = new List<Component>();

													foreach (string k in _botCmps.Keys)
													{
														string[] locations = k.Split('|');

														if (!string.IsNullOrEmpty(room))
														{
															if (locations.Contains(room))
															{
																if (_botCmps.TryGetValue(k, out botDevices))
																{
																	foreach (var dev in botDevices)
																	{
																		if (dev.name == statement)
																		{
																			devices.Add(dev);
																		}
																	}
																}
															}
														}
														else if (locations.Contains(op))
														{
															if (_botCmps.TryGetValue(k, out botDevices))
															{
																foreach (var dev in botDevices)
																{
																	if (dev.name == statement)
																	{
																		devices.Add(dev);
																	}
																}
															}
														}
													}

													foreach (var dev in devices)
													{
														if (dev != null && dev.component != null)
														{
															_cmps.Add(dev.component);
														}
													}

													foreach (EVEParameter cmp in _cmps)
													{
														if (cmp.EVEComponentType == EVEComponentTypes.TYPE_LOGIC_INPUT)
														{
															cmp.updateValue(true);
														}
													}
												}
											}
											else if (actionJson.ContainsKey("joke"))
											{
												// Jokes ignore rooms and select devices only by
												// token. Their TYPE_LOGIC_INPUT targets are set to
												// true.
												string joke = actionJson["joke"].ToString().Replace(" ", "").ToLower();

												if (!string.IsNullOrEmpty(joke))
												{
													List<msBotDevice> botDevices = new List<msBotDevice>();
													List<msBotDevice> devices = new List<msBotDevice>();
													List<Component> _cmps = new List<Component>();

													foreach(string k in _botCmps.Keys)
													{
														string[] locations = k.Split('|');

														if (locations.Contains(op))
														{
															if (_botCmps.TryGetValue(k, out botDevices))
															{
																foreach (var dev in botDevices)
																{
																	if (dev.name == joke)
																	{
																		devices.Add(dev);
																	}
																}
															}
														}
													}

													foreach (var dev in devices)
													{
														if (dev != null && dev.component != null)
														{
															_cmps.Add(dev.component);
														}
													}

													foreach (EVEParameter cmp in _cmps)
													{
														if (cmp.EVEComponentType == EVEComponentTypes.TYPE_LOGIC_INPUT)
														{
															cmp.updateValue(true);
														}
													}
												}
											}
										}
									}

									// The acknowledgement is sent whenever the bot JSON had both
									// keys, whether or not any component changed. An exception
									// while processing the actions skips it, because the catch
									// below leaves response null.
									Dictionary<string, string> parameters_ = new Dictionary<string, string>();
									parameters_.Add("ack", true.ToString());

									// Addressed from EVELogicID back to EVECloudID, with the
									// request's componentReference, so the reply can be matched to
									// its request.
									response = new LogicDataTunnelProtocol(
										ELogicDataTunnelPluginType.Bot,
										ELogicDataTunnelCommandType.Response,
										LogicDataTunnelProtocol.EVELogicID,
										LogicDataTunnelProtocol.EVECloudID,
										request.componentReference,
										parameters_);

									Console.WriteLine("BOT MESSAGE ARRIVED !!!");
								}
							}
							catch (Exception ez)
							{
								Console.WriteLine(ez.Message);
							}
						}
						if (response != null)
						{
							((EVEInfo)sender).updateValue(response.ToString());
						}
					}
				}
				catch (Exception)
				{

				}
			}
		}
	}
}
