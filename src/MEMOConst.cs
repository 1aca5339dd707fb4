/*
 * Shared constants for the MEMO training: the task kinds as single-bit enum values, marker names
 * indexed by session level, and the points for each kind of answer.
 */
using UnityEngine;

public static class MEMOConst
{
    public enum ContainerUsageElement
    {
        UsageSlideShow = 0x01,
        UsageFindImageByTitle = 0x02,
        UsageFindTitleByImage = 0x04,
        UsageSlideSort = 0x08,
        UsageAskEasyQuestions = 0x10,
        UsageAskAllQuestions = 0x20,
    };

    /// <summary>
    /// The order matches HA_MEMO_Result.GetSessionLevel 0-5, so LevelMarkerName(5) returns
    /// SlideSort Button; the enum's own order differs.
    /// </summary>
    private static readonly string[] LEVEL_MARKER_NAMES = new string[] {"SlideShow", "FindImageByTitle", "FindTitleByImage", "AskEasyQuestions", "AskAllQuestions", "SlideSort"};
    public const int NUM_RESULT_LEVELS = 7;
    public static string LevelMarkerName(int sessionLevel) { return LEVEL_MARKER_NAMES[sessionLevel] + " Button"; }
    public static int SLIDE_SEEN_POINTS = 2;
    public static int FIND_CORRECT_POINTS = 6;
    /// <summary>
    /// Each wrong answer costs half the matching correct points: -3, -4, -6 and -5.
    /// </summary>
    public static int FIND_WRONG_POINTS = -FIND_CORRECT_POINTS/2;
    public static int ASK_EASY_CORRECT_POINTS = 8;
    public static int ASK_EASY_WRONG_POINTS = -ASK_EASY_CORRECT_POINTS/2;
    public static int ASK_HARD_CORRECT_POINTS = 12;
    public static int ASK_HARD_WRONG_POINTS = -ASK_HARD_CORRECT_POINTS/2;
    public static int SORT_CORRECT_POINTS = 10;
    public static int SORT_WRONG_POINTS = -SORT_CORRECT_POINTS/2;
}
