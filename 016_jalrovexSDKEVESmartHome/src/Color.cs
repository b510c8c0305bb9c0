using Newtonsoft.Json;
using System;
using System.Globalization;

namespace jalrovex.SDK.EVE.SmartHome
{
    /// <summary>
    /// Colore ARGB; in esadecimale "#RRGGBB" (alfa 255) oppure "#AARRGGBB".
    /// </summary>
    public class Color
    {
        [JsonProperty(PropertyName = "alpha")]
        public byte A { get; set; } = 255;

        [JsonProperty(PropertyName = "red")]
        public byte R { get; set; }

        [JsonProperty(PropertyName = "green")]
        public byte G { get; set; }

        [JsonProperty(PropertyName = "blue")]
        public byte B { get; set; }

        public Color() { }

        /// <summary>
        /// A text that is not a hex colour gives opaque black.
        /// </summary>
        public Color(string hexColor)
        {
            var color = FromHexColor(hexColor);
            if (color != null)
            {
                A = color.A; R = color.R; G = color.G; B = color.B;
            }
        }

        /// <summary>
        /// Null when the text is not "RRGGBB" or "AARRGGBB", with or without a leading '#'.
        /// </summary>
        public static Color FromHexColor(string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor))
                return null;
            var hex = hexColor.Trim().TrimStart('#');
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
                return null;
            return new Color()
            {
                A = hex.Length == 8 ? (byte)(value >> 24) : (byte)255,
                R = (byte)(value >> 16),
                G = (byte)(value >> 8),
                B = (byte)value
            };
        }

        public string ToHexColor()
        {
            return A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }

        /// <summary>
        /// 0xRRGGBB as an integer (Google's spectrumRgb).
        /// </summary>
        public int ToIntColorWithoutAlpha()
        {
            return (R << 16) | (G << 8) | B;
        }
    }

    /// <summary>
    /// Colore HSB: tonalità 0-360, saturazione e luminosità 0-1.
    /// </summary>
    public class HSBColor
    {
        [JsonProperty(PropertyName = "hue")]
        public double Hue { get; set; }

        [JsonProperty(PropertyName = "saturation")]
        public double Saturation { get; set; }

        [JsonProperty(PropertyName = "brightness")]
        public double Brightness { get; set; }

        public Color ToColor()
        {
            double h = ((Hue % 360) + 360) % 360 / 60.0;
            double s = Math.Max(0, Math.Min(1, Saturation));
            double v = Math.Max(0, Math.Min(1, Brightness));
            double c = v * s;
            double x = c * (1 - Math.Abs(h % 2 - 1));
            double r = 0, g = 0, b = 0;
            switch ((int)h)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            double m = v - c;
            return new Color()
            {
                R = (byte)Math.Round((r + m) * 255),
                G = (byte)Math.Round((g + m) * 255),
                B = (byte)Math.Round((b + m) * 255)
            };
        }
    }
}
