using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base of the APHA exercises (Area*Exercise*Script). The training scene makes one with new, calls
/// ShowExercise for each task and Update every frame. The base holds the texts' markers, the
/// widgets the exercises build, the finished button with its auto continue, the request of the
/// pictures for the shown words and the drag and drop of the drag source images by pointer.
/// </summary>
public abstract class CommonAreaExerciseScript
{
    // Object names are these prefixes plus the item; the exercises split names on '_' and ';'.
    protected const string DRAG_IMG_NAME = "DragImage";
    protected const string DROP_TARGET_IMG_NAME = "DropTarget";

    protected APHAConst.TargetArea scriptArea;
    protected int scriptExerciseNo;
    protected bool neglectRight;
    protected RectTransform playAreaRT;
    protected Action<float, Vector2> OnAnswerClicked;
    protected Action<Vector2, Vector2, bool, bool> ShowStartHint;

    protected string areaMarker;
    protected string exerciseMarker;
    protected string headlineMarker;
    protected string directionsMarker;
    protected string patternMarker;

    public CommonVariant currentVariant;
    public Text headlineText;
    protected Text directionsText;
    protected Text questionText;
    protected Image questionImage;
    protected List<Button> answerButtons = new List<Button>();

    protected bool exerciseWithDragDrop = true;
    protected List<string> wordsNeededImagesFor = new List<string>();
    protected List<Image> dropTargetImages = new List<Image>();
    protected List<Image> dragSourceImages = new List<Image>();

    protected float LEFT_RIGHT_BORDER = 10f;
    protected float BUTTON_BORDER = 5f;
    protected int workAreaFontSize = 40;
    protected float workAreaHeight;
    protected Color dropTargetImageColor = new Color(1f, 1f, 1f, 0.5f);

    protected bool firstTaskShowHint;
    protected bool taskFinished;
    protected int imageDropCount;
    protected Button finishedButton;
    protected AutoContinueButton autoContinue;

    // the drag in progress: the image, where it started and the pointer's last position
    private RectTransform draggedRT;
    private Vector2 dragStartPos;
    private Vector3 lastPointerPos;

    public CommonAreaExerciseScript(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint)
    {
        scriptArea = aArea;
        scriptExerciseNo = aExerciseNo;
        neglectRight = aNeglectRight;
        playAreaRT = aPlayAreaRT;
        OnAnswerClicked = aOnAnswerClicked;
        ShowStartHint = aShowStartHint;
        areaMarker = "Area" + ((int)aArea + 1);
        exerciseMarker = "Exercise" + aExerciseNo;
        headlineMarker = "Headline" + aExerciseNo;
        directionsMarker = "Directions" + aExerciseNo;
        patternMarker = "Pattern" + aExerciseNo;
    }

    /// <summary>Reads the exercise's variants from the text pool; returns their number.</summary>
    public abstract int FillExercises();

    /// <summary>Builds the next task in the play area.</summary>
    public abstract void ShowExercise();

    public virtual void OnFinishedButtonClicked()
    {
    }

    public virtual bool AllAtDestination()
    {
        return true;
    }

    /// <summary>
    /// A drag source was let go over droppedObject (null: over no target). True places it there;
    /// fastDragReturn sends it straight back.
    /// </summary>
    public virtual bool DoDropObject(RectTransform draggedObject, RectTransform droppedObject, out bool fastDragReturn)
    {
        fastDragReturn = droppedObject == null;
        return droppedObject != null;
    }

    /// <summary>A drag source has come to rest after a drop.</summary>
    public virtual void OnObjectDropped(RectTransform droppedObject)
    {
    }

    protected void EnableFinishedButton(bool enable)
    {
        if (finishedButton != null)
            finishedButton.interactable = enable;
        if (autoContinue != null)
        {
            if (enable)
                autoContinue.RestartAutoContinue(autoContinue.Duration);
            else
                autoContinue.enabled = false;
        }
    }

    public void DisableAutoFinishClick()
    {
        if (autoContinue != null)
            autoContinue.enabled = false;
    }

    protected static void Destroy(UnityEngine.Object obj)
    {
        UnityEngine.Object.Destroy(obj);
    }

    /// <summary>
    /// Asks the image server for the pictures of wordsNeededImagesFor and shows the picture
    /// button of each word that has pictures.
    /// </summary>
    protected IEnumerator RequestImagelistForWords()
    {
        RectTransform playArea = playAreaRT;
        yield return ObdaRo.ImgHelper.getImgPool_APHA(HA_User.GetChoosen, wordsNeededImagesFor, pool =>
        {
            if (pool == null || playArea == null)
                return;
            foreach (APHAPictureButton btn in playArea.GetComponentsInChildren<APHAPictureButton>(true))
            {
                if (!string.IsNullOrEmpty(btn.pictureName) && pool.hasImgsForWord(btn.pictureName))
                {
                    btn.pictures = pool.forWord(btn.pictureName);
                    btn.gameObject.SetActive(true);
                }
            }
        });
    }

    /// <summary>
    /// Drag and drop by pointer: a press on a drag source picks it up, it follows the pointer, and
    /// on release it is placed on the drop target (or other drag source) under the pointer or
    /// goes back to where it started.
    /// </summary>
    public void Update()
    {
        if (!exerciseWithDragDrop || taskFinished)
        {
            draggedRT = null;
            return;
        }
        if (draggedRT == null && Input.GetMouseButtonDown(0))
        {
            draggedRT = ImageUnderPointer(dragSourceImages);
            if (draggedRT != null)
            {
                dragStartPos = draggedRT.anchoredPosition;
                lastPointerPos = Input.mousePosition;
                draggedRT.SetAsLastSibling();
                ShowStartHint(Vector2.zero, Vector2.zero, false, false);
            }
        }
        if (draggedRT == null)
            return;
        draggedRT.position += Input.mousePosition - lastPointerPos;
        lastPointerPos = Input.mousePosition;
        if (Input.GetMouseButtonUp(0))
            DropDragged();
    }

    private void DropDragged()
    {
        RectTransform dragged = draggedRT;
        draggedRT = null;
        RectTransform target = ImageUnderPointer(dropTargetImages, dragged) ?? ImageUnderPointer(dragSourceImages, dragged);
        bool fastDragReturn;
        if (DoDropObject(dragged, target, out fastDragReturn) && target != null)
        {
            Vector3 targetCenter = Center(target);
            // a drag source already on the spot goes to where the dragged one came from
            foreach (Image img in dragSourceImages)
            {
                RectTransform other = img.rectTransform;
                if (other != dragged && (Center(other) - targetCenter).magnitude < 1f)
                    other.anchoredPosition = dragStartPos;
            }
            dragged.position += targetCenter - Center(dragged);
            imageDropCount++;
        }
        else
        {
            dragged.anchoredPosition = dragStartPos;
        }
        OnObjectDropped(dragged);
        EnableFinishedButton(AllAtDestination());
    }

    private static Vector3 Center(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        return (corners[0] + corners[2]) / 2f;
    }

    /// <summary>The image of the list under the pointer (or whose child is), other than except.</summary>
    private static RectTransform ImageUnderPointer(List<Image> images, RectTransform except = null)
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        List<RaycastResult> hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, hits);
        foreach (RaycastResult hit in hits)
        {
            for (Transform t = hit.gameObject.transform; t != null; t = t.parent)
            {
                if (t == except)
                    break;
                Image img = t.GetComponent<Image>();
                if (img != null && images.Contains(img))
                    return img.rectTransform;
            }
        }
        return null;
    }
}
