/*
 * Draws free line segments, each with its own color, and also defines the Point and Text classes
 * used by the other charts. toJSONString writes the segment endpoints into "points" and their
 * colors into a parallel "colors" array, so entry k in both belongs to segment k. The range is
 * written as 0 to 1, so coordinates are expected in normalized units. Text turns anchor and style
 * enums into short codes for label entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GarvoTix.libs.Charts
{
    public class MixedLineChart : ChartBase
	{
        public List<Line> lines = new List<Line>();
        public string textFormatOfValue = "{0:0.00}";
        public string lineTitle = "";

        public MixedLineChart() { }

		/// <summary>
		/// color must be an 8-character RRGGBBAA string, which Line splits. A shorter one throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void AddLine(double x0, double y0, double x1, double y1, string color)
		{
			lines.Add(new Line(x0,y0,x1,y1, color));
		}
		/// <summary>
		/// Clears only the segments; the inherited points list is left as is.
		/// </summary>
		public override void Clear() {
			lines.Clear();
		}

        /// <summary>
        /// No culture is set here, so the decimal separator comes from the culture already on the
        /// thread. The container calls toJSONText, which sets it for this class, before this
        /// method.
        /// </summary>
        public override string toJSONString()
        {
            string jsonData = "" +
                "{" +
                "\t\"name\":\"Mixed Line\"," +
                "\t\"title\":\"" + _chartTitle + "\"," +
                "\t\"type\":\"mixedline\"," +
                "\t\"min\":\"0\"," +
                "\t\"max\":\"1\"," +
                "\t\"bg_rgba\":\"0000FF11\"," +
                "\t\"rgba\":\"" + this._color + this._alpha +"\"," +
                "\t\"points\":[";

            try
            {
                foreach (Line l in lines)
                {
                    jsonData += "{";
                    // Rounds both endpoints to four decimals, with exact midpoints rounded away
                    // from zero.
                    var x0 = Math.Round(l.pStart.x, 4, MidpointRounding.AwayFromZero);
                    var y0 = Math.Round(l.pStart.y, 4, MidpointRounding.AwayFromZero);

                    var x1 = Math.Round(l.pEnd.x, 4, MidpointRounding.AwayFromZero);
                    var y1 = Math.Round(l.pEnd.y, 4, MidpointRounding.AwayFromZero);
                    jsonData += "\"x0\":\"" + x0.ToString() + "\", " + "\"y0\":\"" + y0.ToString() + "\", \"x1\":\"" + x1.ToString() + "\", \"y1\":\"" + y1.ToString() + "\" ";
                    jsonData += "}";
                    if (l != lines.Last())
                        jsonData += ",";
                }

                // The colors follow the same order as the segments above, giving one RRGGBBAA
                // string per segment.
                jsonData += "\t]," +
                            "\t\"colors\":[";

                foreach (Line l in lines)
                {
                    jsonData += "\"" + l._color + l._alpha + "\"";
                    if (l != lines.Last())
                        jsonData += ",";
                }
            }
            catch
            {
            }
            jsonData += "]}";



            return jsonData;
        }


        /// <summary>
        /// Returns no labels. Its only effect is setting a culture with "." as decimal separator on
        /// the thread. AxisChart overrides this method, so for an AxisChart the culture is not set
        /// here.
        /// </summary>
        public override string toJSONText()
        {
            CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            return "";
        }
    }
    
    public class Line
	{
        public string _color = "FFFFFF";
        public string _alpha = "FF";
		public Point pStart;
		public Point pEnd;
		/// <summary>
		/// The color is split into six hex characters and two of alpha, so "FF000080" gives
		/// "FF0000" and "80".
		/// </summary>
		public Line(double x0, double y0, double x1, double y1, string color = "FFFFFFFF") {
			pStart = new Point(x0, y0);
			pEnd = new Point(x1, y1);
            _color = color.Substring(0, 6);
            _alpha = color.Substring(6, 2);
        }
	}

	/// <summary>
	/// A mutable class shared by reference: LineChart.shiftValues changes x in place, and equality
	/// is by reference.
	/// </summary>
	public class Point
	{
		public double x;
		public double y;

		public Point(double xx, double yy)
		{
			x = xx;
			y = yy;
		}
	}
	
	
	public class Text
	{
		public string _text = "";
		public double _x = 0;
		public double _y = 0;
		public double _rotation = 0;
		public string _textAnchor;
		public string _textStyle;
		public string _color = "FFFFFFFF";
		public double _size = 10;
		
		/// <summary>
		/// The anchor code is a vertical letter (l, m, u) followed by a horizontal one (c, l, r),
		/// so MiddleRight becomes "mr". Styles map to n, i, b and bi. An enum value outside these
		/// cases leaves the field null. The color is kept whole as RRGGBBAA.
		/// </summary>
		public Text(double x, double y, string text, double rotation, textAnchor textAnchor, textStyle textType, double size, string color="FFFFFFFF")
		{
			_text = text;
			_size = size;
			_x = x;
			_y = y;
			_rotation = rotation;
			switch (textAnchor)
			{
				case textAnchor.LowerCenter:
					_textAnchor = "lc";
					break;
				case textAnchor.LowerLeft:
					_textAnchor = "ll";
					break;
				case textAnchor.LowerRight:
					_textAnchor = "lr";
					break;
				case textAnchor.MiddleCenter:
					_textAnchor = "mc";
					break;
				case textAnchor.MiddleLeft:
					_textAnchor = "ml";
					break;
				case textAnchor.MiddleRight:
					_textAnchor = "mr";
					break;
				case textAnchor.UpperCenter:
					_textAnchor = "uc";
					break;
				case textAnchor.UpperLeft:
					_textAnchor = "ul";
					break;
				case textAnchor.UpperRight:
					_textAnchor = "ur";
					break;
			}
			switch (textType)
			{
				case textStyle.Normal:
					_textStyle = "n";
					break;
				case textStyle.Italic:
					_textStyle = "i";
					break;
				case textStyle.Bold:
					_textStyle = "b";
					break;
				case textStyle.BoldItalic:
					_textStyle = "bi";
					break;
			}
			_color = color;
		}
		
	}
	
}
