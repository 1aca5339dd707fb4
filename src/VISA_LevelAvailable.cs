/*
 * Tracks which of 16 levels, indexes 0 to 15, are unlocked. A new instance unlocks only level 0,
 * while the JSON constructors take all 16 values from the data.
 */
using LitJson;

public class VISA_LevelAvailable
{
    private void SetToDefault()
    {
        for (int i = 0; i < 16; i++)
        {
            available[i] = false;
        }

        available[0] = true;
    }

    private bool[] available;

    /// <summary>
    /// Has no bounds check of its own; an index outside 0 to 15 throws from the array access.
    /// </summary>
    public bool this[int diffi]
    {
        get => available[diffi];
        set => available[diffi] = value;
    }

    /// <summary>
    /// Sets all available levels to the given ones.
    /// </summary>
    /// <returns>True if any level availability has changed.</returns>
    public bool SetAllValues(VISA_LevelAvailable other)
    {
        bool hassAnyLevelChanged = false;
        for (int i = 0; i < 16; i++)
        {
            bool newLevelState = other[i];
            if (available[i] != newLevelState)
            {
                hassAnyLevelChanged = true;
                available[i] = newLevelState;
            }
        }

        return hassAnyLevelChanged;
    }

    /// <summary>
    /// Writes a plain 16-element bool array, the same shape FillFromJsonData reads back.
    /// </summary>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int i = 0; i < 16; i++)
        {
            writer.Write(available[i]);
        }
        writer.WriteArrayEnd();
    }

    public VISA_LevelAvailable()
    {
        available = new bool[16];
        SetToDefault();
    }

    /// <summary>
    /// Needs at least 16 entries, each convertible to bool; there is no default fallback here.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for (int i = 0; i < 16; i++)
        {
            available[i] = (bool) jsonData[i];
        }
    }

    public VISA_LevelAvailable(JsonData jsonData)
    {
        available = new bool[16];
        FillFromJsonData(jsonData);
    }
    
    public VISA_LevelAvailable(string jsonStr)
    {
        available = new bool[16];
        JsonData jsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}
