/*
 * Registers a plugin that creates components by class name and sets up one base component with a
 * switch beneath it. newComponent matches the class case-insensitively and fills in the shared
 * fields of whatever it creates. Setup builds the base through newComponent, adds it to
 * componentList, attaches the switch, starts the base, reads its metadata from JSON and returns an
 * XML string.
 */
using GarvoTix;
using GarvoTix.Components;

namespace IntesisWiFi_Plugin
{
    public class IntesisWiFi_Plugin : PlugIn
    {
       public IntesisWiFi_Plugin()
        {
        }

        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component o = null;
            // A null or empty UID is replaced with a new GUID string, so every component created
            // here gets a non-empty uid.
            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();
            // The uppercased form is also what ends up in cclass, e.g. "IntesisWiFi_Base" becomes
            // "INTESISWIFI_BASE".
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "INTESISWIFI_BASE":
                    o = new IntesisWiFi_Base();
                    break;
                // An unknown class leaves o null, so nothing is initialised and null is returned.
                default:
                    break;
            }

            //complete creation
            if(o!=null)
            {
                // init runs before parameters, name and uid are assigned.
                o.init(this);
                o.parameters = par;
                o.plugin = this;
                o.name = componentName;
                o.uid = componentUID;
                o.cclass = componentClass;
            }
            return o;
        }
        public override string Setup(out ComponentList comp)
        {
            UID = "IntesisWiFi Plugin";
            name = "IntesisWiFi";
            Component c0, c1;

            //init with 1 base components
            c0 =newComponent("IntesisWiFi_Base", null, "IntesisWiFi_Base", "");

            componentList.Add(c0);
          
            // The switch is added to the base component's subComponents, not to componentList.
            c1= new Switch(this, "loadOnOff", "loadOnOff");
           c0.subComponents.Add(c1);
           

            comp = componentList;//return list of components
            // The base is started only after its switch has been attached.
            c0.start();
            //editing
            externalEditing = true;

            // Any exception is swallowed, and fields read before the failure keep their new
            // values.
            try
            {
                version = PlugIn.readPropertyFromJson("IntesisWiFi", "version");
                iconPath = PlugIn.readPropertyFromJson("IntesisWiFi", "icon");
                initScript = PlugIn.readPropertyFromJson("IntesisWiFi", "initscript");
                configScript = PlugIn.readPropertyFromJson("IntesisWiFi", "configscript");
            }
            catch { }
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
            UID = "IntesisWiFi Plugin";
            name = "IntesisWiFi Plugin";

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
            string s = "<plugin title='IntesisWiFi Plugin' v='0.0.1'>";
            s += "</plugin>";
            return s;
        }
    }
}
