/*
 * Turns a series of cumulative counter readings into a seven-bar weekly chart of daily increases.
 * It takes the difference between consecutive readings, then sizes the chart, axis and info range
 * from the largest difference. It draws one bar per day and writes the change across the nonzero
 * readings to sumOfData when that is set. Exceptions are printed to the console rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using Logic.Components;
using GarvoTix.libs.Charts;
using Logic.Components.EVE;

namespace Chart_Plugin
{
    public partial class widgetFunction : Logic.Components.WidgetBase, System.IDisposable
    {
        private void refreshWeekGraphCounter(GarvoTix.libs.Charts.ChartBase chart, List<dynamic> data, DateTime day)
        {

            try
            {

                chart.Clear();
                chart.setTitle(data1.componentToRecord.title);

                List<object> weekData = new List<object>();
                double maxim = 0;
                double previous = 0;
                double sumDrive = 0;
                double minim = minChart, maxi = maxChart;
                // Each index ii gets the difference to the next reading, so n readings give n-1
                // daily values; readings 10, 15, 15 give 5 and 0.
                for (int ii = 0; ii < data.Count - 1; ii++)
                {
                    double datacalc = (data[ii + 1].value - data[ii].value);
                    // A drop, or a zero starting reading, is charted as 0, so a counter reset or a
                    // gap draws no bar.
                    if ((datacalc > 0) && data[ii].value > 0)
                    {
                        weekData.Add(new { date = data[ii].date, value = datacalc, color = 0 });
                        if (datacalc > maxim)
                        {
                            maxim = datacalc;
                        }
                    }
                    else
                    {
                        weekData.Add(new { date = data[ii].date, value = 0, color = 0 });
                    }
                    // previous keeps the first nonzero reading and sumDrive the latest one.
                    if (data[ii].value != 0)
                    {
                        if (previous == 0)
                        {
                            previous = data[ii].value;
                        }
                        sumDrive = data[ii].value;
                    }
                }
                // The final reading has no successor in the loop, so it is checked here.
                if (data.Count > 0 && data[data.Count - 1].value != 0)
                {
                    if (previous == 0)
                    {
                        previous = data[data.Count - 1].value;
                    }
                    sumDrive = data[data.Count - 1].value;
                }
                if (maxim > maxChart)
                    maxi = maxim;
                data = weekData;
                chart.Clear();
                // With no increase and a zero maxChart, the scale falls back to 100; the 1.2
                // factor leaves headroom above the tallest bar.
                double maxCalsMacro = maxi;
                if (maxCalsMacro == 0)
                    maxCalsMacro = 100;
                chart.setMax(maxCalsMacro * 1.2);
                assi.setMax(maxCalsMacro * 1.2);
                info.setMinMax(minim, maxCalsMacro * 1.2);
                prepareAxisWeek(assi, 0, (int)maxCalsMacro * 1.2);

                // Bar i starts at i/7 of the width.
                double posInWeek = 0.1428571492433548;
                double stuffToLocate = 0;
                // Seven entries of weekData are read, so this needs at least eight readings; fewer
                // throw and are only logged below.
                if(data.Count>0)
                for (int i = 0; i < 7; i++)
                {
                    GarvoTix.libs.Charts.Bar test = new GarvoTix.libs.Charts.Bar(posInWeek * i, 0.06, "FF000000");
                    GarvoTix.libs.Charts.BarItem temp = new GarvoTix.libs.Charts.BarItem(data[i].value, colorData);
                    stuffToLocate += data[i].value;
                    test.Add(temp);
                    ((GarvoTix.libs.Charts.BarChart)chart).Add(test);
                }
                if ((sumOfData != null))
                {
                    // A first nonzero reading of 100 and a last of 160 print 60.
                    double numbertoprint = (sumDrive - previous);
                    sumOfData.updateValue(numbertoprint.ToString());
                }
            }
            catch (Exception g)
            {
                Console.WriteLine(g.Message);
                Console.WriteLine(g.StackTrace);
            }
        }
    }
}
