/*
 * Runs one exercise scene in three kinds of task: stopping a countdown on zero, reading or setting
 * an analog clock, and answering questions about a drawn calendar. LoadLevel opens a new result
 * record and calls ShowTask. ShowTask builds a TIME_QandA for the current area and level and wires
 * the answer handlers. Each handler ends in TaskIsFinished, which scores the answer, saves it and
 * may change the level. The continue button then leads to the next task or level. Coroutines run
 * the training-time limit, the star display and the scrollbar resets, and Update drives the
 * countdown, the pause key and resize handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// exercise scene for level "TIME", diffculty 1 – 5 (see also TIME_QandA.cs)
public class TIMETrainingSceneScript : MonoBehaviour
{

	/// <summary>
	/// Flow state of the scene; the countdown only starts in TS_ShowingTask, and the continue
	/// button loads a new level only in TS_ShowingEvaluation.
	/// </summary>
	public enum TrainingState
	{
		TS_ShowingTask,
		TS_ExerciseIsFinished,
		TS_ShowingEvaluation,
		TS_Pause
	}

	// Level change messages, indexed by the ordinals of HA_LevelChangeKind:
	private static readonly string[] LEVELCHANGE_MARKER_NAMES = { "unused", "unused", "unused", "MsgLevelUp", "unused", "MsgLevelDown", "MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached" };

	public GameObject playArea;
	public GameObject clockPanel;
	public GameObject instructionPanel;
	public GameObject countdownPanel;
	public GameObject starsPanel;
	public Text scoreText;
	public Text countdownText;
	public RectTransform coin;
	public HeadAppButton gameBackButton;
	public HeadAppButton pauseButton;
	public HeadAppButton gameContinueButton;
	public Button endPauseButton;
	public Button finishedButton;
	public Text timeToSetText;
	public TMPMessagePanel messagePanel;
	public Canvas myCanvas;
	public UnsplashImageLoader unsplashImageLoader;
	public HeadappInputModule keyboardInput;
	public AudioSource audioSource;
	public Image starImagePrefab;
	public PointsTextMover pointsTextMover;
	public AnalogClockScript analogClockScript;
	public Text instructionText;
	public Text questionText;
	public Text finishedButtonText;
	public Transform answerButtonsPanel;
	public Transform timeToSetPanel;
	public Transform finishedButtonPanel;
	public GameObject answerButtonPanelPrefab;
	public RectTransform playLeftPanel, playRightPanel;
	public RectTransform calendarPanel, calendarDrawPanel;
	/// questionPanel is modifed, if the clock days are longer
	public LayoutElement questionPanel;
	// UIScreenSplitter (calendar area)
	public Image calendarResizeButtonIcon;
	public Sprite maximizeSprite, minimizeSprite;
	public Button countdownStartButton;
	public Button countdownStopButton;
	public Scrollbar calVerScrollbar, calHorScrollbar;
	public UIHorizontalSplitter horizontalSplitter;
	/// center column between panels
	public Transform bottomCenterPanel;
	
	/// <summary>
	/// Set by EndTrainingAfterTime once DataSaver.TrainingEndTime has passed; it blocks new pauses
	/// and makes the continue button leave the scene.
	/// </summary>
	bool trainingDurationIsOver;
	/// <summary>
	/// Parallel to starAnims: entry i of both lists belongs to the same star, and the GameObject
	/// name records whether that star is gray or golden.
	/// </summary>
	List<GameObject> stars = new List<GameObject>();
	List<Animator> starAnims = new List<Animator>();
	/// <summary>
	/// Counts the tasks shown since LoadLevel; 0 means the first task of a level, which is the only
	/// one whose instruction is spoken and whose countdown waits for the start button.
	/// </summary>
	int aktTaskNo;
	Vector3 coinCurrentPos;
	/// <summary>
	/// Moment the countdown reaches zero; Update and OnCountdownStopButtonClicked both measure
	/// against it.
	/// </summary>
	DateTime countdownEndTime = DateTime.MinValue;
	HA_TIME_Result currentResult;
	Button buttonBeforePause;
	RectTransform canvasRectTransform;
	// pause
	DateTime pauseStartTime = DateTime.MinValue;
	TrainingState stateBeforePause;
	bool neglectRight;
	TrainingState currentTrainingState;
	/// <summary>
	/// Canvas size from the last Update; a change starts ResizePanelsWithLayoutGroup, and
	/// showPoints uses half of it to turn screen positions into canvas-centred ones.
	/// </summary>
	Vector2 lastScreenCanvasSize = Vector2.zero;
	/// <summary>
	/// Question and answers of the task on screen; replaced by every ShowTask and read by the
	/// answer handlers, Update and FixedUpdate.
	/// </summary>
	TIME_QandA QandA;
	bool countdownIsRunning;
	bool StarsAreVisible;
	private const string STAR_GRAY = "star gray";
	private const string STAR_GOLDEN = "star golden";

	/// <summary>
	/// Logs the minute and second, the call site, the flow state and the rounded smoothed frame
	/// rate.
	/// </summary>
	public void WriteDebugLog(string pos) {
		Debug.Log($"Time:{DateTime.Now:mm:ss,f}; Pos:{pos}; State:{currentTrainingState.ToString()}; FPS:{Mathf.RoundToInt(AverageFPS)}");
	}

	/// <summary>
	/// Null when no TIMEDataSaver instance exists.
	/// </summary>
	HA_TIME_Param
	CurrentParam {
		get {
			if( DataSaver == null) return null;
			return DataSaver.current_TIME_Param;
		}
	}

	HA_Patient
	CurrentPatient {
		get {
			if( UserDataSaver.instance == null) return null;
			return UserDataSaver.instance.choosenUser.patient;
		}
	}

	TextParser
	Tp {
		get { return TextParser.Instance; }
	}

	TIMEDataSaver
	DataSaver {
		get { return TIMEDataSaver.instance; }
	}

	/// <summary>
	/// Passes the time-of-day phrases from the scene text pool to the clock, marks the level start
	/// time and opens the first level.
	/// </summary>
	void
	Start () {
		if( Tp) {
			Tp.InitalizeScene("TIME", true, TextParser.TTSButtonKind.Visible);
			analogClockScript.time0to5String   = Tp.GetValue("Time0to5");
			analogClockScript.time6to8String   = Tp.GetValue("Time6to8");
			analogClockScript.time9to11String  = Tp.GetValue("Time9to11");
			analogClockScript.time12to14String = Tp.GetValue("Time12to14");
			analogClockScript.time15to18String = Tp.GetValue("Time15to18");
			analogClockScript.time19to23String = Tp.GetValue("Time19to23");
		}
		if( DataSaver != null)
		{
			DataSaver.lastTimeOfLevelChange = DateTime.Now;
		}
		LoadLevel();
	}

	/// <summary>
	/// Called from unsplashImageLoader.
	/// </summary>
	public void
	OnPauseFinished() {
		currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
		pauseStartTime = DateTime.MinValue;
		keyboardInput.SelectButton(buttonBeforePause);
		// A pause during the level message goes back to it, so its continue loads the next level.
		if (currentTrainingState == TrainingState.TS_Pause && stateBeforePause == TrainingState.TS_ShowingEvaluation)
			currentTrainingState = stateBeforePause;
		else
			ShowTask();
		WriteDebugLog("Pause ended");
	}

	/// <summary>
	/// Returns at once if the training time is over or a pause is already running. Otherwise it
	/// saves the flow state and the selected button, then shows pause images until the training end
	/// time. It also silences audio and stops the countdown, so a countdown stopped by the pause
	/// never counts as an answer.
	/// </summary>
	public void
	OnPauseButtonClick()
	{
		if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue) return;
		stateBeforePause = currentTrainingState;
		currentTrainingState = TrainingState.TS_Pause;
		pauseStartTime = DateTime.Now;
		unsplashImageLoader.ShowPauseImages(DataSaver.TrainingEndTime, ()=> OnPauseFinished());
		buttonBeforePause = keyboardInput.CurrentSelectedButton;
		keyboardInput.SelectButton(endPauseButton);
		audioSource.Stop();
		countdownIsRunning = false;
	}

	/// <summary>
	/// LoadLevel resets the task counter and lastCalType, so the first task of the new level is
	/// treated as first and the calendar panel is sized again for that level's calendar type.
	/// </summary>
	public void
	LoadLevel() {
		//
		// Init all variables, create a new training session to save results to
		//
		WriteDebugLog("LoadLevel");
		
		// CreateAndAppendResult() also splits area depending on current level:	
		
		CalculateScreenObjectsPos();
		currentResult = DataSaver.CreateAndAppendResult();
		// Restarts the training-time coroutine for the new result record.
		TrainingStartedMeasureTime();
		aktTaskNo = 0;
		lastCalType = TimeItCalendar.CalType.unset;
		ShowTask();
		WriteDebugLog("LoadLevel ends");
	}

	/// <summary>
	/// Canvases are updated first so the panel rectangles are current before the layout is
	/// rearranged.
	/// </summary>
	void 
	CalculateScreenObjectsPos() {
		Canvas.ForceUpdateCanvases();

		// The neglect side is read again only when a patient is chosen; without one the previous
		// value stays.
		if (CurrentPatient != null) neglectRight = (CurrentPatient.neglectSide == HA_NeglectSide.nsRight);

		// For a right-side neglect, the top and bottom bar items are moved to fixed sibling
		// positions. Otherwise the right play panel goes first, the splitter second and the left
		// panel third, and the splitter is bound to the two panels.
		if (neglectRight) {
			coin.parent.SetSiblingIndex(0);
			scoreText.transform.parent.SetSiblingIndex(1);
			starsPanel.transform.parent.SetSiblingIndex(2);
			pauseButton.transform.parent.SetSiblingIndex(3);
			gameContinueButton.transform.parent.SetSiblingIndex(0);
			bottomCenterPanel.SetSiblingIndex(1);
			gameBackButton.transform.parent.SetSiblingIndex(2);
		} else {
			playRightPanel.SetSiblingIndex(0);
			horizontalSplitter.transform.SetSiblingIndex(1);
			playLeftPanel.SetSiblingIndex(2);
			horizontalSplitter.InitializeSplitter(playRightPanel, playLeftPanel);
		}

		canvasRectTransform = myCanvas.GetComponent<RectTransform>();
		if( DataSaver) scoreText.text = DataSaver.GamePoints.ToString();
		messagePanel.gameObject.SetActive(false);
		starsPanel.SetActive(false);
	}

	/// <summary>
	/// The button icon holds the toggle state. With the maximize icon, the splitter moves to its
	/// maximum for right-side neglect or its minimum otherwise. With the minimize icon, it returns
	/// to 50 percent. The selection is then cleared.
	/// </summary>
	public void
	OnCalendarResizeButtonClicked() {
		if( calendarResizeButtonIcon.sprite == maximizeSprite) {
			if( neglectRight) {
				horizontalSplitter.SplitterPosPercent = horizontalSplitter.splitterMaxPercent;
			} else {
				horizontalSplitter.SplitterPosPercent = horizontalSplitter.splitterMinPercent;
			}
			calendarResizeButtonIcon.sprite = minimizeSprite;
		} else {
			horizontalSplitter.SplitterPosPercent = 50;
			calendarResizeButtonIcon.sprite = maximizeSprite;
		}
		EventSystem.current.SetSelectedGameObject(null);
	}

	void
	ActivateFinishedButton() {
		finishedButton.interactable = true;
	}

	/// <summary>
	/// Show the next task.
	/// </summary>
	void
	ShowTask() {
		if( Tp) Tp.Silence();
		messagePanel.gameObject.SetActive(false);
		countdownStartButton.gameObject.SetActive(false);
		countdownStopButton.gameObject.SetActive(false);
		countdownIsRunning = false;

		currentTrainingState = TrainingState.TS_ShowingTask;

		// hide the play area
		playArea.GetComponent<CanvasGroup>().alpha = 0;

		// hide the continue button that shows 'show next task'
		gameContinueButton.gameObject.SetActive(false);
		
		audioSource.Stop();
		
		try {
			// create question and answers for the task (and speak, if speakQuestion = true)
			bool isConflict = true;
			int errorCount = 0;
			// A failing TIME_QandA constructor is retried. After 100 failures an error text is
			// shown and the method returns before the stars and the task counter are updated.
			do {
				try {
					isConflict = false;
					QandA = new TIME_QandA(new CultureInfo(Tp.SceneTextPoolLocale).DateTimeFormat, currentResult.CurrentArea, currentResult.CurrentLevel, Tp, CurrentParam.WithVerbalTimeForms);
				} catch (Exception ex) {
					WriteDebugLog("Exception reading textpool (error building questions and answers?), message: " + ex.Message);
					isConflict = true;
					errorCount++;
				}
			} while (isConflict && errorCount < 100);
			if (errorCount == 100) {
				Tp.SetTextToValue(questionText, "100 errors loading level information, please see error log.", false);
				playArea.GetComponent<CanvasGroup>().CrossFadeAlpha(1, 0.3f, true, this);
				return;
			}

			Tp.SetTextToValue(questionText, QandA.question, true);
			// The question is spoken for the first three tasks of a level, or on every task if
			// QandA asks for it.
			if (aktTaskNo < 3 || QandA.speakEveryQuestion)
				Tp.AddTextToSpeakList(QandA.question);
			instructionPanel.SetActive( QandA.instruction != null );
			if ( QandA.instruction != null ) {
				Tp.SetTextToValue(instructionText, QandA.instruction, true);
				if (aktTaskNo == 0)
					Tp.AddTextToSpeakList(QandA.instruction);
			}
			// Shown for all non-countdown areas here, then overridden below by
			// QandA.isTimeEditTask.
			timeToSetPanel.gameObject.SetActive(currentResult.CurrentArea != TIMEConst.TIME_AREAS.AnticipationArea);
			clockPanel.gameObject.SetActive(false);
			calendarPanel.gameObject.SetActive(false);
			countdownPanel.SetActive(false);
			horizontalSplitter.gameObject.SetActive(currentResult.CurrentArea == TIMEConst.TIME_AREAS.CalendarArea);
			switch (currentResult.CurrentArea) {
				case TIMEConst.TIME_AREAS.AnticipationArea:
					// show display with countdown and start button
					countdownPanel.SetActive(true);
					countdownText.gameObject.SetActive(false);
					// Only the first countdown of a level waits for the start button; later ones
					// start at once.
					if (aktTaskNo == 0) {
						StartCoroutine(EnableCountdownStartButton());
					} else {
						OnCountdownStartButtonClicked();
					}
					break;
				case TIMEConst.TIME_AREAS.ClockArea:
					clockPanel.gameObject.SetActive(true);
					// The question panel gets twice the flexible height on level 5 of the clock
					// area.
					questionPanel.flexibleHeight = (currentResult.CurrentLevel == 5) ? 2 : 1;
					analogClockScript.showAmPmText = QandA.showAmPm;
					analogClockScript.hour = QandA.hourMinute.Hour;
					analogClockScript.minute = QandA.hourMinute.Minute;
					analogClockScript.SetChangeTime(QandA.isTimeEditTask);
					analogClockScript.overWriteAmPmText = QandA.cityOnClock;
					analogClockScript.showFeedbackHands = false;
					analogClockScript.sCorrectRangeStart = analogClockScript.sCorrectRangeEnd = "0:00";
					break;
				case TIMEConst.TIME_AREAS.CalendarArea:
					calendarPanel.gameObject.SetActive(true);
					DrawCalendar();
					break;
			}

			answerButtonsPanel.gameObject.SetActive(QandA.withAnswerButtons);
			timeToSetPanel.gameObject.SetActive(QandA.isTimeEditTask);
			finishedButtonPanel.gameObject.SetActive(QandA.isTimeEditTask);
			if ( currentResult.CurrentArea != TIMEConst.TIME_AREAS.AnticipationArea ) {
				if( QandA.withAnswerButtons ) {
					// Delete all children, not 'foreach (RectTransform child in answerButtonsPanel)' !!
					foreach (Transform child in answerButtonsPanel)
					{
						GameObject.Destroy(child.gameObject);
					}
					var buttonList = new List<Button>();
					for (int i = 0; i < QandA.answers.Count; i++) {
						GameObject button = Instantiate (answerButtonPanelPrefab, answerButtonsPanel) as GameObject;
						button.FindAnObject("Answer Text", false).GetComponent<Text>().text = QandA.answers[i];
						var theButton = button.GetComponentInChildren<Button>();
						buttonList.Add(theButton);
						theButton.onClick.RemoveAllListeners();
						// Every button gets the same kind of handler. It disables all buttons and
						// colours the clicked one green or red. If the click was wrong, the
						// correct button is tinted pale green. The clicked button's centre is
						// passed on as the start point of the points animation.
						theButton.onClick.AddListener(() =>
						{
							bool isCorrect = false;
							Vector2 pbLocation = Vector2.zero;
							for (int index = 0; index < buttonList.Count; index++) {
								buttonList[index].enabled = false;
								bool correct = index == QandA.correctAnswerIndex;
								bool clicked =  buttonList[index] == theButton;
								var bg = buttonList[index].gameObject.GetComponent<Image>();
								if (clicked) {
									if (correct) bg.color = GlobalConst.HACOLOR_GREEN;
									else bg.color = GlobalConst.HACOLOR_RED;
									isCorrect = correct;
									pbLocation = buttonList[index].gameObject.GetComponent<RectTransform>().GlobalCenterCenter();
								} else if (correct) bg.color = GlobalConst.HACOLOR_GREEN_QUARTER;
							}
							TaskIsFinished(isCorrect, pbLocation);						
						});
					}
					// The first answer is selected only when the keyboard is in use.
					if( keyboardInput.KeyboardInUse) {
						keyboardInput.SelectButton(buttonList[0]);
					}
				} else {
					// Set-the-clock task: the target time is shown as text. The clock starts at
					// 10:09 with feedback hands hidden and the default AM/PM colour. Finished
					// stays disabled until the time is changed.
					timeToSetText.text = QandA.answers[0]; 
					// if moveMinuteHand or moveHourHand are null clock hands are not visible
					analogClockScript.hour = 10;
					analogClockScript.minute = 9;
					analogClockScript.minuteFeedback++;
					analogClockScript.showFeedbackHands = false;
					analogClockScript.sCorrectRangeStart = analogClockScript.sCorrectRangeEnd = "0:00";
					analogClockScript.amPmTextColor = analogClockScript.amPmTextDefaultColor;
					analogClockScript.showAmPmText = QandA.showAmPm;
					finishedButton.interactable = false;
					finishedButtonText.text = Tp.GetValue("Finished Button Text");
					var cb = finishedButton.colors;
					cb.disabledColor = GlobalConst.HACOLOR_DISABLED_BUTTON;
					finishedButton.colors = cb;
					analogClockScript.OnTimeChanged = ActivateFinishedButton;
					finishedButton.onClick.RemoveAllListeners();
					finishedButton.onClick.AddListener(() =>
					{
						// On levels 6 and 9, the clock hour is reduced to 0–11 before comparing,
						// e.g. 15 becomes 3.
						if (currentResult.CurrentLevel == 6 || currentResult.CurrentLevel == 9) {
							if(analogClockScript.hour > 11)
								analogClockScript.hour -= 12;
						}

						bool isCorrect = analogClockScript.dateTime == QandA.hourMinute.dateTime;
						// markPM is true when the minutes match and the hours differ by exactly
						// 12, e.g. 3:20 set for a target of 15:20; then only the AM/PM text is
						// marked wrong, with no feedback hands.
						bool markPM = analogClockScript.minute == QandA.hourMinute.Minute && Mathf.Abs(analogClockScript.hour-QandA.hourMinute.Hour) == 12;
						// Level 8 asks for a time inside a range. Correct means the clock lies
						// between hourMinute and hourMinuteEnd. markPM tests the same time shifted
						// by 12 hours, e.g. 2:30 for a range 14:00–15:00 gives 14:30, inside the
						// range. The range is handed to the clock and time changes are switched
						// off.
						if (currentResult.CurrentLevel == 8) {
							DateTime offsetDate = analogClockScript.dateTime;
							if (offsetDate.Hour < 12) // offsetDate.Hour >= 0 && offsetDate.Hour < 12
								offsetDate = offsetDate.AddHours(12);
							else // hour > 12 && < 24
								offsetDate = offsetDate.AddHours(-12);
							isCorrect = analogClockScript.dateTime >= QandA.hourMinute.dateTime && analogClockScript.dateTime <= QandA.hourMinuteEnd.dateTime;
							markPM = offsetDate >= QandA.hourMinute.dateTime && offsetDate <= QandA.hourMinuteEnd.dateTime;
							analogClockScript.sCorrectRangeStart = QandA.hourMinute.sHourMinute;
							analogClockScript.sCorrectRangeEnd = QandA.hourMinuteEnd.sHourMinute;
							analogClockScript.SetChangeTime(false);
						}

						WriteDebugLog(string.Format("Clock: {0}; Start: {1}; End: {2}; Correct: {3}; MarkAmPm: {4}",analogClockScript.dateTime, QandA.hourMinute.dateTime, QandA.hourMinuteEnd.dateTime, isCorrect, markPM));
						
						Vector2 pbLocation = ((RectTransform)finishedButton.gameObject.transform).GlobalCenterCenter();
						finishedButton.interactable = false;
						cb = finishedButton.colors;
						// The disabled Finished button shows the verdict in 75 percent green or
						// red. On a wrong answer that is not only an AM/PM mistake, the correct
						// time is shown with feedback hands, except on level 8.
						if (isCorrect) {
							cb.disabledColor = GlobalConst.HACOLOR_GREEN.SetAlpha(0.75f);
							finishedButtonText.text = Tp.GetValue("Correct");
						} else {
							cb.disabledColor = GlobalConst.HACOLOR_RED.SetAlpha(0.75f);
							finishedButtonText.text = Tp.GetValue("Wrong");
							if (markPM)
								analogClockScript.amPmTextColor = analogClockScript.amPmTextWrongColor;
							else {
								analogClockScript.hourFeedback = QandA.hourMinute.Hour;
								analogClockScript.minuteFeedback = QandA.hourMinute.Minute;
								analogClockScript.showFeedbackHands = currentResult.CurrentLevel != 8;
							}
						}
						finishedButton.colors = cb;
						TaskIsFinished(isCorrect, pbLocation);
					});
				}
			}
		} catch(Exception ex) {
			Debug.LogError(ex.Message);
		}
		// Stars are refreshed for the current difficulty and level even if building the task threw
		// an exception.
		StartCoroutine(ShowGoldenStars(DataSaver.difficulty, DataSaver.level));
		playArea.GetComponent<CanvasGroup>().CrossFadeAlpha(1, 0.3f, true, this);
		aktTaskNo++;
	}

	/// <summary>
	/// Waits half a second, then shows the start button, switches the input module to keyboard mode
	/// and selects the button.
	/// </summary>
	IEnumerator
	EnableCountdownStartButton() {
		yield return new WaitForSeconds(0.5f);
		countdownStartButton.gameObject.SetActive(true);
		keyboardInput.KeyboardInUse = true;
		keyboardInput.SelectButton(countdownStartButton);
		Debug.Log("keyboardInput.SelectButton(countdownStartButton);");
	}

	/// <summary>
	/// Points are (difficulty + 1) * 6 + level * 2 for a correct answer, and minus half of that,
	/// rounded toward zero, for a wrong one. E.g. difficulty 2 and level 3 give 3 * 6 + 6 = 24, or
	/// -12 when wrong.
	/// </summary>
	void
	TaskIsFinished(bool wasCorrect, Vector2 clickedPosition) {
		WriteDebugLog("TaskIsFinished, wasCorrect: "+wasCorrect.ToString());
		currentResult.wasCorrect = wasCorrect;
		audioSource.Stop();
		int pointsDifference = (DataSaver.difficulty + 1) *6 + DataSaver.level *2;
		if (!wasCorrect) pointsDifference /= -2;
		showPoints(pointsDifference, clickedPosition);
		// Difficulty and level are read before EvaluateAndSaveResult may change them, so the stars
		// show the level just played.
		int oldDiff = DataSaver.difficulty, oldLevel = DataSaver.level;
		EvaluateAndSaveResult();
		StartCoroutine(ShowGoldenStars(oldDiff, oldLevel));
	}
	
	/// <summary>
	/// Waits while spacebarIsDown stays true, so a Space press that stopped the countdown has to be
	/// released before the continue button is selected. Then it shows the button with the given
	/// auto-continue delay in seconds.
	/// </summary>
	IEnumerator
	EnableContinueButton( float autoContinueDuration) {
		do {
			yield return null;
		} while (spacebarIsDown);

		gameContinueButton.gameObject.SetActive(true);
		gameContinueButton.AutoContinueDuration = autoContinueDuration; // seconds
		gameContinueButton.AutoContinueEnabled = true;
		keyboardInput.SelectButton(gameContinueButton);
	}

	void
	SetAndSpeakText(Text text, string toSpeak) {
		Tp.SetTextToValue(text, toSpeak, true);
		// workaround for DOTween.CrossFade side effects:
		Tp.SpeakTextOfAllChilds(text.transform.parent.gameObject);
	}

	/// <summary>
	/// Shows the text in the message panel with one check-mark button that continues on its own
	/// after autoContDuration seconds and then calls OnGameContinueButtonClicked.
	/// </summary>
	void
	SpeakMessageText(string text, float autoContDuration) {
		var buttonArray = new HeadAppButton.ButtonDescription[] {	
			new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,
				null,
				autoContDuration,
				HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
				HeadAppButton.ButtonDescription.Branding.Branded,
				OnGameContinueButtonClicked)
		};

		messagePanel.ShowMessage(text, true, buttonArray);
	}

	/// <summary>
	/// With the common escape handler active, it goes back to the previous scene. Otherwise it only
	/// closes enlarged pictures and turns the common handler back on, so a second press leaves the
	/// scene.
	/// </summary>
	public void
	OnGameBackButtonClicked()
	{
		if (SceneFader.instance.useCommonEscapeHandler) {
			SceneFader.instance.LoadSceneBefore(gameBackButton, true);
		} else {
			HA_UI_Helpers.RemoveAllEnlargedPictureButtons();
			SceneFader.instance.useCommonEscapeHandler = true;
		}
	}
	
	/// <summary>
	/// At the end of the training time it forces a new session and opens the module choice scene.
	/// After a level message it opens a new level, and otherwise it shows the next task.
	/// </summary>
	public void
	OnGameContinueButtonClicked()
	{
		WriteDebugLog("OnGameContinueButtonClicked");
		gameContinueButton.gameObject.SetActive(false);

		if (trainingDurationIsOver) {
			DataSaver.ForceTrainingSessionRestart();
			SceneFader.instance.LoadScene("ModuleChoiceScene");
		} else {
			if (currentTrainingState == TrainingState.TS_ShowingEvaluation)
				LoadLevel();
			else 
				ShowTask ();
		}
	}

	/// <summary>
	/// DataSaver decides the level change from the saved result and returns its kind. Without a
	/// DataSaver the kind stays lckStay.
	/// </summary>
	void
	EvaluateAndSaveResult() {
		HA_LevelChangeKind levelChangeKind = HA_LevelChangeKind.lckStay;
		if( DataSaver != null) {
			levelChangeKind = DataSaver.SwitchDifficulies_SaveResult(currentResult);
		}

		// Kinds ordered below lckLevelUpNum count as no level change. The exercise waits for the
		// continue button, with a shorter auto-continue delay after a correct answer (3 s) than
		// after a wrong one (15 s).
		if( levelChangeKind < HA_LevelChangeKind.lckLevelUpNum) {
			currentTrainingState = TrainingState.TS_ExerciseIsFinished;
			StartCoroutine(
				EnableContinueButton(currentResult.wasCorrect ? 3 : 15)
			);
			return;
		}
		// A level change found after the training time is over shows no message, because
		// EndTrainingAfterTime has already shown its own.
		if ( ! trainingDurationIsOver) {
			currentTrainingState = TrainingState.TS_ShowingEvaluation;
			// Load text template:
			String s = Tp.GetValue("PointsReached");
			if (String.IsNullOrEmpty(s))
				s = "pooltext 'PointsReached' not found";
			// The PointsReached text is a format string whose {0} receives the total points. The
			// message for the level change kind is added after a blank line.
			string text =  String.Format(s + "\n\n", DataSaver.GamePoints );

			string s2 = LEVELCHANGE_MARKER_NAMES[(int) levelChangeKind];
			text += Tp.GetValue(s2);

			SpeakMessageText(text, 20);
		}

	}

	/// <summary>
	/// The score never drops below zero. E.g. with 5 points and a difference of -12, the sum would
	/// be -7, so the difference becomes -5. The corrected difference is stored in the result. The
	/// animation moves it from the answer position to the coin and ends with the new total in
	/// scoreText.
	/// </summary>
	void
	showPoints(int pointsDifference, Vector2 clickedPosition) {
		// show the points difference above the coin and move those points to the coin in the upper bar
		// set the points to the current score after that
		//
		int currentPoints = 0;
		if (DataSaver)
			currentPoints += DataSaver.GamePoints;

		int newPoints = currentPoints + pointsDifference;

		if (newPoints < 0) // punkte können nicht kleiner 0 werden
			pointsDifference = -currentPoints;

		currentResult.GamePoints = pointsDifference;

		newPoints = currentResult.GamePoints;
		if (DataSaver)
			newPoints += DataSaver.GamePoints;

		// Both positions are shifted by half the last canvas size, so they are measured from the
		// canvas centre.
		Vector2 clickedPositionInCanvasCoordinates = clickedPosition - lastScreenCanvasSize / 2;
		Vector2 coinPositionInCanvasCoordinates = coin.GetPosition(CoordinateSystem.AsChildOfCanvas) - lastScreenCanvasSize / 2;
		StartCoroutine(pointsTextMover.showPointsAnim(clickedPositionInCanvasCoordinates, coinPositionInCanvasCoordinates, pointsDifference, newPoints, 1.7f, scoreText));
	}

	/// <summary>
	/// Stops any running timer coroutine before starting a new one, so only one polls the end time.
	/// StartDT is set only when the result has none.
	/// </summary>
	public void 
	TrainingStartedMeasureTime() {
		StopCoroutine("EndTrainingAfterTime");

		if( currentResult.StartDT == DateTime.MinValue)
				currentResult.StartDT = DateTime.Now;

			trainingDurationIsOver = false;
			StartCoroutine("EndTrainingAfterTime");
			WriteDebugLog("measurement of training duration started");
	}

	/// <summary>
	/// Polls once per second until DataSaver.TrainingEndTime. It then flags the end, shows the
	/// end-of-training message with a 30 second auto-continue, stops audio and starts saving the
	/// results.
	/// </summary>
	IEnumerator
	EndTrainingAfterTime() {
		while (DateTime.Now < DataSaver.TrainingEndTime)
	{
			yield return new WaitForSeconds(1);
		}
		WriteDebugLog("training duration: time is over");
		trainingDurationIsOver = true;

		SpeakMessageText (Tp.GetValueModule("ATFOTrainingScene", "Instruction Training Ends", "HeadApp"), 30);
		audioSource.Stop();

		StartCoroutine(DataSaver.Save_TIME_Result());
	}

	/// <summary>
	/// The star row is built once, on the first call, and kept afterwards. The first time, the
	/// stars fade in one after another. Then the first N stars turn golden and any golden ones
	/// beyond N turn gray, where N is DataSaver's star count clamped to 0..stars.Count (3 without a
	/// DataSaver). Each change plays an animation.
	/// </summary>
	IEnumerator
	ShowGoldenStars(int difficulty, int level) {
	starsPanel.SetActive(true);
	// Waiting for the end of the frame lets the newly activated panel get its size before it is
	// measured.
	yield return new WaitForEndOfFrame();
	if (starAnims.Count == 0) {
		var pnl = starsPanel.GetComponent<RectTransform>();
		foreach ( RectTransform child in pnl.transform) {
			GameObject.Destroy(child.gameObject);
			}
			// Add Stars

			int maxStars = 5;
			if (CurrentParam != null) maxStars = CurrentParam.StarsPerLevel;

			// More than 25 stars are split over two rows; maxItems is the number per row, rounded
			// up, e.g. 29 stars give 15 per row.
			int columns = 1;
			if( maxStars > 25) columns = 2;
			int maxItems = maxStars / columns;
			if( maxStars % columns > 0) maxItems++;
			
			float rectWidth = pnl.rect.width;
			float rectHeight = pnl.rect.height;
			// Star size is the smaller of the width share and the height share, each minus a 2
			// unit gap. E.g. a 300 by 60 panel with 5 stars gives min(300/5 - 2, 60 - 2) = 58. The
			// row is then 5 * 60 - 2 = 298 wide, leaving a 1 unit margin each side.
			float starSize = rectWidth / (1.0f * maxItems) - 2;
			rectHeight = pnl.rect.height / (1.0f * columns) - 2;
			starSize = Mathf.Min (starSize, rectHeight);
			float innerRectWidth = (starSize + 2) * maxItems - 2;
			float innerRectHeight = (starSize + 2) * columns - 2; 
			float starsPosX = (rectWidth - innerRectWidth) / 2;
			float starsPosY = (pnl.sizeDelta.y - innerRectHeight) / 2;
			var gridLayout = starsPanel.gameObject.GetComponent<GridLayoutGroup>();
			gridLayout.cellSize = new Vector2(starSize, starSize);
			gridLayout.spacing = Vector2.zero;
			var nextStarNo = 0;
			var colCount = 0;
			for ( var starNo = 0; starNo < maxStars; starNo++) {
				Image star = Instantiate (starImagePrefab) as Image;
				star.gameObject.name = STAR_GRAY;
				star.gameObject.SetActive (true);
				star.transform.SetParent(pnl, false);  // do not keep position
				var starRect = star.gameObject.GetComponent<RectTransform>();
				starRect.anchorMin = new Vector2(0, 1);
				starRect.anchorMax = new Vector2(0, 1);
				starRect.pivot = new Vector2(0, 1);
				starRect.anchoredPosition = new Vector3(starsPosX + nextStarNo * (starSize+2), -(starsPosY + colCount * (starSize+2)),0);
				nextStarNo++;
				if( nextStarNo == maxItems) {
					nextStarNo = 0;
					colCount++;
					// When the second row begins, its start moves right by half a star for each
					// missing star (one or two), e.g. 29 stars leave one gap and shift it by half
					// a star.
					if( colCount == columns-1) {
						var max1 = columns * maxItems - maxStars;
						if( max1 == 1) starsPosX += (starSize + 2) / 2;
						if( max1 == 2) starsPosX += (starSize + 2);
					}
				}
				starRect.sizeDelta = new Vector2 (starSize, starSize);
				// Stars start almost transparent and are faded in by the loop further down.
				star.canvasRenderer.SetAlpha(0.01f);
				stars.Add(star.gameObject);
				Animator animator= star.gameObject.GetComponentInChildren<Animator>();
				starAnims.Add(animator);
			}
		}
		if( ! StarsAreVisible) {
			foreach(var starAnim in starAnims) {
				starAnim.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1, 0.30f, true);
				yield return new WaitForSeconds(.05f);
			}
		}
		StarsAreVisible = true;
		yield return new WaitForSeconds(.4f);
		int goldenStarsToShow = 3;
		if(DataSaver)
			goldenStarsToShow = Mathf.Clamp(DataSaver.GetPuzzleLevelStars(difficulty, level), 0, stars.Count);

			for (var i= 0;i < goldenStarsToShow; ++i) {
			if( stars[i].name == STAR_GRAY) {
				starAnims[i].Play("GiveStarAnimation");
				stars[i].name = STAR_GOLDEN;
				yield return new WaitForSeconds(.1f);
				}
			}
			for (var i = goldenStarsToShow; i < starAnims.Count && i>=0; ++i) {
				if( stars[i].name == STAR_GOLDEN) {
					starAnims[i].Play("RemoveStarAnimation");
					stars[i].name = STAR_GRAY;
				yield return new WaitForSeconds(.1f);
				}
			}
	}

	/// <summary>
	/// Set when Space stopped the countdown and cleared when Space is released;
	/// EnableContinueButton waits on it.
	/// </summary>
	bool spacebarIsDown;
	public void
	OnCountdownStartButtonClicked() {
		WriteDebugLog("OnCountdown Start ButtonClicked");
		StartCoroutine(CROnCountdownStartButtonClicked());
	}

	/// <summary>
	/// Starts only if no countdown is running and a task is on screen. With the tick sound on, it
	/// first waits until audio plays, so the count starts with the sound.
	/// </summary>
	public IEnumerator
	CROnCountdownStartButtonClicked() {
		if( ! countdownIsRunning && currentTrainingState == TrainingState.TS_ShowingTask) {
			countdownText.gameObject.SetActive(true);
			countdownText.color = Color.black;
			if (CurrentParam.WithAnticipationTick) {
				audioSource.Play();
				yield return new WaitUntil(() => audioSource.isPlaying);
			}
			countdownEndTime = DateTime.Now.AddSeconds(CurrentParam.TimeUntilCountdownEnds + 0.5); // add 0.5 to shift DateTime into middle of countdown 
			countdownStartButton.gameObject.SetActive(false);
			countdownStopButton.gameObject.SetActive(true);
			keyboardInput.SelectButton(countdownStopButton);
			countdownIsRunning = true;
		}
	}

	/// <summary>
	/// A positive remaining time means the stop came early and a negative one means it came late.
	/// The tolerance is 0.249 s when tenths are shown and 0.499 s otherwise. With a hidden
	/// countdown it is T / 24.1 or T / 12.1 instead, where T is TimeUntilCountdownEnds. E.g. T = 6
	/// gives about 0.249 and 0.496.
	/// </summary>
	public void 
	OnCountdownStopButtonClicked() {
		WriteDebugLog("OnCountdown Stop ButtonClicked");
		if( countdownIsRunning) {
			countdownIsRunning = false;
			TimeSpan timeToGo = countdownEndTime - DateTime.Now;
			float seconds1 = (float)timeToGo.TotalSeconds;
			bool isCorrect;
			if( QandA.antizipationShowTenth) {
				// physically correct timespan < 0.25
				float iniDelta = 0.249f;
				if( QandA.antizipationHideCountdown)
				// see 'if (QandA.antizipationHideCountdown)' in Update() below
					iniDelta = CurrentParam.TimeUntilCountdownEnds / 24.1f;
				isCorrect = Mathf.Abs(seconds1) < iniDelta;
			} else {
				// physically correct timespan < 0.5
				float iniDelta = 0.499f;
				if( QandA.antizipationHideCountdown)
				// see 'if (QandA.antizipationHideCountdown)' in Update() below
					iniDelta = CurrentParam.TimeUntilCountdownEnds / 12.1f;
				isCorrect = Mathf.Abs(seconds1) < iniDelta;
			}
			if(isCorrect)
				countdownText.color = GlobalConst.HACOLOR_GREEN;
			else
				countdownText.color = GlobalConst.HACOLOR_RED;
			countdownStopButton.gameObject.SetActive(false);
			TaskIsFinished(isCorrect, countdownText.gameObject.GetComponent<RectTransform>().GlobalCenterCenter());
		}
	}

	/// <summary>
	/// Derived from Unity's smoothed frame time, e.g. 0.02 s gives 50.
	/// </summary>
	float AverageFPS {
		get { return 1.0f/Time.smoothDeltaTime; }
	}

	/// <summary>
	/// Only runs when the task has a calendar. It turns the play area's horizontal layout group on
	/// for one frame so it places the panels, then off again so the splitter controls them. After
	/// another frame the splitter is set to the middle.
	/// </summary>
	IEnumerator ResizePanelsWithLayoutGroup() {
		if (QandA == null || QandA.currentCal == null)
		{
			yield break;
		}
		var hlg = playArea.GetComponent<HorizontalLayoutGroup>();
		if ( hlg == null) {
			Debug.LogError("Splitter needs HorizontalLayoutGroup in parent to set inital left/right objects position");
		}
		else {
			hlg.enabled = true;
			yield return new WaitForEndOfFrame();
			hlg.enabled = false;
		}
		yield return new WaitForEndOfFrame();
		horizontalSplitter.SplitterPosPercent = 50;
	}

	void
	Update () {
		if( Input.GetKeyUp(KeyCode.Space)) spacebarIsDown = false;
		// While the countdown runs, the display shows the remaining seconds, with one decimal or
		// rounded to whole seconds as the task asks.
		if (countdownPanel.activeInHierarchy && countdownIsRunning) {
			// progress the countdown display:
			TimeSpan timeToGo = countdownEndTime - DateTime.Now;
			float seconds = (float)timeToGo.TotalSeconds;
			if( QandA.antizipationShowTenth) {
				// show to first decimal point, e.g. "2.0"
				countdownText.text = String.Format("{0:N1}", seconds);
			} else {
				// show rounded to full second, e.g. "3"
				countdownText.text = String.Format("{0:D}", Mathf.RoundToInt(seconds));
			}
			// For a hidden countdown, the number is opaque until the remaining time reaches T and
			// transparent from T/2 on. E.g. with T = 4, it is fully visible at 4 s, half visible
			// at 3 s and invisible at 2 s.
			if( QandA.antizipationHideCountdown) {
				// show gray number, without tick, later show green check mark
				float alphaValue = Mathf.Clamp01 (1.0f - (seconds / CurrentParam.TimeUntilCountdownEnds));
				// half second duration (0.0-0.5) is used to make number visible, later the cross/check mark appears
				int newAlpha = Mathf.RoundToInt (Mathf.Clamp ((255.0f - (alphaValue * 255f / 0.5f)), 0, 255));
				countdownText.color = new Color32 (0, 0, 0, (byte)newAlpha);
			}
			// Space stops the countdown. If no one stops it within 5 s after zero, it stops
			// itself, and then spacebarIsDown stays false so the continue button is not held back.
			if( Input.GetKeyDown(KeyCode.Space) || seconds < -5) {
				spacebarIsDown = seconds >= -5;
				OnCountdownStopButtonClicked();
			}
		}
		// The minus keys start a pause, or end a running one through the image loader.
		if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) {
			if (pauseStartTime == DateTime.MinValue)
				OnPauseButtonClick();
			else
				unsplashImageLoader.OnEndPauseButtonClicked();
		}
		var newScreenCanvasSize = canvasRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		if (lastScreenCanvasSize != newScreenCanvasSize) {
			lastScreenCanvasSize = newScreenCanvasSize;
			StartCoroutine(ResizePanelsWithLayoutGroup());
		}
	}

	/// <summary>
	/// Text elements of the drawn month calendar; null for weekly calendars, and FixedUpdate uses
	/// this to choose between resizing fonts and redrawing the week.
	/// </summary>
	private List<Text> calendarTexts;
	private float lastCalendarPanelHeight;
	private TimeItCalendar.CalType lastCalType;

	/// Kalender für Kalenderaufgabe zeichnen
	private void
	DrawCalendar() {
		calendarDrawPanel.gameObject.SetActive(true);
		// The draw panel size is chosen once per level from the first calendar's type: 1080 by
		// 1600 for weekly and 1600 by 900 for other types.
		if (lastCalType == TimeItCalendar.CalType.unset) {
			lastCalType = QandA.currentCal.calType;
			if (lastCalType == TimeItCalendar.CalType.weekly) {
				calendarDrawPanel.SetSize(new Vector2(1080, 1600), CoordinateSystem.IgnoreAnchorsAndPivot);
			} else {
				calendarDrawPanel.SetSize(new Vector2(1600, 900), CoordinateSystem.IgnoreAnchorsAndPivot);
			}
		}

		var pbSize = calendarDrawPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		// The panel is moved by half its size to the right and down.
		calendarDrawPanel.SetPosition(new Vector2(pbSize.x/2, -pbSize.y/2), CoordinateSystem.IgnoreAnchorsAndPivot);

		// Weekly calendars are not drawn here. Setting the last height to 0 makes FixedUpdate see
		// a change on its next step and draw the week.
		if (lastCalType == TimeItCalendar.CalType.weekly) {
			calendarTexts = null;
			lastCalendarPanelHeight = 0;  // to force drawing of weekly time form
			return;
		}
		calendarTexts = CalendarDrawerScript.DrawMonthCalendar(QandA.currentCal, calendarDrawPanel.gameObject);
		StartCoroutine(ResetScrollbars());
	}


	/// zoomt Kalenderanzeige hoch
	public void
	OnPlusButtonClicked() {
		calendarDrawPanel.SetSize(calendarDrawPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) * 1.1f, CoordinateSystem.IgnoreAnchorsAndPivot);
	}
	
	/// zoomt Kalenderanzeige runter
	public void
	OnMinusButtonClicked() {
		calendarDrawPanel.SetSize(calendarDrawPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) / 1.1f, CoordinateSystem.IgnoreAnchorsAndPivot);
	}

	/// <summary>
	/// Waits until the frame's layout is done, so the scrollbars are set for the new content size.
	/// </summary>
	IEnumerator
	ResetScrollbars() {
		yield return new WaitForEndOfFrame();
		calVerScrollbar.value = 1;
		calHorScrollbar.value = 0;
	}
	/// <summary>
	/// Runs when the calendar panel height changes, e.g. after zooming. A weekly calendar is drawn
	/// again. For a month calendar, the first text gets height / 25 and the rest height / 50, e.g.
	/// 36 and 18 at a height of 900. The scrollbars are then reset.
	/// </summary>
	private void
	FixedUpdate() {
		if (QandA == null) return;
		if (QandA.currentCal == null) return;
		if (calendarTexts != null || QandA.currentCal.calType == TimeItCalendar.CalType.weekly) {
			if (lastCalendarPanelHeight != calendarDrawPanel.rect.height) {
				lastCalendarPanelHeight = calendarDrawPanel.rect.height;
				if (QandA.currentCal.calType == TimeItCalendar.CalType.weekly) {
					CalendarDrawerScript.DrawWeekCalendar(QandA.currentCal, calendarDrawPanel.gameObject);
				} else {
					var newCalendarTextSize = Mathf.RoundToInt(lastCalendarPanelHeight / 25) ;
					for (int i = 0; i < calendarTexts.Count; i++) {
						if (i == 1) newCalendarTextSize = Mathf.RoundToInt(lastCalendarPanelHeight / 50);
						calendarTexts[i].fontSize = newCalendarTextSize;
						calendarTexts[i].resizeTextMaxSize = newCalendarTextSize;
					}
				}

				StartCoroutine(ResetScrollbars());
			}
		}
	}
}
