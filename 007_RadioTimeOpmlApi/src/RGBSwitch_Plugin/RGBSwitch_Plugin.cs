namespace RGBSwitch_Plugin
{
    using System;
    using GarvoTix;
    using GarvoTix.Components;
    using Logic.Components.EVE;
    using Renci.SshNet;
    public class RGBSwitch_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component C = null;
            // A null or empty UID is replaced by a new GUID so each component gets a unique
            // identifier.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Matching is case-insensitive, and the upper-cased name is what gets stored in
            // cclass.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
                case "RGBSWITCH_BASE":
                    C = new RGBSwitch_Base();
                    break;

            }

            // An unknown class returns null without being initialised.
            if (C != null)
            {
                C.init(this);
                C.parameters = par;
                C.plugin = this;
                C.name = componentName;
                C.uid = componentUID;
                // Component object may fill in the rest of the values.

                C.cclass = componentClass;
            }

            return C;
        }

        public override string Setup(out ComponentList comp)
        {
            UID = "RGBSwitch Plugin";
            name = "RGBSwitch";

            // Create a gateway component.
            Component RGBSwitch_Base = newComponent("RGBSwitch_Base", null /* Leave blank to auto assign*/,
                "RGBSwitch_Base");
            componentList.Add(RGBSwitch_Base);

            // Create a child component.
            Component RGBSwitch_loadSwitch = new global::GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            // The sub-component is added before start() is called, in line with the ordering rule
            // below.
            RGBSwitch_Base.subComponents.Add(RGBSwitch_loadSwitch);

            // comp is the same live list as componentList, so later additions show up in it too.
            comp = componentList;

            //
            // IMPORTANT - Must populate all sub component data first, then call the start function on the gateway
            // component after all sub-components have been added to the gateway component list.
            //
            // Call the start function on the gateway component.
            RGBSwitch_Base.start();

            externalEditing = true; //this allows windows explore to delete the plugin folder

            try
            {
                // A read that throws leaves that property and all later ones unset, and the empty
                // catch hides the error.
                version = readPropertyFromJson("RGBSwitch", "version");
                iconPath = readPropertyFromJson("RGBSwitch", "icon");
                initScript = readPropertyFromJson("RGBSwitch", "initscript");
                configScript = readPropertyFromJson("RGBSwitch", "configscript");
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
            // Always call the base object's function.
            base.Init();

            // This name differs from the one set in Setup, so whichever method runs last wins.
            UID = "RGBSwitch Plugin";
            name = "RGBSwitch Plugin";

            return 0;
        }


        // Called periodically to get status from the plugin
        public override int Execute()
        {
            // DO NOT PUT CODE HERE.

            return 0;
        }

        public override int Term()
        {
            return 0;
        }

        public override string GetXmlDescription()
        {
            string xmlDescription = "<plugin title='RGBSwitch Plugin' v='0.0.1'>";
            xmlDescription += "</plugin>";
            return xmlDescription;
        }
    }
}
