using UnityEngine;

/// <summary>
/// Colour conversions between RGB, HSL and HSV (all components 0..1, hue as a fraction of a turn).
/// </summary>
public static class ColorCalc
{
    public class HSLColor
    {
        public float h, s, l, a;

        public HSLColor(Color c)
        {
            float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            l = (max + min) / 2f;
            s = (max == min) ? 0f : (max - min) / (1f - Mathf.Abs(2f * l - 1f));
            h = Hue(c, max, min);
            a = c.a;
        }

        /// <summary>
        /// Hue in degrees, saturation and lightness 0..1, opaque.
        /// </summary>
        public HSLColor(float hueDegrees, float saturation, float lightness)
        {
            h = Mathf.Repeat(hueDegrees / 360f, 1f);
            s = saturation;
            l = lightness;
            a = 1f;
        }
    }

    public class RGBColor
    {
        public Color TheColor;
    }

    public static RGBColor HSLToRGB(HSLColor hsl)
    {
        float c = (1f - Mathf.Abs(2f * hsl.l - 1f)) * hsl.s, x = c * (1f - Mathf.Abs(Mathf.Repeat(hsl.h * 6f, 2f) - 1f)), m = hsl.l - c / 2f;
        return new RGBColor { TheColor = Sector(hsl.h, c, x, m, hsl.a) };
    }

    public class HSVColor
    {
        public float h, s, v, a;

        public HSVColor(Color c)
        {
            float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
            v = max;
            s = (max == 0f) ? 0f : (max - min) / max;
            h = Hue(c, max, min);
            a = c.a;
        }

        internal Color ToColor()
        {
            float c = v * s, x = c * (1f - Mathf.Abs(Mathf.Repeat(h * 6f, 2f) - 1f)), m = v - c;
            return Sector(h, c, x, m, a);
        }
    }

    static float Hue(Color c, float max, float min)
    {
        if (max == min) return 0f;
        float d = max - min, hue;
        if (max == c.r) hue = Mathf.Repeat((c.g - c.b) / d, 6f);
        else if (max == c.g) hue = (c.b - c.r) / d + 2f;
        else hue = (c.r - c.g) / d + 4f;
        return hue / 6f;
    }

    static Color Sector(float h, float c, float x, float m, float a)
    {
        switch ((int)(Mathf.Repeat(h, 1f) * 6f))
        {
            case 0: return new Color(c + m, x + m, m, a);
            case 1: return new Color(x + m, c + m, m, a);
            case 2: return new Color(m, c + m, x + m, a);
            case 3: return new Color(m, x + m, c + m, a);
            case 4: return new Color(x + m, m, c + m, a);
            default: return new Color(c + m, m, x + m, a);
        }
    }

    public static Color SetAlpha(Color c, float alpha)
    {
        return new Color(c.r, c.g, c.b, alpha);
    }

    /// <summary>
    /// The same hue and brightness (HSV value) with the given saturation.
    /// </summary>
    public static Color SetSaturation(Color c, float saturation)
    {
        HSVColor hsv = new HSVColor(c);
        hsv.s = saturation;
        return hsv.ToColor();
    }

    /// <summary>
    /// The same hue and saturation with the given brightness (HSV value).
    /// </summary>
    public static Color SetHSV_Value(Color c, float value)
    {
        HSVColor hsv = new HSVColor(c);
        hsv.v = value;
        return hsv.ToColor();
    }
}
