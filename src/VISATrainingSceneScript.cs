/*
 * Runs one training scene in which the player fills gaps in a grid city map with dragged,
 * rotatable road pieces, then walks a token from a start point past every sight to a goal, and is
 * scored on both stages. StartNewLevel creates a result and a VISATask, then BuildTaskElements
 * draws the map and four template pieces. Drop, rotate and token callbacks from the piece scripts
 * drive SetContinueBtnState and OnContinueButtonClicked through the invisible, mapFillComplete and
 * restartMapwalk states. Finishing the walk, or the training timer running out, leads to
 * EvaluateAndSaveResult, which saves the result through the shared VISADataSaver and offers the
 * next level or a return to module choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


public class VISATrainingSceneScript : MonoBehaviour
{
    [SerializeField] private RectTransform cityMapPanel;
    [SerializeField] private RectTransform cityMapPiecesPanel;
    [SerializeField] private TextMeshProUGUI scoreTextLeft;
    [SerializeField] private TextMeshProUGUI scoreTextRight;
    [SerializeField] private GameObject coinLeft;
    [SerializeField] private GameObject coinRight;
    [SerializeField] private GameObject leftHelpButton;
    [SerializeField] private GameObject rightHelpButton;
    [SerializeField] private Button endPauseButton;
    [SerializeField] private Canvas myCanvas;
    [SerializeField] private UnsplashImageLoader unsplashImageLoader;
    [SerializeField] private HeadappInputModule keyboardInput;
    [SerializeField] private TMP_InputField levelInputField;
    [SerializeField] private GameObject restartLevelButton;
    [SerializeField] private GameObject leftPauseBtnPanel;
    [SerializeField] private GameObject rightPauseBtnPanel;
    [SerializeField] private GameObject leftContinueBtn;
    [SerializeField] private GameObject rightContinueBtn;
    [SerializeField] private RectTransform progressPanelHorziontal;
    [SerializeField] private InstructionPanelScript instructionPanel;
    [SerializeField] protected GameObject pointsTextMoverPrefab;
    [SerializeField] protected GameObject cityMapPiecePrefab;

    [SerializeField] private TextMeshProUGUI headlineText;
    /// <summary>
    /// Set only by EndTrainingAfterTime and cleared when the timer restarts; while true, pausing is
    /// ignored and the feedback panel switches to the time-over text and exit button.
    /// </summary>
    private bool trainingDurationIsOver;
    //dynamic references:
    private TextMeshProUGUI scoreTextCurrent;
    /// <summary>
    /// The dynamic references below are chosen once in EnableLeftRightElements, so score, coin,
    /// help and continue button all sit on the side matching the patient's neglect side.
    /// </summary>
    private GameObject coinCurrent;
    private GameObject currentHelpButton;
    private GameObject currentContinueButton;
    private AutoContinueButton continueButtonAutoContinue;
    private TextMeshProUGUI continueButtonText;
    /// <summary>
    /// Counts how often each headline marker was set, so SetHeadlineText can stop reading a
    /// headline aloud after a limit.
    /// </summary>
    private Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();
    //results:
    private HA_VISA_Result currentResult = null;
    private VISA_LevelDescription levelDescription;

    /// <summary>
    /// DateTime.MinValue means no pause is running; OnPauseButtonClick, OnPauseFinished and the
    /// minus hotkey in Update all rely on this.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    private GridLayoutGroup cityMapPanelGLG;
    private GridLayoutGroup cityMapPiecesPanelGLG;
    private VISATask currentTask;
    private string lastInstructionsTextOrder;
    /// <summary>
    /// One script per map cell, in the same order as currentTask.map, so index i also matches the
    /// indices in currentTask.cardsToInsertIdx.
    /// </summary>
    private List<VISACityMapPieceScript> mapScripts;
    private List<VISACityMapPieceScript> pieceScripts;
    /// <summary>
    /// DrawCityMap resets this to zero so the next Update always recomputes the grid cell sizes for
    /// a new map.
    /// </summary>
    private Vector2 oldCityMapPanelSize = Vector2.zero;
    /// <summary>
    /// Number of token moves since the walk was last restarted; compared with the shortest way in
    /// EvaluateWayLength.
    /// </summary>
    private int numStepsUserNeeded;
    /// <summary>
    /// Indexed by the integer value of the HA_LevelChangeKind returned by
    /// SwitchDifficulies_SaveResult, giving the text marker for the level-change feedback.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[]
    {
        "MsgDiffStay",
        "unused",
        "unused",
        "unused",
        "unused",
        "unused",
        "MsgDiffUp",
        "MsgDiffDown",
        "MsgMaxReached",
        "MsgMinReached",
    };
    /// <summary>
    /// Decides what OnContinueButtonClicked does; set only through SetContinueBtnState.
    /// </summary>
    private ContinueBtnState continueBtnState;
    

    public void WriteDebugLog(string pos)
    {
        // Frames per second from the smoothed frame time, for example 0.02 s gives 50.
        float fps = 1.0f / Time.smoothDeltaTime;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fps)));
    }


    private HA_VISA_Param CurrentParam
    {
        get
        {
            return DS.current_VISA_Param; 
        }
    }

    private HA_Patient CurrentPatient
    {
        get
        {
            // Returns null when there is no data saver or no chosen user, so callers must handle a
            // missing patient.
            if ((UserDataSaver.instance == null) || (UserDataSaver.instance.choosenUser == null))
                return null;
            return UserDataSaver.instance.choosenUser.patient;
        }
    }


    private VISADataSaver DS
    {
        get
        {
            return VISADataSaver.instance;
        }
    }

    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    private void DestroyAllChilds(Transform parent)
    {
        // Unity destroys these objects only at the end of the frame, so the children stay under
        // parent until then.
        foreach (Transform child in parent)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    /************* ENUM-ATION **************/

    private enum ContinueBtnState
    {
        invisible,
        endOfMemorize,
        mapFillComplete,
        memorizedInserted,
        restartMapwalk,
        endMapwalk
    }


    void Start()
    {
        // Without a text parser the scene is left uninitialised: no layout, level or timer is set
        // up.
        if (TextParser.Instance == null)
            return;

        TP.InitalizeScene("VISA", true, TextParser.TTSButtonKind.Visible);
        EnableLeftRightElements();
        StartNewLevel();
    }

    void EnableLeftRightElements()
    {
        // Without a patient the layout falls back to nsWithout, which is laid out like any side
        // other than nsRight.
        HA_NeglectSide ns = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null)
            ns = CurrentPatient.neglectSide;

        // For nsRight the pause and continue buttons go to the left and coin and help to the
        // right; every other side gets the mirror image.
        leftPauseBtnPanel.SetActive(ns == HA_NeglectSide.nsRight);
        rightPauseBtnPanel.SetActive(ns != HA_NeglectSide.nsRight);

        coinLeft.transform.parent.parent.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
        coinRight.transform.parent.parent.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
        leftContinueBtn.transform.parent.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
        rightContinueBtn.transform.parent.gameObject.SetActive(ns != HA_NeglectSide.nsRight);

        leftHelpButton.transform.parent.parent.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
        rightHelpButton.transform.parent.parent.gameObject.SetActive(ns == HA_NeglectSide.nsRight);

        if (ns == HA_NeglectSide.nsRight)
        {
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;
            currentContinueButton = leftContinueBtn;
        }
        else
        {
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
            currentContinueButton = rightContinueBtn;
        }

        cityMapPanelGLG = cityMapPanel.gameObject.GetComponent<GridLayoutGroup>();
        cityMapPiecesPanelGLG = cityMapPiecesPanel.gameObject.GetComponent<GridLayoutGroup>();
        continueButtonAutoContinue = currentContinueButton.GetComponent<AutoContinueButton>();
        // The continue label is found by object name; if no child has that name,
        // continueButtonText stays unset.
        foreach (TextMeshProUGUI lbl in currentContinueButton.GetComponentsInChildren<TextMeshProUGUI>())
        {
            if (lbl.name == "Continue Button Text")
            {
                continueButtonText = lbl;
                break;
            }
        }
    }

    public void OnRestartLevelButtonClicked()
    {
        // The field holds a 1-based level, stored 0-based and clamped to 0..15; for example "20"
        // becomes 19, is clamped to 15 and the field shows "16" again.
        DS.level = int.Parse(levelInputField.text) - 1;
        if (DS.level < 0)
            DS.level = 0;
        else if (DS.level >= 16)
            DS.level = 15;
        levelInputField.text = (DS.level + 1).ToString();

        // The chosen level is marked available before it starts, so a debug jump to any level is
        // allowed.
        DS.levelAvailable[DS.level] = true;
        StartNewLevel();
    }

    private void StartNewLevel()
    {
        levelInputField.text = (DS.level + 1).ToString();
        // The level field and restart button exist only for debug builds.
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);
        levelDescription = DS.LevelDescription;
        //shave old result and begin a new one:
        try
        {
            // If creating the result throws, currentResult is set to null instead of stopping the
            // level start.
            currentResult = DS.CreateAndAppendResult();
        }
        catch
        {
            currentResult = null;
        }

        // The task list is replaced, so it holds only the task of the current level.
        DS.trainingTask = new List<VISATask>();
        currentTask = new VISATask(DS.level, this);
        DS.trainingTask.Add(currentTask);
        DS.lastTimeOfLevelChange = DateTime.Now;
        progressPanelHorziontal.gameObject.SetActive(false);
        // Restarts the training timer for the new level.
        TrainingStartedMeasureTime();
        StartCoroutine(BuildTaskElements());
        WriteDebugLog("StartNewLevel ends");
    }

    /// <summary>
    /// Coroutine started from StartNewLevel; it waits for the end of the frame before hiding the
    /// panels and building the map, then waits one more frame.
    /// </summary>
    private IEnumerator BuildTaskElements()
    {
        //wait one extra-frame to be sure that ctaskArea is not visible any longer -> measurement of taskArea.Width is erroneous
        yield return new WaitForEndOfFrame();
        cityMapPanel.gameObject.SetActive(false);
        cityMapPiecesPanel.gameObject.SetActive(false);
        SetContinueBtnState(ContinueBtnState.invisible);
        
        // For example a 4 by 3 map gives 12 cards on the map.
        currentResult.CardsOnMap = levelDescription.mapWidth * levelDescription.mapHeigth;
        currentResult.NumCardsToInsert = levelDescription.numMissingCards;
        DrawCityMap();
        // The shown score is the saved total plus the points earned so far in this level.
        scoreTextCurrent.text = (currentResult.GamePoints + DS.GamePoints).ToString();

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Always sets the text, but reads it aloud only while the marker has been shown fewer than
    /// numSpeaks times; with 1 only the first call speaks.
    /// </summary>
    private void SetHeadlineText(string marker, int numSpeaks)
    {
        TP.SetTextToValue(headlineText, TP.GetValue(marker));
        int numSpeak = 0;
        if (numSpokenDict.ContainsKey(marker))
            numSpeak = numSpokenDict[marker];
        if (numSpeak < numSpeaks)
            TP.SpeakTextOfAllChilds(headlineText.gameObject);
        numSpeak++;
        numSpokenDict[marker] = numSpeak;
    }

    private void DrawCityMap()
    {
        instructionPanel.gameObject.SetActive(false);
        DestroyAllChilds(cityMapPanel);
        // The map height is used as the grid's constraint count.
        cityMapPanelGLG.constraintCount = levelDescription.mapHeigth;
        cityMapPanel.gameObject.SetActive(true);
        mapScripts = new List<VISACityMapPieceScript>();
        // Creates one piece per task card; map pieces get the drop, rotate and token callbacks.
        for (int i = 0; i < currentTask.map.Count; i++)
        {
            GameObject go = GameObject.Instantiate(cityMapPiecePrefab);
            go.name = "MapPiece" + i.ToString();
            go.transform.SetParent(cityMapPanel, false);
            VISACityMapPieceScript script = go.GetComponent<VISACityMapPieceScript>();
            script.SetCard(currentTask.map[i], 
                cityMapPanel.parent, 
                OnCardDropped, 
                OnCardRotated,
                OnTokenMoved,
                true,
                false);
            // A cell needs a piece when its index is listed in cardsToInsertIdx.
            script.InsertNeeded = currentTask.cardsToInsertIdx.IndexOf(i) >= 0;
            mapScripts.Add(script);
        }


        DestroyAllChilds(cityMapPiecesPanel);
        cityMapPiecesPanel.gameObject.SetActive(true);
        pieceScripts = new List<VISACityMapPieceScript>();

        // Four template pieces with one to four connected sides: corner, straight line, T and
        // cross, each with its own second constructor value.
        CreatePiece(new CityMapCard.ConnectionKind[] {
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.noConnected,
                        CityMapCard.ConnectionKind.noConnected }, "CornerPiece", 0, true);
        CreatePiece(new CityMapCard.ConnectionKind[] {
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.noConnected,
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.noConnected }, "LinePiece", 1, true);
        CreatePiece(new CityMapCard.ConnectionKind[] {
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.noConnected }, "T_Piece", 2, true);
        CreatePiece(new CityMapCard.ConnectionKind[] {
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.bothDirs,
                        CityMapCard.ConnectionKind.bothDirs }, "CrossPiece", 3, true);
        oldCityMapPanelSize = Vector2.zero;
    }

    /// <summary>
    /// Builds one draggable template in the pieces panel; unlike map cells it gets only the drop
    /// callback, and the two flags are the other way round.
    /// </summary>
    private void CreatePiece(CityMapCard.ConnectionKind[] connections, string pieceName, int yPos, bool allowRotate)
    {
        GameObject go = GameObject.Instantiate(cityMapPiecePrefab);
        go.name = pieceName;
        go.transform.SetParent(cityMapPiecesPanel, false);
        VISACityMapPieceScript script = go.GetComponent<VISACityMapPieceScript>();
        CityMapCard card = new CityMapCard(0, yPos, 1, 4, null);
        card.connections = connections;
        script.SetCard(card, cityMapPiecesPanel.parent, OnCardDropped, null, null, false, true);
        script.AllowRotate = allowRotate;
        pieceScripts.Add(script);
    }

    private void OnCardDropped(Vector2 mousePos, VISACityMapPieceScript droppedPiece)
    {
        // The first map cell under the pointer takes the drop, and the method returns even when
        // that cell rejects the piece.
        for (int i = 0; i < mapScripts.Count; i++)
        {
            if (IsMouseOnPiece(mousePos, mapScripts[i]))
            {
                Debug.Log(string.Format("Piece {0} dropped on piece {1}", droppedPiece.name, mapScripts[i].name));
                // Only pieces dragged from the template panel onto a cell that still needs a piece
                // are placed.
                if (!droppedPiece.dragSourceIsMap && mapScripts[i].InsertNeeded)
                {
                    mapScripts[i].DropPiece(droppedPiece);
                    // When the level demands rotating, the drop itself runs the completeness check
                    // in OnCardRotated.
                    if (levelDescription.userNeedsToRotate)
                        OnCardRotated(droppedPiece);
                }
                return;
            }
        }

        // A map piece dropped outside every cell is dragged out, so the map is incomplete again
        // and the continue button is hidden.
        if (droppedPiece.dragSourceIsMap)
        {
            droppedPiece.DragPieceOut();
            SetContinueBtnState(ContinueBtnState.invisible);
        }
    }

    /// <summary>
    /// The piece argument is not used; the map is ready once no cell still has InsertNeeded set.
    /// </summary>
    private void OnCardRotated(VISACityMapPieceScript droppedPiece)
    {
        bool ready = true;
        for (int i = 0; i < mapScripts.Count; i++)
        {
            if (mapScripts[i].InsertNeeded)
            {
                ready = false;
                break;
            }
        }
        if (ready)
            SetContinueBtnState(ContinueBtnState.mapFillComplete, 15);
        else
            SetContinueBtnState(ContinueBtnState.invisible);

    }

    private void OnTokenMoved(CityMapCard fromCard, VISACityMapPieceScript toPiece)
    {
        // Token visibility is refreshed from each card's hasToken flag after every move.
        foreach (VISACityMapPieceScript script in mapScripts)
        {
            script.ShowToken = script.card.hasToken;
        }

        //colorize ways on cityMap:
        VISACityMapPieceScript fromScript = null;
        for (int i = 0; i < mapScripts.Count; i++)
        {
            if (mapScripts[i].card == fromCard)
            {
                fromScript = mapScripts[i];
                break;
            }
        }

        List<CityMapCard> toNeighbors = toPiece.card.Neighbors;
        toPiece.whiteImages[(int)CityMapSection.xCenter].color = VISAConst.WAYCOLOR;
        toPiece.MarkCard(VISAConst.WAYCOLOR);
        // Each move counts one step, including moves back and forth.
        numStepsUserNeeded++;
        // The walk is judged only when the token reaches a goal card after every sight is on the
        // way.
        if (AllSightsAreVisited() && toPiece.card.isGoalPoint)
        {
            EvaluateWayLength();
        }
        // Neighbors holds top, right, bottom and left at indices 0 to 3; for example, when the
        // from card is neighbor 1 (right), the right edge of the target and the left edge of the
        // source are coloured.
        for (int i = 0; i < toNeighbors.Count; i++)
        {
            if (toNeighbors[i] == fromCard)
            {
                switch (i)
                {
                    case 0:
                        toPiece.whiteImages[(int)CityMapSection.xTop].color = VISAConst.WAYCOLOR;
                        fromScript.whiteImages[(int)CityMapSection.xBottom].color = VISAConst.WAYCOLOR;
                        break;
                    case 1:
                        toPiece.whiteImages[(int)CityMapSection.xRight].color = VISAConst.WAYCOLOR;
                        fromScript.whiteImages[(int)CityMapSection.xLeft].color = VISAConst.WAYCOLOR;
                        break;
                    case 2:
                        toPiece.whiteImages[(int)CityMapSection.xBottom].color = VISAConst.WAYCOLOR;
                        fromScript.whiteImages[(int)CityMapSection.xTop].color = VISAConst.WAYCOLOR;
                        break;
                    default:
                        toPiece.whiteImages[(int)CityMapSection.xLeft].color = VISAConst.WAYCOLOR;
                        fromScript.whiteImages[(int)CityMapSection.xRight].color = VISAConst.WAYCOLOR;
                        break;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Cards with a sight index of zero or more are sights; a map with no sights counts as fully
    /// visited.
    /// </summary>
    private bool AllSightsAreVisited()
    {
        foreach (VISACityMapPieceScript script in mapScripts)
        {
            if (script.card.sightAtPlaceIdx >= 0)
            {
                if (!script.CardIsOnWay())
                    return false;
            }
        }
        return true;
    }

    private void EvaluateWayLength()
    {
        SetContinueBtnState(ContinueBtnState.invisible);
        // Only the first check records the player's step count; later attempts after Again do not
        // change it.
        currentResult.NumWayChecks++;
        if (currentResult.NumWayChecks == 1)
            currentResult.NumStepsUserNeeded = numStepsUserNeeded;

        List<HeadAppButton.ButtonDescription> continueButtons = new List<HeadAppButton.ButtonDescription>();
        string msg;
        // For example 9 steps against a shortest way of 7 shows WayTooLong with 9 and 7 and adds
        // an Again button that restarts the walk.
        if (currentResult.NumStepsShortestWay < numStepsUserNeeded)
        {
            HeadAppButton.ButtonDescription againButton = new HeadAppButton.ButtonDescription(
                GlobalConst.SYNC_ICON,
                TP.GetValue("Again Button"),
                0f,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                HeadAppButton.ButtonDescription.Branding.Branded,
                () =>
                {
                    instructionPanel.gameObject.SetActive(false);
                    SetContinueBtnState(ContinueBtnState.restartMapwalk);
                    OnContinueButtonClicked();
                });
            continueButtons.Add(againButton);
            msg = string.Format(TP.GetValue("WayTooLong"), numStepsUserNeeded, currentResult.NumStepsShortestWay);
        }
        else
        {
            msg = TP.GetValue("ShortestWayFound");
        }

        // The continue button is always offered and auto-continues 10 seconds after the
        // instruction, saving the result one frame after the panel closes.
        HeadAppButton.ButtonDescription okayButton = new HeadAppButton.ButtonDescription(
            GlobalConst.CONTINUE_ICON,
            TP.GetValueModuleGlobal("Continue Button"),
            10f,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () =>
            {
                instructionPanel.gameObject.SetActive(false);
                StartCoroutine(WaitForEvaluateAndSaveResult());
            });
        continueButtons.Add(okayButton);

        instructionPanel.ShowInstructionText(msg, InstructionPanelScript.HeadlineKind.HKfeedback, continueButtons, true);
    }

    /// <summary>
    /// Runs EvaluateAndSaveResult only at the end of the frame in which the panel was hidden.
    /// </summary>
    private IEnumerator WaitForEvaluateAndSaveResult()
    {
        yield return new WaitForEndOfFrame();
        EvaluateAndSaveResult();
    }

    /// <summary>
    /// Inclusive rectangle test with pos as the top-left corner in canvas-child coordinates and y
    /// growing downwards; mousePos must use the same system.
    /// </summary>
    bool IsMouseOnPiece(Vector2 mousePos, VISACityMapPieceScript piece)
    {
        Vector2 pos = piece.dragDropPanel.GetPosition(CoordinateSystem.AsChildOfCanvas);
        Vector2 size = piece.dragDropPanel.GetSize();
        Vector2 lowerRight = pos + size;
        bool res = (mousePos.x >= pos.x) &&
                   (mousePos.y >= pos.y) &&
                   (mousePos.x <= lowerRight.x) &&
                   (mousePos.y <= lowerRight.y);
        return res;
    }

    public void OnPauseFinished()
    {
        // Adds the pause length in whole seconds, rounded by Convert.ToInt32, for example 95.6 s
        // adds 96.
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        // Resetting to MinValue allows the next pause to start.
        pauseStartTime = DateTime.MinValue;
        WriteDebugLog("Pause ended");
    }


    public void OnPauseButtonClick()
    {
        // Ignored after the training time is over or while a pause is already running.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
            return;
        TP.Silence();
        pauseStartTime = DateTime.Now;
        // The pause images run until the training end time, and their close callback ends the
        // pause bookkeeping.
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, 
            () =>
            {
                OnPauseFinished();
            });
        // Keyboard focus moves to the end-pause button so the pause can be ended without a
        // pointer.
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked()
    {
        // The button that is currently selected is passed to the scene fader as the caller.
        Button caller = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        SceneFader.instance.LoadSceneBefore(caller);
    }

    public void OnInstructionButtonClicked()
    {
        // A second click closes the open panel, whatever text it holds.
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            return;
        }

        // The order string names the text parts separated by ';'; each part is prefixed with the
        // instruction marker and looked up.
        lastInstructionsTextOrder = VISAConst.InstructionsTextOrder[levelDescription.instructionIdx];
        string[] parts = lastInstructionsTextOrder.Split(new char[] { ';' });
        string txt = null;
        // Parts are joined with blank lines, for example "A;B" gives the text for A, a blank line,
        // then the text for B; txt starts null, which concatenates as empty.
        for (int i = 0; i < parts.Length; i++)
        {
            txt += TP.GetValue(VISPConst.INSTR_MARKER_START + parts[i]);
            if (i < parts.Length - 1)
                txt += "\n\n";
        }
        HeadAppButton.ButtonDescription okayButton = new HeadAppButton.ButtonDescription(
            GlobalConst.CONTINUE_ICON,
            TP.GetValueModuleGlobal("ToExercise"),
            10f,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () =>
            {
                instructionPanel.gameObject.SetActive(false);
            });
        instructionPanel.ShowInstructionText(txt, InstructionPanelScript.HeadlineKind.HKinstruction, okayButton);
    }


    /// <summary>
    /// toggle the panel with Help-text
    /// </summary>
    public void OnHelpButtonClicked()
    {
        //if panel is visible, we close it
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            return;
        }

        // Same assembly as the instruction text, but with the help order and the help marker
        // prefix.
        string[] parts = VISAConst.HelpOrder[levelDescription.instructionIdx].Split(new char[] { ';' });
        string txt = null;
        for (int i = 0; i < parts.Length; i++)
        {
            txt += TP.GetValue(VISPConst.HELP_MARKER_START + parts[i]);
            if (i < parts.Length - 1)
                txt += "\n\n";
        }

        HeadAppButton.ButtonDescription okayButton = new HeadAppButton.ButtonDescription(
            GlobalConst.CONTINUE_ICON,
            TP.GetValueModuleGlobal("ToExercise"),
            10f,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () =>
            {
                instructionPanel.gameObject.SetActive(false);
            });
        instructionPanel.ShowInstructionText(txt, InstructionPanelScript.HeadlineKind.HKhelp, okayButton);
    }


    /// <summary>
    /// Save the training result and show the feedback for the level change
    /// </summary>
    void EvaluateAndSaveResult()
    {
        // A result is saved once: the timer starts again with the next level.
        StopCoroutine("EndTrainingAfterTime");
        // Closes any open panel before the feedback text is shown.
        instructionPanel.gameObject.SetActive(false);

        // Saves the result, lets the saver switch the difficulty and returns the kind of level
        // change, whose integer picks the feedback marker.
        HA_LevelChangeKind lastLevelChange = DS.SwitchDifficulies_SaveResult(currentResult);
        //GetFeedback:
        string msgKey = LEVELCHANGE_MARKER_NAMES[(int)lastLevelChange];

        ShowFeedbackText(msgKey);
    }


    void ShowFeedbackText(string marker)
    {
        currentContinueButton.SetActive(false);
        // The button texts come from the VIPL module's scene texts.
        string caption = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text", "VIPL");
        int iconKind = GlobalConst.CONTINUE_ICON;
        InstructionPanelScript.HeadlineKind headlineKind = InstructionPanelScript.HeadlineKind.HKgrading;
        // When time is over, the level-change feedback is replaced by the time-over message and a
        // clock button that leaves the training.
        if (trainingDurationIsOver)
        {
            marker = "MsgTimeOver";
            caption = TP.GetValueModule("VIPLTrainingScene", "TimeOverEnd", "VIPL");
            iconKind = GlobalConst.CLOCK_ICON;
            headlineKind = InstructionPanelScript.HeadlineKind.HKinformation;
        }

        HeadAppButton.ButtonDescription okayButton = new HeadAppButton.ButtonDescription(
            iconKind,
            caption,
            10f,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () =>
            {
                if (trainingDurationIsOver)
                {
                    // After the time is over the session is forced to restart and the module
                    // choice scene loads; otherwise the next level starts here.
                    DS.ForceTrainingSessionRestart();
                    SceneFader.instance.LoadScene("ModuleChoiceScene");

                }
                else
                {
                    StartNewLevel();
                }
            });
        // The panel is activated before the text is shown on it.
        instructionPanel.gameObject.SetActive(true);
        instructionPanel.ShowInstructionText(TP.GetValue(marker), headlineKind, okayButton);
    }

    public void TrainingStartedMeasureTime()
    {
        // StopCoroutine with a name stops only coroutines started by that name, which is why the
        // timer is started with the string form.
        StopCoroutine("EndTrainingAfterTime");
        // The start time is set only while it still holds the default DateTime, so restarting the
        // timer does not move it.
        if ((currentResult != null) && (currentResult.StartDT == new DateTime()))
            currentResult.StartDT = DateTime.Now;
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Polls once per second, so the end of the time is noticed up to about a second late; then the
    /// result is saved as time-over.
    /// </summary>
    private IEnumerator EndTrainingAfterTime()
    {
        // Waits one frame before reading TrainingEndTime.
        yield return null; //wait for evaluation of DS.TrainingEndTime
        //warte bis Zeit um
        while (DateTime.Now < DS.TrainingEndTime)
            yield return new WaitForSeconds(1);
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        EvaluateAndSaveResult();
    }

    private void MakeCoinFly(RectTransform sourceRT, bool wrong)
    {
        int iPoints = currentResult.GamePoints + DS.GamePoints;
        // Correct cards earn the level's points per item; wrong ones lose half, for example 10
        // gives -5 and 7 gives -3 through integer division.
        int iPointChange = levelDescription.gamePointsPerItem;
        if (wrong)
            iPointChange = -iPointChange / 2;

        // The loss is capped so the total cannot go below zero, for example a total of 3 and -5
        // becomes -3.
        if ((iPoints + iPointChange) < 0)
            iPointChange = -iPoints;

        iPoints += iPointChange;
        showPointsAnim(iPointChange, sourceRT);
    }

    /// <summary>
    /// Applies the point change to the current result, again keeping the total at zero or above,
    /// and starts a flying points text from coinStartRT to the score coin.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
    {
        int iCurrentPoints = currentResult.GamePoints + DS.GamePoints;
        int iPoints = iCurrentPoints + pointsDifference;
        if (iPoints < 0)
            pointsDifference = -iCurrentPoints;
        currentResult.GamePoints += pointsDifference;
        iPoints = currentResult.GamePoints + DS.GamePoints;
        RectTransform endCoinRT = coinCurrent.GetComponent<RectTransform>();

        Vector2 endCoinPos = endCoinRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 endCoinSize = endCoinRT.GetSize();
        RectTransform rtVorned = myCanvas.gameObject.GetComponent<RectTransform>();
        Vector2 vornedSize = rtVorned.sizeDelta;
        // Shifts the coin position by half of the difference between coin size and canvas size and
        // flips y, giving coordinates around the canvas centre.
        endCoinPos += (endCoinSize - vornedSize) / 2;
        Vector3 coordEndCoin = new Vector3(endCoinPos.x, -endCoinPos.y, 0f);
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
        {
                // For a right neglect side the target x is mirrored, since the coin sits on the
                // other side.
                coordEndCoin.x *= -1f;
        }

        Vector2 pStart = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas);
        Vector2 sStart = coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas);
        // The start point is shifted the same way, without the y flip.
        Vector2 coordStartCoin = pStart + (sStart - vornedSize) / 2;

        Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}", 
                                    vornedSize.x, vornedSize.y,
                                    coordStartCoin.x, coordStartCoin.y,
                                    coordEndCoin.x, coordEndCoin.y));

        GameObject go = Instantiate(pointsTextMoverPrefab);
        go.transform.SetParent(rtVorned, false);
        PointsTextMover ptm = go.GetComponent<PointsTextMover>();
        // The text moves for 1.7 seconds and updates the current score label with the new total.
        StartCoroutine(ptm.showPointsAnim(coordStartCoin, coordEndCoin, pointsDifference, iPoints, 1.7f, scoreTextCurrent, true));
    }

    /// <summary>
    /// Stores the state and updates button, label and headline; states other than the three listed
    /// are only stored.
    /// </summary>
    private void SetContinueBtnState(ContinueBtnState state, float autoContinueSeconds = 0)
    {
        continueBtnState = state;
        switch (continueBtnState)
        {
            case ContinueBtnState.invisible:
                currentContinueButton.SetActive(false);
                // The hidden button never auto-continues; the headline depends on whether the
                // level demands rotating.
                autoContinueSeconds = 0;
                if (levelDescription.userNeedsToRotate)
                {
                    SetHeadlineText("Headline04", 1);
                }
                else
                {
                    SetHeadlineText("Headline01", 1);
                }
                break;
            case ContinueBtnState.mapFillComplete:
                instructionPanel.gameObject.SetActive(false);
                continueButtonText.text = TP.GetValueModuleGlobal("Continue Button");
                currentContinueButton.SetActive(true);
                SetHeadlineText("Headline03", 1);
                break;
            case ContinueBtnState.restartMapwalk:
                continueButtonText.text = TP.GetValue("RestartWay");
                currentContinueButton.SetActive(true);
                // Restarting the walk never auto-continues, whatever the caller passed.
                autoContinueSeconds = 0;
                SetHeadlineText("Headline02", 1);
                break;
        }
        // The auto-continue component is enabled only for a positive time, such as the 15 seconds
        // after a full map.
        continueButtonAutoContinue.enabled = autoContinueSeconds > 0;
        if (autoContinueSeconds > 0)
        {
            continueButtonAutoContinue.RestartAutoContinue(autoContinueSeconds);
        }
    }

    public void OnContinueButtonClicked()
    {
        // Does nothing while the button is hidden or an instruction panel is open; this also
        // guards the Space and Return hotkeys.
        if (!currentContinueButton.activeInHierarchy || instructionPanel.isActiveAndEnabled)
            return;

        switch (continueBtnState)
        {
            case ContinueBtnState.mapFillComplete:
                SetContinueBtnState(ContinueBtnState.invisible);
                // Counts each check of the inserted pieces.
                currentResult.NumInsertChecks++; //user has checked result
                int numWrongCards = 0;
                // Once wrong cards have been counted in this result, later checks still mark
                // errors but count no errors and move no coins.
                bool skipCounting = (currentResult.NumWrongInsertedCards > 0 || currentResult.NumWrongRotatedCards > 0);
                for (int i = 0; i < mapScripts.Count; i++)
                {
                    // A result of 0 means the card fits, -1 a wrong piece, and any other value a
                    // wrong rotation.
                    int rot = mapScripts[i].RotationToFit();
                    if (rot != 0)
                    {
                        numWrongCards++;
                        mapScripts[i].MarkCard(GlobalConst.HACOLOR_RED);
                        if (!skipCounting)
                        {
                            if (rot == -1)
                                currentResult.NumWrongInsertedCards++;
                            else
                                currentResult.NumWrongRotatedCards++;
                            MakeCoinFly(mapScripts[i].dragDropPanel, true);
                        }
                    }
                    else if (!skipCounting && currentTask.cardsToInsertIdx.Contains(i))
                        MakeCoinFly(mapScripts[i].dragDropPanel, false);
                }
                // With no wrong card the walk starts at once: the state switches and this method
                // runs again for restartMapwalk.
                if (numWrongCards == 0)
                {
                    SetContinueBtnState(ContinueBtnState.restartMapwalk);
                    OnContinueButtonClicked();
                }
                else
                {
                    string txt;
                    if (numWrongCards > 1)
                        txt = string.Format(TP.GetValue("WrongCards"), numWrongCards);
                    else
                        txt = TP.GetValue("WrongCard");
                    txt += "\n\n" + TP.GetValue("WrongCardAdd");
                    HeadAppButton.ButtonDescription okayButton = new HeadAppButton.ButtonDescription(
                    GlobalConst.CONTINUE_ICON,
                    TP.GetValue("WrongCardBtn"),
                    5f,
                    HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                    HeadAppButton.ButtonDescription.Branding.Branded,
                    () =>
                    {
                        instructionPanel.gameObject.SetActive(false);
                    });
                    instructionPanel.ShowInstructionText(txt, InstructionPanelScript.HeadlineKind.HKfeedback, okayButton);
                }
                break;

            case ContinueBtnState.restartMapwalk:
                // The template pieces are removed and the shortest way for this task is stored
                // before the step count is reset.
                DestroyAllChilds(cityMapPiecesPanel);
                currentResult.NumStepsShortestWay = currentTask.numMinSightsSteps;
                numStepsUserNeeded = 0;
                // Every cell is locked in travel mode, its ways turn white and the token appears
                // only on the start point, which is marked.
                foreach (VISACityMapPieceScript script in mapScripts)
                {
                    script.isDragable = false;
                    script.AllowRotate = false;
                    script.travelMode = true;
                    script.ResetWaysToColor(Color.white);
                    if (script.card.isStartPoint)
                    {
                        script.MarkCard(VISAConst.WAYCOLOR);
                    }
                    script.ShowToken = script.card.isStartPoint;
                    script.ShowOnewayArrows();
                }
                break;

            // These states need no action on continue.
            case ContinueBtnState.memorizedInserted:
            case ContinueBtnState.endOfMemorize:
                break;
        }
    }

    /// <summary>
    /// Handles the hotkeys and keeps the grid cell size in step with the map panel size.
    /// </summary>
    private void Update()
    {
        //Hotkey: Continuebutton
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            OnContinueButtonClicked();
            return;
        }
        else if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            // The minus key starts a pause when none runs and otherwise ends it through the image
            // loader.
            if (pauseStartTime == DateTime.MinValue)
                OnPauseButtonClick();
            else
                unsplashImageLoader.OnEndPauseButtonClicked();
        }

        Vector2 currentDPSize = cityMapPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Cell sizes are recomputed only when the map panel size changes and the grid exists.
        if ((currentDPSize != oldCityMapPanelSize) && (cityMapPanelGLG != null))
        {
            oldCityMapPanelSize = currentDPSize;
            float indent = 20;
            float cityHeight = (currentDPSize.y - indent) / levelDescription.mapHeigth;
            float cityWidth = (currentDPSize.x - indent) / levelDescription.mapWidth;
            Vector2 pieceDPSize = cityMapPiecesPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            float pieceHeight = (currentDPSize.y - indent) / 4 - cityMapPiecesPanelGLG.spacing.y;
            float pieceWidth = pieceDPSize.x - indent;
            // Square cells use the smallest fitting size, for example an 820 by 620 panel with a 4
            // by 3 map gives 200 per cell, a palette of 4 rows with spacing 10 gives 140, and a
            // palette 170 wide gives 150, so 140 is used.
            float cardSize = Mathf.Min(cityHeight, cityWidth, pieceHeight, pieceWidth);
            cityMapPanelGLG.cellSize = new Vector2(cardSize, cardSize);
            cityMapPiecesPanelGLG.cellSize = new Vector2(cardSize, cardSize);
        }
    }
}
