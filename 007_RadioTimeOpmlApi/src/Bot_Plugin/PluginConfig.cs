/*
 * Holds the plugin's JSON settings, serialized and read with Newtonsoft.
 */
using System;

namespace Bot_Plugin
{
	[Serializable]
	class PluginConfig
	{
		public string configFileVersion = null;
		public string error = null;
		public string description = null;
		public string pluginStatus = null;
	}	
}
