/*
 * Drives a Unity results screen that plots a user's training sessions as a bar graph of at most
 * ten sessions at a time, showing game points, percent correct or minutes of training, alongside a
 * calendar view, a module filter panel and buttons to the highscore and screening scenes. Start
 * sets up the graph and starts two coroutines on UserDataSaver: one only decides whether the
 * screening button shows, and the other calls OnFinishLoadingFirstPart and later
 * OnFinishLoadingAllData. That order matters, because the second callback reads allResults, which
 * the first one sets. Every result button goes through OnResultButtonClick, which routes on the
 * tag of the selected object; graph redraws go through ActivateButton. ActivateButton rebuilds the
 * series from allResults starting at startDataIdx and records the plotted sessions in barSessions,
 * which the tooltip and bar-click handlers read back by the bar's 1-based x value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System;
using System.Globalization;

using ObdaRo;
using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Scene controller whose fields are wired in the Unity inspector; the graph state lives in
/// allResults, startDataIdx, barSessions and currentActiveResultkindButton, which the handlers
/// below share.
/// </summary>
public class ShowResultsSceneScript : MonoBehaviour
{
    // UI

    public Button[]             resultButtons;
    public GameObject           moduleChoicePanel;                                                                  // shows module choice panel
    public GameObject           calendarPanel;
    public GameObject           highscoreButton;
	public GameObject			screeningResultsButton;
    public GameObject           moduleButtonsPanel;                                                                 // panel with submodule buttons
    public GameObject           sendEmailPanel;
    public TMPMessagePanel      messagePanel;
    public GameObject           moduleButtonPanelPrefab;
    public RectTransform        gridWithScrollableButtons;
    public Text                 currentUserText;
    public FillCalendar         calendar;
    public Font                 graphFont;                                                                          // used font for the graph

    /// <summary>
    /// The underlying int values also index resultNames and resultBarNames, so those text lists
    /// must follow the same order.
    /// </summary>
    private enum ActiveButton: int { abPoints, abCorrect, abDuration, abSendMail, abToLeft, abToRight, abCalendar };
    /// <summary>
    /// Chooses which session value ActivateButton plots and which units the labelers append.
    /// </summary>
    private ActiveButton        currentActiveResultkindButton;

    public WMG_Axis_Graph       graph;
    private CanvasGroup         barGraphCanvasGroup;
	
	/// <summary>
	/// Stays null until OnFinishLoadingFirstPart runs. It is replaced whole each time
	/// GetResultsMixed is called, which also happens after a module filter change.
	/// </summary>
	private List<Session_Result_Overview>  allResults;
    private List<string>        resultNames;
    private List<string>        resultBarNames;
    private List<string>        shortModuleNames;

    /// <summary>
    /// Index in allResults of the leftmost bar. The value -1 means "show the last numBars results";
    /// ActivateButton clamps any value to the range 0 to max(0, Count - numBars).
    /// </summary>
    private		int				startDataIdx = -1;
    /// <summary>
    /// Sessions behind the bars currently drawn. Bar x value i+1 belongs to barSessions[i].
    /// </summary>
    private List<Session_Result_Overview> barSessions = new List<Session_Result_Overview>();

    /// <summary>
    /// The module toggles shown in the module choice panel. It is rebuilt each time the panel
    /// opens.
    /// </summary>
    private List<ModuleButtonScript> scriptList = new List<ModuleButtonScript>();

    /// <summary>
    /// Also sets the paging step: each arrow click moves the window by numBars / 2, which is 5
    /// bars.
    /// </summary>
    private static int numBars = 10;                        // number of bars on the graph

    // properties

    private HA_User             ChoosenUser                                                                         // current chosen user
    {
        get { return UserDataSaver.instance.choosenUser; }
    }

    // public methods

    void Start ()
    {
        // Loads this scene's localized texts and shows the text-to-speech button.
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

        sendEmailPanel.SetActive(true);
        // The leaderboard button's parent panel shows only when the patient's ShowLeaderboard is
        // set. The screening button stays hidden until the recommendations callback below has run.
        highscoreButton.transform.parent.gameObject.SetActive(ChoosenUser.patient.ShowLeaderboard);
	    screeningResultsButton.transform.parent.gameObject.SetActive(false);
        
        UserDataSaver userDataSaver = UserDataSaver.instance;
        // Only the screenings list is used: the screening button appears once the user has done at
        // least one screening. The other callback values are ignored.
        StartCoroutine(userDataSaver.GetRecommendations((recommendationsPresent, recommendations, screeningsDoneByUser, unused) =>
              {
	              if (screeningsDoneByUser.Count > 0)
	              {
		              screeningResultsButton.transform.parent.gameObject.SetActive(true);
	              }
	              return;
              }));

        

	    moduleChoicePanel.SetActive(false);
        
        // Covers the screen while results load. OnFinishLoadingFirstPart hides it again.
        SceneFader.instance.ShowLoadingPanel(0f);

        // Asks for the first numBars results, so the graph can show before the full history has
        // loaded.
        StartCoroutine(userDataSaver.LoadAllResults(numBars, () => OnFinishLoadingFirstPart(), () => OnFinishLoadingAllData()));



	    // Every result button runs the same handler, which reads the current selection's tag
	    // rather than which button raised the click.
	    foreach(Button button in resultButtons)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { OnResultButtonClick(); });   
        }

        // fake username
        if (userDataSaver.useFakeResults)
        {
            // In presentation mode the line shows a text-defined patient name, a birth year 65
            // years before the current year, and a literal short id.
            currentUserText.text  = string.Format(TextParser.Instance.GetValue("Current User Online"),
                                                TextParser.Instance.GetValue("PresentationDataPatientName"),
                                                System.DateTime.Now.Year - 65, "abcd");
        }
        else
        {
            currentUserText.text = string.Format(TextParser.Instance.GetValue("Current User Online"), ChoosenUser.userCode, 
                                                 ChoosenUser.patient.yearOfBirth, ChoosenUser.ShortUserID);
        }
        
        // init the bar graph

        graph.Init();
        // Clicking a bar opens the calendar at that session's date.
        graph.WMG_Click += OnResultBarClicked;
        graph.tooltipDisplaySeriesName = true;
        graph.graphTitleString = TextParser.Instance.GetValue("Results Graph Title");
        graph.xAxis.AxisTitleString = TextParser.Instance.GetValue("Results Graph Training Day");
        graph.xAxis.AxisLabelSize = 18;
        // The custom labelers read currentActiveResultkindButton, so tooltips and axis labels
        // follow the chosen result kind without being registered again.
        graph.theTooltip.tooltipLabeler = customTooltipLabeler;        
        graph.yAxis.axisLabelLabeler = customYAxisLabelLabeler;

        // Pixel margins that leave room for the y-axis title and the date labels under the x axis.
        graph.paddingLeftRight = new Vector2(85.0f, 40.0f);
        graph.paddingTopBottom = new Vector2(40.0f, 65.0f);
        graph.xAxis.AxisTitleOffset = new Vector2(0.0f, 40.0f);
        graph.xAxis.AxisLabelFont = graphFont;
        graph.xAxis.AxisLabelColor = Color.black;
        graph.xAxis.AxisLabelSpaceOffset = -5.0f;
        graph.yAxis.AxisTitleOffset = new Vector2(60.0f, 0.0f);
        graph.yAxis.AxisLabelFont = graphFont;
        graph.yAxis.AxisLabelColor = Color.black;
        graph.axisWidth = 4;
        graph.graphTitleOffset = new Vector2(0.0f, 10.0f);

        // set graph background color and image
        Image graphBackgroundImage = graph.graphBackground.GetComponent<Image>();
        graphBackgroundImage.sprite = TextParser.Instance.headAppBgElements;
        graphBackgroundImage.color = Color.white;  
        
        // customize axes lines and titles

        Transform graphAreaBounds = graph.transform.Find("Background").Find("GraphAreaBounds");

        Text axisTitleY = graphAreaBounds.Find("AxisTitle-Y").gameObject.GetComponent<Text>();
        axisTitleY.color = Color.black;
        axisTitleY.font = graphFont;

        Text axisTitleX = graphAreaBounds.Find("AxisTitle-X").gameObject.GetComponent<Text>();
        axisTitleX.color = Color.black;
        axisTitleX.font = graphFont;
        graph.xAxis.AxisLine.GetComponent<Image>().color = Color.black;
        graph.xAxis.AxisLine.transform.Find("RightArrow").gameObject.GetComponent<Image>().color = Color.black;
        graph.yAxis.AxisLine.GetComponent<Image>().color = Color.black;
        graph.yAxis.AxisLine.transform.Find("TopArrow").gameObject.GetComponent<Image>().color = Color.black;

        Text graphTitleText = graph.graphTitle.GetComponent<Text>();
        graphTitleText.font = graphFont;
        graphTitleText.color = Color.black;

        // hide bar graph

        barGraphCanvasGroup = graph.gameObject.AddComponent<CanvasGroup>();
        graph.lineSeries.Clear();
        graph.groups.Clear();
        barGraphCanvasGroup.alpha = 0.0f;

        // Diagnostic logging only. Nothing from this block or the culture logs below feeds into
        // what is displayed.
        var regionInfo = new RegionInfo("DE");

        Debug.Log("   Application.systemLanguage:   " + Application.systemLanguage.ToString());
        Debug.Log("   Name:                         " + regionInfo.Name);
        Debug.Log("   DisplayName:                  " + regionInfo.DisplayName);
        Debug.Log("   EnglishName:                  " + regionInfo.EnglishName);
        Debug.Log("   IsMetric:                     " + regionInfo.IsMetric.ToString());
        Debug.Log("   ThreeLetterISORegionName:     " + regionInfo.ThreeLetterISORegionName);
        Debug.Log("   ThreeLetterWindowsRegionName: " + regionInfo.ThreeLetterWindowsRegionName);
        Debug.Log("   TwoLetterISORegionName:       " + regionInfo.TwoLetterISORegionName);
        Debug.Log("   CurrencySymbol:               " + regionInfo.CurrencySymbol);
        Debug.Log("   ISOCurrencySymbol:            " + regionInfo.ISOCurrencySymbol);
        Debug.Log("");

        string sysFormat       = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        string sysUIFormat     = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
        string threadFormat    = (CultureInfo.DefaultThreadCurrentCulture ?? CultureInfo.InstalledUICulture).DateTimeFormat.ShortDatePattern;   // the culture a new thread starts with (another thread's culture can't be read on .NET)

        Debug.Log("sysFormat: "    + DateTime.Now.ToString(sysFormat));
        Debug.Log("sysUIFormat: "  + DateTime.Now.ToString(sysUIFormat));
        Debug.Log("threadFormat: " + DateTime.Now.ToString(threadFormat));

        // ActivateButton uses this same locale to build the x-axis date format.
        string currentLocale              = GlobalConst.GetSystemUnityLocale();
        CultureInfo currentCultureInfo    = new CultureInfo(currentLocale, false);
        var      currentDateTimeFormat    = currentCultureInfo.DateTimeFormat;

        Debug.Log("currentLocale: " + currentLocale + " DateTime: " + DateTime.Now.ToString(currentDateTimeFormat.FullDateTimePattern));
     }

    // private methods

    private void OnFinishLoadingFirstPart()
    {
        Debug.Log("first results are loaded from internet at " + DateTime.Now.ToString());
        SceneFader.instance.HideLoadingPanel();

        // A therapist starts with the percent-correct kind, but button 6 gets the selection.
        // Because OnResultButtonClick below acts on the tag of the current selection, the button
        // selected here decides what that call does.
        if (UserDataSaver.instance.UserIsTherapist)
        {
            currentActiveResultkindButton = ActiveButton.abCorrect;
            resultButtons[6].Select();
        }
        else
        {
            currentActiveResultkindButton = ActiveButton.abPoints;
            resultButtons[(int)currentActiveResultkindButton].Select();
        }

	    // allResults is set here for the first time. OnFinishLoadingAllData and ActivateButton
	    // both depend on it.
	    allResults = UserDataSaver.instance.GetResultsMixed();
	  
        startDataIdx = -1;  // last 'numBars' results
    
        OnResultButtonClick();
    }

    private void OnFinishLoadingAllData()
    {
        // Remembers the count before the reload so the visible window can be shifted by the number
        // of added entries.
        int currentLength = allResults.Count;

        allResults  = UserDataSaver.instance.GetResultsMixed();
        // If the saved module filter hides every result, all modules are switched on and the list
        // is fetched again, so the user does not face an empty graph.
        if (allResults.Count == 0)
        {
            // This loop relies on ATFO being the first module and Unknown ending the enum.
            for(GlobalConst.HA_TrainModule module = GlobalConst.HA_TrainModule.ATFO; module < GlobalConst.HA_TrainModule.Unknown; module++)
            {
                UserDataSaver.instance.SetShowResultKind(module, true);
            }
            allResults  = UserDataSaver.instance.GetResultsMixed();
        }

	    if (startDataIdx > -1)		// results already were loaded
	    {
         // For example, 10 entries growing to 50 moves index 0 to 40. That again shows the last
         // ten if the new entries precede the old ones. A value of -1 is left alone, so the tail
         // is still shown.
         startDataIdx += allResults.Count - currentLength; 
	    }

        // The calendar is filled only after all data has arrived.
        calendar.FillCalendarResults(allResults);
        
        Debug.Log("all results are loaded from internet at " + DateTime.Now.ToString());
    }

    public void OnResultButtonClick()
    {
        moduleChoicePanel.SetActive(false);

        // Needs a selected object. The internal callers call Select() just before calling this
        // method.
        string tag = EventSystem.current.currentSelectedGameObject.tag;

        switch(tag)
        {
            case "BtnPoints":
                currentActiveResultkindButton = ActiveButton.abPoints;
                ActivateButton();
                break;

            case "BtnCorrect":
                currentActiveResultkindButton = ActiveButton.abCorrect;
                ActivateButton();
                break;
        
            case "BtnDuration":
                currentActiveResultkindButton = ActiveButton.abDuration;
                ActivateButton();
                break;

            case "BtnSendEmail":

                // Opens the patient's totals report in a new browser tab once the URL coroutine
                // returns. The graph is not changed.
                StartCoroutine(General.GetTotalsReportUrl(ChoosenUser.patient, url =>
                {
                    GlobalConst.OpenInNewTab(url); 
                }));
                
                break;

            case "BtnToLeft":

                // When the calendar is open the arrows page months; otherwise they move the bar
                // window by half a page.
                if (calendarPanel.activeInHierarchy)
                {
                    calendar.OnPrevMonthClicked();
                }
                else
                {
                    // For example, 12 becomes 7, then 2, then 0.
                    startDataIdx -= numBars / 2;

                    if (startDataIdx < 0)
                    {
                        startDataIdx = 0;
                    }

                    ActivateButton();
                }
                break;

            case "BtnToRight":

	            if (calendarPanel.activeInHierarchy)
	            {
		            calendar.OnNextMonthClicked();
	            }
	            else
	            {
                    // There is no upper clamp here. ActivateButton resets an index past Count -
                    // numBars to that maximum; with 23 results, 10 + 5 = 15 becomes 13.
                    startDataIdx += numBars / 2;

                    ActivateButton();
                }
                break;

            case "BtnCalendar":

                // ShowCalendar toggles, so this button both opens and closes the calendar.
                ShowCalendar();
                break;
        }
    }

    void OnResultBarClicked(WMG_Series series, WMG_Node node, PointerEventData data)
    {
        // The x value was set as i+1 in ActivateButton, so subtracting one gives the index into
        // barSessions.
        int index = Convert.ToInt32(series.getNodeValue(node).x);   // 1..n
        DateTime date = barSessions[index - 1].StartDT.Date;    // 0..n-1

        Debug.Log(String.Format("Node: {0} on series: {1} has date {2}", node.name, series.name, date.ToShortDateString()));

        // If the calendar is already open, ShowCalendar closes it instead of jumping to this date.
        ShowCalendar(date);
    }

    private void InitResultNames(bool withLevelBar)
    {
        // The names are read only once, so withLevelBar takes effect only on the first call. Later
        // calls keep the first choice.
        if (resultNames == null)
        {
            resultNames = TextParser.Instance.GetValueListSplit("ResultNames");

            if (withLevelBar)
            {
                // Entry 1 is the percent-correct kind. For therapists both the axis title and the
                // button caption change.
                resultNames[1] = TextParser.Instance.GetValue("ResultNameCorrectProf"); // column name for therapist
                resultButtons[1].GetComponentInChildren<TextMeshProUGUI>().text = TextParser.Instance.GetValue("Correct Button Prof");
            }
        }
    }

    private void InitResultBarNames()
    {
        // Both lists are cached. The tooltip labeler also calls this method, in case it runs
        // before any graph has been built.
        if (resultBarNames == null)
        {
            resultBarNames = TextParser.Instance.GetValueListSplit("Results Bar Names");
        }

        if (shortModuleNames == null)
        {
            shortModuleNames = TextParser.Instance.ShortModuleNamesList;
        }
    }

    public void ActivateButton()
    {
	    // Showing bars always closes the calendar, because both occupy the same area.
	    calendarPanel.SetActive(false);
	    
        if (allResults.Count == 0)
        {
            // The single button calls OnMessagePanelButtonClicked, which leaves for
            // ModuleChoiceScene while no results exist.
            HeadAppButton.ButtonDescription[] buttonDescr = new HeadAppButton.ButtonDescription[1]{ new HeadAppButton.ButtonDescription(
                                        GlobalConst.CHECK_ICON, null, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, 
                                        HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked)};
            messagePanel.ShowMessage(TextParser.Instance.GetValue("NoResultsAvailable"), true, buttonDescr);
            return;
        }

        resultButtons[(int)currentActiveResultkindButton].Select();

        // Only the first result is checked. If its Level is -1, no session gets a level bar, even
        // one that does have a level.
        bool withLevelBar = allResults[0].Level > -1 && UserDataSaver.instance.UserIsTherapist;
        InitResultNames(withLevelBar);
        graph.yAxis.AxisTitleString = resultNames[(int)currentActiveResultkindButton];
        graph.yAxis.AxisLabelSize = 18;

        // delete all series form bar graph

        while (graph.lineSeries.Count > 0)
        {
            graph.deleteSeries();
        }

        // build graphs

        InitResultBarNames();

        List<string> xLabelList = new List<string>();

        WMG_Series theSeriesBars = graph.addSeries();
        theSeriesBars.seriesDataLabeler = customSeriesDataLabeler;
        theSeriesBars.seriesName = resultBarNames[(int)currentActiveResultkindButton];
        List<Vector2> pointValues = new List<Vector2>() { } ;
        List<Color> pointColors = new List<Color>() { };
        WMG_Series theSeriesLevel = null;
        List<Vector2> pointValues2 = null;
        List<Color> pointColors2 = null;

        // A second, gray series shows each session's level as a percentage of its module's level
        // range, drawn next to the percent-correct bar.
        if (currentActiveResultkindButton == ActiveButton.abCorrect && withLevelBar)
        {
            pointValues2 = new List<Vector2>() { } ;
            pointColors2 = new List<Color>() { };
            theSeriesLevel = graph.addSeries();
            theSeriesLevel.seriesDataLabeler = customSeriesDataLabeler;
            theSeriesLevel.seriesName = "Level";
        }

        // For example, with 23 results an index of -1 or 20 becomes 13. With 4 results, 4 - 10 =
        // -6 is raised to 0, and all four are shown.
        if (startDataIdx < 0 || startDataIdx > allResults.Count - numBars)
        {
	        startDataIdx = allResults.Count - numBars;
			if(startDataIdx < 0)
	        { 
		        startDataIdx = 0;
	        }
        }

	    // The short date pattern loses its year span and one trailing separator. For example,
	    // "dd.MM.yyyy" becomes "dd.MM.", and "M/d/yyyy" becomes "M/d/" and then "M/d".
	    string format = new CultureInfo(GlobalConst.GetSystemUnityLocale(), false).DateTimeFormat.ShortDatePattern;
	    int indexY = format.IndexOf("y");
	    int lastIndexY = format.LastIndexOf("y");
	    format = format.Remove(indexY, lastIndexY-indexY+1);
	    if (format[format.Length-1] == '/' || format[format.Length-1] == '-')
	    {
		    format = format.Remove(format.Length-1);
	    }
        barSessions.Clear();
        for(int i = 0; i < numBars; i++)
        {
            int j = i + startDataIdx;
            // The loop stops early when fewer than numBars results are left after startDataIdx.
            if (j >= allResults.Count)  break;
            barSessions.Add(allResults[j]);
	        string name = allResults[j].StartDT.ToString(format);
            xLabelList.Add(name);

            // build value list

            float val = 0.0f;
            float val2 = -1.0f;
            switch(currentActiveResultkindButton)
            {
                case ActiveButton.abPoints:
                    val = (float)allResults[j].GamePoints;
                    break;

                case ActiveButton.abCorrect:
                    val = allResults[j].CorrectPercent;
                    // val2 stays at -1 for the other kinds, but it is only stored when the level
                    // series exists.
                    val2 = LevelToBarhight(allResults[j].TrainModule, allResults[j].Level);
                    break;

                case ActiveButton.abDuration:
                    // Whole minutes, truncated: 12.9 minutes shows as 12.
                    val = (float)(int)allResults[j].Duration.TotalMinutes;
                    break;

                default:
                    break;
            }

            // A 1-based x value. OnResultBarClicked and customTooltipLabeler subtract one to find
            // the session.
            pointValues.Add(new Vector2(i+1, val));

            if (pointValues2 != null)
            {
	            
	            pointValues2.Add(new Vector2(i+1, val2));
            }

            // build bar color list
            Color colorBar = GlobalConst.HA_TrainModuleColor[(int)allResults[j].TrainModule];
            colorBar.a = 0.8f;
            pointColors.Add(colorBar);

            if (pointColors2 != null)
            {
                pointColors2.Add(GlobalConst.HACOLOR_BAR_GRAY);
            }
        }

        // auto scale the graph

        graph.groups.SetList(xLabelList);
        graph.useGroups = true;
        graph.xAxis.hideTicks = true;
        graph.xAxis.LabelType = WMG_Axis.labelTypes.groups;
        // The scale comes from all results, not only the visible ones, so the y axis does not jump
        // while paging.
        graph.yAxis.AxisMaxValue = GetMaxValue();

        if (currentActiveResultkindButton == ActiveButton.abDuration && graph.yAxis.AxisMaxValue <= 120.0f)
        {
            // GetMaxValue returns multiples of 20, so this puts a tick every 10 minutes: a maximum
            // of 60 gives 7 ticks (0 to 60).
            graph.yAxis.AxisNumTicks = Convert.ToInt32(graph.yAxis.AxisMaxValue / 10.0f) + 1;
        }
        else
        {
            graph.yAxis.AxisNumTicks = 5;
        }

        // adjust the title position
        Vector2 titlePos = graph.yAxis.AxisTitleOffset;
        // A different horizontal title offset per kind, chosen to fit the width of that kind's
        // labels.
        if (currentActiveResultkindButton == ActiveButton.abDuration)
        {
            titlePos.x = 40.0f;
        }
        else if (currentActiveResultkindButton == ActiveButton.abPoints)
        {
            titlePos.x = 55.0f;
        }
        else
        {
            titlePos.x = 60.0f;
        }
        graph.yAxis.AxisTitleOffset = titlePos;

        // add values to the plot

        theSeriesBars.pointValues.SetList(pointValues);
        theSeriesBars.usePointColors = true;
        theSeriesBars.pointColors.SetList(pointColors);

        if (theSeriesLevel != null)
        {
            theSeriesLevel.pointValues.SetList(pointValues2);
            theSeriesLevel.usePointColors = true;
            theSeriesLevel.pointColors.SetList(pointColors2);
        }

        // show or hide the left and right arrow
        resultButtons[4].gameObject.SetActive(startDataIdx > 0);
        resultButtons[5].gameObject.SetActive(startDataIdx < allResults.Count - numBars);

        // Only the first draw fades visibly; after that the alpha stays at 1.
        StartCoroutine(FadeInBarGraph());
    }

    float LevelToBarhight(GlobalConst.HA_TrainModule module, int level)
    {
        // The number of level steps in the module's range. A level maps to (level+1) * 100 /
        // barWidth percent, so the top level, barWidth - 1, fills 100%. For example, ATFO level 7
        // gives 8 * 100 / 32 = 25.
        float barWidth;
        switch (module)
        {
            case GlobalConst.HA_TrainModule.ATFO:
                barWidth = 32.0f;
                break;
            case GlobalConst.HA_TrainModule.VISE:
                barWidth = 40.0f;
                break;
            case GlobalConst.HA_TrainModule.ALER:
                barWidth = 54.0f;
                break;
            case GlobalConst.HA_TrainModule.CMEM:
            case GlobalConst.HA_TrainModule.SMEM:
                barWidth = 32.0f;
                break;
            case GlobalConst.HA_TrainModule.EYEW:
                barWidth = 3.0f;
                break;
            case GlobalConst.HA_TrainModule.MEMO:
                barWidth = 7.0f;
                break;
            case GlobalConst.HA_TrainModule.APH0:
            case GlobalConst.HA_TrainModule.APH1:
            case GlobalConst.HA_TrainModule.APH2:
            case GlobalConst.HA_TrainModule.APH3:
                // APH modules take their step count from APHAConst, indexed by their offset from
                // APH0.
                barWidth = APHAConst.NumResultLevels((int)module - (int)GlobalConst.HA_TrainModule.APH0);
                break;
            case GlobalConst.HA_TrainModule.TIME:
                barWidth = TIMEConst.NUM_RESULT_LEVELS;
                break;
            case GlobalConst.HA_TrainModule.VIPL:
                barWidth = 14.0f;
                break;
            case GlobalConst.HA_TrainModule.VIME:
                barWidth = 24.0f;
                break;
            case GlobalConst.HA_TrainModule.VIAT:
                barWidth = 14.0f;
                break;
            case GlobalConst.HA_TrainModule.VISP:
                barWidth = 8.0f;
                break;
            case GlobalConst.HA_TrainModule.VISA:
                barWidth = 16.0f;
                break;
            default:
                // A module without a case here throws, and that stops the graph build for every
                // session.
                throw new ArgumentOutOfRangeException("module");
        }   
        return (level+1) * 100.0f / barWidth;      
    }

    void BarhightToLevelinfoUnused(GlobalConst.HA_TrainModule module, float barHeight, out int difficulty, out int level)
    {
        // The inverse of LevelToBarhight: the height is scaled back and rounded to a combined
        // step, which is then split into difficulty and level. For example, an ATFO height of 50
        // gives 16 - 1 = 15, so difficulty 1 and level 7.
        switch (module)
        {
            case GlobalConst.HA_TrainModule.ATFO:
                level = Mathf.RoundToInt(barHeight * 32.0f / 100.0f) - 1;
                difficulty = level / 8;
                level = level % 8;
                break;
            case GlobalConst.HA_TrainModule.VISE:
                level = Mathf.RoundToInt(barHeight * 40.0f / 100.0f) - 1;
                difficulty = level / 8;
                level = level % 8;
                break;
            case GlobalConst.HA_TrainModule.ALER:
                level = Mathf.RoundToInt(barHeight * 54.0f / 100.0f) - 1;
                difficulty = level / 18;
                level = level % 18;
                break;
            case GlobalConst.HA_TrainModule.SMEM:
            case GlobalConst.HA_TrainModule.CMEM:
                level = Mathf.RoundToInt(barHeight * 32.0f / 100.0f) - 1;
                difficulty = level / 8;
                level = level % 8;
                break;
            case GlobalConst.HA_TrainModule.EYEW:
                // Modules without sub-levels map the step straight to difficulty and report level
                // -1.
                difficulty = Mathf.RoundToInt(barHeight * 3.0f / 100.0f) - 1;
                level = -1;
                break;
            case GlobalConst.HA_TrainModule.MEMO:
                difficulty = Mathf.RoundToInt(barHeight * 7.0f / 100.0f) - 1;
                level = -1;
                break;
            case GlobalConst.HA_TrainModule.APH0:
            case GlobalConst.HA_TrainModule.APH1:
            case GlobalConst.HA_TrainModule.APH2:
            case GlobalConst.HA_TrainModule.APH3:
                int indexModule = (int)module - (int)GlobalConst.HA_TrainModule.APH0;
                int numLevels = APHAConst.NumResultLevels(indexModule);
                level = Mathf.RoundToInt(barHeight * numLevels / 100.0f) - 1;
                // APH modules hand the combined step to APHAConst, which splits it per module.
                APHAConst.GroupExerciseFromLevel(indexModule, level, out difficulty, out level);
                break;
            case GlobalConst.HA_TrainModule.TIME:
                // Level: 0 ... NUM_RESULT_LEVELS - 1
                TIMEConst.CalculateDiffucultyAndLevel(Mathf.RoundToInt(barHeight * TIMEConst.NUM_RESULT_LEVELS / 100.0f) - 1, out difficulty, out level);
                break;
            case GlobalConst.HA_TrainModule.VIPL:
                difficulty = Mathf.RoundToInt(barHeight * 14.0f / 100.0f) - 1;
                level = -1;
                break;
            case GlobalConst.HA_TrainModule.VIME:
                difficulty = Mathf.RoundToInt(barHeight * 24.0f / 100.0f) - 1;
                level = -1;
                break;
            case GlobalConst.HA_TrainModule.VIAT:
                difficulty = Mathf.RoundToInt(barHeight * 14.0f / 100.0f) - 1;
                level = -1;
                break;
            case GlobalConst.HA_TrainModule.VISP:
                difficulty = Mathf.RoundToInt(barHeight * 8.0f / 100.0f) - 1;
                level = -1;
                break;
            case GlobalConst.HA_TrainModule.VISA:
                difficulty = Mathf.RoundToInt(barHeight * 16.0f / 100.0f) - 1;
                level = -1;
                break;
            default:
                throw new ArgumentOutOfRangeException("module");
        }
    }

    // fade in for the bar graph
    IEnumerator FadeInBarGraph()
    {
        // Skipped when the graph is already visible, so redraws and paging do not flicker.
        if (barGraphCanvasGroup.alpha == 1.0f)
            yield break;

        const int STEPS = 30;
        for (int i=1; i<=STEPS; i++)
        {
            barGraphCanvasGroup.alpha = (float)i/(float)STEPS;
            // 30 steps of 1/60 second fade the graph in over half a second.
            yield return new WaitForSeconds(0.5f/(float)STEPS);
        }
    }

    // the maximum value over all exercises
    float GetMaxValue()
    {
        float max = 0.0f;
        switch(currentActiveResultkindButton)
        {
            case ActiveButton.abPoints:
                foreach(Session_Result_Overview results in allResults)
                {
                    if (max < results.GamePoints)
                    {
                        max = results.GamePoints;
                    }
                }
                // Adds 10% headroom and rounds up to a multiple of 20. For example, 87 gives (87 +
                // 8.7) / 20 + 0.5 = 5.285, which rounds to 5, so the axis top is 100. When every
                // value is 0 the result stays 0.
                max = Mathf.Round((max + max / 10.0f)/20.0f + 0.5f) * 20.0f;
                break;

            case ActiveButton.abCorrect:

                // Percent correct always tops out at 100, which also matches the level bars' full
                // height.
                max = 100.0f;
                break;

            case ActiveButton.abDuration:

                foreach(Session_Result_Overview results in allResults)
                {
                    if (max < (int)results.Duration.TotalMinutes)
                    {
                        max = (int)results.Duration.TotalMinutes;
                    }
                }
                // For example, a longest session of 45 minutes gives 49.5 / 20 + 0.5 = 2.975,
                // which rounds to 3, so the axis top is 60.
                max = Mathf.Round((max + max / 10.0f)/20.0f + 0.5f) * 20.0f;
                break;

            default:
                break;
        }

        return max;
    }

    // tool tip of the charts
    string customTooltipLabeler(WMG_Series aSeries, WMG_Node aNode) 
    {
        Vector2 val = aSeries.getNodeValue(aNode);
        InitResultBarNames();

        float barHeight = val.y;
        // The node's x value is the 1-based bar position, so idx - 1 indexes barSessions for both
        // series.
        int idx = Convert.ToInt32(val.x);
        string name = "";

        if (aSeries.theGraph.tooltipDisplaySeriesName)
        {
            name = aSeries.seriesName;
        }

        GlobalConst.HA_TrainModule module = barSessions[idx - 1].TrainModule;
        // shortModuleNames is indexed by the module's enum value, so its order must follow that
        // enum.
        string   shortModuleName = shortModuleNames[(int)module];

        switch(currentActiveResultkindButton)
        {
            case ActiveButton.abPoints:

                return string.Format("{0}\n{1}: {2}", shortModuleName, name, Mathf.RoundToInt(barHeight));

            case ActiveButton.abCorrect:

                // The level series is recognised by the series name set in ActivateButton.
                if (name == "Level")
                {
                    string difficultyName = barSessions[idx - 1].DifficultyName;
                    int    step = barSessions[idx - 1].Step + 1;
                    string levelKey = TextParser.Instance.GetValue("DifficultyLabel");
                    if (GlobalConst.HA_TrainModule.TIME == module)
                    {
                        levelKey = TextParser.Instance.GetValue("DifficultyTask");
                    }
                    if (GlobalConst.HA_TrainModule.MEMO == module)
                    {
                        levelKey = TextParser.Instance.GetValue("DifficultyTask");
                    }
                    // Step 0 here means a stored Step of -1: only the difficulty is shown, without
                    // a step line.
                    if (step == 0)
                    {
                        return string.Format("{0}\n{1}: {2}", shortModuleName, levelKey, difficultyName);
                    }
                    else
                    {
                        string stepKey = TextParser.Instance.GetValue("StepLabel");
                        return string.Format("{0}\n{1}: {2}\n{3}: {4}", shortModuleName, levelKey, difficultyName, stepKey, step);
                    }
                }
                else
                { 
                    // Barcolor background
                    int    iPercent = Convert.ToInt32(Math.Truncate(barHeight));
                    // For the percent bar the whole part is the percentage, and the fractional
                    // part times 60000 is read as a reaction time. For example, 85.0125 shows as
                    // 85% and 750 ms, but only for ALER.
                    int    iTime    = Mathf.RoundToInt((barHeight - iPercent) * 60000.0f);
					if (module == GlobalConst.HA_TrainModule.ALER && iTime > 0)
					{
                       return string.Format("{0}\n{1}: {2}%\n{3}: {4}ms", shortModuleName, name, iPercent, TextParser.Instance.GetValue("ReacTime"), iTime);
					}
					else
					{
						return string.Format("{0}\n{1}: {2}%", shortModuleName, name, iPercent);
					}
                }

            // Also covers the duration kind, shown in whole minutes.
            default:

                return string.Format("{0}\n{1}: {2} min", shortModuleName, name, Mathf.RoundToInt(barHeight));
        }        
    }

    // adds percent sign to the label of the graph axes
    string customYAxisLabelLabeler(WMG_Axis axis, int labelIndex)
    {
        // Labels are evenly spaced. With a range of 0 to 100 and 5 labels, index 2 gives 50, shown
        // as "50%".
        float val = axis.AxisMinValue + (labelIndex * (axis.AxisMaxValue - axis.AxisMinValue) / (axis.axisLabels.Count - 1));

        switch (currentActiveResultkindButton)
        {
            case ActiveButton.abCorrect:

                return val.ToString() + "%";

            case ActiveButton.abDuration:

                return val.ToString();
                
            default:

                return val.ToString();
        }
    }

    // unit the bar value
    string customSeriesDataLabeler(WMG_Series aSeries, float val, int index) 
    {
        // Adds the series name and the kind's unit to the raw value: "%" for percent correct and
        // "min" for duration.
        string str = val.ToString();

        if (aSeries.theGraph.tooltipDisplaySeriesName)
        {
            str = aSeries.seriesName + ": " + str;
        }

        switch (currentActiveResultkindButton)
        {
            case ActiveButton.abCorrect:

                return str + "%";
                
            case ActiveButton.abDuration:

                return str + "min";

            default:

                return str;
        }
    }

    // --------------------------

    // button clicked @ right bottom, shows the module panel @ bottom
    public void OnModuleChoiceButtonClicked()
    {
        calendarPanel.SetActive(false);
        // The same button toggles the panel. On closing, the selected kind is redrawn through
        // OnResultButtonClick, so any filter changes made in the panel appear then.
        moduleChoicePanel.SetActive(!moduleChoicePanel.activeInHierarchy);

        if (!moduleChoicePanel.activeInHierarchy)
        {
            resultButtons[(int)currentActiveResultkindButton].Select();
            OnResultButtonClick();
            return;
        }

        // Destroy takes effect at the end of the frame, so the old toggles are only removed, not
        // reused.
        foreach(RectTransform child in gridWithScrollableButtons.transform)
        {
            Destroy(child.gameObject);
        }
        scriptList.Clear();

        // Forces a layout pass so the parent's height is current before sizing the new buttons.
        Canvas.ForceUpdateCanvases();
        
        float rowHeight = gridWithScrollableButtons.transform.parent.gameObject.GetComponent<RectTransform>().rect.height;
        // Each toggle's width comes from the row height divided by the golden ratio.
        float colWidth = rowHeight / GlobalConst.GOLDEN_RATIO;
        Button firstButton = null;

        bool oneModuleIsChecked = false;
        for (int i = 0; i < (int)GlobalConst.HA_ModuleGroups.Unknown; i++)
        {
            for (int j = 0; j < GlobalConst.MODULE_GROUP_MEMBERS[i].Count; j++)
            {
                GlobalConst.HA_TrainModule module = GlobalConst.MODULE_GROUP_MEMBERS[i][j];
                int numResult = UserDataSaver.instance.NumSessionsOnServer(module);

                // Modules with no sessions on the server get no toggle.
                if (numResult >= 1)
                {                    
                    GameObject panelInst = Instantiate(moduleButtonPanelPrefab);
                    panelInst.SetActive(true);
                    panelInst.transform.SetParent(gridWithScrollableButtons.transform, false);
                    panelInst.GetComponent<RectTransform>().sizeDelta = new Vector2(colWidth, rowHeight - 3);
					panelInst.GetComponent<LayoutElement>().preferredWidth = colWidth;
                    
                    ModuleButtonScript script = panelInst.GetComponent<ModuleButtonScript>();
                    scriptList.Add(script);
                    script.Module = GlobalConst.MODULE_GROUP_MEMBERS[i][j];
                    script.ResultIsVisible = UserDataSaver.instance.GetShowResultKind(module);
                    if (script.ResultIsVisible)
                    {
                        oneModuleIsChecked = true;
                    }
                    script.NumResults = numResult;
                    script.ButtonImageColor = GlobalConst.HA_TrainModuleColor[(int)module];
                    // module and script are declared inside the loop, so each closure keeps its
                    // own toggle.
                    script.OnButtonClicked = () => {OnModuleButtonClicked(module, script); };                        

                    if (firstButton == null)
                    {
                        firstButton = script.theButton;
                    }
                }
            }
        }

        // If the stored filter shows no module, the first toggle is switched on and saved, so at
        // least one module stays visible.
        if (!oneModuleIsChecked && scriptList.Count > 0)
        {
            scriptList[0].ResultIsVisible = true;
            UserDataSaver.instance.SetShowResultKind(scriptList[0].Module, true);
        }
    }

    public void OnModuleButtonClicked(GlobalConst.HA_TrainModule module, ModuleButtonScript script)
    {
        bool switchedOn = false;
        // A visible module is switched off only when another toggle is still on; a click on the
        // last visible one is ignored.
        if (script.ResultIsVisible)     // result was visible -> but other modules remain
        {
            bool anyResultIsActive = false;
            foreach (ModuleButtonScript remainScript in scriptList)
            {
                if (remainScript != script && remainScript.ResultIsVisible)
                {
                    anyResultIsActive = true;
                    break;
                }
            }
            // ensure at least one result is visible
            if(anyResultIsActive)
            {
                script.ResultIsVisible = false;
                UserDataSaver.instance.SetShowResultKind(module, false);
                switchedOn = true;
            }
        }
        else    // result was invisible
        {
            script.ResultIsVisible = true;
            UserDataSaver.instance.SetShowResultKind(module, true);
            switchedOn = true;
        }

        // The filtered list is reloaded and the window reset to the tail, but the graph is only
        // redrawn when the panel closes.
        if (switchedOn)
        {
            allResults = UserDataSaver.instance.GetResultsMixed();
            startDataIdx = -1;
        }

    }

    public void OnMessagePanelButtonClicked()
    {
        // While nothing can be shown, confirming the message leaves this scene.
        if (allResults.Count == 0)
        {
            SceneFader.instance.LoadScene("ModuleChoiceScene");
            return;
        }

        resultButtons[(int)currentActiveResultkindButton].Select();
    }

    private void ShowCalendar(DateTime? monthToShow = null)
    {
        moduleChoicePanel.SetActive(false);

        // Closing the calendar reselects the current kind's button and redraws the bars.
        if (calendarPanel.activeInHierarchy)
        {
            calendarPanel.SetActive(false);
            resultButtons[(int)currentActiveResultkindButton].Select();
            ActivateButton();
        }
        else
        {
            // display calendar
            calendar.FillCalendarResults(allResults, monthToShow);
            // Picking a session in the calendar closes it and centres the bar window on that
            // session.
            calendar.OnCalendarDetailClicked = result => { FocusResultInBarGraph(result); };
            calendarPanel.SetActive(true);
            resultButtons[6].Select();
        }
    }

    private void FocusResultInBarGraph(Session_Result_Overview result)
    {
        Debug.Log("FocusResultInBarGraph for date" + result.StartDT.ToShortDateString());
        calendarPanel.SetActive(false);
        // Centres the window: index 30 starts it at 25, showing 25 to 34. A session not in the
        // list gives -1 - 5, which is raised to 0; ActivateButton handles the upper bound.
        startDataIdx = allResults.IndexOf(result) - numBars / 2;
	    if (startDataIdx < 0)
	    {
		    startDataIdx = 0;
	    }
        ActivateButton();
    }

    public void OnHighscoreButtonClicked()
    {
        int highscoreValue;
        int numRequired;
        // Opens the highscore scene only when at least one highscore exists. Otherwise the message
        // shows the required count and the next value, highscoreValue + 1.
        if (UserDataSaver.instance.AtleastOneHighscore(out highscoreValue, out numRequired))
        {
            SceneFader.instance.LoadScene("HighScoreScene");
        }
        else
        {
            string message = String.Format(TextParser.Instance.GetValue("ModuleChoiceScene", "NeedsForHighscrore"),
                                        numRequired, highscoreValue + 1);
            messagePanel.ShowMessage(message, true, null);
        }
    }

	public void OnScreeningResultsButtonClicked()
	{
		Debug.Log("OnScreeningResultsButtonClicked");
        SceneFader.instance.LoadScene("ShowScreeningResultsScene");
	}
}
