/*
 * Registers a plugin with the GarvoTix host. Setup builds one base component through the
 * newComponent factory, attaches an on/off switch to it, hands the component list back, starts the
 * component, then reads its settings. newComponent maps a class name to a concrete component,
 * ignoring case, and fills in that component's identity fields. Init, Execute and Term each return
 * 0.
 */
using System;
using GarvoTix;


namespace ConsumptionMatrix_Plugin
{
    public class ConsumptionMatrix_Plugin : GarvoTix.PlugIn
    {
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component component = null;

            // A null or empty UID is replaced by a new GUID, so every component built here gets a
            // unique identifier.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Matching is case-insensitive, so "ConsumptionMatrix_Base" selects the base
            // component, and cclass later stores this uppercased form.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "CONSUMPTIONMATRIX_BASE":
                    component = new ConsumptionMatrix_Base();
                    break;

                default:
                    break;
            }

            // An unknown class leaves component null, and null is returned unconfigured, so
            // callers must check the result.
            if (component != null)
            {
                component.init(this);   // Initialise
                component.parameters = par;  // parameters
                component.plugin = this;        // Plugin
                component.name = componentName;
                component.uid = componentUID;
                component.cclass = componentClass;

            }
            return component;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            UID = "ConsumptionMatrix Plugin";
            name = "ConsumptionMatrix";

            // Passing null as the UID makes newComponent generate a GUID for this component.
            GarvoTix.Component c = newComponent("ConsumptionMatrix_Base", null, "ConsumptionMatrix_Base", "");           
                componentList.Add(c);

            GarvoTix.Component s = new GarvoTix.Components.Switch(this, "ConsumptionMatrixOnOff", "ConsumptionMatrixOnOff");            
                    // The switch is added only as a subcomponent of the base component, not to
                    // componentList itself.
                    c.subComponents.Add(s);
      
            // comp receives the same list object that the plugin keeps.
            comp = componentList;
            c.start();


             externalEditing = true;
                 // These four settings are read from the "ConsumptionMatrix" section of the configuration file
                 // after the component has been started.
                 version = PlugIn.readPropertyFromJson("ConsumptionMatrix", "version");
                 iconPath = PlugIn.readPropertyFromJson("ConsumptionMatrix", "icon");
                 initScript = PlugIn.readPropertyFromJson("ConsumptionMatrix", "initscript");
                 configScript = PlugIn.readPropertyFromJson("ConsumptionMatrix", "configscript");


            // Returns an XML template listing two required fields, each with a sample value.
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
            UID = "ConsumptionMatrix Plugin";
            name = "ConsumptionMatrix Plugin";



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
            // Standard plugin description is <plugin title="MyPlugin" v='0.0.1'>
            // + additional details, then finish with "</plugin>"
            string answer = "<plugin title='Area Plugin' v='0.0.1'>";

            answer += "</plugin>";

            return answer;
        }
    }
}
