/*
 * Registers a plugin with the GarvoTix host. Setup creates one base component holding an on/off
 * switch and starts it. It passes the component list back through the out parameter, reads
 * version, icon and script settings from JSON, and returns an XML settings template. newComponent
 * is the factory Setup uses: it maps a class name, ignoring case, to a component and fills in its
 * identity. Init, Execute and Term return 0.
 */
using System;
using GarvoTix;
using GarvoTix.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IfThen_Plugin
{
    public class IfThen_Plugin : GarvoTix.PlugIn
    {
      
        public override string Setup(out ComponentList comp)
        {
          

            //************************
            UID = "IfThen Plugin";
            name = "IfThen";
            //************************

            //create the base and subcomponents

            var c = newComponent("IfThen_Base", null, "IfThen_Base");
            componentList.Add(c);
            c.subComponents.Add(new GarvoTix.Components.Switch(this, "IfThenOnOff", "IfThenOnOff"));
            
            comp = componentList;
            c.start();

            externalEditing = true;

            // Any exception in these reads is swallowed, so a failing entry leaves that field and
            // every later one in the block unset.
            try {
                version = readPropertyFromJson("IfThen", "version");
                iconPath = readPropertyFromJson("IfThen", "icon");
                initScript = readPropertyFromJson("IfThen", "initscript");
                configScript = readPropertyFromJson("IfThen", "configscript");
            }
            catch
            {
                // ignored
            }

           
            // The template marks both fields as required.
            return (@"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ");
        }


        //------------------------------------------------------------------------
        // called when this plugin is loaded
        public override int Init()
        {
            base.Init();
            // Init overwrites name with "IfThen Plugin", unlike the "IfThen" set in Setup.
            UID = "IfThen Plugin";
            name = "IfThen Plugin";
            return (0);
        }

        //------------------------------------------------------------------------
        // called to run this plugin
        public override int Execute()
        {
            return (0);
        }

        //------------------------------------------------------------------------
        // called when this plugin is unloaded
        // Override for plugins
        public override int Term()
        {
            return (0);
        }

        public override string GetXmlDescription()
        {
            string s = "<plugin title='IfThen Plugin' v='0.0.1'>";
            s += "</plugin>";
            return s;
        }


        //------------------------------------------------------------------------
        // create a new component by name
        // Example: componentClass="IfThen_Base" will create a new IfThen_Base class
        public override Component newComponent(String componentClass, string componentUID="",  string componentName="", string par="")
        {
            Component c = null;

            // sets defaults if nothing is given
            if (componentUID == null || componentUID=="") componentUID = Guid.NewGuid().ToString();

            // Upper-casing makes the match case-insensitive, e.g. "IfThen_Base" becomes
            // "IFTHEN_BASE". cclass is stored in this upper-cased form.
            componentClass = componentClass.ToUpperInvariant();

            switch (componentClass)
            {
            
                case "IFTHEN_BASE":
                     c = new IfThen_Base();
                    break;
            }

            // our component could have been constructed
            if (c != null)
            {
                // init(this) is called before parameters, name, uid and cclass are assigned.
                c.init(this);
                c.parameters = par;
                c.plugin     = this;
                c.name       = componentName;
                c.uid        = componentUID;
                c.cclass      = componentClass;
            }

            // Any class name other than IFTHEN_BASE returns null.
            return c;
        }


    }
 
}
