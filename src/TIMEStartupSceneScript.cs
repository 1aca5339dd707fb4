/*
 * Runs the start screen of the time-training module: it loads the saved parameters into toggles
 * and sliders, then writes them back when a difficulty or resume button is pressed. Start waits
 * for the data saver's coroutine before filling the UI, and shows the loading panel until then.
 * The duration and star sliders work in steps of five. The sign of the stored training duration
 * records whether the duration limit is on. A click stores the parameters and may first show a
 * gift-points message. LoadNextScene then moves to level selection, or straight to training for
 * resume. An Escape press while the message is showing cancels that move.
 */
using UnityEngine;
using UnityEngine.UI;
using EvnoRio;
using TMPro;
using UnityEngine.EventSystems;

public class TIMEStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;
    public Toggle limitDurationToggle;
    public Toggle anticipationTickToggle;
    public Toggle verbalTimeFormsToggle;
    public Text limitDurationLabel;
    public Text countdownDurationLabel;
    public Slider numStarsSlider;
    public Slider durationSlider;
    public Slider countdownDurationSlider;
    public Text headlineText;
    public Text numStarsLabel;
    public HeadappInputModule keyboardInput;
    public Button[] difficultyButtons;

    private Button resumeButton;
    private GameObject resumePanel;
    private Text resumeButtonText;
    private bool skipSelectLevelScene = false;
    private bool ESCpressed = false;

    private TextParser Tp { get { return TextParser.Instance; } }
    private TIMEDataSaver DataSaver { get { return TIMEDataSaver.instance; } }

    void Awake()
    {
        // The fourth entry of difficultyButtons is treated as the resume button, and its parent
        // object is the panel that is shown or hidden.
        resumeButton = difficultyButtons[3];
        resumePanel = resumeButton.transform.parent.gameObject;
        resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<Text>();
    }

    void Start()
    {
        Tp.InitalizeScene("TIME", true, TextParser.TTSButtonKind.Visible);

        headlineText.text = Tp.GetTrainStartupHeadline(true);

        limitDurationToggle.gameObject.SetActive(true);

        paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);
        SceneFader.instance.ShowLoadingPanel(0);
        StartCoroutine(DataSaver.InitializeCurrentValues(() =>
        {
            // A positive stored duration means the limit is on. A zero or negative value turns the
            // toggle off.
            limitDurationToggle.isOn = DataSaver.current_TIME_Param.TrainDuration > 0;
            anticipationTickToggle.isOn = DataSaver.current_TIME_Param.WithAnticipationTick;
            verbalTimeFormsToggle.isOn = DataSaver.current_TIME_Param.WithVerbalTimeForms;

            // The slider counts steps of five minutes. For example, a stored -30 gives the toggle
            // off and the slider at 6, which keeps the magnitude for when the toggle is turned
            // back on.
            durationSlider.value = Mathf.Abs(DataSaver.current_TIME_Param.TrainDuration / 5);
            countdownDurationSlider.value = DataSaver.current_TIME_Param.TimeUntilCountdownEnds;
            // Setting a slider value does not refresh its label here, so the handlers are called
            // directly.
            OnCountdownDurationSliderChanged(countdownDurationSlider.value);

            OnLimitDurationToggleChange(limitDurationToggle.isOn);

            // Star counts are also shown in steps of five, using integer division. For example, 15
            // stars gives a slider value of 3.
            numStarsSlider.minValue = TIMEConst.MIN_STARS_PER_LEVEL / 5;
            numStarsSlider.maxValue = TIMEConst.MAX_STARS_PER_LEVEL / 5;
            numStarsSlider.value = DataSaver.current_TIME_Param.StarsPerLevel / 5;
            OnNumStarsSliderChanged(numStarsSlider.value);

            keyboardInput.SelectButton(difficultyButtons[DataSaver.difficulty >= 0 ? DataSaver.difficulty : 0]);

            resumePanel.SetActive(false);
            
        // The resume panel appears only after a previous session result or a screening
        // recommendation, and the resume button is then selected instead of the difficulty button.
        if (UserDataSaver.instance.lastSessionResult != null || UserDataSaver.instance.UseScreeningRecommendation())
        {
            resumePanel.gameObject.SetActive(true);
            if (UserDataSaver.instance.UseScreeningRecommendation())
                resumeButtonText.text = Tp.GetValueModuleGlobal("Screening Recommendation");
            else
                resumeButtonText.text = Tp.GetValueModuleGlobal("Resume");

            keyboardInput.SelectButton(resumeButton);
        }
            SceneFader.instance.HideLoadingPanel();
        }));
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);

        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
        // When the toggle is off, the slider is hidden and the label falls back to its plain text.
        limitDurationLabel.text = Tp.GetValue("Limit Duration Label");
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        limitDurationLabel.text = string.Format(Tp.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5));
    }

    private void LoadNextScene()
    {
        messagePanel.gameObject.SetActive(false);
        // Escape pressed while the gift-points message was open cancels the scene change and
        // returns focus to the current difficulty's button.
        if (ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(difficultyButtons[DataSaver.difficulty]);
            return;
        }
        string s = null;
        // Resume goes straight to training with the stored difficulty and level. A difficulty
        // choice goes to level selection first.
        if (skipSelectLevelScene)
            s = "TIMETrainingScene";
        else
        {
            var stars = DataSaver.GetPuzzleLevelStars(DataSaver.difficulty, 1);

            s = "TIMESelectLevelScene";
        }
        SceneFader.instance.LoadScene(s);
    }

    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;
        // Both flags are reset on every click, so only an Escape pressed after this point can
        // cancel the navigation.
        ESCpressed = false;

        int difficulty = -1;
        // The clicked button is found by matching the EventSystem's selected object. If none
        // matches, difficulty stays -1 and is stored as it is.
        for (int i = 0; i < difficultyButtons.Length; i++)
        {
            if (difficultyButtons[i].gameObject == EventSystem.current.currentSelectedGameObject)
            {
                difficulty = i;
                break;
            }
        }

        // Index 3 is the resume button, so the stored difficulty is kept.
        if (difficulty == 3)
        {
            skipSelectLevelScene = true;
        }
        else
        {
            DataSaver.difficulty = difficulty;
        }

        // copy from ui elements back to class
        HA_TIME_Param newParams = DataSaver.current_TIME_Param;
        int duration = Mathf.RoundToInt(durationSlider.value * 5);
        // A negative duration stores "no limit" but keeps the chosen minutes. For example, slider
        // 6 with the toggle off becomes -30.
        if (!(limitDurationToggle.isOn)) duration *= -1;

        // Each CloneAndChange call returns a new parameter object, so the chain must be reassigned
        // at every step.
        newParams = newParams.CloneAndChangeTrainDuration(duration);
        newParams = newParams.CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5));
        newParams = newParams.CloneAndChangeTimeUntilCountdownEnds(Mathf.RoundToInt(countdownDurationSlider.value));
        newParams = newParams.CloneAndChangeWithAnticipationTick(anticipationTickToggle.isOn);
        newParams = newParams.CloneAndChangeWithVerbalTimeForms(verbalTimeFormsToggle.isOn);

        DataSaver.UpdateCurrentParam(newParams);

        // if we have gift-points, show them
        if (DataSaver.showGiftPoints)
        {
            string txt = string.Format(Tp.GetValueModuleGlobal("GotGiftPoints"), DataSaver.GiftGamePoints);
            HeadAppButton.ButtonDescription[] butts = new HeadAppButton.ButtonDescription[]
            {
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
                HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked)
            };
            messagePanel.ShowMessage(txt, true, butts, 0f, 0, 0, TextAlignmentOptions.Center);
            // Clearing the flag means the gift message is shown only once. The message's check
            // button then calls OnMessagePanelButtonClicked, which continues to LoadNextScene.
            DataSaver.showGiftPoints = false;
        }
        else
        {
            LoadNextScene();
        }
    }

    public void OnNumStarsSliderChanged(float newValue)
    {
        int showValue = Mathf.RoundToInt(newValue * 5);
        numStarsLabel.text = string.Format(Tp.GetValue("Num Stars Label"), showValue);
    }

    public void OnCountdownDurationSliderChanged(float newValue)
    {
        // Unlike the other sliders, the countdown value is shown rounded but not scaled.
        int showValue = Mathf.RoundToInt(newValue);
        countdownDurationLabel.text = string.Format(Tp.GetValue("Countdown Duration Label"), showValue);
    }

    public void OnMessagePanelButtonClicked()
    {
        LoadNextScene();
    }

    // Update is called once per frame
    void Update()
    {
        // This only sets a flag, which LoadNextScene reads and clears.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
    }
}
