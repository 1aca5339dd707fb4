/*
 * Holds the training duration setting for one patient, with defaults, clamping on load and a JSON
 * exporter registered in the static constructor. The JSON and patient constructors both call
 * SetAllValuesToDefault first, so PatientID and a default-constructed ParamID are set before JSON
 * values override them. The duration is never edited in place from outside;
 * CloneAndChangeTrainDuration produces a separate instance instead.
 */
using System;
using LitJson;
using UnityEngine.Assertions;

public class HA_VISA_Param : TrainingParam<int>
{
    static public int TrainDurationMIN = 10;
    static public int TrainDurationDEFAULT = 20;
    static public int TrainDurationMAX = 60;

    static HA_VISA_Param()
    {
        JsonMapper.RegisterExporter<HA_VISA_Param>((param, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("TrainDuration");
            writer.Write(param.TrainDuration);
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Clamps TrainDuration read from JSON: 75 becomes 60, 5 becomes 10, and 30 stays. A negative
    /// value is kept as is, because the lower bound applies only from zero upward. A null json
    /// leaves every default in place.
    /// </summary>
    public HA_VISA_Param(JsonData json, HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
        if (json == null)
        {
            return;
        }

        ParamID = new HA_DataID(json, "ParamID");

        if (json.Keys.Contains("TrainDuration"))
        {
            int trainDuration = ObdaRo.JSON.GetInt(json, "TrainDuration");

            if (trainDuration > TrainDurationMAX)
            {
                trainDuration = TrainDurationMAX;
            }

            if (trainDuration >= 0 && trainDuration < TrainDurationMIN)
            {
                trainDuration = TrainDurationMIN;
            }

            TrainDuration = trainDuration;
        }
    }

    public HA_DataID ParamID { get; private set; }

    public HA_DataID GetID()
    {
        return ParamID;
    }

    public bool NeedsSaving()
    {
        return ParamID.IsUnset();
    }

    public void SetIDAfterSave(HA_DataID newID)
    {
        ParamID = newID;
    }

    public int TrainDuration { get; private set; }

    HA_DataID PatientID;

    void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainDuration = TrainDurationDEFAULT;
    }

    public HA_VISA_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    public HA_VISA_Param(HA_VISA_Param other)
    {
        if (other == null)
        {
            throw new System.ArgumentNullException(nameof(other));
        }

        this.ParamID = other.ParamID;
        this.PatientID = other.PatientID;
        this.TrainDuration = other.TrainDuration;
    }

    /// <summary>
    /// Returns this unchanged when the duration is equal. Otherwise it copies all fields and gives
    /// the copy a new default-constructed ParamID in place of the source's, so the copy does not
    /// carry the stored record's ID.
    /// </summary>
    public HA_VISA_Param CloneAndChangeTrainDuration(int newTrainDuration)
    {
        if (this.TrainDuration == newTrainDuration)
        {
            return this;
        }
        
        HA_VISA_Param newVISA_Param = new HA_VISA_Param(this);
        newVISA_Param.TrainDuration = newTrainDuration;
        newVISA_Param.ParamID = new HA_DataID(); // changed programmatically

        return newVISA_Param;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        return (
            (patient.patientID == this.PatientID)
        );
    }
}
