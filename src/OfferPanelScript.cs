/*
 * Runs a purchase form for the HeadApp product. InitializeOfferPanel must run first: it sets the
 * currency flag and the invoice callback, loads the logged-in user's address into four input
 * fields, fills the country dropdown, shows the price and resets the payment toggles.
 * OnBuyModulesButtonClicked checks that each trimmed field has at least three characters and
 * writes the values back to the user. It then saves the user, and in the save callback either
 * calls the invoice callback or requests a purchase URL. On success it opens that URL and returns
 * to the login scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ObdaRo;
using System;
using static GlobalConst;
using static HA_UI_Helpers;
using static HA_User;
using static TextParser;

public class OfferPanelScript: MonoBehaviour
{
    [SerializeField] private GameObject offerHeadLineText;
    [SerializeField] private GameObject buyModulesButton;
    [SerializeField] private GameObject offerZIPPanel;
    [SerializeField] private Text priceText;
    [SerializeField] private Text buyButtonText;
    [SerializeField] private Text toggleInvoiceLabel;
    [SerializeField] private Text countryDropdownLabel;
    [SerializeField] private InputField ifName, ifStreet, ifZIP, ifCity;
    [SerializeField] private Sprite redIFFrame, blackIFFrame;
    [SerializeField] private GameObject paymentOptionsPanel;
    [SerializeField] private Toggle toggleOnline, toggleInvoice;
    [SerializeField] private InAppPurchase iap;
    [SerializeField] private Dropdown countryDropdown;
    /// <summary>
    /// Set by InitializeOfferPanel; when the invoice toggle is on and this is non-null, the buy
    /// flow calls it instead of contacting the store.
    /// </summary>
    Action ShowInvoicePaymentMessage;
    /// <summary>
    /// Ensures the fields are filled from the stored user only once per instance, so
    /// re-initializing keeps whatever the user has typed since.
    /// </summary>
    bool inputFieldsLoaded;
    /// <summary>
    /// Overwritten in InitializeOfferPanel from PurchasePrices; GetCurrency maps true to EUR and
    /// false to USD.
    /// </summary>
    bool currencyIsEuro = true;
    /// <summary>
    /// Applies to trimmed text, e.g. " Ab " trims to "Ab" of length 2 and is rejected.
    /// </summary>
    const int MIN_CHAR_COUNT = 3;

    Currency GetCurrency()
    {
        if (currencyIsEuro == true) { return Currency.EUR; }

        return Currency.USD;
    }

    public void InitializeOfferPanel(Action showInvoicePaymentMessage)
    {
        currencyIsEuro = PurchasePrices.GetCurrency() == Currency.EUR;

        ShowInvoicePaymentMessage = showInvoicePaymentMessage;

        // Sibling order sets the layout position: for "de-DE" the ZIP panel moves to the front of
        // its parent, otherwise to the end.
        if (GetSystemUnityLocale() == "de-DE")
        {
            offerZIPPanel.transform.SetAsFirstSibling();
        }
        else
        {
            offerZIPPanel.transform.SetAsLastSibling();
        }
        var u = UserDataSaver.instance.loggedinUser;

        PaymentCountry.FillDropDown(countryDropdown, u);

        if (inputFieldsLoaded == false)
        {
            ifName.text = u.userCode;
            SetInputFieldSprite(ifName.text, ifName.gameObject);

            ifStreet.text = u.userStreet;
            SetInputFieldSprite(ifStreet.text, ifStreet.gameObject);

            ifZIP.text = u.userZIP;
            SetInputFieldSprite(ifZIP.text, ifZIP.gameObject);

            ifCity.text = u.userCity;
            SetInputFieldSprite(ifCity.text, ifCity.gameObject);

            inputFieldsLoaded = true;
        }


        // The displayed price is requested with the invoice flag false, regardless of the toggle
        // state.
        string price = PurchasePrices.GetHeadAppPrice(true, GetCurrency(), false, InAppPurchase.ProductKind.HeadApp);
        priceText.text = string.Format(TextParser.Instance.GetValue("Price Text"), price);
        buyModulesButton.GetComponent<Button>().interactable = true;

        FillPaymentOptions();
    }


    public void OnBuyModulesButtonClicked()
    {
        // Stops at the first failing field, so only that one is selected and shaken.
        if (CheckInputfield(ifName) == false) { return; }
        if (CheckInputfield(ifStreet) == false) { return; }
        if (CheckInputfield(ifZIP) == false) { return; }
        if (CheckInputfield(ifCity) == false) { return; }

        UserDataSaver.instance.loggedinUser.SetUserCode(ifName.text);
        UserDataSaver.instance.loggedinUser.SetUserStreet(ifStreet.text);
        UserDataSaver.instance.loggedinUser.SetUserZIP(ifZIP.text);
        UserDataSaver.instance.loggedinUser.SetUserCity(ifCity.text);
        // The country is taken from the dropdown's visible label text, not from a selected index.
        UserDataSaver.instance.loggedinUser.SetUserCountry(countryDropdownLabel.text);

        var headAppModules = new List<HA_ModuleGroups>();
        headAppModules.Add(HA_ModuleGroups.Attention);
        headAppModules.Add(HA_ModuleGroups.Memory);
        headAppModules.Add(HA_ModuleGroups.Everyday);
        headAppModules.Add(HA_ModuleGroups.Aphasia);
        var productKind = InAppPurchase.ProductKind.HeadApp;


        // Everything below runs only after the save reports back, so the stored address is written
        // before payment starts.
        UserDataSaver.instance.SaveLoggedinUser((SaveUserSuccessResult saveResult) =>
        {
            if (toggleInvoice.isOn == true && ShowInvoicePaymentMessage != null)
            {
                PurchasePrices.GetHeadAppPrice(true, GetCurrency(), toggleInvoice.isOn, InAppPurchase.ProductKind.HeadApp);
                ShowInvoicePaymentMessage();
                return;
            }

            var waitingMsg = "WaitingForHeadAppStore";
            buyButtonText.text = TextParser.Instance.GetValue("PatientListScene", waitingMsg);
            // Disabling the button keeps a second click from starting another purchase request
            // while waiting.
            buyModulesButton.GetComponent<Button>().interactable = false;

            // Both the success and the failure callbacks load LoginScene, so the panel is left
            // either way.
            StartCoroutine(ObdaRo.Purchases.GetModuleGroupPurchaseURL(
                productKind,
                GetCurrency(),
                (string purchase_url) => { OpenInNewTab(purchase_url); SceneFader.instance.LoadScene("LoginScene");  },
                () => { Debug.LogError("Error: GetModuleGroupPurchaseURL failed"); SceneFader.instance.LoadScene("LoginScene"); }
                ));
        }, null);
    }

    bool CheckInputfield(InputField iField)
    {
        // The trimmed text is written back into the field, so the values saved later carry no
        // surrounding whitespace.
        iField.text = iField.text.Trim();
        bool inputfieldOK = iField.text.Length>= MIN_CHAR_COUNT;

        if (inputfieldOK == false)
        {
            iField.Select();

            StartCoroutine(ShakeInputfield(iField.gameObject.GetComponent<RectTransform>()));
        }

        return inputfieldOK;


    }

    public void OnTermsButtonClicked()
    {
        OpenInNewTab(TextParser.Instance.GetValue("TermsURL"));
    }
    public void OnPrivacyButtonClicked()
    {
        OpenInNewTab(TextParser.Instance.GetValue("PrivacyURL"));
    }

    void SetInputFieldSprite(string s, GameObject inputField)
    {
        if (inputField == null) { return; }
        var img = inputField.GetComponent<Image>();
        if (img == null) { return; }

        // Same three-character rule as CheckInputfield, but only the frame changes and the field
        // text is left untrimmed.
        if (string.IsNullOrEmpty(s) || (s.Trim().Length < MIN_CHAR_COUNT))
        {
            img.sprite = redIFFrame;
        }
        else
        {
            img.sprite = blackIFFrame;
        }

    }

    public void OnIFValueChanged(string s)
    {
        // Uses the currently selected object, so the frame updates on the field being edited.
        SetInputFieldSprite(s, EventSystem.current.currentSelectedGameObject);
    }

    void FillPaymentOptions()
    {
        bool deSelected         = UserDataSaver.instance.loggedinUser.userCountry.ApiName == "Germany";
        bool instantPaySelected = false;
        // The options panel appears only when the user's country ApiName is "Germany" and the
        // currency is EUR; instantPaySelected is fixed false here.
        bool showPaymentOptions = deSelected && currencyIsEuro && (!instantPaySelected);

        paymentOptionsPanel.SetActive(showPaymentOptions);
        // Each initialization resets the choice to online payment.
        toggleOnline.isOn = true;
        toggleInvoice.isOn = false;

        string cur = PurchasePrices.GetManualInvoiceFeeText(GetCurrency());
        toggleInvoiceLabel.text = string.Format(TextParser.Instance.GetValue("Toggle Invoice Label"), cur);

    }

    public void OnToggleOnlineValueChanged(bool isOn)
    {
    }

    public void OnToggleInvoiceValueChanged(bool isOn)
    {
    }


}
