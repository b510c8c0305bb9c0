/*
 * Registers the color sequencer with the host. newComponent builds the base component for the
 * class name "COLORSEQUENCER_BASE" in any letter case and fills in its identity fields. Setup adds
 * that component with an on/off switch sub-component, starts it so the configuration is loaded,
 * and reads the plugin's version, icon and script properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using GarvoTix;

using ChromoTherapy_Plugin;

namespace ChromoTherapy_Plugin
{
    public class ChromoTherapy_Plugin : GarvoTix.PlugIn
    {
        /// <summary>
        /// An unknown class returns null; a null or empty uid is replaced with a new GUID, and the
        /// class is stored uppercased.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component comp = null;
            if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                 
                #region // ColorSequencer  //
                case "COLORSEQUENCER_BASE":
                    comp = new ChromoTherapy_Base();
                    break;
                #endregion

            }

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

        public override string Setup(out ComponentList comp)
        {
            UID = "ColorSequencer Plugin";
            name = "Color Sequencer";

            // The null uid makes newComponent assign a GUID.
            Component baseComponent = newComponent("ColorSequencer_Base",null, "ColorSequencer_Base");
            componentList.Add(baseComponent);

            // The base component looks this switch up by this uid.
            Component onOffSwitch = new GarvoTix.Components.Switch(this, "ColorSequencerPluginOnOff", "ColorSequencerPluginOnOff");
            baseComponent.subComponents.Add(onOffSwitch);

            comp = componentList;
            // Must run here so the configuration is loaded before EVEcomponentsReady subscribes
            // handlers.
            baseComponent.start();

            externalEditing = true;
            version = PlugIn.readPropertyFromJson("colorsequencer", "version");
            iconPath = PlugIn.readPropertyFromJson("colorsequencer", "icon");
            initScript = PlugIn.readPropertyFromJson("colorsequencer", "initscript");
            configScript = PlugIn.readPropertyFromJson("colorsequencer", "configscript");

            // Returns a fixed XML sample describing two required fields.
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
            UID = "ColorSequencer Plugin";
            name = "ColorSequencer Plugin";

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
            string xml = @"<plugin title='ColorSequencer Plugin' v='0.0.1'>";
            xml += @"</plugin>";
            return xml;
        }
    }
}
