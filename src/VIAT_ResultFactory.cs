/*
 * Lets the generic result container build VIAT results. VIAT_ResultConstructorArgs bundles the
 * level played and the unlocked-level set, and BuildResult passes them, with the patient and
 * param, to the HA_VIAT_Result constructor.
 */
using LitJson;

public class VIAT_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }
    public VIAT_LevelAvailable LevelAvailable { get; private set; }

    public VIAT_ResultConstructorArgs(int _CurrentLevel, VIAT_LevelAvailable _LevelAvailable)
    {
        CurrentLevel = _CurrentLevel;
        // Stores the given object itself, not a copy.
        LevelAvailable = _LevelAvailable;
    }
}

public class VIAT_ResultFactory : TrainingResultFactory<HA_VIAT_Result, HA_VIAT_Param, VIAT_ResultConstructorArgs, int>{

    public HA_VIAT_Result BuildResult(HA_Patient aPatient, HA_VIAT_Param aParam, VIAT_ResultConstructorArgs extraArgs)
    {
        return new HA_VIAT_Result(aPatient, aParam, extraArgs.CurrentLevel, extraArgs.LevelAvailable);
    }

 }
