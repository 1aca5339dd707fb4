/// <summary>
/// Lets callers look up a patient's param without the unused int argument; the value 0 is passed in
/// its place.
/// </summary>
public class HA_VIAT_Param_Container : TrainingParamContainer<HA_VIAT_Param, HA_VIAT_Param_Factory, int>
{
    public HA_VIAT_Param GetParamForPatient(HA_Patient patient)
    {
        var unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
