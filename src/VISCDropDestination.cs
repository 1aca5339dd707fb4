/*
 * Passes a drop to callbackOnDrop as the dragged object and this object, and ignores the drop if
 * no callback is set.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class VISCDropDestination : MonoBehaviour, IDropHandler {

  public Action<GameObject, GameObject> callbackOnDrop;

  #region IDropHandler, i.e. IEventSystemHandler implementation
  public void OnDrop(PointerEventData eventData)
  {
    Debug.Log("OnDrop");
    if (callbackOnDrop != null)
    {
      callbackOnDrop(eventData.pointerDrag, this.gameObject);
    }
  }
  #endregion
}
