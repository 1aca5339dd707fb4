/// <summary>
/// A training module's parameters for one patient. ExtraArgsType tells params of one patient
/// apart (int, unused, for most modules; SMEM_GameMode for SMEM).
/// </summary>
public interface TrainingParam<ExtraArgsType>
{
    bool NeedsSaving();
    void SetIDAfterSave(HA_DataID newID);
    bool IsAssociatedWithPatient(HA_Patient patient, ExtraArgsType extraArgs);
}
