/*
 * Turns one month of cumulative counter readings into the difference between each reading and the
 * one before, then appends the smallest and largest difference. It returns null when
 * recoderParameter1 is null or the month read throws, and an empty list when there are no
 * readings.
 */
using System;
using System.Collections.Generic;
using Logic;
using Logic.Components;
using Logic.Components.EVE;

namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase
    {
        public List<Double> getMonthData(DateTime date)
        {
           
            if (recoderParameter1 == null)
                return null;
            Console.WriteLine(data1.componentToRecord.parameterName);
            List<dynamic> c = null;
            try
            {
                c = data1.readOneMonthFromDateCounter(date);
            }
            catch (Exception e)
            {
                return null;
            }

            double min = 0;
            double max = 0;
            List<Double> rval = new List<double>();
            if (c.Count > 0)
            {
                // If an error occurs partway through, the differences computed so far are kept and
                // min and max are still appended.
                try
                {
                    double val_tmp = c[0].value;
                    for (int i = 1; i < c.Count; i++)
                    {
                        // After a zero base, the next nonzero reading becomes the new base and
                        // records 0, so a counter restart adds no jump.
                        if (c[i].value != 0 && val_tmp == 0)
                        {
                            val_tmp = c[i].value;
                            rval.Add(0);
                        }
                        else if (c[i].value <= 0)
                        {
                            // A zero or negative reading resets the base and records 0.
                            val_tmp = 0;
                            rval.Add(0);
                        }
                        else
                        {
                            // For example, readings 10 then 14 record 4.
                            rval.Add(c[i].value - val_tmp);
                            val_tmp = c[i].value;

                        }
                        // Each pass adds exactly one entry, so rval[i - 1] is the entry for
                        // reading i.
                        if (rval[i - 1] > max)
                            max = rval[i - 1];
                        if (rval[i - 1] < min)
                            min = rval[i - 1];
                    }
                }
                catch (Exception e) { Console.WriteLine("Data error in prepareDayData"); }
                // min and max start at 0, so the appended min is never above 0 and the appended
                // max is never below 0.
                rval.Add(min);
                rval.Add(max);
            }
            return rval;
        }



    }

}
