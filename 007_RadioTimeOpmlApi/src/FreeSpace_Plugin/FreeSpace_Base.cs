/*
 * Base component that, once the host reports its components are ready, finds every component
 * tagged "Disk Free Space" and attaches a FreeSpace.widgetFunction to each one. EVEcomponentsReady
 * runs startAfterComponentsReady, and the alreadyStarted flag stops the tag search from running
 * twice. Each widget runs its own refresh timer and is kept in the widgets list.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic;
using Logic.Components.EVE;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace FreeSpace_Plugin
{
    public class FreeSpace_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        public SqliteConnection sqliteConnection;
   
        /// <summary>
        /// Holds a reference to every widget created, together with its running timer.
        /// </summary>
        List<FreeSpace.widgetFunction> widgets= new List<FreeSpace.widgetFunction>();
     
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "FreeSpace_Base";
            company = "JALROVEX";
            originalUID = "FreeSpace_Base";
        }
     
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
          EVEdebug("FreeSpace plugin Started",this);
          startAfterComponentsReady();
          // OnInitComplete also runs at the end of startAfterComponentsReady, so on the first
          // start it is signalled twice.
          OnInitComplete();
          if (pluginConfig != null) EVEdebug("Configuration loaded", this); else EVEdebug("Configuration not found", this); 
        }
     
        bool alreadyStarted=false;
        public override void startAfterComponentsReady()
        {
             // Once set, the flag makes later calls return before any search, so each tagged
             // component gets at most one widget.
             if (alreadyStarted) return;
            alreadyStarted= true;
            List<Component> comps = PlugIn.globalComponentList.searchByTag("Disk Free Space");
            foreach (Component comp in comps)
            {
              String par = comp.customData;
              try
              {
                      
             
                      FreeSpace.widgetFunction widget = new FreeSpace.widgetFunction();
                      widget.baseObject=this;
                      // A tagged component that is not an EVEInfo makes this cast throw; the catch
                      // logs the error and the loop moves on to the next component.
                      widget.mainComponent = (EVEInfo)comp;
                       widget.configure();
                        widgets.Add(widget);
                  
                
                } 
                catch (Exception ex) { EVEdebug("Error checking input parameters", null); Console.WriteLine(ex.Message); }
              }
            OnInitComplete();
        }
    
      private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "," };
 
      private class PluginConfig
      {
          public string configFileVersion = null;
          public string error = null;
          public string description = null;
          public string pluginStatus = null;
      }
 
        PluginConfig pluginConfig = null;
    }
}
