/*
 * Builds the level-selection screen for the VIME module and starts a training at the chosen level.
 * Start fills the headline texts and clears the button panel, then waits for
 * VIMEDataSaver.InitializeCurrentValues; its callback creates the level buttons, restores the
 * duration controls and may start the training at once. A button click stores the level and the
 * signed training duration, then loads the training scene, showing a gift-points notice first when
 * that flag is set. Update resizes the grid cells every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

public class VIMESelectLevelSceneScript : MonoBehaviour {
  private TextParser TP { get { return TextParser.Instance; } }
  private Color MEMORY_COLOR = GlobalConst.HACOLOR_RED;

  public Button levelSelectButtonPrefab;
  public RectTransform levelSelectButtonsPanel;
  private GridLayoutGroup levelSelectButtonsPanelGLG;
  public HeadappInputModule keyboardInput;
  public Toggle durationToggle;
  public TextMeshProUGUI durationToggleLabel;
  public Slider durationSlider;

  public TextMeshProUGUI trainnameText;
  public TextMeshProUGUI shortnameText;
  public TextMeshProUGUI patnameText;

  public GameObject paramsPanel;
  public GameObject centerPanelShadow;
  public InstructionPanelScript instructionPanel;

  private List<Button> levelButtons;
  private List<GameObject> padLocks;
  private List<GameObject> levelTexts;
  private int btnToPreselectIdx;

  private VIMEDataSaver DS { get { return VIMEDataSaver.instance; } }

  void Start() {
    TP.InitalizeScene("VIME");

    string trainname, shortname, pat_name;
    TP.GetTrainStartupHeadlines(out trainname, out shortname, out pat_name);
    trainnameText.text = trainname;
    shortnameText.text = shortname;
    shortnameText.color = HABranding.mainColor;
    patnameText.text = pat_name;

    SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

    // The parameter panel and both duration controls are shown only when the patient may change
    // parameters.
    paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);
    durationToggle.transform.parent.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);
    durationSlider.transform.parent.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);

    // Clears any children left in the panel so that LoadButtons is the only source of buttons.
    foreach (Transform child in levelSelectButtonsPanel) { Destroy(child.gameObject); };
    levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

    SceneFader.instance.ShowLoadingPanel();

    StartCoroutine(VIMEDataSaver.instance.InitializeCurrentValues(() => {
      LoadButtons();

      // initialize duration slider
      durationToggle.isOn = DS.current_VIME_Param.TrainDuration > 0;
      // TrainDuration stores minutes, and its sign records the toggle, so the slider gets the
      // magnitude in steps of five. For example, -30 gives toggle off and slider 6.
      durationSlider.value = Mathf.Abs(DS.current_VIME_Param.TrainDuration / 5);
      OnLimitDurationToggleChange(durationToggle.isOn);//this call is neccessary because onValueChange is not called when the initial value is set

      SceneFader.instance.HideLoadingPanel();

      // skip selection of difficult if no decision should be propagated from the user and only one level can be played (therapist has extended rights)
      // skip only during first training (should be handeled in ViPl modules)
      if (UserDataSaver.instance.UseScreeningRecommendation() && VIMEDataSaver.instance.FirstStartTime == DateTime.MinValue) {
        StartCoroutine(StartTrainingImmediately());
      }
    }));

  }

  IEnumerator StartTrainingImmediately() {
    yield return null; // wait for scene fader and music volume fading
    // Goes through the same path as a click, so the lock check and the saving of the duration also
    // apply to the stored level.
    OnLevelButtonClicked(VIMEDataSaver.instance.level);
  }

  private void LoadButtons(){
    levelButtons = new List<Button>();
    padLocks = new List<GameObject>();
    levelTexts = new List<GameObject>();

    // Ends as the index of the highest button that is unlocked, which gets keyboard focus and is
    // the one the locked-click animation jumps.
    btnToPreselectIdx = -1;

    for (int buttonIdx = 0; buttonIdx < VIMEConst.NUM_RESULT_LEVELS; ++buttonIdx) {
      Button b = Instantiate(levelSelectButtonPrefab);
      b.transform.SetParent(levelSelectButtonsPanel, false);

      b.onClick.RemoveAllListeners();
      // Each lambda needs its own copy, because the loop variable is shared and would be
      // NUM_RESULT_LEVELS by the time any click happens.
      int bClosureIdx = buttonIdx;
      b.onClick.AddListener(() => OnLevelButtonClicked(bClosureIdx));
      levelButtons.Add(b);

      TextMeshProUGUI levelText = b.GetComponentInChildren<TextMeshProUGUI>();
      levelText.text = (buttonIdx + 1).ToString();
      levelTexts.Add(levelText.gameObject);

      TextMeshProUGUI padLock = b.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
      padLock.color = HABranding.mainColor;
      padLocks.Add(padLock.gameObject);

      bool therapistCanStartAllDifficulties = UserDataSaver.instance.TherapistCanStartAllDifficulties;
      // A level is playable when the saved data marks it available or the therapist may start
      // every difficulty. Otherwise the padlock replaces the number.
      bool buttonActive = (VIMEDataSaver.instance.levelAvailable[buttonIdx] || therapistCanStartAllDifficulties);

      levelTexts[buttonIdx].SetActive(buttonActive);
      padLocks[buttonIdx].SetActive(!buttonActive);

      if (buttonActive) {
        btnToPreselectIdx = buttonIdx;
      }
    }

    keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
  }

  private void OnLevelButtonClicked(int buttonIdx) {
    // The padlock's visibility is the lock test. Debug builds skip it and can start locked levels.
    if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild) {
      StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
    }
    else {
      VIMEDataSaver.instance.level = buttonIdx;

      // This encodes the duration as Start decodes it. Slider 6 with the toggle off is saved as
      // -30.
      int durationInt = Mathf.RoundToInt(durationSlider.value * 5);
      if (!durationToggle.isOn) { durationInt *= -1; }

      var param = VIMEDataSaver.instance.current_VIME_Param.CloneAndChangeTrainDuration(durationInt);
      VIMEDataSaver.instance.UpdateCurrentParam(param);

      if (VIMEDataSaver.instance.showGiftPoints) {
        centerPanelShadow.SetActive(false);

        var giftPoints = VIMEDataSaver.instance.GiftGamePoints;
        var txtTooManyGiftPoints = TP.GetValueModuleGlobal("GotGiftPoints");
        var descTooManyGiftPoints = string.Format(txtTooManyGiftPoints, giftPoints);
        instructionPanel.ShowInstructionText(descTooManyGiftPoints, InstructionPanelScript.HeadlineKind.HKinformation, new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button"), 10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => {
          // The flag is cleared only after the notice is confirmed, so the notice is shown once
          // before loading.
          VIMEDataSaver.instance.showGiftPoints = false;
          SceneFader.instance.LoadScene("VIMETrainingScene");
        }));
      } else {
        SceneFader.instance.LoadScene("VIMETrainingScene");
      }
    }
  }

  IEnumerator ShakeButtonAndJumpButton(Button btn) {
    // The layout group would otherwise reposition the button and override the manual offsets.
    // Re-enabling it afterwards snaps the button back into its cell.
    levelSelectButtonsPanelGLG.enabled = false;

    var moveDistance = 0.03f;
    var direction = -1;
    var numShakes = 2;
    for (var shake = 0; shake < numShakes; shake++) {
      // Each shake makes 8 steps. Steps 3–4 move left, the flip after 4 gives 5–8 right, and the
      // flip after 8 gives 9–10 left, so the net offset is zero and the direction is back to -1.
      for (int step = 3; step < 11; step++) {
        var pos = btn.transform.position;
        pos.x += moveDistance * direction;
        btn.transform.position = pos;
        yield return new WaitForSeconds(Time.smoothDeltaTime);
        if (step % 4 == 0) {
          direction = direction * -1;
        }
      }
    }

    // After shaking the locked button, the animation points the user to the highest unlocked
    // button.
    yield return JumpButton(levelButtons[btnToPreselectIdx]);
    levelSelectButtonsPanelGLG.enabled = true;
  }

  IEnumerator JumpButton(Button btn) {
    var moveDistance = 0.03f;
    var direction = -1;
    var numJumps = 2;
    for (var jump = 0; jump < numJumps; jump++) {
      // Steps 1–4 move up and steps 5–8 move down by the same amount, so each jump returns the
      // button to where it started.
      for (int step = 1; step < 9; step++) {
        var pos = btn.transform.position;
        pos.y -= moveDistance * direction;
        btn.transform.position = pos;
        yield return new WaitForSeconds(Time.smoothDeltaTime);
        if (step % 4 == 0) {
          direction = direction * -1;
        }
      }
    }

    // needed for win10
    keyboardInput.SelectButton(btn);
    btn.Select();
  }

  public void OnLimitDurationToggleChange(bool isOn) {
    // When the limit is off, the slider is hidden and the label shows the generic text instead of
    // a minute count.
    durationSlider.gameObject.SetActive(isOn);
    if (isOn) {
      OnDurationSliderValueChanged(durationSlider.value);
    } else {
      durationToggleLabel.text = TP.GetValueModule("VIPLSelectLevelScene", "Limit Duration Label", "VIPL");
    }
  }

  public void OnDurationSliderValueChanged(float value) {
    // The label shows the slider value times five, rounded, which matches the minutes saved on
    // click.
    durationToggleLabel.text = string.Format(TP.GetValueModule("VIPLSelectLevelScene", "Limit Duration Minutes", "VIPL"), Mathf.RoundToInt(value * 5));
  }

  void Update() {
    if (levelSelectButtonsPanel != null) {
      Vector2 sizeRow = levelSelectButtonsPanel.GetSize();
      // The grid is sized for 24 cells in 3 rows, and the column count rounds up when 24 does not
      // divide evenly, which gives 8 here.
      int numRows = 3;
      int numCols = 24 / numRows;
      // no division without remainder?
      if (24 % numRows > 0) {
        numCols++;
      }
      float length = (sizeRow.x / numCols);
      float height = (sizeRow.y / numRows);
      // Cells stay square and fit both directions. For example, an 800×240 panel gives min(100,
      // 80) = 80, minus the spacing.
      float size = Mathf.Min(length, height);
      levelSelectButtonsPanelGLG.cellSize = new Vector2(size, size) - levelSelectButtonsPanelGLG.spacing;
    }
  }
}
