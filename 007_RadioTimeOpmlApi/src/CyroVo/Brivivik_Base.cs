/*
 * Assembles the Brivivik control logic at startup from components in the global component list,
 * then listens for bus error messages. When components are ready, startAfterComponentsReady runs
 * once. It turns each artecoraffrescatore component into a Raffrescatore by reading its JSON
 * custom data and looking up its view, Modbus, error and timer parameters. It then builds numbered
 * groups, probe pairs and nine Automatico entries, and starts BrivivikLogic last. The
 * Raffrescatore list is shared by reference with every group and with BrivivikLogic. Afterwards,
 * ModbusRtuSystem error messages arriving on parameter 999999 are passed to every Raffrescatore's
 * checkBusError.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json;

namespace CyroVo
{
    public class Brivivik_Base : EVESuperBase
    {
        /// <summary>
        /// Filled in the order the components are returned. The same list object is handed to each
        /// Gruppo and to BrivivikLogic, and Errors_Change walks it.
        /// </summary>
        List<LogicServer.Plugins.Brivivik.Raffrescatore> raffrescatori = new List<LogicServer.Plugins.Brivivik.Raffrescatore>();
        /// <summary>
        /// Set on the first startAfterComponentsReady call, so any later call returns at once and
        /// nothing is built twice.
        /// </summary>
        private bool alreadyStarted = false;
        /// <summary>
        /// Static, so it is shared by all instances. It is keyed by each unit's parameterID as text
        /// and is recreated when startup runs.
        /// </summary>
        public static Dictionary<string, object> objectsDictionary; 

        /// <summary>
        /// Calls the base first, then overwrites the identity fields.
        /// </summary>
        public override void setComponentInitVar()
        {
            base.setComponentInitVar();
            name = "Brivivik_Base";
            company = "JALROVEX";
            originalUID = "Brivivik_Base";
        }

        /// <summary>
        /// Returns 0 without doing any work; all setup waits for EVEcomponentsReady.
        /// </summary>
        public override int start()
        {
            return 0;
        }

        /// <summary>
        /// Any exception escaping setup is caught here and only its message is printed, so startup
        /// stops partway without a stack trace.
        /// </summary>
        public override void EVEcomponentsReady(object s = null, EventArgs e = null)
        {
            try
            {

                EVEdebug("Cyrovo Started", this);
                startAfterComponentsReady();
            }
            catch (Exception er)
            {
                Console.WriteLine(er.Message);
            }
        }

        bool isMyComponent(Component c)
        {
            return true;
        }

        public override void startAfterComponentsReady()
        {
            if (alreadyStarted)
                return;

            alreadyStarted = true;

            // Raises the process-wide ServicePointManager limit on concurrent connections per host
            // to 100 before any unit is set up.
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;

            objectsDictionary = new Dictionary<string, object>();
            // Each returned component is one unit, and its customData holds JSON naming that
            // unit's parameter IDs.
            List<Component> ls = PlugIn.globalComponentList.findComponentsForSpecificPlugin("artecoraffrescatore");

            foreach (Component c in ls)
            {
                string s = c.customData;

                try
                {
                    // Text that is not valid JSON throws and is logged by the outer catch, which
                    // skips this component. JSON that yields null is skipped silently.
                    dynamic json = JsonConvert.DeserializeObject(s);

                    if (json != null)
                    {
                        //======================================
                        //RAFFRESCATORI
                        LogicServer.Plugins.Brivivik.Raffrescatore r = new LogicServer.Plugins.Brivivik.Raffrescatore();
                        r.baseObject = this;
                        r.mainComponent = (EVEInfo)c;
                        // Dictionary.Add throws on a duplicate parameterID, which sends control to
                        // the outer catch and skips the rest of this unit.
                        objectsDictionary.Add(r.mainComponent.parameterID.ToString(),r);
                        dynamic stuff = JsonConvert.DeserializeObject(r.mainComponent.userData);
                        // Every Modbus and error lookup below appends indirizzo to its key. For
                        // example, indirizzo "3" makes the key "brivivik_raffrescatore_Power3".
                        // The address text must match the suffix used in the parameters' user
                        // data.
                        r.indirizzo = (string)json["indirizzo"];
                        // Each JSON key holds a parameter ID that searchByParameterId resolves and
                        // writes into the matching field by reference.
                        searchByParameterId((string)json["onoff"], ref r.View_On_Off);
                        searchByParameterId((string)json["gruppo"], ref r.View_Gruppo_di_appartenenza);
                        searchByParameterId((string)json["sonda_temperatura"], ref r.Sonda_temperatura);
                        searchByParameterId((string)json["sonda_umidita"], ref r.Sonda_umidita);
                        searchByParameterId((string)json["SetpointTemp"], ref r.View_Setpoint_Temp_Macchina);
                        searchByParameterId((string)json["setpointUmidita"], ref r.View_Setpoint_Umidita_Macchina);
                        searchByParameterId((string)json["manualeAutomatico"], ref r.View_ManualeAutomatico);
                        searchByParameterId((string)json["automatico"], ref r.Automatico_per_timer);
                        searchByParameterId((string)json["automatico_view"], ref r.View_automatico);
                        searchByParameterId((string)json["velocitaVentola"], ref r.View_Velocità_Ventola_Macchina);
                        searchByParameterId((string)json["onoffPompa"], ref r.View_Cool);
                        searchByParameterId((string)json["scaricoAcqua"], ref r.View_Scarico_Acqua);
                        searchByParameterId((string)json["caricoAcqua"], ref r.View_Carico_Acqua);
                        searchByParameterId((string)json["livelloAcqua"], ref r.View_Livello_Acqua);
                        searchByParameterId((string)json["Swing"], ref r.View_Swing);
                        searchByParameterId((string)json["Clean"], ref r.View_Clean);
                        searchByParameterId((string)json["statoVentola"], ref r.View_StatoVentola);
                        searchByParameterId((string)json["statoPompa"], ref r.View_StatoPompa);
                        searchByParameterId((string)json["ultimaoperazionemanuale"], ref r.UltimaOperazioneManuale);
                        searchByParameterId((string)json["velocitaminima"], ref r.VelocitaMinima);
                        searchByParameterId((string)json["velocitamassima"], ref r.VelocitaMassima);
                        searchByParameterId((string)json["disableModbus"], ref r.disableModbus);
                        searchByParameterId((string)json["busError"], ref r.busError);
                        try
                        {
                             // Each lookup takes element [0] of the result, so a missing parameter
                             // throws. The catch then leaves this field and every later one in the
                             // block unset, but the unit is still added to the list and
                             // initialised below.
                             r.modbus_Error_Slow_fill = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Slow_fill" + r.indirizzo)[0];
                             r.modbus_Error_Overflow = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Overflow" + r.indirizzo)[0];
                             r.modbus_Error_Slow_drain = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Slow_drain" + r.indirizzo)[0];
                             r.modbus_Error_Fan = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Fan" + r.indirizzo)[0];
                             r.modbus_Status_Inlet_valve = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Inlet_valve" + r.indirizzo)[0];
                             r.modbus_Status_Drain_valve = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Drain_valve" + r.indirizzo)[0];
                             r.modbus_Status_Water_low = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Water_low" + r.indirizzo)[0];
                             r.modbus_Status_Water_medium = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Water_medium" + r.indirizzo)[0];
                             r.modbus_Status_Water_high = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Water_high" + r.indirizzo)[0];
                             r.modbus_Status_Inlet_temperature = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Inlet_temperature" + r.indirizzo)[0];
                             r.modbus_Status_Address_code = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Address_code" + r.indirizzo)[0];
                             r.modbus_Command_Power = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Power" + r.indirizzo)[0];
                             r.modbus_Command_Cool = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Cool_pump" + r.indirizzo)[0];
                             r.modbus_Command_Inlet_valve = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Inlet_valve" + r.indirizzo)[0];
                             r.modbus_Command_Drain = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Drain" + r.indirizzo)[0];
                             r.modbus_Command_Swing = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Swing" + r.indirizzo)[0];
                             r.modbus_Command_Fun_speed = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_raffrescatore_Fun_speed" + r.indirizzo)[0];
                             // These two are looked up by plugin and UID without the address
                             // suffix, so every unit gets the same two parameters.
                             r.durata_clean = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik", "durata_clean");
                             r.intervallo_clean = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik", "intervallo_clean");


                            // The error parameters follow the same address-suffix rule, e.g.
                            // "brivivik_errore_Fan3" for address "3".
                            r.brivivik_errore_Slow_fill = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_errore_Slow_fill" + r.indirizzo)[0];
                            r.brivivik_errore_Overflow = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_errore_Overflow" + r.indirizzo)[0];
                            r.brivivik_errore_Slow_drain = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_errore_Slow_drain" + r.indirizzo)[0];
                            r.brivivik_errore_Fan = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_errore_Fan" + r.indirizzo)[0];
                            r.brivivik_errore_Sensore_acqua = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_errore_Sensore_acqua" + r.indirizzo)[0];
                            r.brivivik_errore_Comunicazione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_errore_Comunicazione" + r.indirizzo)[0];

                        }
                        catch (Exception e)
                        {
                             EVEdebug("Error checking input parameters on modbus");
                            EVEdebug(e.StackTrace);

                        }

                        // Timer lookups sit outside the inner try. The UID is the season name plus
                        // the address, e.g. "stagione3" and "calendario3" for address "3".
                        r.week_timer_stagione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_timer","stagione"+r.indirizzo);
                        r.week_timer_mezza_stagione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_timer", "mezza_stagione" + r.indirizzo);
                        r.week_calendar = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_timer", "calendario" + r.indirizzo);
                        // Every unit's shell uses parameter ID 999999, the same ID whose changes
                        // Errors_Change handles.
                        r.shell = searchByParameterId(999999);
                        // The unit joins the list before init runs. If init throws, the outer
                        // catch logs it and the unit stays listed.
                        raffrescatori.Add(r);
                        r.init();
                        
                    }
                }
                catch (Exception e)
                {

                    EVEdebug("Error checking input parameters");
                    EVEdebug(e.StackTrace);
                }
            }
            //===================================================================================
            //GRUPPI

            int progressivo = 1;
            List<LogicServer.Plugins.Brivivik.Gruppo> gruppi;
            gruppi = new List<LogicServer.Plugins.Brivivik.Gruppo>();
            while(true)
            {
                // Groups are numbered from 1 and read until the first number with no Impostazioni
                // parameter. For example, with groups 1, 2 and 4 configured, only 1 and 2 are
                // built.
                Logic.Components.EVE.EVEParameter cp = (EVEParameter) PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_"+progressivo, "Impostazioni");

                if(cp != null)
                {
                    
                    LogicServer.Plugins.Brivivik.Gruppo gruppo1;
                    gruppo1 = new LogicServer.Plugins.Brivivik.Gruppo();
                    // Every group field comes from plugin "brivivik_gruppo_N", and the two week
                    // timers come from "brivivik_timer_gruppo_N".
                    gruppo1.OnOff = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "OnOff");
                    gruppo1.TemperaturaZona = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "SetPoint_Temperatura");
                    gruppo1.Setpoint_Umidita = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "SetPoint_Umidita");
                    gruppo1.ManualeAutomatico = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "Manuale_Automatico");
                    gruppo1.Calendario_Stagione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "Calendario_Stagione");
                    gruppo1.Calendario_Mezza_Stagione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "Calendario_Mezza_Stagione");
                    gruppo1.Velocità_Ventola_MacchinaSlider = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "velocita_ventola");
                    gruppo1.Raffreddamento = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "cool");
                    gruppo1.Swing = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "swing");
                    gruppo1.Clean = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_gruppo_" + progressivo, "clean");
                    gruppo1.week_timer_mezza_stagione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_timer_gruppo_" + progressivo, "mezza_stagione");
                    gruppo1.week_timer_stagione = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_timer_gruppo_" + progressivo, "stagione");
                    // The group's number is stored as it is.
                    gruppo1.Gruppo_di_appartenenza = progressivo;
                    // Each group receives the whole list object holding every unit, not a filtered
                    // copy.
                    gruppo1.raffrescatori = raffrescatori;
                    gruppo1.form = cp;
                    gruppo1.baseObject = this;
                    // init runs before the group is added to the list passed to BrivivikLogic.
                    gruppo1.init();
                    gruppi.Add(gruppo1);

                    progressivo++;
                }
                else
                {
                    break;
                }
            }
            //===================================================================================
            //SONDE
            List<GarvoTix.Component> sondeComponent = PlugIn.globalComponentList.findComponentsByUserDataPlugin("brivivik_sonda");
            List<LogicServer.Plugins.Brivivik.Sonda> sonde = new List<LogicServer.Plugins.Brivivik.Sonda>();
            // With no brivivik_sonda result, no probes are built and an empty list is passed on.
            if(sondeComponent != null)
            {
            // Integer division pairs the components, so 5 brivivik_sonda components give 2 probes.
            // Probe i reads sondaU(i+1) and sondaT(i+1) from plugin "brivivik", so the count and
            // the lookups use different plugin names.
            for(int i = 0; i < (sondeComponent.Count/2) ;i++)
            {
                EVEParameter umidita = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik", "sondaU" + (i + 1)); 
                EVEParameter temperatura = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik", "sondaT" + (i + 1));
                // The constructor takes temperature first, then humidity.
                LogicServer.Plugins.Brivivik.Sonda sonda = new LogicServer.Plugins.Brivivik.Sonda(temperatura, umidita);


                sonde.Add(sonda);
            }
            }

            //===================================================================================
            //AUTOMATICI

            List<LogicServer.Plugins.Brivivik.Automatico> automatici = new List<LogicServer.Plugins.Brivivik.Automatico>();
            // Nine entries are built, numbered 0 to 8. Entry N is read from plugin
            // "brivivik_automatico_N".
            for (int i = 0; i < 9; i++)
            {
                LogicServer.Plugins.Brivivik.Automatico automatico = new LogicServer.Plugins.Brivivik.Automatico();
                automatico.On_Off = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_automatico_"+ i, "OnOff");
                automatico.Setpoint_Temperatura = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_automatico_" + i, "SetPointTemperatura");
                automatico.Setpoint_Umidita = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_automatico_" + i, "SetPointUmidita");
                automatico.Velocità_Ventola_relativa = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_automatico_" + i, "Velocita_ventola");
                automatico.Cool = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_automatico_" + i, "Cool");
                automatico.Swing = (EVEParameter)PlugIn.globalComponentList.findComponentsByUserDataPluginAndUID("brivivik_automatico_" + i, "Swing");


                // Each entry is stored in Automatico's static listaAutomatici under its index.
                LogicServer.Plugins.Brivivik.Automatico.listaAutomatici.Add(i, automatico);
            }

            //===================================================================================
            //LOGIC
            LogicServer.Plugins.Brivivik.BrivivikLogic brivivik = new LogicServer.Plugins.Brivivik.BrivivikLogic();
            brivivik.sonde = sonde;
            brivivik.gruppi = gruppi;
            brivivik.automatici = automatici;
            brivivik.raffrescatori = raffrescatori;

            // All collections must be assigned before startLogic runs.
            brivivik.startLogic();

            // The handler is attached only after the logic has started, so changes made before
            // this point are not seen here.
            EVEParameter b = searchByParameterId(999999);
            b.Change += new Component.ChangingHandler(Errors_Change);

            // Reached only when nothing above threw out of the method; otherwise the exception
            // goes to EVEcomponentsReady's catch and this call is skipped.
            OnInitComplete();
        }


        /// <summary>
        /// Receives each change of parameter 999999, whose value is expected to be JSON text with
        /// src, ctx and data fields.
        /// </summary>
        void Errors_Change(Object sender, ComponentChangeEventArgs ca)
        {
            Console.WriteLine(ca._msg.value);


            // Parsing runs outside the try, so a value that is not JSON throws out of this handler
            // to the raiser of the Change event.
            dynamic stuff = JsonConvert.DeserializeObject(ca._msg.value.ToString());



            if (stuff == null)
            {
                return;
            }

            // Only messages whose src is "eve" and whose ctx is "ModbusRtuSystem" go further; all
            // others are ignored after being printed.
            if (stuff.src == "eve")
            {
                Console.WriteLine(stuff.ctx);
                if (stuff.ctx == "ModbusRtuSystem")
                {
                    try
                    {
                        dynamic message = stuff.data;
                        // The data fields are read as strings. They are only echoed to debug
                        // output, except gateway, unit and error, which are passed on.
                        string countRegisters = message.countRegisters;
                        string unit = message.unit;
                        string gateway = message.gateway;
                        string error = message.error;
                        System.Diagnostics.Debug.WriteLine("countRegisters: " + countRegisters);
                        System.Diagnostics.Debug.WriteLine("unit: " + unit);
                        System.Diagnostics.Debug.WriteLine("gateway: " + gateway);
                        System.Diagnostics.Debug.WriteLine("error: " + error);

                        // Every unit receives the same gateway, unit and error. Deciding whether
                        // the message concerns a given unit is left to checkBusError.
                        foreach (LogicServer.Plugins.Brivivik.Raffrescatore entry in raffrescatori)
                        {

                            entry.checkBusError(gateway, unit, error);

                        }
                    }
                    catch (Exception er)
                    {
                        // Any failure while reading the data or inside checkBusError is reduced to
                        // its printed message. Units after the failing one in the list do not
                        // receive this message.
                        Console.WriteLine(er.Message);
                    }
                }
            }
        }




    }
}
