/*
 * Builds and grades a matching exercise in which draggable question tiles in the left column are
 * placed next to answer rows. FillExercises parses every configured variant into A1E7Variant
 * objects. Each ShowExercise call takes the next variant from that queue, rebuilds the play area
 * and names every drag tile after the row it belongs on. For exercise numbers other than 1 and 7
 * the drop target sits inside the answer row, and exercise 8 also starts ShiftTextpartsByWidth to
 * center and shrink the text parts frame by frame. OnFinishedButtonClicked sorts tiles top to
 * bottom and compares each tile's name index with its row to get a percentage score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;
using UnityEngine.Events;

public class Area1Exercise7Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Name prefixes of the split answer texts; ShiftTextpartsByWidth finds these texts again by
    /// checking that a child's name starts with one of them.
    /// </summary>
    const string ANSWER_TEXT_LEFT = "AnswerTextLeft";
    const string ANSWER_TEXT_RIGHT = "AnswerTextRight";
	/// <summary>
	/// Vertical shrink of each drag tile and horizontal gap around the drop target in the
	/// split-answer layout; ShowExercise sets it to 0 for exercises 1 and 7 and to 10 otherwise.
	/// </summary>
	float questionHeightThrink;
	List<Image> answerImages = new List<Image>(); // images in which the answers are set
	/// <summary>
	/// X values step through the five columns built in ShowExercise, and every entry shares the y
	/// of the main area's top; AllAtDestination uses entry 2 as the drop-zone edge.
	/// </summary>
	List<Vector2> colTopLeft = new List<Vector2>(); // all columns top left coordinates

	/// <summary>
	/// One parsed task, held as parallel lists indexed by row: questions[k] goes on drag tile k and
	/// answers[r] on answer row r.
	/// </summary>
	class A1E7Variant : CommonVariant {
        public List<string> questions = new List<string>();
        public List<string> answers = new List<string>();
        public List<string> complete = new List<string>();
        public List<string> answersLeft = new List<string>();
        public List<string> answersRight = new List<string>();
        /// <summary>
        /// sortIdx[k] is the answer row that questions[k] belongs on; it becomes the number in the
        /// drag tile's name and is what grading compares against.
        /// </summary>
        public List<int> sortIdx = new List<int>();

        public A1E7Variant(string aVariant, APHAConst.TargetArea aArea, int exerciseNo)
            : base(aVariant)
        {
            List<string> parts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
            // In Maths each pair uses two parts, giving 2 or 3 rows; in the other areas every part
            // is its own row, giving 4 or 6. Exceptions thrown here are caught in FillExercises,
            // which logs them and skips the variant.
            if (parts.Count != 4 && parts.Count != 6) {
                throw new IndexOutOfRangeException("4 or 6 parts needed at task: " + aVariant);
            }

            if (aArea == APHAConst.TargetArea.Maths) {
                // copy question / answer pairs
                for (int i = 0; i < parts.Count; i += 2)
                {
                    questions.Add(parts[i]);
                    // Before shuffling, pair k sits at index k, so sortIdx starts as 0, 1, 2.
                    sortIdx.Add(i / 2);
                    answers.Add(parts[i + 1]);
                }

                // swap questions and answers
                if (exerciseNo == 8) {
                    // After the swap, the first item of each pair becomes the answer text, which
                    // exercise 8 later splits at its {0} placeholder; both lists swap whole, so
                    // index k still pairs them.
                    List<string> list = questions;
                    questions = answers;
                    answers = list;
                }

                complete = null;
            } else {
                // split syllables
                for (int i = 0; i < parts.Count; i++)
                {
                    // Each part must contain a '-', and only the first one splits: "Ta-sche" gives
                    // question "Ta", answer " sche" with a leading space, and complete "Tasche".
                    string syllable = parts[i];
                    int splitIdx = syllable.IndexOf('-');
                    if (splitIdx < 0) {
                        throw new IndexOutOfRangeException("missing '-' to divide syllables: " + aVariant);
                    }
                    questions.Add(syllable.Substring(0, splitIdx));
                    answers.Add(" " + syllable.Substring(splitIdx + 1, syllable.Length - splitIdx - 1));
                    complete.Add(syllable.Remove(splitIdx, 1));
                    sortIdx.Add(i);
                }

                // duplicates check
                if (HasDuplicates(questions)) {
                    throw new IndexOutOfRangeException("Frist syllable has duplicates: " + aVariant);
                }
                if (HasDuplicates(answers)) {
                    throw new IndexOutOfRangeException("Last syllable has duplicates: " + aVariant);
                }
            }

            // OnFinishedButtonClicked scores tile k as right only on row sortIdx[k]. After these
            // two calls, answers[sortIdx[k]] therefore has to be the answer for questions[k], and
            // complete[k] has to stay the word of questions[k], because ShowExercise uses it as
            // that tile's picture.
            questions.MultiListShuffle(answers, complete);
            questions.MultiListShuffle(sortIdx, complete);

            // Splitting runs after the shuffle so answersLeft and answersRight line up with the
            // shuffled answers. Example: "3 + {0} = 7" gives left "3 +" and right "= 7"; a text
            // without {0} gives an empty left part and the whole text as the right part.
            if (exerciseNo == 8) {
                foreach (string answer in answers)
                {
                    int idx = answer.IndexOf("{0}");
                    if (idx == -1)
                    {
                        answersLeft.Add("");
                        answersRight.Add(answer);
                    }
                    else
                    {
                        string left;
                        if (idx == 0)
                        {
                            answersLeft.Add("");
                        }
                        else {
                            // If a quote comes right before the placeholder, the left part keeps
                            // that quote, e.g. 'say "{0}' keeps 'say "'; otherwise the left part
                            // stops one character before the placeholder.
                            int idxQuote = answer.IndexOf("\"{0}");
                            if (idxQuote >= 0)
                            {
                                left = answer.Substring(0, idxQuote + 1);
                            }
                            else
                            {
                                left = answer.Substring(0, idx - 1);
                            }
                            left = left.Trim();
                            answersLeft.Add(left);
                        }

                        // idx + 3 skips the three characters of {0}.
                        string right = answer.Substring(idx+3);
                        right = right.Trim();
                        answersRight.Add(right);
                    }
                }
            }
		}

		/// <summary>
		/// Given the part-count check, this is 2 or 3 in Maths and 4 or 6 in the other areas.
		/// </summary>
		public int NumRows { get { return questions.Count; } }
	}
	/// <summary>
	/// Queue of parsed tasks; ShowExercise takes and removes the first one and refills the queue
	/// through FillExercises when it is empty.
	/// </summary>
	List<A1E7Variant> variants = new List<A1E7Variant>();

	/// <summary>
	/// Downcasts the base class's currentVariant, which ShowExercise sets only from this class's
	/// own variant list.
	/// </summary>
	A1E7Variant CurrentVariant { get => (A1E7Variant)currentVariant; }

	// ---------------------------------------------------------
	public Area1Exercise7Script(
		APHAConst.TargetArea aArea,
		int aExerciseNo,
		bool aNeglectRight,
		RectTransform aPlayAreaRT,
		Action<float, Vector2> aOnAnswerClicked,
		Action<Vector2, Vector2, bool, bool> aShowStartHint
		) : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
	{
	}

	// ---------------------------------------------------------
	public override int FillExercises()
	{
		// Rebuilds the queue from the text values for the current area and exercise markers.
		// Variants whose constructor throws are skipped, so the returned count can be lower than
		// the number of configured values.
		variants.Clear();
		foreach (string variant in TextParser.Instance.GetValues(areaMarker, exerciseMarker))
		{
			try
			{
				variants.Add(new A1E7Variant(variant, scriptArea, scriptExerciseNo));
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
			}
		}
		variants.MultiListShuffle();
		return variants.Count;
	}

	// ---------------------------------------------------------
	void FillNeededWordsList() {
		// Collects the words whose pictures the current variant needs, going by the global area
		// setting rather than scriptArea. In Maths, exercise 7 asks for answers and questions and
		// other exercises for questions only; elsewhere it asks for the whole words in complete,
		// which ShowExercise uses as tile pictures in the Sequences area.
		wordsNeededImagesFor = new List<string>();
		if ((int)APHADataSaver.instance.area == (int)APHAConst.TargetArea.Maths)
		{
			// also load images for first row and for word uppon images
			if (scriptExerciseNo == 7)
			{
				foreach (string answer in CurrentVariant.answers)
				{
					wordsNeededImagesFor.Add(answer);
				}
			}
			foreach (string question in CurrentVariant.questions)
			{
				wordsNeededImagesFor.Add(question);
			}
		}
		else {
			foreach (string syllable in CurrentVariant.complete)
			{
				wordsNeededImagesFor.Add(syllable);
			}
		}
		// StartCoroutine needs a MonoBehaviour, so the coroutine is hosted by TextParser.Instance.
		TextParser.Instance.StartCoroutine(RequestImagelistForWords());
	}
	// ---------------------------------------------------------
	public override void ShowExercise()
	{
		// Heights are fractions of the play area, stacked top to bottom: headline 9%, directions
		// 16%, main rows 64% and finish button 10%. For a 1000 px tall area the main rows start at
		// y = 250 and the finish button at y = 890.
		Vector2 boundrary = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

		// main area height = 64% (divided in CurrentVariant.NumRows rows)
		float rowHeight = boundrary.y * 0.09f;
		float infoHeight = boundrary.y * 0.16f;
		float mainHeight = boundrary.y * 0.64f;
		float finishButtonHeight = boundrary.y * 0.1f;
		// Usable width between the side borders; the column percentages below are shares of it.
		float width = boundrary.x - (2 * LEFT_RIGHT_BORDER);
		BUTTON_BORDER = 2;
		// calculate 5 colums in percent of width
		// exercise 1: 32 | .5 | 32 | 4 | 32
		// exercise 7: 29 | .5 | 29 | 5.5 | 36
		// other: 24.5 | .5 | 75 | 0 | 0
		Vector2 headlineSize = new Vector2(boundrary.x - 2 * LEFT_RIGHT_BORDER, rowHeight);
		Vector2 guideSize = new Vector2(boundrary.x - 2 * LEFT_RIGHT_BORDER, infoHeight);
		// Exercises 1 and 7 use five columns: drag tiles, divider, drop targets, sign and answers.
		// Other exercises put the whole answer row into column 2 and leave the last two columns
		// empty. Example for exercise 7 with width 1000: 290, 5, 290, 55 and 360 px.
		float[] colsInPercent;
		if (scriptExerciseNo == 1)
		{
			colsInPercent = new float[]{ 32, .5f, 32, 4, 32 };
		}
		else if (scriptExerciseNo == 7)
		{
			colsInPercent = new float[]{ 29, .5f, 29, 5.5f, 36 };
		}
		else
		{
			colsInPercent = new float[]{ 24.5f, .5f, 75, 0, 0 };
		}
		List<float> colsInPix = new List<float>();
		colTopLeft = new List<Vector2>();
		foreach (float percent in colsInPercent)
		{
			colsInPix.Add(percent * (width) / 100);
		}
		// Adds up the widths, so colTopLeft[c].x is the left edge of column c: border, border +
		// 290 and border + 295 for the example above.
		float xPos = LEFT_RIGHT_BORDER;
		for (int col = 0; col < colsInPix.Count; col++)
		{
			colTopLeft.Add(new Vector2(xPos, rowHeight + infoHeight));
			xPos += colsInPix[col];
		}

		// delete old content
		foreach (Transform child in playAreaRT.gameObject.transform)
		{
			// Clears the previous task's tiles, texts and button from the play area before the new
			// ones are created.
			GameObject.Destroy(child.gameObject);
		}

		// create headline
		headlineText = HA_UI_Helpers.CreateText(
			playAreaRT.gameObject,
			"HeadlineText",
            TextParser.Instance.GetValue(areaMarker, headlineMarker),
            new Vector2(LEFT_RIGHT_BORDER, 0),
			headlineSize,
			false, false, 25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight,
			FontStyle.Normal);

		// create directions
		directionsText = HA_UI_Helpers.CreateText(playAreaRT.gameObject, 
			"DirectionsText",
            TextParser.Instance.GetValue(areaMarker, directionsMarker),
            new Vector2(LEFT_RIGHT_BORDER, rowHeight), guideSize,
			true, false, 30, TextAnchor.MiddleCenter, FontStyle.Normal);

		// ensure enought CurrentVariant are created so maybe we need some extra ones
		firstTaskShowHint = false;
		// Refills only when the queue is empty, and firstTaskShowHint is true for this task alone,
		// so the start hint appears on the first task of each refilled queue.
		if (variants.Count == 0)
		{
			FillExercises();
			firstTaskShowHint = true;
		}
		// remove one CurrentVariant from repeat list
		currentVariant = variants[0];
		Debug.Log($"answers: {CurrentVariant.answers[0]}, {CurrentVariant.answers[1]}    questions: {CurrentVariant.questions[0]}, {CurrentVariant.questions[1]}    index: {CurrentVariant.sortIdx[0]}, {CurrentVariant.sortIdx[1]}" );
		// Removing the shown variant means each queued variant appears once before the next
		// refill.
		variants.RemoveAt(0);
		// on mathe we need an expression extra image in the oder col
		FillNeededWordsList();

		// create '=' seperators
		HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "DividerImage", null,
			new Vector2(colTopLeft[1].x, colTopLeft[1].y + BUTTON_BORDER),
			new Vector2(colsInPix[1], mainHeight - 2 * BUTTON_BORDER),
			ColorCalc.SetSaturation(HABranding.mainColor, .2f));

		dropTargetImages.Clear();
		answerImages.Clear();
		dragSourceImages.Clear();
		// Each task row gets an equal slice of the main area, e.g. 640 px over 3 rows gives about
		// 213 px.
		float rowHeightInPix = mainHeight / CurrentVariant.NumRows;
		if (scriptExerciseNo == 1 || scriptExerciseNo == 7)
		{
			questionHeightThrink = 0;
		}
		else
		{
			questionHeightThrink = 10;
		}
			// create drop targets for columun 3
		Vector2 dragImageSize = new Vector2(colsInPix[0] - 2 * BUTTON_BORDER,
			rowHeightInPix - 2 * BUTTON_BORDER - questionHeightThrink);
		// Texts inside tiles are inset by 3 px on each side, hence the 6 px reduction; the answer
		// texts use the same inset.
		Vector2 dragTextSize = dragImageSize - new Vector2(6, 6);
		if ( scriptExerciseNo == 1 || scriptExerciseNo == 7 )
		{
			// for scriptExerciseNo == 1 = one column is left, one column in the middle and one right
			// create row targets
			for (int rowIdx = 0; rowIdx < CurrentVariant.NumRows; rowIdx++)
			{
				// Row r gets a drop target in column 2, a sign in column 3 and answers[r] in
				// column 4, so a tile dropped in row r sits next to answer r.
				Image dropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
					DROP_TARGET_IMG_NAME + rowIdx.ToString(), TextParser.Instance.headAppBgElements,
					new Vector2(colTopLeft[2].x + BUTTON_BORDER,
									colTopLeft[2].y + BUTTON_BORDER + 
									rowIdx * rowHeightInPix),
					dragImageSize, dropTargetImageColor,
					false);
				dropTargetImages.Add(dropTargetImage);

				// create equal sign
				HA_UI_Helpers.CreateText(playAreaRT.gameObject, "EqualSign",
					APHADataSaver.instance.area == APHAConst.TargetArea.Maths ? "=" : "-",
					new Vector2(colTopLeft[3].x, colTopLeft[3].y + rowIdx * rowHeightInPix),
					new Vector2(colsInPix[3], rowHeightInPix), 
					maxFontSize: workAreaFontSize, aAlignment: TextAnchor.MiddleCenter);

				// create answer targets
				Vector2 dropAnswerSize = new Vector2(colsInPix[4] - 2 * BUTTON_BORDER,
					rowHeightInPix - 2 * BUTTON_BORDER);
				Image answerImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
					"AnswerImage" + rowIdx.ToString(), TextParser.Instance.headAppBgElements,
					new Vector2(colTopLeft[4].x + BUTTON_BORDER,
									colTopLeft[4].y + BUTTON_BORDER + 
									rowIdx * rowHeightInPix),
					dropAnswerSize, Color.white,
					false);
				answerImages.Add(answerImage);
				Vector2 answerTextSize = dropAnswerSize - new Vector2(6, 6);
				HA_UI_Helpers.CreateText(answerImage.gameObject, "AnswerText" + rowIdx.ToString(),
					CurrentVariant.answers[rowIdx],
					new Vector2(3, 3),
					answerTextSize, true, scriptExerciseNo != 1, maxFontSize: workAreaFontSize,
					aAlignment: scriptExerciseNo == 1 ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter);
			}
		}
		else
		{
			// Each answer row fills column 2 and holds the parts from answersLeft and
			// answersRight, with the drop target placed over its middle.
			for (int rowIdx = 0; rowIdx < CurrentVariant.NumRows; rowIdx++)
			{
				// create answer targets
				Vector2 dropAnswerSize = new Vector2(colsInPix[2] - 2 * BUTTON_BORDER,
					rowHeightInPix - 2 * BUTTON_BORDER);
				Image answerImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
					"AnswerImage" + rowIdx.ToString(), TextParser.Instance.headAppBgElements,
					new Vector2(colTopLeft[2].x + BUTTON_BORDER,
									colTopLeft[2].y + BUTTON_BORDER +
									rowIdx * rowHeightInPix),
					dropAnswerSize, Color.white,
					false);
				answerImages.Add(answerImage);
				Vector2 answerTextSize = dropAnswerSize - new Vector2(6, 6);
				// Each text part gets half the inner width. The right part starts after the left
				// part, a tile width and the gap; for exercise 8 ShiftTextpartsByWidth later moves
				// all three parts.
				answerTextSize = new Vector2(answerTextSize.x / 2, answerTextSize.y);
				Vector2 answerRightTextSize = answerTextSize;
				RectTransform rtAnsLeft = HA_UI_Helpers.CreateText(answerImage.gameObject, ANSWER_TEXT_LEFT + rowIdx.ToString(),
					CurrentVariant.answersLeft[rowIdx],
					new Vector2(3, 3),
					answerTextSize, false, false, maxFontSize: workAreaFontSize,
					aAlignment: TextAnchor.MiddleCenter).gameObject.GetComponent<RectTransform>();

				HA_UI_Helpers.CreateText(answerImage.gameObject, ANSWER_TEXT_RIGHT + rowIdx.ToString(),
					CurrentVariant.answersRight[rowIdx],
					new Vector2(3 + rtAnsLeft.sizeDelta.x + dragImageSize.x + questionHeightThrink,
									3),
					answerRightTextSize, false, false, maxFontSize: workAreaFontSize,
					aAlignment: TextAnchor.MiddleCenter);
			}
			// create row targets
			for (int rowIdx = 0; rowIdx < CurrentVariant.NumRows; rowIdx++)
			{
				// Drop targets are children of the play area, not of the answer image, so they use
				// play-area coordinates: the middle of column 2, lowered by half the gap to match
				// the shrunk tile height.
				Image dropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
					DROP_TARGET_IMG_NAME + rowIdx.ToString(), TextParser.Instance.headAppBgElements,
					new Vector2(colTopLeft[2].x + colsInPix[2] / 2,
									colTopLeft[2].y + BUTTON_BORDER +
									rowIdx * rowHeightInPix + questionHeightThrink / 2), dragImageSize, dropTargetImageColor,
					false);
				dropTargetImages.Add(dropTargetImage);
			}
		}
		// for mathe translate elements bei first textpart
		if ( scriptExerciseNo == 8 )
		{
			// IEnumerator to add width's of next answerTextElement to shift textparts every frame ...
			TextParser.Instance.StartCoroutine(ShiftTextpartsByWidth());
		}

		// create drag sources, named by their CurrentVariant.sortIdx[] value
		for (int rowIdx = 0; rowIdx < CurrentVariant.NumRows; rowIdx++)
		{
			// The tile for questions[rowIdx] is named after sortIdx[rowIdx], its correct row.
			// Grading parses this number back out of the name, so the DRAG_IMG_NAME + index format
			// must stay as is.
			int assignedQuestionIdx = CurrentVariant.sortIdx[rowIdx];
			string assignedQuestionStr = assignedQuestionIdx.ToString();
			Image dragImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + assignedQuestionStr,
				TextParser.Instance.headAppBgElements,
				new Vector2(colTopLeft[0].x + BUTTON_BORDER,
								colTopLeft[0].y + BUTTON_BORDER +
								rowIdx * rowHeightInPix + questionHeightThrink / 2),
				dragImageSize, Color.white);
			dragSourceImages.Add(dragImage);

			// In the Sequences area the tile also shows the picture named by the whole word in
			// complete, and its first syllable is right-aligned.
			HA_UI_Helpers.CreateText(dragImage.gameObject, "QuestionText" + assignedQuestionStr,
				CurrentVariant.questions[rowIdx],
				new Vector2(3, 3), dragTextSize,
				true, true, maxFontSize: workAreaFontSize,
                aAlignment: APHADataSaver.instance.area == APHAConst.TargetArea.Sequences ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter,
                aPictureName: APHADataSaver.instance.area == APHAConst.TargetArea.Sequences ? CurrentVariant.complete[rowIdx] : null);
		}

		// create finished button
		Vector2 finishedSize = new Vector2(width, finishButtonHeight);
		finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject,
				"FinishedButton",
                TextParser.Instance.GetValue("Finished"),
                new Vector2(LEFT_RIGHT_BORDER, rowHeight + infoHeight + mainHeight),
				finishedSize, false, false, 50,
				TextAnchor.MiddleCenter, Color.white, true, null,
				new UnityAction(OnFinishedButtonClicked));
		HABranding.BrandSelectable(finishedButton);

		// create AutoContined
		autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false,
            true, 50, true);
		EnableFinishedButton(false);
		// Exercise 7's layout is final here, so its hint can show now; exercise 8 shows the hint
		// at the end of ShiftTextpartsByWidth, after the parts have moved.
		if (scriptExerciseNo == 7)
		{
			FirstTaskShowHint();
		}

		// Marks the new task as open; OnFinishedButtonClicked sets it back to true.
		taskFinished = false;
	}

	// ---------------------------------------------------------
	void FirstTaskShowHint() {
		// Shows the start hint only on the first task after a refill, pointing from the top tile
		// to the drop target of its correct row, sortIdx[0]. Indexing dropTargetImages by row
		// relies on the list still being in creation order. Errors are logged instead of stopping
		// the exercise.
		if (firstTaskShowHint) {
			try
			{
				Vector2 toPoint = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[0].gameObject);
				Vector2 toPoint2 = HA_UI_Helpers.GetCenterScreenCoors(dropTargetImages[CurrentVariant.sortIdx[0]].gameObject);
				ShowStartHint(toPoint, toPoint2, false, false);
			}
			catch (Exception e)
            {
				Debug.LogError(e.Message);
            }
		}
	}

	// ---------------------------------------------------------
	private IEnumerator ShiftTextpartsByWidth()
	{
		// For each answer row, centers the left text, drop target and right text as one group. It
		// then lowers the font one step per pass until the widest row plus 6 px of inset fits,
		// going no lower than size 10.
		int currentFontSize = workAreaFontSize;
		bool readjust;
		// Each pass first waits for the end of the frame, so the layout from the previous font
		// change has been applied before sizes are read.
		do
		{
			// wait until first layout update ends
			yield return new WaitForEndOfFrame();

			// find max width, so texts can be shrunk until they fit
			float maxWidth = 0;
			float maxParentWidth = 0;
			for (int rowIdx = 0; rowIdx < answerImages.Count; rowIdx++)
			{
				GameObject parentGo = answerImages[rowIdx].gameObject;
				RectTransform rtParent = parentGo.GetComponent<RectTransform>();
				// All answer images are created with the same width, so the last row's width
				// serves as the limit.
				maxParentWidth = rtParent.sizeDelta.x;
				// search rectTransforms of text elements
				RectTransform rtLeftText = null;
				RectTransform rtQuestionText = null;
				RectTransform rtRightText = null;
				// Finds the two text parts by name prefix; GetComponentsInChildren also returns
				// the parent's own RectTransform, whose "AnswerImage" name matches neither prefix.
				foreach (RectTransform rt in parentGo.GetComponentsInChildren<RectTransform>())
				{
					if (rt.gameObject.name.IndexOf(ANSWER_TEXT_LEFT) == 0)
					{
						rtLeftText = rt;
					}
					if (rt.gameObject.name.IndexOf(ANSWER_TEXT_RIGHT) == 0)
					{
						rtRightText = rt;
					}
				}
				rtQuestionText = dropTargetImages[rowIdx].gameObject.GetComponent<RectTransform>();
				float curSumWidth = rtLeftText.sizeDelta.x + rtQuestionText.sizeDelta.x + rtRightText.sizeDelta.x + questionHeightThrink;
				if (maxWidth < curSumWidth)
				{
					maxWidth = curSumWidth;
				}
				// The whole gap is counted in the sum and split into halves on both sides of the
				// tile. Example: a parent 700 wide and parts summing to 500 give a start x of 100.
				float xPos = (rtParent.sizeDelta.x - curSumWidth) / 2;
				// The negative y moves the text down by half the height left free in the parent.
				rtLeftText.anchoredPosition = new Vector2(xPos, -(rtParent.sizeDelta.y - rtLeftText.sizeDelta.y) / 2);
				xPos += rtLeftText.sizeDelta.x + questionHeightThrink / 2;
				// The drop target lives in play-area coordinates, so the parent's x offset is
				// added; its y stays unchanged.
				rtQuestionText.anchoredPosition = new Vector2(rtParent.anchoredPosition.x + xPos, rtQuestionText.anchoredPosition.y);
				xPos += rtQuestionText.sizeDelta.x + questionHeightThrink / 2;
				rtRightText.anchoredPosition = new Vector2(xPos, -(rtParent.sizeDelta.y - rtRightText.sizeDelta.y) / 2);
			}

			// Example: a widest row of 720 against a 700 parent triggers another step while the
			// font is still above 10.
			readjust = maxWidth + 6 > maxParentWidth && currentFontSize > 10;
			if (readjust)
			{
				// Only the left and right parts shrink. Both fontSize and resizeTextMaxSize are
				// set, so best fit cannot push them above the new size.
				--currentFontSize;
				foreach (Image answerImage in answerImages)
				{
					foreach (Text rtTextElement in answerImage.gameObject.GetComponentsInChildren<Text>())
					{
						if (rtTextElement.gameObject.name.IndexOf(ANSWER_TEXT_LEFT) == 0 ||
							rtTextElement.gameObject.name.IndexOf(ANSWER_TEXT_RIGHT) == 0)
						{
							rtTextElement.fontSize = currentFontSize;
							rtTextElement.resizeTextMaxSize = currentFontSize;
						}
					}
				}
			}
		} while (readjust);
		// The hint runs only after the final positions are set, because it reads the drop target's
		// screen position.
		FirstTaskShowHint();
	}
	// ---------------------------------------------------------
	public override void OnFinishedButtonClicked()
	{
		// The button is disabled at once, so it cannot be clicked again and the score is reported
		// once per task.
		taskFinished = true;
		EnableFinishedButton(false);
		// sort images by their vertical position
		dragSourceImages.Sort(CompareByYPos);
		// Both lists are put in top-to-bottom order, so index r means the r-th row from the top.
		dropTargetImages.Sort(CompareByYPos);

		// calculate result
		int correctCount = 0;
		for (int rowIdx = 0; rowIdx < dragSourceImages.Count; ++rowIdx)
		{
			// Strips the DRAG_IMG_NAME prefix to get the tile's correct row; a tile counts as
			// right when its sorted position equals that row. Only the tiles' vertical order is
			// compared, not which target each one overlaps.
			int selIdx = Int32.Parse(dragSourceImages[rowIdx].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
			if (rowIdx == selIdx)
			{
				dragSourceImages[rowIdx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
				++correctCount;
			}
			else
			{
				dragSourceImages[rowIdx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
				if (scriptExerciseNo == 1)
				{
					// For a wrong row, looks up the whole word that ends with this row's answer,
					// with its leading space trimmed, and writes it in green into that row's drop
					// target; e.g. " sche" matches "Tasche".
					string searchAnswer = CurrentVariant.answers[rowIdx].Trim();
					string foundQuestion = null;
					for (int compIdx = 0; compIdx < CurrentVariant.complete.Count; compIdx++)
					{
						// IndexOf returns the first occurrence, so a word matches only when that
						// first occurrence is at its end.
						if (CurrentVariant.complete[compIdx].IndexOf(searchAnswer) == (CurrentVariant.complete[compIdx].Length - searchAnswer.Length))
						{
							foundQuestion = CurrentVariant.complete[compIdx];
							break;
						}
					}
					if (foundQuestion != null)
					{
						HA_UI_Helpers.CreateText(
							dropTargetImages[rowIdx].gameObject,
							"SolutionText", foundQuestion,
							new Vector2(3, 3),
							dropTargetImages[rowIdx].gameObject.GetComponent<RectTransform>().sizeDelta -
										new Vector2(6, 6),
							false, false, maxFontSize: workAreaFontSize,
							aAlignment: TextAnchor.MiddleCenter).color = GlobalConst.HACOLOR_GREEN;
					}
				}
			}
		}
		Vector2 pointerPos = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
		// Score in percent as a float, e.g. 2 correct of 3 tiles gives 66.67, reported at the
		// finish button's screen center.
		OnAnswerClicked(correctCount * 100 / (1.0f * dragSourceImages.Count), pointerPos);
	}

	// ---------------------------------------------------------
	int CompareByYPos(Image i1, Image i2)
	{
		RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
		Vector3 pos2 = i2.gameObject.GetComponent<RectTransform>().localPosition;
		// Comparing the second y with the first sorts by descending y; Unity's y axis points up,
		// so the topmost image comes first.
		return pos2.y.CompareTo(rt1.localPosition.y);
	}

	// ---------------------------------------------------------
	public override bool AllAtDestination()
	{
		// True once every tile's anchored x is at or past the left edge of column 2, which holds
		// the drop targets in both layouts; an empty tile list also gives true. Only the
		// horizontal position is checked.
		bool exerciseFinished = true;
		foreach (Image dragImage in dragSourceImages)
		{
			if (dragImage.gameObject.GetComponent<RectTransform>().anchoredPosition.x < colTopLeft[2].x)
			{
				exerciseFinished = false;
				break;
			}
		}
		return exerciseFinished;
	}
}
