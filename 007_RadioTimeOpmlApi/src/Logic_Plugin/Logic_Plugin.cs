/*
 * Declares a plugin whose only component class is Logic_Base. newComponent builds instances by
 * class name and fills in their identity fields. Setup creates one Logic_Base with a LogicOnOff
 * switch attached, hands the list to the caller, starts it and loads metadata from JSON. Init,
 * Execute and Term are lifecycle overrides that each return 0.
 */
#region Using directives
using System;
using GarvoTix;
using GarvoTix.Components;
using System;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security.Cryptography;

using System.Web;
using System.Security.Principal;
using Logic.Components.EVE;
using SQLite;
using System.Xml.Serialization;


#endregion

namespace Logic_Plugin
{
    #region Plugin class
    public class Logic_Plugin : PlugIn
    {
        #region CreateComponent method
        /// <summary>
        /// The class name is matched after upper-casing, so "logic_base" becomes "LOGIC_BASE" and
        /// matches; that uppercase form is also stored in cclass. A null or empty uid is replaced
        /// by a new GUID, and an unknown class returns null.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component newComponent = null;

            if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();
            
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "LOGIC_BASE":
                    newComponent = new Logic_Base();
                    break;
            }

            if (newComponent != null)
            {
                // init runs before parameters, name and uid are assigned, so it sees their
                // defaults.
                newComponent.init(this);
                newComponent.parameters = par;
                newComponent.plugin = this;
                newComponent.name = componentName;
                newComponent.uid = componentUID;
                newComponent.cclass = componentClass;
            }

            return (newComponent);
        }
        #endregion

        #region Setup method
        public override string Setup(out ComponentList comp)
        {
            UID = "Logic Plugin";
            name = "Logic";

            // Passing a null uid makes newComponent generate a fresh GUID on every Setup call.
            Component logic = this.newComponent("Logic_Base", null, "Logic_Base", "");
            this.componentList.Add(logic);

            Component logicOnOff = new Switch(this, "LogicOnOff", "LogicOnOff");
            logic.subComponents.Add(logicOnOff);

          
            comp = componentList;
            // The component is started only after its switch is attached and comp has been handed
            // out.
            logic.start();
            externalEditing = true;



            //------------------------- logo------------------------
            try
            {
                // If any read throws, the catch stops the sequence, so the properties already read
                // keep their values and the later ones are left unset.
                version = readPropertyFromJson("Logic", "version");
                iconPath = readPropertyFromJson("Logic", "icon");
                initScript = readPropertyFromJson("Logic", "initscript");
                configScript = readPropertyFromJson("Logic", "configscript");
            }
            catch { }
            //-----------------------------------------------------


            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }
        #endregion

        #region Init method
        public override int Init()
        {
           
           

            // The base initialisation runs before UID and name are set here.
            base.Init();
           
            UID = "Logic Plugin";            // привязываем плагин к параметру в файле настроек Evnobex2.config.xml
            name = "Logic Plugin";

            return (0);
        }
        #endregion

        #region Execute method
        /// <summary>
        /// Вызывается периодически ядром. В нем реализуется логика плагина.
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
           
            // No periodic work is done; the return value 0 is passed back to the caller unchanged.
            return (0);
        }
        #endregion

        #region Term method
        public override int Term()
        {
            return (0);
        }
        #endregion

        #region GetXMLDescription method
        public override String GetXmlDescription()
        {
            // The result is a plugin element with no children, and its version attribute is fixed
            // here independently of the version read in Setup.
            String xmlComponents = "<plugin title='Logic Plugin' v='0.0.1'>";

            xmlComponents += "</plugin>";

            return xmlComponents;
        }
        #endregion
    }
    #endregion
}
