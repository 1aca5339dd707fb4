/*
 * Drives the screen for registering a new therapist account or editing the logged-in one. Start
 * picks the scene to return to and the position of the ZIP field, then FillUserData fills the
 * inputs from one-time prefill values and from the logged-in user. OnContinueButtonClicked
 * validates the inputs, writes them into an HA_User, applies or clears the self-training setting
 * and saves. For a new user it logs in afterwards before moving to the patient list. Messages go
 * through DisplayMessage, which stores a URL and a callback that OnMessagePanelButtonClicked runs
 * when the panel is dismissed, unless backToLogin sends the user to LoginScene first.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserEditSceneScript : MonoBehaviour {
    public InputField emailInputField;
    public InputField passwordInputField;
    public InputField passwordRepeatInputField;
    public InputField facilityInputField;
    public InputField therapistPhoneInputField;
    public InputField therapistNameInputField;
    public InputField therapistStreetInputField;
    public InputField therapistZIPInputField;
    public InputField therapistCityInputField;
    public GameObject messagePanel;
    public GameObject teamButton;
    public GameObject logoButton;
    public Toggle acceptToogle;
    public Text logoImageIdText;
    public Text headlineText;
    public Text countryDropdownLabel;
    public Slider logoSizeSlider;
    public Transform zIPPanel;
    public Dropdown countryDropdown;
    public Toggle selfTrainingToggle;
    public Button OpenTosButton;
    /// <summary>
    /// Set when the email is already in use. It makes the next message dismissal load LoginScene
    /// instead of running the stored follow-up.
    /// </summary>
    private bool backToLogin;
    /// <summary>
    /// Placeholder shown in both password fields for an existing user. A new password is set only
    /// when the field no longer holds this text, so typing exactly this text leaves the password as
    /// it was.
    /// </summary>
    private string unchanged = "unchanged";
    /// <summary>
    /// Therapist ID obtained when the self-training toggle is switched on. It is applied only when
    /// the form is saved, and cleared when the toggle is switched off.
    /// </summary>
    private string SelfTrainingTherapistTokenToSet;
    
    // Use this for initialization
    void Start () {
        TextParser.Instance.InitalizeScene("HeadApp");

        // The message methods below use this reference, so they rely on Start having run.
        messageScript = messagePanel.GetComponent<TMPMessagePanel>();

        //are we comming from loginscene? if so, mark page as new registration
        if (SceneFader.instance.SceneToReturn == "LoginScene") {
            headlineText.text = headlineText.text + " " + TextParser.Instance.GetValue("PatientEditScene", "HeadAppRegistrationAdd");
        }

        if (UserDataSaver.instance.loggedinUser == null) {
            //if nobody logged in create new user and go back to login scene
            SceneFader.instance.ReplaceSceneToReturn("LoginScene");
        }
        else {
            //if we just edit our user old user, we should be able to go back without a new login
            SceneFader.instance.ReplaceSceneToReturn("PatientListScene");
        }

        // For the de-DE locale the ZIP panel becomes the first of its siblings, otherwise the
        // last, which moves where it appears among the address fields.
        if (GlobalConst.GetSystemUnityLocale() == "de-DE") {
            zIPPanel.SetAsFirstSibling();
        }
        else {
            zIPPanel.SetAsLastSibling();
        }

        FillUserData();
    }

    /// <summary>
    /// fills the text fields with the user data
    /// </summary>
    private void FillUserData() {
        // Prefill values are consumed once: each is cleared after copying. For a logged-in user
        // the email set below overrides the prefill.
        if (!string.IsNullOrEmpty(RegisterData.EmailPrefillValue)) {
            emailInputField.text = RegisterData.EmailPrefillValue;
            RegisterData.EmailPrefillValue = "";
        }
        if (!string.IsNullOrEmpty(RegisterData.PasswordPrefillValue)) {
            passwordInputField.text = RegisterData.PasswordPrefillValue;
            RegisterData.PasswordPrefillValue = "";
        }

        HA_User user = UserDataSaver.instance.loggedinUser;
        ObdaRo.PaymentCountry.FillDropDown(countryDropdown, user);

        if (user != null) {
            emailInputField.text = user.userEmail;
            //we do not display the real password for security reasons, only placeholder special value
            passwordInputField.text = unchanged;
            passwordRepeatInputField.text = unchanged;
            facilityInputField.text = user.userFacility;
            therapistPhoneInputField.text = user.userPhone;
            therapistNameInputField.text = user.userCode;
            therapistStreetInputField.text = user.userStreet;
            therapistZIPInputField.text = user.userZIP;
            therapistCityInputField.text = user.userCity;
            // SetValueWithoutNotify keeps the slider's change listeners from firing while the form
            // is being filled.
            logoSizeSlider.SetValueWithoutNotify(user.TherapistLogoWidthPercent);
            // The self-training toggle is shown only for PatientAtClinicAndHome coverage. If the
            // assignment below reaches OnSelfTrainingToggleChanged, the value equals the stored
            // device setting and the handler returns at once.
            selfTrainingToggle.gameObject.SetActive(user.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome);
            selfTrainingToggle.isOn = SelfTrainingPrefs.IsSelftrainingDevice;
        }
        else {
            selfTrainingToggle.gameObject.SetActive(false);
            selfTrainingToggle.isOn = false;
        }

        // Terms count as accepted for an existing user. A new user must tick the box.
        acceptToogle.isOn = (UserDataSaver.instance.loggedinUser != null);

        teamButton.SetActive(false);
        logoButton.SetActive(user != null);
    }

    /// <summary>
    /// Remembers the typed email and sets backToLogin, so dismissing the message leaves for
    /// LoginScene. It is also passed to SaveLoggedinUser as that method's second callback.
    /// </summary>
    private void HandleEmailAddressInUse() {
        emailInputField.Select();
        DisplayMessage(TextParser.Instance.GetValue("UserExists"));
        UserDataSaver.instance.MemorizedEmail = emailInputField.text;
        backToLogin = true;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: terms accepted, then email format, then
    /// password together with its repeat. Each failure selects the field concerned and shows a
    /// message. Email and password are trimmed and written back into their fields before they are
    /// checked.
    /// </summary>
    public void OnContinueButtonClicked() {
        if (!acceptToogle.isOn) {
            acceptToogle.Select();
            DisplayMessage(TextParser.Instance.GetValue("AcceptTerms"));
            return;
        }

        emailInputField.text = emailInputField.text.Trim();
        if (!GlobalConst.IsValidEmail(emailInputField.text)) {
            emailInputField.Select();
            DisplayMessage(TextParser.Instance.GetValue("ProvideCorrectEmail"));
            return;
        }

        passwordInputField.text = passwordInputField.text.Trim();
        if (!GlobalConst.IsValidPassword(passwordInputField.text, passwordRepeatInputField.text)) {
            passwordInputField.Select();
            DisplayMessage(TextParser.Instance.GetValue("PasswordError"));
            return;
        }

        // Decided before the new HA_User is created, so the save callback below can still tell
        // that this was a registration.
        bool creatingNewUser = (UserDataSaver.instance.loggedinUser == null);
        if (creatingNewUser) {
            // Check for email-collision only on save (not on login)
            if (UserDataSaver.instance.hA_User_Collection.FindUserByEmail(emailInputField.text) != null) {
                HandleEmailAddressInUse();
                return;
            }

            // Only therapist accounts are created from this screen. The new object becomes the
            // logged-in user before it is saved.
            UserDataSaver.instance.loggedinUser = new HA_User(HA_UserKind.ukTherapist);
        }

        HA_User loggedinUser = UserDataSaver.instance.loggedinUser;
        loggedinUser.SetUserEmail(emailInputField.text);
        if (passwordInputField.text != unchanged) {
            loggedinUser.SetUserPassword(passwordInputField.text);
        }

        loggedinUser.SetUserFacility(facilityInputField.text);
        loggedinUser.SetUserPhone(therapistPhoneInputField.text);
        loggedinUser.SetUserCode(therapistNameInputField.text);
        loggedinUser.SetUserStreet(therapistStreetInputField.text);
        loggedinUser.SetUserZIP(therapistZIPInputField.text);
        loggedinUser.SetUserCity(therapistCityInputField.text);
        loggedinUser.SetUserCountry(countryDropdownLabel.text);
        loggedinUser.SetUserHasAcceptedTermsOfService(acceptToogle.isOn);

        // Every save from this screen sets the patient limit to 10.
        loggedinUser.SetMaxPatientCount(10);

        // The slider value is rounded to a whole percent.
        loggedinUser.TherapistLogoWidthPercent = Mathf.RoundToInt(logoSizeSlider.value);

        // A staged token is applied on save; with the toggle off, self-training is cleared on this
        // device. This happens on every save, not only when the toggle was changed.
        if (!string.IsNullOrEmpty(SelfTrainingTherapistTokenToSet)) {
            SelfTrainingPrefs.Set(loggedinUser, SelfTrainingTherapistTokenToSet);
        }
        else if (!selfTrainingToggle.isOn) {
            SelfTrainingPrefs.Unset();
        }
        
        // Nothing is sent when no setter marked the user as changed. The screen then moves
        // straight on.
        if (loggedinUser.GetDataSetChanged()) {
            UserDataSaver.instance.SaveLoggedinUser(
                saveResult => {
                    // The save message is shown first. Its follow-up runs only when the panel is
                    // dismissed, or at once when the message text is empty.
                    DisplayMessage(saveResult.displayMsgTxt, saveResult.urlToOpen, () => {
                        //IF creating a new user we need to log back in - getting a login-key only after save - we cant autologin
                        if (creatingNewUser) {
                            // The login runs as a coroutine on this MonoBehaviour and reads the
                            // password from the field again, trimmed, at the moment the message is
                            // dismissed.
                            StartCoroutine(ObdaRo.General.LoginUser(loggedinUser.userEmail, passwordInputField.text.Trim(), this, (ObdaRo.LoginResult loginResult) => {
                                if (loginResult.status == ObdaRo.LoginResultStatus.Success) {
                                    //Store the logged-in user for later retrieval by other scenes.
                                    UserDataSaver.instance.loggedinUser = loginResult.user;

                                    //Add to the collection file so when our CSV data is loaded in the PatientListScene this data won't replace it.
                                    UserDataSaver.instance.hA_User_Collection.hA_Users.Add(UserDataSaver.instance.loggedinUser);

                                    //Memorize next login automatically
                                    UserDataSaver.instance.MemorizeLogin = true;
                                    UserDataSaver.instance.MemorizedLoginToken = ObdaRo.General.LoginToken;

                                    //Start the next scene.
                                    LoadNextScene();
                                }
                                else {
                                    // This path shows the message directly on the message script
                                    // rather than through DisplayMessage. It therefore stores no
                                    // URL or follow-up, and the user stays on this screen.
                                    Debug.LogError("Error while logging in user that we just created.");
                                    string message;
                                    switch (loginResult.status) {
                                        case ObdaRo.LoginResultStatus.UnknownEMail:
                                            message = TextParser.Instance.GetValue("ProvideCorrectEmail");
                                            break;
                                        case ObdaRo.LoginResultStatus.WrongPassword:
                                            message = TextParser.Instance.GetValue("PasswordError"); //this should not happen as we just sucessfuly created password
                                            // Both password fields are cleared so the user enters
                                            // the password again.
                                            passwordInputField.text = "";
                                            passwordRepeatInputField.text = "";
                                            break;
                                        default:
                                            message = TextParser.Instance.GetValue("LoginScene", "BadConnectionPleaseRetry");
                                            break;
                                    }
                                    messageScript.ShowMessage(message, true, null, 0f, 0, 0, TMPro.TextAlignmentOptions.Center);
                                }
                            }));
                        }
                        else {
                            //no new user => autologin works
                            LoadNextScene();
                        }
                    });
                },
                HandleEmailAddressInUse
            );
        }
        else {
            LoadNextScene();
        }
    }

    private void LoadNextScene() {
        SceneFader.instance.LoadScene("PatientListScene");
    }

    public void OnTOSButtonClicked() {
        // Opening the terms also ticks the acceptance toggle.
        GlobalConst.OpenInNewTab(TextParser.Instance.GetValue("TermsURL"));
        acceptToogle.isOn = true;
    }

    public void OnTeamButtonClicked() {
    }

    public void OnMessagePanelButtonClicked() {
        // Hides the panel first. With backToLogin set it loads LoginScene, and the stored URL and
        // callback are neither run nor cleared. Otherwise it opens the URL, runs the callback,
        // then clears both so a later message does not repeat them.
        messagePanel.SetActive(false);
        if (backToLogin) {
            SceneFader.instance.LoadScene("LoginScene");
            return;
        }
        if (afterMessagePanelShowURL != null) {
            GlobalConst.OpenInNewTab(afterMessagePanelShowURL);
        }
        if (afterMessagePanelCallFunc != null) {
            afterMessagePanelCallFunc();
        }
        afterMessagePanelCallFunc = null;
        afterMessagePanelShowURL = null;
    }

    private TMPMessagePanel messageScript;

    private System.Action afterMessagePanelCallFunc;

    private string afterMessagePanelShowURL;
    private void DisplayMessage(string displayMsgTxt, string urlToOpen = null, System.Action toCallAfterMessage = null) {
        // An empty URL is stored as null.
        if (string.IsNullOrEmpty(urlToOpen)) {
            afterMessagePanelShowURL = null;
        }
        else {
            afterMessagePanelShowURL = urlToOpen;
        }
        afterMessagePanelCallFunc = toCallAfterMessage;

        // With no text the panel is skipped and the dismissal handler is called directly. That
        // runs the follow-up at once and still applies backToLogin.
        if (string.IsNullOrEmpty(displayMsgTxt)) {
            OnMessagePanelButtonClicked();
        }
        else {
            // A single manual-continue button whose click calls OnMessagePanelButtonClicked, so
            // every dismissal goes through the same follow-up path.
            HeadAppButton.ButtonDescription[] buttons = new HeadAppButton.ButtonDescription[] {
                    new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TextParser.Instance.GetValue("WebGLInstallChrome"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked)
                };

            messageScript.ShowMessage(displayMsgTxt, true, buttons, 0f, 0, 0, TMPro.TextAlignmentOptions.Center);
        }
    }

    public void OnSelfTrainingToggleChanged(bool newVal) {
        // Switching to the state already stored on the device does nothing.
        if (newVal == SelfTrainingPrefs.IsSelftrainingDevice) {
            return;
        }

        // Switching off drops any staged ID. A later save with the toggle off then calls
        // SelfTrainingPrefs.Unset.
        if (!newVal) {
            SelfTrainingTherapistTokenToSet = null;
            return;
        }

        // Switching on shows the loading panel while a coroutine fetches a therapist ID. The ID is
        // staged in SelfTrainingTherapistTokenToSet and applied only when OnContinueButtonClicked
        // saves.
        SceneFader.instance.ShowLoadingPanel(0);
        StartCoroutine(ObdaRo.General.PrepareSelfTrainingLogin((selfTrainingTherapistID) => {
            SceneFader.instance.HideLoadingPanel();
            SelfTrainingTherapistTokenToSet = selfTrainingTherapistID;
        }));
    }
}
