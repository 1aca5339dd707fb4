/*
 * Drives one button on a module choice screen, which shows either a training module (logo, pack
 * logo, label and result count) or a module group tab. The Module, Group, NumResults and
 * ResultIsVisible setters redraw the content, but only when the value actually changes. Awake
 * starts a coroutine that caches the RectTransforms. The flag it sets gates both the per-frame
 * relayout in Update and the filling of the recommendation "why" panel. License expiry and the
 * delayed hover panel are handled separately by SetLicenseEndDate and the pointer handlers.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ModuleButtonScript : MonoBehaviour
{
    // Public serialized fields
    public Image logoImage;
    public Image packImage;
    public Text buttonText;
    public Text licenseInfoText;
    public GameObject licenseInfoButton;
    public GameObject hoverPanel;
    public GameObject whyButtonPanel;
    public Text hoverText;
    public Button theButton;
    public TMPro.TextMeshProUGUI whyInfoText;
    public TMPro.TextMeshProUGUI whyButtonText;
    public TMPro.TextMeshProUGUI noLicenseText;
    public Image checkImage;

    // Private serialized fields
    [SerializeField]
    private GameObject groupTabTextPanel;
    [SerializeField]
    private GameObject groupTabImage;
    [SerializeField]
    private GameObject groupTabIconImagePanel;
    [SerializeField]
    private GameObject checkmarkIcon;

    // Private hidden fields
    private GlobalConst.HA_TrainModule module = GlobalConst.HA_TrainModule.Unknown;
    private GlobalConst.HA_ModuleGroups group = GlobalConst.HA_ModuleGroups.Unknown;
    private bool resultIsVisible = true;
    private Vector2 moduleButtonSize = Vector2.zero;

    // Public hidden fields
    [HideInInspector]
    public bool useShortModuleName;

    // Private fields, not accessed through serialization
    private RectTransform moduleButtonRT;
    private GameObject whyInfoPanel;
    private RectTransform whyInfoPanelRT;
    private RectTransform packImageRT;
    private RectTransform whyButtonPanelRT;
    private bool RTsInitialized;
    private int numResults;
    private UnityAction onButtonClicked;
    TrainingRecommendation recommendation;

    // Resources
    public static string MODULE_SPRITE_RES_USED = "Sprites/Main/Elements/HeadAppModuleIconsBW";
    public static string HEADAPP_ICON_SPRITE = "Sprites/Main/Elements/HALogo256x256";
    public static string MODULE_SPRITE_RES_USED2 = "Sprites/Main/Elements/HeadAppModuleIcons2BW";
    public static string VITALIS_ICON_SPRITE = "Sprites/Main/Elements/NVLogo256x256";

    /// <summary>
    /// The lookups can't run here directly, because they may throw until the referenced children
    /// exist, so a coroutine retries them.
    /// </summary>
    private void Awake()
    {
        StartCoroutine(InitializeRTs());
    }

    private IEnumerator InitializeRTs()
    {
        bool retry;
        do
        {
            // Yields before every attempt, so even the first lookup happens a frame after Awake.
            yield return null;
            try
            {
                retry = false;
                this.moduleButtonRT = this.GetComponent<RectTransform>();
                // The why-panel references are cached only when whyInfoText is assigned. Without
                // it, packImageRT stays null and Update never lays out the pack image or the info
                // panel.
                if (whyInfoText != null)
                {
                    this.whyInfoPanel = whyInfoText.transform.parent.gameObject;
                    this.whyInfoPanelRT = whyInfoPanel.GetComponent<RectTransform>();
                    this.packImageRT = packImage.gameObject.GetComponent<RectTransform>();
                    this.whyButtonPanelRT = whyButtonPanel.GetComponent<RectTransform>();
                }
            }
            catch (Exception)
            {
                // Any exception, such as a missing parent or an unassigned packImage or
                // whyButtonPanel, makes the loop try again on the next frame instead of failing.
                retry = true;
            }
        }
        while (retry);
        // Update and SetRecommendationValues both wait for this flag before using the cached
        // references.
        RTsInitialized = true;
    }


    // properties

    /// <summary>
    /// Gets or sets the module the button refers to.
    /// </summary>
    /// <value>The module.</value>
    public GlobalConst.HA_TrainModule Module
    {
        get { return module; }
        set
        {
            // Redraws only on a real change. Because module starts as Unknown, assigning Unknown
            // first does not redraw the button.
            if (value != module)
            {
                module = value;
                UpdateButtonContentModule();
            }
        }
    }

    /// <summary>
    /// Gets or sets the module group the button refers to.
    /// </summary>
    /// <value>The module group.</value>
    public GlobalConst.HA_ModuleGroups Group
    {
        get { return group; }
        set
        {
            if (value != group)
            {
                group = value;
                UpdateButtonContentGroup();
            }
        }
    }

    /// <summary>
    /// Updates the button content for navova vision.
    /// </summary>
    public void UpdateButtonContentNovaVision()
    {
        // Writes the field directly instead of going through Group. That way the redraw runs even
        // when group is already Unknown, which the Group setter would skip.
        group = GlobalConst.HA_ModuleGroups.Unknown;
        UpdateButtonContentGroup();
    }

	public bool ResultIsVisible
	{
        get { return resultIsVisible; }
		set
        {
            if (value != resultIsVisible)
            {
                resultIsVisible = value;
                // Visibility and result count also redraw through the module path, so the label is
                // rebuilt from the current module.
                UpdateButtonContentModule();
            }
        }
	}

    public int NumResults
    {
        get { return numResults; }
        set
        {
            if (value != numResults)
            {
                numResults = value;
                UpdateButtonContentModule();
            }
        }
    }

    /// <summary>
    /// Gets or sets the color of the button image.
    /// </summary>
    /// <value>The color of the button image.</value>
    public Color ButtonImageColor
    {
        get
        {
            if (theButton == null)
            {
                return Color.white;
            }
            else
            {
                return theButton.gameObject.GetComponent<Image>().color;
            }
        }
        set
        {
            if (theButton != null)
            {
                theButton.gameObject.GetComponent<Image>().color = value;
                // Only a non-grey color, where r, g and b are not all equal, changes the highlight
                // tint to near-white. Greys leave the button's ColorBlock as it is.
                if ((value.r != value.g) || (value.r != value.b))
                {
                    ColorBlock cb = theButton.colors;
                    cb.highlightedColor = (Color32)new Color32(245, 245, 245, 255);
                    theButton.colors = cb;
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the on button clicked method.
    /// </summary>
    /// <value>The on button clicked.</value>
    public UnityAction OnButtonClicked
    {
        get { return onButtonClicked; }
        set
        {
            onButtonClicked = value;
            if (theButton != null)
            {
                // Listeners added from code are cleared first, so assigning a new handler replaces
                // the previous one instead of stacking with it.
                theButton.onClick.RemoveAllListeners();
                theButton.onClick.AddListener(onButtonClicked);
            }
        }
    }


    #region methods

    /// <summary>
    /// Set the license data.
    /// </summary>
    /// <param name="licenseEndDate">License end date.</param>
    /// <param name="isTherapistTrialLicense">If set to <c>true</c> is a therapist trial license.</param>
    public void SetLicenseEndDate(DateTime licenseEndDate, bool isTherapistTrialLicense)
    {
        // The +1 makes the license's last day still count as a day. An end date of today gives 1,
        // tomorrow gives 2, and yesterday gives 0. Two days ago gives -1, which is clamped to 0.
        int remainingDays = licenseEndDate.Date.Subtract(DateTime.Today).Days + 1;
        if (remainingDays < 0)
        {
            remainingDays = 0;
        }

        // The license info button appears only for a therapist trial with 14 or fewer days left,
        // for example 14 days with the flag set.
        licenseInfoButton.SetActive(((remainingDays <= 14) & isTherapistTrialLicense));

        if (noLicenseText != null)
        {
            noLicenseText.gameObject.SetActive(false);
        }
        // Texts are updated either for an expiring trial or for an expired license of any kind. In
        // all other cases the hover text keeps whatever it had.
        if (((remainingDays <= 14) & isTherapistTrialLicense) || (remainingDays == 0))
        {
            licenseInfoText.text = remainingDays.ToString();
            if (remainingDays == 0)
            {
                // no license left, paint logo and text grey
                hoverText.text = TextParser.Instance.GetValue("NoLicenseHover", -1);
                if (noLicenseText != null)
                {
                    noLicenseText.gameObject.SetActive(true);
                    noLicenseText.text = hoverText.text;
                }
                if (logoImage != null)
                {
                    Color imgColor = logoImage.color;
                    // Halves the current alpha, so the fade is relative to the alpha the image has
                    // when this is called.
                    imgColor.a /= 2;
                    logoImage.color = imgColor;
                }
                if (buttonText != null)
                {
                    Color imgColor = buttonText.color;
                    imgColor.a /= 2;
                    buttonText.color = imgColor;
                }
            }
            else
            {
                // desciption for licence running out
                hoverText.text = string.Format(TextParser.Instance.GetValue("LicenseRunoutHover", -1), remainingDays);
            }
        }
        // The hover panel starts hidden whatever branch ran, and the pointer handlers show it
        // later.
        this.hoverPanel.SetActive(false);

    }


    /// <summary>
    /// Updates the button content depending on Module and other properties.
    /// </summary>
    private void UpdateButtonContentModule()
    {
        string moduleString = this.module.ToString();
        this.name = moduleString;
        // theButton must be assigned, because it is renamed here without a null check.
        theButton.name = moduleString;

        if (logoImage != null )
        {
            // Loads the default sheet and pack logo first, then swaps both for the module range
            // below.
            Sprite[] moduleLogoSprites = Resources.LoadAll<Sprite>(MODULE_SPRITE_RES_USED);
            Sprite packLogoSprite = Resources.Load<Sprite>(HEADAPP_ICON_SPRITE);
            // Relies on the enum ordering: modules numbered from VISC to VISP use
            // the second icon sheet and pack logo.
            if ( ( (int)module >= (int)GlobalConst.HA_TrainModule.VISC ) && ( (int)module <= (int)GlobalConst.HA_TrainModule.VISP ) ) // from VISC to VISP
            {
                moduleLogoSprites = Resources.LoadAll<Sprite>(MODULE_SPRITE_RES_USED2);
                packLogoSprite = Resources.Load<Sprite>(VITALIS_ICON_SPRITE);
            }
            foreach (var spr in moduleLogoSprites)
            {
                // Takes the first sprite whose name contains the enum name as a substring, so with
                // overlapping names the order in the sheet decides. If nothing matches, the
                // previous sprite stays.
                if (spr.name.IndexOf(moduleString) > -1)
                {
                    logoImage.sprite = spr;
                    break;
                }
            }
            if ((packImage!= null))
            {
                packImage.sprite = packLogoSprite;
            }
        }
        if (buttonText != null)
        {
            if (this.useShortModuleName)
            {
                // The short name alone is used here, while the long form below puts the short name
                // on a second, smaller line under the long name.
                buttonText.text = TextParser.Instance.GetValue("ModuleChoiceScene", moduleString + " Module Short", -1);
            }
            else
            {
                buttonText.text = string.Format("{0}\n<size=20>{1}</size>",
                                                TextParser.Instance.GetValue("ModuleChoiceScene", moduleString + " Module Long", -1),
                                                TextParser.Instance.GetValue("ModuleChoiceScene", moduleString + " Module Short", -1));
            }
            // if there are results indicate the result number
            if (numResults > 0)
            {
                // Zero results adds nothing, one result uses the OneResult text, and anything more
                // formats NumResults with the count. For example, 3 passes 3 as the format
                // argument.
                if (numResults == 1)
                {
                    buttonText.text = buttonText.text + '\n' + TextParser.Instance.GetValue("ShowResultsScene", "OneResult", -1);
                }
                else
                {
                    buttonText.text = buttonText.text + '\n' + string.Format(TextParser.Instance.GetValue("ShowResultsScene", "NumResults", -1), numResults);
                }
            }

        }
        if (checkmarkIcon != null)
        {
            // The checkmark mirrors resultIsVisible on every redraw, not only when that property
            // changes.
            checkmarkIcon.SetActive(resultIsVisible);
        }

	}

    /// <summary>
    /// Updates the button content set by ModuleGroup and other properties.
    /// </summary>
    private void UpdateButtonContentGroup()
    {
        string groupString = this.group.ToString();
        if (group == GlobalConst.HA_ModuleGroups.Unknown)
        {
            // Unknown is treated as the NovaVision group, both for the object name and for the
            // text lookup key.
            groupString = "NovaVision";
        }
        this.name = groupString;
        if (buttonText != null && groupTabTextPanel != null)
        {
            // NeuroVitalis uses an image tab instead of a text label. It hides the text panel, and
            // groupTabImage is shown further below.
            if ( group == GlobalConst.HA_ModuleGroups.NeuroVitalis )
            {
                groupTabTextPanel.SetActive(false);
            }
            else
            {
                groupTabTextPanel.SetActive(true);
                buttonText.text = TextParser.Instance.GetValue("ModuleChoiceScene", groupString + " Group Name", -1);
                // The icon panel is shown only for the Unknown (NovaVision) group, and
                // groupTabIconImagePanel must be assigned whenever this branch runs.
                groupTabIconImagePanel.SetActive( group == GlobalConst.HA_ModuleGroups.Unknown );
            }
        }
        if (groupTabImage != null )
        {           
            if ( group == GlobalConst.HA_ModuleGroups.NeuroVitalis)
            {
                groupTabImage.SetActive(true);
            }
            else
            {
                groupTabImage.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets the hover panel active.
    /// </summary>
    public void OnLicenseInfoButtonPointerClick()
    {
        this.hoverPanel.SetActive(true);
        // A click shows the panel at once and cancels any delayed show that is still pending.
        StopCoroutine("ShowHoverPanel");
    }

    /// <summary>
    /// Sets the hover panel active with a delay.
    /// </summary>
    public void OnLicenseInfoButtonPointerEnter()
    {
        // Started by name so that the string-based StopCoroutine calls can find and cancel it.
        StartCoroutine("ShowHoverPanel");
    }

    /// <summary>
    /// Deactivates the hover panel.
    /// </summary>
    public void OnLicenseInfoButtonPointerExit()
    {
        StopCoroutine("ShowHoverPanel");
        this.hoverPanel.SetActive(false);
    }

    /// <summary>
    /// Coroutine that has a delay before activating the panel.
    /// </summary>
    private IEnumerator ShowHoverPanel()
    {
        // Realtime waiting keeps the one-second delay working even when the time scale is zero.
        yield return new WaitForSecondsRealtime(1f);
        this.hoverPanel.SetActive(true);
    }

    public void SetButtonColor(Color c)
    {
        // Unlike the ButtonImageColor setter, this has no null check and leaves the highlight
        // color unchanged.
        this.theButton.gameObject.GetComponent<Image>().color = c;

    }

    public void OnWhyButtonClicked()
    {
        // Toggles based on the current hierarchy state, so the first click shows the panel that
        // SetRecommendationValues hid.
        whyInfoPanel.SetActive(!whyInfoPanel.activeInHierarchy);
    }

    public void SetTrainingRecommendation(TrainingRecommendation _recommendation, MonoBehaviour coroutineStarter)
    {
        recommendation = _recommendation;
        // The coroutine runs on coroutineStarter, so its lifetime follows that object rather than
        // this button.
        coroutineStarter.StartCoroutine(SetRecommendationValues());
    }

    private IEnumerator SetRecommendationValues()
    {
        // Waits until InitializeRTs has cached whyInfoPanel, which is used right after this loop.
        do
        {
            yield return null;
        } while (!RTsInitialized);

        whyButtonText.text = TextParser.Instance.GetValueModuleGlobal("Why Button", -1);
        whyInfoPanel.SetActive(false);
        // With no recommendation, the why button is hidden and whyInfoText is left unchanged.
        whyButtonPanel.SetActive(recommendation != null);
        string textAll = TextParser.Instance.GetValueModule("ModuleChoiceScene", "ReasonListHeadline", "HeadApp", -1) + "\n\n";
        if (recommendation != null )
        {
            string textEntry = TextParser.Instance.GetValueModule("ModuleChoiceScene", "ReasonListEntry", "HeadApp", -1);
            string[] ScreeningNames = TextParser.Instance.GetValueModule("VISCSelectScreeningScene", "TestNames", "VISC", -1).Split(';');
            foreach (RecommedationReason item in recommendation.Reasons)
            {
                // Uses the screening enum value as an index into the semicolon-separated name
                // list, so the list order must match the enum order.
                string screeningName = ScreeningNames[(int)item.RecommendedByScreening];
                string date = item.ScreeningDate.ToShortDateString();
                string rank = "<color=#" + HAStatistics.GetTextColorFromPercentileRank(item.PercentageRank) + ">";
                // rank opens a color tag and this string closes it. For example, a PercentageRank
                // of 0.734 gives "73%</color>" followed by two blank lines.
                string percentage = (100f * item.PercentageRank).ToString("F0") + "%</color>\n\n";
                string normName = TextParser.Instance.GetValueModule("VISCSelectScreeningScene", string.Format("Norm Name {0} {1}", item.RecommendedByScreening.ToString(), item.RecommendedByNorm), "VISC", -1);
                // The entry template receives five arguments: screening name, norm name, date,
                // color tag and percentage.
                textAll += string.Format(textEntry, screeningName, normName, date, rank, percentage);
            }
            whyInfoText.text = textAll;

        }
    }

    private void Update()
    {
        // Returns early until the RectTransforms are cached, because moduleButtonRT would still be
        // null.
        if (!RTsInitialized) return;

        // get back our module button info
        Vector2 newSize = moduleButtonRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // only if our help panels are active and if the size changes we have to update the sizes
        if (moduleButtonSize != newSize)
        {
            moduleButtonSize = newSize;

            // Relayout happens only when the button's size changes, so showing whyButtonPanel
            // alone does not reposition the info panel.
            if ((this.packImageRT != null))
            {
                // adjust size and position of packImageRT (outer part of button)
                Vector2 packImageParentSize = ((RectTransform)this.packImageRT.parent).GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                // Makes the pack image a square whose side is the parent's height, placed at the
                // origin.
                this.packImageRT.SetSize(new Vector2(packImageParentSize.y, packImageParentSize.y), CoordinateSystem.IgnoreAnchorsAndPivot, false);
                this.packImageRT.SetPosition(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot, false);
                if ( whyButtonPanel.activeInHierarchy ) 
                {
                    // adjust size and position of info panel
                    Vector2 panelSize = whyInfoPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                    float recButtonHeight = whyButtonPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot).y;
                    // The value stored in width is applied as the panel's height. For example, a
                    // 200-unit button with a 40-unit why button gives 149.
                    float width = moduleButtonSize.y - recButtonHeight - 11;
                    whyInfoPanelRT.SetSize(new Vector2(panelSize.x, width), CoordinateSystem.IgnoreAnchorsAndPivot, false);
                    Vector2 panelPos = whyInfoPanelRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot, false);
                    // Places the info panel 6 units above the top of the why button, so 46 for a
                    // 40-unit button.
                    float y = recButtonHeight + 6;
                    whyInfoPanelRT.SetPosition(new Vector2(panelPos.x, y), CoordinateSystem.IgnoreAnchorsAndPivot, false);
                }
            }
        }
    }
    #endregion methods

}
