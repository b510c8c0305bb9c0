using System;
using GarvoTix;
using GarvoTix.Components;
using Logic.Components.EVE;
namespace LightSaver_Plugin
{
    public class LightSaver_Plugin : PlugIn
    {
        /// <summary>
        /// Create new component
        /// </summary>
        /// <param name="componentClass">Class of component</param>
        /// <param name="componentUID">Id of component</param>
        /// <param name="componentName">Name of component</param>
        /// <param name="par">Parameters to add to component</param>
        /// <returns></returns>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;//Component base class

            // A null or empty uid gets a new random GUID.
            if ((componentUID == null) || (componentUID == ""))
                componentUID = Guid.NewGuid().ToString();

            // Class names are matched in upper case, so any casing of "LightSaver_Base" works.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "LIGHTSAVER_BASE":
                    c = new LightSaver_Base();
                    break;
            }

            if (c != null)
            {
                // init runs before the fields below are assigned, so the values set here replace
                // any set during init.
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;

            }
            return c;
        }

        /// <summary>
        /// Setup plugin and create main component
        /// </summary>
        /// <param name="comp">Main Component</param>
        /// <returns>Error verification</returns>
        public override string Setup(out ComponentList comp)
        {
            UID = "LightSaver Plugin";
            name = "Light Saver";
            Component mc;

            /* Main Component */
            mc = newComponent("LightSaver_Base", null, "LightSaver_Base", "");
            // The main component is registered before start loads the settings.
            componentList.Add(mc);

            // The on/off switch uid must stay "LightSaverPluginOnOff", the uid LightSaver_Base
            // looks for.
            Component onOffSwitch = new Switch(this, "LightSaverPluginOnOff", "LightSaverPluginOnOff");
            mc.subComponents.Add(onOffSwitch);

            /* Return */
            comp = componentList;//Return list of all components


            //set to manage UI by API
            mc.start();
            // Tells the host that the settings are edited through updateInfo and getInfo.
            externalEditing = true;

            //Get information
            version = readPropertyFromJson("lightsaver", "version");
            iconPath = readPropertyFromJson("lightsaver", "icon");
            initScript = readPropertyFromJson("lightsaver", "initscript");
            configScript = readPropertyFromJson("lightsaver", "configscript");

            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }


        /// <summary>
        /// Setup after configuration
        /// </summary>
        /// <returns></returns>
        public override int Init()
        {

            UID = "LightSaver Plugin";
            name = "LightSaver Plugin";

            return 0;
        }


        /// <summary>
        /// This function is doing nothing.
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            return 0;
        }

        /// <summary>
        /// Terminate
        /// </summary>
        /// <returns></returns>
        public override int Term()
        {
            return 0;
        }

        /// <summary>
        /// Returns the XML description of the plugin
        /// </summary>
        /// <returns></returns>
        public override string GetXmlDescription()
        {
            string res = "<plugin title='LightSaver Plugin' v='0.0.1'>";
            res += "</plugin>";
            return res;
        }
    }
}
