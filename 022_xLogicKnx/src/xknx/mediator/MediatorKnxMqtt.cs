/*
 * Bridges MQTT messages and the KNX driver adapter in both directions. The constructor registers
 * this object as mediator on both the MQTT channel and the adapter; both then deliver messages to
 * Notify, which routes MQTT messages to FromMqttToKnx and EVE messages to FromEVEToMqtt. Incoming
 * topics update the adapter's status, trigger start, sync or debug actions, or carry group values
 * that are converted and written into the EVE parameters found through the adapter's reverse
 * address map. Outgoing EVE messages become MQTT publishes under the channel's header prefix.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Jalrovex.Converters.ColorsUtils;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils.Combo;
using xLogicKnx.Datapoints;
using xLogicKnx.Knx2Parameters;
using MessageFunction = bus_channel.Message.MessageFunction;

namespace xknx.mediator
{
    public class MediatorKnxMqtt : IMediator
    {
         /// <summary>
         /// Channel that both delivers incoming MQTT messages and carries every outgoing publish.
         /// </summary>
         private bus_channel.Mqtt.bus_channel_mqtt bus_channel;
        private xKnxLogic_Plugin.xknxDriverAdapter client;
        
        /// <summary>
        /// Dereferences both arguments, so neither may be null; after each SetMediator call that
        /// side can deliver messages to Notify.
        /// </summary>
        public MediatorKnxMqtt(bus_channel.Mqtt.bus_channel_mqtt bus_channel, xKnxLogic_Plugin.xknxDriverAdapter driver)
        {
            this.bus_channel = bus_channel;
            this.bus_channel.SetMediator(this);
            client = driver;
            client.SetMediator(this);
        }
        

        /// <summary>
        /// Messages of any other type are ignored; clearing ev only drops the local reference.
        /// </summary>
        public void Notify(object sender, bus_channel.Message.IMessage ev)
        {
            if (ev is bus_channel.Message.MqttMessage)
            {
                FromMqttToKnx(bus_channel, (bus_channel.Message.MqttMessage)ev);
            }
            else if (ev is bus_channel.Message.EveMessage)
            {
                FromEVEToMqtt(client, (bus_channel.Message.EveMessage)ev);
            }

            ev = null;
        }

        /// <summary>
        /// Topics are compared whole, so the fixed cases match only these exact strings; any
        /// exception is logged through EVEdebug and not rethrown.
        /// </summary>
        private void FromMqttToKnx(bus_channel.Mqtt.bus_channel_mqtt sender,
            bus_channel.Message.MqttMessage message)
        {
            try
            {
                switch (message.topic)
                {
                    case "/group/rs":
                        NewValue(sender, message);
                        break;
                    case "/fisic/ev":
                        client.baseObj.EVEdebug("FISIC EVENT " + message.payload, null, EveLog.INFO_LOW);
                        break;
                    case "/debug_logic/ev":
                        client.setDebug(message.payload);
                        break;
                    case "/heartbeat/ev":
                        client._status.UpdateHeartBeat();
                        break;
                    case "/awake/ev":
                        client.baseObj.EVEdebug("Received Awake event", client.baseObj, EveLog.INFO_LOW);
                        // Blocks the handling thread for 500 ms before the KNX start request is
                        // sent.
                        System.Threading.Thread.Sleep(500);
                        FromEVEToMqtt(client,
                            new bus_channel.Message.EveMessage(new Newtonsoft.Json.Linq.JObject(),
                                MessageFunction.knx_start));
                        break;
                    case "/bus_connected/ev":
                        client.baseObj.EVEdebug("Received bus_connected event", client.baseObj, EveLog.INFO_LOW);
                        // Order matters here: the status is marked connected, all groups are
                        // pushed to the driver, and only then is a read of all groups requested.
                        client._status.setBusConnected();
                        client.SendAllGroupsToDriver();
                        client.ReadAllGroups();
                        break;
                    case "/bus_disconnected/ev":
                        client._status.setBusDisconnected();
                        break;
                    // A plain "connected" topic also sends the KNX start request, with no delay.
                    case "connected":
                        client.baseObj.EVEdebug("CONNECTED MQTT", client.baseObj, EveLog.INFO_LOW);
                        FromEVEToMqtt(client,
                            new bus_channel.Message.EveMessage(new Newtonsoft.Json.Linq.JObject(),
                                MessageFunction.knx_start));
                        break;
                    default:
                        // Per-group topics end in group/<address>/ev; for "h/group/1-2-3/ev" the
                        // split ends with "group", "1-2-3", "ev" and "1-2-3" is passed on. A topic
                        // with fewer than three segments throws here and reaches the catch.
                        var split = message.topic.Split('/');
                        if (split[split.Length - 1] == "ev" && split[split.Length - 3] == "group")
                            NewValue(sender, message, split[split.Length - 2]);
                        break;
                }
            }
            catch (Exception e)
            {
                client.baseObj.EVEdebug(e.Message, null, EveLog.INFO_LOW);
            }

            message = null;
            sender = null;
        }

        /// <summary>
        /// Maps each function to a topic under _header; config, add and write send the message text
        /// as payload, read-all and start send an empty payload, and any other function publishes
        /// nothing.
        /// </summary>
        private void FromEVEToMqtt(xKnxLogic_Plugin.xknxDriverAdapter sender,
            bus_channel.Message.EveMessage message)
        {
            switch (message.function)
            {
                case MessageFunction.knxconfig:
                    this.bus_channel.Send(new bus_channel.Message.MqttMessage(this.bus_channel._header + "/knxconfig/wr",
                        message.ToString()));
                    break;
                case MessageFunction.group_add:
                    this.bus_channel.Send(new bus_channel.Message.MqttMessage(this.bus_channel._header + "/group/add",
                        message.ToString()));
                    break;
                case MessageFunction.group_write:
                    this.bus_channel.Send(new bus_channel.Message.MqttMessage(this.bus_channel._header + "/group/wr",
                        message.ToString()));
                    break;
                case MessageFunction.groups_read:
                    this.bus_channel.Send(
                        new bus_channel.Message.MqttMessage(this.bus_channel._header + "/groups/rd", ""));
                    break;
                case MessageFunction.knx_start:
                    this.bus_channel.Send(
                        new bus_channel.Message.MqttMessage(this.bus_channel._header + "/start_knx/wr", ""));
                    break;
            }

            message = null;
            sender = null;
        }
        
        /// <summary>
        /// Handles a payload whose JSON carries address, datapoint and value; the datapoint only
        /// gates processing, since DptFactory must know it but each matched parameter then uses its
        /// own converter from client._map.
        /// </summary>
        private void NewValue(bus_channel.Mqtt.bus_channel_mqtt sender,
            bus_channel.Message.MqttMessage message)
        {
            try
            {
                var jsondata_class = JsonConvert.DeserializeObject<JObject>(message.payload);

                JToken token = null;
                IConvertable conv = null;

                if (jsondata_class.TryGetValue("datapoint", out token))
                {
                    conv = DptFactory.Get(token.ToString());
                }

                if (conv != null)
                {
                    JToken address = null;
                    // The address must be a key of the reverse map, which can list several EVE
                    // parameters for one group address.
                    if (jsondata_class.TryGetValue("address", out address) && client._reverseMap.ContainsKey(address.ToString()))
                    {
                        foreach (var eveParam in client._reverseMap[address.ToString()])
                        {
                            conv = client._map[eveParam].Convertable;
                            // The value field is turned back into text and parsed again as a JSON
                            // object before the converter reads it.
                            var val = conv.FromJsonToValue(JsonConvert.DeserializeObject<JObject>(jsondata_class["value"].ToString()));
                            
                            // A null result ends the whole call, so parameters after this one in
                            // the list are not updated.
                            if (val == null)
                            {
                                if(client._debug)
                                    client.baseObj.EVEdebug(address + " sent null value param:" + eveParam.EVE_ID,client.baseObj, EveLog.INFO_LOW);
                                return;
                            }
                            if (client._debug)
                                client.baseObj.EVEdebug("Setting " + val + " to param:" + eveParam.EVE_ID,client.baseObj, EveLog.INFO_LOW);
                            
                            // Dispatch by parameter type: sliders take the value as an int
                            // percent, colors merge it in SetColor, byte parameters store the
                            // combo index matching the value's text, and any other type takes the
                            // value as is.
                            if (eveParam is EVESlider)
                            {
                                ((EVESlider)eveParam).setPercent(Convert.ToInt32(val), true);
                            }
                            else if (eveParam is EVEColor)
                            {
                                // The address is passed so SetColor can tell which color channel
                                // it belongs to.
                                SetColor(jsondata_class["address"].ToString(), eveParam, val);
                            }
                            else if (eveParam is EVEByte)
                            {
                                (eveParam as EVEByte).updateValue(
                                    (ComboUtils.GetIndexFromComboValue((EVEByte)eveParam, val.ToString())), true);
                            }
                            else
                                eveParam.updateValue(val, true);
                        }
                    }
                    else
                    {
                        if(client._debug)
                            client.baseObj.EVEdebug(jsondata_class["address"] +" NOT IN MEMORY",client.baseObj, EveLog.INFO_LOW);
                    }
                }

                jsondata_class = null;
                token = null;
                conv = null;
            }
            catch (Exception e)
            {
                client.baseObj.EVEdebug(e.ToString(), client.baseObj, EveLog.INFO_LOW);
            }
            message = null;
            sender = null;
        }

        /// <summary>
        /// Same flow as the other overload, but the address comes from the topic with dashes turned
        /// into slashes, e.g. "1-2-3" becomes "1/2/3".
        /// </summary>
        private void NewValue(bus_channel.Mqtt.bus_channel_mqtt sender,
            bus_channel.Message.MqttMessage message, string address_group)
        {
            try
            {
                var jsondata_class = JsonConvert.DeserializeObject<JObject>(message.payload);

                JToken token = null;
                IConvertable conv = null;

                var address = address_group.Replace('-', '/');

                if (jsondata_class.TryGetValue("datapoint", out token))
                {
                    conv = DptFactory.Get(token.ToString());
                }

                if (conv != null)
                {
                    // Only this lookup uses the topic address; the color branch below still reads
                    // the address from the payload.
                    if (client._reverseMap.ContainsKey(address))
                    {
                        foreach (var eveParam in client._reverseMap[address])
                        {
                            conv = client._map[eveParam].Convertable;
                            var val = conv.FromJsonToValue(JsonConvert.DeserializeObject<JObject>(jsondata_class["value"].ToString()));
                            
                            if (val == null)
                            {
                                if(client._debug)
                                    client.baseObj.EVEdebug(address + " sent null value param:" + eveParam.EVE_ID,client.baseObj, EveLog.INFO_LOW);
                                return;
                            }
                            if (client._debug)
                                client.baseObj.EVEdebug("Setting " + val + " to param:" + eveParam.EVE_ID,client.baseObj, EveLog.INFO_LOW);
                            
                            if (eveParam is EVESlider)
                            {
                                ((EVESlider)eveParam).setPercent(Convert.ToInt32(val), true);
                            }
                            else if (eveParam is EVEColor)
                            {
                                SetColor(jsondata_class["address"].ToString(), eveParam, val);
                            }
                            else if (eveParam is EVEByte)
                            {
                                (eveParam as EVEByte).updateValue(
                                    (ComboUtils.GetIndexFromComboValue((EVEByte)eveParam, val.ToString())), true);
                            }
                            else
                                eveParam.updateValue(val, true);
                        }
                    }
                    else
                    {
                        if(client._debug)
                            client.baseObj.EVEdebug(address +" NOT IN MEMORY",client.baseObj, EveLog.INFO_LOW);
                    }
                }

                jsondata_class = null;
                token = null;
                conv = null;
            }
            catch (Exception e)
            {
                client.baseObj.EVEdebug(e.ToString(), client.baseObj, EveLog.INFO_LOW);
            }
            message = null;
            sender = null;
        }

        /// <summary>
        /// Applies a received value to an EVE color parameter according to the color mode stored in
        /// client._map; modes other than 0 and 1 change nothing.
        /// </summary>
        private void SetColor(string feedback_adr, EVEParameter color, object val)
        {
            var knx_params = (KnxProprietiesRGB)client._map[color];
            if (knx_params.KnxColorMode == 0)
            {
                int rgb_int = 0;
                uint ret = 0;
                // In mode 0 the current value is first brought into the Jalrovex RGB form,
                // converting from HSB when the "hsb" custom parameter is true, so that a single
                // channel can be replaced.
                if (!Convert.ToBoolean(color.getCustomParameter("hsb")))
                    rgb_int = color.getValueAsInt();
                else
                    rgb_int = JalrovexColorUtils.StandardRgbToJalrovexRgb(
                        JalrovexColorUtils.HsbToStandardRgb((uint)color.getValueAsInt()));
                // The channel is chosen by matching the address to a feedback address; e.g. a
                // value of 128 on the green feedback address replaces only the green part of the
                // current color. If none matches, ret stays 0 and 0 is written.
                if (feedback_adr == knx_params.KnxRedFeedbackAddress)
                {
                    ret = JalrovexColorUtils.updateRed(Convert.ToUInt32(val), (uint)rgb_int);
                }
                else if (feedback_adr == knx_params.KnxGreenFeedbackAddress)
                {
                    ret = JalrovexColorUtils.updateGreen(Convert.ToUInt32(val), (uint)rgb_int);
                }
                else if (feedback_adr == knx_params.KnxBlueFeedbackAddress)
                {
                    ret = JalrovexColorUtils.updateBlue(Convert.ToUInt32(val), (uint)rgb_int);
                }

                // The result is converted back to HSB when the parameter stores HSB, so the stored
                // form matches what was read.
                if (!Convert.ToBoolean(color.getCustomParameter("hsb")))
                    color.updateValue(ret, true);
                else
                {
                    color.updateValue(
                        JalrovexColorUtils.StandardRgbToHsb(JalrovexColorUtils.JalrovexRgbToStandardRgb((int)ret)), true);
                }
            }
            else if (knx_params.KnxColorMode == 1)
            {
                // In mode 1 with hsb set, the factory picked xDptJalrovexHsb, and val is cast to
                // int here. A boxed value of any other type makes the cast throw.
                if (!Convert.ToBoolean(color.getCustomParameter("hsb")))
                    color.updateValue(val, true);
                else
                {
                    color.updateValue(
                        JalrovexColorUtils.StandardRgbToHsb(JalrovexColorUtils.JalrovexRgbToStandardRgb((int)val)), true);
                }
            }
        }

    }
}
