/*
 * Keeps the SMEM training state for the chosen patient in one Unity object that survives scene
 * loads: the current parameter set, difficulty, level (0–7), a star table per game mode,
 * difficulty and level, and game points. InitializeCurrentValues runs as a coroutine before
 * training. On a patient or game-mode change it resets everything and downloads continuation data.
 * It then reads the latest session overview and any screening recommendation to choose difficulty
 * and level. During play, CreateAndAppendResult opens a result with those settings, and
 * SwitchDifficulies_SaveResult scores it, moves stars, level or difficulty, reports level changes
 * to Unity Analytics and starts a background save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Builds parameter objects either from a patient and game mode or from stored JSON; the JSON
/// overload passes the patient last to the constructor.
/// </summary>
public class HA_SMEM_Param_Factory : TrainingParamFactory<HA_SMEM_Param, SMEM_GameMode>
{
    public HA_SMEM_Param BuildForPatient(HA_Patient patient, SMEM_GameMode gameMode)
    {
        return new HA_SMEM_Param(patient, gameMode);
    }

    public HA_SMEM_Param BuildForPatientFromJSON(HA_Patient patient,
        SMEM_GameMode gameMode,
        LitJson.JsonData json)
    {
        return new HA_SMEM_Param(json, gameMode, patient);
    }
}

/// <summary>
/// Adds no members; all storage and lookup behaviour comes from the generic base container.
/// </summary>
public class HA_SMEM_Param_Container :
    TrainingParamContainer<HA_SMEM_Param, HA_SMEM_Param_Factory, SMEM_GameMode>
{
}

public class SMEMDataSaver : MonoBehaviour
{
    //--------------- Singleton
    public static SMEMDataSaver instance;

    /// <summary>
    /// Holds the results for the current patient and performs their saving; it is pruned to that
    /// patient whenever the patient changes.
    /// </summary>
    HA_SMEM_Result_Container aSMEM_Result_Collection;
    HA_SMEM_Param_Container aSMEM_Param_Collection;

    public HA_SMEM_Param current_SMEM_Param { get; private set; }

    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE imgPool;

    /// <summary>
    /// Held at -1 during a reset in InitializeCurrentValues and raised to 0 at its end if nothing
    /// else set it.
    /// </summary>
    public int difficulty;

    /// <summary>
    /// Level index within a difficulty; the session overview stores both as difficulty * 8 + level.
    /// </summary>
    public int level;
    SMEM_PuzzleLevelStars puzzleLevelStars;

    public bool showGiftPoints = false;

    /// <summary>
    /// Harder difficulties fade turns faster, e.g. difficulty 1 gives 0.65 s; 3, or any value not
    /// matched, including -1, gives 0.35 s.
    /// </summary>
    public float TurnFadeDuration
    {
        get
        {
            if (difficulty == 0)
                return 0.8f;
            if (difficulty == 1)
                return 0.65f;
            if (difficulty == 2)
                return 0.5f;
            return 0.35f;
        }
    }

    public int GetPuzzleLevelStars(SMEM_GameMode gameMode, int puzzleDiffi, int level)
    {
        return puzzleLevelStars[(int)gameMode, puzzleDiffi, level];
    }

    /// <summary>
    /// Reads or writes the star entry at the current game mode, difficulty and level, so
    /// current_SMEM_Param must already be set.
    /// </summary>
    public int CurrentPuzzleLevelStars
    {
        get { return puzzleLevelStars[(int)current_SMEM_Param.GameMode, difficulty, level]; }
        set { puzzleLevelStars[(int)current_SMEM_Param.GameMode, difficulty, level] = value; }
    }

    public int GiftGamePoints { get; private set; }
    public int GamePoints { get; private set; }

    /// <summary>
    /// Compared in InitializeCurrentValues to decide whether to reset; the constructor and
    /// ForceTrainingSessionRestart replace it with a new HA_DataID.
    /// </summary>
    HA_DataID LastPatientID;

    /// <summary>
    /// Start point of the "duration" value sent with each level-change analytics event.
    /// </summary>
    public System.DateTime lastTimeOfLevelChange;

    //-------------- Singleton
    void Awake()
    {
        MakeSingleton();
    }

    /// <summary>
    /// Only the first instance registers itself and is kept across scene loads.
    /// </summary>
    void MakeSingleton()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public IEnumerator InitializeCurrentValues(System.Action doneCallback)
    {
        var gameMode = HA_SMEM_Param.TrainModule2SMEMGameMode(UserDataSaver.instance.currentTrainModule);
        // False on the first run, when no parameter exists yet, so only the patient check can
        // trigger a reset then.
        bool gameModeChanged = current_SMEM_Param != null && current_SMEM_Param.GameMode != gameMode;
        var pat = HA_User.GetChoosen.patient;
        var curPatID = pat.patientID;

        if (LastPatientID != curPatID || gameModeChanged)
        {
            LastPatientID = curPatID;

            aSMEM_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aSMEM_Result_Collection.ForceTrainingSessionRestart();

            puzzleLevelStars = new SMEM_PuzzleLevelStars();

            // -1 marks "not downloaded"; the check after the download uses GamePoints still being
            // -1 to detect that the handler never ran.
            GamePoints = -1;
            difficulty = -1;
            level = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            current_SMEM_Param = null;

            // Downloaded points are scaled by 10 and small values dropped, e.g. 57 gives 5 and 15
            // gives 1, which becomes 0; the star table is restored and difficulty taken from it.
            System.Action<HA_SMEM_Param, int, SMEM_PuzzleLevelStars> downloadHandler = (downloadedParam, downloadedGamePoints, downloadedPLS) =>
            {
                aSMEM_Param_Collection.Add(downloadedParam);
                current_SMEM_Param = downloadedParam;

                GamePoints = downloadedGamePoints / 10;
                if (GamePoints < 2) GamePoints = 0;
                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;

                puzzleLevelStars.SetAllValues(downloadedPLS, current_SMEM_Param.StarsPerLevel);
                FindDifficultFromPuzzleLevelStars();
            };

            // Waits for the download; the handler may not be invoked, which the checks below
            // cover.
            yield return ObdaRo.SMEM_CMEM.GetTrainingContinueData(HA_User.GetChoosen.patient,
                UserDataSaver.instance.currentTrainModule,
                downloadHandler);
            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }


            // Falls back to the container's parameter for this patient and mode when no download
            // supplied one.
            if (current_SMEM_Param == null)
            {
                current_SMEM_Param = aSMEM_Param_Collection.GetParamForPatient(
                    HA_User.GetChoosen.patient,
                    gameMode);
            }

        }

        // SessionOverview
        yield return ObdaRo.AnyTrain<HA_SMEM_Param, HA_SMEM_Result, ObdaRo.SMEM_CMEMTrainNameReturner, SMEM_GameMode>
            .GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, gameMode, (numOnServer, sessionList) =>
            {
                // get last Session_Result_Overview for accessing last Difficulty and Level
                if (sessionList != null && sessionList.Count > 0)
                {
                    // Level 19, for example, gives difficulty 2 and level 3.
                    UserDataSaver.instance.lastSessionResult = sessionList[0];
                    difficulty = UserDataSaver.instance.lastSessionResult.Level / 8;
                    level = UserDataSaver.instance.lastSessionResult.Level % 8;
                }

                // A screening recommendation overrides both the parameter set and the start
                // position found above.
                if (UserDataSaver.instance.UseScreeningRecommendation()) // recomendation override current Difficulty Level
                {
                    var trainRecommendation = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                    // Sorts the stored reasons in place by ScreeningDate ascending, so the last
                    // element is the most recent screening.
                    trainRecommendation.Reasons.Sort((r1, r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));
                    var lastReason = trainRecommendation.Reasons[trainRecommendation.Reasons.Count - 1];
                    if (lastReason.Param<HA_SMEM_Param>() != null)
                    {
                        current_SMEM_Param = lastReason.Param<HA_SMEM_Param>();
                        aSMEM_Param_Collection.Add(current_SMEM_Param);
                    }
                    else
                    {
                        Debug.Log("Warning: lastReason.Param<HA_SMEM_Param>() is NULL");
                    }

                    // set start level
                    if (lastReason.StartLevel != null)
                    {
                        // StartLevel holds difficulty at index 0 and level at index 1.
                        difficulty = lastReason.StartLevel[0];
                        level = lastReason.StartLevel[1];
                    }
                }
            });

        // Still -1 only if neither the download, the session overview nor a recommendation set
        // them; training then starts at the first level.
        if (difficulty < 0)
        {
            difficulty = 0;
        }
        if (level < 0)
        {
            level = 0;
        }

        // Called only after both downloads and the clamping, so callers see final values.
        doneCallback();
    }

    /// <summary>
    /// Picks the highest difficulty that has any level with more than zero stars, e.g. stars only
    /// at difficulty 1 level 4 give difficulty 1; the loop variable shadows the level field, which
    /// stays unchanged.
    /// </summary>
    void FindDifficultFromPuzzleLevelStars()
    {
        for (int diffi = 3; diffi >= 0; diffi--) // search from highest to lowest 
        {
            for (int level = 0; level < 8; level++)
            {
                if (puzzleLevelStars[(int)current_SMEM_Param.GameMode, diffi, level] > 0)
                {
                    difficulty = diffi;
                    return;
                }
            }
        }
        difficulty = 0;
    }

    /// <summary>
    /// Creates the containers and an empty star table so every field is non-null before Awake or
    /// InitializeCurrentValues run.
    /// </summary>
    public SMEMDataSaver()
    {
        aSMEM_Result_Collection = new HA_SMEM_Result_Container();
        aSMEM_Param_Collection = new HA_SMEM_Param_Container();
        puzzleLevelStars = new SMEM_PuzzleLevelStars();
        LastPatientID = new HA_DataID();
    }

    /// <summary>
    /// The new result records the current difficulty, level, image set and star table.
    /// </summary>
    public HA_SMEM_Result CreateAndAppendResult(ObdaRo.IImgSet aTaskImg)
    {
        return aSMEM_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient,
            current_SMEM_Param,
            new SMEM_ResultConstructorArgs(difficulty, level, aTaskImg, puzzleLevelStars));
    }

    /// <summary>
    /// Scores the result against two thresholds, moves stars, level or difficulty, and saves. E.g.
    /// with StarsPerLevel 3, 2 stars and a win at level 5: a third star is recorded at level 5,
    /// then level becomes 6 with 0 stars and lckLevelUpNum is returned.
    /// </summary>
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_SMEM_Result currentResult, out float correctPercentLastLevel)
    {
        float correctThreshold = SMEMConst.CORRECT_PERCENT_STAR_UP;
        float failureThreshold = SMEMConst.CORRECT_PERCENT_STAR_DOWN;

        float correctPercentCurLevel = currentResult.GetCorrectPercent();
        // Read from the collection before this result is saved.
        correctPercentLastLevel = aSMEM_Result_Collection.CorrectPercentLastLevel;

        bool levelWon = correctPercentCurLevel >= correctThreshold;
        bool levelLost = correctPercentCurLevel < failureThreshold;

        int starCount = currentResult.CurrentPuzzleLevelStarCount;
        if (starCount < 0) starCount = 0;  // not saved yet

        HA_LevelChangeKind retKind = HA_LevelChangeKind.lckStay;

        if (levelWon)
        {
            if (starCount < current_SMEM_Param.StarsPerLevel)
            {
                retKind = HA_LevelChangeKind.lckStarUp;
                starCount++;
                // Writes the star at the old position first so a completed level keeps its full
                // count before level or difficulty moves on below.
                currentResult.SetPuzzleLevelStar(current_SMEM_Param.GameMode, difficulty, level, starCount);
            }

            if (starCount >= current_SMEM_Param.StarsPerLevel)
            {
                // Levels run 0–7, so level 7 can only advance by raising difficulty.
                if (currentResult.CurrentLevel < 7)
                {
                    retKind = HA_LevelChangeKind.lckLevelUpNum;
                    level++;
                    starCount = 0;
                }
                else if (currentResult.CurrentDifficulty < currentResult.numPuzzDiff - 1)
                {
                    retKind = HA_LevelChangeKind.lckDiffUp;
                    difficulty++;
                    level = 0;
                    starCount = 0;
                }
                else
                {
                    retKind = HA_LevelChangeKind.lckMaxReached;
                    starCount = 0;
                }
            }
        }

        // A loss removes a star first, then steps down a level, then a difficulty, and reports the
        // minimum at difficulty 0, level 0.
        if (levelLost)
        {
            if (starCount > 0)
            {
                retKind = HA_LevelChangeKind.lckStarDown;
                starCount--;
            }
            else if (currentResult.CurrentLevel > 0)
            {
                retKind = HA_LevelChangeKind.lckLevelDown;
                level--;
                starCount = 0;
            }
            else if (currentResult.CurrentDifficulty > 0)
            {
                retKind = HA_LevelChangeKind.lckDiffDown;
                difficulty--;
                level = 0;
                starCount = 0;
            }
            else
            {
                retKind = HA_LevelChangeKind.lckMinReached;
                starCount = 0;
            }
        }

        // Records the star count at the position after any change, then copies the result's whole
        // table into this object's table.
        currentResult.SetPuzzleLevelStar(current_SMEM_Param.GameMode, difficulty, level, starCount);
        puzzleLevelStars.SetAllValues(currentResult.PuzzleLevelStars, -1);

        // Points accumulate over the session and are sent with the save and the analytics event.
        GamePoints += currentResult.GamePoints;
        // Only level and difficulty changes, or reaching the maximum or minimum, are reported;
        // star moves are not.
        if (retKind != HA_LevelChangeKind.lckStay &&
            retKind != HA_LevelChangeKind.lckStarUp &&
            retKind != HA_LevelChangeKind.lckStarDown)
        {
            if (GlobalConst.IsInternetAvailable)
            {
                // Approximated from the birth year alone.
                int age = System.DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;

                var evtName = "SMEMlevelChange";

                var param = new Dictionary<string, object> { };
                param.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                param.Add("gender", "" + UserDataSaver.instance.choosenUser.patient.gender);
                param.Add("therapyReason", "" + UserDataSaver.instance.choosenUser.patient.therapyReason);
                param.Add("age", age);
                param.Add("age_div10", age / 10);
                param.Add("difficulty", currentResult.CurrentDifficulty);
                param.Add("level", currentResult.CurrentLevel);
                param.Add("levelChangeKind", "" + retKind);
                param.Add("aphasiaMode", "" + current_SMEM_Param.AphasiaMode);
                param.Add("gameMode", "" + current_SMEM_Param.GameMode);
                param.Add("starsPerLevel", current_SMEM_Param.StarsPerLevel);
                param.Add("gamePoints", GamePoints);
                // Whole seconds since the previous reported level change.
                param.Add("duration", UnityEngine.Mathf.RoundToInt((float)System.DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));

                Analytics.CustomEvent(evtName, param);
            }
            // Reset even without internet, so the next duration counts from this change.
            lastTimeOfLevelChange = System.DateTime.Now;
        }

        // Runs as a coroutine, so the method returns before saving finishes.
        StartCoroutine(Save_SMEM_Result());

        return retKind;
    }

    /// <summary>
    /// Saves every unsaved result together with the accumulated points and the game mode of the
    /// current training module.
    /// </summary>
    IEnumerator Save_SMEM_Result()
    {
        yield return aSMEM_Result_Collection.SaveAlleUnsaved(GamePoints,
            HA_SMEM_Param.TrainModule2SMEMGameMode(UserDataSaver.instance.currentTrainModule));
    }

    /// <summary>
    /// Registers the parameter set with the container and makes it the current one.
    /// </summary>
    public void UpdateCurrentParam(HA_SMEM_Param newParam)
    {
        aSMEM_Param_Collection.Add(newParam);
        current_SMEM_Param = newParam;
    }

    /// <summary>
    /// The next InitializeCurrentValues compares the patient against a new ID rather than the
    /// stored one.
    /// </summary>
    public void ForceTrainingSessionRestart()
    {
        LastPatientID = new HA_DataID();
    }

    public void HandleLogout()
    {
        imgPool = null;
        ForceTrainingSessionRestart();
    }

    /// <summary>
    /// MinValue when no result container exists.
    /// </summary>
    public System.DateTime FirstStartTime
    {
        get
        {
            if (aSMEM_Result_Collection != null)
                return aSMEM_Result_Collection.FirstStartTime;
            return System.DateTime.MinValue;
        }
    }

    /// <summary>
    /// MaxValue means no end time is known; e.g. a first start at 10:00 with TrainDuration 20 ends
    /// at 10:20.
    /// </summary>
    public System.DateTime TrainingEndTime
    {
        get
        {
            var firstStart = FirstStartTime;
            if (firstStart == System.DateTime.MinValue ||
                current_SMEM_Param == null ||
                current_SMEM_Param.TrainDuration <= 0)
                return System.DateTime.MaxValue;

            return firstStart.AddMinutes(current_SMEM_Param.TrainDuration);
        }
    }
    const string SMEM_SPEECH_IS_ON = "SMEM_SPEECH_IS_ON";
    public bool SpeechIsOn
    {
        get
        {
            // True when the setting has never been stored.
            return HaPlayerPrefs.GetBoolDefaultToTrue(SMEM_SPEECH_IS_ON); //default is on
        }

        set
        {
            HaPlayerPrefs.SetBool(SMEM_SPEECH_IS_ON, value);
        }
    }
}
