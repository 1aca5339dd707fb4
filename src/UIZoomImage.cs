/*
 * Fits an Image or RawImage to its parent, lets the user zoom with the wheel or a two-finger pinch
 * and pan with one finger, and keeps the image covering the parent. InitializeSize computes the
 * fitting scale, which also becomes the minimum zoom. Scale changes go through ChangeImageScale,
 * and every change ends in ClampImageToParent. A double tap resets to the minimum; at the minimum
 * it invokes OnImageDoubleclickResize if that is set.
 */
using HAExtensionMethods;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
/// <summary>
/// Gives you the opportunity to zoom in and out an image by scrolling and pinching the touch display
/// </summary>
public class UIZoomImage : MonoBehaviour, IScrollHandler, IPointerDownHandler
{

    [SerializeField]
    private float zoomSpeed = 0.1f;
    [SerializeField]
    private bool scrollToTopLeft = false;
    
    public Action OnImageDoubleclickResize;

    [SerializeField]
    private float scaleMax = 10;
    private float scaleMin;

    private RectTransform imageRT;
    private Vector2 imageSize;
    private Vector2 parentSize;
    private float currentScaleFactor;

    private Image myImage;
    private RawImage rawImage;

    /// <summary>
    /// Two pointer presses within this many seconds of game time count as a double tap.
    /// </summary>
    private float interval = 0.4f;
    private float lastClick=0;


    public void Awake()
    {
        myImage = GetComponent<Image>();
        imageRT = GetComponent<RectTransform>();
        rawImage = GetComponent<RawImage>();
        InitializeSize();
    }

    public void InitializeSize(bool fitToImageWidth=false)
    {
        // Centred anchors and pivot make localPosition the offset of the image centre from the
        // parent centre, which the zoom and clamp arithmetic rely on.
        imageRT.anchorMin = new Vector2(0.5f, 0.5f);
        imageRT.anchorMax = new Vector2(0.5f, 0.5f);        
        imageRT.pivot = new Vector2(0.5f, 0.5f);
        imageRT.localPosition = Vector3.zero;
        imageRT.localScale = Vector3.one;

        Texture imageToLoadingforCalculatingSize = null;

        if (myImage == null)
        {
            if (rawImage == null)
            {
                return; //can't do anything
            }
            else
            {
                imageToLoadingforCalculatingSize = rawImage.texture;
            }
        }
        else
        {
            if (myImage.sprite == null)
            {
                return;//can't do anything
            }
            else
            {
                imageToLoadingforCalculatingSize = myImage.sprite.texture;
                myImage.SetNativeSize();
            }
        }

        if(imageToLoadingforCalculatingSize == null)
        {
            return;//can't do anything
        }

        imageSize = new Vector2(imageToLoadingforCalculatingSize.width, imageToLoadingforCalculatingSize.height);
        RectTransform parentRt = (RectTransform)imageRT.parent;
        parentSize = parentRt.GlobalSize();
       
        var widthSizeFit = parentSize.x / imageSize.x;
        var heightSizeFit = parentSize.y / imageSize.y;
        
        // The larger ratio makes the image cover the parent both ways. A 2000x1000 image in an
        // 800x600 parent gives 0.4 and 0.6, so 0.6 is used and the width overflows;
        // fitToImageWidth forces the width ratio.
        if (widthSizeFit > heightSizeFit | fitToImageWidth)// choose the factor which is greater to fit the parent, imagesize*widthfit = parentsize    
        {
            currentScaleFactor = widthSizeFit;            
        }
        else
        {
            currentScaleFactor = heightSizeFit;
        }

        
        Debug.Log("currentScaleFactor is " + currentScaleFactor);

        imageRT.localScale = new Vector3(currentScaleFactor, currentScaleFactor, currentScaleFactor);
        // The fitted scale is the lowest zoom allowed, so zooming out never uncovers the parent.
        scaleMin = currentScaleFactor;
        
        ClampImageToParent();
    }
    
    public void OnScroll(PointerEventData eventData)
    {
        float zoom = eventData.scrollDelta.y * zoomSpeed;
        ChangeImageScale(zoom);
    }

    void Update()
    {
        int count = Input.touchCount;
        switch (count)
        {
            case 1:
                Touch touch = Input.GetTouch(0);
                // One finger pans by its frame movement, then the clamp pulls the image back
                // within bounds.
                imageRT.localPosition += new Vector3(touch.deltaPosition.x, touch.deltaPosition.y, 0);
                ClampImageToParent();
                break;
            case 2:
                Touch touch0 = Input.GetTouch(0);
                Touch touch1 = Input.GetTouch(1);
                Vector2 prevPosition0 = touch0.position - touch0.deltaPosition;
                Vector2 prevPosition1 = touch1.position - touch1.deltaPosition;
                float prevDeltaMagnitude = (prevPosition0 - prevPosition1).magnitude;
                float deltaMagnituge = (touch0.position - touch1.position).magnitude;
                // The change in finger distance drives the zoom, damped by 0.05 more than the
                // wheel. Spreading the fingers 100 pixels with speed 0.1 adds 0.5 to the scale.
                float difference = -prevDeltaMagnitude + deltaMagnituge;
                ChangeImageScale(difference * zoomSpeed * 0.05f);
                break;
        }



    }

    public void OnPointerDown(PointerEventData eventData)
    {    
        if (lastClick + interval > Time.time)
        {
            if (currentScaleFactor == scaleMin && OnImageDoubleclickResize !=null)
            {
                OnImageDoubleclickResize();
            }
            else
            {
                ChangeImageScale(scaleMin - currentScaleFactor);
            }
        }
        lastClick = Time.time;        
    }

    private void ChangeImageScale(float delta)
    {
        if (delta != 0)
        {            
            var currentSize = imageSize * currentScaleFactor;
            // The position is kept as a fraction of the scaled size and re-applied to the new
            // size, so the same image point stays centred. An offset of 100 at size 1000 becomes
            // 200 at size 2000.
            var localPosSizePercent = new Vector2(imageRT.localPosition.x / currentSize.x, imageRT.localPosition.y / currentSize.y);

            currentScaleFactor = Mathf.Clamp(currentScaleFactor + delta,scaleMin,scaleMax);
            imageRT.localScale = new Vector3(currentScaleFactor, currentScaleFactor, currentScaleFactor);

            var currentNewSize = imageSize * currentScaleFactor;

            imageRT.localPosition = new Vector3(localPosSizePercent.x * currentNewSize.x, localPosSizePercent.y * currentNewSize.y, 0);

            ClampImageToParent();
        }
    }

    private void ClampImageToParent()
    {
        // Half the overflow is how far the centre may move each way: a 1200 wide image in an 800
        // parent may shift from -200 to 200. scrollToTopLeft instead pins the image's top-left
        // corner to the parent's.
        var currentSizeDiffToParent = (imageSize * currentScaleFactor - parentSize)/2;

        if (scrollToTopLeft)
        {
            imageRT.localPosition = new Vector3(currentSizeDiffToParent.x, -currentSizeDiffToParent.y, 0);
        }
        else
        {
            imageRT.localPosition = new Vector3(Mathf.Clamp(imageRT.localPosition.x, -currentSizeDiffToParent.x, currentSizeDiffToParent.x), Mathf.Clamp(imageRT.localPosition.y, -currentSizeDiffToParent.y, currentSizeDiffToParent.y), 0);
        }
    }
}
