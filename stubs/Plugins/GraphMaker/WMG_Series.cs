// Stands in for Graph Maker's WMG_Series and WMG_Node (a store-asset graph's data series and its points): it keeps one node per point value, draws nothing, and reports a click on a node to the graph.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class WMG_Series : MonoBehaviour
{
    public delegate string SeriesDataLabeler(WMG_Series aSeries, float val, int labelIndex);

    public SeriesDataLabeler seriesDataLabeler;
    public string seriesName;
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();
    public WMG_List<Color> pointColors = new WMG_List<Color>();
    public bool usePointColors;
    public WMG_Axis_Graph theGraph;

    readonly List<WMG_Node> nodes = new List<WMG_Node>();

    public Vector2 getNodeValue(WMG_Node aNode) => pointValues[nodes.IndexOf(aNode)];

    // As in the asset, the nodes follow the point values on the next frame.
    void Update()
    {
        while (nodes.Count < pointValues.Count)
            nodes.Add(WMG_Axis_Graph.Child(gameObject, "Node" + nodes.Count).AddComponent<WMG_Node>());
        while (nodes.Count > pointValues.Count)
        {
            Destroy(nodes[nodes.Count - 1].gameObject);
            nodes.RemoveAt(nodes.Count - 1);
        }
    }
}

public class WMG_Node : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        WMG_Series series = GetComponentInParent<WMG_Series>();
        series.theGraph.NodeClicked(series, this, eventData);
    }
}
