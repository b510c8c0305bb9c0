/*
 * Plugin that knows one component class, LiveTouch_Base. newComponent builds it and fills in its
 * identity fields. Setup adds that component to the list with a LiveTouchOnOff switch as its
 * child, starts it, and reads the version, icon and scripts from JSON. Init only sets the names,
 * while Execute and Term just return 0.
 */
using System;
using System.Timers;
using GarvoTix;
using GarvoTix.Components;
using Logic.Components.EVE;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;

 


using Newtonsoft.Json;


namespace LiveTouch_Plugin
{
    public class LiveTouch_Plugin : GarvoTix.PlugIn
    {


        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;

            // A null or empty UID is replaced with a new GUID.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // Matching is case-insensitive, and cclass keeps the upper-case form; an unknown class
            // returns null.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "LIVETOUCH_BASE":
                    c = new LiveTouch_Base();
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
            UID = "LiveTouch Plugin";
            name = "LiveTouch";

            Component bn2;
            // Passing null as the UID gives the component a new GUID on each Setup call.
            bn2 = newComponent("LiveTouch_Base", null, "LiveTouch_Base", "");            
            componentList.Add(bn2);
            Component bn1;
            bn1 = new GarvoTix.Components.Switch(this, "LiveTouchOnOff", "LiveTouchOnOff");
            bn2.subComponents.Add(bn1);

            comp = componentList;
            // The component is started before Setup hands control back.
            bn2.start();
            externalEditing = true;
            try
            {
                // If one read throws, the rest are skipped and keep their previous values.
                version = readPropertyFromJson("LiveTouch", "version");
                iconPath = readPropertyFromJson("LiveTouch", "icon");
                initScript = readPropertyFromJson("LiveTouch", "initscript");
                configScript = readPropertyFromJson("LiveTouch", "configscript");
            }
            catch
            {
                //If it fails, use default values, which are assigned above this
            }


            // Send XML back to Logic to request some plugin config options.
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
            UID = "LiveTouch Plugin";
            name = "LiveTouch Plugin";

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
        /// Returns an empty plugin element that has only a title and a v attribute.
        /// </summary>
        public override string GetXmlDescription()
        {
            string tagStart, tagEnd;
            tagStart = "<plugin title='LiveTouch Plugin' v='0.0.1'>";
            tagEnd = "</plugin>";

            string xml = tagStart;


            xml += tagEnd;
            return xml;
        }
    }
}
