/*
 * Runs a syllable-ordering exercise where the player drags scrambled syllable tiles into a grid so
 * that each row spells a word. FillExercises turns the semicolon-separated text entry into a queue
 * of A3E2Variant objects, each holding one word, or two from exercise 5 on. ShowExercise takes the
 * front variant, rebuilds the play area, and lays out a band of drag tiles above a matching band
 * of drop targets. OnObjectDropped keeps the word labels beside the rows in line with the user's
 * drops. OnFinishedButtonClicked reads the tiles back in screen order, grades each syllable and
 * reports a percentage.
 */
using HAExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script contains everything that is necessary for area 3 exercise 2.
/// For this exercise: Look at tutorial file: /Assets/Docs/HowCreateNew Exercise.txt.
/// </summary>
public class Area3Exercise2Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Top-left of the drop-target band in layout coordinates, where y grows downward.
    /// AllAtDestination reads it after ShowExercise has set it.
    /// </summary>
    private Vector2 dropTargetTopLeft;
    /// <summary>
    /// One label per drop row, with list index equal to row index. OnObjectDropped swaps and
    /// reverses these labels to keep that mapping.
    /// </summary>
    private List<Text> imageBtnTexts;
    /// <summary>
    /// Top-left of the first drop cell in each row, in the same downward-y layout coordinates.
    /// OnObjectDropped uses it to tell which row a tile landed in.
    /// </summary>
    private List<Vector2> dropFristColPos;
    /// <summary>
    /// Name prefix for the caption text inside each drag tile. The syllable is appended to it.
    /// </summary>
    const string DRAGTEXTMARKER = "DragText";
    /// <summary>
    /// Queue of prepared variants. ShowExercise takes from the front and refills the queue through
    /// FillExercises once it is empty.
    /// </summary>
    private List<A3E2Variant> variants = new List<A3E2Variant>();



    public Area3Exercise2Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
                        RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked,
                        Action<Vector2, Vector2, bool, bool> aShowStartHint) :
                        base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    { }

    /// <summary>
    /// Typed view of the base class's currentVariant. The cast only succeeds for variants created
    /// by this class.
    /// </summary>
    private A3E2Variant CurrentVariant
    {
        get
        {
            return (A3E2Variant)currentVariant;
        }
    }

    /// <summary>
    /// Here you must read from your TextParser. If your Excercise is splittet in No. 17a and No. 17b (for example)
    /// you can read the exercises from 2 Textparser values, create excercise objects from both and
    /// randomly fill your variants with the objects from 17a and 17b.
    /// 
    /// In these Exercises we also support the feature to add images to answers. The Format is:
    /// "ANSWERSTRING####ImageName_Without№_InTheseCaseRhododendron.png"
    /// When creating your excercise objects you can call a routine that will trim property outand save your
    /// images names in a seperate member  at the object. You don't have to do anytxhing else, all work will be done in the make and test button templates
    /// </summary>
    /// <returns>num Exercises</returns>
    public override int FillExercises()
    {
        // Variants are rebuilt from scratch, so leftovers from an earlier batch are dropped.
        variants.Clear();

        // fetch tuples
        List<string> tupleList = new List<string>(TextParser.Instance.GetValue(areaMarker, exerciseMarker).Split(';'));


        // Each pass takes one entry, or two from exercise 5 on. The loop stops when fewer than two
        // entries remain, so a single remaining entry is never used.
        while (tupleList.Count >= 2)
        {
            try
            {
                List<string> randomWords = new List<string>();
                // Picking a random index and removing that entry draws words without repetition.
                // The order of the variants therefore differs on each fill.
                int idx = UnityEngine.Random.Range(0, tupleList.Count);
                string words = tupleList[idx];
                // fix possible eraed initial "\n" in textparser
                if (words[0] == '\n')
                {
                    // Drops a leading newline left over from line breaks between entries in the
                    // parsed text.
                    words = words.Remove(0, 1);
                }
                randomWords.Add(words);
                tupleList.RemoveAt(idx);

                // From exercise 5 on, a second word is drawn, so the variant gets two rows to
                // solve.
                if (scriptExerciseNo > 4)
                {
                    idx = UnityEngine.Random.Range(0, tupleList.Count);
                    words = tupleList[idx];
                    // fix possible eraed initial "\n" in textparser
                    if (words[0] == '\n')
                    {
                        words = words.Remove(0, 1);
                    }
                    randomWords.Add(words);
                    tupleList.RemoveAt(idx);
                }


                // The constructor throws when a word has the wrong syllable count or shares a
                // syllable with its partner. The catch below logs this, and because the entries
                // were already removed, the loop still moves on and the bad entry is simply
                // skipped.
                variants.Add(new A3E2Variant(randomWords, scriptExerciseNo));
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
        
        // The collected variants are passed to MultiListShuffle before the count is returned.
        HAExtensions.MultiListShuffle(variants);

        return variants.Count;
    }

    /// <summary>
    /// Copies the current variant's complete words, including any image markers, into the base list
    /// wordsNeededImagesFor. It then starts RequestImagelistForWords as a coroutine on the
    /// TextParser instance, which runs across frames rather than finishing here.
    /// </summary>
    private void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        foreach (string word in CurrentVariant.completeWords)
        {
            wordsNeededImagesFor.Add(word);
        }
        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>
    /// Called (Showing the excercise) we set up all neccessary UI Elements. Normally we here
    /// Take the variant coming first in our variant list and shifting it to the current variant member.
    /// Because we are using MVC with controllers for each excercise you can access any variant member throug
    /// getters of the type you want in the form <type> CurrentVariant { get { return (<type>)currentVariant; } } 
    /// Take a look at how this is done in our examples
    /// </summary>
    public override void ShowExercise()
    {
        // The start hint is shown only when the queue had to be refilled, that is, for the first
        // task of each batch.
        this.firstTaskShowHint = false;

        if (variants.Count == 0)
        {
            // fill variants
            FillExercises();
            this.firstTaskShowHint = true;
        }

        // The front variant becomes current and is removed right away, so each variant is shown
        // once per batch. With an empty result from FillExercises, indexing element 0 here throws.
        this.currentVariant = variants[0];


        // out wors is: 
        string words = "";
        // The joined word string is built only for the log line below.
        foreach (string word in CurrentVariant.completeWords)
        {
            words = words + word + " ";
        }
        Debug.Log(string.Format("trying to build word(s) '{0}' from {1} syllables", words, CurrentVariant.mixedSyllables.Count));
        variants.RemoveAt(0);

        FillNeededWordsList();

        // Vertical bands as fractions of play-area height: headline 9%, directions 16%, drag tiles
        // 26.5%, pattern 11%, drop targets 26.5%, finished button 10%. With a height of 1000, the
        // drop band starts at y 625 and the button at 890.
        Vector2 playareaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float workAreaWidth = playareaSize.x - 2.0f * LEFT_RIGHT_BORDER;
        BUTTON_BORDER = 2.0f;
        Vector2 buttonTextMargins = new Vector2(30, 10);

        float headlineAreaHeight = playareaSize.y * 0.09f;
        Vector2 headlineTL = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineSize = new Vector2(workAreaWidth, headlineAreaHeight);

        float directionsAreaHeight = playareaSize.y * 0.16f;
        Vector2 directionsTL = new Vector2(LEFT_RIGHT_BORDER, headlineAreaHeight);
        Vector2 directionsSize = new Vector2(workAreaWidth, directionsAreaHeight);

        float imageBtnAreaHeight = playareaSize.y * 0.265f;
        Vector2 imageBtnTL = new Vector2(LEFT_RIGHT_BORDER, headlineAreaHeight + directionsAreaHeight);

        float patternAreaHeight = playareaSize.y * 0.11f;
        Vector2 patternAreaTL = new Vector2(LEFT_RIGHT_BORDER, headlineAreaHeight + directionsAreaHeight + imageBtnAreaHeight);
        Vector2 patternAreaSize = new Vector2(workAreaWidth, patternAreaHeight);

        float dropTargetAreaHeight = playareaSize.y * 0.265f;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineAreaHeight + directionsAreaHeight + imageBtnAreaHeight + patternAreaHeight);
        Vector2 dropTargetAreaSize = new Vector2(workAreaWidth, dropTargetAreaHeight);

        float downloadAreaHeight = playareaSize.y * 0.10f;
        Vector2 downloadAreaTL = new Vector2(LEFT_RIGHT_BORDER, headlineAreaHeight + directionsAreaHeight + imageBtnAreaHeight + patternAreaHeight + dropTargetAreaHeight);
        Vector2 downloadAreaSize = new Vector2(workAreaWidth, downloadAreaHeight);

        // Clears everything from the previous task. Unity's Destroy takes effect at the end of the
        // frame, not immediately.
        foreach (Transform child in this.playAreaRT.gameObject.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        // The headline alignment follows neglectRight, so the text sits on the side given by that
        // flag.
        this.headlineText = HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "HeadlineText",
                                        TextParser.Instance.GetValue(areaMarker, headlineMarker),
                                        headlineTL, headlineSize, false, false, 25,
                                        neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
        this.directionsText = HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "DirectionsText",
                                        TextParser.Instance.GetValue(areaMarker, directionsMarker), directionsTL,
                                        directionsSize, true, false, 30, TextAnchor.MiddleCenter);

        HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "PatternText",
                            TextParser.Instance.GetValue(areaMarker, patternMarker), patternAreaTL,
                            patternAreaSize, true, false, 30, TextAnchor.MiddleLeft);

        this.finishedButton = HA_UI_Helpers.CreateHeadAppButton(this.playAreaRT.gameObject, "FinishedButton",
                                TextParser.Instance.GetValue("Finished"), downloadAreaTL, downloadAreaSize, false, false,
                                50, TextAnchor.MiddleCenter, Color.white, true, null, this.OnFinishedButtonClicked);

        // Brand our button
        HABranding.BrandSelectable(this.finishedButton);

        // Attaches the auto-continue behaviour to the finished button, which is then disabled
        // until the controller enables it.
        this.autoContinue = HA_UI_Helpers.AddAutoContinueToButton(this.finishedButton.gameObject, false, true, 50, true);
        this.EnableFinishedButton(false);

        // create candidate answers images

        this.workAreaFontSize = 40;
        // Temporary texts, one for each syllable and one for the divider, are created only to
        // measure their sizes. All of them are destroyed in the loop below.
        List<RectTransform> sizeList = new List<RectTransform>();
        foreach (string syl in CurrentVariant.mixedSyllables)
        {
            Text sylText = HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "Syl_" + syl, syl,
                                     new Vector2(0f, 0f),
                                     new Vector2(100f, 100f), false, false, this.workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal,
                                     true, null, false);
            sizeList.Add(sylText.gameObject.GetComponent<RectTransform>());
        }

        Text dividerText = HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "Divider", "-", new Vector2(0f, 0f),
                                 new Vector2(100f, 100f), false, false, this.workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal,
                                 true, null, false);
        sizeList.Add(dividerText.gameObject.GetComponent<RectTransform>());
        // Forces a canvas update so the temporary texts' sizeDelta values reflect layout before
        // they are read.
        Canvas.ForceUpdateCanvases();
        Vector2 maxSize = new Vector2(); ;
        // The divider was added last, so the final entry holds its size.
        Vector2 dividerSize = sizeList[sizeList.Count - 1].sizeDelta;

        // Takes the largest width and the largest height separately over all measured texts, so
        // every tile can fit the widest and the tallest syllable.
        foreach (RectTransform size in sizeList)
        {
            if (maxSize.x < size.sizeDelta.x)
            {
                maxSize.x = size.sizeDelta.x;
            }
            if (maxSize.y < size.sizeDelta.y)
            {
                maxSize.y = size.sizeDelta.y;
            }

            GameObject.Destroy(size.gameObject);
        }

        // Adds margins on both sides. For example, a largest text of 80x50 gives tiles of 140x70.
        Vector2 workSize = maxSize + 2.0f * buttonTextMargins;
        // Total row width is n tiles plus n-1 gaps, each gap being the divider width plus two
        // borders. With n=3, tiles 140 wide and a divider 20 wide, that gives 3*140 + 2*24 = 468.
        float captionWidth = workSize.x * CurrentVariant.numSyllables + (dividerSize.x + 2 * BUTTON_BORDER) * (CurrentVariant.numSyllables - 1);

        float captionHeight = workSize.y + BUTTON_BORDER;

        dropTargetImages.Clear();
        imageBtnTexts = new List<Text>();
        dropFristColPos = new List<Vector2>();


        // Centres the grid of rows inside the drop band by splitting the spare width and height
        // equally on both sides.
        Vector2 imageContainerTopleft = dropTargetTopLeft + (dropTargetAreaSize - new Vector2(captionWidth, captionHeight * CurrentVariant.NumRows)) / 2.0f;
        for (int row = 0; row < CurrentVariant.NumRows; row++)
        {
            Vector2 rowTopLeft = imageContainerTopleft + new Vector2(0, row*captionHeight);
            for (int coll = 0; coll < CurrentVariant.numSyllables; coll++)
            {
                // Cells are numbered row by row, so in the second row of a 3-syllable exercise the
                // indices are 3, 4 and 5.
                int idx = row * CurrentVariant.numSyllables + coll;
                Vector2 tl = rowTopLeft + new Vector2(coll * (workSize.x + dividerSize.x + 2 * BUTTON_BORDER), 0);
                if (coll == 0)
                {
                    dropFristColPos.Add(tl);
                }
                Image imageBtn = HA_UI_Helpers.CreateImage(this.playAreaRT.gameObject, DROP_TARGET_IMG_NAME + idx, TextParser.Instance.headAppBgElements, tl, workSize,
                                                                                            this.dropTargetImageColor, false);
                // A divider follows every cell except the last in the row. It is placed one border
                // past the tile's right edge and lowered by the text margin.
                if (coll < CurrentVariant.numSyllables - 1)
                {
                    HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "Divider" + idx, "-", tl + new Vector2(workSize.x + BUTTON_BORDER, buttonTextMargins.y), dividerSize,
                                                    false, false, this.workAreaFontSize, TextAnchor.MiddleCenter);
                }
                dropTargetImages.Add(imageBtn);
            }
            // A 50-wide label sits just left of each row. It receives the row's complete word, and
            // OnObjectDropped later matches a syllable against the pictureName of an
            // APHAPictureButton found under this label.
            Text captBtnTxt = HA_UI_Helpers.CreateText(this.playAreaRT.gameObject, "ImageBtnText" + CurrentVariant.completeWords[row], "",
                                                        rowTopLeft -new Vector2(50f,0), new Vector2(50f, workSize.y), false, true, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, false, CurrentVariant.completeWords[row], false);
            imageBtnTexts.Add(captBtnTxt);
        }

        dragSourceImages.Clear();
        // The drag band has the same height fraction as the drop band, so the drop band's size
        // gives the same centring here.
        imageContainerTopleft = imageBtnTL + (dropTargetAreaSize - new Vector2(captionWidth, captionHeight * CurrentVariant.NumRows)) / 2.0f;
        for (int row = 0; row < CurrentVariant.NumRows; row++)
        {
            Vector2 rowTopLeft = imageContainerTopleft + new Vector2(0, row * captionHeight);
            for (int coll = 0; coll < CurrentVariant.numSyllables; coll++)
            {
                int idx = row * CurrentVariant.numSyllables + coll;
                int swapIdx = CurrentVariant.idxs[idx];
                Vector2 tl = rowTopLeft + new Vector2(coll * (workSize.x + dividerSize.x + 2 * BUTTON_BORDER), 0);
                // The tile name is the drag prefix plus the syllable. Grading and drop handling
                // recover the syllable by stripping that prefix, and the constructor's duplicate
                // check keeps these names distinct within a variant.
                Image imageBtn = HA_UI_Helpers.CreateImage(this.playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.mixedSyllables[idx], TextParser.Instance.headAppBgElements, tl, workSize,
                                                                                            Color.white, false);
                this.dragSourceImages.Add(imageBtn);
                // The caption is inset by 3 units on each side inside its tile.
                Text captionText = HA_UI_Helpers.CreateText(imageBtn.gameObject, DRAGTEXTMARKER + CurrentVariant.mixedSyllables[idx], CurrentVariant.mixedSyllables[idx],
                                              new Vector3(3,3), workSize-new Vector2(6,6), false, false, this.workAreaFontSize, TextAnchor.MiddleCenter);
                
            }
        }

        // Reset the state of the finished button back to non-clickable
        this.EnableFinishedButton(false);

        // Show first hint
        this.FirstTaskShowHint();

        // reset check so we can handle reset button problem after last task
        this.taskFinished = false;
    }
    /// <summary>
    /// Points the start hint from the first drag tile to drop cell idxs[0], the cell the code takes
    /// as the solution slot for mixedSyllables[0]. Any failure, such as an empty tile list, is
    /// logged and no hint is shown.
    /// </summary>
    private void FirstTaskShowHint()
    {
        if (this.firstTaskShowHint)
        {
            try
            {
                // Compute Sources and Target
                Vector2 source = HA_UI_Helpers.GetCenterScreenCoors(this.dragSourceImages[0].gameObject);
                Vector2 target = HA_UI_Helpers.GetCenterScreenCoors(this.dropTargetImages[CurrentVariant.idxs[0]].gameObject);

                // Direction is from source to target!
                this.ShowStartHint(source, target, false, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }
    /// <summary>
    /// called by our controller to finish the exercise. You must check the result,
    /// change background of fields, put correct solutions jokers in place etc.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        // Marks the task finished and disables the button, so grading runs once per press.
        this.taskFinished = true;
        this.EnableFinishedButton(false);

        // Both lists are sorted into reading order, top row first and then left to right. Index
        // idx in each list then means the same grid cell, regardless of the order in which tiles
        // were created or dragged.
        dragSourceImages.Sort(SortByYAndXTopFirst);
        dropTargetImages.Sort(SortByYAndXTopFirst);
        // check if there is a situation with correct words in wrong rows, if then try swapping
        int sumCorrect = 0;
        List<string> droppedWords = new List<string>();
        List<List<string>> dropLists = new List<List<string>>();

        // Reads the syllable in each cell from the tile names, both as per-row lists and as the
        // joined word of each row.
        for (int row = 0; row < CurrentVariant.NumRows; row++)
        {
            string droppedRow = "";
            List<string> oneRowlist = new List<string>() ;
            dropLists.Add(oneRowlist);
            for (int coll = 0; coll < CurrentVariant.numSyllables; coll++)
            {
                int idx = row * CurrentVariant.numSyllables + coll;
                string part = dragSourceImages[idx].gameObject.name;
                part = part.Remove(0, DRAG_IMG_NAME.Length);
                oneRowlist.Add(part);
                droppedRow += part;
            }
            droppedWords.Add(droppedRow);
        }


        // analyze drop rows to find what is done by user
        if (CurrentVariant.NumRows > 1)
        {
            // The swap check runs only when neither row spells its expected word. It allows two
            // words placed in the opposite rows to be graded as if the rows were swapped.
            bool wrongRows = false;
            string plainWord0 = string.Concat(CurrentVariant.syllables[0].ToArray());
            string plainWord1 = string.Concat(CurrentVariant.syllables[1].ToArray());
            if (plainWord0 != droppedWords[0] && plainWord1 != droppedWords[1])
            {
                // If either row exactly spells the other word, the rows count as swapped.
                wrongRows = (plainWord0 == droppedWords[1] || plainWord1 == droppedWords[0]);
                if (!wrongRows)
                {
                    // check on syllable level, which possible arrangement is the more correct one
                    int correct1 = 0; //for drop row top
                    int correct2 = 0; //for drop row bottom
                    // The outer loop walks expected words and the inner loop walks syllable
                    // positions, despite the names. correct1 scores the rows as placed and
                    // correct2 scores them swapped. Example: with words a-b-c and d-e-f, a top row
                    // d-e-c and a bottom row a-b-f score 2 as placed and 4 swapped.
                    for (int coll = 0; coll < CurrentVariant.NumRows; coll++)
                    {
                        for (int row = 0; row < CurrentVariant.numSyllables; row++)
                        {
                            if (dropLists[coll][row] == CurrentVariant.syllables[coll][row])
                            {
                                correct1++;
                            }
                            if (dropLists[(coll == 0)? 1:0][row] == CurrentVariant.syllables[coll][row])
                            {
                                correct2++;
                            }
                        }
                    }
                    // A tie keeps the rows as placed.
                    wrongRows = (correct2> correct1);
                }

                if (wrongRows)
                {
                    // Sorting bottom row first, still left to right, makes index 0 refer to the
                    // bottom row. Both tiles and solution labels are then graded and shown against
                    // the swapped word order.
                    dragSourceImages.Sort(SortByYAndXBottomFirst);
                    dropTargetImages.Sort(SortByYAndXBottomFirst);
                }
            }
        }


        // Colours each tile green or red against the expected syllable at its position. It also
        // writes the correct syllable in green inside the matching drop cell.
        for (int row = 0; row < CurrentVariant.NumRows; row++)
        {
            for (int coll = 0; coll < CurrentVariant.numSyllables; coll++)
            {
                int idx = row * CurrentVariant.numSyllables + coll;
                string part = dragSourceImages[idx].gameObject.name;
                part = part.Remove(0, DRAG_IMG_NAME.Length);

                if (part == CurrentVariant.syllables[row][coll])
                {
                    dragSourceImages[idx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                    sumCorrect++;
                }
                else
                {
                    dragSourceImages[idx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
                }
                // show solutions below drag targets
                HA_UI_Helpers.CreateText(this.dropTargetImages[idx].gameObject, "SolutionText", CurrentVariant.syllables[row][coll],
                                          new Vector2(3, 3),
                                              dropTargetImages[idx].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6, 6), false, false, this.workAreaFontSize, TextAnchor.MiddleCenter)
                                              .color = GlobalConst.HACOLOR_GREEN;
            }
        }

        Vector2 noTarget = HA_UI_Helpers.GetCenterScreenCoors(this.finishedButton.gameObject);
        // The 1.0f factor makes the division floating point, so 5 correct of 6 reports 83.33
        // rather than 83. The finished button's centre is passed as the position.
        this.OnAnswerClicked(sumCorrect * 100 / (1.0f * dragSourceImages.Count), noTarget);
        
    }

    /// <summary>
    /// Comparison for List.Sort. A larger local y comes first, which is the upper row in Unity's
    /// upward y, and ties on rounded y are broken by ascending x.
    /// </summary>
    private int SortByYAndXTopFirst(Image i1, Image i2)
    {
        RectTransform r1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform r2 = i2.gameObject.GetComponent<RectTransform>();
        // round is important, because first in list must be the fist row
        // and in this case localposition y of one row can be a little different
        // but has to be handled like the same row for the next cariable
        int p1X = Mathf.RoundToInt(r1.localPosition.x);
        int p1Y = Mathf.RoundToInt(r1.localPosition.y);
        int p2X = Mathf.RoundToInt(r2.localPosition.x);
        int p2Y = Mathf.RoundToInt(r2.localPosition.y);
        // With y values 40 and -60, tmp is negative, so the image at 40 sorts first.
        int tmp = p2Y - p1Y;

        return tmp==0? p1X - p2X: tmp;
    }
    /// <summary>
    /// Same rounded comparison as SortByYAndXTopFirst, but the lower row comes first while x order
    /// stays left to right.
    /// </summary>
    private int SortByYAndXBottomFirst(Image i1, Image i2)
    {
        RectTransform r1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform r2 = i2.gameObject.GetComponent<RectTransform>();
        int p1X = Mathf.RoundToInt(r1.localPosition.x);
        int p1Y = Mathf.RoundToInt(r1.localPosition.y);
        int p2X = Mathf.RoundToInt(r2.localPosition.x);
        int p2Y = Mathf.RoundToInt(r2.localPosition.y);
        int tmp = p1Y - p2Y;

        return tmp==0? p1X - p2X: tmp;
    }

    /// <summary>
    /// Handles only drag tiles, identified by their name prefix, and only when there are at least
    /// two row labels. The loop below finds the label whose picture name begins with the dropped
    /// syllable.
    /// </summary>
    public override void OnObjectDropped(RectTransform droppedObject)
    {
        if (droppedObject != null && imageBtnTexts != null && imageBtnTexts.Count > 1 && droppedObject.name.IndexOf(DRAG_IMG_NAME) == 0)
        {
            // find what syllable we have
            string syllable = droppedObject.name.Remove(0, DRAG_IMG_NAME.Length);
            // -1 means no label matched, and then nothing is changed.
            int idx = -1;
            // find the text control holding this syllable
            for (int i=0; i< imageBtnTexts.Count; i++)
            {
                APHAPictureButton btn = imageBtnTexts[i].gameObject.GetComponentInChildren<APHAPictureButton>();
                if (btn != null && btn.pictureName.IndexOf(syllable) == 0)
                {
                    idx = i;
                    break;
                }
            }
            if (idx > -1)
            {
                // find the row the dropped image is at
                int idxNew = -1;
                // Finds the row whose first cell matches the tile's position within 1 unit. The y
                // test adds rather than subtracts because it treats anchoredPosition.y as the
                // negative of the layout's downward y, as AllAtDestination does.
                for (int row=0; row< imageBtnTexts.Count; row++)
                {
                    if ((Mathf.Abs(dropFristColPos[row].x - droppedObject.anchoredPosition.x) < 1.0f) && Mathf.Abs(dropFristColPos[row].y+ droppedObject.anchoredPosition.y) < 1.0f)
                    {
                        idxNew = row;
                        break;
                    }
                }
                // When the word's label belongs to another row, the two labels trade positions.
                // Reversing the list afterwards restores the rule that list index equals row. Only
                // the first two labels are handled.
                if (idxNew > -1 && idx != idxNew)
                {
                    //change position of image texts wit corresponding syllable in their pic
                    RectTransform rt0 = imageBtnTexts[0].gameObject.GetComponent<RectTransform>();
                    RectTransform rt1 = imageBtnTexts[1].gameObject.GetComponent<RectTransform>();
                    Vector2 tmp = rt0.anchoredPosition;
                    rt0.anchoredPosition = rt1.anchoredPosition;
                    rt1.anchoredPosition = tmp;
                    imageBtnTexts.Reverse();

                    Debug.Log(string.Format("Syllable {0} dropped to row {1} and imageBtnTexts moved to correct row", syllable, idxNew));
                }
            }
        }
    }


    /// <summary>
    /// True when every drag tile's anchored y is at or below the top edge of the drop band, using
    /// the same negated-y convention. An empty tile list also yields true.
    /// </summary>
    public override bool AllAtDestination()
    {
        bool allAtDest = true;
        foreach (Image img in dragSourceImages)
        {
            if (img.gameObject.GetComponent<RectTransform>().anchoredPosition.y > -dropTargetTopLeft.y)
            {
                allAtDest = false;
                break;
            }
        }
        return allAtDest;
    }

    /// <summary>
    /// Holds one task: the expected syllables per row, the joined words for labels and images, and
    /// the scrambled tile order with its index list.
    /// </summary>
    private class A3E2Variant : CommonVariant
    {
        /// <summary>
        /// Number of syllables every word of this variant must have.
        /// </summary>
        public int numSyllables;
        /// <summary>
        /// Expected syllables, one list per row, in the order they must be arranged.
        /// </summary>
        public List<List<string>> syllables = new List<List<string>>();
        public List<string> completeWords = new List<string>();
        /// <summary>
        /// All syllables of all rows in one list, scrambled by the constructor and used for tile
        /// creation.
        /// </summary>
        public List<string> mixedSyllables = new List<string>();
        /// <summary>
        /// Starts as 0..n-1 and is shuffled together with mixedSyllables. The start hint reads
        /// entry k as the target cell for mixedSyllables[k].
        /// </summary>
        public List<int> idxs = new List<int>();

        public A3E2Variant(List<string> variants, int aExerciseNo) : base(variants)
        {
            // Exercises 2, 3 and 4 give 3, 4 and 5 syllables, and exercises 5, 6 and 7 repeat 3, 4
            // and 5 with two words per variant.
            numSyllables = ((aExerciseNo - 2) % 3) + 3;
            for (int i = 0; i < variants.Count; i++)
            {
                string variant = variants[i];
                string wordOnly, imagepart;
                // Splits off any image part, then breaks the word at '-' and discards empty
                // pieces. A word whose piece count differs from numSyllables throws, and
                // FillExercises catches that and skips the variant.
                HA_UI_Helpers.DivideIntoWordAndImagepart(variant, out wordOnly, out imagepart);
                List<string> words = new List<string>(wordOnly.Split('-'));
                words = TextParser.TrimAndEraseEmpty(words);
                if (words.Count != numSyllables)
                {
                    throw new IndexOutOfRangeException(string.Format("word hasn't {0} syllables : {1}", numSyllables, variant));
                }

                this.syllables.Add(words);
                this.mixedSyllables.AddRange(words);
                variant = "";
                foreach (string word in words)
                {
                    variant += word;
                }
                // The image part is appended between the parser's do-not-screen markers only when
                // it is non-empty and differs from the bare word.
                if (!string.IsNullOrEmpty(imagepart) && wordOnly != imagepart)
                {
                    variant += TextParser.DO_NOT_SCREEN_START_MARKER + imagepart + TextParser.DO_NOT_SCREEN_END_MARKER;
                }
                this.completeWords.Add(variant);
            }

            // check that the solution is not ambigeous, so we don't have a syllabele in more than one solution word
            bool doubles = false;
            // Any syllable appearing twice, within one word or across both, would make tile names
            // and grading ambiguous, so the variant is rejected after the scan.
            for (int i=1; i< mixedSyllables.Count; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (mixedSyllables[i] == mixedSyllables[j])
                    {
                        doubles = true;
                        break;
                    }
                }
            }
            if (doubles)
            {
                string tmpString = "";
                foreach (string word in mixedSyllables)
                {
                    tmpString += word + " - ";
                }
                throw new IndexOutOfRangeException("Warning: word(s) have same syllables: "+ tmpString);
            }

            // fill idx list so we can shuffle the drag targets
            for (int i=0; i< mixedSyllables.Count; i++)
            {
                this.idxs.Add(i);
            }

            // we must shuffle idx and mixedSyllables until they are no longer in the original order
            bool allMixed = true;
            // The shuffle repeats while idxs is still in order 0..n-1. It ends as soon as at least
            // one position differs, so the tiles never start out already solved.
            while (allMixed)
            {
                this.mixedSyllables.MultiListShuffle(this.idxs);
                for (int i = 0; i < this.idxs.Count; i++)
                {
                    if (i != this.idxs[i])
                    {
                        allMixed = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rows equal the number of words given, one or two as filled by FillExercises.
        /// </summary>
        public int NumRows
        {
            get
            {
                return this.syllables.Count;
            }
        }


    }
}
