/*
 * Generates one search task for the current level. It decides which of three item attributes
 * (shape, color and fill pattern) define the target, picks the target values, may invert one
 * attribute, and builds a shuffled list of items, each flagged as target or not. The constructor
 * reads the level description from VIATDataSaver.instance, so the saver must exist and its level
 * must index VIATConst.Levels. CreateItems walks every combination of the allowed shapes, colors
 * and patterns and repeats the walk until it has enough items, so the share of targets follows
 * from the number of combinations.
 */
using System;
using System.Collections.Generic;
using HAExtensionMethods;

public class VIATTask
{
    public List<VIATItem> items;

    VIAT_LevelDescription levelDescription;

    /// <summary>
    /// Index 0 is shape, 1 is color and 2 is pattern; the same order is used in unmatchTarget and
    /// in the match test.
    /// </summary>
    public bool[] useTarget;
    public bool[] unmatchTarget;
    public Shapes2D.ShapeType shapeTarget;
    public int colorTarget;
    public Shapes2D.FillType patternTarget;

    /// <summary>
    /// The values items may take on this level; every item is built from one entry of each list.
    /// </summary>
    List<Shapes2D.ShapeType> shapesToUse;
    List<int> colorIdxsToUse;
    List<Shapes2D.FillType> patternsToUse;

    public VIATTask(int numItems)
    {

        levelDescription = VIATDataSaver.instance.LevelDescription;

        shapesToUse = new List<Shapes2D.ShapeType>();
        shapesToUse.Add(Shapes2D.ShapeType.Ellipse);
        shapesToUse.Add(Shapes2D.ShapeType.Rectangle);
        shapesToUse.Add(Shapes2D.ShapeType.Triangle);
        // With 2 shapes one random shape is dropped; any other value keeps all three. Colors
        // follow the same rule below.
        if (levelDescription.numShapes == 2)
            shapesToUse.RemoveAt(UnityEngine.Random.Range(0, shapesToUse.Count));

        colorIdxsToUse = new List<int>();
        colorIdxsToUse.Add(0);
        colorIdxsToUse.Add(1);
        colorIdxsToUse.Add(2);
        if (levelDescription.numColors == 2)
            colorIdxsToUse.RemoveAt(UnityEngine.Random.Range(0, colorIdxsToUse.Count));

        patternsToUse = new List<Shapes2D.FillType>();
        // Without patterns every item gets the same Gradient fill, so the pattern cannot tell
        // items apart.
        if (levelDescription.numPatterns == 0)
            patternsToUse.Add(Shapes2D.FillType.Gradient);
        else
        {
            patternsToUse.Add(Shapes2D.FillType.Stripes);
            patternsToUse.Add(Shapes2D.FillType.CheckerBoard);
            patternsToUse.Add(Shapes2D.FillType.Grid);
        }

        useTarget = new bool[] { true, true, true };

        if (levelDescription.numTargets < 3)
        {
            // When there are no patterns, only shape or color can become the single target,
            // because a pattern target would match every item.
            int t = levelDescription.numPatterns == 0 ? 2 : 3;
            switch (UnityEngine.Random.Range(0, t))
            {
                case 0:
                    useTarget[1] = false;
                    useTarget[2] = false;
                    break;
                case 1:
                    useTarget[0] = false;
                    useTarget[2] = false;
                    break;
                case 2:
                    useTarget[0] = false;
                    useTarget[1] = false;
                    break;
            }

            if (levelDescription.numTargets == 2)
            {
                // Without patterns, two targets are always shape and color. With patterns, the one
                // chosen attribute gets a random partner.
                if (levelDescription.numPatterns == 0)
                    useTarget[0] = useTarget[1] = true;
                else
                {
                    if (useTarget[0])
                        if (UnityEngine.Random.Range(0, 2) == 0)
                            useTarget[1] = true;
                        else
                            useTarget[2] = true;
                    else
                    if (useTarget[1])
                        if (UnityEngine.Random.Range(0, 2) == 0)
                            useTarget[0] = true;
                        else
                            useTarget[2] = true;
                    else
                    if (UnityEngine.Random.Range(0, 2) == 0)
                        useTarget[0] = true;
                    else
                        useTarget[1] = true;
                }
            }
        }

        // An attribute that is not a target keeps its default target value, but the match test
        // ignores it.
        if (useTarget[0])
            shapeTarget = shapesToUse[UnityEngine.Random.Range(0, shapesToUse.Count)];
        if (useTarget[1])
            colorTarget = colorIdxsToUse[UnityEngine.Random.Range(0, colorIdxsToUse.Count)];
        if (useTarget[2])
            patternTarget = patternsToUse[UnityEngine.Random.Range(0, patternsToUse.Count)];

        unmatchTarget = new bool[3];
        // One active attribute is chosen at random and inverted: items then match it only when
        // they differ from the target value.
        if (levelDescription.withUnmatch)
        {
            List<int> potentialUnmatches = new List<int>();
            for (int i = 0; i < useTarget.Length; i++)
            {
                if (useTarget[i]) potentialUnmatches.Add(i);
            }
            int t = potentialUnmatches[UnityEngine.Random.Range(0, potentialUnmatches.Count)];
            unmatchTarget[t] = true;
        }


        items = CreateItems(numItems, false);

        items.MultiListShuffle<VIATItem>();
    }



    /// <summary>
    /// With nonTargetsOnly set, only non-matching combinations are added. A count of 0 returns an
    /// empty list.
    /// </summary>
    List<VIATItem> CreateItems(int count, bool nonTargetsOnly)
    {
        var l = new List<VIATItem>();

        if (count == 0)
            return l;

        int is_ = 0;
        int ic_ = 0;
        int ip_ = 0;
        // Shape changes fastest, then color, then pattern, like an odometer that wraps back to the
        // first combination. Level 0 has 2 shapes, 2 colors and 1 pattern, so 4 combinations
        // repeat over 63 items. With a shape target, 32 or 31 items match, depending on which
        // shape was picked.
        do
        {
            Shapes2D.ShapeType s = shapesToUse[is_];
            int c = colorIdxsToUse[ic_];
            Shapes2D.FillType p = patternsToUse[ip_];
            // For each active attribute, equality is flipped by its unmatch flag; inactive
            // attributes always pass.
            bool matches = (!useTarget[0] || (s == shapeTarget) != unmatchTarget[0]) &&
                    (!useTarget[1] || (c == colorTarget) != unmatchTarget[1]) &&
                    (!useTarget[2] || (p == patternTarget) != unmatchTarget[2]);
            if ((nonTargetsOnly && !matches) || !nonTargetsOnly)
                l.Add(new VIATItem(s, p, c, matches));

            is_++;
            if (is_ >= shapesToUse.Count)
            {
                is_ = 0;
                ic_++;
                if (ic_ >= colorIdxsToUse.Count)
                {
                    ic_ = 0;
                    ip_++;
                    if (ip_ >= patternsToUse.Count)
                        ip_ = 0;
                }
            }

        } while (l.Count < count);

        return l;
    }

}
