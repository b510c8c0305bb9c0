/*
 * Registers the log plugin. newComponent maps a class name, in any letter case, to a new Log_Base
 * and fills in its plugin, parameters, name, uid and class. Setup builds the main Log_Base with an
 * on/off Switch subcomponent, hands the list back through comp, starts it and reads metadata from
 * JSON.
 */
using GarvoTix;
using Logic.Components.EVE;
using Log_Plugin;
using System;

namespace Log_Plugin
{
    public class Log_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component result = null;

            // A null or empty UID is replaced with a new GUID, so every component gets an
            // identifier.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Upper-casing makes "Log_Base" match the case below and stores the upper-cased name
            // in cclass; any other class returns null.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "LOG_BASE":
                    result = new Log_Base();
                    break;
            }

            if (result != null)
            {
                // init runs before parameters, name and uid are assigned.
                result.init((PlugIn)this);
                result.parameters = par;
                result.plugin = this;
                result.name = componentName;
                result.uid = componentUID;
                result.cclass = componentClass;
            }

            return result;
        }

        public override string Setup(out ComponentList comp)
        {
            UID = "Log Plugin";
            name = "Log";

            Component main = newComponent("Log_Base", null, "Log_Base", "");
            componentList.Add(main);

            Component comp_sw_ON_OFF = new GarvoTix.Components.Switch(this, "LogOnOff", "LogOnOff");
            main.subComponents.Add(comp_sw_ON_OFF);

            comp = componentList;
            main.start();

            externalEditing = true;

            // Any failure is swallowed, leaving that property and the ones after it unset.
            try
            {
                version = readPropertyFromJson("Log", "version");
                iconPath = readPropertyFromJson("Log", "icon");
                initScript = readPropertyFromJson("Log", "initscript");
                configScript = readPropertyFromJson("Log", "configscript");
            }
            catch { };

            // Returns a fixed XML string that does not depend on the plugin's state.
            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }


        public override int Init()
        {
            base.Init();

            UID = "Log Plugin";
            name = "Log Plugin";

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
            string xmlDocumentation = "<plugin title='Log Plugin' v='0.0.1'>";

            xmlDocumentation += "</plugin>";
            return xmlDocumentation;
        }
    }
}
