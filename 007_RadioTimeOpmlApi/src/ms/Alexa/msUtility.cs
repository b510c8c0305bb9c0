/*
 * Translates action words and color names into the string values used for EVE component types, and
 * adds a few float helpers. ActionToValue picks values by component type and the lowercased
 * action. For colors, ColorNameToHex first normalizes the name through ToENColor, which looks it
 * up in the static colors table of English keys and their alias spellings. It then maps the
 * English name to six lowercase hex digits. HexColorToEVEColor can take that result, append an
 * alpha byte, reverse the byte order with ReverseRGB and return the decimal form. The shown code
 * only reads the colors table and never changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Components.EVE;

namespace ms.Alexa
{
    /// <summary>
    /// Every member is static, and the only shared state is the colors table.
    /// </summary>
    class msUtility
    {
        /// <summary>
        /// Returns the values for an action on a component type, and the list may hold zero, one or
        /// two entries. Matching ignores case because action is lowercased before each inner
        /// switch. An unknown type, or an action not listed for that type, gives an empty list
        /// rather than an exception, so callers must check Count. A null action throws only when
        /// type is one of the listed cases, since action is used only inside them.
        /// </summary>
        public static List<string> ActionToValue(string action, EVEComponentTypes type)
        {
            // A new list is built on every call, so callers may change the result freely.
            List<string> returnList = new List<string>();

			switch (type)
            {
                case EVEComponentTypes.Light:
                    // Several synonyms share one value: "TurnOn", "poweron" and "SWITCHON" all
                    // lower to a case that adds "1", and the three off forms add "0".
                    switch (action.ToLower())
                    {
                        case "switchon":
                        case "poweron":
                        case "turnon":
                            returnList.Add("1");
                            break;
                        case "switchoff":
                        case "poweroff":
                        case "turnoff":
                            returnList.Add("0");
                            break;

                    }
                    break;
                // Both set and dim give "1" for a dimmer, and the level itself is not carried in
                // this list.
                case EVEComponentTypes.Dimmer:
                    switch (action.ToLower())
                    {
                        case "set":
                            returnList.Add("1");
                            break;
						case "dim":
							returnList.Add("1");
							break;

					}
                    break;
                // Logic and Thermostat accept only "set"; any other action leaves the list empty.
                case EVEComponentTypes.Logic:
                    switch (action.ToLower())
                    {
                        case "set":
                            returnList.Add("1");
                            break;

                    }
                    break;
                case EVEComponentTypes.Thermostat:
                    switch (action.ToLower())
                    {
                        case "set":
                            returnList.Add("1");
                            break;

                    }
                    break;
                // Every listed cover action yields the same two entries in the order "1" then "0",
                // whether it is open or close, on or off. The result therefore does not tell the
                // direction apart.
                case EVEComponentTypes.Cover:
                    switch (action.ToLower())
                    {
                        case "poweroff":
                        case "poweron":
                        case "turnon":
                        case "turnoff":
                        case "open":
                        case "close":
                            returnList.Add("1");
                            returnList.Add("0");
                            break;
                    }
                    break;
                // Only starting words are listed, so an off or stop action on a switch returns an
                // empty list.
                case EVEComponentTypes.Switch:
                    switch (action.ToLower())
                    {
                        case "turnon":
                        case "activate":
                        case "play":
                        case "run":
						case "set":
							returnList.Add("1");
                            break;
                    }
                    break;
                // Display actions map to three distinct codes: close gives "1", pause and stop
                // share "2", and open gives "3".
                case EVEComponentTypes.Display:
                    switch (action.ToLower())
                    {
                        case "close":
                            returnList.Add("1");
                            break;
                        case "pause":
                        case "stop":
                            returnList.Add("2");
                            break;
                        case "open":
                            returnList.Add("3");
                            break;
                    }
                    break;
                // Pixel is the only type where set, dim, on and off each get their own value, 1
                // through 4 in that order.
                case EVEComponentTypes.Pixel:
                    switch (action.ToLower())
                    {
                        case "set":
							returnList.Add("1");
							break;
						case "dim":
							returnList.Add("2");
							break;
						case "switchon":
                        case "poweron":
                        case "turnon":
                            returnList.Add("3");
                            break;
                        case "switchoff":
                        case "poweroff":
                        case "turnoff":
                            returnList.Add("4");
                            break;

                    }
                    break;
            }
            // Every path reaches this return, and an unmatched type falls out of the outer switch
            // with the list still empty.
            return returnList;

        }

        /// <summary>
        /// Returns the six lowercase hex digits of a color name, without a leading #, or an empty
        /// string when the name is unknown. Spaces and case are ignored, and the alias spellings in
        /// colors are accepted too. value must not be null, since ToENColor calls Replace on it.
        /// </summary>
        public static string ColorNameToHex(string value)
        {
            // Normalizing first turns "Dark Blue" into "darkblue" and an alias such as
            // "dunkelblau" into its English key. A name found nowhere becomes "" and ends in the
            // default branch.
            value = ToENColor(value);
            switch (value.ToLower())
            {
                // The names and values follow the CSS named colors, including both the gray and
                // grey spellings. Adding a color means adding a case here as well as a key in
                // colors.
                case "aliceblue":
                    return "f0f8ff";
                case "antiquewhite":
                    return "faebd7";
                case "aqua":
                    return "00ffff";
                case "aquamarine":
                    return "7fffd4";
                case "azure":
                    return "f0ffff";
                case "beige":
                    return "f5f5dc";
                case "bisque":
                    return "ffe4c4";
                case "black":
                    return "000000";
                case "blanchedalmond":
                    return "ffebcd";
                case "blue":
                    return "0000ff";
                case "blueviolet":
                    return "8a2be2";
                case "brown":
                    return "a52a2a";
                case "burlywood":
                    return "deb887";
                case "cadetblue":
                    return "5f9ea0";
                case "chartreuse":
                    return "7fff00";
                case "chocolate":
                    return "d2691e";
                case "coral":
                    return "ff7f50";
                case "cornflowerblue":
                    return "6495ed";
                case "cornsilk":
                    return "fff8dc";
                case "crimson":
                    return "dc143c";
                // cyan and aqua share 00ffff, as do fuchsia and magenta, so two names can give the
                // same hex.
                case "cyan":
                    return "00ffff";
                case "darkblue":
                    return "00008b";
                case "darkcyan":
                    return "008b8b";
                case "darkgoldenrod":
                    return "b8860b";
                case "darkgray":
                    return "a9a9a9";
                case "darkgrey":
                    return "a9a9a9";
                case "darkgreen":
                    return "006400";
                case "darkkhaki":
                    return "bdb76b";
                case "darkmagenta":
                    return "8b008b";
                case "darkolivegreen":
                    return "556b2f";
                case "darkorange":
                    return "ff8c00";
                case "darkorchid":
                    return "9932cc";
                case "darkred":
                    return "8b0000";
                case "darksalmon":
                    return "e9967a";
                case "darkseagreen":
                    return "8fbc8f";
                case "darkslateblue":
                    return "483d8b";
                case "darkslategray":
                    return "2f4f4f";
                case "darkslategrey":
                    return "2f4f4f";
                case "darkturquoise":
                    return "00ced1";
                case "darkviolet":
                    return "9400d3";
                case "deeppink":
                    return "ff1493";
                case "deepskyblue":
                    return "00bfff";
                case "dimgray":
                    return "696969";
                case "dimgrey":
                    return "696969";
                case "dodgerblue":
                    return "1e90ff";
                case "firebrick":
                    return "b22222";
                case "floralwhite":
                    return "fffaf0";
                case "forestgreen":
                    return "228b22";
                case "fuchsia":
                    return "ff00ff";
                case "gainsboro":
                    return "dcdcdc";
                case "ghostwhite":
                    return "f8f8ff";
                case "gold":
                    return "ffd700";
                case "goldenrod":
                    return "daa520";
                case "gray":
                    return "808080";
                case "grey":
                    return "808080";
                case "green":
                    return "008000";
                case "greenyellow":
                    return "adff2f";
                case "honeydew":
                    return "f0fff0";
                case "hotpink":
                    return "ff69b4";
                case "indianred":
                    return "cd5c5c";
                case "indigo":
                    return "4b0082";
                case "ivory":
                    return "fffff0";
                case "khaki":
                    return "f0e68c";
                case "lavender":
                    return "e6e6fa";
                case "lavenderblush":
                    return "fff0f5";
                case "lawngreen":
                    return "7cfc00";
                case "lemonchiffon":
                    return "fffacd";
                case "lightblue":
                    return "add8e6";
                case "lightcoral":
                    return "f08080";
                case "lightcyan":
                    return "e0ffff";
                case "lightgoldenrodyellow":
                    return "fafad2";
                case "lightgray":
                    return "d3d3d3";
                case "lightgrey":
                    return "d3d3d3";
                case "lightgreen":
                    return "90ee90";
                case "lightpink":
                    return "ffb6c1";
                case "lightsalmon":
                    return "ffa07a";
                case "lightseagreen":
                    return "20b2aa";
                case "lightskyblue":
                    return "87cefa";
                case "lightslategray":
                    return "778899";
                case "lightslategrey":
                    return "778899";
                case "lightsteelblue":
                    return "b0c4de";
                case "lightyellow":
                    return "ffffe0";
                case "lime":
                    return "00ff00";
                case "limegreen":
                    return "32cd32";
                case "linen":
                    return "faf0e6";
                case "magenta":
                    return "ff00ff";
                case "maroon":
                    return "800000";
                case "mediumaquamarine":
                    return "66cdaa";
                case "mediumblue":
                    return "0000cd";
                case "mediumorchid":
                    return "ba55d3";
                case "mediumpurple":
                    return "9370db";
                case "mediumseagreen":
                    return "3cb371";
                case "mediumslateblue":
                    return "7b68ee";
                case "mediumspringgreen":
                    return "00fa9a";
                case "mediumturquoise":
                    return "48d1cc";
                case "mediumvioletred":
                    return "c71585";
                case "midnightblue":
                    return "191970";
                case "mintcream":
                    return "f5fffa";
                case "mistyrose":
                    return "ffe4e1";
                case "moccasin":
                    return "ffe4b5";
                case "navajowhite":
                    return "ffdead";
                case "navy":
                    return "000080";
                case "oldlace":
                    return "fdf5e6";
                case "olive":
                    return "808000";
                case "olivedrab":
                    return "6b8e23";
                case "orange":
                    return "ffa500";
                case "orangered":
                    return "ff4500";
                case "orchid":
                    return "da70d6";
                case "palegoldenrod":
                    return "eee8aa";
                case "palegreen":
                    return "98fb98";
                case "paleturquoise":
                    return "afeeee";
                case "palevioletred":
                    return "db7093";
                case "papayawhip":
                    return "ffefd5";
                case "peachpuff":
                    return "ffdab9";
                case "peru":
                    return "cd853f";
                case "pink":
                    return "ffc0cb";
                case "plum":
                    return "dda0dd";
                case "powderblue":
                    return "b0e0e6";
                case "purple":
                    return "800080";
                case "rebeccapurple":
                    return "663399";
                case "red":
                    return "ff0000";
                case "rosybrown":
                    return "bc8f8f";
                case "royalblue":
                    return "4169e1";
                case "saddlebrown":
                    return "8b4513";
                case "salmon":
                    return "fa8072";
                case "sandybrown":
                    return "f4a460";
                case "seagreen":
                    return "2e8b57";
                case "seashell":
                    return "fff5ee";
                case "sienna":
                    return "a0522d";
                case "silver":
                    return "c0c0c0";
                case "skyblue":
                    return "87ceeb";
                case "slateblue":
                    return "6a5acd";
                case "slategray":
                    return "708090";
                case "slategrey":
                    return "708090";
                case "snow":
                    return "fffafa";
                case "springgreen":
                    return "00ff7f";
                case "steelblue":
                    return "4682b4";
                case "teal":
                    return "008080";
                case "thistle":
                    return "d8bfd8";
                case "tomato":
                    return "ff6347";
                case "turquoise":
                    return "40e0d0";
                case "violet":
                    return "ee82ee";
                case "wheat":
                    return "f5deb3";
                case "white":
                    return "ffffff";
                case "whitesmoke":
                    return "f5f5f5";
                case "yellow":
                    return "ffff00";
                case "yellowgreen":
                    return "9acd32";
                // If this empty result is passed on to HexColorToEVEColor, ReverseRGB sees a
                // two-character string and returns null, and the parse there then throws.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reverses the order of the four two-character groups in an eight-character string, so
        /// "11223344" becomes "44332211". The characters are not checked as hex digits.
        /// </summary>
        public static string ReverseRGB(string text)
        {
            // The length test also rejects the six-digit form, which is why HexColorToEVEColor
            // appends the alpha byte before calling. Null and every other length yield null rather
            // than a partial result.
            if (text == null || text.Length != 8)
            {
                return null;
            }
            // Each two-character group is one byte of the color in hex.
            string c1 = text.Substring(0, 2);
            string c2 = text.Substring(2, 2);
            string c3 = text.Substring(4, 2);
            string c4 = text.Substring(6, 2);
            // The groups are joined in reverse order, but within a group the two characters keep
            // their order, so "ab" stays "ab".
            String result = c4 + c3 + c2 + c1;
            return result;
        }

        /// <summary>
        /// Converts a hex color to the decimal string of a 32-bit unsigned value with its bytes
        /// reversed. With addAlpha true, hexColor must hold exactly six hex digits and "ff" is
        /// appended as the last byte; with it false, hexColor must already hold eight. Example:
        /// "ff8000" becomes "ff8000ff", which reverses to "ff0080ff", parses as 0xFF0080FF and is
        /// returned as "4278223103".
        /// </summary>
        public static string HexColorToEVEColor(string hexColor,bool addAlpha = true)
        {
            uint colorValue = 0;
            if (addAlpha)
            {
                // After reversal the appended alpha becomes the highest byte. A wrong length makes
                // ReverseRGB return null and UInt32.Parse throw ArgumentNullException, and non-hex
                // characters throw FormatException. Eight hex digits always fit in a uint, so the
                // parse cannot overflow here.
                colorValue = UInt32.Parse(ReverseRGB(hexColor + "ff"), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // Here the caller supplies the fourth byte, and after reversal it becomes the
                // highest byte.
                colorValue = UInt32.Parse(ReverseRGB(hexColor), System.Globalization.NumberStyles.HexNumber);
            }

            // The uint is written as plain decimal digits, with no sign or hex prefix.
            return colorValue.ToString();
        }

        /// <summary>
        /// Linear interpolation: a t of 0 returns v0 and a t of 1 returns v1. For v0 10, v1 20 and
        /// t 0.25, the result is 0.75*10 + 0.25*20 = 12.5. t is not limited, so values outside 0..1
        /// extrapolate; pass t through Clamp01 first when that is not wanted.
        /// </summary>
        public static float Lerp(float v0, float v1, float t)
        {
            // This weighted form returns v1 exactly at t = 1, whereas v0 + t*(v1 - v0) can miss it
            // by rounding.
            return (1f - t) * v0 + t * v1;
        }

        /// <summary>
        /// The bounds come first and the value last. With min 0 and max 10, -3 gives 0, 12 gives 10
        /// and 4 gives 4. The min test runs first, so if min exceeds max, any value below min
        /// returns min. A NaN value fails both comparisons and comes back as NaN.
        /// </summary>
        public static float Clamp(float min, float max,float value)
        {
            if(value < min)
            {
                return min;
            }else if(value > max)
            {
                return max;
            }else
            {
                return value;
            }
        }

        /// <summary>
        /// Limits value to the range 0..1, so 1.3 gives 1 and -0.2 gives 0; this suits the t of
        /// Lerp.
        /// </summary>
        public static float Clamp01(float value)
        {
            return Clamp(0f,1f,value);
        }

        /// <summary>
        /// Maps a color name or alias to an English key of colors, ignoring spaces and case, and
        /// returns "" if nothing matches. A direct key match is tried first, so an English name
        /// never goes through the alias scan.
        /// </summary>
        private static string ToENColor(string colorName)
        {
            // The result stays "" when neither lookup matches, and ColorNameToHex then falls to
            // its default branch.
            string color = "";
            // The keys are stored lowercase without spaces, so the input is brought to that form
            // before the lookup.
            if (colors.ContainsKey(colorName.Replace(" ", "").ToLower()))
            {
                // The normalized input is the result, so "Light Green" becomes "lightgreen".
                color = colorName.Replace(" ", "").ToLower();
                
            }else
            for (int i = 0; i < colors.Values.Count; i++)
                {
                    // The i-th entries of Values and Keys belong to the same pair, because a
                    // dictionary enumerates both in the same order. That is what lets the key be
                    // read by index below.
                    foreach (string item in colors.Values.ToArray()[i])
                    {
                        // Aliases are normalized the same way as the input, so the table entry
                        // "blassrot violett" matches both "Blassrot Violett" and
                        // "blassrotviolett".
                        if (item.Replace(" ", "").ToLower() == colorName.Replace(" ","").ToLower())
                        {
                            // The first hit ends the search. Some aliases sit under several keys,
                            // such as "dunkelgrau" under darkgray, darkgrey and dimgray, or
                            // "türkis" under darkturquoise and turquoise. Such an alias resolves
                            // to whichever key the scan reaches first.
                            color = colors.Keys.ToArray()[i];
                            return color;
                        }
                    }
                }
             

            return color;
        }

        

        /// <summary>
        /// Holds the English color names, lowercase without spaces, each with its alternative
        /// spellings. Each key here also has a case in ColorNameToHex, and that is what lets a
        /// resolved key produce a hex value. A new key without a matching case there would resolve
        /// but still return "".
        /// </summary>
        static Dictionary<string, string[]> colors = new Dictionary<string, string[]>{
          {"aliceblue", new[] {"blualice"}},
          {"antiquewhite", new[] {"altweiss","biancoantico"}},
          {"aqua", new[] {"wasser","acqua"}},
          {"aquamarine", new[] {"aquamarin","acquamarina"}},
          {"azure", new[] {"azurblau","azzurro"}},
          {"beige", new[] {"beige","beige"}},
          {"bisque", new[] {""}},
          {"black", new[] {"schwarz","nero"}},
          {"blanchedalmond", new[] {""}},
          {"blue", new[] {"blau","blu"}},
          {"blueviolet", new[] {"violett"}},
          {"brown", new[] {"braun","marrone"}},
          {"burlywood", new[] {""}},
          {"cadetblue", new[] {"grigiocadetto"}},
          {"chartreuse", new[] {""}},
          {"chocolate", new[] {"schokoladenbraun","cioccolato"}},
          {"coral", new[] {"korallenrot","corallo"}},
          {"cornflowerblue", new[] {""}},
          {"cornsilk", new[] {""}},
          {"crimson", new[] {"cremefarben","cremisi"}},
          {"cyan", new[] {"zyan","ciano"}},
          {"darkblue", new[] {"dunkelblau","bluscuro"}},
          {"darkcyan", new[] {""}},
          {"darkgoldenrod", new[] {""}},
          {"darkgray", new[] {"dunkelgrau","grigioscuro"}},
		  { "darkgrey", new[]	{ "dunkelgrau", "grigioscuro" } },
		  {"darkgreen", new[] {"dunkelgrün","verdescuro"}},
          {"darkkhaki", new[] {"kaki","cachiscuro"}},
          {"darkmagenta", new[] {"magenta","magentascuro"}},
          {"darkolivegreen", new[] {"olivgrün","verdeolivascuro"}},
          {"darkorange", new[] {"dunkelorange","arancionescuro"}},
          {"darkorchid", new[] {""}},
          {"darkred", new[] {"dunkelrot","rossoscuro"}},
          {"darksalmon", new[] {"lachsfarben","salmonescuro"}},
          {"darkseagreen", new[] {"marineblau","verdemarinoscuro"}},
          {"darkslateblue", new[] {""}},
          {"darkslategray", new[] {""}},
          {"darkslategrey", new[] {""}},
          {"darkturquoise", new[] {"türkis","turchesescuro"}},
		  { "darkviolet", new[] { "dunkelviolet", "violascuro" } },
		  {"deeppink", new[] {"dunkelrosa","rosascuro"}},
          {"deepskyblue", new[] {"himmelblau","blucielointenso"}},
          {"dimgray", new[] {"dunkelgrau","grigioscuro"}},
		  { "dimgrey", new[] { "dunkelgrau", "grigioscuro" } },
		  {"dodgerblue", new[] {""}},
          {"firebrick", new[] {"ziegelrot","rossomattone"}},
          {"floralwhite", new[] {""}},
          {"forestgreen", new[] {"tannengrün","verdeforesta"}},
          {"fuchsia", new[] {"fuchsie","fucsia"}},
          {"gainsboro", new[] {""}},
          {"ghostwhite", new[] {""}},
          {"gold", new[] {"gold","oro"}},
          {"goldenrod", new[] {"rotgold"}},
          {"gray", new[] {"grau","grigio"}},
		  { "grey", new[] { "grau", "grigio" } },
		  {"green", new[] {"grün","verde"}},
          {"greenyellow", new[] {""}},
          {"honeydew", new[] {"honiggelb","melata"}},
          {"hotpink", new[] {""}},
          {"indianred", new[] {"rotbraunindaco","rossoindiano"}},
          {"indigo", new[] {"indigoblau","indaco"}},
          {"ivory", new[] {"elfenbein","avorio"}},
          {"khaki", new[] {"kaki","cachi"}},
          {"lavender", new[] {"lavendel","lavanda"}},
          {"lavenderblush", new[] {""}},
          {"lawngreen", new[] {"grasgrün"}},
          {"lemonchiffon", new[] {"zitronengelb"}},
		  {"lightblue", new[] {"azurblau","azzurro"}},
          {"lightcoral", new[] {"hellrot"}},
          {"lightcyan", new[] {""}},
          {"lightgoldenrodyellow", new[] {""}},
          {"lightgray", new[] {"hellgrau","grigiochiaro"}},
		  { "lightgrey", new[] { "hellgrau", "grigiochiaro" } },
		  {"lightgreen", new[] {"hellgrün","verdechiaro"}},
          {"lightpink", new[] {"rosa","rosachiaro"}},
          {"lightsalmon", new[] {""}},
          {"lightseagreen", new[] {""}},
          {"lightskyblue", new[] {""}},
          {"lightslategray", new[] {""}},
		  { "lightslategrey", new[] {""}},
		  {"lightsteelblue", new[] {""}},
          {"lightyellow", new[] {"hellgelb","giallochiaro"}},
          {"lime", new[] {""}},
          {"limegreen", new[] {""}},
          {"linen", new[] {"leinen"}},
          {"magenta", new[] {"magenta","magenta"}},
          {"maroon", new[] {"kastanienbraun","marrone"}},
          {"mediumaquamarine", new[] {""}},
          {"mediumblue", new[] {""}},
          {"mediumorchid", new[] {""}},
          {"mediumpurple", new[] {""}},
          {"mediumseagreen", new[] {""}},
          {"mediumslateblue", new[] {""}},
          {"mediumspringgreen", new[] {""}},
          {"mediumturquoise", new[] {""}},
          {"mediumvioletred", new[] {""}},
          {"midnightblue", new[] {"dunkelblau","blunotte"}},
          {"mintcream", new[] {"mintfarben"}},
          {"mistyrose", new[] {""}},
          {"moccasin", new[] {""}},
          {"navajowhite", new[] {""}},
          {"navy", new[] {"marina"}},
          {"oldlace", new[] {""}},
          {"olive", new[] {"olivgrün","oliva"}},
          {"olivedrab", new[] {""}},
          {"orange", new[] {"orange","arancia","arancio"}},
          {"orangered", new[] {""}},
          {"orchid", new[] {"orchideenfarben","orchidea"}},
          {"palegoldenrod", new[] {"goldrot"}},
          {"palegreen", new[] {"blassgrün","verdepallido"}},
          {"paleturquoise", new[] {"blasstürkis","turchesepallido"}},
          {"palevioletred", new[] {"blassrot violett"}},
          {"papayawhip", new[] {""}},
          {"peachpuff", new[] {"pfirsichfarben"}},
          {"peru", new[] {""}},
          {"pink", new[] {"pink","rosa"}},
          {"plum", new[] {"lila","prugna"}},
          {"powderblue", new[] {""}},
          {"purple", new[] {"violett","viola"}},
          {"rebeccapurple", new[] {""}},
          {"red", new[] {"rot","rosso"}},
          {"rosybrown", new[] {"rotbraun","marronerossastro"}},
          {"royalblue", new[] {""}},
          {"saddlebrown", new[] {""}},
          {"salmon", new[] {"lachsfarben","salmone"}},
          {"sandybrown", new[] {"sandfarben"}},
          {"seagreen", new[] {""}},
          {"seashell", new[] {""}},
          {"sienna", new[] {"umbra"}},
          {"silver", new[] {"silber","argento"}},
          {"skyblue", new[] {"himmelblau"}},
          {"slateblue", new[] {""}},
          {"slategray", new[] {""}},
          {"slategrey", new[] {"schiefer"}},
          {"snow", new[] {"schneeweiß"}},
          {"springgreen", new[] {""}},
          {"steelblue", new[] {"stahlblau"}},
          {"teal", new[] {""}},
          {"thistle", new[] {""}},
          {"tomato", new[] {"tomatenrot","pomodoro"}},
          {"turquoise", new[] {"türkis","turchese"}},
          {"violet", new[] {"violett","viola"}},
          {"wheat", new[] {""}},
          {"white", new[] {"weiß","bianca"}},
          {"whitesmoke", new[] {""}},
          {"yellow", new[] {"gelb","giallo"}},
          {"yellowgreen", new[] {"grüngeln"}}
      };
    }
}
