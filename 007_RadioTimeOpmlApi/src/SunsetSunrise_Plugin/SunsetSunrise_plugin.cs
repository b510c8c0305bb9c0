/*
 * Creates this plugin's components and registers them with the host. newComponent matches the
 * class name case-insensitively and builds a SunsetSunrise_Base for the one known class, returning
 * null for any other name. It then fills in the plugin, name, uid and upper-cased class. Setup
 * uses it to build one base component with an on/off switch child, hands the list back through the
 * out parameter, starts the base, then loads metadata from JSON. Execute and Term do nothing.
 */
using System;

using Logic;
using Logic.Components.EVE;
using Signal;



namespace SunsetSunrise_Plugin
{
    public class SunsetSunrise_Plugin : GarvoTix.PlugIn
    {
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component ret = null;
            // A null or empty UID is replaced by a new GUID, so the null passed by Setup gets a
            // fresh identifier.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // Upper-casing lets "SunsetSunrise_Base" from Setup match the case label, and the
            // upper-cased form is what is stored in cclass.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "SUNSETSUNRISE_BASE":
                    ret = new SunsetSunrise_Base();
                    break;
            }

            if (ret != null)
            {
                // init runs before parameters, name and uid are assigned.
                ret.init(this);
                ret.parameters = par;
                ret.plugin = this;
                ret.name = componentName;
                ret.uid = componentUID;
                ret.cclass = componentClass;
            }

            return ret;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {

            UID = "SunsetSunrise Plugin";
            name = "SunsetSunrise";

            GarvoTix.Component baseComponent = newComponent("SunsetSunrise_Base", null, "SunsetSunrise_Base", "");
            // Setup adds to the inherited componentList and returns that same list through comp.
            componentList.Add(baseComponent);

            GarvoTix.Component switch1 = new GarvoTix.Components.Switch(this, "SunsetSunriseOnOff", "SunsetSunriseOnOff");
            baseComponent.subComponents.Add(switch1);

            comp = componentList;

            baseComponent.start();

            externalEditing = true;

            // A failure in any JSON read is ignored, leaving that property and the ones after it
            // as they were.
            try
            {

                // The lookups key on name, which is "SunsetSunrise" here, while Init sets it to
                // "SunsetSunrise Plugin".
                version  = readPropertyFromJson(name, "version");
                iconPath = readPropertyFromJson(name, "icon");

                initScript   = readPropertyFromJson(name, "initscript");
                configScript = readPropertyFromJson(name, "configscript");
            }
            catch
            {
            }



            return
                @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        public override int Init()
        {
            base.Init();

            UID = "SunsetSunrise Plugin";
            name = "SunsetSunrise Plugin";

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

        public override string GetXmlDescription()
        {
            string req = "<plugin title='SunsetSunrise Plugin' v='0.0.1'>";

            req += "</plugin>";
            return req;
        }
    }
}
