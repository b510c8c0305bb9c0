/*
 * Defines a component with one input and one output that can forward its value. updateValue writes
 * the new value to the output and to its own value, then passes it, with the same message, to the
 * component named by linkedUid if that is set and found. toJSON gives a short description with ID
 * fixed at -1.
 */
using System;
using GarvoTix;
using Logic.Components.EVE;

namespace Irrigation_Plugin
{
    class Zone : GarvoTix.Component
    {
        public string linkedUid = null;

        public override int init(PlugIn p)
        {
            plugin = p;
            // Starts as the boolean false; updateValue stores later values as strings.
            base.value = false;
            this.setComponentInitVar();
            name = "Zone";
            this.setOriginalUID();
            this.addInput("0", "0", "", "IN1", "", null);
            this.addOutput("0", "0", "", "OUT1", "", null);
            this.typeOfComponent = GarvoTix.Component.eType.ZONE;
            return (1);
        }
        
        public override String setOriginalUID()
        {
            // Joins the plugin name and component name with a dot, e.g. a plugin named Irrigation
            // gives Irrigation.Zone.
            String s = plugin.name + "." + name;
            this.originalUID = s;
            return (s);
        }
        
        public override void updateValue(Object newValue, Message msg = null)
        {
            outputs[0].setValue(newValue);
            value = newValue.ToString();
            
            if (linkedUid != null && linkedUid != "")
            {
                GarvoTix.Component c = PlugIn.globalComponentList.searchUID(linkedUid);
                // An unresolved link is ignored; the local output and value are already updated.
                if (c == null) return;
                c.updateValue(newValue, msg);
            }
        }
        
        public override Object toJSON()
        {
            var o = new {
                parameterName = this.parameterName,
                UID = this.uid,
                ID = -1,
                TYPE = this.typeOfComponent,
                SUBTYPE = this.subTypeOfComponent
            };
            return (o);
        }
    }
}
