/*
 * Builds one combined bar chart from the production, immission and consumption series of matching
 * Chart_Base widgets, and writes it as a JSON string into the destination parameter. configure
 * defers setup until Chart_Base has finished initialising. recorders_InitComplete then resolves
 * the widgets, fills the chart container and hooks the day, week, month and year switches and the
 * selector. Each change_* method turns the selector value into a date counted from 1 January 2015,
 * reads one series per widget and moves immission that exceeds production into the next slot. It
 * then gives one shared min/max to all bar charts and the axis, and pushes the serialised
 * container. The viewMode field remembers the last view drawn, so a selector change redraws that
 * same view.
 */
using System;
using System.Collections.Generic;
using EVE;
using Logic.Components.EVE;
using GarvoTix;
using System.Globalization;
using System.Threading;
using GarvoTix.libs.Charts;
using Chart_Plugin;


namespace ChartEnergy
{
    /// <summary>
    /// The axis and the three bar charts are created once per instance and reused: every redraw
    /// clears and refills them instead of building new objects, so the container keeps the same
    /// members.
    /// </summary>
    public class widgetFunction
    {
        /// <summary>
        /// Used here only to name this widget in the debug messages logged when a period switch is
        /// missing.
        /// </summary>
        public EVEInfo mainComponent;
        /// <summary>
        /// Supplies EVEdebug, the logging call used when a period switch is not configured.
        /// </summary>
        public ChartEnergy_Plugin.ChartEnergy_Base baseObject;
        /// <summary>
        /// These three parameters are compared by reference against each Chart_Base widget's
        /// mainComponent in getChartWidget to find the widget that supplies the series.
        /// </summary>
        public EVEParameter production;
        public EVEParameter immission;
        public EVEParameter consumption;
        /// <summary>
        /// Receives the JSON text of chartContainer at the end of every successful redraw.
        /// </summary>
        public EVEParameter destination;

        /// <summary>
        /// Each colour string is passed on with a two-character suffix: "00" on the bar chart
        /// itself and "E0" on each bar item.
        /// </summary>
        public String color_production;
        public String color_immission;
        public String color_consumption;

        /// <summary>
        /// Holds the axis first and then only the bar charts whose widget was found; toJSONString
        /// on it is the value sent to destination.
        /// </summary>
        public ChartContainer chartContainer = new ChartContainer();

        public AxisChart assi = new AxisChart();
        /// <summary>
        /// Null until recorders_InitComplete runs, and still null afterwards if no widget matches
        /// the parameter; the redraws then use zero-filled lists instead.
        /// </summary>
        Chart_Plugin.widgetFunction chart_production = null;
        Chart_Plugin.widgetFunction chart_immission = null;
        Chart_Plugin.widgetFunction chart_consumption = null;

        /// <summary>
        /// Filled by the redraws: production bars, immission bars, and consumption bars stacked
        /// with the production/immission difference.
        /// </summary>
        BarChart bar_produzione = new BarChart();
        BarChart bar_immissione = new BarChart();
        BarChart bar_consumo = new BarChart();

        /// <summary>
        /// When set, it shows the chosen date as day/month/year text; the week view also appends
        /// the weekday name.
        /// </summary>
        public EVEInfo selectorInfo;
        /// <summary>
        /// Each switch redraws its view on its toOFF event. A switch left null is only logged, and
        /// that view can then be reached only while viewMode already holds it.
        /// </summary>
        public EVESwitchRelease day;
        public EVESwitchRelease week;
        public EVESwitchRelease month;
        public EVESwitchRelease year;

        /// <summary>
        /// Y-axis captions, one per view, copied into assi.yText by the matching prepareAxis
        /// method.
        /// </summary>
        public String dayytext;
        public String monthytext;
        public String weekytext;
        public String yearytext;

        /// <summary>
        /// Multipliers applied to every bar value of their view; the value 0 means no scaling
        /// (factor 1).
        /// </summary>
        public double dayscale = 0;
        public double monthscale = 0;
        public double weekscale = 0;
        public double yearscale = 0;

        /// <summary>
        /// Its integer value is read as a day of the year: 1 gives 1 Jan 2015, 32 gives 1 Feb 2015.
        /// </summary>
        public EVETuner selector = null;
        /// <summary>
        /// Set at the start of each change_* method, and read by selector_Change to decide which
        /// view to redraw.
        /// </summary>
        public ViewMode viewMode;

        /// <summary>
        /// Must run before any chart appears, because it is the only path that leads to
        /// recorders_InitComplete.
        /// </summary>
        public void configure()
        {
            // The chart widgets are resolved only after the chart base has signalled InitComplete
            // (or at once when it already has). Until then, the chart_* fields stay null.
            EVESuperBase chartsBase = (EVESuperBase)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("Chart_Base");
            chartsBase.InitComplete += recorders_InitComplete;
            if (chartsBase.initCompleted) recorders_InitComplete(null, null);
        }

        private void recorders_InitComplete(Object sender, EventArgs e)
        {
            // Each lookup searches the Chart_Base widget list for the widget whose mainComponent
            // is the given parameter.
            chart_production = getChartWidget(production);
            chart_immission = getChartWidget(immission);
            chart_consumption = getChartWidget(consumption);

            // The axis is added before any bar chart, so it comes first in the serialised
            // container.
            chartContainer.Add(assi);

            if (chart_production != null)
            {
                // A bar chart is added only when its widget exists. The colour given to the chart
                // object carries the "00" suffix, while the bar items get "E0".
                bar_produzione.setRGBAColor(color_production + "00");
                chartContainer.Add(bar_produzione);
            }
            if (chart_immission != null)
            {
                bar_immissione.setRGBAColor(color_immission + "00");
                chartContainer.Add(bar_immissione);
            }
            if (chart_consumption != null)
            {
                bar_consumo.setRGBAColor(color_consumption + "00");
                chartContainer.Add(bar_consumo);
            }

            // The handlers are attached to toOFF, so a view changes when its switch is released.
            if (day != null) {
                day.toOFF += change_day;
            } else
            {
                baseObject.EVEdebug("in " + mainComponent.uid + " the pulse component to select the DAY is missing"); 
            }

            if (week != null)
            {
                week.toOFF += change_week;
            }
            else
            {
                baseObject.EVEdebug("in " + mainComponent.uid + " the pulse component to select the WEEK is missing");
            }

            if (month != null)
            {
                month.toOFF += change_month;
            }
            else
            {
                baseObject.EVEdebug("in " + mainComponent.uid + " the pulse component to select the MONTH is missing");
            }

            if (year != null)
            {
                year.toOFF += change_year;
            }
            else
            {
                baseObject.EVEdebug("in " + mainComponent.uid + " the pulse component to select the YEAR is missing");
            }

            // A selector change redraws the current view with the new date instead of switching
            // views.
            if (selector != null) selector.Change += selector_Change;
               
            // Draws the day view once at start-up, which also sets viewMode to day.
            change_day();
        }

        /// <summary>
        /// Rebuilds the axis with 24 hour labels, 0 through 23, one per hourly bar slot. It also
        /// sets the range and the day caption, then refreshes.
        /// </summary>
        public void prepareAxisDay(AxisChart assi, double min, double max)
        {
            assi.Clear();
            assi.setRGBAColor("FFFFFF23");
            assi.setTextRGBAColor("FFFFFF80");
            for (int i = 0; i <= 23; i++)
            {
                assi.AddXText(i.ToString());
            }
            assi.setMinMax(min, max);
            assi.yText = this.dayytext;
            assi.Refresh();
        }
        /// <summary>
        /// Labels run Monday to Sunday in Italian abbreviations, which matches change_week moving
        /// the date back to the Monday of its week.
        /// </summary>
        public void prepareAxisWeek(AxisChart assi, double min, double max)
        {
            assi.Clear();
            string oggi = DateTime.Now.ToString("DDDD");
            assi.AddXText("LUN");
            assi.AddXText("MAR");
            assi.AddXText("MER");
            assi.AddXText("GIO");
            assi.AddXText("VEN");
            assi.AddXText("SAB");
            assi.AddXText("DOM");
            assi.setAlpha("80");
            assi.setMinMax(min, max);
            assi.yText = this.weekytext;
            assi.Refresh();
        }
        /// <summary>
        /// Adds labels 0 through 31 and applies the given range and the month caption.
        /// </summary>
        public void prepareAxisMonth(AxisChart assi, double min, double max)
        {
            assi.Clear();
            for (int i = 0; i <= 31; i++)
            {
                assi.AddXText(i.ToString());
            }
            assi.setAlpha("80");
            assi.setMinMax(min, max);
            assi.yText = this.monthytext;
            assi.Refresh();
        }
        /// <summary>
        /// Adds twelve Italian month abbreviations, one per monthly bar slot, then applies the
        /// range and the year caption.
        /// </summary>
        public void prepareAxisYear(AxisChart assi, double min, double max)
        {
            assi.Clear();
            assi.AddXText("GEN");
            assi.AddXText("FEB");
            assi.AddXText("MAR");
            assi.AddXText("APR");
            assi.AddXText("MAG");
            assi.AddXText("GIU");
            assi.AddXText("LUG");
            assi.AddXText("AGO");
            assi.AddXText("SET");
            assi.AddXText("OTT");
            assi.AddXText("NOV");
            assi.AddXText("DIC");
            
            assi.setAlpha("80");
            assi.setMinMax(min, max);
            assi.yText = this.yearytext;
            assi.Refresh();
        }

        /// <summary>
        /// Dispatches on viewMode, so the chart keeps the period last chosen by a switch; any other
        /// value does nothing.
        /// </summary>
        void selector_Change(object sender, ComponentChangeEventArgs ca)
        {
            switch (this.viewMode)
            {
                case ViewMode.day:
                    change_day();
                    break;
                case ViewMode.week:
                    change_week();
                    break;
                case ViewMode.month:
                    change_month();
                    break;
                case ViewMode.year:
                    change_year();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Redraws the hourly view for one day. If a data fetch throws, it returns early and
        /// destination keeps its previous value. The outer catch swallows any other exception in
        /// the same way.
        /// </summary>
        void change_day(object sender = null, ComponentChangeEventArgs ca = null)
        {

            try { 
            this.viewMode = ViewMode.day;
            // The culture is set on the current thread and stays in force after this method
            // returns, for any later code on that thread.
            var language = new CultureInfo("it-IT");
            Thread.CurrentThread.CurrentCulture = language;


            // Example: with a selector value of 60 the date is 1 Jan 2015 plus 59 days, i.e. 1 Mar
            // 2015. Without a selector, today's day-of-year is used instead.
            DateTime date = DateTime.Parse("2015/01/01");
            if (this.selector != null)
                date = date.AddDays(selector.getValueAsInt() - 1);
            else
                date = date.AddDays(DateTime.Now.DayOfYear - 1);

            DayOfWeek dow = date.DayOfWeek;

            if (this.selectorInfo != null)
                selectorInfo.updateValue(date.Day + "/" + date.Month + "/" + date.Year);

            // The production widget is moved to the chosen date before its day data is read.
            chart_production?.change_day_date(date);
            List<double> products = null;
            try
            {
                // An absent chart counts as zero in every slot (24 hours, then min and max), as
                // the later passes read production and immission by slot. The week, month and
                // year views do the same with their own slot counts.
                products = chart_production == null ? new List<double>(new double[26]) : chart_production.getDayData(date);
            }
            catch
            {
                return;
            }

            double min = 0;
            double max = 0;
            double scale = 1;

            // Example: dayscale 0.001 turns a raw value of 2500 into a bar of 2.5.
            if (this.dayscale != 0)
            {
                scale = this.dayscale;
            }

            // An empty list skips the pass, and the previous bars remain in the chart. A list
            // shorter than 24 entries throws inside the loop, which the outer catch ends silently.
            if (products.Count > 0)
            {
                // Each hour gets a slot of 1/24 of the width. The three series sit at offsets 0,
                // 0.01 and 0.02 inside that slot, each 0.01 wide.
                double width = (1.0f / 24);
                ((ChartBase)bar_produzione).Clear();
                for (int i = 0; i < 24; i++)
                {
                    bar_produzione.textSizeOfBars(10);

                    Bar barINST = new Bar(width * i, 0.01, "FF000000");
                    double bar_val = products[i] * scale;
                    barINST.Add(new BarItem(bar_val, this.color_production + "E0"));
                    bar_produzione.Add(barINST);

                    // Because min and max start at 0, the shared range always includes zero, even
                    // when all values are positive.
                    if (bar_val > max) max = bar_val;
                    if (bar_val < min) min = bar_val;
                }
            }

            




            List<double> immission = null;
            try
            {
                immission = chart_immission == null ? new List<double>(new double[26]) : chart_immission.getDayData(date);
            }
            catch
            {
                return;
            }

            if (immission.Count > 0)
            {
                double width = (1.0f / 24);
                ((ChartBase)bar_immissione).Clear();
                for (int i = 0; i < 24; i++)
                {

                    // When immission exceeds production in a slot, 1.05 times the excess moves to
                    // the next slot. Example: production 2 and immission 3 give an excess of 1, so
                    // the next slot gains 1.05 and this slot drops to 1.95. Hour 23 can write
                    // index 24, which exists because the list has more than 24 entries.
                    if (products[i] < immission[i])
                    {
                        immission[i+1] += (immission[i] - products[i]) * 1.05;
                        immission[i] -= (immission[i] - products[i]) * 1.05;
                    }

                    bar_immissione.textSizeOfBars(10);

                    Bar barINST = new Bar(width * i+0.01, 0.01, "FF000000");
                    double bar_val = immission[i] * scale;
                    barINST.Add(new BarItem(bar_val, this.color_immission + "E0"));
                    bar_immissione.Add(barINST);

                    if (bar_val > max) max = bar_val;
                    if (bar_val < min) min = bar_val;
                }
            }



            
            chart_consumption?.change_day_date(date);
            List<double> consumption = null;
            try
            {
                consumption = chart_consumption == null ? new List<double>(new double[26]) : chart_consumption.getDayData(date);
            }
            catch
            {
                return;
            }

            try{
            if (consumption.Count > 0)
            {

                // Consumption is negated over the whole list, so its bars point below zero.
                for (int i = 0; i < consumption.Count; i++)
                {
                    consumption[i] = -consumption[i];
                }

                double width = (1.0f / 24);
                ((ChartBase)bar_consumo).Clear();
                for (int i = 0; i < 24; i++)
                {
                    bar_consumo.textSizeOfBars(10);

                    Bar barINST = new Bar(width * i + 0.02, 0.01, "FF000000");
                    
                    // Each consumption bar stacks two items. The first is immission minus
                    // production, using the immission values already shifted above. The second is
                    // the negated consumption. The sum of both is what enters the min/max check.
                    double bar_val_IMMISSION = -(products[i] - immission[i]) * scale;
                    barINST.Add(new BarItem(bar_val_IMMISSION, "FFFF00E0"));

                    double bar_val = consumption[i] * scale;
                    barINST.Add(new BarItem(bar_val, this.color_consumption + "E0"));
                    bar_consumo.Add(barINST);

                    if (bar_val + bar_val_IMMISSION > max) max = bar_val + bar_val_IMMISSION;
                    if (bar_val + bar_val_IMMISSION < min) min = bar_val + bar_val_IMMISSION;
                }

            }
            }catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

                ((ChartBase)bar_produzione).setMinMax(min * 1.2, max * 1.2);
                ((ChartBase)bar_immissione).setMinMax(min * 1.2, max * 1.2);
               ((ChartBase)bar_consumo).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)assi).setMinMax(min * 1.2, max * 1.2);
            // Every bar chart and the axis share the same range, widened by 20%. Example: a min of
            // -40 and a max of 50 become -48 and 60.
            this.prepareAxisDay(assi, min * 1.2, max * 1.2);

            // The JSON is produced only after all three bar charts and the axis have been updated.
            String value = chartContainer.toJSONString();
            destination.updateValue(value);
            }
            catch
            {
            }
            return;
        }

        /// <summary>
        /// Redraws the seven-day view starting from the Monday of the selected date's week. This
        /// method has no try/catch of its own, so an exception passes to whatever raised the event.
        /// </summary>
        void change_week(object sender=null, ComponentChangeEventArgs ca=null)
        {
            this.viewMode = ViewMode.week;
            var language = new CultureInfo("it-IT");
            Thread.CurrentThread.CurrentCulture = language;


            DateTime date = DateTime.Parse("2015/01/01");
            // The selector is used without a null check here, unlike in change_day.
            date = date.AddDays(selector.getValueAsInt() - 1);

            DayOfWeek dow = date.DayOfWeek;

            if (this.selectorInfo != null)
                selectorInfo.updateValue(date.Day + "/" + date.Month + "/" + date.Year+" "+dow.ToString());

            
            // The result moves the date back to Monday. Example: Wednesday (3) gives -(9) % 7 =
            // -2, Sunday (0) gives -6, and Monday (1) gives 0.
            int daysToSubtract = -((int)date.DayOfWeek + 6) % 7;
            date = date.AddDays(daysToSubtract);

            double scale = 1;
            if (this.weekscale != 0)
            {
                scale = this.weekscale;
            }
            
            chart_production?.change_day_date(date);
            // A missing widget yields nine zeros, seven day slots plus two more. That leaves room
            // for the immission pass to write index i+1 on the last day.
            List<double> prod = chart_production == null ? new List<double>(new double[9]) : chart_production.getWeekData(date);

            double min = 0;
            double max = 0;
            double DAYS = 7;

            // Each day slot is 1/7 wide. Ninety percent of it is split into three bars of about
            // 0.0429 each, placed at offsets 0, width and 2·width.
            double width = (1.0 / DAYS) * 0.9 / 3;
            double spazio = 1.0 / DAYS;

            if (prod.Count > 0)
            {

                ((ChartBase)bar_produzione).Clear();
                // DAYS is a double, so the loop compares an int counter with 7.0; the counter
                // still indexes the lists as usual.
                for (int i = 0; i < DAYS; i++)
                {
                    bar_produzione.textSizeOfBars(10);

                    Bar bar = new Bar(spazio * i, width, "FF000000");


                    bar.Add(new BarItem(prod[i] * scale, this.color_production + "E0"));
                    bar_produzione.Add(bar);

                    if (prod[i] * scale > max) max = prod[i] * scale;
                    if (prod[i] * scale < min) min = prod[i] * scale;
                }
            }


            chart_immission?.change_day_date(date);
            List<double> immiss = chart_immission == null ? new List<double>(new double[9]) : chart_immission.getWeekData(date);
            if (immiss.Count > 0)
            {
                ((ChartBase)bar_immissione).Clear();
                for (int i = 0; i < DAYS; i++)
                {
                    // This is the same carry-over rule as in the day view: 1.05 times any excess
                    // of immission over production moves to the following day.
                    if (prod[i] < immiss[i])
                    {
                        immiss[i + 1] += (immiss[i] - prod[i]) * 1.05;
                        immiss[i] -= (immiss[i] - prod[i]) * 1.05;
                    }

                    bar_immissione.textSizeOfBars(10);

                    // Immission bars sit one bar width to the right of the production bar in the
                    // same day slot.
                    Bar bar = new Bar((spazio * i) + width, width, "FF000000");
                    
                    bar.Add(new BarItem(immiss[i] * scale, this.color_immission + "E0"));
                    bar_immissione.Add(bar);

                    if (immiss[i] * scale > max) max = immiss[i] * scale;
                    if (immiss[i] * scale < min) min = immiss[i] * scale;
                }
            }

            chart_consumption?.change_day_date(date);
            List<double> consum = chart_consumption == null ? new List<double>(new double[9]) : chart_consumption.getWeekData(date);
            try
            {
                if (consum.Count > 0)
                {

                    for (int i = 0; i < consum.Count; i++)
                    {
                        consum[i] = -consum[i];
                    }

                    ((ChartBase)bar_consumo).Clear();
                    for (int i = 0; i < DAYS; i++)
                    {
                        bar_consumo.textSizeOfBars(10);

                        // The stacked consumption bar takes the third position in the slot, at two
                        // bar widths from the slot start.
                        Bar bar = new Bar((spazio * i) + (width * 2), width, "FF000000");

                        double bar_val_IMMISSION = -(prod[i] - immiss[i]) * scale;
                        bar.Add(new BarItem(bar_val_IMMISSION, "FFFF00E0"));

                        bar.Add(new BarItem(consum[i] * scale, this.color_consumption + "E0"));
                        bar_consumo.Add(bar);

                        if (consum[i] * scale + bar_val_IMMISSION > max) max = consum[i] * scale + bar_val_IMMISSION;
                        if (consum[i] * scale + bar_val_IMMISSION < min) min = consum[i] * scale + bar_val_IMMISSION;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            
            
            ((ChartBase)bar_produzione).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)bar_immissione).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)bar_consumo).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)assi).setMinMax(min * 1.2, max * 1.2);
            // The axis gets the same 20%-widened range as the three bar charts, then the
            // Monday-first labels.
            this.prepareAxisWeek(assi, min * 1.2, max * 1.2);
            
            String value = chartContainer.toJSONString();
            destination.updateValue(value);
            return;
        }

        /// <summary>
        /// Redraws a per-day view of the month containing the selected date. Any exception is
        /// written to the console, and destination then keeps its previous value.
        /// </summary>
        void change_month(object sender=null, ComponentChangeEventArgs ca=null)
        {
            try {
            this.viewMode = ViewMode.month;
            var language = new CultureInfo("it-IT");
            Thread.CurrentThread.CurrentCulture = language;


            DateTime date = DateTime.Parse("2015/01/01");
            date = date.AddDays(selector.getValueAsInt() - 1);

            DayOfWeek dow = date.DayOfWeek;

            if (this.selectorInfo != null)
                selectorInfo.updateValue(date.Day + "/" + date.Month + "/" + date.Year);

            // Moves the date back to the first of its month. Example: 14 Feb gives -13, which
            // lands on 1 Feb.
            int daysToSubtract = -(date.Day - 1);
            date = date.AddDays(daysToSubtract);

            chart_production?.change_day_date(date);
            // A missing widget yields 33 zeros, enough for 31 day slots plus the carry-over write
            // at index 31.
            List<double> prod = chart_production == null ? new List<double>(new double[33]) : chart_production.getMonthData(date);


            double min = 0;
            double max = 0;
            double DAYS = 31;
            double scale = 1;
            
            if (this.monthscale != 0)
            {
                scale = this.monthscale;
            }

            // The slot width is 1/31 whatever the month length. The three bars share 90% of each
            // slot.
            double width = (1.0 / DAYS) * 0.9 / 3;
            double spazio = 1.0 / DAYS;

            if (prod.Count > 0)
            {

                ((ChartBase)bar_produzione).Clear();
                // Exactly 31 bars are drawn, so the source list must have at least 31 entries (32
                // when the carry-over reaches the last day).
                for (int i = 0; i < DAYS; i++)
                {
                    bar_produzione.textSizeOfBars(10);

                    Bar bar = new Bar(spazio * i, width, "FF000000");


                    bar.Add(new BarItem(prod[i] * scale, this.color_production + "E0"));
                    bar_produzione.Add(bar);

                    if (prod[i] * scale > max) max = prod[i] * scale;
                    if (prod[i] * scale < min) min = prod[i] * scale;
                }
            }

            chart_immission?.change_day_date(date);
            List<double> immiss = chart_immission == null ? new List<double>(new double[33]) : chart_immission.getMonthData(date);
            if (immiss.Count > 0)
            {
                ((ChartBase)bar_immissione).Clear();
                for (int i = 0; i < DAYS; i++)
                {

                    // Excess immission carries into the next day with the 1.05 factor, as in the
                    // other views.
                    if (prod[i] < immiss[i])
                    {
                        immiss[i + 1] += (immiss[i] - prod[i]) * 1.05;
                        immiss[i] -= (immiss[i] - prod[i]) * 1.05;
                    }

                    bar_immissione.textSizeOfBars(10);

                    Bar bar = new Bar((spazio * i) + width, width, "FF000000");

                    bar.Add(new BarItem(immiss[i] * scale, this.color_immission + "E0"));
                    bar_immissione.Add(bar);

                    if (immiss[i] * scale > max) max = immiss[i] * scale;
                    if (immiss[i] * scale < min) min = immiss[i] * scale;
                }
            }

            
            chart_consumption?.change_day_date(date);
            List<double> consum = chart_consumption == null ? new List<double>(new double[33]) : chart_consumption.getMonthData(date);
            try
            {
                if (consum.Count > 0)
                {

                    for (int i = 0; i < consum.Count; i++)
                    {
                        consum[i] = -consum[i];
                    }

                    ((ChartBase)bar_consumo).Clear();
                    for (int i = 0; i < DAYS; i++)
                    {
                        bar_consumo.textSizeOfBars(10);

                        Bar bar = new Bar((spazio * i) + (width * 2), width, "FF000000");

                        // The first stacked item is the immission-minus-production difference,
                        // taken after the carry-over has been applied.
                        double bar_val_IMMISSION = -(prod[i] - immiss[i]) * scale;
                        bar.Add(new BarItem(bar_val_IMMISSION, "FFFF00E0"));

                        bar.Add(new BarItem(consum[i] * scale, this.color_consumption + "E0"));
                        bar_consumo.Add(bar);

                        if (consum[i] * scale + bar_val_IMMISSION > max) max = consum[i] * scale + bar_val_IMMISSION;
                        if (consum[i] * scale + bar_val_IMMISSION < min) min = consum[i] * scale + bar_val_IMMISSION;
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }


            ((ChartBase)bar_produzione).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)bar_immissione).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)bar_consumo).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)assi).setMinMax(min * 1.2, max * 1.2);
            // The axis is rebuilt with the month labels and the same widened range used by the bar
            // charts.
            this.prepareAxisMonth(assi, min * 1.2, max * 1.2);

            String value = chartContainer.toJSONString();
            destination.updateValue(value);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            return;
        }

        /// <summary>
        /// Redraws twelve monthly slots for the year of the selected date. Unlike the month and
        /// week views, the selected date is passed on unchanged and is not moved to the start of a
        /// period.
        /// </summary>
        void change_year(object sender = null, ComponentChangeEventArgs ca = null)
        {
            try {
            // Nothing is drawn while the year switch reports itself active. This method is also
            // reached from selector_Change, so that call is skipped in the same state.
            if (this.year.isActive()) return;
            this.viewMode = ViewMode.year;
            var language = new CultureInfo("it-IT");
            Thread.CurrentThread.CurrentCulture = language;


            DateTime date = DateTime.Parse("2015/01/01");
            date = date.AddDays(selector.getValueAsInt() - 1);

            DayOfWeek dow = date.DayOfWeek;

            if (this.selectorInfo != null)
                selectorInfo.updateValue(date.Day + "/" + date.Month + "/" + date.Year);

            chart_production?.change_day_date(date);
            // A missing widget yields 14 zeros: twelve month slots, plus room for the carry-over
            // write at index 12.
            List<double> prod = chart_production == null ? new List<double>(new double[14]) : chart_production.getYearData(date);


            double min = 0;
            double max = 0;
            double DAYS = 12;
            double scale = 1;
            
            if (this.yearscale != 0)
            {
                scale = this.yearscale;
            }


            // Each month slot is 1/12 wide, and three bars of 0.025 each fill 90% of it.
            double width = (1.0 / DAYS) * 0.9 / 3;
            double spazio = 1.0 / DAYS;

            if (prod.Count > 0)
            {

                ((ChartBase)bar_produzione).Clear();
                for (int i = 0; i < DAYS; i++)
                {
                    bar_produzione.textSizeOfBars(10);

                    Bar bar = new Bar(spazio * i, width, "FF000000");


                    bar.Add(new BarItem(prod[i] * scale, this.color_production + "E0"));
                    bar_produzione.Add(bar);

                    if (prod[i] * scale > max) max = prod[i] * scale;
                    if (prod[i] * scale < min) min = prod[i] * scale;
                }
            }


            chart_immission?.change_day_date(date);
            List<double> immiss = chart_immission == null ? new List<double>(new double[14]) : chart_immission.getYearData(date);
            if (immiss.Count > 0)
            {
                ((ChartBase)bar_immissione).Clear();
                for (int i = 0; i < DAYS; i++)
                {

                    // Excess immission carries into the next month with the 1.05 factor; December
                    // writes index 12.
                    if (prod[i] < immiss[i])
                    {
                        immiss[i + 1] += (immiss[i] - prod[i]) * 1.05;
                        immiss[i] -= (immiss[i] - prod[i]) * 1.05;
                    }

                    bar_immissione.textSizeOfBars(10);

                    Bar bar = new Bar((spazio * i) + width, width, "FF000000");

                    bar.Add(new BarItem(immiss[i] * scale, this.color_immission + "E0"));
                    bar_immissione.Add(bar);

                    if (immiss[i] * scale > max) max = immiss[i] * scale;
                    if (immiss[i] * scale < min) min = immiss[i] * scale;
                }
            }


            
            chart_consumption?.change_day_date(date);
            List<double> consum = chart_consumption == null ? new List<double>(new double[14]) : chart_consumption.getYearData(date);
            try
            {
                if (consum.Count > 0)
                {

                    for (int i = 0; i < consum.Count; i++)
                    {
                        consum[i] = -consum[i];
                    }

                    ((ChartBase)bar_consumo).Clear();
                    for (int i = 0; i < DAYS; i++)
                    {
                        bar_consumo.textSizeOfBars(10);

                        Bar bar = new Bar((spazio * i) + (width * 2), width, "FF000000");

                        // The stacked consumption bar first shows immission minus production, then
                        // the negated consumption.
                        double bar_val_IMMISSION = -(prod[i] - immiss[i]) * scale;
                        bar.Add(new BarItem(bar_val_IMMISSION, "FFFF00E0"));

                        bar.Add(new BarItem(consum[i] * scale, this.color_consumption + "E0"));
                        bar_consumo.Add(bar);

                        if (consum[i] * scale + bar_val_IMMISSION > max) max = consum[i] * scale + bar_val_IMMISSION;
                        if (consum[i] * scale + bar_val_IMMISSION < min) min = consum[i] * scale + bar_val_IMMISSION;
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }


            ((ChartBase)bar_produzione).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)bar_immissione).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)bar_consumo).setMinMax(min * 1.2, max * 1.2);
            ((ChartBase)assi).setMinMax(min * 1.2, max * 1.2);
            // The shared range goes to the axis together with the twelve month labels, just before
            // serialisation.
            this.prepareAxisYear(assi, min * 1.2, max * 1.2);

            String value = chartContainer.toJSONString();
            destination.updateValue(value);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }

            return;
        }

        /// <summary>
        /// Looks Chart_Base up again on each call and returns the first of its widgets whose
        /// mainComponent is this parameter.
        /// </summary>
        private Chart_Plugin.widgetFunction getChartWidget(EVEParameter param)
        {
            Chart_Plugin.Chart_Base chart_base = (Chart_Plugin.Chart_Base)PlugIn.globalComponentList.searchOriginalUID("Chart_Base");

            foreach (Chart_Plugin.widgetFunction widget in chart_base.widgets)
            {
                // The cast to object forces a reference comparison, so only the very same
                // parameter instance matches.
                if ((object)widget.mainComponent == param)
                {
                    return widget;
                }
            }

            // This is returned when no widget matches. The caller then leaves that bar chart out
            // of the container, and the redraws count that series as zero.
            return null;
        }

        /// <summary>
        /// Tells selector_Change which of the four redraw methods to call.
        /// </summary>
        public enum ViewMode
        {
            day,
            week,
            month,
            year
        }
    }

}
