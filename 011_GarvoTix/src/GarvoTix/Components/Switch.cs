/*
 * Represents a plugin's Switch point as a component with one input and one output, storing each
 * incoming value as a string. One updateValue overload reports the change through sendChange; the
 * other forwards the value to the output.
 */
using GarvoTix.libs;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using GarvoTix.libs.Connections;
using static GarvoTix.PlugIn;

namespace GarvoTix.Components
{
    public class Switch : Component
    {
        public override void updateValue(object newValue, bool physical)
        {
            // newValue must not be null, since ToString is called on it. Unlike the Message
            // overload, this one writes nothing to the output.
            this.value = newValue.ToString();

            sendChange("Changed", this, null);
        }

        public Switch(PlugIn p, string originalName, string uid = null)
        {
            // init must come first, because it fixes originalUID as the plugin name plus "Switch"
            // before the caller's name replaces name.
            init(p);
            this.name = originalName;
            this.parameterName = name;
            if (uid != null) this.uid = uid;
        }

        public override int init(PlugIn p)
        {
            plugin = p;
            value = false;
            setComponentInitVar();
            name = "Switch";
            this.setOriginalUID();
            addInput("0", "0", "", "IN1", "", null);
            addOutput("0", "0", "", "OUT1", "", null);

            typeOfComponent = eType.Switch;

            return 1;
        }

        public override string setOriginalUID()
        {
            string id = plugin.name + "." + name;
            this.originalUID = id;
            return id;
        }

        public override void updateValue(object newValue, Message msg = null)
        {
            this.value = newValue.ToString();
            // The stored value is the string form, but the output receives the original object.
            this.outputs[0].setValue(newValue);
        }

        public override object toJSON()
        {
            var r = new
            {
                name = parameterName,
                uid = uid,
                id = -1,
                type = typeOfComponent,
                ext = subTypeOfComponent,
            };
            return r;
        }
    }
}
