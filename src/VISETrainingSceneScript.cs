using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using Random = UnityEngine.Random;
using static HAExtensionMethods.HAExtensions;
using ObdaRo;

/// <summary>
/// Scene controller that owns every piece button, the magnifier clones, the star row and the Basics
/// dots; all of its state is rebuilt by LoadPuzzle for each round, except the stars, which are
/// created once.
/// </summary>
public class VISETrainingSceneScript : MonoBehaviour {

    [Header("Settings in Prefabs")]                         //---------------Prefabs---------------
    public GameObject searchArea;
    public GameObject starsPanel;
    public HeadAppButton puzzleButtonPrefab;
    public Image starImagePrefab;
    public Image magnifyButtonImage;
    public Image enlargeImage;
    public Text scoreTextLeft;
    public Text scoreTextRight;
    public Text instructionText;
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
    public GameObject enlargeButtonPanel;
    public GameObject rotateRightButtonPanel;
    public GameObject rotateLeftButtonPanel;

    public Canvas myCanvas;
    public PointsTextMover pointsTextMover;

    public Sprite grayStar;
    public Sprite goldenStar;
    /// <summary>
    /// Buttons that set the difficulty of the current image set; PrepareSetDifficultyButtons
    /// indexes them by position in btnIndices, so at least four must be assigned.
    /// </summary>
    public Button[] setImgToDiffBtns;
    public UnsplashImageLoader unsplashImageLoader;

    public HeadappInputModule keyboardInput;

    /// <summary>
    /// Index 0 is shown while small note images are active and index 1 while large ones are; the
    /// same choice is made in LayoutPuzzle and CREnlargeNoteImages.
    /// </summary>
    public Sprite[] enlargeBtnSprites;
    public Sprite whiteCircle;

    public InputField ifCriticalComment;

    /// <summary>
    /// Image set behind the current image or rotation round, taken from the first tile; math, money
    /// and Basics rounds pass null, which hides the difficulty buttons and blocks marking as
    /// critical.
    /// </summary>
    private IImgSet usedImgSet;
    /// <summary>
    /// Labels of the four difficulty buttons; the position in this array is the difficulty index
    /// passed to setImgDifficulty and compared with GetDifficultyIdx.
    /// </summary>
    private string[] btnIndices = new string[] { "E", "M", "H", "C" };

    List<Sprite> gameStandardSprites = new List<Sprite>();
    List<Sprite> gameRotationSprites = new List<Sprite>();
    List<HeadAppButton> pieceButtons = new List<HeadAppButton>();
    /// <summary>
    /// Pair number of each piece button by grid index: two buttons with equal values form a pair,
    /// and OnPuzzlePieceClick judges a choice only by comparing these numbers, so the list must
    /// stay aligned with the content lists through every shuffle.
    /// </summary>
    List<int> pieceNo = new List<int>();
    /// <summary>
    /// Texts of the math pieces, a task and its result per pair, aligned with pieceNo.
    /// </summary>
    List<string> gameStrings;

    /// <summary>
    /// Star objects of the star row; their GameObject names, STAR_GRAY or STAR_GOLDEN, record
    /// whether a star is currently shown as earned.
    /// </summary>
    List<GameObject> stars = new List<GameObject>();
    /// <summary>
    /// Animator of each star, parallel to stars; its count doubles as the flag that the star row
    /// has already been built.
    /// </summary>
    List<Animator> starAnims = new List<Animator>();
    /// <summary>
    /// Rotation in degrees of each piece in rotation mode (applied clockwise as a negative z
    /// rotation), changed in 90 degree steps by RotateImg; null in the other modes.
    /// </summary>
    List<int> pieceButtonRotations;

    /// <summary>
    /// Grid index of the first selected piece, or -1 when nothing is selected.
    /// </summary>
    int firstChoosenImage;
    /// <summary>
    /// Grid index of the second selected piece, or -1; both set means a choice is waiting for the
    /// continue button.
    /// </summary>
    int secondChoosenImage;

    /// <summary>
    /// DateTime.MinValue means no pause is running; any later value is the start of the current
    /// pause.
    /// </summary>
    DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// Image set captured when the comment field opens, so the post goes to the set that was shown
    /// then, even if a new puzzle has loaded in between.
    /// </summary>
    ObdaRo.IImgSet criticalImgSet;

    public void WriteDebugLog(string pos) {
        // The format prints minutes, seconds and tenths of the current time, so log lines can be
        // ordered within one session.
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; CanClick:{2}", DateTime.Now, pos, canClick));
    }

    private HA_VISE_Param CurrentParam { get => VISEDataSaver.instance.current_VISE_Param; }
    private HA_Patient CurrentPatient { get => UserDataSaver.instance.choosenUser.patient; }

    private bool _magnifyMode;

    /// <summary>
    /// Setting the mode also recolours the magnify button; while it is on, the next piece click
    /// magnifies instead of selecting.
    /// </summary>
    private bool MagnifyMode {
        get {
            return _magnifyMode;
        }

        set {
            _magnifyMode = value;

            if (_magnifyMode) {
                magnifyButtonImage.color = HABranding.mainColor;
            } else {
                magnifyButtonImage.color = Color.white;
            }
        }

    }

    #region prepare the Game

    /// <summary>
    /// Edge length of one grid cell, computed in Update; the magnifier starts its clones at this
    /// size and money notes are laid out from it.
    /// </summary>
    float spriteSize;
    /// <summary>
    /// Measured size of the search area; zeroed in CalculateSpriteSize whenever the grid is used,
    /// so the change test in Update recomputes the cells on the next frame.
    /// </summary>
    Vector2 searchAreaSize;
    /// <summary>
    /// Gap between cells scaled from the reference resolution to the real canvas width, so it looks
    /// the same as in the editor at any screen size.
    /// </summary>
    float realImageSpace;
    /// <summary>
    /// Canvas position of the search area, used to turn the mouse position into a local position
    /// while a Basics dot is dragged.
    /// </summary>
    Vector3 searchAreaCenterPos;
    Vector2 canvasSize;

    /// <summary>
    /// Caches the components that Update reads on every frame; Awake runs before Start and before
    /// the first Update.
    /// </summary>
    void Awake() {
        canvasRectTransform = myCanvas.GetComponent<RectTransform>();
        searchAreaRectTransform = searchArea.GetComponent<RectTransform>();
        searchAreaGLG = searchArea.GetComponent<GridLayoutGroup>();
    }

    /// <summary>
    /// Hides the difficulty buttons until an image set exists and starts the first puzzle through a
    /// short delayed coroutine.
    /// </summary>
    void Start() {
        TextParser.Instance.InitalizeScene("HeadApp", false, TextParser.TTSButtonKind.Visible);
        VISEDataSaver.instance.lastTimeOfLevelChange = System.DateTime.Now;
        for (int i = 0; i < setImgToDiffBtns.Length; i++) {
            setImgToDiffBtns[i].gameObject.SetActive(false);
        }
        StartCoroutine(CRLoadPuzzle());
    }

    IEnumerator CRLoadPuzzle(){
        // Waits a tenth of a second in real time, which ignores Time.timeScale, before the first
        // LoadPuzzle.
        yield return new WaitForSecondsRealtime(0.1f);
        LoadPuzzle();
    }

    /// <summary>
    /// Writes the four labels and wraps the current difficulty in angle brackets, e.g. an index of
    /// 1 gives "E", "&gt;M&lt;", "H", "C".
    /// </summary>
    private void UpdateSetDifficultyButtonTexts() {
        if (usedImgSet == null) return;

        for (int i = 0; i < btnIndices.Length; i++) {
            string txt = btnIndices[i];
            if (i == usedImgSet.GetDifficultyIdx()) txt = ">" + txt + "<";
            setImgToDiffBtns[i].GetComponentInChildren<Text>().text = txt;
        }
    }

    public void OnPauseFinished() {
        // Adds the pause length in whole seconds to the result; Convert.ToInt32 rounds to the
        // nearest integer, so 12.6 s count as 13.
        currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        // Resetting to MinValue lets OnPauseButtonClick and the down-arrow key start a new pause.
        pauseStartTime = DateTime.MinValue;
        // Returns keyboard focus to the button that was selected when the pause began.
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");
    }

    Button buttonBeforePause;

    /// <summary>
    /// Starts a pause unless the training is over or a pause already runs; the overlay reports its
    /// end through OnPauseFinished.
    /// </summary>
    public void OnPauseButtonClick() {
        if (trainingDurationIsOver) return;
        if (pauseStartTime > DateTime.MinValue) return;
        pauseStartTime = DateTime.Now;
        // Shrinks any open magnifier; when none is open, MagnifyButtons only re-enables clicks.
        StartCoroutine(MagnifyButtons(false));

        unsplashImageLoader.ShowPauseImages(VISEDataSaver.instance.TrainingEndTime, () => OnPauseFinished() );
        // The selection is saved before focus moves to the end-pause button, so OnPauseFinished
        // can restore it.
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    /// <summary>
    /// Hides all difficulty buttons, and for an image round wires each button to change the set's
    /// difficulty and refresh the labels when done.
    /// </summary>
    private void PrepareSetDifficultyButtons() {
        for (int i = 0; i < setImgToDiffBtns.Length; i++) {
            setImgToDiffBtns[i].gameObject.SetActive(false);
        }
        if (usedImgSet == null) return;

        for (int i = 0; i < btnIndices.Length; i++) {
            // Removing old listeners first keeps one handler per button although this runs for
            // every new puzzle.
            setImgToDiffBtns[i].onClick.RemoveAllListeners();
            // The loop variable of a for loop is one variable for all iterations, so each lambda
            // needs its own copy to keep its index.
            int btnIndexCpy = i;
            setImgToDiffBtns[i].onClick.AddListener(() => {
                // setImgDifficulty runs as a coroutine and calls back when it has finished, so the
                // labels are refreshed only after the change took effect.
                StartCoroutine(usedImgSet.setImgDifficulty(btnIndexCpy, UserDataSaver.instance.choosenUser, () => {
                    UpdateSetDifficultyButtonTexts();
                }));
            });
            UpdateSetDifficultyButtonTexts();
        }
    }

    /// <summary>
    /// Toggles the comment field; only an image round has a set that can be marked.
    /// </summary>
    public void OnMarkAsCriticalClick() {
        if (usedImgSet != null) {
            ifCriticalComment.gameObject.SetActive(!ifCriticalComment.gameObject.activeInHierarchy);
            if (ifCriticalComment.gameObject.activeInHierarchy) {
                ifCriticalComment.Select();
                criticalImgSet = usedImgSet;
            }
        }
    }

    public void OnPostCriticalCommentButton() {
        // Sends the typed text for the set captured when the field opened, then hides the field.
        StartCoroutine(criticalImgSet.markImgAsCritical(ifCriticalComment.text));
        ifCriticalComment.gameObject.SetActive(false);
    }

    VISEDataSaver DataSaver { get => VISEDataSaver.instance; }

    /// <summary>
    /// Starts a new round: lays out the scene, clears all content lists and chooses the content
    /// kind. Basics skips the random choice; image and rotation rounds load asynchronously, math
    /// and money rounds are built at once.
    /// </summary>
    public void LoadPuzzle() {
        WriteDebugLog("LoadPuzzle");
        CalculateSpriteSize();

        // Clearing every content list matters because later code tests them for null:
        // MakeButtonContent fills only from the list of the current mode, and ShowAllPieces and
        // the magnifier treat a non-null moneyTaskList as a money round.
        moneyTaskList = null;
        gameStrings = null;
        // The Prepare methods append to pieceNo, so it must be empty first.
        pieceNo.Clear();
        gameStandardSprites = null;
        gameRotationSprites = null;

        if (DataSaver.difficulty == VISEConst.VISE_Difficulty.Basics) {
            PrepareBasicsTask();
            return;
        }

        // rand is 0 to 99; the percentages are consumed in order. With images 40, math 30 and
        // money 20, values 0 to 39 give images, 40 to 69 math, 70 to 89 money and 90 to 99
        // rotation; if the three add up to 100 or more, rotation is never chosen.
        int rand = UnityEngine.Random.Range(0, 100);
        if (rand < DataSaver.current_VISE_Param.PercentageImages) {
            currentPlaymode = VISEConst.VISE_Playmode.VPImages;
            StartCoroutine(PrepareGameSprites());
        } else if (rand - DataSaver.current_VISE_Param.PercentageImages < DataSaver.current_VISE_Param.PercentageMath) {
            currentPlaymode = VISEConst.VISE_Playmode.VPMath;
            PrepareGameTexts();
        } else if (rand - DataSaver.current_VISE_Param.PercentageImages - DataSaver.current_VISE_Param.PercentageMath < DataSaver.current_VISE_Param.PercentageMoney) {
            currentPlaymode = VISEConst.VISE_Playmode.VPMoney;
            PrepareMoneyNotes();
        } else {
            currentPlaymode = VISEConst.VISE_Playmode.VPRotation;
            StartCoroutine(PrepareRotationSprites());
        }
    }

    private GridLayoutGroup searchAreaGLG;
    RectTransform searchAreaRectTransform;
    RectTransform canvasRectTransform;

    /// <summary>
    /// Prepares the scene for a new round rather than only measuring: it measures canvas and search
    /// area, sizes the stars, destroys the previous pieces, places the side-dependent controls and
    /// hides the tool panels.
    /// </summary>
    private void CalculateSpriteSize() {

        canvasSize = canvasRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        searchAreaSize = searchAreaRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // Imagespace exactly like in editor
        Vector2 referenceResolution = myCanvas.gameObject.GetComponent<CanvasScaler>().referenceResolution;
        // For example an IMAGE_SPACE of 10 with a 1280 wide reference and a 1920 wide canvas gives
        // a gap of 15.
        realImageSpace = VISEConst.IMAGE_SPACE * canvasSize.x / referenceResolution.x;

        // Basics positions its dots by hand, so the grid layout is switched off there and
        // searchAreaSize keeps its measured value.
        searchAreaGLG.enabled = (DataSaver.difficulty != VISEConst.VISE_Difficulty.Basics);
        if (searchAreaGLG.enabled) {
            searchAreaSize = Vector2.zero;
        }

        // Größe der Sterne anpassen
        RectTransform starsPanelRT = starsPanel.GetComponent<RectTransform>();
        // Fits one star per StarsPerLevel into the panel width minus the 2 unit spacing; a 500
        // wide, 80 high panel with 5 stars gives 98 by 80, so stars are 80 square.
        float starImageSizeX = starsPanelRT.rect.width / CurrentParam.StarsPerLevel - 2;
        float starImageSizeY = starsPanelRT.rect.height;
        float starImageSize = Mathf.Min(starImageSizeX, starImageSizeY);

        GridLayoutGroup starsGLG = starsPanel.GetComponent<GridLayoutGroup>();
        starsGLG.cellSize = new Vector2(starImageSize, starImageSize);
        starsGLG.spacing = new Vector2(2, 2);

        // The panel stays hidden until stars exist; LayoutPuzzle shows it and creates them.
        starsPanel.SetActive(starAnims.Count > 0);

        // gallerie von puzzleteilen zerstören
        foreach (RectTransform child in searchArea.GetComponent<RectTransform>()) {
            GameObject.Destroy(child.gameObject);
        }

        // Which buttons should be shown
        HA_NeglectSide neglectSide = CurrentPatient.neglectSide;
        leftGameBackButton.transform.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightGameBackButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        leftGameContinueButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightGameContinueButton.transform.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        scoreTextLeft.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        scoreTextRight.transform.parent.gameObject.SetActive(neglectSide < HA_NeglectSide.nsRight);
        coinLeft.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        coinRight.transform.parent.gameObject.SetActive(neglectSide < HA_NeglectSide.nsRight);
        leftPauseButton.transform.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightPauseButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);

        // The Current references chosen here are what all later code uses for points, messages and
        // continuing.
        if (neglectSide == HA_NeglectSide.nsRight) {
            gameBackButtonCurrent = rightGameBackButton;
            // The continue buttons are cast to HeadAppButton for their auto-continue settings; a
            // plain Button there throws InvalidCastException.
            gameContinueButtonCurrent = (HeadAppButton)leftGameContinueButton;
            scoreTextCurrent = scoreTextLeft;
            coinCurrentRT = coinLeft.GetComponent<RectTransform>();
        } else {
            gameBackButtonCurrent = leftGameBackButton;
            gameContinueButtonCurrent = (HeadAppButton)rightGameContinueButton;
            scoreTextCurrent = scoreTextRight;
            coinCurrentRT = coinRight.GetComponent<RectTransform>();
        }

        // Shows the saved total before this round adds any points.
        scoreTextCurrent.text = VISEDataSaver.instance.GamePoints.ToString();

        // The tool panels stay hidden while the new pieces fade in; ShowAllPieces shows the ones
        // that fit the mode.
        magnifyButtonImage.transform.parent.gameObject.SetActive(false);
        enlargeButtonPanel.SetActive(false);
        rotateRightButtonPanel.SetActive(false);
        rotateLeftButtonPanel.SetActive(false);
    }

    /// <summary>
    /// Builds every task for op1 and op2 in the inclusive ranges and keeps those whose result lies
    /// from 1 to maxResult; for example addition with 1 to 10 and 1 to 10 keeps all 100 sums, while
    /// subtraction from 5 to 20 minus 1 to 10 drops 5-5 and 5-10.
    /// </summary>
    private List<VISEMathTask> CalculateMathTasks(VISEMathOperation aOperation, int fromOp1, int toOp1, int fromOp2, int toOp2, int maxResult) {
        List<VISEMathTask> ret = new List<VISEMathTask>();
        for (int op1 = fromOp1; op1 <= toOp1; op1++) {
            for (int op2 = fromOp2; op2 <= toOp2; op2++) {
                VISEMathTask newMathTask = new VISEMathTask(aOperation, op1, op2);
                if (newMathTask.mathResult <= 0 || newMathTask.mathResult > maxResult) continue;
                ret.Add(newMathTask);
            }
        }
        return ret;
    }

    /// <summary>
    /// Builds the math round: a task pool by difficulty, a random order, removal of tasks with
    /// equal results, then half a grid of pairs of task text and result text.
    /// </summary>
    private void PrepareGameTexts() {
        List<VISEMathTask> mathTaskList = new List<VISEMathTask>();

        switch (DataSaver.difficulty) {
            case VISEConst.VISE_Difficulty.Easy:
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOadd, 1, 10, 1, 10, 20));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOsub, 5, 20, 1, 10, 19));
                break;
            case VISEConst.VISE_Difficulty.Medium:
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOadd, 2, 20, 2, 20, 40));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOsub, 10, 40, 2, 20, 38));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOmulti, 2, 10, 2, 10, 100));
                break;
            case VISEConst.VISE_Difficulty.Hard:
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOadd, 10, 50, 10, 50, 100));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOsub, 20, 100, 2, 50, 98));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOmulti, 5, 20, 5, 20, 400));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOdiv, 10, 100, 2, 20, 50));
                break;
            default:
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOadd, 20, 100, 20, 100, 200));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOsub, 50, 200, 10, 100, 190));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOmulti, 11, 20, 11, 20, 400));
                mathTaskList.AddRange(CalculateMathTasks(VISEMathOperation.VMAOdiv, 50, 200, 4, 50, 50));
                break;
        }

        // Random swaps, twice the pool size, before the sort: List.Sort is not stable, so the
        // input order decides which task of equal results comes first and survives the pruning
        // below.
        for (int i = 0; i < mathTaskList.Count * 2; i++) {
            int first = Random.Range(0, mathTaskList.Count);
            int second = Random.Range(0, mathTaskList.Count);
            if (first == second) continue;
            VISEMathTask tmp = mathTaskList[first];
            mathTaskList[first] = mathTaskList[second];
            mathTaskList[second] = tmp;
        }

        // Sorting by result puts tasks with equal results next to each other for the pruning loop.
        mathTaskList.Sort((VISEMathTask x, VISEMathTask y) => x.mathResult.CompareTo(y.mathResult));

        // Keeps one task per result, because two pairs with the same result would have identical
        // result pieces that each match either task. The index only advances when neighbours
        // differ; on a tie one task is removed and the same index is compared again. A division is
        // kept over any other operation: with 3x4 and 24:2 both giving 12, the multiplication is
        // removed.
        for (int i = 0; i < mathTaskList.Count - 1;) {
            if (mathTaskList[i].mathResult != mathTaskList[i + 1].mathResult) {
                i++;
                continue;
            }
            if (mathTaskList[i + 1].operation == VISEMathOperation.VMAOdiv) {
                mathTaskList.RemoveAt(i);
            } else mathTaskList.RemoveAt(i + 1);
        }

        gameStrings = new List<string>();
        // Each pass takes a random task, adds its task and result texts with the same pair number,
        // and removes the task so no pair repeats; 12 buttons give 6 pairs.
        for (int i = 0; i < VISEConst.PUZZLE_GAME_BTN_COUNT[(int)DataSaver.level] / 2; i++) {
            int nr = Random.Range(0, mathTaskList.Count);
            gameStrings.Add(mathTaskList[nr].sTask);
            gameStrings.Add(mathTaskList[nr].sResult);
            pieceNo.Add(i);
            pieceNo.Add(i);
            mathTaskList.RemoveAt(nr);
        }

        // OnPuzzlePieceClick reads pieceNo by button index, so this shuffle has to keep
        // gameStrings and pieceNo in the same order.
        gameStrings.MultiListShuffle(pieceNo);
        // Math rounds have no image set.
        OnGameAssetsReady(null);
    }

    // Money Functions
    // Money Variables
    private List<VISEMoneyTask> moneyTaskList;
    /// <summary>
    /// Loaded once from Resources on first use and kept for the scene's lifetime.
    /// </summary>
    private List<Sprite> moneySprites;
    /// <summary>
    /// Euro notes and the euro sign are used only when the patient's speech is "de-DE", dollars
    /// otherwise.
    /// </summary>
    private bool moneyTaskUseEURO;
    private const string ShowSmallNoteImages_KEY = "SSNI_KEY";

    /// <summary>
    /// Loads all note sprites of the resource folder on first call; later calls return at once.
    /// </summary>
    private void LoadMoneySprites() {
        if (moneySprites != null) return;
        moneySprites = new List<Sprite>(Resources.LoadAll<Sprite>("Sprites/VISE/EURO_and_DOLLAR"));
    }

    /// <summary>
    /// Linear search by exact sprite name; returns null when no sprite has that name.
    /// </summary>
    private Sprite GetMoneySprite(string spriteName) {
        LoadMoneySprites();
        foreach (Sprite sprite in moneySprites) {
            if (sprite.name == spriteName) return sprite;
        }

        return null;
    }

    /// <summary>
    /// Composes the sprite name from size, currency and value: a small euro 20 note is "sEURO_20",
    /// a large dollar 5 note "lUSD_5".
    /// </summary>
    private Sprite GetMoneySprite(int noteValue, bool euro, bool small) {
        string prefix;
        if (small) {
            prefix = "s";
        } else {
            prefix = "l";
        }

        string type;
        if (euro) {
            type = "EURO";
        } else {
            type = "USD";
        }

        string spriteName = prefix + type + "_" + noteValue;
        return GetMoneySprite(spriteName);
    }

    /// <summary>
    /// Note size choice stored in player prefs, so it survives scenes and restarts; false, meaning
    /// large notes, when never set.
    /// </summary>
    private bool showSmallNoteImages {
        get {
            return HaPlayerPrefs.GetBoolDefaultToFalse(ShowSmallNoteImages_KEY);
        }

        set {
            HaPlayerPrefs.SetBool(ShowSmallNoteImages_KEY, value);
        }
    }

    /// <summary>
    /// Index of the first task with the given value, or -1, which the multiply and divide loops
    /// treat as "try again".
    /// </summary>
    private int IdxOfMoneyValue(List<VISEMoneyTask> taskList, int aValue) {
        for (int i = 0; i < taskList.Count; i++) {
            if (taskList[i].moneyValue == aValue) return i;
        }

        return -1;
    }

    /// <summary>
    /// Builds the money round: collects every value from 1 to 400 that has an alternative note set,
    /// finds the index limits of the value bands, picks a band and two display kinds by difficulty,
    /// and draws half a grid of pairs.
    /// </summary>
    private void PrepareMoneyNotes() {
        moneyTaskUseEURO = (CurrentPatient.speech == "de-DE");

        List<VISEMoneyTask> localMoneyTaskList = new List<VISEMoneyTask>();

        // Values without alternate notes are skipped, so the list holds only values that can be
        // shown in every display kind.
        for (int i = 1; i <= 400; i++) {
            VISEMoneyTask mt = new VISEMoneyTask(i);
            if (mt.moneyValue <= 0) continue;
            if (mt.alternateBankNotes == null) continue;

            localMoneyTaskList.Add(mt);
        }

        // After the loop each bound is the last index whose value falls in its band (up to 50,
        // 100, 200, 400); bounds start at the last index, so a band without values keeps that. If
        // the values up to 50 take 30 entries, b50 is 29.
        int b400 = localMoneyTaskList.Count - 1;
        int b200 = b400;
        int b100 = b400;
        int b50 = b400;
        for (int i = 0; i < localMoneyTaskList.Count; i++) {
            int value = localMoneyTaskList[i].moneyValue;
            if (value <= 50) {
                b50 = i;
            } else if (value <= 100) {
                b100 = i;
            } else if (value <= 200) {
                b200 = i;
            } else if (value <= 400) {
                b400 = i;
            }
        }

        int taskRangeFrom;
        int taskRangeTo;
        VISEMoneyOperation moneyTaskOperation;
        VISEMoneyOperation moneyTaskOperation2;

        moneyTaskList = new List<VISEMoneyTask>();
        // Easy pairs a printed value with its notes; Medium pairs alternative notes with the usual
        // notes; Hard and above pair alternative notes with notes plus an add or subtract, or a
        // multiply or divide, term.
        switch (VISEDataSaver.instance.difficulty) {
            case VISEConst.VISE_Difficulty.Easy:
                taskRangeFrom = 0;
                taskRangeTo = b50;
                moneyTaskOperation = VISEMoneyOperation.VMOOshowValue;
                moneyTaskOperation2 = VISEMoneyOperation.VMOOshowNotes;
                break;
            case VISEConst.VISE_Difficulty.Medium:
                taskRangeFrom = b50;
                taskRangeTo = b100;
                moneyTaskOperation = VISEMoneyOperation.VMOOshowAlternateNotes;
                moneyTaskOperation2 = VISEMoneyOperation.VMOOshowNotes; ;
                break;
            case VISEConst.VISE_Difficulty.Hard:
                taskRangeFrom = b100;
                taskRangeTo = b200;
                moneyTaskOperation = VISEMoneyOperation.VMOOshowAlternateNotes;
                moneyTaskOperation2 = VISEMoneyOperation.VMOOshowWithAdd;
                break;
            default:
                taskRangeFrom = b200;
                taskRangeTo = b400;
                moneyTaskOperation = VISEMoneyOperation.VMOOshowAlternateNotes;
                moneyTaskOperation2 = VISEMoneyOperation.VMOOshowWithMulti;
                break;
        }

        // Products already used by a multiply or divide pair, so the same target value is not
        // drawn twice.
        List<int> multiRemoveList = new List<int>();
        for (int i = 0; i < VISEConst.PUZZLE_GAME_BTN_COUNT[(int)VISEDataSaver.instance.level] / 2; i++) {
            // Random.Range with ints excludes the upper bound, so Easy draws from index 0 up to
            // b50 - 1.
            int idx1 = Random.Range(taskRangeFrom, taskRangeTo);
            Debug.Log(string.Format("localMoneyTaskList.Count: {0}, firstIdx: {1}", localMoneyTaskList.Count, idx1));

            VISEMoneyTask basicTaskAtIdx1 = localMoneyTaskList[idx1];
            int idx2 = idx1;
            // By default the second piece is a copy of the same value, so both pieces can carry
            // different operations; assigning operations to one shared object would overwrite the
            // first one.
            VISEMoneyTask taskAtIdx2 = new VISEMoneyTask(localMoneyTaskList[idx2]);

            // Add and subtract are decided anew for every pair by a coin flip; the variable keeps
            // one of the two values, so the test still matches on the next pair.
            if (moneyTaskOperation2 == VISEMoneyOperation.VMOOshowWithAdd || moneyTaskOperation2 == VISEMoneyOperation.VMOOshowWithSub) {
                if (UnityEngine.Random.Range(0, 2) == 0) {
                    moneyTaskOperation2 = VISEMoneyOperation.VMOOshowWithAdd;
                } else {
                    moneyTaskOperation2 = VISEMoneyOperation.VMOOshowWithSub;
                }
            }

            // Same coin flip between multiply and divide.
            if (moneyTaskOperation2 == VISEMoneyOperation.VMOOshowWithMulti || moneyTaskOperation2 == VISEMoneyOperation.VMOOshowWithDiv) {
                if (UnityEngine.Random.Range(0, 2) == 0) {
                    moneyTaskOperation2 = VISEMoneyOperation.VMOOshowWithMulti;
                } else {
                    moneyTaskOperation2 = VISEMoneyOperation.VMOOshowWithDiv;
                }
            }

            switch (moneyTaskOperation2) {
                // Takes a smaller value from up to 20 places below and shows the missing amount:
                // first piece 120, second piece notes for 100 with "+20".
                case VISEMoneyOperation.VMOOshowWithAdd:
                    idx2 = UnityEngine.Random.Range(idx1 - 20, idx1);
                    taskAtIdx2 = new VISEMoneyTask(localMoneyTaskList[idx2]);
                    taskAtIdx2.secondValue = basicTaskAtIdx1.moneyValue - taskAtIdx2.moneyValue;
                    break;
                // Takes a larger value from 1 to 19 places above and shows the excess: first piece
                // 120, second piece notes for 135 with "-15".
                case VISEMoneyOperation.VMOOshowWithSub:
                    idx2 = UnityEngine.Random.Range(idx1 + 1, idx1 + 20);
                    taskAtIdx2 = new VISEMoneyTask(localMoneyTaskList[idx2]);
                    taskAtIdx2.secondValue = taskAtIdx2.moneyValue - basicTaskAtIdx1.moneyValue;
                    break;
                // Draws a small value and a factor from 2 to 9 until their product is an existing,
                // not yet used value: notes for 20 with "x7" pair with the piece for 140. The
                // first piece is replaced by the task of the product.
                case VISEMoneyOperation.VMOOshowWithMulti:
                    idx1 = -1;
                    while (idx1 == -1) {
                        idx2 = UnityEngine.Random.Range(0, b50);
                        taskAtIdx2 = localMoneyTaskList[idx2];
                        taskAtIdx2.secondValue = UnityEngine.Random.Range(2, 10);
                        int newBasicValue = taskAtIdx2.moneyValue * taskAtIdx2.secondValue;
                        if (multiRemoveList.IndexOf(newBasicValue) == -1) {
                            idx1 = IdxOfMoneyValue(localMoneyTaskList, newBasicValue);
                        }
                    }

                    basicTaskAtIdx1 = localMoneyTaskList[idx1];
                    multiRemoveList.Add(basicTaskAtIdx1.moneyValue);
                    break;
                // Draws a small base value and a factor until the product exists and is unused;
                // the second piece shows notes for the product with ":factor", e.g. notes for 120
                // with ":4" against the base value 30.
                case VISEMoneyOperation.VMOOshowWithDiv:
                    idx2 = -1;
                    int div = 0;
                    while (idx2 == -1) {
                        idx1 = UnityEngine.Random.Range(0, b50);
                        basicTaskAtIdx1 = localMoneyTaskList[idx1];
                        div = UnityEngine.Random.Range(2, 10);
                        int newBasicValue = basicTaskAtIdx1.moneyValue * div;
                        if (multiRemoveList.IndexOf(newBasicValue) == -1) {
                            idx2 = IdxOfMoneyValue(localMoneyTaskList, newBasicValue);
                        }
                    }

                    taskAtIdx2 = localMoneyTaskList[idx2];
                    multiRemoveList.Add(taskAtIdx2.moneyValue);
                    taskAtIdx2.secondValue = div;
                    break;
                default:
                    break;
            }

            // The first piece always gets the first display kind and the second the second; both
            // get the pair number i.
            basicTaskAtIdx1.operation = moneyTaskOperation;
            moneyTaskList.Add(basicTaskAtIdx1);

            taskAtIdx2.operation = moneyTaskOperation2;
            moneyTaskList.Add(taskAtIdx2);

            pieceNo.Add(i);
            pieceNo.Add(i);

            // Used tasks leave the candidate list and the upper bound shrinks so later draws stay
            // inside the smaller list.
            localMoneyTaskList.Remove(basicTaskAtIdx1);
            taskRangeTo--;
            if (basicTaskAtIdx1 != taskAtIdx2) {
                localMoneyTaskList.Remove(taskAtIdx2);
                taskRangeTo--;
            }
        }

        // Tasks and pair numbers have to stay in the same order after the shuffle, because choices
        // are judged by pieceNo.
        moneyTaskList.MultiListShuffle(pieceNo);
        OnGameAssetsReady(null);
    }

    /// <summary>
    /// Loads the tiles for an image round from an image pool; the loading panel appears only when a
    /// download is needed and is hidden again in both the success and the empty-pool callback.
    /// </summary>
    public IEnumerator PrepareGameSprites() {
        WriteDebugLog("Start PrepareGameSprites");

        VISEDataSaver dataSaver = VISEDataSaver.instance;
        ImageLabelStatus desiredLabelStatus = ImageLabelStatus.All;
        int numberImagesToMatch = VISEConst.PUZZLE_GAME_BTN_COUNT[dataSaver.level];

        WriteDebugLog("Before imgPool.getNextImg");
        // The number passed as numXShardsVertical is the difficulty's enum value minus one, except
        // for Crazy, which uses 5 below level 4 and 6 from level 4.
        int numXShardsVertical = (int)dataSaver.difficulty - 1;
        string locale = CurrentPatient.speech;
        ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE usedPool = dataSaver.imagesToMatchPool;
        if (dataSaver.difficulty == VISEConst.VISE_Difficulty.Crazy) {
            usedPool = dataSaver.imagesForCrazyPool;
            // Crazy asks for half as many tiles, because PrepareGameSpritesFinished shows each of
            // them twice.
            numberImagesToMatch /= 2;
            if (dataSaver.level < 4) {
                numXShardsVertical = 5;
            } else {
                numXShardsVertical = 6;
            }
        }
        if (usedPool.DownloadNeededForGetImageTiles(numberImagesToMatch, numXShardsVertical, desiredLabelStatus, locale)) {
            SceneFader.instance.ShowLoadingPanel();
        }
        int numberImagesToReturn = numberImagesToMatch;
        yield return usedPool.GetImageTiles(numberImagesToMatch, numberImagesToReturn, numXShardsVertical, desiredLabelStatus, locale,
                                            (tile) => {
                                                SceneFader.instance.HideLoadingPanel();
                                                WriteDebugLog("inside callback imgPool.getNextImg");
                                                PrepareGameSpritesFinished(tile);
                                            }, () => {
                                                SceneFader.instance.HideLoadingPanel();
                                                ShowEmptyPoolMessage();
                                            });

        WriteDebugLog("After imgPool.getNextImg");

        // Frees assets nothing refers to any more, such as the sprites of the previous round.
        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Tells the player that no tiles are left and offers only the continue button; the flag makes
    /// that button leave for the module choice scene.
    /// </summary>
    private void ShowEmptyPoolMessage() {
        noImageTilesAvailable = true;
        TextParser.Instance.SetTextToMarker(messageText, "MsgNoTileAvailable", "ATFOTrainingScene");
        messagePanel.SetActive(true);
        gameContinueButtonCurrent.gameObject.SetActive(true);
        TextParser.Instance.SpeakTextOfAllChilds(messagePanel);
        keyboardInput.SelectButton(gameContinueButtonCurrent);
    }

    /// <summary>
    /// Fills one sprite per button: normally tile j, so tiles 2k and 2k+1 form pair k; for Crazy
    /// tile j/2, so pair k is the same tile shown twice. With 12 buttons the pair numbers are
    /// 0,0,1,1 up to 5,5.
    /// </summary>
    public void PrepareGameSpritesFinished(List<ObdaRo.ImgTile> imgTiles) {
        gameStandardSprites = new List<Sprite>();
        for (int j = 0; j < VISEConst.PUZZLE_GAME_BTN_COUNT[DataSaver.level]; j++) {
            if (DataSaver.difficulty < VISEConst.VISE_Difficulty.Crazy) {
                gameStandardSprites.Add(imgTiles[j].GetSprite());
            } else {
                gameStandardSprites.Add(imgTiles[j / 2].GetSprite());
            }
            pieceNo.Add(j / 2);
        }

        gameStandardSprites.MultiListShuffle(pieceNo);

        // The first tile's parent is the image set used for the difficulty buttons and critical
        // marking.
        OnGameAssetsReady(imgTiles[0].GetParent());
    }

    /// <summary>
    /// Loads half a grid of tiles for a rotation round; each tile becomes both pieces of a pair,
    /// which differ only in the rotation set in LayoutPuzzle.
    /// </summary>
    public IEnumerator PrepareRotationSprites() {
        WriteDebugLog("Start PrepareRotationSprites");
        VISEDataSaver dataSaver = VISEDataSaver.instance;
        int numberImagesToMatch = VISEConst.PUZZLE_GAME_BTN_COUNT[dataSaver.level] / 2;
        ImageLabelStatus desiredLabelStatus = ImageLabelStatus.All;
        int numberImagesToReturn = numberImagesToMatch;

        WriteDebugLog("Before imgPool.getNextImg");
        int numXShardsVertical = (int)dataSaver.difficulty - 1;
        string locale = CurrentPatient.speech;
        if (dataSaver.imagesToRotatePool.DownloadNeededForGetImageTiles(numberImagesToMatch, numXShardsVertical, desiredLabelStatus, locale)) {
            SceneFader.instance.ShowLoadingPanel();
        }
        yield return dataSaver.imagesToRotatePool.GetImageTiles(numberImagesToMatch, numberImagesToReturn,
                                                               numXShardsVertical, desiredLabelStatus, locale,
                                                               (tile) => {
                                                                   SceneFader.instance.HideLoadingPanel();
                                                                   WriteDebugLog("inside callback imgPool.getNextImg");
                                                                   PrepareRotationSpritesFinished(tile);
                                                               }, () => {
                                                                   SceneFader.instance.HideLoadingPanel();
                                                                   ShowEmptyPoolMessage();
                                                               });
        WriteDebugLog("After imgPool.getNextImg");

        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Adds every tile twice with the same pair number, then shuffles sprites and pair numbers
    /// together.
    /// </summary>
    public void PrepareRotationSpritesFinished(List<ObdaRo.ImgTile> imgTiles) {
        gameRotationSprites = new List<Sprite>();
        for (int j = 0; j < VISEConst.PUZZLE_GAME_BTN_COUNT[DataSaver.level] / 2; j++) {
            gameRotationSprites.Add(imgTiles[j].GetSprite());
            gameRotationSprites.Add(imgTiles[j].GetSprite());
            pieceNo.Add(j);
            pieceNo.Add(j);
        }

        gameRotationSprites.MultiListShuffle(pieceNo);

        OnGameAssetsReady(imgTiles[0].GetParent());
    }

    /// <summary>
    /// Common end point of every Prepare method: it stores the image set, creates the result record
    /// for this round, builds the grid unless in Basics and starts the round.
    /// </summary>
    public void OnGameAssetsReady(IImgSet imgSet) {
        WriteDebugLog("All sprites assigned and shuffeld, all math calculates, all money is buildt");

        usedImgSet = imgSet;

        // currentResult must exist before LayoutPuzzle, StartupGameManger and the Basics setup
        // read it.
        currentResult = VISEDataSaver.instance.CreateAndAppendResult(imgSet);

        // start the scene action
        if (DataSaver.difficulty != VISEConst.VISE_Difficulty.Basics) {
            LayoutPuzzle();
        }

        StartupGameManger();
    }

    /// <summary>
    /// Fans the notes of a money piece diagonally from lower left to upper right inside 95% of the
    /// picture. Each note overlaps the next by two thirds of its width and keeps the 2:1 shape of a
    /// 256 by 128 note. With a 200 picture and four notes the fill is 190 and 190/2 = 95, so notes
    /// are 95 by 47.5; x runs from -47.5 in steps of 31.7 and y from -57 in steps of 38.
    /// </summary>
    private void PosMoneyChildImages(List<RectTransform> noteImagesRT, RectTransform parentImgRT, float aSpriteSize) {
        float noteWidth = 256f;
        float noteHeight = 128f;
        // Border around the notes: 5%
        float fillFactor = 0.05f;
        float distPercent = 0.33333334f;                // offset between two notes relative to the note width
        float rootFillWidth, rootFillHeight;
        float bankNoteImage_Y;
        float bankNoteImage_X_first;
        float bankNoteImage_X_distArea;
        float distArea;
        GameObject parentImg = parentImgRT.transform.parent.gameObject;

        //------------------------------------
        float pictureWidth = aSpriteSize + parentImgRT.sizeDelta.x;
        float pictureHeight = aSpriteSize + parentImgRT.sizeDelta.y;

        rootFillWidth = pictureWidth * (1 - fillFactor);
        rootFillHeight = pictureHeight * (1 - fillFactor);

        int numberNotes = noteImagesRT.Count;
        // n notes offset by a third of their width span 1 + (n-1)/3 note widths; the same divisor
        // is used for the height.
        float width = rootFillWidth / (1 + (numberNotes - 1) * distPercent);
        float height = rootFillHeight / (1 + (numberNotes - 1) * distPercent);

        // Keeps the note's 2:1 aspect by shrinking whichever side is too large.
        if (width / height < noteWidth / noteHeight) {
            height = width * noteHeight / noteWidth;
        } else {
            width = height * noteWidth / noteHeight;
        }

        bankNoteImage_X_first = -pictureWidth / 2 + pictureWidth * fillFactor / 2 + width * 0.5f;
        distArea = distPercent * width;
        // Vertical step between notes: the filled height split into n+1 parts;
        // bankNoteImage_X_distArea is then the y of the first note.
        bankNoteImage_Y = rootFillHeight / (numberNotes + 1);
        bankNoteImage_X_distArea = -pictureHeight / 2 + pictureHeight * fillFactor / 2 + bankNoteImage_Y;

        for (int j = 0; j < numberNotes; j++) {
            noteImagesRT[j].sizeDelta = new Vector2(width, height);
            noteImagesRT[j].localPosition = new Vector3(bankNoteImage_X_first + j * distArea, bankNoteImage_X_distArea + j * bankNoteImage_Y, 0);
        }
    }

    /// <summary>
    /// Creates one child image per note of the task (the alternative set for
    /// VMOOshowAlternateNotes, the usual set otherwise) and lays them out for the current cell
    /// size.
    /// </summary>
    private List<RectTransform> MakeMoneyChildImages(RectTransform parentImgRT, VISEMoneyTask moneyTask) {
        List<RectTransform> ret = new List<RectTransform>();

        List<int> tmpBankNotes;
        if (moneyTask.operation == VISEMoneyOperation.VMOOshowAlternateNotes) {
            tmpBankNotes = moneyTask.alternateBankNotes;
        } else {
            tmpBankNotes = moneyTask.bankNotes;
        }

        for (int j = 0; j < tmpBankNotes.Count; j++) {
            GameObject newImgGO = new GameObject("Note " + j.ToString());
            RectTransform newImgRT = newImgGO.AddComponent<RectTransform>();
            ret.Add(newImgRT);
            newImgRT.SetParent(parentImgRT, false);
            Image newimg = newImgGO.AddComponent<Image>();
            newimg.sprite = GetMoneySprite(tmpBankNotes[j], moneyTaskUseEURO, showSmallNoteImages);
            // The child is named after the sprite without its size letter, e.g. "EURO_20", so
            // CREnlargeNoteImages can find it by currency and rebuild the name with the other size
            // letter.
            newImgGO.name = newimg.sprite.name.Remove(0, 1);
            newimg.preserveAspect = true;
        }
        PosMoneyChildImages(ret, parentImgRT, spriteSize);

        return ret;
    }

    /// <summary>
    /// Fills a money piece: a value alone becomes text, e.g. "20€" or "$20"; arithmetic kinds get a
    /// short text at the bottom, e.g. "+20€", "-$15", "x7" or ":4", plus their notes; note kinds
    /// get only notes. Returns the note images, or null for a value-only piece.
    /// </summary>
    private List<RectTransform> MakeMoneyPiece(RectTransform imgRT, Text aPieceText, VISEMoneyTask aTask) {
        List<RectTransform> ret = null;
        switch (aTask.operation) {
            case VISEMoneyOperation.VMOOshowValue:
                aPieceText.gameObject.SetActive(true);
                if (moneyTaskUseEURO) {
                    aPieceText.text = aTask.moneyValue.ToString() + "€";
                } else {
                    aPieceText.text = "$" + aTask.moneyValue.ToString();
                }
                aPieceText.alignment = TextAnchor.MiddleCenter;
                break;
            case VISEMoneyOperation.VMOOshowWithAdd:
            case VISEMoneyOperation.VMOOshowWithSub:
            case VISEMoneyOperation.VMOOshowWithMulti:
            case VISEMoneyOperation.VMOOshowWithDiv:
                string operationString;
                string moneyUnitString;
                if (moneyTaskUseEURO) {
                    moneyUnitString = "€";
                } else {
                    moneyUnitString = "$";
                }
                switch (aTask.operation) {
                    case VISEMoneyOperation.VMOOshowWithAdd:
                        operationString = "+";
                        break;
                    case VISEMoneyOperation.VMOOshowWithSub:
                        operationString = "-";
                        break;
                    case VISEMoneyOperation.VMOOshowWithMulti:
                        operationString = "x";
                        moneyUnitString = "";
                        break;
                    default:
                        operationString = ":";
                        moneyUnitString = "";
                        break;
                }

                aPieceText.gameObject.SetActive(true);
                if (moneyTaskUseEURO) {
                    // Euro texts put the sign after the number, dollar texts before it; multiply
                    // and divide show a bare factor.
                    aPieceText.text = operationString + aTask.secondValue + moneyUnitString;
                } else {
                    aPieceText.text = operationString + moneyUnitString + aTask.secondValue;
                }
                aPieceText.alignment = TextAnchor.LowerCenter;
                aPieceText.fontSize = 30;
                aPieceText.resizeTextMaxSize = 30;
                ret = MakeMoneyChildImages(imgRT, aTask);
                break;
            case VISEMoneyOperation.VMOOshowNotes:
            case VISEMoneyOperation.VMOOshowAlternateNotes:
                ret = MakeMoneyChildImages(imgRT, aTask);
                break;
        }
        return ret;
    }

    /// <summary>
    /// Resets both children and fills the one the current mode uses; it also serves the magnifier
    /// clones, so a clone shows the same content as its piece. The prefab must have children named
    /// "Puzzle Image" and "Description Text".
    /// </summary>
    private List<RectTransform> MakeButtonContent(Button aBtn, int aIdx, Color normAndHighColor) {
        List<RectTransform> ret = null;
        Image img = aBtn.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
        img.sprite = null;
        Text txt = aBtn.transform.Find("Description Text").gameObject.GetComponent<Text>();
        txt.alignment = TextAnchor.MiddleCenter;
        txt.gameObject.SetActive(false);
        txt.text = null;
        switch (currentPlaymode) {
            case VISEConst.VISE_Playmode.VPImages:
                if (gameStandardSprites != null) {
                    img.sprite = gameStandardSprites[aIdx];
                }
                break;
            case VISEConst.VISE_Playmode.VPMath:
                if (gameStrings != null) {
                    txt.gameObject.SetActive(true);
                    txt.text = gameStrings[aIdx];
                }
                break;
            case VISEConst.VISE_Playmode.VPMoney:
                if (moneyTaskList != null) {
                    ret = MakeMoneyPiece(img.gameObject.GetComponent<RectTransform>(), txt, moneyTaskList[aIdx]);
                }
                break;
            case VISEConst.VISE_Playmode.VPRotation:
                if (gameRotationSprites != null) {
                    img.sprite = gameRotationSprites[aIdx];
                    // In LayoutPuzzle the rotations do not exist yet when content is made, so this
                    // only turns magnifier clones to match their piece.
                    if (pieceButtonRotations != null) {
                        aBtn.gameObject.GetComponent<RectTransform>().Rotate(0, 0, -pieceButtonRotations[aIdx]);
                    }
                }
                break;
        }
        return ret;
    }

    /// <summary>
    /// Creates one piece button per grid cell, hidden at alpha 0 for the fade-in, gives rotation
    /// pieces their start angles and shows the stars.
    /// </summary>
    private void LayoutPuzzle() {
        WriteDebugLog("LayoutPuzzle");
        RectTransform searchAreaRT = searchArea.GetComponent<RectTransform>();

        // The count comes from the result's level, which is the level stored when the result was
        // created.
        int numBtns = VISEConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel];

        pieceButtons.Clear();
        pieceButtonRotations = null;
        for (int j = 0; j < numBtns; j++) {
            HeadAppButton clone = Instantiate(puzzleButtonPrefab, searchAreaRT);
            pieceButtons.Add(clone);
            BrandButtonColors(clone, HABranding.mainColor);

            clone.onClick.RemoveAllListeners();
            clone.onClick.AddListener(() => {
                OnPuzzlePieceClick();
            });

            // The name is the grid index; OnPuzzlePieceClick and the magnifier parse it back with
            // int.Parse, so it must stay numeric.
            clone.gameObject.name = (j).ToString();
            clone.gameObject.SetActive(true);
            if (clone.gameObject.GetComponent<CanvasGroup>() == null) {
                clone.gameObject.AddComponent<CanvasGroup>();
            }
            // ShowAllPieces fades in only pieces whose alpha is exactly 0.
            clone.gameObject.GetComponent<CanvasGroup>().alpha = 0.0f;

            MakeButtonContent(clone, j,
                new Color(1.0f, 1.0f, 1.0f, 0.0f));
        }

        // Each piece gets 0, 90, 180 or 270 degrees; if the earlier piece of the same pair already
        // has that angle, 90 is added, so the two halves never start the same way. Two 270s become
        // 270 and 360, which looks like 0.
        if (currentPlaymode == VISEConst.VISE_Playmode.VPRotation) {
            pieceButtonRotations = new List<int>();
            int[] possRotations = new int[] { 0, 90, 180, 270 };
            for (int j = 0; j < pieceButtons.Count; j++) {
                int rotation = possRotations[Random.Range(0, possRotations.Length)];
                for (int i = 0; i < j; i++) {
                    if (pieceNo[i] == pieceNo[j] && pieceButtonRotations[i] == rotation) {
                        rotation += 90;
                    }
                }
                pieceButtonRotations.Add(rotation);
                pieceButtons[j].gameObject.GetComponent<RectTransform>().Rotate(0, 0, -rotation);
            }
        }

        enlargeImage.sprite = enlargeBtnSprites[showSmallNoteImages ? 0 : 1];

        starsPanel.SetActive(true);

        // The star row is built once per scene, when no animator exists yet; later rounds only
        // update which stars are golden.
        if (starAnims.Count == 0) {
            RectTransform starsPanelRT = starsPanel.GetComponent<RectTransform>();

            foreach (RectTransform child in starsPanelRT) {
                GameObject.Destroy(child.gameObject);
            }

            for (int j = 0; j < CurrentParam.StarsPerLevel; j++) {
                Image starImage = Instantiate(starImagePrefab);
                starImage.gameObject.name = STAR_GRAY;
                starImage.gameObject.SetActive(true);
                starImage.transform.SetParent(starsPanelRT, false);
                // Stars start almost transparent so MakeAllStarsAppear can fade them in.
                starImage.canvasRenderer.SetAlpha(0.01f);
                stars.Add(starImage.gameObject);

                Animator starChildAnim = starImage.gameObject.GetComponentInChildren<Animator>();
                starAnims.Add(starChildAnim);
            }
            StartCoroutine(MakeAllStarsAppear());
        }
        StartCoroutine(ShowGoldenStars());
    }

    /// <summary>
    /// Applies a colour state to a button: the brand colour gives the neutral look with low
    /// saturation, any other colour, such as yellow, green or red, gives a strong marked look.
    /// </summary>
    void BrandButtonColors(Button btn, Color toColor) {
        ColorBlock colors = btn.colors;

        if (toColor == HABranding.mainColor) {
            colors.normalColor = colors.disabledColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f); ;
            colors.pressedColor = colors.selectedColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.3f); ;
            colors.highlightedColor = colors.selectedColor;
        } else {
            colors.normalColor = colors.disabledColor = ColorCalc.SetSaturation(toColor, 0.8f);
            colors.pressedColor = colors.selectedColor = toColor;
            colors.highlightedColor = colors.selectedColor;
        }

        btn.colors = colors;
    }

    const string STAR_GRAY = "star gray";
    const string STAR_GOLDEN = "star golden";

    /// <summary>
    /// Set while the stars fade in, so ShowGoldenStars waits for that to finish.
    /// </summary>
    bool inMakeAllStarsAppear = false;

    /// <summary>
    /// Fades in each star image, which is the parent of its animator, 0.05 s after the previous
    /// one.
    /// </summary>
    IEnumerator MakeAllStarsAppear() {
        inMakeAllStarsAppear = true;
        foreach (Animator starChildAnim in starAnims) {
            starChildAnim.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1, 0.3f, true);
            yield return new WaitForSeconds(0.05f);
        }
        inMakeAllStarsAppear = false;
    }

    /// <summary>
    /// Makes exactly the first N stars golden, N being the current star count clamped to the star
    /// count, e.g. 2 of 5: gray stars below N play the give animation and golden ones from N on
    /// play the remove animation.
    /// </summary>
    IEnumerator ShowGoldenStars() {
        while (inMakeAllStarsAppear) yield return new WaitForSeconds(0.1f);

        int goldenStarsToShow = Mathf.Clamp(currentResult.CurrentPuzzleLevelStarCount, 0, stars.Count);
        for (int i = 0; i < goldenStarsToShow; i++) {
            if (stars[i].name == STAR_GRAY) {
                starAnims[i].Play("GiveStarAnimation");
                stars[i].name = STAR_GOLDEN;
                yield return new WaitForSeconds(0.1f);
            }
        }

        for (int i = goldenStarsToShow; i < starAnims.Count && i >= 0; i++) {
            if (stars[i].name == STAR_GOLDEN) {
                starAnims[i].Play("RemoveStarAnimation");
                stars[i].name = STAR_GRAY;
                yield return new WaitForSeconds(0.1f);
            }
        }
        // About 40 frames' worth of smoothed frame time, e.g. 0.67 s at 60 frames per second.
        float waitSeconds = 2f * 20 * Time.smoothDeltaTime;
        yield return new WaitForSeconds(waitSeconds);
    }

    #endregion

    #region Game Controll

    /// <summary>
    /// Set by EndTrainingAfterTime; all click handlers refuse input once it is true.
    /// </summary>
    bool trainingDurationIsOver;
    /// <summary>
    /// Shared input gate: handlers return early while it is false and set it false themselves;
    /// ReEnableCanClick sets it back.
    /// </summary>
    bool canClick;
    Button gameBackButtonCurrent;
    HeadAppButton gameContinueButtonCurrent;
    Text scoreTextCurrent;
    RectTransform coinCurrentRT;
    /// <summary>
    /// Set when the pool had no tiles; the continue button then leaves the scene instead of loading
    /// a puzzle.
    /// </summary>
    bool noImageTilesAvailable;

    HA_VISE_Result currentResult;
    VISEConst.VISE_Playmode currentPlaymode;

    /// <summary>
    /// Starts a round: keeps the training timer running, switches the magnifier mode off, fades in
    /// the pieces and clears the selection.
    /// </summary>
    public void StartupGameManger() {
        TrainingStartedMeasureTime();
        MagnifyMode = false;
        if (DataSaver.difficulty != VISEConst.VISE_Difficulty.Basics) {
            StartCoroutine(ShowAllPieces());
        }
        PrepareSetDifficultyButtons();
        firstChoosenImage = -1;
        secondChoosenImage = -1;
        WriteDebugLog("StartupGameManger ends");
    }

    /// <summary>
    /// Speed factor for the fade-in, growing by 15% per level: level 0 gives 1.0, level 4 gives
    /// 1.6.
    /// </summary>
    private float CalcTurnAnimSpeed() {
        return 1.0f + currentResult.CurrentLevel * 0.15f;
    }

    /// <summary>
    /// Fades in each active piece still at alpha 0 one after the other, then shows the tools for
    /// the mode, selects the first active piece and opens input. At level 0 each fade takes 0.5 s
    /// and the next starts after 0.3 s; pieces already visible cost no wait.
    /// </summary>
    IEnumerator ShowAllPieces() {
        instructionText.transform.parent.gameObject.SetActive(false);
        canClick = false;
        gameContinueButtonCurrent.gameObject.SetActive(false);

        float fadeSpeed = CalcTurnAnimSpeed();
        int firstActivePiece = -1;
        for (int j = 0; j < pieceButtons.Count; j++) {
            if (pieceButtons[j].interactable) {
                if (firstActivePiece == -1) firstActivePiece = j;
                var cg = pieceButtons[j].gameObject.GetComponent<CanvasGroup>();
                if (cg.alpha == 0) {
                    cg.CrossFadeAlpha(1, 0.5f / fadeSpeed, true, this);
                    yield return new WaitForSeconds(0.3f / fadeSpeed);
                }
            }
        }
        magnifyButtonImage.transform.parent.gameObject.SetActive(true);
        enlargeButtonPanel.SetActive(moneyTaskList != null);
        rotateRightButtonPanel.SetActive(currentPlaymode == VISEConst.VISE_Playmode.VPRotation);
        rotateLeftButtonPanel.SetActive(currentPlaymode == VISEConst.VISE_Playmode.VPRotation);

        // Assumes at least one active piece; with none, firstActivePiece would stay -1.
        keyboardInput.SelectButton(pieceButtons[firstActivePiece]);
        // Clears the selection that was judged before, both for a wrong pair and for the remaining
        // pieces after a correct one.
        firstChoosenImage = secondChoosenImage = -1;
        canClick = true;
    }

    public void OnEnlargeNoteImagesClicked() {
        if (trainingDurationIsOver) return;
        StartCoroutine(CREnlargeNoteImages());
    }

    /// <summary>
    /// Toggles the note size and swaps every note image in the grid: the images fade out for 0.3 s,
    /// their sprites change to the other size letter, e.g. "EURO_20" becomes "sEURO_20", and they
    /// fade back in. Magnifier clones lie under the canvas, not the search area, so they keep their
    /// sprites.
    /// </summary>
    public IEnumerator CREnlargeNoteImages() {
        showSmallNoteImages = !showSmallNoteImages;
        enlargeImage.sprite = enlargeBtnSprites[showSmallNoteImages ? 0 : 1];
        string toLargePrefix = (moneyTaskUseEURO ? "EURO_" : "USD_");

        Image[] imgs= searchArea.GetComponentsInChildren<Image>();
        List<Image> imagesToChange = new List<Image>();

        foreach(Image img in imgs) {
            if(img.name.IndexOf(toLargePrefix) > -1) {
                imagesToChange.Add(img);
            }
        }

        foreach(Image img in imagesToChange) {
            img.CrossFadeAlpha(0.0f, 0.3f, true);
        }

        yield return new WaitForSecondsRealtime(0.3f);

        string prefix;
        if (showSmallNoteImages) {
            prefix = "s";
        } else {
            prefix = "l";
        }

        foreach(Image img in imagesToChange) {
            img.sprite = GetMoneySprite(prefix + img.name);
        }

        foreach(Image img in imagesToChange) {
            img.CrossFadeAlpha(1, 0.3f, true);
        }

        yield return new WaitForSecondsRealtime(0.3f);
    }

    string lastSpokenText;

    /// <summary>
    /// Sets the instruction text always but speaks it only when it differs from the last spoken
    /// text.
    /// </summary>
    void SpeakInstructionText(string text) {
        TextParser.Instance.SetTextToValue(instructionText, text, false);
        if(text != lastSpokenText) {
            TextParser.Instance.SpeakTextOfAllChilds(instructionText.transform.parent.gameObject);
        }
        lastSpokenText = text;
    }

    void SpeakMessageText(string text) {
        TextParser.Instance.SetTextToValue(messageText, text, false);
        TextParser.Instance.SpeakTextOfAllChilds(messagePanel);
    }

    /// <summary>
    /// While two pieces are magnified the back button closes the magnifier instead of leaving the
    /// scene; canClick is forced true first, because OnMagnifierCloseClick refuses while it is
    /// false.
    /// </summary>
    public void OnGameBackButtonClicked() {
        if (magnifiedFirstButton != null && magnifiedSecondButton != null) {
            canClick = true;
            OnMagnifierCloseClick();
        } else SceneFader.instance.LoadSceneBefore(gameBackButtonCurrent, true);
    }

    /// <summary>
    /// Goes on after a judged pair, a message, the training end or an empty pool. A correct pair
    /// fades out and is disabled; if only the last pair then remains, it is disabled too and the
    /// round is evaluated, so the final pair needs no clicks. A wrong pair gets its neutral colours
    /// back. With no pending choice the next puzzle is loaded.
    /// </summary>
    public void OnGameContinueButtonClicked() {
        WriteDebugLog("OnGameContinueButtonClicked");
        // Switching auto-continue off first keeps the timer from firing this handler a second
        // time.
        gameContinueButtonCurrent.AutoContinueEnabled = false;
        gameContinueButtonCurrent.gameObject.SetActive(false);

        // Both cases leave the scene and force the training session to restart.
        if (trainingDurationIsOver || noImageTilesAvailable) {
            VISEDataSaver.instance.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        } else {

            messagePanel.SetActive(false);
            OnMagnifierCloseClick();
            TextParser.Instance.Silence();

            if (ChoiceIsMade) {
                int foundCounter = 0;
                if (choiceWasCorrect) {
                    pieceButtons[firstChoosenImage].gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0, 0.5f, true, this);
                    pieceButtons[secondChoosenImage].gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0, 0.5f, true, this);
                    pieceButtons[firstChoosenImage].interactable = false;
                    pieceButtons[secondChoosenImage].interactable = false;
                    foreach (Button btn in pieceButtons) {
                        if (btn.interactable) foundCounter++;
                    }

                    // Two remaining interactable buttons are exactly the last pair.
                    if (foundCounter == 2) {
                        foreach (Button btn in pieceButtons) {
                            btn.interactable = false;
                        }
                        StartCoroutine(EvaluateAndSaveResult());
                        // ShowAllPieces is skipped here, so the selection has to be cleared in
                        // this branch.
                        firstChoosenImage = secondChoosenImage = -1;
                    }

                } else {
                    BrandButtonColors(pieceButtons[firstChoosenImage], HABranding.mainColor);
                    BrandButtonColors(pieceButtons[secondChoosenImage], HABranding.mainColor);
                    // Clears the event-system selection so no red-marked piece stays selected.
                    EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
                }
                // Brings input back after the last round evaluation as well, without fading in new
                // pieces.
                if (foundCounter != 2) StartCoroutine(ShowAllPieces());
                StartCoroutine(ReEnableCanClick());

            } else {
                LoadPuzzle();
            }
        }
    }

    /// <summary>
    /// Polls every 0.1 s until the magnifier is closed, then loads the next puzzle.
    /// </summary>
    IEnumerator WaitUntilClosedThenLoadPuzzle() {
        while (magnifiedFirstButton != null) {
            yield return new WaitForSeconds(0.1f);
        }
        LoadPuzzle();
    }

    bool ChoiceIsMade { get => (firstChoosenImage > -1 && secondChoosenImage > -1); }

    /// <summary>
    /// Result of the last judged pair, kept until the continue button acts on it.
    /// </summary>
    bool choiceWasCorrect;

    /// <summary>
    /// Handles a click on a piece. The first click selects, a click on the same piece deselects,
    /// and a second click on another piece checks the pair; once it is checked, a further click on a
    /// piece goes on as the continue button does. In magnify mode the click magnifies the
    /// piece instead.
    /// </summary>
    public void OnPuzzlePieceClick() {
        if (!canClick || trainingDurationIsOver) { WriteDebugLog("OnPuzzlePieceClick refused"); return; }

        // The selected object is the clicked piece, whose name is its grid index.
        int nr = int.Parse(EventSystem.current.currentSelectedGameObject.name);

        if (MagnifyMode) {
            OnMagnifierClick(nr);
            return;
        } else {
            bool isFirst = false;
            bool isSecond = false;

            // A click on the only selected piece deselects it.
            if (firstChoosenImage == nr && secondChoosenImage == -1) {
                BrandButtonColors(pieceButtons[firstChoosenImage], HABranding.mainColor);
                firstChoosenImage = -1;
            } else if (firstChoosenImage > -1) {
                isSecond = (secondChoosenImage == -1);
                if (isSecond) secondChoosenImage = nr;
            } else {
                firstChoosenImage = nr;
                isFirst = true;
            }
            // Clicks stay blocked until ReEnableCanClick runs at the end of this handler.
            canClick = false;

            if (magnifiedFirstButton == null) { //whileMagnify it is not possible to played the game
                if (isFirst) {
                    BrandButtonColors(pieceButtons[firstChoosenImage], Color.yellow);
                } else if (isSecond) {
                    currentResult.UserDidMakeChoice = true;
                    if (firstChoosenImage == secondChoosenImage) {
                        BrandButtonColors(pieceButtons[secondChoosenImage], Color.yellow);
                        firstChoosenImage = secondChoosenImage = -1;

                    } else {
                        int cmPiece1 = pieceNo[firstChoosenImage];
                        int cmPiece2 = pieceNo[secondChoosenImage];
                        // Points for a pair are the button count times the difficulty's enum value
                        // plus one, e.g. 12 buttons at value 2 give 36; a wrong pair costs half,
                        // here -18.
                        int pointsDifference = VISEConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel] * ((int)currentResult.CurrentDifficulty + 1);

                        choiceWasCorrect = (cmPiece1 == cmPiece2);
                        if (choiceWasCorrect) {
                            BrandButtonColors(pieceButtons[firstChoosenImage], Color.green);
                            BrandButtonColors(pieceButtons[secondChoosenImage], Color.green);
                            // The continue button fires by itself after 3 s for a correct pair and
                            // after 10 s for a wrong one.
                            gameContinueButtonCurrent.AutoContinueDuration = 3f;
                            gameContinueButtonCurrent.AutoContinueEnabled = true;
                        } else {
                            BrandButtonColors(pieceButtons[firstChoosenImage], Color.red);
                            BrandButtonColors(pieceButtons[secondChoosenImage], Color.red);
                            pointsDifference = -pointsDifference / 2;
                            currentResult.IncNumWrongChoices(currentPlaymode);
                            gameContinueButtonCurrent.AutoContinueDuration = 10f;
                            gameContinueButtonCurrent.AutoContinueEnabled = true;
                        }
                        // The points fly from the second piece to the coin.
                        showPointsAnim(pointsDifference, secondChoosenImage);

                        gameContinueButtonCurrent.gameObject.SetActive(true);
                        keyboardInput.SelectButton(gameContinueButtonCurrent);
                    }
                } else if (gameContinueButtonCurrent.gameObject.activeInHierarchy) {
                    // Auto continue on the second click continue button
                    OnGameContinueButtonClicked();
                }
            }
        }
        StartCoroutine(ReEnableCanClick());
    }

    /// <summary>
    /// Ends a round: in the grid modes the remaining pieces fade out and a bonus worth one pair
    /// flies to the coin, then the result is saved and the level change is read back. A message
    /// follows only for a Basics round or a change whose auto-continue time is longer than that of
    /// staying; otherwise the next puzzle loads at once.
    /// </summary>
    IEnumerator EvaluateAndSaveResult() {
        if (currentResult.CurrentDifficulty == VISEConst.VISE_Difficulty.Basics) {
            // Waits for the Basics fade-out started in BasicsEvaluateLevel.
            if (basicsWithCanvasGroups) {
                yield return new WaitForSeconds(1f);
            }
        } else {
            yield return new WaitForSeconds(0.5f);
            int startPieceIndex = 0;
            for (int j = 0; j < pieceButtons.Count; j++) {
                var cg = pieceButtons[j].gameObject.GetComponent<CanvasGroup>();
                if (cg.alpha > 0.01f) {
                    cg.CrossFadeAlpha(0, 0.5f, true, this);
                    // The points start from the last piece that was still visible.
                    startPieceIndex = j;
                }
            }

            int pointsDifference = VISEConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel] * ((int)currentResult.CurrentDifficulty + 1);
            showPointsAnim(pointsDifference, startPieceIndex);

            yield return new WaitForSeconds(1f);
        }

        float percentPoints;
        // Saving returns the level change and fills percentPoints, which the message shows.
        HA_LevelChangeKind levelChange = VISEDataSaver.instance.SwitchDifficulies_SaveResult(currentResult, out percentPoints);

        if (currentResult.CurrentDifficulty != VISEConst.VISE_Difficulty.Basics) {
            StartCoroutine(ShowGoldenStars());
        }

        if (!trainingDurationIsOver) {
            // Compares auto-continue times instead of kinds: kinds whose entry exceeds the entry
            // for staying show a message. Entries 8 and 9 hold 15, the smallest value, so those
            // kinds never pass this test.
            if (AUTOCLICK_CONT_SEC[(int)levelChange] > AUTOCLICK_CONT_SEC[(int)HA_LevelChangeKind.lckStay] || currentResult.CurrentDifficulty == VISEConst.VISE_Difficulty.Basics) {
                messagePanel.SetActive(true);
                magnifyButtonImage.transform.parent.gameObject.SetActive(false);
                enlargeButtonPanel.SetActive(false);

                string markerPrefix = "";
                if (currentResult.CurrentDifficulty == VISEConst.VISE_Difficulty.Basics) {
                    markerPrefix = "Basics";
                }

                // Basics rounds use markers with the prefix "Basics", e.g.
                // "BasicsPercentPointsReached".
                string msgText = TextParser.Instance.GetValue(markerPrefix + "PercentPointsReached");
                if (string.IsNullOrEmpty(msgText)) {
                    msgText = "pooltext 'PercentPointsReached' not found";
                }
                // The pool text receives the rounded percentage as {0} and the saved game points
                // as {1}, e.g. 83 and 1250.
                msgText = string.Format(msgText + "\n\n", Mathf.RoundToInt(percentPoints), VISEDataSaver.instance.GamePoints);
                msgText += TextParser.Instance.GetValue(markerPrefix + LEVELCHANGE_MARKER_NAMES[(int)levelChange]);
                gameContinueButtonCurrent.gameObject.SetActive(true);
                // Each level-change kind has its own auto-continue time from AUTOCLICK_CONT_SEC.
                gameContinueButtonCurrent.AutoContinueDuration = AUTOCLICK_CONT_SEC[(int)levelChange];
                gameContinueButtonCurrent.AutoContinueEnabled = true;
                SpeakMessageText(msgText);
            } else {
                LoadPuzzle();
            }
        }
    }

    /// <summary>
    /// Text markers for each level-change kind, indexed by its enum value; the array must stay
    /// parallel to AUTOCLICK_CONT_SEC, ten entries each.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] {
        "MsgDiffStay", "MsgStarUp", "MsgStarDown",
        "MsgLevelUp", "unused", "MsgLevelDown",
        "MsgDiffUp", "MsgDiffDown",
        "MsgMaxReached", "MsgMinReached"
    };

    /// <summary>
    /// Auto-continue seconds per level-change kind, same index as LEVELCHANGE_MARKER_NAMES.
    /// </summary>
    private static readonly float[] AUTOCLICK_CONT_SEC = new float[] {
        16,16,16,
        20,20,20,
        20,20,
        15,15
    };

    IEnumerator ReEnableCanClick() {
        // Waits in scaled time, so the 0.1 s gate lasts longer if Time.timeScale is below 1.
        yield return new WaitForSeconds(0.1f);
        canClick = true;
    }

    #endregion

    #region Magnify Buttons

    /// <summary>
    /// Note images inside the magnified clones; they are laid out again on every animation frame
    /// because the clone's size changes.
    /// </summary>
    List<RectTransform> firstNoteImgRTs;
    List<RectTransform> secondNoteImgRTs;

    /// <summary>
    /// The magnifier and the rotation both animate in 15 steps over 0.25 s, about 0.017 s per step.
    /// </summary>
    float MAG_DURATION = 0.25f;
    int NUM_MAG_FRAMES = 15;

    /// <summary>
    /// Non-null while the magnifier is open; the clones live under the canvas, not in the grid.
    /// </summary>
    Button magnifiedFirstButton;
    Button magnifiedSecondButton;

    /// <summary>
    /// Opens the magnifier on a piece: destroys old clones, clones the piece at its grid position
    /// and, if another piece is selected as first choice, clones that one too. It then computes
    /// per-frame steps that move the clones to the middle and grow them to the height of the search
    /// area.
    /// </summary>
    public void OnMagnifierClick(int pieceIdx) {
        if (!canClick || trainingDurationIsOver) { WriteDebugLog("OnMagnifierClick refused"); return; }
        canClick = false;
        WriteDebugLog("OnMagnifierClick started up");

        MagnifyMode = false;

        if (magnifiedFirstButton != null) {
            Destroy(magnifiedFirstButton.gameObject);
        }
        if (magnifiedSecondButton != null) {
            Destroy(magnifiedSecondButton.gameObject);
        }

        int newMagId = pieceIdx;
        // The selected piece is shown alongside, unless it is the piece that was clicked.
        int newMagSecondId = firstChoosenImage;
        if (newMagId == newMagSecondId) newMagSecondId = -1;

        magnifiedFirstButton = Instantiate(puzzleButtonPrefab, myCanvas.transform);
        BrandButtonColors(magnifiedFirstButton, HABranding.mainColor);
        // The clone carries the piece's name, so closing can select the piece again and RotateImg
        // can find the clone.
        magnifiedFirstButton.name = pieceButtons[newMagId].name;

        magFirstBtnRT = magnifiedFirstButton.gameObject.GetComponent<RectTransform>();
        magFirstBtnRT.sizeDelta = new Vector2(spriteSize, spriteSize);
        magFirstBtnRT.SetPosition(pieceButtons[newMagId].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas), CoordinateSystem.AsChildOfCanvas);
        firstNoteImgRTs = MakeButtonContent(magnifiedFirstButton, newMagId, Color.white);
        magnifiedFirstText = magnifiedFirstButton.transform.Find("Description Text").gameObject.GetComponent<Text>();
        // Base font size; the text grows up to twice this while magnifying.
        magnifyBaseMaxFontSize = magnifiedFirstText.resizeTextMaxSize;

        if (moneyTaskList != null) {
            magFirstImgRT = magnifiedFirstButton.transform.Find("Puzzle Image").gameObject.GetComponent<RectTransform>();
        } else {
            magFirstImgRT = null;
        }

        magnifiedFirstButton.onClick.RemoveAllListeners();
        // A click on a clone closes the magnifier.
        magnifiedFirstButton.onClick.AddListener(() => {
            OnMagnifierCloseClick();
        });

        float revSpriteSize = searchAreaSize.y;

        // The search area position shifted by half the canvas size, matching the local position of
        // a canvas child.
        Vector3 posFirst = searchAreaRectTransform.GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasSize / 2;
        Vector3 posSecond = posFirst;
        if (newMagSecondId == -1) {
            magnifiedSecondButton = null;
            magSecondBtnRT = null;
            magSecondImgRT = null;
            secondNoteImgRTs = null;
        } else {
            magnifiedSecondButton = Instantiate(puzzleButtonPrefab, myCanvas.transform);
            BrandButtonColors(magnifiedSecondButton, HABranding.mainColor);
            magnifiedSecondButton.name = pieceButtons[newMagSecondId].name;

            magSecondBtnRT = magnifiedSecondButton.gameObject.GetComponent<RectTransform>();
            magSecondBtnRT.sizeDelta = new Vector2(spriteSize, spriteSize);
            magSecondBtnRT.SetPosition(pieceButtons[newMagSecondId].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas), CoordinateSystem.AsChildOfCanvas);
            secondNoteImgRTs = MakeButtonContent(magnifiedSecondButton, newMagSecondId, Color.white);
            magnifiedSecondText = magnifiedSecondButton.transform.Find("Description Text").gameObject.GetComponent<Text>();

            if (moneyTaskList != null) {
                magSecondImgRT = magnifiedSecondButton.transform.Find("Puzzle Image").gameObject.GetComponent<RectTransform>();
            } else {
                magSecondImgRT = null;
            }

            magnifiedSecondButton.onClick.RemoveAllListeners();
            magnifiedSecondButton.onClick.AddListener(() => {
                OnMagnifierCloseClick();
            });

            // Two clones side by side shrink to fit the canvas width: a 600 high area with a 15
            // gap on a 1000 wide canvas needs 1230, so the size becomes 500 - 30 = 470 and the
            // clones move to x = ±250.
            if (2 * (searchAreaSize.y + realImageSpace) > canvasSize.x) {
                revSpriteSize = canvasSize.x / 2 - 2 * realImageSpace;
            }

            // The clones keep the left and right order of their pieces in the grid.
            if (magSecondBtnRT.localPosition.x < magFirstBtnRT.localPosition.x) {
                posSecond.x = -revSpriteSize / 2 - realImageSpace;
            } else posSecond.x = revSpriteSize / 2 + realImageSpace;
            posFirst.x = -posSecond.x;
        }

        // Calculate delta and steps while magnifying
        magStepSize = (new Vector2(revSpriteSize, revSpriteSize) - magFirstBtnRT.sizeDelta) / NUM_MAG_FRAMES;
        magStepFirst = (posFirst - magFirstBtnRT.localPosition) / NUM_MAG_FRAMES;
        if (magSecondBtnRT != null) {
            magStepSecond = (posSecond - magSecondBtnRT.localPosition) / NUM_MAG_FRAMES;
        }

        StartCoroutine(MagnifyButtons(true));
    }

    Vector2 magStepSize;
    Vector3 magStepFirst;
    Vector3 magStepSecond;

    RectTransform magFirstBtnRT, magFirstImgRT;
    RectTransform magSecondBtnRT, magSecondImgRT;
    Text magnifiedFirstText;
    Text magnifiedSecondText;
    int magnifyBaseMaxFontSize;

    /// <summary>
    /// Grows (show) or shrinks the clones in 15 equal steps while fading the grid and instruction
    /// out or in. After shrinking it destroys the clones and selects the original piece, after
    /// growing it selects the first clone; either way input opens again 0.1 s later.
    /// </summary>
    IEnumerator MagnifyButtons(bool show) {
        // Nothing is magnified, so only the input gate needs reopening.
        if (magnifiedFirstButton == null) {
            StartCoroutine(ReEnableCanClick());
            yield break;
        }

        CanvasGroup cg = searchArea.GetComponent<CanvasGroup>();
        if (cg != null) {
            if (show) {
                instructionText.CrossFadeAlpha(0, MAG_DURATION, true);
                // The grid stops taking clicks while clones are shown on top of it.
                cg.interactable = false;
                cg.CrossFadeAlpha(0, MAG_DURATION, true, this);
            } else {
                instructionText.CrossFadeAlpha(1, MAG_DURATION, true);
                cg.interactable = true;
                cg.CrossFadeAlpha(1, MAG_DURATION, true, this);
            }
        }

        for (int i = 0; i < NUM_MAG_FRAMES; i++) {
            if (show) {
                magFirstBtnRT.sizeDelta += magStepSize;
                magFirstBtnRT.localPosition = magFirstBtnRT.localPosition + magStepFirst;
                // Growing scales the font from 1.0 to 1.93 times the base over steps 0 to 14;
                // shrinking runs from 2.0 down to 1.07.
                magnifiedFirstText.resizeTextMaxSize = Mathf.RoundToInt(magnifyBaseMaxFontSize * (1 + ((float)i / (float)NUM_MAG_FRAMES)));

                if (magSecondBtnRT != null) {
                    magSecondBtnRT.sizeDelta += magStepSize;
                    magSecondBtnRT.localPosition = magSecondBtnRT.localPosition + magStepSecond;
                    magnifiedSecondText.resizeTextMaxSize = Mathf.RoundToInt(magnifyBaseMaxFontSize * (1 + ((float)i / (float)NUM_MAG_FRAMES)));
                }
            } else {
                magFirstBtnRT.sizeDelta -= magStepSize;
                magFirstBtnRT.localPosition = magFirstBtnRT.localPosition - magStepFirst;
                magnifiedFirstText.resizeTextMaxSize = Mathf.RoundToInt(magnifyBaseMaxFontSize * (2 - ((float)i / (float)NUM_MAG_FRAMES)));
                if (magSecondBtnRT != null) {
                    magSecondBtnRT.sizeDelta -= magStepSize;
                    magSecondBtnRT.localPosition = magSecondBtnRT.localPosition - magStepSecond;
                    magnifiedSecondText.resizeTextMaxSize = Mathf.RoundToInt(magnifyBaseMaxFontSize * (2 - ((float)i / (float)NUM_MAG_FRAMES)));
                }
            }

            // Money notes are laid out again for the clone's current width.
            if (firstNoteImgRTs != null) {
                PosMoneyChildImages(firstNoteImgRTs, magFirstImgRT, magFirstBtnRT.sizeDelta.x);
            }
            if (secondNoteImgRTs != null) {
                PosMoneyChildImages(secondNoteImgRTs, magSecondImgRT, magSecondBtnRT.sizeDelta.x);
            }
            yield return new WaitForSeconds(MAG_DURATION / NUM_MAG_FRAMES);
        }

        if (!show) {
            string pieceName = magnifiedFirstButton.name;
            Destroy(magnifiedFirstButton.gameObject);
            if (magnifiedSecondButton != null) {
                Destroy(magnifiedSecondButton.gameObject);
            }
            magnifiedFirstButton = null;
            magnifiedSecondButton = null;
            foreach (Button btn in pieceButtons) {
                // The clone's name equals its piece's name, which finds the piece to select again.
                if (btn.name == pieceName) {
                    keyboardInput.SelectButton(btn);
                    break;
                }
            }
            Debug.Log("Magnified buttons are disappeard now");
        } else {
            Debug.Log("Magnified buttons are full size now");
            keyboardInput.SelectButton(magnifiedFirstButton);
        }


        StartCoroutine(ReEnableCanClick());
    }

    /// <summary>
    /// Closes the magnifier through the shared input gate.
    /// </summary>
    public void OnMagnifierCloseClick() {
        if (!canClick || trainingDurationIsOver) { WriteDebugLog("OnMagnifierCloseClick refused"); return; }
        canClick = false;
        WriteDebugLog("OnMagnifierCloseClick started up");
        StartCoroutine(MagnifyButtons(false));
    }

    #endregion

    /// <summary>
    /// Adds the points to the round result, limited so the total of saved and round points never
    /// drops below zero, and starts the flying points from the piece or dot to the coin. A total of
    /// 10 with -18 becomes -10 and a new total of 0.
    /// </summary>
    private void showPointsAnim(int pointsDifference, int startPieceIndex) {
        WriteDebugLog("showPointsAnim, points=" + pointsDifference.ToString());
        int currentTotalAppPoints = currentResult.GamePoints + VISEDataSaver.instance.GamePoints;
        int newTotalAppPoints = currentTotalAppPoints + pointsDifference;

        if (newTotalAppPoints < 0) {
            pointsDifference = -(currentTotalAppPoints);
        }
        currentResult.GamePoints += pointsDifference;
        newTotalAppPoints = currentResult.GamePoints + VISEDataSaver.instance.GamePoints;

        Vector3 startPos;
        // Basics rounds start the animation at a dot: the button in click mode, the source image
        // in drag mode.
        if (currentResult.CurrentDifficulty == VISEConst.VISE_Difficulty.Basics) {
            if (!DataSaver.current_VISE_Param.DragMode) {
                startPos = basicsButtons[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasSize / 2;
            } else {
                startPos = basicDotImages[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasSize / 2;
            }
        } else {
            startPos = pieceButtons[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasSize / 2;
        }

        int tmpPointsDifference = pointsDifference;

        Vector2 coinPos = coinCurrentRT.GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasSize / 2;
        StartCoroutine(pointsTextMover.showPointsAnim(startPos, coinPos, tmpPointsDifference, newTotalAppPoints, 1.7f, scoreTextCurrent));
    }

    #region Unused Functions
    // filp a sprite horizontally
    private static Sprite FlipTextureHori(Sprite sprite) {
        Rect newRect = sprite.rect;
        newRect.x += newRect.width;
        newRect.width = -newRect.width;
        return Sprite.Create(sprite.texture, newRect, sprite.pivot);
    }
    #endregion

    #region Training Duration Measure

    /// <summary>
    /// Starts or restarts the training-end watcher; StartDT is set only on the first round. The
    /// coroutine is started by name because StopCoroutine with a string stops only coroutines
    /// started that way.
    /// </summary>
    public void TrainingStartedMeasureTime() {
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult.StartDT == DateTime.MinValue)
            currentResult.StartDT = DateTime.Now;
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Waits one frame, then checks once a second against the training end time; afterwards it
    /// blocks play, announces the end and offers the continue button, which leaves the scene after
    /// 30 s at the latest.
    /// </summary>
    IEnumerator EndTrainingAfterTime() {
        yield return null;
        while (DateTime.Now < VISEDataSaver.instance.TrainingEndTime) {
            yield return new WaitForSeconds(1);
        }
        Debug.Log("training duration: time is over");
        trainingDurationIsOver = true;
        messagePanel.SetActive(true);
        magnifyButtonImage.transform.parent.gameObject.SetActive(false);
        enlargeButtonPanel.SetActive(false);
        SpeakMessageText(TextParser.Instance.GetValue("Instruction Training Ends"));
        gameContinueButtonCurrent.gameObject.SetActive(true);
        gameContinueButtonCurrent.AutoContinueDuration = 30f;
        gameContinueButtonCurrent.AutoContinueEnabled = true;
    }

    #endregion

    #region Basics Task

    bool dragging;
    Vector3 dragSourcePosition;
    /// <summary>
    /// Source dot being dragged, or null.
    /// </summary>
    Transform objectToDrag;
    /// <summary>
    /// Destination dot under the mouse during a drag, or null; a wrong drop clears it so the dot
    /// flies back.
    /// </summary>
    Transform objectToDrop;
    Image objectToDragImage;
    Image objectToDropImage;
    /// <summary>
    /// Set while a rotation animation runs, so a new rotation waits for it to finish.
    /// </summary>
    bool inRotation;

    /// <summary>
    /// Dots flying back to their start; the three lists are parallel by index: object, per-frame
    /// step and destination.
    /// </summary>
    List<Transform> returningObjects = new List<Transform>();
    List<Vector3> returningObjectsSteps = new List<Vector3>();
    List<Vector3> returningObjectsDests = new List<Vector3>();

    /// <summary>
    /// Memorize variant, used when the current star count is exactly 1: the instruction hides after
    /// each correct move, and drop targets show their labels only once solved.
    /// </summary>
    bool basicsMemorize;
    List<Vector3> basicsDotPoss;
    List<Vector3> lowerDotPoss;
    float basicsDotSize;
    List<Button> basicsButtons;
    List<Button> basicsClickedButtons;
    List<Image> basicDotImages;
    List<Image> lowerDotImages;
    Vector2 basicsOuterDotSize;
    Vector2 basicsInnerDotSize;

    const string SOURCE_DOT_NAME = "SourceDot";
    const string DEST_DOT_NAME = "DestDot";

    /// <summary>
    /// With canvas groups the dots and lines fade out together when a Basics round ends.
    /// </summary>
    bool basicsWithCanvasGroups = true;

    /// <summary>
    /// Handles per-frame input: dragging of Basics dots in drag mode, the up and plus keys for the
    /// magnifier, the down and minus keys for the pause, and recalculation of the grid cells
    /// whenever the search area changes size.
    /// </summary>
    private void Update() {
        if (DataSaver.difficulty == VISEConst.VISE_Difficulty.Basics) {
            if (CurrentParam.DragMode) {
                if (Input.GetMouseButtonDown(0)) {
                    objectToDrag = GetDraggableTransformUnderMouse(true);
                    // A dot still flying back cannot be grabbed.
                    if (returningObjects.IndexOf(objectToDrag) > -1) objectToDrag = null;

                    if (objectToDrag != null) {
                        dragging = true;
                        // Drawn last, the dragged dot stays on top of all other dots.
                        objectToDrag.SetAsLastSibling();

                        dragSourcePosition = objectToDrag.localPosition;

                        objectToDragImage = objectToDrag.GetComponent<Image>();
                        // The dragged dot stops catching raycasts, so the raycast under the mouse
                        // finds the destination below it.
                        objectToDragImage.raycastTarget = false;
                        objectToDragImage.color = GlobalConst.HACOLOR_GOLD;
                    }
                }

                if (dragging && objectToDrag != null) {
                    var mp = Input.mousePosition;
                    // Converts screen pixels to canvas units, e.g. a factor of 1280/1920 = 0.67,
                    // then subtracts the search area position so the dot sits under the mouse.
                    mp.x *= canvasSize.x / Screen.width;
                    mp.y *= canvasSize.y / Screen.height;
                    objectToDrag.localPosition = mp - searchAreaCenterPos;

                    objectToDrop = GetDraggableTransformUnderMouse(false);

                    // Only the destination under the mouse is gold; all others turn gray, which
                    // also clears red marks early.
                    foreach(Image img in lowerDotImages) {
                        if (img.gameObject.transform == objectToDrop) {
                            img.color = GlobalConst.HACOLOR_GOLD;
                        } else {
                            img.color = Color.gray;
                        }
                    }
                }

                if (Input.GetMouseButtonUp(0)) {
                    if (objectToDrag != null) {
                        if (objectToDrop != null) {
                            currentResult.UserDidMakeChoice = true;

                            // Both names end in the dot number, e.g. "SourceDot3" and "DestDot3"
                            // give "3" and "3", a correct drop.
                            string source = objectToDrag.gameObject.name.Remove(0, SOURCE_DOT_NAME.Length);
                            string destination = objectToDrop.gameObject.name.Remove(0, DEST_DOT_NAME.Length);
                            bool dropCorrect = source == destination;

                            Image objectDropImage = objectToDrop.gameObject.GetComponent<Image>();
                            // Points for a dot: 2 + 4 per level + 2 per star, e.g. level 2 with 1
                            // star gives 12; a wrong drop costs 6.
                            int pointsDifference = 2 + VISEDataSaver.instance.level * 4 + DataSaver.CurrentPuzzleLevelStars * 2;

                            if (dropCorrect) {
                                objectToDrag.gameObject.SetActive(false);
                                objectDropImage.color = GlobalConst.HACOLOR_GREEN;
                                objectDropImage.raycastTarget = false;
                                instructionText.transform.parent.gameObject.SetActive(!basicsMemorize);
                                if (basicsMemorize) {
                                    // In the memorize variant only solved (green) destinations
                                    // show their labels.
                                    foreach(Image img in lowerDotImages) {
                                        foreach (Text txt in img.gameObject.GetComponentsInChildren<Text>(true)) {
                                            txt.gameObject.SetActive(img.color == GlobalConst.HACOLOR_GREEN);
                                        }
                                    }
                                }

                                // Destinations after the first start half transparent and are
                                // ignored as drop targets until they reach full alpha, so the next
                                // one in line fades in here and targets are filled in order.
                                lowerDotImages.Remove(objectDropImage);
                                if (lowerDotImages.Count > 0) {
                                    lowerDotImages[0].gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(1, 0.5f, true, this);
                                }
                                showPointsAnim(pointsDifference, basicDotImages.IndexOf(objectToDragImage));

                                // All destinations filled ends the round.
                                if (lowerDotImages.Count == 0) {
                                    BasicsEvaluateLevel();
                                }
                            } else {
                                objectDropImage.color = GlobalConst.HACOLOR_RED;
                                StartCoroutine(ResetRedColor(objectDropImage));
                                objectToDrop = null;
                                showPointsAnim(-pointsDifference / 2, basicDotImages.IndexOf(objectToDragImage));

                                if (basicsMemorize) {
                                    currentResult.BasicsNumWrongChoicesMemorize++;
                                } else {
                                    currentResult.BasicsNumWrongChoicesNormal++;
                                }
                            }
                        }

                        // A dot not accepted flies back in 30 frames, each moving one thirtieth of
                        // the way.
                        if (objectToDrop == null) {
                            returningObjects.Add(objectToDrag);
                            returningObjectsSteps.Add((dragSourcePosition - objectToDrag.localPosition) / 30);
                            returningObjectsDests.Add(dragSourcePosition);
                            objectToDragImage.color = GlobalConst.HACOLOR_BLUE;
                        }
                        objectToDrag = null;
                        objectToDragImage.raycastTarget = true;
                    }

                    dragging = false;
                }

                if (returningObjects.Count > 0) {
                    for (int i = 0; i < returningObjects.Count;) {

                        returningObjects[i].localPosition += returningObjectsSteps[i];
                        // Arrival is judged by x alone, then the dot snaps to its start; a purely
                        // vertical return snaps on the first frame.
                        if (Mathf.Abs(returningObjects[i].localPosition.x - returningObjectsDests[i].x) < 0.1f) {
                            returningObjects[i].localPosition = returningObjectsDests[i];
                            returningObjects.RemoveAt(i);
                            returningObjectsSteps.RemoveAt(i);
                            returningObjectsDests.RemoveAt(i);
                        } else i++;
                    }
                }
            }
        } else {
            // Magnifies the selected piece if none is open; otherwise the key closes the
            // magnifier.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.KeypadPlus)) {
                if (firstChoosenImage >= 0 && firstChoosenImage < pieceButtons.Count && magnifiedFirstButton == null) {
                    OnMagnifierClick(firstChoosenImage);
                } else OnMagnifierCloseClick();
            }
        }

        // Starts a pause, or ends the running one through the overlay.
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.KeypadMinus)) {
            if (pauseStartTime == DateTime.MinValue) {
                OnPauseButtonClick();
            } else {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }

        instructionText.color = Color.black;

        // adjust grid sizes dynamically
        if (searchAreaGLG.enabled) {
            Vector2 newSearchAreaSize = searchAreaRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            if (searchAreaSize != newSearchAreaSize) {
                searchAreaSize = newSearchAreaSize;
                canvasSize = canvasRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                Vector2 referenceResolution = myCanvas.gameObject.GetComponent<CanvasScaler>().referenceResolution;
                realImageSpace = VISEConst.IMAGE_SPACE * canvasSize.x / referenceResolution.x;
                int tmpLevel = VISEDataSaver.instance.level;
                int numBtn = VISEConst.PUZZLE_GAME_BTN_COUNT[tmpLevel];
                int numCols = VISEConst.NUM_COLS[tmpLevel];
                int numRows = VISEConst.PUZZLE_GAME_BTN_COUNT[tmpLevel] / numCols;
                // A partly filled last row still counts as a row.
                if (numBtn % numCols > 0) numRows++;
                float spriteSizeX = (searchAreaSize.x - (numCols + 1) * realImageSpace) / numCols;
                float spriteSizeY = (searchAreaSize.y - (numRows + 1) * realImageSpace) / numRows;
                spriteSize = Mathf.Min(spriteSizeX, spriteSizeY);
                searchAreaGLG.cellSize = new Vector2(spriteSize, spriteSize);
                searchAreaGLG.spacing = new Vector2(realImageSpace, realImageSpace);
                searchAreaGLG.childAlignment = TextAnchor.MiddleCenter;
                searchAreaGLG.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                searchAreaGLG.constraintCount = numCols;
            }
        }
    }

    /// <summary>
    /// After 5 s real time a red destination turns gray again, unless its colour changed in the
    /// meantime.
    /// </summary>
    IEnumerator ResetRedColor(Image img) {
        yield return new WaitForSecondsRealtime(5);
        if(img.color == GlobalConst.HACOLOR_RED) {
            img.color = Color.gray;
        }
    }

    /// <summary>
    /// Without an open magnifier the button toggles the magnify mode; with one it closes it.
    /// </summary>
    public void OnMagnifyButtonClicked() {
        if (magnifiedFirstButton == null) {
            MagnifyMode = !MagnifyMode;
        } else {
            OnMagnifierCloseClick();
        }
    }

    public void OnRotateRightButtonClicked() {
        RotateImg(true);
    }

    public void OnRotateLeftButtonClicked() {
        RotateImg(false);
    }

    /// <summary>
    /// Turns the first selected piece by 90 degrees (right means clockwise) and its clone if that
    /// is open; the stored angle is not wrapped, so 270 turned right is kept as 360. Needs
    /// pieceButtonRotations, which exists only in rotation rounds, the only rounds that show these
    /// buttons.
    /// </summary>
    private void RotateImg(bool right) {
        if (firstChoosenImage == -1 || inRotation) return;
        inRotation = true;

        RectTransform pieceRT = pieceButtons[firstChoosenImage].gameObject.GetComponent<RectTransform>();
        RectTransform magnifiedRT = null;
        if (magnifiedFirstButton != null && magnifiedFirstButton.name == pieceButtons[firstChoosenImage].name) {
            magnifiedRT = magnifiedFirstButton.gameObject.GetComponent<RectTransform>();
        } else if (magnifiedSecondButton != null && magnifiedSecondButton.name == pieceButtons[firstChoosenImage].name) {
            magnifiedRT = magnifiedSecondButton.gameObject.GetComponent<RectTransform>();
        }

        if (right) {
            pieceButtonRotations[firstChoosenImage] += 90;
            StartCoroutine(CRRotateImg(pieceRT, -90f / NUM_MAG_FRAMES));
            if (magnifiedRT != null) {
                StartCoroutine(CRRotateImg(magnifiedRT, -90f / NUM_MAG_FRAMES));
            }
        } else {
            pieceButtonRotations[firstChoosenImage] -= 90;
            StartCoroutine(CRRotateImg(pieceRT, 90f / NUM_MAG_FRAMES));
            if (magnifiedRT != null) {
                StartCoroutine(CRRotateImg(magnifiedRT, 90f / NUM_MAG_FRAMES));
            }
        }
    }

    /// <summary>
    /// Turns in 15 steps of 6 degrees over 0.25 s, then allows the next rotation.
    /// </summary>
    IEnumerator CRRotateImg(RectTransform btnRT, float rotateStep) {
        for (int i = 0; i < NUM_MAG_FRAMES; i++) {
            btnRT.Rotate(0, 0, rotateStep);
            yield return new WaitForSeconds(MAG_DURATION / NUM_MAG_FRAMES);
        }
        inRotation = false;
    }

    /// <summary>
    /// Swaps random pairs of positions, twice as many swaps as positions, so the dot order cannot
    /// be read from the layout.
    /// </summary>
    void BasicsShuffleDotPos() {
        for (int i = 0; i < basicsDotPoss.Count * 2; i++) {
            int first = Random.Range(0, basicsDotPoss.Count);
            int second = Random.Range(0, basicsDotPoss.Count);
            if (first == second) continue;
            Vector3 tmp = basicsDotPoss[first];
            basicsDotPoss[first] = basicsDotPoss[second];
            basicsDotPoss[second] = tmp;
        }
    }

    /// <summary>
    /// Builds a Basics round: the labels come from the level's pool text split at '-', the dots are
    /// placed in a jittered grid and shuffled, and either clickable dot buttons or, in drag mode,
    /// source dots plus a bottom row of destination dots are created.
    /// </summary>
    private void PrepareBasicsTask() {

        foreach (RectTransform child in searchArea.GetComponent<RectTransform>()) {
            Destroy(child.gameObject);
        }

        instructionText.transform.parent.gameObject.SetActive(true);
        string dotText = TextParser.Instance.GetValue("BasicsTask" + VISEDataSaver.instance.level.ToString());

        float percentPoints = Mathf.Clamp01(DataSaver.CurrentPuzzleLevelStars);

        // One earned star switches to the memorize variant.
        basicsMemorize = DataSaver.CurrentPuzzleLevelStars == 1;

        string markerName = "BasicsTaskHeadline";
        if (CurrentParam.DragMode) {
            markerName += "Move";
        }

        instructionText.text = TextParser.Instance.GetValue(markerName) + "\n" + dotText;
        string instrText = instructionText.text;
        if (basicsMemorize) {
            instructionText.text += "\n" + TextParser.Instance.GetValue("BasicsTaskSubline");
            instrText += "\n[{500}]" + TextParser.Instance.GetValue("BasicsTaskSubline");
        }
        TextParser.Instance.AddTextToSpeakList(instrText);

        string[] dotTexts = dotText.Split('-');
        int numDots = dotTexts.Length;

        float searchAreaHeight = searchAreaSize.y;
        float lowerAreaHeight = 0;
        // Dot size shrinks by half a percent per level, e.g. 20% at level 4 in a 600 high area
        // gives 600 × 18 / 100 = 108.
        basicsDotSize = searchAreaHeight * (VISEConst.BASICS_DOT_SIZE_PERCENT - VISEDataSaver.instance.level / 2f) / 100;

        // In drag mode the upper 75% hold the sources and the lower 25% the destination row, so
        // the dot must fit both one row of all dots and that lower height.
        if (CurrentParam.DragMode) {
            if (basicsDotSize > searchAreaSize.x / numDots) basicsDotSize = searchAreaSize.x / numDots;
            searchAreaHeight = searchAreaSize.y * 0.75f;
            lowerAreaHeight = searchAreaSize.y * 0.25f;
            if (basicsDotSize > lowerAreaHeight) basicsDotSize = lowerAreaHeight;
        }

        searchAreaCenterPos = searchArea.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas);
        starsPanel.SetActive(false);

        basicsOuterDotSize = new Vector2(basicsDotSize, basicsDotSize);
        float innerDotSize = basicsDotSize * VISEConst.BASICS_INNER_DOT_SIZE_PERCENT / 100;
        basicsInnerDotSize = new Vector2(innerDotSize, innerDotSize);

        basicsDotPoss = new List<Vector3>();
        basicsClickedButtons = new List<Button>();

        // Row count depends on the dot count; columns are rounded up, so the last row may hold fewer.
        int numRows = 2;
        if (numDots > 6) numRows = 3;
        if (numDots > 21) numRows = 4;
        // Rounded-up division, e.g. 10 dots in 3 rows give 4 columns with 4, 4 and 2 dots.
        int numCols = (numDots + numRows - 1) / numRows;

        float colDist = searchAreaSize.x / numCols;
        float rowDist = -searchAreaHeight / numRows;
        float upperY = (searchAreaHeight + rowDist) / 2;
        if (CurrentParam.DragMode) {
            upperY += basicsDotSize / 2;
        }
        float leftX = (-searchAreaSize.x + colDist) / 2;
        // Each dot is moved at random by up to half the free space of its cell, so it stays inside
        // the cell: a 250 wide cell with a 100 dot allows ±75.
        float noiseCD = (colDist - basicsDotSize) / 2;
        float noiseRD = (-rowDist - basicsDotSize) / 2;
        for (int j = 0; j < numDots; j++) {
            int index1 = j / numCols;
            int index2 = j % numCols;
            Vector3 dotPos = new Vector3(leftX + colDist * index2, upperY + rowDist * index1, 0);
            dotPos.x += Random.Range(-noiseCD, noiseCD);
            dotPos.y += Random.Range(-noiseRD, noiseRD);
            basicsDotPoss.Add(dotPos);
        }

        BasicsShuffleDotPos();

        if (!CurrentParam.DragMode) {
            basicsButtons = new List<Button>();

            for (int j = 0; j < numDots; j++) {
                string dotText2 = dotTexts[j].Trim();
                basicsButtons.Add(BasicsDrawDotButton(j, basicsDotPoss[j], dotText2));
            }
        } else {
            basicDotImages = new List<Image>();
            for (int j = 0; j < numDots; j++) {
                string dotText2 = dotTexts[j].Trim();
                basicDotImages.Add(BasicsDrawDotImage(j, basicsDotPoss[j], dotText2, true));
            }

            lowerDotPoss = new List<Vector3>();
            lowerDotImages = new List<Image>();
            colDist = searchAreaSize.x / numDots;
            rowDist = 0;
            // The destination row lies at the bottom edge, evenly spaced and in dot order.
            upperY = (-searchAreaSize.y + basicsDotSize) / 2;
            leftX = (colDist - searchAreaSize.x) / 2;

            for (int j = 0; j < numDots; j++) {
                Vector3 dotPos = new Vector3(leftX + colDist * j, upperY, 0);
                lowerDotPoss.Add(dotPos);
            }

            for (int j = 0; j < numDots; j++) {
                string dotText2 = dotTexts[j].Trim();
                lowerDotImages.Add(BasicsDrawDotImage(j, lowerDotPoss[j], dotText2, false));
            }

        }

        gameContinueButtonCurrent.gameObject.SetActive(false);

        // Creates currentResult, so the Basics fields below can only be written after this call.
        OnGameAssetsReady(null);

        currentResult.BasicsNumDots = numDots;
        if (basicsMemorize) {
            currentResult.BasicsNumWrongChoicesMemorize = 0;
        } else {
            currentResult.BasicsNumWrongChoicesNormal = 0;
        }
    }

    /// <summary>
    /// Creates a clickable dot: a circle button named only by its number, which OnBasicsDotClicked
    /// parses, with a white inner circle and the label text on top.
    /// </summary>
    Button BasicsDrawDotButton(int dotNo, Vector3 dotPos, string dotText) {
        GameObject outerDotGO = new GameObject(dotNo.ToString());
        RectTransform outerDotRT = outerDotGO.AddComponent<RectTransform>();
        outerDotRT.SetParent(searchArea.GetComponent<RectTransform>(), false);
        outerDotRT.localPosition = dotPos;
        outerDotRT.sizeDelta = basicsOuterDotSize;
        Image outerDotImage = outerDotGO.AddComponent<Image>();
        outerDotImage.sprite = whiteCircle;
        outerDotImage.color = Color.white;
        Button outerDotButton = outerDotGO.AddComponent<Button>();
        ColorBlock cb = outerDotButton.colors;
        cb.normalColor = Color.gray;
        cb.highlightedColor = ColorCalc.SetAlpha(GlobalConst.HACOLOR_GOLD, 0.75f);
        outerDotButton.colors = cb;
        outerDotButton.onClick.AddListener(() => OnBasicsDotClicked());
        if (basicsWithCanvasGroups) outerDotGO.AddComponent<CanvasGroup>().alpha = 1.0f;

        GameObject innerDotGO = new GameObject("InnerDot " + dotNo.ToString());
        RectTransform innerDotRT = innerDotGO.AddComponent<RectTransform>();
        innerDotRT.SetParent(outerDotRT, false);
        innerDotRT.sizeDelta = basicsInnerDotSize;
        Image innerDotImage = innerDotGO.AddComponent<Image>();
        innerDotImage.sprite = whiteCircle;
        innerDotImage.color = Color.white;

        GameObject innerTextGO = new GameObject("InnerText " + dotNo.ToString());
        RectTransform innerTextRT = innerTextGO.AddComponent<RectTransform>();
        innerTextRT.SetParent(outerDotRT, false);
        innerTextRT.sizeDelta = basicsOuterDotSize;
        Text innerText = innerTextGO.AddComponent<Text>();
        innerText.font = TextParser.Instance.allTextsFont;
        innerText.color = Color.black;
        innerText.alignment = TextAnchor.MiddleCenter;
        innerText.fontSize = Mathf.RoundToInt(basicsOuterDotSize.y * VISEConst.BASICS_FONT_SIZE_PERCENT / 100);
        innerText.text = dotText;

        return outerDotButton;
    }

    /// <summary>
    /// Creates a source or destination dot image named with its prefix and number; sources are
    /// blue, destinations gray, and only destination 0 starts fully opaque, which lets it accept
    /// drops first.
    /// </summary>
    Image BasicsDrawDotImage(int dotNo, Vector3 dotPos, string dotText, bool sourceDot) {
        string goName = dotNo.ToString();
        if (sourceDot) goName = SOURCE_DOT_NAME + goName; else goName = DEST_DOT_NAME + goName;

        GameObject outerDotGO = new GameObject(goName);
        RectTransform outerDotRT = outerDotGO.AddComponent<RectTransform>();
        outerDotRT.SetParent(searchArea.GetComponent<RectTransform>(), false);
        outerDotRT.localPosition = dotPos;
        outerDotRT.sizeDelta = basicsOuterDotSize;
        Image outerDotImage = outerDotGO.AddComponent<Image>();
        outerDotImage.sprite = whiteCircle;
        if (sourceDot) {
            outerDotImage.color = GlobalConst.HACOLOR_BLUE;
        } else {
            outerDotImage.color = Color.gray;
        }
        if (basicsWithCanvasGroups) outerDotGO.AddComponent<CanvasGroup>().alpha = (sourceDot || dotNo == 0) ? 1.0f : 0.5f;

        GameObject innerDotGO = new GameObject("InnerDot " + goName);
        RectTransform innerDotRT = innerDotGO.AddComponent<RectTransform>();
        innerDotRT.SetParent(outerDotRT, false);
        innerDotRT.sizeDelta = basicsInnerDotSize;
        Image innerDotImage = innerDotGO.AddComponent<Image>();
        innerDotImage.sprite = whiteCircle;
        innerDotImage.color = Color.white;

        GameObject innerTextGO = new GameObject("InnerText " + goName);
        RectTransform innerTextRT = innerTextGO.AddComponent<RectTransform>();
        innerTextRT.SetParent(outerDotRT, false);
        innerTextRT.sizeDelta = basicsOuterDotSize;
        Text innerText = innerTextGO.AddComponent<Text>();
        innerText.font = TextParser.Instance.allTextsFont;
        innerText.color = Color.black;
        innerText.alignment = TextAnchor.MiddleCenter;
        innerText.fontSize = Mathf.RoundToInt(basicsOuterDotSize.y * VISEConst.BASICS_FONT_SIZE_PERCENT / 100);
        innerText.text = dotText;

        return outerDotImage;
    }

    /// <summary>
    /// Handles a click on a dot: a dot already clicked is ignored, the next dot in number order
    /// turns green, earns points and is joined by a line to the previous one, and any other dot
    /// turns red and costs half the points.
    /// </summary>
    private void OnBasicsDotClicked() {
        TextParser.Instance.Silence();
        currentResult.UserDidMakeChoice = true;
        int dotNo = int.Parse(EventSystem.current.currentSelectedGameObject.name);
        Button dotButton = basicsButtons[dotNo];
        foreach (Button btn in basicsClickedButtons) {
            if (btn == dotButton) return;
        }

        // The expected dot is the one whose number equals the count already clicked, so dots must
        // be clicked as 0, 1, 2 and so on.
        bool nextDot = (dotNo == basicsClickedButtons.Count);
        ColorBlock cb = dotButton.colors;
        cb.normalColor = Color.white;
        dotButton.colors = cb;

        Image dotImage = dotButton.gameObject.GetComponent<Image>();

        int pointsDifference = 2 + VISEDataSaver.instance.level * 4 + DataSaver.CurrentPuzzleLevelStars * 2;

        if (nextDot) {
            instructionText.transform.parent.gameObject.SetActive(!basicsMemorize);
            dotImage.color = GlobalConst.HACOLOR_GREEN;
            showPointsAnim(pointsDifference, dotNo);

            bool alreadyClicked = false;
            foreach (Button btn in basicsClickedButtons) {
                if (btn == dotButton) {
                    alreadyClicked = true;
                    break;
                }
            }

            if (!alreadyClicked) {
                basicsClickedButtons.Add(dotButton);
                if (basicsClickedButtons.Count > 1) {
                    BasicsDrawLine(basicsClickedButtons[basicsClickedButtons.Count - 2].gameObject, basicsClickedButtons[basicsClickedButtons.Count - 1].gameObject);
                }

                // The last dot ends the round.
                if (basicsClickedButtons.Count == basicsButtons.Count) {
                    BasicsEvaluateLevel();
                }
            }
        } else {
            dotImage.color = GlobalConst.HACOLOR_RED;
            showPointsAnim(-pointsDifference / 2, dotNo);
            if (basicsMemorize) {
                currentResult.BasicsNumWrongChoicesMemorize++;
            } else {
                currentResult.BasicsNumWrongChoicesNormal++;
            }
        }
    }

    /// <summary>
    /// Draws a line between two dot centres, shortened by one dot size so it ends at the dot edges.
    /// Dots at (0,0) and (300,400) are 500 apart; with 100 dots the line is 400 long and centred at
    /// (150,200).
    /// </summary>
    void BasicsDrawLine(GameObject btn1, GameObject btn2) {
        Vector3 dotPos1 = btn1.GetComponent<RectTransform>().localPosition;
        Vector3 dotPos2 = btn2.GetComponent<RectTransform>().localPosition;
        Vector3 lineCenter = dotPos1 + (dotPos2 - dotPos1) / 2;
        float distance = Mathf.Sqrt((dotPos2.x - dotPos1.x) * (dotPos2.x - dotPos1.x) + (dotPos2.y - dotPos1.y) * (dotPos2.y - dotPos1.y));
        float rotation = HeadappInputModule.CalculateAngle(dotPos1, dotPos2);
        float length = distance - basicsDotSize;
        float lineHeight = searchAreaSize.y / 100;
        GameObject lineGO = new GameObject("Line");
        RectTransform lineRT = lineGO.AddComponent<RectTransform>();
        lineRT.SetParent(searchArea.GetComponent<RectTransform>(), false);
        // As the first child the line is drawn behind the dots.
        lineRT.SetAsFirstSibling();
        lineRT.localPosition = lineCenter;
        lineRT.localEulerAngles = new Vector3(0, 0, rotation);
        lineRT.sizeDelta = new Vector2(length, lineHeight);
        Image lineImage = lineGO.AddComponent<Image>();
        lineImage.sprite = null;
        lineImage.color = GlobalConst.HACOLOR_GREEN;
        if (basicsWithCanvasGroups) lineGO.AddComponent<CanvasGroup>().alpha = 1.0f;
    }

    /// <summary>
    /// Ends a Basics round: stores the solution time in whole seconds for the variant played,
    /// disables the dot buttons, fades out every visible child and evaluates.
    /// </summary>
    void BasicsEvaluateLevel() {
        currentResult.EndDT = DateTime.Now;
        if(basicsMemorize) {
            currentResult.BasicsSolutionTimeMemorize = Convert.ToInt32(currentResult.EndDT.Subtract(currentResult.StartDT).TotalSeconds);
        } else {
            currentResult.BasicsSolutionTimeNormal = Convert.ToInt32(currentResult.EndDT.Subtract(currentResult.StartDT).TotalSeconds);
        }

        if (basicsButtons != null) {
            foreach (Button btn in basicsButtons) {
                btn.interactable = false;
            }
        }

        if (basicsWithCanvasGroups) {
            foreach (RectTransform child in searchArea.GetComponent<RectTransform>()) {
                if (child.gameObject.activeInHierarchy)
                    child.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0, 0.5f, true, this);

            }
        }

        StartCoroutine(EvaluateAndSaveResult());
    }

    /// <summary>
    /// Returns everything the event system hits at the mouse position, or null when nothing is hit.
    /// </summary>
    List<RaycastResult> GetObjectsUnderMouse() {
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = Input.mousePosition;

        List<RaycastResult> res = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, res);
        if (res.Count <= 0) return null;
        return res;
    }

    /// <summary>
    /// Returns the first hit, in the order RaycastAll gives, that is a source dot or, when looking
    /// for a destination, a destination dot at full alpha; &amp;&amp; binds tighter than ||, so
    /// each side of the test applies to one kind.
    /// </summary>
    Transform GetDraggableTransformUnderMouse(bool sourceDot) {
        List<RaycastResult> objects = GetObjectsUnderMouse();
        if (objects != null) {
            foreach (RaycastResult o in objects) {
                if (sourceDot && o.gameObject.name.IndexOf(SOURCE_DOT_NAME) == 0 ||
                    !sourceDot && o.gameObject.name.IndexOf(DEST_DOT_NAME) == 0 && o.gameObject.GetComponent<CanvasGroup>().alpha == 1.0f) {
                    return o.gameObject.transform;
                }
            }
        }
        return null;
    }

    #endregion


}
