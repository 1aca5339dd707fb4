using HAExtensionMethods;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Attached to the play area object of an ordering exercise. The exercise offers
/// a set of mixed up words of a sentence, generated numbers or words for an
/// alphabetical order as drag sources. The patient has to drag them onto the
/// drop targets in the correct order. Afterwards the result is checked and the
/// correct order is shown.
///
/// The definition of the exercises, i. e. the sentences and word lists, is
/// defined by the text script.
/// </summary>
public class Area3Exercise16Script : CommonAreaExerciseScript
{
    #region class A3E16Variant
    /// <summary>
    /// Helper class to encapsulate a sentence and its needed properties.
    /// </summary>
    private class A3E16Variant: CommonVariant
    {
        public List<string> resultWords;                // the result words are the words of the sentence split by blanks
        public List<string> alternateResultWords;       // the max. one alternative result word list from explode of second version into second word list
        public List<string> mixedWords;                 // the mixed up version of the result words
        public List<int> idxs = new List<int>();        // to remember the mixing of the result word
        public int numWords;                            // number of words to arrange
        public int numLines;                            // the number of lines words should be arranged in (at best solution)
        public int numCols;                             // the number of columns words should be arranged at
        public string punctuationMark;                  // the punctuation mark at the end of the sentence

        /// <summary>
        /// create a variant for a sentence, which may contain a second version.
        /// </summary>
        /// <param name="aSentence"></param>
        /// <param name="exerciseNo"></param>
        public A3E16Variant(string aSentence, int exerciseNo) : base(aSentence)
        {
            // After this call aSentence holds only the first version, with the marked second
            // version cut out. The exception text below therefore shows the shortened sentence.
            DivideIntoAlternativeSentences(aSentence, out aSentence, out string alternateSentence); // look for alterate sentence

            // A second version of exactly "--" marks a sentence that must not be used. Callers
            // catch the exception and skip the sentence.
            if (alternateSentence == "--")
                throw new ArgumentException("sentence is excluded from use: " + aSentence);

            resultWords = new List<string>(aSentence.Split(' ')); // split the string into its words ...
            if (string.IsNullOrEmpty(alternateSentence))
                alternateResultWords = new List<string>(resultWords);
            else
            {
                alternateResultWords = new List<string>(alternateSentence.Split(' '));
                // The answer check compares words by position, so both versions must have the same
                // number of words.
                if (alternateResultWords.Count != resultWords.Count)
                    throw new ArgumentException("word count mismatch at second variant: " + alternateSentence);
            }

            // most words in the word lists start with a capital letter cause they are the first word of their sentence. This is wrong if they are used in the middle of an sentence.
            // so all first words of sentences are forced to start with a lower caser, but not in case of german language or if they are part of a name
            if (UserDataSaver.instance.choosenUser.patient.speech.Substring(0, 2) != "de")
            {
                resultWords[0] = resultWords[0].ToLower();
                alternateResultWords[0] = alternateResultWords[0].ToLower();
            }

            // Both word lists lose the last character of their last word. The punctuation must
            // agree, because only one mark is shown after the drop targets.
            punctuationMark = RemovePuctuationMark(resultWords);
            string alternatePunctuationMark = RemovePuctuationMark(alternateResultWords);
            if (punctuationMark != alternatePunctuationMark)
                throw new ArgumentException("punctuation mark mismatch at second variant: " + alternateSentence);

            mixedWords = new List<string>(resultWords);
            numWords = mixedWords.Count;

            // Exercise 16 gives 1 line, 17 gives 2 and 18 gives 3. For example, 11 words in
            // exercise 18 give 11 / 3 = 3 columns, and the remainder of 2 raises this to 4
            // columns.
            numLines = exerciseNo - 15; // Ex17 => 2 lines, Ex18 => 3 lines
            numCols = numWords / numLines;

            if (numWords % numLines > 0)
                numCols++; // various number of columns per line

            AssignIndexAndMix();
        }

        /// <summary>
        /// Helper function to remove the first punctuation mark from sentence word list and return it.
        /// </summary>
        /// <param name="words">working on</param>
        /// <returns>found puctuation mark e. g. "." with out bracket</returns>
        string RemovePuctuationMark(List<string> words)
        {
            // The last word must end in the punctuation character. Exactly one character is cut
            // off, whatever it is.
            string lastComponent = words[words.Count - 1];
            string punctuationMark = lastComponent[lastComponent.Length - 1].ToString();
            lastComponent = lastComponent.Remove(lastComponent.Length - 1);
            words[words.Count - 1] = lastComponent;
            return punctuationMark;
        }

        /// <summary>
        /// create a variant for numbers choosen out of a gaussian curve distribution
        /// </summary>
        /// <param name="meanValue"></param>
        /// <param name="variation"></param>
        public A3E16Variant(float meanValue, float variation, int exerciseNo): base("generated numbers")
        {
            numWords = 6;
            // Exercises 19 and 20 show one row of six numbers. Exercises 21 and 22 show two rows
            // of three.
            numLines = exerciseNo < 21 ? 1 : 2;
            numCols = numWords / numLines;

            punctuationMark = null;

            List<int> numbers = new List<int>();
            int cnt = 0;
            while (cnt < numWords)
            {
                // Random.Range for floats includes both ends, and rounding then merges nearby
                // draws into one integer. Repeated values are drawn again, so the loop only ends
                // once the range holds six distinct rounded values. With mean 10 and variation 5
                // the candidates are 5 to 15.
                int loopValue = Mathf.RoundToInt(UnityEngine.Random.Range(meanValue - variation, meanValue + variation));
                bool numberAllreadyFound = false;
                foreach (int exists in numbers)
                {
                    if (loopValue == exists)
                    {
                        numberAllreadyFound = true;
                        break;
                    }
                }

                if (!numberAllreadyFound)
                {
                    numbers.Add(loopValue);
                    cnt++;
                }
            }
            // Exercises 19 and 21 ask for ascending order. Exercises 20 and 22 ask for descending
            // order.
            if (exerciseNo == 19 || exerciseNo == 21)
                numbers.Sort();
            else
                numbers.Sort(((int i1, int i2) => { return i2.CompareTo(i1); }));

            resultWords = new List<string>(); // need a List of Strings for base class
            CultureInfo culture = new CultureInfo(UserDataSaver.instance.choosenUser.patient.speech);

            if (exerciseNo < 21) // Ex19 or Ex20
                for (int cntNumbers = 0; cntNumbers < numWords; cntNumbers++)
                    resultWords.Add(numbers[cntNumbers].ToString("n0", culture));
            else // Ex21 or Ex22
                for (int cntNumbers = 0; cntNumbers < numWords; cntNumbers++)
                    resultWords.Add(numbers[cntNumbers].NumberToWords(UserDataSaver.instance.choosenUser.patient.speech, false));
                    
            mixedWords = new List<string>(resultWords);
            AssignIndexAndMix();
        }


        /// <summary>
        /// The variant, that is used for the alphabetical order exercises built from a list of words.
        /// </summary>
        /// <param name="theWords"></param>
        public A3E16Variant(List<string> theWords) : base(theWords)
        {
            numWords = theWords.Count;
            // Six words fit in one line. Any other count is split over two lines.
            numLines = numWords == 6 ? 1 : 2;
            numCols = numWords / numLines;

            punctuationMark = null;

            // This sorts the caller's list in place, and the sorted order is the correct answer.
            theWords.Sort();

            resultWords = new List<string>(theWords);
            mixedWords = new List<string>(theWords);

            AssignIndexAndMix();
        }

        /// <summary>
        /// idxs[i] is the correct position of mixedWords[i]. The mixing is repeated until at least
        /// one word is away from its correct place, so the patient never sees the solution order.
        /// </summary>
        void AssignIndexAndMix()
        {
            // fill a indecieswith 0 based numbering
            for (int i = 0; i < mixedWords.Count; i++)
                idxs.Add(i);

            //make sure at least one needle will differ from it's correct source needle
            bool mixOk = mixedWords.Count > 1;
            while (mixOk)
            {
                mixedWords.MultiListShuffle(idxs);

                for (int i = 0; i < idxs.Count; i++)
                {
                    if (i != idxs[i])
                    {
                        mixOk = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// static helper function to test a textstring for second version and return part of first version plus second version as needed
        /// </summary>
        /// <param name="textToDivide">text to split into parts</param>
        /// <param name="firstPart">part one text out of sentence (return)</param>
        /// <param name="secondPart">part two text out of sentence (return)</param>
        public static void DivideIntoAlternativeSentences(string textToDivide, out string firstPart, out string secondPart)
        {
            firstPart = textToDivide; // default
            secondPart = null;

            if (!string.IsNullOrEmpty(textToDivide))
            {
                int secondVersionStart = textToDivide.IndexOf(TextParser.SECOND_VERSION_START_MARKER);
                int secondVersionEnd = textToDivide.IndexOf(TextParser.SECOND_VERSION_END_MARKER);

                // The markers are taken as two characters long. The end marker must lie more than
                // two characters after the start, so an empty second version is ignored.
                if (secondVersionStart > (-1) && secondVersionEnd > (secondVersionStart + 2))
                {
                    // The second version is the text between the two markers.
                    secondPart = textToDivide.Substring(secondVersionStart + 2, secondVersionEnd - secondVersionStart - 2);
                    // This removes both markers and the text between them, leaving only the first
                    // version.
                    firstPart = textToDivide.Remove(secondVersionStart, secondVersionEnd - secondVersionStart + 2);
                }
            }
        }
    }
    #endregion class A3E16Variant

    /// this exercise needs also this little offset top left corner from canvas to be able to drop on the needles
    Vector2 dropTargetTopLeft;

    /// <summary>
    /// These flags are set in ShowExercise and must be set before FillExercises reads them.
    /// </summary>
    bool buildSentenceExercise;         // exercise is a building sentences exercise (e1 ... e18)
    bool sortNumbersExercise;           // exercise is a sort the numbers exercise (e19 ... e22)
    bool orderAlphabeticalExercise;     // exercise is a alphabetical build exercise (e23 + e24)

    List<A3E16Variant> variants = new List<A3E16Variant>(); // the different variants (sentences built of words) for exercise

    //gaussian values for sort numbers exercise
    float numbersMean = 10.0f;
    float numbersVarianz = 5.0f;
    float numbersMeanFactor = 1.5f;   // factor to leveup mean
    float numbersVarianzFactor = 1.2f; // factor to level up variation
    float numbersMaxValue = 99999f;
    float numbersMinValue = 10f;

    /// <summary>
    /// standard construct
    /// </summary>
    /// <param name="aArea">calling area of this exercise.</param>
    /// <param name="aExerciseNo">sequence number of exercise in exercises calling area.</param>
    /// <param name="aNeglectRight">true if NG.</param>
    /// <param name="aPlayAreaRT">playing area RectTransform.</param>
    /// <param name="aOnAnswerClicked">deligate function caller as pump for button clicks.</param>
    /// <param name="aShowStartHint">deligate function to show the start hint.</param>
    public Area3Exercise16Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, System.Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
        // nothing to do
    }

    /// <summary>
    /// the current variant
    /// </summary>
    private A3E16Variant CurrentVariant
    {
        get
        {
            return (A3E16Variant)currentVariant;
        }
    }

    /// <summary>
    /// fills the exercise list, usually already randomized, if appropriate, and returns the number of exercises in list.
    /// </summary>
    /// <returns>number of exercises in list.</returns>
    public override int FillExercises()
    {
        variants.Clear();
        if (buildSentenceExercise)
        {
            // sentence building exercises have a different structure.
            // defined as ";" seperated pairs for the exercise no.

            List<string> exerciseMarkerPairs = TextParser.TrimAndEraseEmpty(new List<string>(TextParser.Instance.GetValue(areaMarker, exerciseMarker, -1).Split(new char[] { ';' })));
            List<string> loadedSentences = new List<string>();

            foreach (string markerPair in exerciseMarkerPairs)
            {
                // Each entry names another area and exercise whose sentences are reused, as in
                // "AreaX.ExerciseY".
                string[] area_exercise_pair = markerPair.Split(new char[] { '.' });
                if (area_exercise_pair.Length != 2)
                    throw new ArgumentException("exrecise marker has wrong format (AreaX.ExerciseY expected): ", markerPair);
                loadedSentences.AddRange(LoadSentences(area_exercise_pair[0], area_exercise_pair[1]));
            }

            // Since we are building sentences from words, we want sentences with
            // a defined number of words. For the first of three exercises we
            // want to use sentences with up to five words, for the second
            // with six to ten words and for the last one with eleven to fifteen words.
            int minWordCount = 1;
            // These are the limits for exercise 16; exercises 17 and 18 override them below.
            int maxWordCount = 5;
            if (scriptExerciseNo == 17)
            {
                minWordCount = 6;
                maxWordCount = 10;
            }
            if (scriptExerciseNo == 18)
            {
                minWordCount = 11;
                maxWordCount = 15;
            }

            foreach (string sentence in loadedSentences)
            {
                // Only the first version is counted for the word limits. The second version is
                // checked against it in the variant constructor.
                A3E16Variant.DivideIntoAlternativeSentences(sentence, out string firstVersion, out string secondVersion); // there may be a second version in secondaryVersion, in that case the first part is the first version

                string[] words = firstVersion.Split(new char[] { ' ' });
                if (words.Length >= minWordCount && words.Length <= maxWordCount)
                {
                    // A sentence that fails validation is only logged and left out, so the list
                    // may end up shorter or empty.
                    try
                    {
                        variants.Add(new A3E16Variant(sentence, scriptExerciseNo));
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message);
                    }                    
                }
            }
        }
        else
        { // make variants from word lists defined in TextParser
            int firstExerciseNo;
            int wordCount;
            if (scriptExerciseNo == 23)
            {
                // Exercise 23 draws from the lists Exercise8a and 8b with six words per task.
                // Every other exercise draws from Exercise9a and 9b with ten words.
                firstExerciseNo = 8;
                wordCount = 6;
            }
            else
            {
                firstExerciseNo = 9;
                wordCount = 10;
            }

            // Collect all words from lists: Exercise8a and Exercise8b (6 words)
            // or Exercise9a and Exercise9b (10 words)
            List<string> mergedWordList = new List<string>();
            for (char pseudoEnum = 'a'; pseudoEnum < 'c'; pseudoEnum++)
            {
                string exerciseNo = "Exercise" + firstExerciseNo + pseudoEnum;
                List<string> alphaBeticalExersices = TextParser.Instance.GetValues(areaMarker, exerciseNo);
                foreach (string wordList in alphaBeticalExersices)
                {
                    mergedWordList.AddRange(wordList.Split(new char[] { ';' }));
                }
            }

            // only if we have 5 enough words left to build an extra exercise
            while (mergedWordList.Count >= wordCount + 5)
            {
                // choose 6 or 10 words
                List<string> randomList = new List<string>();
                while (randomList.Count < wordCount)
                {
                    int idx = UnityEngine.Random.Range(0, mergedWordList.Count);

                    // A word already chosen is not added twice. The picked entry is removed from
                    // the pool either way.
                    if (randomList.IndexOf(mergedWordList[idx]) == -1)
                        randomList.Add(mergedWordList[idx]);

                    mergedWordList.RemoveAt(idx);
                }

                variants.Add(new A3E16Variant(randomList));
            }
        }

        // The order is mixed here once, and ShowExercise then always takes the first entry.
        variants.MultiListShuffle(); // once exercise list is complete shuffle it once and for all

        return variants.Count; // return number of exercises
    }

    /// <summary>
    /// loads the sentence pool for an exercise and returns the list of possible sentences
    /// </summary>
    /// <param name="areaMarker">marker for area of sentence pool</param>
    /// <param name="exerciseMarker">exercise marker</param>
    /// <returns>list of sentences</returns>
    private List<string> LoadSentences(string areaMarker, string exerciseMarker)
    {
        areaMarker = areaMarker.Trim();
        exerciseMarker = exerciseMarker.Trim();

        List<string> loadedSentences = TextParser.Instance.GetValues(areaMarker, exerciseMarker);
        if (loadedSentences == null || loadedSentences.Count == 0)
            throw new ArgumentException(string.Format("no sentences found at {0}, marker {1}", areaMarker, exerciseMarker));

        // skip empty sentences and replace dashes by blanks
        List<string> cleanedSentences = new List<string>();
        foreach (string orgSentence in loadedSentences)
        {
            if (orgSentence.Trim() == "")
                continue;

            List<string> parts = TextParser.TrimAndEraseEmpty(new List<string>(orgSentence.Split(new char[] { ';' })));

            // if second version then the sentence parts are wrong and must be "repaired" since the result of applying the placeholders in sentence 1 and 2 are different in their word count
            if (exerciseMarker == "Exercise2" || exerciseMarker == "Exercise4")
            {
                // Without the word in parts[1] the placeholder could not be filled.
                if (parts.Count < 2)
                    throw new IndexOutOfRangeException("at least 2 parts needed at sentence: " + orgSentence);

                try
                {
                    A3E16Variant.DivideIntoAlternativeSentences(parts[0], out string firstVersion, out string secondVersion); // there may be a second version

                    firstVersion = string.Format(firstVersion, (object)parts[1]); // plugin first version

                    if (!string.IsNullOrEmpty(secondVersion))
                        firstVersion += TextParser.SECOND_VERSION_START_MARKER + secondVersion + TextParser.SECOND_VERSION_END_MARKER; // plugin second version to first version

                    cleanedSentences.Add(TextMarker.EraseImageTags(firstVersion));
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message + ": " + parts[0]);
                }
            }
            else
            {
                foreach (string part in parts)
                {
                    // Every ";" separated part counts as its own sentence. Dashes become blanks,
                    // so "a-b" turns into the two words "a b".
                    cleanedSentences.Add(SubstMinusBySpace(TextMarker.EraseImageTags(part)));
                }
            }
        }

        return cleanedSentences;
    }

    /// <summary>
    /// replaces the dashes in the trimmed text by blanks
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    string SubstMinusBySpace(string s)
    {
        s = s.Trim();

        if (!string.IsNullOrEmpty(s))
        {
            // Joining the parts with single blanks changes every dash into one blank and keeps all
            // other text as it was.
            string[] sArray = s.Split(new char[] { '-' });
            s = "";
            for (int i = 0; i < sArray.Length; i++)
            {
                s += sArray[i];
                if (i < sArray.Length - 1)
                    s += " ";
            }
        }

        return s;
    }

    /// if we build an alphabetical order exercise we need also images for those words, so fill the needed list and start the coroutine to get them
    private void FillNeededWordsList()
    {
        if (orderAlphabeticalExercise)
        {
            //make copy of all relevant words in this exercise
            wordsNeededImagesFor = new List<string>(CurrentVariant.resultWords);
            TextParser.Instance.StartCoroutine(RequestImagelistForWords());
        }
    }

    /// <summary>
    /// show the exercise on playing area with all given parameters
    /// </summary>
    public override void ShowExercise()
    {
        //set variant bools
        buildSentenceExercise = scriptExerciseNo <= 18;
        sortNumbersExercise = scriptExerciseNo > 18 && scriptExerciseNo < 23;
        orderAlphabeticalExercise = scriptExerciseNo >= 23;

        ///////////////////////////
        /// preparational work
        ///////////////////////////

        // if variants list is empty then first fill it
        if (buildSentenceExercise || orderAlphabeticalExercise)
        {
            firstTaskShowHint = false;
            // Refilling happens when the list is empty, either at the start or after every task
            // was used. A hint is shown for the first task after each refill.
            if (variants.Count == 0) // if all sentences used then use them again, but with hints
            {
                FillExercises();
                firstTaskShowHint = true;
            }
            // The task is taken from the front of the list and removed there, so no task repeats
            // until the list is refilled.
            currentVariant = variants[0];

            // feedback to monitor only a few sentences are displayed to obvserve effect ... 
            string monitorText = "";
            foreach (string word in CurrentVariant.resultWords)
            {
                monitorText += word + ", ";
            }
            Debug.Log(string.Format("correct order of words: {0}", monitorText));

            //... and now remove it, the first entry of list
            variants.RemoveAt(0);
        }

        // if we have a number exercise we must create a new one every time
        if (sortNumbersExercise)
        {
            // The hint is only shown while the mean is still at its starting value of 10.
            firstTaskShowHint = numbersMean == 10.0f;
            // Number tasks are never reused. A new set is drawn every time using the current
            // difficulty.
            currentVariant = new A3E16Variant(numbersMean, numbersVarianz, scriptExerciseNo);
        }

        FillNeededWordsList();

        // get dimensions of parent (play area)
        Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        //prepare variables to set up display
        // margins
        float usableWidth = playAreaSize.x - 2.0f * LEFT_RIGHT_BORDER;
        BUTTON_BORDER = 2.0f;

        //hoop images works with png and has a needle hole of about 10 pixel
        Vector2 needleHoleOffset = new Vector2(10.0f, 10.0f);

        // building step 0 texts
        float headlineTextHeight = playAreaSize.y * 0.09f;
        Vector2 headlineTextTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0.0f);
        Vector2 headlineTextSize = new Vector2(usableWidth, headlineTextHeight);


        // building step 1 texts
        float directionsTextHeight = playAreaSize.y * 0.15f;
        Vector2 directionsTextTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight);
        Vector2 directionsTextSize = new Vector2(usableWidth, directionsTextHeight);

        // building step 2 drag from area
        float dragFromAreaHeight = playAreaSize.y * 0.315f;
        Vector2 dragAreaTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight + directionsTextHeight);

        // building step 3 drop area
        float dropAreaOffset = playAreaSize.y * 0.02f;
        float dropAreaHeight = playAreaSize.y * 0.315f;
        // The drop area starts below the headline, the directions, the drag area and a small gap.
        // AllAtDestination uses this value as the border line.
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight + directionsTextHeight + dragFromAreaHeight + dropAreaOffset);
        Vector2 areaSize = new Vector2(usableWidth, dropAreaHeight);

        // building step 4 finished button
        float finishedButtonHeight = playAreaSize.y * 0.1f;
        Vector2 finishedButtonTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineTextHeight + directionsTextHeight + dragFromAreaHeight + dropAreaOffset + dropAreaHeight);
        Vector2 finishedButtonSize = new Vector2(usableWidth, finishedButtonHeight);

        //remove all childs
        foreach (Transform ch in playAreaRT.gameObject.transform)
        {
            // Children are destroyed at the end of the frame, so the old objects still exist while
            // the new ones are created.
            UnityEngine.Object.Destroy(ch.gameObject);
        }

        //////////////////////////////////
        /// building step 0
        //////////////////////////////////
        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker), headlineTextTopLeft, headlineTextSize, false, false,
            25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, FontStyle.Normal, false);

        //////////////////////////////////
        /// building step 1
        //////////////////////////////////
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker), directionsTextTopLeft, directionsTextSize, true, false,
            30, TextAnchor.MiddleCenter, FontStyle.Normal, false);

        ////////////////////////////////
        /// build finish button
        ////////////////////////////////
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TextParser.Instance.GetValue("Finished"), finishedButtonTopLeft, finishedButtonSize, false, false,
                50, TextAnchor.MiddleCenter, Color.white, true, null, OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);
        autoContinue = finishedButton.gameObject.AddAutoContinueToButton(false, true, 50, true);
        // The finished button stays off until it is enabled elsewhere.
        EnableFinishedButton(false);

        //////////////////////////////////
        /// building step 2
        //////////////////////////////////

        workAreaFontSize = 40;
        Vector2 biggestTextWidthHeight;
        Vector2 hoopSize;
        float hoopHeight;
        bool retry;
        do
        {
            // for building drop targets we need text images with a drag text. We create a number of them and take the longest words to calculate the size of the hoops.
            List<RectTransform> textImg = new List<RectTransform>();
            foreach (string word in CurrentVariant.mixedWords)
            {
                string textToDisplay = word;
                if (orderAlphabeticalExercise)
                {
                    // Blanks after the word leave room for the text under the image.
                    textToDisplay += "   "; // 3x blank for blank under image

                    // When images are shown, the extra blanks before the word make the measured
                    // size larger. This leaves room for the image.
                    if (APHADataSaver.instance.current_APHA_Param.ShowImages)
                        textToDisplay = "   " + textToDisplay; // 3x blank to enlarge drag image after size calculation 
                }

                Text textImage = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "Word_" + word, textToDisplay, new Vector2(0, 0), new Vector2(100, 100), false, false,
                    workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, true);

                textImg.Add(textImage.gameObject.GetComponent<RectTransform>());
            }
            // The canvas is updated so the sizeDelta values read below reflect the text content.
            Canvas.ForceUpdateCanvases();

            //find biggest width and height
            biggestTextWidthHeight = Vector2.zero;
            foreach (RectTransform drag in textImg)
            {
                if (biggestTextWidthHeight.x < drag.sizeDelta.x)
                    biggestTextWidthHeight.x = drag.sizeDelta.x;
                if (biggestTextWidthHeight.y < drag.sizeDelta.y)
                    biggestTextWidthHeight.y = drag.sizeDelta.y;

                // These texts are only used for measuring and are removed once their size is
                // known.
                UnityEngine.Object.Destroy(drag.gameObject);
            }

            //calc hoop size and needed space and try to get minimum required width, if size is too big, retry with a smaller font size
            hoopSize = biggestTextWidthHeight + 2.0f * needleHoleOffset;
            // The hoops must fit side by side in one row. For example, 4 columns of 200 wide with
            // a border of 2 need 4 × 200 + 3 × 2 = 806.
            float minCanvasWidth = hoopSize.x * CurrentVariant.numCols + BUTTON_BORDER * (CurrentVariant.numCols - 1);
            hoopHeight = hoopSize.y + BUTTON_BORDER;

            // decrement font size if sprite looks bigger than needed
            retry = minCanvasWidth > usableWidth || (hoopHeight * CurrentVariant.numLines > dragFromAreaHeight);
            if (retry)
                workAreaFontSize--;

        } while (retry && workAreaFontSize > 10);
        Debug.Log("workAreaFontSize: " + workAreaFontSize);

        // calc number of columns and adjust rows if neccessary
        CurrentVariant.numCols = Mathf.FloorToInt(usableWidth / (hoopSize.x + BUTTON_BORDER));
        if (CurrentVariant.numCols > CurrentVariant.numWords)
            CurrentVariant.numCols = CurrentVariant.numWords; // avoid line with no needle

        //adjust rows, may be more if there are plenty words
        CurrentVariant.numLines = CurrentVariant.numWords / CurrentVariant.numCols;
        if (CurrentVariant.numWords % CurrentVariant.numCols > 0)
            CurrentVariant.numLines++;

        // row width
        float rowWidth = hoopSize.x * CurrentVariant.numCols + BUTTON_BORDER * (CurrentVariant.numCols - 1);

        // calc behind use top left with center offset this is the drop targets
        dropTargetImages.Clear();
        // The block of hoops is centred inside the drop area.
        Vector2 topLeftAtDropArea = dropTargetTopLeft + (areaSize - new Vector2(rowWidth, hoopHeight * CurrentVariant.numLines)) / 2.0f;

        int cntTile = 0;

        Vector2 lastPlacedLeftBottomBorder = Vector2.zero;

        for (int line = 0; line < CurrentVariant.numLines; line++)
        {
            Vector2 lineLeftTop = topLeftAtDropArea + new Vector2(0, line * hoopHeight);
            for (int col = 0; col < CurrentVariant.numCols; col++)
            {
                if (cntTile < CurrentVariant.numWords)
                {
                    lastPlacedLeftBottomBorder = lineLeftTop + new Vector2(col * (hoopSize.x + BUTTON_BORDER), 0);
                    // A drop target is named with the correct index of the word on the same tile.
                    // The hint uses this index.
                    Image dropTarget = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + CurrentVariant.idxs[cntTile], TextParser.Instance.headAppBgElements, lastPlacedLeftBottomBorder, hoopSize, dropTargetImageColor, false);
                    dropTargetImages.Add(dropTarget);
                }

                cntTile++;
            }
        }

        if (!string.IsNullOrEmpty(CurrentVariant.punctuationMark))
        {
            // The punctuation mark is placed right after the last drop target.
            HA_UI_Helpers.CreateText(playAreaRT.gameObject, "PuctuationMark", CurrentVariant.punctuationMark, lastPlacedLeftBottomBorder + new Vector2(hoopSize.x, needleHoleOffset.y), biggestTextWidthHeight, false, false,
                workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, true);
        }

        // calc behind use top left with center offset this is the drag sources
        dragSourceImages.Clear();
        // The drag sources use the same grid as the drop targets, centred in the drag area.
        topLeftAtDropArea = dragAreaTopLeft + (areaSize - new Vector2(rowWidth, hoopHeight * CurrentVariant.numLines)) / 2.0f;

        cntTile = 0;
        for (int line = 0; line < CurrentVariant.numLines; line++)
        {
            Vector2 lineLeftTop = topLeftAtDropArea + new Vector2(0, line * hoopHeight);
            for (int col = 0; col < CurrentVariant.numCols; col++)
            {
                if (cntTile < CurrentVariant.numWords)
                {
                    string word = CurrentVariant.mixedWords[cntTile];

                    lastPlacedLeftBottomBorder = lineLeftTop + new Vector2(col * (hoopSize.x + BUTTON_BORDER), 0);
                    // The object name holds the word itself. The answer check removes
                    // DRAG_IMG_NAME to get the word back.
                    Image dragSource = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + word, TextParser.Instance.headAppBgElements, lastPlacedLeftBottomBorder, hoopSize, Color.white, false);
                    dragSourceImages.Add(dragSource);

                    string textToDisplay = word;

                    //create a text image for the word and if alphabetical order exercise also a underline image (16pixel high)
                    HA_UI_Helpers.CreateText(dragSource.gameObject, "DragText" + word, textToDisplay, needleHoleOffset, biggestTextWidthHeight,
                        orderAlphabeticalExercise, orderAlphabeticalExercise, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, false, word);
                }
                cntTile++;
            }
        }

        EnableFinishedButton(false);

        FirstTaskShowHint();

        taskFinished = false;
    }

    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                int idxOfImageToDrag = 0; // fake

                // This finds the tile holding the word with correct index 0. The hint drags that
                // word to the first drop target.
                for (int i = 0; i < CurrentVariant.idxs.Count; i++)
                {
                    int currentIdx = CurrentVariant.idxs[i];
                    if (currentIdx == 0)
                    {
                        idxOfImageToDrag = i;
                        break;
                    }
                }

                Vector2 sourceWordPos = dragSourceImages[idxOfImageToDrag].gameObject.GetCenterScreenCoors();
                Vector2 targetDropPos = dropTargetImages[0].gameObject.GetCenterScreenCoors();

                ShowStartHint(sourceWordPos, targetDropPos, false, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// a little help function to tell the numer of errors at offered result
    /// </summary>
    /// <param name="solution">offerd solution that has to be cross checked</param>
    /// <returns>number of errors</returns>
    int NumErrorsAtVariant(List<string> solution)
    {
        //avoid problems with missing words
        if (solution == null)
            return dragSourceImages.Count;

        int errCount = 0;
        for (int i = 0; i < dragSourceImages.Count; i++)
        {
            // dragSourceImages must already be sorted into reading order, so index i is the i-th
            // place of the answer.
            if (dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) != solution[i])
            {
                errCount++;
            }
        }

        return errCount;
    }

    /// <summary>
    /// This method is called if the user finishes his exercise.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // Both lists are sorted by their positions on screen, so the same index pairs a dragged
        // word with its drop place. Top rows come first because y rises upward, and then left to
        // right.
        dragSourceImages.Sort(OrderByYAndX);
        dropTargetImages.Sort(OrderByYAndX);

        int errCount = 0;
        //first version might by wrong nut 2nd version could be right, fix the result to the one wiith less errors
        if ((CurrentVariant.alternateResultWords != null) && (NumErrorsAtVariant(CurrentVariant.alternateResultWords) < NumErrorsAtVariant(CurrentVariant.resultWords)))
            CurrentVariant.resultWords = CurrentVariant.alternateResultWords; // exchange the sentence words with the alternatives

        // make a color trace for the correct and incorrect needles
        for (int i = 0; i < dragSourceImages.Count; i++)
        {
            // Here errCount counts the words in the right place, and this count becomes the
            // success percentage.
            if (dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) == CurrentVariant.resultWords[i])
            {
                errCount++;
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
            }
            else
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;

            // creating a solution in the drop area with fontsize, style and color of dragtext above in but always top left
            Text dragSourceSolution = HA_UI_Helpers.CreateText(dropTargetImages[i].gameObject, "SolutionText", CurrentVariant.resultWords[i], new Vector2(3, 3),
                dropTargetImages[i].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6, 6), false, false, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, false);
            dragSourceSolution.color = GlobalConst.HACOLOR_GREEN;


        }

        //calc success percentage
        float percentage = 100.0f * errCount / (1.0f * dragSourceImages.Count);

        //adjust the level up / down gauss parameters
        if (percentage > 99f && sortNumbersExercise && numbersMean * numbersMeanFactor <= numbersMaxValue)
        {
            numbersMean *= numbersMeanFactor;
            numbersVarianz *= numbersVarianzFactor;
        }

        // A score below the threshold lowers mean and spread again, but never so far that the mean
        // falls under 10.
        if (percentage < APHAConst.CORRECT_PERCENT_THRESHOLD && sortNumbersExercise && numbersMean / numbersMeanFactor >= numbersMinValue)
        {
            numbersMean /= numbersMeanFactor;
            numbersVarianz /= numbersVarianzFactor;
        }

        Vector2 centerButtonScreen = finishedButton.gameObject.GetCenterScreenCoors();
        OnAnswerClicked(percentage, centerButtonScreen); // prepares OnContinue button click, returns the percentage of success
    }

    int OrderByYAndX(Image i1, Image i2)
    {
        RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
        int left1 = Mathf.RoundToInt(rt1.localPosition.x);
        int top1 = Mathf.RoundToInt(rt1.localPosition.y);
        int left2 = Mathf.RoundToInt(rt2.localPosition.x);
        int top2 = Mathf.RoundToInt(rt2.localPosition.y);

        // Positions are rounded to whole units so small offsets do not split a row. A higher y
        // comes first.
        int result = top2 - top1;
        if (result == 0)
            return left1 - left2;
        else
            return result;
    }

    // this exercise check addional top sourc area upper border
    public override bool AllAtDestination()
    {
        bool check = true;
        foreach (Image dragImg in dragSourceImages)
        {
            // anchoredPosition y is negative going down. Every drag image must be at or below the
            // top of the drop area to count as placed.
            if (dragImg.gameObject.GetComponent<RectTransform>().anchoredPosition.y > -dropTargetTopLeft.y)
            {
                check = false;
                break;
            }
        }

        return check;
    }
}
