using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Shapes2D;

/// <summary>
/// This scene is for the game training 'Find the same one'
/// </summary>

public class ATFOTrainingSceneScript : MonoBehaviour
{
	public void WriteDebugLog(string pos)
	{
		Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; CanClick:{2}", System.DateTime.Now, pos, canClick));
	}

#region variables

#region Variables from Unity inspector

	public RectTransform searchArea;             // Area where the puzzle tiles are shown
	public GameObject starsPanel;           // Panel to show success-stars which are reached for this level
	public Button puzzleButtonPrefab;       // Prefab needed for the puzzle tiles
	public Image starImagePrefab;           // Prefab needed for one success star
	public GameObject compareAreaPanel;     // Shape-Component for optical appearance
	public Image compareImage;              // The image to be found
	public Text compareText;                // Text to be displayed instead of the compare image
	public Image magnifyButtonPanelImage;   // The magnify button
	public Text scoreText;                  // Score to be displayed optically
	public RectTransform coin;              // Coin to achive Score
	public Button backButton;               // Button to leave the training for the menu
	public HeadAppButton continueButton;    // Button to continue after training (when there is a result available)
	public Button pauseButton;              // Button to demand a pause screen
	public Button endPauseButton;           // Button to end the pause screen
	public Text instructionText;            // Text hinting on what to do
	public TMPMessagePanel messagePanel;    // For blackpanel error message and request texts
	public HintMouseMover hintMouseMover;   // For MouseAnimation as a possible hint to find the right image
	public Canvas myCanvas;                 // Needed to access the complete canvas-area
	public PointsTextMover pointsTextMover; // Points which are awared or lost when clicking on images
	[SerializeField] private Sprite grayStar;   // Sprite which represents the not-availaible success star
	[SerializeField] private Sprite goldenStar; // Sprite which represents the available success star
	public Button[] setImgToDiffBtns;           // Needed for setDifficulty ADMIN_ONLY button
	public UnsplashImageLoader unsplashImageLoader; // Needed for the pause picture
	public HeadappInputModule keyboardInput;    // If keyboard input is used, this references the keyboard module
	public InputField ifCriticalComment;        // If image is marked as critical, this field contains the comment
	public GameObject outerTimelimitImage;      // GameObject which contains the timelimit image showing the remaining time
	public Shapes2D.Shape timelimitImage;       // contains the timelimit image (other shapes may be used also)

#endregion

#region member variables

	// The rectangular area of the timelimit image. This is used only for adjusting
	// the sizes of the other content areas but only after timelimit is broken. This
	// is not very important because then this area could be hidden using the imageMask,
	// but in this case the zoomed objects were partly hidden also and for that I don't 
	// know the reason.
	private RectTransform outerTimelimitImageRT;

	// The view to the puzzle sprites and the group of texts
	const string STAR_GRAY = "star gray";              // State of a star which is
	const string STAR_GOLDEN = "star golden";          // not reached or reached
	const float MAG_DURATION = 0.25f;                       // time for magnify animation
	const int NUM_MAG_FRAMES = 15;                          // number of frames for magnify animation
	private List<Sprite> gamePuzzleSprites = new List<Sprite>();    // All puzzle sprites used for training at the moment
	private List<string> gamePuzzleTexts = new List<string>();      // All puzzle sprite texts used for training at the moment
	private List<Button> pieceButtons = new List<Button>();         // representing the puzzle tile buttons
	private List<Image> pieceImages = new List<Image>();            // representing the puzzle tile images
	private List<Text> pieceTexts = new List<Text>();               // representing the puzzle tile texts
	private CanvasGroup compareFrameCG;             // Gets the correct image
	private CanvasGroup searchAreaCG;               // Gets the puzzle tiles
	private CanvasGroup instructionTextCG;          // Gets the instructions
																										// Only for fade out / in of all parts
	private float fadeDuration = 0.5f;                  // Duration of fade out / in animation of all the CG-parts

	// Level success status informations
	private List<GameObject> stars = new List<GameObject>();    // Every star is on position in that list
	private List<Animator> starAnims = new List<Animator>();    // Every star gets an animator associated

	// For image label tiles
	ObdaRo.IImgSet lastDisplayedImgSet;
	private readonly string[] findSameMarkers =
	{
		"FindSameImageImage", "FindSameImageText", "FindSameTextImage", "FindSameTextText"
	};

	// Indicates pause between training units, when not null but a DateTime
	private DateTime pauseStartTime = DateTime.MinValue;

	// Current indexes of correct / user selected sprite
	private int correctIndex;
	private int selectIndex;
	private bool choiceIsMade;       // Whether a sprite is choosen or not
	private bool _magnifyMode;       // Either the magnifier will be toggeled before the user input
	bool MagnifyMode
	{
		get { return _magnifyMode; }
		set
		{
			_magnifyMode = value;
			if (_magnifyMode)
				magnifyButtonPanelImage.color = ColorCalc.SetSaturation(HABranding.mainColor, 0.3f);
			else
				magnifyButtonPanelImage.color = new Color(1, 1, 1, 0f);
		}
	}
	private bool trainingDurationIsOver;// Whether trainingDuration is over or not
	private bool canClick = false;      // Prevents algorithm from multiple clicks
	private HA_ATFO_Result currentResult = null;    // Holds informations about gamestate
	HA_ATFO_Param CurrentParam
	{
		get { return ds.current_ATFO_Param; }
	}
	HA_Patient CurrentPatient
	{
		get { return UserDataSaver.instance.choosenUser.patient; }
	}
	TextParser tp
	{
		get { return TextParser.Instance; }
	}
	ATFODataSaver ds
	{
		get { return ATFODataSaver.instance; }
	}
	Button buttonBeforePause = null; // Button to continue after endpausebutton clicked

	// For critical images
	ObdaRo.IImgSet criticalImgSet = null;

	// Control size of all content:
	GridLayoutGroup searchAreaGLG;
	GridLayoutGroup starsPanelGLG;
	Shape compareFrame;            // compareFrame is tried to resize to magnified image
	RectTransform canvasRT;

	// Set when the image pool could not deliver any tiles
	private bool noImageTilesAvailable;

#endregion

#endregion


	void Awake()
	{
		outerTimelimitImageRT = outerTimelimitImage.GetComponent<RectTransform>();
		compareFrame = compareImage.transform.parent.GetComponent<Shape>();
		compareFrameCG = compareFrame.gameObject.GetComponent<CanvasGroup>();
		searchAreaCG = searchArea.gameObject.GetComponent<CanvasGroup>();
		instructionTextCG = instructionText.gameObject.GetComponent<CanvasGroup>();
	}

	void Start()
	{
		// Needed for menu navigation
		TextParser.Instance.InitalizeScene("HeadApp", false, TextParser.TTSButtonKind.Visible);

		// This button are to set different difficulties. Needed for ADMIN only
		foreach (Button btn in setImgToDiffBtns)
			btn.gameObject.SetActive(false);

		// When the training is started, the latest training was this minutes ago
		ds.lastTimeOfLevelChange = DateTime.Now; // meaning there is no previous level change ignoring timelimits

		// But start-levels are checked without any time limit at start
		ds.ResetTimeLimit(-1);

		SetStarcolorGray();

		// Start training
		LoadPuzzle();

		StartCoroutine(PerformTrainingAutomatic());
	}

	private void UpdateSetDifficultyButtonTexts()
	{
		foreach (int btnIndex in new[] { 0, 1, 2, 3, 4, 5, 6, 7 })
		{
			string txt = (btnIndex + 1).ToString();
			// The button for the current difficulty index is marked with angle brackets.
			if (btnIndex == lastDisplayedImgSet.GetDifficultyIdx())
				txt = ">" + txt + "<";
			setImgToDiffBtns[btnIndex].GetComponentInChildren<Text>().text = txt;
		}
	}

	// For critical image checking and rating
	private void PrepareSetDifficultyButtons()
	{
		foreach (int btnIndex in new[] { 0, 1, 2, 3, 4, 5, 6, 7 })
		{
			setImgToDiffBtns[btnIndex].onClick.RemoveAllListeners();
			var btnIndexCpy = btnIndex;
			// A copy of the loop variable is captured for each button's listener.
			setImgToDiffBtns[btnIndex].onClick.AddListener(() =>
			{
				StartCoroutine(
					lastDisplayedImgSet.setImgDifficulty(
						btnIndexCpy,
						UserDataSaver.instance.choosenUser,
						UpdateSetDifficultyButtonTexts
					)
				);
			});
			// This runs inside the loop, so the labels are refreshed eight times.
			UpdateSetDifficultyButtonTexts();
		}
	}

		// Activated at the end of a pausePanel. 
	// Note that this may only happen after unsplashImageLoader.DoPauseForever() call has finished
	public void OnPauseFinished()
	{
		// The pause length is added to the result in whole seconds.
		currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(this.pauseStartTime).TotalSeconds);
		pauseStartTime = DateTime.MinValue;

		keyboardInput.SelectButton(buttonBeforePause);
		WriteDebugLog("Pause ended");
	}
	public void OnPauseButtonClick()
	{
		// A second pause is refused while a pause is already running, or after the training time
		// has ended.
		if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
			return;

		pauseStartTime = DateTime.Now;
		StartCoroutine(MagnifyButtons(false));
		unsplashImageLoader.ShowPauseImages(ds.TrainingEndTime, OnPauseFinished);
		buttonBeforePause = keyboardInput.CurrentSelectedButton;
		keyboardInput.SelectButton(endPauseButton);
	}

	public void OnMarkAsCriticalClick()
	{
		// Maybe an error occured when comment is not yet written or empty, we need to
		// close or open the comment field
		ifCriticalComment.gameObject.SetActive(!ifCriticalComment.gameObject.activeInHierarchy);
		if (ifCriticalComment.gameObject.activeInHierarchy)
		{
			ifCriticalComment.Select();
			// The image set is kept when the field opens, so a comment is attached to that set
			// even if a new puzzle loads meanwhile.
			criticalImgSet = lastDisplayedImgSet;
		}
	}
	public void OnPostCriticalCommentButton()
	{
		StartCoroutine(criticalImgSet.markImgAsCritical(ifCriticalComment.text));
		ifCriticalComment.gameObject.SetActive(false);
	}

	#region Preparation
	public void LoadPuzzle()
	{
		WriteDebugLog("LoadPuzzle");
		outerTimelimitImage.SetActive(false);
		StopHintAnimation();
		CalculateSpriteSize();
		StartCoroutine(PrepareGameSprites());
	}

	private void CalculateSpriteSize()
	{
		// For a right neglect side, the bars are reordered so the compare area and the controls
		// come first in the layout.
		if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
		{
			coin.parent.SetSiblingIndex(0);
			scoreText.transform.parent.SetSiblingIndex(1);
			starsPanel.transform.parent.SetSiblingIndex(2);
			pauseButton.transform.parent.SetSiblingIndex(3);

			compareAreaPanel.transform.SetSiblingIndex(0);
			searchArea.transform.parent.SetSiblingIndex(1);

			continueButton.transform.parent.SetSiblingIndex(0);
			setImgToDiffBtns[0].transform.parent.SetSiblingIndex(1);
			backButton.transform.parent.SetSiblingIndex(2);
		}

		tp.SetTextToValue(this.scoreText, ds.GamePoints.ToString(), false);

		// Show instructions as text only if tts is active
		instructionText.gameObject.SetActive(false);

		// Optical appearance
		compareAreaPanel.GetComponent<Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
		compareFrame.settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);

		// Preparations to determine the sizes of tiles
		searchAreaGLG = searchArea.gameObject.GetComponent<GridLayoutGroup>();
		searchAreaGLG.spacing = new Vector2(ATFOConst.IMAGE_SPACE, ATFOConst.IMAGE_SPACE);
		searchAreaGLG.childAlignment = TextAnchor.MiddleCenter;
		searchAreaGLG.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		searchAreaGLG.constraintCount = ATFOConst.NUM_COLS[ds.level];
		// Setting the size to zero makes Update recompute tile sizes on the next frame.
		searchAreaSize = Vector2.zero; // force recalulation of size

		// Calculate star size
		starsPanelGLG = starsPanel.GetComponent<GridLayoutGroup>();
		starsPanelGLG.spacing = new Vector2(2, 2);

		// This is for wide stars panels
		if (CurrentParam.StarsPerLevel <= 20)
			starsPanelGLG.constraintCount = 1;
		else
			starsPanelGLG.constraintCount = 2;
		starsPanel.SetActive(this.starAnims.Count > 0);

		this.canvasRT = myCanvas.GetComponent<RectTransform>();
	}

	// Create sprite collection for the level and put it to all puzzle buttons
	public IEnumerator PrepareGameSprites()
	{
		WriteDebugLog("Start PrepareGameSprites");
		foreach (RectTransform child in searchArea)
		{
			Destroy(child.gameObject);
		}
		compareFrameCG.alpha = 0;
		searchAreaCG.alpha = 0;
		instructionTextCG.alpha = 0;

		int numImgs = ATFOConst.PUZZLE_GAME_BTN_COUNT[ds.level];
		bool onImage = ds.level < 4;
		// Each difficulty has two pool indexes: even for image levels (level below 4) and odd for
		// word levels. Example: difficulty 1 on level 5 gives index 3.
		int diffInd = 2 * ds.difficulty + (onImage ? 0 : 1);

		// Preload next level, if currently on last star
		int numNextLevelNeededImgs = numImgs;
		// On the last star before a level change, the pool is asked for enough tiles for the next
		// level too. Level 8 wraps to level 0.
		if (ds.CurrentPuzzleLevelStars == CurrentParam.StarsPerLevel - 1)
		{
			int nextLevel = ds.level + 1;
			if (nextLevel >= ATFOConst.NUM_LEVELS_PER_DIFFICULTY)
				nextLevel = 0;
			numNextLevelNeededImgs = ATFOConst.PUZZLE_GAME_BTN_COUNT[nextLevel];
		}

		// Set the label printing state
		ObdaRo.ImageLabelStatus imgLabelState = ObdaRo.ImageLabelStatus.All;
		// Only the lowest pool indexes (0, 1) and index 2 change how labels are printed. Higher
		// indexes always get ImageLabelStatus.All.
		if (diffInd < 2)
			imgLabelState = (CurrentParam.AphasiaMode == ATFO_AphasiaMode.amImageImage) ?
				ObdaRo.ImageLabelStatus.WithoutText :
				ObdaRo.ImageLabelStatus.All;
		else if (diffInd == 2)
		{
			imgLabelState =
				(CurrentParam.AphasiaMode == ATFO_AphasiaMode.amImageImage) ?
				ObdaRo.ImageLabelStatus.SwitchBetweenImageOrText :
				ObdaRo.ImageLabelStatus.All;
		}

		var speech = CurrentPatient.speech;

		// When a download is needed, show loading icon until finish
		if (ds.imgPool.DownloadNeededForGetImageTiles(numImgs, diffInd, imgLabelState, speech))
		{
			SceneFader.instance.ShowLoadingPanel();
		}
		yield return ds.imgPool.GetImageTiles(numImgs, numNextLevelNeededImgs, diffInd, imgLabelState, speech,
			(List<ObdaRo.ImgTile> tileList) =>
			{
				SceneFader.instance.HideLoadingPanel();
				// The success callback reads tileList[0], so it relies on the pool returning at
				// least one tile. An empty pool goes to the failure callback instead.
				this.lastDisplayedImgSet = tileList[0].GetParent();
				// A new result record is created for each loaded puzzle, before the layout reads
				// currentResult.CurrentLevel.
				currentResult = ds.CreateAndAppendResult(lastDisplayedImgSet);
				OnGameSpritesReady(tileList);
			},
			() =>
			{
				SceneFader.instance.HideLoadingPanel();
				ShowEmptyPoolMessage();
			}
		);

		// Remove unused sprites from memory
		yield return Resources.UnloadUnusedAssets();
	}
	void ShowEmptyPoolMessage()
	{
		noImageTilesAvailable = true;
		messagePanel.ShowMessage(tp.GetValueModuleGlobal("MsgNoTileAvailable"));
		continueButton.gameObject.SetActive(true);
		keyboardInput.SelectButton(continueButton);
	}

	// Maybe puzzle pieces will need other sequence than path prefix -- not in this
	// first approach (circumstancial correct images*with labels)
	public void OnGameSpritesReady(List<ObdaRo.ImgTile> imgTiles)
	{
		// Fill this collection with the appropriate images as sprites
		gamePuzzleSprites.Clear();
		foreach (var tile in imgTiles)
		{
			gamePuzzleSprites.Add(tile.GetSprite());
		}
		gamePuzzleTexts.Clear();
		if (CurrentParam.AphasiaMode != ATFO_AphasiaMode.amImageImage)
		{
			foreach (var tile in imgTiles)
			{
				gamePuzzleTexts.Add(tile.GetLabel().Replace("\\n", "\n"));
			}
		}

		WriteDebugLog("All sprites assigned and shuffeld");
		LayoutPuzzle();
		StartupGameManger();
	}

	#region GameManager Stuff

	// Setup the puzzle and texts for the undetlying sprites
	private void LayoutPuzzle()
	{
		WriteDebugLog("LayoutPuzzle");
		// Setup puzzle button and texts
		pieceButtons.Clear();
		pieceImages.Clear();
		pieceTexts.Clear();
		// The tile count comes from the result's level, not ds.level. The sprite and text lists
		// must hold at least that many entries.
		int numTiles = ATFOConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel];
		for (int i = 0; i < numTiles; ++i)
		{
			// The puzzle button is intantiated as a prefab, this prefab
			// has a reference to the puzzle image and the textfield
			var button = Instantiate(puzzleButtonPrefab, searchArea);
			pieceButtons.Add(button);
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => OnPuzzlePieceClick());
			button.gameObject.name = i.ToString();
			button.gameObject.SetActive(true);
			var pieceImage = button.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
			pieceImages.Add(pieceImage);
			// This relies on the order of the ATFO_AphasiaMode enum. Modes below amWordImage show
			// sprites on tiles, and modes above amImageImage show labels.
			if (CurrentParam.AphasiaMode < ATFO_AphasiaMode.amWordImage)
				pieceImage.sprite = gamePuzzleSprites[i];
			else
				pieceImage.sprite = null;
			var pieceText = button.transform.Find("Description Text").gameObject.GetComponent<Text>();
			pieceTexts.Add(pieceText);
			if (CurrentParam.AphasiaMode > ATFO_AphasiaMode.amImageImage)
				tp.SetTextToValue(pieceText, gamePuzzleTexts[i], true);
			else
			{
				pieceText.gameObject.SetActive(false);
				pieceText.text = null;
			}
			// Puzzle buttons may still get another color
			BrandButtonColors(button, HABranding.mainColor);
			// Tiles stay disabled until ShowAllPieces has finished the fade-in.
			button.interactable = false;
		}

		// Prepare the level indicator
		starsPanel.SetActive(true);

		// Stars are built only once per scene. Later puzzles reuse them and only recolor them
		// through ShowGoldenStars.
		if (starAnims.Count == 0)
		{
			// If creation is done for the first time, all elements must be added to the collections
			RectTransform starPanelRT = starsPanel.GetComponent<RectTransform>();
			foreach (RectTransform child in starPanelRT)
			{
				Destroy(child.gameObject);
			}
			for (int i = 0; i < CurrentParam.StarsPerLevel; i++)
			{
				Image newStarImage = Instantiate<Image>(starImagePrefab);
				newStarImage.gameObject.name = STAR_GRAY;
				newStarImage.gameObject.SetActive(true);
				newStarImage.transform.SetParent(starPanelRT, false);
				// The alpha starts near zero rather than zero, and MakeAllStarsAppear cross-fades
				// it to 1.
				newStarImage.canvasRenderer.SetAlpha(0.01f);
				stars.Add(newStarImage.gameObject);
				Animator anim = newStarImage.gameObject.GetComponentInChildren<Animator>();
				starAnims.Add(anim);
			}

			// If a PuzzleLevelStar is reached, it must be set to 0 initially
			// If the difficulty is too low for improvement, this initial value
			// remains as show optically.
			if (CurrentParam.WithTimelimit)
				currentResult.SetPuzzleLevelStar(ds.difficulty, ds.level, 0);

			StartCoroutine(MakeAllStarsAppear());
		}

		// chosen number of stars are golden imeediately
		StartCoroutine(ShowGoldenStars(-1));

		// Setup texts for possible aphasia and compare image which must be found by the user
		correctIndex = UnityEngine.Random.Range(0, numTiles);
		if ((CurrentParam.AphasiaMode == ATFO_AphasiaMode.amImageImage) ||
			(CurrentParam.AphasiaMode == ATFO_AphasiaMode.amWordImage))
		{
			compareImage.sprite = gamePuzzleSprites[correctIndex];
			tp.SetTextToValue(compareText, null, false);
			compareText.gameObject.SetActive(false);
		}
		else
		{
			compareImage.sprite = null;
			tp.SetTextToValue(compareText, gamePuzzleTexts[correctIndex], true);
			if (TextParser.Instance.IsTTSAvailable && CurrentParam.AuditiveMode)
			{
				AddSpeakerToCompareImage(compareImage, compareText);
			}
		}
	}

	void BrandButtonColors(Button btn, Color toColor)
	{
		ColorBlock btnColors = btn.colors;
		Color btnSelecColor;
		if (toColor == HABranding.mainColor)
		{
			btnColors.normalColor = btnColors.disabledColor =
				ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
			btnSelecColor = btnColors.selectedColor = btnColors.pressedColor =
				ColorCalc.SetSaturation(HABranding.mainColor, 0.3f);
		}
		else
		{
			btnColors.normalColor = btnColors.disabledColor =
				ColorCalc.SetSaturation(toColor, 0.8f);
			btnSelecColor = btnColors.selectedColor = btnColors.pressedColor = toColor;
		}
		btnColors.highlightedColor = btnSelecColor;
		btn.colors = btnColors;
	}

	private bool inMakeAllStarsAppear = false;
	// Show all initial image of all stars
	private IEnumerator MakeAllStarsAppear()
	{
		inMakeAllStarsAppear = true;
		foreach (Animator anim in starAnims)
		{
			// Show only the stars of the puzzle
			anim.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1, 0.3f, true);
			yield return new WaitForSeconds(0.05f);
		}
		inMakeAllStarsAppear = false;
	}

	public List<bool> greenStars;
	// for modified star color rules
	private void SetStarcolorGray()
	{
		greenStars = new List<bool>();
		for (int i = 0; i < CurrentParam.StarsPerLevel; ++i)
			greenStars.Add(false);
	}
	private IEnumerator ShowGoldenStars(int goldenStarsToShow = -1)
	{
		// It waits for the appear animation so that star animations don't overlap.
		while (inMakeAllStarsAppear)
			yield return new WaitForSeconds(0.1f);

		if (goldenStarsToShow == -1)
			goldenStarsToShow = Mathf.Clamp(currentResult.CurrentPuzzleLevelStarCount, 0, stars.Count);

		// start-up - levels
		if (goldenStarsToShow == 0)
			SetStarcolorGray();
		for (int i = 0; i < goldenStarsToShow; ++i)
		{
			if (stars[i].name == STAR_GRAY)
			{
				starAnims[i].Play("GiveStarAnimation");
				stars[i].name = STAR_GOLDEN;
				var goldenStar = stars[i].transform.Find("Golden Star").GetComponent<Image>();
				if (greenStars[i])
					goldenStar.color = Color.green;
				else
					goldenStar.color = Color.white;
				yield return new WaitForSeconds(0.1f);
			}
		}
		// Stars above the golden count that are still golden are animated back to gray. The star
		// name is used as the state flag.
		for (int i = goldenStarsToShow; i < starAnims.Count && i >= 0; ++i)
		{
			if (stars[i].name == STAR_GOLDEN)
			{
				starAnims[i].Play("RemoveStarAnimation");
				stars[i].name = STAR_GRAY;
				yield return new WaitForSeconds(0.1f);
			}
		}
		float deltaTime = 40f * Time.smoothDeltaTime;
		yield return new WaitForSeconds(deltaTime);
	}

	// Make the Begin game manager ready for working with the prepared game stuff
	public void StartupGameManger()
	{
		TrainingStartedMeasureTime();

		MagnifyMode = false;
		StartCoroutine(ShowAllPieces());
		PrepareSetDifficultyButtons();
		WriteDebugLog("StartupGameManger ends");

	}
	// Show the player all possible choices as a preparation for interactive game moments
	private IEnumerator ShowAllPieces()
	{
		instructionText.gameObject.SetActive(false);  // must be reverted for every level
		TextParser.Instance.Silence();
		canClick = false;              // Prevents algorithm from multiple clicks
		selectIndex = -1;              // Nothing is choosen at moment
		choiceIsMade = false;
		continueButton.gameObject.SetActive(false);
		keyboardInput.SelectButton(pieceButtons[0]);
		if (keyboardInput.KeyboardInUse)
			keyboardChoiceIsPossibleFrom = DateTime.Now.AddSeconds(
				ATFOConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel]
				* (0.25f + currentResult.CurrentDifficulty * 0.1f)
			);
		else
			keyboardChoiceIsPossibleFrom = DateTime.Now;
		if ((currentResult.CurrentLevel == 0) && (currentResult.CurrentDifficulty == 0))
		{
			instructionText.gameObject.SetActive(true);
			// findSameMarkers is indexed by the int value of the aphasia mode. It needs one entry
			// per mode, in enum order.
			string marker = findSameMarkers[((int)CurrentParam.AphasiaMode)];
			if (tp.IsTTSAvailable && CurrentParam.AuditiveMode)
				marker += "Auditive";
			SpeakInstructionText(tp.GetValue(marker));
		}

		// Update runs the fade. This loop waits until Update clears fadeIn.
		fadeIn = true;
		do
		{
			yield return null;
		} while (fadeIn);
		this.compareFrameCG.alpha = searchAreaCG.alpha = this.instructionTextCG.alpha = 1;

		// Text may only be spoken when no image or text is already shown revealing
		// the result
		foreach (Button button in this.pieceButtons)
		{
			button.interactable = true;
			BrandButtonColors(button, HABranding.mainColor);
		}

		// Show initial keyboard mouse click hin animation
		if ((currentResult.CurrentLevel == 0) && (currentResult.CurrentDifficulty == 0))
		{
			var canvasSizeDelta = canvasRT.GetSize();
			Vector3 animSourcePos =
				(Vector3)(pieceButtons[correctIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true)
				- canvasSizeDelta / 2);
			Vector3 animDestPos = new Vector3(0, searchArea.GetSize().y / 2, 0);
			ShowHintAnimation(animSourcePos, animDestPos);
		}
		canClick = true;
		findTimeStart = DateTime.Now;
		// Timelimit also only if a possible result would be reached if clicked directly
		outerTimelimitImage.SetActive(ds.timeLimit > 0);

		searchAreaSize = Vector2.zero; // force recalulation of size

		// When there is a text to read, it must be repeated through speech after a given time
		if (!string.IsNullOrEmpty(this.compareText.text))
			TextParser.Instance.AddTextToSpeakList("[{1000}]" + this.compareText.text);
	}

	private string lastSpokenText = null;
	private void SpeakInstructionText(string text)
	{
		tp.SetTextToValue(instructionText, text, true);
		// The same instruction is not spoken twice in a row.
		if (text != lastSpokenText)
			TextParser.Instance.SpeakTextOfAllChilds(instructionText.transform.parent.gameObject);
		lastSpokenText = text;
	}

	#endregion

#endregion

#region Gameplay

	public void OnGameBackButtonClicked()
	{
		// Back first closes an open magnifier. canClick is forced true so the close is not
		// refused.
		if (magnifiedChoosenButton != null && magnifiedCompareButton != null)
		{
			canClick = true;
			OnMagnifierCloseClick();
			return;
		}
		SceneFader.instance.LoadSceneBefore(backButton, true); ;
	}
	public void OnGameContinueButtonClicked()
	{
		continueButton.AutoContinueEnabled = false;
		continueButton.gameObject.SetActive(false);
		WriteDebugLog("OnGameContinueButtonClicked");

		if ((this.trainingDurationIsOver) || (noImageTilesAvailable))
		{
			ds.ForceTrainingSessionRestart();
			SceneFader.instance.LoadScene("ModuleChoiceScene");
			return;
		}

		// For safety if some buttons are triggered too fast
		this.messagePanel.gameObject.SetActive(false);
		OnMagnifierCloseClick();
		StopHintAnimation();

		// Success or failure play the next puzzle sound
		if ((choiceWasCorrect))
		{
			StartCoroutine(WaitUntilClosedThenLoadPuzzle());
		}
		else
		{
			// After a wrong choice the same puzzle is shown again with a fresh timer, not a new
			// puzzle.
			EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
			StartCoroutine(ShowAllPieces());
			StartCoroutine(ReEnableCanClick());
		}
	}

	private IEnumerator WaitUntilClosedThenLoadPuzzle()
	{
		// A new puzzle waits until the magnifier close animation has destroyed its copies.
		while (magnifiedChoosenButton != null)
			yield return new WaitForSeconds(0.1f);
		LoadPuzzle();
	}

	private void StopHintAnimation()
	{
		// This stops only coroutines started by name, which is why ShowHintAnimation starts
		// PlayHintAnimation as a string.
		StopCoroutine("PlayHintAnimation");
	}

	////// All stuff for the hint animation to be played as user ideas for a possible solution

	// The hint animation can be activated with known aim position or reuse the last hint position
	private Vector3 latestAnimSourcePos;
	private Vector3 latestAnimDestPos;
	private void ShowHintAnimation(Vector3 destPos, Vector3 sourceDistance)
	{
		latestAnimDestPos = destPos;
		// The first argument is used as the destination. The source is offset from it by the
		// second vector.
		latestAnimSourcePos = destPos - sourceDistance;
		ShowHintAnimation();
	}
	private void ShowHintAnimation()
	{
		StopHintAnimation();
		StartCoroutine("PlayHintAnimation");
	}

	// The hint animation is played repeadative always after some seconds spare time
	// One animation is played here
	private IEnumerator PlayHintAnimation()
	{
		while (true)
		{
			yield return new WaitForSeconds(10);
			if (this.trainingDurationIsOver)
				yield break;
			hintMouseMover.MoveToGameObjectAndClick(
				latestAnimSourcePos,
				latestAnimDestPos
			);
			yield return new WaitForSeconds(1.5f);
		}
	}
	// When the user clicks one of the puzzle tiles all other tiles will be blocked
	// and the right or wrong is shown to user. Positions also score is changed
	// When keyboard is in use, a keyboard selected set to next level starts, in this case time
	// of selection changes for preventing mistakes

	private bool choiceWasCorrect;

	public void OnPuzzlePieceClick()
	{
		// Security test
		if (!canClick || trainingDurationIsOver || (keyboardChoiceIsPossibleFrom > DateTime.Now))
		{
			WriteDebugLog("OnPuzzlePieceClick refused, canClick=" + canClick);
			return;
		}
		GameObject currentSelectedButton = EventSystem.current.currentSelectedGameObject;
		if (currentSelectedButton == null)
		{
			selectIndex = -1;
			return;
		}

		// Function to be executed, when piece is pressed
		selectIndex = int.Parse(currentSelectedButton.name);

		if (MagnifyMode)
		{
			OnMagnifierClick();
			return;
		}

		// canClick is cleared here and set again 0.1 s later by ReEnableCanClick. This stops
		// double clicks from being handled twice.
		canClick = false;

		// Only do something, when a choice is not made at moment and not magnified window
		if ((magnifiedChoosenButton == null) && (!choiceIsMade))
		{
			choiceIsMade = true; // This prevents further clicks on another pieces
			currentResult.UserDidMakeChoice = true;
			currentResult.FindtimeMS = Convert.ToInt32((DateTime.Now - findTimeStart).TotalMilliseconds);

			// Both values independent from success or not
			int points = ATFOConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel] * (currentResult.CurrentDifficulty + 2);

			// Over many levels choices could be done with 100th percent accuracy
			// while improvement must be detected.
			// Points are awarded again for each level with all 100th percent on
			// second or higher difficulty

			if (selectIndex == correctIndex)
			{
				choiceWasCorrect = true;
				BrandButtonColors(pieceButtons[selectIndex], Color.green);
				tp.SetTextToValue(instructionText, tp.GetValue("GoodChoice"), true);
			}
			else
			{
				choiceWasCorrect = false;
				BrandButtonColors(pieceButtons[selectIndex], Color.red);
				tp.SetTextToValue(instructionText, tp.GetValue("BadChoice"), true);
				// Integer division truncates, so an odd product loses its half point.
				points /= -2;
				currentResult.NumWrongChoices++;
				continueButton.AutoContinueDuration = 10f;
				continueButton.AutoContinueEnabled = true;
			}
			showPointsAnim(points, selectIndex);
			continueButton.gameObject.SetActive(true);
			keyboardInput.SelectButton(continueButton);
			// Only a correct choice is saved and evaluated. A wrong choice stays on the same
			// result and adds to NumWrongChoices.
			if (selectIndex == correctIndex)
				EvaluateAndSaveResult();

			StopHintAnimation();
		}
		else if (choiceIsMade && continueButton.gameObject.activeInHierarchy)
			OnGameContinueButtonClicked();

		// Reenable new clicks
		StartCoroutine(ReEnableCanClick());
	}
	private void EvaluateAndSaveResult()
	{
		// The limit is captured before SwitchDifficulies_SaveResult, because saving may change
		// ds.timeLimit.
		int limitPercentFinalLimit = ds.timeLimit;
		// Save game and show success
		float userPointPercent;
		int greenLightForPuzzleLevelStar;
		HA_LevelChangeKind levelChange =
			ds.SwitchDifficulies_SaveResult(currentResult,
				out userPointPercent, out greenLightForPuzzleLevelStar);
		// greenLightForPuzzleLevelStar is one-based, with zero meaning no star. The star at that
		// position turns green only when the find time is within the time limit read before the
		// result was saved.
		if (greenLightForPuzzleLevelStar > 0)
			greenStars[greenLightForPuzzleLevelStar - 1]
				= currentResult.FindtimeMS <= limitPercentFinalLimit;
		StartCoroutine(ShowGoldenStars(greenLightForPuzzleLevelStar));
		if (!this.trainingDurationIsOver)
		{
			// Level changes whose auto-continue time is above the first entry (indexes 3 and up)
			// get a message panel with a summary. The others only auto-continue the continue
			// button.
			if (AUTOCLICK_CONT_SEC[(int)levelChange] > AUTOCLICK_CONT_SEC[0])
			{
				var msgStr = tp.GetValue("PercentPointsReached");
				if (string.IsNullOrEmpty(msgStr))
					msgStr = "pooltext 'PercentPointsReached' not found";
				var msg = string.Format(
					msgStr + "\n\n",
					Mathf.RoundToInt(userPointPercent),
					ds.GamePoints
				);
				HeadAppButton.ButtonDescription[] msgBtns = null;
				// This branch offers two buttons only when the maximum is reached at difficulty 1.
				// Both buttons are manual, so the panel waits for the player.
				if ((levelChange == HA_LevelChangeKind.lckMaxReached) && (currentResult.CurrentDifficulty == 1)) // other level does mot give Aphasia yet
				{
					msg += tp.GetValue("MsgTopAtAphasiaMode");
					msgBtns = new HeadAppButton.ButtonDescription[]{
						new HeadAppButton.ButtonDescription(
							0,
							tp.GetValue("Stay Aphasia Button Text"),
							0f,
							HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
							HeadAppButton.ButtonDescription.Branding.Branded,
							OnGameContinueButtonClicked
						),
						new HeadAppButton.ButtonDescription(
							0,
							tp.GetValue("Leave Aphasia Button Text"),
							0f,
							HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
							HeadAppButton.ButtonDescription.Branding.Branded,
							OnLeaveAphasiaButtonClicked
						)
					};
				}
				else
				{
					msg += tp.GetValue(LEVELCHANGE_MARKER_NAMES[(int)levelChange]);
					msgBtns = new HeadAppButton.ButtonDescription[]{
						new HeadAppButton.ButtonDescription(
							GlobalConst.CHECK_ICON,
							null,
							5f,
							HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
							HeadAppButton.ButtonDescription.Branding.Branded,
							OnGameContinueButtonClicked
						)
					};
				}
				this.messagePanel.ShowMessage(msg, btns: msgBtns);
				continueButton.gameObject.SetActive(false);
			}
			else
			{
				continueButton.AutoContinueDuration = AUTOCLICK_CONT_SEC[(int)levelChange];
				continueButton.AutoContinueEnabled = true;
			}
		}
	}

	public void OnLeaveAphasiaButtonClicked()
	{
		// Leaving aphasia mode switches to image-image without audio and restarts at level 0 with
		// no stars.
		var newParam = ds.current_ATFO_Param.CloneAndChangeAphasiaMode(ATFO_AphasiaMode.amImageImage);
		newParam = newParam.CloneAndChangeAuditiveMode(false);
		ds.UpdateCurrentParam(newParam);
		ds.level = 0;
		ds.CurrentPuzzleLevelStars = 0;
		OnGameContinueButtonClicked();
	}

	// Enable / Disable click on new buttons or wait until algorithm has done something
	private IEnumerator ReEnableCanClick()
	{
		yield return new WaitForSeconds(0.1f);
		canClick = true;
	}

	// Buttons may be displayed a temporary, larger and on top of canvas or maybe
	// closed / hidden or may close each other as a result.
	private Button magnifiedChoosenButton = null;
	private Button magnifiedCompareButton = null;
	private RectTransform magChoosenRT;
	private RectTransform magCompareRT;
	private Vector2 magStepSize;
	private Vector3 magStepChoose;
	private Vector3 magStepCompare;
	Text magnifiedPieceText;
	Text magnifiedCompareText;
	int magnifyBaseMaxFontSize;
	public void OnMagnifierClick()
	{
		// Security test
		if (!canClick || trainingDurationIsOver)
		{
			WriteDebugLog("OnMagnifierClick refused");
			return;
		}
		canClick = false;
		WriteDebugLog("OnMagnifierClick started up");

		// Either the magnifier appears immediately when the user selects an image
		MagnifyMode = false;
		if (!choiceIsMade)  // It is possible to click directly to right image using hints
			StopHintAnimation();

		// Magnified piece
		if (magnifiedChoosenButton != null)
			Destroy(magnifiedChoosenButton.gameObject);
		if (magnifiedCompareButton != null)
			Destroy(magnifiedCompareButton.gameObject);

		magnifiedChoosenButton = Instantiate(puzzleButtonPrefab, canvasRT);
		BrandButtonColors(magnifiedChoosenButton, HABranding.mainColor);
		magChoosenRT = magnifiedChoosenButton.gameObject.GetComponent<RectTransform>();
		magChoosenRT.sizeDelta = searchAreaGLG.cellSize;
		magChoosenRT.SetPosition(
			pieceButtons[selectIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, false),
			CoordinateSystem.IgnoreAnchorsAndPivot
		);
		var pieceImage = magnifiedChoosenButton.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
		if (CurrentParam.AphasiaMode < ATFO_AphasiaMode.amWordImage)
			pieceImage.sprite = gamePuzzleSprites[selectIndex];
		else
			pieceImage.sprite = null;
		magnifiedPieceText = magnifiedChoosenButton.transform.Find("Description Text").gameObject.GetComponent<Text>();
		magnifyBaseMaxFontSize = magnifiedPieceText.resizeTextMaxSize;
		if (CurrentParam.AphasiaMode > ATFO_AphasiaMode.amImageImage)
			tp.SetTextToValue(magnifiedPieceText, gamePuzzleTexts[selectIndex], true);
		else
			magnifiedPieceText.text = null;
		magnifiedChoosenButton.onClick.RemoveAllListeners();
		magnifiedChoosenButton.onClick.AddListener(() => OnMagnifierCloseClick());

		// Magnified compare
		magnifiedCompareButton = Instantiate(puzzleButtonPrefab, canvasRT);
		BrandButtonColors(magnifiedCompareButton, HABranding.mainColor);
		magCompareRT = magnifiedCompareButton.gameObject.GetComponent<RectTransform>();
		magCompareRT.sizeDelta = searchAreaGLG.cellSize;
		magCompareRT.SetPosition(
			compareFrameCG.gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, false),
			CoordinateSystem.IgnoreAnchorsAndPivot
		);
		var compareImage = magnifiedCompareButton.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
		magnifiedCompareText = magnifiedCompareButton.transform.Find("Description Text").gameObject.GetComponent<Text>();
		if ((CurrentParam.AphasiaMode == ATFO_AphasiaMode.amImageImage) ||
			(CurrentParam.AphasiaMode == ATFO_AphasiaMode.amWordImage))
		{
			compareImage.sprite = gamePuzzleSprites[correctIndex];
			magnifiedCompareText.text = null;
		}
		else
		{
			compareImage.sprite = null;
			tp.SetTextToValue(magnifiedCompareText, gamePuzzleTexts[correctIndex], true);
			if (TextParser.Instance.IsTTSAvailable && CurrentParam.AuditiveMode)
			{
				AddSpeakerToCompareImage(compareImage, magnifiedCompareText);
			}
		}
		magnifiedCompareButton.onClick.RemoveAllListeners();
		magnifiedCompareButton.onClick.AddListener(() => OnMagnifierCloseClick());

		// Calculate destination size for magnification.
		// Following test is needed. Maybe on 8 images it is better to arrange
		// 4 rows and 2 columns instead of 2 rows and 4 columns. But this will
		// produce wider images than the canvasWidth is. So we must limit the
		// height variable to fit on canvas
		float destHeight = searchAreaSize.y;
		var canvasWidth = canvasRT.rect.width;
		// Two magnified squares side by side must fit the canvas width. Example: canvas width 1000
		// with a 550 area height gives destHeight 500 - 2*IMAGE_SPACE.
		if (2 * (searchAreaSize.y + ATFOConst.IMAGE_SPACE) > canvasWidth)
			destHeight = canvasWidth / 2 - 2 * ATFOConst.IMAGE_SPACE;

		var destPos_searchArea = searchArea.localPosition;
		var destPos_compareArea = searchArea.localPosition;
		// The compare copy goes to the side set by the neglect side, and the chosen copy mirrors
		// it across x.
		if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
			destPos_compareArea.x = -destHeight / 2 - ATFOConst.IMAGE_SPACE;
		else
			destPos_compareArea.x = destHeight / 2 + ATFOConst.IMAGE_SPACE;
		destPos_searchArea.x = -destPos_compareArea.x;
		// Per-frame steps are precomputed, so closing subtracts the same steps and returns to the
		// start size and position.
		magStepSize = (new Vector2(destHeight, destHeight) - magChoosenRT.sizeDelta) / NUM_MAG_FRAMES;
		magStepChoose = (destPos_searchArea - magChoosenRT.localPosition) / NUM_MAG_FRAMES;
		magStepCompare = (destPos_compareArea - magCompareRT.localPosition) / NUM_MAG_FRAMES;

		// Start the magnify animation and perform animation over 15 frames in N seconds
		StartCoroutine(MagnifyButtons(true));
	}

	private IEnumerator MagnifyButtons(bool show)
	{
		// If there is no magnifier, only the click lock is released.
		if (magnifiedChoosenButton == null || magnifiedCompareButton == null)
		{
			StartCoroutine(ReEnableCanClick());
			yield break;
		}
		if (show)
		{
			// Opening fades the board out behind the copies, and closing fades it back in.
			fadeIn = false;
			fadeOut = true;
		}
		else
		{
			fadeIn = true;
			fadeOut = false;
		}
		for (int frameNumber = 0; frameNumber < NUM_MAG_FRAMES; ++frameNumber)
		{
			if (show)
			{
				magChoosenRT.sizeDelta += magStepSize;
				magCompareRT.sizeDelta += magStepSize;
				magChoosenRT.localPosition += magStepChoose;
				magCompareRT.localPosition += magStepCompare;
				// The font limit grows linearly to about twice the base over the frames. Closing
				// runs from 2x back down.
				magnifiedPieceText.resizeTextMaxSize =
					Mathf.RoundToInt(
						magnifyBaseMaxFontSize
						* (1 + 1f * frameNumber / NUM_MAG_FRAMES)
					);
				magnifiedCompareText.resizeTextMaxSize =
					Mathf.RoundToInt(
						magnifyBaseMaxFontSize
						* (1 + 1f * frameNumber / NUM_MAG_FRAMES)
					);
			}
			else
			{
				magChoosenRT.sizeDelta -= magStepSize;
				magCompareRT.sizeDelta -= magStepSize;
				magChoosenRT.localPosition -= magStepChoose;
				magCompareRT.localPosition -= magStepCompare;
				magnifiedPieceText.resizeTextMaxSize =
					Mathf.RoundToInt(
						magnifyBaseMaxFontSize
						* (2 - 1f * frameNumber / NUM_MAG_FRAMES)
					);
				magnifiedCompareText.resizeTextMaxSize =
					Mathf.RoundToInt(
						magnifyBaseMaxFontSize
						* (2 - 1f * frameNumber / NUM_MAG_FRAMES)
					);
			}
			yield return new WaitForSeconds(MAG_DURATION / NUM_MAG_FRAMES);
		}
		if (!show)
		{
			Destroy(magnifiedChoosenButton.gameObject);
			Destroy(magnifiedCompareButton.gameObject);
			magnifiedChoosenButton = null;
			magnifiedCompareButton = null;
			if ((currentResult.CurrentLevel == 0) && (currentResult.CurrentDifficulty == 0))
				ShowHintAnimation();

			// The button must be restored when user has already selected a button as possibble
			// solution. Here we don't need if a choice is already done
			if (selectIndex >= 0 && selectIndex < pieceButtons.Count)
				keyboardInput.SelectButton(pieceButtons[selectIndex]);
			Debug.Log("Magnified buttons are disappeard now");
		}
		else
		{
			// When user wants to close the magnified view, he can use the keyboard and locate
			// at the magnified piece directly
			Debug.Log("Magnified buttons are full size now");
			keyboardInput.SelectButton(magnifiedChoosenButton);
		}
		StartCoroutine(ReEnableCanClick());

	}

	public void OnMagnifierCloseClick()
	{
		// Security test
		if (!canClick || trainingDurationIsOver)
		{
			WriteDebugLog("OnMagnifierCloseClick refused");
			return;
		}
		canClick = false;
		WriteDebugLog("OnMagnifierCloseClick started up");

		StartCoroutine(MagnifyButtons(false));
	}

	// Animate points flying up from source image to destination score point
	private void showPointsAnim(int pointsDifference, int startPieceIndex)
	{
		// The shown score is the saved total plus the points from this unit. A loss is cut so the
		// sum never drops below zero. Example: total 5 and a penalty of -8 become -5, giving a
		// final score of 0.
		int oldScore = currentResult.GamePoints + ds.GamePoints;
		int finalScore = oldScore + pointsDifference;

		// Here we prevent to fall below zero.
		// Sice the points increment is not written here we need a corrected delta
		if (finalScore < 0)
			pointsDifference = -oldScore;

		currentResult.GamePoints += pointsDifference;
		finalScore = currentResult.GamePoints + ds.GamePoints;

		Vector2 halfCanvasSize = canvasRT.GetSize() / 2;

		// Transform positions always to canvas coord system
		Vector3 animSourcePos =
			(Vector3)(pieceButtons[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true)
				- halfCanvasSize);
		Vector3 animDestPos = (Vector3)(coin.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - halfCanvasSize);
		StartCoroutine(pointsTextMover.showPointsAnim
				(animSourcePos, animDestPos, pointsDifference, finalScore, 1.7f, scoreText));
	}

#endregion

#region Training session control

	// Flips a sprite horizontally
	static private Sprite FlipTextureHori(Sprite sprite)
	{
		// A negative width rect flips the sprite horizontally. Sprite.Create makes a new sprite
		// each call.
		Rect rect = sprite.rect;
		rect.x += rect.width;
		rect.width = -rect.width;
		return Sprite.Create(sprite.texture, rect, sprite.pivot);
	}

	// Start of the search time and earliest time for a keyboard choice
	private DateTime findTimeStart;
	private DateTime keyboardChoiceIsPossibleFrom;

	// The train should stop after x seconds
	public void TrainingStartedMeasureTime()
	{
		StopCoroutine("EndTrainingAfterTime");
		// The start time is set only once per result, so a repeated start up keeps the first start
		// time.
		if (currentResult.StartDT == DateTime.MinValue)
			currentResult.StartDT = DateTime.Now;
		trainingDurationIsOver = false;
		StartCoroutine("EndTrainingAfterTime");
		WriteDebugLog("measurement of training duration started");
	}
	private IEnumerator EndTrainingAfterTime()
	{
		// This first yield defers the loop by one frame.
		yield return null; // This makes breakpoints before while working ...
		// Checked once per second, so the end is noticed up to a second late.
		while (DateTime.Now < ds.TrainingEndTime)
		{
			yield return new WaitForSeconds(1f);
		}
		Debug.Log("training duration: time is over");
		trainingDurationIsOver = true;

		this.messagePanel.ShowMessage(tp.GetValue("Instruction Training Ends"), btns: null, duration: 30f);
		StopHintAnimation();
		continueButton.gameObject.SetActive(false);
	}

#endregion

#region UI element adaption and keyboard input

	private bool AutomaticMode
	{
		// Automatic mode starts after exactly three Alt-A presses. A fourth press ends it again.
		get { return altAPressCount == 3; }
	}

	int altAPressCount = 0;

	// Animation of searchAreaCG makes the appearance of the whole scene
	bool fadeIn = false;
	bool fadeOut = false;

	// To simulate a user input (stuck mode) instead when context module is attached
	bool magnifyAutomatic = false;
	bool chooseImageAutomatic = false;

	Vector2 searchAreaSize = Vector2.zero;

	void Update()
	{
		if (fadeIn || fadeOut)
		{
			// The canvas group alpha (0..1) is scaled to seconds so Time.deltaTime can be added
			// directly. Example: with fadeDuration 0.5 and alpha 0.4 this gives 0.2 s; one frame
			// of 0.02 s gives 0.22 s, which is alpha 0.44.
			float alpha = searchAreaCG.alpha * fadeDuration;
			if (fadeIn)
			{
				alpha += Time.deltaTime;
				if (alpha > fadeDuration)
				{
					alpha = fadeDuration;
					fadeIn = false;
				}
			}
			else
			{
				alpha -= Time.deltaTime;
				if (alpha < 0)
				{
					alpha = 0;
					fadeOut = false;
				}
			}
			// All three groups share the search area's alpha, so the search area group alone
			// drives the fade state.
			this.compareFrameCG.alpha = searchAreaCG.alpha = this.instructionTextCG.alpha = alpha / fadeDuration;
		}

		// Activate of deactivate a magnified image on piece
		if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Plus))
		{
			if ((selectIndex >= 0) && (selectIndex < pieceButtons.Count) && magnifiedChoosenButton == null)
				OnMagnifierClick();
			else
				OnMagnifierCloseClick();
		}

		// Activate pause or close pause panel
		if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
		{
			// Test whether the pausepanel is active and this hides the full screen view ...
			if (pauseStartTime == DateTime.MinValue)
				OnPauseButtonClick();
			else
				unsplashImageLoader.OnEndPauseButtonClicked();
		}

		// Alt-A is counted; pressing it three times starts the automatic training mode
		if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
		{
			if (Input.GetKeyDown(KeyCode.A))
			{
				altAPressCount++;
				UnityEngine.Debug.Log("Alt-A pressed");
			}
		}
		// The layout is recomputed only when the search area size changes.
		Vector2 searchAreaSizeTest = searchArea.GetSize();
		if (searchAreaSize != searchAreaSizeTest)
		{
			searchAreaSize = searchAreaSizeTest;

			// Size of area where images or texts are shown containing thw gaps between images
			bool transformOfSpritesNeeded = true;

			// Determine optical piece-size first from available sprite search area
			int rows;
			int cols = searchAreaGLG.constraintCount;
			// Row count is integer division of the tile count by the column count, so a tile count
			// not divisible by the columns leaves the last partial row out of the height split.
			rows = ATFOConst.PUZZLE_GAME_BTN_COUNT[ds.level] / cols;

			// need room for IMAGE_SPACE before first piece
			float cellWidth = searchAreaSize.x / cols;
			float cellHeight = searchAreaSize.y / rows;

			// compareFrame should shown with a thin padding around
			Vector2 halfSearchAreaSize =
				compareFrame.gameObject.transform.parent.gameObject.GetComponent<RectTransform>().GetSize(
					CoordinateSystem.IgnoreAnchorsAndPivot
				);
			// The tile edge is the smallest of the grid cell width, the grid cell height and the
			// compare frame's parent size, so tiles stay square and the compare frame can show one
			// at the same size. Example: area 800x400 with 4 columns and 2 rows gives cells of
			// 200x200; with a 300x300 parent the edge is 200, then 200 minus twice IMAGE_SPACE.
			float initialPieceSize = Mathf.Min(cellWidth, cellHeight, halfSearchAreaSize.x, halfSearchAreaSize.y);

			// reserve 2*space before and behind (also above / below) grid
			initialPieceSize -= 2 * ATFOConst.IMAGE_SPACE;

			// If we have smaller sizes than 10, we have a too rarely setting
			// Everything is not transformed
			if (initialPieceSize < 10)
			{
				initialPieceSize = searchAreaGLG.cellSize.x;
				searchAreaSize = Vector2.zero; // forces calculation next time
				transformOfSpritesNeeded = false;
			}
			Vector2 desiredSize = new Vector2(initialPieceSize, initialPieceSize);
			searchAreaGLG.cellSize = desiredSize;

			//compareFrame
			RectTransform compareRT = compareFrame.gameObject.GetComponent<RectTransform>();
			compareRT.SetSize(searchAreaGLG.cellSize);
			compareRT.SetPosition(
				(halfSearchAreaSize - searchAreaGLG.cellSize) / 2
			);
			if (transformOfSpritesNeeded)
			{
				// stars panel
				rows = CurrentParam.StarsPerLevel / starsPanelGLG.constraintCount;
				cols = starsPanelGLG.constraintCount;

				// Update star image size with regard to the starspanel size
				Vector2 starpanelSize = starsPanel.GetComponent<RectTransform>().GetSize();
				float cellWidthSP = starpanelSize.x / rows - starsPanelGLG.spacing.x;
				float cellHeightSP = starpanelSize.y / cols - starsPanelGLG.spacing.y;
				float starWidth = Mathf.Min(cellWidthSP, cellHeightSP);
				starsPanelGLG.cellSize = new Vector2(starWidth, starWidth);
			}

			// Adjust the size of the outside timelimit image
			var halfSearchAreaOutsideSize = ((RectTransform)outerTimelimitImageRT.parent).GetSize();
			float timelimitImageSize = Mathf.Min(halfSearchAreaOutsideSize.x, halfSearchAreaOutsideSize.y);
			var timelimitImageSizeVec = new Vector2(timelimitImageSize, timelimitImageSize);
			outerTimelimitImageRT.SetSize(timelimitImageSizeVec);
			outerTimelimitImageRT.SetPosition((halfSearchAreaOutsideSize - timelimitImageSizeVec) / 2);
		}

		// Level change not allowed if time has exceeded, when right answweris about to be
		// shown.
		if ((ds.timeLimit > 0) && outerTimelimitImage.activeInHierarchy && !choiceIsMade)
		{
			// Timeout when choice is done may not lead to additional points decrement
			// Only minimum points for not reaching a level change may be dispensed.
			float angle = (float)(DateTime.Now - findTimeStart).TotalMilliseconds / ds.timeLimit * 360;
			if (angle < 360)
				timelimitImage.settings.fillColor = Color.green;
			else
				timelimitImage.settings.fillColor = Color.yellow;
			if (angle > 360)
				angle = 360; // may not be more than full circle
			timelimitImage.settings.endAngle = angle;
		}
	}
	public void OnMagnifyButtonClicked()
	{
		MagnifyMode = !MagnifyMode;
	}

	// The compare image has no focus, so we must add a button
	void AddSpeakerToCompareImage(Image theImage, Text theText)
	{
		theImage.sprite = HA_UI_Helpers.GetResourceSprite("Speaker_Button", "Sprites/Main/Elements/Buttons");
		theText.gameObject.SetActive(false);

		// Image-Gameobject needs a reference to the button-component
		Button sb = theImage.gameObject.GetComponent<Button>();
		// A Button is added to the compare image once and reused on later calls.
		if (sb == null)
			sb = theImage.gameObject.AddComponent<Button>();
		sb.onClick.RemoveAllListeners();
		sb.onClick.AddListener(() =>
			tp.AddTextToSpeakList(theText.text));
	}
	
	/// For stuck user this mode automatically presses buttons for the user
	/// Actions: Magnify, leave magnify window, press a button
	private IEnumerator PerformTrainingAutomatic()
	{
		while (!AutomaticMode)
			yield return new WaitForSeconds(1);

		// faster and fast after startup
		do
		{
			float wait = 2.0f;
			// during button not selectable (while delayed)
			if (!continueButton.gameObject.activeInHierarchy)
			{
				if (chooseImageAutomatic)
				{
					OnPuzzlePieceClick();
					chooseImageAutomatic = false;
				}
				else if (magnifyAutomatic)
				{
					if (magnifiedChoosenButton == null)
					{
						OnMagnifierClick();
						wait *= 2;
					}
					else
					{
						OnMagnifierCloseClick();
						magnifyAutomatic = false;
						chooseImageAutomatic = true;
					}
				}
				else
				{
					selectIndex++;
					if (selectIndex >= pieceButtons.Count)
						selectIndex = 0;
					pieceButtons[selectIndex].Select();
					// The automatic mode steps through the tiles. On the correct one it magnifies,
					// closes, then clicks it.
					magnifyAutomatic = (selectIndex == correctIndex);
				}
			}
			// The wait grows with difficulty. Example: difficulty 2 turns 2 s into 6 s.
			wait *= ds.difficulty + 1;
			yield return new WaitForSeconds(wait);
		} while (this.AutomaticMode && !this.trainingDurationIsOver);
	}

#endregion

#region Training session aphasia reduction

	/// <summary>
	/// AUTOCLICK_CONT_SEC and LEVELCHANGE_MARKER_NAMES are indexed by the int value of
	/// HA_LevelChangeKind. Both need 12 entries in the enum's order.
	/// </summary>
	static readonly float[] AUTOCLICK_CONT_SEC =
	{ 3f, 3f, 3f, 20f, 20f, 20f, 20f, 20f, 15f, 15f, 15f, 15f };
	static readonly string[] LEVELCHANGE_MARKER_NAMES =
	{
		"MsgDiffStay", "MsgStarUp", "MsgStarDown",
		"MsgLevelUpNum", "MsgLevelUpImg", "MsgLevelDown",
		"MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached",
		"MsgLevelWithTimelimit", "MsgTimelimitTooSlow"
	};
#endregion

}
