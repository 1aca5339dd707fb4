/*
 * Binds the TIME result, param, factory and training types into one container.
 */
using ObdaRo;

public class HA_TIME_Result_Container : TrainingResultContainer<HA_TIME_Result, HA_TIME_Param, TIME_ResultConstructorArgs, TIME_ResultFactory, TIME, int, TIMETrainNameReturner, int>
{
}
