using System;
using System.Xml.XPath;
using System.Diagnostics;

using Newtonsoft.Json;

using System.ComponentModel.Composition;
using System.Runtime.Remoting.Messaging;
using Logic.Components.EVE;
using SQLite;
using Mono.Data.Sqlite;
using System.Web;


using System.Net.Mail;
using System.Security.Policy;

namespace WeekCalendar_Plugin
{
    /// <summary>
    /// Registers the WeekCalendar_Base component with its on/off switch, then reads display
    /// settings from the "WeekCalendar" section of the JSON config.
    /// </summary>
    public class WeekCalendar_Plugin : GarvoTix.PlugIn
    {

        //This method is used to create instances of my components.
        //Note : Each component class should be created seperately e.g MySurvey, , Mysurvey.Questions
        public  override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "",string par = "")
        {
            GarvoTix.Component returncomponent = null;
            // A null or empty uid is replaced by a new Guid, so calls that omit the uid never
            // share one.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            // Upper-casing makes class matching case-insensitive, and the upper-cased name is what
            // ends up in cclass.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                case "WEEKCALENDAR_BASE":
                    returncomponent = new WeekCalendar_Base();
                    break;
                default:
                    {
                        break;
                    }
            }//switch

            // An unknown class yields null, so callers must check the result before using it.
            if (returncomponent != null)
            {
                // init runs before parameters, plugin, name and uid are assigned, so it sees none
                // of those values yet.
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

            UID = "WeekCalendar Plugin";
            name = "WeekCalendar";
            //This components and structure must match the XML in GetXMLDescription

            GarvoTix.Component temp = newComponent("WeekCalendar_Base", null, "WeekCalendar_Base");
            // The class name passed above must match the case label in newComponent, otherwise
            // temp is null and the following lines throw.
            componentList.Add(temp);

            GarvoTix.Component subtemp = new GarvoTix.Components.Switch(this, "WeekCalendarOnOff", "WeekCalendarOnOff");
            temp.subComponents.Add(subtemp);
           
            comp = componentList;

            // start runs after the switch is attached and comp is assigned, so the base component
            // starts with its switch already in place.
            temp.start();

            externalEditing = true;

            // If one read throws, the reads after it are skipped and the values already read are
            // kept.
            try
            {
                version = readPropertyFromJson("WeekCalendar", "version");
                iconPath = readPropertyFromJson("WeekCalendar", "icon");
                initScript = readPropertyFromJson("WeekCalendar", "initscript");
                configScript = readPropertyFromJson("WeekCalendar", "configscript");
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
            // Init sets name to "WeekCalendar Plugin" while Setup sets "WeekCalendar"; whichever
            // runs last decides the value.
            name = "WeekCalendar Plugin";
            UID = "WeekCalendar Plugin";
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
            // The version in this description is fixed and does not follow the version read from
            // the JSON config.
            string description = "<plugin title='WeekCalendar Plugin' v='0.0.1'>";
            description += "</plugin>";
            return description;
        }//GetXMLDescription
    }

}
