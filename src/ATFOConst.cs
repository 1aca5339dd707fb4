using UnityEngine;

/// <summary>
/// Constants of the find-the-same-one training, indexed by level 0 to 7. Levels 0 to 3 show
/// images, levels 4 to 7 the next image pool of the difficulty.
/// </summary>
public static class ATFOConst {

    public const int NUM_LEVELS_PER_DIFFICULTY = 8;

    public readonly static int[] PUZZLE_GAME_BTN_COUNT = new int[] { 4, 6, 9, 12, 6, 9, 12, 16 };
    public readonly static int[] NUM_COLS = new int[] { 2, 3, 3, 4, 3, 3, 4, 4 };
    public readonly static float IMAGE_SPACE = 20f;
    public readonly static float CORRECT_PERCENT_STAR_UP = 80;
    public readonly static float CORRECT_PERCENT_STAR_DOWN = 50;
}

/// <summary>
/// Tiles and compare item: the first word names the tiles, the second the compare item. The order
/// follows the aphasia mode toggles and the "FindSame..." markers.
/// </summary>
public enum ATFO_AphasiaMode { amImageImage, amImageWord, amWordImage, amWordWord, amUnknown }

/// <summary>
/// Star counts indexed [difficulty, level]. -1 marks a locked level, 0 and up are stars earned.
/// </summary>
public class ATFO_PuzzleLevelStars {
    private int[,] data = new int[4, ATFOConst.NUM_LEVELS_PER_DIFFICULTY];

    public int this[int diffi, int level] {
        get { return data[diffi, level]; }
        set { data[diffi, level] = value; }
    }

    public void ToJson(LitJson.JsonWriter writer) {
        writer.WriteArrayStart();
        for (int diffi = 0; diffi < 4; diffi++) {
            writer.WriteArrayStart();
            for (int level = 0; level < ATFOConst.NUM_LEVELS_PER_DIFFICULTY; level++) {
                writer.Write(data[diffi, level]);
            }
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
    }

    /// <summary>
    /// The first level of each difficulty starts unlocked with 0 stars.
    /// </summary>
    public ATFO_PuzzleLevelStars() {
        for (int diffi = 0; diffi < 4; diffi++) {
            for (int level = 0; level < ATFOConst.NUM_LEVELS_PER_DIFFICULTY; level++) {
                data[diffi, level] = (level == 0) ? 0 : -1;
            }
        }
    }

    public ATFO_PuzzleLevelStars(ATFO_PuzzleLevelStars other) {
        System.Array.Copy(other.data, data, data.Length);
    }

    /// <summary>
    /// Reads the [difficulty][level] arrays that ToJson writes; a patient without any keeps the
    /// defaults.
    /// </summary>
    public ATFO_PuzzleLevelStars(LitJson.JsonData jsonData) : this() {
        if (jsonData == null || !jsonData.IsArray) return;
        for (int diffi = 0; diffi < 4 && diffi < jsonData.Count; diffi++) {
            for (int level = 0; level < ATFOConst.NUM_LEVELS_PER_DIFFICULTY && level < jsonData[diffi].Count; level++) {
                data[diffi, level] = (int)jsonData[diffi][level];
            }
        }
    }
}
