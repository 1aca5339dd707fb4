/*
 * Parses one semicolon-separated level string from VIATConst.Levels into named settings, and
 * builds the order of instruction texts for that level.
 */
using System;

public class VIAT_LevelDescription
{


    // Levels
    // 063;12; 8; 2; 2; 0; 1; 0;2;10;005;  0; 0
    // 063;12; 8; 2; 2; 0; 1; 0;2;10;005;  1; 2
    // 081;12;10; 3; 3; 0; 1; 0;2;10;005;  0; 0
    // 081;12;10; 3; 3; 0; 1; 0;2;10;005;  1; 2
    // 120;10;12; 3; 3; 3; 1; 0;2;12;008;  0; 0
    // 120;10;12; 3; 3; 3; 1; 0;2;12;008;  1; 4
    // 120;10;12; 3; 3; 0; 2; 1;2;12;008;  2; 0
    // 120;10;12; 3; 3; 0; 2; 1;2;12;008;  3; 4
    // 120;10;12; 3; 3; 3; 2; 1;3;12;008;  2; 0
    // 120;10;12; 3; 3; 3; 2; 1;3;12;008;  3; 4
    // 120;10;12; 3; 3; 3; 3; 1;3;12;008;  2; 0
    // 120;10;12; 3; 3; 3; 3; 1;3;12;008;  3; 4
    // 192; 8;16; 3; 3; 3; 2; 1;3;12;008;  3; 5
    // 192; 8;16; 3; 3; 3; 3; 1;3;12;008;  3; 5

    public int numItems;

    public int screenTime;

    public int numItemsOnScreen;

    public int numColors;

    public int numShapes;

    public int numPatterns;

    public int numTargets;

    public bool withUnmatch;

    public int numTargetKinds;

    /// <summary>
    /// VIATDataSaver moves down when the error rate is above levelDownPercent and up when it is
    /// below levelUpPercent. In the table the up value is always the smaller one, for example 5 and
    /// 10.
    /// </summary>
    public int levelDownPercent;

    public int levelUpPercent;

    public int helpTextNo;          // chosen help set

    public int numItemChanges;

    public VIAT_LevelDescription(string s)
    {
        var p = s.Split(';');

        // Exactly 13 fields are required. int.Parse then accepts leading zeros such as "08" and
        // throws on anything that is not a number.
        if (p.Length != 13)
            throw new ArgumentOutOfRangeException("VIAT_LevelDescription hasn't 13 parts");

        numItems = int.Parse(p[0]);
        screenTime = int.Parse(p[1]);
        numItemsOnScreen = int.Parse(p[2]);
        numColors = int.Parse(p[3]);
        numShapes = int.Parse(p[4]);
        numPatterns = int.Parse(p[5]);
        numTargets = int.Parse(p[6]);
        // Any value above 0 turns the unmatch rule on.
        withUnmatch = int.Parse(p[7]) > 0;
        numTargetKinds = int.Parse(p[8]);
        levelDownPercent = int.Parse(p[9]);
        levelUpPercent = int.Parse(p[10]);
        helpTextNo = int.Parse(p[11]);
        numItemChanges = int.Parse(p[12]);
    }


    /// <summary>
    /// Builds a list of text codes that ends in "End". Level 0 gives "00;02;04;05;End". Level 6 (2
    /// targets, no patterns, unmatch with 2 target kinds, no item changes) gives
    /// "01;02a;07;08;05;End".
    /// </summary>
    public string InstructionsTextOrder()
    {
        string order = null;
        string extA = null;

        if (numTargets == 1)
            order = "00;";
        else
        {
            order = "01;";
            extA = "a";
        }
        if (numPatterns == 0)
            order = order + "02" + extA + ";";
        else
            order = order + "03" + extA + ";";

        if (!withUnmatch)
            order = order + "04;";
        else
        {
            order = order + "07;";
            if (numTargetKinds == 2)
                order = order + "08;";
            else
                order = order + "09;";
        }

        order = order + "05;";
        if (numItemChanges > 0)
            order = order + "06;";

        order = order + "End";

        return order;
    }

}
