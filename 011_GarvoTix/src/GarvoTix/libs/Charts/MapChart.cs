/*
 * Holds a list of bars and serializes them by string concatenation into two JSON fragments:
 * toJSONString gives the chart object with its bars array, and toJSONText gives one rotated value
 * label per bar. Bars are added one at a time or rebuilt by makeMonthDistribution from a
 * month-by-hour table. Both exporters switch the thread culture so numbers print with a dot
 * decimal separator, and both return a fixed fallback if anything throws. The range _min and _max,
 * title, colours and unitMeasure are inherited members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvoTix.libs.Charts
{
    /// <summary>
    /// Chart di tipo mappa
    /// </summary>
    public class MapChart : ChartBase
    {
        public List<Bar> bars = new List<Bar>();

        /// <summary>
        /// Format for label values; "{0:0}" rounds to a whole number, so 12.6 prints as "13".
        /// </summary>
        public string textFormatOfValue = "{0:0}";

        /// <summary>
        /// Chart di tipo mappa
        /// </summary>
        public MapChart()
        {
            chartType = eChartType.Bar;
        }

        public int _textSizeOfBars = 20;
        
        /// <summary>
        /// Aggiunge una nuova barra alla lista delle barre
        /// </summary>
        /// <param name="b"></param>
        public void Add(Bar b)
        {
            bars.Add(b);
        }

        /// <summary>
        /// Elimina la barra alla posizione "pos"
        /// </summary>
        /// <param name="pos"></param>
        public void Remove(int pos)
        {
            // An index at or past the end is ignored.
            if(bars.Count > pos)
                bars.RemoveAt(pos);
        }

        /// <summary>
        /// Imposta la dimensione del testo delle barre
        /// </summary>
        /// <param name="size"></param>
        public void textSizeOfBars(int size)
        {
            _textSizeOfBars = size;
        }

        /// <summary>
        /// Prende la lista di valori in entrata di dimensione variabile (da 1 a 12)
        /// e disegna il chart di tipo mese
        /// </summary>
        /// <param name="dati"></param>
        /// <param name="width"></param>
        /// <param name="space"></param>
        public void makeMonthDistribution(List<List<double>> dati,double width, double space)
        {
            // Rebuilds from scratch, so any bars already present are dropped.
            bars.Clear();

            // Horizontal start of the next bar as a fraction; with 4 rows the bars start at 0,
            // 0.25, 0.5 and 0.75, and an empty list adds no bars.
            float pos = 0;

            // dati is read as dati[month][hour], so each row needs at least 24 columns.
            for (int mon = 0; mon < dati.Count; mon ++)
            {
                Bar b1 = new Bar(pos, 0.1);
                bars.Add(b1);

                //totali
                for (int h = 0; h < 24; h++)
                {
                    double vf = dati[mon][h];

                    // Each hour adds two items with the same value but different colour strings,
                    // so a month bar holds 48 items.
                    BarItem bi = new BarItem(vf, "FFFF00FF");
                    b1.Add(bi);

                    BarItem bi2 = new BarItem(vf, "FF5500FF");
                    b1.Add(bi2);
                }

                // Each month adds 1 / dati.Count.
                pos += (1.0f / dati.Count);
            }
        }


        /// <summary>
        /// Toglie tutto
        /// </summary>
        override public void Clear()
        {
            bars.Clear();
        }

        /// <summary>
        /// Esporta il chart in formato Json
        /// </summary>
        /// <returns></returns>
        override public string toJSONString()
        {
            try
            {
                // Installs a copy of the current culture with '.' as decimal separator, so _min
                // and _max print as 1.5 rather than 1,5 in comma cultures.
                System.Globalization.CultureInfo _ci = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                _ci.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = _ci;

                string ret = "{" +
                    "\t\"name\":\"" + _chartTitle + "\"," +
                    "\t\"title\":\"" + _chartTitle + "\"," +
                    "\t\"type\":\"column\"," +
                    "\t\"min\":\"" + _min.ToString() + "\"," +
                    "\t\"max\":\"" + _max.ToString() + "\"," +
                    "\t\"bg_rgba\":\"" + _backgroundColor + _backgroundAlpha + "\"," +
                    "\t\"bars\":[";

                // Bars are joined by commas, skipping one after the bar equal to the last, so the
                // array has no trailing comma; no bars gives an empty array.
                if (bars.Count > 0)
                {
                    Bar last = bars.Last();
                    foreach (Bar b in bars)
                    {
                        ret += b.toJSONString(1);
                        if (last != b)
                        {
                            ret += ",";
                        }
                    }
                }

                ret += "\t]}";

                return ret;
            }
            catch
            {
                // Any exception while building yields an empty JSON object.
                return "{}";
            }
        }


        /// <summary>
        /// Esporta il chart in formato Json
        /// </summary>
        /// <returns></returns>
        override public string toJSONText()
        {
            // Saved so the finally block puts the caller's culture back even when building fails.
            System.Globalization.CultureInfo _origCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo _ci = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                _ci.NumberFormat.NumberDecimalSeparator = ".";
                // Label numbers are formatted with the invariant culture, which gives a dot
                // separator.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

                string ret = "";
                int p = 0;
                foreach (Bar b in bars)
                {
                    double y = (b.Value() - _min) / (_max - _min);
                    y += 0.01;
                    if (b.Value() > 0) y += 0.07;
                    if (b.Value() <= 0) y -= 0.07;

                    y = y * 0.94;

                    // For values above zero the label sits just under the zero line: with _min -10
                    // and _max 30, y = 10/40 - 0.018 = 0.232.
                    y = -_min / (_max - _min);
                    y -= 0.018;

                    // Values at or below zero sit at their own normalized height minus 0.03: value
                    // -5 gives (-5 + 10)/40 - 0.03 = 0.095.
                    if (b.Value() <= 0) y = (b.Value() - _min) / (_max - _min) - 0.03;

                    string t = string.Format(textFormatOfValue, b.Value());
                    // Label x is the bar centre nudged right: _xpos 0.25 and _width 0.1 give
                    // 0.306.
                    double x = b._xpos + b._width / 2.0 + 0.006;

                    // Zero labels are blanked; with the default format a small value such as 0.4
                    // also rounds to "0" and disappears.
                    if (t == "0") t = "";

                    // Fixed label settings: rotation 45, style "n" and anchor "mr", the Normal and
                    // MiddleRight codes of textStyle and textAnchor; unitMeasure follows the value
                    // after a space.
                    ret += "\t{ " +
                              "\"name\":\"" + t + " " + unitMeasure + "\"," +
                              "\"x\":\"" + x.ToString() + "\"," +
                              "\"y\":\"" + y.ToString() + "\"," +
                              "\"r\":\"45\"," +
                              "\"s\":\"n\"," +
                              "\"a\":\"mr\"," +
                              "\"pt\":\"10\"," +
                              "\"rgba\":\"" + b._textColor + "\"" +
                           " }";

                    // Objects are comma-joined with no enclosing brackets, so the caller wraps
                    // this fragment.
                    if (b != bars.Last()) ret += ",";

                    p++;
                }
                return ret;
            }
            catch
            {
                // On failure no labels are returned, and the finally block still restores the
                // culture.
                return "";
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = _origCulture;
            }
        }
    }
}
