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

    /// <summary>
    /// The hex colour of a percentile rank (a fraction): red below 0.16, orange below 0.5, else green.
    /// </summary>
    public static string GetTextColorFromPercentileRank(float rank)
    {
        return rank < 0.16f ? "C00000" : rank < 0.5f ? "E8AA28" : "008000";
    }
}
