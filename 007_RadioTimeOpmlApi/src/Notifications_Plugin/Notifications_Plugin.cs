using System;
using System.Xml.Serialization;

namespace Notifications_Plugin
{
    public class Notifications_Plugin : GarvoTix.PlugIn
	{
        //
        // @EVE : CALL by EVE System, to create a new component
        public override GarvoTix.Component newComponent(string componentClass,  
			string componentUID = "", 
			string componentName = "", 
			string par = "") 
		{

			// Upper-casing makes the lookup case-insensitive, so every case label must be written
			// in upper case; the stored cclass is the upper-cased form.
			componentClass = componentClass.ToUpperInvariant();
            GarvoTix.Component pnc = null;

			// A null or empty UID gets a fresh GUID, so two calls without a UID never share one.
			if(componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
			
			switch (componentClass)
			{
                case "NOTIFICATIONS_BASE":
                    pnc = new Notifications_Base();
					break;

			}
			// An unknown class returns null without running init.
			if (pnc != null)
			{
				pnc.init(this);
				pnc.parameters = par;
				pnc.plugin = this;
				pnc.name = componentName;
				pnc.uid = componentUID;
				pnc.cclass = componentClass;
			}
			return pnc;

		}

        //
        // @EVE : CALL by EVE System, to setup all components of this plugin
        public override String Setup(out GarvoTix.ComponentList comp)
		{   
			UID = "Notifications Plugin";
			name = "Notifications";
            // A null UID here means the base component always receives a generated GUID.
            GarvoTix.Component p = newComponent("Notifications_Base", null, "Notifications_Base", "");
            componentList.Add(p); // add to list

            // add subcomponent to the first master 
            GarvoTix.Component sub = new GarvoTix.Components.Switch(this, "NotificationsOnOff", "NotificationsOnOff");
            p.subComponents.Add(sub);	

			comp = componentList; // return the list (Snap)			
            p.start(); // start the first one (auto start the children)
            externalEditing = true;

            // Any failing read is swallowed: earlier fields keep their new values, and the ones
            // after it stay as they were.
            try
            {
                version = readPropertyFromJson(name, "version");
                iconPath = readPropertyFromJson(name, "icon");
                initScript = readPropertyFromJson(name, "initscript");
                configScript = readPropertyFromJson(name, "configscript");
            }
            catch
            {
            }

            // Fixed XML, identical on every call.
            String xml = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            return xml;
		}
        //
        // Called by slot.cs, normally only by EVE, a graceful init
        public override int Init()
        {

            base.Init();
            UID = "Notifications Plugin";
            name = "Notifications Plugin";
            return 0;
        }
        //
        // Called by slot.cs, normally only by EVE, a graceful execute (second time loaded)
        public override int Execute()
        {
            return 0;		
        }
        //
        // Called by EVE, a graceful termination
        public override int Term()
        {
            return 0;
        }
        //
        // Called by EVE, return the Xml description of the plugin interface, compatible with EVE description format
        public override string GetXmlDescription()
        {
			string xmlDescription = "<plugin title='Notifications Plugin' v='0.0.1'>";
            xmlDescription += "</plugin>";
			return xmlDescription;
        }



    }

  

}
