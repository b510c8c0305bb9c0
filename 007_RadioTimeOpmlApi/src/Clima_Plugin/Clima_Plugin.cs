/*
 * A plug-in that creates climate components. Setup builds one Clima_Base through newComponent,
 * attaches a load on/off switch to it, and starts it. It then reads its version, icon and scripts
 * from JSON settings and returns a fixed XML block. Init resets the plug-in's identity after the
 * base initialisation, while Execute and Term do nothing and return 0.
 */
using System;
using GarvoTix;
using Brivivik;
using Logic.Components.EVE;


namespace Clima_Plugin
{
    public class Clima_Plugin : PlugIn
    {
        /// <summary>
        /// The class name is upper-cased before matching, so "Clima_Base" and "clima_base" both
        /// become "CLIMA_BASE". Any other name returns null.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component plugin = null;
            // A null or empty UID is replaced by a fresh GUID, so every component gets a unique
            // id.
            if ((componentUID == null) || (componentUID == "")) componentUID = Guid.NewGuid().ToString();
            componentClass = componentClass.ToUpperInvariant();
            switch (componentClass)
            {
                case "CLIMA_BASE": plugin = new Clima_Base(); break;
            }

            if (plugin != null)
            {
                plugin.init(this);
                plugin.parameters = par;
                plugin.plugin = this;
                plugin.name = componentName;
                plugin.uid = componentUID;
                // The stored class name is the upper-cased form, not the one the caller passed.
                plugin.cclass = componentClass;
            }
            return plugin;
        }

        public override string Setup(out ComponentList comp)
        {
            UID = "Clima Plugin";
            name = "Clima";
            // Passing a null UID makes newComponent generate a new GUID on each Setup call.
            Component P = newComponent("Clima_Base", null, "Clima_Base", "");
            componentList.Add(P);

            Component onoff = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            P.subComponents.Add(onoff);

            comp = componentList;
            P.start();
            externalEditing = true;

            // A failure reading any property is swallowed, so fields not yet read keep their
            // previous values.
            try
            {
                version    = PlugIn.readPropertyFromJson("Clima", "version");
                iconPath   = PlugIn.readPropertyFromJson("Clima", "icon");
                initScript = PlugIn.readPropertyFromJson("Clima", "initscript");

                configScript = PlugIn.readPropertyFromJson("Clima", "configscript");
            }
            catch { }

            // The same constant XML is returned every time, with two fields marked as required.
            return "\r\n            <Plugin>\r\n              <FirstName status=\"required\">Jim</FirstName>\r\n              <LastName status=\"required\">Smith</LastName>\r\n            </Plugin>\r\n            ";
        }

        public override int Init()
        {
            base.Init();

            // These values overwrite whatever base.Init set. The name differs from the "Clima"
            // that Setup assigns.
            UID  = "Clima Plugin";
            name = "Clima Plugin";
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
            // The version here is fixed at 0.0.1 and does not use the version read from JSON.
            var S = "<plugin title='Clima Plugin' v='0.0.1'>";
            S += "</plugin>";
            return S;
        }
    }
}
