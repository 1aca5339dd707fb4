/*
 * Keeps one persistent Unity object that holds the login state, the logged-in and chosen users,
 * and the chosen patient's training and screening results, and it drives the server coroutines
 * that load and save them. Awake makes it a singleton that survives scene loads and creates empty
 * user and patient containers before any load or save can use them. SaveLoggedinUser and
 * SaveChoosenUser call the server only when the user's data set has changed, and they mark the
 * user saved on success. CheckChoosenPatForResults fills the summaries, LoadAllResults fills the
 * per-module session lists in blocks, and GetResultsMixed merges those lists. Login and display
 * settings are read and written under HaPlayerPrefs keys.
 */
using UnityEngine;
using ObdaRo;
using System.Collections;
using System.Collections.Generic;
using System;

public class UserDataSaver : MonoBehaviour
{

    /// <summary>
    /// Set by the first instance in Awake. It stays null until then, so callers that run earlier
    /// get null.
    /// </summary>
    public static UserDataSaver instance
    {
        get
        {
            return _instance;
        }
    }
    private static UserDataSaver _instance;

    /// <summary>
    /// Module whose recommendation UseScreeningRecommendation looks up. It stays Unknown until
    /// something assigns it.
    /// </summary>
    public GlobalConst.HA_TrainModule currentTrainModule = GlobalConst.HA_TrainModule.Unknown;

    public HA_User_Container hA_User_Collection;
    public HA_Patient_Container hA_Patient_Collection;

    public HA_User loggedinUser;
    public HA_User choosenUser;
    public bool startTrainingWithScreeningParams = false;
    public ObdaRo.General.PredictGamePointsResult[] trainingResultsSummary;
    /// <summary>
    /// Keyed by module. CheckChoosenPatForResults resets it to null, and UseScreeningRecommendation
    /// treats null or a missing key as having no recommendation.
    /// </summary>
    public Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation> trainRecommendations;
    public Session_Result_Overview lastSessionResult;
    public VISC_AllSessionsOverview screeningResultsSummary;


    [HideInInspector] public string sceneToShowAfterThemeChoice = "ModuleChoiceScene";
    [HideInInspector] public DateTime themeChoiceCloseTime = DateTime.MinValue;

    /// <summary>
    /// Key names under which HaPlayerPrefs stores values. Renaming one makes values saved under the
    /// old name unreachable.
    /// </summary>
    const string PREF_REMEMBER_ME = "RememberMePref";
    const string PREF_EMAIL = "EmailPref";
    const string PREF_LOGIN_TOKEN = "LoginTokenPref";
    const string PREF_PROFESSIONALVERSION = "ProfVerPref";
    /// <summary>
    /// Prefix only. The module name is appended per module in SetShowResultKind and
    /// GetShowResultKind, so module ATFO gives the key SHOW_RESULT_KIND_PREFATFO.
    /// </summary>
    private const string SHOW_RESULT_KIND_PREF = "SHOW_RESULT_KIND_PREF";

    // Smooth Workflow
    private bool doAutoLogin = true;

    // Listen für die Resultate nach Trainingsmodul
    private List<Session_Result_Overview>[] listSessionResults = new List<Session_Result_Overview>[(int)GlobalConst.HA_TrainModule.Unknown];
    // Anzahl der aufzurufenden Resultate nach Trainingsmodul
    private int[] numSessionsOnServer = new int[(int)GlobalConst.HA_TrainModule.Unknown];
    // Anzahl der in der Server-Abfrage vorhandenen Resultate nach Trainingsmodul
    private int[] numRemainingSessionsOnServer = new int[(int)GlobalConst.HA_TrainModule.Unknown];

    // Toggles zur Bearbeitung der Fake-Data
    public bool useFakeResults = false;

    /// <summary>
    /// Built once in Awake by MakeFakeResults. LoadResults reads it in place of the server when
    /// useFakeResults is set.
    /// </summary>
    private List<Session_Result_Overview> fakeResults;

    /// <summary>
    /// Both are -1 from the start of CheckChoosenPatForResults until its first server answer.
    /// AtleastOneHighscore hands them out as they are.
    /// </summary>
    private int highscoreSessionDurationThreshold;
    private int highscoreNumSessionThreshold;

    /// <summary>
    /// Returns the latest LastTraining across all non-null module summaries. It returns
    /// DateTime.MinValue when there is no summary at all or no entry is later than that.
    /// </summary>
    public DateTime GetLastTrainingTime()
    {
        DateTime lastTraining = DateTime.MinValue;
        if (trainingResultsSummary != null)
        {
            // Muss nicht den aktuellsten allerersten Blick zurückgeben (bspw. es kommt ein Level zwischen)
            foreach (ObdaRo.General.PredictGamePointsResult predictGamePointsResult in trainingResultsSummary)
            {
                // Null entries are skipped, because not every module has a summary.
                if ((predictGamePointsResult != null) && (lastTraining < predictGamePointsResult.LastTraining))
                {
                    lastTraining = predictGamePointsResult.LastTraining;
                }
            }
        }
        return lastTraining;
    }

    /// <summary>
    /// True when the current module's MaxScreeningDate is later than the end of the last session
    /// result. With no last session the comparison is against DateTime.MinValue, so any real
    /// screening date makes it true.
    /// </summary>
    public bool UseScreeningRecommendation()
    {
        DateTime lastTraining = DateTime.MinValue;
        if (lastSessionResult != null)
        {
            lastTraining = lastSessionResult.EndDT;
        }
        // Reads through the static instance, which is this object once the singleton is set. A
        // missing dictionary or module gives false before any date is compared.
        if (instance.trainRecommendations == null || !instance.trainRecommendations.ContainsKey(currentTrainModule))
        {
            return false;
        }
        return instance.trainRecommendations[currentTrainModule].MaxScreeningDate > lastTraining;
    }

    /// <summary>
    /// Takes the EndDT of the last entry in each screening's session list and keeps the latest.
    /// Each list must be non-empty, and its last entry is taken as that screening's newest session.
    /// </summary>
    public DateTime GetLastScreeningTime()
    {
        DateTime lastScreening = DateTime.MinValue;
        if (screeningResultsSummary != null)
        {
            foreach (KeyValuePair<VISCConst.VISCScreenings, List<VISC_SessionOverview>> screening in screeningResultsSummary)
            {
                List<VISC_SessionOverview> sessions = screening.Value;
                DateTime newScreening = sessions[sessions.Count-1].EndDT;
                // Muss nicht den aktuellsten allerersten Blick zurückgeben (bspw. es kommt ein Level zwischen)
                if (lastScreening < newScreening)
                {
                    lastScreening = newScreening;
                }
            }
        }
        return lastScreening;
    }

    /// <summary>
    /// False both when no screening overview has been loaded yet and when the loaded one is empty.
    /// </summary>
    public bool HasScreeningResult()
    {
        return screeningResultsSummary != null && screeningResultsSummary.Count > 0;
    }

    #region Unity_Functions
    /// <summary>
    /// MakeSingleton runs first. Unity defers Destroy, so on a duplicate object the lines below
    /// still run, but only on that duplicate's own fields.
    /// </summary>
    void Awake()
    {
        MakeSingleton();
        MakeFakeResults();
        // Set member
        loggedinUser = null;
        // The containers are created here, so LoadUserDataFromLastTime and the save methods depend
        // on Awake having run.
        hA_User_Collection = new HA_User_Container();
        hA_Patient_Collection = new HA_Patient_Container();
    }

    void MakeSingleton()
    {
        // A second copy, such as one from reloading a scene that contains this object, destroys
        // its own GameObject and leaves _instance and its data untouched.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        // Keeps the first instance, with its users and results, alive across scene changes.
        DontDestroyOnLoad(gameObject);
    }
    #endregion

    #region Public_functions

    /// <summary>
    /// Load user and patient data associated to login token.
    /// It will be loaded when a valid login token exist, otherwise there's no need to load initial data.
    /// The user and patient data will be loaded via HTTP webrequest and will add/change global variables hA_User_Collection and hA_Patient_Collection.
    /// When there's no user data in last session, the function will return immiediatly.
    /// </summary>
    /// <param name="successCallback"></param>
    /// <param name="errCallback"></param>
    /// <returns></returns>
    public IEnumerator LoadUserDataFromLastTime(Action<ReadUserSuccessResult> successCallback, Action errCallback)
    {
        // A null or empty stored token ends the coroutine at once, and neither callback is called.
        string loginTokenFromLastTime = MemorizedLoginToken;
        if (string.IsNullOrEmpty(loginTokenFromLastTime))
        {
            Debug.Log("No initial users to load.");
            yield break;
        }

        // The loading panel is shown before the request and hidden inside the success handler
        // below.
        SceneFader.instance.ShowLoadingPanel(0f);
        yield return ObdaRo.General.ReadUserByLoginToken(loginTokenFromLastTime, (ReadUserSuccessResult readUserRes) =>
        {  
            SceneFader.instance.HideLoadingPanel();
            // Persist result
            ObdaRo.General.UseLoginDataFromLastTime(loginTokenFromLastTime);
            hA_User_Collection.AddOrReplaceByID(readUserRes.user);
            hA_Patient_Collection.AddOrReplaceByID(readUserRes.pat);
            Debug.Log("Loaded initial user.");
            // The caller gets the full server result after both containers have been updated.
            successCallback(readUserRes);
        },
        errCallback);
    }

    /// <summary>
    /// Saves the logged in user
    /// </summary>
    /// <param name="doneCallback"></param>
    /// <param name="emailAlreadyInUseCallback"></param>
    public void SaveLoggedinUser(Action<SaveUserSuccessResult> doneCallback = null, Action emailAlreadyInUseCallback = null)
    {
        // Only a logged-in user with changed data is sent. Otherwise doneCallback gets null, so
        // callers must accept a null result.
        if (loggedinUser != null && loggedinUser.GetDataSetChanged())
        {
            // Always null here: saving one's own data passes no therapist for subscription
            // details, while SaveChoosenUser may pass one.
            HA_User therapistThatUpdatesSubscriptionDetailsOfPatient = null;
            SceneFader.instance.ShowLoadingPanel(0f);
            StartCoroutine (ObdaRo.General.SaveUser(loggedinUser, therapistThatUpdatesSubscriptionDetailsOfPatient, this, (SaveUserSuccessResult saveResult) =>
            {
                SceneFader.instance.HideLoadingPanel();
                // A new user has an unset ID until the server assigns one. An ID that is already
                // set is kept.
                if (loggedinUser.userID.IsUnset())
                {
                    loggedinUser.SetUserID(saveResult.userID);
                }
                // Clears the changed flag, so another call does nothing until the data changes
                // again.
                loggedinUser.SetSaved();
                Debug.Log("Saved User/Pat [" + loggedinUser.userID + "]");
                if (doneCallback != null)
                {
                    doneCallback (saveResult);
                }
            }, 
            () => { // emailAlreadyInUseCallback 
                // When the email is already in use, the panel is hidden and the user is not marked
                // saved, so a later call sends the data again.
                SceneFader.instance.HideLoadingPanel();
                if (emailAlreadyInUseCallback != null) 
                    emailAlreadyInUseCallback();
            }));
        }
        else
        {
            if (doneCallback != null)
            {
                // A null result tells the caller that nothing was sent.
                doneCallback(null);
            }
        }
    }

    /// <summary>
    /// Determines whether the current patient needs saving to the cloud.
    /// </summary>
    /// <returns><c>true</c> if the patient needs saving; otherwise, <c>false</c>.</returns>
    public bool ChoosenUserNeedsSaving() {
        // A chosen user with unchanged data, or no chosen user at all, needs no saving.
        return choosenUser != null && choosenUser.GetDataSetChanged();
    }

    /// <summary>
    /// Saves the current patient object to the cloud.
    /// </summary>
    /// <param name="doneCallback">Callback.</param>
    /// <param name="emailAlreadyInUseCallback">Callback.</param>
    public void SaveChoosenUser(Action<SaveUserSuccessResult> doneCallback = null, Action emailAlreadyInUseCallback = null, Action noSaveNeededCallback = null, bool doShowLoadingPanel = true)
    {
        if (ChoosenUserNeedsSaving())
        {
            // With a therapist logged in, that therapist is passed along as the one updating the
            // patient's subscription details. A patient login passes null.
            HA_User therapistThatUpdatesSubscriptionDetailsOfPatient = UserIsTherapist ? instance.loggedinUser : null;
            if (doShowLoadingPanel)
            {
                // Callers can suppress the loading panel, for example for a background save.
                SceneFader.instance.ShowLoadingPanel(0f);
            }
            StartCoroutine (ObdaRo.General.SaveUser(choosenUser, therapistThatUpdatesSubscriptionDetailsOfPatient, this, (SaveUserSuccessResult saveResult) =>
            {
                SceneFader.instance.HideLoadingPanel();
                // Unlike SaveLoggedinUser, the ID is always overwritten with the server's. An
                // attached patient also takes the returned patient ID and is marked saved.
                choosenUser.SetUserID(saveResult.userID);
                if(choosenUser.patient != null)
                {
                    choosenUser.patient.SetPatientID(saveResult.patientID);
                    choosenUser.patient.SetSaved();
                }
                // Marking saved after the patient makes ChoosenUserNeedsSaving return false until
                // the data changes again.
                choosenUser.SetSaved();
                Debug.Log("Saved User/Pat [" + choosenUser.userID + "]");
                if (doneCallback != null)
                {
                    doneCallback (saveResult);
                }
            }, 
            () => { // emailAlreadyInUseCallback 
                // On the email conflict, the panel is hidden only if it was shown, and the chosen
                // user stays unsaved.
                if (doShowLoadingPanel)
                {
                    SceneFader.instance.HideLoadingPanel();
                }
                if (emailAlreadyInUseCallback != null) 
                    emailAlreadyInUseCallback();
            }));
        }
        else
        {
            // When nothing changed, no request is made. Only noSaveNeededCallback runs;
            // doneCallback does not.
            if (noSaveNeededCallback != null)
            {
                noSaveNeededCallback();
            }
        }
    }

    #endregion

    #region global_settings
    // Global settings
    public bool ProfessionalVersion
    {
        // Reads true while the key has never been set. VersionKindIsKnown tells an unset key apart
        // from a stored true.
        get { return HaPlayerPrefs.GetBoolDefaultToTrue(PREF_PROFESSIONALVERSION); }
        set { HaPlayerPrefs.SetBool(PREF_PROFESSIONALVERSION, value); }
    }

    public bool UserIsTherapist
    {
        // Any user kind other than patient counts as a therapist, so this is false only with no
        // login or a patient login.
        get { return loggedinUser != null && loggedinUser.userKind != HA_UserKind.ukPatient; }
    }

    /// <summary>
    /// Returns true when a therapist with a patient that is allowed to start all difficulties
    /// </summary>
    /// <value><c>true</c> if therapist can start all difficulties; otherwise, <c>false</c>.</value>
    public bool TherapistCanStartAllDifficulties
    {
        // choosenUser must be set whenever a therapist is logged in, because choosenUser.patient
        // is read right after UserIsTherapist.
        get { return UserIsTherapist && choosenUser.patient != null && choosenUser.patient.CanStartAllDifficulties; }
    }

    public bool VersionKindIsKnown
    {
        get { return HaPlayerPrefs.HasKey(PREF_PROFESSIONALVERSION); }
    }

    public bool DoAutoLogin
    {
        // Returns true only on the first read in the life of this object and false afterwards, so
        // reading it uses up the auto-login.
        get
        {
            if (doAutoLogin)
            {
                doAutoLogin = false;
                return true;
            }
            return false;
        }
    }

    // Login
    public bool MemorizeLogin
    {
        // Reads false while the key has never been set.
        get { return HaPlayerPrefs.GetBoolDefaultToFalse(PREF_REMEMBER_ME); }
        set { HaPlayerPrefs.SetBool(PREF_REMEMBER_ME, value); }
    }
    public string MemorizedEmail
    {
        get { return HaPlayerPrefs.GetString(PREF_EMAIL); }
        set
        {
            // Null is treated as empty. The value is trimmed and lowercased, the same treatment
            // FindUserByEmail gives its argument, and an empty result deletes the key instead of
            // storing it.
            if (value == null)
                value = "";

            value = value.Trim().ToLower();

            if (string.IsNullOrEmpty(value))
            {
                HaPlayerPrefs.DeleteKey(PREF_EMAIL);
                return;
            }
            HaPlayerPrefs.SetString(PREF_EMAIL, value);
        }
    }
    public string MemorizedLoginToken
    {
        get { return HaPlayerPrefs.GetString(PREF_LOGIN_TOKEN); }
        set
        {
            // Null or empty deletes the key. Anything else is stored trimmed, so a token of only
            // spaces is stored as an empty string.
            if (string.IsNullOrEmpty(value))
            {
                HaPlayerPrefs.DeleteKey(PREF_LOGIN_TOKEN);
                return;
            }
            HaPlayerPrefs.SetString(PREF_LOGIN_TOKEN, value.Trim());
        }
    }

    /// <summary>
    /// The server's session total for the module, as last reported to LoadResults. It is zero
    /// before any load.
    /// </summary>
    public int NumSessionsOnServer(GlobalConst.HA_TrainModule module)
    {
        return numSessionsOnServer[(int)module];
    }

    /// <summary>
    /// Diese Funktion holt zwischen 1 und numSessions des Trainingmoduls vom skipSessions Datensatz in Vergangenheit
    /// </summary>
    /// <param name="whichModule">Trainingsmodul für Abfrage</param>
    /// <param name="numSessions">Anzahl der zurückzugebenden Sessions</param>
    /// <param name="skipSessions">Anzahl der zu überspringenden Datensätze in absteigender Reihenfolge nach Datum</param>
    /// <returns>Nichts</returns>
    private IEnumerator LoadResults(GlobalConst.HA_TrainModule whichModule, int numSessions, int skipSessions)
    {
        // In fake mode every fake result of the module is appended, whatever numSessions and
        // skipSessions say. The total is then set to the list size, so LoadAllResults sees nothing
        // left after one call.
        if (useFakeResults)
        {
            foreach (Session_Result_Overview fakeResult in fakeResults)
            {
                if (fakeResult.TrainModule == whichModule)
                {
                    listSessionResults[(int)whichModule].Add(fakeResult);
                }
            }
            numSessionsOnServer[(int)whichModule] = listSessionResults[(int)whichModule].Count;
            yield return null;
        } 
        else
        {
            // The callback overwrites the server total and appends the block. The module's list
            // must already exist, and LoadAllResults creates it before the first call.
            Action<int, List<Session_Result_Overview>> myCallback = delegate(int numOnServer, List<Session_Result_Overview> sessionList)
            {
                numSessionsOnServer[(int)whichModule] = numOnServer;
                listSessionResults[(int)whichModule].AddRange(sessionList);
            };
            switch (whichModule)
            {
                case GlobalConst.HA_TrainModule.ATFO:
                    // Each case waits for that module's request. Most modules pass 0 as the fifth
                    // argument.
                    yield return ObdaRo.ATFO.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.EYEW:
                    yield return ObdaRo.EYEW.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.SMEM:
                    // SMEM and CMEM share one request and differ only in the game mode.
                    yield return ObdaRo.SMEM_CMEM.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, SMEM_GameMode.gmStandard, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.CMEM:
                    yield return ObdaRo.SMEM_CMEM.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, SMEM_GameMode.gmClassic, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.VISE:
                    yield return ObdaRo.VISE.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.ALER:
                    yield return ObdaRo.ALER.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.MEMO:
                    yield return ObdaRo.MEMO.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.TIME:
                    yield return ObdaRo.TIME.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.APH0:
                case GlobalConst.HA_TrainModule.APH1:
                case GlobalConst.HA_TrainModule.APH2:
                case GlobalConst.HA_TrainModule.APH3:
                    // All four APH modules share one request, which takes no extra argument.
                    yield return ObdaRo.APHA.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.LERN:
                    // LERN makes no request, so the callback never runs and the module's total and
                    // list stay as they were.
                    yield return null;
                    break;
				case GlobalConst.HA_TrainModule.VIME:
					yield return ObdaRo.VIME.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
					break;
				case GlobalConst.HA_TrainModule.VIPL:
                    yield return ObdaRo.VIPL.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.VIAT:
                    yield return ObdaRo.VIAT.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.VISP:
                    yield return ObdaRo.VISP.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                case GlobalConst.HA_TrainModule.VISA:
                    yield return ObdaRo.VISA.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, myCallback);
                    break;
                default:
                    // A module without a case here throws. LoadAllResults does not call this for
                    // screening modules.
                    throw new NotImplementedException("No handler implemented for " + whichModule.ToString());
            }
        } 
    }

    /// <summary>
    /// Diese Funktion gibt alle auf dem Server vorhandenen anzuzeigenden Datensätze zu allen Trainingsmodulen mit Fortschrittsbalken zurück.
    /// Diese Funktion ruft die Daten je Trainungsmodul in Blöcken mit Fortschrittsbalken auf.
    /// </summary>
    /// <param name="numSessionsPerStep">Anzahl der aufzurufenden Datensätze je Trainingsmodul je Aufruf</param>
    /// <returns>Nichts</returns>
    public IEnumerator LoadAllResults(int numSessionsPerStep, Action FristPartIsFinished, Action AllDataAreFinished)
    {
        // The first pass fetches one block per non-screening module from offset 0, then
        // FristPartIsFinished runs. Later passes fetch the next block for each module with
        // sessions left, using the current list size as the offset. For example, with 25 sessions
        // on the server and blocks of 10, the list holds 10, then 20, then 25, and the loop ends.
        bool continueDownload = false;
        
        // Sessions vom Server holen mit Live-Update nach der Queue
        for (int module = 0; module < (int)GlobalConst.HA_TrainModule.Unknown; module++)
        {
            GlobalConst.HA_TrainModule whichModule = (GlobalConst.HA_TrainModule)module;

            // No need to call webserver for screening modules, we already have the values
            if (GlobalConst.IsScreeningModule(whichModule))
            {
                // Screening modules get no new list here, so their listSessionResults entry keeps
                // whatever it held before. GetResultsMixed skips them.
                numRemainingSessionsOnServer[module] = 0;
            }
            else
            {
                // A fresh list on every call, so a repeated LoadAllResults does not append to old
                // results.
                listSessionResults[module] = new List<Session_Result_Overview>();

                yield return LoadResults(whichModule, numSessionsPerStep, 0);

                // Sessions left are the server total minus those already held. Any module with
                // sessions left schedules another pass.
                numRemainingSessionsOnServer[module] = numSessionsOnServer[module] - listSessionResults[module].Count;
                if (numRemainingSessionsOnServer[module] > 0)
                {
                    continueDownload = true;
                }
            }
        }

        // Alle werden mit einem Update-Aufruf geupdated.
        FristPartIsFinished();

        // Wenn es noch mehr Sessions gibt, dann werden sie gezogen.
        while (continueDownload)
        {
            // Cleared at the start of each pass, so the loop ends after a pass in which no module
            // has sessions left.
            continueDownload = false;

            for (int module = 0; module < (int)GlobalConst.HA_TrainModule.Unknown; module++)
            {
                if (numRemainingSessionsOnServer[module] > 0)
                {
                    GlobalConst.HA_TrainModule whichModule = (GlobalConst.HA_TrainModule)module;

                    // The list size is passed as the skip count, so each block continues where the
                    // previous one stopped.
                    yield return LoadResults(whichModule, numSessionsPerStep, listSessionResults[module].Count);

                    numRemainingSessionsOnServer[module] = numSessionsOnServer[module] - listSessionResults[module].Count;
                    if (numRemainingSessionsOnServer[module] > 0)
                    {
                        continueDownload = true;
                    }
                }
            }
        }

        // Runs only after every module's remaining count has reached zero or below.
        AllDataAreFinished();
    }

    public void SetShowResultKind(GlobalConst.HA_TrainModule module, bool toValue)
    {
        // One key per module, so each module's visibility is stored on its own.
        HaPlayerPrefs.SetBool(SHOW_RESULT_KIND_PREF + module.ToString(), toValue);
    }

    public bool GetShowResultKind(GlobalConst.HA_TrainModule module)
    {
        // Defaults to true, so a module's results are shown until they are turned off.
        return HaPlayerPrefs.GetBoolDefaultToTrue(SHOW_RESULT_KIND_PREF+module.ToString());
    }

    public List<Session_Result_Overview> GetResultsMixed()
    {
        // Alle Trainingsmodule zusammenkratzen
        List<Session_Result_Overview> sessionsMixed = new List<Session_Result_Overview>();
        // This loop relies on ATFO being the first enum value and on the values running without
        // gaps up to Unknown.
        for(GlobalConst.HA_TrainModule module = GlobalConst.HA_TrainModule.ATFO; module < GlobalConst.HA_TrainModule.Unknown; ++module)
        {
            // Each shown non-screening module must already have a list, which LoadAllResults
            // creates.
            if(!GlobalConst.IsScreeningModule(module) && GetShowResultKind(module))
            {
                sessionsMixed.AddRange(listSessionResults[(int)module]);
            }
        }
        // Zeit messen
        DateTime before = DateTime.Now;
        // Sortieren
        sessionsMixed.Sort(
            delegate (Session_Result_Overview x, Session_Result_Overview y)
            {
                // Aufsteigende Reihenfolge Alt - Jung
                return x.StartDT.CompareTo(y.StartDT);
            }
        );
        // Zeit messen
        Debug.Log(String.Format("Dataset of {0} elements sorted in {1}ms", sessionsMixed.Count, Convert.ToInt32(DateTime.Now.Subtract(before).TotalMilliseconds)));
        // Sorted oldest first by StartDT. List.Sort is not stable, so sessions with equal StartDT
        // can come back in any order.
        return sessionsMixed;
    }

    #endregion global_settings

    #region fakedata
    private void MakeFakeResults()
    {
        // Fake sessions cover the 90 days before today, at zero to two sessions per day.
        int numDays = 90;
        DateTime tmp, firstDay;

        tmp = DateTime.Now;
        tmp = tmp.AddDays(-numDays);
        // Starts at midnight 90 days ago. firstDay moves forward one day at the end of each outer
        // pass.
        firstDay = tmp.Date;

        fakeResults = new List<Session_Result_Overview>();

        for (int dayCounter = 0; dayCounter < numDays; dayCounter++)
        {
            // Randbedingungen
            int numDayResults = UnityEngine.Random.Range(0, 3);
            // numDayResults is 0, 1 or 2, because Random.Range with ints excludes its upper bound.
            for (int resultCounter = 0; resultCounter < numDayResults; resultCounter++)
            {
                Session_Result_Overview_Fake fakeResult = new Session_Result_Overview_Fake();

                // first result at 10am, second results after 15pm.
                if (resultCounter == 0)
                {
                    // The first session of a day starts at 10:00 and the second at 15:00. Each
                    // lasts a random 10 to 30 minutes.
                    fakeResult.startDT = firstDay.AddHours(10);
                }
                else
                {
                    fakeResult.startDT = firstDay.AddHours(15);
                }
                fakeResult.endDT = fakeResult.startDT.AddMinutes(UnityEngine.Random.Range(10f, 30f));

                // Exclude Lern module
                do
                {
                    // The int Range excludes Unknown and LERN is drawn again, so every enum
                    // module except LERN can come up, including screening ones.
                    fakeResult.trainModule = (GlobalConst.HA_TrainModule)UnityEngine.Random.Range(0, (int)GlobalConst.HA_TrainModule.Unknown);
                } while (fakeResult.trainModule == GlobalConst.HA_TrainModule.LERN);

                // max level allowed
                int maxLevel;
                switch (fakeResult.trainModule)
                {
                    case GlobalConst.HA_TrainModule.ATFO:
                        // Points and percent grow with the day index. For ATFO on day 10, that
                        // gives (45+10)*50 = 2750 points and (90+10)/2 = 50 percent.
                        fakeResult.gamePoints = ((45 + dayCounter) * 50);
                        fakeResult.correctPercent = (90.0f + dayCounter) / 2;
                        maxLevel = 32;
                        break;
                    case GlobalConst.HA_TrainModule.EYEW:
                        fakeResult.gamePoints = ((45 + dayCounter) * 47);
                        fakeResult.correctPercent = (85.0f + dayCounter) / 2;
                        maxLevel = 3;
                        break;
                    case GlobalConst.HA_TrainModule.CMEM:
                        fakeResult.gamePoints = ((45 + dayCounter) * 44);
                        fakeResult.correctPercent = (80.0f + dayCounter) / 2;
                        maxLevel = 32;
                        break;
                    case GlobalConst.HA_TrainModule.VISE:
                        fakeResult.gamePoints = ((45 + dayCounter) * 41);
                        fakeResult.correctPercent = (75.0f + dayCounter) / 2;
                        maxLevel = 40;
                        break;
                    case GlobalConst.HA_TrainModule.SMEM:
                    case GlobalConst.HA_TrainModule.ALER:
                        fakeResult.gamePoints = ((45 + dayCounter) * 38);
                        fakeResult.correctPercent = (70.0f + dayCounter) / 2;
                        maxLevel = 32;
                        break;
                    case GlobalConst.HA_TrainModule.MEMO:
                        fakeResult.gamePoints = ((45 + dayCounter) * 35);
                        fakeResult.correctPercent = (65.0f + dayCounter) / 2;
                        maxLevel = 1;
                        break;
                    case GlobalConst.HA_TrainModule.APH0:
                    case GlobalConst.HA_TrainModule.APH1:
                    case GlobalConst.HA_TrainModule.APH2:
                    case GlobalConst.HA_TrainModule.APH3:
                        fakeResult.gamePoints = ((45 + dayCounter) * 32);
                        fakeResult.correctPercent = (60.0f + dayCounter) / 2;
                        // Each APH module looks up its level count by its offset from APH0.
                        maxLevel = APHAConst.NumResultLevels((int)fakeResult.trainModule-(int)(GlobalConst.HA_TrainModule.APH0));
                        break;
                    case GlobalConst.HA_TrainModule.TIME:
                        fakeResult.gamePoints = ((45 + dayCounter) * 29);
                        fakeResult.correctPercent = (55.0f + dayCounter) / 2;
                        maxLevel = TIMEConst.NUM_RESULT_LEVELS;
                        break;
                    case GlobalConst.HA_TrainModule.VISC:
                        fakeResult.gamePoints = ((45 + dayCounter) * 29);
                        fakeResult.correctPercent = (55.0f + dayCounter) / 2;
                        maxLevel = VISCConst.NUM_SCREENINGS;
                        break;
					case GlobalConst.HA_TrainModule.VIME:
						fakeResult.gamePoints = ((45 + dayCounter) * 29);
						fakeResult.correctPercent = (55.0f + dayCounter) / 2;
						maxLevel = 24;
						break;
					case GlobalConst.HA_TrainModule.VIPL:
                        fakeResult.gamePoints = ((45 + dayCounter) * 29);
                        fakeResult.correctPercent = (55.0f + dayCounter) / 2;
                        maxLevel = 14;
                        break;
                    case GlobalConst.HA_TrainModule.VIAT:
                        fakeResult.gamePoints = ((45 + dayCounter) * 29);
                        fakeResult.correctPercent = (55.0f + dayCounter) / 2;
                        maxLevel = 14;
                        break;
                    case GlobalConst.HA_TrainModule.VISA:
                        fakeResult.gamePoints = ((45 + dayCounter) * 29);
                        fakeResult.correctPercent = (55.0f + dayCounter) / 2;
                        maxLevel = 16;
                        break;
                    case GlobalConst.HA_TrainModule.VISP:
                        fakeResult.gamePoints = ((45 + dayCounter) * 29);
                        fakeResult.correctPercent = (55.0f + dayCounter) / 2;
                        maxLevel = 8;
                        break;
                    default:
                        // The module draw above can yield any module except LERN, so any module
                        // missing from this switch throws during Awake.
                        throw new NotImplementedException("No handler implemented for " + fakeResult.trainModule.ToString());
                }
                // Random deviation for more realistic data
                fakeResult.gamePoints += UnityEngine.Random.Range(0, fakeResult.gamePoints / 5);
                // Adds up to a tenth of the percent, so 50 percent can become up to 55.
                fakeResult.correctPercent += UnityEngine.Random.Range(0, fakeResult.correctPercent / 10);
                // Scales the level cap linearly over the days. For ATFO with cap 32 on day 10,
                // round(32*11/90) = round(3.91) = 4. The level is then drawn from round(3.2) = 3
                // up to but excluding 4, so it is 3.
                maxLevel = Mathf.RoundToInt((float)(maxLevel * (dayCounter + 1)) / (float)numDays);
                fakeResult.level = UnityEngine.Random.Range(Mathf.RoundToInt(maxLevel * 0.8f), maxLevel);

                // Wrapped in Session_Result_Overview, the type that LoadResults adds to the
                // per-module lists.
                fakeResults.Add(new Session_Result_Overview(fakeResult));
            }
            firstDay = firstDay.AddDays(1);
        }

    }

    #endregion fakedata

    /// <summary>
    /// Loads the training and screening results of the choosen patient
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void CheckChoosenPatForResults(Action callback)
    {
        // Init values
        trainRecommendations = null;
        // Reset before the request, so a previous patient's thresholds are not handed out while it
        // runs.
        highscoreSessionDurationThreshold = -1;
        highscoreNumSessionThreshold = -1;
        // The two requests run one after the other: game point predictions first, then the
        // screening overview. callback runs only after the second one answers.
        StartCoroutine (ObdaRo.General.PredictGamePointsForPatient(choosenUser.patient, (resultInfo, sessionDurationThreshold, numSessionThreshold) =>
        {
            trainingResultsSummary = resultInfo;
            highscoreSessionDurationThreshold = sessionDurationThreshold;
            highscoreNumSessionThreshold = numSessionThreshold;
            StartCoroutine(ObdaRo.VISC.GetSessionsOverview(choosenUser.patient, (screeningResults) =>
            {
                screeningResultsSummary = screeningResults;
                callback();
            }));
        }));
    } 

    /// <summary>
    /// Gibt die Information zurück, ob überhaupt mindestens eine Session für einen Patienten vorliegt
    /// </summary>
    /// <returns></returns>
    public bool AtleastOneResult()
    {
        // Screening sessions are checked first. Training summaries count only if some module entry
        // has NumSessions above zero.
        if (trainingResultsSummary == null && screeningResultsSummary == null)
        {
            return false;
        }
        if (screeningResultsSummary != null && screeningResultsSummary.HasAtLeastOneSession)
        {
            return true;
        }
        if (trainingResultsSummary == null)
        {
            return false;
        }
        // The summary array is indexed by module number, so it needs one entry for each module up
        // to Unknown.
        for (int module = 0; module < (int)GlobalConst.HA_TrainModule.Unknown; module++)
        {
            if ((trainingResultsSummary[module] != null) && (trainingResultsSummary[module].NumSessions>0))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gibt die Information zurück, ob überhaupt mindestens ein Highscore für einen Patienten vorliegt
    /// </summary>
    /// <returns></returns>
    public bool AtleastOneHighscore(out int sessionDurationThreshold, out int numSessionThreshold)
    {
        // The thresholds are copied out even when false is returned. They are -1 until
        // CheckChoosenPatForResults gets its answer.
        sessionDurationThreshold = highscoreSessionDurationThreshold;
        numSessionThreshold = highscoreNumSessionThreshold;
        if (trainingResultsSummary == null)
        {
            return false;
        }

        for (int module = 0; module < (int)GlobalConst.HA_TrainModule.Unknown; module++)
        {
            // A module counts only if its highest points are above zero; an entry with sessions
            // but zero points does not.
            if ((trainingResultsSummary[module] != null) && (trainingResultsSummary[module].HighestGamePointsAchieved > 0))
            {
                return true;
            }
        }
        return false;
    }

    void OnApplicationQuit()
    {
    }

    public IEnumerator GetRecommendations(Action<bool, Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation>, List<VISCConst.VISCScreenings>, List<HemianopsiaSettingRecommendation>> callback)
    {
        // The callback is passed straight to the server call. It receives a flag, the per-module
        // recommendations, screenings and hemianopsia settings; none of these are stored on this
        // object.
        yield return ObdaRo.General.GetTrainingRecommendations(choosenUser.patient, callback);
    }

    /// <summary>
    /// Gibt nach den Regeln zurück, ob im Moment (Home-Therapeutenansicht) auf dem Client das Anzeigen der Subscription-Manager-Country überhaupt wichtig ist
    /// </summary>
    /// <returns></returns>
    public bool ShouldShowHeadAppSubsscriptionManager()
    {
        // True when the logged-in user has no subscription or has this one fixed manager value.
        // loggedinUser must be set.
        HA_User.SubscriptionManager subsManager = HA_User.SubscriptionManager.ZOHO;

        // Beim Login sind beim loggedinUser noch nicht self-signup und Co vorhanden. 
        return (loggedinUser.UserSubscriptionManager == HA_User.SubscriptionManager.NoSubscription || loggedinUser.UserSubscriptionManager == subsManager);
    }

}
