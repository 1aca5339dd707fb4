/*
 * Runs the ALER training start screen. It waits for ALERDataSaver to load the current parameters,
 * fills the sliders and toggles from them, and keeps the labels and the defaults button in step as
 * the user edits. A difficulty or resume click writes the edited values back as a new parameter
 * object and moves on to the next scene. Sliders hold each setting divided by its divider, so
 * every handler multiplies back before showing or storing a value. The max reaction time and min
 * adaptive reaction time sliders push each other so that min never exceeds max, and two flags stop
 * that mutual call from recursing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Events;
using static HeadAppButton;
using UnityEngine.EventSystems;

public class ALERStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;
    public GameObject defaultsButton;

    public Toggle limitDurationToggle;
    public Toggle maxReactiontimeToggle;
    public Toggle notificatonSoundToggle;

    public Text limitDurationLabel;
    public Text numStimLabel;
    public Text maxReactiontimeLabel;
    public Text interstimDistLabel;
    public Text minStimDistLabel;

    public Slider durationSlider;
    public Slider numStimSlider;
    public Slider maxReactiontimeSlider;
    public Slider interstimDistSlider;
    public Slider minReactionTimeAdaptiveSlider;

    public HeadappInputModule keyboardInput;
    public Button[] difficultyButtons;
    public RectTransform difficultyButtonsPanel;
    public Text headlineText;
    public TextMeshProUGUI resumeButtonText;

    private Button resumeButton;
    private GameObject resumeButtonParent;

    /// <summary>
    /// Re-entrancy guards for the two reaction time handlers. Each is set only while one handler
    /// calls the other, so the callee does not clamp back.
    /// </summary>
    private bool withinOnMaxReactiontimeValueChanged = false;
    private bool withinOnMinReactionTimeAdaptiveSliderValueChanged = false;
    /// <summary>
    /// Set only by the Resume button. It makes the next scene the training scene directly, skipping
    /// level selection.
    /// </summary>
    private bool skipSelectLevelScene = false;
    /// <summary>
    /// Set by Update when Escape is pressed and cleared by the next difficulty click or by the load
    /// coroutine. If it is set during that one-frame wait, the scene load is cancelled.
    /// </summary>
    private bool ESCpressed = false;

    /// <summary>
    /// Slider scale factors. A reaction time slider at 40 stands for 40 * 25 = 1000, and a stimulus
    /// slider at 4 stands for 20.
    /// </summary>
    private static int REACTIONTIME_DIVIDER = 25;
    private static int TRAINDURATION_DIVIDER = 5;
    private static int NUMSTIM_DIVIDER = 5;

    TextParser tp
    {
        get
        {
            return TextParser.Instance;
        }
    }

    void Awake()
    {
        // The fourth difficulty button is treated as the resume button. Its parent object is what
        // gets shown or hidden, and it is looked up here so it is ready before Start's callback
        // runs.
        this.resumeButton = this.difficultyButtons[3];
        this.resumeButtonParent = resumeButton.transform.parent.gameObject;
    }

    // Use this for initialization
    void Start()
    {

        tp.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        this.headlineText.text = tp.GetTrainStartupHeadline(true);
        this.headlineText.resizeTextForBestFit = true;

        this.limitDurationToggle.gameObject.SetActive(true);
        this.maxReactiontimeToggle.gameObject.SetActive(true);

        // Patients who may not change parameters get no settings panel. The button panel is moved
        // to x = 0 to take its place.
        if (!UserDataSaver.instance.choosenUser.patient.CanChangeParams)
        {
            paramsPanel.SetActive(false);
            Vector3 v = difficultyButtonsPanel.localPosition;
            v.x = 0;
            difficultyButtonsPanel.localPosition = v;
        }
        // The loading panel stays up until the callback below hides it.
        SceneFader.instance.ShowLoadingPanel(0f);

        // The callback runs once current values are loaded. Resume is offered only when there is a
        // last session result or a screening recommendation, and the screening label wins when
        // both apply.
        StartCoroutine(ALERDataSaver.instance.InitializeCurrentValues(delegate
        {
            resumeButtonParent.SetActive(false);
            if (UserDataSaver.instance.lastSessionResult != null || UserDataSaver.instance.UseScreeningRecommendation())
            {
                resumeButtonParent.SetActive(true);
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    this.resumeButtonText.text = tp.GetValueModuleGlobal("Screening Recommendation");
                }
                else
                {
                    this.resumeButtonText.text = tp.GetValueModuleGlobal("Resume");
                }
                keyboardInput.SelectButton(resumeButton);
            }
            SceneFader.instance.HideLoadingPanel();
            this.SetupObjects(ALERDataSaver.instance.current_ALER_Param);

            // Selection is made again after SetupObjects. If resume is hidden, the stored
            // difficulty is selected, and -1 (none yet) falls back to the first button.
            if (resumeButtonParent.activeInHierarchy)
            {
                keyboardInput.SelectButton(resumeButton);
            }
            else
            {
                int index = (ALERDataSaver.instance.difficulty != -1) ? ALERDataSaver.instance.difficulty : 0;
                keyboardInput.SelectButton(difficultyButtons[index]);
            }
        }));
    }

    /// <summary>
    /// For each setting, the slider range is set before the value so the value is not clamped by an
    /// old range. The handler is then called directly so the labels and defaults button refresh
    /// even if the value did not change.
    /// </summary>
    void SetupObjects(HA_ALER_Param aParam)
    {

        this.numStimSlider.minValue = HA_ALER_Param.NumStimPerTaskMIN / NUMSTIM_DIVIDER;
        this.numStimSlider.maxValue = HA_ALER_Param.NumStimPerTaskMAX / NUMSTIM_DIVIDER;
        this.numStimSlider.value = aParam.NumStimPerTask / NUMSTIM_DIVIDER;
        this.OnNumStimSliderChanged(this.numStimSlider.value);

        this.durationSlider.minValue = HA_ALER_Param.TrainDurationMIN / TRAINDURATION_DIVIDER;
        this.durationSlider.maxValue = HA_ALER_Param.TrainDurationMAX / TRAINDURATION_DIVIDER;
        // The sign of TrainDuration carries the on/off state: negative means no limit. So Abs goes
        // to the slider and the sign goes to the toggle; for example, -30 gives slider 6 with the
        // toggle off.
        this.durationSlider.value = Mathf.Abs(aParam.TrainDuration / TRAINDURATION_DIVIDER);
        this.limitDurationToggle.isOn = aParam.TrainDuration >= HA_ALER_Param.TrainDurationMIN;
        this.OnLimitDurationToggleChange(this.limitDurationToggle.isOn);

        this.maxReactiontimeSlider.minValue = HA_ALER_Param.MaxReactiontimeMIN / REACTIONTIME_DIVIDER;
        this.maxReactiontimeSlider.maxValue = HA_ALER_Param.MaxReactiontimeMAX / REACTIONTIME_DIVIDER;
        this.maxReactiontimeSlider.value = Mathf.Abs(aParam.MaxReactiontime / REACTIONTIME_DIVIDER);
        // This toggle means automatic, so it is on when the stored value is below the minimum,
        // negative values included.
        this.maxReactiontimeToggle.isOn = aParam.MaxReactiontime < HA_ALER_Param.MaxReactiontimeMIN;
        this.OnMaxReactiontimeToggleChange(this.maxReactiontimeToggle.isOn);

        this.interstimDistSlider.minValue = HA_ALER_Param.InterstimDistMIN / REACTIONTIME_DIVIDER;
        this.interstimDistSlider.maxValue = HA_ALER_Param.InterstimDistMAX / REACTIONTIME_DIVIDER;
        this.interstimDistSlider.value = aParam.InterstimDist / REACTIONTIME_DIVIDER;
        this.OnInterstimDistSliderValueChanged(this.interstimDistSlider.value);

        this.minReactionTimeAdaptiveSlider.minValue = HA_ALER_Param.MinReactionTimeAdaptiveMIN / REACTIONTIME_DIVIDER;
        this.minReactionTimeAdaptiveSlider.maxValue = HA_ALER_Param.MinReactionTimeAdaptiveMAX / REACTIONTIME_DIVIDER;
        this.minReactionTimeAdaptiveSlider.value = aParam.MinReactionTimeAdaptive / REACTIONTIME_DIVIDER;
        this.OnMinReactionTimeAdaptiveSliderValueChanged(this.minReactionTimeAdaptiveSlider.value);

        this.notificatonSoundToggle.isOn = aParam.UseNotificationSound;
        this.OnNotificatonSoundToggleChange(this.notificatonSoundToggle.isOn);
    }

    /// <summary>
    /// When on, shows the slider and labels it with the slider's minutes; when off, shows the
    /// no-limit text instead.
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        this.durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            this.OnDurationSliderValueChanged(this.durationSlider.value);
        }
        else
        {
            this.limitDurationLabel.text = tp.GetValue("Limit Duration Label");
        }
        this.SetupDefaultsButton();
    }

    public void OnNumStimSliderChanged(float newValue)
    {
        // Converts back to a stimulus count. For example, 4.0 * 5 rounds to 20.
        int num = Mathf.RoundToInt(newValue * NUMSTIM_DIVIDER);
        this.numStimLabel.text = string.Format(tp.GetValue("Num Stim Label"), num);
        this.SetupDefaultsButton();
    }

    /// <summary>
    /// The sense is inverted compared with the duration toggle: on means automatic, so the slider
    /// is hidden.
    /// </summary>
    public void OnMaxReactiontimeToggleChange(bool isOn)
    {
        this.maxReactiontimeSlider.gameObject.SetActive(!isOn);
        if (!isOn)
        {
            this.OnMaxReactiontimeValueChanged(this.maxReactiontimeSlider.value);
        }
        else
        {
            this.maxReactiontimeLabel.text = tp.GetValue("Max Reactiontime Automatic");
        }
        this.SetupDefaultsButton();
    }

    /// <summary>
    /// Only the defaults button depends on this toggle here.
    /// </summary>
    public void OnNotificatonSoundToggleChange(bool isOn)
    {
        this.SetupDefaultsButton();
    }

    public void OnDurationSliderValueChanged(float value)
    {
        this.limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * TRAINDURATION_DIVIDER));
        this.SetupDefaultsButton();
    }

    /// <summary>
    /// The label changes only in manual mode, but the clamping below runs even while the slider is
    /// hidden.
    /// </summary>
    public void OnMaxReactiontimeValueChanged(float value)
    {
        if (!this.maxReactiontimeToggle.isOn)
        {
            this.maxReactiontimeLabel.text = string.Format(tp.GetValue("Max Reactiontime Label"), Mathf.RoundToInt(value * REACTIONTIME_DIVIDER));
        }

        // If max drops below min, min is pulled down to match; for example, max 30 and min 32
        // leave both at 30. The flag stops the min handler from raising max again.
        if ((this.minReactionTimeAdaptiveSlider.value > this.maxReactiontimeSlider.value) && (!withinOnMinReactionTimeAdaptiveSliderValueChanged))
        {
            this.minReactionTimeAdaptiveSlider.value = this.maxReactiontimeSlider.value;
            withinOnMaxReactiontimeValueChanged = true;
            this.OnMinReactionTimeAdaptiveSliderValueChanged(this.minReactionTimeAdaptiveSlider.value);
            withinOnMaxReactiontimeValueChanged = false;
        }
        this.SetupDefaultsButton();
    }

    public void OnMinReactionTimeAdaptiveSliderValueChanged(float value)
    {
        this.minStimDistLabel.text = string.Format(tp.GetValue("Min Reac Time Adapive Label"), Mathf.RoundToInt(value * REACTIONTIME_DIVIDER));

        // Mirror of the max handler: raising min above max pushes max up to the same slider value.
        if ((this.maxReactiontimeSlider.value < this.minReactionTimeAdaptiveSlider.value) && (!withinOnMaxReactiontimeValueChanged))
        {
            this.maxReactiontimeSlider.value = this.minReactionTimeAdaptiveSlider.value;
            withinOnMinReactionTimeAdaptiveSliderValueChanged = true;
            this.OnMaxReactiontimeValueChanged(this.maxReactiontimeSlider.value);
            withinOnMinReactionTimeAdaptiveSliderValueChanged = false;
        }
        this.SetupDefaultsButton();
    }

    public void OnInterstimDistSliderValueChanged(float value)
    {
        this.interstimDistLabel.text = string.Format(tp.GetValue("Interstim Dist Label"), Mathf.RoundToInt(value * REACTIONTIME_DIVIDER));
        this.SetupDefaultsButton();
    }

    /// <summary>
    /// Hides any message, then waits one frame so an Escape press in that frame can be seen. On
    /// Escape it stays on this screen and reselects the stored difficulty button instead of loading
    /// a scene.
    /// </summary>
    IEnumerator LoadNextSceneWhenImgPoolIsReady()
    {
        messagePanel.gameObject.SetActive(false);

        yield return null;
        if ( ESCpressed )
        {
            ESCpressed = false;
            this.keyboardInput.SelectButton(difficultyButtons[ALERDataSaver.instance.difficulty]);
        }
        else
        {
            string nextSceneName;            
            // Resume goes straight to training. A finished level or a debug build leads to level
            // selection. Otherwise training starts at level 0.
            if ( skipSelectLevelScene )
            {
                nextSceneName = "ALERTrainingScene";
            }
            else if ( ALERDataSaver.instance.CurrentFinishedLevel >= 0 || Debug.isDebugBuild)
            {
                nextSceneName = "ALERSelectLevelScene";
            }
            else
            {
                ALERDataSaver.instance.level = 0;
                nextSceneName = "ALERTrainingScene";
            }             
            SceneFader.instance.LoadScene(nextSceneName);        
        }
    }

    /// <summary>
    /// The difficulty comes from the name of the currently selected object. A name not listed
    /// leaves the stored difficulty unchanged.
    /// </summary>
    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;
        ESCpressed = false;
        switch ( EventSystem.current.currentSelectedGameObject.name )
        {
            case "Easy Button":
                ALERDataSaver.instance.difficulty = 0;
            break;
            case "Medium Button":
                ALERDataSaver.instance.difficulty = 1;    
            break;
            case "Hard Button":
                ALERDataSaver.instance.difficulty = 2;        
            break;
            case "Resume Button":
                skipSelectLevelScene = true; 
            break;                         
        }

        // Slider values are scaled back and negated where the matching toggle means no limit. Here
        // that is duration off; below it is reaction time on.
        int trainDuration = Mathf.RoundToInt( this.durationSlider.value * TRAINDURATION_DIVIDER );
        if ( ! this.limitDurationToggle.isOn )
        {
            trainDuration *= -1;  // negative values mean no duration limit
        }

        // Each CloneAndChange call returns a new object, so the calls are chained and only the
        // final result is stored.
        HA_ALER_Param newParams = ALERDataSaver.instance.current_ALER_Param.CloneAndChangeTrainDuration(trainDuration);
        newParams = newParams.CloneAndChangeNumStimPerTask(Mathf.RoundToInt(this.numStimSlider.value * NUMSTIM_DIVIDER));

        int maxReactiontime = Mathf.RoundToInt(this.maxReactiontimeSlider.value * REACTIONTIME_DIVIDER);
        if (maxReactiontimeToggle.isOn) 
        {
            maxReactiontime *= -1;  // negative values mean no reaction time limit
        }

        newParams = newParams.CloneAndChangeReactionParams(maxReactiontime, 
            Mathf.RoundToInt(this.interstimDistSlider.value * REACTIONTIME_DIVIDER),
            Mathf.RoundToInt(this.minReactionTimeAdaptiveSlider.value * REACTIONTIME_DIVIDER));

        newParams = newParams.CloneAndChangeUseNotificationSound(this.notificatonSoundToggle.isOn);

        // Parameters are saved before either branch, so they persist even when the gift message
        // delays the scene load.
        ALERDataSaver.instance.UpdateCurrentParam(newParams);
               
        // Pending gift points are shown once, with a single check button whose callback continues
        // the load. The flag is cleared so later clicks skip the message.
        if (ALERDataSaver.instance.showGiftPoints) 
        {            
            string msg = String.Format(tp.GetValueModuleGlobal("GotGiftPoints"), ALERDataSaver.instance.GiftGamePoints);

            HeadAppButton.ButtonDescription[] buttons = {
                new HeadAppButton.ButtonDescription(
                    buttonImage: GlobalConst.CHECK_ICON,
                    buttonText: null,
                    coolDownTime: 20,
		    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
                    branding: HeadAppButton.ButtonDescription.Branding.Branded,
                    onClickCallback: OnMessagePanelButtonClicked
                )
            };

            this.messagePanel.ShowMessage(
                msg, 
                true, 
                buttons, 
                0f, 
                0, 
                0, 
                TMPro.TextAlignmentOptions.Center
            );

            ALERDataSaver.instance.showGiftPoints = false; 
        }
        else 
        {
            StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
        }
    }

    public void OnMessagePanelButtonClicked()
    {
        StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
    }

    // Update is called once per frame
    void Update()
    {
        // Only records the press; the load coroutine reads it after its one-frame wait.
        if (Input.GetKeyDown(KeyCode.Escape))  // Android back button
        {
            ESCpressed = true;
        }
    }
    /// <summary>
    /// The defaults button is hidden only when every setting is at its default. That means the
    /// default stimulus count, no duration limit, automatic reaction time, default interstimulus
    /// and min adaptive values, and notification sound off. The duration and max reaction time
    /// slider positions are not compared, since their toggles hide them at default.
    /// </summary>
    private void SetupDefaultsButton()
    {
        bool isDefaultParam = true;

        if ( this.numStimSlider.value != HA_ALER_Param.NumStimPerTaskDEFAULT / NUMSTIM_DIVIDER )
        {
            isDefaultParam = false;
        }
        else
        if ( this.limitDurationToggle.isOn )
        {
            isDefaultParam = false;
        }
        else  if ( !this.maxReactiontimeToggle.isOn )
        {
            isDefaultParam = false;
        }
        else if ( this.interstimDistSlider.value != HA_ALER_Param.InterstimDistDEFAULT / REACTIONTIME_DIVIDER )
        {
            isDefaultParam = false;
        }        
        else if ( this.minReactionTimeAdaptiveSlider.value != HA_ALER_Param.MinReactionTimeAdaptiveDEFAULT / REACTIONTIME_DIVIDER )
        {
            isDefaultParam = false;
        }              
        else if ( this.notificatonSoundToggle.isOn == true )
        {
            isDefaultParam = false;    
        }

        this.defaultsButton.SetActive(!isDefaultParam);
    }

    /// <summary>
    /// Defaults come from the chosen patient and are applied through SetupObjects, which also
    /// refreshes the labels and this button. Nothing is saved until a difficulty button is clicked.
    /// </summary>
    public void OnDefaultsButtonClicked()
    {
        HA_ALER_Param defaultParam = new HA_ALER_Param( UserDataSaver.instance.choosenUser.patient);
        SetupObjects(defaultParam);
    }
}
