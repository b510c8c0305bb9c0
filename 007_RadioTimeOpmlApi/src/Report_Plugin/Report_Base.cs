using System;
using System.Collections.Generic;
using System.Reflection;
using GarvoTix;

using System.IO;
using System.Web;
using Newtonsoft.Json;
using System.Timers;
using Logic.Components.EVE;
using Logic;
using Report;

namespace Report_Plugin
{
    /// <summary>
    /// Component that builds one widgetFunction per component of the "report" plugin; folders are
    /// prepared in start, widgets only once all components exist.
    /// </summary>
    public class Report_Base: EVESuperBase
    {

        private List<Report.widgetFunction> widgets = new List<Report.widgetFunction>();

        public string templateFileFolder = "";
        public string dataFileFolder = "";

        private Boolean alreadyStarted = false;


        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Report_Base";
            company = "JALROVEX";
            originalUID = "Report_Base";
        }

        // trigger executed after component is created and before it is ready
        public override int start()
        {
            // Every folder hangs off the entry executable's directory: <exe
            // dir>/plugins/Report/config, templates and data.
            basePath = GarvoTix.PlugIn.exeFolder();
            configFileFolder = System.IO.Path.Combine(basePath, "plugins", "Report", "config");
            templateFileFolder = System.IO.Path.Combine(basePath, "plugins", "Report", "templates");
            dataFileFolder = System.IO.Path.Combine(basePath, "plugins", "Report", "data");
            // Created only when missing, so existing configs, templates and data survive restarts.
            if (!System.IO.Directory.Exists(configFileFolder)) System.IO.Directory.CreateDirectory(configFileFolder);
            if (!System.IO.Directory.Exists(templateFileFolder)) System.IO.Directory.CreateDirectory(templateFileFolder);
            if (!System.IO.Directory.Exists(dataFileFolder)) System.IO.Directory.CreateDirectory(dataFileFolder);

            // The folders exist before the base start runs.
            return base.start();
        }

        //trigger executed immediatly after components are ready
        public override void EVEcomponentsReady(Object s = null, EventArgs e = null)
        {
            startAfterComponentsReady();
        }

        // trigger executed after all objects are ready AND executable
        public override void startAfterComponentsReady()
        {
            // Each widget's customData is a JSON object with string fields destination,
            // componentsToReport, interval and template.
            List<Component> widgetComponents = PlugIn.globalComponentList.findComponentsForSpecificPlugin("report");

            foreach (Component widget in widgetComponents)
            {
                String customData = widget.customData;
                try
                {
                    dynamic jsonData = JsonConvert.DeserializeObject(customData);
                    // When the text deserializes to null the widget is skipped and never added.
                    if (jsonData != null)
                    {
                        Report.widgetFunction newWidget = new Report.widgetFunction();
                        newWidget.baseObject = this;
                        // Any report component that is not an EVEInfo fails this cast and lands in
                        // the catch below.
                        newWidget.mainComponent = (EVEInfo)widget;
                        newWidget.destination = EVESuperBase.searchByParameterId((string)jsonData["destination"]);
                        newWidget.componentsToReportString = (string)jsonData["componentsToReport"];
                        newWidget.interval = (string)jsonData["interval"];
                        newWidget.template = (string)jsonData["template"];

                        EVEdebug("fin qua ci siamo----------------------------------------");

                        // configure runs only after every field is set; a widget is kept only if
                        // configure returns without throwing.
                        newWidget.configure();
                        widgets.Add(newWidget);

                    }

                }
                catch (Exception er)
                {
                    EVEdebug("Error checking input parameters");
                }
            }

            OnInitComplete();
        }





    }
}
