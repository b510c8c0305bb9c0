/*
 * Chart widget that builds its chart parts once in configure, then redraws them when a refresh
 * timer fires, a remote pulse or refresh button switches on, the date selector changes or the view
 * byte changes. Calls to refresh start a worker thread that runs refreshChart, which holds
 * refreshLock and picks refresh_day, refresh_week, refresh_month or refresh_year from viewMode.
 * Remote commands reach parseMessage only when addressed to the shell parameter. The prepareAxis
 * methods clear and relabel a shared AxisChart for each period, with 24, 7, 31 or 12 X labels.
 */
using Logic.Components.EVE;
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Timers;

using GarvoTix.libs.Charts;
using GarvoTix.libs;
using GarvoTix.libs.Utils;
using Recorder;
using Recorder_Plugin;
using Logic.Components;



namespace Chart_Plugin{
	public partial class widgetFunction: WidgetBase,IDisposable{
        /// <summary>
        /// Holds the requested date as a string; selector_Change compares it with
        /// lastDataFromSelector, and at midnight it is set to an empty string.
        /// </summary>
        public EVEInfo selectorInfo;
        public EVEInfo mainChart;
		public EVEInfo sumOfData;
        /// <summary>
        /// Values 0 to 3 select day, week, month and year, matching the ViewMode order that
        /// configure writes back to it.
        /// </summary>
        public EVEByte view;
               
        public EVESwitchRelease remoterefreshpulse;
		public EVESwitchRelease refreshButton;
        /// <summary>
        /// Only "Day", "Week", "Month" and "Year" are matched; any other text leaves viewMode at
        /// its default, giornaliero, the first enum member.
        /// </summary>
        public string defaultView="Day";

        // properties
        public Recorder.widgetFunction data1;
        public EVEParameter recoderParameter1;
		public string options1;
		public string options2;
		public string options3;

	    public string dayytext;
		public string monthytext;
		public string weekytext;
		public string yearytext;

		public string dayscale;
		public string monthscale;
		public string weekscale;
		public string yearscale;

		public string  scale;
		public string title;
        public double maxChart;
        public double minChart;

		public EVESwitchRelease day;
		public EVESwitchRelease week;
		public EVESwitchRelease month;
		public EVESwitchRelease year;
		public EVETuner selector;
        public string infoFormat;
     
        public Chart_Base baseObject;

        private ChartBase graphData1;
        private ChartBase graphData2;
        private ChartBase graphData3;
        /// <summary>
        /// Member order matches the view byte: giornaliero 0, settimanale 1, mensile 2, annuale 3.
        /// </summary>
        public enum ViewMode{ giornaliero,settimanale,mensile,annuale};
        public ViewMode viewMode;

		/// <summary>
		/// Found by parameter id 999999; its string value is passed to el.Parse, and commands
		/// carrying its parameterID are routed to parseMessage.
		/// </summary>
		private EVEParameter shell;

        private Thread workerThread;
        /// <summary>
        /// Shared by every worker thread that refresh starts, so only one refreshChart body runs at
        /// a time.
        /// </summary>
        private readonly object refreshLock = new object();

		#region initialization

		public void Dispose(){
			updateTimer.Dispose();
			refreshTimer.Dispose();
						
		}

		/// <summary>
		/// Must run before any refresh, since it creates graphData1 and attaches every handler that
		/// triggers a redraw.
		/// </summary>
		public void configure(){

			// do your config stuff of the parameters here

            shell= searchByParameterId(999999);
            shell.Change += new GarvoTix.Component.ChangingHandler(shell_Change);
            // inizializzo

            el.onCommandCallback += delegate (syvelin.Eden.IEdenLogicParser remotesender, syvelin.Eden.IEdenLogicFrame source, string cmdSender, uint parameterID, int mid, string strCommandType, System.Collections.Generic.Dictionary<string, object> jsonArgs)
            {
                try
                {
                    // Commands for other parameters are ignored, so only messages addressed to the
                    // shell reach parseMessage.
                    if (shell.parameterID == parameterID)
                    {
                        // The argument dictionary is turned back into JSON text because
                        // parseMessage takes a string and parses it again.
                        parseMessage(parameterID, mid, strCommandType, JsonConvert.SerializeObject(jsonArgs));
                    }
                }
                catch (Exception ex)
                {
                    // Errors from parsing are written to the console and not rethrown into the
                    // command dispatcher.
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            };

            chartContainer.Add(info);
            info.setRGBAColor("FF0000FF");
            // This overrides the red set on the line above, so the info part ends up in colorData.
            info.setRGBAColor(colorData);
            info.setAxisRGBAColor(colorAxis);
            info.setGridRGBAColor(colorGrid);
            info.setTextRGBAColor(colorText);
            // titolo del grafico
            info.setTitle(title);

            if (axis) chartContainer.Add(assi);

            // se il valore 1 e` stato agganciato
            if (recoderParameter1 != null)
            {
                // A null chart mode becomes "Bar"; only "Area", "Line" and "Bar" pick a chart
                // type.
                if (chartMode1 == null) chartMode1 = "Bar";
                switch (chartMode1)
                {
                    case "Area": graphData1 = new GarvoTix.libs.Charts.AreaChart();
                    	break;
                    case "Line": graphData1 = new GarvoTix.libs.Charts.LineChart();
                    	break;
                    case "Bar":  graphData1 = new GarvoTix.libs.Charts.BarChart();
                    	break;
                }

                graphData1.setRGBAColor(colorData);
                // If setting the limits throws, the series falls back to a range of -1000 to 1000
                // and a debug message is logged.
                try
                {
                    graphData1.setMin(minChart);
                    graphData1.setMax(maxChart);
                }
                catch
                {
                    baseObject.EVEdebug("Min or Max value not set correctly -1000,1000 set as default");
                    graphData1.setMin(Convert.ToInt32(-1000));
                    graphData1.setMax(Convert.ToInt32(1000));
                }
                graphData1.unitMeasure = "";
                chartContainer.Add(graphData1);
            }

            MidnightNotifier.DayChanged += MidnightNotifier_DayChanged;

            if (selectorInfo != null)
            {
                // With this flag set, writing the same value again raises no Change, so
                // selector_Change runs only for a new date.
                selectorInfo.sendEventOnlyOnValueChange = true;
                selectorInfo.Change += new GarvoTix.Component.ChangingHandler(selector_Change);
            }




            if (view != null)
            {
				view.Change += new GarvoTix.Component.ChangingHandler (View_Change);

            }

			if (defaultView == "Day") {
                viewMode = ViewMode.giornaliero;
				if(view!=null)view.updateValue(0);
            }

            if (defaultView == "Week") {
                viewMode = ViewMode.settimanale;
				if(view!=null)view.updateValue(1);
            }

            if (defaultView == "Month")
            {
                viewMode = ViewMode.mensile;
                if (view != null)view.updateValue(2);
            }

            if (defaultView == "Year") {
                viewMode = ViewMode.annuale;
				if(view!=null)view.updateValue(3);
            }

            // With a remote pulse wired in, refreshes come from the pulse and the periodic timer
            // is not started.
            if (remoterefreshpulse != null)
            {
				remoterefreshpulse.toON += new GarvoTix.Component.ChangingHandler(Remoterefreshpulse_toON);
				// Starts the pulse at false, so the next switch to on raises toON.
				remoterefreshpulse.updateValue(false,true);

            }
            else
            {
                // updateTime is in seconds; zero means no timer. Example: 60 is raised to the 120
                // minimum, then Next(5, 40) adds 5 to 39, giving an interval of 125000 to 159000
                // ms.
                if(updateTime != 0)
                {
                    if (updateTime < 120) updateTime = 120;
                    // se si verifica la condizione di accensioni contemporanee di piu` grafici
                    // viene inserito del random nell'attesa prima di inviare l'obix
                    Random rnd = new Random();
                    updateTime = updateTime + rnd.Next(5, 40);
                    refreshTimer.Interval = updateTime * 1000;
                    refreshTimer.Elapsed += new ElapsedEventHandler(refresh_Elapsed);
                    refreshTimer.Start();
                }
            }

			if (refreshButton != null) {
				refreshButton.toON += new GarvoTix.Component.ChangingHandler(refreshButton_toON);
			}

        }

        /// <summary>
        /// Puts the pulse back to false after the redraw starts, so each new on edge triggers one
        /// more refresh.
        /// </summary>
        void Remoterefreshpulse_toON(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
			refresh();
			Console.WriteLine ("refresh chart : "+ mainComponent.parameterID);
			remoterefreshpulse.updateValue(false,true);
        }

        /// <summary>
        /// A parse failure is caught and logged with the main component id, so a bad shell value
        /// does not escape the change event.
        /// </summary>
        private void shell_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
		{
			try{
				el.Parse (999999u,shell.getValueAsString());
			}catch(Exception e){
				Console.WriteLine ("shell_Change ----->" + mainComponent.parameterID + "   " + mainComponent.getValueAsString());
			}
        }

		void parseMessage(uint uid, int mid, string strCommandType, string msgText)
		{
			// JObject.Parse throws on text that is not a JSON object; in the command callback that
			// error is caught and logged.
			dynamic obj = Newtonsoft.Json.Linq.JObject.Parse(msgText);
			switch (strCommandType){
				case "navigator_change":{
					break;
				}

				default:
				{
					break;
				}
			}

		}


		/// <summary>
		/// callback cambuio giorno
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		void MidnightNotifier_DayChanged(object sender, EventArgs e)
		{
			// Clearing the selector raises a Change if it held a date; selector_Change then sees a
			// new value and refreshes.
			if (selectorInfo != null) {
				selectorInfo.updateValue ("");
			}
		}

        /// <summary>
        /// pulsanti giorno,settimana,mese,anno
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Ca.</param>
        void View_Change(object sender, GarvoTix.ComponentChangeEventArgs e)
        {
			EVEParameter par=(EVEParameter)sender;

			// Global updates and Send changes return early, so writing the view value from code,
			// as configure does, does not redraw on its own.
			if( par.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.globalUpdate) return;

	if (par.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.Send) return;

			// Values outside 0 to 3 match no branch and nothing is redrawn.
			int val=view.getValueAsInt();
            if (val == 0) refresh_day(null, null);
            if (val == 1) refresh_week(null, null);
            if (val == 2) refresh_month(null, null);
            if (val == 3) refresh_year(null, null);

        }


		private void refreshButton_toON(object sender, GarvoTix.ComponentChangeEventArgs ca)
		{
			refresh();
		}


		void refresh_Elapsed(object sender, ElapsedEventArgs e)
		{
			refresh();

		}



        /// <summary>
        /// Refreshes the chart. apre il thread principale
        /// </summary>
		private void refresh(){
			// A new worker thread is started on each refresh and the previous one is not stopped;
			// refreshChart runs the redraws one at a time.
			Console.WriteLine ("ChartThread killed " + mainComponent.parameterID);

			// Only the newest thread is kept in workerThread; each thread waits on refreshLock
			// inside refreshChart.
			workerThread=new Thread(refreshChart);
			workerThread.Start();

		}

		/// <summary>
		/// chiude il thread
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
		private void KillTheThread()
		{
			if (workerThread != null) {
				
				workerThread.Abort();
				Console.WriteLine ("Chart Thread aborted "  + mainComponent.parameterID);
			}
		}
             



		/// <summary>
		///  thread di refresh del grafico
		/// </summary>
		public void refreshChart(){
			
			Console.WriteLine ("Refresh chart " + mainComponent.parameterID +" " + mainComponent.parameterName) ;

			// The lock keeps threads started by overlapping refreshes from redrawing the chart at
			// the same time.
			lock (refreshLock) {
			switch (viewMode) {
				case ViewMode.giornaliero:
					refresh_day (null, null);
					break;
				case ViewMode.settimanale:
					refresh_week (null, null);
					break;
				case ViewMode.mensile:
					refresh_month (null, null);
					break;
				case ViewMode.annuale:
					refresh_year (null, null);
					break;
			}
			}
		}



        // selettore tuning componente
        void selector_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {

            string thisData = selectorInfo.getValueAsString();
            // A value equal to the last one handled is skipped, so a repeated date does not start
            // a second refresh.
            if (thisData != lastDataFromSelector)
            {
                lastDataFromSelector = thisData;
                Console.WriteLine("Grafico richiesto in data: " + thisData+" "+selectorInfo.parameterID);
                refresh();
            }

        }



		#endregion


		#region chart info Function
        // crea un nuovo grafico giornaliero
        public void prepareAxisDay(AxisChart assi, double min, double max)
        {

            // The axis is cleared first so that labels and lines from an earlier view are not
            // kept.
            assi.Clear(); 

            assi.setRGBAColor(colorData);
            assi.setAxisRGBAColor(colorAxis);
            assi.setGridRGBAColor(colorGrid);
            assi.setTextRGBAColor(colorText);

			assi._textSize = 12;
			assi._titleTextSize = 12;


            // valori asse X testo
            double scala = 1.0f / 24;
            // Each grid line is at i/24 across the width, running from 0 to 1 in height; hour 6
            // lands at 0.25 and hour 12 at 0.5.
            for (int i = 0; i <= 23; i++)
            {
                assi.AddXText(i.ToString());
                assi.AddLine(i * scala, 0, i * scala, 1, colorGrid + "A0");
            }
            assi.setMinMax(min, max);
            assi.yText = dayytext;
            assi.Refresh();
        }

		// crea un nuovo grafico settimanale
        public void prepareAxisWeek(AxisChart assi, double min, double max)
		{
            assi.Clear();

			// DayNames starts at Sunday, so i % 7 for i from 1 to 7 gives 1 through 6 and then 0,
			// putting Monday first and Sunday last.
			string[] a= CultureInfo.CurrentCulture.DateTimeFormat.DayNames;

			for (int i = 1; i <= 7; i++) {
				// Each label is the first three letters of the local day name, in upper case.
				assi.AddXText(a[i%7].ToUpper().Substring(0,3));
			}


			assi.setMinMax(min,max);
            assi.yText = weekytext;
            assi.Refresh();
		}

        // crea un nuovo grafico mensile
        public void prepareAxisMonth(AxisChart assi, double min, double max,DateTime day)
        {
            assi.Clear();

			assi._textSize = 10;
			assi._titleTextSize = 12;

            assi.setRGBAColor(colorData);
            assi.setAxisRGBAColor(colorAxis);
            assi.setGridRGBAColor(colorGrid);
            assi.setTextRGBAColor(colorText);

            // valori asse X testo
			for (int i = 1; i <= 31; i++) {
				
				// Labels 1 to 31 are added for every month, whatever its real length.
				assi.AddXText(i.ToString());
			}

            assi.setMinMax(min, max);
            assi.yText = monthytext;

            assi.Refresh();
        }
        // crea un nuovo grafico annuale
        public void prepareAxisYear(AxisChart assi, double min, double max)
        {
            assi.Clear();

            // MonthNames has 13 entries, the last one empty, so the loop reads only the first 12.
            string[] a = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;

            for (int i = 0; i < 12; i++)
            {
                assi.AddXText(a[i].ToUpper().Substring(0, 3));
            }

            assi.setMinMax(min, max);
            assi.yText = yearytext;

            assi.Refresh();
        }

        // ritorna il parametro recoder
        private Recorder.widgetFunction getRecorderWidget(EVEParameter param)
		{
			// Looks up the global Recorder_Base component and casts it; its widgets are searched
			// for the one recording the given parameter.
			Recorder_Plugin.Recorder_Base recorder = (Recorder_Plugin.Recorder_Base) GarvoTix.PlugIn.globalComponentList.searchOriginalUID("Recorder_Base");
			foreach (Recorder.widgetFunction iDataRecorderWidget in recorder.widgets) {
				// The first widget whose componentToRecord equals param is returned; when none
				// matches, the method returns null.
				if (iDataRecorderWidget.componentToRecord == param) {
					return iDataRecorderWidget;
				}
            }
            return null;
        }

        #endregion
    }

}
