/*
 * Holds one patient's APHA settings: the training duration in minutes, the tasks per exercise and
 * whether images are shown. JSON input starts from the defaults and limits the values. The static
 * constructor registers how LitJson writes the object. Each CloneAndChange method returns the same
 * object when the value is unchanged, and otherwise a copy with a new ID.
 */
using UnityEngine;
using LitJson;


public class HA_APHA_Param : TrainingParam<int>
{
    HA_DataID PatientID;
    /// <summary>
    /// The JSON constructor only caps TrainDuration at TrainDurationMAX; clones apply no limits.
    /// </summary>
    public static int TrainDurationMIN = 10, TrainDurationDEFAULT = -30, TrainDurationMAX = 60;
    public static bool ShowImagesDEFAULT = true;
    public static int NumTasksPerExerciseMIN = 10, NumTasksPerExerciseDEFAULT = 10, NumTasksPerExerciseMAX = 50;
    /// <summary>
    /// A star count at or below this value makes SwitchDifficulies_SaveResult step down.
    /// </summary>
    public static int NumStarsForDown = -3;
   
    static HA_APHA_Param()
    {
        // The exporter writes the ID, duration, task count and ShowImages, but not PatientID.
        JsonMapper.RegisterExporter<HA_APHA_Param>(
            (param, writer) =>
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("ParamID");
                writer.Write(param.ParamID.ToJsonValue());
                writer.WritePropertyName("TrainDuration");
                writer.Write(param.TrainDuration);
                writer.WritePropertyName("NumTasksPerExercise");
                writer.Write(param.NumTasksPerExercise);
                writer.WritePropertyName("ShowImages");
                writer.Write(param.ShowImages);
                writer.WriteObjectEnd();
            });

    }
    public HA_APHA_Param(JsonData json, HA_Patient aPatient)
    {
        // Starting from the defaults means a missing key keeps its default, while ParamID is
        // always read.
        SetAllValuesToDefault(aPatient);

        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("TrainDuration"))
        {
            int duration = ObdaRo.JSON.GetInt(json, "TrainDuration");
            // For example, 90 becomes 60, while values below TrainDurationMIN pass through
            // unchanged.
            if (duration > TrainDurationMAX)
            {
                duration = TrainDurationMAX;
            }
            TrainDuration = duration;
        }
        if (json.Keys.Contains("NumTasksPerExercise"))
        {
            // For example, 5 becomes 10 and 80 becomes 50.
            NumTasksPerExercise = Mathf.Clamp(ObdaRo.JSON.GetInt(json, "NumTasksPerExercise"), NumTasksPerExerciseMIN, NumTasksPerExerciseMAX);
        }
        if (json.Keys.Contains("ShowImages"))
        {
            ShowImages = ObdaRo.JSON.GetBool(json, "ShowImages");
        }
    }
    public HA_DataID ParamID { get; private set; }
    public HA_DataID GetID()
    {
        return ParamID;
    }

    public bool NeedsSaving()
    {
        // An unset ID marks parameters that have not been saved yet, such as new defaults or
        // changed clones.
        return ParamID.IsUnset();
    }

    public void SetIDAfterSave(HA_DataID newID)
    {
        ParamID = newID;
    }

    public int TrainDuration { get; private set; } // in minutes
    public bool ShowImages { get; private set; }

    public int NumTasksPerExercise { get; private set; }

    public HA_APHA_Param CloneAndChangeNumTasksPerExercise(int newNumTasksPerExercise)
    {
        if (newNumTasksPerExercise == NumTasksPerExercise)
        {
            return this; // don't clone if nothing is changed
        }

        // The new HA_DataID takes the copy away from the stored ID, so it is seen as a separate
        // parameter set.
        return new HA_APHA_Param(this)
        {
            NumTasksPerExercise = newNumTasksPerExercise,
            ParamID = new HA_DataID(),
        };
    }

    public HA_APHA_Param CloneAndChangeShowImages(bool newShowImages)
    {
        if (newShowImages == ShowImages)
        {
            return this; // don't clone if nothing is changed
        }

        return new HA_APHA_Param(this)
        {
            ShowImages = newShowImages,
            ParamID = new HA_DataID(),
        };
    }

    void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainDuration = TrainDurationDEFAULT;
        NumTasksPerExercise = NumTasksPerExerciseDEFAULT;
        ShowImages = ShowImagesDEFAULT;
    }
   
    public HA_APHA_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    /// <summary>
    /// Copies every field, ID included; the CloneAndChange methods then replace the ID themselves.
    /// </summary>
    public HA_APHA_Param(HA_APHA_Param other)
    {
        // do a copy
        if (other == null)
        {
            throw new System.ArgumentNullException("other");
        }
        this.ParamID = other.ParamID;
        this.PatientID = other.PatientID;
        this.TrainDuration = other.TrainDuration;
        this.NumTasksPerExercise = other.NumTasksPerExercise;
        this.ShowImages = other.ShowImages;
    }

    public HA_APHA_Param CloneAndChangeTrainDuration(int newTrainDuration)
    {
        if (TrainDuration == newTrainDuration)
        {
            return this; // don't clone if nothing is changed
        }
        return new HA_APHA_Param(this)
        {
            TrainDuration = newTrainDuration,
            ParamID = new HA_DataID(),
        };
    }
    /// <summary>
    /// Matches by patient ID only; the int argument is ignored.
    /// </summary>
    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        return patient.patientID == PatientID;
    }
}
