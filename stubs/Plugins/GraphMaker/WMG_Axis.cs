// Stands in for Graph Maker's WMG_Axis (one axis of a store-asset graph): it holds its settings and draws nothing.
using UnityEngine;
using UnityEngine.UI;

public class WMG_Axis
{
    public enum labelTypes { ticks, groups }

    public delegate string AxisLabelLabeler(WMG_Axis axis, int labelIndex);

    public string AxisTitleString;
    public Vector2 AxisTitleOffset;
    public int AxisLabelSize;
    public Font AxisLabelFont;
    public Color AxisLabelColor;
    public float AxisLabelSpaceOffset;
    public AxisLabelLabeler axisLabelLabeler;
    public labelTypes LabelType;
    public WMG_List<string> axisLabels = new WMG_List<string>();
    public bool hideTicks;
    public float AxisMinValue;
    public float AxisMaxValue;
    public int AxisNumTicks;
    public GameObject AxisLine;

    /// <summary>The axis line as the graph's prefab holds it, with its arrow child.</summary>
    public WMG_Axis(GameObject axisLine, string arrowName)
    {
        AxisLine = axisLine;
        AxisLine.AddComponent<Image>();
        WMG_Axis_Graph.Child(AxisLine, arrowName).AddComponent<Image>();
    }
}

public class WMG_Graph_Tooltip
{
    public delegate string TooltipLabeler(WMG_Series aSeries, WMG_Node aNode);

    public TooltipLabeler tooltipLabeler;
}
