/*
 * Connects VIME results to the generic training result container. The generic factory takes a
 * single extra-argument object, so VIME_ResultConstructorArgs bundles the level and the
 * level-availability flags. VIME_ResultFactory unpacks that bundle into the HA_VIME_Result
 * constructor. The container class only fixes the generic type arguments.
 */
using System.Diagnostics.CodeAnalysis;
using ObdaRo;

public class VIME_ResultConstructorArgs {
    public int CurrentLevel { get; private set; }
    public VIME_LevelAvailable LevelAvailable { get; private set; }

    public VIME_ResultConstructorArgs(int _CurrentLevel, VIME_LevelAvailable _LevelAvailable) {
        CurrentLevel = _CurrentLevel;
        LevelAvailable = _LevelAvailable;
    }
}

/// <summary>
/// Passes the LevelAvailable reference on unchanged, so the result shares it with whoever built the
/// args.
/// </summary>
public class VIME_ResultFactory : TrainingResultFactory<HA_VIME_Result, HA_VIME_Param, VIME_ResultConstructorArgs, int> {
    public HA_VIME_Result BuildResult(HA_Patient aPatient, HA_VIME_Param aParam, VIME_ResultConstructorArgs extraArgs) {
        return new HA_VIME_Result(aPatient, aParam, extraArgs.CurrentLevel, extraArgs.LevelAvailable);
    }
}

[SuppressMessage("ReSharper", "CheckNamespace")]
public class HA_VIME_Result_Container : TrainingResultContainer<HA_VIME_Result, HA_VIME_Param, VIME_ResultConstructorArgs, VIME_ResultFactory, VIME, int, VIMETrainNameReturner, int> { }
