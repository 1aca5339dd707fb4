/// <summary>
/// Builds a patient's training result from the param it used and separate constructor extra args.
/// </summary>
public interface TrainingResultFactory<ResultType, ParamType, ConstructorExtraArgsType, ParamExtraArgsType>
    where ResultType : TrainingResult<ParamType, ParamExtraArgsType>
    where ParamType : TrainingParam<ParamExtraArgsType>
{
    ResultType BuildResult(HA_Patient aPatient, ParamType aParam, ConstructorExtraArgsType extraArgs);
}
