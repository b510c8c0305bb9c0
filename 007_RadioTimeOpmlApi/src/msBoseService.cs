/*
 * Sends remote-control key events to a networked speaker over HTTP. isBoseSystem recognises a
 * supported device by its UPnP manufacturer string. Execute resolves the device's IP through
 * msUPnPServer.GetDeviceIP, picks a fixed XML key message for the requested ECommandType and hands
 * it to HTTPPostMessage. HTTPPostMessage POSTs that message to port 8090 at the /key path and
 * reports success only when the reply's status text is OK. Transport commands such as Play and
 * Stop send a press and a release together in one request, while each ...KeyDown or ...KeyUp
 * command sends only the press or only the release element. The class has no fields, so no state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Upnp;
/// <summary>
/// All members are static, so callers use the type directly and never create an instance.
/// </summary>
class msBoseService
{
    /// <summary>
    /// Exact, case-sensitive comparison against the manufacturer the device reports; any other
    /// spelling, extra whitespace or a null Manufacturer returns false.
    /// </summary>
    public static bool isBoseSystem(Device device)
    {
        if (device.Manufacturer == "Bose Corporation")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when a message was posted and the device answered with status text OK.
    /// jsonResponse must be assigned before the early return below, because C# requires out
    /// parameters to be set on every exit path.
    /// </summary>
    public static bool Execute(ECommandType commandType, Device device, out string jsonResponse, Dictionary<string, string> parameters = null)
    {
        bool bRet = false;
        // A null or empty IP means the device's address could not be resolved; the method then
        // returns false without making any network call.
        string ip = msUPnPServer.GetDeviceIP(device);
        jsonResponse = "";
        if(string.IsNullOrEmpty(ip))
        {
            return false;
        }
        
        // Each case that sends something builds a fixed message string and stores
        // HTTPPostMessage's result in bRet, which is returned once after the switch.
        switch (commandType)
        {
            case ECommandType.GetBass:

                break;
            case ECommandType.SetBass:

                break;
            case ECommandType.GetMute:
                break;
            case ECommandType.SetMute:
                {
                    // A press element followed at once by a release element for the same key, so
                    // one request carries a complete press-and-release of MUTE.
                    string data = "<key state = \"press\" sender = \"Gabbo\">MUTE</key><key state = \"release\" sender = \"Gabbo\" >MUTE</key>";

                    // The HTTP verb is passed in rather than fixed inside HTTPPostMessage; every
                    // case in this switch passes POST.
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.SetVolume:
                break;
            case ECommandType.GetVolume:
                break;

            case ECommandType.Info:
                break;
            case ECommandType.Name:
                break;
            case ECommandType.NextTrack:
                {
                    // Same press-then-release pair as MUTE, here naming the NEXT_TRACK key, so one
                    // call gives one complete key action.
                    string data = "<key state = \"press\" sender = \"Gabbo\">NEXT_TRACK</key><key state = \"release\" sender = \"Gabbo\" >NEXT_TRACK</key>";

                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.PreviousTrack:
                {
                    // Press and release of PREV_TRACK in one body; bRet ends up true only if the
                    // device replied OK.
                    string data = "<key state = \"press\" sender = \"Gabbo\">PREV_TRACK</key><key state = \"release\" sender = \"Gabbo\" >PREV_TRACK</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.NowPlaying:
                break;
            case ECommandType.Pause:
                {
                    // PAUSE is sent as a complete pair; no release-only or press-only variant of
                    // it exists in this switch.
                    string data = "<key state = \"press\" sender = \"Gabbo\">PAUSE</key><key state = \"release\" sender = \"Gabbo\" >PAUSE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.Play: 
                {
                    // PLAY follows the same pattern, and the device's reply decides the result
                    // through HTTPPostMessage's status check.
                    string data = "<key state = \"press\" sender = \"Gabbo\">PLAY</key><key state = \"release\" sender = \"Gabbo\" >PLAY</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;

            case ECommandType.Presets:
                break;

            case ECommandType.Seek:
                break;

            case ECommandType.SetAVTransportURI:
                break;

            case ECommandType.SetZone:
                break;


            case ECommandType.Sources:
                break;


            case ECommandType.Stop:
                {
                    // STOP is the last of the paired transport keys; the cases after it send only
                    // one half of a key action.
                    string data = "<key state = \"press\" sender = \"Gabbo\">STOP</key><key state = \"release\" sender = \"Gabbo\" >STOP</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // From here the ...KeyUp cases send only a release element, so a caller can split one
            // button action into separate requests, for example ThumbsUpKeyDown followed later by
            // ThumbsUpKeyUp.
            case ECommandType.ThumbsUpKeyUp://THUMBS_UP
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >THUMBS_UP</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // Release-only message for THUMBS_DOWN; its press half is sent by ThumbsDownKeyDown
            // further down.
            case ECommandType.ThumbsDownKeyUp://THUMBS_DOWN
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >THUMBS_DOWN</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // BOOKMARK release alone; because press and release are separate requests here, the
            // time between them is set by the caller.
            case ECommandType.BookmarkKeyUp: //BOOKMARK
                {

                    string data = "<key state = \"release\" sender = \"Gabbo\" >BOOKMARK</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }

                }
                break;
            // POWER release element only; a failed or non-OK post leaves the result false.
            case ECommandType.PowerKeyUp://POWER
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >POWER</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // VOLUME_UP release; nothing here changes the volume by a set amount, since the key
            // element carries no value.
            case ECommandType.VolumeUpKeyUp://VOLUME_UP
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >VOLUME_UP</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // VOLUME_DOWN release, the counterpart of VolumeDownKeyDown.
            case ECommandType.VolumeDownKeyUp://VOLUME_DOWN

                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >VOLUME_DOWN</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // The six preset keys each have their own case with a fixed key name, PRESET_1 to
            // PRESET_6, rather than taking a number from parameters.
            case ECommandType.Preset1KeyUp://PRESET_1

                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PRESET_1</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // PRESET_2 release, in the same form as PRESET_1.
            case ECommandType.Preset2KeyUp://PRESET_2
               
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PRESET_2</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.Preset3KeyUp://PRESET_3
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PRESET_3</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // PRESET_4 release; each preset case differs only in the key name inside the element.
            case ECommandType.Preset4KeyUp://PRESET_4
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PRESET_4</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.Preset5KeyUp://PRESET_5
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PRESET_5</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // PRESET_6 release, the last preset key in the release-only group.
            case ECommandType.Preset6KeyUp://PRESET_6
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PRESET_6</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // AUX_INPUT release element only.
            case ECommandType.AuxInputKeyUp://AUX_INPUT
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >AUX_INPUT</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // Shuffle has separate off and on keys rather than one toggle, so the caller picks the
            // state to send.
            case ECommandType.ShuffleOffKeyUp://SHUFFLE_OFF
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >SHUFFLE_OFF</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.ShuffleOnKeyUp://SHUFFLE_ON
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >SHUFFLE_ON</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // Repeat likewise has three fixed keys, REPEAT_OFF, REPEAT_ONE and REPEAT_ALL, each
            // with its own release case.
            case ECommandType.RepeatOffKeyUp://REPEAT_OFF
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >REPEAT_OFF</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;

            case ECommandType.RepeatOneKeyUp://REPEAT_ONE
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >REPEAT_ONE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.RepeatAllKeyUp://REPEAT_ALL
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >REPEAT_ALL</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // PLAY_PAUSE is a key distinct from the PLAY and PAUSE pairs above and is sent here as
            // a release only.
            case ECommandType.PlayPauseKeyUp://PLAY_PAUSE
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >PLAY_PAUSE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // ADD_FAVORITE and REMOVE_FAVORITE are separate keys, each sent as a release-only
            // element.
            case ECommandType.AddFavoriteKeyUp://ADD_FAVORITE

                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >ADD_FAVORITE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.RemoveFavoriteKeyUp://REMOVE_FAVORITE
                {
                    string data = "<key state = \"release\" sender = \"Gabbo\" >REMOVE_FAVORITE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // From here the ...KeyDown cases send only a press element, each matching a ...KeyUp
            // case above by key name.
            case ECommandType.ThumbsUpKeyDown://THUMBS_UP
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">THUMBS_UP</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.ThumbsDownKeyDown://THUMBS_DOWN
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">THUMBS_DOWN</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;

            // BOOKMARK press half; sending only this without BookmarkKeyUp leaves the release to a
            // later call.
            case ECommandType.BookmarkKeyDown://BOOKMARK
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">BOOKMARK</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.PowerKeyDown://POWER
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">POWER</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // VOLUME_UP press element, the counterpart of VolumeUpKeyUp.
            case ECommandType.VolumeUpKeyDown://VOLUME_UP
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">VOLUME_UP</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.VolumeDownKeyDown://VOLUME_DOWN
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">VOLUME_DOWN</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // Preset press cases follow, again one per key name, PRESET_1 to PRESET_6.
            case ECommandType.Preset1KeyDown://PRESET_1
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PRESET_1</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.Preset2KeyDown://PRESET_2
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PRESET_2</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }

                break;
            case ECommandType.Preset3KeyDown://PRESET_3
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PRESET_3</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // PRESET_4 press; the same message shape as the other presets with only the key name
            // changed.
            case ECommandType.Preset4KeyDown://PRESET_4
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PRESET_4</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }

                   
                }
                break;
            case ECommandType.Preset5KeyDown://PRESET_5
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PRESET_5</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.Preset6KeyDown://PRESET_6
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PRESET_6</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }

                break;
            // AUX_INPUT press, paired by name with AuxInputKeyUp.
            case ECommandType.AuxInputKeyDown://AUX_INPUT

                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">AUX_INPUT</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }

                break;
            // Shuffle and repeat press cases mirror the release ones, one fixed key per state.
            case ECommandType.ShuffleOffKeyDown://SHUFFLE_OFF
                {
                    
                    string data = "<key state = \"press\" sender = \"Gabbo\">SHUFFLE_OFF</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.ShuffleOnKeyDown://SHUFFLE_ON
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">SHUFFLE_ON</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.RepeatOffKeyDown://REPEAT_OFF
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">REPEAT_OFF</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.RepeatOneKeyDown://REPEAT_ONE
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">REPEAT_ONE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.RepeatAllKeyDown://REPEAT_ALL
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">REPEAT_ALL</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // PLAY_PAUSE press half, matching PlayPauseKeyUp.
            case ECommandType.PlayPauseKeyDown://PLAY_PAUSE
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">PLAY_PAUSE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.AddFavoriteKeyDown://ADD_FAVORITE
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">ADD_FAVORITE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            // REMOVE_FAVORITE press, the last key case before Unknown.
            case ECommandType.RemoveFavoriteKeyDown://REMOVE_FAVORITE
                {
                    string data = "<key state = \"press\" sender = \"Gabbo\">REMOVE_FAVORITE</key>";
                    if (HTTPPostMessage(ip, data, "POST"))
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
                break;
            case ECommandType.Unknown:

                break;
        }


        // A single return point: bRet holds the outcome of the one post made in the selected case.
        return bRet;
    }

   

    /// <summary>
    /// Posts data to the device's key endpoint and returns true only if a reply arrives whose
    /// status text is OK. Any exception is caught, so callers get false instead of an exception.
    /// </summary>
    private static bool HTTPPostMessage(String ip, String data, String method)
    {
        bool bRet = false;
        try
        {
            // Scheme, port 8090 and the /key path are added here, so ip must be bare host text
            // with no scheme or port of its own.
            System.Net.WebRequest request = System.Net.WebRequest.Create("http://" + ip + ":8090/key");

            request.Method = method;

            // The body is encoded as UTF-8 before ContentLength is set, so the length counts bytes
            // rather than characters.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);

            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;

            // The full body must be written and the stream closed before GetResponse, which sends
            // the request and waits for the reply.
            System.IO.Stream os = request.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            os.Close();

            // For HTTP error statuses or network failures, GetResponse throws WebException, and
            // the catch below turns that into a false return.
            System.Net.WebResponse resp = request.GetResponse();
           

            string statusDescription = ((System.Net.HttpWebResponse)resp).StatusDescription;
            // The reason phrase is compared case-insensitively with "ok", so a 2xx reply whose
            // phrase differs, such as a 204 with "No Content", leaves bRet false.
            if (statusDescription.ToLower() == "ok")
            {
                bRet = true;
            }
            // The reply body is read to the end before the reader, stream and response are closed,
            // which releases the connection.
            os = resp.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(os);
            String result = sr.ReadToEnd();
            sr.Close();
            os.Close();
            resp.Close();
        }
        catch (Exception e)
        {
            // Any exception, from building the request, writing or reading, is written to the
            // console. If it occurs while the body is being read, bRet may already be true and is
            // still returned.
            System.Console.WriteLine(e.Message);
        }

        return bRet;
    }


}
