/*
 * Builds chart JSON for a recorder widget: a twelve-bar yearly counter chart, and a daily view
 * whose chart type depends on the recorder's data type and chart mode. Both paths share widget
 * state such as data1, info, assi, colorData and the chart container. The daily path resolves
 * data1 on first use, fills a new chart through a refresh helper, then serializes info, axis and
 * chart into mainComponent. Exceptions in either method are written to the console and not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic;
using Logic.Components.EVE;
using System.Xml.Serialization;

namespace Chart_Plugin
{
    public partial class widgetFunction : Logic.Components.WidgetBase, IDisposable
    {

        /// <summary>
        /// Scales and fills a bar chart from monthly entries, each read through a dynamic diff
        /// member; data1 must already be set, since the title comes from its recorded component.
        /// </summary>
        void refreshYearGraphCounter(GarvoTix.libs.Charts.ChartBase chart, List<dynamic> data, DateTime day)
        {
            try
            {
                chart.Clear(); // RECYCLE
                chart.setTitle(data1.componentToRecord.title);
                // Both bounds start at zero, so min never rises above 0 and max never falls below
                // 0; zero diffs are skipped because they cannot move either bound.
                double min = 0;
                double max = 0;

                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i].diff != 0 && min > data[i].diff)
                        min = data[i].diff;
                    if (data[i].diff != 0 && max < data[i].diff)
                        max = data[i].diff;
                }


                // The configured minChart and maxChart set a base range that the data can only
                // widen.
                double chartMin = minChart;
                if (min < chartMin) chartMin = min;
                double chartMax = maxChart;
                if (max > maxChart) chartMax = max;

                chart.Clear(); // RECYCLE

                // An empty or all-zero year would give a zero-height scale, so 100 is used
                // instead.
                if (chartMax == 0)
                {
                    chartMax = 100;
                }

                // The 1.2 factor leaves 20% headroom above the tallest bar; for example, chartMax
                // 50 gives a top of 60 on the chart, the axis and info alike.
                chart.setMax(chartMax * 1.2);
                assi.setMax(chartMax * 1.2);
                info.setMinMax(chartMin, chartMax * 1.2);

                prepareAxisYear(assi, 0, (int)chartMax * 1.2);


                // Bar i is placed at i/12 across the width, so bar 6 sits at 0.5, and every bar
                // has a fixed width of 0.048.
                double gap = 1f / 12f;

                double pos = 0;
                if (data.Count > 0)
                {

                    // Twelve entries are read whenever any exist, so data must hold at least
                    // twelve; with fewer, the index throws and the catch below logs it.
                    for (int i = 0; i < 12; i++)
                    {
                        var bar = new GarvoTix.libs.Charts.Bar(gap * i, 0.048, "FF000000");
                        var item = new GarvoTix.libs.Charts.BarItem(data[i].diff, colorData);
                        // pos accumulates the year total, including zero entries that were ignored
                        // for scaling.
                        pos += data[i].diff;
                        bar.Add(item);
                        ((GarvoTix.libs.Charts.BarChart)chart).Add(bar);
                    }
                }

                if (this.sumOfData != null)
                {
                    // The shown total is the sum of the bar values.
                    this.sumOfData.updateValue(pos.ToString());
                }



            }
            catch (Exception ex)
            {
                // Bars added before the exception stay on the chart.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }


        }

        /// <summary>
        /// Switches the widget to the daily view for date d and publishes the rebuilt chart as JSON
        /// through mainComponent.
        /// </summary>
        public void change_day_date(DateTime d)
        {
            try
            {

                Console.WriteLine("change_day_date ", mainComponent.parameterID);
                viewMode = ViewMode.giornaliero;

                // The recorder is resolved lazily from recoderParameter1 and kept in data1, so
                // later calls reuse it.
                if (data1 == null && this.recoderParameter1 != null)
                {
                    this.data1 = this.getRecorderWidget(this.recoderParameter1);
                }

                if (data1 != null)
                {
                    DateTime date = d;
                    Console.WriteLine("change_day_date data type: " + data1.dataType);
                    List<object> data;
                    // Counter-type recorders are always drawn as bars from "Counter" readings; any
                    // other data type is read as "Sensor" and drawn as bars or lines depending on
                    // chartMode1.
                    if (data1.dataType == "Absolute counter" ||
                      data1.dataType == "Incremental")
                    {
                        Console.WriteLine("absolute");
                        // A fresh chart object replaces graphData1 on each call, so nothing from a
                        // previous date carries over.
                        graphData1 = new GarvoTix.libs.Charts.BarChart();
                        info.setType("day");

                        data = data1.readOneDayFromDate(date, "Counter");
                        Console.WriteLine(data.Count);
                        refreshDayGraphCounter(graphData1, data);
                    }
                    else
                    {

                        if (chartMode1 == "Bar")
                        {
                            Console.WriteLine("sensor bar");
                            graphData1 = new GarvoTix.libs.Charts.BarChart();
                            info.setType("day");
                            data = data1.readOneDayFromDate(date, "Sensor");
                            Console.WriteLine("Data found: ", data.Count.ToString());
                            refreshDayGraphSensorBar(graphData1, data);
                        }
                        else
                        {
                            Console.WriteLine("sensor line");
                            graphData1 = new GarvoTix.libs.Charts.LineChart();
                            info.setType("day");
                            data = data1.readOneDayFromDate(date, "Sensor");
                            Console.WriteLine("Data found: ", data.Count.ToString());
                            refreshDayGraphSensorLine(graphData1, data);
                        }
                    }




                    if (graphData1 != null)
                    {
                        graphData1.setRGBAColor(colorData);
                        graphData1.setBackgroundRGBAColor("FFFFFF00");
                        // The container is emptied and refilled in the order info, axis, chart
                        // before serializing, so the published JSON holds only this day's view.
                        chartContainer.Clear();
                        chartContainer.Add(info);
                        chartContainer.Add(assi);
                        chartContainer.Add(graphData1);
                        String temp = chartContainer.toJSONString();
                        mainComponent.updateValue(temp);
                    }

                }
                else
                {
                    Console.WriteLine("Recorder non trovato per id: " + recoderParameter1.uid);
                }
            }
            catch (Exception ex)
            {
                // An exception raised before the update leaves mainComponent with its previous
                // value.
                Console.WriteLine("cacth in change_day_date in Recorder: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }





        }









    }




}
