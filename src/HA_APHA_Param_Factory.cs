/*
 * Makes APHA parameters for a patient, either from the defaults or from JSON, and ignores the int
 * argument.
 */
using UnityEngine;
using LitJson;

public class HA_APHA_Param_Factory : TrainingParamFactory<HA_APHA_Param, int>
{

    public HA_APHA_Param BuildForPatient(HA_Patient patient, int unused)
    {
        return new HA_APHA_Param(patient);
    }

    public HA_APHA_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_APHA_Param(json, patient);
    }
}
