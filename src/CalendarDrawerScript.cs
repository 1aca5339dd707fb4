/*
 * Builds a Unity UI calendar under a parent object, either as a month grid of nested layout groups
 * or as a week timetable of absolutely placed rectangles. Both public draw methods first destroy
 * the parent's children, so calling one again replaces the drawing instead of adding to it. The
 * month path relies on layout groups to size its panels and returns the Text objects it made so
 * their font sizes can be changed later. The week path computes every position itself from the
 * parent's current size; it goes through DrawTextRect, which calls DrawRect, DrawLine and
 * DrawText, all using top-left, y-down coordinates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;


public static class CalendarDrawerScript
{
    /// <summary>
    /// Returns the headline text first, then each week label and each day line text in drawing
    /// order, or null when the calendar is not monthly.
    /// </summary>
    public static List<Text> DrawMonthCalendar(TimeItCalendar.Calendar aCal, GameObject aParent)
    {
        // Sprite name shared by the headline, week-label and day panels; the per-line panels get
        // no sprite.
        string stdImageName = "UISpriteHA";
        // Object.Destroy only takes effect at the end of the frame, so old children still exist
        // while the new ones are added in this call.
        foreach (Transform child in aParent.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        if (aCal == null || aCal.calType != TimeItCalendar.CalType.monthly || aParent == null)
        {
            return null;
        }
        List<Text> texts = new List<Text>();
        Rect monthRect = aParent.GetComponent<RectTransform>().rect;
        // Font sizes are fractions of the parent's current height, so a 900-pixel-high panel gives
        // a headline font of 900 / 24 = 37 and a day font of 900 / 48 = 18 after integer division.
        int stdFontHeight = Mathf.RoundToInt(monthRect.height);
        VerticalLayoutGroup vlg = aParent.GetComponent<VerticalLayoutGroup>();
        if (vlg == null)
        {
            vlg = aParent.AddComponent<VerticalLayoutGroup>();
        }
        vlg.childControlWidth = true;
        vlg.childControlHeight = true;
        // The outer layout group is reused if present, but its settings are set again on every
        // call.
        vlg.padding.left = vlg.padding.right = vlg.padding.top = vlg.padding.bottom = 2;
        int numWeeks = aCal.NumCalendarWeeks;

        Image head = HA_UI_Helpers.CreateImage(aParent, "HeadlineImage", stdImageName, Vector2.zero, Vector2.one, Color.white, false);
        // The headline gets weight 1 and each week row weight 3, so with five weeks the headline
        // gets 1/16 of the free height.
        head.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1.0f;

        Text t = HA_UI_Helpers.CreateText(head.gameObject, "HeadlineText", aCal.headline, Vector2.zero, Vector2.one, false, false, stdFontHeight / 24);
        texts.Add(t);
        // With fewer than four weeks the headline stays drawn but the caller gets null instead of
        // the text list.
        if (numWeeks < 4)
        {
            return null;
        }
        List<Image> weekPanels = new List<Image>();
        // Each row is one week on from the month's first week, so across a year end the week
        // numbers go on at week 1.
        DateTime firstMonday = aCal.FirstDateOfCW(aCal.FirstCWofMonth);
        for (int w = 0; w < numWeeks; w++)
        {
            DateTime dateOfCW = firstMonday.AddDays(7 * w);
            int i = System.Globalization.ISOWeek.GetWeekOfYear(dateOfCW);
            // The week panel is only a transparent container whose horizontal layout holds the
            // week label and the seven day panels.
            Image week = HA_UI_Helpers.CreateImage(aParent, "WeekPanel" + i, (Sprite)null, Vector2.zero, Vector2.one, new Color32(0, 0, 0, 0), true);
            weekPanels.Add(week);
            week.gameObject.AddComponent<LayoutElement>().flexibleHeight = 3.0f;
            HorizontalLayoutGroup hlg = week.gameObject.AddComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;

            Image cwPanel = HA_UI_Helpers.CreateImage(week.gameObject, "cwPanel" + i, stdImageName, Vector2.zero, Vector2.one, Color.white, false);
            // The label has width weight 1 and each day weight 5, so the label takes 1/36 and each
            // day 5/36 of the row width.
            cwPanel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            Text tcw = HA_UI_Helpers.CreateText(cwPanel.gameObject, "cwText", string.Format(TextParser.Instance.GetValue("CalendarWeekShort"), i), Vector2.zero, Vector2.one, false, false, stdFontHeight / 48);
            texts.Add(tcw);

            // Day j is dateOfCW plus j days, so every column shows the same weekday in each row.
            for (int j = 0; j < 7; j++)
            {
                Image dayPanel = HA_UI_Helpers.CreateImage(week.gameObject, "DayPanel" + j, stdImageName, Vector2.zero, Vector2.one, Color.white, false);
                dayPanel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 5f;
                VerticalLayoutGroup vlgDays = dayPanel.gameObject.AddComponent<VerticalLayoutGroup>();
                vlgDays.padding.left = vlgDays.padding.right = vlgDays.padding.top = vlgDays.padding.bottom = 4;
                vlgDays.childControlWidth = true;
                vlgDays.childControlHeight = true;
                List<TimeItCalendar.CalEntry> calEntries = aCal.GetCalEntriesOfDate(dateOfCW.AddDays(j));

                for (int k = 0; k < 4; k++)
                {
                    string s = "";
                    Color fillColor = new Color32(0, 0, 0, 0);
                    if (k == 0)
                    {
                        s = aCal.WeekdayAndShortestDate(dateOfCW.AddDays(j));
                    }
                    else
                    {
                        // A day with fewer entries still gets all four line panels; the unused
                        // ones stay transparent and get no text.
                        if(calEntries.Count >= k)
                        {
                            s = calEntries[k - 1].entryName;
                            fillColor = calEntries[k - 1].c;
                        }
                    }
                    Image dayLinePanel = HA_UI_Helpers.CreateImage(dayPanel.gameObject, "DayLinePanel" + k, (Sprite)null, Vector2.zero, Vector2.one, fillColor, true);

                    if (s != "")
                    {
                        Text tDay = HA_UI_Helpers.CreateText(dayLinePanel.gameObject, "DayLineText" + k, s, Vector2.zero, Vector2.zero, false, false, stdFontHeight / 48, TextAnchor.MiddleLeft);
                        float xMargin = 3.0f;
                        RectTransform rt = tDay.gameObject.GetComponent<RectTransform>();
                        // Narrows the text by 3 on each side and shifts it right by 3, so it keeps
                        // a small gap from the line panel's edges.
                        rt.SetSize(rt.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) - new Vector2(2 * xMargin, 0.0f), CoordinateSystem.IgnoreAnchorsAndPivot);
                        rt.localPosition = new Vector3(xMargin, 0.0f, 0.0f);
                        // Entry lines take the entry's font colour; the date line keeps the
                        // default text colour.
                        if (k > 0)
                        {
                            tDay.color = calEntries[k-1].fontColor;
                        }
                        texts.Add(tDay);
                    }
                }
            }
        }
        return texts;
    }

    /// <summary>
    /// Draws a week timetable: a headline, a date and weekday header per day, hour lines with time
    /// labels, and one coloured box per entry placed by its start and end time.
    /// </summary>
    public static void DrawWeekCalendar(TimeItCalendar.Calendar aCal, GameObject aParent)
    {
        foreach (Transform child in aParent.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        if (aCal == null || aCal.calType != TimeItCalendar.CalType.weekly || aParent == null)
        {
            return;
        }
        // The rectangles are positioned by hand, so a leftover layout group would move them.
        VerticalLayoutGroup vlg = aParent.GetComponent<VerticalLayoutGroup>();
        if (vlg != null)
        {
            //we have no use for this - calendar is drawn procedurally
            UnityEngine.Object.Destroy(vlg);
        }

        RectTransform parentRT = aParent.GetComponent<RectTransform>();
        Vector2 parentSize = parentRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);


        // With the 1080 by 1600 panel the scene sets, smallestDimension is 3.6, the outer margin
        // basePoint is (7.2, 7.2), and the three fonts are 30, 22 and 16.
        float smallestDimension = parentSize.x / 300f;


        float baseWidth = smallestDimension * 2;
        Vector2 basePoint = new Vector2(baseWidth, baseWidth);

        int stdFontHeightHeadline = Mathf.RoundToInt(parentSize.y / 54);
        int stdFontHeightDate = Mathf.RoundToInt(parentSize.y / 73);
        int stdFontHeightTime = Mathf.RoundToInt(parentSize.y / 100);


        // Removes the margin from both sides, leaving a drawing area of 1065.6 by 1585.6 in that
        // example.
        parentSize -= basePoint * 2;

        int numHours = Mathf.RoundToInt((float)(aCal.maxTimeEntry - aCal.minTimeEntry).TotalHours);
        // Two extra hour-heights are kept above the first hour line for the headline and the day
        // headers.
        int totalHours = numHours + 2;

        // For a range from 8:00 to 18:00, numHours is 10 and totalHours 12, so each hour is about
        // 132.1 pixels high in the example above.
        float yHourDist = parentSize.y / totalHours;

        // The left 8 percent holds the time labels; the other 92 percent is split into seven equal
        // day columns.
        float xIndent = parentSize.x * 0.08f;
        float xWeekSectionWidth = (parentSize.x - xIndent) / 7;

        float globalYOffset = 0;
        Color frameColor = new Color32(64, 64, 64, 255);

        // Headline, date and weekday rows are each a third of an hour high, stacked from the top.
        float headlineHeight = yHourDist / 3f;
        DateTime firstDateOfCW = aCal.FirstDateOfCW(aCal.cw);
        DrawTextRect("CalHeadline", parentRT, new Vector2(xIndent, 0.0f + globalYOffset) + basePoint, new Vector2(parentSize.x, 0.0f + globalYOffset + headlineHeight) + basePoint, new Color32(200, 200, 200, 255), Color.white, smallestDimension, frameColor, aCal.headline, stdFontHeightHeadline);
        globalYOffset += headlineHeight;
        for (int i = 0; i < 7; i++)
        {
            DrawTextRect("Date" + i, parentRT, new Vector2(xIndent + i*xWeekSectionWidth, 0.0f + globalYOffset) + basePoint, new Vector2(xIndent + (i+1) * xWeekSectionWidth, 0.0f + globalYOffset + headlineHeight) + basePoint, new Color32(220, 220, 220, 255), Color.white, smallestDimension, frameColor, firstDateOfCW.AddDays(i).ToString(aCal.dateTimeFormat.ShortDatePattern), stdFontHeightDate);
            DrawTextRect("Weekday" + i, parentRT, new Vector2(xIndent + i*xWeekSectionWidth, 0.0f + globalYOffset + headlineHeight) + basePoint, new Vector2(xIndent + (i+1) * xWeekSectionWidth, 0.0f + globalYOffset + 2f * headlineHeight) + basePoint, new Color32(220, 220, 220, 255), Color.white, smallestDimension, frameColor, aCal.Weekday(firstDateOfCW.AddDays(i)), stdFontHeightDate);
            // Each day's background runs from under its weekday cell down to the bottom of the
            // drawing area.
            DrawRect("DayBackground" + i, parentRT, new Vector2(xIndent + i*xWeekSectionWidth, 0.0f + globalYOffset + 2f * headlineHeight) + basePoint, new Vector2(xIndent + (i+1) * xWeekSectionWidth, parentSize.y) + basePoint, new Color32(240, 240, 240, 255), Color.white, smallestDimension);
        }

        globalYOffset += 2f * yHourDist - headlineHeight;

        for (int i = 0; i < numHours; i++)
        {
            float curYPos = globalYOffset + i * yHourDist;
            DrawLine(parentRT, new Vector2(0.0f, curYPos) + basePoint, new Vector2(parentSize.x, curYPos) + basePoint, Color.gray, smallestDimension);
            // The label is the range start plus i hours added to the default DateTime, written in
            // the calendar's short time pattern.
            DrawTextRect("HourLine" + i, parentRT, new Vector2(0.0f, curYPos) + basePoint, new Vector2(xIndent, curYPos + headlineHeight) + basePoint, new Color32(255, 255, 255, 0), Color.white, 0.0f, frameColor, new DateTime().Add((aCal.minTimeEntry)).AddHours(i).ToString(aCal.dateTimeFormat.ShortTimePattern,aCal.dateTimeFormat), stdFontHeightTime, TextAnchor.UpperLeft);
        }

        foreach (TimeItCalendar.CalEntry calEntry in aCal.calEntries)
        {
            TimeSpan from = calEntry.startDT.TimeOfDay;
            TimeSpan to = calEntry.endDT.TimeOfDay;
            // Days since the week's first date choose the column, so 0 is the first day and 6 the
            // last.
            int weekday = Mathf.RoundToInt((float)(calEntry.startDT.Date - firstDateOfCW).TotalDays);
            float endYPos;
            // An entry that starts before or ends after the time range is drawn in the band one
            // hour-height above the hour lines instead of at its time.
            if (from < aCal.minTimeEntry || to > aCal.maxTimeEntry)
            {
                globalYOffset = yHourDist;
                endYPos = 2f * yHourDist;
            }
            else
            {
                globalYOffset = 2 * yHourDist;
                // For example, with a range starting at 8:00, an entry from 9:30 to 11:00 starts
                // at 2 + 1.5 = 3.5 hour-heights and is 1.5 hour-heights tall.
                float yPosInset = (float)(from - aCal.minTimeEntry).TotalHours;
                globalYOffset += yPosInset * yHourDist;

                float hoursOnLine = (float)(to - from).TotalHours;
                endYPos = globalYOffset + hoursOnLine * yHourDist;
            }
            string s = calEntry.entryName;
            // Entries are drawn after the grid, so they sit on top of the hour lines and day
            // backgrounds.
            DrawTextRect("CalEntry", parentRT, new Vector2(xIndent + weekday * xWeekSectionWidth, globalYOffset) + 2 * basePoint, new Vector2(xIndent + (weekday + 1) * xWeekSectionWidth, endYPos), calEntry.c, Color.white, 0.0f, calEntry.fontColor, s, stdFontHeightDate, TextAnchor.UpperLeft);
        }

    }

    /// <summary>
    /// Draws a line as a thin Image rotated about its middle; start and end are top-left, y-down
    /// points inside onParent.
    /// </summary>
    static RectTransform DrawLine(RectTransform onParent, Vector2 start, Vector2 end, Color lineColor, float width)
    {
        Vector2 sizeOfParent = onParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        Vector2 differenceVector = end - start;

        // Moves the midpoint to be measured from the parent's centre, and the next lines flip y to
        // point up.
        Vector2 midPoint = start + differenceVector / 2 - sizeOfParent / 2;

        //Calculate the distance between the points
        float lineDistance = HeadappInputModule.CalculateDistance(start, end);
        float lineAngle = HeadappInputModule.CalculateAngle(start, end);

        Vector2 newLinesSizeDelta = new Vector2(lineDistance, width);

        GameObject lineGameObject = new GameObject("Line");
        RectTransform lineTransform = lineGameObject.AddComponent<RectTransform>();
        lineGameObject.transform.SetParent(onParent, false);

        midPoint.y *= -1;
        lineTransform.localPosition = midPoint;
        // The angle is negated because y was flipped, and it is used as degrees in
        // localEulerAngles.
        lineTransform.localEulerAngles = new Vector3(0, 0, (-lineAngle));
        lineTransform.sizeDelta = newLinesSizeDelta;
        lineGameObject.AddComponent<Image>().color = lineColor;
        return lineTransform;
    }


    /// <summary>
    /// Draws a filled rectangle from two top-left, y-down corners, with an optional frame of lines
    /// drawn as its children.
    /// </summary>
    static RectTransform DrawRect(string rectName, RectTransform onParent, Vector2 topLeft, Vector2 bottomRight, Color fillColor, Color frameColor, float frameWidth)
    {
        Vector2 differenceVector = bottomRight - topLeft;

        Vector2 sizeOfParent = onParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 midPoint = topLeft + differenceVector / 2 - sizeOfParent / 2;

        GameObject lineGameObject = new GameObject(rectName);
        RectTransform lineTransform = lineGameObject.AddComponent<RectTransform>();
        lineGameObject.transform.SetParent(onParent, false);

        midPoint.y *= -1;
        lineTransform.localPosition = midPoint;
        lineTransform.sizeDelta = differenceVector;
        lineGameObject.AddComponent<Image>().color = fillColor;

        // The four lines go along the left, bottom, right and top edges in the rectangle's own
        // coordinates; each is shifted by half the frame width along its direction so the ends
        // meet at the corners.
        if (frameWidth > 0)
        {
            DrawLine(lineTransform, new Vector2(0.0f, -frameWidth / 2), new Vector2(0.0f, differenceVector.y - frameWidth / 2),
                     frameColor, frameWidth);
            DrawLine(lineTransform, new Vector2(-frameWidth / 2, differenceVector.y), new Vector2(differenceVector.x - frameWidth / 2, differenceVector.y),
                     frameColor, frameWidth);
            DrawLine(lineTransform, new Vector2(differenceVector.x, differenceVector.y + frameWidth / 2), new Vector2(differenceVector.x, + frameWidth / 2),
                     frameColor, frameWidth);
            DrawLine(lineTransform, new Vector2(differenceVector.x + frameWidth / 2, 0.0f), new Vector2(+ frameWidth / 2, 0.0f),
                     frameColor, frameWidth);
        }

        return lineTransform;
    }

    /// <summary>
    /// Puts a text inside onRect with a 2-pixel margin on every side; the alignment given is
    /// applied after the text is created.
    /// </summary>
    static Text DrawText(string textName, RectTransform onRect, string text, Color color, int fontSize, TextAnchor textAlignment = TextAnchor.MiddleCenter)
    {
        float textMargin = 2;
        Vector2 textSize = onRect.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) - new Vector2(textMargin * 2, textMargin * 2);
        Text t = HA_UI_Helpers.CreateText(onRect.gameObject, textName, text, new Vector2(textMargin, textMargin), textSize, false, false, fontSize, TextAnchor.MiddleCenter, FontStyle.Normal, false, null, false);
        t.color = color;
        t.alignment = textAlignment;
        return t;
    }

    /// <summary>
    /// Draws a rectangle and then its text as a child of it, named after the rectangle with "Text"
    /// added.
    /// </summary>
    static Text DrawTextRect(string rectName, RectTransform onParent, Vector2 topLeft, Vector2 bottomRight,
                             Color fillColor, Color frameColor, float frameWidth, Color textColor, string aText, int fontSize, TextAnchor textAlignment = TextAnchor.MiddleCenter)
    {
        RectTransform lt = DrawRect(rectName, onParent, topLeft, bottomRight, fillColor, frameColor, frameWidth);
        Text txt = DrawText(rectName + "Text", lt, aText, textColor, fontSize, textAlignment);
        return txt;
    }
}
