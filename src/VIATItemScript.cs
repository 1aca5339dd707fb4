/*
 * Drives one shape item that slides horizontally across a panel and reports what happened through
 * an integer callback. InitializeShape applies the item's look, start position, direction,
 * clickability and callback. Update then rescales the shape whenever the grandparent panel changes
 * size and moves it each frame. At the border it checks whether a target passed unmarked or a
 * non-target passed marked green. While the item is clickable, a click toggles the green mark, and
 * hover darkens the outline without changing the stored color. A miss pins the item at the border,
 * turns its outline red, pulses it for the duration set in StartMovement and shows a continue
 * button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Shapes2D;
using TMPro;
using UnityEngine.EventSystems;

public class VIATItemScript : MonoBehaviour
{
    /// <summary>
    /// Static initializers run before any instance is created, so this field starts as gray even
    /// though the constant is declared below it.
    /// </summary>
    private Color outLineColor = INITIAL_SHAPE_OUTLINE_COLOR;
    private static readonly Color INITIAL_SHAPE_OUTLINE_COLOR = Color.gray;
    private static readonly Color MOUSEOVER_OUTLINE_COLOR = Color.black;
    private float OUTLINE_THICKNESS_PERCENT = 0.04f;
    private float GRID_LINE_PERCENT = 0.04f;
    private float STRIPES_LINE_PERCENT = 0.08f;
    private float PATTERN_SIZE_PERCENT = 0.2f;
    private float ROUNDNESS_PERCENT = 0.1f;
    private Vector2 parentPos=Vector2.one;
    [SerializeField]
    private Button itemButton;
    [SerializeField]
    private TextMeshProUGUI buttonText;

    private Shape shape;
    private Shape Shape
    {
        get
        {
			if (shape == null)
			{
				shape = GetComponent<Shape>();
			}
            return shape;
        }
    }

    private RectTransform rt;
    private RectTransform RT
    {
        get
        {
			if (rt == null)
			{
				rt = GetComponent<RectTransform>();
			}
			return rt;
        }
    }
    private RectTransform parentRT;
    private RectTransform ParentRT
    {
        get
        {
			if (parentRT == null)
			{
				// Caches the grandparent's RectTransform, not the direct parent's; Update sizes
				// and bounds the item from it.
				parentRT = transform.parent.transform.parent.gameObject.GetComponent<RectTransform>();
			}
            return parentRT;
        }
    }

    private Vector2 parentSize;
    private Vector2 itemSize;
    private int movementDir;
    private bool isTarget;
    private bool isClickable;
    Action<int> onItemAction;

    /// <summary>
    /// The setter also pushes the color to the Shape. Hover writes to the Shape directly instead,
    /// so OnPointerExit can restore this stored value.
    /// </summary>
    private Color OutLineColor
    {
        get
        {
            return outLineColor;
        }
        set
        {
            outLineColor = value;
            Shape.settings.outlineColor = outLineColor;
        }
    }

	private float currentOutLineSize;
	private float outlineSizeStart;
	private float outlineSizeEnd;

	private float currentAnimationTime;
	private float totalAnimationTime;

	private void Start()
	{
		buttonText.text=TextParser.Instance.GetValueModuleGlobal("Continue Button");

		// Each click hides the continue button, but code 3 fires only once movement has stopped
		// (movementDir 0).
		itemButton.onClick.AddListener(() => {
			itemButton.gameObject.SetActive(false);
			if (onItemAction != null && movementDir == 0)
			{
				onItemAction(3);
			}
		});

		// Add Button Event Trigger
		EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerEnter;
		entry.callback.AddListener((data) => { OnPointerEnter((PointerEventData)data); });
		trigger.triggers.Add(entry);

		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerExit;
		entry.callback.AddListener((data) => { OnPointerExit((PointerEventData)data); });
		trigger.triggers.Add(entry);

		entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback.AddListener((data) => { OnPointerClick((PointerEventData)data); });
		trigger.triggers.Add(entry);
	}

    void OnPointerEnter(PointerEventData data)
    {
		Debug.Log("OnPointerEnter called.");
		if (isClickable == true)
        {
            Shape.settings.outlineColor = MOUSEOVER_OUTLINE_COLOR;
        }
    }

    void OnPointerExit(PointerEventData data)
    {
		Debug.Log("OnPointerExit called.");
		if (isClickable == true)
        {
	        Shape.settings.outlineColor = outLineColor;
        }
    }

    void OnPointerClick(PointerEventData data)
    {
		Debug.Log("OnPointerClick called.");
		if(!isClickable)
        {
			return;
        }
		
		// Toggles the green mark. Selecting widens the outline by 1.5×, and deselecting divides it
		// back, so a stroke of 4 becomes 6 and then returns to 4.
		if (OutLineColor == Color.green)
		{
			OutLineColor = INITIAL_SHAPE_OUTLINE_COLOR;
			Shape.settings.outlineSize /= 1.5f;
		}
		else
		{
			OutLineColor = Color.green;
			Shape.settings.outlineSize *= 1.5f;
		}
    }

    public void StopMovement()
    {
        movementDir = 0;
    }

    public void StartMovement(int aDir)
    {
        movementDir = aDir;
		// Sets the continue button's duration to 5 and reuses that value as the length of the red
		// outline pulse in OutlineSizeAnimation.
		AutoContinueButton autoBtn = itemButton.gameObject.GetComponent<AutoContinueButton>();
		autoBtn.Duration = 5;
        totalAnimationTime = autoBtn.Duration;
		autoBtn.stopAtLeftBorder = (movementDir == 1)  ? true : false;
    }

    public void InitializeShape(Vector2 pos, VIATItem item, int aMovementDir, bool aIsClickable,Action<int> aOnItemAction)
    {
		Canvas.ForceUpdateCanvases();

		// Resetting this to (1,1) makes Update's size comparison differ on its next call, which
		// forces the layout pass for any panel of another size.
		parentSize = Vector2.one;
        movementDir = aMovementDir;

        Shape.settings.shapeType = item.shapeType;

        Shape.settings.outlineColor = outLineColor; 
        Shape.settings.fillColor = item.fillColor;
        Shape.settings.fillColor2 = Color.white;

        Shape.settings.fillType = item.fillType;
        // Striped and checkerboard fills are tilted 45°; every other fill is set back to 0.
        if (item.fillType == FillType.Stripes || item.fillType == FillType.CheckerBoard)
        {
            Shape.settings.fillRotation = 45f;
        }
        else
        {
            Shape.settings.fillRotation=0f;
        }

        if (item.shapeType == ShapeType.Polygon)
        {
            Shape.settings.polygonPreset = PolygonPreset.Octagon;
        }
        if (item.fillType == FillType.Gradient)
        {
            Shape.settings.gradientAxis = GradientAxis.Vertical;
        }

		RT.SetPosition(pos);

        isTarget = item.isTarget;
        isClickable = aIsClickable;
        onItemAction = aOnItemAction;
	}

    // Update is called once per frame
    void Update()
    {
	    Vector2 parentRTSize = ParentRT.GetSize();
        if (parentSize != parentRTSize)
        {
            parentSize = parentRTSize;
            itemSize = new Vector2(parentSize.y / 6, parentSize.y / 6);
			parentPos = ParentRT.GetPosition();
            RT.SetSize(itemSize);
            if (Shape.settings.shapeType == ShapeType.Polygon)
            {
                Shape.settings.outlineSize = 0f;
            }
            else
            {
                Shape.settings.outlineSize = itemSize.y * OUTLINE_THICKNESS_PERCENT;
            }

			switch (Shape.settings.fillType)
			{
				case FillType.Grid:
					Shape.settings.lineSize = itemSize.y * GRID_LINE_PERCENT;
					Debug.Log("Grid lineSize set to " + Shape.settings.lineSize.ToString());
					break;
				case FillType.Stripes:
					Shape.settings.lineSize = itemSize.y * STRIPES_LINE_PERCENT;
					Debug.Log("Stripes lineSize set to " + Shape.settings.lineSize.ToString());
					break;
				case FillType.Gradient:
					Shape.settings.fillOffset = new Vector2(0, -itemSize.y / 3);
					break;
				default:
					break;
			}
			
			Shape.settings.gridSize = itemSize.y * PATTERN_SIZE_PERCENT;
	        Shape.settings.roundness = itemSize.y * ROUNDNESS_PERCENT;

			RectTransform itemButtonRT = itemButton.gameObject.GetComponent<RectTransform>();
			// Offsets the continue button one item width behind the direction of travel, e.g. x =
			// -100 for a 100-wide item moving right.
			itemButtonRT.SetPositionX(-1 * movementDir * itemSize.x);
        }

        if (movementDir != 0)
        {
	        Vector2 currentPos = RT.GetPosition();
	        // The step is a fixed distance per frame and is not scaled by elapsed time.
	        currentPos.x = currentPos.x + VIATDataSaver.instance.itemMoveDistancePerFrame * movementDir;

            // The border is reached on the right when x passes panel width minus item width minus
            // 3.5, and on the left when x drops below 0. After that the item can no longer be
            // clicked.
            if ((movementDir == 1 && currentPos.x > (parentSize.x - itemSize.x - 3.5f) ) || (movementDir == -1 && currentPos.x<0 ))
			{
				isClickable = false;
				
				if (onItemAction != null)
				{
                    // Fires only for a target still in the initial gray or a non-target marked
                    // green. Hover black is irrelevant here because hover writes only to the
                    // Shape, not to OutLineColor.
                    if((isTarget && OutLineColor == INITIAL_SHAPE_OUTLINE_COLOR) || (!isTarget && OutLineColor == Color.green))
					{
                        if (movementDir == 1)
                        {
                            // Pins the item inside the border (7 units from the right, or at 0)
                            // before reporting code 2 for a target or 1 for a non-target.
                            currentPos.x = parentSize.x - itemSize.x -7f;
                        }
                        else
                        {
							currentPos.x = 0f;
                        }

						if (isTarget)
						{
							onItemAction(2);
						}
						else
						{
                            onItemAction(1);
                        }


                        itemButton.gameObject.SetActive(true);
						// Red also stops this branch from firing again on later frames, because
						// the color check above no longer matches.
						OutLineColor = Color.red;
                        StartOutlineSizeAnimation();
                    }
				}
			}

			if(!isClickable)
			{
                // Once unclickable, the item is retired only after it fully leaves: past the panel
                // width on the right, or more than one item width below 0 on the left. Non-targets
                // report 4 first, then code 5 follows and the object deactivates.
                if ((movementDir == 1 && currentPos.x > ((parentSize.x))) || (movementDir == -1 && currentPos.x < -itemSize.x ))
                {
	                if (isTarget==false)
	                {
		                onItemAction(4);
	                }
	                onItemAction(5);
	                gameObject.SetActive(false);
                }
			}
			RT.SetPosition(currentPos);
        }

        // Runs every frame and does nothing while no pulse is active.
        OutlineSizeAnimation();
    }

    void StartOutlineSizeAnimation()
    {
	    // The pulse swings between the current outline and twice its size; a nonzero start value
	    // marks the pulse as active.
	    outlineSizeStart = Shape.settings.outlineSize;
        outlineSizeEnd = outlineSizeStart * 2f;
        currentOutLineSize = outlineSizeStart;
        currentAnimationTime = 0;
    }

    void OutlineSizeAnimation()
    {
        // A zero start means idle. This also covers polygons, whose outline is 0, so they never
        // pulse.
        if (outlineSizeStart == 0)
        {
            return;
        }
        currentAnimationTime += Time.deltaTime;

        // After totalAnimationTime seconds, the original size is restored and the start is cleared
        // to stop the pulse.
        if (currentAnimationTime / totalAnimationTime > 1f)
        {
            Shape.settings.outlineSize = outlineSizeStart;
            outlineSizeStart = 0;
            return;
        }

        // Triangle wave with eight half-cycles per second. At t=0.3, n=2.4, m is even and q=0.4;
        // at t=0.4, n=3.2, m is odd and q=1-0.2=0.8. The stroke grows for 1/8 s and shrinks for
        // the next 1/8 s.
        float n = currentAnimationTime * 8f;
        float m = Mathf.FloorToInt(n);
        float q = n - m;
        if (m % 2 != 0) q = 1 - q;

        Shape.settings.outlineSize = Mathf.Lerp(outlineSizeStart, outlineSizeEnd, q);
    }
}
