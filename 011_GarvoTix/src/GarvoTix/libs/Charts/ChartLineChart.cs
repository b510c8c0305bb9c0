/*
 * Writes a series of points as an "arealine" JSON data object, rounding coordinates to four
 * decimals. makeDistribution spreads a list of values evenly from x 0, and shiftValues scrolls the
 * series by one new value while keeping the x positions. The internal subclass replaces the empty
 * text entry with four fixed labels at y 0, 0.1, 0.5 and 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarvoTix.libs.Charts
{
    internal class LineChartValueUpdateOnTheRight : LineChart
    {
        /// <summary>
        /// The labels are constant strings and do not depend on _min, _max or the points.
        /// </summary>
        public override string toJSONText() {
            string jsonText = "" +
                "\t{ \"name\":\"Origin 0\t\",\"x\":\"0\",\"y\":\"0\",\"r\":\"45\",\"s\":\"b\",\"a\":\"mr\",\"pt\":\"17\",\"rgba\":\"FFFFFFFF\" }," +
                "\t{ \"name\":\"Threshold (10)\t\",\"x\":\"0\",\"y\":\"0.1\",\"r\":\"0\",\"s\":\"n\",\"a\":\"mr\",\"pt\":\"17\",\"rgba\":\"FFFFFF44\" }," +
                "\t{ \"name\":\"Average   (50)\t\",\"x\":\"0\",\"y\":\"0.5\",\"r\":\"0\",\"s\":\"n\",\"a\":\"mr\",\"pt\":\"17\",\"rgba\":\"FFFFFFAA\" }," +
                "\t{ \"name\":\"Max      (100)\t\",\"x\":\"0\",\"y\":\"1\",\"r\":\"0\",\"s\":\"n\",\"a\":\"mr\",\"pt\":\"17\",\"rgba\":\"FF000099\" }";
            return jsonText;
        }
    }

    public class LineChart : ChartBase
    {
        public string textFormatOfValue = "{0:0.00}";
        public LineChart()
        {
            chartType = eChartType.Line;
        }

        public override string toJSONText()
        {
            return "";
        }

        /// <summary>
        /// The inner try catches failures while writing points, so the header and the closing "]}"
        /// are still written. The outer catch logs the error and returns an empty string. The
        /// background color is fixed here, and the point count is printed to the console on every
        /// call.
        /// </summary>
        public override string toJSONString()
        {
            try {
                CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                ci.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;

                string jsonData = "" +
                        "{" +
                            "\t\"name\":\"" + _chartTitle + "\"," +
                            "\t\"type\":\"arealine\"," +
                            "\t\"min\":\"" + _min.ToString() + "\"," +
                            "\t\"max\":\"" + _max.ToString() + "\"," +
                            "\t\"bg_rgba\":\"FF00FF00\"," +
                            "\t\"rgba\":\"" + _color + _alpha + "\"," +
                            "\t\"points\":[";

                                try
                                {
                                    if (points != null)
                                    {
                                        System.Console.WriteLine("Number of points: " + points.Count.ToString());

                                        if (points.Count > 0)
                                        {
                                            Point[] apoints = points.ToArray();
                                            // The loop compares by reference, so the comma is left
                                            // out only after the final Point instance.
                                            Point last = apoints[apoints.Length - 1];
                                            foreach (Point p in apoints)
                                            {
                                                jsonData += "{";
                                                // Rounds to four decimals, with exact midpoints
                                                // rounded away from zero, so 0.333333 becomes
                                                // 0.3333.
                                                double x = Math.Round(p.x, 4, MidpointRounding.AwayFromZero);
                                                double y = Math.Round(p.y, 4, MidpointRounding.AwayFromZero);
                                                jsonData += "\"x\":\"" + x.ToString() + "\", " + "\"y\":\"" + y.ToString() + "\" ";
                                                jsonData += "}";
                                                if (p != last)
                                                    jsonData += ",";
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                jsonData += "]}";
                

                return jsonData;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// x grows by 1/n per value, so 4 values land at 0, 0.25, 0.5 and 0.75. An empty list
        /// leaves no points.
        /// </summary>
        public void makeDistribution(List<double> dati)
        {
            points.Clear();
            float x = 0;
            for (int i = 0; i < dati.Count; i++)
            {
                var y = dati[i];
                AddPoint(x, y);
                x += (1.0f / dati.Count);
            }
        }

        public void shiftValues(double v)
        {
            // Needs at least one point, or points[-1] throws ArgumentOutOfRangeException. The
            // newest x is kept for the value being appended.
            var maxTime = points[points.Count - 1].x;
            // Each point takes the x value of the point before it.
            for (int i = points.Count - 2; i >= 0; i--)
            {
                points[i + 1].x = points[i].x;
            }

            // Worked through for (0,a), (0.5,b), (1,c): the loop gives x values 0, 0, 0.5;
            // removing the first point and appending leaves (0,b), (0.5,c), (1,v). The y values
            // move one slot left while the x positions stay put.
            points.RemoveAt(0);
            points.Add(new Point(maxTime, v));
        }
    }

}
