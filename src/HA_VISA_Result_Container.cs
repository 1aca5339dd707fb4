/*
 * Connects the generic result container to VISA results. The factory unpacks the constructor-args
 * bundle so the container can create results from a patient, a parameter set, and the bundled
 * level and availability.
 */
using ObdaRo;
using LitJson;

/// <summary>
/// Captured when a result is created; LevelAvailable is held by reference, not copied.
/// </summary>
public class VISA_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }
    public VISA_LevelAvailable LevelAvailable { get; private set; }

    public VISA_ResultConstructorArgs(
        int _CurrentLevel,
        VISA_LevelAvailable _LevelAvailable
    )
    {
        CurrentLevel = _CurrentLevel;
        LevelAvailable = _LevelAvailable;
    }
}

public class VISA_ResultFactory
    : TrainingResultFactory<HA_VISA_Result, HA_VISA_Param, VISA_ResultConstructorArgs, int>
{
    public HA_VISA_Result BuildResult(HA_Patient aPatient, HA_VISA_Param aParam,
        VISA_ResultConstructorArgs extraArgs)
    {
        return new HA_VISA_Result(
            aPatient,
            aParam,
            extraArgs.CurrentLevel,
            extraArgs.LevelAvailable
        );
    }
}

public class HA_VISA_Result_Container : 
    TrainingResultContainer
        <HA_VISA_Result, HA_VISA_Param, VISA_ResultConstructorArgs, VISA_ResultFactory,
            VISA, int, VISATrainNameReturner, int>
{
}
