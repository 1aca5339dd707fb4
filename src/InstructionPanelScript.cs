using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Shapes2D;

public class InstructionPanelScript : MonoBehaviour
{
    /// <summary>
    /// The headline kind picks the icon, the localized title and the alignment in
    /// OnRepeatButtonClicked; HKnone gets no headline.
    /// </summary>
    public enum HeadlineKind { HKnone, HKhelp, HKinstruction, HKinformation, HKfeedback, HKgrading }

    [SerializeField]
    private HeadAppButton instructionEndButton;
    [SerializeField]
    private TextMeshProUGUI instructionText;
    [SerializeField]
    private Scrollbar instructionTextScrollbar;
    [SerializeField]
    private TextMeshProUGUI soundButtonIconText;

    [SerializeField]
    private RectTransform innerInstructionPanel;
    [SerializeField]
    private RectTransform bottomInstructionPanel;
    [SerializeField]
    private RectTransform repeatButtonPanel;
    [SerializeField]
    private RectTransform endButtonsPanel;
    [SerializeField]
    private RectTransform soundButtonPanel;

    private const bool USE_OPEN_INSTRUCTION_BUTTON = false;

    private List<string> instrList;
    private HeadlineKind headlineKind = HeadlineKind.HKnone;
    private int currentInstructionLine = 0;
    /// <summary>
    /// This is the last measured inner panel size; resetting it to zero makes Update redo the
    /// layout on the next frame.
    /// </summary>
    private Vector2 innerInstructionPanelSize = Vector2.zero;
    /// <summary>
    /// This counts restarts; WaitAndSpeakNextLine compares its captured value with it to drop waits
    /// from an earlier run.
    /// </summary>
    private int lineChainId = 0;

    /// <summary>
    /// {0} is the icon and {1} the localized title, shown bold at size 40 and followed by a blank
    /// line.
    /// </summary>
    private string headlineFormat = "<size=40><b>{0} {1}</b></size>\n\n";

    private bool soundWanted = true;
    /// <summary>
    /// The active scene name is appended to this prefix, so the sound toggle is stored per scene.
    /// </summary>
    private string PREFABNAME = "Instr_Sound_Enabled_";

    private void Start()
    {
        // The panel fill is the brand main color reduced to saturation 0.05.
        innerInstructionPanel.GetComponent<Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.05f);
        SetupSoundButton();
    }

    /// <summary>
    /// This overload wraps a single description in a list; null stays null, which later yields the
    /// default Continue button.
    /// </summary>
    public void ShowInstructionText(string instructions, HeadlineKind aHeadlineKind, HeadAppButton.ButtonDescription buttonDescription = null, bool aSoundWanted = true)
    {
        List<HeadAppButton.ButtonDescription> buttonDescriptions = null;
        if (buttonDescription != null)
        {
            buttonDescriptions = new List<HeadAppButton.ButtonDescription>();
            buttonDescriptions.Add(buttonDescription);
        }

        ShowInstructionText(instructions, aHeadlineKind, buttonDescriptions, aSoundWanted);
    }

    public void ShowInstructionText(string instructions, HeadlineKind aHeadlineKind, List<HeadAppButton.ButtonDescription> buttonDescriptions = null, bool aSoundWanted = true)
    {
        soundWanted = aSoundWanted;
        SetupSoundButton();

        // Every '\n' starts a new line, so "A\n\nB" gives three entries; in the timed path the
        // empty one shows as a blank line and waits zero seconds.
        instrList = new List<string>(instructions.Split('\n'));
        headlineKind = aHeadlineKind;
        // Buttons are set up first, which also activates the panel, before the first line is
        // shown.
        SetupInstructionEndButtons(buttonDescriptions);
        OnRepeatButtonClicked();

        // The redraw runs on another active Image's behaviour and waits one frame so the layout
        // has settled before the shapes are recomputed.
        CoroutineStarter.StartCoroutine(RedrawAllShapes());
    }

    private IEnumerator RedrawAllShapes()
    {
        yield return null;
        foreach (Shape shape in gameObject.GetComponentsInChildren<Shape>())
            shape.ComputeAndApply(false);
    }

    public void OnRepeatButtonClicked()
    {
        Debug.Log("OnRepeatButtonClicked");
        // Without a TextParser instance nothing is restarted and the text stays as it was.
        if (TextParser.Instance != null)
        {
            // Any speech still running is stopped before the lines start again.
            TextParser.Instance.Silence();
            instructionText.richText=true;

            switch(headlineKind)
            {
                case HeadlineKind.HKfeedback:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_FEEDBACK_ICON, TextParser.Instance.GetValueModuleGlobal("Feedback", -1));
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;
                case HeadlineKind.HKgrading:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_GRADING_ICON, TextParser.Instance.GetValueModuleGlobal("Grading", -1));
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;
                case HeadlineKind.HKhelp:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_HELP_ICON, TextParser.Instance.GetValueModuleGlobal("Help Button", -1));
                    instructionText.alignment = TextAlignmentOptions.TopLeft;
                    break;
                case HeadlineKind.HKinstruction:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_INSTRUCTION_ICON, TextParser.Instance.GetValueModuleGlobal("Instruction Button", -1));
                    instructionText.alignment = TextAlignmentOptions.TopLeft;
                    break;
                case HeadlineKind.HKinformation:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_INFORMATION_ICON, TextParser.Instance.GetValueModuleGlobal("Information", -1));
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;
                default:
                    instructionText.text = null;
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;
            }

            // The line index resets and the chain id rises, so timed waits started earlier end
            // without showing a line.
            currentInstructionLine = 0;
            lineChainId++;
            // Auto-continue stays off until ShowNextLine reaches the last line.
            instructionEndButton.AutoContinueEnabled = false;
            ShowAndSpeakInstruction();
        }
    }

    private bool SoundEnabled
    {
        // The setting defaults to true when it was never stored.
        get => HaPlayerPrefs.GetBoolDefaultToTrue(PREFABNAME + SceneManager.GetActiveScene().name);
        set => HaPlayerPrefs.SetBool(PREFABNAME + SceneManager.GetActiveScene().name, value);
    }

    public void OnSoundButtonClicked()
    {
        Debug.Log("OnSoundButtonClicked");
        SoundEnabled = !SoundEnabled;
        SetupSoundButton();
    }

    private void SetupSoundButton()
    {
        // The whole button (the icon text's grandparent) is hidden when the caller wants no sound
        // or TTS is unavailable.
        if (soundWanted && TextParser.Instance.IsTTSAvailable)
        {
            soundButtonIconText.transform.parent.parent.gameObject.SetActive(true);
            // The icon shows the action a click would take: mute while sound is on.
            if (SoundEnabled)
                soundButtonIconText.text = GlobalConst.S_VOLUME_MUTE_ICON;
            else
                soundButtonIconText.text = GlobalConst.S_VOLUME_UP_ICON;
        }
        else
            soundButtonIconText.transform.parent.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// This returns the first active and enabled Image in the scene as a coroutine host, so
    /// coroutines do not depend on this panel being active; it returns null if none is found.
    /// </summary>
    private MonoBehaviour CoroutineStarter
    {
        get
        {
            Image[] candidates = GameObject.FindObjectsOfType<Image>();
            foreach (Image img in candidates)
                if (img.isActiveAndEnabled)
                    return(img);

            Debug.Log(string.Format("no Coroutine starter found in {0} images", candidates.Length));

            return(null);
        }
    }

    private void ShowAndSpeakInstruction()
    {
        // The post-increment reads the current line and advances the index in one step.
        string line = instrList[currentInstructionLine++];
        instructionText.text += line + "\n";
        instructionText.renderMode = TextRenderFlags.Render;// force refresh

        GameObject.Find("Canvas").gameObject.GetComponent<Canvas>();
        var monoBehaviour = CoroutineStarter;
        monoBehaviour.StartCoroutine(ScrollInstructionDown());
        // With speech, TextParser calls ShowNextLine when the line has been spoken; otherwise a
        // timed coroutine does it.
        if (soundWanted && SoundEnabled && TextParser.Instance.IsTTSAvailable)
        {
            // wait for followup callback to speak again text
            TextParser.Instance.AddTextToSpeakList(line, ShowNextLine);
        }
        else
        {
            monoBehaviour.StartCoroutine(WaitAndSpeakNextLine(line));
        }
    }

    private void ShowNextLine()
    {
        if (currentInstructionLine<instrList.Count)
        {
            ShowAndSpeakInstruction();
        }
        else
        {
            // Auto-continue is enabled only if the panel is still visible and the end button's
            // kind is after-instruction.
            if (gameObject.activeInHierarchy && instructionEndButton.autoContinueKind == HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction)
                instructionEndButton.AutoContinueEnabled = true;
        }
    }

    IEnumerator WaitAndSpeakNextLine(string s)
    {
        // The chain id is captured so a restart during the wait can be detected.
        int chainId = lineChainId;
        float waitTime = 0;
        if (!string.IsNullOrEmpty(s))
            waitTime = s.Length/15f; // estimate time to speak string

        yield return new WaitForSeconds(waitTime);

        if (chainId != lineChainId)
            yield break;

        ShowNextLine();
    }

    IEnumerator ScrollInstructionDown()
    {
        // The wait lets the new text lay out before the scrollbar is moved.
        yield return new WaitForSeconds(0.2f);
        instructionTextScrollbar.value = 0;
    }

    private void SetupInstructionEndButtons(List<HeadAppButton.ButtonDescription> buttonDescriptions)
    {
        gameObject.SetActive(true); // otherwise Layout calculation will not work

        Canvas.ForceUpdateCanvases(); // important to force raw width/height values

        if (buttonDescriptions == null)
            buttonDescriptions = new List<HeadAppButton.ButtonDescription>();

        // An empty list gets one Continue button with duration 20 that auto-continues after the
        // last line.
        if (buttonDescriptions.Count == 0)
        {
            buttonDescriptions.Add(new HeadAppButton.ButtonDescription(
                GlobalConst.CHECK_ICON, 
                TextParser.Instance.GetValueModuleGlobal("Continue Button", -1), 
                20, 
                HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                HeadAppButton.ButtonDescription.Branding.Branded,
                null));
        }

        // remove all instantiated buttons
        while (endButtonsPanel.transform.childCount>1)
        {
            // Child 0 is the template and is kept; DestroyImmediate lowers childCount at once,
            // whereas a deferred Destroy would leave the count unchanged and keep the loop
            // running.
            DestroyImmediate(endButtonsPanel.transform.GetChild(1).gameObject);
        }

        // create new buttons
        bool autoContSet = false;
        EventSystem ev = EventSystem.current;
        for (int i=0; i<buttonDescriptions.Count; i++)
        {
            GameObject g;

            // The first description reuses the template button; the others are clones placed under
            // the end buttons panel.
            if (i==0)
            {
                g=instructionEndButton.transform.parent.gameObject;
            }
            else
            {
                g = Instantiate(instructionEndButton.transform.parent.gameObject, Vector3.zero, Quaternion.identity, endButtonsPanel.transform);
            }

            HeadAppButton newButton = g.GetComponentInChildren<HeadAppButton>();
            newButton.buttonDescription = buttonDescriptions[i];
            // Only the first description with an auto-continue kind other than none gets the
            // EventSystem selection.
            if (!autoContSet && buttonDescriptions[i].autoContinueKind != HeadAppButton.ButtonDescription.AutoContinueKind.AKnone)
            {
                autoContSet = true;
                ev.SetSelectedGameObject(newButton.gameObject, new BaseEventData(ev));
            }
            // Any click turns off that button's auto-continue and hides the panel.
            newButton.onClick.AddListener(() => { newButton.AutoContinueEnabled=false; gameObject.SetActive(false); });
        }

        // When no description auto-continues, the template button is selected instead.
        if (!autoContSet)
        {
            ev.SetSelectedGameObject(instructionEndButton.gameObject, new BaseEventData(ev));
        }
        innerInstructionPanelSize=Vector2.zero;
    }

    public void ShowMessage(string theMessage, bool speakText, string[] buttonTexts = null, UnityEngine.Events.UnityAction[] onButtonClicks = null, 
                            int maxTextFontSize = 0, int maxButtonFontSize = 0, int autoContinueDuration = 20, bool forceAutoContinue = false,
                            TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        // A size of 0 or below keeps the current font sizes.
        if (maxTextFontSize > 0)
            instructionText.fontSize = maxTextFontSize;

        if (maxButtonFontSize > 0)
            instructionEndButton.MaxButtonTextFontSize = maxButtonFontSize;

        List<HeadAppButton.ButtonDescription> buttonDescriptions = new List<HeadAppButton.ButtonDescription>();

        if (buttonTexts != null && buttonTexts.Length > 0)
        {
            for (int i=0; i<buttonTexts.Length; i++)
            {
                UnityEngine.Events.UnityAction onClick = null;
                if (onButtonClicks != null && i < onButtonClicks.Length)
                    onClick = onButtonClicks[i];

                // Only the first button gets the duration, and it gets the simple auto-continue
                // kind only when forceAutoContinue is set; a missing or short onButtonClicks array
                // leaves the remaining buttons without a handler.
                HeadAppButton.ButtonDescription desc = new HeadAppButton.ButtonDescription(0, buttonTexts[i], i == 0 ? autoContinueDuration : 0, (i == 0 && forceAutoContinue) ? HeadAppButton.ButtonDescription.AutoContinueKind.AKsimple : HeadAppButton.ButtonDescription.AutoContinueKind.AKnone, HeadAppButton.ButtonDescription.Branding.Branded, onClick);

                buttonDescriptions.Add(desc);
            }
        }

        ShowInstructionText(theMessage, HeadlineKind.HKinformation, buttonDescriptions, speakText);// Kind must be Information for proper alignment!

        // This overrides the alignment set by the information headline; a later repeat click sets
        // it back to Center.
        instructionText.alignment = alignment;
    }


    private void Update()
    {
        Vector2 newSize = innerInstructionPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // Layout is recomputed only when the inner panel size changes, or after it was reset to
        // zero.
        if (innerInstructionPanelSize != newSize)
        {
            innerInstructionPanelSize = newSize;
            // The font size is 5% of the panel height with a floor of 26: a height of 800 gives
            // 40, and 400 gives 26.
            float fontSize = Mathf.Max(26, innerInstructionPanelSize.y * 0.05f);
            instructionText.fontSize = fontSize;

            Vector2 bottomPanelSize = bottomInstructionPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            float buttonSize = bottomPanelSize.y;
            foreach(HeadAppButton b in instructionEndButton.transform.parent.parent.GetComponentsInChildren<HeadAppButton>())
            {
                // Each HeadAppButton under the end button's grandparent gets a text size of 55% of
                // the bottom panel height.
                b.MaxButtonTextFontSize=buttonSize*0.55f;
            }

            Vector2 size = repeatButtonPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            // The repeat and sound panels become squares as wide as the bottom panel is high, and
            // the sound panel is moved to the right edge.
            size.x = buttonSize;
            repeatButtonPanel.SetSize(size, CoordinateSystem.IgnoreAnchorsAndPivot, fireCallbacks: false);
            soundButtonPanel.SetSize(size, CoordinateSystem.IgnoreAnchorsAndPivot, fireCallbacks: false);
            soundButtonPanel.SetPosition(new Vector2(bottomPanelSize.x - buttonSize, 0), CoordinateSystem.IgnoreAnchorsAndPivot, fireCallbacks: false);

            float vertLayoutSpacing = 4 * buttonSize;  // buttons should be 4 times higher than wide
            int nrOfButtons = endButtonsPanel.transform.childCount;
            HorizontalLayoutGroup l = endButtonsPanel.gameObject.GetComponent<HorizontalLayoutGroup>();
            // Each button gets 4×buttonSize of width; 3 buttons with buttonSize 50 and spacing 10
            // need 3·200 + 2·10 = 620.
            float totalButtonsWidth = (nrOfButtons * vertLayoutSpacing) + ((nrOfButtons - 1) * l.spacing);

            float minRemainingWidth = bottomPanelSize.x - (4*buttonSize);// 4 buttons is the minimum width

            // With a bottom width of 1000 the cap is 800, so min(620, 800) = 620, and the panel is
            // centered at x = (1000−620)/2 = 190.
            float addWidth = Mathf.Min(totalButtonsWidth, minRemainingWidth);

            Vector2 endButtonsSize = new Vector2(addWidth, buttonSize);
            endButtonsPanel.SetSize(endButtonsSize, CoordinateSystem.IgnoreAnchorsAndPivot, fireCallbacks: false);
            endButtonsPanel.SetPosition(new Vector2((bottomPanelSize.x - addWidth) / 2, 0), CoordinateSystem.IgnoreAnchorsAndPivot, fireCallbacks: false);
        }
    }
}
