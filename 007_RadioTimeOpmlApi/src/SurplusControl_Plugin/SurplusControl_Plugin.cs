using System;
using System.IO;
using GarvoTix;
using System.Collections.Concurrent;
using GarvoTix.Components;

namespace SurplusControl_Plugin
{
	public class SurplusControl_Plugin : GarvoTix.PlugIn
	{
		/// <summary>
		/// Erstell eine neue Komponente anhang des Typen (componentClass)...
		/// </summary>
		public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
		{

			GarvoTix.Component neu = null;

			// A null or empty UID gets a fresh GUID, so every component created here has a
			// non-empty uid.
			if (componentUID == null || componentUID == "") componentUID = Guid.NewGuid().ToString();
			// The class name is upper-cased once, so the match below and the stored cclass are
			// case-insensitive.
			componentClass = componentClass.ToUpper();

			switch (componentClass.ToUpper())
			{
				case "SURPLUSCONTROL_BASE":
					neu = new SurplusControl_Base();
					break;
			}

			// An unknown class yields null and skips initialisation; callers must check the
			// result.
			if (neu != null)
			{
				//kommt für alle gleich
				neu.init(this);

				// in parameters wird die Konfiguration in json abgelegt... ist bei plugins anders als beim server...
				neu.parameters = par;
				neu.plugin = this;
				neu.name = componentName;
				neu.uid = componentUID;
				neu.cclass = componentClass;


			}

			return neu;
		}

		/// <summary>
		/// Muss immer überschrieben werden! Wird nur einmal aufgerufen wenn die Komponente zum ersten mal hinzugefügt wird... 
		/// bzw. der Komponente von einer Plugin.ini ein Config-File übergeben wird!
		/// </summary>
		public override string Setup(out ComponentList comp)
		{
			UID = "SurplusControl Plugin";
			name = "SurplusControl";

			// Passing null as UID makes newComponent generate a GUID.
			GarvoTix.Component e = newComponent("SurplusControl_Base", null, "SurplusControl_Base");
			componentList.Add(e);


			GarvoTix.Component schalter = new Switch(this, "SurplusControlOnOff", "SurplusControlOnOff");
			e.subComponents.Add(schalter);
			
		

			comp = componentList;
			// The component is started before the ini values are read, so it runs even if reading
			// them fails.
			e.start();
			externalEditing = true;

			// Any failure while reading the plugin.ini is swallowed; fields read before the
			// failure keep their new values, the rest keep their previous ones.
			try
			{
				//auslesen aus der plugin.ini... und an die Plugin-Base übergeben
				version = GarvoTix.PlugIn.readPropertyFromJson("SurplusControl", "version");
				iconPath = GarvoTix.PlugIn.readPropertyFromJson("SurplusControl", "icon");
				initScript = GarvoTix.PlugIn.readPropertyFromJson("SurplusControl", "initscript");
				configScript = GarvoTix.PlugIn.readPropertyFromJson("SurplusControl", "configscript");
			}
			catch
			{

			}

			//xml-header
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

			// Init sets name differently from Setup ("SurplusControl Plugin" versus
			// "SurplusControl"), so whichever runs last decides the name.
			UID = "SurplusControl Plugin";
			name = "SurplusControl Plugin";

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
			string ret;


			ret = "<plugin title='SurplusControl Plugin' v='0.0.1'>";

			ret = ret + "</plugin>";

			return ret;
		}

	}
}
