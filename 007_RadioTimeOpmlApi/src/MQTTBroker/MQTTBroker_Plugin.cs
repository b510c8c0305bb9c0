/*
 * Declares an empty widgetFunction holder that only carries a reference to an MQTTBroker_Base, and
 * the plugin the host uses to create and set up that component. Setup names the plugin and creates
 * one MQTTBroker_Base through newComponent. It nests an on/off switch inside that component,
 * returns the component list through the out parameter, starts the component, and then reads
 * version, icon and scripts from JSON. newComponent recognises only the MQTTBROKER_BASE class name
 * and returns null for anything else.
 */
using System;



using GarvoTix;

using Newtonsoft.Json;




namespace MQTTBroker
{
    public class widgetFunction
    {
        public MQTTBroker_Plugin.MQTTBroker_Base baseObject;

  
  

        public void configure()
        {

        }
        public widgetFunction()
        {
        }
       
    }




   
    
    
}

namespace MQTTBroker_Plugin
{

    public class  MQTTBroker_Plugin : GarvoTix.PlugIn
    {
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;
            // A null or empty UID is replaced by a new GUID, which is what Setup's null argument
            // relies on.
            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();
            // Upper-casing makes the match case-insensitive, so "MQTTBroker_Base" from Setup
            // reaches the case below. The upper-cased name is what gets stored in cclass.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "MQTTBROKER_BASE":
                    {
                        c = new MQTTBroker_Base();
                        break;
                    }
                default: break;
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

        public override string Setup(out GarvoTix.ComponentList comp)
        {

            UID = "MQTTBroker Plugin";
            name = "MQTTBroker";

            GarvoTix.Component objectInAttribute = this.newComponent("MQTTBroker_Base", null, "MQTTBroker_Base", "");
            componentList.Add(objectInAttribute);


            // The switch goes into the broker component's subComponents, not into the plugin's own
            // componentList.
            GarvoTix.Component objObjekt_On_Off = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            // we put it inside the widget
            objectInAttribute.subComponents.Add(objObjekt_On_Off);

            comp = this.componentList;
            // MQTTBroker_Base.start returns 0 immediately. The broker itself is launched only
            // later, when the host calls EVEcomponentsReady on the component.
            objectInAttribute.start();
            this.externalEditing = true;
            ////////version
            try
            {
                // Any failure while reading these JSON properties is swallowed, leaving the
                // remaining fields at their previous values.
                version = GarvoTix.PlugIn.readPropertyFromJson("MQTTBroker", "version");
                // icona
                iconPath = GarvoTix.PlugIn.readPropertyFromJson("MQTTBroker", "icon");
                // script iniziali
                initScript = GarvoTix.PlugIn.readPropertyFromJson("MQTTBroker", "initscript");
                configScript = GarvoTix.PlugIn.readPropertyFromJson("MQTTBroker", "configscript");
            }
            catch { }

            return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";
        }
        public override int Init()
        {

            base.Init();
            this.UID = "MQTTBroker Plugin";
            this.name = "MQTTBroker Plugin";
            return 0;
        }
        public override int Execute() { return 0; }

        public override int Term() { return 0; }
        public override string GetXmlDescription()
        {

            System.String s = "<plugin title='MQTTBroker Plugin' v='0.0.1'>";
            s += "</plugin>";
            return s;
        }
    }
}
