/*
 * Builds the VISP level-selection screen. Start fills the headline texts, clears the button panel
 * and shows a loading panel while VISPDataSaver loads its values. Once loading finishes, the
 * callback creates the level buttons, restores the duration toggle and slider, and may auto-start
 * the saved level. Clicking an unlocked level stores the level and a signed duration in a cloned
 * parameter, then loads the training scene, sometimes after a gift-points message. Clicking a
 * locked level shakes that button instead, and Update resizes the grid cells every frame so they
 * stay square.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;


public class VISPSelectLevelSceneScript : MonoBehaviour {

    [SerializeField] private Button levelSelectButtonPrefab;
    [SerializeField] private RectTransform levelSelectButtonsPanel;
    [SerializeField] private HeadappInputModule keyboardInput;

    [SerializeField] private Toggle durationToggle;
    [SerializeField] private TextMeshProUGUI durationToggleLabel;
    [SerializeField] private Slider durationSlider;

    [SerializeField] private TextMeshProUGUI trainnameText;
    [SerializeField] private TextMeshProUGUI shortnameText;
    [SerializeField] private TextMeshProUGUI patnameText;

    [SerializeField] private GameObject paramsPanel;
    [SerializeField] private GameObject centerPanelShadow;
    [SerializeField] private InstructionPanelScript instructionPanel;

    private Color SPEECH_COLOR = GlobalConst.HACOLOR_GREEN;
    private GridLayoutGroup levelSelectButtonsPanelGLG;
    /// <summary>
    /// Parallel lists indexed by level (0 to NUM_LEVELBUTTONS-1), created and filled in
    /// LoadButtons.
    /// </summary>
    private List<Button> levelButtons;
    private List<GameObject> padLocks;
    private List<GameObject> levelTexts;
    /// <summary>
    /// Starts at -1 in LoadButtons and ends as the highest available level index; it is used for
    /// keyboard preselection and as the button that jumps after a locked click.
    /// </summary>
    private int btnToPreselectIdx;

    /// <summary>
    /// Sets how many buttons LoadButtons creates and is the item count behind the row calculation
    /// in Update.
    /// </summary>
    private const int NUM_LEVELBUTTONS = 8;

    TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }
    VISPDataSaver DS
    {
        get
        {
            return VISPDataSaver.instance;
        }
    }

    // Use this for initialization
    void Start ()
    {
        TP.InitalizeScene("VISP", true);

        string trainname, shortname, patname;
        TP.GetTrainStartupHeadlines(out trainname, out shortname, out patname);

        trainnameText.text = trainname;
        shortnameText.text = shortname;
        shortnameText.color = HABranding.mainColor;
        patnameText.text = patname;
        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
        // The parameter panel is shown only when the chosen patient may change parameters.
        paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);

        // Destroy the template button
        foreach (Transform child in levelSelectButtonsPanel)
        {
            // Destroy is deferred to the end of the frame, so removing children while enumerating
            // them skips none.
            Destroy(child.gameObject);
        }

        // Get the grid layout group, so we can call it in update to perform mathematical operations to make the squares match the background.
        levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();


        SceneFader.instance.ShowLoadingPanel(0);
        // Initialize the par Data Saver
        StartCoroutine(VISPDataSaver.instance.InitializeCurrentValues(() =>
        {
            LoadButtons();
            // The stored duration's sign encodes the limit: a positive value turns the toggle on,
            // and the slider counts fives. For example, 30 gives toggle on and slider 6, while -30
            // gives toggle off and slider 6 through Abs.
            durationToggle.isOn = DS.current_VISP_Param.TrainDuration > 0;
            durationSlider.value = Mathf.Abs(DS.current_VISP_Param.TrainDuration / 5);
            // Called directly so the label and slider visibility match the restored state even if
            // assigning isOn changed nothing.
            OnLimitDurationToggleChange(durationToggle.isOn);

            SceneFader.instance.HideLoadingPanel();

            // autostart the training if user is for example a screening student
            if (UserDataSaver.instance.UseScreeningRecommendation() && VISPDataSaver.instance.FirstStartTime == System.DateTime.MinValue)
            {
                StartCoroutine(StartTrainingImmediately());
                return;
            }
        }
        ));
    }

    IEnumerator StartTrainingImmediately()
    {
        // Yields one frame, so the simulated click runs after the loading callback that started
        // this coroutine has returned.
        yield return null;
        // Uses the saved level, so the same lock check as a real click applies.
        OnLevelButtonClicked(VISPDataSaver.instance.level);
    }

    void LoadButtons()
    {
        // instantiate Buttons
        levelButtons = new List<Button>();
        padLocks = new List<GameObject>();
        levelTexts = new List<GameObject>();
        btnToPreselectIdx = -1;
        for (int i = 0; i < NUM_LEVELBUTTONS; i++)
        {
            Button btn = Instantiate<Button>(levelSelectButtonPrefab);
            btn.transform.SetParent(levelSelectButtonsPanel, false);
            // Clears any listeners the prefab brought with it, so each button calls only its own
            // handler.
            btn.onClick.RemoveAllListeners();
            // Copies the loop index so each lambda captures its own value. Capturing i would hand
            // every button the final value 8.
            int buttonIdx = i;
            btn.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));
            levelButtons.Add(btn);
            TextMeshProUGUI levelText = btn.GetComponentInChildren<TextMeshProUGUI>();
            levelText.text = (i + 1).ToString();
            levelTexts.Add(levelText.gameObject);
            // Requires each prefab to have a child named "PadLock" carrying a TextMeshProUGUI.
            TextMeshProUGUI tmppadLock = btn.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
            tmppadLock.color = HABranding.mainColor;
            padLocks.Add(tmppadLock.gameObject);

            bool startall = UserDataSaver.instance.TherapistCanStartAllDifficulties;
            // A level counts as available if the data saver unlocked it or the therapist may start
            // every difficulty.
            bool levelavailable = VISPDataSaver.instance.levelAvailable[i] || startall;

            levelTexts[i].SetActive(levelavailable);
            padLocks[i].SetActive(!levelavailable);
            if (levelavailable)
            {
                // Overwritten on each available level, so with levels 0 to 2 available it ends as
                // 2.
                btnToPreselectIdx = i;
            }
        }

        //select first button for keyboard input
        keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
    }

    void OnLevelButtonClicked(int buttonIdx)
    {
        // The lock is read from the padlock's active state; debug builds skip it and allow any
        // level.
        if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild)
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
            return;
        }

        VISPDataSaver.instance.level = buttonIdx;

        // Slider units are five minutes each, so slider 6 gives 30, and 30 becomes -30 when the
        // toggle is off.
        int trainduration = Mathf.RoundToInt(durationSlider.value * 5);
        if (!durationToggle.isOn)
        {
            /// make the train duration negative, which leads to unlimited duration
            trainduration *= -1;
        }

        // Builds a new parameter with only the duration changed, then hands it to the data saver.
        HA_VISP_Param newparam = VISPDataSaver.instance.current_VISP_Param.CloneAndChangeTrainDuration(trainduration);
        VISPDataSaver.instance.UpdateCurrentParam(newparam);

        if (VISPDataSaver.instance.showGiftPoints)
        {
            // Shown instead of loading immediately; the return below makes the Continue callback
            // the only path to the scene.
            centerPanelShadow.SetActive(false);
            string giftpointsmssg = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), VISPDataSaver.instance.GiftGamePoints);
            instructionPanel.ShowInstructionText(giftpointsmssg, InstructionPanelScript.HeadlineKind.HKinformation, new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button"), 10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded
            , () =>
            {
                // Cleared only when the message is confirmed, so a later click shows it again
                // until then.
                VISPDataSaver.instance.showGiftPoints = false;
                SceneFader.instance.LoadScene("VISPTrainingScene");
            }));
            return;
        }

        SceneFader.instance.LoadScene("VISPTrainingScene");
    }

    IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        // Turns off the grid layout so it does not snap the button back while it is moved by hand;
        // it is re-enabled after both animations finish.
        levelSelectButtonsPanelGLG.enabled = false;

        float moveDistance = 0.03f;
        int direction = -1;
        int numShakes = 2;

        for (int shake = 0; shake < numShakes; shake ++)
        {
            // Eight steps per shake, with direction flipping after steps 4 and 8. Steps 3 to 10
            // move left 2, right 4, left 2 by 0.03 each, returning to the start with direction -1
            // again.
            for (int step = 3; step < 11; step++)
            {
                Vector3 newPos = btn.transform.position;
                newPos.x = newPos.x + moveDistance * direction;
                btn.transform.position = newPos;

                // Waits about one smoothed frame time per step.
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }

        // Bounces the highest available button to point toward a level that can be chosen.
        yield return JumpButton(levelButtons[btnToPreselectIdx]);
        levelSelectButtonsPanelGLG.enabled = true;
    }

    IEnumerator JumpButton(Button btn)
    {
        float moveDistance = 0.03f;
        int direction = -1;
        int numJumps = 2;

        for (int jump = 0; jump < numJumps; jump++)
        {
            // Moves up 4 steps and down 4 by 0.03 each (y minus 0.03 times -1 rises), ending where
            // it started, twice over.
            for (int step = 1; step < 9; step++)
            {
                Vector3 newPos = btn.transform.position;
                newPos.y = newPos.y - moveDistance * direction;
                btn.transform.position = newPos;

                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }

        // Selects the button both for the keyboard module and in Unity's UI selection.
        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        // The slider appears only while the duration is limited; otherwise the label shows the
        // unlimited text.
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
            durationToggleLabel.text = TP.GetValueModule("VIPLSelectLevelScene", "Limit Duration Label", "VIPL");
    }
    public void OnDurationSliderValueChanged(float value)
    {
        // Label shows the slider value times five, e.g. 4 gives 20.
        durationToggleLabel.text = string.Format(TP.GetValueModule("VIPLSelectLevelScene", "Limit Duration Minutes", "VIPL"), Mathf.RoundToInt(value * 5));
    }

    // Update is called once per frame
    void Update()
	{
		// Recomputed every frame so the cells follow any change in panel size.
		if (levelSelectButtonsPanel != null)
		{
			//Get the size of the green background
			Vector2 levelSelectButtonsPanelSize = levelSelectButtonsPanel.GetSize();  // length of background square side
            //Get the amount of constraints / columns on the grid e.g. 3
            int gridcolumns = levelSelectButtonsPanelGLG.constraintCount;
            // the number of rows should be the total numbers of levels divided by the number of rows (round up, i.e. add 1 if there is a remainder)
            int gridrows = NUM_LEVELBUTTONS / gridcolumns;
            // Rounds rows up: with constraintCount 3, 8 / 3 gives 2 with remainder 2, so gridrows
            // becomes 3.
            if (NUM_LEVELBUTTONS % gridcolumns > 0)
            {
                gridrows = gridrows + 1;
            }

            // calculate the maximum buttonsize based on the number of cols/rows compared to the total allowed size
            float cellwidth_X = levelSelectButtonsPanelSize.x / gridrows;
            // Width is divided by gridrows and height by gridcolumns. A 600 by 400 panel with 3
            // and 3 gives 200 and about 133.3.
            float cellheight_Y = levelSelectButtonsPanelSize.y / gridcolumns;
            // The smaller value keeps each cell square and inside both dimensions.
            float buttonsize = Mathf.Min(cellwidth_X, cellheight_Y);

            // Spacing is subtracted so each cell plus its gap stays within the computed size.
            levelSelectButtonsPanelGLG.cellSize = new Vector2(buttonsize, buttonsize) - levelSelectButtonsPanelGLG.spacing;
        }
	}
}
