/// <summary>
/// ALER levels and timings; times are in milliseconds.
/// </summary>
public static class ALERConst
{
    /// <summary>
    /// The stimulus images, loaded in file name order: image 0 is the target to react to.
    /// </summary>
    public const string SPRITE_RES_USED = "Sprites/ALER/Stimuli";
    public const int NUM_STIM_SPRITES = 6;
    public const int NUM_LEVELS = 18;
    public const int NUM_DIFFICULTIES = 3;

    public const float CORRECT_PERCENT_LEVEL_UP = 80;
    public const float CORRECT_PERCENT_LEVEL_DOWN = 50;

    public const int MAX_REAC_TIME_IN_REHERSAL = 2000;
    /// <summary>
    /// Percent added to the reaction times per level.
    /// </summary>
    public const int REACTIONTIME_ADD_PER_LEVEL = 10;
    /// <summary>
    /// The stimulus stays PERCENT_STIM_DURATION percent of the max reaction time; reactions past
    /// the max reaction time count as too slow.
    /// </summary>
    public const int PERCENT_STIM_DURATION = 150;
    public const int PERCENT_IRRELEVANT_STIM = 25;
    public const int CARD_FLIP_TIME = 400;

    /// <summary>
    /// The difficulties: constant, variable or adaptive time between the stimuli.
    /// </summary>
    public enum StimDist { Const, Variable, Adaptive }

    public const int PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE = 10;
    public const int MAX_RECOGNIZED_REAC_TIME_AFTER_STIM = 500;
    public const int PERCENT_NOTIFICATION_INTERSTIM = 50;
    public const int MIN_ACCEPTED_REAC_TIME = 150;
    public const int PERCENT_MAXREACTIME_AFTER_REHERSAL = 150;
}
