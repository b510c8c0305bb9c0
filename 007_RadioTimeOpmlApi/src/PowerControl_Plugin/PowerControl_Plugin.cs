/*
 * Plugin entry point that builds a single PowerControl_Base component, with a PowerControlOnOff
 * switch under it, in Setup and starts it. newComponent is a factory that matches class names
 * case-insensitively. Init, Execute and Term return 0.
 */
using GarvoTix;
using System;

namespace PowerControl_Plugin
{
    public class PowerControl_Plugin : PlugIn
    {

        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component newComponent = null;

            // Ensure component has a UID
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Makes matching case-insensitive. The uppercased name is also what ends up in cclass.
            // Unknown classes fall through and return null without init.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "POWERCONTROL_BASE":
                    newComponent = new PowerControl_Base();
                    break;
            }

            if (newComponent != null)
            {
                // All components need an init()
                newComponent.init(this);
                // These are set after init(this), so they override anything init sets.
                newComponent.parameters = par;
                newComponent.plugin = this;
                newComponent.name = componentName;
                newComponent.uid = componentUID;
                newComponent.cclass = componentClass;
            }
            return newComponent;
        }


        public override string Setup(out ComponentList comp)
        {
            UID = "PowerControl Plugin";
            name = "PowerControl";
            // A null UID makes newComponent assign a fresh GUID.
            Component s = newComponent("PowerControl_Base", null, "PowerControl_Base", "");

            componentList.Add(s);

            // This uid must match the one PowerControl_Base looks up and reacts to, or the switch
            // and status record never sync.
            Component c = new GarvoTix.Components.Switch(this, "PowerControlOnOff", "PowerControlOnOff");
            s.subComponents.Add(c);

            comp = componentList;

            // Runs after the component list is handed back, and loads or defaults the config.
            s.start();
            externalEditing = true;

            try
            { // purely for debugging against assemblies that do not have the values defined.
                // Any failure reading these four properties is swallowed, leaving the remaining
                // values unset.
                version = PlugIn.readPropertyFromJson("PowerControl", "version");
                iconPath = PlugIn.readPropertyFromJson("PowerControl", "icon");
                initScript = PlugIn.readPropertyFromJson("PowerControl", "initscript");
                configScript = PlugIn.readPropertyFromJson("PowerControl", "configscript");
            }
            catch { }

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
            UID = "PowerControl Plugin";
            name = "PowerControl Plugin";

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
            string s = "<plugin title='PowerControl Plugin' v='0.0.1'>";
            s += "</plugin>";
            return s;
        }
    }
}
