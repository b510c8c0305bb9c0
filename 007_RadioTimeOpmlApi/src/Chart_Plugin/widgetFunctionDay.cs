/*
 * Draws one day of a running counter as a bar chart of hourly increases. Samples carry a date and
 * a value and are read in list order through one shared index over 24 hour buckets. Each bucket's
 * rise becomes one bar. The chart limits are then widened and passed to the chart, the info
 * component and, if enabled, the axis.
 */
using GarvoTix;
using GarvoTix.libs.Charts;
using Logic.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase, IDisposable
    {
        private void refreshDayGraphCounter(ChartBase chart, List<object> data)
        {
            // Auto-scale mode raises max to the tallest bar.
            double min = this.minChart;
            double max = this.maxChart;
            chart.Clear();
            chart.setTitle(data1.componentToRecord.title);
            List<object> data2 = new List<object>();
            if (data.Count > 0) {
                try {
                    chart.Clear();
                    // One second as a fraction of a day, so bar positions run from 0 to 1.
                    float ONE_SECOND = 1.0f / (24 * 60 * 60);
                    if (data.Count > 0) {
                        double last = ((dynamic)data[0]).value;
                        if ((chart.chartType == ChartBase.eChartType.Bar)) {
                            ((BarChart)(chart)).textSizeOfBars(10);
                            int cont = 0;
                            dynamic current = 0;
                            DateTime current_date;
                            int hoursCounter = Convert.ToInt16("3600");
                            // 86400 / 3600 gives 24 hourly buckets.
                            int DIVIDERS = (60 * 60 * 24) / hoursCounter;
                            current = data[0];
                            current_date = current.date;
                            last = current.value;
                            cont++;
                            // The first sample is only the baseline: last is the value already
                            // counted, first the latest value seen.
                            double first = last;
                            for (int i = 1; i <= DIVIDERS; i++) {
                                int currentCount = (i * hoursCounter);
                                if ((cont < data.Count)) {
                                    DateTime body = ((dynamic)data[cont]).date;
                                    current_date = body;
                                    // Reads every sample before the end of hour i, and cont never
                                    // goes back. Example: 00:10=100, 00:40=130, 01:20=150 give a
                                    // bar of 30 for hour 0 and 20 for hour 1.
                                    while (current_date.TimeOfDay.TotalSeconds < currentCount && cont < data.Count) {
                                        current = data[cont];
                                        current_date = current.date;
                                        if ((current_date.TimeOfDay.TotalSeconds < currentCount)) {
                                            first = current.value;
                                            cont++;
                                        }
                                    }
                                }
                                double result = (first - last);
                                // A falling value gives a zero bar, and so does an hour with no
                                // samples. Because last only rises, bars stay zero until the value
                                // passes its earlier peak.
                                if (result < 0) {
                                    result = 0;
                                }
                                if (first > last) {
                                    last = first;
                                }
                                // Left edge of hour i-1, so i=3 gives 2/24, about 0.083.
                                double value = ((i - 1) * 60 * 60 * ONE_SECOND);
                                if (autoScale) {
                                    Bar bar = new Bar(value, 0.03, "FF000000");
                                    BarItem point1 = new BarItem(result, colorData);
                                    bar.Add(point1);
                                    ((BarChart)(chart)).Add(bar);
                                    if (result > max) {
                                        max = result;
                                    }
                                }
                                else {
                                    Bar bar = new Bar(value, 0.03, "FFFF0000");
                                    double bodyx = Convert.ToDouble(result);
                                    // With fixed scaling, bars are capped at 110% of maxChart.
                                    if ((result > (maxChart * 1.1))) {
                                        bodyx = (maxChart * 1.1);
                                    }
                                    BarItem point = new BarItem(bodyx, colorData);
                                    bar.Add(point);
                                    ((BarChart)(chart)).Add(bar);
                                }
                            }
                        }
                    }
                }
                catch (Exception e) {
                    // Errors are only printed, and the limits below are still applied.
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            // Stops an all-zero day from giving an empty range.
            if ((max == 0)) {
                max = 100;
            }
            // Adds 10% headroom to both limits.
            min = (min * 1.1);
            max = (max * 1.1);
            chart.setMax(max);
            chart.setMin(min);
            info.setMinMax(min, max);
            if (axis) {
                assi.setMinMax(min, max);
                prepareAxisDay(assi, min, max);
            }
        }
    }
}
