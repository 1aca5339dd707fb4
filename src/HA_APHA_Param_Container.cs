/// <summary>
/// Looks up a patient's APHA parameters and passes 0 for the unused int key.
/// </summary>
public class HA_APHA_Param_Container : TrainingParamContainer<HA_APHA_Param, HA_APHA_Param_Factory, int>
{
    public HA_APHA_Param GetParamForPatient(HA_Patient patient)
    {
        int unused = 0; // not used for this game
        return GetParamForPatient(patient, unused);
    }
}
