using System;
using System.Xml.XPath;
using System.Diagnostics;

using System.ComponentModel.Composition;
using System.Runtime.Remoting.Messaging;
using Logic.Components.EVE;
using Logic.Components.EVE.Devices;
using SQLite;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace remoteScenario_Plugin
{
    /// <summary>
    /// Registers remoteScenario_Base with its on/off switch and reads display settings from the
    /// "remoteScenario" section of the JSON config.
    /// </summary>
    public class remoteScenario_Plugin : GarvoTix.PlugIn
    {
        //This method is used to create instances of my components.
        //Note : Each component class should be created seperately e.g MySurvey, , Mysurvey.Questions
        public  override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "",string par = "")
        {
            GarvoTix.Component returncomponent = null;
            // Without a uid the component gets a new Guid, so generated uids never repeat.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            // The class name is compared in upper case, and that form is stored in cclass.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "REMOTESCENARIO_BASE":
                    returncomponent = new remoteScenario_Base();
                    break;
                default:
                    {
                        break;
                    }
            }//switch

            // A class name that matches no case returns null, which callers must handle.
            if (returncomponent != null)
            {
                // init runs before the fields below are filled in, so it cannot rely on them.
                returncomponent.init(this);
                returncomponent.parameters = par;
                returncomponent.plugin = this;
                returncomponent.name = componentName;
                returncomponent.uid = componentUID;
                returncomponent.cclass = componentClass;
            }

            return returncomponent;
        }//newcomponent

        //This Method returns an XMLstring that is used to create the components
        public  override string Setup(out GarvoTix.ComponentList comp)
        {

            UID = "remoteScenario Plugin";
            name = "remoteScenario";
            //This components and structure must match the XML in GetXMLDescription

            GarvoTix.Component temp = newComponent("remoteScenario_Base", null, "remoteScenario_Base");
            componentList.Add(temp);

            // The uid "remoteScenarioOnOff" is what remoteScenario_Base searches for, so it must
            // stay the same in both places.
            GarvoTix.Component subtemp = new GarvoTix.Components.Switch(this, "remoteScenarioOnOff", "remoteScenarioOnOff");
            temp.subComponents.Add(subtemp);
           
            comp = componentList;

            temp.start();

            externalEditing = true;

            // The first read that throws ends the block, and later properties are left unchanged.
            try
            {
                version = readPropertyFromJson("remoteScenario", "version");
                iconPath = readPropertyFromJson("remoteScenario", "icon");
                initScript = readPropertyFromJson("remoteScenario", "initscript");
                configScript = readPropertyFromJson("remoteScenario", "configscript");
            }
            catch { }


            //This is an example of how to describe parameters and status for the fields that can be set on the plugin main.
            //These fields will be updated on the the save-as dialog on LiveLogic.
            //You can extend any of them. Take a look at the supported custom fields via the config and main files for the plugin.
            string fields = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            return fields;
        }//Setup

        public override int Init()
        {
            base.Init();
            // Init names the plugin "remoteScenario Plugin" and Setup names it "remoteScenario";
            // the later call decides.
            name = "remoteScenario Plugin";
            UID = "remoteScenario Plugin";
            return 0;

        }

        //This function is called at a defined interval. 
        public override int Execute()
        {

            return 0;
        }//Execute

        public override int Term()
        {
            return 0;
        }//Term()

        public override String GetXmlDescription()
        {
            string description = "<plugin title='remoteScenario Plugin' v='0.0.1'>";
            description += "</plugin>";
            return description;
        }//GetXMLDescription
    }

}
