// Stands in for TMPro (TextMesh Pro): TMP_Text and TextMeshProUGUI (hold their text, nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3 }

    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : Graphic, ILayoutElement
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Vector4 m_margin;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public bool richText { get { return m_isRichText; } set { m_isRichText = value; } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; } }
        public virtual Vector4 margin { get { return m_margin; } set { m_margin = value; } }
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;

        /// <summary>
        /// The preferred size here is only an estimate from TextSize, half the font size per
        /// character of the longest line and 1.2 times the font size per line, unlike TextMesh Pro,
        /// which measures the glyphs of the font asset.
        /// </summary>
        public float preferredWidth { get { return TextSize.Preferred(m_text, m_fontSize, m_isRichText).x + m_margin.x + m_margin.z; } }
        public float preferredHeight { get { return TextSize.Preferred(m_text, m_fontSize, m_isRichText).y + m_margin.y + m_margin.w; } }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
