/*
 * Holds the references for an offline license challenge screen and lets the Return or keypad Enter
 * key act as the end-input button. The key only counts while that button is active in the
 * hierarchy.
 */
using ObdaRo;
using UnityEngine;
using UnityEngine.UI;

public class OfflineLicenseChallengeScript : MonoBehaviour
{

    [SerializeField] Text headlineText;
    [SerializeField] Text displayCodeButtonText;
    [SerializeField] InputField offlineLicenseInputField;
    [SerializeField] Text offlineLicenseInputFieldPlaceholder;
    [SerializeField] Text feedbackText;
    [SerializeField] Text continueButtonText;
    [SerializeField] Text requestEmailCodeButtonText;
    [SerializeField] GameObject continueButton;
    [SerializeField] GameObject endInputButton;
    [SerializeField] GameObject headlineTextPanel;
    [SerializeField] GameObject chooseContactKindButtonsPanel;
    [SerializeField] Text contactKindOnlineButtonText;
    [SerializeField] Text contactKindPhoneButtonText;
    [SerializeField] GameObject displayCodeButtonPanel;
    [SerializeField] GameObject licenseViaEmailPanel;
    [SerializeField] GameObject codeInputPanel;
    [SerializeField] InputField theranameInputField;
    [SerializeField] InputField facilityInputField;
    [SerializeField] InputField emailInputField;
    [SerializeField] GameObject labelAndFacilityInputfieldPanel;

       
    public void OnOfflineLicenseInputDoneClick()
    {
    }

    public void OnOfflineLicenseInputChanged()
    {
    }

    public void OnSwitchOfflineChallengeDisplayClick()
    {
    }

    /// <summary>
    /// Routes to the same handler as the input-done click, so the button and the Enter key share
    /// one path.
    /// </summary>
    public void OnEndInputButtonClicked()
    {
        OnOfflineLicenseInputDoneClick();
    }

       
    public void OnContinueButtonClicked()
    {
    }

    /// <summary>
    /// Polled every frame; activeInHierarchy is false when any parent is inactive, so key presses
    /// are ignored while the panel is hidden.
    /// </summary>
    private void Update()
    {
        if (endInputButton.activeInHierarchy == true)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                OnEndInputButtonClicked();
            }
        }
    }

    public void OnCloseBtnClicked()
    {
    }

}
