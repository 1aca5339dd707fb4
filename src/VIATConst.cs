/*
 * Holds the fixed data of the VIAT training: a table of 14 level strings, the item colors, the
 * help and instruction markers and a few scoring and layout numbers. VIAT_LevelDescription parses
 * each entry of Levels, and the entry's index is the level number used by VIATDataSaver and
 * VIAT_LevelAvailable.
 */
using UnityEngine;

public static class VIATConst
{
    /// <summary>
    /// Must equal the length of Levels, because VIAT_LevelAvailable sizes its array with it and the
    /// same level index is used for both. Parsed, Levels[0] gives 63 items, 2 colors, 2 shapes, no
    /// patterns, 1 target and no unmatch, with a level-down threshold of 10% and a level-up
    /// threshold of 5%.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 14;
    public const int GAME_POINTS_PER_ITEM = 2;
    public const float ITEMS_PER_SCREENHEIGHT = 6f;
    public const float MASK_RECT_SUB = 3.5f;

    // Levels
    // 063;12; 8; 2; 2; 0;1; 0;2;10;005;  0; 0
    // 063;12; 8; 2; 2; 0;1; 0;2;10;005;  1; 2
    // 081;12;10; 3; 3; 0;1; 0;2;10;005;  0; 0
    // 081;12;10; 3; 3; 0;1; 0;2;10;005;  1; 2
    // 120;10;12; 3; 3; 3;1; 0;2;12;008;  0; 0
    // 120;10;12; 3; 3; 3;1; 0;2;12;008;  1; 4
    // 120;10;12; 3; 3; 0;2; 1;2;12;008;  2; 0
    // 120;10;12; 3; 3; 0;2; 1;2;12;008;  3; 4
    // 120;10;12; 3; 3; 3;2; 1;3;12;008;  2; 0
    // 120;10;12; 3; 3; 3;2; 1;3;12;008;  3; 4
    // 120;10;12; 3; 3; 3;3; 1;3;12;008;  2; 0
    // 120;10;12; 3; 3; 3;3; 1;3;12;008;  3; 4
    // 192; 8;16; 3; 3; 3;2; 1;3;12;008;  3; 5
    // 192; 8;16; 3; 3; 3;3; 1;3;12;008;  3; 5
    public static readonly string[] Levels = new string[]
    {
    //  063;12; 8; 2; 2; 0;1; 0;2;10;005;  0; 0
        "063;12;08;2;2;0;1;0;2;10;05;00;00",
    //  063;12; 8; 2; 2; 0;1; 0;2;10;005;  1; 2
        "063;12;08;2;2;0;1;0;2;10;05;01;02",
    //  081;12;10; 3; 3; 0;1; 0;2;10;005;  0; 0
        "081;12;10;3;3;0;1;0;2;10;05;00;00",
    //  081;12;10; 3; 3; 0;1; 0;2;10;005;  1; 2
        "081;12;10;3;3;0;1;0;2;10;05;01;02",
    //  120;10;12; 3; 3; 3;1; 0;2;12;008;  0; 0
        "120;10;12;3;3;3;1;0;2;12;08;00;00",
    //  120;10;12; 3; 3; 3;1; 0;2;12;008;  1; 4
        "120;10;12;3;3;3;1;0;2;12;08;01;04",
    //  120;10;12; 3; 3; 0;2; 1;2;12;008;  2; 0
        "120;10;12;3;3;0;2;1;2;12;08;02;00",
    //  120;10;12; 3; 3; 0;2; 1;2;12;008;  3; 4
        "120;10;12;3;3;0;2;1;2;12;08;03;04",
    //  120;10;12; 3; 3; 3;2; 1;3;12;008;  2; 0
        "120;10;12;3;3;3;2;1;3;12;08;02;00",
    //  120;10;12; 3; 3; 3;2; 1;3;12;008;  3; 4
        "120;10;12;3;3;3;2;1;3;12;08;03;04",
    //  120;10;12; 3; 3; 3;3; 1;3;12;008;  2; 0
        "120;10;12;3;3;3;3;1;3;12;08;02;00",
    //  120;10;12; 3; 3; 3;3; 1;3;12;008;  3; 4
        "120;10;12;3;3;3;3;1;3;12;08;03;04",
    //  192; 8;16; 3; 3; 3;2; 1;3;12;008;  3; 5
        "192;08;16;3;3;3;2;1;3;12;08;03;05",
    //  192; 8;16; 3; 3; 3;3; 1;3;12;008;  3; 5
        "192;08;16;3;3;3;3;1;3;12;08;03;05"
    };


    /// <summary>
    /// Seconds the target panel takes to change between tasks: half to fade out, half to fade in.
    /// </summary>
    public const float OverAllAnimationDurationSec = 1f;

    public static readonly string INSTR_MARKER_START = "Instr";
    public static readonly string HELP_MARKER_START = "Help";

    public static readonly string[] HelpOrder = new string[]
    {
        "01;03",
        "01;03;04",
        "02;03",
        "02;03;04"
    };


    /// <summary>
    /// Indexed by the color index of VIATItem and VIATTask, so valid indexes are 0 to 2. The third
    /// color is built from Color32 and converted to Color.
    /// </summary>
    public static Color[] ItemColors = new Color[] { Color.blue,
                    Color.magenta,
                    new Color32(239, 239, 0, 255) };
}

/// <summary>
/// The side the items start from, the value of HA_VIAT_Param.Direction: the select scene's
/// "to right" stores 0 (items start on the left and move right), "to left" stores 1.
/// </summary>
public enum VIATDirection
{
    Left = 0,
    Right = 1
}
