/*
 * Entry point of the groupZenbeto plugin. Setup registers one groupZenbeto_Base component with a
 * groupZenbetoOnOff switch under it, starts it and reads metadata. newComponent is the factory for
 * that class. Init only sets identifiers, and Execute and Term do no work, each returning 0.
 */
using System;
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix;
using GarvoTix.Components;
using Newtonsoft.Json;
using Renci.SshNet;

namespace  groupZenbeto_Plugin
{
        //////////////////////////////////////////////////
        /////////////////////// MAIN /////////////////////
        //////////////////////////////////////////////////
        public class groupZenbeto_Plugin : PlugIn
        {
                

                public override Component newComponent(string componentClass, String componentUID = "", String componentName = "", string par = "")    
                {
                     Component cc = null;
                    // A null or empty UID is replaced with a new GUID.
                    if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();

                    // Matching is case-insensitive through uppercasing; only GROUPZENBETO_BASE is
                    // recognised, and anything else returns null.
                    componentClass = componentClass.ToUpper();

                    switch (componentClass)
                    {
                        case "GROUPZENBETO_BASE":	     cc = new groupZenbeto_Base();                 break;
                    }
                    if (cc != null)
                    {
                        // Properties are set after init(this), and cclass is stored uppercased.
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
                 UID = "groupZenbeto Plugin";
                 name = "groupZenbeto";

                 // Passing null as the UID makes newComponent generate a GUID for the base
                 // component.
                 Component T = newComponent("groupZenbeto_Base", null, "groupZenbeto_Base");
                 componentList.Add(T);

                // The switch is attached as a sub-component of the base, not added to
                // componentList directly.
                Component SC = new Switch(this, "groupZenbetoOnOff", "groupZenbetoOnOff");
                T.subComponents.Add(SC);
                
                comp = componentList;

                // The component is started before externalEditing is set and before metadata is
                // read.
                T.start();
                externalEditing = true;
                
                try
                {
                    // Metadata is looked up under the name groupZenbeto; an exception silently
                    // skips the remaining lookups.
                    version = PlugIn.readPropertyFromJson(name, "version");
                    iconPath = PlugIn.readPropertyFromJson(name, "icon");
                    initScript = PlugIn.readPropertyFromJson(name, "initscript");
                    configScript = PlugIn.readPropertyFromJson(name, "configscript");
                } catch
                {
                }
                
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

                // Init sets name to groupZenbeto Plugin, which differs from the groupZenbeto used
                // as the lookup key in Setup.
                UID = "groupZenbeto Plugin";
                name = "groupZenbeto Plugin";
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
                xmlGeneratedByReflection = @"<plugin title='groupZenbeto Plugin' v='0.0.1'>"; 
                xmlGeneratedByReflection += "</plugin>"; 
                return xmlGeneratedByReflection;
            }
        }
}
