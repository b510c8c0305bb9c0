namespace Bluestream_Plugin
{
    using System;
    using GarvoTix;
    using GarvoTix.Components;
    using Logic.Components.EVE;
    using Renci.SshNet;

    public class Bluestream_Plugin : PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component C = null;
            // A null or empty UID is replaced by a new GUID, so every component gets a unique
            // identifier even when the caller leaves it blank.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Matching is case-insensitive because the class name is upper-cased first, and the
            // upper-cased form is what gets stored in cclass.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "BLUESTREAM_BASE":
                    C = new Bluestream_Base();
                    break;
            }

            // An unknown class name leaves C null and skips all initialisation, so callers must
            // check the returned component for null.
            if (C != null)
            {
                // init runs before the properties below are assigned, so init cannot rely on
                // parameters, name or uid being set yet.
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
            // The Setup function needs to create and add top level components to the
            // Components collection. Any components that are added as subComponents
            // to top level components will automatically be included in the out
            // components collection that is returned.
            //
            // Components can also be added to the collection outside of this function.
            // These can be dynamic components such as additional Bluestream_Base objects or
            // other components that are added later as needed.
            UID = "Bluestream Plugin";
            name = "Bluestream";

            // Create a gateway component.
            Component Bluestream_Base = newComponent("Bluestream_Base", null /* Leave blank to auto assign*/,
                "Bluestream_Base");
            // The gateway must be in componentList before comp is assigned, because comp returns
            // that same list.
            componentList.Add(Bluestream_Base);

            // Create a child component.
            Component Bluestream_loadSwitch = new global::GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");

            // Add the object to the collection. This is not strictly necessary, but it is helpful
            // if the component needs to reference itself possibly by sending its UID to an external
            // component. Having the component in the collection allows the plugin to start to
            // respond to events right away, and the plugin does not depend on the collection getting
            // passed back to Logic much later.
            Bluestream_Base.subComponents.Add(Bluestream_loadSwitch);

            // comp refers to the live componentList, so components added to it later also appear
            // in what the caller holds.
            comp = componentList;

            //
            // IMPORTANT - Must populate all sub component data first, then call the start function on the gateway
            // component after all sub-components have been added to the gateway component list.
            //
            // Call the start function on the gateway component.
            Bluestream_Base.start();

            externalEditing = true; //this allows windows explore to delete the plugin folder

            try
            {
                // If any property read throws, the empty catch leaves that property and every
                // later one unset, with no error reported.
                version = readPropertyFromJson("Bluestream", "version");
                iconPath = readPropertyFromJson("Bluestream", "icon");
                initScript = readPropertyFromJson("Bluestream", "initscript");
                configScript = readPropertyFromJson("Bluestream", "configscript");
            }
            catch { }

            // The returned XML is a fixed template and does not depend on anything read above.
            return @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
        }
        
        // This function is called when the plugin is loaded at system startup.
        // This is different than the start function of the plugin gateway component.
        public override int Init()
        {
            // Always call the base object's function.
            base.Init();

            // Init sets the same UID as Setup but a different name, so whichever of the two runs
            // last decides the name.
            UID = "Bluestream Plugin";
            name = "Bluestream Plugin";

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
            // The version in this description is fixed and separate from the version read from
            // JSON in Setup.
            string xmlDescription = "<plugin title='Bluestream Plugin' v='0.0.1'>";
            xmlDescription += "</plugin>";
            return xmlDescription;
        }
    }
}
