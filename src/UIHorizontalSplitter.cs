/*
 * Lets the user drag a bar that splits its parent's width between a left and a right element. Once
 * the elements are set, a coroutine anchors them and lets the parent's HorizontalLayoutGroup
 * arrange them for one frame. It then switches the group off so the splitter sizes them itself.
 * Every drag or position change recomputes both widths from a percentage clamped between the
 * minimum and maximum.
 */
using HAExtensionMethods;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHorizontalSplitter : MonoBehaviour
{
    [SerializeField]
    private RectTransform leftSideElement;
    [SerializeField]
    private RectTransform rightSideElement;
    [SerializeField]
    private float splitterPosPercent = 50f;
    public float splitterMinPercent = 25f;
    public float splitterMaxPercent = 75f;
    [SerializeField]
    private float borderSize = 2f;

    private RectTransform splitterRT;
    private RectTransform parentRT;

    private Coroutine resizeCR;
    private Vector2 parentSize;

    private void Start()
    {
        splitterRT = this.GetComponent<RectTransform>();

        this.gameObject.GetComponent<MouseOverCursor>().AddEvent(EventTriggerType.Drag, OnSplitterDrag);
         InitializeSplitter(leftSideElement, rightSideElement);
    }

    public void InitializeSplitter(RectTransform aLeftSideElement, RectTransform aRightSideElement)
    {
        leftSideElement = aLeftSideElement;
        rightSideElement = aRightSideElement;

        Transform leftSideParent = leftSideElement.gameObject.transform.parent;
        Transform rightSideParent = rightSideElement.gameObject.transform.parent;

        // All sizes come from one parent's size, so elements under different parents are rejected
        // and nothing is laid out.
        if (leftSideParent != rightSideParent)
        {
            Debug.LogError("leftSideElement and rightSideElement must have the same parent, splitter will not work");
            return;
        }

        parentRT = leftSideParent.gameObject.GetComponent<RectTransform>();

        // A running layout coroutine is stopped first so two passes never overlap and the latest
        // elements win.
        if (resizeCR != null)
        {
            StopCoroutine(resizeCR);
        }
        resizeCR = StartCoroutine(SetElementsPosAnchorPivot());
    }


    private IEnumerator SetElementsPosAnchorPivot()
    {

        leftSideElement.SetAnchorAndPivot(TextAnchor.UpperLeft);
        rightSideElement.SetAnchorAndPivot(TextAnchor.UpperRight);
        splitterRT.SetAnchorAndPivot(TextAnchor.UpperCenter);

        var hlg = parentRT.gameObject.GetComponent<HorizontalLayoutGroup>();

        if (hlg == null)
        {
            Debug.LogError("Splitter needs HorizontalLayoutGroup in parent to set inital left/right objects position");
        }
        else
        {
            // The layout group runs for one frame to place the elements, then is switched off so
            // it no longer arranges the children the splitter sizes.
            hlg.enabled = true;
            yield return new WaitForEndOfFrame();
            hlg.enabled = false;
        }

        // One more frame passes before the parent's size is read in ResizeElements.
        yield return new WaitForEndOfFrame();
        ResizeElements();

        resizeCR = null;
    }

    private void ResizeElements( )
    {
        parentSize = parentRT.GlobalSize();
        // The splitter's height is the parent's height less four border widths; each side
        // element's height is less two.
        splitterRT.sizeDelta = new Vector2(splitterRT.rect.width, parentSize.y - 2 *2*borderSize);

        // Each side gets its share of the parent width minus half the splitter. With a 1000 wide
        // parent, 50 percent and a 10 wide splitter, both sides are 495 wide and the splitter sits
        // at x 495.
        var splitPos = parentSize.x * splitterPosPercent / 100 - splitterRT.rect.width/ 2;

        leftSideElement.sizeDelta = new Vector2(splitPos, parentSize.y -2*borderSize);
        rightSideElement.sizeDelta = new Vector2(parentSize.x*(100-splitterPosPercent)/100 - splitterRT.rect.width / 2, parentSize.y -2*borderSize);
        splitterRT.SetPosition(new Vector3(splitPos, 2*borderSize, 0), CoordinateSystem.IgnoreAnchorsAndPivot, false);

 

    }

    public void SetLeftRightElements(RectTransform leftElement, RectTransform rightElement)
    {
        leftSideElement = leftElement;
        rightSideElement = rightElement;

        if (resizeCR != null)
        {
            StopCoroutine(resizeCR);
        }

        // StartCoroutine needs an active object, so an inactive splitter only stores the new
        // elements.
        if (this.isActiveAndEnabled)
        {
            resizeCR = StartCoroutine(SetElementsPosAnchorPivot());
        }
        else
        {
            resizeCR = null;
        }
    }
    
    public float SplitterPosPercent
    {
        // Setting clamps the value to the min/max range and resizes at once, which needs parentRT
        // to have been set by InitializeSplitter.
        set
        {
            SetSplitterPosPercent(value);
        }
        get
        {
            return splitterPosPercent;
        }
    }


    private void SetSplitterPosPercent(float newValue)
    {
        splitterPosPercent = Mathf.Clamp(newValue,splitterMinPercent,splitterMaxPercent);
        ResizeElements();
    }

    private void OnSplitterDrag(PointerEventData data)
    {
        Debug.Log("OnDrag");
        // The drag's pixel delta becomes a percentage of the cached parent width. A 20 pixel drag
        // on a 1000 wide parent moves the split by 2 percent before clamping.
        splitterPosPercent += data.delta.x * 100 / (parentSize.x);        
        splitterPosPercent = Mathf.Clamp(splitterPosPercent, splitterMinPercent, splitterMaxPercent);
        ResizeElements();
    }
}
