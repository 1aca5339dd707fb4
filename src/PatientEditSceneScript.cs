/*
 * Drives the scene where a patient account is registered or edited, either by a therapist or by
 * the patient. Start picks which panels and buttons show from the user's role, then
 * FillPatientData loads the form from UserDataSaver.instance.choosenUser, or from defaults when it
 * is null. OnContinueButtonClicked validates the fields in a fixed order, copies them into an
 * HA_User (new or existing), and saves through UserDataSaver.SaveChoosenUser. DisplayMessage and
 * OnMessagePanelButtonClicked share the pending URL and callback fields, so the next scene load
 * runs only once the user confirms the message. The toggle, slider and panel handlers are UI
 * events that keep the neglect-side choices, the background speed preview and the module lists in
 * step.
 */
using System;
using System.Collections.Generic;
using ObdaRo;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static GlobalConst;

public class PatientEditSceneScript : MonoBehaviour
{
    public InputField patientNameInputField;
    public InputField yOBInputField;
    public InputField emailInputField;
    public InputField passwordInputField;
    public InputField streetInputField;
    public InputField inviteTherapistEmailInputField;
    public InputField passwordRepeatInputField;
    public InputField patientPhoneInputField;
    public InputField zIPInputField;
    public InputField cityInputField;
    public InputField iCDInputField;
    /// <summary>
    /// On save these are read in order male, then female, and anything else counts as other.
    /// </summary>
    public Toggle toggleMale;
    public Toggle toggleFemale;
    public Toggle toggleOther;
    /// <summary>
    /// The three neglect toggles are kept exclusive by the On…ToggleClicked handlers, each of which
    /// turns the other two off.
    /// </summary>
    public Toggle toggleOKSNone;
    public Toggle toggleOKSLeft;
    public Toggle toggleOKSRight;
    public Dropdown diseaseDropdown;
    public Dropdown speechDropdown;
    public Slider oKSSpeedSlider;
    public GameObject scrollingBackground;
    public GameObject inviteTherapistPanel;
    public GameObject termsOfServiceButton;
    public GameObject inviteTherapistButton;
    public GameObject addressPanel;
    public GameObject therapyPanel;
    public GameObject setupPanel;
    public GameObject oksSliderLabelText;
    public GameObject modulesButton;
    public TMPMessagePanel messagePanel;
    /// <summary>
    /// Index 0 shows the therapy panel, 1 the address panel and 2 the setup panel.
    /// OnSwitchViewButtonClicked indexes all three, so the array needs at least three entries in
    /// that order.
    /// </summary>
    public Button[] switchViewButtons;
    public Text PasswordInputFieldLabel;
    public Text PasswordRepeatInputFieldLabel;
    public Text emailLabelText;
    public TextMeshProUGUI headlineText;
    public Text deviceUniqueIdentifierText;
    public Text runtimePlatformText;
    public Text countryDropdownLabel;
    /// <summary>
    /// Applied to the email and password fields for non-therapists, marking the fields they are
    /// required to fill.
    /// </summary>
    public Sprite redInputFieldFrame;
    public Toggle canChangeParamsToogle;
    public Toggle canOpenAllLevelsToggle;
    public Toggle acceptToogle;
    public Toggle mousecursorToggle;
    public Toggle showLeaderboardToggle;
    public Toggle showMotivationToggle;
    public Toggle accessLimitedToggle;
    public Transform zIPPanel;
    public Transform accessibleModulesList;
    public Transform inaccessibleModulesList;
    public GameObject patientEditModulePanelPrefab;
    public GameObject centerPanelModuleChoice;
    public Dropdown countryDropdown;
    public Toggle ToggleSubscriptionCoverage;
    public GameObject ICD10Panel;

    /// <summary>
    /// Once true, confirming the message panel returns to the previous scene instead of running the
    /// pending URL or callback. Nothing in this class sets it back to false.
    /// </summary>
    private bool backToLogin = false;
    /// <summary>
    /// Static, so it keeps its value across scene loads. Start reads it to decide whether the
    /// invite button shows.
    /// </summary>
    public static bool allowTherapistInvite = false;
    /// <summary>
    /// Placeholder written into both password fields for an existing user. The password is only
    /// changed on save when the field no longer holds this text.
    /// </summary>
    private string unchanged = "unchanged";
    private BGLooper bGLooper;
    /// <summary>
    /// Parallel to the speech dropdown options: entry i is the culture code for option i.
    /// </summary>
    private List<string> speechCultures;
    /// <summary>
    /// The scrolling background preview only shows while the pointer is over the speed slider.
    /// </summary>
    private bool mouseIsInSlider = false;
    /// <summary>
    /// Continuation stored by DisplayMessage and run once by OnMessagePanelButtonClicked after the
    /// user confirms.
    /// </summary>
    private Action afterMessagePanelCallFunc;
    private string afterMessagePanelShowURL;

    private void Awake()
    {
        // Cached in Awake because Start → FillPatientData calls the neglect and slider handlers,
        // which use bGLooper.
        bGLooper = scrollingBackground.GetComponent<BGLooper>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Text for this scene must be loaded before the GetValue lookups below.
        TextParser.Instance.InitalizeScene("HeadApp");
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        termsOfServiceButton.SetActive(!UserDataSaver.instance.UserIsTherapist);
        // The invite button shows only to a non-therapist editing an existing account, and only
        // when the static flag allows it.
        inviteTherapistButton.SetActive(!UserDataSaver.instance.UserIsTherapist && UserDataSaver.instance.choosenUser != null && allowTherapistInvite);
        therapyPanel.SetActive(UserDataSaver.instance.UserIsTherapist);
        ICD10Panel.SetActive(UserDataSaver.instance.UserIsTherapist);
        // The address panel is shown exactly when the therapy panel isn't, so only therapists
        // start on the therapy view.
        addressPanel.SetActive(!therapyPanel.activeInHierarchy);
        setupPanel.SetActive(false);
        foreach (Button switchViewButton in switchViewButtons)
            switchViewButton.gameObject.SetActive(true);
        if (!UserDataSaver.instance.UserIsTherapist)
            emailLabelText.text = TextParser.Instance.GetValueModuleGlobal("Email Label");
        // When arriving from the login scene, a registration suffix is added to the headline.
        if (SceneFader.instance.SceneToReturn == "LoginScene")
            headlineText.text += " " + TextParser.Instance.GetValue("HeadAppRegistrationAdd");
        // Runs after the panels are set so the active panel's button label is drawn bold.
        SetSwitchViewButtonTexts();
        acceptToogle.gameObject.SetActive(!UserDataSaver.instance.UserIsTherapist);
        acceptToogle.isOn = false;
        // Sibling order sets the layout, so the ZIP field comes first when the system locale is
        // "de-DE" and last otherwise.
        if (GetSystemUnityLocale() == "de-DE")
            zIPPanel.SetAsFirstSibling();
        else
            zIPPanel.SetAsLastSibling();
        FillPatientData();
    }

    private void FillPatientData()
    {
        // The selected index is later cast straight to HA_Patient.TherapyReason, so this list's
        // order must match that enum.
        diseaseDropdown.ClearOptions();
        List<string> diseaseStrings = TextParser.Instance.GetValueListSplit("ListOfDiseases");
        diseaseDropdown.AddOptions(diseaseStrings);
        speechDropdown.ClearOptions();
        List<string> speechStrings = TextParser.Instance.GetValueListSplit("PatSpeechNameOptions");
        // The display names and the culture codes come from two separate lists and must have the
        // same length and order.
        speechCultures = TextParser.Instance.GetValueListSplit("PatSpeechCultureOptions");
        speechDropdown.AddOptions(speechStrings);
        string sysLocale = GetSystemUnityLocale();
        // Preselects the option whose culture matches the system locale. With no match, the
        // dropdown keeps its current value.
        for (int i = 0; i < speechCultures.Count; i++)
        {
            if (speechCultures[i] == sysLocale)
            {
                speechDropdown.value = i;
                break;
            }
        }
        // Default: no neglect and speed 0. The handlers are called so the slider hides and the
        // looper speed resets.
        toggleOKSNone.isOn = true;
        OnNeglectNoneToggleClicked(true);
        oKSSpeedSlider.value = 0.0f;
        OnOKSSliderValueChange(0.0f);
        acceptToogle.isOn = false;  // should always start off, as this may be the first start ever
        // Prefill values from registration are used once, then cleared so a later visit starts
        // empty.
        if (!string.IsNullOrEmpty(RegisterData.EmailPrefillValue))
        {
            emailInputField.text = RegisterData.EmailPrefillValue;
            RegisterData.EmailPrefillValue = "";
        }
        if (!string.IsNullOrEmpty(RegisterData.PasswordPrefillValue))
        {
            passwordInputField.text = RegisterData.PasswordPrefillValue;
            RegisterData.PasswordPrefillValue = "";
        }
        // Both stay hidden unless a therapist loads an existing patient below.
        modulesButton.SetActive(false);
        accessLimitedToggle.gameObject.SetActive(false);
        // For self-registration the permission toggles are hidden and given fixed values:
        // parameters changeable, not all levels open, module access not limited.
        if (!UserDataSaver.instance.UserIsTherapist)
        {
            emailInputField.gameObject.GetComponent<Image>().sprite = redInputFieldFrame;
            passwordInputField.gameObject.GetComponent<Image>().sprite = redInputFieldFrame;
            passwordRepeatInputField.gameObject.GetComponent<Image>().sprite = redInputFieldFrame;
            canChangeParamsToogle.gameObject.SetActive(false);
            canChangeParamsToogle.isOn = true;
            canOpenAllLevelsToggle.gameObject.SetActive(false);
            canOpenAllLevelsToggle.isOn = false;
            accessLimitedToggle.gameObject.SetActive(false);
            accessLimitedToggle.isOn = false;
        }
        deviceUniqueIdentifierText.gameObject.SetActive(Debug.isDebugBuild);
        runtimePlatformText.gameObject.SetActive(Debug.isDebugBuild);

        // The chosen user may be null here, meaning a new account.
        PaymentCountry.FillDropDown(countryDropdown, UserDataSaver.instance != null ? UserDataSaver.instance.choosenUser : null);

        bool shouldBeVisible = UserDataSaver.instance != null
            && UserDataSaver.instance.loggedinUser != null
            && UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist
            && UserDataSaver.instance.loggedinUser.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome
            && UserDataSaver.instance.choosenUser != null
            && UserDataSaver.instance.choosenUser.userKind == HA_UserKind.ukPatient
            && UserDataSaver.instance.choosenUser.patient != null
            && false
            ;
        ToggleSubscriptionCoverage.gameObject.SetActive(shouldBeVisible);


        // Editing an existing account: every field is loaded from the stored user and patient.
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null)
        {
            HA_User user = UserDataSaver.instance.choosenUser;
            // Turned on for existing accounts so the terms check in OnContinueButtonClicked
            // doesn't block a save.
            acceptToogle.isOn = true;
            patientNameInputField.text = user.userCode;
            // An email equal to the user ID string marks an account with no real address. For
            // example, ID 42 with email "42" shows an empty field.
            if (user.userEmail == user.userID.ToString())
                emailInputField.text = "";
            else
                emailInputField.text = user.userEmail;
            passwordInputField.text = unchanged;
            passwordRepeatInputField.text = unchanged;
            patientPhoneInputField.text = user.userPhone;
            streetInputField.text = user.userStreet;
            zIPInputField.text = user.userZIP;
            cityInputField.text = user.userCity;
            if (Debug.isDebugBuild)
            {
                deviceUniqueIdentifierText.text = "DeviceID: " + user.CreateDeviceUniqueIdentifier;
                runtimePlatformText.text ="Platform: " + user.CreateRuntimePlatform;
            }
            if (user.patient != null)
            {
                // An unset year shows as an empty field, which validation turns back into
                // YEAR_OF_BIRTH_UNSET.
                if (user.patient.YearOfBirthIsSet())
                    yOBInputField.text = user.patient.yearOfBirth.ToString();
                else
                    yOBInputField.text = "";
                switch (user.patient.gender)
                {
                    case HA_Gender.gMale:
                        toggleMale.isOn = true;
                        break;
                    case HA_Gender.gFemale:
                        toggleFemale.isOn = true;
                        break;
                    default:
                        toggleOther.isOn = true;
                        break;
                }
                // The enum value is used directly as the dropdown index, mirroring the cast made
                // on save.
                diseaseDropdown.value = (int)user.patient.therapyReason;
                // Starts at the first option and moves to the patient's stored culture. An
                // unmatched culture leaves option 0.
                speechDropdown.value = 0;
                for (int i = 0; i < speechCultures.Count; i++)
                {
                    if (speechCultures[i] == user.patient.speech)
                    {
                        speechDropdown.value = i;
                        break;
                    }
                }
                // An unexpected value changes nothing, so the "none" default set earlier stays.
                switch (user.patient.neglectSide)
                {
                    case HA_NeglectSide.nsWithout:
                        toggleOKSNone.isOn = true;
                        OnNeglectNoneToggleClicked(true);
                        break;
                    case HA_NeglectSide.nsLeft:
                        toggleOKSLeft.isOn = true;
                        OnNeglectLeftToggleClicked(true);
                        break;
                    case HA_NeglectSide.nsRight:
                        toggleOKSRight.isOn = true;
                        OnNeglectRightToggleClicked(true);
                        break;
                    default:
                        break;
                }
                oKSSpeedSlider.value = user.patient.oksSpeed;
                // The handler is called as well so the looper takes the stored speed.
                OnOKSSliderValueChange(user.patient.oksSpeed);
                // The permission toggles show only when a therapist edits someone other than
                // themself.
                canChangeParamsToogle.gameObject.SetActive(UserDataSaver.instance.UserIsTherapist && user != UserDataSaver.instance.loggedinUser);
                canChangeParamsToogle.isOn = UserDataSaver.instance.choosenUser.patient.CanChangeParams;
                canOpenAllLevelsToggle.gameObject.SetActive(UserDataSaver.instance.UserIsTherapist && user != UserDataSaver.instance.loggedinUser);
                canOpenAllLevelsToggle.isOn = UserDataSaver.instance.choosenUser.patient.CanStartAllDifficulties;
                accessLimitedToggle.gameObject.SetActive(UserDataSaver.instance.UserIsTherapist && user != UserDataSaver.instance.loggedinUser);
                accessLimitedToggle.isOn = user.patient.LimitModuleAccess;
                // Must run after accessLimitedToggle's visibility is set above, because the
                // modules button also depends on that toggle being active.
                OnAccessLimitedToggleChanged(accessLimitedToggle.isOn);
                mousecursorToggle.isOn = user.patient.LargeMousecursor;
                showLeaderboardToggle.isOn = user.patient.ShowLeaderboard;
                showMotivationToggle.isOn = user.patient.ShowMotivation;
                iCDInputField.text = user.patient.ICDCode;
            }
            if (shouldBeVisible)
            {
                ToggleSubscriptionCoverage.isOn = user.TherapistLicenseCoversHomeUsage;
            }
        }
        else
        {
            // New accounts take their view options from the stored defaults that the toggle
            // handlers at the end of this class update.
            mousecursorToggle.isOn = Pref_New_Pat_Large_Mousecursor;
            showLeaderboardToggle.isOn = Pref_New_Pat_Show_Leaderboard;
            showMotivationToggle.isOn = Pref_New_Pat_Show_Motivation;
        }
        centerPanelModuleChoice.SetActive(false);
        patientNameInputField.ActivateInputField();
    }

    /// <summary>
    /// Called on a local email collision and also passed to SaveChoosenUser. It sets backToLogin so
    /// confirming the message leaves the scene. If the scene below on the stack is LoginScene, the
    /// email is memorized for prefill there.
    /// </summary>
    public void HandleEmailAddressAlreadyInUse()
    {
        emailInputField.Select();
        backToLogin = true;
        if (SceneFader.instance.MySceneStackPeek() == "LoginScene")
        {
            UserDataSaver.instance.MemorizedEmail = emailInputField.text;
            DisplayMessage(txt: TextParser.Instance.GetValue("UserExists"));
        }
        else
        {
            DisplayMessage(txt: TextParser.Instance.GetValue("UseAddButton"));
        }
    }

    /// <summary>
    /// Each check that fails focuses its field, shows a message and returns, so the first failing
    /// check wins and nothing is saved.
    /// </summary>
    public void OnContinueButtonClicked()
    {
        // check if all fields are filled in correctly first
        if (!acceptToogle.isOn && !UserDataSaver.instance.UserIsTherapist)
        {
            acceptToogle.Select();
            DisplayMessage(txt: TextParser.Instance.GetValue("AcceptTerms"));
            return;
        }
        // The trimmed name is written back so the saved value is trimmed. For example, "  ab "
        // becomes "ab", whose length of 2 fails.
        patientNameInputField.text = patientNameInputField.text.Trim();
        if (string.IsNullOrEmpty(patientNameInputField.text) || patientNameInputField.text.Length < 3)
        {
            patientNameInputField.Select();
            DisplayMessage(txt: TextParser.Instance.GetValue("WrongName"));
            return;
        }
        // A blank or unparsable year becomes YEAR_OF_BIRTH_UNSET (for example "19x5").
        // IsAllowedYOB then decides whether that is accepted.
        int yOB;
        if (string.IsNullOrEmpty(yOBInputField.text.Trim()))
        {
            yOB = HA_Patient.YEAR_OF_BIRTH_UNSET;
        }
        else if (!Int32.TryParse(yOBInputField.text, out yOB))
        {
            yOB = HA_Patient.YEAR_OF_BIRTH_UNSET;
        }
        if (!HA_Patient.IsAllowedYOB(yOB))
        {
            yOBInputField.Select();
            DisplayMessage(txt: TextParser.Instance.GetValue("WrongYOB"));
            return;
        }
        emailInputField.text = emailInputField.text.Trim();
        // Non-therapists must give a valid email. Therapists may leave it empty, but a filled-in
        // one must be valid.
        if (!string.IsNullOrEmpty(emailInputField.text) || !UserDataSaver.instance.UserIsTherapist)
        {
            if (!GlobalConst.IsValidEmail(emailInputField.text))
            {
                emailInputField.Select();
                DisplayMessage(txt: TextParser.Instance.GetValue("ProvideCorrectEmail"));
                return;
            }
        }
        // Both fields are trimmed before comparing, and the same required-or-valid rule as email
        // applies.
        passwordInputField.text = passwordInputField.text.Trim();
        passwordRepeatInputField.text = passwordRepeatInputField.text.Trim();
        if (!string.IsNullOrEmpty(passwordInputField.text) || !UserDataSaver.instance.UserIsTherapist)
        {
            if (!GlobalConst.IsValidPassword(passwordInputField.text, passwordRepeatInputField.text))
            {
                passwordInputField.Select();
                DisplayMessage(txt: TextParser.Instance.GetValue("PasswordError"));
                return;
            }
        }
        HA_User user = UserDataSaver.instance.choosenUser;
        // A null chosen user means the form is creating a new account.
        bool creatingNewUser = user == null;
        if (creatingNewUser)
        {
            // The duplicate lookup is skipped only for an empty email entered by a therapist.
            if ((!UserDataSaver.instance.UserIsTherapist || emailInputField.text.Length > 0)  // only therapists may not set an Email-Address
                && UserDataSaver.instance.hA_User_Collection.FindUserByEmail(emailInputField.text) != null)
            {
                HandleEmailAddressAlreadyInUse();
                return;
            }
            // Stored in choosenUser at once so SaveChoosenUser saves this new object. The
            // HA_Patient is created linked to it.
            user = UserDataSaver.instance.choosenUser = new HA_User(HA_UserKind.ukPatient);
            user.patient = new HA_Patient(user);
        }

        user.SetUserEmail(emailInputField.text);
        // Leaving the placeholder keeps the current password.
        if (passwordInputField.text != unchanged)
            user.SetUserPassword(passwordInputField.text);
        user.SetUserCode(patientNameInputField.text);
        user.patient.SetYearOfBirth(yOB);
        user.SetUserPhone(patientPhoneInputField.text);
        user.SetUserStreet(streetInputField.text);
        user.SetUserZIP(zIPInputField.text);
        user.SetUserCity(cityInputField.text);
        // The country is taken from the dropdown's visible label text, not its index.
        user.SetUserCountry(countryDropdownLabel.text);
        user.SetUserHasAcceptedTermsOfService(acceptToogle.isOn);
        if (toggleMale.isOn)
            user.patient.SetGender(HA_Gender.gMale);
        else if (toggleFemale.isOn)
            user.patient.SetGender(HA_Gender.gFemale);
        else
            user.patient.SetGender(HA_Gender.gOther);
        if (toggleOKSNone.isOn)
            user.patient.SetNeglectSide(HA_NeglectSide.nsWithout);
        else if (toggleOKSLeft.isOn)
            user.patient.SetNeglectSide(HA_NeglectSide.nsLeft);
        else
            user.patient.SetNeglectSide(HA_NeglectSide.nsRight);
        user.patient.SetOksSpeed(oKSSpeedSlider.value);
        HA_Patient.TherapyReason diseaseReason = (HA_Patient.TherapyReason)diseaseDropdown.value;
        user.patient.SetTherapyReason(diseaseReason);
        // The dropdown index picks the culture from the parallel speechCultures list.
        user.patient.SetSpeech(speechCultures[speechDropdown.value]);
        user.patient.CanChangeParams = canChangeParamsToogle.isOn;
        user.patient.CanStartAllDifficulties = canOpenAllLevelsToggle.isOn;
        user.patient.LimitModuleAccess = accessLimitedToggle.isOn;
        user.patient.LargeMousecursor = mousecursorToggle.isOn;
        user.patient.ShowLeaderboard = showLeaderboardToggle.isOn;
        user.patient.ShowMotivation = showMotivationToggle.isOn;
        user.patient.ICDCode = iCDInputField.text;

        if (ToggleSubscriptionCoverage.gameObject.activeInHierarchy)
        {
            user.TherapistLicenseCoversHomeUsage = ToggleSubscriptionCoverage.isOn;
        }

        // Three outcomes: the save callback, HandleEmailAddressAlreadyInUse passed positionally,
        // and the no-save-needed callback that just goes back. A new user joins the local
        // collections only inside the save callback.
        UserDataSaver.instance.SaveChoosenUser(saveResult => {
            if (creatingNewUser)
            {
                UserDataSaver.instance.hA_User_Collection.hA_Users.Add(user);
                UserDataSaver.instance.hA_Patient_Collection.hA_Patients.Add(user.patient);
            }
            // The scene change waits until the message is confirmed. Therapists go to the patient
            // list with this patient remembered, a new self-registered patient is logged in, and
            // an existing patient goes to module choice.
            DisplayMessage(txt: saveResult.displayMsgTxt, url: saveResult.urlToOpen, toCall: () => {
                if (UserDataSaver.instance.UserIsTherapist)
                {
                    UserDataSaver.instance.loggedinUser.SetLastTreatedPatientUserID(user.userID);
                    SceneFader.instance.LoadScene("PatientListScene");
                }
                else if (creatingNewUser)
                {
                    // Logs in with the credentials just entered. The password field was already
                    // trimmed during validation.
                    StartCoroutine(General.LoginUser(user.userEmail, passwordInputField.text.Trim(), this,
                        loginResult => {
                            if (loginResult.status == LoginResultStatus.Success)
                            {
                                // The locally built user is swapped for the one the login returns.
                                // The login token is memorized so the next start can log in
                                // automatically.
                                UserDataSaver.instance.hA_User_Collection.hA_Users.Remove(user);
                                user = loginResult.user;
                                UserDataSaver.instance.loggedinUser = user;
                                UserDataSaver.instance.choosenUser = user;
                                UserDataSaver.instance.MemorizeLogin = true;
                                UserDataSaver.instance.MemorizedLoginToken = General.LoginToken;
                                SceneFader.instance.LoadScene("ModuleChoiceScene");
                            }
                            else
                            {
                                // On failure this is only logged and the scene stays as it is.
                                Debug.LogError("Error while logging in user that we just created.");
                            }
                        }
                    ));
                }
                else
                {
                    SceneFader.instance.LoadScene("ModuleChoiceScene");
                }
            });
        }, HandleEmailAddressAlreadyInUse, noSaveNeededCallback: () => {
            SceneFader.instance.LoadSceneBefore();
        });
    }

    /// <summary>
    /// Acts only when a toggle turns on, so exclusivity relies on the newly chosen toggle clearing
    /// the others. "None" also resets the speed to 0 and hides the slider.
    /// </summary>
    public void OnNeglectNoneToggleClicked(bool isOn)
    {
        if (isOn)
        {
            bGLooper.SetNeglectSide(HA_NeglectSide.nsWithout);
            oKSSpeedSlider.value = 0.0f;
            OnOKSSliderValueChange(0.0f);
            oKSSpeedSlider.gameObject.SetActive(false);
            oksSliderLabelText.SetActive(false);
            toggleOKSLeft.isOn = false;
            toggleOKSRight.isOn = false;
        }
    }

    /// <summary>
    /// Left and right keep the current speed and only reveal the slider.
    /// </summary>
    public void OnNeglectLeftToggleClicked(bool isOn)
    {
        if (isOn)
        {
            bGLooper.SetNeglectSide(HA_NeglectSide.nsLeft);
            oKSSpeedSlider.gameObject.SetActive(true);
            oksSliderLabelText.SetActive(true);
            toggleOKSNone.isOn = false;
            toggleOKSRight.isOn = false;
        }
    }

    public void OnNeglectRightToggleClicked(bool isOn)
    {
        if (isOn)
        {
            bGLooper.SetNeglectSide(HA_NeglectSide.nsRight);
            oKSSpeedSlider.gameObject.SetActive(true);
            oksSliderLabelText.SetActive(true);
            toggleOKSLeft.isOn = false;
            toggleOKSNone.isOn = false;
        }
    }

    /// <summary>
    /// The preview shows only for a positive speed while the pointer is in the slider. For example,
    /// value 0.5 shows it while hovering, and 0 hides it.
    /// </summary>
    public void OnOKSSliderValueChange(float value)
    {
        bGLooper.SetSpeed(value);
        scrollingBackground.SetActive(value > 0 && mouseIsInSlider);
    }

    /// <summary>
    /// On entering, the preview shows if a neglect side is chosen and the speed is above 0.
    /// </summary>
    public void OnOKSSliderPointerEnter(UnityEngine.EventSystems.BaseEventData value)
    {
        scrollingBackground.SetActive(!toggleOKSNone.isOn && oKSSpeedSlider.value > 0);
        mouseIsInSlider = true;
    }

    public void OnOKSSliderPointerExit(UnityEngine.EventSystems.BaseEventData value)
    {
        scrollingBackground.SetActive(false);
        mouseIsInSlider = false;
    }

    /// <summary>
    /// While the invite panel is open the common escape handling is switched off, so Update's
    /// Cancel handling closes just this panel.
    /// </summary>
    public void OnInviteTherapistButtonClicked()
    {
        if (inviteTherapistPanel.activeInHierarchy)
        {
            inviteTherapistPanel.SetActive(false);
            SceneFader.instance.useCommonEscapeHandler = true;
        }
        else
        {
            inviteTherapistPanel.SetActive(true);
            SceneFader.instance.useCommonEscapeHandler = false;
            inviteTherapistEmailInputField.Select();
        }
    }

    /// <summary>
    /// An invalid therapist email returns with no message and the panel stays open. Otherwise the
    /// panel closes and the patient's own email must be valid before an invitation is sent.
    /// </summary>
    public void OnInviteTherapistLocalButtonClicken()
    {
        inviteTherapistEmailInputField.text = inviteTherapistEmailInputField.text.Trim();
        string emailOfTherapist = inviteTherapistEmailInputField.text;
        if (!GlobalConst.IsValidEmail(emailOfTherapist))
        {
            emailInputField.Select();
            return;
        }
        inviteTherapistPanel.SetActive(false);
        if (!GlobalConst.IsValidEmail(emailInputField.text))
        {
            emailInputField.Select();
            DisplayMessage(txt: TextParser.Instance.GetValue("UseEmailToInvite"));
        }
        else
        {
            // The invitation coroutine is started and the confirmation shows right away, without
            // waiting for its result.
            StartCoroutine(General.InviteTherapist(UserDataSaver.instance.choosenUser, emailOfTherapist));
            DisplayMessage(txt: string.Format(TextParser.Instance.GetValue("InvitationSent"), emailOfTherapist));
        }
    }

    private void Update()
    {
        const string CancelButtonIdentifier = "Cancel";
        // Releasing the Cancel button closes the invite panel while it is open.
        if (Input.GetButtonUp(CancelButtonIdentifier) && inviteTherapistPanel.activeInHierarchy)
        {
            OnInviteTherapistButtonClicked();
        }
    }

    /// <summary>
    /// Opening the terms also turns the acceptance toggle on.
    /// </summary>
    public void OnTOSButtonClicked()
    {
        GlobalConst.OpenInNewTab(TextParser.Instance.GetValue("TermsURL"));
        acceptToogle.isOn = true;
    }

    public void OnMessagePanelButtonClicked()
    {
        messagePanel.gameObject.SetActive(false);
        // backToLogin takes priority: the scene goes back and the pending URL and callback are not
        // run.
        if (backToLogin)
        {
            SceneFader.instance.LoadSceneBefore();
            return;
        }
        if (afterMessagePanelShowURL != null)
            GlobalConst.OpenInNewTab(afterMessagePanelShowURL);
        // Both are cleared after use so a later message cannot run them again.
        afterMessagePanelCallFunc?.Invoke();
        afterMessagePanelCallFunc = null;
        afterMessagePanelShowURL = null;
    }

    /// <summary>
    /// With empty text no panel is shown and the continuation runs at once. For example, a save
    /// result with empty displayMsgTxt goes straight on to the scene load.
    /// </summary>
    private void DisplayMessage(string txt, string url = null, Action toCall = null)
    {
        if (string.IsNullOrEmpty(url))
        {
            afterMessagePanelShowURL = null;
        }
        else
        {
            afterMessagePanelShowURL = url;
        }
        afterMessagePanelCallFunc = toCall;
        if (string.IsNullOrEmpty(txt))
        {
            OnMessagePanelButtonClicked();
        }
        else
        {
            // A single manual check-icon button whose click returns to
            // OnMessagePanelButtonClicked.
            HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription(
                    buttonImage: GlobalConst.CHECK_ICON,
                    buttonText: null,
                    coolDownTime: 0.0f,
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    branding: HeadAppButton.ButtonDescription.Branding.Branded,
                    onClickCallback: OnMessagePanelButtonClicked
                )
            };
            messagePanel.ShowMessage(txt, true, buttonDescriptions);
        }
    }

    public void OnSwitchViewButtonClicked()
    {
        // The clicked button is taken from the event system's current selection and compared with
        // indexes 0–2, so exactly one panel shows when it is one of them.
        GameObject gameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        therapyPanel.SetActive(gameObject.gameObject == switchViewButtons[0].gameObject);
        addressPanel.SetActive(gameObject.gameObject == switchViewButtons[1].gameObject);
        setupPanel.SetActive(gameObject.gameObject == switchViewButtons[2].gameObject);

        // Focus moves to the first field of the newly shown panel.
        if (addressPanel.activeInHierarchy)
            streetInputField.Select();
        if (therapyPanel.activeInHierarchy)
            diseaseDropdown.Select();
        SetSwitchViewButtonTexts();
    }

    private void SetSwitchViewButtonTexts()
    {
        // The label of the button whose panel is active becomes bold, and all others normal.
        for (int buttonNumber = 0; buttonNumber < switchViewButtons.Length; ++buttonNumber)
        {
            Text label = switchViewButtons[buttonNumber].gameObject.GetComponentInChildren<Text>();
            if ((buttonNumber == 0 && therapyPanel.activeInHierarchy)
                || (buttonNumber == 1 && addressPanel.activeInHierarchy)
                || (buttonNumber == 2 && setupPanel.activeInHierarchy))
            {
                label.fontStyle = FontStyle.Bold;
            }
            else
            {
                label.fontStyle = FontStyle.Normal;
            }
        }
    }

    public void OnAccessLimitedToggleChanged(bool isOn)
    {
        // The modules button needs both limited access switched on and the toggle itself visible.
        modulesButton.SetActive(isOn && accessLimitedToggle.gameObject.activeInHierarchy);
    }

    public void OnModuleButtonClicked()
    {
        // An empty module list means all modules, so it is first filled with every module from
        // ATFO up to the last module (Unknown follows it).
        if (String.IsNullOrEmpty(UserDataSaver.instance.choosenUser.patient.AccessibleModules))
        {
            // Relies on the enum order: every value from ATFO up to, but not including, Unknown is
            // added.
            for (GlobalConst.HA_TrainModule module = GlobalConst.HA_TrainModule.ATFO; module < GlobalConst.HA_TrainModule.Unknown; ++module)
            {
                UserDataSaver.instance.choosenUser.patient.AddAccessibleModule(module);
            }
        }
        centerPanelModuleChoice.SetActive(true);
        // Old entries are destroyed before the lists are rebuilt. Unity's Destroy takes effect at
        // the end of the frame.
        foreach (Transform accessibleModuleTransform in accessibleModulesList)
            Destroy(accessibleModuleTransform.gameObject);
        foreach (Transform inaccessibleModuleTransform in inaccessibleModulesList)
            Destroy(inaccessibleModuleTransform.gameObject);
        // Panels are created in module-group order, each placed in the accessible or inaccessible
        // list. Their callbacks change the patient's module list directly, before any save.
        foreach (List<GlobalConst.HA_TrainModule> groupList in GlobalConst.MODULE_GROUP_MEMBERS)
        {
            foreach (GlobalConst.HA_TrainModule module in groupList)
            {
                GameObject newModulePanel = null;
                if (UserDataSaver.instance.choosenUser.patient.IsInAccessibleModules(module))
                {
                    newModulePanel = Instantiate(patientEditModulePanelPrefab, accessibleModulesList);
                }
                else
                {
                    newModulePanel = Instantiate(patientEditModulePanelPrefab, inaccessibleModulesList);
                }
                newModulePanel.GetComponent<PatientEditModulePanelScript>().
                    InitializeModulePanel(module, accessibleModulesList, inaccessibleModulesList,
                        (GlobalConst.HA_TrainModule inaccecibleModule) => { UserDataSaver.instance.choosenUser.patient.SubAccessibleModule(inaccecibleModule); },
                        (GlobalConst.HA_TrainModule accecibleModule) => { UserDataSaver.instance.choosenUser.patient.AddAccessibleModule(accecibleModule); });
            }
        }
    }

    public void OnMousecursorToggleChanged(bool isOn)
    {
        // The default for new patients is updated when no user is chosen, or when the value
        // differs from the patient's stored one. Syncing the toggle to the stored value therefore
        // leaves the default alone. For example, with a stored true and isOn true, nothing is
        // written.
        if (UserDataSaver.instance.choosenUser == null
            || (UserDataSaver.instance.choosenUser.patient != null
            && UserDataSaver.instance.choosenUser.patient.LargeMousecursor != isOn))
        {
            GlobalConst.Pref_New_Pat_Large_Mousecursor = isOn;
        }
    }

    public void OnShowLeaderboardToggleChanged(bool isOn)
    {
        // Same rule as the mouse-cursor handler, for the leaderboard default.
        if (UserDataSaver.instance.choosenUser == null
            || (UserDataSaver.instance.choosenUser.patient != null
            && UserDataSaver.instance.choosenUser.patient.ShowLeaderboard != isOn))
        {
            GlobalConst.Pref_New_Pat_Show_Leaderboard = isOn;
        }
    }

    public void OnShowMotivationToggleChanged(bool isOn)
    {
        // Same rule as the mouse-cursor handler, for the motivation default.
        if (UserDataSaver.instance.choosenUser == null
            || (UserDataSaver.instance.choosenUser.patient != null
            && UserDataSaver.instance.choosenUser.patient.ShowMotivation != isOn))
        {
            GlobalConst.Pref_New_Pat_Show_Motivation = isOn;
        }
    }
}
