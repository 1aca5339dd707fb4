/// <summary>
/// The factory builds default or JSON-loaded parameters for a patient and ignores the int argument;
/// the container's one-argument lookup passes zero for that argument to the inherited lookup.
/// </summary>
public class HA_VISA_Param_Factory : TrainingParamFactory<HA_VISA_Param, int>
{
    public HA_VISA_Param BuildForPatient(HA_Patient patient, int unused)
    {
        return new HA_VISA_Param(patient);
    }
    
    public HA_VISA_Param BuildForPatientFromJSON(HA_Patient patient, int unused, LitJson.JsonData json)
    {
        return new HA_VISA_Param(json, patient);
    }
}

public class HA_VISA_Param_Container : TrainingParamContainer<HA_VISA_Param, HA_VISA_Param_Factory, int>
{
    public HA_VISA_Param GetParamForPatient(HA_Patient patient)
    {
        int unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
