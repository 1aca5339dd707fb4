/// <summary>
/// The values of the last TIME task, so the next task can draw different ones.
/// </summary>
public static class LastValues
{
    public static char qKind = '\0';
    public static int hour = -1;
    public static int minute = -1;
    public static int timeDiffHours = -1;
    public static int timeDiffMins = -1;
    public static int calNo = -1;
    public static int qNo = -1;
}
