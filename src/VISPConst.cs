/*
 * Holds fixed settings for the training: level parameter rows, icon code tables and strings, text
 * key prefixes, crossword word length bounds, help and instruction text orders, and key colors.
 */
using UnityEngine;
using LitJson;

public static class VISPConst
{
    /// <summary>
    /// Number of levels; Levels, InstructionsTextOrder and the flag array in VISP_LevelAvailable
    /// all have this length.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 8;

    public const int GAME_POINTS_PER_ITEM = 2;
    public const int NUM_GROUPS = 24;

    /// <summary>
    /// One row per level in the format VISP_LevelDescription parses. Rows 0 to 2 feed word-group
    /// tasks, 3 and 4 feed word assembly, and 5 to 7 feed crosswords, whose last fields give 3, 4
    /// and 6 must letters.
    /// </summary>
    public static readonly string[] Levels = new string[] 
    {
        "6;50;1;0;00;0;000;4;6;0;02;0",
        "9;50;0;0;00;0;000;4;6;0;04;0",

        "9;50;0;7;12;0;000;4;6;1;06;0",

        "0;20;0;0;00;1;100;2;3;2;02;0",
        "0;20;0;0;00;1;050;2;3;2;04;0",
        "0;03;0;0;00;0;000;2;2;3;02;3",
        "0;04;0;0;00;0;000;2;2;3;02;4",
        "0;06;0;0;00;0;000;2;2;3;02;6"
    };

    public static readonly int[] LetterCodeIcons = new int[]
    {
        0xf005,
        0xf00a,
        0xf037,
        0xf039,
        0xf042,
        0xf065,
        0xf069,
        0xf074,
        0xf0a3,
        0xf100,
        0xf101,
        0xf102,
        0xf103,
        0xf111,
        0xf140,
        0xf060,
        0xf061,
        0xf062,
        0xf063,
        0xf17b,
        0xf185,
        0xf18b,
        0xf198,
        0xf1a5,
        0xf1aa,
        0xf1b2,
        0xf1cb,
        0xf1ce,
        0xf24d,
        0xf28d,
        0xf337,
        0xf338,
        0xf38c,
        0xf39a,
        0xf3e1,
        0xf490,
        0xf534,
        0xf58d,
        0xf5bc,
        0xf5cb,
        0xf5d2,
        0xf789,
        0xf78c,
        0xf791,
        0xf7a5,
        0xf7fb,
        0xf83e,
        0xf850,
        0xf853
    };


    public static readonly int[] FiguralLetterCodeIcons = new int[]
    {
        0xf5d1,
        0xf77c,
        0xf561,
        0xf6d5,
        0xf7fb,
        0xf56b,
        0xf79c,
        0xf6e3,
        0xf7ae,
        0xf595,
        0xf596,
        0xf599,
        0xf6fa,
        0xf6ff,
        0xf700,
        0xf816,
        0xf458,
        0xf1b8,
        0xf7c9,
        0xf722,
        0xf19c,
        0xf03d,
        0xf773,
        0xf168,
        0xf6ad,
        0xf5c9,
        0xf644,
        0xf613,
        0xf487,
        0xf6be,
        0xf520,
        0xf6d3,
        0xf4ba,
        0xf578,
        0xf52e,
        0xf6ed,
        0xf6f0,
        0xf535,
        0xf1b0,
        0xf717,
        0xf188,
        0xf0f9,
        0xf207,
        0xf1b9,
        0xf21c,
        0xf52f,
        0xf3fd,
        0xf63b,
        0xf5d7,
        0xf786,
        0xf787,
        0xf563,
        0xf6d7,
        0xf094,
        0xf4d8,
        0xf551,
        0xf77d,
        0xf434,
        0xf2cd,
        0xf0f3,
        0xf030,
        0xf46b,
        0xf445,
        0xf0f4,
    };

    /// <summary>
    /// Each string holds the single character given by its \x escape; VISPCrosswordLetterScript
    /// compares letters with SQUARE_ICON[0].
    /// </summary>
    public static readonly string TAB_BTN_ICON = "\xf101";      //tabelle
    public static readonly string BACK_BTN_ICON = "\xf55a";     //backspace
    public static readonly string SQUARE_ICON = "\xf0c8";       //quadrat

    public static readonly string INSTR_MARKER_START = "Instr";
    public static readonly string HELP_MARKER_START = "Help";

    public static readonly int MIN_CROSSWORD_WORD_LEN = 3;
    public static readonly int MAX_CROSSWORD_WORD_LEN = 9;


    /// <summary>
    /// Each entry lists two-digit text numbers separated by semicolons.
    /// </summary>
    public static readonly string[] HelpOrder = new string[]
    {
        "01",
        "01;02",
        "03",
        "04;05;06"
    };


    /// <summary>
    /// Same semicolon format as HelpOrder, with one entry per level.
    /// </summary>
    public static readonly string[] InstructionsTextOrder = new string[]
    {
        "00;01;03",
        "00;02;03",
        "00;02;03;04",
        "05;06;07;08;09;10",
        "05;06;11;12;08;09;10",
        "13",
        "13",
        "13"
    };

    /// <summary>
    /// Static initializers run once, so these colors keep the value HABranding.mainColor had when
    /// VISPConst was first used. The top colors are the bottom colors passed through SetSaturation
    /// with 0.5.
    /// </summary>
    public static Color MARKED_KEY_BOTTOM_COLOR = Color.gray;
    public static Color MARKED_KEY_TOP_COLOR = ColorCalc.SetSaturation(Color.gray, 0.5f);
    public static Color KEY_BOTTOM_COLOR = HABranding.mainColor;
    public static Color KEY_TOP_COLOR = ColorCalc.SetSaturation(HABranding.mainColor, 0.5f);

}
