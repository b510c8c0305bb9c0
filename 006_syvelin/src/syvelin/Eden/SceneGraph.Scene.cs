/*
 * Holds the root of a scene graph and the kinds of node that sit under it. Scene keeps lookup
 * tables keyed by reference string, by tag and by full name. Its SetValue sends an incoming frame,
 * by the frame's parameter ID, to every node stored under that reference. Each value node changes
 * state in two ways: SetValue(IFrame) takes a value arriving in a frame and fires the change
 * callback with EChanger.Eve, while the typed SetValue overload changes the value locally, marks
 * the node as waiting for a response and fires EChanger.Model. Init resets a node to its defaults,
 * and Clone builds a new node by calling Init and then CopyFrom.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;

namespace syvelin.Eden
{
	public partial class SceneGraph
	{
		public partial class Scene : Base
		{
			/// <summary>
			/// The scene is its own root: it passes null to the base constructor and then sets
			/// m_scene to itself. The child objects built here receive this scene, so they must be
			/// created after that assignment.
			/// </summary>
			public Scene()
				: base(null)
			{
				m_scene = this;
				shell = new Shell(this);
				logicDataTunnel = new LogicDataTunnel(this);
				iBeacons = new List<IBeacon>();
				isSunriseSunsetPresent = false;
				logoutIcon = new MainBar(this);
				systemBroadcastMessage = new BroadcastMessage(this);
				componentsFolder = new Base(this) { name = "My components" };
			}

			/// <summary>
			/// Init resets most of these fields to the values shown here, but not all of them. For
			/// example, aspectRatio, the menu text visibility flags, iBeacons and
			/// isSunriseSunsetPresent keep whatever values they hold when Init runs.
			/// </summary>
			public bool isGuiMapStyle = false;
			public bool isArabic = false;
			public string locale = "en-US";
			public Shell shell = null;
			public LogicDataTunnel logicDataTunnel = null;
			public string description = "";
			public SizePx canvas = new SizePx();
			public float aspectRatio = 1.0f;
			public int mainBarWidth = 0;
			public int mainBarFontSize = 18;
			public bool isMainBarFlipped = false;
			public int tabBarHeight = 0;
			public bool isTabBarFlipped = false;
			public bool isBlurred = false;
			public bool isClassicMainMenuTextVisible = true;
			public bool isClassicSubMenuTextVisible = true;
			public bool isClassicBarMenuTextVisible = true;
			public bool isMapMainMenuTextVisible = true;
			public bool isMapSubMenuTextVisible = true;
			public bool isMapBarMenuTextVisible = true;
			public PositionPx defaultLocaltion = new PositionPx();
			public ColorByte barsColors = new ColorByte();
			public MainBar logoutIcon = null;
			public BroadcastMessage systemBroadcastMessage = null;
			public SceneWeekTimerCollection timers = new SceneWeekTimerCollection();
			public Dictionary<string,Base> weekTimers = new Dictionary<string, Base>();
			public Dictionary<string,List<Base>> weekTimersCalendars = new Dictionary<string, List<Base>>();
			private List<ColorPreset> _colorPresets = new List<ColorPreset>();

			public List<IBeacon> iBeacons = new List<IBeacon>();
			public bool isSunriseSunsetPresent = false;
			public Dictionary<string,SourceImage> images = new Dictionary<string, SourceImage>();
			/// <summary>
			/// The key is a reference string and the value is every node bound to it. Several nodes
			/// can share one reference, which is why each entry is a list.
			/// </summary>
			public Dictionary<string,List<Base>> logicComponents = new Dictionary<string, List<Base>>();
			public Dictionary<string,List<Base>> components = new Dictionary<string, List<Base>>();
			public Base componentsFolder = null;
			/// <summary>
			/// Maps a tag to the nodes carrying it. GetNodesByTags reads this map to build a union
			/// across several tags.
			/// </summary>
			public Dictionary<string,List<Base>> componentsTags = new Dictionary<string, List<Base>>();
			public ColorByte sceneBackgroundColor = new ColorByte();
			public bool sceneBackgroundImageLetterBox = false;
			public SourceImage sceneBackgroundImage = null;

            /// <summary>
            /// Returns the stored list object itself, not a copy, so changes the caller makes to it
            /// also change the scene's table. Returns null, not an empty list, when no node is
            /// registered under the reference.
            /// </summary>
            public IList<Base> GetComponentsByReference(string reference)
			{
				IList<Base> nodes = null;
				if(components.ContainsKey(reference)){
					nodes = components[reference];
				}
				return nodes;
			}
			/// <summary>
			/// Builds the union of the nodes under each tag, in the order each node is first seen,
			/// with no duplicates. For example, tags ["a","b"] with a→[X,Y] and b→[Y,Z] give
			/// [X,Y,Z]. Tags with no entry are skipped, and an empty tag list gives an empty
			/// result.
			/// </summary>
			public IList<Base> GetNodesByTags(IList<string> aTags)
			{
				IList<Base> nodes = new List<Base>();
				for(int i=0;i<aTags.Count;i++)
				{
					if(componentsTags.ContainsKey(aTags[i])){
						List<Base> aNodes = componentsTags[aTags[i]];
						for(int j=0;j<aNodes.Count;j++)
						{
							// The Contains check scans the whole result list each time. This keeps
							// a node that carries several of the requested tags from appearing
							// twice.
							if(!nodes.Contains(aNodes[j])){
								nodes.Add(aNodes[j]);
							}
						}
					}
				}
				return nodes;
			}
			/// <summary>
			/// Collects the component reference keys that parse as unsigned integers. Keys that do
			/// not parse, such as "abc" or "-5", are skipped.
			/// </summary>
			public IList<uint> GetComponentsUIDs()
			{
				IList<uint> uids = new List<uint>();
				foreach (var component in components)
				{
					uint uid = 0;
					if(uint.TryParse(component.Key, out uid))
					{
						// A key of exactly 1010022 is left out of the result.
						if(uid!=1010022u)
						{
							uids.Add(uid);
						}
					}
				}
				return uids;
			}

			private SceneRecorder m_sceneRecorder = new SceneRecorder();
			public ISceneRecorder sceneRecorder
			{ get {
					return m_sceneRecorder;
				}
			}

			/// <summary>
			/// Registers a node under the string returned by GetFullName and writes that name to
			/// the console. A later node with the same full name replaces the earlier one instead
			/// of raising a duplicate-key error.
			/// </summary>
			internal void add_fullname_reference(Base node)
			{
				string sFullname = node.GetFullName();
				Console.WriteLine(sFullname);
				if (m_fullnameToNode.ContainsKey(sFullname))
				{
					m_fullnameToNode[sFullname] = node;
				}
				else
				{
					m_fullnameToNode.Add(sFullname, node);
				}
			}

			/* translation between a fullname and associated node in scene */
			private Dictionary<string,Base> m_fullnameToNode = new Dictionary<string, Base>();
            /// <summary>
            /// Returns null when no node has been registered under the given full name. Init does
            /// not clear this table.
            /// </summary>
            public Base GetNodeByFullName(string fullname)
			{
				Base node = null;
				if(m_fullnameToNode.ContainsKey(fullname))
				{
					node = m_fullnameToNode[fullname];
				}
				return node;
			}

			/// <summary>
			/// Resets the scene to an empty state. Child objects are re-initialised in place rather
			/// than replaced, so references held elsewhere to shell, logoutIcon and the other
			/// children stay valid.
			/// </summary>
			public override void Init ()
			{
				isGuiMapStyle = false;
				isArabic = false;
				locale = "en-US";
				shell.Init();
				logicDataTunnel.Init();
				description = "";
				canvas.Init();
				defaultLocaltion.Init();
				sceneBackgroundImage = null;
				sceneBackgroundImageLetterBox = false;
				sceneBackgroundColor.Init();

				mainBarWidth = tabBarHeight = 0;
				mainBarFontSize = 18;
				isMainBarFlipped = isTabBarFlipped = isBlurred = false;
				barsColors.Init();

				logoutIcon.Init();

				systemBroadcastMessage.Init();

				images.Clear();

				weekTimers.Clear();
				weekTimersCalendars.Clear();
				// The weekly timers are cleared through their collection, at the same point as the
				// two dictionaries that index them.
				timers.DeleteAllTimersWeek();

				components.Clear();
				componentsTags.Clear();
				logicComponents.Clear();
				colorPresets.Clear();
				m_sceneRecorder.Clear();
				// The "My components" folder object is kept; only its children are removed.
				componentsFolder.RemoveAllChildren();
			}
			public override string ToString()
			{
			 	return string.Format("[Scene] type={0},reference={1},name={2}",eType,reference,name);
			}
			/// <summary>
			/// Routes a frame by converting its parameter ID to a string and using that as the key.
			/// For example, parameterID 42 reaches every node under components["42"]. A frame whose
			/// ID has no entry is ignored.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				string parameterid = frame.parameterID.ToString();
				if(components.ContainsKey(parameterid)){
					List<Base> nodes = components[parameterid];
					for(int i=0;i<nodes.Count;i++){
						nodes[i].SetValue(frame);
					}
				}
			}
		}

		public class Group : Base
		{
			public override EType eType { get { return EType.Group; } }
			public Group (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
			}
			public override string ToString()
			{
				// This format has no equals sign after gfxStyle, so the style value is printed
				// directly after the word.
				return string.Format("[Group] type={0},reference={1},name={2},gfxStyle{3}",eType,reference,name,eGfxStyle);
			}
		}

		public class MainBar : Base
		{
			public override EType eType { get { return EType.MainBar; } }
			public MainBar (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
			}
			public override string ToString()
			{
				return string.Format("[MainBar] type={0},reference={1},name={2},gfxStyle{3}",eType,reference,name,eGfxStyle);
			}
		}

		public class TabBar : Base
		{
			public override EType eType { get { return EType.TabBar; } }
			public bool isBackgroundVisible = true;
			public bool isTransparent = true;
			public bool isGesturable = true;
			public ColorByte color = new ColorByte();
			public SourceImage background = new SourceImage();
			public TabBar (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				// Sets the three flags back to true, matching their field defaults.
				isBackgroundVisible = isTransparent = isGesturable = true;
				color.Init();
				background.Init();
			}
			public override string ToString()
			{
				return string.Format("[TabBar] type={0},reference={1},name={2},gfxStyle{3}",eType,reference,name,eGfxStyle);
			}
		}

		public class Unknown : Base
		{
			public override EType eType { get { return EType.Unknown; } }
			public Unknown (Scene scene) : base(scene){}
			public override string ToString()
			{
			 	return string.Format("[Unknown] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

		public class Label : Base
		{
			public override EType eType { get { return EType.Label; } }
			private List<TextFormat> _textFormat = new List<TextFormat>();
			
			public Label (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
			}
			public override string ToString()
			{
			 	return string.Format("[Label] type={0},reference={1},name={2}",eType,reference,name);
			}

			/// <summary>
			/// Starts from opaque black (r=0, g=0, b=0, a=255). The colour of the first icon
			/// replaces it only when at least one icon exists and that icon has enableColors set.
			/// </summary>
			public ColorByte GetColor()
			{
				ColorByte c = new ColorByte() {r = (byte)0,g = (byte)0,b = (byte)0,a = (byte)255};
				if(icons.Count>0)
				{
					if(icons[0].enableColors)
					{
						c = icons[0].color;
					}
				}
				return c;
			}
			
			public List<TextFormat> TextFormat
			{
				get
				{
					return _textFormat;
				}
				
				set
				{
					_textFormat = value;
				}
			}
		}

		public class Image : Base
		{
			public override EType eType { get { return EType.Image; } }
			public SourceImage image = new SourceImage();
			public Image (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				image.Init();
			}
			public override string ToString()
			{
			 	return string.Format("[Image] type={0},reference={1},name={2}",eType,reference,name);
			}
			/// <summary>
			/// Uses the same rule as Label.GetColor: opaque black unless the first icon exists and
			/// has enableColors set.
			/// </summary>
			public ColorByte GetColor()
			{
				ColorByte c = new ColorByte() {r = (byte)0,g = (byte)0,b = (byte)0,a = (byte)255};
				if(icons.Count>0)
				{
					if(icons[0].enableColors)
					{
						c = icons[0].color;
					}
				}
				return c;
			}
		}

		public class Browser : Base
		{
			public override EType eType { get { return EType.Browser; } }
			public string url = "";
			public Browser (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				url = "";
			}
			public override string ToString()
			{
			 	return string.Format("[Browser] type={0},reference={1},name={2}",eType,reference,name);
			}
		}

		/// <summary>
		/// Carries a system message together with its priority level. Both values are read-only
		/// from outside and change only through Init or an incoming frame.
		/// </summary>
		public class BroadcastMessage : Base
		{
			public override EType eType { get { return EType.BroadcastMessage; } }
			private EPriorityLevel m_ePriority = EPriorityLevel.Level_Info;
			public EPriorityLevel ePriority { get {return m_ePriority;} }
			private string m_message = "";
			public string message { get { return m_message;} }

			public BroadcastMessage (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				m_ePriority = EPriorityLevel.Level_Info;
				m_message = "";
			}
			public override string ToString()
			{
			 	return string.Format("[BroadcastMessage] type={0},reference={1},name={2}",eType,reference,name);
			}

			/// <summary>
			/// Does not call base.SetValue. A frame whose scope is Physical or Response clears the
			/// waiting flag. Only a CharString frame is parsed as XML.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.CharString)
				{
					// The XML parse happens before the try block, so an exception thrown by the
					// parse itself is not caught here.
					XmlDocument doc = syvelinXml.Parse( frame.GetAsString() );
					try{
						if(doc!=null){
							XmlNode node = doc.FirstChild;
							if(node!=null)
							{
								// The level attribute of the first node must be an integer string.
								// int.Parse throws on anything else, and the catch below then logs
								// the error. The priority is assigned before the message is read,
								// so a failure while reading the message leaves the new priority
								// with the old message. The callback fires only after both fields
								// are assigned.
								m_ePriority = (EPriorityLevel)(int.Parse(syvelinXml.GetAttributeValue(node,"level")));
								m_message = syvelinXml.GetNodeValue(node.FirstChild);
								if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
							}
						}
					}
					catch(Exception oex)
					{
						Console.WriteLine(oex);
					}
					doc = null;
				}
			}
		}

		public class Switch : Base
		{
			public override EType eType { get { return EType.Switch; } }
			public bool reversed = false;
			public ESwitchMode switchMode = ESwitchMode.Normal;
			private byte m_value = 0;
			public Switch (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				reversed = false;
				m_value = 0;
			}
			/// <summary>
			/// Copies the base state, then the mode and the reversed flag, and then goes through
			/// SetValue(byte). That means a copied value that differs from this node's value, or
			/// any copy while withoutCache is set, marks this node as waiting and fires the Model
			/// callback.
			/// </summary>
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				Switch nSwitch = node as Switch;
				if(nSwitch!=null)
				{
					this.switchMode = nSwitch.switchMode;
					this.reversed = nSwitch.reversed;
					SetValue(nSwitch.value);
				}
			}
			/// <summary>
			/// After Init the clone's value is 0. Cloning a Switch whose value is 1 therefore sets
			/// m_isWaitingResponse to true on the clone, fires its callback and records an entry if
			/// recording is on. Cloning a Switch whose value is 0 does none of this unless
			/// withoutCache is set.
			/// </summary>
			public override Base Clone()
			{
				Switch s = new Switch(scene);
				s.Init();
				s.CopyFrom(this);
				return(s);
			}
			public override string ToString()
			{
			 	return string.Format("[Switch] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			/// <summary>
			/// Lower-cases the input, then matches it against the spellings for the current value.
			/// For value 0 the matches are "0", "false" and "off"; for value 1 they are "1", "true"
			/// and "on", so "ON" matches when the value is 1. Any value other than 0 or 1 never
			/// matches. strCompare must not be null.
			/// </summary>
			public override bool HasValueEqualTo (string strCompare)
			{
				bool isEqual = false;
				string value = strCompare.ToLower();
				switch(m_value)
				{
					case 0 : if(value=="0" || value=="false" ||  value=="off"){isEqual = true;} break;
					case 1 : if(value=="1" || value=="true"  ||  value=="on" ){isEqual = true;} break;
				}
				return isEqual;
			}

			public byte value { get { return m_value; } }
			/// <summary>
			/// Applies a value that arrived in a frame. The value is stored and the Eve callback
			/// fires for every UChar frame, even when the value is unchanged. Frames of any other
			/// value type are ignored apart from the scope check.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.UChar)
				{
					m_value = frame.GetAsUChar();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			/// <summary>
			/// Changes the value locally only when it differs from the current one, or when
			/// withoutCache is set. It then marks the node as waiting for a response, fires the
			/// Model callback and, while the scene recorder is recording, adds the reference with
			/// the value written in decimal.
			/// </summary>
			public void SetValue(byte value)
			{
				if(m_value!=value || withoutCache)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
					if(scene.sceneRecorder!=null){
						if(scene.sceneRecorder.isRecording){
							scene.sceneRecorder.Add(reference,m_value.ToString(), false);
						}
					}
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		public class Pulse : Base
		{
			public override EType eType { get { return EType.Pulse; } }
			public bool reversed = false;
			private byte m_value = 0;
			public Pulse (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				reversed = false;
				m_value = 0;
			}
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				Pulse nSwitch = node as Pulse;
				if(nSwitch!=null)
				{
					this.reversed = nSwitch.reversed;
					SetValue(nSwitch.value);
				}
			}
			public override Base Clone()
			{
				Pulse s = new Pulse(scene);
				s.Init();
				s.CopyFrom(this);
				return(s);
			}
			public override string ToString()
			{
			 	return string.Format("[Pulse] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			public override bool HasValueEqualTo (string strCompare)
			{
				bool isEqual = false;
				string value = strCompare.ToLower();
				switch(m_value)
				{
					case 0 : if(value=="0" || value=="false" ||  value=="off"){isEqual = true;} break;
					case 1 : if(value=="1" || value=="true"  ||  value=="on" ){isEqual = true;} break;
				}
				return isEqual;
			}

			public byte value { get { return m_value; } }
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.UChar)
				{
					m_value = frame.GetAsUChar();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			/// <summary>
			/// Unlike Switch, this overload does not check withoutCache, so setting the current
			/// value again does nothing.
			/// </summary>
			public void SetValue(byte value)
			{
				if(m_value!=value)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
					if(scene.sceneRecorder!=null){
						if(scene.sceneRecorder.isRecording){
							scene.sceneRecorder.Add(reference,m_value.ToString(), false);
						}
					}
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		public class Lock : Base
		{
			public override EType eType { get { return EType.Lock; } }
			public bool reversed = false;
			public string password = "";
			public TextEntry dynamicPassword = null;
			public ELockPasswordRequest passwordRequest = ELockPasswordRequest.Unknown;
			private byte m_value = 0;
			public Lock (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				reversed = false;
				password = "";
				passwordRequest = ELockPasswordRequest.Unknown;
				m_value = 0;
				dynamicPassword = null;
			}
			/// <summary>
			/// The value is copied through SetValue before dynamicPassword is assigned. A callback
			/// fired by SetValue therefore still sees the dynamicPassword this node held before the
			/// copy, which is null right after Init. The TextEntry reference is shared with the
			/// source, not duplicated.
			/// </summary>
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				Lock nswitch = node as Lock;
				if(nswitch!=null)
				{
					this.reversed = nswitch.reversed;
					this.password = nswitch.password;
					this.passwordRequest = nswitch.passwordRequest;
					SetValue(nswitch.value);
					this.dynamicPassword = nswitch.dynamicPassword;
				}
			}
			public override Base Clone()
			{
				Lock s = new Lock(scene);
				s.Init();
				s.CopyFrom(this);
				return(s);
			}
			public override string ToString()
			{
			 	return string.Format("[Lock] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			public override bool HasValueEqualTo (string strCompare)
			{
				bool isEqual = false;
				string value = strCompare.ToLower();
				switch(m_value)
				{
					case 0 : if(value=="0" || value=="false" ||  value=="off"){isEqual = true;} break;
					case 1 : if(value=="1" || value=="true"  ||  value=="on" ){isEqual = true;} break;
				}
				return isEqual;
			}

			public byte value { get { return m_value; } }
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.UChar)
				{
					m_value = frame.GetAsUChar();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			public void SetValue(byte value)
			{
				if(m_value!=value)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
					if(scene.sceneRecorder!=null){
						if(scene.sceneRecorder.isRecording){
							scene.sceneRecorder.Add(reference,m_value.ToString(), false);
						}
					}
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		public class Shutter : Base
		{
			public override EType eType { get { return EType.Shutter; } }
			private EShutterValue m_value = EShutterValue.Stop;
			public Shutter (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				m_value = EShutterValue.Stop;
			}
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				Shutter nsh = node as Shutter;
				if(nsh!=null)
				{
					SetValue(nsh.value);
				}
			}
			public override Base Clone()
			{
				Shutter s = new Shutter(scene);
				s.Init();
				s.CopyFrom(this);
				return(s);
			}
			public override string ToString()
			{
			 	return string.Format("[Shutter] type={0},reference={1},name={2}",eType,reference,name);
			}

			public EShutterValue value { get { return m_value; } }
			/// <summary>
			/// Every UChar byte is cast to EShutterValue without a range check, so a byte that
			/// matches no named member is stored as a plain number.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.UChar)
				{
					m_value = (EShutterValue)frame.GetAsUChar();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			/// <summary>
			/// Like Switch, this overload also runs when withoutCache is set. The recorder receives
			/// the numeric value of the enum rather than its name.
			/// </summary>
			public void SetValue(EShutterValue value)
			{
				if(m_value!=value || withoutCache)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
					if(scene.sceneRecorder!=null){
						if(scene.sceneRecorder.isRecording){
							scene.sceneRecorder.Add(reference,((int)m_value).ToString(), false);
						}
					}
				}
			}
			/// <summary>
			/// Writes the numeric value of the enum, for example "0" rather than the member name,
			/// which matches what the recorder stores.
			/// </summary>
			public override string ValueToString()
			{
				return ((int)m_value).ToString();
			}
		}

		public class Combo : Base
		{
			public override EType eType { get { return EType.Combo; } }
			public List<string> descriptions = new List<string>();
			public bool onlyView = false;
			private byte m_value = 0;
			public Combo (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				m_value = 0;
			}
			/// <summary>
			/// The descriptions list is assigned by reference, so the source and this node then
			/// share one list, and editing one edits the other.
			/// </summary>
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				Combo nswitch = node as Combo;
				if(nswitch!=null)
				{
					this.descriptions = nswitch.descriptions;
					this.onlyView = nswitch.onlyView;
					SetValue(nswitch.value);
				}
			}
			public override Base Clone()
			{
				Combo s = new Combo(scene);
				s.Init();
				s.CopyFrom(this);
				return(s);
			}
			public override string ToString()
			{
			 	return string.Format("[Combo] type={0},reference={1},name={2}",eType,reference,name);
			}

			public byte value { get { return m_value; } }
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.UChar)
				{
					m_value = frame.GetAsUChar();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			public void SetValue(byte value)
			{
				if(m_value!=value)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
					if(scene.sceneRecorder!=null){
						if(scene.sceneRecorder.isRecording){
							scene.sceneRecorder.Add(reference,m_value.ToString(), false);
						}
					}
				}
			}
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		public class Info : Base
		{
			public override EType eType { get { return EType.Info; } }
			private List<TextFormat> _textFormat = new List<TextFormat>();
			
			private string m_value = "";
			public Info (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				m_value = "";
			}
			public override string ToString()
			{
			 	return string.Format("[Info] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			/// <summary>
			/// The comparison ignores case in ordinal terms, so the lower-casing step does not
			/// change the result. The match is against the whole stored string, for example "Ready"
			/// equals "READY". strCompare must not be null.
			/// </summary>
			public override bool HasValueEqualTo (string strCompare)
			{
				bool isEqual = false;
				string value = strCompare.ToLower();
				isEqual = string.Equals(m_value, value, StringComparison.OrdinalIgnoreCase);
				return isEqual;
			}
			public string value { get { return m_value; } }
			public ColorByte GetColor()
			{
				ColorByte c = new ColorByte() {r = (byte)0,g = (byte)0,b = (byte)0,a = (byte)255};
				if(icons.Count>0)
				{
					if(icons[0].enableColors)
					{
						c = icons[0].color;
					}
				}
				return c;
			}
			
			public List<TextFormat> TextFormat
			{
				get
				{
					return _textFormat;
				}
				
				set
				{
					_textFormat = value;
				}
			}

			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				// Only CharString frames replace the text. The Eve callback fires for each such
				// frame whether or not the text changed.
				if(frame.typeValue == EValue.CharString)
				{
					m_value = frame.GetAsString();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			/// <summary>
			/// Changes the text locally when it differs, marks the node as waiting and fires the
			/// Model callback. Unlike Switch, this overload adds nothing to the scene recorder.
			/// </summary>
			public void SetValue(string value)
			{
				if(m_value!=value)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
				}
			}
			public override string ValueToString()
			{
				// Calling ToString on the stored string returns the same text, so this throws only
				// if the value has been set to null.
				return m_value.ToString();
			}
		}

		public class InfoColor : Base
		{
			public override EType eType { get { return EType.InfoColor; } }
			public ColorByte color0 = new ColorByte();
			public ColorByte color1 = new ColorByte();
			private byte m_value = 0;
			public InfoColor (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				color0.Init();
				color1.Init();
				m_value = 0;
			}
			public override string ToString()
			{
			 	return string.Format("[InfoColor] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			public override bool HasValueEqualTo (string strCompare)
			{
				bool isEqual = false;
				string value = strCompare.ToLower();
				switch(m_value)
				{
					case 0 : if(value=="0" || value=="false" ||  value=="off"){isEqual = true;} break;
					case 1 : if(value=="1" || value=="true"  ||  value=="on" ){isEqual = true;} break;
				}
				return isEqual;
			}

			public byte value { get { return m_value; } }
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				if(frame.scope == EProtocolDataFrameScope.Physical || frame.scope == EProtocolDataFrameScope.Response)
				{
					m_isWaitingResponse = false;
				}
				if(frame.typeValue == EValue.UChar)
				{
					m_value = frame.GetAsUChar();
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Eve);
				}
			}
			/// <summary>
			/// Marks the node as waiting and fires the Model callback only when the value differs
			/// from the current one. Nothing is recorded.
			/// </summary>
			public void SetValue(byte value)
			{
				if(m_value!=value)
				{
					m_value = value;
					m_isWaitingResponse = true;
					if(m_onValueChangeCallback!=null) m_onValueChangeCallback(this,EChanger.Model);
				}
			}
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}

		public partial class InfoText : Base
		{
			public override EType eType { get { return EType.InfoText; } }
			public ColorByte color0 = new ColorByte();
			public ColorByte color1 = new ColorByte();
			public string text0 = "";
			public string text1 = "";
			private byte m_value = 0;
			public InfoText (Scene scene) : base(scene){}
			public override void Init ()
			{
				base.Init ();
				color0.Init();
				color1.Init();
				text0 = "";
				text1 = "";
				m_value = 0;
			}
			public override string ToString()
			{
			 	return string.Format("[InfoText] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			/// <summary>
			/// Uses the same matching as Switch: value 0 accepts "0", "false" or "off", value 1
			/// accepts "1", "true" or "on", and any other value never matches.
			/// </summary>
			public override bool HasValueEqualTo (string strCompare)
			{
				bool isEqual = false;
				string value = strCompare.ToLower();
				switch(m_value)
				{
					case 0 : if(value=="0" || value=="false" ||  value=="off"){isEqual = true;} break;
					case 1 : if(value=="1" || value=="true"  ||  value=="on" ){isEqual = true;} break;
				}
				return isEqual;
			}

			public byte value { get { return m_value; } }
		}
	}
}
