/*
 * Lets a UI element be dragged by pointer over a drop area and returns it to its starting slot
 * afterwards. At drag start it moves under DropDestinationParent, and the layout groups of both
 * its original parent and the destination are switched off so they don't reposition it or its
 * siblings mid-drag. OnDrag moves it with the pointer, and at drag end its parent, sibling index
 * and layout groups are restored. Raycasts through it are off during the drag so that a
 * VISCDropDestination underneath can receive the drop.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VISCDragSource : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
  [SerializeField]
  private Canvas canvas;

  [SerializeField]
  private Transform dropDestinationParent;
  /// <summary>
  /// The setter caches the destination's layout groups so OnBeginDrag can switch them off; a null
  /// destination clears them.
  /// </summary>
  public Transform DropDestinationParent {
    get { return dropDestinationParent; }
    set {
      dropDestinationParent = value;
      if (dropDestinationParent == null)
      {
        destGLG = null;
        destVLG = null;
        destHLG = null;
      } else {
        destGLG = dropDestinationParent.gameObject.GetComponent<GridLayoutGroup>();
        destVLG = dropDestinationParent.gameObject.GetComponent<VerticalLayoutGroup>();
        destHLG = dropDestinationParent.gameObject.GetComponent<HorizontalLayoutGroup>();
      }
    }
  }

  private RectTransform rt;
  private CanvasGroup cg;

  private Transform startupParent;
  private int siblingIndex = -1; //see beginDrag, endDrag. Store here 

  //--- things to disable temporarily during drag...
  GridLayoutGroup sourceGLG, destGLG;
  HorizontalLayoutGroup sourceHLG, destHLG;
  VerticalLayoutGroup sourceVLG, destVLG;
  

  #region Unity function overrides
  private void Awake()
  {
    rt = GetComponent<RectTransform>();
    cg = GetComponent<CanvasGroup>();
    if(cg == null)
    {
      cg = gameObject.AddComponent(typeof(CanvasGroup)) as CanvasGroup;
    }

    if (canvas == null)
      canvas = GetComponentInParent<Canvas>();
    // A destination set in the inspector goes through the setter too, so its layout groups are known.
    DropDestinationParent = dropDestinationParent;
      
    // The object needs a parent at Awake: that parent's layout groups are read here, and the
    // element returns to it after every drag.
    startupParent = base.transform.parent;

    sourceGLG = startupParent.gameObject.GetComponent<GridLayoutGroup>();
    sourceVLG = startupParent.gameObject.GetComponent<VerticalLayoutGroup>();
    sourceHLG = startupParent.gameObject.GetComponent<HorizontalLayoutGroup>();
  }
  #endregion

  #region IPointerDownHandler takeover methods
  public void OnPointerDown(PointerEventData eventData)
  {
    Debug.Log("OnPointerDown");
  }
  #endregion

  #region IBeginDragHandler, IEndDragHandler, IDragHandler takeover methods
  public void OnBeginDrag(PointerEventData eventData)
  {
    Debug.Log("OnBeginDrag");
    // Without this, the dragged element itself would catch the pointer raycast and the drop target
    // beneath it would not receive OnDrop.
    cg.blocksRaycasts = false;
    // The index is saved before reparenting, because SetParent moves the element to the end of the
    // new parent's children.
    siblingIndex = transform.GetSiblingIndex();
    base.transform.SetParent(dropDestinationParent);
    
    if (sourceGLG != null) sourceGLG.enabled = false;
    if (sourceVLG != null) sourceVLG.enabled = false;
    if (sourceHLG != null) sourceHLG.enabled = false;
    if (destGLG != null) destGLG.enabled = false;
    if (destVLG != null) destVLG.enabled = false;
    if (destHLG != null) destHLG.enabled = false;
  }

  public void OnDrag(PointerEventData eventData)
  {
    // Pointer delta is in screen pixels, and dividing by scaleFactor gives canvas units; for
    // example, 10 pixels at scale 2 moves the element 5 units.
    rt.anchoredPosition += eventData.delta / canvas.scaleFactor;
  }

  public void OnEndDrag(PointerEventData eventData)
  {
    Debug.Log("OnEndDrag");
    cg.blocksRaycasts = true;
    // The element always goes back to its startup slot, dropped or not, and what a drop does is
    // left to the VISCDropDestination callback.
    base.transform.SetParent(startupParent);
    transform.SetSiblingIndex(siblingIndex);
    siblingIndex = -1;
    
    if (sourceGLG != null) sourceGLG.enabled = true;
    if (sourceVLG != null) sourceVLG.enabled = true;
    if (sourceHLG != null) sourceHLG.enabled = true;
    if (destGLG != null) destGLG.enabled = true;
    if (destVLG != null) destVLG.enabled = true;
    if (destHLG != null) destHLG.enabled = true;
  }
  #endregion
}
