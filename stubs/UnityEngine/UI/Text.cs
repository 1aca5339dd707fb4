// Stands in for the Unity engine's UI: Text, the legacy UI text (holds its text, nothing is drawn).
namespace UnityEngine.UI
{
    public class Text : Graphic, ILayoutElement
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; Draw(); } }
        public Font font { get { return m_Font; } set { m_Font = value; Draw(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; Draw(); } }
        /// <summary>
        /// Unlike Unity, these setters only store the value, and nothing is marked for redraw.
        /// </summary>
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }

        // Drawing puts the text's characters into its font's texture (Font.characterInfo).
        void Draw() { if (m_Font != null) m_Font.RequestCharactersInTexture(m_Text, m_FontSize, m_FontStyle); }

        /// <summary>
        /// Only the text, font size and rich-text flag feed this size; the font, style, wrap and
        /// best fit play no part.
        /// </summary>
        public virtual float preferredWidth { get { return TextSize.Preferred(m_Text, m_FontSize, m_RichText).x; } }
        public virtual float preferredHeight { get { return TextSize.Preferred(m_Text, m_FontSize, m_RichText).y; } }
    }
}
