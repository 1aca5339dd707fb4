/*
 * Holds one patient's MEMO settings, builds them from defaults or from server JSON, and writes
 * them back as JSON through a LitJson exporter registered once in the static constructor. Both
 * constructors fill every field with defaults first, so the JSON path only overrides what it
 * finds. A param counts as unsaved while its ParamID is unset; after the server stores it,
 * SetIDAfterSave installs the returned ID. The factory wraps the two constructors for the generic
 * container and ignores the int argument.
 */
using System;

using LitJson;

using ObdaRo;

//--------------------------------------------------------------------------------------------------

/// <summary>
/// Parameterset used for running MEMO: the kind of task and whether the questions keep their order.
/// </summary>
public class HA_MEMO_Param : TrainingParam<int>
{
    /// <summary>
    /// Used only by IsAssociatedWithPatient; the exporter does not write it, so when JSON is read
    /// it comes from the patient passed in.
    /// </summary>
    HA_DataID PatientID;
    public HA_DataID ParamID { get; private set; }
    public MEMOConst.ContainerUsageElement TrainingUsage { get; private set; }
    public bool SortEasyQuestions { get; private set; }
    public bool SortAllQuestions { get; private set; }

    //---------------------------------------------------------------------------

    static HA_MEMO_Param()
    {
        // TrainingUsage is written as the enum name, as HA_MEMO_Result writes its TaskKind.
        JsonMapper.RegisterExporter<HA_MEMO_Param>((param, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());
            writer.WritePropertyName("TrainingUsage");
            writer.Write(param.TrainingUsage.ToString());
            writer.WritePropertyName("SortEasyQuestions");
            writer.Write(param.SortEasyQuestions);
            writer.WritePropertyName("SortAllQuestions");
            writer.Write(param.SortAllQuestions);
            writer.WriteObjectEnd();
        });
    }

    //---------------------------------------------------------------------------
    public HA_MEMO_Param(JsonData json, HA_Patient aPatient)
    {
        // Defaults come first so that keys missing from the JSON keep their default values.
        SetAllValuesToDefault(aPatient);

        ParamID = new HA_DataID(json, "ParamID");
        // The current default is passed as the fallback, so a missing key keeps UsageSlideShow.
        TrainingUsage = JSON.GetEnumVal<MEMOConst.ContainerUsageElement>(json, "TrainingUsage", TrainingUsage);
        SortEasyQuestions = JSON.GetBoolOrDefault(json, "SortEasyQuestions", SortEasyQuestions);
        SortAllQuestions = JSON.GetBoolOrDefault(json, "SortAllQuestions", SortAllQuestions);
    }

    public HA_MEMO_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainingUsage = MEMOConst.ContainerUsageElement.UsageSlideShow;
        SortEasyQuestions = false;
        SortAllQuestions = false;
    }

    //---------------------------------------------------------------------------

    public bool NeedsSaving()
    {
        // Passing an unset ID to SetIDAfterSave leaves this true.
        return ParamID.IsUnset();
    }

    public void SetIDAfterSave(HA_DataID newID)
    {
        ParamID = newID;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // HA_DataID == compares the ID strings, so two unset IDs also match.
        return patient.patientID == PatientID;
    }
}

//---------------------------------------------------------------------------

public class HA_MEMO_Param_Factory : TrainingParamFactory<HA_MEMO_Param, int>
{
    public HA_MEMO_Param BuildForPatient(HA_Patient patient, int unused)
    {
        // Gives an unsaved param with defaults; the int argument is ignored.
        return new HA_MEMO_Param(patient);
    }

    public HA_MEMO_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_MEMO_Param(json, patient);
    }
}

public class HA_MEMO_Param_Container : TrainingParamContainer<HA_MEMO_Param, HA_MEMO_Param_Factory, int>
{
}
