using System;
using System.Globalization;

/// <summary>
/// A colour as the Alexa and Bot plugins exchange it: hex text "RRGGBBAA" (a six-digit
/// "RRGGBB" gets alpha FF).
/// </summary>
public class msColor
{
    public byte r = 0;
    public byte g = 0;
    public byte b = 0;
    public byte a = 255;

    public msColor(byte r, byte g, byte b, byte a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public msColor(string hexColor)
    {
        string hex = hexColor.Trim().TrimStart('#');
        r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        if (hex.Length >= 8)
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
    }

    /// <summary>
    /// Eight hex digits "RRGGBBAA".
    /// </summary>
    public string ToHexColor()
    {
        return r.ToString("X2") + g.ToString("X2") + b.ToString("X2") + a.ToString("X2");
    }
}

/// <summary>
/// Hue (0..360), saturation and brightness (0..1) of an msColor; the alpha is kept.
/// </summary>
public class HSBColor
{
    public float h = 0;
    public float s = 0;
    public float b = 0;
    public byte a = 255;

    public HSBColor(msColor color)
    {
        float r = color.r / 255.0F;
        float g = color.g / 255.0F;
        float bl = color.b / 255.0F;
        float max = Math.Max(r, Math.Max(g, bl));
        float min = Math.Min(r, Math.Min(g, bl));
        float delta = max - min;

        if (delta > 0)
        {
            if (max == r)
                h = 60.0F * (((g - bl) / delta) % 6.0F);
            else if (max == g)
                h = 60.0F * (((bl - r) / delta) + 2.0F);
            else
                h = 60.0F * (((r - g) / delta) + 4.0F);
            if (h < 0)
                h += 360.0F;
        }
        s = max > 0 ? delta / max : 0;
        b = max;
        a = color.a;
    }

    public msColor ToColor()
    {
        float v = Math.Max(0, Math.Min(1, b));
        float c = v * Math.Max(0, Math.Min(1, s));
        float hh = (h % 360.0F) / 60.0F;
        float x = c * (1 - Math.Abs(hh % 2 - 1));
        float r1 = 0, g1 = 0, b1 = 0;
        switch ((int)hh)
        {
            case 0: r1 = c; g1 = x; break;
            case 1: r1 = x; g1 = c; break;
            case 2: g1 = c; b1 = x; break;
            case 3: g1 = x; b1 = c; break;
            case 4: r1 = x; b1 = c; break;
            default: r1 = c; b1 = x; break;
        }
        float m = v - c;
        return new msColor(ToByte(r1 + m), ToByte(g1 + m), ToByte(b1 + m), a);
    }

    private static byte ToByte(float value)
    {
        return (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255.0F);
    }
}
