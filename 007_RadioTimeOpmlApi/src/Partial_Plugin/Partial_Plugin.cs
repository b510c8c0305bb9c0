/*
 * Plugin entry for Partial: Setup creates one Partial_Base component with an on/off Switch
 * subcomponent, starts it, and reads version, icon and script paths through
 * PlugIn.readPropertyFromJson. newComponent is the factory that builds components by class name
 * and gives them their identity. Init, Execute and Term do nothing beyond the base Init and
 * setting the plugin's identity.
 */
using System;
using GarvoTix;
using GarvoTix.Components;

namespace Partial_Plugin
{

    public class Partial_Plugin : PlugIn
    {

        /// <summary>
        /// Creates the component of the requested class and sets up its identity.
        /// </summary>
        public override Component newComponent(string componentClass, String componentUID = "", String componentName = "", string par = "")
        {
            Component created = null;

            // A null or empty uid, as passed by Setup, gets a fresh GUID string.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Makes the match case-insensitive: "Partial_Base" and "PARTIAL_BASE" both create the
            // base, and cclass stores the upper-cased form.
            componentClass = componentClass.ToUpperInvariant();

            // Any other class leaves created null, and null is returned.
            if (componentClass == "PARTIAL_BASE")
                created = new Partial_Base();

            if (created != null)
            {
                // init runs before the fields below are set, so it sees neither name nor uid.
                created.init(this);
                created.parameters = par;
                created.plugin = this;
                created.name = componentName;
                created.uid = componentUID;
                created.cclass = componentClass;
            }
            return created;
        }

        public override string Setup(out ComponentList comp)
        {
            comp = null;
            UID = "Partial Plugin";
            name = "Partial";

            Component baseComponent = newComponent("Partial_Base", null, "Partial_Base", "");
            componentList.Add(baseComponent);
            Component onOff = new Switch(this, "PartialOnOff", "PartialOnOff");
            baseComponent.subComponents.Add(onOff);
            comp = componentList;
            // Starting here, inside Setup, resolves the config folder and opens the database.
            baseComponent.start();

            try
            {
                // If any read throws, the properties after it stay unassigned and the error is
                // only logged.
                this.externalEditing = true;
                this.version = PlugIn.readPropertyFromJson("Partial", "version");
                this.iconPath = PlugIn.readPropertyFromJson("Partial", "icon");
                this.initScript = PlugIn.readPropertyFromJson("Partial", "initscript");
                this.configScript = PlugIn.readPropertyFromJson("Partial", "configscript");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Fixed XML text, independent of the components created above.
            return "" + "\r\n" +
    "            <Plugin>" + "\r\n" +
    "              <FirstName status=\"required\">Jim</FirstName>" + "\r\n" +
    "              <LastName status=\"required\">Smith</LastName>" + "\r\n" +
    "            </Plugin>" + "\r\n" +
    "            ";
        }

        public override int Init()
        {
            base.Init();

            UID = "Partial Plugin";
            name = "Partial Plugin";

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
            // Fixed description with nothing between the plugin tags.
            string xmlDescription = "<plugin title='Partial Plugin' v='0.0.1'>";

            xmlDescription += "</plugin>";

            return xmlDescription;
        }
    }

}
