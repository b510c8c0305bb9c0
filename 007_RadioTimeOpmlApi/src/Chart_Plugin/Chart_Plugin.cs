/*
 * Defines a plugin that creates chart components and registers one at setup. newComponent turns a
 * class name into a component, then initialises and labels it. Setup uses it for the chart base,
 * adds an on/off switch as a sub-component, starts the base and reads metadata before returning an
 * XML fragment. The remaining overrides are fixed lifecycle hooks.
 */
using System;
using System.Linq;
using GarvoTix;
using Chart_Plugin;

namespace Chart_Plugin
{
    public class Chart_Plugin : GarvoTix.PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component nc = null;
            // A null or empty UID is replaced by a new GUID, so the null passed from Setup still
            // gives each component a unique uid.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // Upper-casing makes the match case-insensitive: "Chart_Base" becomes "CHART_BASE",
            // which is also stored as cclass. Any other name leaves nc null, and null is returned.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "CHART_BASE":
                    nc = new Chart_Base();
                    break;

            }
            if (nc != null)
            {
                // init runs before parameters, plugin, name, uid and cclass are assigned.
                nc.init(this);
                nc.parameters = par;
                nc.plugin = this;
                nc.name = componentName;
                nc.uid = componentUID;
                nc.cclass = componentClass;
            }
            return nc;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {


            UID = "Chart Plugin";
            name = "Chart";
            
            GarvoTix.Component basic = newComponent("Chart_Base", null, "Chart_Base");

            componentList.Add(basic);
            
            //Add a sub component
            GarvoTix.Component componentOnOff = new GarvoTix.Components.Switch(this, "ChartOnOff", "ChartOnOff");
            basic.subComponents.Add(componentOnOff);


            
            // The caller receives the same list object, which already holds the base component
            // with its switch attached.
            comp = componentList;
            basic.start();
            externalEditing = true;

            // If one read throws, the reads after it are skipped and Setup still returns the XML.
            try
            {
                //Here we dynamically read the version, icon, initscript and config from the json file
                version = readPropertyFromJson("Chart", "version");
                iconPath = readPropertyFromJson("Chart", "icon");
                initScript = readPropertyFromJson("Chart", "initscript");
                configScript = readPropertyFromJson("Chart", "configscript");
             }
            catch { }

                return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        #region mandatory PlugIn functions
        public override int Init()
        {
            base.Init();
            UID = "Chart Plugin";
            name = "Chart Plugin";

            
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
            string res;

            // The description is a fixed string and does not depend on the component list.
            res = "<plugin title='Chart Plugin' v='0.0.1'>";

            res += "</plugin>";
            return res;
        }
        #endregion
    }
}
