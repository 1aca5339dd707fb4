/*
 * Builds the VIPL level-selection screen once VIPLDataSaver.InitializeCurrentValues calls back. It
 * creates one button per level, locks levels whose finished-level value is negative, and restores
 * the duration controls from the current parameter. Clicking an unlocked level stores the level
 * and a parameter with the chosen duration in VIPLDataSaver, then loads the training scene,
 * sometimes after a gift-points dialog. Clicking a locked level shakes it and bounces the highest
 * unlocked one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VIPLSelectLevelSceneScript : MonoBehaviour
{
    public Button levelSelectButtonPrefab;
    public RectTransform levelSelectButtonsPanel;
    public HeadappInputModule keyboardInput;
    public Toggle durationToggle;
    public TextMeshProUGUI durationToggleLabel;
    public Slider durationSlider;

    public TextMeshProUGUI trainnameText;
    public TextMeshProUGUI shortnameText;
    public TextMeshProUGUI patnameText;

    public GameObject paramsPanel;
    Color EXFU_COLOR = GlobalConst.HACOLOR_PURPLE;

    private TextParser TP { get { return TextParser.Instance; } }
    private VIPLDataSaver DS { get { return VIPLDataSaver.instance; } }

    public GameObject centerPanelShadow;
    public InstructionPanelScript instructionPanel;

    GridLayoutGroup levelSelectButtonsPanelGLG;

    List<Button> levelButtons;
    List<GameObject> padLocks;
    List<GameObject> levelTexts;

    int btnToPreselectIdx;



    void Start()
    {
        TP.InitalizeScene("VIPL");
        TP.GetTrainStartupHeadlines(out string trainHeadline, out string modeHeadline, out string patientNameHeadline);
        trainnameText.text = trainHeadline;
        shortnameText.text = modeHeadline;
        shortnameText.color = HABranding.mainColor;
        patnameText.text = patientNameHeadline;

        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

        // Patients who cannot change parameters see neither the parameter panel nor the duration
        // controls, yet the restored duration is still applied on click.
        paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);
        durationToggle.transform.parent.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);
        durationSlider.transform.parent.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams);

        // Removes buttons already in the panel, so LoadButtons starts from an empty grid.
        foreach (Transform child in levelSelectButtonsPanel)
        {
            Destroy(child.gameObject);
        }
        levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

        SceneFader.instance.ShowLoadingPanel(0.0f);
        // The loading panel stays up until the data saver calls back, because the buttons and
        // duration controls read its finishedLevel and current_VIPL_Param.
        StartCoroutine(VIPLDataSaver.instance.InitializeCurrentValues(() =>
        {
            LoadButtons();
            durationToggle.isOn = DS.current_VIPL_Param.TrainDuration > 0;
            // The slider counts 5-minute steps: 20 gives 4, and an unlimited -20 also gives 4
            // because the toggle holds the sign. Integer division drops remainders, so 23 shows as
            // 4, that is 20 minutes.
            durationSlider.value = Mathf.Abs(DS.current_VIPL_Param.TrainDuration / 5);
            // Called directly, so that slider visibility and label match the restored toggle
            // state.
            OnLimitDurationToggleChange(durationToggle.isOn);

            SceneFader.instance.HideLoadingPanel();

            // With a screening recommendation and no training started yet, training begins at the
            // stored level without a click.
            if (UserDataSaver.instance.UseScreeningRecommendation() && (VIPLDataSaver.instance.FirstStartTime == DateTime.MinValue))
            {
                StartCoroutine(StartTrainingImmediately());
            }
        }));
    }

    IEnumerator StartTrainingImmediately()
    {
        // Waits one frame, then acts as though the stored level's button were clicked.
        yield return null;
        OnLevelButtonClicked(VIPLDataSaver.instance.level);
    }

    void LoadButtons ()
    {
        levelButtons = new List<Button>();
        padLocks = new List<GameObject>();
        levelTexts = new List<GameObject>();
        btnToPreselectIdx = -1;

        for (int i = 0; i < VIPLConst.NUM_RESULT_LEVELS; i++)
        {
            Button b = Instantiate<Button>(levelSelectButtonPrefab);
            b.transform.SetParent(levelSelectButtonsPanel, false);
            b.onClick.RemoveAllListeners();
            int buttonIdx = i;
            b.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));
            levelButtons.Add(b);

            TextMeshProUGUI tmpro = b.GetComponentInChildren<TextMeshProUGUI>();
            tmpro.text = (i + 1).ToString();
            levelTexts.Add(tmpro.gameObject);

            TextMeshProUGUI padlock = b.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
            padlock.color = HABranding.mainColor;
            padLocks.Add(padlock.gameObject);

            int levelValue = VIPLDataSaver.instance.finishedLevel[i];
            // Therapists allowed to start any difficulty get every level unlocked, and level 1 is
            // always open.
            if(UserDataSaver.instance.TherapistCanStartAllDifficulties) { levelValue = Mathf.Max(levelValue, 0); }
            if ((i == 0) && (levelValue < 0)) { levelValue = 0; }

            levelTexts[i].SetActive(levelValue >= 0);
            padLocks[i].SetActive(levelValue < 0);

            // Overwritten for each unlocked level, so the highest unlocked index wins. Index 0 is
            // always unlocked, so it never stays -1 when levels exist.
            if (levelValue >= 0)
            {
                btnToPreselectIdx = i;
            }
        }

        keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
    }

    void OnLevelButtonClicked (int buttonIdx)
    {
        // Debug builds let locked levels start.
        if((padLocks[buttonIdx].activeInHierarchy) && (!Debug.isDebugBuild))  //ignore for debug mode
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
        }
        else
        {
            VIPLDataSaver.instance.level = buttonIdx;
            // Lifts a negative count to 0, so the chosen level shows as unlocked next time.
            if (VIPLDataSaver.instance.finishedLevel[VIPLDataSaver.instance.level] < 0) { VIPLDataSaver.instance.finishedLevel[VIPLDataSaver.instance.level] = 0; }

            // Converts slider steps back to minutes and negates them when the toggle is off:
            // slider 4 gives 20, or -20 with no limit.
            int trainDuration = Mathf.RoundToInt(durationSlider.value * 5.0f);
            if(durationToggle.isOn == false) { trainDuration *= -1; }
            HA_VIPL_Param newParam = VIPLDataSaver.instance.current_VIPL_Param.CloneAndChangeTrainDuration(trainDuration);
            VIPLDataSaver.instance.UpdateCurrentParam(newParam);

            if (VIPLDataSaver.instance.showGiftPoints)
            {
                centerPanelShadow.SetActive(false);

                string dialogText = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), VIPLDataSaver.instance.GiftGamePoints);
                instructionPanel.ShowInstructionText(dialogText, InstructionPanelScript.HeadlineKind.HKinformation,
                    new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button"), 10f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () =>
                    {
                        // Cleared before leaving, so the gift dialog appears only once.
                        VIPLDataSaver.instance.showGiftPoints = false;
                        SceneFader.instance.LoadScene("VIPLTrainingScene");
                    }));
            }
            else
            {
                SceneFader.instance.LoadScene("VIPLTrainingScene");
            }
        }
    }

    IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        // The grid layout is turned off so it cannot reposition the button mid-animation, and is
        // turned back on afterwards to restore the button's place.
        levelSelectButtonsPanelGLG.enabled = false;

        float moveDistance = 0.03f;
        int direction = -1;

        int numShakes = 2;
        for (int shake = 0; shake < numShakes; shake++)
        {
            // Eight steps per shake, with the direction flipping after steps 4 and 8: 2 moves
            // left, 4 right, 2 left. Each shake ends where it began, with direction back at -1.
            for (int step = 3; step < 11; step++)
            {
                Vector3 newBtnPos = btn.transform.position;
                newBtnPos.x += moveDistance * direction;
                btn.transform.position = newBtnPos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);

                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }

        yield return JumpButton(levelButtons[btnToPreselectIdx]);
        levelSelectButtonsPanelGLG.enabled = true;
    }

    IEnumerator JumpButton(Button btn)
    {
        float moveDistance = 0.03f;
        int direction = -1;

        int numJumps = 2; for (int jump = 0; jump < numJumps; jump++)
        {
            // Steps 1..8 flip after 4 and 8: four moves up, then four down, so the button returns
            // to its start.
            for (int step = 1; step < 9; step++)
            {
                Vector3 newBtnPos = btn.transform.position;
                newBtnPos.y -= moveDistance * direction;
                btn.transform.position = newBtnPos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);

                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }

        // Selects the hinted button in both the custom input module and Unity's own selection.
        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        // When off, the slider is hidden and the label shows the plain text; when on, the label
        // shows the minutes.
        durationSlider.gameObject.SetActive(isOn);
        if (isOn == true)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            durationToggleLabel.text = TP.GetValue("Limit Duration Label");
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        // Minutes are the slider value times 5, so 6 shows 30.
        durationToggleLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5.0f));
    }

    void Update()
    {
        if (levelSelectButtonsPanel != null)
        {
            Vector2 panelSize = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

            int nLevelsInOneRow = 2;
            // 14 levels at 2 per row gives 7, and any remainder adds one more.
            int nRows = 14 / nLevelsInOneRow;
            if(14 % nLevelsInOneRow > 0) { nRows++; }

            // The width is divided by nRows and the height by nLevelsInOneRow, and the smaller
            // result keeps cells square: a 700x240 panel gives min(100,120)=100, minus spacing.
            float maxWidth = panelSize.x / nRows;
            float maxHeight = panelSize.y / nLevelsInOneRow;
            float minSideLength = Mathf.Min(maxWidth, maxHeight);
            levelSelectButtonsPanelGLG.cellSize = new Vector2(minSideLength, minSideLength) - levelSelectButtonsPanelGLG.spacing;
        }
    }
}
