/*
 * Records one TIME task result for a patient and exports it as JSON through a LitJson exporter
 * registered in the static constructor. The constructor fixes patient, param, difficulty and level
 * and takes its own copy of the star table. Only assigning wasCorrect marks the result for saving;
 * GamePoints and StartDT move endDT to now without marking it. SetIDAfterSave stores the server's
 * result and session IDs and clears the mark until the next answer.
 */
using System;
using LitJson;
using ObdaRo;

/// <summary>
/// One TIME result. It covers the tasks of one level; after each task wasCorrect holds that task's
/// answer and the result is saved again, so every task reaches the server.
/// </summary>
public class HA_TIME_Result : TrainingResult<HA_TIME_Param, int>
{
    /// <summary>
    /// False until wasCorrect is set; NeedsSaving returns it and SetIDAfterSave clears it.
    /// </summary>
    bool DataSetChanged;
    HA_DataID ResultID;
    HA_DataID SessionID;
    readonly HA_DataID PatientID;
    readonly HA_TIME_Param Param;
    /// <summary>
    /// DateTime.MinValue until set; the exporter writes both dates in the round-trip "o" format.
    /// </summary>
    DateTime startDT = DateTime.MinValue;
    DateTime endDT = DateTime.MinValue;
    int gamePoints;
    bool correct;

    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public int pauseDuration { get; set; }
    public TIME_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    static HA_TIME_Result()
    {
        JsonMapper.RegisterExporter<HA_TIME_Result>((res, writer) =>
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
            writer.WritePropertyName("Level"); writer.Write(res.GetSessionLevel());
            writer.WritePropertyName("CorrectPercent"); writer.Write(res.GetCorrectPercent());
            // The stars write themselves into the same writer, nested under this key.
            writer.WritePropertyName("PuzzleLevelStars"); res.PuzzleLevelStars.ToJson(writer);
            writer.WriteObjectEnd();
        });
    }

    public HA_TIME_Result(HA_Patient aPatient, HA_TIME_Param aParam, int aDifficulty, int aLevel, TIME_PuzzleLevelStars aPuzzleLevelStars)
    {
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;
        Param = aParam;
        CurrentDifficulty = aDifficulty;
        CurrentLevel = aLevel;
        // A copy, so results waiting to be saved keep the stars of their own time.
        PuzzleLevelStars = new TIME_PuzzleLevelStars(aPuzzleLevelStars);
    }

    public TIMEConst.TIME_AREAS CurrentArea { get { return (TIMEConst.TIME_AREAS)CurrentDifficulty; } }
    /// <summary>
    /// Indexes NUM_LEVELS by difficulty, so CurrentDifficulty must be below numPuzzDiff or this
    /// throws.
    /// </summary>
    public int numLevelsAtArea { get { return TIMEConst.NUM_LEVELS[CurrentDifficulty]; } }
    public int numPuzzDiff { get { return TIMEConst.NUM_LEVELS.Length; } }

    /// <summary>
    /// Every answer marks the result for saving, even when it repeats the last one; a result
    /// without an answer is not saved.
    /// </summary>
    public bool wasCorrect
    {
        get { return correct; }
        set
        {
            correct = value;
            endDT = DateTime.Now;
            DataSetChanged = true;
        }
    }

    public int GamePoints
    {
        get { return gamePoints; }
        // Moves endDT but does not mark the result for saving.
        set { gamePoints = value; endDT = DateTime.Now; }
    }

    public DateTime StartDT
    {
        get { return startDT; }
        set { startDT = value; endDT = DateTime.Now; }
    }

    public int CurrentPuzzleLevelStarCount { get { return PuzzleLevelStars[CurrentDifficulty, CurrentLevel]; } }

    public void SetPuzzleLevelStar(int difficulty, int level, int stars)
    {
        // Changes only this result's copy of the stars and does not mark the result for saving.
        PuzzleLevelStars[difficulty, level] = stars;
    }

    /// <summary>
    /// A single answer makes the result all or nothing: true gives 100, false gives 0.
    /// </summary>
    public float GetCorrectPercent() { return correct ? 100 : 0; }
    public int GetSessionLevel() { return TIMEConst.SessionLevel(CurrentDifficulty, CurrentLevel); }
    /// <summary>
    /// Returns the session level, the same number exported as Level.
    /// </summary>
    public int GetLevel() { return GetSessionLevel(); }
    public int GetGamePoints() { return GamePoints; }
    public HA_TIME_Param GetParam() { return Param; }
    public DateTime GetStartDT() { return startDT; }
    public bool NeedsSaving() { return DataSetChanged; }
    public bool IsAssociatedWithPatient(HA_Patient patient) { return PatientID == patient.patientID; }

    /// <summary>
    /// Clears the save mark, so the result is sent again only after the next wasCorrect assignment.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
    {
        ResultID = newResultID;
        SessionID = sessionID;
        DataSetChanged = false;
    }

    public void SetSessionID(HA_DataID sessionID)
    {
        // Unlike SetIDAfterSave, this leaves the save mark as it is.
        SessionID = sessionID;
    }
}

public class TIME_ResultConstructorArgs
{
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public TIME_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    public TIME_ResultConstructorArgs(int aDifficulty, int aLevel, TIME_PuzzleLevelStars aPuzzleLevelStars)
    {
        CurrentDifficulty = aDifficulty;
        CurrentLevel = aLevel;
        // Keeps the caller's star object by reference; the result constructor makes the copy.
        PuzzleLevelStars = aPuzzleLevelStars;
    }
}

public class TIME_ResultFactory : TrainingResultFactory<HA_TIME_Result, HA_TIME_Param, TIME_ResultConstructorArgs, int>
{
    public HA_TIME_Result BuildResult(HA_Patient aPatient, HA_TIME_Param aParam, TIME_ResultConstructorArgs extraArgs)
    {
        // Unpacks the argument bundle into the result constructor.
        return new HA_TIME_Result(aPatient, aParam, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.PuzzleLevelStars);
    }
}
