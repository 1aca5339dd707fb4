/*
 * Runs one VIME training scene in Unity: it lays out a grid of card slots around a center card,
 * lets the patient turn cards to find ones whose category matches the center card, and scores hits
 * and misses with animated coins. Each level runs StartNewLevel, BuildTaskElements, StartTrial and
 * WaitForEndOfMemorize. After that, the card callbacks drive play until NextCardOnDeck empties the
 * deck and EvaluateAndSaveResult saves the result. Two coroutines run alongside: one prompts the
 * patient after 45 idle seconds, the other ends the session at DS.TrainingEndTime. Shared state
 * lives in the VIMEDataSaver singleton, mainly lastActionTime, cardIsInEvaluation and the current
 * task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VIMETrainingSceneScript : MonoBehaviour
{
    [SerializeField] private RectTransform workingPanel;
    [SerializeField] private TextMeshProUGUI scoreTextLeft, scoreTextRight;
    [SerializeField] private TextMeshProUGUI headlineText;
    [SerializeField] private GameObject coinLeft, coinRight, leftPauseButtonPanel, rightPauseButtonPanel;
    [SerializeField] private HeadAppButton leftContinueButton, rightContinueButton;
    [SerializeField] private GameObject leftButtonsPanel, rightButtonsPanel;
    [SerializeField] private Button endPauseButton;
    [SerializeField] private Canvas myCanvas;
    [SerializeField] private UnsplashImageLoader unsplashImageLoader;
    [SerializeField] private HeadappInputModule keyboardInput;
    [SerializeField] private TMP_InputField levelInputField;
    [SerializeField] private GameObject restartLevelButton;
    [SerializeField] protected GameObject pointsTextMoverPrefab;
    [SerializeField] private RectTransform progressPanelHorziontal;
    [SerializeField] private InstructionPanelScript messagePanel, instructionPanel;
    /// <summary>
    /// Set by the session timer or the idle dialog's close button, and read by
    /// EvaluateAndSaveResult and EndEvalAction to leave the module instead of starting a new level.
    /// </summary>
    private bool trainingDurationIsOver;
    /// <summary>
    /// DateTime.MinValue means no pause is running; the idle detector, OnPauseButtonClick and the
    /// minus key in Update all test for this value.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// The continue button, score text and coin on the side chosen in EnableLeftRightElements; the
    /// rest of the class only uses these three.
    /// </summary>
    private HeadAppButton continueButtonCurrent;
    private TextMeshProUGUI scoreTextCurrent;
    private GameObject coinCurrent;
    private HA_VIME_Result currentResult;
    /// <summary>
    /// Numbers the card currently on the center deck, starting at 1 for each level and raised in
    /// NextCardOnDeck.
    /// </summary>
    private int deckNo = 1;
    /// <summary>
    /// Index of the alternative second card shown by the last click; -1 means none has been chosen
    /// since the last correct reveal, so the first click in CardClickedAction shows alternative 0.
    /// </summary>
    private int secondClickIdx = -1;
    private EventSystem currentEventSystem;
    /// <summary>
    /// Indexed by casting the HA_LevelChangeKind returned from DS.SwitchDifficulies_SaveResult to
    /// int, so the order must follow that enum: index 0 for staying, 6 to 9 for up, down, max and
    /// min.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] { "MsgDiffStay", "unused", "unused", "unused", "unused", "unused", "MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached" };
    private VIME_LevelDescription levelDescription;
    /// <summary>
    /// Size last used by CardSize; Update compares it with the panel's sizeDelta to notice a
    /// resize.
    /// </summary>
    private Vector2 workingPanelSize;
    private GridLayoutGroup workingPanelGLG;
    private VIMECardScript centerScript;
    /// <summary>
    /// Running index of non-center card slots; after building it equals the number of those slots,
    /// and NextCardOnDeck continues from there when replacing cards.
    /// </summary>
    private int currentCardPosIdx;
    private List<VIMECardScript> scripts; // Pos von der die Karte gehoben wird; Speicherung der Script-Referenzen für den Zugriff vom RoundBtn
    Button buttonBeforePause;
    /// <summary>
    /// Counts per headline marker how often SetHeadlineText was called, so each text is read aloud
    /// only a limited number of times per scene.
    /// </summary>
    private Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();
    /// <summary>
    /// Logs the wall-clock time as minutes, seconds and tenths, the given position label, and a
    /// frame rate taken as the inverse of Time.smoothDeltaTime, rounded to an integer.
    /// </summary>
    public void WriteDebugLog(string pos)
    {
        float currentFPS = 1.0f / Time.smoothDeltaTime;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(currentFPS)));
    }

    HA_VIME_Param CurrentParam
    {
        get { return DS.current_VIME_Param; }
    }

    HA_Patient CurrentPatient
    {
        // Null whenever the data saver singleton or its chosen user is missing, which
        // EnableLeftRightElements treats as a patient without neglect.
        get
        {
            if (UserDataSaver.instance == null ||
                UserDataSaver.instance.choosenUser == null)
            {
                return null;
            }
            return UserDataSaver.instance.choosenUser.patient;
        }
    }

    VIMEDataSaver DS
    {
        get { return VIMEDataSaver.instance; }
    }

    TextParser TP
    {
        get { return TextParser.Instance; }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the old children still exist while the
    /// caller adds new ones in the same frame.
    /// </summary>
    void DestroyAllChilds(Transform parent)
    {
        foreach (Transform childT in parent)
        {
            Destroy(childT.gameObject);
        }
    }


    void Start()
    {
        // Kept for Update, which handles Space and Return through this event system.
        currentEventSystem = EventSystem.current;
        TP.InitalizeScene("VIME", true, TextParser.TTSButtonKind.Visible);
        EnableLeftRightElements();
        // Clears any coroutines before the idle detector is started, so only the ones started from
        // here on run in this scene.
        StopAllCoroutines();
        StartCoroutine(DetectPatientIdleness());
        StartNewLevel();
    }

    /// <summary>
    /// Checks once a second in real time, so pausing Time.timeScale does not stop it. While a
    /// message, an instruction or a pause is showing, it keeps refreshing lastActionTime, so the 45
    /// second count only starts once these are closed. When the count is reached it opens the
    /// message panel, and that resets the clock again, so the prompt is not repeated each second.
    /// </summary>
    IEnumerator DetectPatientIdleness()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(1f);
            if (messagePanel.isActiveAndEnabled ||
                instructionPanel.isActiveAndEnabled ||
                pauseStartTime != DateTime.MinValue)
            {
                DS.lastActionTime = DateTime.Now;
            }
            else if ((DateTime.Now - DS.lastActionTime).TotalSeconds > 45)
            {
                string msgMarker = "IdleFeedback1";
                // The second text is used only in memorize levels once a round button has been
                // shown, that is after the first correct card of the level.
                if (levelDescription.memorizeCardsUpfront && DS.roundBtnScript != null)
                {
                    msgMarker = "IdleFeedback2";
                }
                List<HeadAppButton.ButtonDescription> buttonList = new List<HeadAppButton.ButtonDescription>();
                buttonList.Add(new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON,
                    TP.GetValueModuleGlobal("Continue Button"),
                    10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                    HeadAppButton.ButtonDescription.Branding.Branded,
                    delegate{
                        messagePanel.gameObject.SetActive(false);
                    }));
                buttonList.Add(new HeadAppButton.ButtonDescription(GlobalConst.HELP_ICON,
                    TP.GetValueModuleGlobal("Help Button"),
                    0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, 
                    HeadAppButton.ButtonDescription.Branding.Branded,
                    delegate
                    {
                        messagePanel.gameObject.SetActive(false);
                        OnHelpButtonClicked();
                    }));
                buttonList.Add(new HeadAppButton.ButtonDescription(GlobalConst.QUIT_ICON,
                    TP.GetValueModuleGlobal("Close Button"),
                    0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    HeadAppButton.ButtonDescription.Branding.Branded,
                    delegate
                    {
                        // Closing from the idle prompt marks the training as over and saves
                        // without an end message, so EvaluateAndSaveResult goes straight to
                        // EndEvalAction and leaves the module.
                        messagePanel.gameObject.SetActive(false);
                        trainingDurationIsOver = true;
                        EvaluateAndSaveResult(false);
                    }));
                messagePanel.ShowInstructionText(TP.GetValue(msgMarker) + "\n\n" + TP.GetValue("IdleFeedbackEnd"),
                    InstructionPanelScript.HeadlineKind.HKinformation, buttonList, true);
            }
        }
    }

    /// <summary>
    /// With a right-side neglect, coin and score go to the right, while the pause and continue
    /// buttons go to the left and the buttons panel to the right. Every other side, and a missing
    /// patient, gives the mirrored layout. Each pair of SetActive calls uses opposite conditions,
    /// so exactly one of the two elements is shown.
    /// </summary>
    private void EnableLeftRightElements()
    {
        HA_NeglectSide neglectSide = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null)
        {
            neglectSide = CurrentPatient.neglectSide;
        }

        coinLeft.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        coinRight.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        leftPauseButtonPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightPauseButtonPanel.SetActive(neglectSide != HA_NeglectSide.nsRight);
        leftContinueButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightContinueButton.transform.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        leftButtonsPanel.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightButtonsPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
        if (neglectSide == HA_NeglectSide.nsRight)
        {
            continueButtonCurrent = leftContinueButton;
            // For right neglect the right score text and right coin are used, matching the coin's
            // grandparent that was activated above.
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
        }
        else
        {
            continueButtonCurrent = rightContinueButton;
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
        }
        instructionPanel.gameObject.SetActive(false);
    }

    public void OnRestartLevelButtonClicked()
    {
        // The input field shows a 1-based level while DS.level is 0-based: typing 3 sets level 2.
        // int.Parse throws on text that is not a number. Marking the level as available lets the
        // chosen level be played even if it was not reached yet.
        DS.level = int.Parse(levelInputField.text) - 1;
        DS.levelAvailable[DS.level] = true;
        DS.lastActionTime = DateTime.Now;
        StartNewLevel();
    }

    /// <summary>
    /// Builds a fresh level: it reads the level description, creates a result record, builds a new
    /// task and the card grid, and restarts the session timer. The level input and restart button
    /// only appear in debug builds.
    /// </summary>
    private void StartNewLevel()
    {
        messagePanel.gameObject.SetActive(false);
        levelInputField.text = (DS.level + 1).ToString();
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);
        levelDescription = DS.LevelDescription;
        // On any exception from creating the result, currentResult is set to null;
        // TrainingStartedMeasureTime checks for null before it uses it.
        try
        {
            currentResult = DS.CreateAndAppendResult();
        }
        catch
        {
            currentResult = null;
        }
        DS.trainingTask = new VIMETask();
        BuildTaskElements();
        DS.lastTimeOfLevelChange = DateTime.Now; // Zeitpunkt wo Schwierigkeitsgradwechsel statfinden könnte
        TrainingStartedMeasureTime();
        WriteDebugLog("StartNewLevel ends");
    }

    /// <summary>
    /// Rebuilds the grid of NumRows by NumCols panels in row-major order, so panelNo = row *
    /// NumCols + col; in a 3 by 3 grid, row 1, col 2 is panel 5. Each panel gets a card image
    /// unless it is a corner left out for a level with four cards around the deck. The center cell
    /// is found by integer division, which gives (1,1) in a 3 by 3 grid. Non-center cards are
    /// numbered in creation order.
    /// </summary>
    private void BuildTaskElements()
    {
        DestroyAllChilds(workingPanel);
        workingPanelGLG = workingPanel.gameObject.GetComponent<GridLayoutGroup>();
        // Forces the layout so the working panel's size is current before CardSize uses it.
        Canvas.ForceUpdateCanvases();
        currentResult.NumCardsOnDeck = levelDescription.numCardsOnDeck;
        deckNo = 1;
        workingPanelGLG.cellSize = CardSize();
        currentCardPosIdx = 0;
        scripts = new List<VIMECardScript>();
        // Anlegen der Karten-Plätze
        for (int row = 0; row < DS.NumRows; row++)
        {
            for (int col = 0; col < DS.NumCols; col++)
            {
                int panelNo = row * DS.NumCols + col;

                Image panel = HA_UI_Helpers.CreateImage(
                    workingPanel.gameObject,
                    "Panel" + panelNo.ToString(),
                    null,
                    Vector2.zero,
                    Vector2.one,
                    GlobalConst.HACOLOR_TRANSPARENT);
                bool omitCornerPlace = false;
                if (levelDescription.numCardsAroundDeck == 4)
                {
                    // With four cards around the deck, the four grid corners stay empty; in a 3 by
                    // 3 grid this leaves the center and its four edge neighbours.
                    omitCornerPlace = (row == 0 || row == DS.NumRows - 1) && (col == 0 || col == DS.NumCols - 1);
                }
                if (!omitCornerPlace)
                {
                    Image image = HA_UI_Helpers.CreateImage(
                        panel.gameObject,
                        "Card" + panelNo.ToString(),
                        null,
                        Vector2.zero,
                        workingPanelGLG.cellSize,
                        Color.white);

                    VIMECardScript script = image.gameObject.AddComponent<VIMECardScript>();
                    scripts.Add(script);
                    bool isCenterCard = (row == DS.NumRows / 2 && col == DS.NumCols / 2);
                    // In memorize levels each outer card first shows the second-choice card at the
                    // index stored in secondChoiceIdx, the one that RoundBtnClickedAction later
                    // accepts as correct. The center shows DS.Card(-2), and the click and
                    // round-button callbacks are wired. Other levels show the task cards at once
                    // and pass no click callbacks.
                    if (levelDescription.memorizeCardsUpfront)
                    {
                        script.InitializeImage(
                            isCenterCard ? DS.Card(-2) : DS.SecondCard(currentCardPosIdx, DS.trainingTask.secondChoiceIdx[currentCardPosIdx]),
                            currentCardPosIdx,
                            deckNo,
                            CardVisibleAction,
                            CardClickedAction,
                            RoundBtnClickedAction
                        );
                    }
                    else
                    {
                        script.InitializeImage(
                            isCenterCard ? DS.Card(-1) : DS.Card(currentCardPosIdx),
                            currentCardPosIdx,  
                            deckNo,
                            CardVisibleAction,
                            null,
                            null
                        );
                    }
                    if (isCenterCard)
                    {
                        centerScript = script;
                        // The center card gets -1 as its position index, so it never uses a slot
                        // of the secondChoice lists.
                        script.scriptPosIdx = -1;
                    }
                    else
                    {
                        currentCardPosIdx++; // wir zählen nur die Cards ohne die center card
                    }

                }
            }
        }

        // StartTrial runs the memorize phase, if any, before play starts.
        StartTrial();
    }


    /**
     * Wenn die Karte einmal umgedreht ist
     */
    IEnumerator CardVisibleAction(VIMECardScript script)
    {
        Debug.Log("CardVisibleAction");
        // A turned card counts as correct when its category equals that of the current center
        // card, DS.Card(-1).
        bool correctCardChoosen = script.Card.category == DS.Card(-1).category;
        if (!correctCardChoosen)
        {
            SetHeadlineText("HeadLine03", 1);
        }
        // Set while the one second check runs and cleared on every branch below, except when the
        // correct card leaves through NextCardOnDeck, which clears it itself.
        DS.cardIsInEvaluation = true;
        yield return new WaitForSeconds(1f);
        // Each reveal counts as a rotation; the wrong branch subtracts it again when the card had
        // been turned only once.
        currentResult.NumRotates++;
        if (correctCardChoosen)
        {
            if (levelDescription.memorizeCardsUpfront)
            {
                script.roundBtn.SetActive(true);
                DS.roundBtnScript = script;
                SetHeadlineText("SecondChoiceHeadline", 1);
                DS.cardIsInEvaluation = false;
                // the second click should be different to the first
                secondClickIdx = -1;
                // the second choice should shown not upside-down
                if (script.numTurns < 3)
                {
                    script.numTurns = 3;
                    MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
                }
            }
            else
            {
                MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
                StartCoroutine(NextCardOnDeck(script));
            }
        }
        else
        {
            DS.cardIsInEvaluation = false;
            script.TurnCardBack();
            // A wrong card only costs points and counts as an error once numTurns is above 1; with
            // a count of 1 the reveal is taken back from NumRotates instead. Errors are split by
            // whether the card's category is -1 or a real category.
            if (script.numTurns > 1)
            {
                MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), true); // this includes decreasing the points
                if (script.Card.category == -1)
                {
                    currentResult.NumErrorsPlaceholder++;
                }
                else
                {
                    currentResult.NumErrorsCategoryMatch++;
                }
            }
            else
            { // the user has just turned the card on its heads, so this does not count as a turn or rotation
                currentResult.NumRotates--;
            }
            // The error headline stays for one second before the normal instruction headline
            // returns.
            yield return new WaitForSeconds(1f);
            SetHeadlineText("HeadLine01", 1);
        }
    }

    /**
     * Die Karte, die aktuell in der Mitte liegt, soll verschwinden
     */
    IEnumerator NextCardOnDeck(VIMECardScript script)
    {
        Debug.Log("NextCardOnDeck");
        script.JumpCardOutOfScreen();
        DS.cardIsInEvaluation = false;
        DS.trainingTask.deck.RemoveAt(0);
        if (DS.trainingTask.deck.Count > 0)
        {
            centerScript.deckNo = ++deckNo;
            centerScript.Card = DS.Card(-1);
            if (levelDescription.replaceCards)
            {
                yield return new WaitForSeconds(2f);
                VIMECard card;
                // Replacement cards continue in the task's card list after those already placed:
                // with 8 outer slots, the first replacement is card 8. When the list runs out, a
                // VIMECard built from -1 and 0 fills the slot.
                if (currentCardPosIdx < DS.trainingTask.cards.Count)
                {
                    card = DS.Card(currentCardPosIdx++);
                }
                else
                {
                    card = new VIMECard(-1, 0);
                }
                script.ReplaceCard(card);
            }
        }
        else
        {
            // Task is completed
            EvaluateAndSaveResult();
        }
    }

    /// <summary>
    /// Each click on the round-button card shows the next alternative for its position and wraps
    /// around: with three alternatives, clicks show 0, 1, 2, 0 and so on. The chosen card is made
    /// visible before it is assigned to the script.
    /// </summary>
    private void CardClickedAction(VIMECardScript script)
    {
        DS.lastActionTime = DateTime.Now;
        // provide the second card for the state
        secondClickIdx++; // increase the number of the second card of the current vonk
        if (secondClickIdx >= DS.trainingTask.secondChoice[script.scriptPosIdx].Count)
        {
            secondClickIdx = 0; // we start all over again if have reached the last alternative second card
        }
        VIMECard card = DS.SecondCard(script.scriptPosIdx, secondClickIdx); // load the second card according to the choosen index number
        Debug.Log("CardClickedAction " + card.cardState.ToString());
        card.cardState = VIMECard.CardState.visible;
        script.Card = card;
    }

    /// <summary>
    /// Confirms the shown alternative: it matches when secondClickIdx equals the stored correct
    /// index for this position. A match awards points and advances the deck; a miss costs half
    /// points, counts a second-choice error and turns the card back. secondClickIdx is not reset on
    /// a miss, so further clicks continue from the current alternative.
    /// </summary>
    private void RoundBtnClickedAction(VIMECardScript script)
    {
        Debug.Log("RoundBtnClickedAction called.");
        DS.lastActionTime = DateTime.Now;
        currentResult.NumSecondChoices++;
        if (secondClickIdx == DS.trainingTask.secondChoiceIdx[script.scriptPosIdx])
        {
            MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
            StartCoroutine(NextCardOnDeck(script));
        }
        else
        {
            MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), true);
            currentResult.NumErrorsSecondChoice++;
            script.TurnCardBack();
        }
        SetHeadlineText("HeadLine01", 1);
    }
    
    /// <summary>
    /// Gives a square cell that fits both directions: a 900 by 600 panel with 3 columns, 3 rows and
    /// spacing 10 gives 290 by 190, so the cell is 190 by 190. The measured size is also stored for
    /// the resize check in Update.
    /// </summary>
    private Vector2 CardSize()
    {
        workingPanelSize = workingPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float width = workingPanelSize.x / DS.NumCols - workingPanelGLG.spacing.x;
        float height = workingPanelSize.y / DS.NumRows - workingPanelGLG.spacing.y;
        float minSize = Mathf.Min(width, height);
        return new Vector2(minSize, minSize);
    }


    /*************************** Hilfmethoden *****************************************/
    void StartTrial()
    {
        DS.lastActionTime = DateTime.Now;
        // The display shows the total of the points stored in the data saver plus this level's
        // points.
        scoreTextCurrent.text = (currentResult.GamePoints + DS.GamePoints).ToString();
        messagePanel.gameObject.SetActive(false);
        continueButtonCurrent.gameObject.SetActive(false);
        StartCoroutine(WaitForEndOfMemorize());
    }

    public void OnPauseFinished()
    {
        DS.lastActionTime = DateTime.Now;
        // Adds the pause length in whole seconds; Convert.ToInt32 rounds the fractional seconds to
        // the nearest integer, with ties going to the even number.
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds); // calculate the time of the break in seconds
        // Resetting the marker lets the idle detector count again and makes the minus key start a
        // new pause.
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");

    }

    public void OnPauseButtonClick()
    {
        // No pause once the training time is over or while a pause is already running.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
        {
            return;
        }
        pauseStartTime = DateTime.Now;
        // The pause images may run until the training end time; OnPauseFinished is called when the
        // pause ends, and that uses the selection saved below.
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, delegate { this.OnPauseFinished(); });
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked()
    {
        // The back button is found through the currently selected UI object, so this assumes it
        // was activated by mouse or keyboard selection.
        Button backBtn = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        SceneFader.instance.LoadSceneBefore(backBtn, true);
    }
    
    public void OnContinueButtonClicked()
    {
        WriteDebugLog("OnContinueButtonClicked");
        // Disables the button component at once, so a second click before the panels change does
        // nothing.
        continueButtonCurrent.enabled = false;
        // An open instruction panel means the level has not started yet: closing it shows the grid
        // and starts the memorize phase. Otherwise the button ends the level, and the result is
        // only evaluated when no message panel is already showing.
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            continueButtonCurrent.gameObject.SetActive(false);
            workingPanel.gameObject.SetActive(true);
            StartCoroutine(WaitForEndOfMemorize());
        }
        else // dann zeigt der continueButton das Ende des Levels an
        {
            TP.Silence();
            if (!messagePanel.isActiveAndEnabled)
            {
                EvaluateAndSaveResult();
            }
        }
    }

    /// <summary>
    /// A correct card earns gamepointsPerCard and a wrong one loses half of it, truncated toward
    /// zero: 10 gives -5, and 5 gives -2. The loss is capped so the total never drops below zero:
    /// with 3 points and -5, the change becomes -3. showPointsAnim then applies the change and
    /// animates it.
    /// </summary>
    private void MakeCoinFly(RectTransform sourceRT, bool wrong)
    {
        int gamePointSum = currentResult.GamePoints + DS.GamePoints;
        int pointsDifference = levelDescription.gamepointsPerCard;
        if (wrong)
        {
            pointsDifference /= -2; // half of the points if vone card is matched wrongly
        }
        if (gamePointSum + pointsDifference < 0)
        {
            pointsDifference = -gamePointSum;
        }
        gamePointSum += pointsDifference;

        showPointsAnim(pointsDifference, sourceRT);
    }

    /// <summary>
    /// Applies the points to the level result with the same cap at zero, then runs a
    /// PointsTextMover from the source card to the coin on the score side. Both positions are
    /// turned into offsets from the canvas center by adding half the difference between element
    /// size and canvas size. The coin's y is flipped, and its x is mirrored for right neglect,
    /// where the coin sits on the other side.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
    {
        int tmpPoints = currentResult.GamePoints + DS.GamePoints;
        int totalPoints = tmpPoints + pointsDifference;
        if (totalPoints < 0)
        {
            pointsDifference = -tmpPoints;
        }
        currentResult.GamePoints += pointsDifference;
        totalPoints = currentResult.GamePoints + DS.GamePoints;

        RectTransform coinEndRT = coinCurrent.GetComponent<RectTransform>();
        Vector2 endPos = coinEndRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 endSize = coinEndRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        RectTransform canvasRT = myCanvas.gameObject.GetComponent<RectTransform>();
        Vector2 canvasSize = canvasRT.sizeDelta;
        endPos = endPos + (endSize - canvasSize) / 2.0f;
        Vector3 startPoint = new Vector3(endPos.x, -endPos.y, 0);
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
        {
            startPoint.x *= -1;
        }
        Vector2 sourcePos = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas);
        Vector2 sourceSize = coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas);
        Vector2 anyPos = sourcePos + (sourceSize - canvasSize) / 2.0f;
        Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}",
            canvasSize.x, canvasSize.y, anyPos.x, anyPos.y, startPoint.x, startPoint.y));
        GameObject coinMover = Instantiate(pointsTextMoverPrefab);
        // Parenting with worldPositionStays false keeps the prefab's local layout under the
        // canvas.
        coinMover.transform.SetParent(canvasRT, false);
        PointsTextMover ptm = coinMover.GetComponent<PointsTextMover>();
        StartCoroutine(ptm.showPointsAnim(anyPos, startPoint, pointsDifference, totalPoints, 1.7f, scoreTextCurrent, true));
        return;
    }

    /// <summary>
    /// Toggles the help panel; memorize levels get the Help02 text and others Help01.
    /// </summary>
    public void OnHelpButtonClicked()
    {
        DS.lastActionTime = DateTime.Now;
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
        }
        else
        {
            string instrText = TP.GetValue(levelDescription.memorizeCardsUpfront ? "Help02" : "Help01");
            HeadAppButton.ButtonDescription buttonDescription = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON,
                TP.GetValueModuleGlobal("ToExercise"),
                10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate
                {
                    instructionPanel.gameObject.SetActive(false);
                });
            instructionPanel.ShowInstructionText(instrText, InstructionPanelScript.HeadlineKind.HKhelp, buttonDescription, true);
        }
    }

    public void OnInstructionButtonClicked()
    {
        DS.lastActionTime = DateTime.Now;
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
        }
        else
        {
            // The instruction kind picks a semicolon list of marker suffixes. Each is prefixed
            // with INSTR_MARKER_START, looked up and joined by blank lines: "A;B" gives text(A), a
            // blank line, then text(B). Adding a string to the null start value yields just that
            // string.
            string[] instructionList = VIMEConst.InstructionsTextOrder[levelDescription.instructionKind].Split(';');
            string nextText = null;
            for (int i = 0; i < instructionList.Length; i++)
            {
                nextText += TP.GetValue(VISPConst.INSTR_MARKER_START + instructionList[i]);
                if (i < instructionList.Length - 1)
                {
                    nextText += "\n\n";
                }
            }

            HeadAppButton.ButtonDescription buttonDescription = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON,
                TP.GetValueModuleGlobal("ToExercise"),
                10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate
                {
                    instructionPanel.gameObject.SetActive(false);
                });

            instructionPanel.ShowInstructionText(nextText, InstructionPanelScript.HeadlineKind.HKinstruction, buttonDescription, true);
        }
    }

    /// <summary>
    /// In memorize levels the cards stay face up for 60 real-time seconds with a progress bar, and
    /// lastActionTime is refreshed each second so the idle prompt cannot fire. Then every outer
    /// card is turned to its back, one every 0.05 seconds, and all slots get their task cards. Both
    /// modes end by showing the play headline and clearing cardIsInEvaluation.
    /// </summary>
    IEnumerator WaitForEndOfMemorize()
    {
        instructionPanel.gameObject.SetActive(false);
        if (levelDescription.memorizeCardsUpfront)
        {
            SetHeadlineText("HeadLine02", 1);
            DateTime waitStart = DateTime.Now;
            int waitSeconds = 60;
            progressPanelHorziontal.gameObject.SetActive(true); // activate the progress indicator
            int diffSeconds;
            do
            {
                yield return new WaitForSecondsRealtime(1);
                // Rounded elapsed seconds; the loop ends at the first tick where they reach 60.
                diffSeconds = Mathf.RoundToInt((float)(DateTime.Now - waitStart).TotalSeconds);
                // therefore we need the total number of seconds, the seconds which already passed
                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, waitSeconds, 0, diffSeconds, true);
                DS.lastActionTime = DateTime.Now;
            }
            while (diffSeconds < waitSeconds);

            // turn, alle Karten
            for (int index = 0; index < scripts.Count; index++)
            {
                if (scripts[index] != centerScript)
                {
                    scripts[index].RotateToBackside();
                    yield return new WaitForSecondsRealtime(0.05f);
                }
            }
            yield return new WaitForSecondsRealtime(1);
            progressPanelHorziontal.gameObject.SetActive(false); // deactivate the progress indicator
            currentCardPosIdx = 0;
            // scripts keeps the creation order of BuildTaskElements, so this running index gives
            // each outer slot the same number it got there, and the center again shows
            // DS.Card(-1).
            for (int index = 0; index < scripts.Count; index++)
            {
                if (scripts[index] == centerScript)
                {
                    scripts[index].Card = DS.Card(-1);
                }
                else
                {
                    scripts[index].Card = DS.Card(currentCardPosIdx++);
                }
            }
        }
        SetHeadlineText("HeadLine01", 1);
        DS.cardIsInEvaluation = false;
    }

    /// <summary>
    /// The headline text is always updated, but it is read aloud only while this marker has been
    /// spoken fewer than numSpeaks times. With 1, each marker is read once per scene, since the
    /// count rises on every call.
    /// </summary>
    private void SetHeadlineText(string marker, int numSpeaks)
    {
        TP.SetTextToValue(headlineText, TP.GetValue(marker));
        int speakNum = 0;
        if (numSpokenDict.ContainsKey(marker))
        {
            speakNum = (int)numSpokenDict[marker];
        }
        if (speakNum < numSpeaks)
        {
            TP.SpeakTextOfAllChilds(headlineText.gameObject);
        }
        numSpokenDict[marker] = ++speakNum;
    }

    /// <summary>
    /// Saves the level result, lets the data saver choose the difficulty change, and shows the
    /// matching message. When the training time is over, the text, button label, icon and headline
    /// kind are replaced by the time-over version. Without the end message, EndEvalAction runs at
    /// once.
    /// </summary>
    private void EvaluateAndSaveResult(bool showEndMessage = true)
    {
        // A result is saved once: the timer starts again with the next level.
        StopCoroutine("EndTrainingAfterTime");
        instructionPanel.gameObject.SetActive(false);
        HA_LevelChangeKind levelChangeKind = DS.SwitchDifficulies_SaveResult(currentResult);
        string levelChangeMarker = LEVELCHANGE_MARKER_NAMES[(int)levelChangeKind];
        // The button label and time-over texts come from the VIPL module's text tables, not from
        // this scene's own markers.
        string tmpString = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text", "VIPL");
        int buttonIcon = GlobalConst.CONTINUE_ICON;
        InstructionPanelScript.HeadlineKind headlineKind = InstructionPanelScript.HeadlineKind.HKgrading;
        // if the time of the training is over vill override the message
        if (trainingDurationIsOver)
        {
            levelChangeMarker = "MsgTimeOver";
            tmpString = TP.GetValueModule("VIPLTrainingScene", "TimeOverEnd", "VIPL");
            buttonIcon = GlobalConst.CLOCK_ICON;
            headlineKind = InstructionPanelScript.HeadlineKind.HKinformation;
        }
        if (showEndMessage)
        {
            messagePanel.ShowInstructionText(TP.GetValue(levelChangeMarker), headlineKind,
                new HeadAppButton.ButtonDescription(buttonIcon, tmpString,
                20, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, EndEvalAction),
                true);
        }
        else
        {
            EndEvalAction();
        }
    }

    /// <summary>
    /// After time is over the session is reset for a restart and the module choice scene is loaded;
    /// otherwise the next level is built, which also restarts the session timer.
    /// </summary>
    private void EndEvalAction()
    {
        if (trainingDurationIsOver)
        {
            DS.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        }
        else
        {
            StartNewLevel();
        }
    }

    private void ShowFeedbackText(string marker)
    {
        string tmp = TP.GetValue(marker);
        // Shows the feedback text as a grading message without any button.
        messagePanel.ShowInstructionText(tmp, InstructionPanelScript.HeadlineKind.HKgrading, (HeadAppButton.ButtonDescription)null, true);
    }

    /// <summary>
    /// Same capped point update as showPointsAnim, but writes the new total straight into the score
    /// text with no animation.
    /// </summary>
    private void showPoints(int pointsDifference)
    {
        int tmpPoints = currentResult.GamePoints + DS.GamePoints;
        int totalPoints = tmpPoints + pointsDifference;
        if (totalPoints < 0)
        {
            pointsDifference = -tmpPoints;
        }
        currentResult.GamePoints += pointsDifference;
        totalPoints = currentResult.GamePoints + DS.GamePoints;
        scoreTextCurrent.text = totalPoints.ToString();
    }

    /** Measures the time of training, the coroutine will call EvaluateAndSaveResult after
     * the time period has elaped - in the case the patient doesnt comlete a task ad task 
     */
    public void TrainingStartedMeasureTime()
    {
        // The coroutine is started and stopped by name, because StopCoroutine with a string only
        // stops coroutines that were started with the same string. This keeps only one timer
        // running per level.
        StopCoroutine("EndTrainingAfterTime");
        // The start time is only set once per result, so a restart does not move it.
        if (currentResult != null && currentResult.StartDT == DateTime.MinValue)
        {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Polls once a second with scaled time until the session end time, then marks the training as
    /// over and runs the evaluation, which shows the time-over message.
    /// </summary>
    private IEnumerator EndTrainingAfterTime()
    {
        // Waits one frame first, so the first message of the level has time to appear.
        yield return null; // wait a frame so that the game had time to show the first message at all
        while (DateTime.Now < DS.TrainingEndTime)
        {
            yield return new WaitForSeconds(1);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        EvaluateAndSaveResult();
    }

    void Update()
    {
        if (currentEventSystem != null)
        {
            // Space or Return clicks the selected object, either a standard Button or a
            // HeadAppButton, and nothing else is handled in that frame.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                GameObject SelectObj = currentEventSystem.currentSelectedGameObject;
                // A plain Button takes precedence; a HeadAppButton is only looked up when the
                // object has no Button. Nothing happens when the selected object has neither.
                Button ButtonMonoBehaviour = SelectObj.GetComponent<Button>();
                if (ButtonMonoBehaviour != null)
                    ButtonMonoBehaviour.onClick.Invoke();
                else
                {
                    var evnorioButton = SelectObj.GetComponent<HeadAppButton>();
                    if (evnorioButton != null)
                        evnorioButton.onClick.Invoke();
                }
                return;
            }

        }
        // The minus key toggles the pause: it starts one when none is running, and otherwise ends
        // it through the pause image loader, which then calls OnPauseFinished.
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime == DateTime.MinValue)
            {
                OnPauseButtonClick();
            }
            else
            {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }

        if (workingPanel != null && workingPanelGLG != null)
        {
            // Checks for a resize each frame and recalculates the square cell size whenever the
            // stored size differs from the panel's sizeDelta.
            if (workingPanelSize != workingPanel.sizeDelta)
            {
                workingPanelGLG.cellSize = CardSize();
            }
        }
    }
}
