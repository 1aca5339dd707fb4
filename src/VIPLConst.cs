/*
 * Shared constants for the VIPL training: the 14 level definitions, the enumerations for task time
 * kinds and task links, the boundaries of the daytime groups of the 14 hour slots, and semicolon
 * lists for the order of instruction and help texts.
 */
using System.Xml.Schema;
using UnityEngine;

public static class VIPLConst
{
    /// <summary>
    /// Equals the number of entries in Levels and sets the array size in VIPL_FinishedLevel.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 14;
    public const string SPRITE_RES_USED = "Sprites/VITA/VIPLImages";

    /// <summary>
    /// Order matters: FindTaskForEmptySlot treats every kind &gt;= Range, that is Range and
    /// Connected, as allowed only when a level has allTimes set.
    /// </summary>
    public enum TimeKind
    {
        Daytime,
        NotDaytime,
        Range,
        Connected
    }

    /// <summary>
    /// Each entry holds the 12 semicolon fields that VIPL_LevelDescription parses in order.
    /// </summary>
    public static readonly string[] Levels = new string[]
    {
        "1;04;0;0;0;1;0;0;0;04;4;0",
        "2;04;1;0;0;1;0;0;0;06;4;0",
        "2;05;1;0;0;1;1;0;0;08;4;0",
        "2;06;1;0;0;1;1;0;0;08;4;0",

        "3;08;1;1;0;0;2;0;3;08;3;1",
        "3;10;1;1;0;0;2;0;3;08;3;1",
        "3;08;1;2;0;0;3;0;3;10;3;2",
        "3;10;1;2;0;0;3;0;4;10;3;2",
        "3;08;1;2;2;0;4;0;4;12;3;2",
        "3;10;1;2;2;0;4;0;4;12;3;2",
        "3;08;1;0;3;0;4;0;4;14;2;2",
        "3;10;1;0;3;0;4;0;4;14;2;2",
        "3;08;1;2;3;0;5;4;4;18;2;3",
        "3;10;1;2;3;0;5;4;4;18;2;3",
    };

    public static readonly string INSTR_MARKER_START = "Instr";
    public static readonly string[] InstructionsTextOrder = new string[]
    {
        "01;02;03;04",
        "01;02;03;04;05",

        "01;06;07;03;04;08",

        "01;06;09;04;08",

        "01;06;10;09;04;08",

        "01;06;11;10;09;04;08",
        
    };

    public static readonly string[] HelpOrder = new string[]
    {
        "01;02;03;04",
        "01;02;05;03;06;04",
        "01;02;07;03;06;04",
        "01;08;02;07;03;06;04"
    };

    /// <summary>
    /// Slot-group starts used on softer levels: slots 0-4, 5-6, 7-10 and 11-13.
    /// </summary>
    public static readonly int[] START_OF_DAYTIME = new int[]
    {
        0, 5, 7, 11, 14
    };
    
    public enum ConnectedTaskKind
    {
        None,
        Before,
        After
    }
};
