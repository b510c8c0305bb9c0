/*
 * Turns one day of recorded sensor readings into per-slice increases. It fetches the readings
 * through the recorder widget, drops non-positive values, then walks the samples once against
 * evenly spaced time-of-day boundaries. At each boundary the value is linearly interpolated from
 * the samples around it, and the rise since the previous boundary is stored. The list ends with a
 * minimum, fixed at 0, and the largest rise.
 */
using GarvoTix;
using System;
using System.Collections.Generic;
using System.Linq;

using Logic.Components;
using System.Web.UI.WebControls;
using Logic.Components.EVE;

using System.Data.SqlClient;

using Newtonsoft.Json;
using System.Net.Http;
using System.ComponentModel;

namespace Chart_Plugin
{
    public partial class widgetFunction:Logic.Components.WidgetBase,IDisposable
    {

        public List<double> getDayData(DateTime date)
        {
            // Without a recorder parameter nothing can be read, so null is returned rather than an
            // empty list.
            if (recoderParameter1 == null) return null;

            data1 = getRecorderWidget(recoderParameter1);

            Console.WriteLine(((GarvoTix.Component)data1.componentToRecord).parameterName);

            List<dynamic> data = null;
            try
            {
                data = data1.readOneDayFromDate(date, "Sensor");
            }
            catch
            {
                // A failed read gives null, while a day with no samples gives an empty list.
                return null;
            }
            double max = 0, min = 0;

            List<double> result = new List<double>();
            List<object> dytime = new List<object>();
            if (data.Count > 0)
            {
                
                try
                {
                    int i = 0;
                    // The bound stops before the last element, so the final reading is kept even
                    // when it is zero or negative.
                    while (i <data.Count - 1)
                    {
                        if (data[i].value <=0 )
                        {
                            data.RemoveAt(i);
                        }
                        else
                            i++;

                    }
                    i = 0;
                    if (data.Count > 0)
                    {
                        double temp1 = (double)data[0].value;
                        int j=0;
                        dynamic time = 0;
                        DateTime temp = data[0].date;
                        // daytimeslice is the slice length in seconds, so 900 gives 96 slices. A
                        // zero or out-of-range value throws inside the try and leaves only min and
                        // max.
                        int slice = System.Convert.ToInt16(daytimeslice);

                        int jj = (86400 / slice);
                        time = data[0];

                        double temp2 = (double)data[0].value;
                        temp1 = temp2;

                        for (int jjj = 0; jjj < jj; jjj++)
                        {
                            result.Add(0);
                            
                        }
                        DateTime currentdate = DateTime.Now;
                        temp = data[0].date;
                        DateTime t = date;
                        double temp3 = (double)data[0].value;
                        double currentValue = temp3;

                        
                        // The first sample stays in time, currentValue and temp2 as the starting
                        // point.
                        data.RemoveAt(0);

                        int k = 1;
                        while (k <=jj)
                        { 
                            int temptime = k * slice;

                            // Moves to the first sample at or past the boundary and keeps the one
                            // before it. j never goes back, so each sample is used once across all
                            // slices.
                            while (temp.Hour * 60 * 60 + temp.Minute * 60 + temp.Second < temptime && j<data.Count - 1)
                             {
                                double  temp4 = (double)time.value; 
                                currentValue = temp4;
                                
                                currentdate = time.date;
                                j++;
                                time = data[j];

                                temp = time.date;
                            }
                            double speed =( temp.Ticks - currentdate.Ticks)/TimeSpan.TicksPerSecond;
                            double chvalue = time.value - currentValue;

                            double chspeed = chvalue / speed;

                            // With 100 at 00:50, 120 at 01:10 and 3600-second slices, the rate is
                            // 20/1200 per second. The 600 seconds to 01:00 add 10, giving 110.
                            double secondsToBoundary =temptime -(currentdate.Hour * 60 * 60 + currentdate.Minute * 60 + currentdate.Second);
                            double riseToBoundary = secondsToBoundary * chspeed;

                            currentValue = currentValue + riseToBoundary;

                            t = currentdate.AddSeconds(secondsToBoundary);

                            double daychange = currentValue - temp2;
                            result[k-1] = daychange;
                            temp2 = currentValue;
                            if (daychange > max)
                                max = daychange;
                            k++;

                        }

                    }
                }
                catch
                {
                    // Slices computed before the failure are kept, and the rest stay 0.
                    Console.WriteLine("Data error in prepareDayData");

                }
                result.Add(min);
                result.Add(max);
            }

            return result;

        }


        
    }

    
}
