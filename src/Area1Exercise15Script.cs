/*
 * Runs a sorting exercise in which twenty word tiles must be dragged into four labelled group
 * columns, five tiles per group. FillExercises reads the lettered variants from the text parser
 * into A1E15Variant objects, each of which picks four group lines and five items per group.
 * ShowExercise takes the next variant, lays out the group row above the item row and names every
 * drag tile after its correct group index. OnFinishedButtonClicked infers each tile's group from
 * its horizontal rank, colours it green or red and writes the right word into a free slot of the
 * correct column before reporting a percentage. AllAtDestination reports whether every tile has
 * been moved up out of the item row.
 */
using System;
using System.Collections.Generic;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

public class Area1Exercise15Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Layout, parsing and scoring all assume numGroups columns of numElementsPerGroup tiles;
    /// scoring divides the sorted tile index by numElementsPerGroup, so both values must match the
    /// layout.
    /// </summary>
    private static int numGroups = 4;
    private static int numElementsPerGroup = 5;

    /// <summary>
    /// One container image per column, added in group order, so groupImages[g] is the column of
    /// group g; the start hint looks up its target this way.
    /// </summary>
    private List<Image> groupImages = new List<Image>();

    /// <summary>
    /// Top-left corners of each column in the group row (row3) and in the item row (row4), rebuilt
    /// on every ShowExercise; AllAtDestination uses row4colTopLeft[0].y as its boundary.
    /// </summary>
    private List<Vector2> row3colTopLeft = new List<Vector2>();
    private List<Vector2> row4colTopLeft = new List<Vector2>();

    /// <summary>
    /// Queue of unused variants: ShowExercise takes from the front and refills the queue when it is
    /// empty.
    /// </summary>
    private List<A1E15Variant> variants = new List<A1E15Variant>();

    public Area1Exercise15Script (APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint)
        : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
    }

    // -----------------------------------------------------------------------------------
    // CurrentVariant (property)
    // -----------------------------------------------------------------------------------
    private A1E15Variant CurrentVariant
    {
        get {
            return (A1E15Variant)currentVariant;
        }
    }

    // -----------------------------------------------------------------------------------
    // FillExercises
    // -----------------------------------------------------------------------------------
    public override int FillExercises()
    {
        variants.Clear();

        // Variant letters start at 'a' and must have no gaps: with scriptExerciseNo 15 the markers
        // are Exercise15a, Exercise15b and so on, and the first missing letter ends the search. A
        // variant that throws while parsing is skipped, but the search goes on.
        int iVar = 0;
        while (true) {
            exerciseMarker = "Exercise" + scriptExerciseNo + ((char)('a' + iVar));
            if (!TextParser.Instance.MarkerExists(exerciseMarker, areaMarker)) {
                break;
            }
            try {
                List<string> exerciseLines = TextParser.Instance.GetValues(areaMarker, exerciseMarker);
                variants.Add(new A1E15Variant(exerciseLines, exerciseMarker));
            }
            catch (Exception e) {
                //Errors in the individual exercise are catched so that the other exercises still can be used
                Debug.LogError(string.Format("Error at {0}: {1}", exerciseMarker, e.Message));
            }
            iVar++;
        }

        variants.MultiListShuffle();                           // never repeat same sequence of exercises if possible

        // The count covers only variants that parsed, so it can be lower than the number of
        // markers found.
        return variants.Count;
    }

    // ----------------------------------------------------------------
    // FillNeededWordsList
    // ----------------------------------------------------------------
    private void FillNeededWordsList()
    {
        // Every item word of the current variant is queued for an image request, which runs as a
        // coroutine on the TextParser instance; group names are not queued.
        wordsNeededImagesFor = new List<string>();

        foreach (String wordToFind in CurrentVariant.itemNames) {
            wordsNeededImagesFor.Add(wordToFind);
        }
        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    // ----------------------------------------------------------------
    // ShowExercise
    // ----------------------------------------------------------------
    public override void ShowExercise()
    {
        // Layout uses fractions of the play-area height. With a height of 1000, the headline takes
        // 90 and the directions 105, the group row starts at 195 and is 440 high, and the item row
        // starts at 635 and is 350 high. The 100-high finished button starts at 885, inside the
        // lower part of the item row. The width is split into numGroups equal columns.
        Vector2 rtSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        
        float topMargin = 3;
        float y_headlineTop = rtSize.y * 0.09f;
        float y_directionsTop = rtSize.y * 0.105f;
        float y_3_groupRowTop = rtSize.y * 0.44f;
        float y_4_elementRowTop = rtSize.y * 0.35f;
        float y_screenFillBottom = rtSize.y * 0.10f;
        float screenFillWidth = rtSize.x - 2 * LEFT_RIGHT_BORDER;
        float col3Width = screenFillWidth / numGroups;

        Vector2 headlineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineSize = new Vector2(rtSize.x - 2*LEFT_RIGHT_BORDER, y_headlineTop);
        Vector2 directionsTopLeft = new Vector2(LEFT_RIGHT_BORDER, y_headlineTop);
        Vector2 directionsSize = new Vector2(rtSize.x - 2 * LEFT_RIGHT_BORDER, y_directionsTop);
        Vector2 groupSize = new Vector2(col3Width - 2 * topMargin, y_3_groupRowTop - 2 * topMargin);

        row3colTopLeft = new List<Vector2>();
        row4colTopLeft = new List<Vector2>();

        float x = LEFT_RIGHT_BORDER;
        for (int iCol = 0; iCol < numGroups; iCol++) {
            row3colTopLeft.Add(new Vector2(x, y_headlineTop + y_directionsTop));
            row4colTopLeft.Add(new Vector2(x, y_headlineTop + y_directionsTop + y_3_groupRowTop));
            x += col3Width;
        }

        //Clean up PlayArea
        foreach (Transform t in playAreaRT.gameObject.transform) {
            // Destroy takes effect at frame end, so the old children disappear only after the new
            // ones have been created in the same frame.
            UnityEngine.Object.Destroy(t.gameObject);
        }

        //Headline
        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker),
        headlineTopLeft, headlineSize, false, false, 25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight); 

        //Directionslist
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker),
        directionsTopLeft, directionsSize, true);

        // The start hint is shown only when the variant queue had to be filled here, which
        // includes the first call.
        firstTaskShowHint = false;
        if (variants.Count == 0) {
            FillExercises();
            firstTaskShowHint = true;
        }
        // The first queued variant becomes current and is removed, so later calls step through the
        // shuffled list until it is empty.
        currentVariant = variants[0];
        Debug.Log(string.Format("group: {0}, content: {1}, {2}, ...", CurrentVariant.groupNames[0], CurrentVariant.itemNames[0], CurrentVariant.itemNames[1]));
        variants.RemoveAt(0);

        FillNeededWordsList();

        groupImages.Clear();

        dropTargetImages.Clear();
        dragSourceImages.Clear();

        //row3 - GroupImages (upper, empty)
        float topGap = groupSize.y / (numElementsPerGroup + 1);
        // Each group's height is split into six slots. Slot 0 holds the heading and slots 1 to 5
        // hold the drop targets; for example, a group 434 high (440 minus 2*3) gives slots about
        // 72 high.
        Vector2 groupHeadSize = new Vector2(col3Width - 4 * topMargin, y_3_groupRowTop / 6 - 2 * topMargin);
        int iElt = 0;
        for (int iCol = 0; iCol < numGroups; iCol++) {
            Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "GroupImage" + iCol, TextParser.Instance.headAppBgElements, 
                new Vector2(row3colTopLeft[iCol].x + topMargin, row3colTopLeft[iCol].y + topMargin), groupSize);
            groupImages.Add(img);
            HA_UI_Helpers.CreateText(img.gameObject, "HeadlineText" + iCol, CurrentVariant.groupNames[iCol], new Vector2(topMargin, topMargin), 
            groupHeadSize, true, true, workAreaFontSize);

            for (int iRow = 0; iRow < numElementsPerGroup; iRow++) {
                Image tgt = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + CurrentVariant.groupIdx[iElt],
                    TextParser.Instance.headAppBgElements,
                    new Vector2(row3colTopLeft[iCol].x + 2 * topMargin, row3colTopLeft[iCol].y + topMargin + (iRow + 1) * topGap),
                    groupHeadSize, dropTargetImageColor);

                // dropTargetImages is filled column by column here, but OnFinishedButtonClicked
                // re-sorts it by position, so scoring does not depend on this order.
                dropTargetImages.Add(tgt);
                iElt++;
            }
        }

        //row4 - dropItems
        topGap = y_4_elementRowTop / 5;
        // Item tiles use the same columns, five per column, spaced y_4_elementRowTop/5 apart. Each
        // tile's name carries its correct group index and its text carries the matching item word,
        // so itemNames and groupIdx must stay aligned.
        iElt = 0;
        for (int iCol = 0; iCol < numGroups; iCol++) {
            for (int iRow = 0; iRow < numElementsPerGroup; iRow++) {
                Vector2 groupTextSize = groupHeadSize;
                Image src = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.groupIdx[iElt],
                    TextParser.Instance.headAppBgElements,
                    new Vector2(row4colTopLeft[iCol].x + 2 * topMargin, row4colTopLeft[iCol].y + topMargin + (iRow) * topGap),
                    groupTextSize);
                dragSourceImages.Add(src);
                // The text is 6 smaller and placed at offset topMargin 3, which leaves a 3-unit
                // border inside the tile on every side.
                groupTextSize -= new Vector2(6, 6);
                HA_UI_Helpers.CreateText(src.gameObject, "ItemText" + CurrentVariant.groupIdx[iElt], CurrentVariant.itemNames[iElt],
                    new Vector2(topMargin, topMargin), groupTextSize, true, true, workAreaFontSize);
                iElt++;
            }
        }

        //Finished Button
        Vector2 finishedButtonSize = new Vector2(screenFillWidth, y_screenFillBottom);
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton",
            TextParser.Instance.GetValue("Finished"), new Vector2(LEFT_RIGHT_BORDER, y_headlineTop + y_directionsTop + y_3_groupRowTop + y_4_elementRowTop - y_screenFillBottom),
            finishedButtonSize, false, false, 50, TextAnchor.MiddleCenter, Color.white,
            true, null, OnFinishedButtonClicked);

        HABranding.BrandSelectable(finishedButton);
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false, true, 50);

        EnableFinishedButton(false);

        FirstTaskShowHint();

        taskFinished = false;
    }

    // -------------------------------------------
    // Show first Start Hint
    // -------------------------------------------
    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint) {
            try {
                Vector2 sourceCoors = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[0].gameObject);

                // The tile name is DRAG_IMG_NAME followed by the group index, so removing the
                // prefix and parsing gives the column the first tile belongs to; the hint points
                // from that tile to that column's centre. Any failure is logged, and the hint is
                // then skipped.
                int groupId = int.Parse(dragSourceImages[0].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
                Vector2 targetCoors = (HA_UI_Helpers.GetCenterScreenCoors(groupImages[groupId].gameObject));

                ShowStartHint(sourceCoors, targetCoors, false, false);
            }
            catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }
    }

    // -------------------------------------------
    // OnFinishedButtonClicked
    // -------------------------------------------
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;

        EnableFinishedButton(false);

        // Tiles are ordered by x only, so the five leftmost count as column 0, the next five as
        // column 1 and so on, and order within a column does not matter. This relies on each
        // column holding exactly five tiles.
        dragSourceImages.Sort((i1, i2) =>
        {
            RectTransform r1 = i1.gameObject.GetComponent<RectTransform>();
            RectTransform r2 = i2.gameObject.GetComponent<RectTransform>();
            return r1.localPosition.x.CompareTo(r2.localPosition.x);        // sort left to right
        });

        // Targets are ordered by column and then from top to bottom (higher anchoredPosition.y
        // first), so dropTargetImages[g * numElementsPerGroup + k] is the k-th slot from the top
        // in column g. Rounding keeps the targets of one column equal in x despite float noise.
        dropTargetImages.Sort((img1, img2) =>
        {
            RectTransform rr1 = img1.gameObject.GetComponent<RectTransform>();
            RectTransform rr2 = img2.gameObject.GetComponent<RectTransform>();
            int x1 = Mathf.RoundToInt(rr1.anchoredPosition.x);
            int y1 = Mathf.RoundToInt(rr1.anchoredPosition.y);
            int x2 = Mathf.RoundToInt(rr2.anchoredPosition.x);
            int y2 = Mathf.RoundToInt(rr2.anchoredPosition.y);
            if (x1 == x2) {
                return y2 - y1;     // inverse: top to down 
            } else {
                return x1 - x2;     // left to right
            }
        });
        
        int totalCorrect = 0;
        // Per group, counts how many of its slots already hold a corrected word.
        int[] indexIntoTargets = new int[numGroups];
        for (int ii = 0; ii < indexIntoTargets.Length; ii++) {
            indexIntoTargets[ii] = 0;
        }

        for (int iDragSrc = 0; iDragSrc < dragSourceImages.Count; iDragSrc++) {
            int indexDest = int.Parse(dragSourceImages[iDragSrc].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
            // Example: after sorting, tile 7 falls in column 7 / 5 = 1 and is correct only if its
            // name suffix is 1.
            int groupId = iDragSrc / numElementsPerGroup;

            if (groupId == indexDest) {
                dragSourceImages[iDragSrc].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                totalCorrect++;
            } else {
                dragSourceImages[iDragSrc].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;

                Text txt = dragSourceImages[iDragSrc].gameObject.GetComponentInChildren<Text>();
                // A wrong tile's word goes into the next free slot of its correct group: the first
                // misplaced tile of group 2 uses slot 10, the second uses slot 11. Each group has
                // five tiles, so at most five slots per group are used.
                int indexGroupElt = (indexDest) * numElementsPerGroup + indexIntoTargets[indexDest];
                ++indexIntoTargets[indexDest];
                Image destImg = dropTargetImages[indexGroupElt];
                HA_UI_Helpers.CreateText(destImg.gameObject, "CorrectText", txt.text, new Vector2(3,3),
                    destImg.gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6,6), true, true, workAreaFontSize);
            }
        }
        Vector2 finishedButtonScreenCoordinates = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
        // The score is the percentage of correct tiles, so 15 of 20 gives 75.0. It is reported
        // together with the button centre.
        OnAnswerClicked(totalCorrect * 100 / (1.0f * dragSourceImages.Count), finishedButtonScreenCoordinates);
    }

    // -----------------------------------------------------------------------------------
    // AllAtDestination
    // -----------------------------------------------------------------------------------
    public override bool AllAtDestination()
    {
        bool allAtDestination = true;
        foreach (Image img in dragSourceImages) {       
            // anchoredPosition.y is negated so it can be compared with the downward layout values.
            // A tile whose position lies further down than the top of the item row counts as not
            // moved, and a single such tile makes the result false.
            float itemPosY = -img.gameObject.GetComponent<RectTransform>().anchoredPosition.y;
            if (itemPosY > row4colTopLeft[0].y)
            {
                allAtDestination = false;
                break;
            }
        }
        return allAtDestination;
    }

    // -----------------------------------------------------------------------------------
    // A1E15Variant (class, Variant)
    //  contains all group lines for one variant
    // -----------------------------------------------------------------------------------
    private class A1E15Variant : CommonVariant
    {
        /// <summary>
        /// groupNames holds one entry per group, in column order; itemNames and groupIdx hold one
        /// entry per tile and are paired by index.
        /// </summary>
        public List<string> groupNames = new List<string>();
        public List<string> itemNames = new List<string>();
        public List<int>    groupIdx = new List<int>();

        public A1E15Variant(List<string> groups, string marker) : base (groups)
        {
            // At least numGroups lines are needed, and this check runs before any parsing.
            if (groups.Count < numGroups) {
                throw new IndexOutOfRangeException(numGroups + " groups needed at " + marker);
            }

            // Only the first numGroups lines after this call are used, so any further lines are
            // left out.
            groups.MultiListShuffle();

            for (int iGroup = 0; iGroup < numGroups; iGroup++)
            {
                // Each group line is split at ';', and a '!' token cuts off itself and everything
                // after it. For example, "Fruit; apple; pear; plum; fig; kiwi; lime; !; nut" keeps
                // Fruit plus six items and drops nut.
                List<string> parts = TextParser.TrimAndEraseEmpty(new List<string>(groups[iGroup].Split(';')));
                int excl = parts.IndexOf("!");
                if (excl > -1) {
                    parts.RemoveRange(excl, parts.Count - excl);
                }

                // A group needs its name plus five items.
                if (parts.Count < numElementsPerGroup+1) {
                    throw new IndexOutOfRangeException((numElementsPerGroup + 1) + " parts needed at group: " + groups[iGroup]);
                }

                groupNames.Add(parts[0]);
                parts.RemoveAt(0);
                // Only the first five items after this call are used, so in the example above one
                // of the six items is left out.
                parts.MultiListShuffle();

                for (int iElt = 0; iElt < numElementsPerGroup; iElt++)
                {
                    itemNames.Add(parts[iElt]);
                    groupIdx.Add(iGroup);
                }
            }

            // ShowExercise pairs itemNames[i] with groupIdx[i] for each tile's label and name, so
            // the two lists must keep their pairing through this call.
            itemNames.MultiListShuffle(groupIdx);
        }
    }
}
