/*
 * Creates an APHA result from the patient, the parameters and the module, group and exercise given
 * in the extra arguments.
 */
using UnityEngine;

public class APHA_ResultFactory : TrainingResultFactory<HA_APHA_Result, HA_APHA_Param, APHA_ResultConstructorArgs, int >
{
    public HA_APHA_Result BuildResult(HA_Patient aPatient, HA_APHA_Param aParam, APHA_ResultConstructorArgs extraArgs)
    {
        return new HA_APHA_Result(aPatient, aParam, extraArgs.CurrentModule, extraArgs.CurrentGroup, extraArgs.CurrentExercise);
    }
}
