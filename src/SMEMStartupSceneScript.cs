/*
 * Drives the settings screen shown before an SMEM or CMEM training. Start loads the saved
 * parameters through a coroutine and fills the controls in SetupObjects; in the background it also
 * requests the image pool if none is cached. Duration and star sliders store values in steps of
 * five. A difficulty or resume click gathers all controls into a new parameter object and saves
 * it. It then either shows a gift-points message first or goes straight to
 * LoadNextSceneWhenImgPoolIsReady. That coroutine waits for the pool and loads the level-selection
 * or training scene, unless Escape was pressed in the meantime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SMEMStartupSceneScript : MonoBehaviour {

  public TMPMessagePanel messagePanel;
  public GameObject aphasiaHintText;
  public GameObject paramsPanel;
  public Toggle limitDurationToggle;
  public Toggle auditiveModeToggle;
  public Text limitDurationLabel;
  public Toggle[] aphasiaModeToogle;
  public Slider durationSlider;
  public Slider numStarsSlider;
  public Slider timelimitSlider;
  public Text headlineText;
  public Text numStarsLabel;
  public Text timelimitLabel;
  public CanvasGroup[] aphasieDontShow;
  public HeadappInputModule keyboardInput;
  public Button[] difficultyButtons;
  public Image aphasaModeImage;
  public Sprite[] aphasiaModeSpritesFlipIt;
  public Sprite[] aphasiaModeSpritesPairIt;

  public Image moduleIconImage;

  /// <summary>
  /// This holds the last seen size of the hard button. Starting at zero makes the first Update lay
  /// out the hint text.
  /// </summary>
  Vector2 hardButtonSize = Vector2.zero;
  private RectTransform hardButtonRT;
  private RectTransform crazyButtonRT;
  private RectTransform aphasiaHintTextRT;
  Button resumeButton;
  Text resumeButtonText;
  bool skipSelectLevelScene=false;

  /// <summary>
  /// Update sets this on Escape; LoadNextSceneWhenImgPoolIsReady reads it once, after a one-frame
  /// yield.
  /// </summary>
  private bool ESCpressed=false;

  TextParser tp { get => TextParser.Instance; }

  void Awake() {
    // The difficultyButtons array must hold at least five entries: index 2 is hard, 3 is crazy and
    // 4 is resume.
    hardButtonRT = difficultyButtons[2].gameObject.GetComponent<RectTransform>();
    crazyButtonRT = difficultyButtons[3].gameObject.GetComponent<RectTransform>();
    resumeButton  = difficultyButtons[4];
    resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<Text>();
    aphasiaHintTextRT = aphasiaHintText.GetComponent<RectTransform>();
  }

  void Start() {
    moduleIconImage.sprite = HA_UI_Helpers.GetResourceSprite((UserDataSaver.instance.currentTrainModule==GlobalConst.HA_TrainModule.CMEM ? "CMEM_IconBW" : "SMEM_IconBW"), "Sprites/Main/Elements/HeadAppModuleIconsBW");
    moduleIconImage.color = HABranding.mainColor;
    tp.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
    limitDurationToggle.gameObject.SetActive(true);

    paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);
    SceneFader.instance.ShowLoadingPanel(0);
    // The controls are filled only after the values are initialized. The loading panel stays up
    // until this callback hides it.
    StartCoroutine(SMEMDataSaver.instance.InitializeCurrentValues(() => {
      SetupObjects(SMEMDataSaver.instance.current_SMEM_Param);
      resumeButton.gameObject.SetActive(false);
      // The resume button appears after a previous session or when a screening recommendation
      // applies. The recommendation takes priority for the button label.
      if (UserDataSaver.instance.lastSessionResult != null || UserDataSaver.instance.UseScreeningRecommendation()) {
        resumeButton.gameObject.SetActive(true);
        if (UserDataSaver.instance.UseScreeningRecommendation()) {
          resumeButtonText.text = tp.GetValueModuleGlobal("Screening Recommendation", -1);
        } else {
          resumeButtonText.text = tp.GetValueModuleGlobal("Resume", -1);
        }
        keyboardInput.SelectButton(resumeButton);
      }
      SceneFader.instance.HideLoadingPanel();
    }));
    // CMEM hides the third aphasia toggle and both time-limit controls.
    if (UserDataSaver.instance.currentTrainModule==GlobalConst.HA_TrainModule.CMEM) {
      aphasiaModeToogle[2].gameObject.SetActive(false);
      timelimitLabel.gameObject.GetComponent<RectTransform>().parent.gameObject.SetActive(false);
      timelimitSlider.gameObject.SetActive(false);
    }
    headlineText.text = tp.GetTrainStartupHeadline(true);
    headlineText.resizeTextForBestFit = true;
    List<string> tagsForRequest;
    if (GlobalConst.UseOnlyBeautifulPictures) {
      tagsForRequest = new List<string>();
      tagsForRequest.Add("beautiful");
    } else {
      tagsForRequest = null;
    }
    // The pool is requested only if none is cached. The callback stores it on SMEMDataSaver, which
    // LoadNextSceneWhenImgPoolIsReady polls.
    if (SMEMDataSaver.instance.imgPool == null) {
      StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.SMEM, tagsForRequest
                                        , null, (ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE pool)
      => SMEMDataSaver.instance.imgPool = pool));
    }
  }

  private void SetupObjects(HA_SMEM_Param aParam) {
    // The sign of TrainDuration encodes the toggle and its magnitude is minutes. For example, -20
    // turns the toggle off and sets the slider to 4, after integer division by 5.
    limitDurationToggle.isOn = (aParam.TrainDuration > 0);
    // Mathf.Abs is needed because a switched-off duration is stored as a negative number.
    durationSlider.value = Mathf.Abs(aParam.TrainDuration / 5);
    OnLimitDurationToggleChange(limitDurationToggle.isOn);
    auditiveModeToggle.isOn = tp.IsTTSAvailable && aParam.AuditiveMode;
    auditiveModeToggle.gameObject.SetActive(tp.IsTTSAvailable && (aParam.AphasiaMode==SMEM_AphasiaMode.amImageWord || aParam.AphasiaMode == SMEM_AphasiaMode.amWordWord));
    // The toggles are indexed by the enum's ordinal value.
    aphasiaModeToogle[(int) aParam.AphasiaMode].isOn = true;
    OnAModeImageImageToggleClicked(aParam.AphasiaMode == SMEM_AphasiaMode.amImageImage);
    OnAModeToggleClicked(true);
    // The integer division truncates: 12 stars gives slider value 2, which then shows as 10.
    numStarsSlider.value = ((int) aParam.StarsPerLevel / 5);
    OnNumStarsSliderChanged(numStarsSlider.value);
    // Difficulties above medium stay only for image-image mode; otherwise the choice is lowered to
    // medium.
    if (aParam.AphasiaMode != SMEM_AphasiaMode.amImageImage && SMEMDataSaver.instance.difficulty > 1) {
      SMEMDataSaver.instance.difficulty = 1;
    }
    // A difficulty of -1 means no button is preselected.
    if (SMEMDataSaver.instance.difficulty!=-1)
      keyboardInput.SelectButton(difficultyButtons[SMEMDataSaver.instance.difficulty]);
    timelimitSlider.minValue = 1.0f;
    timelimitSlider.maxValue = 30.0f;
    int timeValue = aParam.MemorizeTimelimit;
    // A stored value of 0 means no time limit and is shown as the slider maximum, 30.
    if (timeValue == 0) timeValue = 30;
    timelimitSlider.value = timeValue;
    OnTimelimitSliderChanged(timelimitSlider.value);
  }

  public void OnLimitDurationToggleChange(bool isOn) {
    durationSlider.gameObject.SetActive(isOn);
    if (isOn)
      OnDurationSliderValueChanged(durationSlider.value);

    else
      limitDurationLabel.text = tp.GetValue("Limit Duration Label");
  }

  public void OnDurationSliderValueChanged(float value) {
    limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5));
  }

  IEnumerator LoadNextSceneWhenImgPoolIsReady() {
    messagePanel.gameObject.SetActive(false);

    yield return null;	//so that last message box really disapears if aImagePoolSMEM is fast
    // If Escape was pressed after the click, navigation is cancelled and focus returns to the
    // current difficulty button.
    if (ESCpressed) {
      ESCpressed=false;
      keyboardInput.SelectButton(difficultyButtons[SMEMDataSaver.instance.difficulty]);
      yield break;
    }
    if (SMEMDataSaver.instance.imgPool == null) {
      // show loading panel as long as img pool is not yet loaded...
      SceneFader.instance.ShowLoadingPanel(0);
      // This polls every 10 ms until the background request fills the pool.
      while (SMEMDataSaver.instance.imgPool == null) {
        yield return new WaitForSeconds(0.01f);
      }
      SceneFader.instance.HideLoadingPanel();
    }
    if (skipSelectLevelScene) {
      SceneFader.instance.LoadScene("SMEMTrainingScene");
    } else {
      var patient = UserDataSaver.instance.choosenUser.patient;
      // If level 1 of this mode and difficulty returns a non-negative star value, or the therapist
      // may start all difficulties, the level-selection scene opens. Otherwise training starts
      // directly at level 0.
      if (SMEMDataSaver.instance.GetPuzzleLevelStars(SMEMDataSaver.instance.current_SMEM_Param.GameMode, SMEMDataSaver.instance.difficulty, 1) >= 0
        || UserDataSaver.instance.TherapistCanStartAllDifficulties) {
        SceneFader.instance.LoadScene("SMEMSelectLevelScene");
      } else {
        SMEMDataSaver.instance.level=0;
        SceneFader.instance.LoadScene("SMEMTrainingScene");
      }
    }
  }

  public void OnDifficultyButtonClicked() {
    skipSelectLevelScene = false;
    ESCpressed=false;
    // The difficulty is chosen by the selected GameObject's name, so scene object names must match
    // these strings. Resume leaves the stored difficulty unchanged.
    switch (EventSystem.current.currentSelectedGameObject.name) {
    case "Easy Button":
      SMEMDataSaver.instance.difficulty = 0;
      break;
    case "Medium Button":
      SMEMDataSaver.instance.difficulty = 1;
      break;
    case "Hard Button":
      SMEMDataSaver.instance.difficulty = 2;
      break;
    case "Crazy Button":
      SMEMDataSaver.instance.difficulty = 3;
      break;
    case "Resume Button":
      skipSelectLevelScene = true;
      break;
    }
    // Each CloneAndChange call returns a new object, so every step reassigns aParam.
    HA_SMEM_Param aParam = SMEMDataSaver.instance.current_SMEM_Param.CloneAndChangeGameMode(HA_SMEM_Param.TrainModule2SMEMGameMode(UserDataSaver.instance.currentTrainModule));
    // Duration is negated when the limit toggle is off; for example, slider 4 with the toggle off
    // gives -20.
    int newDuration = Mathf.RoundToInt(durationSlider.value * 5); // x * 5 minutes
    if (!limitDurationToggle.isOn)
      newDuration *= -1;
    aParam = aParam.CloneAndChangeTrainDuration(newDuration);
    // The first toggle that is on decides, and its index is cast to the mode enum.
    for (int i = 0; i < aphasiaModeToogle.Length; i++) {
      if (aphasiaModeToogle[i].isOn) {
        aParam = aParam.CloneAndChangeAphasiaMode((SMEM_AphasiaMode) i);
        break;
      }
    }
    // These two modes switch auditive mode off before it is stored.
    if (aParam.AphasiaMode == SMEM_AphasiaMode.amImageImage || aParam.AphasiaMode == SMEM_AphasiaMode.amWordImage) {
      auditiveModeToggle.isOn = false;
    }
    aParam = aParam.CloneAndChangeAuditiveMode(tp.IsTTSAvailable && auditiveModeToggle.isOn);
    aParam = aParam.CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5));
    int timeLimit = Mathf.RoundToInt(timelimitSlider.value);
    // A time limit of 30 is stored as 0, the reverse of the mapping in SetupObjects.
    if (timeLimit == 30)
      timeLimit = 0;
    aParam = aParam.CloneAndChangeMemorizeTimelimit(timeLimit);
    SMEMDataSaver.instance.UpdateCurrentParam(aParam);
    // The gift message is shown once. Its button then calls OnMessagePanelButtonClicked, which
    // starts the scene load.
    if (SMEMDataSaver.instance.showGiftPoints) {
      string message = string.Format(tp.GetValueModuleGlobal("GotGiftPoints"), SMEMDataSaver.instance.GiftGamePoints);
      HeadAppButton.ButtonDescription[] buttons = new HeadAppButton.ButtonDescription[]
      {
        new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded
                                        , OnMessagePanelButtonClicked)
      };
      messagePanel.ShowMessage(message, true, buttons);
      SMEMDataSaver.instance.showGiftPoints = false;
    } else {
      StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
    }
  }

  public void OnAModeImageImageToggleClicked(bool isOn) {
    // Outside image-image mode the hint appears, and the listed groups are dimmed to 0.3 and made
    // non-interactive.
    aphasiaHintText.SetActive(!isOn);
    foreach (CanvasGroup cg in aphasieDontShow) {
      cg.alpha = (isOn ? 1 : 0.3f);
      cg.interactable = isOn;
    }
  }

  public void OnAModeToggleClicked(bool isOn) {
    // The first toggle that is on picks the preview sprite, and the game mode chooses which sprite
    // array it comes from. Each array must have an entry for each toggle.
    for (int i = 0; i < aphasiaModeToogle.Length; i++) {
      if (aphasiaModeToogle[i].isOn) {
        if (SMEMDataSaver.instance.current_SMEM_Param.GameMode == SMEM_GameMode.gmStandard) {
          aphasaModeImage.sprite = aphasiaModeSpritesFlipIt[i];
        } else {
          aphasaModeImage.sprite = aphasiaModeSpritesPairIt[i];
        }
        auditiveModeToggle.gameObject.SetActive(tp.IsTTSAvailable && (i == 1 || i == 3));
        return;
      }
    }
  }

  public void OnNumStarsSliderChanged(float newValue) {
    int value = Mathf.RoundToInt(newValue * 5);
    numStarsLabel.text = string.Format(tp.GetValue("Num Stars Label"), value);
  }

  public void OnTimelimitSliderChanged(float newValue) {
    int value = Mathf.RoundToInt(newValue);
    string strVal;
    if (value == 30) {
      strVal = tp.GetValue("Unlimited");
    } else {
      strVal = string.Format(tp.GetValue("xSeconds"), value);
    }
    string text = string.Format(tp.GetValue("Timelimit Label"), strVal);
    // The label is assigned only when its text changes.
    if (timelimitLabel.text != text)
      timelimitLabel.text = text;
  }

  public void OnMessagePanelButtonClicked() {
    StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
  }

  private void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      ESCpressed=true;
    }
    // The hint rectangle is rebuilt only when the hard button's size changes. It starts at the
    // hard button and spans to the crazy button: a width of 200 plus an offset of 220 gives 420.
    Vector2 newSize = hardButtonRT.GetSize();
    if (hardButtonSize != newSize) {
      hardButtonSize = newSize;
      Vector2 newPos = hardButtonRT.GetPosition();
      Vector2 diff = crazyButtonRT.GetPosition() - newPos;
      Vector2 hintSize = new Vector2(hardButtonSize.x + diff.x, hardButtonSize.y);
      aphasiaHintTextRT.SetSize(hintSize);
      aphasiaHintTextRT.SetPosition(newPos);
    }
  }

  public void OnDefaultsButtonClicked() {
    // Defaults come from the patient and the current game mode. They are shown only and are saved
    // when a difficulty is clicked.
    HA_SMEM_Param aParam = new HA_SMEM_Param(UserDataSaver.instance.choosenUser.patient, SMEMDataSaver.instance.current_SMEM_Param.GameMode);
    SetupObjects(aParam);
  }
}
