/*
 * Static helpers that turn loose command words and color names into the value strings used by
 * components of the EVEComponentTypes kinds. ActionToValue maps a lower-cased Italian or English
 * verb to one or more code strings chosen per component type. ColorNameToHex first resolves a
 * German or English name to an English key through the private colors table (via ToENColor), then
 * looks up its six-digit hex code; HexColorToEVEColor turns such a hex code into a decimal
 * unsigned-integer string. ToITStatement reads the second table, statements, and Lerp, Clamp and
 * Clamp01 are small float helpers. No method changes either table, so the shared state is
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic.Components.EVE;
using ms.Alexa;

namespace ms.Bot
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly, and it holds only static members.
    /// The two private dictionaries, colors (English color name to German names) and statements
    /// (underscore keys to Italian words), are the only shared state and are only read.
    /// </summary>
    class msUtility
    {
        //http://www.w3schools.com/html/html_colornames.asp
        private static Dictionary<string, string[]> colors = new Dictionary<string, string[]>(){
            { "alice blue", new string[]{""}},
            { "antique white", new string[]{"altweiss"}},
            { "aqua", new string[]{"wasser"}},
            { "aquamarine", new string[]{"aquamarin"}},
            { "azure", new string[]{"azurblau"}},
            { "beige", new string[]{"beige"}},
            { "bisque", new string[]{""}},
            { "black", new string[]{"schwarz"}},
            { "blanched almond", new string[]{""}},
            { "blue", new string[]{"blau"}},
            { "blue violet", new string[]{"violett"}},
            { "brown", new string[]{"braun"}},
            { "burlywood", new string[]{""}},
            { "cadet blue", new string[]{""}},
            { "chartreuse", new string[]{""}},
            { "chocolate", new string[]{"schokoladenbraun"}},
            { "coral", new string[]{"korallenrot"}},
            { "cornflower blue", new string[]{""}},
            { "cornsilk", new string[]{""}},
            { "crimson", new string[]{"cremefarben"}},
            { "cyan", new string[]{"zyan"}},
            { "dark blue", new string[]{"dunkelblau"}},
            { "dark cyan", new string[]{""}},
            { "dark golden rod", new string[]{""}},
            { "dark gray", new string[]{"dunkelgrau"}},
            { "dark grey", new string[]{""}},
            { "dark green", new string[]{"dunkelgrün"}},
            { "dark khaki", new string[]{"kaki"}},
            { "dark magenta", new string[]{"magenta"}},
            { "dark olive green", new string[]{"olivgrün"}},
            { "dark orange", new string[]{"dunkelorange"}},
            { "dark orchid", new string[]{""}},
            { "dark red", new string[]{"dunkelrot"}},
            { "dark salmon", new string[]{"lachsfarben"}},
            { "dark sea green", new string[]{"marineblau"}},
            { "dark slate blue", new string[]{""}},
            { "dark slate gray", new string[]{""}},
            { "dark slate grey", new string[]{""}},
            { "dark turquoise", new string[]{"türkis"}},
            { "dark violet", new string[]{"dunkelviolet"}},
            { "deep pink", new string[]{"dunkelrosa"}},
            { "deep sky blue", new string[]{"himmelblau"}},
            { "dim gray", new string[]{""}},
            { "dim grey", new string[]{"dunkelgrau"}},
            { "dodger blue", new string[]{""}},
            { "fire brick", new string[]{"ziegelrot"}},
            { "floral white", new string[]{""}},
            { "forest green", new string[]{"tannengrün"}},
            { "fuchsia", new string[]{"fuchsie"}},
            { "gainsboro", new string[]{""}},
            { "ghost white", new string[]{""}},
            { "gold", new string[]{"gold"}},
            { "golden rod", new string[]{"rotgold"}},
            { "gray", new string[]{"grau"}},
            { "grey", new string[]{""}},
            { "green", new string[]{"grün"}},
            { "green yellow", new string[]{""}},
            { "honey dew", new string[]{"honiggelb"}},
            { "hot pink", new string[]{""}},
            { "indian red", new string[]{"rotbraunindaco"}},
            { "indigo", new string[]{"indigoblau"}},
            { "ivory", new string[]{"elfenbein"}},
            { "khaki", new string[]{"kaki"}},
            { "lavender", new string[]{"lavendel"}},
            { "lavender blush", new string[]{""}},
            { "lawn green", new string[]{"grasgrün"}},
            { "lemon chiffon", new string[]{"zitronengelb"}},
            { "light blue", new string[]{"azurblau"}},
            { "light coral", new string[]{"hellrot"}},
            { "light cyan", new string[]{""}},
            { "light golden rod yellow", new string[]{""}},
            { "light gray", new string[]{"hellgrau"}},
            { "light grey", new string[]{""}},
            { "light green", new string[]{"hellgrün"}},
            { "light pink", new string[]{"rosa"}},
            { "light salmon", new string[]{""}},
            { "light sea green", new string[]{""}},
            { "light sky blue", new string[]{""}},
            { "light slate gray", new string[]{""}},
            { "light slate grey", new string[]{""}},
            { "light steel blue", new string[]{""}},
            { "light yellow", new string[]{"hellgelb"}},
            { "lime", new string[]{""}},
            { "lime green", new string[]{""}},
            { "linen", new string[]{"leinen"}},
            { "magenta", new string[]{"magenta"}},
            { "maroon", new string[]{"kastanienbraun"}},
            { "medium aqua marine", new string[]{""}},
            { "medium blue", new string[]{""}},
            { "medium orchid", new string[]{""}},
            { "medium purple", new string[]{""}},
            { "medium sea green", new string[]{""}},
            { "medium slate blue", new string[]{""}},
            { "medium spring green", new string[]{""}},
            { "medium turquoise", new string[]{""}},
            { "medium violet red", new string[]{""}},
            { "midnight blue", new string[]{"dunkelblau"}},
            { "mint cream", new string[]{"mintfarben"}},
            { "misty rose", new string[]{""}},
            { "moccasin", new string[]{""}},
            { "navajo white", new string[]{""}},
            { "navy", new string[]{""}},
            { "old lace", new string[]{""}},
            { "olive", new string[]{"olivgrün"}},
            { "olive drab", new string[]{""}},
            { "orange", new string[]{"orange"}},
            { "orange red", new string[]{""}},
            { "orchid", new string[]{"orchideenfarben"}},
            { "pale golden rod", new string[]{"goldrot"}},
            { "pale green", new string[]{"blassgrün"}},
            { "pale turquoise", new string[]{"blasstürkis"}},
            { "pale violet red", new string[]{"blassrot violett"}},
            { "papaya whip", new string[]{""}},
            { "peach puff", new string[]{"pfirsichfarben"}},
            { "peru", new string[]{""}},
            { "pink", new string[]{"pink"}},
            { "plum", new string[]{"lila"}},
            { "powder blue", new string[]{""}},
            { "purple", new string[]{"violett"}},
            { "rebecca purple", new string[]{""}},
            { "red", new string[]{"rot"}},
            { "rosy brown", new string[]{"rotbraun"}},
            { "royal blue", new string[]{""}},
            { "saddle brown", new string[]{""}},
            { "salmon", new string[]{"lachsfarben"}},
            { "sandy brown", new string[]{"sandfarben"}},
            { "sea green", new string[]{""}},
            { "sea shell", new string[]{""}},
            { "sienna", new string[]{"umbra"}},
            { "silver", new string[]{"silber"}},
            { "sky blue", new string[]{"himmelblau"}},
            { "slate blue", new string[]{""}},
            { "slate gray", new string[]{""}},
            { "slate grey", new string[]{"schiefer"}},
            { "snow", new string[]{"schneeweiß"}},
            { "spring green", new string[]{""}},
            { "steel blue", new string[]{"stahlblau"}},
            { "teal", new string[]{""}},
            { "thistle", new string[]{""}},
            { "tomato", new string[]{"tomatenrot"}},
            { "turquoise", new string[]{"türkis"}},
            { "violet", new string[]{"violett"}},
            { "wheat", new string[]{""}},
            { "white", new string[]{"weiß"}},
            { "white smoke", new string[]{""}},
            { "yellow", new string[]{"gelb"}},
            { "yellow green", new string[]{"grüngeln"}}

        };

        //dictionary of gamma statement and italian equivalent
        private static Dictionary<string, string[]> statements = new Dictionary<string, string[]>(){
            {"hot", new string[]{"caldo"}},
            {"cold", new string[]{"freddo"}},
            {"very_hot", new string[]{"moltocaldo"}}, 
            {"very_cold", new string[]{"moltofreddo"}},
            {"bit_hot", new string[]{"pococaldo"}}, 
            {"bit_cold", new string[]{"pocofreddo"}},
            {"not_hot", new string[]{"noncaldo"}}, 
            {"not_cold", new string[]{"nonfreddo"}},
            {"dark", new string[]{"buio"}}, 
            {"bright", new string[]{"luminoso"}},
            {"very_dark", new string[]{"moltobuio"}}, 
            {"very_bright", new string[]{"moltoluminoso"}},
            {"bit_dark", new string[]{"pocoscuro"}}, 
            {"bit_bright", new string[]{"pocoluminoso"}},
            {"not_dark", new string[]{"nonbuio"}}, 
            {"not_bright", new string[]{"nonluminoso"}},
            {"privacy", new string[]{"privato"}}, 
            {"bit_privacy", new string[]{"pocoprivato"}},
            {"very_privacy", new string[]{"moltoprivato"}}, 
            {"not_privacy", new string[]{"nonprivato"}},
            {"public", new string[]{"pubblico"}}, 
            {"bit_public", new string[]{"pocopubblico"}},
            {"very_public", new string[]{"moltopubblico"}}, 
            {"not_public", new string[]{"nonpubblico"}}
        };

        /// <summary>
        /// Gives an empty list when the verb is unknown for the type or the type has no case here.
        /// Callers must therefore check Count before reading ret[0]. A null action throws on
        /// ToLower.
        /// </summary>
        public static List<string> ActionToValue(string action, EVEComponentTypes type)
        {
            // Most branches add one code; only LIGHT adds two, so the list form exists for that
            // case.
            List<string> ret = new List<string>();
            // Each component type has its own verb table, so the same verb can yield different
            // codes: "abbassare" gives "-1" for DIM but "1" for SHUTTER.
            switch (type)
            {
                //switch -  sensor map
                case EVEComponentTypes.ENABLE:
                    // Lower-casing makes "Accendere" and "accendere" match the same case label;
                    // the labels themselves are all lower case.
                    switch (action.ToLower())
                    {
                        // On/off switches: any of these start verbs becomes "1", Italian and
                        // English alike, and "illuminare" is accepted here but under no other
                        // type.
                        case "attaccare": case "aprire": case "avviare": case "accendere": case "switchon": case "poweron": case "turnon": case "illuminare":
                            ret.Add("1");
                            break;
                        // Stop verbs become "0"; "aprire" (above) and "chiudere" (here) count as
                        // on and off for this type.
                        case "spegnere": case "staccare": case "chiudere": case "fermare": case "switchoff": case "poweroff": case "turnoff": 
                            ret.Add("0");
                            break;
                        default:
                            break;
                    }
                    break;
                //dimmer - virtual  
                case EVEComponentTypes.DIM:
                    // Dimmer codes are relative: "1" steps up, "-1" steps down and "0" means set
                    // to a given level.
                    switch (action.ToLower())
                    {
                        // Raising verbs; "alzare" here means an increase, unlike SHUTTER where it
                        // means open.
                        case "incrementare": case "alzare": case "aumentare":
                            ret.Add("1");
                            break;
                        case "settare": case "dimmerare": case "impostare": case "set": case "dim": 
                            ret.Add("0");
                            break;
                        // Lowering verbs yield "-1", the only negative code besides the ones in
                        // HEATER, COOLER and GENERIC.
                        case "decrementare": case "abbassare": case "diminuire":
                            ret.Add("-1");
                            break;
                        default:
                            break;
                    }
                    break;
                // Same 1/0/-1 scheme as DIM, with the warming verbs "riscaldare"/"scaldare"
                // counted as increase and the cooling verbs as decrease; "dimmerare" and "dim" are
                // not accepted here.
                case EVEComponentTypes.HEATER:
                    switch (action.ToLower())
                    {
                        case "incrementare": case "alzare": case "aumentare": case "riscaldare": case "scaldare":
                            ret.Add("1");
                            break;
                        case "settare": case "impostare": case "set":
                            ret.Add("0");
                            break;
                        case "decrementare": case "diminuire": case "abbassare": case "raffreddare": case "raffrescare":
                            ret.Add("-1");
                            break;
                        default:
                            break;
                    }
                    break;

                // Uses the same verbs and codes as HEATER, so for example "raffreddare" gives "-1"
                // for a cooler as well.
                case EVEComponentTypes.COOLER:
                    switch (action.ToLower())
                    {
                        case "incrementare": case "aumentare": case "alzare": case "riscaldare": case "scaldare":
                            ret.Add("1");
                            break;
                        case "settare": case "impostare": case "set":
                            ret.Add("0");
                            break;
                        case "decrementare": case "diminuire": case "abbassare": case "raffreddare": case "raffrescare":
                            ret.Add("-1");
                            break;
                        default:
                            break;
                    }
                    break;

                //Light - Virtual
                case EVEComponentTypes.LIGHT:
                    // Any on, off, open or close verb gives the same two-item list, so the caller
                    // receives both states and cannot tell the direction from this result alone.
                    switch (action.ToLower())
                    {
                        // Covers "open" and "close" too, which ENABLE does not accept.
                        case "accendere": case "spegnere": case "attaccare": case "staccare": case "aprire": case "chiudere": case "fermare": case "avviare":
                        case "poweroff": case "poweron": case "turnon": case "turnoff": case "open": case "close":
                            ret.Add("1");
                            ret.Add("0");
                            break;
                        default:
                            break;
                    }
                    break;
                //Scenario - Virtual
                case EVEComponentTypes.SCENARIO:
                    // Scenarios only start: each accepted verb yields "1" and there is no stop
                    // code.
                    switch (action.ToLower())
                    {
                        case "avviare": case "eseguire":  
                        case "turnon": case "activate": case "play": case "run": case "set":
                            ret.Add("1");
                            break;
   
                        default:
                            break;
                    }
                    break;
                //Shutter - virtual
                case EVEComponentTypes.SHUTTER:
                    // Shutter codes are absolute commands: "1" close/lower, "2" stop, "3"
                    // open/raise.
                    switch (action.ToLower())
                    {
                        // "abbassare" (lower) belongs with close, so lowering a shutter sends "1".
                        case "chiudere": case "abbassare": case "close": 
                            ret.Add("1");
                            break;
                        // Stop verbs give "2", which sits between the close and open codes.
                        case "fermare": case "pause": case "stop":
                            ret.Add("2");
                            break;
                        // "alzare" and "aprire" both give "3".
                        case "alzare": case "aprire": case "open":
                            ret.Add("3");
                            break;
                        default:
                            break;
                    }
                    break;
                //Generic - Virtual
                case EVEComponentTypes.GENERIC:
                    // Combines the dimmer scheme (-1, 0, 1) with on/off codes that are moved to 3
                    // and 4 so they do not clash with the relative ones.
                    switch (action.ToLower())
                    {
                        case "decrementare": case "abbassare": case "diminuire":
                            ret.Add("-1");
                            break;

                        case "incrementare": case "alzare": case "aumentare":
                            ret.Add("1");
                            break;
                        case "settare": case "dimmerare": case "impostare": case "set": case "dim":
                            ret.Add("0");
                            break;
                        // Turn-on verbs give "3" here, not "1" as under ENABLE.
                        case "accendere": case "attaccare": case "switchon": case "poweron": case "turnon":
                            ret.Add("3");
                            break;
                        // Turn-off verbs give "4"; "chiudere" and "fermare" are not accepted for
                        // this type.
                        case "spegnere": case "staccare": case "switchoff": case "poweroff": case "turnoff":
                            ret.Add("4");
                            break;
                        default:
                            break;
                    }
                    break;
            
                default:
                    break;

            }

            // Empty when nothing matched, never null.
            return ret;
        }

        /// <summary>
        /// Returns a six-digit lower-case hex string without "#", or "" when the name is unknown.
        /// Example: "blau" is found as a German value under "blue", so the lookup runs on "blue"
        /// and returns "0000ff". "Dark Blue" matches neither table entry (that search is
        /// case-sensitive), stays as is, becomes "darkblue" and returns "00008b".
        /// </summary>
        public static string ColorNameToHex(string value)
        {
            // Resolves a German name, or an exact English key, to the English key used by the
            // switch below.
            string enColor = ToENColor(value);
            // When no table entry matches, the caller's text is kept so English names in other
            // casing or spacing still reach the switch.
            if (enColor != "") value = enColor;
            // Removing spaces and lower-casing lets "Light Sea Green", "light sea green" and
            // "lightseagreen" all hit the same label.
            switch (value.ToLower().Replace(" ", ""))
            {
                case "aliceblue": return "f0f8ff";
                case "antiquewhite": return "faebd7";
                case "aqua": return "00ffff";
                case "aquamarine": return "7fffd4";
                case "azure": return "f0ffff";
                case "beige": return "f5f5dc";
                case "bisque": return "ffe4c4";
                case "black": return "000000";
                case "blanchedalmond": return "ffebcd";
                case "blue": return "0000ff";
                case "blueviolet": return "8a2be2";
                case "brown": return "a52a2a";
                case "burlywood": return "deb887";
                case "cadetblue": return "5f9ea0";
                case "chartreuse": return "7fff00";
                case "chocolate": return "d2691e";
                case "coral": return "ff7f50";
                case "cornflowerblue": return "6495ed";
                case "cornsilk": return "fff8dc";
                case "crimson": return "dc143c";
                case "cyan": return "00ffff";
                case "darkblue": return "00008b";
                case "darkcyan": return "008b8b";
                case "darkgoldenrod": return "b8860b";
                case "darkgray": return "a9a9a9";
                case "darkgrey": return "a9a9a9";
                case "darkgreen": return "006400";
                case "darkkhaki": return "bdb76b";
                case "darkmagenta": return "8b008b";
                case "darkolivegreen": return "556b2f";
                case "darkorange": return "ff8c00";
                case "darkorchid": return "9932cc";
                case "darkred": return "8b0000";
                case "darksalmon": return "e9967a";
                case "darkseagreen": return "8fbc8f";
                case "darkslateblue": return "483d8b";
                case "darkslategray": return "2f4f4f";
                case "darkslategrey": return "2f4f4f";
                case "darkturquoise": return "00ced1";
                case "darkviolet": return "9400d3";
                case "deeppink": return "ff1493";
                case "deepskyblue": return "00bfff";
                case "dimgray": return "696969";
                case "dimgrey": return "696969";
                case "dodgerblue": return "1e90ff";
                case "firebrick": return "b22222";
                case "floralwhite": return "fffaf0";
                case "forestgreen": return "228b22";
                case "fuchsia": return "ff00ff";
                case "gainsboro": return "dcdcdc";
                case "ghostwhite": return "f8f8ff";
                case "gold": return "ffd700";
                case "goldenrod": return "daa520";
                case "gray": return "808080";
                case "grey": return "808080";
                case "green": return "008000";
                case "greenyellow": return "adff2f";
                case "honeydew": return "f0fff0";
                case "hotpink": return "ff69b4";
                case "indianred": return "cd5c5c";
                case "indigo": return "4b0082";
                case "ivory": return "fffff0";
                case "khaki": return "f0e68c";
                case "lavender": return "e6e6fa";
                case "lavenderblush": return "fff0f5";
                case "lawngreen": return "7cfc00";
                case "lemonchiffon": return "fffacd";
                case "lightblue": return "add8e6";
                case "lightcoral": return "f08080";
                case "lightcyan": return "e0ffff";
                case "lightgoldenrodyellow": return "fafad2";
                case "lightgray": return "d3d3d3";
                case "lightgrey": return "d3d3d3";
                case "lightgreen": return "90ee90";
                case "lightpink": return "ffb6c1";
                case "lightsalmon": return "ffa07a";
                case "lightseagreen": return "20b2aa";
                case "lightskyblue": return "87cefa";
                case "lightslategray": return "778899";
                case "lightslategrey": return "778899";
                case "lightsteelblue": return "b0c4de";
                case "lightyellow": return "ffffe0";
                case "lime": return "00ff00";
                case "limegreen": return "32cd32";
                case "linen": return "faf0e6";
                case "magenta": return "ff00ff";
                case "maroon": return "800000";
                case "mediumaquamarine": return "66cdaa";
                case "mediumblue": return "0000cd";
                case "mediumorchid": return "ba55d3";
                case "mediumpurple": return "9370db";
                case "mediumseagreen": return "3cb371";
                case "mediumslateblue": return "7b68ee";
                case "mediumspringgreen": return "00fa9a";
                case "mediumturquoise": return "48d1cc";
                case "mediumvioletred": return "c71585";
                case "midnightblue": return "191970";
                case "mintcream": return "f5fffa";
                case "mistyrose": return "ffe4e1";
                case "moccasin": return "ffe4b5";
                case "navajowhite": return "ffdead";
                case "navy": return "000080";
                case "oldlace": return "fdf5e6";
                case "olive": return "808000";
                case "olivedrab": return "6b8e23";
                case "orange": return "ffa500";
                case "orangered": return "ff4500";
                case "orchid": return "da70d6";
                case "palegoldenrod": return "eee8aa";
                case "palegreen": return "98fb98";
                case "paleturquoise": return "afeeee";
                case "palevioletred": return "db7093";
                case "papayawhip": return "ffefd5";
                case "peachpuff": return "ffdab9";
                case "peru": return "cd853f";
                case "pink": return "ffc0cb";
                case "plum": return "dda0dd";
                case "powderblue": return "b0e0e6";
                case "purple": return "800080";
                case "rebeccapurple": return "663399";
                case "red": return "ff0000";
                case "rosybrown": return "bc8f8f";
                case "royalblue": return "4169e1";
                case "saddlebrown": return "8b4513";
                case "salmon": return "fa8072";
                case "sandybrown": return "f4a460";
                case "seagreen": return "2e8b57";
                case "seashell": return "fff5ee";
                case "sienna": return "a0522d";
                case "silver": return "c0c0c0";
                case "skyblue": return "87ceeb";
                case "slateblue": return "6a5acd";
                case "slategray": return "708090";
                case "slategrey": return "708090";
                case "snow": return "fffafa";
                case "springgreen": return "00ff7f";
                case "steelblue": return "4682b4";
                case "teal": return "008080";
                case "thistle": return "d8bfd8";
                case "tomato": return "ff6347";
                case "turquoise": return "40e0d0";
                case "violet": return "ee82ee";
                case "wheat": return "f5deb3";
                case "white": return "ffffff";
                case "whitesmoke": return "f5f5f5";
                case "yellow": return "ffff00";
                case "yellowgreen": return "9acd32";
                // Unknown names give "" rather than null, so callers test for the empty string.
                default: return "";
            }
        }


        /// <summary>
        /// Needs exactly eight characters; null or any other length gives null, so six-digit colors
        /// must have their alpha pair appended first. The characters are not checked to be hex.
        /// </summary>
        public static string ReverseRGB(string text)
        {
            //trasform color from RRGGBBAA to AABBGGRR
            if (text == null || text.Length != 8)
                return null;

            // The four two-character pairs are taken from fixed offsets 0, 2, 4 and 6, in RRGGBBAA
            // order.
            string R = text.Substring(0, 2);
            string G = text.Substring(2, 2);
            string B = text.Substring(4, 2);
            string A = text.Substring(6, 2);

            // The pairs are emitted in reverse. Example: "ff000080" splits into R "ff", G "00", B
            // "00", A "80" and returns "800000ff".
            return A + B + G + R;
        }
        /// <summary>
        /// Expects hexColor as six digits when addAlpha is true, or eight digits already carrying
        /// alpha when it is false. The result is the parsed value as a decimal string, not a hex
        /// string.
        /// </summary>
        public static string HexColorToEVEColor(string hexColor, bool addAlpha = true)
        {
            uint eveColor = 0;

            //conversione colore alla EVE bbggrraa
            if (addAlpha)
            {
                // Appending "ff" adds a fully opaque alpha so the input reaches eight digits
                // before it goes to ReverseRGB in the ms.Alexa msUtility class.
                eveColor = UInt32.Parse(ms.Alexa.msUtility.ReverseRGB(hexColor + "ff"), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // Here the caller's string is passed through unchanged, so it must already hold
                // the alpha pair.
                eveColor = UInt32.Parse(ms.Alexa.msUtility.ReverseRGB(hexColor), System.Globalization.NumberStyles.HexNumber);
            }

            // Decimal form of the unsigned value: for example, a parsed hex "0000ffff" would be
            // returned as "65535". Non-hex characters make UInt32.Parse throw a FormatException.
            return eveColor.ToString();
        }

        /// <summary>
        /// Linear interpolation: t = 0 gives v0, t = 1 gives v1. t is not clamped, so values
        /// outside 0..1 extrapolate: Lerp(10, 20, 0.25) = 0.75*10 + 0.25*20 = 12.5, and Lerp(10,
        /// 20, 1.5) = -5 + 30 = 25.
        /// </summary>
        public static float Lerp(float v0, float v1, float t)
        {
            // This weighted form returns exactly v1 at t = 1.
            return (1f - t) * v0 + t * v1;
        }


        /// <summary>
        /// The argument order is min, max, value, which differs from the usual value-first order,
        /// so callers must pass the bounds first.
        /// </summary>
        public static float Clamp(float min, float max, float value)
        {
            // The lower bound is tested first, so when min > max a value below min returns min:
            // Clamp(5, 1, 3) gives 5. A NaN value fails both comparisons and is returned
            // unchanged.
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            else
            {
                return value;
            }
        }
        /// <summary>
        /// Limits to the 0..1 range, e.g. 1.3 becomes 1 and -0.2 becomes 0, which suits the t of
        /// Lerp.
        /// </summary>
        public static float Clamp01(float value)
        {
            return Clamp(0f, 1f, value);
        }

        /// <summary>
        /// return the english name of the color
        /// </summary>
        /// <param name="colorName">name of the color in german or english</param>
        /// <returns></returns>
        private static string ToENColor(string colorName)
        {
            //return the english name of the color
            string ret = "";

            // Exact, case-sensitive key match: "dark blue" is found but "Dark Blue" is not.
            if (colors.ContainsKey(colorName))
            {
                ret = colorName;
            }
            else
            {
                //search for german value 
                for (int i = 0; i < colors.Values.Count; i++)
                {
                    // Scans the German names of each entry in order; Keys and Values of a
                    // Dictionary enumerate in the same order, so index i of both refers to the
                    // same entry.
                    foreach (var val in colors.Values.ToArray()[i])
                    {
                        if (val == colorName)
                        {
                            // The first match wins, so a German name listed under several keys
                            // (for example "kaki" under "dark khaki" and "khaki") resolves to
                            // whichever comes first in enumeration.
                            ret = colors.Keys.ToArray()[i];
                            return ret;
                        }
                    }
                }
            }

            // "" when neither an English key nor a German name matched; ColorNameToHex relies on
            // that to keep its input.
            return ret;
        }

        /// <summary>
        /// Convert Gamma statement to IT if exists
        /// </summary>
        /// <param name="statement"></param>
        /// <returns></returns>
        public static string ToITStatement(string statement)
        {
            // Stays "" when no key contains the input.
            string ret = "";

            // Keys and Values are read by the same index i, which works because both collections
            // of a Dictionary share one order.
            for (int i = 0; i < statements.Keys.Count; i++)
            {
                // A substring test, not equality: "dark" is contained in "dark", "very_dark",
                // "bit_dark" and "not_dark", and the first of these in enumeration order is taken.
                // A null statement makes Contains throw.
                if (statements.Keys.ToList()[i].Contains(statement))
                {
                    // Only the first Italian word of the array is used; each array in the table
                    // holds exactly one.
                    ret = statements.Values.ToList()[i][0];
                    break;
                }
            }

            // Returns the Italian word, or "" when nothing matched.
            return ret;
        }


    }
}
