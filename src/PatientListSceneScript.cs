/*
 * Drives the patient-selection scene for a logged-in therapist. Start downloads the therapist's
 * clients into the shared user collections and restores the saved sort order. FillPatList then
 * rebuilds one button per patient, applying the sort, the search filter and a license badge, and
 * preselects the last treated patient. FillPatListInfo writes the header and license warning. The
 * selection lives in UserDataSaver.instance.choosenUser, so the panels, the IADL button and the
 * scene changes all act on whichever patient was picked last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ObdaRo;
using static ObdaRo.General;
using System;

/// <summary>
/// Diese Klasse stellt das Verhalten des Szenenpatienten dar
/// </summary>
public class PatientListSceneScript : MonoBehaviour
{
    public RectTransform canvasRT;
    public RectTransform patientListButtonHolder;
    public Button patientListboxElementPrefab;
    public Button BackButton;
    public Button OfflineSelftrainingSetPWButton;
    public Button OfflineSelftrainingStartButton;
    public Button continueButton;
    public GameObject addPatPanel;
    public GameObject deletePatPanel;
    public GameObject licenseWarningPanel;
    public GameObject iADLButton;
    public GameObject OfflineSelftrainingPanel;
    public TMPMessagePanel messagePanel;
    public Text currentPatientLabelText;
    public Text patListInfoText;
    public Text OfflineSelftrainingHeaderText;
    public Text licenseWarningText;
    public TextMeshProUGUI iADLButtonText;
    public InputField emailInputField;
    public InputField patIDInputField;
    public InputField searchInputField;
    public Toggle toggleDataprotection;
    public Toggle toggleLastSession;
    public Toggle toggleName;
    public Toggle toggleYOB;
    public Toggle toggleReturnToLogin;
    public Image toggleLastSessionCheckmark;
    public Image toggleNameCheckmark;
    public Image toggleYOBCheckmark;
    public Sprite radioArrowUp;
    public Sprite radioArrowDown;
    public RectTransform patientList;
    public GridLayoutGroup patientListButtonHolderGLG;
    public Sprite paidSprite;
    public Sprite sleepingSprite;
    public Scrollbar patListScrollBar;
    public Text deletePatExplanationText;
    [SerializeField] OfflineLicenseChallengeScript offlineLicenseChallengeScript = null;
    [SerializeField] GameObject addPatButtonPanel = null;

    public GameObject offlineSelftrainingButtonPanel;

    //------ private members -------------
    List<HA_User> myPatList;

    /// <summary>
    /// Working copy of the last treated patient, taken in Awake; clicks, adds and deletes change
    /// it, and it reaches the logged-in user only through SetLastTreatedPatientUserID in
    /// OnContinueButtonClicked or OnIADLButtonClicked.
    /// </summary>
    HA_DataID localLastTreatedPatientUserID;

    /// <summary>
    /// Lets ReadClientList tell whether a toggle handler already rebuilt the list while the sort
    /// toggle was being restored, so the list is not built twice.
    /// </summary>
    bool fillPatListWasCalled;
    /// <summary>
    /// Holds only the buttons that passed the search filter, in display order; indices into it
    /// drive the highlight and the scroll position.
    /// </summary>
    List<Button> patButtonList = new List<Button>();

    /// <summary>
    /// Used with lastPatClicked to detect a double click on the same entry within 300 ms.
    /// </summary>
    System.DateTime lastPatClickedTime = System.DateTime.MinValue;
    /// <summary>
    /// Is false while ReadClientList sets the saved toggle, so restoring the state does not flip
    /// the sort direction; it is true afterwards, so a click on the active toggle reverses the
    /// direction.
    /// </summary>
    bool changeSortDirectionOnClick;

    /// <summary>
    /// PlayerPrefs key that stores when the long license warning panel was last opened.
    /// </summary>
    const string LICENSE_WARNING_PANEL_LAST_SHOWN = "LicenseWarningPanelLastShown";

    /// <summary>
    /// The sign holds the direction and the absolute value the criterion, so negating a value flips
    /// only the direction, e.g. sortNameAscending (2) becomes sortNameDescending (-2).
    /// </summary>
    enum SortPatlistKind
    {
        sortYOBDescending = -3,
        sortNameDescending = -2,
        sortLastSessionDescending = -1,
        sortNone = 0,
        sortLastSessionAscending = 1,
        sortNameAscending = 2,
        sortYOBAscending = 3,
    }

    #region Unity-specific
    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    void Awake()
    {
        // Copied once, so that FillPatList can highlight this patient on every rebuild until the
        // user picks another one.
        localLastTreatedPatientUserID = LoggedinUser.lastTreatedPatientUserID;
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    void Start()
    {
        TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible); 
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);

        SceneFader.instance.ReplaceSceneToReturn("LoginScene");

        // The data-protection toggle and the search field's content type both follow the stored
        // HidePatientName preference.
        toggleDataprotection.isOn = HidePatientName;

        toggleReturnToLogin.isOn = GlobalConst.ReturnWithPassword;

        if (toggleDataprotection.isOn)
        {
            searchInputField.contentType = InputField.ContentType.Password;
        }
        else
        {
            searchInputField.contentType = InputField.ContentType.Standard;
        }
        searchInputField.text = "";
        iADLButton.SetActive(false);
        offlineSelftrainingButtonPanel.SetActive(false);
        
        // Start is also called again after a patient is added or removed, which reloads the list
        // from the server.
        ReadClientList();
    }

    private void ReadClientList()
    {
        // The loading panel stays up until the client download callback runs.
        SceneFader.instance.ShowLoadingPanel(0);
        StartCoroutine(ObdaRo.General.ReadClientsOfLoggedInTherapist((bool err, List<HA_User> clientList) =>
        {
            SceneFader.instance.HideLoadingPanel();

            Debug.Log("Downloaded patient list of size " + clientList.Count);
            foreach (HA_User pat in clientList)
            {
                UserDataSaver.instance.hA_User_Collection.AddOrReplaceByID(pat);
                UserDataSaver.instance.hA_Patient_Collection.AddOrReplaceByID(pat.patient);
            }

            // The instance is not stored here; FillPatListInfo reads its numbers from
            // LoggedinUser.PatientCounters.
            new TherapistPatientCounters(clientList, LoggedinUser);

            myPatList = clientList;

            // Setting a toggle's isOn below may reach a value-changed handler that calls
            // FillPatList and sets this flag to true; if the toggle was already on, nothing fires
            // and the call at the end builds the list.
            fillPatListWasCalled = false;
            changeSortDirectionOnClick = false;
            switch (SortPatlistBy)
            {
                case SortPatlistKind.sortLastSessionDescending:
                case SortPatlistKind.sortLastSessionAscending:
                    toggleLastSession.isOn = true;
                    break;
                case SortPatlistKind.sortNameDescending:
                case SortPatlistKind.sortNameAscending:
                    toggleName.isOn = true;
                    break;
                // sortYOB values and sortNone all select the year-of-birth toggle.
                default:
                    toggleYOB.isOn = true;
                    break;
            }
            changeSortDirectionOnClick = true;

            // Neither coroutine is awaited; the list is shown while prices and countries still
            // load.
            StartCoroutine(ObdaRo.Purchases.UpdatePurchaseCountries());    // do not wait for finish
            StartCoroutine(ObdaRo.Purchases.UpdatePrices());

            if (!fillPatListWasCalled)
            {
                FillPatList();
            }
        }));
    }

    /// <summary>
    /// Upper limit of licensed patients; it scales the badge opacity and decides whether the grace
    /// period starts.
    /// </summary>
    int MaxPatientCount
    {
        get
        {
            return LoggedinUser.maxPatientCount;
        }
    }

    void FillPatList()
    {
        // Set first, so ReadClientList can see that a handler already built the list.
        fillPatListWasCalled = true;

        const float scrollbarWidth = 32F;
        // The cell takes three quarters of the canvas width minus the scrollbar and the list's
        // left offset, e.g. 1920 × 0.75 − 32 − 20 = 1388 for an offset of 20.
        float cellwidth = canvasRT.rect.width * 3f / 4f - scrollbarWidth - patientList.offsetMin.x;

        patientListButtonHolderGLG.cellSize = new Vector2(cellwidth, 40);

        // Destroy removes the old buttons only at the end of the frame, so they still exist while
        // the new ones are created.
        foreach (Transform child in patientListButtonHolder)
        {
            Destroy(child.gameObject);
        }

        // With no patients there is no selection, so the labels are cleared and Continue is
        // hidden.
        if (myPatList == null || myPatList.Count == 0)
        {
            ChoosenUser = null;
            TextParser.Instance.SetTextToValue(currentPatientLabelText, "");
            TextParser.Instance.SetTextToValue(patListInfoText, "");
            continueButton.gameObject.SetActive(false);
            return;
        }

        // sort before adding to display them sorted
        SortPatlistKind sortCriteria = SortPatlistBy;
        // Entries with a null patient compare as equal to everything, so their position after the
        // sort is not defined. The sort runs in place on myPatList, so the buttons below
        // follow the sorted order.
        myPatList.Sort((user1, user2) =>
        {
            if (user1.patient == null || user2.patient == null)
            {
                return 0;
            }
            switch (sortCriteria)
            {
                case SortPatlistKind.sortYOBDescending:
                    return user2.patient.yearOfBirth.CompareTo(user1.patient.yearOfBirth);
                case SortPatlistKind.sortNameDescending:
                    return user2.userCode.CompareTo(user1.userCode);
                case SortPatlistKind.sortLastSessionDescending:
                    return user2.patient.latestTherapySessionAt.CompareTo(user1.patient.latestTherapySessionAt);
                case SortPatlistKind.sortLastSessionAscending:
                    return user1.patient.latestTherapySessionAt.CompareTo(user2.patient.latestTherapySessionAt);
                case SortPatlistKind.sortNameAscending:
                    return user1.userCode.CompareTo(user2.userCode);
                case SortPatlistKind.sortYOBAscending:
                    return user1.patient.yearOfBirth.CompareTo(user2.patient.yearOfBirth);
                case SortPatlistKind.sortNone:
                default:
                    return 0;
            }
        });

        // adapt size of list
        float newheight = patientListButtonHolder.gameObject.GetComponent<GridLayoutGroup>().cellSize.y * myPatList.Count;
        Vector2 listSize = patientListButtonHolder.sizeDelta;

        listSize.y = newheight;
        patientListButtonHolder.sizeDelta = listSize;

        patButtonList.Clear();

        // add patients                  
        continueButton.gameObject.SetActive(true);
        // Cleared before the loop, so if the last treated patient is filtered out, the fallback
        // after the loop picks the first shown button.
        ChoosenUser = null;
        int lastTreatedPatIdx = -1;
        int i = 0; // count the shown patients
        for (int k = 0; k < myPatList.Count; k++)
        {
            HA_User pat = myPatList[k];
            // The search matches a lower-cased substring of "userCode yearOfBirth ShortUserID",
            // e.g. typing "195" finds any patient born in the 1950s.
            if (searchInputField.text != "")
            {
                if (string.Format("{0} {1} {2}", pat.userCode, pat.patient.yearOfBirth.ToString(), pat.ShortUserID).ToLower().IndexOf(searchInputField.text.ToLower()) == -1)
                {
                    continue;
                }
            }
            Button btnEntry = Instantiate(patientListboxElementPrefab);
            // Registered before the prefab checks below, so an early return still leaves the
            // button in the list.
            patButtonList.Add(btnEntry);

            btnEntry.GetComponentInChildren<PatienListButtonScript>().patient = pat;

            ColorBlock buttonColors = btnEntry.colors;
            buttonColors.highlightedColor= GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
            btnEntry.colors = buttonColors;

            // check if the patient was last treated
            if (pat.userID == localLastTreatedPatientUserID)
            {
                // The last treated patient gets the gold highlight and becomes the selection;
                // OnPatientListButtonClicked uses the same color.
                btnEntry.image.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25F);
                ChoosenUser = pat;
                TextParser.Instance.SetTextToValue(currentPatientLabelText, string.Format(TextParser.Instance.GetValue("Current Patient Label"), pat.GetUserCode(toggleDataprotection.isOn)));
                FillIADLInfo();
                // The index into patButtonList, which holds only the patients that passed the search filter.
                lastTreatedPatIdx = patButtonList.Count - 1;
            }

            // get the name and license text from the prefab
            Text[] texts = btnEntry.GetComponentsInChildren<Text>();
            int nameIdx = -1;
            int licenseIdx = -1;
            for (int j = 0; j < texts.Length; j++)
            {
                if (texts[j].gameObject.name == "Name Text")
                {
                    nameIdx = j;
                    continue;
                }
                else if (texts[j].gameObject.name == "License Text")
                {
                    licenseIdx = j;
                    continue;
                }
            }

            // get the license image
            Image[] imgs = btnEntry.GetComponentsInChildren<Image>();
            int licenseImgIdx = -1;
            for (int j = 0; j < imgs.Length; j++)
            {
                if (imgs[j].gameObject.name == "License Image")
                {
                    licenseImgIdx = j;
                    break;
                }
            }

            // Each prefab instance must have children named "Name Text", "License Text" and
            // "License Image"; otherwise the build stops and the remaining patients get no
            // buttons.
            if (nameIdx == -1 || licenseIdx == -1 || licenseImgIdx == -1)
            {
                Debug.LogError("\"Name Text\" or \"License Text\" or \"License Image\" not found in patientListboxElementPrefab");
                return;
            }

            string daysSinceLastTherapy = TextParser.Instance.GetValue("NeverInTherapy");
            if (pat.patient.HasDoneAtLeastOneTraining())
            {
                daysSinceLastTherapy = string.Format(TextParser.Instance.GetValue("LastTherapyAt"), pat.patient.latestTherapySessionAt.ToShortDateString());
            }

            // A different text template is used when no year of birth is set.
            string key = pat.patient.YearOfBirthIsSet() ? "PatientInListWithoutID" : "PatientInListWithoutIDWithoutYOB";
            
            // even if we replace the patient-ID (for data-protection),
            // we should sort ON the secret patient-ID!
            texts[nameIdx].text = string.Format(
                TextParser.Instance.GetValue(key),
                pat.GetUserCode(toggleDataprotection.isOn),
                pat.patient.yearOfBirth.ToString(),
                daysSinceLastTherapy);

            // Passing false keeps the prefab's local layout values, so the GridLayoutGroup can
            // place the button.
            btnEntry.transform.SetParent(patientListButtonHolder, false);
            // Badge priority: a paid patient not covered by the therapist's license shows the paid
            // icon, then a patient whose last session is more than PAT_OUT_OF_THERAPY_DURATION
            // days old shows the sleeping icon, and only the rest get a running number.
            if (pat.UserPaymentType == HA_User.PaymentType.Paid && !pat.TherapistLicenseCoversHomeUsage)
            {
                texts[licenseIdx].gameObject.SetActive(false);
                imgs[licenseImgIdx].gameObject.SetActive(true);
                imgs[licenseImgIdx].sprite = paidSprite;
                imgs[licenseImgIdx].color = new Color(0, 0, 0, 0.3F);
            }
            else if (pat.patient.latestTherapySessionAt.AddDays(HA_User.PAT_OUT_OF_THERAPY_DURATION) < DateTime.Now)
            {
                texts[licenseIdx].gameObject.SetActive(false);
                imgs[licenseImgIdx].gameObject.SetActive(true);
                imgs[licenseImgIdx].sprite = sleepingSprite;
                imgs[licenseImgIdx].color = new Color(0, 0, 0, 0.3F);
            }
            else
            {
                // o.k., we have a valid license to show
                i++;
                imgs[licenseImgIdx].gameObject.SetActive(false);
                texts[licenseIdx].gameObject.SetActive(true);
                texts[licenseIdx].text = i.ToString();
                Color col = Color.black;
                // The number gets darker as it nears the limit, e.g. i = 4 with MaxPatientCount =
                // 10 gives alpha 0.2; with a limit of 0, the float division gives infinity and
                // Clamp01 yields 1.
                float tempa = Mathf.Clamp01((float)i / MaxPatientCount * 0.5F);
                col.a = tempa;
                texts[licenseIdx].color = col;
            }

            // add patient to list
            btnEntry.onClick.RemoveAllListeners();
            // btnEntry is declared inside the loop, so each listener captures its own button.
            btnEntry.onClick.AddListener(() => OnPatientListButtonClicked(btnEntry));
        }

        // If no patient was found as last treated, use the first one
        if (patButtonList.Count > 0 && lastTreatedPatIdx == -1)
        {
            lastTreatedPatIdx = 0;
            patButtonList[lastTreatedPatIdx].image.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25F);
            ChoosenUser = patButtonList[lastTreatedPatIdx].GetComponentInChildren<PatienListButtonScript>().patient;
            TextParser.Instance.SetTextToValue(currentPatientLabelText, string.Format(TextParser.Instance.GetValue("Current Patient Label"), ChoosenUser.GetUserCode(toggleDataprotection.isOn)));
        }

        // Applies the new height and layout before the scrollbar value is set, so the scroll
        // position fits the new content.
        Canvas.ForceUpdateCanvases();

        // wenn anteilsmässig in der hinteren Hälfte der Liste, dann die Liste etwas weiter aufrollen 
        if (lastTreatedPatIdx * 2 > patButtonList.Count)
        {
            lastTreatedPatIdx++;
        }

        float scrollpos = 1F;
        // A single button divides by zero, so scrollpos stays at 1, which is the top.
        if (patButtonList.Count > 1)
        {
            scrollpos = 1F - lastTreatedPatIdx / (float)(patButtonList.Count - 1);
        }
        if (scrollpos <= 0)     // with the value of 0 the scollbar is not visible
        {
            scrollpos = 0.0001F;
        }
        patListScrollBar.value = scrollpos;

        FillPatListInfo();
    }

    // access to the "global state"
    static HA_User LoggedinUser
    {
        get
        {
            return UserDataSaver.instance.loggedinUser;
        }
    }

    /// <summary>
    /// Stored on the shared UserDataSaver instance instead of this scene, so a selection made here
    /// is still available after a scene change.
    /// </summary>
    HA_User ChoosenUser
    {
        get
        {
            return UserDataSaver.instance.choosenUser;
        }
        set
        {
            UserDataSaver.instance.choosenUser = value;
        }
    }

    void FillPatListInfo()
    {
        // Guards against a call before the download has filled the list, or after
        // OnNewPatButtonClicked cleared it.
        if (myPatList == null)
        {
            return;
        }

        TherapistPatientCounters counters = LoggedinUser.PatientCounters;

        string licInfoKey = "PatListInfo1Online";
        string licErrorKey = "PatListInfo2OnlineLicenseOK";

        // header
        string header = string.Format(TextParser.Instance.GetValue(licInfoKey), counters.TotalCount, counters.UsingLicense, counters.AtHome) + "\n";


        // Grace period: the first time the licensed count exceeds the limit, the deadline is set
        // GRACE_DAYS_WITHOUT_LICENSE days ahead; in debug builds a later pass moves it to
        // yesterday, and getting back under the limit clears it to MinValue.
        if (counters.UsingLicense > MaxPatientCount)
        {
            if (LoggedinUser.morePatientsLicensePurchaseNeededUntil == DateTime.MinValue)
            {
                LoggedinUser.SetMorePatientsLicensePurchaseNeededUntil(DateTime.Now.AddDays(HA_User.GRACE_DAYS_WITHOUT_LICENSE));
            }
            else if (Debug.isDebugBuild)
            {
                LoggedinUser.SetMorePatientsLicensePurchaseNeededUntil(DateTime.Now.AddDays(-1));
            }
        }
        else
        {
            LoggedinUser.SetMorePatientsLicensePurchaseNeededUntil(DateTime.MinValue);
        }
        // Saved every time, because the deadline may have changed above.
        UserDataSaver.instance.SaveLoggedinUser();

        // The license state decides which localized warning text is shown; the deadline set above
        // feeds the patient-count states.
        HA_LicenseState licState = LoggedinUser.CheckLicenseState(GlobalConst.HA_ModuleGroups.Unknown, null);
        switch (licState)
        {
            case HA_LicenseState.lsLicenseOK:
                licenseWarningText.text = string.Format(TextParser.Instance.GetValue(licErrorKey), MaxPatientCount, LoggedinUser.SubscriptionEndDate().ToShortDateString());
                break;

            case HA_LicenseState.lsNumPatsRunoutSoon:
                licenseWarningText.text = string.Format(TextParser.Instance.GetValue("PatListInfo2WarningCount"), MaxPatientCount, counters.UsingLicense, LoggedinUser.morePatientsLicensePurchaseNeededUntil.ToShortDateString());                
                break;

            case HA_LicenseState.lsNumPatsIsRunout:
                licenseWarningText.text = string.Format(TextParser.Instance.GetValue("PatListInfo2ErrorCount"), LoggedinUser.morePatientsLicensePurchaseNeededUntil.ToShortDateString(), MaxPatientCount, counters.UsingLicense);
                break;
            case HA_LicenseState.lsTotalRunoutSoon:
                if (LoggedinUser.HasAutoRenewingSubscription)
                {
                    licenseWarningText.text = string.Format(TextParser.Instance.GetValue("PatListInfo2AutorenewalSoon"), LoggedinUser.SubscriptionEndDate().ToShortDateString());
                }
                else
                {
                    licenseWarningText.text = string.Format(TextParser.Instance.GetValue("PatListInfo2WarningTime"), LoggedinUser.SubscriptionEndDate().ToShortDateString());
                }
                break;
            case HA_LicenseState.lsTotalIsRunout:
                // The final key is "PatListInfo2ErrorTimeRunout" after an earlier subscription,
                // otherwise "PatListInfo2ErrorTimeTrialEnds".
                string key = "PatListInfo2ErrorTime";
                if (LoggedinUser.UserHasHadSubscriptionsBefore)
                {
                    key += "Runout";
                }
                else
                {
                    key += "TrialEnds";
                }
                licenseWarningText.text = string.Format(TextParser.Instance.GetValue(key), LoggedinUser.SubscriptionEndDate().ToShortDateString());
                break;
        }

        if (licState == HA_LicenseState.lsLicenseOK)
        {
            patListInfoText.gameObject.SetActive(true);
            licenseWarningPanel.SetActive(false);
        }
        else
        {
            // don't show the long text all the time, but only from time to time
            DateTime prevTime = HaPlayerPrefs.GetDateTimeOrDefaultToMinValue(LICENSE_WARNING_PANEL_LAST_SHOWN);
            DateTime nowTime = DateTime.Now;
            double hoursBetween = (nowTime - prevTime).TotalHours;
            if ((hoursBetween > 4) && !LoggedinUser.HasAutoRenewingSubscription)
            {
                HaPlayerPrefs.SetDateTime(LICENSE_WARNING_PANEL_LAST_SHOWN, nowTime);
                patListInfoText.gameObject.SetActive(false);
                licenseWarningPanel.SetActive(true);
            }
            else
            {
                patListInfoText.gameObject.SetActive(true);
                licenseWarningPanel.SetActive(false);
            }
        }

        // The info text always gets the header plus the warning text, even while the warning panel
        // covers it.
        TextParser.Instance.SetTextToValue(patListInfoText, header + licenseWarningText.text);
    }

    HA_User lastPatClicked = null;
    void OnPatientListButtonClicked(Button clickedButton)
    {
        HA_User clickedUser = clickedButton.gameObject.GetComponentInChildren<PatienListButtonScript>().patient;

        // A second click on the same patient within 300 ms acts like Continue.
        if ((clickedUser == lastPatClicked) && ((System.DateTime.Now - lastPatClickedTime).TotalMilliseconds < 300))
        {
            OnContinueButtonClicked();
            return;
        }
        lastPatClicked = clickedUser;
        lastPatClickedTime = System.DateTime.Now;

        ChoosenUser = clickedUser;
        TextParser.Instance.SetTextToValue(currentPatientLabelText, string.Format(TextParser.Instance.GetValue("Current Patient Label"), clickedUser.GetUserCode(toggleDataprotection.isOn)));
        // Only the local copy changes; the logged-in user is updated when the scene is left
        // through Continue or IADL.
        localLastTreatedPatientUserID = clickedUser.userID;

        FillIADLInfo();

        // Only the clicked button keeps the gold highlight; every other shown button returns to
        // white.
        foreach (Button btn in patButtonList)
        {
            if (btn == clickedButton)
            {
                btn.image.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25F);
            }
            else
            {
                btn.image.color = Color.white;
            }
        }
    }

    /// <summary>
    /// While a panel is open, the common Escape handler is switched off, so Update can close the
    /// panel with Cancel instead of leaving the scene.
    /// </summary>
    static void EnableSceneBackWithESC()
    {
        SceneFader.instance.useCommonEscapeHandler = true;
    }

    static void DisableSceneBackWithESC()
    {
        SceneFader.instance.useCommonEscapeHandler = false;
    }

    public void OnEnableOfflineSelftrainingButtonClicked()
    {
    }

    public void OnStartSelftrainingBtnClick()
    {
    }
    public void OnSelftrainingCloseBtnClick()
    {
    }

    public void OnSelftrainingChangePWBtnClick()
    {
    }

    #endregion

    /// <summary>
    /// Toggles the add panel: a second call closes it and turns scene-level Escape back on.
    /// </summary>
    public void OnAddPatButtonClicked()
    {
        if (addPatPanel.activeInHierarchy)
        {
            addPatPanel.SetActive(false);
            EnableSceneBackWithESC();
        }
        else
        {
            addPatPanel.SetActive(true);
            DisableSceneBackWithESC();
        }
    }

    public void OnAddPatBackButtonClicked()
    {
        OnAddPatButtonClicked();
    }

    public void OnDeletePatButtonClicked()
    {
        // Without a selected patient, the delete panel can't be opened.
        if (ChoosenUser == null)
        {
            return;
        }

        if (deletePatPanel.activeInHierarchy)
        {
            deletePatPanel.SetActive(false);
            EnableSceneBackWithESC();
        }
        else
        {
            deletePatPanel.SetActive(true);
            deletePatExplanationText.text = string.Format(TextParser.Instance.GetValue("Delete Pat Explanation With Name"), ChoosenUser.userCode);
            DisableSceneBackWithESC();
        }
    }

    public void OnNoDelPatLocalButtonClicked()
    {
        deletePatPanel.SetActive(false);
        EnableSceneBackWithESC();
    }

    public void OnYesDelPatLocalButtonClicked()
    {
        deletePatPanel.SetActive(false);
        EnableSceneBackWithESC();

        // The removal runs on the server; the callback picks the patient to highlight next and
        // then calls Start, which reloads the list.
        StartCoroutine(ObdaRo.General.DisassociateClientFromTherapist(ChoosenUser, () =>
        {
            localLastTreatedPatientUserID = new HA_DataID(); ;

            int index = 0;
            // Finds the deleted patient's index, or stops at Count when it is not in the list.
            while (index < myPatList.Count && myPatList[index].userID != ChoosenUser.userID)
            {
                index++;
            }

            // The patient before the deleted one is chosen, but only when that index is above 0:
            // deleting entry 3 selects entry 2, while deleting entry 0 or 1 leaves the ID unset
            // and falls through to the first patient that is not the deleted one.
            index--;
            if (index > 0 && index < myPatList.Count)
            {
                localLastTreatedPatientUserID = myPatList[index].userID;
            }
            if (localLastTreatedPatientUserID.IsUnset())
            {
                foreach (HA_User pat in myPatList)
                {
                    if (!pat.userID.IsUnset() && (pat.userID != ChoosenUser.userID))
                    {
                        localLastTreatedPatientUserID = pat.userID;
                        break;
                    }
                }
            }

            Start();
        }));
    }

    public void OnTherapistButtonClicked()
    {
        SceneFader.instance.LoadScene("UserEditScene");
    }

    public void OnAddPatsLocalButtonClicked()
    {
        addPatPanel.SetActive(false);
        EnableSceneBackWithESC();

        // Both the email and the patient ID are lower-cased before the lookup; on success the new
        // patient's ID becomes the one to highlight after Start reloads the list.
        StartCoroutine(ObdaRo.General.AssociateClientWithTherapist(emailInputField.text.ToLower(), patIDInputField.text.ToLower(), (HA_DataID addedPatUSerID) => {
            localLastTreatedPatientUserID = addedPatUSerID;
            Start();
        }, () => {
            ShowMessagePanel(TextParser.Instance.GetValue("PatientNotFound"), true);
        }));
    }

    void ShowMessagePanel(string text, bool speekText)
    {
        messagePanel.ShowMessage(text);
    }

    // new bool PlayerPrefs
    public bool HidePatientName
    {
        get
        {
            return HaPlayerPrefs.GetBoolDefaultToFalse(PREF_HIDEPATIENTNAME);
        }
        set
        {
            HaPlayerPrefs.SetBool(PREF_HIDEPATIENTNAME, value);
        }
    }
    const string PREF_HIDEPATIENTNAME = "Pref_HidePatientName";

    /// <summary>
    /// A missing preference means the default order is last session, descending.
    /// </summary>
    PatientListSceneScript.SortPatlistKind SortPatlistBy
    {

        get
        {
            if (HaPlayerPrefs.HasKey(PREF_SORTPATLISTBY))
            {
                return (SortPatlistKind)HaPlayerPrefs.GetInt(PREF_SORTPATLISTBY);
            }
            else
            {
                return SortPatlistKind.sortLastSessionDescending;
            }
        }

        set
        {
            HaPlayerPrefs.SetInt(PREF_SORTPATLISTBY, (int)value);
        }
    }
    const string PREF_SORTPATLISTBY = "Pref_SortPatlistBy";

    public void OnToggleDataprotectionValueChanged(bool isOn)
    {
        this.HidePatientName = isOn;
        if (isOn)
        {
            searchInputField.contentType = InputField.ContentType.Password;
        }
        else
        {
            searchInputField.contentType = InputField.ContentType.Standard;
        }
        // Rebuilt so that every label switches between the hidden and the shown user code.
        FillPatList();
    }

    public void OnContinueButtonClicked()
    {
        if (ChoosenUser == null)
        {
            return;
        }
        // The return-to-login choice and the selected patient are written to global state and
        // saved before the module scene loads.
        GlobalConst.ReturnWithPassword = toggleReturnToLogin.isOn;

        LoggedinUser.SetLastTreatedPatientUserID(ChoosenUser.userID);
        UserDataSaver.instance.SaveLoggedinUser();

        SceneFader.instance.LoadScene("ModuleChoiceScene");
    }

    public void OnToggleLastSessionValueChanged(bool isOn)
    {
        if (isOn)
        {
            //Last-Session
            if (SortPatlistBy != SortPatlistKind.sortLastSessionAscending && SortPatlistBy != SortPatlistKind.sortLastSessionDescending)
            {
                SortPatlistBy = SortPatlistKind.sortLastSessionDescending;
            }
            else if (changeSortDirectionOnClick)
            {
                SortPatlistBy = (SortPatlistKind)((int)SortPatlistBy * -1);
            }

            FillPatList();
            // The arrow sprite follows the direction chosen above: down for ascending, up for
            // descending.
            if (SortPatlistBy == SortPatlistKind.sortLastSessionAscending)
            {
                toggleLastSessionCheckmark.sprite = radioArrowDown;
            }
            else
            {
                toggleLastSessionCheckmark.sprite = radioArrowUp;
            }
        }
    }

    public void OnToggleNameValueChanged(bool isOn)
    {
        if (isOn)
        {
            //Name
            if (SortPatlistBy != SortPatlistKind.sortNameAscending && SortPatlistBy != SortPatlistKind.sortNameDescending)
            {
                SortPatlistBy = SortPatlistKind.sortNameAscending;
            }
            else if (changeSortDirectionOnClick)
            {
                SortPatlistBy = (SortPatlistKind)((int)SortPatlistBy * -1);
            }

            FillPatList();
            if (SortPatlistBy == SortPatlistKind.sortNameAscending)
            {
                toggleNameCheckmark.sprite = radioArrowDown;
            }
            else
            {
                toggleNameCheckmark.sprite = radioArrowUp;
            }
        }
    }

    public void OnToggleYOBValueChanged(bool isOn)
    {
        if (isOn)
        {
            //YOB
            if (SortPatlistBy != SortPatlistKind.sortYOBAscending && SortPatlistBy != SortPatlistKind.sortYOBDescending)
            {
                SortPatlistBy = SortPatlistKind.sortYOBAscending;
            }
            else if (changeSortDirectionOnClick)
            {
                SortPatlistBy = (SortPatlistKind)((int)SortPatlistBy * -1);
            }

            FillPatList();
            if (SortPatlistBy == SortPatlistKind.sortYOBAscending)
            {
                toggleYOBCheckmark.sprite = radioArrowDown;
            }
            else
            {
                toggleYOBCheckmark.sprite = radioArrowUp;
            }
        }
    }

    public void OnNewPatButtonClicked()
    {
        // Clearing the selection and the list sends the edit scene off with no patient, whereas
        // OnEditPatButtonClicked keeps the current ChoosenUser.
        ChoosenUser = null;
        myPatList = null;
        SceneFader.instance.LoadScene("PatientEditScene");
    }

    public void OnEditPatButtonClicked()
    {
        SceneFader.instance.LoadScene("PatientEditScene");
    }

    public void OnSearchInputFieldValueChanged(string inputText)
    {
        // Leading spaces are removed and written back to the field, so the filter never matches on
        // them.
        string clean = inputText.TrimStart(' ');
        if (clean != inputText)
        {
            searchInputField.text = clean;
        }
        FillPatList();
    }

    void OnLicenseChallengeCloseClicked()
    {
    }

    public void OnBuyPatsButtonClicked()
    {
        if (UserDataSaver.instance.ShouldShowHeadAppSubsscriptionManager())
        {
            SceneFader.instance.LoadScene("SubscriptionsManagerScene");
        }
        else
        {
            // The message key is built from the user's subscription manager name, so each manager
            // needs its own localized entry.
            ShowMessagePanel(TextParser.Instance.GetValue("Wrong Subscription Store " + LoggedinUser.UserSubscriptionManager.ToString()), true);
        }
    }


    void Update()
    {
        // Cancel closes whichever panel is open by calling its toggle method, which also turns
        // scene-level Escape back on.
        if (Input.GetButtonUp("Cancel"))
        {
            if (addPatPanel.activeInHierarchy)
            {
                OnAddPatButtonClicked();
            }

            if (deletePatPanel.activeInHierarchy)
            {
                OnDeletePatButtonClicked();
            }
        }
    }

    /// <summary>
    /// Hides the warning panel and shows the short info text again; the 4-hour timestamp was
    /// already saved when the panel opened.
    /// </summary>
    public void OnUnderstoodButtonClicked()
    {
        licenseWarningPanel.SetActive(false);
        patListInfoText.gameObject.SetActive(true);
    }

    public void OnTermsButtonClicked()
        {
        GlobalConst.OpenInNewTab(TextParser.Instance.GetValue("TermsURL"));
        }

    public void OnPrivacyButtonClicked()
        {
        GlobalConst.OpenInNewTab(TextParser.Instance.GetValue("PrivacyURL"));
        }

    public void OnIADLButtonClicked()
    {
        if (ChoosenUser == null)
        {
            return;
        }

        // Like Continue, this saves the selected patient as last treated before it loads the
        // assessment scene.
        LoggedinUser.SetLastTreatedPatientUserID(ChoosenUser.userID);
        UserDataSaver.instance.SaveLoggedinUser();
        SceneFader.instance.LoadScene("IADLScene");
    }

    bool UseIADL
    {
        get
        {
            // The assessment applies when the patient is at least 65 this calendar year, or when
            // the therapy reason lies in the enum range from stroke to
            // parkinsons inclusive. ChoosenUser and its patient must not be null.
            return
                    (ChoosenUser.patient.YearOfBirthIsSet() && ChoosenUser.patient.yearOfBirth + 65 <= DateTime.Now.Year)
                 || (ChoosenUser.patient.therapyReason >= HA_Patient.TherapyReason.stroke
                 && ChoosenUser.patient.therapyReason <= HA_Patient.TherapyReason.parkinsons);
        }
    }

    /// <summary>
    /// Needs a selected patient with a patient record; in FillPatList it is called only right after
    /// ChoosenUser is set.
    /// </summary>
    void FillIADLInfo()
    {
        bool iADLVisible = UseIADL;
        iADLButton.SetActive(iADLVisible);

        if (iADLVisible)
        {
            string iADLScore = ChoosenUser.patient.IADLScore.ToString();
            // A score of -1 is shown as the localized "Unknown" text instead of the number.
            if (iADLScore == "-1")
            {
                iADLScore = TextParser.Instance.GetValue("Unknown");
            }
            iADLButtonText.text = string.Format(TextParser.Instance.GetValue("IADL Button"), iADLScore);
        }
    }
}
