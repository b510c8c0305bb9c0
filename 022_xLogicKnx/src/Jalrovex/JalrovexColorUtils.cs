using System;

namespace Jalrovex.Converters.ColorsUtils
{
    /// <summary>
    /// Colour packings used by the KNX bridge:
    /// standard RGB = 0x00RRGGBB; EVE ("Jalrovex") RGB = 0x00BBGGRR (red in the low byte);
    /// HSB = hue in degrees 0..359 in bits 16..31, saturation 0..255 in bits 8..15,
    /// brightness 0..255 in bits 0..7.
    /// </summary>
    public static class JalrovexColorUtils
    {
        public static int getRed(uint color)
        {
            return (int)(color & 0xFF);
        }

        public static int getGreen(uint color)
        {
            return (int)((color >> 8) & 0xFF);
        }

        public static int getBlue(uint color)
        {
            return (int)((color >> 16) & 0xFF);
        }

        public static uint updateRed(uint channel, uint color)
        {
            return (color & 0xFFFFFF00) | (channel & 0xFF);
        }

        public static uint updateGreen(uint channel, uint color)
        {
            return (color & 0xFFFF00FF) | ((channel & 0xFF) << 8);
        }

        public static uint updateBlue(uint channel, uint color)
        {
            return (color & 0xFF00FFFF) | ((channel & 0xFF) << 16);
        }

        /// <summary>0x00RRGGBB -> 0x00BBGGRR (the same swap works both ways).</summary>
        public static int StandardRgbToJalrovexRgb(int rgb)
        {
            return ((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF);
        }

        public static int JalrovexRgbToStandardRgb(int rgb)
        {
            return StandardRgbToJalrovexRgb(rgb);
        }

        public static int HsbToStandardRgb(uint hsb)
        {
            double h = ((hsb >> 16) % 360) / 60.0;
            double s = ((hsb >> 8) & 0xFF) / 255.0;
            double v = (hsb & 0xFF) / 255.0;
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
            return (ToByte(r + m) << 16) | (ToByte(g + m) << 8) | ToByte(b + m);
        }

        public static int StandardRgbToHsb(int rgb)
        {
            double r = ((rgb >> 16) & 0xFF) / 255.0;
            double g = ((rgb >> 8) & 0xFF) / 255.0;
            double b = (rgb & 0xFF) / 255.0;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double d = max - min;
            double h = 0;
            if (d > 0)
            {
                if (max == r)
                    h = 60 * (((g - b) / d) % 6);
                else if (max == g)
                    h = 60 * ((b - r) / d + 2);
                else
                    h = 60 * ((r - g) / d + 4);
            }
            if (h < 0)
                h += 360;
            int hue = (int)Math.Round(h) % 360;
            int sat = max == 0 ? 0 : ToByte(d / max);
            int bri = ToByte(max);
            return (hue << 16) | (sat << 8) | bri;
        }

        static int ToByte(double v)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
        }
    }
}
