using System;
using GarvoTix.Components;

namespace Goto_Plugin
{
    /// <summary>
    /// Plugin entry point. It exposes a single GOTO_BASE component, which carries a GotoOnOff switch
    /// as a subcomponent.
    /// </summary>
    public class Goto_Plugin : GarvoTix.PlugIn
    {
        /// <summary>
        /// The main function to add components
        /// </summary>
        /// <param name="componentClass">the componentClass requested to instantiate</param>
        /// <param name="componentUID">the componentID PROVIDED, or empty when asked for a new one</param>
        /// <param name="componentName">the componentName to give to the new component</param>
        /// <param name="par">a compound string with all initializing parameters</param>
        /// <returns></returns>
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            // Stays null for any class name not handled below. Callers must check for null.
            GarvoTix.Component rc = null;

            // A null or empty UID is replaced by a fresh GUID, so every component gets a distinct
            // identifier.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // The class name is matched in upper case, so "Goto_Base" and "goto_base" both reach the
            // GOTO_BASE case. A null class name throws here.
            componentClass = componentClass.ToUpper(); // this avoid possible mistaks

            switch (componentClass)
            {
                case "GOTO_BASE":
                    rc = new Goto_Base();
                    break;
            }

            // init runs before parameters, plugin, name and uid are assigned, so init cannot rely
            // on those fields yet.
            if (rc != null)
            {
                rc.init(this);
                rc.parameters = par;
                rc.plugin = this;
                rc.name = componentName;
                rc.uid = componentUID;
                // cclass stores the upper-cased name, not the spelling the caller passed.
                rc.cclass = componentClass;
            }

            return rc;
        }


        /// <summary>
        /// Set basic plugin properties
        /// </summary>
        /// <param name="comp">Out: it returns the complete list of managed components</param>
        /// <returns>returns an xml structured 'canvas' containing the form requesting params needed for plugin setup</returns>
        public override string Setup(out GarvoTix.ComponentList comp)
        {
            UID = "Goto Plugin";
            name = "Goto";
            // The null UID makes newComponent generate a GUID for this component.
            GarvoTix.Component component = newComponent("Goto_Base", null, "Goto_Base", "");
            componentList.Add(component);
            GarvoTix.Component component2 = new Switch(this, "GotoOnOff", "GotoOnOff");
            // The switch is attached to the goto component rather than to componentList, so it is
            // reached only through the goto component.
            component.subComponents.Add(component2);

            comp = componentList;
            // start is called only after the component is in the list handed back through comp.
            component.start();

            externalEditing = true;

            // Any failure reading the JSON properties is swallowed. Fields not yet assigned keep
            // their earlier values and setup still completes.
            try
            {
                version = readPropertyFromJson("Goto", "version");
                iconPath = readPropertyFromJson("Goto", "icon");
                initScript = readPropertyFromJson("Goto", "initscript");
                configScript = readPropertyFromJson("Goto", "configscript");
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
            UID = "Goto Plugin";
            name = "Goto Plugin";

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
            string desc = "<plugin title='Goto Plugin' v='0.0.1'>";
            desc += "</plugin>";

            return desc;
        }
    }
}
