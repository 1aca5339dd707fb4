// Stands in for the RectTransform extension asset (GetSize/SetSize/GetPosition/SetPosition/FitParent... with CoordinateSystem): real arithmetic on anchors, pivot, sizeDelta, anchoredPosition and scale; x right, y up.
using UnityEngine;

/// <summary>
/// IgnoreAnchorsAndPivot: from the parent's bottom-left corner, in the parent's units.
/// AsChildOfCanvas: from the root canvas's bottom-left corner, in the canvas's units.
/// </summary>
public enum CoordinateSystem { IgnoreAnchorsAndPivot, AsChildOfCanvas }

public static class RectTransformExtensions
{
    /// <summary>The element's size.</summary>
    public static Vector2 GetSize(this RectTransform rt, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot)
    {
        return Vector2.Scale(rt.rect.size, ScaleUpTo(rt, Top(rt, coordinateSystem)));
    }

    /// <summary>Sets the size through sizeDelta; the pivot stays where it is. No layout callbacks are fired here.</summary>
    public static void SetSize(this RectTransform rt, Vector2 size, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool fireCallbacks = true)
    {
        Vector2 rectSize = size / ScaleUpTo(rt, Top(rt, coordinateSystem));
        rt.sizeDelta = rectSize - Vector2.Scale(rt.anchorMax - rt.anchorMin, ParentSize(rt));
    }

    /// <summary>The position of the element's bottom-left corner, or of its pivot when atPivot.</summary>
    public static Vector2 GetPosition(this RectTransform rt, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool atPivot = false)
    {
        Transform top = Top(rt, coordinateSystem);
        Vector2 point = atPivot ? Vector2.Scale(rt.pivot, rt.rect.size) : Vector2.zero;
        for (RectTransform t = rt; t != null && t != top; t = t.parent as RectTransform)
            point = PivotInParent(t) + Vector2.Scale(point - Vector2.Scale(t.pivot, t.rect.size), (Vector2)t.localScale);
        return point;
    }

    /// <summary>Moves the element so that its bottom-left corner is at position.</summary>
    public static void SetPosition(this RectTransform rt, Vector2 position, CoordinateSystem coordinateSystem = CoordinateSystem.IgnoreAnchorsAndPivot, bool fireCallbacks = true)
    {
        Vector2 move = position - rt.GetPosition(coordinateSystem);
        rt.anchoredPosition += move / ScaleUpTo(rt.parent, Top(rt, coordinateSystem));
    }

    public static void SetPositionX(this RectTransform rt, float x)
    {
        rt.SetPosition(new Vector2(x, rt.GetPosition().y));
    }

    /// <summary>Sets the size and centres the element in its parent.</summary>
    public static void CenterAndSetSize(this RectTransform rt, Vector2 size)
    {
        rt.SetSize(size);
        rt.SetPosition((ParentSize(rt) - size) / 2);
    }

    /// <summary>Stretches the element over its parent.</summary>
    public static void FitParent(this RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>The outermost canvas the element is in.</summary>
    public static Canvas GetCanvas(this RectTransform rt)
    {
        Canvas[] canvases = rt.GetComponentsInParent<Canvas>();
        return canvases.Length > 0 ? canvases[canvases.Length - 1] : rt.root.GetComponent<Canvas>();
    }

    /// <summary>Sets anchors and pivot to the point that anchor names; the element stays where it is.</summary>
    public static void SetAnchorAndPivot(this RectTransform rt, TextAnchor anchor)
    {
        Vector2 size = rt.rect.size;
        Vector2 position = rt.GetPosition();
        Vector2 point = new Vector2((int)anchor % 3 * 0.5f, 1f - (int)anchor / 3 * 0.5f);
        rt.anchorMin = point;
        rt.anchorMax = point;
        rt.pivot = point;
        rt.sizeDelta = size;
        rt.SetPosition(position);
    }

    // The Global* values are in screen units: canvas units times the root canvas's scale.
    public static Vector2 GlobalSize(this RectTransform rt) => Vector2.Scale(rt.GetSize(CoordinateSystem.AsChildOfCanvas), CanvasScale(rt));
    public static Vector2 GlobalTopLeft(this RectTransform rt) => Global(rt, new Vector2(0f, 1f));
    public static Vector2 GlobalBottomRight(this RectTransform rt) => Global(rt, new Vector2(1f, 0f));
    public static Vector2 GlobalCenterCenter(this RectTransform rt) => Global(rt, new Vector2(0.5f, 0.5f));
    public static Vector2 GlobalPivotPos(this RectTransform rt) => Global(rt, rt.pivot);

    static Vector2 Global(RectTransform rt, Vector2 fraction)
    {
        Vector2 corner = rt.GetPosition(CoordinateSystem.AsChildOfCanvas);
        return Vector2.Scale(corner + Vector2.Scale(fraction, rt.GetSize(CoordinateSystem.AsChildOfCanvas)), CanvasScale(rt));
    }

    static Vector2 CanvasScale(RectTransform rt)
    {
        Canvas canvas = rt.GetCanvas();
        return canvas == null ? Vector2.one : (Vector2)canvas.transform.localScale;
    }

    // What positions are measured from: the parent, or the root canvas (the root when there is none).
    static Transform Top(RectTransform rt, CoordinateSystem coordinateSystem)
    {
        if (coordinateSystem == CoordinateSystem.IgnoreAnchorsAndPivot)
            return rt.parent;
        Canvas canvas = rt.GetCanvas();
        return canvas == null ? null : canvas.transform;
    }

    // The product of the scales from t up to (not including) top.
    static Vector2 ScaleUpTo(Transform t, Transform top)
    {
        Vector2 scale = Vector2.one;
        for (; t is RectTransform && t != top; t = t.parent)
            scale = Vector2.Scale(scale, (Vector2)t.localScale);
        return scale;
    }

    static Vector2 ParentSize(RectTransform rt)
    {
        return rt.parent is RectTransform parent ? parent.rect.size : new Vector2(Screen.width, Screen.height);
    }

    // The pivot's position from the parent's bottom-left corner: the anchor point plus anchoredPosition.
    static Vector2 PivotInParent(RectTransform rt)
    {
        Vector2 anchorPoint = rt.anchorMin + Vector2.Scale(rt.anchorMax - rt.anchorMin, rt.pivot);
        return Vector2.Scale(anchorPoint, ParentSize(rt)) + rt.anchoredPosition;
    }
}
