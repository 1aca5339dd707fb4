// Stands in for the Unity engine's UI: ContentSizeFitter, which sizes its rect to the preferred size of its content.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        static readonly List<ContentSizeFitter> s_Enabled = new List<ContentSizeFitter>();

        [SerializeField] FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        protected override void OnEnable() { base.OnEnable(); if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        protected override void OnDisable() { s_Enabled.Remove(this); base.OnDisable(); }

        // The layout pass (Canvas.ForceUpdateCanvases): each enabled fitter sets its rect's size.
        internal static void UpdateAll()
        {
            foreach (ContentSizeFitter fitter in s_Enabled.ToArray())
            {
                if (fitter != null && fitter.isActiveAndEnabled) fitter.SetLayout();
            }
        }

        void SetLayout()
        {
            LayoutElement layoutElement;
            Text text;
            TMPro.TMP_Text tmpText;
            ILayoutElement element = null;
            if (TryGetComponent(out layoutElement) && layoutElement.preferredWidth >= 0) element = layoutElement;
            else if (TryGetComponent(out text)) element = text;
            else if (TryGetComponent(out tmpText)) element = tmpText;
            RectTransform rect = GetComponent<RectTransform>();
            if (element == null) return;
            Vector2 size = rect.sizeDelta;
            // MinSize leaves the size unchanged here, unlike Unity, which uses the content's
            // minimum size; only one element is read, where Unity combines every layout element on
            // the object.
            if (m_HorizontalFit == FitMode.PreferredSize) size.x = element.preferredWidth;
            if (m_VerticalFit == FitMode.PreferredSize) size.y = element.preferredHeight;
            rect.sizeDelta = size;
        }
    }
}
