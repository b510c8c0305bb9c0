/*
 * Runs one evaporative cooler unit by turning changes on its view parameters into writes on its
 * modbus_Command_* parameters. init must run after the public parameter fields are assigned. It
 * subscribes change handlers, creates the Velocita, Sonda and Allarme helpers and starts the
 * timers. The set* methods do the actual writes; when they are called with changeFromLogic true
 * they also write the value back to the view and set ignoraProssimoFeedback* flags so that the
 * echoed change is not treated as a user command. A one-minute timer counts minutes spent running
 * in cool mode to start a clean cycle, and it reruns temperature, humidity and water-level
 * handling. The last manual change, either setpoint or speed, decides whether elaboraTemperatura
 * picks the fan speed from the temperature error.
 */
using System;
using GarvoTix;
using Logic.Components.EVE;
using System.ComponentModel.Composition;
using Logic;
using WeekTimer_Plugin;
using LogicServer.Plugins.Brivivik.Classi;
using System.Timers;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;

namespace LogicServer.Plugins.Brivivik
{
    /// <summary>
    /// The public fields are filled in from outside before init. Most optional parameters are
    /// checked for null before they are subscribed. The three modbus_Status_Water_* parameters,
    /// modbus_Command_Power, modbus_Command_Cool and View_On_Off are used without checks, so they
    /// must be assigned.
    /// </summary>
    public class Raffrescatore
    {
        public EVEInfo mainComponent;
        public CyroVo.Brivivik_Base baseObject;
        public EVEParameter View_On_Off;
        public EVEParameter View_Gruppo_di_appartenenza;
        public EVEParameter Sonda_temperatura;
        public EVEParameter Sonda_umidita;
        public EVEParameter UltimaOperazioneManuale;
        public EVEParameter VelocitaMinima;
        public EVEParameter VelocitaMassima;
        public EVEParameter busError;
        public EVEParameter View_Setpoint_Temp_Macchina;
        public EVEParameter View_Setpoint_Umidita_Macchina;
        public EVEParameter View_ManualeAutomatico;
        public EVEParameter Automatico_per_timer;
        public EVEParameter View_automatico;
        public EVEParameter View_Calendario_Mezza_Stagione;
        public EVEParameter View_Velocità_Ventola_Macchina;
        public EVEParameter View_Clean;
        public EVEParameter View_StatoVentola;
        public EVEParameter View_StatoPompa;
        public EVEParameter View_Scarico_Acqua;
        public EVEParameter View_Carico_Acqua;
        public EVEParameter View_Livello_Acqua;
        public EVEParameter View_Swing;
        public EVEParameter View_Cool;
        public EVEParameter week_timer_stagione;
        public EVEParameter week_timer_mezza_stagione;
        public EVEParameter week_calendar;
        /// <summary>
        /// Unit address, compared with unitId in checkBusError and sent as "unit" in the blacklist
        /// commands.
        /// </summary>
        public string indirizzo;
        public EVEParameter modbus_Error_Slow_fill;
        public EVEParameter modbus_Error_Overflow;
        public EVEParameter modbus_Error_Slow_drain;
        public EVEParameter modbus_Error_Fan;
        public EVEParameter modbus_Status_Inlet_valve;
        public EVEParameter modbus_Status_Drain_valve;
        public EVEParameter modbus_Status_Water_low;
        public EVEParameter modbus_Status_Water_medium;
        public EVEParameter modbus_Status_Water_high;
        public EVEParameter modbus_Status_Inlet_temperature;
        public EVEParameter modbus_Status_Address_code;
        public EVEParameter modbus_Command_Power;
        public EVEParameter modbus_Command_Cool;
        public EVEParameter modbus_Command_Inlet_valve;
        public EVEParameter modbus_Command_Drain;
        public EVEParameter modbus_Command_Swing;
        public EVEParameter modbus_Command_Fun_speed;
        public EVEParameter brivivik_errore_Slow_fill;
        public EVEParameter brivivik_errore_Overflow;
        public EVEParameter brivivik_errore_Slow_drain;
        public EVEParameter brivivik_errore_Fan;
        public EVEParameter brivivik_errore_Sensore_acqua;
        public EVEParameter brivivik_errore_Comunicazione;
        public Allarme allarme_Slow_Fill;
        public Allarme allarme_Overflow;
        public Allarme allarme_Slow_drain;
        public Allarme allarme_Fan;
        /// <summary>
        /// Built in init from the temperature and humidity parameters; elaboraTemperatura and
        /// elaboraUmidita read their measured values from it.
        /// </summary>
        Sonda modbus_sonda;
        public EVEParameter durata_clean;
        public EVEParameter intervallo_clean;
        public EVEParameter eerInfo;
        /// <summary>
        /// Fan-speed helper, created in init with the speed command, the speed view and the
        /// fan-state view; speed limits and stop requests go through it.
        /// </summary>
        private Velocita oVelocita;
        /// <summary>
        /// Set by setVelocitaVentola when logic drives the speed, so the next internal or protocol
        /// change on the speed view is skipped and cleared instead of being taken as a manual speed
        /// choice.
        /// </summary>
        private bool ignoraProssimoFeedbackVelocita = false;
        private bool ignoraProssimoFeedbackOnOff = false;
        /// <summary>
        /// Set by setCool just before it writes View_Cool, so Evento_View_Cool_Change consumes the
        /// echo and does not call setCool a second time.
        /// </summary>
        private bool ignoraProssimoFeedbackCool = false;
        private bool ignoraProssimoFeedbackSwing = false;
        /// <summary>
        /// Overwritten with the profile's relative fan speed whenever an automatic profile is
        /// applied through View_automatico or Automatico_per_timer.
        /// </summary>
        public int _velocitaMassima=1000;
        /// <summary>
        /// Minutes counted while both power and cool commands are on; reset to 0 when a clean
        /// starts or stops and when the clean threshold is passed.
        /// </summary>
        private double minuti_di_funzionamento_in_cool = 0;
        private bool cool_counting_started = false;
        private bool umidita_senza_cool = false;
        /// <summary>
        /// Gateway taken from the "gateway" property of mainComponent.userData; it is matched in
        /// checkBusError and sent in the blacklist commands.
        /// </summary>
        private string gatewayId = "";


        /// <summary>
        /// Clean-duration timer: setClean sets its interval from durata_clean in minutes. On elapse
        /// it clears View_Clean, and the change handler Evento_Clean_Change then drops the drain
        /// command and stops this timer.
        /// </summary>
        private System.Timers.Timer minuti_di_clean = new System.Timers.Timer();
        /// <summary>
        /// Ticks every 60 seconds and drives Controllo_minuto_Elapsed.
        /// </summary>
        private System.Timers.Timer controllo_clean = new System.Timers.Timer();
        /// <summary>
        /// Clears busError every 10 seconds; checkBusError restarts it so a fresh error stays
        /// visible for a full interval.
        /// </summary>
        private System.Timers.Timer cancella_errore_bus = new System.Timers.Timer();

        public void init()
        {
            // Velocita is created before anything else because the speed handlers subscribed below
            // call into it, and it needs mainComponent and baseObject assigned right after
            // construction.
            oVelocita = new Velocita(modbus_Command_Fun_speed, View_Velocità_Ventola_Macchina, View_StatoVentola);
            oVelocita.mainComponent = mainComponent;
            oVelocita.baseObject = baseObject;

           
            // Controllo per verificare che i parametri esistano
            try
            {
                // If reading the group as an integer throws, the group parameter is initialised to
                // 1 so later reads succeed.
                int a = View_Gruppo_di_appartenenza.getValueAsInt();
            }
            catch (Exception)
            {
                View_Gruppo_di_appartenenza.updateValue(1);
            }
        
            
            
            baseObject.EVEdebug("Inizializzazione Raffrescatore: [" + mainComponent.parameterID + "] ");

            if (View_ManualeAutomatico != null)
            {
                View_ManualeAutomatico.Change += new GarvoTix.Component.ChangingHandler(Evento_Manuale_Automatico_Change);
            }

            if (View_On_Off != null)
                View_On_Off.Change += new GarvoTix.Component.ChangingHandler(Evento_OnOff_Change);
            if (View_Cool != null)
                View_Cool.Change += new GarvoTix.Component.ChangingHandler(Evento_View_Cool_Change);

           

            if (modbus_Command_Drain != null)
                modbus_Command_Drain.sendIfEqual = true;

            if (Sonda_umidita == null)
            {
                baseObject.EVEdebug("Manca la sonda di umidita' dal raffrescatore " + mainComponent.parameterName);
            }
            else
            {
                Sonda_umidita.Change += new GarvoTix.Component.ChangingHandler(Sonda_umidita_Change);
            }

            // The Sonda is built even when one or both probe parameters are null; the missing
            // probe is only logged.
            modbus_sonda = new Sonda(Sonda_temperatura, Sonda_umidita);

            if (Sonda_temperatura == null)
            {
                baseObject.EVEdebug("Manca la sonda di temperatura dal raffrescatore " + mainComponent.parameterName);
            }
            else
            {
                Sonda_temperatura.Change += new GarvoTix.Component.ChangingHandler(Sonda_temperatura_Change);
            }

            if (View_Velocità_Ventola_Macchina != null) View_Velocità_Ventola_Macchina.Change += new GarvoTix.Component.ChangingHandler(Evento_Velocità_Ventola_Change);
            if (View_Setpoint_Temp_Macchina != null) View_Setpoint_Temp_Macchina.Change += new GarvoTix.Component.ChangingHandler(Evento_Setpoint_Temp_Change);
            if (View_Setpoint_Umidita_Macchina != null) View_Setpoint_Umidita_Macchina.Change += new GarvoTix.Component.ChangingHandler(Evento_Setpoint_Umidità_Change);
            if (Automatico_per_timer != null) Automatico_per_timer.Change += new GarvoTix.Component.ChangingHandler(Evento_Automatico_Change);
            if (View_automatico != null) View_automatico.Change += new GarvoTix.Component.ChangingHandler(Evento_View_automatico_Change);
            if (View_Calendario_Mezza_Stagione != null) View_Calendario_Mezza_Stagione.Change += new GarvoTix.Component.ChangingHandler(Evento_Calendario_Mezza_Stagione_Change);
            if (View_Clean != null) View_Clean.Change += new Component.ChangingHandler(Evento_Clean_Change);
            if (View_Scarico_Acqua != null) View_Scarico_Acqua.Change += new Component.ChangingHandler(Evento_Scarico_Acqua_Change);
            if (View_Carico_Acqua != null) View_Carico_Acqua.Change += new Component.ChangingHandler(Evento_Carico_Acqua_Change);
            if (View_Livello_Acqua != null) View_Livello_Acqua.Change += new Component.ChangingHandler(Evento_Livello_Acqua_Change);
            if (View_Swing != null) View_Swing.Change += new Component.ChangingHandler(Evento_Swing_Change);
            if (modbus_Command_Power != null) modbus_Command_Power.Change += new Component.ChangingHandler(Evento_Modbus_Command_Power_Change);
            if (VelocitaMinima != null) VelocitaMinima.Change += new Component.ChangingHandler(VelocitaMinima_Change);
            if (VelocitaMassima != null) VelocitaMassima.Change += new Component.ChangingHandler(VelocitaMassima_Change);

            // The minute tick also reruns regulation, so temperature and humidity control act at
            // least once a minute even without a setpoint change.
            controllo_clean.Elapsed += new System.Timers.ElapsedEventHandler(Controllo_minuto_Elapsed);
            controllo_clean.Interval = 60000;
            controllo_clean.Start();

            // Each Allarme links a Modbus error input to a brivivik_errore output. The last
            // argument is 15 for the water errors and 1 for the fan error.
            allarme_Slow_Fill = new Allarme(modbus_Error_Slow_fill, brivivik_errore_Slow_fill, 15);
            allarme_Slow_Fill.baseObject = baseObject;
            allarme_Overflow = new Allarme(modbus_Error_Slow_drain, brivivik_errore_Slow_drain, 15);
            allarme_Overflow.baseObject = baseObject;
            allarme_Slow_drain = new Allarme(modbus_Error_Overflow, brivivik_errore_Overflow, 15);
            allarme_Slow_drain.baseObject = baseObject;
            allarme_Fan = new Allarme(modbus_Error_Fan, brivivik_errore_Fan, 1);
            allarme_Fan.baseObject = baseObject;

            // All three level contacts share one handler because the level is derived from the
            // combination of the three bits, not from any single bit.
            modbus_Status_Water_low.Change += new Component.ChangingHandler(Modbus_Status_Water_Change);
            modbus_Status_Water_medium.Change += new Component.ChangingHandler(Modbus_Status_Water_Change);
            modbus_Status_Water_high.Change += new Component.ChangingHandler(Modbus_Status_Water_Change);

            try
            {
                // Any failure in parsing or in the dynamic property access is swallowed, and init
                // carries on with the gateway value it had.
                dynamic jsonUserData = JsonConvert.DeserializeObject(mainComponent.userData);
                gatewayId = jsonUserData.gateway;
            }catch{}

            // The bus-error timer repeats every 10 seconds from the end of init, even before any
            // error has been reported.
            cancella_errore_bus.Interval = 10000;
            cancella_errore_bus.Elapsed += new ElapsedEventHandler(Cancella_errore_bus_Elapsed);
            cancella_errore_bus.Start();

            // disableModbus is a public field declared further down; its handler is attached only
            // if it was assigned before init runs.
            if (disableModbus != null)
            {
                disableModbus.Change += new GarvoTix.Component.ChangingHandler(DisableModbus_Change);
            }
        }

        /// <summary>
        /// Sends a JSON command through the shell parameter to put this unit on or off the
        /// ModbusRtuSystem blacklist for its gateway. True adds the unit and false removes it;
        /// nothing is sent when shell is null.
        /// </summary>
        private void DisableModbus_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (disableModbus.getValueAsBoolean())
            {
                // Example: with gatewayId "gw1" and indirizzo "5", the args object becomes
                // {"gateway":"gw1","unit":"5"} inside the AddUnitToBlackList command.
                string command = "{\"src\":\"logic\",\"ctx\":\"ModbusRtuSystem\",\"data\":{\"cmd\":\"AddUnitToBlackList\",\"args\":{\"gateway\":\""+gatewayId+"\",\"unit\":\""+indirizzo+"\"}}}";
                if (shell != null)
                {
                    shell.updateValue(command);
                }
            }
            else
            {
                string command = "{\"src\":\"logic\",\"ctx\":\"ModbusRtuSystem\",\"data\":{\"cmd\":\"RemoveUnitFromBlackList\",\"args\":{\"gateway\":\"" + gatewayId + "\",\"unit\":\"" + indirizzo + "\"}}}";
                if (shell != null)
                {
                    shell.updateValue(command);
                }
            }
        }

        public EVEParameter disableModbus;
        public EVEParameter shell;

        /// <summary>
        /// Runs on every timer tick, so busError is emptied 10 seconds after the last restart of
        /// the timer.
        /// </summary>
        private void Cancella_errore_bus_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (busError != null)
            {
                busError.updateValue("");
            }
        }

        /// <summary>
        /// A bus error is shown only when both the unit address and the gateway match this unit.
        /// Stopping and restarting the timer resets the countdown: an error at t=0 and another at
        /// t=7 s stays on screen until about t=17 s.
        /// </summary>
        public void checkBusError(string gateway, string unitId, string error)
        {
            if (unitId == indirizzo)
            {
                if (gateway == gatewayId)
                {
                    if (busError != null)
                    {
                        cancella_errore_bus.Stop();
                        busError.updateValue(error);
                        cancella_errore_bus.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the new maximum to Velocita; the limit is applied there, not in this class.
        /// </summary>
        private void VelocitaMassima_Change(object sender, ComponentChangeEventArgs ca)
        {
            oVelocita.setMax(VelocitaMassima.getValueAsInt());
        }

        private void VelocitaMinima_Change(object sender, ComponentChangeEventArgs ca)
        {
            oVelocita.setMin(VelocitaMinima.getValueAsInt());
        }

        /// <summary>
        /// The state stays indefinita until the first setManualeAutomatico; while it is indefinita,
        /// Evento_Manuale_Automatico_Change accepts a change of any type.
        /// </summary>
        enum StatoManualeAutomatico
        {
            indefinita,
            automatico,
            manuale,
        }

        /// <summary>
        /// Assigning this state through its property also writes the power command and the on/off
        /// view.
        /// </summary>
        enum StatoFunzionamento
        {
            indefinito,
            acceso,
            spento
        }

        /// <summary>
        /// Mirrors the mode into UltimaOperazioneManuale: setpoint writes 0 and velocita writes 1.
        /// offManuale writes nothing, and direct writes to the public backing field skip the
        /// mirroring.
        /// </summary>
        private UltimaModificaManuale _ultimaModificaManuale
        {
            get { return ultimaModificaManuale; }
            set { ultimaModificaManuale = value;
            if (UltimaOperazioneManuale != null)
            {
                if (ultimaModificaManuale == UltimaModificaManuale.setpoint) UltimaOperazioneManuale.updateValue(0);
                if (ultimaModificaManuale == UltimaModificaManuale.velocita) UltimaOperazioneManuale.updateValue(1);
            }
            }
        }

        /// <summary>
        /// Starting in velocita mode means elaboraTemperatura returns at once until a setpoint path
        /// switches the mode to setpoint.
        /// </summary>
        public UltimaModificaManuale ultimaModificaManuale = UltimaModificaManuale.velocita;
        StatoManualeAutomatico _statoManualeAutomatico = StatoManualeAutomatico.indefinita;
        StatoFunzionamento _statoFunzionamento = StatoFunzionamento.indefinito;

        public enum UltimaModificaManuale
        {
            setpoint,
            velocita,
            offManuale,
        }

        private StatoManualeAutomatico statoManualeAutomatico
        {
            get
            {
                return _statoManualeAutomatico;
            }
            set
            {
                _statoManualeAutomatico = value;
            }
        }

        /// <summary>
        /// The setter writes power 1 for acceso and 0 for any other state. It updates View_On_Off
        /// only when the view differs, so an already matching view gets no extra change.
        /// </summary>
        private StatoFunzionamento statoFunzionamento
        {
            get
            {
                return _statoFunzionamento;
            }
            set
            {
                _statoFunzionamento = value;

                if (_statoFunzionamento == StatoFunzionamento.acceso)
                {
                    modbus_Command_Power.updateValue(1);
                    if (!View_On_Off.getValueAsBoolean())
                    {
                        View_On_Off.updateValue(1); // 1 = On, 0 = Off
                    }
                }
                else
                {
                    modbus_Command_Power.updateValue(0);
                    if (View_On_Off.getValueAsBoolean())
                    {
                        View_On_Off.updateValue(0); // 1 = On, 0 = Off
                    }
                }
            }
        }

        /// <summary>
        /// The parameters default to null so the minute timer can call this directly. A contact
        /// that throws on read counts as false.
        /// </summary>
        private void Modbus_Status_Water_Change(object sender = null, ComponentChangeEventArgs ca = null)
        {
            bool basso = false;
            try
            {
                basso = modbus_Status_Water_low.getValueAsBoolean();
            }catch{}
            bool medio = false;
            try
            {
                medio = modbus_Status_Water_medium.getValueAsBoolean();
            }
            catch { }
            bool alto = false;
            try
            {
                alto = modbus_Status_Water_high.getValueAsBoolean();
            }
            catch { }

            // With all three contacts open, the level is shown as 0. It is a sensor error only
            // while the cool command is on, because the tank is expected to hold water then.
            if (!alto && !medio && !basso)
            {
                bool isOn = modbus_Command_Cool.getValueAsBoolean();
                if (isOn)
                {
                    View_Livello_Acqua.updateValue(0);
                    brivivik_errore_Sensore_acqua.updateValue(true);
                    return;
                }
                else
                {
                    View_Livello_Acqua.updateValue(0);
                    brivivik_errore_Sensore_acqua.updateValue(false);
                }
            }

            // Valid readings stack from the bottom: low alone is 1, low and medium is 2, and all
            // three is 3. Any other combination raises the sensor error and leaves the shown level
            // unchanged. For example, high and low without medium matches the alto branch below.
            if (alto & medio & basso)
            {
                View_Livello_Acqua.updateValue(3);
                brivivik_errore_Sensore_acqua.updateValue(false);
            }
            else if (!alto & medio & basso)
            {
                View_Livello_Acqua.updateValue(2);
                brivivik_errore_Sensore_acqua.updateValue(false);
            }
            else if (!alto & !medio & basso)
            {
                View_Livello_Acqua.updateValue(1);
                brivivik_errore_Sensore_acqua.updateValue(false);
            }
            else if (alto && (!medio || !basso))
            {
                brivivik_errore_Sensore_acqua.updateValue(true);
            }
            else if (!alto && medio && !basso)
            {
                brivivik_errore_Sensore_acqua.updateValue(true);
            }
        }

        /// <summary>
        /// Applies the automatic profile whose index is the View_automatico value, but only for
        /// internal or protocol sets. The profile's fan speed is not sent; it is stored in
        /// _velocitaMassima.
        /// </summary>
        private void Evento_View_automatico_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter o = (EVEParameter)sender;

            if (ca._msg.changeType == Component.eChangeType.internalSet || ca._msg.changeType == Component.eChangeType.protocolSet)
            {
                Automatico test = Automatico.getAutomatico(o.getValueAsInt());
                bool onoff = test.On_Off.getValueAsBoolean();
                double tempSetpoint = test.Setpoint_Temperatura.getValueAsDouble();
                double umiditaSetpoint = test.Setpoint_Umidita.getValueAsDouble();
                int velocitaVentola = test.Velocità_Ventola_relativa.getValueAsInt();
                _velocitaMassima = velocitaVentola;
                bool swing = test.Swing.getValueAsBoolean();
                bool Cool = test.Cool.getValueAsBoolean();

                umidita_senza_cool = true;

                // setOnOff runs while the previous mode still holds. If that mode was velocita, it
                // powers on at the speed shown in the view. The switch to setpoint mode and the
                // closing elaboraTemperatura then take over.
                setOnOff(onoff, true);
                setSetpointTemperatura(tempSetpoint, true);
                setSetpointUmidita(umiditaSetpoint, true);
                setSwing(swing, true);
                setCool(Cool, true);

                umidita_senza_cool = false;

                _ultimaModificaManuale = UltimaModificaManuale.setpoint;
                

                elaboraTemperatura();
            }
        }

        private void Sonda_umidita_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        private void Sonda_temperatura_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        /// <summary>
        /// Every minute with power and cool both on, the counter grows by one. Example:
        /// intervallo_clean 2 gives a 120-minute threshold, and the strict comparison starts the
        /// clean on the 121st counted minute. Setting View_Clean to 1 starts the clean through its
        /// change handler.
        /// </summary>
        private void Controllo_minuto_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool power = modbus_Command_Power.getValueAsBoolean();
            bool cool = modbus_Command_Cool.getValueAsBoolean();

            if (power & cool)
            {
                minuti_di_funzionamento_in_cool++;
                baseObject.EVEdebug("Minuti per clean: " + minuti_di_funzionamento_in_cool);
                double minuti = intervallo_clean.getValueAsDouble() * 60;
                if (minuti_di_funzionamento_in_cool > minuti)
                {
                    View_Clean.updateValue(1);
                    minuti_di_funzionamento_in_cool = 0;
                }
            }

            elaboraTemperatura();
            // Humidity is regulated only while the cool view is on, matching the check inside
            // elaboraUmidita.
            if (View_Cool.getValueAsBoolean()) {elaboraUmidita();}

        Modbus_Status_Water_Change();
        }

        private void Evento_Modbus_Command_Power_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter o = (EVEParameter)sender;
        }

        /// <summary>
        /// Reacts to every change type. An echo written by setCool is consumed through the flag;
        /// any other change is applied with changeFromLogic false so the view is not written again.
        /// </summary>
        private void Evento_View_Cool_Change(object sender, ComponentChangeEventArgs ca)
        {
            baseObject.EVEdebug("Comando cool ");

            if (ignoraProssimoFeedbackCool)
            {
                baseObject.EVEdebug("Comando cool ignorato");
                ignoraProssimoFeedbackCool = false;
                return;
            }

            EVEParameter o = (EVEParameter)sender;

            setCool(o.getValueAsBoolean(), false);
        }

        private void Minuti_di_clean_Elapsed(object sender, ElapsedEventArgs e)
        {
            View_Clean.updateValue(0);
        }

        /// <summary>
        /// Reruns temperature control only in manual mode, after a setpoint change, and while the
        /// unit is on.
        /// </summary>
        private void Evento_Sonda_Temperatura_Changed(Sonda sender, double value)
        {
           
            if (statoManualeAutomatico == StatoManualeAutomatico.manuale)
            {
                if (_ultimaModificaManuale == UltimaModificaManuale.setpoint)
                {
                    if (View_On_Off.getValueAsBoolean())
                    {
                        elaboraTemperatura();
                    }
                }
            }
        }

        private void Evento_Swing_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        private void Evento_Livello_Acqua_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        private void Evento_Carico_Acqua_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        private void Evento_Scarico_Acqua_Change(object sender, ComponentChangeEventArgs ca)
        {
        }

        /// <summary>
        /// A true value starts the clean without writing the view back, which avoids firing this
        /// handler again. False repeats the stop steps of setClean, also without a view write.
        /// </summary>
        private void Evento_Clean_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter o = (EVEParameter)sender;
            if (o.getValueAsBoolean())
                setClean(true, false);
            else
            {
                modbus_Command_Drain.updateValue(0);
                minuti_di_clean.Stop();
                minuti_di_funzionamento_in_cool = 0;
                baseObject.EVEdebug("Stop Clean manuale at " + mainComponent.parameterName);
            }
        }

        /// <summary>
        /// Only internal and protocol sets count. The flag is cleared whether or not it was set, so
        /// exactly one event is skipped after each logic-driven speed change.
        /// </summary>
        private void Evento_Velocità_Ventola_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca._msg.changeType != Component.eChangeType.internalSet && ca._msg.changeType != Component.eChangeType.protocolSet) return;

            if (!ignoraProssimoFeedbackVelocita)
            {
                EVEParameter o = (EVEParameter)sender;
                int param = o.getValueAsInt();
                setVelocitaVentola(param, false);
            }
            ignoraProssimoFeedbackVelocita = false;
        }

        /// <summary>
        /// Applies the mid-season profile for any change type. Unlike the other profile handlers it
        /// also sends the profile's fan speed, through the logic path that divides it by 10, and it
        /// leaves the manual-change mode as it was.
        /// </summary>
        private void Evento_Calendario_Mezza_Stagione_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter o = (EVEParameter)sender;
            Automatico test = Automatico.getAutomatico(o.getValueAsInt());
            setOnOff(test.On_Off.getValueAsBoolean(), true);
            setSetpointTemperatura(test.Setpoint_Temperatura.getValueAsDouble(), true);
            setSetpointUmidita(test.Setpoint_Umidita.getValueAsDouble(), true);
            setVelocitaVentola(test.Velocità_Ventola_relativa.getValueAsInt(), true);
            setSwing(test.Swing.getValueAsBoolean(), true);
            setCool(test.Cool.getValueAsBoolean(), true);
        }

        /// <summary>
        /// Acts only on protocol sets and only while View_ManualeAutomatico is true. It copies the
        /// timer's profile index into View_automatico and then applies the same profile, but
        /// without the closing elaboraTemperatura call.
        /// </summary>
        private void Evento_Automatico_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca._msg.changeType == Component.eChangeType.protocolSet)
            {
                if (View_ManualeAutomatico.getValueAsBoolean())
                {
                    int val = Automatico_per_timer.getValueAsInt();
                    View_automatico.updateValue(val);

                    EVEParameter o = (EVEParameter)sender;
                    Automatico test = Automatico.getAutomatico(o.getValueAsInt());
                    setOnOff(test.On_Off.getValueAsBoolean(), true);
                    setSetpointTemperatura(test.Setpoint_Temperatura.getValueAsDouble(), true);
                    setSetpointUmidita(test.Setpoint_Umidita.getValueAsDouble(), true);
                    int velocitaVentola = test.Velocità_Ventola_relativa.getValueAsInt();
                    _velocitaMassima = velocitaVentola;
                    setSwing(test.Swing.getValueAsBoolean(), true);
                    setCool(test.Cool.getValueAsBoolean(), true);
                    _ultimaModificaManuale = UltimaModificaManuale.setpoint;

                }
            }
        }

        /// <summary>
        /// The first change is accepted whatever its type, so the stored state gets initialised.
        /// After that, only internal and protocol sets switch the mode.
        /// </summary>
        private void Evento_Manuale_Automatico_Change(object sender, ComponentChangeEventArgs ca)
        {
            EVEParameter o = (EVEParameter)sender;
            if (statoManualeAutomatico != StatoManualeAutomatico.indefinita)
            {
                if (ca._msg.changeType != Component.eChangeType.internalSet && ca._msg.changeType != Component.eChangeType.protocolSet) return;
            }
            setManualeAutomatico(o.getValueAsInt(), false);
        }

        private void Evento_Setpoint_Umidità_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca._msg.changeType != Component.eChangeType.protocolSet && ca._msg.changeType != Component.eChangeType.internalSet) return;
            elaboraUmidita();
        }

        /// <summary>
        /// In manual mode a new temperature setpoint switches control to setpoint mode. The 0
        /// passed here is only logged because changeFromLogic is false; elaboraTemperatura reads
        /// the real setpoint from the view. Exceptions are swallowed.
        /// </summary>
        private void Evento_Setpoint_Temp_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca._msg.changeType != Component.eChangeType.protocolSet && ca._msg.changeType != Component.eChangeType.internalSet) return;
            try
            {
                if (statoManualeAutomatico == StatoManualeAutomatico.manuale)
                {
                    _ultimaModificaManuale = UltimaModificaManuale.setpoint;
                    setSetpointTemperatura(0, false);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only protocol sets are handled, so on/off writes made by this class with other change
        /// types do not loop back into setOnOff.
        /// </summary>
        private void Evento_OnOff_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca._msg.changeType == Component.eChangeType.protocolSet)
            {
                try
                {
                    if (!ignoraProssimoFeedbackOnOff)
                    {
                        EVEParameter o = (EVEParameter)sender;
                        baseObject.EVEdebug("[" + mainComponent.parameterName + "] " + o.getValueAsString());
                        setOnOff(o.getValueAsBoolean(), false);
                    }
                    ignoraProssimoFeedbackOnOff = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Hysteresis of ±3 around the humidity setpoint, applied only while View_Cool is on.
        /// Example: with setpoint 60, a reading of 64 gives delta 4 and cool off with the pump
        /// "Ferma". A reading of 56 gives -4 and cool on. A reading of 58 gives -2 and changes
        /// nothing.
        /// </summary>
        private void elaboraUmidita()
        {
            double umidita = modbus_sonda.umidita;
            double umidita_setpoint = View_Setpoint_Umidita_Macchina.getValueAsDouble();

            double umidita_delta = umidita - umidita_setpoint;

            baseObject.EVEdebug("Elabora umidita' R->"+ mainComponent.parameterName + " : "   + umidita_delta);

            if (View_Cool.getValueAsBoolean())
            {
                if (umidita_delta > 3)
                {
                    modbus_Command_Cool.updateValue(false);
                    if (View_StatoPompa != null)
                    {
                        View_StatoPompa.updateValue("Ferma");
                    }
                }
                if (umidita_delta < -3)
                {
                    modbus_Command_Cool.updateValue(true);
                    if (View_StatoPompa != null)
                    {
                        View_StatoPompa.updateValue("Attiva");
                    }
                }
            }

        }

        /// <summary>
        /// Works only in setpoint mode, while the unit is on, and while the probe does not read
        /// -100. The speed step grows with the temperature error above the setpoint. Example: 27.5
        /// against 25 gives delta 2.5 and speed 800, which setVelocitaVentola divides to 80 for
        /// Velocita.
        /// </summary>
        private void elaboraTemperatura()
        {
            if (_ultimaModificaManuale == UltimaModificaManuale.velocita) return;
            if (!View_On_Off.getValueAsBoolean()) return;

            double temperatura = modbus_sonda.temperatura;
            if (temperatura == -100) return;
            double setpoint = View_Setpoint_Temp_Macchina.getValueAsDouble();
            double delta = temperatura - setpoint;

            baseObject.EVEdebug("Elabora temperatura at " + mainComponent.parameterName + ": " + delta);
            if (delta > 3)
            {
                statoFunzionamento = StatoFunzionamento.acceso;
                setVelocitaVentola(1000, true);
                modbus_Command_Power.updateValue(true);
            }
            else if (delta > 2)
            {
                statoFunzionamento = StatoFunzionamento.acceso;
                setVelocitaVentola(800, true);
                modbus_Command_Power.updateValue(true); ;
            }
            else if (delta > 1)
            {
                statoFunzionamento = StatoFunzionamento.acceso;
                setVelocitaVentola(400, true);
                modbus_Command_Power.updateValue(true); ;
            }
            else if (delta > 0)
            {
                statoFunzionamento = StatoFunzionamento.acceso;
                setVelocitaVentola(0, true);
                modbus_Command_Power.updateValue(true); ;
            }

            // An error between -0.5 and 0 inclusive keeps the current state as a dead band. Below
            // -0.5 the unit is powered off and the fan stopped. The acceso state set above stays
            // stored, because that state is not changed here.
            if (delta < (-0.5))
            {
                modbus_Command_Power.updateValue("FALSE");
                oVelocita.fermaVentola();
            }


        }

        /// <summary>
        /// Off sends the power-off command and shows the fan as "Spenta". On either reruns
        /// temperature control in setpoint mode or re-applies the view speed in speed mode;
        /// offManuale takes neither branch. View_On_Off is written only at the end, so
        /// elaboraTemperatura here still sees the previous on/off view.
        /// </summary>
        public void setOnOff(bool param, bool changeFromLogic)
        {
            if (!param)
            {
                modbus_Command_Power.updateValue("FALSE");
                View_StatoVentola.updateValue("Spenta");
            }
            else
            {
                if (_ultimaModificaManuale == UltimaModificaManuale.setpoint)
                {
                    elaboraTemperatura();
                }

                if (_ultimaModificaManuale == UltimaModificaManuale.velocita)
                {
                    modbus_Command_Power.updateValue(true);
                    int velocitaVentola = View_Velocità_Ventola_Macchina.getValueAsInt();
                    // Passing changeFromLogic false keeps the mode on velocita and applies the
                    // view value without dividing it by 10.
                    setVelocitaVentola(velocitaVentola, false);
                }
            }
            if (changeFromLogic)
            {
                View_On_Off.updateValue(param);
            }
        }

        /// <summary>
        /// The view is written only for logic changes; a user change is already in the view.
        /// Regulation then runs only while the unit is on.
        /// </summary>
        public void setSetpointTemperatura(double param, bool changeFromLogic)
        {
            baseObject.EVEdebug("setSetpointTemperatura at " + mainComponent.parameterName + ": " + param);

            if (changeFromLogic) { View_Setpoint_Temp_Macchina.updateValue(param); }
            if (View_On_Off.getValueAsBoolean())
            {
                elaboraTemperatura();
            }
        }

        /// <summary>
        /// Same pattern as the temperature setpoint: the view is written only for logic changes,
        /// and humidity regulation runs only while the unit is on.
        /// </summary>
        public void setSetpointUmidita(double param, bool changeFromLogic)
        {
            baseObject.EVEdebug("setSetpointUmidita at " + mainComponent.parameterName + ": " + param);

            if (changeFromLogic) {View_Setpoint_Umidita_Macchina.updateValue(param);}
            if (View_On_Off.getValueAsBoolean())
            {
                elaboraUmidita();
            }
        }

        /// <summary>
        /// 1 selects automatic mode; any other value, including 0 and negative numbers, selects
        /// manual mode.
        /// </summary>
        public void setManualeAutomatico(int param, bool changeFromLogic)
        {
            baseObject.EVEdebug("setManualeAutomatico at " + mainComponent.parameterName + ": " + param);

            if (changeFromLogic)
            {
                View_ManualeAutomatico.updateValue(param);
            }
            if (param == 1)
            {
                statoManualeAutomatico = StatoManualeAutomatico.automatico;
            }
            else
            {
                statoManualeAutomatico = StatoManualeAutomatico.manuale;
            }
        }

        /// <summary>
        /// Copies the group's week timer and its seasonal automatic profile into this unit's
        /// seasonal timer and Automatico_per_timer, through the WeekTimer plugin.
        /// </summary>
        public void setCalendarioStagione(EVEParameter weekTimerDelGruppo, EVEParameter automaticoDiGruppoStagione)
        {
            WeekTimer_Plugin.WeekTimer.widgetFunction.copyTimers(weekTimerDelGruppo, automaticoDiGruppoStagione, week_timer_stagione, Automatico_per_timer);
        }

        public void setCalendarioMezzaStagione(EVEParameter weekTimerDelGruppo, EVEParameter automaticoDiGruppoMezzaStagione)
        {
            WeekTimer_Plugin.WeekTimer.widgetFunction.copyTimers(weekTimerDelGruppo, automaticoDiGruppoMezzaStagione, week_timer_mezza_stagione, Automatico_per_timer);
        }

        /// <summary>
        /// A manual change switches the mode to velocita, applies the value unchanged only while
        /// the unit is on, and forces the power command on. A logic change skips the on/off check,
        /// uses integer division by 10 (800 becomes 80, 25 becomes 2) and flags the next speed-view
        /// change to be ignored.
        /// </summary>
        public void setVelocitaVentola(int param, bool changeFromLogic)
        {
            if (!changeFromLogic)
            {
                _ultimaModificaManuale = UltimaModificaManuale.velocita;

                if (View_On_Off.getValueAsBoolean())
                {
                        oVelocita.setVelocita(param);

                    if (!modbus_Command_Power.getValueAsBoolean())
                        modbus_Command_Power.updateValue(true);
                }
            }
            if (changeFromLogic)
            {

                oVelocita.setVelocita(param / 10);
                ignoraProssimoFeedbackVelocita = true;
            }
        }

        /// <summary>
        /// The command and the pump text always follow param. For logic changes the ignore flag is
        /// set before the view write so Evento_View_Cool_Change skips the echo.
        /// </summary>
        public void setCool(bool param, bool changeFromLogic)
        {
            baseObject.EVEdebug("setCool at " + mainComponent.parameterName + ": " + param.ToString());

            modbus_Command_Cool.updateValue(param);
            if (View_StatoPompa != null)
            {
                if (param)
                {
                    View_StatoPompa.updateValue("Attiva");
                }
                else
                {
                    View_StatoPompa.updateValue("Ferma");
                }
            }
            if (changeFromLogic)
            {
                ignoraProssimoFeedbackCool = true;
                View_Cool.updateValue(param);


            }
        }

        /// <summary>
        /// The swing view is written back without an ignore flag because its change handler does
        /// nothing.
        /// </summary>
        public void setSwing(bool param, bool changeFromLogic)
        {

            baseObject.EVEdebug("setSwing at " + mainComponent.parameterName + ": " + param.ToString());
            modbus_Command_Swing.updateValue(param);
            if (changeFromLogic)
            {
                View_Swing.updateValue(param);
            }


        }

        /// <summary>
        /// Starting sets the drain command to 1, arms the timer for durata_clean minutes (5 gives
        /// 300000 ms) and resets the cool-minute counter. Stopping clears the drain command, stops
        /// the timer and resets the counter.
        /// </summary>
        public void setClean(bool param, bool changeFromLogic)
        {
            baseObject.EVEdebug("setClean at " + mainComponent.parameterName + ": " + param.ToString());

            if (param)
            {
                baseObject.EVEdebug("Start Clean at " + mainComponent.parameterName + ": " + param.ToString());
                modbus_Command_Drain.updateValue(1);
                double durata = durata_clean.getValueAsDouble();
                minuti_di_clean.Interval = durata * 1000 * 60;
                minuti_di_clean.Elapsed += new ElapsedEventHandler(Minuti_di_clean_Elapsed);
                minuti_di_clean.Start();
                minuti_di_funzionamento_in_cool = 0;
            }
            else
            {
                modbus_Command_Drain.updateValue(0);
                minuti_di_clean.Stop();
                minuti_di_funzionamento_in_cool = 0;
                baseObject.EVEdebug("Stop Clean at " + mainComponent.parameterName + ": " + param.ToString());
            }

            if (changeFromLogic)
            {
                View_Clean.updateValue(param);
            }
        }
    }
}
