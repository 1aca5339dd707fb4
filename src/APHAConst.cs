using UnityEngine;

/// <summary>
/// The exercises of the four APHA modules (APH0..APH3), their groups and the levels built from them.
/// A module's level counts its exercises in a row: group 0's exercises first, then group 1's, ...
/// </summary>
public static class APHAConst
{
    /// <summary>
    /// The area is the text section ("Area" + (area+1)). DictEntrance and Maths are other names of
    /// Words: the training scene creates the exercises of Words, and Area1Exercise1/Area1Exercise7
    /// test these names for the same exercises.
    /// </summary>
    public enum TargetArea
    {
        Words = 0,
        Sentences = 1,
        Sequences = 2,
        ConcreteReasoning = 3,
        DictEntrance = Words,
        Maths = Words
    }

    /// <summary>
    /// One exercise: its area, its number inside the area and the game points a win gives (a loss
    /// takes half).
    /// </summary>
    public class ExDef
    {
        public TargetArea area;
        public int exerciseNo;
        public int gamePoints;

        public ExDef(TargetArea aArea, int aExerciseNo, int aGamePoints)
        {
            area = aArea;
            exerciseNo = aExerciseNo;
            gamePoints = aGamePoints;
        }
    }

    /// <summary>
    /// A task counts as won from this percentage of correct parts on.
    /// </summary>
    public const float CORRECT_PERCENT_THRESHOLD = 80f;

    /// <summary>
    /// [module][group][exercise]: module n trains area n. Each group holds exercises of one kind.
    /// </summary>
    public static readonly ExDef[][][] APHATasks = new ExDef[][][]
    {
        new ExDef[][] // APH0: words
        {
            new ExDef[] { new ExDef(TargetArea.Words, 1, 10), new ExDef(TargetArea.Words, 2, 10) },
            new ExDef[] { new ExDef(TargetArea.Words, 4, 10), new ExDef(TargetArea.Words, 5, 10) },
            new ExDef[] { new ExDef(TargetArea.Words, 7, 15), new ExDef(TargetArea.Words, 8, 15) },
            new ExDef[] { new ExDef(TargetArea.Words, 11, 15), new ExDef(TargetArea.Words, 12, 15), new ExDef(TargetArea.Words, 13, 15), new ExDef(TargetArea.Words, 18, 15) },
            new ExDef[] { new ExDef(TargetArea.Words, 15, 20), new ExDef(TargetArea.Words, 16, 20) },
        },
        new ExDef[][] // APH1: sentences
        {
            new ExDef[] { new ExDef(TargetArea.Sentences, 2, 10), new ExDef(TargetArea.Sentences, 4, 10) },
            new ExDef[] { new ExDef(TargetArea.Sentences, 6, 15), new ExDef(TargetArea.Sentences, 7, 15) },
            new ExDef[] { new ExDef(TargetArea.Sentences, 8, 15), new ExDef(TargetArea.Sentences, 9, 15) },
            new ExDef[] { new ExDef(TargetArea.Sentences, 1, 20) },
        },
        new ExDef[][] // APH2: sequences
        {
            new ExDef[] { new ExDef(TargetArea.Sequences, 1, 10), new ExDef(TargetArea.Sequences, 8, 10), new ExDef(TargetArea.Sequences, 9, 10) },
            new ExDef[] { new ExDef(TargetArea.Sequences, 2, 10), new ExDef(TargetArea.Sequences, 3, 10), new ExDef(TargetArea.Sequences, 4, 10), new ExDef(TargetArea.Sequences, 5, 15), new ExDef(TargetArea.Sequences, 6, 15), new ExDef(TargetArea.Sequences, 7, 15) },
            new ExDef[] { new ExDef(TargetArea.Sequences, 10, 15), new ExDef(TargetArea.Sequences, 11, 15), new ExDef(TargetArea.Sequences, 12, 15), new ExDef(TargetArea.Sequences, 13, 20) },
            new ExDef[] { new ExDef(TargetArea.Sequences, 14, 15), new ExDef(TargetArea.Sequences, 15, 20), new ExDef(TargetArea.Sequences, 16, 15), new ExDef(TargetArea.Sequences, 17, 15), new ExDef(TargetArea.Sequences, 18, 20) },
            new ExDef[] { new ExDef(TargetArea.Sequences, 19, 15), new ExDef(TargetArea.Sequences, 20, 15), new ExDef(TargetArea.Sequences, 21, 20), new ExDef(TargetArea.Sequences, 22, 20), new ExDef(TargetArea.Sequences, 23, 15), new ExDef(TargetArea.Sequences, 24, 20) },
            new ExDef[] { new ExDef(TargetArea.Sequences, 25, 20), new ExDef(TargetArea.Sequences, 26, 20) },
        },
        new ExDef[][] // APH3: concrete reasoning
        {
            new ExDef[] { new ExDef(TargetArea.ConcreteReasoning, 1, 10), new ExDef(TargetArea.ConcreteReasoning, 2, 10) },
            new ExDef[] { new ExDef(TargetArea.ConcreteReasoning, 3, 15), new ExDef(TargetArea.ConcreteReasoning, 4, 15) },
            new ExDef[] { new ExDef(TargetArea.ConcreteReasoning, 5, 20), new ExDef(TargetArea.ConcreteReasoning, 6, 20) },
        },
    };

    public static readonly int[] NUM_GROUPS_PER_MODULE = { APHATasks[0].Length, APHATasks[1].Length, APHATasks[2].Length, APHATasks[3].Length };

    /// <summary>
    /// [module][group]: the group's icon, a sprite of GetIconSprite.
    /// </summary>
    public static readonly string[][] APHAIconName = new string[][]
    {
        new string[] { "APH0_Group0", "APH0_Group1", "APH0_Group2", "APH0_Group3", "APH0_Group4" },
        new string[] { "APH1_Group0", "APH1_Group1", "APH1_Group2", "APH1_Group3" },
        new string[] { "APH2_Group0", "APH2_Group1", "APH2_Group2", "APH2_Group3", "APH2_Group4", "APH2_Group5" },
        new string[] { "APH3_Group0", "APH3_Group1", "APH3_Group2" },
    };

    public static Sprite GetIconSprite(string iconName)
    {
        return Resources.Load<Sprite>("Sprites/APHA/" + iconName);
    }

    public static int NumExercisesInGroup(int module, int group)
    {
        return APHATasks[module][group].Length;
    }

    /// <summary>
    /// The number of levels of a module: all its exercises.
    /// </summary>
    public static int NumResultLevels(int module)
    {
        int num = 0;
        foreach (ExDef[] group in APHATasks[module])
        {
            num += group.Length;
        }
        return num;
    }

    /// <summary>
    /// Splits a module's level into group and exercise, e.g. APH0 level 5 gives group 2, exercise 1.
    /// A level outside the module gives -1 for both.
    /// </summary>
    public static void GroupExerciseFromLevel(int module, int level, out int group, out int exercise)
    {
        group = -1;
        exercise = -1;
        if (level < 0)
        {
            return;
        }
        for (int g = 0; g < APHATasks[module].Length; g++)
        {
            if (level < APHATasks[module][g].Length)
            {
                group = g;
                exercise = level;
                return;
            }
            level -= APHATasks[module][g].Length;
        }
    }
}
