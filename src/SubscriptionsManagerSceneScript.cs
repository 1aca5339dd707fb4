/*
 * Lets a user see their current module-group license, pick a product to buy or change, or redeem
 * an online license code, then enter billing data and start a purchase. Start sets up the panels
 * and fills the address fields from the logged-in user. A coroutine then waits for the in-app
 * purchase component, works out the licensed product from the two module-group license end dates,
 * and draws the choice buttons. Choice clicks and license-code edits all end in
 * EnableLicenseChoosenButton, which shares licenseToBuy, the checkmarks and licenscodeIsValid.
 * OnLicenseChoosenButtonClicked either cashes in the code or opens the order panel, where
 * OnBuyButtonClicked checks the fields, saves the user and requests an invoice or a payment URL.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;

using static ObdaRo.PaymentCountry;

public class SubscriptionsManagerSceneScript : MonoBehaviour
{
    [SerializeField] private GameObject startupPanel;
    [SerializeField] private GameObject headAppOrderPanel;
    [SerializeField] private GameObject appleBuyConfirmPanel;
    [SerializeField] private TMPMessagePanel messagePanel;
    [SerializeField] private TextMeshProUGUI licenseInfoText;
    /// <summary>
    /// choiceButtons, priceTexts, durationTexts and buttonCheckmarks are parallel arrays indexed by
    /// the int value of InAppPurchase.ProductKind. DrawChoiceButtons loops over
    /// choiceButtons.Length and indexes the other arrays with it, so they must be at least as long.
    /// </summary>
    [SerializeField] private HeadAppButton[] choiceButtons;
    [SerializeField] private TextMeshProUGUI[] priceTexts;
    [SerializeField] private TextMeshProUGUI[] durationTexts;
    [SerializeField] private GameObject[] buttonCheckmarks;
    [SerializeField] private GameObject licenseChoosenButton;
    [SerializeField] private TextMeshProUGUI licenseChoosenButtonText;
    [SerializeField] private TMP_InputField ifLicensecode;
    [SerializeField] private InputField ifFacility;
    [SerializeField] private InputField ifName;
    [SerializeField] private InputField ifStreet;
    [SerializeField] private InputField ifZIP;
    [SerializeField] private InputField ifCity;
    [SerializeField] private InputField ifVATID;
    [SerializeField] private HeadAppButton buyModulesButton;
    [SerializeField] private Button appleBuyConfirmButton;
    [SerializeField] private TextMeshProUGUI appleBuyConfirmButtonText;
    [SerializeField] private Text paymentSummaryText;
    [SerializeField] private Dropdown countryDropdown;
    [SerializeField] private Text countryDropdownLabel;
    [SerializeField] private Toggle toggleSubscription;
    /// <summary>
    /// When this toggle is off, OnBuyButtonClicked requests a manual invoice instead of opening a
    /// payment URL.
    /// </summary>
    public Toggle toggleOnlinePurchase;
    [SerializeField] private TextMeshProUGUI callDistributorMessageText;
    [SerializeField] private Text buyHeadLineText;
    [SerializeField] private Text subscrAddText;
    [SerializeField] private InAppPurchase inAppPurchase;

    private GameObject callDistributorMessagePanel;
    /// <summary>
    /// Worked out in WaitUntilIAPisInitialized from which module-group licenses end after now. It
    /// stays None if none do.
    /// </summary>
    private InAppPurchase.ProductKind currentLicensedProduct; 
    private InAppPurchase.ProductKind wantedLicensedProduct;
    private int numberOfPatients;
    /// <summary>
    /// True when any license was active at scene load. It picks the info line, the confirm button
    /// label and the summary heading.
    /// </summary>
    private bool userHadLicenseInital;
    private HA_ModuleGroupLicense HeadAppLicense;
    private HA_ModuleGroupLicense NeuroVitalisLicense;
    /// <summary>
    /// Defaults to euro until the IAP wait finishes and PurchasePrices reports the real currency.
    /// </summary>
    private bool currencyIsEuro = true;
    /// <summary>
    /// True when either license does not show a subscription-end warning. It drives the renewal
    /// text and the subscription toggle.
    /// </summary>
    private bool autoRenewing;
    public Currency GetCurrency()
    { return currencyIsEuro ? Currency.EUR : Currency.USD; }
    /// <summary>
    /// Filled in Start before any outline colouring, because SetInputFieldOutlineColor checks
    /// membership in this list. Facility is included only for therapists, and the VAT ID is never
    /// included.
    /// </summary>
    private List<InputField> mandatoryInputfields;
    
    /// <summary>
    /// Stays MinValue when no license is active. When both licenses are active it holds the
    /// NeuroVitalis end, because that assignment runs second.
    /// </summary>
    private DateTime licenseEnd = DateTime.MinValue;
    /// <summary>
    /// Set only by SetChoiceButtonCheckmarks. It is used as an index into productNames and
    /// priceTexts when the summary is built.
    /// </summary>
    private InAppPurchase.ProductKind licenseToBuy = InAppPurchase.ProductKind.None;

    private HA_User user;
    private TextParser tp { get { return TextParser.Instance; } }
    private UserDataSaver uds { get { return UserDataSaver.instance; } }

    /// <summary>
    /// Localized names split on ';' and indexed by the int value of ProductKind, in the same way as
    /// the button arrays.
    /// </summary>
    private string[] productNames;
    private string sLicenseDuration;
    private string offeredFinalPrice;

    // ########################################################################################

    private void Start()
    {
        // Scene texts must be initialized before the many GetValue calls below.
        tp.InitalizeScene("HeadApp");

        // The panel is the text's parent object, so showing or hiding the panel also shows or
        // hides the message text.
        callDistributorMessagePanel = callDistributorMessageText.transform.parent.gameObject;
        if (HABranding.verticalLogoName == "/GaldaTixDigitalHoch")
            callDistributorMessageText.text = tp.GetValue("Call Distributor Message Galdatix");

        // Asset initialization
        startupPanel.SetActive(true);
        headAppOrderPanel.SetActive(false);
        appleBuyConfirmPanel.SetActive(false);
        messagePanel.gameObject.SetActive(false);
        callDistributorMessagePanel.SetActive(false);
        // The list is rebuilt on every Start. The therapist check decides whether the facility
        // name must be filled.
        mandatoryInputfields = new List<InputField>();
        if (uds.UserIsTherapist) mandatoryInputfields.Add(ifFacility);
        mandatoryInputfields.Add(ifName);
        mandatoryInputfields.Add(ifStreet);
        mandatoryInputfields.Add(ifZIP);
        mandatoryInputfields.Add(ifCity);
        // Moves the ZIP field's parent container among its siblings: first under the de-DE locale,
        // last otherwise.
        var ifZIPTransform = ifZIP.transform.parent;
        if (GlobalConst.GetSystemUnityLocale() == "de-DE")
            ifZIPTransform.SetAsFirstSibling();
        else
            ifZIPTransform.SetAsLastSibling();

        // Value initialization
        user = uds.loggedinUser;
        productNames = tp.GetValue("Product Names").Split(';');
        // Holds a text key first, then is overwritten with the localized duration text for that
        // key.
        sLicenseDuration = uds.UserIsTherapist ? "License Duration Thera" : "License Duration Pat";
        sLicenseDuration = tp.GetValue(sLicenseDuration);
        FillDropDown(countryDropdown, user);
        ifFacility.text = user.userFacility;
        // Colours each prefilled field right away, so mandatory fields with under three characters
        // show a red outline from the start.
        SetInputFieldOutlineColor(ifFacility.text, ifFacility);
        ifName.text = user.userCode;
        SetInputFieldOutlineColor(ifName.text, ifName);
        ifStreet.text = user.userStreet;
        SetInputFieldOutlineColor(ifStreet.text, ifStreet);
        ifZIP.text = user.userZIP;
        SetInputFieldOutlineColor(ifZIP.text, ifZIP);
        ifCity.text = user.userCity;
        SetInputFieldOutlineColor(ifCity.text, ifCity);
        ifVATID.text = user.userVATID;
        SetInputFieldOutlineColor(ifVATID.text, ifVATID);

        // License data and prices depend on the purchase component, so the choice buttons are
        // drawn only after it is ready.
        StartCoroutine(WaitUntilIAPisInitialized());
    }

    private bool IAPIsInitialized
    {
        get {
            return inAppPurchase.IsInitialized();
        }
    }

    /// <summary>
    /// The do-while always yields at least one frame, then polls once per frame until the component
    /// is initialized or five wall-clock seconds pass. On timeout it only logs, so
    /// DrawChoiceButtons never runs and the buttons stay unconfigured.
    /// </summary>
    private IEnumerator WaitUntilIAPisInitialized()
    {
        var waitEndTime = DateTime.Now.AddSeconds(5);
        do
        {
            yield return null;
        } while (!IAPIsInitialized && waitEndTime > DateTime.Now);

        if (IAPIsInitialized)
        {
            currencyIsEuro = PurchasePrices.GetCurrency() == Currency.EUR;

            numberOfPatients = user.maxPatientCount;

            HeadAppLicense = user.GetModuleGroupLicense(GlobalConst.HA_ModuleGroups.Attention);
            NeuroVitalisLicense = user.GetModuleGroupLicense(GlobalConst.HA_ModuleGroups.NeuroVitalis);

            // Trace: only HeadApp active gives HeadApp; only NeuroVitalis gives NeuroVitalis; both
            // active gives HAandNV, with licenseEnd taken from NeuroVitalis.
            currentLicensedProduct = InAppPurchase.ProductKind.None;
            if (HeadAppLicense.End > DateTime.Now)
            {
                currentLicensedProduct = InAppPurchase.ProductKind.HeadApp;
                licenseEnd = HeadAppLicense.End;
            }
            if (NeuroVitalisLicense.End > DateTime.Now)
            {
                currentLicensedProduct = InAppPurchase.ProductKind.NeuroVitalis;
                licenseEnd = NeuroVitalisLicense.End;
            }
            if (HeadAppLicense.End > DateTime.Now && NeuroVitalisLicense.End > DateTime.Now)
                currentLicensedProduct = InAppPurchase.ProductKind.HAandNV;
            userHadLicenseInital = currentLicensedProduct != InAppPurchase.ProductKind.None;

            // Example: if HeadApp shows the end warning but NeuroVitalis does not, autoRenewing is
            // true.
            autoRenewing = !HeadAppLicense.DoShowSubscriptionEndWarining || !NeuroVitalisLicense.DoShowSubscriptionEndWarining;

            DrawChoiceButtons();
        }
        else
        {
            Debug.LogError("InAppPurchase.IsInitialized() failed within 5 seconds");
            yield break;
        }
    }

    private void DrawChoiceButtons()
    {
        // Returns without drawing anything when no choice buttons are assigned.
        if (choiceButtons == null) return;

        // --- draw license button and checkboxes

        // License Info Line

        if (!userHadLicenseInital)
            licenseInfoText.text = tp.GetValue("No License");
        else
        {
            // The headline format takes the product name as {0}, the end date as {1} and the
            // status as {2}.
            string headLine = tp.GetValue("You Current License"),
                status = string.Empty;
            if (uds.UserIsTherapist)
            {
                status = string.Format(tp.GetValue("For n Patients"), numberOfPatients);
            }
            if (autoRenewing)
            {
                if (uds.UserIsTherapist)
                {
                    // Only Monthly and Annual intervals add renewal text, so a therapist on any
                    // other interval gets the patient count alone.
                    if (uds.loggedinUser.SubscriptionInterval == SubscriptionInterval.Monthly) status += tp.GetValue("With Monthly Renewal");
                    if (uds.loggedinUser.SubscriptionInterval == SubscriptionInterval.Annual) status += tp.GetValue("With Annual Renewal");
                }
                else
                {
                    status += tp.GetValue("With Renewal");
                }
            }

            licenseInfoText.text = string.Format(headLine, productNames[(int)currentLicensedProduct],
                licenseEnd.ToShortDateString(), status);
        }

        // hide "yearly subscription" for therapists
        toggleSubscription.gameObject.SetActive(!uds.UserIsTherapist);
        // Therapists never see the toggle, but it is forced on so their orders count as
        // subscriptions.
        toggleSubscription.isOn = autoRenewing || uds.UserIsTherapist;

        // A combined license whose two parts end on different dates, or a therapist whose patient
        // count is not 10, cannot be changed here. The user sees the message, and confirming
        // returns to the previous scene before any button is configured.
        bool medUnequalEnds = currentLicensedProduct == InAppPurchase.ProductKind.HAandNV &&
            HeadAppLicense.End.Date != NeuroVitalisLicense.End.Date;
        if (medUnequalEnds) Debug.Log("licenses of HA and NV have different end dates");
        bool patNoCountZehn = uds.UserIsTherapist && numberOfPatients != 10;
        if (patNoCountZehn) Debug.Log("therapist has " + numberOfPatients.ToString() + " patients");
        if (medUnequalEnds || patNoCountZehn) // if there is special situation for current user license
        {
            ShowMessage(licenseInfoText.text + "\n\n" + tp.GetValue("No Online Change"), () =>
                {
                    SceneFader.instance.LoadSceneBefore(null);
                });

            return;
        }

        // User has license (and maybe subscription)
        for (int ii = 0; ii < choiceButtons.Length; ii++)
        {
            // only activate choice button if there is no license
            choiceButtons[ii].interactable = currentLicensedProduct == InAppPurchase.ProductKind.None;

            // price and subscription status
            priceTexts[ii].text = PurchasePrices.GetHeadAppPrice(!uds.UserIsTherapist, GetCurrency(),
                false,
                (InAppPurchase.ProductKind)ii);
            durationTexts[ii].text = sLicenseDuration;

            // Clears every checkmark so nothing is preselected and the confirm button starts
            // hidden unless a valid code is present.
            buttonCheckmarks[ii].SetActive(false);

            int btnNo = ii; // Capture to local value for the closure!
            // Removing old listeners keeps a button from firing SetChoiceButtonCheckmarks more
            // than once if the buttons are drawn again.
            choiceButtons[ii].onClick.RemoveAllListeners();
            // Without the btnNo copy, every lambda would share the loop variable and see its final
            // value, choiceButtons.Length, which would index past the checkmark array.
            choiceButtons[ii].onClick.AddListener(() => { SetChoiceButtonCheckmarks(btnNo); });
        }

        // The distributor note appears only when both products are already licensed.
        callDistributorMessagePanel.SetActive(currentLicensedProduct == InAppPurchase.ProductKind.HAandNV);

        // The loop above locks every button once any license exists. This line reopens the
        // combined product so a user with no license or only NeuroVitalis can upgrade.
        if (currentLicensedProduct == InAppPurchase.ProductKind.None || currentLicensedProduct == InAppPurchase.ProductKind.NeuroVitalis)
        {
            choiceButtons[(int)InAppPurchase.ProductKind.HAandNV].interactable = true;
        }

        EnableLicenseChoosenButton();
    }
    
    /// <summary>
    /// With a callback, the panel gets a single check-icon button that runs it. Without one, a null
    /// button list is passed.
    /// </summary>
    private void ShowMessage(string message, UnityAction endCallback = null)
    {
        HeadAppButton.ButtonDescription[] buttons = endCallback == null ? null :
        new HeadAppButton.ButtonDescription[] { new HeadAppButton.ButtonDescription(
                GlobalConst.CHECK_ICON, null, 20, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                HeadAppButton.ButtonDescription.Branding.Branded, endCallback) };
        messagePanel.ShowMessage(message, true, buttons, 0, 0, 0,
            TextAlignmentOptions.Center);
    }

    /// <summary>
    /// Works like a radio group: only the clicked product's checkmark stays on. It also empties the
    /// license code so a purchase choice and a code are never active together.
    /// </summary>
    private void SetChoiceButtonCheckmarks(int btnNo)
    {
        licenseToBuy = (InAppPurchase.ProductKind)btnNo;
        for (int ii = 0; ii < buttonCheckmarks.Length; ii++)
        {
            buttonCheckmarks[ii].SetActive(btnNo == ii);
        }
        ifLicensecode.text = string.Empty;
        EnableLicenseChoosenButton();
    }

    private void EnableLicenseChoosenButton()
    {
        // enable if at least onecheckbox is ticked
        bool oneButtonSelected = false;
        // activeInHierarchy counts a checkmark only if it and all its parents are active.
        foreach (var btnCheckmark in buttonCheckmarks)
            if (btnCheckmark.activeInHierarchy)
            {
                oneButtonSelected = true; break;
            }
        ifLicensecode.text = ifLicensecode.text.Trim();
        // Codes under six characters after trimming are rejected before the checksum test runs.
        licenscodeIsValid = ifLicensecode.text.Length >= 6;
        if (licenscodeIsValid)
            licenscodeIsValid = ByteTools.VerifyOnlineLicenseCodeChecksum(ifLicensecode.text).a;
        // Label priority: a valid code gives the apply text, otherwise an existing license gives
        // the change text, otherwise the new-license text.
        licenseChoosenButton.SetActive(oneButtonSelected || licenscodeIsValid);
        if (licenscodeIsValid)
            licenseChoosenButtonText.text = tp.GetValue("Apply License Code");
        else if (userHadLicenseInital)
            licenseChoosenButtonText.text = tp.GetValue("License Choosen Button Change");
        else
            licenseChoosenButtonText.text = tp.GetValue("License Choosen Button New");
    }

    /// <summary>
    /// Cached result of the last checksum test. It decides which branch the confirm button takes.
    /// </summary>
    private bool licenscodeIsValid;
    public void OnLicenseChoosenButtonClicked()
    {
        if (licenscodeIsValid)
        {
            // Checks the code again, because the field may have changed since the last check.
            var licRes = ByteTools.VerifyOnlineLicenseCodeChecksum(ifLicensecode.text);
            licenscodeIsValid = licRes.a;
            if (!licenscodeIsValid)
            {
                Debug.LogError("Error: license code changed between onTextChanged and onBtnClicked failed");
                SceneFader.instance.HideLoadingPanel();
                ShowMessage("Error: Code not accepted.", () => { SceneFader.instance.LoadSceneBefore(null); });
                return;
            }

            // The second value of the checksum result is what gets sent to CashInLicenseCode.
            var tmp = licRes.b;
            SceneFader.instance.ShowLoadingPanel();
            //Return license edition and duration
            StartCoroutine(ObdaRo.Purchases.CashInLicenseCode(tmp,
             (InAppPurchase.ProductKind productKind, SubscriptionInterval subInv, int lengthMultiplier) =>
             {
                 SceneFader.instance.HideLoadingPanel();

                string rep = tp.GetValue("Online License Code Success") + "\n"
                    + tp.GetValue("ProductKind " + productKind.ToString())
                    + ", ";
                // Example: PerQuartal with a multiplier of 2 reports "6" plus the plural month
                // text, and Annual with 1 reports "1" plus the singular year text. Any other
                // interval throws inside the callback.
                if (lengthMultiplier == 1)
                    switch (subInv)
                    {
                        case (SubscriptionInterval.Monthly):
                            rep += "1 " + tp.GetValue("Month Singular");
                            break;
                        case (SubscriptionInterval.PerQuartal):
                            rep += "3 " + tp.GetValue("Month Plural");
                            break;
                        case (SubscriptionInterval.Annual):
                            rep += "1 " + tp.GetValue("Year Singular");
                            break;
                        default: throw new Exception();
                    }
                else
                    switch (subInv)
                    {
                        case (SubscriptionInterval.Monthly):
                            rep += string.Format("{0} ", lengthMultiplier) + tp.GetValue("Month Plural");
                            break;
                        case (SubscriptionInterval.PerQuartal):
                            rep += string.Format("{0} ", 3 * lengthMultiplier) + tp.GetValue("Month Plural");
                            break;
                        case (SubscriptionInterval.Annual):
                            rep += string.Format("{0} ", lengthMultiplier) + tp.GetValue("Year Plural");
                            break;
                        default: throw new Exception();
                    }
                ShowMessage(rep, () =>
                {
                    SceneFader.instance.ShowLoadingPanel();
                    // After the user confirms, the user is reloaded by login token so the new
                    // license is in memory before returning to the previous scene.
                    StartCoroutine(ObdaRo.General.ReadUserByLoginToken(ObdaRo.General.LoginToken,
                        readUserRes =>
                        {
                            SceneFader.instance.HideLoadingPanel();
                            UserDataSaver.instance.loggedinUser = readUserRes.user;
                            // For a patient, who trains himself, the reloaded user also replaces the chosen user.
                            if (readUserRes.user.userKind == HA_UserKind.ukPatient)
                                UserDataSaver.instance.choosenUser = readUserRes.user;
                            SceneFader.instance.LoadSceneBefore(null);
                        },
                        () =>
                        {
                            // Even if the reload fails, the scene still returns to the previous
                            // one.
                            Debug.LogError("Error: ReadUserByLoginToken() failed after registering online license code.");
                            SceneFader.instance.HideLoadingPanel();
                            SceneFader.instance.LoadSceneBefore(null);
                        }));
                });
             },
             () =>
             {
                 Debug.LogError("Error: CashInLicenseCode failed");
                 SceneFader.instance.HideLoadingPanel();
                 ShowMessage("Error: Code not accepted.", () => { SceneFader.instance.LoadSceneBefore(null); });
             }));
            return; // do not change other panel etc.
        }

        // Without a code, the flow moves to the order panel. The summary is built from the
        // heading, the product name, the duration flattened to one line, the price text shown on
        // the chosen button, and a renewal line if the toggle is on.
        startupPanel.SetActive(false);
        headAppOrderPanel.SetActive(true);

        if (userHadLicenseInital)
            paymentSummaryText.text = tp.GetValue("Changing License");
        else
            paymentSummaryText.text = tp.GetValue("Buying License");
        paymentSummaryText.text += "\n" + productNames[(int)licenseToBuy];
        paymentSummaryText.text += "\n" + sLicenseDuration.Replace('\n', ' ')
            + ", " + priceTexts[(int)licenseToBuy].text;
        if (toggleSubscription.isOn)
            paymentSummaryText.text += "\n" + tp.GetValue("Automatic Renewal");
    }

    public void OnAppleBuyConfirmButtonClicked()
    {
    }

    /// <summary>
    /// Stops at the first mandatory field that is too short; CheckInputfield has already focused
    /// and shaken it. Only after every field passes are the values written to the logged-in user
    /// and saved.
    /// </summary>
    public void OnBuyButtonClicked()
    {

        // check for filled text fields
        foreach (var inputfield in mandatoryInputfields)
        {
            if (!CheckInputfield(inputfield))
                return;
        }

        // save user data
        UserDataSaver.instance.loggedinUser.SetUserFacility(ifFacility.text);
        UserDataSaver.instance.loggedinUser.SetUserCode(ifName.text);
        UserDataSaver.instance.loggedinUser.SetUserStreet(ifStreet.text);
        UserDataSaver.instance.loggedinUser.SetUserZIP(ifZIP.text);
        UserDataSaver.instance.loggedinUser.SetUserCity(ifCity.text);
        // The country is taken from the dropdown's visible label text.
        UserDataSaver.instance.loggedinUser.SetUserCountry(countryDropdownLabel.text);
        UserDataSaver.instance.loggedinUser.SetUserVATID(ifVATID.text);

        // get purchase url if user has everything correctly written
        SceneFader.instance.ShowLoadingPanel();
        // The routing runs inside the save callback. Offline orders request an invoice. Therapists
        // get an annual subscription URL. Patients get a per-quarter subscription URL when the
        // toggle is on, or a one-off purchase URL otherwise.
        UserDataSaver.instance.SaveLoggedinUser(saveResult =>
        {
            if (!toggleOnlinePurchase.isOn)
            {
                // The subscription flag sent with the invoice request follows the same rule as the
                // summary: therapist or toggle on.
                StartCoroutine(ObdaRo.Purchases.RequestManualPurchaseInvoice(licenseToBuy,
                    uds.UserIsTherapist || toggleSubscription.isOn, GetCurrency(),
                    () =>
                    {
                        SceneFader.instance.HideLoadingPanel();
                        ShowMessage(tp.GetValue("ModuleChoiceScene", "InvoiceCheckoutMessage"), () =>
                        {
                            SceneFader.instance.LoadScene("LoginScene");
                        });
                    }));
                return;
            }
            if (uds.UserIsTherapist)
            {
                StartCoroutine(ObdaRo.Purchases.GetModuleGroupSubscriptionURL(
                    SubscriptionInterval.Annual, GetCurrency(), licenseToBuy,
                    url =>
                    {
                        SceneFader.instance.HideLoadingPanel();
                        // A payment URL opens in a new tab, and the app goes to the login scene.
                        GlobalConst.OpenInNewTab(url);
                        SceneFader.instance.LoadScene("LoginScene");
                    },
                    // Failed function call
                    () =>
                    {
                        Debug.LogError("Error: GetModuleGroupSubscriptionURL failed");
                        SceneFader.instance.HideLoadingPanel();
                        ShowMessage("Error: no License purchased.", () =>
                        {
                            SceneFader.instance.LoadSceneBefore(null);
                        });
                    }));
            }
            else
            {
                if (toggleSubscription.isOn)
                {
                    StartCoroutine(ObdaRo.Purchases.GetModuleGroupSubscriptionURL(
                        SubscriptionInterval.PerQuartal, GetCurrency(), licenseToBuy,
                        url =>
                        {
                            SceneFader.instance.HideLoadingPanel();
                            GlobalConst.OpenInNewTab(url);
                            SceneFader.instance.LoadScene("LoginScene");
                        },
                        // Failed function call
                        () =>
                        {
                            Debug.LogError("Error: GetModuleGroupSubscriptionURL failed");
                            SceneFader.instance.HideLoadingPanel();
                            ShowMessage("Error: no License purchased.", () =>
                            {
                                SceneFader.instance.LoadSceneBefore(null);
                            });
                        }));
                }
                else
                {
                    StartCoroutine(ObdaRo.Purchases.GetModuleGroupPurchaseURL(licenseToBuy, GetCurrency(),
                        url =>
                        {
                            SceneFader.instance.HideLoadingPanel();
                            GlobalConst.OpenInNewTab(url);
                            SceneFader.instance.LoadScene("LoginScene");
                        },
                        // Failed function call
                        () =>
                        {
                            Debug.LogError("Error: GetModuleGroupPurchaseURL failed");
                            SceneFader.instance.HideLoadingPanel();
                            ShowMessage("Error: no License purchased.", () =>
                            {
                                SceneFader.instance.LoadSceneBefore(null);
                            });
                        }));
                }
            }
        });
    }

    /// <summary>
    /// Writes the trimmed text back into the field. A result shorter than MIN_CHAR_COUNT is
    /// invalid, selects the field and starts a shake coroutine on its RectTransform.
    /// </summary>
    private bool CheckInputfield(InputField iField)
    {
        iField.text = iField.text.Trim();
        bool valid = iField.text.Length >= MIN_CHAR_COUNT;
        if (!valid)
        {
            iField.Select();
            StartCoroutine(HA_UI_Helpers.ShakeInputfield(iField.gameObject.GetComponent<RectTransform>()));
        }
        return valid;
    }

    public void OnTermsButtonClicked()
    {
        GlobalConst.OpenInNewTab(tp.GetValue("TermsURL"));
    }

    public void OnPrivacyButtonClicked()
    {
        GlobalConst.OpenInNewTab(tp.GetValue("PrivacyURL"));
    }

    /// <summary>
    /// Three characters is the shortest text accepted for both validation and the red outline.
    /// </summary>
    const int MIN_CHAR_COUNT = 3;

    /// <summary>
    /// Only mandatory fields turn red when empty or under three trimmed characters. Every other
    /// case, including an empty VAT ID, gets the colour ColorCalc derives from black with 0.2.
    /// Fields without a Shapes2D.Shape are left untouched.
    /// </summary>
    private void SetInputFieldOutlineColor(string s, InputField inputField)
    {
        if (inputField == null) return;

        Shapes2D.Shape shape = inputField.GetComponent<Shapes2D.Shape>();
        if (shape == null) return;

        if (string.IsNullOrEmpty(s) || s.Trim().Length < MIN_CHAR_COUNT)
            if (mandatoryInputfields.Contains(inputField))
            {
                shape.settings.outlineColor = ColorCalc.SetSaturation(Color.red, 0.8f);
                return;
            }
        shape.settings.outlineColor = ColorCalc.SetHSV_Value(Color.black, 0.2f);
    }

    public void OnIFValueChanged(string s)
    {
        // The changed field is found through the current selection. With no selection, nothing is
        // recoloured, and a non-InputField selection ends in the null check in
        // SetInputFieldOutlineColor.
        var go = EventSystem.current.currentSelectedGameObject;
        if (go == null) return;

        var inputField = go.GetComponent<InputField>();
        SetInputFieldOutlineColor(s, inputField);
    }

    public void OnIFLicensecodeValueChanged(string newValue)
    {
        // Whitespace-only input counts as empty. Typing a code clears all checkmarks and hides the
        // subscription toggle; clearing it shows the toggle again for patients only. licenseToBuy
        // is left as it was.
        if (!string.IsNullOrEmpty(newValue.Trim()))
        {
            for (int ii = 0; ii < buttonCheckmarks.Length; ii++)
                buttonCheckmarks[ii].SetActive(false);
            toggleSubscription.gameObject.SetActive(false);
        }
        else
            toggleSubscription.gameObject.SetActive(!uds.UserIsTherapist);
        // Recomputes code validity and the confirm button's visibility and label after every edit.
        EnableLicenseChoosenButton();
    }
}
