using System;
using System.Xml.XPath;
using System.Diagnostics;

using System.ComponentModel.Composition;
using System.Runtime.Remoting.Messaging;
using Logic.Components.EVE;
using SQLite;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace remoteScenario_Plugin
{
    /// <summary>
    /// Registers remoteScenario_Base with its on/off switch, then reads display settings from the
    /// "remoteScenario" section of the JSON config.
    /// </summary>
    public class remoteScenario_Plugin : GarvoTix.PlugIn
    {
        //This method is used to create instances of my components.
        //Note : Each component class should be created seperately e.g MySurvey, , Mysurvey.Questions
        public  override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "",string par = "")
        {
            GarvoTix.Component returncomponent = null;
            // A null or empty uid gets a fresh Guid, so omitted uids stay distinct between calls.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            // Matching ignores case, and cclass keeps the upper-cased form.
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

            // Unknown classes return null, so the caller has to check before using the result.
            if (returncomponent != null)
            {
                // init is called before parameters, plugin, name and uid are set.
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

            // remoteScenario_Base looks this switch up by the uid "remoteScenarioOnOff", so both
            // places must be renamed together.
            GarvoTix.Component subtemp = new GarvoTix.Components.Switch(this, "remoteScenarioOnOff", "remoteScenarioOnOff");
            temp.subComponents.Add(subtemp);
           
            comp = componentList;

            temp.start();

            externalEditing = true;

            // A read that throws skips the remaining ones, and earlier values stay as read.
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
            // Setup sets name to "remoteScenario" and Init sets "remoteScenario Plugin"; the one
            // that runs last wins.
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
