/*
 * Defines the fixed dimensions and per-level tables of the memory game, and the store of star
 * values indexed by game mode, puzzle difficulty and level. The tables have one row per game mode,
 * indexed by the SMEM_GameMode value cast to int, and one column per level. SMEM_PuzzleLevelStars
 * holds an integer array sized from NUM_GAME_MODES with the literals 4 and 8, and converts it to
 * and from nested JSON arrays. HA_SMEM_Result keeps its own copy per result.
 */
using UnityEngine;

public static class SMEMConst {

    public const int NUM_GAME_MODES = 2;
    public const int NUM_PUZZ_DIFF = 4;
    public const int NUM_LEVELS_PER_DIFF = 8;
    /// <summary>
    /// NUM_RESULT_LEVELS equals NUM_PUZZ_DIFF times NUM_LEVELS_PER_DIFF (4 × 8 = 32). The star
    /// loops below use the literals 4 and 8, so changing these constants does not resize them.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 32;

    public readonly static string[] DIFF_MARKER_NAMES = new string[] { "Easy Puzzle", "Medium Puzzle", "Hard Puzzle", "Crazy Puzzle" };

    /// <summary>
    /// Rows are indexed by (int)SMEM_GameMode and columns by level 0 to 7. NUM_COLS below has the
    /// same 2×8 shape.
    /// </summary>
    public  readonly static int[,]  PUZZLE_GAME_BTN_COUNT = new int[,]{
        { 2,     3,      4,      5,      6,      7,      8,      9 },
        { 4,     6,      8,     10,     12,     16,     20,     24 }
    };
    public readonly static int[,] NUM_COLS = new int[,] {
        { 2,     3,      2,      3,      3,      4,      4,      3 },
        { 2,     3,      4,      5,      4,      4,      5,      6 }
    };
    public readonly static float IMAGE_SPACE = 20f;
    public readonly static float CORRECT_PERCENT_STAR_UP = 80;
    public readonly static float CORRECT_PERCENT_STAR_DOWN = 50;

    public static int GetMaxSpritesNeeded() {
        // Takes the larger of the gmClassic count at level 7 and half the gmStandard count at
        // level 7, using integer division.
        int max = PUZZLE_GAME_BTN_COUNT[(int)SMEM_GameMode.gmClassic, 7];
        int max2 = PUZZLE_GAME_BTN_COUNT[(int)SMEM_GameMode.gmStandard, 7] / 2;
        if (max < max2) { max = max2; }
        return max;
    }
}



public class SMEM_PuzzleLevelStars {
    private int[,,] data;
    /// <summary>
    /// Level 0 of every mode and difficulty starts at 0, and every higher level starts at -1.
    /// </summary>
    private void SetToDefault() {
        for (int modeIdx = 0; modeIdx < SMEMConst.NUM_GAME_MODES; modeIdx++) {
            for(int diffi = 0; diffi < 4; diffi++) {
                for(int level = 0; level < 8; level++) {
                    if(level == 0) {
                        data[modeIdx, diffi, level] = 0;
                    } else {
                        data[modeIdx, diffi, level] = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Get and Set value (-1, 0, 1, 2, 3) . Throws exception if value is outside -1..3
    /// </summary>
    public int this[int gameModeIdx, int diffi, int level] {
        get { return data[gameModeIdx, diffi, level]; } 
        set {
            // Values outside -1 to 3 throw a plain System.Exception with no message. Indices
            // outside the array throw from the array access itself.
            if(value < -1 || value > 3) {
                throw new System.Exception();
            }else {
                data[gameModeIdx, diffi, level] = value;
            }  
        }
    }

    /// <summary>
    /// returns true if the value changed
    /// </summary>
    public bool SetValue(int gameModeIdx, int diffi, int level, int value, int maxVal = -1) {
        // Unlike the indexer, this method does not reject values above 3. A maxVal above -1 caps
        // the value instead: value 3 with maxVal 2 stores 2. It returns false and writes nothing
        // when the cell already holds the resulting value.
        if (value < -1) {
            throw new System.Exception();
        }
        if (maxVal > -1 && value > maxVal) {
            value = maxVal;
        }

        if(data[gameModeIdx, diffi, level] == value) {
            return false;
        }
        data[gameModeIdx, diffi, level] = value;
        return true;
    }

    /// <summary>
    /// returns true if any of the values changed
    /// </summary>
    public bool SetAllValues(SMEM_PuzzleLevelStars other, int maxVal = -1) {
        bool changed = false;
        for (int gameModeIdx = 0; gameModeIdx < SMEMConst.NUM_GAME_MODES; gameModeIdx++) {
            for (int diffI = 0; diffI < 4; diffI++) {
                for (int levelI = 0; levelI < 8; levelI++) {
                    // The |= operator evaluates SetValue for every cell, so all 2×4×8 = 64 cells
                    // are copied even after a change has been found. maxVal is applied to each
                    // cell.
                    changed |= SetValue(gameModeIdx, diffI, levelI, other.data[gameModeIdx, diffI, levelI], maxVal);
                }
            }
        }
        return changed;
    }

    public void ToJson(LitJson.JsonWriter writer) {
        // Writes [mode][difficulty][level] nested arrays, the same nesting FillFromJsonData reads
        // back.
        writer.WriteArrayStart();
        for (int gameMode = 0; gameMode < SMEMConst.NUM_GAME_MODES; gameMode++) {
            writer.WriteArrayStart();
            for (int puzzDiffi = 0; puzzDiffi < 4; puzzDiffi++) {
                writer.WriteArrayStart();
                for (int level = 0; level < 8; level++) {
                    writer.Write(data[gameMode, puzzDiffi, level]);
                }
                writer.WriteArrayEnd();
            }
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
    }

    public SMEM_PuzzleLevelStars() {
        data = new int[SMEMConst.NUM_GAME_MODES, 4, 8];
        SetToDefault();
    }

    /// <summary>
    /// Every cell is overwritten from the JSON, which is why the JSON constructors skip
    /// SetToDefault. The input must provide the full [2][4][8] nesting of numbers.
    /// </summary>
    private void FillFromJsonData(LitJson.JsonData jsonData) {
        for (int gameMode = 0; gameMode < SMEMConst.NUM_GAME_MODES; gameMode++) {
            for (int puzzDiffi = 0; puzzDiffi < 4; puzzDiffi++) {
                for (int level = 0; level < 8; level++) {
                    data[gameMode, puzzDiffi, level] = (int)jsonData[gameMode][puzzDiffi][level];
                }
            }
        }
    }

    public SMEM_PuzzleLevelStars(LitJson.JsonData jsonData) {
        data = new int[SMEMConst.NUM_GAME_MODES, 4, 8];
        FillFromJsonData(jsonData);
    }

    public SMEM_PuzzleLevelStars(string jsonStr) {
        data = new int[SMEMConst.NUM_GAME_MODES, 4, 8];
        // Parses the text with JsonMapper.ToObject and then fills the array as the JsonData
        // constructor does.
        LitJson.JsonData jsonObj = LitJson.JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonObj);
    }
}
