/*
 * Exposes the PowerMeter plugin to the host. Setup creates one PowerMeter_Base, attaches a
 * PowerMeterOnOff switch to it, registers it in componentList and hands that list back. It then
 * loads version, icon and script paths from the plugin's JSON properties.
 */
using System;
using GarvoTix;
using GarvoTix.Components;
using Logic.Components.EVE;

namespace PowerMeter_Plugin
{
    public class PowerMeter_Plugin : GarvoTix.PlugIn
    {



        /// <summary>
        /// Maps a class name to a new component. Names are matched after uppercasing, so
        /// "powermeter_base" also creates PowerMeter_Base, and unknown names return null without
        /// init.
        /// </summary>
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par="")
        {
            GarvoTix.Component c = null;

            // A null or empty UID, as Setup passes, is replaced by a fresh GUID string.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "POWERMETER_BASE":
                    c = new PowerMeter_Base();
                    break;
                
            }
            if (c != null)
            {
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                // cclass keeps the uppercased name, not the text the caller passed.
                c.cclass = componentClass;
            }


            return c;
        }

        public override string Setup( out GarvoTix.ComponentList comp)
        {
            UID = "PowerMeter Plugin";
            this.name = "PowerMeter";

            //CREO IL COMPONENTE BASE

             GarvoTix.Component powermeter_base = newComponent("PowerMeter_Base", null, "PowerMeter_Base");
            
            //Aggiungo il component alla lista
            componentList.Add(powermeter_base);
            
            //CREO UN COMPONENTE SWITCH DA AGGIUNGERE A BASE COMPONENTE
            GarvoTix.Component subComponentSwitch = new GarvoTix.Components.Switch(this,"PowerMeterOnOff","PowerMeterOnOff");
            //AGGIUNGO IL COMPONENTE
            powermeter_base.subComponents.Add(subComponentSwitch);
           
            
            comp = componentList;
            // start on the base returns 0 and does nothing; its wiring runs later from
            // EVEcomponentsReady.
            powermeter_base.start();
            externalEditing = true;

            // Any failure reading these properties is ignored; properties read before the failing
            // one stay set, and the rest keep their earlier values.
            try
            {
                this.version = GarvoTix.PlugIn.readPropertyFromJson("PowerMeter", "version");
                this.iconPath = GarvoTix.PlugIn.readPropertyFromJson("PowerMeter", "icon");
                this.initScript = GarvoTix.PlugIn.readPropertyFromJson("PowerMeter", "initscript");
                this.configScript = GarvoTix.PlugIn.readPropertyFromJson("PowerMeter", "configscript");
            }
            catch
            {

            }
            return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";

        }

        /// <summary>
        /// Init and Setup both set UID, but Init sets name to "PowerMeter Plugin" while Setup sets
        /// "PowerMeter", so whichever runs last decides the name.
        /// </summary>
        public override int Init()
        {
            base.Init();
            UID = "PowerMeter Plugin";
            this.name = "PowerMeter Plugin";

            return 0;
        }

        public override int Execute()
        {

            return 0;
        }

        public override int Term()
        {
            return 0;
        }

        /// <summary>
        /// Returns a fixed description whose version does not come from the version read in Setup.
        /// </summary>
        public override string GetXmlDescription()
        {
            string s = "<plugin title=\'PowerMeter Plugin\' v=\'0.0.1\'>";
            s += "</plugin>";
            return s;
        }
    }
}
