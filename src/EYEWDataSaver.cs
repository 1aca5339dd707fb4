/*
 * Keeps the state of one EYEW training run for the chosen patient and moves it from scene to
 * scene. InitializeCurrentValues must run first, as a coroutine. On a patient change it clears old
 * results and points and loads parameters and carried-over game points. It then takes difficulty
 * and parameters from the last session and from any screening recommendation. Each
 * LoadRandomEnvironment call picks one of ten environment scenes, adds the previous result's
 * points to the total, appends a new result and loads the scene. SaveAll sends an analytics event
 * and saves unsaved results, and HandleLogout clears the state for the next user.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using ObdaRo;
using HAExtensionMethods;
using Rnd = UnityEngine.Random;

//--------------------------------------------------------------------------------------------------

public class EYEWDataSaver : MonoBehaviour
{
    //singleton
    public static EYEWDataSaver instance;

    //--------------------------

    //data
    HA_EYEW_Result_Container aEYEW_Result_Collection;
    /// <summary>
    /// Parameters are added here whenever one is downloaded, recommended or changed, and
    /// GetParamForPatient falls back to this container when the server returned none.
    /// </summary>
    HA_EYEW_Param_Container aEYEW_Param_Collection;

    //--------------------------

    public int NumEYEWScenesSeen()
    {
        // A result counts as seen once at least one question in it was shown, so scenes left
        // before any question are not counted.
        return aEYEW_Result_Collection.CountResultsWithAtLeastOneQuestionSeen();
    }

    public HA_EYEW_Param CurrentParam { get; private set; }
    public EYEW_Environment_Tuple LastShownEYEWScene { get; private set; }
    /// <summary>
    /// Scenes still to show in the current round. FillEnvironmentList refills it only when it is
    /// empty, and LoadRandomEnvironment takes scenes from its front.
    /// </summary>
    private List<EYEW_Environment_Tuple> environmentsNotUsed = new List<EYEW_Environment_Tuple>();

    public HA_EYEW_Result CurrentResult { get; private set; }

    //--------------------------

    public int counterLevelDown;
    public int counterLevelUp;

    //--------------------------

    HA_Patient CurrentPatient
    {
        get { return UserDataSaver.instance.choosenUser.patient; }
    }

    //--------------------------

    void Awake()
    {
        MakeSingleton();
    }

    //--------------------------

    void MakeSingleton()
    {
        // The first instance survives scene loads, and any later copy destroys its own GameObject
        // so only one object keeps the data.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    //--------------------------
    //game points:

    public int GiftGamePoints { get; private set; }
    //Will be displayed when the child gets the top level
    public bool showGiftPoints;
    /// <summary>
    /// Running total of points in this run. -1 marks that no value has been loaded since the last
    /// patient change or logout.
    /// </summary>
    public int GamePoints { get; private set; }

    //--------------------------

    HA_DataID LastPatientID;

    //--------------------------

    //for the log of quesions and answers
    public List<QuestionsAndAnswers> questionsAndAnswers = new List<QuestionsAndAnswers>();
    //--------------------------

    //for logging purpose
    public Dictionary<string, int> randomDict = new Dictionary<string, int>();
    /// <summary>
    /// Level taken in InitializeCurrentValues from the last session or from a screening
    /// recommendation's start level.
    /// </summary>
    public int difficulty;
    /// <summary>
    /// Start of the timespan that SaveAll reports as duration. SaveAll then resets it to now.
    /// </summary>
    public DateTime lastTimeOfLevelChange;
    //---------------------------------------------------------------------------
    public EYEWDataSaver()
    {
        aEYEW_Result_Collection = new HA_EYEW_Result_Container();
        aEYEW_Param_Collection = new HA_EYEW_Param_Container();
        LastPatientID = new HA_DataID();
    }

    //--------------------------------------------------------------------------------------------------

    public IEnumerator InitializeCurrentValues(Action doneCallback)
    {
        //Delete if other patient
        HA_Patient pat = HA_User.GetChoosen.patient;
        var thisPatient = pat.patientID;
        // Only a patient change resets results, points and parameters. For the same patient the
        // previous state is kept and only the session overview below runs.
        if (LastPatientID != thisPatient)
        {
            LastPatientID = thisPatient;
            aEYEW_Result_Collection.OnlyKeepResultsForThisPatient(pat);
            aEYEW_Result_Collection.ForceTrainingSessionRestart();
            aEYEW_Result_Collection = new HA_EYEW_Result_Container();

            // -1 is a marker, checked after the download, that tells whether the callback ran.
            GamePoints = -1;
            showGiftPoints = false;
            GiftGamePoints = -1;
            CurrentParam = null;

            Action<HA_EYEW_Param, int> gotParamWithGamePoints = (downloadedParam, downloadedGamePoints) =>
            {
                aEYEW_Param_Collection.Add(downloadedParam);
                CurrentParam = downloadedParam;
                // Downloaded points are divided by ten with integer division, and totals below 2
                // are dropped: 57 gives 5, while 15 gives 1 and then 0. The same value becomes the
                // gift, which is shown only when it is above zero.
                GamePoints = downloadedGamePoints / 10;
                if (GamePoints < 2)
                    GamePoints = 0;
                GiftGamePoints = GamePoints;
                showGiftPoints = GiftGamePoints > 0;
            };

            // Waits for the download. The callback above may run during it or not at all.
            yield return ObdaRo.EYEW.GetTrainingContinueData(HA_User.GetChoosen.patient, gotParamWithGamePoints);

            // A value still at -1 means no points came back, so the run starts from zero without a
            // gift.
            if (GamePoints == -1)
            {
                GamePoints = 0;
                GiftGamePoints = 0;
                showGiftPoints = false;
            }
            // Without a downloaded parameter, the container supplies one for the patient.
            if (CurrentParam == null)
            {
                CurrentParam = aEYEW_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
            }
        }

        // Runs on every call, even for the same patient. The newest session, when there is one,
        // sets the stored last session result and the difficulty.
        yield return AnyTrain<HA_EYEW_Param, HA_EYEW_Result, ObdaRo.EYEWTrainNameReturner, int>.GetSessionsOverview(
            pat,
            1,
            0,
            UserDataSaver.instance.currentTrainModule,
            0,
            (numOnServer, sessionList) =>
            {
                if (sessionList != null && sessionList.Count > 0)
                {
                    UserDataSaver.instance.lastSessionResult = sessionList[0];
                    difficulty = UserDataSaver.instance.lastSessionResult.Level;
                }
                // A screening recommendation overrides the values above. Reasons are sorted by
                // screening date in ascending order, so the last entry is the newest. Its
                // parameter replaces CurrentParam, and its first start level replaces difficulty.
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    var recommendationForEYEW = UserDataSaver.instance.trainRecommendations[UserDataSaver.instance.currentTrainModule];
                    recommendationForEYEW.Reasons.Sort((r1, r2) => r1.ScreeningDate.CompareTo(r2.ScreeningDate));
                    var lastReason = recommendationForEYEW.Reasons[recommendationForEYEW.Reasons.Count - 1];
                    if (lastReason.Param<HA_EYEW_Param>() != null)
                    {
                        CurrentParam = lastReason.Param<HA_EYEW_Param>();
                        aEYEW_Param_Collection.Add(CurrentParam);
                    }
                    else
                    {
                        Debug.Log("Warning: lastReason.Param<HA_EYEW_Param>() is NULL");
                    }

                    if (lastReason.StartLevel != null)
                    {
                        difficulty = lastReason.StartLevel[0];
                    }
                }
            });

        // Called only after both waits have finished, so the caller sees the final parameter and
        // difficulty.
        doneCallback();
    }

    //--------------------------------------------------------------------------------------------------

    public void UpdateCurrentParam(HA_EYEW_Param newParam)
    {
        // The new parameter is also kept in the container, so a later lookup for the patient can
        // find it.
        aEYEW_Param_Collection.Add(newParam);
        CurrentParam = newParam;
    }

    //--------------------------------------------------------------------------------------------------

    public void HandleLogout()
    {
        aEYEW_Result_Collection = new HA_EYEW_Result_Container();
        // Resetting the remembered patient ID makes the patient check in InitializeCurrentValues
        // compare against a fresh ID again.
        LastPatientID = new HA_DataID();

        CurrentResult = null;
        CurrentParam = null;
        GamePoints = -1;
        GiftGamePoints = 0;
        showGiftPoints = false;
    }
    /// <summary>
    /// Pairs a scene number with the scene name that SceneFader loads. A result stores only the
    /// number.
    /// </summary>
    public class EYEW_Environment_Tuple
    {
        public string asStr;
        public int asInt;
    }

    private void FillEnvironmentList()
    {
        if (environmentsNotUsed.Count > 0)
            return;
        // Builds two-digit scene names, Environment00 to Environment09, then shuffles them, so all
        // ten are taken once in random order before the list is refilled.
        for (int i = 0; i < 10; i++)
        {
            EYEW_Environment_Tuple tmp = new EYEW_Environment_Tuple();
            tmp.asInt = i;
            tmp.asStr = "Environment" + string.Format("{0:00}", tmp.asInt);
            environmentsNotUsed.Add(tmp);
        }
        environmentsNotUsed.MultiListShuffle<EYEW_Environment_Tuple>();
    }

    //--------------------------------------------------------------------------------------------------
    public void LoadRandomEnvironment(int wantedDifficulty, bool repetitionWanted)
    {
        EYEW_Environment_Tuple scene_No = null;

        // A repetition shows the last scene again. When there is no last scene yet, it falls
        // through to a new one.
        if (repetitionWanted)
        {
            scene_No = LastShownEYEWScene;
        }
        if (scene_No == null)
        {
            FillEnvironmentList();
            scene_No = environmentsNotUsed[0];
            environmentsNotUsed.RemoveAt(0);
        }

        //game points

        if (CurrentResult != null)
        {
            // The points of the result about to be replaced go into the running total here.
            // SaveAll adds the current result's points itself because they are not yet in the
            // total.
            GamePoints += CurrentResult.GamePoints;
        }

        int RandSeed;
        int repetitionCount = 0;

        // A repeated scene gets the previous result's seed and a repetition count one above it,
        // and randomDict is kept so RandomRange returns the same values. After a result with
        // repetition 1, for example, the next one gets 2. A new scene gets a time-based seed and
        // an empty randomDict.
        if (repetitionWanted && aEYEW_Result_Collection.Count() > 0)
        {
            repetitionCount = aEYEW_Result_Collection.Last().repetition + 1;
            RandSeed = aEYEW_Result_Collection.Last().RandSeed; ;
        }
        else
        {
            RandSeed = (int)(DateTime.Now.Ticks);
            randomDict = new Dictionary<string, int>();
        }

        
        // The new result is appended to the container and becomes CurrentResult before the scene
        // is loaded.
        CurrentResult = aEYEW_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, CurrentParam, 
            new EYEW_ResultConstructorArgs(wantedDifficulty, scene_No, repetitionCount, RandSeed));
        LastShownEYEWScene = scene_No;
        SceneFader.instance.LoadScene(scene_No.asStr);
    }

    //--------------------------------------------------------------------------------------------------

    public void SaveAll()
    {
        //analytics
        if (GlobalConst.IsInternetAvailable)
        {
            // Age counts whole years from the year of birth alone.
            var age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
            string eventName = "EYEWlevelChange";
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
            parameter.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
            parameter.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());

            parameter.Add("age", age);
            parameter.Add("age_div10", age / 10);


            parameter.Add("difficulty", CurrentResult.CurrentDifficulty);
            parameter.Add("environment", CurrentResult.IdSceneUsed);
            parameter.Add("correctPercent", CurrentResult.CorrectPercent);
            parameter.Add("repetition", CurrentResult.repetition);
            parameter.Add("withSound", CurrentParam.WithSound);
            parameter.Add("allowDontKnow", CurrentParam.AllowDontKnow);
            parameter.Add("gamePoints", GamePoints);
            // Seconds since the previous SaveAll or the start time set elsewhere, rounded to a
            // whole number.
            parameter.Add("duration", Mathf.RoundToInt( (float)DateTime.Now.Subtract(lastTimeOfLevelChange).TotalSeconds));
            UnityEngine.Analytics.Analytics.CustomEvent(eventName, parameter);
        }
        lastTimeOfLevelChange = DateTime.Now;

        // CurrentResult and CurrentParam are dereferenced here and above, so a scene must have
        // been loaded first. The points passed on are the total plus the current result's points,
        // because LoadRandomEnvironment adds those only when the next scene starts.
        StartCoroutine(aEYEW_Result_Collection.SaveAlleUnsaved(GamePoints + CurrentResult.GamePoints, 0));
    }

    /// <summary>
    /// Returns one random value per name for the current scene. The first call for a name draws a
    /// value from minVal inclusive to maxVal exclusive and records it. Later calls, as in a
    /// repetition where randomDict was kept, return the recorded value and log when a fresh draw
    /// differs. The fresh draw still advances Unity's random generator.
    /// </summary>
    public int RandomRange(string valName, int minVal, int maxVal)
    {
        if (randomDict.ContainsKey(valName))
        {
            int newValue = Rnd.Range(minVal, maxVal);
            int oriValue = randomDict[valName];
            if (newValue != oriValue)
                Debug.Log("newValue!=oriValue at value " + valName);
            return oriValue;
        }
        else
        {
            int val = Rnd.Range(minVal, maxVal);
            randomDict.Add(valName, val);
            return val;
        }
    }
}

/// <summary>
/// One question with its answer texts and the index of the correct answer.
/// </summary>
public class QuestionsAndAnswers
{
    public string question;
    public List<string> answers = new List<string>();
    public int correctAnswerNo;

    public bool questionWithSound;

    public bool answerYesNo;
    /// <summary>
    /// Fixed answer indices for yes/no questions. ShuffleAnswers leaves those answers in order, so
    /// these indices stay valid.
    /// </summary>
    public readonly int AnserYes = 0;
    public readonly int AnserNo = 1;

    public void ShuffleAnswers()
    {
        if (answerYesNo)
        {
            return;
        }

        if (answers.Count > 0)
        {
            // Swaps each position with a random one and moves correctAnswerNo along with the swap.
            // For example, with the correct answer at 2, i=0 and rnd=2 swap the two, so
            // correctAnswerNo becomes 0. When rnd equals i, nothing moves.
            for (int i = 0; i < answers.Count; i++)
            {
                int rnd = Rnd.Range(0, answers.Count);
                var tempGO = answers[i];
                answers[i] = answers[rnd];
                answers[rnd] = tempGO;
                if (correctAnswerNo == i)
                {
                    correctAnswerNo = rnd;
                }
                else if (correctAnswerNo == rnd)
                {
                    correctAnswerNo = i;
                }
            }
        }    
    }
}
