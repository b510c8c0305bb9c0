/*
 * Redraws a chart widget for a selected day, week, month or year, and reads and writes integer
 * values in the components_stats SQLite table. The week, month and year handlers share one
 * pipeline. Each reads the date from selectorInfo, shifts it by datepickeroffset, resolves data1
 * from recoderParameter1 on first use, and moves the date back to the start of its period. They
 * then build three line charts for "MEASURE VALUE" data or one bar chart otherwise, and fill them
 * through the matching refresh helper. Last, they rebuild chartContainer as info, assi and the
 * charts, and push its JSON to mainComponent. All handlers write to the same chartContainer,
 * graphData fields and viewMode, and each sets the culture of the calling thread.
 */
using Logic.Components.EVE;
using Recorder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;
using Logic;
using System.Threading;
using GarvoTix;
using System.Data;
using GarvoTix.libs.Charts;

namespace Chart_Plugin
{
    public partial class widgetFunction : Logic.Components.WidgetBase, IDisposable
    {
		public int updateTime = -1;
		public bool autoScale = true;
		/// <summary>
		/// Shift applied to the selected date. It counts as days in the day and week views, months
		/// in the month view and years in the year view, so -1 shows the previous period and 0
		/// keeps the picked one.
		/// </summary>
		public int datepickeroffset = 0;
		public string daytimeslice = "3600";
		public string chartMode1 = "";
		public bool axis = true;
		public string colorData = "0xFFFFFFFF";
		public string colorText = "0xFFFFFFFF";
		public string colorGrid = "0xFFFFFFFF";
		public string colorAxis = "0xFFFFFFFF";
		public string colorMin = "FBE188FF";
		public string colorMax = "FDB231FF";
		public int seconds = 0;
		public int refreshTime = 0;
		public int last_readSeconds = 0;

		// Change the current culture.
		private void refresh_day(object sender = null, ComponentChangeEventArgs ca = null)
		{
			try
			{
				// Sets the culture of the calling thread, and it stays set after the method
				// returns. The other handlers set it to it-IT instead.
				System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				DateTime day_selected = DateTime.Now.Date;
				try
				{
					string day_selector = selectorInfo.getValueAsString();
					// Expects a two-digit day, a two-digit month and a four-digit year separated
					// by slashes. Any other text makes ParseExact throw, and the catch falls back
					// to today.
					day_selected = Convert.ToDateTime(DateTime.ParseExact(day_selector, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
					Console.WriteLine("--> Data selezionata: " + day_selected.ToString() );
				}
				catch (Exception)
				{
					day_selected = DateTime.Now.Date;
				}
				day_selected = day_selected.AddDays(datepickeroffset);
				// The offset is applied before the date is handed on, so change_day_date gets the
				// final day to draw.
				change_day_date(day_selected);
			}
			catch (Exception ex)
			{
				Console.WriteLine("refresh_day problem");
			}

		}

		// Change the current culture.
		private void refresh_week(object sender = null, ComponentChangeEventArgs ca = null)
		{
			// viewMode is set before any data is read, so it already names the week view even if
			// no recorder is found.
			viewMode = ViewMode.settimanale;
			var culture = new CultureInfo("it-IT");
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            // This value is always replaced below, either by the parsed selector text or by today
            // in the catch.
            DateTime localDate = DateTime.Parse(DateTime.Now.Year + "/01/01");
			try 
			{
				// Parsed under the it-IT culture set just above, so numeric text is read day
				// first. Text it cannot parse falls back to today.
				localDate = Convert.ToDateTime(selectorInfo.getValueAsString());
                Console.WriteLine("--> Data selezionata: " + localDate.ToString());
			}
			catch(Exception) 
			{
				localDate = DateTime.Now.Date;
			}

			localDate = localDate.AddDays(datepickeroffset);
			// data1 is resolved once and kept in the field, so later refreshes reuse the same
			// recorder widget.
			if (data1 == null && recoderParameter1 != null)
			{
				data1 = getRecorderWidget(recoderParameter1);
			}
			if (data1 != null)
			{
				DateTime localDatePre = localDate;
				// Moves to the Monday of the week. For a Wednesday (DayOfWeek 3), subtracting 3
				// gives Sunday and adding 1 gives Monday. A Sunday has DayOfWeek 0, so it
				// subtracts 6 to reach the Monday before it rather than the next day.
				if (localDatePre.DayOfWeek == DayOfWeek.Sunday)
				{
					localDatePre = localDatePre.AddDays(-(int)localDatePre.DayOfWeek);
					localDatePre = localDatePre.AddDays(-6);
				}
				else
				{
					localDatePre = localDatePre.AddDays(-(int)localDatePre.DayOfWeek);
					localDatePre = localDatePre.AddDays(1);
				}
				// The data type is compared without regard to case. Measure data gets three line
				// charts, passed to the helper in reverse order (graphData3, graphData2,
				// graphData1).
				if (data1.dataType.ToUpper() == "MEASURE VALUE"){
					chartContainer.Clear();
					graphData1 = new LineChart();
					graphData2 = new LineChart();
					graphData3 = new LineChart();

					info.setType("week");
					// GET DATA
					List<object> pairs = data1.readOneWeekFromDateSensor(localDatePre);

					// UPDATE DATA
					refreshWeekGraphSensor(graphData3, graphData2, graphData1, pairs, localDatePre);
				}
				else {
					// Counter data gets a single bar chart. graphData2 and graphData3 keep
					// whatever they held before, but they are added to the container only for
					// measure data.
					chartContainer.Clear();
					info.setType("week");
					graphData1 = new BarChart();

					// GET DATA
					List<object> pairs = data1.readOneWeekFromDateCounter(localDatePre);

					// UPDATE DATA
					refreshWeekGraphCounter(graphData1, pairs, localDatePre);
				}

				// update chart
                if (graphData1 != null)
                {
					// The container is cleared again, so it ends up holding exactly info, the axes
					// and the freshly built charts, in that order.
					graphData1.setBackgroundRGBAColor("FFFFFF00");
					chartContainer.Clear();
					chartContainer.Add(info);
					chartContainer.Add(assi);
					chartContainer.Add(graphData1);
					if (data1.dataType.ToUpper() == "MEASURE VALUE")
					{
						chartContainer.Add(graphData2);
						chartContainer.Add(graphData3);
                    }
    				string json = chartContainer.toJSONString();
					mainComponent.updateValue(json);
				}
			}

            // update chart
            string json1 = chartContainer.toJSONString();
			// Runs whether or not data1 was found. With no recorder it resends whatever the
			// container already holds, and after a successful build it sends the same JSON a
			// second time.
			mainComponent.updateValue(json1);
		}

		// Change the current culture.
		private void refresh_month(object sender = null, ComponentChangeEventArgs ca = null)
		{
			// Unlike the week handler, every step here is inside one try, so a failure in reading
			// or building is logged with its stack trace instead of propagating.
			try{
				viewMode = ViewMode.mensile;
					var culture = new CultureInfo("it-IT");
					System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    DateTime localDate = DateTime.Parse(DateTime.Now.Year + "/01/01");
				    try 
				    {
					    localDate = Convert.ToDateTime(selectorInfo.getValueAsString());
                    Console.WriteLine("--> Data selezionata: " + localDate.ToString());
				    }
				    catch(Exception) 
				    {
					    localDate = DateTime.Now.Date;
				    }


					// AddMonths keeps the day where it can and clamps it to the last valid day of
					// the target month, e.g. the 31st plus one month lands on the 30th of a 30-day
					// month. The next step moves to day 1 anyway.
					localDate = localDate.AddMonths(datepickeroffset);
					if (data1 == null && recoderParameter1 != null)
					{
						data1 = getRecorderWidget(recoderParameter1);
					}
					if (data1 != null)
					{
						DateTime localDatePre = localDate;
						// Moves to the first of the month. For day 17, AddDays(-16) gives day 1.
						localDatePre = localDatePre.AddDays(-localDatePre.Day + 1);
						if (data1.dataType.ToUpper() == "MEASURE VALUE"){	

							chartContainer.Clear();
							graphData1 = new LineChart();
							graphData2 = new LineChart();
							graphData3 = new LineChart();
							info.setType("month");
							// GET DATA
							List<object> pairs = data1.readOneMonthFromDateSensor(localDatePre);

							// UPDATE DATA
							refreshMonthGraphSensor(graphData3, graphData2, graphData1, pairs, localDatePre);
						}
						else
						{

							chartContainer.Clear();
							info.setType("month");
							graphData1 = new BarChart();

							// GET DATA
							List<object> pairs = data1.readOneMonthFromDateCounter(localDatePre);

							// UPDATE DATA
							refreshMonthGraphCounter(graphData1, pairs, localDatePre);
						}

						// update chart
						if (graphData1 != null)
						{
							graphData1.setBackgroundRGBAColor("FFFFFF00");
							chartContainer.Clear();
							chartContainer.Add(info);
							chartContainer.Add(assi);
							chartContainer.Add(graphData1);
							if (data1.dataType.ToUpper() == "MEASURE VALUE")
							{
								chartContainer.Add(graphData2);
								chartContainer.Add(graphData3);
							}
							string json = chartContainer.toJSONString();
							mainComponent.updateValue(json);
						}
					}

					// update chart
					string json1 = chartContainer.toJSONString();
					mainComponent.updateValue(json1);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Errore nei dati mensili");
				Console.WriteLine(ex.StackTrace);
			}

		}

        private void refresh_year(object sender = null, ComponentChangeEventArgs ca = null)
		{
			try{
			// Same pipeline as the month handler, but the period is one calendar year, and the
			// offset is applied in whole years.
			viewMode = ViewMode.annuale;
			var culture = new CultureInfo("it-IT");
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            DateTime localDate = DateTime.Parse(DateTime.Now.Year + "/01/01");
				    try 
				    {
					    localDate = Convert.ToDateTime(selectorInfo.getValueAsString());
                    Console.WriteLine("--> Data selezionata: " + localDate.ToString());
				    }
				    catch(Exception) 
				    {
					    localDate = DateTime.Now.Date;
				    }

			localDate = localDate.AddYears(datepickeroffset);
			if (data1 == null && recoderParameter1 != null)
			{
				data1 = getRecorderWidget(recoderParameter1);
			}
			if (data1 != null)
			{
				DateTime localDatePre = localDate;
				// Months are rewound first, then days. For July 20, AddMonths(-6) gives January 20
				// and AddDays(-19) gives January 1.
				localDatePre = localDatePre.AddMonths(-localDatePre.Month + 1);
				localDatePre = localDatePre.AddDays(-localDatePre.Day + 1);
				if (data1.dataType.ToUpper() == "MEASURE VALUE"){
					chartContainer.Clear();
					graphData1 = new LineChart();
					graphData2 = new LineChart();
					graphData3 = new LineChart();
					info.setType("year");
					// GET DATA
					List<object> pairs = data1.readOneYearFromDateSensor(localDatePre);

					// UPDATE DATA
					refreshYearGraphSensor(graphData3, graphData2, graphData1, pairs, localDatePre);
				}
				else{
					chartContainer.Clear();
					info.setType("year");
					graphData1 = new BarChart();

                    // GET DATA
					List<object> pairs = data1.readOneYearFromDateCounter(localDatePre);

					// UPDATE DATA
                    refreshYearGraphCounter(graphData1, pairs, localDatePre);
}

				// update chart
                if (graphData1 != null)
                {
					graphData1.setBackgroundRGBAColor("FFFFFF00");
					chartContainer.Clear();
					chartContainer.Add(info);
					chartContainer.Add(assi);
					chartContainer.Add(graphData1);
					if (data1.dataType.ToUpper() == "MEASURE VALUE")
					{
						chartContainer.Add(graphData2);
						chartContainer.Add(graphData3);
                    }
    				string json = chartContainer.toJSONString();
					mainComponent.updateValue(json);
				}
			}

						// update chart
						string json1 = chartContainer.toJSONString();
						mainComponent.updateValue(json1);
						}
			catch (Exception ex)
			{
				Console.WriteLine("Errore nei dati mensili");
				Console.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// Casts the first entry of charts to BarChart, so charts must hold at least two entries
		/// with a BarChart first or this handler throws. The payload sent is fasce's JSON wrapped
		/// in square brackets as a one-element JSON array.
		/// </summary>
		private void updateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			((BarChart)(this.charts[0])).Remove(0);
			string json = this.charts[1].toJSONString();
			string jsonf = fasce.toJSONString();
			mainComponent.updateValue("[" + jsonf + "]");
		}

        /// <summary>
        /// Returns the Chart column of the first row matching uid. A missing row and a query error
        /// both give 0, so callers cannot tell them apart from a stored 0.
        /// </summary>
        private int readChartFromDB(string uid)
        {
            string selectQuery = "SELECT Chart FROM components_stats WHERE uid=@uid ORDER BY uid DESC LIMIT 1";
            int value = 0;
            try
            {
                IDbCommand command = (IDbCommand)baseObject.sqliteConnection.CreateCommand();
                command.CommandText = selectQuery;
                IDbDataParameter uidParameter = command.CreateParameter();
                uidParameter.ParameterName = "@uid";
                // A null uid is bound as DBNull. In SQL, uid = NULL matches no row, so the method
                // then returns 0.
                uidParameter.Value = (object)uid ?? DBNull.Value;
                command.Parameters.Add(uidParameter);
                IDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Only the first row is read. A NULL in the column makes GetInt32 throw, which
                    // the catch turns into a logged error and 0.
                    int c = reader.GetInt32(0);
                    value = c;
                    break;
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                baseObject.EVEdebug("error executing query: " + selectQuery + " " + ex.Message, (GarvoTix.Component)baseObject);
                return 0;
            }
            return value;
        }
        /// <summary>
        /// Same lookup as readChartFromDB, but it reads the timer column, with the same 0 result
        /// for no row or an error.
        /// </summary>
        private int readTimerFromDB(string uid)
        {
            string selectQuery = "SELECT timer FROM components_stats WHERE uid=@uid ORDER BY uid DESC LIMIT 1";
            int value = 0;
            try
            {
                IDbCommand command = (IDbCommand)baseObject.sqliteConnection.CreateCommand();
                command.CommandText = selectQuery;
                IDbDataParameter uidParameter = command.CreateParameter();
                uidParameter.ParameterName = "@uid";
                uidParameter.Value = (object)uid ?? DBNull.Value;
                command.Parameters.Add(uidParameter);
                IDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    int c = reader.GetInt32(0);
                    value = c;
                    break;
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                baseObject.EVEdebug("error executing query: " + selectQuery + " " + ex.Message, (GarvoTix.Component)baseObject);
                return 0;
            }
            return value;
        }
        //------------------------------------------------------------------PUBLIC FUN----------------------------------------------

        /// <summary>
        /// Manage the chart view setting button
        /// </summary>
        /// <param name="sender">object talker</param>
        /// <param name="ca">change event</param>
        public void component_Change(object sender, ComponentChangeEventArgs ca)
        {
            // The component's value is compared as text in any casing, so "True", "TRUE" and
            // "true" all match.
            if (ca.comp.value.ToString().ToUpper() == "TRUE")
            {
            }
        }
	
   // create container for one or more chart
    public List<ChartBase> charts = new List<ChartBase>();

		/// <summary>
		/// Bar chart whose JSON the update timer sends on each tick.
		/// </summary>
		private BarChart fasce = new BarChart();
		/// <summary>
		/// Shared by every refresh handler. Each one clears and refills it before serializing, so
		/// its contents always reflect the last handler that ran.
		/// </summary>
		public ChartContainer chartContainer = new ChartContainer();
		public AxisChart assi = new AxisChart();
		public ChartInfo info = new ChartInfo();

		private Random rnd1 = new Random();
		private	System.Timers.Timer updateTimer = new System.Timers.Timer();
		private	System.Timers.Timer refreshTimer = new System.Timers.Timer();
		public string lastDataFromSelector = "";

		/// <summary>
		/// Runs the statement text exactly as given, with no parameters, so any values must already
		/// be inside the string. It returns true only when at least one row is affected. Zero rows
		/// and failures both return false, and failures are logged first.
		/// </summary>
		private bool executeQuery(string Query)
		{
			try
			{
				IDbCommand command = (IDbCommand)baseObject.sqliteConnection.CreateCommand();
				command.CommandText = Query;
				int num = ((IDbCommand)command).ExecuteNonQuery();
				if (num > 0)
					return true;
				return false;
			}
			catch (Exception ex)
			{
				baseObject.EVEdebug("error executing query: " + Query + " " + ex.Message, (GarvoTix.Component)baseObject);
				return false;
			}
		}
        /// <summary>
        /// Handler for the chart-count control. It writes a fixed line to the console and changes
        /// no state.
        /// </summary>
        private void s_numberChart_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
			Console.WriteLine("add 1");
        }
    }

}
