/*
 * Base component that builds consumption widgets from a spreadsheet at startup. start finds the
 * plug-in's config folder, loads the plugin configuration (using a default JSON when none exists)
 * and creates the folder. startAfterComponentsReady runs once the other components exist, so
 * switch and info components can be looked up by UID. It reads sheet "Matrix" of Matrix.xls and
 * groups consecutive rows with the same column-1 text into one widgetFunction each. Each row's
 * circuits are added to the current widget, and each widget is configured once its group ends. It
 * calls OnInitComplete when finished, also when the file is missing or cannot be read.
 */
using System;

using System.Collections.Generic;


using GarvoTix;

using ConsumptionMatrix;




using System.IO;

using Newtonsoft.Json;

using Newtonsoft.Json.Schema;

using Newtonsoft.Json.Linq;



namespace ConsumptionMatrix_Plugin
{
    /// <summary>Consumption Matrix Plugin</summary>

    public class ConsumptionMatrix_Base : Logic.Components.EVE.EVESuperBase, IDisposable
    {

        public SQLite.SQLiteAsyncConnection db;

        public int parameterID = -1;



        public bool firstRequest = true;



        /// <summary>Costructore della classe</summary>

        public ConsumptionMatrix_Base()
        {

        }



        /// <summary>Configurazione predefinita in caso di non esistenza del file di configurazione</summary>

        private string defaultConfig = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"ConsumptionMatrix_Plugin\",\"pluginStatus\":\"disabled\"}";



        /// <summary>Struttura della classe di configurazione</summary>

        private class PluginConfig
        {

            public String configFileVersion = null;

            public String error = null;

            public String description = null;

            public String pluginStatus = null;

        }



        public List<widgetFunction> widgets = new List<widgetFunction>();



        public void Dispose()
        {

        }



        /// <summary>
        /// originalUID is fixed so the component can be found by name through searchOriginalUID,
        /// the way widgetFunction finds AreaLightController_Base.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();



            this.name = "ConsumptionMatrix_Base";

            this.company = "JALROVEX";

            this.originalUID = "ConsumptionMatrix_Base";

        }



        /// <summary>Funzione chiamata all'avvio del plugin</summary>

        public override int start()
        {
            // The config folder is the exe folder followed by plugins/ConsumptionMatrix/config;
            // startAfterComponentsReady rebuilds the same path.
            this.basePath = GarvoTix.PlugIn.exeFolder();


            configFileFolder = Path.Combine(basePath, "plugins", "ConsumptionMatrix", "config");



            // Caricamento del file di configurazione (se esiste)

            this.plugin.pluginConfig = JsonConvert.DeserializeObject<PlugIn.PluginConfig>(PlugIn.loadPluginConfig(configFileFolder, defaultConfig));



            // Creo la directory di configurazione del plugin

            if (!Directory.Exists(configFileFolder))

                Directory.CreateDirectory(configFileFolder);



            return 0;

        }



        private bool isMyComponent(Component c)
        {

            return true;

        }





        /// <summary>Funzione invocata al termine di InitComplete del plugin. Gestisce la struttura a componenti del plugin</summary>

        public override void startAfterComponentsReady()
        {


            // The path is rebuilt here, so this method does not depend on the value start stored.
            this.basePath = GarvoTix.PlugIn.exeFolder();


            configFileFolder = Path.Combine(basePath, "plugins", "ConsumptionMatrix", "config");



            // Without Matrix.xls no widgets are built, and the method goes straight to
            // OnInitComplete.
            if (File.Exists(Path.Combine(configFileFolder, "Matrix.xls")))

            {



                SmartXLS.WorkBook workbook = new SmartXLS.WorkBook();



                try

                {

                    // Read-only access with FileShare.ReadWrite lets the file be read while
                    // another process has it open for writing.
                    using (FileStream stream = System.IO.File.Open(configFileFolder + "/Matrix.xls", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {

                        workbook.read(stream);



                    }
                }

                catch (Exception ex)
                {
                    // A failed read still reports init completion before returning, just with no
                    // widgets.
                    Console.WriteLine(ex.Message);
                    this.OnInitComplete();
                    return;
                }

                 





                // Column-1 text of the current group; starting empty means the first row with
                // different text opens the first widget.
                string welcomePublicFolder = "";



                widgetFunction wf = null;

                workbook.Sheet = workbook.findSheetByName("Matrix");

                // Rows below 3 are never read, and the loop includes LastRow itself.
                for (int row = 3; row <= workbook.LastRow; row++)
                {

                    try
                    {
                        // Rows with no column-1 text are skipped without closing the current
                        // group.
                        if (workbook.getText(row, 1) != null)
                        {
                            string pubFolder = workbook.getText(row, 1);

                            // A new group starts only when column 1 differs from the previous row.
                            // Rows of one group must therefore be adjacent, and text that
                            // reappears later starts a second widget.
                            if (pubFolder != welcomePublicFolder)
                            {

                                welcomePublicFolder = pubFolder;



                                // The finished widget is configured before it is replaced, because
                                // configure needs its complete light list.
                                if (wf != null)

                                    wf.configure();



                                widgetFunction newWidget = new widgetFunction();

                                newWidget.baseObject = this;

                                wf = newWidget;



                                // Columns 3 to 6 are read only on a group's first row: delta, then
                                // the names of the threshold, result and alarm components.
                                string delta = workbook.getText(row, 3);

                                string EVEInfoConfrontoName = workbook.getText(row, 4);

                                string EVEInfoValoreCalcolatoName = workbook.getText(row, 5);

                                string EVESwitchAllarmeName = workbook.getText(row, 6);



                                // A non-numeric delta throws after wf already points to the new
                                // widget. Only this row is dropped, later rows with the same text
                                // still join the widget, and delta stays 0.
                                newWidget.delta = Convert.ToInt32(delta);

                                // UIDs are a type prefix plus the sheet text, so name 12 looks up
                                // "EVEInfo12"; a found component of another type makes the cast
                                // throw and drops the row.
                                newWidget.EVEInfoConfronto = (Logic.Components.EVE.EVEInfo)(PlugIn.globalComponentList.searchUID("EVEInfo" + EVEInfoConfrontoName));

                                newWidget.EVEInfoValoreCalcolato = (Logic.Components.EVE.EVEInfo)(PlugIn.globalComponentList.searchUID("EVEInfo" + EVEInfoValoreCalcolatoName));

                                newWidget.EVESwitchAllarme = (Logic.Components.EVE.EVESwitch)(PlugIn.globalComponentList.searchUID("EVESwitch" + EVESwitchAllarmeName));
                            }



                            widgetFunction.IdAndValue v = new widgetFunction.IdAndValue();



                            // L1
                            string L1IdLampada = workbook.getText(row, 7);

                            try
                            {
                                // The ID passes through Convert.ToInt16, so "07" looks up
                                // "EVESwitch7". Text that fails conversion or is outside the Int16
                                // range, or a component of another type, leaves the circuit
                                // without a switch.
                                v.L1Componente = (Logic.Components.EVE.EVESwitch)(PlugIn.globalComponentList.searchUID("EVESwitch" + Convert.ToInt16(L1IdLampada)));
                            }
                            catch 
                            {
                                v.L1Componente = null;
                            }

                            try
                            {
                                // Columns 7 to 9 feed L1; 10 to 12, 13 to 15 and 16 to 18 feed L2,
                                // N1 and N2 in the same way.
                                v.L1NumeroLampede = Convert.ToInt16(workbook.getText(row, 8));
                            }
                            catch
                            {
                                // When parsing fails, the lamp count falls back to 1 and the
                                // consumption to 0, so such a circuit adds 1 × 0 = 0 to the total.
                                v.L1NumeroLampede = 1;
                            }

                            try
                            {
                                v.L1ConsumoLampade = Convert.ToInt16(workbook.getText(row, 9));
                            }
                            catch
                            {
                                v.L1ConsumoLampade = 0;
                            }





                            
                            // L2

                            string L2IdLampada = workbook.getText(row, 10);

                            try
                            {
                                // Same lookup and fallbacks as L1, applied to the L2 columns.
                                v.L2Componente = (Logic.Components.EVE.EVESwitch)(PlugIn.globalComponentList.searchUID("EVESwitch" + Convert.ToInt16(L2IdLampada)));
                            }
                            catch
                            {
                                v.L2Componente = null;
                            }

                            try
                            {
                                v.L2NumeroLampede = Convert.ToInt16(workbook.getText(row, 11));
                            }
                            catch
                            {

                                v.L2NumeroLampede = 1;
                            }

                            try
                            {
                                v.L2ConsumoLampade = Convert.ToInt16(workbook.getText(row, 12));
                            }
                            catch
                            {
                                v.L2ConsumoLampade = 0;
                            }



                            // N1

                            string N1IdLampada = workbook.getText(row, 13);

                            try
                            {
                                // Same lookup and fallbacks as L1, applied to the N1 columns.
                                v.N1Componente = (Logic.Components.EVE.EVESwitch)(PlugIn.globalComponentList.searchUID("EVESwitch" + Convert.ToInt16(N1IdLampada)));
                            }
                            catch
                            {
                                v.N1Componente = null;
                            }

                            try
                            {
                                v.N1NumeroLampede = Convert.ToInt16(workbook.getText(row, 14));
                            }
                            catch
                            {
                                v.N1NumeroLampede = 1;
                            }

                            try
                            {
                                v.N1ConsumoLampade = Convert.ToInt16(workbook.getText(row, 15));
                            }
                            catch
                            {
                                v.N1ConsumoLampade = 0;
                            }


                   
                            // N2

                            string N2IdLampada = workbook.getText(row, 16);

                            try
                            {
                                // Same lookup and fallbacks as L1, applied to the N2 columns.
                                v.N2Componente = (Logic.Components.EVE.EVESwitch)(PlugIn.globalComponentList.searchUID("EVESwitch" + Convert.ToInt16(N2IdLampada)));
                            }
                            catch 
                            {
                                v.N2Componente = null;
                            }

                            try
                            {
                                v.N2NumeroLampede = Convert.ToInt16(workbook.getText(row, 17));
                            }
                            catch
                            {
                                v.N2NumeroLampede = 1;
                            }

                            try
                            {
                                v.N2ConsumoLampade = Convert.ToInt16(workbook.getText(row, 18));
                            }
                            catch
                            {
                                v.N2ConsumoLampade = 0;
                            }


                            // Extra

                            string Zona = workbook.getText(row, 19);
                            try
                            {
                                // The zone ID in column 19 resolves to "EVEInfo" plus its number;
                                // ricalcola uses it to find the area widget.
                                v.Zona = (Logic.Components.EVE.EVEInfo)(PlugIn.globalComponentList.searchUID("EVEInfo" + Convert.ToInt16(Zona)));
                            }
                            catch 
                            {
                                v.Zona = null;
                            }





                            // Every row that gets here joins the current widget, even if none of
                            // its circuits resolved.
                            wf.lightList.Add(v);

                        }

                    }
                    catch (Exception ex)
                    {
                        // Any other error skips only the current row, and the loop goes on.
                        Console.WriteLine("");
                    }

                }

                // The last group is never followed by a change of column-1 text, so it is
                // configured here.
                if (wf != null)

                    wf.configure();

            }



            this.OnInitComplete();

        }







        /// <summary>
        /// Fixed number format with "." as the decimal separator and "," as the group separator,
        /// independent of the machine's culture.
        /// </summary>
        private static readonly System.Globalization.NumberFormatInfo DecimalSeparatorFormat = new System.Globalization.NumberFormatInfo()
        {
            NumberDecimalSeparator = ".",
            NumberGroupSeparator = ","
        };



        /// <summary>Funzione di gestione delle interrogazioni al plugin</summary>

        public override string getData(string parameters)
        {
            // Returns an empty string for any query.
            return "";
        }

    }

}
