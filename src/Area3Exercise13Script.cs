/*
 * Runs a word-building exercise. A variant supplies a group name and four words; their letters are
 * shuffled into draggable tiles that the player arranges into a two-by-two grid of letter slots.
 * ShowExercise takes the next variant, lays out the screen from fixed fractions of the play area
 * and shrinks the font until two tile lines fit. It then asks DrawDropTargets for the slots,
 * retrying with another variant when the words do not fit. OnObjectDropped moves each word's
 * placeholder to the slot where that word has been completed, and OnFinishedButtonClicked reads
 * the tiles in reading order, scores them against the correct words and redraws the solution.
 * Letters travel in object names: every tile and slot is named with a fixed prefix followed by its
 * letter, and the code recovers a letter by stripping that prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using HAExtensionMethods;

public class Area3Exercise13Script : CommonAreaExerciseScript
{
    public Area3Exercise13Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT,
        Action<float, Vector2> aOnAnswerClicked,
        Action<Vector2, Vector2, bool, bool> aShowStartHint)
        : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    { }

    #region properties

    /// <summary>
    /// Top-left corner of the tile band, in play-area coordinates with y growing downward. It is
    /// kept in a field because OnFinishedButtonClicked later redraws the solution words into this
    /// same band.
    /// </summary>
    private Vector2 dragSourceTopLeft;
    private Vector2 dragSourceSize;
    
    /// <summary>
    /// Top-left corner of the word-slot band. AllAtDestination compares each tile's height against
    /// its y to decide whether the tile has been moved into the slots.
    /// </summary>
    private Vector2 dropTargetTopLeft;
    private const int numDragLines = 2;

    /// <summary>
    /// The slot grid has this many rows and columns. DrawDropTargets walks it row by row, so slot
    /// index = row * numWordCols + column, which matches the order of completeWords. The variant
    /// takes 2 * 2 words, so it must agree with these counts.
    /// </summary>
    private const int numWordRows = 2;
    private const int numWordCols = 2;

    /// <summary>
    /// Shared size of every tile and every slot. The font-fitting loop in ShowExercise sets it to
    /// the largest measured letter plus 10 units of padding on each side.
    /// </summary>
    private Vector2 elementSize;

    private float LineHeight { get { return elementSize.y + BUTTON_BORDER; } }

    /// <summary>
    /// One list per word slot, in slot order, holding the rounded top-left positions of that word's
    /// letter slots. OnObjectDropped compares tile positions against these. When the solution is
    /// drawn, each list stays empty.
    /// </summary>
    private List<List<Vector2>> dropTargetPoss;
    /// <summary>
    /// Placeholder texts, one per word slot, kept in slot order. The list is null when images are
    /// switched off, and that skips all swapping in OnObjectDropped.
    /// </summary>
    private List<Text> imageBtnTexts;

    /// <summary>
    /// Name prefix for the placeholders; the word follows it, and OnObjectDropped strips the prefix
    /// to get the word back.
    /// </summary>
    private const string IMG_BTN_TEXT = "ImageButtonText";

    // True while no variant of the current refilled list could be laid out.
    private bool allRejectedSinceRefill = false;

    #endregion

    #region variants

    /// <summary>
    /// One parsed exercise line: the group name, the four words chosen for the slots, and all their
    /// letters in shuffled tile order.
    /// </summary>
    private class A3E13Variant : CommonVariant
    {
        public string groupName;
        public List<string> completeWords;
        public List<string> mixedLetters;

        public A3E13Variant(string aVariant)
            :base(aVariant)
        {
            List<string> wordParts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));

            // The first part is the group name and four words are taken below, so at least five
            // non-empty parts are needed. A shorter line throws, and FillExercises skips it.
            if (wordParts.Count < 5)
                throw new IndexOutOfRangeException(String.Format("we need at least 5 parts: {0}", aVariant));
            groupName = wordParts[0];
            wordParts.RemoveAt(0);
            // Shuffling before taking the first four words gives a different choice each time a
            // longer line is parsed. For example, "Fruit;apple;pear;fig;kiwi;plum" keeps Fruit as
            // the group and any four of the five fruits.
            wordParts.MultiListShuffle();
            completeWords = new List<string>();
            mixedLetters = new List<string>();
            for (int i = 0; i < 2 * 2; i++)
            {
                string actWord = wordParts[i];
                completeWords.Add(actWord);

                // Each character becomes its own tile, so a repeated letter produces repeated
                // tiles with identical names.
                for (int c = 0; c < actWord.Length; c++)
                {
                    mixedLetters.Add(actWord[c].ToString());
                }
            }
            // This shuffle decides which slot each word gets. The letter shuffle decides the tile
            // order in the drag band.
            completeWords.MultiListShuffle();
            mixedLetters.MultiListShuffle();
        }
    }

    private List<A3E13Variant> variants = new List<A3E13Variant>();

    private A3E13Variant CurrentVariant { get { return (A3E13Variant)currentVariant; }}

    /// <summary>
    /// Rebuilds the variant list from the parser's lines for this area and exercise, then shuffles
    /// it. It returns how many lines parsed successfully, which can be fewer than the number of
    /// lines.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();

        foreach (string actLine in TextParser.Instance.GetValues(areaMarker, exerciseMarker))
        {
            try
            {
                variants.Add(new A3E13Variant(actLine));
            }
            catch (Exception e) 
            {
                Debug.Log(e.Message);
            }
        }

        variants.MultiListShuffle();

        return variants.Count;
    }
    
    /// <summary>
    /// Hands the current words to the base class and starts the coroutine that requests images for
    /// them. The coroutine runs on the parser instance, not on this object.
    /// </summary>
    private void FillNeededWordsList()
    {
        wordsNeededImagesFor = CurrentVariant.completeWords;

        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    #endregion

    /// <summary>
    /// Builds the whole screen for the next variant. If the words are too wide for the tile band or
    /// the slots, it calls itself with the next variant.
    /// </summary>
    public override void ShowExercise()
    {
        firstTaskShowHint = false;

        //if there are no variants left, we re-create a new list with other words and show the hint at the start
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
            allRejectedSinceRefill = true;
        }

        // The variant is taken from the front and removed, so each one appears at most once per
        // fill, including ones rejected for size.
        currentVariant = variants[0];

        string debugText = "trying to build words ";
        foreach (string actWord in CurrentVariant.completeWords)
            debugText += actWord + ", ";
        Debug.Log(debugText);
        variants.RemoveAt(0);

        Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float contentWidth = playAreaSize.x - (2*LEFT_RIGHT_BORDER);

        Vector2 imgSize = new Vector2(10, 10);

        // The bands stack from the top: headline 9%, directions 16%, pattern 13%, tiles 25.5%,
        // slots 25.5% and button 10%, which adds up to 95% of the height.
        float headlineHeight = playAreaSize.y * 0.09f;
        Vector2 headlineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineSize = new Vector2(contentWidth, headlineHeight);

        float descriptionHeight = playAreaSize.y * 0.16f;
        Vector2 descriptionTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 descriptionSize = new Vector2(contentWidth, descriptionHeight);

        float patternHeight = playAreaSize.y * 0.13f;
        Vector2 patternTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + descriptionHeight);
        Vector2 patternSize = new Vector2(contentWidth, patternHeight);

        float dragSourceHeight = playAreaSize.y * 0.255f;
        dragSourceTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + descriptionHeight + patternHeight);
        dragSourceSize = new Vector2(contentWidth, dragSourceHeight);

        float dropTargetHeight = playAreaSize.y * 0.255f;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + descriptionHeight + patternHeight + dragSourceHeight);
        Vector2 dropTargetSize = new Vector2(contentWidth, dropTargetHeight);

        float finishedButtonHeight = playAreaSize.y * 0.1f;
        Vector2 finishedButtonTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + descriptionHeight + dragSourceHeight + patternHeight + dropTargetHeight);
        Vector2 finishedButtonSize = new Vector2(contentWidth, finishedButtonHeight);

        // Every child of the play area is destroyed first. A recursive retry therefore starts from
        // an empty area and does not stack a second screen on the first.
        playAreaRT.gameObject.transform.Cast<Transform>().ToList().ForEach(x => GameObject.Destroy(x.gameObject));

        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText",
            TextParser.Instance.GetValue(areaMarker, headlineMarker),
            headlineTopLeft,
            headlineSize,
            false, false, 25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);

        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText",
            TextParser.Instance.GetValue(areaMarker, directionsMarker),
            descriptionTopLeft,
            descriptionSize,
            true, false, 30, TextAnchor.MiddleCenter);

        // PATTERN TEXT
        workAreaFontSize = 30;

        Image descriptionImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "Pattern", TextParser.Instance.headAppBgElements,
            patternTopLeft, patternSize, new Color32(255, 255, 255, 127));

        // The pattern text from the parser is a format string, and the group name fills its
        // placeholder.
        HA_UI_Helpers.CreateText(descriptionImage.gameObject, "PatternText",
            String.Format(TextParser.Instance.GetValue(areaMarker, patternMarker), CurrentVariant.groupName),
            new Vector3(3, 3), patternSize - new Vector2(6, 6), true, false, workAreaFontSize, TextAnchor.MiddleCenter);

        // FINISHED BUTTON
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton",
            TextParser.Instance.GetValue("Finished"),
            finishedButtonTopLeft, finishedButtonSize,
            false, false, 50, TextAnchor.MiddleCenter, Color.white, true, null, OnFinishedButtonClicked);
        HABranding.BrandSelectable(this.finishedButton); 

        autoContinue = finishedButton.gameObject.AddAutoContinueToButton(false, true, 50, true);

        EnableFinishedButton(false);

        // DRAG WORDS

        workAreaFontSize = 40 + 1;

        // Shrinks the font one step at a time until two tile lines fit in the tile band, stopping
        // at size 10 even if they still do not fit. For example, a tallest letter of 50 gives
        // elementSize.y = 70.
        do
        {
            workAreaFontSize--;

            List<RectTransform> textREcts = new List<RectTransform>();
            foreach (string actLetter in CurrentVariant.mixedLetters)
            {
                Text actText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "Letter_" + actLetter, actLetter,
                    new Vector2(0, 0), new Vector2(100, 100), false, false, workAreaFontSize,
                    TextAnchor.MiddleCenter, FontStyle.Normal, true);
                textREcts.Add(actText.gameObject.GetComponent<RectTransform>());
            }
            // The canvas is forced to update so each text's sizeDelta reflects its rendered
            // content before it is measured.
            Canvas.ForceUpdateCanvases();
            Vector2 maxSize = new Vector2();

            foreach (RectTransform actRect in textREcts)
            {
                if (maxSize.x < actRect.sizeDelta.x) maxSize.x = actRect.sizeDelta.x;
                if (maxSize.y < actRect.sizeDelta.y) maxSize.y = actRect.sizeDelta.y;

                // The measuring texts exist only to get a size and are removed right away.
                GameObject.Destroy(actRect.gameObject);
            }
            elementSize = maxSize + 2 * imgSize;
        } while ((LineHeight * numDragLines) > dragSourceHeight && (workAreaFontSize > 10));

        List<int> iForLines = new List<int>();
        List<float> lineWidths = new List<float>();
        List<Vector2> dragSourceTopLefts = new List<Vector2>();
        for (int i = 0; i < numDragLines; i++)
        {
            // Letters are split evenly, and the first line takes the extra one when the count is
            // odd. For example, 15 letters give lines of 8 and 7.
            int numInLine = (CurrentVariant.mixedLetters.Count / numDragLines);
            if (CurrentVariant.mixedLetters.Count % numDragLines > i)
                numInLine++;
            iForLines.Add(numInLine);
            float actLineWidth = (elementSize.x * numInLine) + BUTTON_BORDER * (numInLine - 1);
            lineWidths.Add(actLineWidth);

            Vector2 sourcePieceSize = new Vector2(dragSourceSize.x, dragSourceSize.y / numDragLines);
            Vector2 sourcePieceTopLeft = dragSourceTopLeft + new Vector2(0, sourcePieceSize.y * i);
            // Centres the line in its half of the band. Half the leftover width shifts it right,
            // and half the leftover height shifts it down.
            sourcePieceTopLeft += new Vector2(sourcePieceSize.x - actLineWidth, sourcePieceSize.y - LineHeight) / 2;
            dragSourceTopLefts.Add(sourcePieceTopLeft);

            // A negative x means the line is wider than the band.
            if (sourcePieceTopLeft.x < 0)
            {
                Debug.LogError(CurrentVariant.groupName + ": words are too long, taking another group");
                // Retrying stops once a freshly refilled list has run out with no variant laid
                // out. allRejectedSinceRefill stays true until a layout succeeds, so the recursion
                // cannot go on forever.
                if (variants.Count > 0 || !allRejectedSinceRefill)
                    this.ShowExercise();
                return;
            }
        }

        // A false result means some word plus its placeholder is wider than half the play area.
        if (!DrawDropTargets(dropTargetSize, dropTargetTopLeft))
        {
            Debug.LogError(CurrentVariant.groupName + ": words are too long, taking another group");
            if (variants.Count > 0 || !allRejectedSinceRefill)
                this.ShowExercise();
            return;
        }

        dragSourceImages.Clear();
        int actLetterIndex = 0;
        for (int line = 0; line < numDragLines; line++)
        {
            // actLetterIndex keeps counting across lines, so the shuffled letters fill the first
            // line and then continue on the second.
            Vector2 actLetterTopLeft = dragSourceTopLefts[line];
            for (int letterNum = 0; letterNum < iForLines[line]; letterNum++)
            {
                string actLetter = CurrentVariant.mixedLetters[actLetterIndex];
                // The tile name is the drag prefix followed by the letter. Later steps read the
                // letter from this name, not from the text.
                Image actImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
                    DRAG_IMG_NAME + actLetter, TextParser.Instance.headAppBgElements, actLetterTopLeft,
                    elementSize, Color.white);
                dragSourceImages.Add(actImage);

                HA_UI_Helpers.CreateText(actImage.gameObject, "DragText" + actLetter, actLetter, new Vector3(3, 3),
                    elementSize - new Vector2(6, 6), false, false, workAreaFontSize);

                actLetterTopLeft += new Vector2(elementSize.x + BUTTON_BORDER, 0);
                actLetterIndex++;
            }
        }

        EnableFinishedButton(false);

        FirstTaskShowHint();

        taskFinished = false;
        // Clearing the flag here marks that a layout succeeded since the last refill.
        allRejectedSinceRefill = false;
    }

    /// <summary>
    /// Draws the four word slots and returns false if any word does not fit. With no wordIdxs it
    /// draws empty drop targets for play. With wordIdxs, slot i shows completeWords[wordIdxs[i]] as
    /// green solution letters at the given position.
    /// </summary>
    private bool DrawDropTargets(Vector2 targetSize, Vector2 targetTopLeft, List<int> wordIdxs = null)
    {
        int actCorrectWordIndex = 0;
        List<int> iForWords = new List<int>();
        List<float> contentWidths = new List<float>();
        List<Vector2> wordPositions = new List<Vector2>();

        dropTargetPoss = new List<List<Vector2>>();

        if (APHADataSaver.instance.current_APHA_Param.ShowImages)
            imageBtnTexts = new List<Text>();
        else
            imageBtnTexts = null;

        // First pass: only measures and positions, and creates no objects. This lets an early
        // false return leave the screen unchanged.
        for (int line = 0; line < numWordRows; line++)
        {
            for (int wordNum = 0; wordNum < numWordCols; wordNum++)
            {
                string actWord;
                if (wordIdxs == null)
                    actWord = CurrentVariant.completeWords[actCorrectWordIndex];
                else
                    actWord = CurrentVariant.completeWords[wordIdxs[actCorrectWordIndex]];

                int numLetters = actWord.Length;
                iForWords.Add(numLetters);
                // The width counts numLetters + 1 elements, one being the placeholder, plus a gap
                // between each pair. For example, a 4-letter word is 5 elements wide with 4 gaps.
                float actContentWidth = (elementSize.x * (numLetters + 1)) + BUTTON_BORDER * (numLetters);
                if (actContentWidth > (playAreaRT.rect.width / numWordCols))
                {
                    return false;
                }

                contentWidths.Add(actContentWidth);

                Vector2 sourcePieceSize = new Vector2(targetSize.x / numWordCols, targetSize.y / numWordRows);
                Vector2 sourcePieceTopLeft = targetTopLeft + new Vector2(sourcePieceSize.x * wordNum
                    , sourcePieceSize.y * line);
                // Centres the word in its grid cell in the same way the tile lines are centred.
                sourcePieceTopLeft += new Vector2(sourcePieceSize.x - actContentWidth, sourcePieceSize.y - LineHeight) / 2;
                wordPositions.Add(sourcePieceTopLeft);
                actCorrectWordIndex++;
            }
        }

        // Second pass: creates the placeholder and the letter slots in the same slot order as the
        // first pass.
        dropTargetImages.Clear();
        actCorrectWordIndex = 0;
        for (int line = 0; line < numWordRows; line++)
        {
            for (int wordNum = 0; wordNum < numWordCols; wordNum++)
            {
                List<Vector2> actDropTargets = new List<Vector2>();
                dropTargetPoss.Add(actDropTargets);

                string actWord;
                if (wordIdxs == null)
                    actWord = CurrentVariant.completeWords[actCorrectWordIndex];
                else
                    actWord = CurrentVariant.completeWords[wordIdxs[actCorrectWordIndex]];

                // Index -1 is the placeholder at the left of the word, so letter i sits i + 1
                // element widths to its right.
                for (int actLetterIndex = -1; actLetterIndex < actWord.Length; actLetterIndex++)
                {
                    Vector2 actLetterTopLeft = wordPositions[actCorrectWordIndex] +
                                               new Vector2((actLetterIndex + 1) * (elementSize.x + BUTTON_BORDER), 0);

                    if (actLetterIndex == -1)
                    {
                        // The placeholder's name ends with its word. OnObjectDropped uses that
                        // name to find the placeholder for an assembled word.
                        Text actText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, IMG_BTN_TEXT + actWord, "   ",
                            actLetterTopLeft, elementSize, false, true, workAreaFontSize,
                            TextAnchor.MiddleCenter, FontStyle.Normal, false, actWord);

                        if (imageBtnTexts != null)
                            imageBtnTexts.Add(actText);
                    }
                    else
                    {
                        string actLetter = actWord[actLetterIndex].ToString();

                        Image actImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
                            DROP_TARGET_IMG_NAME + (actLetter),
                            TextParser.Instance.headAppBgElements, actLetterTopLeft, elementSize, dropTargetImageColor);

                        if (wordIdxs == null)
                        {
                            // Positions are rounded so that OnObjectDropped can compare them
                            // exactly against rounded tile positions.
                            actDropTargets.Add(new Vector2(Mathf.RoundToInt(actLetterTopLeft.x), Mathf.RoundToInt(actLetterTopLeft.y)));

                            dropTargetImages.Add(actImage);
                        }
                        else
                        {
                            Text solutionText = HA_UI_Helpers.CreateText(actImage.gameObject, "SolutionText",
                                actLetter,
                                new Vector3(3, 3), elementSize - new Vector2(6, 6), false, false, workAreaFontSize);
                            solutionText.color = GlobalConst.HACOLOR_GREEN;
                        }
                    }
                }

                actCorrectWordIndex++;
            }
        }

        // Runs in both modes, so the image request is made again after the solution is drawn.
        FillNeededWordsList();
        return true;
    }

    /// <summary>
    /// On the first task after a refill, points a hint from the first tile to the first empty slot
    /// with the same letter. If no slot matches, the target stays at (0, 0).
    /// </summary>
    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                Vector2 dragCoords = dragSourceImages[0].gameObject.GetCenterScreenCoors();
                string searchString = dragSourceImages[0].gameObject.name;
                searchString = searchString.Remove(0, DRAG_IMG_NAME.Length);
                Vector2 targetCoords = new Vector2();
                foreach (Image actTarget in dropTargetImages)
                {
                    if (actTarget.gameObject.name.Remove(0, DROP_TARGET_IMG_NAME.Length) == searchString)
                    {
                        targetCoords = actTarget.gameObject.GetCenterScreenCoors();
                        break;
                    }
                }
                this.ShowStartHint(dragCoords, targetCoords, false, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    #region base overrides

    /// <summary>
    /// Evaluates the tiles, colours them, swaps the slots for the solution and reports the score
    /// together with the button position.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        //sort the dragable images
        dragSourceImages.Sort(delegate(Image i1, Image i2)
        {
            RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
            RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
            int x1 = Mathf.RoundToInt(rt1.localPosition.x);
            int x2 = Mathf.RoundToInt(rt2.localPosition.x);
            int y1 = Mathf.RoundToInt(rt1.localPosition.y);
            // Sorts the tiles into reading order. A larger y, which is higher on screen, comes
            // first, and equal rounded y falls back to x ascending. Tiles at (10,-50), (80,-50)
            // and (10,-120) therefore sort in that order.
            int yDiff = Mathf.RoundToInt(rt2.localPosition.y) - y1;
            if (yDiff == 0)
                return x1 - x2;
            return yDiff;
        });

        //get the words as build
        int imgNo = 0;
        List<string> resultWords = new List<string>();
        List<int> resultPointers = new List<int>();
        int wrongEntries = 0;
        // Takes tiles in reading order in runs as long as each slot's correct word. This matches
        // slot layout only when every tile sits in a slot, which AllAtDestination checks.
        for (int actWord = 0; actWord < CurrentVariant.completeWords.Count; actWord++)
        {
            string resultWord = "";
            for (int actLetter = 0; actLetter < CurrentVariant.completeWords[actWord].Length; actLetter++)
            {
                string actChar = dragSourceImages[imgNo].name;
                actChar = actChar.Remove(0, DRAG_IMG_NAME.Length);

                resultWord += actChar;
                imgNo++;
            }

            resultWords.Add(resultWord);
            // An exact match points at that correct word. Anything else gets -1 and counts as a
            // wrong entry.
            int resultPointer = CurrentVariant.completeWords.IndexOf(resultWord);
            resultPointers.Add(resultPointer);
            if (resultPointer == -1)
                wrongEntries++;
        }

        // Each pass assigns one unmatched built word to the correct word it shares the most
        // same-position letters with. Only correct words that nothing points to yet are
        // considered.
        for (int i = 0; i < wrongEntries; i++)
        {
            //check words and find best matches
            //find most hits

            List<List<int>> hitsForEachWord = new List<List<int>>();
            for (int actResultWord = 0; actResultWord < resultPointers.Count; actResultWord++)
            {
                List<int> actHitsForEachWord = new List<int>();
                hitsForEachWord.Add(actHitsForEachWord);
                for (int actCorrectWord = 0; actCorrectWord < CurrentVariant.completeWords.Count; actCorrectWord++)
                {
                   
                    // Pairs that are already taken score -1, so they can never beat a real count,
                    // even a count of 0.
                    if ((resultPointers[actResultWord] == -1) && (resultPointers.IndexOf(actCorrectWord) == -1))
                    {
                        int actHits = CountMatchingLetters(CurrentVariant.completeWords[actCorrectWord],
                            resultWords[actResultWord]);
                        actHitsForEachWord.Add(actHits);
                    }
                    else
                        actHitsForEachWord.Add(-1);
                }
            }

            int bestHits = -1;
            int bestResultIndex = -1;
            int bestCorrectIndex = -1;
            for (int resultIndex = 0; resultIndex < hitsForEachWord.Count; resultIndex++)
            {
                for (int correctIndex = 0; correctIndex < hitsForEachWord[resultIndex].Count; correctIndex++)
                {
                    // The strict comparison keeps the first pair on ties. Because bestHits starts
                    // at -1, a pair with zero hits is still assigned.
                    if (bestHits < hitsForEachWord[resultIndex][correctIndex])
                    {
                        bestHits = hitsForEachWord[resultIndex][correctIndex];
                        bestResultIndex = resultIndex;
                        bestCorrectIndex = correctIndex;
                    }
                }

            }

            resultPointers[bestResultIndex] = bestCorrectIndex;
        }

        int numOkChars = 0;
        imgNo = 0;
        for (int actPointerIndex = 0;
            actPointerIndex < resultPointers.Count;
            actPointerIndex++)
        {
            // Each tile is now compared letter by letter with the word its slot was matched to. A
            // green tile adds one point and a red tile adds none.
            string correctWord = CurrentVariant.completeWords[resultPointers[actPointerIndex]];
            for (int actCorrectChar = 0; actCorrectChar < correctWord.Length; actCorrectChar++)
            {
                if (dragSourceImages[imgNo].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) ==
                    correctWord[actCorrectChar].ToString())
                {
                    dragSourceImages[imgNo].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                    numOkChars++;
                }
                else
                {
                    dragSourceImages[imgNo].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
                }

                imgNo++;
            }
        }

        // The empty slots are removed so the solution can be drawn without them.
        for (int i = 0; i < dropTargetImages.Count; i++)
        {
            GameObject.Destroy(dropTargetImages[i].gameObject);
        }
        // The solution goes into the tile band, in the order of resultPointers, so each correct
        // word lines up with the word the player built.
        DrawDropTargets(dragSourceSize, dragSourceTopLeft, resultPointers);

        Vector2 buttonPosition = finishedButton.gameObject.GetCenterScreenCoors();

        // Score as the percentage of green tiles. For example, 12 of 15 gives 80.
        OnAnswerClicked(numOkChars * 100 / (float)dragSourceImages.Count, buttonPosition);
    }

    /// <summary>
    /// Counts positions where both strings have the same character, up to the shorter length. For
    /// example, "pera" against "pear" gives 2.
    /// </summary>
    private int CountMatchingLetters(string s1, string s2)
    {
        int minLength = Mathf.Min(s1.Length, s2.Length);
        int numMatches = 0;
        for (int idx = 0; idx < minLength; idx++)
        {
            if (s1[idx] == s2[idx])
                numMatches++;
        }

        return numMatches;
    }

    /// <summary>
    /// Returns true only when every tile lies below the top of the slot band, allowing 1 unit of
    /// tolerance.
    /// </summary>
    public override bool AllAtDestination()
    {
        bool allAtDest = true;
        foreach (Image actSourceImage in dragSourceImages)
        {
            // anchoredPosition.y is the negated top-left y, so a tile counts as still in the tile
            // band while it sits higher than -dropTargetTopLeft.y + 1.
            if (actSourceImage.gameObject.GetComponent<RectTransform>().anchoredPosition.y - 1 >= -dropTargetTopLeft.y)
            {
                allAtDest = false;
                break;
            }
        }

        return allAtDest;
    }

    /// <summary>
    /// After a drop, when placeholders exist, it assembles the letters currently in each slot. For
    /// the first complete word whose placeholder is in another slot, it swaps the two placeholders.
    /// </summary>
    public override void OnObjectDropped(RectTransform droppedObject)
    {
        List<string> assembledWords = new List<string>();

        if (imageBtnTexts != null && dropTargetPoss != null && dropTargetPoss.Count > 0)
        {
            //put words together
            for (int wordIdx = 0; wordIdx < dropTargetPoss.Count; wordIdx++)
            {
                List<Vector2> actDropTargets = dropTargetPoss[wordIdx];
                if (actDropTargets != null && actDropTargets.Count > 0)
                {
                    string actWord = "";
                    for (var posIdx = 0; posIdx < actDropTargets.Count; posIdx++)
                    {
                        // An underscore marks an empty letter slot, which keeps that word from
                        // counting as complete.
                        string letter = "_";
                        foreach (var draggable in dragSourceImages)
                        {
                            RectTransform rT = draggable.gameObject.GetComponent<RectTransform>();
                            if (rT != null)
                            {
                                // The y is negated to turn the anchored position back into the
                                // top-left coordinates stored in dropTargetPoss.
                                Vector2 pos = new Vector2(Mathf.RoundToInt(rT.anchoredPosition.x),
                                    -Mathf.RoundToInt(rT.anchoredPosition.y));
                                if (pos == actDropTargets[posIdx])
                                {
                                    letter = draggable.name.Remove(0, DRAG_IMG_NAME.Length);
                                    break;
                                }

                            }
                        }

                        actWord += letter;
                    }

                    assembledWords.Add(actWord);
                }
            }

            for (var assembledWordIdx = 0; assembledWordIdx < assembledWords.Count; assembledWordIdx++)
            {
                //only process complete words
                if (assembledWords[assembledWordIdx].IndexOf('_') == -1)
                {
                    // The search skips the placeholder already at this slot's index, so a word
                    // already in place causes no swap.
                    for (var imgTxtIdx = 0; imgTxtIdx < imageBtnTexts.Count; imgTxtIdx++)
                    {
                        //find text with word content
                        if ((imageBtnTexts[imgTxtIdx].name.Remove(0, IMG_BTN_TEXT.Length) ==
                             assembledWords[assembledWordIdx]) && (imgTxtIdx != assembledWordIdx))
                        {
                            //swap text position if it isn't the current one
                            RectTransform actTextRt = imageBtnTexts[imgTxtIdx].gameObject.GetComponent<RectTransform>();
                            RectTransform actWordRt = imageBtnTexts[assembledWordIdx].gameObject
                                .GetComponent<RectTransform>();
                            Vector2 tempPosition = actTextRt.anchoredPosition;
                            actTextRt.anchoredPosition = actWordRt.anchoredPosition;
                            actWordRt.anchoredPosition = tempPosition;

                            // Re-sorting by position restores the rule that placeholder index
                            // equals slot index, which the index check above relies on.
                            imageBtnTexts.Sort(delegate(Text i1, Text i2)
                            {
                                RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
                                RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
                                int x1 = Mathf.RoundToInt(rt1.localPosition.x);
                                int x2 = Mathf.RoundToInt(rt2.localPosition.x);
                                int y1 = Mathf.RoundToInt(rt1.localPosition.y);
                                int yDiff = Mathf.RoundToInt(rt2.localPosition.y) - y1;
                                if (yDiff == 0)
                                    return x1 - x2;
                                return yDiff;
                            });

                            // Only one swap is made per drop; any other completed word is handled
                            // on a later drop.
                            return;
                        }

                    }
                }
            }
        }
    }

    #endregion
}
