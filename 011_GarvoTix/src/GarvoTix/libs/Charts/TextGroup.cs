/*
 * Collects Text items and serializes them into comma-separated JSON objects carrying text,
 * position, rotation, style, anchor, point size and colour, for drawing on an image.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarvoTix.libs.Charts
{
    /// <summary>
    /// Testo disegnabie su un immagine
    /// </summary>
    public class TextGroup
    {
        private List<Text> list = new List<Text>();

        /// <summary>
        /// Aggiunge un nuovo testo alla lista dei testi
        /// </summary>
        /// <param name="t"></param>
        public void Add(Text t)
        {
            list.Add(t);
        }

        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Esporta il chart in formato Json
        /// </summary>
        /// <returns></returns>
        public string toJSONText()
        {
            string ret = "";
            try
            {
                // Installs a culture copy with '.' as decimal separator, so coordinates such as
                // 0.5 do not print as 0,5.
                System.Globalization.CultureInfo _ci = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                _ci.NumberFormat.NumberDecimalSeparator = ".";
                System.Threading.Thread.CurrentThread.CurrentCulture = _ci;

                // An empty list gives an empty string; there are no enclosing brackets, so the
                // caller wraps the result in an array.
                foreach (Text t in list)
                {
                    ret += "\t{ " +
                              "\"name\":\"" + t._text + "\"," +
                              "\"x\":\"" + t._x.ToString() + "\"," +
                              "\"y\":\"" + t._y.ToString() + "\"," +
                              "\"r\":\"" + t._rotation.ToString() + "\"," +
                              "\"s\":\"" + t._textStyle + "\"," +
                              "\"a\":\"" + t._textAnchor + "\"," +
                              "\"pt\":\"" + t._size.ToString() + "\"," +
                              "\"rgba\":\"" + t._color + "\"" +
                           " }";
                    // A comma follows every object except the one equal to the list's last item.
                    if (t != list.Last()) ret += ",";
                }
            }
            catch
            {

            }
            // If anything throws, the objects built so far are returned as they stand.
            return ret;
        }

    }


}
