/*
 * Builds a modal message at run time. The text object and the button row are created under this
 * object on first use, and each ShowMessage clears the previous buttons and check box before
 * adding new ones. The panel closes through a button or through the timer that Update checks. A
 * check box must be added after ShowMessage, because the next ShowMessage destroys it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A modal message: its text and a row of HeadAppButtons as child objects. A button hides the
/// panel and then runs its callback; without buttons the panel gets one that only hides it.
/// </summary>
public class TMPMessagePanel : MonoBehaviour
{
    /// <summary>
    /// Seconds that FadeMessage keeps the message up before Update hides it.
    /// </summary>
    private const float FADE_MESSAGE_DURATION = 3f;

    private TextMeshProUGUI messageText;
    private Transform buttonsPanel;
    private GameObject checkBox;
    /// <summary>
    /// Time.time at which Update hides the panel; 0 means no timed close.
    /// </summary>
    private float closeAt;

    public void ShowMessage(string message, bool speak = true, HeadAppButton.ButtonDescription[] btns = null, float duration = 0f,
                            int maxTextFontSize = 0, int maxButtonFontSize = 0, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        gameObject.SetActive(true);
        // Must come before messageText is used, since messageText is created here on the first
        // call.
        MakeChildren();
        messageText.text = message;
        messageText.alignment = alignment;
        if (maxTextFontSize > 0)
        {
            messageText.fontSizeMax = maxTextFontSize;
        }

        // The default button has no callback, so clicking it only hides the panel.
        if (btns == null || btns.Length == 0)
        {
            btns = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, null)
            };
        }
        for (int i = 0; i < btns.Length; i++)
        {
            // The first button is "Message Panel Button", the next "Message Panel Button 2", and
            // so on.
            GameObject go = new GameObject(i == 0 ? "Message Panel Button" : "Message Panel Button " + (i + 1));
            go.transform.SetParent(buttonsPanel, false);
            HeadAppButton button = go.AddComponent<HeadAppButton>();
            button.buttonDescription = btns[i];
            if (maxButtonFontSize > 0)
            {
                button.MaxButtonTextFontSize = maxButtonFontSize;
            }
            // Copied into a local because the lambda below runs after the loop, when the shared
            // loop variable i equals btns.Length; reading btns[i] there would be out of range.
            UnityAction callback = btns[i].onClickCallback;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // The panel is hidden before the callback runs, so a callback that shows a new
                // message on this panel is not hidden straight afterwards.
                gameObject.SetActive(false);
                if (callback != null)
                {
                    callback();
                }
            });
        }

        // For example, a duration of 3 at Time.time 10 gives closeAt 13; a duration of 0 or less
        // leaves the panel up until a button is pressed.
        closeAt = duration > 0 ? Time.time + duration : 0f;
        // When no TextParser instance exists, the message is shown without speech.
        if (speak && TextParser.Instance != null)
        {
            TextParser.Instance.AddTextToSpeakList(message);
        }
    }

    /// <summary>Shows the message without buttons for a few seconds.</summary>
    public void FadeMessage(string message)
    {
        ShowMessage(message, true, null, FADE_MESSAGE_DURATION);
        // ShowMessage added the default check button; removing it leaves the timer as the only way
        // the panel closes. Destroy acts at the end of the frame.
        for (int i = buttonsPanel.childCount - 1; i >= 0; i--)
        {
            Destroy(buttonsPanel.GetChild(i).gameObject);
        }
    }

    public void AddCheckBox(string text, bool isOn, int yOffset, UnityAction<bool> onValueChanged)
    {
        // Kept so the next MakeChildren can destroy it.
        GameObject go = checkBox = new GameObject("Message Panel CheckBox");
        go.transform.SetParent(transform, false);
        go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, yOffset);
        Toggle toggle = go.AddComponent<Toggle>();
        toggle.isOn = isOn;
        toggle.onValueChanged.AddListener(onValueChanged);
        GameObject label = new GameObject("Label");
        label.transform.SetParent(go.transform, false);
        label.AddComponent<TextMeshProUGUI>().text = text;
    }

    private void MakeChildren()
    {
        // The text and the button row are created together, so buttonsPanel is set whenever
        // messageText is.
        if (messageText == null)
        {
            GameObject textObject = new GameObject("Message Text");
            textObject.transform.SetParent(transform, false);
            messageText = textObject.AddComponent<TextMeshProUGUI>();
            buttonsPanel = new GameObject("Message Buttons").transform;
            buttonsPanel.SetParent(transform, false);
        }
        // DestroyImmediate removes old buttons at once, so they do not share the row with the new
        // ones until the end of the frame.
        for (int i = buttonsPanel.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(buttonsPanel.GetChild(i).gameObject);
        }
        if (checkBox != null)
        {
            DestroyImmediate(checkBox);
        }
    }

    private void Update()
    {
        // Reset to 0 so the panel is hidden only once; Update runs only while the panel is active.
        if (closeAt > 0 && Time.time >= closeAt)
        {
            closeAt = 0f;
            gameObject.SetActive(false);
        }
    }
}
