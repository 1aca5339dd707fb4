/*
 * A UI Button that shows its icon and label through two child TextMeshPro texts, found by name and
 * created on demand, and that can press itself once after a countdown. Assigning a
 * ButtonDescription sets everything in one step: the icon, the label, the auto-continue kind and
 * delay, the single click listener, and whether the countdown starts. Update checks the countdown
 * each frame and fires onClick only if the button is active and interactable at that moment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The game's button (its old name is EvnoRioButton): an icon and a text as child texts, and an
/// auto-continue that presses the button after a while.
/// </summary>
public class HeadAppButton : Button
{
    /// <summary>
    /// A plain settings bundle; when it is applied through buttonDescription, coolDownTime becomes
    /// the auto-continue delay in seconds.
    /// </summary>
    public class ButtonDescription
    {
        public enum AutoContinueKind { AKnone, AKmanual, AKimmediate, AKafterInstruction, AKsimple }
        public enum Branding { Branded }

        public int buttonImage;
        public string buttonText;
        public float coolDownTime;
        public AutoContinueKind autoContinueKind;
        public Branding branding;
        public UnityAction onClickCallback;

        public ButtonDescription(int buttonImage, string buttonText, float coolDownTime, AutoContinueKind autoContinueKind, Branding branding, UnityAction onClickCallback)
        {
            this.buttonImage = buttonImage;
            this.buttonText = buttonText;
            this.coolDownTime = coolDownTime;
            this.autoContinueKind = autoContinueKind;
            this.branding = branding;
            this.onClickCallback = onClickCallback;
        }
    }

    private ButtonDescription description;
    private int icon;
    private bool autoContinueEnabled;
    private float autoContinueAt;

    public ButtonDescription.AutoContinueKind autoContinueKind = ButtonDescription.AutoContinueKind.AKnone;
    public float AutoContinueDuration = 20f;
    /// <summary>Whether the auto-continue countdown shows a button that stops it.</summary>
    public bool AutoContinueWithStopButton;

    public ButtonDescription buttonDescription
    {
        get { return description; }
        set
        {
            description = value;
            Icon = value.buttonImage;
            // The description must not be null, because its fields are read here without a check.
            ChildText("Button Text").text = value.buttonText ?? "";
            autoContinueKind = value.autoContinueKind;
            AutoContinueDuration = value.coolDownTime;
            // Clearing every listener first leaves only the description's callback, and it also
            // drops listeners that other code added earlier.
            onClick.RemoveAllListeners();
            if (value.onClickCallback != null)
            {
                onClick.AddListener(value.onClickCallback);
            }
            // Only AKimmediate or AKsimple with a positive delay starts the countdown: AKsimple
            // with coolDownTime 0, or AKmanual with 5, leaves it off. The duration is assigned
            // above first because the AutoContinueEnabled setter reads it.
            AutoContinueEnabled = (autoContinueKind == ButtonDescription.AutoContinueKind.AKimmediate || autoContinueKind == ButtonDescription.AutoContinueKind.AKsimple) && AutoContinueDuration > 0;
        }
    }

    /// <summary>The icon's code point in the icon font; 0 shows none.</summary>
    public int Icon
    {
        get { return icon; }
        set
        {
            icon = value;
            // A positive value becomes one character through ConvertFromUtf32, which throws for
            // surrogate or out-of-range code points. Zero or a negative value clears the icon.
            ChildText("Icon Text").text = value > 0 ? char.ConvertFromUtf32(value) : "";
        }
    }

    /// <summary>While on, the button presses itself AutoContinueDuration seconds after it was switched on.</summary>
    public bool AutoContinueEnabled
    {
        get { return autoContinueEnabled; }
        set
        {
            autoContinueEnabled = value;
            // The deadline is reset on every set, even when switching off, so switching on again
            // waits the full AutoContinueDuration from now. A later change to AutoContinueDuration
            // does not move a deadline that is already running.
            autoContinueAt = Time.time + AutoContinueDuration;
        }
    }

    public string Text
    {
        get { return ChildText("Button Text").text; }
        set { ChildText("Button Text").text = value; }
    }

    /// <summary>The button's colour block in gray (a marked key), the brand colour when highlighted or selected.</summary>
    public void BrandColorBlockGray()
    {
        // ColorBlock is a struct, so it is copied, changed and assigned back; the assignment is
        // what applies the change.
        ColorBlock colors = this.colors;
        colors.normalColor = GlobalConst.HACOLOR_LIGHTGRAY;
        this.colors = colors;
        HABranding.BrandSelectable(this);
    }

    public float MaxButtonTextFontSize
    {
        get { return ChildText("Button Text").fontSizeMax; }
        set { ChildText("Button Text").fontSizeMax = value; }
    }

    private void Update()
    {
        if (autoContinueEnabled && Time.time >= autoContinueAt)
        {
            // The flag is cleared before the check, so each enable fires at most once. If the
            // button is inactive or not interactable at the deadline, the press is dropped rather
            // than retried.
            autoContinueEnabled = false;
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    private TextMeshProUGUI ChildText(string childName)
    {
        // Find matches direct children by name.
        Transform child = transform.Find(childName);
        if (child == null)
        {
            // A missing child is created so the text setters work even on a bare button. Passing
            // false keeps the child's local transform values.
            child = new GameObject(childName).transform;
            child.SetParent(transform, false);
        }
        TextMeshProUGUI text = child.GetComponent<TextMeshProUGUI>();
        // A missing component compares equal to null through Unity's overloaded operator, so a
        // TextMeshProUGUI is added once and found on later calls.
        return text != null ? text : child.gameObject.AddComponent<TextMeshProUGUI>();
    }
}
