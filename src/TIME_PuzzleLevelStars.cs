using LitJson;

/// <summary>
/// Star counts indexed [area, level]. -1 marks a locked level; level 0 of every area starts open.
/// </summary>
public class TIME_PuzzleLevelStars
{
    const int NUM_AREAS = 3;
    const int MAX_LEVELS = 10;
    private int[,] data = new int[NUM_AREAS, MAX_LEVELS];

    public int this[int diffi, int level]
    {
        get { return data[diffi, level]; }
        set
        {
            if (value < -1)
                throw new System.Exception();
            data[diffi, level] = value;
        }
    }

    /// <summary>
    /// Copies every value, capped at maxVal when maxVal is not -1; returns true if any changed.
    /// </summary>
    public bool SetAllValues(TIME_PuzzleLevelStars other, int maxVal = -1)
    {
        bool changed = false;
        for (int d = 0; d < NUM_AREAS; d++)
        {
            for (int l = 0; l < MAX_LEVELS; l++)
            {
                int value = other.data[d, l];
                if (maxVal > -1 && value > maxVal)
                    value = maxVal;
                changed |= data[d, l] != value;
                data[d, l] = value;
            }
        }
        return changed;
    }

    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int d = 0; d < NUM_AREAS; d++)
        {
            writer.WriteArrayStart();
            for (int l = 0; l < MAX_LEVELS; l++)
                writer.Write(data[d, l]);
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
    }

    public TIME_PuzzleLevelStars()
    {
        for (int d = 0; d < NUM_AREAS; d++)
            for (int l = 0; l < MAX_LEVELS; l++)
                data[d, l] = (l == 0) ? 0 : -1;
    }

    public TIME_PuzzleLevelStars(TIME_PuzzleLevelStars other)
    {
        SetAllValues(other);
    }

    /// <summary>
    /// Reads the nested arrays [area][level] that ToJson writes.
    /// </summary>
    public TIME_PuzzleLevelStars(JsonData jsonData)
    {
        for (int d = 0; d < NUM_AREAS; d++)
            for (int l = 0; l < MAX_LEVELS; l++)
                data[d, l] = (int)jsonData[d][l];
    }
}
