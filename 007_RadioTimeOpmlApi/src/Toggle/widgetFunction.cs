/*
 * Turns a momentary toggle button into an on/off switch. Each time toggleButton reports true, the
 * kept status is flipped and written to switchButton. SwitchButton_Change keeps that status in
 * step when the switch is changed elsewhere.
 */
using GarvoTix;
using Logic.Components;
using Logic.Components.EVE;


namespace Toggle
{
    public class widgetFunction : Logic.Components.WidgetBase, System.IDisposable
    {
        public Toggle_Plugin.Toggle_Base baseObject;
        private bool buttonStatus = false;
        public EVEParameter switchButton = null;
        public EVEParameter toggleButton = null;

        public widgetFunction()
        {
        }

        public void Dispose()
        {
        }

        public void configure()
        {
            // Nothing is wired when switchButton is null. Otherwise the status starts from the
            // switch's current value, so the first toggle inverts it.
            if (switchButton != null)
            {
                toggleButton.Change += new GarvoTix.Component.ChangingHandler(toggleButton_Change);
                buttonStatus = switchButton.getValueAsBoolean();
                switchButton.Change += new GarvoTix.Component.ChangingHandler(SwitchButton_Change);
            }
        }

        void SwitchButton_Change(object sender, ComponentChangeEventArgs ca)
        {
            // Re-reading the switch value, instead of flipping the status, keeps buttonStatus
            // equal to the switch even after repeated events.
            buttonStatus = switchButton.getValueAsBoolean();
            System.Console.WriteLine("Cambio Status " + buttonStatus.ToString());

        }

        void toggleButton_Change(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                EVEParameter par = (EVEParameter)sender;
                // Only true values count, so a false value such as a button release leaves the
                // status unchanged.
                if (par.getValueAsBoolean() == true)
                {
                    System.Console.WriteLine("Toggle received " + par.parameterID);

                    buttonStatus = !buttonStatus;
                    System.Console.WriteLine("Status " + buttonStatus.ToString());
                    switchButton.updateValue(buttonStatus);
                }
            }
            catch (System.Exception) { }
        }

    }

}
