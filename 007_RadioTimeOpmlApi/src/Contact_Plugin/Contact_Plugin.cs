/*
 * Registers the Contact plugin with the host and creates its components. newComponent maps a class
 * name, compared in upper case, to a component; only CONTACT_BASE is known, and any other name
 * returns null. Setup builds the Contact_Base component with a ContactOnOff switch under it, hands
 * the list back to the host and calls start so its configuration is loaded before later callbacks
 * use it. Plugin metadata is then read from JSON, and any failure there is ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Http;
using Logic.Components;
using Newtonsoft.Json;
using GarvoTix;
using Logic.Components.EVE;

namespace Contact_Plugin
{
    public class Contact_Plugin : PlugIn
    {
        public override GarvoTix.Component newComponent(String componentClass, String componentUID = "", String componentName = "", String par = "")
        {
            GarvoTix.Component component = null;

            // A null or empty UID is replaced with a new GUID, which is how Setup obtains one for
            // the main component.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString(); // if ComponentUID not set >> Generated it here

            // Upper-casing lets "Contact_Base" match the case label; cclass is stored in this
            // upper-case form.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "CONTACT_BASE":
                    component = new Contact_Base();
                    break;
            }

            // Common init code
            if (component != null)
            {
                // init runs first, then the fields below are set from the arguments.
                component.init(this);
                component.parameters = par;
                component.plugin = this;
                component.name = componentName;
                component.uid = componentUID;
                component.cclass = componentClass;
            }

            return (component);
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        { //Called by Evelogic application at system startup to setup this plugin inside EveLogic config

            UID = "Contact Plugin";
            name = "Contact";

            Component mainComponent = newComponent("Contact_Base", null, "Contact_Base", "");
            componentList.Add(mainComponent); //Ajout du composant principal à la liste des composants du plugin

            Component OnOff = new GarvoTix.Components.Switch(this, "ContactOnOff", "ContactOnOff");
            mainComponent.subComponents.Add(OnOff);


            comp = componentList; //Renvoi la liste des composants configurés par ce plugin
            // Starting the main component loads its configuration, which updateInfo and
            // updateComponentFromLogic later depend on.
            mainComponent.start();

            externalEditing = true;

            // If any read throws, the remaining properties are skipped and keep their previous
            // values.
            try
            {
                version = readPropertyFromJson("Contact", "version");
                iconPath = readPropertyFromJson("Contact", "icon");
                initScript = readPropertyFromJson("Contact", "initscript");
                configScript = readPropertyFromJson("Contact", "configscript");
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
            UID = "Contact Plugin";
            name = "Contact Plugin";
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
            // The plugin element carries only a title and version attribute, with no content.
            string strXmlDescription = "<plugin title='Contact Plugin' v='0.0.1'>";

            strXmlDescription += "</plugin>";

            return strXmlDescription;
        }

    }
}
