using UnityEngine;

public static class VISAConst
{
    /// <summary>
    /// One entry a level (0..15): map width; map height; cards to insert; user needs to rotate (0/1);
    /// instruction index; game points per item; sights on the map.
    /// </summary>
    public static readonly string[] Levels = new string[]
    {
        "3;3;1;0;0;2;1",
        "3;3;2;0;0;2;1",
        "3;3;2;1;1;3;1",
        "4;3;2;1;1;3;2",
        "4;3;3;1;1;3;2",
        "4;4;3;1;1;4;2",
        "4;4;4;1;1;4;2",
        "4;4;4;1;1;4;3",
        "5;4;4;1;1;5;3",
        "5;4;5;1;1;5;3",
        "5;5;5;1;1;5;3",
        "5;5;6;1;1;6;4",
        "6;5;6;1;1;6;4",
        "6;5;7;1;1;6;4",
        "6;6;7;1;1;7;4",
        "6;6;8;1;1;8;5",
    };

    /// <summary>Text markers (after the instruction marker start), ';'-separated, by instruction index.</summary>
    public static readonly string[] InstructionsTextOrder = new string[]
    {
        "01;02;04",
        "01;03;04",
    };

    /// <summary>Text markers (after the help marker start), ';'-separated, by instruction index.</summary>
    public static readonly string[] HelpOrder = new string[]
    {
        "01;02",
        "01;03",
    };

    public static readonly Color WAYCOLOR = new Color(0.2f, 0.6f, 1f, 1f);
}
