/*
 * Runs a fill-in-the-missing-letters exercise. Each variant is a group name plus at least eight
 * words. Eight of the words are kept and about half the letters of each are blanked, and the
 * removed letters are gathered in word order. ShowExercise takes the next variant and builds the
 * screen: headline, directions and group name, then a four-by-two grid of word containers with one
 * drop target per blank, and below them a shuffled grid of draggable letters. The font size
 * shrinks until everything fits. When the finished button is clicked, the dragged letters are read
 * back in reading order and compared with the static lettersOriginalOrder, which ShowExercise
 * fills before shuffling, so ShowExercise must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Exercise 16: fill in the missing letters of words
/// </summary>
public class Area1Exercise16Script : CommonAreaExerciseScript
{
    /// <summary>
    /// One parsed variant: the group name, eight raw words, their blanked screen forms and the
    /// removed letters in word and position order.
    /// </summary>
    private class A1E16Variant : CommonVariant
    {
        public string groupName;
        public List<string> fullWords = new List<string>();
        public List<string> spacedWords = new List<string>();
        public List<char> letters = new List<char>();

        public A1E16Variant(string aVariant, int exerciseNo) : base(aVariant)
        {
            // The variant text is split on semicolons, then trimmed and stripped of empty items,
            // so stray separators do not count as words.
            List<string> allItems = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(new char[] { ';' })));

            // Nine items are the group name plus eight words; fewer throws, and FillExercises logs
            // and skips that variant.
            if (allItems.Count < 9) throw new IndexOutOfRangeException("9 words needed at task: " + aVariant);

            groupName = allItems[0];
            allItems.RemoveAt(0);

            // number and items to WORK with must be shuffled here
            allItems.MultiListShuffle();

            while (allItems.Count > 8) allItems.RemoveAt(0);

            // After the shuffle and trimming from the front, exactly eight words remain, e.g.
            // twelve words lose four; both lists start as copies of them.
            fullWords = new List<string>(allItems);
            spacedWords = new List<string>(allItems);
            for (int i = 0; i < spacedWords.Count; i++)
            {
                // spacedWords holds the screen form, while fullWords keeps the raw text and is
                // passed through TextMarker.GetScreen wherever it is shown or measured.
                spacedWords[i] = TextMarker.GetScreen(spacedWords[i]); // allow for emphasizing

                // replace chars with underscore
                string word;
                // Positions and letters for one attempt; both are cleared at the start of every
                // retry so a rejected attempt leaves nothing behind.
                List<int> indexes = new List<int>();
                List<char> lettersCurrentWord = new List<char>();
                // The whole choice of blanks is redone with fresh random positions whenever the
                // result holds three adjacent underscores.
                do
                {
                    indexes.Clear();
                    lettersCurrentWord.Clear();
                    word = spacedWords[i];
                    // Blanks word.Length/2 positions with integer division, e.g. a seven-character
                    // word gets three blanks and a one-character word none; each position is
                    // distinct and never a space.
                    for (int ii = 0; ii < word.Length/2; ii++)
                    {
                        int next;
                        do
                        {
                            next = UnityEngine.Random.Range(0, word.Length);
                        } while(indexes.IndexOf(next) > -1 || word[next] == ' ');

                        indexes.Add(next);
                    }

                    // Ascending order makes the removed letters come out left to right, the order
                    // the finish check expects.
                    indexes.Sort((i1, i2) => i1 - i2);

                    for (int ii = 0; ii < indexes.Count; ii++)
                    {
                        int next = indexes[ii];
                        lettersCurrentWord.Add(word[next]);

                        // Each character is swapped for one underscore, so the length stays the
                        // same and the other indexes stay valid.
                        word = word.Remove(next, 1);
                        word = word.Insert(next, "_");

                    }
                } while(word.IndexOf("___") > -1); // prevent three or more adjacent underscores

                spacedWords[i] = word;
                // Letters from all eight words are appended in word order into one list.
                letters.AddRange(lettersCurrentWord);
            }
        }

        /// <summary>
        /// Number of words in the variant, one row entry per word.
        /// </summary>
        public int NumRows => fullWords.Count;

    }


    private float letterHeightThrink;

    /// <summary>
    /// Per word container, the letter and drop-target transforms that ShiftTextpartsByWidth
    /// re-centres; index i belongs to wordContainers[i].
    /// </summary>
    private List<List<RectTransform>> letterAndPlaceRTs;

    List<Image> answerImages = new List<Image>();
    /// <summary>
    /// One container image per word, in the grid order used in ShowExercise.
    /// </summary>
    List<Image> wordContainers = new List<Image>();

    /// <summary>
    /// Name prefixes: a text whose name starts with either one has its font size changed by
    /// ShiftTextpartsByWidth.
    /// </summary>
    readonly string ANSWER_TEXT_LEFT = "AnswerTextLeft";
    readonly string ANSWER_TEXT_RIGHT = "AnswerTextRight";

    /// <summary>
    /// Parsed variants, used from the front and refilled by ShowExercise once empty.
    /// </summary>
    private List<A1E16Variant> variants = new List<A1E16Variant>();

    /// <summary>
    /// The blanked letters in their true order, copied before the shuffle; the finish check
    /// compares against it.
    /// </summary>
    public static List<char> lettersOriginalOrder;

    /// <summary>
    /// Layout values kept from ShowExercise for OnFinishedButtonClicked and AllAtDestination.
    /// </summary>
    Vector2 dragTopLeft;
    List<Vector2> dropColTopLeft;
    float allWidth;
    float dropHeight;
    float dragHeight;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="aArea"></param>
    /// <param name="aExerciseNo"></param>
    /// <param name="aNeglectRight"></param>
    /// <param name="aPlayAreaRT"></param>
    /// <param name="aOnAnswerClicked"></param>
    public Area1Exercise16Script(APHAConst.TargetArea aArea,
                                 int aExerciseNo,
                                 bool aNeglectRight,
                                 RectTransform aPlayAreaRT,
                                 Action<float, Vector2> aOnAnswerClicked,
                                 Action<Vector2, Vector2, bool, bool> aShowStartHint)
        : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {

    }

    A1E16Variant CurrentVariant => (A1E16Variant)currentVariant;

    /// <summary>
    /// Parses every variant for this area and exercise, skipping those that throw, shuffles the
    /// survivors and returns how many remain.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();

        foreach (string variant in TextParser.Instance.GetValues(areaMarker, exerciseMarker))
        {
            try
            {
                variants.Add(new A1E16Variant(variant, scriptExerciseNo));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        variants.MultiListShuffle();

        return variants.Count;
    }

    /// <summary>
    /// Asks for images of the raw full words; the request runs as a coroutine started on
    /// TextParser.Instance.
    /// </summary>
    void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        foreach (string fullWord in CurrentVariant.fullWords)
            wordsNeededImagesFor.Add(fullWord);

        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>
    /// The start hint is shown only for the first variant after a refill, because the flag is set
    /// true only when the list was empty.
    /// </summary>
    public override void ShowExercise()
    {
        firstTaskShowHint = false;

        if(variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];

        Debug.Log($"group: {CurrentVariant.groupName}    words: {CurrentVariant.fullWords[0]} = {CurrentVariant.spacedWords[0]}");

        // The variant is removed once taken, so each one appears once per fill.
        variants.RemoveAt(0);

        FillNeededWordsList();


        // Heights are fractions of the play area, stacked from the top: headline, directions,
        // group name, drop area, then drag area; the finished button sits at the bottom edge.
        Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // UI Elements
        float headlineTextHeight = playAreaSize.y * (float)0.09;
        float directionsTextHeight = playAreaSize.y * (float)0.16;
        float groupNameImageHeight = playAreaSize.y * (float)0.10;
        dropHeight = playAreaSize.y * (float)0.45;
        dragHeight = playAreaSize.y * (float)0.20;
        float finishedButtonHeight = playAreaSize.y * (float)0.1;
        
        allWidth = playAreaSize.x - 2 * LEFT_RIGHT_BORDER;

        Vector2 headlineTextTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineTextSize = new Vector2(allWidth, headlineTextHeight);
        Vector2 directionsTextTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight);
        Vector2 directionsTextSize = new Vector2(allWidth, directionsTextHeight);
        Vector2 groupNameImageTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight + directionsTextHeight);
        Vector2 groupNameImageSize = new Vector2(allWidth, groupNameImageHeight);

        // Half the width per column, used for both drop columns.
        float dragWidth = allWidth / 2;
        dropColTopLeft = new List<Vector2>();
        dropColTopLeft.Add(new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight + directionsTextHeight + groupNameImageHeight)); // left drop column
        dropColTopLeft.Add(new Vector2(LEFT_RIGHT_BORDER + dragWidth, headlineTextHeight + directionsTextHeight + groupNameImageHeight)); // right drop column

        // The drag area starts right below the drop area.
        dragTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight + directionsTextHeight + groupNameImageHeight + dropHeight);

        // calc words size (based on num columns)
        int numColsInDragArea = 2;

        // With two rows, the column count is the letter count divided by two and rounded up, e.g.
        // 13 letters give 7 columns.
        int dragWordsPerCol = CurrentVariant.letters.Count / numColsInDragArea;
        if (CurrentVariant.letters.Count % numColsInDragArea == 1) dragWordsPerCol += 1; // rundet auf

        // Each drag column gets an equal share of the full width, e.g. 1000 over 7 columns is
        // about 143; each of the two rows gets half the drag height.
        float dragColWidth = allWidth / (1 * dragWordsPerCol);
        float dragWordHeight = dragHeight / numColsInDragArea;

        // ste the scenery
        foreach(Transform child in playAreaRT.gameObject.transform) UnityEngine.GameObject.Destroy(child.gameObject);

        // The headline is aligned left or right depending on neglectRight.
        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker), headlineTextTopLeft, headlineTextSize, false, false, 25,
                                                    neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);

        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker), directionsTextTopLeft, directionsTextSize, true, false, 30);

        Image backgroundImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "GroupNameImage", TextParser.Instance.headAppBgElements, groupNameImageTopLeft, groupNameImageSize);

        // The text is shrunk by 6 and placed at offset 3, leaving a 3-unit margin on every side
        // inside the background image.
        groupNameImageSize -= new Vector2(6, 6); // imposible to implement with normal buildup because of the outline

        HA_UI_Helpers.CreateText(backgroundImage.gameObject, "GroupNameText", CurrentVariant.groupName, new Vector2(3.0f, 3.0f), groupNameImageSize, true, false, workAreaFontSize);

        
        // The lists are emptied before being rebuilt so the previous variant's images are not
        // kept.
        dropTargetImages.Clear();
        answerImages.Clear();
        wordContainers.Clear();
        dragSourceImages.Clear();

        #region work area (on what drags and drops work)
        // calc height for drop targets
        float dropRowHeight = dropHeight / 4f;

        // Padding of 10 horizontally and 3 vertically per side is added around a letter to size a
        // drop target, e.g. a 20 by 40 letter gives 40 by 46.
        BUTTON_BORDER = 3;
        Vector2 worditemSize = new Vector2(10, 1 * BUTTON_BORDER);
        // Four rows of containers fill the drop area, each slightly smaller than its cell.
        Vector2 wordContainerSize = new Vector2(dragWidth - 2 * BUTTON_BORDER, dropRowHeight - BUTTON_BORDER);

        // Fontsize
        workAreaFontSize = 38;
        #endregion // work area (on what drags and drops work)

        #region measure texts
        // One measuring text per character of every full word in sequence, plus the measured width
        // of each word.
        List<RectTransform> letterRTs = new List<RectTransform>();
        List<float> wordSizes = new List<float>();

        bool wordContainerTooSmall;
        Vector2 maxWordItemSize;
        Vector2 dropTargetSize;
        char underscore = '_';
        // Each pass rebuilds the measuring texts at the current font size and forces a canvas
        // update so sizeDelta is read after layout; the font then shrinks by one until everything
        // fits or the size reaches 10.
        do
        {
            foreach (RectTransform rt in letterRTs)
                UnityEngine.GameObject.Destroy(rt.gameObject);
            letterRTs.Clear();
            wordSizes.Clear();

            for (int a = 0; a < CurrentVariant.fullWords.Count; a++)
            {
                string word = TextMarker.GetScreen(CurrentVariant.fullWords[a]);
                for (int c = 0; c < word.Length; c++)
                {
                    char letter = word[c];
                    Text createdText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "Letter" + letter, letter.ToString(), Vector2.zero, new Vector2(100, 100), false, false, workAreaFontSize,
                                                        TextAnchor.UpperLeft);

                    letterRTs.Add(createdText.gameObject.GetComponent<RectTransform>());
                }
            }

            // recalculate sizes
            Canvas.ForceUpdateCanvases();

            // calc max bounds based on measured letter
            maxWordItemSize = Vector2.zero;
            // The largest letter width and height set the size of every drop target and drag tile.
            foreach (RectTransform rt in letterRTs)
            {
                if (maxWordItemSize.x < rt.sizeDelta.x) maxWordItemSize.x = rt.sizeDelta.x;
                if (maxWordItemSize.y < rt.sizeDelta.y) maxWordItemSize.y = rt.sizeDelta.y;
            }

            dropTargetSize = maxWordItemSize + 2 * worditemSize;


            // Runs across all words together; it stays in step with letterRTs because each blanked
            // word has the same length as the screen form of its full word.
            int dragItemIndex = 0;
            float maxWordSize = 0;
            foreach (string spacedWord in CurrentVariant.spacedWords)
            {
                // The 100 of extra width is matched by the 50 shift of the cursor later, which
                // keeps the word centred.
                float size = 100f; // left-space
                string word = spacedWord;
                for (int c = 0; c < word.Length; c++)
                {
                    char wordItem = word[c];
                    // underscore?
                    if (wordItem == underscore)
                    {
                        size += dropTargetSize.x + BUTTON_BORDER;
                    }
                    else
                        size += letterRTs[dragItemIndex].sizeDelta.x;

                    dragItemIndex++; // this var synchronizes both arrays
                }
                wordSizes.Add(size);

                if (maxWordSize < size) maxWordSize = size;
            }

            // A pass fails if the widest word overflows its container, a drop target is too tall
            // for a container, or a tile is wider than a drag column or taller than a drag row.
            wordContainerTooSmall = maxWordSize > wordContainerSize.x - 6 || dropTargetSize.y > wordContainerSize.y - 2 + BUTTON_BORDER || dropTargetSize.x + BUTTON_BORDER > dragColWidth || dropTargetSize.y + BUTTON_BORDER > dragWordHeight;
            if (wordContainerTooSmall) workAreaFontSize--;
        } while (wordContainerTooSmall && workAreaFontSize > 10);
        #endregion measure texts


        #region drag source columns
        // words in drop zone in bottom half of playarea
        // create four rows of two words and one drop place for every missing letter
        int wordno = 0;
        // Words fill the grid row by row, left then right, so word number row*2+col goes in each
        // cell and the left column holds the even indexes.
        int lettercount = 0;
        for (int row = 0; row < 4; row++)
        {
            for (int col = 0; col < 2; col++)
            {
                string spacedWord = CurrentVariant.spacedWords[wordno];
                string word = TextMarker.GetScreen(CurrentVariant.fullWords[wordno]);

                Vector2 wortContainerTopLeft = dropColTopLeft[col] + new Vector2(BUTTON_BORDER, row * dropRowHeight);

                // wordcontainers for quick and safe drop if on target
                Image wordContainer = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "WordContainer" + word, TextParser.Instance.headAppBgElements, wortContainerTopLeft, wordContainerSize);
                // The raw full word is passed as the picture name, the same words whose images
                // FillNeededWordsList requested.
                HA_UI_Helpers.CreateText(wordContainer.gameObject, "WordContainerText" + word, "", new Vector2(3.0f, 3.0f), wordContainerSize - new Vector2(6, 6), false, true, workAreaFontSize,
                                                    TextAnchor.MiddleCenter, aPictureName: CurrentVariant.fullWords[wordno]);
                wordContainers.Add(wordContainer);

                // new cursor position
                Vector2 cursor = (wordContainerSize - new Vector2(wordSizes[wordno], dropTargetSize.y)) / 2;
                // Starting from centre minus half the measured width and adding 50 centres the
                // actual content, e.g. container 400 and content 200 give size 300 and cursor
                // (400-300)/2+50 = 100 = (400-200)/2.
                cursor += new Vector2(50, 0);

                for (int c = 0; c < spacedWord.Length; c++)
                {
                    char wordItem = spacedWord[c];
                    if (wordItem != underscore)
                    {
                        // Letters are children of the container at local cursor positions, while
                        // drop targets are children of the play area at container corner plus
                        // cursor, so both line up on screen.
                        HA_UI_Helpers.CreateText(wordContainer.gameObject, "LetterText" + word, wordItem.ToString(), cursor + new Vector2(0, BUTTON_BORDER), letterRTs[lettercount].sizeDelta,
                                                                false, false, workAreaFontSize);
                        cursor.x += letterRTs[lettercount].sizeDelta.x;
                    }
                    else
                    {
                        // image every letter
                        Image answerField = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + word, TextParser.Instance.headAppBgElements,
                                                                              wortContainerTopLeft + cursor, maxWordItemSize+2*worditemSize);
                        dropTargetImages.Add(answerField);

                        // The advance equals dropTargetSize.x plus the border, the same amount the
                        // measuring pass added for each blank.
                        cursor.x += maxWordItemSize.x + 2 * worditemSize.x + BUTTON_BORDER;
                    }

                    // Counts blanks too, so lettercount keeps indexing the matching measured
                    // character.
                    lettercount++;
                }
                wordno++;
            }
        }

        // destroy original raw texts for drag/drop
        foreach(RectTransform rt in letterRTs)
            UnityEngine.GameObject.Destroy(rt.gameObject);
        // The measuring texts are removed only after every size has been read from them.
        letterRTs.Clear();

        // move all drop target images to the end of the hierarchy so they will not be cut to playarea
        foreach (Image img in dropTargetImages)
            img.gameObject.transform.SetAsLastSibling();


        #endregion drag source columns


        #region drag destination

        // This copy is the only record of the correct order once the letters are shuffled below.
        lettersOriginalOrder = new List<char>(CurrentVariant.letters);
        CurrentVariant.letters.MultiListShuffle(); // shuffle OUTSIDE of variant-constructor, because Area1Exercise16Script.lettersOriginalOrder gets filled
        // The grid of letter tiles is centred horizontally inside the full width.
        float dragAreaWidth = dragWordsPerCol * (dropTargetSize.x + BUTTON_BORDER);
        float dragAreaLeftSpace = (allWidth - dragAreaWidth) / 2;

        for (int i = 0; i < CurrentVariant.letters.Count; i++)
        {
            // Tiles fill top to bottom, then move to the next column, e.g. tile 5 lands in column
            // 2, row 1.
            int x = i / numColsInDragArea;
            int y = i % numColsInDragArea;
            // The letter is encoded in the image name after DRAG_IMG_NAME; the finish check reads
            // it back from there.
            Image letterImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.letters[i],
                                                    TextParser.Instance.headAppBgElements, 
                                                    dragTopLeft+new Vector2(dragAreaLeftSpace + x * (dropTargetSize.x + BUTTON_BORDER), BUTTON_BORDER+y*dragWordHeight), dropTargetSize);
            dragSourceImages.Add(letterImage);
            // The text is inset by the padding so it sits inside the tile.
            HA_UI_Helpers.CreateText(letterImage.gameObject, "DragableText" + CurrentVariant.letters[i],
                                                        CurrentVariant.letters[i].ToString(), worditemSize, maxWordItemSize, false, false, workAreaFontSize);
        }
        #endregion drag destination



        // linker unterer Bereich: Finished Button
        Vector2 applicationButtonSize = new Vector2(allWidth, finishedButtonHeight);

        // The button stays disabled when built and calls OnFinishedButtonClicked.
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TextParser.Instance.GetValue("Finished"),
                                     new Vector2(LEFT_RIGHT_BORDER, playAreaSize.y - finishedButtonHeight), applicationButtonSize, false, false, 50,
                                     TextAnchor.MiddleCenter, Color.white, true, null, OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false, true, 50, true);
        EnableFinishedButton(false);

        // what makes the difference betwenn this overriden method and the CommonScript's method
        FirstTaskShowHint();

        // A new task starts unfinished.
        taskFinished = false;
    }

    /// <summary>
    /// Points the hint from the first letter tile to the first drop target; any exception, such as
    /// one from an empty list, is logged and no hint is shown.
    /// </summary>
    void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                Vector2 backgroundCoord = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[0].gameObject);
                Vector2 selectCoord = HA_UI_Helpers.GetCenterScreenCoors(dropTargetImages[0].gameObject);

                ShowStartHint.Invoke(backgroundCoord, selectCoord, false, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// Coroutine that waits a frame, re-centres each word's letters and targets, and lowers the
    /// answer-text font by one until the widest word plus 6 fits or the size reaches 10; it then
    /// shows the start hint.
    /// </summary>
    IEnumerator ShiftTextpartsByWidth()
    {
        int currentFontSize = workAreaFontSize;
        bool loopFlag;
        do 
        { 
            yield return new WaitForEndOfFrame();

            float maxWordWidth = 0;
            float wordContainerWidth = 0;
            for (int i = 0; i < wordContainers.Count; i++)
            {
                RectTransform rtWordContainer = wordContainers[i].gameObject.GetComponent<RectTransform>();
                wordContainerWidth = rtWordContainer.sizeDelta.x;
                float wordContainerHeight = rtWordContainer.sizeDelta.y;

                float currentWordWidth = 0;
                foreach (RectTransform letterTransform in letterAndPlaceRTs[i])
                    currentWordWidth += letterTransform.sizeDelta.x;
                // The cursor starts where the word's total width is centred in its container.
                float cursor = (wordContainerWidth - currentWordWidth) / 2; // consider Shadow Character position
                foreach (RectTransform letterTransform in letterAndPlaceRTs[i])
                {
                    // Drop targets live in play-area coordinates, so the container's x is added;
                    // letters are local children centred vertically, with 3 taken off for the
                    // shadow.
                    if (letterTransform.gameObject.name.IndexOf(DROP_TARGET_IMG_NAME) > -1)
                        letterTransform.anchoredPosition = new Vector2(rtWordContainer.anchoredPosition.x + cursor, letterTransform.anchoredPosition.y);
                    else
                    {
                        float placeHeight = letterTransform.sizeDelta.y;
                        float freeHeightTop = (wordContainerHeight - placeHeight) / 2 - 3; // 3 is shadow UP and shadow DOWN
                        letterTransform.anchoredPosition = new Vector2(cursor, - freeHeightTop);
                    }
                    cursor += letterTransform.sizeDelta.x;
                }

                if (maxWordWidth < currentWordWidth)
                    maxWordWidth = currentWordWidth;
            }

            // The width compared is the last container's; all containers are built with the same
            // size.
            loopFlag = (maxWordWidth + 6 > wordContainerWidth && currentFontSize > 10);
            if (loopFlag)
            {
                currentFontSize--;
                foreach (Image img in answerImages)
                {
                    Text[] texts = img.gameObject.GetComponentsInChildren<Text>();
                    foreach (Text txt in texts)
                    {
                        // IndexOf returning zero means the name starts with the prefix.
                        if (txt.gameObject.name.IndexOf(ANSWER_TEXT_LEFT) == 0 || txt.gameObject.name.IndexOf(ANSWER_TEXT_RIGHT) == 0)
                        {
                            txt.fontSize = currentFontSize;
                            txt.resizeTextMaxSize = currentFontSize;
                        }
                    }
                }
            }
        } while (loopFlag);

        // what makes the difference betwenn this overriden method and the CommonScript's method
        FirstTaskShowHint();
    }

    /// <summary>
    /// Marks the task finished and disables the button before grading, so a second click cannot
    /// grade again.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // first - sort by position
        dragSourceImages.Sort((Image i1, Image i2) =>
                            {
                                // Tiles are ordered top to bottom, then left to right; y is
                                // negated because anchored y shrinks downward, and values are
                                // rounded so, for example, 120.4 and 120.2 count as one row and
                                // are then compared by x.
                                RectTransform rtFirstPosition = i1.gameObject.GetComponent<RectTransform>();
                                RectTransform rtSecondPosition = i2.gameObject.GetComponent<RectTransform>();

                                int xFirstPosition = Mathf.RoundToInt(rtFirstPosition.anchoredPosition.x);
                                int yFirstPosition = Mathf.RoundToInt(-rtFirstPosition.anchoredPosition.y);

                                int xSecondPosition = Mathf.RoundToInt(rtSecondPosition.anchoredPosition.x);
                                int ySecondPosition = Mathf.RoundToInt(-rtSecondPosition.anchoredPosition.y);

                                int ySort = yFirstPosition-ySecondPosition;
                                if(ySort == 0)
                                    return xFirstPosition-xSecondPosition;
                                else
                                    return ySort;
                            });

        // second - check letters
        int correct = 0;
        // The sorted order matches the order the drop targets were created, so tile i is compared
        // with the letter blanked at blank i; duplicate letters are interchangeable because only
        // characters are compared.
        for (int i = 0; i < dragSourceImages.Count; i++)
            if (dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length)[0] == lettersOriginalOrder[i])
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                correct++;
            }
            else
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;

        // remove drop targets
        foreach (Image dropTargetImage in dropTargetImages)
            UnityEngine.GameObject.Destroy(dropTargetImage.gameObject);
        dropTargetImages.Clear();

        // create a second display-only column with right words
        string[] allWords = { "", "" };
        int cnt = 0;
        for (int row = 0; row < 4; row++)
        {
            for (int col = 0; col < 2; col++)
            {
                allWords[col] += TextMarker.GetScreen(CurrentVariant.fullWords[cnt++]);
                if (row == 0 || row == 2)
                    allWords[col] += " - ";
                else if (row == 1)
                    allWords[col] += "\n";
            }
        }
        for (int col = 0; col < 2; col++)
        {
            // Each solution is placed one drop-area height below its column top, which is where
            // the drag area begins.
            Text solution = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "Solution", allWords[col], dropColTopLeft[col] + new Vector2(BUTTON_BORDER, dropHeight),
                                                new Vector2(allWidth / 2 - 2 * BUTTON_BORDER, dragHeight), true, false, workAreaFontSize);
            solution.color = GlobalConst.HACOLOR_GREEN;
        }

        Vector2 finishedButtonClickedCoord = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);

        // The score is the percentage of correct tiles, e.g. 9 of 12 gives 75.
        OnAnswerClicked.Invoke((float)(correct * 100) / (1f * dragSourceImages.Count), finishedButtonClickedCoord);
    }

    /// <summary>
    /// True only when no tile lies below the top of the drag area; with dragTopLeft.y of 500, a
    /// tile whose anchored y is -503 is still in the drag area.
    /// </summary>
    public override bool AllAtDestination()
    {
        bool allAtDestination = true;
        foreach (Image image in dragSourceImages)
            if (image.gameObject.GetComponent<RectTransform>().anchoredPosition.y < -dragTopLeft.y)
            {
                allAtDestination = false;
                break;
            }

        return allAtDestination;
    }
}
