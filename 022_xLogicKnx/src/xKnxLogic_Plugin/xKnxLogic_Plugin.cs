/*
 * Plugin entry point that registers a single xKnxLogic_Base component and describes the plugin to
 * the host. newComponent builds components by class name, Setup creates the default component and
 * reads version, icon and scripts from JSON. The remaining lifecycle calls return zero without
 * work.
 */
using GarvoTix;
using System;

using xKnxLogic_Plugin;

namespace xKnxLogic_Plugin
{
    public class xKnxLogic_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component newComponent = null;

            // A null or empty UID is replaced by a new GUID so every component gets an identity.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            // Matching ignores case: "xKnxLogic_Base" becomes "XKNXLOGIC_BASE" and hits the only
            // case; any other class returns null, and cclass is stored upper-cased.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "XKNXLOGIC_BASE":
                    {
                        newComponent = new xKnxLogic_Base();
                        break;
                    }

 
            }

            if (newComponent != null)
            {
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
            UID = "xKnxLogic Plugin";
            name = "xKnxLogic";
            // create default component(s)
            Component baseComponent = newComponent("xKnxLogic_Base", null, "xKnxLogic_Base");
            this.componentList.Add(baseComponent);

            comp = this.componentList;

            // start returns 0 without work; gateway setup happens later in
            // startAfterComponentsReady.
            baseComponent.start();
            this.externalEditing = true;


            // Each value is read under the "xKnxLogic" key of the plugin's JSON.
            version = readPropertyFromJson("xKnxLogic", "version");
            iconPath = readPropertyFromJson("xKnxLogic", "icon");
            initScript = readPropertyFromJson("xKnxLogic", "initscript");
            configScript = readPropertyFromJson("xKnxLogic", "configscript");


            // sample detail configuration form
            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }

        public override int Init()
        {

            // Init names the plugin "xKnxLogic Plugin", while Setup uses "xKnxLogic".
            UID = "xKnxLogic Plugin";
            name = "xKnxLogic Plugin";



            return 0;
        }

        /// <returns>always returns zero.</returns>
        public override int Execute()
        {
     

            return 0;
        }

        /// <returns>always returns zero.</returns>
        public override int Term()
        {
            return 0;
        }



        public override string GetXmlDescription()
        {
            // No configuration fields are placed between the opening and closing tags.
            string desc = "<plugin title='xKnxLogic Plugin' v='0.0.1'>";

            // detail configuration form
            desc += "</plugin>";

            return desc;
        }

    }

}
