/// <summary>
/// Row index of SMEMConst.PUZZLE_GAME_BTN_COUNT as the training reads it: 0 standard (2 to 9
/// cards), 1 classic (the pairs game, 4 to 24 cards, halved into pairs).
/// </summary>
public enum SMEM_GameMode { gmStandard, gmClassic }
