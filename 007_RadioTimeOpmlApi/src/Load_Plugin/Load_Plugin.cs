/*
 * Registers the load plugin with the host. Setup builds one load_Base through newComponent, gives
 * it a switch subcomponent, returns the component list, starts the base and reads its version,
 * icon and script settings from the plugin's JSON properties. newComponent is the factory: it maps
 * a class name to a component and fills in that component's identity fields. Init sets the
 * plugin's identity; Execute and Term only return 0.
 */
using System;

using GarvoTix;
using Logic.Components.EVE;

namespace Load_Plugin
{
    public class Load_Plugin : PlugIn
    {

    


       

        /// <summary>
        /// Unknown class names leave c null, so null is returned and no fields are set.
        /// </summary>
        public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
        {
            Component c = null;

            if (componentUID == null || componentUID == "")
                componentUID = Guid.NewGuid().ToString();


            // Upper-casing makes the match case-insensitive: Setup passes "load_Base", which
            // becomes "LOAD_BASE"; cclass keeps the upper-cased form.
            componentClass = componentClass.ToUpper();

            switch (componentClass)
            {
                case "LOAD_BASE":
                    c = new load_Base();

                    break;
               
              


            }

            // allow new component to look at control container
            if (c != null)
            {
                // init runs before parameters, name and uid are assigned, so those values are not
                // yet set while init runs.
                c.init(this);
                c.parameters = par;
                c.plugin = this;
                c.name = componentName;
                c.uid = componentUID;
                c.cclass = componentClass;

            }

            return c;
        }

        public override string Setup(out ComponentList comp )
        {



            UID = "load Plugin";
            name = "load";

             // A null UID makes newComponent generate a fresh GUID for the base.
             Component baseObject = newComponent("load_Base", null, "load_Base", "");
             componentList.Add(baseObject);


             Component comp_onoff = new GarvoTix.Components.Switch(this, "loadOnOff", "loadOnOff");
            
             baseObject.subComponents.Add(comp_onoff);
             
            
            comp = componentList;


              // load_Base.start only returns 0; widget setup waits until the host reports
              // components ready.
              baseObject.start();


              externalEditing = true;

              // A failing read skips the remaining reads: properties read before it keep their
              // values and later ones stay unset, with no error reported.
              try
              {
                  version = GarvoTix.PlugIn.readPropertyFromJson("load", "version");
                  iconPath = GarvoTix.PlugIn.readPropertyFromJson("load", "icon");
                  initScript = GarvoTix.PlugIn.readPropertyFromJson("load", "initscript");
                  configScript = GarvoTix.PlugIn.readPropertyFromJson("load", "configscript");


              }
              catch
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
        public override int Init()
        {
            base.Init();
            UID = "load Plugin";
            name = "load Plugin";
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
            string result = "<plugin title='load Plugin' v='0.0.1'>";
            result += "</plugin>";
            return result;
        }

    }





}
