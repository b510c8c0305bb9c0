/*
 * Defines a component with one input and one output that stores each new value as a string and
 * passes it to the first output.
 */
using GarvoTix;

namespace LightSaver_Plugin
{
    class PluginOnOff : Component
    {

        public override int init(PlugIn p)
        {
            plugin = p;
            value = false;
            setComponentInitVar();
            name = "PluginOnOff";
            // Must run after name is set, because the UID joins the plugin name and this name.
            setOriginalUID();
            addInput("0", "0", "", "IN1", "",null);
            addOutput("0", "0", "", "OUT1", "",null);
            typeOfComponent = eType.NUMBER;
            return 1;
        }
        public override string setOriginalUID()
        {
            string orUID = plugin.name + "." + name;
            originalUID = orUID;
            return orUID;
        }
        
        public override void updateValue(object newValue, Message msg = null)
        {
            value = newValue.ToString();
            outputs[0].setValue(newValue);
        }

        public override object toJSON()
        {
            var cs = new
            {
                name = parameterName,
                uid = uid,
                val = -1,
                type = typeOfComponent,
                subtype = subTypeOfComponent
            };
            return cs;
        }

    }
}
