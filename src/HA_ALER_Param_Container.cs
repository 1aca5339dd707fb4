/*
 * Builds ALER parameters for a patient, either new or from JSON, and looks them up with the int
 * key fixed at 0.
 */
using UnityEngine;
using LitJson;

public class HA_ALER_Param_Factory : TrainingParamFactory<HA_ALER_Param, int>
{
    public HA_ALER_Param BuildForPatient(HA_Patient patient, int unused)
    {
        return new HA_ALER_Param(patient);
    }

    public HA_ALER_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_ALER_Param(json, patient);
    }
}

public class HA_ALER_Param_Container : TrainingParamContainer<HA_ALER_Param, HA_ALER_Param_Factory, int> {
    /// <summary>
    /// Passes 0 as the key; the factory ignores it.
    /// </summary>
    public HA_ALER_Param GetParamForPatient(HA_Patient patient) {
        int dummy = 0; // irrelevant as we are dealing only with one difficulty
        return GetParamForPatient(patient, dummy);
    }

}
