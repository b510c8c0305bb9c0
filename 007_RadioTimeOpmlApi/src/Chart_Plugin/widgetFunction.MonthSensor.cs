/*
 * Draws a month of sensor readings as three overlaid series (min, average, max) on one shared
 * vertical range, and reports the overall spread. The range is worked out from the data first.
 * Then the charts are cleared and styled, the axis is prepared, and one point per row is added to
 * each series in row order.
 */
using Logic.Components;
using Logic.Components.EVE;
using GarvoTix.libs.Charts;
using System;
using System.Collections.Generic;

namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase
    {
        private void refreshMonthGraphSensor(ChartBase chart1, ChartBase chart2, ChartBase chart3, List<dynamic> data, DateTime day)
        {
            try
            {
                List<dynamic> list = new List<dynamic>();
                double bottomf = 0;
                // Both extremes start at zero, so the range always includes zero: if every min is
                // positive, minf stays 0.
                double minf = 0;
                double maxff = 0;
                for (int i = 0; i < data.Count; i++)
                {
                    list.Add(new { date = data[i].date, value = data[i].value, average = data[i].average, min = data[i].min, max = data[i].max });
                    if (data[i].min < minf) minf = data[i].min;
                    if (data[i].max > maxff) maxff = data[i].max;
                }

                bottomf = minf;
                double topf = maxff;
                // Example: mins down to -5 and maxes up to 40 give bottom -6 and top 48. All-zero
                // data gives 0 to 100.
                if (topf == 0 && bottomf == 0) topf = 100;
                if (bottomf < 0) bottomf *= 1.2;
                else bottomf = 0;
                if (topf > 0) topf *= 1.2;
                else topf = 0;

                data = list;

                chart1.Clear(); chart1.setMinMax(bottomf, topf);
                chart2.Clear(); chart2.setMinMax(bottomf, topf);
                chart3.Clear(); chart3.setMinMax(bottomf, topf);
                chart1.setTitle("Min");
                chart2.setTitle("Average");
                chart3.setTitle("Max");
                chart1.setRGBAColor(colorMin);
                chart2.setRGBAColor(colorData);
                chart3.setRGBAColor(colorMax);

                prepareAxisMonth(assi, bottomf, topf, day);
                // Row i is plotted at i/31, so row 30 lands at 30/31.
                double stp = 1f / 31;
                if (data.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        chart1.AddPoint(stp * i, data[i].min);
                        chart2.AddPoint(stp * i, data[i].average);
                        chart3.AddPoint(stp * i, data[i].max);
                    }
                }

                if (sumOfData != null)
                {
                    // The spread uses the zero-anchored extremes, so when every value has the same
                    // sign it is measured from zero.
                    double spread = maxff - minf;
                    sumOfData.updateValue(spread.ToString());
                }

            }
            catch (Exception e)
            {
                // Errors are only logged, so charts cleared before the failure stay partly drawn.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}
