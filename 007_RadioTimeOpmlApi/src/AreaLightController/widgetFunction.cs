/*
 * Drives an area's lights, exhaust fans and skylights from sensor, calendar and switch events.
 * configure must run first. It reads the JSON component list and sorts each resolved parameter by
 * tag into rain, daylight, fan, skylight and movement groups. It also sets the countdown timers
 * from configuration strings in seconds and subscribes the handlers. Most light events end in
 * recalc, which publishes the current brightness band and decides from presence, operating mode,
 * the lights timer and the group timer whether attivoLuciInBaseAllaLuminositaPresente switches
 * lights on or off for that band. A validator on each light records every requested value and, in
 * automatic mode, may rewrite it to FALSE; the recorded values are replayed when automatic mode
 * returns or the presence hold ends. Fans and skylights run apart from the lights, on weekly
 * calendars held back by temperature changes, rain and re-arm timers.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix.Objects.Components;
using SQLite;
using Newtonsoft.Json;


namespace AreaLightController
{
    /// <summary>
    /// Widget state and handlers for one area; the public fields are filled in from outside before
    /// configure is called, and a null field simply switches off the feature that uses it.
    /// </summary>
    public class widgetFunction : WidgetBase, IDisposable
    {
        /// <summary>
        /// Exhaust fan switches; any switch whose change is reported through toON/toOFF restarts
        /// countdownTorrini.
        /// </summary>
        SwitchGroup torrini = new SwitchGroup();
        /// <summary>
        /// Skylight switches, opened or closed as a group by the rain handlers, countdownLucernari
        /// and the skylight calendar.
        /// </summary>
        SwitchGroup lucernari = new SwitchGroup();
        /// <summary>
        /// Rain sensor switches; setLucernari reads the group's state to keep the skylights closed
        /// while it is true.
        /// </summary>
        SwitchGroup sensoriPioggia = new SwitchGroup();

        /// <summary>
        /// Declared alongside the sensor lists, but configure sorts components only into the typed
        /// groups and lists, not into this one.
        /// </summary>
        List<EVEParameter> componenti = new List<EVEParameter>();
        /// <summary>
        /// Daylight sensors; each change copies the reading into EVEcrepuscolare, so the latest
        /// reading from any of them is the one used.
        /// </summary>
        List<EVEParameter> sensoriLuce = new List<EVEParameter>();
        /// <summary>
        /// Movement sensors; peopleDetected scans this list and only counts entries whose type is
        /// EVESwitch.
        /// </summary>
        List<EVEParameter> sensoriMovimento = new List<EVEParameter>();

        //Per permettere che i sensori di movimento rimangano accesi un tempo a piacere quando viene attivato
        bool presenzaRilevata = false;
        bool delaySensoriInCorso = false; //questo riborda se il timer dei sensori è in atto o no
        /// <summary>
        /// Presence hold timer: it starts when the last movement sensor goes inactive, and its
        /// interval is releaseTime seconds. Its Elapsed handler stops it, so it fires once per
        /// start.
        /// </summary>
        System.Timers.Timer countdownSensoriPresenza = new System.Timers.Timer();

        /// <summary>
        /// Minimum closed time for the skylights after rain stops. setLucernari uses Enabled as a
        /// "still waiting" flag, so the calendar cannot reopen them while it runs.
        /// </summary>
        System.Timers.Timer countdownLucernari = new System.Timers.Timer();
        /// <summary>
        /// Re-arm delay for the fans, torrini_tempo_riarmo seconds; when it elapses setTorrini
        /// reapplies the fan calendar.
        /// </summary>
        System.Timers.Timer countdownTorrini = new System.Timers.Timer();
        public EVEParameter annuale;
        public EVEParameter settimanale_lucernari;
        public EVEParameter settimanale_luci;
        public EVEParameter settimanale_torrini;
        /// <summary>
        /// Receives the brightness band as an integer 0 to 3; aggiornaStatoCrepuscolareInEVERemote
        /// casts it to EVEByte before writing.
        /// </summary>
        public EVEParameter EVEstatoCrepuscolare;
        /// <summary>
        /// Mirrors the operating mode: ON means automatic. Its Change handler writes back into
        /// stato_Funzionamento.
        /// </summary>
        public EVESwitch EVEstatoAutomatico;
        /// <summary>
        /// When present and false, attivoLuciInBaseAllaLuminositaPresente ignores brightness and
        /// switches lights purely on the event.
        /// </summary>
        public EVESwitch EVEattivazioneCrepuscolare;
        GarvoTix.Objects.Components.WeekCalendar weekCalendarTorrini = null;
        GarvoTix.Objects.Components.WeekCalendar weekCalendarLucernari = null;
        /// <summary>
        /// Current light level that all band decisions use; daylight sensors write it as
        /// "&lt;value&gt; Lux". A reading of -1 counts as 0.
        /// </summary>
        public EVEParameter EVEcrepuscolare;
        /// <summary>
        /// Group number. 0 means no group; a nonzero value n makes recalc ask the group plugin's
        /// timergruppo[n-1].
        /// </summary>
        public EVEByte gruppo;



        public EVEInfo EVEconsumoL1;
        public EVEInfo EVEconsumoL2;
        public EVEInfo EVEconsumoLnotte;
        public EVEInfo EVEtemperaturaTorrini;


        /// <summary>
        /// Not read by any method in this class.
        /// </summary>
        public EVESwitch EVEBloccoSensori;
        #region User_Globals
        #region configurationVariables
        /// <summary>
        /// JSON array of objects whose "UId" string is a parameter id resolved through
        /// baseObject.searchByParameterId.
        /// </summary>
        public string elenco_componenti; // entry
        public string lamps1; //entry
        public string lamps2; //entry
        public string night_lamps; //entry
        /// <summary>
        /// Seconds, converted with Convert.ToInt16 and multiplied by 1000. The same applies to
        /// torrini_tempo_riarmo, manuale and releaseTime, so each must fit in a short and be above
        /// zero for its timer to be set.
        /// </summary>
        public string permanenza_chiusura_lucernari; //entry
        public string torrini_tempo_riarmo; //entry
        public string riarmo_automatico; //entry
        /// <summary>
        /// Seconds before manual mode falls back to automatic; "0" or empty disables the fallback.
        /// </summary>
        public string manuale; //entry
        public string releaseTime; //entry
        public string temperatura_torrini; //entry

        /// <summary>
        /// Brightness thresholds as numeric strings, or "None" to disable one. They are overwritten
        /// from the matching tuners whenever a tuner changes.
        /// </summary>
        public string level1; //entry, unit
        public string level2; //entry, unit
        public string level_night; //entry, unit
        public EVETuner level1Tuner; //entry, unit
        public EVETuner level2Tuner; //entry, unit
        public EVETuner level_nightTuner; //entry, unit

        /// <summary>
        /// When present and comparing equal to false, recalc returns before doing anything.
        /// </summary>
        public EVESwitch componentEnabled;
        /// <summary>
        /// The two day light levels: L2 is the extra level used when it is darker.
        /// </summary>
        public EVESwitch L1; //entry
        public EVESwitch L2; //entry
        /// <summary>
        /// Night lights. night_change forces both to the state of whichever one changed.
        /// </summary>
        public EVESwitch LNotte1; //entry
        public EVESwitch LNotte2; //entry

        /// <summary>
        /// Its boolean value becomes ultimoEventoDaCalendario, which keeps lights on in automatic
        /// mode.
        /// </summary>
        public EVESwitch TimerLuci; //entry
        /// <summary>
        /// Push button. When present, the day lights L1 and L2 are switched on only while it is
        /// true; the night lights ignore it.
        /// </summary>
        public EVESwitch EVEPulsante; //entry
        #endregion
        #endregion

        /// <summary>
        /// Host object used to resolve parameter ids and to write debug messages; it is also passed
        /// as the source of delayed ON calls.
        /// </summary>
        public AreaLightController_Plugin.AreaLightController_Base baseObject;

        #region Constants

        #endregion
        /*********************/
        /*   Events Section  */
        /*********************/
        #region Events
        #region EnumSection
        enum statoLuminosita
        {
            /// <summary>
            /// indefinito is only the starting value of statoLuminositaPrecedente;
            /// getStatoCrepuscolare never returns it. The other four values, 0 to 3, run from
            /// darkest to brightest and are published as numbers.
            /// </summary>
            indefinito = 1000,
            notte = 0,
            livello2 = 1,
            livello1 = 2,
            giorno = 3
        }
        /// <summary>
        /// Automatic lets brightness, presence and calendars switch the lights; manual lets switch
        /// requests through the validator unchanged.
        /// </summary>
        enum statoFunzionamento
        {
            automatico = 0,
            manuale = 1
        }
        #endregion

        //gestione stato di funzionamento
        //è uno stato maschera nel senso che tutti i pulsanti agiscono solo se è lo stato è automatico
        statoFunzionamento _statoFunzionamento = statoFunzionamento.manuale;
        /// <summary>
        /// Setter also mirrors the mode onto EVEstatoAutomatico and stops the manual countdown in
        /// both directions; entering manual mode starts it again when durataManuale is set. The
        /// field is written even if the mirroring throws.
        /// </summary>
        private statoFunzionamento stato_Funzionamento
        {
            // Reads the backing field only; unlike the setter, it has no side effects.
            get { return _statoFunzionamento; }
            set
            {
                try
                {
                    if (EVEstatoAutomatico != null)
                    {
                        if (value == statoFunzionamento.automatico)
                        {
                            EVEstatoAutomatico.ON(null, 0);
                            // se torno all' automatico forzo il refresh dei valori dei componenti luci in modo da riallineare lo stato della le
                            if (L1 != null) L1.updateValue(ultimoCambiamentoRichiesto_L1);
                            if (L2 != null) L2.updateValue(ultimoCambiamentoRichiesto_L2);
                            if (LNotte1 != null) LNotte1.updateValue(ultimoCambiamentoRichiesto_LNotte1);
                            if (LNotte2 != null) LNotte2.updateValue(ultimoCambiamentoRichiesto_LNotte2);
                            countdownManuale.Stop();
                        }
                        else
                        {
                            EVEstatoAutomatico.OFF(null, 0);
                            countdownManuale.Stop();
                            int durata;
                            // This check parses with int.TryParse, while configure sets the
                            // interval with Convert.ToInt16. A non-numeric value therefore never
                            // starts the countdown here.
                            if (int.TryParse(manuale, out durata) && durata > 0) countdownManuale.Start();
                        }
                    }
                }
                catch (Exception e) {
                    System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                    System.Diagnostics.StackFrame sf = st.GetFrame(0);
                    int line = sf.GetFileLineNumber();
                }
                _statoFunzionamento = value;
            }
        }
        /// <summary>
        /// One-shot fallback to automatic mode. Switching to automatic stops it, so its Elapsed
        /// fires once per manual period.
        /// </summary>
        System.Timers.Timer countdownManuale = new System.Timers.Timer();

        /// <summary>
        /// Only the four timers are released; event subscriptions made in configure stay in place.
        /// </summary>
        public void Dispose()
        {
            countdownSensoriPresenza.Dispose();
            countdownLucernari.Dispose();
            countdownTorrini.Dispose();
            countdownManuale.Dispose();
        }
        #region EVEClassEvents



        /// <summary>
        /// Must be called once after the public fields are assigned. Each call adds the handlers
        /// again, so calling it twice doubles every event.
        /// </summary>
        public void configure()
        {
            if (level1Tuner != null) level1Tuner.Change += levelsTuner_Change;
            if (level2Tuner != null) level2Tuner.Change += levelsTuner_Change;
            if (level_nightTuner != null) level_nightTuner.Change += levelsTuner_Change;
            // the levels start from the tuners' present values, not from their parameter ids
            levelsTuner_Change(null, null);
            if (EVEPulsante != null) EVEPulsante.Change += EVEPulsante_Change;

            if (EVEcrepuscolare != null) EVEcrepuscolare.Change += EVEcrepuscolare_Change;
            // Toggling brightness-based activation reuses the light-level handler, so it triggers
            // the same recalc.
            if (EVEattivazioneCrepuscolare != null) EVEattivazioneCrepuscolare.Change += EVEcrepuscolare_Change;
           
            if (TimerLuci != null) TimerLuci.Change += TimerLuci_Change;
            if (gruppo != null)
            {
                gruppo.Change += gruppo_Change;
            }

            if (elenco_componenti != null)
            {
                // The list is parsed dynamically; a component whose UId does not resolve is
                // skipped. A UId that is not numeric makes Convert.ToInt32 throw, which stops
                // configure at this point.
                dynamic attivatori = JsonConvert.DeserializeObject(elenco_componenti);
                if (attivatori != null)
                {
                    // A component can carry several tags and is then added to each matching group;
                    // unknown tags are ignored.
                    foreach (dynamic attivatore in attivatori)
                    {
                        string id = (string)attivatore["UId"];
                        EVEParameter t = baseObject.searchByParameterId(Convert.ToInt32(id));
                        if (t != null)
                        {
                            //*************  Sensori Pioggia ***************
                            if (t.isTagPresent("Rain Sensor"))
                            {
                                sensoriPioggia.Add((EVESwitch)t);
                                sensoriPioggia.toON += sensore_pioggia_changeToOn;
                                sensoriPioggia.toOFF += sensore_pioggia_changeToOff;
                            }
                            //*************  Sensori luce ********************
                            if (t.isTagPresent("Daylight Sensor"))
                            {
                                sensoriLuce.Add(t);
                                t.Change += daylightSensor_Change;
                            }
                            //*************  Torrini aeratori ********************
                            if (t.isTagPresent("Exhaust Fans"))
                            {
                                torrini.Add((EVESwitch)t);
                                torrini.toON += torrini_toON;
                                torrini.toOFF += torrini_toOFF;
                            }
                            //*************  Lucernari ********************
                            if (t.isTagPresent("Skylight"))
                            {
                                lucernari.Add((EVESwitch)t);
                            }
                            //*************  Sensori presenza ********************
                            if (t.isTagPresent("Movement Sensor"))
                            {
                                sensoriMovimento.Add(t);
                                t.Change += sensoriMovimento_Change;
                            }
                        }
                    }
                }
            }
            try
            {
                // Example: releaseTime "120" gives 120000 ms. A value of "0" or null gives 0,
                // which System.Timers.Timer rejects. Control then goes to the catch, and Elapsed
                // is never subscribed.
                countdownSensoriPresenza.Interval = Convert.ToInt16(releaseTime) * 1000;
                countdownSensoriPresenza.Elapsed += countdownSensori_Elapsed;
            }
            catch (Exception e)
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                System.Diagnostics.StackFrame sf = st.GetFrame(0);
                int line = sf.GetFileLineNumber();
                baseObject.EVEdebug("Delay presenza sensori mancante");
            }

            try
            {
                // Same rule as above. If this fails, countdownTorrini has no Elapsed handler, so
                // fans wait on no re-arm.
                countdownTorrini.Interval = Convert.ToInt16(torrini_tempo_riarmo) * 1000;
                countdownTorrini.Elapsed += countdownTorrini_Elapsed;
            }
            catch (Exception e)
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                System.Diagnostics.StackFrame sf = st.GetFrame(0);
                int line = sf.GetFileLineNumber();
                baseObject.EVEdebug("Delay torrini mancante");
            }

            try
            {
                // Same rule as above. If this fails, skylights closed by rain are not reopened by
                // the timer.
                countdownLucernari.Interval = Convert.ToInt16(permanenza_chiusura_lucernari) * 1000;
                countdownLucernari.Elapsed += countdownLucernari_Elapsed;
            }
            catch (Exception e)
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                System.Diagnostics.StackFrame sf = st.GetFrame(0);
                int line = sf.GetFileLineNumber();
                baseObject.EVEdebug("Permanenza chiusura lucernari mancante");
            }
            try
            {
                // A manual timeout of "0" or empty leaves countdownManuale with its default
                // interval and it is never started; when it elapses, automatic mode returns.
                if ((manuale != "0") && (manuale != "")) countdownManuale.Interval = Convert.ToInt16(manuale) * 1000;
                countdownManuale.Elapsed += countdownManuale_Elapsed;
            }
            catch (Exception e)
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                System.Diagnostics.StackFrame sf = st.GetFrame(0);
                int line = sf.GetFileLineNumber();
                baseObject.EVEdebug("Delay manuale/automatico mancante");
            }

            if (EVEtemperaturaTorrini != null) EVEtemperaturaTorrini.Change += EVEtemperaturaTorrini_Change;

            if (settimanale_torrini != null)
            {
                // Kept as a field because the fan timers and setTorrini read it on each tick. A
                // null settimanale_torrini leaves it null.
                weekCalendarTorrini = new GarvoTix.Objects.Components.WeekCalendar(settimanale_torrini);
                settimanale_torrini.Change += weekCalendarTorrini_hourValue;
            }
            if (settimanale_lucernari != null)
            {
                weekCalendarLucernari = new GarvoTix.Objects.Components.WeekCalendar(settimanale_lucernari);
                settimanale_lucernari.Change += weekCalendarLucernari_hourValue;
            }
            // The lights' weekly calendar is not stored; its handler only logs the state and
            // recalculates.
            if (settimanale_luci != null) settimanale_luci.Change += weekCalendar_hourValue;
            if (annuale != null) annuale.Change += yearCalendar_hourValue;
            if (L1 != null) L1.Change += level1Change;
            if (L2 != null) L2.Change += level2Change;
            if (LNotte1 != null) LNotte1.Change += night_change;
            if (LNotte2 != null) LNotte2.Change += night_change;
            // The validator runs on every value change of each light and may rewrite the value
            // before it is applied.
            if (L1 != null) L1.validateChangeAdd(checkValidityLightsOn);
            if (L2 != null) L2.validateChangeAdd(checkValidityLightsOn);
            if (LNotte1 != null) LNotte1.validateChangeAdd(checkValidityLightsOn);
            if (LNotte2 != null) LNotte2.validateChangeAdd(checkValidityLightsOn);

            // Set before EVEstatoAutomatico_Change is subscribed, so the ON that the setter issues
            // is not handled as a user change.
            stato_Funzionamento = statoFunzionamento.automatico;
            if (EVEstatoAutomatico != null) EVEstatoAutomatico.Change += EVEstatoAutomatico_Change;
        }

        private void EVEPulsante_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Pressing or releasing the button only triggers a recalculation; the button's state
            // is read inside the switching logic.
            recalc();
        }

        /// <summary>
        /// Copies the three tuner values into the threshold strings that getStatoCrepuscolare
        /// parses. Any exception, including a null EVEcrepuscolare, is swallowed, and then no
        /// recalculation happens.
        /// </summary>
        private void levelsTuner_Change(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                if (level1Tuner != null) level1 = level1Tuner.getValueAsString();
                if (level2Tuner != null) level2 = level2Tuner.getValueAsString();
                if (level_nightTuner != null) level_night = level_nightTuner.getValueAsString();
                Console.WriteLine("Area light changed: " + level1 + "  " + level2 + "  " + level_night);
                // Recalculation waits until the light level has a previous value, so setting the
                // levels in configure does not switch lights.
                if (EVEcrepuscolare.previousValue != null)
                    recalc();
            }
            catch { }
        }
        /***********************/
        /* Gruppi Section      */
        /***********************/

        private void gruppo_Change(object sender, ComponentChangeEventArgs ca)
        {
        }



        /// <summary>
        /// External control of the mode switch; the setter then mirrors the value back onto the
        /// same switch and manages countdownManuale.
        /// </summary>
        private void EVEstatoAutomatico_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (EVEstatoAutomatico.isActive())
            {
                stato_Funzionamento = statoFunzionamento.automatico;
            }
            else
            {
                stato_Funzionamento = statoFunzionamento.manuale;
            }
        }

        private void TimerLuci_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Only stored; recalc reads it in automatic mode when no presence is detected.
            ultimoEventoDaCalendario = TimerLuci.getValueAsBoolean();
            recalc();
        }


        
        /// <summary>
        /// Switches lights for the current band. eventoOn true means the lights should be lit for
        /// the band, and false means the area is idle. The band computed here becomes
        /// statoLuminositaPrecedente, which gives the next call its 10% hysteresis margin.
        /// </summary>
        public void attivoLuciInBaseAllaLuminositaPresente(bool eventoOn)
        {
            statoLuminosita _statoCrepuscolare = getStatoCrepuscolare();
            statoLuminositaPrecedente = _statoCrepuscolare;

            // With EVEattivazioneCrepuscolare null, brightness is always taken into account; only
            // an explicit false skips it.
            if (EVEattivazioneCrepuscolare != null)
            {
                if (EVEattivazioneCrepuscolare.getValueAsBoolean() == false)
                { //se la funzionalità sull'uso della luminosità presente è stato disattivato accendo le luci
                    //luci alla massima intensità
                    if (eventoOn)
                    {
                            //devo accendere almeno una luce?
                            bool toOn = false;
                            if (L1 != null) if (L1.isActive() == false) toOn = true;
                            if (L2 != null) if (L2.isActive() == false) toOn = true;
                            if (LNotte1 != null) if (LNotte1.isActive() == false) toOn = true;
                            if (LNotte2 != null) if (LNotte2.isActive() == false) toOn = true;

                            // The night lights are switched off first and then started again in
                            // the staggered sequence below, because they now read as inactive.
                            if (toOn)
                            {
                                //spengo sempre le luci speciali
                                if (LNotte1 != null) LNotte1.OFF(null, 0);
                                if (LNotte2 != null) LNotte2.OFF(null, 0);

                                // Lights start one after another. Example with all four off and
                                // the button pressed: L1 at 3000, L2 at 6000, LNotte1 at 9000,
                                // LNotte2 at 12000. The delay still grows when the button blocks a
                                // day light.
                                int delay = 3000;
                                if (L1 != null)
                                {
                                    if (L1.isActive() == false)
                                    {
                                        if (EVEPulsante != null)
                                        {
                                            if (EVEPulsante.getValueAsBoolean()) L1.ON(baseObject, delay);
                                        }
                                        else
                                        {
                                            L1.ON(baseObject, delay);
                                        }
                                        delay += 3000;
                                    }
                                }
                                if (L2 != null)
                                {
                                    if (L2.isActive() == false)
                                    {
                                        if (EVEPulsante != null)
                                        {
                                            if (EVEPulsante.getValueAsBoolean()) L2.ON(baseObject, delay);
                                        }
                                        else
                                        {
                                            L2.ON(baseObject, delay);
                                        }

                                        delay += 3000;
                                    }
                                }
                                if (LNotte1 != null)
                                {
                                    if (LNotte1.isActive() == false)
                                    {
                                        LNotte1.ON(baseObject, delay);

                                        delay += 3000;
                                    }
                                }
                                if (LNotte2 != null)
                                {
                                    if (LNotte2.isActive() == false)
                                    {
                                        LNotte2.ON(baseObject, delay);
                                    }
                                }

                            }

                        }
                        else
                        {//Se sono nel caso di eventoOn = false e attivazione_crepuscolare = OFF non considero la luminosità e spengo tutto
                            if (L1 != null) L1.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);
                        }
                        // Returning here keeps the brightness bands from also acting on the same
                        // event.
                        return;
                    }
                }

                if (eventoOn)
                {
                    switch (_statoCrepuscolare)
                    {
                        // Medium darkness: night lights off and both day levels on, L1 at 3000 and
                        // L2 at 6000, if either of them is off.
                        case statoLuminosita.livello2:
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);
                            if (L1 != null || L2 != null)
                            {
                                if ((L1 != null && L1.isActive() == false) || (L2 != null && L2.isActive() == false))
                                {
                                    if (EVEPulsante != null) //per ora funziona solo se agisce il pulsante, se si accende la luce da impianto per errore non la spengo 
                                    {
                                        if (EVEPulsante.getValueAsBoolean())
                                        {
                                            if (L1 != null) L1.ON(baseObject, 3000);
                                            if (L2 != null) L2.ON(baseObject, 6000);
                                        }
                                    }
                                    else
                                    {
                                        if (L1 != null) L1.ON(baseObject, 3000);
                                        if (L2 != null) L2.ON(baseObject, 6000);
                                    }
                                }
                            }
                            break;
                        // Brighter band: only L1 stays on, and it is switched immediately rather
                        // than staggered.
                        case statoLuminosita.livello1:
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (EVEPulsante != null)
                            {
                                if (EVEPulsante.getValueAsBoolean()) if (L1 != null) L1.ON(null, 0);

                            }
                            else
                            {
                                if (L1 != null) L1.ON(null, 0);
                            }
                            break;
                        // Night with an event: all four lights are started from delay 5000. With a
                        // button present, the sequence always runs, so the night lights are
                        // re-sent ON even if every light is already lit.
                        case statoLuminosita.notte:
                            bool toOn = false;
                            if (L1 != null) if (L1.isActive() == false) toOn = true;
                            if (L2 != null) if (L2.isActive() == false) toOn = true;
                            if (EVEPulsante == null)
                            {
                                if (LNotte1 != null) if (LNotte1.isActive() == false) toOn = true;
                                if (LNotte2 != null) if (LNotte2.isActive() == false) toOn = true;
                            }
                            else
                            {
                                //sempre attivi indipendentemente dal valore del pulsante
                                toOn = true;
                            }

                                if (toOn)
                            {
                                int delay = 5000;
                                if (L1 != null)
                                {
                                    if (L1.isActive() == false)
                                    {
                                        if (EVEPulsante != null)
                                        {
                                            if (EVEPulsante.getValueAsBoolean())
                                            {
                                                L1.ON(baseObject, delay);
                                            }
                                        }
                                        else
                                        {
                                            L1.ON(baseObject, delay);
                                        }
                                        delay += 3000;
                                    }
                                }
                                if (L2 != null)
                                {
                                    if (L2.isActive() == false)
                                    {
                                        if (EVEPulsante != null)
                                        {
                                            if (EVEPulsante.getValueAsBoolean())
                                            {
                                                L2.ON(baseObject, delay);
                                            }
                                        }
                                        else
                                        {
                                            L2.ON(baseObject, delay);
                                        }
                                        delay += 3000;
                                    }
                                }
                                if (LNotte1 != null)
                                {
                                    if (LNotte1.isActive() == false)
                                    {
                                        LNotte1.ON(baseObject, delay);
                                        delay += 3000;
                                    }
                                }
                                if (LNotte2 != null)
                                {
                                    if (LNotte2.isActive() == false)
                                    {
                                        LNotte2.ON(baseObject, delay);
                                    }
                                }
                            }
                            break;
                        // Daylight: every light is switched off even when an event asks for them.
                        case statoLuminosita.giorno:
                            if (L1 != null) L1.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);

                            break;
                    }

                }
                else
                {//spegni tutto
                    // With no event, only the night band lights anything, and then only the night
                    // lights.
                    switch (_statoCrepuscolare)
                    {
                        case statoLuminosita.livello2:
                            if (L1 != null) L1.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);
                            break;
                        case statoLuminosita.livello1:
                            if (L1 != null) L1.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);
                            break;
                        case statoLuminosita.notte:
                            if (L1 != null) L1.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (LNotte1 != null) LNotte1.ON(null, 0);
                            if (LNotte2 != null) LNotte2.ON(null, 0);
                            break;
                        case statoLuminosita.giorno:
                            if (L1 != null) L1.OFF(null, 0);
                            if (L2 != null) L2.OFF(null, 0);
                            if (LNotte1 != null) LNotte1.OFF(null, 0);
                            if (LNotte2 != null) LNotte2.OFF(null, 0);

                            break;
                    }
                }

            
        }

        /// <summary>
        /// Last value each light was asked to take, "TRUE"/"FALSE" as strings. It is recorded by
        /// the validator before any rewrite and replayed by the mode setter and the presence hold
        /// timer.
        /// </summary>
        string ultimoCambiamentoRichiesto_L1 = "FALSE";
        string ultimoCambiamentoRichiesto_L2 = "FALSE";
        string ultimoCambiamentoRichiesto_LNotte1 = "FALSE";
        string ultimoCambiamentoRichiesto_LNotte2 = "FALSE";
        /// <summary>
        /// Always returns true; the value it lets through is what it controls. In manual mode, or
        /// for a FALSE request, the value passes unchanged. In automatic mode, livello1 turns an L2
        /// request into FALSE, giorno turns every request into FALSE, and other bands pass it
        /// unchanged.
        /// </summary>
        public Boolean checkValidityLightsOn(GarvoTix.Component c, ref object value)
        {
            // Recorded before the checks below, so the original request survives even when the
            // applied value is rewritten.
            if (c == L1) ultimoCambiamentoRichiesto_L1 = (dynamic)value;
            if (c == L2) ultimoCambiamentoRichiesto_L2 = (dynamic)value;
            if (c == LNotte1) ultimoCambiamentoRichiesto_LNotte1 = (dynamic)value;
            if (c == LNotte2) ultimoCambiamentoRichiesto_LNotte2 = (dynamic)value;

            if ((dynamic)value == "FALSE" || stato_Funzionamento == statoFunzionamento.manuale)
            {
                if (c == L1) return true;
                if (c == L2) return true;
                if (c == LNotte1) return true;
                if (c == LNotte2) return true;
            }

            if (stato_Funzionamento == statoFunzionamento.automatico)
            {
                // An exception from getStatoCrepuscolare, for example before a light level exists,
                // is not caught here and leaves the validator.
                statoLuminosita luminosita = getStatoCrepuscolare();
                switch (luminosita)
                {
                    case statoLuminosita.livello2:
                        if (c == L1) return true;
                        if (c == L2) return true;
                        if (c == LNotte1) return true;
                        if (c == LNotte2) return true;
                        break;
                    case statoLuminosita.livello1:
                        if (c == L1) return true;
                        if (c == L2) { value = "FALSE"; return true; }
                        if (c == LNotte1) return true;
                        if (c == LNotte2) return true;
                        break;
                    case statoLuminosita.notte:
                        if (c == L1) return true;
                        if (c == L2) return true;
                        if (c == LNotte1) return true;
                        if (c == LNotte2) return true;
                        break;
                    case statoLuminosita.giorno:
                        if (c == L1) { value = "FALSE"; return true; }
                        if (c == L2) { value = "FALSE"; return true; }
                        if (c == LNotte1) { value = "FALSE"; return true; }
                        if (c == LNotte2) { value = "FALSE"; return true; }

                        break;
                }
            }
            return true;
        }




        /***********************/
        /* Torrini aeratori    */
        /***********************/
        private void torrini_toOFF(object sender, EventArgs e)
        {
            countdownTorrini.Stop();
            countdownTorrini.Start();
        }
        private void torrini_toON(object sender, EventArgs e)
        {
            countdownTorrini.Stop();
            countdownTorrini.Start();

        }
        /***********************/
        /* Temperatura esterna torrini */
        /***********************/
        private void EVEtemperaturaTorrini_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Any temperature change turns the fans off and arms the re-arm delay; the calendar
            // decides again when it elapses.
            countdownTorrini.Start();
            torrini.OFF();
        }
        private void countdownTorrini_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            countdownTorrini.Stop();
            setTorrini();
        }
        private void setTorrini()
        {
            countdownTorrini.Stop();
            // weekCalendarTorrini must exist here. It is created in configure only when
            // settimanale_torrini is set.
            Boolean state = weekCalendarTorrini.getState(DateTime.Now);
            if (state)
            {
                torrini.ON();
            }
            else
            {
                torrini.OFF();
            }
        }


        /***********************/
        /* Sensori di pioggia  */
        /***********************/
        private void sensore_pioggia_changeToOn(object sender, EventArgs e)
        {
            // Rain closes the skylights at once and cancels a pending reopen.
            countdownLucernari.Stop();
            lucernari.OFF();
        }
        private void sensore_pioggia_changeToOff(object sender, EventArgs e)
        {
            // When rain stops, the skylights stay closed for permanenza_chiusura_lucernari seconds
            // before the calendar is applied.
            countdownLucernari.Stop();
            countdownLucernari.Start();
        }
        /***********************/
        /* Lucernari Section   */
        /***********************/
        private void countdownLucernari_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // After the minimum closed time, the calendar decides open or closed, without checking
            // the rain group again.
            countdownLucernari.Stop();
            Boolean state = weekCalendarLucernari.getState(DateTime.Now);
            if (state)
            {
                lucernari.ON();

            }
            else
            {
                lucernari.OFF();
            }

        }
        /// <summary>
        /// Runs on calendar changes. An open slot opens the skylights only with no rain and no
        /// closing countdown, and a closed slot does not close them here.
        /// </summary>
        private void setLucernari()
        {
            Boolean state = weekCalendarLucernari.getState(DateTime.Now);
            try
            {
                if (sensoriPioggia.state)
                {
                    lucernari.OFF();
                }
                else
                {
                    //attivo i lucernari se è in automatico e il calendario dice che devono stare aperti
                    if (state && !countdownLucernari.Enabled) //countdownLucernari.Enable permette di rispettare il periodo minimo di atto di chiusura oltre il timer apertura/chiusura
                    {
                        lucernari.ON();
                    }
                }
            }
            catch (Exception e) { Console.WriteLine(e.Message); }

        }
        private void weekCalendarLucernari_hourValue(object sender, ComponentChangeEventArgs ca)
        {
            setLucernari();
        }
        /***********************/
        /* EVENTI SENSORI      */
        /***********************/
        /***********************/
        /* Meteo*/
        /***********************/
        private void sensore_pioggia_change(object sender, ComponentChangeEventArgs ca)
        {

        }
        /// <summary>
        /// Skips while previousValue is null, so the first level received does not trigger a
        /// recalculation.
        /// </summary>
        private void EVEcrepuscolare_Change(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                if (EVEcrepuscolare.previousValue != null)
                {
                    float livelloLuce = EVEcrepuscolare.getValueAsFloat();
                    Console.WriteLine(Convert.ToDouble(livelloLuce));
                    recalc();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
                System.Diagnostics.StackFrame sf = st.GetFrame(0);
                int line = sf.GetFileLineNumber();
            }
        }

        /// <summary>
        /// Ends a manual period. Setting automatic replays the recorded light requests, and recalc
        /// then applies the current rules.
        /// </summary>
        private void countdownManuale_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            stato_Funzionamento = statoFunzionamento.automatico;
            recalc();
        }

        /// <summary>
        /// Whichever night light changed, both are forced to its state. A physical change also puts
        /// the controller in manual mode before recalculating.
        /// </summary>
        private void night_change(object sender, ComponentChangeEventArgs ca)
        {
            Logic.Components.EVE.EVESwitch night = (Logic.Components.EVE.EVESwitch)sender;
            //Se è attiva deve accendere le due luci 
            if (night.isActive())
            {
                LNotte1.ON(null, 0);
                LNotte2.ON(null, 0);
            }
            else
            {
                LNotte1.OFF(null, 0);
                LNotte2.OFF(null, 0);
            }
            Console.WriteLine("Notturna");
            Console.WriteLine(night.parameterName);
            // Only physical operation counts as a user override; changes made by this code keep
            // the current mode.
            if (night.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.physical)
            {
                stato_Funzionamento = statoFunzionamento.manuale;
            }
            recalc();
        }
        //Level 1
        private void level1Change(object sender, ComponentChangeEventArgs ca)
        {
            Logic.Components.EVE.EVESwitch level1 = (Logic.Components.EVE.EVESwitch)sender;
            Console.WriteLine("Level1");
            // spengo o accendo in base alle condizioni crepuscolari
            if (level1.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.physical)
            {
                stato_Funzionamento = statoFunzionamento.manuale;
            }

            recalc();
        }
        //Level 2
        private void level2Change(object sender, ComponentChangeEventArgs ca)
        {
            Logic.Components.EVE.EVESwitch level2 = (Logic.Components.EVE.EVESwitch)sender;
            Console.WriteLine("Level2");
            // spengo o accendo in base alle condizioni crepuscolari
            if (level2.isActive())
                L2.ON(); else L2.OFF();
            Console.WriteLine(level2.parameterName);
            if (level2.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.physical)
            {
                stato_Funzionamento = statoFunzionamento.manuale;
            }
            recalc();
        }



        /// <summary>
        /// A reading of "-1" is ignored, so the previous level stays in EVEcrepuscolare.
        /// </summary>
        private void daylightSensor_Change(object sender, ComponentChangeEventArgs ca)
        {
            Logic.Components.EVE.EVETuner daylightSensor = (Logic.Components.EVE.EVETuner)sender;

            if (daylightSensor.getValueAsString() != "-1") EVEcrepuscolare.updateValue(daylightSensor.getValueAsString() + " Lux");
        }

        /// <summary>
        /// End of the presence hold: the flag clears, each light gets back its last requested value
        /// through the validator, and recalc decides with presence gone.
        /// </summary>
        private void countdownSensori_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            delaySensoriInCorso = false;
            countdownSensoriPresenza.Stop();
            if (L1 != null) L1.updateValue(ultimoCambiamentoRichiesto_L1);
            if (L2 != null) L2.updateValue(ultimoCambiamentoRichiesto_L2);
            if (LNotte1 != null) LNotte1.updateValue(ultimoCambiamentoRichiesto_LNotte1);
            if (LNotte2 != null) LNotte2.updateValue(ultimoCambiamentoRichiesto_LNotte2);
            recalc();
        }

        /// <summary>
        /// Any active sensor cancels a running hold and switches all lights on directly. Going
        /// inactive starts the hold only when no sensor is still active, and until it elapses
        /// recalc still treats the area as occupied.
        /// </summary>
        private void sensoriMovimento_Change(object sender, ComponentChangeEventArgs ca)
        {
            Logic.Components.EVE.EVESwitch s = (Logic.Components.EVE.EVESwitch)sender;
            if (s.isActive())
            {
                presenzaRilevata = true;
                delaySensoriInCorso = false;
                countdownSensoriPresenza.Stop();
                if (L1 != null) L1.ON();
                if (L2 != null) L2.ON();
                if (LNotte1 != null) LNotte1.ON();
                if (LNotte2 != null) LNotte2.ON();
            }
            else
            {
                if (peopleDetected() == false)
                {
                    presenzaRilevata = false;
                    delaySensoriInCorso = true;
                    countdownSensoriPresenza.Start();
                }
            }
            recalc();
        }
        /***********************/
        /* Calendario Section  */
        /***********************/
        private void weekCalendarTorrini_hourValue(object sender, ComponentChangeEventArgs ca)
        {
            GarvoTix.Objects.Components.WeekCalendar weekCalendar = weekCalendarTorrini;
            Boolean state = weekCalendar.getState(DateTime.Now);
            if (state)
            {
                torrini.ON();
            }
        }
        /// <summary>
        /// Builds a calendar from the changed parameter only to log its state; recalc does not read
        /// the weekly state.
        /// </summary>
        private void weekCalendar_hourValue(object sender, ComponentChangeEventArgs ca)
        {
            GarvoTix.Objects.Components.WeekCalendar weekCalendar = new GarvoTix.Objects.Components.WeekCalendar((EVEParameter)sender);
            Console.WriteLine(weekCalendar.getState(DateTime.Now).ToString());
            recalc();
        }
        /// <summary>
        /// Logs the yearly value and recalculates; the value itself does not enter any decision
        /// shown here.
        /// </summary>
        private void yearCalendar_hourValue(object sender, ComponentChangeEventArgs ca)
        {
            string state = annuale.getValueAsString();
            Console.WriteLine(state);
            recalc();
        }


        /***********************/
        /* Utility Section     */
        /***********************/
        private Boolean checkAttivazioneTimer()
        {
            bool r = false;
            try
            {
                int val_gruppo = gruppo.getValueAsInt();
                if (val_gruppo != 0)
                {
                    groupZenbeto_Plugin.groupZenbeto_Base g = (groupZenbeto_Plugin.groupZenbeto_Base)PlugIn.globalComponentList.searchOriginalUID(typeof(groupZenbeto_Plugin.groupZenbeto_Base).Name);
                    foreach (groupZenbeto.widgetFunction gw in g.widgets)
                    {
                        Logic.Components.EVE.EVESwitch tr = gw.timergruppo[val_gruppo - 1];
                        r = tr.getValueAsBoolean();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return r;
        }


        /// <summary>
        /// Maps the light level to a band using three thresholds, where "None" becomes 1,000,000.
        /// The threshold of the band the controller was last in is raised by 10% to avoid flicker.
        /// Example with levels 500/200/50: 520 lux gives giorno, but after livello1 the limit is
        /// 550, so it stays livello1. A parse failure becomes ArgumentNullException("Not Ready").
        /// </summary>
        private statoLuminosita getStatoCrepuscolare()
        {
            try
            {
                double luminosita = getMediaCrepuscolare();

                double livello1 = 1000000;
                if (level1 != "None") livello1 = Convert.ToDouble(level1);
                double livello2 = 1000000;
                if (level2 != "None") livello2 = Convert.ToDouble(level2);
                double livelloNotte = 1000000;
                if (level_night != "None") livelloNotte = Convert.ToDouble(level_night);

                double luce1 = livello1;
                if (statoLuminositaPrecedente == statoLuminosita.livello1) luce1 = luce1 * 1.1;
                if (luminosita > luce1)
                {
                    return statoLuminosita.giorno;
                }
                else
                {
                    double luce2 = livello2;
                    if (statoLuminositaPrecedente == statoLuminosita.livello2) luce2 = luce2 * 1.1;

                    if (luminosita > luce2)
                    {
                        return statoLuminosita.livello1;
                    }
                }

                // The night band is checked only when a night level is set; otherwise every level
                // at or below level2 falls into livello2.
                if (level_night != "None")
                {
                    double lucenotte = livelloNotte;
                    if (statoLuminositaPrecedente == statoLuminosita.notte) lucenotte = lucenotte * 1.1;

                    if (luminosita < lucenotte)
                    {
                        return statoLuminosita.notte;
                    }
                }
                return statoLuminosita.livello2;
            }
            catch
            {
                throw new ArgumentNullException("Not Ready");
            }
        }
        /// <summary>
        /// Hysteresis memory written by attivoLuciInBaseAllaLuminositaPresente. It starts as
        /// indefinito, so the first evaluation uses plain thresholds.
        /// </summary>
        statoLuminosita statoLuminositaPrecedente = statoLuminosita.indefinito;
        DateTime ultimo_cambiamento = DateTime.Now;
        /// <summary>
        /// Set by TimerLuci; while true, automatic mode keeps lights on for the band even with no
        /// presence.
        /// </summary>
        Boolean ultimoEventoDaCalendario = false;
        /// <summary>
        /// Returns the single EVEcrepuscolare reading. A missing parameter or a -1 reading gives 0,
        /// which counts as darkness.
        /// </summary>
        private double getMediaCrepuscolare()
        {

            if (EVEcrepuscolare == null) return 0;
            
            float livelloLuce = EVEcrepuscolare.getValueAsFloat();
            if (livelloLuce == -1)
            {
                return 0;
            }

            return livelloLuce;

        }

        private void attivoLuciInBaseAllaLuminositaPresente()
        {

        }
        private void allOff()
        {
            L1.OFF();
            L2.OFF();
            LNotte1.OFF();
            LNotte2.OFF();
        }
        /// <summary>
        /// True when any movement sensor that is an EVESwitch is active; an empty list gives false.
        /// </summary>
        private Boolean peopleDetected()
        {
            bool state = false;

            foreach (EVEParameter p in sensoriMovimento)
            {
                if (p.EVEComponentType == EVEComponentTypes.EVESwitch)
                {
                    EVESwitch s = (EVESwitch)p;
                    if (s.isActive())
                    {
                        state = true;
                        break;
                    }
                }

            }
            return state;
        }


        /// <summary>
        /// Publishes the current band. Any failure, including an unset light level, is rethrown as
        /// ArgumentNullException, which recalc treats as not ready.
        /// </summary>
        private void aggiornaStatoCrepuscolareInEVERemote()
        {
            try
            {
                statoLuminosita screpuscolare = getStatoCrepuscolare();
                if (EVEstatoCrepuscolare != null) ((EVEByte)EVEstatoCrepuscolare).updateValue((int)screpuscolare);
                Console.WriteLine((int)screpuscolare);
            }
            catch { throw new ArgumentNullException("Component not ready"); }
        }
       

        /// <summary>
        /// Central decision. With presence or a running hold, the lights follow the band. In
        /// automatic mode, the lights timer keeps them on; otherwise, unless presenzaRilevata is
        /// still set, a nonzero group defers to the group timer and any other case keeps them on.
        /// Manual mode without presence switches nothing.
        /// </summary>
        public void recalc()
        {
            try
            {
                if (componentEnabled != null) if (componentEnabled == false) return;
                //aggiorna lo stato crepuscolare  quando si richiede il ricalcolo
                aggiornaStatoCrepuscolareInEVERemote();


                bool presenza = false;

                // The hold flag keeps the area counted as occupied for releaseTime seconds after
                // the last sensor goes inactive.
                presenza = (peopleDetected() || delaySensoriInCorso);

                if (presenza)
                {

                    attivoLuciInBaseAllaLuminositaPresente(true);

                }
                else
                {
                    //posso pensare di spegnere le luci

                    if (stato_Funzionamento == statoFunzionamento.automatico)
                    {

                        if (ultimoEventoDaCalendario)
                        {
                            attivoLuciInBaseAllaLuminositaPresente(true);
                        }
                        else
                        {
                            if(presenzaRilevata == false) //se la presenza è stata rilevata esplicitamente non si considerano i gruppi
                            {
#pragma warning disable CS0168 // Variable is declared but never used
                                try
                                {
                                    if (gruppo != null)
                                    {
                                        int val_gruppo = gruppo.getValueAsInt();
                                        if (val_gruppo != 0)
                                        {
                                            bool attivazioneTimer = checkAttivazioneTimer();
                                            attivoLuciInBaseAllaLuminositaPresente(attivazioneTimer);
                                            return;
                                        }
                                        else
                                        {
                                            attivoLuciInBaseAllaLuminositaPresente(true);
                                            return;
                                        }

                                    }
                                    else
                                    {
                                        attivoLuciInBaseAllaLuminositaPresente(true);
                                        return;
                                    }
                                }
                                catch
                                {
                                    // Any error while reading the group falls back to switching
                                    // lights on for the band.
                                    attivoLuciInBaseAllaLuminositaPresente(true);
                                    return;
                                }
#pragma warning restore CS0168 // Variable is declared but never used
                            }
                        }

                    }
                }
            }
            catch
            {
                Console.WriteLine("AreaLightController Not ready to recalc");
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Row type for the "recordings" table, read and written with sqlite-net. Id maps to the
        /// auto-incremented "_id" primary key, and the other properties map to columns named after
        /// them.
        /// </summary>
        [Table("recordings")]
        public class @record
        {
            [PrimaryKey]
            [AutoIncrement]
            [Column("_id")]
            public int Id { get; set; }
            public DateTime date { get; set; }
            public string nome { get; set; }
            public double crepuscolare { get; set; }
            public bool luci1 { get; set; }
            public bool luci2 { get; set; }
            public bool luci_notturne1 { get; set; }
            public bool luci_notturne2 { get; set; }
            public bool sensori { get; set; }
            public bool settimanale { get; set; }
            public bool manuale { get; set; }
            public int durataSecondi { get; set; }
        }
    }
}
