/*
 * Keeps one object alive across scenes that holds the puzzle training state for the logged-in
 * patient: the current parameter set, difficulty and level, the star grid, game points and an
 * adaptive find-time limit. InitializeCurrentValues must run before training. When the chosen
 * patient differs from LastPatientID, it resets everything and downloads continue data. On every
 * call it then reads the latest session, which a screening recommendation may override. After each
 * puzzle, SwitchDifficulies_SaveResult turns the result's correct percentage into a star, level or
 * difficulty change, sends an analytics event on real changes and starts saving.
 * ForceTrainingSessionRestart and HandleLogout make the next initialization reload.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using ObdaRo;

public class ATFODataSaver : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy their own GameObject in
    /// MakeSingleton.
    /// </summary>
    public static ATFODataSaver instance;
    public class GiveStarsLevelResult
    {
        public int newStarsNum;
        public bool didGoPastHalfMaxLevel;
        public bool didGoPastMaxLevel;
        public bool didReachMaxDifficultyUp;
    }

    /// <summary>
    /// Created in the constructor and pruned to the new patient whenever the patient changes.
    /// </summary>
    private HA_ATFO_Result_Container aATFO_Result_Collection;
    private HA_ATFO_Param_Container aATFO_Param_Collection;
    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE imgPool;
    public int difficulty; //holds actual Difficulty for the puzzle presentation
    public int level; //holds actual level for the puzzle presentation

    public HA_ATFO_Param current_ATFO_Param
    {
        get;
        private set;
    }

    private ATFO_PuzzleLevelStars puzzleLevelStars; //holds all puzzlepoints

    /// <summary>
    /// get start result of a level
    /// </summary>
    public int GetPuzzleLevelStars( int puzzleDiffi, int level )
    {
        // The select scene treats a negative value as a locked level and zero or more as unlocked.
        return puzzleLevelStars[puzzleDiffi, level];
    }

    /// <summary>
    /// gets the start result of the current level
    /// </summary>
    public int CurrentPuzzleLevelStars
    {
        // Reads and writes the cell at the current difficulty and level, so both fields must be
        // set first; the select scene uses the setter to clear stars.
        set { puzzleLevelStars[difficulty, level] = value; }
        get { return puzzleLevelStars[difficulty, level]; }
    }

    /// <summary>
    /// Stays -1 while a reload is in progress until the download callback or the fallback at the
    /// end of the reload sets it.
    /// </summary>
    public int GiftGamePoints { get; private set; }   // The game points that were reached at the beginning of the session
    public int GamePoints { get; private set; }       // The game points that were reached so far in the session

    public bool showGiftPoints;

    private HA_DataID LastPatientID; //holds ID of last patient we already took Result and Params for. Need to check if another patient gets logged in to take the new patient's Result and Params

    /// <summary>
    /// Used as the start point for the "duration" analytics value. It is updated on every non-star
    /// change, even when no event is sent.
    /// </summary>
    public DateTime lastTimeOfLevelChange;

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

    /// <summary>
    /// Coroutine that fills all per-patient state and then calls doneCallback. Both yields complete
    /// before the callback, so difficulty and level are never negative when it runs.
    /// </summary>
    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        HA_Patient pat = HA_User.GetChoosen.patient;
        if (LastPatientID != pat.patientID)
        {
            LastPatientID = pat.patientID;
            aATFO_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aATFO_Result_Collection.ForceTrainingSessionRestart();
            puzzleLevelStars = new ATFO_PuzzleLevelStars();

            // -1 acts as a sentinel: if it is still -1 after the download, the callback never ran.
            GamePoints = -1;
            difficulty = -1;
            level = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;

            current_ATFO_Param = null;
            Action<HA_ATFO_Param, int, ATFO_PuzzleLevelStars> downloadedResultCallback = (downloadedParam, downloadedGamePoints, downloadedPLS) =>
            {
                aATFO_Param_Collection.Add(downloadedParam);
                current_ATFO_Param = downloadedParam;

                // Integer division: a server value of 57 gives 5 points, and 19 gives 1, which the
                // next check turns into 0.
                GamePoints = downloadedGamePoints / 10;

                //Show button to get game points as gift, which appear behind a chest, only of more the 1 game point (or less than 20 game points as server data)
                if (GamePoints < 2)
                    GamePoints = 0;
                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;

                //set global variables from training continue data
                puzzleLevelStars = downloadedPLS;

                // Only the difficulty comes from the stars. Level stays -1 here, so it becomes 0
                // later unless the session overview or a recommendation sets it.
                FindDifficultFromPuzzleLevelStars();
                return;
            };

            yield return ATFO.GetTrainingContinueData(HA_User.GetChoosen.patient, downloadedResultCallback);

            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }

            // Without downloaded data, the parameter set comes from the local container for this
            // patient.
            if (current_ATFO_Param == null)
            {
                current_ATFO_Param = aATFO_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        // Runs even for an unchanged patient, so difficulty and level are re-read from the newest
        // session each time.
        yield return AnyTrain<HA_ATFO_Param, HA_ATFO_Result, ATFOTrainNameReturner, int>.GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, 0, (numOnServer, sessionList) =>
        {
            if (sessionList != null && sessionList.Count>0)
            {
                UserDataSaver.instance.lastSessionResult = sessionList[0];
                // The stored level is a combined index; with N levels per difficulty, a value of
                // 2N+3 gives difficulty 2 and level 3.
                difficulty = UserDataSaver.instance.lastSessionResult.Level / ATFOConst.NUM_LEVELS_PER_DIFFICULTY;
                level = UserDataSaver.instance.lastSessionResult.Level % ATFOConst.NUM_LEVELS_PER_DIFFICULTY;
            }
            if (UserDataSaver.instance.UseScreeningRecommendation())
            {
                TrainingRecommendation recom = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                // Sorting ascending by screening date puts the newest reason last. The sort
                // reorders the recommendation's own list.
                recom.Reasons.Sort((r1, r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));
                RecommedationReason lastReason = recom.Reasons[recom.Reasons.Count - 1];
                if (lastReason.Param<HA_ATFO_Param>() != null)
                {
                    current_ATFO_Param = lastReason.Param<HA_ATFO_Param>();
                    aATFO_Param_Collection.Add(current_ATFO_Param);
                } else
                {
                    Debug.Log("Warning: lastReason.Param<HA_ATFO_Param>() is NULL");
                }
                if (lastReason.StartLevel != null)
                {
                    // StartLevel holds the difficulty first and the level second, and overrides
                    // the values from the session.
                    difficulty = lastReason.StartLevel[0];
                    level = lastReason.StartLevel[1];
                }
            }
        });

        // Clamps the -1 markers, left when no data set them, to the first difficulty and level.
        if (difficulty < 0)
        {
            difficulty = 0;
        }
        if (level < 0)
        {
            level = 0;
        }

        doneCallback();
    }

    /// <summary>
    /// Scans difficulties from 3 down to 0 and takes the first one with any level above zero stars.
    /// For example, stars only at difficulty 1, level 5 give difficulty 1. With no stars anywhere,
    /// it gives 0.
    /// </summary>
    private void FindDifficultFromPuzzleLevelStars()
    {
        //search from most difficult onwards
        for (int downTo3 = 3; downTo3 >= 0; downTo3--)
        {
            for (int jTo7 = 0; jTo7 < ATFOConst.NUM_LEVELS_PER_DIFFICULTY; jTo7++)
            {
                if (puzzleLevelStars[downTo3, jTo7] > 0)
                {
                    difficulty = downTo3;
                    return;
                }
            }
        }
        difficulty = 0;
    }

    /// <summary>
    /// Builds the containers and an empty star grid, so both exist before any initialization call.
    /// </summary>
    public ATFODataSaver()
    {
        aATFO_Result_Collection = new HA_ATFO_Result_Container();
        aATFO_Param_Collection = new HA_ATFO_Param_Container();
        puzzleLevelStars = new ATFO_PuzzleLevelStars();
        LastPatientID = new HA_DataID();
    }

    /// <summary>
    /// Hands the current difficulty, level and star grid to the new result, so the result must be
    /// created before SwitchDifficulies_SaveResult changes them.
    /// </summary>
    public HA_ATFO_Result CreateAndAppendResult(ObdaRo.IImgSet aTaskImg)
    {
        return aATFO_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_ATFO_Param,
            new ATFO_ResultConstructorArgs(difficulty, level, aTaskImg, puzzleLevelStars));
    }
    /// <summary>
    /// -1 means no limit is active. Otherwise the limit is 95% of the median errorless find time in
    /// milliseconds.
    /// </summary>
    public int timeLimit = -1;
    List<int> findTimeList;


    /// <summary>
    /// Runs once per finished puzzle. It updates difficulty, level, stars, points and the time
    /// limit, and returns the kind of change. goldenStarsToShow is the star count to display, which
    /// is 0 after a demotion.
    /// </summary>
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_ATFO_Result currentResult, out float correctPercentLastLevel,out int goldenStarsToShow)
    {
        // Only rounds without a wrong choice feed the median, so a slow, error-prone round cannot
        // raise the limit.
        if (currentResult.NumWrongChoices == 0)
            AddToFindTimeList(currentResult.FindtimeMS);
        currentResult.WantedFindtimeMS = timeLimit;

        var correctPercentCurrLevel = currentResult.GetCorrectPercent();
        correctPercentLastLevel = aATFO_Result_Collection.CorrectPercentLastLevel;

        bool shouldStepUp = correctPercentCurrLevel >= ATFOConst.CORRECT_PERCENT_STAR_UP;
        bool shouldStepDown = correctPercentCurrLevel < ATFOConst.CORRECT_PERCENT_STAR_DOWN;

        int numStars = currentResult.CurrentPuzzleLevelStarCount;
        goldenStarsToShow = numStars;
        Debug.Log(string.Format("SwitchDifficulies_SaveResult: stepUp={0}, stepDown={1}, currentStars on start={2}", shouldStepUp.ToString(), shouldStepDown.ToString(), numStars));
        HA_LevelChangeKind lckRetValue = HA_LevelChangeKind.lckStay;

        if (shouldStepUp)
        {
            //first cge num remaining sterns EVENTUALLY
            {
                //first check if we are le max: maxlevel is 4 in case of visual training
                var maxLevelInThisDifficulty = ATFOConst.NUM_LEVELS_PER_DIFFICULTY;
                if (difficulty == 1 /* is visual training*/
                    && current_ATFO_Param.AphasiaMode != ATFO_AphasiaMode.amUnknown)
                {
                    maxLevelInThisDifficulty = 4;
                }

                // Any later level-completion branch replaces lckStarUp, so a star-up is only
                // reported while the level is not yet finished.
                if (numStars < current_ATFO_Param.StarsPerLevel)
                {
                    lckRetValue = HA_LevelChangeKind.lckStarUp;
                    numStars++;
                    currentResult.CurrentPuzzleLevelStarCount = numStars;
                    goldenStarsToShow = numStars;
                }

                //if reached level up
                if (numStars >= current_ATFO_Param.StarsPerLevel)
                {
                    // Stars start again from zero for the next level or for a retry under a new
                    // limit.
                    numStars = 0;
                    //check s p e e d
                    if (currentResult.WantedFindtimeMS > 0
                        && FindTimeListMedian * 0.95f > currentResult.WantedFindtimeMS)
                    {
                        lckRetValue = HA_LevelChangeKind.lckTimelimitMissed;
                        ResetTimeLimit(-1);
                    }
                    else if (currentResult.CurrentLevel < maxLevelInThisDifficulty - 1)
                    {
                        // The first completion with time limits switched on sets a limit and keeps
                        // the level, so the patient must finish it again under the limit. Example:
                        // a median of 5000 gives 4750. If there are no errorless times, the median
                        // is -1, which rounds to -1, so the limit stays off.
                        if (current_ATFO_Param.WithTimelimit && this.timeLimit == -1)
                        {
                            int median = Mathf.RoundToInt(FindTimeListMedian * 0.95f);
                            ResetTimeLimit(median);
                            lckRetValue = HA_LevelChangeKind.lckTimelimitEnabled;
                        } else
                        {
                            // Completing level N/2 - 1 (level 3 when N is 8) reports the image
                            // variant of the level-up.
                            if( currentResult.CurrentLevel == (ATFOConst.NUM_LEVELS_PER_DIFFICULTY / 2) - 1)
                            lckRetValue = HA_LevelChangeKind.lckLevelUpImg;
                        else
                            lckRetValue = HA_LevelChangeKind.lckLevelUpNum;
                        // Runs after either return kind is chosen; only the return value depends
                        // on the half-way check.
                        level++;
                        ResetTimeLimit(-1);
                        }
                    } else
                    {
                        // The result's numPuzzDiff bounds how many difficulties exist; below the
                        // last one, play moves to level 0 of the next difficulty.
                        if (currentResult.CurrentDifficulty < currentResult.numPuzzDiff - 1)
                        {
                            lckRetValue = HA_LevelChangeKind.lckDiffUp;
                            difficulty++;
                            level = 0;
                            ResetTimeLimit(-1);
                        } else
                        {
                            // At the top level a limit is switched on once if wanted and none is
                            // active; otherwise any limit is cleared, so repeated completions
                            // alternate.
                            lckRetValue = HA_LevelChangeKind.lckMaxReached;
                            if (current_ATFO_Param.WithTimelimit && this.timeLimit == -1)
                            {
                                int median = Mathf.RoundToInt(FindTimeListMedian * 0.95f);
                                ResetTimeLimit(median);
                            } else
                            {
                                ResetTimeLimit(-1);
                            }
                        }
                    }
                }
            }
        }
        if (shouldStepDown)
        {
            //first decr. stars EVENTUALLY
            {
                // Dropping from one star to zero demotes in the same round, which replaces
                // lckStarDown; a star-down is only reported while stars remain.
                if (numStars > 0)
                {
                    lckRetValue = HA_LevelChangeKind.lckStarDown;
                    numStars--;
                    currentResult.CurrentPuzzleLevelStarCount = numStars;
                    goldenStarsToShow = numStars;
                }
                //if ran to zero stars->levelDown
                if (numStars == 0)
                {
                    goldenStarsToShow = 0;
                    ResetTimeLimit(-1);
                    if (currentResult.CurrentLevel > 0)
                    {
                        lckRetValue = HA_LevelChangeKind.lckLevelDown;
                        level--;
                    } else
                    {
                        if (currentResult.CurrentDifficulty > 0)
                        {
                            lckRetValue = HA_LevelChangeKind.lckDiffDown;
                            // A drop in difficulty starts at level 0 of the lower difficulty, not
                            // at its last level.
                            difficulty--;
                            level = 0;
                        } else
                        {
                            lckRetValue = HA_LevelChangeKind.lckMinReached;
                        }
                    }
                }
            }
        }
        Debug.Log(string.Format("leaving SwitchDifficulies_SaveResult with: difficulty={0}, level={1}, currentStars={2}, LevelChangeKind={3}"
            ,difficulty,level,numStars, lckRetValue.ToString()));

        // Writes numStars into the cell at the new position, so a level change leaves 0 there, and
        // then copies the grid so later results see it.
        currentResult.SetPuzzleLevelStar(difficulty, level, numStars);
        puzzleLevelStars = new ATFO_PuzzleLevelStars(currentResult.puzzleLevelStars);
        
        GamePoints += currentResult.GamePoints;

        // Analytics only counts level, difficulty, limit and bound changes, not single stars.
        if (lckRetValue != HA_LevelChangeKind.lckStay
            && lckRetValue != HA_LevelChangeKind.lckStarUp && lckRetValue != HA_LevelChangeKind.lckStarDown)
        {
            if (GlobalConst.IsInternetAvailable)
            {
                // Age is the difference in calendar years, so it can be one year too high before
                // the birthday.
                int age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;

                var eventName = "ATFOlevelChange";
                var eventParams = new Dictionary<string, object>();
                eventParams.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                eventParams.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                eventParams.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                eventParams.Add("age", age);
                eventParams.Add("age_div10", age / 10);
                // The result still carries the level from before this change, so the event records
                // where the change started.
                eventParams.Add("difficulty", currentResult.CurrentDifficulty);
                eventParams.Add("level", currentResult.CurrentLevel);
                eventParams.Add("levelChangeKind", lckRetValue.ToString());
                eventParams.Add("aphasiaMode", current_ATFO_Param.AphasiaMode.ToString());
                eventParams.Add("starsPerLevel", current_ATFO_Param.StarsPerLevel);
                eventParams.Add("gamePoints", GamePoints);
                eventParams.Add("duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(this.lastTimeOfLevelChange).TotalSeconds));

                Analytics.CustomEvent(eventName, eventParams);
            }
            lastTimeOfLevelChange = DateTime.Now;
        }

        // Saving runs as a separate coroutine and is not awaited; the return value is available at
        // once.
        StartCoroutine(Save_ATFO_Result());

        return lckRetValue;
    }

    public IEnumerator Save_ATFO_Result()
    {
        yield return aATFO_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_ATFO_Param newParam)
    {
        aATFO_Param_Collection.Add(newParam);
        current_ATFO_Param = newParam;
    }

    public void ForceTrainingSessionRestart()
    {
        // A fresh ID makes the patient check in InitializeCurrentValues reload everything.
        LastPatientID = new HA_DataID(); //trigger full restart after next LOGIN
    }

    public void HandleLogout()
    {
        imgPool = null;
        ForceTrainingSessionRestart();
    }
    #region Training Session Time Tracking
    public DateTime FirstStartTime
    {
        get
        {
            if (aATFO_Result_Collection != null)
            {
                return aATFO_Result_Collection.FirstStartTime;
            }
            return DateTime.MinValue;
        }
    }

    public DateTime TrainingEndTime
    {
        get
        {
            DateTime firstStartTime = FirstStartTime;
            // MaxValue means there is no end time. It applies when no results have started or the
            // duration is zero or negative; the parameter default is -30.
            if ( firstStartTime == DateTime.MinValue || current_ATFO_Param == null || current_ATFO_Param.TrainDuration <= 0)
            {
                return DateTime.MaxValue;
            }
            return firstStartTime.AddMinutes(current_ATFO_Param.TrainDuration);
        }
    }
    #endregion
    #region TimeLimit
    /// <summary>
    /// Also drops the collected find times, so the median for the next limit only uses rounds
    /// played after this reset.
    /// </summary>
    public void ResetTimeLimit(int newTimelimit)
    {
        timeLimit = newTimelimit;
        findTimeList = null;
        Debug.Log("ResetTimeLimit to " + timeLimit.ToString());
    }



    private void AddToFindTimeList(int findTimeMS)
    {
        if (findTimeList == null)
            findTimeList = new List<int>();
        findTimeList.Add(findTimeMS);
        Debug.Log("Findtime added: " + findTimeMS.ToString());
    }

    /// <summary>
    /// Rounded median of the collected errorless find times, or -1 when none are collected.
    /// </summary>
    private int FindTimeListMedian
    {
        get
        {
            if (findTimeList == null || findTimeList.Count == 0)
                return -1;

            return Mathf.RoundToInt(HAStatistics.Median(findTimeList));
        }
    }

    #endregion
}
