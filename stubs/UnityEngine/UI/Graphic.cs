// Stands in for the Unity engine's UI: Graphic, the base of everything that would be drawn (nothing is drawn).
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        Coroutine m_Fade;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer;
                if (!TryGetComponent(out renderer)) renderer = gameObject.AddComponent<CanvasRenderer>();
                return renderer;
            }
        }

        public virtual void SetNativeSize() { }

        // The fades tween the CanvasRenderer's alpha or colour over simulated time, as the engine does.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer renderer = canvasRenderer;
            float start = renderer.GetAlpha();
            CrossFade(t => renderer.SetAlpha(Mathf.Lerp(start, alpha, t)), duration, ignoreTimeScale);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CanvasRenderer renderer = canvasRenderer;
            Color start = renderer.GetColor();
            if (!useAlpha) targetColor.a = start.a;
            CrossFade(t => renderer.SetColor(Color.Lerp(start, targetColor, t)), duration, ignoreTimeScale);
        }

        void CrossFade(System.Action<float> apply, float duration, bool ignoreTimeScale)
        {
            if (m_Fade != null) StopCoroutine(m_Fade);
            m_Fade = null;
            if (duration <= 0 || !isActiveAndEnabled) apply(1);
            else m_Fade = StartCoroutine(Fade(apply, duration, ignoreTimeScale));
        }

        IEnumerator Fade(System.Action<float> apply, float duration, bool ignoreTimeScale)
        {
            for (float elapsed = 0; elapsed < duration; )
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                apply(Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
            m_Fade = null;
        }
    }

    // The preferred size that a ContentSizeFitter reads from a component.
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    // On an object the Player made in place of scene content, a part that the scene would have wired in
    // (an input field's text, a dropdown's caption, a scroll view's content) is made on first use.
    static class SceneParts
    {
        public static T Make<T>(Component owner, string name) where T : Component
        {
            return owner.gameObject.sceneContent ? EngineHost.MakeMissingChild(owner.transform, name).gameObject.AddComponent<T>() : null;
        }
    }

    // A rough size of a text, from its length and font size, as nothing is laid out.
    static class TextSize
    {
        static readonly System.Text.RegularExpressions.Regex Tags = new System.Text.RegularExpressions.Regex("<[^>]*>");

        public static Vector2 Preferred(string text, float fontSize, bool richText)
        {
            string plain = richText ? Tags.Replace(text ?? "", "") : (text ?? "");
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
    }
}
