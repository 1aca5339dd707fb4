/*
 * Holds the VIME training duration setting for one patient, plus an ID that stays unset until the
 * setting has been stored. A static constructor registers a LitJson exporter that writes ParamID
 * and TrainDuration. Every constructor that takes a patient first applies the defaults, so values
 * missing from JSON keep their defaults. The factory creates these params either with defaults or
 * from JSON. The container adds a one-argument lookup that fills the generic int key with 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using LitJson;

[SuppressMessage("ReSharper", "CheckNamespace")]
public class HA_VIME_Param : TrainingParam<int> {
    public static int TrainDurationMIN = 10;
    /// <summary>
    /// Starting duration applied by SetAllValuesToDefault before any JSON value is read.
    /// </summary>
    public static int TrainDurationDEFAULT = 20;
    /// <summary>
    /// Upper cap for durations read from JSON.
    /// </summary>
    public static int TrainDurationMAX = 60;
    private HA_DataID PatientID;

    static HA_VIME_Param() {

        // JSON Serialization for HA_VIME_Param class
        // Used in VIMEDataSaver.Save_VIME_Result()
        JsonMapper.RegisterExporter<HA_VIME_Param>((param, writer) => {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("TrainDuration");
            writer.Write(param.TrainDuration);
            writer.WriteObjectEnd();
        });

    }


    /// <summary>
    /// Defaults are set first, so a null json or an absent key leaves a complete default object;
    /// PatientID always comes from aPatient, never from the JSON.
    /// </summary>
    public HA_VIME_Param (JsonData json, HA_Patient aPatient) {
        SetAllValuesToDefault(aPatient);
        if (json == null)
            return;

        ParamID = new HA_DataID(json, "ParamID");

        if (json.Keys.Contains("TrainDuration")) {
            int newTrainDuration = ObdaRo.JSON.GetInt(json, "TrainDuration");
            // Only an upper cap is applied here: a stored 90 becomes 60, while 45 stays 45.
            TrainDuration = newTrainDuration < TrainDurationMAX ? newTrainDuration : TrainDurationMAX;
        }
    }

    public HA_DataID ParamID { get; private set; }
    public HA_DataID GetID() => ParamID;

    /// <summary>
    /// An unset ID marks a param that has not been stored yet.
    /// </summary>
    public bool NeedsSaving() => ParamID.IsUnset();
    public void SetIDAfterSave(HA_DataID newID) { ParamID = newID; }

    public int TrainDuration { get; private set; }

    private void SetAllValuesToDefault (HA_Patient aPatient) {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainDuration = TrainDurationDEFAULT;
    }
    public HA_VIME_Param (HA_Patient aPatient) {
        SetAllValuesToDefault(aPatient);
    }
    /// <summary>
    /// The copy keeps the same ParamID, so it counts as already saved whenever the source did.
    /// </summary>
    public HA_VIME_Param (HA_VIME_Param other) {
        if (other == null)
            throw new ArgumentNullException(nameof(other));
        ParamID = other.ParamID;
        PatientID = other.PatientID;
        TrainDuration = other.TrainDuration;
    }

    /// <summary>
    /// When the value is unchanged, the same instance comes back. Otherwise a copy with a fresh
    /// unset ID is returned, so its NeedsSaving is true and it is stored as a new param.
    /// </summary>
    public HA_VIME_Param CloneAndChangeTrainDuration(int newTrainDuration) {
        if (TrainDuration == newTrainDuration)
            return this;
        return new HA_VIME_Param(this) {TrainDuration = newTrainDuration, ParamID = new HA_DataID()};
    }
    /// <summary>
    /// The int argument is ignored; matching is by patient ID alone.
    /// </summary>
    public bool IsAssociatedWithPatient(HA_Patient patient, int unused) => patient.patientID == PatientID;
}

[SuppressMessage("ReSharper", "CheckNamespace")]
public class HA_VIME_Param_Factory : TrainingParamFactory<HA_VIME_Param, int> {
    public HA_VIME_Param BuildForPatient(HA_Patient patient, int unused) {
        return new HA_VIME_Param(patient);
    }
    public HA_VIME_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) {
        return new HA_VIME_Param(json, patient);
    }
}

[SuppressMessage("ReSharper", "CheckNamespace")]
public class HA_VIME_Param_Container : TrainingParamContainer<HA_VIME_Param, HA_VIME_Param_Factory, int> {
    public HA_VIME_Param GetParamForPatient(HA_Patient patient) {
        // VIME params have no extra key, so 0 fills the generic int slot of the base lookup.
        int unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
