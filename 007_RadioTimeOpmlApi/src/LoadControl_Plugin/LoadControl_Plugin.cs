using System;
using System.IO.Ports;
using GarvoTix;
using Logic.Components.EVE;


namespace LoadControl_Plugin
{
    public class LoadControl_Plugin : GarvoTix.PlugIn
    {
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component myComp = null;

            // A null or empty UID gets a fresh GUID.
            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();
            // Upper-casing makes the class match case-insensitive. The stored cclass is also the
            // upper-case form.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                // Unknown classes leave myComp null, and null is returned.
                case "LOADCONTROL_BASE": myComp = new LoadControl_Base(); break;
            }

            if (myComp != null)
            {
                myComp.init(this);
                myComp.parameters = par;
                myComp.plugin = this;
                myComp.name = componentName;
                myComp.uid = componentUID;
                myComp.cclass = componentClass;
            }
            return myComp;
        }

        public override string Setup(out GarvoTix.ComponentList comp)
        {
            //
            // This function is called whenever a new plugin is created in LogicLab, to let you add the initial list of components.
            // You can extend this any way you want, if this is insufficient for you.
            //
            this.UID = "LoadControl Plugin";
            this.name = "LoadControl";

            Component mc = newComponent("LoadControl_Base", null, "LoadControl_Base");

            this.componentList.Add(mc);
            // LoadControl_Base looks this switch up by the UID "LoadControlOnOff", so both places
            // must keep the same string.
            Component sw = new GarvoTix.Components.Switch(this, "LoadControlOnOff", "LoadControlOnOff");
            mc.subComponents.Add(sw);

            // You have to do the rest yourself in Init()
            comp = this.componentList;
            // start sets the config folder and loads pluginConfig before any update can reach the
            // component.
            mc.start();
            this.externalEditing = true;
            // Properties are read in order. If one is missing, those read before it keep their
            // values and the rest stay unchanged.
            try
            {
                // Is json installed and do we have some usable comment fields.
                this.version = PlugIn.readPropertyFromJson("LoadControl", "version");
                this.iconPath = PlugIn.readPropertyFromJson("LoadControl", "icon");
                this.initScript = PlugIn.readPropertyFromJson("LoadControl", "initscript");
                this.configScript = PlugIn.readPropertyFromJson("LoadControl", "configscript");
            }
            catch
            {
                // We didn't define it in the json
            }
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

            // Init gives the plugin a different name from the one Setup sets.
            this.UID = "LoadControl Plugin";
            this.name = "LoadControl Plugin";
            // Return 0 on success, 1 on fail
            return 0;
        }
        public override int Execute()
        {
            // Executed every 1 second. If you don't need a regular tick,
            // you can remove this function altogether


            // Return 0 on success, 1 on fail
            return 0;
        }
        public override int Term()
        {
            return 0;
        }

        public override string GetXmlDescription()
        {
            string par = "<plugin title='LoadControl Plugin' v='0.0.1'>";
            par += "</plugin>";
            return par;
        }

    }
}
