/*
 * Runs one level of a three-kind word training: sorting words into groups, filling in a word from
 * coded letter keys, or filling a crossword grid. Start prepares the text parser and the
 * side-dependent controls, then StartNewLevel creates a result record and a task for DS.level,
 * starts the session timer and builds the panel for that task's kind. Each kind steps through its
 * items using DS.currentItemIndex and currentResult, and ends in EvaluateAndSaveResult. That call
 * shows a feedback panel whose button either starts the next level or leaves the scene once time
 * is over. Update turns physical keys into the same calls as the on-screen buttons and recomputes
 * grid cell sizes whenever a panel's size changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Shapes2D;
using UnityEngine.SceneManagement;

/// <summary>
/// Every serialized reference below must be assigned in the scene. Start does nothing at all when
/// no TextParser instance exists.
/// </summary>
public class VISPTrainingSceneScript : MonoBehaviour
{

    /// <summary>
    /// Placeholder whose rectangle SetHelpAndInsructionPos(true) copies onto the instruction panel.
    /// It is switched on while building the UI and switched off again by StartTrial and whenever
    /// the panel closes.
    /// </summary>
    [SerializeField]
    private GameObject instructionPanelPosition;

    /// <summary>
    /// Only one of these three task panels is active per level, chosen in BuildTaskElements. Each
    /// one's grandparent becomes tasksPanelShadow.
    /// </summary>
    [SerializeField]
    private RectTransform groupButtonsPanel;
    [SerializeField]
    private RectTransform buildWordsPanel;
    [SerializeField]
    private RectTransform crosswordPuzzlePanel;

    [SerializeField]
    private RectTransform questionPanel;
    [SerializeField]
    private RectTransform answersPanel;

    /// <summary>
    /// Left and right score texts, coins and help buttons; EnableLeftRightElements copies one of
    /// each pair into the matching "current" fields.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI scoreTextLeft;
    [SerializeField]
    private TextMeshProUGUI scoreTextRight;
    [SerializeField]
    private GameObject coinLeft;
    [SerializeField]
    private GameObject coinRight;
    [SerializeField]
    private GameObject leftHelpButton;
    [SerializeField]
    private GameObject rightHelpButton;
    [SerializeField]
    private Button endPauseButton;

    [SerializeField]
    private Canvas myCanvas;
    [SerializeField]
    private UnsplashImageLoader unsplashImageLoader;
    [SerializeField]
    private HeadappInputModule keyboardInput;
    [SerializeField]
    private TMP_InputField levelInputField;
    [SerializeField]
    private GameObject restartLevelButton;

    /// <summary>
    /// Pause and continue buttons are placed on the side opposite to the score and help elements.
    /// </summary>
    [SerializeField]
    private GameObject leftPauseBtnPanel;
    [SerializeField]
    private GameObject rightPauseBtnPanel;

    [SerializeField]
    private GameObject leftContinueBtn;
    [SerializeField]
    private GameObject rightContinueBtn;

    /// <summary>
    /// Hidden at the start of each level and shown after the first answer is checked.
    /// </summary>
    [SerializeField]
    private RectTransform progressPanelHorziontal;

    [SerializeField]
    private InstructionPanelScript instructionPanel;

    [SerializeField]
    private TextMeshProUGUI theGroupQuestionText;
    [SerializeField]
    private TextMeshProUGUI crosswordFeedbackText;
    [SerializeField]
    private TextMeshProUGUI groupnameText;

    [SerializeField]
    private GameObject noMatchButton;


    /// <summary>
    /// The prefabs are looked up by component: the group button needs Button, Shape and a
    /// TextMeshProUGUI child; the letter panel, input panel and crossword letter prefabs carry
    /// their VISP scripts; the crossword key prefab needs HeadAppButton and Shape.
    /// </summary>
    [SerializeField]
    private GameObject VISPGroupButtonPrefab;
    [SerializeField]
    private GameObject VISPLetterPanelPrefab;
    [SerializeField]
    private GameObject VISPInputPanelPrefab;
    [SerializeField]
    private GameObject VISPCrosswordLetterPrefab;
    [SerializeField]
    private GameObject VISPLetterButtonPrefab;

    [SerializeField]
    protected GameObject pointsTextMoverPrefab;

    [SerializeField]
    private RectTransform inputPanel;
    [SerializeField]
    private RectTransform crosswordPanel;
    [SerializeField]
    private RectTransform keyboardPanel;
    /// <summary>
    /// Keys for the word-building task are spread over these panels in order. The count is used as
    /// a divisor, so at least one panel must be assigned.
    /// </summary>
    [SerializeField]
    private RectTransform[] keyboardPanels;

    [SerializeField]
    private TextMeshProUGUI headlineText;

    /// <summary>
    /// Per headline marker, how many times SetHeadlineText has been called. The dictionary is never
    /// cleared, so a headline is spoken at most its allowed number of times per scene, across all
    /// levels.
    /// </summary>
    private Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();

    /// <summary>
    /// Set by EndTrainingAfterTime. It blocks new pauses and makes ShowFeedbackText end the session
    /// instead of starting another level.
    /// </summary>
    private bool trainingDurationIsOver = false;
    /// <summary>
    /// DateTime.MinValue means not paused; any later value is the moment the current pause began.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// The side-dependent elements picked by EnableLeftRightElements; all later code goes through
    /// these rather than the left/right fields.
    /// </summary>
    private TextMeshProUGUI scoreTextCurrent = null;
    private GameObject coinCurrent = null;
    private GameObject currentHelpButton = null;
    private GameObject currentContinueButton = null;

    private AutoContinueButton continueButtonAutoContinue = null;

    /// <summary>
    /// Grid layouts cached in EnableLeftRightElements. Update tests them for null because it can
    /// run before they are assigned.
    /// </summary>
    private GridLayoutGroup questionPanelGLG = null;
    private GridLayoutGroup answersPanelGLG = null;
    private GridLayoutGroup inputPanelGLG = null;
    private GridLayoutGroup crosswordPanelGLG = null;
    private GridLayoutGroup keyboardPanelGLG = null;

    /// <summary>
    /// Last panel sizes seen by Update. Setting them to zero forces the cell sizes to be recomputed
    /// on the next frame.
    /// </summary>
    private Vector2 oldAnswerPanelSize = Vector2.zero;
    private Vector2 oldInputPanelSize = Vector2.zero;
    private Vector2 oldCrosswordPanelSize = Vector2.zero;

    /// <summary>
    /// The grandparent of the active task panel; the end-of-level feedback panel is laid over it.
    /// </summary>
    private RectTransform tasksPanelShadow;

    private Shape noMatchButtonShape;

    private HA_VISP_Result currentResult;
    private VISP_LevelDescription levelDescription;
    private VISPTask currentTask;
    private string lastInstructionsTextOrder;

    /// <summary>
    /// Indexed directly by the integer value of the level-change kind returned when a result is
    /// saved, so each position must match that enum's numbering. Ten entries cover values 0 to 9.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = {
        "MsgDiffStay",
        "unused","unused","unused","unused","unused",
        "MsgDiffUp",
        "MsgDiffDown",
        "MsgMaxReached",
        "MsgMinReached"
    };

    private Vector2 workingPanelSize = new Vector2();

    private List<Shape> groupBtnShapes;

    /// <summary>
    /// groupWordReady stays false while the group question fades, so clicks during the fade are
    /// ignored. clickedGroupShape holds the button whose answer feedback is still pending.
    /// </summary>
    private CanvasGroup theGroupQuestionCG = null;
    private bool groupWordReady = false;
    private Shape clickedGroupShape = null;

    /// <summary>
    /// One input box per letter of the current word. cryptedWordLetterIdx is the next box to fill;
    /// it starts at 1 because box 0 is pre-filled, and it runs up to the box count, which means the
    /// word is full.
    /// </summary>
    private List<VISPInputPanelScript> cryptedWordScripts;
    private int cryptedWordLetterIdx;

    /// <summary>
    /// The selected word and cell in the crossword. crosswordLetterScripts lists the cells of each
    /// word, so a cell where two words cross appears in both lists. allCrosswordLetters is the full
    /// grid, indexed as [row][col].
    /// </summary>
    private int currentCrosswordIdx;
    private int currentCrosswordLetterIdx;
    private List<List<VISPCrosswordLetterScript>> crosswordLetterScripts;
    private List<List<VISPCrosswordLetterScript>> allCrosswordLetters;

    /// <summary>
    /// Key shapes in the same order as the crossword keyboard: the tab key first, then
    /// DS.letterList, then the square and backspace keys.
    /// </summary>
    private List<Shape> letterButtons;
    /// <summary>
    /// Records whether the instruction panel was open when a pause began, so OnPauseFinished can
    /// reopen it.
    /// </summary>
    private bool pauseWhileInstruction;
    /// <summary>
    /// Toggles between the two presses of the continue button: the first press checks the answer,
    /// the second moves on.
    /// </summary>
    private bool showingItemFeedback;

    private bool altKeyIsDown;

    /// <summary>
    /// FPS is taken from the smoothed frame time; for example, 0.02 s gives 50.
    /// </summary>
    public void WriteDebugLog(string pos)
    {
        float fpsCurrent = (1f / Time.smoothDeltaTime);
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fpsCurrent)));
    }

    private HA_VISP_Param CurrentParam
    {
        get { return DS.current_VISP_Param; }
    }

    /// <summary>
    /// Returns null when there is no data saver or no chosen user; callers then treat the patient
    /// as having no neglect side.
    /// </summary>
    private HA_Patient CurrentPatient
    {
        get
        {
            if (UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null)
                return null;
            return UserDataSaver.instance.choosenUser.patient;
        }
    }

    private VISPDataSaver DS
    {
        get { return VISPDataSaver.instance; }
    }

    private TextParser TP
    {
        get { return TextParser.Instance; }
    }


    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the children still count in
    /// childCount for the rest of that frame.
    /// </summary>
    void DestroyAllChilds(Transform parent)
    {
        foreach (Transform childTransform in parent)
        {
            Destroy(childTransform.gameObject);
        }
    }


    private void Start()
    {

        // If no TextParser is present, it means we are in the wrong scene and therefore nothing needs to be done
        if (TextParser.Instance == null)
        {
            return;
        }

        // Prepares the parser for the VISP module before any text below is set or spoken.
        TP.InitalizeScene("VISP", true, TextParser.TTSButtonKind.Visible);

        // Must run before StartNewLevel, which relies on scoreTextCurrent, currentContinueButton
        // and the cached grid layouts set here.
        EnableLeftRightElements();

        StartNewLevel();
    }

    /// <summary>
    /// For a patient with right neglect, the pause and continue buttons move to the left and the
    /// coin, score and help button move to the right; every other case, including no patient, uses
    /// the mirrored layout. It also caches components and chooses the keyboard layout for the
    /// screen shape.
    /// </summary>
    private void EnableLeftRightElements()
    {
        HA_NeglectSide neglect = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null)
            neglect = CurrentPatient.neglectSide;

        leftPauseBtnPanel.SetActive(neglect==HA_NeglectSide.nsRight);
        rightPauseBtnPanel.SetActive(neglect != HA_NeglectSide.nsRight);
        coinLeft.transform.parent.parent.gameObject.SetActive(neglect!=HA_NeglectSide.nsRight);
        coinRight.transform.parent.parent.gameObject.SetActive(neglect==HA_NeglectSide.nsRight);

        leftContinueBtn.transform.parent.gameObject.SetActive(neglect==HA_NeglectSide.nsRight);
        rightContinueBtn.transform.parent.gameObject.SetActive(neglect!=HA_NeglectSide.nsRight);

        leftHelpButton.transform.parent.parent.gameObject.SetActive(neglect!=HA_NeglectSide.nsRight);
        rightHelpButton.transform.parent.parent.gameObject.SetActive(neglect==HA_NeglectSide.nsRight);
        if (neglect == HA_NeglectSide.nsRight)
        {
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;
            currentContinueButton = leftContinueBtn;
        } else {
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
            currentContinueButton = rightContinueBtn;
        }

        // The chosen continue button must carry an AutoContinueButton; its Duration and enabled
        // flag are set after each answer check.
        continueButtonAutoContinue = currentContinueButton.GetComponent<AutoContinueButton>();

        questionPanelGLG =  questionPanel.gameObject.GetComponent<GridLayoutGroup>();
        answersPanelGLG =  answersPanel.gameObject.GetComponent<GridLayoutGroup>();
        inputPanelGLG = inputPanel.gameObject.GetComponent<GridLayoutGroup>();
        crosswordPanelGLG = crosswordPanel.gameObject.GetComponent<GridLayoutGroup>();
        keyboardPanelGLG = keyboardPanel.gameObject.GetComponent<GridLayoutGroup>();

        // Update treats constraintCount as the number of keyboard rows. A 1920×1080 screen (ratio
        // about 1.78) gets 2 rows and also gives the keyboard's parent a flexible height weight of
        // 30.
        if (Screen.width / (Screen.height * 1f) < 1.5f) // very small aspect ratio, e.g. iPad: width=1024, height=768: ratio = 1,3333
        {
            keyboardPanelGLG.constraintCount = 3;
        } else {
            keyboardPanelGLG.constraintCount = 2;
            keyboardPanel.parent.gameObject.GetComponent<LayoutElement>().flexibleHeight = 30f;
        }
        instructionPanelPosition.SetActive(true);

        // The no-match button uses the same fill colors as the group buttons.
        noMatchButtonShape = noMatchButton.GetComponent<Shape>();
        noMatchButtonShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
        noMatchButtonShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
    }

    /// <summary>
    /// The level field holds a 1-based number. It is clamped to the stored range 0 to 7, written
    /// back, and the level is marked available before restarting. For example, "12" becomes 11,
    /// then 7, and the field shows 8. int.Parse throws on text that is not a number.
    /// </summary>
    public void OnRestartLevelButtonClicked()
    {
        DS.level = int.Parse(levelInputField.text) - 1;
        if (DS.level < 0)
            DS.level = 0;
        else if (DS.level >= 8)
            DS.level = 7;
        levelInputField.text = (DS.level+1).ToString();
        DS.levelAvailable[DS.level] = true;

        StartNewLevel();

    }



    /// <summary>
    /// The level field and restart button are shown only in debug builds.
    /// </summary>
    private void StartNewLevel()
    {
        levelInputField.text = (DS.level+1).ToString();
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);

        levelDescription = DS.LevelDescription;
        currentResult = null;
        // Any exception from creating the result is caught and ignored, leaving currentResult
        // null; TrainingStartedMeasureTime checks for null before stamping the start time.
        try
        {
            currentResult = DS.CreateAndAppendResult();
        }
        catch {}

        // The task for the current level is created fresh each time, and the moment of the level
        // change is recorded in DS.
        DS.trainingTask = new List<VISPTask>();
        currentTask = new VISPTask(DS.level);
        DS.lastTimeOfLevelChange = DateTime.Now;

        progressPanelHorziontal.gameObject.SetActive(false);

        // Restarts the session timer coroutine so only one is running.
        TrainingStartedMeasureTime();

        // The panels are built in a coroutine so that work happens at the end of the frame.
        StartCoroutine(BuildTaskElements());
        WriteDebugLog("StartNewLevel ends");

    }

    /// <summary>
    /// Hides every task panel and the continue button, then draws only the panel for the task's
    /// kind. The second end-of-frame wait lets the new children go through layout. Only after that
    /// are the stored sizes zeroed, so Update fits the cells to the settled panel sizes.
    /// </summary>
    private IEnumerator BuildTaskElements()
    {
        yield return new WaitForEndOfFrame();

        groupButtonsPanel.gameObject.SetActive(false);
        buildWordsPanel.gameObject.SetActive(false);
        crosswordPuzzlePanel.gameObject.SetActive(false);
        currentContinueButton.SetActive(false);


        // Copies the item count from the level description into the result before any item is
        // shown.
        currentResult.NumItems = levelDescription.numItems;

        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                DrawGroupButtonsPanel();
                SetHeadlineText("HeadlineGroups", 1);
                break;
            case VISPTask.TrainingKind.tkAssembleWords:
                DrawBuildWordsPanel();
                SetHeadlineText("HeadlineWords", 1);
                break;
            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                DrawCrosswordPuzzlePanel();
                SetHeadlineText("HeadlineCrosswords", 1);
                break;
        }
        yield return new WaitForEndOfFrame();

        oldAnswerPanelSize = Vector2.zero;
        oldInputPanelSize = Vector2.zero;
        oldCrosswordPanelSize = Vector2.zero;
        showingItemFeedback = false;

        StartTrial();
    }


    /// <summary>
    /// The text is always replaced; speech happens only while the stored count for this marker is
    /// below numSpeaks. With numSpeaks 1, the first call speaks and stores 1, and every later call
    /// stays silent while the count keeps rising.
    /// </summary>
    private void SetHeadlineText(string marker, int numSpeaks)
    {
        TP.SetTextToValue(headlineText, TP.GetValue(marker), false);

        int nSpoken = 0;
        if (numSpokenDict.ContainsKey(marker))
        {
            nSpoken = numSpokenDict[marker];
        }

        if (nSpoken < numSpeaks)
        {
            TP.SpeakTextOfAllChilds(headlineText.gameObject);
        }
        numSpokenDict[marker] = ++nSpoken;
    }

    /// <summary>
    /// Builds one button per group in the answers panel. Each click handler captures that group's
    /// number and shape. The no-match button appears only when the level can include words that fit
    /// no group.
    /// </summary>
    private void DrawGroupButtonsPanel()
    {
        groupButtonsPanel.gameObject.SetActive(true);
        tasksPanelShadow = (RectTransform)groupButtonsPanel.transform.parent.parent;

        noMatchButton.SetActive(levelDescription.nonMatchwordsMin > 0);

        DestroyAllChilds(answersPanel);
        groupBtnShapes = new List<Shape>();
        for (int i = 0; i < currentTask.groups.Count; i++)
        {
            GameObject newChild = Instantiate(VISPGroupButtonPrefab);
            newChild.name = "GroupBtn" + i.ToString();
            newChild.transform.SetParent(answersPanel, false);

            // Copied into a local so each lambda captures this iteration's group number, not a
            // shared loop variable.
            int groupNo = currentTask.groups[i].groupNo;

            Button button = newChild.GetComponent<Button>();
            Shape btnShape = newChild.GetComponent<Shape>();
            btnShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
            btnShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
            groupBtnShapes.Add(btnShape);
            button.onClick.AddListener(() => {
                StartCoroutine(GroupBtnClicked(groupNo, btnShape));
            });

            TextMeshProUGUI text = newChild.GetComponentInChildren<TextMeshProUGUI>();
            // With examples enabled, each button also shows that group's example word in the
            // localized format.
            if (levelDescription.withExamples)
            {
                text.text = string.Format(TP.GetValue("GroupBtnTextWithExample"), currentTask.groups[i].groupName, currentTask.groups[i].example);
            }
            else
            {
                text.text = string.Format(TP.GetValue("GroupBtnText"), currentTask.groups[i].groupName);
            }
        }

        // The question starts fully transparent so the first word fades in.
        theGroupQuestionCG = theGroupQuestionText.transform.parent.GetComponent<CanvasGroup>();
        theGroupQuestionCG.alpha = 0;
        theGroupQuestionText.transform.parent.GetComponent<Shape>().settings.fillColor = VISPConst.KEY_TOP_COLOR;

        // Set to -1 because NextWordGroupItem increments before reading the index.
        DS.currentItemIndex = -1;
        StartCoroutine(NextWordGroupItem());
    }

    /// <summary>
    /// Advances to the next item, or saves the result once the last item is done. It resets all
    /// outlines to thin grey, fades the current word out, swaps in the new word and fades it back
    /// in. Clicks count only after the fade-in finishes.
    /// </summary>
    private IEnumerator NextWordGroupItem()
    {
        groupWordReady = false;
        DS.currentItemIndex++;
        if (DS.currentItemIndex >= currentTask.items.Count)
        {
            EvaluateAndSaveResult();
            yield break;
        }

        foreach (Shape sh in groupBtnShapes)
        {
            sh.settings.outlineColor = Color.gray;
            sh.settings.outlineSize = 2;
        }
        noMatchButtonShape.settings.outlineColor = Color.gray;

        while (theGroupQuestionCG.alpha > 0)
        {
            // Alpha changes by four times the frame time per frame, so each fade lasts about 0.25
            // s; at 0.02 s per frame that is 0.08 per step, about 13 frames.
            float alpha = theGroupQuestionCG.alpha - Time.smoothDeltaTime * 4;
            if (alpha < 0)
                alpha = 0;
            theGroupQuestionCG.alpha = alpha;
            yield return new WaitForEndOfFrame();
        }

        TP.SetTextToValue(theGroupQuestionText, currentTask.items[DS.currentItemIndex].word, false);
        while (theGroupQuestionCG.alpha < 1)
        {
            float alpha = theGroupQuestionCG.alpha + Time.smoothDeltaTime * 4;
            if (alpha > 1)
                alpha = 1;
            theGroupQuestionCG.alpha = alpha;
            yield return new WaitForEndOfFrame();
        }
        groupWordReady = true;
    }

    /// <summary>
    /// Only the first button clicked for a word is scored. The coroutine then waits 3 s after a
    /// right answer or 10 s after a wrong one before moving on. Clicking the same button again
    /// during that wait clears clickedGroupShape and advances at once; the waiting coroutine then
    /// finds it null and exits. Clicks on other buttons while feedback is pending do nothing.
    /// </summary>
    private IEnumerator GroupBtnClicked(int groupNo, Shape shape)
    {
        if (!groupWordReady)
            yield break;

        if (clickedGroupShape == null)
        {
            clickedGroupShape = shape;
            shape.settings.outlineSize = 4;
            progressPanelHorziontal.gameObject.SetActive(true);
            if (currentTask.items[DS.currentItemIndex].groupNo == groupNo)
            {
                shape.settings.outlineColor = Color.green;
                MakeCoinFly(shape.gameObject.GetComponent<RectTransform>(), false);
                // The progress value is 1 + DS.currentItemIndex − currentResult.NumErrors; for
                // example, the third item with one error so far shows 2.
                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, currentTask.items.Count, 0, 1+DS.currentItemIndex - currentResult.NumErrors, true);
                yield return new WaitForSeconds(3);

            }
            else
            {
                MakeCoinFly(shape.gameObject.GetComponent<RectTransform>(), true);
                // Group number -1 comes from the no-match button. Pressing it for a word that
                // belongs to a group counts as a missed group; pressing a wrong group counts as a
                // wrong group.
                if (groupNo == -1)
                {
                    currentResult.NumMissedGroupErrors++;
                }
                else
                {
                    currentResult.NumWrongGroupErrors++;
                }
                shape.settings.outlineColor = Color.red;
                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, currentTask.items.Count, 0, 1+DS.currentItemIndex - currentResult.NumErrors, true);
                yield return new WaitForSeconds(10);
            }
            // Stops here if the pending feedback was already taken over by a second click.
            if (clickedGroupShape == null || clickedGroupShape != shape)
                yield break;
        }
        if (clickedGroupShape == shape)
        {
            clickedGroupShape = null;
            yield return NextWordGroupItem();
        }
    }
    /// <summary>
    /// Uses -1 as the group number, which matches items whose group number is -1.
    /// </summary>
    public void OnNoMatchButtonClicked()
    {
        StartCoroutine(GroupBtnClicked(-1, noMatchButtonShape));
    }

    private void DrawBuildWordsPanel()
    {
        buildWordsPanel.gameObject.SetActive(true);
        tasksPanelShadow = (RectTransform)buildWordsPanel.transform.parent.parent;

        // Set to -1 because NextCryptedWordItem increments first.
        DS.currentItemIndex = -1;
        NextCryptedWordItem();
    }

    /// <summary>
    /// Rebuilds the letter keys and one input box per letter of the next word, or saves the result
    /// after the last item.
    /// </summary>
    private void NextCryptedWordItem()
    {
        DS.currentItemIndex++;
        if (DS.currentItemIndex >= currentTask.items.Count)
        {
            EvaluateAndSaveResult();
            return;
        }

        for (int i = 0; i < keyboardPanels.Length; i++)
            DestroyAllChilds(keyboardPanels[i]);

        // Called before the keys are built, so the keys show DS.letterList and DS.cryptLetterList
        // as this call leaves them, index by index.
        DS.MixCryptedLetters();
        // Letters plus the backspace key are spread over the keyboard panels. When the division
        // leaves keys over, each panel gets one more slot so the extra keys still fit.
        // Example: 9 letters plus backspace gives 10 keys. With 3 panels that is 3 per panel with
        // 1 left over, so each panel gets 4 slots and the last 2 slots are blank hidden keys.
        int numPerPanel = (DS.letterList.Count+1) / keyboardPanels.Length;
        if ((DS.letterList.Count + 1) % keyboardPanels.Length > 0) // if any left, make sure that they are in the last panel
            numPerPanel++;
        for (int j = 0; j < keyboardPanels.Length; j++)
        {
            for (int k = 0; k < numPerPanel; k++)
            {
                // Keys are numbered across panels in order. Index equal to the letter count is the
                // backspace key; higher indices are blank keys with their text panels hidden.
                int i = j * numPerPanel + k;
                GameObject newChild = Instantiate(VISPLetterPanelPrefab, keyboardPanels[j]);
                newChild.name = "KeyBtn" + i.ToString();
                VISPLetterPanelScript script = newChild.GetComponent<VISPLetterPanelScript>();
                if (i < DS.letterList.Count)
                {
                    script.letterText.text = DS.letterList[i];
                    script.letterCodeText.text = DS.cryptLetterList[i];
                }
                else if (i == DS.letterList.Count)
                {
                    script.letterText.text = VISPConst.BACK_BTN_ICON;
                    script.letterText.color = Color.red;
                    script.letterCodeText.text = string.Empty;
                }
                else
                {
                    script.letterText.text = " ";
                    script.letterText.transform.parent.gameObject.SetActive(false);
                    script.letterCodeText.transform.parent.gameObject.SetActive(false);
                }

                // Each key sends the first character of its text. The backspace icon is mapped to
                // '\b' later, and blank keys send a space, which is only accepted if DS.letterList
                // contains it.
                char letter = script.letterText.text[0];
                script.letterButton.onClick.AddListener(() => {
                    OnKeyboardLetterClicked(letter);
                });
            }
        }
        DestroyAllChilds(inputPanel);

        // Shows the item's group name as a hint.
        groupnameText.text = currentTask.items[DS.currentItemIndex].groupName;

        cryptedWordScripts = new List<VISPInputPanelScript>();
        for (int i = 0; i < currentTask.items[DS.currentItemIndex].word.Length; i++)
        {
            GameObject newChild = Instantiate(VISPInputPanelPrefab, inputPanel);
            newChild.name = "Input" + i.ToString();
            VISPInputPanelScript script = newChild.GetComponent<VISPInputPanelScript>();
            cryptedWordScripts.Add(script);
            // The correct letter is stored in each box but stays hidden until a wrong answer is
            // checked. Box 0 already shows its letter.
            script.correctLetterText.text = currentTask.items[DS.currentItemIndex].word[i].ToString();
            script.letterText.text = (i==0) ? script.correctLetterText.text : " " ;
            script.correctLetterText.gameObject.SetActive(false);
            // Below 100 percent symbols, boxes at even positions show no code; a five-letter word
            // then shows codes only at positions 1 and 3. At 100 percent, every box shows its
            // letter's code.
            if (levelDescription.percentSymbols < 100 && i % 2 == 0)
            {
                script.letterCodeText.text = " ";
            } else {
                script.letterCodeText.text = DS.GetLetterCode(currentTask.items[DS.currentItemIndex].word[i]);
            }
            // Box 1 blinks to match cryptedWordLetterIdx starting at 1.
            if (i == 1)
                script.Blink = true;
        }
        cryptedWordLetterIdx = 1;
        oldInputPanelSize = Vector2.zero;
        SetHeadlineText("HeadlineWords", 1);
    }

    /// <summary>
    /// Central input handler for on-screen keys and for characters typed on a real keyboard (passed
    /// in by Update). The backspace and tab icons are turned into '\b' and '\t' first. The
    /// word-group task ignores all keys.
    /// </summary>
    private void OnKeyboardLetterClicked(char letter)
    {
        if (letter == VISPConst.BACK_BTN_ICON[0])
            letter = '\b';
        if (letter == VISPConst.TAB_BTN_ICON[0])
            letter = '\t';

        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                break;
            case VISPTask.TrainingKind.tkAssembleWords:
                // Backspace never goes below box 1, so the given first letter cannot be erased.
                // Enter acts as the continue button. Other letters are upper-cased and accepted
                // only if they are in DS.letterList and a box is still free.
                if (letter == '\t') // ignore tab letter
                    break;
                else if (letter == '\b')
                {
                    if (cryptedWordLetterIdx > 1)
                        cryptedWordLetterIdx--;
                } 
                else if (letter == '\n')
                {
                    OnContinueButtonClicked();
                    break;
                }
                else
                {
                    if (cryptedWordLetterIdx < cryptedWordScripts.Count)
                    {
                        letter = char.ToUpper(letter);
                        if (DS.letterList.IndexOf(letter.ToString()) >= 0)
                        {
                            cryptedWordScripts[cryptedWordLetterIdx++].letterText.text = letter.ToString();
                        }
                    }
                }

                // The box at the new position is blanked and blinks. For a four-letter word with
                // cryptedWordLetterIdx at 3, backspace sets it to 2 and box 2 is cleared, so
                // stepping back always erases that letter.
                for (int i = 0; i < cryptedWordScripts.Count; i++)
                {
                    if (i == cryptedWordLetterIdx)
                    {
                        cryptedWordScripts[i].letterText.text = " ";
                        cryptedWordScripts[i].Blink = true;
                    }
                    else
                    {
                        cryptedWordScripts[i].Blink = false;
                    }
                }
                // Continue appears only when every box is filled, and auto-continue is turned off
                // so the player must confirm.
                currentContinueButton.SetActive(cryptedWordLetterIdx == cryptedWordScripts.Count);
                SetHeadlineText(cryptedWordLetterIdx == cryptedWordScripts.Count ? "HeadlineFinished" : "HeadlineWords", 1);
                continueButtonAutoContinue.enabled = false;
                break;
            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                if (letter == '\t')
                {
                    // Tab searches the words after the current one, wrapping around, for the first
                    // empty cell. With 3 words and word 1 selected, it checks 2, 0, then 1. If it
                    // finds one, it returns before the headline update below. If none is empty, it
                    // selects the next word, which OnCrosswordFieldClicked wraps to 0 past the
                    // end.
                    for (int i = currentCrosswordIdx + 1;  i <= crosswordLetterScripts.Count + currentCrosswordIdx; i++)
                    {
                        int idx = i % crosswordLetterScripts.Count;
                        for (int j = 0; j < crosswordLetterScripts[idx].Count; j++)
                        {
                            if (crosswordLetterScripts[idx][j].Letter == ' ')
                            {
                                OnCrosswordFieldClicked(idx, j);
                                return;
                            }
                        }
                    }
                    OnCrosswordFieldClicked(currentCrosswordIdx+1, 0);
                }
                else if (letter == '\b')
                {
                    // Backspace clears the selected cell if it is filled; otherwise it steps back
                    // one cell within the word and clears that one. At the first cell it does
                    // nothing more.
                    VISPCrosswordLetterScript current = crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx];
                    if (current.Letter != ' ')
                    {
                        current.Letter = ' ';
                    } 
                    else
                    {
                        if (currentCrosswordLetterIdx > 0)
                        {
                            currentCrosswordLetterIdx--;
                            crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Letter = ' ';
                            OnCrosswordFieldClicked(currentCrosswordIdx, currentCrosswordLetterIdx);
                        }
                    }
                    UpdateKeyboardColors();
                }
                else if (letter == '\n')
                {
                    OnContinueButtonClicked();
                }
                else if (letter == VISPConst.SQUARE_ICON[0])
                {
                    // The square icon is accepted only in the last cell of a word.
                    if (currentCrosswordLetterIdx == crosswordLetterScripts[currentCrosswordIdx].Count - 1)
                        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Letter = letter;
                }
                else
                {
                    // An accepted letter fills the cell and moves the cursor forward; on the last
                    // cell the cursor stays where it is.
                    letter = char.ToUpper(letter);
                    if (DS.letterList.IndexOf(letter.ToString()) >= 0)
                    {
                        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Letter = letter;
                        if (currentCrosswordLetterIdx < crosswordLetterScripts[currentCrosswordIdx].Count - 1)
                        {
                            currentCrosswordLetterIdx++;
                            OnCrosswordFieldClicked(currentCrosswordIdx, currentCrosswordLetterIdx);
                        }
                    }
                    UpdateKeyboardColors();
                }
                // After every crossword key, the headline and continue button follow whether all
                // cells are filled. A visible continue button fires by itself after 30 s.
                bool allCrosswordsFilled = AllCrosswordsFilled();
                SetHeadlineText(allCrosswordsFilled ? "HeadlineFinished" : "HeadlineCrosswords", 1);
                currentContinueButton.SetActive(allCrosswordsFilled);
                continueButtonAutoContinue.Duration = 30;
                continueButtonAutoContinue.enabled = currentContinueButton.activeInHierarchy;
                break;
             default:
                break;
        }
    }



    /// <summary>
    /// Rebuilds the key order used in DrawCrosswordPuzzlePanel (tab first, then the letters) so the
    /// indices match letterButtons. Must-letters are marked first, then any letter already placed
    /// in the grid is set back to the normal colors. The net effect is that only must-letters not
    /// yet used stay marked.
    /// </summary>
    private void UpdateKeyboardColors()
    {
        List<string> letters = new List<string>(DS.letterList);
        letters.Insert(0, VISPConst.TAB_BTN_ICON);
        for (int keyIdx = 0; keyIdx < letters.Count; keyIdx++)
        {   
            if (currentTask.puzzle.mustLetters.IndexOf(letters[keyIdx][0]) >= 0)
            {
                letterButtons[keyIdx].settings.fillColor = VISPConst.MARKED_KEY_BOTTOM_COLOR;
                letterButtons[keyIdx].settings.fillColor2 = VISPConst.MARKED_KEY_TOP_COLOR;
            }
        }
        for (int  wordIdx = 0; wordIdx < crosswordLetterScripts.Count; wordIdx++)
        {
            for (int letterIdx = 0; letterIdx < crosswordLetterScripts[wordIdx].Count; letterIdx++)
            {
                string letter = crosswordLetterScripts[wordIdx][letterIdx].Letter.ToString();
                int keyIdx = letters.IndexOf(letter);
                if (keyIdx >= 0)
                {
                    letterButtons[keyIdx].settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
                    letterButtons[keyIdx].settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
                }
            }
        }
    }


    /// <summary>
    /// Builds the crossword keyboard, then the hidden full grid, then reveals and links the cells
    /// of each word, and finally selects the first cell.
    /// </summary>
    private void DrawCrosswordPuzzlePanel()
    {
        crosswordPuzzlePanel.gameObject.SetActive(true);
        tasksPanelShadow = (RectTransform)crosswordPuzzlePanel.transform.parent.parent;

        crosswordFeedbackText.transform.parent.gameObject.SetActive(false);

        DestroyAllChilds(crosswordPanel);
        DestroyAllChilds(keyboardPanel);

        // Key order: tab, the level's letters, the square and backspace. UpdateKeyboardColors
        // relies on the first part of this order.
        List <string> letters = new List<string>(DS.letterList);
        letters.Insert(0, VISPConst.TAB_BTN_ICON);
        letters.Add(VISPConst.SQUARE_ICON);
        letters.Add(VISPConst.BACK_BTN_ICON);

        letterButtons = new List<Shape>();

        for (int i = 0; i < letters.Count; i++)
        {
            GameObject newChild = Instantiate(VISPLetterButtonPrefab, keyboardPanel);
            newChild.name = "KeyBtn" + i.ToString();
            TextMeshProUGUI text = newChild.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            text.text = letters[i];
            if (letters[i] == VISPConst.SQUARE_ICON)
            {
                text.color = Color.gray;
            }
            else if (letters[i] == VISPConst.BACK_BTN_ICON)
            {
                text.color = Color.red;
            }
            char letter = text.text[0];
            HeadAppButton button = newChild.GetComponent<HeadAppButton>();
            button.onClick.AddListener(() => {
                OnKeyboardLetterClicked(letter);
            });

            Shape keyShape = newChild.GetComponent<Shape>();
            letterButtons.Add(keyShape);
            // Keys for letters the puzzle requires start marked.
            if (currentTask.puzzle.mustLetters.IndexOf(letter) >= 0)
            {
                keyShape.settings.fillColor = VISPConst.MARKED_KEY_BOTTOM_COLOR;
                keyShape.settings.fillColor2 = VISPConst.MARKED_KEY_TOP_COLOR;
                button.BrandColorBlockGray();
            }
            else
            {
                keyShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
                keyShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
            }
        }

        // Update reads this constraint as the number of grid rows.
        crosswordPanelGLG.constraintCount = currentTask.puzzle.numVerFields;
        allCrosswordLetters = new List<List<VISPCrosswordLetterScript>>();

        // Every grid cell is created hidden; only cells that belong to a word are made visible
        // below.
        for(int row = 0; row < currentTask.puzzle.numVerFields; row++)
        {
            allCrosswordLetters.Add(new List<VISPCrosswordLetterScript>());
            for(int col = 0; col < currentTask.puzzle.numHorFields; col++)
            {
                int i = currentTask.puzzle.numHorFields * row + col;
                GameObject newChild = Instantiate(VISPCrosswordLetterPrefab, crosswordPanel);
                newChild.name = "Letter" + i.ToString();
                VISPCrosswordLetterScript script = newChild.GetComponent<VISPCrosswordLetterScript>();
                script.row = row;
                script.col = col;
                allCrosswordLetters[row].Add(script);
                script.Marked = false;
                script.Visible = false;
            }
        }
        crosswordLetterScripts = new List<List<VISPCrosswordLetterScript>>();
        // Each word walks from its start cell to the right (horizontal) or downward (vertical). A
        // horizontal four-letter word starting at x=2, y=1 uses cells [1][2] to [1][5]. A cell
        // shared by two words gets a shape position for each word.
        for (int i = 0; i < currentTask.puzzle.NumWords; i++)
        {
            List<VISPCrosswordLetterScript> currentLetterList = new List<VISPCrosswordLetterScript>();
            crosswordLetterScripts.Add(currentLetterList);
            VISPCrossword crossword = currentTask.puzzle.crosswords[i];
            int posX = crossword.startPosX;
            int posY = crossword.startPosY;
            int incX = (crossword.orientation == VISPCrossword.WordOrientation.oHor) ? 1 : 0;
            int incY = (crossword.orientation == VISPCrossword.WordOrientation.oVer) ? 1 : 0;

            for (int j = 0; j < crossword.numLetters; j++)
            {
                VISPCrosswordLetterScript script = allCrosswordLetters[posY][posX];
                currentLetterList.Add(script);
                script.Visible = true;
                script.Letter = ' ';
                script.AddShapePosition(i, j);
                script.OnButtonClicked = OnCrosswordFieldClicked;
                posX += incX;
                posY += incY;
            }
        }
        // Starts with the first cell of the first word selected.
        OnCrosswordFieldClicked(0, 0);
    }

    /// <summary>
    /// An out-of-range word or letter index wraps to 0. The chosen word is highlighted and its
    /// chosen cell is marked, after every other cell is cleared.
    /// </summary>
    private void OnCrosswordFieldClicked(int word, int letter)
    {
        UnmarkAllLetters();
        if (word >= crosswordLetterScripts.Count)
            word = 0;
        if (letter >= crosswordLetterScripts[word].Count)
            letter = 0;

        currentCrosswordIdx = word;
        currentCrosswordLetterIdx = letter;
        foreach (VISPCrosswordLetterScript script in crosswordLetterScripts[currentCrosswordIdx])
            script.ActiveWord = true;
        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Marked = true;
    }

    private void UnmarkAllLetters()
    {
        foreach (List<VISPCrosswordLetterScript> scriptlist in crosswordLetterScripts)
        {
            foreach (VISPCrosswordLetterScript script in scriptlist)
            {
                script.Marked = false;
                script.ActiveWord = false;
            }
        }
    }

    /// <summary>
    /// Only a space counts as empty, so a square placed in a cell counts as filled.
    /// </summary>
    private bool AllCrosswordsFilled()
    {
        foreach (List<VISPCrosswordLetterScript> scriptlist in crosswordLetterScripts)
        {
            foreach (VISPCrosswordLetterScript script in scriptlist)
            {
                if (script.Letter == ' ')
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The displayed score is this level's points plus DS.GamePoints.
    /// </summary>
    private void StartTrial()
    {
        scoreTextCurrent.text = (currentResult.GamePoints + DS.GamePoints).ToString();
        instructionPanel.gameObject.SetActive(false);
        instructionPanelPosition.SetActive(false);
    }

    /// <summary>
    /// Adds the pause length to the result, rounded to whole seconds (61.6 s adds 62), then marks
    /// the game as not paused.
    /// </summary>
    public void OnPauseFinished()
    {
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        if (pauseWhileInstruction)
        {
            instructionPanel.gameObject.SetActive(true);
        }
        WriteDebugLog("Pause ended");
    }

    /// <summary>
    /// Ignored once time is over or while a pause is already running. Speech is stopped, the pause
    /// start time is recorded, and the pause images call OnPauseFinished when they close.
    /// </summary>
    public void OnPauseButtonClick()
    {
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
            return;
        pauseWhileInstruction = instructionPanel.gameObject.activeInHierarchy;
        TP.Silence();
        pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, () => OnPauseFinished());
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked()
    {
        // Takes the currently selected UI object, which must carry a Button, as the reference for
        // going back.
        Button button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        SceneFader.instance.LoadSceneBefore(button, true);
    }

    /// <summary>
    /// Toggles the instruction panel. When opening, the level's instruction entry is split on ';',
    /// and each key is looked up with the instruction prefix and joined with a blank line. For
    /// "A;B" the text is the value for A, a blank line, then the value for B.
    /// </summary>
    public void OnInstructionButtonClicked()
    {
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            instructionPanelPosition.SetActive(false);
        }
        else
        {
            lastInstructionsTextOrder = VISPConst.InstructionsTextOrder[DS.level];
            string[] infoText = lastInstructionsTextOrder.Split(';');
            string instructionText = null;
            for (int i = 0; i < infoText.Length; i++)
            {
                instructionText += TP.GetValue(VISPConst.INSTR_MARKER_START + infoText[i]);
                if (i < infoText.Length - 1)
                    instructionText += "\n\n";
            }
            var buttonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => 
            {
                    instructionPanel.gameObject.SetActive(false);
                    instructionPanelPosition.SetActive(false);
                });
                    instructionPanel.ShowInstructionText(instructionText, InstructionPanelScript.HeadlineKind.HKinstruction, buttonDesc);
                    StartCoroutine(SetHelpAndInsructionPos(true));
        }
    }

    /// <summary>
    /// Holding Alt turns this button into the debug shortcut. Otherwise it toggles the help text
    /// picked by the level's help number, built in the same way as the instructions.
    /// </summary>
    public void OnHelpButtonClicked()
    {
        if (altKeyIsDown)
        {
            OnCheatButtonClicked();
            return;
        }
        
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            instructionPanelPosition.SetActive(false);
        }
        else
        {
            string[] infoText = VISPConst.HelpOrder[levelDescription.helpTextNo].Split(';');
            string instructionText = null;
            for (int i = 0; i < infoText.Length; i++)
            {
                instructionText += TP.GetValue(VISPConst.HELP_MARKER_START + infoText[i]);
                if (i < infoText.Length - 1)
                    instructionText += "\n\n";
            }
            var buttonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () =>
            {
                instructionPanel.gameObject.SetActive(false);
                instructionPanelPosition.SetActive(false);
            });
            instructionPanel.ShowInstructionText(instructionText, InstructionPanelScript.HeadlineKind.HKhelp, buttonDesc);
            StartCoroutine(SetHelpAndInsructionPos(true));
        }
    }

    /// <summary>
    /// With true, the panel takes the placeholder's size and position after one frame, so the
    /// placeholder's layout is done. With false, it covers the task area, inset by 150 on each
    /// side; a 1600-wide area gives a 1300-wide panel shifted 150 to the right.
    /// </summary>
    private IEnumerator SetHelpAndInsructionPos(bool isInstruction)
    {
        RectTransform rt = instructionPanel.gameObject.GetComponent<RectTransform>();
        if (isInstruction)
        {
            instructionPanelPosition.SetActive(true);
            yield return new WaitForEndOfFrame();
            RectTransform instrpanelRT = instructionPanelPosition.GetComponent<RectTransform>();
            rt.SetSize(instrpanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot), CoordinateSystem.IgnoreAnchorsAndPivot);
            rt.SetPosition(instrpanelRT.GetPosition(CoordinateSystem.AsChildOfCanvas), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
        else
        {
            const float indent = 150.0F;
            rt.SetSize(tasksPanelShadow.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) - new Vector2(2 * indent, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            rt.SetPosition(tasksPanelShadow.GetPosition(CoordinateSystem.AsChildOfCanvas) + new Vector2(indent, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
    }

    /// <summary>
    /// Only works in debug builds. For groups and words it jumps to the second-to-last index, so
    /// the next step shows the last item. For crosswords it fills the current word with the first
    /// entry in DS.goodCrosswords of the same length that agrees with every non-blank typed letter;
    /// the pattern "A C" would match "ABC".
    /// </summary>
    private void OnCheatButtonClicked()
    {
        if (!Debug.isDebugBuild) return;

        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                DS.currentItemIndex = currentTask.items.Count-2;
                StartCoroutine(NextWordGroupItem());
                return; 
            case VISPTask.TrainingKind.tkAssembleWords:
                DS.currentItemIndex = currentTask.items.Count - 2;
                NextCryptedWordItem();
                return;
            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                string currentWord = null;
                for (int i = 0; i < crosswordLetterScripts[currentCrosswordIdx].Count; i++)
                {
                    currentWord += crosswordLetterScripts[currentCrosswordIdx][i].letterText.text;
                }
                foreach (string s in DS.goodCrosswords)
                {
                    if (s.Length == currentWord.Length)
                    {
                        bool isMatch = true;
                        for (int i=0;i<s.Length;i++)
                        {
                            if (currentWord[i] != ' ' && currentWord[i]!=s[i] ) 
                            {
                                isMatch = false;
                                break;
                            }
                        } 
                        if(isMatch)
                        {
                            for (int i = 0; i < crosswordLetterScripts[currentCrosswordIdx].Count; i++)
                            {
                                crosswordLetterScripts[currentCrosswordIdx][i].Letter = s[i];
                            }
                            currentContinueButton.SetActive(AllCrosswordsFilled());
                            break;
                        }
                    }
                }
                return;
        }
    }


    void EvaluateAndSaveResult()
    {
        // A result is saved once: the timer starts again with the next level.
        StopCoroutine("EndTrainingAfterTime");
        instructionPanel.gameObject.SetActive(false);
        // The returned level-change kind chooses the feedback message.
        HA_LevelChangeKind lvlKind = DS.SwitchDifficulies_SaveResult(currentResult);
        string marker = LEVELCHANGE_MARKER_NAMES[(int)lvlKind];
        ShowFeedbackText(marker);

    }

    /// <summary>
    /// When time is over, the message, button text, icon and headline switch to the time-over
    /// versions, and the button restarts the session and loads the module choice scene. Otherwise,
    /// the button starts the next level. Either way, it continues automatically after 10.
    /// </summary>
    private void ShowFeedbackText(string marker)
    {
        currentContinueButton.SetActive(false);
        string buttonText = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text", "VIPL");
        int icon = GlobalConst.CONTINUE_ICON;
        InstructionPanelScript.HeadlineKind headlineKind = InstructionPanelScript.HeadlineKind.HKgrading;
        if (trainingDurationIsOver)
        {
            marker = "MsgTimeOver";
            buttonText = TP.GetValueModule("VIPLTrainingScene", "TimeOverEnd", "VIPL");
            icon = GlobalConst.CLOCK_ICON;
            headlineKind = InstructionPanelScript.HeadlineKind.HKinformation;
        }

        var buttonDesc = new HeadAppButton.ButtonDescription(icon, buttonText , 
            10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () =>
        {
            if (trainingDurationIsOver)
            {
                DS.ForceTrainingSessionRestart();
                SceneFader.instance.LoadScene("ModuleChoiceScene");
            }
            else
                StartNewLevel();
        });
        instructionPanel.ShowInstructionText(TP.GetValue(marker), headlineKind, buttonDesc);
        StartCoroutine(SetHelpAndInsructionPos(false));
    }




    #region trainingDuration

    /// <summary>
    /// Stops any running timer so only one exists. The result's start time is set only if it is
    /// still unset.
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult != null && currentResult.StartDT == DateTime.MinValue)
            currentResult.StartDT = DateTime.Now;
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// After one frame, checks once per second against DS.TrainingEndTime, so the end is noticed up
    /// to about a second late. It then marks time as over and saves the result.
    /// </summary>
    private IEnumerator EndTrainingAfterTime()
    {
        yield return null;
        while (DateTime.Now < DS.TrainingEndTime)
        {
            yield return new WaitForSeconds(1f);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        EvaluateAndSaveResult();
    }

    #endregion trainingDuration

    /// <summary>
    /// A right answer earns the level's points per item; a wrong one loses half of that, truncated,
    /// so 5 becomes -2. The loss is limited so the total never drops below 0: with 1 point, -2
    /// becomes -1. The actual score change happens in showPointsAnim.
    /// </summary>
    private void MakeCoinFly(RectTransform sourceRT, bool wrong)
    {
        int points = currentResult.GamePoints + DS.GamePoints;
        int pointDifference = levelDescription.gamePointsPerItem;
        if (wrong)
            pointDifference /= -2;
        if (points + pointDifference < 0)
            pointDifference = -points;
        points += pointDifference;
        showPointsAnim(pointDifference, sourceRT);
    }

    /// <summary>
    /// Applies the same clamp to zero, adds the change to currentResult, then animates a points
    /// label from the source element to the current coin.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
    {
        int points = currentResult.GamePoints + DS.GamePoints;
        int newScore = points + pointsDifference;
        if (newScore < 0)
            pointsDifference = -points;

        currentResult.GamePoints += pointsDifference;
        newScore = currentResult.GamePoints + DS.GamePoints;


        // //////////////// Determine the coordinates of the coinEnd and the coinStart objects in the canvas,  ///////////////////
        //  where the lefttop point of the canvas is the origin (0, 0) and the rightbottom is (-width, -height).

        RectTransform coinEndRT = coinCurrent.GetComponent<RectTransform>();
        Vector2 coinEndPosition = coinEndRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 coinEndSize = coinEndRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        RectTransform canvasRT = myCanvas.gameObject.GetComponent<RectTransform>();
        Vector2 canvasSize = canvasRT.sizeDelta;  //: width= 1920, height  1080

        // Shifts by half of (coin size − canvas size). A coin at (100, 50), 60×60, on a 1920×1080
        // canvas gives (−830, −460); after flipping y the target is (−830, 460). With right
        // neglect, x is mirrored because the coin sits on the right.
        coinEndPosition += (coinEndSize - canvasSize) / 2;
        Vector3 endPosition = new Vector3(coinEndPosition.x, -coinEndPosition.y, 0);
        if (CurrentPatient != null && CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
            endPosition.x = -endPosition.x;

        // For button the size is used otherwise the coin blend under the button
        Vector2 coinStartPosition = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas) +
            (coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas) - canvasSize) / 2;
        Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}",
            canvasSize.x, canvasSize.y, coinStartPosition.x, coinStartPosition.y, endPosition.x, endPosition.y));

        // The mover is parented to the canvas without keeping world position, and its animation
        // coroutine runs on this component.
        GameObject moverGO = Instantiate(pointsTextMoverPrefab);
        moverGO.transform.SetParent(canvasRT, false);
        PointsTextMover mover = moverGO.GetComponent<PointsTextMover>();
        StartCoroutine(mover.showPointsAnim(coinStartPosition, endPosition, pointsDifference, newScore, 1.7f, scoreTextCurrent));

    }


    /// <summary>
    /// Ignored unless the continue button is visible and no instruction panel is open. The
    /// word-building and crossword tasks use two presses: the first starts the check, the second
    /// moves to the next word or ends the level. Space, Return and a typed '\n' arrive here too.
    /// </summary>
    public void OnContinueButtonClicked()
    {
        if (!currentContinueButton.activeInHierarchy || instructionPanel.isActiveAndEnabled)
            return;
        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                break;
            case VISPTask.TrainingKind.tkAssembleWords:
                if (cryptedWordLetterIdx < cryptedWordScripts.Count)    // not all characters filled
                    break;
                if (showingItemFeedback)
                {
                    currentContinueButton.SetActive(false);
                    showingItemFeedback = false;
                    NextCryptedWordItem();
                }
                else
                {
                    showingItemFeedback = true;
                    StartCoroutine(CheckIfWordBuildCorrectly());
                }
                break;
            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                if (showingItemFeedback)
                {
                    currentContinueButton.SetActive(false);
                    showingItemFeedback = false;
                    EvaluateAndSaveResult();
                }
                else
                {
                    showingItemFeedback = true;
                    StartCoroutine(CheckIfCrosswordPuzzleIsCorrect());
                }
                break;
        }
    }
    /// <summary>
    /// Joins the box texts into the typed word. If that word exists in the item's group (groups are
    /// looked up at group number − 1), every letter counts as right. Otherwise each letter must
    /// match the target at the same position. Letters are scored 0.2 s apart, so five letters take
    /// 1 s. A wrong letter reveals all correct letters and lengthens the auto-continue from 3 to 10
    /// s.
    /// </summary>
    private IEnumerator CheckIfWordBuildCorrectly()
    {
        currentContinueButton.SetActive(false);
        bool oneLetterWasWrong = false;
        string typedWord = null;
        for (int i=0; i<cryptedWordScripts.Count; i++)
        {
            typedWord += cryptedWordScripts[i].letterText.text;
        }
        bool wordExistsInGroup = DS.groupsAndWords.groups[currentTask.items[DS.currentItemIndex].groupNo - 1].WordExistsInGroup(typedWord);
        for (int i=0; i<cryptedWordScripts.Count; i++)
        {
            char correctLetter = currentTask.items[DS.currentItemIndex].word[i];
            if (typedWord[i] ==  correctLetter | wordExistsInGroup)
            {
                MakeCoinFly(cryptedWordScripts[i].gameObject.GetComponent<RectTransform>(), false);
                cryptedWordScripts[i].SetUnderlineColor(true);
            }
            else
            {
                currentResult.NumWrongLetters++;
                oneLetterWasWrong = true;
                MakeCoinFly(cryptedWordScripts[i].gameObject.GetComponent<RectTransform>(), true);
                cryptedWordScripts[i].SetUnderlineColor(false);
            }
            yield return new WaitForSeconds(0.2f);
        }
        if (oneLetterWasWrong)
        {
            currentResult.NumWrongWords++;
            for (int i = 0; i < cryptedWordScripts.Count; i++)
            {
                cryptedWordScripts[i].correctLetterText.gameObject.SetActive(true);
            }
        }
        progressPanelHorziontal.gameObject.SetActive(true);
        HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, currentTask.items.Count, 0, 1+DS.currentItemIndex - currentResult.NumErrors, true);

        currentContinueButton.SetActive(true);
        continueButtonAutoContinue.Duration = oneLetterWasWrong ? 10 : 3;
        continueButtonAutoContinue.enabled = true;
    }

    /// <summary>
    /// Reads each word from the grid, leaving out squares, and removes each used letter once from a
    /// copy of the required letters. If "AAB" is required and the grid uses a single A and no B,
    /// "A" and "B" are left. Words not in DS.goodCrosswords are checked through the online lookup,
    /// and every word is then scored and colored.
    /// </summary>
    private IEnumerator CheckIfCrosswordPuzzleIsCorrect()
    {
        currentContinueButton.SetActive(false);
        // collect all words and and characters in list
        List<string> words = new List<string>();
        List<string> unknownWords = new List<string>();
        List<string> mandatoryLetters = new List<string>();
        foreach (char ch in currentTask.puzzle.mustLetters)
        {
            mandatoryLetters.Add(ch.ToString());
        }
        for (int i = 0; i < crosswordLetterScripts.Count; i++)
        {
            string currentWord = null;
            for (int j = 0; j < crosswordLetterScripts[i].Count; j++)
            {
                string letter = crosswordLetterScripts[i][j].letterText.text;
                if (letter != VISPConst.SQUARE_ICON)
                {
                    currentWord += letter;
                    int idx = mandatoryLetters.IndexOf(letter);
                    if (idx >= 0)
                    {
                        mandatoryLetters.RemoveAt(idx);
                    }
                }
            }
            words.Add(currentWord);
        }

        // check the words locally and look up the unknown ones online
        int wordcount = words.Count;

        bool[] WordsAreCorrect = new bool[wordcount];
        List<string> wordsToLookupOnline = new List<string>();
        List<int> wordIndicesToLookupOnline = new List<int>();
        for (int i = 0; i < wordcount; i++)
        {
            string word = words[i];
            bool isCorrectHere = DS.goodCrosswords.Contains(word);
            WordsAreCorrect[i] = isCorrectHere;
            if (!isCorrectHere)
            {
                wordsToLookupOnline.Add(word);
                wordIndicesToLookupOnline.Add(i);
            }
        }
        if (wordsToLookupOnline.Count > 0)
        {
            // The callback copies the online answers back to the positions of the words that were
            // looked up, in the same order.
            yield return ObdaRo.VISP.OnlineDictionaryLookup(CurrentPatient, wordsToLookupOnline, (bool[] wordsAreCorrectOnline) =>
            {
                for (int i = 0; i < wordIndicesToLookupOnline.Count; i++)
                {
                    WordsAreCorrect[wordIndicesToLookupOnline[i]] = wordsAreCorrectOnline[i];
                }
            });
        }

        // color all correct characters green and incorrect ones red
        for (int i = 0; i < wordcount; i++)
        {
            // Cells are colored word by word. A cell shared by two crossing words ends with the
            // color of the later word. Square cells are colored but earn or cost no points.
            if (WordsAreCorrect[i])
            {
                for (int j = 0; j < crosswordLetterScripts[i].Count; j++)
                {
                    crosswordLetterScripts[i][j].SetFillColor(true);
                    if (crosswordLetterScripts[i][j].letterText.text != VISPConst.SQUARE_ICON)
                    {
                        MakeCoinFly(crosswordLetterScripts[i][j].gameObject.GetComponent<RectTransform>(), false);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else
            {
                unknownWords.Add(words[i]);
                for (int j = 0; j < crosswordLetterScripts[i].Count; j++)
                {
                    crosswordLetterScripts[i][j].SetFillColor(false);
                    if (crosswordLetterScripts[i][j].letterText.text != VISPConst.SQUARE_ICON)
                    {
                        MakeCoinFly(crosswordLetterScripts[i][j].gameObject.GetComponent<RectTransform>(), true);
                        yield return new WaitForEndOfFrame();
                    }
                }
                currentResult.NumWrongWords++;
            }
            yield return new WaitForSeconds(0.3f);
        }
        // The required letters not used anywhere in the grid are stored as unused letters.
        currentResult.NumUnusedLetters = mandatoryLetters.Count;
        // show feedback text:

        GameObject feedbackPanel = crosswordFeedbackText.transform.parent.gameObject;
        feedbackPanel.SetActive(true);
        // make canvas update size of panel
        Behaviour shapesComponent = feedbackPanel.GetComponent<Shape>();
        shapesComponent.enabled = false;
        Canvas.ForceUpdateCanvases();
        shapesComponent.enabled = true;

        string start = "CrosswordFeedbackText";
        string feedback = null;
        // The message changes for zero, one or several unknown words, listing them. A list of
        // unused required letters is appended when there are any.
        if (currentResult.NumWrongWords == 0)
        {
            feedback = TP.GetValue(start + "0");
        }
        else if (currentResult.NumWrongWords == 1)
        {
            feedback = string.Format(TP.GetValue(start + "1"), unknownWords[0]);
        }
        else
        {
            string all = string.Join(", ", unknownWords.ToArray());
            feedback = string.Format(TP.GetValue(start + "More"), all);
        }

        if (currentResult.NumUnusedLetters > 0)
        {
            string all = string.Join(", ", mandatoryLetters.ToArray());
            feedback += "\n\n" + string.Format(TP.GetValue(start + "Letters"), all );
        }
        if (currentResult.NumWrongWords > 0)
        {
            feedback += "[[\n\n" + TP.GetValue(start + "Sorry") + "]]";
        }
        TP.Silence();
        TP.SetTextToValue(crosswordFeedbackText, feedback, false);
        TP.SpeakTextOfAllChilds(crosswordFeedbackText.transform.parent.gameObject);

        // Reports to DS whether the puzzle was solved without any error.
        DS.NewCrosswordSolution(currentResult.NumErrors==0);

        currentContinueButton.SetActive(true);
        // Auto-continue waits 30 s after errors and 10 s otherwise.
        continueButtonAutoContinue.Duration = currentResult.NumErrors > 0 ? 30 : 10;
        continueButtonAutoContinue.enabled = true;
    }

    /// <summary>
    /// Space or Return acts as continue and ends the frame early, skipping the resizing and typed
    /// input below. Minus toggles the pause, and Alt is tracked for the debug shortcut.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            OnContinueButtonClicked();
            return;
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime== DateTime.MinValue)
                OnPauseButtonClick();
            else
            {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }
        if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
        {
            altKeyIsDown = true;
        }
        
        else if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt))
        {
            altKeyIsDown = false;
        }


        Vector2 currentAnswerPanelSize =  answersPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (oldAnswerPanelSize != currentAnswerPanelSize && answersPanelGLG != null)
        {
            oldAnswerPanelSize = currentAnswerPanelSize;
            // The answers form a 3×3 grid of 3:1 buttons. For a 960×300 panel with spacing 10,
            // each cell gets 313.3×93.3; that is wider than 3:1, so the width drops to 280. The
            // question cell uses the same size.
            float width = (currentAnswerPanelSize.x - 2 * answersPanelGLG.spacing.x) / 3f;
            float height = (currentAnswerPanelSize.y - 2 * answersPanelGLG.spacing.y) / 3;

            float buttonRatio = 3.0f / 1; 
            if (width / height > buttonRatio)
                width = height * buttonRatio;
            else
                height = width / buttonRatio;

            questionPanelGLG.cellSize = new Vector2(width, height);
            answersPanelGLG.cellSize = questionPanelGLG.cellSize;
        }

        Vector2 currentInputPanelSize = inputPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (oldInputPanelSize != currentInputPanelSize && inputPanelGLG != null)
        {
            oldInputPanelSize = currentInputPanelSize;
            float height = currentInputPanelSize.y;
            // The input boxes share the width at a 0.4 width-to-height ratio. For 500×100 with 5
            // boxes and spacing 10, the width is 90; the ratio 0.9 is too wide, so the width
            // becomes 40. childCount still includes boxes destroyed this frame.
            float width = currentInputPanelSize.x / inputPanel.childCount - inputPanelGLG.spacing.x;

            float buttonRatio = 0.4f;
            if (width / height > buttonRatio)
                width = height * buttonRatio;
            else
                height = width / buttonRatio;

            inputPanelGLG.cellSize = new Vector2(width, height);
        }

        Vector2 currentCrosswordPanelSize = crosswordPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (oldCrosswordPanelSize != currentCrosswordPanelSize && crosswordPanelGLG != null)
        {
            oldCrosswordPanelSize = currentCrosswordPanelSize;
            // The number of columns is children ÷ rows, rounded up. For example, 35 cells in 5
            // rows give 7 columns; a 700×400 panel with spacing 5 gives 95 by 75, so the cells are
            // 75 square. The keyboard is resized the same way, but only when the crossword panel
            // changes size. The early returns also skip the typed input below for that frame.
            int constraintCount = crosswordPanelGLG.constraintCount;
            if (constraintCount == 0)
                return;
            int panelsCount = crosswordPanel.childCount / constraintCount;
            if (crosswordPanel.childCount % constraintCount > 0)
                panelsCount += 1;
            if (panelsCount == 0)
                return;
            float widthCells = currentCrosswordPanelSize.x / panelsCount - crosswordPanelGLG.spacing.x ;
            float heightCells = currentCrosswordPanelSize.y/ constraintCount - crosswordPanelGLG.spacing.y;

            float square = Mathf.Min(widthCells, heightCells);
            crosswordPanelGLG.cellSize = new Vector2(square, square);

            Vector2 currentKeyboardPanelSize = keyboardPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            constraintCount = keyboardPanelGLG.constraintCount;
            if (constraintCount == 0)
                return;
            panelsCount = keyboardPanel.childCount / constraintCount;
            if (keyboardPanel.childCount % constraintCount > 0)
                panelsCount += 1;
            if (panelsCount == 0)
                return;
            widthCells = currentKeyboardPanelSize.x / panelsCount - keyboardPanelGLG.spacing.x;
            heightCells = currentKeyboardPanelSize.y / constraintCount - keyboardPanelGLG.spacing.y;

            square = Mathf.Min(widthCells, heightCells);
            keyboardPanelGLG.cellSize = new Vector2(square, square);
        }
        // Typed characters are used only from stored level 3 (shown as level 4) upward. Each
        // character goes through the same handler as the on-screen keys.
        if (DS.level > 2)
        {
            string inputs = Input.inputString;
            for (int i = 0; i < inputs.Length; i++)
            {
                 OnKeyboardLetterClicked(inputs[i]);
            }
        }
    }
}
