/*
 * Tracks which of the 14 levels a patient has unlocked, one bool per level, with only level 0
 * unlocked by default. It is written into result JSON as a plain array and can be rebuilt from
 * such an array or from its string form.
 */
using LitJson;

public class VIAT_LevelAvailable
{
    private bool[] available;

    private void SetToDefault()
    {
        for (int i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++)
        {
            available[i] = false;
        }
        available[0] = true;
    }

    public bool this[int diffi]
    {
        get
        {
            // No range check of its own: an index outside 0 to 13 throws from the array.
            return available[diffi];
        }
        set
        {
            this.available[diffi] = value;
        }
    }

    /// <summary>
    /// Copies every entry from the other object and reports whether at least one of them differed.
    /// </summary>
    public bool SetAllValues(VIAT_LevelAvailable other)
    {
        bool changed = false;
        for(var i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++)
        {
            var val = other[i];
            if(val != available[i])
            {
                changed = true;
                available[i] = val;
            }
        }
        return changed;
    }

    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++)
        {
            writer.Write(available[i]);
        }
        writer.WriteArrayEnd();
    }

    public VIAT_LevelAvailable()
    {
        this.available = new bool[VIATConst.NUM_RESULT_LEVELS];
        SetToDefault();
    }

    private void FillFromJsonData(JsonData jsonData)
    {
        // The JSON must hold at least 14 entries. No default is applied first, because every slot
        // is overwritten.
        for (int i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++)
        {
            available[i] = (bool)jsonData[i];
        }
    }

    public VIAT_LevelAvailable(JsonData jsonData)
    {
        this.available = new bool[VIATConst.NUM_RESULT_LEVELS];
        FillFromJsonData(jsonData);
    }

    public VIAT_LevelAvailable(string jsonStr)
    {
        this.available = new bool[VIATConst.NUM_RESULT_LEVELS];
        JsonData parsedJsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(parsedJsonData);
    }
}
