/*
 * Defines a parameter component that can be switched on or off, and that loads its settings from
 * JSON custom data and user data into inherited fields. ON, OFF and the conditional variants pick
 * a subclass by the stored EVEComponentType and call that subclass's updateValue. parseCustomData
 * reads core keys first, then reads optional keys each in its own try, so a bad optional key does
 * not stop the others. parseUserData reads only the uid and plugin from userData.
 */
using System;
using Logic.Components.EVE;
using GarvoTix;

namespace Logic.Components.EVE
{
    public class EVEParameter : EVEBase //This class is for parameters, such as, info, and variables, not for devices
    {

        /// <summary>
        /// Must match the runtime subclass. The as casts in ON and OFF depend on it, and a mismatch
        /// yields a null target for updateValue.
        /// </summary>
        public EVEComponentTypes EVEComponentType;

        /// <summary>
        /// The new events hide the inherited ones. Their add and remove combine handlers into the
        /// public _toON property, so callers can read or invoke the delegate through that property.
        /// Subscribing through a base-typed reference reaches the base event instead.
        /// </summary>
        virtual public new event Component.ChangingHandler toON { add { _toON += value; } remove { _toON -= value; } }
        virtual public Component.ChangingHandler _toON { get; set; }

        virtual public new event Component.ChangingHandler toOFF { add { _toOFF += value; } remove { _toOFF -= value; } }
        virtual public Component.ChangingHandler _toOFF { get; set; }

        virtual public new event Component.ChangingHandler toON_Always { add { _toON_Always += value; } remove { _toON_Always -= value; } }
        virtual public Component.ChangingHandler _toON_Always { get; set; }

        virtual public new event Component.ChangingHandler toOFF_Always { add { _toOFF_Always += value; } remove { _toOFF_Always -= value; } }
        virtual public Component.ChangingHandler _toOFF_Always { get; set; }

        public bool virtualFeedback = false;
        public bool waitingForFeedback = false;

        public string error = "";

        public EVEParameter()
        {
            this.sendToEditor = true;
        }

        public override string execute(string info = null)
        {
            return "";
        }

        public override int start()
        {
            return 0;
        }

        public override object toJSON()
        {
           // Only identity and type fields are serialized; the parameter's current value is not
           // included.
           return new { name = this.parameterName, uid = this.uid, id = this.parameterID, type_of_component = this.typeOfComponent, sub_type_of_component = this.subTypeOfComponent };
        }

        /// <summary>
        /// Each type gets its own on value: "ON" for info, "1" as text for byte, 1000 for slider
        /// and 1 for switch. Any other type is left unchanged.
        /// </summary>
        virtual public void ON()
        {
            if (this.EVEComponentType == EVEComponentTypes.EVEInfo)
            {
                (this as EVEInfo).updateValue("ON");
            }

            if (this.EVEComponentType == EVEComponentTypes.EVEByte)
            {
                (this as EVEByte).updateValue("1");
            }

            if (this.EVEComponentType == EVEComponentTypes.EVESlider)
            {
                (this as EVESlider).updateValue(1000);
            }

            if (this.EVEComponentType == EVEComponentTypes.EVESwitch)
            {
                (this as EVESwitch).updateValue(1);
            }
        }

        virtual public void OFF()
        {
            if (this.EVEComponentType == EVEComponentTypes.EVEInfo)
            {
                (this as EVEInfo).updateValue("OFF");
            }

            if (this.EVEComponentType == EVEComponentTypes.EVEByte)
            {
                (this as EVEByte).updateValue("0");
            }

            if (this.EVEComponentType == EVEComponentTypes.EVESlider)
            {
                (this as EVESlider).updateValue(0);
            }

            if (this.EVEComponentType == EVEComponentTypes.EVESwitch)
            {
                (this as EVESwitch).updateValue(0);
            }
        }

        /// <summary>
        /// Acts only on switches. The current value is read first, so a switch that is already off
        /// gets no updateValue call and no change is written.
        /// </summary>
        virtual public void OFF_if_ON()
        {
            if (this.EVEComponentType == EVEComponentTypes.EVESwitch)
            {
                if (this.getValueAsBoolean())
                {
                    (this as EVESwitch).updateValue(0);
                }
            }
        }

        virtual public void ON_if_OFF()
        {
            if (this.EVEComponentType == EVEComponentTypes.EVESwitch)
            {
                if (!this.getValueAsBoolean())
                {
                    (this as EVESwitch).updateValue(1);
                }
            }
        }

        public override void parseCustomData() //This function if for advanced use. It's main purpose is to parse non-standard custom data for the block, such as input/gateway/hardware pin specifications
        {

            try
            {
                dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(this.customData) as dynamic;
                // A JSON null here leaves every field untouched.
                if (data == null)
                {
                    return;
                }
                // These four keys have no inner try. A cast failure here skips every later key and
                // goes straight to the outer catch.
                this.customDataUid = (string)data["uid"];
                this.customTags = (string)data["tags"];
                // Runs after customTags is assigned, so it works on the newly read tags.
                this.fillTags();
                this.JSONStructure = data["structure"];
                this.JSONGateway = data["gateway"];

                try
                {
                    this.JSONLogicData = data["logic_data"];
                }
                catch (Exception)
                {
                }

                try
                {
                    // A missing plugin key casts to null and ToUpper throws. The empty catch then
                    // leaves customDataPluginName at its previous value.
                    this.customDataPluginName = ((string)data["plugin"]).ToUpper();
                }
                catch
                {
                }

                try
                {
                    // The gateway key is read twice: once above as a raw token and once here as a
                    // string. If it is an object, the cast throws and gateway_protocol_name keeps
                    // its old value.
                    var gatewayProtocolName = ((string)data["gateway"]);
                    if (gatewayProtocolName != null)
                    {
                        this.gateway_protocol_name = gatewayProtocolName.ToUpper();
                    }
                }
                catch
                {
                }

                try
                {
                    var jsonUserdata = ((string)data["userdata"]);
                    // userdata holds a JSON string that is parsed a second time below. A missing
                    // or empty value skips all of this.
                    if (jsonUserdata != null && jsonUserdata != "")
                    {
                        this.userData = jsonUserdata;
                        dynamic data2 = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(userData);
                        if (data2 != null)
                        {
                            var userDataPlugin = (string)data2["plugin"];
                            // A missing plugin gives null, which passes this test. So
                            // userDataPlugin can end up null here, whereas parseUserData replaces
                            // null with "".
                            if (userDataPlugin != "")
                            {
                                this.userDataPlugin = userDataPlugin;
                                this.userDataUid = (string)data2["uid"];
                            }
                        }
                    }
                }
                catch
                {
                }

            }
            catch (Exception error)
            {
                // Fields assigned before the failure keep their new values; only the keys after it
                // are skipped.
                Console.WriteLine("Custom data parse error, check " + this.parameterID + " " + error.Message);
            }

        }

        public override void parseUserData()
        {
            // Only the empty string returns early here.
            if (this.userData == "")
                return;

            try
            {
                dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(this.userData) as dynamic;
                if (data != null)
                {
                    this.userDataUid = (string)data["uid"];
                    this.userDataPlugin = (string)data["plugin"];
                    if (this.userDataPlugin == null)
                    {
                        this.userDataPlugin = "";
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the raw userData before the message, so the offending text can be seen. The
                // uid and plugin fields keep whatever was assigned before the failure.
                Console.WriteLine("JSON error");
                Console.WriteLine(this.userData);
                Console.WriteLine(e.Message);
            }

        }

        /// <summary>
        /// Empty at this level, so calls on a subclass that does not override it do nothing.
        /// </summary>
        public virtual void sendPhysicalFeedback() //Should be overriden in the derived class!
        {

        }

    }
}
