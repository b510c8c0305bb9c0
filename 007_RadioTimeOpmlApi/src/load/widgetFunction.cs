using System;
using Logic.Components.EVE;
using GarvoTix;

namespace load
{
    public class widgetFunction
    {

        //Parent Templates (SONO DEI PARAMETRI DI TIPO EVEParameter)
        public EVEInfo mainComponent;
        public EVEParameter source;
        public Load_Plugin.load_Base baseObject;
        public EVEParameter onoff;

        public EVEParameter auto;

        bool autoStatus = false;



        public void configure()
        {
#if DEBUG
            Console.WriteLine("loadconfigure");
#endif
            if (auto != null)
            {
                
                auto.Change += Auto_Change;
                 try {autoStatus = auto.getValueAsBoolean();} catch { };
            }
           

        }
        public bool getValueBoolean()
        {
            return onoff.getValueAsBoolean();
        }

        public bool isOn()
        { return onoff.getValueAsBoolean(); }

        public void turnOn()
        {
            if (!autoStatus)
            {
#if DEBUG
                Console.WriteLine("Accendo Lampada " + this.mainComponent.name);
#endif
                onoff.updateValue("TRUE");
            }
           
        }


        public void turnOff()
        {
            if (!autoStatus)
            {
#if DEBUG
            Console.WriteLine("Spengo Lampada " + this.mainComponent.name);
#endif
                onoff.updateValue("FALSE");
            }
            
        }
        public bool getLoadStatus()
        {
            return onoff.getValueAsBoolean();
        }

        public bool isManual()
        {
            return this.autoStatus;
        }

        private void Auto_Change(object sender, ComponentChangeEventArgs ca)
        {
            autoStatus = this.auto.getValueAsBoolean();
        }
    }

}
