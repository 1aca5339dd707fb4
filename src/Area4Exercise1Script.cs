/*
 * Builds a multiple-choice exercise from text entries: each entry is parsed into a question, a
 * list of answers and the position of the correct answer, and the answers are shown as a row of
 * buttons under the question. FillExercises parses every entry into the shuffled variants list.
 * ShowExercise takes the first remaining variant, refilling the list when it is empty and showing
 * a start hint after such a refill. It then requests the images it needs and lays out the play
 * area. A click grades the answer through ButtonsShowErrorInfo and passes the points to
 * OnAnswerClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Area4Exercise1Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Loaded only for exercise 1 and exercises above 4, otherwise null. Exercise 1 splits it on
    /// ';' into the two answer labels, exercise 5 prepends it to each combined entry as the
    /// question, and exercise 6 splits it on '_' into question pieces.
    /// </summary>
    public string sPattern;
    /// <summary>
    /// Queue of parsed variants that are not yet shown; ShowExercise removes one from the front
    /// each time.
    /// </summary>
    List<A4E1Variant> variants = new List<A4E1Variant>();

    public Area4Exercise1Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT,
                     Action<float/*points*/, Vector2/*screen position*/> aOnAnswerClicked,
                     Action<Vector2/*from*/, Vector2/*to*/, bool/*fadingin*/, bool/*fadeout*/> aShowStartHint) : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
        if (scriptExerciseNo == 1 || scriptExerciseNo > 4)
            sPattern = TextParser.Instance.GetValue(areaMarker, patternMarker, -1);
        else
            sPattern = null;
        exerciseWithDragDrop = false;
    }

    A4E1Variant CurrentVariant { get { return (A4E1Variant)currentVariant; } }

    /// <summary>
    /// Parses one ';'-separated entry. After construction, answers is in display order and
    /// CorrectAnserIdx points at the correct one, which was always position 0 of the source answer
    /// list before shuffling.
    /// </summary>
    private class A4E1Variant : CommonVariant
    {
        public string question;
        public List<string> ex6QuestionParts;
        public List<bool> ex6QuestionPartsHaveImage;
        public List<string> answers;
        public int CorrectAnserIdx { get; private set; }

        public A4E1Variant(string aVariant, APHAConst.TargetArea aArea, int aExerciseNo, string aPattern) : base(aVariant)
        {
            // Minimum count of parts per exercise number; any other number leaves 0, so no check
            // applies. Example: exercise 2 needs 4 parts, a question plus three answers.
            int mustBePartsCount = 0;
            switch (aExerciseNo)
            {
                case 1:
                    mustBePartsCount = 2;
                    break;
                case 3:
                    mustBePartsCount = 3;
                    break;
                case 2:
                    mustBePartsCount = 4;
                    break;
                case 4:
                    mustBePartsCount = 5;
                    break;
                case 5:
                case 6:
                    mustBePartsCount = 6;
                    break;
            }
            var parts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
            // The count is checked on the list returned by TrimAndEraseEmpty. A shorter entry
            // throws here, and FillExercises catches the exception, logs it and skips that entry.
            if (parts.Count < mustBePartsCount)
                throw new IndexOutOfRangeException(mustBePartsCount + " parts needed at task in A4E1Variant: " + aVariant);

            //split variant into parameters
            if (aExerciseNo == 6)
            {
                parts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
                // Placeholders "0", "1" and "2" in the pattern are replaced by the variant part of
                // that index and flagged as image pieces. Example: pattern "_0_ and _1_" gives "",
                // "0", " and ", "1", ""; after the empty pieces are dropped, this becomes
                // [parts[0], " and ", parts[1]] with flags [true, false, true].
                ex6QuestionParts = new List<string>(aPattern.Split('_'));
                ex6QuestionPartsHaveImage = new List<bool>();
                int i = 0;
                // i advances only when a piece is kept, because RemoveAt shifts the next piece
                // into index i; this keeps the flag list index-aligned with the pieces.
                while (i < ex6QuestionParts.Count)
                {
                    if (ex6QuestionParts[i] == "")
                        ex6QuestionParts.RemoveAt(i);
                    else
                    {
                        ex6QuestionPartsHaveImage.Add(false);
                        for (int j = 0; j < 3; j++)
                        {
                            if (ex6QuestionParts[i] == j.ToString())
                            {
                                ex6QuestionParts[i] = parts[j];
                                ex6QuestionPartsHaveImage[i] = true;
                            }
                        }
                        i++;
                    }
                }
                // The three placeholder sources are never answers, so the six required parts leave
                // at least three answers.
                parts.RemoveRange(0, 3);
            }
            else
            {
                question = parts[0];
                parts.RemoveAt(0);
            }
            // aktCorrectPos[i] is the source index of the answer shown at position i, and the
            // entry holding 0 marks the correct answer.
            var aktCorrectPos = new List<int>();

            if (aExerciseNo == 1)
            {
                // A true statement is marked by "true", "yes" or "ja" in any letter case; anything
                // else counts as false. The two labels stay in pattern order, so the first label
                // is correct for true statements. Example: part "No" gives [1, 0], so
                // CorrectAnserIdx is 1.
                parts[0] = parts[0].ToLower();
                bool isTrue = parts[0] == "true" || parts[0] == "yes" || parts[0] == "ja";
                answers = new List<string>(aPattern.Split(';'));
                if (isTrue)
                {
                    aktCorrectPos.Add(0);
                    aktCorrectPos.Add(1);
                    }
                else
                {
                    aktCorrectPos.Add(1);
                    aktCorrectPos.Add(0);
                }

            }
            else
            {
                // Every other exercise treats its first answer as the correct one. The index list
                // 0..n-1 goes through MultiListShuffle together with answers, and the loop below
                // takes the display position holding 0.
                answers = new List<string>(parts);
                for (int i = 0; i < answers.Count; i++)
                    aktCorrectPos.Add(i);
                HAExtensions.MultiListShuffle(answers, aktCorrectPos);
            }
            // If no entry holds 0, CorrectAnserIdx keeps its default of 0.
            for (int i = 0; i < aktCorrectPos.Count; i++)
                if (aktCorrectPos[i] == 0)
                {
                    CorrectAnserIdx = i;
                    break;
                }
        }
    }

    /// <summary>
    /// Rebuilds the variant list from all entries of this exercise. Bad entries are logged and
    /// skipped, so the returned count can be lower than the entry count, or even 0.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();

        try
        {
            if (scriptExerciseNo == 5)
            {
                // Exercise 5 entries hold distractors before a '!' and correct candidates after
                // it. Example: "a;b;c;d;e;!;X;Y" shuffles both sides and builds pattern;X;c;a;e;b;
                // so one candidate and four distractors become five answers with the candidate
                // first.
                foreach (var vrs in TextParser.Instance.GetValues(areaMarker, exerciseMarker))
                {
                    var vr = TextParser.TrimAndEraseEmpty(new List<string>(vrs.Split(';')));
                    // Six parts is the minimum of four distractors, the '!' and one candidate.
                    if (vr.Count < 6)
                        Debug.LogError("Area4.Exercise5: more parts needed at " + vrs);
                    else
                    {
                        var aPattern = sPattern;
                        var excl = vr.IndexOf("!");
                        // IndexOf returns -1 when no '!' exists, which this check also rejects.
                        if (excl < 4)
                            Debug.LogError("Area4.Exercise5: less than 4 elements in front of '!' at" + vrs);
                        else if (excl == vr.Count - 1)
                            Debug.LogError("Area4.Exercise5: no elements behind '!' at" + vrs);
                        else
                        {
                            List<string> front = new List<string>();
                            for (int i = 0; i < excl; i++)
                                front.Add(vr[i]);
                            front.MultiListShuffle();
                            List<string> back = new List<string>();
                            for (int i = excl + 1; i < vr.Count ; i++)
                                back.Add(vr[i]);
                            back.MultiListShuffle();
                            var combi = aPattern + ";" + back[0] + ";";
                            for (int i = 0; i < 4; i++)
                                combi += front[i] + ";";
                            try
                            {
                                variants.Add(new A4E1Variant(combi, scriptArea, scriptExerciseNo, sPattern));
                            }
                            catch (Exception ex)
                            {
                                Debug.LogError(ex.Message);
                            }
                        }
                    }
                }
            }
            else
                foreach (var vr in TextParser.Instance.GetValues(areaMarker, exerciseMarker))
                    try
                    {
                        variants.Add(new A4E1Variant(vr, scriptArea, scriptExerciseNo, sPattern));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex.Message);
                    }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
        // Shuffles the order in which the variants are shown on each refill.
        variants.MultiListShuffle();
        return variants.Count;
    }

    /// <summary>
    /// Collects the words whose images must be loaded: the question if it has an image part, and
    /// the exercise 6 placeholder pieces. It also adds every answer for exercises above 4, or only
    /// answers with an image part otherwise. The coroutine starts only when there is something to
    /// load.
    /// </summary>
    void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();

        if (HA_UI_Helpers.WordHasImagepart(CurrentVariant.question))
            wordsNeededImagesFor.Add(CurrentVariant.question);
        if (CurrentVariant.ex6QuestionParts != null)
            for (int i = 0; i < CurrentVariant.ex6QuestionParts.Count; i++)
                if (CurrentVariant.ex6QuestionPartsHaveImage[i])
                    wordsNeededImagesFor.Add(CurrentVariant.ex6QuestionParts[i]);

        foreach (var ansr in CurrentVariant.answers)
            if (scriptExerciseNo > 4 || HA_UI_Helpers.WordHasImagepart(ansr))
                wordsNeededImagesFor.Add(ansr);
        if (wordsNeededImagesFor.Count > 0)
            TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

    public override void ShowExercise()
    {
        bool provideHint = false;
        if (variants.Count == 0)
        {
            FillExercises();
            provideHint = true;
        }
        // Taking and removing the first entry shows each variant at most once per fill.
        currentVariant = variants[0];
        variants.RemoveAt(0);

        FillNeededWordsList();

        Vector2 areaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        /* layout
        * 9% Headline
        * 25% Directions
        * 32% Image
        * 32% Answers
        */
        float hSpace = areaSize.y * 0.09f;
        // hSpace is the headline band and hHeadline the directions band. Example: with height
        // 1000, the headline spans 0–90, the directions 90–340, the question panel 340–660 and the
        // answers 660–980.
        float hHeadline = areaSize.y * 0.25f;
        float hImage = areaSize.y * 0.32f;

        // For Sentences exercise 9, the question panel and the answer row swap places: the image
        // moves down by hImage and the answers move up by hImage.
        bool bigImage = scriptArea == APHAConst.TargetArea.Sentences && scriptExerciseNo == 9;

        var headlineTextPos = new Vector2(LEFT_RIGHT_BORDER, 0);
        var headlineTextSize = new Vector2(areaSize.x - 2 * LEFT_RIGHT_BORDER, hSpace);

        var directionsTextPos = new Vector2(LEFT_RIGHT_BORDER, hSpace);
        var directionsTextSize = new Vector2(areaSize.x - 2 * LEFT_RIGHT_BORDER, hHeadline);

        var imagePos = new Vector2(LEFT_RIGHT_BORDER, hSpace + hHeadline);
        if (bigImage)
            imagePos.y += hImage;
        var imageSize = new Vector2(areaSize.x - 2 * LEFT_RIGHT_BORDER, hImage);

        // Both the panel and the text inside it are inset by BUTTON_BORDER on each side, and the
        // text container is inset by a further 3 units.
        var textSize = new Vector2(imageSize.x - 2 * BUTTON_BORDER, imageSize.y - 2 * BUTTON_BORDER);

        var spacings = new Vector2(3, 3);

        var textContainerSize = textSize - 2 * spacings;

        var anwsersPos = new Vector2(LEFT_RIGHT_BORDER, hSpace + hHeadline + hImage);
        if (bigImage)
            anwsersPos.y -= hImage;

        List<Vector2> anwsersPositions = new List<Vector2>();
        int ansCount = CurrentVariant.answers.Count;
        // The row is split into equal columns, and each button is its column minus BUTTON_BORDER
        // on both sides. Example: width 900 with 3 answers gives a step of 300 and x offsets of
        // BUTTON_BORDER, +300 and +600.
        float stepX = imageSize.x / (1f * ansCount);
        Vector2 anwsersSize = new Vector2(imageSize.x / (1f * ansCount) - 2 * BUTTON_BORDER, imageSize.y - 2 * BUTTON_BORDER);
        for (int i = 0; i < ansCount; i++)
        {
            Vector2 ansPos = anwsersPos + new Vector2(BUTTON_BORDER + i * stepX, BUTTON_BORDER);
            anwsersPositions.Add(ansPos);
        }

        //Destroy all playarea childs because they might not get destroyed by the state machine
        foreach (Transform trns in playAreaRT.gameObject.transform)
            UnityEngine.Object.Destroy(trns.gameObject);

        // The headline is left-aligned when neglectRight is set and right-aligned otherwise.
        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker),
                                                headlineTextPos, headlineTextSize, false, false, 25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker),
                                                directionsTextPos, directionsTextSize, true, false, 30, TextAnchor.MiddleCenter);

        questionImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "QuestionImage", TextParser.Instance.headAppBgElements,
                                                imagePos, textSize,
                                                new Color32(255, 255, 255, 196), false);

        //adjust font size by Ex6-parts to fit perfectly
        workAreaFontSize = 50;
        List<float> partLen = null;
        float complLen = 0;
        // Each pass creates temporary fit-content texts for the pieces, sums their widths and
        // lowers the font by 1 until they fit or the size reaches 10. Example: a total of 820
        // against 800 at size 50 retries at 49. The question is rebuilt as the plain concatenation
        // on every pass.
        if (scriptExerciseNo == 6)
        {
            bool fits;
            do
            {
                //how many place the parts take
                List<RectTransform> partsRtf = new List<RectTransform>();
                CurrentVariant.question = "";
                for (int i = 0; i < CurrentVariant.ex6QuestionParts.Count; i++)
                {
                    var qp = CurrentVariant.ex6QuestionParts[i];
                    CurrentVariant.question += qp;
                    if (CurrentVariant.ex6QuestionPartsHaveImage[i])
                        qp = TextParser.BOLD_START_MARKER + qp + TextParser.BOLD_END_MARKER;
                    var txt = HA_UI_Helpers.CreateText(questionImage.gameObject, "QuestionText", qp,
                                                            spacings, textContainerSize, false, false, workAreaFontSize, TextAnchor.MiddleCenter, fitContent: true);
                    partsRtf.Add(txt.gameObject.GetComponent<RectTransform>());
                }

                // Forcing the canvas update makes sizeDelta reflect the fitted content before it
                // is read.
                Canvas.ForceUpdateCanvases();

                partLen = new List<float>();
                complLen = 0;
                foreach (var trns in partsRtf)
                {
                    partLen.Add(trns.sizeDelta.x);
                    complLen += trns.sizeDelta.x;
                }
                fits = complLen <= textContainerSize.x;
                if (!fits)
                    workAreaFontSize--;
                //remove tmp text
                foreach (var po in partsRtf)
                    UnityEngine.Object.Destroy(po.gameObject);

            } while (!fits && workAreaFontSize > 10);
        }

        questionText = HA_UI_Helpers.CreateText(questionImage.gameObject, "QuestionText", CurrentVariant.question,
                                                spacings, textContainerSize, true, HA_UI_Helpers.WordHasImagepart(CurrentVariant.question) && scriptExerciseNo != 6, workAreaFontSize, TextAnchor.MiddleCenter);

        if (scriptExerciseNo == 6)
        {
            // For exercise 6 the full-text object is made fully transparent, and the visible line
            // is built from the separate pieces below.
            questionText.color = new Color32(0, 0, 0, 0);

            // The pieces are centred as one line. Example: container width 800 and total length
            // 600 give a start x of 3 + 100 = 103, and each piece then advances x by its measured
            // width.
            Vector2 partStart = spacings + new Vector2((textContainerSize.x - complLen) / 2, 0);
            for (int i = 0; i < CurrentVariant.ex6QuestionParts.Count; i++)
            {
                var qp = CurrentVariant.ex6QuestionParts[i];
                if (CurrentVariant.ex6QuestionPartsHaveImage[i])
                    qp = TextParser.BOLD_START_MARKER + qp + TextParser.BOLD_END_MARKER;

                // Placeholder pieces are bold, flagged as image text, and named by their raw piece
                // text.
                HA_UI_Helpers.CreateText(questionImage.gameObject, "QPartText", qp,
                                                            partStart, new Vector2(partLen[i], textContainerSize.y), false, CurrentVariant.ex6QuestionPartsHaveImage[i], workAreaFontSize, TextAnchor.MiddleCenter,
                                                            aPictureName: CurrentVariant.ex6QuestionParts[i]);
                partStart.x += partLen[i];
            }
        }
        answerButtons = new List<Button>();
        for (int i = 0; i < ansCount; i++)
        {
            // A per-iteration copy of i is needed because the lambda would otherwise capture the
            // shared loop variable; btn is declared first so the lambda can refer to it.
            int btnIdx = i;
            Button btn = null;
            // A click computes the button's screen centre, grades the answer and reports the
            // points together with that position. Exercises above 4 always use image answers.
            btn = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "AnswerButton" + i,
                                                    CurrentVariant.answers[i], anwsersPositions[i],
                                                    anwsersSize, true, scriptExerciseNo > 4 || HA_UI_Helpers.WordHasImagepart(CurrentVariant.answers[i]),
                                                    workAreaFontSize, TextAnchor.MiddleCenter, Color.white, true, null,
                                                    () => { var spos = HA_UI_Helpers.GetCenterScreenCoors(btn.gameObject); OnAnswerClicked(ButtonsShowErrorInfo(btnIdx), spos); });
            HABranding.BrandSelectable(btn);
            answerButtons.Add(btn);
        }

        // The hint appears only after a refill, moving from 100 units lower in y up to the correct
        // button's centre.
        if (provideHint)
            try
            {
                var spos = HA_UI_Helpers.GetCenterScreenCoors(answerButtons[CurrentVariant.CorrectAnserIdx].gameObject);
                ShowStartHint(spos - new Vector2(0, 100), spos, true, true);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
    }

    /// <summary>
    /// show correct/incorrect state by changing color
    /// </summary>
    /// <param name="clickedButton"></param>
    /// <returns>earned points for correct answer</returns>
    float ButtonsShowErrorInfo(int clickedButton)
    {
        var correct = CurrentVariant.CorrectAnserIdx == clickedButton;
        // Every button is disabled, so disabledColor is the colour shown. Example: correct 2,
        // clicked 0 makes button 2 quarter green, button 0 red and button 1 white, and the method
        // returns 0.
        for (int i = 0; i < answerButtons.Count; i++)
        {
            answerButtons[i].interactable = false;
            var color = answerButtons[i].colors;
            color.highlightedColor = Color.white;
            color.disabledColor = Color.white;

            if (i == CurrentVariant.CorrectAnserIdx)
                if (correct)
                    color.disabledColor = GlobalConst.HACOLOR_GREEN;
                else
                    color.disabledColor = GlobalConst.HACOLOR_GREEN_QUARTER;

            if (i == clickedButton && !correct)
                color.disabledColor = GlobalConst.HACOLOR_RED;
            answerButtons[i].colors = color;
        }
        if (correct)
            return 100;
        else
            return 0;
    }
}
