using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;

namespace TimeItCalendar
{
    public enum CalType { unset, monthly, weekly }

    public class CalEntry
    {
        public string entryName;
        public Color c;
        public Color fontColor;
        public DateTime startDT;
        public DateTime endDT;
    }

    /// <summary>
    /// A question with its answers; the first answer is the correct one.
    /// </summary>
    public class CalQuestion
    {
        public string q;
        public List<string> answers = new List<string>();
    }

    /// <summary>
    /// A calendar read from a text pool value in JSON:
    /// {"headline":"..", "date":"2026-12-01", "from":"08:00", "to":"18:00",
    ///  "entries":[["name","2026-12-03 10:00","2026-12-03 11:00","#RRGGBB"(,"#RRGGBB" font)],..],
    ///  "easy":[["question","correct answer","wrong answer",..],..], "hard":[..]}.
    /// "date" is a day of the month (monthly) or of the week (weekly) shown; weeks are ISO
    /// calendar weeks starting on Monday. "from"/"to" are the hours a weekly calendar shows.
    /// </summary>
    public class Calendar
    {
        public CalType calType;
        public string headline;
        public List<CalEntry> calEntries = new List<CalEntry>();
        public List<CalQuestion> calQuestions = new List<CalQuestion>();
        public List<CalQuestion> easyCalQuestions = new List<CalQuestion>();
        public List<CalQuestion> hardCalQuestions = new List<CalQuestion>();
        public DateTimeFormatInfo dateTimeFormat;
        public int cw;
        public TimeSpan minTimeEntry = new TimeSpan(8, 0, 0);
        public TimeSpan maxTimeEntry = new TimeSpan(18, 0, 0);
        DateTime date;

        public Calendar(string json, CalType aCalType, string locale)
        {
            calType = aCalType;
            dateTimeFormat = new CultureInfo(locale).DateTimeFormat;
            JsonData data = JsonMapper.ToObject(json);
            headline = (string)data["headline"];
            date = DateTime.ParseExact((string)data["date"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            cw = ISOWeek.GetWeekOfYear(date);
            if (data.Keys.Contains("from")) minTimeEntry = TimeSpan.Parse((string)data["from"], CultureInfo.InvariantCulture);
            if (data.Keys.Contains("to")) maxTimeEntry = TimeSpan.Parse((string)data["to"], CultureInfo.InvariantCulture);

            foreach (JsonData e in data["entries"])
            {
                calEntries.Add(new CalEntry
                {
                    entryName = (string)e[0],
                    startDT = DateTime.ParseExact((string)e[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    endDT = DateTime.ParseExact((string)e[2], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    c = HexColor((string)e[3]),
                    fontColor = e.Count > 4 ? HexColor((string)e[4]) : Color.black
                });
            }
            ReadQuestions(data, "easy", easyCalQuestions);
            ReadQuestions(data, "hard", hardCalQuestions);
        }

        void ReadQuestions(JsonData data, string key, List<CalQuestion> questions)
        {
            if (!data.Keys.Contains(key)) return;
            foreach (JsonData qd in data[key])
            {
                var cq = new CalQuestion { q = (string)qd[0] };
                for (int i = 1; i < qd.Count; i++)
                    cq.answers.Add((string)qd[i]);
                questions.Add(cq);
                calQuestions.Add(cq);
            }
        }

        static Color HexColor(string hex)
        {
            Color c;
            if (!ColorUtility.TryParseHtmlString(hex, out c))
                throw new FormatException("not a colour: " + hex);
            return c;
        }

        public int FirstCWofMonth { get { return ISOWeek.GetWeekOfYear(new DateTime(date.Year, date.Month, 1)); } }
        public int LastCWofMonth { get { return ISOWeek.GetWeekOfYear(new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month))); } }
        public int NumCalendarWeeks
        {
            get
            {
                // Past the ISO year's last week the numbers start again at 1.
                int weeks = LastCWofMonth - FirstCWofMonth;
                if (weeks < 0) weeks += ISOWeek.GetWeeksInYear(ISOWeek.GetYear(new DateTime(date.Year, date.Month, 1)));
                return weeks + 1;
            }
        }

        /// <summary>
        /// The Monday of calendar week cwNo in the calendar's year.
        /// </summary>
        public DateTime FirstDateOfCW(int cwNo)
        {
            // A number below the month's first week lies in the next ISO year.
            int year = ISOWeek.GetYear(new DateTime(date.Year, date.Month, 1)) + (cwNo < FirstCWofMonth ? 1 : 0);
            return ISOWeek.ToDateTime(year, cwNo, DayOfWeek.Monday);
        }

        public List<CalEntry> GetCalEntriesOfDate(DateTime day)
        {
            return calEntries.FindAll(e => e.startDT.Date == day.Date);
        }

        public string Weekday(DateTime day)
        {
            return dateTimeFormat.GetDayName(day.DayOfWeek);
        }

        /// <summary>
        /// The short weekday and the day of the month, e.g. "Thu 3".
        /// </summary>
        public string WeekdayAndShortestDate(DateTime day)
        {
            return dateTimeFormat.GetAbbreviatedDayName(day.DayOfWeek) + " " + day.Day;
        }
    }
}
