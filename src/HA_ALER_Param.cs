/*
 * Holds one patient's ALER settings and carries them to and from JSON. A static constructor
 * registers a LitJson exporter, and instances come from defaults, from JSON laid over defaults, or
 * as a copy of another param. Setters are private, so any change goes through a CloneAndChange
 * method, which hands back either the same instance or a copy with a fresh ID. NeedsSaving is then
 * true until SetIDAfterSave stores the ID that the save produced.
 */
using ObdaRo;
using LitJson;

public class HA_ALER_Param : TrainingParam<int>
{
    /// <summary>
    /// Taken from the patient in SetAllValuesToDefault, or copied from another param. The exporter
    /// does not write it, so the JSON constructor takes it from its patient argument instead.
    /// </summary>
    HA_DataID PatientID;

    // Durations in minutes, times in milliseconds. A negative TrainDuration means "no limit" and a
    // negative MaxReactiontime means "automatic": a rehearsal round sets the reaction time.
    static public int NumStimPerTaskMIN = 10;
    /// <summary>
    /// Nothing in this class applies the MIN and MAX values: neither the JSON constructor nor a
    /// CloneAndChange method clamps to them.
    /// </summary>
    static public int NumStimPerTaskDEFAULT = 20;
    static public int NumStimPerTaskMAX = 60;
    static public int TrainDurationMIN = 5;
    static public int TrainDurationDEFAULT = -20;
    static public int TrainDurationMAX = 60;
    static public int MaxReactiontimeMIN = 200;
    static public int MaxReactiontimeDEFAULT = -1000;
    static public int MaxReactiontimeMAX = 3000;
    static public int InterstimDistMIN = 1000;
    static public int InterstimDistDEFAULT = 2000;
    static public int InterstimDistMAX = 5000;
    static public int MinReactionTimeAdaptiveMIN = 200;
    static public int MinReactionTimeAdaptiveDEFAULT = 300;
    static public int MinReactionTimeAdaptiveMAX = 3000;

    /// <summary>
    /// Runs once before the type is first used, so the exporter is in place before any instance can
    /// reach JsonMapper.
    /// </summary>
    static HA_ALER_Param()
    {
        JsonMapper.RegisterExporter<HA_ALER_Param>((param, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID"); writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("NumStimPerTask"); writer.Write(param.NumStimPerTask);
            writer.WritePropertyName("TrainDuration"); writer.Write(param.TrainDuration);
            writer.WritePropertyName("MaxReactiontime"); writer.Write(param.MaxReactiontime);
            writer.WritePropertyName("InterstimDist"); writer.Write(param.InterstimDist);
            writer.WritePropertyName("MinReactionTimeAdaptive"); writer.Write(param.MinReactionTimeAdaptive);
            writer.WritePropertyName("UseNotificationSound"); writer.Write(param.UseNotificationSound);
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Keys missing from the JSON keep their defaults.
    /// </summary>
    public HA_ALER_Param(JsonData json, HA_Patient aPatient)
    {
        // Defaults come first, so every key missing from the JSON still has a value. PatientID,
        // which the JSON never holds, is also set here.
        SetAllValuesToDefault(aPatient);

        // Read without a key check, unlike the values below.
        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("NumStimPerTask")) NumStimPerTask = JSON.GetInt(json, "NumStimPerTask");
        if (json.Keys.Contains("TrainDuration")) TrainDuration = JSON.GetInt(json, "TrainDuration");
        if (json.Keys.Contains("MaxReactiontime")) MaxReactiontime = JSON.GetInt(json, "MaxReactiontime");
        if (json.Keys.Contains("InterstimDist")) InterstimDist = JSON.GetInt(json, "InterstimDist");
        if (json.Keys.Contains("MinReactionTimeAdaptive")) MinReactionTimeAdaptive = JSON.GetInt(json, "MinReactionTimeAdaptive");
        // LitJson's explicit cast to bool needs a JSON boolean at this key.
        if (json.Keys.Contains("UseNotificationSound")) UseNotificationSound = (bool)json["UseNotificationSound"];
    }

    /// <summary>
    /// Builds a param from defaults alone, with a newly created ParamID.
    /// </summary>
    public HA_ALER_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    /// <summary>
    /// Copies every value, ParamID included. The CloneAndChange methods then replace the ID in
    /// their object initializer, which runs after this constructor body.
    /// </summary>
    public HA_ALER_Param(HA_ALER_Param other)
    {
        ParamID = other.ParamID;
        PatientID = other.PatientID;
        NumStimPerTask = other.NumStimPerTask;
        TrainDuration = other.TrainDuration;
        MaxReactiontime = other.MaxReactiontime;
        InterstimDist = other.InterstimDist;
        MinReactionTimeAdaptive = other.MinReactionTimeAdaptive;
        UseNotificationSound = other.UseNotificationSound;
    }

    /// <summary>
    /// Shared by both patient constructors. It reads aPatient.patientID, so aPatient must not be
    /// null.
    /// </summary>
    private void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        NumStimPerTask = NumStimPerTaskDEFAULT;
        TrainDuration = TrainDurationDEFAULT;
        MaxReactiontime = MaxReactiontimeDEFAULT;
        InterstimDist = InterstimDistDEFAULT;
        MinReactionTimeAdaptive = MinReactionTimeAdaptiveDEFAULT;
        UseNotificationSound = false;
    }

    /// <summary>
    /// The setters are private, so only code in this class changes these values, such as the object
    /// initializers in the CloneAndChange methods and SetIDAfterSave.
    /// </summary>
    public HA_DataID ParamID { get; private set; }
    public int NumStimPerTask { get; private set; }
    public int TrainDuration { get; private set; }
    public int MaxReactiontime { get; private set; }
    public int InterstimDist { get; private set; }
    public int MinReactionTimeAdaptive { get; private set; }
    public bool UseNotificationSound { get; private set; }

    public HA_DataID GetID() { return ParamID; }
    /// <summary>
    /// Depends on the ID alone: a param needs saving while ParamID reports unset, and
    /// SetIDAfterSave ends that.
    /// </summary>
    public bool NeedsSaving() { return ParamID.IsUnset(); }
    public void SetIDAfterSave(HA_DataID newID) { ParamID = newID; }

    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // Matches on the patient ID only; the int argument plays no part.
        return patient.patientID == PatientID;
    }

    // Each CloneAndChange returns the same instance when nothing changes, else a copy with an unset
    // ID, so the changed param is saved as a new one.
    public HA_ALER_Param CloneAndChangeTrainDuration(int newValue)
    {
        // With TrainDuration 20, a call with 20 returns this instance, while a call with 30
        // returns a copy holding 30 and a new ParamID.
        if (TrainDuration == newValue) return this;
        return new HA_ALER_Param(this) { TrainDuration = newValue, ParamID = new HA_DataID() };
    }

    public HA_ALER_Param CloneAndChangeNumStimPerTask(int newValue)
    {
        if (NumStimPerTask == newValue) return this;
        return new HA_ALER_Param(this) { NumStimPerTask = newValue, ParamID = new HA_DataID() };
    }

    public HA_ALER_Param CloneAndChangeReactionParams(int newMaxReactiontime, int newInterstimDist, int newMinReactionTimeAdaptive)
    {
        // This instance is kept only when all three values match. If any one differs, the copy
        // takes all three new values.
        if (MaxReactiontime == newMaxReactiontime && InterstimDist == newInterstimDist && MinReactionTimeAdaptive == newMinReactionTimeAdaptive) return this;
        return new HA_ALER_Param(this)
        {
            MaxReactiontime = newMaxReactiontime,
            InterstimDist = newInterstimDist,
            MinReactionTimeAdaptive = newMinReactionTimeAdaptive,
            ParamID = new HA_DataID()
        };
    }

    public HA_ALER_Param CloneAndChangeUseNotificationSound(bool newValue)
    {
        if (UseNotificationSound == newValue) return this;
        return new HA_ALER_Param(this) { UseNotificationSound = newValue, ParamID = new HA_DataID() };
    }
}
