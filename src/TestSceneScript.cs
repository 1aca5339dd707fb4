/*
 * Each frame writes into a text label the x and y of four panel points obtained from extension
 * methods on its RectTransform: top-left, bottom-right, center and pivot. Nothing is written until
 * both the label and the panel are assigned.
 */
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

public class TestSceneScript : MonoBehaviour {

	[SerializeField]
	Text message;

	[SerializeField]
	RectTransform thePanel;

	// Use this for initialization
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
		if ((message) && (thePanel)){
			Vector2 topLeft = thePanel.GlobalTopLeft();
			Vector2 bottomRight = thePanel.GlobalBottomRight();
			Vector2 center = thePanel.GlobalCenterCenter();
			Vector2 pivot = thePanel.GlobalPivotPos();

			message.text = string.Format("Left: {0}, Top: {1}\nRight: {2}, Bottom: {3}\nCenterX: {4}, CenterY: {5}\nPivotX: {6}, PivotY: {7}", topLeft.x, topLeft.y, bottomRight.x, bottomRight.y, center.x, center.y, pivot.x, pivot.y);
		}
	}
}
