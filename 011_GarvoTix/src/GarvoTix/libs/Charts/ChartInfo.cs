/*
 * Describes a chart entry of type "info" that carries no points, only metadata: a title, a
 * free-form chart type, the range, and background, text, grid and axis colors as RRGGBBAA strings.
 * Its text entry is always empty.
 */
using System.Globalization;

namespace GarvoTix.libs.Charts
{
    public class ChartInfo : ChartBase
    {
        public string _colorText = "FFFFFF";
        public string _alphaText = "FF";
        public string _colorGrid = "FFFFFF";
        public string _alphaGrid = "FF";
        public string _colorAxis = "FFFFFF";
        public string _alphaAxis = "FF";
        public string _chartType = "";
        public string _title = "No title";

        public ChartInfo() { }
        public void setType(string type = "day")
        {
            _chartType = type;
        }
        /// <summary>
        /// This setTitle hides ChartBase.setTitle and writes _title, which is what this class
        /// serializes. A call made through a ChartBase reference sets _chartTitle instead, which
        /// does not appear in this output.
        /// </summary>
        public void setTitle(string title = "No title")
        {
            _title = title;
        }
        /// <summary>
        /// Expects 8 characters, split into RRGGBB and AA. Fewer characters throw
        /// ArgumentOutOfRangeException. The grid and axis setters work the same way.
        /// </summary>
        public void setTextRGBAColor(string rgba = "FF0000FF")
        {
            _colorText = rgba.Substring(0, 6);
            _alphaText = rgba.Substring(6, 2);
        }

        public void setGridRGBAColor(string rgba = "FF0000FF")
        {
            _colorGrid = rgba.Substring(0, 6);
            _alphaGrid = rgba.Substring(6, 2);
        }

        public void setAxisRGBAColor(string rgba = "FF0000FF")
        {
            _colorAxis = rgba.Substring(0, 6);
            _alphaAxis = rgba.Substring(6, 2);
        }

        public override string toJSONText()
        {
            return "";
        }
        /// <summary>
        /// The culture with "." as decimal separator stays set on the thread after return. Any
        /// exception yields "{}".
        /// </summary>
        public override string toJSONString()
        {
            try
            {
                CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                ci.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                string jsonData ="{"+
                    "\t\"name\":\""+_title+"\","+  
                    "\t\"type\":\"info\","+ 
                    "\t\"charttype\":\"" + _chartType + "\"," +
                    "\t\"min\":\""+_min.ToString()+"\","+
                    "\t\"max\":\"" +_max.ToString()+"\","+
                    "\t\"bg_rgba\":\"" +_backgroundColor+ _backgroundAlpha +"\"," +
                    
                    "\t\"text_rgba\":\"" + _colorText + _alphaText + "\"," +
                    "\t\"grid_rgba\":\"" + _colorGrid + _alphaGrid + "\"," +
                    "\t\"axis_rgba\":\"" + _colorAxis + _alphaAxis + "\"" +
                    "}";
                return jsonData;
            }
            catch
            {
                return "{}";
            }
        }
    }
}
