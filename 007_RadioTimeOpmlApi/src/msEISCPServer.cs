/*
 * Controls a networked receiver over ISCP through a syvelinISCP connection. Start turns the host
 * text into an address, either by parsing it directly or by a DNS lookup, then creates the
 * connection, wires its connected event to RefreshParameters and its message event to onResponse,
 * and opens it. Once connected, RefreshParameters asks the device for its current state. Each
 * reply, like any other incoming message, has its framing stripped in onResponse and goes to the
 * onMessage callback. ExecuteCommand turns an EmsEISCPCommand and optional parameters into at most
 * one command string sent on the same connection, and Stop closes and releases it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Globalization;

using syvelin;
using fastJSON;

///////////////////////
// EISCP eMotion custom class
///////////////////////
public class msEISCPServer
{
    //Esposizione dati + eventi
    public msEISCPServerEvent onMessage { get { return _onMessage; } set { _onMessage = value; } }

    /// <summary>
    /// Callback for incoming messages; while it is null, onResponse drops replies from the device
    /// without processing them.
    /// </summary>
    private msEISCPServerEvent _onMessage = null;

    /// <summary>
    /// Null until Start resolves an address, and null again after Stop. ExecuteCommand and
    /// RefreshParameters both check it first, so calls made outside that window send nothing.
    /// </summary>
    private syvelinISCP _device = null;


    //Costruttori
    public msEISCPServer(string ip, int port = 60128, string model = "")
    {
        // The host text is not resolved here but in Start, so a bad name only shows up there, as a
        // Start that creates no connection.
        _ip = ip;
        _port = port;
    }

    private string _ip = "";
    private int _port = 60128;


    //Funzionalita'
    public void Start()
    {
        // If the text is neither an IP literal nor a resolvable name, ipAddress stays null and
        // Start returns without creating a device, which leaves ExecuteCommand with nothing to
        // send on.
        IPAddress ipAddress = null;

        //Tentativo diretto di conversione Stringa-IP
        if (!System.Net.IPAddress.TryParse(_ip, out ipAddress))
        {
            //Tentativo di DNS lookup
            IPHostEntry tmpHost = null;
            // A failed lookup that raises SocketException is swallowed, so tmpHost stays null and
            // leads to the same outcome as an unparseable address.
            try { tmpHost = Dns.GetHostEntry(_ip); }
            catch (SocketException) { }
            if (tmpHost != null && tmpHost.AddressList.Length > 0)
            {
                // Only the first address returned by DNS is used; for a name with several
                // addresses, that is whichever the resolver lists first.
                ipAddress = tmpHost.AddressList[0];
            }

        }

        if (ipAddress != null)
        {
            //Connessione
            _device = new syvelinISCP();
            // Handlers are attached before the device is started; if they were attached after, a
            // connected event raised during Start could fire before RefreshParameters was
            // subscribed.
            _device.onConnected += RefreshParameters;
            _device.onMessageReceived += onResponse;
            // The resolved address is passed on as text, so a DNS name reaches the device layer
            // already resolved.
            _device.Start(ipAddress.ToString(), _port);
        }

    }

    public void Stop()
    {
        if (_device != null)
        {
            // Stopping and then clearing the reference makes a second Stop do nothing and lets a
            // later Start build a fresh connection.
            _device.Stop();
            _device = null;
        }
    }

    private void onResponse(string message)
    {
        if (_onMessage != null)
        {
            // Replace removes every occurrence, not just a prefix: "!1PWR01" followed by \x1a\r\n
            // becomes "PWR01" before reaching onMessage.
            string tmpIncMess = message.Replace("!1", "").Replace("\x1a" + "\r" + "\n", "");
            _onMessage(tmpIncMess);
        }

    }

    /// <summary>
    /// Sends at most one command per call, and jsonResponse is never anything but the empty string.
    /// Commands that take a value read it from a "desiredValue" entry; if the entry is missing, or
    /// its value fails parsing or the range check, nothing is sent. Any exception, including one
    /// from a null parameters dictionary in a case that reads it, is caught and only written to the
    /// console, so the caller cannot tell a failed send from a successful one.
    /// </summary>
    public void ExecuteCommand(EmsEISCPCommand command, Dictionary<string, string> parameters, out string jsonResponse)
    {
        System.Console.WriteLine("--> " + command);
        // Assigned before anything else because an out parameter must be set on every path,
        // including when _device is null.
        jsonResponse = "";

        if (_device != null)
        {
            try
            {

                // A command with no case here falls through the switch and sends nothing; the
                // power and navigation cases ignore parameters entirely.
                switch (command)
                {
                    //Nav
                    case EmsEISCPCommand.On:
                        _device.SendCommand("PWR01");
                        break;
                    case EmsEISCPCommand.Off:
                        _device.SendCommand("PWR00");
                        break;
                    case EmsEISCPCommand.NavUp:
                        _device.SendCommand("OSDUP");
                        break;
                    case EmsEISCPCommand.NavDown:
                        _device.SendCommand("OSDDOWN");
                        break;
                    case EmsEISCPCommand.NavLeft:
                        _device.SendCommand("OSDLEFT");
                        break;
                    case EmsEISCPCommand.NavRight:
                        _device.SendCommand("OSDRIGHT");
                        break;
                    case EmsEISCPCommand.NavEnter:
                        _device.SendCommand("OSDENTER");
                        break;
                    case EmsEISCPCommand.NavExit:
                        _device.SendCommand("OSDEXIT");
                        break;
                    case EmsEISCPCommand.NavHome:
                        _device.SendCommand("OSDHOME");
                        break;
                    case EmsEISCPCommand.NavQuick_AV_Setup:
                        _device.SendCommand("OSDQUICK");
                        break;


                    //Volume
                    case EmsEISCPCommand.VolumeVal:
                        string tmpVolumeVal = "";
                        if (parameters.TryGetValue("desiredValue", out tmpVolumeVal))
                        {
                            int tmpVolValue = Int32.MinValue;
                            // desiredValue is read as hexadecimal, checked against 0..200 in
                            // decimal and written back as two uppercase hex digits. For example,
                            // "1a" gives 26 and sends MVL1A, and "C8" gives 200 and sends MVLC8.
                            // "C9" (201) is dropped, and a decimal-looking "50" is taken as hex,
                            // i.e. 80, and sends MVL50. The upper bound also keeps the output at
                            // two digits.
                            if (!string.IsNullOrEmpty(tmpVolumeVal) && Int32.TryParse(tmpVolumeVal, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out tmpVolValue))
                            {
                                if (tmpVolValue >= 0 && tmpVolValue <= 200)
                                    _device.SendCommand("MVL" + tmpVolValue.ToString("X2"));
                            }
                        }
                        break;
                    // The stepped volume commands read no parameters, so they work with an empty
                    // or null dictionary.
                    case EmsEISCPCommand.VolumeUp:
                        _device.SendCommand("MVLUP");
                        break;
                    case EmsEISCPCommand.VolumeDown:
                        _device.SendCommand("MVLDOWN");
                        break;
                    case EmsEISCPCommand.VolumeUp1:
                        _device.SendCommand("MVLUP1");
                        break;
                    case EmsEISCPCommand.VolumeDown1:
                        _device.SendCommand("MVLDOWN1");
                        break;
                    case EmsEISCPCommand.Mute:
                        string tmpMute = "";
                        if (parameters.TryGetValue("desiredValue", out tmpMute))
                        {
                            bool tmpMuteValue = false;
                            // bool.TryParse accepts only true or false, in any letter case, so "1"
                            // or "on" sends no mute command.
                            if (!string.IsNullOrEmpty(tmpMute) && bool.TryParse(tmpMute, out tmpMuteValue))
                            {
                                if (tmpMuteValue)
                                    _device.SendCommand("AMT01");
                                else
                                    _device.SendCommand("AMT00");
                            }
                        }
                        break;
                    /*Source*/
                    case EmsEISCPCommand.Sources:
                        string tmpSource = "";
                        if (parameters.TryGetValue("desiredValue", out tmpSource))
                        {
                            // The value is compared case-insensitively with the EmsEISCPSource
                            // member names; for example, "usb_front" matches Usb_Front and sends
                            // SLI29. A name with no match sends nothing, and a null value throws
                            // in ToLower and ends in the catch below.
                            if (tmpSource.ToLower() == (EmsEISCPSource.Cbl_Sat.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI01");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Game.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI02");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.AUX.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI03");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.BD_DVD.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI10");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Strm_Box.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI11");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Tv.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI12");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Phono.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI22");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.CD.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI23");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.FM.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI24");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.AM.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI25");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Tuner.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI26");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Usb_Front.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI29");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Net.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI2B");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Usb_Toggle.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI2C");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Bt_Audio.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI2E");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Hdmi_5.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI55");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Hdmi_6.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI56");
                            }
                            else if (tmpSource.ToLower() == (EmsEISCPSource.Hdmi_7.ToString().ToLower()))
                            {
                                _device.SendCommand("SLI57");
                            }
                        }

                        break;
                    case EmsEISCPCommand.TunerFrequency:
                        // The value is appended after TUN unchanged and unvalidated, so its format
                        // must already be what the device expects; it is also echoed to the
                        // console.
                        if (parameters.ContainsKey("desiredValue"))
                        {
                             System.Console.WriteLine("TUN" + parameters["desiredValue"]);
                            _device.SendCommand("TUN" + parameters["desiredValue"]);
                        }
                        break;
                    case EmsEISCPCommand.TunerBand:
                        _device.SendCommand("TUNBAND");
                        break;
                    case EmsEISCPCommand.TunerDirect:
                        _device.SendCommand("TUNDIRECT");
                        break;
                    // TunerDirect0 to TunerDirect9 each send a single digit after TUN.
                    case EmsEISCPCommand.TunerDirect0:
                        _device.SendCommand("TUN0");
                        break;
                    case EmsEISCPCommand.TunerDirect1:
                        _device.SendCommand("TUN1");
                        break;
                    case EmsEISCPCommand.TunerDirect2:
                        _device.SendCommand("TUN2");
                        break;
                    case EmsEISCPCommand.TunerDirect3:
                        _device.SendCommand("TUN3");
                        break;
                    case EmsEISCPCommand.TunerDirect4:
                        _device.SendCommand("TUN4");
                        break;
                    case EmsEISCPCommand.TunerDirect5:
                        _device.SendCommand("TUN5");
                        break;
                    case EmsEISCPCommand.TunerDirect6:
                        _device.SendCommand("TUN6");
                        break;
                    case EmsEISCPCommand.TunerDirect7:
                        _device.SendCommand("TUN7");
                        break;
                    case EmsEISCPCommand.TunerDirect8:
                        _device.SendCommand("TUN8");
                        break;
                    case EmsEISCPCommand.TunerDirect9:
                        _device.SendCommand("TUN9");
                        break;
                    case EmsEISCPCommand.USBPlayPause:
                        // The transport commands are fixed strings, including the slash in P/P and
                        // REP/SHF.
                        _device.SendCommand("NTCP/P");
                        break;
                    case EmsEISCPCommand.USBPrev:
                        _device.SendCommand("NTCTRDN");
                        break;
                    case EmsEISCPCommand.USBNext:
                        _device.SendCommand("NTCTRUP");
                        break;
                    case EmsEISCPCommand.USBRepeatShuffle:
                        _device.SendCommand("NTCREP/SHF");
                        break;

                    /*
                     * Listening Mode
                     */

                    case EmsEISCPCommand.ListeningModeStereo:
                        // Each listening mode maps to its own fixed two-character code after LMD.
                        // The codes are not contiguous, so a new mode needs its own case rather
                        // than an offset.
                        _device.SendCommand("LMD00");
                        break;
                    case EmsEISCPCommand.ListeningModeDirect:
                        _device.SendCommand("LMD01");
                        break;
                    case EmsEISCPCommand.ListeningModeFilm:
                        _device.SendCommand("LMD03");
                        break;
                    case EmsEISCPCommand.ListeningModeAction:
                        _device.SendCommand("LMD05");
                        break;
                    case EmsEISCPCommand.ListeningModeMusical:
                        _device.SendCommand("LMD06");
                        break;
                    case EmsEISCPCommand.ListeningModeOrchestra:
                        _device.SendCommand("LMD08");
                        break;
                    case EmsEISCPCommand.ListeningModeUnplugged:
                        _device.SendCommand("LMD09");
                        break;
                    case EmsEISCPCommand.ListeningModeStudioMix:
                        _device.SendCommand("LMD0A");
                        break;
                    case EmsEISCPCommand.ListeningModeTvLogic:
                        _device.SendCommand("LMD0B");
                        break;
                    case EmsEISCPCommand.ListeningModeAllChannelStereo:
                        _device.SendCommand("LMD0C");
                        break;
                    case EmsEISCPCommand.ListeningModeFSSurround:
                        _device.SendCommand("LMD0D");
                        break;
                    case EmsEISCPCommand.ListeningModeEnhanced7Enhanced:
                        _device.SendCommand("LMD0E");
                        break;
                    case EmsEISCPCommand.ListeningModeMono:
                        _device.SendCommand("LMD0F");
                        break;
                    case EmsEISCPCommand.ListeningModePureDirect:
                        _device.SendCommand("LMD11");
                        break;
                    case EmsEISCPCommand.ListeningModeFullMono:
                        _device.SendCommand("LMD13");
                        break;
                    case EmsEISCPCommand.ListeningModeMultiZoneMusic:
                        _device.SendCommand("LMD1F");
                        break;
                    case EmsEISCPCommand.ListeningModeStraightDecode:
                        _device.SendCommand("LMD40");
                        break;
                    case EmsEISCPCommand.ListeningModeDolbyAtmosFilm:
                        _device.SendCommand("LMD80");
                        break;
                    case EmsEISCPCommand.ListeningModeDolbyAtmosMusic:
                        _device.SendCommand("LMD81");
                        break;
                    case EmsEISCPCommand.ListeningModeDTSCinema:
                        _device.SendCommand("LMD82");
                        break;
                    case EmsEISCPCommand.ListeningModeDTSMusic:
                        _device.SendCommand("LMD83");
                        break;
                    case EmsEISCPCommand.ListeningModeDolbyAtmosGame:
                        _device.SendCommand("LMD86");
                        break;
                    case EmsEISCPCommand.ListeningModeAutoSurround:
                        _device.SendCommand("LMDFF");
                        break;
                    case EmsEISCPCommand.SavePreset:
                        string tmpSaveVal = "";
                        if (parameters.TryGetValue("desiredValue", out tmpSaveVal))
                        {
                            int tmpSaveValue = Int32.MinValue;
                            // Same hex parsing and 0..200 limit as VolumeVal, written as two hex
                            // digits after PRM; for example, "0A" sends PRM0A.
                            if (!string.IsNullOrEmpty(tmpSaveVal) && Int32.TryParse(tmpSaveVal, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out tmpSaveValue))
                            {
                                if (tmpSaveValue >= 0 && tmpSaveValue <= 200)
                                    _device.SendCommand("PRM" + tmpSaveValue.ToString("X2"));
                            }
                        }
                        break;
                    case EmsEISCPCommand.PresetValue:
                        string tmpPresVal = "";
                        if (parameters.TryGetValue("desiredValue", out tmpPresVal))
                        {
                            int tmpPresValue = Int32.MinValue;
                            // Presets are limited to 0..40 in decimal, which is 00 to 28 in the
                            // hex text; "28" sends PRS28, while "29" (41) is ignored.
                            if (!string.IsNullOrEmpty(tmpPresVal) && Int32.TryParse(tmpPresVal, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out tmpPresValue))
                            {
                                if (tmpPresValue >= 0 && tmpPresValue <= 40)
                                    _device.SendCommand("PRS" + tmpPresValue.ToString("X2"));
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {

                // Console output is the only trace of a failure; the exception is not rethrown.
                System.Console.WriteLine("Error in EISPC ExecuteCommand --> " + ex.Message);
            }
        }

    }
    /// <summary>
    /// Runs from the device's connected event and sends six queries, for power, volume, mute,
    /// input, listening mode and tuner, which are the same prefixes ExecuteCommand uses to set
    /// them. Their replies arrive through onResponse and reach onMessage like any other message, so
    /// the listener learns the initial state without sending its own request.
    /// </summary>
    private void RefreshParameters() {

        //Chiamate x inizializzare lo stato dopo la connessione
        if (_device != null)
        {
            _device.SendCommand("PWRQSTN");
            _device.SendCommand("MVLQSTN");
            _device.SendCommand("AMTQSTN");
            _device.SendCommand("SLIQSTN");
            _device.SendCommand("LMDQSTN");
            _device.SendCommand("TUNQSTN");
        }

    }
}
