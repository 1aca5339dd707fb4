/*
 * Runs a test scene that loads calendar texts from the text module, parses each one and logs
 * strings that still contain braces, then shows the last parsed calendar on a scrollable panel.
 * Awake sets the thread culture from the system locale before Start reads any text. Month
 * calendars are drawn once and later only have their fonts resized; week calendars are fully
 * redrawn in FixedUpdate whenever the panel height changes. The plus and minus buttons change the
 * panel size, and that change is what causes the redraw or font update.
 */
using System;
using System.Globalization;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Collections.Generic;

public class TIMETestSceneScript : MonoBehaviour
{

    [SerializeField]
    private RectTransform calendarPanel;

    [SerializeField]
    private GameObject calendarView = null;

    [SerializeField]
    private Scrollbar verScrollbar;

    [SerializeField]
    private Scrollbar horScrollbar;

    private TimeItCalendar.Calendar currentCal = null;
    /// <summary>
    /// Text list from DrawMonthCalendar; it stays null for week calendars and when the month
    /// drawing returns null.
    /// </summary>
    private List<Text> calendarTexts = null;
    /// <summary>
    /// Height at the last redraw; resetting it to 0 makes the next FixedUpdate draw at least once.
    /// </summary>
    private float lastCalendarPanelHeight;

    void Awake()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo(GlobalConst.GetSystemUnityLocale());
        Debug.Log("CurrentThread.CurrentCulture: " + Thread.CurrentThread.CurrentCulture.Name);
    }

    void Start()
    {
        Debug.Log(string.Format("SystemInfo deviceName: {0}\noperatingSystem: {3}\nsystemMemorySize {4}\ngraphicsMemorySize: {1}\nmaxTextureSize: {2}",SystemInfo.deviceName, SystemInfo.graphicsMemorySize, SystemInfo.maxTextureSize, SystemInfo.operatingSystem,SystemInfo.systemMemorySize));
        TextParser.Instance.InitalizeScene("TIME", true, TextParser.TTSButtonKind.Visible);

        calendarView.SetActive(true);
        ReadJsonCalendar();
    }

    void ReadJsonCalendar()
    {
        string key = "WeekCalendars"; //MonthCalendars, WeekCalendars
        TimeItCalendar.CalType calType = TimeItCalendar.CalType.weekly; // monthly, weekly
        string[] calKeys = TextParser.Instance.GetValueModule("TIMETrainingScene", key,"TIME").Split(';');
        foreach (string calKey in calKeys)
        {
            string value = TextParser.Instance.GetValueModule("TIMETrainingScene", calKey, "TIME");

            // Each key overwrites currentCal, so only the last calendar in the list is shown; the
            // earlier ones are only checked.
            currentCal = new TimeItCalendar.Calendar(value,calType,"de-DE");

            CheckForMissedMarker(currentCal.headline);
            foreach (TimeItCalendar.CalEntry entry in currentCal.calEntries)
            {
                CheckForMissedMarker(entry.entryName);
            }
            foreach (TimeItCalendar.CalQuestion question in currentCal.calQuestions)
            {
                CheckForMissedMarker(question.q);
                foreach (string s in question.answers)
                {
                    CheckForMissedMarker(s);
                }
            }
        }
        calendarPanel.gameObject.SetActive(true);

        // The week calendar is not drawn here; FixedUpdate draws it once the stored height no
        // longer matches the panel.
        if (calType == TimeItCalendar.CalType.weekly)
        {
            calendarPanel.SetSize(new Vector2(1080f, 1600f), CoordinateSystem.IgnoreAnchorsAndPivot);
            calendarPanel.SetPosition(new Vector2(540f, -800f), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
        else
        {
            calendarPanel.SetSize(new Vector2(1600f, 900f), CoordinateSystem.IgnoreAnchorsAndPivot);
            calendarPanel.SetPosition(new Vector2(800f, -450f), CoordinateSystem.IgnoreAnchorsAndPivot);
            calendarTexts = CalendarDrawerScript.DrawMonthCalendar(currentCal, calendarPanel.gameObject);
        }

        lastCalendarPanelHeight = 0f;
        StartCoroutine(ResetScrollbars());
    }

    void CheckForMissedMarker(string s)
    {
        // Any '{' or '}' left in a headline, entry, question or answer is logged as an error.
        if(s.IndexOf('{') > -1 || s.IndexOf('}') > -1)
        {
            Debug.LogError("ERROR at calender, missed marker:" + s);
        }
    }

    public void OnPlusButtonClicked()
    {
        // Grows the panel by 10 percent, for example from 1600 to 1760 high, which FixedUpdate
        // then picks up.
        calendarPanel.SetSize(calendarPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) * 1.1f, CoordinateSystem.IgnoreAnchorsAndPivot);
    }
    public void OnMinusButtonClicked()
    {
        calendarPanel.SetSize(calendarPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) / 1.1f, CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    IEnumerator ResetScrollbars()
    {
        // Waits until the end of the frame before setting both scrollbars.
        yield return new WaitForEndOfFrame();
        verScrollbar.value = 1;
        horScrollbar.value = 0;
    }

    void FixedUpdate()
    {
        // For a month calendar this only runs when DrawMonthCalendar returned a list.
        if (currentCal != null && (calendarTexts != null || currentCal.calType == TimeItCalendar.CalType.weekly) && lastCalendarPanelHeight != calendarPanel.rect.height)
        {
            lastCalendarPanelHeight = calendarPanel.rect.height;

            if(currentCal.calType == TimeItCalendar.CalType.weekly)
            {
                CalendarDrawerScript.DrawWeekCalendar(currentCal, calendarPanel.gameObject);
            }
            else
            {
                for (int i = 0; i < calendarTexts.Count; i++)
                {
                    int newFontHeight = 0;
                    //headline
                    if(i == 0)
                    {
                        // Text 0 is always the headline, so it gets height / 25, and every other
                        // text gets height / 50; at a height of 900 that gives 36 and 18.
                        newFontHeight = Mathf.RoundToInt(lastCalendarPanelHeight / 25);
                    }
                    else
                    {
                        newFontHeight = Mathf.RoundToInt(lastCalendarPanelHeight / 50);
                    }

                    calendarTexts[i].fontSize = newFontHeight;
                    calendarTexts[i].resizeTextMaxSize = newFontHeight;
                }
            }
        }
    }
}
