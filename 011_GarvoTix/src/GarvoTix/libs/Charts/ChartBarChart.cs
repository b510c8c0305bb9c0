/*
 * Models stacked column charts. A Bar has a position, a width and a list of BarItem segments.
 * BarChart holds the bars and writes them as a "column" JSON data object. Its text output adds one
 * rotated label per bar, showing the bar's total and placed from the chart's _min/_max. EnergyBar
 * and EnelBarChart are helpers that fill bars with preset segments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarvoTix.libs.Charts
{
    public class Bar
    {
        public double _width = 0.1f;
        public double _xpos = 0.01f;
        public string _textColor = "FFFFFFFF";
        public List<BarItem> items = new List<BarItem>();

        public Bar() {
            _xpos = 0.1d;
        }        
        public Bar(double x, double width) {
            _xpos = x;
            _width = width;
        }
        public Bar(double x, double width, string textColor) {
            _textColor = textColor;
            _xpos     = x;
            _width     = width;
        }

        /// <summary>
        /// Sums the segment values, and an empty bar sums to 0. BarChart.toJSONText uses this total
        /// for both the label text and the label position.
        /// </summary>
        public double Value()
        {
            double toReturn = 0.0;
            foreach (BarItem item in items)
            {
                toReturn += item._value;
            }
            return toReturn;
        }

        /// <summary>
        /// Each Add overload that takes x and width overwrites the bar's position and width, so the
        /// last such call decides the geometry for all segments.
        /// </summary>
        public void Add(double x, double width, double value, string color = "FFFFFF80")
        {
            _xpos = x;
            _width = width;
            BarItem bi = new BarItem(value, color);
            items.Add(bi);
        }
        public void Add(BarItem b)
        {
            items.Add(b);
        }
        /// <summary>
        /// This overload uses width as the segment value: Add(0.2, 0.05) appends a segment worth
        /// 0.05.
        /// </summary>
        public void Add(double x, double width, string color="FFFFFF80") {
            _xpos  = x;
            _width = width;
            BarItem bi = new BarItem(_width, color);
            items.Add(bi);
        }

        /// <summary>
        /// Values and colors go into two parallel arrays in item order, each value multiplied by
        /// scale. Two items of 3 and 5 give "steps": ["3","5"] and their two colors in the same
        /// order. A bar with no items produces an empty string.
        /// </summary>
        public string toJSONString(double scale = 1.0)
        {
            if (items.Count == 0)
                return "";
            string jsonData = "{" +
                    "\"w\":\"" + _width.ToString() + "\", " +
                    "\"x\":\"" + _xpos.ToString() + "\" " +
                    ",\"steps\": [";

            
            BarItem last = items.Last();

            foreach (BarItem b in items)
            {
                jsonData += "\"" + (b._value*scale).ToString() + "\"";
                if (b != last)
                {
                    jsonData += ",";
                }
            }

            jsonData += "], \"rgba\":[";
            
            foreach (BarItem b in items)
            {                
                jsonData += "\"" + b._color + "\"";
                if (b != last)
                {
                    jsonData += ",";
                }
            }
            jsonData += "]";
            jsonData += "}";
            return jsonData;
        }

    }
    public class BarItem
    {
        public double _value;
        public string _color;
        public BarItem(double value, string color = "FFFFFF80") {
            _value = value;
            _color = color;
        }
        /// <summary>
        /// Draws a random integer value from 0 to 999 for the segment.
        /// </summary>
        public BarItem(string color = "FFFFFF80") {
            Random rnd = new Random();
            _value = Convert.ToDouble(rnd.Next(1000).ToString());
            _color = color;
        }
    }
    

    public class BarChart : ChartBase
    {
        public List<Bar> bars = new List<Bar>();
        /// <summary>
        /// "{0:0}" rounds the bar total to a whole number, so 12.6 is shown as "13".
        /// </summary>
        public string textFormatOfValue = "{0:0}";
        public int _textSizeOfBars = 20;

        public BarChart()
        {
            chartType = eChartType.Bar;
        }
        //aggiunge una barra
        public void Add(Bar b) {
            bars.Add(b);
        }
        //elimina una barra alla posizione "pos"
        public void Remove(int pos) {
            // A pos at or past the end is ignored. A negative pos still reaches RemoveAt and
            // throws ArgumentOutOfRangeException.
            if (bars.Count > pos)
                bars.RemoveAt(pos);
        }
        public void textSizeOfBars(int size) {
            _textSizeOfBars = size;
        }

        /// <summary>
        /// Each value becomes its own bar at x = i / n, with width 0.1 and one segment in a fixed
        /// color. Five values give bars at x 0, 0.2, 0.4, 0.6 and 0.8.
        /// </summary>
        public void makeDistribution(List<double> dati, double width, double space)
        {
            bars.Clear();
            float offsetX = 0;
            for (int i = 0; i < dati.Count; i++)
            {
                var y = dati[i];
                
                Bar b = new Bar(offsetX, 0.1);
                bars.Add(b);
                
                BarItem b1 = new BarItem(y, "FFFF00FF");
                b.Add(b1);

                offsetX += (1.0f / dati.Count);
            }
        }

        public override void Clear()
        {
            bars.Clear();
        }

        /// <summary>
        /// Any exception while building the output makes the method return "{}". The culture change
        /// made here stays on the thread afterwards.
        /// </summary>
        public override string toJSONString()
        {
            try
            {
                CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                ci.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                string jsonData = "{" +
                    "\t\"name\":\"" + _chartTitle + "\"," +
                    "\t\"title\":\"" + _chartTitle + "\"," +
                    "\t\"type\":\"column\"," +
                    "\t\"min\":\"" + _min.ToString() + "\"," +
                    "\t\"max\":\"" + _max.ToString() + "\"," +
                    "\t\"bg_rgba\":\"" + _backgroundColor + _backgroundAlpha + "\"," +
                    "\t\"bars\":[";

                if (bars.Count > 0)
                {
                    Bar last = bars.Last();
                    foreach (Bar b in bars)
                    {
                        // A scale of 1.0 writes the segment values unchanged.
                        jsonData += b.toJSONString((1.0));
                        if (b != last)
                        {
                            jsonData += ",";
                        }
                    }
                }

                jsonData += "\t]" + "}";

                return jsonData;
            }
            catch
            {
                return "{}";
            }
        }

        /// <summary>
        /// The saved culture is restored in finally, both on success and on failure.
        /// </summary>
        public override string toJSONText()
        {
            CultureInfo savedCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try { 
            CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            // Switches the thread to the invariant culture until return.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string jsonText = "";
            int i = 0;
            foreach (Bar b in bars)
            {
                // The label sits just under the position of value 0 in [_min, _max]. For a total
                // of 0 or less, it moves to the total's own position minus 0.030. With min -50 and
                // max 150, a positive bar's label goes at 0.25 - 0.018 = 0.232, and a bar
                // totalling -20 gets 0.15 - 0.030 = 0.12.
                double ypos = (0 - this._min) / (this._max - this._min) - 0.018;
                if (b.Value() <= 0)
                    ypos = (b.Value() - this._min) / (this._max - this._min) - 0.030;

                string value = string.Format(textFormatOfValue, b.Value());
                // Horizontally the label goes just right of the bar's centre: a bar at 0.2 with
                // width 0.1 gives 0.256. A total that formats as "0" gets no number.
                double textPos = b._xpos + b._width / 2 + 0.006;
                if (value == "0")
                    value = "";


                jsonText += "\t" +
                    "{ \"name\":\"" + value + " " + unitMeasure + "\"," +
                    "\"x\":\"" + textPos.ToString() + "\"," +
                    "\"y\":\"" + ypos.ToString() + "\"," + 
                    "\"r\":\"" + "45" +  "\"," + 
                    "\"s\":\"n\"," +
                    "\"a\":\"mr\"," + 
                    "\"pt\":\"10\"," + 
                    "\"rgba\":\"" + b._textColor + "\" }";
                if (b != bars.Last())
                    jsonText += ",";
                i++;
            }
            return jsonText;}
            catch {
                return "";
            }
            finally {
                System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
            }
        }
    }

    /// <summary>
    /// Each three-argument AddFasciaBar adds two separate bars at the same x, each 0.1 wide,
    /// holding one segment with an empty color string.
    /// </summary>
    class EnelBarChart : BarChart
    {
        public void AddFasciaBar(double x,  double F1, double F2)
        {
            Bar b = new Bar(x, 0.1);
            BarItem b1 = new BarItem(F1, "");
            b.Add(b1);
            this.Add(b);

            Bar b2 = new Bar(x, 0.1);
            BarItem b3 = new BarItem(F2, "");
            b2.Add(b3);
            this.Add(b2);
        }
        public void AddFasciaBar(double x, double F1, double F2,double F3)
        {
        }
    }
    public class EnergyBar : Bar
    {
        /// <summary>
        /// Appends three segments with fixed colors, in the order e1, e2, e3. The position and
        /// width keep the Bar defaults unless set separately.
        /// </summary>
        public void AddEnergy(double e1, double e2, double e3)
        {
            BarItem b1 = new BarItem(e1, "FF0000FF");
            items.Add(b1);

            BarItem b2 = new BarItem(e2, "ff7e00FF");
            items.Add(b2);

            BarItem b3 = new BarItem(e3, "ffde00FF");
            items.Add(b3);
        }


    }

   
}
