/*
 * Records how a patient did at one APHA exercise and exports it to JSON through a LitJson exporter
 * registered by the static constructor. Every value that can change after construction is a
 * Property created from one ObjectHandle. That handle supplies both the change state that
 * NeedsSaving reads and the time that GetEndDT reports. Callers count tasks in numTasks and feed
 * each task's percentage into CorrectPercent, and a save resets the state through SetIDAfterSave.
 */
using System;
using LitJson;
using ChangeTracked;

/// <summary>
/// The result of the tasks a patient does at one exercise of one APHA module, group and exercise.
/// </summary>
public class HA_APHA_Result : TrainingResult<HA_APHA_Param, int>
{
    /// <summary>
    /// Owns all the tracked properties below. NeedsSaving reads its ParentObjectChangedState,
    /// GetEndDT reads its LastChangedTime, and SetIDAfterSave calls MarkAsSaved.
    /// </summary>
    private ObjectHandle ChangeTracker = new ObjectHandle();

    private Property<HA_DataID> ResultID;
    private Property<HA_DataID> SessionID;
    /// <summary>
    /// These are plain fields, set once in the constructor and kept outside the tracker.
    /// </summary>
    private readonly HA_DataID PatientID;
    private readonly HA_APHA_Param Param;

    private Property<DateTime> startDT;
    private Property<int> gamePoints;
    private Property<int> numTasksDone;
    private Property<float> sumCorrectPercent;
    private Property<int> pauseSeconds;

    public GlobalConst.HA_TrainModule ResultModule { get; private set; }
    /// <summary>
    /// The module's enum value minus APH0's, so APH0 itself gives 0. GetLevel passes this number to
    /// APHAConst.NumExercisesInGroup.
    /// </summary>
    public int ResultModuleNo { get { return ResultModule - GlobalConst.HA_TrainModule.APH0; } }
    public int ResultGroup { get; private set; }
    public int ResultExercise { get; private set; }

    static HA_APHA_Result()
    {
        JsonMapper.RegisterExporter<HA_APHA_Result>(
            (res, writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("ResultID");
                writer.Write(res.ResultID.Get().ToJsonValue());
                writer.WritePropertyName("SessionID");
                writer.Write(res.SessionID.Get().ToJsonValue());
                writer.WritePropertyName("ParamID");
                writer.Write(res.Param.ParamID.ToJsonValue());
                writer.WritePropertyName("StartDT");
                writer.Write(res.startDT.Get().ToString("o"));
                writer.WritePropertyName("EndDT");
                // EndDT is not stored; it is the tracker's last change time.
                writer.Write(res.GetEndDT().ToString("o"));
                writer.WritePropertyName("GamePoints");
                writer.Write(res.GamePoints);
                writer.WritePropertyName("Module");
                writer.Write(res.ResultModule.ToString());
                writer.WritePropertyName("Group");
                writer.Write(res.ResultGroup);
                writer.WritePropertyName("Exercise");
                writer.Write(res.ResultExercise);
                writer.WritePropertyName("Level");
                writer.Write(res.GetLevel());
                writer.WritePropertyName("NumTasks");
                writer.Write(res.numTasks);
                writer.WritePropertyName("CorrectPercent");
                writer.Write((double)res.CorrectPercent);
                writer.WritePropertyName("PauseDuration");
                writer.Write(res.pauseDuration);
                writer.WriteObjectEnd();
            });
    }

    public HA_APHA_Result(HA_Patient aPatient, HA_APHA_Param aParam, GlobalConst.HA_TrainModule aModule, int aGroup, int aExercise)
    {
        PatientID = aPatient.patientID;
        Param = aParam;
        ResultModule = aModule;
        ResultGroup = aGroup;
        ResultExercise = aExercise;

        // Each value is created from ChangeTracker, the handle that NeedsSaving and GetEndDT
        // consult.
        ResultID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
        startDT = ChangeTracker.CreateProperty<DateTime>(DateTime.MinValue);
        gamePoints = ChangeTracker.CreateProperty<int>(0);
        numTasksDone = ChangeTracker.CreateProperty<int>(0);
        sumCorrectPercent = ChangeTracker.CreateProperty<float>(0);
        pauseSeconds = ChangeTracker.CreateProperty<int>(0);
    }

    /// <summary>
    /// The tasks finished at this exercise.
    /// </summary>
    public int numTasks { get { return numTasksDone.Get(); } set { numTasksDone.Set(value); } }

    /// <summary>
    /// The mean of the tasks' correct percentages: each task adds its percentage after counting
    /// itself in numTasks (60 then 100 give 80).
    /// </summary>
    public float CorrectPercent
    {
        // With no tasks the mean is 0, avoiding a division by zero.
        get { return numTasks > 0 ? sumCorrectPercent.Get() / numTasks : 0; }
        // The setter adds to the running sum instead of storing the value. Reading CorrectPercent
        // right after setting it therefore gives the mean, not the number just set.
        set { sumCorrectPercent.Set(sumCorrectPercent.Get() + value); }
    }

    public int GamePoints { get { return gamePoints.Get(); } set { gamePoints.Set(value); } }

    /// <summary>
    /// Seconds of pause.
    /// </summary>
    public int pauseDuration { get { return pauseSeconds.Get(); } set { pauseSeconds.Set(value); } }

    public DateTime StartDT { get { return startDT.Get(); } set { startDT.Set(value); } }

    public DateTime GetStartDT()
    {
        return startDT.Get();
    }

    public DateTime GetEndDT()
    {
        return ChangeTracker.LastChangedTime;
    }

    /// <summary>
    /// Started and at least one task finished.
    /// </summary>
    public bool DataCompleteForSaving()
    {
        // A result that was never started, or has no finished task, is held back even when it has
        // changed.
        return StartDT != DateTime.MinValue && numTasks > 0;
    }

    public bool NeedsSaving()
    {
        return ChangeTracker.ParentObjectChangedState == State.IsChanged && DataCompleteForSaving();
    }

    /// <summary>
    /// Stores the IDs the save returned, then resets the tracker's state through MarkAsSaved.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID)
    {
        ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
        ChangeTracker.MarkAsSaved();
    }

    public void SetSessionID(HA_DataID _sessionID)
    {
        // Changes only the session ID; the tracker's saved state is not reset here.
        SessionID.Set(_sessionID);
    }

    public HA_APHA_Param GetParam()
    {
        return Param;
    }

    /// <summary>
    /// The module's level, as APHAConst.GroupExerciseFromLevel reads it: the exercises of the
    /// groups before, plus the exercise.
    /// </summary>
    public int GetLevel()
    {
        // For exercise 1 in group 2, with groups 0 and 1 holding 5 and 4 exercises, the level is 1
        // + 5 + 4 = 10.
        int level = ResultExercise;
        for (int g = 0; g < ResultGroup; g++)
        {
            // In group 0 the loop does not run, so the level is the exercise itself.
            level += APHAConst.NumExercisesInGroup(ResultModuleNo, g);
        }
        return level;
    }

    public float GetCorrectPercent()
    {
        return CorrectPercent;
    }

    public int GetGamePoints()
    {
        return GamePoints;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient)
    {
        return PatientID == patient.patientID;
    }
}

/// <summary>
/// The module, group and exercise a new APHA result is for, in the same order as the result's
/// constructor takes them.
/// </summary>
public class APHA_ResultConstructorArgs
{
    public GlobalConst.HA_TrainModule CurrentModule { get; private set; }
    public int CurrentGroup { get; private set; }
    public int CurrentExercise { get; private set; }

    public APHA_ResultConstructorArgs(GlobalConst.HA_TrainModule aModule, int aGroup, int aExercise)
    {
        CurrentModule = aModule;
        CurrentGroup = aGroup;
        CurrentExercise = aExercise;
    }
}
