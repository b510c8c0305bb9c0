/*
 * Builds a real-time chart widget and keeps it updated from recorded samples. When
 * Partials_InitComplete runs, it adds an optional axis layer and one data chart of the configured
 * type to chartContainer, then starts refreshTimer. Each tick starts a worker thread that calls
 * change_day. change_day reads the date from selectorInfo, redraws the data chart from the shared
 * dati list, serialises the whole container to JSON and hands it to mainComponent.updateValue. The
 * axis helpers rebuild assi labels and bounds for day, week, month and year views, while
 * getDayData and the counter routine turn cumulative readings into per-slot increases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;

using Logic.Components.EVE;

using GarvoTix;
using GarvoTix.libs.Charts;



namespace RealTimeChart_Plugin
{
    /// <summary>
    /// The configuration fields must hold their values before Partials_InitComplete runs, because
    /// it reads type1, the colours, minChart, maxChart, axis and updateTime once to build the
    /// charts and the timer; Dispose releases both timers.
    /// </summary>
    public class widgetFunction : IDisposable
    {
        /// <summary>
        /// mainComponent receives the serialised chart JSON; selectorInfo supplies the date string
        /// parsed in change_day.
        /// </summary>
        public EVEInfo mainComponent, selectorInfo, mainChart;
        public EVESwitchRelease refreshButton;
        /// <summary>
        /// Only its componentToRecord.parameterName is read here, for a console trace in
        /// getDayData.
        /// </summary>
        public Recorder.widgetFunction data1;
        /// <summary>
        /// When null, no data chart is created and getDayData returns null.
        /// </summary>
        public EVEParameter recoderParameter1;
        /// <summary>
        /// Chooses the data chart class in Partials_InitComplete and must match "Area", "Line" or
        /// "Bar" exactly.
        /// </summary>
        public string type1;
        public string options1, options2, options3;
        public string dayytext, monthytext, weekytext, yearytext;
        public string dayscale, monthscale, weekscale, yearscale;
        public string scale;
        /// <summary>
        /// Starting bounds for drawing; with autoScale off, values beyond 1.1 times these bounds
        /// are clipped.
        /// </summary>
        public double maxChart, minChart;

        public enum GraphType
        {
            Line = 0,
            Area = 1,
            Bar = 2
        }

        /// <summary>
        /// Refresh period in seconds; any value under 10, including the default -1, is raised to 10
        /// when the timer is set up.
        /// </summary>
        public int updateTime = -1;
        /// <summary>
        /// When true, the drawing routines widen min and max to fit the data; when false, values
        /// are clipped to the configured bounds.
        /// </summary>
        public bool autoScale = true;
        /// <summary>
        /// Shared sample list whose elements are read through the dynamic members value (numeric)
        /// and date (DateTime), so a missing member only fails at run time inside the drawing try
        /// blocks; getDayData removes entries from this same list, not from a copy.
        /// </summary>
        public List<dynamic> dati = new List<dynamic>();
        /// <summary>
        /// Slot length in seconds for getDayData, parsed with Convert.ToInt16; "3600" gives
        /// 86400/3600 = 24 slots.
        /// </summary>
        public string daytimeslice = "3600";
        public bool axis = true;
        /// <summary>
        /// Base colour strings; each use appends a two-character suffix, so one base yields several
        /// variants, e.g. colorGrid + "70" for grid lines and colorGrid + "A0" for hour lines.
        /// </summary>
        public String colorData = ("0xFFFFFFFF");
        public String colorText = ("0xFFFFFFFF");
        public String colorGrid = ("0xFFFFFFFF");
        public String colorAxis = ("0xFFFFFFFF");


        public EVESwitchRelease day, week, month, year;
        public EVETuner selector;

        public int seconds = 0;

        public int refreshTime = 0;
        public int last_readSeconds = 0;

        /// <summary>
        /// Both timers are released in Dispose; refreshTimer is configured and started in
        /// Partials_InitComplete.
        /// </summary>
        System.Timers.Timer updateTimer = new System.Timers.Timer();
        System.Timers.Timer refreshTimer = new System.Timers.Timer();

        public List<ChartBase> charts = new List<ChartBase>();
        /// <summary>
        /// fasce is the chart serialised by updateTimer_Elapsed.
        /// </summary>
        BarChart fasce = new BarChart();
        public ChartContainer chartContainer = new ChartContainer();
        /// <summary>
        /// Axis layer, added to the container only when axis is true; refreshDayGraphSensor still
        /// sets its bounds either way.
        /// </summary>
        public AxisChart assi = new AxisChart();


        Random rnd1 = new Random();

        public string infoFormat;

        public void Dispose()
        {
            updateTimer.Dispose();
            refreshTimer.Dispose();
        }
        public RealTimeChart_Base baseObject;

        public void configure()
        {

        }


        public enum ViewMode
        {
            giornaliero,
            settimanale,
            mensile,
            annuale,
        };

        /// <summary>
        /// Created once in Partials_InitComplete; change_day_date skips drawing while it is null.
        /// </summary>
        ChartBase graphData1;

        public ViewMode viewMode = ViewMode.giornaliero;


        void Partials_InitComplete(object sender, EventArgs e)
        {
            if (axis) chartContainer.Add(assi);

            if (recoderParameter1 != null)                
            {
                // type1 must be one of these three exact strings for graphData1 to be assigned
                // before the colour and bound calls below.
                switch (type1)
                {
                    case "Area":
                        graphData1 = new AreaChart(); break;
                    case "Line":
                        graphData1 = new LineChart(); break;
                    case "Bar":
                        graphData1 = new BarChart(); break;
                }                

                graphData1.setRGBAColor(colorData + "F0");

                // If setMin or setMax throws, the chart falls back to -1000..1000 and the problem
                // is reported through baseObject.EVEdebug.
                try
                {
                    graphData1.setMin(minChart);
                    graphData1.setMax(maxChart);
                }
                catch
                {
                    baseObject.EVEdebug("Min or Max value not set correctly -1000,1000 set as default", null);
                    graphData1.setMin(Convert.ToInt32(-1000));
                    graphData1.setMax(Convert.ToInt32(1000));
                }

                graphData1.unitMeasure = "";
                chartContainer.Add(graphData1);
            }

            // Example: updateTime -1 becomes 10, giving an Interval of 10000 ms; updateTime 30
            // gives 30000 ms.
            if (updateTime < 10) updateTime = 10;
            refreshTimer.Interval = updateTime * 1000;
            refreshTimer.Elapsed += refresh_Elapsed;
            refreshTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread raised by System.Timers.Timer; refresh then moves the
        /// redraw to its own thread.
        /// </summary>
        private void refresh_Elapsed(object sender, ElapsedEventArgs e)
        {
            refresh();
        }

        private void refresh()
        {
            // Aborts the previous worker, if one exists, before starting a new one, so a redraw
            // still running when the next tick arrives is cut off.
            KillTheThread();
            workerThread = new System.Threading.Thread(refreshThread);
            workerThread.Start();
        }

        System.Threading.Thread workerThread;

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
        private void KillTheThread()
        {
            if (workerThread != null)
            {
                workerThread.Abort();
            }
        }

        /// <summary>
        /// Redraws the day view for the selected date every time, because change_day_date resets
        /// viewMode to the day view.
        /// </summary>
        public void refreshThread()
        {
            Console.WriteLine("Refresh chart");
            change_day(null);
        }

        #region FUNZIONI ASSI
        /// <summary>
        /// Rebuilds the axis for a 24-hour view: applies the colours, adds labels 0 to 23 and a
        /// vertical line at i/24 of the width (hour 6 sits at 0.25), then stores the bounds and the
        /// y caption.
        /// </summary>
        public void prepareAxisDay(AxisChart assi, double min, double max)
        {
            assi.Clear();
            assi.setRGBAColor(colorData + "A0");
            assi.setAxisRGBAColor(colorAxis + "A0");
            assi.setGridRGBAColor(colorGrid + "70");
            assi.setTextRGBAColor(colorText + "A0");
            assi._textSize = 6;
            assi._titleTextSize = 12;

            // 1.0f/24 is computed in float and then widened, so line positions carry float
            // rounding.
            double stepG = 1.0f/24;
            
            for (int i = 0; i <= 23; i++)
            {
                assi.AddXText("" + i);
                assi.AddLine(i * stepG, 0.0, i * stepG, 1.0, colorGrid + "A0");
            }

            assi.setMinMax(min, max);
            assi.yText = dayytext;
            assi.Refresh();
        }

        /// <summary>
        /// Labels come from the current thread's culture, which change_day sets to it-IT on the
        /// thread that runs it.
        /// </summary>
        public void prepareAxisWeek(AxisChart assi, double min, double max)
        {
            assi.Clear();
            var weeksDays = CultureInfo.CurrentCulture.DateTimeFormat.DayNames;
            // DayNames starts with Sunday, so i % 7 over 1..7 gives indices 1..6 and then 0,
            // listing Monday first and Sunday last; each name is upper-cased and cut to three
            // characters.
            for (int i = 1; i <= 7; i++)
                assi.AddXText(weeksDays[i % 7].ToUpper().Substring(0, 3));

            assi.setMinMax(min, max);
            assi.yText = weekytext;
            assi.Refresh();
        }

        public void prepareAxisMonth(AxisChart assi, double min, double max)
        {
            assi.Clear();
            // Adds 32 labels, 0 to 31.
            for (int i = 0; i <= 31; i++)
                assi.AddXText("" + i);

            assi.setMinMax(min, max);
            assi.yText = monthytext;
            assi.Refresh();
        }

        public void prepareAxisYear(AxisChart assi, double min, double max)
        {
            assi.Clear();
            // MonthNames has thirteen entries; only the first twelve are used, abbreviated like
            // the week labels.
            var monthsName = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;
            for (int i = 0; i < 12; i++)
                assi.AddXText(monthsName[i].ToUpper().Substring(0, 3));

            assi.setMinMax(min, max);            
            assi.yText = yearytext;
            assi.Refresh();
        }
        #endregion

        /// <summary>
        /// Turns the cumulative readings in dati into per-slot increases across a day and appends
        /// two more entries: min, which stays 0, and the largest increase. Returns null without a
        /// parameter and an empty list when dati is empty; an exception inside the loop keeps the
        /// slots filled so far.
        /// </summary>
        public List<double> getDayData(DateTime date)
        {
            //se non c'è un parametro non ce facciamo niente
            if (recoderParameter1 == null) return null;
            Console.WriteLine(data1.componentToRecord.parameterName);

            //restituisce tutti gli eventi per la giornata data con due valori in più, il minimo e il massimo
            List<dynamic> data = null;

            try
            {
                // data is the same list object as dati, so the removals below change the shared
                // list that later redraws see.
                data = dati;
            }
            catch
            {
                return null;
            }

            double max = 0, min = 0;

            List<double> resultData = new List<double>();


            List<dynamic> da = new List<dynamic>();

            if (data.Count > 0)
            {
                try
                {
                    //elimina i campioni con valore nullo o negativo
                    int i = 0;
                    // Non-positive readings are removed in place; i only advances when an element
                    // is kept, so consecutive removals are not skipped.
                    while (i < data.Count - 1)
                    {
                        if (data[i].value <= 0)
                            data.RemoveAt(i);
                        else
                            i++;
                    }

                    if (data.Count > 0)
                    {

                        double currentValue = data[0].value;

                        int indexData = 0;
                        dynamic sample = 0;
                        DateTime currentTime;

                        // e.g. daytimeslice "900" gives 86400/900 = 96 slots; a value above 32767
                        // makes Convert.ToInt16 throw, which the catch below handles.
                        int timeslice = Convert.ToInt16(daytimeslice);

                        int timeslices = 86400 / timeslice;

                        sample = data[0];
                        currentTime = sample.date;

                        double lastValue = 0;

                        currentValue = data[0].value;
                        lastValue = currentValue;

                        DateTime time;
                        double first;

                        // Slots are pre-filled with 0 so the indexed assignment below works, and
                        // unreached slots stay 0 if the loop stops early.
                        for (int counter = 0; counter < timeslices; counter++)
                        {
                            resultData.Add(0);
                        }



                        time = DateTime.Now;
                        currentTime = data[0].date;
                        sample = data[0];
                        // first holds the counter value at the previous slot end and is seeded
                        // with the first reading, which is then removed from the list.
                        first = data[0].value;

                        data.RemoveAt(0);

                        for (int counter = 1; counter <= timeslices; counter++)
                        {
                            int time_x = (counter * timeslice);
                            // Advances while the current sample falls earlier in the day than the
                            // slot end, measured in seconds since midnight; time keeps the date of
                            // the last sample passed.
                            while ((((currentTime.Hour * 60 * 60) + (currentTime.Minute * 60) + currentTime.Second) < time_x) && indexData < data.Count)
                            {
                                lastValue = sample.value;
                                time = sample.date;
                                indexData++;

                                sample = data[indexData];
                                currentTime = sample.date;
                            }

                            // Ticks are 100 ns units, so dividing by 10,000,000 gives whole
                            // seconds between the last passed sample and the next one.
                            double ticks = (currentTime.Ticks - time.Ticks) / 10000000;
                            double diff = sample.value - lastValue;
                            double timeDiff = time_x - (time.Hour * 3600 + time.Minute * 60 + time.Second);
                            double percent = diff / ticks;
                            // Linear interpolation to the slot end: a reading of 100 taken 1800 s
                            // before the end and 160 taken 1800 s after gives a rate of 60/3600
                            // per second and a sum of 30, so the slot end value is 130.
                            double sum = timeDiff * percent;

                            lastValue = lastValue + sum;

                            // Stores the increase since the previous slot end and tracks the
                            // largest one in max.
                            double delta = lastValue - first;
                            resultData[counter - 1] = delta;
                            first = lastValue;

                            if (delta > max) max = delta;
                        }

                    }
                }
                catch
                {
                    Console.WriteLine("Data error in prepareDayData");
                }

                // min and max follow the slot values, so callers read the last two entries as
                // bounds.
                resultData.Add(min);
                resultData.Add(max);
            }

            return resultData;
        }

        #region GRAFICO GIORNALIERO CONTATORE

        //ridisegna un grafico di tipo contatore
        private void refreshDayGraphCounter(ChartBase chart, List<dynamic> data)
        {

            //è necessario recuperare il valore massimo per impostarlo come base del grafico
            double min = minChart;
            // max is seeded from maxChart, so autoScale only widens it beyond the configured top.
            double max = maxChart;



            //Resetto tutto
            chart.Clear();

            //creo una variabile locale di utilità
            List<dynamic> temp = new List<dynamic>();

            // Only a Bar chart gets bars; other chart types are cleared and just receive the
            // bounds below. data[0] is the baseline reading, and scanning starts at index 1.
            if (data.Count > 0)
            {
                try
                {
                    chart.Clear();

                    float tim = 0.0000115740740740741F;

                    //il primo valore da analizzare sempre
                    if (data.Count > 0)
                    {
                        double first = data[0].value;

                        if (chart.chartType == ChartBase.eChartType.Bar)
                        {
                            ((BarChart)chart).textSizeOfBars(10);

                            //scorriamo i dati da disegnare
                            //l'indice che utilizzo per tenere conto da WHILE
                            int indData = 0;
                            //il valore corrente
                            dynamic currentValue = 0;

                            //il dato temporale corrente
                            DateTime currentTime = data[0].date;


                            // The slot length is fixed at 3600 s here, giving 24 hourly bars
                            // whatever daytimeslice holds.
                            int timeslice = Convert.ToInt16("3600");
                            int timeslices = 86400 / timeslice;

                            currentValue = data[0].value;

                            currentTime = data[0].date;

                            double currentDouble = 0;

                            currentDouble = data[0].value;

                            indData++;


                            double lastValue = currentDouble;

                            for (int counter = 1; counter <= timeslices; counter++)
                            {
                                int timeslice_time = counter * timeslice;

                                if (indData < data.Count)
                                {
                                    currentTime = data[indData].date;
                                    // Consumes every sample earlier than the hour end, so
                                    // lastValue ends as the last reading inside this hour, or
                                    // keeps the previous hour's value if no sample fell in it.
                                    while (currentTime.TimeOfDay.TotalSeconds < timeslice_time && indData < data.Count)
                                    {

                                        currentValue = data[indData].value;

                                        currentTime = data[indData].date;

                                        if (currentTime.TimeOfDay.TotalSeconds < timeslice_time)
                                        {
                                            lastValue = currentValue;
                                            indData++;
                                        }
                                    }
                                }

                                // Bar height is the rise over the highest earlier reading; a drop
                                // gives 0 and first never decreases. For example, with a baseline
                                // of 50 and hourly readings of 40 and then 70, the bars are 0 and
                                // 20.
                                double sum = lastValue - first;
                                if (sum < 0) sum = 0;

                                if (lastValue > first) first = lastValue;

                                // Bar position grows linearly with the hour index, starting at 0
                                // for the first hour; each bar is 0.03 wide.
                                double ca = (counter - 1) * 60 * 60 * tim;

                                if (autoScale)
                                {
                                    Bar b = new Bar(ca, 0.03, "FF000000");
                                    BarItem d = new BarItem(sum, colorData + "E0");

                                    b.Add(d);
                                    ((BarChart)chart).Add(b);

                                    
                                    if (sum > max) max = sum;
                                }
                                else
                                {


                                    Bar b = new Bar(ca, 0.03, "FFFF0000");

                                    // With autoScale off, heights are capped at 1.1 times maxChart
                                    // instead of widening max.
                                    if (sum > maxChart * 1.1) sum = maxChart * 1.1;
                                    BarItem d = new BarItem(sum, colorData + "E0");
                                    b.Add(d);
                                    ((BarChart)chart).Add(b);
                                }
                            }
                        }


                    }
                }
                catch (Exception eh)
                {
                    Console.WriteLine(eh.Message);
                    Console.WriteLine(eh.StackTrace);
                }

            }

            // An all-zero top falls back to 100, then both bounds get a 10% margin: a maxChart of
            // 0 with no rise gives a top of 110, and a minChart of -20 gives -22.
            if (max == 0) max = 100;

            min = min * 1.1;
            max = max * 1.1;


                chart.setMax(max);
                chart.setMin(min);
            



            // assi is only updated when axis is true; prepareAxisDay sets the same bounds again.
            if (axis)
            {
                    assi.setMinMax(min, max);


                prepareAxisDay(assi, min, max);
            }

        }
        #endregion



        #region GRAFICO GIORNALIERO SENSORE

        //ridisegna un grafico di tipo sensore/termometro
        private void refreshDayGraphSensor(ChartBase chart, List<dynamic> data)
        {

            //è necessario recuperare il valore massimo per impostarlo come base del grafico
            double min = minChart;
            double max = maxChart;



            //Resetto tutto
            chart.Clear();

            //creo una variabile locale di utilità
            List<dynamic> temp = new List<dynamic>();

            if (data.Count > 0)
            {
                try
                {
                    chart.Clear();

                    float tmpF;

                    tmpF = 0.0000115740740740741F;

                    //il primo valore da analizzare sempre
                    if (data.Count > 0)
                    {
                        double first = data[0].value;
                        
                        // Only a Line chart receives points: x is seconds since midnight
                        // multiplied by tmpF, and y is the raw reading, starting from index 1.
                        if (chart.chartType == ChartBase.eChartType.Line)
                        {
                            //scorriamo i dati da disegnare
                            //l'indice che utilizzo per tenere conto
                            for (int i = 1; i < data.Count; i++)
                            {
                                dynamic value = data[i];
                                DateTime time = value.date;


                                // autoScale widens min and max to the readings; otherwise readings
                                // are clamped to 1.1 times minChart and maxChart.
                                if (autoScale)
                                {
                                    double tmp = value.value;
                                    double t = (time.Hour * 60 * 60) + (time.Minute * 60) + time.Second;
                                    chart.AddPoint(tmpF * t, tmp);
                                    
                                    if (tmp > max) max = tmp;
                                    if (tmp < min) min = tmp;
                                }
                                else
                                {
                                    double tmp = value.value;
                                    

                                    if (tmp > maxChart * 1.1) tmp = maxChart * 1.1;
                                    if (tmp < minChart * 1.1) tmp = minChart * 1.1;

                                    

                                    double t = (time.Hour * 60 * 60) + (time.Minute * 60) + time.Second;

                                    chart.AddPoint(tmpF * t, tmp);

                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception eh)
                {
                    Console.WriteLine(eh.Message);
                    Console.WriteLine(eh.StackTrace);
                }

            }
            // Bounds get a 30% margin, which moves a positive minimum upward: min 5 and max 40
            // become 6.5 and 52, while min -10 becomes -13.
            if (max == 0) max = 100;

            min = min * 1.3;
            max = max * 1.3;

            chart.setMax(max);
            chart.setMin(min);


            


                
                    // The axis bounds are set here without checking axis.
                    assi.setMinMax(min, max);
            

            prepareAxisDay(assi, min, max);

        }
        #endregion

        //cambia il giorno visualizzato
        public void change_day_date(DateTime d)
        {
            // viewMode is reset to the day view on every call.
            viewMode = ViewMode.giornaliero;

            //recupero la variabile dati per evitare problemi con un thread che potrebbe modificarne il valore
            List<dynamic> dataRecorded = dati;

            // Only the sensor routine is called, whatever the data chart type;
            // refreshDayGraphSensor adds points only to Line charts.
            if (graphData1 != null && dataRecorded != null)
                refreshDayGraphSensor(graphData1, dataRecorded);





            if (graphData1 != null)
            {
                // Colours are set after drawing; then the whole container, axis included, is
                // serialised and pushed to mainComponent.
                graphData1.setRGBAColor(colorData + "FF");
                graphData1.setBackgroundRGBAColor(("FFFFFF00"));

                string val = chartContainer.toJSONString();
                mainComponent.updateValue(val);
            }


        }

        public void change_day(object sender = null, ComponentChangeEventArgs ca = null)
        {
            // Setting it-IT on the current thread makes Convert.ToDateTime parse the selector text
            // with Italian day-month order, and it affects later culture-dependent formatting on
            // this thread.
            var ci = new CultureInfo("it-IT");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;

            DateTime date;

            date = DateTime.Now.Date;
            try
            {
                // An unparsable selector value falls back to today's date at midnight.
                date = Convert.ToDateTime(selectorInfo.getValueAsString());

                Console.WriteLine("--> Data selezionata: " + date.ToString());
            }
            catch
            {
                date = DateTime.Now.Date;
            }


            change_day_date(date);
        }

        /// <summary>
        /// Removes the first bar of charts[0] and pushes fasce's JSON wrapped in a one-element
        /// array; the cast throws if charts is empty or charts[0] is not a BarChart.
        /// </summary>
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //grafico per i numeri
            ((BarChart)(object)(charts[0])).Remove(0);

            //grafico per il contatore delle ore luce
            string s4 = charts[1].toJSONString();

            string chartString = fasce.toJSONString();


            mainComponent.updateValue("[" + chartString + "]");

        }

        public void component_Change(object sender, ComponentChangeEventArgs ca)
        {
            if (ca.comp.value.ToString().ToUpper() == "TRUE")
            {
            }
        }


        private void s_numberChart_Change(object sender, ComponentChangeEventArgs ca)
        {
            Console.WriteLine("add 1");
        }
    }



}
