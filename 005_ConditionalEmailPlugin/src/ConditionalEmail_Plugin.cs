/*
 * Registers the plugin with the host. newComponent is the factory that builds a component from its
 * class name. Setup uses it to create one ConditionalEmail_Base block, attaches the on/off Switch
 * that the block looks up by uid, starts the block so its configuration is loaded, and reads
 * display properties from the plugin JSON.
 */
using System;
using GarvoTix;
using GarvoTix.Components;
using Newtonsoft.Json;

namespace ConditionalEmail_Plugin
{
    public class ConditionalEmail_Plugin : PlugIn
    {
        /// <summary>
        /// Class names match case-insensitively through upper-casing; an unknown class returns null
        /// and is not initialized. An empty or null uid gets a fresh GUID.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;

            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "CONDITIONALEMAIL_BASE":
                    c = new ConditionalEmail_Base();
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

        public override string Setup(out ComponentList comp)
        {
            UID = "ConditionalEmail Plugin";
            name = "Conditional Email";

            //Functional block
            Component c = null;
            c = newComponent("ConditionalEmail_Base", null, "ConditionalEmail_Base", "");
            componentList.Add(c);

            //plugin on/off sub component
            Component c2 = new Switch(this, "ConditionalEmailPluginOnOff", "ConditionalEmailPluginOnOff");
            // ConditionalEmailPluginOnOff is the uid that ConditionalEmail_Base checks in
            // updateComponentFromLogic and searches for in updateInfo.
            c.subComponents.Add(c2);

            //return all components with changed attributes
            comp = componentList;
            // start loads the configuration before the host can send the block any updates.
            c.start();

            externalEditing = true;
            // Each value is read from the conditionalemail entry of the plugin JSON.
            version = readPropertyFromJson("conditionalemail","version");
            iconPath = readPropertyFromJson("conditionalemail", "icon");
            initScript = readPropertyFromJson("conditionalemail", "initscript");
            configScript = readPropertyFromJson("conditionalemail", "configscript");

            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        public override int Init()
        {
            UID = "ConditionalEmail Plugin";
            name = "ConditionalEmail Plugin";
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
            string xml = "<plugin title='ConditionalEmail Plugin' v='0.0.1'>";

            xml += "</plugin>";
            return xml;
        }
    }
}
