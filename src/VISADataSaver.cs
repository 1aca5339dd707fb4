/*
 * Keeps one patient's training state across scenes in a single persistent component: current
 * level, level availability, game points and the active parameter set. InitializeCurrentValues
 * must finish before CreateAndAppendResult. It downloads continue data only when the chosen
 * patient changed, then lets the last session and any screening recommendation override level and
 * parameters. After each round, SwitchDifficulies_SaveResult adjusts the level from the error
 * rates, adds points, may send an analytics event and starts saving. ForceTrainingSessionRestart
 * and HandleLogout clear the remembered patient so the next initialization reloads everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Analytics;
using ObdaRo;
using static GlobalConst;

public class VISADataSaver : MonoBehaviour
{
    public static VISADataSaver instance;

    HA_VISA_Result_Container aVISA_Result_Collection;

    HA_VISA_Param_Container aVISA_Param_Collection;
    
    public int level;
    public List<VISATask> trainingTask;
    public HA_VISA_Param current_VISA_Param { get; private set; }

    public Sprite[] sigthSprites;
    private string sigthSpritesResname = "VISACityMapSights";
    public VISA_LevelDescription LevelDescription => new VISA_LevelDescription(VISAConst.Levels[level]);

    public VISA_LevelAvailable levelAvailable;

    /// <summary>
    /// Compared with the chosen patient's ID to decide whether to reload;
    /// ForceTrainingSessionRestart resets it to a new HA_DataID.
    /// </summary>
    HA_DataID LastPatientID;

    public bool showGiftPoints;
    public int GiftGamePoints { get; private set; }
    public int GamePoints { get; private set; }
    public DateTime lastTimeOfLevelChange;

    /// <summary>
    /// Runs when the component object is created, before Awake, so the containers and availability
    /// exist even on a duplicate that MakeSingleton then destroys.
    /// </summary>
    public VISADataSaver()
    {
        levelAvailable = new VISA_LevelAvailable();

        aVISA_Result_Collection = new HA_VISA_Result_Container();
        aVISA_Param_Collection = new HA_VISA_Param_Container();
        LastPatientID = new HA_DataID();
    }

    private void Awake()
    {
        MakeSingleton();
    }

    /// <summary>
    /// A second copy destroys its own game object and leaves instance unchanged; the first copy
    /// survives scene loads.
    /// </summary>
    private void MakeSingleton()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Builds the name as prefix, underscore and index, so index 3 gives VISACityMapSights_3.
    /// Returns null when sprites are not loaded or no name matches.
    /// </summary>
    public Sprite GetSightSprite(int idx)
    {
        string spriteName = sigthSpritesResname + "_" + idx;
        return GetSightSprite(spriteName);
    }

    public Sprite GetSightSprite(string spriteName)
    {
        if (sigthSprites != null)
        {
            foreach (var spr in sigthSprites)
            {
                if (spr.name == spriteName)
                    return spr;
            }
        }

        return null;
    }

    /// <summary>
    /// Coroutine. doneCallback runs only after both server requests have been awaited, so level and
    /// parameters are ready from that callback onward.
    /// </summary>
    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        HA_Patient patient = HA_User.GetChoosen.patient;
        HA_DataID currentPatientID = patient.patientID;

        if (LastPatientID != currentPatientID)
        {
            LastPatientID = currentPatientID;

            aVISA_Result_Collection.OnlyKeepResultsForThisPatient(patient);
            aVISA_Result_Collection.ForceTrainingSessionRestart();
            // Default values for new player
            levelAvailable = new VISA_LevelAvailable();
            // -1 marks that no continue data has arrived yet; the checks after the download turn
            // it into 0 if the callback did not run.
            GamePoints = -1;
            level = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;

            current_VISA_Param = null;
            Action<HA_VISA_Param, int, VISA_LevelAvailable> updateEverything =
                (downloadedParam, downloadedGamePoints, downloadedLevelAvailable) =>
                {
                    aVISA_Param_Collection.Add(downloadedParam);
                    current_VISA_Param = downloadedParam;

                    // Server points are divided by 10 using integer division, and anything below 2
                    // becomes 0: 250 gives 25, while 15 gives 1 and then 0. The same value becomes
                    // the gift shown to the player.
                    GamePoints = downloadedGamePoints / 10;
                    if (GamePoints < 2)
                    {
                        GamePoints = 0;
                    }

                    GiftGamePoints = GamePoints;
                    showGiftPoints = GiftGamePoints > 0;

                    levelAvailable = downloadedLevelAvailable;
                };

            yield return ObdaRo.VISA.GetTrainingContinueData(
                HA_User.GetChoosen.patient,
                updateEverything
            );

            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }

            // Without downloaded parameters, falls back to the parameter container's entry for the
            // patient.
            if (current_VISA_Param == null)
            {
                current_VISA_Param = aVISA_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        sigthSprites = Resources.LoadAll<Sprite>("Sprites/VITA/" + sigthSpritesResname);

        yield return VISA.GetSessionsOverview(
            patient,
            1,
            0,
            UserDataSaver.instance.currentTrainModule,
            0,
            (numOnServer, sessionList) =>
            {
                // Only the first returned session is used; its level becomes the current level and
                // is unlocked.
                if ((sessionList != null) && (sessionList.Count > 0))
                {
                    UserDataSaver.instance.lastSessionResult = sessionList[0];
                    // This needs to be done here because there will occure an exception when a session is done before.
                    level = UserDataSaver.instance.lastSessionResult.Level;
                    levelAvailable[level] = true;
                }

                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    TrainingRecommendation recommendation =
                        UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                    // Sorted ascending by screening date, so the last entry is the most recent
                    // reason.
                    recommendation.Reasons.Sort((r1, r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));
                    RecommedationReason lastReason = recommendation.Reasons[recommendation.Reasons.Count - 1];

                    if (lastReason.Param<HA_VISA_Param>() != null)
                    {
                        current_VISA_Param = lastReason.Param<HA_VISA_Param>();
                        aVISA_Param_Collection.Add(current_VISA_Param);
                    }
                    else
                    {
                        Debug.Log("Warning: lastReason.Param<HA_VISA_Param>() is NULL");
                    }

                    // A recommended start level overrides the level taken from the last session
                    // and is unlocked.
                    if (lastReason.StartLevel != null)
                    {
                        level = lastReason.StartLevel[0];
                        levelAvailable[level] = true;
                    }
                }
            }
        );

        doneCallback();
    }

    public HA_VISA_Result CreateAndAppendResult()
    {
        return aVISA_Result_Collection.CreateAndAppendResult(
            HA_User.GetChoosen.patient,
            current_VISA_Param,
            new VISA_ResultConstructorArgs(level, levelAvailable)
        );
    }

    //changes the level of difficulties
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VISA_Result currentResult)
    {
        bool done, notDone;
        done = notDone = false;

        // Both thresholds are inclusive. A round passes when insert errors are at most 10% and
        // extra steps at most 15%, and fails when both reach at least 20%. For example, 5% and 10%
        // passes, while 25% and 12% neither passes nor fails, so the level stays.
        float maxFalseErrorPercent = 10.0f;
        float minFalseErrorPercent = 20.0f;

        float maxErrorsPercent = 15.0f;
        float minErrorsPercent = 20.0f;

        if ((currentResult.InsertErrorsPercent <= maxFalseErrorPercent) &&
            (currentResult.StepsErrorsPercent <= maxErrorsPercent)
           )
        {
            done = true;
        }
        else if ((currentResult.InsertErrorsPercent >= minFalseErrorPercent) &&
                 (currentResult.StepsErrorsPercent >= minErrorsPercent))
        {
            notDone = true;
        }

        HA_LevelChangeKind result = HA_LevelChangeKind.lckStay;

        // Rounds with no insert checks skip level changes, points, analytics and saving, and
        // return lckStay.
        if (currentResult.NumInsertChecks > 0)
        {
            if (done)
            {
                // The bounds check uses the result's level, but the saver's own level field is
                // what gets incremented or decremented. 15 is the top index of the 16-entry
                // availability array.
                if (currentResult.CurrentLevel < 15)
                {
                    result = HA_LevelChangeKind.lckDiffUp;
                    level++;
                    // Unlocks the new level; moving down does not lock anything.
                    levelAvailable[level] = true;
                }
                else
                {
                    result = HA_LevelChangeKind.lckMaxReached;
                }
            }

            if (notDone)
            {
                if (currentResult.CurrentLevel > 0)
                {
                    result = HA_LevelChangeKind.lckDiffDown;
                    level--;
                }
                else
                {
                    result = HA_LevelChangeKind.lckMinReached;
                }
            }

            // Points are added for every checked round, whatever the level outcome, before the
            // total is passed to the save.
            GamePoints += currentResult.GamePoints;

            if (result != HA_LevelChangeKind.lckStay)
            {
                if (IsInternetAvailable)
                {
                    // Age is the calendar-year difference and ignores the birthday; dividing it by
                    // 10 gives the age band, so 47 gives 4.
                    int age = System.DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
                    string eventName = "VISAlevelChange";
                    Dictionary<string, object> eventDict = new Dictionary<string, object>();
                    eventDict.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                    eventDict.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                    eventDict.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                    eventDict.Add("age", age);
                    eventDict.Add("age_div10", age / 10);
                    eventDict.Add("level", currentResult.CurrentLevel);
                    eventDict.Add("levelChangeKind", result.ToString());
                    eventDict.Add("cardOnMap", currentResult.CardsOnMap);
                    eventDict.Add("insertErrorsPercent", Mathf.RoundToInt(currentResult.InsertErrorsPercent));
                    eventDict.Add("stepsErrorsPercent", Mathf.RoundToInt(currentResult.StepsErrorsPercent));
                    eventDict.Add("gamePoints", GamePoints);
                    eventDict.Add("duration",
                        Mathf.RoundToInt((float)System.DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));
                    Analytics.CustomEvent(eventName, eventDict);
                }

                lastTimeOfLevelChange = System.DateTime.Now;
            }

            StartCoroutine(Save_VISA_Result());
        }

        return result;
    }

    public IEnumerator Save_VISA_Result()
    {
        yield return aVISA_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_VISA_Param newParam)
    {
        aVISA_Param_Collection.Add(newParam);
        current_VISA_Param = newParam;
    }

    public void ForceTrainingSessionRestart()
    {
        LastPatientID = new HA_DataID();
    }

    public void HandleLogout()
    {
        ForceTrainingSessionRestart();
    }
    
    public DateTime FirstStartTime
    {
        get
        {
            return aVISA_Result_Collection != null ? aVISA_Result_Collection.FirstStartTime : DateTime.MinValue;
        }
    }

    /// <summary>
    /// DateTime.MaxValue means no limit and is returned when there is no first start, no parameter
    /// set, or a duration of 0 or less. Otherwise the end is the first start plus the duration in
    /// minutes, which is 20 by default.
    /// </summary>
    public DateTime TrainingEndTime
    {
        get
        {
            DateTime firstStartTime = this.FirstStartTime;
            if (
                (firstStartTime == DateTime.MinValue) ||
                (this.current_VISA_Param == null) ||
                (this.current_VISA_Param.TrainDuration <= 0)
                )
            {
                return DateTime.MaxValue;
            }

            return firstStartTime.AddMinutes(this.current_VISA_Param.TrainDuration);
        }
    }
}
