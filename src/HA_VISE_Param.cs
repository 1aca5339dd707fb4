/*
 * Holds one patient's VISE settings: time limit, task mix in percent, stars per level and drag
 * mode, and exports them as JSON through a LitJson exporter registered in the static constructor.
 * Constructors fill defaults first, the JSON one then overrides each key it finds, and the copy
 * constructor backs the CloneAndChange methods. The rotation share is never stored or exported; it
 * is derived from the other three. The container's one-argument GetParamForPatient passes 0 as the
 * unused int key.
 */
using System;
using LitJson;
using ObdaRo;

/// <summary>
/// Settings for one patient's VISE training. Every CloneAndChange method returns this same object
/// when the value is unchanged, otherwise a copy with an unset ParamID, so NeedsSaving reports it.
/// </summary>
public class HA_VISE_Param : TrainingParam<int> {

    static HA_VISE_Param() {
        JsonMapper.RegisterExporter<HA_VISE_Param>((param, writer) => {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("TrainDuration");
            writer.Write(param.TrainDuration);
            writer.WritePropertyName("PercentageImages");
            writer.Write(param.PercentageImages);
            writer.WritePropertyName("PercentageMath");
            writer.Write(param.PercentageMath);
            writer.WritePropertyName("PercentageMoney");
            writer.Write(param.PercentageMoney);
            writer.WritePropertyName("StarsPerLevel");
            writer.Write(param.StarsPerLevel);
            writer.WritePropertyName("DragMode");
            // DragMode is written as a JSON boolean; the JSON constructor reads it back with
            // JSON.GetBool.
            writer.Write(param.DragMode);
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Not exported; it is set from the patient argument, also when reading JSON.
    /// </summary>
    private HA_DataID PatientID;

    public HA_DataID ParamID { get; private set; }
    public HA_DataID GetID() {
        return ParamID;
    }

    public bool NeedsSaving() {
        // Stays true until SetIDAfterSave receives a set ID.
        return ParamID.IsUnset();
    }

    public void SetIDAfterSave(HA_DataID newID) {
        ParamID = newID;
    }

    /// <summary>
    /// Signed minutes: zero or below means no time limit.
    /// </summary>
    public int TrainDuration { get; private set; }
    /// <summary>
    /// These are the three stored shares; with the defaults of 25 each, rotation also gets 25.
    /// Example: 40, 30 and 20 leave 10 for rotation.
    /// </summary>
    public int PercentageImages { get; private set; }
    public int PercentageMath { get; private set; }
    public int PercentageMoney { get; private set; }
    /// <summary>
    /// Rotation takes the rest of the 100 percent.
    /// </summary>
    public int PercentageRotation { get { return 100 - PercentageImages - PercentageMath - PercentageMoney; } }
    public int StarsPerLevel { get; private set; }
    public bool DragMode { get; private set; }

    private void SetAllValuesToDefault(HA_Patient aPatient) {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        // -30 is at or below zero, so a new param has no time limit by default.
        TrainDuration = -30;
        PercentageImages = 25;
        PercentageMath = 25;
        PercentageMoney = 25;
        StarsPerLevel = 15;
        DragMode = false;
    }

    public HA_VISE_Param(HA_Patient aPatient) {
        SetAllValuesToDefault(aPatient);
    }

    public HA_VISE_Param(JsonData json, HA_Patient aPatient) {
        // Defaults come first, so any key missing from the JSON keeps its default value.
        SetAllValuesToDefault(aPatient);
        // A JSON without ParamID gives an unset ID, so the param reports NeedsSaving.
        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("TrainDuration"))
            TrainDuration = JSON.GetInt(json, "TrainDuration");
        if (json.Keys.Contains("PercentageImages"))
            PercentageImages = JSON.GetInt(json, "PercentageImages");
        if (json.Keys.Contains("PercentageMath"))
            PercentageMath = JSON.GetInt(json, "PercentageMath");
        if (json.Keys.Contains("PercentageMoney"))
            PercentageMoney = JSON.GetInt(json, "PercentageMoney");
        if (json.Keys.Contains("StarsPerLevel"))
            StarsPerLevel = JSON.GetInt(json, "StarsPerLevel");
        if (json.Keys.Contains("DragMode"))
            DragMode = JSON.GetBool(json, "DragMode");
    }

    public HA_VISE_Param(HA_VISE_Param other) {
        // A null source throws ArgumentNullException before any field is copied.
        if (other == null)
            throw new ArgumentNullException("other");
        // ParamID is copied too; every CloneAndChange then replaces it with an unset ID in its
        // object initializer, which runs after this constructor.
        ParamID = other.ParamID;
        PatientID = other.PatientID;
        TrainDuration = other.TrainDuration;
        PercentageImages = other.PercentageImages;
        PercentageMath = other.PercentageMath;
        PercentageMoney = other.PercentageMoney;
        StarsPerLevel = other.StarsPerLevel;
        DragMode = other.DragMode;
    }

    public HA_VISE_Param CloneAndChangeTrainDuration(int newTrainDuration) {
        if (TrainDuration == newTrainDuration)
            return this;
        // Example: changing -30 to 20 gives a copy with 20 and an unset ID, while this object
        // keeps -30 and its ID.
        return new HA_VISE_Param(this) { TrainDuration = newTrainDuration, ParamID = new HA_DataID() };
    }

    /// <summary>
    /// The three shares change together and count as unchanged only when all three match; any
    /// single difference gives a new unsaved copy. Example: (25, 25, 30) from the defaults changes
    /// money only, and rotation drops to 20.
    /// </summary>
    public HA_VISE_Param CloneAndChangePercentage(int newImages, int newMath, int newMoney) {
        if (PercentageImages == newImages && PercentageMath == newMath && PercentageMoney == newMoney)
            return this;
        return new HA_VISE_Param(this) { PercentageImages = newImages, PercentageMath = newMath, PercentageMoney = newMoney, ParamID = new HA_DataID() };
    }

    public HA_VISE_Param CloneAndChangeStarsPerLevel(int newStarsPerLevel) {
        if (StarsPerLevel == newStarsPerLevel)
            return this;
        return new HA_VISE_Param(this) { StarsPerLevel = newStarsPerLevel, ParamID = new HA_DataID() };
    }

    public HA_VISE_Param CloneAndChangeDragMode(bool newDragMode) {
        if (DragMode == newDragMode)
            return this;
        return new HA_VISE_Param(this) { DragMode = newDragMode, ParamID = new HA_DataID() };
    }

    /// <summary>
    /// Only the patient is compared; the int argument is ignored.
    /// </summary>
    public bool IsAssociatedWithPatient(HA_Patient patient, int unused) {
        // HA_DataID == compares ID strings, so an unset patient ID matches an unset stored one.
        return patient.patientID == PatientID;
    }
}

public class HA_VISE_Param_Factory : TrainingParamFactory<HA_VISE_Param, int> {
    public HA_VISE_Param BuildForPatient(HA_Patient patient, int unused) {
        // Gives an unsaved param with defaults.
        return new HA_VISE_Param(patient);
    }
    public HA_VISE_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) {
        return new HA_VISE_Param(json, patient);
    }
}

public class HA_VISE_Param_Container : TrainingParamContainer<HA_VISE_Param, HA_VISE_Param_Factory, int> {
    public HA_VISE_Param GetParamForPatient(HA_Patient patient) {
        return base.GetParamForPatient(patient, 0);
    }
}
