/*
 * Applies changes made on a group form to every cooler whose group view value equals gruppo.
 * ExecuteLogic acts only when the form reports button 3. For each matching Raffrescatore it walks
 * the form's components, resolves each changed one to an EVEParameter through baseObject, and uses
 * the parameter's userDataUid to pick which setter on the cooler receives the new value.
 * baseObject, gruppo, raffrescatori and the two week-timer parameters are public fields that must
 * be filled in before the first call.
 */
using System;
using System.Collections.Generic;
using CyroVo;
using Logic.Components.EVE;
using LogicServer.Plugins.Brivivik;
using LogicServer.Plugins.Brivivik.Classi;
using GarvoTix;
using LogicServer.Plugins.WeekTimer;

namespace LogicServer.Plugins.Brivivik.Classi
{
    public class FormGruppi : formBaseLogic
    {
        /// <summary>
        /// Starts at -1, so until it is assigned only a cooler whose group view reads -1 is
        /// affected.
        /// </summary>
        public int gruppo = -1;
        public Brivivik_Base baseObject;

        /// <summary>
        /// Filled from outside; its order decides the order in which coolers receive the form's
        /// values.
        /// </summary>
        public  List<Raffrescatore> raffrescatori = new List<Raffrescatore>();

        /// <summary>
        /// The source week timers, passed together with the changed form parameter to
        /// setCalendarioStagione and setCalendarioMezzaStagione.
        /// </summary>
        public EVEParameter week_timer_stagione;
        
        public EVEParameter week_timer_mezza_stagione;

        public FormGruppi(string formComponentID) : base(formComponentID)
        { 
            
        }

        public override void ExecuteLogic(msFormModel form)
        {
            try
            {
                // Any other button leaves every cooler untouched.
                if (form.pressedButton == 3)
                {

                    // The component loop sits inside the cooler loop, so with 3 coolers in the
                    // group and 2 changed fields, each setter runs once per cooler, 6 calls in
                    // all.
                    foreach (Raffrescatore r in raffrescatori)
                    {
                        if (r.View_Gruppo_di_appartenenza.getValueAsInt() == gruppo)
                        {
                            foreach (msFormComponentModel component in form.components)
                            {
                                // Unchanged fields are skipped, so only values the user edited
                                // overwrite a cooler's settings.
                                if (component.isChanged == true)
                                {
                                    EVEParameter p = null;
                                    // searchByParameterId sets p through the ref argument; when no
                                    // parameter has that id, p stays null and the field is
                                    // skipped.
                                    baseObject.searchByParameterId(component.id, ref p);
                                    if (p != null)
                                    {
                                        // userDataUid picks the setter; a key not listed here is
                                        // ignored.
                                        switch (p.userDataUid)
                                        {
                                            case "OnOff":
                                                bool OnOff = p.getValueAsBoolean();
                                                r.setOnOff(OnOff, true);
                                                break;
                                            case "SetPoint_Temperatura":
                                                double setpoint = p.getValueAsDouble();
                                                // The manual-change marker is set before the
                                                // setpoint call here, while the fan speed case sets
                                                // it after its setter.
                                                r.ultimaModificaManuale = Raffrescatore.UltimaModificaManuale.setpoint;
                                                r.setSetpointTemperatura(setpoint, true);
                                                break;
                                            case "SetPoint_Umidita":
                                                double setpointDeumidificazione = p.getValueAsDouble();
                                                r.setSetpointUmidita(setpointDeumidificazione, true);
                                                break;
                                            case "Manuale_Automatico":
                                                int manualeAutomatico = p.getValueAsInt();
                                                r.setManualeAutomatico(manualeAutomatico, true);
                                                break;
                                            case "Calendario_Stagione":
                                                // The log line dereferences week_timer_stagione, so
                                                // that field must be set before a season calendar
                                                // change. Otherwise the NullReferenceException ends
                                                // the whole loop in the catch below.
                                                baseObject.EVEdebug("Copy calendar form ->" + week_timer_stagione.parameterName + " - " + p.parameterName + " to -> " + r.mainComponent.parameterName);
                                                
                                                r.setCalendarioStagione(week_timer_stagione, p);
                                                break;
                                            case "Calendario_Mezza_Stagione":
                                                
                                                r.setCalendarioMezzaStagione(week_timer_mezza_stagione, p);
                                                break;
                                            case "velocita_ventola":

                                                //in realtà questo valore va da 0 a 100 e rappresenta la percentuale di velocità
                                                int velocita_ventola = p.getValueAsInt();
                                                r.setVelocitaVentola(velocita_ventola, true);
                                                r.ultimaModificaManuale = Raffrescatore.UltimaModificaManuale.velocita;
                                                break;
                                            case "cool":

                                                bool freecooling = p.getValueAsBoolean();
                                                r.setCool(freecooling, true);
                                                break;
                                            case "swing":

                                                bool swing = p.getValueAsBoolean();
                                                r.setSwing(swing, true);
                                                break;
                                            case "clean":

                                                bool clean = p.getValueAsBoolean();
                                                r.setClean(clean, true);
                                                break;


                                        }

                                    }

                                }

                            }
                        }

                    }



                }
            }
            catch (Exception ex)
            {
                // Any exception stops processing of all remaining fields and coolers; only the
                // message is printed, and changes already applied stay in place.
                Console.WriteLine(ex.Message);
            }


        }



    }
}
