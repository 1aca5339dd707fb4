using System;
using System.Globalization;

/// <summary>
/// A clock time on a fixed day (1 Jan 2000, as AnalogClockScript.dateTime), so two times compare
/// with ==. Adding past midnight moves to the next day.
/// </summary>
public class HourMinute
{
    readonly DateTimeFormatInfo dtfi;

    public DateTime dateTime { get; private set; }
    public int Hour { get { return dateTime.Hour; } }
    public int Minute { get { return dateTime.Minute; } }

    public HourMinute(DateTimeFormatInfo aDtfi) : this(aDtfi, 0, 0)
    {
    }

    public HourMinute(DateTimeFormatInfo aDtfi, int hour, int minute)
    {
        dtfi = aDtfi;
        dateTime = new DateTime(2000, 1, 1).AddHours(hour).AddMinutes(minute);
    }

    /// <summary>
    /// Reads a time such as "20:15" in the culture's forms; throws if it is no time.
    /// </summary>
    public HourMinute(DateTimeFormatInfo aDtfi, string sTime)
    {
        dtfi = aDtfi;
        dateTime = new DateTime(2000, 1, 1).Add(DateTime.Parse(sTime, aDtfi).TimeOfDay);
    }

    public HourMinute(HourMinute other, int addHours, int addMinutes)
    {
        dtfi = other.dtfi;
        dateTime = other.dateTime.AddHours(addHours).AddMinutes(addMinutes);
    }

    public void AddHours(int hours) { dateTime = dateTime.AddHours(hours); }
    public void AddMinutes(int minutes) { dateTime = dateTime.AddMinutes(minutes); }

    /// <summary>
    /// Equal on the clock face: the same minute and the same hour of a 12-hour clock.
    /// </summary>
    public bool isEqualTo(HourMinute other)
    {
        return Hour % 12 == other.Hour % 12 && Minute == other.Minute;
    }

    /// <summary>
    /// The digital form of the culture, e.g. "20:15" or "8:15 PM".
    /// </summary>
    public string sHourMinute { get { return dateTime.ToString(dtfi.ShortTimePattern, dtfi); } }

    /// <summary>
    /// The time as read from an analog clock, "8:15", or in words from the text pool markers
    /// VerbalTimeFull/QuarterPast/Half/QuarterTo/Past/To, with {0} the hour, {1} the minutes,
    /// {2} the next hour and {3} the minutes to the next hour.
    /// </summary>
    public string sHourMinuteText(TextParser tp, bool withVerbalTimeForms)
    {
        int hour12 = (Hour % 12 == 0) ? 12 : Hour % 12;
        if (!withVerbalTimeForms)
            return string.Format("{0}:{1:D2}", hour12, Minute);

        int nextHour12 = hour12 % 12 + 1;
        string marker;
        if (Minute == 0) marker = "VerbalTimeFull";
        else if (Minute == 15) marker = "VerbalTimeQuarterPast";
        else if (Minute == 30) marker = "VerbalTimeHalf";
        else if (Minute == 45) marker = "VerbalTimeQuarterTo";
        else if (Minute < 30) marker = "VerbalTimePast";
        else marker = "VerbalTimeTo";
        return string.Format(tp.GetValue(marker), hour12, Minute, nextHour12, 60 - Minute);
    }
}
