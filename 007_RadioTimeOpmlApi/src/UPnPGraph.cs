/*
 * Builds an in-memory graph of UPnP devices from a JSON array, and writes that same JSON shape
 * from a flat device list. UPnPGraph.Init parses the array with fastJSON. It turns each complete
 * device entry into a nested UPnPDevice that holds one UPnPMethodBase subclass per recognised
 * method name, and attaches that device under a Tree root, which GetDevicesByType later filters.
 * The top-level UPnPDevice class goes the other way: its ToString writes one device object with
 * the model descriptor passed through EncodeBase64, and UPnPDeviceListToJSON joins those objects
 * into an array that Init can read back, as Test does. The icon, model, method-argument and item
 * classes hold values set in their constructors.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.ComponentModel.Composition;
using System.Security.Policy;
using Newtonsoft.Json;

using GarvoTix;
using EVE;

using syvelin;
using fastJSON;

/************************************************************************************************************
 class UPnPGraph
************************************************************************************************************/
public class UPnPGraph
{
	// EUPnPDeviceType
	public enum EUPnPDeviceType : int
	{
		/// <summary>
		/// Unknown is the value a new device starts with, and Init also falls back to it for any
		/// device_type string other than player or server.
		/// </summary>
		Server  = 0,
		Player  = 1,
		Unknown = 2
	};

	/// <summary>
	/// Base for nodes kept under the graph's Tree root; subclasses override eType so callers can
	/// tell node kinds apart by value.
	/// </summary>
	public class UPnPBase : Tree
	{
		public virtual EUPnPType		eType	{ get { return EUPnPType.Base; } }

		public virtual void Init() {}
	};

	/************************************************************************************************************
		class UPnPDevice
	************************************************************************************************************/
	public class UPnPDevice : UPnPBase
	{
		/// <summary>
		/// Device node created by UPnPGraph.Init for each complete entry in the input array and
		/// added as a child of the root.
		/// </summary>
		public override EUPnPType		eType	{ get { return EUPnPType.Device; } }
		
		/// <summary>
		/// Init never assigns this, so devices built from JSON keep the empty list created by the
		/// field initializer.
		/// </summary>
		public List<UPnPIconModel>		icons
		{
			get		{ return _icons; }
			set		{ _icons = value; }		
		}
		public UPnPDeviceModelDescriptor	model
		{
			get		{ return _model; }
			set		{ _model = value;}
		}
		public EUPnPDeviceType			deviceType
		{
			get		{ return _device_type;}
			set		{ _device_type = value; }
		}
		public List<UPnPMethodBase>		methods
		{
			get		{ return _methods; }
			set		{ _methods = value; }
		}
		public string					name
		{
			get		{ return _name; }
			set		{ _name = value; }
		}
		public string					ip
		{
			get		{ return _ip; }
			set		{ _ip = value; }
		}
		public string					udn
		{
			get		{ return _udn; }
			set		{ _udn = value; }
		}

		// private / protected
		List<UPnPIconModel>				_icons = new List<UPnPIconModel>();
		/// <summary>
		/// Init replaces this default with null when the model string is missing, does not parse,
		/// or lacks a required key, so code reading model on a parsed device has to allow for null.
		/// </summary>
		UPnPDeviceModelDescriptor		_model = new UPnPDeviceModelDescriptor("");
		EUPnPDeviceType					_device_type = EUPnPDeviceType.Unknown;
		/// <summary>
		/// Filled by Init in the order the method names appear in the JSON; a repeated name adds a
		/// second object of the same type.
		/// </summary>
		List<UPnPMethodBase>			_methods = new List<UPnPMethodBase>();
		string							_name = "";
		string							_ip = "";
		/// <summary>
		/// Browse and Play pass this value to the message helpers to address the device, so an
		/// empty udn reaches them unchanged.
		/// </summary>
		string							_udn = "";

		//
		public override void Init()
		{
			base.Init();
		}

		/// <summary>
		/// Linear scan that returns the first method whose eType equals methodType, or null if none
		/// matches; with duplicates, the earliest one added wins, e.g. looking up Play on a device
		/// whose list is [Browse, Play, Play] returns the object at index 1.
		/// </summary>
		public UPnPMethodBase GetMethodByType(EUPnPType methodType)
		{
			UPnPMethodBase method = null;

			foreach (UPnPMethodBase m in _methods)
			{
				if (m.eType == methodType)
				{
					return m;
				}
			}

			return method;
		}
	}

	/************************************************************************************************************
		class UPnPMethodBase
	************************************************************************************************************/
	public class UPnPMethodBase
	{
		/// <summary>
		/// Base value; each command subclass overrides it, and GetMethodByType relies on this to
		/// find a command without casting.
		/// </summary>
		public virtual EUPnPType	eType	{ get { return EUPnPType.MethodBase; } }
		/// <summary>
		/// Init sets this straight after creating each method and before adding it to the device,
		/// so Execute on a parsed method can reach the owning device's udn.
		/// </summary>
		public UPnPDevice			parentDevice = null;

		//
		public virtual void Init() {}
		/// <summary>
		/// Default result is a new, empty dictionary; Browse and Play are the only classes here
		/// that override it, so every other command returns an empty result from Execute.
		/// </summary>
		public virtual Dictionary<string, string> Execute(Dictionary<string, string> parameters)
		{
			return new Dictionary<string, string>();
		}
	}

	/************************************************************************************************************
		class UPnPBrowse
	************************************************************************************************************/
	public class UPnPBrowse : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Browse; } }

		//
		public override void Init()
		{
			base.Init();
		}

		public override Dictionary<string, string> Execute(Dictionary<string, string> parameters)
		{
            // All three checks must pass: a parent device, a non-null parameter map, and an "id"
            // entry; if any is missing, the method returns an empty dictionary rather than
            // throwing.
            if (parentDevice != null && parameters != null && parameters.ContainsKey("id"))
            {
				// Browse arguments are built from the device udn plus the caller's id, then handed
				// to GetParameters with the Browse command; whatever that returns goes back to the
				// caller unchanged.
				return msUPnPMessage.GetParameters(EmsUPnPCommand.Browse, msUPnPMessage.CreateBrowseParameters(parentDevice.udn, parameters["id"]));
            }
            else
            {
				// An empty dictionary here means the request could not be formed, not that the
				// browse returned nothing.
				return new Dictionary<string, string>();
            }
		}
	}

	/************************************************************************************************************
		class UPnPPlay
	************************************************************************************************************/
	public class UPnPPlay : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Play; } }

		//
		public override void Init()
		{
			base.Init();
		}

		public override Dictionary<string, string> Execute(Dictionary<string, string> parameters)
		{
			// Play needs only the parent device; the parameters argument is ignored, so passing
			// null is fine here.
			if (parentDevice != null)
            {
				// Play arguments come from the device udn alone, wrapped by GetParameters under
				// the Play command.
				return msUPnPMessage.GetParameters(EmsUPnPCommand.Play, msUPnPMessage.CreatePlayParameters(parentDevice.udn));
            }
			else
            {
				return new Dictionary<string, string>();
			}
		}
	}

	/************************************************************************************************************
		class UPnPPause
	************************************************************************************************************/
	public class UPnPPause : UPnPMethodBase
	{
		/// <summary>
		/// This command, like each of the command classes that follow it, only reports its eType
		/// and inherits Execute, so calling Execute on it yields an empty dictionary.
		/// </summary>
		public override EUPnPType	eType	{ get { return EUPnPType.Pause; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPStop
	************************************************************************************************************/
	public class UPnPStop : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Stop; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPNextTrack
	************************************************************************************************************/
	public class UPnPNextTrack : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.NextTrack; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreviousTrack
	************************************************************************************************************/
	public class UPnPPreviousTrack : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PreviousTrack; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPVolume
	************************************************************************************************************/
	public class UPnPVolume : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Volume; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPMute
	************************************************************************************************************/
	public class UPnPMute : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Mute; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPThumbsUp
	************************************************************************************************************/
	public class UPnPThumbsUp : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.ThumbsUp; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPThumbsDown
	************************************************************************************************************/
	public class UPnPThumbsDown : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.ThumbsDown; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPBookmark
	************************************************************************************************************/
	public class UPnPBookmark : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Bookmark; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPower
	************************************************************************************************************/
	public class UPnPPower : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Power; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPVolumeUp
	************************************************************************************************************/
	public class UPnPVolumeUp : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.VolumeUp; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPVolumeDown
	************************************************************************************************************/
	public class UPnPVolumeDown : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.VolumeDown; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreset1
	************************************************************************************************************/
	public class UPnPPreset1 : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Preset1; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreset2
	************************************************************************************************************/
	public class UPnPPreset2 : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Preset2; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreset3
	************************************************************************************************************/
	public class UPnPPreset3 : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Preset3; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreset4
	************************************************************************************************************/
	public class UPnPPreset4 : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Preset4; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreset5
	************************************************************************************************************/
	public class UPnPPreset5 : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Preset5; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPreset6
	************************************************************************************************************/
	public class UPnPPreset6 : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.Preset6; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPAuxInput
	************************************************************************************************************/
	public class UPnPAuxInput : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.AuxInput; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}


	/************************************************************************************************************
		class UPnPShuffleOn
	************************************************************************************************************/
	public class UPnPShuffleOn : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.ShuffleOn; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPShuffleOff
	************************************************************************************************************/
	public class UPnPShuffleOff : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.ShuffleOff; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPRepeatOff
	************************************************************************************************************/
	public class UPnPRepeatOff : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.RepeatOff; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPRepeatOne
	************************************************************************************************************/
	public class UPnPRepeatOne : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.RepeatOne; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPRepeatAll
	************************************************************************************************************/
	public class UPnPRepeatAll : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.RepeatAll; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayPause
	************************************************************************************************************/
	public class UPnPPlayPause : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayPause; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPAddFavorite
	************************************************************************************************************/
	public class UPnPAddFavorite : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.AddFavorite; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPRemoveFavorite
	************************************************************************************************************/
	public class UPnPRemoveFavorite : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.RemoveFavorite; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayModeNormal
	************************************************************************************************************/
	public class UPnPPlayModeNormal : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayModeNormal; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayModeRepeatAll
	************************************************************************************************************/
	public class UPnPPlayModeRepeatAll : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayModeRepeatAll; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayModeRepeatOne
	************************************************************************************************************/
	public class UPnPPlayModeRepeatOne : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayModeRepeatOne; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayModeShuffleNoRepeat
	************************************************************************************************************/
	public class UPnPPlayModeShuffleNoRepeat : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayModeShuffleNoRepeat; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayModeShuffle
	************************************************************************************************************/
	public class UPnPPlayModeShuffle : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayModeShuffle; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayModeShuffleRepeatOne
	************************************************************************************************************/
	public class UPnPPlayModeShuffleRepeatOne : UPnPMethodBase
	{
		public override EUPnPType	eType	{ get { return EUPnPType.PlayModeShuffleRepeatOne; } }
		
		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPPlayUrl
	************************************************************************************************************/
	public class UPnPPlayUrl : UPnPMethodBase
	{
		/// <summary>
		/// The name suggests a URL argument, but this class has no Execute override, so the
		/// parameters passed to it are not read.
		/// </summary>
		public override EUPnPType	eType	{ get { return EUPnPType.PlayUrl; } }

		//
		public override void Init()
		{
			base.Init();
		}
	}

	/************************************************************************************************************
		class UPnPGraph
	************************************************************************************************************/
	public Tree	root { get { return m_root; } }

	/************************************************************************************************************
		UPnPGraph functions
	************************************************************************************************************/
	public void Init(string json)
	{
		// A null or empty string returns before the root is cleared, so devices from an earlier
		// Init stay in place.
		if (string.IsNullOrEmpty(json)) { return; }

		// The as-cast gives null when the top-level JSON value is not an array.
		List<object> array = fastJSON.JSON.Parse(json) as List<object>;
		// The root is cleared before the rebuild, so a second Init replaces the device set instead
		// of appending to it.
		m_root.RemoveAllChildren();

		// Each array element is cast to a string-keyed dictionary, which is the object shape
		// UPnPDevice.ToString writes.
		foreach (Dictionary<string,object> dev in array)
		{
            if (dev != null)
            {       
				// All seven keys must be present or the entry is skipped without a message;
				// "icons" is required here even though the loop below does not read it.
				if (dev.ContainsKey("name") && dev.ContainsKey("ip") && dev.ContainsKey("udn") && dev.ContainsKey("icons") && dev.ContainsKey("model") && dev.ContainsKey("device_type") && dev.ContainsKey("methods"))
				{
					UPnPDevice udev = new UPnPDevice();

					// Values are taken with ToString, so non-string JSON values such as numbers
					// are accepted as their text form.
					udev.name = dev["name"].ToString();
					udev.udn = dev["udn"].ToString();
					udev.ip = dev["ip"].ToString();

					// mdm stays null unless every following step succeeds, and that null is what
					// ends up in udev.model.
					UPnPDeviceModelDescriptor mdm = null;
					// The model field holds a string encoded by EncodeBase64 in
					// UPnPDevice.ToString; it is decoded here first and then parsed as its own
					// JSON object.
					string modelB64 = LogicDataTunnelProtocol.DecodeBase64(dev["model"].ToString());
					if (!string.IsNullOrEmpty(modelB64))
                    {
						Dictionary<string, object> model = fastJSON.JSON.Parse(modelB64) as Dictionary<string,object>;
                        if (model != null)
                        {       
						    // name, number and webURL must all be present; if any is missing, no
						    // descriptor is built.
						    if (model.ContainsKey("name") && model.ContainsKey("number") && model.ContainsKey("webURL"))
                            {
								mdm = new UPnPDeviceModelDescriptor(model["name"].ToString(), model["number"].ToString(), model["webURL"].ToString());
                            }
                        }
                    }
					// This assignment overwrites the descriptor created by the field initializer,
					// even when mdm is null.
					udev.model = mdm;

					string dtype = dev["device_type"].ToString();
					// The type is matched after lowercasing, so "Player" and "PLAYER" both map to
					// Player, while a value such as "renderer" falls to Unknown.
					switch (dtype.ToLower()) {
					case "player":
						udev.deviceType = EUPnPDeviceType.Player;
						break;

					case "server":
						udev.deviceType = EUPnPDeviceType.Server;
						break;

					default:
						udev.deviceType = EUPnPDeviceType.Unknown;
						break;
					}

					// The methods value is expected to be a JSON array of objects, each with a
					// "name" key.
					List<object> methods = dev["methods"] as List<object>;
					foreach (Dictionary<string,object> m in methods)
                    {
						string name = m["name"].ToString();
						// Names are lowercased before matching. A name with no case label falls
						// through the switch without a default, so it adds nothing and is ignored
						// without a message.
						switch (name.ToLower()) {
						// Every case follows the same pattern: create the command object, point
						// parentDevice at the device being built, then append it to that device's
						// methods list.
						case "play":
							UPnPPlay play = new UPnPPlay();
							play.parentDevice = udev;
							udev.methods.Add(play);
							break;

						case "browse":
							UPnPBrowse browse = new UPnPBrowse();
							browse.parentDevice = udev;
							udev.methods.Add(browse);
							break;

						case "pause":
							UPnPPause pause = new UPnPPause();
							pause.parentDevice = udev;
							udev.methods.Add(pause);
							break;

						case "stop":
							UPnPStop stop = new UPnPStop();
							stop.parentDevice = udev;
							udev.methods.Add(stop);
							break;

						case "nexttrack":
							UPnPNextTrack nextTrack = new UPnPNextTrack();
							nextTrack.parentDevice = udev;
							udev.methods.Add(nextTrack);
							break;

						case "previoustrack":
							UPnPPreviousTrack previousTrack = new UPnPPreviousTrack();
							previousTrack.parentDevice = udev;
							udev.methods.Add(previousTrack);
							break;

						case "volume":
							UPnPVolume volume = new UPnPVolume();
							volume.parentDevice = udev;
							udev.methods.Add(volume);
							break;

						case "mute":
							UPnPMute mute = new UPnPMute();
							mute.parentDevice = udev;
							udev.methods.Add(mute);
							break;

						case "thumbsup":
							UPnPThumbsUp thumbsUp = new UPnPThumbsUp();
							thumbsUp.parentDevice = udev;
							udev.methods.Add(thumbsUp);
							break;

						case "thumbsdown":
							UPnPThumbsDown thumbsDown = new UPnPThumbsDown();
							thumbsDown.parentDevice = udev;
							udev.methods.Add(thumbsDown);
							break;

						case "bookmark":
							UPnPBookmark bookmark = new UPnPBookmark();
							bookmark.parentDevice = udev;
							udev.methods.Add(bookmark);
							break;

						case "power":
							UPnPPower power = new UPnPPower();
							power.parentDevice = udev;
							udev.methods.Add(power);
							break;

						case "volumeup":
							UPnPVolumeUp volumeUp = new UPnPVolumeUp();
							volumeUp.parentDevice = udev;
							udev.methods.Add(volumeUp);
							break;

						case "volumedown":
							UPnPVolumeDown volumeDown = new UPnPVolumeDown();
							volumeDown.parentDevice = udev;
							udev.methods.Add(volumeDown);
							break;

						case "preset1":
							UPnPPreset1 preset1 = new UPnPPreset1();
							preset1.parentDevice = udev;
							udev.methods.Add(preset1);
							break;

						case "preset2":
							UPnPPreset2 preset2 = new UPnPPreset2();
							preset2.parentDevice = udev;
							udev.methods.Add(preset2);
							break;

						case "preset3":
							UPnPPreset3 preset3 = new UPnPPreset3();
							preset3.parentDevice = udev;
							udev.methods.Add(preset3);
							break;

						case "preset4":
							UPnPPreset4 preset4 = new UPnPPreset4();
							preset4.parentDevice = udev;
							udev.methods.Add(preset4);
							break;

						case "preset5":
							UPnPPreset5 preset5 = new UPnPPreset5();
							preset5.parentDevice = udev;
							udev.methods.Add(preset5);
							break;

						case "preset6":
							UPnPPreset6 preset6 = new UPnPPreset6();
							preset6.parentDevice = udev;
							udev.methods.Add(preset6);
							break;

						case "auxinput":
							UPnPAuxInput auxInput = new UPnPAuxInput();
							auxInput.parentDevice = udev;
							udev.methods.Add(auxInput);
							break;

						case "shuffleoff":
							UPnPShuffleOff shuffleOff = new UPnPShuffleOff();
							shuffleOff.parentDevice = udev;
							udev.methods.Add(shuffleOff);
							break;

						case "shuffleon":
							UPnPShuffleOn shuffleOn = new UPnPShuffleOn();
							shuffleOn.parentDevice = udev;
							udev.methods.Add(shuffleOn);
							break;

						case "repeatoff":
							UPnPRepeatOff repeatOff = new UPnPRepeatOff();
							repeatOff.parentDevice = udev;
							udev.methods.Add(repeatOff);
							break;

						case "repeatone":
							UPnPRepeatOne repeatOne = new UPnPRepeatOne();
							repeatOne.parentDevice = udev;
							udev.methods.Add(repeatOne);
							break;

						case "repeatall":
							UPnPRepeatAll repeatAll = new UPnPRepeatAll();
							repeatAll.parentDevice = udev;
							udev.methods.Add(repeatAll);
							break;

						case "playpause":
							UPnPPlayPause playPause = new UPnPPlayPause();
							playPause.parentDevice = udev;
							udev.methods.Add(playPause);
							break;

						case "addfavorite":
							UPnPAddFavorite addFav = new UPnPAddFavorite();
							addFav.parentDevice = udev;
							udev.methods.Add(addFav);
							break;

						case "removefavorite":
							UPnPRemoveFavorite rmvFav = new UPnPRemoveFavorite();
							rmvFav.parentDevice = udev;
							udev.methods.Add(rmvFav);
							break;

						case "playmodenormal":
							UPnPPlayModeNormal pmn = new UPnPPlayModeNormal();
							pmn.parentDevice = udev;
							udev.methods.Add(pmn);
							break;

						case "playmoderepeatall":
							UPnPPlayModeRepeatAll pmra = new UPnPPlayModeRepeatAll();
							pmra.parentDevice = udev;
							udev.methods.Add(pmra);
							break;

						case "playmoderepeatone":
							UPnPPlayModeRepeatOne pmro = new UPnPPlayModeRepeatOne();
							pmro.parentDevice = udev;
							udev.methods.Add(pmro);
							break;

						case "playmodeshufflenorepeat":
							UPnPPlayModeShuffleNoRepeat pmsnr = new UPnPPlayModeShuffleNoRepeat();
							pmsnr.parentDevice = udev;
							udev.methods.Add(pmsnr);
							break;

						case "playmodeshuffle":
							UPnPPlayModeShuffle pms = new UPnPPlayModeShuffle();
							pms.parentDevice = udev;
							udev.methods.Add(pms);
							break;

						case "playmodeshufflerepeatone":
							UPnPPlayModeShuffleRepeatOne pmsro = new UPnPPlayModeShuffleRepeatOne();
							pmsro.parentDevice = udev;
							udev.methods.Add(pmsro);
							break;

						case "playurl":
							UPnPPlayUrl playUrl = new UPnPPlayUrl();
							playUrl.parentDevice = udev;
							udev.methods.Add(playUrl);
							break;
						}
					}

					
					// The device joins the root only after its fields and methods are set, so
					// GetDevicesByType never sees a half-filled device.
					m_root.AddChild(udev);
				}
			}
		}
	}

	/// <summary>
	/// Adds nothing to the inherited ToString; the graph has no JSON writer of its own, and the
	/// list form comes from UPnPDevice.UPnPDeviceListToJSON.
	/// </summary>
	public override string ToString()
	{
		return base.ToString();
	}

	/// <summary>
	/// Builds a new list on every call by walking the root's children; the result is empty when
	/// Init has not added any device of that type.
	/// </summary>
	public List<UPnPDevice> GetDevicesByType(EUPnPDeviceType type)
	{
		List<UPnPDevice> devs = new List<UPnPDevice>();

		foreach (UPnPDevice d in root.children)
        {
			// The null check skips empty slots, and only devices whose deviceType equals the
			// requested value are copied.
			if (d != null && d.deviceType == type)
            {
				devs.Add(d);
            }
        }

		return devs;
	}

	// private / protected
	Tree		m_root = new Tree();
}

/// <summary>
/// Round-trip example: serialise a list of top-level UPnPDevice objects, rebuild them as a graph,
/// then fetch a command from the first device.
/// </summary>
internal class Test
{
	/// <summary>
	/// The children[0] read needs devs to produce at least one entry that passes Init's key check.
	/// </summary>
	public static void TestFunc(List<UPnPDevice> devs)
    {
		// Outside UPnPGraph, the name UPnPDevice here means the top-level class, whose static
		// method writes the JSON array that Init reads.
		string json = UPnPDevice.UPnPDeviceListToJSON(devs);

		UPnPGraph graph = new UPnPGraph();
		graph.Init(json);
		// The nested type name is written in full here because the graph's children are the nested
		// device class, not the top-level one.
		UPnPGraph.UPnPDevice device = graph.root.children[0] as UPnPGraph.UPnPDevice;
		// The as-cast yields null when the device has no play method, because GetMethodByType then
		// returns null.
		UPnPGraph.UPnPPlay play = device.GetMethodByType(EUPnPType.Play) as UPnPGraph.UPnPPlay;
	}
}

/************************************************************************************************************
 class UPnPDevice
************************************************************************************************************/
public class UPnPDevice
{
	// member vars.
	private List<UPnPIconModel>	_icons = new List<UPnPIconModel>();
	/// <summary>
	/// This descriptor starts with an empty name and empty number and webURL, so ToString writes
	/// empty strings for the model fields unless a caller replaces it.
	/// </summary>
	private UPnPDeviceModelDescriptor	_model = new UPnPDeviceModelDescriptor("");
	/// <summary>
	/// ToString writes this in lowercase, so Player becomes "player", matching Init's case label,
	/// while Unknown becomes "unknown" and goes to Init's default branch.
	/// </summary>
	private EUPnPDeviceType				_device_type = EUPnPDeviceType.Unknown;
	/// <summary>
	/// Commands are stored as enum values and written out by lowercased name, e.g.
	/// EmsUPnPCommand.Browse becomes "browse", which Init turns into a UPnPBrowse; a command whose
	/// lowercased name has no case in Init is dropped on reading.
	/// </summary>
	private List<EmsUPnPCommand>	_methods = new List<EmsUPnPCommand>();
	private string _name = "";
	private string _ip = "";
	private string _udn = "";

	//
	public List<UPnPIconModel>			icons
	{
		get		{ return _icons; }
		set		{ _icons = value; }
	}
	public UPnPDeviceModelDescriptor	model
	{
		get	{ return _model; }   
		set	{ _model = value;}	
	}
	public EUPnPDeviceType				deviceType
	{
		get	{ return _device_type;}
		set	{ _device_type = value; }
	}
	public List<EmsUPnPCommand> 		methods
	{
		get		{ return _methods; }
		set		{ _methods = value; }
	}
	public string 						name
	{
		set		{ _name = value; }
		get		{ return _name; }
	}
	public string 						ip
	{
		set		{ _ip = value; }
		get		{ return _ip; }
	}
	public string 						udn
	{
		set		{ _udn = value; }
		get		{ return _udn; }
	}

	//
	public override string ToString()
    {
		// Writes one device as a JSON object by string concatenation, in the key layout that
		// UPnPGraph.Init checks for.
		string json = "";

		json += "{\"name\":\"" + _name + "\", " +
				"\"ip\":\"" + ip + "\"," +
				"\"udn\":\"" + udn + "\"," +
				"\"icons\":[";
		foreach (UPnPIconModel icon in _icons)
        {
			// Height and width are written as quoted strings, and each icon object is followed by
			// a comma that is trimmed after the loop.
			json += "{\"name\":\"" + icon.name + "\",\"url\":\"" + icon.url + "\",\"height\":\"" + icon.height + "\",\"width\":\"" + icon.width + "\"},";
		}
		// With icons, the last character is the trailing comma, so it is cut off; e.g. two icons
		// give "[{...},{...}" before the closing bracket. With none, nothing was added after "[",
		// so the result is "[]".
		if (_icons.Count > 0)
        {
			json = json.Substring(0, json.Length-1);
		}
		json += "]";

		// The model is written as a small JSON object and then encoded into a single string value,
		// which is why Init decodes this field before parsing it.
		json += ",\"model\":\"" + LogicDataTunnelProtocol.EncodeBase64("{\"name\":\"" + _model.name + "\",\"number\":\"" + _model.number + "\",\"webURL\":\"" + _model.webURL + "\"}") + "\"";
		json += ",\"device_type\":\"" + _device_type.ToString().ToLower() + "\"";

		json += ",\"methods\":[";
		foreach (EmsUPnPCommand command in _methods)
        {
			// Each command becomes an object holding only its lowercased enum name, the one key
			// Init's method loop reads.
			json += "{\"name\":\"" + command.ToString().ToLower() + "\"},";
		}
		// Same trailing-comma trim as for icons; an empty command list leaves "[]".
		if (_methods.Count > 0)
        {
			json = json.Substring(0, json.Length-1);
		}
		// Closes the methods array and then the device object that was opened at the start.
		json += "]}";
		
		return json;
	}

	/// <summary>
	/// Joins each device's ToString output with commas inside square brackets; an empty list gives
	/// "[]", which Init parses to an empty array and so leaves the root with no children.
	/// </summary>
	public static string UPnPDeviceListToJSON(List<UPnPDevice> devs)
    {
		string json = "[";
		foreach (UPnPDevice d in devs)
        {
			json += d.ToString() + ",";
		}
		if (devs.Count > 0)
        {
			// Drops the comma after the last device, e.g. two devices give "[{...},{...}" before
			// the closing bracket is added.
			json = json.Substring(0, json.Length-1);
		}
		json += "]";

		return json;
	}
};

/************************************************************************************************************
 class UPnPIconModel
************************************************************************************************************/
public class UPnPIconModel
{
	//
	string	_name = "";
	string	_url = "";
	/// <summary>
	/// The -1 defaults are always replaced by the constructor; with no setters, an icon's values
	/// cannot change after it is created.
	/// </summary>
	int		_height = -1;
	int		_width = -1;

	/// <summary>
	/// The name parameter comes last and is optional, so an icon can be created from its URL and
	/// size alone.
	/// </summary>
	public UPnPIconModel(string url, int height, int width, string name = "")
	{
		_name = name;
		_height = height;
		_width = width;
		_url = url;
	}

	public string url
	{
		get { return _url; }
	}

	public string name
	{
		get { return _name; }
	}

	public int height
	{
		get { return _height; }
	}

	public int width
	{
		get { return _width; }
	}
};

/************************************************************************************************************
 class UPnPDeviceModelDescriptor
************************************************************************************************************/
public class UPnPDeviceModelDescriptor
{
	#region member vars.
	//
	string _name = "";
	string _number = "";
	string _webURL = "";
	#endregion

	#region public
	/// <summary>
	/// Only the name is required; UPnPDevice's default descriptor passes an empty name and takes
	/// the empty defaults for number and webURL.
	/// </summary>
	public UPnPDeviceModelDescriptor(string name, string number="", string webURL="")
	{
		_name = name;
		_number = number;
		_webURL = webURL;
	}

	public string name
    {
		get { return _name; }
	}

	public string number
    {
		get { return _number; }
	}

	public string webURL
    {
		get { return _webURL; }
	}
	#endregion
};

/************************************************************************************************************
 class UPnPMethods
************************************************************************************************************/
public class UPnPMethods
{
	/// <summary>
	/// argsIN keeps whatever map the caller passed, including null, because the constructor's
	/// default is null.
	/// </summary>
	Dictionary<string, string> _argsIN;
	/// <summary>
	/// argsOUT is set to null in the constructor and has no setter, so it reads as null for every
	/// instance.
	/// </summary>
	Dictionary<string, string> _argsOUT;
	string _name = "";

	public UPnPMethods(string name, 
					   Dictionary<string, string> argsIN = null)
    {
		_name = name;
		
		_argsIN = argsIN;
		_argsOUT = null;
	}

	// public
	public string name
	{
		get { return _name; }
	}

	public Dictionary<string, string> argsIN
	{
		get { return _argsIN; }
	}

	public Dictionary<string, string> argsOUT
	{
		get { return _argsOUT; }
	}

};

/************************************************************************************************************
 class UPnPItemModel
************************************************************************************************************/
public class UPnPItemModel
{
	string _title = "";
	string _creator = "";
	string _artist = "";
	string _genre = "";
	string _albumName = "";
	string _duration = "";
	string _itemURL = "";
	string _imageUrl = "";
	/// <summary>
	/// Items that are not given a type default to Other.
	/// </summary>
	EUPnPItemFolderType _type = EUPnPItemFolderType.Other;

	/// <summary>
	/// Every parameter is optional, so new UPnPItemModel() gives an item with all strings empty and
	/// the type Other.
	/// </summary>
	public UPnPItemModel(string title = "",
						  string creator = "",
						  string artist = "",
						  string genre = "",
						  string albumName = "",
						  string duration = "",
						  string itemURL = "",
						  string imageUrl = "",
						  EUPnPItemFolderType type = EUPnPItemFolderType.Other)
	{
		_title = title;
		_creator = creator;
		_artist = artist;
		_genre = genre;
		_albumName = albumName;
		_duration = duration;
		_itemURL = itemURL;
		_imageUrl = imageUrl;
		_type = type;
	}

	#region public
	public string Title
    {
		get { return _title; }
	}

	public string Creator
    {
		get { return _creator; }
	}

	public string Artist
    {
		get { return _artist; }
	}

	public string Genre
    {
		get { return _genre; }
	}

	public string AlbumName
    {
		get { return _albumName; }
	}

	public string Duration
    {
		get { return _duration; }
	}

	public string ItemURL
    {
		get { return _itemURL; }
	}

	public string ImageUrl
    {
		get { return _imageUrl; }
	}

	public EUPnPItemFolderType Type
    {
		get { return _type; }
	}

	/// <summary>
	/// Returns an empty string whatever the fields hold, so the item's details do not appear in its
	/// string form.
	/// </summary>
	public override string ToString()
    {
		return "";
	}
	#endregion
};
