/*
 * Builds a patient's training param from its extra args, either new or read from JSON.
 */
using LitJson;

public interface TrainingParamFactory<ParamType, ExtraArgsType> where ParamType : TrainingParam<ExtraArgsType>
{
    ParamType BuildForPatient(HA_Patient patient, ExtraArgsType extraArgs);
    ParamType BuildForPatientFromJSON(HA_Patient patient, ExtraArgsType extraArgs, JsonData json);
}
