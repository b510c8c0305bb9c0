/*
 * Entry point of the plugin. Setup builds the single EmailAccount_Base component with its on/off
 * switch, starts it so its config is loaded, reads metadata from plugin.json and returns XML.
 * newComponent is the factory that turns a class name into a ready component, matching the name
 * case-insensitively. Init only sets identifiers; Execute and Term return 0 without doing
 * anything.
 */
using System;
using GarvoTix;

namespace EmailAccount_Plugin
{
    public class EmailAccount_Plugin : PlugIn
    {
        #region Component Management
        // This function create new component of the plugins (if u have more than one componet type) 
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component comp = null;
            // A null or empty uid gets a new GUID, so the null passed by Setup produces a
            // different uid on each run.
            if (componentUID == null || componentUID=="") componentUID = Guid.NewGuid().ToString();


            // Upper-casing makes the match case-insensitive; the uppercase form is also what gets
            // stored in cclass.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "EMAILACCOUNT_BASE": comp = new EmailAccount_Base(); break;

            }

            // An unknown class leaves comp null, and that null is returned to the caller.
            if (comp != null)
            {
                comp.init(this);
                comp.parameters = par;
                comp.plugin = this;
                comp.name = componentName;
                comp.uid = componentUID;
                comp.cclass = componentClass;
            }


            return comp;
        }
        #endregion region


        #region Additional methods
        public override string Setup(out ComponentList comp)
        {
            UID = "EmailAccount Plugin";
            name = "EmailAccount";

            Component systemComponent = newComponent("EmailAccount_Base", null, "EmailAccount_Base");
            componentList.Add(systemComponent);

            // This uid must match the one EmailAccount_Base searches for in updateInfo and
            // updateComponentFromLogic.
            Component OnOff = new GarvoTix.Components.Switch(this, "EmailAccountOnOff", "EmailAccountOnOff");
            systemComponent.subComponents.Add(OnOff);

            // The out parameter is the same list object, not a copy.
            comp = componentList;

            // Called here so the base component's config folder and status exist before it
            // receives updates.
            systemComponent.start();
            // Set the following = true if u need an external editor for property parameters (xml)
            externalEditing = true;

            // Read additional info from the plugin.json file located in the plugin base folder
            try
            {
                version = PlugIn.readPropertyFromJson("EmailAccount", "version");
                iconPath = PlugIn.readPropertyFromJson("EmailAccount", "icon");
                initScript = PlugIn.readPropertyFromJson("EmailAccount", "initscript");
                configScript = PlugIn.readPropertyFromJson("EmailAccount", "configscript");
            }
            catch
            {
            }

            // Setup function is called by EVE to retrieve the plugin xml data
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

            UID = "EmailAccount Plugin";
            // This name differs from the one Setup assigns.
            name = "EmailAccount Plugin";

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
            string s;
            s = "<plugin title='EmailAccount Plugin' v='0.0.1'>";

            s += "</plugin>";

            return s;
        }
        #endregion
    }
}
