/*
 * Base component that, when the host's components are ready, scans the global component list for
 * three tags and attaches a TodayDate.widgetFunction to each match. "Today Date" gets type "date",
 * "Today Date/time" gets "datetime" and "Today time" gets "time". The alreadyStarted flag limits
 * the scan to a single run, and OnInitComplete is signalled after all three loops. Each widget
 * runs its own one-second timer and is kept in the widgets list.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic;
using Logic.Components.EVE;

using Newtonsoft.Json;


using Mono.Data.Sqlite;

namespace TodayDate_Plugin
{
    public class TodayDate_Base : Logic.Components.EVE.EVESuperBase
    {
        public int parameterID = -1;
        public bool firstRequest = true;
        public SqliteConnection sqliteConnection;
   
        /// <summary>
        /// Holds every widget created across all three tags, keeping each one and its timer
        /// referenced.
        /// </summary>
        List<TodayDate.widgetFunction> widgets= new List<TodayDate.widgetFunction>();
     
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "TodayDate_Base";
            company = "JALROVEX";
            originalUID = "TodayDate_Base";
        }
     
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
          EVEdebug("TodayDate plugin Started",this);
          // Unlike the FreeSpace base, nothing here calls OnInitComplete; it is signalled only at
          // the end of the first run of startAfterComponentsReady.
          startAfterComponentsReady();
          if (pluginConfig != null) EVEdebug("Configuration loaded", this); else EVEdebug("Configuration not found", this); 
        }
     
        bool alreadyStarted=false;
        public override void startAfterComponentsReady()
        {
             // Once set, the flag makes later calls return before scanning, so no component gets
             // duplicate widgets from repeated calls.
             if (alreadyStarted) return;
            alreadyStarted= true;
            List<Component> comps = PlugIn.globalComponentList.searchByTag("Today Date");
            foreach (Component comp in comps)
            {
              String par = comp.customData;
              try
              {
                      
             
                      TodayDate.widgetFunction widget = new TodayDate.widgetFunction();
                      widget.baseObject=this;
                      // A tagged component that is not an EVEInfo makes this cast throw; the catch
                      // logs the error and the loop moves on to the next component.
                      widget.mainComponent = (EVEInfo)comp;
                      // type must be set before configure, because the timer handler reads it on
                      // every tick to pick the format.
                      widget.type="date";
                       widget.configure();
                        widgets.Add(widget);
                  
                
                } 
                catch (Exception ex) { EVEdebug("Error checking input parameters", null); Console.WriteLine(ex.Message); }
              }


              // comps is reused for each tag, so a component that carries two of these tags gets
              // one widget per tag.
              comps = PlugIn.globalComponentList.searchByTag("Today Date/time");
            foreach (Component comp in comps)
            {
              String par = comp.customData;
              try
              {
                      
             
                      TodayDate.widgetFunction widget = new TodayDate.widgetFunction();
                      widget.baseObject=this;
                      widget.mainComponent = (EVEInfo)comp;
                      widget.type="datetime";
                       widget.configure();
                        widgets.Add(widget);
                  
                
                } 
                catch (Exception ex) { EVEdebug("Error checking input parameters", null); Console.WriteLine(ex.Message); }
              }
              comps = PlugIn.globalComponentList.searchByTag("Today time");
            foreach (Component comp in comps)
            {
              String par = comp.customData;
              try
              {
                      
             
                      TodayDate.widgetFunction widget = new TodayDate.widgetFunction();
                      widget.baseObject=this;
                      widget.mainComponent = (EVEInfo)comp;
                      widget.type="time";
                       widget.configure();
                        widgets.Add(widget);
                  
                
                } 
                catch (Exception ex) { EVEdebug("Error checking input parameters", null); Console.WriteLine(ex.Message); }
              }
            // Reached after all three loops, even if some components failed and were skipped.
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
