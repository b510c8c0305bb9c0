/*
 * Registers the plugin with the host. Setup builds one PID_Base component with a PIDOnOff switch
 * as its subcomponent, starts it, and fills the version, icon and script fields from the plugin's
 * JSON properties. newComponent is the factory Setup uses, and it creates only the PID_BASE class.
 * Init, Execute and Term do nothing beyond returning 0.
 */
using GarvoTix;
using System;
using System.Net.Sockets;
using Logic.Components.EVE;

namespace PID_Plugin
{
    public class PID_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;
            //check uid
            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();
            // Uppercasing makes the match case-insensitive, so "PID_Base" and "pid_base" both hit
            // PID_BASE; cclass is also stored uppercased.
            componentClass = componentClass.ToUpperInvariant(); // fix case to uppercase...
            switch (componentClass)
            {
                case "PID_BASE":
                    c = new PID_Base();
                    break;

            }

            //set uid, plugin, name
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
            //Setup
            UID = "PID Plugin";
            name = "PIDControl";
            // Passing a null uid makes newComponent generate a GUID.
            Component c0 = newComponent("PID_Base", null, "PID_Base", "");
            componentList.Add(c0);
            // The switch uid must be PIDOnOff, the uid PID_Base looks up and reacts to.
            Component c1 = new GarvoTix.Components.Switch(this, "PIDOnOff", "PIDOnOff");
            c0.subComponents.Add(c1);
            comp = componentList;
            // Starting here sets the config folder and opens the database before the host signals
            // that components are ready.
            c0.start();
            externalEditing = true;
            /*
             make sure we update the version so we can know if a previous version of this 
             plugin is already installed and avoid over-writting a newer one with a previous
             version
            */
            try
            {
                // A failure on any read skips the reads after it, and the empty catch keeps Setup
                // going.
                version = readPropertyFromJson("PID", "version");
                iconPath = readPropertyFromJson("PID", "icon");
                initScript = readPropertyFromJson("PID", "initscript");
                configScript = readPropertyFromJson("PID", "configscript");
            }
            catch { }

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
            UID = "PID Plugin";
            name = "PID Plugin";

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

            // Returns a fixed description with no child elements.
            String s = "<plugin title='PID Plugin' v='0.0.1'>";

            s += "</plugin>";


            return s;
        }
    }
}
