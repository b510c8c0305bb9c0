using System;
namespace Recorder_Plugin
{
    /// <summary>
    /// This is initial class, which is instantiated by the software during the plugin load. 
    /// The name of the class and namespace is part of assembly name and is mandatory. 
    /// </summary>
    /// <remarks>
    /// NOTE only one plugin per namespace is alllowed. 
    /// </remarks>
    public class Recorder_Plugin : GarvoTix.PlugIn
    {


        /// <summary>
        /// New component creation method
        /// 
        /// This method creates new component when instructed by the software. Parameters:
        /// componentClass - class of the component requested
        /// componentUID - The unique name of the component requested
        /// par - also known as XML part.
        /// </summary>
        /// <param name="componentClass"></param>
        /// <param name="componentUID"></param>
        /// <returns>new component</returns>
        /// 
        public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            GarvoTix.Component c = null;
            if (componentUID==null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();

            // Uppercasing makes the class match case-insensitive, so "Recorder_Base" becomes
            // "RECORDER_BASE", and that uppercased form is what gets stored in cclass.
            componentClass = componentClass.ToUpper();
            switch (componentClass)
            {
                // An unknown class creates nothing, and the method returns null.
                default:
                    break;
                case "RECORDER_BASE": c = new Recorder_Base(); break;
            }
            if (c != null)
            {
                // init runs before parameters, plugin, name, uid and cclass are assigned, so init
                // cannot read any of them.
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;

            }
            return c;
        }


        /// <summary>
        /// Setup method
        /// This method is executed just after the plugin is loaded.
        /// </summary>
        /// <returns>Plugin Meta XML</returns>
        public override string Setup(out GarvoTix.ComponentList comp)
        {
            comp = null;
            UID = "Recorder Plugin";
            name = "Recorder";
            // Passing a null UID here makes newComponent generate a fresh GUID for the primary
            // component.
            GarvoTix.Component c = newComponent("Recorder_Base", null, "Recorder_Base"); // creates Recorder_Base class - the primary class
            componentList.Add(c);
            GarvoTix.Component c1 = new GarvoTix.Components.Switch(this, "RecorderOnOff", "RecorderOnOff");
            // The on/off switch is attached under the primary component, not added to
            // componentList itself.
            c.subComponents.Add(c1);
            comp = componentList;
            // start runs only after the component is in the list and has its switch.
            c.start(); // this init the new component
            //define plugin file - Recorder.plugin.json
            String plugindefinition = "";
            try
            {
                // This is set before any read, so it stays true even if a later read throws.
                externalEditing = true;
                version = readPropertyFromJson("Recorder", "version");
                iconPath = readPropertyFromJson("Recorder", "icon");
                initScript = readPropertyFromJson("Recorder", "initscript");
                configScript = readPropertyFromJson("Recorder", "configscript");
                plugindefinition = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            }
            catch (Exception x)
            {
                // A failed read falls back to the same definition, so Setup returns identical XML
                // either way. Properties read before the failure keep their values.
                Console.WriteLine(x.Message);
                plugindefinition = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            }

            return plugindefinition;
        }


        /// <summary>
        /// Initialization method of the plugin. Called after the plugin is loaded from the directory. 
        /// </summary>
        /// <returns>Status of Init</returns>
        public override int Init()
        {
            // Base initialisation runs first, so these values override whatever it sets. The name
            // differs from the "Recorder" set in Setup.
            base.Init();
            UID = "Recorder Plugin";
            name = "Recorder Plugin";

            return 0;
        }



        /// <summary>
        /// This method is not called in the current version of software.
        /// </summary>
        /// <returns></returns>
        public override int Execute()
        {
            return 0;
        }

        /// <summary>
        /// Term method 
        /// </summary>
        /// <returns></returns>
        public override int Term()
        {
            return 0;
        }
        public override string GetXmlDescription()
        {

            string s = "<plugin title='Recorder Plugin' v='0.0.1'>";
            s += "</plugin>";
            return s;

        }
    }


}
