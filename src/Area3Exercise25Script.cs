using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;

/// <summary>
/// Task 25 and 26
/// </summary>
public class Area3Exercise25Script : CommonAreaExerciseScript
{  
    #region Fields
    private List<A3E25Variant> variants = new List<A3E25Variant>();
    #endregion
    
    #region Properties

    #endregion
    
    #region Constructors

    public Area3Exercise25Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, 
                          Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) 
                          : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {

    }

    #endregion
    
    #region Methods

    private A3E25Variant CurrentVariant => (Area3Exercise25Script.A3E25Variant)currentVariant;

    private class A3E25Variant : CommonVariant
    {
        #region Fields

        public string theQuestion;
        public List<string> resultAnswers;

        public List<string> mixedAnswers;

        public int numAnswers;

        public int numLines;

        public List<int> idxs = new List<int>();

        #endregion

        #region Constructors
        public A3E25Variant(string aTaskText, int exerciseNo) : base(aTaskText)
        {
            resultAnswers = TextParser.TrimAndEraseEmpty(
                                            new List<string>(aTaskText.Split(new char[] { ';' })));
            numAnswers = 6;
            // Exercise 25 carries a leading question, so it needs one more part than exercise 26.
            numLines = (exerciseNo == 25) ? 7 : 6;  // e25: question + 6 lines, e26: 6 lines
            // Rejects stories with the wrong part count, also after empty parts were erased, so
            // later code may rely on exactly numAnswers lines.
            if (resultAnswers == null || resultAnswers.Count != numLines)
            {
                throw new ArgumentException(
                    String.Format("{0} parts at story \"{1}\" expected", numLines, aTaskText));   
            }
            // split question and lines
            if (exerciseNo == 25)
            {
                theQuestion = resultAnswers[0];
                // Removing the question leaves exactly the six story lines in correct order.
                resultAnswers.RemoveAt(0);
            }
            else
            {
                theQuestion = null;
            }
            mixedAnswers = new List<string>(resultAnswers);
            AssignIndexAndMix();
        }

        // create indices and mix them until the order differs from the initial one
        private void AssignIndexAndMix()
        {
            // copy the positions
            for (int i = 0; i < mixedAnswers.Count; i++)
            {
                idxs.Add(i);
            }
            
            // mix them - until at least one entry left its position
            bool b = true;
            // Reshuffles until at least one index left its place, so the user never gets the
            // solved order; with a single line this would never end, but the constructor requires
            // six.
            while (b)
            {
                // Shuffles mixedAnswers and idxs together, so idxs[i] stays the original position
                // of mixedAnswers[i].
                mixedAnswers.MultiListShuffle(idxs);
                // check whether some index moved away from its initial position
                for (int i = 0; i < idxs.Count; i++)
                {
                    if (i != idxs[i])
                    {
                        b = false;
                        break;
                    }
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Fill exercise defs.
    /// </summary>
    /// <returns>count of available exercises</returns>
    public override int FillExercises()
    {
        variants.Clear();
        
        // fill the variants with all available options
        for (char c = 'a'; c <= 'z'; c++)
        {
            string markerStr = exerciseMarker + c;
            if (TextParser.Instance.MarkerExists(markerStr, areaMarker))
            {
                try
                {
                    string exString = TextParser.Instance.GetValue(areaMarker, markerStr);
                    // A malformed story throws in the constructor; it is logged and skipped so the
                    // other variants still load.
                    variants.Add(new A3E25Variant(exString, scriptExerciseNo));
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
        }
        // shuffle the order to get it unpredictable
        variants.MultiListShuffle<A3E25Variant>();
        return variants.Count;
    }

    // fill needed word keys from CSV
    private void FillNeededWordsList()
    {
        // nothing here
    }

    public override void ShowExercise()
    {
        firstTaskShowHint = false;
        // An empty list is refilled and the start hint shown again, so variants cycle forever; if
        // refilling finds none, variants[0] throws.
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];
        Debug.Log(String.Format("sort sentences: {0}", CurrentVariant.resultAnswers[0]));
        // Each variant is used once per fill; the next call takes the next shuffled one.
        variants.RemoveAt(0);

        FillNeededWordsList();
        Vector2 mSize = playAreaRT.GetSize();
        float workWidth = mSize.x - 2 * LEFT_RIGHT_BORDER;
        
        BUTTON_BORDER = 2f;  // distance between the buttons borders
       
        
        // headline: fixed headline at top
        Vector2 imgBorder = new Vector2(3f, 3f);
        float headlineHeight = mSize.y * (0.09f);
        Vector2 headlinePos = new Vector2(LEFT_RIGHT_BORDER, 0f);
        Vector2 headlineSize = new Vector2(workWidth, headlineHeight);
        
        // directions
        float workAreaHeight = mSize.y * (0.15f);
        Vector2 directionsPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 directionsSize = new Vector2(workWidth, workAreaHeight);

        // finished button
        float bottomButtonsHeight = mSize.y * (0.1f);
        
        // question and answers area
        int numLines =  CurrentVariant.numLines + 1;    // +1 for space between top and bottom
        // Splits the remaining height evenly among the story lines plus one spare row; e.g. height
        // 1000 and seven lines leaves (1000 - 90 - 150 - 100) / 8 = 82.5 per row.
        float linesHeight = (mSize.y - headlineHeight - workAreaHeight - bottomButtonsHeight) / numLines;

        // toplines: + 1 to have space between drop area and drag area
        float topLineHeight = (scriptExerciseNo == 25) ? linesHeight : 0f;
        Vector2 toplinesPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + workAreaHeight);
        Vector2 toplineSize = new Vector2(workWidth, topLineHeight);
        
        // drop image
        Vector2 bottomImgPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + workAreaHeight + topLineHeight);
        float dropLineHeight = linesHeight;
        Vector2 dropImgTargetSize = new Vector2(workWidth, dropLineHeight);  // drop area
        
        // answers drag areas
        Vector2 dragImgPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + workAreaHeight + topLineHeight + dropLineHeight);
        float answHeight = CurrentVariant.numAnswers * linesHeight;
        
        // finished button
        Vector2 finishedPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + workAreaHeight + topLineHeight + dropLineHeight + answHeight);
        Vector2 finishedSize = new Vector2(workWidth, bottomButtonsHeight);

        // now destroy our dummy button children and insert the UI stuff      
        foreach (Transform child in playAreaRT.gameObject.transform)
        {
            // Destroy is deferred to the end of the frame, so the old children still exist while
            // the new UI is built beside them.
            UnityEngine.Object.Destroy(child.gameObject);
        }

        // fill the play area - exercise - left part  ************************************
        // headline
        headlineText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker),
            headlinePos, headlineSize, 
            false, false, 25, 
            (neglectRight) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, // consider mirrored UI (instead of language) on left so read text can be clicked
            FontStyle.Normal);
        

        // task and work area
        string dTask = TextParser.Instance.GetValue(areaMarker, directionsMarker);
        
        directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, "DirectionsText",
             dTask, directionsPos, directionsSize,
             true, false, 30, TextAnchor.MiddleCenter, FontStyle.Normal);

        // done button - somewhat lower
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton",
                TextParser.Instance.GetValue("ThinkFinished"),  
                finishedPos, finishedSize,
                false, false, 50, TextAnchor.MiddleCenter, Color.white, 
                true, null, OnFinishedButtonClicked);
        
        HABranding.BrandSelectable(finishedButton);
        
        // Cleared so the base class doesn't move on before the user presses Finished.
        autoContinue = null;   // no auto continue in this exercise
        EnableFinishedButton(false);

        // one line for question
        workAreaFontSize = 20;
        if (CurrentVariant.theQuestion != null)
        {
            HA_UI_Helpers.CreateText(playAreaRT.gameObject, "ToplineText", 
                TextParser.BOLD_START_MARKER + CurrentVariant.theQuestion + TextParser.BOLD_END_MARKER,
                toplinesPos, toplineSize,
                true, false, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal);
        }

        // common: the drop target line. We just need one
        dropTargetImages.Clear();
        Image dropTargetImg = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME,
            TextParser.Instance.headAppBgElements, bottomImgPos, dropImgTargetSize,
            dropTargetImageColor);
        dropTargetImages.Add(dropTargetImg);

        // fill the answers by answer idxs. Imgs are independent, but behave like our dropTargetImgs and are main answers container
        dragSourceImages.Clear();
        for (int i = 0; i < CurrentVariant.numAnswers; i++)
        {
            Vector2 dragImgPosNow = dragImgPos + new Vector2(0f, i * linesHeight);
            
            string ansI = CurrentVariant.mixedAnswers[i];
            Image dragSourceImg = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, 
                    DRAG_IMG_NAME + CurrentVariant.idxs[i],
                    TextParser.Instance.headAppBgElements, 
                    dragImgPosNow,
                    dropImgTargetSize,
                    Color.white);
            dragSourceImages.Add(dragSourceImg);
            // a child image for the text
            HA_UI_Helpers.CreateText(dragSourceImg.gameObject, "DragText" + CurrentVariant.idxs[i], 
                ansI, imgBorder, dropImgTargetSize - imgBorder * 2,
                true, false, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal);
        }
        
        // default: no drag
        EnableFinishedButton(false);

        FirstTaskShowHint();
        // Reset after building, so drops from an earlier variant don't count towards finishing
        // this one.
        imageDropCount = 0;
        taskFinished = false;
    }
    
    // by design a bit uggly helper that shows the start hint
    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                // find drag source for first answer
                int dragSourceIdx = 0;
                // Finds where the first correct line ended up after mixing, so the hint drags from
                // it to the drop line.
                for (int i = 0; i < CurrentVariant.idxs.Count; i++)
                {
                    if (CurrentVariant.idxs[i] == 0)
                    {
                        dragSourceIdx = i;
                        break;
                    }
                }
                Vector2 startV = dragSourceImages[dragSourceIdx].gameObject.GetCenterScreenCoors();
                Vector2 endV = dropTargetImages[0].gameObject.GetCenterScreenCoors();
                ShowStartHint.Invoke(startV, endV, false, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);
        // Sorts by current on-screen y, top first, since a higher localPosition.y is higher up;
        // positions are rounded so sub-pixel drift doesn't swap equal rows.
        dragSourceImages.Sort(delegate (Image i1, Image i2) { 
            var rt1 = i1.gameObject.GetComponent<RectTransform>();
            var rt2 = i2.gameObject.GetComponent<RectTransform>();
            var pos1 = Mathf.RoundToInt(rt1.localPosition.y);
            var pos2 = Mathf.RoundToInt(rt2.localPosition.y);
            return pos2 - pos1; });
        int nCorrect = 0;
       
        for (int i = 0; i < dragSourceImages.Count; i++)
        {
            // The object name is DRAG_IMG_NAME plus the variant's original index, so stripping the
            // prefix yields the line's correct position; int.Parse throws if the name was changed.
            string answStr = dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length);
            int nA = int.Parse(answStr);
            // After the sort, i is the slot from the top; a line is correct only when its original
            // index equals that slot.
            if (nA == i)
            {
                nCorrect++;
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
            }
            else
            {
                // we can't be sure they are red
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            }
        }

        // Share placed correctly as a percentage, e.g. 4 of 6 correct gives 400 / 6 = 66.67.
        float percentCorrect = ((float)(nCorrect * 100) / dragSourceImages.Count);
        var pos = finishedButton.gameObject.GetCenterScreenCoors();
        OnAnswerClicked.Invoke(percentCorrect, pos);
    }

    // general all at destination - only in the specific script to avoid forget
    public override bool AllAtDestination()
    {
        // The finished state counts from the second drop on, not from every line being placed.
        return imageDropCount >= 2;
    }

    #endregion
}
