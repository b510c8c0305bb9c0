/*
 * Plots one day of sensor readings as a bar chart, where each reading becomes a thin bar placed by
 * its time of day and as tall as its value. With autoscale on, the range grows to cover the data;
 * otherwise values are clamped near the fixed chart range. The final range is scaled up and
 * applied to the chart, the axis chart and the info chart.
 */
using System;
using System.Collections.Generic;
using Logic.Components;
using GarvoTix;
using GarvoTix.libs.Charts;
using GarvoTix.libs;



namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase, IDisposable
    {
        private void refreshDayGraphSensorBar(ChartBase chart, List<Object> data)
        {
            var min = minChart;
            var max = maxChart;
            
            chart.Clear();
            chart.setTitle(((Component)data1.componentToRecord).title);

            if (data.Count > 0)
            {
                try
                {
                    chart.Clear();
                    // The reciprocal, 1/86400, turns seconds since midnight into a fraction of the
                    // day, so 12:00:00 gives 43200/86400 = 0.5.
                    float dayTotal = 24.0f*60.0f*60.0f;
                    dayTotal = 1.0f/dayTotal;
                    if (data.Count > 0)
                    {
                        dynamic first = data[0];
                        double c = first.value;

                        if (chart.chartType == ChartBase.eChartType.Bar)
                        {
                            // Starting at 1 means the reading at index 0 is not drawn.
                            for (int i = 1; i < data.Count; i++)
                            {
                                dynamic item = data[i];
                                DateTime d = item.date;
                                if (autoScale)
                                {
                                    Double value = item.value;

                                    double seconds = d.Hour*60*60 + d.Minute*60 + d.Second;
                                    // A width of 0.0001 of a day is about 8.6 seconds.
                                    Bar bar = new Bar(dayTotal*seconds, 0.0001, "FF000000");
                                    BarItem barItem = new BarItem(value, colorData);
                                    bar.Add(barItem);
                                    ((BarChart) chart).Add(bar);

                                    // min and max start from minChart and maxChart, so this range
                                    // only widens.
                                    if (value > max)
                                        max = value;
                                    if (value < min)
                                        min = value;
                                }
                                else
                                {
                                    Double value = item.value;
                                    // With maxChart 50, any value above 55 is drawn at 55.
                                    if (value > maxChart*1.1)
                                        value = maxChart*1.1;
                                    if (value < minChart*1.1)
                                        value = minChart*1.1;


                                    double seconds = d.Hour*60*60 + d.Minute*60 + d.Second;
                                    Bar bar = new Bar(dayTotal*seconds, 0.0001, "FF000000");
                                    BarItem barItem = new BarItem(value, colorData);
                                    bar.Add(barItem);
                                    ((BarChart) chart).Add(bar);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, such as a failed cast or a missing member on a dynamic item, are
                    // printed, and the range is still applied.
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }
            // A zero max, as with no data and a zero maxChart, falls back to 100.
            if (max == 0.0)
            {
                max = 100.0;
            }

            // With max 40, the axis top becomes 52.
            min = min*1.3;
            max = max*1.3;


            chart.setMax(max);
            chart.setMin(min);
            ((ChartBase)assi).setMinMax(min, max);
            prepareAxisDay(assi, min, max);
            ((ChartBase)info).setMinMax(min, max);
        }
    }
}
