using System;

public static class EYEWConst
{
    /// <summary>
    /// Range of scene counts per session.
    /// </summary>
    public const int MIN_NUM_SCENES = 4;
    public const int MAX_NUM_SCENES = 16;
    public const int LENGTH_OF_SCENE_COUNTDOWN = 4; // in seconds
    public const string ENV_NAME = "Environment";
    /// <summary>
    /// Indexed by difficulty step, alongside GAMEPOINT_PER_ANSWER, so both arrays hold three
    /// entries.
    /// </summary>
    public static readonly int[] LENGTH_OF_SCENE = { 25, 30, 35 }; // in seconds
    public static readonly int[] GAMEPOINT_PER_ANSWER = { 10, 20, 30 };
    public const int NUM_ENVIRONMENTS = 10;
    /// <summary>
    /// Tags are separated by semicolons.
    /// </summary>
    public const string ALL_CAR_TAGS = "CarAmbulance;CarFirefighter;CarPolice;CarTruck;CarPassengerA;CarPassengerB;CarSchoolbus;CarTaxi";
    public const float PERCENT_BAD = 50.0f; // in percent
    public const float PERCENT_GOOD = 90.0f;
    /// <summary>
    /// Two bad sessions (below 50%) lower the level; four good ones (at 90% or above) raise it.
    /// </summary>
    public const int NUM_BAD_LEVEL_DOWN = 2;
    public const int NUM_GOOD_LEVEL_UP = 4; // if this number of good training ||| =>level up
    public const int NUM_RESULT_LEVELS = 3; // number of levels for next training step
}
