/// <summary>
/// Row index of SMEMConst.PUZZLE_GAME_BTN_COUNT: 0 classic, 1 standard.
/// </summary>
public enum SMEM_GameMode { gmClassic, gmStandard }
