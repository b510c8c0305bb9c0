/*
 * Creates this plugin's components from a class name and registers a base component that carries
 * an on/off switch. Setup builds the base through newComponent, which fills in its plugin, name,
 * uid and class. Setup then adds a Switch as a sub-component, returns the list through the out
 * parameter, starts the base, and loads metadata from JSON. Execute and Term only return 0.
 */
using System;

using GarvoTix;
using GarvoTix.Components;
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace UPnPCommand_Plugin
{
    public class UPnPCommand_Plugin : PlugIn
    {
        public override GarvoTix.Component newComponent(String componentClass, String componentUID = "", String componentName = "", String par = "")
        {
            GarvoTix.Component result = null;
            // A null or empty UID is replaced by a new GUID string, so components created without
            // one each get their own id.
            if ((componentUID == null) || (componentUID == "")) componentUID = System.Guid.NewGuid().ToString();

            // Matching ignores case, and the stored cclass is the uppercased form:
            // "UPnPCommand_Base" becomes "UPNPCOMMAND_BASE".
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "UPNPCOMMAND_BASE":
                    result = new UPnPCommand_Base();
                    break;
            }

            // An unknown class leaves result null, so nothing is initialized and null is returned.
            if (result != null)
            {
                result.init(this);
                result.parameters = par;
                result.plugin = this;
                result.name = componentName;
                result.uid = componentUID;
                result.cclass = componentClass;

            }

            return result;
        }
        public override string Setup(out GarvoTix.ComponentList comp)
        {
            UID = "UPnPCommand Plugin";
            name = "UPnPCommand";

            // The null UID makes newComponent generate a GUID for the base component.
            GarvoTix.Component basePlugin = newComponent("UPnPCommand_Base", null, "UPnPCommand_Base", "");
            componentList.Add(basePlugin);

            GarvoTix.Component sw = new GarvoTix.Components.Switch(this, "UPnPCommandOnOff", "UPnPCommandOnOff");
            

            basePlugin.subComponents.Add(sw);

            comp = componentList;
            basePlugin.start();


            externalEditing = true;
            // Any exception while reading is swallowed. Properties read before the failure keep
            // their new values, and the rest stay unchanged.
            try
            {
                version = GarvoTix.PlugIn.readPropertyFromJson("UPnPCommand", "version");
                iconPath = GarvoTix.PlugIn.readPropertyFromJson("UPnPCommand", "icon");
                initScript = GarvoTix.PlugIn.readPropertyFromJson("UPnPCommand", "initscript");
                configScript = GarvoTix.PlugIn.readPropertyFromJson("UPnPCommand", "configscript");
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
            UID = "UPnPCommand Plugin";
            name = "UPnPCommand Plugin";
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
        //Liefert die XML Beschreibung des Plugins.
        public override string GetXmlDescription()

        {

            // The description carries only title and version attributes and has no child elements.
            string _xml = "<plugin title='UPnPCommand Plugin' v='0.0.1'>";

            
            _xml += "</plugin>";




            return _xml; // Rückgabe
        }




    }
}
