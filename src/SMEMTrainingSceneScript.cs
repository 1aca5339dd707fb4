/*
 * Runs one memory-training scene: it loads image tiles from the pool in ds, lays them out as
 * flippable cards and scores the player's matches. In standard mode every card is first shown for
 * memorizing and then hidden, and the player must find the card shown on the compare button. In
 * classic mode the cards start face down and the player turns over pairs. Control runs LoadPuzzle
 * → PrepareGameSprites → OnGameSpritesReady → LayoutPuzzle → StartupGameManger, then through the
 * click coroutines to CheckIfTheGameIsFinished, TurnUpRemainingPieces and EvaluateAndSaveResult,
 * which saves the result and either shows a level message or loads the next puzzle. Flags such as
 * canClick, memorizePhase, firstGuess, trialEnded and trainingDurationIsOver are shared by these
 * coroutines and decide which input is accepted.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

using System.Collections;
using System;
using System.Collections.Generic;
using Shapes2D;

using HAExtensionMethods;
using ObdaRo;

using static SMEMConst;

public class SMEMTrainingSceneScript : MonoBehaviour
{
    // these Unity variables are set in the Unity editor, don't forget them in the prefab import in this project
    public RectTransform searchArea;
	public RectTransform starsPanel;
	public Button puzzleButtonPrefab;
    public Image starImagePrefab;
    public GameObject compareAreaPanel;
    public Button compareButton;
    public Image magnifyedImage;
    public Text scoreText;
    public Text memorizeText;
    public RectTransform coin;
    public Button backButton;

    public HeadAppButton continueButton;
    public Button pauseButton;
    public Button endPauseButton;

    /// <summary>
    /// Back-side images for the cards, indexed by currentResult.CurrentDifficulty, so the array
    /// needs one entry for every difficulty the result can report.
    /// </summary>
    [SerializeField]
    public Sprite[] currentDifficultyImages;
    
    public Text instructionText;
    public TMPMessagePanel messagePanel;
    public Button magnifyedImageBtn;
    public HintMouseMover hintMouseMover;
    public PointsTextMover pointsTextMover;
    public Button[] setImgToDiffBtns;

    public UnsplashImageLoader unsplashImageLoader;
    public HeadappInputModule keyboardInput;

    public InputField ifCriticalComment;
    public TextMeshProUGUI speechOnOffButtonText;

    private RectTransform compareButtonRT;
    private SMEMCardScript compareScript;
    private CanvasGroup compareButtonCG, searchAreaCG, instructionTextCG;
    /// <summary>
    /// gamePuzzleSprites, gamePuzzleSpriteNames, pieceButtons and pieceScripts are parallel lists:
    /// index i in each refers to the card whose button is named i.ToString(), until that button is
    /// renamed "solved". In amImageImage mode the name list stays empty and is not read.
    /// </summary>
    List<Sprite> gamePuzzleSprites = new List<Sprite>();
    List<string> gamePuzzleSpriteNames = new List<string>();
    List<Button> pieceButtons = new List<Button>();
    /// <summary>
    /// Star GameObjects whose names ("star gray" or "star golden") record whether each star is
    /// currently shown gold; starAnims holds the matching Animator at the same index. Both lists
    /// are filled once and reused for every later puzzle.
    /// </summary>
    List<GameObject> stars = new List<GameObject>();
	List<Animator> starAnims = new List<Animator>();
    List<SMEMCardScript> pieceScripts = new List<SMEMCardScript>();
    /// <summary>
    /// Instruction texts already spoken, so each distinct text is read aloud only the first time
    /// SpeakInstructionText receives it.
    /// </summary>
    List<string> lastSpokenTexts = new List<string>();
    RectTransform comparePanelRT, screenRT;
    Vector2 screenSize;
    float spriteSize;
	/// <summary>
	/// Seconds used for the points animation and, doubled, as the longest time a wrong classic pair
	/// stays face up.
	/// </summary>
	float animationDuration = 1.7F;
    float fadeDuration = 0.5f;
    /// <summary>
    /// Last measured search area size. Update rebuilds the grid whenever the live size differs, and
    /// StartupGameManger resets this to zero so the grid is rebuilt for each new level.
    /// </summary>
    Vector2 searchAreaSize = Vector2.zero;

    private const string SHOW_IMAGE = "SHOW_IMAGE";
    private const string STAR_GRAY = "star gray";
    private const string STAR_GOLDEN = "star golden";
    private const string SPEAKER_BUTTON = "Speaker_Button";

    /// <summary>
    /// Set when the pool has no tiles; the next continue click then restarts the session instead of
    /// loading a puzzle.
    /// </summary>
    bool noImageTilesAvailable;
    bool inMakeAllStarsAppear;
    /// <summary>
    /// firstGuess and secondGuess record how many cards of the current trial are turned; the
    /// matching indices are parsed from the selected button's name.
    /// </summary>
    bool firstGuess, secondGuess;
    int firstGuessIndex, secondGuessIndex;
    string firstGuessPuzzlePieceName;
    ObdaRo.IImgSet lastDisplayedImgSet;
    string secondPuzzlePieceName;
    /// <summary>
    /// Index of the card the compare button asks for in standard mode, or -1 when no unsolved card
    /// remains; the reproduction hint animation points at this card.
    /// </summary>
    int secondPuzzlePieceNo;
    int countCorrectGuess;
    /// <summary>
    /// Matches that complete a round: every card in standard mode, every pair in classic mode.
    /// </summary>
    int numCorrectSol;
    /// <summary>
    /// True while a turn coroutine waits for a card flip; OnPuzzlePieceClick uses it to refuse
    /// clicks during flips.
    /// </summary>
    bool puzzelIsRotating;
    /// <summary>
    /// Cleared while a click is being handled and set again when the handler or flip is done.
    /// </summary>
    bool canClick;
    /// <summary>
    /// Set by a further click while a wrong classic pair is shown, which ends the wait before the
    /// pair is turned back.
    /// </summary>
    bool turnBackNow;
    DateTime acquisitionStartTime;
    /// <summary>
    /// True from StartupGameManger in standard mode until HideAllPieces has turned every card back;
    /// while set, clicking a card only magnifies it or speaks it.
    /// </summary>
    bool memorizePhase;
    HA_SMEM_Result currentResult;
    Coroutine crPlayAquiHintAnimation;
    Coroutine crPlayReproHintAnimation;
    /// <summary>
    /// Set after the first card of a standard trial so no other card can be clicked;
    /// MarkFirstUnsolvedPiece clears it when the next target is ready.
    /// </summary>
    bool trialEnded;
    /// <summary>
    /// DateTime.MinValue, which is also the default, means no pause is running; Update uses this to
    /// decide whether the minus key starts or ends a pause.
    /// </summary>
    DateTime pauseStartTime;
    Button buttonBeforePause;
    bool trainingDurationIsOver;
    /// <summary>
    /// Read by Update to step the shared alpha of the search area, compare button and instruction
    /// text.
    /// </summary>
    bool fadeIn, fadeOut;

    // constants
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] {
            "MsgDiffStay", // 0 Bleibt im selben Schwierigkeitsgrad 
            "MsgStarUp",   // 1 Level nicht geändert, neuer Stern vergeben
            "MsgStarDown", // 2 Level nicht geändert, Stern abgezogen
            "MsgLevelUp",  // 3 Level im selben Schwierigkeitsgrad geändert
            "unused",
            "MsgLevelDown",  // 5 Level im selben Schwierigkeitsgrad geändert
            "MsgDiffUp",   // 6 In höheren Schwierigkeitsgrad gewechselt
            "MsgDiffDown", // 7 In niedrigeren Schwierigkeitsgrad gewechselt
            "MsgMaxReached", // 8 höchste Schwierigkeitsgrad und höchstes Level erreicht 
            "MsgMinReached"}; // 9 niedrigste Schwierigkeitsgrad und niedrigstes Level erreicht

    /// <summary>
    /// Indexed by (int)HA_LevelChangeKind, like LEVELCHANGE_MARKER_NAMES, so both arrays must
    /// follow the enum's order. EvaluateAndSaveResult only checks whether an entry is greater than
    /// entry 0: kinds 0 to 2 skip the result message and load the next puzzle at once, while kinds
    /// 3 to 9 show it.
    /// </summary>
    private static readonly float[] AUTOCLICK_CONT_SEC = new float[] { // duration in seconds after meassage panel is closed automatically 0:inactive
            0,  // 0 Bleibt im selben Schwierigkeitsgrad 
            0,   // 1 Level nicht geändert, neuer Stern vergeben
            0,   // 2 Level nicht geändert, Stern abgezogen
            20,   // 3 Level im selben Schwierigkeitsgrad geändert
            20,
			20,  // 5 Level im selben Schwierigkeitsgrad geändert
            20,   // 6 In höheren Schwierigkeitsgrad gewechselt
            20, // 7 In niedrigeren Schwierigkeitsgrad gewechselt
            20, // 8 höchste Schwierigkeitsgrad und höchstes Level erreicht 
            20}; // 9 niedrigste Schwierigkeitsgrad und niedrigstes Level erreicht

    /// <summary>
    /// Shorthands for the singletons used throughout: tp is TextParser.Instance and ds is
    /// SMEMDataSaver.instance, which holds the level, difficulty, points, star count and image
    /// pool.
    /// </summary>
    TextParser tp { get { return TextParser.Instance; } }
    SMEMDataSaver ds { get { return SMEMDataSaver.instance; } }

    /// <summary>
    /// Caches components before Start. The compare button gets its own SMEMCardScript here, and a
    /// CanvasGroup is added if it is missing because the fades and Update write its alpha.
    /// screenSize comes from the magnified image button's rect and is used to turn canvas positions
    /// into centered coordinates for the hint and points animations.
    /// </summary>
    void Awake()
    {
        compareButtonRT = compareButton.gameObject.GetComponent<RectTransform>();
        comparePanelRT = compareButtonRT.parent as RectTransform;
        compareButtonCG = compareButton.gameObject.GetComponent<CanvasGroup>();
        if (compareButtonCG == null)
            compareButtonCG = compareButton.gameObject.AddComponent<CanvasGroup>();
        compareScript = compareButton.gameObject.AddComponent<SMEMCardScript>();
        searchAreaCG = searchArea.gameObject.GetComponent<CanvasGroup>();
        instructionTextCG = instructionText.gameObject.GetComponent<CanvasGroup>();
        screenRT = magnifyedImageBtn.gameObject.GetComponent<RectTransform>();
        screenSize = screenRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    /// <summary>
    /// Sets up text and speech for the scene, hides the difficulty buttons, and hides the speech
    /// toggle in amImageImage mode. It then records the level change time and starts the first
    /// puzzle.
    /// </summary>
    void Start()
    {
        tp.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        foreach (Button b in setImgToDiffBtns) {
            b.gameObject.SetActive(false);
        }
        
        SetSpeechIsOnIcon();
        speechOnOffButtonText.transform.parent.gameObject.SetActive(CurrentParam.AphasiaMode != SMEM_AphasiaMode.amImageImage);

        ds.lastTimeOfLevelChange = DateTime.Now;
        LoadPuzzle();
    }

    /// <summary>
    /// Starts each new puzzle; the continue button and the level dialogs also call it. The work
    /// runs in the PrepareGameSprites coroutine because tiles may first have to be downloaded.
    /// </summary>
    public void LoadPuzzle()
    {
        WriteDebugLog("LoadPuzzle");
        StartCoroutine (PrepareGameSprites());
    }

    /// <summary>
    /// Labels the four difficulty buttons E, M, H and C, and brackets the one that matches the
    /// shown image set's difficulty; for index 2 the label becomes "&gt;H&lt;". Needs
    /// lastDisplayedImgSet and at least four buttons.
    /// </summary>
    void UpdateSetDifficultyButtonTexts() {
        int[] diffIdxs = new int[] {0,1,2,3};
        string[] diffDescriptions = new string[] {"E", "M", "H", "C"};
        foreach (int diff in diffIdxs) {
            string btnText = diffDescriptions[diff];
            if (diff == lastDisplayedImgSet.GetDifficultyIdx()) {
                btnText = ">"+btnText+"<";
            }
            setImgToDiffBtns[diff].GetComponentInChildren<Text>().text = btnText;
        }
    }

    /// <summary>
    /// Runs at every puzzle start, so old listeners are removed before the new ones are added. A
    /// click runs setImgDifficulty on the current image set with that button's index and relabels
    /// the buttons when it calls back.
    /// </summary>
    void PrepareSetDifficultyButtons() {
        foreach (int i in new int[] {0,1,2,3}) {
            setImgToDiffBtns[i].onClick.RemoveAllListeners();
            // The copy gives each listener its own index value.
            int btnIndexCpy = i;
            setImgToDiffBtns[i].onClick.AddListener(() => {
                StartCoroutine(
                    lastDisplayedImgSet.setImgDifficulty(
                        btnIndexCpy, UserDataSaver.instance.choosenUser,
                        () => {
                            UpdateSetDifficultyButtonTexts();
                        }
                    )
                );
            });

            UpdateSetDifficultyButtonTexts();
        }
    }

    /// <summary>
    /// Per-puzzle UI setup, run before the tiles load. For a right neglect side it moves the coin,
    /// score, stars, pause button, compare area, search area and bottom controls to the front of
    /// their parents' child order. It then resets the score text, hides the instruction, colors the
    /// compare area and sets the three faded groups to alpha 0 so Update can fade them in.
    /// </summary>
    void CalculateSpriteSize()
    {
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight) {
            coin.parent.SetSiblingIndex(0);
            scoreText.transform.parent.SetSiblingIndex(1);
            starsPanel.transform.parent.SetSiblingIndex(2);
            pauseButton.transform.parent.SetSiblingIndex(3);
            compareAreaPanel.transform.SetSiblingIndex(0);
            searchArea.transform.parent.SetSiblingIndex(1);
            continueButton.transform.parent.SetSiblingIndex(0);
            setImgToDiffBtns[0].transform.parent.SetSiblingIndex(1);
            speechOnOffButtonText.transform.parent.parent.SetSiblingIndex(2);
            backButton.transform.parent.SetSiblingIndex(3);
        }

        tp.SetTextToValue(scoreText, ds.GamePoints.ToString());
        instructionText.gameObject.SetActive(false);
        compareAreaPanel.GetComponent<Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
        BrandButtonColors(compareButton, HABranding.mainColor);

        // The compare area exists only in standard mode; classic mode compares two cards inside
        // the grid.
        compareAreaPanel.SetActive(CurrentParam.GameMode == SMEM_GameMode.gmStandard);
        compareButtonCG.alpha = instructionTextCG.alpha = searchAreaCG.alpha = 0;
        starsPanel.gameObject.SetActive (starAnims.Count > 0);
        scoreText.text = ds.GamePoints.ToString();
    
        // The magnified image button uses one translucent gray for its normal, highlighted and
        // pressed states, so its look stays the same when clicked.
        ColorBlock cb = magnifyedImageBtn.colors;
        cb.pressedColor = cb.highlightedColor = cb.normalColor = new Color(0.8F, 0.8F, 0.8F, 0.8F);
        magnifyedImageBtn.colors = cb;
        WriteDebugLog("end of CalculateSpriteSize ()");
    }

    /// <summary>
    /// The main brand color gives pale buttons: saturation 0.1 normally and 0.3 when selected,
    /// pressed or highlighted. Any other color gives saturation 0.8 normally and the full color in
    /// those states.
    /// </summary>
    void BrandButtonColors(Button btn, Color toColor) {
        ColorBlock cb = btn.colors;
        if (toColor == HABranding.mainColor) {
            cb.normalColor = cb.disabledColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
            cb.selectedColor = cb.pressedColor = cb.highlightedColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.3f);
        } else {
            cb.normalColor = cb.disabledColor = ColorCalc.SetSaturation(toColor, 0.8f);
            cb.selectedColor = cb.pressedColor = cb.highlightedColor = toColor;
        }
        btn.colors = cb;
    }
    /// <summary>
    /// Clears the previous puzzle, works out how many tiles the level needs and requests them from
    /// the image pool; the loading panel is shown only when the pool says a download is needed. On
    /// success the first tile's image set becomes lastDisplayedImgSet, a new result is created for
    /// it, and OnGameSpritesReady builds the cards. On failure the empty-pool message is shown.
    /// </summary>
    public IEnumerator PrepareGameSprites ()
    {
        WriteDebugLog ("Start PrepareGameSprites ()");
		CalculateSpriteSize();
		gamePuzzleSprites.Clear();
        gamePuzzleSpriteNames.Clear();
        messagePanel.gameObject.SetActive(false);

		foreach(RectTransform child in searchArea.GetComponent<RectTransform>())
			Destroy(child.gameObject);

        SMEMDataSaver data = ds;
        instructionText.gameObject.SetActive(false);

        compareButton.gameObject.SetActive(false);
        memorizeText.gameObject.SetActive(false);

        // PUZZLE_GAME_BTN_COUNT is indexed by game mode and level. Classic mode needs only half as
        // many distinct tiles because each one appears twice, so 8 buttons need 4 tiles.
        int numberOfImages = PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, data.level];

        int numberOfPairs = CurrentParam.GameMode == SMEM_GameMode.gmClassic ? numberOfImages / 2 : numberOfImages;

        int dloadImgs = numberOfPairs;
        // When the player is one star short of StarsPerLevel, the second count passed to
        // GetImageTiles comes from the next level's button count, and level 7 wraps to 0. The
        // first count stays at the current level.
        if (ds.CurrentPuzzleLevelStars == CurrentParam.StarsPerLevel - 1) {
            int nlLevelIdx = data.level + 1;
            if (nlLevelIdx >= 8) {
                nlLevelIdx = 0;
            }
            numberOfImages = PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, nlLevelIdx];
            dloadImgs = CurrentParam.GameMode == SMEM_GameMode.gmClassic ? numberOfImages / 2 : numberOfImages;
        }

        // Image-image mode accepts every tile. The other modes need tiles with complete labels
        // because the labels are shown or spoken.
        ImageLabelStatus wantedLabelStatus = (CurrentParam.AphasiaMode == SMEM_AphasiaMode.amImageImage) ? ImageLabelStatus.All : ImageLabelStatus.WithCompleteLabels;
        string patientSpeech = CurrentPatient.speech;
        if (data.imgPool.DownloadNeededForGetImageTiles(numberOfPairs, data.difficulty, wantedLabelStatus, patientSpeech)) {
            SceneFader.instance.ShowLoadingPanel();  
        }
        WriteDebugLog ("PrepareGameSprites (), before data.imgPool.getNextImg()");
        yield return data.imgPool.GetImageTiles(
            numberOfPairs, dloadImgs,
            data.difficulty, wantedLabelStatus, patientSpeech, 
            (tileList) => {
                SceneFader.instance.HideLoadingPanel();
                WriteDebugLog("PrepareGameSprites (), after data.imgPool.getNextImg()");
                searchArea.GetComponent<CanvasGroup>().alpha = 0F;

                // we simply take the ImgSet from the first tile,
                // ds.imgPool guarantees that all of them are from the same ImgSet
                lastDisplayedImgSet = tileList[0].GetParent();
                currentResult = data.CreateAndAppendResult(lastDisplayedImgSet);
                this.OnGameSpritesReady(tileList);
            },
            () => {
                SceneFader.instance.HideLoadingPanel();
                ShowEmptyPoolMessage();
            }
        );
		WriteDebugLog ("end of PrepareGameSprites ()");
	}

    /// <summary>
    /// Flags that no tiles are available and shows the message with the continue button selected;
    /// OnGameContinueButtonClicked then restarts the session and returns to module choice.
    /// </summary>
    private void ShowEmptyPoolMessage() {
        noImageTilesAvailable = true;
        messagePanel.ShowMessage(
            tp.GetValueModule("ATFOTrainingScene", "MsgNoTileAvailable", "HeadApp"),
            true, null, 0,0,0,
            TextAlignmentOptions.Center
        );
        continueButton.gameObject.SetActive(true);
        keyboardInput.SelectButton(continueButton);
    }

	/// <summary>
	/// Fills the sprite and name lists for the level's button count, then shuffles them and builds
	/// the layout. In classic mode the tile index restarts halfway, so 8 buttons use tiles
	/// 0,1,2,3,0,1,2,3. The two copies of a tile share one Sprite name, and that name is what
	/// matching compares.
	/// </summary>
	public void OnGameSpritesReady(List<ImgTile> imgTiles)
	{
		WriteDebugLog ("start of OnGameSpritesReady ()");

        int tileIdx = 0;
		int numberOfImages = PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, currentResult.CurrentLevel];

        bool firstHalf = true; // in class mode images have to be duplicated, first half and second half
		for (int ti = 0; ti < numberOfImages; ti++) {
            if (CurrentParam.GameMode == SMEM_GameMode.gmClassic && tileIdx == numberOfImages / 2) {
                tileIdx = 0;
                firstHalf = false;
            }

            WriteDebugLog("assigning gamePuzzleSprite: " + tileIdx);
            Sprite tileSprite = imgTiles[tileIdx].GetSprite();
            gamePuzzleSprites.Add(tileSprite);
            // Names are kept only in modes that show words. In classic mode the first copy gets
            // the label and the second gets SHOW_IMAGE, which makes LayoutPuzzle show the image;
            // word-word mode labels both copies. Literal "\n" sequences in labels become line
            // breaks.
            if (CurrentParam.AphasiaMode != SMEM_AphasiaMode.amImageImage) {
                if (CurrentParam.AphasiaMode == SMEM_AphasiaMode.amWordWord || firstHalf) {
                    gamePuzzleSpriteNames.Add(imgTiles[tileIdx].GetLabel().Replace (@"\n", "\n"));
                } else {
                    gamePuzzleSpriteNames.Add(SHOW_IMAGE);
                }
            }
            tileIdx++;
		}
		// The name list is passed in with the sprites. Later code reads gamePuzzleSprites[i] and
		// gamePuzzleSpriteNames[i] as one card, so both lists must end up in the same order.
		gamePuzzleSprites.MultiListShuffle(gamePuzzleSpriteNames);
		WriteDebugLog ("All sprites addigned and shuffeld");
		WriteDebugLog ("end of OnGameSpritesReady ()");
		this.LayoutPuzzle();
	}

	/// <summary>
	/// Creates one button per card in searchArea, named by its index; a click calls
	/// OnPuzzlePieceClick with that index. Word faces are used in word-image and word-word modes
	/// and in classic image-word mode. SHOW_IMAGE entries fall through to the image face. With TTS
	/// and auditive mode in classic mode, the word face is a speaker sprite that carries the text.
	/// Every card starts on its difficulty back side.
	/// </summary>
	private void LayoutPuzzle()
	{
		WriteDebugLog ("start LayoutPuzzle");
        // Closes any magnified image left open from the previous puzzle.
        OnMagnifyedImageBtnClicked();
        searchArea.GetComponent<CanvasGroup>().alpha = 0;
        RectTransform searchAreaRT = searchArea.GetComponent<RectTransform>();
        pieceButtons.Clear();
        pieceScripts.Clear();
        WriteDebugLog("LayoutPuzzle: buttons are instantiated");
        int numberOfImages = PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, currentResult.CurrentLevel];
        for (int i = 0; i < numberOfImages; i++) {
            Button pieceButton = Instantiate(puzzleButtonPrefab, searchAreaRT);
            pieceButton.onClick.RemoveAllListeners();
            int btnNo = i;
            pieceButton.onClick.AddListener(() => {
                this.OnPuzzlePieceClick(btnNo);
            });
            pieceButton.name = i.ToString();
            pieceButton.gameObject.SetActive(true);
            BrandButtonColors(pieceButton, HABranding.mainColor);
            pieceButtons.Add(pieceButton);

            SMEMCardScript cardScript = pieceButton.gameObject.AddComponent<SMEMCardScript>();
            if (CurrentParam.AphasiaMode == SMEM_AphasiaMode.amWordImage ||
                    CurrentParam.AphasiaMode == SMEM_AphasiaMode.amWordWord ||
                    (CurrentParam.AphasiaMode == SMEM_AphasiaMode.amImageWord && CurrentParam.GameMode == SMEM_GameMode.gmClassic)
                ) {
                // only with  words as pictures or with images side if they are forwarded to textside, TTS is used for A1, A3 and A4
                if (gamePuzzleSpriteNames[i] != SHOW_IMAGE) {
                    if (tp.IsTTSAvailable && CurrentParam.AuditiveMode && CurrentParam.GameMode == SMEM_GameMode.gmClassic) {
                        cardScript.SetFrontSideSprite(HA_UI_Helpers.GetResourceSprite(SPEAKER_BUTTON, "Sprites/Main/Elements/Buttons"), false, gamePuzzleSpriteNames[i]);
                    } else {
                        cardScript.SetFrontSideText(gamePuzzleSpriteNames[i], false);
                    }
                    pieceScripts.Add(cardScript);
                    cardScript.SetBackSideSprite(currentDifficultyImages[currentResult.CurrentDifficulty], true);
                    continue;
                }
            }
            cardScript.SetFrontSideSprite(gamePuzzleSprites[i], false);
            pieceScripts.Add(cardScript);
            cardScript.SetBackSideSprite(currentDifficultyImages[currentResult.CurrentDifficulty], true);
        }
		starsPanel.gameObject.SetActive(true);
		// Stars are created only once. They start almost invisible at alpha 0.01 until
		// MakeAllStarsAppear fades them in.
		if (starAnims.Count == 0) {
			RectTransform starsPanelRT = this.starsPanel.GetComponent<RectTransform>();
			foreach(RectTransform child in starsPanelRT) Destroy(child.gameObject);
			for (int i = 0; i < CurrentParam.StarsPerLevel; i++) {
				Image star = Instantiate(starImagePrefab) as Image;
				star.name=STAR_GRAY;
				star.gameObject.SetActive(true);
				star.transform.SetParent(starsPanelRT,false);
				star.canvasRenderer.SetAlpha(0.01f);
                stars.Add(star.gameObject);
				Animator sc = star.gameObject.GetComponentInChildren<Animator>();
				starAnims.Add(sc);
			}
			StartCoroutine(this.MakeAllStarsAppear());
		}
		StartCoroutine(this.ShowGoldenStars());
		// Standard mode opens with the memorize phase and the continue button. With a memorize
		// limit, the button clicks itself after the limit times the card count in seconds, for
		// example 3 × 6 = 18, without a stop button. Classic mode has no memorize phase.
		if (CurrentParam.GameMode == SMEM_GameMode.gmStandard) {
            continueButton.gameObject.SetActive(true);
            keyboardInput.SelectButton(continueButton);
			memorizeText.gameObject.SetActive(true);
			if (CurrentParam.MemorizeTimelimit > 0) {
				AutoOnGameContinueButtonClicked(CurrentParam.MemorizeTimelimit * numberOfImages, false);
            }
		}
		else {
			continueButton.gameObject.SetActive(false);
			memorizeText.gameObject.SetActive(false);
        }
		WriteDebugLog ("end of LayoutPuzzle ()");
        StartupGameManger();
	}

	/// <summary>
	/// Fades each star in, 0.05 s apart. inMakeAllStarsAppear makes ShowGoldenStars wait until this
	/// has finished.
	/// </summary>
	private IEnumerator MakeAllStarsAppear()
	{
		inMakeAllStarsAppear = true;
		foreach (Animator sa in starAnims) {
			sa.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1, 0.3F, true);
			yield return new WaitForSeconds(0.05F);
		}
		inMakeAllStarsAppear = false;
	}
	
	/// <summary>
	/// Brings the stars in line with the result's star count N, clamped to the number of stars (a
	/// count of 5 with 3 stars gives 3). Gray stars below N play the give animation, and golden
	/// stars at N or above play the remove animation. The star's name records its state, so a star
	/// already in the right state is not animated again.
	/// </summary>
	private IEnumerator ShowGoldenStars()
	{
		while (inMakeAllStarsAppear) yield return new WaitForSeconds(0.1F);

        if (ds.CurrentPuzzleLevelStars < 0) ds.CurrentPuzzleLevelStars = 0;
		int goldenStarsToShow = Mathf.Clamp(currentResult.CurrentPuzzleLevelStarCount,0,starAnims.Count);
		for (int i = 0; i < goldenStarsToShow; i++) {
            if (stars[i].name == STAR_GRAY) {
    			starAnims[i].Play("GiveStarAnimation");
    			stars [i].name = STAR_GOLDEN;
    			yield return new WaitForSeconds(0.1F);
            }
		}
		for (int i = goldenStarsToShow; i < starAnims.Count; i++) {
            if (stars[i].name == STAR_GOLDEN) {
                starAnims[i].Play("RemoveStarAnimation");
    			stars [i].name = STAR_GRAY;
    			yield return new WaitForSeconds(0.1F);
            }
		}
		float dly = 40F * Time.smoothDeltaTime;
		yield return new WaitForSeconds(dly);
	}
  
    public void OnGameBackButtonClicked()
	{
        SceneFader.instance.LoadSceneBefore(backButton, true);
    }
  
    /// <summary>
    /// Turns on the continue button's automatic click; a value of zero or less leaves the button
    /// unchanged.
    /// </summary>
    void AutoOnGameContinueButtonClicked(float afterSeconds, bool withStop = true)
	{
        if (afterSeconds > 0) {
            continueButton.AutoContinueDuration = afterSeconds;
            continueButton.AutoContinueWithStopButton = withStop;
            continueButton.AutoContinueEnabled = true;
        }
    }
    
    /// <summary>
    /// Cancels any pending automatic click first. When training time is over or no tiles were
    /// available, the session is restarted and the module choice scene is loaded. Otherwise the
    /// click ends the memorize phase or, after a result, loads the next puzzle.
    /// </summary>
    public void OnGameContinueButtonClicked()
	{
        WriteDebugLog("OnGameContinueButtonClicked");
        continueButton.AutoContinueEnabled = false;
        if (trainingDurationIsOver || noImageTilesAvailable) {
            ds.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
            return;
        }
		if (memorizePhase)
			ClickToEndMemorize();
		else
			LoadPuzzle();
	}

	/// <summary>
	/// Logs the given position together with the turn counter and click flags; NumTurns is logged
	/// as 0 until a result exists.
	/// </summary>
	public void WriteDebugLog(string pos) {
        int numTurns = 0;
        if (currentResult!=null) numTurns = currentResult.NumTurns;
		Debug.Log (String.Format ("Time:{0:mm:ss,f}; Pos:{1}; NumTurns:{2}; CountCorrectGuess:{3}; numCorrectSol:{4}\nCanClick:{5}; firstPuzzlePieceName:{6}; secondPuzzlePieceName:{7}; searchArea.alpha:{8}; turnBackNow:{9}"
            , DateTime.Now, pos, numTurns, countCorrectGuess, numCorrectSol, canClick, firstGuessPuzzlePieceName, secondPuzzlePieceName, searchArea.GetComponent<CanvasGroup>().alpha, turnBackNow));
	}

    HA_SMEM_Param CurrentParam {
        get { return ds.current_SMEM_Param; }
    }

    HA_Patient CurrentPatient {
        get { return UserDataSaver.instance.choosenUser.patient; }
    }

	/// <summary>
	/// Resets the guess state for a new puzzle, restarts the training timer and starts fading in
	/// the search area. Standard mode turns every card face up for memorizing. On level 0 only, it
	/// also shows and speaks the instruction, starts the hint animation and takes the memorize
	/// start time. Classic mode fades in face-down cards, expects half the card count as pairs and
	/// selects the first card.
	/// </summary>
	public void StartupGameManger()
	{
        firstGuessPuzzlePieceName = secondPuzzlePieceName = "";
		firstGuess = secondGuess = false;
		countCorrectGuess = 0;
        PrepareSetDifficultyButtons();
        tp.Silence();
        TrainingStartedMeasureTime();
        WriteDebugLog ("Start StartupGameManger ()");
        fadeIn = true;
        searchAreaSize = Vector2.zero;

		if (CurrentParam.GameMode == SMEM_GameMode.gmStandard) {
			StartCoroutine(ShowAllPieces());
            if (currentResult.CurrentLevel == 0) {
                EndAquiHintAnimation();
                crPlayAquiHintAnimation = StartCoroutine(PlayAquiHintAnimation(continueButton));
                instructionText.gameObject.SetActive(true); 
                // Aphasia modes numbered below amWordImage get the image instruction and the rest
                // get the word instruction, so this relies on the enum's numeric order.
                if ((int)currentResult.GetParam ().AphasiaMode < (int)SMEM_AphasiaMode.amWordImage) {
                    SpeakInstructionText (tp.GetValue ("InstructionMemorizeImages"));
                } else {
                    SpeakInstructionText (tp.GetValue ("InstructionMemorizeWords"));
                }
                acquisitionStartTime = DateTime.Now;
            }
            numCorrectSol = pieceButtons.Count;
            keyboardInput.SelectButton(continueButton);
            memorizePhase = true;
            WriteDebugLog("end StartupGameManger: gameMode=Standard");
		}
		else {
			StartCoroutine(FadeinAllPieces());
			memorizePhase = false;
            numCorrectSol = pieceButtons.Count / 2;
            keyboardInput.SelectButton(pieceButtons[0]);
            WriteDebugLog("end StartupGameManger: gameMode=Classic");
		}
        canClick = true;
	}

    /// <summary>
    /// Sets the instruction text every time, but speaks it only the first time that exact text
    /// arrives here.
    /// </summary>
    void SpeakInstructionText(string text) {
        tp.SetTextToValue(instructionText, text);
        if (lastSpokenTexts.IndexOf(text) == -1) {
            tp.SpeakTextOfAllChilds(instructionText.transform.parent.gameObject);
            lastSpokenTexts.Add (text);
        }
    }
    
	/// <summary>
	/// Ends the memorize phase: stops the continue hint and hides the button. On level 0 it shows
	/// and speaks the find instruction chosen by aphasia mode, using the "Auditive" key variant
	/// when TTS and auditive mode are on. It also starts the pointing hint and adds the memorize
	/// time in whole seconds (12.6 s gives 13). HideAllPieces then turns the cards back and picks
	/// the first target.
	/// </summary>
	public void ClickToEndMemorize()
    {
        EndAquiHintAnimation();
        continueButton.gameObject.SetActive(false);
        memorizeText.gameObject.gameObject.SetActive(false);
        if (currentResult.CurrentLevel == 0) {
            instructionText.gameObject.SetActive(true);
            string langKey = null;
            switch (currentResult.GetParam().AphasiaMode) {
                case SMEM_AphasiaMode.amImageImage:
                    langKey = "InstructionFindImageImage";
                    break;
                case SMEM_AphasiaMode.amImageWord:
                    langKey = "InstructionFindImageWord";
                    break;
                case SMEM_AphasiaMode.amWordImage:
                    langKey = "InstructionFindWordImage";
                    break;
                case SMEM_AphasiaMode.amWordWord:
                    langKey = "InstructionFindWordWord";
                    break;
            }
            if (tp.IsTTSAvailable && currentResult.GetParam().AuditiveMode) {
                langKey += "Auditive";
            }
            SpeakInstructionText(tp.GetValue(langKey));
            EndReproHintAnimation();
            crPlayReproHintAnimation = StartCoroutine(PlayReproHintAnimation());
            TimeSpan acquitisionDuration = DateTime.Now.Subtract(acquisitionStartTime);
            currentResult.AcquisitionTime += Convert.ToInt32(acquitisionDuration.TotalSeconds);
        }
        else {
            instructionText.gameObject.SetActive(false);
        }

        StartCoroutine(
            HideAllPieces(currentDifficultyImages[currentResult.CurrentDifficulty])
        );
    }

    public void EndAquiHintAnimation() {
        if (crPlayAquiHintAnimation != null) {
            StopCoroutine(crPlayAquiHintAnimation);
            crPlayAquiHintAnimation = null;
        }
    }

    /// <summary>
    /// Every 10 seconds during the memorize phase, moves the hint pointer to the given button,
    /// starting half a screen width to its left. It ends once training time is over or memorizing
    /// has ended. Positions are shifted by half the screen size into centered coordinates.
    /// </summary>
    IEnumerator PlayAquiHintAnimation(Button dest) {
        while (true)
        {
            yield return new WaitForSeconds(10f);
            if (trainingDurationIsOver || !memorizePhase) {
                yield break;
            }
            Vector2 pos = dest.gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize/2;
            Vector3 movepos = new Vector3 (pos.x, pos.y, 0);
            movepos.x -= screenSize.x/2f;
            hintMouseMover.MoveToGameObjectAndClick(movepos, pos, true, true);
        }
    }

    public void EndReproHintAnimation() {
        if (crPlayReproHintAnimation != null) {
            StopCoroutine(crPlayReproHintAnimation);
            crPlayReproHintAnimation = null;
        }
    }

    /// <summary>
    /// Every 10 seconds, moves the hint pointer up to the current target card, flips it face up and
    /// flips it back 1.5 s later. It stops once secondPuzzlePieceNo is out of range, which happens
    /// when ChooseRandomSpriteIdx finds no unsolved card and returns -1.
    /// </summary>
    IEnumerator PlayReproHintAnimation() {
        while (true)
        {
            yield return new WaitForSeconds(10f);
            if (trainingDurationIsOver || secondPuzzlePieceNo < 0 
                    || secondPuzzlePieceNo >= pieceButtons.Count) {
                yield break;
            }
            Vector2 pos = pieceButtons[secondPuzzlePieceNo].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize/2;
            Vector3 movepos = new Vector3 (pos.x, pos.y, 0);
            movepos.y -= screenSize.y/2f;
            hintMouseMover.MoveToGameObjectAndClick(movepos, pos, true, true);
            yield return new WaitForSeconds(1.5f);
            if (trainingDurationIsOver) {
                yield break;
            }
            StartCoroutine(
                TurnPuzzleButtonUp(secondPuzzlePieceNo)
            );
            yield return new WaitForSeconds(1.5f);
            if (trainingDurationIsOver) {
                yield break;
            }
            StartCoroutine(
                TurnPuzzleButtonBack(secondPuzzlePieceNo)
            );
        }
    }

	/// <summary>
	/// Starts a flip for each card 0.05 s apart, without waiting for each flip to finish.
	/// </summary>
	private IEnumerator ShowAllPieces()
	{
		for (int i = 0; i < pieceButtons.Count; i++) {
            StartCoroutine(TurnPuzzleButtonUp(i));
			yield return new WaitForSeconds(0.05F);
		}
	}

	/// <summary>
	/// Sets fadeIn on each card script 0.05 s apart; the card script performs the fade itself.
	/// </summary>
	private IEnumerator FadeinAllPieces()
	{
		for (int i = 0; i < pieceScripts.Count; i++) {
            pieceScripts[i].fadeIn = true;
			yield return new WaitForSeconds(0.05F);
		}
	}

	/// <summary>
	/// Turns the cards back 0.1 s apart, then picks the first target. memorizePhase is cleared only
	/// after that, so clicks during the hiding still just magnify or speak.
	/// </summary>
	private IEnumerator HideAllPieces(Sprite puzzleBackgroundImage)
	{
        WriteDebugLog("HideAllPieces");
		for (int i = 0; i < pieceButtons.Count; i++) {
            StartCoroutine(TurnPuzzleButtonBack(i));
			yield return new WaitForSeconds(0.1F);
            if (trainingDurationIsOver) {
                yield break;
            }
		}
		yield return ChooseNextSprite();
		memorizePhase = false;
	}

	/// <summary>
	/// Picks a random unsolved card, shows its image, word or speaker face on the compare button,
	/// and stores that card's sprite name as the name the next guess must match. With no unsolved
	/// card left it only re-enables clicks. After the compare button fade it clears the guess flags
	/// and selects an unsolved card.
	/// </summary>
	private IEnumerator ChooseNextSprite()
	{
        WriteDebugLog("ChooseNextSprite ()");
        turnBackNow = false;
		int puzzLePieceNo = ChooseRandomSpriteIdx();
		if (puzzLePieceNo == -1) {
			canClick = true;
			yield break;
        }
        compareButton.interactable = true;

        if (CurrentParam.AphasiaMode == SMEM_AphasiaMode.amWordImage || CurrentParam.AphasiaMode == SMEM_AphasiaMode.amImageImage) {
            compareScript.SetFrontSideSprite(gamePuzzleSprites[puzzLePieceNo], true);
        } else {
            // In word-showing modes the compare button can be clicked only when TTS can speak its
            // text.
            compareButton.interactable = tp.IsTTSAvailable;
            string speakText = "[{500}]" + gamePuzzleSpriteNames[puzzLePieceNo];
            if (tp.IsTTSAvailable && CurrentParam.AuditiveMode) {
                compareScript.SetFrontSideSprite(HA_UI_Helpers.GetResourceSprite(SPEAKER_BUTTON, "Sprites/Main/Elements/Buttons"), true, speakText);
            } else {
                compareScript.SetFrontSideText(gamePuzzleSpriteNames[puzzLePieceNo], true);
            }
        }

        secondPuzzlePieceName = gamePuzzleSprites[puzzLePieceNo].name;
        compareButton.gameObject.SetActive(true);
        compareButtonCG.CrossFadeAlpha(1, ds.TurnFadeDuration, true, this);
        yield return new WaitForSeconds(ds.TurnFadeDuration);
        if (trainingDurationIsOver) {
            yield break;
        }
        firstGuess = secondGuess = false;
        MarkFirstUnsolvedPiece();
		canClick = true;
		WriteDebugLog("ChooseNextSprite");
	}
	
	/// <summary>
	/// Returns a random index of a card not named "solved", or -1 when every card is solved; the
	/// result is also stored in secondPuzzlePieceNo. Draws repeat until an unsolved card is hit, so
	/// with one card left among n the expected number of draws is n.
	/// </summary>
	private int ChooseRandomSpriteIdx()
	{
		secondPuzzlePieceNo = -1;

        bool anyButtonLeft = false;
        foreach (Button b in pieceButtons) {
            if (b.name!="solved") {
                anyButtonLeft = true;
                break;
            }
        }

        // search is O(n*n) in the worst case. However, this should be a rare occurence
        while (anyButtonLeft && secondPuzzlePieceNo == -1) {
            secondPuzzlePieceNo = UnityEngine.Random.Range(0, pieceButtons.Count);
            if (pieceButtons[secondPuzzlePieceNo].name=="solved") {
                secondPuzzlePieceNo = -1;
            }
        }
        return secondPuzzlePieceNo;
	}

	/// <summary>
	/// Clears trialEnded and keeps keyboard focus on the current button if it is an unsolved card
	/// other than skipIndex. Otherwise it focuses the first such card. When every card is solved,
	/// nothing is selected.
	/// </summary>
	void MarkFirstUnsolvedPiece(int skipIndex=-1) {
        trialEnded = false;
		bool btnSelected = false;
        for (int i = 0; i < pieceButtons.Count; i++) {
            if (i != skipIndex && pieceButtons[i].name != "solved" && keyboardInput.CurrentSelectedButton == pieceButtons[i]) {
                keyboardInput.SelectButton(pieceButtons[i]);
                btnSelected = true;
                WriteDebugLog ("previous button selected, idx: " + i);
                break;
            }
        }
		if (!btnSelected) {
			for (int i = 0; i < pieceButtons.Count; i++) {
				if (i != skipIndex && pieceButtons[i].name != "solved") {
                    keyboardInput.SelectButton(pieceButtons[i]);
					WriteDebugLog ("first button selected");
					return;
				}
			}
		}
	}

    /// <summary>
    /// Adds the pause length in whole seconds to the result, resets pauseStartTime to mark the
    /// pause as over, and restores focus to the button used before the pause.
    /// </summary>
    public void OnPauseFinished() {
        currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");
    }

    /// <summary>
    /// No pause starts once training time is over. The pause images run until ds.TrainingEndTime or
    /// until ended, and then call OnPauseFinished.
    /// </summary>
    public void OnPauseButtonClick() {
        if (trainingDurationIsOver) {
            return;
        }
		pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(ds.TrainingEndTime,() => OnPauseFinished());
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
	}

    ObdaRo.IImgSet criticalImgSet;

    /// <summary>
    /// Toggles the comment field. The image set is captured when the field opens, so a comment
    /// posted later refers to the set shown at that moment even if another puzzle has loaded since.
    /// </summary>
    public void OnMarkAsCriticalClick() {
        ifCriticalComment.gameObject.SetActive(!ifCriticalComment.gameObject.activeInHierarchy);
        if (ifCriticalComment.gameObject.activeInHierarchy) {
            ifCriticalComment.Select();
            criticalImgSet = lastDisplayedImgSet;
        }
    }

    public void OnPostCriticalCommentButton() {
        StartCoroutine(
            criticalImgSet.markImgAsCritical(ifCriticalComment.text)
        );
        ifCriticalComment.gameObject.SetActive(false);
    }

    /// <summary>
    /// Refuses the click while another click is being handled, after training time, after the first
    /// card of a standard trial, or while a card is turning. The one exception is classic mode
    /// after the first card, so the second card can be chosen during the first flip.
    /// </summary>
    public void OnPuzzlePieceClick(int btnNo)
	{
		if (!canClick || trainingDurationIsOver || 
                (puzzelIsRotating && (CurrentParam.GameMode == SMEM_GameMode.gmStandard || !firstGuess))
                || trialEnded) {
			WriteDebugLog ("OnPuzzlePieceClick refused");
			return;
		}
		StartCoroutine(
            CoroutineOnPuzzlePieceClick(btnNo)
        );
	}

    /// <summary>
    /// During memorizing, a click only magnifies or speaks the card. Otherwise the card index is
    /// parsed from the selected object's name, so no selection or a button renamed "solved" does
    /// nothing. The first card is turned up; in standard mode it is checked at once against the
    /// compare button. In classic mode the second click turns a second card and checks the pair,
    /// while clicking the first card again only magnifies it. A further click while a wrong pair is
    /// showing sets turnBackNow.
    /// </summary>
    private IEnumerator CoroutineOnPuzzlePieceClick(int btnNo) {
        canClick = false;
        WriteDebugLog("OnPuzzlePieceClick started up");

        if (memorizePhase) {
            SpeakOrMagnifyPiece(pieceScripts[btnNo]);
            yield return new WaitForSeconds (0.5f);
            canClick = true;
            yield break;
        }

        if (!firstGuess) {
            if (EventSystem.current.currentSelectedGameObject == null ||
                !Int32.TryParse (EventSystem.current.currentSelectedGameObject.name, out firstGuessIndex)) {
                canClick = true;
                yield break;
            }
            firstGuess = true;
            firstGuessPuzzlePieceName = gamePuzzleSprites[firstGuessIndex].name;
            pieceScripts[firstGuessIndex].allreadySeen = true;

            instructionText.gameObject.SetActive(false);
            EndReproHintAnimation();
            // in classical mode one cannot switch of the first image because the attention might already be on the next image
            trialEnded = CurrentParam.GameMode == SMEM_GameMode.gmStandard;
            yield return TurnPuzzleButtonUp(firstGuessIndex);

            if (CurrentParam.GameMode == SMEM_GameMode.gmStandard) {
                WriteDebugLog("OnPuzzlePieceClick->firstGuess");
                yield return CheckIfThePuzzlesMatchStandard(currentDifficultyImages[currentResult.CurrentDifficulty]);
            }
            else {
                canClick = true;
                WriteDebugLog("OnPuzzlePieceClick left for 2. piece");
            }
        }
        else if (!secondGuess) {
            if (EventSystem.current.currentSelectedGameObject != null &&
                Int32.TryParse (EventSystem.current.currentSelectedGameObject.name, out secondGuessIndex) &&
                firstGuessIndex == secondGuessIndex) {
                SpeakOrMagnifyPiece(pieceScripts[btnNo]);
                yield return new WaitForSeconds (0.5f);
                canClick = true;
                yield break;
            }
            secondGuess = true;
            secondPuzzlePieceName = gamePuzzleSprites[secondGuessIndex].name;

            yield return TurnPuzzleButtonUp(secondGuessIndex);
            yield return CheckIfThePuzzlesMatchClassic();
            WriteDebugLog("OnPuzzlePieceClick->secondGuess");
            
        }
        else {
            WriteDebugLog("OnPuzzlePieceClick->wait for turn back -------- turnBackNow = true");
            turnBackNow = true;
            canClick = false;
        }
    }

    /// <summary>
    /// Applies a points change to the result and starts the flying points animation from the card
    /// to the coin. The change is clamped so that result points plus ds.GamePoints never fall below
    /// zero: with 0 and 5 points, a change of -9 becomes -5 and the total ends at 0.
    /// </summary>
    private void showPointsAnim(int pointsDifference, int startPieceIndex) {
        int currGamePoints = currentResult.GamePoints + ds.GamePoints;
        int nextSGP = currGamePoints+pointsDifference;
        if (nextSGP < 0) {
            pointsDifference = -currGamePoints;
        }
        currentResult.GamePoints += pointsDifference;
        nextSGP = currentResult.GamePoints+ds.GamePoints;
        Vector3 coinScreenPos = coin.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize/2;
        Vector3 startPos = pieceButtons[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize/2;
        StartCoroutine(pointsTextMover.showPointsAnim(startPos,coinScreenPos,pointsDifference,nextSGP, animationDuration, scoreText, false));
    }


    /// <summary>
    /// Scores a classic pair as the level's button count halved by integer division, times
    /// difficulty plus 2. For example, 12 buttons at difficulty 1 give 6 × 3 = 18 for a match and
    /// -9 for a mismatch whose second card had been seen before. A mismatch with an unseen second
    /// card scores 0 and does not count as a turn.
    /// </summary>
    private IEnumerator CheckIfThePuzzlesMatchClassic() {
        float oneThird = PUZZLE_GAME_BTN_COUNT[1,currentResult.CurrentLevel] / 2
            * (currentResult.CurrentDifficulty + 2);
        int iLevelPoints = 0;
        if (firstGuessPuzzlePieceName == secondPuzzlePieceName) {
            iLevelPoints = Mathf.RoundToInt(oneThird);
        } else if (pieceScripts[secondGuessIndex].allreadySeen) {
            iLevelPoints = -Mathf.RoundToInt(oneThird/2);
        }
        if (iLevelPoints != 0) 
            currentResult.NumTurns++;
            
        pieceScripts[secondGuessIndex].allreadySeen = true;
        showPointsAnim(iLevelPoints, secondGuessIndex);

		// Matched cards fade out and are renamed "solved" after the points animation. Mismatched
		// cards stay up for at most twice animationDuration, or until a further click sets
		// turnBackNow, and are then turned back.
		if (firstGuessPuzzlePieceName == secondPuzzlePieceName)
		{
            yield return new WaitForSeconds(this.animationDuration);

			pieceScripts[firstGuessIndex].fadeOut = true;
			pieceScripts[secondGuessIndex].fadeOut = true;
			pieceButtons[firstGuessIndex].name = "solved";
			pieceButtons[secondGuessIndex].name = "solved";
			CheckIfTheGameIsFinished(iLevelPoints);
		}
        else {
            EventSystem.current.SetSelectedGameObject(null);

            if (iLevelPoints != 0) {
                currentResult.NumWrongTurns++;
            }
            DateTime turnBackTime = DateTime.Now.AddSeconds(animationDuration*2);
            do {
                yield return new WaitForSeconds(0.1F);
            } while (DateTime.Now < turnBackTime && !turnBackNow);
			WriteDebugLog ("CheckIfThePuzzlesMatchClassic turning both pieces back");
            StartCoroutine(TurnPuzzleButtonBack(firstGuessIndex));
            yield return TurnPuzzleButtonBack(secondGuessIndex);
            trialEnded = false;
		}
		yield return new WaitForSeconds(0.7F);
		firstGuess = secondGuess = false;
		canClick = true;
        turnBackNow = false;
        WriteDebugLog ("CheckIfThePuzzlesMatchClassic ends");
    }

	/// <summary>
	/// Scores one standard trial as the level's button count times difficulty plus 2; for example,
	/// 6 cards at difficulty 0 give 12 for a hit and -6 for a miss. After the compare button fades,
	/// a hit waits for the card's fade-out, marks it solved and checks whether the round is over. A
	/// miss turns the card back and picks a new target.
	/// </summary>
	private IEnumerator CheckIfThePuzzlesMatchStandard (Sprite puzzleBackgroundImage)
	{ 
        WriteDebugLog ("CheckIfThePuzzlesMatchStandard->startup");
        float totalPoints = PUZZLE_GAME_BTN_COUNT[0,currentResult.CurrentLevel]
            * (currentResult.CurrentDifficulty + 2);
        int iLevelPoints;
		if (firstGuessPuzzlePieceName == secondPuzzlePieceName) {
            iLevelPoints = Mathf.RoundToInt(totalPoints);
        } else {
            iLevelPoints = -Mathf.RoundToInt(totalPoints/2);
        }
        showPointsAnim(iLevelPoints, firstGuessIndex);

        compareButtonCG.CrossFadeAlpha(0, ds.TurnFadeDuration, true, this);
        yield return new WaitForSeconds(ds.TurnFadeDuration);
        WriteDebugLog("CheckIfThePuzzlesMatchStandard->compare image fCrossFadeAlpha to 0");

        currentResult.NumTurns++;
        if (this.firstGuessPuzzlePieceName == this.secondPuzzlePieceName)
		{
            pieceScripts[firstGuessIndex].fadeOut = true;
            WriteDebugLog("CheckIfThePuzzlesMatchStandard->piece fade out anim");
            do {
                yield return null;
            } while (pieceScripts[firstGuessIndex].fadeOut);
            pieceButtons[firstGuessIndex].name = "solved";
            CheckIfTheGameIsFinished(iLevelPoints);
		}
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
            currentResult.NumWrongTurns++;
            yield return new WaitForSeconds(0.5F);
            StartCoroutine(TurnPuzzleButtonBack(firstGuessIndex));
            yield return new WaitForSeconds(ds.TurnFadeDuration);
            yield return ChooseNextSprite();
        }
        OnMagnifyedImageBtnClicked();
	}

    /// <summary>
    /// Counts a match. Once only one card or pair is still open, it turns up and awards the rest
    /// automatically: with 6 standard cards this happens after the 5th hit, with 4 classic pairs
    /// after the 3rd. Standard mode then picks the next target, and classic mode moves focus to an
    /// unsolved card.
    /// </summary>
    private void CheckIfTheGameIsFinished(int points) {
        this.countCorrectGuess = this.countCorrectGuess + 1;
        if (this.countCorrectGuess >= this.numCorrectSol - 1) { // In Standard the first Guess move the round to its end
            WriteDebugLog("CheckIfTheGameIsFinished->countCorrectGuess == numCorrectSol");
            StartCoroutine(TurnUpRemainingPieces(points));
        }
        if (CurrentParam.GameMode == SMEM_GameMode.gmStandard) {
            WriteDebugLog("CheckIfTheGameIsFinished->ChooseNextSprite");
            StartCoroutine(ChooseNextSprite());
        }
        else {
            MarkFirstUnsolvedPiece();
        }
    }

	/// <summary>
	/// Flips every unsolved card face up and waits one turn duration. It then fades those cards
	/// out, marks them solved, and plays one points animation from the first of them with the
	/// points of the last match. Finally it fades the compare button and evaluates the result.
	/// </summary>
	private IEnumerator TurnUpRemainingPieces(int points)
	{
        foreach (Button btn in pieceButtons) {
            if (btn.name!="solved") {
                int btnNo = Int32.Parse(btn.name);
                StartCoroutine (TurnPuzzleButtonUp (btnNo));
            }
        }
		yield return new WaitForSeconds(ds.TurnFadeDuration);
        bool first = true;
        foreach (Button btn in pieceButtons) {
            if (btn.name!="solved") {
                int btnNo = Int32.Parse(btn.name);
				pieceScripts[btnNo].fadeOut = true;
				btn.name = "solved";
                if (first) {
                    first = false;
                    showPointsAnim(points, btnNo);
                }
            }
        }

		compareButtonCG.CrossFadeAlpha (0, ds.TurnFadeDuration, true, this);
		yield return new WaitForSeconds (ds.TurnFadeDuration);
        this.EvaluateAndSaveResult();
	}

    /// <summary>
    /// Saves the result through ds, which returns the level change kind and the points percentage,
    /// and updates the stars. Unless training time is over, it shows one of three dialogs: the
    /// choice between staying and moving up (level 6, standard mode, difficulty below numPuzzDiff),
    /// the top-of-aphasia-mode choice, or the level-change message with a check button. Kinds whose
    /// AUTOCLICK_CONT_SEC entry is not above entry 0 skip the message and continue at once.
    /// </summary>
    void EvaluateAndSaveResult() {
        float pointsPercent;
        HA_LevelChangeKind lcKind = ds.SwitchDifficulies_SaveResult(currentResult, out pointsPercent);
		StartCoroutine(ShowGoldenStars());

        if (!trainingDurationIsOver) {
            HeadAppButton.ButtonDescription[] buttonDescriptions = null;
            string resultInfo = String.Empty;
            if (lcKind == HA_LevelChangeKind.lckLevelUpNum && 
                    ds.level == 6 && ds.difficulty < currentResult.numPuzzDiff 
                    && currentResult.GetParam().GameMode == SMEM_GameMode.gmStandard) {
                // special dialog: diffUp or same level after 6 scores
                buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                    new HeadAppButton.ButtonDescription(0, tp.GetValue("SameLevelButtonText"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnSameLevelButtonClicked),
                    new HeadAppButton.ButtonDescription(0, tp.GetValue("NextLevelButtonText"),0, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, OnNextLevelButtonClicked)
                };
                resultInfo = tp.GetValue("Message7 Text");
            }
            else if (AUTOCLICK_CONT_SEC[(int)lcKind] > AUTOCLICK_CONT_SEC[0]) {
                resultInfo = string.Format(
                    tp.GetValue ("PercentPointsReached") + "\n\n", 
                    Mathf.RoundToInt(pointsPercent), ds.GamePoints
                );
                if (lcKind == HA_LevelChangeKind.lckMaxReached && currentResult.CurrentDifficulty==1) {
                    resultInfo += tp.GetValue("MsgTopAtAphasiaMode");
                    buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                        new HeadAppButton.ButtonDescription(0,tp.GetValue("Stay Aphasia Button Text"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnGameContinueButtonClicked),
                        new HeadAppButton.ButtonDescription(0,tp.GetValue("Leave Aphasia Button Text"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, OnLeaveAphasiaButtonClicked)
                    };
                }
                else {
                    resultInfo += tp.GetValue(LEVELCHANGE_MARKER_NAMES[(int)lcKind]);
                    buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                        new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,null,5,HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, OnGameContinueButtonClicked)
                    };
                }
            }
            else {
                OnGameContinueButtonClicked();
            }
            // Zeige Ergebnismeldung an
            if (resultInfo != string.Empty) {
                messagePanel.ShowMessage(resultInfo, true, buttonDescriptions, 0,0,0,
                    TextAlignmentOptions.Center);
            }
        }
    }

    /// <summary>
    /// Switches to image-image mode without auditive mode, raises the difficulty, starts again at
    /// level 0 and continues.
    /// </summary>
    public void OnLeaveAphasiaButtonClicked() {
        HA_SMEM_Param newParam = ds.current_SMEM_Param.CloneAndChangeAphasiaMode(SMEM_AphasiaMode.amImageImage);
        newParam = newParam.CloneAndChangeAuditiveMode(false);
        ds.UpdateCurrentParam(newParam);
        ds.difficulty++;
        ds.level = 0;
        this.OnGameContinueButtonClicked();
	}

	/// <summary>
	/// Sets the card script turning to its front and waits each frame until the script clears
	/// turnToFront, then re-enables clicks. Callers can yield this coroutine to wait for the flip.
	/// </summary>
	private IEnumerator TurnPuzzleButtonUp(int btnIdx)
	{
        WriteDebugLog ("Start TurnPuzzleButtonUp");
        var script = pieceScripts[btnIdx];
        puzzelIsRotating = true;
        script.turnToFront = true;
        script.fadeIn = true;
        do {
            yield return null;
            if (trainingDurationIsOver) {
                yield break;
            }
        } while (script.turnToFront);
        puzzelIsRotating = false;
        canClick = true;
        WriteDebugLog ("TurnPuzzleButtonUp finished");
	}

	/// <summary>
	/// Makes the button clickable again, turns the card to its back and waits each frame until the
	/// script clears turnToBack. It then removes the button from keyboardInput's skip list.
	/// </summary>
	private IEnumerator TurnPuzzleButtonBack (int pieceNo){
        WriteDebugLog("TurnPuzzleButtonBack started, pieceNo: " + pieceNo);
        SMEMCardScript script = pieceScripts [pieceNo];
        Button btn = pieceButtons [pieceNo];
        btn.interactable = true;
        puzzelIsRotating = true;
        script.turnToBack = true;
        do {
            yield return null;
            if (trainingDurationIsOver) {
                yield break;
            }
        } while (script.turnToBack);
        puzzelIsRotating = false;
        keyboardInput.RemoveButtonToSkip(btn);
        WriteDebugLog("TurnPuzzleButtonBack finished, pieceNo: " + pieceNo);
    }

    private static Sprite FlipTextureHori(Sprite sprite)
	{
		Rect r= sprite.rect;
		r.x += r.width;     //go to the right part
		r.width = -r.width; //flip the sign
		return Sprite.Create(sprite.texture,r,sprite.pivot);
	}
	
    // measures TrainingsEndTime, ends the Training automatically
    public void TrainingStartedMeasureTime()
    {
        // StopCoroutine with a string stops only coroutines started with that same string, so both
        // calls use the name; restarting this way keeps a single timer running. The result's start
        // time is set only once.
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult.StartDT == DateTime.MinValue) {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog ("measurement of training duration started");
    }
	
	/// <summary>
	/// Checks once a second until ds.TrainingEndTime. It then sets trainingDurationIsOver, which
	/// stops clicks, hints and pending card flips, shows the end message and ends both hint
	/// animations.
	/// </summary>
	IEnumerator EndTrainingAfterTime()
	{
        yield return null;
		while (DateTime.Now < ds.TrainingEndTime) {
			yield return new WaitForSeconds(1);
		}
        WriteDebugLog ("training duration: time is over");
		trainingDurationIsOver = true;
        messagePanel.ShowMessage(tp.GetValue("Instruction Training Ends"),
            true,null,30,0,0,
            TextAlignmentOptions.Center);
		EndAquiHintAnimation ();
		EndReproHintAnimation ();
	}
  
    /// <summary>
    /// Raises the difficulty; from difficulty 2 on, the mode becomes image-image without auditive
    /// mode. Play starts at level 0, a star count outside 0 to StarsPerLevel-1 is reset to 0, and
    /// the puzzle is loaded.
    /// </summary>
    public void OnNextLevelButtonClicked() {
        ds.difficulty++;
        if (ds.difficulty >= 2) {
            HA_SMEM_Param newParam = ds.current_SMEM_Param.CloneAndChangeAphasiaMode(SMEM_AphasiaMode.amImageImage);
            newParam = newParam.CloneAndChangeAuditiveMode(false);
            ds.UpdateCurrentParam(newParam);
        }
        ds.level = 0;
		if (ds.CurrentPuzzleLevelStars < 0 || ds.CurrentPuzzleLevelStars >= CurrentParam.StarsPerLevel) {
			ds.CurrentPuzzleLevelStars = 0;
		}
        this.OnSameLevelButtonClicked();
    }
    
    /// <summary>
    /// Loads another puzzle unless training time is over.
    /// </summary>
    public void OnSameLevelButtonClicked() {
        if (!this.trainingDurationIsOver) {
            this.LoadPuzzle();
        }
    }

	void Update(){
        // adjust alpha value of search area and instruction on fadeIn and fadeOut
        if (fadeIn || fadeOut) {
            // The alpha is stepped in seconds: alpha times fadeDuration, plus Time.deltaTime,
            // divided back by fadeDuration. A full fade therefore takes fadeDuration (0.5 s);
            // starting from 0, the alpha is 0.5 after 0.25 s.
            float cgAlpha = searchAreaCG.alpha * fadeDuration;
            if (fadeIn) {
                cgAlpha += Time.deltaTime;
                if (cgAlpha > fadeDuration) {
                    cgAlpha = fadeDuration;
                    fadeIn = false;
                }
            } else {
                cgAlpha -= Time.deltaTime;
                if (cgAlpha < 0) {
                    cgAlpha = 0;
                    fadeOut = false;
                }
            }
            compareButtonCG.alpha = instructionTextCG.alpha = searchAreaCG.alpha = cgAlpha / fadeDuration;
        }
        // switch pause mode on minus
        if (Input.GetKeyDown (KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) {
            // The minus key toggles the pause, so keyboard users can pause without the button.
            if (pauseStartTime == DateTime.MinValue) {
                // start pause
                OnPauseButtonClick();
            } else {
                // end pause
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }

        // Rebuilds the grid when the search area size changes. Rows are the card count divided by
        // columns, rounded up, so 10 cards in 4 columns give 3 rows. The cell side is the smallest
        // of the per-column width, the per-row height and, when the compare area is active, the
        // compare area minus its margins. This makes the compare button and the cards the same
        // square size.
        Vector2 newSearchAreaSize = searchArea.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (searchAreaSize != newSearchAreaSize) {
            searchAreaSize = newSearchAreaSize;
            screenSize = screenRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            int levelIdx = ds.level;
            int buttonCount = PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, levelIdx];
            int numCols = NUM_COLS[(int)CurrentParam.GameMode, levelIdx];
            int numRows = PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, levelIdx] / numCols;
            if (buttonCount % numCols > 0)
                ++numRows;

            float xSizeAdapt = (searchAreaSize.x - (numCols + 1) * IMAGE_SPACE) / (numCols);
            float ySizeAdapt = (searchAreaSize.y - (numRows + 1) * IMAGE_SPACE) / (numRows);
            Vector2 spriteSizeV2;
            if (comparePanelRT.gameObject.activeInHierarchy) {
                Vector2 compareAreaSize = comparePanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                float compareXSize = compareAreaSize.x - (2) * IMAGE_SPACE;
                float compareYSize = compareAreaSize.y - (2) * IMAGE_SPACE;
                spriteSize = Mathf.Min(new float[] { xSizeAdapt, ySizeAdapt, compareXSize, compareYSize });
                spriteSizeV2 = new Vector2(spriteSize, spriteSize);
                compareButtonRT.SetSize(spriteSizeV2, CoordinateSystem.IgnoreAnchorsAndPivot, false);
                compareButtonRT.SetPosition((compareAreaSize - spriteSizeV2) / 2, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            } else {
                spriteSize = Mathf.Min(xSizeAdapt, ySizeAdapt);
                spriteSizeV2 = new Vector2(spriteSize, spriteSize);
            }

            GridLayoutGroup grid = searchArea.GetComponent<GridLayoutGroup>(); 
            grid.cellSize = spriteSizeV2;
            grid.spacing = new Vector2(IMAGE_SPACE, IMAGE_SPACE);
            grid.childAlignment = TextAnchor.MiddleCenter;
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = numCols;

            RectTransform starPanelRT = this.starsPanel.GetComponent<RectTransform>();
            // Each star gets the panel width split among StarsPerLevel minus 2 for spacing, capped
            // by the panel height.
            float width = starPanelRT.rect.width / CurrentParam.StarsPerLevel - 2;
            float height = starPanelRT.rect.height;
            float starSize = Mathf.Min(width, height);
            GridLayoutGroup stargrid = this.starsPanel.GetComponent<GridLayoutGroup>();
            stargrid.cellSize = new Vector2(starSize, starSize);
            stargrid.spacing = new Vector2(2, 2);
        }
	}
    
    /// <summary>
    /// Fades out and hides the magnified image if it is showing, and returns focus to the button
    /// that opened it.
    /// </summary>
    public void OnMagnifyedImageBtnClicked() {
        if (magnifyedImageBtn.gameObject.activeInHierarchy) {
            magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0, 0.5f, true, this);
            new WaitForSeconds(0.5f);
            magnifyedImageBtn.gameObject.SetActive(false);
            if (activeBtnBeforeMagnify != null) {
                keyboardInput.SelectButton(activeBtnBeforeMagnify);
            }
        }
    }

    public void OnCompareImageClicked() {
        WriteDebugLog ("OnCompareImageClicked ()");
        SpeakOrMagnifyPiece(compareScript);
    }

    Button activeBtnBeforeMagnify = null;
    /// <summary>
    /// An image face other than the speaker sprite opens the magnified view and remembers the
    /// card's button for refocusing. Otherwise the card's text is queued for speech, but only when
    /// speech is on or the face is the speaker sprite.
    /// </summary>
    private void SpeakOrMagnifyPiece(SMEMCardScript script) {
        Sprite frontSprite = script.GetFrontSideSprite();
        if (frontSprite != null && frontSprite.name != SPEAKER_BUTTON) {
            activeBtnBeforeMagnify = script.gameObject.GetComponent<Button>();
            ActivateMagnifyedImage(frontSprite);
            return;
        }

        if (ds.SpeechIsOn || frontSprite != null) {
            tp.AddTextToSpeakList(script.GetTextToSpeak());
        }
    }

    private void ActivateMagnifyedImage(Sprite sprite) {
        if (sprite == null) {
            return;
        }
        magnifyedImage.sprite = sprite;
        magnifyedImageBtn.gameObject.SetActive(true);
        magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(1, 0.5f, true, this, 0f);
        keyboardInput.SelectButton(magnifyedImageBtn);
    }

    public void OnSpeechOnOffButtonClicked() {
        ds.SpeechIsOn = !ds.SpeechIsOn;
        SetSpeechIsOnIcon();
    }

    /// <summary>
    /// Shows the mute icon while speech is on and the volume-up icon while it is off.
    /// </summary>
    private void SetSpeechIsOnIcon() {
        if (ds.SpeechIsOn) {
            this.speechOnOffButtonText.text = GlobalConst.S_VOLUME_MUTE_ICON;
        } else {
            speechOnOffButtonText.text = GlobalConst.S_VOLUME_UP_ICON;
        }
    }
    
}
