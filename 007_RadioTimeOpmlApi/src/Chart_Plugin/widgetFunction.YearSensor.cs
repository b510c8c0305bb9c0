/*
 * Plots a year of readings on three charts (min, average, max) that share one vertical range, and
 * reports the spread of the values to sumOfData. Each entry is copied into a new object and its
 * extremes are tracked. A padded range is then derived from those extremes, and each chart is
 * cleared, given that range, a title and a colour. Up to twelve points are plotted per chart, and
 * any exception is printed to the console and swallowed.
 */
namespace Chart_Plugin
{
    using GarvoTix.libs.Charts;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Security.Cryptography.X509Certificates;

    public partial class widgetFunction: Logic.Components.WidgetBase, IDisposable
    {
        private void refreshYearGraphSensor(ChartBase chart1, ChartBase chart2, ChartBase chart3, List<object> data, DateTime day)
        {
            try
            {
                List<object> minEv1 = new List<object>();

                // Both extremes start at 0, so the tracked range always includes zero;
                // all-positive data keeps minValue at 0.
                double minValue = 0;

                double maxValue = 0;

                for (int i = 0; i < data.Count; i++)
                {
                    minEv1.Add(new { date = ((dynamic)data[i]).date, value = ((dynamic)data[i]).value, average = ((dynamic)data[i]).average, min = ((dynamic)data[i]).min, max = ((dynamic)data[i]).max });
                    if (((dynamic)data[i]).min < minValue)
                    {
                        minValue = ((dynamic)data[i]).min;
                    }
                    if (((dynamic)data[i]).max > maxValue)
                    {
                        maxValue = ((dynamic)data[i]).max;
                    }

                }



                double minGrafico = minValue;
                double maxGrafico = maxValue;
                // With no data, or data that is all zero, the range would be empty, so it becomes
                // 0..100, which padding turns into 0..120.
                if (maxGrafico == 0 && minGrafico == 0)
                {
                    maxGrafico = 100;
                }

                data = minEv1;

                // Only a negative minimum is padded, and the maximum is padded by 20% too. For
                // example, min -10 and max 50 give a range of -12..60.
                if (minGrafico < 0)
                {
                    minGrafico *= 1.2;
                }
                else
                    minGrafico = 0;
                if (maxGrafico > 0)
                {
                    maxGrafico = maxGrafico * 1.2;

                }
                else
                    maxGrafico = 0;
                data = minEv1;
                chart1.Clear();
                chart1.setMinMax(minGrafico, maxGrafico);
                chart2.Clear();
                chart2.setMinMax(minGrafico, maxGrafico);
                chart3.Clear();
                chart3.setMinMax(minGrafico, maxGrafico);
                chart1.setTitle("Min");
                chart2.setTitle("Average");
                chart3.setTitle("Max");
                chart1.setRGBAColor(colorMin);
                chart2.setRGBAColor(colorData);
                chart3.setRGBAColor(colorMax);
                this.prepareAxisYear(assi, minGrafico, maxGrafico);
                // Months sit at x = p/12: 0, 1/12, …, 11/12.
                double offset = 1.0f / 12;
                if (data.Count > 0)
                {

                    // Up to 12 points are read; a year with fewer entries plots only the
                    // entries it has.
                    for (int p = 0; p < Math.Min(12, data.Count); p++)
                    {
                        chart1.AddPoint(offset * p, ((dynamic)data[p]).min);
                        chart2.AddPoint(offset * p, ((dynamic)data[p]).average);
                        chart3.AddPoint(offset * p, ((dynamic)data[p]).max);
                    }
                }


                if (sumOfData != null)
                {
                    // The spread uses the unpadded extremes, which include zero: min 5 and max 50
                    // give 50, not 45.
                    double val = maxValue - minValue;
                    sumOfData.updateValue(val.ToString());
                }


            }
            catch (Exception te)
            {
                // A failure after Clear can leave the charts partly drawn.
                Console.WriteLine(te.Message);
                Console.WriteLine(te.StackTrace);
            }
        }

    }

}
