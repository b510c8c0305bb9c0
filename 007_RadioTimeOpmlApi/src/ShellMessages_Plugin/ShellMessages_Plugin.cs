/*
 * Plugin entry point that builds its components from a class name and registers them with the
 * host. newComponent matches the class name without regard to case, creates a ShellMessages_Base
 * and fills in its identity fields. Setup creates one such component, adds it to componentList,
 * starts it, reads display properties from JSON, and returns an XML fragment.
 */
using System;
using GarvoTix;

namespace ShellMessages_Plugin
{
	public class ShellMessages_Plugin : PlugIn
	{
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;

            // A null or empty UID is replaced by a new GUID string, so every component created
            // here has a uid.
            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();

            // Upper-casing lets "ShellMessages_Base" and "shellmessages_base" both match, and the
            // upper-case form is what gets stored in cclass.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "SHELLMESSAGES_BASE":         	c = new ShellMessages_Base();         		break;
            }

            // An unknown class name leaves c null, and null is returned without calling init.
            if (c != null)
            {
                c.init(this); ;
                c.parameters = par; ;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }
            return c;
        }
        public override string Setup(out ComponentList comp)
        {
            UID = "Log Plugin";
            name = "Log";

            // Registration of components of this plugin
            Component c = newComponent("ShellMessages_Base", null, "ShellMessages_Base", "");

            componentList.Add(c);
            comp = componentList;
            // start runs after the component is in the list, and it loads the component's own
            // configuration.
            c.start();

            externalEditing = true;

            // Plugin Properties from json file

            try
            {
                // An exception from any of these reads is ignored, so the properties after it keep
                // their earlier values.
                version = readPropertyFromJson("Log", "version");
                iconPath = readPropertyFromJson("Log", "icon");
                initScript = readPropertyFromJson("Log", "initscript");
                configScript = readPropertyFromJson("Log", "configscript");
            }
            catch (Exception) { }

            return
                @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }
        public override int Init()
        {
            base.Init();
            UID = "Log Plugin";
            name = "Log Plugin";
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

        /// <summary>
        /// Builds a descriptor that has only a title and a version attribute.
        /// </summary>
        public override string GetXmlDescription()
        {
            string descrXML = @"<plugin title='Log Plugin' v='0.0.1'>";
            descrXML += @"</plugin>";
            return descrXML;
        }
    }
}
