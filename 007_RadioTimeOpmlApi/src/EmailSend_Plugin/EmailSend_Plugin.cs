/*
 * Registers the EmailSend plugin with the host. Setup builds a single base component through
 * newComponent, puts an on/off switch inside it, starts it, and reads version, icon and script
 * settings from the plugin's JSON properties. newComponent is the factory that turns a class name
 * into a component and fills in its identity. Init, Execute and Term all report success by
 * returning 0.
 */
using System;
using System.Runtime.CompilerServices;
using GarvoTix;

namespace EmailSend_Plugin
{
    public class EmailSend_Plugin : GarvoTix.PlugIn
    {

        /// <summary>
        /// Maps a class name to a new component, or returns null when the name is not recognised.
        /// </summary>
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component newCmp = null;
            // A null or empty UID is replaced by a fresh GUID string, so Setup's call with null
            // still gets a unique id.
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

            // Upper-casing makes the match case-insensitive: "EmailSend_Base" becomes
            // "EMAILSEND_BASE". The stored cclass is also this upper-cased form.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "EMAILSEND_BASE":
                    newCmp = new EmailSend_Base();
                    break;
            }
            if (newCmp != null)
            {
                // init runs before parameters, plugin, name, uid and cclass are assigned.
                newCmp.init(this);
                newCmp.parameters = par;
                newCmp.plugin = this;
                newCmp.name = componentName;
                newCmp.uid = componentUID;
                newCmp.cclass = componentClass;
            }
            return newCmp;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            // general properties of the plugin
            UID = "EmailSend Plugin";
            name = "EmailSend";

            // creation of the base component for the current plugin
            // this will be our only component, which can insert additional switches, displays, scripts inside him
            // the additional components are unmovable and we the right-click popmenu is disabled
            GarvoTix.Component super;
            super = newComponent("EmailSend_Base", null, "EmailSend_Base", "");
            componentList.Add(super);

            // configuration of the main switch
            GarvoTix.Component mainSwitch;
            mainSwitch = new GarvoTix.Components.Switch(this, "EmailSendOnOff", "EmailSendOnOff");
            super.subComponents.Add(mainSwitch);

            // The host receives the same list the base component was added to.
            comp = componentList;

            // start of the main component
            super.start();

            externalEditing = true;

            //version
            try
            {
                // A failure reading any property is swallowed. Properties read before the failure
                // keep their new values, and later ones keep what they held.
                version = PlugIn.readPropertyFromJson("EmailSend", "version");
                iconPath = PlugIn.readPropertyFromJson("EmailSend", "icon");
                initScript = PlugIn.readPropertyFromJson("EmailSend", "initscript");
                configScript = PlugIn.readPropertyFromJson("EmailSend", "configscript");
            }
            catch { }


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

            // This name differs from the "EmailSend" set in Setup, so whichever runs last decides
            // it.
            UID = "EmailSend Plugin";
            name = "EmailSend Plugin";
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
            // Produces an empty plugin element that carries only a title and a version attribute.
            string xml = @"<plugin title='EmailSend Plugin' v='0.0.1'>";
            xml += "</plugin>";
            return xml;
        }
    }

}
