/// <summary>
/// TIME has three areas (the difficulties), each with its own levels. A session level counts the
/// levels of all areas in a row: anticipation 0-3, clock 4-13, calendar 14-17.
/// </summary>
public static class TIMEConst
{
    public enum TIME_AREAS { AnticipationArea, ClockArea, CalendarArea }

    public enum TIME_ANTICIPATION_AREA_LEVELS { AnticipationVisible, AnticipationVisibleTenth, AnticipationHidden, AnticipationHiddenTenth }
    public enum TIME_CLOCK_AREA_LEVELS { ClockVerbalForms, ClockForms, ClockOpposite, ClockTimeDifference, ClockEvents, ClockTimeShift, ClockSetAnalog, ClockSetDigital, ClockSetRange, ClockSetTimeShift }
    public enum TIME_CALENDAR_AREA_LEVELS { CalendarMonthEasy, CalendarMonthHard, CalendarWeekEasy, CalendarWeekHard }

    public static readonly int[] NUM_LEVELS = { 4, 10, 4 };
    public const int NUM_RESULT_LEVELS = 18;

    public const int MIN_STARS_PER_LEVEL = 5;
    public const int MAX_STARS_PER_LEVEL = 30;

    public static readonly string[] ANTICIPATION_SPRITE_NAME_SUFFIX = { "Anticipation0", "Anticipation1", "Anticipation2", "Anticipation3" };
    public static readonly string[] CLOCK_SPRITE_NAME_SUFFIX = { "Clock0", "Clock1", "Clock2", "Clock3", "Clock4", "Clock5", "Clock6", "Clock7", "Clock8", "Clock9" };
    public static readonly string[] CALENDAR_SPRITE_NAME_SUFFIX = { "Calendar0", "Calendar1", "Calendar2", "Calendar3" };

    /// <summary>
    /// Splits a session level into area and level, e.g. 5 gives area 1 (clock), level 1.
    /// </summary>
    public static void CalculateDiffucultyAndLevel(int sessionLevel, out int difficulty, out int level)
    {
        difficulty = 0;
        level = sessionLevel;
        while (difficulty < NUM_LEVELS.Length - 1 && level >= NUM_LEVELS[difficulty])
        {
            level -= NUM_LEVELS[difficulty];
            difficulty++;
        }
    }

    public static int SessionLevel(int difficulty, int level)
    {
        for (int d = 0; d < difficulty; d++)
            level += NUM_LEVELS[d];
        return level;
    }

    /// <summary>
    /// The text marker of a session level is the name of its level in its area.
    /// </summary>
    public static string LevelMarkerName(int sessionLevel)
    {
        CalculateDiffucultyAndLevel(sessionLevel, out int difficulty, out int level);
        switch ((TIME_AREAS)difficulty)
        {
            case TIME_AREAS.AnticipationArea: return ((TIME_ANTICIPATION_AREA_LEVELS)level).ToString();
            case TIME_AREAS.ClockArea: return ((TIME_CLOCK_AREA_LEVELS)level).ToString();
            default: return ((TIME_CALENDAR_AREA_LEVELS)level).ToString();
        }
    }
}
