/*
 * Collects APHA training results and returns the start time of the first result, in Results order,
 * that is complete enough to save, or DateTime.MinValue when there is none.
 */
using System;

public class HA_APHA_Result_Container : TrainingResultContainer<HA_APHA_Result, HA_APHA_Param, APHA_ResultConstructorArgs, APHA_ResultFactory, ObdaRo.APHA, int, ObdaRo.APHATrainNameReturner, int>
{
    public DateTime GetFirstStartTime()
    {
        DateTime retVal = DateTime.MinValue;

        foreach (var res in Results)
        {
            if (res.DataCompleteForSaving())
            {
                retVal = res.StartDT;
                break;
            }
        }

        return retVal;
    }

}
