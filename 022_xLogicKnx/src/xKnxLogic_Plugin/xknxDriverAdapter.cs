/*
 * Turns EVE parameter changes into KNX group messages sent through the mediator, and keeps the
 * tables that route bus feedback back to parameters. AddParam fills a parameter-to-properties map
 * and a group-address-to-parameters reverse map. OnChangeHandler builds {address, datapoint,
 * value} group_write messages, splitting colors in mode 0 into red, green and blue writes. The
 * _mediator used by every send is not declared here but inherited, so it must be set before any
 * send runs.
 */
using bus_channel.Message;
using Jalrovex.Converters.ColorsUtils;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Utils.Combo;
using xLogicKnx;
using xLogicKnx.Knx2Parameters;

namespace xKnxLogic_Plugin
{
    public class xknxDriverAdapter : Drivers.IDriver
    {
        public xKnxLogic_Base baseObj;
        /// <summary>
        /// Both maps stay null until the first AddParam; Stop clears and nulls them again.
        /// </summary>
        public Dictionary<EVEParameter, KnxProprietiesBase> _map { get; private set; } = null;
        /// <summary>
        /// Keyed by group address string; several parameters may share one address, hence the list.
        /// </summary>
        public Dictionary<string, List<EVEParameter>> _reverseMap { get; private set; } = null;

        public DriverStatus _status = new DriverStatus();

        public bool _debug = true;
        public xknxDriverAdapter(xKnxLogic_Base b)
        {
            baseObj = b;
        }

        /// <summary>
        /// The bus channel this driver works with; traffic itself goes through the mediator.
        /// </summary>
        public bus_channel.ibus_channel _bus;
        public override void AddBusChannel(bus_channel.ibus_channel bus)
        {
            _bus = bus;
        }

        public void Stop()
        {
            _map.Clear();
            _reverseMap.Clear();
            _map = null;
            _reverseMap= null;
        }


        public void AddParam(EVEParameter param, KnxProprietiesBase ob)
        {

            if (param == null || ob == null)
                return;

            if (_map == null)
                _map = new Dictionary<EVEParameter, KnxProprietiesBase>();

            if (_reverseMap == null)
                _reverseMap = new Dictionary<string, List<EVEParameter>>();

            // A repeated parameter keeps its first properties, but its read address is appended to
            // the reverse map again.
            if (!_map.ContainsKey(param))
                _map.Add(param, ob);

            AddToReverseMap(ob.GetReadAddress(), param);

            // An EVEColor must come with KnxProprietiesRGB or the cast throws; in color mode 0 the
            // green and blue feedback addresses also route to the parameter, besides the read
            // address.
            if (param is EVEColor)
            {
                KnxProprietiesRGB knxProprietiesRGB = (KnxProprietiesRGB)ob;
                if (knxProprietiesRGB.KnxColorMode == 0)
                {
                    AddToReverseMap(knxProprietiesRGB.KnxGreenFeedbackAddress, param);
                    AddToReverseMap(knxProprietiesRGB.KnxBlueFeedbackAddress, param);
                }
            }
        }

        public void SendAllGroupsToDriver()
        {
            if (_map == null)
                return;

            // Message shape: {"fisic": {}, "group": [...]} with the groups of every mapped
            // parameter; a null ToJson adds nothing, and nothing is sent before the first
            // AddParam.
            JObject payload = new JObject();
            payload.Add(new JProperty("fisic", new JObject()));
            JArray groups = new JArray();

            foreach ( KnxProprietiesBase ob in _map.Values)
            {
                List<JObject> groupslst = ob.ToJson();
                if (groupslst != null)
                {
                    foreach (JObject group in groupslst)
                    {
                        groups.Add(group);
                    }
                }
            }
            payload.Add(new JProperty("group", groups));
            _mediator.Notify(this, new EveMessage(payload, MessageFunction.knxconfig));

        }

        public void ReadAllGroups()
        {
            // The payload is an empty array; the groups_read function alone carries the request.
            _mediator.Notify(this, new EveMessage(new JArray(), MessageFunction.groups_read));
        }

        /// <summary>
        /// param must have been registered through AddParam, since every branch indexes
        /// _map[param].
        /// </summary>
        public void OnChangeHandler(EVEParameter param, Object value)
        {
            JObject payload_wrapper = new JObject();







            if (param is EVEColor && ((KnxProprietiesRGB)_map[param]).KnxColorMode == 0)
            {
                KnxProprietiesRGB knxProprietiesRGB = (KnxProprietiesRGB)_map[param];
                int old_value = knxProprietiesRGB.last_value;
                int value_i = 0;
                //get typecasting
                if (!Convert.ToBoolean(param.getCustomParameter("hsb")))
                {
                    value_i = Convert.ToInt32(value);
                }
                else
                {
                    value_i = JalrovexColorUtils.StandardRgbToJalrovexRgb(JalrovexColorUtils.HsbToStandardRgb(Convert.ToUInt32(value)));
                }


                // last_value is updated before the comparisons, which use the saved old_value;
                // only changed channels are sent, each as its own group_write.
                knxProprietiesRGB.last_value = value_i;
                if (knxProprietiesRGB.isRedChanged(value_i, old_value))
                {
                    payload_wrapper.Add("address", knxProprietiesRGB.KnxRedWriteAddress);
                    payload_wrapper.Add("datapoint", knxProprietiesRGB.GetDpt());
                    payload_wrapper.Add("value", knxProprietiesRGB.Convertable.FromValueToJson(JalrovexColorUtils.getRed((uint)value_i)));
                    _mediator.Notify(this, new EveMessage(payload_wrapper, MessageFunction.group_write));
                }

                if (knxProprietiesRGB.isGreenChanged(value_i, old_value))
                {
                    // A new object per channel, since the first one may already hold the red
                    // write's properties.
                    payload_wrapper = new JObject();
                    payload_wrapper.Add("address", knxProprietiesRGB.KnxGreenWriteAddress);
                    payload_wrapper.Add("datapoint", knxProprietiesRGB.GetDpt());
                    payload_wrapper.Add("value", knxProprietiesRGB.Convertable.FromValueToJson(JalrovexColorUtils.getGreen((uint)value_i)));
                    _mediator.Notify(this, new EveMessage(payload_wrapper, MessageFunction.group_write));
                }

                if (knxProprietiesRGB.isBlueChanged(value_i, old_value))
                {
                    payload_wrapper = new JObject();
                    payload_wrapper.Add("address", knxProprietiesRGB.KnxBlueWriteAddress);
                    payload_wrapper.Add("datapoint", knxProprietiesRGB.GetDpt());
                    payload_wrapper.Add("value", knxProprietiesRGB.Convertable.FromValueToJson(JalrovexColorUtils.getBlue((uint)value_i)));
                    _mediator.Notify(this, new EveMessage(payload_wrapper, MessageFunction.group_write));
                }
            }
            else if(param is EVEByte)
            {
                //get parameter values 
                payload_wrapper.Add("address", _map[param].GetWriteAddress(value));
                payload_wrapper.Add("datapoint", _map[param].GetDpt(value));
                // For EVEByte the value is a combo index, mapped by
                // ComboUtils.GetValFromComboValue to the combo's value before conversion.
                payload_wrapper.Add("value", _map[param].Convertable.FromValueToJson(ComboUtils.GetValFromComboValue((EVEByte)param, Convert.ToInt32(value))));
                _mediator.Notify(this, new EveMessage(payload_wrapper, MessageFunction.group_write));

            }
            else
            {
                // Write address and datapoint are asked with the value, so they may vary per
                // value; EVEColor outside mode 0 also takes this path.
                payload_wrapper.Add("address",_map[param].GetWriteAddress(value));
                payload_wrapper.Add("datapoint", _map[param].GetDpt(value));
                payload_wrapper.Add("value", _map[param].Convertable.FromValueToJson(value));
                _mediator.Notify(this, new EveMessage(payload_wrapper, MessageFunction.group_write));

            }
            payload_wrapper = null;
        }


        /// <summary>
        /// Only "ON" or "OFF" in any letter case change _debug; other strings keep the current
        /// value.
        /// </summary>
        public void setDebug(string debug)
        {
            switch (debug.ToUpper())
            {
                case "ON":
                    _debug = true;
                    break;
                case "OFF":
                    _debug = false;
                    break;
            }
        }

        private void AddToReverseMap(string key, EVEParameter param)
        {
            // Null or empty addresses are skipped, so unset feedback addresses add no entry.
            if (key != null && key != "")
            {
                if (!_reverseMap.ContainsKey(key))
                {
                    List<EVEParameter> eveParameters = new List<EVEParameter>();
                    eveParameters.Add(param);
                    _reverseMap.Add(key, eveParameters);
                }
                else
                    _reverseMap[key].Add(param);
            }

        }


        private void AddToDriver(KnxProprietiesBase ob)
        {
            // Sends each group of one properties object as its own group_add message.
            foreach (JObject jobj in ob.ToJson())
                _mediator.Notify(this, new EveMessage(jobj, MessageFunction.group_add));
        }

    }
}
