/*
 * Builds the start screen for the EYEW training module, where the user sets duration limit, sound
 * and "don't know" options and then picks a difficulty or resumes. Start shows a loading panel and
 * waits for EYEWDataSaver to load the current parameters before filling the controls from them.
 * Each control handler stores a changed clone of CurrentParam through UpdateCurrentParam and then
 * redraws the affected widgets from the stored value. A difficulty click shows an instruction
 * panel, and closing it either loads a random environment or, if Escape was pressed meanwhile,
 * moves keyboard focus back to the difficulty buttons.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EYEWStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;
    public GameObject soundButton;
    public Text limitDurationLabel;
    public Toggle soundToggle;
    public Image soundButtonImage;
    public Slider durationSlider;
    public Toggle limitDurationToggle;
    public Toggle allowDontKnowToggle;
    public Sprite[] soundButtonSprites;
    public HeadappInputModule keyboardInput;

    private TextParser tp => TextParser.Instance;

    public Button[] difficultyButtons;
    [SerializeField] private RectTransform difficultyButtonsPanel;
    public Text headlineText;
    public Image moduleIconImage;

    private Button resumeButton;
    private Text resumeButtonText;

    private bool ESCpressed = false;

    private void Awake()
    {
        // The fourth difficulty button is taken as the resume button, so difficultyButtons needs
        // at least four entries, and that button needs a child named "Resume Button Text".
        resumeButton = difficultyButtons[3];
        resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<Text>();
    }

    void Start()
    {
        moduleIconImage.color = HABranding.mainColor;

        tp.InitalizeScene("HeadApp");
        headlineText.text = tp.GetTrainStartupHeadline(true);
        headlineText.resizeTextForBestFit = true;

        limitDurationToggle.gameObject.SetActive(true);

        // Patients who may not change parameters get neither the parameter panel nor the sound
        // button.
        if (!UserDataSaver.instance.choosenUser.patient.CanChangeParams)
        {
            paramsPanel.SetActive(false);
            soundButton.SetActive(false);
        }

        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

        SceneFader.instance.ShowLoadingPanel();
        // Controls are filled only in this callback, after the current parameters have loaded; the
        // loading panel stays up until then.
        StartCoroutine(EYEWDataSaver.instance.InitializeCurrentValues(() =>
        {
            limitDurationToggle.isOn = EYEWDataSaver.instance.CurrentParam.TrainDuration > 0;
            allowDontKnowToggle.isOn = EYEWDataSaver.instance.CurrentParam.AllowDontKnow;
            SetupDurationSlider();
            SetupSoundButton();

            resumeButton.gameObject.SetActive(false);
            // The resume button stays hidden unless there is a last session result or a screening
            // recommendation applies. When both hold, the screening recommendation label wins.
            if (UserDataSaver.instance.lastSessionResult != null || UserDataSaver.instance.UseScreeningRecommendation())
            {
                resumeButton.gameObject.SetActive(true);

                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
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
    }

    private void SetupDurationSlider()
    {
        // TrainDuration holds both settings: its sign says whether the limit is on and its size is
        // the scene count.
        int difficulty = EYEWDataSaver.instance.CurrentParam.TrainDuration;
        if(difficulty > 0)
        {
            durationSlider.gameObject.SetActive(true);
            durationSlider.minValue = 2f;
            durationSlider.maxValue = 8f;
            // Integer division maps the scene count to slider steps, e.g. 10 scenes gives 5. The
            // slider's 2 to 8 range then clamps the value, so 20 scenes would show as 8.
            durationSlider.value = difficulty / 2;
            limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Scenes"), difficulty);
        }
        else
        {
            durationSlider.gameObject.SetActive(false);
            limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Label"), difficulty);
        }
    }

    private void SetupSoundButton()
    {
        if (EYEWDataSaver.instance.CurrentParam.WithSound)
        {
            soundToggle.isOn = true;
            // Sprite 0 stands for sound on and sprite 1 for sound off.
            soundButtonImage.sprite = soundButtonSprites[0];
        }
        else
        {
            soundToggle.isOn = false;
            soundButtonImage.sprite = soundButtonSprites[1];
        }
    }

    public void OnDifficultyButtonClicked()
    {
        // The difficulty comes from the name of the selected object. "Resume Button" and any other
        // name keep the difficulty already stored.
        switch (EventSystem.current.currentSelectedGameObject.name)
        {
            case "Easy Button":
                EYEWDataSaver.instance.difficulty = 0;
                break;
            case "Medium Button":
                EYEWDataSaver.instance.difficulty = 1;
                break;
            case "Hard Button":
                EYEWDataSaver.instance.difficulty = 2;
                break;
            case "Resume Button":
                break;
        }

        ShowStartInstruction();
    }

    void ShowStartInstruction()
    {
        // Resetting the flag here means only an Escape pressed while this panel is open keeps the
        // scene from loading.
        ESCpressed = false;
        string message = "";

        if (EYEWDataSaver.instance.showGiftPoints)
        {
            message = string.Format(tp.GetValueModuleGlobal("GotGiftPoints") + "\n\n", EYEWDataSaver.instance.GiftGamePoints);
            // The flag is cleared so the gift points message is shown only once.
            EYEWDataSaver.instance.showGiftPoints = false;
        }

        if (EYEWDataSaver.instance.CurrentParam.AllowDontKnow)
        {
            message += tp.GetValue("Instruction DontKnow") + "\n";
        }
        else
        {
            message += tp.GetValue("Instruction General") + "\n";
        }

        HeadAppButton.ButtonDescription[] buttons = new HeadAppButton.ButtonDescription[]{
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, CloseInstructionPanel)
        };
        messagePanel.ShowMessage(message, true, buttons, 0, 0, 0, TextAlignmentOptions.Center);

    }

    void CloseInstructionPanel()
    {
        messagePanel.gameObject.SetActive(false);
        // If Escape has been pressed since the instruction panel was shown, closing it returns
        // focus to the chosen difficulty button instead of loading a scene.
        if (!ESCpressed)
        {
            EYEWDataSaver.instance.LoadRandomEnvironment(EYEWDataSaver.instance.difficulty, false);
        }
        else
        {
            keyboardInput.SelectButton(difficultyButtons[EYEWDataSaver.instance.difficulty]);
        }
    }

    public void DurationSliderChanged(float newDuration)
    {
        // Slider steps become a scene count, e.g. 3.4 rounds to 3 and gives 6 scenes, so the
        // slider range allows 4 to 16.
        int nDuration = (Mathf.RoundToInt(newDuration)*2);
        Debug.Log($"Slider sets difficulty to {nDuration}");
        EYEWDataSaver.instance.UpdateCurrentParam(EYEWDataSaver.instance.CurrentParam.CloneAndChangeTrainDuration(nDuration));
        SetupDurationSlider();
    }

    public void LimitDurationToggleChanged(bool isOn)
    {
        // Turning the limit off negates the count instead of zeroing it, so turning it back on
        // restores the same value, e.g. 6 becomes -6 and then 6 again. A stored 0 stays 0, and the
        // slider stays hidden.
        int newDifficulty = Math.Abs(EYEWDataSaver.instance.CurrentParam.TrainDuration);
        if (!isOn)
        {
            newDifficulty = newDifficulty*-1;
        }
        EYEWDataSaver.instance.UpdateCurrentParam(EYEWDataSaver.instance.CurrentParam.CloneAndChangeTrainDuration(newDifficulty));
        SetupDurationSlider();
    }

    public void AllowDontKnowToggleChanged(bool isOn)
    {
        EYEWDataSaver.instance.UpdateCurrentParam(EYEWDataSaver.instance.CurrentParam.CloneAndChangeAllowDontKnow(isOn));
    }

    public void OnSoundButtonClicked()
    {
        // The sound button flips the stored value, while the toggle handler below sets it
        // directly. Both then redraw the button sprite.
        bool value = !EYEWDataSaver.instance.CurrentParam.WithSound;
        EYEWDataSaver.instance.UpdateCurrentParam(EYEWDataSaver.instance.CurrentParam.CloneAndChangeWithSound(value));
        SetupSoundButton();
    }

    public void OnSoundToggleChanged(bool isOn)
    {
        EYEWDataSaver.instance.UpdateCurrentParam(EYEWDataSaver.instance.CurrentParam.CloneAndChangeWithSound(isOn));
        SetupSoundButton();
    }

    void Update()
    {
        // Escape is recorded on any frame. Only CloseInstructionPanel reads the flag, and
        // ShowStartInstruction clears it.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
    }

}
