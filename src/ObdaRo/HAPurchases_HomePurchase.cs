/*
 * Builds and sends the home app's purchase, subscription, invoice and license-code requests to the
 * user data server. It also downloads payment countries, subscription plans and prices into static
 * holders. Each public coroutine fills a private request-helper object and posts it with
 * JSON.wwwJSONRequestJSONResponse. On success it refreshes login data only when the response
 * carries a LoginToken, then either calls back or stores what it downloaded. ProductKind2ToByList
 * turns a product kind into the module names sent as ToBuy, and SubscriptionIntervalExtensions
 * converts intervals to and from the server's names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PurchaseKind = InAppPurchase.ProductKind;


namespace ObdaRo
{

    public static class SubscriptionIntervalExtensions
    {
        /// <summary>
        /// Gives the name the server expects: Monthly becomes "Month1", PerQuartal "Month3" and
        /// Annual "Year1".
        /// </summary>
        public static string ToApiServerName(this SubscriptionInterval i) 
        {
            switch (i)
            {
                case SubscriptionInterval.Monthly: return "Month1";
                case SubscriptionInterval.PerQuartal: return "Month3";
                case SubscriptionInterval.Annual: return "Year1";
                // Any other enum value, such as one cast from an unknown integer, throws a plain
                // Exception.
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Inverse of ToApiServerName. Matching is exact and case-sensitive, so "month1", an empty
        /// string or null all throw.
        /// </summary>
        public static SubscriptionInterval FromApiServerName(string s)
        {
            if (s == "Month1") return SubscriptionInterval.Monthly;
            if (s == "Month3") return SubscriptionInterval.PerQuartal;
            if (s == "Year1") return SubscriptionInterval.Annual;
            throw new Exception();
        }
    }


    public class Purchases
    {
        public const int LEN_OF_LICENSECODE = 6;

        /// <summary>
        /// Holds the values posted to getModuleGroupPurchaseURL for a one-off module purchase.
        /// </summary>
        class PurchaseModuleRequestHelper
        {
            public string LoginToken;
            public string PayingUserID;
            public string PayingUserEmail;
            public string UserKind;
            public List<string> ToBuy;
            public string Currency; // optional, server takes default based on user's country.
            public string Lang;
            public string clientVer;

            public PurchaseModuleRequestHelper(HA_User user, Currency currency, PurchaseKind productKind)
            {
                LoginToken = General.LoginToken;
                PayingUserID = user.userID.ToJsonValue();
                PayingUserEmail = user.userEmail;
                // UserKind is always sent as ukPatient here, which matches the patient-only check
                // in GetModuleGroupPurchaseURL.
                UserKind = HA_UserKind.ukPatient.ToString();
                ToBuy = ProductKind2ToByList(productKind);
                this.Currency = currency.ToString();
                // Language falls back to the system Unity locale when there is no patient or the
                // patient's speech setting is null or empty.
                Lang = (user.patient != null && !string.IsNullOrEmpty(user.patient.speech)) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
                clientVer = ClientVer.v;
            }
        }

        // when buying for singleB/C/D, these are the products that actually get unlocked.
        // For the "bundle" products, the list does include the contributing sub-products. 
        static List<string> ProductKind2ToByList(PurchaseKind productKind)
        {
            // HeadApp expands to Attention, Memory, Everyday and Aphasia, and HAandNV to those
            // four plus NeuroVitalis. Any other kind, including None, throws.
            switch (productKind)
            {
                case PurchaseKind.HeadApp: return new List<string>() { "Attention", "Memory", "Everyday", "Aphasia" };
                case PurchaseKind.NeuroVitalis: return new List<string>() { "NeuroVitalis" };
                case PurchaseKind.HAandNV: return new List<string>() { "Attention", "Memory", "Everyday", "Aphasia", "NeuroVitalis" };
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Reads the logged-in user, then asks the server for a checkout URL and hands it to
        /// successCallback. errCallback runs if the user cannot be read, is not a patient, or the
        /// request fails.
        /// </summary>
        public static IEnumerator GetModuleGroupPurchaseURL(PurchaseKind productKind, Currency currency, Action<string> successCallback, Action errCallback)
        {
            HA_User user = null;

            // The read must finish before the helper is built, because the helper needs the user's
            // ID, email and patient data. The read's failure handler does nothing, so user stays
            // null.
            yield return General.ReadUserByLoginToken(General.LoginToken,
                (res) =>
                {
                    user = res.user;
                },
                () => { });


            if (user == null || user.userKind != HA_UserKind.ukPatient)
            {
                errCallback();
                // Ending the coroutine here means no purchase request is sent.
                yield break;
            }

            var H = new PurchaseModuleRequestHelper(user, currency, productKind);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getModuleGroupPurchaseURL",
                H,
                (jsonData) =>
                {
                    // Login data is refreshed only when the response holds a non-null LoginToken;
                    // otherwise the current login data stays as it is.
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    string url = (string)jsonData["URL"];
                    successCallback(url);
                },
                (httpStatusCode, url) =>
                {
                    // replace server names for concision
                    if (url.StartsWith(APIServerAddrs.ClinicLogoServer())) url = url.Substring(APIServerAddrs.ClinicLogoServer().Length);
                    // For example, a URL equal to UserDataServer() +
                    // "api/getModuleGroupPurchaseURL" is logged as just
                    // "api/getModuleGroupPurchaseURL".
                    if (url.StartsWith(APIServerAddrs.UserDataServer())) url = url.Substring(APIServerAddrs.UserDataServer().Length);

                    Debug.LogError("error: WWWW(" + url + ") failed with HTTP Status Code " + httpStatusCode);
                    errCallback();
                }
            );
        }


        /// <summary>
        /// Holds the values posted to getModuleGroupSubscriptionURL. Unlike the one-off purchase
        /// helper, it takes UserKind from the user and adds a patient count and an interval.
        /// </summary>
        class SubscribeModuleRequestHelper
        {
            public string LoginToken;
            public string PayingUserID;
            public string PayingUserEmail;
            public string UserKind;
            public List<string> ToBuy;
            public int NumPatients;
            public string Interval; // one of "Month1", "Month3", "Year1"
            public string Currency; // optional, server takes default based on user's country.
            public string Lang;
            public string clientVer;

            public SubscribeModuleRequestHelper(HA_User user, Currency currency, int NumPatients, SubscriptionInterval interval, PurchaseKind productKind)
            {
                LoginToken = General.LoginToken;
                PayingUserID = user.userID.ToJsonValue();
                PayingUserEmail = user.userEmail;
                UserKind = user.userKind.ToString();
                this.Currency = currency.ToString();
                Lang = (user.patient != null && !string.IsNullOrEmpty(user.patient.speech)) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
                
                ToBuy = ProductKind2ToByList(productKind);
                this.NumPatients = NumPatients;
                // ToApiServerName throws for an interval outside the three known values, so the
                // constructor fails before any request is sent.
                Interval = interval.ToApiServerName();
                clientVer = ClientVer.v;
            }
        }

        /// <summary>
        /// Gets the subscription URL (this is a wrapper for class SubscribeModuleRequestHelper)
        /// </summary>
        /// <param name="successCallback"> has one parameter (string url)</param>
        public static IEnumerator GetModuleGroupSubscriptionURL(SubscriptionInterval interval, Currency currency, PurchaseKind productKind, Action<string> successCallback, Action errCallback)
        {
            // The patient count is fixed at 10 for every subscription URL request; callers cannot
            // set it.
            const int numPatients = 10;
            HA_User user = null; 

            yield return General.ReadUserByLoginToken(General.LoginToken,
                (res) =>
                {
                    user = res.user;
                },
                () => { });

            // Unlike the one-off purchase, any user kind may go on from here; only a failed user
            // read stops the request.
            if (user == null)
            {
                errCallback();
                yield break;
            }

            // this is the parameter for JSON.wwwJSONRequestJSONResponse: H
            var H = new SubscribeModuleRequestHelper(user, currency, numPatients, interval, productKind);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getModuleGroupSubscriptionURL",
                H, // we don't always expect a new Token in the response; Always check for that.
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    string url = (string)jsonData["URL"];
                    successCallback(url);
                },
                (httpStatusCode, url) =>
                {
                    // replace server names for concision
                    if (url.StartsWith(APIServerAddrs.ClinicLogoServer())) url = url.Substring(APIServerAddrs.ClinicLogoServer().Length);
                    if (url.StartsWith(APIServerAddrs.UserDataServer())) url = url.Substring(APIServerAddrs.UserDataServer().Length);

                    Debug.LogError("error: WWWW(" + url + ") failed with HTTP Status Code " + httpStatusCode);
                    errCallback();
                }
            );
        }


        class UpdatePurchaseCountriesRequestHelper
        {
            public string LoginToken;
            public string Lang;
            public string LocalDataDT;
            public string clientVer;
        }

        /// <summary>
        /// Reads the known list of countries from the server.
        /// Also, if it got a new list, it remembers them in the static.List
        /// PaymentCountry.AllCountries
        /// </summary>
        /// <returns>The purchase countries.</returns>
        public static IEnumerator UpdatePurchaseCountries()
        {
            var H = new UpdatePurchaseCountriesRequestHelper();
            H.LoginToken = General.LoginToken;
            // Reads the logged-in user straight from UserDataSaver, so one must be set before this
            // coroutine runs.
            H.Lang =
                (
                    UserDataSaver.instance.loggedinUser.patient != null &&
                    !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech)
                ) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();

            // The stored AllCountriesDT goes along with the request; according to the handling
            // below, an empty list in the answer leaves the local copy in place.
            H.LocalDataDT = PaymentCountry.AllCountriesDT;
            H.clientVer = ClientVer.v;
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/readPaymentCountries",
                H,
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    // if size==0, it's just 'ready', we already have a local copy and nothing new to do here.
                    var a = jsonData["List"];
                    var list = new List<PaymentCountry>();
                    for (int i = 0; i < a.Count; i++)
                    {
                        list.Add(new PaymentCountry(a[i]));
                    }

                    // Only a list of two or more countries replaces AllCountries; an empty or
                    // one-entry list leaves the stored list as it was.
                    if (list.Count > 1)
                    {
                        PaymentCountry.AllCountries = list;
                    }
                },
                JSON.DefaultErrorHandler);
        }


        /// <summary>
        /// One subscription plan as delivered by readSubscriptionPlansAndHomePrices, with one price
        /// per currency.
        /// </summary>
        public class HeadAppSubscriptionPlan
        {
            public string ApiName { get; private set; }
            public SubscriptionInterval Interval { get; private set; }
            public PurchaseKind ProductKind { get; private set; }
            public Dictionary<Currency, int> Price { get; private set; }

            public HeadAppSubscriptionPlan(LitJson.JsonData jsonDict)
            {
                // Expects the short keys "n" (API name), "i" (interval name), "c" (product kind as
                // an integer), "e" (EUR price) and "u" (USD price). An interval name other than
                // Month1, Month3 or Year1 throws from FromApiServerName.
                ApiName = (string)jsonDict["n"];
                string intervalName = (string)jsonDict["i"];
                Interval = SubscriptionIntervalExtensions.FromApiServerName(intervalName);
                // The integer is cast straight to the enum, so a number outside the defined
                // ProductKind values is kept without error.
                ProductKind = (PurchaseKind)(int)jsonDict["c"];
                Price = new Dictionary<Currency, int>();
                Price.Add(Currency.EUR, (int)jsonDict["e"]);
                Price.Add(Currency.USD, (int)jsonDict["u"]);
            }
        }

        /// <summary>
        /// Also updates prices for all subscription plans in PurchasePrices.downloadedSubscriptions
        /// </summary>
        /// <returns>The prices.</returns>
        public static IEnumerator UpdatePrices()
        {
            // This reuses the countries helper but leaves LocalDataDT null, so only LoginToken,
            // Lang and clientVer carry values.
            var H = new UpdatePurchaseCountriesRequestHelper();
            H.LoginToken = General.LoginToken;
            H.Lang =
                (
                    UserDataSaver.instance.loggedinUser.patient != null &&
                    !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech)
                ) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
            H.clientVer = ClientVer.v;
            // this api call will also return the subscription plans and prices for the current country.
            // Client will use these to determine prices, e.g., for purchase period selection UI.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/readSubscriptionPlansAndHomePrices",
                H,
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    // Each of the three downloaded sets replaces its static holder only when the
                    // response has data for it. That means a non-empty plan list for
                    // subscriptions, or at least one of EUR and USD in the price and fee objects.
                    var subs = jsonData["Subscriptions"];
                    var subsList = new List<HeadAppSubscriptionPlan>();
                    for (int i = 0; i < subs.Count; i++)
                    {
                        subsList.Add(new HeadAppSubscriptionPlan(subs[i]));
                    }

                    if (subsList.Count > 0) PurchasePrices.downloadedSubscriptions = subsList;


                    bool isAnyIncluded = false;
                    Dictionary<Currency, int> prices = new Dictionary<Currency, int>();

                    // For example, {"EUR": 4900} alone stores a dictionary with only EUR and drops
                    // any USD price held before, while {} keeps the previous prices.
                    var o = jsonData["SinglePurchasePrices"];

                    if (o.Keys.Contains("EUR")) 
                    {
                        isAnyIncluded = true;
                        prices.Add(Currency.EUR, JSON.GetInt(o, "EUR"));
                    }

                    if (o.Keys.Contains("USD"))
                    {
                        isAnyIncluded = true;
                        prices.Add(Currency.USD, JSON.GetInt(o, "USD"));
                    }

                    if (isAnyIncluded) PurchasePrices.downloadedSinglePurchasPrices = prices;


                    // The flag is reset so that the fee check does not inherit a true value from
                    // the single prices above.
                    isAnyIncluded = false;
                    Dictionary<Currency, int> feePrices = new Dictionary<Currency, int>();

                    var r = jsonData["SinglePurchaseManualInvoiceFees"];

                    if (r.Keys.Contains("USD")) 
                    {
                        isAnyIncluded = true;
                        feePrices.Add(Currency.USD, (int)r["USD"]);
                    }

                    if (r.Keys.Contains("EUR"))
                    {
                        isAnyIncluded = true;
                        feePrices.Add(Currency.EUR, (int)r["EUR"]);
                    }


                    if (isAnyIncluded) PurchasePrices.downloadedManualInvoiceFees = feePrices;

                },
                JSON.DefaultErrorHandler);
        }


        /// <summary>
        /// Holds the values posted to requestManualPurchaseInvoice. Price carries the fixed text
        /// "(not sent anymore)" instead of an amount.
        /// </summary>
        class ManualPurchaseInvoiceRequestHelper
        {
            public string LoginToken;
            public List<string> ToBuy;
            public bool ReucurringPayment; // is it a subscription ? then this is true, otherwise false
            public string Currency;
            public string Price;
            public string Lang;
            public string clientVer;

            public ManualPurchaseInvoiceRequestHelper(HA_User user, PurchaseKind productKind, bool _ReucurringPayment, Currency currency)
            {
                LoginToken = General.LoginToken;
                ToBuy = ProductKind2ToByList(productKind);
                ReucurringPayment = _ReucurringPayment;
                this.Currency = currency.ToString();
                this.Price = "(not sent anymore)";
                Lang = (user.patient != null && !string.IsNullOrEmpty(user.patient.speech)) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
                clientVer = ClientVer.v;
            }
        }

        /// <summary>
        /// Posts the invoice request for the logged-in user and runs successCallback once the
        /// server answers. Failures go to JSON.DefaultErrorHandler, and successCallback does not
        /// run.
        /// </summary>
        public static IEnumerator RequestManualPurchaseInvoice(PurchaseKind productKind, bool ReucurringPayment, Currency currency, Action successCallback)
        {
            var helper = new ManualPurchaseInvoiceRequestHelper(UserDataSaver.instance.loggedinUser, productKind, ReucurringPayment, currency);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/requestManualPurchaseInvoice",
                helper,
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    successCallback();
                },
                JSON.DefaultErrorHandler);
        }




        class RegisterInAppPuchaseRequestHelper
        {
            public string LoginToken;

            public List<string> ToBuy;

            public string Currency;
            public string Price;
            public string PurchaseKind;
            public string PaymentProvider;
            public string PaymentSource;
            public string PaymentRef;
            public string Lang;
            public string clientVer;
        }

        /// <summary>
        /// Registers a completed one-time purchase. ToBuy is sent empty, the kind is fixed to
        /// "HeadAppHomePurchaseB", and PaymentRef identifies the payment.
        /// </summary>
        public static IEnumerator RegisterInAppPuchase(IList<GlobalConst.HA_ModuleGroups> ModuleGroups, Currency currency, string Price, string PaymentRef, Action successCallback)
        { 
            var helper = new RegisterInAppPuchaseRequestHelper();
            helper.LoginToken = General.LoginToken;

            helper.ToBuy = new List<string>();

            helper.Currency = currency.ToString();
            helper.Price = Price;
            helper.PurchaseKind = "HeadAppHomePurchaseB";
            helper.PaymentProvider = ""; // backend should ignore this, as I will let it look it up by PaymentRef
            helper.PaymentSource = ""; // see comment for PaymentProvider
            helper.PaymentRef = PaymentRef;
            helper.Lang =
                (
                    UserDataSaver.instance.loggedinUser.patient != null &&
                    !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech)
                ) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
            helper.clientVer = ClientVer.v;
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/purchaseOnce",
                helper,
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    successCallback();
                },
                JSON.DefaultErrorHandler);
        }


        /// <summary>
        /// Holds the values posted to announceSubscription; Interval carries the server names
        /// produced by ToApiServerName.
        /// </summary>
        class RegisterSubscriptionRequestHelper
        {
            public string LoginToken;

            public List<string> ToBuy;

            public int NumPatients;
            public string Interval; // one of "Month1", "Month3", "Year1"
            public string SubscriptionStoreId; // if not empty, then Currency and Price are left out.
            public string Currency;
            public string Price;
            public string PurchaseKind;
            public string PaymentProvider;
            public string PaymentSource;
            public string PaymentRef;
            public string Lang;
            public string clientVer;
        }


        /// <summary>
        /// registers the subscription made at the server
        /// </summary>
        public static IEnumerator RegisterSubscription(
             string SubscriptionStoreId, // if not empty, then Currency and Price are left out.
            int NumPatients,
            SubscriptionInterval interval, //"Month1","Month3","Year1"
            Currency currency,
            string Price,
            string PaymentRef,
            Action successCallback,
            Action errCallback)
        {
            var helper = new RegisterSubscriptionRequestHelper();
            helper.LoginToken = General.LoginToken;

            helper.ToBuy = new List<string>();

            helper.NumPatients = NumPatients;
            helper.Interval = interval.ToApiServerName();

            helper.SubscriptionStoreId = SubscriptionStoreId; // if not empty, then Currency and Price are left out.
            helper.Currency = currency.ToString();
            helper.Price = Price;
            // Like the one-time purchase, ToBuy is sent empty and the kind is a fixed string, here
            // "HeadAppSubscriptionB".
            helper.PurchaseKind = "HeadAppSubscriptionB";
            helper.PaymentProvider = ""; // backend should ignore this, as I will let it look it up by PaymentRef
            helper.PaymentSource = ""; // see comment for PaymentProvider
            helper.PaymentRef = PaymentRef;
            helper.Lang =
                (
                    UserDataSaver.instance.loggedinUser.patient != null &&
                    !string.IsNullOrEmpty(UserDataSaver.instance.loggedinUser.patient.speech)
                ) ? UserDataSaver.instance.loggedinUser.patient.speech : GlobalConst.GetSystemUnityLocale();
            helper.clientVer = ClientVer.v;
            // On failure, the shortened URL and the status code are logged before errCallback
            // runs. This differs from the purchase-once and invoice calls, which use
            // JSON.DefaultErrorHandler.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/announceSubscription",
                helper,
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }

                    successCallback();
                },
                (httpStatusCode, url) =>
                {
                    // replace server names for concision
                    if (url.StartsWith(APIServerAddrs.ClinicLogoServer())) url = url.Substring(APIServerAddrs.ClinicLogoServer().Length);
                    if (url.StartsWith(APIServerAddrs.UserDataServer())) url = url.Substring(APIServerAddrs.UserDataServer().Length);

                    Debug.LogError("error: WWWW(" + url + ") failed with HTTP Status Code " + httpStatusCode);
                    errCallback();
                }
            );
        }

        /// <summary>
        /// Holds the values posted to cashInOnlineLicenseCode. LicCode is passed through as given,
        /// with no length check here.
        /// </summary>
        class CashInLicCodeRequestHelper
        {
            public string LoginToken;
            public string UserKind;
            public string LicCode;
            public string Lang;
            public string clientVer;

            public CashInLicCodeRequestHelper(HA_User user, string _LicCode)
            {
                LoginToken = General.LoginToken;
                UserKind = user.userKind.ToString();
                LicCode = _LicCode;
                Lang = (user.patient != null && !string.IsNullOrEmpty(user.patient.speech)) ? user.patient.speech : GlobalConst.GetSystemUnityLocale();
                clientVer = ClientVer.v;
            }
        }

        public static IEnumerator CashInLicenseCode(string LicCode,
            // success sends back what was cashed in, so that we could build a htmlString to display details.
            Action<PurchaseKind, SubscriptionInterval, int> successCallback,
            Action errCallback )
        {
            // Takes UserKind and language from the logged-in user, so one must be set before the
            // call.
            var helper = new CashInLicCodeRequestHelper(UserDataSaver.instance.loggedinUser, LicCode);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/cashInOnlineLicenseCode",
                helper,
                (jsonData) =>
                {
                    if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
                    {
                        General.UpdateLoginDataAfterAPICall(jsonData);
                    }


                    // Starting from None means an unrecognised PurchaseKind string reaches
                    // successCallback as None instead of failing.
                    PurchaseKind purchaseType = PurchaseKind.None;

                    var pKind = (string)jsonData["PurchaseKind"];
                    // The server names ending in B, C and D map to HeadApp, NeuroVitalis and
                    // HAandNV.
                    if (pKind == "HeadAppHomePurchaseB")
                        purchaseType = PurchaseKind.HeadApp;
                    else if (pKind == "HeadAppHomePurchaseC")
                        purchaseType = PurchaseKind.NeuroVitalis;
                    else if (pKind == "HeadAppHomePurchaseD")
                        purchaseType = PurchaseKind.HAandNV;

                    // Monthly is passed as the default argument for SubscriptionInterval.
                    // LengthMultiplier is read as an integer and passed on unchanged.
                    var interval = JSON.GetEnumVal(jsonData, "SubscriptionInterval", SubscriptionInterval.Monthly);
                    var lengthMultplier = JSON.GetInt(jsonData, "LengthMultiplier");


                    // hand control back
                    successCallback(purchaseType, interval, lengthMultplier);
                },
                (httpStatusCode, url) =>
                {
                    // replace server names for concision
                    if (url.StartsWith(APIServerAddrs.ClinicLogoServer())) url = url.Substring(APIServerAddrs.ClinicLogoServer().Length);
                    if (url.StartsWith(APIServerAddrs.UserDataServer())) url = url.Substring(APIServerAddrs.UserDataServer().Length);

                    Debug.LogError("error: WWWW(" + url + ") failed with HTTP Status Code " + httpStatusCode);

                    // hand control back
                    errCallback();

                });
        }
    }
}
