/*
 * Adds up the lamp power of a group of lights and raises an alarm when the total leaves a band
 * around a threshold. Each IdAndValue row holds four circuits, L1, L2, N1 and N2, each with a
 * switch, lamp count and per-lamp consumption. configure must run after lightList is filled. It
 * subscribes to each switch's Change event and stores this widget and the row in the switch's
 * supportDinamicData, keyed by baseObject.uid plus the switch UID. Every handler uses that key to
 * find its row, records the new state, tracks on-time and then calls ricalcola, which publishes
 * the total and sets the alarm switch.
 */
using System;

using System.Collections.Generic;


using GarvoTix;





namespace ConsumptionMatrix
{
    public class widgetFunction : Logic.Components.WidgetBase, IDisposable

    {
        /// <summary>
        /// Must be set before configure or any handler runs, because its uid prefixes every
        /// supportDinamicData key.
        /// </summary>
        public ConsumptionMatrix_Plugin.ConsumptionMatrix_Base baseObject;



        public Logic.Components.EVE.EVESwitch EVESwitchAllarme;

        public Logic.Components.EVE.EVEInfo EVEInfoValoreCalcolato;

        public Logic.Components.EVE.EVEInfo EVEInfoConfronto;





        /// <summary>
        /// Half-width of the accepted band around the threshold; with 0, only a total exactly equal
        /// to the threshold clears the alarm.
        /// </summary>
        public int delta=0;

        public int confronto=0;





        public List<IdAndValue> lightList = new List<IdAndValue>();





        public widgetFunction()

        {

        }



        public void Dispose()
        {

        }



        /// <summary>
        /// A null circuit gets no handler and keeps its last value, 0 by default, so it adds
        /// nothing to the total until it is wired.
        /// </summary>
        public void configure()
        {

            foreach (IdAndValue iv in lightList)

            {

                if (iv.L1Componente != null)
                {

                    iv.L1Componente.Change += new Component.ChangingHandler(L1componente_Change);

                    iv.L1Componente.supportDinamicData.Add(baseObject.uid + iv.L1Componente.uid, new { widget = this, IdAndValue = iv });
                }

                if (iv.L2Componente != null)
                {

                    iv.L2Componente.Change += new Component.ChangingHandler(L2componente_Change);

                    iv.L2Componente.supportDinamicData.Add(baseObject.uid + iv.L2Componente.uid, new { widget = this, IdAndValue = iv });
                }

                if (iv.N1Componente != null)
                {

                    iv.N1Componente.Change += new Component.ChangingHandler(N1componente_Change);

                    iv.N1Componente.supportDinamicData.Add(baseObject.uid + iv.N1Componente.uid, new { widget = this, IdAndValue = iv });
                }

                if (iv.N2Componente != null)
                {

                    iv.N2Componente.Change += new Component.ChangingHandler(N2componente_Change);

                    iv.N2Componente.supportDinamicData.Add(baseObject.uid + iv.N2Componente.uid, new { widget = this, IdAndValue = iv });
                }

            }



            // A threshold change recalculates with no sender, so the zone lookup at the end of
            // ricalcola is skipped.
            if (EVEInfoConfronto != null)

                EVEInfoConfronto.Change += new Component.ChangingHandler(EVEInfoContfronto_Change);
        }



        void EVEInfoContfronto_Change(object sender, ComponentChangeEventArgs ca)
        {



            ricalcola();
        }



        public void L1componente_Change(object sender, ComponentChangeEventArgs ca)
        {

            Logic.Components.EVE.EVESwitch s = (Logic.Components.EVE.EVESwitch)sender;



            // One handler serves every row, so the row is recovered from the data configure stored
            // on this switch under the same key.
            IdAndValue iv = ((dynamic)s.supportDinamicData[baseObject.uid + s.uid]).IdAndValue;

            iv.L1ultimoValoreLetto = s.getValueAsInt();

            // A value of 1 stamps the switch-on time; any other value adds the seconds since that
            // stamp, so on at 10:00:00 and off at 10:00:30 adds 30.
            if (iv.L1ultimoValoreLetto == 1)

                iv.L1ultimaAccensione = DateTime.UtcNow;

            else

                iv.contaSecondiL1 += (DateTime.UtcNow - iv.L1ultimaAccensione).TotalSeconds;



            ricalcola(s);

        }



        /// <summary>
        /// Same steps as the L1 handler, applied to the L2 fields.
        /// </summary>
        public void L2componente_Change(object sender, ComponentChangeEventArgs ca)
        {

            Logic.Components.EVE.EVESwitch s = (Logic.Components.EVE.EVESwitch)sender;



            IdAndValue iv = ((dynamic)s.supportDinamicData[baseObject.uid + s.uid]).IdAndValue;

            iv.L2ultimoValoreLetto = s.getValueAsInt();

            if (iv.L2ultimoValoreLetto == 1)

                iv.L2ultimaAccensione = DateTime.UtcNow;

            else

                iv.contaSecondiL2 += (DateTime.UtcNow - iv.L2ultimaAccensione).TotalSeconds;



            ricalcola(s);

        }



        /// <summary>
        /// Same steps as the L1 handler, applied to the N1 fields.
        /// </summary>
        public void N1componente_Change(object sender, ComponentChangeEventArgs ca)
        {

            Logic.Components.EVE.EVESwitch s = (Logic.Components.EVE.EVESwitch)sender;



            IdAndValue iv = ((dynamic)s.supportDinamicData[baseObject.uid + s.uid]).IdAndValue;

            iv.N1ultimoValoreLetto = s.getValueAsInt();

            if (iv.N1ultimoValoreLetto == 1)

                iv.N1ultimaAccensione = DateTime.UtcNow;

            else

                iv.contaSecondiN1 += (DateTime.UtcNow - iv.N1ultimaAccensione).TotalSeconds;



            ricalcola(s);

        }



        /// <summary>
        /// Same steps as the L1 handler, applied to the N2 fields.
        /// </summary>
        public void N2componente_Change(object sender, ComponentChangeEventArgs ca)
        {

            Logic.Components.EVE.EVESwitch s = (Logic.Components.EVE.EVESwitch)sender;



            IdAndValue iv = ((dynamic)s.supportDinamicData[baseObject.uid + s.uid]).IdAndValue;

            iv.N2ultimoValoreLetto = s.getValueAsInt();

            iv.N2ultimoValoreLetto = s.getValueAsInt();

            if (iv.N2ultimoValoreLetto == 1)

                iv.N2ultimaAccensione = DateTime.UtcNow;

            else

                iv.contaSecondiN2 += (DateTime.UtcNow - iv.N2ultimaAccensione).TotalSeconds;



            ricalcola(s);

        }



        /// <summary>
        /// The total is the sum, over all rows and circuits, of last state × lamp count × per-lamp
        /// consumption. For example, L1 on with 4 lamps of 58 plus N1 on with 2 lamps of 36 gives
        /// 232 + 72 = 304.
        /// </summary>
        public void ricalcola(Logic.Components.EVE.EVESwitch s=null)

        {

            try

            {

                int matrixResult = 0;

                foreach (IdAndValue l in lightList)

                {

                    matrixResult += l.L1ultimoValoreLetto * l.L1NumeroLampede * l.L1ConsumoLampade;

                    matrixResult += l.L2ultimoValoreLetto * l.L2NumeroLampede * l.L2ConsumoLampade;

                    matrixResult += l.N1ultimoValoreLetto * l.N1NumeroLampede * l.N1ConsumoLampade;

                    matrixResult += l.N2ultimoValoreLetto * l.N2NumeroLampede * l.N2ConsumoLampade;

                }

                // If EVEInfoValoreCalcolato or EVEInfoConfronto is null, the exception lands in
                // the catch below and the alarm keeps its previous value.
                this.EVEInfoValoreCalcolato.updateValue(matrixResult.ToString());



                int SogliaConsumo = this.EVEInfoConfronto.getValueAsInt();



                // Both bounds count as inside the band, so with threshold 300 and delta 10, a
                // total of 304 clears the alarm and 315 sets it to TRUE.
                if (matrixResult< SogliaConsumo - delta  || matrixResult > SogliaConsumo + delta )

                {

                    if (EVESwitchAllarme != null)
                        EVESwitchAllarme.updateValue("TRUE");

                }

                else

                {

                    if (EVESwitchAllarme != null)
                        EVESwitchAllarme.updateValue("FALSE");

                }



            }

            catch (Exception ex)
            {
                Console.WriteLine("Consumption Matrix: " + ex.Message);
            }





            try

            {

                // Runs only when a switch triggered the recalculation. It finds that switch's row,
                // the registered AreaLightController_Base, and the area widget for the row's zone;
                // any failure here is swallowed.
                if (s != null)

                {

                    IdAndValue r = ((dynamic)s.supportDinamicData[baseObject.uid + s.uid]).IdAndValue;

                    AreaLightController_Plugin.AreaLightController_Base ac = (AreaLightController_Plugin.AreaLightController_Base)PlugIn.globalComponentList.searchOriginalUID("AreaLightController_Base");



                    AreaLightController.widgetFunction area = (AreaLightController.widgetFunction) ac.getWidget(r.Zona.uid);



                    if (area != null)

                    {

                        int confronto = area.gruppo.getValueAsInt();

                    }

                }

            }

            catch { }
        }

        



        /// <summary>
        /// One spreadsheet row. Each of the four circuits has the same fields: last read state,
        /// switch, lamp count, per-lamp consumption, last switch-on time and accumulated
        /// on-seconds. Zona links the row to an area widget.
        /// </summary>
        public class IdAndValue

        {

            public int valoreIpotetico;



            public int L1ultimoValoreLetto;

            public Logic.Components.EVE.EVESwitch L1Componente;

            public int L1NumeroLampede;

            public int L1ConsumoLampade;

            public DateTime L1ultimaAccensione;

            public double contaSecondiL1;



            public int L2ultimoValoreLetto;

            public Logic.Components.EVE.EVESwitch L2Componente;

            public int L2NumeroLampede;

            public int L2ConsumoLampade;

            public DateTime L2ultimaAccensione;

            public double contaSecondiL2;



            public int N1ultimoValoreLetto;

            public Logic.Components.EVE.EVESwitch N1Componente;

            public int N1NumeroLampede;

            public int N1ConsumoLampade;

            public DateTime N1ultimaAccensione;

            public double contaSecondiN1;



            public int N2ultimoValoreLetto;

            public Logic.Components.EVE.EVESwitch N2Componente;

            public int N2NumeroLampede;

            public int N2ConsumoLampade;

            public DateTime N2ultimaAccensione;

            public double contaSecondiN2;



            public Logic.Components.EVE.EVEInfo Zona;

            public Logic.Components.EVE.EVESwitch Gruppo;



        }



    }

}
