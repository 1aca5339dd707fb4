/*
 * Builds the VISA level-select screen. Start clears the button panel, shows a loading panel and
 * waits for VISADataSaver to load its current values. The callback then creates 16 level buttons,
 * marks each as locked or unlocked, preselects the highest unlocked one and restores the duration
 * toggle and slider from the stored TrainDuration. Clicking an unlocked level stores the level and
 * a signed duration, then loads the training scene, sometimes after a gift-points panel. Clicking
 * a locked level shakes it and bounces the preselected button. Update resizes the grid cells every
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VISASelectLevelSceneScript : MonoBehaviour
{
	public Button levelSelectButtonPrefab;
	public RectTransform levelSelectButtonsPanel;
	public HeadappInputModule keyboardInput;

	public Toggle durationToggle;
	public TMPro.TextMeshProUGUI durationToggleLabel;
	public Slider durationSlider;


	public TMPro.TextMeshProUGUI trainnameText;
	public TMPro.TextMeshProUGUI shortnameText;
	public TMPro.TextMeshProUGUI patnameText;

	public GameObject paramsPanel;

	public GameObject centerPanelShadow;
	public InstructionPanelScript instructionPanel;

	private GridLayoutGroup levelSelectButtonsPanelGLG;
	List<Button> levelButtons;
	List<GameObject> padLocks;
	List<GameObject> levelTexts;

	/// <summary>
	/// Index of the highest unlocked button. LoadButtons preselects it, and the locked-click
	/// animation bounces it.
	/// </summary>
	int btnToPreselectIdx;

	private Color ATTENTION_COLOR = GlobalConst.HACOLOR_BLUE;

	private TextParser TP { get { return TextParser.Instance; } }
	private VISADataSaver DS { get { return VISADataSaver.instance; } }

	// Start is called before the first frame update
	void Start()
    {
		TP.InitalizeScene("VISA", true, TextParser.TTSButtonKind.Visible);

		string trainname;
		string shortname;
		string patname;

		TP.GetTrainStartupHeadlines(out trainname, out shortname, out patname);

		trainnameText.text = trainname;
		shortnameText.text = shortname;
		shortnameText.color = HABranding.mainColor;
		patnameText.text = patname;

		SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

		// The parameter panel is shown only when the chosen patient is allowed to change
		// parameters.
		paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);

		// create buttons from scratch
		foreach (Transform buttonTransform in levelSelectButtonsPanel)
		{
			// Old children are removed so that LoadButtons fills an empty panel. Unity's Destroy
			// takes effect at the end of the frame.
			Destroy(buttonTransform.gameObject);
		}

		levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

		SceneFader.instance.ShowLoadingPanel(0.0f);

		// Buttons and duration controls depend on the loaded values, so they are set up only
		// inside this callback.
		StartCoroutine(VISADataSaver.instance.InitializeCurrentValues(() =>
		{
			LoadButtons();
			// The sign of TrainDuration holds the on/off state: a positive value means the limit
			// is on, and zero or a negative value means it is off.
			durationToggle.isOn = DS.current_VISA_Param.TrainDuration > 0;

			// The magnitude is stored in minutes and the slider counts steps of 5 minutes, so a
			// stored -15 gives slider 3 with the toggle off.
			durationSlider.value = Mathf.Abs(DS.current_VISA_Param.TrainDuration / 5);

			// Called directly because the toggle's change event may not fire when isOn keeps its
			// value, and the label and slider must still match it.
			this.OnLimitDurationToggleChange(durationToggle.isOn);

			SceneFader.instance.HideLoadingPanel();
			// The first exercise starts automatically only when the screening recommendation is
			// used and no first start time has been recorded.
			if (UserDataSaver.instance.UseScreeningRecommendation() && VISADataSaver.instance.FirstStartTime == DateTime.MinValue)// Start first exercise immediately
			{
				StartCoroutine(StartTrainingImmediately());
			}
		}));
	}

	IEnumerator StartTrainingImmediately()
	{
		yield return null; // yield to allow the gridlayout to be broken
		OnLevelButtonClicked(VISADataSaver.instance.level);
	}

	void LoadButtons()
	{
		levelButtons = new List<Button>();
		padLocks = new List<GameObject>();
		levelTexts = new List<GameObject>();

		// to be selected by default
		btnToPreselectIdx = -1;
		// The count of 16 must match the 16 that Update uses to size the grid.
		for (int i = 0; i < 16; i++)
		{
			Button btn = Instantiate(levelSelectButtonPrefab);
			btn.transform.SetParent(levelSelectButtonsPanel, false);
			btn.onClick.RemoveAllListeners();
			// A per-iteration copy, so each listener captures its own index and not the final loop
			// value.
			int buttonIdx = i;
			btn.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));

			// level numbers
			levelButtons.Add(btn);
			TextMeshProUGUI buttonText = btn.GetComponentInChildren<TextMeshProUGUI>();
			buttonText.text = (i + 1).ToString();
			levelTexts.Add(buttonText.gameObject);

			// locks
			TextMeshProUGUI padLock = btn.transform.Find("PadLock").GetComponent<TextMeshProUGUI>();
			padLock.color = HABranding.mainColor;
			padLocks.Add(padLock.gameObject);

			// enable / disable lock symbols
			bool Unlocked = UserDataSaver.instance.TherapistCanStartAllDifficulties | VISADataSaver.instance.levelAvailable[i];
			levelTexts[i].SetActive(Unlocked);
			padLocks[i].SetActive(!Unlocked);

			// determines selected button from which to start
			if (Unlocked)
			{
				// Later unlocked buttons overwrite earlier ones, so the highest unlocked level
				// wins.
				btnToPreselectIdx = i;
			}
		}
		// actually preselects the button 
		keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
	}

	void OnLevelButtonClicked(int buttonIdx)
	{
		// Debug builds ignore the lock and let any level start.
		if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild)
		{
			StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
		}
		else
		{
			VISADataSaver.instance.level = buttonIdx;
			// Slider steps become minutes: slider 3 gives 15. With the toggle off the value is
			// stored as -15, so the chosen length is kept while the limit is off.
			int dur = Mathf.RoundToInt(durationSlider.value * 5); // in minutes

			if (!durationToggle.isOn)
			{
				dur *= -1;
			}

			HA_VISA_Param ps = VISADataSaver.instance.current_VISA_Param.CloneAndChangeTrainDuration(dur);

			VISADataSaver.instance.UpdateCurrentParam(ps);

			// Gift points appear once. The continue button clears the flag before it loads the
			// training scene.
			if (VISADataSaver.instance.showGiftPoints)
			{
				centerPanelShadow.SetActive(false);
				string infoText = string.Format(TP.GetValueModuleGlobal("GotGiftPoints", -1), VISADataSaver.instance.GiftGamePoints);

				instructionPanel.ShowInstructionText(infoText, InstructionPanelScript.HeadlineKind.HKinformation,
													  new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button", -1), 10,
														  HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () =>
														  {
															  VISADataSaver.instance.showGiftPoints = false;
															  SceneFader.instance.LoadScene("VISATrainingScene");
														  }), true);
			}
			else
			{
				SceneFader.instance.LoadScene("VISATrainingScene");
			}
		}

	}

	/// <summary>
	/// The GridLayoutGroup is disabled while buttons are moved by hand, so the layout does not
	/// overwrite their positions. It is re-enabled after the jump.
	/// </summary>
	private IEnumerator ShakeButtonAndJumpButton(Button btn)
	{
		levelSelectButtonsPanelGLG.enabled = false;
		float moveDistance = 3f * 0.01f;
		int direction = -1;
		int numShakes = 2;

		for (int shake = 0; shake < numShakes; shake++)
		{
			// Steps 3 to 10 give 8 moves per shake, with direction flipping after steps 4 and 8: 2
			// left, 4 right, 2 left. The button ends where it started.
			for (int step = 3; step < 11; step++)
			{
				Vector3 p = btn.transform.position;
				p.x += moveDistance * direction;
				btn.transform.position = p;
				// Waits about one frame between moves.
				yield return new WaitForSeconds(Time.smoothDeltaTime);
				if (step % 4 == 0)
				{
					direction *= -1;
				}
			}
		}

		// Then bounces the preselected button to point the player to a playable level.
		yield return JumpButton(levelButtons[btnToPreselectIdx]);
		levelSelectButtonsPanelGLG.enabled = true;
	}

	private IEnumerator JumpButton(Button btn)
	{
		float moveDistance = 3f * 0.01f;
		int direction = -1;
		int numJumps = 2;
		for (int jump = 0; jump < numJumps; jump++)
		{
			// Steps 1 to 8, flipping after step 4: four moves up, then four down, for a net
			// movement of zero.
			for (int step = 1; step < 9; step++)
			{
				Vector3 p = btn.transform.position;
				p.y -= moveDistance * direction;
				btn.transform.position = p;
				yield return new WaitForSeconds(Time.smoothDeltaTime);
				if (step % 4 == 0)
				{
					direction *= -1;
				}
			}

		}
		// Selects the bounced button in both the custom input module and Unity's event system.
		keyboardInput.SelectButton(btn);
		btn.Select();
	}

	public void OnLimitDurationToggleChange(bool isOn)
	{
		// The slider is hidden while the limit is off, and the label then shows the plain text
		// with no minutes.
		durationSlider.gameObject.SetActive(isOn);
		if (isOn)
		{
			OnDurationSliderValueChanged(durationSlider.value);
		}
		else
		{
			durationToggleLabel.text = TP.GetValueModule("VIPLSelectLevelScene", "Limit Duration Label", "VIPL");
		}
	}

	public void OnDurationSliderValueChanged(float value)
	{
		// The label shows minutes as slider value times 5, rounded and formatted into the
		// localized string.
		durationToggleLabel.text = string.Format(TP.GetValueModule("VIPLSelectLevelScene", "Limit Duration Minutes", "VIPL"), Mathf.RoundToInt(value * 5));
	}

	// Update is called once per frame
	void Update()
    {
		if(levelSelectButtonsPanel != null)
		{
			// get size of the panel containing the buttons
			Vector2 panelSize = levelSelectButtonsPanel.GetSize();
			// get number of rows/cols
			int numCols = levelSelectButtonsPanelGLG.constraintCount;
			// The row count is the ceiling of 16 divided by columns. For example, 5 columns give 3
			// rows plus 1, which is 4.
			int numRows = 16 / numCols;

			// add on row when playcards dont fit on screen
			if (16 % numCols > 0)
			{
				numRows++;
			}

			// retrieve width and height of potential button
			float testWidth = panelSize.x / numRows;
			float testHeight = panelSize.y / numCols;
			// set cell size to the smallest of width and height
			float resultSize = Mathf.Min(testWidth, testHeight);
			// The cells stay square at the smaller candidate size, minus spacing, so that the grid
			// fits the panel.
			levelSelectButtonsPanelGLG.cellSize = new Vector2(resultSize, resultSize) - levelSelectButtonsPanelGLG.spacing;
		}
	}

}
