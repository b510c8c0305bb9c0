/*
 * Maps a requested fan percentage onto the range set by setMin and setMax and writes the result to
 * the physical speed and fan state parameters. baseObject and mainComponent must be set before
 * setVelocita, since each call logs through them.
 */
using CyroVo;
using Logic.Components.EVE;
using LogicServer.Plugins.Brivivik;
using LogicServer.Plugins.Brivivik.Classi;

namespace LogicServer.Plugins.Brivivik.Classi
{
    public class Velocita
    {
        public EVEInfo mainComponent;
        public Brivivik_Base baseObject;
        int massimaPercentuale;
        int minimaPercentuale;
        int valore;

        EVEParameter speedFisico = null;
        EVEParameter speedVisivo = null;
        EVEParameter statoVentola = null;

        public Velocita(EVEParameter Fisico, EVEParameter Visivo, EVEParameter StatoVentola)
        {
            speedFisico = Fisico;
            speedVisivo = Visivo;
            statoVentola = StatoVentola;
        }

        public void setMin(int minimo)
        {
            minimaPercentuale = minimo;
        }

        public void setMax(int massimo)
        {
            massimaPercentuale = massimo;
        }

        /// <summary>
        /// Integer arithmetic throughout: with min 20, max 80 and 50 percent, the range 60 gives an
        /// increment of 30 and a speed of 50, so 25 is written. Min and max are 0 until set, so
        /// every request then writes 0.
        /// </summary>
        public void setVelocita(int percentualeVelocita)
        {
            int intervalloVelocita = massimaPercentuale - minimaPercentuale;
            int incrementoVelocitaSpecifico = (intervalloVelocita * percentualeVelocita / 100);
            int velocitaSpecifica = minimaPercentuale + incrementoVelocitaSpecifico;
            int velocitaDaImpostare = (velocitaSpecifica * 50 / 100); //perchè il massimo sarà 100 e dividendolo in 2 abbiamo 50
            setVentolaSpeed(velocitaDaImpostare);
        }

        public void fermaVentola()
        {
            speedFisico.updateValue(0);
            // Stopping writes a text state, whereas setVentolaSpeed stores the numeric speed in
            // the same parameter.
            statoVentola.updateValue("Spenta");
        }
        void setVentolaSpeed(int speed)
        {
            speedFisico.updateValue(speed);
            statoVentola.updateValue(speed);
            baseObject.EVEdebug("setVelocitaVentola at " + mainComponent.parameterName + ": " + speed);
        }

    }
}
