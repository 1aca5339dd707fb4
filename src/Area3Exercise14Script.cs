/*
 * Runs a sentence-building drag exercise: each variant holds three sentences cut at hyphens into
 * two or three columns, and the player drags the shuffled leading parts into grid cells next to
 * the fixed last parts. FillExercises parses the text lines into variants, and ShowExercise takes
 * the next one, lays out the play area and creates the drop cells and draggable words. The image
 * names encode column and sentence index, and DoDropObject and OnFinishedButtonClicked later read
 * those names back. ShowExercise must run before the drop, finish and AllAtDestination handlers,
 * because it sets the current variant and the drag-area geometry they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using HAExtensionMethods;

public class Area3Exercise14Script: CommonAreaExerciseScript {
    const int NUM_SENTENCES = 3;

    /// <summary>
    /// Both are set in ShowExercise; OnFinishedButtonClicked uses them to place solution rows and
    /// AllAtDestination uses the top-left to tell unmoved words from placed ones.
    /// </summary>
    private Vector2 dragAreaTopLeft, dragAreaRowSize;

    List<A3E14Variant> variants = new List<A3E14Variant>();

    public Area3Exercise14Script(APHAConst.TargetArea aArea, int aExerciseNo,
                                 bool aNeglectRight, RectTransform aPlayAreaRT,
                                 Action<float, Vector2> aOnAnswerClicked,
                                 Action<Vector2, Vector2, bool, bool> aShowStartHint)
        : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT,
              aOnAnswerClicked, aShowStartHint) {
    }

    /// <summary>
    /// Casts the base class's currentVariant, so it is only valid after ShowExercise has assigned
    /// an A3E14Variant.
    /// </summary>
    private A3E14Variant CurrentVariant {
        get {
            return (A3E14Variant) currentVariant;
        }
    }

    /// <summary>
    /// A line that the variant constructor rejects is logged and skipped, so the returned count can
    /// be lower than the number of text lines.
    /// </summary>
    public override int FillExercises() {
        variants.Clear();
        var lines = TextParser.Instance.GetValues(areaMarker, exerciseMarker);
        foreach (var line in lines) {
            try {
                var variant = new A3E14Variant(line, scriptExerciseNo);
                variants.Add(variant);
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }
        variants.MultiListShuffle();
        return variants.Count;
    }

    /// <summary>
    /// Goes through all three rows and every column, the fixed last one included, and collects only
    /// the parts that carry an image part; the image request then runs as a coroutine hosted by
    /// TextParser.Instance.
    /// </summary>
    void FillNeededWordsList() {
        wordsNeededImagesFor = new List<string>();
        for (var i = 0; i < NUM_SENTENCES; i++) { //row
            for (var j = 0; j < CurrentVariant.numCols; j++) { //col
                AddWordToNeededImages(CurrentVariant.colParts[j][i]);
            }
        }
        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    void AddWordToNeededImages(string aPart) {
        string word, imagepart;
        HA_UI_Helpers.DivideIntoWordAndImagepart(aPart, out word, out imagepart);
        if (!string.IsNullOrEmpty(imagepart)) {
            wordsNeededImagesFor.Add(imagepart);
        }
    }

    public override void ShowExercise() {
        firstTaskShowHint = false;
        // Once the queue is empty it is refilled and reshuffled, and the start hint is shown again
        // for the first task of the new round.
        if (variants.Count == 0) { //alle Aufgaben wurden schon angezeigt    
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];
        string solu = "build sentence: ";
        for (var i = 0; i < CurrentVariant.numCols; i++) {
            solu += CurrentVariant.colParts[i][0] + " ";
        }
        Debug.Log(solu);
        // The variant is taken off the queue only after CurrentVariant is set, because
        // FillNeededWordsList and the layout below read CurrentVariant.
        variants.RemoveAt(0);
        FillNeededWordsList();

        //calculate Coordinates and Sizes
        Vector2 playAreaSize = playAreaRT.GetSize();
        // The vertical bands add up to 0.99 of the play area. With a height of 1000 the bands are:
        // headline 0–90, directions 90–240, drop grid 240–565, drag area 565–890 and button
        // 890–990.
        float GRAPHIC_HEIGHT = playAreaSize.y * 0.09f;
        float BUTTON_HEIGHT = playAreaSize.y * 0.1f;
        float FROM_DIRECTIONS_TEXT = playAreaSize.y * 0.15f;
        float TO_DROPPABLE_AREA = playAreaSize.y * 0.325f;
        float TO_DRAGGABLE_AREA = playAreaSize.y * 0.325f;
        float sideWidth = playAreaSize.x - 2 * LEFT_RIGHT_BORDER;
        BUTTON_BORDER = 2;
        //textsizes for auto assigning
        Vector2 headlineAreaTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 textHeadlineSize = new Vector2(sideWidth, GRAPHIC_HEIGHT);
        Vector2 directionsAreaTopLeft = new Vector2(LEFT_RIGHT_BORDER, GRAPHIC_HEIGHT);
        Vector2 textDirectionSize = new Vector2(sideWidth, FROM_DIRECTIONS_TEXT);
        Vector2 dropAreaTopLeft = new Vector2(LEFT_RIGHT_BORDER, GRAPHIC_HEIGHT + FROM_DIRECTIONS_TEXT);
        Vector2 workAreaSize = new Vector2(sideWidth, TO_DROPPABLE_AREA);
        dragAreaTopLeft = new Vector2(LEFT_RIGHT_BORDER, GRAPHIC_HEIGHT + FROM_DIRECTIONS_TEXT + TO_DROPPABLE_AREA);
        Vector2 dragAreaSize = new Vector2(sideWidth, TO_DRAGGABLE_AREA);
        Vector2 finishedTopLeft = new Vector2(LEFT_RIGHT_BORDER, GRAPHIC_HEIGHT + FROM_DIRECTIONS_TEXT + TO_DROPPABLE_AREA + TO_DRAGGABLE_AREA);
        Vector2 finishedSize = new Vector2(sideWidth, BUTTON_HEIGHT);
        // The width is split across all columns, the fixed last one included, so the drag sources
        // (one column fewer) line up under their drop cells.
        float dropTargetWidth = sideWidth / CurrentVariant.numCols;
        //delete old playarea
        foreach (Transform child in playAreaRT.gameObject.transform) {
            GameObject.Destroy(child.gameObject);
        }
        // show headline and instructions
        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText",
            TextParser.Instance.GetValue(areaMarker, headlineMarker),
            headlineAreaTopLeft, textHeadlineSize, false, false, 25,
                                                neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText",
            TextParser.Instance.GetValue(areaMarker, directionsMarker),
            directionsAreaTopLeft, textDirectionSize, true, false, 30, TextAnchor.MiddleCenter);

        //dropTargets
        //dropTargets auf denen wörter abgelegt werden können: 
        dropTargetImages.Clear();
        float lineHeight = workAreaSize.y / NUM_SENTENCES; //height of lines != sections(dropTargetWidth)   
        var imgSize = new Vector2(dropTargetWidth, lineHeight);
        for (var i = 0; i < 3; i++) {
            for (var j = 0; j < CurrentVariant.numCols; j++) {
                // Cells are added row by row with numCols-1 drop cells per row, and
                // FirstTaskShowHint depends on that order to index dropTargetImages.
                var topLeft = dropAreaTopLeft + new Vector2(j * dropTargetWidth, i * lineHeight);
                if (j < CurrentVariant.numCols - 1) { //beim letzten sind words schon vorgegeben
                    // Name part 1 is the column, which DoDropObject compares with the dragged
                    // word's column.
                    var dropTargetImageName = string.Format("{0}_{1}_{2}", DROP_TARGET_IMG_NAME, j, i);
                    Image dropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
                        dropTargetImageName, TextParser.Instance.headAppBgElements, topLeft, imgSize, dropTargetImageColor);
                    dropTargetImages.Add(dropTargetImage);
                } else {
                    // The last column is not a drop target; it shows that row's ending as plain
                    // text on a white background.
                    var rightBackImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
                        "RightPartImage" + i, TextParser.Instance.headAppBgElements, topLeft, imgSize, Color.white);
                    HA_UI_Helpers.CreateText(rightBackImage.gameObject, "RightPartText" + i,
                        CurrentVariant.colParts[j][i],
                        new Vector2(3, 3), imgSize - new Vector2(6, 6),
                        false, false, workAreaFontSize,
                        TextAnchor.MiddleLeft);
                }
            }
        }

        //dragObjects
        dragSourceImages.Clear();
        dragAreaRowSize = new Vector2(dragAreaSize.x, dragAreaSize.y / 3);
        imgSize = new Vector2(dropTargetWidth, dragAreaRowSize.y);
        for (var i = 0; i < 3; i++) {
            for (var j = 0; j < CurrentVariant.numCols - 1; j++) {
                var topLeft = dragAreaTopLeft + new Vector2(j * dropTargetWidth, i * dragAreaRowSize.y);
                // The third name part is the sentence the word really belongs to;
                // OnFinishedButtonClicked compares it with the row the word ends up in.
                string sortStr = CurrentVariant.sortIndexes[j][i].ToString();
                var wordImageName = string.Format("{0}_{1}_{2}", DRAG_IMG_NAME, j, sortStr);
                Image wordImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
                    wordImageName, TextParser.Instance.headAppBgElements, topLeft, imgSize, Color.white);
                dragSourceImages.Add(wordImage);
                HA_UI_Helpers.CreateText(wordImage.gameObject, "SourceText" + sortStr,
                    CurrentVariant.colParts[j][i],
                    new Vector2(3, 3),
                    imgSize - new Vector2(6, 6),
                    false, false,
                    workAreaFontSize, j == 0 ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
            }
        }

        // FinishedButton
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton",
                            TextParser.Instance.GetValue("Finished"),
                            finishedTopLeft,
                            finishedSize, false, false, 50, TextAnchor.MiddleCenter, Color.white, true, null,
                            OnFinishedButtonClicked);

        HABranding.BrandSelectable(finishedButton);
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false);
        // The button starts disabled and is enabled elsewhere, outside this file.
        EnableFinishedButton(false);

        FirstTaskShowHint();
        taskFinished = false;
    }

    /// <summary>
    /// Accepts a drop only when name part 1, the column, matches on both objects. For example, a
    /// word named ..._0_2 may go onto cell ..._0_1 but not onto ..._1_1. A drop outside any target,
    /// or onto another column, sets fastDragReturn and returns false.
    /// </summary>
    public override bool DoDropObject(RectTransform draggedObject, RectTransform droppedObject, out bool fastDragReturn) {
        string[] draggedNameParts = draggedObject.gameObject.name.Split('_');
        if (droppedObject != null) {
            string[] droppedObjectNameParts = droppedObject.gameObject.name.Split('_');
            fastDragReturn = draggedNameParts[1] != droppedObjectNameParts[1]; //different column
        } else {
            fastDragReturn = true;
        }
        return !fastDragReturn;
    }

    void FirstTaskShowHint() {
        if (firstTaskShowHint) {
            try {
                var start = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[0].gameObject); //Pfeil von der ersten Drag-Source aus
                // Drop cells are stored row-major with numCols-1 per row, so row*(numCols-1) is
                // column 0 of a row. With three columns and sortIndexes[0][0] = 2 this is index 4,
                // the first cell of the third row. The arrow starts at the first drag source,
                // which is row 0, column 0.
                var target = HA_UI_Helpers.GetCenterScreenCoors(dropTargetImages[CurrentVariant.sortIndexes[0][0] * (CurrentVariant.numCols - 1)].gameObject); // auf ersten richtigen Drop Target
                ShowStartHint(start, target, false, false);
            } catch (Exception e) {
                Debug.LogError(e.Message);
            }
        }
    }

    public override void OnFinishedButtonClicked() {
        taskFinished = true;
        EnableFinishedButton(false);

        // Sorts top to bottom (a larger local y comes first), so each consecutive run of numCols-1
        // images forms one screen row.
        dragSourceImages.Sort((i1, i2) => {
            RectTransform r1 = i1.gameObject.GetComponent<RectTransform>();
            RectTransform r2 = i2.gameObject.GetComponent<RectTransform>();
            return r2.localPosition.y.CompareTo(r1.localPosition.y);
        });
        var numCorr = 0;
        for (var i = 0; i < dragSourceImages.Count; i++) {
            var objNameParts = dragSourceImages[i].gameObject.name.Split('_');
            var col = int.Parse(objNameParts[2]);
            // i/(numCols-1) gives the row an image now sits in. With three columns, images 2 and 3
            // are in row 1 and are green only if their stored sentence index is 1.
            if (i / (CurrentVariant.numCols - 1) == col) {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                numCorr++;
            } else {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            }
        }
        // The empty drop cells are removed before the solution rows are drawn.
        foreach (Image dropTargetImage in dropTargetImages) {
            GameObject.Destroy(dropTargetImage.gameObject);
        }
        dropTargetImages.Clear();
        for (var i = 0; i < NUM_SENTENCES; i++) {
            // Solutions are drawn in the drag-area rows, under the grid the player filled.
            Vector2 topLeft = dragAreaTopLeft + new Vector2(0, i * dragAreaRowSize.y);
            string strLast = CurrentVariant.colParts[CurrentVariant.numCols - 1][i];
            string solStr = null;
            foreach (string solLine in CurrentVariant.solutions) {
                // The matching full sentence is the first solution line that contains this row's
                // fixed ending as a substring. If none matches, the row gets no solution text.
                if (solLine.IndexOf(strLast) > -1) {
                    solStr = solLine;
                    break;
                }
            }
            if (solStr != null) {
                Text textObj = HA_UI_Helpers.CreateText(playAreaRT.gameObject,
                            "SolutionText",
                            TextMarker.EraseImageTags(solStr),
                            topLeft,
                            dragAreaRowSize, false, false, workAreaFontSize, TextAnchor.MiddleLeft);
                textObj.color = GlobalConst.HACOLOR_GREEN;
            }
        }
        var finishedBtnCoords = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
        // The score is a percentage. For example, 4 of 6 words correct gives 4*100/6 ≈ 66.7. The
        // 1f factor makes the division floating point.
        OnAnswerClicked(numCorr * 100 / (1f * dragSourceImages.Count), finishedBtnCoords);
    }

    public override bool AllAtDestination() {
        bool erg = true;
        foreach (Image wordImage in dragSourceImages) {
            // The negated anchored y is compared with the top-down layout offset. Any word still
            // at or below the drag area's top (with one unit of slack) means the task is not yet
            // complete.
            if ((-wordImage.gameObject.GetComponent<RectTransform>().anchoredPosition.y) > (dragAreaTopLeft.y - 1)) {
                erg = false;
                break;
            }
        }
        return erg;
    }






    /// <summary>
    /// Parses one text line of three ';'-separated sentences. It keeps, per column, the parts in
    /// colParts and the index of the sentence each part came from in sortIndexes.
    /// </summary>
    private class A3E14Variant: CommonVariant {
        public int numCols;
        public List<List<string>> colParts = new List<List<string>>();
        public List<string> solutions = new List<string>();
        public List<List<int>> sortIndexes = new List<List<int>>();

        public A3E14Variant(string aVariant, int exerciseNo): base(aVariant) {
            var parts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
            // The count is taken after empty entries are dropped, so trailing or doubled
            // separators do not count as sentences.
            if (parts.Count != NUM_SENTENCES) {
                throw new IndexOutOfRangeException("3 sentences needed at task: " + aVariant);
            }
            // Exercise 14 splits each sentence in two; every other exercise number splits it in
            // three.
            numCols = exerciseNo == 14 ? 2 : 3;
            for (var i = 0; i < numCols; i++) {
                colParts.Add(new List<string>());
                sortIndexes.Add(new List<int>());
            }
            for (var i = 0; i < parts.Count; i++) {
                var fullSentence = parts[i].Trim();
                // verison w/o glue should be first option by default
                string fullSentencePlain = TextMarker.DeleteEverythingBetween(fullSentence,
                    TextParser.SECOND_VERSION_START_MARKER,
                    TextParser.SECOND_VERSION_END_MARKER);
                if (fullSentence != fullSentencePlain) {
                    fullSentence = fullSentencePlain;
                }

                var chars = fullSentence.ToCharArray();

                // The solution text is the sentence with hyphens turned into spaces, for example
                // "Der Hund-bellt-laut" becomes "Der Hund bellt laut".
                for (int j = 0; j < chars.Length; j++) {
                    if (chars[j] == '-') {
                        chars[j] = ' ';
                    }
                }
                var solLine = new string(chars);
                solutions.Add(solLine);

                if (string.IsNullOrEmpty(fullSentence)) {
                    throw new IndexOutOfRangeException("empty sentence found: " + aVariant);
                }
                // Each part is trimmed and empty parts are dropped, so "a--b" yields ["a", "b"].
                // The result must then have exactly numCols parts; otherwise the whole variant is
                // rejected.
                var existingParts = new List<string>(fullSentence.Split('-'));
                var j2 = 0;
                while (j2 < existingParts.Count) {
                    existingParts[j2] = existingParts[j2].Trim();
                    if (string.IsNullOrEmpty(existingParts[j2])) {
                        existingParts.RemoveAt(j2);
                    } else {
                        j2++;
                    }
                }
                if (existingParts.Count != numCols) {
                    throw new IndexOutOfRangeException("not enough parts, '-' not found or wrong position: " + fullSentence);
                }
                for (var j = 0; j < numCols; j++) {
                    colParts[j].Add(existingParts[j]);
                    // Before shuffling, sortIndexes[j][i] equals i, which records which sentence
                    // the part at that position belongs to.
                    sortIndexes[j].Add(i);
                }
            }
            // The lists are passed to the MultiListShuffle extension. Each draggable column is
            // passed together with its sortIndexes so that the grading can still find each part's
            // sentence.
            if (exerciseNo == 14) {
                HAExtensions.MultiListShuffle(colParts[0], colParts[1]);
                HAExtensions.MultiListShuffle(colParts[0], sortIndexes[0]);
            } else {
                HAExtensions.MultiListShuffle(colParts[0], colParts[1], colParts[2]);
                HAExtensions.MultiListShuffle(colParts[0], sortIndexes[0]);
                HAExtensions.MultiListShuffle(colParts[1], sortIndexes[1]);
            }
        }
    }
}
