/*
 * Runs a drag-and-drop matching exercise for exercise numbers 11, 12, 13 and 18 on top of
 * CommonAreaExerciseScript. FillExercises parses text markers into shuffled A1E11Variant objects.
 * ShowExercise takes the first variant, rebuilds the play area with a grid of answer slots, a
 * divider and a grid of draggable tiles, and requests images for the words through
 * FillNeededWordsList. Each tile is named after the answer slot it belongs to, and
 * OnFinishedButtonClicked reads that name back when grading the tile positions. AllAtDestination
 * reports whether exactly as many tiles sit above the drag area as there are answer slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using HAExtensionMethods;

public class Area1Exercise11Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Answer slot backgrounds in slot order. Their count (9, or 6 for exercise 18) is the number
    /// of tiles graded and the number expected at their destination.
    /// </summary>
    List<Image> answerImages = new List<Image>();
    /// <summary>
    /// Top-left corner of each of the three columns of the answer area, in the offsets passed to
    /// CreateImage; rebuilt by ShowExercise.
    /// </summary>
    List<Vector2> row3colTopLeft = new List<Vector2>();
    /// <summary>
    /// Top-left corner of each column of the drag area below the divider. AllAtDestination uses its
    /// y as the line a tile must cross.
    /// </summary>
    List<Vector2> row5colTopLeft = new List<Vector2>();

    public Area1Exercise11Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, System.Action<float, Vector2> aOnAnswerClicked, System.Action<Vector2, Vector2, bool, bool> aShowStartHint)
    : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {

    }

    /// <summary>
    /// One round of the exercise: the texts for the answer slots, the tile texts, and, in sortIdx,
    /// the slot each tile belongs to. In exercise 18 each line is "target;source;second source",
    /// and six lines give 6 slots and 12 tiles; tiles from the third field carry numbers 6 to 11,
    /// which match no slot. The other exercises need at least nine "source;target" lines and use
    /// the first nine after shuffling, giving 9 slots and 9 tiles.
    /// </summary>
    class A1E11Variant : CommonVariant
    {
        public List<string> dropTargets = new List<string>();
        public List<string> dragSources = new List<string>();

        public List<int> sortIdx = new List<int>();

        public A1E11Variant(List<string> variant, string marker, int exerciseNo) : base(variant)
        {
            if (exerciseNo == 18)
            {
                if (variant.Count < 6) throw new System.IndexOutOfRangeException("6 variants needed at " + marker);

                for (int i = 0; i < 6; i++)
                {
                    string[] da = variant[i].Split(';');
                    dropTargets.Add(da[0].Trim());
                    dragSources.Add(da[1].Trim());
                    sortIdx.Add(i);
                }
                for (int i = 0; i < 6; i++)
                {
                    string[] da = variant[i].Split(';');
                    dragSources.Add(da[2].Trim());
                    sortIdx.Add(6 + i);
                }
                // sortIdx is passed along with dragSources so that sortIdx[j] can keep naming the
                // slot of dragSources[j], which grading relies on. dropTargets keeps the line
                // order.
                dragSources.MultiListShuffle(sortIdx);
            }else
            {
                if (variant.Count < 9) throw new System.IndexOutOfRangeException("9 variants needed at " + marker);

                // Shuffling the lines before taking the first nine picks a varying subset when
                // more than nine are given.
                variant.MultiListShuffle();
                for (int i = 0; i < 9; i++)
                {
                    string[] da = variant[i].Split(';');
                    if (da.Length != 2) throw new System.IndexOutOfRangeException("2 parts needed at task: " + variant[i]);
                    dragSources.Add(da[0].Trim());
                    dropTargets.Add(da[1].Trim());
                    sortIdx.Add(i);
                }
                // The first call pairs dragSources with dropTargets while sortIdx still numbers
                // the positions 0 to 8. The second pairs dragSources with sortIdx, so sortIdx[j]
                // should give the dropTargets index of the partner of dragSources[j].
                dragSources.MultiListShuffle(dropTargets);
                dragSources.MultiListShuffle(sortIdx);
            }
        }
    }

    /// <summary>
    /// Variants not yet shown. ShowExercise takes them from the front and refills the list when it
    /// is empty.
    /// </summary>
    List<A1E11Variant> variants = new List<A1E11Variant>();

    A1E11Variant CurrentVariant { get { return (A1E11Variant)currentVariant; } }

    /// <summary>
    /// Rebuilds the variant list for scriptExerciseNo and returns its size after shuffling. An
    /// unknown exercise number logs an error and returns 0.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();

        switch (scriptExerciseNo)
        {
            case 11:
            case 12:
            case 13:
                {
                    // Exercises 11 to 13 take one variant per existing marker, "Exercise11a" to
                    // "Exercise11z" for exercise 11. A marker that fails to parse is logged and
                    // skipped, so the others still load.
                    for (char varLtr = 'a'; varLtr <= 'z'; varLtr++)
                    {
                        try
                        {
                            exerciseMarker = "Exercise" + scriptExerciseNo.ToString() + varLtr.ToString();
                            if (TextParser.Instance.MarkerExists(exerciseMarker, areaMarker))
                            {
                                List<string> parsed = TextParser.Instance.GetValues(areaMarker, exerciseMarker);
                                variants.Add(new A1E11Variant(parsed, exerciseMarker, scriptExerciseNo));
                            }
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogError("Error at " + exerciseMarker + ": " + e.Message);
                        }
                    }
                    break;
                }
            case 18:
                {
                    exerciseMarker = "Exercise" + scriptExerciseNo.ToString();
                    // A single marker holds all lines. Copying them into a new list lets the code
                    // below remove malformed lines and cut chunks from the copy.
                    List<string> parsed = new List<string>(TextParser.Instance.GetValues(areaMarker, exerciseMarker));
                    
                    // Keeps only lines with exactly three ';'-separated parts; i advances only
                    // when nothing was removed.
                    for(int i=0; i < parsed.Count;)
                    {
                        if (parsed[i].Split(';').Length != 3)
                        {
                            Debug.Log("Abbreviations line without 3 parts: " + parsed[i]);
                            parsed.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    if (parsed.Count < 6)
                    {
                        Debug.LogError("Too less lines at marker " + exerciseMarker);
                    }
                    else
                    {
                        parsed.MultiListShuffle();
                        // Uses the shuffled lines in chunks of six, one variant per chunk. A
                        // remainder of fewer than six lines is dropped, so 15 valid lines give 2
                        // variants and leave 3 lines unused.
                        while (parsed.Count >= 6) 
                        {
                            try
                            {
                                List<string> variant = new List<string>();
                                for (int i = 0; i < 6; i++) { variant.Add(parsed[i]); }
                                variants.Add(new A1E11Variant(variant, exerciseMarker, scriptExerciseNo));
                            }
                            catch (System.Exception e)
                            {
                                Debug.LogError("Error at " + exerciseMarker + ": " + e.Message);
                            }
                            // The chunk is removed even when the constructor threw, so a bad chunk
                            // cannot stall the loop.
                            parsed.RemoveRange(0,6);
                        }
                    }
                    break;
                }
            default:
                {
                    Debug.LogError("Unknown exercise number: " + scriptExerciseNo.ToString());
                    break;
                }

        }
     
        variants.MultiListShuffle();

        return variants.Count;
    }

    /// <summary>
    /// Collects the words that need images, adding dropTargets only for exercise numbers below 13;
    /// exercises 13 and 18 request tile texts only. The image request then runs as a coroutine on
    /// TextParser.Instance.
    /// </summary>
    void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        if (scriptExerciseNo < 13)
        {
            foreach (string tw in CurrentVariant.dropTargets) { wordsNeededImagesFor.Add(tw); }
        }
        foreach (string tw in CurrentVariant.dragSources) { wordsNeededImagesFor.Add(tw); }

        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>
    /// Clears the play area and rebuilds it from top to bottom: headline, directions, answer grid,
    /// divider, tile grid and Finished button. Every height is a share of the play area height, and
    /// each of the three columns takes a third of the width between the borders.
    /// </summary>
    public override void ShowExercise()
    {
        Vector2 parentSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float imgDistY = 3;
        float headlineHeight = parentSize.y * 0.09f;
        float directionsHeight = parentSize.y * 0.103f;

        float dividerHeight = parentSize.y * 0.44f;

        float dividerMarkH = parentSize.y * 0.017f;

        float dragSrcHeight = parentSize.y * 0.24f;
        float finishButtonHeight = parentSize.y * 0.1f;
        float totalW = parentSize.x - 2 * LEFT_RIGHT_BORDER;
        float colW = totalW / 3f;
        int answRows = 3;
        int dragRows = 3;
        // Exercise 18 shrinks the answer area to 2 rows for its 6 slots and grows the drag area to
        // 4 rows for its 12 tiles.
        if(scriptExerciseNo == 18) { dividerHeight = parentSize.y * 0.33f; dragSrcHeight = parentSize.y * 0.37f; answRows = 2; dragRows = 4; }
        // Tiles and slots share one size, based on one drag row minus a 3-unit margin on each
        // side. For a play area 900 high, exercise 11 gets 900 × 0.24 / 3 − 6 = 66 and exercise 18
        // gets 900 × 0.37 / 4 − 6 = 77.25.
        Vector2 imgSize = new Vector2(colW - 2 * imgDistY, dragSrcHeight / dragRows - 2 * imgDistY);
        Vector2 posHead = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 sizeHead = new Vector2(parentSize.x - 2 * LEFT_RIGHT_BORDER, headlineHeight);

        Vector2 posDirs = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 sizeDirs = new Vector2(parentSize.x - 2 * LEFT_RIGHT_BORDER, directionsHeight);

        dropTargetImageColor = new Color32(255, 255, 255, 127);

        row3colTopLeft = new List<Vector2>();
        row5colTopLeft = new List<Vector2>();
        float colXPos = LEFT_RIGHT_BORDER;
        for (int colNo = 0; colNo < 3; colNo++)
        {
            row3colTopLeft.Add(new Vector2(colXPos, headlineHeight + directionsHeight));
            row5colTopLeft.Add(new Vector2(colXPos, headlineHeight + directionsHeight + dividerHeight + dividerMarkH));

            colXPos += colW;
        }

        // Removes every element left from the previous variant before the new ones are built.
        foreach (Transform t in playAreaRT.gameObject.transform) { GameObject.Destroy(t.gameObject); }

        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker), posHead, sizeHead, false, false, 25, aAlignment: neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker), posDirs, sizeDirs, true, false, 30, aAlignment: TextAnchor.MiddleCenter);

        firstTaskShowHint = false;
        // When the queue is empty it is refilled, and the start hint is switched on for the first
        // task of the new round.
        if (variants.Count == 0) { FillExercises(); firstTaskShowHint = true; }
        currentVariant = variants[0];

        Debug.Log("dropTargets: " + CurrentVariant.dropTargets[0] + ", " + CurrentVariant.dropTargets[1] + 
                  "    dragSources: " + CurrentVariant.dragSources[0] + ", " + CurrentVariant.dragSources[1] + 
                  "    index: " + CurrentVariant.sortIdx[0] + ", " + CurrentVariant.sortIdx[1]);

        // The shown variant is removed so the next call moves on. The Debug.Log above reads
        // entries 0 and 1 of each list.
        variants.RemoveAt(0);

        FillNeededWordsList();

        dropTargetImages.Clear();
        answerImages.Clear();
        dragSourceImages.Clear();

        // Vertical step between answer rows. Slot i sits in column i % 3 and row i / 3, so slot 7
        // is in column 1, row 2.
        float dragY = dividerHeight / answRows;
        for (int i = 0; i < answRows * 3; i++)
        {
            int col = i % 3;
            int row = i / 3;

            Vector2 textSize = imgSize;

            Image imgDt = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "AnswerImage" + i.ToString(), TextParser.Instance.headAppBgElements, new Vector2(row3colTopLeft[col].x + imgDistY, row3colTopLeft[col].y + imgDistY + (row * dragY)), imgSize, Color.white);
            answerImages.Add(imgDt);
            // The drop target sits directly below its answer image: the same top plus one image
            // height, with the margin subtracted instead of added.
            Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + i.ToString(), TextParser.Instance.headAppBgElements, new Vector2(row3colTopLeft[col].x + imgDistY, +row3colTopLeft[col].y - imgDistY + (row * dragY) + textSize.y), textSize, dropTargetImageColor);
            dropTargetImages.Add(img);

            textSize -= new Vector2(6, 6);
            // The label is inset 3 units and made 6 units smaller than its image, leaving a 3-unit
            // border all round. Slot i shows dropTargets[i].
            HA_UI_Helpers.CreateText(imgDt.gameObject, "AnswerText" + i.ToString(), CurrentVariant.dropTargets[i], new Vector2(3, 3), textSize, true, true, workAreaFontSize, TextAnchor.MiddleCenter);
        }

        HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "DividerImage", null, new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + dividerHeight), new Vector2(totalW, dividerMarkH), ColorCalc.SetSaturation(HABranding.mainColor, 0.2f));

        dragY = dragSrcHeight / dragRows;
        for (int i = 0; i < dragRows * 3; i++)
        {
            int col = i % 3;
            int row = i / 3;

            Vector2 textSize = imgSize;

            // The tile name ends with sortIdx[i], the slot it belongs to, and
            // OnFinishedButtonClicked parses the number back from there.
            Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.sortIdx[i].ToString(), TextParser.Instance.headAppBgElements, new Vector2(row5colTopLeft[col].x + imgDistY, row5colTopLeft[col].y + imgDistY + (row * dragY)), imgSize, Color.white);
            dragSourceImages.Add(img);
            textSize -= new Vector2(6, 6);
            HA_UI_Helpers.CreateText(img.gameObject, "QuestionText" + CurrentVariant.sortIdx[i].ToString(), CurrentVariant.dragSources[i], new Vector2(3, 3), textSize, true, true, workAreaFontSize, TextAnchor.MiddleCenter);
        }

        Vector2 finBtnSize = new Vector2(totalW, finishButtonHeight);
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TextParser.Instance.GetValue("Finished"), new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + dividerHeight + dividerMarkH + dragSrcHeight), finBtnSize, false, false, 50, TextAnchor.MiddleCenter, Color.white, true, null, OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false);
        EnableFinishedButton(false);

        FirstTaskShowHint();
        taskFinished = false;
     }

    /// <summary>
    /// Shows the drag hint only for the first task after a refill. It takes the first tile whose
    /// sortIdx names a real slot (tiles 6 to 11 in exercise 18 have none) and points from that
    /// tile's center to the slot's drop target. Any failure is only logged, so the exercise still
    /// starts.
    /// </summary>
    void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {

                int frstAnswer = 0;
                while (CurrentVariant.sortIdx[frstAnswer] >= dropTargetImages.Count) frstAnswer += 1;
                Vector2 dragCoords = dragSourceImages[frstAnswer].gameObject.GetCenterScreenCoors();
                Vector2 dropCoords = dropTargetImages[CurrentVariant.sortIdx[frstAnswer]].gameObject.GetCenterScreenCoors();
                ShowStartHint(dragCoords, dropCoords, false, false);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// Grades the layout: the tiles are sorted into reading order, and the i-th tile is correct
    /// when its name number equals i. The score passed to OnAnswerClicked is the percentage of
    /// correct slots, so 7 of 9 gives about 77.8, reported at the Finished button's center.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // A larger localPosition y is higher on screen, so rows come from the top and, within a
        // row, by smaller x. Two tiles count as one row only when their y values round to the same
        // whole number.
        dragSourceImages.Sort((Image i1, Image i2) => {
            int x1 = Mathf.RoundToInt(i1.gameObject.GetComponent<RectTransform>().localPosition.x);
            int x2 = Mathf.RoundToInt(i2.gameObject.GetComponent<RectTransform>().localPosition.x);
            int y1 = Mathf.RoundToInt(i1.gameObject.GetComponent<RectTransform>().localPosition.y);
            int y2 = Mathf.RoundToInt(i2.gameObject.GetComponent<RectTransform>().localPosition.y);
            if (y1 == y2) { return x1 - x2; }
            else { return y2 - y1; }
        });

        int cntRight = 0;
        for (int i = 0; i < answerImages.Count; i++)
        {
            // Only the first answerImages.Count tiles in reading order are graded, so in exercise
            // 18 the six lowest tiles are not counted.
            int answNo = int.Parse(dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
            if (i == answNo)
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                cntRight++;
            }
            else
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            }
        }
        Vector2 centerPos = finishedButton.gameObject.GetCenterScreenCoors();
        OnAnswerClicked(cntRight * 100f / (1f * answerImages.Count), centerPos);
    }

    /// <summary>
    /// True when exactly as many tiles are above the drag area's top line as there are answer
    /// slots. A tile counts when its anchoredPosition.y exceeds the negated top offset of the drag
    /// area. In exercise 18, exactly 6 of the 12 tiles must be moved up.
    /// </summary>
    public override bool AllAtDestination()
    {
        int count = 0;
        foreach (Image dst in dragSourceImages)
        {
            Vector2 touched = dst.gameObject.GetComponent<RectTransform>().anchoredPosition;
            if (touched.y > -row5colTopLeft[0].y) { count++; }
        }
        return (count == answerImages.Count);
    }
}
