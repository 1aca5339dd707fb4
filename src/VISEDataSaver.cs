/*
 * Holds the VISE training state that outlives scene loads as a single persistent object: the
 * current parameter set, the selected difficulty and level, a star grid per difficulty and level,
 * and game points. InitializeCurrentValues runs when a session is entered. On a patient change it
 * first resets everything and downloads continuation data through ProcessTrainingContinueData. It
 * then takes difficulty and level from the latest session overview, and a screening recommendation
 * can override both. After each answer, SwitchDifficulies_SaveResult moves stars, level or
 * difficulty, logs analytics for real level changes, and starts saving unsaved results.
 */
using ObdaRo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Current answers from the server
/// (will be saved right before, at or after an answer
/// or when internet comes)
/// </summary>
public class VISEDataSaver : MonoBehaviour
{
    /// <summary>
    /// Set by MakeSingleton to the first instance that wakes; any later copy destroys its own game
    /// object instead.
    /// </summary>
    public static VISEDataSaver instance;

    HA_VISE_Result_Container aVISE_Result_Collection;
    HA_VISE_Param_Container  aVISE_Param_Collection;
    public HA_VISE_Param current_VISE_Param { get; private set; }

    public ImgPool_SMEM_CMEM_ATFO_VISE imagesToMatchPool   = null;
    public ImgPool_SMEM_CMEM_ATFO_VISE imagesToRotatePool  = null;
    public ImgPool_SMEM_CMEM_ATFO_VISE imagesForCrazyPool  = null;
    public VISEConst.VISE_Difficulty   difficulty = VISEConst.VISE_Difficulty.Basics;
    public int level = 0;

    /// <summary>
    /// Star grid indexed by difficulty and level, with level 0 to 7, matching the modulo 8 in
    /// InitializeCurrentValues. The level select scene treats a negative count as a locked level.
    /// </summary>
    VISE_PuzzleLevelStars puzzleLevelStars;
    public int GetPuzzleLevelStars(VISEConst.VISE_Difficulty puzzleDiffi, int level)
    {
        return this.puzzleLevelStars[(int)puzzleDiffi,level];
    }

    /// <summary>
    /// Uses the current difficulty and level fields, so both must already point at the wanted cell
    /// before reading or writing.
    /// </summary>
    public int CurrentPuzzleLevelStars
    {
        get
        {
            return this.puzzleLevelStars[(int)difficulty, level];
        }
        set
        {
            this.puzzleLevelStars[(int)difficulty, level] = value;
        }
    }

    public bool showGiftPoints;

    public int GiftGamePoints { get; private set; }
    public int GamePoints     { get; private set; }

    /// <summary>
    /// Compared with the chosen patient's ID in InitializeCurrentValues; only a difference triggers
    /// the full reset and download.
    /// </summary>
    HA_DataID            LastPatientID;
    /// <summary>
    /// Start point for the analytics duration, reset on every level, difficulty, minimum or maximum
    /// change.
    /// </summary>
    public DateTime lastTimeOfLevelChange;


    #region Singleton
    void Awake()
    {
        MakeSingleton();
    }

    /// <summary>
    /// A duplicate that wakes later is destroyed and returns early, so the first instance keeps its
    /// state across scene loads.
    /// </summary>
    void MakeSingleton()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    #endregion

    /// <summary>
    /// Callback for VISE.GetTrainingContinueData. Downloaded points are divided by 10 and anything
    /// below 2 is dropped: 15 gives 1 and so 0, while 25 gives 2. The same value becomes the gift
    /// points.
    /// </summary>
    private void ProcessTrainingContinueData(HA_VISE_Param downloadedParam, int downloadedGamePoints, VISE_PuzzleLevelStars downloadedPLS)
    {
        aVISE_Param_Collection.Add(downloadedParam);
        this.current_VISE_Param = downloadedParam;
        this.GamePoints = downloadedGamePoints/10;
        if (this.GamePoints < 2)
            this.GamePoints = 0;
        this.GiftGamePoints = this.GamePoints;
        this.showGiftPoints = this.GiftGamePoints > 0;
        this.puzzleLevelStars.SetAllValues(downloadedPLS);
        // Sets only the difficulty; the level is chosen later from the session overview or a
        // recommendation.
        FindDifficultFromPuzzleLevelStars();
    }

    /// <summary>
    /// Coroutine with two waits in a row, the optional download and then the session overview.
    /// doneCallback runs only after both finish, so callers must wait for it before reading
    /// difficulty, level or parameters.
    /// </summary>
    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        #region Jump to currently supposed Difficulty & Level
        // Make sure that w have the results, if necessary
        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID PatiendID = pat.patientID;
        if (LastPatientID != PatiendID)
        {
            LastPatientID = PatiendID;

            // Drops results of other patients and forces a new training session before any new
            // data arrives.
            aVISE_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aVISE_Result_Collection.ForceTrainingSessionRestart();

            puzzleLevelStars = new VISE_PuzzleLevelStars();
            // A value of -1 marks that no continuation data has been processed yet; the check
            // after the download relies on it.
            GamePoints = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            current_VISE_Param = null;

            yield return VISE.GetTrainingContinueData(
                HA_User.GetChoosen.patient, ProcessTrainingContinueData);
            // Still -1 means the download callback never ran, so points fall back to zero and no
            // gift points are shown.
            if (GamePoints == -1)
            {
                GamePoints = 0; GiftGamePoints = 0; showGiftPoints = false;
            }

            // get Params from memory, if not already there
            if (current_VISE_Param == null)
            {
                // Falls back to the locally held parameter collection when the download supplied
                // no parameter.
                current_VISE_Param = aVISE_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        // Asks for the newest session overview. Its Level packs difficulty and level as difficulty
        // times 8 plus level, so 19 gives difficulty 2 and level 3.
        yield return AnyTrain<HA_VISE_Param, HA_VISE_Result, VISETrainNameReturner, int>.GetSessionsOverview(
            pat, 1, 0, 
            UserDataSaver.instance.currentTrainModule, // VISE
            0,
            delegate(int numOnServer, List<Session_Result_Overview> sessionList)
            {
                if (sessionList != null && sessionList.Count > 0)
                {
                    UserDataSaver.instance.lastSessionResult = sessionList[0];
                    this.difficulty = (VISEConst.VISE_Difficulty)(UserDataSaver.instance.lastSessionResult.Level / 8);
                    this.level = UserDataSaver.instance.lastSessionResult.Level % 8;
                }
                // override with Recommendation if Param or Level have been recommended
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    // Runs after the overview values, so a recommendation overrides both the
                    // parameter and the start position. Reasons are sorted by screening date
                    // first.
                    TrainingRecommendation trAr1 = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                    trAr1.Reasons.Sort((RecommedationReason r1, RecommedationReason r2) => { return r1.ScreeningDate.CompareTo(r2.ScreeningDate); });
                    RecommedationReason r = trAr1.Reasons[trAr1.Reasons.Count - 1]; // last Reason -> most recent Screening
                    if (r.Param<HA_VISE_Param>() != null)
                    {
                        this.current_VISE_Param = r.Param<HA_VISE_Param>();
                        aVISE_Param_Collection.Add(current_VISE_Param);
                    }
                    else
                        Debug.Log("Warning: lastReason.Param<HA_VISE_Param>() is NULL");
                    if (r.StartLevel != null)
                    {
                        // StartLevel holds the difficulty at index 0 and the level at index 1.
                        this.difficulty = (VISEConst.VISE_Difficulty)r.StartLevel[0]; this.level = r.StartLevel[1];
                    }
                }
            });
        #endregion

        doneCallback();
        yield break;
    }

    /// <summary>
    /// Scans difficulties from 4 down to 0 and picks the highest one with any level holding more
    /// than zero stars. With no stars anywhere it falls back to Basics.
    /// </summary>
    private void FindDifficultFromPuzzleLevelStars()
    {
        for (int d = 4; d >= 0; d--)
        {
            for (int l = 0; l < 8; l++)
            {
                if (puzzleLevelStars[d, l] > 0)
                {
                    difficulty = (VISEConst.VISE_Difficulty)d;
                    return;
                }
            }
        }
        this.difficulty = VISEConst.VISE_Difficulty.Basics;
    }

    public class GiveStarsLevelResult
    {
        public int newStarsNum = 0;
        public bool didGoPastHalfMaxLevel = false;
        public bool didGoPastMaxLevel = false;
        public bool didReachMaxDifficultyUp = false;
    };

    // Constructor
    public VISEDataSaver()
    {
        // Will be saved
        this.aVISE_Result_Collection = new HA_VISE_Result_Container();

        // Will be downloaded
        this.aVISE_Param_Collection = new HA_VISE_Param_Container();

        // Will be downloaded
        this.puzzleLevelStars = new VISE_PuzzleLevelStars();

        // Starts with a fresh ID, so the first InitializeCurrentValues with a chosen patient
        // compares unequal and loads data.
        this.LastPatientID    = new HA_DataID(); // invalid ID
    }

    // -------------------------------------------------------- Result Methods

    public HA_VISE_Result CreateAndAppendResult(ObdaRo.IImgSet aTaskImg)
    {
        // The new result takes a snapshot of the current difficulty, level and star grid, which
        // SwitchDifficulies_SaveResult later reads back from it.
        return this.aVISE_Result_Collection.CreateAndAppendResult(
            HA_User.GetChoosen.patient, this.current_VISE_Param, 
            new VISE_ResultConstructorArgs(this.difficulty, this.level, aTaskImg, this.puzzleLevelStars));
    }


    /// <summary>
    /// To be called just after (!) an answer was given.
    /// 
    /// - Switches to different stars, level or difficulty, if certain criteria are met
    ///
    /// - Saves the Result on the server.
    /// </summary>
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(
        HA_VISE_Result currentResult, out float correctPercentLastLevel)
    {
        // At Basics the percentage of this result counts as the last level's percentage; otherwise
        // the collection's stored value is used.
        float correctPercent = currentResult.GetCorrectPercent();
        if (currentResult.CurrentDifficulty == VISEConst.VISE_Difficulty.Basics)
            correctPercentLastLevel = correctPercent;
        else
            correctPercentLastLevel = this.aVISE_Result_Collection.CorrectPercentLastLevel;

        // The green test uses at or above the up threshold, and the yellow test uses below the
        // down threshold.
        bool greenStarAchieved = (correctPercent >= VISEConst.CORRECT_PERCENT_STAR_UP);
        bool yellowStarAchieved = (correctPercent < VISEConst.CORRECT_PERCENT_STAR_DOWN);

        var OldStarCountOnThisLevel = currentResult.CurrentPuzzleLevelStarCount;
        HA_LevelChangeKind levChKind = HA_LevelChangeKind.lckStay;
        if (greenStarAchieved)//NEW Level up decission system 
        {
            // Basics always needs 2 stars; other difficulties use the parameter's StarsPerLevel.
            int maxStarNumber = (currentResult.CurrentDifficulty == VISEConst.VISE_Difficulty.Basics)
                ?  2
                : this.current_VISE_Param.StarsPerLevel;
            if (OldStarCountOnThisLevel < maxStarNumber)
            {
                levChKind = HA_LevelChangeKind.lckStarUp;
                OldStarCountOnThisLevel++;
                // Records the earned star at the position before any level change, so it stays
                // visible on the finished level.
                currentResult.SetPuzzleLevelStar(this.difficulty, this.level, OldStarCountOnThisLevel);
            }

            // Also true when the count was already at the maximum without an increment. With
            // StarsPerLevel 3, a count of 2 becomes 3, then level 4 moves to 5 with a count of 0.
            if (OldStarCountOnThisLevel >= maxStarNumber)
            {
                // Levels run 0 to 7; after level 7 the next difficulty starts at level 0, and at
                // Crazy the patient stays put.
                if (currentResult.CurrentLevel < 7)
                {
                    levChKind = HA_LevelChangeKind.lckLevelUpNum;
                    this.level++;
                    OldStarCountOnThisLevel = 0;
                }
                else if ((int)currentResult.CurrentDifficulty < (int)VISEConst.VISE_Difficulty.Crazy)
                {
                    levChKind = HA_LevelChangeKind.lckDiffUp;
                    this.difficulty = this.difficulty + 1;
                    this.level = 0; OldStarCountOnThisLevel = 0;
                }
                else
                {
                    // At level 7 of Crazy there is nowhere higher; the count resets and the
                    // position stays.
                    levChKind = HA_LevelChangeKind.lckMaxReached;
                    OldStarCountOnThisLevel = 0;
                } // Already at Maxlevel -> stay
            }
        }

        // Runs after the green branch and works on the count that branch may have changed.
        if (yellowStarAchieved)//Old star down decission
        {
            if (OldStarCountOnThisLevel > 0)
            {
                levChKind = HA_LevelChangeKind.lckStarDown;
                OldStarCountOnThisLevel--;
            }
            else if (currentResult.CurrentLevel > 0)
            {
                levChKind = HA_LevelChangeKind.lckLevelDown;
                this.level--;
                OldStarCountOnThisLevel = 0;
            }
            else if (currentResult.CurrentDifficulty > VISEConst.VISE_Difficulty.Basics)
            {
                levChKind = HA_LevelChangeKind.lckDiffDown;
                this.difficulty = this.difficulty - 1;
                this.level = 0; OldStarCountOnThisLevel = 0;
            }
            else
            {
                levChKind = HA_LevelChangeKind.lckMinReached;
                OldStarCountOnThisLevel = 0;
            }
        }

        // Writes the final count at the possibly new position, then copies the result's whole grid
        // back into this object.
        currentResult.SetPuzzleLevelStar(
            this.difficulty, this.level, OldStarCountOnThisLevel);
        this.puzzleLevelStars.SetAllValues(currentResult.PuzzleLevelStars);

        this.GamePoints += currentResult.GamePoints;
        
        // LevelChange analytics
        if (levChKind != HA_LevelChangeKind.lckStay && levChKind != HA_LevelChangeKind.lckStarUp && levChKind != HA_LevelChangeKind.lckStarDown)
        {
            // Analytics fire only for level or difficulty changes and for reaching the minimum or
            // maximum, and only with internet.
            if (GlobalConst.IsInternetAvailable)
            {
                int age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
                string evntName = "VISElevelChange";
                var dict = new System.Collections.Generic.Dictionary<string, object>();
                dict.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                dict.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                dict.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                dict.Add("age", age);
                dict.Add("age_div10", age/10);
                dict.Add("difficulty", currentResult.CurrentDifficulty);
                dict.Add("level", currentResult.CurrentLevel);
                dict.Add("levelChangeKind", levChKind.ToString());
                dict.Add("imagesPercent", current_VISE_Param.PercentageImages);
                dict.Add("mathPercent", current_VISE_Param.PercentageMath);
                dict.Add("moneyPercent", current_VISE_Param.PercentageMoney);
                dict.Add("rotatePercent", current_VISE_Param.PercentageRotation);
                dict.Add("starsPerLevel", current_VISE_Param.StarsPerLevel);
                dict.Add("dragMode", current_VISE_Param.DragMode);
                dict.Add("gamePoints", this.GamePoints);
                // Whole seconds since the previous logged level change.
                dict.Add("duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(this.lastTimeOfLevelChange).TotalSeconds));

                UnityEngine.Analytics.Analytics.CustomEvent(evntName, dict);
            }
            // Updated even without internet, so the next duration is measured from this change.
            this.lastTimeOfLevelChange = DateTime.Now;
        }

        // Saving runs as a coroutine, so this method returns the change kind before the upload
        // finishes.
        StartCoroutine(this.Save_VISE_Result());

        return levChKind;
    }

    public IEnumerator Save_VISE_Result()
    {
        // Saves every unsaved result together with the current game points.
        yield return aVISE_Result_Collection.SaveAlleUnsaved(this.GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_VISE_Param newParam)
    {
        aVISE_Param_Collection.Add(newParam);
        this.current_VISE_Param = newParam;
    }

    public void ForceTrainingSessionRestart()
    {
        // Replacing the ID forces the full reset and download on the next InitializeCurrentValues,
        // provided the patient's ID differs from a fresh HA_DataID.
        LastPatientID = new HA_DataID(); // invalidate
    }

    public void HandleLogout()
    {
        // Clears the image pools, then forces a restart so that the next user starts with fresh
        // data.
        this.imagesToMatchPool = null;
        this.imagesToRotatePool = null;
        this.imagesForCrazyPool = null;

        ForceTrainingSessionRestart();
    }

    public DateTime FirstStartTime
    {
        get
        {
            if (aVISE_Result_Collection != null)
                return aVISE_Result_Collection.FirstStartTime;
            else
                return DateTime.MinValue;
        }
    }

    public DateTime TrainingEndTime
    {
        get
        {
            DateTime sTime = FirstStartTime;
            // Returns MaxValue when start time, parameter or a positive duration is missing.
            // Otherwise, with a TrainDuration of 30, the end is 30 minutes after the first start.
            if (sTime == DateTime.MinValue
                || this.current_VISE_Param == null
                || this.current_VISE_Param.TrainDuration<=0)
                return DateTime.MaxValue;
            else
                return sTime.AddMinutes(this.current_VISE_Param.TrainDuration);
        }
    }
}
