/*
 * Builds an area chart from a list of (x, y) points and writes it as one "arealine" JSON data
 * object. makeDistribution and makeDistributionTimeValue refill the inherited points list from
 * input data, spacing x evenly from 0 upward. toJSONString then writes the range, the colors and
 * every point in list order. Before writing numbers it sets the thread's current culture to one
 * whose decimal separator is ".", and it leaves that culture in place after it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace GarvoTix.libs.Charts
{
    public class AreaChart : ChartBase
    {
        /// <summary>
        /// Composite format applied to a single value, so "{0:0.00}" turns 1 into "1.00".
        /// </summary>
        public string textFormatOfValue = "{0:0.00}";
        
        public AreaChart()
        {
            chartType = eChartType.Area;
        }

        public override string toJSONText()
        {
            CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;

            double ypos = 1.0;
            string value = string.Format(textFormatOfValue, 1);
            string jsonText = "\t"+
                "{ \"name\":\"" + value + " " + unitMeasure + "\"," + 
                "\"x\":\"" + (1.1).ToString() + "\"," +
                "\"y\":\""+ ypos.ToString() + "\"," + 
                "\"r\":\"" + 0 + "\"," + 
                "\"s\":\"n\"," + 
                "\"a\":\"ml\"," + 
                "\"pt\":\"17\"," + 
                "\"rgba\":\"" + _color + "\" }";
            return "";
        }


        public override string toJSONString()
        {
            // Clones the current culture and changes only the decimal separator, so
            // double.ToString() writes "0.5" instead of "0,5" under comma cultures. The thread
            // keeps this culture after the method returns.
            CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            
            // The chart name is fixed. _color must hold at least six characters, or Substring
            // throws ArgumentOutOfRangeException.
            string jsonData  = "{" +
                    "\t\"name\":\"Random Column\"," +
                    "\t\"type\":\"arealine\"," +
                    "\t\"min\":\""+ _min.ToString() +"\"," +
                    "\t\"max\":\"" + _max.ToString() + "\"," +
                    "\t\"rgba\":\""+_color+"\"," +
                    "\t\"bg_rgba\":\"" + _backgroundColor + "\"," +
                    "\t\"rgba\":\"" + _color.Substring(0,6)+ this._alpha+ "\"," +
                    "\t\"points\":[";

            if(points.Count>0)
            {
                // Point defines no equality, so p != last compares references and leaves out the
                // comma only after the final instance.
                Point last = points.Last();
                foreach (Point p in points)
                {
                    jsonData += "{";
                    jsonData += "\"x\":\"" + p.x.ToString() + "\", \"y\":\"" + p.y.ToString() + "\" ";
                    jsonData += "}";
                    if (p != last)
                        jsonData += ",";
                }
            }
            jsonData += "]}";
            return jsonData;
        }

        /// <summary>
        /// Point i gets x = i / n and its value as y. With 4 values, x is 0, 0.25, 0.5 and 0.75, so
        /// x never reaches 1. An empty list leaves the chart with no points.
        /// </summary>
        public void makeDistribution(List<double> dati)
        {
            points.Clear();
            float x = 0;
            for(int i=0; i<dati.Count; i++)
            {
                var y = dati[i];
                AddPoint(x, y);
                x = (i + 1) * (1.0f / dati.Count);
            }
        }

        /// <summary>
        /// Each element is read dynamically and must expose a DateTime member date and a member
        /// diff. A missing member throws a RuntimeBinderException. The x of point i is (i / n)
        /// times the seconds since midnight of its date. For example, with 2 items the second one
        /// at 01:00:00 gets x = 0.5 × 3600 = 1800. The first point always gets x = 0.
        /// </summary>
        public void makeDistributionTimeValue(List<object> dati)
        {
            points.Clear();
            float x = 0;
            for (int i = 0; i < dati.Count; i++)
            {
                dynamic obj = dati[i];
                DateTime date = obj.date;
                double diff = (date.Hour * 60 * 60) + (date.Minute * 60) + (date.Second);
                AddPoint(x * diff, obj.diff);
                x = (i + 1) * (1.0f / dati.Count);
            }
        }
    
       
    }
    
}
