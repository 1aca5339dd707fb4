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
            Color.RGBToHSV(c, out h, out _, out _);   // HSL and HSV share the hue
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
        // as HSV: the same hue, V = L + S * min(L, 1 - L) and S(HSV) = 2 * (1 - L / V)
        float v = hsl.l + hsl.s * Mathf.Min(hsl.l, 1f - hsl.l);
        Color c = Color.HSVToRGB(hsl.h, v == 0f ? 0f : 2f * (1f - hsl.l / v), v);
        c.a = hsl.a;
        return new RGBColor { TheColor = c };
    }

    public class HSVColor
    {
        public float h, s, v, a;

        public HSVColor(Color c)
        {
            Color.RGBToHSV(c, out h, out s, out v);
            a = c.a;
        }

        internal Color ToColor()
        {
            Color c = Color.HSVToRGB(h, s, v);
            c.a = a;
            return c;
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
