/*
 * Keeps one ALER round and turns it into JSON through a LitJson exporter that the static
 * constructor registers once. A caller starts a stimulus list with InitializeReacResults, fills
 * stimList and steps currentStimNo through it. NumErrors, MedianReactionTime and GetCorrectPercent
 * are worked out from that list each time they are read. The factory builds a result from the
 * patient, the param and a constructor-args object.
 */
using System;
using System.Collections.Generic;
using LitJson;
using ObdaRo;
using HAExtensionMethods;

/// <summary>
/// One ALER round: its stimuli with the reactions, points and the finished levels after it. It is
/// marked for saving when the round is judged (SetFinishedLevelValues).
/// </summary>
public class HA_ALER_Result : TrainingResult<HA_ALER_Param, int>
{
    /// <summary>
    /// Set only by SetFinishedLevelValues and cleared by SetIDAfterSave. The GamePoints and StartDT
    /// setters move endDT but leave this flag alone.
    /// </summary>
    bool DataSetChanged;
    HA_DataID ResultID;
    HA_DataID SessionID;
    readonly HA_DataID PatientID;
    readonly HA_ALER_Param Param;
    /// <summary>
    /// Both stay DateTime.MinValue until set, and the exporter writes them as they are.
    /// </summary>
    DateTime startDT = DateTime.MinValue;
    DateTime endDT = DateTime.MinValue;
    int gamePoints;
    /// <summary>
    /// Readonly and owned by this result; values arrive through SetAllValues rather than by
    /// replacing the instance.
    /// </summary>
    readonly ALER_FinishedLevel FinishedLevel = new ALER_FinishedLevel();

    public int currentStimNo;
    public List<ALER_Stim> stimList = new List<ALER_Stim>();
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public int StartupMaxRactiontime { get; set; }
    public int pauseDuration { get; set; }

    static HA_ALER_Result()
    {
        JsonMapper.RegisterExporter<HA_ALER_Result>((res, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID"); writer.Write(res.ResultID.ToJsonValue());
            writer.WritePropertyName("SessionID"); writer.Write(res.SessionID.ToJsonValue());
            writer.WritePropertyName("ParamID"); writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT"); writer.Write(res.startDT.ToString("o"));
            writer.WritePropertyName("EndDT"); writer.Write(res.endDT.ToString("o"));
            writer.WritePropertyName("GamePoints"); writer.Write(res.gamePoints);
            writer.WritePropertyName("PauseDuration"); writer.Write(res.pauseDuration);
            writer.WritePropertyName("CurrentDifficulty"); writer.Write(res.CurrentDifficulty);
            writer.WritePropertyName("CurrentLevel"); writer.Write(res.CurrentLevel);
            // Level is the combined difficulty-and-level number from GetSessionLevel, written
            // beside the two raw values.
            writer.WritePropertyName("Level"); writer.Write(res.GetSessionLevel());
            writer.WritePropertyName("NumStim"); writer.Write(res.stimList.Count);
            writer.WritePropertyName("NumErrors"); writer.Write(res.NumErrors);
            writer.WritePropertyName("CorrectPercent"); writer.Write(res.GetCorrectPercent());
            writer.WritePropertyName("MedianReactionTime"); writer.Write(res.MedianReactionTime);
            writer.WritePropertyName("StartupMaxReactiontime"); writer.Write(res.StartupMaxRactiontime);
            writer.WritePropertyName("FinishedLevel"); res.FinishedLevel.ToJson(writer);
            writer.WriteObjectEnd();
        });
    }

    public HA_ALER_Result(HA_Patient aPatient, HA_ALER_Param aParam, int aDifficulty, int aLevel, ALER_FinishedLevel aFinishedLevel)
    {
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;
        Param = aParam;
        CurrentDifficulty = aDifficulty;
        CurrentLevel = aLevel;
        FinishedLevel.SetAllValues(aFinishedLevel);
    }

    /// <summary>
    /// CurrentStim needs currentStimNo below stimList.Count, and LastStim needs it to be at least
    /// 1. Outside that range the List indexer throws.
    /// </summary>
    public ALER_Stim CurrentStim { get { return stimList[currentStimNo]; } }
    public ALER_Stim LastStim { get { return stimList[currentStimNo - 1]; } }

    /// <summary>
    /// Starts a new stimulus list: the rehearsal and the training each begin here.
    /// </summary>
    public void InitializeReacResults()
    {
        currentStimNo = 0;
        // Creates a new list object rather than clearing the old one, so any reference still held
        // to the old list keeps the earlier stimuli.
        stimList = new List<ALER_Stim>();
    }

    public void ShuffleStimList()
    {
        // Called with no further lists, so only stimList is permuted, in place, using
        // UnityEngine.Random.
        stimList.MultiListShuffle();
    }

    /// <summary>
    /// Counts every stimulus whose reaction is flagged ErrorReac, whether the stimulus is relevant
    /// or not.
    /// </summary>
    public int NumErrors { get { return stimList.FindAll(s => s.reaction.ErrorReac).Count; } }

    /// <summary>
    /// The median reaction time to the relevant stimuli that got a click; 0 without any.
    /// </summary>
    public int MedianReactionTime
    {
        get
        {
            // Leaves out stimuli marked isIrrelevant and reactions with a reacTime of -1 or lower.
            // For example, times 400, 500, 700 and 900 give a median of 600.
            var times = new List<int>();
            foreach (ALER_Stim s in stimList)
                if (!s.isIrrelevant && s.reaction.reacTime > -1)
                    times.Add(s.reaction.reacTime);
            // RoundToInt rounds a half to the even integer, so a median of 401.5 becomes 402.
            return times.Count == 0 ? 0 : UnityEngine.Mathf.RoundToInt(HAStatistics.Median(times));
        }
    }

    /// <summary>
    /// Percent of the stimuli without an error, e.g. 20 stimuli with 3 errors give 85.
    /// </summary>
    public float GetCorrectPercent()
    {
        // An empty list gives 0 instead of dividing by zero.
        if (stimList.Count == 0) return 0;
        return 100f * (stimList.Count - NumErrors) / stimList.Count;
    }

    public void SetFinishedLevelValues(ALER_FinishedLevel other)
    {
        FinishedLevel.SetAllValues(other);
        // Judging the round also stamps its end time.
        endDT = DateTime.Now;
        DataSetChanged = true;
    }

    public int GamePoints
    {
        get { return gamePoints; }
        set { gamePoints = value; endDT = DateTime.Now; }
    }

    public DateTime StartDT
    {
        get { return startDT; }
        set { startDT = value; endDT = DateTime.Now; }
    }

    /// <summary>
    /// Difficulty 1, level 2 gives ALERConst.NUM_LEVELS + 2, so each difficulty covers its own
    /// block of NUM_LEVELS numbers.
    /// </summary>
    public int GetSessionLevel() { return CurrentDifficulty * ALERConst.NUM_LEVELS + CurrentLevel; }
    public int GetLevel() { return GetSessionLevel(); }
    public int GetGamePoints() { return GamePoints; }
    public HA_ALER_Param GetParam() { return Param; }
    public DateTime GetStartDT() { return startDT; }
    public bool NeedsSaving() { return DataSetChanged; }
    public bool IsAssociatedWithPatient(HA_Patient patient) { return PatientID == patient.patientID; }

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
    {
        ResultID = newResultID;
        SessionID = sessionID;
        // With the flag cleared, the next save waits for another SetFinishedLevelValues.
        DataSetChanged = false;
    }

    public void SetSessionID(HA_DataID sessionID)
    {
        // Unlike SetIDAfterSave, this leaves DataSetChanged as it is.
        SessionID = sessionID;
    }
}

/// <summary>
/// Carries the values a new result needs beyond the patient and the param, for ALER_ResultFactory.
/// </summary>
public class ALER_ResultConstructorArgs
{
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public ALER_FinishedLevel FinishedLevel { get; private set; }

    public ALER_ResultConstructorArgs(int aDifficulty, int aLevel, ALER_FinishedLevel aFinishedLevel)
    {
        CurrentDifficulty = aDifficulty;
        CurrentLevel = aLevel;
        FinishedLevel = aFinishedLevel;
    }
}

public class ALER_ResultFactory : TrainingResultFactory<HA_ALER_Result, HA_ALER_Param, ALER_ResultConstructorArgs, int>
{
    public HA_ALER_Result BuildResult(HA_Patient aPatient, HA_ALER_Param aParam, ALER_ResultConstructorArgs extraArgs)
    {
        return new HA_ALER_Result(aPatient, aParam, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.FinishedLevel);
    }
}
