using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using HAExtensionMethods;
using System.Collections;

/// <summary>
/// Controls process in training scene of APHA module
/// </summary>
public class APHATrainingSceneScript : MonoBehaviour
{
    //--- Declaration of the scene objects:
    /// <summary>
    /// canvas of the play area
    /// </summary>
    public GameObject playArea;
    /// <summary>
    /// panel of the collected stars in the bottom of screen
    /// </summary>
    public GameObject starsPanel;
    /// <summary>
    /// text for currently reached game points
    /// </summary>
    public Text scoreTextLeft, scoreTextRight;
    /// <summary>
    /// coin object for points animation
    /// </summary>
    public GameObject coinLeft, coinRight;
    /// <summary>
    /// pause button
    /// </summary>
    public Button leftGameBackButton, leftGameContinueButton, leftPauseButton, rightGameBackButton, rightGameContinueButton, rightPauseButton, endPauseButton;
    /// <summary>
    /// text for messages
    /// </summary>
    public Text messageText;
    /// <summary>
    /// panel for messages
    /// </summary>
    public GameObject messagePanel;
    /// <summary>
    /// reference to canvas of the scene
    /// </summary>
    public Canvas myCanvas;
    //
    /// <summary>
    /// reference to unsplash master object
    /// </summary>
    public UnsplashImageLoader unsplashImageLoader;
    /// <summary>
    /// reference to internal online keyboard
    /// </summary>
    public HeadappInputModule keyboardInput;
    /// <summary>
    /// audiosource fo auditory help
    /// </summary>
    [SerializeField]
    private AudioSource audioSource;
    /// <summary>
    /// helper for hint animation
    /// </summary>
    public HintMouseMover hintMouseMover;
    /// <summary>
    /// template for star images below
    /// </summary>
    public Image starImagePrefab;
    /// <summary>
    /// helper for showing the points animation
    /// </summary>
    public PointsTextMover pointsTextMover;
    /// <summary>
    /// buttons for data reporting
    /// </summary>
    public Button[] errorButtons;
    /// <summary>
    /// text field for a text associated with error button
    /// </summary>
    public InputField taskProblemInputField;

    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[]  {
        "unused", "unused", "unused",
        "MsgLevelUp",
        "unused",
        "MsgLevelDown",
        "MsgDiffUp",
        "MsgDiffDown",
        "MsgModuleUp",
        "MsgModuleDown",
        "MsgMaxReached",
        "MsgMinReached" };

    #region PrivateData
    private CommonAreaExerciseScript areaExerciseScript;

    public enum TrainingState { TS_ShowingTask, TS_ExerciseIsFinished, TS_ShowingEvaluation, TS_Pause }
    /// <summary>
    /// remind the beginning of the pause process
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// remind the training state before the pause for continuing at the same point
    /// </summary>
    private TrainingState stateBeforePause = TrainingState.TS_ShowingTask;

    bool trainingDurationIsOver;

    private Button gameBackButtonCurrent;
    private HeadAppButton gameContinueButtonCurrent;
    private Text scoreTextCurrent;
    private RectTransform currentCoinRT;
    private HA_APHA_Result currentResult;

    /// <summary>
    /// remind the last selected button before the pause for setting the return position of the cursor
    /// </summary>
    private Button buttonBeforePause;

    /// <summary>
    /// rectangular (Size) of the playArea object
    /// </summary>
    private RectTransform playAreaRectTransform;
    /// <summary>
    /// rectangular (Size) of the canvas object
    /// </summary>
    private RectTransform canvasRectTransform;
    /// <summary>
    /// remind the current state to support timer/events/auto-movements handling
    /// </summary>
    private TrainingState currentTrainingState;

    /// <summary>
    /// remind the source position of the latest hint animation
    /// </summary>
    private Vector3 latestAnimSourcePos;
    /// <summary>
    /// remind the destination position of the latest hint animation
    /// </summary>
    private Vector3 latestAnimDestPos;
    private bool latestAnimClick = true;
    private bool latestAnimFadeIn = true;
    public void WriteDebugLog(string pos)
    {
        UnityEngine.Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; State:{2}; FPS:{3}", System.DateTime.Now, pos, currentTrainingState.ToString(), Mathf.RoundToInt(AverageFPS)));
    }

    #endregion
    #region Properties
    /// <summary>
    /// shortened member for DataSaver.current_APHA_Param
    /// </summary>
    private HA_APHA_Param CurrentParam
    {
        get
        {
            return DataSaver.current_APHA_Param;
        }
    }
    /// <summary>
    /// shortend member for UserDataSaver.instance.choosenUser.patient
    /// </summary>
    private HA_Patient CurrentPatient
    {
        get
        {
            return UserDataSaver.instance.choosenUser.patient;
        }
    }
    /// <summary>
    /// shortened member for APHADataSaver.instance
    /// </summary>
    private APHADataSaver DataSaver
    {
        get
        {
            return APHADataSaver.instance;
        }
    }
    #endregion

    /// <summary>
    /// run after first creating of the object
    /// </summary>
    void Start()
    {
        TextParser.Instance.InitalizeScene("APHA", true, TextParser.TTSButtonKind.Visible);
        DataSaver.lastTimeOfLevelChange = DateTime.Now;
        HA_UI_Helpers.globWithPictureButton = CurrentParam.ShowImages;
        LoadLevel();
    }

    /// <summary>
    /// method for the ending of the pause
    /// </summary>
    public void OnPauseFinished()
    {
        // The pause time is accumulated in whole seconds on the result, so a session may contain
        // several pauses.
        currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        // DateTime.MinValue marks "no pause running"; Update and OnPauseButtonClick both test for
        // it.
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        // The continue button may have moved the training on during the pause; then its state stays.
        if (currentTrainingState == TrainingState.TS_Pause)
        {
            if (stateBeforePause == TrainingState.TS_ShowingTask)
                StartCoroutine(ShowTask());
            else
                currentTrainingState = stateBeforePause;
        }
        WriteDebugLog("Pause ended");
    }
    /// <summary>
    /// method for the pause button click
    /// </summary>
    public void OnPauseButtonClick()
    {

        // A second pause is refused while one is running (pauseStartTime is set) or after the
        // training time has ended.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
        {
            return;
        }
        stateBeforePause = currentTrainingState;
        currentTrainingState = TrainingState.TS_Pause;
        pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(DataSaver.TrainingEndTime, () => OnPauseFinished());
        // The selection is remembered before the keyboard focus moves to the end-pause button, so
        // OnPauseFinished can restore it.
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
        StopHintAnimation();
    }
    /// <summary>
    /// Creates the class for special exercise
    /// </summary>
    /// <param name="area">area of the exercise </param>
    /// <param name="exerciseNo">number of the exercise</param>
    /// <returns></returns>
    private CommonAreaExerciseScript CreateExerciseScript(APHAConst.TargetArea area, int exerciseNo)
    {
        CommonAreaExerciseScript res = null;
        switch (area)
        {
            case APHAConst.TargetArea.Words:
                switch (exerciseNo)
                {
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                        res = new Area1Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 7:
                    case 8:
                        res = new Area1Exercise7Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 11:
                    case 12:
                    case 13:
                    case 18:
                        res = new Area1Exercise11Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 15:
                        res = new Area1Exercise15Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 16:
                        res = new Area1Exercise16Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    default:
                        Debug.LogError("Unknown task at area " + DataSaver.currentModule.ToString()); break;
                }
                break;
            case APHAConst.TargetArea.Sentences:
                switch (exerciseNo)
                {
                    case 1: res = new Area2Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 2:
                    case 4:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        res = new Area1Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    default:
                        Debug.LogError("Unknown task at area " + DataSaver.currentModule.ToString()); break;
                }
                break;
            case APHAConst.TargetArea.Sequences:
                switch (exerciseNo)
                {
                    case 1:
                        res = new Area1Exercise7Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
                        break;
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        res = new Area3Exercise2Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 8:
                    case 9:
                        res = new Area1Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 10:
                    case 11:
                    case 12:
                        res = new Area3Exercise10Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 13:
                        res = new Area3Exercise13Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 14:
                    case 15:
                        res = new Area3Exercise14Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        res = new Area3Exercise16Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    case 25:
                    case 26:
                        res = new Area3Exercise25Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    default:
                        Debug.LogError("Unknown task at area " + DataSaver.currentModule.ToString()); break;
                }
                break;
            case APHAConst.TargetArea.ConcreteReasoning:
                switch (exerciseNo)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6: res = new Area4Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown); break;
                    default:
                        Debug.LogError("Unknown task at area " + DataSaver.currentModule.ToString()); break;
                }
                break;
            default:
                Debug.LogError("Unknown task "); break;
        }
        return res;
    }
    /// <summary>
    /// prepares the overall level data
    /// </summary>
    private void LoadLevel()
    {
        WriteDebugLog("LoadLevel");
        TextParser.Instance.Silence();
        CalculateScreenObjectsSize();
        currentResult = DataSaver.CreateAndAppendResult();
        #region counting variants
        // In debug builds every exercise of every module is created once only to count and log its
        // variants; areaExerciseScript is overwritten right after by the real exercise.
        if (Debug.isDebugBuild)
        {
            List<int> vv = new List<int>();
            int vsum = 0;
            for (int i = 0; i < APHAConst.APHATasks.Length; i++)
            {
                foreach (APHAConst.ExDef[] edefs in APHAConst.APHATasks[i])
                    for (int k = 0; k < edefs.Length; k++)
                    {
                        areaExerciseScript = CreateExerciseScript(edefs[k].area, edefs[k].exerciseNo);
                        int v = areaExerciseScript.FillExercises();
                        vv.Add(v);
                        vsum += v;
                    }
            }
            string s = "";
            foreach (int i in vv) s += i.ToString() + ";";
            Debug.Log(s + "\nTotal number of all task variants in all APHA modules: " + vsum.ToString());
        }
        #endregion
        areaExerciseScript = CreateExerciseScript(DataSaver.area, DataSaver.currentExerciseNo);
        // CreateExerciseScript returns null for an unknown area or exercise number; then no timer
        // starts and no task is shown.
        if (areaExerciseScript != null)
        {
            TrainingStartedMeasureTime();
            StartCoroutine(ShowTask());
        }
        WriteDebugLog("LoadLevel ends");
    }
    /// <summary>
    /// shows the global background objects and makes them visible
    /// </summary>
    private void CalculateScreenObjectsSize()
    {
        canvasRectTransform = myCanvas.GetComponent<RectTransform>();
        playAreaRectTransform = playArea.GetComponent<RectTransform>();

        // A right-side neglect moves stars, score and coin to the left and the back and pause
        // buttons to the right, so each pair below is switched on exactly opposite to its partner.
        bool starsOnLeftSide = CurrentPatient.neglectSide == HA_NeglectSide.nsRight;

        leftGameBackButton.transform.parent.gameObject.SetActive(!starsOnLeftSide);
        rightGameBackButton.transform.parent.gameObject.SetActive(starsOnLeftSide);
        leftGameContinueButton.transform.parent.gameObject.SetActive(starsOnLeftSide);
        rightGameContinueButton.transform.parent.gameObject.SetActive(!starsOnLeftSide);

        scoreTextLeft.transform.parent.gameObject.SetActive(starsOnLeftSide);
        scoreTextRight.transform.parent.gameObject.SetActive(!starsOnLeftSide);

        coinLeft.transform.parent.gameObject.SetActive(starsOnLeftSide);
        coinRight.transform.parent.gameObject.SetActive(!starsOnLeftSide);

        leftPauseButton.transform.parent.gameObject.SetActive(!starsOnLeftSide);
        rightPauseButton.transform.parent.gameObject.SetActive(starsOnLeftSide);
        // global alias
        if (starsOnLeftSide)
        {
            gameBackButtonCurrent = rightGameBackButton;
            // The cast requires the continue buttons in the scene to be HeadAppButton instances,
            // because the auto-continue settings live on that type.
            gameContinueButtonCurrent = (HeadAppButton)leftGameContinueButton;
            scoreTextCurrent = scoreTextLeft;
            currentCoinRT = coinLeft.GetComponent<RectTransform>();
        }
        else
        {
            gameBackButtonCurrent = leftGameBackButton;
            gameContinueButtonCurrent = (HeadAppButton)rightGameContinueButton;
            scoreTextCurrent = scoreTextRight;
            currentCoinRT = coinRight.GetComponent<RectTransform>();
        }


        // refreshing of the scorePlace
        scoreTextCurrent.text = DataSaver.GamePoints.ToString();
        // refreshing of the messagePanel
        messagePanel.SetActive(false);
        starsPanel.SetActive(false);
    }

    /// <summary>
    /// hide the task areas and wait for animation
    /// finally calls the method for showing the special exercise
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowTask()
    {
        currentTrainingState = TrainingState.TS_ShowingTask;
        PrepareErrorButtons();
        gameContinueButtonCurrent.gameObject.SetActive(false);
        StopHintAnimation();
        // hiding of the old data
        yield return playArea.GetComponent<CanvasGroup>().CRCrossFadeAlpha(0, 0.3f);

        areaExerciseScript.ShowExercise();
        // creating image with exercise icon
        RectTransform headlineRT = areaExerciseScript.headlineText.gameObject.GetComponent<RectTransform>();
        Vector2 headlineImageSize = new Vector2(headlineRT.rect.height, headlineRT.rect.height);
        Vector2 headlineImagePos = headlineRT.anchoredPosition;
        // For a right-side neglect the square icon is placed at the right end of the headline
        // instead of the left; the icon's width equals the headline height.
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
            headlineImagePos.x += headlineRT.rect.width - headlineRT.rect.height;

        HA_UI_Helpers.CreateImage(playArea, "IconImage",
            APHAConst.GetIconSprite(APHAConst.APHAIconName[APHADataSaver.instance.currentModuleNo][APHADataSaver.instance.currentGroup]),
            headlineImagePos, headlineImageSize, Color.white);

        // now showing
        yield return playArea.GetComponent<CanvasGroup>().CRCrossFadeAlpha(1, 0.3f);

        StartCoroutine(ShowGoldenStars());
    }
    /// <summary>
    /// callback for ending one exercise
    /// evaluates the result
    /// shows the new value of points and the message with the new task after short animation about point giving/points loosing
    /// </summary>
    /// <param name="correctPercent">percentage of the correct answered parts</param>
    /// <param name="clickedPosition">position of the mouse cursor - can be used for placing the points animation object</param>
    private void TaskIsFinished(float correctPercent, Vector2 clickedPosition)
    {
        currentResult.numTasks++;
        currentResult.CorrectPercent = correctPercent;
        bool win = (correctPercent >= APHAConst.CORRECT_PERCENT_THRESHOLD);
        if (win)
        {
            // A win after a run of losses restarts the count at zero first, so a single correct
            // task always yields one golden star however negative the count had become.
            if (DataSaver.CurrentStarsCount < 0) DataSaver.CurrentStarsCount = 0;
            DataSaver.CurrentStarsCount++;
        }
        else
        {
            // On a loss the count may drop below zero; only the star display clamps it, so several
            // wins are needed before stars reappear only if no win resets it first.
            DataSaver.CurrentStarsCount--;
        }
        StartCoroutine(ShowGoldenStars());
        currentTrainingState = TrainingState.TS_ExerciseIsFinished;
        // A perfect result continues by itself after 3 seconds; any other result stays on screen
        // for 15 seconds so the patient can look at the mistakes.
        StartAutoContinue(correctPercent == 100 ? 3 : 15);
        StopHintAnimation();
        int scoreDiff = APHAConst.APHATasks[currentResult.ResultModuleNo][
            currentResult.ResultGroup][currentResult.ResultExercise].gamePoints;
        if (!win)
            scoreDiff /= -2;
        showPoints(scoreDiff, clickedPosition);
        PrepareErrorButtons();
    }

    /// <summary>
    /// starts the showing of the special hint animation
    /// </summary>
    private void FirstCorrectItemIsShown(Vector2 sourceCorrectPosition, Vector2 destCorrectPosition, bool showClickAnimation, bool fadeIn)
    {
        // Both positions at zero is the signal that no hint is wanted, so any running hint stops.
        if (sourceCorrectPosition == Vector2.zero && destCorrectPosition == Vector2.zero)
        {
            StopHintAnimation();
            return;
        }

        // Positions are moved by half the canvas size, so they are measured from the canvas centre
        // for the hint mover.
        Vector3 adjustedDestPos = new Vector3(destCorrectPosition.x - canvasRectTransform.sizeDelta.x / 2f,
            destCorrectPosition.y - canvasRectTransform.sizeDelta.y / 2f, 0);
        Vector3 adjustedSourcePos = new Vector3(sourceCorrectPosition.x - canvasRectTransform.sizeDelta.x / 2f,
            sourceCorrectPosition.y - canvasRectTransform.sizeDelta.y / 2f, 0);

        ShowHintAnimation(adjustedDestPos, adjustedSourcePos, showClickAnimation, fadeIn);
    }

    #region Voice Output and Game Control
    private void SpeakMessageText(string text)
    {
        TextParser.Instance.SetTextToValue(messageText, text);
        TextParser.Instance.SpeakTextOfAllChilds(messagePanel);
    }

    /// <summary>
    /// processes the clicking on first button (exit or back)
    /// </summary>
    public void OnGameBackButtonClicked()
    {
        if (SceneFader.instance.useCommonEscapeHandler)
        {
            SceneFader.instance.LoadSceneBefore(gameBackButtonCurrent, true);
        }
        else
        {
            HA_UI_Helpers.RemoveAllEnlargedPictureButtons();
            SceneFader.instance.useCommonEscapeHandler = true;
        }
    }
    /// <summary>
    /// processes the clicking on second button (yes, no or continue)
    /// </summary>
    public void OnGameContinueButtonClicked()
    {
        WriteDebugLog("OnGameContinueButtonClicked");
        EndAutoContinue();
        // Once the training time is over, continuing always leaves the scene, whatever state the
        // exercise is in.
        if (trainingDurationIsOver)
        {
            // forcedly erasing all interrupted training data
            DataSaver.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
            return;
        }
        // In TS_ShowingEvaluation the evaluation message is already shown, so continuing loads a
        // new level; otherwise the finished exercise is evaluated first.
        if (currentTrainingState == TrainingState.TS_ShowingEvaluation)  // our training is finished and we want to show next unsolved type of concrete reasoning exercise or training level is changed
            LoadLevel();
        else // exercise is finished, we evaluate results and want to show the messagebox with result and the button for continuing
            EvaluateAndSaveResult();
    }
    private void EvaluateAndSaveResult()
    {
        // writing of the current score
        APHADataSaver.APHA_LevelChangeKind levelKind = DataSaver.SwitchDifficulies_SaveResult(currentResult);
        // With no level change the next task is shown at once without an evaluation message, and
        // the state stays away from TS_ShowingEvaluation.
        if (levelKind == APHADataSaver.APHA_LevelChangeKind.lckStay)
        {
            StartCoroutine(ShowTask());
            return;
        }
        if (!trainingDurationIsOver)
        {
            // at end of our training we show only local total score in exercise area
            messagePanel.SetActive(true);
            int percent = Mathf.RoundToInt(currentResult.CorrectPercent);
            string s;
            if (percent > 0)
            {
                s = TextParser.Instance.GetValue("PercentPointsReached");
                if (string.IsNullOrEmpty(s))
                    s = "pooltext 'PercentPointsReached' not found";
                s = string.Format(s + "\n\n", percent, DataSaver.GamePoints);
            }
            else
            {
                s = TextParser.Instance.GetValue("ZeroPercentReached") + "\n\n";
            }

            // The enum value of the level change indexes this table directly, so the table's order
            // must match the enum; entries named "unused" fill positions that are not expected to
            // appear here.
            string resourceName = LEVELCHANGE_MARKER_NAMES[(int)levelKind];
            s += TextParser.Instance.GetValue(resourceName) + "\n\n";
            s += TextParser.Instance.GetValue("NextTask") + "\n\n";
            // next exercise information
            APHAConst.TargetArea area = DataSaver.area;
            // Area resource sections are numbered from 1 while the enum starts at 0, hence the +1.
            s += TextParser.Instance.GetValue("Area" + ((int)DataSaver.area + 1).ToString(), "Headline" + DataSaver.currentExerciseNo.ToString());
            // showing this information and starting the timer for automatic cleaning of the scene
            SpeakMessageText(s);
            StartAutoContinue(25);
            currentTrainingState = TrainingState.TS_ShowingEvaluation;
        }
    }

    /// <summary>
    /// shows the points animation (with moving coin object from the bottom screen border to the current score place) 
    /// </summary>
    /// <param name="pointsDifference">points difference - gained or lost points</param>
    /// <param name="clickedPosition">points animation start position</param>
    private void showPoints(int pointsDifference, Vector3 clickedPosition)
    {
        // The running total shown is the saved total plus this session's points; a loss is capped
        // so the total never drops below zero, e.g. saved 3 + session 0 with a loss of -5 gives a
        // change of -3 and a total of 0.
        int oldPoints = currentResult.GamePoints + DataSaver.GamePoints;
        int possibleDestPoints = oldPoints + pointsDifference;
        if (possibleDestPoints < 0)
            pointsDifference = -oldPoints;

        currentResult.GamePoints += pointsDifference;
        int destPoints = currentResult.GamePoints + DataSaver.GamePoints;

        // calculating of the points animation start position
        Vector3 animSourcePos = new Vector3(
                            clickedPosition.x - canvasRectTransform.sizeDelta.x / 2f,
                            clickedPosition.y + canvasRectTransform.sizeDelta.y / 2f, 0);

        float coinTime = 1.7f;
        StartCoroutine(pointsTextMover.showPointsAnim(animSourcePos, currentCoinRT.GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasRectTransform.sizeDelta / 2f, pointsDifference, destPoints, coinTime, scoreTextCurrent));
    }


    /// <summary>
    /// starts the time measurement for APHA training
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        // Stopping by name first keeps a repeated LoadLevel from running two timer coroutines; the
        // string form is needed for StopCoroutine to find it.
        StopCoroutine("EndTrainingAfterTime");
        // The start time is set only once per result, so restarting the timer does not shift it.
        if (currentResult.StartDT == DateTime.MinValue)
            currentResult.StartDT = DateTime.Now;
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// method for the training time measurement
    /// </summary>
    /// <returns></returns>
    private IEnumerator EndTrainingAfterTime()
    {
        // Polling once a second lets a TrainingEndTime that is changed elsewhere take effect
        // without restarting the coroutine.
        while (DateTime.Now < DataSaver.TrainingEndTime)
        {
            yield return new WaitForSeconds(1);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        // our training is over
        messagePanel.SetActive(true);
        SpeakMessageText(TextParser.Instance.GetValueModule("ATFOTrainingScene", "Instruction Training Ends", "HeadApp"));
        StopHintAnimation();
        // A result is saved only when at least one task was finished.
        if (currentResult.numTasks > 0)
            StartCoroutine(DataSaver.Save_APHA_Result());
        StartAutoContinue(30);
    }

    /// <summary>
    /// stops the showing of the hint animation
    /// </summary>
    public void StopHintAnimation()
    {
        StopCoroutine("PlayHintAnimation");
    }

    /// <summary>
    /// shows animation with moving mouse cursor to the correct position on the screen
    /// </summary>
    /// <param name="destPos">destination position</param>
    /// <param name="sourcePos">source position</param>
    /// <param name="showClickAnimation">if true a short animation of the left click will be shown at the destination position</param>
    /// <param name="fadeIn">if true a short animation of the fading-in of the mouse will be shown when starting the animation (in the case of new/refreshed animation)</param>
    private void ShowHintAnimation(Vector3 destPos, Vector3 sourcePos, bool showClickAnimation = true, bool fadeIn = true)
    {
        latestAnimDestPos = destPos;
        latestAnimSourcePos = sourcePos;
        latestAnimClick = showClickAnimation;
        latestAnimFadeIn = fadeIn;
        ShowHintAnimation();
    }
    /// <summary>
    /// shows the delayed hint animation moving the mouse cursor to the correct position at the screen
    /// </summary>
    private void ShowHintAnimation()
    {
        StopHintAnimation();
        StartCoroutine("PlayHintAnimation");
    }
    /// <summary>
    /// repeatedly calls the animation after time pause
    /// </summary>
    /// <returns></returns>
    private IEnumerator PlayHintAnimation()
    {
        while (true)
        {
            // The first hint appears only after 10 seconds without progress and repeats every 11.5
            // seconds until stopped or the training time is over.
            yield return new WaitForSeconds(10);
            if (trainingDurationIsOver)
                yield break;
            // showing the mouse and animation
            hintMouseMover.MoveToGameObjectAndClick(latestAnimSourcePos, latestAnimDestPos, latestAnimClick, latestAnimFadeIn);
            yield return new WaitForSeconds(1.5f);
        }
    }
    /// <summary>
    /// list of gameobjects with golden and silver stars
    /// </summary>
    private List<GameObject> stars = new List<GameObject>();
    /// <summary>
    /// list of animation objects for all shown stars
    /// </summary>
    private List<Animator> starAnims = new List<Animator>();
    /// <summary>
    /// marker for the last show state of starts panel
    /// </summary>
    private bool StarsAreVisible;
    private const string STAR_GRAY = "star gray";
    private const string STAR_GOLDEN = "star golden";
    /// <summary>
    /// creates and animates the row of silver or golden stars at bottom of the screen
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowGoldenStars()
    {
        starsPanel.SetActive(true);
        // The stars are built only once per scene; later calls only change which stars are golden.
        if (starAnims.Count == 0)
        {
            RectTransform panelRT = starsPanel.GetComponent<RectTransform>();
            foreach (RectTransform child in panelRT.transform)
            {
                Destroy(child.gameObject);
            }

            // One star for each task of the exercise; above 25 stars they are split over two rows.
            int starCount = CurrentParam.NumTasksPerExercise;

            // number of wide rows
            int rowCount = 1;
            if (starCount > 25)
                rowCount = 2;
            // number of stars in one row
            int starsPerRow = starCount / rowCount;
            if (starCount % rowCount > 0)
                starsPerRow++;
            // the star should be not higher than of height of the panel and not wider than canvas width divided through its number ant at least 2 pixels distance to neighbours
            float maxCanvasStarWidth = canvasRectTransform.rect.width + panelRT.sizeDelta.x;
            float maxStarWidth = maxCanvasStarWidth / (1.0f * starsPerRow) - 2;
            float maxStarHeight = panelRT.sizeDelta.y / (1.0f * rowCount) - 2;

            // Stars are square with a 2 pixel gap, sized by whichever limit is smaller: the width
            // per star or the height per row.
            float starWidth = Mathf.Min(maxStarWidth, maxStarHeight);
            // then panel size of such stars
            float panelWidth = (starWidth + 2) * starsPerRow - 2;
            float panelHeight = (starWidth + 2) * rowCount - 2;
            // then top left corner position of the left top corner  of a first star
            float topLeftStarPosX = (maxCanvasStarWidth - panelWidth) / 2;
            float topLeftStarPosY = (panelRT.sizeDelta.y - panelHeight) / 2;

            // creation of stars
            int rowNo = 0, colNo = 0;

            for (int i = 0; i < starCount; i++)
            {
                Image star = Instantiate(starImagePrefab);
                star.name = STAR_GRAY;
                star.gameObject.SetActive(true);
                star.transform.SetParent(panelRT, false);
                RectTransform starRT = star.gameObject.GetComponent<RectTransform>();
                starRT.anchorMin = new Vector2(0, 1);
                starRT.anchorMax = new Vector2(0, 1);
                starRT.pivot = new Vector2(0, 1);
                starRT.anchoredPosition = new Vector3(topLeftStarPosX + colNo * (starWidth + 2),
                    -topLeftStarPosY - rowNo * (starWidth + 2), 0);
                colNo++;
                if (colNo == starsPerRow)
                {
                    colNo = 0;
                    rowNo++;
                    // if we have a half-empty line of stars we need to reckon it in main panel left border position
                    if (rowNo == rowCount - 1)
                    {
                        int emptyCols = rowCount * starsPerRow - starCount;
                        switch (emptyCols)
                        {
                            case 1: topLeftStarPosX += (starWidth + 2) / 2; break;
                            case 2: topLeftStarPosX += (starWidth + 2); break;
                        }
                    }
                }
                starRT.sizeDelta = new Vector2(starWidth, starWidth);
                // Stars start almost invisible and are faded in one after another below; an alpha
                // of zero is avoided so the later fade runs from a visible start.
                star.canvasRenderer.SetAlpha(0.01f);
                stars.Add(star.gameObject);
                Animator animator1 = star.gameObject.GetComponentInChildren<Animator>();
                starAnims.Add(animator1);
            }
        }
        // showing
        if (!StarsAreVisible)
            foreach (Animator animator1 in starAnims)
            {
                animator1.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1, 0.3f, true);
                yield return new WaitForSeconds(0.05f);
            }

        StarsAreVisible = true;
        // and animation
        yield return new WaitForSeconds(0.3f);
        // The count is clamped to 0..stars, so a negative count shows no golden stars and extra
        // wins show no more than the row holds.
        int goldenStarsToShow = Mathf.Clamp(DataSaver.CurrentStarsCount, 0, stars.Count);
        for (int i = 0; i < goldenStarsToShow; i++)
        {
            // The star's name records its colour, so only stars whose colour changes are animated.
            if (stars[i].name == STAR_GRAY)
            {
                starAnims[i].Play("GiveStarAnimation");
                // replacing of the star backgroundimage image to gold star
                stars[i].name = STAR_GOLDEN;
                yield return new WaitForSeconds(0.1f);
            }
        }
        // Every star after the golden ones that is still golden is turned back to gray.
        for (int i = goldenStarsToShow; i < starAnims.Count && i >= 0; i++)
        {
            if (stars[i].name == STAR_GOLDEN)
            {
                starAnims[i].Play("RemoveStarAnimation");
                // replacing of the star backgroundimage image to gray star
                stars[i].name = STAR_GRAY;
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
    /// <summary>
    /// turns on the auto-continue loop and sets the duration and shows the next exercise automatically after defined delay
    /// </summary>
    /// <param name="duration">delay in seconds</param>
    private void StartAutoContinue(float duration)
    {
        gameContinueButtonCurrent.gameObject.SetActive(true);
        gameContinueButtonCurrent.AutoContinueDuration = duration;
        gameContinueButtonCurrent.AutoContinueEnabled = true;
    }
    /// <summary>
    /// turns off the auto-continue loop
    /// </summary>
    private void EndAutoContinue()
    {
        gameContinueButtonCurrent.AutoContinueEnabled = false;
    }

    /// <summary>
    /// returns the average frames per second
    /// </summary>
    /// <value>The average FPS.</value>
    private float AverageFPS
    {
        // Uses Unity's smoothed frame time, so the value is only approximate and meant for the
        // debug log.
        get { return 1 / Time.smoothDeltaTime; }
    }

    /// <summary>
    /// method called on every frame
    /// handles the keyboard control of continuing and pausing and updates the current exercise
    /// </summary>
    void Update()
    {
        if (gameContinueButtonCurrent.gameObject.activeInHierarchy)
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                // Space and Return are ignored while the problem text field has focus, so typing
                // there does not continue the exercise.
                if (!taskProblemInputField.isFocused)
                    OnGameContinueButtonClicked();
            }
        }
        // The minus key toggles the pause: it starts one when none is running and otherwise ends
        // the current one.
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime == DateTime.MinValue)
                OnPauseButtonClick();
            else
                unsplashImageLoader.OnEndPauseButtonClicked();
        }
        if (areaExerciseScript!=null)
            areaExerciseScript.Update();
    }
    #endregion

    private void PrepareErrorButtons()
    {
        for (int errButtons = 0; errButtons < errorButtons.Length; errButtons++)
        {
            if (Debug.isDebugBuild)
            {
                errorButtons[errButtons].gameObject.SetActive(false);
            }
            else
            {
                errorButtons[errButtons].gameObject.SetActive(false);
            }
        }
        taskProblemInputField.gameObject.SetActive((Debug.isDebugBuild) ? false : false);

    }

    private void OnErrorButtonClicked(int btnIdx)
    {
        if (areaExerciseScript!=null)
            areaExerciseScript.DisableAutoFinishClick();
        EndAutoContinue();
        string tfText = taskProblemInputField.text.Trim();
        // An empty description is refused with a shake of the field and nothing is sent.
        if (string.IsNullOrEmpty(tfText))
        {
            StartCoroutine(HA_UI_Helpers.ShakeInputfield(taskProblemInputField.gameObject.GetComponent<RectTransform>()));
            return;
        }
        errorButtons[btnIdx].gameObject.SetActive(false);
        StartCoroutine(ObdaRo.APHA.ReportProblemInAPHATask(btnIdx, DataSaver.area, DataSaver.currentExerciseNo, areaExerciseScript.currentVariant.variantText, tfText,
            UserDataSaver.instance.loggedinUser));
        taskProblemInputField.text = "";
    }
}
