using System;
using System.Linq;
using GarvoTix;
using GarvoTix.Components;
using Newtonsoft.Json;
using SMSSend_Plugin;
using System.ComponentModel.Composition;

namespace SMSSend_Plugin
{
    /// <summary>
    /// Plugin shell that registers one SMSSend_Base component with an on/off switch under it; its
    /// run-loop hooks do nothing and return 0.
    /// </summary>
    public class SMSSend_Plugin : PlugIn
    {

        /// <summary>
        /// This method must be overridden to create the components (see pseudo code of factory design pattern.
        /// </summary>
        /// <param name="componentName">
        /// Name of the component (free to choose, it will be the component name (not the UID))
        /// </param>
        /// <param name="componentClass">
        /// The component that should be created. This string is application defined. The name is the same as in the class that should be created. For example SMSSend_Base.
        /// </param>
        /// <param name="componentUID">
        /// Unique identifier for this component in the network (=the UID attribute). 
        /// </param>
        /// <param name="par">
        /// Here the XML configuration of the component can be found. The are the items in the plugin.xml file as well, but as XML.
        /// </param>
        public override Component newComponent(string componentClass, String componentUID = "", String componentName = "", string par = "")
        {
            Component c = null;

            // A null or empty UID gets a fresh GUID, so every created component has a unique
            // identifier in the network.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // The class name is upper-cased before matching, so "SMSSend_Base" and "smssend_base"
            // both select the same case, and cclass is stored upper-cased.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "SMSSEND_BASE": c = new SMSSend_Base(); break;
                // Unknown class names leave c null, and null is returned to the caller.
                default: break;
            }

            if (c != null)
            {
                // init must run before the fields below are assigned, so later assignments are not
                // overwritten by init.
                c.init(this); // it is necessary to call this function here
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
            UID = "SMSSend Plugin";
            name = "SMSSend";
            // Passing null as the UID makes newComponent generate a GUID for this base component.
            Component comp2 = newComponent("SMSSend_Base",null,"SMSSend_Base","");
            componentList.Add(comp2);
            Component comp3 = new Switch(this, "SMSSendOnOff", "SMSSendOnOff");
            comp2.subComponents.Add(comp3);
            comp = componentList;
            // The base component is started only after its switch sub-component has been attached.
            comp2.start();
            this.externalEditing = true;

            try
            {
                // Missing or unreadable JSON properties are swallowed, leaving version, icon and
                // scripts at whatever values they already held.
                this.version = PlugIn.readPropertyFromJson("SMSSend", "version");
                this.iconPath = PlugIn.readPropertyFromJson("SMSSend", "icon");
                this.initScript = PlugIn.readPropertyFromJson("SMSSend", "initscript");
                this.configScript = PlugIn.readPropertyFromJson("SMSSend", "configscript");
            }
            catch { }

            // Returned XML is a fixed template and does not depend on any configuration.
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

            UID = "SMSSend Plugin";
            name = "SMSSend Plugin";

            // here additional features from the components can be added. For example the addition of components that represent hardware switches.

            return 0;

        }

        /// <summary>
        /// This function is repeatedly executed, while the UI is loaded.
        /// </summary>
        /// <returns>
        /// 0 should always be returned.
        /// </returns>
        public override int Execute()
        {

            return 0;
        }

        /// <summary>
        /// This function is always executed when the UI is closed.
        /// </summary>
        /// <returns></returns>
        public override int Term()
        {

            return 0;
        }

        /// <summary>
        /// In this function the XML description for the front end will be set. Here the GUI for the plugins Front-end will be defined.
        /// </summary>
        /// <returns></returns>
        public override string GetXmlDescription()
        {

            string xmlDescription = "<plugin title='SMSSend Plugin' v='0.0.1'>";

            xmlDescription += "</plugin>";

            return xmlDescription;
        }
    }

}
