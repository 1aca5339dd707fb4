/*
 * Builds params for a patient, either with defaults or from JSON, which may be null. The int
 * argument is ignored.
 */
using LitJson;

public class HA_VIAT_Param_Factory : TrainingParamFactory<HA_VIAT_Param, int> {
    public HA_VIAT_Param BuildForPatient(HA_Patient patient, int unused)
    {
        return new HA_VIAT_Param(patient);
    }

    public HA_VIAT_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_VIAT_Param(json, patient);
    }
}
