/*
 * Holds one patient's TIME training settings and writes them to JSON through a LitJson exporter
 * registered in the static constructor. Params are built with defaults, optionally overridden from
 * server JSON, and are changed only through the CloneAndChange methods, which leave the original
 * untouched. A param needs saving while its ParamID is unset; SetIDAfterSave stores the server's
 * ID. The container's one-argument GetParamForPatient fixes the unused int key at 0.
 */
using ObdaRo;
using LitJson;

public class HA_TIME_Param : TrainingParam<int>
{
    HA_DataID PatientID;

    /// <summary>
    /// Public and writable, and read each time defaults are applied, so changing one affects only
    /// params built afterwards.
    /// </summary>
    static public int TrainDurationDEFAULT = 20;
    static public int StarsPerLevelDEFAULT = 5;
    static public int TimeUntilCountdownEndsDEFAULT = 5;

    static HA_TIME_Param()
    {
        JsonMapper.RegisterExporter<HA_TIME_Param>((param, writer) =>
        {
            writer.WriteObjectStart();
            // ParamID is written as its string, which is empty while the param is unsaved.
            writer.WritePropertyName("ParamID"); writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("TrainDuration"); writer.Write(param.TrainDuration);
            writer.WritePropertyName("StarsPerLevel"); writer.Write(param.StarsPerLevel);
            writer.WritePropertyName("WithAnticipationTick"); writer.Write(param.WithAnticipationTick);
            writer.WritePropertyName("WithVerbalTimeForms"); writer.Write(param.WithVerbalTimeForms);
            writer.WritePropertyName("TimeUntilCountdownEnds"); writer.Write(param.TimeUntilCountdownEnds);
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Keys missing from the JSON keep their defaults. A negative TrainDuration means "no limit".
    /// </summary>
    public HA_TIME_Param(JsonData json, HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);

        // A JSON without ParamID yields an unset ID, so such a param reports NeedsSaving.
        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("TrainDuration")) TrainDuration = JSON.GetInt(json, "TrainDuration");
        if (json.Keys.Contains("StarsPerLevel")) StarsPerLevel = JSON.GetInt(json, "StarsPerLevel");
        if (json.Keys.Contains("WithAnticipationTick")) WithAnticipationTick = (bool)json["WithAnticipationTick"];
        if (json.Keys.Contains("WithVerbalTimeForms")) WithVerbalTimeForms = (bool)json["WithVerbalTimeForms"];
        if (json.Keys.Contains("TimeUntilCountdownEnds")) TimeUntilCountdownEnds = JSON.GetInt(json, "TimeUntilCountdownEnds");
    }

    public HA_TIME_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    /// <summary>
    /// Copies every field including ParamID, so the copy shares the same ID object; the
    /// CloneAndChange initializers replace it afterwards.
    /// </summary>
    public HA_TIME_Param(HA_TIME_Param other)
    {
        ParamID = other.ParamID;
        PatientID = other.PatientID;
        TrainDuration = other.TrainDuration;
        StarsPerLevel = other.StarsPerLevel;
        WithAnticipationTick = other.WithAnticipationTick;
        WithVerbalTimeForms = other.WithVerbalTimeForms;
        TimeUntilCountdownEnds = other.TimeUntilCountdownEnds;
    }

    private void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        // The patient's ID is captured here and is not exported; params read from JSON take it
        // from the patient argument.
        PatientID = aPatient.patientID;
        TrainDuration = TrainDurationDEFAULT;
        StarsPerLevel = StarsPerLevelDEFAULT;
        WithAnticipationTick = true;
        WithVerbalTimeForms = false;
        TimeUntilCountdownEnds = TimeUntilCountdownEndsDEFAULT;
    }

    public HA_DataID ParamID { get; private set; }
    public int TrainDuration { get; private set; }
    public int StarsPerLevel { get; private set; }
    public bool WithAnticipationTick { get; private set; }
    public bool WithVerbalTimeForms { get; private set; }
    /// <summary>
    /// Seconds from the start of a countdown to its end.
    /// </summary>
    public int TimeUntilCountdownEnds { get; private set; }

    public HA_DataID GetID() { return ParamID; }
    /// <summary>
    /// Stays true after SetIDAfterSave if the new ID is itself unset.
    /// </summary>
    public bool NeedsSaving() { return ParamID.IsUnset(); }
    public void SetIDAfterSave(HA_DataID newID) { ParamID = newID; }

    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // Compares ID strings through HA_DataID ==; the int argument is ignored.
        return patient.patientID == PatientID;
    }

    // Each CloneAndChange returns the same instance when nothing changes, else a copy with an unset
    // ID, so the changed param is saved as a new one.
    public HA_TIME_Param CloneAndChangeTrainDuration(int newValue)
    {
        if (TrainDuration == newValue) return this;
        // The object initializer runs after the copy constructor and may use the private setters
        // because it is inside the class. Example: changing TrainDuration from 20 to 30 gives a
        // new object with 30 and an unset ID, while the old one keeps 20 and its saved ID.
        return new HA_TIME_Param(this) { TrainDuration = newValue, ParamID = new HA_DataID() };
    }

    public HA_TIME_Param CloneAndChangeStarsPerLevel(int newValue)
    {
        if (StarsPerLevel == newValue) return this;
        return new HA_TIME_Param(this) { StarsPerLevel = newValue, ParamID = new HA_DataID() };
    }

    public HA_TIME_Param CloneAndChangeWithAnticipationTick(bool newValue)
    {
        if (WithAnticipationTick == newValue) return this;
        return new HA_TIME_Param(this) { WithAnticipationTick = newValue, ParamID = new HA_DataID() };
    }

    public HA_TIME_Param CloneAndChangeWithVerbalTimeForms(bool newValue)
    {
        if (WithVerbalTimeForms == newValue) return this;
        return new HA_TIME_Param(this) { WithVerbalTimeForms = newValue, ParamID = new HA_DataID() };
    }

    public HA_TIME_Param CloneAndChangeTimeUntilCountdownEnds(int newValue)
    {
        if (TimeUntilCountdownEnds == newValue) return this;
        return new HA_TIME_Param(this) { TimeUntilCountdownEnds = newValue, ParamID = new HA_DataID() };
    }
}

public class HA_TIME_Param_Factory : TrainingParamFactory<HA_TIME_Param, int>
{
    public HA_TIME_Param BuildForPatient(HA_Patient patient, int unused)
    {
        // Builds an unsaved default param; the int argument is ignored.
        return new HA_TIME_Param(patient);
    }

    public HA_TIME_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_TIME_Param(json, patient);
    }
}

public class HA_TIME_Param_Container : TrainingParamContainer<HA_TIME_Param, HA_TIME_Param_Factory, int>
{
    public HA_TIME_Param GetParamForPatient(HA_Patient patient)
    {
        // Passes 0 as the int key, which this file's param methods ignore.
        return GetParamForPatient(patient, 0);
    }
}
