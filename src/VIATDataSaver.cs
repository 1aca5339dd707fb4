/*
 * Keeps the state of the VIAT training in one component that survives scene changes: the current
 * patient's param, level, unlocked levels, game points, and the containers of params and results.
 * InitializeCurrentValues must run before a round. When the patient has changed, it resets
 * everything and downloads the continue data; in every case it then loads the last session's level
 * and applies any screening recommendation. CreateAndAppendResult starts a result for the current
 * level and param. SwitchDifficulies_SaveResult then moves the level by the round's error rate,
 * adds the points, reports level changes to analytics and may start a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ObdaRo;
using UnityEngine.Analytics;

public class VIATDataSaver : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance. VIATTask reads its LevelDescription through this field.
    /// </summary>
    public static VIATDataSaver instance;

    HA_VIAT_Result_Container aVIAT_Result_Collection;

    HA_VIAT_Param_Container aVIAT_Param_Collection;

    /// <summary>
    /// Index into VIATConst.Levels. It is -1 after a patient reset until the session overview or a
    /// recommendation sets it.
    /// </summary>
    public int level;

    public List<VIATTask> trainingTask;


    public VIAT_LevelAvailable levelAvailable;

    public HA_VIAT_Param current_VIAT_Param { get; private set; }

    public VIAT_LevelDescription LevelDescription
    {
        get
        {
            // Parses the level string again on every access. The level must be 0 to 13, otherwise
            // the array access throws.
            return new VIAT_LevelDescription(VIATConst.Levels[level]);
        }
    }


    public int GiftGamePoints { get; private set; }
    public int GamePoints { get; private set; }


    /// <summary>
    /// Compared on every initialization, so values are downloaded again only when the chosen
    /// patient differs.
    /// </summary>
    private HA_DataID LastPatientID;

    public bool showGiftPoints = false;


    private void Awake()
    {
        MakeSingleton();
    }

    private void MakeSingleton()
    {
        // A second copy created later, for example when a scene containing it is loaded again,
        // destroys its own GameObject, so the first instance stays in use.
        if (instance != null)
        {
            //there is already an instance, so delete this one
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        HA_Patient aPatient = HA_User.GetChoosen.patient;
        HA_DataID curPatID = aPatient.patientID;
        if (LastPatientID != curPatID)
        {
            LastPatientID = curPatID;
            aVIAT_Result_Collection.OnlyKeepResultsForThisPatient(aPatient);
            aVIAT_Result_Collection.ForceTrainingSessionRestart();
            levelAvailable = new VIAT_LevelAvailable();
            // -1 is a marker: if it is still -1 after the download, the receiver was never called.
            GamePoints = -1;
            level = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            current_VIAT_Param = null;

            Action<HA_VIAT_Param, int, VIAT_LevelAvailable> valueReceiver =
            (HA_VIAT_Param downloadedParam, int downloadedGamePoints, VIAT_LevelAvailable downloadedLevelAvailable) =>
            {
                aVIAT_Param_Collection.Add(downloadedParam);
                current_VIAT_Param = downloadedParam;
                // Downloaded points are divided by 10, and anything below 2 becomes 0. For
                // example, 57 gives 5, while 15 gives 1 and then 0.
                GamePoints = downloadedGamePoints / 10;
                //gamePoints 20 from the next and those below are not points but control values checking whether the child understood the task
                if (GamePoints < 2)
                    GamePoints = 0;
                GiftGamePoints = GamePoints;
                showGiftPoints = (GiftGamePoints > 0);
                levelAvailable = downloadedLevelAvailable;
            };

            yield return ObdaRo.VIAT.GetTrainingContinueData(HA_User.GetChoosen.patient,
                                                                    valueReceiver);

            // The receiver never ran, so the points fall back to 0 and no gift points are shown.
            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }

            // Used only when the download supplied no param.
            if (current_VIAT_Param == null) current_VIAT_Param = aVIAT_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
        }

        //get latest result, ... latest result was last played episode
        yield return ObdaRo.AnyTrain<HA_VIAT_Param, HA_VIAT_Result, ObdaRo.VIATTrainNameReturner, int>.GetSessionsOverview(aPatient,
                           1,
                           0,
                           UserDataSaver.instance.currentTrainModule,
                           0,
                           (int numOnServer, List<Session_Result_Overview> sessionList) =>
                           {
                               // The overview was requested with a count of 1, so the first entry
                               // is the latest session and its level becomes the starting level.
                               if (sessionList != null && sessionList.Count > 0)
                               {
                                   UserDataSaver.instance.lastSessionResult = sessionList[0];
                                   level = UserDataSaver.instance.lastSessionResult.Level;
                                   levelAvailable[level] = true;
                               }

                               /// Screening recommendation--------------
                               if (UserDataSaver.instance.UseScreeningRecommendation())
                               {
                                   var reco = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                                   //Sort by date in case there is more than one recommendation
                                   reco.Reasons.Sort((RecommedationReason r1, RecommedationReason r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));
                                   //Take the last recommedation in the list
                                   var lastReason = reco.Reasons[reco.Reasons.Count - 1];
                                   // Actually use the settings by overwriting
                                   if (lastReason.Param<HA_VIAT_Param>() != null)
                                   {
                                       current_VIAT_Param = lastReason.Param<HA_VIAT_Param>();
                                       aVIAT_Param_Collection.Add(current_VIAT_Param);
                                   }
                                   else
                                   {
                                       Debug.Log("Warning: lastReason.Param<HA_VIAT_Param>() is NULL");
                                   }
                                   if (lastReason.StartLevel != null) // startLevel could be null
                                   {
                                       //write into level since the next actions uses the level info to start this level
                                       level = lastReason.StartLevel[0]; // take the first one
                                       levelAvailable[level] = true;
                                   }
                               }
                               /// END: Screening recommendation--------------
                           });
        // Runs only after both yielded requests, so the caller sees the final level and param.
        doneCallback();
    }

    public VIATDataSaver()
        : base()
    {
        // Fresh objects here make the first InitializeCurrentValues differ from any real patient
        // ID.
        levelAvailable = new VIAT_LevelAvailable();
        aVIAT_Result_Collection = new HA_VIAT_Result_Container();
        aVIAT_Param_Collection = new HA_VIAT_Param_Container();
        LastPatientID = new HA_DataID();
    }

    public HA_VIAT_Result CreateAndAppendResult()
    {
        // The result is tied to the current level, param and availability object, so these must be
        // set first.
        HA_VIAT_Result result = aVIAT_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_VIAT_Param, new VIAT_ResultConstructorArgs(level, levelAvailable));
        return result;
    }

    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIAT_Result currentResult)
    {



        bool levelUp = false;
        bool levelDown = false;

        // Strictly below the up threshold moves up, strictly above the down threshold moves down,
        // and the band in between stays. At level 0 (up 5, down 10), 4% goes up, 10% stays and 12%
        // goes down.
        if (currentResult.ErrorPercent < LevelDescription.levelUpPercent)
            levelUp = true;
        else if (currentResult.ErrorPercent > LevelDescription.levelDownPercent)
            levelDown = true;

        HA_LevelChangeKind lck = HA_LevelChangeKind.lckStay;
        if (levelUp)
        {
            // Max Level is 13 - so we have 14 levels (0-13)
            if (currentResult.CurrentLevel < 13)
            {
                lck = HA_LevelChangeKind.lckDiffUp;
                level++;
                // Only moving up unlocks a level; moving down leaves the availability as it was.
                levelAvailable[level] = true;

            }
            else
                lck = HA_LevelChangeKind.lckMaxReached;
        }
        if (levelDown)
        {
            if (currentResult.CurrentLevel > 0)
            {
                lck = HA_LevelChangeKind.lckDiffDown;
                level--;
            }
            else
                lck = HA_LevelChangeKind.lckMinReached;
        }

        // Round points add to the running total, which is also passed to SaveAlleUnsaved.
        GamePoints += currentResult.GamePoints;


        // Analytics

        if (lck != HA_LevelChangeKind.lckStay) {

            // MaxReached and MinReached also count as a change here, so they are reported too.
            if (GlobalConst.IsInternetAvailable)
            {
                var age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;


                var eventName = "VIATlevelChange";
                var eventData = new Dictionary<string, object>();
                eventData.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                eventData.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                eventData.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                eventData.Add("age", age);
                eventData.Add("age_div10", age / 10);
                eventData.Add("level", currentResult.CurrentLevel);
                eventData.Add("levelChangeKind", lck.ToString());
                eventData.Add("numItems", currentResult.NumItems);
                eventData.Add("numErrors", currentResult.NumErrors);
                eventData.Add("gamePoints", GamePoints);
                // Seconds since the previous level change recorded in lastTimeOfLevelChange.
                eventData.Add("duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));

                Analytics.CustomEvent(eventName, eventData);
            }

            // Updated even when no event is sent, so the next duration is measured from this
            // change.
            lastTimeOfLevelChange = DateTime.Now;
        }

        // Saves only if at least half the round's item count has been shown in total, using
        // integer division: for 63 items, 31 are needed. The save runs as a coroutine, so this
        // method returns before it finishes.
        if (this.itemsShownTotal >= (currentResult.NumItems / 2))
            this.StartCoroutine(Save_VIAT_Result());
        
        return lck;
    }

    public IEnumerator Save_VIAT_Result()
    {
        yield return this.aVIAT_Result_Collection.SaveAlleUnsaved(this.GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_VIAT_Param newParam)
    {
        // Stored in the container as well, so later lookups by patient can find it.
        aVIAT_Param_Collection.Add(newParam);
        current_VIAT_Param = newParam;
    }

    public void ForceTrainingSessionRestart()
    {
        // An unset ID matches no patient, so the next InitializeCurrentValues reloads even for the
        // same patient.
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
            return aVIAT_Result_Collection != null ? aVIAT_Result_Collection.FirstStartTime : DateTime.MinValue;
        }
    }

    public DateTime TrainingEndTime
    {
        get
        {
            DateTime trainingStartTime = this.FirstStartTime;
            // MaxValue means no limit: no result started yet, no param, or a duration of 0 or less
            // (such as -1).
            if ((trainingStartTime == DateTime.MinValue) || (current_VIAT_Param == null) || (current_VIAT_Param.TrainDuration <= 0))
                return DateTime.MaxValue;

            // For example, a first start at 10:00 with 20 minutes gives 10:20.
            return trainingStartTime.AddMinutes(current_VIAT_Param.TrainDuration);
        }
    }

    public float itemMoveDistancePerFrame;

    //############# game statistics ###################

    public int itemsShownTotal; 
    public DateTime lastTimeOfLevelChange;
}
