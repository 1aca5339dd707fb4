/*
 * Stores which of the 24 VIME levels are unlocked as a fixed-length array of flags. The default
 * unlocks only level 0. Instances can be built from parsed JsonData or a JSON string, or copied
 * with SetAllValues, and they export as a JSON array of 24 booleans.
 */
using LitJson;

//In contrast to Levels.VIMELevelsAvailable, this is a fixed length array, and it only supports get/set.
public class VIME_LevelAvailable
{
    private const int NumLevels = 24;

    private bool[] available;

    private void SetToDefault() {
        for (int i = 0; i < NumLevels; ++i)
            available[i] = false;

        available[0] = true;
    }

    /// <summary>
    /// No own range check; indexes outside 0..23 throw from the array.
    /// </summary>
    public bool this[int diffi] {
        get { return available[diffi]; }
        set { available[diffi] = value; }
    }

    /// <summary>
    /// Copies all 24 flags and reports whether any flag differed. Example: unlocking level 6 in
    /// other returns true.
    /// </summary>
    public bool SetAllValues(VIME_LevelAvailable other) {
        bool anyChange = false;
        for (int i = 0; i < NumLevels; ++i) {
            bool newValue = other[i];
            if (available[i] != newValue) {
                anyChange = true;
                available[i] = newValue;
            }
        }
        return anyChange;
    }

    public void ToJson(JsonWriter writer) {
        writer.WriteArrayStart();
        for (int i = 0; i < NumLevels; ++i)
            writer.Write(available[i]);
        writer.WriteArrayEnd();
    }

    public VIME_LevelAvailable() {
        available = new bool[NumLevels];
        SetToDefault();
    }

    /// <summary>
    /// Expects an array with at least 24 boolean entries; the defaults are not applied first.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData) {
        for (int i = 0; i < NumLevels; ++i) {
            available[i] = (bool)jsonData[i]; 
        }
    }

    public VIME_LevelAvailable(JsonData jsonData) {
        available = new bool[NumLevels];
        FillFromJsonData(jsonData);
    }

    /// <summary>
    /// Parses the string with LitJson and then reads it like the JsonData constructor.
    /// </summary>
    public VIME_LevelAvailable(string jsonStr) {
        available = new bool[NumLevels];

        JsonData jsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}
