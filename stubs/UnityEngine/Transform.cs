// Stands in for the Unity engine: Transform and RectTransform (parents, children, Find; plain stored values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        protected Transform() { }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public bool hasChanged { get; set; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            SetParentRaw(p);
            if (worldPositionStays) position = world;
            gameObject.ActivationChanged(was);
        }

        internal void SetParentRaw(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            // On scene content, an index past the last child makes missing children until that
            // index exists, where Unity throws for any out-of-range index.
            if (index >= children.Count && gameObject.sceneContent)
                while (children.Count <= index) EngineHost.MakeMissingChild(this, name + " child " + children.Count);
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        /// <summary>
        /// On scene content, each missing path part is made as a new child, where Unity returns
        /// null for a path it cannot find.
        /// </summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    if (!gameObject.sceneContent) return null;
                    next = EngineHost.MakeMissingChild(t, part);
                }
                t = next;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public int GetSiblingIndex() => parentTransform != null ? parentTransform.children.IndexOf(this) : EngineHost.RootIndex(this);
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here, unlike Unity, which reorders root objects within
            // their scene.
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentTransform) if (t == p) return true; return false; }

        public Vector3 localPosition { get => localPositionValue; set { localPositionValue = value; hasChanged = true; } }
        public Vector3 position
        {
            // World position only adds the parent's position and an anchor offset, ignoring the
            // parent's rotation and scale, which Unity applies; with a parent at (10, 0, 0) turned
            // 90 degrees, a local position of (1, 0, 0) gives (11, 0, 0) here.
            get => (parentTransform == null ? Vector3.zero : parentTransform.position) + localPositionValue + AnchorOffset;
            set => localPosition = value - AnchorOffset - (parentTransform == null ? Vector3.zero : parentTransform.position);
        }
        /// <summary>Where a local position of zero puts the object, from its parent's position.</summary>
        internal virtual Vector3 AnchorOffset => Vector3.zero;
        public Quaternion localRotation { get => localRotationValue; set { localRotationValue = value; hasChanged = true; } }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localScale { get => localScaleValue; set { localScaleValue = value; hasChanged = true; } }
        public Vector3 lossyScale => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : rotation * translation;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
        /// <summary>
        /// The axis times the angle is used as Euler angles, unlike Unity, which turns by the angle
        /// around the axis; the two agree only for an axis along x, y or z.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) => Rotate(axis * angle);
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 d = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set
            {
                if (sizeDeltaValue == value) return;
                sizeDeltaValue = value;
                // As the engine does, the UI components of the object hear that its size changed.
                if (gameObject != null && gameObject.activeInHierarchy) gameObject.SendMessage("OnRectTransformDimensionsChange", null, SendMessageOptions.DontRequireReceiver);
            }
        }
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }

        // As on a canvas over the whole screen, world positions are screen positions: from the root's
        // bottom-left corner, an element's position is its pivot, placed by its anchors in its parent.
        internal override Vector3 AnchorOffset
        {
            get
            {
                if (parent == null) return Vector2.Scale(pivot, rect.size);
                if (!(parent is RectTransform p)) return Vector3.zero;
                return Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot) - p.pivot, p.rect.size);
            }
        }

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = sizeDelta;
            float parentSize = axis == Axis.Horizontal ? ParentSize.x * (anchorMax.x - anchorMin.x) : ParentSize.y * (anchorMax.y - anchorMin.y);
            if (axis == Axis.Horizontal) s.x = size - parentSize; else s.y = size - parentSize;
            sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 min = anchorMin, max = anchorMax, pos = anchoredPosition, s = sizeDelta;
            min[axis] = end ? 1 : 0; max[axis] = min[axis];
            s[axis] = size;
            pos[axis] = end ? -inset - size * (1 - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min; anchorMax = max; sizeDelta = s; anchoredPosition = pos;
        }
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        /// <summary>
        /// An empty body here, where Unity recomputes the rect; this rect is recomputed on each
        /// read.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
