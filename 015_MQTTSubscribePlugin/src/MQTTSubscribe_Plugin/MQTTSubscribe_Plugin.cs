/*
 * Entry point the host calls. Setup builds the single MQTTSubscribe_Base component with a
 * loadOnOff switch, fills in plugin metadata from JSON and returns the component list.
 * newComponent is the factory that creates components by class name and sets their fields.
 */
using System;
using GarvoTix;

using MQTTSubscribe_Plugin;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;



namespace MQTTSubscribe_Plugin
{
    public class MQTTSubscribe_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;
            // A null or empty UID is replaced by a new GUID, which is what happens for the
            // component Setup creates.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // Upper-casing makes the class match case-insensitive, and the upper-cased name is
            // what ends up in cclass; any other class name yields null.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "MQTTSUBSCRIBE_BASE": c = new MQTTSubscribe_Base(); break;
            }

            if (c != null)
            {
                // init runs before the parameters, name and uid passed in here are assigned.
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

            UID = "MQTTSubscribe Plugin";
            name = "MQTTSubscribe";
            Component c = newComponent("MQTTSubscribe_Base", null, "MQTTSubscribe_Base", "");
            componentList.Add(c);
            Component loadOnOff = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            c.subComponents.Add(loadOnOff);

            comp = componentList;
            // start on MQTTSubscribe_Base returns 0 without doing anything; the real startup waits
            // for EVEcomponentsReady.
            c.start();

            externalEditing = true;
            // Any failure while reading these JSON properties is swallowed, and each field that
            // was not read keeps the value it already had.
            try
            {
                version = GarvoTix.PlugIn.readPropertyFromJson("MQTTSubscribe", "version");
                iconPath = GarvoTix.PlugIn.readPropertyFromJson("MQTTSubscribe", "icon");
                initScript = GarvoTix.PlugIn.readPropertyFromJson("MQTTSubscribe", "initscript");
                configScript = GarvoTix.PlugIn.readPropertyFromJson("MQTTSubscribe", "configscript");
            }
            catch
            { }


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
            UID = "MQTTSubscribe Plugin";
            name = "MQTTSubscribe Plugin";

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
            string DescrXml = "<plugin title='MQTTSubscribe Plugin' v='0.0.1'>";

            DescrXml += "</plugin>";

            return DescrXml;
        }
    }
}
