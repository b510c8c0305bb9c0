using System;
using System.Collections.Generic;
using System.Linq;


namespace PowerMeter
{
    public class widgetFunction
    {
        //Parent Templates (SONO DEI PARAMETRI DI TIPO EVEParameter)
        public Logic.Components.EVE.EVEInfo mainComponent;
        public PowerMeter_Plugin.PowerMeter_Base baseObject;
        public Logic.Components.EVE.EVEParameter instantpower;
        public Logic.Components.EVE.EVEParameter customizablemaxthreshold;
        public Logic.Components.EVE.EVEParameter thresholdovertaken;
        public Logic.Components.EVE.EVEParameter energy;

        public string powermaxthreshold;
        public double thresholdValue;
        
        public Logic.Components.EVE.EVEInfo logicDataProtocolChannel = null;

        // from recordingplugin, EVEParameter energy will be fetched and its very first value of the particular month will be saved in this following variable
        public double StartEnergyValueOfCurrentMonth = -1;

        public void configure()
        {
            if (instantpower != null)
            {
                instantpower.Change += Instantpower_Change;
            }

            if (customizablemaxthreshold != null)
            {
                customizablemaxthreshold.Change += Instantpower_Change;
            }
            if (energy != null)
            {
                energy.Change += Energy_Change;
            }

            double.TryParse(powermaxthreshold, out thresholdValue);

            // subscribe to time changes
            GarvoTix.libs.Utils.TimingEvents.MonthChanged += TimingEvents_MonthChanged;

            // invoke the handler manually the first time to get the value at startup
            TimingEvents_MonthChanged();
        }

        private Recorder.widgetFunction getRecorderWidget(Logic.Components.EVE.EVEParameter param)
        {
            Recorder_Plugin.Recorder_Base recorder = (Recorder_Plugin.Recorder_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("Recorder_Base");

            foreach (Recorder.widgetFunction w in recorder.widgets)
            {
                if (w.componentToRecord == param)
                {
                    return w;
                }
            }

            return null;
        }

        private void TimingEvents_MonthChanged(object sender = null, EventArgs e = null)
        {
#if DEBUG
            Console.WriteLine("PowerMeter: TimingEvents_MonthChanged");
#endif
            if (energy != null)
            {
                // A new month: Energy_Change reads its first value from the Recorder.
                StartEnergyValueOfCurrentMonth = -1;
                Energy_Change();
            }
        }

        private void Energy_Change(object sender = null, GarvoTix.ComponentChangeEventArgs ca = null)
        {
#if DEBUG
            Console.WriteLine("PowerMeter Energy Changed");
#endif
            // Read once the Recorder has the widget of the energy (it may start after this one).
            if (StartEnergyValueOfCurrentMonth < 0)
            {
                Recorder.widgetFunction recorder = getRecorderWidget(energy);
                if (recorder != null) StartEnergyValueOfCurrentMonth = recorder.readFirstCounterValueOfTheMonth(DateTime.Now);
            }

            double energyValue = energy.getValueAsDouble() - StartEnergyValueOfCurrentMonth;
            
            // construct string with protocol
            SendEnergyValueToClients(energyValue, mainComponent.parameterID.ToString());
        }
        
        private void Instantpower_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {

#if DEBUG
            Console.WriteLine("PowerMeter Threshold Changed");
#endif
            if (customizablemaxthreshold != null)   // CONTROLLO SE CUSTOM MAX THRESHOLD è STATO IMPOSTATO A MEANING VALUES
            {
                double thresholdValue = customizablemaxthreshold.getValueAsDouble();     // legge il customizable max threshold
                double instaPower = instantpower.getValueAsDouble();    // legge il valore da instant power

                if (instaPower > thresholdValue)
                {
                    if (thresholdovertaken != null)
                    {
                        if (thresholdovertaken.getValueAsBoolean() == false)
                            thresholdovertaken.ON();
                    }
                }
                else
                {
                    if (thresholdovertaken != null)
                    {
                        if (thresholdovertaken.getValueAsBoolean() == true)
                            thresholdovertaken.OFF();
                    }
                }
            }
            else
            {
                // QUI CONTROLLO IL VALORE DI MAXTHRESHOLD SE ERA GIA STATO IMPOSTATO IN PRECEDENZA NELLA CONFIGURAZIONE(quindi prendo come valore massimo il precedente pre
                // impostato poichè non è stato modificato da Meaning Values)

                if (thresholdValue > 0)
                {
                    double instaPower = instantpower.getValueAsDouble();

                    if (instaPower > thresholdValue)
                    {
                        if (thresholdovertaken != null)
                        {
                            if (thresholdovertaken.getValueAsBoolean() == false)
                                thresholdovertaken.ON();
                        }
                    }
                    else
                    {
                        if (thresholdovertaken != null)
                        {
                            if (thresholdovertaken.getValueAsBoolean() == true)
                                thresholdovertaken.OFF();
                        }
                    }
                }
            }
        }

        private void SendEnergyValueToClients(double value, string componentID)
        {
            // Create a new dictionary with the key-value pair
            var protocolMessage = new Dictionary<string, string>();
            protocolMessage.Add("energyValue", value.ToString());

            // Create a new instance of LogicDataTunnelProtocol with the desired values
            var protocol = new LogicDataTunnelProtocol(
                ELogicDataTunnelPluginType.PowerMeter,
                ELogicDataTunnelCommandType.Response,
                LogicDataTunnelProtocol.EVELogicID,
                LogicDataTunnelProtocol.EVEBroadcastID,
                componentID,
                protocolMessage
            );

            if (logicDataProtocolChannel != null)
            {
                logicDataProtocolChannel.updateValue(protocol.ToString());
            }
        }
    }

}
