/*
 * Binds a group's parameters to a form. The caller fills the public fields first, then calls init.
 * Init builds a FormGruppi keyed by the form parameter's ID, hands it the two week timers, the
 * group number, the cooler list and the base object, and subscribes it under that same key.
 */
using CyroVo;
using Form_Plugin;
using LogicServer.Plugins.Brivivik.Classi;
using Logic.Components.EVE;
using System;
using System.Collections.Generic;
using GarvoTix;

namespace LogicServer.Plugins.Brivivik
{
    public class Gruppo
    {
        public EVEInfo mainComponent;
        public CyroVo.Brivivik_Base baseObject;
        public int Gruppo_di_appartenenza;
        public EVEParameter Sonda;
        public EVEParameter TemperaturaZona;
        public EVEParameter UmiditaZona;
        public EVEParameter OnOff;
        public EVEParameter Setpoint_Temp_Macchina;
        public EVEParameter Setpoint_Umidita;
        public EVEParameter ManualeAutomatico;
        public EVEParameter Calendario_Stagione;
        public EVEParameter Calendario_Mezza_Stagione;
        public EVEParameter Velocità_Ventola_Macchina;
        public EVEParameter Velocità_Ventola_MacchinaSlider;
        public EVEParameter Raffreddamento;
        public EVEParameter Swing;
        public EVEParameter Clean;
        public EVEParameter form;
        public EVEParameter week_timer_stagione;
        public EVEParameter week_timer_mezza_stagione;

        /// <summary>
        /// Starts as an empty list rather than null, so init can pass it to the form even when no
        /// coolers have been added.
        /// </summary>
        public List<Raffrescatore> raffrescatori=new List<Raffrescatore>();

        public void init()
        {
            // form must be assigned before init, because its parameterID supplies the key both
            // here and in the subscription below.
            FormGruppi wb = new FormGruppi(this.form.parameterID.ToString());
            wb.week_timer_mezza_stagione = week_timer_mezza_stagione;
            wb.week_timer_stagione = week_timer_stagione;
            wb.gruppo = this.Gruppo_di_appartenenza;
            wb.raffrescatori = raffrescatori;
            wb.baseObject = this.baseObject;
            
            // The key passed here is the same string given to the FormGruppi constructor, which
            // ties the subscription to the form instance built above.
            Form_Base.Subscribe(form.parameterID.ToString(),wb);
        }



    }
}
