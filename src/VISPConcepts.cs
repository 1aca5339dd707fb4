/*
 * Builds the data for one training task. Level rows from VISPConst become VISP_LevelDescription
 * values, word groups load from localized text lists into VISPGroupAndWords, and a fixed table of
 * crossword layouts becomes VISPCrosswordPuzzle objects. VISPGroupsAndWords and VISPcwPuzzles hand
 * these out from shuffled working copies that are rebuilt when needed, so entries are not repeated
 * until a rebuild. Depending on the level, VISPTask assembles word-group items, single words to
 * assemble, or a crossword, reading the pools through VISPDataSaver.instance. VISP_LevelAvailable
 * keeps one unlock flag per level and converts to and from a JSON array.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using HAExtensionMethods;

public class VISP_LevelDescription
{
    public int numCategories;
    public int numItems;
    public bool withExamples;
    public int nonMatchwordsMin;
    public int nonMatchwordsMax;
    public bool additionalWordPool;
    public int percentSymbols;
    public int levelUpErrors;
    public int levelDownErrors;
    public int helpTextNo;
    public int gamePointsPerItem;
    public int crosswordMustLetterCount;


    /// <summary>
    /// Requires exactly 12 fields, and int.Parse accepts padded fields such as "000". A flag is
    /// true only for the value 1. For example, "9;50;0;7;12;0;000;4;6;1;06;0" gives 9 categories,
    /// 50 items, no examples, 7 to 12 non-matching words, 4 errors to level up, 6 to level down,
    /// help text 1 and 6 points per item.
    /// </summary>
    public VISP_LevelDescription(string s)
    {
        string[] parts = s.Split(';');
        if (parts.Length != 12)
            throw new System.ArgumentOutOfRangeException("VISP_LevelDescription hasn't 12 parts");

        numCategories = int.Parse(parts[0]);
        numItems = int.Parse(parts[1]);
        withExamples = int.Parse(parts[2]) == 1;
        nonMatchwordsMin = int.Parse(parts[3]);
        nonMatchwordsMax = int.Parse(parts[4]);
        additionalWordPool = int.Parse(parts[5]) == 1;
        percentSymbols = int.Parse(parts[6]);
        levelUpErrors = int.Parse(parts[7]);
        levelDownErrors = int.Parse(parts[8]);
        helpTextNo = int.Parse(parts[9]);
        gamePointsPerItem = int.Parse(parts[10]);
        crosswordMustLetterCount = int.Parse(parts[11]);
    }
}


public class VISPGroupAndWords
{
    public int groupNo = -1;
    public string groupName;
    public string example;
    public List<string> baseWords;
    public List<string> allWords;
    public List<string> allWordsUpper;

    /// <summary>
    /// Loads the list "GroupNN"; group 3, for example, reads "Group03". Its first entry becomes
    /// groupName, and one random remaining entry becomes the example, which leaves baseWords. The
    /// "GroupNNadd" list plus baseWords forms allWords, so allWords contains neither the name nor
    /// the example. The base list needs the name and at least one word, otherwise the example pick
    /// indexes an empty list.
    /// </summary>
    public VISPGroupAndWords(int aGroupNo)
    {
        groupNo = aGroupNo;

        string lokTag = string.Format("Group{0:00}", groupNo);
        baseWords = TextParser.Instance.GetValueListSplitModule("VISPTrainingScene", lokTag, "VISP");
        for (int i = 0; i < baseWords.Count; i++)
            baseWords[i] = baseWords[i].Trim();

        lokTag += "add";
        allWords = TextParser.Instance.GetValueListSplitModule("VISPTrainingScene", lokTag, "VISP");
        for (int i = 0; i < allWords.Count; i++)
            allWords[i] = allWords[i].Trim();


        groupName = baseWords[0];
        baseWords.RemoveAt(0);

        int exampleIdx = Random.Range(0, baseWords.Count);
        example = baseWords[exampleIdx];
        baseWords.RemoveAt(exampleIdx);

        allWords.AddRange(baseWords);
        // Filled before the shuffle below and never shuffled itself; it is only searched, so its
        // order does not matter.
        allWordsUpper = new List<string>();
        for (int i = 0; i < allWords.Count; i++)
            allWordsUpper.Add(allWords[i].ToUpper());

        // Debug builds keep the text order, which makes runs repeatable.
        if (!Debug.isDebugBuild)
        {
            baseWords.MultiListShuffle();
            allWords.MultiListShuffle();
        }
    }

    /// <summary>
    /// Exact, case-sensitive match against uppercased words, so the caller must pass uppercase
    /// text.
    /// </summary>
    public bool WordExistsInGroup(string word)
    {
        if (allWordsUpper == null)
            return false;

        return allWordsUpper.IndexOf(word) >= 0;
    }
}



public class VISPGroupsAndWords
{
    public List<VISPGroupAndWords> groups;
    /// <summary>
    /// Holds references to the same objects as groups and acts as a queue; taking a group removes
    /// it here but not from groups.
    /// </summary>
    private List<VISPGroupAndWords> groupsWorkingCopy;

    public VISPGroupsAndWords()
    {
        groups = new List<VISPGroupAndWords>();
        // Groups are numbered 1 to NUM_GROUPS to match the "Group01"-style text keys.
        for (int i = 0; i < VISPConst.NUM_GROUPS; i++)
        {
            VISPGroupAndWords item = new VISPGroupAndWords(i + 1);
            groups.Add(item);
        }

        MakeWorkingCopy();
    }

    public void MakeWorkingCopy()
    {
        groupsWorkingCopy = new List<VISPGroupAndWords>();
        foreach (var item in groups)
            groupsWorkingCopy.Add(item);

        if (!Debug.isDebugBuild)
            groupsWorkingCopy.MultiListShuffle();
    }

    /// <summary>
    /// Pops the front of the shuffled queue and refills it first when it is empty, so no group
    /// comes out twice within one fill.
    /// </summary>
    public VISPGroupAndWords GetGroupAndWords()
    {
        if (groupsWorkingCopy.Count < 1)
            MakeWorkingCopy();

        VISPGroupAndWords result = groupsWorkingCopy[0];
        groupsWorkingCopy.RemoveAt(0);
        return result;
    }

    /// <summary>
    /// Counts the groups left before the next refill; VISPTask reads it to force an early refill.
    /// </summary>
    public int NumAvailGroups { get { return groupsWorkingCopy.Count; } }
}




public class VISPCrossword
{
    public enum WordOrientation
    {
        oHor = 0,
        oVer = 1
    }

    public WordOrientation orientation;
    public int startPosX;
    public int startPosY;
    public int numLetters;
}

public class VISPCrosswordPuzzle
{
    public int level;
    public int numHorFields;
    public int numVerFields;
    public List<VISPCrossword> crosswords;
    public List<char> mustLetters;

    public int NumWords
    {
        get { return crosswords == null ? 0 : crosswords.Count; }
    }

    /// <summary>
    /// description is one row of levelWordPoss: the level, the word count, then four values per
    /// word (start x, start y, letter count, orientation). The common letters from the text module
    /// are shuffled, and only the last crosswordMustLetterCount of them are kept. That count comes
    /// from the VISPConst.Levels row of the same level, for example 4 letters for level 6.
    /// </summary>
    public VISPCrosswordPuzzle(int[] description, int hor, int ver)
    {
        char[] h = TextParser.Instance.GetValueModule("VISPTrainingScene", "CrosswordCommonLetters", "VISP").ToCharArray();
        mustLetters = new List<char>(h);
        mustLetters.MultiListShuffle();
        crosswords = new List<VISPCrossword>();
        //0..level
        level = description[0];
        int mustLetterCount = new VISP_LevelDescription(VISPConst.Levels[level]).crosswordMustLetterCount;
        // RemoveRange throws if the text has fewer letters than the level requires.
        mustLetters.RemoveRange(0, mustLetters.Count - mustLetterCount);
        //index 1 is count
        int numCrosswordData = description[1];
        // Row 0, {5,3, 0,1,5,0, 1,1,4,1, 3,0,4,1}, has 3 words and therefore 2 + 3*4 = 14 values.
        // Its first word starts at (0,1), has 5 letters and runs horizontally.
        if (description.Length != (2 + numCrosswordData * 4))
            throw new System.ArgumentOutOfRangeException("crossword info count doesn't match");

        for (int iWord = 0; iWord < numCrosswordData; iWord++)
        {
            var cw = new VISPCrossword();
            cw.startPosX = description[2 + iWord * 4];
            cw.startPosY = description[3 + iWord * 4];
            cw.numLetters = description[4 + iWord * 4];
            // Any value other than 0 means vertical.
            cw.orientation = description[5 + iWord * 4] == 0 ? 
                VISPCrossword.WordOrientation.oHor : VISPCrossword.WordOrientation.oVer;

            crosswords.Add(cw);
        }
        numHorFields = hor;
        numVerFields = ver;
    }

}

public class VISPcwPuzzles
{
    List<VISPCrosswordPuzzle> puzzles;
    List<VISPCrosswordPuzzle> puzzlesWorkingCopy;

    //level, numwords, wordType*numWords .... 0 = horizontal, 1 = vertical
    private int[][] levelWordPoss = new int[][]
    {
        new int[] {5, 3,  0,1,5,  0,1,1,4,  1,3,0,4,1},       //0
        new int[] {5, 3,  0,2,5,  0,0,0,4,  1,3,1,4,1},       //1
        new int[] {5, 3,  0,3,5,  0,1,1,4,  1,3,1,4,1},       //2
            
        new int[] {5, 3,  1,0,5,  1,0,1,4,  0,1,3,4,0},       //3
        new int[] {5, 3,  2,0,5,  1,0,0,4,  0,1,3,4,0},       //4
        new int[] {5, 3,  2,0,5,  1,1,1,4,  0,0,3,4,0},       //5
            
        new int[] {6, 4,  0,1,6,  0,3,3,5,  0,1,0,4,1,  4,1,4,1},  //6
        new int[] {6, 4,  1,2,6,  0,2,1,5,  1,5,0,4,1,  0,4,4,0},  //7
        new int[] {6, 4,  2,4,6,  0,0,2,5,  0,0,1,4,1,  3,2,4,1},  //8

        new int[] {6, 4,  1,0,6,  1,3,1,5,  1,1,1,4,0,  3,4,4,0},  //9
        new int[] {6, 4,  4,0,6,  1,2,4,5,  0,3,0,4,0,  2,2,4,0},  //a
        new int[] {6, 4,  3,0,6,  1,1,1,5,  1,3,1,4,0,  1,4,4,0},  //b

            
        new int[] {7, 6,  2,0,9,  0,3,0,7,1, 2,5,5,0,8,0,  5,1,5,3,4,1,7,3,4,0},  //c
        new int[] {7, 6,  1,1,9,  0,3,0,7,1, 1,1,5,1,8,1,  5,1,5,1,4,1,7,4,4,0},  //d
        new int[] {7, 6,  3,2,9,  0,6,0,7,1, 3,0,5,1,5,5,  5,0,1,0,4,0,10,0,4,1},  //e
        new int[] {7, 6,  3,3,9,  0,7,0,7,1, 0,1,5,0,9,2,  5,1,3,1,4,1,9,5,4,0},  //f
        new int[] {7, 6,  4,4,9,  0,9,0,7,1, 1,2,5,0,11,2, 5,1,7,0,4,0,4,2,4,1},  //10
        new int[] {7, 6,  2,5,9,  0,9,0,7,1, 2,2,5,1, 4,2, 5,1,6,0,4,1,4,2,4,0}
    };
    /// <summary>
    /// Indexed by level minus 5: level 5 gets a 5x5 area, level 6 gets 8x6 and level 7 gets 13x7.
    /// </summary>
    private int[] areaWidth = new int[] { 5, 8, 13 };
    private int[] areaHeight = new int[] { 5, 6, 7 };

    public VISPcwPuzzles()
    {
        puzzles = new List<VISPCrosswordPuzzle>();
        for (int iPuzzle = 0; iPuzzle < levelWordPoss.Length; iPuzzle++) 
        {
            int hor = areaWidth[levelWordPoss[iPuzzle][0] - 5];
            int ver = areaHeight[levelWordPoss[iPuzzle][0] - 5];
            VISPCrosswordPuzzle item = new VISPCrosswordPuzzle(levelWordPoss[iPuzzle], hor, ver);
            puzzles.Add(item);
        }
        MakeWorkingCopy();
    }

    private void MakeWorkingCopy()
    {
        puzzlesWorkingCopy = new List<VISPCrosswordPuzzle>();
        foreach (var item in puzzles)
            puzzlesWorkingCopy.Add(item);

        if (!Debug.isDebugBuild)
            puzzlesWorkingCopy.MultiListShuffle();
    }

    /// <summary>
    /// Returns null for levels outside 5 to 7. Otherwise it takes the first puzzle of that level
    /// from the shuffled working copy. When none of that level is left, it rebuilds the whole copy,
    /// which also restores puzzles of other levels already handed out, and searches again. The
    /// table has rows for each of levels 5 to 7, so the loop ends.
    /// </summary>
    public VISPCrosswordPuzzle GetcwPuzzle(int level)
    {
        if (level < 5 || level > 7)
            return null;

        while (true)
        {
            for (int i = 0; i < puzzlesWorkingCopy.Count; i++)
                if (puzzlesWorkingCopy[i].level == level)
                {
                    VISPCrosswordPuzzle result = puzzlesWorkingCopy[i];
                    puzzlesWorkingCopy.RemoveAt(i);
                    return result;
                }
            MakeWorkingCopy();
        }
    }

}


public class GroupWordItem
{
    /// <summary>
    /// A groupNo of -1 with an empty name marks a word that belongs to none of the task's groups.
    /// </summary>
    public int groupNo;
    public string groupName;
    public string word;

    public GroupWordItem(int aGroupNo, string aGroupName, string aWord)
    {
        groupNo = aGroupNo;
        groupName = aGroupName;
        word = aWord;
    }
}

public class VISPTask
{
    public TrainingKind trainingKind;
    public VISPCrosswordPuzzle puzzle;


    public List<VISPGroupAndWords> groups;
    public List<GroupWordItem> items;

    private VISP_LevelDescription levelDescription;

    VISPDataSaver DS { get { return VISPDataSaver.instance; } }

    public enum TrainingKind
    {
        tkWordGroups = 0,
        tkAssembleWords = 1,
        tkCrosswordPuzzle = 2
    }

    public VISPTask(int level)
    {
        // Parameters come from the data saver's current LevelDescription, not from the level
        // argument, which only selects the training kind.
        levelDescription = VISPDataSaver.instance.LevelDescription;
        // Levels 0 to 2 build word-group items, 3 and 4 build words to assemble, and 5 to 7 build
        // crosswords. Any other level leaves trainingKind at tkWordGroups and leaves groups, items
        // and puzzle null.
        switch (level)
        {
            case 0:
            case 1:
            case 2:
                trainingKind = TrainingKind.tkWordGroups;

                //create groups
                groups = new List<VISPGroupAndWords>();
                // Refilling early keeps the categories of one task distinct, since one fill holds
                // each group once.
                if (DS.groupsAndWords.NumAvailGroups < levelDescription.numCategories)
                    DS.groupsAndWords.MakeWorkingCopy();

                for (int i = 0; i < levelDescription.numCategories; i++)
                    groups.Add(DS.groupsAndWords.GetGroupAndWords());

                items = new List<GroupWordItem>();
                // Items are dealt round-robin: item i uses group i % groups.Count and base word i
                // / groups.Count. With 6 categories, item 13 takes word 2 of group 1. 50 items
                // over 6 groups reach word index 49/6 = 8, so each group needs 9 base words.
                for (int i = 0; i < levelDescription.numItems; i++)
                {
                    int groupIdx = i % groups.Count;
                    int wordIdx = i / groups.Count;
                    GroupWordItem item = new GroupWordItem(groups[groupIdx].groupNo, groups[groupIdx].groupName, groups[groupIdx].baseWords[wordIdx]);
                    items.Add(item);
                }

                if (levelDescription.nonMatchwordsMin > 0)
                {
                    // Random.Range with ints excludes the upper bound, hence the +1; a minimum of
                    // 7 and maximum of 12 yields 7 to 12 extra words.
                    int numNonMatches = UnityEngine.Random.Range(levelDescription.nonMatchwordsMin, levelDescription.nonMatchwordsMax + 1);
                    for (int i = 0; i < numNonMatches; i++)
                    {
                        string word = string.Empty;
                        // Draws random groups until one outside the task's groups gives a base
                        // word not already among items. Each accepted word joins items, so the
                        // extra words never repeat each other either.
                        do
                        {
                            word = string.Empty;
                            int groupIdx = UnityEngine.Random.Range(0, DS.groupsAndWords.groups.Count);
                            bool foundInGroups = false;
                            foreach (var group in groups)
                            {
                                if (group.groupNo == DS.groupsAndWords.groups[groupIdx].groupNo)
                                {
                                    foundInGroups = true;
                                    break;
                                }
                            }

                            if (!foundInGroups)
                            {
                                int wordIdx = UnityEngine.Random.Range(0, DS.groupsAndWords.groups[groupIdx].baseWords.Count);
                                word = DS.groupsAndWords.groups[groupIdx].baseWords[wordIdx];

                                //now let's check if the word doesn't already contained in items
                                foreach (var item in items)
                                    if (item.word == word)
                                    {
                                        word = string.Empty;
                                        break;
                                    }
                            }

                        } while (word == string.Empty);

                        items.Add(new GroupWordItem(-1, "", word));
                    }
                }

                //roll the dice to mix
                items.MultiListShuffle();

                break;

            case 3:
            case 4:
                trainingKind = TrainingKind.tkAssembleWords;
                items = new List<GroupWordItem>();
                // Each word comes from the next group in the shared pool. Groups 3 and 4 are
                // skipped, but they are still taken out of the pool.
                for (int i = 0; i < levelDescription.numItems; i++)
                {
                    int[] notAllGroups = new int[] { 3, 4 };
                    VISPGroupAndWords group;
                    do
                    {
                        group = DS.groupsAndWords.GetGroupAndWords();
                    } while (System.Array.IndexOf(notAllGroups, group.groupNo) >= 0);

                    // Draws from allWords, which includes the added words, and uppercases the
                    // result.
                    GroupWordItem item = new GroupWordItem(group.groupNo, group.groupName, group.allWords[Random.Range(0, group.allWords.Count)].ToUpper());
                    items.Add(item);
                }
                break;
            case 5:
            case 6:
            case 7:
                trainingKind = TrainingKind.tkCrosswordPuzzle;
                puzzle = DS.cwPuzzles.GetcwPuzzle(level);
                break;
        }
    }
}


public class VISP_LevelAvailable
{
    bool[] available;

    /// <summary>
    /// Only level 0 starts unlocked.
    /// </summary>
    private void SetToDefault()
    {
        for (int i = 0; i < VISPConst.NUM_RESULT_LEVELS; i++)
            available[i] = false;
        available[0] = true;
    }

    public bool this[int diffi]
    {
        get { return available[diffi]; }
        set { available[diffi] = value; }
    }

    /// <summary>
    /// Copies the other object's flags and returns true if at least one of them differed.
    /// </summary>
    public bool SetAllValues(VISP_LevelAvailable other)
    {
        bool ret = false;
        for (int i = 0; i < VISPConst.NUM_RESULT_LEVELS; i++)
        {
            bool otherB = other[i];
            if (available[i] != otherB)
            {
                ret = true;
                available[i] = otherB;
            }
        }
        return ret;
    }


    /// <summary>
    /// Writes a JSON array of NUM_RESULT_LEVELS booleans in level order, the layout
    /// FillFromJsonData reads back.
    /// </summary>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int i = 0; i < VISPConst.NUM_RESULT_LEVELS; i++)
        {
            writer.Write(available[i]);
        }
        writer.WriteArrayEnd();
    }


    public VISP_LevelAvailable()
    {
        available = new bool[VISPConst.NUM_RESULT_LEVELS];
        SetToDefault();
    }

    /// <summary>
    /// jsonData must be an array with at least NUM_RESULT_LEVELS entries, each a JSON boolean, or
    /// the index or the cast fails.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for (int i = 0; i < VISPConst.NUM_RESULT_LEVELS; i++)
            available[i] = (bool)jsonData[i];
    }


    public VISP_LevelAvailable(JsonData jsonData)
    {
        available = new bool[VISPConst.NUM_RESULT_LEVELS];
        FillFromJsonData(jsonData);
    }

    public VISP_LevelAvailable(string jsonStr)
    {
        available = new bool[VISPConst.NUM_RESULT_LEVELS];
        JsonData jsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}
