using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using TMPro;
using UnityEngine.Events;
using System.Globalization;
using System.Threading;
using UnityEngine.Networking;

public class LoginSceneScript : MonoBehaviour
{
    public HeadAppButton eyeButton;
    public TMP_InputField emailInputField;
    public TMP_InputField passwordInputField;
    public TMP_InputField emailRetypeInputField;
    public InputField serverAddressInputField;
    public InputField userChangePasswordInputField;
    public Button serverAddressOKButton;
    public Toggle rememberMeCheckbox;
    public Toggle changeUserKindCheckbox;
    public GameObject panelMessage;
    public GameObject termsOfServiceAcceptPanel;
    public GameObject lowerButtonsPanel;
    public GameObject panelConfirmEmail;
    public GameObject panelVersionChoice;
    public GameObject twoButtonPanel;
    public GameObject areYouSurePanel;
    public GameObject changeVersionButton;
    public GameObject changeServerButton;
    public TMPMessagePanel tmpMessagePanel;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI versionInfoText;
    public TextMeshProUGUI welcomeText;
    public TextMeshProUGUI versionText;
    public Text homeVersionButtonText;
    public Text proVersionButtonText;
    public TextMeshProUGUI youEmailText;
    public TextMeshProUGUI PatIDLabelText;
    public RectTransform leftSidePanel;
    public GameObject rightSideStandardPanel;
    public GameObject rightSideSelftrainingPanel;
    public TMP_InputField patIDInputField;
    public TextMeshProUGUI patIDErrorText;
    public TextMeshProUGUI patIDInputFieldPlaceholder;
    public Button patIDLoginButton;
    public Button SelfTrainingToTheraLoginButton;
    public GameObject completeScreenPanel;
	public GameObject applePanel;


	private int showPatIDErrorWaitTime = 1;

    private bool fieldIsMissing()
    {
        if (eyeButton == null ||
            emailInputField == null || passwordInputField == null ||
            rememberMeCheckbox == null)
        {
            Debug.LogError("passwordInputField or emailInputField or rememberMeCheckbox not set in inspector");
            return true;
        }
        return false;
    }

	private void Awake()
    {
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo (GlobalConst.GetSystemUnityLocale ());
        Debug.Log ("CurrentThread.CurrentCulture: " + Thread.CurrentThread.CurrentCulture.Name);
    }

    // Start is called before the first frame update
    void Start ()
    {
        Debug.Log ($"SystemInfo deviceName: {SystemInfo.deviceName}\n" +
            $"operatingSystem: {SystemInfo.operatingSystem}\n" +
            $"systemMemorySize {SystemInfo.systemMemorySize}\n" +
            $"graphicsMemorySize: {SystemInfo.graphicsMemorySize}\n" +
            $"maxTextureSize: {SystemInfo.maxTextureSize}");

        UpdateVersionInfoText ();

		if (this.fieldIsMissing())
        {
            return;
        }

        changeVersionButton.SetActive (true);
        changeServerButton.SetActive (false);
		applePanel.SetActive(false);

		TextParser.Instance.InitalizeScene ("HeadApp", true, TextParser.TTSButtonKind.Visible);
		SceneFader.instance.ForgetScenesToReturn ();

        // don't break login by waiting for answer:
        SelfUpdater.StartSelfUpdateChecking (SceneFader.instance);

        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);

		ContinueStart ();
    }

    private void ContinueStart()
    {
        if (!UserDataSaver.instance.VersionKindIsKnown)
        {
            OnChangeVersionButtonClicked ();
            return;
        }

        panelVersionChoice.SetActive(false);

        eyeButton.Icon = GlobalConst.EYE_ICON;
        passwordInputField.contentType = TMP_InputField.ContentType.Password;
        
        rememberMeCheckbox.isOn = UserDataSaver.instance.MemorizeLogin;
        string emailInMemory = UserDataSaver.instance.MemorizedEmail;
        
        Debug.Log (String.Format ("setting email: {0} (length: {1})", emailInMemory, emailInMemory.Length));

        this.emailInputField.text = emailInMemory;
        // HACK for iOS: toggle visibility to leverage the bug that
        //               makes the HitPosition only update when visibility is toggled:
        emailInputField.textComponent.enabled = false;
        Canvas.ForceUpdateCanvases ();
        emailInputField.textComponent.enabled = true;
        this.SelectEmailInputField ();

        if (!rememberMeCheckbox.isOn)
        {
            DoHandleLogout ();
        }

        this.StartupAutologinOnline ();
    }

    private void StartupAutologinHomeOffline()
    {
    }

    private void ShowMessageAndQuit(string msg)
    {
        HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
            delegate ()
            {
                ApplicationQuit();
            })
        };
        tmpMessagePanel.ShowMessage(msg, true, messageButtons);
    }

    private void StartupAutologinProOffline()
    {
    }

    private void StartupAutologinOnline()
    {
        if (UserDataSaver.instance.DoAutoLogin &&
            rememberMeCheckbox.isOn &&
            !String.IsNullOrEmpty (UserDataSaver.instance.MemorizedLoginToken) &&
            !SelfTrainingPrefs.IsSelftrainingDevice)
        {
            // login user from last time:
            SceneFader.instance.ShowLoadingPanel(0f);
            StartCoroutine (UserDataSaver.instance.LoadUserDataFromLastTime (
                delegate (ObdaRo.ReadUserSuccessResult loadUserRes)
                {
                    Debug.Log("Successfully logged in user from last time: " + loadUserRes.user.userID);
                    SceneFader.instance.HideLoadingPanel();

                    if (!String.IsNullOrWhiteSpace (loadUserRes.displayMsgTxt))
                    {
                        this.ShowLoginResult (loadUserRes.displayMsgTxt, loadUserRes.urlToOpen);
                    }
                    else
                    {
                        this.OnLoginButtonClicked (loadUserRes.user.userID);
                    }
                }
                ,
                delegate ()
                {
                    Debug.LogError("Failed to continue session from last time. Forcing user to log in again.");
                    SceneFader.instance.HideLoadingPanel();

                    DoHandleLogout ();
                }));
        }
        else if (SelfTrainingPrefs.IsSelftrainingDevice)
        {
            rightSideStandardPanel.SetActive(false);
            rightSideSelftrainingPanel.SetActive(true);
            patIDInputField.Select();
            patIDErrorText.text = "";
        }
        else
        {
            rightSideStandardPanel.SetActive(true);
            rightSideSelftrainingPanel.SetActive(false);

            // if email is already known, jump into pw input field:
            if (!System.String.IsNullOrEmpty (emailInputField.text))
            {
                EventSystem.current.SetSelectedGameObject (passwordInputField.gameObject, null);
                passwordInputField.OnPointerClick (new PointerEventData (EventSystem.current));
            }
        }

        SetWelcomeText ();
    }

    /// <summary>
    /// Quits the application, or closes the editor in editor mode.
    /// </summary>
    public static void ApplicationQuit()
    {
#if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
#else
        Application.Quit();
#endif
    }

    private void SetWelcomeText()
    {
        if (UserDataSaver.instance.ProfessionalVersion)
        {
            TextParser.Instance.SetTextToMarker(welcomeText, "Welcome Text ProfVersion");
            versionText.text = TextParser.Instance.GetValue ("Pro Version Text");
        }
        else
        {
            string marker = "Welcome Text PatVersion";
            if (SelfTrainingPrefs.IsSelftrainingDevice)
            {
                marker += "Selftraining";
            }
            TextParser.Instance.SetTextToMarker(welcomeText, marker);
            versionText.text = TextParser.Instance.GetValue ("Home Version Text");
        }

        if (!rememberMeCheckbox.isOn ||
            string.IsNullOrEmpty (UserDataSaver.instance.MemorizedLoginToken))
        {
            TextParser.Instance.SpeakTextOfAllChilds(leftSidePanel.gameObject);
        }
    }

    public void OnShowPasswordButtonClicked()
    {
        if (this.fieldIsMissing())
        {
            return;
        }

        if (eyeButton.Icon == GlobalConst.EYE_ICON)
        {
            eyeButton.Icon = GlobalConst.EYE_SLASH_ICON;
            passwordInputField.contentType = TMP_InputField.ContentType.Standard;
            passwordInputField.Select();
        }
        else
        {
            eyeButton.Icon = GlobalConst.EYE_ICON;
            passwordInputField.contentType = TMP_InputField.ContentType.Password;
            passwordInputField.Select();
        }
    }

	private void InnerLoginUser(HA_User loggedinUser, bool isSelfTrainingLogin = false)
    {
        if (loggedinUser.userEmailConfirmDate > System.DateTime.MinValue &&
            loggedinUser.userEmailConfirmDate < DateTime.Now &&
            !String.IsNullOrEmpty (loggedinUser.userEmail) && !isSelfTrainingLogin)
        {
            UserDataSaver.instance.loggedinUser = loggedinUser;    // the confirmation e-mail is resent for him
            AskForEmailConfirmation (loggedinUser.userEmail);
        }
        else
        {
            // remember login if wanted:
            UserDataSaver.instance.MemorizedLoginToken = rememberMeCheckbox.isOn ? ObdaRo.General.LoginToken : null;

            UserDataSaver.instance.loggedinUser = loggedinUser;
            if (loggedinUser.userKind == HA_UserKind.ukPatient)
            {
                // a patient trains himself: he is the chosen user
                UserDataSaver.instance.choosenUser = loggedinUser;
            }

            if (UserDataSaver.instance.loggedinUser.userHasAcceptedTermsOfService || isSelfTrainingLogin)
            {
                if (loggedinUser.userKind == HA_UserKind.ukPatient)
                {
                    SceneFader.instance.LoadScene("ModuleChoiceScene");
                }
                else             // user is therapist
                {
                    SelfTrainingPrefs.HandleTherapistLogin (loggedinUser);

                    SceneFader.instance.LoadScene("PatientListScene");
                }
            }
            else
            {
                lowerButtonsPanel.SetActive(false);
                termsOfServiceAcceptPanel.SetActive(true);
            }
        }
    }


	/// <summary>
	/// Mobile EvnoRios first update EvnoRio's then let the user login
	/// </summary>
	public void OnLoginButtonClickedUI()
    {
        if (SelfUpdater.ShouldShowAgressiveUpdateOffer ())
        {
            // we are on mobile, where agressive updating needs to be enforced; let the user update if they want to:

            HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription (GlobalConst.CHECK_ICON, TextParser.Instance.GetValue ("InstallSelfUpdateNow"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate ()
                {
                    SelfUpdater.StartUpdateInstaller ();
                    ApplicationQuit ();
                }),
                new HeadAppButton.ButtonDescription (GlobalConst.PROHIBIT_ICON, TextParser.Instance.GetValue ("SkipSelfUpdate"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate ()
                {
                    SelfUpdater.UserWantsToSkipUpdate ();
                    this.OnLoginButtonClicked ();
                })
            };
            tmpMessagePanel.ShowMessage (TextParser.Instance.GetValue ("SelfUpdateStartingNow"), true, messageButtons);
        }
        else
        {
            // desktop: just login
            OnLoginButtonClicked ();
        }
    }

    private void ProcessLoginResult(ObdaRo.LoginResult loginResult, bool isSelfTrainingLogin = false)
    {
        SceneFader.instance.HideLoadingPanel();
        
        if (loginResult.status == ObdaRo.LoginResultStatus.UnknownEMail)
        {
            // unknown email - pre-fill registration form:
            RegisterData.EmailPrefillValue = emailInputField.text;
            RegisterData.PasswordPrefillValue = passwordInputField.text;
            this.ShowUnknownEmailMsg ();
        }
        else if (loginResult.status == ObdaRo.LoginResultStatus.WrongPassword)
        {
            // Correct email, but password didn't match
            this.ShowWrongPasswordMsg ();
        }
        else if (loginResult.status == ObdaRo.LoginResultStatus.OtherConnectionProblem)
        {
            if (String.IsNullOrEmpty (loginResult.displayMsgTxt))
            {
                loginResult.displayMsgTxt = String.Format (TextParser.Instance.GetValue ("BadConnectionPleaseRetry"), loginResult.detailedErrorMsg);
            }
            
            this.ShowLoginResult (loginResult.displayMsgTxt, loginResult.urlToOpen);
        }
        else if (loginResult.status == ObdaRo.LoginResultStatus.UnknownSelfTrainingLoginID)
        {
            StartCoroutine (this.ShowPatIDError ("PatID LoginError Unknown"));
        }
        else
        {
            // login OK:
            Debug.Log("Successfully logged in " + loginResult.user.userID.Val);
            UserDataSaver.instance.hA_User_Collection.AddOrReplaceByID (loginResult.user);
            UserDataSaver.instance.hA_Patient_Collection.AddOrReplaceByID (loginResult.user.patient);

            if (!String.IsNullOrWhiteSpace (loginResult.displayMsgTxt))
            {
                this.ShowLoginResult (loginResult.displayMsgTxt, loginResult.urlToOpen);
            }
            else
            {
                InnerLoginUser (loginResult.user, isSelfTrainingLogin);
            }
        }
    }

    /// <param name="alreadyLoggedInUserID">if set: avoid server communication because the user is already authorized</param>
    public void OnLoginButtonClicked(HA_DataID alreadyLoggedInUserID = null)
    {
        if (this.fieldIsMissing())
        {
            return;
        }

        string emailInputString = emailInputField.text = emailInputField.text.Trim().ToLower();
        passwordInputField.text = passwordInputField.text.Trim();
        
        if (alreadyLoggedInUserID != null && alreadyLoggedInUserID.IsSet ())
        {
            HA_User alreadyLoggedInUser = UserDataSaver.instance.hA_User_Collection.FindUserByID (alreadyLoggedInUserID);
            this.InnerLoginUser (alreadyLoggedInUser);
        }
        else
        {
            // email must be known, even if we are not logging in right now:
            if (UserDataSaver.instance.MemorizedEmail != emailInputString)
            {
                UserDataSaver.instance.MemorizedEmail = emailInputString;
                UserDataSaver.instance.MemorizedLoginToken = null;
            }
            
            if (emailInputString == "")
            {
                tmpMessagePanel.FadeMessage (TextParser.Instance.GetValue ("EmptyEmailField"));
                return;
            }

            if (passwordInputField.text == "")
            {
                tmpMessagePanel.FadeMessage (TextParser.Instance.GetValue ("EmptyPasswordField"));
                return;
            }

            // change game view to Loading:
            SceneFader.instance.ShowLoadingPanel();

            StartCoroutine (ObdaRo.General.LoginUser (emailInputString, passwordInputField.text, this,
            delegate (ObdaRo.LoginResult loginResult)
            {
                this.ProcessLoginResult(loginResult);
            })
            );
        }
    }

    public void OnRememberMeChanged(bool onOff)
    {
		UserDataSaver.instance.MemorizeLogin = onOff;
    }

    public void OnForgottenPasswordButtonClicked()
    {
        string email = emailInputField.text.Trim ().ToLower ();

        if (String.IsNullOrEmpty (email))
        {
            tmpMessagePanel.ShowMessage (TextParser.Instance.GetValue ("EmptyEmailField"));
            return;
        }

        StartCoroutine (ObdaRo.General.SendPasswordResetEmail (email,
        delegate (bool doDisplayCustomTxtMsg, string customTxtMsg, bool openBrowser, string url)
        {
            HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription (GlobalConst.CHECK_ICON, null, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate ()
                {
                    if (openBrowser)
                    {
                        GlobalConst.OpenInNewTab (url);
                    }

                    tmpMessagePanel.gameObject.SetActive (false);
                })
            };

            if (doDisplayCustomTxtMsg)
            {
                tmpMessagePanel.ShowMessage (customTxtMsg, true, messageButtons);
            }
            else
            {
                tmpMessagePanel.ShowMessage (TextParser.Instance.GetValue ("PasswortResetLinkSent"), true, messageButtons);
            }
        },
        delegate ()
            {
                HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
                    new HeadAppButton.ButtonDescription (GlobalConst.CHECK_ICON, TextParser.Instance.GetValue ("EmailPasswordRetry"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
                    delegate ()
                    {
                        tmpMessagePanel.gameObject.SetActive (false);
                    }),
                    new HeadAppButton.ButtonDescription (GlobalConst.EMPTY_FILE_ICON, TextParser.Instance.GetValue ("EmailPasswordRegister"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
                    delegate ()
                    {
                        this.OnRegisterButtonClicked ();
                    })
                };
                tmpMessagePanel.ShowMessage (String.Format(TextParser.Instance.GetValue ("UnknownEmail"), email), true, messageButtons);
            })
        );
    }

    public void OnLoginGoogleButtonClicked()
    {
        tmpMessagePanel.ShowMessage("Ein Login über Google wird bald zur Verfügung stehen");
    }
    
    public void OnLoginFacebookButtonClicked()
    {
        tmpMessagePanel.ShowMessage("Ein Login über Facebook wird bald zur Verfügung stehen");
    }

    public void DoHandleLogout()
    {
        UserDataSaver.instance.MemorizedLoginToken = null;
        UserDataSaver.instance.choosenUser = null;
        UserDataSaver.instance.loggedinUser = null;

        // clear all user data that are not already cleared in CleanupPlayerPrefs:
        if (SMEMDataSaver.instance != null)
        {
            SMEMDataSaver.instance.HandleLogout();
        }
        if (ATFODataSaver.instance != null)
        {
            ATFODataSaver.instance.HandleLogout();
        }
        if (EYEWDataSaver.instance != null)
        {
            EYEWDataSaver.instance.HandleLogout ();
        }

        StartCoroutine (ObdaRo.General.LogoutUser ());
    }

    public void OnRegisterButtonClicked()
    {
        this.DoHandleLogout();
        if (UserDataSaver.instance.ProfessionalVersion)
        {
            SceneFader.instance.LoadScene("UserEditScene");
        }
        else
        {
            SceneFader.instance.LoadScene("PatientEditScene");
        }
    }

    public void OnTermsButtonClicked()
    {
        string tosButtonName = EventSystem.current.currentSelectedGameObject.name;

        switch (tosButtonName)
        {
            case "TOS Read Button":
                GlobalConst.OpenInNewTab(TextParser.Instance.GetValue ("TermsURL"));
                termsOfServiceAcceptPanel.SetActive(false);
                lowerButtonsPanel.SetActive(true);
                break;

            case "TOS Decline Button":
                termsOfServiceAcceptPanel.SetActive(false);
                lowerButtonsPanel.SetActive(true);
                tmpMessagePanel.ShowMessage(TextParser.Instance.GetValue ("TOSDeclinedMessage"), true, null, 10f);
                break;

            case "TOS Accept Button":
                termsOfServiceAcceptPanel.SetActive(false);
                lowerButtonsPanel.SetActive(true);
                
                UserDataSaver.instance.loggedinUser.SetUserHasAcceptedTermsOfService(true);
                UserDataSaver.instance.SaveLoggedinUser(
                    delegate (ObdaRo.SaveUserSuccessResult ignored)
                    {
                        if (UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukPatient)
                        {
                            SceneFader.instance.LoadScene ("ModuleChoiceScene");
                        }
                        else
                        {
                            SceneFader.instance.LoadScene ("PatientListScene");
                        }
                    });
                break;
        }
    }

    public void OnEmailInputFieldEndEdit(string text)
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            passwordInputField.ActivateInputField();
            passwordInputField.Select();
        }
    }

    public void OnPasswordInputFieldEndEdit(string text)
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnLoginButtonClicked();
        }
    }

    public void OnPatIDInputFieldEndEdit(string text)
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnPatIDLoginButtonClicked();
        }
    }

	private void AskForEmailConfirmation(string email)
    {
        panelConfirmEmail.SetActive (true);
        emailRetypeInputField.text = email.Trim().ToLower();
    }

	/// <summary>
	/// User has been asked for confirmation of his eMail address:
	/// he said button "stop EvnoRio" hence we shoud stop EvnoRio
	/// </summary>
	public void OnEndEvnoRioButton()
    {
        panelConfirmEmail.SetActive (false);
        ApplicationQuit ();
    }

    /// <summary>
    /// User pressed button to change his eMail address in eMail confirmation question
    /// </summary>
    public void OnChangeEmailButton()
    {
        panelConfirmEmail.SetActive(false);
        this.rememberMeCheckbox.isOn = false;
        this.emailInputField.text = "";
        this.SelectEmailInputField();
    }

    private void SelectEmailInputField()
    {
        this.emailInputField.Select();
    }

    public void OnResendEmailButton()
    {
        if (System.String.IsNullOrEmpty (emailRetypeInputField.text.Trim ()))
        {
            return;
        }

        string newEmailAddress = emailRetypeInputField.text.Trim ().ToLower ();
        bool isNewEmailAddress = (newEmailAddress != UserDataSaver.instance.loggedinUser.userEmail.Trim ().ToLower ());
        if (!isNewEmailAddress)
        {
            newEmailAddress = null;
        }
        
        StartCoroutine (ObdaRo.General.ResendEMailVerificationMsg (UserDataSaver.instance.loggedinUser, newEmailAddress));

        panelConfirmEmail.SetActive (false);

        string msg = TextParser.Instance.GetValue ("ConfirmationEmailResent");
        if (isNewEmailAddress)
        {
            msg += "\n\n" + TextParser.Instance.GetValue ("ConfirmationChangedAddress");
            emailInputField.text = emailRetypeInputField.text.Trim ();
        }
        tmpMessagePanel.ShowMessage (msg);
    }

    public void OnChangeVersionButtonClicked()
    {
        // change game view to Loading:
        SceneFader.instance.ShowLoadingPanel (0f);

        StartCoroutine (WhenInAppPurchasesReady (delegate
        { 
            SceneFader.instance.HideLoadingPanel ();
            
            string homeVersionText3Monthes = String.Format (TextParser.Instance.GetValue ("Costs Home 3 Month"), 
                PurchasePrices.GetHeadAppPrice (true, PurchasePrices.GetCurrency (), false, InAppPurchase.ProductKind.HeadApp));
            homeVersionButtonText.text = String.Format (TextParser.Instance.GetValue ("Home Version Button Text"),
                homeVersionText3Monthes);
            proVersionButtonText.text = String.Format (TextParser.Instance.GetValue ("Pro Version Button Text"),
                String.Format (TextParser.Instance.GetValue ("Costs Pro"), PurchasePrices.GetHeadAppPrice (homeVersion: false, currency: PurchasePrices.GetCurrency (), invoiceCharge: false, productKind: InAppPurchase.ProductKind.HeadApp)));

            twoButtonPanel.SetActive (true);
            areYouSurePanel.SetActive (false);
            panelVersionChoice.SetActive (true);
        }));
    }

    public void OnChangeServerButtonClicked()
    {
        serverAddressInputField.text = ObdaRo.APIServerAddrs.GetAddrInputFieldPrefill();
        serverAddressInputField.gameObject.SetActive(true);
        serverAddressOKButton.gameObject.SetActive(true);

    }

    public void OnChangeServerOKButtonClicked()
    {
        serverAddressInputField.gameObject.SetActive(false);
        serverAddressOKButton.gameObject.SetActive(false);

        ObdaRo.APIServerAddrs.SwitchToThis(serverAddressInputField.text.Trim());
        this.UpdateVersionInfoText();
    }

    public void OnHomeVersionClicked()
    {
        UserDataSaver.instance.ProfessionalVersion = false;
        this.ContinueStart ();
    }

    public void OnProVersionClicked()
    {
        if (System.String.IsNullOrEmpty (UserDataSaver.instance.MemorizedEmail) ||
            UserDataSaver.instance.ProfessionalVersion) 
        {
            this.YesImSureClicked ();
        }
        else
        {
            twoButtonPanel.SetActive (false);
            areYouSurePanel.SetActive (true);
            changeUserKindCheckbox.isOn = true;
            userChangePasswordInputField.text = passwordInputField.text;
            TextParser.Instance.SetTextToValue (youEmailText, String.Format (TextParser.Instance.GetValue ("You Email Text"), UserDataSaver.instance.MemorizedEmail));
        }
    }

    public void YesImSureClicked()
    {
        UserDataSaver.instance.ProfessionalVersion = true;
        if (changeUserKindCheckbox.isOn &&
            !System.String.IsNullOrEmpty (UserDataSaver.instance.MemorizedEmail))
        {
            this.ChangeUserKindToTherapistOnServer (UserDataSaver.instance.MemorizedEmail, userChangePasswordInputField.text);
        }
        else
        {
            this.ContinueStart ();
        }
    }

    private void ShowUnknownEmailMsg()
    {
        HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TextParser.Instance.GetValue ("EmailPasswordRetry"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
            delegate () {
                tmpMessagePanel.gameObject.SetActive (false);
            }),
            new HeadAppButton.ButtonDescription(GlobalConst.EMPTY_FILE_ICON, TextParser.Instance.GetValue ("EmailPasswordRegister"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
            delegate () {
                this.OnRegisterButtonClicked ();
            })
        };
        tmpMessagePanel.ShowMessage(String.Format(TextParser.Instance.GetValue ("UnknownEmail"), emailInputField.text), true, messageButtons);
    }
    
    private void ShowWrongPasswordMsg()
    {
        HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TextParser.Instance.GetValue ("EmailPasswordRetry"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded,
            delegate () {
                tmpMessagePanel.gameObject.SetActive (false);
            }),
            new HeadAppButton.ButtonDescription(GlobalConst.EMPTY_FILE_ICON, TextParser.Instance.GetValue ("EmailPasswordRegister"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
            delegate () {
                this.OnRegisterButtonClicked ();
            })
        };
        tmpMessagePanel.ShowMessage(String.Format(TextParser.Instance.GetValue ("WrongPassword"), emailInputField.text), true, messageButtons);
    }

    private void ShowLoginResult (string displayMsgTxt, string urlToOpen)
    {
        HeadAppButton.ButtonDescription[] messageButtons = new HeadAppButton.ButtonDescription[] {
            new HeadAppButton.ButtonDescription (GlobalConst.CHECK_ICON, null, 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
            delegate ()
            {
                if (!String.IsNullOrEmpty (urlToOpen))
                {
                    Application.OpenURL (urlToOpen);
                }

                tmpMessagePanel.gameObject.SetActive (false);
            })
        };
        tmpMessagePanel.ShowMessage (displayMsgTxt, true, messageButtons);
    }

    private void ChangeUserKindToTherapistOnServer(string emailAddress, string password)
    {
        // change game view to Loading:
        SceneFader.instance.ShowLoadingPanel (0f);
        panelVersionChoice.SetActive (false);

        // at first, we need to login to get the userID and loginToken:
        StartCoroutine (ObdaRo.General.LoginUser (emailAddress, password, this,
        delegate (ObdaRo.LoginResult loginResult)
        {
            if (loginResult.status == ObdaRo.LoginResultStatus.UnknownEMail)
            {
                SceneFader.instance.HideLoadingPanel ();
                RegisterData.EmailPrefillValue = emailAddress;
                RegisterData.PasswordPrefillValue = password;
                this.ShowUnknownEmailMsg ();
                UserDataSaver.instance.ProfessionalVersion = false;
            }
            else if (loginResult.status == ObdaRo.LoginResultStatus.WrongPassword)
            {
                SceneFader.instance.HideLoadingPanel ();
                // Correct email, but password didn't match
                this.ShowWrongPasswordMsg ();
                UserDataSaver.instance.ProfessionalVersion = false;
            }
            else if (loginResult.status == ObdaRo.LoginResultStatus.OtherConnectionProblem)
            {
                SceneFader.instance.HideLoadingPanel ();
                if (String.IsNullOrEmpty (loginResult.displayMsgTxt))
                {
                    loginResult.displayMsgTxt = String.Format (TextParser.Instance.GetValue ("BadConnectionPleaseRetry"), loginResult.detailedErrorMsg);
                }

                this.ShowLoginResult (loginResult.displayMsgTxt, loginResult.urlToOpen);
                UserDataSaver.instance.ProfessionalVersion = false;
            }
            else
            {
                this.SetWelcomeText();
                
                // change user kind on server, switching patient to therapist:
                StartCoroutine (ObdaRo.General.ConvertLoggedInPat2Thera (
                delegate ()
                {
                    // read the final user data:
                    StartCoroutine (ObdaRo.General.ReadUserByLoginToken (ObdaRo.General.LoginToken,
                    delegate (ObdaRo.ReadUserSuccessResult readUserResult)
                    {
                        SceneFader.instance.HideLoadingPanel ();
                        UserDataSaver.instance.hA_User_Collection.AddOrReplaceByID (readUserResult.user);
                        this.InnerLoginUser (readUserResult.user);
                    },
                    delegate ()
                    {
                        SceneFader.instance.HideLoadingPanel ();
                        Debug.LogError ("Error while reading user that was converted from patient to therapist.");
                    }));
                },
                delegate ()
                {
                    SceneFader.instance.HideLoadingPanel ();
                    tmpMessagePanel.ShowMessage (String.Format (TextParser.Instance.GetValue ("CantConvertPatientOfTherapist"), emailAddress));
                },
                delegate ()
                {
                    SceneFader.instance.HideLoadingPanel ();
                }));
            }
        }));
    }

    public void OnChangeUserKindCheckbox (bool isOn)
    {
        userChangePasswordInputField.gameObject.SetActive (isOn);
    }

    /// <summary>
    /// Calls given whenReadyCallback method after waiting one frame
    /// </summary>
    /// <param name="whenReadyCallback">When ready callback.</param>
    private IEnumerator WhenInAppPurchasesReady(System.Action whenReadyCallback)
    {
        yield return null;

        if (whenReadyCallback != null)
        {
            whenReadyCallback ();
        }
    }

    public void OnPatIDLoginButtonClicked()
    {
        patIDInputField.text = patIDInputField.text.Trim().ToLower();

        if (patIDInputField.text.Length != 4)
        {
            StartCoroutine (this.ShowPatIDError ("PatID LoginError Length"));
            return;
        }

        try
        {
            Int32.Parse(patIDInputField.text, System.Globalization.NumberStyles.HexNumber);
        }
        catch
        {
            StartCoroutine (this.ShowPatIDError ("PatID LoginError Wrong"));
            return;
        }

        SceneFader.instance.ShowLoadingPanel ();

        // login and handle result:
        StartCoroutine (ObdaRo.General.SelfTrainingLoginUser (patIDInputField.text, SelfTrainingPrefs.GetSelfTrainingTherapistToken(), this, 
        delegate (ObdaRo.LoginResult loginResult, string newSelfTrainingTherapistToken)
        {
            if (loginResult.status == ObdaRo.LoginResultStatus.Success &&
                !String.IsNullOrEmpty (newSelfTrainingTherapistToken))
            {
                // therapist may have refreshed his license, hence token gets refreshed:
                SelfTrainingPrefs.Set(newSelfTrainingTherapistToken);
            }

            // process this login:
            this.ProcessLoginResult (loginResult, isSelfTrainingLogin: true);
        }));
    }

    private IEnumerator ShowPatIDError (string errorMarker)
    {
        patIDInputField.ActivateInputField();
        TextParser.Instance.SetTextToMarker(patIDErrorText, errorMarker);
        TextParser.Instance.AddTextToSpeakList(patIDErrorText.text);

        this.patIDLoginButton.interactable = false;
        yield return new WaitForSeconds (showPatIDErrorWaitTime);
        showPatIDErrorWaitTime *= 2;        // double wait time for next attempt
        this.patIDLoginButton.interactable = true;
    }

    public void SelfTrainingToTherapistLoginButtonClicked()
    {
        rightSideSelftrainingPanel.SetActive(false);
        rightSideStandardPanel.SetActive(true);
    }

    private void UpdateVersionInfoText()
    {
        string currServerDisplayStr = ObdaRo.APIServerAddrs.GetChosenServerDisplay ();
        string versionString = GlobalConst.GetGUIVersionString () + (String.IsNullOrEmpty (currServerDisplayStr) ? "" : " • <color=\"red\">" + currServerDisplayStr + "</color>");
        this.versionInfoText.text = versionString;
    }

    private const string AppleUserIdKey = "AppleUserId";

	public void OnAppleLoginButtonClicked()
    {
    }
}
