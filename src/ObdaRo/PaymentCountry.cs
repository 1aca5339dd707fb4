/*
 * Holds a fixed table of payment countries, each with an API name, a German name, an EU flag, a
 * currency and a list of language codes. The static constructor builds the table once into the
 * shared AllCountries list. Lookups scan that list in its current order and match either a
 * language code or an English or German name. FromLangCode and FromName fall back to the U.S.A
 * entry when nothing matches, while FromNameNoFallback returns null. SortByLanguage reorders the
 * shared list in place, and FillDropDown calls it before building options so that each option
 * index equals a position in AllCountries. Instances can also be read from JSON, and every form of
 * equality compares ApiName alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using LitJson;

namespace ObdaRo
{
    /// Simple class to store a country
    public class PaymentCountry
    {


        #region Members
        /// <summary>Name to be passed to PayPal</summary>
        public string ApiName { get; private set; }


        /// <summary> include in EU tax list</summary>
        public bool IsEU { get; private set; }

        /// <summary> Country currency </summary>
        public Currency Currency { get; private set; }

        /// <summary> Language codes of country </summary>
        public List<string> Languages { get; private set; }

        /// <summary>
        /// Key of the fallback entry: FromLangCode and FromName recognise the U.S.A country by
        /// comparing ApiName with this value while they scan, so this field and the entry built
        /// from it must stay in step.
        /// </summary>
        private static string USA_API_NAME;

        #endregion
        /// <summary>
        /// Runs once before the class is first used, so AllCountries and the fallback name are
        /// filled before any lookup, sort or dropdown call. The list starts with the entries
        /// flagged IsEU and continues roughly alphabetically by English name; that order holds only
        /// until SortByLanguage is first called.
        /// </summary>
        static PaymentCountry()
        {
            // Assigned before the list is built because the U.S.A entry further down reads this
            // field; if it were set afterwards, that entry would get a null ApiName and neither
            // fallback search would find it.
            USA_API_NAME = "U.S.A";
            // Stamps the built table with a date string kept alongside AllCountries for callers
            // that need to know which table they hold.
            AllCountriesDT = "2018-04-05";


            // A fresh list that entries are appended to in order. During lookups the first entry
            // whose code or name matches wins, so position in this list decides ties until a sort
            // reorders it.
            AllCountries = new List<PaymentCountry>();

            // Arguments are ApiName (also returned as the English name), German name, EU flag,
            // currency and language codes. Codes are compared whole and case-insensitively, so
            // "fr-BE" finds Belgium while plain "fr" finds France.
            AllCountries.Add(new PaymentCountry("Belgium", "Belgien", true, Currency.EUR, new List<string> {
                "fr-BE",
                "nl-BE",
                "wa"
            }));
            AllCountries.Add(new PaymentCountry("Bulgaria", "Bulgarien", true, Currency.EUR, new List<string>
            {
                "bg",
                "gb-BG"
            }));
            AllCountries.Add(new PaymentCountry("Denmark", "Dänemark", true, Currency.EUR, new List<string>
            {
                "da",
                "da-DK",
                "fo",
                "fo-FO"
            }));
            // Languages lists every code that should resolve to this country, not only regional
            // tags: "de" or "DE-de" returns Germany, while "de-AT" returns Austria and "de-CH"
            // returns Switzerland because those codes appear only there.
            AllCountries.Add(new PaymentCountry("Germany", "Deutschland", true, Currency.EUR, new List<string>
            {
                "de",
                "de-DE",
                "fy",
                "hsb",
                "sb",
                "vo",
                "tlh",
                "eo"
            }));
            AllCountries.Add(new PaymentCountry("Estonia", "Estland", true, Currency.EUR, new List<string>
            {
                "et",
                "et-EE"
            }));
            AllCountries.Add(new PaymentCountry("Finland", "Finnland", true, Currency.EUR, new List<string>
            {
                "fi",
                "fi-FI",
                "sv-FI"

            }));
            AllCountries.Add(new PaymentCountry("France", "Frankreich", true, Currency.EUR, new List<string>
            {
                "br",
                "co",
                "fr",
                "fr-FR"
            }));
            AllCountries.Add(new PaymentCountry("Greece", "Griechenland", true, Currency.EUR, new List<string>
            {
                "el",
                "el-GR"
            }));
            AllCountries.Add(new PaymentCountry("Ireland", "Irland", true, Currency.EUR, new List<string>
            {
                "en-IE",
                "ga",
                "gd-IE"
            }));
            AllCountries.Add(new PaymentCountry("Italy", "Italien", true, Currency.EUR, new List<string> {
                "fur",
                "it",
                "it-IT",
                "sc"
            }));
            AllCountries.Add(new PaymentCountry("Croatia", "Kroatien", true, Currency.EUR, new List<string> {
                "hr"
            }));
            AllCountries.Add(new PaymentCountry("Latvia", "Lettland", true, Currency.EUR, new List<string> {
                "lv",
                "lv-LV"
            }));
            AllCountries.Add(new PaymentCountry("Lithuania", "Litauen", true, Currency.EUR, new List<string> {
                "lt",
                "lt-LT"
            }));
            AllCountries.Add(new PaymentCountry("Luxembourg", "Luxemburg", true, Currency.EUR, new List<string> {
                "de-LU",
                "fr-LU",
                "lb"
            }));
            AllCountries.Add(new PaymentCountry("Malta", "Malta", true, Currency.EUR, new List<string> {
                "mt"
            }));
            AllCountries.Add(new PaymentCountry("Netherlands", "Niederlande", true, Currency.EUR, new List<string> {
                "nl"
            }));
            AllCountries.Add(new PaymentCountry("Austria", "Österreich", true, Currency.EUR, new List<string> {
                "de-AT"
            }));
            AllCountries.Add(new PaymentCountry("Poland", "Polen", true, Currency.EUR, new List<string> {
                "pl",
                "pl-PL"
            }));
            AllCountries.Add(new PaymentCountry("Portugal", "Portugal", true, Currency.EUR, new List<string> {
                "pt"
            }));
            AllCountries.Add(new PaymentCountry("Romania", "Rumänien", true, Currency.EUR, new List<string> {
                "ro",
                "ro-RO"
            }));
            AllCountries.Add(new PaymentCountry("Sweden", "Schweden", true, Currency.EUR, new List<string> {
                "sv",
                "sv-SE",
                "sv-SV",
                "sz"
            }));
            AllCountries.Add(new PaymentCountry("Slovakia", "Slowakei", true, Currency.EUR, new List<string> {
                "sk",
                "sk-SK"

            }));
            AllCountries.Add(new PaymentCountry("Slovenia", "Slowenien", true, Currency.EUR, new List<string> {
                "sl",
                "sl-SI"
            }));
            // Plain "es" and "es-ES" resolve here, while regional Spanish codes such as "es-MX" or
            // "es-AR" have their own entries further down.
            AllCountries.Add(new PaymentCountry("Spain", "Spanien", true, Currency.EUR, new List<string> {
                "ast",
                "ca",
                "ca-ES",
                "es",
                "es-ES",
                "eu",
                "eu-ES",
                "gl",
                "oc"
            }));
            AllCountries.Add(new PaymentCountry("Czech Republic", "Tschechische Republik", true, Currency.EUR, new List<string> {
                "cs",
                "cs-CZ"
            }));
            AllCountries.Add(new PaymentCountry("Hungary", "Ungarn", true, Currency.EUR, new List<string> {
                "hu",
                "hu-HU"
            }));
            AllCountries.Add(new PaymentCountry("United Kingdom", "Großbritannien", true, Currency.EUR, new List<string> {
                "cy",
                "en-GB",
                "gd"
            }));
            // A null language list becomes an empty list in the constructor, so this entry can be
            // found by FromName or FromNameNoFallback but never by FromLangCode.
            AllCountries.Add(new PaymentCountry("Cyprus", "Zypern", true, Currency.EUR, null));


            // From here on IsEU is false. Entries passed null for languages, like this one, are
            // reachable only by name.
            AllCountries.Add(new PaymentCountry("Afghanistan", "Afghanistan", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Aland Islands", "Alandinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Albania", "Albanien", false, Currency.USD, new List<string> {
                "sq"
            }));
            AllCountries.Add(new PaymentCountry("Algeria", "Algerien", false, Currency.USD, new List<string> {
                "ar-DZ"
            }));
            AllCountries.Add(new PaymentCountry("American Samoa", "Amerikanisch-Samoa", false, Currency.USD, null));
            // Currency and IsEU are set independently: this entry lies outside the IsEU group yet
            // carries EUR, and the same pairing recurs for several later entries.
            AllCountries.Add(new PaymentCountry("Andorra", "Andorra", false, Currency.EUR, null));
            AllCountries.Add(new PaymentCountry("Angola", "Angola", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Anguilla", "Anguilla", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Antarctica", "Antarktis", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Antigua and Barbuda", "Antigua und Barbuda", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Argentina", "Argentinien", false, Currency.USD, new List<string> {
                "es-AR"
            }));
            AllCountries.Add(new PaymentCountry("Armenia", "Armenien", false, Currency.USD, new List<string> {
                "hy"
            }));
            AllCountries.Add(new PaymentCountry("Aruba", "Aruba", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Australia", "Australien", false, Currency.USD, new List<string> {
                "en-AU"
            }));
            AllCountries.Add(new PaymentCountry("Azerbaijan", "Aserbaidschan", false, Currency.USD, new List<string> {
                "az"
            }));
            AllCountries.Add(new PaymentCountry("Bahamas", "Bahamas", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Bahrain", "Bahrain", false, Currency.USD, new List<string> {
                "ar-BH"
            }));
            AllCountries.Add(new PaymentCountry("Bangladesh", "Bangladesch", false, Currency.USD, new List<string> {
                "bn"
            }));
            AllCountries.Add(new PaymentCountry("Barbados", "Barbados", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Belarus", "Weißrussland", false, Currency.USD, new List<string> {
                "be",
                "be-BY"
            }));
            AllCountries.Add(new PaymentCountry("Belize", "Belize", false, Currency.USD, new List<string> {
                "en-BZ"
            }));
            AllCountries.Add(new PaymentCountry("Benin", "Benin", false,  Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Bermuda", "Bermudas", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Bhutan", "Bhutan", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Bolivia", "Bolivien", false, Currency.USD, new List<string> {
                "es-BO"
            }));
            // This entry and "Bosnia and Herzegovina" below have different ApiNames, so they
            // compare unequal. Only this one carries a language code, so a lookup of "bs" returns
            // it and never the other.
            AllCountries.Add(new PaymentCountry("Bosnia", "Bosnien", false, Currency.USD, new List<string> {
                "bs"
            }));
            AllCountries.Add(new PaymentCountry("Bosnia and Herzegovina", "Bosnien-Herzegowina", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Botswana", "Botsuana", false, Currency.USD, new List<string> {
                "tn"
            }));
            AllCountries.Add(new PaymentCountry("Bouvet Island", "Bouvetinsel", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Brazil", "Brasilien", false, Currency.USD, new List<string>
            {
                "pt-BR"
            }));
            // Its German name is identical to that of "Virgin Islands, British" further down, so
            // FromName with that German text returns whichever of the two comes first in the
            // list's current order, and a German sort may place either one first.
            AllCountries.Add(new PaymentCountry("British Virgin Islands", "Britische Jungferninseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Brunei", "Brunei Darussalam", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("BurkinaFaso", "Burkina Faso", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Burundi", "Burundi", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Cambodia", "Kambodscha", false, Currency.USD, new List<string> {
                "km"
            }));
            AllCountries.Add(new PaymentCountry("Cameroon", "Kamerun", false, Currency.USD, null));
            // One country can hold several languages: "en-CA" and "fr-CA" resolve here, while bare
            // "en" and "fr" resolve to the U.S.A and France entries.
            AllCountries.Add(new PaymentCountry("Canada", "Kanada", false, Currency.USD, new List<string> {
                "cr",
                "en-CA",
                "fr-CA",
                "iu"
            }));
            AllCountries.Add(new PaymentCountry("Cape Verde", "Kap Verde", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Cayman Islands", "Kaimaninseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Central African Republic", "Zentralafrikanische Republik", false, Currency.USD, new List<string>
            {
                "sg"
            }));
            AllCountries.Add(new PaymentCountry("Chad", "Tschad", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Chile", "Chile", false, Currency.USD, new List<string>
            {
                "es-CL"
            }));
            // Bare "zh" resolves here. "zh-HK", "zh-SG" and "zh-TW" each sit in their own entries,
            // so they return Hong Kong, Singapore and Taiwan.
            AllCountries.Add(new PaymentCountry("China", "China", false, Currency.USD, new List<string>
            {
                "zh",
                "zh-CHS",
                "zh-CN"
            }));
            AllCountries.Add(new PaymentCountry("Christmas Island", "Weihnachtsinsel", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Cocos Islands", "Kokosinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Colombia", "Kolumbien", false, Currency.USD, new List<string>
            {
                "es-CO"
            }));
            AllCountries.Add(new PaymentCountry("Comoros", "Komoren", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Congo", "Kongo", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Cook Islands", "Cookinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Costa Rica", "Costa Rica", false, Currency.USD, new List<string>
            {
                "es-CR"
            }));
            AllCountries.Add(new PaymentCountry("Cuba", "Kuba", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Curacao", "Curacao", false, Currency.USD, null));


            AllCountries.Add(new PaymentCountry("Djibouti", "Dschibuti", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Dominica", "Dominica", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Dominican Republic", "Dominikanische Republik", false, Currency.USD, new List<string>
            {
                "es-DO"
            }));

            AllCountries.Add(new PaymentCountry("Ecuador", "Ecuador", false, Currency.USD, new List<string>
            {
                "es-EC"
            }));
            AllCountries.Add(new PaymentCountry("Egypt", "Ägypten", false, Currency.USD, new List<string>
            {
                "ar",
                "ar-EG"
            }));
            AllCountries.Add(new PaymentCountry("El Salvador", "El Salvador", false, Currency.USD, new List<string>
            {
                "es-SV"
            }));
            AllCountries.Add(new PaymentCountry("Equatorial Guinea", "Äquatorialguinea", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Eritrea", "Eritrea", false, Currency.USD, new List<string>
            {
                "tig"
            }));
            AllCountries.Add(new PaymentCountry("Ethiopia", "Äthiopien", false, Currency.USD, new List<string>
            {
                "om"
            }));

            AllCountries.Add(new PaymentCountry("Falkland Islands", "Falklandinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Faroe Islands", "Färöer", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Fiji", "Fidschi", false, Currency.USD, new List<string>
            {
                "fj"
            }));
            AllCountries.Add(new PaymentCountry("French Guiana", "Französisch-Guayana", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("French Polynesia", "Französisch-Polynesien", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("French Southern Territories", "Französische Süd- und Antarktisgebiete", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Gabon", "Gabun", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Gambia", "Gambia", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Georgia", "Georgien", false, Currency.USD, new List<string>
            {
                "ka"
            }));
            AllCountries.Add(new PaymentCountry("Ghana", "Ghana", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Gibraltar", "Gibraltar", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Greenland", "Grönland", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Grenada", "Grenada", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Guadeloupe", "Guadeloupe", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Guam", "Guam", false, Currency.USD, new List<string>
            {
                "ch"
            }));
            AllCountries.Add(new PaymentCountry("Guatemala", "Guatemala", false, Currency.USD, new List<string>
            {
                "es-GT"
            }));
            AllCountries.Add(new PaymentCountry("Guernsey", "Guernsey", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Guinea", "Guinea", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Guinea-Bissau", "Guinea-Bissau", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Guyana", "Guyana", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Haiti", "Haiti", false, Currency.USD, new List<string>
            {
                "ht"
            }));
            AllCountries.Add(new PaymentCountry("Heard Island and McDonald Islands", "Heard und McDonaldinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Honduras", "Honduras", false, Currency.USD, new List<string>
            {
                "es-HN"
            }));
            AllCountries.Add(new PaymentCountry("Hong Kong", "Hongkong", false, Currency.USD, new List<string>
            {
                "zh-HK"
            }));

            AllCountries.Add(new PaymentCountry("Iceland", "Island", false, Currency.USD, new List<string>
            {
                "is",
                "is-IS"
            }));
            // Only the listed codes match: "hi" resolves here, but "hi-IN" matches nothing and
            // FromLangCode returns the U.S.A entry instead.
            AllCountries.Add(new PaymentCountry("India", "Indien", false, Currency.USD, new List<string>
            {
                "as",
                "gu",
                "hi",
                "kn",
                "ks",
                "ml",
                "mr",
                "or",
                "pa",
                "pa-IN",
                "sa",
                "te"
            }));
            AllCountries.Add(new PaymentCountry("Indonesia", "Indonesien", false, Currency.USD, new List<string>
            {
                "id",
                "id-ID"
            }));
            AllCountries.Add(new PaymentCountry("Iran", "Iran", false, Currency.USD, new List<string>
            {
                "fa",
                "fa-IR"
            }));
            AllCountries.Add(new PaymentCountry("Iraq", "Irak", false, Currency.USD, new List<string>
            {
                "ar-IQ"
            }));
            AllCountries.Add(new PaymentCountry("Isle of Man", "Isle of Man", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Israel", "Israel", false, Currency.USD, new List<string>
            {
                "he",
                "he-IL",
                "ji",
                "yi"
            }));
            AllCountries.Add(new PaymentCountry("Ivory Coast", "Elfenbeinküste", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Jamaica", "Jamaika", false, Currency.USD, new List<string>
            {
                "en-JM"
            }));
            AllCountries.Add(new PaymentCountry("Japan", "Japan", false, Currency.USD, new List<string>
            {
                "ja",
                "ja-JP"
            }));
            AllCountries.Add(new PaymentCountry("Jersey", "Jersey", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Jordan", "Jordanien", false, Currency.USD, new List<string>
            {
                "ar-JO"
            }));

            AllCountries.Add(new PaymentCountry("Kazakhstan", "Kasachstan", false, Currency.USD, new List<string>
            {
                "kk"
            }));
            AllCountries.Add(new PaymentCountry("Kenya", "Kenia", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Kiribati", "Kiribati", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Kosova Republic", "Republik Kosovo", false, Currency.EUR, null));
            AllCountries.Add(new PaymentCountry("Kuwait", "Kuwait", false, Currency.USD, new List<string>
            {
                "ar-KW"
            }));
            AllCountries.Add(new PaymentCountry("Kyrgyzstan", "Kirgisistan", false, Currency.USD, new List<string>
            {
                "ky"
            }));
            AllCountries.Add(new PaymentCountry("Laos", "Laos", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Lebanon", "Libanon", false, Currency.USD, new List<string>
            {
                "ar-LB"
            }));
            AllCountries.Add(new PaymentCountry("Lesotho", "Lesotho", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Liberia", "Liberia", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Libya", "Libyen", false, Currency.USD, new List<string>
            {
                "ar-LY"
            }));
            AllCountries.Add(new PaymentCountry("Liechtenstein", "Liechtenstein", false, Currency.USD, new List<string>
            {
                "de-LI"
            }));
            AllCountries.Add(new PaymentCountry("Macau", "Macao", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Macedonia", "Mazedonien", false, Currency.USD, new List<string>
            {
                "mk"
            }));
            AllCountries.Add(new PaymentCountry("Madagascar", "Madagaskar", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Malawi", "Malawi", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Malaysia", "Malaysia", false, Currency.USD, new List<string>
            {
                "ms"
            }));
            AllCountries.Add(new PaymentCountry("Maldives", "Malediven", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Mali", "Mali", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("MarshallIslands", "Marshallinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Martinique", "Martinique", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Mauritania", "Mauretanien", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Mauritius", "Mauritius", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Mayotte", "Mayotte", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Mexico", "Mexiko", false, Currency.USD, new List<string>
            {
                "es-MX"
            }));
            AllCountries.Add(new PaymentCountry("Micronesia", "Mikronesien", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Moldova", "Republik Moldau", false, Currency.USD, new List<string>
            {
                "mo",
                "ro-MO",
                "ru-MO"
            }));
            AllCountries.Add(new PaymentCountry("Monaco", "Monaco", false, Currency.EUR, new List<string>
            {
                "fr-MC"
            }));
            AllCountries.Add(new PaymentCountry("Mongolia", "Mongolei", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Montenegro", "Montenegro", false, Currency.EUR, null));
            AllCountries.Add(new PaymentCountry("Montserrat", "Montserrat", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Morocco", "Marokko", false, Currency.USD, new List<string>
            {
                "ar-MA"
            }));
            AllCountries.Add(new PaymentCountry("Mozambique", "Mosambik", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Myanmar", "Birma (Myanmar)", false, Currency.USD, new List<string>
            {
                "my"
            }));

            AllCountries.Add(new PaymentCountry("Namibia", "Namibia", false, Currency.USD, new List<string>
            {
                "ng"
            }));
            AllCountries.Add(new PaymentCountry("Nauru", "Nauru", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Nepal", "Nepal", false, Currency.USD, new List<string>
            {
                "ne"
            }));
            AllCountries.Add(new PaymentCountry("Netherlands Antilles", "Niederländische Antillen", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("New Caledonia", "Neukaledonien", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("New Zealand", "Neuseeland", false, Currency.USD, new List<string>
            {
                "en-NZ",
                "mi"
            }));
            AllCountries.Add(new PaymentCountry("Nicaragua", "Nicaragua", false, Currency.USD, new List<string>{
                "es-NI"
            }));
            AllCountries.Add(new PaymentCountry("Niger", "Niger", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Nigeria", "Nigeria", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Niue", "Niue", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Norfolk Island", "Norfolkinsel", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("North Korea", "Nordkorea", false, Currency.USD, new List<string>
            {
                "ko-KP"
            }));
            AllCountries.Add(new PaymentCountry("Northern Mariana Islands", "Nördliche Marianen-Inseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Norway", "Norwegen", false, Currency.USD, new List<string>
            {
                "nb",
                "nb-NO",
                "nn",
                "no"
            }));

            AllCountries.Add(new PaymentCountry("Oman", "Oman", false, Currency.USD, new List<string>
            {
                "ar-OM"
            }));

            AllCountries.Add(new PaymentCountry("Pakistan", "Pakistan", false, Currency.USD, new List<string>
            {
                "pa-PK",
                "sd",
                "ur"
            }));
            AllCountries.Add(new PaymentCountry("Palau", "Palau", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Palestine", "Palästina", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Panama", "Panama", false, Currency.USD, new List<string>
            {
                "es-PA"
            }));
            AllCountries.Add(new PaymentCountry("Papua New Guinea", "Papua-Neuguinea", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Paraguay", "Paraguay", false, Currency.USD, new List<string>
            {
                "es-PY"
            }));
            AllCountries.Add(new PaymentCountry("Peru", "Peru", false, Currency.USD, new List<string>
            {
                "es-PE",
                "qu"
            }));
            AllCountries.Add(new PaymentCountry("Philippines", "Philippinen", false, Currency.USD, new List<string>
            {
                "en-PH"
            }));
            AllCountries.Add(new PaymentCountry("Pitcairn", "Pitcairn", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Puerto Rico", "Puerto Rico", false, Currency.USD, new List<string>
            {
                "es-PR"
            }));

            AllCountries.Add(new PaymentCountry("Qatar", "Katar", false, Currency.USD, new List<string>
            {
                "ar-QA"
            }));

            AllCountries.Add(new PaymentCountry("Russia", "Russland", false, Currency.USD, new List<string>
            {
                "ce",
                "cv",
                "ru",
                "ru-RU",
                "tt"
            }));
            AllCountries.Add(new PaymentCountry("Rwanda", "Ruanda", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Saint Kitts and Nevis", "St. Kitts und Nevis", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Saint Lucia", "St. Lucia", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Saint Pierre and Miquelon", "St. Pierre und Miquelon", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Saint Vincent and the Grenadines", "St. Vincent und die Grenadinen", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Samoa", "Samoa", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("SanMarino", "San Marino", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Saudi Arabia", "Saudi-Arabien", false, Currency.USD, new List<string>
            {
                "ar-SA"
            }));
            AllCountries.Add(new PaymentCountry("Senegal", "Senegal", false, Currency.USD, null));
            // Codes are stored as written, mixed case included; because matching ignores case,
            // "lt-SR-sp" would also return this entry.
            AllCountries.Add(new PaymentCountry("Serbia", "Serbien", false, Currency.EUR, new List<string>
            {
                "sr",
                "Lt-sr-SP"
            }));
            AllCountries.Add(new PaymentCountry("Seychelles", "Seychellen", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Sierra Leone", "Sierra Leone", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Singapore", "Singapur", false, Currency.USD, new List<string>
            {
                "ta",
                "zh-SG"
            }));
            AllCountries.Add(new PaymentCountry("Sint Maarten", "St. Maarten", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Solomon Islands", "Salomoninseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Somalia", "Somalia", false, Currency.USD, new List<string>
            {
                "so"
            }));
            AllCountries.Add(new PaymentCountry("South Africa", "Südafrika", false, Currency.USD, new List<string>
            {
                "af",
                "af-ZA",
                "en-ZA",
                "ts",
                "ve",
                "xh",
                "zu"
            }));
            AllCountries.Add(new PaymentCountry("South Georgia and the South Sandwich Islands", "Südgeorgien und die Südlichen Sandwichinseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("South Korea", "Südkorea", false, Currency.USD, new List<string>
            {
                "ko",
                "ko-KR"
            }));
            AllCountries.Add(new PaymentCountry("SriLanka", "Sri Lanka", false, Currency.EUR, new List<string>
            {
                "si"
            }));
            AllCountries.Add(new PaymentCountry("Sudan", "Sudan", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Suriname", "Surinam", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Svalbard and Jan Mayen", "Svalbard- und Jan-Mayen-Inseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Swaziland", "Swasiland", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Switzerland", "Schweiz", false, Currency.EUR, new List<string>
            {
                "de-CH",
                "fr-CH",
                "it-CH",
                "rm"
            }));
            AllCountries.Add(new PaymentCountry("Syria", "Syrien", false, Currency.USD, new List<string>
            {
                "ar-SY"
            }));

            AllCountries.Add(new PaymentCountry("Taiwan", "Taiwan", false, Currency.USD, new List<string>
            {
                "zh-CHT",
                "zh-TW"
            }));
            AllCountries.Add(new PaymentCountry("Tajikistan", "Tadschikistan", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Tanzania", "Tansania", false, Currency.USD, new List<string>
            {
                "sw"
            }));
            AllCountries.Add(new PaymentCountry("Thailand", "Thailand", false, Currency.USD, new List<string>
            {
                "th",
                "th-TH"
            }));
            AllCountries.Add(new PaymentCountry("Timor Leste", "Timor-Leste", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Togo", "Togo", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Tokelau", "Tokelau", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Tonga", "Tonga", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Trinidad and Tobago", "Trinidad und Tobago", false, Currency.USD, new List<string>
            {
                "en-TT"
            }));
            AllCountries.Add(new PaymentCountry("Tunisia", "Tunesien", false, Currency.USD, new List<string>
            {
                "ar-TN"
            }));
            AllCountries.Add(new PaymentCountry("Turkey", "Türkei", false, Currency.USD, new List<string>
            {
                "tr",
                "tr-TR"
            }));
            AllCountries.Add(new PaymentCountry("Turkmenistan", "Turkmenistan", false, Currency.USD, new List<string>
            {
                "tk"
            }));
            AllCountries.Add(new PaymentCountry("Turks and Caicos Islands", "Turks and Caicos Islands", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Tuvalu", "Tuwalu", false, Currency.USD, null));

            // ApiName strings are the exact values used for equality, English sorting and
            // FromName, so the dots here must be typed identically for a name lookup to match.
            AllCountries.Add(new PaymentCountry("U.A.E", "Vereinigte Arabische Emirate", false, Currency.USD, new List<string>
            {
                "ar-AE"
            }));
            // Built from USA_API_NAME so that the fallback checks in FromLangCode and FromName
            // recognise it. Its codes also make bare "en" and "en-US" resolve here by a real match
            // rather than through the fallback.
            AllCountries.Add(new PaymentCountry(USA_API_NAME, "USA", false, Currency.USD, new List<string>
            {
                "en",
                "en-US",
                "nv"
            }));

            AllCountries.Add(new PaymentCountry("Uganda", "Uganda", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Ukraine", "Ukraine", false, Currency.USD, new List<string>
            {
                "uk",
                "uk-UA"
            }));
            AllCountries.Add(new PaymentCountry("Uruguay", "Uruguay", false, Currency.USD, new List<string>
            {
                "es-UY"
            }));
            AllCountries.Add(new PaymentCountry("Uzbekistan", "Usbekistan", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Vanuatu", "Vanuatu", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Vatican City", "Vatikanstadt", false, Currency.EUR, new List<string>
            {
                "la"
            }));
            AllCountries.Add(new PaymentCountry("Venezuela", "Venezuela", false, Currency.USD, new List<string>
            {
                "es-VE"
            }));
            AllCountries.Add(new PaymentCountry("Vietnam", "Vietnam", false, Currency.USD, new List<string>
            {
                "vi",
                "vi-VN"
            }));
            AllCountries.Add(new PaymentCountry("Virgin Islands, British", "Britische Jungferninseln", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Virgin Islands, U.S.", "Virgin Islands, US", false, Currency.USD, null));

            AllCountries.Add(new PaymentCountry("Wallis and Futuna", "Wallis und Futuna", false, Currency.USD, null));
            AllCountries.Add(new PaymentCountry("Western Sahara", "Westsahara", false, Currency.USD, null));


            AllCountries.Add(new PaymentCountry("Yemen", "Jemen", false, Currency.USD, new List<string>
            {
                "ar-YE"
            }));

            AllCountries.Add(new PaymentCountry("Zambia", "Sambia", false, Currency.USD, null));
            // Entries can be added anywhere in this block because sorting reorders the list later,
            // but until the first sort their position still decides which entry wins when a code
            // or name matches twice.
            AllCountries.Add(new PaymentCountry("Zimbabwe", "Simbabwe", false, Currency.USD, new List<string>
            {
                "en-ZW"
            })); ;
        }

        #region Statics

        /// <summary>
        /// context independent not exhaustive list of all known countrys
        /// </summary>
        public static List<PaymentCountry> AllCountries;

        /// <summary>
        /// date of the country list
        /// </summary>
        public static string AllCountriesDT;

        /// <summary>
        /// by language code find country in list of all known countrys, if nothing found return usa id
        /// </summary>
        /// <param name="langCode"></param>
        /// <returns></returns>
        public static PaymentCountry FromLangCode(string langCode)
        {
            // Holds the fallback, which is set only when the scan passes the U.S.A entry. If the
            // list has no such entry it stays null, and an unmatched code then returns null.
            PaymentCountry usa = null;
            foreach (var c in AllCountries)
            {
                // The fallback is picked up during the same single pass instead of in a second
                // search. When a match returns early, whatever was stored here is simply
                // discarded.
                if (c.ApiName == USA_API_NAME)
                {
                    usa = c;
                }

                // Both constructors leave Languages non-null, so entries built by them never need
                // a null check before this inner loop.
                foreach (var code in c.Languages)
                {
                    // Ordinal, case-insensitive, whole-string comparison: "EN-us" matches "en-US",
                    // but "en-IN" matches nothing, so the method goes on to return the U.S.A
                    // entry. A null or empty langCode also matches nothing.
                    if (string.Equals(code, langCode, StringComparison.OrdinalIgnoreCase))
                    {
                        return c;
                    }
                }
            }

            // Reached only when no code matched anywhere; by then the loop has visited every
            // entry, so the U.S.A entry has been stored if it exists.
            return usa;
        }


        /// <summary>
        /// by name (de or en) find country in list of all known countrys, if nothing found return usa id
        /// </summary>
        public static PaymentCountry FromName(string name)
        {
            // Uses the same one-pass fallback as FromLangCode: the U.S.A entry is remembered while
            // scanning and returned if no name matches.
            PaymentCountry usa = null;
            foreach (var c in AllCountries)
            {
                if (c.ApiName == USA_API_NAME)
                {
                    usa = c;
                }

                // Matches either the English name, which is ApiName, or the German name, ignoring
                // case: "germany" and "DEUTSCHLAND" both return Germany, and "USA" returns the
                // fallback entry through its German name. The first match in the current list
                // order wins.
                if (string.Equals(name, c.Name_en_US, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, c.Name_de_DE, StringComparison.OrdinalIgnoreCase))
                {
                    return c;
                }

            }

            // Null comes back here only if the list holds no entry with the U.S.A API name; an
            // unknown, empty or null name otherwise yields that entry.
            return usa;
        }

        /// <summary>
        /// by name (de or en) find country in list of all known countrys, if nothing found return null
        /// </summary>
        public static PaymentCountry FromNameNoFallback(string name)
        {
            // Applies the same name test as FromName but keeps no fallback, so callers can tell an
            // unknown name apart from a real match on the U.S.A entry.
            foreach (var c in AllCountries)
            {
                if (string.Equals(name, c.Name_en_US, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, c.Name_de_DE, StringComparison.OrdinalIgnoreCase))
                {
                    return c;
                }
            }

            // Unknown, null or empty names all end here.
            return null;
        }

        #endregion

        /// <summary>
        /// local name for country, english, most country have the same name in english and local country language
        /// </summary>
        public string Name_en_US
        {
            get
                {
                // No English name is stored separately; it is the ApiName. The JSON constructor,
                // which reads no English key, therefore still yields one, and changing ApiName
                // changes display, sorting and equality together.
                return ApiName;
                }
        }

        /// <summary>
        /// local name for country, german, most country have the same name in german and local country language
        /// </summary>
        public string Name_de_DE { get; private set; }

        /// <summary>
        /// fill dropdown with country list, select countrys language or selected user country
        /// </summary>
        /// <param name="dd"></param>
        /// <param name="userWithLang"></param>
        public static void FillDropDown(Dropdown dd, HA_User userWithLang)
        {
            // Clears the existing options first so that repeated calls do not append a second copy
            // of the list.
            dd.ClearOptions();
            // Filled in the same order as AllCountries, so option index i names AllCountries[i]
            // for as long as the list is not sorted again.
            List<string> countryNames = new List<string>();

            // The system locale is used in two ways: it is mapped to a language id that chooses
            // English or German names, and it is looked up as a language code to preselect a
            // country.
            string country = GlobalConst.GetSystemUnityLocale();
            int langugageID = GlobalConst.GetNearestLanguageID(country);

            // Sorts the shared list in place before the names are collected, so the options appear
            // in alphabetical order for the language shown; this also changes the order every
            // later lookup scans.
            SortByLanguage(langugageID);

            // Falls back to the U.S.A entry when the locale code is not listed, so langCountry is
            // null only if that entry is missing.
            PaymentCountry langCountry = PaymentCountry.FromLangCode(country);

            // -1 means no match. The two indices are tracked separately so that the user's saved
            // country can take precedence over the locale guess.
            int matchingLangCountryID = -1;
            int matchingUserCountryID = -1;

            foreach (var item in AllCountries)
            {
                // Language id 0 shows English names and any other value shows German names, the
                // same split SortByLanguage used for this id, so the displayed names appear in
                // sorted order.
                countryNames.Add(langugageID == 0 ? item.Name_en_US : item.Name_de_DE);
                // A null user skips straight to the locale test. Because of the if/else, an entry
                // that is the user's country is never also recorded as the locale match.
                if (userWithLang != null && userWithLang.userCountry == item)
                {
                    // Count - 1 is the index of the name just added: when the 60th name is added,
                    // the index is 59.
                    matchingUserCountryID = countryNames.Count - 1;
                }
                else
                {
                    if (langCountry == item)
                    {
                        matchingLangCountryID = countryNames.Count - 1;
                    }
                }
            }

            // All names are added in one call after the loop, which keeps option indices identical
            // to list positions.
            dd.AddOptions(countryNames);

            // Priority order: the user's country, then the locale's country, then the fallback
            // below.
            if (matchingUserCountryID != -1)
            {
                dd.value = matchingUserCountryID;
            }
            else
            {
                if (matchingLangCountryID != -1)
                {
                    dd.value = matchingLangCountryID;
                }
                else
                {
                    dd.value = -1; //fallback to first entry
                }
            }
        }


        /// <summary>
        /// import from JSON
        /// </summary>
        /// <param name="jsonDict"></param>
        public PaymentCountry(JsonData jsonDict)
        {
            // Reads the short keys "a" for ApiName and "d" for the German name; no key exists for
            // an English name because Name_en_US is derived from ApiName.
            ApiName = (string)jsonDict["a"];
            Name_de_DE = (string)jsonDict["d"];
            // A missing "IsEU" key gives false, the same default the other constructor uses.
            IsEU = jsonDict.Keys.Contains("IsEU") ? (bool)jsonDict["IsEU"] : false;
            // A missing "Currency" key defaults to "USD", the same default as the Currency
            // parameter of the other constructor.
            var cur = jsonDict.Keys.Contains("Currency") ? (string)jsonDict["Currency"] : "USD";
            // Enum.Parse here is case-sensitive and throws on a name that is not a Currency
            // member: "EUR" yields Currency.EUR, but "eur" throws.
            Currency = (Currency)Enum.Parse(typeof(Currency), cur);
            // Always starts with an empty list, so Languages is non-null even when "Langs" is
            // absent and FromLangCode can iterate it.
            Languages = new List<string>();
            if (jsonDict.Keys.Contains("Langs"))
            {
                var langs = jsonDict["Langs"];
                // Reads the array by index and casts each element to string, so the codes keep the
                // order given in the JSON.
                for (int i = 0; i < langs.Count; i++)
                {
                    Languages.Add((string)langs[i]);
                }
            }
        }


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="ApiName"></param>
        /// <param name="Name_de_DE"></param>
        /// <param name="IsEU"></param>
        public PaymentCountry(string ApiName, string Name_de_DE, bool IsEU = false, Currency Currency = Currency.USD, List<string> Languages = null)
        {
            // Taken as given; equality, GetHashCode, sorting by English name and both fallback
            // searches all rely on this value.
            this.ApiName = ApiName;
            this.Name_de_DE = Name_de_DE;
            this.IsEU = IsEU;
            this.Currency = Currency;
            // The caller's list is stored as is, not copied, so later changes to that list show up
            // in this entry. A null argument becomes an empty list so that lookups can iterate
            // without a check.
            this.Languages = Languages == null ? new List<string>() : Languages;
        }


        /// <summary>
        /// sort by english name (language 0) or by german name
        /// </summary>
        public static void SortByLanguage(int languageID)
        {
            // Id 0 sorts by English name and any other id by German name, the same split
            // FillDropDown uses for display.
            if (languageID == 0)
            {
                // Sorts the shared static list in place with string.CompareTo, which compares by
                // the current culture, so where names such as "Ägypten" or "Österreich" land
                // depends on that culture. List.Sort is not stable, so entries with equal names
                // may swap places.
                AllCountries.Sort((c1, c2) => { return c1.Name_en_US.CompareTo(c2.Name_en_US); });
            }
            else
            {
                AllCountries.Sort((c1, c2) => { return c1.Name_de_DE.CompareTo(c2.Name_de_DE); });
            }
        }


        #region overrids



        /// <summary>
        /// Equality depends on ApiName only; German name, currency, EU flag and languages are
        /// ignored, so an entry read from JSON equals the built-in entry that has the same ApiName.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The exact type check rejects other types and subclasses, so the cast below cannot
            // fail.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }


            PaymentCountry c = (PaymentCountry)obj;

            return ApiName == c.ApiName;
        }

        public override int GetHashCode()
        {
            // Hashes ApiName to stay consistent with Equals, so entries that are equal land in the
            // same bucket of a dictionary or set.
            return ApiName.GetHashCode();
        }

        public static bool operator ==(PaymentCountry a, PaymentCountry b)
        {
            // ReferenceEquals is used instead of == because == on two PaymentCountry values would
            // call this operator again and recurse.
            if (System.Object.ReferenceEquals(a, null) && System.Object.ReferenceEquals(b, null))
            {
                return true;
            }

            // Exactly one side is null at this point, so the two are unequal.
            if (System.Object.ReferenceEquals(a, null) || System.Object.ReferenceEquals(b, null))
            {
                return false;
            }

            // Same rule as Equals: two distinct objects with the same ApiName are equal.
            return a.ApiName == b.ApiName;
        }

        public static bool operator !=(PaymentCountry a, PaymentCountry b)
        {

            // The casts to object make these null tests compare references and not call this
            // operator; the result is true when exactly one side is null.
            if ((object)a == null != ((object)b == null))
            {
                return true;
            }


            // Reached when both sides are null or both are non-null; only the both-null case
            // returns false here, meaning the two are equal.
            if (System.Object.ReferenceEquals(a, null) || System.Object.ReferenceEquals(b, null))
            {
                return false;
            }

            // Both are non-null, so they are unequal exactly when their ApiNames differ, mirroring
            // operator ==.
            return a.ApiName != b.ApiName;
        }

        #endregion overrids
    }
}
