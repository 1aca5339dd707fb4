// Stands in for the Unity engine's UI: the layout components (they hold their values; a grid puts its children in its cells).
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();
        [SerializeField] TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    /// <summary>
    /// Holds its values only; the children are not arranged, unlike Unity, which lays them out in a
    /// row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    /// <summary>
    /// Holds its values only; the children are not arranged, unlike Unity, which lays them out in a
    /// column.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Constraint constraint { get; set; } = Constraint.Flexible;

        int m_ConstraintCount = 2;
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }

        /// <summary>Puts the active children in cells row by row from the top left.</summary>
        void LateUpdate()
        {
            var children = new System.Collections.Generic.List<RectTransform>();
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf && child is RectTransform rt) children.Add(rt);
            int cols = constraint == Constraint.FixedColumnCount ? constraintCount
                : constraint == Constraint.FixedRowCount ? Mathf.Max(1, (children.Count + constraintCount - 1) / constraintCount)
                : Mathf.Max(1, Mathf.FloorToInt((((RectTransform)transform).rect.width - padding.left - padding.right + spacing.x) / (cellSize.x + spacing.x)));
            for (int i = 0; i < children.Count; i++)
            {
                children[i].anchorMin = children[i].anchorMax = children[i].pivot = new Vector2(0, 1);
                children[i].sizeDelta = cellSize;
                children[i].anchoredPosition = new Vector2(padding.left + (i % cols) * (cellSize.x + spacing.x), -(padding.top + (i / cols) * (cellSize.y + spacing.y)));
            }
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public virtual float preferredWidth { get; set; } = -1;
        public virtual float preferredHeight { get; set; } = -1;
        public virtual float flexibleWidth { get; set; } = -1;
        public virtual float flexibleHeight { get; set; } = -1;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1;
    }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;

        public RectTransform content
        {
            get { if (m_Content == null) m_Content = SceneParts.Make<RectTransform>(this, "Content"); return m_Content; }
            set { m_Content = value; }
        }
        public float verticalNormalizedPosition { get; set; } = 1;
    }
}
