/*
 * Needs a Button on the same object and receives pointer-down events through IPointerDownHandler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof (Button))]
public class HTML5WebGLOpenImgHandler : MonoBehaviour, IPointerDownHandler {
	#region IPointerDownHandler implementation

	public void OnPointerDown (PointerEventData eventData)
	{
	}

	#endregion
}
