/*
 * Models a TextInfo point of a plugin as a component with one input and one output. Every value
 * handed to updateValue is kept and passed on through the output. The constructor runs init and
 * then applies the caller's name.
 */
using GarvoTix.libs;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using GarvoTix.libs.Connections;
using static GarvoTix.PlugIn;

namespace GarvoTix.Components
{
    public class TextInfo : Component
    {
        public TextInfo(PlugIn p, string originalName, string uid = null)
        {
            // init sets name to "TextInfo" and derives originalUID from it, so the rename that
            // follows leaves originalUID type-based.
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
            name = "TextInfo";
            this.setOriginalUID();
            addInput("0", "0", "", "IN1", "", null);
            addOutput("0", "0", "", "OUT1", "", null);

            typeOfComponent = eType.TextInfo;

            return 1;
        }

        public override string setOriginalUID()
        {
            // With a plugin named "P1" the result is "P1.TextInfo".
            string id = plugin.name + "." + name;
            this.originalUID = id;
            return id;
        }

        public override void updateValue(object newValue, Message msg = null)
        {
            this.value = newValue;
            this.outputs[0].setValue(newValue);
        }

        public override object toJSON()
        {
            // id is always -1, and name is taken from parameterName.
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
