/*
 * Defines the SceneGraph node types for devices and panels, together with the enums that these
 * nodes and the rest of the graph use. Each node derives from Base, reports its kind through eType
 * and prints its type, reference and name from ToString. Nodes that carry a value work both ways.
 * SetValue(IFrame) takes incoming frames, clears the waiting-for-response flag on Physical or
 * Response frames and notifies with EChanger.Eve. SetValue(string) or the Dimmer setters change
 * the value locally, set the waiting flag and notify with EChanger.Model. Where Clone is
 * overridden, it builds a new node, calls Init, then CopyFrom on the source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;


namespace syvelin.Eden
{
	public partial class SceneGraph
	{
		/// <summary>
		/// Groups the child controls of a climate unit; these fields are assigned from outside, and
		/// none of this class's own methods read them.
		/// </summary>
		public class Clima : Base
		{
			public Info         temperature;
			public Info         workingSpeed;
			public Thermostat   setPoint;
			public Combo        mode;
			public Combo        fanSpeed;
			public Combo        verticalVanePosition;
			public Combo        horizontalVanePosition;
			public Combo        season;
			public TimedThermostat      timedThermostat;
		    public Switch       workingStatus;
		    public Switch       onOffSwitch;
			public Scenario     powerOnScenario;
			public Scenario     powerOffScenario;

			public override SceneGraph.EType eType { get { return SceneGraph.EType.Clima; } }
			
			public Clima(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
		        base.Init ();
			}

		    public override string ToString() {
		        return string.Format("[Clima] type={0},reference={1},name={2}", eType, reference, name);
		    }

			/// <summary>
			/// No value is stored here: a frame only triggers the change callback, and only when it
			/// carries a UChar, so frames of any other type can at most clear the waiting flag.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                // Physical and Response frames confirm the device state, so they end the wait that
                // a local change started; frames of any other scope leave m_isWaitingResponse as
                // it was.
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (frame.typeValue == EValue.UChar && m_onValueChangeCallback != null) {
                    m_onValueChangeCallback(this, EChanger.Eve);
                }
            }
		}

		/// <summary>
		/// Holds access-control zones and readers as plain lists that are filled from outside.
		/// </summary>
		public class CheckIn : Base
		{
			public override SceneGraph.EType eType { get { return SceneGraph.EType.CheckIn; } }
            public List<AccessControlZone> zones = new List<AccessControlZone>();
            public List<AccessControlReader> readers = new List<AccessControlReader>();

            public CheckIn(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
				base.Init ();
                // Init gives zones a new empty list but leaves readers untouched, so readers added
                // before Init survive it.
                zones = new List<AccessControlZone>();
			}
		    public override string ToString() {
		        return string.Format("[CheckIn] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}

        /// <summary>
        /// Zones hold gates and gates hold readers, so the access tree runs from CheckIn to zones
        /// to gates to readers, while CheckIn also keeps a readers list of its own.
        /// </summary>
        public class AccessControlZone : Base
		{
			public override SceneGraph.EType eType { get { return SceneGraph.EType.AccessControlZone; } }
            public List<AccessControlGate> gates = new List<AccessControlGate>();

            public AccessControlZone(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
				base.Init ();
			}
		    public override string ToString() {
		        return string.Format("[AccessControlZone] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}

        public class AccessControlGate : Base
		{
			public override SceneGraph.EType eType { get { return SceneGraph.EType.AccessControlGate; } }
            public List<AccessControlReader> readers = new List<AccessControlReader>();

            public AccessControlGate(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
				base.Init ();
			}
		    public override string ToString() {
		        return string.Format("[AccessControlGate] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}

        public class AccessControlReader : Base
		{
			public override SceneGraph.EType eType { get { return SceneGraph.EType.AccessControlReader; } }

			public AccessControlReader(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
				base.Init ();
			}
		    public override string ToString() {
		        return string.Format("[AccessControlReader] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}

		public class MediaController : Base
		{
			/// <summary>
			/// Starts empty, and Init empties it again before base.Init runs.
			/// </summary>
			public string       udnDefaultDevice = "";
			public override SceneGraph.EType eType { get { return SceneGraph.EType.MediaController; } }
			
			public MediaController(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
				udnDefaultDevice = "";
				base.Init ();
			}
		    public override string ToString() {
		        return string.Format("[MediaController] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}
		/// <summary>
		/// The text value lives in the linked Info node rather than in this node.
		/// </summary>
		public class TextEntry : Base
		{
			private Info        _infoValue = null;
			public Info         infoValue { get { return _infoValue; } set { _infoValue = value; } }	
			
			private bool        _isMd5Entry = false;
			/// <summary>
			/// Only stored here; nothing in this class hashes or checks the entry.
			/// </summary>
			public bool	isMd5Entry { get { return _isMd5Entry; } set { _isMd5Entry = value; } }	

			public override SceneGraph.EType eType { get { return SceneGraph.EType.TextEntry; } }
			
			public TextEntry(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
				base.Init ();
			}
		    public override string ToString() {
		        return string.Format("[TextEntry] type={0},reference={1},name={2}", eType, reference, name);
		    }
		
			/// <summary>
			/// Delegates to infoValue, so infoValue must be assigned first; while it is still null,
			/// this call throws NullReferenceException.
			/// </summary>
			public override String ValueToString()
			{
				return _infoValue.ValueToString();
			}
		}
		/// <summary>
		/// Holds a free-text value that changes either from the network through frames or locally
		/// through the string setter.
		/// </summary>
		public class Dynamic : Base
		{
			private string m_value = "";
			public string value { get{ return m_value; } }
			public override SceneGraph.EType eType { get { return SceneGraph.EType.Dynamic; } }
			
			public Dynamic(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
		        base.Init ();
				m_value = "";
			}
		    public override string ToString() {
		        return string.Format("[Dynamic] type={0},reference={1},name={2}", eType, reference, name);
		    }
			/// <summary>
			/// Only CharString frames replace m_value, and the Eve callback fires even when the new
			/// text equals the old one, unlike the string setter.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					if (m_onValueChangeCallback != null)
						m_onValueChangeCallback(this, EChanger.Eve);
		        }
			}
			/// <summary>
			/// Local change: equal text does nothing (an ordinal, case-sensitive comparison), so
			/// calling SetValue("on") twice fires the callback once. A real change sets
			/// m_isWaitingResponse until a Physical or Response frame arrives.
			/// </summary>
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null) {
						m_onValueChangeCallback(this, EChanger.Model);
					}
				}
			}
			/// <summary>
			/// m_value starts empty and Init resets it to empty; if SetValue(string) was given
			/// null, m_value becomes null and this call throws.
			/// </summary>
			public override String ValueToString()
			{
				return m_value.ToString();
			}
		}
		/// <summary>
		/// Uses the same two-way string value as Dynamic; dynamic, seatID and seatName are child
		/// links that this class never reads.
		/// </summary>
		public class Seat : Base
		{
			public Dynamic      dynamic = null;
			public Info         seatID = null;
			public Info         seatName = null;

			private string m_value = "";
			public string value { get{ return m_value; } }
			public override SceneGraph.EType eType { get { return SceneGraph.EType.Seat; } }
			
			public Seat(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
		        base.Init ();
				m_value = "";
			}
		    public override string ToString() {
		        return string.Format("[Seat] type={0},reference={1},name={2}", eType, reference, name);
		    }
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Eve);
                    }
		        }
			}
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null) {
						m_onValueChangeCallback(this, EChanger.Model);
					}
				}
			}
			public override String ValueToString()
			{
				return m_value.ToString();
			}
		}
		/// <summary>
		/// The field initializers leave the button titles and components null until Init runs.
		/// </summary>
		public class Form : Base
		{
			public string		title = "";
			public string		button1Title = null;
			public string		button2Title = null;
			public string		button3Title = null;
			public IList<Base>	components = null;

			public override SceneGraph.EType eType { get { return SceneGraph.EType.Form; } }
			
			public Form(Scene scene) : base(scene)
			{
			}
			/// <summary>
			/// Sets every title to empty and components to a new empty list, both before base.Init
			/// runs.
			/// </summary>
			public override void Init ()
			{
				title = "";
				button1Title = "";
				button2Title = "";
				button3Title = "";
				components = new List<Base>();
		        base.Init ();
			}
		    public override string ToString() {
		        return string.Format("[Form] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}

		/// <summary>
		/// Uses the same two-way string value as Dynamic, plus a linked componentToEdit node.
		/// </summary>
		public class TimerEditor : Base
		{
			private string m_value = "";
			public string value { get{ return m_value; } }
			public Base componentToEdit = null;
			public override SceneGraph.EType eType { get { return SceneGraph.EType.TimerEditor; } }
			
			public TimerEditor(Scene scene) : base(scene)
			{
			}
			/// <summary>
			/// Clears componentToEdit but does not reset the text value.
			/// </summary>
			public override void Init ()
			{
				componentToEdit = null;
		        base.Init ();
			}
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					if (m_onValueChangeCallback != null) {
						m_onValueChangeCallback(this, EChanger.Eve);
					}
		        }
			}
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null) {
						m_onValueChangeCallback(this, EChanger.Model);
					}
				}
			}
		    public override string ToString() {
		        return string.Format("[TimerEditor] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}
		/// <summary>
		/// Uses the same two-way string value as Dynamic; urls stays null until Init gives it a new
		/// empty list.
		/// </summary>
		public class DynamicWebPage : Base
		{
			private string m_value = "";
			public string value { get{ return m_value; } }
			private List<string> _urls = null;
			public List<string> urls { get{ return _urls; } set{ _urls = value; } }
			private bool _forceReload = false;
			public bool forceReload { get{ return _forceReload; } set{ _forceReload = value; } }
			/// <summary>
			/// -1 is the start value and Init restores it; nothing in this class reads reloadTime.
			/// </summary>
			private int _reloadTime = -1;
			public int reloadTime { get{ return _reloadTime; } set{ _reloadTime = value; } }
			public override SceneGraph.EType eType { get { return SceneGraph.EType.DynamicWebPage; } }
			
			public DynamicWebPage(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
		        base.Init ();
	        	_urls = new List<string>();
				_forceReload = false;
				_reloadTime = -1;
			}
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Eve);
                    }
		        }
			}
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Model);
                    }
				}
			}
		    public override string ToString() {
		        return string.Format("[DynamicWebPage] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}
		/// <summary>
		/// UUID, Major, Minor and Users are plain settable data; the frame and string setters only
		/// touch the separate value text, never these properties.
		/// </summary>
		public class IBeacon : Base
		{
			private string m_value = "";
			public string value { get{ return m_value; } }
			
			private string _uuid = "";
			public string UUID { get{ return _uuid; } set{ _uuid = value; } }
			
			private string _major = "";
			public string Major { get{ return _major; } set{ _major = value; } }
			
			private string _minor = "";
			public string Minor { get{ return _minor; } set{ _minor = value; } }
			
			/// <summary>
			/// float.MinValue is the start value and Init restores it; nothing here reads
			/// StatusLevel.
			/// </summary>
			private float _statusLevel = float.MinValue;
			public float StatusLevel { get{ return _statusLevel; } set{ _statusLevel = value; } }
			
			private List<string> _users = new List<string>();
			public List<string> Users { get{ return _users; } set{ _users = value; } }
			
			private Switch _status = null;
			public Switch Status { get{ return _status; } set{ _status = value; } }
	
			public override SceneGraph.EType eType { get { return SceneGraph.EType.IBeacon; } }
			
			public IBeacon(Scene scene) : base(scene)
			{
			}
			/// <summary>
			/// Resets all beacon data and drops the Status link, but keeps m_value.
			/// </summary>
			public override void Init ()
			{
		        base.Init ();
	        	_uuid = "";
				_major = "";
				_minor = "";
				_statusLevel = float.MinValue;
				_users = new List<string>();
				_status = null;
			}
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }
                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Eve);
                    }
		        }
			}
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Model);
                    }
				}
			}
		    public override string ToString() {
		        return string.Format("[IBeacon] type={0},reference={1},name={2}", eType, reference, name);
		    }
		}

		/// <summary>
		/// Pairs a power switch with an intensity slider. Each child's value is cached in a field
		/// of its own, and the cache is refreshed lazily from the child.
		/// </summary>
		public class Dimmer : Base
		{
			public Switch       power = null;
			public Slider       intensity = null;
			/// <summary>
			/// 0xFF marks power as not yet read; GetPowerValue replaces it with power.value on
			/// first use.
			/// </summary>
			private byte    m_power_value = 0xFF;
            /// <summary>
            /// float.MinValue marks intensity as not yet read, which GetIntensityValue checks for.
            /// </summary>
            private float   m_intensity_value = float.MinValue;
			/// <summary>
			/// Points at the child touched by the latest local setter that changed a value: power
			/// or intensity.
			/// </summary>
			public Base lastChanger = null;
			
			public override SceneGraph.EType eType { get { return SceneGraph.EType.Dimmer; } }

			public Dimmer(Scene scene) : base(scene)
			{
				power = null;
				intensity = null;
			}
			
			public override void Init()
			{
				base.Init();
			}
		    /// <summary>
		    /// Clones both children, so the source's power and intensity must be non-null or this
		    /// throws. The values are then pushed through the setters, intensity first, so the copy
		    /// fires Model callbacks, marks itself as waiting and may add entries to the scene
		    /// recorder.
		    /// </summary>
		    public override void CopyFrom (Base node)
			{
				base.CopyFrom(node);

				SceneGraph.Dimmer  castedObject = node as SceneGraph.Dimmer;
				if (castedObject != null)
				{
					power =  castedObject.power.Clone() as SceneGraph.Switch;
					intensity =  castedObject.intensity.Clone() as SceneGraph.Slider;
					
					SetIntensityValue(castedObject.GetIntensityValue());
					SetPowerValue(castedObject.GetPowerValue());
				}
		    }
			/// <summary>
			/// A fresh copy starts with a power cache of 0xFF and an intensity of float.MinValue.
			/// CopyFrom's setters therefore act for any source value other than those two.
			/// </summary>
			public override Base Clone()
			{
				SceneGraph.Dimmer copy = new SceneGraph.Dimmer(scene);
				copy.Init();
		        copy.CopyFrom (this);
		
				return copy;
			}

		    public override string ToString() {
		        return string.Format("[Dimmer] type={0},reference={1},name={2}", eType, reference, name);
		    }
			
			/// <summary>
			/// A frame is routed by comparing its parameterID, as text, with each child's
			/// reference; power is checked first, so if both children share a reference, only power
			/// is updated. Example: parameterID 42 matches a power reference of "42" and stores
			/// GetAsUChar() in the cache.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (power != null && power.reference == frame.parameterID.ToString())
				{
					m_power_value = frame.GetAsUChar();
					
					if (m_onValueChangeCallback != null)
						m_onValueChangeCallback(this, EChanger.Eve);
		        }
				else if (intensity != null && intensity.reference == frame.parameterID.ToString()) {
					m_intensity_value = frame.GetAsFloat();
					if (m_onValueChangeCallback != null)
						m_onValueChangeCallback(this, EChanger.Eve);
				}
			}
			/// <summary>
			/// Only a different value has any effect. It updates the cache, marks power as
			/// lastChanger, sets the waiting flag and notifies with Model. While the scene recorder
			/// is recording, it also adds power's reference with the value as decimal text, such as
			/// "1". Unlike SetIntensityValue, it does not write the power child itself.
			/// </summary>
			public void SetPowerValue(byte value) {
				if (m_power_value != value)
				{
					m_power_value = value;
					
					lastChanger = power;
					
					m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null) {
						m_onValueChangeCallback(this, EChanger.Model);
					}
					
					// Recording is skipped both when the scene has no recorder and when the
					// recorder is not recording.
					if (scene.sceneRecorder != null)
					{
						if (scene.sceneRecorder.isRecording)
							scene.sceneRecorder.Add(power.reference, m_power_value.ToString(), false);
					}
				}
			}
	        /// <summary>
	        /// intensity must be non-null here. The slider receives the new value before the Model
	        /// callback and the recorder entry; the recorded text is float.ToString() under the
	        /// current culture, so 0.5 may appear as "0.5".
	        /// </summary>
	        public void SetIntensityValue(float value) {
				if (m_intensity_value != value)
				{
					m_intensity_value = value;
					intensity.SetValue(value);
					
					lastChanger = intensity;

					intensity.SetValue(m_intensity_value);

					m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null) {
			            m_onValueChangeCallback(this, EChanger.Model);
		            }
					
					if (scene.sceneRecorder != null)
					{
						if (scene.sceneRecorder.isRecording)
						    scene.sceneRecorder.Add(intensity.reference, m_intensity_value.ToString(), false);
					}
				}
			}
			/// <summary>
			/// Reads the power child only while the cache holds 0xFF, so a real value of 0xFF
			/// counts as unread and is read again on every call; with power null, 0xFF is returned.
			/// </summary>
			public byte GetPowerValue() {
				if (m_power_value == 0xff && power != null)
					m_power_value = power.value;
				return m_power_value;
			}
	        /// <summary>
	        /// Reads the intensity slider only when the cached value is exactly 0 or still the
	        /// initial float.MinValue. Any other cached value is returned as it is.
	        /// </summary>
	        public float GetIntensityValue() {
				if ((m_intensity_value == 0 || m_intensity_value == float.MinValue) && intensity != null)
					m_intensity_value = intensity.value;
				return m_intensity_value;
			}
		}

		/// <summary>
		/// Holds links to power and energy nodes and their charts; its frame handling only manages
		/// the waiting flag.
		/// </summary>
		public class PowerMeter : Base
		{
			public Base         activePower = null;
			public Base         activeEnergy = null;
			public Chart        powerChart = null;
			public Chart        energyChart = null;
			/// <summary>
			/// Starts at 0, and Init does not reset it.
			/// </summary>
			public float        maxPower = 0f;
			
			public override SceneGraph.EType eType { get { return SceneGraph.EType.PowerMeter; } }

			public PowerMeter(Scene scene) : base(scene)
			{
				activePower = null;
				activeEnergy = null;
				powerChart = null;
				energyChart = null;
			}
			
			public override void Init()
			{
				base.Init();
			}
		    public override string ToString() {
		        return string.Format("[PowerMeter] type={0},reference={1},name={2}", eType, reference, name);
		    }
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }
			}
		}
		
		/// <summary>
		/// m_value holds JSON text that lists favorite components, and favoriteList holds the nodes
		/// that text resolves to.
		/// </summary>
		public class Favorites : Base
		{
			private string m_value = "";
			public string value { get{ return m_value; } }
			public List<Base> favoriteList = new List<Base>();

			public override SceneGraph.EType eType { get { return SceneGraph.EType.Favorites; } }
			public Favorites(Scene scene) : base(scene)
			{
			}
			public override void Init ()
			{
		        base.Init ();
				m_value = "";
				favoriteList = new List<Base>();
			}
		    public override string ToString() {
		        return string.Format("[Favorites] type={0},reference={1},name={2}", eType, reference, name);
		    }
			
		    /// <summary>
		    /// The value and the argument are compared ignoring case.
		    /// </summary>
		    public override bool HasValueEqualTo(string strCompare) {
				return string.Equals(m_value, strCompare, StringComparison.OrdinalIgnoreCase);
			}
			
			/// <summary>
			/// After a CharString frame, the callback fires before UpdateFavoritesList runs, so a
			/// listener that reads favoriteList inside the callback still sees the previous list.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Eve);
                    }
					
					UpdateFavoritesList();
		        }
			}
			/// <summary>
			/// Unlike the frame path, this setter does not rebuild favoriteList; the list stays as
			/// it was until UpdateFavoritesList runs.
			/// </summary>
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Model);
                    }
				}

			}
			public override String ValueToString()
			{
				return m_value.ToString();
			}
			
			/// <summary>
			/// Rebuilds the list from m_value, which must be a JSON array of objects. An entry is
			/// kept only if it has an "id" key whose value, as text, resolves through
			/// scene.GetComponentByReference. Example: [{"id":"7"},{"name":"x"}] yields at most the
			/// node with reference "7". An empty or null value leaves the list empty.
			/// </summary>
			public void UpdateFavoritesList()
			{
				// Clearing before replacing also empties the old list object for any caller that
				// still holds it.
				favoriteList.Clear();
				favoriteList = new List<Base>();

				try 
				{
					if (!String.IsNullOrEmpty(m_value))
					{
						List<object> favorites = syvelinJson.ParseAsArray(m_value);
						if (favorites != null)
						{
							// foreach casts each element to Dictionary<string, object>, so an
							// element that is not an object throws InvalidCastException, which the
							// catch below handles.
							foreach (Dictionary<string, object> fav in favorites) 
							{
								if (fav != null)
								{
									if (fav.ContainsKey("id"))
									{
										string component_ref = fav["id"].ToString();
										
										SceneGraph.Base favorite_control = scene.GetComponentByReference(component_ref);
										if (favorite_control != null)
										{
											favoriteList.Add (favorite_control);
										}	
									}
								}
							}
						}
					}
				}
				catch (Exception e) 
				{
					// Parse and cast failures are only written to the console, and favoriteList
					// keeps any entries added before the failure.
					Console.WriteLine("error on parsing favorites json: " + e.Message);
				}
			}
		}
		
		/// <summary>
		/// Uses the same two-way string value as Dynamic, plus a list of zone switches and a timing
		/// unit that defaults to Minutes.
		/// </summary>
		public class Irrigation : Base
		{
			private string m_value = "";
			public string value { get{ return m_value; } }
			public List<Switch> zonesList = new List<Switch>();
			private EIrrigationTimingType _timingType = EIrrigationTimingType.Minutes;
            public EIrrigationTimingType timingType { get { return _timingType; } set { _timingType = value;}}

			public override SceneGraph.EType eType { get { return SceneGraph.EType.Irrigation; } }
			public Irrigation(Scene scene) : base(scene)
			{
			}
			/// <summary>
			/// Resets the value and the zone list but not timingType.
			/// </summary>
			public override void Init ()
			{
		        base.Init ();
				m_value = "";
				zonesList = new List<Switch>();
			}
		    public override string ToString() {
		        return string.Format("[Irrigation] type={0},reference={1},name={2}", eType, reference, name);
		    }
			
		    /// <summary>
		    /// The value and the argument are compared ignoring case.
		    /// </summary>
		    public override bool HasValueEqualTo(string strCompare) {
				return string.Equals(m_value, strCompare, StringComparison.OrdinalIgnoreCase);
			}
			
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }

                // Each CharString value is written to the console before listeners are notified.
                if (frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					
					Console.WriteLine("IRRIGATION VALUE: " + m_value);
					
					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Eve);
                    }
		        }
			}
			public void SetValue(string value) {
				if (m_value != value)
				{
					m_value = value;
			        m_isWaitingResponse = true;

					if (m_onValueChangeCallback != null){
						m_onValueChangeCallback(this, EChanger.Model);
                    }
				}
			}
			public override String ValueToString()
			{
				return m_value.ToString();
			}
			
		}
		
		
		/// <summary>
		/// Has no value of its own: its state sits in the virtual power switch, intensity slider
		/// and color child nodes.
		/// </summary>
		public class HUELight : Base
		{
			public Switch    virtualPower = null;
			public Slider       intensity = null;
			public RGBLight     color = null;
			public HUELightType lightType = HUELightType.Unknown;


			public override SceneGraph.EType eType { get { return SceneGraph.EType.HUELight; } }

			public HUELight(Scene scene) : base(scene)
			{
			}
			
			public override void Init()
			{
				base.Init();
				virtualPower = null;
				intensity = null;
				color = null;
				lightType = HUELightType.Unknown;
			}
		    /// <summary>
		    /// Children are copied by reference, not cloned as in Dimmer, so the copy and the
		    /// source share the same Switch, Slider and RGBLight nodes. lightType is not copied, so
		    /// after Clone it stays Unknown from Init.
		    /// </summary>
		    public override void CopyFrom (Base node)
			{
				base.CopyFrom(node);

				SceneGraph.HUELight  castedObject = node as SceneGraph.HUELight;
				if (castedObject != null)
				{
					virtualPower = castedObject.virtualPower;
					intensity = castedObject.intensity;
					color = castedObject.color;
				}
		    }
			public override Base Clone()
			{
				SceneGraph.HUELight copy = new SceneGraph.HUELight(scene);
				copy.Init();
		        copy.CopyFrom (this);
		
				return copy;
			}

		    public override string ToString() {
		        return string.Format("[HUELight] type={0},reference={1},name={2}", eType, reference, name);
		    }
			
			/// <summary>
			/// Only manages the waiting flag; values arrive through the child nodes.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }
			}		
			
			/// <summary>
			/// Always empty, since this node holds no value.
			/// </summary>
			public override String ValueToString()
			{
				return "";
			}
		}

		/// <summary>
		/// Has the same layout as HUELight without a light type; it likewise has no value of its
		/// own.
		/// </summary>
		public class HUEGroup : Base
		{
			public Switch       virtualPower = null;
			public Slider       intensity = null;
			public RGBLight     color = null;
			public override SceneGraph.EType eType { get { return SceneGraph.EType.HUEGroup; } }

			public HUEGroup(Scene scene) : base(scene)
			{
			}
			public override void Init()
			{
				base.Init();
				virtualPower = null;
				intensity = null;
				color = null;
			}
		    /// <summary>
		    /// Shares the child nodes with the source instead of cloning them.
		    /// </summary>
		    public override void CopyFrom (Base node)
			{
				base.CopyFrom(node);

				SceneGraph.HUEGroup  castedObject = node as SceneGraph.HUEGroup;
				if (castedObject != null)
				{
					virtualPower = castedObject.virtualPower;
					intensity = castedObject.intensity;
					color = castedObject.color;
				}
		    }
			public override Base Clone()
			{
				SceneGraph.HUEGroup copy = new SceneGraph.HUEGroup(scene);
				copy.Init();
		        copy.CopyFrom (this);
		
				return copy;
			}

		    public override string ToString() {
		        return string.Format("[HUEGroup] type={0},reference={1},name={2}", eType, reference, name);
		    }
			
			public override void SetValue(IFrame frame)
			{
			    base.SetValue(frame);
                if (frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response) {
                    m_isWaitingResponse = false;
                }
			}		
			
			public override String ValueToString()
			{
				return "";
			}

		}

		/// <summary>
		/// Eve tags changes that arrive in frames through SetValue(IFrame); Model tags changes made
		/// locally through the value setters.
		/// </summary>
		public enum EChanger
		{
			Eve,
			Model
		}

		public enum EChartViewType
		{
			Day,
			Week,
			Month,
			Year,
			Unknown
		}

		/// <summary>
		/// The members carry explicit numbers, with Widget at -1 and Unknown at -2, so the
		/// remaining modes run from 0 to 5.
		/// </summary>
		public enum EComponentGuiViewMode
		{
			Widget = -1,
			Classic = 0,
			Modal = 1,
			TextOnly = 2,
			Hidden = 3,
			KeepOpened = 4,
			ClassicWithText = 5,
			Unknown = -2
		}

		public enum EGfxStyle
		{
			Icon,
			Row
		}

		public enum EIPCameraFormat
		{
			Mpeg4,
			Mjpeg,
			Jpeg,
			Auto,
			Unknown
		}

		public enum EIrrigationTimingType
		{
			Minutes,
			Seconds
		}

		public enum ELockPasswordRequest
		{
			Always,
			Activation,
			Deactivation,
			Unknown
		}

		public enum ESeekerValue
		{
			Idle,
			PrevPlay,
			PrevStop,
			NextPlay,
			NextStop
		}

		/// <summary>
		/// Numbering starts at 1, so the default value 0 of an EShutterValue variable matches no
		/// named member.
		/// </summary>
		public enum EShutterValue
		{
			Close = 1,
			Stop = 2,
			Open = 3
		}

		public enum ESwitchMode
		{
			Normal,
			SendOnlyOn,
			SendOnlyOff
		}

		/// <summary>
		/// Each node class's eType override returns its own member; Unknown comes first, so it is
		/// also the default value 0.
		/// </summary>
		public enum EType
		{
			Unknown,
			Scene,
			Group,
			Base,
			MainBar,
			TabBar,
			Image,
			Browser,
			BroadcastMessage,
			Switch,
			Pulse,
			Lock,
			Shutter,
			Slider,
			Tuner,
			Thermostat,
			TimedThermostat,
			Combo,
			Label,
			Info,
			InfoColor,
			InfoText,
			DatePicker,
			IPCamera,
			RGBLight,
			ColorPreset,
			RemoteScenario,
			Chart,
			Scenario,
			Seeker,
			BarGraph,
			Time,
			WeekTimer,
			WeekTimerCalendar,
			WidgetDimmer,
			WidgetThermostat,
			Shell,
			RemoteControl,
			KeyPad,
			NavigationPad,
			MultimediaDevice,
			ListView,
			Web,
			GoTo,
			Clima,
			CheckIn,
			TextEntry,
			Dynamic,
			Seat,
			LogicDataTunnel,
			MediaController,
			Form,
			TimerEditor,
			IPCameraImage,
			DynamicWebPage,
			IBeacon,
			PowerMeter,
			Dimmer,
			Favorites,
			Irrigation,
			AccessControlZone,
			AccessControlGate,
			AccessControlReader,
			HUELight,
			HUEGroup
		}

		/// <summary>
		/// HUELight.Init sets lightType to Unknown.
		/// </summary>
		public enum HUELightType
		{
			RGB,
			White,
			Unknown
		}
	}
}
