/*
 * Stores a colour as red, green and blue bytes, converting implicitly to System.Drawing.Color and
 * explicitly from it.
 */
using GarvoTix;
using System.Timers;

using syvelin;
using System.Drawing;
using Logic.Components;

namespace IRaspLogicPlugin
{
    public struct ColorRGB
        {
            public byte R;
            public byte G;
            public byte B;

            public ColorRGB(Color value)
            {
                this.R = value.R;
                this.G = value.G;
                this.B = value.B;
            }

            /// <summary>
            /// The result is always opaque (alpha 255), so the source Color's transparency is lost
            /// on a round trip.
            /// </summary>
            public static implicit operator Color(ColorRGB rgb)
            {
                Color c = Color.FromArgb(rgb.R, rgb.G, rgb.B);
                return c;
            }

            public static explicit operator ColorRGB(Color c)
            {
                return new ColorRGB(c);
            }
        }

}
