/*
 * Builds one training task for a TIME area and level from a text pool: the question and
 * instruction text, the clock times to show, the answer texts, and flags telling the level screen
 * how to present the task. The constructor picks texts by area and level, draws random times and
 * offsets, and avoids repeating the previous values through the shared LastValues store. Event
 * lines come from a static cache from which each used line is removed, so events do not repeat
 * until the pool runs out. For every area except anticipation, the answers are shuffled at the
 * end, and correctAnswerIndex marks where the first-built answer ended up.
 */
using System.Collections.Generic;
using UnityEngine;
using static TIMEConst;
using TimeItCalendar;
using HAExtensionMethods;


// struct to transfer some answer data, used in LevelScreen

public class TIME_QandA
{
    /// <summary>
    /// Two-digit level number used to build text pool keys; level 3 gives "03", so keys such as
    /// Question03.
    /// </summary>
    string sTaskNo = "00";
    System.Globalization.DateTimeFormatInfo dateTimeFormat;
    public string instruction;
    public string question;
    /// <summary>
    /// Time the task is about; most clock levels replace it with a new value, and hourMinuteEnd is
    /// set only by level 8.
    /// </summary>
    public HourMinute hourMinute;
    public HourMinute hourMinuteEnd;
    public List<string> answers;
    /// <summary>
    /// Stays -1 for the anticipation area, which skips the shuffle at the end.
    /// </summary>
    public int correctAnswerIndex = -1;
    public bool showAmPm;
    /// <summary>
    /// Set only by levels 5 and 9, to the city whose time the clock shows.
    /// </summary>
    public string cityOnClock;
    public Calendar currentCal = null;

    public bool antizipationShowTenth;
    public bool antizipationHideCountdown;
    /// <summary>
    /// True for levels 6 to 9, where a time is edited instead of chosen; answers then holds the
    /// single expected value.
    /// </summary>
    public bool isTimeEditTask;
    public bool withAnswerButtons;
    public bool speakEveryQuestion;

    /// <summary>
    /// Static, so the cache survives between tasks; it is refilled when the marker name or locale
    /// changes or when all lines are used up. Question01, Question04 and Events08 share it, so
    /// switching between those levels reloads it.
    /// </summary>
    static string eventCacheName;
    static string eventCacheLocale;
    static List<string> eventCache;

    /// <summary>
    /// All the work happens here; each call consumes random values and updates LastValues and the
    /// event cache, so consecutive tasks differ in every value that is redrawn.
    /// </summary>
    public TIME_QandA(System.Globalization.DateTimeFormatInfo aDateTimeFormat, TIME_AREAS aArea, int aLevel, TextParser tpInstance, bool withVerbalTimeForms)
    {
        dateTimeFormat = aDateTimeFormat;
        // Both times get a default instance, so they are non-null even in areas that never set
        // them.
        hourMinute = new HourMinute(dateTimeFormat);
        hourMinuteEnd = new HourMinute(dateTimeFormat);
        string sI = "Instruction";
        string sQ = "Question";
        sTaskNo = aLevel.ToString("D2"); // to be used elsewhere
        string s = sTaskNo;
        string snI = sI + s;
        // The instruction is set only when its marker exists; the anticipation area overwrites it
        // anyway.
        if (tpInstance.MarkerExists(snI))
        {
            instruction = tpInstance.GetValue(sI + s);
        }
        answers = new List<string>();
        List<int> answerIndexes = new List<int>();
        switch (aArea)
        {
            case TIME_AREAS.AnticipationArea:
                string secondPart = "Anticipation";
                // Even levels use text 00 and odd levels text 01; from level 2 on, text 02 follows
                // after a blank line. Level 3 thus gets 01 plus 02, shows tenths and hides the
                // countdown.
                if ((aLevel % 2) == 0) // Line steht, aber Uhr läuft nicht weiter
                {
                    question = tpInstance.GetValue(secondPart + "00");
                }
                else
                {
                    question = tpInstance.GetValue(secondPart + "01");
                }
                if (aLevel > 1)
                {
                    question = question + "\n\n" + tpInstance.GetValue(secondPart + "02");
                }
                instruction = tpInstance.GetValue(secondPart + "03");
                antizipationShowTenth = (aLevel == 1) || (aLevel == 3);
                antizipationHideCountdown = (aLevel > 1);
                break;
            case TIME_AREAS.ClockArea:
                // Levels 0, 6, 7 and 8 are not spoken on every question; all other clock levels
                // are.
                speakEveryQuestion = !((aLevel == 0) || (aLevel == 6) || (aLevel == 7) || (aLevel == 8));
                switch (aLevel)
                {
                    // Cases 0, 2 and 3 share this block; only levels 2 and 3 draw a question kind
                    // and shift the time.
                    case 0:  // Formen Verbal

                    case 2:  // Gegenüber

                    case 3:  // Zeitdifferenz
                        {
                            int hour, minute;
                            withAnswerButtons = true;
                            showAmPm = false;
                            bool mixDiff = (aLevel == 2) || (aLevel == 3);
                            char c = '\0';
                            if (mixDiff)  // Zeitdifferenzfragen
                            {
                                // Range with int bounds excludes the upper bound, so level 2 draws
                                // 'a' to 'd' and level 3 only 'a' or 'b'; since the kind must
                                // differ from the last one, level 3 alternates strictly.
                                do
                                {
                                    if (aLevel == 2)
                                        c = (char)UnityEngine.Random.Range('a', 'e'); // a=vorher,b=nachher,c=kürzer,d=länger
                                    else
                                        c = (char)UnityEngine.Random.Range('a', 'c'); // a=vorher,b=nachher
                                } while (LastValues.qKind == c);

                                LastValues.qKind = c;
                            }
                            else
                            {
                                c = '\0';
                                // Level 0 uses the plain Question00 text.
                                question = tpInstance.GetValue(sQ + s);
                            }

                            // neuen Wert würfeln, bis alle Werte anders sind:
                            hour = UnityEngine.Random.Range(0, 12) + 1;
                            // Hours run 1 to 12 and minutes 0 to 55 in steps of 5; each is redrawn
                            // until it differs from the previous task's value.
                            while (LastValues.hour == hour)
                                hour = UnityEngine.Random.Range(0, 12) + 1;

                            minute = UnityEngine.Random.Range(0, 12) * 5;
                            while (LastValues.minute == minute)
                                minute = UnityEngine.Random.Range(0, 12) * 5;

                            LastValues.hour = hour;
                            LastValues.minute = minute;
                            hourMinute = new HourMinute(dateTimeFormat, hour, minute);
                            // The correct answer is the text of this unshifted time and keeps
                            // index 0; the shifts below change only hourMinute.
                            answers.Add(hourMinute.sHourMinuteText(tpInstance, withVerbalTimeForms));
                            answerIndexes.Add(0);

                            // Timedifferences
                            int timeDiffH, timeDiffM;
                            // Offsets are 1 to 3 hours and 5 to 30 minutes in steps of 5, each
                            // differing from the previous task's offset.
                            timeDiffH = UnityEngine.Random.Range(1, 4);

                            // neuen Wert würfeln, bis er anders ist:
                            while (LastValues.timeDiffHours == timeDiffH)
                                timeDiffH = UnityEngine.Random.Range(1, 4);

                            timeDiffM = UnityEngine.Random.Range(1, 7) * 5;

                            // neuen Wert würfeln, bis er anders ist:
                            while (LastValues.timeDiffMins == timeDiffM)
                                timeDiffM = UnityEngine.Random.Range(1, 7) * 5;

                            LastValues.timeDiffHours = timeDiffH;
                            LastValues.timeDiffMins = timeDiffM;

                            if (mixDiff)
                            {
                                // Kind a adds the offset to the clock and kind b subtracts it; c
                                // adds and d subtracts minutes only. Level 2 drops the minutes for
                                // a and b. Example: level 3, kind a, 4:15 with 2 h 10 min sets the
                                // clock to 6:25 while the answer stays 4:15.
                                switch (c)
                                {
                                    case 'a':  // vorher
                                                {
                                            if (aLevel == 2)
                                                timeDiffM = 0;
                                            hourMinute.AddHours(timeDiffH);
                                            hourMinute.AddMinutes(timeDiffM);
                                            break;
                                        }
                                    case 'b':  // nachher
                                                {
                                            if (aLevel == 2)
                                                timeDiffM = 0;
                                            hourMinute.AddHours(-timeDiffH);
                                            hourMinute.AddMinutes(-timeDiffM);
                                            break;
                                        }
                                    case 'c':  // kürzer
                                                {
                                            timeDiffH = 0;
                                            hourMinute.AddMinutes(timeDiffM);
                                            break;
                                        }
                                    default:   // länger
                                            {
                                            timeDiffH = 0;
                                            hourMinute.AddMinutes(-timeDiffM);
                                            break;
                                        }
                                }

                                // The key is Question plus the number plus the kind, e.g.
                                // Question02b, with One appended for a one-hour offset; the text
                                // receives the hours as {0} and the minutes as {1}. For c and d
                                // the hours are 0, so One is never added.
                                string sqn = sQ + s + c;  // e.g. Question03a
                                if (timeDiffH == 1)
                                    sqn += "One";
                                question = string.Format(tpInstance.GetValue(sqn), timeDiffH, timeDiffM);
                            }

                            // set opposite 20 min fraction
                            int swappedHour = hourMinute.Minute / 5;
                            // Swaps the roles of the hands: the minute position becomes the hour
                            // and the hour position the minutes. Example: 4:15 gives hour 15/5 = 3
                            // and minutes 4*5 + round(1.25) = 21, so 3:21; a minute of 0 gives
                            // hour 12.
                            if (swappedHour == 0)
                                swappedHour += 12;
                            int swappedMinute = hourMinute.Hour * 5 + Mathf.RoundToInt(hourMinute.Minute / 12.0f);
                            if (swappedMinute >= 60)
                                swappedMinute -= 60;

                            var hourMinuteOp = new HourMinute(dateTimeFormat, swappedHour, swappedMinute);
                            // If the swap lands on the same time, 5 minutes are added so this
                            // wrong answer differs from the correct one.
                            if (hourMinuteOp.isEqualTo(hourMinute))
                                hourMinuteOp.AddMinutes(5);


                            answers.Add(hourMinuteOp.sHourMinuteText(tpInstance, withVerbalTimeForms));
                            answerIndexes.Add(1);

                            // Two more wrong answers, indexes 2 and 3, come from random offsets of
                            // 30 to 175 minutes in steps of 5, split into hours and minutes (95
                            // gives 1 h 35); an offset equal to the task's own offset is skipped
                            // and drawn again.
                            int aI = 2;
                            while (aI < 4)
                            {
                                int randomMin = UnityEngine.Random.Range(6, 36) * 5; // 30 ... 175
                                int randomHour = (int)(randomMin / 60);
                                randomMin = randomMin % 60;

                                if ((timeDiffH == randomHour) && (timeDiffM == randomMin))
                                    continue;

                                // Built from hourMinute, which for levels 2 and 3 is already
                                // shifted.
                                var hourMinuteWrong = new HourMinute(hourMinute, randomHour, randomMin);
                                answers.Add(hourMinuteWrong.sHourMinuteText(tpInstance, withVerbalTimeForms));
                                answerIndexes.Add(aI);
                                aI++;
                            }
                            break;
                        }
                    case 1:   // Formen

                    case 4:   // Events
                        {
                            withAnswerButtons = true;
                            showAmPm = true; // today or tomorrow is as answer
                            string sn = sQ + s;
                            // Reloads the lines when the key or locale differs or the cache is
                            // empty, then removes the chosen line so it is not picked again until
                            // the next refill.
                            if(eventCacheName != sn || eventCacheLocale != tpInstance.SceneTextPoolLocale || eventCache == null || eventCache.Count == 0)
                            {
                                eventCacheName = sn;
                                eventCacheLocale = tpInstance.SceneTextPoolLocale;
                                eventCache = new List<string>(tpInstance.GetValues(eventCacheName));
                            }
                            int selectIndex = 0;
                            selectIndex = UnityEngine.Random.Range(0, eventCache.Count);
                            string sLines = eventCache[selectIndex];
                            eventCache.RemoveAt(selectIndex);

                            // Each line reads question; time; correct answer; further answers.
                            // Example: "Q; 7:30; A; B" gives question Q, time 7:30, and answers A
                            // (index 0, correct) and B. Fewer than 4 parts, or any empty part,
                            // throws.
                            List<string> answerParts = new List<string>(sLines.Split(';'));
                            if (answerParts == null || answerParts.Count < 4)
                                throw new System.Exception("Question line must have at least 4 ;-divided elements: Question" + s);
                            else
                            {
                                for(int i = 0; i < answerParts.Count; i++)
                                {
                                    answerParts[i] = answerParts[i].Trim();
                                    if(string.IsNullOrEmpty(answerParts[i]))
                                        throw new System.Exception(string.Format("Question line Question{0}, element {1} is empty.", s, i));
                                }
                            }

                            question = answerParts[0];
                            hourMinute = new HourMinute(dateTimeFormat, answerParts[1]);
                            for (int i = 2; i < answerParts.Count; i++)
                            {
                                answers.Add(answerParts[i]);
                                answerIndexes.Add(i - 2);
                            }
                            break;
                        }
                    // Levels 5 and 9 draw an hour offset of 1 to 3 that differs from the last one;
                    // the key is Q plus the number plus OneHour or Hours, and Earlier or Later is
                    // appended below.
                    case 5: // Zeitverschiebung
                    case 9: // Zeitverschiebung ohne multiple Choice
                        {
                            showAmPm = true; // today or tomorrow is asked in question
                            int timeDiffH = UnityEngine.Random.Range(1, 4);

                            // neuen Wert würfeln, bis er anders ist:
                            while (LastValues.timeDiffHours == timeDiffH)
                                timeDiffH = UnityEngine.Random.Range(1, 4);

                            LastValues.timeDiffHours = timeDiffH;

                            if (timeDiffH == 1)
                                question = "Q" + sTaskNo + "OneHour";
                            else
                                question = "Q" + sTaskNo + "Hours";

                            // The city line for that offset throws unless it has at least 8
                            // entries with no empty one; the first city comes from positions 0 to
                            // 3 and the second from 4 to 7.
                            string cityLine = tpInstance.GetValue("Q05TimeShift" + timeDiffH.ToString());
                            List<string> cities = new List<string>(cityLine.Split(';'));

                            bool aNullCity = false;
                            for (int i = 0; i < cities.Count; i++)
                            {
                                cities[i] = cities[i].Trim();
                                aNullCity = string.IsNullOrEmpty(cities[i]);
                                if (aNullCity)
                                    break;
                            }
                            if (aNullCity || cities.Count < 8)
                                throw new System.Exception(cityLine + " doesn't have 8 city names");

                            string sCity1 = cities[UnityEngine.Random.Range(0, 4)];
                            string sCity2 = cities[UnityEngine.Random.Range(4, 8)];

                            // Two coin flips pick the text variant and which city's time the clock
                            // shows.
                            bool westMode = UnityEngine.Random.Range(0, 2) == 0;
                            bool city1OnClock = UnityEngine.Random.Range(0, 2) == 0;
                            string cityOppOnClock;
                            if (city1OnClock)
                            {
                                cityOnClock = sCity1;
                                cityOppOnClock = sCity2;
                            }
                            else
                            {
                                cityOnClock = sCity2;
                                cityOppOnClock = sCity1;
                            }

                            int hour, minute;

                            // neuen Wert würfeln, bis alle Werte anders sind:
                            hour = UnityEngine.Random.Range(0, 12);
                            // Here hours run 0 to 11, unlike levels 0 to 3.
                            while (LastValues.hour == hour)
                                hour = UnityEngine.Random.Range(0, 12);

                            minute = UnityEngine.Random.Range(0, 12) * 5;
                            while (LastValues.minute == minute)
                                minute = UnityEngine.Random.Range(0, 12) * 5;

                            LastValues.hour = hour;
                            LastValues.minute = minute;
                            hourMinute = new HourMinute(dateTimeFormat, hour, minute);
                            
                            // Earlier names city 1 first and Later names city 2 first; the time
                            // given for the other city is the clock time plus the offset when city
                            // 1 is on the clock, and minus it otherwise.
                            if (westMode)
                            {
                                question += "Earlier";
                                question = string.Format(
                                    tpInstance.GetValue(question), 
                                    sCity1, 
                                    sCity2, 
                                    timeDiffH, 
                                    cityOppOnClock, 
                                    new HourMinute(hourMinute, city1OnClock ? +timeDiffH : -timeDiffH, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                            }
                            else
                            {
                                question += "Later";
                                question = string.Format(
                                    tpInstance.GetValue(question), 
                                    sCity2, 
                                    sCity1, 
                                    timeDiffH, 
                                    cityOppOnClock, 
                                    new HourMinute(hourMinute, city1OnClock ? +timeDiffH : -timeDiffH, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                            }

                            // Level 5 offers four choices: index 0 is offset the same way as the
                            // time in the question, index 1 the other way, and indexes 2 and 3 use
                            // a second offset of 1 to 3 hours that differs from the first.
                            if (aLevel == 5)
                            {
                                withAnswerButtons = true;
                                if (city1OnClock)
                                {
                                    answers.Add(new HourMinute(hourMinute, +timeDiffH, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                                    answers.Add(new HourMinute(hourMinute, -timeDiffH, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                                }
                                else
                                {
                                    answers.Add(new HourMinute(hourMinute, -timeDiffH, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                                    answers.Add(new HourMinute(hourMinute, +timeDiffH, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                                }

                                int aTimeDiff2;
                                do
                                {
                                    aTimeDiff2 = UnityEngine.Random.Range(1, 4);
                                } while (aTimeDiff2 == timeDiffH);
                                answers.Add(new HourMinute(hourMinute, -aTimeDiff2, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                                answers.Add(new HourMinute(hourMinute, +aTimeDiff2, 0).sHourMinuteText(tpInstance, withVerbalTimeForms));
                            }
                            else
                            {
                                // Level 9 has no buttons: the built text moves into answers, and
                                // the question asks for the time of the city on the clock.
                                isTimeEditTask = true;
                                answers.Add(question);
                                question = string.Format(tpInstance.GetValue("Q09Task"), cityOnClock);
                            }

                            // The first-built answer gets index 0, the one marked correct after
                            // shuffling.
                            for (int i = 0; i < answers.Count; i++)
                                answerIndexes.Add(i);

                            break;
                        }
                    // Levels 6 and 7 are edit tasks with any minute from 0 to 59; hours run 0 to
                    // 11 for level 6 and 0 to 23 for level 7.
                    case 6:  // Clockformen analog
                    case 7:  // Clockformen digital
                        {
                            isTimeEditTask = true;
                            question = tpInstance.GetValue(sQ + s);

                            int hour, minute;

                            // neuen Wert würfeln, bis alle Werte anders sind:
                            hour = UnityEngine.Random.Range(0, (aLevel == 6) ? 12 : 24);
                            while (LastValues.hour == hour)
                                hour = UnityEngine.Random.Range(0, (aLevel == 6) ? 12 : 24);

                            minute = UnityEngine.Random.Range(0, 60);
                            while (LastValues.minute == minute)
                                minute = UnityEngine.Random.Range(0, 60);

                            LastValues.hour = hour;
                            LastValues.minute = minute;
                            hourMinute = new HourMinute(dateTimeFormat, hour, minute);

                            // Level 6 expects the worded time without AM/PM; level 7 expects the
                            // digital form with it.
                            if (aLevel == 6)  // analog, word
                            {
                                answers.Add(hourMinute.sHourMinuteText(tpInstance, withVerbalTimeForms));
                                showAmPm = false;
                            }
                            else  // digital
                            {
                                answers.Add(hourMinute.sHourMinute);
                                showAmPm = true;
                            }
                            answerIndexes.Add(0);
                            break;
                        }
                    // Level 8 lines need exactly three non-empty parts: the text, the start time
                    // and the end time.
                    case 8:  // Verlaufsaufgaben
                        {
                            isTimeEditTask = true;
                            showAmPm = true;
                            question = tpInstance.GetValue(sQ + s);

                            // Note: textpool[sN] already parsed to remove comments!
                            int elements;
                            string[] lineParts;
                            // Draws lines until one is valid, refilling from the text pool
                            // whenever the cache empties.
                            do
                            {
                                string sn = "Events08";
                                if (eventCacheName != sn || eventCacheLocale != tpInstance.SceneTextPoolLocale || eventCache == null || eventCache.Count == 0)
                                {
                                    eventCacheName = sn;
                                    eventCacheLocale = tpInstance.SceneTextPoolLocale;
                                    eventCache = new List<string>(tpInstance.GetValues(eventCacheName));
                                }
                                int selectIndex = 0;
                                selectIndex = UnityEngine.Random.Range(0, eventCache.Count);
                                string s3Line = eventCache[selectIndex];
                                eventCache.RemoveAt(selectIndex);

                                lineParts = s3Line.Split(';');
                                elements = 0;
                                for (int i = 0; i < lineParts.Length; i++)
                                {
                                    lineParts[i] = lineParts[i].Trim(); // remove trailing and heading spaces
                                    if (!string.IsNullOrEmpty(lineParts[i]))
                                        elements++;
                                }
                                // An end before the start is moved 24 hours on, so 22:00 to 01:00
                                // spans the night. A time that fails to parse lowers the count, so
                                // the line is logged and another one is drawn.
                                if (elements == 3)
                                {
                                    try
                                    {
                                        hourMinute = new HourMinute(dateTimeFormat, lineParts[1]);
                                        hourMinuteEnd = new HourMinute(dateTimeFormat, lineParts[2]);
                                        if (hourMinuteEnd.dateTime < hourMinute.dateTime)
                                            hourMinuteEnd.AddHours(24);
                                    }
                                    catch 
                                    {
                                        elements--;
                                    }
                                }
                                if (elements != 3)
                                {
                                    Debug.LogError("Events08: error in format of line " + s3Line);
                                }
                            } while (elements != 3);

                            // The line's first part is the single expected answer.
                            answers.Add(lineParts[0]);
                            answerIndexes.Add(0);
                            break;
                        }
                }
                break;
            // All other areas build a calendar task; levels 0 and 1 use month calendars, and
            // higher levels use week calendars.
            default:
                speakEveryQuestion = true;
                withAnswerButtons = true;
                CalType aCalType = CalType.unset;
                string mc;
                if (aLevel < 2)
                {
                    mc = tpInstance.GetValue("MonthCalendars");
                    aCalType = CalType.monthly;
                }
                else
                {
                    mc = tpInstance.GetValue("WeekCalendars");
                    aCalType = CalType.weekly;
                }

                // The marker list is split on semicolons, and a calendar is drawn, never the same
                // index twice in a row when there are several; an unknown marker throws.
                string[] calendarMarkers = mc.Split(';');
                int selectCal = UnityEngine.Random.Range(0, calendarMarkers.Length);
                // if two calendars to choose from, not the same twice in a row:
                while (calendarMarkers.Length > 1 && LastValues.calNo == selectCal)
                    selectCal = UnityEngine.Random.Range(0, calendarMarkers.Length);

                LastValues.calNo = selectCal;
                var calVt = calendarMarkers[selectCal].Trim();
                if (!tpInstance.MarkerExists(calVt))
                    throw new System.Exception(string.Format("No calendar found at marker {0} (calNo {1} out of {2})", calVt, selectCal, mc));

                calVt = tpInstance.GetValue(calVt);

                currentCal = new Calendar(calVt, aCalType, tpInstance.SceneTextPoolLocale);
                // After building, the headline, entry names, questions and answers are checked for
                // leftover braces, which are only logged.
                CheckForMissedMarker(currentCal.headline);
                foreach(CalEntry ce in currentCal.calEntries)
                {
                    CheckForMissedMarker(ce.entryName);
                }
                foreach(CalQuestion cq in currentCal.calQuestions)
                {
                    CheckForMissedMarker(cq.q);
                    foreach(string s2 in cq.answers)
                    {
                        CheckForMissedMarker(s2);
                    }
                }

                List<CalQuestion> aQuestions;
                // Levels 0 and 2 take easy questions; every other level takes hard ones.
                if ((aLevel == 0) || (aLevel == 2))
                    aQuestions = currentCal.easyCalQuestions;
                else
                    aQuestions = currentCal.hardCalQuestions;

                // find one question, but no question twice in a row. Normally, there is always more than one question in easyCalQuestions
                int selectQ = UnityEngine.Random.Range(0, aQuestions.Count);
                // LastValues.qNo is an index, so the repeat check compares positions, not question
                // texts.
                while (aQuestions.Count > 1 && LastValues.qNo == selectQ)
                    selectQ = UnityEngine.Random.Range(0, aQuestions.Count);

                LastValues.qNo = selectQ;
                question = aQuestions[selectQ].q;

                foreach (string s2 in aQuestions[selectQ].answers)
                {                    
                    answers.Add(s2);
                }
                // Fewer than two answers throws; the first answer of the question keeps index 0
                // and is the correct one.
                if (answers.Count < 2)
                    throw new System.Exception("Not enough answers for question" + question);

                for(int i = 0; i < answers.Count; i++)
                {
                    answerIndexes.Add(i);
                }

                break;
        }


        // sort answers and set correct index in correctAnswerIndex
        if (aArea != TIME_AREAS.AnticipationArea)
        {
            // answerIndexes keeps each answer's build position, with 0 for the correct one; after
            // MultiListShuffle, correctAnswerIndex is the first position that holds 0.
            answers.MultiListShuffle(answerIndexes);
            for (int i = 0; i < answerIndexes.Count; i++)
            {
                if (answerIndexes[i] == 0)
                {
                    correctAnswerIndex = i;
                    break;
                }
            }
        }
    }

    void CheckForMissedMarker(string s)
    {
        // Logs any text that still contains { or }; nothing is thrown.
        if(s.IndexOf('{') > -1 || s.IndexOf('}') > -1)
        {
            Debug.LogError("ERROR at calender, missed marker:" + s);
        }
    }
}
