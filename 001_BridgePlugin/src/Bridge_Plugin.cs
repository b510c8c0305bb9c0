/*
 * Registers the plugin with the host and builds its single Bridge_Base component, with the
 * UniversalGatewayOnOff switch attached beneath it. Setup creates the component through
 * newComponent, starts it so its config is loaded, and reads display properties from the
 * "universalgateway" settings.
 */
using System;
using GarvoTix;
using Logic.Components.EVE;


namespace Bridge_Plugin
{


  public class Bridge_Plugin : PlugIn

  {
    /// <summary>
    /// The class name is matched case-insensitively and only "BRIDGE_BASE" is known; any other name
    /// returns null. A null or empty uid is replaced by a new GUID.
    /// </summary>
    public override Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
    {
      Component ml = null;
      if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
      componentClass = componentClass.ToUpperInvariant();

      switch (componentClass)
      {
        case "BRIDGE_BASE":
          ml = new Bridge_Base();
          break;
      }
      if (ml != null)
      {
        // init runs before the identity fields are set, so the values assigned afterwards replace
        // any that init set.
        ml.init(this);
        ml.parameters = par;
        ml.plugin = this;
        ml.name = componentName;
        ml.uid = componentUID;
        ml.cclass = componentClass;
      }

      return ml;
    }
    public override string Setup(out ComponentList comp)
    {
      UID = "Bridge Plugin";
      name = "Universal Gateway";


      Component base1 = newComponent("Bridge_Base", null, "Bridge_Base");
      componentList.Add(base1);
      // This uid is the one Bridge_Base watches to switch propagation on and off, so the two must
      // match.
      Component onoff = new GarvoTix.Components.Switch(this, "UniversalGatewayOnOff", "UniversalGatewayOnOff");
      base1.subComponents.Add(onoff);



      comp = componentList;
      // start loads the relations config; it runs after the list is handed out, with the switch
      // already attached.
      base1.start();
      externalEditing = true;
      version = PlugIn.readPropertyFromJson("universalgateway", "version");
      iconPath = PlugIn.readPropertyFromJson("universalgateway", "icon");
      initScript = PlugIn.readPropertyFromJson("universalgateway", "initscript");
      configScript = PlugIn.readPropertyFromJson("universalgateway", "configscript");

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
      this.UID = "Bridge Plugin";
      this.name = "Bridge Plugin";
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
    /// <summary>
    /// Fixed description text that does not depend on the loaded config.
    /// </summary>
    public override string GetXmlDescription()
    {
      string result = "<plugin title='Bridge Plugin' v='0.0.1'>";
      result += "</plugin>";

      return result;
    }
  }
}
