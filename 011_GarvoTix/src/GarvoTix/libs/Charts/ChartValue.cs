/*
 * Enums for placing and styling chart text; each member carries a short Description code, and
 * anchors number the 3x3 grid row by row from upper left, so value = row*3 + column.
 */
using System.ComponentModel;

namespace GarvoTix.libs.Charts
{
    public enum textAnchor
    {
        [Description("ul")]
        UpperLeft = 0x00,
        [Description("uc")]
        UpperCenter = 0x01,
        [Description("ur")]
        UpperRight = 0x02,
        [Description("ml")]
        MiddleLeft = 0x03,
        [Description("mc")]
        MiddleCenter = 0x04,
        [Description("mr")]
        MiddleRight = 0x05,
        [Description("ll")]
        LowerLeft = 0x06,
        [Description("lc")]
        LowerCenter = 0x07,
        [Description("lr")]
        LowerRight = 0x08
    }

    public enum textStyle
    {
        [Description("n")]
        Normal = 0x00,
        [Description("b")]
        Bold = 0x01,
        [Description("i")]
        Italic = 0x02,
        /// <summary>
        /// BoldItalic's value 3 equals Bold (1) plus Italic (2).
        /// </summary>
        [Description("bi")]
        BoldItalic = 0x03
    }
}
