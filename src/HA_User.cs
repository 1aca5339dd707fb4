/*
 * HA_User holds one user's account, contact, license and subscription data for the app. Most
 * setters first normalize their input (trim, collapse, lowercase or hash) and raise the shared
 * dataSetChanged flag only when the stored value actually differs. GetDataSetChanged combines that
 * flag with the patient's flag, and SetSaved and LoadFromJSON clear it. The static constructor
 * registers a LitJson exporter that writes the object as JSON, and LoadFromJSON fills an instance
 * back from JSON. License answers such as CheckLicenseState, UserPaymentType and
 * SubscriptionEndDate are all derived from the per-module-group licenses through
 * GetModuleGroupLicense.
 */
using UnityEngine;

using LitJson;

using System;
using System.Collections.Generic;


/// <summary>
/// Equality is implemented field by field in Equals, while GetHashCode uses only userID.
/// </summary>
public class HA_User : IEquatable<HA_User>
{    
    /// <summary>
    /// UserPaymentType only ever yields NotPaid or Paid; Unknown is not produced anywhere in this
    /// class.
    /// </summary>
    public enum PaymentType
    {
        NotPaid,
        Paid,
        Unknown
    }

    /// <summary>
    /// LoadFromJSON passes FutureValue as the default when it reads this enum from JSON; the
    /// constructor starts every user at NoSubscription.
    /// </summary>
    public enum SubscriptionManager
    {
        NoSubscription, //user does not have a subscription
        ZOHO, //user bought a subscription from out Webshop / the user's subscription is managed via Zoho
        iOSStore, //user bought a subscription via the iOS AppStore
        GooglePlayStore, //user bought a subscription via the Google Play Store
        FutureValue,
        Unknown
    }

    /* numbers indicating the state/format of each single HA_User.string property in the DB / API transmission */
    public const int PW_FORMAT_HEX_SHA256_OF_STR = 0;
    /// <summary>
    /// Written into the exported JSON as StrFieldFormat, next to the PasswordFormat value.
    /// </summary>
    public const int STR_FIELD_FORMAT_PLAIN_STR = 0;
    /// <summary>
    /// The constructor sets userEmailConfirmDate to now plus this many days. The field is static
    /// and not readonly, so changing it affects every user constructed afterwards.
    /// </summary>
    public static int GRACE_DAYS_WITHOUT_EMAIL_CONFIRM = 2;
    /// <summary>
    /// Used by CheckLicenseState: a therapist whose end date falls before today plus 7 days gets
    /// lsTotalRunoutSoon, unless an earlier check has already matched.
    /// </summary>
    public static int GRACE_DAYS_WITHOUT_LICENSE = 7;

    /// <summary>
    /// PatientIsOutTherapy reports true once more than this many days have passed since the
    /// patient's latest therapy session.
    /// </summary>
    public static int PAT_OUT_OF_THERAPY_DURATION = 28;

    /// <summary>
    /// Dirty flag shared by all setters. Only changes made through setters, the public property
    /// setters and the team-ID methods raise it.
    /// </summary>
    private bool dataSetChanged;


    //--------------------------------------------------------------------------------- HA_USER DATA ---------------------------------------------------------------
    //Login
    public HA_DataID userID { private set; get; }
    /// <summary>
    /// Throws on null. On a real change it also rederives the short ID, so ShortUserID stays
    /// consistent with userID.
    /// </summary>
    public void SetUserID(HA_DataID id)
    {
        if (id == null) { throw new Exception("null is not allwoed here"); }

        if (userID != id)
        {
            userID = id;
            shortUserID.InitializeFromNewUserID(id);
            dataSetChanged = true;
        }
    }

    /// <summary>
    /// Created in the constructor, so it exists before SetUserID or LoadFromJSON use it; it stays
    /// unset until one of them runs.
    /// </summary>
    private ShortUserID shortUserID;
    /// <summary>
    /// Throws through ShortUserID.ToString while no ID has been assigned yet.
    /// </summary>
    public string ShortUserID { get { return shortUserID.ToString(); } }

    public HA_UserKind userKind { private set; get; }
    /// <summary>
    /// Shared UTF-8 encoder for password hashing; false means no byte order mark is emitted.
    /// </summary>
    static System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding(false);
    /// <summary>
    /// One hasher instance shared by every PasswordHash call across all users.
    /// </summary>
    static System.Security.Cryptography.SHA256CryptoServiceProvider sha256Hasher = new System.Security.Cryptography.SHA256CryptoServiceProvider();


    public string userCode { get; private set; }
    /// <summary>
    /// Normalizes before comparing, so repeated separators never differ from the stored value.
    /// Example: "  ab   --- cd " trims to "ab   --- cd", the space loop gives "ab --- cd" (three
    /// spaces become two, then one), and the dash loop turns "---" into "--" and then "-", giving
    /// "ab - cd". Mixed runs such as "- -" are left as they are. A null argument throws at Trim.
    /// </summary>
    public void SetUserCode(string aUserCode)
    {
        aUserCode = aUserCode.Trim();
        while (aUserCode.IndexOf("  ") > -1)
        {
            aUserCode = aUserCode.Replace("  ", " ");
        }
        while (aUserCode.IndexOf("--") > -1)
        {
            aUserCode = aUserCode.Replace("--", "-");
        }

        if (userCode != aUserCode)
        {
            userCode = aUserCode;
            dataSetChanged = true;
        }
    }

    /** @returns first characters of each part of the user code **/
    private string SecuredUserCode()
    {
        // Builds a masked code that keeps each word's first letter followed by "*". The separators
        // are copied in the order they occur in the code, and each word appends the next unused
        // one.
        string shortUserCode = userCode.Trim();
        char[] delimiterChars = { ' ', '-' };
        // RemoveEmptyEntries guarantees that every word has at least one character, so indexing
        // [0] below is valid; an empty userCode yields an empty result.
        string[] userCodeWords = shortUserCode.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

        for (int a = 0; a < userCodeWords.Length; a++)
        {
            userCodeWords[a] = userCodeWords[a][0] + "*";
        }
        string res = "";
        foreach (string oneWord in userCodeWords)
        {
            res += oneWord;
            // Each found separator is overwritten with "*" so that the next IndexOfAny call finds
            // the following one. Example: "ab-cd ef" gives words a*, c*, e*. The first pass
            // appends "-", the second appends " ", and the third finds none, producing "a*-c* e*".
            int typedDelimChar = shortUserCode.IndexOfAny(delimiterChars);
            if (typedDelimChar > -1)
            {
                res += shortUserCode[typedDelimChar];
                shortUserCode = shortUserCode.Remove(typedDelimChar, 1);
                shortUserCode = shortUserCode.Insert(typedDelimChar, "*");
            }
        }

        return res;
    }

    /// <summary>
    /// secured=true returns the masked form from SecuredUserCode; otherwise the stored normalized
    /// code is returned.
    /// </summary>
    public string GetUserCode(bool secured)
    {
        if (secured)
        {
            return SecuredUserCode();
        }

        return userCode;
    }


    public string userEmail { get; private set; }
    /// <summary>
    /// The email is trimmed and lowercased before comparison, so case-only differences never raise
    /// the dirty flag. A null argument throws at Trim.
    /// </summary>
    public void SetUserEmail(String aUserEmail)
    {
        aUserEmail = aUserEmail.Trim().ToLower();
        if (userEmail != aUserEmail)
        {
            userEmail = aUserEmail;
            dataSetChanged = true;
        }
    }

    /// <summary>
    /// Only assigned by the constructor (now plus the grace days) and by LoadFromJSON; no setter
    /// exists.
    /// </summary>
    public DateTime userEmailConfirmDate { get; private set; }
    
    /// <summary>
    /// Holds hex text of a SHA-256 hash produced by PasswordHash, never plain text. Both password
    /// fields are reset to "" by the constructor and by LoadFromJSON.
    /// </summary>
    public string userPassword { get; private set; }
    public string userPasswordSASL { get; private set; }
    /***
     * @brief set new password of patient 
     * @aPlainTextUserPassword provide an empty string to have the user-model recognize that there is no password
     * The password gets hashed via SHA256, and the text-representation of the hash is stored in userPassword
     * */
    public void SetUserPassword(String aPlainTextUserPassword)
    {
        // Null is rejected explicitly. Both hashes are compared and updated independently, and the
        // flag is raised if either one changed.
        if (aPlainTextUserPassword == null) { throw new ArgumentNullException("aPlainTextUserPassword"); }
        String sha256Hash;
        String saslSHA256Hash;
        PasswordHash(aPlainTextUserPassword, out sha256Hash, out saslSHA256Hash);

        if (userPassword != sha256Hash)
        {
            userPassword = sha256Hash;
            dataSetChanged = true;
        }
        if (userPasswordSASL != saslSHA256Hash)
        {
            userPasswordSASL = saslSHA256Hash;
            dataSetChanged = true;
        }
    }

    /// <summary>
    /// The input is trimmed first, so leading and trailing whitespace never affects either hash.
    /// The first hash is SHA-256 over the UTF-8 bytes, rendered as hex by ByteArr2HexStr. The
    /// second hash is computed over the SaslPrep output only when that call sets its flag;
    /// otherwise it is "".
    /// </summary>
    public static void PasswordHash(string plainTextPasswordString, out string sha256Hash, out string saslSha256Hash)
    {
        plainTextPasswordString = plainTextPasswordString.Trim();
        Byte[] pwdAsBytes = ue.GetBytes(plainTextPasswordString);
        Byte[] pwdHashBytes = sha256Hasher.ComputeHash(pwdAsBytes);
        sha256Hash = ByteTools.ByteArr2HexStr(pwdHashBytes, 0, pwdHashBytes.Length);

        string normalizedPW;
        bool wasSaslNormalizedState; 
        MailKit.Security.SaslMechanism.SaslPrep(plainTextPasswordString, out normalizedPW, out wasSaslNormalizedState);
        if (wasSaslNormalizedState)
        {
            pwdAsBytes = ue.GetBytes(normalizedPW);
            pwdHashBytes = sha256Hasher.ComputeHash(pwdAsBytes);
            saslSha256Hash = ByteTools.ByteArr2HexStr(pwdHashBytes, 0, pwdHashBytes.Length);
        }
        else
        {
            saslSha256Hash = "";
        }
    }

    /// <summary>
    /// Starts at 1 in the constructor. CheckLicenseState compares PatientCounters.UsingLicense
    /// against it.
    /// </summary>
    public int maxPatientCount { get; private set; }
    public void SetMaxPatientCount(int aMaxPatientCount)
    {
        if (maxPatientCount != aMaxPatientCount)
        {
            maxPatientCount = aMaxPatientCount;
            dataSetChanged = true;
        }
    }

    /// <summary>
    /// DateTime.MinValue means no deadline. CheckLicenseState treats any later value as a pending
    /// purchase: overdue once it is before today, and "runout soon" otherwise.
    /// </summary>
    public DateTime morePatientsLicensePurchaseNeededUntil { get; private set; }
    public void SetMorePatientsLicensePurchaseNeededUntil(DateTime aLicensePurchaseNeededUntil)
    {
        if(morePatientsLicensePurchaseNeededUntil != aLicensePurchaseNeededUntil)
        {
            morePatientsLicensePurchaseNeededUntil = aLicensePurchaseNeededUntil;
            dataSetChanged = true;
        } 
    }

    public HA_LicenseState CheckLicenseState(GlobalConst.HA_ModuleGroups moduleGroup = GlobalConst.HA_ModuleGroups.Unknown, HA_User UserPerformingTraining = null)
    {
        // Unknown (the default) takes the latest end across all groups. Any other group uses only
        // that group's End, which is DateTime.MinValue, and therefore already run out, when no
        // license is stored for it.
        DateTime endDate = moduleGroup == GlobalConst.HA_ModuleGroups.Unknown ? SubscriptionEndDate() : GetModuleGroupLicense(moduleGroup).End;

        // For patients, only the end date counts: anything before today is lsTotalIsRunout; today
        // or later is lsLicenseOK.
        if (userKind == HA_UserKind.ukPatient)
        {
            if (endDate < DateTime.Now.Date)
            {
                return HA_LicenseState.lsTotalIsRunout;
            }
            else
            {
                return HA_LicenseState.lsLicenseOK;
            }
        }
        else if (userKind == HA_UserKind.ukTherapist)
        {
            // The therapist checks run in priority order, and the first match wins: total runout,
            // overdue purchase deadline, patient-specific overuse, general overuse, end within the
            // grace window, pending deadline, then OK.
            if (endDate < DateTime.Now.Date)
            { return HA_LicenseState.lsTotalIsRunout; }
            else if (morePatientsLicensePurchaseNeededUntil > DateTime.MinValue && morePatientsLicensePurchaseNeededUntil < DateTime.Now.Date)
            { return HA_LicenseState.lsNumPatsIsRunout; ; }
            else if (UserPerformingTraining != null
                && (PatientCounters.UsingLicense >= maxPatientCount)
                && UserPerformingTraining.UserPaymentType != HA_User.PaymentType.Paid
                && UserPerformingTraining.PatientIsOutTherapy())
            {
                // Example: maxPatientCount 5, UsingLicense 5, and a non-paying patient whose last
                // session was 30 days ago gives lsNumPatsIsRunout. If that session was 10 days
                // ago, the check falls through, and 5 > 5 is false below. PatientIsOutTherapy
                // throws if the training user is not a patient.
                return HA_LicenseState.lsNumPatsIsRunout;
            }
            else if (PatientCounters.UsingLicense > maxPatientCount)
            { 
                // Without a training patient, only strictly exceeding the limit counts: 6 of 5
                // runs out, while 5 of 5 passes.
                return HA_LicenseState.lsNumPatsIsRunout; 
            }
            else if (endDate < DateTime.Now.Date.AddDays(GRACE_DAYS_WITHOUT_LICENSE))
            {
                // Example: an end date 3 days from today is before today plus 7, so the result is
                // lsTotalRunoutSoon.
                return HA_LicenseState.lsTotalRunoutSoon;
            }
            else if (morePatientsLicensePurchaseNeededUntil > DateTime.MinValue)
            {
                return HA_LicenseState.lsNumPatsRunoutSoon;
            }
            else
            {
                return HA_LicenseState.lsLicenseOK;
            }
        }
        else
        {
            // Any user kind other than patient or therapist throws.
            throw new Exception();
        }
    }

    public static HA_User GetChoosen
    {
        get
        {
            // Returns null when no UserDataSaver instance exists, so callers must handle a null
            // user.
            if (UserDataSaver.instance == null)
            { return null; }
            return UserDataSaver.instance.choosenUser;
        }
    }

    public bool PatientIsOutTherapy()
    {
        // Throws for non-patients, and requires patient to be assigned (LoadFromJSON sets it).
        if (userKind != HA_UserKind.ukPatient)
        {
            throw new Exception();
        }

        // Compares against DateTime.Now including the time of day. Example: a latest session 28
        // days and one hour ago counts as out of therapy.
        return patient.latestTherapySessionAt.AddDays(PAT_OUT_OF_THERAPY_DURATION) < DateTime.Now;
    }

    public List<GlobalConst.HA_ModuleGroups> GetLicensedGroups()
    {
        List<GlobalConst.HA_ModuleGroups> res = new List<GlobalConst.HA_ModuleGroups>();
        // A group is counted only if it is a real group with modules and its license ends today or
        // later. Groups without a stored license get the MinValue fallback and are excluded.
        foreach (GlobalConst.HA_ModuleGroups modGroup in Enum.GetValues(typeof(GlobalConst.HA_ModuleGroups)))
        {
            if (modGroup != GlobalConst.HA_ModuleGroups.Unknown
                && GlobalConst.GroupHasModules(modGroup)
                && GetModuleGroupLicense(modGroup).End >= DateTime.Today             
            )
             {
                res.Add(modGroup);
            }
        }
        return res;
    }

    public List<GlobalConst.HA_ModuleGroups> GetSubscribedGroups()
    {
        {
            List<GlobalConst.HA_ModuleGroups> res = new List<GlobalConst.HA_ModuleGroups>();
            // Non-therapists always get an empty list.
            if (userKind != HA_UserKind.ukTherapist)
            { return res; }
            foreach (GlobalConst.HA_ModuleGroups modGroup in Enum.GetValues(typeof(GlobalConst.HA_ModuleGroups)))
            {
                if (modGroup != GlobalConst.HA_ModuleGroups.Unknown
                    && GlobalConst.GroupHasModules(modGroup)
                )
                {
                    // A group is listed when its license reports that the user cannot subscribe to
                    // it.
                    if (false == GetModuleGroupLicense(modGroup).UserCanSubscribeToGroup())
                    {
                        res.Add(modGroup);
                    }
                }
            }
            return res;
        }
    }

    public DateTime SubscriptionEndDate()
    {
        // Starts at MinValue and keeps the latest End across all groups except Unknown, including
        // groups without modules. With no stored licenses, the result stays MinValue.
        DateTime res = DateTime.MinValue;
        foreach (GlobalConst.HA_ModuleGroups modGroup in Enum.GetValues(typeof(GlobalConst.HA_ModuleGroups)))
        {
            if (modGroup != GlobalConst.HA_ModuleGroups.Unknown)
            {
                DateTime modGroupEnd = GetModuleGroupLicense(modGroup).End;
                if(modGroupEnd > res) { res = modGroupEnd; }
            }
        }

        return res;
    }
    
    //Patient data
    public HA_Patient patient = null;
    /// <summary>
    /// UsingLicense from this counter is what CheckLicenseState measures against maxPatientCount.
    /// </summary>
    public TherapistPatientCounters PatientCounters = new TherapistPatientCounters();
    //END Patient data

    //Data of active user:
    public HA_DataID lastTreatedPatientUserID { get; private set; }
    public void SetLastTreatedPatientUserID(HA_DataID aLastTreatedPatientUserID)
    {
        // Throws on null, like SetUserID; the constructor starts with an empty HA_DataID.
        if (aLastTreatedPatientUserID == null) { throw new Exception("null is not allwoed here"); }

        if (lastTreatedPatientUserID != aLastTreatedPatientUserID)
        {
            lastTreatedPatientUserID = aLastTreatedPatientUserID;
            dataSetChanged = true;
        }
    }
    public string userFacility { get; private set; }
    /// <summary>
    /// Unlike street, ZIP and city, facility and phone are stored without trimming, and null is
    /// accepted.
    /// </summary>
    public void SetUserFacility(String aUserFacility)
    {
        if (userFacility != aUserFacility)
        {
            userFacility = aUserFacility;
            dataSetChanged = true;
        }
    }
    public string userPhone { get; private set; }
    public void SetUserPhone(String aUserPhone)
    {
        if (userPhone != aUserPhone)
        {
            userPhone = aUserPhone;
            dataSetChanged = true;
        }
    }
    /* address */
    public string userStreet { get; private set; }
    /// <summary>
    /// Trimmed before comparing; a null argument throws at Trim. SetUserZIP, SetUserCity and
    /// SetUserVATID behave the same way.
    /// </summary>
    public void SetUserStreet(String aUserStreet)
    {
        aUserStreet = aUserStreet.Trim();
        if (userStreet != aUserStreet)
        {
            userStreet = aUserStreet;
            dataSetChanged = true;
        }
    }

    public string userZIP { get; private set; }
    public void SetUserZIP(String aUserZIP)
    {
        aUserZIP = aUserZIP.Trim();
        if (userZIP != aUserZIP)
        {
            userZIP = aUserZIP;
            dataSetChanged = true;
        }
    }

    public string userCity { get; private set; }
    public void SetUserCity(String aUserCity)
    {
        aUserCity = aUserCity.Trim();
        if (userCity != aUserCity)
        {
            userCity = aUserCity;
            dataSetChanged = true;
        }
    }

    /// <summary>
    /// Only assigned by the constructor and LoadFromJSON, where it defaults to false whenever the
    /// key is absent.
    /// </summary>
    public bool HasAutoRenewingSubscription
    {
        get;
        private set;
    }

    public ObdaRo.PaymentCountry userCountry { get; private set; }
    /// <summary>
    /// A name that FromNameNoFallback does not recognize returns null and leaves the current
    /// country unchanged, without raising the flag.
    /// </summary>
    public void SetUserCountry(String aUserCountry)
    {
        ObdaRo.PaymentCountry userCountry_Parsed = ObdaRo.PaymentCountry.FromNameNoFallback(aUserCountry);
        if (userCountry_Parsed != null && userCountry != userCountry_Parsed)
        {
            userCountry = userCountry_Parsed;
            dataSetChanged = true;
        }
    }

    public string userVATID { get; private set; }
    public void SetUserVATID(String aUserVATID)
    {
        aUserVATID = aUserVATID.Trim();
        if(userVATID != aUserVATID)
        {
            userVATID = aUserVATID;
            dataSetChanged = true;
        }
    }

    public bool userHasAcceptedTermsOfService { get; private set; }
    public void SetUserHasAcceptedTermsOfService(bool aUserHasAcceptedTermsOfService)
    {
        if(userHasAcceptedTermsOfService != aUserHasAcceptedTermsOfService)
        {
            userHasAcceptedTermsOfService = aUserHasAcceptedTermsOfService;
            dataSetChanged = true;
        }
    }


    /// <summary>
    /// The public property setters for the logo settings and the subscription fields raise the flag
    /// on change but do no trimming or validation.
    /// </summary>
    public string TherapistLogoImageID
    {
        get {return therapistLogoImageID; }
        set {
            if (therapistLogoImageID != value) {
                therapistLogoImageID = value;
                dataSetChanged = true;
            }
        }
    }

    public string TherapistLogoImageDisplayName
    {
        get { return therapistLogoImageDisplayName; }
        set
        {
            if (therapistLogoImageDisplayName != value)
            {
                therapistLogoImageDisplayName = value;
                dataSetChanged = true;
            }
        }
    }

    /// <summary>
    /// Starts at 30 in the constructor; LoadFromJSON overrides it only when the key is present.
    /// </summary>
    public int TherapistLogoWidthPercent
    {
        get { return therapistLogoWidthPercent; }
        set
        {
            if (therapistLogoWidthPercent != value)
            {
                therapistLogoWidthPercent = value;
                dataSetChanged = true;
            }
        }
    }

    /// <summary>
    /// Returns the live list, so changes made directly on it bypass dataSetChanged; use the Add and
    /// Remove methods instead.
    /// </summary>
    public List<string> TherapistTeamPersonIDs
    {
        get { return therapistTeamPersonIDs; }
    }

    /// <summary>
    /// Trims the ID, ignores it if empty, and ignores exact (case-sensitive) duplicates, so adding
    /// through this method keeps the list unique. A null argument throws at Trim.
    /// </summary>
    public void AddTherapistTeamPersonID(string personID)
    {
        personID = personID.Trim();
        if (string.IsNullOrEmpty(personID))
        {
            return; //personID is not acceptable
        }

        foreach (string tid in therapistTeamPersonIDs)
        {
            if (tid == personID)
            {
                return; //personID already known
            }
        };

        therapistTeamPersonIDs.Add(personID);
        dataSetChanged = true;
    }

    /// <summary>
    /// Same trimming and empty check as Add. List.Remove removes only the first match; a list
    /// loaded from JSON is not deduplicated.
    /// </summary>
    public void RemoveTherapistTeamPersonID(string personID)
    {
        personID = personID.Trim();
        if (string.IsNullOrEmpty(personID))
        {
            return; //personID is not acceptable
        }

        bool FoundElement = false;

        foreach (string tid in therapistTeamPersonIDs)
        {
            if (tid == personID)
            {
                FoundElement = true;
                break; //personID to remove found
            }
        };

        if (FoundElement)
        {
            therapistTeamPersonIDs.Remove(personID);
            dataSetChanged = true;
        }
    }

    private string therapistLogoImageID;
    private string therapistLogoImageDisplayName;
    private int therapistLogoWidthPercent;
    /// <summary>
    /// Only set from JSON (default false); it has no setter and does not raise the flag.
    /// </summary>
    public bool UserHasHadSubscriptionsBefore { get; private set; }

    /// <summary>
    /// Paid as soon as any non-Unknown group has a permanent license. Groups without a stored
    /// license are checked through the fallback object from GetModuleGroupLicense.
    /// </summary>
    public PaymentType UserPaymentType
    {
        get
        {
            foreach (GlobalConst.HA_ModuleGroups modGroup in Enum.GetValues(typeof(GlobalConst.HA_ModuleGroups)))
            {
                if (modGroup != GlobalConst.HA_ModuleGroups.Unknown)
                {
                    if (GetModuleGroupLicense(modGroup).HasPermanentLicense())
                    {
                        return PaymentType.Paid;
                    }
                }
            }
            return PaymentType.NotPaid;
        }
    }

    private SubscriptionManager userSubscriptionManager;
    public SubscriptionManager UserSubscriptionManager
    {
        get
        {
            return userSubscriptionManager;
        }

        set
        {
            if(userSubscriptionManager != value)
            {
                userSubscriptionManager = value;
                dataSetChanged = true;
            }
        }
    }

    /// <summary>
    /// Starts as PatientAtClinic; LoadFromJSON falls back to FutureValue when reading it.
    /// </summary>
    public SubscriptionCoverage SubscriptionCoverage { get; private set; }

    private bool therapistLicenseCoversHomeUsage;
    public bool TherapistLicenseCoversHomeUsage
    {
        get
        {
            return therapistLicenseCoversHomeUsage;
        }

        set
        {
            if (therapistLicenseCoversHomeUsage != value)
            {
                therapistLicenseCoversHomeUsage = value;
                dataSetChanged = true;
            }
        }
    }
    //END Data of active user

    public string CreateDeviceUniqueIdentifier { get; private set; }
    /// <summary>
    /// MinValue until LoadFromJSON finds the key.
    /// </summary>
    public DateTime LastTrainingSessionCoveredByTherapist { get; private set; }
    public HomeUserPurchasePromt HomeUserPurchasePromt { get; private set; }
    /// <summary>
    /// Starts as PerQuartal and changes only when JSON has a non-empty SubscriptionPaymentInterval.
    /// </summary>
    public SubscriptionInterval SubscriptionInterval { get; private set; }
    /// <summary>
    /// Captured from Application.platform at construction, unless JSON supplies a value.
    /// </summary>
    public string CreateRuntimePlatform { get; private set; }

    private List<string> therapistTeamPersonIDs;

    /// <summary>
    /// Filled only by LoadFromJSON, one entry per group found in the JSON.
    /// </summary>
    private Dictionary<GlobalConst.HA_ModuleGroups, HA_ModuleGroupLicense> moduleGroupLicenses;
    public HA_ModuleGroupLicense GetModuleGroupLicense(GlobalConst.HA_ModuleGroups gr)
    {
        // Never returns null. A missing group yields a new license ending at DateTime.MinValue.
        // Because that is a fresh object each call, changing it stores nothing.
        HA_ModuleGroupLicense res = new HA_ModuleGroupLicense(DateTime.MinValue, true);
        if (moduleGroupLicenses.ContainsKey(gr))
        {
            res = moduleGroupLicenses[gr];
        }
        return res;
    }

    /// <summary>
    /// Not read from JSON; taken from the LoadFromJSON argument.
    /// </summary>
    public bool LoggedInViaSelfTraining { get; private set; }


    static HA_User()
    {
        // Registers the exporter once, before the type is first used, so LitJson's JsonMapper
        // writes HA_User through this delegate instead of by reflection.
        LitJson.JsonMapper.RegisterExporter<HA_User>(
            delegate (HA_User usr, JsonWriter writer)
            {
                writer.WriteObjectStart();
                // userID is never null: the constructor creates it and SetUserID rejects null.
                writer.WritePropertyName("UserID"); writer.Write(usr.userID.ToJsonValue());
                writer.WritePropertyName("UserKind"); writer.Write(usr.userKind.ToString());
                writer.WritePropertyName("UserCode"); writer.Write(usr.userCode);
                writer.WritePropertyName("StrFieldFormat"); writer.Write(STR_FIELD_FORMAT_PLAIN_STR);
                writer.WritePropertyName("UserEmail"); writer.Write(usr.userEmail);
                // All dates use the round-trip "o" format so they can be parsed back without loss.
                writer.WritePropertyName("UserEmailConfirmDate"); writer.Write(usr.userEmailConfirmDate.ToString("o"));

                // Only hash text leaves the object, together with the PasswordFormat constant that
                // describes it.
                writer.WritePropertyName("UserPassword"); writer.Write(usr.userPassword);
                writer.WritePropertyName("UserPasswordSASL"); writer.Write(usr.userPasswordSASL);
                writer.WritePropertyName("PasswordFormat"); writer.Write(PW_FORMAT_HEX_SHA256_OF_STR);

                // Writes an empty string when no patient is attached.
                writer.WritePropertyName("PatientID"); writer.Write(usr.patient != null ? usr.patient.patientID.ToJsonValue() : "");
                writer.WritePropertyName("MaxPatientCount"); writer.Write(usr.maxPatientCount);
                writer.WritePropertyName("MorePatientsLicensePurchaseNeededUntil");
                writer.Write(usr.morePatientsLicensePurchaseNeededUntil.ToString("o"));
                writer.WritePropertyName("LastTreatedPatientUserID"); writer.Write(usr.lastTreatedPatientUserID.ToJsonValue());
                writer.WritePropertyName("UserFacility"); writer.Write(usr.userFacility);
                writer.WritePropertyName("UserPhone"); writer.Write(usr.userPhone);
                writer.WritePropertyName("UserStreet"); writer.Write(usr.userStreet);
                writer.WritePropertyName("UserZIP"); writer.Write(usr.userZIP);
                writer.WritePropertyName("UserCity"); writer.Write(usr.userCity);
                writer.WritePropertyName("UserCountry"); writer.Write(usr.userCountry.ApiName);
                writer.WritePropertyName("UserVATID"); writer.Write(usr.userVATID);
                writer.WritePropertyName("UserHasAcceptedTermsOfService"); writer.Write(usr.userHasAcceptedTermsOfService);
                writer.WritePropertyName("TherapistLogoImageID"); writer.Write(usr.therapistLogoImageID);
                writer.WritePropertyName("TherapistLogoImageDisplayName"); writer.Write(usr.therapistLogoImageDisplayName);
                writer.WritePropertyName("TherapistLogoWidthPercent"); writer.Write(usr.therapistLogoWidthPercent);
                writer.WritePropertyName("CreateDeviceUniqueIdentifier"); writer.Write(usr.CreateDeviceUniqueIdentifier);
                writer.WritePropertyName("CreateRuntimePlatform"); writer.Write(usr.CreateRuntimePlatform);

                writer.WritePropertyName("TherapistTeamPersonIDs");
                writer.WriteArrayStart();
                // Team IDs are written as a JSON array, in list order.
                for (int crntIdx = 0; crntIdx < usr.therapistTeamPersonIDs.Count; crntIdx++)
                {
                    writer.Write(usr.therapistTeamPersonIDs[crntIdx]);
                }
                writer.WriteArrayEnd();
                writer.WritePropertyName("UserSubscriptionManager"); writer.Write(usr.userSubscriptionManager.ToString());
                writer.WritePropertyName("TherapistLicenseCoversHomeUsage"); writer.Write(usr.therapistLicenseCoversHomeUsage);
                writer.WritePropertyName("SubscriptionCoverage"); writer.Write(usr.SubscriptionCoverage.ToString());
                writer.WritePropertyName("HomeUserPurchasePromt"); writer.Write(usr.HomeUserPurchasePromt.ToString());
                writer.WritePropertyName("LastTrainingSessionCoveredByTherapist"); writer.Write(usr.LastTrainingSessionCoveredByTherapist.ToString("o"));
                writer.WriteObjectEnd();
            });
    }

    public HA_User(HA_UserKind _userKind)
    {
        // Sets every field to a defined default so the exporter and the setters never see
        // uninitialized strings or lists. The flag starts cleared.
        dataSetChanged = false;
        userKind = _userKind;
        userID = new HA_DataID();
        userPassword = "";
        userPasswordSASL = "";
        patient = null;
        morePatientsLicensePurchaseNeededUntil = DateTime.MinValue;
        lastTreatedPatientUserID = new HA_DataID();
        therapistLogoImageID = "";
        therapistLogoImageDisplayName = "";
        therapistLogoWidthPercent = 30;
        userSubscriptionManager = SubscriptionManager.NoSubscription;
        // The default country comes from the system locale.
        userCountry = ObdaRo.PaymentCountry.FromLangCode(GlobalConst.GetSystemUnityLocale());
        userVATID = "";
        // The device ID and the platform are recorded at creation; LoadFromJSON overrides them
        // only when the JSON carries them.
        CreateDeviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        CreateRuntimePlatform = Application.platform.ToString();
        therapistTeamPersonIDs = new List<string>();
        UserHasHadSubscriptionsBefore = false;

        moduleGroupLicenses = new Dictionary<GlobalConst.HA_ModuleGroups, HA_ModuleGroupLicense>();

        SubscriptionInterval = SubscriptionInterval.PerQuartal;
        SubscriptionCoverage = global::SubscriptionCoverage.PatientAtClinic;
        therapistLicenseCoversHomeUsage = false;
        HomeUserPurchasePromt = global::HomeUserPurchasePromt.Standard;
        LastTrainingSessionCoveredByTherapist = DateTime.MinValue;

        LoggedInViaSelfTraining = false;
        HasAutoRenewingSubscription = false;

        // Must exist before SetUserID or LoadFromJSON call into it.
        shortUserID = new ShortUserID();

        maxPatientCount = 1;
        userEmailConfirmDate = DateTime.Now.AddDays(GRACE_DAYS_WITHOUT_EMAIL_CONFIRM);
        userCode = "";
        userEmail = "";
        userFacility = "";
        userPhone = "";
        userStreet = "";
        userZIP = "";
        userCity = "";
        userHasAcceptedTermsOfService = false;
    }

    /// <summary>
    /// Overwrites this instance from server JSON. Keys read with the plain indexer (city, code,
    /// email, facility, phone, street, ZIP, kind) have no presence check, so they must be present.
    /// Optional keys use Contains checks or the GetXOrDefault helpers, which mostly keep the
    /// current value. It finishes by attaching the patient and clearing the flag.
    /// </summary>
    public void LoadFromJSON(JsonData json, HA_Patient pat, bool _LoggedInViaSelfTraining)
    {
        lastTreatedPatientUserID = new HA_DataID(json, "LastTreatedPatientUserID");
        maxPatientCount = ObdaRo.JSON.GetInt(json, "MaxPatientCount");
        morePatientsLicensePurchaseNeededUntil = ObdaRo.JSON.GetDateTime(json, "MorePatientsLicensePurchaseNeededUntil");
        userCity = (string)json["UserCity"];
        userCode = (string)json["UserCode"];
        // If the key is missing, the current country (the locale default from the constructor) is
        // kept. An unrecognized name falls back to the locale.
        if (json.Keys.Contains("UserCountry"))
        {
            userCountry = ObdaRo.PaymentCountry.FromNameNoFallback((string)json["UserCountry"]);
            if (userCountry == null)
            {
                userCountry = ObdaRo.PaymentCountry.FromLangCode(GlobalConst.GetSystemUnityLocale());
            }
        }
 
        userVATID = ObdaRo.JSON.GetStringOrDefault(json, "UserVATID", userVATID);
        userEmail = (string)json["UserEmail"];
        userEmailConfirmDate = ObdaRo.JSON.GetDateTime(json,"UserEmailConfirmDate");
        userFacility = (string)json["UserFacility"];
        userID = new HA_DataID(json, "UserID");
        // Enum.Parse throws if the text is not an HA_UserKind name.
        userKind = (HA_UserKind)Enum.Parse(typeof(HA_UserKind), (string)json["UserKind"]);
        // Passwords are never loaded; both hashes reset to empty.
        userPassword = "";
        userPasswordSASL = "";
        userPhone = (string)json["UserPhone"];
        userStreet = (string)json["UserStreet"];
        userZIP = (string)json["UserZIP"];
        // Uses ShortUserIDOverride when present; otherwise it derives the short ID from the UserID
        // key.
        shortUserID.InitializeFromJSON(json);
        userHasAcceptedTermsOfService = ObdaRo.JSON.GetBoolOrDefault(json, "UserHasAcceptedTermsOfService", userHasAcceptedTermsOfService);
        therapistLogoImageID = ObdaRo.JSON.GetStringOrDefault(json,"TherapistLogoImageID", therapistLogoImageID);
        therapistLogoImageDisplayName = ObdaRo.JSON.GetStringOrDefault(json, "TherapistLogoImageDisplayName", therapistLogoImageDisplayName);
        if (json.Keys.Contains("TherapistLogoWidthPercent"))
        {
            therapistLogoWidthPercent = ObdaRo.JSON.GetInt(json, "TherapistLogoWidthPercent");
        }

        // The list is cleared first, so a missing key leaves it empty rather than keeping old
        // entries.
        therapistTeamPersonIDs.Clear();
        if (json.Keys.Contains("TherapistTeamPersonIDs"))
        {
            for (int crntIdx = 0; crntIdx < json["TherapistTeamPersonIDs"].Count; crntIdx++)
            {
                therapistTeamPersonIDs.Add((string)json["TherapistTeamPersonIDs"][crntIdx]);
            }
        }
        // The plain key is read first (defaulting to FutureValue), then the Extensible key, which
        // receives that result as its default, so a value under the Extensible key wins.
        userSubscriptionManager = ObdaRo.JSON.GetEnumVal<SubscriptionManager>(json, "UserSubscriptionManager", SubscriptionManager.FutureValue);
        userSubscriptionManager = ObdaRo.JSON.GetEnumVal<SubscriptionManager>(json, "UserSubscriptionManagerExtensible", userSubscriptionManager);
        CreateDeviceUniqueIdentifier = ObdaRo.JSON.GetStringOrDefault(json, "CreateDeviceUniqueIdentifier", CreateDeviceUniqueIdentifier);
        CreateRuntimePlatform = ObdaRo.JSON.GetStringOrDefault(json, "CreateRuntimePlatform", CreateRuntimePlatform);
        UserHasHadSubscriptionsBefore = ObdaRo.JSON.GetBoolOrDefault(json, "UserHasHadSubscriptionsBefore", UserHasHadSubscriptionsBefore);

        // Each group present in the JSON adds or replaces its entry. The dictionary is not
        // cleared, so groups absent from this JSON keep any earlier entry. Each present group
        // needs End and a boolean DoShowSubscriptionEndWarining.
        if (json.Keys.Contains("ModuleGroupLicenses"))
        {
            JsonData jModGroups = json["ModuleGroupLicenses"];
            foreach (GlobalConst.HA_ModuleGroups modGroup in Enum.GetValues(typeof(GlobalConst.HA_ModuleGroups)))
            {
                if (modGroup != GlobalConst.HA_ModuleGroups.Unknown)
                {
                    string grpName = modGroup.ToString();
                    if (jModGroups.Keys.Contains(grpName))
                    {
                        DateTime sEndDate = ObdaRo.JSON.GetDateTime(jModGroups[grpName], "End");
                        bool doShowWarining = (bool)jModGroups[grpName]["DoShowSubscriptionEndWarining"];
                        moduleGroupLicenses[modGroup] = new HA_ModuleGroupLicense(sEndDate, doShowWarining);
                    }
                }
            }
        }

        // The interval is changed only when the key exists and is non-empty.
        if (json.Keys.Contains("SubscriptionPaymentInterval"))
        {
            string jSubInterv = (string)json["SubscriptionPaymentInterval"];
            if (!string.IsNullOrEmpty(jSubInterv))
            {
                SubscriptionInterval = ObdaRo.SubscriptionIntervalExtensions.FromApiServerName(jSubInterv);
            }
        }

        SubscriptionCoverage = ObdaRo.JSON.GetEnumVal<global::SubscriptionCoverage>(json, "SubscriptionCoverage", global::SubscriptionCoverage.FutureValue);
        therapistLicenseCoversHomeUsage = ObdaRo.JSON.GetBoolOrDefault(json, "TherapistLicenseCoversHomeUsage", therapistLicenseCoversHomeUsage);

        HomeUserPurchasePromt = ObdaRo.JSON.GetEnumVal<HomeUserPurchasePromt>(json, "HomeUserPurchasePromt", global::HomeUserPurchasePromt.Standard);

        if (json.Keys.Contains("LastTrainingSessionCoveredByTherapist"))
        {
            LastTrainingSessionCoveredByTherapist = ObdaRo.JSON.GetDateTime(json, "LastTrainingSessionCoveredByTherapist");
        }

        // Defaults to false rather than keeping the current value.
        HasAutoRenewingSubscription = ObdaRo.JSON.GetBoolOrDefault(json, "HasAutoRenewingSubscription", false);

        LoggedInViaSelfTraining = _LoggedInViaSelfTraining;

        patient = pat;
        // Cleared last, so a freshly loaded user reports no unsaved changes of its own.
        dataSetChanged = false;
    }

    /// <summary>
    /// Also reports unsaved changes in the attached patient.
    /// </summary>
    public bool GetDataSetChanged() { return dataSetChanged || (patient != null && patient.GetDataSetChanged()); }
    /// <summary>
    /// Clears only this object's flag; the patient's flag is untouched.
    /// </summary>
    public void SetSaved() { dataSetChanged = false; }

    /// <summary>
    /// A non-HA_User argument becomes null through the as-cast, and the method returns false.
    /// </summary>
    public override bool Equals(object obj) { return Equals(obj as HA_User); }

    public override int GetHashCode()
    {
        return this.userID.GetHashCode();
    }

    /// <summary>
    /// Returns false at the first differing field in the listed order, and true only if
    /// maxPatientCount also matches.
    /// </summary>
    public bool Equals(HA_User other)
    {
        Debug.LogError("TODO SS HA_User Equals was called");
        if (null == other) { return false; }
        if (this.userCode != other.userCode) { return false; }
        if (this.userEmail != other.userEmail) { return false; }
        if (this.userFacility != other.userFacility) { return false; }
        if (this.userPhone != other.userPhone) { return false; }
        if (this.userPassword != other.userPassword) { return false; }
        if (morePatientsLicensePurchaseNeededUntil != other.morePatientsLicensePurchaseNeededUntil) { return false; }
        if (this.userEmailConfirmDate != other.userEmailConfirmDate) { return false; }
        if (this.lastTreatedPatientUserID != other.lastTreatedPatientUserID) { return false; }
        if (this.userStreet != other.userStreet) { return false; }
        if (this.userZIP != other.userZIP) { return false; }
        if (this.HasAutoRenewingSubscription != other.HasAutoRenewingSubscription) { return false; }
        if (this.userCity != other.userCity) { return false; }
        if (this.userCountry != other.userCountry) { return false; }
        if (this.userVATID != other.userVATID) { return false; }
        if (this.userHasAcceptedTermsOfService != other.userHasAcceptedTermsOfService) { return false; }
        if (this.CreateDeviceUniqueIdentifier != other.CreateDeviceUniqueIdentifier) { return false; }
        if (this.CreateRuntimePlatform != other.CreateRuntimePlatform) { return false; }
        if (this.therapistLogoImageID != other.therapistLogoImageID) { return false; }
        if (this.therapistLogoWidthPercent != other.therapistLogoWidthPercent) { return false; }
        if (this.UserHasHadSubscriptionsBefore != other.UserHasHadSubscriptionsBefore) { return false; }
        
        return this.maxPatientCount == other.maxPatientCount;
    }
}
