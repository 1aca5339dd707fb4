using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using TMPro;
using System.Timers;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using HAExtensionMethods;


public class ModuleChoiceSceneScript : MonoBehaviour
{
	[SerializeField] private Text headlineText;
	[SerializeField] private TMPro.TextMeshProUGUI patientDataIconText;
	[SerializeField] private Text switchPanelButtonText;
	[SerializeField] private Text switchToAllButtonText;
	[SerializeField] private Text switchToGroupsButtonText;
	[SerializeField] private GameObject switchToAllButtonIcon;
	[SerializeField] private GameObject switchToGroupsButtonIcon;
	[SerializeField] private Text versionInfoText;
	[SerializeField] private TMPro.TextMeshProUGUI patientDataButtonText;
	[SerializeField] private Text voicePanelText;
	[SerializeField] private Button headAppIconButton;
	[SerializeField] private TMPMessagePanel messagePanel;
	[SerializeField] private Image switchToGroupsButton;
	[SerializeField] private Image switchToAllButton;
	[SerializeField] private Dropdown voicesDropdown;
	[SerializeField] private Slider volumeSlider;
	[SerializeField] private GameObject volumePanel;
	[SerializeField] private Slider rateSlider;
	[SerializeField] private Texture2D largeMouseCursor;
	[SerializeField] private GameObject groupTabPanelPrefab;
	[SerializeField] private GameObject moduleButtonPanelPrefab;
	[SerializeField] private RectTransform gridWithScrollableButtons;
	[SerializeField] private RectTransform largeButtonsTabsPanel;
	[SerializeField] private RectTransform innerLargeButtonsPanel;
	[SerializeField] private Scrollbar moduleButtonsScrollbar;
	[SerializeField] private ScrollRect moduleButtonsScrollrect;
	[SerializeField] private GameObject switchViewPanel;
	[SerializeField] private Button updateButton;
	[SerializeField] private Image themeChoiceIconImage;
	[SerializeField] private GameObject buyLicenseButton;
	[SerializeField] private GameObject resultsButton;
	[SerializeField] private GameObject screeningResultsButton;
	[SerializeField] private GameObject highscoreButton;
	[SerializeField] private GameObject patientDataButton;
	[SerializeField] private GameObject voicePanel;
	[SerializeField] private GameObject topVoicePanel;
	[SerializeField] private GameObject largeButtonsPanel;
	[SerializeField] private GameObject smallButtonsPanel;
	[SerializeField] private GameObject headAppIcon;
	[SerializeField] private GameObject backButton;
	[SerializeField] private GameObject helpButton;
	[SerializeField] private GameObject helpButtonReplacement;
	[SerializeField] private GameObject SelfUpdatePanel;
	[SerializeField] private OfflineLicenseChallengeScript offlineLicenseChallengeScript;
	[SerializeField] private GameObject middleVoicePanel;
	[SerializeField] private HeadappInputModule keyboardInput;

	readonly string[] LOGOSOUNDRES = new string[] { "Soundlogo HeadApp Zupfer 03" };
	DateTime iconClickTime = DateTime.MinValue;

	private HA_User choosenUser;
	private HA_User loggedinUser;
	private bool limitedModuleAccess = false;
	private GameObject completeScreenPanel; 
	const string SOUND_LOGO_VOLUME_KEY = "SOUND_LOGO_VOLUME_KEY";

	private TextParser TP { get { return TextParser.Instance; } }
	string Screeing_Message_SwithOff_Date = "Screeing_Message_SwithOff_Date";

	void Awake()
	{
		choosenUser = uds.choosenUser;
		loggedinUser = uds.loggedinUser;
		themeChoiceIconImage.color = HABranding.mainColor;
		completeScreenPanel = this.headlineText.transform.parent.parent.gameObject;


	}

	float SoundLogoVolume
	{
		get
		{
			float volume = 1f;
			if (HaPlayerPrefs.HasKey(SOUND_LOGO_VOLUME_KEY))
			{
				volume = HaPlayerPrefs.GetFloat(SOUND_LOGO_VOLUME_KEY);
			}
			if (volume > 0.01f)
			{
				volume = volume * 0.95f;
                HaPlayerPrefs.SetFloat(SOUND_LOGO_VOLUME_KEY, volume);
			}
			return volume;
		}
	}

	bool showingInvoicePaymentMessage = false;


	void Start()
	{
		foreach (RectTransform child in largeButtonsTabsPanel)
		{
			GameObject.Destroy(child.gameObject);
		}
		foreach (RectTransform child in innerLargeButtonsPanel)
		{
			GameObject.Destroy(child.gameObject);
		}
		foreach (RectTransform child in gridWithScrollableButtons)
		{
			GameObject.Destroy(child.gameObject);
		}

		TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
		TP.PlaySoundFromResource("Sounds/SoundLogo/" +LOGOSOUNDRES[UnityEngine.Random.Range(0, LOGOSOUNDRES.Length)], SoundLogoVolume);

		#if UNITY_STANDALONE_WIN || UNITY_STANDALONE_OSX || UNITY_STANDALONE_LINUX || UNITY_EDITOR_LINUX
			if (largeMouseCursor != null && choosenUser.patient.LargeMousecursor)
			{ // use the large mouse cursor
				Cursor.SetCursor(largeMouseCursor, Vector2.zero, CursorMode.ForceSoftware);
			}
		#endif


		voicePanel.SetActive(false);

		updateButton.gameObject.SetActive(SelfUpdater.SelfUpdateIsReadyForInstall());

		limitedModuleAccess = !uds.UserIsTherapist && choosenUser.patient.LimitModuleAccess;
		this.switchViewPanel.SetActive(!limitedModuleAccess);
		if (uds.loggedinUser.LoggedInViaSelfTraining || uds.choosenUser.LoggedInViaSelfTraining)
		{
			this.patientDataButton.SetActive(false);
		}

		string key = "HeadlineOnline";
		string userID = choosenUser.ShortUserID;
		string headlineValue = String.Format(TP.GetValue(key), choosenUser.userCode, choosenUser.patient.yearOfBirth, userID);
		if (!string.IsNullOrEmpty(ObdaRo.General.ServerTestingLabel))
		{ // show environment
			headlineValue = ObdaRo.General.ServerTestingLabel + "•" + headlineValue;
		}

		TP.SetTextToValue(headlineText, headlineValue);


		if (uds.UserIsTherapist)
		{
			patientDataButtonText.text = TP.GetValue("Patient List Button");
			patientDataIconText.text = GlobalConst.S_USERS_ICON;
			if (GlobalConst.ReturnWithPassword || uds.choosenUser.LoggedInViaSelfTraining)
			{
				SceneFader.instance.ReplaceSceneToReturn("LoginScene");
				patientDataButtonText.text += "\n" + TP.GetValue("viaLogin");
			}
			else
			{
				SceneFader.instance.ReplaceSceneToReturn("PatientListScene");
			}
		}
		else
		{
			patientDataButtonText.text = TP.GetValue("Patient Data Button");
			patientDataIconText.text = GlobalConst.S_USERS_ICON;
			SceneFader.instance.ReplaceSceneToReturn("LoginScene");
			//Update Purchase Countries if they are expired.
			StartCoroutine(ObdaRo.Purchases.UpdatePurchaseCountries());
			StartCoroutine(ObdaRo.Purchases.UpdatePrices());
		}

		keyboardInput.AddButtonNameToSkip("Message Panel Button");
		keyboardInput.AddButtonNameToSkip("Message Panel Buy Button");
		keyboardInput.AddButtonToSkip(headAppIconButton);
		keyboardInput.ButtonSelectedCallback = OnButtonInScrollrectSelect;

		resultsButton.SetActive(false);
		highscoreButton.SetActive(false);


		CheckForResults();
    }

	void LicenseChallengeFinished()
	{
		DateTime lastTraining = uds.GetLastTrainingTime();
		DateTime lastScreening = uds.GetLastScreeningTime();

		if (GroupsButtonIsActive && !limitedModuleAccess)
		{
			if (uds.UserIsTherapist || uds.trainRecommendations == null)
			{
				if (lastTraining >= lastScreening)
				{
					OnGroupsButtonClicked();
					return;
				}
			}
		}
		OnAllButtonClicked();
	}


	public void OnPatientDataButtonClicked()
	{
		if (uds.UserIsTherapist)
		{
			if (GlobalConst.ReturnWithPassword)
			{
				SceneFader.instance.LoadScene("LoginScene");
			}
			else
			{
				SceneFader.instance.LoadScene("PatientListScene");
			}
		}
		else
		{
			SceneFader.instance.LoadScene("PatientEditScene");
		}
	}

	bool TrainingIsLicensed(GlobalConst.HA_ModuleGroups moduleGroup , bool requestLicenseWhenMissing)
	{
		var licState = loggedinUser.CheckLicenseState(moduleGroup, this.uds.choosenUser);
		switch (licState)
		{
			case HA_LicenseState.lsNumPatsIsRunout:
				if (requestLicenseWhenMissing)
				{
					this.ActivateMessagePanel(TP.GetValue("ErrorNumPats"), false, false);
				}
				return false;
			case HA_LicenseState.lsTotalIsRunout:
			case HA_LicenseState.lsGroupNotLicensed:
				loggedinUser.GetLicensedGroups();
				string message ;
				if (loggedinUser.userKind == HA_UserKind.ukTherapist)
				{
					message = TP.GetValue("ErrorLicense");
				}
				else
				{ // if user is a patient, open the subscription manager
					if (requestLicenseWhenMissing)
					{
						SceneFader.instance.LoadScene("SubscriptionsManagerScene");
					}
					return false;
				}

				if (loggedinUser.userKind == HA_UserKind.ukPatient)
				{
					if ((loggedinUser.CreateRuntimePlatform == "Android" || loggedinUser.CreateRuntimePlatform == "IPhonePlayer"))
					{ // only personal headapps have been licensed via InAppPurchase
						if (loggedinUser.UserSubscriptionManager == HA_User.SubscriptionManager.iOSStore || loggedinUser.UserSubscriptionManager == HA_User.SubscriptionManager.GooglePlayStore)
						{
							message = TP.GetValue("ErrorDoubleUserAtAppstore") + "\n\n" + message;
						}
					}
				}

				if (requestLicenseWhenMissing)
				{
					this.ActivateMessagePanel(message, true, (loggedinUser.userKind == HA_UserKind.ukPatient));
				}

				return false;


			case HA_LicenseState.lsTrainingIsLicensed:
			default:
				return true;
		}
	}

	void ActivateMessagePanel(string msg, bool buyButton, bool optionsText)
	{
		HeadAppButton.ButtonDescription[] buttonDescription = null;
		if (buyButton)
		{
			string buttonLabel;
			if (optionsText)
			{
				buttonLabel = TP.GetValue("Message Panel Buy Button");
			}
			else
			{
				buttonLabel = TP.GetValue("Message Panel Button Manager");
			}
			buttonDescription = new HeadAppButton.ButtonDescription[] { new HeadAppButton.ButtonDescription (GlobalConst.SHOPPING_BASKET_ICON,
				buttonLabel, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelBuyButtonClicked)};
		}
		this.messagePanel.ShowMessage(msg, true, buttonDescription);
	}

	public void OnStartTherapyModuleButtonClicked(GlobalConst.HA_TrainModule module, bool startTrainingWithScreeningParams)
	{
		Debug.Log(module.ToString() + " Button Clicked, startTrainingWithScreeningParams is " + startTrainingWithScreeningParams.ToString());

		if (SelfUpdater.ShouldShowAgressiveUpdateOffer())
		{
			SelfUpdatePanel.SetActive(true);
			return;
		}

		bool isLicensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(module), true);
		if (GlobalConst.IsScreeningModule(module))
		{
			isLicensed = true; // Screeining Modules are always licensed
		}
		if (isLicensed)
		{
			if (GlobalConst.IsInternetAvailable)
			{ // avoid empty analytics logfiles
				int age = DateTime.Now.Year - uds.choosenUser.patient.yearOfBirth;
				string eventName = "ModuleStarted";
				Dictionary<string, object> analyticsParams = new Dictionary<string, object>();
				analyticsParams.Add("moduleName", module.ToString());
				analyticsParams.Add("proVersion", uds.ProfessionalVersion);
				analyticsParams.Add("language", uds.choosenUser.patient.speech);
				analyticsParams.Add("gender", uds.choosenUser.patient.gender.ToString());
				analyticsParams.Add("therapyReason", uds.choosenUser.patient.therapyReason.ToString());
				analyticsParams.Add("age", age);
				analyticsParams.Add("age_div10", age / 10);
				Analytics.CustomEvent(eventName, analyticsParams);
			}

			uds.currentTrainModule = module;
			LastChoosenModule = module;
			uds.startTrainingWithScreeningParams = startTrainingWithScreeningParams;

			switch (module)
			{
			default:
				break;
			case GlobalConst.HA_TrainModule.SMEM:
				SceneFader.instance.LoadScene("SMEMStartupScene");
				break;
			case GlobalConst.HA_TrainModule.CMEM:
				SceneFader.instance.LoadScene("SMEMStartupScene");
				break;
			case GlobalConst.HA_TrainModule.ATFO:
				SceneFader.instance.LoadScene("ATFOStartupScene");
				break;
			case GlobalConst.HA_TrainModule.EYEW:
				SceneFader.instance.LoadScene("EYEWStartupScene");
				break;
			case GlobalConst.HA_TrainModule.LERN:
				SceneFader.instance.LoadScene("StrategyScene");
				break;
			case GlobalConst.HA_TrainModule.VISE:
				SceneFader.instance.LoadScene("VISEStartupScene");
				break;
			case GlobalConst.HA_TrainModule.ALER:
				SceneFader.instance.LoadScene("ALERStartupScene");
				break;
			case GlobalConst.HA_TrainModule.MEMO:
				SceneFader.instance.LoadScene("MEMOStartupScene");
				break;
			case GlobalConst.HA_TrainModule.APH0:
			case GlobalConst.HA_TrainModule.APH1:
			case GlobalConst.HA_TrainModule.APH2:
			case GlobalConst.HA_TrainModule.APH3:
				SceneFader.instance.LoadScene("APHAStartupScene");
				break;
			case GlobalConst.HA_TrainModule.TIME:
				SceneFader.instance.LoadScene("TIMEStartupScene");
				break;
			case GlobalConst.HA_TrainModule.VISC:
				SceneFader.instance.LoadScene("VISCSelectScreeningScene");
				break;
			case GlobalConst.HA_TrainModule.VIME:
				SceneFader.instance.LoadScene("VIMESelectLevelScene");
				break;
			case GlobalConst.HA_TrainModule.VIPL:
				SceneFader.instance.LoadScene("VIPLSelectLevelScene");
				break;
			case GlobalConst.HA_TrainModule.VIAT:
				SceneFader.instance.LoadScene("VIATSelectLevelScene");
				break;
			case GlobalConst.HA_TrainModule.VISP:
				SceneFader.instance.LoadScene("VISPSelectLevelScene");
				break;
			case GlobalConst.HA_TrainModule.VISA:
				SceneFader.instance.LoadScene("VISASelectLevelScene");
				break;
			}
		}
	}

	public void OnResultButtonClicked()
	{
		uds.useFakeResults = (iconClickTime.AddSeconds(2) > DateTime.Now);
		SceneFader.instance.LoadScene("ShowResultsScene");
	}

	public void OnScreeningResultsButtonClicked()
	{
		Debug.Log("OnScreeningResultsButtonClicked");
		SceneFader.instance.LoadScene("ShowScreeningResultsScene");
	}

	public void OnBuyLicenseButtonClicked()
	{
		if (UserDataSaver.instance.ShouldShowHeadAppSubsscriptionManager())
		{
			SceneFader.instance.LoadScene("SubscriptionsManagerScene");
		}
		else
		{
			messagePanel.ShowMessage(TextParser.Instance.GetValueModule("PatientListScene", "Wrong Subscription Store " + UserDataSaver.instance.loggedinUser.UserSubscriptionManager, "HeadApp"), true, null);
		}
	}

	public void OnMessagePanelBuyButtonClicked()
	{
        messagePanel.gameObject.SetActive(false);

        if (uds.loggedinUser.userKind == HA_UserKind.ukTherapist)
		{
			if (UserDataSaver.instance.ShouldShowHeadAppSubsscriptionManager())
			{
				SceneFader.instance.LoadScene("SubscriptionsManagerScene");
			}
			else
			{
				string buyResult = TP.GetValue("PatientListScene", "Wrong Subscription Store " + uds.loggedinUser.UserSubscriptionManager);
				ActivateMessagePanel(buyResult, false, false);
			}
		}
		else // Patient
		{
			if (showingInvoicePaymentMessage)
			{
				SceneFader.instance.LoadScene("LoginScene");
			}
			else
			{
				TP.Silence();
				SceneFader.instance.LoadScene("SubscriptionsManagerScene");
			}
		}
	}


	public void OnThemeChoiceButtonClicked()
	{
		uds.sceneToShowAfterThemeChoice = "ModuleChoiceScene";
		SceneFader.instance.LoadScene("ThemeChoiceScene");
	}

	public void OnHeadAppIconClicked()
	{
		iconClickTime = DateTime.Now;
		CanvasGroup cg = headAppIcon.GetComponent<CanvasGroup>();
		if (cg != null)
		{
			cg.CrossFadeAlpha(1f, 2f, true, this);
		}
	}

	public void OnHighscoreButtonClicked()
	{
		int maxResults;
		int maxResultsNeeded;


		if (uds.AtleastOneHighscore(out maxResults, out maxResultsNeeded))
		{
			SceneFader.instance.LoadScene("HighScoreScene");
		}
		else
		{
			string msg = String.Format(TP.GetValue("NeedsForHighscrore"), maxResultsNeeded, maxResults + 1);
			ActivateMessagePanel(msg, false, false);
		}
	}

	System.DateTime ScreeingMessageSwithOffDate
	{
		get
		{
			return  HaPlayerPrefs.GetDateTimeOrDefaultToMinValue(Screeing_Message_SwithOff_Date  + choosenUser.ShortUserID);
		}
		set
		{
			HaPlayerPrefs.SetDateTime(Screeing_Message_SwithOff_Date + choosenUser.ShortUserID, value);
		}
	}

	private UserDataSaver uds { get { return UserDataSaver.instance; } }	
	private void CheckForResults()
	{
		Debug.Log("CheckForResults started");
		uds.CheckChoosenPatForResults(()=> {
			bool atleastOneResult = uds.AtleastOneResult();
			Debug.Log("CheckChoosenPatForResults returned AtleastOneResult: " + atleastOneResult.ToString());
			if (resultsButton != null)
			{
				resultsButton.SetActive(atleastOneResult);
			}
			if (highscoreButton != null)
			{
				highscoreButton.SetActive(atleastOneResult && choosenUser.patient.ShowLeaderboard);
			}
		});		
		this.screeningResultsButton.transform.parent.gameObject.SetActive(false);
		StartCoroutine(
		uds.GetRecommendations((recommendationsPresent, recommendations, screeningsDoneByUser, hemiRecommendations) => {
			bool screeningsPresent = screeningsDoneByUser.Count > 0;
			if (screeningsPresent)
			{
				this.screeningResultsButton.transform.parent.gameObject.SetActive(true);
			}
			if (recommendationsPresent)
			{
				switchToGroupsButtonText.text = TP.GetValue("Switch To All Exercises Button");
				switchToAllButtonText.text = TP.GetValue("Switch To Recommendations Button");

				uds.trainRecommendations = recommendations;
				Debug.Log("" + recommendations.Count.ToString() + " recommendation found");
			}
			else
			{
				Debug.Log("there are NO training recommendation so far");
				switchToGroupsButtonText.text = TP.GetValue("Switch To Groups Button");
				switchToAllButtonText.text = TP.GetValue("Switch To All Button");
				if (
					(ScreeingMessageSwithOffDate < System.DateTime.Now.AddMonths(-1)) && 
					(screeningsPresent == false)
					)
				{
					completeScreenPanel.SetActive(false);
					HeadAppButton.ButtonDescription[] yesNoButtonDescription = new HeadAppButton.ButtonDescription[] {
						new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValue("DoScreeningBtn"), 0,HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,() => {
							SceneFader.instance.LoadScene("VISCSelectScreeningScene");
						}),
						new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValue("NoScreeningBtn"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => {
							messagePanel.gameObject.SetActive(false);
							TP.Silence();
							completeScreenPanel.SetActive(true);
						}),
					};

					string askKey = "AskForScreening";
					if (loggedinUser.userKind == HA_UserKind.ukPatient)
					{
						askKey += "Pat";
					}
					this.messagePanel.ShowMessage(TP.GetValue(askKey), true, yesNoButtonDescription);
					this.messagePanel.AddCheckBox(TP.GetValueModuleGlobal("DontShowAgain"), false, - 33, OnMessageCheckboxValueChanged);
				}
			}
			LicenseChallengeFinished();
		})
		);
	}

	public void OnMessageCheckboxValueChanged(bool isOn)
	{
		Debug.Log("isOn: " + isOn);
		ScreeingMessageSwithOffDate = isOn ? DateTime.Now.Date : DateTime.MinValue;
	}

	public void OnVoiceDropdownChanged(int index)
	{
		TP.CurrentVoiceIndex = index;
		TP.SpeakTextOfAllChilds(middleVoicePanel);
	}

	
	public void OnVolumeSliderChanged(float volume)
	{
		TP.CurrentVoiceVolume = volume;
		TP.SpeakTextOfAllChilds(middleVoicePanel);
	}

	public void OnRateSliderChanged(float rate)
	{
		TP.CurrentVoiceRate = rate + 0.5f;  // beware of -0.5..0 not allowd, 0.5..3 allowed!
		TP.SpeakTextOfAllChilds(middleVoicePanel);
	}
	

	public void OnSpeechButtonClicked()
	{
		voicePanel.SetActive(!voicePanel.activeInHierarchy);
		// setup voice panel here:
		if (voicePanel.activeInHierarchy)
		{
			if (TP.IsTTSAvailable)
			{
				Debug.Log("TTS is available");
				TP.SetTextToMarker(voicePanelText, "Voice Panel Text With");

				topVoicePanel.SetActive(true);

				voicesDropdown.options.Clear();
				if (TP.CurrentVoiceIndex >= TP.Voices.Count)
				{
					TP.CurrentVoiceIndex = 0;
				}

				foreach (string voiceName in TP.VoiceNames)
				{
					Dropdown.OptionData option = new Dropdown.OptionData();
					option.text = voiceName;
					voicesDropdown.options.Add(option);
				}
				voicesDropdown.value = TP.CurrentVoiceIndex;
				voicesDropdown.captionText.text = voicesDropdown.options[TP.CurrentVoiceIndex].text;
				voicesDropdown.gameObject.SetActive(voicesDropdown.options.Count > 1);

				volumeSlider.value = TP.CurrentVoiceVolume;
				OnVolumeSliderChanged(TP.CurrentVoiceVolume);
				rateSlider.value = TP.CurrentVoiceRate - 0.5f;
				OnRateSliderChanged(rateSlider.value);
				TP.ClearSpeakList();
				TP.SpeakTextOfAllChilds(middleVoicePanel);

			}
			else
			{ // TTS is not available
				Debug.LogError("TTS is'nt available!");
				TP.SetTextToMarker(voicePanelText, "Voice Panel Text Without");
				topVoicePanel.SetActive(false);
			}
		}
		else
		{
			TP.Silence();
		}
	}


	const string PREF_ACTIVE_MODULE_PANEL = "PREF_ACTIVE_MODULE_PANEL";
	private int CurrentActiveModulePanel
	{
		get
		{
			return HaPlayerPrefs.GetInt(PREF_ACTIVE_MODULE_PANEL);
		}
		set
		{
			HaPlayerPrefs.SetInt(PREF_ACTIVE_MODULE_PANEL, value);
		}
	}

	const string PREF_ACTIVE_MODULE_TAB = "PREF_ACTIVE_MODULE_TAB";
	private int CurrentActiveModuleTab
	{
		get
		{
			return HaPlayerPrefs.GetInt(PREF_ACTIVE_MODULE_TAB);
		}
		set
		{
			HaPlayerPrefs.SetInt(PREF_ACTIVE_MODULE_TAB, value);
		}
	}

	public void OnHelpButtonClicked()
	{
		GlobalConst.OpenInNewTab(TP.GetValue("HelpButtonLink"));
	}

	public void OnVoicePanelHelpButtonClicked()
	{
		GlobalConst.OpenInNewTab(TP.GetValue("Voice Panel Help Button Link"));
	}


	const string MODULECHOICE_GROUPS_ARE_ACTIVE = "MODULECHOICE_GROUPS_ARE_ACTIVE";
	private bool GroupsButtonIsActive
	{
		get
		{
			return HaPlayerPrefs.GetBoolDefaultToTrue(MODULECHOICE_GROUPS_ARE_ACTIVE);
		}
		set
		{
			HaPlayerPrefs.SetBool(MODULECHOICE_GROUPS_ARE_ACTIVE, value);
		}
	}

	public void OnGroupsButtonClicked()
	{
		GroupsButtonIsActive = true;
		switchToAllButtonIcon.SetActive(false);
		switchToGroupsButtonIcon.SetActive(true);
		largeButtonsPanel.SetActive(true);
		smallButtonsPanel.SetActive(false);


		// clean largeButtonTabsPanel
		foreach (RectTransform child in largeButtonsTabsPanel)
			GameObject.Destroy(child.gameObject);

		groupTabButtonImages = new List<Image>();

	
		for (int i = 0; i < (int)GlobalConst.HA_ModuleGroups.Unknown; i++)
		{
			var group = (GlobalConst.HA_ModuleGroups)i;
			if (GlobalConst.MODULE_GROUP_MEMBERS[i].Count != 0)
			{
				GameObject groupTabButtonObject = Instantiate(groupTabPanelPrefab, largeButtonsTabsPanel);
				groupTabButtonObject.SetActive(true);
				ModuleButtonScript moduleButtonScript = groupTabButtonObject.GetComponent<ModuleButtonScript>();
				moduleButtonScript.Group = (GlobalConst.HA_ModuleGroups)i;
				bool showSubscriptionEndWarining = 
					( loggedinUser.userKind == HA_UserKind.ukTherapist )
					&& loggedinUser.GetModuleGroupLicense(group).DoShowSubscriptionEndWarining;


				moduleButtonScript.SetLicenseEndDate(loggedinUser.GetModuleGroupLicense(group).End,showSubscriptionEndWarining);
				groupTabButtonImages.Add(moduleButtonScript.theButton.gameObject.GetComponent<Image>());
				moduleButtonScript.OnButtonClicked = () => { OnGroupButtonClicked(group); };
				if (group == GlobalConst.HA_ModuleGroups.NeuroVitalis 
					&& 
					loggedinUser.GetModuleGroupLicense(GlobalConst.HA_ModuleGroups.Attention).End 
					< 
					loggedinUser.GetModuleGroupLicense(group).End )
				{
					groupTabButtonObject.transform.SetAsFirstSibling();
				}

			}
		}

		if (HABranding.verticalLogoName == "/HeadAppLogoTopDown") 
		{
			GameObject groupTabButtonObject = Instantiate(groupTabPanelPrefab, largeButtonsTabsPanel);
			groupTabButtonObject.SetActive(true);
			ModuleButtonScript moduleButtonScript = groupTabButtonObject.GetComponent<ModuleButtonScript>();
			moduleButtonScript.UpdateButtonContentNovaVision();
			moduleButtonScript.SetLicenseEndDate(DateTime.Now.AddDays(100),false);
			groupTabButtonImages.Add(moduleButtonScript.theButton.gameObject.GetComponent<Image>());
			moduleButtonScript.OnButtonClicked = () => { OnGroupButtonClicked(GlobalConst.HA_ModuleGroups.Unknown); };
		}


		OnGroupButtonClicked((GlobalConst.HA_ModuleGroups)LastActiveGroupTab);
	}

	public void OnGroupButtonClicked(GlobalConst.HA_ModuleGroups group)
	{
		LastActiveGroupTab = (int)group;

		// clean innerLargeButtonsPanel
		foreach (RectTransform child in innerLargeButtonsPanel)
			GameObject.Destroy(child.gameObject);

		int groupInt = (int)group;
		Button topTrainingButton = null;
		this.innerLargeButtonsPanel.gameObject.SetActive(true);
		if (group == GlobalConst.HA_ModuleGroups.Unknown) // Advertising Panel
		{
			GameObject resource = Resources.Load("Prefabs/Main/GarsaVo Advertising Button") as GameObject;
			if (resource == null)
			{
				Debug.LogError("GarsaVo Advertising Button resource not found");
			}
			else
			{ // add GarsaVowebstie Link
				GameObject groupTabButtonObject = Instantiate(resource, innerLargeButtonsPanel);
				HeadAppButton moduleButtonScript = groupTabButtonObject.GetComponent<HeadAppButton>();
				groupTabButtonObject.GetComponentInChildren<TextMeshProUGUI>().text = TP.GetValue("GarsaVo Advertising Text");
				moduleButtonScript.onClick.AddListener(ShowGarsaVoWebsite);
				topTrainingButton = moduleButtonScript;
			}
		}

		else
		{ // Normal Training Group Button
		  // add the modules to the modulegroup
			for (int i = 0; i < GlobalConst.MODULE_GROUP_MEMBERS[groupInt].Count; i++)
			{
				GlobalConst.HA_TrainModule module = GlobalConst.MODULE_GROUP_MEMBERS[groupInt][i];
				TrainingRecommendation recomm = null;
				if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
				{
					recomm = uds.trainRecommendations[module];
				}
				Button btn = this.CreateButton(module, recomm, this.innerLargeButtonsPanel, false);
				if ((topTrainingButton == null) || (module == LastChoosenModule))
				{
					topTrainingButton = btn;
				}
			}
		}

		foreach (Image groupTabButton in groupTabButtonImages)
		{
			GameObject button = groupTabButton.transform.parent.gameObject;
			if (button.GetComponent<ModuleButtonScript>().Group == group)
			{
				groupTabButton.color = Color.white;
			}
			else
			{
				groupTabButton.color = GlobalConst.HACOLOR_DISABLED_BUTTON;

			}
		}

		keyboardInput.SelectButton(topTrainingButton);
	}

	private void ShowGarsaVoWebsite()
	{
		GlobalConst.OpenInNewTab(TP.GetValue("GarsaVoURL"));
	}

	const string MODULECHOICE_ACTIVE_GROUP = "MODULECHOICE_ACTIVE_GROUP";
	private int LastActiveGroupTab
	{
		get {
			if (HaPlayerPrefs.HasKey(MODULECHOICE_ACTIVE_GROUP))
			{
				int last = HaPlayerPrefs.GetInt(MODULECHOICE_ACTIVE_GROUP);
				if ((last < 0) || (last >= (int)GlobalConst.HA_ModuleGroups.Unknown) || (GlobalConst.MODULE_GROUP_MEMBERS[last].Count == 0))
				{
					last = 0;
				}
				return last;
			}
			else
			{
				return 0;
			}
		}
		set { HaPlayerPrefs.SetInt(MODULECHOICE_ACTIVE_GROUP, value); }
	}

	public void OnAllButtonClicked()
	{
		GroupsButtonIsActive = false;
		switchToGroupsButtonIcon.SetActive(false);
		switchToAllButtonIcon.SetActive(true);
		smallButtonsPanel.SetActive(true);
		largeButtonsPanel.SetActive(false);

		// clean gridWithScrollableButtons
		foreach (RectTransform child in gridWithScrollableButtons)
			GameObject.Destroy(child.gameObject);

		UnityEngine.Canvas.ForceUpdateCanvases();

		Button topTrainingButton = null;

		// create the training button
		if (uds.trainRecommendations == null)
		{
			List<GlobalConst.HA_TrainModule> licensed = new List<GlobalConst.HA_TrainModule>();
			List<GlobalConst.HA_TrainModule> notLicensed = new List<GlobalConst.HA_TrainModule>();
			for (int i = 0; i < (int)GlobalConst.HA_ModuleGroups.Unknown; i++)
			{
				for (int j = 0; j < GlobalConst.MODULE_GROUP_MEMBERS[i].Count; j++)
				{
					List<GlobalConst.HA_TrainModule> listToPutIn = loggedinUser.GetModuleGroupLicense((GlobalConst.HA_ModuleGroups)i).End
					>= DateTime.Now ? licensed : notLicensed;
					GlobalConst.HA_TrainModule module = GlobalConst.MODULE_GROUP_MEMBERS[i][j];
					listToPutIn.Add(module);
				}
			}
			foreach (GlobalConst.HA_TrainModule module in licensed)
			{
				TrainingRecommendation recomm = null;
				if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
				{
					recomm = uds.trainRecommendations[module];
				}
				Button btn = this.CreateButton(module, recomm, this.gridWithScrollableButtons, false);
				if (btn != null)
				{
					if ((topTrainingButton == null) || (module == LastChoosenModule))
					{
						topTrainingButton = btn;
					}
				}
			}

			foreach (GlobalConst.HA_TrainModule module in notLicensed)
			{
				TrainingRecommendation recomm = null;
				if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
				{
					recomm = uds.trainRecommendations[module];
				}
				Button btn = this.CreateButton(module, recomm, this.gridWithScrollableButtons, false);
				if (btn != null)
				{
					if ((topTrainingButton == null) || (module == LastChoosenModule))
					{
						topTrainingButton = btn;
					}
				}
			}
		}
		else
		{ //trainings recommedend
		  // show the recommend modules with an extra line sorted by recommendation
			List<KeyValuePair<GlobalConst.HA_TrainModule, TrainingRecommendation>> reccomendations = uds.trainRecommendations.ToList();
			reccomendations.Sort(delegate (KeyValuePair<GlobalConst.HA_TrainModule, TrainingRecommendation> pair1,
				KeyValuePair<GlobalConst.HA_TrainModule, TrainingRecommendation> pair2)
			{
				bool pair1isLicensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(pair1.Key),false);
				bool pair2isLicensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(pair2.Key), false);
				if (pair1isLicensed && !pair2isLicensed)
				{
					return -1;
				}
				if (!pair1isLicensed && pair2isLicensed)
				{
					return 1;
				}
				return pair1.Value.CompareTo(pair2.Value);
			}
			);

			
			foreach (KeyValuePair<GlobalConst.HA_TrainModule, TrainingRecommendation> pair in reccomendations)
			{

				GlobalConst.HA_TrainModule module = pair.Value.Recommended;
				TrainingRecommendation recomm = pair.Value;

				Button btn = this.CreateButton(module, recomm, this.gridWithScrollableButtons, true);
                
				if (btn != null)
				{
					if ((topTrainingButton == null) || (module == LastChoosenModule))
					{
						topTrainingButton = btn;
					}
				}
			}
		}

		keyboardInput.SelectButton(topTrainingButton);
		StartCoroutine(SetModuleButtonsScrollbarPosition());
	}

	private Button CreateButton(GlobalConst.HA_TrainModule module, TrainingRecommendation recomm, RectTransform parent, bool startTrainingWithScreeningParams)
	{
		if (limitedModuleAccess)
		{
			bool isInAccessibleModules = choosenUser.patient.IsInAccessibleModules(module);

			if (isInAccessibleModules == false)
			{
				return null;
			}
		}

		GameObject moduleButtonObject = Instantiate(moduleButtonPanelPrefab, parent);
		moduleButtonObject.SetActive(true);
		if (parent == this.gridWithScrollableButtons)
		{

			RectTransform rectTr = moduleButtonObject.GetComponent<RectTransform>();
			float height = parent.GetSize().y;
			float width = height / GlobalConst.GOLDEN_RATIO;
			rectTr.sizeDelta = new Vector2(width, height);
			moduleButtonObject.GetComponent<LayoutElement>().preferredWidth = width;
		}
		ModuleButtonScript moduleButtonScript = moduleButtonObject.GetComponent<ModuleButtonScript>();
		moduleButtonScript.Module = module;
		moduleButtonScript.SetTrainingRecommendation(recomm, this);

		var moduleGroup = GlobalConst.GroupOfTrainModule(module);
		bool showSubscriptionEndWarining = (loggedinUser.userKind == HA_UserKind.ukTherapist) && loggedinUser.GetModuleGroupLicense(moduleGroup).DoShowSubscriptionEndWarining;
		if (GlobalConst.IsScreeningModule(module))
		{
			moduleButtonScript.SetLicenseEndDate(DateTime.MaxValue,false);
		}
		else
		{
			moduleButtonScript.SetLicenseEndDate(loggedinUser.GetModuleGroupLicense(moduleGroup).End,showSubscriptionEndWarining);
		}

		moduleButtonScript.OnButtonClicked = () => { this.OnStartTherapyModuleButtonClicked(module, startTrainingWithScreeningParams); };
		return moduleButtonScript.theButton;
	}

	private IEnumerator SetModuleButtonsScrollbarPosition()
	{
		yield return new WaitForEndOfFrame();
		saveModuleButtonsScrollbarPosition = true;
		float scrollBarValue = this.ModuleButtonsScrollbarValue;
		moduleButtonsScrollbar.value = scrollBarValue;
		Debug.Log("ModuleButtonsScrollbarValue set to " + scrollBarValue.ToString());
	}

	const string MODULECHOICE_SCROLLBAR_VALUE = "MODULECHOICE_SCROLLBAR_VALUE";

	private float ModuleButtonsScrollbarValue
	{
		get
		{
			return HaPlayerPrefs.GetFloat(MODULECHOICE_SCROLLBAR_VALUE);
		}
		set
		{
			HaPlayerPrefs.SetFloat(MODULECHOICE_SCROLLBAR_VALUE, value);
		}
	}


	bool saveModuleButtonsScrollbarPosition = false;

	public void OnModuleButtonsScrollbarValueCanged(float value)
	{
		if (saveModuleButtonsScrollbarPosition)
		{
			ModuleButtonsScrollbarValue = value;
		}
	}

	public void OnButtonInScrollrectSelect(Button btn)
	{
		Debug.Log("Btn " + btn.gameObject.name + " selected");
		Canvas.ForceUpdateCanvases();
		RectTransform selectedButtonRectTransform = btn.gameObject.transform.parent.gameObject.GetComponent<RectTransform>();
		float buttonMin = selectedButtonRectTransform.localPosition.x; // Die linken Seite des Button
		float buttonMax = buttonMin + selectedButtonRectTransform.rect.width; // die rechte Seite des Buttons

		if (moduleButtonsScrollrect.gameObject.activeInHierarchy)
		{
			RectTransform contentRectTransform = moduleButtonsScrollrect.content;
			float areaWidth = moduleButtonsScrollrect.gameObject.transform.parent.GetComponent<RectTransform>().rect.width;

			if (contentRectTransform.anchoredPosition.x < -buttonMin)
			{ // Buttoon ist an der linken Seite nicht mehr sichtbar
				contentRectTransform.anchoredPosition = new Vector2(-buttonMin, contentRectTransform.anchoredPosition.y);
			}
			if (buttonMax > -contentRectTransform.anchoredPosition.x + areaWidth)
			{ // Buttoon ist an der rechten Seite nicht mehr sichtbar
				contentRectTransform.anchoredPosition = new Vector2(-buttonMax + areaWidth, contentRectTransform.anchoredPosition.y);
			}
		}
	}

	private GlobalConst.HA_TrainModule LastChoosenModule
	{
		get
		{
			GlobalConst.HA_TrainModule lastModule;
			if (HaPlayerPrefs.HasKey(MODULECHOICE_LAST_CHOOSEN_MODULE))
			{
				try
				{
					lastModule = (GlobalConst.HA_TrainModule)Enum.Parse(typeof(GlobalConst.HA_TrainModule), HaPlayerPrefs.GetString(MODULECHOICE_LAST_CHOOSEN_MODULE));
				}
				catch
				{
					lastModule = GlobalConst.HA_TrainModule.Unknown;
				}
			}
			else
			{
				return GlobalConst.HA_TrainModule.Unknown;
			}
			return lastModule;
		}
		set
		{
			HaPlayerPrefs.SetString(MODULECHOICE_LAST_CHOOSEN_MODULE, value.ToString());
		}
	}

	const string MODULECHOICE_LAST_CHOOSEN_MODULE = "MODULECHOICE_LAST_CHOOSEN_MODULE";

	public void OnBackButtonClicked()
	{
		SceneFader.instance.LoadSceneBefore();
	}

	public void OnInstallSelfUpdateBtnClicked()
	{
		SelfUpdater.StartUpdateInstaller();
		LoginSceneScript.ApplicationQuit();
	}

	public void OnSkipSelfUpdateBtnClicked()
	{
		SelfUpdater.UserWantsToSkipUpdate();
		SelfUpdatePanel.SetActive(false);
		updateButton.gameObject.SetActive(SelfUpdater.SelfUpdateIsReadyForInstall());
	}


	private List<Image> groupTabButtonImages = new List<Image>();

}
