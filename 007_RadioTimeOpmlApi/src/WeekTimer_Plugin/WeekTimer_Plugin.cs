using System;
namespace WeekTimer_Plugin
{
    /// <summary>
    /// This is initial class, which is instantiated by the software during the plugin load. 
    /// The name of the class and namespace is part of assembly name and is mandatory. 
    /// </summary>
    /// <remarks>
    /// NOTE only one plugin per namespace is alllowed. 
    /// </remarks>
    public class WeekTimer_Plugin : GarvoTix.PlugIn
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

            // Matching ignores case, so "WeekTimer_Base" becomes "WEEKTIMER_BASE"; cclass keeps
            // that uppercase form.
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                // For an unrecognised class nothing is built and null comes back.
                default:
                    break;
                case "WEEKTIMER_BASE": c = new WeekTimer_Base(); break;
            }
            if (c != null)
            {
                // Because init is called first, parameters, plugin, name, uid and cclass are still
                // unset while it runs.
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
            UID = "WeekTimer Plugin";
            name = "WeekTimer";
            // A null UID here means a new GUID becomes the primary component's uid.
            GarvoTix.Component c = newComponent("WeekTimer_Base", null, "WeekTimer_Base"); // creates WeekTimer_Base class - the primary class
            componentList.Add(c);
            GarvoTix.Component c1 = new GarvoTix.Components.Switch(this, "WeekTimerOnOff", "WeekTimerOnOff");
            // The switch lives among the primary component's subComponents, not in componentList.
            c.subComponents.Add(c1);
            comp = componentList;
            // start opens the config and database, so it waits until the component and switch are
            // registered.
            c.start(); // this init the new component
            //define plugin file - WeekTimer.plugin.json
            String plugindefinition = "";
            try
            {
                // Assigned ahead of the reads, so a throwing read leaves it true.
                externalEditing = true;
                version = readPropertyFromJson("WeekTimer", "version");
                iconPath = readPropertyFromJson("WeekTimer", "icon");
                initScript = readPropertyFromJson("WeekTimer", "initscript");
                configScript = readPropertyFromJson("WeekTimer", "configscript");
                plugindefinition = @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            }
            catch (Exception x)
            {
                // The fallback returns the same XML as success. Values read before the exception
                // are kept.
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
            // Called first so that UID and name below override the base values. This name is not
            // the "WeekTimer" used in Setup.
            base.Init();
            UID = "WeekTimer Plugin";
            name = "WeekTimer Plugin";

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

            string s = "<plugin title='WeekTimer Plugin' v='0.0.1'>";
            s += "</plugin>";
            return s;

        }
    }


}
