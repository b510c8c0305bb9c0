/*
 * Links an EVEColor to an optional EVESwitch and to the global EVEInfo with UID EVEInfo999998,
 * used as a data tunnel. Turning the light off saves the current colour in oldColor and writes 0;
 * turning it on writes oldColor back. Tunnel requests carrying switchValue do the same. Rgb_Change
 * reads the colour's top byte as a marker, and configure must be called after rgb and switchOnOff
 * are assigned.
 */
namespace RGBSwitch
{
    using System;
    using System.Collections.Generic;
    using GarvoTix;
    using Logic.Components.EVE;

    public class widgetFunction
    {
        #region Variables

        public EVEParameter source;
        public RGBSwitch_Plugin.RGBSwitch_Base baseObject;
        public EVEColor rgb;
        public EVESwitch switchOnOff;

        #endregion Variables

        #region Private members

        /// <summary>
        /// Starts at 0, so switching on before any off or colour write restores 0.
        /// </summary>
        private uint oldColor;

        #endregion Private members

        /// <summary>
        /// Connect the color, switch and data tunnel events
        /// </summary>
        public void configure()
        {
            try
            {
                if (rgb != null)
                {
                    rgb.Change += new global::GarvoTix.Component.ChangingHandler(Rgb_Change);
                }

                if (switchOnOff != null)
                {
                    switchOnOff.toON += new global::GarvoTix.Component.ChangingHandler(SwitchOnOff_toON);
                    switchOnOff.toOFF += new global::GarvoTix.Component.ChangingHandler(SwitchOnOff_toOFF);
                }

                // If this UID resolves to a non-EVEInfo component, the cast throws and the catch
                // drops it; the rgb and switch handlers are already attached by then.
                EVEInfo logicDataTunnel = (EVEInfo)PlugIn.globalComponentList.searchUID("EVEInfo999998");
                if (logicDataTunnel != null)
                {
                    logicDataTunnel.Change += new global::GarvoTix.Component.ChangingHandler(LogicDataTunnel_Change);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SwitchOnOff_toOFF(object sender, ComponentChangeEventArgs ca)
        {
            // Saves the colour before zeroing it, so the on handler can restore it.
            oldColor = rgb.getValueAsUInt();
            rgb.updateValue("0");
        }

        private void SwitchOnOff_toON(object sender, ComponentChangeEventArgs ca)
        {
            rgb.updateValue(oldColor);
        }

        private void Rgb_Change(object sender, ComponentChangeEventArgs ca)
        {
            uint color = rgb.getValueAsUInt();

            // Top byte of the colour: for 0x01FF0000 it is 1, so oldColor is restored; for
            // 0x00FF0000 it is 0 and nothing happens; for 0x80FF0000 the colour is remembered. The
            // "0" written on switch-off has top byte 0, so it never overwrites oldColor.
            switch (Convert.ToInt32(color >> 24) & 0xFF)
            {
                case 0:
                    break;
                case 1:
                    rgb.updateValue(oldColor);
                    break;
                default:
                    oldColor = rgb.getValueAsUInt();
                    break;
            }
        }

        private void LogicDataTunnel_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Only write changes to the tunnel are handled.
            if (ca._msg.changeType != global::GarvoTix.Component.eChangeType.write)
                return;

            string message = ((EVEInfo)sender).getValueAsString();
            if (String.IsNullOrEmpty(message) || String.IsNullOrWhiteSpace(message))
                return;

            try
            {
                LogicDataTunnelProtocol packet = LogicDataTunnelProtocol.ToLogicDataTunnelProtocol(message, LogicDataTunnelProtocol.EVELogicID);
                // Only requests for RGB lights whose reference matches this widget's
                // parameterID are acted on; all other packets are dropped.
                if (packet != null
                    && packet.command == ELogicDataTunnelCommandType.Request
                    && packet.plugin == ELogicDataTunnelPluginType.RGBLight
                    && packet.componentReference == rgb.parameterID.ToString())
                {
                    // Decodes the packet's parameter string into key/value pairs.
                    Dictionary<string, string> parameters = msUPnPMessage.DecodeMessageParameters(packet.parameters);
                    if (parameters.ContainsKey("switchValue"))
                    {
                        try
                        {
                            string switchValue = parameters["switchValue"];
                            if (!String.IsNullOrEmpty(switchValue))
                            {
                                bool isOn;
                                // bool.TryParse accepts only "true" or "false" in any case; values
                                // like "1" fail and are ignored.
                                if (bool.TryParse(switchValue, out isOn))
                                {
                                    if (isOn)
                                    {
                                        rgb.updateValue(oldColor);
                                    }
                                    else
                                    {
                                        // Matches SwitchOnOff_toOFF: store the current colour,
                                        // then write 0.
                                        oldColor = rgb.getValueAsUInt();
                                        rgb.updateValue("0");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
