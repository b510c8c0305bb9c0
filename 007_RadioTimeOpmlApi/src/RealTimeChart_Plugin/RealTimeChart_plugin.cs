/*
 * Builds this plugin's components by class name and registers them with the host. Setup creates
 * one base component, attaches an on/off switch beneath it, hands the component list back through
 * the out parameter and starts the base. It then reads version, icon and script settings from JSON
 * and returns an XML fragment. Unknown class names yield null from the factory.
 */
using System;

namespace RealTimeChart_Plugin
{
    public class RealTimeChart_Plugin : GarvoTix.PlugIn
    {
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;
            // A null or empty UID gets a fresh GUID, so Setup's null argument still produces a
            // unique id.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Uppercasing makes matching case-insensitive, so "RealTimeChart_Base" from Setup hits
            // the case below; cclass is stored in this uppercased form.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "REALTIMECHART_BASE":
                    c = new RealTimeChart_Base();
                    break;
            }

            // For an unmatched class nothing is initialised and null is returned.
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

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            UID = "RealTimeChart Plugin";
            name = "RealTimeChart";

            // Create base:
            GarvoTix.Component baseComponent = newComponent("RealTimeChart_Base", null, "RealTimeChart_Base");
            componentList.Add(baseComponent);

            GarvoTix.Component realTimeChart = new GarvoTix.Components.Switch(this, "RealTimeChartOnOff", "RealTimeChartOnOff");
            // The switch is a child of the base component, not a direct entry in componentList.
            baseComponent.subComponents.Add(realTimeChart);    

            // Return all components:
            comp = componentList;
            // The base starts only after its switch sub-component has been attached.
            baseComponent.start();
            externalEditing = true;

            version = GarvoTix.PlugIn.readPropertyFromJson("RealTimeChart", "version");
            iconPath = GarvoTix.PlugIn.readPropertyFromJson("RealTimeChart", "icon");
            initScript = GarvoTix.PlugIn.readPropertyFromJson("RealTimeChart", "initscript");
            configScript = GarvoTix.PlugIn.readPropertyFromJson("RealTimeChart", "configscript");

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

            UID = "RealTimeChart Plugin";
            name = "RealTimeChart Plugin";

            return 0;
        }



        public override int Execute()
        {
            // Execute and Term do no work and report 0.
            return 0;
        }

        public override int Term()
        {
            return 0;
        }

        public override string GetXmlDescription()
        {
            string xml = "<plugin title='RealTimeChart Plugin' v='0.0.1'>";
            xml += "</plugin>";
            return xml;
        }
    }
}
