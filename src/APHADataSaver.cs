/*
 * Keeps one scene-surviving record of where the patient stands in APHA training: the module, group
 * and exercise, the current parameters, the game points and a star count tied to the latest
 * result. InitializeCurrentValues sets these values up. When the patient has changed, it clears
 * them and reloads them from the server. It then always lets the last session's level and any
 * screening recommendation override the group and exercise. CreateAndAppendResult records a result
 * at the current position. SwitchDifficulies_SaveResult reads the star count, moves the position
 * up or down and starts saving the unsaved results. FirstStartTime and TrainingEndTime work out
 * when the training session ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class APHADataSaver : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject, so all callers share
    /// this one object.
    /// </summary>
    public static APHADataSaver instance;


    /// <summary>
    /// Null after a patient change until the downloaded or container parameters are filled in.
    /// </summary>
    public HA_APHA_Param current_APHA_Param { get; private set; }

    HA_APHA_Result_Container aAPHA_Result_Collection;
    HA_APHA_Param_Container aAPHA_Param_Collection;

    /// <summary>
    /// Together with currentGroup and currentExercise this is the training position; group and
    /// exercise are -1 while InitializeCurrentValues is still loading.
    /// </summary>
    public GlobalConst.HA_TrainModule currentModule;
    public int currentGroup;
    public int currentExercise;

    /// <summary>
    /// These bound the module steps: at value 7 a step down gives lckMinReached, and at value 10 a
    /// step up gives lckMaxReached.
    /// </summary>
    const int FirstAPHAModuleValue = 7;
    const int LastAPHAModuleValue = 10;

    /// <summary>
    /// Turns the module enum into a zero-based index into the APHAConst tables, for example value 9
    /// gives 2.
    /// </summary>
    public int currentModuleNo { get { return (int)currentModule - 7; } }
    /// <summary>
    /// The table lookup only works while the module, group and exercise point to an existing entry.
    /// </summary>
    public APHAConst.TargetArea area { get { return APHAConst.APHATasks[currentModuleNo][currentGroup][currentExercise].area; } }
    public int currentExerciseNo { get { return APHAConst.APHATasks[currentModuleNo][currentGroup][currentExercise].exerciseNo; } }

    public bool showGiftPoints;
    /// <summary>
    /// InitializeCurrentValues compares this with the chosen patient's ID to decide whether to
    /// reset and reload.
    /// </summary>
    HA_DataID LastPatientID;
    public DateTime lastTimeOfLevelChange;
    /// <summary>
    /// The points loaded at start, kept apart from GamePoints so they can be shown as a gift when
    /// they are above 0.
    /// </summary>
    public int GiftGamePoints { get; private set; }
    public int GamePoints { get; private set; }
    /// <summary>
    /// Only valid for the module, group, exercise and patient stored below; CurrentStarsCount
    /// resets it to 0 when any of them differs.
    /// </summary>
    private int starCount;
    private int starCountGroup;
    private int starCountExercise;

    private HA_DataID starCountPatient = new HA_DataID();
    private GlobalConst.HA_TrainModule starCountModule = GlobalConst.HA_TrainModule.Unknown;

    /// <summary>
    /// SwitchDifficulies_SaveResult returns lckStay, the LevelDown, DiffDown and ModuleDown steps,
    /// lckMinReached, the LevelUpNum, DiffUp and ModuleUp steps, or lckMaxReached.
    /// </summary>
    public enum APHA_LevelChangeKind
    {
        lckStay,
        lckStarUp,
        lckStarDown,
        lckLevelUpNum,
        lckLevelUpImg,
        lckLevelDown,
        lckDiffUp,
        lckDiffDown,
        lckModuleUp,
        lckModuleDown,
        lckMaxReached,
        lckMinReached
    }


    private void Awake()
    {
        MakeSingleton();
    }

    private void MakeSingleton()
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


    public System.Collections.IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        // catch new user
        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID readPatID = pat.patientID;
        // The reset and download only happen when the chosen patient's ID differs from the last
        // one seen; otherwise the position and points stay as they are.
        if (LastPatientID != readPatID)
        {
            LastPatientID = readPatID;
            // Drops results of other patients and restarts the session, so the star count and
            // FirstStartTime start over.
            aAPHA_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aAPHA_Result_Collection.ForceTrainingSessionRestart();
            // The -1 and null values mark "not loaded", so the code after the download can tell
            // whether the callback ran.
            GamePoints = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            currentGroup = -1;
            currentExercise = -1;
            current_APHA_Param = null;

            // Stored points are divided by 10 with integer division, and anything below 2 becomes
            // 0. For example, 57 gives 5, while 15 gives 1, which is then set to 0.
            Action<HA_APHA_Param, int, int, int> DLParamCallback = (downloadedParam, downloadedGamePoints, downloadedLastGroup, downloadedLastExercise) =>
              {
                  aAPHA_Param_Collection.Add(downloadedParam);
                  current_APHA_Param = downloadedParam;
                  GamePoints = downloadedGamePoints / 10;
                  if (GamePoints < 2)
                      GamePoints = 0;
                  GiftGamePoints = GamePoints;
                  showGiftPoints = GiftGamePoints > 0;
                  currentGroup = downloadedLastGroup;
                  currentExercise = downloadedLastExercise;
              };
            yield return ObdaRo.APHA.GetTrainingContinueData(HA_User.GetChoosen.patient, currentModule, DLParamCallback);
            // If GamePoints is still -1 the callback never ran, so the patient starts with no
            // points and no gift.
            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }
            // Without a stored level, training starts at the first group and exercise.
            if (currentGroup == -1 || currentExercise == -1)
            {
                currentGroup = 0;
                currentExercise = 0;
            }

            // Without downloaded parameters, the container supplies the patient's parameters.
            if (current_APHA_Param == null)
                current_APHA_Param = aAPHA_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);

        }

        // This runs even for the same patient. The newest session of UserDataSaver's current
        // module sets the group and exercise from its level, which overrides the values loaded
        // above.
        yield return ObdaRo.APHA.GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, (numOnServer, sessionList) =>
        {
            if (sessionList != null && sessionList.Count > 0)
            {
                UserDataSaver.instance.lastSessionResult = sessionList[0];
                int currModNo = (int)UserDataSaver.instance.currentTrainModule - 7;
                int exNum = APHAConst.NumResultLevels(currModNo);
                APHAConst.GroupExerciseFromLevel(currModNo, UserDataSaver.instance.lastSessionResult.Level, out currentGroup, out currentExercise);
            }
            if (UserDataSaver.instance.UseScreeningRecommendation())
            {
                TrainingRecommendation recomm = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                // Sorts the reasons in place, oldest screening first, so the last element is the
                // newest screening.
                recomm.Reasons.Sort((r1, r2) => { return r1.ScreeningDate.CompareTo(r2.ScreeningDate); });
                RecommedationReason lastReason = recomm.Reasons[recomm.Reasons.Count - 1];
                if (lastReason.Param<HA_APHA_Param>() != null)
                {
                    current_APHA_Param = lastReason.Param<HA_APHA_Param>();
                    aAPHA_Param_Collection.Add(current_APHA_Param);
                }
                else
                {
                    Debug.Log("Warning: lastReason.Param<HA_APHA_Param>() is NULL");
                }
                if (lastReason.StartLevel != null)
                {
                    // StartLevel holds the group at index 0 and the exercise at index 1, and it
                    // overrides the session level.
                    currentGroup = lastReason.StartLevel[0];
                    currentExercise = lastReason.StartLevel[1];
                }
            }
        });
        // Runs only after both server requests have finished.
        doneCallback();
    }

    public APHADataSaver()
    {
        aAPHA_Result_Collection = new HA_APHA_Result_Container();
        aAPHA_Param_Collection = new HA_APHA_Param_Container();

        // set initial last patientID 
        LastPatientID = new HA_DataID();
    }

    /// <summary>
    /// The result takes the current position and parameters, so InitializeCurrentValues should have
    /// set them first.
    /// </summary>
    public HA_APHA_Result CreateAndAppendResult()
    {
        return aAPHA_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_APHA_Param, new APHA_ResultConstructorArgs(currentModule, currentGroup, currentExercise));
    }

    // sets the new level, reports a level change and saves the results
    public APHA_LevelChangeKind SwitchDifficulies_SaveResult(HA_APHA_Result currentResult)
    {
        APHA_LevelChangeKind levChange = APHA_LevelChangeKind.lckStay;
        if (CurrentStarsCount <= HA_APHA_Param.NumStarsForDown)
        {
            // Steps down first within the group, then to the last group, then to the previous
            // module; at the lowest point it resets the exercise and the stars to 0.
            if (currentResult.ResultExercise > 0)
            {
                levChange = APHA_LevelChangeKind.lckLevelDown;
                --currentExercise;
            }
            else if (currentResult.ResultGroup > 0)
            {
                levChange = APHA_LevelChangeKind.lckDiffDown;
                --currentGroup;
                currentExercise = 0;
            }
            else if ((int)currentResult.ResultModule > FirstAPHAModuleValue)
            {
                levChange = APHA_LevelChangeKind.lckModuleDown;
                currentModule -= 1;
                // The module change is copied to UserDataSaver, whose currentTrainModule is what
                // InitializeCurrentValues uses to look up sessions.
                UserDataSaver.instance.currentTrainModule = currentModule;
                currentGroup = 0;
                currentExercise = 0;
            }
            else
            {
                levChange = APHA_LevelChangeKind.lckMinReached;
                currentExercise = 0;
                // At both ends the stars are reset here directly. After the other moves, the next
                // result at the new position makes the getter reset them.
                CurrentStarsCount = 0;
            }
        }
        else if (CurrentStarsCount >= current_APHA_Param.NumTasksPerExercise)
        {
            // The step is decided by the result's own exercise and group; for example, a group of
            // 4 exercises allows steps up from exercises 0 to 2.
            if (currentResult.ResultExercise < APHAConst.NumExercisesInGroup(currentModuleNo, currentGroup) - 1)
            {
                levChange = APHA_LevelChangeKind.lckLevelUpNum;
                ++currentExercise;
            }
            else if (currentResult.ResultGroup < APHAConst.NUM_GROUPS_PER_MODULE[currentModuleNo] - 1)
            {
                levChange = APHA_LevelChangeKind.lckDiffUp;
                ++currentGroup;
                currentExercise = 0;
            }
            else if ((int)currentResult.ResultModule < LastAPHAModuleValue)
            {
                levChange = APHA_LevelChangeKind.lckModuleUp;
                currentModule += 1;
                UserDataSaver.instance.currentTrainModule = currentModule;
                currentGroup = 0;
                currentExercise = 0;
            }
            else
            {
                levChange = APHA_LevelChangeKind.lckMaxReached;
                CurrentStarsCount = 0;
            }
        }

        if (levChange != APHA_LevelChangeKind.lckStay)
        {
            // Points are added only when the level changes, and only then are analytics sent and
            // results saved.
            GamePoints += currentResult.GamePoints;
            if (GlobalConst.IsInternetAvailable)
            {
                // Age comes from the year only, so it can be one year too high before the
                // birthday.
                int age = System.DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
                Analytics.CustomEvent("APHAlevelChange", new Dictionary<string, object>()
                {   { "language", UserDataSaver.instance.choosenUser.patient.speech },
                    { "gender", UserDataSaver.instance.choosenUser.patient.gender.ToString() },
                    { "therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString() },
                    { "age", age },
                    { "age_div10", age / 10 },
                    { "module", currentResult.ResultModule.ToString() },
                    { "group", currentResult.ResultGroup },
                    { "exercise", currentResult.ResultExercise },
                    { "levelChangeKind", levChange.ToString() },
                    { "numTasks", currentResult.numTasks },
                    { "correctPercent", currentResult.CorrectPercent },
                    { "numTasksPerExercise", current_APHA_Param.NumTasksPerExercise },
                    { "gamePoints", GamePoints },
                    { "duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds) }
                });
            }
            lastTimeOfLevelChange = DateTime.Now;
            // Saving runs as a coroutine, so this method returns before the save has finished.
            StartCoroutine(Save_APHA_Result());
        }
        return levChange;
    }

    //Coroutine
    public System.Collections.IEnumerator Save_APHA_Result()
    {
        yield return aAPHA_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }
    public void UpdateCurrentParam(HA_APHA_Param newParam)
    {
        aAPHA_Param_Collection.Add(newParam);
        current_APHA_Param = newParam;
    }

    public void ForceTrainingSessionRestart()
    {
        // The next InitializeCurrentValues compares the chosen patient's ID against this new ID
        // instead of the old one.
        LastPatientID = new HA_DataID();
    }

    public void HandleLogout()
    {
        ForceTrainingSessionRestart();
    }

    // training duration related stuff

    public DateTime FirstStartTime
    {
        get
        {
            if (aAPHA_Result_Collection != null)
            {
                return aAPHA_Result_Collection.GetFirstStartTime();
            }
            else
            {
                return DateTime.MinValue;
            }
        }
    }

    public DateTime TrainingEndTime
    {
        get
        {
            DateTime startTime = FirstStartTime;
            // DateTime.MaxValue means no end: there is no complete result yet or the duration is 0
            // or less. For example, a start at 10:00 with 30 minutes ends at 10:30.
            if (startTime != DateTime.MinValue && current_APHA_Param != null && current_APHA_Param.TrainDuration > 0)
            {
                return startTime.AddMinutes(current_APHA_Param.TrainDuration);
            }
            else
            {
                return DateTime.MaxValue;
            }
        }
    }

    public int CurrentStarsCount
    {
        get
        {
            // The count belongs to the newest result's position and patient; when either differs
            // from the cached key, the cache is rekeyed and the count starts again at 0.
            HA_APHA_Result lastRes = aAPHA_Result_Collection.Last();
            if (starCountModule != lastRes.ResultModule || starCountGroup != lastRes.ResultGroup || starCountExercise != lastRes.ResultExercise || starCountPatient != UserDataSaver.instance.choosenUser.patient.patientID)
            {
                starCountModule = lastRes.ResultModule;
                starCountGroup = lastRes.ResultGroup;
                starCountExercise = lastRes.ResultExercise;
                starCountPatient = UserDataSaver.instance.choosenUser.patient.patientID;
                starCount = 0;
            }
            return starCount;
        }
        set
        {
            starCount = value;
        }
    }

}
