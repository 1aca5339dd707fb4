/*
 * Describes one item to draw: its shape, fill type, fill color and whether it counts as a target.
 * The constructor maps a color index to a color, with -1 and -2 as fixed white and gray.
 */
using UnityEngine;

public class VIATItem
{
    public Shapes2D.ShapeType shapeType;
    public Shapes2D.FillType fillType;
    public Color fillColor;
    public bool isTarget;

    public VIATItem(Shapes2D.ShapeType aShapeType, Shapes2D.FillType aFillType, int aFillColorIdx, bool aIsTarget)
    {
        shapeType = aShapeType;
        fillType = aFillType;

        // Any other index must be 0 to 2 to fit ItemColors, otherwise the array access throws.
        if (aFillColorIdx == -1)
            fillColor = Color.white;
        else
           if (aFillColorIdx == -2)
            fillColor = Color.gray;
        else
            fillColor = VIATConst.ItemColors[aFillColorIdx];

        isTarget = aIsTarget;
    }

    //copy ,for example to create none targets from targets
    public VIATItem(VIATItem other)
    {
        shapeType = other.shapeType;
        fillType = other.fillType;
        fillColor = other.fillColor;
        isTarget = other.isTarget;
    }
}
