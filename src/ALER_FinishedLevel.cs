/*
 * Keeps one level number per difficulty, starting at -1 for each, copies them from another
 * instance, and writes and reads them as a flat JSON array in difficulty order.
 */
using LitJson;

/// <summary>
/// The highest finished level per difficulty; -1 means none finished yet.
/// </summary>
public class ALER_FinishedLevel
{
    int[] data = new int[ALERConst.NUM_DIFFICULTIES];

    public int this[int diffi]
    {
        get { return data[diffi]; }
        set
        {
            // Anything below -1 throws, e.g. -2; -1 itself is accepted.
            if (value < -1)
                throw new System.Exception();
            data[diffi] = value;
        }
    }

    public void SetAllValues(ALER_FinishedLevel other)
    {
        // Writes data directly, so the setter's check is not run for the copied values.
        for (int i = 0; i < ALERConst.NUM_DIFFICULTIES; i++)
            data[i] = other[i];
    }

    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int i = 0; i < ALERConst.NUM_DIFFICULTIES; i++)
            writer.Write(data[i]);
        writer.WriteArrayEnd();
    }

    public ALER_FinishedLevel()
    {
        for (int i = 0; i < ALERConst.NUM_DIFFICULTIES; i++)
            data[i] = -1;
    }

    /// <summary>
    /// Expects the array ToJson writes, reading index 0 to NUM_DIFFICULTIES - 1 as ints.
    /// </summary>
    public ALER_FinishedLevel(JsonData jsonData)
    {
        for (int i = 0; i < ALERConst.NUM_DIFFICULTIES; i++)
            data[i] = (int)jsonData[i];
    }
}
