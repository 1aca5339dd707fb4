using System;
using LitJson;
using UnityEngine;

/// <summary>
/// Training settings for one patient; currently only the training duration in minutes.
/// </summary>
public class HA_VISP_Param
    : TrainingParam<int>
{
    //reference to the Patient is needed, because the param cannot be stored in the ResultContainer when PatientID is unset
    //the ParamID is also used further down the DataSaveChain because the ParamID is not accessible inside the ResuktContainer
    //this attribute is private, because there is no need foe outside methods to alter the id (I can add a getter later, if I need it in the future)
    private HA_DataID PatientID; 
    //====================================
    //Param specific StaticContructor
    public static int TrainDurationMIN = 10;
    public static int TrainDurationDEFAULT = 20;
    public static int TrainDurationMAX = 60;

    static HA_VISP_Param()
    {
        JsonMapper.RegisterExporter<HA_VISP_Param>(
            (HA_VISP_Param param, JsonWriter writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("ParamID");        writer.Write(param.ParamID.ToJsonValue());
                writer.WritePropertyName("TrainDuration");  writer.Write(param.TrainDuration);
                writer.WriteObjectEnd();
            });
    }

    /// <summary>
    /// Defaults are set first, so a null JSON or missing keys leave a param with an unset ID and
    /// the default duration.
    /// </summary>
    public HA_VISP_Param(JsonData json, HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);

        if (json == null) { return; }

        ParamID = new HA_DataID(json, "ParamID");

        if (json.Keys.Contains("TrainDuration"))
        {
            int value = ObdaRo.JSON.GetInt(json, "TrainDuration");
            // Values above MAX are lowered to 60 and values from 0 to 9 are raised to 10. Negative
            // values pass through unchanged; TrainingEndTime treats them as having no time limit.
            if (value > TrainDurationMAX) { value = TrainDurationMAX; }
            if ((value >= 0) && (value < TrainDurationMIN)) { value = TrainDurationMIN; }

            TrainDuration = value;
        }
    }

    //============= methods for TrainingParam interface

    public HA_DataID ParamID { get; private set; } // just a reference to this param.
    public HA_DataID GetID() { return ParamID; }

    /// <summary>
    /// A param counts as unsaved until it has been given a server ID.
    /// </summary>
    public bool NeedsSaving() { return ParamID.IsUnset(); }
    public void SetIDAfterSave(HA_DataID newID) { ParamID = newID; }

    //------------ some methods from the orginial code ----
    public int TrainDuration { get; private set; }

    //constructors
    private void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        this.TrainDuration = TrainDurationDEFAULT;
    }

    public HA_VISP_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    //setting all members to be the same as 'other'-ones
    public HA_VISP_Param(HA_VISP_Param other)
    {
        // Copies the ID too, so the copy counts as the same stored param until the ID is replaced.
        if (other == null) { throw new System.ArgumentNullException("other"); }
        this.ParamID = other.ParamID;
        this.PatientID = other.PatientID;
        this.TrainDuration = other.TrainDuration;
    }

    //factory menthos (clone-method) for changing settings

    public HA_VISP_Param CloneAndChangeTrainDuration(int newTrainDuration)
    {
        // Returns the same instance when nothing changes, so callers must not assume a new object.
        if (this.TrainDuration == newTrainDuration) { return this; }

        HA_VISP_Param copy = new HA_VISP_Param(this);
        copy.TrainDuration = newTrainDuration;
        // A changed duration gets an unset ID, so it is saved as a new param.
        copy.ParamID = new HA_DataID();
        return copy;
    }

    //can be uswd to see if a param is compatible with the current patient
    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // Matches on the patient ID only. The int argument is ignored.
        return (patient.patientID == this.PatientID);
    }
}

public class HA_VISP_Param_Factory
    : TrainingParamFactory<HA_VISP_Param, int>
{
    public HA_VISP_Param BuildForPatient(HA_Patient patient, int unused)
    {
        return new HA_VISP_Param(patient);
    }
    public HA_VISP_Param BuildForPatientFromJSON(HA_Patient patient, int unused, LitJson.JsonData json)
    {
        return new HA_VISP_Param(json, patient);
    }
}

public class HA_VISP_Param_Container
    : TrainingParamContainer<HA_VISP_Param, HA_VISP_Param_Factory, int>
{
    public HA_VISP_Param GetParamForPatient(HA_Patient patient)
    {
        int unused = 0;
        return base.GetParamForPatient(patient, unused);
    }
}
