using System;
using GarvoTix;

using Logic.Components.EVE;

using GarvoTix.Components;


namespace TimedSwitch_Plugin
{
    /// <summary>
    /// Simple plug-in exposing one function
    /// </summary>
    public class TimedSwitch_Plugin : PlugIn
    {
        /// <summary>
        /// Factory for this plugin's components. The class name is upper-cased, so matching ignores
        /// case. Only "TIMEDSWITCH_BASE" yields a component; anything else returns null. A null or
        /// empty UID gets a new GUID.
        /// </summary>
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;
            if (componentUID == "" || componentUID == null)
                componentUID = Guid.NewGuid().ToString();
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "TIMEDSWITCH_BASE": c = new TimedSwitch_Base(); break;
            }
            if (c != null)
            {
                // init runs before the fields below are set, so it sees the default name, uid and
                // parameters.
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;
            }
            return c;
        }

        public override string Setup(out ComponentList comp)
        {
            this.UID = "TimedSwitch Plugin";
            this.name = "TimedSwitch";

            Component c = newComponent("TimedSwitch_Base", null, "TimedSwitch_Base", "");

            //Adding a new component in a ComponentList. This components
            // is already added to this.componentList of the plugin but
            // this.componentList it is not a global component list.
            // The onlw global componet list that work in Logic.exe is:
            // PlugIn.globalComponentList
            this.componentList.Add(c);

            // Example to add a switch component as a child of the "option" parameter...
            // FIRST...
            // make a NEW EXTERNAL SWITCH BUTTON
            // in the plugin i crossed  with something to identify this as original component.
            // for now i use the separator | and then i check client sie (EVEConfigurator webapplication)
            // inside a onWidgetInit function that replace the | with _virtual on the client.
            // Then in the plugin, at runtime, i check if the id strin gap does not have the | then i can
            // add it to logic engine component.
            Component par = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            // The loadOnOff switch is attached under the base component before the list is handed
            // back.
            c.subComponents.Add(par);

            comp = componentList;
            // TimedSwitch_Base.start does nothing. The widgets are built later, in
            // startAfterComponentsReady.
            c.start();


            this.externalEditing = true;
            
            // If one read throws, that property and the ones after it keep their previous values.
            try
            {
                version = PlugIn.readPropertyFromJson("TimedSwitch", "version");
                iconPath = PlugIn.readPropertyFromJson("TimedSwitch", "icon");
                initScript = PlugIn.readPropertyFromJson("TimedSwitch", "initscript");
                configScript = PlugIn.readPropertyFromJson("TimedSwitch", "configscript");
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

            this.UID = "TimedSwitch Plugin";
            this.name = "TimedSwitch Plugin";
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
        // Required public function
        public override string GetXmlDescription()
        {
            string plugin = "<plugin title='TimedSwitch Plugin' v='0.0.1'>";
            plugin += "</plugin>";
            return plugin;
        }

    }

}
