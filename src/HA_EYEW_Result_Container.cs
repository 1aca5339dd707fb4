/*
 * Builds and stores EYEW results. EYEW_ResultConstructorArgs bundles the values that differ per
 * scene, so the generic container can pass them through CreateAndAppendResult to
 * EYEW_ResultFactory. The factory unpacks them into the HA_EYEW_Result constructor. The container
 * adds a count of results in which at least one question was seen.
 */
using UnityEngine;

using HAExtensionMethods;

using ObdaRo;
//--------------------------------------------------------------------------------------------------
public class EYEW_ResultConstructorArgs
{
    public int CurrentDifficulty { get; private set; }
    public EYEWDataSaver.EYEW_Environment_Tuple IdSceneUsed{ get; private set; }
    public int Repetition { get; private set; }
    public int RandSeed { get; private set; }
    public EYEW_ResultConstructorArgs(int _CurrentDifficulty, EYEWDataSaver.EYEW_Environment_Tuple _IdSceneUsed, int _Repetition, int _RandSeed)
    {
        CurrentDifficulty = _CurrentDifficulty;
        IdSceneUsed = _IdSceneUsed;
        Repetition = _Repetition;
        RandSeed = _RandSeed;
    }
}

public class EYEW_ResultFactory : TrainingResultFactory<HA_EYEW_Result,HA_EYEW_Param, EYEW_ResultConstructorArgs, int>
{
    public HA_EYEW_Result BuildResult(HA_Patient aPatient, HA_EYEW_Param aParam, EYEW_ResultConstructorArgs extraArgs)
    {
        return new HA_EYEW_Result(aPatient, aParam, extraArgs.CurrentDifficulty, extraArgs.IdSceneUsed, extraArgs.Repetition, extraArgs.RandSeed);
    }
}

public class HA_EYEW_Result_Container : 
    TrainingResultContainer<HA_EYEW_Result, HA_EYEW_Param, EYEW_ResultConstructorArgs, EYEW_ResultFactory, ObdaRo.EYEW, int, ObdaRo.EYEWTrainNameReturner,int>  
{
    /// <summary>
    /// Scans all stored results and skips those with zero questions seen, which NeedsSaving also
    /// never reports for saving.
    /// </summary>
    public int CountResultsWithAtLeastOneQuestionSeen()
    {
        int Count = 0;
        foreach (HA_EYEW_Result result in Results)
        {
            if (result.NumQuestionsSeen > 0)
            {
                Count++;
            }
        }
        return Count;
    }
}
