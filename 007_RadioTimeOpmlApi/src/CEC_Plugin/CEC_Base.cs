using System;
using System.Collections.Generic;
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace CEC_Plugin
{
/// <summary>
/// Plugin entry point: turns each component whose user data targets the "CEC" plugin into a switch
/// or source widget, then reports init complete.
/// </summary>
public class CEC_Base : EVESuperBase
	{
	
	public	int					parameterID=-1;
	public	Boolean				firstRequest = true;
	private String				defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"CEC_Plugin\",\"pluginStatus\":\"enabled\"}";
	public  List<WidgetBase>   widgets                = new List<WidgetBase>();
	
	// Specifiche per la paritura decimale
    private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = ","}; 	
		
	
	/************************************************************
	 * set the parameters of the device
	 ************************************************************/
	public override void setComponentInitVar()
		{
		base.setComponentInitVar();						// call parent function
		name			= "CEC_Base";					// name of your plugin

		company			= "JALROVEX";						// company name
		originalUID		= "CEC_Base";		// UID of the component in EVE
		}
		
	public override int start()
		{
		return 0;
		}

	
	//***********************************************************
	// Called when all components are ready after startup of EVE
	//***********************************************************
	public override void startAfterComponentsReady()		
		{
		// Cleared first so a repeated startup call does not keep widgets from an earlier run.
		widgets.Clear();
		List<Component> foundComponent = PlugIn.globalComponentList.searchByUserDataPlugin("CEC");
		foreach(var obj in foundComponent)																// look for all CEC component
			{
			string userData = obj.userData;
			// Each component is parsed in its own try, so one bad JSON or a failed cast only logs
			// and skips that component; the rest still get widgets.
			try
				{
				var data = JsonConvert.DeserializeObject<dynamic>(userData);   							// deserializzo i dati nel componente
				// DeserializeObject returns null for empty or "null" user data; such components
				// are skipped without a widget.
				if (data != null)																		// controllo che la deserializzazione sia andata a buon fine
					{
					// A "function" other than "switch" or "source", or none at all, produces no
					// widget.
					if (data["function"] == "switch")													// controllo se la function è "switch"
						{
						switchFunction switchFunctionObj = new switchFunction();
						switchFunctionObj.baseObject     = this;
						switchFunctionObj.mainComponent  = (EVEParameter)obj;
						switchFunctionObj.commandOn      = data["command_on"];
						switchFunctionObj.commandOff     = data["command_off"];
						switchFunctionObj.ip             = data["ip"];
						switchFunctionObj.login          = data["login"];
						switchFunctionObj.password       = data["password"];
						switchFunctionObj.configure();
						widgets.Add(switchFunctionObj);
						}
					if (data["function"] == "source")													// controllo se la function è "source"
						{
						sourceFunction sourceFunctionObj = new sourceFunction();
						sourceFunctionObj.baseObject     = this;
						sourceFunctionObj.mainComponent  = (EVEParameter)obj;
						// JSON keys are zero-based (command_0..command_3) while the fields are
						// one-based (command1..command4).
						sourceFunctionObj.command1       = data["command_0"];
						sourceFunctionObj.command2       = data["command_1"];
						sourceFunctionObj.command3       = data["command_2"];
						sourceFunctionObj.command4       = data["command_3"];
						sourceFunctionObj.ip             = data["ip"];
						sourceFunctionObj.login          = data["login"];
						sourceFunctionObj.password       = data["password"];
						sourceFunctionObj.configure();
						widgets.Add(sourceFunctionObj);
						}
					}
				}
			catch (Exception e)
				{
				Console.WriteLine(e.Message);
				EVEdebug(e.Message, this);
				EVEdebug(e.StackTrace, this);
				}
			}
		
		
		// Runs after the loop, so it is signalled even when every component failed to parse.
		this.OnInitComplete();				// tell Eve that we are ok to start.		
		}

	}
}
