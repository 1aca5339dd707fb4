/*
 * Binds the ALER result, param, factory and name-returner types to the generic result container.
 */
using ObdaRo;

public class HA_ALER_Result_Container : TrainingResultContainer<HA_ALER_Result, HA_ALER_Param, ALER_ResultConstructorArgs, ALER_ResultFactory, ALER, int, ALERTrainNameReturner, int>
{
}
