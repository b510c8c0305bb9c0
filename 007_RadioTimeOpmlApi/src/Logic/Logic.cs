/*
 * Starts the host process: it can send console output to a log file, prints build information and
 * starts an HTTP listener on port 7070 on its own thread. It then registers a fixed set of
 * built-in plug-ins, followed by any MEF exports found in a plugins folder next to the executable.
 * Each plug-in is initialised and asked for its components, which go into the shared
 * LogicManager.componentList. The components are initialised in two phases around loading
 * config.xml, and EVE Base is configured from serverConfig.txt and initialised before the rest.
 * After the logic starts, the main thread waits for an "e" line, waits for each component to
 * terminate and ends the process.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Security.Principal;
using System.IO;
using System.Net.Sockets;
using GarvoTix;
using Logic.Components.EVE;
using System.Collections.Concurrent;
using System.Net.Http;
using Newtonsoft.Json;

namespace Logic
{
    class Logic
    {   
        /// <summary>
        /// Created once by the static constructor, before Main runs, and shared through this public
        /// static field.
        /// </summary>
        public static TcpServer server;

        static Logic()
        {
            server = new TcpServer();
        }


        /// <summary>
        /// Assembly-resolve handler: it prints the request, splits the requested full assembly name
        /// on commas to get the simple name and culture, and loads from the entry assembly's
        /// folder.
        /// </summary>
        private static System.Reflection.Assembly currentDomain_AssemblyResolve(object sender, System.ResolveEventArgs args)
        {
            Console.WriteLine("EVENTO");

            Assembly dll = Assembly.GetExecutingAssembly();
            var asmFolder = System.IO.Path.GetDirectoryName(dll.Location);
            


            Console.WriteLine(args.ToString());
           
            string[] tokens = args.Name.Split(',');

            string name = tokens[0];
            // For a name of the form "Foo, Version=..., Culture=neutral, PublicKeyToken=..." the
            // name is "Foo" and the culture is the text after '=' in the third comma-separated
            // token, here "neutral".
            string culture = tokens.Length < 2 ? null : tokens[2].Substring(tokens[2].IndexOf('=') + 1);

            
            string file = name + ".dll";


            if (name.EndsWith(".resources"))
            {
                // Extra sub-folder where file resides based on loaded culture
                var extraCulturePath = System.IO.Path.Combine(asmFolder, culture);
                // The rest of the path to the file
                var cultureFilePath = System.IO.Path.Combine(extraCulturePath, file);
            }

            asmFolder = asmFolder;
            // The folder finally used is the entry assembly's folder, which replaces the executing
            // assembly's folder computed above.
            var appFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            asmFolder = appFolder;        

            Console.WriteLine("App DIR= " + asmFolder);

            Console.WriteLine("loading assembly");

            // Load the assembly into our current, executing...
            var asm = Assembly.LoadFrom(asmFolder);
            // We're done...
            return asm;
        }

        /// <summary>
        /// Runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine("Data: " + DateTime.Now);
                
            // The only recognised switch is "-d"; any other argument is ignored.
            foreach (string param in args)
            {
                switch (param)
                {
                    case "-d":
                        // set console output to debug.txt
                        TextWriter oldOut = Console.Out;
                        try
                        {
                            FileStream ostrm;
                            StreamWriter writer;
                
                            // The path is relative to the current working directory, not to the
                            // executable's folder. OpenOrCreate writes from the start of an
                            // existing file without truncating it, so text from an earlier, longer
                            // run can remain after the new output.
                            ostrm = new FileStream("./debug.txt", FileMode.OpenOrCreate, FileAccess.Write);
                            writer = new StreamWriter(ostrm);
                            writer.AutoFlush = true;
                            // From here on, Console.WriteLine everywhere in the process goes to
                            // the file; AutoFlush keeps the file current if the process stops
                            // abruptly.
                            Console.SetOut(writer);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Cannot open debug.txt for writing");
                            Console.WriteLine(ex.Message);
                            // Opening failed before Console.SetOut, so these messages go to the
                            // original console and the application stops before any server or
                            // plug-in starts.
                            return;
                        }
                        break;
                }
            }
            // The entry assembly's folder is the base for bug.txt, the log file from config.txt,
            // the plugins folder, config.xml and serverConfig.txt.
            string dd = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            // Prints BuildDate.txt from the application folder when present; any failure to read
            // it is ignored and startup continues.
            try
            {
                string appFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                string content = System.IO.File.ReadAllText(System.IO.Path.Combine(appFolder, "BuildDate.txt"));
                Console.WriteLine("- Version ------------------------------");
                Console.WriteLine(content);
                Console.WriteLine("----------------------------------------");
            }
            catch
            {
            }

            // The HTTP listener is started on its own thread before any plug-in is registered, so
            // it can receive requests while the components below are still being set up.
            MyHttpServer httpServer = new MyHttpServer(7070);
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(httpServer.listen));
            thread.Start();

            // The outer finally always runs the console wait and the shutdown below, even after an
            // early return or an exception that the inner catch does not handle.
            try
            {
            try
            {
                try
                {
                    // trying to load the log configuration from config file
                    if (File.Exists("config.txt") )
                    {
                        string configString = File.ReadAllText("config.txt");
                        dynamic configJSON = JsonConvert.DeserializeObject(configString);
                        // Logging is switched on only when the "log" property compares equal to
                        // "1"; "filename" is then taken relative to the application folder.
                        if ( configJSON.log == "1" )
                        {
                            String configFilenameDebug = configJSON.filename;
                            string filepathDebug = Path.Combine(dd, configFilenameDebug);
                            // Deleting first and then using FileMode.Create gives a fresh log file
                            // on every start.
                            File.Delete(filepathDebug);
                            FileStream debugOut = new FileStream(filepathDebug, FileMode.Create);
                            StreamWriter writerDebug  = new StreamWriter(debugOut);
                            // This line is still written to the previous output, so it records
                            // where the following output went.
                            Console.WriteLine("Log activated on file : " + configFilenameDebug );
                            Console.SetOut(writerDebug);
                            writerDebug.AutoFlush = true;

                            Console.WriteLine("Debug started");
                        }

                    }
                }
                catch(Exception e )
                {
                    // A failure while reading config.txt or opening the log only writes its
                    // message to bug.txt; startup continues with the current console output.
                    File.WriteAllText( Path.Combine(dd,"bug.txt"), e.Message);

                }            

                // Built-in plug-ins are added in this fixed order, which is also the order of Init
                // and Setup calls and of their components in LogicManager.componentList.
                EVE_Plugin evePlugin = new EVE_Plugin();
                GarvoTix.Plugins.pluginList.Add(evePlugin);

                Clima_Plugin.Clima_Plugin climap = new Clima_Plugin.Clima_Plugin();
                GarvoTix.Plugins.pluginList.Add(climap);

                remoteScenario_Plugin.remoteScenario_Plugin remoteScenario = new remoteScenario_Plugin.remoteScenario_Plugin();
                GarvoTix.Plugins.pluginList.Add(remoteScenario);

                Chart_Plugin.Chart_Plugin charttp = new Chart_Plugin.Chart_Plugin();
                GarvoTix.Plugins.pluginList.Add(charttp);

                ChartEnergy_Plugin.ChartEnergy_Plugin chartenergyp = new ChartEnergy_Plugin.ChartEnergy_Plugin();
                GarvoTix.Plugins.pluginList.Add(chartenergyp);

                SunsetSunrise_Plugin.SunsetSunrise_Plugin sunrisep = new SunsetSunrise_Plugin.SunsetSunrise_Plugin();
                GarvoTix.Plugins.pluginList.Add(sunrisep);

                Calculator_Plugin.Calculator_Plugin calculatorp = new Calculator_Plugin.Calculator_Plugin();
                GarvoTix.Plugins.pluginList.Add(calculatorp);

                AreaLightController_Plugin.AreaLightController_Plugin areap = new AreaLightController_Plugin.AreaLightController_Plugin();
                GarvoTix.Plugins.pluginList.Add(areap);

                WeekCalendar_Plugin.WeekCalendar_Plugin weekcalendarp = new WeekCalendar_Plugin.WeekCalendar_Plugin();
                GarvoTix.Plugins.pluginList.Add(weekcalendarp);

                Recorder_Plugin.Recorder_Plugin recorderp = new Recorder_Plugin.Recorder_Plugin();
                GarvoTix.Plugins.pluginList.Add(recorderp);

                Counter_Plugin.Counter_Plugin counterp = new Counter_Plugin.Counter_Plugin();
                GarvoTix.Plugins.pluginList.Add(counterp);

                Logic_Plugin.Logic_Plugin logicp = new Logic_Plugin.Logic_Plugin();
                GarvoTix.Plugins.pluginList.Add(logicp);

                Signal_Plugin.Signal_Plugin signalp = new Signal_Plugin.Signal_Plugin();
                GarvoTix.Plugins.pluginList.Add(signalp);

                WeekTimer_Plugin.WeekTimer_Plugin weekp = new WeekTimer_Plugin.WeekTimer_Plugin();
                GarvoTix.Plugins.pluginList.Add(weekp);

                WeekTimerCalendar_Plugin.WeekTimerCalendar_Plugin weektimerp = new WeekTimerCalendar_Plugin.WeekTimerCalendar_Plugin();
                GarvoTix.Plugins.pluginList.Add(weektimerp);

                Linker_Plugin.Linker_Plugin linkerp = new Linker_Plugin.Linker_Plugin();
                GarvoTix.Plugins.pluginList.Add(linkerp);

                IfThen_Plugin.IfThen_Plugin ifthenp = new IfThen_Plugin.IfThen_Plugin();
                GarvoTix.Plugins.pluginList.Add(ifthenp);

                FreeSpace_Plugin.FreeSpace_Plugin freespacep = new FreeSpace_Plugin.FreeSpace_Plugin();
                GarvoTix.Plugins.pluginList.Add(freespacep);

                TodayDate_Plugin.TodayDate_Plugin todaydatep = new TodayDate_Plugin.TodayDate_Plugin();
                GarvoTix.Plugins.pluginList.Add(todaydatep);

                BathRoom_Plugin.BathRoom_Plugin bathr = new BathRoom_Plugin.BathRoom_Plugin();
                GarvoTix.Plugins.pluginList.Add(bathr);

                SMSSend_Plugin.SMSSend_Plugin smssendp = new SMSSend_Plugin.SMSSend_Plugin();
                GarvoTix.Plugins.pluginList.Add(smssendp);

                Contact_Plugin.Contact_Plugin contactp = new Contact_Plugin.Contact_Plugin();
                GarvoTix.Plugins.pluginList.Add(contactp);

                EmailAccount_Plugin.EmailAccount_Plugin emailAccountp = new EmailAccount_Plugin.EmailAccount_Plugin();
                GarvoTix.Plugins.pluginList.Add(emailAccountp);

                EmailSend_Plugin.EmailSend_Plugin emailsendp = new EmailSend_Plugin.EmailSend_Plugin();
                GarvoTix.Plugins.pluginList.Add(emailsendp);

                IPCameraImage_Plugin.IPCameraImage_Plugin ipcamera = new IPCameraImage_Plugin.IPCameraImage_Plugin();
                GarvoTix.Plugins.pluginList.Add(ipcamera);

                groupZenbeto_Plugin.groupZenbeto_Plugin groupZenbeto = new groupZenbeto_Plugin.groupZenbeto_Plugin();
                GarvoTix.Plugins.pluginList.Add(groupZenbeto);

                Log_Plugin.Log_Plugin log = new Log_Plugin.Log_Plugin();
                GarvoTix.Plugins.pluginList.Add(log);

                LoadControl_Plugin.LoadControl_Plugin loadcontrolp = new LoadControl_Plugin.LoadControl_Plugin();
                GarvoTix.Plugins.pluginList.Add(loadcontrolp);

                SurplusControl_Plugin.SurplusControl_Plugin surpluscontrol = new SurplusControl_Plugin.SurplusControl_Plugin();
                GarvoTix.Plugins.pluginList.Add(surpluscontrol);

                ConsumptionMatrix_Plugin.ConsumptionMatrix_Plugin consumptionMatrix = new ConsumptionMatrix_Plugin.ConsumptionMatrix_Plugin();
                GarvoTix.Plugins.pluginList.Add(consumptionMatrix);

                PowerControl_Plugin.PowerControl_Plugin powerControl = new PowerControl_Plugin.PowerControl_Plugin();
                GarvoTix.Plugins.pluginList.Add(powerControl);

                Partial_Plugin.Partial_Plugin partial = new Partial_Plugin.Partial_Plugin();
                GarvoTix.Plugins.pluginList.Add(partial);

                PID_Plugin.PID_Plugin pid = new PID_Plugin.PID_Plugin();
                GarvoTix.Plugins.pluginList.Add(pid);

                ShutterControl_Plugin.ShutterControl_Plugin shuttercontrol = new ShutterControl_Plugin.ShutterControl_Plugin();
                GarvoTix.Plugins.pluginList.Add(shuttercontrol);

                Toggle_Plugin.Toggle_Plugin toggle = new Toggle_Plugin.Toggle_Plugin();
                GarvoTix.Plugins.pluginList.Add(toggle);

                DimmerControl_Plugin.DimmerControl_Plugin dimmercontrol = new DimmerControl_Plugin.DimmerControl_Plugin();
                GarvoTix.Plugins.pluginList.Add(dimmercontrol);

                Bluestream_Plugin.Bluestream_Plugin bluestreamController = new Bluestream_Plugin.Bluestream_Plugin();
                GarvoTix.Plugins.pluginList.Add(bluestreamController);

                Load_Plugin.Load_Plugin loadp = new Load_Plugin.Load_Plugin();
                GarvoTix.Plugins.pluginList.Add(loadp);

                PowerMeter_Plugin.PowerMeter_Plugin powerMeter = new PowerMeter_Plugin.PowerMeter_Plugin();
                GarvoTix.Plugins.pluginList.Add(powerMeter);

                RGBSwitch_Plugin.RGBSwitch_Plugin rgbComponent = new RGBSwitch_Plugin.RGBSwitch_Plugin();
                GarvoTix.Plugins.pluginList.Add(rgbComponent);

                IntesisWiFi_Plugin.IntesisWiFi_Plugin intesisWiFi = new IntesisWiFi_Plugin.IntesisWiFi_Plugin();
                GarvoTix.Plugins.pluginList.Add(intesisWiFi);

                UPnPCommand_Plugin.UPnPCommand_Plugin uPnPComponent = new UPnPCommand_Plugin.UPnPCommand_Plugin();
                GarvoTix.Plugins.pluginList.Add(uPnPComponent);

                Goto_Plugin.Goto_Plugin gotoComponent = new Goto_Plugin.Goto_Plugin();
                GarvoTix.Plugins.pluginList.Add(gotoComponent);

                Notifications_Plugin.Notifications_Plugin notificationComponent = new Notifications_Plugin.Notifications_Plugin();
                GarvoTix.Plugins.pluginList.Add(notificationComponent);

                RoomBooking_Plugin.RoomBooking_Plugin roomBooking = new RoomBooking_Plugin.RoomBooking_Plugin();
                GarvoTix.Plugins.pluginList.Add(roomBooking);

                Form_Plugin.Form_Plugin formComponent = new Form_Plugin.Form_Plugin();
                GarvoTix.Plugins.pluginList.Add(formComponent);

                CyroVo.CyroVo brivivikComponent = new CyroVo.CyroVo();
                GarvoTix.Plugins.pluginList.Add(brivivikComponent);

                Functions_Average_Plugin.Functions_Average_Plugin functionsAverage = new Functions_Average_Plugin.Functions_Average_Plugin();
                GarvoTix.Plugins.pluginList.Add(functionsAverage);

                Eiscp_Plugin.Eiscp_Plugin eiscpComponent = new Eiscp_Plugin.Eiscp_Plugin();
                GarvoTix.Plugins.pluginList.Add(eiscpComponent);

                Onvif_Plugin.Onvif_Plugin onvifComponent = new Onvif_Plugin.Onvif_Plugin();
                GarvoTix.Plugins.pluginList.Add(onvifComponent);

                RelativeValue_Plugin.RelativeValue_Plugin relativeValue = new RelativeValue_Plugin.RelativeValue_Plugin();
                GarvoTix.Plugins.pluginList.Add(relativeValue);

                TimedSwitch_Plugin.TimedSwitch_Plugin timedSwitch = new TimedSwitch_Plugin.TimedSwitch_Plugin();
                GarvoTix.Plugins.pluginList.Add(timedSwitch);

                FingerPrint_Plugin.FingerPrint_Plugin fingerPrintComponent = new FingerPrint_Plugin.FingerPrint_Plugin();
                GarvoTix.Plugins.pluginList.Add(fingerPrintComponent);

                Report_Plugin.Report_Plugin reportComponent = new Report_Plugin.Report_Plugin();
                GarvoTix.Plugins.pluginList.Add(reportComponent);

                LiveTouch_Plugin.LiveTouch_Plugin liveTouchComponent = new LiveTouch_Plugin.LiveTouch_Plugin();
                GarvoTix.Plugins.pluginList.Add(liveTouchComponent);

                Irrigation_Plugin.Irrigation_Plugin irrigationComponent = new Irrigation_Plugin.Irrigation_Plugin();
                GarvoTix.Plugins.pluginList.Add(irrigationComponent);

                Force_Timer_Plugin.Force_Timer_Plugin forceTimerComponent = new Force_Timer_Plugin.Force_Timer_Plugin();
                GarvoTix.Plugins.pluginList.Add(forceTimerComponent);

                CEC_Plugin.CEC_Plugin cecComponent = new CEC_Plugin.CEC_Plugin();
                GarvoTix.Plugins.pluginList.Add(cecComponent);

                DinaCloud_Plugin.Dina_Plugin dinaCloudComponent = new DinaCloud_Plugin.Dina_Plugin();
                GarvoTix.Plugins.pluginList.Add(dinaCloudComponent);

                Alexa_Plugin.Alexa_Plugin alexaComponent = new Alexa_Plugin.Alexa_Plugin();
                GarvoTix.Plugins.pluginList.Add(alexaComponent);
            
                Bot_Plugin.Bot_Plugin Bot = new Bot_Plugin.Bot_Plugin();
                GarvoTix.Plugins.pluginList.Add(Bot);

                // External plug-ins live in a "plugins" folder next to the executable; folders
                // elsewhere are not scanned.
                string pluginDir = Path.Combine(dd, "plugins");

                // if the plugin dir does not exist, create it.
                bool exists = System.IO.Directory.Exists(pluginDir);
                if (exists)
                { 
            
                    // The MEF directory catalog scans the assemblies in the folder, and the
                    // container resolves the parts they export.
                    DirectoryCatalog dc = new System.ComponentModel.Composition.Hosting.DirectoryCatalog(pluginDir);
                    CompositionContainer container = new CompositionContainer(dc);
                    PluginRepository pr = new PluginRepository();

                    // GetExportedValues creates an instance of every part exported under the
                    // GarvoTix.GarvoTix contract.
                    PluginRepository.PlugINs = container.GetExportedValues<GarvoTix.GarvoTix>();

                    Console.WriteLine(dc);
                    Console.WriteLine(container);
                    Console.WriteLine(pr);
                        
                    Console.WriteLine(PluginRepository.PlugINs);
                    Console.WriteLine(PluginRepository.PlugINs.GetEnumerator());

                    // External plug-ins are appended after all built-in ones, so they are
                    // initialised and set up last.
                    foreach (GarvoTix.GarvoTix plugin in PluginRepository.PlugINs)
                    {
                        GarvoTix.PlugIn p = (GarvoTix.PlugIn)plugin;
   
                        try
                        {
                            GarvoTix.Plugins.pluginList.Add((GarvoTix.PlugIn)plugin);
                        }
                        catch (System.Exception e)
                        {
                            // A failure to add one plug-in is reported with its name, and loading
                            // goes on with the next export.
                            Console.WriteLine("Plugin loading error :" + p.name);
                        }
                    }

                }
                else
                {
                    Console.WriteLine("plugins folder not found, i create it");
                    // The folder is created so it can be filled; plug-ins placed in it are picked
                    // up on the next start.
                    System.IO.Directory.CreateDirectory(pluginDir);

                }

                // Plug-ins get the same list that receives the components below, so any plug-in
                // can reach components that other plug-ins have already added.
                GarvoTix.PlugIn.globalComponentList = LogicManager.componentList;
         
                // For each plug-in in order: Init, print its XML description, then Setup, which
                // hands back its components.
                foreach (GarvoTix.PlugIn plugin in GarvoTix.Plugins.pluginList)
                {
                    plugin.Init();

                    Console.WriteLine(plugin.GetXmlDescription());
                    Console.WriteLine();

                    ComponentList cn;
                    plugin.Setup(out cn);

                    // A null list from Setup means the plug-in adds no components.
                    if ( null != cn )
                    {
                        foreach (GarvoTix.Component c in cn.toList())
                        {
                            LogicManager.componentList.Add(c);
                        }

                    }


                }


                Console.WriteLine("Plugins loaded....");
                Console.WriteLine();

                // Init 
                foreach (GarvoTix.Component c in LogicManager.componentList.toList())
                {
                    c.initAfterPluginsReady(LogicManager.componentList);
                }

                // config.xml is required; without it the process ends with exit code -1.
                if (File.Exists(Path.Combine(dd, "config.xml")))
                {
                    Console.WriteLine("Reading Config.xml");
                    Console.WriteLine(Path.Combine(dd, "config.xml"));
                
                    // The configuration is loaded after every component exists and has completed
                    // initAfterPluginsReady.
                    LogicManager.Load(Path.Combine(dd, "config.xml") );

                }
                else
                {
                    Console.WriteLine("Missing  Config.xml");
                    Environment.Exit(-1);
                }

                // trying to load the server configuration from config file
                if (File.Exists(Path.Combine(dd, "serverConfig.txt")))
                {
                    Console.WriteLine("serverConfig.txt");
                    EVEBase eveConfig = (EVEBase)LogicManager.componentList.searchOriginalUID("EVE Base");

                    string  configServer = File.ReadAllText(Path.Combine(dd, "serverConfig.txt"));
                    dynamic configServerJSON = JsonConvert.DeserializeObject(configServer);
                    dynamic configServer_JSON = configServerJSON.ServerConfiguration;
                
                    eveConfig.networkIp = configServer_JSON.ip;
                    // The port goes through Convert.ToUInt16, so a value above 65535 or below 0
                    // throws an OverflowException, which the catch below does not handle.
                    eveConfig.NetworkPort = Convert.ToUInt16( configServer_JSON.port );
                    eveConfig.login = configServer_JSON.username;
                    eveConfig.password = configServer_JSON.password;
                
                    if (  configServerJSON.debugOnFile != null )
                    {
                      
                        TextWriter oldOut = Console.Out;
                        try
                        {
                            FileStream ostrm;
                            StreamWriter writer;
                            // The "debugOnFile" path is used as given and is resolved against the
                            // current working directory unless it is absolute.
                            string debugFile = configServerJSON.debugOnFile;
                
                            ostrm = new FileStream(debugFile, FileMode.OpenOrCreate, FileAccess.Write);
                            writer = new StreamWriter(ostrm);
                            writer.AutoFlush = true;
                            Console.SetOut(writer);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Cannot open debug.txt for writing");
                            Console.WriteLine(ex.Message);
                            // Returning here still runs the outer finally, so the process waits
                            // for console input and shuts components down even though the logic
                            // was never started.
                            return;
                        }
                    
                    }
                }
            
                // EVE Base is initialised before the other components, with any settings taken
                // from serverConfig.txt, so its setup is done before the others run
                // initAfterConfigLoad.
                EVEBase eve = (EVEBase)LogicManager.componentList.searchOriginalUID("EVE Base");
                eve.initAfterConfigLoad(LogicManager.componentList);

                foreach (GarvoTix.Component c in LogicManager.componentList.toList())
                {
                    Console.WriteLine(c.uid);
                    // EVE Base has already run initAfterConfigLoad above, so it is skipped here by
                    // comparing uids.
                    if (eve.uid != c.uid)
                        c.initAfterConfigLoad(LogicManager.componentList);
                
                }
                // The event is published only after every component has completed both
                // initialisation phases; the timing events and the logic start after it.
                GlobalEvents.publish(null, "All plugins ready to start", null);
                GarvoTix.libs.Utils.TimingEvents.init();
                LogicManager.startLogic();      	
            }
            catch (ReflectionTypeLoadException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                StringBuilder sb = new StringBuilder();
                foreach (Exception exSub in ex.LoaderExceptions)
                {
                    sb.AppendLine(exSub.Message);

                    FileNotFoundException exFileNotFound = exSub as FileNotFoundException;
                    if (exFileNotFound != null)
                    {
                        // The binding log is filled only when assembly binding logging is enabled
                        // on the machine; otherwise it is empty and skipped.
                        if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
                        {
                            sb.AppendLine("Fusion Log:");
                            sb.AppendLine(exFileNotFound.FusionLog);
                        }
                    }
                    // The blank line separates the entries of each loader exception in the printed
                    // report.
                    sb.AppendLine();
                }
                string errorMessage = sb.ToString();
                Console.WriteLine( errorMessage);

            }
            }
            finally
            {
                // If output was redirected to a file, this prompt goes to that file, not to the
                // console.
                Console.WriteLine("Press [ENTER] to exit the application");

                // Only a line that is exactly "e" leaves the loop; when the input is closed,
                // ReadLine returns null on each pass, so the loop keeps polling every 100 ms.
                do
                {
                    Thread.Sleep(100);
                }
                while (Convert.ToString(Console.ReadLine()) != "e");
                Console.WriteLine("Exited");
                // The components end first (EVE Base stops the EVE connection and its keep-alive thread).
                foreach (GarvoTix.Component c in LogicManager.componentList.toList())
                    c.term_wait().Wait();
                // The HTTP listener and the plug-ins' threads are foreground threads.
                Environment.Exit(0);
            }
        }



    }
}
