/*
 * Plots a week of sensor rows as three series (min, average and max) on charts that share one
 * vertical range. Rows are copied while the lowest min and the highest max are tracked. Those
 * bounds are padded to set each chart's range and the week axis. Up to seven points are then
 * plotted, and the spread max − min goes to the summary widget. Exceptions are only written to the
 * console.
 */
using System;
using System.Collections.Generic;
using GarvoTix;
using Logic.Components;
using GarvoTix.libs.Charts;
using Logic.Components.EVE;

namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase, IDisposable
    {
        private void refreshWeekGraphSensor(ChartBase chart1,ChartBase chart2, ChartBase chart3, List<object> data, DateTime day)
        {
                try
	                {
		                var listMin = new List<object>();
		                // Both bounds start at zero, so the range always includes 0: rows between
		                // 5 and 30 give min 0 and max 30.
		                double min = 0;
		                double max = 0;
		
		            	for(int i = 0; i < data.Count; i++)
		                {
		                    dynamic row = data[i];
		                    listMin.Add(new { date = row.date, value = row.value, average = row.average, min  = row.min, max = row.max});
		                    if(row.min < min)
		                        min = row.min;
		
		                    if(row.max > max)
		                        max = row.max;
		                }

                double initMin = min;
                double initMax = max;
                // An all-zero range would give a flat axis, so a ceiling of 100 is used instead.
                if (initMax == 0 && initMin == 0) { initMax = 100; }
                // The range is padded by 20%, so min -10 and max 50 become -12 to 60.
                if (initMin < 0) { initMin *= 1.2; } else { initMin = 0; }
                if (initMax > 0) { initMax *= 1.2; } else { initMax = 0; }
                data = listMin;

                chart1.Clear();
                chart1.setMinMax(initMin, initMax);
                chart2.Clear();
                chart2.setMinMax(initMin, initMax);
                chart3.Clear();
                chart3.setMinMax(initMin, initMax);

                chart1.setTitle("Min");
                chart2.setTitle("Average");
                chart3.setTitle("Max");

                chart1.setRGBAColor(colorMin);
                chart2.setRGBAColor(colorData);
                chart3.setRGBAColor(colorMax);

                prepareAxisWeek(assi, initMin, initMax);

                // Points sit at 0, 1/7, …, 6/7, and rows past the seventh are not plotted.
                double divisor = (1.0f / 7.0f);

            if(data.Count > 0)
            {
                for (int i = 0; i < 7 && i < data.Count; i++)
                {
                    dynamic point = data[i];
                    chart1.AddPoint(divisor * i, point.min);
                    chart2.AddPoint(divisor * i, point.average);
                    chart3.AddPoint(divisor * i, point.max);
                }
            }
            
          
                if (sumOfData != null)
                {
                    // This uses the unpadded bounds, which are anchored at zero.
                    double dvalue = max - min;
                    sumOfData.updateValue(dvalue.ToString());   
                }
            }
            catch (Exception ex)
		{
		    Console.WriteLine(ex.Message);
		    Console.WriteLine(ex.StackTrace);
		}    
        }
    }
}
