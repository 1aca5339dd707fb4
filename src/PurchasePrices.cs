/*
 * Computes display prices in cents for the head app, using downloaded prices held in the static
 * fields and falling back to built-in values when they are missing. GetHeadAppPrice resolves the
 * integer price, adds the manual invoice fee where asked, and formats it as a euro or US dollar
 * string. The currency comes from the logged-in user's country, or from the system locale
 * otherwise.
 */
using ObdaRo;
using static ObdaRo.Purchases;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PurchasePrices {
    /// <summary>
    /// While any of these tables is null, the lookups below use fallback values.
    /// </summary>
    public static Dictionary<Currency, int> downloadedManualInvoiceFees = null;

    public static List<HeadAppSubscriptionPlan> downloadedSubscriptions = null;

    public static Dictionary<Currency, int> downloadedSinglePurchasPrices = null;
    // A single time purchase for the home variant.

    public static Currency GetCurrency() {
        try {
            if(UserDataSaver.instance.loggedinUser != null) {
                // User is logged-in.
                return UserDataSaver.instance.loggedinUser.userCountry.Currency;
            } else {
                // Customer is not logged-in. Use the system language as a replacement.
                return PaymentCountry.FromLangCode(GlobalConst.GetSystemUnityLocale()).Currency;
            }
        } catch (Exception e) {
            // The fallback call in this handler is outside the try, so an exception from it
            // propagates to the caller.
            Debug.LogErrorFormat("Error in PurchasePrices.GetCurrency(): {0}", e.Message);
            return PaymentCountry.FromLangCode(GlobalConst.GetSystemUnityLocale()).Currency;
        }
    }

    public static string GetHeadAppPrice(bool homeVersion, Currency currency, bool invoiceCharge, InAppPurchase.ProductKind productKind) {
        return GetHeadAppPriceString(GetHeadAppPriceInt(homeVersion, currency, invoiceCharge, productKind), currency);
    }

    static int GetHeadAppPriceInt(bool homeVersion, Currency currency, bool invoiceCharge, InAppPurchase.ProductKind productKind) {
        // The home variant is a single purchase, so its downloaded price ignores productKind and
        // gets the invoice fee added on top.
        if (homeVersion) {
            if (downloadedSinglePurchasPrices == null) {
                // No downloads - use fallback values.
                return GetHeadAppPriceFallback(homeVersion, currency, invoiceCharge, productKind);
            }
            int singlePrice = downloadedSinglePurchasPrices[currency];
            if (invoiceCharge) {
                singlePrice += GetManualInvoiceFee(currency);
            }
            return singlePrice;
        }
        if(downloadedSubscriptions == null) {
            return GetHeadAppPriceFallback(homeVersion, currency, invoiceCharge, productKind);
        }
        // The first plan whose ProductKind matches wins, and the invoice fee is not added on this
        // path.
        foreach(HeadAppSubscriptionPlan plan in downloadedSubscriptions) {
            if(plan.ProductKind==productKind) {
                return plan.Price[currency];
            }
        }
        // Subscription not found --- Use fallback.
        return GetHeadAppPriceFallback(homeVersion, currency, invoiceCharge, productKind);
    }

    static int GetHeadAppPriceFallback(bool homeVersion, Currency currency, bool invoiceCharge, InAppPurchase.ProductKind productKind) {
        int[] headAppPricesCents = new int[] { 3900, 14900 }; // Home, clinic
        int[] neuroVitalisPricesCents = new int[] { 2700, 9900 }; // Home, clinic
        int[] bothPricesCents = new int[] { 5900, 21900 }; // Home, clinic

        int priceInCent = 0;
        // Index 0 picks the home price and 1 the clinic price; for example, clinic NeuroVitalis
        // gives 9900, plus 300 with invoiceCharge and no downloaded fee, for 10200 cents. A kind
        // outside these three cases leaves 0.
        int homeShift = homeVersion ? 0 : 1;
        switch (productKind) {
            case InAppPurchase.ProductKind.HeadApp:
                priceInCent = headAppPricesCents[homeShift];
                break;
            case InAppPurchase.ProductKind.NeuroVitalis:
                priceInCent = neuroVitalisPricesCents[homeShift];
                break;
            case InAppPurchase.ProductKind.HAandNV:
                priceInCent = bothPricesCents[homeShift];
                break;
        }

        if (invoiceCharge) {
            priceInCent += GetManualInvoiceFee(currency);
        }

        return priceInCent;
    }

    /// <summary>
    /// Uses the downloaded fee for this currency if there is one, otherwise 300 cents.
    /// </summary>
    static int GetManualInvoiceFee(Currency cur) {
        if(downloadedManualInvoiceFees!=null && downloadedManualInvoiceFees.ContainsKey(cur)) {
            return downloadedManualInvoiceFees[cur];
        }
        return 300; // Fallback for euro or US dollar.
    }

    public static string GetManualInvoiceFeeText(Currency cur) {
        return GetHeadAppPriceString(GetManualInvoiceFee(cur), cur);
    }

    static string GetHeadAppPriceString(int headAppPrice, Currency currency) {
        string priceString;
        // Whole amounts print without decimals, so 14900 in EUR becomes "149 €". Other amounts
        // keep two decimals, so 1250 in USD becomes "US$ 12.50", with the decimal separator taken
        // from the current culture.
        if (headAppPrice % 100 == 0) {
            priceString = (headAppPrice / 100).ToString();
        } else {
            priceString = string.Format("{0:0.00}", (headAppPrice / 100.0f));
        }

        // Any currency other than EUR is shown as US dollars.
        if (currency == Currency.EUR) {
            return priceString + " €";
        }
        return "US$ " + priceString;
    }

}
