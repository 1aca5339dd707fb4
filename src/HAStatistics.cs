using System.Collections.Generic;

public static class HAStatistics
{
    /// <summary>
    /// The middle value; the mean of the two middle values for an even count.
    /// </summary>
    public static float Median(List<int> values)
    {
        List<int> sorted = new List<int>(values);
        sorted.Sort();
        int mid = sorted.Count / 2;
        return (sorted.Count % 2 == 1) ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2f;
    }
}
