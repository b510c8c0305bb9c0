using System;
using System.Collections.Generic;
using GarvoTix;
using Logic;
using Logic.Components;
using Logic.Components.EVE;
using System.Net.Sockets;

/// <summary>
/// Maps a two-state panel parameter to a held volume-up key: ON sends the key-down and OFF sends
/// the key-up, so the player keeps stepping volume while the switch stays ON. Both listeners must
/// be attached or the key would never be released.
/// </summary>
class commandVolumeUp : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        // The error text from Execute is received here but not read, so a failed command leaves no
        // trace in this handler.
        string errorMessage = "";
        server.Execute(UDN, ECommandType.VolumeUpKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.VolumeUpKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Same key-down/key-up pairing as the volume-up command, for the volume-down key.
/// </summary>
class commandVolumeDown : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.VolumeDownKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.VolumeDownKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Preset commands follow the press/release pattern: ON is the key-down, OFF the key-up. The player
/// sees a full key press only after both edges arrive, in that order.
/// </summary>
class commandPreset1 : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset1KeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset1KeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Second preset key, same ON/OFF to key-down/key-up mapping.
/// </summary>
class commandPreset2 : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset2KeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset2KeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Third preset key, same ON/OFF to key-down/key-up mapping.
/// </summary>
class commandPreset3 : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset3KeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset3KeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Fourth preset key, same ON/OFF to key-down/key-up mapping.
/// </summary>
class commandPreset4 : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset4KeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset4KeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Fifth preset key, same ON/OFF to key-down/key-up mapping.
/// </summary>
class commandPreset5 : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset5KeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset5KeyDown, out errorMessage, null);
    }
}


/// <summary>
/// Sixth preset key, same ON/OFF to key-down/key-up mapping.
/// </summary>
class commandPreset6 : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset6KeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Preset6KeyDown, out errorMessage, null);
    }
}


/// <summary>
/// Aux input key. The listeners are attached ON first here, but each handler is independent, so the
/// attach order does not change what is sent.
/// </summary>
class commandAuxInput : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.AuxInputKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.AuxInputKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Shuffle-off key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandShuffleOff : commandBase
{
    public override void init()
    {
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ShuffleOffKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ShuffleOffKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Shuffle-on key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandShuffleOn : commandBase
{
    public override void init()
    {
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ShuffleOnKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ShuffleOnKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Repeat-off key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandRepeatOff : commandBase
{
    public override void init()
    {
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RepeatOffKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RepeatOffKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Repeat-one key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandRepeatOne : commandBase
{
    public override void init()
    {
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RepeatOneKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RepeatOneKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Repeat-all key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandRepeatAll : commandBase
{
    public override void init()
    {
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RepeatAllKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RepeatAllKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Play/pause is sent as a key press/release pair, unlike the one-shot Play and Pause commands
/// below.
/// </summary>
class commandPlayPause : commandBase
{
    public override void init()
    {
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.PlayPauseKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.PlayPauseKeyDown, out errorMessage, null);
    }
}


/// <summary>
/// Add-favorite key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandAddFavorite : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.AddFavoriteKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.AddFavoriteKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Two-way volume binding: slider moves are sent to the player as SetVolume, and volume reports
/// from the player are written back into the slider.
/// </summary>
class commandVolume : commandBase
{
    public override void init()
    {
        // :: Add event to be called in case of change.
        EVESlider slider = dispatcher as EVESlider;

        // The device-update listener is attached even when the dispatcher is not a slider. The
        // update handler casts the dispatcher to EVESlider again, so it relies on the dispatcher
        // being a slider.
        server.onDeviceUpdate +=new msUPnPDeviceUpdate(onDeviceUpdate);

        if (slider != null)
        {
            slider.Change += new GarvoTix.Component.ChangingHandler(Slider_Change);
        }
    }

    // ----------------------- Listener to real Component -----------------------

    private void Slider_Change(Object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
    
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        // The slider's current value is passed as the string to use for DesiredVolume.
        parameters.Add("DesiredVolume", ca.comp.getValueAsString());

        server.Execute(UDN, ECommandType.SetVolume, out errorMessage, parameters);
    }

    /// <summary>
    /// Only updates for this command's own device (matching UDN) and carrying a "volume" argument
    /// are applied; all other updates are ignored.
    /// </summary>
    private void onDeviceUpdate(msUPnPChangeDescriptor descriptor, string udn)
    {
        if (udn == UDN)
        {
            if (descriptor != null)
            {
                if (descriptor.arguments.ContainsKey("volume"))
                {
                    // The reported volume is stored in the slider as it is, on the same scale
                    // that Slider_Change sends as DesiredVolume.
                    if(descriptor.arguments["volume"] != (dispatcher as EVESlider).getValueAsString())
                    {
                        (dispatcher as EVESlider).updateValue(descriptor.arguments["volume"]);
                    }
                }
            }
        }
    }
}

/// <summary>
/// One-shot command: only the ON edge sends Play; OFF does nothing. A null dispatcher is tolerated
/// here only, so init runs without one.
/// </summary>
class commandPlay : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        if(dispatcher!=null)
            dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Play, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sends Pause.
/// </summary>
class commandPause : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Pause, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sends PreviousTrack.
/// </summary>
class commandPreviousTrack: commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.PreviousTrack, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sends Stop.
/// </summary>
class commandStop: commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.Stop, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sends NextTrack.
/// </summary>
class commandNextTrack: commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.NextTrack, out errorMessage, null);
    }
}

/// <summary>
/// Thumbs-up key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandThumbsUp : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ThumbsUpKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ThumbsUpKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Thumbs-down key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandThumbsDown : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ThumbsDownKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.ThumbsDownKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Bookmark key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandBookmark : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.BookmarkKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.BookmarkKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Power key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandPower : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.PowerKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.PowerKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Remove-favorite key as a press/release pair driven by the parameter's ON and OFF edges.
/// </summary>
class commandRemoveFavorite : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RemoveFavoriteKeyUp, out errorMessage, null);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.RemoveFavoriteKeyDown, out errorMessage, null);
    }
}

/// <summary>
/// Mute follows the switch: ON sends SetMute with DesiredMute "true", OFF with "false".
/// </summary>
class commandMute : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toOFF += new GarvoTix.Component.ChangingHandler(Dispatcher_toOFF);
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toOFF(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("DesiredMute", "false");

        server.Execute(UDN, ECommandType.SetMute, out errorMessage, parameters);
    }

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("DesiredMute", "true");

        server.Execute(UDN, ECommandType.SetMute, out errorMessage, parameters);
    }
}

/// <summary>
/// One-shot command: only the ON edge sets play mode NORMAL.
/// </summary>
class commandPlayModeNormal : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.SetPlayModeNormal, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sets play mode REPEAT_ALL.
/// </summary>
class commandPlayModeRepeatAll : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.SetPlayModeRepeatAll, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sets play mode REPEAT_ONE.
/// </summary>
class commandPlayModeRepeatOne : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.SetPlayModeRepeatOne, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sets play mode SHUFFLE_NOREPEAT.
/// </summary>
class commandPlayModeShuffleNoRepeat : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.SetPlayModeShuffleNoRepeat, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sets play mode SHUFFLE.
/// </summary>
class commandPlayModeShuffle : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.SetPlayModeShuffle, out errorMessage, null);
    }
}

/// <summary>
/// One-shot command: only the ON edge sets play mode SHUFFLE_REPEAT_ONE.
/// </summary>
class commandPlayModeShuffleRepeatOne : commandBase
{
    public override void init()
    {
        // :: Add listener to target EVEParameter to start command.
        dispatcher.toON += new GarvoTix.Component.ChangingHandler(Dispatcher_toON);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Dispatcher_toON(object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";
        server.Execute(UDN, ECommandType.SetPlayModeShuffleRepeatOne, out errorMessage, null);
    }
}

/// <summary>
/// Each new text of the info parameter is played as a URL: SetAVTransportURI with CurrentURI set
/// to the text, followed by Play (autoplay).
/// </summary>
class commandPlayUrl : commandBase
{
    public override void init()
    {
        // :: Add event to be called in case of change.
        dispatcher.Change += new GarvoTix.Component.ChangingHandler(Info_Change);
    }

    // ----------------------- Listener to real Component -----------------------

    private void Info_Change(Object sender, ComponentChangeEventArgs ca)
    {
        string errorMessage = "";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("CurrentURI", ca.comp.getValueAsString());
        parameters.Add("autoplay", "true");

        server.Execute(UDN, ECommandType.SetAVTransportURI, out errorMessage, parameters);
    }
}

/// <summary>
/// Holds what every command needs: the UPnP server, the target device UDN and the panel parameter
/// that triggers it. All three must be set before init is called, since the subclasses dereference
/// server and dispatcher without checks.
/// </summary>
class commandBase
{
    private msUPnPServer _server = null;
    public msUPnPServer server
    {
        get
        {
            return _server;
        }
        set
        {
            _server=value;
        }
    }

    private string _udn = "";
    public string UDN
    {
        get
        {
            return _udn;
        }
        set
        {
            _udn = value;
        }
    }

    private EVEParameter _dispatcher = null;

    public EVEParameter dispatcher
    {
        get
        {
            return _dispatcher;
        }
        set
        {
            _dispatcher = value;
        }
    }

    /// <summary>
    /// Subclasses override this to attach their listeners. The base version attaches nothing.
    /// </summary>
    public virtual void init()
    {
       
    }
}
