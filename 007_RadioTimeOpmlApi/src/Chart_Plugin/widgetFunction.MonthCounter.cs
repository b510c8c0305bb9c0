/*
 * Redraws a monthly bar chart from a list of dynamic entries, reading only each entry's diff
 * value. It first scans the entries for their lowest and highest nonzero diff. From those and the
 * minChart and maxChart fields it sets the chart, axis and info ranges. It then adds one bar per
 * entry and posts the sum of all diffs to the summary display. Any exception is written to the
 * console, leaving the chart as far as it got.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;
using GarvoTix;
using GarvoTix.libs.Charts;

namespace Chart_Plugin
{
    public partial class widgetFunction : Logic.Components.WidgetBase, IDisposable
    {
        private void refreshMonthGraphCounter(ChartBase chart, List<dynamic> data, DateTime day)
        {
            try
            {
                chart.Clear(); //rimuovo ciò che c'è
                chart.setTitle(data1.componentToRecord.title);
                List<object> bins = new List<object>();
                double totalAverage = 0;
                double counter = 0;             
                double localMax = 0;
                // Since counter starts at 0, only a negative nonzero diff lowers it, so it ends as
                // the most negative diff or 0; localMax ends as the largest nonzero diff or 0.
                for (int i = 0; i < data.Count; i++)
                {
                    //creo caso dati vuoti
                    if (data[i].diff != 0 && counter > data[i].diff)
                        counter = data[i].diff;
                    if (data[i].diff != 0 && localMax < data[i].diff)
                        localMax = data[i].diff;
                }
                double max_chart_value = minChart;
                if (counter < max_chart_value)
                    max_chart_value = counter;
                // The bound is the larger of maxChart and localMax, so maxChart 80 with localMax
                // 120 gives 120.
                double maxValue = maxChart;
                if (localMax > maxChart)
                    maxValue = localMax;
                chart.Clear();
                // A zero bound comes only from no positive diff together with a maxChart of 0 or
                // less.
                if (maxValue == 0)
                    maxValue = 100;
                chart.setMax(maxValue * 1.2);
                assi.setMax(maxValue * 1.2); //metto max per visualizzarlo, se è 0 è 120 altrimenti lo scala in base al valore delle barre
                info.setMinMax(max_chart_value, maxValue * 1.2);
                // The cast applies to maxValue before the multiplication, so 50.7 passes 60 here
                // while the chart max is about 60.84.
                prepareAxisMonth(assi, 0, (int)maxValue * 1.2, day);
                double widthfull = 0.032258063554763794;
                double totalAverage1 = 0.0;
                if (data.Count > 0)
                {
                    for (int k = 0; k < data.Count; k++)
                    {
                        // Each bar's position is its index times widthfull, in list order.
                        Bar bar = new Bar(widthfull * k, 0.02, "FF000000");
                        BarItem tempBar = new BarItem(data[k].diff, this.colorData);
                        totalAverage1 += data[k].diff;
                        bar.Add(tempBar);
                        ((BarChart)chart).Add(bar);
                    }
                }
                // The sum counts every diff, including zero and negative ones.
                if (this.sumOfData != null)
                {
                    //calcolo la somma del riepilogo
                    sumOfData.updateValue(totalAverage1.ToString());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}
