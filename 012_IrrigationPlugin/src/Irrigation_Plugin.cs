/*
 * Registers the irrigation plugin with the host. Setup creates one Irrigation_Base component
 * through the newComponent factory and attaches an IrrigationPluginOnOff switch to it. It then
 * starts the component and reads version, icon and script entries from the plugin's JSON
 * properties. The other lifecycle overrides return 0.
 */
using GarvoTix;
using System;
using Logic.Components.EVE;

namespace Irrigation_Plugin
{
    public class Irrigation_Plugin : PlugIn
    {
       
        public Irrigation_Plugin()
        {

        }

        override public Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;
            // A missing uid is replaced with a new GUID. Setup passes null, so the base component
            // gets a fresh uid each time Setup runs.
            if (componentUID == null || componentUID=="") componentUID = Guid.NewGuid().ToString();
            // Upper-casing makes class matching case-insensitive: Irrigation_Base becomes
            // IRRIGATION_BASE, and that form is stored in cclass. Unknown classes return null.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "IRRIGATION_BASE":
                    c = new Irrigation_Base();
                    break;
            }
            if (c != null)
            {
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }
            return c;
        }

        override public String Setup(out ComponentList comp)
        {
            this.UID = "Irrigation Plugin";
            this.name = "Irrigation";
            Component baseComponent = this.newComponent("Irrigation_Base", null, "Irrigation_Base", "");
            this.componentList.Add(baseComponent);
            // The uid must be IrrigationPluginOnOff, because the base component finds and reacts
            // to the switch by that literal.
            Component onOffSwitch = new GarvoTix.Components.Switch(this, "IrrigationPluginOnOff", "IrrigationPluginOnOff");
            onOffSwitch.parameterName = "IrrigationPluginOnOff";
            baseComponent.subComponents.Add(onOffSwitch);
            comp = this.componentList;
            // Runs start during Setup, which loads the configuration and launches the background
            // irrigation loop.
            baseComponent.start();
            this.externalEditing = true;
            this.version = readPropertyFromJson("irrigation", "version");
            this.iconPath = readPropertyFromJson("irrigation", "icon");
            this.initScript = readPropertyFromJson("irrigation", "initscript");
            this.configScript = readPropertyFromJson("irrigation", "configscript");
            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        override public int Init()
        {
            this.UID = "Irrigation Plugin";
            this.name = "Irrigation Plugin";
            return (0);
        }

        override public int Execute()
        {
            return (0);
        }

        override public int Term()
        {
            return (0);
        }

        override public string GetXmlDescription()
        {
            string XmlInterface;
            XmlInterface = "<plugin title='Irrigation Plugin' v='0.0.1'>";
            XmlInterface = XmlInterface + "</plugin>";
            return XmlInterface;
        }

    }
}
