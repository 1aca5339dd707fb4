// Stands in for Graph Maker's WMG_Axis_Graph (a store asset that draws bar and line graphs): it holds the values and series it is given and draws nothing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WMG_Axis_Graph : MonoBehaviour
{
    public delegate void WMG_Click_H(WMG_Series aSeries, WMG_Node aNode, PointerEventData pointerEventData);
    public event WMG_Click_H WMG_Click;

    public bool tooltipDisplaySeriesName;
    public string graphTitleString;
    public WMG_Axis xAxis;
    public WMG_Axis yAxis;
    public WMG_Graph_Tooltip theTooltip;
    public Vector2 paddingLeftRight;
    public Vector2 paddingTopBottom;
    public float axisWidth;
    public Vector2 graphTitleOffset;
    public GameObject graphBackground;
    public GameObject graphTitle;
    public List<GameObject> lineSeries = new List<GameObject>();
    public WMG_List<string> groups = new WMG_List<string>();
    public bool useGroups;

    /// <summary>Makes what the graph's prefab holds: the background with the axis titles, the title, both axes and the tooltip.</summary>
    public void Init()
    {
        if (xAxis != null)
            return;
        graphBackground = Child(gameObject, "Background");
        graphBackground.AddComponent<Image>();
        GameObject areaBounds = Child(graphBackground, "GraphAreaBounds");
        Child(areaBounds, "AxisTitle-X").AddComponent<Text>();
        Child(areaBounds, "AxisTitle-Y").AddComponent<Text>();
        graphTitle = Child(gameObject, "GraphTitle");
        graphTitle.AddComponent<Text>();
        xAxis = new WMG_Axis(Child(gameObject, "X-Axis"), "RightArrow");
        yAxis = new WMG_Axis(Child(gameObject, "Y-Axis"), "TopArrow");
        theTooltip = new WMG_Graph_Tooltip();
    }

    public WMG_Series addSeries()
    {
        GameObject seriesObject = Child(gameObject, "Series" + lineSeries.Count);
        WMG_Series series = seriesObject.AddComponent<WMG_Series>();
        series.theGraph = this;
        lineSeries.Add(seriesObject);
        return series;
    }

    /// <summary>Deletes the last series.</summary>
    public void deleteSeries()
    {
        if (lineSeries.Count == 0)
            return;
        Destroy(lineSeries[lineSeries.Count - 1]);
        lineSeries.RemoveAt(lineSeries.Count - 1);
    }

    internal void NodeClicked(WMG_Series series, WMG_Node node, PointerEventData pointerEventData)
    {
        WMG_Click?.Invoke(series, node, pointerEventData);
    }

    internal static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.AddComponent<RectTransform>();
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
