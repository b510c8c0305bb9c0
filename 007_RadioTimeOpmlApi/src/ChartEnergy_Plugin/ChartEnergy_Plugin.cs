/*
 * Plugin that knows one component class, CHARTENERGY_BASE, and builds its component tree during
 * setup. newComponent uppercases the requested class and creates an instance only for that name.
 * It then stamps the instance with this plugin, a name, parameters and a UID, using a fresh GUID
 * when none is given. Setup creates the base component, attaches an on/off switch to it, exposes
 * the list through the out parameter, starts the base and then reads optional metadata from JSON.
 */
using System;
using GarvoTix;
using Logic.Components.EVE;

namespace ChartEnergy_Plugin
{
    public class ChartEnergy_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component newComponent = null;

            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            // Matching ignores case, and the stored cclass is the uppercase form; any other class
            // name returns null.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "CHARTENERGY_BASE":
                    newComponent = new ChartEnergy_Base();
                    break;
            }
            if (newComponent != null)
            {
                // init runs before the fields below are assigned, so it cannot rely on name, uid
                // or parameters.
                newComponent.init(this);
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
            this.UID = "ChartEnergy Plugin";
            this.name = "ChartEnergy";

            // Passing null as the UID makes newComponent generate a GUID, so the base UID differs
            // on every setup.
            Component baseComp = newComponent("ChartEnergy_Base", null, "ChartEnergy_Base", "");
            componentList.Add(baseComp);

            Component onoffComponent = new GarvoTix.Components.Switch(this, "ChartEnergyOnOff", "ChartEnergyOnOff");
            baseComp.subComponents.Add(onoffComponent);

            comp = componentList;
            // start runs after the switch has been attached, so the base already has its
            // sub-component.
            baseComp.start();

            externalEditing = true;
            // A failure here is ignored: properties read before the failing call keep their new
            // values, and the rest stay unchanged.
            try
            {
                version = PlugIn.readPropertyFromJson("ChartEnergy", "version");
                iconPath = PlugIn.readPropertyFromJson("ChartEnergy", "icon");
                initScript = PlugIn.readPropertyFromJson("ChartEnergy", "initscript");
                configScript = PlugIn.readPropertyFromJson("ChartEnergy", "configscript");
            }
            catch
            {
            }

            // Returns a fixed XML fragment with two required fields that does not depend on any
            // configuration.
            return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";
        }

        public override int Init()
        {
            base.Init();

            this.UID = "ChartEnergy Plugin";
            // Init and Setup assign different names, so whichever of them runs last decides the
            // plugin name.
            this.name = "ChartEnergy Plugin";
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
            // The version in this description is fixed and independent of the version that Setup
            // reads from JSON.
            string info = "<plugin title='ChartEnergy Plugin' v='0.0.1'>";
      
            info += "</plugin>";
            return info;
        }
    }
}
