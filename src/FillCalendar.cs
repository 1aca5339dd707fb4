using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;

/// <summary>
/// To be placed on the visual calendar Panel
/// It takes care of populating the calender tiling, clicks, sort dates etc
/// </summary>
public class FillCalendar : MonoBehaviour {

    public UnityEngine.UI.Text currentMonthText;
    public GameObject calendarMainPanel;
    public GameObject prevMonthButton;
    public GameObject nextMonthButton;
    public Font calendarFont;

    private string difficultyLabel;
    private string taskLabel;
    private string stepLabel;
    private string sNumResults;
    private string[] resultBarNames;
    private List<string> trainNames;

    private List<Calendar_Result> calendarResults = new List<Calendar_Result>();

    //formats for the localized calendar
    private string calendarDatePattern;
    private System.Globalization.DateTimeFormatInfo dateTimeFormatInfo;

    //the currently displayed expanded information panel
    private GameObject detailPanel;

    /// <summary>
    /// at the given date, if there is no result -> null
    /// otherwise it returns the results of that day
    /// </summary>
    private Calendar_Result GetDayResult(System.DateTime aDay)
	{
        // Linear scan over all grouped days; each result added through FillCalendarResults costs
        // one full pass.
        foreach (Calendar_Result result in calendarResults)
        {
            // Compares against the date part only, so any time of day on the same calendar day
            // finds the same entry.
            if (result.resultDay == aDay.Date)
            {
                return result;
            }
        }
        return null;
	}


    //when calendar is clicked on a training and some information is show, you can move to the detail info
    public System.Action<Session_Result_Overview> OnCalendarDetailClicked;

    //the month currently displayed
    private System.DateTime currentMonth = System.DateTime.MinValue;

    private int dayFramePix = 1;
    private int numWeeks = 6;
    private int numDays = 7;

    private int maxNumRects = 4; // max number of training squares inside the day panel

    public void FillCalendarResults(List<Session_Result_Overview> allResults, System.DateTime? monthToShow = null)
    {
        // Regrouping starts from scratch, so calling this again replaces rather than merges
        // earlier results.
        calendarResults.Clear();

        //group the results by day
        foreach (Session_Result_Overview theResult in allResults)
        {
            Calendar_Result dayResult = GetDayResult(theResult.StartDT);
            if (dayResult == null)
            {
                // The entry is keyed by the session start, so a session crossing midnight is
                // listed only on the day it began.
                dayResult = new Calendar_Result(theResult.StartDT);
                calendarResults.Add(dayResult);
            }
            dayResult.AddResult(theResult);
        }

        // Without a month the previous one is kept, or today's month is used on the first draw.
        if (monthToShow.HasValue)
        {
            currentMonth = monthToShow.Value;
        }

        difficultyLabel = TextParser.Instance.GetValue("DifficultyLabel");
        taskLabel = TextParser.Instance.GetValue("DifficultyTask");
        stepLabel = TextParser.Instance.GetValue("StepLabel");
        sNumResults = TextParser.Instance.GetValue("NumResults");
        resultBarNames = TextParser.Instance.GetValueArraySplit("Results Bar Names", ';', -1);
        trainNames = TextParser.Instance.ShortModuleNamesList;

        // Labels are loaded before drawing because the tooltip handlers read them later.
        InitializeCurrentMonth();

    }

    //the actual drawing of the calendar
    void InitializeCurrentMonth()
    {
        // MinValue marks "no month chosen yet".
        if (currentMonth == System.DateTime.MinValue)
        {
            currentMonth = System.DateTime.Now.Date;
        }

        //weekday plus the localized short date without the year
        dateTimeFormatInfo = new System.Globalization.CultureInfo(GlobalConst.GetSystemUnityLocale(), false).DateTimeFormat;
        calendarDatePattern = "ddd, " + dateTimeFormatInfo.ShortDatePattern;
        // Assumes the short date pattern contains a 'y'; IndexOf would return -1 otherwise and
        // Remove would throw.
        int yearStart = calendarDatePattern.IndexOf("y");
        int yearEnd = calendarDatePattern.LastIndexOf("y");
        // Removes everything from the first to the last 'y', so "d/M/yyyy" becomes "d/M/" and the
        // trailing separator is dropped next.
        calendarDatePattern = calendarDatePattern.Remove(yearStart, yearEnd - yearStart + 1);
        char lastChar = calendarDatePattern[calendarDatePattern.Length - 1];
        // Only '/' and '-' are trimmed; a pattern ending in '.' keeps its separator.
        if (lastChar == '/' || lastChar == '-')
        {
            calendarDatePattern = calendarDatePattern.Remove(calendarDatePattern.Length - 1);
        }

        //no results at all are in that user result file
        if (calendarResults.Count == 0) { return; }

        //sets the button interactable only if there is a result at all
        prevMonthButton.SetActive(calendarResults[0].resultDay < currentMonth.AddDays(-currentMonth.Day+1));
        // Compares with the last day of the month at midnight; a result on that day has a time of
        // day after midnight and also enables the button.
        nextMonthButton.SetActive(calendarResults[calendarResults.Count - 1].resultDay > currentMonth.AddDays(DateTime.DaysInMonth(currentMonth.Year, currentMonth.Month) - currentMonth.Day));


        currentMonthText.text = currentMonth.ToString(dateTimeFormatInfo.YearMonthPattern,System.Globalization.CultureInfo.CreateSpecificCulture(GlobalConst.GetSystemUnityLocale()));

        DayOfWeek firstDayOfWeek = dateTimeFormatInfo.FirstDayOfWeek;

        System.DateTime beginingOfMonth = new System.DateTime(currentMonth.Year, currentMonth.Month, 1);

        //move back to the first day of the week
        DayOfWeek beginingOfMonthDayOfWeek = beginingOfMonth.DayOfWeek;
        // Example: the 1st is a Wednesday (3) and weeks start on Monday (1), so it moves back 2
        // days to Monday.
        beginingOfMonth = beginingOfMonth.AddDays((-(int)beginingOfMonthDayOfWeek) + (int)firstDayOfWeek);

        //negative value?? Already a new month, substract one week
        if ((int)beginingOfMonthDayOfWeek < (int)firstDayOfWeek)
        {
            beginingOfMonth = beginingOfMonth.AddDays(-7);
        }


        // code to remove all kids of main panel then destroys the gameobject to not miss memorty management
        foreach (Transform child in calendarMainPanel.transform)
        {
            // Destroy is deferred to the end of the frame, so the old tiles still exist while the
            // new ones are added.
            Destroy(child.gameObject);
        }


        //at plugin startup, the calendar is willing to draw itself even if the calendarMainPanel RectTransform is not ready
        RectTransform calendarMainPanelRT = calendarMainPanel.GetComponent<RectTransform>();

        //i'm not considereing all that margins dude
        float colWidth = calendarMainPanelRT.rect.width - dayFramePix * (numDays + 3);
        // Height allows three frame pixels per week plus one.
        float colHeight = calendarMainPanelRT.rect.height - dayFramePix * (3 * numWeeks + 1);

        Vector2 dayDelta = new Vector2(colWidth / numDays, colHeight / numWeeks);

        VerticalLayoutGroup vertical = calendarMainPanel.GetComponent<VerticalLayoutGroup>();

        //padding between elements can be used like a margin between the border of day panels
        RectOffset margin = new RectOffset(dayFramePix, dayFramePix, dayFramePix, dayFramePix); // Adjust as needed
        vertical.padding = margin;
        vertical.spacing = 0;

        for (int week = 0; week < numWeeks; week++)
        {
            GameObject goWeekTag = new GameObject("Panel Week " + week);
            RectTransform rtWeek = goWeekTag.AddComponent<RectTransform>();
            rtWeek.SetParent(calendarMainPanel.transform, false);


            Image imgWeek = goWeekTag.AddComponent<Image>();
            imgWeek.type = Image.Type.Tiled;
            imgWeek.color = new Color(1, 1, 1, 0);

            // Add HorizontalLayoutGroup for horizontal centering
            HorizontalLayoutGroup horizontalLayoutGroup = goWeekTag.AddComponent<HorizontalLayoutGroup>();
            horizontalLayoutGroup.padding = margin;
            horizontalLayoutGroup.spacing = dayFramePix;

            for (int day = 0; day < numDays; day++)
            {
                GameObject goDayTag = new GameObject("Panel Day " + day);
                RectTransform rtDay = goDayTag.AddComponent<RectTransform>();
                rtDay.SetParent(rtWeek, false);

                Image imgDay = goDayTag.AddComponent<Image>();

                //i was using the _result columns (which are backgrounds) instead of a simple image :)))
                imgDay.sprite = TextParser.Instance.headAppBgElements;
                imgDay.type = Image.Type.Tiled;

                // Today's tile gets a light grey tint.
                if (beginingOfMonth == System.DateTime.Now.Date)
                {
                    imgDay.color = new Color(0.9f,0.9f,0.9f, 1);    
                }
                else
                {
                    imgDay.color = new Color(1, 1, 1, 1);
                }



                //TEXT LABEL with the day of the month

                GameObject goDayText = new GameObject("Day Text" + day);
                RectTransform rtText = goDayText.AddComponent<RectTransform>();
                rtText.SetParent(rtDay, false);
                // dayDelta is the space each tile gets; the text rect is that minus a 6 pixel
                // inset.
                rtText.sizeDelta = dayDelta - new Vector2(6, 6);
                rtText.localPosition = rtText.localPosition + new Vector3(4, 0, 0);

                UnityEngine.UI.Text txtDay = goDayText.AddComponent<Text>();
                txtDay.font = calendarFont;
                txtDay.color = Color.black;


                txtDay.text = beginingOfMonth.ToString(calendarDatePattern, System.Globalization.CultureInfo.CreateSpecificCulture(GlobalConst.GetSystemUnityLocale()));

                //TRAINING RECTS
                //now let's do the squared buttons representing the single training results (up to 4)
                
                float ratio = 2;
                // Fits maxNumRects squares and their gaps across the text width, e.g. width 100
                // gives (100 - 2*5)/4 = 22.5.
                float trainSize = (rtText.sizeDelta.x - ratio * (maxNumRects + 1)) / maxNumRects;

                //so we have a squared tiled button with the train type and we can hover to show some information and click to move on the Practical result
                Vector2 posTrainSize = new Vector2(trainSize, trainSize);

                //display something only if "this calendar date" is in the calendar
                Calendar_Result theResults = GetDayResult(beginingOfMonth);
                    
                if (theResults != null)
                {
                    List<List<Session_Result_Overview>> listTrainData = new List<List<Session_Result_Overview>>();

                    // Walks module indices 0 to 18 and keeps at most maxNumRects non-empty groups,
                    // so later modules on a busy day are not shown.
                    for (int i = 0; i < 19; i++)
                    {
                        //take all the results for that day matching the training module
                        List<Session_Result_Overview> sublist = theResults.GetSubset((GlobalConst.HA_TrainModule)i);
                        if (sublist.Count > 0)
                            listTrainData.Add(sublist);

                        if (listTrainData.Count == maxNumRects) break;
                    }
                    // Squares are ordered by the first session of each module, so every group must
                    // be non-empty, which the Count check above guarantees.
                    listTrainData.Sort((x, y) => x[0].StartDT.CompareTo(y[0].StartDT));

                    for (int trainRect = 0; trainRect < listTrainData.Count; trainRect++)
                    {
                        //
                        //CREATE TRAIN SQUARE and place it correctly refering to its father training
                        //
                        GameObject goTrainTag = new GameObject("Training " + trainRect);

                        RectTransform trainPanelRT = goTrainTag.AddComponent<RectTransform>();
                        trainPanelRT.SetParent(rtDay, false);
                        trainPanelRT.sizeDelta = posTrainSize;
                        // Offsets from the tile centre so that, with four squares, index 0 sits at
                        // -1.5 sizes and the row spans the middle.
                        trainPanelRT.localPosition = trainPanelRT.localPosition + new Vector3(trainRect*(trainSize+ratio) - trainSize * 1.5f - ratio, -rtText.sizeDelta.y/8, 0);

                        Image imgTrainHolder = goTrainTag.AddComponent<Image>();
                        imgTrainHolder.color = GlobalConst.HA_TrainModuleColor[(int)listTrainData[trainRect][0].TrainModule];

                        //
                        //TRAIN SQUARE EVENTS
                        //
                        EventTrigger squareEvent = goTrainTag.AddComponent<EventTrigger>();
                        squareEvent.triggers.Clear();

                        EventTrigger.Entry pointerHoverEvent = new EventTrigger.Entry();
                        pointerHoverEvent.eventID = EventTriggerType.PointerEnter;
                        //so the passed value will be selected from the common "eventData" which can be anything

                        List<Session_Result_Overview> listCopy = listTrainData[trainRect];
                        RectTransform rtCopy = rtDay;
                        pointerHoverEvent.callback.AddListener((eventData) => { OnTrainingEnter(listCopy, rtCopy, trainPanelRT); });
                        squareEvent.triggers.Add(pointerHoverEvent);



                        EventTrigger.Entry pointerExitEvent = new EventTrigger.Entry();
                        pointerExitEvent.eventID = EventTriggerType.PointerExit;
                        pointerExitEvent.callback.AddListener((eventData) => { OnTrainingExit(listCopy, rtCopy); });
                        squareEvent.triggers.Add(pointerExitEvent);

                        EventTrigger.Entry pointerClickEvent = new EventTrigger.Entry();
                        pointerClickEvent.eventID = EventTriggerType.PointerClick;
                        pointerClickEvent.callback.AddListener((eventData) => { OnTrainingClick(listCopy, rtCopy); });

                        squareEvent.triggers.Add(pointerClickEvent);

                    }

                }


                beginingOfMonth = beginingOfMonth.AddDays(1);
            }
        }

    }

    public void OnPrevMonthClicked() {
        currentMonth = currentMonth.AddMonths(-1);

        InitializeCurrentMonth();
        

    }

    public void OnNextMonthClicked() {
        currentMonth = currentMonth.AddMonths(1);

        InitializeCurrentMonth();
         
    }


    public void OnTrainingEnter(List<Session_Result_Overview> data, RectTransform dayHolder, RectTransform moduleHolder)
    {
        string label = trainNames[(int)data[0].TrainModule];


        Debug.Log("OnTrainingEnter " + label);
        // Only one tooltip exists at a time; a new hover replaces the old one.
        if (detailPanel != null) {  Destroy(detailPanel); }

        //
        //TOOLTIP-LIKE POPUP PANEL
        //
        detailPanel = new GameObject("DetailPanel " + label);

        RectTransform detailPanelRT = detailPanel.AddComponent<RectTransform>();
        detailPanelRT.SetParent(dayHolder, false);

        // A Level of -1 means no level data, so detail lines are shown only when a level exists
        // and the user is a therapist.
        bool showFull = data[0].Level > -1 && UserDataSaver.instance.UserIsTherapist;
        Vector2 detailPanelSize;
        // Panel sizes are fixed per content; EYEW is shorter because it shows one line fewer.
        if (showFull && data.Count == 1)
        {
            if (data[0].TrainModule == GlobalConst.HA_TrainModule.EYEW) {
                detailPanelSize = new Vector2(170, 108);
            }
            else
            {
                detailPanelSize = new Vector2(170, 124);
            }
        }
        else
        {
            if (data.Count == 1)
            {
                detailPanelSize = new Vector2(140, 90);
            }
            else
            {
                detailPanelSize = new Vector2(140, 56);
            }
        }

        detailPanelRT.sizeDelta = detailPanelSize;
        // Shifts the panel so its left edge lines up with the tile and it sits above the tile,
        // lowered by 15 pixels.
        detailPanelRT.localPosition += new Vector3((detailPanelSize.x - dayHolder.rect.width) / 2, (detailPanelSize.y + dayHolder.rect.height) / 2 - 15, 0);



        Image imgDetail = detailPanel.AddComponent<Image>();
        imgDetail.sprite = TextParser.Instance.headAppBgButtonsL;
        imgDetail.type = Image.Type.Tiled;
        imgDetail.color = new Color(1, 1, 1, 1);


        // TOOLTIP TEXT
        GameObject goDetailText = new GameObject("DetailText " + label);
        RectTransform rtText = goDetailText.AddComponent<RectTransform>();
        rtText.SetParent(detailPanelRT, false);
        rtText.sizeDelta = detailPanelSize - new Vector2(18, 18);
        rtText.localPosition = rtText.localPosition + new Vector3(-4, 5, 0);

        UnityEngine.UI.Text txtDay = goDetailText.AddComponent<Text>();
        txtDay.font = calendarFont;
        txtDay.color = Color.black;


        txtDay.text = TextParser.BOLD_START_MARKER + label + TextParser.BOLD_END_MARKER + "\n";

        if (data.Count == 1)
        {
            //score always
            txtDay.text += string.Format("{0}: {1}\n", resultBarNames[0], data[0].GamePoints);
            
            //percentage always
            int Integer = System.Convert.ToInt32(Math.Truncate(data[0].CorrectPercent));
            // The fractional part of CorrectPercent times 60000 is read as a reaction time in ms,
            // e.g. 87.005 gives 300.
            int fpart = Mathf.RoundToInt((data[0].CorrectPercent - Integer) * 60000);
            txtDay.text += string.Format("{0}: {1}%\n",resultBarNames[1],  Integer);

            //REACTION TIME
            if(data[0].TrainModule == GlobalConst.HA_TrainModule.ALER && fpart > 0)
            {
                txtDay.text += string.Format("{0}: {1}ms\n", TextParser.Instance.GetValue("ReacTime"), fpart);
            }



            //THERAPISTS SAW TO SEE ALL RESULTS
            //KIDS ONLY TO THE FIRST
            if (showFull)
            {
                string sDiffName = data[0].DifficultyName;
                if (!string.IsNullOrEmpty(sDiffName)) {
                    string sDifficultyInfo = string.Empty;

                    //TIME EXERCISE
                    if (GlobalConst.HA_TrainModule.TIME == data[0].TrainModule )
                    {
                        sDifficultyInfo += string.Format("{0}: {1}\n",taskLabel, sDiffName);
                    }
                    //MEMORY: need to call it TASK
                    if (GlobalConst.HA_TrainModule.MEMO == data[0].TrainModule )
                    {
                        sDifficultyInfo += string.Format("{0}: {1}\n", taskLabel, sDiffName);
                    }

                    if (string.IsNullOrEmpty(sDifficultyInfo))
                    {
                        sDifficultyInfo = string.Format("{0}: {1}\n", difficultyLabel, sDiffName);
                    }

                    txtDay.text += sDifficultyInfo;
                }

                if (data[0].Step > -1)
                {
                    // Step is stored from 0 and shown from 1.
                    txtDay.text += string.Format("{0}: {1}\n", stepLabel, data[0].Step + 1);
                }
            }

            txtDay.text += string.Format("{0}: {1}min", resultBarNames[2], (int)data[0].Duration.TotalMinutes);
        }
        else
        {
            // With several sessions of one module the tooltip shows only their count, formatted
            // through the localized NumResults string.
            txtDay.text = txtDay.text + string.Format(sNumResults, data.Count);
        }



        // The square is checked for null between steps because the calendar can be rebuilt while
        // the effect runs.
        StartCoroutine(JumpTrainSquare(moduleHolder));
        


    }

    //the toolTip-like panel is opened, and the train square gets a small "jump" scale effect
    private IEnumerator JumpTrainSquare(RectTransform square)
    {

        if (square != null)
        {
            square.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        }
        yield return new WaitForSeconds(0.1f);
        if (square != null)
        {
            square.localScale = new Vector3(0.95f, 0.95f, 0.95f);
        }
        yield return new WaitForSeconds(0.05f);
        if (square != null)
        {
            square.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }

    public void OnTrainingExit(List<Session_Result_Overview> data, RectTransform holder)
    {
        Debug.Log("OnTrainingExit " + data[0].TrainModule.ToString());

        // Cleared so the next hover does not try to destroy the same panel twice.
        if (detailPanel != null) { Destroy(detailPanel); detailPanel = null; }
    }

    public void OnTrainingClick(List<Session_Result_Overview> data, RectTransform holder)
    {
        Debug.Log("OnTrainingClick " + data[0].TrainModule.ToString());

        if (OnCalendarDetailClicked != null)
        {
            // Always opens the first session of the group, even when the square stands for
            // several.
            OnCalendarDetailClicked(data[0]);
        }
    }
}
