/*
 * Registers the plugin with the host. Setup creates the single MQTTPublish_Base component with a
 * loadOnOff switch, starts it and reads metadata from the plugin's JSON settings. newComponent is
 * the factory that maps a class name to a component. Init only sets identity and returns 0, while
 * Execute and Term simply return 0.
 */
using GarvoTix;
using Logic.Components.EVE;
using MQTTPublish_Plugin;
using System;

namespace MQTTPublish_Plugin
{
    public class MQTTPublish_Plugin : PlugIn
    {
        // Enter here the specifics for this Plugin

        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();
            // The match ignores case, so "MQTTPublish_Base" becomes "MQTTPUBLISH_BASE"; any other
            // class yields null, and cclass stores the upper-cased name.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "MQTTPUBLISH_BASE":
                    c = new MQTTPublish_Base();
                    break;
            }

            if (c != null)
            {
                // init runs before parameters, name and uid are assigned.
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }
            return c;

        }
        
        public override String Setup(out ComponentList comp)
        {
            
            UID = "MQTTPublish Plugin";
            name = "MQTTPublish";

            // The null UID passed here is replaced by a new GUID inside newComponent.
            Component c = newComponent("MQTTPublish_Base", null, "MQTTPublish_Base", "");

            componentList.Add(c);

            Component loadOnOff = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            c.subComponents.Add(loadOnOff);

            // comp refers to the same list that holds the base component; the start call that
            // follows returns 0 without work, since the real setup happens later in
            // startAfterComponentsReady.
            comp = componentList;

            //Start & Forget
            c.start();


            externalEditing = true;

            // Read json keys
            try
            {
                // All four reads share one try, so a failure leaves that property and the ones
                // after it unset, and the error is ignored.
                version = PlugIn.readPropertyFromJson("MQTTPublish", "version");
                iconPath = PlugIn.readPropertyFromJson("MQTTPublish", "icon");
                initScript = PlugIn.readPropertyFromJson("MQTTPublish", "initscript");
                configScript = PlugIn.readPropertyFromJson("MQTTPublish", "configscript");
            }
            catch { }
            return @"
            <Plugin>
              <FirstName status=""required"">Alex</FirstName>
              <LastName status=""required"">Sample</LastName>
            </Plugin>
            ";

        }
        // Enter the functionality of the Plugin upon initialization in this method
        public override int Init()
        {

            base.Init();

            UID = "MQTTPublish Plugin";
            // Init sets a different name than Setup, so whichever of the two runs last decides the
            // final value.
            name = "MQTTPublish Plugin";

            return (0);
        }
        // Enter the runtime behavior of the Plugin
        public override int Execute()
        {

            return 0;
        }
        // Enter the specifics of the termination of the Plugin  
        public override int Term()
        {
            return 0;
        }
        public override string GetXmlDescription()
        {
            string XmlDescription = "<plugin title='MQTTPublish Plugin' v='0.0.1'>";
            
            XmlDescription += "</plugin>";
            return (XmlDescription);
        }
    }
}
