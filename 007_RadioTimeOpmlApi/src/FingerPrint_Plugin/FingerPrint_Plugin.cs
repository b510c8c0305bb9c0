/*
 * Host entry point for the fingerprint plugin. Setup builds one FingerPrint_Base through the
 * newComponent factory, gives it an on/off switch, starts it and reads version and script
 * metadata. The other lifecycle methods only set names or return 0.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Net.Mail;
using System.Net.Security;
using System.ComponentModel;
using GarvoTix;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Logic;
using Logic.Components;
using Logic.Components.EVE;
using System.Diagnostics;
using FingerPrint_Plugin;


namespace FingerPrint_Plugin
{
	public class FingerPrint_Plugin : PlugIn
	{
		/// <summary>
		/// The class name is upper-cased, so matching ignores case: "FingerPrint_Base" becomes
		/// "FINGERPRINT_BASE". Unknown classes return null with nothing set, a null or empty UID
		/// gets a new GUID, and cclass keeps the upper-cased name.
		/// </summary>
		public override GarvoTix.Component newComponent(string componentClass, string componentUID = "", string componentName = "", string par = "")
		{

			GarvoTix.Component tempComponent = null;

			if (componentUID == null || componentUID == "") componentUID = System.Guid.NewGuid().ToString();

			componentClass = componentClass.ToUpperInvariant();

			switch (componentClass)
			{
                case "FINGERPRINT_BASE":
					tempComponent= new FingerPrint_Base(); break;

			}

			if (tempComponent != null)
			{
			tempComponent.init(this);
			tempComponent.parameters = par;
			tempComponent.plugin = this;
			tempComponent.name = componentName;
			tempComponent.uid = componentUID;
			tempComponent.cclass = componentClass;
			}

			return tempComponent;
		}

		public override string Setup(out ComponentList comp)
		{

			this.UID = "FingerPrint Plugin";
			this.name = "FingerPrint";

			GarvoTix.Component c = newComponent("FingerPrint_Base", null, "FingerPrint_Base");
			this.componentList.Add(c);


			// FingerPrint_Base looks up this switch by the UID "FingerPrintOnOff" to read and set
			// the plugin status.
			GarvoTix.Component compOnOff = new GarvoTix.Components.Switch(this, "FingerPrintOnOff", "FingerPrintOnOff");
			c.subComponents.Add(compOnOff);
		

			comp = this.componentList;

			// Starting here loads the config and opens the database before components-ready fires.
			c.start();


			this.externalEditing = true;

			// If reading any property throws, the remaining ones are skipped and their values stay
			// unchanged.
			try
			{
				this.version = PlugIn.readPropertyFromJson("FingerPrint", "version");
				this.iconPath = PlugIn.readPropertyFromJson("FingerPrint", "icon");
				this.initScript = PlugIn.readPropertyFromJson("FingerPrint", "initscript");
				this.configScript = PlugIn.readPropertyFromJson("FingerPrint", "configscript");
			}
			catch
			{

			}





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


			this.UID = "FingerPrint Plugin";
			// Init sets the name to "FingerPrint Plugin", while Setup sets it to "FingerPrint".
			this.name = "FingerPrint Plugin";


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

			string xml = "<plugin title='FingerPrint Plugin' v='0.0.1'>";


            xml += "</plugin>";

			return xml;
		}

		
	}
}
