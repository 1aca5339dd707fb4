/*
 * Describes one allowed time for a VIPL task, parsed from a kind letter followed by a 14-character
 * X/O string with one character per hour slot. AnalyzeString sets the kind and the slot string at
 * construction. TaskTime builds the display text lazily from those slots and localized format
 * strings, unless a caller has already set a text. TimeSlots turns the string into slot codes that
 * VIPL_Tasks matches against a plan.
 */
using System.Xml.Schema;
using System.Collections.Generic;
using UnityEngine;

public class VIPL_TaskTime
{
    public VIPLConst.TimeKind timekind; // daytime, notdaytime, range, connected
    public string timeOX;
    private int iTimeOX;

    /// <summary>
    /// Slot codes shared with VIPL_Tasks. Plan lists hold EMPTY_SLOT, BLOCKED_SLOT or a task
    /// number; task numbers start at 0, so they never equal these codes.
    /// </summary>
    public const int EMPTY_SLOT = -1;
    public const int BLOCKED_SLOT = -2;

    private string taskTime;
    /// <summary>
    /// Looks up the localized text for a key through the TextParser singleton.
    /// </summary>
    private string GetValue(string marker)
    {
        return TextParser.Instance.GetValue(marker, -1);
    }
    public string TaskTime 
    { 
        get 
        { 
            // Computed once and cached. A text set through the setter, as VIPL_Task does for
            // Connected times, is returned unchanged.
            if (taskTime == null)
            {
                switch (timekind)
                {
                    case VIPLConst.TimeKind.Connected:
                        taskTime = "connected";
                        break;
                    case VIPLConst.TimeKind.Daytime:
                        // The first X among positions 2, 5, 8 and 13, checked in that order, picks
                        // the text; if none of them is X the string is rejected.
                        if (timeOX[2] == 'X')
                            taskTime = GetValue("BeforeNoon"); // "a.mittag";
                        else if (timeOX[5] == 'X')
                            taskTime = GetValue("Noon"); // "mittag";
                        else if (timeOX[8] == 'X')
                            taskTime = GetValue("Afternoon"); // "nachmittag";
                        else if (timeOX[13] == 'X')
                            taskTime = GetValue("Evening"); // "abend";
                        else
                            throw new System.ArgumentOutOfRangeException("VIPL_TaskTime: OX for daytime set incorrect");
                        break;
                    case VIPLConst.TimeKind.NotDaytime:
                        // Uses the same four positions but picks the first one holding O.
                        if (timeOX[2] == 'O')
                            taskTime = GetValue("NotBeforeNoon"); // "nicht a.mittag";
                        else if (timeOX[5] == 'O')
                            taskTime = GetValue("NotNoon"); // "nicht mittag";
                        else if (timeOX[8] == 'O')
                            taskTime = GetValue("NotAfternoon"); // "nicht nachmittag";
                        else if (timeOX[13] == 'O')
                            taskTime = GetValue("NotEvening"); // "nicht abend";
                        else
                            throw new System.ArgumentOutOfRangeException("VIPL_TaskTime: OX for not daytime set incorrect");
                        break;
                    case VIPLConst.TimeKind.Range:
                        {
                            // Finds the first run of X, with slot i standing for hour i + 8; the
                            // scan stops at the first O after an X. For "OOXXXOOOOOOOOO",
                            // firstOHour is 10, lastOHour 12 and num 3.
                            int firstOHour = 0;
                            int lastOHour = 0;
                            for (int i = 0; i < 14; i++)
                            {
                                if (timeOX[i] == 'X')
                                {
                                    if (firstOHour == 0)
                                        firstOHour = i + 8;
                                    lastOHour = i + 8;
                                }
                                else
                                {
                                    if (lastOHour > 0)
                                        break;
                                }
                            }
                            if (firstOHour == 0)
                                throw new System.ArgumentOutOfRangeException("VIPL_TaskTime: no X found in OOOO...");
                            int num = lastOHour - firstOHour + 1;

                            // These values are only formatted as times. earlyTime is the last X
                            // hour and beforeTime is one hour before the first; afterTime is num
                            // hours before the last, which always equals beforeTime.
                            System.DateTime earlyTime = new System.DateTime(1962, 6, 16, lastOHour, 0, 0);
                            System.DateTime beforeTime = new System.DateTime(1962, 6, 16, firstOHour - 1, 0, 0);
                            System.DateTime afterTime = new System.DateTime(1962, 6, 16, lastOHour - num, 0, 0);

                            // Runs that start at slot 0 with fewer than 4 slots use the
                            // until-text, and runs that end at slot 13 with fewer than 4 slots use
                            // the from-text. Single slots use the at-text and all others the
                            // from-to text. The example above gives FromToOClock with 9 and 12; an
                            // X only at slot 5 gives AtOClock with 12.
                            if (firstOHour == 8 && num < 4)
                                taskTime = string.Format(GetValue("BeforeOClock"), RemoveLeading0(earlyTime)); //"bis {0} Uhr";
                            else if (lastOHour == 21 && num < 4)
                                taskTime = string.Format(GetValue("AfterOClock"), RemoveLeading0(afterTime)); // "ab {0} Uhr";
                            else if (num == 1)
                                taskTime = string.Format(GetValue("AtOClock"), RemoveLeading0(beforeTime)); // "um {0} Uhr";
                            else
                                taskTime = string.Format(GetValue("FromToOClock"), RemoveLeading0(beforeTime), RemoveLeading0(earlyTime)); // "von {0} bis {1} Uhr";
                            break;
                        }
                }
            }
            return taskTime;
        }
        set 
        {
            taskTime = value;
        }
    }

    private string shortTimePattern;
    private System.Globalization.CultureInfo patientCulture; 
    private string RemoveLeading0(System.DateTime aDT) // remove the leading 0, 09:00 -> 9:00
    {
        // Only the first character is checked, and at most one '0' is removed.
        string retValue = aDT.ToString(shortTimePattern, patientCulture);
        if (retValue[0] == '0')
            retValue = retValue.Remove(0, 1);
        return retValue;
    }

    public VIPL_TaskTime(string s, string aShortTimePattern, System.Globalization.CultureInfo aPatientCulture)
    {
        shortTimePattern = aShortTimePattern;
        patientCulture = aPatientCulture;

        AnalyzeString(s);
    }

    /// <summary>
    /// The first character picks the kind. '-' means Connected, with all 14 slots X and the text
    /// preset to "connected". 'd', 'D' and 'r' mean Daytime, NotDaytime and Range, with the
    /// remaining characters as slots. Any other character, or a slot string that is not exactly 14
    /// long, throws.
    /// </summary>
    private void AnalyzeString(string s)
    {
        // u.u.u.d, u.u.u.D, --------------
        if (string.IsNullOrEmpty(s))
            throw new System.ArgumentNullException("VIPL_TaskTime created with empty string");

        switch (s[0])
        {
            case '-':
                timekind = VIPLConst.TimeKind.Connected;
                timeOX = "XXXXXXXXXXXXXX";
                taskTime = "connected";
                break;
            case 'd':
                timekind = VIPLConst.TimeKind.Daytime;
                timeOX = s.Remove(0, 1);
                break;
            case 'D':
                timekind = VIPLConst.TimeKind.NotDaytime;
                timeOX = s.Remove(0, 1);
                break;
            case 'r':
                timekind = VIPLConst.TimeKind.Range;
                timeOX = s.Remove(0, 1);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("VIPL_TaskTime created with wrong timekind");
        }
        if (timeOX.Length != 14)
            throw new System.ArgumentOutOfRangeException("VIPL_TaskTime created with wrong hours count");
        iTimeOX = Timeslots2Int(timeOX);
    }

    /// <summary>
    /// Packs the 14 slots into an int, with slot 0 as bit 13 and slot 13 as bit 0, shifting after
    /// every slot but the last. "XOOOOOOOOOOOOX" gives 8192 + 1 = 8193.
    /// </summary>
    static public int Timeslots2Int(string timeSlots)
    {
        if (timeSlots == null || timeSlots.Length != 14)
            throw new System.ArgumentException("Timeslots2Int with wrong string parameter");
        int retValue = 0;
        for (int i = 0; i < timeSlots.Length; i++)
        {
            if (timeSlots[i] == 'X')
                retValue |= 1;
            if (i < 13)
                retValue <<= 1;
        }
        return retValue;
    }

    /// <summary>
    /// Same packing for a plan list: any slot that is not EMPTY_SLOT counts as set, whether blocked
    /// or holding a task number.
    /// </summary>
    static public int Timeslots2Int(List<int> timeSlots)
    {
        if (timeSlots == null || timeSlots.Count != 14)
            throw new System.ArgumentException("Timeslots2Int with wrong List<int> parameter");
        int retValue = 0;
        for (int i = 0; i < timeSlots.Count; i++)
        {
            if (timeSlots[i] != EMPTY_SLOT)
                retValue |= 1;
            if (i < 13)
                retValue <<= 1;
        }
        return retValue;
    }

    /// <summary>
    /// O becomes EMPTY_SLOT and every other character BLOCKED_SLOT, so here BLOCKED_SLOT marks an
    /// hour this time allows. FindTaskForEmptySlot reads those entries as placement candidates.
    /// Each read builds a new list.
    /// </summary>
    public List<int> TimeSlots
    {
        get
        {
            List<int> retValue = new List<int>();
            for (int i = 0; i < timeOX.Length; i++)
            {
                if (timeOX[i] == 'O')
                    retValue.Add(EMPTY_SLOT);
                else
                    retValue.Add(BLOCKED_SLOT);
            }
            return retValue;
        }
    }
} // class VIPL_TaskTime
