/*
 * Builds plugin components by class name and, during setup, registers one base component with an
 * on/off switch attached. newComponent upper-cases the requested class, creates a Signal_Base for
 * "SIGNAL_BASE", returns null for any other class, and fills in the identity fields. Setup adds
 * the base component to the plugin's list, returns that list through the out parameter, starts the
 * component, and then reads optional metadata from JSON.
 */
using System;

namespace Signal_Plugin
{
    public class Signal_Plugin : GarvoTix.PlugIn
    {

        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;

            // A null or empty UID is replaced with a new GUID string, so Setup's call with null
            // still gets a unique uid.
            if (componentUID == null || componentUID == "")
                componentUID = System.Guid.NewGuid().ToString();

            // Matching ignores case: "Signal_Base" becomes "SIGNAL_BASE", and this upper-case form
            // is the one stored in cclass.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "SIGNAL_BASE":
                    c = new Signal_Base();
                    break;
                default:
                    break;
            }

            if (c != null)
            {
                // init runs before the fields below are assigned, so it sees none of them.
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
            UID = "Signal Plugin";
            name = "Signal";

            GarvoTix.Component baseComponent = newComponent("Signal_Base", null, "Signal_Base", "");
            componentList.Add(baseComponent);

            GarvoTix.Component onOff = new GarvoTix.Components.Switch(this, "SignalOnOff", "SignalOnOff");
            // The switch is attached before start is called on its parent.
            baseComponent.subComponents.Add(onOff);

            comp = componentList;
            baseComponent.start();

            externalEditing = true;
            // The first read that throws skips all later reads, and the error is ignored.
            try
            {
                version = readPropertyFromJson("Signal", "version");
                iconPath = readPropertyFromJson("Signal", "icon");
                initScript = readPropertyFromJson("Signal", "initscript");
                configScript = readPropertyFromJson("Signal", "configscript");
            }
            catch
            {
            }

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
            UID = "Signal Plugin";
            name = "Signal Plugin";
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
            string s = @"<plugin title='Signal Plugin' v='0.0.1'>";
            s += @"</plugin>";
            return s;
        }
    }
}
