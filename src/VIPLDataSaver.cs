using ObdaRo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VIPLDataSaver : MonoBehaviour
{
    public static VIPLDataSaver instance;
    private HA_VIPL_Result_Container aVIPL_Result_Collection;
    private HA_VIPL_Param_Container aVIPL_Param_Collection;
    public HA_VIPL_Param current_VIPL_Param { get; private set; }

    public int level;
    public VIPL_FinishedLevel finishedLevel;

    /// <summary>
    /// helping us to see if the current training session is for a different patient
    /// </summary>
    private HA_DataID LastPatientID;

    public VIPL_LevelDescription LevelDescription
    {
        get { return new VIPL_LevelDescription(VIPLConst.Levels[level]); }
    }

    public bool showGiftPoints;
    public int GiftGamePoints { get; private set; }
    public int GamePoints { get; private set; }
    public DateTime lastTimeOfLevelChange;

    private void Awake()
    {
        MakeSingleton();
    }

    /// <summary>
    /// Only the first instance survives scene loads. Later copies destroy themselves so that level
    /// and points state is kept across scenes.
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

    public IEnumerator InitializeCurrentValues(System.Action doneCallback)
    {
        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID nowID = pat.patientID;

        //have we changed from one patient to another since the last training?
        if (LastPatientID != nowID)
        {
            LastPatientID = nowID;

            //on returning we have to reset the stored result collection so that we always send back all the results from the current session (for the current patient)
            aVIPL_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aVIPL_Result_Collection.ForceTrainingSessionRestart();

            //similairly the finished level has to be reset, so that after changeing the user we start at the first level
            finishedLevel = new VIPL_FinishedLevel();
            // -1 marks "not downloaded yet". The check after the server call falls back to 0 when
            // the callback never ran.
            GamePoints = -1;
            level = -1;

            showGiftPoints = false;
            GiftGamePoints = -1;

            current_VIPL_Param = null;
            Action<HA_VIPL_Param, int, VIPL_FinishedLevel> gotContinueData = (HA_VIPL_Param downloadedParam, int downloadedGamePoints, VIPL_FinishedLevel downloadedFinishedLevel) =>
            {
                aVIPL_Param_Collection.Add(downloadedParam);
                current_VIPL_Param = downloadedParam;

                // Server points are scaled down by 10, and anything below 2 after scaling is
                // dropped. For example, 15 gives 1, which becomes 0, while 250 gives 25 as gift
                // points.
                GamePoints = downloadedGamePoints / 10;
                if (GamePoints < 2) { GamePoints = 0; }
                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;

                finishedLevel = downloadedFinishedLevel;
            };
            // The callback may run during this yield. Only if it did not run are the locally
            // collected param and the zero points used.
            yield return VIPL.GetTrainingContinueData(HA_User.GetChoosen.patient, gotContinueData);

            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }

            //made this after return, so that in updates only the local data collection values get taken
            if (current_VIPL_Param == null)
            {
                //match the applying settings also with the selected patient
                current_VIPL_Param = aVIPL_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        //now get the current level according to program state
        yield return AnyTrain<HA_VIPL_Param, HA_VIPL_Result, VIPLTrainNameReturner, int>.GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, 0, (int numOnServer, List<Session_Result_Overview> sessionList) =>
        {
            if (sessionList != null && sessionList.Count > 0)
            {
                // The newest session decides the start level, and that level is marked as unlocked
                // (at least 0) even if its counter was negative.
                UserDataSaver.instance.lastSessionResult = sessionList[0];
                level = UserDataSaver.instance.lastSessionResult.Level;
                finishedLevel[level] = Mathf.Max(finishedLevel[level], 0);
            }

            if (UserDataSaver.instance.UseScreeningRecommendation())
            {
                TrainingRecommendation rec = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                // Reasons are sorted by screening date so the last element is the most recent
                // screening.
                rec.Reasons.Sort((r1, r2) => { return r1.ScreeningDate.CompareTo(r2.ScreeningDate); });
                RecommedationReason lastReason = rec.Reasons[rec.Reasons.Count - 1];

                if(lastReason.Param<HA_VIPL_Param>() != null)
                {
                    current_VIPL_Param = lastReason.Param<HA_VIPL_Param>();
                    aVIPL_Param_Collection.Add(current_VIPL_Param);
                }
                else
                {
                    Debug.Log("Warning: lastReason.Param<HA_VIPL_Param>() is NULL");
                }

                // A screening start level overrides the level from the last session because it is
                // applied afterwards.
                if (lastReason.StartLevel != null)
                {
                    level = lastReason.StartLevel[0];
                    finishedLevel[level] = Mathf.Max(finishedLevel[level], 0);
                }
            }
        });

        // Runs after both server requests have finished, so callers can rely on the param and
        // level being set.
        doneCallback();
    }

    public VIPLDataSaver()
    {
        finishedLevel = new VIPL_FinishedLevel();
        aVIPL_Result_Collection = new HA_VIPL_Result_Container();
        aVIPL_Param_Collection = new HA_VIPL_Param_Container();

        LastPatientID = new HA_DataID();

    }

    public HA_VIPL_Result CreateAndAppendResult()
    {
        return aVIPL_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_VIPL_Param, new VIPL_ResultConstructorArgs(level, finishedLevel));
    }

    /// <summary>
    /// finishedLevel[level] is a streak counter. It rises on first-trial successes and falls on
    /// errors after the second trial. Reaching +repeatsUntilLevelChange moves the level up, and
    /// reaching -repeatsUntilLevelChange moves it down.
    /// </summary>
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIPL_Result currentResult)
    {
        //after the introduction we have to set the level to 1
        if ((currentResult.NumErrors == 0) && (finishedLevel[level] <= -LevelDescription.repeatsUntilLevelChange))
        {
            finishedLevel[level] = 1 - LevelDescription.repeatsUntilLevelChange;
        }

        bool LevelUp = false;
        bool LevelDown = false;

        if ((currentResult.NumErrors == 0) && (currentResult.TrialNo == 1))
        {
            finishedLevel[level]++;
        }

        if ((currentResult.NumErrors > 0) && (currentResult.TrialNo > 2))     //without TrialNo 2 we have to many failed levels
        {
            finishedLevel[level]--;
        }

        LevelUp = finishedLevel[level] >= LevelDescription.repeatsUntilLevelChange;
        LevelDown = finishedLevel[level] <= -LevelDescription.repeatsUntilLevelChange;

        HA_LevelChangeKind lck = HA_LevelChangeKind.lckStay;

        if (LevelUp)
        {
            // Levels run from 0 to 13, matching the 14 buttons on the selection screen. The new
            // level's counter starts at 0, which also unlocks it there.
            if (currentResult.CurrentLevel < 13)
            {
                lck = HA_LevelChangeKind.lckDiffUp;
                level++;
                finishedLevel[level] = 0;
            }
            else { lck = HA_LevelChangeKind.lckMaxReached; }
        }

        if (LevelDown)
        {
            if (currentResult.CurrentLevel > 0)
            {
                lck = HA_LevelChangeKind.lckDiffDown;
                level--;
                finishedLevel[level] = 0;
            }
            else { lck = HA_LevelChangeKind.lckMinReached; }
        }

        // Points are added before the counters are copied into the result, so the save below sends
        // the updated total.
        GamePoints += currentResult.GamePoints;

        currentResult.SetFinishedLevelValues(finishedLevel);

        if (lck != HA_LevelChangeKind.lckStay)
        {
            if (GlobalConst.IsInternetAvailable)
            {
                int age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;

                string eventName = "VIPLlevelChange";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                parameters.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                parameters.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                parameters.Add("age", age);
                parameters.Add("age_div10", age / 10);
                parameters.Add("level", currentResult.CurrentLevel);
                parameters.Add("levelChangeKind", lck.ToString());

                parameters.Add("TrialNo", currentResult.TrialNo);
                parameters.Add("numDates", currentResult.NumDates);

                parameters.Add("gamePoints", GamePoints);
                // Seconds since the previous level change, or since lastTimeOfLevelChange was last
                // set.
                parameters.Add("duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));

                UnityEngine.Analytics.Analytics.CustomEvent(eventName, parameters);
            }

            // Updated even without internet, so the next duration measures the time from this
            // change.
            lastTimeOfLevelChange = System.DateTime.Now;
        }

        // Saving runs as a coroutine, so the returned level change is available before the upload
        // finishes.
        StartCoroutine(Save_VIPL_Result());

        return lck;
    }

    public IEnumerator Save_VIPL_Result()
    {
        yield return aVIPL_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_VIPL_Param newParam)
    {
        aVIPL_Param_Collection.Add(newParam);
        current_VIPL_Param = newParam;
    }

    /// <summary>
    /// called at start off training session, to insure we remeber to change the result collection if patient will be different
    /// </summary>
    public void ForceTrainingSessionRestart()
    {
        LastPatientID = new HA_DataID();
    }

    public void HandleLogout()
    {
        ForceTrainingSessionRestart();
    }

    /// <summary>
    /// gets the time stamp for the end of training time. if there is no training it returns maximum value
    /// </summary>
    public DateTime TrainingEndTime
    {
        get
        {
            DateTime StartTime = FirstStartTime;   //we need the start time as minimum (if not, the current training will end instantly)
            // No started result, no param, or a duration of 0 or less (no limit) means the session
            // never times out.
            if ((StartTime == DateTime.MinValue) || (current_VIPL_Param == null) || (current_VIPL_Param.TrainDuration <= 0)) { return DateTime.MaxValue; }

            // For example, a start at 10:00 with a 20-minute duration ends at 10:20.
            return StartTime.AddMinutes(current_VIPL_Param.TrainDuration);
        }
    }

    public DateTime FirstStartTime
    {
        get
        {
            if (aVIPL_Result_Collection != null) { return aVIPL_Result_Collection.FirstStartTime; }
            return DateTime.MinValue;
        }
    }
}
