using UnityEngine;

/// <summary>
/// Constants of the pairs and dots training. The arrays are indexed by level, 0 to 7.
/// </summary>
public static class VISEConst {

    public enum VISE_Difficulty { Basics, Easy, Medium, Hard, Crazy }
    public enum VISE_Playmode { VPImages, VPMath, VPMoney, VPRotation }

    public const int NUM_DIFFICULTIES = 5;
    public const int NUM_LEVELS_PER_DIFF = 8;

    public readonly static float CORRECT_PERCENT_STAR_UP = 80;
    public readonly static float CORRECT_PERCENT_STAR_DOWN = 50;
    public readonly static float IMAGE_SPACE = 20f;

    /// <summary>
    /// Pieces per level, always pairs; NUM_COLS divides each count into full rows.
    /// </summary>
    public readonly static int[] PUZZLE_GAME_BTN_COUNT = new int[] { 4, 6, 8, 10, 12, 16, 20, 24 };
    public readonly static int[] NUM_COLS = new int[] { 2, 3, 4, 5, 4, 4, 5, 6 };

    /// <summary>
    /// Basics dot size in percent of the search area height, shrinking by half a percent per level.
    /// </summary>
    public readonly static float BASICS_DOT_SIZE_PERCENT = 16f;
    public readonly static float BASICS_INNER_DOT_SIZE_PERCENT = 80f;
    public readonly static float BASICS_FONT_SIZE_PERCENT = 45f;

    /// <summary>
    /// Note values, descending, as VISEMoneyTask splits an amount greedily.
    /// </summary>
    public readonly static int[] noteValues = new int[] { 100, 50, 20, 10, 5, 2, 1 };
}

/// <summary>
/// Star counts indexed [difficulty, level]. -1 marks a locked level, 0 and up are stars earned.
/// </summary>
public class VISE_PuzzleLevelStars {
    private int[,] data = new int[VISEConst.NUM_DIFFICULTIES, VISEConst.NUM_LEVELS_PER_DIFF];

    public int this[int diffi, int level] {
        get { return data[diffi, level]; }
        set { data[diffi, level] = value; }
    }

    public void SetAllValues(VISE_PuzzleLevelStars other) {
        System.Array.Copy(other.data, data, data.Length);
    }

    public void ToJson(LitJson.JsonWriter writer) {
        writer.WriteArrayStart();
        for (int diffi = 0; diffi < VISEConst.NUM_DIFFICULTIES; diffi++) {
            writer.WriteArrayStart();
            for (int level = 0; level < VISEConst.NUM_LEVELS_PER_DIFF; level++) {
                writer.Write(data[diffi, level]);
            }
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
    }

    /// <summary>
    /// The first level of each difficulty starts unlocked with 0 stars.
    /// </summary>
    public VISE_PuzzleLevelStars() {
        for (int diffi = 0; diffi < VISEConst.NUM_DIFFICULTIES; diffi++) {
            for (int level = 0; level < VISEConst.NUM_LEVELS_PER_DIFF; level++) {
                data[diffi, level] = (level == 0) ? 0 : -1;
            }
        }
    }

    /// <summary>
    /// Reads the [difficulty][level] arrays that ToJson writes; a patient without any keeps the
    /// defaults.
    /// </summary>
    public VISE_PuzzleLevelStars(LitJson.JsonData jsonData) : this() {
        if (jsonData == null || !jsonData.IsArray) return;
        for (int diffi = 0; diffi < VISEConst.NUM_DIFFICULTIES && diffi < jsonData.Count; diffi++) {
            for (int level = 0; level < VISEConst.NUM_LEVELS_PER_DIFF && level < jsonData[diffi].Count; level++) {
                data[diffi, level] = (int)jsonData[diffi][level];
            }
        }
    }
}
