/*
 * Holds the parameter handles of one automatic unit and keeps every unit in a static registry
 * shared across the process, looked up by integer index.
 */
using CyroVo;
using GarvoTix;
using Logic.Components.EVE;
using System.Collections.Generic;

namespace LogicServer.Plugins.Brivivik
{
    public class Automatico
    {
        /// <summary>
        /// Shared by all instances; entries must be added under their index before getAutomatico is
        /// called.
        /// </summary>
        public static Dictionary<int, Automatico> listaAutomatici = new Dictionary<int, Automatico>(); 
        public EVEInfo mainComponent;
        public Brivivik_Base baseObject;
        public EVEParameter On_Off;
        public EVEParameter Setpoint_Temperatura;
        public EVEParameter Setpoint_Umidita;
        public EVEParameter Velocità_Ventola_relativa;
        public EVEParameter Swing;
        public EVEParameter Cool;

        public void init()
        {
            
        }

        public static Automatico getAutomatico(int indice)
        {
            // The dictionary indexer throws KeyNotFoundException for an index that was never
            // added.
            return listaAutomatici[indice];
        }

    }
}
