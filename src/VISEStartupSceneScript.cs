/*
 * Drives the start screen of the VISE training module: on Start it sets up localized texts, hides
 * the parameter panel for users who may not change parameters, and loads the saved parameters
 * asynchronously into the toggle and sliders before choosing which button gets focus. In parallel
 * it starts up to three coroutines that fill image pools cached in VISEDataSaver. Slider and
 * toggle handlers keep the labels current and store normalized percentages in fields. A difficulty
 * click writes these fields and the sliders back into a cloned parameter object, may first show a
 * gift-points message, and then LoadNextSceneWhenImgPoolIsReady waits for all three pools before
 * it picks the next scene. Update only records Escape presses, which that coroutine uses to cancel
 * the scene change.
 */
using ObdaRo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems; //alle weiteren Afragen jetzt über dieses Script

using TMPro;


public class VISEStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;
    public Toggle limitDurationToggle;
    public Text limitDurationLabel;
    public Text numStarsLabel;
    public Text percentImagesLabel;
    public Text percentMathLabel;
    public Text percentMoneyLabel;
    public Text percentRotationLabel;
    public Slider durationSlider;
    public Slider numStarsSlider;
    public Slider percentageImagesSlider;
    public Slider percentageMathSlider;
    public Slider percentageMoneySlider;
    public Slider percentageRotationSlider;
    public HeadappInputModule keyboardInput;
    
    // contains difficulty button in specific order (c.f. VISEConst.VISE_Difficulty)
    // last one is button for last session
    public Button[] difficultyButtons;
    public RectTransform difficultyButtonsPanel;
    public Text headlineText;

    /// <summary>
    /// Taken from difficultyButtons in Awake; it is shown only when a last session result exists or
    /// a screening recommendation applies.
    /// </summary>
    private Button resumeButton;
    private Text resumeButtonText;
    /// <summary>
    /// Shares of the three task kinds, normalized so that they and the implied rotation share add
    /// up to 100. UpdatePercentageSliderLabels sets them and OnDifficultyButtonClicked reads them,
    /// so they hold the last values shown in the labels.
    /// </summary>
    private float currentPercentageImages;
    private float currentPercentageMath;
    private float currentPercentageMoney;
    /// <summary>
    /// Set only by the Resume button; it makes the coroutine go straight to the training scene.
    /// </summary>
    bool skipSelectLevelScene = false;
    /// <summary>
    /// Set by Update and cleared by a difficulty click or by the coroutine that consumes it.
    /// </summary>
    bool ESCpressed = false;
    private TextParser tp { get { return TextParser.Instance; } }

    void Awake()
    {
        // Hard-coded index: difficultyButtons needs at least six entries, with the resume button
        // at position 5. Awake runs before Start, so this reference exists when the load callback
        // uses it.
        resumeButton = difficultyButtons[5];
        // The label is found by child name, so the child object must keep exactly this name.
        resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<Text>();
    }

    void Start()
    {
        tp.InitalizeScene("HeadApp",true, TextParser.TTSButtonKind.Visible);
        headlineText.text = tp.GetTrainStartupHeadline(true);
        headlineText.resizeTextForBestFit = true;
        limitDurationToggle.gameObject.SetActive(true);
        // The hidden sliders are still filled from the saved values below and read on a click, so
        // these users train with their stored parameters.
        if (!UserDataSaver.instance.choosenUser.patient.CanChangeParams)
        {
            paramsPanel.SetActive(false);//Parameter für Kinder nicht änderbar
            Vector3 temp = difficultyButtonsPanel.localPosition;
            temp.y =0f; //set down difficulty button panel as params panel is hidden
            difficultyButtonsPanel.localPosition = temp;
        }
        // The loading panel stays up until the end of the callback below, after all saved values
        // have been applied.
        SceneFader.instance.ShowLoadingPanel(0f);
        StartCoroutine(VISEDataSaver.instance.InitializeCurrentValues(
            delegate
            {
                // The sign of TrainDuration encodes the toggle: a positive value means limited,
                // zero or negative means unlimited. The magnitude is kept, so the slider keeps its
                // last duration.
                limitDurationToggle.isOn = VISEDataSaver.instance.current_VISE_Param.TrainDuration > 0;
                // The slider counts 5-minute steps. For example, a TrainDuration of -15 gives
                // toggle off and slider 3.
                durationSlider.value = Mathf.Abs(VISEDataSaver.instance.current_VISE_Param.TrainDuration / 5);
                // Called directly so that slider visibility and label match the loaded state.
                OnLimitDurationToggleChange(limitDurationToggle.isOn);

                //Values can be 0 to 100 => find maximum
                float maxVal = VISEDataSaver.instance.current_VISE_Param.PercentageImages;
                maxVal = Mathf.Max(maxVal, VISEDataSaver.instance.current_VISE_Param.PercentageMath);
                maxVal = Mathf.Max(maxVal, VISEDataSaver.instance.current_VISE_Param.PercentageMoney);
                maxVal = Mathf.Max(maxVal, VISEDataSaver.instance.current_VISE_Param.PercentageRotation);
                // The sliders are scaled so that the largest stored share becomes 100. For
                // example, 20/30/10/40 gives max 40, so the sliders become 50/75/25/100. The
                // labels then renormalize these values to percentages.
                if (maxVal <= 0) //all parameters are zero => uses standard pecentages
                {
                    percentageImagesSlider.value = 100f;
                    percentageMathSlider.value = 100f;
                    percentageMoneySlider.value = 100f;
                    percentageRotationSlider.value = 100f;
                }
                else
                {
                    percentageImagesSlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageImages * 100 / maxVal;
                    percentageMathSlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageMath * 100 / maxVal;
                    percentageMoneySlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageMoney * 100 / maxVal;
                    percentageRotationSlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageRotation * 100 / maxVal;
                }
                UpdatePercentageSliderLabels();

                // Stars per level are stored as a count and shown in units of 5, so 10 stars gives
                // slider 2.
                numStarsSlider.value = VISEDataSaver.instance.current_VISE_Param.StarsPerLevel / 5;
                OnNumStarsSliderChanged(numStarsSlider.value);

                // Casting the difficulty to an index relies on the button order described above.
                keyboardInput.SelectButton(difficultyButtons[(int)VISEDataSaver.instance.difficulty]);//select the one that was laset chosen
                resumeButton.gameObject.SetActive(false);
                // When the resume button is available, its selection below replaces the difficulty
                // button selected above.
                if (UserDataSaver.instance.lastSessionResult != null || UserDataSaver.instance.UseScreeningRecommendation())
                {
                    resumeButton.gameObject.SetActive(true);//set button to active if one  session has been complited
                    if (UserDataSaver.instance.UseScreeningRecommendation()) //zeige, dass vom Start an alle relevanten Aktivitäten genutzt werden sollen
                    {
                        resumeButtonText.text = tp.GetValueModuleGlobal("Screening Recommendation");
                    }
                    else
                    {
                        resumeButtonText.text = tp.GetValueModuleGlobal("Resume");
                    }
                    keyboardInput.SelectButton(resumeButton);//select this one if it is available
                }

                SceneFader.instance.HideLoadingPanel();
            }
            ));

        // Tag lists used to pick pictures. The general list is set only when the global flag asks
        // for it; otherwise null is passed.
        List<string> wordListPictures = null;
        if (GlobalConst.UseOnlyBeautifulPictures)
        {
            wordListPictures = new List<string>() { "beautiful" };
        }
        List<string> wordListPicturesForRotatedImages = new List<string>() { "VISE-can-be-rotated" };
        // Each pool is requested only if it is not cached yet, so returning to this scene does not
        // load it again. The three loads run at the same time, and the scene change waits until
        // all are non-null.
        if (VISEDataSaver.instance.imagesToMatchPool == null)
        {
            // The match pool receives both tag lists, the rotate pool only the rotatable tag, and
            // the crazy pool uses the ATFO module.
            StartCoroutine(ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser,
        GlobalConst.HA_TrainModule.VISE, wordListPictures, wordListPicturesForRotatedImages,
        (pool) => { VISEDataSaver.instance.imagesToMatchPool = pool; }
        ));
        }
        if (VISEDataSaver.instance.imagesToRotatePool == null)
        {
            StartCoroutine(ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser,
                GlobalConst.HA_TrainModule.VISE, wordListPicturesForRotatedImages, null,
                (pool) => { VISEDataSaver.instance.imagesToRotatePool = pool; }
                ));
        }
        if (VISEDataSaver.instance.imagesForCrazyPool == null)
        {
            StartCoroutine(ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser,
                GlobalConst.HA_TrainModule.ATFO, wordListPictures, null,
                (pool) => { VISEDataSaver.instance.imagesForCrazyPool = pool; }
                ));
        }

    }

    /// <summary>
    /// Turns the four raw slider values into percentages of their sum. For example, sliders
    /// 100/50/50/0 give sum 200, so the shares are 50/25/25 and rotation shows 0. Rotation is shown
    /// as the remainder, so the four labels add up to about 100 even after rounding.
    /// </summary>
    void UpdatePercentageSliderLabels()
    {
        float percentageSum = percentageImagesSlider.value + percentageMathSlider.value + percentageMoneySlider.value + percentageRotationSlider.value;
        // If all sliders are zero, they are reset to 100 each and the method runs once more with
        // sum 400, giving 25% each.
        if (percentageSum <= 0)
        {
            percentageImagesSlider.value = 100f;
            percentageMathSlider.value = 100f;
            percentageMoneySlider.value = 100f;
            percentageRotationSlider.value = 100f;
            UpdatePercentageSliderLabels();
            return;
        }
        currentPercentageImages = percentageImagesSlider.value * 100 / percentageSum;
        currentPercentageMath = percentageMathSlider.value * 100 / percentageSum;
        currentPercentageMoney = percentageMoneySlider.value * 100 / percentageSum;
        percentImagesLabel.text = string.Format(tp.GetValue("Percent Images Label"), Mathf.RoundToInt(currentPercentageImages));
        percentMathLabel.text = string.Format(tp.GetValue("Percent Math Label"), Mathf.RoundToInt(currentPercentageMath));
        percentMoneyLabel.text = string.Format(tp.GetValue("Percent Money Label"), Mathf.RoundToInt(currentPercentageMoney));
        percentRotationLabel.text = string.Format(tp.GetValue("Percent Rotation Label"), Mathf.RoundToInt(100 - currentPercentageImages - currentPercentageMath - currentPercentageMoney));

    }

    /// <summary>
    /// Shows the duration slider only when a limit is on; otherwise the label shows the no-limit
    /// text.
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

    /// <summary>
    /// The slider value counts 5-minute steps, so 3 is shown as 15 minutes.
    /// </summary>
    public void OnDurationSliderValueChanged(float value)
    {
        limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5f));
    }

    /// <summary>
    /// Started after a difficulty click, either directly or from the gift message button.
    /// </summary>
    IEnumerator LoadNextSceneWhenImgPoolIsReady()
    {
        messagePanel.gameObject.SetActive(false);
        // Waits one frame so that the deactivated panel takes effect before the next checks.
        yield return null;//make sure messagePanel is diabled
        // An Escape press recorded since the click cancels the scene change and moves focus back
        // to the current difficulty.
        if (ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(difficultyButtons[(int)VISEDataSaver.instance.difficulty]);
            yield break; // ignore resume when returning from dispensing
        }
        // Shows the loading panel only when a pool is still missing, and polls until all three
        // start coroutines have delivered.
        if (VISEDataSaver.instance.imagesToMatchPool == null || VISEDataSaver.instance.imagesToRotatePool == null || VISEDataSaver.instance.imagesForCrazyPool == null)
        {
            SceneFader.instance.ShowLoadingPanel(0f);
            while (VISEDataSaver.instance.imagesToMatchPool == null || VISEDataSaver.instance.imagesToRotatePool == null || VISEDataSaver.instance.imagesForCrazyPool == null)
            {
                yield return new WaitForSeconds(0.01f);
            }
            SceneFader.instance.HideLoadingPanel();
        }
        string nextSceneName;
        if (skipSelectLevelScene)
        {
            nextSceneName = "VISETrainingScene";
        }
        else
        {
            var patient = UserDataSaver.instance.choosenUser.patient;
            // Stars of level 1 for the chosen difficulty; -1 marks it as not available.
            int stars = VISEDataSaver.instance.GetPuzzleLevelStars(VISEDataSaver.instance.difficulty, 1);
            // In debug builds, or when the therapist may start all difficulties, -1 is raised to 0
            // so that level selection is always offered.
            if (Debug.isDebugBuild || UserDataSaver.instance.TherapistCanStartAllDifficulties)
            {
                stars = Mathf.Max(0, stars); // each level is available
            }
            if (stars >= 0) //-1 means not available; Level 1 is always open
            {
                nextSceneName = "VISESelectLevelScene";  //select level first)
            }
            else
            { //skip level selection - start with level 0
                VISEDataSaver.instance.level = 0;
                nextSceneName = "VISETrainingScene";
            }
        }
        SceneFader.instance.LoadScene(nextSceneName);
    }

    /// <summary>
    /// The difficulty is identified by the name of the currently selected GameObject. An unknown
    /// name or the Resume button keeps the previous difficulty.
    /// </summary>
    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;
        ESCpressed = false;
        switch (EventSystem.current.currentSelectedGameObject.name)
        { // select appropriate Difficulty
            case "Basics Button":
                VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Basics;
                break;
            case "Easy Button":
                VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Easy;
                break;
            case "Medium Button":
                VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Medium;
                break;
            case "Hard Button":
                VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Hard;
                break;
            case "Crazy Button":
                VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Crazy;
                break;
            case "Resume Button": //resume last session or screening reccomendation
                skipSelectLevelScene = true;
                break;
        }
        //Parameter festlegen
        int trainDuration = Mathf.RoundToInt(durationSlider.value * 5); //value from 0 to 25min/5 => *5 for min.
        if (!limitDurationToggle.isOn)
        {
            // The minus sign stores an unlimited duration while keeping the minutes, which is what
            // Start reverses with Mathf.Abs. A slider value of 0 gives 0, and Start then reads
            // that as unlimited.
            trainDuration *= -1;
        }
        // Each Clone call returns a changed copy, and only the final object is passed to
        // UpdateCurrentParam. The rotation share is not passed here.
        HA_VISE_Param vise_Param = VISEDataSaver.instance.current_VISE_Param.CloneAndChangeTrainDuration(trainDuration);
        vise_Param = vise_Param.CloneAndChangePercentage(Mathf.RoundToInt(currentPercentageImages), Mathf.RoundToInt(currentPercentageMath), Mathf.RoundToInt(currentPercentageMoney));
        vise_Param = vise_Param.CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5));
        VISEDataSaver.instance.UpdateCurrentParam(vise_Param);

        // The gift message is shown once per award because the flag is cleared. Its check button
        // then starts the scene change through OnMessagePanelButtonClicked.
        if (VISEDataSaver.instance.showGiftPoints)
        {
            string giftMessage = string.Format(tp.GetValueModuleGlobal("GotGiftPoints"), VISEDataSaver.instance.GiftGamePoints);
            HeadAppButton.ButtonDescription[] buttons = {
                        new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,null,20f,
                        HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked)
                    };
            messagePanel.ShowMessage(giftMessage, true, buttons, 0f, 0, 0, TextAlignmentOptions.Center);
            VISEDataSaver.instance.showGiftPoints = false;
        }
        else
        {
            StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
        }
    }

    public void OnNumStarsSliderChanged(float newValue)
    {
        int newNumStarsPerLevel = Mathf.RoundToInt(newValue * 5);
        numStarsLabel.text = string.Format(tp.GetValue("Num Stars Label"), newNumStarsPerLevel);
    }

    public void OnPercentageSliderChanged(float newValue)
    {
        UpdatePercentageSliderLabels();
    }

    public void OnMessagePanelButtonClicked()
    {
        StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
    }

    /// <summary>
    /// Only records the key press; the coroutine checks the flag after its one-frame wait.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }

    }
}
