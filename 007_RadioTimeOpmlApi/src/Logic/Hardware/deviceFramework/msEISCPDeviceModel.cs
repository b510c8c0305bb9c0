/*
 * Links a set of EVE interface components to an EISCP receiver reached through msEISCPServer, and
 * carries changes both ways. Each component property hooks its component's event to a handler.
 * When a change is a write, the handler turns the component value into a command plus an optional
 * "desiredValue" entry and passes both to ExecuteCommand. Messages from the server go through
 * EISCPCommandToEmsEISCPCommand, which yields a command and parameters, and onMessageArrived then
 * pushes the result into the matching component with physical: true. Components can be assigned
 * before or after Init, because the handlers test _server and onMessageArrived reads the component
 * fields only when an event or message arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Components.EVE;
using System.ComponentModel;

namespace Logic.Hardware.deviceFramework
{
    /// <summary>
    /// Both directions share the same fields. A component assigned through its property is
    /// therefore both a source of outgoing commands and a target of incoming updates. A component
    /// left null takes part in neither.
    /// </summary>
    class msEISCPDeviceModel
    {
        /// <summary>
        /// The constructor stores the address, port and model. They are read only once, in
        /// threadServer, when the msEISCPServer is built, so changing them after the server exists
        /// has no effect on it.
        /// </summary>
        private string _ip = "";
        /// <summary>
        /// Holds -1 until the constructor assigns the caller's port. No range check is made here;
        /// the value goes unchanged to msEISCPServer.
        /// </summary>
        private int _port = -1;
        private string _model = "";
        /// <summary>
        /// The worker that runs threadServer. Init creates it only while _server is still null, and
        /// nothing in this class stops or releases it.
        /// </summary>
        private syvelinThread _serverThread = null;
        /// <summary>
        /// Each component field starts null and is filled only through its public property, whose
        /// setter also hooks the component's event to a handler in the ComponentHandler region.
        /// While a field is null, incoming messages for that control are skipped, because every
        /// case in onMessageArrived tests the field first.
        /// </summary>
        private EVESwitch _on_off = null;
        private EVESlider _volume = null;
        private EVESwitch _mute = null;
        /// <summary>
        /// Sources and listening mode hold an index as text: "0" to "17" for sources and "0" to
        /// "22" for listening modes. The switch tables in the handlers and in onMessageArrived
        /// translate these indexes in both directions.
        /// </summary>
        private EVEByte _sources = null;
        /// <summary>
        /// The USB scenes send a fixed command with an empty parameter set on any write change. The
        /// navigation scenes send only when the new value parses to a whole number above zero.
        /// </summary>
        private EVEVRScene _play_pause_usb = null;
        private EVEVRScene _prev_usb = null;
        private EVEVRScene _next_usb = null;
        private EVEVRScene _repeat_shuffle = null;
        private EVEByte _listeningMode = null;
        /// <summary>
        /// The FM tuner carries a decimal frequency, such as 98.35, that is sent multiplied by 100.
        /// The AM tuner carries a whole number that is sent unchanged, padded to five digits.
        /// </summary>
        private EVETuner _tunerFM = null;
        private EVETuner _tunerAM = null;
        private EVEVRScene _nav_up = null;
        private EVEVRScene _nav_down = null;
        private EVEVRScene _nav_left = null;
        private EVEVRScene _nav_right = null;
        private EVEVRScene _nav_enter = null;
        private EVEVRScene _nav_exit = null;
        private EVEVRScene _nav_quick = null;
        private EVEVRScene _nav_home = null;
        /// <summary>
        /// Holds the preset number that both preset buttons read when pressed. Its setter hooks no
        /// event, so changing the number on its own sends nothing to the receiver.
        /// </summary>
        private EVETuner _presetNumber = null;
        private EVEVRScene _save_preset = null;
        private EVEVRScene _load_preset = null;
        /// <summary>
        /// Created on the worker thread inside threadServer. Every handler tests it for null, so a
        /// change made before the server exists is dropped, not queued, and is never sent later.
        /// </summary>
        private msEISCPServer _server = null;

        /// <summary>
        /// Only stores the values; no connection is opened until Init starts the worker. model
        /// defaults to an empty string and is passed unchanged to msEISCPServer.
        /// </summary>
        public msEISCPDeviceModel(string ip, int port, string model = "")
        {
            _ip = ip;
            _port = port;
            _model = model;

        }

        #region ComponentProperties
        /// <summary>on_off Switch</summary>
        public EVESwitch OnOff
        {
            get { return _on_off; }
            set
            {
                // The field is replaced before the null test, so assigning null makes the getter
                // return null and hooks nothing. The same pattern is used by every property setter
                // below except PresetNumber.
                _on_off = value;
                if (_on_off != null)
                {
                    // The power switch uses separate toON and toOFF events instead of Change, so
                    // each direction has its own handler. Each handler sends On or Off with an
                    // empty parameter dictionary.
                    _on_off.toON += new GarvoTix.Component.ChangingHandler(_on_off_toON);
                        _on_off.toOFF += new GarvoTix.Component.ChangingHandler(_on_off_toOFF);
                }
            }
        }

        /// <summary>volume Slider</summary>
        public EVESlider Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                if (_volume != null)
                {
                    // Each change of the slider reaches _volume_Change. That handler sends only
                    // when the change is a write and the slider value parses as a float.
                    _volume.Change += new GarvoTix.Component.ChangingHandler(_volume_Change);
                }
            }
        }

        /// <summary>mute Switch</summary>
        public EVESwitch Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                if (_mute != null)
                {
                    // Mute uses the single Change event for both states. The handler reads the new
                    // value to choose between a true and a false desiredValue.
                    _mute.Change += new GarvoTix.Component.ChangingHandler(_mute_Change);
                }
            }
        }

        /// <summary>play_pause_usb ArrowButton (Play/Pause)</summary>
        public EVEVRScene PlayPauseUsb
        {
            get { return _play_pause_usb; }
            set
            {
                _play_pause_usb = value;
                if (_play_pause_usb != null)
                {
                    // The play/pause, previous, next and repeat/shuffle handlers do not look at
                    // the component value. Any write change, whatever its value, sends the command
                    // once.
                    _play_pause_usb.Change += new GarvoTix.Component.ChangingHandler(_play_pause_usb_Change);
                }
            }
        }

        /// <summary>prev_usb ArrowButton (Previous)</summary>
        public EVEVRScene PrevUsb
        {
            get { return _prev_usb; }
            set
            {
                _prev_usb = value;
                if (_prev_usb != null)
                {
                    _prev_usb.Change += new GarvoTix.Component.ChangingHandler(_prev_usb_Change);
                }
            }
        }

        /// <summary>next_usb ArrowButton (Next)</summary>
        public EVEVRScene NextUsb
        {
            get { return _next_usb; }
            set
            {
                _next_usb = value;
                if (_next_usb != null)
                {
                    _next_usb.Change += new GarvoTix.Component.ChangingHandler(_next_usb_Change);
                }
            }
        }

        /// <summary>repeat_shuffle ArrowButton (Repeat_Shuffle)</summary>
        public EVEVRScene RepeatShuffle
        {
            get { return _repeat_shuffle; }
            set
            {
                _repeat_shuffle = value;
                if (_repeat_shuffle != null)
                {
                    _repeat_shuffle.Change += new GarvoTix.Component.ChangingHandler(_repeat_shuffle_Change);
                }
            }
        }

        /// <summary>tunerFM UniversalNumber (TUN2306)</summary>
        public EVETuner TunerFM
        {
            get { return _tunerFM; }
            set
            {
                _tunerFM = value;
                if (_tunerFM != null)
                {
                    // The FM and AM tuners both end in the TunerFrequency command; the two
                    // handlers differ only in how desiredValue is formatted. Incoming frequencies
                    // are sent to one tuner or the other by comparing the value against 1611.
                    _tunerFM.Change += new GarvoTix.Component.ChangingHandler(_tunerFM_Change);
                }
            }
        }

        /// <summary>tunerAM UniversalNumber (TUN531)</summary>
        public EVETuner TunerAM
        {
            get { return _tunerAM; }
            set
            {
                _tunerAM = value;
                if (_tunerAM != null)
                {
                    _tunerAM.Change += new GarvoTix.Component.ChangingHandler(_tunerAM_Change);
                }
            }
        }
        /// <summary>sources ArrowButton (SLI)</summary>
        public EVEByte Sources
        {
            get { return _sources; }
            set
            {  
                _sources = value;
                if (_sources != null)
                {
                    // The byte value is used as an index into the source table in _sources_Change.
                    // That handler sends the Sources command with the matching source name.
                    _sources.Change += new GarvoTix.Component.ChangingHandler(_sources_Change);
                }
            }
        }
        /// <summary>listeningMode ArrowButton (LMD1)</summary>
        public EVEByte ListeningMode
        {
            get { return _listeningMode; }
            set
            {
                _listeningMode = value;
                if (_listeningMode != null)
                {
                    // The byte value is used as an index that _listeningMode_Change turns into one
                    // of 23 separate listening-mode commands. Those commands carry no parameter.
                    _listeningMode.Change += new GarvoTix.Component.ChangingHandler(_listeningMode_Change);
                }
            }
        }
        /// <summary>nav_up ArrowButton (Up)</summary>
        public EVEVRScene NavUp
        {
            get { return _nav_up; }
            set
            {
                _nav_up = value;
                if (_nav_up != null)
                {
                    // The navigation scenes all follow one pattern. The handler sends its command
                    // only for a value above zero, and an incoming echo of the same command sets
                    // the scene back to false.
                    _nav_up.Change += new GarvoTix.Component.ChangingHandler(_nav_up_Change);
                }
            }
        }

        /// <summary>nav_down ArrowButton (Down)</summary>
        public EVEVRScene NavDown
        {
            get { return _nav_down; }
            set
            {
                _nav_down = value;
                if (_nav_down != null)
                {
                    _nav_down.Change += new GarvoTix.Component.ChangingHandler(_nav_down_Change);
                }
            }
        }

        /// <summary>nav_left ArrowButton (Left)</summary>
        public EVEVRScene NavLeft
        {
            get { return _nav_left; }
            set
            {
                _nav_left = value;
                if (_nav_left != null)
                {
                    _nav_left.Change += new GarvoTix.Component.ChangingHandler(_nav_left_Change);
                }
            }
        }

        /// <summary>nav_right ArrowButton (Right)</summary>
        public EVEVRScene NavRight
        {
            get { return _nav_right; }
            set
            {
                _nav_right = value;
                if (_nav_right != null)
                {
                    _nav_right.Change += new GarvoTix.Component.ChangingHandler(_nav_right_Change);
                }
            }
        }

        /// <summary>nav_enter ArrowButton (Enter)</summary>
        public EVEVRScene NavEnter
        {
            get { return _nav_enter; }
            set
            {
                _nav_enter = value;
                if (_nav_enter != null)
                {
                    _nav_enter.Change += new GarvoTix.Component.ChangingHandler(_nav_enter_Change);
                }
            }
        }

        /// <summary>nav_exit ArrowButton (Exit)</summary>
        public EVEVRScene NavExit
        {
            get { return _nav_exit; }
            set
            {
                _nav_exit = value;
                if (_nav_exit != null)
                {
                    _nav_exit.Change += new GarvoTix.Component.ChangingHandler(_nav_exit_Change);
                }
            }
        }

        /// <summary>nav_quick ArrowButton (Quick (Menu))</summary>
        public EVEVRScene NavQuick
        {
            get { return _nav_quick; }
            set
            {
                _nav_quick = value;
                if (_nav_quick != null)
                {
                    _nav_quick.Change += new GarvoTix.Component.ChangingHandler(_nav_quick_Change);
                }
            }
        }

        /// <summary>nav_home ArrowButton (Home)</summary>
        public EVEVRScene NavHome
        {
            get { return _nav_home; }
            set
            {
                _nav_home = value;
                if (_nav_home != null)
                {
                    _nav_home.Change += new GarvoTix.Component.ChangingHandler(_nav_home_Change);
                }
            }
        }

        /// <summary> presetNumber IntCounter</summary>
        public EVETuner PresetNumber
        {
            get { return _presetNumber; }
            set
            {
                // Only stores the component. The load and save preset handlers read its value when
                // they fire.
                _presetNumber = value;
            }
        }

        /// <summary>load_preset ArrowButton (Load (PRS2))</summary>
        public EVEVRScene LoadPreset
        {
            get { return _load_preset; }
            set
            {
                _load_preset = value;
                if (_load_preset != null)
                {
                    // Load and save both format the current PresetNumber value as two hex digits.
                    // They differ only in the command passed to the server.
                    _load_preset.Change += new GarvoTix.Component.ChangingHandler(_load_preset_Change);
                }
            }
        }

        /// <summary>save_preset ArrowButton (Save (PRM2))</summary>
        public EVEVRScene SavePreset
        {
            get { return _save_preset; }
            set
            {
                _save_preset = value;
                if (_save_preset != null)
                {
                    _save_preset.Change += new GarvoTix.Component.ChangingHandler(_save_preset_Change);
                }
            }
        }
        #endregion

        #region ComponentHandler
        /// <summary>on_off switch off action</summary>
        private void _on_off_toOFF(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            // Only changes whose type is write are sent to the receiver; any other change type
            // falls into the empty branch and is ignored. ca._msg is read here, before the later
            // tests on _server and ca.
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    // ExecuteCommand fills retMsg with a reply string, but the reply is never
                    // inspected. The dictionary stays empty because Off takes no value.
                    string retMsg = "";
                    Dictionary<string, string> param = new Dictionary<string, string>();


                    _server.ExecuteCommand(EmsEISCPCommand.Off, param, out retMsg);


                    param = null;
                    retMsg = null;
                }
            }
        }

        /// <summary>on_off switch on action</summary>
        private void _on_off_toON(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    string retMsg = "";
                    Dictionary<string, string> param = new Dictionary<string, string>();


                    // Sends On with an empty parameter set, the same way the off handler sends
                    // Off. Incoming PWR01 and PWR00 messages update the switch through
                    // onMessageArrived.
                    _server.ExecuteCommand(EmsEISCPCommand.On, param, out retMsg);


                    param = null;
                    retMsg = null;
                }
            }
        }

        /// <summary>volume slider value changed action</summary>
        private void _volume_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        float f = -1;
                        // The value text is parsed with the current culture, so the decimal
                        // separator must match it. Convert.ToInt32 rounds to the nearest whole
                        // number, with halves going to the even neighbour: 42.6 becomes 43, 42.5
                        // becomes 42 and 43.5 becomes 44. X2 then writes at least two uppercase
                        // hex digits, for example 43 as "2B" and 5 as "05". If the text does not
                        // parse, nothing is sent.
                        if (float.TryParse(ca.comp.value.ToString(), out f))
                        {
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            param.Add("desiredValue", Convert.ToInt32(f).ToString("X2"));
                            string retMsg = "";
                            _server.ExecuteCommand(EmsEISCPCommand.VolumeVal, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>mute switch value changed action</summary>
        private void _mute_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        Dictionary<string, string> param = new Dictionary<string, string>();
                        // Accepts "0" or "false" and "1" or "true", in any letter case for the
                        // words, and stores bool.ToString text, "False" or "True". Any other
                        // value, such as "2", leaves the dictionary empty.
                        if (ca.comp.value.ToString() == "0" || ca.comp.value.ToString().ToLower() == "false")
                            param.Add("desiredValue", false.ToString());
                        else if (ca.comp.value.ToString() == "1" || ca.comp.value.ToString().ToLower() == "true")
                            param.Add("desiredValue", true.ToString());
                        // An empty dictionary means the value matched neither state, so no Mute
                        // command is sent for it.
                        if (param.Count > 0)
                        {
                            string retMsg = "";
                            _server.ExecuteCommand(EmsEISCPCommand.Mute, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }
        /// <summary>tunerFM UniversalNumber value changed action</summary>
        private void _tunerFM_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        float f = -1;
                        if (float.TryParse(ca.comp.value.ToString(), out f))
                        {
                            // The value is snapped to the nearest 0.05 before it is sent. Example:
                            // 98.37 divided by 0.05 is about 1967.4, truncated to 1967, giving
                            // 98.35; the remainder 0.02 is below half a step, so the result stays
                            // 98.35. For 98.38 the remainder is 0.03, so the result moves up to
                            // 98.40.
                            f = (float)RoundWithStep(f, 0.05f, 2);
                            
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            // The frequency is scaled by 100, truncated by the int cast and
                            // written with D5 as at least five digits. For example, 98.35 becomes
                            // 9835 and is sent as "09835", while 106.5 becomes 10650 and is sent
                            // as "10650". onMessageArrived divides incoming FM values by 100 to
                            // reverse this.
                            f = (f*100);
                            param.Add("desiredValue", ((int)f).ToString("D5").PadRight(5, '0'));
                            _server.ExecuteCommand(EmsEISCPCommand.TunerFrequency, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                       
                    }
                }
            }
        }

        /// <summary>tunerAM UniversalNumber value changed action</summary>
        private void _tunerAM_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        int i = -1;
                        // The AM value must be whole-number text. "531" is sent as "00531" after
                        // D5 zero-padding, while text such as "531.0" fails TryParse, and then
                        // nothing is sent.
                        if (int.TryParse(ca.comp.value.ToString(), out i))
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            param.Add("desiredValue", i.ToString("D5"));
                            _server.ExecuteCommand(EmsEISCPCommand.TunerFrequency, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }
        /// <summary>sources ArrowButton  value changed action</summary>
        private void _sources_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        string retMsg = "";
                        Dictionary<string, string> param = new Dictionary<string, string>();

                        // Maps the radio-button index to the source name text of EmsEISCPSource.
                        // The index order here must stay the same as the lower-case name table in
                        // onMessageArrived, which maps names back to the same indexes. An index
                        // outside 0 to 17 adds no desiredValue.
                        switch (ca.comp.value.ToString())
                        {
                            case "0":
                                //radio button text changed to "Cbl_Sat"
                                param.Add("desiredValue", EmsEISCPSource.Cbl_Sat.ToString());
                                break;
                            case "1":
                                //radio button text changed to "Game"
                                param.Add("desiredValue", EmsEISCPSource.Game.ToString());
                                break;
                            case "2":
                                //radio button text changed to "Aux"
                                param.Add("desiredValue", EmsEISCPSource.AUX.ToString());
                                break;
                            case "3":
                                //radio button text changed to "Bd_Dvd"
                                param.Add("desiredValue", EmsEISCPSource.BD_DVD.ToString());
                                break;
                            case "4":
                                //radio button text changed to "Strm_Box"
                                param.Add("desiredValue", EmsEISCPSource.Strm_Box.ToString());
                                break;
                            case "5":
                                //radio button text changed to "Tv"
                                param.Add("desiredValue", EmsEISCPSource.Tv.ToString());
                                break;
                            case "6":
                                //radio button text changed to "Phono"
                                param.Add("desiredValue", EmsEISCPSource.Phono.ToString());
                                break;
                            case "7":
                                //radio button text changed to "Cd"
                                param.Add("desiredValue", EmsEISCPSource.CD.ToString());
                                break;
                            case "8":
                                //radio button text changed to "Fm"
                                param.Add("desiredValue", EmsEISCPSource.FM.ToString());
                                break;
                            case "9":
                                //radio button text changed to "Am"
                                param.Add("desiredValue", EmsEISCPSource.AM.ToString());
                                break;
                            case "10":
                                //radio button text changed to "Tuner"
                                param.Add("desiredValue", EmsEISCPSource.Tuner.ToString());
                                break;
                            case "11":
                                //radio button text changed to "Usb_Front"
                                param.Add("desiredValue", EmsEISCPSource.Usb_Front.ToString());
                                break;
                            case "12":
                                //radio button text changed to "Net"
                                param.Add("desiredValue", EmsEISCPSource.Net.ToString());
                                break;
                            case "13":
                                //radio button text changed to "Usb_Toggle"
                                param.Add("desiredValue", EmsEISCPSource.Usb_Toggle.ToString());
                                break;
                            case "14":
                                //radio button text changed to "Bt_Audio"
                                param.Add("desiredValue", EmsEISCPSource.Bt_Audio.ToString());
                                break;
                            case "15":
                                //radio button text changed to "Hdmi_5"
                                param.Add("desiredValue", EmsEISCPSource.Hdmi_5.ToString());
                                break;
                            case "16":
                                //radio button text changed to "Hdmi_6"
                                param.Add("desiredValue", EmsEISCPSource.Hdmi_6.ToString());
                                break;
                            case "17":
                                //radio button text changed to "Hdmi_7"
                                param.Add("desiredValue", EmsEISCPSource.Hdmi_7.ToString());
                                break;

                        }

                        // Reached for every index, including one that matched no case, in which
                        // case the Sources command goes out with an empty parameter dictionary.
                        _server.ExecuteCommand(EmsEISCPCommand.Sources, param, out retMsg);


                        param = null;
                        retMsg = null;
                    }
                }
            }
        }

        /// <summary>listeningMode ArrowButton  value changed action</summary>
        private void _listeningMode_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        string retMsg = "";
                        Dictionary<string, string> param = new Dictionary<string, string>();

                        // Each index chooses its own listening-mode command, and param stays empty
                        // because the mode is carried by the command itself. An index outside 0 to
                        // 22 sends nothing. The order must match the reverse table in
                        // onMessageArrived, which sets the same index when the matching command
                        // comes back.
                        switch (ca.comp.value.ToString())
                        {
                            case "0":
                                //radio button text changed to "Stereo"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeStereo, param, out retMsg);
                                break;
                            case "1":
                                //radio button text changed to "Direct"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeDirect, param, out retMsg);
                                break;
                            case "2":
                                //radio button text changed to "Film"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeFilm, param, out retMsg);
                                break;
                            case "3":
                                //radio button text changed to "Action"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeAction, param, out retMsg);
                                break;
                            case "4":
                                //radio button text changed to "Musical"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeMusical, param, out retMsg);
                                break;
                            case "5":
                                //radio button text changed to "Orchestra"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeOrchestra, param, out retMsg);
                                break;
                            case "6":
                                //radio button text changed to "Unplugged"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeUnplugged, param, out retMsg);
                                break;
                            case "7":
                                //radio button text changed to "Studio Mix"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeStudioMix, param, out retMsg);
                                break;
                            case "8":
                                //radio button text changed to "TV Logic"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeTvLogic, param, out retMsg);
                                break;
                            case "9":
                                //radio button text changed to "All Channel Stereo"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeAllChannelStereo, param, out retMsg);
                                break;
                            case "10":
                                //radio button text changed to "FSSurround"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeFSSurround, param, out retMsg);
                                break;
                            case "11":
                                //radio button text changed to "Enhanced 7/Enhanced"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeEnhanced7Enhanced, param, out retMsg);
                                break;
                            case "12":
                                //radio button text changed to "Mono"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeMono, param, out retMsg);
                                break;
                            case "13":
                                //radio button text changed to "Pure Direct"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModePureDirect, param, out retMsg);
                                break;
                            case "14":
                                //radio button text changed to "Full Mono"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeFullMono, param, out retMsg);
                                break;
                            case "15":
                                //radio button text changed to "Multi Zone Music"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeMultiZoneMusic, param, out retMsg);
                                break;
                            case "16":
                                //radio button text changed to "Straight Decode"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeStraightDecode, param, out retMsg);
                                break;
                            case "17":
                                //radio button text changed to "Dolby Atmos Film"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeDolbyAtmosFilm, param, out retMsg);
                                break;
                            case "18":
                                //radio button text changed to "Dolby Atmos Music"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeDolbyAtmosMusic, param, out retMsg);
                                break;
                            case "19":
                                //radio button text changed to "DTS Surround Sensation Cinema"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeDTSCinema, param, out retMsg);
                                break;
                            case "20":
                                //radio button text changed to "DTS Surround Sensation Music"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeDTSMusic, param, out retMsg);
                                break;
                            case "21":
                                //radio button text changed to "Dolby Atmos Game"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeDolbyAtmosGame, param, out retMsg);
                                break;
                            case "22":
                                //radio button text changed to "Auto Surround"
                                _server.ExecuteCommand(EmsEISCPCommand.ListeningModeAutoSurround, param, out retMsg);
                                break;
                        }


                        param = null;
                        retMsg = null;
                    }
                }
            }
        }

        /// <summary>play_pause_usb arrow up action</summary>
        private void _play_pause_usb_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        string retMsg = "";
                        Dictionary<string, string> param = new Dictionary<string, string>();


                        // Sent on every write change, whatever the new value. Incoming NTCPLAY and
                        // NTCPAUSE both resolve to USBPlayPause, but onMessageArrived has no case
                        // for that command.
                        _server.ExecuteCommand(EmsEISCPCommand.USBPlayPause, param, out retMsg);


                        param = null;
                        retMsg = null;
                    }
                }
            }
        }

        /// <summary>prev_usb arrow up action</summary>
        private void _prev_usb_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        string retMsg = "";
                        Dictionary<string, string> param = new Dictionary<string, string>();


                        // Like play/pause, this sends USBPrev on any write change without checking
                        // the value.
                        _server.ExecuteCommand(EmsEISCPCommand.USBPrev, param, out retMsg);


                        param = null;
                        retMsg = null;
                    }
                }
            }
        }

        /// <summary>next_usb arrow up action</summary>
        private void _next_usb_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        string retMsg = "";
                        Dictionary<string, string> param = new Dictionary<string, string>();


                        // Sends USBNext on any write change. The incoming NTCTRUP text maps to the
                        // same command.
                        _server.ExecuteCommand(EmsEISCPCommand.USBNext, param, out retMsg);


                        param = null;
                        retMsg = null;
                    }
                }
            }
        }

        /// <summary>repeat_shuffle arrow up action</summary>
        private void _repeat_shuffle_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        string retMsg = "";
                        Dictionary<string, string> param = new Dictionary<string, string>();


                        // Sends USBRepeatShuffle on any write change. The incoming text that maps
                        // to it is "NTCREP/SHF".
                        _server.ExecuteCommand(EmsEISCPCommand.USBRepeatShuffle, param, out retMsg);


                        param = null;
                        retMsg = null;
                    }
                }
            }
        }

        /// <summary>nav_up arrow up action</summary>
        private void _nav_up_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // int.Parse requires whole-number text: a press value above zero sends
                        // NavUp, while 0 or a negative value sends nothing. Text that is not an
                        // integer throws FormatException out of the handler.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavUp, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_down arrow up action</summary>
        private void _nav_down_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Follows the same rule as the up button: only a value above zero sends
                        // NavDown.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavDown, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_left arrow up action</summary>
        private void _nav_left_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Only a value above zero sends NavLeft. Because the incoming NavLeft echo
                        // sets the scene to false, that echo cannot pass this test even if it
                        // arrives as a write.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavLeft, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_right arrow up action</summary>
        private void _nav_right_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Only a value above zero sends NavRight; parsing failures throw instead
                        // of being skipped.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavRight, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_enter arrow up action</summary>
        private void _nav_enter_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Only a value above zero sends NavEnter with an empty parameter set.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavEnter, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_exit arrow up action</summary>
        private void _nav_exit_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Only a value above zero sends NavExit. The incoming "OSDEXIT" text maps
                        // back to the same command.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavExit, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_home arrow up action</summary>
        private void _nav_home_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Only a value above zero sends NavHome. The incoming counterpart is
                        // "OSDHOME".
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavHome, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>nav_quick arrow up action</summary>
        private void _nav_quick_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // The quick button is sent as NavQuick_AV_Setup, and the incoming
                        // "OSDQICK" text maps back to it.
                        if (int.Parse(ca.comp.value.ToString()) > 0)
                        {
                            string retMsg = "";
                            Dictionary<string, string> param = new Dictionary<string, string>();


                            _server.ExecuteCommand(EmsEISCPCommand.NavQuick_AV_Setup, param, out retMsg);


                            param = null;
                            retMsg = null;
                        }
                    }
                }
            }
        }

        /// <summary>load_preset arrow up action</summary>
        private void _load_preset_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // The button must be pressed, meaning a value above zero, before the
                        // preset number is read. _presetNumber is read without a null test, so
                        // PresetNumber must be assigned before this button is used.
                        if (int.Parse(ca.comp.value.ToString()) > 0 && _load_preset != null)
                        {
                            int i = -1;
                            if (int.TryParse(_presetNumber.value.ToString(), out i))
                            {
                                string retMsg = "";
                                Dictionary<string, string> param = new Dictionary<string, string>();


                                // The preset number is sent as two uppercase hex digits, for
                                // example 12 as "0C" and 30 as "1E". Incoming PRS messages are
                                // parsed back from hex, so "0C" yields 12.
                                param.Add("desiredValue", i.ToString("X2"));
                                _server.ExecuteCommand(EmsEISCPCommand.PresetValue, param, out retMsg);


                                param = null;
                                retMsg = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>save_preset arrow up action</summary>
        private void _save_preset_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            if (!isWriteMessage(ca._msg))
            {
                
            }
            else
            {
                if (_server != null)
                {
                    if (ca != null && ca.comp != null)
                    {
                        // Uses the same press test and preset-number read as the load handler
                        // before it builds the save request.
                        if (int.Parse(ca.comp.value.ToString()) > 0 && _load_preset != null)
                        {
                            int i = -1;
                            if (int.TryParse(_presetNumber.value.ToString(), out i))
                            {
                                string retMsg = "";
                                Dictionary<string, string> param = new Dictionary<string, string>();


                                // Uses the same two-digit hex format as loading, but sends
                                // SavePreset. Incoming PRM text is hex-parsed into a decimal
                                // desiredValue.
                                param.Add("desiredValue", i.ToString("X2"));
                                _server.ExecuteCommand(EmsEISCPCommand.SavePreset, param, out retMsg);


                                param = null;
                                retMsg = null;
                            }
                        }
                    }
                }
            }
        }
        #endregion



        public void Init()
        {
            // Init returns right after starting the worker. _server stays null until threadServer
            // has built it, so a second call made before that point also sees null.
            if (_server == null)
            {
                // The PrtProcedure delegate wraps threadServer, and syvelinThread hands itself to
                // that method, which then waits on it.
                _serverThread = new syvelinThread(new syvelinThread.PrtProcedure(threadServer));
                _serverThread.Start();
            }
        }

        public void threadServer(syvelinThread thread)
        {
            // The server is created, subscribed and started on this worker thread, so Init never
            // blocks on the connection.
            _server = new msEISCPServer(_ip, _port, _model);
            // The handler is subscribed before Start, so messages the server raises as soon as it
            // starts already reach onMessageArrived.
            _server.onMessage += onMessageArrived;
            _server.Start();

            // Keeps the worker inside this method for as long as WaitForExit returns true. Each
            // call is passed 100000, and the loop body is empty.
            while (thread.WaitForExit(100000))
            {
            }
        }

        public void Term()
        {
            // Term only calls Stop. It neither ends the worker thread nor clears _server, so a
            // later Init sees a non-null server and starts nothing.
            if (_server != null)
            {
                _server.Stop();
            }
        }

        /// <summary>
        /// Called by the server for each received message. The message is translated to a command
        /// plus parameters, and the matching component is updated as a physical change.
        /// </summary>
        private void onMessageArrived(string message)
        {
            // This dictionary is replaced by the one the converter assigns to the out parameter.
            // The converter always creates a new dictionary, so parameters is never null
            // afterwards.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            
            EmsEISCPCommand cmd = EISCPCommandToEmsEISCPCommand(message, out parameters);
            // Every message is traced to the console as its command name followed by "<-- ",
            // including messages that resolve to Unknown.
            Console.WriteLine(cmd.ToString() + "<-- ");
            

            
                    // This test always passes because the converter never returns null. Commands
                    // with no case below, such as Unknown, VolumeUp, TunerBand, the TunerDirect
                    // digits, USB playback and the preset commands, produce only the console line.
                    if (parameters != null)
                    {
                        switch (cmd)
                        {
                            case EmsEISCPCommand.On:
                                if (_on_off != null)
                                {
                                    // Incoming power messages set the switch with physical: true
                                    // rather than as a write, so they pass through the component
                                    // without being treated by this class as a request to send.
                                    _on_off.updateValue(true, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.Off:
                                if (_on_off != null)
                                {
                                    _on_off.updateValue(false, physical: true);
                                }
                                break;


                            case EmsEISCPCommand.NavUp:
                                if (_nav_up != null)
                                {
                                    // An incoming navigation echo always sets the scene to false,
                                    // never true. The outgoing handlers send only for values above
                                    // zero, so this reset cannot send the command again.
                                    _nav_up.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavDown:
                                if (_nav_down != null)
                                {
                                    _nav_down.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavLeft:
                                if (_nav_left != null)
                                {
                                    _nav_left.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavRight:
                                if (_nav_right != null)
                                {
                                    _nav_right.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavEnter:
                                if (_nav_enter != null)
                                {
                                    _nav_enter.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavHome:
                                if (_nav_home != null)
                                {
                                    _nav_home.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavExit:
                                if (_nav_exit != null)
                                {
                                    _nav_exit.updateValue(false, physical: true);
                                }
                                break;
                            case EmsEISCPCommand.NavQuick_AV_Setup:
                                if (_nav_quick != null)
                                {
                                    _nav_quick.updateValue(false, physical: true);
                                }
                                break;


                            case EmsEISCPCommand.VolumeVal:
                                // desiredValue here is decimal text that the converter produced by
                                // hex-parsing the MVL payload; for example, "MVL2B" gives "43" and
                                // the slider is set to 43. If the payload was not hex, the key is
                                // missing and the slider is left unchanged.
                                if (parameters.ContainsKey("desiredValue") && _volume != null)
                                {
                                    Int32 intVol = Int32.MinValue;
                                    if (Int32.TryParse(parameters["desiredValue"], out intVol))
                                    {
                                        _volume.updateValue(intVol, physical: true);
                                    }
                                }
                                break;
                            case EmsEISCPCommand.Sources:
                                if (_sources != null)
                                {
                                    if (parameters.ContainsKey("desiredValue"))
                                    {
                                        // The source name is lower-cased before matching, so the
                                        // letter case of the enum names does not matter. For
                                        // example, "SLI10" gives BD_DVD, which becomes "bd_dvd"
                                        // and selects index "3". A name with no case leaves the
                                        // selector unchanged.
                                        switch (parameters["desiredValue"].ToLower())
                                        {
                                            case "cbl_sat":
                                                _sources.updateValue("0", physical: true);
                                                break;
                                            case "game":
                                                _sources.updateValue("1", physical: true);
                                                break;
                                            case "aux":
                                                _sources.updateValue("2", physical: true);
                                                break;
                                            case "bd_dvd":
                                                _sources.updateValue("3", physical: true);
                                                break;
                                            case "strm_box":
                                                _sources.updateValue("4", physical: true);
                                                break;
                                            case "tv":
                                                _sources.updateValue("5", physical: true);
                                                break;
                                            case "phono":
                                                _sources.updateValue("6", physical: true);
                                                break;
                                            case "cd":
                                                _sources.updateValue("7", physical: true);
                                                break;
                                            case "fm":
                                                _sources.updateValue("8", physical: true);
                                                break;
                                            case "am":
                                                _sources.updateValue("9", physical: true);
                                                break;
                                            case "tuner":
                                                _sources.updateValue("10", physical: true);
                                                break;
                                            case "usb_front":
                                                _sources.updateValue("11", physical: true);
                                                break;
                                            case "net":
                                                _sources.updateValue("12", physical: true);
                                                break;
                                            case "usb_toggle":
                                                _sources.updateValue("13", physical: true);
                                                break;
                                            case "bt_audio":
                                                _sources.updateValue("14", physical: true);
                                                break;
                                            case "hdmi_5":
                                                _sources.updateValue("15", physical: true);
                                                break;
                                            case "hdmi_6":
                                                _sources.updateValue("16", physical: true);
                                                break;
                                            case "hdmi_7":
                                                _sources.updateValue("17", physical: true);
                                                break;
                                        }

                                    }
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeStereo:
                                if (_listeningMode != null)
                                {
                                    // Each listening-mode command is turned back into the same
                                    // index that _listeningMode_Change uses to send it. Both
                                    // tables must be changed together.
                                    _listeningMode.updateValue("0", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeDirect:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("1", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeFilm:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("2", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeAction:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("3", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeMusical:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("4", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeOrchestra:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("5", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeUnplugged:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("6", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeStudioMix:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("7", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeTvLogic:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("8", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeAllChannelStereo:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("9", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeFSSurround:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("10", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeEnhanced7Enhanced:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("11", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeMono:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("12", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModePureDirect:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("13", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeFullMono:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("14", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeMultiZoneMusic:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("15", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeStraightDecode:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("16", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeDolbyAtmosFilm:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("17", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeDolbyAtmosMusic:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("18", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeDTSCinema:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("19", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeDTSMusic:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("20", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeDolbyAtmosGame:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("21", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.ListeningModeAutoSurround:
                                if (_listeningMode != null)
                                {
                                    _listeningMode.updateValue("22", physical: true);
                                }
                                break;
                            case EmsEISCPCommand.Mute:
                                if (_mute != null)
                                {
                                    bool b = false;
                                    // bool.TryParse accepts the "True" and "False" text that the
                                    // AMT branches of the converter store. Any other text leaves
                                    // the switch unchanged.
                                    if (_mute != null && parameters.ContainsKey("desiredValue"))
                                    {
                                        if (bool.TryParse(parameters["desiredValue"].ToString(), out b))
                                        {
                                            _mute.updateValue(b, physical: true);
                                        }
                                    }
                                }
                                break;
                            case EmsEISCPCommand.TunerFrequency:
                                // Any exception thrown while parsing or updating a tuner is
                                // written to the console and does not leave this method.
                                try
                                {
                                    int iFreq = -1;
                                    if (parameters.ContainsKey("desiredValue"))
                                    {
                                        if (int.TryParse(parameters["desiredValue"].ToString(), out iFreq))
                                        {
                                            // Values above 1611 are treated as FM and divided by
                                            // 100: "TUN10650" gives 10650, so the FM tuner is set
                                            // to 106.5. Smaller values go to the AM tuner
                                            // unchanged, so 531 stays 531. When _tunerFM is null,
                                            // every value falls through to the AM tuner.
                                            if (_tunerFM != null && iFreq > 1611)
                                            {
                                                float fFreq = ((float)iFreq / 100);
                                                _tunerFM.updateValue(fFreq, physical: true);
                                            }
                                            else if (_tunerAM != null)
                                            {
                                                _tunerAM.updateValue(iFreq, physical: true);
                                            }
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                }
                                break;
                        }
                    }
        }

        private EmsEISCPCommand EISCPCommandToEmsEISCPCommand(string message, out Dictionary<string, string> parameters)
        {
            // A new dictionary is assigned first, so every return path hands back a non-null
            // dictionary. It stays empty unless a branch adds desiredValue.
            parameters = new Dictionary<string, string>();

            // Matching uses Contains and the first match wins, so the order of the tests matters.
            // "MVLUP" and "MVLDOWN" are tested before the bare "MVL" branch so they are not
            // hex-parsed as a volume. "TUNBAND" and "TUNDIRECT" are tested before the tuner digit
            // tests.
            if (message.Contains("PWR00"))
            {
                return EmsEISCPCommand.Off;
            }
            else if (message.Contains("PWR01"))
            {
                return EmsEISCPCommand.On;
            }
            else if (message.Contains("OSDUP"))
            {
                return EmsEISCPCommand.NavUp;
            }
            else if (message.Contains("OSDDOWN"))
            {
                return EmsEISCPCommand.NavDown;
            }
            else if (message.Contains("OSDLEFT"))
            {
                return EmsEISCPCommand.NavLeft;
            }
            else if (message.Contains("OSDRIGHT"))
            {
                return EmsEISCPCommand.NavRight;
            }
            else if (message.Contains("OSDENTER"))
            {
                return EmsEISCPCommand.NavEnter;
            }
            else if (message.Contains("OSDEXIT"))
            {
                return EmsEISCPCommand.NavExit;
            }
            else if (message.Contains("OSDHOME"))
            {
                return EmsEISCPCommand.NavHome;
            }
            else if (message.Contains("OSDQICK"))
            {
                return EmsEISCPCommand.NavQuick_AV_Setup;
            }
            else if (message.Contains("MVLUP"))
            {
                return EmsEISCPCommand.VolumeUp;
            }
            else if (message.Contains("MVLDOWN"))
            {
                return EmsEISCPCommand.VolumeDown;
            }
            else if (message.Contains("MVLUP1"))
            {
                return EmsEISCPCommand.VolumeUp1;
            }
            else if (message.Contains("MVLDOWN1"))
            {
                return EmsEISCPCommand.VolumeDown1;
            }
            else if (message.Contains("MVL"))
            {
                // Replace removes "MVL" and the rest is parsed as hex: "MVL2B" leaves "2B", which
                // is 43. When the rest is not hex, the exception is swallowed and VolumeVal is
                // still returned, but without desiredValue.
                string valueStr = message.Replace("MVL", "");
                try
                {
                    int intVolume = Int32.Parse(valueStr, System.Globalization.NumberStyles.HexNumber);
                    parameters.Add("desiredValue", intVolume.ToString());
                }
                catch (Exception)
                {

                }
                return EmsEISCPCommand.VolumeVal;
            }
            else if (message.Contains("AMT01"))
            {
                // Both mute states are stored as bool.ToString text, so the value that reaches
                // onMessageArrived is "True" or "False".
                parameters.Add("desiredValue", true.ToString());
                return EmsEISCPCommand.Mute;
            }
            else if (message.Contains("AMT00"))
            {
                parameters.Add("desiredValue", false.ToString());
                return EmsEISCPCommand.Mute;
            }
            else if (message.Contains("SLI01"))
            {
                // Each SLI code is turned into the name of an EmsEISCPSource value.
                // onMessageArrived then lower-cases that name and looks up the selector index, so
                // adding a source means adding it here and in both index tables.
                parameters.Add("desiredValue", EmsEISCPSource.Cbl_Sat.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI02"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Game.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI03"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.AUX.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI10"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.BD_DVD.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI11"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Strm_Box.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI12"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Tv.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI22"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Phono.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI23"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.CD.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI24"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.FM.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI25"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.AM.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI26"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Tuner.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI29"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Usb_Front.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI2B"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Net.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI2C"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Usb_Toggle.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI2E"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Bt_Audio.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI55"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Hdmi_5.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI56"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Hdmi_6.ToString());
                return EmsEISCPCommand.Sources;
            }
            else if (message.Contains("SLI57"))
            {
                parameters.Add("desiredValue", EmsEISCPSource.Hdmi_7.ToString());
                return EmsEISCPCommand.Sources;
            }






            else if (message.Contains("TUNBAND"))
            {
                // Returns TunerBand with no parameters. onMessageArrived has no case for it, so
                // only the console trace results.
                return EmsEISCPCommand.TunerBand;
            }


            else if (message.Contains("TUNDIRECT"))
            {
                return EmsEISCPCommand.TunerDirect;
            }
            else if (message == "TUN0")
            {
                // "TUN0" and "TUN1" match only as whole messages. A frequency report such as
                // "TUN10650" or "TUN00531" therefore does not stop at these two tests and can go
                // on to the frequency branch.
                return EmsEISCPCommand.TunerDirect0;
            }
            else if (message == "TUN1")
            {
                return EmsEISCPCommand.TunerDirect1;
            }
            else if (message.Contains("TUN2"))
            {
                return EmsEISCPCommand.TunerDirect2;
            }
            else if (message.Contains("TUN3"))
            {
                return EmsEISCPCommand.TunerDirect3;
            }
            else if (message.Contains("TUN4"))
            {
                return EmsEISCPCommand.TunerDirect4;
            }
            else if (message.Contains("TUN5"))
            {
                return EmsEISCPCommand.TunerDirect5;
            }
            else if (message.Contains("TUN6"))
            {
                return EmsEISCPCommand.TunerDirect6;
            }
            else if (message.Contains("TUN7"))
            {
                return EmsEISCPCommand.TunerDirect7;
            }
            else if (message.Contains("TUN8"))
            {
                return EmsEISCPCommand.TunerDirect8;
            }
            else if (message.Contains("TUN9"))
            {
                return EmsEISCPCommand.TunerDirect9;
            }
            else if (message.Contains("TUN"))
            {
                // After "TUN" is removed, the rest is parsed as decimal: "10650" gives 10650 and
                // "00531" gives 531. If parsing fails, TunerFrequency is still returned but
                // without desiredValue, and onMessageArrived then does nothing.
                string valueStr = message.Replace("TUN", "");

                int iFreq = -1;
                if (int.TryParse(valueStr, out iFreq))
                {
                    parameters.Add("desiredValue", iFreq.ToString());

                }

                return EmsEISCPCommand.TunerFrequency;
            }



            else if (message.Contains("NTCPLAY"))
            {
                // Both NTCPLAY and NTCPAUSE resolve to the same USBPlayPause command.
                return EmsEISCPCommand.USBPlayPause;
            }
            else if (message.Contains("NTCPAUSE"))
            {
                return EmsEISCPCommand.USBPlayPause;
            }
            else if (message.Contains("NTCTRDOWN"))
            {
                return EmsEISCPCommand.USBPrev;
            }
            else if (message.Contains("NTCTRUP"))
            {
                return EmsEISCPCommand.USBNext;
            }
            else if (message.Contains("NTCREP/SHF"))
            {
                return EmsEISCPCommand.USBRepeatShuffle;
            }
            else if (message.Contains("LMD00"))
            {
                // Each LMD code maps to one listening-mode command. onMessageArrived converts that
                // command into the selector index also used for sending.
                return EmsEISCPCommand.ListeningModeStereo;
            }
            else if (message.Contains("LMD01"))
            {
                return EmsEISCPCommand.ListeningModeDirect;
            }
            else if (message.Contains("LMD03"))
            {
                return EmsEISCPCommand.ListeningModeFilm;
            }
            else if (message.Contains("LMD05"))
            {
                return EmsEISCPCommand.ListeningModeAction;
            }
            else if (message.Contains("LMD06"))
            {
                return EmsEISCPCommand.ListeningModeMusical;
            }
            else if (message.Contains("LMD08"))
            {
                return EmsEISCPCommand.ListeningModeOrchestra;
            }
            else if (message.Contains("LMD09"))
            {
                return EmsEISCPCommand.ListeningModeUnplugged;
            }
            else if (message.Contains("LMD0A"))
            {
                return EmsEISCPCommand.ListeningModeStudioMix;
            }
            else if (message.Contains("LMD0B"))
            {
                return EmsEISCPCommand.ListeningModeTvLogic;
            }
            else if (message.Contains("LMD0C"))
            {
                return EmsEISCPCommand.ListeningModeAllChannelStereo;
            }
            else if (message.Contains("LMD0D"))
            {
                return EmsEISCPCommand.ListeningModeFSSurround;
            }
            else if (message.Contains("LMD0E"))
            {
                return EmsEISCPCommand.ListeningModeEnhanced7Enhanced;
            }
            else if (message.Contains("LMD0F"))
            {
                return EmsEISCPCommand.ListeningModeMono;
            }
            else if (message.Contains("LMD11"))
            {
                return EmsEISCPCommand.ListeningModePureDirect;
            }
            else if (message.Contains("LMD13"))
            {
                return EmsEISCPCommand.ListeningModeFullMono;
            }
            else if (message.Contains("LMD1F"))
            {
                return EmsEISCPCommand.ListeningModeMultiZoneMusic;
            }
            else if (message.Contains("LMD40"))
            {
                return EmsEISCPCommand.ListeningModeStraightDecode;
            }
            else if (message.Contains("LMD80"))
            {
                return EmsEISCPCommand.ListeningModeDolbyAtmosFilm;
            }
            else if (message.Contains("LMD81"))
            {
                return EmsEISCPCommand.ListeningModeDolbyAtmosMusic;
            }
            else if (message.Contains("LMD82"))
            {
                return EmsEISCPCommand.ListeningModeDTSCinema;
            }
            else if (message.Contains("LMD83"))
            {
                return EmsEISCPCommand.ListeningModeDTSMusic;
            }
            else if (message.Contains("LMD86"))
            {
                return EmsEISCPCommand.ListeningModeDolbyAtmosGame;
            }
            else if (message.Contains("LMDFF"))
            {
                return EmsEISCPCommand.ListeningModeAutoSurround;
            }
            else if (message.Contains("PRS"))
            {
                // The text after "PRS" is parsed as hex into a decimal desiredValue, so "PRS0C"
                // gives "12". When parsing fails, PresetValue is returned without a value.
                string valueStr = message.Replace("PRS", "");
                try
                {
                    int intNumber = Int32.Parse(valueStr, System.Globalization.NumberStyles.HexNumber);
                    parameters.Add("desiredValue", intNumber.ToString());
                }
                catch (Exception)
                {

                }
                return EmsEISCPCommand.PresetValue;
            }

            else if (message.Contains("PRM"))
            {
                // This follows the same hex parsing as PRS but returns SavePreset. Both are
                // checked only after every LMD and TUN test.
                string valueStr = message.Replace("PRM", "");
                try
                {
                    int intNumber = Int32.Parse(valueStr, System.Globalization.NumberStyles.HexNumber);
                    parameters.Add("desiredValue", intNumber.ToString());
                }
                catch (Exception)
                {

                }
                return EmsEISCPCommand.SavePreset;
            }
            else
            {
                // Any text that matched no test ends here with an empty parameter dictionary.
                return EmsEISCPCommand.Unknown;
            }
        }

        /// <summary>
        /// Returns true only when the change type is write. Any exception while reading changeType
        /// also yields false, so a handler treats an unreadable message as not a write and sends
        /// nothing.
        /// </summary>
        private bool isWriteMessage(GarvoTix.Message message)
        {
            try
            {
                if (message.changeType == GarvoTix.Component.eChangeType.write) return true;
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Works like isWriteMessage but tests for the physical change type, and also returns false
        /// if reading the type throws.
        /// </summary>
        private bool isPhysicalMessage(GarvoTix.Message message)
        {
            try
            {
                if (message.changeType == GarvoTix.Component.eChangeType.physical) return true;
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Rounds val to the nearest multiple of step, with both first rounded to the given number
        /// of decimal digits. A negative digits value is treated as 0.
        /// </summary>
        public static double RoundWithStep(double val, double step, int digits = 6)
        {
            if (digits < 0)
            {
                digits = 0;
            }

            double StepNormalized = Math.Round(step, digits);
            double NormalizedVal = Math.Round(val, digits);
            // The cast to long truncates toward zero. The quotient is therefore the count of whole
            // steps below the value for positive input and above it for negative input.
            double Steps = (long)(NormalizedVal / StepNormalized);

            double result = Math.Round(Steps * StepNormalized, digits);
            // remainder decides whether to round to the next step
            double rRest = NormalizedVal - result;
            // A remainder of at least half a step moves the result one step further from zero. For
            // -0.08 with a step of 0.05, the truncated count is -1, giving -0.05; the remainder
            // -0.03 has a size of at least 0.025, so the result becomes -0.10.
            if (rRest >= 0)
            {
                if (rRest >= (StepNormalized * 0.5)) { result += StepNormalized; }
            }
            else
            {
                if (Math.Abs(rRest) >= (StepNormalized * 0.5)) { result += -StepNormalized; }
            }

            return result;
        }
    }
}
