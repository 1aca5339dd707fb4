/*
 * Binds the VIPL types to the generic result code. The args object carries the current level and
 * finished-level record, and the factory passes them to each new HA_VIPL_Result.
 */
using ObdaRo;
using LitJson;

public class VIPL_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }

    public VIPL_FinishedLevel FinishedLevel { get; private set; }

    public VIPL_ResultConstructorArgs(int _CurrentLevel, VIPL_FinishedLevel _FinishedLevel)
    {
        this.CurrentLevel = _CurrentLevel;
        this.FinishedLevel = _FinishedLevel;
    }
}

public class VIPL_ResultFactory : TrainingResultFactory<HA_VIPL_Result, HA_VIPL_Param, VIPL_ResultConstructorArgs, int>
{
    public HA_VIPL_Result BuildResult(HA_Patient aPatient, HA_VIPL_Param aParam, VIPL_ResultConstructorArgs extraArgs)
    {
        return new HA_VIPL_Result(aPatient, aParam, extraArgs.CurrentLevel, extraArgs.FinishedLevel);
    }
}

/// <summary>
/// The body is empty; all behaviour comes from the generic base, with the type parameters fixed
/// here.
/// </summary>
public class HA_VIPL_Result_Container : TrainingResultContainer<HA_VIPL_Result, HA_VIPL_Param, VIPL_ResultConstructorArgs, VIPL_ResultFactory, VIPL, int, VIPLTrainNameReturner, int>
{

}
