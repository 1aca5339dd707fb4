/*
 * Keeps one persistent Unity object that holds a patient's TIME training state: the current
 * parameters, difficulty and level, per-level star counts, game points and the unsaved results.
 * InitializeCurrentValues must run before a session. It resets and re-downloads state only when
 * the chosen patient's ID differs from the stored one, then applies the newest session overview
 * and any screening recommendation. During play, CreateAndAppendResult starts a result from the
 * current position. SwitchDifficulies_SaveResult then applies the star and level rules to that
 * result, updates the shared star table and points, logs level changes to analytics and starts a
 * save coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;


public class TIMEDataSaver : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own game object in
    /// MakeSingleton.
    /// </summary>
    public static TIMEDataSaver instance = null;

    HA_TIME_Result_Container aTIME_Result_Collection;
    HA_TIME_Param_Container aTIME_Param_Collection;
    public HA_TIME_Param current_TIME_Param { get; private set; }

    /// <summary>
    /// Difficulty and level index the star table; both are forced to at least 0 at the end of
    /// InitializeCurrentValues.
    /// </summary>
    public int difficulty;
    public int level;
    
    /// <summary>
    /// Star counts per difficulty and level; replaced with an empty table whenever the patient
    /// changes.
    /// </summary>
    TIME_PuzzleLevelStars puzzleLevelStars;
    
    public int GetPuzzleLevelStars(int puzzleDiffi,int level)
    {
        return puzzleLevelStars[puzzleDiffi, level];
    }

    public int CurrentPuzzleLevelStars
    {
        get
        {
            return puzzleLevelStars[difficulty, level];
        }
        // Reads and writes the cell picked by the difficulty and level fields, so changing those
        // first moves the target cell.
        set { puzzleLevelStars[difficulty,level] = value; }
                
    }

    public int GiftGamePoints { get; private set; }
    public int GamePoints {get;private set; }

    public bool showGiftPoints;
    /// <summary>
    /// Compared with the chosen patient's ID to decide whether InitializeCurrentValues resets and
    /// downloads; replacing it with a fresh ID forces that path.
    /// </summary>
    HA_DataID LastPatientID;
    /// <summary>
    /// Start of the interval reported as duration in the level-change analytics event; reset after
    /// every level or difficulty change.
    /// </summary>
    public DateTime lastTimeOfLevelChange; 
    /// <summary>
    /// Counts consecutive wrong results that came with no star left to remove; the third one moves
    /// down a level or difficulty.
    /// </summary>
    int numFailsToLevelDown;


    void Awake()
    {        
        MakeSingleton();
    }     
    /// <summary>
    /// The containers are created here, so they exist before Awake runs; a duplicate instance still
    /// builds them before MakeSingleton destroys its object.
    /// </summary>
    public TIMEDataSaver()
    {
        puzzleLevelStars = new TIME_PuzzleLevelStars();
        aTIME_Result_Collection = new HA_TIME_Result_Container();
        aTIME_Param_Collection = new HA_TIME_Param_Container();
        LastPatientID = new HA_DataID();
    }
    void MakeSingleton()
    {
        // A second copy, for example from reloading a scene that contains this object, removes
        // itself so the first stays the only instance.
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
    /// Coroutine; doneCallback runs only after both server requests have been yielded, and by then
    /// difficulty and level are never negative.
    /// </summary>
    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID newPatID = pat.patientID;
        if (LastPatientID != newPatID)
        {
            LastPatientID = newPatID;

            // Drops other patients' results and forces a new session in the result container
            // before the fresh values arrive.
            aTIME_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aTIME_Result_Collection.ForceTrainingSessionRestart();

            puzzleLevelStars = new TIME_PuzzleLevelStars();
            // -1 marks values not yet downloaded; GamePoints is tested after the download to see
            // whether the callback ran.
            GamePoints = -1; 
            difficulty = -1; 
            level = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            current_TIME_Param = null;

            // fetch a new TimeTime_Param, e.g. if therapist has only changed the settings:
            var downLoadAction = new Action<HA_TIME_Param, int, TIME_PuzzleLevelStars>((HA_TIME_Param downloadedParam, int downloadedGamePoints, TIME_PuzzleLevelStars downloadedPLS) =>
            {
                aTIME_Param_Collection.Add(downloadedParam);
                current_TIME_Param = downloadedParam;
                // Server points are divided by 10 and anything under 2 is dropped: 57 gives 5,
                // while 19 gives 1 and so becomes 0.
                GamePoints = downloadedGamePoints / 10;
                if (GamePoints < 2) GamePoints = 0;

                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;
                puzzleLevelStars.SetAllValues(downloadedPLS, current_TIME_Param.StarsPerLevel);
                // Only the difficulty is derived from the stars here; the level stays -1 until the
                // session overview or a recommendation sets it, or it is clamped to 0.
                FindDifficultFromPuzzleLevelStars();
            });

            yield return ObdaRo.TIME.GetTrainingContinueData(HA_User.GetChoosen.patient, downLoadAction);

            // Still -1 means the callback did not run, so points start at zero and no gift is
            // shown.
            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }
                        
            if (current_TIME_Param == null)  // not set in downLoadAction callback, because of errornous result
                current_TIME_Param = aTIME_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
        }

        // Runs on every call, even for the same patient: the newest session's Level is split into
        // difficulty and level, and a screening recommendation, when used, may override the
        // parameter and both values.
        yield return ObdaRo.AnyTrain<HA_TIME_Param, HA_TIME_Result, ObdaRo.TIMETrainNameReturner, int>.GetSessionsOverview(pat, 1, 0, UserDataSaver.instance.currentTrainModule, 0,
              (int numOnServer, List<Session_Result_Overview> aSessionList) =>
              {
                  if (aSessionList != null && aSessionList.Count > 0)
                  {
                      UserDataSaver.instance.lastSessionResult = aSessionList[0];
                      TIMEConst.CalculateDiffucultyAndLevel(UserDataSaver.instance.lastSessionResult.Level, out difficulty, out level);
                  }

                  if (UserDataSaver.instance.UseScreeningRecommendation())
                  {
                      TrainingRecommendation tr = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];

                      // Sorts by screening date ascending, so the last entry is the most recent
                      // reason.
                      tr.Reasons.Sort((RecommedationReason r1, RecommedationReason r2) =>
                      {
                          return r1.ScreeningDate.CompareTo(r2.ScreeningDate);
                      });
                      RecommedationReason rr = tr.Reasons[tr.Reasons.Count - 1];


                      if (rr.Param<HA_TIME_Param>() != null)
                      {
                          current_TIME_Param = rr.Param<HA_TIME_Param>();
                          aTIME_Param_Collection.Add(current_TIME_Param);
                      }
                      else
                      {
                          Debug.Log("Warning: lastReason.Param<HA_TIME_Param>() is NULL");
                      }


                      // StartLevel holds the difficulty at index 0 and the level at index 1.
                      if (rr.StartLevel!=null)
                      {
                          difficulty = rr.StartLevel[0];
                          level = rr.StartLevel[1];
                      }
                  }
              });

        // Values still at -1, for example with no session and no recommendation, become the first
        // difficulty and level.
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
    /// Scans difficulty 2 down to 0 and levels 0 to 9, taking the highest difficulty that holds any
    /// star; with stars only at difficulty 1 level 4 the result is 1. The level field is left
    /// unchanged.
    /// </summary>
    void FindDifficultFromPuzzleLevelStars()
    {
        // as difficulty is not visible to the patient, we look for the next level, where there are stars:
        for (int di = 2; di >= 0; di--)
        {
            for (int l = 0; l < 10; l++)
            {
                if (puzzleLevelStars[di,l] > 0)
                {
                    difficulty = di;
                    return;
                }
            }
        }
        difficulty = 0;         // first difficulty if no star earned up to now     
    }


    /// <summary>
    /// Create result object. 
    /// </summary>
    public HA_TIME_Result CreateAndAppendResult()
    {
        // The result receives the current difficulty, level and star table at creation, so
        // InitializeCurrentValues must have run first.
        return aTIME_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_TIME_Param,
            new TIME_ResultConstructorArgs(difficulty,level,puzzleLevelStars));
    }

    /// <summary>
    /// Only a 100 percent result counts as correct. On success a star is added until StarsPerLevel
    /// is reached; then the level rises, or the difficulty rises when the result's level is the
    /// last of its area, or lckMaxReached is returned. On failure a star is removed if there is
    /// one. With none left a fail is counted, and the third such fail moves down a level or a
    /// difficulty, or at the very bottom adds one to TimeUntilCountdownEnds. Example: with
    /// StarsPerLevel 3 and 2 stars, a correct result reaches 3, so the level rises and the stars
    /// restart at 0.
    /// </summary>
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_TIME_Result currentResult)
    {
        currentResult.GetCorrectPercent();
        bool correct = currentResult.GetCorrectPercent() == 100;
        bool wrong = !correct;


        int liPuzzleLevelStarCount = currentResult.CurrentPuzzleLevelStarCount;
        // A negative count from the result is treated as no stars.
        if (liPuzzleLevelStarCount < 0)
            liPuzzleLevelStarCount = 0;

        HA_LevelChangeKind levelChanged = HA_LevelChangeKind.lckStay;

        if (correct)
        {
            numFailsToLevelDown = 0;
            // check StarsUp
            if (liPuzzleLevelStarCount < current_TIME_Param.StarsPerLevel)
            {
                levelChanged = HA_LevelChangeKind.lckStarUp;
                liPuzzleLevelStarCount++;
                currentResult.SetPuzzleLevelStar(difficulty, level, liPuzzleLevelStarCount);

            }
            // check difficultyUp 
            if (liPuzzleLevelStarCount >= current_TIME_Param.StarsPerLevel)
            {
                if (currentResult.CurrentLevel < currentResult.numLevelsAtArea - 1)
                {
                    // here we cannot switch form a already earned star(and gift points) to a lower number of stars, 
                    // because as we have advanced in difficulty, the award is different
                    levelChanged = HA_LevelChangeKind.lckLevelUpNum;
                    level++;
                    liPuzzleLevelStarCount = 0;
                }
                else
                {
                    if (currentResult.CurrentDifficulty < currentResult.numPuzzDiff - 1)
                    {
                        levelChanged = HA_LevelChangeKind.lckDiffUp;
                        difficulty++;
                        level = 0;
                        liPuzzleLevelStarCount = 0;
                    }
                    else
                    {
                        levelChanged = HA_LevelChangeKind.lckMaxReached;
                        liPuzzleLevelStarCount = 0;  // need startcount at max for star screen, however - in this case nothing will be saved
                    }
                }
            }
        }

        if (wrong)
        {
            // check StarsDown
            if (liPuzzleLevelStarCount > 0)
            {
                levelChanged = HA_LevelChangeKind.lckStarDown;
                liPuzzleLevelStarCount--;
            }
            else
            {
                numFailsToLevelDown++;
            }


            // Below three counted fails the kind is reported as lckStay, even when a star was just
            // removed above.
            if (numFailsToLevelDown < 3)
            {
                levelChanged = HA_LevelChangeKind.lckStay;
            }
            else
            {
                // check difficultyDown
                if (currentResult.CurrentLevel > 0)
                {
                    numFailsToLevelDown = 0;
                    levelChanged = HA_LevelChangeKind.lckLevelDown;
                    level--;
                    liPuzzleLevelStarCount = 0;
                }
                else
                {
                    if (currentResult.CurrentDifficulty > 0)
                    {
                        numFailsToLevelDown = 0;
                        levelChanged = HA_LevelChangeKind.lckDiffDown;
                        difficulty--;
                        level = 0;
                        liPuzzleLevelStarCount = 0;
                    }
                    else
                    {
                        numFailsToLevelDown = 0;
                        // At difficulty 0 level 0 nothing is lower, so the countdown time is
                        // raised by one instead; UpdateCurrentParam also stores the new parameter
                        // for later results.
                        levelChanged = HA_LevelChangeKind.lckMinReached;
                        liPuzzleLevelStarCount = 0;
                        // make a bit easier - mostly for very low level
                        UpdateCurrentParam(
                            current_TIME_Param.CloneAndChangeTimeUntilCountdownEnds(current_TIME_Param.TimeUntilCountdownEnds + 1));
                    }
                }
            }
        }        
        
        // update and save
        currentResult.SetPuzzleLevelStar(difficulty, level, liPuzzleLevelStarCount);
        // Copies the result's stars back into the shared table, so CurrentPuzzleLevelStars and the
        // next result see the new count.
        puzzleLevelStars.SetAllValues(currentResult.PuzzleLevelStars,-1);
        GamePoints += currentResult.GamePoints;

        // Only real level or difficulty moves, including max and min reached, send an analytics
        // event and restart the duration timer.
        if ((levelChanged != HA_LevelChangeKind.lckStay) && (levelChanged != HA_LevelChangeKind.lckStarUp) && (levelChanged != HA_LevelChangeKind.lckStarDown))
        {
            if (GlobalConst.IsInternetAvailable)
            {
                // Age is taken from years alone, so it can be one too high before the birthday; an
                // age of 74 is reported as 7 in age_div10.
                var age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;

                string eventName = "TIMElevelChange";
                Dictionary<string, object> eventValues = new Dictionary<string, object>();
                eventValues.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                eventValues.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                eventValues.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                eventValues.Add("age", age);
                eventValues.Add("age_div10", age / 10);
                eventValues.Add("difficulty", currentResult.CurrentDifficulty);
                eventValues.Add("level", currentResult.CurrentLevel);
                eventValues.Add("levelChangeKind", levelChanged.ToString());
                eventValues.Add("starsPerLevel", current_TIME_Param.StarsPerLevel);
                eventValues.Add("gamePoints", GamePoints);
                eventValues.Add("duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));
                Analytics.CustomEvent(eventName, eventValues);
            }
            // Reset even when no event was sent, so the next duration counts from this change.
            lastTimeOfLevelChange = DateTime.Now; // restart counter
        }

        // Saving runs as a coroutine on this object; the level change is returned without waiting
        // for it to finish.
        StartCoroutine(Save_TIME_Result());

        return levelChanged;
    }

    public IEnumerator Save_TIME_Result()
    {
        yield return aTIME_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_TIME_Param newParam)
    {
        aTIME_Param_Collection.Add(newParam);
        current_TIME_Param = newParam;
    }

    public void ForceTrainingSessionRestart()
    {
        // Replaces the stored ID that InitializeCurrentValues compares the chosen patient's ID
        // against, which decides whether state is reset and downloaded again.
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
            if (aTIME_Result_Collection != null)
                return aTIME_Result_Collection.FirstStartTime;

            // MinValue means no start time is known; TrainingEndTime treats it as having no end.
            return DateTime.MinValue;
        }
    }

    public DateTime TrainingEndTime
    {
        get
        {
            var startDateTime = FirstStartTime;
            // Returns MaxValue when there is no start, no parameter or no positive duration;
            // otherwise the end is the start plus TrainDuration minutes, e.g. 10:00 with 30 gives
            // 10:30.
            if (startDateTime == DateTime.MinValue || current_TIME_Param == null || current_TIME_Param.TrainDuration <= 0)
                return DateTime.MaxValue;

            return startDateTime.AddMinutes(current_TIME_Param.TrainDuration);
        }
    }

}
