/*
 * Wraps a probe's temperature and humidity parameters. It caches their values as doubles and
 * re-raises each parameter change as a typed event carrying the new value. The constructor
 * subscribes to the parameters' Change events and reads their starting values. Later changes
 * refresh the cache before the event is raised, so handlers and the properties see the same value.
 */
using CyroVo;
using GarvoTix;
using LogicServer.Plugins.Brivivik.Classi;
using Logic.Components.EVE;

namespace LogicServer.Plugins.Brivivik
{
    public class Sonda
    {
        public delegate void ChangedTemperatureHandler(Sonda sender, double value);
        public delegate void ChangedHumidityHandler(Sonda sender, double value);

        public event ChangedTemperatureHandler TemperatureChanged;
        public event ChangedHumidityHandler HumidityChanged;

        public EVEInfo mainComponent;
        public CyroVo.Brivivik_Base baseObject;
        private double _temperatura;

        /// <summary>
        /// Assigning through this setter only overwrites the cached value and does not raise
        /// TemperatureChanged; the umidita property behaves the same way.
        /// </summary>
        public double temperatura
        {
            get {
                return (_temperatura);
            }
            set {
                _temperatura = value;
            }
        }

        private double _umidita;

        public double umidita
        {
            get
            {
                return (_umidita);
            }
            set
            {
                _umidita = value;
            }
        }

        private EVEParameter EVEtemperatura;
        private EVEParameter EVEumidita;

        public Sonda (EVEParameter temperatura,EVEParameter umidita)
        {
            EVEumidita = umidita;
            EVEtemperatura = temperatura;
            // With no temperature parameter, both cached values get the sentinel -100 and no
            // Change handler is attached, even if a humidity parameter was given.
            if (EVEtemperatura == null)
            {
                _umidita = -100;
                _temperatura = -100;
            }
            else
            {
                if (EVEtemperatura != null) { EVEtemperatura.Change += Temperatura_Change; }
                if (EVEumidita != null) { EVEumidita.Change += Umidita_Change; }

                // If a starting read throws, the exception is swallowed and that value keeps the
                // double default of 0, unlike the -100 used above.
                try
                { _temperatura = EVEtemperatura.getValueAsDouble(); }
                catch { }
                try
                {  _umidita = EVEumidita.getValueAsDouble(); }
                catch { }

            }
        }

        private void Umidita_Change(object sender, ComponentChangeEventArgs ca)
        {
                // Re-reads the parameter instead of using the event arguments, then passes the
                // fresh value to subscribers; a throwing read stops the event from firing.
                _umidita = EVEumidita.getValueAsDouble();
                HumidityChanged?.Invoke(this, _umidita);
           
        }

        private void Temperatura_Change(object sender, ComponentChangeEventArgs ca)
        {
            _temperatura = EVEtemperatura.getValueAsDouble();
            TemperatureChanged?.Invoke(this, _temperatura);
        }

    }
}
