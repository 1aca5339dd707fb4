// Stands in for the Unity engine's UI: Canvas, CanvasGroup and CanvasRenderer (namespace UnityEngine, as in the engine).
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1;

        // Runs the layout pass now: the content size fitters set their sizes.
        public static void ForceUpdateCanvases()
        {
            UnityEngine.UI.ContentSizeFitter.UpdateAll();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
    }
}
