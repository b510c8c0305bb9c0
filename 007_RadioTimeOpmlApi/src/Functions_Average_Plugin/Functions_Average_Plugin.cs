using System;
using System.Xml.Serialization;

namespace Functions_Average_Plugin
{
    public class Functions_Average_Plugin : GarvoTix.PlugIn
	{
        //
        // @EVE : CALL by EVE System, to create a new component
        public override GarvoTix.Component newComponent(string componentClass,  
			string componentUID = "", 
			string componentName = "", 
			string par = "") 
		{

			// The case label below must stay upper case, since the class name is upper-cased
			// before matching and stored that way in cclass.
			componentClass = componentClass.ToUpperInvariant();
            GarvoTix.Component pnc = null;

			// A missing UID is replaced by a new GUID.
			if(componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
			
			switch (componentClass)
			{
                case "FUNCTIONS_AVERAGE_BASE":
                    pnc = new Functions_Average_Base();
					break;

			}
			// Properties are set only on a recognised class; otherwise null is returned.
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
			UID = "Functions_Average Plugin";
			name = "Functions_Average";
            // Creating the component here also sets its plugin, name and generated UID.
            GarvoTix.Component p = newComponent("Functions_Average_Base", null, "Functions_Average_Base", "");
            componentList.Add(p); // add to list

            // add subcomponent to the first master 
            GarvoTix.Component sub = new GarvoTix.Components.Switch(this, "Functions_AverageOnOff", "Functions_AverageOnOff");
            p.subComponents.Add(sub);	

			comp = componentList; // return the list (Snap)			
            // Started only after it is in the list and has its switch attached.
            p.start(); // start the first one (auto start the children)
            externalEditing = true;

            // Exceptions from any read are ignored, leaving that field and the ones after it
            // unchanged.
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
            UID = "Functions_Average Plugin";
            name = "Functions_Average Plugin";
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
			string xmlDescription = "<plugin title='Functions_Average Plugin' v='0.0.1'>";
            xmlDescription += "</plugin>";
			return xmlDescription;
        }



    }

  

}
