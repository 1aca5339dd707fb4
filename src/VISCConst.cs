/// <summary>
/// The screenings of VISC. Their names go into URLs (api/screening/saveVISC&lt;name&gt;Result) and
/// JSON (ScreeningsToUse, RecommendedByScreening, the keys of the sessions overview); their values
/// into the param's ScreeningsToUse, e.g. "0;1;4". HA_VISC_Param reads that string by substring
/// matching, so there are at most 10 of them (values 0 to 9).
/// </summary>
public static class VISCConst
{
    /// <summary>
    /// WordPairs1 and WordPairs2 (learning and recall of one list, sharing one repetition count)
    /// are the names the first commit uses; the others are this build's. unused stands for a
    /// name the client does not know and is no screening.
    /// </summary>
    public enum VISCScreenings
    {
        WordPairs1,
        VisualSearch,
        ReactionTime,
        DividedAttention,
        Planning,
        WordPairs2,
        TimeOrientation,
        VisualField,
        Neglect,
        unused
    }

    /// <summary>
    /// The screenings are the values 0 to NUM_SCREENINGS-1, matching HA_VISC_Param's defaults
    /// "0;1;2;3;4;5;6;7;8".
    /// </summary>
    public const int NUM_SCREENINGS = (int)VISCScreenings.unused;
}
