/*
 * Runs one appointment-planning training scene: each level deals shuffled appointment cards that
 * the player drags from a source row into hourly day slots, then scores them by time, duration and
 * connection rules. Start collects the slot panels and calls StartNewLevel, which builds the
 * tasks, calls BuildTaskElements to lay out placeholders and card panels, and then StartTrial.
 * OnContinueButtonClicked alternates between evaluating the placement (scoring, coin animation,
 * EvaluateAndSaveResult) and, once feedback is shown, EndEvalAction, which repeats the trial or
 * moves to the next level. A coroutine watches the session end time, and pause handling adds pause
 * seconds to the current result.
 */
using HA;
using HAExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Most fields below are shared by the build, trial and evaluation steps, and many are only valid
/// after Start and StartNewLevel have run, since levelDescription, currentResult and the
/// placeholder lists are set there.
/// </summary>
public class VIPLTrainingSceneScript : MonoBehaviour {

    public InstructionPanelScript instructionPanel;
    public RectTransform workingPanel;
    public RectTransform tasksPanel0;
    public RectTransform tasksPanel1;
    public TextMeshProUGUI feedbackText0;
    public TextMeshProUGUI feedbackText1;
    public TextMeshProUGUI scoreTextLeft;
    public TextMeshProUGUI scoreTextRight;
    public TextMeshProUGUI headlineText;
    public GameObject coinLeft;
    public GameObject coinRight;

    public HeadAppButton leftContinueButton;
    public HeadAppButton rightContinueButton;
    /// <summary>
    /// Each help button's grandparent is the object that is shown or hidden for the neglect side.
    /// </summary>
    public GameObject leftHelpButton;             // may not be a button itself: button is HeadAppButton in a child
    public GameObject rightHelpButton;            // may not be a button itself: button is HeadAppButton in a child

    public Button endPauseButton;
    public Canvas myCanvas;
    public UnsplashImageLoader unsplashImageLoader; // for pause screen

    public HeadappInputModule keyboardInput;

    public TMP_InputField levelInputField;
    public GameObject restartLevelButton;

    public GameObject taskPanelPrefab;

    [SerializeField]
    protected GameObject pointsTextMoverPrefab;

    /// <summary>
    /// Margin in canvas units kept free on every side of a slot when placeholders are laid out; it
    /// is subtracted twice from both slot width and height.
    /// </summary>
    float SPACE_AROUND_SLOTS = 4;
    /// <summary>
    /// Counts, per headline marker, how often SetHeadlineText has handled it, so a spoken headline
    /// is not repeated each time it is shown again.
    /// </summary>
    Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();

    public void WriteDebugLog(string pos) {
#pragma warning disable 0618
        float fps = 1.0f / Time.smoothDeltaTime;
#pragma warning restore 0618
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fps)));
    }


    /// <summary>
    /// Set by EndTrainingAfterTime once the session end time has passed; it blocks pausing and
    /// changes what evaluation and the continue button do.
    /// </summary>
    bool trainingDurationIsOver = false;


    #region propertys
    /// <summary>
    /// The level parameters and the data saver are reached through singletons, so these properties
    /// read the current instance every time rather than caching it.
    /// </summary>
    private HA_VIPL_Param CurrentParam { get { return DS.current_VIPL_Param; } }
    /// <summary>
    /// Returns null when there is no saver instance or no chosen user; Start reads the patient's
    /// speech setting without this check, so the scene needs a chosen patient.
    /// </summary>
    private HA_Patient CurrentPatient { get { return (UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null) ? null : UserDataSaver.instance.choosenUser.patient; } }
    private VIPLDataSaver DS { get { return VIPLDataSaver.instance; } }
    private TextParser TP { get { return TextParser.Instance; } }
    #endregion

    #region scoreMethods
    /// <summary>
    /// The "current" fields hold whichever left or right variant EnableLeftRightElements picked for
    /// the patient's neglect side; all later code uses them instead of the left/right fields.
    /// </summary>
    private HeadAppButton continueButtonCurrent;
    private TextMeshProUGUI scoreTextCurrent;
    private GameObject coinCurrent;
    private GameObject currentHelpButton;

    private HA_VIPL_Result currentResult;

    /// <summary>
    /// Highest attempt count the task generator has reported during this scene, kept only for the
    /// debug log.
    /// </summary>
    private int maxCreateTaskTrials;
    #endregion


    public GameObject planningView1;
    public GameObject planningView2;
    public GameObject leftPauseBtnPanel;
    public GameObject rightPauseBtnPanel;
    private VIPL_Tasks tasksVIPL;

    /// <summary>
    /// Slot panels of the small planning view, in name order 0..3; they define where the
    /// destination placeholders go when complexity is below 3.
    /// </summary>
    private List<RectTransform> slotRTs0;
    /// <summary>
    /// Slot panels of the hourly planning view, in name order 0..13, one per hour starting at 7;
    /// timeTexts1 holds the matching hour labels.
    /// </summary>
    private List<RectTransform> slotRTs1;
    private List<TextMeshProUGUI> timeTexts1;
    /// <summary>
    /// Slot panels are found by this prefix plus their index, and BuildTaskElements also strips the
    /// prefix from a panel name to get that index back.
    /// </summary>
    const string ORIGINSLOTNAME = "Tasks Slot Panel ";


    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the children are still present
    /// directly after this call.
    /// </summary>
    private void DestroyAllChilds(Transform parent) {
        foreach (Transform child in parent) {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The patient culture's short time pattern with the minutes part removed, used to print whole
    /// hours.
    /// </summary>
    string shortTimePattern;
    CultureInfo patientCulture;


    // Use this for initialization
    void Start() {
        // The culture name comes from the patient's speech setting, so an unknown culture name
        // throws here.
        patientCulture = new System.Globalization.CultureInfo(CurrentPatient.speech);
        DateTimeFormatInfo dtfi = patientCulture.DateTimeFormat;
        shortTimePattern = dtfi.ShortTimePattern;
        // Removes the time separator and the two characters after it, for example "HH:mm" becomes
        // "HH" and "h:mm tt" becomes "h tt"; the pattern must contain the separator for Remove to
        // work.
        shortTimePattern = shortTimePattern.Remove(shortTimePattern.IndexOf(dtfi.TimeSeparator), 3);
        Debug.Log("shortTimePattern: " + shortTimePattern);

        TP.InitalizeScene("VIPL", true, TextParser.TTSButtonKind.Visible);
        // All appointment images come from one Resources folder, and the full task catalogue built
        // from them is kept in tasksVIPL for every later level.
        Sprite[] spriteArray = Resources.LoadAll<Sprite>("Sprites/VITA/VIPLImages");
        tasksVIPL = new VIPL_Tasks(spriteArray, shortTimePattern, patientCulture);

        #region collect rt from tasksPanel
        // The lookups include inactive children, because only one of the two planning views is
        // active at a time.
        RectTransform[] tpRTs0 = planningView1.GetComponentsInChildren<RectTransform>(true);
        RectTransform[] tpRTs1 = planningView2.GetComponentsInChildren<RectTransform>(true);
        TextMeshProUGUI[] texts1 = planningView2.GetComponentsInChildren<TextMeshProUGUI>(true);
        slotRTs0 = new List<RectTransform>();
        // Searching by index keeps the lists ordered by slot number whatever the hierarchy order
        // is; a slot whose name is not found is skipped, which shortens the list.
        for (int i = 0; i < 4; i++) {
            foreach (RectTransform rt in tpRTs0) {
                if (rt.name == ORIGINSLOTNAME + i.ToString()) {
                    slotRTs0.Add(rt);
                    break;
                }
            }
        }
        slotRTs1 = new List<RectTransform>();
        timeTexts1 = new List<TextMeshProUGUI>();
        for (int i = 0; i < 14; i++) {
            foreach (RectTransform rt in tpRTs1) {
                if (rt.name == ORIGINSLOTNAME + i.ToString()) {
                    slotRTs1.Add(rt);
                    break;
                }
            }
            foreach (TextMeshProUGUI text in texts1) {
                if (text.name == "Time Text " + i.ToString()) {
                    timeTexts1.Add(text);
                    break;
                }
            }
        }
        #endregion

        // The side selection must happen before StartNewLevel, because StartTrial writes to
        // scoreTextCurrent and continueButtonCurrent.
        EnableLeftRightElements();
        StartNewLevel();
    }

    /// <summary>
    /// Places the interactive controls away from the neglected side: with nsRight, the pause and
    /// continue buttons go left and the coin, score and help go right; every other value, including
    /// no patient, gives the mirrored layout.
    /// </summary>
    private void EnableLeftRightElements() {
        HA_NeglectSide neglectSide = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null) {
            neglectSide = CurrentPatient.neglectSide;
        }
        leftPauseBtnPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightPauseBtnPanel.SetActive(neglectSide != HA_NeglectSide.nsRight);

        // The coin's and help button's grandparents and the continue button's parent are the
        // containers that get toggled.
        coinLeft.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        coinRight.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);

        leftContinueButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightContinueButton.transform.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);

        leftHelpButton.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightHelpButton.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);

        if (neglectSide == HA_NeglectSide.nsRight) {
            continueButtonCurrent = leftContinueButton;
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;
        }
        else {
            continueButtonCurrent = rightContinueButton;
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
        }

    }

    /// <summary>
    /// Writes the daytime headings and hour labels of the active planning view; it reads
    /// centerPanel, so it must run after BuildTaskElements has chosen the view.
    /// </summary>
    private void FillDaytimeTexts() {
        string[] markerKeys = new string[] { "BeforeNoon", "Noon", "Afternoon", "Evening" };

        TextMeshProUGUI[] texts = centerPanel.GetComponentsInChildren<TextMeshProUGUI>();
        foreach (TextMeshProUGUI text in texts) {
            for (int i = 0; i < markerKeys.Length; i++) {
                string markerKey = markerKeys[i];
                // A label matches when its name starts with the marker plus "Upper", so
                // "NoonUpper1" gets the heading and, from the second level on, also a start time.
                if (text.name.IndexOf(markerKey + "Upper") == 0) {
                    text.text = TP.GetValue(markerKey).ToUpper();
                    if (DS.level > 0 && text.name.IndexOf(markerKey + "Upper1") == 0) {
                        // Slot hours are counted from 7, so the stored daytime start is shifted by
                        // 7 to get the clock hour; the fixed calendar day only carries that hour
                        // into the culture formatting.
                        int hour = VIPLConst.START_OF_DAYTIME[i] + 7;
                        DateTime dateTime = new DateTime(1962, 6, 16, hour, 0, 0);
                        string timeAsStr = dateTime.ToString(shortTimePattern, patientCulture);
                        // Drops a leading zero, so "09" is shown as "9".
                        if (timeAsStr[0] == '0') {
                            timeAsStr = timeAsStr.Remove(0, 1);
                        }
                        // The localised "FromOClock" text receives the time and a second fixed
                        // argument as its format parameters.
                        text.text += "\n" + string.Format(TP.GetValue("FromOClock"), timeAsStr, "DE0DFF");
                    }
                }
            }
        }
        // Hour label i shows hour i + 7; the first label is moved one hour later and wrapped in
        // the "before appointment" text, and the last one (hour 20 with 14 labels) in the "after
        // appointment" text.
        for (int i = 0; i < timeTexts1.Count; i++) {
            int hour = i + 7;
            DateTime dt = new DateTime(1962, 6, 16, hour, 0, 0);
            if (i == 0) {
                dt = dt.AddHours(1);
            }
            string timeStr = dt.ToString(shortTimePattern, patientCulture);
            if (i == 0) {
                timeStr = string.Format(TP.GetValue("BeforeAppointment"), timeStr);
            }
            if (i == timeTexts1.Count - 1) {
                timeStr = string.Format(TP.GetValue("AfterAppointment"), timeStr);
            }
            TP.SetTextToValue(timeTexts1[i], timeStr);
        }
    }

    /// <summary>
    /// Debug control: the field holds a one-based level number; negative results clamp to the first
    /// level and too large ones to index 13, and the progress counter of the chosen level is reset
    /// before the level restarts.
    /// </summary>
    public void OnRestartLevelButtonClicked() {
        // int.Parse throws when the field is not a whole number.
        DS.level = int.Parse(levelInputField.text) - 1;
        if (DS.level < 0) {
            DS.level = 0;
        }
        else if (DS.level >= VIPLConst.NUM_RESULT_LEVELS) {
            DS.level = 13;
        }
        levelInputField.text = (DS.level + 1).ToString();
        DS.finishedLevel[DS.level] = 0;
        StartNewLevel();
    }

    /// <summary>
    /// The new result is appended by the data saver; TrialNo starts at the given count and
    /// StartTrial increments it, so a fresh level's first trial is 1 and a repeat continues the
    /// count.
    /// </summary>
    private void CreateNewResult(int additionalTrials = 0) {
        currentResult = DS.CreateAndAppendResult();
        currentResult.NumDates = levelDescription.numDates;
        currentResult.TrialNo = additionalTrials;
    }

    /// <summary>
    /// For each hour slot, either BLOCKED_SLOT, EMPTY_SLOT or the number of the task planned there,
    /// as returned by the VIPL_Tasks constructor.
    /// </summary>
    List<int> timeSlots;
    VIPL_Tasks workTasks;
    VIPL_LevelDescription levelDescription;

    string lastInstructionsTextOrder;

    /// <summary>
    /// Sets up a complete level: generates the tasks for the current level description, logs the
    /// generated day plan, shuffles the cards, creates a new result, rebuilds the UI and restarts
    /// the session timer.
    /// </summary>
    private void StartNewLevel() {
        levelInputField.text = (DS.level + 1).ToString();
        // The level field and restart button are only offered in development builds.
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);

        levelDescription = DS.LevelDescription;
        int counter;
        // The counter reports how many attempts the generator needed to build a valid task set.
        workTasks = new VIPL_Tasks(tasksVIPL, levelDescription, out timeSlots, out counter);
        if (maxCreateTaskTrials < counter) {
            maxCreateTaskTrials = counter;
        }
        string debugStr = "";
        // Debug line per slot, for example slot 2 reads "9-10" followed by blocked, empty, or the
        // task's number, name, time and duration.
        for (int i1 = 0; i1 < timeSlots.Count; i1++) {
            debugStr += string.Format("{0}-{1} ", i1 + 7, i1 + 8);
            switch (timeSlots[i1]) {
                case VIPL_TaskTime.BLOCKED_SLOT: debugStr += "--blocked--\n"; break;
                case VIPL_TaskTime.EMPTY_SLOT: debugStr += "-empty-\n"; break;
                default:
                    VIPL_Task task = workTasks.GetTaskByNo(timeSlots[i1]);
                    debugStr += string.Format("No:{3} {0} {1} Dauer:{2}\n", task.taskName, task.taskTimes[0].TaskTime, task.taskDurations[0], task.taskNo);
                    break;
            }
        }
        debugStr += "max num trials o create task: " + maxCreateTaskTrials.ToString();
        WriteDebugLog(debugStr);

        // The shuffle makes the source row order differ from the order of the solution in
        // timeSlots.
        workTasks.VIPLTasks.MultiListShuffle();
        CreateNewResult(0);
        BuildTaskElements();
        DS.lastTimeOfLevelChange = DateTime.Now;

        TrainingStartedMeasureTime();
        WriteDebugLog("StartNewLevel ends");
    }

    #region taskElements

    List<Image> sourcePosImages;
    List<Image> destPosImages;
    List<RectTransform> taskPanels;
    GameObject centerPanel;

    Vector2 canvasSize;

    /// <summary>
    /// Clears earlier placeholders and card panels, picks the planning view by complexity, creates
    /// one transparent destination placeholder per destination in each non-blocked slot and one
    /// source placeholder per date, and puts a card panel on each source placeholder.
    /// </summary>
    private void BuildTaskElements() {
        DestroyAllChilds(workingPanel.transform);
        DestroyAllChilds(tasksPanel0.transform);
        DestroyAllChilds(tasksPanel1.transform);
        List<RectTransform> slotRTsTmp;
        // Complexity below 3 uses the four daytime slots; complexity 3 and above uses the fourteen
        // hourly slots.
        if (levelDescription.complexity < 3) {
            planningView1.gameObject.SetActive(true);
            centerPanel = planningView1.transform.parent.gameObject;
            planningView2.gameObject.SetActive(false);
            slotRTsTmp = slotRTs0;
        }
        else {
            planningView1.gameObject.SetActive(false);
            planningView2.gameObject.SetActive(true);
            centerPanel = planningView2.transform.parent.gameObject;
            slotRTsTmp = slotRTs1;
        }

        FillDaytimeTexts();
        // Forces a layout pass so the slot and panel sizes read below reflect the view that was
        // just activated.
        Canvas.ForceUpdateCanvases();
        canvasSize = myCanvas.GetComponent<RectTransform>().sizeDelta;

        Vector2 refRectSize = slotRTsTmp[0].GlobalSize();
        // Destinations share a slot's width: for a 208 wide and 100 high slot with two
        // destinations, width = (208 − 8) / 2 = 100 and height = 92, so theSize = 92.
        float width = (refRectSize.x - 2 * SPACE_AROUND_SLOTS) / (1f * levelDescription.NumDestinationsPerSlot);
        float height = refRectSize.y - 2 * SPACE_AROUND_SLOTS;
        float theSize = Mathf.Min(width, height);
        // The small view's card row may be lower than a slot, and cards must fit into both.
        if (tasksPanel0.gameObject.activeInHierarchy) {
            theSize = Mathf.Min(theSize, tasksPanel0.sizeDelta.y);
        }
        Vector2 smallRectSize = new Vector2(width, theSize);
        // Centres placeholders vertically when they are lower than the slot.
        float shiftY = (height - theSize) / 2;

        destPosImages = new List<Image>();
        for (int i = 0; i < slotRTsTmp.Count; i++) {
            RectTransform rt = slotRTsTmp[i];
            // Blocked slots are greyed and get no placeholders, so destPosImages only covers free
            // slots; the slot colour is reset to white otherwise because the slot objects are
            // reused between levels.
            if (levelDescription.numBlockedDestination > 0 && timeSlots[i] == VIPL_TaskTime.BLOCKED_SLOT) {
                rt.gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_LIGHTGRAY;
                continue;
            }
            else {
                rt.gameObject.GetComponent<Image>().color = Color.white;
            }
            // The slot index is recovered from the name suffix, for example "Tasks Slot Panel 5"
            // gives 5.
            string val = rt.name.Remove(0, ORIGINSLOTNAME.Length);
            // Fourteen characters, one per hour slot from 7 o'clock; an X marks each hour this
            // placeholder covers, and evaluation compares it against the task's own mask.
            string timeOX = "OOOOOOOOOOOOOO";
            int indexI = int.Parse(val);
            if (levelDescription.complexity < 3) {
                // bsp indexI: 2 -> von 9-11 Uhr (== von START_OF_DAYTIME[i] auf START_OF_DAYTIME[i + 1] mache ein x
                for (int j = VIPLConst.START_OF_DAYTIME[indexI]; j < VIPLConst.START_OF_DAYTIME[indexI + 1]; j++) {
                    // In the daytime view a slot covers a range of hours: if START_OF_DAYTIME held
                    // 2 and 4 for this slot and the next, characters 2 and 3 would become X.
                    timeOX = timeOX.ReplaceAt(j, 'X');
                }
            }
            else {
                timeOX = timeOX.ReplaceAt(indexI, 'X');
            }

            Vector2 refRectPos = rt.GetPosition(CoordinateSystem.AsChildOfCanvas);
            // Moves the position inside the slot margin and turns the y value around against the
            // canvas height, so the vertical origin of the placeholder matches what CreateImage
            // expects.
            refRectPos = new Vector2(refRectPos.x + SPACE_AROUND_SLOTS, canvasSize.y - height + shiftY - refRectPos.y - SPACE_AROUND_SLOTS);

            // Half of one destination's width; destination j is centred at (2j + 1) times this
            // value, so with two destinations of width 100 the centres lie at 50 and 150 and the
            // left edges at 0 and 100.
            float smallRectWidth = (refRectSize.x - 2 * SPACE_AROUND_SLOTS) / (2f * levelDescription.NumDestinationsPerSlot);

            for (int j = 0; j < levelDescription.NumDestinationsPerSlot; j++) {
                Vector2 shiftSmall = new Vector2((2 * j + 1) * smallRectWidth - smallRectSize.x / 2, 0);
                Image image = HA_UI_Helpers.CreateImage(workingPanel.gameObject, "Empty", null, refRectPos + shiftSmall, smallRectSize, GlobalConst.HACOLOR_TRANSPARENT);
                // The placeholder carries its hour mask, read again in OnContinueButtonClicked.
                image.gameObject.AddComponent<VIPLPlaceholderHelper>().timeOX = timeOX;
                destPosImages.Add(image);
            }
        }
        AddMouseOverEvents(destPosImages);

        Vector2 tasksRTPos;
        Vector2 tasksRTSize;
        int numRows;
        int numCols;
        // The small view places all cards in one row; the hourly view uses two columns and
        // numDates / 2 rows (integer division), with the card height set to fill one row.
        if (levelDescription.complexity < 3) {
            tasksRTPos = tasksPanel0.GetPosition(CoordinateSystem.AsChildOfCanvas);
            tasksRTSize = tasksPanel0.GlobalSize();
            numRows = 1;
            numCols = levelDescription.numDates;
        }
        else {
            tasksRTPos = tasksPanel1.GetPosition(CoordinateSystem.AsChildOfCanvas);
            tasksRTSize = tasksPanel1.GlobalSize();
            numRows = levelDescription.numDates / 2;
            numCols = 2;
            smallRectSize.y = tasksRTSize.y / numRows;
        }
        Vector2 size = new Vector2(tasksRTSize.x / numCols, smallRectSize.y);
        // Turns the panel's y value around against the canvas height, with a half-card offset, so
        // the rows match the placeholder coordinates.
        tasksRTPos.y = canvasSize.y - tasksRTPos.y - tasksRTSize.y - smallRectSize.y / 2;
        float horShift = tasksRTSize.x / numCols;
        float verShift = tasksRTSize.y / numRows;
        sourcePosImages = new List<Image>();
        for (int r = 0; r < numRows; r++) {
            for (int c = 0; c < numCols; c++) {
                Vector2 smallRelPos = new Vector2((horShift / 2) + c * horShift - size.x / 2, (verShift / 2) + r * verShift);
                Image image = HA_UI_Helpers.CreateImage(workingPanel.gameObject, "Source" + (r * numCols + c), null, tasksRTPos + smallRelPos, size, GlobalConst.HACOLOR_TRANSPARENT);
                image.gameObject.AddComponent<VIPLPlaceholderHelper>();
                sourcePosImages.Add(image);
            }
        }
        AddMouseOverEvents(sourcePosImages);

        taskPanels = new List<RectTransform>();
        // Card i starts on source placeholder i, which records the card's task so that
        // OnDragDropEnd can tell whether anything is still waiting to be placed.
        for (int i = 0; i < levelDescription.numDates; i++) {
            GameObject taskPanel = Instantiate(taskPanelPrefab);
            taskPanel.transform.SetParent(workingPanel.transform, false);
            RectTransform taskPanelRT = taskPanel.GetComponent<RectTransform>();
            taskPanels.Add(taskPanelRT);
            RectTransform sourceImageRT = sourcePosImages[i].gameObject.GetComponent<RectTransform>();
            sourcePosImages[i].gameObject.GetComponent<VIPLPlaceholderHelper>().AttachedTask = workTasks.VIPLTasks[i];
            taskPanelRT.localPosition = sourceImageRT.localPosition;
            VIPLTaskPanelScript taskPanelScript = taskPanel.GetComponent<VIPLTaskPanelScript>();
            taskPanelScript.SetSize(sourceImageRT.sizeDelta);
            taskPanelScript.SetTask(workTasks.VIPLTasks[i], OnDragDropEnd, levelDescription.infoStayOpen);
            // Each card may snap to any destination or source placeholder, so a card can also be
            // moved back to the source row.
            List<Image> imagesForChecking = new List<Image>(destPosImages);
            imagesForChecking.AddRange(sourcePosImages);
            taskPanelScript.SetPlaceholders(imagesForChecking);
            // Cards receive the shared list of card panels, which grows as the loop adds more.
            taskPanelScript.SetOtherTasks(taskPanels);
        }
        StartTrial();
    }

    #endregion

    /// <summary>
    /// Prepares a trial of the current level: hides feedback and instructions, tells every card
    /// panel a new trial begins, hides the continue button until all cards are placed, and clears
    /// this result's error counters.
    /// </summary>
    private void StartTrial() {
        currentResult.TrialNo++;
        DrawProgressGradient();
        // The shown score is the session total plus what the current result has earned so far.
        scoreTextCurrent.text = (currentResult.GamePoints + DS.GamePoints).ToString();
        instructionPanel.gameObject.SetActive(false);
        ShowFeedback = false;
        foreach (var taskPanel in taskPanels) {
            taskPanel.GetComponent<VIPLTaskPanelScript>().NewTrial();
        }
        SetHeadlineText("DragAppointments");
        continueButtonCurrent.Text = TP.GetValue("Finished Button Text");
        continueButtonCurrent.gameObject.SetActive(false);
        continueButtonCurrent.AutoContinueEnabled = false;

        currentResult.NumWrongTimeErrors = 0;
        currentResult.NumWrongDurationErrors = 0;
        currentResult.NumWrongConnectionErrors = 0;

    }

    /// <summary>
    /// Shows a localised headline and speaks it only while this marker has been handled fewer than
    /// numSpeaks times; with the default of 1, a headline is spoken the first time it appears in
    /// the scene only.
    /// </summary>
    private void SetHeadlineText(string marker, int numSpeaks = 1) {

        TP.SetTextToValue(headlineText, TP.GetValue(marker));
        int speaks = 0;     // assuming 0 or less speaks until it has been said
        if (numSpokenDict.ContainsKey(marker)) {
            speaks = numSpokenDict[marker];
        }
        if (speaks < numSpeaks) {
            TP.SpeakTextOfAllChilds(headlineText.gameObject);
        }
        speaks++;               // it hasn't been said: now it has been said
        numSpokenDict[marker] = speaks;
    }

    /// <summary>
    /// Called by card panels when a drag ends; it reorders card drawing and shows the continue
    /// button only once no source placeholder holds a task.
    /// </summary>
    private void OnDragDropEnd() {
        SetSiblingPosByYPos();
        bool allDropped = true;
        foreach (Image image in sourcePosImages) {
            if (image.gameObject.GetComponent<VIPLPlaceholderHelper>().AttachedTask != null) {
                allDropped = false;
                break;
            }
        }
        continueButtonCurrent.gameObject.SetActive(allDropped);

        if (allDropped) {
            SetHeadlineText("ClickFinished");
        }
        else {
            SetHeadlineText("DragAppointments");
        }
    }

    // for each panel we set siuiing index: index 0: highest y-value: 

    private void SetSiblingPosByYPos() {
        // Sorts by descending y; the difference is rounded, so panels whose heights differ by less
        // than half a unit count as equal.
        taskPanels.Sort((RectTransform rt1, RectTransform rt2) => {
            return Mathf.RoundToInt(rt2.anchoredPosition.y - rt1.anchoredPosition.y);
        });
        // Moving each panel to the end in that order leaves the lowest panel last, so lower cards
        // are drawn above higher ones.
        foreach (var rt in taskPanels) {
            rt.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Development builds only: a pointer over a placeholder tints it faintly gold while no
    /// feedback is shown, and leaving it makes it transparent again.
    /// </summary>
    void AddMouseOverEvents(List<Image> imgList) {
        if (imgList == null || Debug.isDebugBuild == false) return;

        foreach (Image image in imgList) {
            // A local copy is captured so each listener changes its own image.
            Image localImg = image;
            EventTrigger trigger = image.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerEnter;
            entry.callback.AddListener((eventData) => { if (!ShowFeedback) localImg.color = GlobalConst.HACOLOR_GOLD.SetAlpha(.1f); });
            trigger.triggers.Add(entry);
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerExit;
            entry.callback.AddListener((eventData) => { localImg.color = GlobalConst.HACOLOR_TRANSPARENT; });
            trigger.triggers.Add(entry);
        }
    }

    /// <summary>
    /// Callback from the pause screen: adds the pause length in whole seconds to the current
    /// result, marks the pause as ended by restoring MinValue, and gives keyboard focus back to the
    /// button selected before the pause.
    /// </summary>
    public void OnPauseFinished() {
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");
    }

    Button buttonBeforePause;
    /// <summary>
    /// DateTime.MinValue means no pause is running; Update and OnPauseButtonClick both test for it.
    /// </summary>
    DateTime pauseStartTime = DateTime.MinValue;

    public void OnPauseButtonClick() {
        if (trainingDurationIsOver) return;
        if (pauseStartTime > DateTime.MinValue) return;           // double check! if pause is active
        pauseStartTime = DateTime.Now;
        // The pause screen receives the session end time and OnPauseFinished as its callback.
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, OnPauseFinished);
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked() {
        // Works on the object the event system currently has selected, which must carry a Button
        // component.
        Button button = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        SceneFader.instance.LoadSceneBefore(button);
    }

    /// <summary>
    /// The continue button and Space/Return both end here; when feedback is shown it goes on to
    /// EndEvalAction, otherwise it checks every placed card, marks its panel correct or wrong,
    /// counts errors by kind, then scores and saves the trial.
    /// </summary>
    public void OnContinueButtonClicked() {
        WriteDebugLog("OnContinueButtonClicked");
        // Guards matter because Update calls this on every Space or Return press, even while the
        // button is hidden.
        if (!continueButtonCurrent.gameObject.activeInHierarchy) return;
        if (instructionPanel.gameObject.activeInHierarchy) return;                                    // fix for bug: if instr panel is displayed: key press shows some feedback in panles
        continueButtonCurrent.AutoContinueEnabled = false;
        continueButtonCurrent.gameObject.SetActive(false);
        TP.Silence();
        if (ShowFeedback) {
            EndEvalAction();
        }
        else {
            int curMin = 0;
            int nextMin = 0;
            int emptyTimeSlot = 0;
            List<VIPLTaskPanelScript> panelScripts = new List<VIPLTaskPanelScript>();
            // Destination placeholders are walked in slot order and treated in pairs: at each even
            // index the minutes carried over from the previous pair become the start of curMin.
            for (int i = 0; i < destPosImages.Count; i++) {
                if (i % 2 == 0) {
                    curMin = nextMin;
                    nextMin = 0;
                }
                VIPLPlaceholderHelper helper = destPosImages[i].gameObject.GetComponent<VIPLPlaceholderHelper>();
                if (helper != null && helper.AttachedTask != null) {
                    emptyTimeSlot = 0;
                    // Tasks longer than an hour fill this slot and carry the rest into the next
                    // pair, for example 90 minutes adds 60 here and carries 30; a shorter task
                    // that follows in a pair overwrites that carry.
                    if (helper.AttachedTask.taskDurations[0] > 60) {
                        curMin += 60;
                        nextMin = helper.AttachedTask.taskDurations[0] - 60;
                    }
                    else {
                        curMin += helper.AttachedTask.taskDurations[0];
                        nextMin = 0;
                    }
                    VIPLTaskPanelScript panelScript = null;
                    // Finds the card panel showing the same task object, so it can be marked
                    // correct or wrong.
                    foreach (var task in taskPanels) {
                        VIPLTaskPanelScript p = task.GetComponent<VIPLTaskPanelScript>();
                        if (p.theTask == helper.AttachedTask) {
                            panelScript = p;
                            break;
                        }
                    }
                    bool taskOk = false;
                    // The timing is right when the task's hour mask and the placeholder's mask
                    // share at least one X.
                    for (int j = 0; j < helper.AttachedTask.taskTimes[0].timeOX.Length; j++) {
                        if (helper.AttachedTask.taskTimes[0].timeOX[j] == 'X' && helper.timeOX[j] == 'X') {
                            taskOk = true;
                            break;
                        }
                    }
                    if (taskOk == false) {
                        currentResult.NumWrongTimeErrors++;
                    }
                    // Duration only counts for hourly levels with two destinations per slot: a
                    // pair may hold at most 60 minutes including the carry, so a carried 30 plus a
                    // 45-minute task gives 75 and a duration error.
                    if (taskOk && levelDescription.complexity == 3 && levelDescription.NumDestinationsPerSlot == 2) {
                        taskOk = curMin <= 60;
                        if (taskOk == false) {
                            currentResult.NumWrongDurationErrors++;
                        }
                    }
                    // Connected tasks need their partner task, matched by name, in an earlier
                    // placeholder (Before) or a later one (otherwise); placeholder order follows
                    // slot order, so this compares times.
                    if (taskOk && helper.AttachedTask.taskTimes[0].timekind == VIPLConst.TimeKind.Connected) {
                        bool foundConnected = false;
                        if (helper.AttachedTask.connectedTaskKind == VIPLConst.ConnectedTaskKind.Before) {   // search before: index smmaller:i
                            for (int j = 0; j < i; j++) {
                                VIPLPlaceholderHelper connectedHelper = destPosImages[j].gameObject.GetComponent<VIPLPlaceholderHelper>();
                                if (connectedHelper != null && connectedHelper.AttachedTask != null && connectedHelper.AttachedTask.taskName == helper.AttachedTask.connectedTaskName) {
                                    foundConnected = true;
                                    break;
                                }
                            }

                        }
                        else {                                                        // search after: index greater: i
                            for (int j = i + 1; j < destPosImages.Count; j++) {
                                VIPLPlaceholderHelper connectedHelper = destPosImages[j].gameObject.GetComponent<VIPLPlaceholderHelper>();
                                if (connectedHelper != null && connectedHelper.AttachedTask != null && connectedHelper.AttachedTask.taskName == helper.AttachedTask.connectedTaskName) {
                                    foundConnected = true;
                                    break;
                                }
                            }
                        }
                        taskOk = foundConnected;
                        if (taskOk == false) {
                            currentResult.NumWrongConnectionErrors++;
                        }
                    }
                    // Each card gets only one error, because later checks run only while taskOk is
                    // still true.
                    if (taskOk) {
                        panelScript.SetTaskState(VIPLTaskPanelScript.TaskState.tsCorrect);
                    }
                    else {
                        panelScript.SetTaskState(VIPLTaskPanelScript.TaskState.tsWrong);
                    }
                    panelScripts.Add(panelScript);
                }
                else {
                    // Two empty placeholders in a row drop any carried minutes, so a long task
                    // only carries into the pair directly after it.
                    emptyTimeSlot++;
                    if (emptyTimeSlot > 1) {
                        nextMin = 0;
                    }
                }
            }

            // The tuple holds the result's new points and, per checked card, the point change and
            // the running total for the animation.
            HA.Tuple<int, int[], int[]> tuple = CalculatePointsAnimAndNewPointsTotal(panelScripts);
            currentResult.GamePoints = tuple.a;
            StartCoroutine(MakeCoinsFly(panelScripts, tuple.b, tuple.c));
            EvaluateAndSaveResult();
        }
    }


    /// <summary>
    /// Walks the checked cards in placement order: a correct card adds gamepointsPerAppointment and
    /// a wrong one subtracts half of it (integer division, so 5 gives −2), and the session total
    /// never drops below zero. With 10 session points, 0 trial points, 4 per card and cards
    /// correct, correct, wrong, totals go 14, 18, 16 and 6 is returned.
    /// </summary>
    private HA.Tuple<int, int[], int[]> CalculatePointsAnimAndNewPointsTotal(List<VIPLTaskPanelScript> panelScripts) {
        int newPointsTotal = currentResult.GamePoints + DS.GamePoints;
        int[] pointAnimValues = new int[panelScripts.Count];
        int[] newTotalValues = new int[panelScripts.Count];
        for (int i = 0; i < panelScripts.Count; i++) {
            int gameAmount = levelDescription.gamepointsPerAppointment;
            if (panelScripts[i].IsWrong) {
                gameAmount /= -2;
            }
            if (newPointsTotal + gameAmount < 0) {
                gameAmount = -newPointsTotal;
            }
            newPointsTotal += gameAmount;
            pointAnimValues[i] = gameAmount;
            newTotalValues[i] = newPointsTotal;
        }
        return new HA.Tuple<int, int[], int[]>(newPointsTotal - DS.GamePoints, pointAnimValues, newTotalValues);
    }

    /// <summary>
    /// Starts one points animation per card, half a second apart, from each card to the coin.
    /// </summary>
    private IEnumerator MakeCoinsFly(List<VIPLTaskPanelScript> panelScripts, int[] pointsAnimValues, int[] newTotals) {
        for (int panelNo = 0; panelNo < panelScripts.Count; panelNo++) {
            showPointsAnim(pointsAnimValues[panelNo], newTotals[panelNo], panelScripts[panelNo].gameObject.GetComponent<RectTransform>());
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Flies a points label from the card to the current coin; both positions are moved to a
    /// canvas-centred origin by adding (size − canvasSize) / 2, the target's y is negated, and its
    /// x is mirrored when the coin sits on the right side.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, int newTotal, RectTransform coinStartRT) {
        RectTransform coinEndRT = coinCurrent.GetComponent<RectTransform>();
        Vector2 coinEndPos = coinEndRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 coinEndSize = coinEndRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        coinEndPos += (coinEndSize - canvasSize) / 2;

        Vector3 tmpend = new Vector3(coinEndPos.x, -coinEndPos.y, 0);
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight) {
            tmpend.x *= -1f;
        }
        Vector2 coinStartPos = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas);
        Vector2 coinStartSize = coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas);
        coinStartPos += (coinStartSize - canvasSize) / 2;

        Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}", canvasSize.x, canvasSize.y, coinStartPos.x, coinStartPos.y, tmpend.x, tmpend.y));

        GameObject coin = Instantiate(pointsTextMoverPrefab);
        coin.transform.SetParent(workingPanel.transform, false);
        PointsTextMover coinScript = coin.GetComponent<PointsTextMover>();
        StartCoroutine(coinScript.showPointsAnim(coinStartPos, tmpend, pointsDifference, newTotal, 1.7f, scoreTextCurrent));
    }

    /// <summary>
    /// Toggles the instruction panel; when opening, it joins the localised parts listed for this
    /// level's instruction kind, plus part 12 and a closing part, with blank lines between them.
    /// </summary>
    public void OnInstructionButtonClicked() {
        if (instructionPanel.gameObject.activeInHierarchy) {
            instructionPanel.gameObject.SetActive(false);
        }
        else {
            lastInstructionsTextOrder = VIPLConst.InstructionsTextOrder[levelDescription.instructionKind] + ";12;End";
            string[] instrSteps = lastInstructionsTextOrder.Split(';');
            string instrText = null;
            for (int i = 0; i < instrSteps.Length; i++) {
                string partText = TP.GetValue(VIPLConst.INSTR_MARKER_START + instrSteps[i]);
                // The closing part has a placeholder that receives the localised "ToExercise"
                // text.
                if (instrSteps[i] == "End") {
                    partText = string.Format(partText, TP.GetValueModuleGlobal("ToExercise"));
                }
                instrText += partText;
                if (i < instrSteps.Length - 1) instrText += "\n\n";
            }
            // The continue button on the panel closes it again and can continue automatically
            // after the instruction.
            HeadAppButton.ButtonDescription description = new HeadAppButton.ButtonDescription(
                GlobalConst.CONTINUE_ICON,
                TP.GetValueModuleGlobal("ToExercise"),
                10,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                () => { instructionPanel.gameObject.SetActive(false); }
            );
            instructionPanel.ShowInstructionText(instrText, InstructionPanelScript.HeadlineKind.HKinstruction, description);
            SetHelpAndInsructionPos();
        }
    }

    /// <summary>
    /// Same toggle as the instructions, but it joins the help parts listed for this level's help
    /// text number.
    /// </summary>
    public void OnHelpButtonClicked() {
        if (instructionPanel.gameObject.activeInHierarchy) {
            instructionPanel.gameObject.SetActive(false);
        }
        else {
            string[] helpOrders = VIPLConst.HelpOrder[levelDescription.helpTextNo].Split(';');
            string helpText = null;
            for (int i = 0; i < helpOrders.Length; i++) {
                helpText += TP.GetValue(VISPConst.HELP_MARKER_START + helpOrders[i]);
                if (i < helpOrders.Length - 1) helpText += "\n\n";
            }
            HeadAppButton.ButtonDescription description = new HeadAppButton.ButtonDescription(
                GlobalConst.CONTINUE_ICON,
                TP.GetValueModuleGlobal("ToExercise"),
                10,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                () => { instructionPanel.gameObject.SetActive(false); }
            );
            instructionPanel.ShowInstructionText(helpText, InstructionPanelScript.HeadlineKind.HKhelp, description);
            SetHelpAndInsructionPos();
        }
    }

    /// <summary>
    /// In the daytime view the panel takes half the screen width above the headline's position, on
    /// the right half when the patient neglects the right side, else on the left; in the hourly
    /// view it spans the full width and half the height.
    /// </summary>
    void SetHelpAndInsructionPos() {
        RectTransform ipRoundRT = instructionPanel.gameObject.GetComponent<RectTransform>();
        if (levelDescription.complexity < 3) {
            float height = headlineText.transform.parent.gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas).y;
            ipRoundRT.SetSize(new Vector2(Screen.width / 2, height), CoordinateSystem.IgnoreAnchorsAndPivot);
            if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight) {
                ipRoundRT.SetPosition(new Vector2(Screen.width / 2, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            }
            else {
                ipRoundRT.SetPosition(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
            }
        }
        else {
            ipRoundRT.SetSize(new Vector2(Screen.width, Screen.height / 2), CoordinateSystem.IgnoreAnchorsAndPivot);
            ipRoundRT.SetPosition(new Vector2(0, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
        }

    }

    /// <summary>
    /// Indexed by the integer value of HA_LevelChangeKind; positions 1 to 5 hold "unused", so only
    /// values 0 and 6 to 9 lead to real message markers.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] { "MsgDiffStay", "unused", "unused", "unused", "unused", "unused", "MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached" };

    /// <summary>
    /// Shows the feedback state and picks its message: while time remains, the result is saved and
    /// the level may change; a stay gets a suffix for error-free or erroneous play, and errors make
    /// the button offer a new trial; after time is over, the time-over message and a clock icon are
    /// shown.
    /// </summary>
    private void EvaluateAndSaveResult() {
        ShowFeedback = true;
        string markerName;
        if (!trainingDurationIsOver) {
            int previousLevel = DS.level;
            // This call both saves the result and may change DS.level, so the level before it is
            // kept for the progress display.
            HA_LevelChangeKind levelChangeKind = DS.SwitchDifficulies_SaveResult(currentResult);
            DrawProgressGradient(previousLevel);
            markerName = LEVELCHANGE_MARKER_NAMES[(int)levelChangeKind];
            continueButtonCurrent.Text = TP.GetValue("New Task Button Text");
            switch (levelChangeKind) {
                case HA_LevelChangeKind.lckStay:
                    if (currentResult.NumErrors == 0) {
                        markerName += "WithoutErrors";
                    }
                    else {
                        markerName += "WithErrors";
                        continueButtonCurrent.Text = TP.GetValue("New Trial Button Text");
                    }
                    break;
            }

        }
        else {
            markerName = "MsgTimeOver";
            continueButtonCurrent.Text = TP.GetValue("TimeOverEnd");
            continueButtonCurrent.Icon = GlobalConst.CLOCK_ICON;
        }
        TP.SetTextToMarker(feedbackText, markerName);
        TP.SpeakTextOfAllChilds(feedbackText.transform.parent.gameObject);
        continueButtonCurrent.gameObject.SetActive(true);
        // The continue button now continues by itself after 20, so feedback does not wait forever.
        continueButtonCurrent.AutoContinueDuration = 20;
        continueButtonCurrent.AutoContinueEnabled = true;
    }

    /// <summary>
    /// Leaves the feedback state: after time is over it restarts the session and loads the module
    /// choice scene; otherwise an error-free trial starts a new level, which may be a changed one,
    /// and a trial with errors repeats on a new result that keeps counting trials.
    /// </summary>
    private void EndEvalAction() {
        if (trainingDurationIsOver) {
            DS.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        }
        else {
            if (currentResult.NumErrors == 0) {
                StartNewLevel();
            }
            else {
                CreateNewResult(currentResult.TrialNo);
                // The new result gets a start time here because the timer restart, which also sets
                // it, only happens in StartNewLevel.
                if (currentResult != null && currentResult.StartDT == DateTime.MinValue) {
                    currentResult.StartDT = DateTime.Now;
                }
                StartTrial();
            }
        }
    }
    private TextMeshProUGUI feedbackText;
    private bool showFB;
    /// <summary>
    /// Switching feedback on or off also swaps which text and task panel are used, so it needs
    /// levelDescription set; on hides the card row and shows the text on its background, and after
    /// time is over it also hides the working panel; off restores the row and the purple "Your
    /// Tasks" text.
    /// </summary>
    private bool ShowFeedback {
        get { return showFB; }
        set {
            GameObject otherTaskPanel;
            if (levelDescription.complexity < 3) {
                feedbackText = feedbackText0;
                otherTaskPanel = tasksPanel0.gameObject;
            }
            else {
                feedbackText = feedbackText1;
                otherTaskPanel = tasksPanel1.gameObject;
            }
            Image feedbackImage = feedbackText.transform.parent.gameObject.GetComponent<Image>();
            showFB = value;
            if (showFB) {
                otherTaskPanel.SetActive(false);
                feedbackImage.enabled = true;
                feedbackText.color = Color.black;
                workingPanel.gameObject.SetActive(!trainingDurationIsOver);
            }
            else {
                otherTaskPanel.SetActive(true);
                feedbackImage.enabled = false;
                feedbackText.color = GlobalConst.HACOLOR_PURPLE;
                TP.SetTextToMarker(feedbackText, "Your Tasks Text");
                workingPanel.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Restarts the session timer; the coroutine is started by name so the StopCoroutine call with
    /// the same name can stop an earlier run.
    /// </summary>
    public void TrainingStartedMeasureTime() {
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult != null && currentResult.StartDT == DateTime.MinValue) {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Waits one frame, then checks the session end time once per second; when it has passed it
    /// sets the flag and shows the time-over feedback.
    /// </summary>
    private IEnumerator EndTrainingAfterTime() {
        yield return null;
        while (DateTime.Now < DS.TrainingEndTime) {
            yield return new WaitForSeconds(1);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        EvaluateAndSaveResult();
    }

    /// <summary>
    /// Space or Return act as the continue button; the minus keys start a pause or end the running
    /// one.
    /// </summary>
    private void Update() {
        if((Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))) {
            OnContinueButtonClicked();
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) {
            if (pauseStartTime == DateTime.MinValue) {
                OnPauseButtonClick();
            }
            else {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }
    }

    public RectTransform progressPanelHorziontal;
    public RectTransform progressPanelVertical;

    /// <summary>
    /// Fills the horizontal progress bar with the number of finished rounds of the given level,
    /// defaulting to the current level, against the current level description's repeat count.
    /// </summary>
    private void DrawProgressGradient(int level = -1) {
        if (level == -1) {
            level = DS.level;
        }
        HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, levelDescription.repeatsUntilLevelChange, levelDescription.repeatsUntilLevelChange, DS.finishedLevel[level], horizontal: true);
    }

    /// <summary>
    /// Cycles a horizontal value upward and a vertical value downward between −10 and 20 once per
    /// second, redraws both progress bars and writes the values into the headline.
    /// </summary>
    private IEnumerator ProgressGradientTest() {
        int minPoints = -10;
        int maxPoints = 20;
        int horPoints = 9;
        int verPoints = -4;
        while (true) {
            yield return new WaitForSeconds(1);
            horPoints += 1;
            if (horPoints > maxPoints) {
                horPoints = minPoints;
            }
            verPoints -= 1;
            if (verPoints < minPoints) {
                verPoints = maxPoints;
            }
            HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, maxPoints, -minPoints, horPoints, horizontal: true);
            HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelVertical, maxPoints, -minPoints, verPoints, horizontal: false);
            headlineText.text = string.Format("horPoints: {0}   verPoints: {1}", horPoints, verPoints);
        }
    }
}
