// Stands in for Shapes2D (a store asset that draws UI shapes): a Shape holds its settings and draws nothing.
using UnityEngine;

namespace Shapes2D
{
    public enum ShapeType { Rectangle, Ellipse, Polygon, Triangle }

    public enum FillType { SolidColor, Gradient, Grid, CheckerBoard, Stripes }

    public enum GradientAxis { Horizontal, Vertical }

    public enum PolygonPreset { Octagon }

    public class Shape : MonoBehaviour
    {
        public class UserProps
        {
            public ShapeType shapeType;
            public FillType fillType;
            public Color fillColor = Color.white;
            public Color fillColor2 = Color.white;
            public Vector2 fillOffset;
            public float fillRotation;
            public GradientAxis gradientAxis;
            public float gridSize;
            public float lineSize;
            public Color outlineColor = Color.black;
            public float outlineSize;
            public PolygonPreset polygonPreset;
            public float roundness;
            public float endAngle = 360f;
        }

        public UserProps settings = new UserProps();

        /// <summary>Would rebuild the shape's mesh from settings; nothing is drawn.</summary>
        public void ComputeAndApply(bool forceUpdate) { }
    }
}
