/*
 * Declares the VIAT result container by filling the generic TrainingResultContainer with the VIAT
 * result, param, argument, factory and naming types. Its behaviour, such as CreateAndAppendResult
 * and SaveAlleUnsaved used by VIATDataSaver, comes from the base.
 */
using ObdaRo;
using LitJson;

public class HA_VIAT_Result_Container : TrainingResultContainer<HA_VIAT_Result,
                                                                HA_VIAT_Param,
                                                                VIAT_ResultConstructorArgs,
                                                                VIAT_ResultFactory,
                                                                VIAT,
                                                                int,
                                                                VIATTrainNameReturner,
                                                                int>
    {

}
