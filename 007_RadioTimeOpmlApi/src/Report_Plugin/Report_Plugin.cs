using Logic;
using System;
using System.Diagnostics;
using GarvoTix;

using Report_Plugin;
using System.Xml.Serialization;

namespace Report_Plugin
{
    public class Report_Plugin : PlugIn
    {

        /// <summary>
        /// The class name is matched after upper-casing, so "report_base" works too; an unknown
        /// class returns null. A null componentClass throws here.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component newComp = null;

            // A null or empty UID gets a fresh GUID, so each call without a UID makes a distinct
            // component.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "REPORT_BASE":
                    newComp = new Report_Base();
                    break;
            }
            if (newComp != null)
            {
                newComp.init(this);
                newComp.parameters = par;
                newComp.plugin = this;
                newComp.name = componentName;
                newComp.uid = componentUID;
                // cclass keeps the upper-cased name, not the caller's spelling.
                newComp.cclass = componentClass;
            }
            return newComp;
        }

        public override string Setup(out ComponentList comp)
        {

            UID = "Report Plugin";
            name = "Report";

            Component baseElement = newComponent("Report_Base", null, "Report_Base", "");
            componentList.Add(baseElement);

            Component firstSwitch = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            baseElement.subComponents.Add(firstSwitch);

            comp = componentList;
            // Runs the folder creation during Setup, after the list is already handed out through
            // comp.
            baseElement.start();

            externalEditing = true;
            // The first failing read skips the remaining ones, leaving those properties as they
            // were; the error is swallowed.
            try
            {
                version = readPropertyFromJson("Report", "version");
                iconPath = readPropertyFromJson("Report", "icon");
                initScript = readPropertyFromJson("Report", "initscript");
                configScript = readPropertyFromJson("Report", "configscript");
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
            UID = "Report Plugin";
            name = "Report Plugin";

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
            string resp = "<plugin title='Report Plugin' v='0.0.1'>";
            resp += "</plugin>";
            return resp;
        }
    }
}
