/*
 * Runs a punctuation-and-capitalisation exercise. Each variant text is kept in three aligned
 * forms: the correct solution, a lowercased copy with punctuation slots marked '|', and the
 * on-screen copy with those slots blanked. FillExercises parses and shuffles the variants.
 * ShowExercise takes the next one, shrinks the font until the lines fit, and lays out clickable
 * letters plus draggable punctuation tiles. Drops write a mark into a slot and clicks toggle case
 * or clear a mark; both edit the sentence Text components, which hold the current answer, and then
 * rebuild the letter images. OnFinishedButtonClicked compares that answer with the solution
 * character by character and reports a percentage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;

public class Area2Exercise1Script : CommonAreaExerciseScript {



    /// <summary>
    /// Set of punctuation characters read from the text source; each character gets one drag tile
    /// and defines which solution characters become slots.
    /// </summary>
    public string thePattern;

    /// <summary>
    /// Holds one exercise text in three strings per line that always have equal lengths, so an
    /// index k points to the same character in solutionLines, patternLines, screenLines and the
    /// displayed Text.
    /// </summary>
    private new class A2E1Variant : CommonVariant {
        public int numToReplace = 0;
        public int numToUppercase = 0;
        /// <summary>
        /// Count of the edits a full answer needs: one per punctuation mark in the solution plus
        /// one per uppercase letter.
        /// </summary>
        public int NumToSolution {
            get { return numToReplace + numToUppercase;  }
        }

        public List<string> solutionLines = new List<string>();
        public List<string> patternLines = new List<string>();
        public List<string> screenLines = new List<string>();


        public A2E1Variant(string aVariant, int exerciseNo, string aPattern) :base(aVariant) {






            // Collapses every run of spaces to a single space, so the doubling below starts from a
            // known spacing.
            for(int pos = aVariant.IndexOf("  "); pos > -1; pos = aVariant.IndexOf("  ")) {
                aVariant = aVariant.Remove(pos, 1);
            }
                       
            
            
            solutionLines = new List<string>(aVariant.Split('\n'));
            for (int j=0; j<solutionLines.Count; j++) {
                solutionLines[j] = solutionLines[j].Trim();
                // Doubles each space whose preceding character is not a pattern mark, e.g. "a b"
                // becomes "a  b", while "a, b" keeps its single space; every word gap then holds
                // exactly one position that becomes a slot.
                for (int k = 1; k < solutionLines[j].Length; k++) {
                    if (solutionLines[j][k] == ' ' && aPattern.IndexOf(solutionLines[j][k - 1]) <= -1) {
                        solutionLines[j] = solutionLines[j].Insert(k, " ");
                        k += 1;
                    }
                }
                patternLines.Add(solutionLines[j].ToLower());
                screenLines.Add(patternLines[j]);
                for (int k = 0; k < patternLines[j].Length; k++) {
                    // A character that changed under ToLower was uppercase in the solution and
                    // must be restored by a click.
                    if (solutionLines[j][k] != patternLines[j][k]) {
                        numToUppercase++;
                    }
                    // A slot is either a pattern mark or the first space of a doubled pair; only
                    // marks count toward numToReplace, because an empty gap is already correct
                    // when left blank. Example "Hello, world." with pattern ",." gives pattern
                    // "hello| world|", screen "hello  world ", numToUppercase 1, numToReplace 2.
                    if (aPattern.IndexOf(patternLines[j][k]) > -1 || ((patternLines[j][k] == ' ') && (k < patternLines[j].Length-1) && (patternLines[j][k + 1] == ' '))) {
                        if (patternLines[j][k] != ' ') {
                            numToReplace++;
                        }
                        // Remove and Insert swap one character, so the lengths of all three
                        // strings stay aligned.
                        patternLines[j] = patternLines[j].Remove(k, 1);
                        patternLines[j] = patternLines[j].Insert(k, "|");
                        screenLines[j] = screenLines[j].Remove(k, 1);
                        screenLines[j] = screenLines[j].Insert(k, " ");
                    }
                }
           }

          
        }
    }

    private List<GameObject> letterImages = new List<GameObject>();
    private List<A2E1Variant> variants = new List<A2E1Variant>();
    /// <summary>
    /// Typed view of the base class's currentVariant; it is valid only after ShowExercise has set
    /// that variant.
    /// </summary>
    private A2E1Variant CurrentVariant { get { return (A2E1Variant)currentVariant; } }
    private float questionHeightThrink;
    private List<RectTransform> sentences;
    private float maxSentenceWidth;
    private float maxSentenceHeight;
    /// <summary>
    /// Counts every accepted drop or click, including one that undoes an earlier change;
    /// AllAtDestination reads it.
    /// </summary>
    private int numSignsChanged;



    public Area2Exercise1Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) : 
    base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint) {
    }

    /// <summary>
    /// Rebuilds the whole variant list from the text source, skipping blank entries, and returns
    /// how many were made.
    /// </summary>
    public override int FillExercises() {
        variants.Clear();
        thePattern = TextParser.Instance.GetValue(areaMarker, patternMarker);


        foreach (string s in TextParser.Instance.GetValues(areaMarker, exerciseMarker)) {
            string exerciseString = s.Trim();
            if (!string.IsNullOrEmpty(exerciseString)) {
                variants.Add(new A2E1Variant(exerciseString, scriptExerciseNo, thePattern));
            }
        }

        variants.MultiListShuffle();

        return variants.Count;
    }

    private void FillNeededWordsList() {
    }

    public override void ShowExercise() {

        //Create area frames
        Vector2 playAreaSize = playAreaRT.sizeDelta;
        // The five vertical bands take 9, 21, 45, 15 and 10 percent of the play area, which sum to
        // its full height.
        float headlineHeight = playAreaSize.y * 0.09f;
        float textHeight = playAreaSize.y * 0.21f;
        workAreaHeight = playAreaSize.y * 0.45f;
        float dragAreaHeight = playAreaSize.y * 0.15f;
        float finishButtonHeight = playAreaSize.y * 0.1f;
        float stdAreaWidth = playAreaSize.x - 2 * LEFT_RIGHT_BORDER;

        Vector2 headlPos = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlBoxSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, headlineHeight);

        Vector2 directionsPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 directionsBoxSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, textHeight);


        //Generate new exercise

        firstTaskShowHint = false;
        // When every variant has been used, the list is refilled and the start hint is requested
        // for the first task of the new round.
        if (variants.Count <= 0) {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];
        numSignsChanged = 0;
        
        Debug.Log($"sentence: {CurrentVariant.solutionLines[0]}");
        // Removes the shown variant so that each variant appears once per round.
        variants.RemoveAt(0);

        FillNeededWordsList();


        maxSentenceWidth = 0;
        maxSentenceHeight = 0;
        float maxSentenceLength = 0;
        workAreaFontSize = 40;

        // Each pass destroys all children of the play area and rebuilds the lines at the current
        // font size. Passes continue, one font point smaller each time, until the widest line fits
        // within the work width minus six borders; only the final pass creates the letter buttons.
        do {
            foreach (Transform aChild in playAreaRT.gameObject.transform) {
                Destroy(aChild.gameObject);
            }


            Vector2 sentenceFramePos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + textHeight);
            Vector2 sentenceFrameSize = new Vector2(stdAreaWidth, workAreaHeight);
            HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "SentenceFrame", TextParser.Instance.headAppBgElements, sentenceFramePos, sentenceFrameSize);


            sentences = new List<RectTransform>();
            for (int j=0; j < CurrentVariant.patternLines.Count; j++) {
                Text textBox = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "Sentence", CurrentVariant.screenLines[j], Vector2.zero, sentenceFrameSize, false, false, workAreaFontSize, TextAnchor.UpperLeft, FontStyle.Normal, true);
                textBox.color = Color.white;
                sentences.Add(textBox.gameObject.GetComponent<RectTransform>());
            }
            // Forces a layout pass so that the sizeDelta values read below reflect the new text.
            Canvas.ForceUpdateCanvases();
            maxSentenceWidth = 0;
            maxSentenceHeight = 0;
            maxSentenceLength = 0;
            for (int j = 0; j < sentences.Count; j++) {
                if (maxSentenceWidth < sentences[j].sizeDelta.x) {
                    maxSentenceWidth = sentences[j].sizeDelta.x;
                }
                if (maxSentenceHeight < sentences[j].sizeDelta.y) {
                    maxSentenceHeight = sentences[j].sizeDelta.y;
                }
                if (maxSentenceLength < CurrentVariant.patternLines[j].Length ) {
                    maxSentenceLength = CurrentVariant.patternLines[j].Length;
                }
            }
            // Centres the block of lines inside the frame. The y value is negated because
            // anchoredPosition grows upward, while the layout positions here grow downward.
            Vector2 sentenceLinePos = new Vector2(sentenceFramePos.x + (sentenceFrameSize.x - maxSentenceWidth) / 2f, -sentenceFramePos.y - (sentenceFrameSize.y - sentences.Count * maxSentenceHeight) / 2f);
            for (int j = 0; j < sentences.Count; j++) {
                sentences[j].anchoredPosition = sentenceLinePos - new Vector2(0, j * maxSentenceHeight);
            }
            if (maxSentenceWidth > (stdAreaWidth - 6 * LEFT_RIGHT_BORDER)) {
                workAreaFontSize--;
            } else {
                CreateLetterButtons();
            }
        } while (maxSentenceWidth > (stdAreaWidth - 6 * LEFT_RIGHT_BORDER));


        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker), headlPos, headlBoxSize, false, false, 25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, FontStyle.Normal, false);
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker), directionsPos, directionsBoxSize, true, false, 30, TextAnchor.MiddleCenter, FontStyle.Normal, false);

        // Twice the average character width of the longest line, used as the tile width.
        float putWidth = (2 * maxSentenceWidth) / maxSentenceLength;
        Vector2 dragImageSize = new Vector2((putWidth) + 6, maxSentenceHeight + 6);

        // Adds one blank tile after the pattern marks, so a wrong mark can be overwritten with a
        // space.
        int numToDrag = thePattern.Length + 1;
        float distance = dragImageSize.x + LEFT_RIGHT_BORDER;
        float dragAreaLen = distance * numToDrag - LEFT_RIGHT_BORDER;
        Vector2 dragPos = new Vector2(LEFT_RIGHT_BORDER + (stdAreaWidth - dragAreaLen) / 2, headlineHeight + textHeight + workAreaHeight + (dragAreaHeight - dragImageSize.y) / 2);
        dragSourceImages.Clear();
        for (int j=0; j < numToDrag; j++) {
            string pat = " ";
            if (j < thePattern.Length) {
                pat = thePattern[j].ToString();
            }            
            // Each tile name ends in its character; DoDropObject reads that last character to know
            // what was dropped.
            Image dragMover = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + pat, TextParser.Instance.headAppBgElements, dragPos + new Vector2(j* distance, 0), dragImageSize);
            dragSourceImages.Add(dragMover);
            HA_UI_Helpers.CreateText(dragMover.gameObject, "PunctuationText" + pat, pat, new Vector2(3,3), dragImageSize - new Vector2(6,6), false, false, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, false);
        }



        Vector2 finishedButtonSize = new Vector2(stdAreaWidth, finishButtonHeight);
        Color finColor = new Color32(255, 255, 255, 160);

        finishedButton = HA_UI_Helpers.CreateButton(playAreaRT.gameObject, "FinishedButton", TextParser.Instance.GetValue("ThinkFinished"), new Vector2(LEFT_RIGHT_BORDER, headlineHeight + textHeight + workAreaHeight + dragAreaHeight), finishedButtonSize, false, false, 50, TextAnchor.MiddleCenter, finColor, true, null, OnFinishedButtonClicked, null);
        autoContinue = null;

        EnableFinishedButton(false);
        FirstTaskShowHint();
        taskFinished = false;
    }

    /// <summary>
    /// Rebuilds one image per character from the current Text contents. It must rerun after every
    /// edit, because each click handler captures the letter and the line string as they were when
    /// it was built.
    /// </summary>
    private void CreateLetterButtons() {
        foreach (GameObject lImg in letterImages) {
            Destroy(lImg);
        }
        letterImages.Clear();
        dropTargetImages.Clear();

        Canvas.ForceUpdateCanvases();

        for (int j=0; j<CurrentVariant.patternLines.Count; j++) {

            Vector2 sentenceLinePos = sentences[j].anchoredPosition;
            // Negates y back to the downward layout coordinates that CreateLetterImage positions
            // use.
            sentenceLinePos.y *= -1;
            Text textBox = sentences[j].gameObject.GetComponent<Text>();
            string sentenceLine = textBox.text;


            for (int k = 0; k < CurrentVariant.patternLines[j].Length; k++) {
                char letter = sentenceLine[k];
                int currK = k;
                bool isPlaceholder = (CurrentVariant.patternLines[j][k] == '|');
                bool isSpace = (CurrentVariant.patternLines[j][k] == ' ');
                string elementName;
                if (isPlaceholder) {
                    // The name encodes the line and character index as "line;index" after the
                    // drop-target prefix; DoDropObject parses it back.
                    elementName = DROP_TARGET_IMG_NAME + j + ";" + currK;
                } else {
                    elementName = "ClickLetter" + letter;
                }
                Image letterImg;
                int consumedWidth;
                // Real spaces in the pattern line get no click handler, so word gaps that are not
                // slots cannot be edited.
                if (isSpace) {
                    letterImg = HA_UI_Helpers.CreateLetterImage(playAreaRT.gameObject, letter, elementName, sentenceLinePos, TextParser.Instance.allTextsFont, workAreaFontSize, maxSentenceHeight, out consumedWidth, null, out workAreaFontSize);
                } else {
                    letterImg = HA_UI_Helpers.CreateLetterImage(playAreaRT.gameObject, letter, elementName, sentenceLinePos, TextParser.Instance.allTextsFont, workAreaFontSize, maxSentenceHeight, out consumedWidth, () => {
                        char newChar;
                        // Clicking a dropped mark clears it to a space. Any other character
                        // toggles case: uppercase first, or lowercase when it is already
                        // uppercase. A blank slot stays unchanged, because ' ' has no case.
                        if (thePattern.IndexOf(sentenceLine[currK]) > -1) {
                            newChar = ' ';
                        }
                        else {
                            newChar = char.ToUpper(sentenceLine[currK]);
                            if (letter == newChar ) {
                                newChar = char.ToLower(sentenceLine[currK]);
                            }
                        }
                        if (letter != newChar) {
                            sentenceLine = sentenceLine.Remove(currK, 1);
                            sentenceLine = sentenceLine.Insert(currK, newChar.ToString());
                            textBox.text = sentenceLine;

                            numSignsChanged += 1;
                            
                            EnableFinishedButton(AllAtDestination());
                            // Rebuilding replaces this image and its closure, so the next click
                            // sees the updated character.
                            CreateLetterButtons();                            
                        }                        
                    }, out workAreaFontSize);
                }
                letterImages.Add(letterImg.gameObject);
                if (isPlaceholder) {
                    dropTargetImages.Add(letterImg);
                }
                // Advances x by the width the helper reports, so the images line up with the
                // rendered text.
                sentenceLinePos.x += consumedWidth;
            }
        }
    }


    /// <summary>
    /// A drop onto a slot replaces that character in the line's Text with the tile's character,
    /// updates the count and the finished button, clears the hint and rebuilds the letters. Either
    /// way, the method returns false and sets fastDragReturn to true.
    /// </summary>
    public override bool DoDropObject(RectTransform draggedObject, RectTransform droppedObject, out bool fastDragReturn) {
        if (droppedObject != null) {

            string pattern = draggedObject.gameObject.name;
            char newChar = pattern[pattern.Length - 1];
            string[] coors = droppedObject.gameObject.name.Remove(0, DROP_TARGET_IMG_NAME.Length).Split(';');
            int aSentence = int.Parse(coors[0]);
            int position = int.Parse(coors[1]);

            Text textBox = sentences[aSentence].gameObject.GetComponent<Text>();
            string sentenceLine = textBox.text;
            sentenceLine = sentenceLine.Remove(position, 1);
            sentenceLine = sentenceLine.Insert(position, newChar.ToString());
            textBox.text = sentenceLine;
            numSignsChanged += 1;
            EnableFinishedButton(AllAtDestination());
            // Passing zero positions with both flags false is the call used here to clear the
            // start hint.
            ShowStartHint(Vector2.zero, Vector2.zero, false, false);
            CreateLetterButtons();
        }

        fastDragReturn = true;
        return false;
    }






    /// <summary>
    /// Points the hint from the first pattern tile whose mark occurs in the solution to that mark's
    /// letter image. The index j runs across all lines in order, which matches the order of
    /// letterImages because every line has the same length in solution and pattern form.
    /// </summary>
    private void FirstTaskShowHint() {
        if (firstTaskShowHint) {
            for (int i = 0; i < thePattern.Length; i++ ) {
                int aSentence = 0;
                int j = 0;
                for (; aSentence < CurrentVariant.solutionLines.Count; aSentence++ ) {
                    for (int k=0; k < CurrentVariant.solutionLines[aSentence].Length; k++ ) {
                        if (thePattern[i] == CurrentVariant.solutionLines[aSentence][k]) {
                            try {
                                Vector2 fromPos = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[i].gameObject);
                                Vector2 destPos = HA_UI_Helpers.GetCenterScreenCoors(letterImages[j].gameObject);
                                ShowStartHint(fromPos, destPos, false, false);
                            } catch(Exception e) {
                                Debug.LogError(e.Message);
                            }
                            // Only one hint is shown, so the search stops at the first match.
                            return;
                        }
                        j++;
                    }
                }
            }
        }
    }




    /// <summary>
    /// Removes the interactive images, then redraws the answer with mismatching characters tinted
    /// red and the model solution in green below it.
    /// </summary>
    public override void OnFinishedButtonClicked() {

        //Model resulting sentence
        taskFinished = true;
        EnableFinishedButton(false);
        
        foreach (Image dragImg in dragSourceImages) {
            Destroy(dragImg.gameObject);
        }
        foreach (GameObject lImg in letterImages) {
            Destroy(lImg);
        }
        letterImages.Clear();
        dropTargetImages.Clear();


        //Print Input
        int numCorrect = 0;
        for (int j = 0; j < sentences.Count; j++) {
            // Moves every line up by half the block height, which frees room for the solution
            // lines drawn underneath.
            sentences[j].anchoredPosition += new Vector2(0, sentences.Count * maxSentenceHeight / 2);
            string sentenceLine = sentences[j].gameObject.GetComponent<Text>().text;
            Vector2 sentenceLinePos = sentences[j].anchoredPosition;
            sentenceLinePos.y *= -1;
            for (int k = 0; k < sentenceLine.Length; k++) {
                // Answer and solution lines have equal lengths because every edit replaces exactly
                // one character.
                bool isError = (sentenceLine[k] != CurrentVariant.solutionLines[j][k]);
                Image letterImg = HA_UI_Helpers.CreateLetterImage(playAreaRT.gameObject, sentenceLine[k], "LetterImage" + sentenceLine[k], sentenceLinePos, TextParser.Instance.allTextsFont, workAreaFontSize, maxSentenceHeight, out int consumedWidth, null, out workAreaFontSize);
                sentenceLinePos.x += consumedWidth;
                if (isError) {
                    letterImg.color = ColorCalc.SetAlpha(GlobalConst.HACOLOR_RED, 0.25f);
                    // numCorrect is incremented here for each character that differs from the
                    // solution.
                    numCorrect += 1;
                }
            }
        }


        //Show model solution
        Vector2 sentenceSolPos = sentences[0].anchoredPosition + new Vector2(0, -sentences.Count * maxSentenceHeight);
        sentenceSolPos.y *= -1;
        for (int j = 0; j < CurrentVariant.solutionLines.Count; j++) {
            Text correctSentence = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "Correct", CurrentVariant.solutionLines[j], sentenceSolPos, new Vector2(maxSentenceWidth, maxSentenceHeight), false, false, workAreaFontSize, TextAnchor.UpperLeft, FontStyle.Normal, true);
            correctSentence.color = GlobalConst.HACOLOR_GREEN;
            sentenceSolPos.y += maxSentenceHeight;
        }



        Vector2 buttonPosition = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
        // Example: with NumToSolution 3 and one mismatching character, the result is (3 - 1) * 100
        // / 3, about 66.7; Max keeps the value from going below zero.
        float wrongPercentage = Mathf.Max(0, (float) (CurrentVariant.NumToSolution - numCorrect) * 100 / CurrentVariant.NumToSolution);
        OnAnswerClicked(wrongPercentage, buttonPosition);
    }


    /// <summary>
    /// Enables the finished button once more than half of the needed edits have been made. Integer
    /// division applies, so with NumToSolution 3 the limit is 1 and two changes are needed.
    /// </summary>
    public override bool AllAtDestination() {
        return (numSignsChanged > CurrentVariant.NumToSolution/2);
    }







}
