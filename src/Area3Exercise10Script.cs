/*
 * Runs a word-building drill: each variant pairs a description with a word, the word's letters
 * appear as shuffled draggable tiles, and the player drops them onto a row of target slots.
 * FillExercises parses and shuffles the variants, and ShowExercise takes one, rebuilds the whole
 * play area and records where the target row sits. The base class handles dragging and calls
 * AllAtDestination to ask whether every tile has reached that row. OnFinishedButtonClicked then
 * sorts tiles and slots left to right, compares letters position by position and reports a
 * percentage score.
 */
using HAExtensionMethods;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Area3Exercise10Script : CommonAreaExerciseScript
{
	public Area3Exercise10Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, System.Action<float, Vector2> aOnAnswerClicked, System.Action<Vector2, Vector2, bool, bool> aShowStartHint) :
		base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
	{
	}

	/// <summary>
	/// The base class stores the variant untyped, so this cast is only valid while currentVariant
	/// was set from the variants list.
	/// </summary>
	private A3E10Variant CurrentVariant
	{
		get => (A3E10Variant)currentVariant;
	}

    /// <summary>
    /// Set by ShowExercise and read later by AllAtDestination, so the drop-row position must be
    /// computed before any completion check.
    /// </summary>
    private Vector2 dropTargetTopLeft;
    /// <summary>
    /// Queue of unplayed variants; ShowExercise takes and removes the head, so each variant appears
    /// once per refill.
    /// </summary>
    List<A3E10Variant> variants = new List<A3E10Variant>();

	public override int FillExercises()
	{
		// Lines that fail to parse throw in the A3E10Variant constructor and are only logged, so
		// the returned count can be lower than the number of source lines.
		variants.Clear();
        foreach (string ex in TextParser.Instance.GetValues(areaMarker, exerciseMarker))
        {
            try
            {
                variants.Add(new A3E10Variant(ex, scriptExerciseNo));
            }
            catch (System.Exception ee1)
            {
                Debug.Log(ee1.Message);
            }
        }

        variants.MultiListShuffle();

        return variants.Count;
    }

    /// <summary>
    /// Requests images only for the current word; the coroutine runs on the TextParser instance
    /// because this script is not itself a MonoBehaviour.
    /// </summary>
    private void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        wordsNeededImagesFor.Add(CurrentVariant.completeWord);
        TextParser.Instance.StartCoroutine(RequestImagelistForWords());
    }

	public override void ShowExercise()
    {
        // The start hint is shown only when the queue had to be refilled, so only the first task
        // of each round gets the drag demonstration.
        firstTaskShowHint = false;
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];

        string allLetters = "";
        foreach (string ll in CurrentVariant.mixedLetters)
        {
            allLetters += ll + " ";
        }
        Debug.Log(string.Format("trying to build word '{0}' from letters: {1}", CurrentVariant.completeWord, allLetters));

        // Removing after reading ensures the next call advances even though variants[0] is read
        // again each time.
        variants.RemoveAt(0);

        FillNeededWordsList();

        Vector2 areaSize = playAreaRT.GetSize();

        // Rows stack downward as fractions of the play-area height: headline 9%, directions 16%,
        // description 25%, drag row 19.5%, drop row 19.5%, finished button 10%, 99% in all; each
        // top edge is the sum of the heights above it.
        float
            headLineWidth = areaSize.x - 2 * LEFT_RIGHT_BORDER,
            headlineY = areaSize.y * 0.09f
            ;
        Vector2
            letterPadding = new Vector2(30f, 10f),
            headlineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0f),
            headlineSize = new Vector2(headLineWidth, headlineY)
            ;

        float
            directionsTextHeight = areaSize.y * 0.16f
            ;
        Vector2
            directionsTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineY),
            directionsSize = new Vector2(headLineWidth, directionsTextHeight)
            ;

        float
            descriptionHeight = areaSize.y * 0.25f
            ;
        Vector2
            descriptionTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineY + directionsTextHeight),
            descriptionSize = new Vector2(headLineWidth, descriptionHeight)
            ;

        float 
            dragButtonAreaHeight = areaSize.y * 0.195f
            ;
        Vector2
            dragButtonTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineY + directionsTextHeight + descriptionHeight)
            ;

        float 
            dropTargetAreaHeight = areaSize.y * 0.195f
            ;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineY + directionsTextHeight + descriptionHeight + dragButtonAreaHeight);
        Vector2
            dropTargetAreaSize = new Vector2(headLineWidth, dropTargetAreaHeight)
            ;

        float
            finishedButtonAreaHeight = areaSize.y * 0.1f
            ;

        Vector2
            finishedButtonTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineY + directionsTextHeight + dragButtonAreaHeight + descriptionHeight + dropTargetAreaHeight),
            finishedButtonAreaSize = new Vector2(headLineWidth, finishedButtonAreaHeight)
            ;

        // Clears the previous task's controls before building new ones.
        foreach (Transform t in playAreaRT.gameObject.transform)
        {
            Object.Destroy(t.gameObject);
        }

        headlineText = HA_UI_Helpers.CreateText(
            playAreaRT.gameObject,
            "HeadlineText",
            TextParser.Instance.GetValue(areaMarker, headlineMarker),
            headlineTopLeft,
            headlineSize,
            false,
            false, 
            25, 
            neglectRight ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft, 
            FontStyle.Normal
            );

        directionsText = HA_UI_Helpers.CreateText(
            playAreaRT.gameObject,
            "DirectionsText",
            TextParser.Instance.GetValue(areaMarker, directionsMarker),
            directionsTopLeft,
            directionsSize,
            true,
            false,
            30,
            TextAnchor.MiddleCenter,
            FontStyle.Normal
            );

        workAreaFontSize = 40;
        HA_UI_Helpers.CreateText(
            HA_UI_Helpers.CreateImage(
			playAreaRT.gameObject,
			"Description",
			TextParser.Instance.headAppBgElements,
			descriptionTopLeft,
			descriptionSize,
			new Color32(255, 255, 255, 127),
			false).gameObject,
            "DescriptionText", CurrentVariant.description, new Vector3(3f, 3f, 0f), descriptionSize - new Vector2(6f, 6f), true, true, workAreaFontSize, TextAnchor.MiddleCenter, FontStyle.Normal, false, CurrentVariant.completeWord);

        // The finished button starts disabled further down and stays so until the base class
        // enables it, typically once tiles are placed.
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TextParser.Instance.GetValue("Finished"), finishedButtonTopLeft, finishedButtonAreaSize, false, false, 50, TextAnchor.MiddleCenter, Color.white, true, null, new UnityEngine.Events.UnityAction(OnFinishedButtonClicked));
        HABranding.BrandSelectable(finishedButton);
        autoContinue = finishedButton.gameObject.AddAutoContinueToButton(false, true, 50);

        workAreaFontSize = 40;
        // Builds throwaway labels for every letter only to measure their laid-out sizes, so all
        // tiles can share one size that fits the widest and tallest glyph.
        List<RectTransform> rtList = new List<RectTransform>();
		foreach (string ll in CurrentVariant.mixedLetters)
		{
			Text aText = HA_UI_Helpers.CreateText(
			playAreaRT.gameObject,
			"Letter_" + ll,
			ll,
			new Vector2(0f, 0f),
			new Vector2(100f, 100f),
			false,
			false,
            workAreaFontSize,
			TextAnchor.MiddleCenter,
			FontStyle.Normal,
			true
	        );
            rtList.Add(aText.gameObject.GetComponent<RectTransform>());
        }
        // Forces layout now so sizeDelta reflects the fitted text instead of the initial 100x100.
        Canvas.ForceUpdateCanvases();
        Vector2 max = new Vector2();
        foreach (RectTransform rt in rtList)
        {
            if (max.x < rt.sizeDelta.x) max.x = rt.sizeDelta.x;
            if (max.y < rt.sizeDelta.y) max.y = rt.sizeDelta.y;
            Object.Destroy(rt.gameObject);
        }
        // Padding is added on both sides: a largest glyph of 40x50 gives a tile of 100x70.
        Vector2 buttonSize = max + 2 * letterPadding;

		// Total row width counts only the gaps between tiles: 5 tiles of 100 with border b give
		// 500 + 4b.
		float
			sumX = buttonSize.x * CurrentVariant.numLetters + BUTTON_BORDER * (CurrentVariant.numLetters - 1),
			maxY = buttonSize.y + BUTTON_BORDER
			;

		dropTargetImages.Clear();
		// Centres the tile row inside the drop area by offsetting half the leftover width and
		// height.
		Vector2 workTopLeft = dropTargetTopLeft + (dropTargetAreaSize - new Vector2(sumX, maxY)) / 2f;
		for (int d = 0; d < CurrentVariant.mixedLetters.Count; d++)
		{
			Vector2
				btnTopLeft = workTopLeft + new Vector2(d * (buttonSize.x + BUTTON_BORDER), 0f);
			// Drop slots are named after the correct letters in order, which is what the hint
			// lookup matches against.
			Image anImage = HA_UI_Helpers.CreateImage(
				playAreaRT.gameObject,
				DROP_TARGET_IMG_NAME + CurrentVariant.letters[d],
				TextParser.Instance.headAppBgElements,
				btnTopLeft,
				buttonSize,
				dropTargetImageColor,
				false);
			dropTargetImages.Add(anImage);
		}

		dragSourceImages.Clear();
		// Reuses the drop area size for centring because the drag row and drop row have the same
		// height.
		workTopLeft = dragButtonTopLeft + (dropTargetAreaSize - new Vector2(sumX, maxY)) / 2f;
		for (int d = 0; d < CurrentVariant.letters.Count; d++)
		{
			Vector2
				btnTopLeft = workTopLeft + new Vector2(d * (buttonSize.x + BUTTON_BORDER), 0f);
			// Drag tiles are named after the shuffled letters; evaluation reads the letter back
			// from this name, not from the child text.
			Image anImage = HA_UI_Helpers.CreateImage(
				playAreaRT.gameObject,
				DRAG_IMG_NAME + CurrentVariant.mixedLetters[d],
				TextParser.Instance.headAppBgElements,
				btnTopLeft,
				buttonSize,
				Color.white,
				false);
			dragSourceImages.Add(anImage);

			Text aText = HA_UI_Helpers.CreateText(
			anImage.gameObject,
			"DragText" + CurrentVariant.mixedLetters[d],
			CurrentVariant.mixedLetters[d],
			new Vector3(3f, 3f, 0f),
			buttonSize - new Vector2(6f, 6f),
			false,
			false,
            workAreaFontSize,
			TextAnchor.MiddleCenter,
			FontStyle.Normal
	        );
		}

		// Disabled so the task cannot be submitted before the tiles are placed.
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
                Vector2 dragPos = dragSourceImages[0].gameObject.GetCenterScreenCoors();
                string myLetter = dragSourceImages[0].gameObject.name;
                // Strips the name prefix to recover the tile's letter.
                myLetter = myLetter.Remove(0, DRAG_IMG_NAME.Length);
                Vector2 dropPos = new Vector2();
                foreach (Image aDrop in dropTargetImages)
                {
                    // Picks the first slot carrying the same letter; if none matches, dropPos
                    // stays at zero.
                    if (aDrop.gameObject.name.Remove(0, DROP_TARGET_IMG_NAME.Length) == myLetter)
                    {
                        dropPos = aDrop.gameObject.GetCenterScreenCoors();
                        break;
                    }
                }
                // Any failure here, such as an empty tile list, is logged and the task continues
                // without a hint.
                ShowStartHint(dragPos, dropPos, false, false);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        //bring drag buttons in same order as their drop targets
        dragSourceImages.Sort(OrderByXPos);
        // Sorting both lists left to right pairs each slot with whatever tile ended up at the same
        // rank.
        dropTargetImages.Sort(OrderByXPos);

        int rightCounter = 0;
        for (int d = 0; d < dragSourceImages.Count; d++)
        {
            // Compares by letter, so with repeated letters any tile with the right letter counts
            // as correct at that position.
            if (dragSourceImages[d].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) == CurrentVariant.letters[d])
            {
                dragSourceImages[d].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                rightCounter++;
            } else
            {
                dragSourceImages[d].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            }
            // Writes the correct letter into every slot in green so the solution is visible
            // regardless of the answer.
            HA_UI_Helpers.CreateText(
            dropTargetImages[d].gameObject,
            "SolutionText",
            CurrentVariant.letters[d],
            new Vector3(3f, 3f, 0f),
            dropTargetImages[d].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6f, 6f),
            false,
            false,
            workAreaFontSize,
            TextAnchor.MiddleCenter,
            FontStyle.Normal
    ).color = GlobalConst.HACOLOR_GREEN;

        }

        Vector2 topCenter = finishedButton.gameObject.GetCenterScreenCoors();
        // Score as a float percentage: 3 correct out of 5 tiles gives 60.
        OnAnswerClicked(rightCounter * 100 / (1f * dragSourceImages.Count), topCenter);
    }

    /// <summary>
    /// Comparison for List.Sort ordering images by rounded local x, leftmost first; tiles whose x
    /// rounds equal compare as equal.
    /// </summary>
    private int OrderByXPos(Image i1, Image i2)
    {
        RectTransform x1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform x2 = i2.gameObject.GetComponent<RectTransform>();
        int xX1 = Mathf.RoundToInt(x1.localPosition.x);
        int xX2 = Mathf.RoundToInt(x2.localPosition.x);

        return xX1 - xX2;
    }

	public override bool AllAtDestination()
	{
        bool allAtDestination = true;
        foreach (Image aDragButton in dragSourceImages)
        {
            // Treats anchored y as the negated downward layout offset: a tile counts as arrived
            // once its anchored y is at or below -dropTargetTopLeft.y, the top edge of the drop
            // row.
            if (aDragButton.gameObject.GetComponent<RectTransform>().anchoredPosition.y > -dropTargetTopLeft.y)
            {
                allAtDestination = false;
                break;
            }
        }
        return allAtDestination;
	}

	/// <summary>
	/// Parses one "description;word" line into the word's letters and a shuffled copy of them.
	/// </summary>
	private class A3E10Variant : CommonVariant
	{
		public string completeWord, description;
		public int numLetters;
		public List<string> letters = new List<string>(), mixedLetters = new List<string>();

		public A3E10Variant(string aVariant, int exerciseNo) : base(aVariant)
		{
			// Word length is derived from the exercise number: exercise 10 expects 5-letter words.
			numLetters = exerciseNo - 5;
			// Empty pieces are removed after trimming, so a trailing semicolon still leaves two
			// parts.
			var parts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(new[] { ';' })));
			if (parts.Count != 2)
			{
				throw new System.IndexOutOfRangeException(string.Format("line hasn't 2 parts: {0}", aVariant));
			}
			string theWord = parts[1];
			// Text from the marker onward is ignored for letters and length, but completeWord
			// keeps it; a marker at index 0 is not cut.
			int backSlashPos = theWord.IndexOf(TextParser.DO_NOT_SCREEN_START_MARKER);
			if (backSlashPos > 0)
			{
				theWord = theWord.Remove(backSlashPos);
			}
			if (theWord.Length != numLetters)
			{
				throw new System.IndexOutOfRangeException(string.Format("word hasn't {0} letters: {1}", numLetters, aVariant));
			}
			description = parts[0];
			// Guarantees the description ends with a colon.
			if (description[description.Length - 1] != ':')
			{
				description += ":";
			}
			completeWord = parts[1];
			for (int d1 = 0; d1 < theWord.Length; d1++)
			{
				letters.Add(theWord[d1].ToString());
			}
			// The shuffled copy must hold the same letters as the word so that drop slots and drag
			// tiles pair one to one.
			mixedLetters.AddRange(letters);
			bool gotMixed = false;
			// Reshuffles until the scrambled order differs from the word itself, so the task never
			// starts already solved.
			while (!gotMixed)
			{
				mixedLetters.MultiListShuffle();
				string aWord = "";
				foreach (string ml in mixedLetters)
				{
					aWord += ml;
				}
				gotMixed = (aWord != theWord);
			}
		}
	}
}
