/*
 * Holds the state shared by all charts: range, colors, title, unit and a points list. Subclasses
 * override toJSONString for the data entry and toJSONText for the label entry. ChartContainer
 * keeps charts in insertion order and joins their output into one object of the form
 * {"text":[...],"data":[...]}. Entry i in each array comes from the i-th chart.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvoTix.libs.Charts
{
    public class ChartBase
    {
        public enum eChartType { Line, Area, Bar };

        public eChartType chartType;
        /// <summary>
        /// Back-reference set by ChartContainer.Add.
        /// </summary>
        public ChartContainer container;
        public List<Point> points = new List<Point>();

        public string YText = "";
        public string XText = "";
        public string unitMeasure = "";
        
        /// <summary>
        /// Color is held as six hex characters, with alpha kept separately as two. setRGBAColor
        /// splits "RRGGBBAA", so "00FF0080" gives "00FF00" and "80". A string shorter than 8
        /// characters throws ArgumentOutOfRangeException.
        /// </summary>
        public string _color = "FF0000";
        /// <summary>
        /// Both bounds start at 0. Subclasses that divide by _max - _min need distinct values set
        /// through setMinMax first.
        /// </summary>
        public double _max = 0;
        public double _min = 0;

        public string _backgroundColor = "000000";
        public string _backgroundAlpha = "00";
        public string _chartTitle = "";
        public string _alpha = "FF";

        ///metodi pubblici di controllo

        public void AddPoint(double x, double y)
        {
            points.Add(new Point(x, y));
        }
                
        public virtual void Clear()
        {
            points.Clear();
        }

        public void setMinMax(double min, double max) {
            _min = min;
            _max = max;
        }
        public void setTitle(string chartTitle = "No title") {
            _chartTitle = chartTitle;
        }
        public void setRGBAColor(string rgba = "FF0000FF") {
            _color = rgba.Substring(0, 6);
            _alpha = rgba.Substring(6, 2);
        }
        public void setBackgroundRGBAColor(string rgba = "FF0000FF")
        {
            _backgroundColor = rgba.Substring(0, 6);
            _backgroundAlpha = rgba.Substring(6, 2);
        }
        public void setAlpha(string alpha = "FF") {
            _alpha = alpha;
        }

        public void setMax(double max) {
            _max = max;            
        }
        public void setMin(double min)
        {
            _min = min;
        }

        /// <summary>
        /// A chart that does not override this logs to the console and contributes an empty string
        /// to the container's output.
        /// </summary>
        public virtual string toJSONString() {
            Console.WriteLine("toJSONString missing");
            return "";
        }
        public virtual string toJSONText() {
            Console.WriteLine("toJSONText missing");
            return "";
        }

    }
    


    public class ChartContainer
    {
        /// <summary>
        /// Insertion order sets the order of entries in both output arrays. removeChart drops the
        /// first entry that is the same instance, and removeAt throws on an index outside the list.
        /// </summary>
        private List<ChartBase> listOfCharts = new List<ChartBase>();
                
        public void Clear() {
            listOfCharts.Clear();
        }
        public int numberOfCharts()
        {
            return listOfCharts.Count;
        }
        public void Add(ChartBase chart) {
            listOfCharts.Add(chart);
            chart.container = this;
        }

        public void removeChart(ChartBase chart)
        {
            listOfCharts.Remove(chart);
        }
        public void removeAt(int index) {
            listOfCharts.RemoveAt(index);
        }
        
        /// <summary>
        /// The text pass calls toJSONText on every chart before any toJSONString runs. Several of
        /// these calls change the thread culture that later calls format numbers with, so the order
        /// of charts and passes affects the decimal separator. Two charts give
        /// {"text":[T1,T2],"data":[D1,D2]}.
        /// </summary>
        public string toJSONString() {
            //serve per produrre un file unico in formato json , contenente tutti i grafici
            // il formato json è formato da 2 array [{text},{data}] 
            string json = "";
            json = "{\"text\":[";
            for(int i=0; i<listOfCharts.Count;i++)
            {
                json = json + listOfCharts[i].toJSONText();
                if (i != listOfCharts.Count - 1)
                    json = json + ",";
                
            }
            json = json + "],";

            json = json + "\"data\":[";
            for (int i = 0; i < listOfCharts.Count; i++)
            {
                json = json + listOfCharts[i].toJSONString();
                
                if (i != listOfCharts.Count - 1)
                    json = json + ",";
            }
            json = json + "]}";
            return json;
        }
    }
}
