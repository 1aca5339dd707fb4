/*
 * Runs a timed reaction training scene in which each task is a shuffled list of card stimuli. For
 * each stimulus a coroutine walks through timed phases (a tolerance wait, an optional notification
 * sound, cards flying in, and a reaction window) and records the current phase in
 * currentTrainingState. One continue handler receives the continue button and clicks on the drawn
 * cards, and reads each press by that state: it can start a task, score a reaction, penalise a
 * press between stimuli, or load the next level. Reactions and points collect in a result object
 * from ALERDataSaver, which is evaluated when the list ends. A rehearsal pass, a pause mode and an
 * overall time limit can each interrupt this flow, and Update moves the flying cards frame by
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;
using TMPro;

public class ALERTrainingSceneScript : MonoBehaviour 
{
    /// <summary>
    /// The stimulus coroutine passes through these states in declaration order, and the continue
    /// handler compares their integer values, so the members from TS_End_of_Late_Reac to
    /// TS_Stim_Half_Visible must keep their relative order.
    /// </summary>
    public enum TrainingState {
		TS_ShowingTaskInstruction_Startup, 
		TS_ShowingTaskInstruction, 
		TS_BuildStimlist, 
		TS_End_of_Stim, 
		TS_End_of_Late_Reac, 
		TS_Start_of_Notification_Sound, 
		TS_Earliest_Reac_On_Notification_Sound, 
		TS_Start_of_Stim_Appearance, 
		TS_Stim_Half_Visible, 
		TS_Stim_Full_Visible, 
		TS_End_of_Max_Reactiontime,
		TS_ShowingEvaluation_Startup, 
		TS_ShowingEvaluation, 
		TS_Pause
	}

	/// <summary>
	/// Logs the minute, second and tenth of a second, the caller's position tag, the state, the
	/// current stimulus index (-1 before any result exists) and a smoothed frame rate.
	/// </summary>
	public void WriteDebugLog(string pos)
	{
		int stimNo = -1;
		if (currentResult != null)
		{
			stimNo = currentResult.currentStimNo;
		}
		// A smoothed frame time of 0.02 s gives 50, which is logged rounded.
		float fps = 1.0f / Time.smoothDeltaTime;
		Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; State:{2}; StimNo:{3}; FPS:{4}", DateTime.Now, pos, currentTrainingState.ToString(), stimNo, Mathf.RoundToInt(fps)));
	}

	public GameObject playArea;
	public GameObject reacTimeBarsPanel;
	public Text scoreTextLeft;
	public Text scoreTextRight;
	public GameObject coinLeft;
	public GameObject coinRight;
	public Button leftGameBackButton;
	public Button leftGameContinueButton;
	public Button leftPauseButton;
	public Button rightGameBackButton;
	public Button rightGameContinueButton;
	public Button rightPauseButton;
	public Button endPauseButton;
	public Text messageText;
	public GameObject messagePanel;
	public Canvas myCanvas;
	public UnsplashImageLoader unsplashImageLoader;
	public HeadappInputModule keyboardInput;
	public AudioSource audioSource;
	public AudioClip interstimClip;
	public AudioClip wrongReacClip;
	public AudioClip notificationClip;
	public Sprite whiteCircle;
	public Sprite whiteCard;

	/// <summary>
	/// EvaluateAndSaveResult indexes this array by the numeric value of HA_LevelChangeKind, so each
	/// position must match that enum member's value and entries cannot be reordered on their own.
	/// </summary>
	static readonly string[] LEVELCHANGE_MARKER_NAMES = {
		"MsgDiffStay", "unused", "unused", 
		"MsgLevelUp", "unused", "MsgLevelDown", 
		"MsgDiffUp", "MsgDiffDown", 
		"MsgMaxReached", "MsgMinReached", 
	};
	
	/// <summary>
	/// Holds the step data for one card's fly-in. Update adds step times current step to the start
	/// values each frame until the current step reaches the step count.
	/// </summary>
	class CardFlyInfo
	{
		public RectTransform cardRT;
		public Vector3 cardPosStart;
		public Vector3 cardEulerAnglesStart;
		public Vector3 cardPosStep;
		public Vector3 cardEulerAnglesStep;
		public int cardStepCount;
		public int cardCurrentStep;
	}

	/// <summary>
	/// Set by EndTrainingAfterTime. While true, pausing is refused and the next continue press
	/// leaves the scene.
	/// </summary>
	private bool trainingDurationIsOver;
	/// <summary>
	/// DateTime.MinValue means no pause is running. Update and OnPauseButtonClick test for it, and
	/// OnPauseFinished resets to it.
	/// </summary>
	private DateTime pauseStartTime = DateTime.MinValue;
	private TrainingState stateBeforePause;
	
	/// <summary>
	/// These three are chosen by CalculateSpriteSize according to the patient's neglect side, so
	/// they are unset until it has run.
	/// </summary>
	private Button gameBackButtonCurrent;
	private HeadAppButton gameContinueButtonCurrent;
	private Text scoreTextCurrent;
	private Button playAreaButton;
	
	/// <summary>
	/// Can hold null entries, either for cards DrawCard did not draw or for finished animations,
	/// and Update skips them.
	/// </summary>
	private List<CardFlyInfo> cardFlyInfos = new List<CardFlyInfo>();
	
	/// <summary>
	/// Milliseconds, as the divisions by 1000 before each wait show. In adaptive mode it changes
	/// after every stimulus.
	/// </summary>
	public int currentMaxReactionTime;
	
	private Sprite[] spritesALER;
	private HA_ALER_Result currentResult;
	private Button buttonBeforePause;
	
	/// <summary>
	/// Written by EvaluateAndSaveResult and read by the next LoadLevel, together with
	/// StartupMaxReactiontime_LastLevel.
	/// </summary>
	private bool repeatSameLevel;
	private int StartupMaxReactiontime_LastLevel;
	
	private RectTransform playAreaRectTransform;
	
	private TrainingState currentTrainingState;
	private bool rehearsalMode; // CurrentParam.MaxReactiontime<0, means an additional rehersal phase
	
	/// <summary>
	/// Refreshed in MakeStimVisible and then read by the size, position and start-position
	/// calculations for the cards of that stimulus.
	/// </summary>
	private Vector2 playAreaSize;

	/// <summary>
	/// Each access goes through the singleton, so these return whatever parameter set, patient or
	/// saver is current at the moment of the read.
	/// </summary>
	private HA_ALER_Param CurrentParam {
		get {
			return ALERDataSaver.instance.current_ALER_Param;
		}
	}

	private HA_Patient CurrentPatient {
		get {
			return UserDataSaver.instance.choosenUser.patient;
		}
	}

	private ALERDataSaver DataSaver {
		get {
			return ALERDataSaver.instance;
		}
	}

	// Do some things after the scene has been loaded
	void Start() 
	{
		// Sprites must be loaded and the play area button fetched before LoadLevel, because the
		// coroutines it starts draw cards and select that button.
		TextParser.Instance.InitalizeScene("HeadApp");

		// Load all sprite items.
		spritesALER = Resources.LoadAll<Sprite>(ALERConst.SPRITE_RES_USED);
		
		playAreaButton = playArea.GetComponent<Button>();

		// Continue with initalizing the level.
		ALERDataSaver.instance.lastTimeOfLevelChange = DateTime.Now;
		LoadLevel();
		// ShowTaskInstruction is the trigger to continue
	}

	/// <summary>
	/// Passed as a callback to ShowPauseImages. It adds the pause length in whole seconds to the
	/// result: a pause of 75.6 s adds 76, because Convert.ToInt32 rounds.
	/// </summary>
	public void OnPauseFinished()
	{
		currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
		// Resetting to MinValue lets the minus key in Update start a new pause instead of ending
		// one.
		pauseStartTime = DateTime.MinValue;
		
		// A pause during the level evaluation returns to it. Any other pause restarts the task
		// instruction, so the interrupted stimulus sequence is not resumed, and the next continue
		// press builds a fresh stimulus list.
		keyboardInput.SelectButton(buttonBeforePause);
		// A pause during the level message goes back to it, so its continue loads the next level.
		if (stateBeforePause == TrainingState.TS_ShowingEvaluation || stateBeforePause == TrainingState.TS_ShowingEvaluation_Startup)
			currentTrainingState = TrainingState.TS_ShowingEvaluation;
		else
			StartCoroutine(ShowTaskInstruction());
		
		WriteDebugLog("Pause ended");
	}
	
	public void OnPauseButtonClick()
	{
		// Ignored once training time is over or while a pause is already running.
		if (trainingDurationIsOver || (pauseStartTime > DateTime.MinValue))
		{
			return;
		}
		stateBeforePause = currentTrainingState;
		currentTrainingState = TrainingState.TS_Pause;
		// Stopping by name works because BuildStimlist and TestIfTaskIsFinished start this
		// coroutine by name. The cards are then removed so none stay on screen behind the pause
		// images.
		StopCoroutine("Interstim_Stim_Reaction");
		MakeStimInvisible();
		
		pauseStartTime = DateTime.Now;

		unsplashImageLoader.ShowPauseImages(ALERDataSaver.instance.TrainingEndTime, OnPauseFinished);
		// The selected button is remembered so that OnPauseFinished can give keyboard focus back
		// to it.
		buttonBeforePause = keyboardInput.CurrentSelectedButton;
		keyboardInput.SelectButton(endPauseButton);
	}

	/// <summary>
	/// Every call appends a new result, so each level, including a repeated one, is recorded
	/// separately. Training-time measurement starts here too.
	/// </summary>
	public void LoadLevel() 
	{
		WriteDebugLog("LoadLevel");

		// Must run first, because it picks gameContinueButtonCurrent, which is hidden below and
		// later shown by ShowTaskInstruction.
		CalculateSpriteSize();

		currentResult = ALERDataSaver.instance.CreateAndAppendResult();
		TrainingStartedMeasureTime();
		// A repeated level reuses the starting reaction time of the last level and skips
		// rehearsal.
		if (repeatSameLevel)
		{
			rehearsalMode = false;
			currentResult.StartupMaxRactiontime = StartupMaxReactiontime_LastLevel;
			currentMaxReactionTime = StartupMaxReactiontime_LastLevel;
			// note, there is no rehearsal level
		}
		else
		{
			// A negative configured maximum selects rehearsal. Otherwise the maximum grows with
			// the level: with 800 ms, level 2 and a per-level addition of 10 percent, it is 800 +
			// 800*2*10/100 = 960 ms, using integer division.
			rehearsalMode = CurrentParam.MaxReactiontime < 0;
			if (rehearsalMode)
				currentMaxReactionTime = ALERConst.MAX_REAC_TIME_IN_REHERSAL;
			else
			{
				currentMaxReactionTime = 
					CurrentParam.MaxReactiontime + ((CurrentParam.MaxReactiontime 
					* ALERDataSaver.instance.level * ALERConst.REACTIONTIME_ADD_PER_LEVEL) / 100)
					;
			}
			currentResult.StartupMaxRactiontime  = currentMaxReactionTime;
		}
		
		// hide the game-task-continue-button
		gameContinueButtonCurrent.gameObject.SetActive(false);
		StartCoroutine(ShowTaskInstruction());
		WriteDebugLog("LoadLevel ends");
	}

	/// <summary>
	/// Clears the play area and mirrors the buttons, score and coin according to the neglect side.
	/// For nsRight, the back and pause buttons go right and the continue button, score and coin go
	/// left; any other side gives the reverse.
	/// </summary>
	private void CalculateSpriteSize()
	{
		myCanvas.GetComponent<RectTransform>().GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		playAreaRectTransform = playArea.GetComponent<RectTransform>();

		MakeStimInvisible();
		// Adjust the botton positons (left or right)
		HA_NeglectSide ns = CurrentPatient.neglectSide;
		leftGameBackButton.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
		rightGameBackButton.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
		leftGameContinueButton.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
		rightGameContinueButton.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
		
		scoreTextLeft.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
		scoreTextRight.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
		coinLeft.SetActive(ns == HA_NeglectSide.nsRight);
		coinRight.SetActive(ns != HA_NeglectSide.nsRight);
		leftPauseButton.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
		rightPauseButton.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
		
		if (ns == HA_NeglectSide.nsRight)
		{
			gameBackButtonCurrent = rightGameBackButton;
			// The continue buttons must be HeadAppButton instances, otherwise this cast throws
			// InvalidCastException.
			gameContinueButtonCurrent = (HeadAppButton)leftGameContinueButton;
			scoreTextCurrent = scoreTextLeft;
		}
		else
		{
			gameBackButtonCurrent = leftGameBackButton;
			gameContinueButtonCurrent = (HeadAppButton)rightGameContinueButton;
			scoreTextCurrent = scoreTextRight;
		}
		// Shows the total points saved so far. Points of the running task are added by showPoints.
		scoreTextCurrent.text = ALERDataSaver.instance.GamePoints.ToString();
		
	}
	
	/// <summary>
	/// Draws one bar per stimulus, with height proportional to the reaction time against a scale of
	/// usedReactionTime. Stimuli not yet finished keep a full-height light-gray bar.
	/// </summary>
	private void DrawRTBars()
	{
		if (currentResult == null || currentResult.stimList.Count == 0)
			return;

		reacTimeBarsPanel.SetActive(true);
		
		// Top of the scale. For example, a starting time of 1000 ms with a stimulus-duration
		// percentage of 150 gives 1500 ms.
		int usedReactionTime = currentResult.StartupMaxRactiontime * ALERConst.PERCENT_STIM_DURATION / 100;
		RectTransform rt = reacTimeBarsPanel.GetComponent<RectTransform>();
		float barDist = (rt.rect.width - 10)  / currentResult.stimList.Count - 1;
		float barMaxHeigth = rt.rect.height - 10;
		
		// Old bars are destroyed first because this is redrawn at the start of every stimulus,
		// after late reactions and at the end of the task.
		foreach (RectTransform item in rt)
		{
			Destroy(item.gameObject);
		}

		float barPosX = ((barDist - rt.rect.width + 1) / 2) + 5;
		float barPosY = -rt.rect.height / 2 + 5;
		for (int i=0; i < currentResult.stimList.Count; i++)
		{
			GameObject goImg = new GameObject("Bar " + i);
			RectTransform rtImg = goImg.AddComponent<RectTransform>();
			rtImg.SetParent(rt, false);

			float barHeight = barMaxHeigth;
			Color barColor = new Color(0.9f, 0.9f, 0.9f);
			if (currentResult.stimList[i].reaction.wasFinished)
			{
				// Times outside the scale keep full height. With a 1500 ms scale, a 600 ms
				// reaction gives a bar 0.4 of the maximum height.
				if ((currentResult.stimList[i].reaction.reacTime > -1) && (currentResult.stimList[i].reaction.reacTime < usedReactionTime))
				{
					barHeight = barHeight * currentResult.stimList[i].reaction.reacTime / usedReactionTime;
				}

				if (!currentResult.stimList[i].reaction.ErrorReac)
				{
					// ok
					if (currentResult.stimList[i].isIrrelevant)
						barColor = Color.green.SetAlpha(0.5f);
					else						
						barColor = Color.green;
				}
				else
				{
					// An error bar is red when the difficulty is below 2, the previous stimulus
					// was answered too slowly, or this one was missing or wrong. Any other error
					// shows gray.
					bool lastStimWasTooSlow = false;
					if (i > 0)
					{
						lastStimWasTooSlow = currentResult.stimList[i-1].reaction.wasTooSlow;
					}
					if (currentResult.CurrentDifficulty < 2 
						| lastStimWasTooSlow 
						| currentResult.stimList[i].reaction.wasMissing 
						|currentResult.stimList[i].reaction.wasWrong)
					{
						// Error
						barColor = Color.red;
					}
					else
					{
						// Error only interstim
						barColor = Color.gray;
					}
				}
				
			}
			rtImg.sizeDelta = new Vector2(barDist, barHeight);
			// localPosition is the bar's center, so adding half its height makes every bar stand
			// on the same baseline.
			rtImg.localPosition = new Vector3(barPosX, barPosY + barHeight / 2, 0);
			barPosX += barDist + 1;
			
			Image image = goImg.AddComponent<Image>();
			image.sprite = null;
			image.color = barColor;
			
			// A yellow square dot, as wide as a bar, marks stimuli that had presses between
			// stimuli. Its y offset places its lower edge on the bar's lower edge.
			if (currentResult.stimList[i].reaction.numReacInterstim > 0)
			{
				GameObject goIsImg = new GameObject("Dot " + i);
				RectTransform rtDot = goIsImg.AddComponent<RectTransform>();
				rtDot.SetParent(rtImg, false);

				rtDot.sizeDelta = new Vector2(barDist, barDist);
				rtDot.localPosition = new Vector3(0, (barDist - barHeight) / 2, 0);
				
				image = goIsImg.AddComponent<Image>();
				image.sprite = whiteCircle;
				image.color = Color.yellow;
			}
		}
		
		// A yellow line marks the current maximum reaction time when it lies inside the scale. For
		// example, 900 ms against a 1500 ms scale with a 190-unit maximum height draws it 114
		// units above the baseline.
		if ((currentMaxReactionTime > 0) && (currentMaxReactionTime < usedReactionTime))
		{
			GameObject goLine = new GameObject("Line");
			RectTransform rtLine = goLine.AddComponent<RectTransform>();
			rtLine.SetParent(rt, false);

			float lineWidth = rt.rect.width - 10 - 1;
			float lineHeight = 1.5f;
			rtLine.sizeDelta = new Vector2(lineWidth, lineHeight);

			float lineHeightYPos = barMaxHeigth * currentMaxReactionTime / usedReactionTime;
			rtLine.localPosition = new Vector3((rt.rect.width - lineWidth - 1) / 2  - 5, 
				-rt.rect.height / 2 + 5 + lineHeightYPos, 0);

			Image image = goLine.AddComponent<Image>();
			image.sprite = null;
			image.color = Color.yellow;
		}
	}
	
	/// <summary>
	/// Builds the instruction from pooled texts: a rehearsal or training headline, the text for the
	/// current level, and the notification paragraph only when a notification sound is used.
	/// </summary>
	private IEnumerator ShowTaskInstruction()
	{
		MakeStimInvisible();

		string sHeadlineRehersal = TextParser.Instance.GetValue("HeadlineRehersal");
		string sHeadlineTrainingTask = TextParser.Instance.GetValue("HeadlineTrainingTask");
		string sTrainingHeadLine = rehearsalMode ? sHeadlineRehersal : sHeadlineTrainingTask;
		
		string sTrainingTask = TextParser.Instance.GetValue("TrainingTask" + DataSaver.level.ToString());
		string sNotification = "\n\n" + TextParser.Instance.GetValue("InfoNotification");
		if (!CurrentParam.UseNotificationSound)
			sNotification = "";
			
		string sReactionTaskOneCard = TextParser.Instance.GetValue("ReactionTaskOneCard");
		string sTaskStarts = TextParser.Instance.GetValue("TaskStarts");
		string sMessageText = 
			String.Format(TextParser.BOLD_START_MARKER + "{0}" + TextParser.BOLD_END_MARKER + "\n\n{1}{2}\n\n{3}\n\n{4}",
				sTrainingHeadLine, sTrainingTask, sNotification, sReactionTaskOneCard, sTaskStarts)
				;

		messagePanel.SetActive(true);
		SpeakMessageText(sMessageText);
		reacTimeBarsPanel.SetActive(false);

		// For the first two seconds the state is TS_ShowingTaskInstruction_Startup, which the
		// continue handler ignores. Only then is the button shown and TS_ShowingTaskInstruction,
		// which starts the task, set.
		currentTrainingState = TrainingState.TS_ShowingTaskInstruction_Startup;
		yield return new WaitForSeconds(2);
		currentTrainingState = TrainingState.TS_ShowingTaskInstruction;
		gameContinueButtonCurrent.gameObject.SetActive(true);
		gameContinueButtonCurrent.Select();
	}

	/// <summary>
	/// Each true flag overwrites the message chosen by an earlier one, so only the last true flag
	/// counts. Every caller in this class passes exactly one true flag.
	/// </summary>
	private IEnumerator ShowErrorInRehersal(bool errorInterstim, bool errorEarlyReak, bool errorNoReaction, 
		bool errorReacOnIrrelevant)
	{
		StopCoroutine("Interstim_Stim_Reaction");
		MakeStimInvisible();
		string sMessage = null;
		if (errorInterstim) 
			sMessage = TextParser.Instance.GetValue("ErrorInRehearsalInterstim");
		if (errorEarlyReak)
		{
			if (CurrentParam.UseNotificationSound)
				sMessage = TextParser.Instance.GetValue("ErrorInRehearsalEarlyReakWithNotification");
			else
				sMessage = TextParser.Instance.GetValue("ErrorInRehearsalEarlyReakWithoutNotification");
		}

		if (errorNoReaction) 
			sMessage = TextParser.Instance.GetValue("ErrorInRehearsalTooSlow");
		if (errorReacOnIrrelevant)
			sMessage = 
				TextParser.Instance.GetValue("ErrorInRehearsalWrong") + 
				"\n\n" + TextParser.Instance.GetValue("TrainingTask" + DataSaver.level.ToString())
				;
		// After the two-second gate, continue runs BuildStimlist again with rehearsalMode still
		// set, so rehearsal restarts with a new list.
		sMessage = 
			TextParser.Instance.GetValue("ErrorInRehearsal") 
			+ "\n\n" + sMessage 
			+ "\n\n" + TextParser.Instance.GetValue("RehersalRestarts")
			;
			
		messagePanel.SetActive(true);
		SpeakMessageText(sMessage);
		currentTrainingState = TrainingState.TS_ShowingTaskInstruction_Startup;
		yield return new WaitForSeconds(2);
		currentTrainingState = TrainingState.TS_ShowingTaskInstruction;
		gameContinueButtonCurrent.gameObject.SetActive(true);
		gameContinueButtonCurrent.Select();
	}
	/// <summary>
	/// Rehearsal always uses 5 stimuli with 1 irrelevant. A real task takes its size from the
	/// parameters: 20 stimuli at 25 percent gives 5 irrelevant ones, rounded down.
	/// </summary>
	private void BuildStimlist()
	{
		int numStimulus = 5;
		int numIrrelevantStimulus = 1;
		if (!rehearsalMode)
		{
			numStimulus = CurrentParam.NumStimPerTask;
			numIrrelevantStimulus = (numStimulus * ALERConst.PERCENT_IRRELEVANT_STIM) / 100;
		}

		currentResult.InitializeReacResults();
		currentResult.stimList = ALERTrainingTasks.BuildStimList(DataSaver.level, numStimulus, numIrrelevantStimulus);
		currentResult.ShuffleStimList();

		// Started by name so that StopCoroutine with the same string can stop it in the pause,
		// error and reaction paths.
		StartCoroutine("Interstim_Stim_Reaction");
	}
	
	private void MakeStimVisible(ALER_Stim aStim)
	{
		// The play area is measured again for each stimulus, so a size change takes effect at the
		// next stimulus.
		playAreaSize = playAreaRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		
		cardFlyInfos.Clear();
		List<Vector3> allCardsPos = CalcCardPos(aStim.NumCards);
		Vector2 cardSize = CalcCardSize(aStim.NumCards);
		string sDebug = "NumCards: " + aStim.NumCards + " ";
		// Cards that DrawCard rejects add a null entry, so the list keeps one slot per card index.
		for (int i=0; i<aStim.NumCards; i++)
		{
			sDebug += "Card" + i + ": " + aStim.spritesOnCard[i].Count + " SpritesOnCard; ";
			cardFlyInfos.Add(DrawCard(i, playAreaRectTransform, cardSize, allCardsPos[i], aStim));
		}
		if (aStim.isIrrelevant)
			sDebug += "Irrelevant";
		else
			sDebug += "Relevant";
		
		WriteDebugLog(sDebug);
	}
	
	/// <summary>
	/// Unity destroys the children at the end of the frame. Clearing the fly list at once stops
	/// Update from moving cards that are being removed.
	/// </summary>
	private void MakeStimInvisible()
	{
		foreach (RectTransform item in playAreaRectTransform)
		{
			Destroy(item.gameObject);
		}
		cardFlyInfos.Clear();
	}
	
	/// <summary>
	/// With fewer than 4 cards, one row uses 3/4 of the play area height and a 2:3 width to height
	/// ratio. If the cards and their gaps (height/15 each) don't fit, the width is reduced. Four or
	/// more cards use a 2x2 grid, each card 6/15 of the height.
	/// </summary>
	private Vector2 CalcCardSize(int numCards)
	{
		Vector2 result = new Vector2();
		if (numCards < 4)
		{
			result.y = playAreaSize.y * 3 / 4;
			float space = playAreaSize.y / 15;
			result.x = result.y * 2 / 3;
			// For a 900x600 area with 3 cards: height 450, width 300, gap 40. The row needs 3*300
			// + 4*40 = 1060 > 900, so the width becomes (900 - 160)/3 ≈ 246.7 and the height about
			// 370.
			if (playAreaSize.x < (numCards * result.x + (numCards + 1) * space))
			{
				result.x = (playAreaSize.x - ((numCards + 1) * space)) / numCards;
				result.y = result.x * 3/2;
			}
		}
		else
		{
			result.y = playAreaSize.y * 6 / 15; 
		}
		// Sets the width from the height again in both branches, keeping every card at 2:3.
		result.x = result.y * 2 / 3;
		
		return result;
	}
	
	/// <summary>
	/// Returns card centers relative to the play area's center, separated by the card width or
	/// height plus one gap.
	/// </summary>
	private List<Vector3> CalcCardPos(int numCards)
	{
		List<Vector3> allCardsPos = new List<Vector3>();
		float space = playAreaSize.y / 15;
		Vector2 cardSize = CalcCardSize(numCards);
		switch (numCards)
		{
			case 1:
				allCardsPos.Add(new Vector3(0, 0, 0));
				break;
			case 2:
				allCardsPos.Add(new Vector3((-cardSize.x - space) / 2, 0, 0));
				allCardsPos.Add(new Vector3(( cardSize.x + space) / 2, 0, 0));
				break;
			case 3:
				allCardsPos.Add(new Vector3(-cardSize.x - space, 0, 0));
				allCardsPos.Add(new Vector3(0, 0, 0));
				allCardsPos.Add(new Vector3( cardSize.x + space, 0, 0));
				break;
			// Only four positions exist, and MakeStimVisible indexes this list once for every
			// card, so a stimulus may have at most four cards.
			default:
				allCardsPos.Add(new Vector3((-cardSize.x - space) / 2, ( cardSize.y + space) / 2, 0));
				allCardsPos.Add(new Vector3(( cardSize.x + space) / 2, ( cardSize.y + space) / 2, 0));
				allCardsPos.Add(new Vector3((-cardSize.x - space) / 2, (-cardSize.y - space) / 2, 0));
				allCardsPos.Add(new Vector3(( cardSize.x + space) / 2, (-cardSize.y - space) / 2, 0));
				break;
		}
		return allCardsPos;
	}
	
	private CardFlyInfo DrawCard(int cardNo, RectTransform parent, Vector2 cardSize, Vector3 cardPos, ALER_Stim stim)
	{
		// A card with no sprites or more than five is not drawn, and its null result is skipped in
		// Update.
		if (stim == null || stim.spritesOnCard[cardNo].Count == 0 || stim.spritesOnCard[cardNo].Count > 5)
			return null;
		
		GameObject goCard = new GameObject("Card" + cardNo);
		RectTransform rtCard = goCard.AddComponent<RectTransform>();
		rtCard.SetParent(parent, false);

		rtCard.sizeDelta = cardSize;
		
		Image imageCard = goCard.AddComponent<Image>();
		imageCard.type = Image.Type.Sliced;
		imageCard.sprite = whiteCard;
		
		// Each card is a Button wired to the continue handler, so tapping a card counts as a
		// reaction. The highlighted and pressed colors are set to white so the card doesn't change
		// color.
		var cardBtn = goCard.AddComponent(typeof(Button)) as Button;
		ColorBlock cb = cardBtn.colors;
		cb.highlightedColor = Color.white;
		cb.pressedColor = Color.white;
		cardBtn.colors = cb;
		cardBtn.onClick.AddListener(OnGameContinueButtonClicked);

		// "child cards" are images positioned on the card.
		Vector3[] allChildCardsPos = new Vector3[5];
		// child cards cards get a size up to card width / 2
		float childCardWidth, childCardHeigth;
		// Picks a square sprite size and layout for 1 to 5 sprites: centered, stacked, diagonal,
		// 2x2, and a five-point pattern. For a 160x240 card with 4 sprites the size is min(80,
		// 120) = 80.
		switch (stim.spritesOnCard[cardNo].Count)
		{
			case 1:
				childCardWidth = cardSize.x;
				childCardHeigth = cardSize.y;
				childCardWidth = Mathf.Min(childCardWidth, childCardHeigth);
				allChildCardsPos[0] = new Vector3(0, 0, 0); 
				break;
			case 2:
				childCardWidth = cardSize.x;
				childCardHeigth = cardSize.y / 2;
				childCardWidth = Mathf.Min(childCardWidth, childCardHeigth);
				allChildCardsPos[0] = new Vector3(0, -childCardWidth / 2, 0); 
				allChildCardsPos[1] = new Vector3(0, childCardWidth / 2, 0); 
				break;
			case 3:
				childCardWidth = cardSize.x;
				childCardHeigth = cardSize.y / 3;
				childCardWidth = Mathf.Min(childCardWidth, childCardHeigth);
				allChildCardsPos[0] = new Vector3(-childCardWidth / 2, -childCardWidth, 0); 
				allChildCardsPos[1] = new Vector3(0, 0, 0); 
				allChildCardsPos[2] = new Vector3(childCardWidth / 2, childCardWidth, 0); 
				break;
			case 4:
				childCardWidth = cardSize.x / 2;
				childCardHeigth = cardSize.y / 2;
				childCardWidth = Mathf.Min(childCardWidth, childCardHeigth);
				allChildCardsPos[0] = new Vector3(-childCardWidth / 2, -childCardWidth * 3 / 4, 0); 
				allChildCardsPos[1] = new Vector3(childCardWidth / 2, -childCardWidth * 3 / 4, 0); 
				allChildCardsPos[2] = new Vector3(-childCardWidth / 2, childCardWidth * 3 / 4, 0); 
				allChildCardsPos[3] = new Vector3(childCardWidth / 2,  childCardWidth * 3 / 4, 0); 
				break;
			default:
				childCardWidth = cardSize.x / 2;
				childCardHeigth = cardSize.y / 3;
				childCardWidth = Mathf.Min(childCardWidth, childCardHeigth);
				allChildCardsPos[0] = new Vector3(-childCardWidth / 2, -childCardWidth, 0); 
				allChildCardsPos[1] = new Vector3(childCardWidth / 2, -childCardWidth, 0); 
				allChildCardsPos[2] = new Vector3(0, 0, 0); 
				allChildCardsPos[3] = new Vector3(-childCardWidth / 2, childCardWidth, 0); 
				allChildCardsPos[4] = new Vector3(childCardWidth / 2, childCardWidth, 0); 
				break;
		}

		for (int i=0; i < stim.spritesOnCard[cardNo].Count; i++)
		{
			GameObject goChildCard = new GameObject("ChildCard" + i);
			RectTransform rtChildCard = goChildCard.AddComponent<RectTransform>();
			rtChildCard.SetParent(rtCard, false);

			rtChildCard.sizeDelta = new Vector2(childCardWidth, childCardWidth);
			rtChildCard.localPosition = allChildCardsPos[i];
			
			Image childCardImage = goChildCard.AddComponent<Image>();
			// The stimulus stores indices into the sprite array loaded in Start.
			childCardImage.sprite = spritesALER[stim.spritesOnCard[cardNo][i]];
		}
		
		TextAnchor[] possibleFlyInOrigins1 =
			{
				TextAnchor.LowerCenter, TextAnchor.LowerLeft, TextAnchor.LowerRight, 
				TextAnchor.MiddleLeft, TextAnchor.MiddleRight,
				TextAnchor.UpperCenter, TextAnchor.UpperLeft, TextAnchor.UpperRight 
			};

		TextAnchor[] possibleFlyInOrigins2 =
			{
				TextAnchor.LowerLeft, TextAnchor.MiddleLeft, TextAnchor.UpperLeft
			};

		TextAnchor[] possibleFlyInOrigins3 =
			{
				TextAnchor.LowerRight, TextAnchor.MiddleRight, TextAnchor.UpperRight
			};

		TextAnchor[] possibleFlyInOrigins4 =
			{
				TextAnchor.LowerCenter, TextAnchor.UpperCenter
			};

		TextAnchor flyInOrigin;
		// One card may arrive from any edge except the center. With two cards the first comes from
		// the left and the second from the right. With three the middle one comes from the top or
		// bottom. With four each card comes from its own corner.
		switch (stim.NumCards)
		{
			case 1:
				flyInOrigin = possibleFlyInOrigins1[UnityEngine.Random.Range(0, possibleFlyInOrigins1.Length)];
				break;
			case 2:
				if (cardNo == 0)
					flyInOrigin = possibleFlyInOrigins2[UnityEngine.Random.Range(0, possibleFlyInOrigins2.Length)];
				else
					flyInOrigin = possibleFlyInOrigins3[UnityEngine.Random.Range(0, possibleFlyInOrigins3.Length)];
				break;
			case 3:
				switch (cardNo)
				{
					case 0:
						flyInOrigin = possibleFlyInOrigins2[UnityEngine.Random.Range(0, possibleFlyInOrigins2.Length)];
						break;
					case 1:
						flyInOrigin = possibleFlyInOrigins4[UnityEngine.Random.Range(0, possibleFlyInOrigins4.Length)];
						break;
					default:
						flyInOrigin = possibleFlyInOrigins3[UnityEngine.Random.Range(0, possibleFlyInOrigins3.Length)];
						break;
				}
				break;
			default:
				switch (cardNo)
				{
					case 0:
						flyInOrigin = TextAnchor.UpperLeft;
						break;
					case 1:
						flyInOrigin = TextAnchor.UpperRight;
						break;
					case 2:
						flyInOrigin = TextAnchor.LowerLeft;
						break;
					default:
						flyInOrigin = TextAnchor.LowerRight;
						break;
				}
				break;
		}
		
		// CARD_FLIP_TIME is in milliseconds and is converted to seconds for the step count.
		return FlyinCard(rtCard, ALERConst.CARD_FLIP_TIME/1000f, cardSize, cardPos, flyInOrigin); 
	}
	
	/// <summary>
	/// The number of animation steps comes from the current frame rate: 60 fps and 0.5 s give 30
	/// steps. Update advances one step per frame, so a later change in frame rate changes the real
	/// duration.
	/// </summary>
	private CardFlyInfo FlyinCard(RectTransform cardRT, float duration, Vector2 cardSize, Vector3 cardPos, TextAnchor flyInOrigin)
	{
		CardFlyInfo fi = new CardFlyInfo();
		fi.cardRT = cardRT;
		
		float fps = 1.0f / Time.smoothDeltaTime;
		fi.cardStepCount = Mathf.RoundToInt(fps * duration);
		fi.cardCurrentStep = 0;
		
		cardRT.SetAnchorAndPivot(flyInOrigin);
		fi.cardEulerAnglesStart = CalcCardEulerAnglesStart(flyInOrigin);
		fi.cardPosStart = CalcCardStartPos(flyInOrigin, playAreaSize);
		Vector3 cardEulerAnglesDestination = new Vector3(0, 0, 0);
		// The destination is shifted by half a card toward the origin side. For UpperLeft and a
		// 160x240 card the shift is (-80, 120).
		Vector3 cardPosDestination = cardPos + CalcDestinationCardShift(flyInOrigin, cardSize);
		
		fi.cardEulerAnglesStep = (cardEulerAnglesDestination - fi.cardEulerAnglesStart) / fi.cardStepCount;
		fi.cardPosStep = (cardPosDestination - fi.cardPosStart) / fi.cardStepCount;
		
		cardRT.eulerAngles = fi.cardEulerAnglesStart;
		cardRT.localPosition = fi.cardPosStart;
		
		return fi;
	}
	
	/// <summary>
	/// Start rotations are a quarter turn around x for cards from the top or bottom and around y
	/// for cards from the left or right, so each card turns to flat (0,0,0) while it flies in.
	/// </summary>
	private Vector3 CalcCardEulerAnglesStart(TextAnchor startPos)
	{
		switch (startPos)
		{
			case TextAnchor.LowerCenter:
				return new Vector3(-90, 0, 0);
			case TextAnchor.LowerLeft:
				return new Vector3(-90, 90, 0);
			case TextAnchor.LowerRight:
				return new Vector3(-90, -90, 0);
			case TextAnchor.MiddleCenter:
				return new Vector3(0, 0, 0);
			case TextAnchor.MiddleLeft:
				return new Vector3(0, 90, 0);
			case TextAnchor.MiddleRight:
				return new Vector3(0, -90, 0);
			case TextAnchor.UpperCenter:
				return new Vector3( 90, 0, 0);
			case TextAnchor.UpperLeft:
				return new Vector3( 90, 90, 0);
			default: /* TextAnchor.UpperRight*/ 
				return new Vector3(+90, -90, 0);
		}
	}
	
	/// <summary>
	/// Each origin maps to the matching edge or corner of the parent, measured from its center.
	/// </summary>
	private Vector3 CalcCardStartPos(TextAnchor startPos, Vector2 parentSize)
	{
		switch (startPos)
		{
			case TextAnchor.LowerCenter:
				return new Vector3(0, -parentSize.y / 2, 0);
			case TextAnchor.LowerLeft:
				return new Vector3(-parentSize.x / 2, -parentSize.y / 2, 0);
			case TextAnchor.LowerRight:
				return new Vector3(parentSize.x / 2, -parentSize.y / 2, 0);
			case TextAnchor.MiddleCenter:
				return new Vector3(0, 0, 0);
			case TextAnchor.MiddleLeft:
				return new Vector3(-parentSize.x / 2, 0, 0);
			case TextAnchor.MiddleRight:
				return new Vector3(parentSize.x / 2, 0, 0);
			case TextAnchor.UpperCenter:
				return new Vector3( 0, parentSize.y / 2, 0);
			case TextAnchor.UpperLeft:
				return new Vector3(-parentSize.x / 2, parentSize.y / 2, 0);
			default: /* TextAnchor.UpperRight*/ 
				return new Vector3(parentSize.x / 2, parentSize.y / 2, 0);
		}
	}
	
	/// <summary>
	/// Half the card size toward the anchor side, with the same signs as the start position.
	/// </summary>
	private Vector3 CalcDestinationCardShift(TextAnchor anchorPos, Vector2 cardSize)
	{
		switch (anchorPos)
		{
			case TextAnchor.LowerCenter:
				return new Vector3(0, -cardSize.y / 2, 0);
			case TextAnchor.LowerLeft:
				return new Vector3(-cardSize.x / 2, -cardSize.y / 2, 0);
			case TextAnchor.LowerRight:
				return new Vector3(cardSize.x / 2, -cardSize.y / 2, 0);
			case TextAnchor.MiddleCenter:
				return new Vector3(0, 0, 0);
			case TextAnchor.MiddleLeft:
				return new Vector3(-cardSize.x / 2, 0, 0);
			case TextAnchor.MiddleRight:
				return new Vector3(cardSize.x / 2, 0, 0);
			case TextAnchor.UpperCenter:
				return new Vector3(0, cardSize.y / 2, 0);
			case TextAnchor.UpperLeft:
				return new Vector3(-cardSize.x / 2, cardSize.y / 2, 0);
			default: /* TextAnchor.UpperRight*/ 
				return new Vector3(cardSize.x / 2, cardSize.y / 2, 0);
		}
	}
	
	private IEnumerator Interstim_Stim_Reaction()
	{
		// Every run, including a restart after a press between stimuli, begins by clearing the
		// cards. Bars are drawn only outside rehearsal.
		MakeStimInvisible();

		if (!rehearsalMode)
			DrawRTBars();

		// calculations
		// durations fow all not/interstim cards > 0
		// 	* T2_Until_Notification: duration until notification
		//	* T3_early_reac_notification: duration for early reactions during notification sound
		//	  note: interstim_stim_frequency = T2_Until_Notification + T3_early_reac_notification 
		//	* T4_Until_Stim_Appearance: from end of notification-sound until card starts to appear
		//	* T5_Until_Stim_Visible: until card is completly flipped up
		//	* T6_Until_Stim_Full: card still not fully faded in
		//  interstim_stim_frequency = 
		//		T2_Until_Notification + T3_early_reac_notification +  T4_Until_Stim_Appearance + T5_Until_Stim_Visible
		//
		//	* T7_reac_is_counted: reaction is counted
		//	* T8_reac_too_late: reactions are too late
		//	* max_reactiontime: T7_reac_is_counted + T8_reac_too_late

		int interstimDuration, maxReactionTime, T7_Reac_is_Counted, T8_Reac_too_Late;
		int T2_Until_Notification = 0, T3_Early_Reac_Notification = 0;
		int T4_Until_Stim_Appearance, T5_Until_Stim_Visible, T6_Until_Stim_Full;

		// The difficulty value selects how the wait between stimuli is chosen. In Variable mode,
		// an InterstimDist of 2000 gives 3000 minus a random 0..1999, so 1001 to 3000 ms.
		switch ((ALERConst.StimDist)DataSaver.difficulty)
		{
			case ALERConst.StimDist.Const:
				interstimDuration = CurrentParam.InterstimDist;
				break;
			case ALERConst.StimDist.Variable:
				interstimDuration = CurrentParam.InterstimDist + 
					CurrentParam.InterstimDist / 2 - UnityEngine.Random.Range(0, CurrentParam.InterstimDist);
				break;
			default: // ALERConst.StimDist.Adaptive
				// In adaptive mode, from the second stimulus on, an error on the previous stimulus
				// raises the maximum reaction time by the set percentage and a success lowers it.
				// At 10 percent, 1000 ms becomes 1100 or 900. The lowered value never drops below
				// the minimum, which is scaled by level like LoadLevel does. A restart repeats
				// this adjustment.
				if (!rehearsalMode && (currentResult.currentStimNo > 0))
				{
					if (currentResult.LastStim.reaction.ErrorReac)
					{
						currentMaxReactionTime += (currentMaxReactionTime * 
						 ALERConst.PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE / 100);
					}
					else
					{
						currentMaxReactionTime -= (currentMaxReactionTime * 
							ALERConst.PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE / 100);
						int MinReactionTimeAdaptive = 
							CurrentParam.MinReactionTimeAdaptive + (CurrentParam.MinReactionTimeAdaptive 
							* ALERDataSaver.instance.level 
							* ALERConst.REACTIONTIME_ADD_PER_LEVEL) / 100
							;

						if ( currentMaxReactionTime < MinReactionTimeAdaptive)
						{
							currentMaxReactionTime = MinReactionTimeAdaptive;
						}
					}
				}
				// In rehearsal the wait is InterstimDist minus a random part of up to half of it:
				// 2000 gives 1001 to 2000 ms. Otherwise it is 1.5 to 2.5 times the current
				// maximum, so 900 ms gives 1350 to 2250 ms.
				if (rehearsalMode)
					interstimDuration = ( CurrentParam.InterstimDist - UnityEngine.Random.Range(0, CurrentParam.InterstimDist / 2) );
				else
					interstimDuration = Mathf.RoundToInt(currentMaxReactionTime * UnityEngine.Random.Range(1.5f, 2.5f));
				break;
		}
		
		// RT meas. starts during only card flip animation, not while fade in
		maxReactionTime = 
			currentMaxReactionTime * ALERConst.PERCENT_STIM_DURATION / 100;

		// From the second stimulus on, each sequence starts with a tolerance window in state
		// TS_End_of_Stim. The continue handler can then assign a late press to the previous
		// stimulus.
		int delayInterstimStim = 0;
		if (currentResult.currentStimNo > 0)
		{
			// The interstim starts max_recognized_reac_time_after_stim earlier than the stim
			delayInterstimStim = ALERConst.MAX_RECOGNIZED_REAC_TIME_AFTER_STIM;
		}

		// For example, a 2000 ms wait at 50 percent with a 500 ms tolerance window gives a 500 ms
		// delay before the sound.
		if (CurrentParam.UseNotificationSound)
		{
			// T2_Until_Notification:
			// The notification starts ALERConst.PERCENT_NOTIFICATION_INTERSTIM of the interstim-time 
			// "later" - delayInterstimStim is already substracted in this value
			T2_Until_Notification = 
				(interstimDuration * ALERConst.PERCENT_NOTIFICATION_INTERSTIM / 100) - delayInterstimStim 
				- T2_Until_Notification 
				;
			
			// "early" reactions during notification sound are allowed:
			T3_Early_Reac_Notification = ALERConst.MIN_ACCEPTED_REAC_TIME;
		}

		T6_Until_Stim_Full = T5_Until_Stim_Visible = ALERConst.CARD_FLIP_TIME / 2;
		
		// rest is used for the other durations
		T4_Until_Stim_Appearance = interstimDuration
			- delayInterstimStim
			- T2_Until_Notification 
			- T3_Early_Reac_Notification 
			- T5_Until_Stim_Visible 
			;
		// Without a notification sound the whole remainder is spent in TS_End_of_Late_Reac, and
		// the notification and pre-appearance phases take no time.
		if (T3_Early_Reac_Notification == 0)
		{
			T2_Until_Notification = T4_Until_Stim_Appearance;
			T4_Until_Stim_Appearance = 0;
		}
		
		// And finally 
		// The reaction time measuring was already been started at start of
		// card fly in, because card is already "visible" at that time
		T7_Reac_is_Counted
			= currentMaxReactionTime - ALERConst.CARD_FLIP_TIME / 2; 
			;
		
		// after "play area" has an other caption, this button must be new selected!
		playAreaButton.Select();
		
		// T8_Reac_too_Late
		// Reaction is accepted, but does not count
		T8_Reac_too_Late = 
			maxReactionTime - ALERConst.CARD_FLIP_TIME / 2 - T7_Reac_is_Counted;

		// T1_End_of_Reaction_Interstim = delayInterstimStim
		// Reaction tolerance if young person is not ready, e.g. speaking to the person
		currentTrainingState = TrainingState.TS_End_of_Stim;
		if (delayInterstimStim > 0)
		{
			yield return new WaitForSeconds(delayInterstimStim / 1000f);

		}
		currentTrainingState = TrainingState.TS_End_of_Late_Reac;
		yield return new WaitForSeconds(T2_Until_Notification / 1000f);

		currentTrainingState = TrainingState.TS_Start_of_Notification_Sound;
		if (T3_Early_Reac_Notification > 0)
		{
			PlayNotificationSound();
			yield return new WaitForSeconds(T3_Early_Reac_Notification / 1000f);
		}
		currentTrainingState = TrainingState.TS_Earliest_Reac_On_Notification_Sound;
		if (T4_Until_Stim_Appearance > 0)
		{
			yield return new WaitForSeconds(T4_Until_Stim_Appearance / 1000f);
		}
		
		// Cards are drawn here and then animated by Update while the state moves through the
		// appearance phases.
		MakeStimVisible(currentResult.CurrentStim);
		currentTrainingState = TrainingState.TS_Start_of_Stim_Appearance;
		
		yield return new WaitForSeconds(T5_Until_Stim_Visible / 1000f);
		// All reaction times, including late ones credited in TS_End_of_Stim, are measured from
		// this moment.
		currentResult.CurrentStim.stimWasVisibleAt = DateTime.Now;
		
		currentTrainingState = TrainingState.TS_Stim_Half_Visible;
		yield return new WaitForSeconds(T6_Until_Stim_Full / 1000f);
		
		currentTrainingState = TrainingState.TS_Stim_Full_Visible;
		yield return new WaitForSeconds(T7_Reac_is_Counted / 1000f); // Until reaction is done
		
		// A press during the T8 window is recorded as too slow. In rehearsal an irrelevant
		// stimulus skips this window.
		if (!rehearsalMode || !currentResult.CurrentStim.isIrrelevant)
		{
			currentTrainingState = TrainingState.TS_End_of_Max_Reactiontime;
			yield return new WaitForSeconds(T8_Reac_too_Late / 1000f);
		}
	
		// Getting here means there was no press during the reaction windows, because such a press
		// stops this coroutine. In rehearsal that is correct for an irrelevant stimulus and shows
		// the too-slow message for a relevant one. In a real task a relevant stimulus is marked
		// missing.
		if (rehearsalMode)
		{
			if (currentResult.CurrentStim.isIrrelevant)
			{
				TestIfTaskIsFinished();
			}
			else
			{
				StartCoroutine(ShowErrorInRehersal(false, false, true, false));
			}
		}
		else
		{
			if (!currentResult.CurrentStim.isIrrelevant)
			{
				currentResult.CurrentStim.reaction.wasMissing = true;
			}
			TestIfTaskIsFinished();
		}
	}
	
	private void TestIfTaskIsFinished()
	{
		if (!rehearsalMode)
		{
			// For level 3 and difficulty 1 this is (3+5)*(1+2) = 24 points. An error turns it into
			// 24 / -2 = -12.
			int pointsDifference = (currentResult.CurrentLevel + 5) * (currentResult.CurrentDifficulty + 2);
			if (currentResult.CurrentStim.reaction.ErrorReac)
				pointsDifference /= -2;
			showPoints(pointsDifference);
		}
		
		currentResult.CurrentStim.reaction.wasFinished = true;
		currentResult.currentStimNo++;
		
		// Starts the next stimulus. After the last one, rehearsal sets the real starting maximum
		// from the median: a 700 ms median at 130 percent gives 910 ms. Then the instruction is
		// shown again on the same result.
		if (currentResult.currentStimNo < currentResult.stimList.Count)
		{
			StartCoroutine("Interstim_Stim_Reaction");
		}
		else
		{
			if (rehearsalMode)
			{
				currentMaxReactionTime = 
					currentResult.MedianReactionTime * ALERConst.PERCENT_MAXREACTIME_AFTER_REHERSAL / 100
					;
				currentResult.StartupMaxRactiontime = currentMaxReactionTime;
				rehearsalMode = false;
				StartCoroutine(ShowTaskInstruction());
			}
			else
			{
				DrawRTBars();
				StartCoroutine(EvaluateAndSaveResult());
			}
		}
	}
	
	/// <summary>
	/// Runs the whole sequence for the current stimulus again with newly drawn durations, because a
	/// press between stimuli must not be followed by the planned stimulus.
	/// </summary>
	private void Restart_Interstim_Stim_Reaction()
	{
		StopCoroutine("Interstim_Stim_Reaction");
		StartCoroutine("Interstim_Stim_Reaction");
	}
	
	/// <summary>
	/// The text is set before the panel is spoken, so speech uses the new message.
	/// </summary>
	private void SpeakMessageText(string text)
	{
		TextParser.Instance.SetTextToValue(messageText, text);
		TextParser.Instance.SpeakTextOfAllChilds(messagePanel);
	}
		
	public void OnGameBackButtonClicked()
	{
		SceneFader.instance.LoadSceneBefore(gameBackButtonCurrent, true);
	}
	
	
	public void OnGameContinueButtonClicked()
	{
		WriteDebugLog("OnGameContinueButtonClicked");
		// Any press turns off auto-continue, so a manual press and the timer cannot both advance
		// the flow.
		gameContinueButtonCurrent.AutoContinueEnabled = false;
		// After the time limit any press ends the session and goes to the module choice scene,
		// whatever the current state.
		if (trainingDurationIsOver)
		{
			ALERDataSaver.instance.ForceTrainingSessionRestart();
			SceneFader.instance.LoadScene("ModuleChoiceScene");
			return;
		}
		
		switch (currentTrainingState)
		{
			case TrainingState.TS_ShowingTaskInstruction:
				gameContinueButtonCurrent.AutoContinueEnabled = false;
				gameContinueButtonCurrent.gameObject.SetActive(false);
				messagePanel.SetActive(false);
				TextParser.Instance.Silence();
				
				currentTrainingState = TrainingState.TS_BuildStimlist;
				BuildStimlist();
				break;
			
			// A press in the tolerance window counts as a late reaction to the previous stimulus
			// only if that stimulus has no reaction time yet. The first stimulus, or a second
			// press, is passed on as a press between stimuli by switching state and re-entering
			// this handler.
			case TrainingState.TS_End_of_Stim:
				if (currentResult.currentStimNo == 0 || currentResult.LastStim.reaction.reacTime > 0)
				{
					WriteDebugLog("currentResult.LastStim.reaction.reacTime=" + currentResult.LastStim.reaction.reacTime);
					currentTrainingState = TrainingState.TS_End_of_Late_Reac;
					OnGameContinueButtonClicked();
				}
				else
				{
					currentResult.LastStim.reaction.reacTime = Convert.ToInt32(DateTime.Now.Subtract(currentResult.LastStim.stimWasVisibleAt).TotalMilliseconds);
					WriteDebugLog("reaction with reaction time on last stim " + currentResult.LastStim.reaction.reacTime + "ms");
					
					// A late press on an irrelevant stimulus is wrong. On a relevant one it is too
					// slow, and the missing flag set when the sequence ended is cleared.
					if (currentResult.LastStim.isIrrelevant)
					{
						currentResult.LastStim.reaction.wasWrong = true;
						PlayWrongReacSound();
					}
					else
					{
						currentResult.LastStim.reaction.wasTooSlow = true;
						currentResult.LastStim.reaction.wasMissing = false;
					}
					DrawRTBars();
				}
				break;
				
			case TrainingState.TS_End_of_Late_Reac: 
			case TrainingState.TS_Start_of_Notification_Sound: 
			case TrainingState.TS_Earliest_Reac_On_Notification_Sound: 
			case TrainingState.TS_Start_of_Stim_Appearance:
			case TrainingState.TS_Stim_Half_Visible:

				PlayInterstimSound();
				// In rehearsal, a press from TS_Earliest_Reac_On_Notification_Sound onward gets
				// the early-reaction message, and an earlier press gets the between-stimuli
				// message.
				if (rehearsalMode)
				{
					if (((int)currentTrainingState) >= ((int)TrainingState.TS_Earliest_Reac_On_Notification_Sound))
					{
						StartCoroutine(ShowErrorInRehersal(false, true, false, false));
					}
					else
					{
						StartCoroutine(ShowErrorInRehersal(true, false, false, false));
					}
				}
				else
				{
					currentResult.CurrentStim.reaction.numReacInterstim++;
					Restart_Interstim_Stim_Reaction();
					// punish wrong interstim-reactions
					int pointsDifference = -(currentResult.CurrentLevel + 2) * (currentResult.CurrentDifficulty + 1);
					showPoints(pointsDifference);
				}
				break;
			
			case TrainingState.TS_Stim_Full_Visible:
			case TrainingState.TS_End_of_Max_Reactiontime:
				// A press while the cards are fully shown stops the sequence, so its end-of-time
				// path does not also run. Pressing on an irrelevant stimulus is wrong, and a press
				// in the T8 window is too slow.
				StopCoroutine("Interstim_Stim_Reaction");
				currentResult.CurrentStim.reaction.reacTime = Convert.ToInt32(DateTime.Now.Subtract(currentResult.CurrentStim.stimWasVisibleAt).TotalMilliseconds);
				WriteDebugLog("reaction with reaction time " + currentResult.CurrentStim.reaction.reacTime + "ms");
				MakeStimInvisible();
				currentResult.CurrentStim.reaction.wasWrong = currentResult.CurrentStim.isIrrelevant;
				if (currentResult.CurrentStim.reaction.wasWrong)
				{
					PlayWrongReacSound();
				}
				currentResult.CurrentStim.reaction.wasTooSlow = (currentTrainingState == TrainingState.TS_End_of_Max_Reactiontime);
				if (rehearsalMode && currentResult.CurrentStim.reaction.wasWrong)
				{
					StartCoroutine(ShowErrorInRehersal(false, false, false, true));
				}
				else
				{
					TestIfTaskIsFinished();
				}
				break;
				
			// Continue after the evaluation starts the next level, or the same level when
			// repeatSameLevel was set.
			case TrainingState.TS_ShowingEvaluation:
				gameContinueButtonCurrent.AutoContinueEnabled = false;
				gameContinueButtonCurrent.gameObject.SetActive(false);
				messagePanel.SetActive(false);
				TextParser.Instance.Silence();
				LoadLevel();
				break;

			case TrainingState.TS_Pause:
				unsplashImageLoader.OnEndPauseButtonClicked();
				break;
				
			// Presses while a list is built, during the two-second startup gates, or in any other
			// state are ignored.
			default:
				break;
		}
	}
	   	 
	private IEnumerator EvaluateAndSaveResult()
	{
		// Saves the result and gets back the kind of level change. When the time limit has passed,
		// no evaluation message is shown; EndTrainingAfterTime shows its own.
		HA_LevelChangeKind kind = ALERDataSaver.instance.SwitchDifficulies_SaveResult(currentResult);

		if (!trainingDurationIsOver)
		{
			messagePanel.SetActive(true);
			string sPercent = TextParser.Instance.GetValue("PercentPointsReached");
			if (string.IsNullOrEmpty(sPercent))
				sPercent = "pooltext 'PercentPointsReached' not found";
			// The pooled text must contain placeholders {0} for the rounded correct percentage and
			// {1} for the total points.
			string sDialogText = 
				string.Format(sPercent + "\n\n", 
					Mathf.RoundToInt(currentResult.GetCorrectPercent()), 
					ALERDataSaver.instance.GamePoints
					);
			
			string sMarkerNamePart = LEVELCHANGE_MARKER_NAMES[(int)kind];
			// For a difficulty increase, the message key gets a suffix chosen by the new
			// difficulty, "To1" for 1 and "To2" otherwise.
			if (kind == HA_LevelChangeKind.lckDiffUp)
			{
				if (ALERDataSaver.instance.difficulty == 1)
					sMarkerNamePart += "To1";
				else
					sMarkerNamePart += "To2";
			}	

			string sLevelChangeMsg = TextParser.Instance.GetValue(sMarkerNamePart);
			sDialogText = sDialogText + sLevelChangeMsg;
			
			SpeakMessageText(sDialogText);
			
			// The same level is repeated when the level stays or a limit was reached. The starting
			// time is kept for that case.
			repeatSameLevel = 
				(kind == HA_LevelChangeKind.lckStay) | (kind == HA_LevelChangeKind.lckMaxReached) | 
				(kind == HA_LevelChangeKind.lckMinReached);
				
			StartupMaxReactiontime_LastLevel = currentResult.StartupMaxRactiontime;
			currentTrainingState = TrainingState.TS_ShowingEvaluation_Startup;
			yield return new WaitForSeconds(2);
			
			gameContinueButtonCurrent.gameObject.SetActive(true);
			// After the two-second gate the button continues by itself after 20 seconds unless it
			// is pressed.
			gameContinueButtonCurrent.AutoContinueDuration = 20.0f;
			gameContinueButtonCurrent.AutoContinueEnabled = true;
			gameContinueButtonCurrent.Select();
			currentTrainingState = TrainingState.TS_ShowingEvaluation;
		}
	}
	
	/// <summary>
	/// Limits a loss so the total of saved and task points never drops below zero: a total of 8
	/// with -12 becomes a change of -8 and a total of 0.
	/// </summary>
	private void showPoints(int pointsDifference)
	{
		int currentTotalPoints = (currentResult.GamePoints + ALERDataSaver.instance.GamePoints);
		int dbgGamePoints = currentTotalPoints + pointsDifference;
		if (dbgGamePoints < 0)
		{
			pointsDifference = -currentTotalPoints;
		}
		currentResult.GamePoints += pointsDifference;

		dbgGamePoints = currentResult.GamePoints + ALERDataSaver.instance.GamePoints;
		scoreTextCurrent.text = dbgGamePoints.ToString();
	}
	
	/// <summary>
	/// Called by LoadLevel for each level. It restarts the time-limit coroutine, keeps a start time
	/// that is already set, and clears the over flag.
	/// </summary>
	public void TrainingStartedMeasureTime()
	{
		StopCoroutine("EndTrainingAfterTime");
		
		if (currentResult.StartDT == DateTime.MinValue)
		{
			currentResult.StartDT = DateTime.Now;	
		}
		trainingDurationIsOver = false;
		StartCoroutine("EndTrainingAfterTime");
		WriteDebugLog("measurement of training duration started");
	}

	IEnumerator EndTrainingAfterTime()
	{
		// Waits one frame, then checks the saved end time once a second.
		yield return null;
		while (DateTime.Now < ALERDataSaver.instance.TrainingEndTime)
		{
			yield return new WaitForSeconds(1);
		}
		
		Debug.Log("training duration: time is over");
		trainingDurationIsOver = true;
		
		messagePanel.SetActive(true);
		SpeakMessageText(TextParser.Instance.GetValue("Instruction Training Ends"));
		// The message offers continue with a 30-second auto-continue. Because
		// trainingDurationIsOver is set, that press leaves the scene.
		gameContinueButtonCurrent.gameObject.SetActive(true);
		gameContinueButtonCurrent.AutoContinueDuration = 30.0f;
		gameContinueButtonCurrent.AutoContinueEnabled = true;
		gameContinueButtonCurrent.Select();
	}
	
	void Update()
	{
		// The minus key starts a pause when none is running and otherwise ends it through the
		// image loader.
		if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
		{
			if (pauseStartTime == DateTime.MinValue)
				OnPauseButtonClick();
			else
				unsplashImageLoader.OnEndPauseButtonClicked();
		}
		
		// Each frame advances every active card by one step. At the last step start + step*count
		// equals the destination, and the entry is set to null.
		for (int i = 0; i < cardFlyInfos.Count; i++)
		{
			if (cardFlyInfos[i] != null)
			{
				cardFlyInfos[i].cardCurrentStep += 1;
				
				cardFlyInfos[i].cardRT.eulerAngles = 
					cardFlyInfos[i].cardEulerAnglesStart + cardFlyInfos[i].cardEulerAnglesStep 
					* cardFlyInfos[i].cardCurrentStep;
				cardFlyInfos[i].cardRT.localPosition = 
					cardFlyInfos[i].cardPosStart + cardFlyInfos[i].cardPosStep * cardFlyInfos[i].cardCurrentStep;

				if (cardFlyInfos[i].cardCurrentStep == cardFlyInfos[i].cardStepCount)
				{
					cardFlyInfos[i] = null;
				}
			}
		}
	}

	/// <summary>
	/// Each sound is skipped when its source or clip is not assigned. PlayOneShot lets sounds
	/// overlap instead of cutting each other off.
	/// </summary>
	private void PlayInterstimSound()
	{
		if (audioSource != null && interstimClip != null)
		{
			audioSource.PlayOneShot(interstimClip);
		}
	}
	
	private void PlayWrongReacSound()
	{
		if (audioSource != null && wrongReacClip != null)
		{
			audioSource.PlayOneShot(wrongReacClip);
		}
	}
	
	private void PlayNotificationSound()
	{
		if (audioSource != null && notificationClip != null)
		{
			audioSource.PlayOneShot(notificationClip);
		}
	}
}
