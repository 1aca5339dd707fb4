/*
 * Draws an interactive analog clock in a Unity UI. Each frame it sizes the hands from the clock
 * image and turns them to match the public hour and minute fields. Users can change the time by
 * dragging either hand or with the four buttons, but only while changeTime is on; each of these
 * paths may raise OnTimeChanged. Wrapping minutes and hours back into range happens only in the
 * per-frame update, so the fields can briefly hold raw values between an input and the next frame.
 * Optional feedback hands, a day-part label and a filled arc for a target time range are drawn
 * alongside.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using HAExtensionMethods;
using System.Globalization;

public class AnalogClockScript : MonoBehaviour
{
	public bool showAmPmText = true;
	/// <summary>
	/// Day-part labels, chosen by the hour bands in their names when overWriteAmPmText is empty.
	/// </summary>
	public 	string time0to5String   = "nachts";
	public 	string time6to8String   = "morgens";
	public 	string time9to11String  = "vormittags";
	public 	string time12to14String = "mittags";
	public 	string time15to18String = "nachmittags";
	public 	string time19to23String = "abends";

	public Text debugText1;
	public Text debugText2;

	[Range(0, 23)]
	public int hour;
	[Range(0, 59)]
	public int minute;
	
	public Image minuteHand;
	public Image hourHand;
	public Text amPmText;
	public string sCorrectRangeStart = "0:00";
	public string sCorrectRangeEnd = "2:00";

	[Range(0, 23)]
	public int hourFeedback;
	[Range(0, 59)]
	public int minuteFeedback;

	public Image minuteHandFeedback;
	public Image hourHandFeedback;
	public Image correctRangeIndicator;

	/// <summary>
	/// Pivots are in normalised rect coordinates and set the point each image turns around; Start
	/// applies them.
	/// </summary>
	Vector2 clockPivot = new Vector2(0.497f, 0.505f);
	Vector2 minuteHandPivot = new Vector2(0.052f, 0.511f);
	Vector2 hourHandPivot = new Vector2(0.51f, 0.068f);

	[SerializeField]
	bool changeTime;
	[SerializeField]
	int minuteButtonAdd = 1;
	[SerializeField]
	int hourButtonAdd = 1;

	/// <summary>
	/// Alpha 196 of 255 gives a slightly translucent dark grey.
	/// </summary>
	public Color amPmTextDefaultColor = new Color32(0x32, 0x32, 0x32, 196);
	public Color amPmTextWrongColor = ColorCalc.SetAlpha(GlobalConst.HACOLOR_RED, 0.75f);
	public bool showFeedbackHands;
	public string overWriteAmPmText;

	public Button minusMinuteButton;
	public Button plusMinuteButton;
	public Button minusHourButton;
	public Button plusHourButton;

	[HideInInspector]
	public Action OnTimeChanged;

	/// <summary>
	/// Uses a fixed date, so only hour and minute carry meaning; the setter drops seconds and the
	/// date.
	/// </summary>
	public DateTime dateTime
	{
		get
		{
			return new DateTime(2000, 1, 1, hour, minute, 0);
		}
		set
		{
			hour = value.Hour;
			minute = value.Minute;
		}
	}

	/// <summary>
	/// Falls back to the default colour when no label is assigned; the setter does nothing in that
	/// case.
	/// </summary>
	public Color amPmTextColor
	{
		get
		{
			if (amPmText)
			{
				return amPmText.color;
			}
			return amPmTextDefaultColor;
		}
		set
		{
			if (amPmText)
			{
				amPmText.color = value;
			}
		}
	}

	RectTransform clockImageRT;
	RectTransform minuteHandRT;
	RectTransform hourHandRT;
	RectTransform minuteHandFeedbackRT;
	RectTransform hourHandFeedbackRT;
	RectTransform amPmTextRT;
	RectTransform correctRangeIndicatorRT;
	Vector2 clockImageSpriteSize;
	Vector2 minuteHandSpriteSize;
	Vector2 hourHandSpriteSize;
	Canvas canvas;
	Image clockImage;


	// Use this for initialization
	void Start()
	{
		// Start stops early if the clock image or any of the four hands is missing, which leaves
		// the drag handlers and buttons unwired.
		canvas = GetComponentInParent<Canvas>();
		clockImage = GetComponent<Image>();
		if (clockImage == null || minuteHand == null || hourHand == null || minuteHandFeedback == null || hourHandFeedback == null)
		{
			return;
		}

		clockImageRT = clockImage.gameObject.GetComponent<RectTransform>();
		minuteHandRT = minuteHand.gameObject.GetComponent<RectTransform>();
		hourHandRT = hourHand.gameObject.GetComponent<RectTransform>();
		minuteHandFeedbackRT = minuteHandFeedback.gameObject.GetComponent<RectTransform>();
		hourHandFeedbackRT = hourHandFeedback.gameObject.GetComponent<RectTransform>();
		amPmTextRT = amPmText.gameObject.GetComponent<RectTransform>();

		clockImageRT.pivot = clockPivot;
		minuteHandRT.pivot = minuteHandPivot;
		hourHandRT.pivot = hourHandPivot;
		minuteHandFeedbackRT.pivot = minuteHandPivot;
		hourHandFeedbackRT.pivot = hourHandPivot;

		// Sprite pixel sizes are kept so the hands can later be scaled without distorting their
		// aspect ratio.
		clockImageSpriteSize = new Vector2(clockImage.sprite.rect.width, clockImage.sprite.rect.height);
		minuteHandSpriteSize = new Vector2(minuteHand.sprite.rect.width, minuteHand.sprite.rect.height);
		hourHandSpriteSize = new Vector2(hourHand.sprite.rect.width, hourHand.sprite.rect.height);

		correctRangeIndicatorRT = correctRangeIndicator.gameObject.GetComponent<RectTransform>();

		//Set up drag&drop events for hands:
		{
			// Reuses an existing EventTrigger so the new entries are added to any that are already
			// on the hand.
			EventTrigger trigger = minuteHand.gameObject.GetComponent<EventTrigger>();
			if (trigger == null)
			{
				trigger = minuteHand.gameObject.AddComponent<EventTrigger>();
			}

			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerEnter;
			entry.callback.AddListener((data) => { OnHandPointerEnter((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerExit;
			entry.callback.AddListener((data) => { OnHandPointerExit((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.BeginDrag;
			entry.callback.AddListener((data) => { OnMinuteHandBeginDrag((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.Drag;
			entry.callback.AddListener((data) => { OnMinuteHandDrag((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.EndDrag;
			entry.callback.AddListener((data) => { OnMinuteHandEndDrag((PointerEventData)data); });
			trigger.triggers.Add(entry);
		}
		{
			EventTrigger trigger = hourHand.gameObject.GetComponent<EventTrigger>();
			if (trigger == null)
			{
				trigger = hourHand.gameObject.AddComponent<EventTrigger>();
			}

			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerEnter;
			entry.callback.AddListener((data) => { OnHandPointerEnter((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerExit;
			entry.callback.AddListener((data) => { OnHandPointerExit((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.BeginDrag;
			entry.callback.AddListener((data) => { OnHourHandBeginDrag((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.Drag;
			entry.callback.AddListener((data) => { OnHourHandDrag((PointerEventData)data); });
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.EndDrag;
			entry.callback.AddListener((data) => { OnHourHandEndDrag((PointerEventData)data); });
			trigger.triggers.Add(entry);
		}

		// RemoveAllListeners clears listeners added from script before rebinding, so each button
		// calls exactly one step method.
		minusMinuteButton.onClick.RemoveAllListeners();
		minusMinuteButton.onClick.AddListener(SubMinutes);
		plusMinuteButton.onClick.RemoveAllListeners();
		plusMinuteButton.onClick.AddListener(AddMinutes);
		minusHourButton.onClick.RemoveAllListeners();
		minusHourButton.onClick.AddListener(SubHours);
		plusHourButton.onClick.RemoveAllListeners();
		plusHourButton.onClick.AddListener(AddHours);

		// Applies the serialized flag so the buttons start out shown or hidden to match it.
		SetChangeTime(changeTime);
	}

	public void OnHandPointerEnter(PointerEventData data)
	{
		// Only the first hovered hand is highlighted; while one is held in draggedHandImage,
		// entering another hand has no effect.
		if (!changeTime || draggedHandImage)
		{
			return;
		}

		draggedHandImage = data.pointerEnter.gameObject.GetComponent<Image>();
		if (draggedHandImage == null)
		{
			return;
		}
		draggedHandImage.color = GlobalConst.HACOLOR_GOLD;
	}

	public void OnHandPointerExit(PointerEventData data)
	{
		// Leaving a hand during a drag keeps the highlight; the matching EndDrag handler resets it
		// instead.
		if (!changeTime || isDragging)
		{
			return;
		}

		if (draggedHandImage)
		{
			draggedHandImage.color = Color.gray;
			draggedHandImage = null;
		}
	}

	bool isDragging = false;
	Image draggedHandImage = null;
	int beginDragHour;
	int beginDragMinute;

	public void OnMinuteHandBeginDrag(PointerEventData data)
	{
		if (!changeTime)
		{
			return;
		}

		isDragging = true;
		// The start value is remembered so EndDrag can skip OnTimeChanged when the minute is
		// unchanged.
		beginDragMinute = minute;
		Debug.Log("OnMinuteHandBeginDrag");
	}
	public void OnMinuteHandDrag(PointerEventData data)
	{
		if (!changeTime)
		{
			return;
		}

		Vector2 crPos = clockImageRT.GlobalPivotPos();
		Vector2 mPos = canvas.LocalMousePos();
		Vector2 dist = mPos - crPos;
		if (debugText1)
		{
			debugText1.text = string.Format("distX: {0}   distY: {1}", dist.x, dist.y);
		}

		// Vector2.Angle gives an unsigned 0–180 degrees from the 3 o'clock direction; flipping the
		// sign below the centre gives a counterclockwise angle in -180..180.
		float angle = Vector2.Angle(new Vector2(1, 0), dist);
		if (dist.y < 0)
		{
			angle *= -1;
		}
		if (debugText2)
		{
			debugText2.text = string.Format("angle: {0}", angle);
		}
		// Turns this into clockwise degrees from 12 o'clock: pointer up gives 0, right gives 90,
		// down gives 180 and left gives 270, so minute = floor(angle/6) maps these to 0, 15, 30
		// and 45.
		angle = -angle + 90;
		if (angle < 0)
		{
			angle += 360;
		}
		if (debugText2)
		{
			debugText2.text += string.Format("\ntime angle: {0}", angle);
		}
		minute = Mathf.FloorToInt(angle / 6);

		if (minute > 59)
		{
			minute -= 60;
		}

		// lastMinute holds the value from the previous frame's update. Crossing 12 clockwise, for
		// example from 58 to 2, adds an hour, and crossing it backwards subtracts one.
		if (lastMinute > 45 && minute < 15)
		{
			hour++;
		}
		if (lastMinute < 15 && minute > 45)
		{
			hour--;
		}
	}
	public void OnMinuteHandEndDrag(PointerEventData data)
	{
		if (!changeTime)
		{
			return;
		}

		isDragging = false;
		// For a minute drag only the minute is compared, so a drag that ends on its starting
		// minute does not fire the callback, even if the hour moved.
		if (OnTimeChanged != null && beginDragMinute != minute)
		{
			OnTimeChanged();
		}
		if (draggedHandImage)
		{
			draggedHandImage.color = Color.gray;
			draggedHandImage = null;
		}
		Debug.Log("OnMinuteHandEndDrag");
	}

	public void OnHourHandBeginDrag(PointerEventData data)
	{
		if (!changeTime)
		{
			return;
		}

		isDragging = true;
		beginDragHour = hour;
		Debug.Log("OnHourHandBeginDrag");
	}
	public void OnHourHandDrag(PointerEventData data)
	{
		if (!changeTime)
		{
			return;
		}

		Vector2 crPos = clockImageRT.GlobalPivotPos();
		Vector2 mPos = canvas.LocalMousePos();
		Vector2 dist = mPos - crPos;
		if (debugText1)
		{
			debugText1.text = string.Format("distX: {0}   distY: {1}", dist.x, dist.y);
		}

		float angle = Vector2.Angle(new Vector2(1, 0), dist);
		if (dist.y < 0)
		{
			angle *= -1;
		}
		// Subtracting 90 and then negating is the same clockwise-from-12 conversion that the
		// minute hand uses.
		angle -= 90;

		if (debugText2)
		{
			debugText2.text = string.Format("angle: {0}", angle);
		}
		angle = -angle;
		if (angle < 0)
		{
			angle += 360;
		}
		if (debugText2)
		{
			debugText2.text += string.Format("\ntime angle: {0}", angle);
		}
		// The hand angle gives both values. For example, 45 degrees gives hour 1, and the leftover
		// (1.5 - 1) * 60 gives minute 30, so the time is 1:30.
		hour = Mathf.FloorToInt(angle / 30);
		float minteFract = (angle / 30 - hour) * 60;
		minute = Mathf.FloorToInt(minteFract);

		// The angle gives only 0–11, so a jump of 11 to 21 hours from the last frame is read as
		// crossing 12 and adds 12. For example, last 11 and new 0 gives 12, and last 14 and new 2
		// gives 14. A jump from 23 to 0 (difference 23) is left as 0. Results above 23 are wrapped
		// in the next update.
		int dif = Mathf.Abs(hour - lastHour);
		if (dif > 10 && dif < 22)
		{
			hour += 12;
		}
	}
	public void OnHourHandEndDrag(PointerEventData data)
	{
		if (!changeTime)
		{
			return;
		}

		isDragging = false;
		if (OnTimeChanged != null && beginDragHour != hour)
		{
			OnTimeChanged();
		}
		if (draggedHandImage)
		{
			draggedHandImage.color = Color.gray;
			draggedHandImage = null;
		}
		Debug.Log("OnHourHandEndDrag");
	}

	float lastClockWidth;
	float lastClockHeight;

	void RecalculateHandSizeAndPosition()
	{
		// Resizing runs only when the clock rect size changes; the zero start values make the
		// first non-zero size trigger it.
		if (lastClockWidth == clockImageRT.rect.width && lastClockHeight == clockImageRT.rect.height)
		{
			return;
		}
		lastClockWidth = clockImageRT.rect.width;
		lastClockHeight = clockImageRT.rect.height;

		minuteHandRT.localPosition = Vector3.zero;
		hourHandRT.localPosition = Vector3.zero;
		minuteHandFeedbackRT.localPosition = Vector3.zero;
		hourHandFeedbackRT.localPosition = Vector3.zero;

		// Every size comes from the shorter side. For example, minDim 400 gives a minute hand 164
		// wide, an hour hand 120 tall, a range arc of 316, a font size of 35, and the label 61.6
		// below the centre.
		float minDim = Mathf.Min(clockImageRT.rect.width, clockImageRT.rect.height);

		float minuteHandWidth = minDim * 0.41f;
		// The minute hand's length is set by its width and the hour hand's by its height, which
		// matches their pivots on the left edge and the bottom edge.
		float minuteHandHeight = minuteHandWidth * minuteHandSpriteSize.y / minuteHandSpriteSize.x;
		minuteHandRT.sizeDelta = new Vector2(minuteHandWidth, minuteHandHeight);
		minuteHandFeedbackRT.sizeDelta = minuteHandRT.sizeDelta;

		float hourHandHeight = minDim * 0.3f;
		float hourHandWidth = hourHandHeight * hourHandSpriteSize.x / hourHandSpriteSize.y;
		hourHandRT.sizeDelta = new Vector2(hourHandWidth, hourHandHeight);
		hourHandFeedbackRT.sizeDelta = hourHandRT.sizeDelta;

		correctRangeIndicatorRT.sizeDelta = new Vector2(minDim, minDim)*0.79f;

		int amPmFontSize = Mathf.RoundToInt(minDim * 0.088f);
		amPmText.resizeTextMaxSize = amPmFontSize;
		amPmTextRT.sizeDelta = new Vector2(minDim * 0.5f, amPmFontSize * 3);
		amPmTextRT.localPosition = new Vector3(0, -minDim * 0.154f, 0);
	}

	/// <summary>
	/// Start values of -1 cannot match a real time, so the first update always applies the
	/// rotation.
	/// </summary>
	int lastHour = -1;
	int lastMinute = -1;
	int lastHourFeedback = -1;
	int lastMinuteFeedback = -1;
	DateTime lastCorrectRangeStart = DateTime.MinValue;
	DateTime lastCorrectRangeEnd = DateTime.MinValue;

	void RecalculateHandRotation()
	{
		// Normalises in order: minutes first, carrying into hours, then hours into 0..23. For
		// example, 0:60 becomes 1:00, and hour -1 becomes 23.
		while (minute < 0)
		{
			minute += 60;
			hour--;
		}
		while (minute > 59)
		{
			minute -= 60;
			hour++;
		}
		while (hour < 0)
		{
			hour += 24;
		}
		while (hour > 23)
		{
			hour -= 24;
		}

		DateTime rangeStartTime;
		DateTime rangeEndTime;
		try
		{
			// The range strings are parsed with the locale's date format on every frame, before
			// the cache check, so edits to them are noticed. Any exception sets both ends to
			// MinValue, which hides the arc.
			DateTimeFormatInfo dtfi = new CultureInfo(TextParser.Instance.SceneTextPoolLocale).DateTimeFormat;
			rangeStartTime = new HourMinute(dtfi, sCorrectRangeStart).dateTime;
			rangeEndTime = new HourMinute(dtfi, sCorrectRangeEnd).dateTime;
		}
		catch
		{
			rangeStartTime = DateTime.MinValue;
			rangeEndTime = DateTime.MinValue;
		}

		// Nothing is redrawn unless the time, the feedback time or the parsed range differs from
		// the last applied values.
		if (lastHour == hour && lastMinute == minute && lastHourFeedback == hourFeedback && lastMinuteFeedback == minuteFeedback && rangeStartTime == lastCorrectRangeStart && rangeEndTime == lastCorrectRangeEnd)
		{
			return;
		}
		lastHour = hour;
		lastMinute = minute;
		lastHourFeedback = hourFeedback;
		lastMinuteFeedback = minuteFeedback;
		lastCorrectRangeStart = rangeStartTime;
		lastCorrectRangeEnd = rangeEndTime;

		// The minute sprite lies along +x, so adding 90 puts minute 0 at 12 o'clock. The hour hand
		// points up and moves 30 degrees per hour plus half a degree per minute, so 3:30 gives
		// -105 degrees.
		float minRot = 90 - 6f * minute;
		float hourRot = -30f * hour - minute / 2f;
		minuteHandRT.localRotation = Quaternion.Euler(0, 0, minRot);
		hourHandRT.localRotation = Quaternion.Euler(0, 0, hourRot);
		minuteHandFeedback.gameObject.SetActive(showFeedbackHands);
		hourHandFeedback.gameObject.SetActive(showFeedbackHands);
		if (showFeedbackHands)
		{
			minRot = 90 - 6f * minuteFeedback;
			hourRot = -30f * hourFeedback - minuteFeedback / 2f;
			minuteHandFeedbackRT.localRotation = Quaternion.Euler(0, 0, minRot);
			hourHandFeedbackRT.localRotation = Quaternion.Euler(0, 0, hourRot);
		}

		amPmText.gameObject.SetActive(showAmPmText);
		if (showAmPmText)
		{
			if (!string.IsNullOrEmpty(overWriteAmPmText))
			{
				amPmText.text = overWriteAmPmText;
			}
			else
			{
				// The hour has already been normalised to 0..23, so default covers 19 to 23.
				switch (hour)
				{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
					amPmText.text = time0to5String;
					break;
				case 6:
				case 7:
				case 8:
					amPmText.text = time6to8String;
					break;
				case 9:
				case 10:
				case 11:
					amPmText.text = time9to11String;
					break;
				case 12:
				case 13:
				case 14:
					amPmText.text = time12to14String;
					break;
				case 15:
				case 16:
				case 17:
				case 18:
					amPmText.text = time15to18String;
					break;
				default:
					amPmText.text = time19to23String;
					break;
				}
			}
		}
		// Equal start and end times, including the MinValue pair from a failed parse, hide the
		// arc.
		correctRangeIndicator.gameObject.SetActive(rangeStartTime != rangeEndTime);
		if (correctRangeIndicator.gameObject.activeInHierarchy)
		{
			DateTime a = rangeStartTime;
			DateTime b = rangeEndTime;
			// A range that crosses midnight moves its start back a day. For example, 23:00 to 1:00
			// becomes 2 hours.
			if (a > b)
			{
				a = a.AddDays(-1);
			}
			// The arc covers a 12-hour dial, so spans over 12 hours lose 12: 14 hours is drawn as
			// 2. A 0:00–2:00 range gives fillAmount 2/12.
			float dif = (float)(b - a).TotalHours;
			if (dif > 12)
			{
				dif -= 12;
			}
			correctRangeIndicator.fillAmount = dif / 12;

			int startMinuteOfDay = a.Hour * 60 + a.Minute;
			// Half a degree per minute clockwise from 12 o'clock, so a start of 0:00 gives 360 and
			// 3:00 gives 270.
			correctRangeIndicatorRT.localEulerAngles = new Vector3(0, 0, 360 - startMinuteOfDay * 360f / 720);
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Resizing runs before rotation, and both run every frame. Either one returns early when
		// its inputs have not changed.
		RecalculateHandSizeAndPosition();
		RecalculateHandRotation();
	}

	public void AddMinutes()
	{
		// The callback fires with the value before it is wrapped. For example, 0:59 plus 1 is
		// briefly 0:60 and becomes 1:00 in the next Update.
		minute += minuteButtonAdd;
		if (OnTimeChanged != null) { OnTimeChanged(); }
	}
	public void SubMinutes()
	{
		minute -= minuteButtonAdd;
		if (OnTimeChanged != null) { OnTimeChanged(); }
	}

	public void AddHours()
	{
		hour += hourButtonAdd;
		if (OnTimeChanged != null) { OnTimeChanged(); }
	}
	public void SubHours()
	{
		hour -= hourButtonAdd;
		if (OnTimeChanged != null) { OnTimeChanged(); }
	}

	public void SetChangeTime(bool newValue)
	{
		// Only the buttons are hidden here; the drag and hover handlers read changeTime
		// themselves.
		changeTime = newValue;
		minusMinuteButton.gameObject.SetActive(changeTime);
		plusMinuteButton.gameObject.SetActive(changeTime);
		minusHourButton.gameObject.SetActive(changeTime);
		plusHourButton.gameObject.SetActive(changeTime);
	}
}
