/*
 * Entry point of the bathroom plugin. Setup registers a single BathRoom_Base component with a
 * BathRoomOnOff switch beneath it, starts that component and reads display metadata. newComponent
 * is the factory that builds components by class name. Execute and Term do no work and return 0.
 */
using System;
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix;
using GarvoTix.Components;
using Newtonsoft.Json;
using Renci.SshNet;

namespace  BathRoom_Plugin
{
        //////////////////////////////////////////////////
        /////////////////////// MAIN /////////////////////
        //////////////////////////////////////////////////
        public class BathRoom_Plugin : PlugIn
        {
                public override Component newComponent(string componentClass, String componentUID = "", String componentName = "", string par = "")    
                {
                     Component cc = null;
                    // A null or empty UID is replaced with a fresh GUID, so every created
                    // component has one.
                    if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

                    // Uppercasing makes the class match case-insensitive; BathRoom_Base becomes
                    // BATHROOM_BASE, and any other class yields null.
                    componentClass = componentClass.ToUpper();

                    switch (componentClass)
                    {
                        case "BATHROOM_BASE":	     cc = new BathRoom_Base();                 break;
                    }
                    if (cc != null)
                    {
                        // Name, UID and class are assigned after init(this) runs, and cclass keeps
                        // the uppercased form.
                        cc.init(this);
                        cc.parameters = par;
                        cc.plugin = this;
                        cc.name = componentName;
                        cc.uid = componentUID;
                        cc.cclass = componentClass;

                        }

                    return cc;
                 }


            /////////////////////// SETUP ///////////////
            public override string Setup(out ComponentList comp)
            {
                 UID = "BathRoom Plugin";
                 name = "BathRoom";

                 Component T = newComponent("BathRoom_Base", null, "BathRoom_Base");
                 componentList.Add(T);

                // BathRoom_Base looks up this UID in updateComponentFromLogic and updateInfo, so
                // the two must match.
                Component SC = new Switch(this, "BathRoomOnOff", "BathRoomOnOff");
                T.subComponents.Add(SC);
                
                comp = componentList;

                // start sets the config folder and loads the config before the plugin reads its
                // metadata.
                T.start();
                externalEditing = true;
                
                try
                {
                    // These lookups use the name set just above; an exception leaves the remaining
                    // fields unassigned and is ignored.
                    version = PlugIn.readPropertyFromJson(name, "version");
                    iconPath = PlugIn.readPropertyFromJson(name, "icon");
                    initScript = PlugIn.readPropertyFromJson(name, "initscript");
                    configScript = PlugIn.readPropertyFromJson(name, "configscript");
                } catch
                {
                }
                
                // Returns a fixed XML fragment regardless of configuration.
                return
                     @"
            <Plugin>
              <FirstName status=""required"">Jim</FirstName>
              <LastName status=""required"">Smith</LastName>
            </Plugin>
            ";
            }
            /////////////////////////////////////////////////////

            public override int Init()
            {
                base.Init();

                // Init sets name to BathRoom Plugin, which differs from the BathRoom set in Setup.
                UID = "BathRoom Plugin";
                name = "BathRoom Plugin";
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
                string xmlGeneratedByReflection;
                xmlGeneratedByReflection = @"<plugin title='BathRoom Plugin' v='0.0.1'>"; 
                xmlGeneratedByReflection += "</plugin>"; 
                return xmlGeneratedByReflection;
            }
        }
}
