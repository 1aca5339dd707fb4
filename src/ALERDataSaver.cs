/*
 * Keeps the ALER training state across scenes: the difficulty and level to play, the current
 * parameter set, game points and the highest finished level per difficulty.
 * InitializeCurrentValues must run as a coroutine before a session to load these from the server,
 * the last session and any screening recommendation. CreateAndAppendResult then opens a result
 * with those values. SwitchDifficulies_SaveResult grades that result, moves difficulty and level,
 * sends an analytics event on real level changes and saves every unsaved result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using LitJson;

public class ALERDataSaver : MonoBehaviour
{
    public static ALERDataSaver instance;

    HA_ALER_Result_Container aALER_Result_Collection;
    HA_ALER_Param_Container aALER_Param_Collection;
    /// <summary>
    /// Set by the server download, a screening recommendation's parameter, a container lookup or
    /// UpdateCurrentParam; TrainingEndTime treats null as having no end.
    /// </summary>
    public HA_ALER_Param current_ALER_Param { get; private set; }

    public int difficulty; // defines starting difficulty from 0 to 2
    public int level; // defines starting level from 0 to 17

    /// <summary>
    /// Indexed by difficulty; read and raised through CurrentFinishedLevel and handed to each new
    /// result.
    /// </summary>
    ALER_FinishedLevel finishedLevel;
    public int CurrentFinishedLevel {
        get {
            return finishedLevel[difficulty];
        }

        // Only ever raises the stored value: with 5 stored, setting 3 keeps 5 and setting 7 stores
        // 7.
        set {
            if (finishedLevel[difficulty] < value)
                finishedLevel[difficulty] = value;
        }
    }

    public int GiftGamePoints { get; private set; } // flag for end scene +++
    public int GamePoints   { get; private set; }

    /// <summary>
    /// Patient the loaded state belongs to; a mismatch in InitializeCurrentValues triggers a full
    /// reload.
    /// </summary>
    HA_DataID LastPatientID;
    public bool showGiftPoints;
    /// <summary>
    /// Start of the current level stretch; its age goes into the analytics event, and it is reset
    /// on each real level change.
    /// </summary>
    public DateTime lastTimeOfLevelChange;

    void Awake()
    {
        MakeSingleton();
    }

    /// <summary>
    /// Keeps the first instance across scene loads and destroys the game object of any later one,
    /// so scenes that bring their own copy still share one state.
    /// </summary>
    void MakeSingleton()
    {
        if (instance != null) {
            Destroy(gameObject);
        }
        else {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// doneCallback is invoked only after both server requests have been awaited and difficulty and
    /// level have been clamped to at least 0.
    /// </summary>
    public IEnumerator InitializeCurrentValues(Action doneCallback) {

        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID patID = pat.patientID;
        // Only a patient change reloads parameters, points and finished levels; otherwise those
        // are kept and only difficulty and level are refreshed below.
        if (LastPatientID != patID) { // switch patient +++

            LastPatientID = patID;
            aALER_Result_Collection.OnlyKeepResultsForThisPatient(pat);

            // after screening is done, we can get the train recommendation and start with the correct difficulty
            aALER_Result_Collection.ForceTrainingSessionRestart(); // set it back to the screening so that it will load the train recommendation

            // -1 marks values not yet loaded, so the checks after the download can tell whether
            // the callback ran.
            finishedLevel     = new ALER_FinishedLevel();
            GamePoints        = -1;
            difficulty        = -1;
            level             = -1;
            showGiftPoints    = false;
            GiftGamePoints    = -1;
            current_ALER_Param = null;

            Action<HA_ALER_Param, int, ALER_FinishedLevel> whenParamLoaded = delegate(HA_ALER_Param downloadedParam, int downloadedGamePoints, ALER_FinishedLevel downloadedFinishedLevel) {
                aALER_Param_Collection.Add(downloadedParam);
                current_ALER_Param = downloadedParam;
                // Stored points are divided by 10 and anything below 2 becomes 0: 250 gives 25,
                // and 15 gives 1 and then 0.
                GamePoints = downloadedGamePoints / 10;
                if (GamePoints < 2) {
                    GamePoints = 0;
                }
                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;
                finishedLevel = downloadedFinishedLevel;
            };

            yield return ObdaRo.ALER.GetTrainingContinueData(HA_User.GetChoosen.patient, whenParamLoaded);

            // Still -1 means the download callback did not run, so start from zero points with no
            // gift display.
            if (GamePoints == -1) {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }

            if (current_ALER_Param == null) {
                current_ALER_Param = aALER_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        // new since v2.5: get the last train session data
        System.Action<int, List<Session_Result_Overview>> updateSessionBtns
            = (int numOnServer, List<Session_Result_Overview> sessionList) => {
            if (sessionList != null && sessionList.Count > 0) {
                UserDataSaver.instance.lastSessionResult = sessionList[0];
                // A combined level index splits into difficulty and level: 40 gives difficulty 2,
                // level 4.
                difficulty = UserDataSaver.instance.lastSessionResult.Level / 18; // 18 levels per difficulty
                level = UserDataSaver.instance.lastSessionResult.Level % 18; // 18 levels per difficulty
            }

            if (UserDataSaver.instance.UseScreeningRecommendation()) { // screenings override train recommendations
                // select the difficulty according to your trainingsrecommendation
                var rec = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                // Sorted by screening date ascending, so the last reason is the most recent
                // screening.
                rec.Reasons.Sort((r1, r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));
                RecommedationReason reason = rec.Reasons[rec.Reasons.Count - 1];

                // we need to set the param if there is any
                if (reason.Param<HA_ALER_Param>() != null) {
                    current_ALER_Param = reason.Param<HA_ALER_Param>();
                    aALER_Param_Collection.Add(current_ALER_Param);
                } else {
                    UnityEngine.Debug.Log("Warning: lastReason.Param<HA_ALER_Param>() is NULL");
                }

                if (reason.StartLevel != null) {
                    difficulty = reason.StartLevel[0];
                    level = reason.StartLevel[1];
                }
            }
        };

        // get the last session to the last finished level and set the difficulty as per v2.5
        var firstResultPerSingleSession = ObdaRo.AnyTrain<HA_ALER_Param, HA_ALER_Result, ObdaRo.ALERTrainNameReturner, int>
            .GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, 0, updateSessionBtns );

        yield return firstResultPerSingleSession;

        // Covers the case where neither the last session nor a recommendation set a value, leaving
        // the -1 from a patient switch.
        if (difficulty < 0) {
            difficulty = 0;
        }
        if (level < 0) {
            level = 0;
        }

        doneCallback();
    }

    public ALERDataSaver() {
        finishedLevel = new ALER_FinishedLevel();
        aALER_Result_Collection = new HA_ALER_Result_Container();
        aALER_Param_Collection = new HA_ALER_Param_Container();
        LastPatientID = new HA_DataID();
    }

    public HA_ALER_Result CreateAndAppendResult() {
        return aALER_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_ALER_Param,
            new ALER_ResultConstructorArgs(difficulty, level, finishedLevel));
    }

    /// <summary>
    /// Grades a result by its correct percentage against the level-up and level-down thresholds,
    /// moves level or difficulty, adds its points and starts saving; returns the kind of change.
    /// </summary>
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_ALER_Result currentResult) {
        float percentCorrect = currentResult.GetCorrectPercent();

        bool levelUp   = percentCorrect >= ALERConst.CORRECT_PERCENT_LEVEL_UP;
        bool levelDown = percentCorrect < ALERConst.CORRECT_PERCENT_LEVEL_DOWN;

        HA_LevelChangeKind change = HA_LevelChangeKind.lckStay;
        if (levelUp) {
            // Decisions read the result's own level and difficulty, while the fields are what
            // change; passing a level below 17 first records it as finished.
            if (currentResult.CurrentLevel < 17) {
                change = HA_LevelChangeKind.lckLevelUpNum;
                CurrentFinishedLevel = level;
                ++level;
            } else {
                // At level 17, difficulty 0 becomes difficulty 1 at level 0; at difficulty 2
                // nothing moves.
                if (currentResult.CurrentDifficulty < 2) { // change from {0, 1} to next difficulty
                    change = HA_LevelChangeKind.lckDiffUp;
                    ++difficulty;
                    level = 0;
                } else {
                    change = HA_LevelChangeKind.lckMaxReached;
                }
            }
        }
        if (levelDown) {
            // Going down from level 0 moves to level 0 of the previous difficulty; at difficulty 0
            // nothing moves.
            if (currentResult.CurrentLevel > 0) {
                change = HA_LevelChangeKind.lckLevelDown;
                --level;
            } else {
                if (currentResult.CurrentDifficulty > 0) { // change from {1, 2} to previous difficulty
                    change = HA_LevelChangeKind.lckDiffDown;
                    --difficulty;
                    level = 0;
                } else {
                    change = HA_LevelChangeKind.lckMinReached;
                }
            }
        }

        GamePoints += currentResult.GamePoints;

        currentResult.SetFinishedLevelValues(finishedLevel);

        // Only real level or difficulty changes are logged; staying or a star change keeps
        // lastTimeOfLevelChange running.
        if (change != HA_LevelChangeKind.lckStay && change != HA_LevelChangeKind.lckStarUp && change != HA_LevelChangeKind.lckStarDown ) {

            if (GlobalConst.IsInternetAvailable) {
                // Age comes from years alone; age_div10 gives the decade, e.g. 67 gives 6.
                int userAge = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
                string eventName = "ALERlevelChange";

                Dictionary<string, object> eventArgs = new Dictionary<string, object>();
                eventArgs.Add("language",    UserDataSaver.instance.choosenUser.patient.speech);
                eventArgs.Add("gender",      UserDataSaver.instance.choosenUser.patient.gender.ToString());
                eventArgs.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                eventArgs.Add("age",         userAge);
                eventArgs.Add("age_div10",   userAge/10);

                eventArgs.Add("difficulty",  currentResult.CurrentDifficulty);
                eventArgs.Add("level",       currentResult.CurrentLevel);
                eventArgs.Add("levelChangeKind", change.ToString());
                eventArgs.Add("numErrors",   currentResult.NumErrors);
                eventArgs.Add("medianRT",    currentResult.MedianReactionTime);
                eventArgs.Add("numStimPerTask", current_ALER_Param.NumStimPerTask);
                eventArgs.Add("maxReacTime", current_ALER_Param.MaxReactiontime);
                eventArgs.Add("minReacTimeAdaptive", current_ALER_Param.MinReactionTimeAdaptive);
                eventArgs.Add("gamePoints", GamePoints);

                int durationSeconds = Mathf.RoundToInt( (float) DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds);
                eventArgs.Add("duration",    durationSeconds);

                UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventArgs);
            }

            // Reset even without internet, so the next duration counts from this change.
            lastTimeOfLevelChange = DateTime.Now;
        }

        // Saving runs as a coroutine on this object while the change kind is returned at once.
        StartCoroutine(Save_ALER_Result());


        return change;
    }

    public IEnumerator Save_ALER_Result() { // keep, otherwise result is not always submitted yet when load next scene
        yield return aALER_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_ALER_Param newParam) {
        aALER_Param_Collection.Add(newParam);
        current_ALER_Param = newParam;
    }

    public void ForceTrainingSessionRestart() {
        LastPatientID = new HA_DataID(); // will lead to a completely new start
    }

    public void HandleLogout() {
        ForceTrainingSessionRestart();
    }

    public DateTime FirstStartTime {
        get {
            if (aALER_Result_Collection != null) {
                return aALER_Result_Collection.FirstStartTime;
            }
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Training ends TrainDuration minutes after FirstStartTime, e.g. a start at 10:00 with 30
    /// gives 10:30.
    /// </summary>
    public DateTime TrainingEndTime {
        get {
            DateTime startTime = FirstStartTime;
            if (startTime == DateTime.MinValue || current_ALER_Param == null || current_ALER_Param.TrainDuration <= 0) { // invalid duration
                return DateTime.MaxValue; // so that the training can never end
            }
            return startTime.AddMinutes(current_ALER_Param.TrainDuration);
        }
    }
}
