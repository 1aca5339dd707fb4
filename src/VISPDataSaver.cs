/*
 * VISPDataSaver is a MonoBehaviour singleton that survives scene loads and holds the running
 * training state: the current param, level, level availability, game points, letter lists and
 * crossword word set. InitializeCurrentValues is a coroutine. When the chosen patient has changed,
 * it resets this state and downloads continuation data. It then loads speech content and queries
 * the last session overview, and any screening recommendation, to set the level, and only then
 * calls doneCallback. During play, CreateAndAppendResult builds a result from the current level
 * and param. SwitchDifficulies_SaveResult then picks the level change, adds the round's points and
 * may start a save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.IO;
using HAExtensionMethods;

/// <summary>
/// 
/// Holder of shared training states
/// </summary>
public class VISPDataSaver : MonoBehaviour
{
    //components
    public static VISPDataSaver instance;

    /// <summary>
    /// Both containers are created in the constructor and keep results and params across scenes,
    /// because the object is never destroyed on load.
    /// </summary>
    private HA_VISP_Result_Container aVISP_Result_Collection;
    private HA_VISP_Param_Container aVISP_Param_Collection;

    public HA_VISP_Param current_VISP_Param { get; private set; }

    //properties
    public int level;
    /// <summary>
    /// A new description is built on every read, so level must be a valid index into
    /// VISPConst.Levels when it is read. This excludes the -1 that InitializeCurrentValues sets
    /// while it resets.
    /// </summary>
    public VISP_LevelDescription LevelDescription {
        get
        {
            return new VISP_LevelDescription (VISPConst.Levels[level]);
        }
    }

    public List<VISPTask> trainingTask;
    public VISP_LevelAvailable levelAvailable;

    /// <summary>
    /// Compared with the chosen patient's ID to detect a switch. ForceTrainingSessionRestart sets
    /// it to a new unset ID so that the next initialization takes the reset path.
    /// </summary>
    private HA_DataID LastPatientID;
    public int GiftGamePoints { get; private set; }
    public int GamePoints { get; private set; }
    public bool showGiftPoints;

    public VISPGroupsAndWords groupsAndWords;
    public VISPcwPuzzles cwPuzzles;

    public List<string> letterList;
    public List<string> cryptLetterList;

    public HashSet<string> goodCrosswords; //loccalized wordlist

    string lastPatSpeech;
    
    /// <summary>
    /// Streak counters for crossword levels: a good solution adds one to the good count and zeroes
    /// the bad count, and a bad solution does the reverse.
    /// </summary>
    int numGoodCrosswordSolutions;
    int numBadCrosswordSolutions;

    /// <summary>
    /// Compared with half of a result's item count to decide whether a last-round result is still
    /// saved.
    /// </summary>
    public int currentItemIndex;
    public DateTime lastTimeOfLevelChange;

    //===== method part ==========

    private void Awake()
    {
        MakeSingleton();
    }

    /// <summary>
    /// A second instance destroys its own GameObject, so the first instance stays the only one
    /// reachable through instance.
    /// </summary>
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
    /// Rebuilds word and letter data only when the speech code differs from the last call; a
    /// repeated call with the same code only logs.
    /// </summary>
    public void LoadSpeechContent(string patSpeech)
    {
        Debug.Log("starting LoadSpeechContent at " + DateTime.Now.ToString("mm:ss.ff"));
        if (lastPatSpeech != patSpeech)
        {
            lastPatSpeech = patSpeech;

            groupsAndWords = new VISPGroupsAndWords();
            Debug.Log("groupsAndWords created at " + DateTime.Now.ToString("mm:ss.ff"));
            cwPuzzles = new VISPcwPuzzles();
            Debug.Log("groupsAndWords created at " + DateTime.Now.ToString("mm:ss.ff"));

            //letter lists

            letterList = new List<string>();
            // Each character of the KeyboardLetters text becomes one entry. GetLetterCode pairs
            // letterList and cryptLetterList by position.
            string letterListString = TextParser.Instance.GetValue("VISPTrainingScene", "KeyboardLetters");
            for (int i = 0; i < letterListString.Length; i++)
            {
                letterList.Add(letterListString[i].ToString());
            }

            cryptLetterList = new List<string>();
            for (int i = 0; i < VISPConst.FiguralLetterCodeIcons.Length; i++)
            {
                // Each icon code is cast to a char, so each entry is a one-character string.
                cryptLetterList.Add(((char)VISPConst.FiguralLetterCodeIcons[i]).ToString());
            }

            Debug.Log("letterlists created at " + DateTime.Now.ToString("mm:ss.ff"));

            //speech content
            goodCrosswords = new HashSet<string>();

            string resourceFileName;
            string fileContent;
            // Resources paths have no file extension, so the speech code is appended to the
            // "wordlist." prefix.
            resourceFileName = System.IO.Path.Combine ("Text/VISP", "wordlist." + patSpeech);
            fileContent = null;
            // If loading throws, the error is logged and the method returns with goodCrosswords
            // still empty.
            try
            {
                TextAsset fileAsset = Resources.Load(resourceFileName) as TextAsset;
                if (fileAsset != null)
                {
                    fileContent = fileAsset.ToString();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                return;
            }

            string[] lines = fileContent.Split('\n');
            foreach (string crossWord in lines)
            {
                string  trimmedCrossWord = crossWord.Trim();
                //new speechfiles contain "plural" suffix for index 1-5
                if ((trimmedCrossWord.Length > 5) && (trimmedCrossWord.IndexOf("ungs") == trimmedCrossWord.Length - 4))
                {
                    trimmedCrossWord = trimmedCrossWord.Remove(trimmedCrossWord.Length - 1);
                }

                int currWordLen = trimmedCrossWord.Length;
                // The length bounds are inclusive and checked after trimming. Words are then
                // uppercased, and the HashSet drops duplicates.
                if ((currWordLen>=VISPConst.MIN_CROSSWORD_WORD_LEN)&&
                    (currWordLen <= VISPConst.MAX_CROSSWORD_WORD_LEN))
                {
                    trimmedCrossWord = trimmedCrossWord.ToUpper();
                    goodCrosswords.Add(trimmedCrossWord);
                }
            }
            
            Debug.Log("goodCrosswords created at " + DateTime.Now.ToString("mm:ss.ff"));
        }
    }

    /// <summary>
    /// Reorders cryptLetterList through the MultiListShuffle extension. Because GetLetterCode pairs
    /// the lists by index, any reordering changes which code each keyboard letter gets.
    /// </summary>
    public void MixCryptedLetters()
    {
        cryptLetterList.MultiListShuffle();
    }

    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        HA_Patient pat = HA_User.GetChoosen.patient;
        HA_DataID patID = pat.patientID;

        // The reset and download below run only when the patient has changed. The speech and level
        // steps after this block run on every call.
        if (LastPatientID != patID)
        {
            LastPatientID = patID;
            aVISP_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aVISP_Result_Collection.ForceTrainingSessionRestart();

            levelAvailable = new VISP_LevelAvailable();
            // -1 marks values as outdated. GamePoints still being -1 after the download shows that
            // the callback never ran.
            GamePoints = -1;
            level = -1; //value for outdated status
            showGiftPoints = false;
            GiftGamePoints = -1;
            current_VISP_Param = null; //reset old parameter so nbothing is assumed

            //downlaod latest param and game points
            Action<HA_VISP_Param, int, VISP_LevelAvailable> pCallback = (downloadedParam, downloadedGamePoints, downloadedLevelAvailable) =>
            {
                aVISP_Param_Collection.Add(downloadedParam);
                current_VISP_Param = downloadedParam;

                // Integer division by 10, and results below 2 become 0. Example: 57 downloaded
                // gives 5; 15 gives 1, which becomes 0, so no gift points are shown.
                GamePoints = downloadedGamePoints / 10;
                if (GamePoints < 2) { GamePoints = 0; }
                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;

                levelAvailable = downloadedLevelAvailable;
            };

            // Waits for the download coroutine. The callback may not be invoked, so both checks
            // below run afterwards.
            yield return ObdaRo.VISP.GetTrainingContinueData(HA_User.GetChoosen.patient, pCallback);
                            
            if (GamePoints == -1)
            {
                //game points where not got from download
                //so initialize everything to zero
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }

            if (current_VISP_Param == null)
            {
                // With no downloaded param, the container supplies the param for this patient.
                current_VISP_Param = aVISP_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);                
            }
        }
        
        LoadSpeechContent(pat.speech);
        
        //get last training level
        Action<int, List<Session_Result_Overview>> ovCallback = (numOnServer, sessionList) =>
            {
                // The first entry of the overview list is taken as the last session; its level
                // becomes current and is marked available.
                if (sessionList != null && sessionList.Count > 0)
                {
                    UserDataSaver.instance.lastSessionResult = sessionList[0];
                    level = UserDataSaver.instance.lastSessionResult.Level;
                    levelAvailable[level] = true;
                }

                //screening recommendation overwrites last result
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    TrainingRecommendation trainRecommendation = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                    // Sorting from oldest to newest makes the last element the most recent reason.
                    // Reasons must be non-empty, or the index Count - 1 is out of range.
                    trainRecommendation.Reasons.Sort((r1, r2) => { return r1.ScreeningDate.CompareTo(r2.ScreeningDate); }); //sorting from smalles (oldest) screening date until most recent 
                    RecommedationReason lastReason = trainRecommendation.Reasons[trainRecommendation.Reasons.Count - 1];

                    if (lastReason.Param<HA_VISP_Param>() != null)
                    {
                        current_VISP_Param = lastReason.Param<HA_VISP_Param>();
                        aVISP_Param_Collection.Add(current_VISP_Param); //needs to be in the param collection, otherwise there could be probs
                    }
                    else
                    {
                        Debug.Log("Warning: lastReason.Param<HA_VISP_Param>() is NULL");
                    }

                    if (lastReason.StartLevel != null)
                    {
                        // Only the first StartLevel entry is used, and it overrides the level
                        // taken from the last session.
                        level = lastReason.StartLevel[0];
                        levelAvailable[level] = true;
                    }
                }
            };

        // doneCallback is called only after this coroutine has finished, so callers see the level
        // and param set by ovCallback.
        yield return ObdaRo.AnyTrain<HA_VISP_Param, HA_VISP_Result, ObdaRo.VISPTrainNameReturner, int>.GetSessionsOverview(pat, 1, 0,
            UserDataSaver.instance.currentTrainModule, 0, ovCallback);
        
        doneCallback();
    }

    /// <summary>
    /// Linear search by position. It returns "?" when the letter is not on the keyboard list, and
    /// needs cryptLetterList to have an entry at the matching index.
    /// </summary>
    public string GetLetterCode(char letter)
    {
        for (int index = 0; index < letterList.Count; index++)
        {
            if (letterList[index]==letter.ToString())
            {
                return cryptLetterList[index];
            }
        }
        return "?";
    }

    public void NewCrosswordSolution (bool good)
    {
        if (good)
        {
            numGoodCrosswordSolutions++;
            numBadCrosswordSolutions = 0;
        }
        else
        {
            numGoodCrosswordSolutions = 0;
            numBadCrosswordSolutions++;
        }

    }

    //=========================================
    public VISPDataSaver()
    {
        // Unity creates MonoBehaviours itself, so this runs before Awake, and it also runs for a
        // duplicate that MakeSingleton then destroys.
        levelAvailable = new VISP_LevelAvailable();
        aVISP_Result_Collection = new HA_VISP_Result_Container();
        aVISP_Param_Collection = new HA_VISP_Param_Container();
        LastPatientID = new HA_DataID();
    }

    public HA_VISP_Result CreateAndAppendResult()
    {
        // The result receives the live levelAvailable object, not a copy of it.
        var resultArgs = new VISP_ResultConstructorArgs(level, levelAvailable);
        var result = aVISP_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_VISP_Param, resultArgs);
       
        return result;
    }

    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VISP_Result currentResult)
    {
        bool levelUp = false;
        bool levelDown = false;
        HA_LevelChangeKind levelChangeKind = HA_LevelChangeKind.lckStay;

        // Once the first start time plus TrainDuration has passed, the round is the last one and
        // no level change is made. TrainingEndTime returns MaxValue when it cannot be computed, so
        // that case never counts as the last round.
        bool lastroundlevel = DateTime.Now >= TrainingEndTime;

        // depending on errors in last crossword
        if (!lastroundlevel)
        {
            // Levels below 5 use the result's error count. Example with levelUpErrors 1 and
            // levelDownErrors 3: 0 errors moves up, 2 errors stays, and 4 errors moves down.
            if (level < 5)
            {
                if (currentResult.NumErrors < LevelDescription.levelUpErrors)
                {
                    levelUp = true;
                }
                else if (currentResult.NumErrors > LevelDescription.levelDownErrors)
                {
                    levelDown = true;
                }
            }
            else //handle crossword trainings differently
            {
                // From level 5 on, the same description fields serve as streak lengths for good
                // and bad crossword solutions.
                if (numGoodCrosswordSolutions >= LevelDescription.levelUpErrors)
                {
                    levelUp = true;
                }
                else if (numBadCrosswordSolutions >= LevelDescription.levelDownErrors)
                {
                    levelDown = true;
                }
            }

            if (levelUp)
            {
                // The bounds use the result's level, not the field. A step up happens only below 7
                // and a step down only above 0; otherwise the max or min kind is reported.
                if (currentResult.CurrentLevel < 7)
                {
                    levelChangeKind = HA_LevelChangeKind.lckDiffUp;
                    level++;
                    // The streak is reset so that the next level starts counting from zero.
                    numGoodCrosswordSolutions = 0;
                    levelAvailable[level] = true;
                }
                else
                {
                    levelChangeKind = HA_LevelChangeKind.lckMaxReached;
                }
            }

            if (levelDown)
            {
                if (currentResult.CurrentLevel > 0)
                {
                    levelChangeKind = HA_LevelChangeKind.lckDiffDown;
                    level--;
                    numBadCrosswordSolutions = 0;
                }
                else
                {
                    levelChangeKind = HA_LevelChangeKind.lckMinReached;
                }
            }
        }

        // Points are added on every call, including the last round and rounds that are not saved.
        GamePoints += currentResult.GamePoints;

        // Saves when it is not the last round, or in the last round at levels below 5 once
        // currentItemIndex reaches half the items. Integer division applies: 9 items give a
        // threshold of 4.
        if (!lastroundlevel || (level < 5 && currentItemIndex >= currentResult.NumItems / 2))
        {
            //analytics
            if (levelChangeKind != HA_LevelChangeKind.lckStay)
            {
                if (GlobalConst.IsInternetAvailable)
                {
                    // Age uses only the birth year, so it can be one higher than the exact age.
                    int age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
                    string eventName = "VISPlevelChange";
                    Dictionary<string, object> eventParamz = new Dictionary<string, object>{
                        {"language", UserDataSaver.instance.choosenUser.patient.speech},
                        {"gender", UserDataSaver.instance.choosenUser.patient.gender.ToString()},
                        {"therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString()},
                        {"age", age},
                        {"age_div10", age / 10},
                        {"level", currentResult.CurrentLevel},
                        {"levelChangeKind", levelChangeKind.ToString()},
                        {"numItems", currentResult.NumItems},
                        {"numErrors", currentResult.NumErrors},
                        {"gamePoints", GamePoints},
                        {"duration", Mathf.RoundToInt((float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds)}
                    };
                    Analytics.CustomEvent(eventName, eventParamz);
                }
                // Reset on every level change, also without internet, so the next event's duration
                // counts from this change.
                lastTimeOfLevelChange = DateTime.Now;
            }

            //save result
            StartCoroutine(Save_VISP_Result());
        }

        return levelChangeKind;
    }

    public IEnumerator Save_VISP_Result()
    {
        // Passes the running GamePoints total so the container can save it along with the unsaved
        // results.
        yield return aVISP_Result_Collection.SaveAlleUnsaved(GamePoints, 0);
    }

    public void UpdateCurrentParam(HA_VISP_Param newParam)
    {
        aVISP_Param_Collection.Add(newParam);
        current_VISP_Param = newParam;
    }

    /// <summary>
    /// Only the stored ID is cleared. The next InitializeCurrentValues then treats the patient as
    /// new and resets results, points, level and param.
    /// </summary>
    public void ForceTrainingSessionRestart()
    {
        LastPatientID = new HA_DataID();
    }

    public void HandleLogout()
    {
        ForceTrainingSessionRestart();
    }

    //=============== Properties ============

    public DateTime FirstStartTime
    {
        get
        {
            if (aVISP_Result_Collection != null)
            {
                return aVISP_Result_Collection.FirstStartTime;
            }
            // DateTime.MinValue stands for no start time; TrainingEndTime tests for it.
            return DateTime.MinValue;
        }
    }

    public DateTime TrainingEndTime
    {
        get
        {
            DateTime StartTime = FirstStartTime;
            if ((StartTime == DateTime.MinValue) ||
                (current_VISP_Param == null) ||
                (current_VISP_Param.TrainDuration <= 0)
                )
            {
                return DateTime.MaxValue;
            }

            // Example: a first start at 10:00 with TrainDuration 20 ends at 10:20. No start time,
            // no param or a duration of 0 or less gives DateTime.MaxValue, so the training never
            // ends by time.
            return StartTime.AddMinutes(current_VISP_Param.TrainDuration);
        }
    }
}
