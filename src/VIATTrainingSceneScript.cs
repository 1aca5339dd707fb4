/*
 * Runs one visual-attention training session in which generated items scroll across a panel and
 * the player reacts to the ones that match the current target. StartNewLevel builds the level's
 * tasks, starts the session timer and launches BuildTaskElements, which lays out the panels,
 * spawns the items and shows the targets before movement starts. Each item reports back through
 * OnItemAction, which scores points, counts errors, and moves on to the next task or to
 * EvaluateAndSaveResult once every item has left the screen. Pause, help and instruction overlays
 * stop and resume movement through the shared scripts list, and EndTrainingAfterTime closes the
 * session when the configured end time passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using HAExtensionMethods;

/// <summary>
/// Expects the serialized references to be assigned in the scene, and expects
/// VIATDataSaver.instance to exist before Start runs, since nearly every method reads level data
/// and results through DS.
/// </summary>
public class VIATTrainingSceneScript : MonoBehaviour
{
    // rectTransforms needed
    public RectTransform movePanel;
    public RectTransform taskPanel;
    public RectTransform destinationPanel;

    private string COLORSPLASH_SPRITENAME = "colorsplash_";
    private string COLORSPLASH_ATLASNAME = "Sprites/VITA/colorsplash";

    /// <summary>
    /// Indexed by the integer value of the HA_LevelChangeKind returned from
    /// SwitchDifficulies_SaveResult, so the entry order must follow that enum's values; the
    /// "unused" slots only keep the later entries at their indices.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] { "MsgDiffStay", "unused", "unused", "unused", "unused", "unused", "MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached" };

    // score texts needed
    public TextMeshProUGUI scoreTextLeft;
    public TextMeshProUGUI scoreTextRight;
    public GameObject coinLeft;
    public GameObject coinRight;
    GameObject coinCurrent;
    GameObject currentHelpButton;
    public GameObject leftHelpButton;
    public GameObject rightHelpButton;

    public Button endPauseButton;
    public Canvas myCanvas;
    public UnsplashImageLoader unsplashImageLoader;
    public HeadappInputModule keyboardInput;
    public TMP_InputField levelInputField;
    public GameObject restartLevelButton;
    public InstructionPanelScript instructionPanel;

    // keep track of rect sizes of movepanel and centerpanel
    Vector2 centerPanelSize = Vector2.zero;
    Vector2 movePanelSize = Vector2.zero;
    Vector2 itemSize = Vector2.zero;

    /// <summary>
    /// DateTime.MinValue means "not paused"; OnPauseButtonClick, OnPauseFinished and Update all
    /// test or reset against that value.
    /// </summary>
    DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// Set by the timer coroutine when the session end time has passed and cleared again in
    /// TrainingStartedMeasureTime; while it is true StartMovement does nothing and pausing is
    /// refused.
    /// </summary>
    private bool trainingDurationIsOver;

    TextMeshProUGUI scoreTextCurrent;

    public GameObject leftContinueBtnPanel, rightContinueBtnPanel;
    public GameObject leftPauseButtonPanel, rightPauseButtonPanel;

    public RectTransform progressPanelHorziontal;

    public GameObject itemPrefab;
    public Image[] targetImages;
    public Image[] targetMarkImages;
    public GameObject[] targetTexts;

    /// <summary>
    /// Found on first layout from the fixed parent chain of movePanel: itemsPanel is its parent and
    /// centerPanel sits two levels above that.
    /// </summary>
    RectTransform itemsPanel;
    RectTransform centerPanel;
    HA_VIAT_Result currentResult;

    /// <summary>
    /// Holds the item scripts of the current task only; set to null once all of them have left the
    /// screen, which turns StopMovement and StartMovement into no-ops until the next
    /// BuildTaskElements.
    /// </summary>
    List<VIATItemScript> scripts;
    /// <summary>
    /// Counts the items of the current task that have not yet left the screen; OnItemAction case 5
    /// counts it down to zero.
    /// </summary>
    int itemsToShow;
    Vector2 workingPanelSize;

    Sprite hookSprite, crossSprite;

    /// <summary>
    /// Index into DS.trainingTask of the task whose items are on screen.
    /// </summary>
    int currentTrainingTaskIdx;
    VIAT_LevelDescription levelDescription;

    // helper methods
    public void WriteDebugLog(string pos)
    {
        // Frames per second come from the smoothed frame time, so at a smoothDeltaTime of 0.02 the
        // log shows 50.
        float currentFps = 1.0f / Time.smoothDeltaTime;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(currentFps)));
    }
    

    // properties
    HA_VIAT_Param CurrentParam => DS.current_VIAT_Param;
    HA_Patient CurrentPatient
    {
        get
        {
            // Yields null when no data saver exists or no user is chosen; callers then treat the
            // patient as having no neglect side.
            return (UserDataSaver.instance == null) || (UserDataSaver.instance.choosenUser == null) ? null : UserDataSaver.instance.choosenUser.patient;
        }
    }
    VIATDataSaver DS => VIATDataSaver.instance;

    TextParser TP => TextParser.Instance;

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the children are still present right after
    /// this returns.
    /// </summary>
    private void DestroyAllChilds(Transform parent)
    {
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The scene text is set up before anything else so the later TP lookups for help,
        // instruction and result messages can be resolved.
        TP.InitalizeScene("VIAT", true, TextParser.TTSButtonKind.Visible);
        EnableLeftRightElements();

        // The two sprites are loaded once here and reused in BuildTaskElements as the mark images
        // for unmatch and match targets.
        hookSprite = HA_UI_Helpers.GetResourceSprite(COLORSPLASH_SPRITENAME + "3", COLORSPLASH_ATLASNAME);
        crossSprite = HA_UI_Helpers.GetResourceSprite(COLORSPLASH_SPRITENAME + "4", COLORSPLASH_ATLASNAME);
        StartNewLevel();
    }

    /// <summary>
    /// Puts the score, coin and help button on the patient's attended side and the pause and
    /// continue buttons on the opposite side, then stores the chosen score text, coin and help
    /// button for later updates.
    /// </summary>
    private void EnableLeftRightElements()
    {
        HA_NeglectSide neglectSide = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null)
        {
            neglectSide = CurrentPatient.neglectSide;
        }

        // Only a right-side neglect moves the score, coin and help elements to the right; a
        // left-side neglect, no neglect, or no patient at all keeps them on the left.
        bool leftElementsEnabled = neglectSide != HA_NeglectSide.nsRight;
        coinLeft.transform.parent.parent.gameObject.SetActive(leftElementsEnabled);
        coinRight.transform.parent.parent.gameObject.SetActive(!leftElementsEnabled);
        // Pause and continue panels are switched the inverse way, so they always end up opposite
        // the score side.
        leftPauseButtonPanel.SetActive(!leftElementsEnabled);
        rightPauseButtonPanel.SetActive(leftElementsEnabled);


        leftContinueBtnPanel.SetActive(!leftElementsEnabled);
        rightContinueBtnPanel.SetActive(leftElementsEnabled);

        leftHelpButton.transform.parent.parent.gameObject.SetActive(leftElementsEnabled);
        rightHelpButton.transform.parent.parent.gameObject.SetActive(!leftElementsEnabled);

        if (leftElementsEnabled)
        {
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
        }
        else
        {
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;
        }
    }
    void SetPanelsSizeAndPosition()
    {
        // The parent lookups run once; later calls, such as those after a resolution change, reuse
        // the cached transforms.
        if (itemsPanel == null)
        {
            itemsPanel = (movePanel.transform.parent).gameObject.GetComponent<RectTransform>();
            centerPanel = (itemsPanel.transform.parent.parent).gameObject.GetComponent<RectTransform>();
        }

        movePanelSize = movePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        centerPanelSize = centerPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        Debug.Log(string.Format("SetPanelsSizeAndPosition call for centerPanelSize x = {0:0}, y= {1:0}", centerPanelSize.x, centerPanelSize.y));

        // Item edge length is one sixth of the move panel height; for example a height of 600
        // gives 100 by 100 items.
        float itemSizeXY = movePanelSize.y / 6f;
        itemSize = new Vector2(itemSizeXY, itemSizeXY);

        // set destination panel's size & position
        Vector2 destinationPanelSize = destinationPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        destinationPanelSize.x = itemSizeXY;
        destinationPanel.SetSize(destinationPanelSize, CoordinateSystem.IgnoreAnchorsAndPivot);

        // set task panel's size 
        RectTransform taskPanelParent = taskPanel.parent.parent.gameObject.GetComponent<RectTransform>();
        Vector2 taskPanelParentSize = taskPanelParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // The task column is one and a half items wide, so with 100-pixel items it becomes 150
        // wide.
        taskPanelParentSize.x = itemSizeXY * 1.5f;
        taskPanelParent.SetSize(taskPanelParentSize, CoordinateSystem.IgnoreAnchorsAndPivot);

        // set items panel's size 
        RectTransform itemsPanelParent = itemsPanel.parent.gameObject.GetComponent<RectTransform>();
        Vector2 itemsPanelParentSize = itemsPanelParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float extraX = 0f;
        // The items area fills the rest of the center width; with a center width of 1200 and a
        // 150-wide task column it becomes 1050. extraX is zero, so it adds no margin here.
        itemsPanelParentSize.x = centerPanelSize.x - extraX * 2 - taskPanelParentSize.x;
        itemsPanelParent.SetSize(itemsPanelParentSize, CoordinateSystem.IgnoreAnchorsAndPivot);

        // set items panel and target panel's position  
        if (DS.current_VIAT_Param.Direction == (int)VIATDirection.Left)
        {
            // For the Left direction the task column sits at the left edge and the items area
            // follows it; the destination marker is placed at the far right of the items area, one
            // item width plus 12.5 in from its edge.
            taskPanelParent.SetPosition(new Vector2(extraX, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            itemsPanelParent.SetPosition(new Vector2(extraX + taskPanelParentSize.x, 0), CoordinateSystem.IgnoreAnchorsAndPivot);

            // set destination panel's position
            destinationPanel.SetPosition(
                new Vector2(itemsPanelParentSize.x - itemSizeXY - 3.5f - 9f, 3.5f),
                CoordinateSystem.IgnoreAnchorsAndPivot);
        }
        else
        {
            // For the other direction the items area starts at the left edge, the task column
            // follows it, and the destination marker sits 3.5 in from the items area's left
            // corner.
            taskPanelParent.SetPosition(new Vector2(extraX + itemsPanelParentSize.x, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            itemsPanelParent.SetPosition(new Vector2(extraX, 0), CoordinateSystem.IgnoreAnchorsAndPivot);

            // set destination panel's position
            destinationPanel.SetPosition(new Vector2(3.5f, 3.5f), CoordinateSystem.IgnoreAnchorsAndPivot);
        }

        // set target icons size and position
        for (int i = 0; i < targetImages.Length; i++)
        {
            // Every target icon gets the item size and is centred in its parent: a 150 by 400
            // parent with 100-pixel items puts the icon at (25, 150).
            RectTransform img = targetImages[i].gameObject.GetComponent<RectTransform>();
            RectTransform parent = img.parent.gameObject.GetComponent<RectTransform>();
            img.SetSize(itemSize, CoordinateSystem.IgnoreAnchorsAndPivot);  
            img.SetPosition((parent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) - itemSize) / 2, CoordinateSystem.IgnoreAnchorsAndPivot);
        }

        // set instruction panel's position and size 
        RectTransform instructionPanelTransform = instructionPanel.GetComponent<RectTransform>();
        // The instruction panel leaves a task-column-wide gap on both sides, so with a center
        // width of 1200 and a 150 column it is 900 wide and starts at x = 150.
        float offsetX = extraX + taskPanelParentSize.x;
        Vector2 instructionPanelSize = new Vector2(centerPanelSize.x - offsetX * 2, itemsPanelParentSize.y);
        instructionPanelTransform.SetSize(instructionPanelSize, CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 instructionPanelPosition = new Vector2(offsetX, centerPanel.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot).y);
        instructionPanelTransform.SetPosition(instructionPanelPosition, CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    public void OnRestartLevelButtonClicked()
    {
        // The field shows levels counted from one while DS.level counts from zero; int.Parse
        // throws on text that is not a whole number.
        DS.level = int.Parse(levelInputField.text) - 1;
        if (DS.level < 0)
            DS.level = 0;
        else if (DS.level >= VIATConst.NUM_RESULT_LEVELS)
            DS.level = 13;
        // The clamped value is written back so the field shows the level actually started.
        levelInputField.text = (DS.level + 1).ToString();
        // Marks the chosen level as available before starting it.
        DS.levelAvailable[DS.level] = true;
        StartNewLevel();
    }

    void StartNewLevel()
    {
        // Closes any open help or instruction overlay before the new level begins.
        instructionPanel.gameObject.SetActive(false);


        levelInputField.text = (DS.level + 1).ToString();
        // The level field and restart button exist for debug builds only and are hidden in release
        // builds.
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);
        levelDescription = DS.LevelDescription;

        try
        {
            currentResult = DS.CreateAndAppendResult();

        }
        catch 
        {
            currentResult = null;
        }

        DS.trainingTask = new List<VIATTask>();
        // A level is split into numItemChanges + 1 tasks, so the targets change numItemChanges
        // times within it.
        for (int i = 0; i < levelDescription.numItemChanges + 1; i++)
        {
            bool noChangeInItemFound = true;
            VIATTask currentTask;
            do
            {
                // Integer division drops any remainder: 20 items with 2 changes gives 3 tasks of 6
                // items, 18 in all.
                currentTask = new VIATTask(levelDescription.numItems / (levelDescription.numItemChanges + 1));
                if (i > 0)
                {
                    // A new task is drawn again until it differs from the previous one in at least
                    // one of the six use flags or target values, so each change of task is visible
                    // to the player; the first task is accepted as drawn.
                    noChangeInItemFound =
                        (DS.trainingTask[i-1].useTarget[0] != currentTask.useTarget[0]) || 
                        (DS.trainingTask[i - 1].shapeTarget != currentTask.shapeTarget) || 
                        (DS.trainingTask[i - 1].useTarget[1] != currentTask.useTarget[1]) ||
                        (DS.trainingTask[i - 1].colorTarget != currentTask.colorTarget) ||
                        (DS.trainingTask[i - 1].useTarget[2] != currentTask.useTarget[2]) ||
                        (DS.trainingTask[i - 1].patternTarget != currentTask.patternTarget)
                        ;
                }
            } while (!noChangeInItemFound);

            DS.trainingTask.Add(currentTask);
        }

        for (int i = 0; i < targetImages.Length; i++)
        {
            targetImages[i].gameObject.SetActive(false);
            targetMarkImages[i].gameObject.SetActive(false);
            targetTexts[i].SetActive(false);
        }
        // Records the start of this level; the running total of shown items is also reset a few
        // lines below so the progress bar starts empty.
        DS.lastTimeOfLevelChange = DateTime.Now;
        currentResult.NumItems = levelDescription.numItems;
        currentTrainingTaskIdx = 0;

        progressPanelHorziontal.gameObject.SetActive(false);
        DS.itemsShownTotal = 0;

        // Restarts the session timer coroutine before the first task is built.
        TrainingStartedMeasureTime();            
        StartCoroutine(BuildTaskElements());
        
        WriteDebugLog("StartNewLevel ends");
    }

    IEnumerator BuildTaskElements()
    {
        // The old items are destroyed first; the realtime wait and the end-of-frame wait let that
        // take effect and let the layout settle before sizes are read.
        DestroyAllChilds(movePanel);
        yield return new WaitForSecondsRealtime(0.2f);
        yield return new WaitForEndOfFrame();
        SetPanelsSizeAndPosition();


        // Vertical starts are drawn from the top five of the six item rows, so a whole item fits
        // below the highest start. previousPositions holds the last two starts and is seeded with
        // both ends of that range.
        float reservedY = itemSize.y * 5f;
        float[] previousPositions = { 0.0f, reservedY };
        Vector2 workingPanelSize = movePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Horizontal spacing lets numItemsOnScreen items share the panel width; a 1200-wide panel
        // with 4 items on screen spaces them 300 apart.
        float itemWidth = workingPanelSize.x / DS.LevelDescription.numItemsOnScreen;
        scripts = new List<VIATItemScript>();
        int i = 0;

        VIATTask currentTrainingTask = DS.trainingTask[currentTrainingTaskIdx];
        for (int j = 0; j < currentTrainingTask.items.Count; j++, i++)
        {
            GameObject itemObj = Instantiate(itemPrefab);

            itemObj.name = "Item" + i.ToString();
            itemObj.transform.SetParent(movePanel, false); // param: worldPositionStays false fixes problem that objects get inactive

            VIATItemScript script = itemObj.GetComponent<VIATItemScript>();
            scripts.Add(script); // keep track of which graphics we are using

            // find random positions where items should move along
            // we need to ensure that positions are 'differently' enough to not mix items up

            // determine the second random value
            float r2;
            // Redraws until the new start is at least one item height away from both previous
            // starts; with 100-pixel items the first start must lie between 100 and 400.
            do
            {
                r2 = UnityEngine.Random.Range(0.0f, reservedY);
            } while ((Mathf.Abs(previousPositions[0] - r2) < itemSize.y || Mathf.Abs(previousPositions[1] - r2) < itemSize.y));

            // Shifts the window so the next item is compared with the two most recent starts.
            previousPositions[1] = previousPositions[0];
            previousPositions[0] = r2;

            Vector2 initialPosition;

            if (DS.current_VIAT_Param.Direction == (int)VIATDirection.Left)
            {
                // For the Left direction items queue off-screen left of the panel, the first at
                // one spacing before x = 0, and move with a direction of +1.
                initialPosition = new Vector2(-(i + 1) * itemWidth, r2);
            }
            else
            { 
                // For the other direction items queue from the right edge outward and move with a
                // direction of -1.
                initialPosition = new Vector2(workingPanelSize.x + i * itemWidth, r2);
            }

            // The callback routes every state report of the item into OnItemAction.
            script.InitializeShape(initialPosition, currentTrainingTask.items[j],
                DS.current_VIAT_Param.Direction == (int)VIATDirection.Left ? 1 : -1,
                true, newState => OnItemAction(newState));
        }

        // start with all items
        itemsToShow = scripts.Count;
        yield return new WaitForEndOfFrame();

        // Items stay still while the task panel fades out and the new targets are set up;
        // StartTrial starts them afterwards.
        StopMovement();

        var cG = taskPanel.gameObject.GetComponent<CanvasGroup>();
        // The fade out takes half the animation duration, but the wait that follows lasts the full
        // duration before the targets are swapped.
        cG.CrossFadeAlpha(0.0f, VIATConst.OverAllAnimationDurationSec / 2, true, this);
        yield return new WaitForSecondsRealtime(VIATConst.OverAllAnimationDurationSec);

        // Slots 0, 1 and 2 are the shape, color and pattern targets; a slot that the task does not
        // use is hidden with its mark and text.
        for (int i2 = 0; i2 < currentTrainingTask.useTarget.Length; i2++)
        {
            bool useIt = currentTrainingTask.useTarget[i2];
            targetImages[i2].gameObject.SetActive(useIt);

            // The match or unmatch mark is shown only on levels that use unmatch targets.
            targetMarkImages[i2].gameObject.SetActive(useIt && levelDescription.withUnmatch);

            targetTexts[i2].SetActive(useIt);

            RectTransform targetTransform = targetImages[i2].gameObject.GetComponent<RectTransform>();

            if (useIt) // only useit
            {

                // The cross sprite marks a target the items must not match, the hook sprite one
                // they must match.
                targetMarkImages[i2].sprite = currentTrainingTask.unmatchTarget[i2] ? crossSprite : hookSprite;

                // Shape and pattern targets are drawn with an item script given direction 0, so
                // they stay in place, and no callback; the color target is a sprite picked from
                // the atlas by its color number.
                switch (i2)
                {
                    case 0:
                        VIATItem itemshape = new VIATItem(
                              currentTrainingTask.shapeTarget,
                              Shapes2D.FillType.SolidColor,
                              -1, false);

                        targetImages[i2].gameObject.GetComponent<VIATItemScript>().InitializeShape(
                            targetTransform.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot),
                            itemshape, 0, false, null);
                        break;
                    case 1:
                        targetImages[i2].sprite = HA_UI_Helpers.GetResourceSprite(COLORSPLASH_SPRITENAME + currentTrainingTask.colorTarget, COLORSPLASH_ATLASNAME);
                        break;
                    case 2:
                        VIATItem itempattern = new VIATItem(Shapes2D.ShapeType.Polygon,
                            currentTrainingTask.patternTarget,
                            -2, false);

                        targetImages[i2].gameObject.GetComponent<VIATItemScript>().InitializeShape(
                                targetTransform.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot), itempattern, 0, false, null);
                        break;
                    default:
                        break;
                }
            }
        }



        // The fade back in starts without waiting, and the items start moving while it runs.
        cG.CrossFadeAlpha(1.0f, VIATConst.OverAllAnimationDurationSec / 2, true, this);

        StartTrial();
    }

    void OnItemAction(int actionNo)
    {
        // The codes come from the item scripts: 1 and 2 are wrong choices or misses at the
        // destination, 3 resumes movement, 4 rewards a non-target that left the screen, and 5
        // means an item left the screen.
        switch (actionNo)
        {
            case 1:
                Debug.Log("OnItemAction: item has reached destination, was non target and clicked, movement needs to be stopped");
                currentResult.NumErrorsWrongChoice++;
                showPoints(-1);
                StopMovement();
                break;
            case 2:
                Debug.Log("OnItemAction: item has reached destination, was target and not clicked, movement needs to be stopped");
                currentResult.NumErrorsItemMissed++;
                showPoints(-1);
                StopMovement();
                break;
            case 3:
                Debug.Log("OnItemAction: continue button clicked");
                StartMovement();
                break;
            case 4:
                Debug.Log("OnItemAction: non-target item has left the screen (to count positive gamepoints)");
                showPoints(2);
                break;
            case 5:
                // DS.itemsShownTotal keeps counting across all tasks of the level and is reset
                // only in StartNewLevel.
                itemsToShow--;
                DS.itemsShownTotal++;
                progressPanelHorziontal.gameObject.SetActive(true);
                // The bar fills with the items shown minus the errors, scaled against the level's
                // item count.
                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, levelDescription.numItems, 0, DS.itemsShownTotal - currentResult.NumErrors, true);
                Debug.Log("OnItemAction: item has left the screen, itemsToShow=" + itemsToShow.ToString());
                if (itemsToShow == 0)
                { // we already showed all items, all are off the screen

                    // Clearing the list makes further Stop and Start calls no-ops until the next
                    // task has been built.
                    scripts = null;

                    // now go on to next task or evaluate the level
                    if (currentTrainingTaskIdx < DS.trainingTask.Count-1)
                    {
                        // Further tasks remain, so the next one is built; after the last task the
                        // level is evaluated and its end message shown.
                        currentTrainingTaskIdx++;
                        StartCoroutine(BuildTaskElements());
                    }
                    else
                    {
                        EvaluateAndSaveResult(showEndMessage: true);
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Safe to call while no task is built, since a null list is skipped.
    /// </summary>
    void StopMovement()
    {
        if (scripts!=null)
        {
            foreach (VIATItemScript s in scripts)
                s.StopMovement();
        }
    }

    void StartMovement()
    {
        // Movement never resumes once the session time is over, which keeps items still behind the
        // time-over message.
        if (scripts != null && !trainingDurationIsOver)
        {
            foreach (VIATItemScript s in scripts)
                s.StartMovement(DS.current_VIAT_Param.Direction == (int)VIATDirection.Left ? 1 : -1);
        }
    }

    void StartTrial()
    {
        // The score shown is the saved total in DS plus the points of the level in progress.
        scoreTextCurrent.text = (currentResult.GamePoints + DS.GamePoints).ToString();
        StartMovement();
    }

    public void OnPauseFinished()
    {
        // Whole seconds, rounded to the nearest, are added to the result's pause duration;
        // pauseStartTime is then reset to the "not paused" value.
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;

        // Returns keyboard focus to the button that had it before the pause began.
        keyboardInput.SelectButton(buttonBeforePause);
        StartMovement();
        WriteDebugLog("Pause ended");
    }

    Button buttonBeforePause;
    
    public void OnPauseButtonClick()
    {
        // Ignored once the session time is over and while a pause is already running, so repeated
        // key presses cannot restart the pause clock.
        if (trainingDurationIsOver || (pauseStartTime > DateTime.MinValue) )
        {
            return;
        }
        StopMovement();
        pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, OnPauseFinished);

        // The focused button is stored so OnPauseFinished can restore it; focus then moves to the
        // end-pause button.
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked()
    {
        // The currently selected object must carry a HeadAppButton, which is handed to the scene
        // fader.
        HeadAppButton b = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<HeadAppButton>();

        SceneFader.instance.LoadSceneBefore(b,true);
    }

    public void OnHelpButtonClicked()
    {
        // A second press while the panel is open closes it and resumes movement, so the button
        // toggles the overlay.
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            StartMovement();
            return;
        }

        StopMovement();
        // The level's help entry lists text keys separated by ';'; each key is looked up with the
        // help prefix and the texts are joined with blank lines, so "1;3" gives two paragraphs.
        var ind = VIATConst.HelpOrder[levelDescription.helpTextNo].Split(';');
        string instructionTxt = null;
        for (int i = 0; i < ind.Length; i++)
        {
            instructionTxt += TP.GetValue(VIATConst.HELP_MARKER_START + ind[i]);
            // instructionTxt starts as null, which C# string concatenation treats as empty.
            if (i < ind.Length - 1) instructionTxt += "\n\n";
        }

        HeadAppButton.ButtonDescription btnDesc = new HeadAppButton.ButtonDescription(
                                        GlobalConst.CONTINUE_ICON,
                                        TP.GetValueModuleGlobal("ToExercise"),
                                        10f,
                                        HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                                        HeadAppButton.ButtonDescription.Branding.Branded,
                                        delegate ()
                                        {
                                            instructionPanel.gameObject.SetActive(false);
                                            StartMovement();
                                        });
        instructionPanel.ShowInstructionText(instructionTxt, InstructionPanelScript.HeadlineKind.HKhelp,
                               btnDesc, true);
    }

    public void OnInstructionButtonClicked()
    {
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            StartMovement();
            return;
        }

        StopMovement();
        var ind = levelDescription.InstructionsTextOrder().Split(';');
        string instructionTxt = null;
        for (int i = 0; i < ind.Length; i++)
        {
            string instr = TP.GetValue(VISPConst.INSTR_MARKER_START + ind[i]);
            // Texts "00" and "01" hold a format placeholder, filled with the direction-specific
            // text so the instruction names the side the items come from.
            if (ind[i] == "00" || ind[i] == "01")
            {
                string repl = (DS.current_VIAT_Param.Direction == (int)VIATDirection.Left) ? "Instr01left" : "Instr01right";
                instr = string.Format(instr, TP.GetValue(repl));
            }
            instructionTxt += instr;
            if (i < ind.Length - 1) instructionTxt += "\n\n";
        }
        HeadAppButton.ButtonDescription btnDesc = new HeadAppButton.ButtonDescription(
                                        GlobalConst.CONTINUE_ICON,
                                        TP.GetValueModuleGlobal("ToExercise"),
                                        10f,
                                        HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                                        HeadAppButton.ButtonDescription.Branding.Branded,
                                        delegate ()
                                        {
                                            instructionPanel.gameObject.SetActive(false);
                                            StartMovement();
                                        });
        instructionPanel.ShowInstructionText(instructionTxt, InstructionPanelScript.HeadlineKind.HKinstruction,
                               btnDesc, true);
    }

    void EvaluateAndSaveResult(bool showEndMessage = true)
    {
        // A result is saved once: the timer starts again with the next level.
        StopCoroutine(nameof(EndTrainingAfterTime));
        instructionPanel.gameObject.SetActive(false);
      
        int trainingLevel = DS.level;
        // Saves the result and gets the level-change kind, which chooses the message text below.
        HA_LevelChangeKind levelChanged = DS.SwitchDifficulies_SaveResult(currentResult);

        // When the session time is over, the level-change message, button text, icon and headline
        // are all replaced by time-over versions.
        string TextMarkerName = LEVELCHANGE_MARKER_NAMES[(int)levelChanged];
        string continueButtonText = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text", "VIPL");
        int continueButtonIcon = GlobalConst.CONTINUE_ICON;
        InstructionPanelScript.HeadlineKind hglineKind = InstructionPanelScript.HeadlineKind.HKgrading;

        if (trainingDurationIsOver)
        {
            TextMarkerName = "MsgTimeOver";
            continueButtonText = TP.GetValueModule("VIPLTrainingScene", "TimeOverEnd", "VIPL");
            continueButtonIcon = GlobalConst.CLOCK_ICON;
            hglineKind = InstructionPanelScript.HeadlineKind.HKinformation;
        }

        // With an end message the panel's continue button runs EndEvalAction later; without it the
        // next step runs at once.
        if (showEndMessage)
        {
            instructionPanel.ShowInstructionText(
                TP.GetValue(TextMarkerName),
                hglineKind,
                new HeadAppButton.ButtonDescription(
                            continueButtonIcon,
                            continueButtonText,
                            20f,
                            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                            HeadAppButton.ButtonDescription.Branding.Branded,
                            EndEvalAction),
                aSoundWanted: true);
            return;
        }

        EndEvalAction();
    }

    void EndEvalAction()
    {
        // After time over the session is forced to restart and the module choice scene loads;
        // otherwise the next level starts in this scene.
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

    void showPoints(int pointsDifference)
    {
        // The player's total must not drop below zero: with a total of 3 a penalty of -1 gives 2,
        // but with a total of 0 the difference becomes 0 and the level's points stay unchanged.
        int oldvalue = currentResult.GamePoints + DS.GamePoints;
        int newvalue = oldvalue + pointsDifference;

        if (newvalue < 0)
        {
            pointsDifference = -oldvalue;
        }
        currentResult.GamePoints += pointsDifference;
        newvalue = currentResult.GamePoints + DS.GamePoints;
        scoreTextCurrent.text = newvalue.ToString();
    }


    public void TrainingStartedMeasureTime()
    {
        // Stopping by name before starting again keeps only one timer coroutine running; stopping
        // by name works because it is also started by name.
        StopCoroutine(nameof(EndTrainingAfterTime));
        if ( (currentResult != null) && (currentResult.StartDT == DateTime.MinValue) ) // store only time of first run
        {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        // The result's start time is kept only while it is still unset, but the timeout flag is
        // cleared on every call.
        StartCoroutine(nameof(EndTrainingAfterTime));
        WriteDebugLog("measurement of training duration started");
    }

    private IEnumerator EndTrainingAfterTime()
    {
        yield return null; // just return - we need a valid IEnumerator to be able to StopCoroutine!

        // Checks the end time once a second, so the session ends up to about one second after
        // DS.TrainingEndTime.
        while (DateTime.Now < DS.TrainingEndTime)
        {
            yield return new WaitForSeconds(1f);
        }

        WriteDebugLog("training duration: time is over");
        // The flag is set before StopMovement and EvaluateAndSaveResult, so both follow the
        // time-over path.
        trainingDurationIsOver = true;
        StopMovement();
        EvaluateAndSaveResult();
    }

    private void Update()
    {
        // toggle pause by keyboard
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            // The minus key toggles the pause: it starts one when none runs, otherwise it asks the
            // image loader to end it; the loader was given OnPauseFinished when the pause began.
            if (pauseStartTime == DateTime.MinValue)
            {
                OnPauseButtonClick();
            }
            else
            {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }

        // update speed of items
        float currentFps = 1.0f / Time.smoothDeltaTime;
        // Items move one panel width in screenTime seconds at the current frame rate: a 1200-wide
        // panel at 60 fps with a screen time of 10 gives 2 units per frame.
        DS.itemMoveDistancePerFrame = movePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot).x / (currentFps * DS.LevelDescription.screenTime);

        // check for screen resolution change
        if (centerPanel != null)
        {
            Vector2 newCenterPanelSize = centerPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            // Any change of the center panel's size, such as a new screen resolution, lays out all
            // panels again; before the first layout centerPanel is null and the check is skipped.
            if (centerPanelSize != newCenterPanelSize)
            {
                centerPanelSize = newCenterPanelSize;
                SetPanelsSizeAndPosition();
            }
        }
    }
}
