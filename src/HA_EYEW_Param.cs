/*
 * Holds the settings of an EYEW training run for one patient: the number of sessions, whether
 * "don't know" answers are allowed, and whether questions use sound. Instances come from the
 * factory, either with defaults or read from JSON, and a container looks one up per patient. A
 * static exporter lets LitJson write them back. Each change goes through a clone with a fresh
 * unset ID, so NeedsSaving reports the clone as a new record while the old object stays unchanged.
 */
using System;

using LitJson;
using HAExtensionMethods;

using ObdaRo;


//--------------------------------------------------------------------------------------------------

public class HA_EYEW_Param : TrainingParam<int>
{
    /// <summary>
    /// Used only for patient matching. The JSON exporter does not write it.
    /// </summary>
    HA_DataID PatientID;
    public HA_DataID ParamID { get; private set; }
    public int TrainDuration { get; private set; } = 0; //number of sessions in the training
    public bool AllowDontKnow { get; private set; }
    public bool WithSound { get; private set; }

    //---------------------------------------------------------------------------

    static HA_EYEW_Param()
    {
        // Writes only the ID and the three settings, so JSON that is read back gets its patient
        // from the constructor argument.
        JsonMapper.RegisterExporter<HA_EYEW_Param>((param, writer) =>
        {
            writer.WriteObjectStart();

            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());

            writer.WritePropertyName("TrainDuration");
            writer.Write(param.TrainDuration);

            writer.WritePropertyName("AllowDontKnow");
            writer.Write(param.AllowDontKnow);

            writer.WritePropertyName("WithSound");
            writer.Write(param.WithSound);

            writer.WriteObjectEnd();
        });
    }

    //---------------------------------------------------------------------------
    public HA_EYEW_Param(JsonData json, HA_Patient aPatient)
    {
        // Defaults are set first, so keys missing from the JSON keep them. ParamID is read without
        // a key check.
        SetAllValuesToDefault(aPatient);

        ParamID = new HA_DataID(json, "ParamID");
        if (json.Keys.Contains("TrainDuration"))
        {
            TrainDuration = JSON.GetInt(json, "TrainDuration");
        }
        if (json.Keys.Contains("AllowDontKnow"))
        {
            AllowDontKnow = (bool)json["AllowDontKnow"];
        }
        if (json.Keys.Contains("WithSound"))
        {
            WithSound = (bool)json["WithSound"];
        }
    }
    //---------------------------------------------------------------------------

    public HA_DataID GetID()
    {
        return ParamID;
    }

    //---------------------------------------------------------------------------

    public bool NeedsSaving()
    {
        // A parameter needs saving only while it has no ID, and SetIDAfterSave assigns the stored
        // one.
        return ParamID.IsUnset();
    }

    //---------------------------------------------------------------------------

    public void SetIDAfterSave(HA_DataID newID)
    {
        ParamID = newID;
    }

    //---------------------------------------------------------------------------

    public HA_EYEW_Param CloneAndChangeTrainDuration(int newDuration)
    {
        // An unchanged value returns the same object. A change returns a copy with an unset ID, so
        // the copy is saved as a new parameter and the original stays as it was. The other two
        // clone methods work the same way.
        if (newDuration == TrainDuration)
        {
            return this;
        }

        return new HA_EYEW_Param(this) { TrainDuration = newDuration, ParamID = new HA_DataID() };
    }

    //---------------------------------------------------------------------------

    public HA_EYEW_Param CloneAndChangeAllowDontKnow(bool newAllowDontKnow)
    {
        if (newAllowDontKnow == AllowDontKnow)
        {
            return this;
        }

        return new HA_EYEW_Param(this) { AllowDontKnow = newAllowDontKnow,  ParamID = new HA_DataID() };
    }

    //---------------------------------------------------------------------------

    public HA_EYEW_Param CloneAndChangeWithSound(bool newWithSound)
    {
        if (newWithSound == WithSound)
        {
            return this;
        }

        return new HA_EYEW_Param(this) { WithSound = newWithSound, ParamID = new HA_DataID() };
    }
    //---------------------------------------------------------------------------

    void SetAllValuesToDefault(HA_Patient aPatient)
    {
        //ID
        ParamID = new HA_DataID();

        //patient
        PatientID = aPatient.patientID;

        //Game parameters
        TrainDuration = -8;
        AllowDontKnow = false;
        WithSound = false;
    }
    //---------------------------------------------------------------------------

    //Constructor with default values
    public HA_EYEW_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }
    //---------------------------------------------------------------------------

    //Copy constructor
    public HA_EYEW_Param(HA_EYEW_Param other)
    {
        // Copies the ID too, and the clone methods replace it afterwards.
        if (other == null)
            throw new ArgumentNullException("other");

        ParamID = other.ParamID;
        PatientID = other.PatientID;

        TrainDuration = other.TrainDuration;
        AllowDontKnow = other.AllowDontKnow;
        WithSound = other.WithSound;
    }
    //--------------------------
    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // Matches on patient ID only. The int argument is ignored.
        return patient.patientID == PatientID;
    }
}

//---------------------------------------------------------------------------

public class HA_EYEW_Param_Factory : TrainingParamFactory<HA_EYEW_Param, int>
{
    //By default create empty object
    public HA_EYEW_Param BuildForPatient(HA_Patient patient, int unsued)
    {
        return new HA_EYEW_Param(patient);
    }

    public HA_EYEW_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_EYEW_Param(json, patient);
    }
}

//---------------------------------------------------------------------------

public class HA_EYEW_Param_Container : TrainingParamContainer<HA_EYEW_Param, HA_EYEW_Param_Factory, int>
{
    public HA_EYEW_Param GetParamForPatient(HA_Patient patient)
    {
        // This parameter type ignores the int in IsAssociatedWithPatient, and 0 is passed for it.
        int unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
