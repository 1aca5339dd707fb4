/*
 * Drives the startup menu of a training module: it loads the stored parameters asynchronously into
 * toggles and sliders, lets the user pick a difficulty or resume, writes the edited values back as
 * parameters, and then loads the next scene once an image pool exists. Start runs two coroutines
 * against ATFODataSaver.instance: one fills the controls from current_ATFO_Param, and one fills
 * imgPool if it is null. LoadNextSceneWhenImgPoolIsReady later polls that same imgPool before
 * leaving the scene. Both sliders count in units of five, so one slider step is five minutes or
 * five stars. The ESCpressed flag set in Update cancels one pending scene change.
 */
using UnityEngine;
using UnityEngine.UI;
using ObdaRo;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class ATFOStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject aphasiaHintText;
    /// <summary>
    /// Last measured size of the hard button. It starts at zero, so the first Update lays out the
    /// hint bubble unless the button itself measures zero.
    /// </summary>
    private Vector2 hardButtonSize = Vector2.zero;
    /// <summary>
    /// Hidden in Start when the patient may not change parameters.
    /// </summary>
    public GameObject paramsPanel; // IMPORTANT: CAN-CHANGE-PARAMS
    public Toggle limitDurationToggle;
    public Toggle withTimelimitToggle;
    public Toggle auditiveModeToggle;
    public Text limitDurationLabel;
    public Text numStarsLabel;
    public Slider durationSlider;
    public Slider numStarsSlider;
    public CanvasGroup[] aphasieDontShow;
    /// <summary>
    /// Indexed by the integer value of ATFO_AphasiaMode; the same index picks the sprite in
    /// aphasiaModeSprites.
    /// </summary>
    public Toggle[] aModeToggles;
    public HeadappInputModule keyboardInput;
    /// <summary>
    /// Indices 0 to 3 are easy to crazy and match ATFODataSaver.instance.difficulty; index 4 is the
    /// resume button, so Awake needs at least five entries.
    /// </summary>
    public Button[] difficultyButtons;
    public Image aphasaModeImage;
    public Sprite[] aphasiaModeSprites;
    public RectTransform difficultyButtonsPanel;
    public Text headlineText;
    public Image moduleIconImage;
    private RectTransform hardButtonRT;
    private RectTransform crazyButtonRT;
    private RectTransform aphasiaHintTextRT;
    private Button resumeButton;
    private Text resumeButtonText;

    /// <summary>
    /// Set only by the resume button; it sends LoadNextSceneWhenImgPoolIsReady straight to the
    /// training scene.
    /// </summary>
    private bool skipSelectLevelScene;
    /// <summary>
    /// Set by Update on Escape and consumed by the next LoadNextSceneWhenImgPoolIsReady run, which
    /// then returns without loading a scene.
    /// </summary>
    private bool ESCpressed;
    private TextParser tp
    {
        get
        {
            return TextParser.Instance;
        }
    }

    void Awake()
    {
        hardButtonRT = difficultyButtons[2].gameObject.GetComponent<RectTransform>();
        crazyButtonRT = difficultyButtons[3].gameObject.GetComponent<RectTransform>();
        resumeButton = difficultyButtons[4];
        // Needs a child with exactly this name under the resume button; otherwise Find returns
        // null and accessing gameObject throws.
        resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<Text>();

        aphasiaHintTextRT = aphasiaHintText.GetComponent<RectTransform>();
    }

    // Use this for initialization
    void Start()
    {
        moduleIconImage.color = HABranding.mainColor;
        tp.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

        // dynamically change the menu texts
        headlineText.text = tp.GetTrainStartupHeadline(true);
        headlineText.resizeTextForBestFit = true;

        // dynamic difficulty selection
        limitDurationToggle.gameObject.SetActive(true);
        withTimelimitToggle.gameObject.SetActive(true);

        // Without permission, the parameter panel is hidden and the button panel is moved to local
        // y 0.
        if (!UserDataSaver.instance.choosenUser.patient.CanChangeParams)
        {
            paramsPanel.SetActive(false);
            Vector3 pos = difficultyButtonsPanel.localPosition;
            pos.y = 0;
            difficultyButtonsPanel.localPosition = pos;
        }

        // We must display these params
        SceneFader.instance.ShowLoadingPanel(0f);
        // The loading panel stays up until the callback has applied the stored parameters.
        StartCoroutine(ATFODataSaver.instance.InitializeCurrentValues(() =>
        {
            var currentATFOparam = ATFODataSaver.instance.current_ATFO_Param;

            // The sign of TrainDuration carries the toggle state and its magnitude the minutes,
            // e.g. -15 restores an unchecked toggle with the slider at 3.
            limitDurationToggle.isOn = currentATFOparam.TrainDuration > 0 ? true : false;
            withTimelimitToggle.isOn = currentATFOparam.WithTimelimit;
            this.durationSlider.value = Mathf.Abs(currentATFOparam.TrainDuration / 5);
            // Called directly because assigning isOn only raises the change event when the value
            // actually changes, so the label is refreshed either way.
            OnLimitDurationToggleChange(limitDurationToggle.isOn);
            auditiveModeToggle.isOn = tp.IsTTSAvailable && currentATFOparam.AuditiveMode;
            auditiveModeToggle.gameObject.SetActive(tp.IsTTSAvailable && (currentATFOparam.AphasiaMode == ATFO_AphasiaMode.amImageWord || currentATFOparam.AphasiaMode == ATFO_AphasiaMode.amWordWord));
            // Requires AphasiaMode to be a valid index into aModeToggles.
            aModeToggles[(int)currentATFOparam.AphasiaMode].isOn = true;
            OnAModeImageImageToggleClicked(currentATFOparam.AphasiaMode == ATFO_AphasiaMode.amImageImage);
            // StarsPerLevel is also stored in units of five, e.g. 10 stars gives slider value 2.
            numStarsSlider.value = currentATFOparam.StarsPerLevel / 5;
            OnNumStarsSliderChanged(numStarsSlider.value);

            // if words are shown (AphasiaMode != amImageImage), only the easy and medium levels are allowed
            if (currentATFOparam.AphasiaMode != ATFO_AphasiaMode.amImageImage && ATFODataSaver.instance.difficulty > 1)
            {
                ATFODataSaver.instance.difficulty = 1;
            }

            // select last difficulty
            int diff = ATFODataSaver.instance.difficulty;
            // A negative stored difficulty falls back to the easy button.
            if (diff < 0) diff = 0;
            keyboardInput.SelectButton(difficultyButtons[diff]);

            // only show resume button if there is a last session result or a screening recommendation
            resumeButton.gameObject.SetActive(false);
            // When shown, the resume button takes the keyboard selection from the difficulty
            // button selected just before.
            if (UserDataSaver.instance.lastSessionResult != null || UserDataSaver.instance.UseScreeningRecommendation())
            {
                resumeButton.gameObject.SetActive(true);
                // October 6, 2023: in fall 2023 we are screening many patients using the recommendation from headapp
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    // A screening recommendation takes precedence over a last session result for
                    // the button caption.
                    resumeButtonText.text = tp.GetValueModuleGlobal("Screening Recommendation");
                }
                else
                {
                    resumeButtonText.text = tp.GetValueModuleGlobal("Resume");
                }
                keyboardInput.SelectButton(resumeButton);
            }

            SceneFader.instance.HideLoadingPanel();
        }));

        // RÜBE ist aktuell fast nur Bilder die am besten mit einem englischen Text funktionieren. Deshalb schließe zur Sicherheit im Team ATFO hiermit alle RÜBE Fotos aus und verwende nur geprüfte Fotos
        List<string> additionalSearchterms = null;

        // Without the flag, null is passed and the pool is not restricted by an extra search term.
        if (GlobalConst.UseOnlyBeautifulPictures)
        {
            additionalSearchterms = new List<string> { "beautiful" };
        }

        // The pool is only fetched while it is null, so a later visit reuses it;
        // LoadNextSceneWhenImgPoolIsReady waits for this callback's assignment.
        if (ATFODataSaver.instance.imgPool == null)
        {
            StartCoroutine(ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(
                UserDataSaver.instance.choosenUser,
                GlobalConst.HA_TrainModule.ATFO,
                additionalSearchterms,
                null,
                (pool) =>
                {
                    ATFODataSaver.instance.imgPool = pool;
                }));
        }
    }

    /// <summary>
    /// Hiding the slider keeps its value, so turning the limit back on restores the previous
    /// minutes.
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            limitDurationLabel.text = tp.GetValue("Limit Duration Label");
        }
    }

    // codeOK
    public void OnDurationSliderValueChanged(float value)
    {
        // The slider counts five-minute steps: a value of 3 shows 15 minutes, and the same
        // rounding is used when the duration is saved.
        limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5f));
    }

    /// <summary>
    /// Hides the message panel and waits a frame. It then either aborts on a pending Escape, or
    /// waits for the image pool and picks the target scene.
    /// </summary>
    private IEnumerator LoadNextSceneWhenImgPoolIsReady()
    {
        messagePanel.gameObject.SetActive(false);
        yield return null; // ensure that messagepanel is really disabled

        if (ESCpressed)
        {
            ESCpressed = false;
            // on pressing esc, first reselect the last diff start button
            keyboardInput.SelectButton(difficultyButtons[ATFODataSaver.instance.difficulty]);
            yield break;
        }

        if (ATFODataSaver.instance.imgPool == null)
        {
            SceneFader.instance.ShowLoadingPanel(0f);
            // Polls every 0.01 s with no upper bound on the wait.
            while (ATFODataSaver.instance.imgPool == null)
            {
                yield return new WaitForSeconds(0.01f);
            }
            SceneFader.instance.HideLoadingPanel();
        }

        string levelArea;
        HA_Patient patient = UserDataSaver.instance.choosenUser.patient;
        if (skipSelectLevelScene)
        {
            levelArea = "ATFOTrainingScene";
        }
        else if (ATFODataSaver.instance.GetPuzzleLevelStars(ATFODataSaver.instance.difficulty, 1) >= 0 || UserDataSaver.instance.TherapistCanStartAllDifficulties)
        {
            levelArea = "ATFOSelectLevelScene";
        }
        else
        {
            ATFODataSaver.instance.level = 0;
            levelArea = "ATFOTrainingScene";
        }

        // 5 Minute rule
        if (ATFODataSaver.instance.difficulty > 0 && patient.ThemeChoiceShouldBeShown() && UserDataSaver.instance.themeChoiceCloseTime.AddMinutes(5) < System.DateTime.Now)
        {
            UserDataSaver.instance.sceneToShowAfterThemeChoice = levelArea;
            SceneFader.instance.LoadScene("ThemeChoiceScene");
        }
        else
        {
            SceneFader.instance.LoadScene(levelArea);
        }
    }

    //codeOK
    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;
        ESCpressed = false;

        // The clicked button is identified by the name of the selected GameObject. Both the resume
        // button and an unknown name keep the previous difficulty.
        switch (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name)
        {
            case "Easy Button":
                ATFODataSaver.instance.difficulty = 0;
                break;
            case "Medium Button":
                ATFODataSaver.instance.difficulty = 1;
                break;
            case "Hard Button":
                ATFODataSaver.instance.difficulty = 2;
                break;
            case "Crazy Button":
                ATFODataSaver.instance.difficulty = 3;
                break;
            case "Resume Button":
                skipSelectLevelScene = true;
                break;
            default:
                break;
        }

        // adapt params
        int trainDuration = Mathf.RoundToInt(durationSlider.value * 5f);
        if (!limitDurationToggle.isOn)
        {
            trainDuration = -trainDuration;
        }
        // Each CloneAndChange result feeds the next call, and the combined parameters go to
        // UpdateCurrentParam at the end.
        HA_ATFO_Param tmpParam = ATFODataSaver.instance.current_ATFO_Param.CloneAndChangeTrainDuration(trainDuration);
        tmpParam = tmpParam.CloneAndChangeWithTimelimit(withTimelimitToggle.isOn);
        // The first checked toggle decides the mode; if none is checked, the mode from
        // current_ATFO_Param is kept.
        for (int i = 0; i < aModeToggles.Length; i++)
        {
            if (aModeToggles[i].isOn)
            {
                tmpParam = tmpParam.CloneAndChangeAphasiaMode((ATFO_AphasiaMode)i);
                break;
            }
        }

        tmpParam = tmpParam.CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5f));
        // Auditive mode is saved as off whenever speech output is unavailable, whatever the toggle
        // says.
        tmpParam = tmpParam.CloneAndChangeAuditiveMode(tp.IsTTSAvailable && auditiveModeToggle.isOn);
        ATFODataSaver.instance.UpdateCurrentParam(tmpParam); // stored persistent

        // on first loading training, show gift points, otherwise (= returning after pause) do not show option
        if (ATFODataSaver.instance.showGiftPoints)
        {
            string str = string.Format(tp.GetValueModuleGlobal("GotGiftPoints"), ATFODataSaver.instance.GiftGamePoints);
            HeadAppButton.ButtonDescription[] messageOkButtons = new HeadAppButton.ButtonDescription[]{
                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked),
            };
            messagePanel.ShowMessage(str, true, messageOkButtons);
            ATFODataSaver.instance.showGiftPoints = false; // kann sein, dass der Nutzer dieses nie sieht, weil die App zwischendurch abstürzt und das gift auch schon weg ist
        }
        else
        {
            StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
        }
    }


    /// <summary>
    /// With image-image mode checked, the hint is hidden and the aphasieDontShow groups are fully
    /// opaque and interactive; any other mode dims them to 0.3 alpha and blocks input.
    /// </summary>
    public void OnAModeImageImageToggleClicked(bool isOn)
    {
        aphasiaHintText.SetActive(!isOn);
        foreach (CanvasGroup cg in this.aphasieDontShow)
        {
            cg.alpha = isOn ? 1f : 0.3f;
            cg.interactable = isOn;
        }
    }

    public void OnAModeToggleClicked(bool isOn)
    {
        // Ignores isOn and rescans every toggle, so it works whichever toggle raised the event; it
        // changes nothing if none is checked.
        for (int i = 0; i < aModeToggles.Length; i++)
        {
            if (aModeToggles[i].isOn)
            {
                aphasaModeImage.sprite = aphasiaModeSprites[i];
                // auditive mode only available with aMode image-word or word-word
                auditiveModeToggle.gameObject.SetActive(tp.IsTTSAvailable && (i == (int)ATFO_AphasiaMode.amImageWord || i == (int)ATFO_AphasiaMode.amWordWord));
                break;
            }
        }
    }

    // codeOK
    public void OnNumStarsSliderChanged(float newValue)
    {
        // E.g. a slider value of 2 shows 10 stars.
        int stars = Mathf.RoundToInt(newValue * 5f);
        numStarsLabel.text = string.Format(tp.GetValue("Num Stars Label"), stars);
    }


    // codeOK
    public void OnMessagePanelButtonClicked()
    {
        // Resumes the flow that the gift-points message paused.
        StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Only records the key; LoadNextSceneWhenImgPoolIsReady reacts to it on its next run.
            ESCpressed = true;
        }

        // keep positions of the aphasia speech bubble in sync:
        // it should start below the use pictures button and end
        // directly at the right side of hard button
        Vector2 hardButtonCurrentSize = this.hardButtonRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // The bubble is recomputed only when the hard button's size changes, not every frame.
        if (this.hardButtonSize != hardButtonCurrentSize)
        {
            this.hardButtonSize = hardButtonCurrentSize;
            Vector2 hardButtonPos = this.hardButtonRT.GetPosition(CoordinateSystem.AsChildOfCanvas);
            Vector2 cbuttonMinusHBut = this.crazyButtonRT.GetPosition(CoordinateSystem.AsChildOfCanvas) - hardButtonPos;
            // The width spans the hard button plus the horizontal offset to the crazy button, e.g.
            // width 200 with the crazy button 220 further right gives 420; the height matches the
            // hard button.
            Vector2 aphasiaHintTextSize = new Vector2(hardButtonSize.x + cbuttonMinusHBut.x, hardButtonSize.y);
            this.aphasiaHintTextRT.SetSize(aphasiaHintTextSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            this.aphasiaHintTextRT.SetPosition(hardButtonPos, CoordinateSystem.AsChildOfCanvas);
        }
    }
}
