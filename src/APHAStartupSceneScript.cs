/*
 * Builds a training module's startup screen. It creates one button per exercise group, plus an
 * optional resume or screening-recommendation button, and a panel of controls for tasks per
 * exercise, a training-duration limit and showing images. Start hides everything behind a loading
 * panel until APHADataSaver's coroutine has loaded the current values, then builds the buttons and
 * fills the controls. Every control handler refreshes whether the defaults button is shown. A
 * group click stores a new parameter set in APHADataSaver, may first show a gift-points message,
 * and then picks the next scene; an Escape press after the click cancels the scene load.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using HAExtensionMethods;

public class APHAStartupSceneScript : MonoBehaviour
{
    [Header("Unity Inspector"), SerializeField]
    public TMPMessagePanel messagePanel = null;
    [SerializeField]
    public GameObject paramsPanel = null;
    [SerializeField]
    public GameObject defaultsButton = null;
    [SerializeField]
    public Toggle limitDurationToggle = null;
    [SerializeField]
    public Toggle showImagesToggle = null;
    [SerializeField]
    public Text limitDurationLabel = null;
    [SerializeField]
    public Text numTasksLabel = null;
    [SerializeField]
    public Slider durationSlider = null;
    [SerializeField]
    public Slider numTasksSlider = null;

    [SerializeField] public HeadappInputModule keyboardInput = null;
    [SerializeField] public RectTransform groupButtonsPanel = null;
    [SerializeField] public Text headlineText = null;
    [SerializeField] public Image iconImage = null;

    /// <summary>
    /// Group buttons in group order, with the resume button appended last, so an index into this
    /// list equals the group number.
    /// </summary>
    List<Button> groupButtons = new List<Button>();

    /// <summary>
    /// Set only by the resume button, which goes straight to training without level selection.
    /// </summary>
    bool skipSelectLevelScene = false;

    bool ESCpressed = false;

    /// <summary>
    /// Sliders work in steps of the divider, so a slider value of 6 stands for 30 minutes or 30
    /// tasks.
    /// </summary>
    static int TRAINDURATION_DIVIDER = 5;
    static int NUMTASKS_DIVIDER = 5;

    TextParser tp { get { return TextParser.Instance; } }

    // Start is called before the first frame update
    void Start()
    {
        tp.InitalizeScene("APHA", true, TextParser.TTSButtonKind.Visible);

        // Copies the module chosen in the user data so the later lookups by module number refer to
        // it.
        APHADataSaver.instance.currentModule = UserDataSaver.instance.currentTrainModule;

        headlineText.text = tp.GetTrainStartupHeadline(true);
        headlineText.resizeTextForBestFit = true;

        limitDurationToggle.gameObject.SetActive(true);

        // The controls are shown only if the chosen patient may change parameters; they are filled
        // either way.
        paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);

        // Clears any children already in the panel so the list and the panel start out matching.
        foreach (RectTransform child in groupButtonsPanel.transform)   {
            Destroy(child.gameObject);
        }
        groupButtons.Clear();

        SceneFader.instance.ShowLoadingPanel(0f);
        // The callback runs only after the current module, group and parameters are loaded,
        // because buttons and controls depend on them.
        StartCoroutine(APHADataSaver.instance.InitializeCurrentValues(() => 
        {
            SceneFader.instance.HideLoadingPanel();

            SetupGroupButtons();
            SetupObjects(APHADataSaver.instance.current_APHA_Param);
            
            try {
                // A negative stored group falls back to the first button; an index past the end is
                // caught and only logged.
                int bidx = (APHADataSaver.instance.currentGroup < 0) ? 0 : APHADataSaver.instance.currentGroup;
                keyboardInput.SelectButton(groupButtons[bidx]);
            } catch (System.Exception e)    {
                Debug.Log(string.Format(e.Message + "\n" + "APHADataSaver.instance.currentGroup out of range {0} [0 ... {1}]", APHADataSaver.instance.currentGroup, groupButtons.Count));
            }
        }
        ));
    }

    private void SetupGroupButtons()
    {
        bool hasResumeGroup = UserDataSaver.instance.UseScreeningRecommendation();
        // A resume entry exists if there is a last session result or a screening recommendation,
        // and the recommendation decides its label.
        bool createResumeButton = UserDataSaver.instance.lastSessionResult != null 
                                || hasResumeGroup;

        // Forces a layout pass so the panel's rect size read below is current.
        Canvas.ForceUpdateCanvases();
        VerticalLayoutGroup vlg = groupButtonsPanel.gameObject.GetComponent<VerticalLayoutGroup>();
        Vector2 addDim = new Vector2(groupButtonsPanel.rect.width, groupButtonsPanel.rect.height);
        addDim -= new Vector2(vlg.padding.left + vlg.padding.right, vlg.padding.top + vlg.padding.bottom);
        int numButtons = APHAConst.NUM_GROUPS_PER_MODULE[APHADataSaver.instance.currentModuleNo];
        int numEntries = numButtons;
        if (createResumeButton) {
            numEntries++;
        }
        // Example: 500 units of usable height, spacing 10, 4 groups and a resume entry give (500 -
        // 3*10) / 5 = 94 per button.
        float height = (addDim.y - (numButtons - 1) * vlg.spacing) / numEntries;

        string moduleName = UserDataSaver.instance.currentTrainModule.ToString();
        string iconResourceName = moduleName + "_IconBW";
        iconImage.sprite = HA_UI_Helpers.GetResourceSprite(iconResourceName, "Sprites/Main/Elements/EvnoRioModuleIconsBW");
        // One display name per group, separated by ';', read in group order from the text entry
        // named after the module.
        string[] members = tp.GetValue(moduleName + "Members", -1).Split(';');
        for (int i = 0; i < numButtons; i++)   { 

            // create a rectTransform only for size purposes
            RectTransform rt = HA_UI_Helpers.CreateRectTransform(groupButtonsPanel.gameObject, "Panel" + i, Vector2.zero, new Vector2(addDim.x, height));
            // A per-iteration copy, because the lambda would otherwise capture the shared loop
            // variable and every button would report the final value of i.
            int k = i;
            string memberName = members[k];
            HeadAppButton.ButtonDescription bd= new HeadAppButton.ButtonDescription(0, memberName, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGroupButtonClicked(k));
            HeadAppButton hab = HA_UI_Helpers.CreateHeadAppButton(rt.gameObject, "Group" + i, bd, Vector2.zero, new Vector2(addDim.x, height));
            groupButtons.Add(hab);
            hab.MaxButtonTextFontSize = 26f;

            Vector2 position = Vector2.zero;
            // The icon is a square 10 units smaller than the button height.
            Vector2 imgDim = new Vector2(height - 10, height - 10);

            RectTransform imgPanelRect = HA_UI_Helpers.CreateRectTransform(hab.gameObject, "ImagePanel" + i, Vector2.zero, imgDim);
            // The panel starts at zero size and gets its width from the button's layout through
            // flexibleWidth.
            imgPanelRect.SetSize(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
            var imgPanelLayout = imgPanelRect.gameObject.AddComponent<LayoutElement>();
            imgPanelLayout.flexibleWidth = 1f;
            
            string iconName = APHAConst.APHAIconName[APHADataSaver.instance.currentModuleNo][i];
            Image img = HA_UI_Helpers.CreateImage(imgPanelRect.gameObject, "Icon" + i, APHAConst.GetIconSprite(iconName), position, imgDim, Color.white);
            img.gameObject.GetComponent<RectTransform>().FitParent();
        }

        if (createResumeButton)   {
            // create rectangle, that will hold the button at position 0
            RectTransform rt = HA_UI_Helpers.CreateRectTransform(groupButtonsPanel.gameObject, "Resume Button Panel", Vector2.zero, new Vector2(addDim.x, height));
            // This is a text key; it is localized on the next line.
            string buttonText = hasResumeGroup ? "Screening Recommendation" : "Resume";
            buttonText = tp.GetValueModuleGlobal(buttonText);
            // Group number -1 marks the resume choice in OnGroupButtonClicked.
            HeadAppButton.ButtonDescription bd= new HeadAppButton.ButtonDescription(0, buttonText, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGroupButtonClicked(-1));
            HeadAppButton hab = HA_UI_Helpers.CreateHeadAppButton(rt.gameObject, "Resume Button", bd, Vector2.zero, new Vector2(addDim.x, height));
            groupButtons.Add(hab);
            hab.MaxButtonTextFontSize = 26f;

            // Add Icon. Note the rectangle, that will hold the icon
            Vector2 iconPosition = Vector2.zero;
            Vector2 iconImgDim = new Vector2(height - 10, height - 10);

            // because of the Layout System we can set a rectangle exact by setting a panel to the same size
            RectTransform iconImgPanelRect = HA_UI_Helpers.CreateRectTransform(hab.gameObject, "Resume Button Image Panel", Vector2.zero, iconImgDim);
            iconImgPanelRect.SetSize(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
            var iconPanelLayout = iconImgPanelRect.gameObject.AddComponent<LayoutElement>();
            iconPanelLayout.flexibleWidth = 1f;
            
            Image iconImg = HA_UI_Helpers.CreateImage(iconImgPanelRect.gameObject, "Resume Button Image", APHAConst.GetIconSprite("APHA_Resume_Button"), iconPosition, iconImgDim, Color.white);
            iconImg.gameObject.GetComponent<RectTransform>().FitParent();

            // Shown at the top, while it stays last in groupButtons.
            rt.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Sets slider ranges and values in divider steps, then calls each handler so labels and the
    /// defaults button match. Integer division truncates, so 23 tasks becomes slider value 4.
    /// </summary>
    private void SetupObjects(HA_APHA_Param aParam)   {

        // Setup num tasks per exercise
        numTasksSlider.minValue = HA_APHA_Param.NumTasksPerExerciseMIN / NUMTASKS_DIVIDER;
        numTasksSlider.maxValue = HA_APHA_Param.NumTasksPerExerciseMAX / NUMTASKS_DIVIDER;
        numTasksSlider.value = aParam.NumTasksPerExercise / NUMTASKS_DIVIDER;
        OnNumTasksSliderChanged(numTasksSlider.value);

        // Setup training duration
        durationSlider.minValue = HA_APHA_Param.TrainDurationMIN / TRAINDURATION_DIVIDER;
        durationSlider.maxValue = HA_APHA_Param.TrainDurationMAX / TRAINDURATION_DIVIDER;
        // A negative duration means no limit but keeps the last amount, so Abs restores the
        // slider: -30 gives 6 with the toggle off.
        durationSlider.value = Mathf.Abs(aParam.TrainDuration / TRAINDURATION_DIVIDER);
        limitDurationToggle.isOn = (aParam.TrainDuration >= HA_APHA_Param.TrainDurationMIN);
        OnLimitDurationToggleChange(limitDurationToggle.isOn);

        // Setup ShowImages toggle
        showImagesToggle.isOn = aParam.ShowImages;
        OnShowImagesToggleChange(showImagesToggle.isOn);
    }

    /// <summary>
    /// The slider is hidden while the limit is off, and the label then shows the no-limit text
    /// instead of minutes.
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn) {
            OnDurationSliderValueChanged(durationSlider.value);
        } else {
            limitDurationLabel.text = tp.GetValue("Limit Duration Label");
        }
        SetupDefaultsButton();
    }

    public void OnShowImagesToggleChange(bool isOn)
    {
        SetupDefaultsButton();
    }

    public void OnNumTasksSliderChanged(float newValue)
    {
        // Converts slider steps back to a count, e.g. 4 * 5 = 20 tasks.
        int numTasks = (Mathf.RoundToInt(newValue * NUMTASKS_DIVIDER));
        numTasksLabel.text = string.Format(tp.GetValue("Num Tasks Label"), numTasks);
        SetupDefaultsButton();
    }

    public void OnNotificatonSoundToggleChange(bool isOn)
    {
        SetupDefaultsButton();
    }

    public void OnDurationSliderValueChanged(float value)
    {
        limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * TRAINDURATION_DIVIDER));
        SetupDefaultsButton();
    }

    /// <summary>
    /// Hides the message panel and waits one frame so an Escape press can still be seen by Update
    /// before the scene is chosen.
    /// </summary>
    private IEnumerator LoadNextScene()
    {
        messagePanel.gameObject.SetActive(false);

        yield return null;

        if (ESCpressed) {
            ESCpressed = false;
            // Cancels the load and puts keyboard focus back on the stored group's button.
            keyboardInput.SelectButton(groupButtons[APHADataSaver.instance.currentGroup]);
            yield break;
        }

        string nextScene;
        if (skipSelectLevelScene)  {
            nextScene = "APHATrainingScene";
        } else if (APHAConst.APHATasks[APHADataSaver.instance.currentModuleNo][APHADataSaver.instance.currentGroup].Length > 1)  {
            nextScene = "APHASelectLevelScene";
        } else {
            APHADataSaver.instance.currentExercise = 0;
            nextScene = "APHATrainingScene";
        }

        SceneFader.instance.LoadScene(nextScene);
    }

    /// <summary>
    /// A group number of -1 keeps the stored group and skips level selection; any other value
    /// stores the group and shows level selection if there is one.
    /// </summary>
    public void OnGroupButtonClicked(int groupNo)   {
        ESCpressed = false;
        skipSelectLevelScene = true;
        if (groupNo > -1) {
            APHADataSaver.instance.currentGroup = groupNo;
            skipSelectLevelScene = false;
        }

        int duration = Mathf.RoundToInt(durationSlider.value * TRAINDURATION_DIVIDER);
        if (!limitDurationToggle.isOn)  {
            // The sign marks the limit as off while keeping the amount, e.g. slider 6 with the
            // toggle off stores -30.
            duration *= -1;
        }

        // Each change produces a new parameter object; only the last one is saved.
        HA_APHA_Param newParam = APHADataSaver.instance.current_APHA_Param.CloneAndChangeTrainDuration(duration);

        newParam = newParam.CloneAndChangeNumTasksPerExercise(Mathf.RoundToInt(numTasksSlider.value * NUMTASKS_DIVIDER));
        newParam = newParam.CloneAndChangeShowImages(showImagesToggle.isOn);
        APHADataSaver.instance.UpdateCurrentParam(newParam);

        // Gift points are shown once, and the flag is cleared. The scene then loads only from the
        // message button.
        if (APHADataSaver.instance.showGiftPoints) {
            string message = string.Format(tp.GetValueModuleGlobal("GotGiftPoints"), APHADataSaver.instance.GiftGamePoints);
            HeadAppButton.ButtonDescription[] buttonChoice = { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked) };
            messagePanel.ShowMessage(message, true, buttonChoice, 0f, 0, 0, TextAlignmentOptions.Center);
            APHADataSaver.instance.showGiftPoints = false;
        } else {
            StartCoroutine(LoadNextScene());
        }
    }

    public void OnMessagePanelButtonClicked()
    {
        StartCoroutine(LoadNextScene());
    }

    /// <summary>
    /// Only records the key press; LoadNextScene acts on it.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            ESCpressed = true;
        }
    }

    /// <summary>
    /// The controls count as defaults when the tasks slider is at the default step, the duration
    /// limit is off, and images match the default. The button is shown only when any of these
    /// differ.
    /// </summary>
    private void SetupDefaultsButton()
    {
        bool isDefaults = true;
        if (numTasksSlider.value != HA_APHA_Param.NumTasksPerExerciseDEFAULT / NUMTASKS_DIVIDER)  {
            isDefaults = false;
        } else if (limitDurationToggle.isOn) {
            isDefaults = false;
        } else if (showImagesToggle.isOn != HA_APHA_Param.ShowImagesDEFAULT)   {
            isDefaults = false;
        }

        defaultsButton.SetActive(!isDefaults);
    }

    /// <summary>
    /// Resets only the controls from the patient's default parameters; nothing is saved until a
    /// group button is clicked.
    /// </summary>
    public void OnDefaultsButtonClicked()   {
        HA_APHA_Param defaultParam = new HA_APHA_Param(UserDataSaver.instance.choosenUser.patient);
        SetupObjects(defaultParam);
    }

    public void OnHelpButtonClicked()   {
        // The help link is looked up per module from a text entry.
        GlobalConst.OpenInNewTab(tp.GetValue("HelpButtonLink" + APHADataSaver.instance.currentModule.ToString()));
    }

}
