/*
 * Holds one patient's VIPL setting, a training duration in minutes, together with the ID it was
 * stored under. The factory builds it from a patient or from JSON, and values read from JSON are
 * clamped. The container looks settings up per patient. A clone made with a different duration
 * gets a fresh ID.
 */
using ObdaRo;
using LitJson;

public class HA_VIPL_Param : TrainingParam<int>
{
    HA_DataID PatientID;

    static public int TrainDurationMIN;
    static public int TrainDurationDEFAULT;
    static public int TrainDurationMAX;

    static HA_VIPL_Param()
    {
        TrainDurationMIN = 10;
        TrainDurationDEFAULT = 20;
        TrainDurationMAX = 60;

        // Registered once, in the static constructor, so that LitJson writes only ParamID and
        // TrainDuration; PatientID never reaches the JSON.
        JsonMapper.RegisterExporter<HA_VIPL_Param>((param, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());

            writer.WritePropertyName("TrainDuration"); writer.Write(param.TrainDuration);

            writer.WriteObjectEnd();
        });
    }

    public HA_VIPL_Param(JsonData json, HA_Patient aPatient)
    {
        // Defaults come first, so a null json, or one without TrainDuration, still yields a usable
        // object for the patient.
        this.SetAllValuesToDefault(aPatient);

        if (json == null) { return; }

        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("TrainDuration"))
        {
            int td = JSON.GetInt(json, "TrainDuration");
            // Clamps into 10..60 but lets negatives through unchanged: 75 becomes 60, 0 or 5
            // becomes 10, and -20 stays -20.
            if (td > TrainDurationMAX) { td = TrainDurationMAX; }
            if ((td >= 0) && (td < TrainDurationMIN)) { td = TrainDurationMIN; }
            TrainDuration = td;
        }
    }

    public HA_DataID ParamID { get; private set; }

    public HA_DataID GetID() { return ParamID; }
    public bool NeedsSaving() { return ParamID.IsUnset(); }
    public void SetIDAfterSave(HA_DataID newID) { ParamID = newID; }

    public int TrainDuration { get; private set; }

    private void SetAllValuesToDefault(HA_Patient aPatient)
    {
        this.ParamID = new HA_DataID();
        this.PatientID = aPatient.patientID;

        this.TrainDuration = TrainDurationDEFAULT;
    }

    public HA_VIPL_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    public HA_VIPL_Param(HA_VIPL_Param other)
    {
        if (other == null) throw new System.ArgumentNullException("other");

        this.ParamID = other.ParamID;
        this.PatientID = other.PatientID;
        this.TrainDuration = other.TrainDuration;
    }

    public HA_VIPL_Param CloneAndChangeTrainDuration(int newTrainDuration)
    {
        // Returns the same instance when the duration is unchanged. Otherwise the copy drops the
        // stored ParamID for a new HA_DataID, the same value SetAllValuesToDefault gives a freshly
        // built object.
        if (TrainDuration == newTrainDuration) { return this; }

        return new HA_VIPL_Param(this)
        {
            TrainDuration = newTrainDuration,
            ParamID = new HA_DataID()
        };
    }

    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        return patient.patientID == PatientID;
    }
}

public class HA_VIPL_Param_Factory : TrainingParamFactory<HA_VIPL_Param, int>
{
    public HA_VIPL_Param BuildForPatient(HA_Patient patient, int unused)
    {
        return new HA_VIPL_Param(patient);
    }

    public HA_VIPL_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_VIPL_Param(json, patient);
    }
}

public class HA_VIPL_Param_Container : TrainingParamContainer<HA_VIPL_Param, HA_VIPL_Param_Factory, int>
{
    public HA_VIPL_Param GetParamForPatient(HA_Patient patient)
    {
        // The int argument is ignored by this type's factory and by IsAssociatedWithPatient, so 0
        // is passed.
        int unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
