using System;

/// <summary>
/// One result of a training module, made with a param of ParamType.
/// </summary>
public interface TrainingResult<ParamType, ParamExtraArgsType> where ParamType : TrainingParam<ParamExtraArgsType>
{
    bool NeedsSaving();
    void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID);
    void SetSessionID(HA_DataID sessionID);
    ParamType GetParam();
    DateTime GetStartDT();
    int GetLevel();
    float GetCorrectPercent();
    int GetGamePoints();
    bool IsAssociatedWithPatient(HA_Patient patient);
}
