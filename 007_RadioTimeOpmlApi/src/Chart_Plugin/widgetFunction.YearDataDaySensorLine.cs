/*
 * Turns recorded readings into chart data. getYearData converts a year of cumulative counter
 * readings into per-step increments and appends the minimum and maximum. refreshDayGraphSensorLine
 * plots one day of readings on a line chart, placing each point by its time of day. It then widens
 * the value limits and hands the same pair to the chart and to assi, prepareAxisDay and info.
 */
using System;
using System.Collections.Generic;

using Logic.Components.EVE;

using Recorder;

namespace Chart_Plugin
{
    public partial class widgetFunction : Logic.Components.WidgetBase, System.IDisposable
    {
        public List<double> getYearData(DateTime date)
        {
            // Returns null when recoderParameter1 is unset or the read throws, so callers must
            // handle null as well as an empty list.
            if (recoderParameter1 == null) return null;
            Console.WriteLine(data1.componentToRecord.parameterName);
            List<dynamic> data = null;
            try
            {

                data = data1.readOneYearFromDateCounter(date);
            }
            catch
            {
                return null;
            }
            double min = 0, max = 0;

            List<double> result = new List<double>();

            // Empty input yields an empty list, and a single reading yields [0, 0].
            if (data.Count > 0)
            {
                try
                {
                    // Each entry is the difference from the last nonzero reading, so readings
                    // 0,5,8,0,12 give 0,3,0,4. A zero or negative reading adds 0 and keeps the
                    // base. The first nonzero reading after a zero base adds 0 and becomes the
                    // base.
                    double bufErrDay = data[0].value;
                    for (int i = 1; i < data.Count; i++)
                    {
                        if ((data[i].value != 0) && (bufErrDay == 0))
                        {
                            bufErrDay = data[i].value;
                            result.Add(0);
                        }
                        else
                        {
                            if (data[i].value <= 0)
                            {
                                result.Add(0);
                            }
                            else
                            {
                                result.Add(data[i].value - bufErrDay);

                                bufErrDay = data[i].value;
                            }
                        }

                        // One entry is added per iteration, so result[i - 1] is the value just
                        // added.
                        if (result[i - 1] > max) max = result[i - 1];
                        if (result[i - 1] < min) min = result[i - 1];
                    }
                }
                catch
                {
                    Console.WriteLine("Data error in prepareDayData");
                }
                // The last two entries are min and max. Both start at 0, so min is never above 0
                // and max never below 0. The example gives [0,3,0,4,0,4]. After a caught error,
                // the partial list still gets them.
                result.Add(min);
                result.Add(max);
            }

            return result;

        }



        private void refreshDayGraphSensorLine(GarvoTix.libs.Charts.ChartBase chart, List<dynamic> data)
        {

            double min = this.minChart, max = this.maxChart;

            chart.Clear();
            chart.setTitle(data1.componentToRecord.title);

            List<object> res = new List<object>();

            if (data.Count > 0)
            {
                try
                {
                    chart.Clear();

                    // Scales seconds since midnight to a fraction of a day, so 12:00:00 gives
                    // 43200/86400 = 0.5.
                    float DaySec = 1f / (60f * 60f * 24f);

                    if (data.Count > 0)
                    {
                        double value = data[0].value;
                        {
                            // Only line charts get points, and data[0] is never plotted.
                            if (chart.chartType == GarvoTix.libs.Charts.ChartBase.eChartType.Line)
                            {
                                for (int i = 1; i < data.Count; i++)
                                {
                                    DateTime dbufDay = data[i].date;
                                    // With autoScale, raw values are plotted and the limits grow
                                    // from minChart and maxChart to fit them.
                                    if (autoScale)
                                    {
                                        double voltageValue = data[i].value;
                                        double valueTimeBuf = dbufDay.Hour * 60 * 60 + dbufDay.Minute * 60 + dbufDay.Second;
                                        chart.AddPoint(DaySec * valueTimeBuf, voltageValue);
                                        if (voltageValue > max) max = voltageValue;
                                        if (voltageValue < min) min = voltageValue;
                                    }
                                    else
                                    {
                                        value = data[i].value;
                                        // Otherwise values are clamped to 1.1 times the configured
                                        // limits, which stay unchanged.
                                        if (value > maxChart * 1.1) value = maxChart * 1.1;
                                        if (value < minChart * 1.1) value = minChart * 1.1;

                                        double valueTimeBuf = dbufDay.Hour * 60 * 60 + dbufDay.Minute * 60 + dbufDay.Second;
                                        chart.AddPoint(DaySec * valueTimeBuf, value);

                                    }
                                }
                            }
                        }
                    }
                }catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            // An all-zero maximum falls back to 100, and both limits are scaled by 1.3, so -10 and
            // 50 become -13 and 65.
            if (max == 0) max = 100;
            min = min * 1.3;
            max = max * 1.3;
            chart.setMax(max);
            chart.setMin(min);

            assi.setMinMax(min, max);
            prepareAxisDay(assi, min, max);
            info.setMinMax(min, max);

        }
    }
}
