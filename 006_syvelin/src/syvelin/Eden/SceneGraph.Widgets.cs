/*
 * Defines the widget-style nodes of the scene graph, each deriving from SceneGraph.Base and
 * reporting value changes through m_onValueChangeCallback with a changer tag. Local edits mark
 * m_isWaitingResponse and report EChanger.Model. Incoming frames or logic commands report
 * EChanger.Eve, and a frame with Physical or Response scope clears the waiting flag.
 * RemoteScenario is the busiest type: it links the scene's sceneRecorder, a reusable LogicCommand
 * whose command and args are rewritten for each state, and a parsed list of recorded steps.
 * ListView keeps a filtered view that is rebuilt when its filter changes or an item changes from
 * the Eve side.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace syvelin.Eden
{
	public partial class SceneGraph
	{
		public partial class DatePicker : SceneGraph.Base
		{
			/// <summary>
			/// DateTime inequality compares ticks only, so an equal value is a no-op. The copy
			/// built from Ticks has DateTimeKind.Unspecified, so the caller's Kind is dropped.
			/// </summary>
			public void SetValue( DateTime value )
			{
				if (m_value != value) {
					m_value = new DateTime(value.Ticks);
					m_isWaitingResponse = true;
					if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
				}
			}
			/// <summary>
			/// The parameterless DateTime.ToString formats with the current culture, so the text
			/// depends on the machine's locale.
			/// </summary>
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		/// <summary>
		/// Keeps the raw JSON string in m_value and the parsed calendar in m_timersCalendar. Both
		/// string-based SetValue paths rebuild the calendar from that same string.
		/// </summary>
		public class WeekTimerCalendar : SceneGraph.Base
		{
			public override EType					eType					{ get { return EType.WeekTimerCalendar; } }
			public SceneWeekTimerCollectionCalendar	timersCalendar			{ get { return m_timersCalendar; } }
			public string							value					{ get { return m_value; } }

			/// <summary>
			/// Init empties this instance in place, while SetWeekTimerCollection swaps in a new
			/// object, so a reference taken from timersCalendar can go stale.
			/// </summary>
			SceneWeekTimerCollectionCalendar		m_timersCalendar = new SceneWeekTimerCollectionCalendar();
			string									m_value = "";

			public WeekTimerCalendar(SceneGraph.Scene scene) : base(scene){}

			/// <summary>
			/// Clears the timers instead of recreating the calendar, so a caller holding the
			/// timersCalendar object sees it emptied.
			/// </summary>
			public override void Init()
			{
				base.Init();
				m_value = "";
				m_timersCalendar.RemoveAllTimers();
			}

			public override string ToString()
			{
				return string.Format("[WeekTimerCalendar] type={0},reference={1},name={2}",eType,reference,name);
			}

			/// <summary>
			/// Replaces only the calendar. m_value is left as it was and no callback fires, so
			/// value and timersCalendar can differ until the next SetValue.
			/// </summary>
			public void SetWeekTimerCollection(SceneWeekTimerCollection timerCollection) {
				m_timersCalendar = new SceneWeekTimerCollectionCalendar(timerCollection);
			}

			/// <summary>
			/// Only CharString frames change the value. For those, the calendar is rebuilt and an
			/// Eve callback fires even when the string equals the current one, unlike the string
			/// overload below.
			/// </summary>
			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					m_timersCalendar.BuildDaysFromJsonData(frame.GetAsString());
					if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				}
			}

			/// <summary>
			/// An identical string is ignored. Otherwise the calendar is rebuilt, the node waits
			/// for a response, and listeners get a Model notification.
			/// </summary>
			public void SetValue( string value )
			{
				if (m_value != value) {
					m_value = value;
					m_timersCalendar.BuildDaysFromJsonData(m_value);
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
				}
			}

			/// <summary>
			/// Serialises the calendar and goes through the string overload, so an unchanged
			/// serialisation fires no callback.
			/// </summary>
			public void SetValue( SceneWeekTimerCollectionCalendar value )
			{
				this.SetValue(value.ToString());
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		/// <summary>
		/// One recorded scenario step: a duration taken from the entry's "ms_duration" field and
		/// the component object that carries that step's value.
		/// </summary>
		public class RemoteScenarioSummary {
			public int duration { get { return _duration; } set { _duration = value; } }
			public SceneGraph.Base component { get { return _component; } set { _component = value; } }

			int _duration = 0;
			SceneGraph.Base _component = null;

			public RemoteScenarioSummary()
			{}
		}

		/// <summary>
		/// Drives a remote scenario from the scene's recorder. Each state change rewrites
		/// m_logicCommand, and incoming logic commands update the state and the list of recorded
		/// steps.
		/// </summary>
		public class RemoteScenario : SceneGraph.Base
		{
			public override EType	eType			{ get { return EType.RemoteScenario; } }
			public bool				isListReady		{ get { return _isListReady; } }

			/// <summary>
			/// Stays null until a remotescenario_get reply with a "scenario" array arrives, and is
			/// then replaced with a new list on each such reply.
			/// </summary>
			public List<RemoteScenarioSummary>	components = null;
			/// <summary>
			/// Set true when a remotescenario_get reply is handled, even if parsing it fails, and
			/// set false by remotescenario_set.
			/// </summary>
			bool								_isListReady = false;

			/// <summary>
			/// A single command object reused by every state change. Readers see only the command
			/// and args written by the most recent SetValue or UpdateRecordedList.
			/// </summary>
			LogicCommand						m_logicCommand = new LogicCommand();
			ESceneRecorderState					m_value = ESceneRecorderState.Unknown;
			ESceneRecorderPlayMode				m_playMode = ESceneRecorderPlayMode.Unknown;

			public RemoteScenario(SceneGraph.Scene scene) : base(scene)
			{}

			/// <summary>
			/// Marks the node as a logic component and resets the state to Unknown. m_playMode is
			/// not reset here. Then it hooks the scene recorder, and only a Stop reported by the
			/// recorder is forwarded into this node.
			/// </summary>
			public override void Init()
			{
				base.Init();
				m_isLogicComponent = true;
				m_value = ESceneRecorderState.Unknown;
				m_logicCommand.Init();
				// link with our asso scene recorder
				ISceneRecorder instance = scene.sceneRecorder;
				// Forwarding Stop through SetValue builds a "0" value_set command. It notifies
				// listeners only if the state actually changes.
				instance.onRecordingStateChange += delegate(ESceneRecorderState eState) {
					switch (eState) {
						case ESceneRecorderState.Stop :
						SetValue(ESceneRecorderState.Stop);
						break;
					}
				};
			}

			public override string ToString() 
			{
				return string.Format("[RemoteScenario] type={0},reference={1},name={2}",eType,reference,name);
			}

			public LogicCommand logicCommand { get { return m_logicCommand; } }

			/// <summary>
			/// The setter pushes the mode into the scene recorder when one exists. This is how a
			/// playMode parsed from remotescenario_get reaches the recorder.
			/// </summary>
			public ESceneRecorderPlayMode playMode {
				get { return m_playMode; }
				set {
					m_playMode = value;
					if (scene.sceneRecorder != null) {
						scene.sceneRecorder.playMode = m_playMode;
					}
				}
			}

			public ESceneRecorderState value { get { return m_value; } }

			/// <summary>
			/// Works in two passes: first any other scenario's recording is stopped, then the logic
			/// command for the new state is built. For Stop or Recording, if the recorder is busy
			/// for another pid, every RemoteScenario under that pid gets Stop. Their own reference
			/// equals that pid, so the guard fails for them and the recursion stops after one
			/// level.
			/// </summary>
			public void SetValue(ESceneRecorderState eState) {
				switch (eState) {
					case ESceneRecorderState.Stop :
					case ESceneRecorderState.Recording :
					if (scene.sceneRecorder.isRecording && scene.sceneRecorder.pid != reference) {
						string pid = scene.sceneRecorder.pid;
						if (scene.components.ContainsKey(pid)) {
							List<SceneGraph.Base> cs = scene.components[pid];
							for (int i = 0; i < cs.Count; i++) {
								SceneGraph.Base c = cs[i];
								if (c.eType == SceneGraph.EType.RemoteScenario) {
									SceneGraph.RemoteScenario rs = c as SceneGraph.RemoteScenario;
									rs.SetValue(ESceneRecorderState.Stop); // send the previous recorder a stop message
								}
							}
						}
						scene.sceneRecorder.Stop();
					}
					break;
				}
				// Play writes value "1", while Recording and Stop write "0". Recording also starts
				// the recorder under this reference. StopAndSave reads the recorder's logic string
				// before stopping it. Any other state leaves the previous command in place.
				switch (eState) {
					case ESceneRecorderState.Play :
						m_logicCommand.wantsReturn = false;
						m_logicCommand.command = "remotescenario_value_set";
						m_logicCommand.args = "{\"value\":\"1\"}";
						break;
					case ESceneRecorderState.Recording :
						m_logicCommand.wantsReturn = false;
						m_logicCommand.command = "remotescenario_value_set";
						m_logicCommand.args = "{\"value\":\"0\"}";
						scene.sceneRecorder.Start(this.reference);
						break;
					case ESceneRecorderState.Stop :
						m_logicCommand.wantsReturn = false;
						m_logicCommand.command = "remotescenario_value_set";
						m_logicCommand.args = "{\"value\":\"0\"}";
						break;
					case ESceneRecorderState.StopAndSave :
						m_logicCommand.wantsReturn = true;
						m_logicCommand.command = "remotescenario_set";
						m_logicCommand.args = scene.sceneRecorder.ToLogicString();
						scene.sceneRecorder.Stop();
						break;
				}
				// Notifies only on a real change. Entering or leaving Recording clears the waiting
				// flag and sends a second, Eve, callback. For example, Recording→Stop gives Model
				// then Eve, while Stop→Play gives only Model and keeps waiting until the logic
				// answers.
				if (m_value != eState) {
					bool backToRecording = (m_value == ESceneRecorderState.Recording);
					m_value = eState;
					m_isWaitingResponse = true;
					if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
					if (m_value == ESceneRecorderState.Recording || backToRecording) {
						m_isWaitingResponse = false;
						if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
					}
				}
			}

			/// <summary>
			/// Handles replies and pushes from the logic side. If the base handler returns true,
			/// this returns false and touches nothing. Otherwise it always ends by storing the
			/// derived state, clearing the wait flag, firing Eve and returning true, even for
			/// unrecognised command types. State is assigned directly, so no command is built and
			/// the recorder is not touched.
			/// </summary>
			public override bool SetValue( IEdenLogicParser sender, IEdenLogicFrame source, string senderCommand, UInt32 parameterID, int mid, string strCommandType, Dictionary<string, object> jsonArgs )
			{
				Console.WriteLine("[" + name + "][" + strCommandType + "][" + source + "]");
				if (base.SetValue(sender, source, senderCommand, parameterID, mid, strCommandType, jsonArgs)) return false;
				ESceneRecorderState eValue = m_value;
				if (strCommandType == "remotescenario_set") {
					eValue = ESceneRecorderState.StopAndSave;
					_isListReady = false;
				} else if (strCommandType == "remotescenario_value_set" || strCommandType == "remotescenario_value_get") {
					if (jsonArgs.ContainsKey("value")) {
						int i = 0;
						// Any integer other than zero means Play, for example "2"→Play and
						// "0"→Stop. Text that does not parse as an integer, such as "abc", leaves
						// the state unchanged.
						if (Int32.TryParse(syvelinJson.GetValueAsString(jsonArgs["value"]), out i)) {
							eValue = i != 0 ? ESceneRecorderState.Play : ESceneRecorderState.Stop;
						}
					}
				} else if (strCommandType == "remotescenario_get") {
					_isListReady = true;
					try {
						// A missing "scenario" key throws and is caught below, leaving components
						// as it was. A null array also leaves it untouched.
						List<object> list = syvelinJson.GetArray(jsonArgs["scenario"]);
						if (list != null) {
							components = new List<RemoteScenarioSummary>();
							// Each element is cast to a dictionary. A non-object element throws
							// InvalidCastException, which leaves a partly filled components list.
							foreach (Dictionary<string, object> subComponent in list) {
								// An entry lacking any of the three keys is not listed, but its
								// "playMode" is still read below.
								if (subComponent.ContainsKey("pid") && subComponent.ContainsKey("value") && subComponent.ContainsKey("ms_duration")) {
									// The value is applied to the object returned by Clone, not to
									// the component looked up in the scene.
									SceneGraph.Base subJson = scene.GetComponentByReference(subComponent["pid"].ToString()).Clone();
									string subValue = subComponent["value"].ToString();
									// Parses the text by widget kind. Most kinds take a byte,
									// Slider, Tuner and Thermostat take a float, and RGBLight and
									// ColorPreset take a UInt32. Shutter and Seeker cast the byte
									// to their enum. A failed parse, for example "300" for a
									// Switch, leaves the cloned value unchanged, and the kinds
									// that fall through to break keep their cloned value as is.
									switch (subJson.eType) {
										case SceneGraph.EType.Switch :
											byte switchV = 0;
											if (Byte.TryParse(subValue, out switchV)) {
												(subJson as SceneGraph.Switch).SetValue(switchV);
											}
											break;
										case SceneGraph.EType.Pulse :
											byte pulseV = 0;
											if (Byte.TryParse(subValue, out pulseV)) {
												(subJson as SceneGraph.Pulse).SetValue(pulseV);
											}
											break;
										case SceneGraph.EType.Lock :
											byte lockV = 0;
											if (Byte.TryParse(subValue, out lockV)) {
												(subJson as SceneGraph.Lock).SetValue(lockV);
											}
											break;
										case SceneGraph.EType.Shutter :
											byte shutterV = 0;
											if (Byte.TryParse(subValue, out shutterV)) {
												(subJson as SceneGraph.Shutter).SetValue((SceneGraph.EShutterValue)shutterV);
											}
											break;
										case SceneGraph.EType.Combo :
											byte comboV = 0;
											if (Byte.TryParse(subValue, out comboV)) {
												(subJson as SceneGraph.Combo).SetValue(comboV);
											}
											break;
										case SceneGraph.EType.Slider :
											float sliderV = 0f;
											// float.TryParse without a culture argument uses the
											// current culture, so decimal separators in recorded
											// values depend on the locale.
											if (float.TryParse(subValue, out sliderV)) {
												(subJson as SceneGraph.Slider).SetValue(sliderV);
											}
											break;
										case SceneGraph.EType.Tuner :
											float tunerV = 0;
											if (float.TryParse(subValue, out tunerV)) {
												(subJson as SceneGraph.Tuner).SetValue(tunerV);
											}
											break;
										case SceneGraph.EType.Thermostat :
											float thermoV = 0;
											if (float.TryParse(subValue, out thermoV)) {
												(subJson as SceneGraph.Thermostat).SetValue(thermoV);
											}
											break;
										case SceneGraph.EType.TimedThermostat :
											byte timedThermoV = 0;
											if (byte.TryParse(subValue, out timedThermoV)) {
												(subJson as SceneGraph.TimedThermostat).SetValue(timedThermoV);
											}
											break;
										case SceneGraph.EType.Scenario :
											byte scV = 0;
											if (Byte.TryParse(subValue, out scV)) {
												(subJson as SceneGraph.Scenario).SetValue(scV);
											}
											break;
										case SceneGraph.EType.RGBLight :
                                            UInt32 rgbV = 0;
											if (UInt32.TryParse(subValue, out rgbV)) {
												(subJson as SceneGraph.RGBLight).SetValue(rgbV);
											}
											break;
										case SceneGraph.EType.ColorPreset :
                                            UInt32 colorPresetV = 0;
											if (UInt32.TryParse(subValue, out colorPresetV)) {
												(subJson as SceneGraph.ColorPreset).SetValue(colorPresetV);
											}
										break;
										case SceneGraph.EType.Seeker :
											byte seekerV = 0;
											if (Byte.TryParse(subValue, out seekerV)) {
												(subJson as SceneGraph.Seeker).SetValue((SceneGraph.ESeekerValue)seekerV);
											}
										break;
										case SceneGraph.EType.Dimmer :
										case SceneGraph.EType.Label :
										case SceneGraph.EType.Info :
										case SceneGraph.EType.InfoColor :
										case SceneGraph.EType.InfoText :
										case SceneGraph.EType.DatePicker :
										break;
										case SceneGraph.EType.IPCamera :
										break;
										case SceneGraph.EType.RemoteScenario :
										case SceneGraph.EType.Chart :
										break;
									}
									// TryParse writes 0 on failure, so an unreadable duration is
									// stored as 0.
									int outDuration = 0;
									Int32.TryParse(subComponent["ms_duration"].ToString(), out outDuration);
									components.Add(new RemoteScenarioSummary() {duration = outDuration, component = subJson});
								}
								// This can appear on any entry, and the last entry carrying it
								// wins. It is applied through the property so that the scene
								// recorder is updated too.
								if (subComponent.ContainsKey("playMode")) {
									string playModeRaw = subComponent["playMode"].ToString();
									switch (playModeRaw) {
										case "0" : playMode = ESceneRecorderPlayMode.Sunrise; break;
										case "1" : playMode = ESceneRecorderPlayMode.Sunset; break;
										case "2" : playMode = ESceneRecorderPlayMode.Normal; break;
										default : playMode = ESceneRecorderPlayMode.Unknown; break;
									}
								}
							}
						}
					} catch (Exception) {
						// Exceptions end the parsing early but still fall through to the final
						// state update and Eve callback.
						Console.WriteLine("ex on reading remotescenario_get json");
					}
				}
				m_value = eValue;
				m_isWaitingResponse = false;
				if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				return true;
			}

			/// <summary>
			/// Returns the numeric enum value rather than its name.
			/// </summary>
			public override string ValueToString()
			{
				return ((int)m_value).ToString();
			}

			/// <summary>
			/// Builds the save command from an edited list using a fresh SceneRecorder, not the
			/// scene's. Null summaries or summaries without a component are skipped. The state is
			/// then forced to StopAndSave and Model is notified even when the state was already
			/// StopAndSave. An extra Eve callback follows only when the previous state was
			/// Recording.
			/// </summary>
			public void UpdateRecordedList(List<RemoteScenarioSummary> list) 
			{
				SceneRecorder recorder = new SceneRecorder();
				recorder.Start(reference);
				foreach (RemoteScenarioSummary summary in list) {
					if (summary != null && summary.component != null) {
						recorder.Add(summary.component.reference, summary.component.ValueToString(), false, summary.duration); 
					}
				}
				recorder.playMode = m_playMode;
				m_logicCommand.wantsReturn = true;
				m_logicCommand.command = "remotescenario_set";
				// The args are read from the temporary recorder before it is stopped.
				m_logicCommand.args = recorder.ToLogicString();
				recorder.Stop();

				bool backToRecording = (m_value == ESceneRecorderState.Recording);
				m_value = ESceneRecorderState.StopAndSave;
				m_isWaitingResponse = true;
				if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
				if (m_value == ESceneRecorderState.Recording || backToRecording) {
					m_isWaitingResponse = false;
					if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				}
			}
		}

		/// <summary>
		/// A bar display whose Info child is created in the constructor and reset by Init along
		/// with the public layout settings.
		/// </summary>
		public class BarGraph : SceneGraph.Base
		{
			public override EType eType			{ get { return SceneGraph.EType.BarGraph; } }
			public float		 value			{ get { return m_value; } }

			float m_value = 0;
			public Info	data = null;
			public float min = 0;
			public float max = 0;
			public int	bars = 0;
			public int	mode = 0;
			public int	direction = 0;

			public BarGraph(SceneGraph.Scene scene) : base(scene)
			{
				data = new Info(scene);
			}

			public override void Init()
			{
				base.Init();
				data.Init();
				min = max = 0;
				direction = mode = bars = 0;
				m_value = 0;
			}

			public override string ToString() 
			{
				return string.Format("[BarGraph] type={0},reference={1},name={2}",eType,reference,name);
			}

			public void SetValue( float value )
			{
				if (m_value != value) {
					m_value = value;
					m_isWaitingResponse = true;
					if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
				}
			}

			/// <summary>
			/// Same as the single-argument overload, but the caller picks the changer tag. The
			/// waiting flag is still set whichever tag is passed.
			/// </summary>
			public void SetValue( float value, EChanger eChanger )
			{
				if (m_value != value) {
					m_value = value;
					m_isWaitingResponse = true;
					if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, eChanger);
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		/// <summary>
		/// Holds its value in a public field, so assigning it fires no callback.
		/// </summary>
		public class Time : SceneGraph.Base
		{
			public override EType	eType	{ get { return EType.Time; } }

			public string			value = "";

			public Time(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
				value = "";
			}

			public override string ToString()
			{
				return string.Format("[Time] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

		/// <summary>
		/// Init clears m_isLogicComponent here, while RemoteScenario sets it.
		/// </summary>
		public class WeekTimer : SceneGraph.Base
		{
			public override EType	eType		{ get { return EType.WeekTimer; } }
			public bool				isDefault	= false;

			public WeekTimer(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
				isDefault = false;
				m_isLogicComponent = false;
			}

			public override string ToString() 
			{
				return string.Format("[WeekTimer] type={0},reference={1},name={2},default={3}",eType,reference,name,isDefault);
			}
		}

		/// <summary>
		/// Wraps an Info child for the temperature, created with the same scene and reset together
		/// with this node.
		/// </summary>
		public class WidgetThermostat : SceneGraph.Base
		{
			public override EType	eType	{ get { return EType.WidgetThermostat; } }

			public Info	temperature = null;

			public WidgetThermostat(SceneGraph.Scene scene) : base(scene)
			{
				temperature = new Info(scene);
			}

			public override void Init()
			{
				base.Init();
				temperature.Init();
			}

			public override string ToString() 
			{
				return string.Format("[WeekTimerCalendar] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

		/// <summary>
		/// Composite made of a Switch and a Slider built on the same scene. Init resets both
		/// children with the parent.
		/// </summary>
		public class WidgetDimmer : SceneGraph.Base
		{
			public override EType	eType	{ get { return EType.WidgetDimmer; } }

			public Switch power		= null;
			public Slider intensity	= null;

			public WidgetDimmer(SceneGraph.Scene scene) : base(scene)
			{
				power		= new Switch(scene);
				intensity	= new Slider(scene);
			}

			public override void Init()
			{
				base.Init();
				power.Init();
				intensity.Init();
			}

			public override string ToString() 
			{
				return string.Format("[WidgetDimmer] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

		public class Shell : SceneGraph.Base
		{
			public override EType	eType	{ get { return SceneGraph.EType.Shell; } }

			public Shell(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
			}

			public override string ToString() 
			{
				return string.Format("[Shell] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

		/// <summary>
		/// Carries a raw string from the logic side plus its parsed JSON. Init resets neither the
		/// string nor the JSON.
		/// </summary>
		public class LogicDataTunnel : SceneGraph.Base
		{
			public override EType eType				{ get { return EType.LogicDataTunnel; } }
			string								m_value = "";
			public string value { get { return m_value; } }
			Dictionary<string, object>	m_json = null;
			public Dictionary<string, object> json { get { return m_json; } }

			public LogicDataTunnel(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
			}

			public override string ToString()
			{
				return string.Format("[LogicDataTunnel] type={0},reference={1},name={2}",eType,reference,name);
			}

			/// <summary>
			/// Each CharString frame stores the string and fires Eve. An empty string keeps the
			/// previous m_json, while a string that fails to parse sets it to null.
			/// </summary>
			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					try {
						if (!String.IsNullOrEmpty(m_value)) m_json = syvelinJson.Parse(m_value);
					} catch {
						m_json = null;
					}
					if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				}
			}

			/// <summary>
			/// No equality check: every call marks waiting and notifies Model. m_json is not
			/// updated from the new string.
			/// </summary>
			public void SetValue( string value )
			{
				m_value = value;
				m_isWaitingResponse = true;
				if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
			}
		}

		/// <summary>
		/// Stores no value of its own. Only UChar frames produce a callback, after the base has
		/// handled the frame.
		/// </summary>
		public class RemoteControl : SceneGraph.Base
		{
			public override	EType						eType				{ get { return EType.RemoteControl; } }
			public			List<MultimediaDevice>		multimediaDevice	= new List<MultimediaDevice>();

			public RemoteControl(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
			}

			public override string ToString()
			{
				return string.Format("[RemoteControl] type={0},reference={1},name={2}",eType,reference,name);
			}

			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (frame.typeValue == EValue.UChar)
				{
					if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				}
			}
		}

		/// <summary>
		/// Groups a device's navigation pad, keypad and optional extra node. Only UChar frames
		/// produce an Eve callback.
		/// </summary>
		public class MultimediaDevice : SceneGraph.Base
		{
			public override EType	eType	{ get { return EType.MultimediaDevice; } }

			public string			title	= "";
			public bool				hideIcon = false;
			public NavigationPad	navigator = null;
			public KeyPad			keyPad = null;
			public Base				more = null;

			public MultimediaDevice(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
			}

			public override string ToString()
			{
				return string.Format("[MultimediaDevice] type={0},reference={1},name={2}",eType,reference,name);
			}

			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (frame.typeValue == EValue.UChar)
				{
					if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				}
			}

			public void SetValue( int index, int option, int value )
			{
			}
		}

		/// <summary>
		/// A list of child components with an optional value filter. The filtered list is rebuilt
		/// when the filter changes or any child reports an Eve change, and
		/// onComponentsChangeCallback fires after each rebuild.
		/// </summary>
		public class ListView : SceneGraph.Base
		{
			public delegate void							PtrOnComponentsChangeCallback(ListView sender);
			public override EType eType						{ get { return EType.ListView; } }
			public PtrOnComponentsChangeCallback			onComponentsChangeCallback	{ get { return m_onComponentsChangeCallback; } set { m_onComponentsChangeCallback = value; } }
			/// <summary>
			/// With an empty or null filter this returns the full list, otherwise the filtered one.
			/// Both are the internal lists, not copies.
			/// </summary>
			public IList<SceneGraph.Base>					components					{
				get {
					IList<SceneGraph.Base> data = null;
					if (String.IsNullOrEmpty(m_filterValue)) {
						data = m_components;
					} else {
						data = m_filteredComponents;
					}
					return data;
				}
			}
			/// <summary>
			/// Always counts the unfiltered list, so it can be larger than components.Count while a
			/// filter is set.
			/// </summary>
			public int										totalComponents				{ get { return m_components.Count; } }

			protected PtrOnComponentsChangeCallback			m_onComponentsChangeCallback = null;
			List<SceneGraph.Base>							m_components = new List<SceneGraph.Base>();
			List<SceneGraph.Base>							m_filteredComponents = new List<SceneGraph.Base>();
			string											m_filterValue = "";

			public ListView(SceneGraph.Scene scene) : base(scene)
			{}

			/// <summary>
			/// Only a different value triggers a rebuild. Setting "" still rebuilds and fires the
			/// callback, though the getter then ignores the filtered list.
			/// </summary>
			public string filterValue {
				get { return m_filterValue; }
				set {
					if (value != m_filterValue) {
						m_filterValue = value;
						update_filtered_components();
					}
				}
			}

			/// <summary>
			/// Unsubscribes from each child before clearing the list, so cleared children no longer
			/// trigger rebuilds. No components-change callback is fired here.
			/// </summary>
			public override void Init()
			{
				base.Init();
				foreach (SceneGraph.Base component in m_components) component.onValueChangeCallback -= onBaseItemChange;
				m_components.Clear();
				m_filteredComponents.Clear();
				m_filterValue = "";
			}

			public override string ToString() 
			{
				return string.Format("[ListView] type={0},reference={1},name={2}",eType,reference,name);
			}

			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (frame.typeValue == EValue.CharString)
				{
					if(m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
				}
			}

			public void SetValue( int index, int option, int value )
			{
			}

			/// <summary>
			/// The new child does not enter the filtered list until the next rebuild. Adding the
			/// same component twice subscribes the handler twice.
			/// </summary>
			public void AddComponent( SceneGraph.Base component )
			{
				m_components.Add(component);
				component.onValueChangeCallback += onBaseItemChange;
			}

			/// <summary>
			/// Only Eve changes rebuild the filter. Local Model edits leave the filtered list as it
			/// is.
			/// </summary>
			void onBaseItemChange( SceneGraph.Base sender, SceneGraph.EChanger eChanger )
			{
				if (eChanger == EChanger.Eve) update_filtered_components();
			}

			/// <summary>
			/// Rescans every child with HasValueEqualTo and fires the callback on each rebuild,
			/// even when the result is unchanged.
			/// </summary>
			void update_filtered_components()
			{
				m_filteredComponents.Clear();
				for (int i = 0; i < m_components.Count; i++) {
					if (m_components[i].HasValueEqualTo(m_filterValue)) m_filteredComponents.Add(m_components[i]);
				}
				if (m_onComponentsChangeCallback != null) m_onComponentsChangeCallback(this);
			}
		}

		/// <summary>
		/// Holds one button node per pad key, each null until assigned. Every incoming frame, of
		/// any value type, fires an Eve callback.
		/// </summary>
		public class NavigationPad : SceneGraph.Base
		{
			public override EType	eType		{ get { return EType.NavigationPad; } }

			public Base				Up			= null;
			public Base				Down		= null;
			public Base				Left		= null;
			public Base				Right		= null;
			public Base				Ok			= null;
			public Base				F1			= null;
			public Base				F2			= null;
			public Base				F3			= null;
			public Base				F4			= null;
			public Base				Preset1		= null;
			public Base				Preset2		= null;
			public Base				Preset3		= null;
			public Base				Preset4		= null;
			public Base				Preset5		= null;
			public Base				Preset6		= null;
			public float			repeatTime	= -1;

			public NavigationPad(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
			}

			public override string ToString()
			{
				return string.Format("[NavigationPad] type={0},reference={1},name={2}",eType,reference,name);
			}

			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
			}

			/// <summary>
			/// The index and value arguments are not used: the call only marks the pad as waiting
			/// and notifies Model.
			/// </summary>
			public void SetValue( int index, int value )
			{
				m_isWaitingResponse = true;
				if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
			}
		}

		/// <summary>
		/// Holds an ordered list of key nodes that Init empties. Every incoming frame fires Eve,
		/// whatever its value type.
		/// </summary>
		public class KeyPad : SceneGraph.Base
		{
			public override EType			eType	{ get { return EType.KeyPad; } }

			public List<Base>				Keys	= new List<Base>();

			public KeyPad(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
				Keys.Clear();
			}

			public override string ToString()
			{
				return string.Format("[KeyPad] type={0},reference={1},name={2}",eType,reference,name);
			}

			public override void SetValue( IFrame frame )
			{
				base.SetValue(frame);
				if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
					m_isWaitingResponse = false;
				if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Eve);
			}

			/// <summary>
			/// The arguments are not used. The call only sets the waiting flag and sends a Model
			/// notification.
			/// </summary>
			public void SetValue( int index, int value )
			{
				m_isWaitingResponse = true;
				if (m_onValueChangeCallback != null) m_onValueChangeCallback(this, EChanger.Model);
			}
		}

		/// <summary>
		/// Number formatting settings. Clone copies all four fields into a new instance, and
		/// sharing the suffix string is harmless because strings are immutable.
		/// </summary>
		public class TextFormat {
			public SceneGraph.TextFormat Clone() {
				SceneGraph.TextFormat clone = new TextFormat();
				clone.digits = digits;
				clone.decimals = decimals;
				clone.divisor = divisor;
				clone.suffix = suffix;
				return clone;
			}
			public byte		digits = 0;
			public byte		decimals = 0;
			public double	divisor = 1;
			public string	suffix = "";
		}

		/// <summary>
		/// Holds a target position. Init sets both coordinates to -1, while before Init they hold
		/// the int default of 0.
		/// </summary>
		public class GoTo : SceneGraph.Base
		{
			int _x, _y;

			public override EType eType		{ get { return EType.GoTo; } }
			public int x { get { return _x; } set { _x = value; } }
			public int y { get { return _y; } set { _y = value; } }

			public GoTo(SceneGraph.Scene scene) : base(scene)
			{}

			public override void Init()
			{
				base.Init();
				_x = _y = -1;
			}

			public override string ToString()
			{
				return string.Format("[GoTo] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

	}
}
