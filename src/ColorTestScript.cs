/*
 * Three slider handlers store hue, saturation and lightness, recolor the image through
 * ColorCalc.HSLToRGB, and update each slider's label. Saturation and lightness sliders are read as
 * percentages, so 50 becomes 0.5. The demo text turns white when lightness falls below 0.4 so it
 * stays readable on a dark swatch.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorTestScript : MonoBehaviour
{
    [SerializeField]
    private Image colorImage;
    [SerializeField]
    private Text hText;
    [SerializeField]
    private Text sText;
    [SerializeField]
    private Text lText;
    [SerializeField]
    private Text colorDemoText;

    /// <summary>
    /// These starting values are used for any component a slider has not yet reported.
    /// </summary>
    private int h = 1;
    private float s;
    private float l = 0.99f;

    public void OnHSliderChanged(float val)
    {
        // Hue is kept as a whole number, so 12.6 becomes 13.
        h = Mathf.RoundToInt(val);
        SetImageColor();
        hText.text = "H=" + h.ToString();
    }

    public void OnSSliderChanged(float val)
    {
        s = val / 100f;
        SetImageColor();
        sText.text = "S=" + Mathf.RoundToInt(val).ToString();
    }

    public void OnLSliderChanged(float val)
    {
        l = val / 100f;
        SetImageColor();
        lText.text = "L=" + Mathf.RoundToInt(val).ToString();
    }

    private void SetImageColor()
    {
        colorImage.color = ColorCalc.HSLToRGB(new ColorCalc.HSLColor(h, s, l)).TheColor;
        colorDemoText.color = (l < 0.4f) ? Color.white : Color.black;
    }
}
