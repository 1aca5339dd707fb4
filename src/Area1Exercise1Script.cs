/*
 * Runs a multiple-choice exercise. FillExercises reads the exercise's entries from TextParser and
 * turns each into an A1E1Variant holding a question, a shuffled answer list and the index of the
 * correct answer, then shuffles the pool. ShowExercise takes the next variant off the front of the
 * pool, refilling the pool when it is empty and then showing a start hint. It requests images for
 * the words it needs and rebuilds the play area with headline, directions, question and one button
 * per answer. A click locks every button, colours them by result and reports 100 or 0, with the
 * clicked button's centre, to OnAnswerClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;

public class Area1Exercise1Script : CommonAreaExerciseScript
{
	/// <summary>
	/// Text put in place of the question's "{0}", or shown in the pattern box; null for the
	/// exercises named in the constructor.
	/// </summary>
	public string sPattern;
	/// <summary>
	/// Set by FillNeededWordsList and passed to the question text and answer buttons so that they
	/// show images.
	/// </summary>
	bool showQuestionImages;
	bool showAnswerImages;

	private class A1E1Variant : CommonVariant
	{
		public string question;
		public List<string> answers;
		public int CorrectAnserIdx { get; private set; }


		public A1E1Variant(string variant, APHAConst.TargetArea aArea, int aExerciseNo, string aPatternText) : base(variant)
		{
			ParseVariant(variant, aArea, aExerciseNo, aPatternText);
		}

		void ParseVariant(string variant, APHAConst.TargetArea aArea, int aExerciseNo, string aPatternText)
		{
			// DictEntrance and Sequences entries need 4 parts, all others 5. Extra parts are
			// logged and kept as additional answers; too few parts throw, and FillExercises
			// catches the throw so the entry is skipped.
			int iExpectedNoParts;
			if (aArea == APHAConst.TargetArea.DictEntrance || aArea == APHAConst.TargetArea.Sequences)
				iExpectedNoParts = 4;
			else
				iExpectedNoParts = 5;
			var parts = TextParser.TrimAndEraseEmpty(new List<string>(variant.Split(';')));
			if (parts.Count != iExpectedNoParts)
			{
				Debug.Log("more parts than needed: " + variant);
				if (parts.Count < iExpectedNoParts)
					throw new IndexOutOfRangeException(iExpectedNoParts + " parts needed at task in A1E1Variant: " + variant);
			}

			answers = new List<string>();
			var origOrder = new List<int>();
			// Every part is a candidate word. After the parts are shuffled, the one that lands
			// first is correct and its letters are scrambled into the question, e.g. "rate" could
			// be shown bold as "e t a r" after the pattern text and three spaces.
			if(aArea == APHAConst.TargetArea.Sequences)
			{

				parts.MultiListShuffle();
				List<char> secondPart = new List<char>();
				List<char> orig = new List<char>();
				for (int i = 0; i < parts[0].Length; i++)
				{
					secondPart.Add(parts[0][i]);
					orig.Add(parts[0][i]);
				}
				bool bValidShuffle = orig.Distinct().Count() < 2;
				// Reshuffles until at least one position differs from the original order. A word
				// of one character, or one made only of the same letter, can never differ and
				// is shown as it is.
				while(!bValidShuffle)
				{
					secondPart.MultiListShuffle();
					for (int i = 0; i < parts[0].Length; i++)
					{
						if(secondPart[i] != orig[i])
						{
							bValidShuffle = true;
							break;
						}
					}
				}

				question = aPatternText + "   " + TextParser.BOLD_START_MARKER;
				for (int i = 0; i < secondPart.Count; i++)
				{
					question += secondPart[i].ToString() + " ";
				}
				// Drops the space left after the last letter before closing the bold section.
				question = question.Remove(question.Length - 1) + TextParser.BOLD_END_MARKER;

				for (int i = 0; i < parts.Count; i++)
				{
					answers.Add(parts[i]);
					origOrder.Add(i);
				}
			}
			else
			{
				question = parts[0].Trim();

				// Any second-version section is cut out of the question.
				var deleted1 = TextMarker.DeleteEverythingBetween(question, TextParser.SECOND_VERSION_START_MARKER, TextParser.SECOND_VERSION_END_MARKER);
				if (question != deleted1)
				{
					question = deleted1;
				}
				var deleted2 = TextMarker.DeleteEverythingBetween(question, TextParser.DO_NOT_SCREEN_START_MARKER, TextParser.DO_NOT_SCREEN_END_MARKER);

				// The question is only tested for a do-not-screen section, not stripped of it;
				// when it has none and the exercise is 2 or 5, one is added after the bold word.
				if (question == deleted2)
				{
					if (aExerciseNo == 2 || aExerciseNo == 5)
					{
						question = AddSpeakMarkerAtBoldMarker(question);
					}
				}

				// Part 1 is the correct answer, so it gets original position 0; the remaining
				// parts are distractors.
				for (int i = 1; i < parts.Count; i++)
				{
					answers.Add(parts[i]);
					origOrder.Add(i - 1);
				}

				// Only the first "{0}" is replaced; with a null pattern the placeholder stays in
				// the text.
				if (aPatternText != null)
				{
					int idx = question.IndexOf("{0}");
					if (idx > -1)
					{
						question = question.Remove(idx, 3);
						question = question.Insert(idx, aPatternText);
					}
				}
			}

			// The search below relies on origOrder being permuted together with answers, so the
			// entry holding 0 marks where the correct answer went.
			answers.MultiListShuffle(origOrder);

			// CorrectAnserIdx is set to the original order position(0) after the shuffle which is now unknown
			for (int i = 0; i < origOrder.Count; i++)
			{
				if (origOrder[i] == 0)
				{
					CorrectAnserIdx = i;
					break;
				}
			}
		}

		/// <summary>
		/// Copies the text between the first bold start and bold end markers, wraps it in
		/// do-not-screen markers and inserts it right after the bold end. A bold section holding
		/// "cat" is thus followed by do-not-screen start, "cat", do-not-screen end. Text without
		/// bold markers or with an empty bold section is returned unchanged.
		/// </summary>
		private string AddSpeakMarkerAtBoldMarker(string s)
		{
			string resS = s;
			int iStart = resS.IndexOf(TextParser.BOLD_START_MARKER);
			int iEnd = resS.IndexOf(TextParser.BOLD_END_MARKER);
			if (iStart > -1 && iEnd > iStart + TextParser.BOLD_START_MARKER.Length)
			{
				string betweenMarker = resS.Substring(iStart + +TextParser.BOLD_START_MARKER.Length, iEnd - iStart - TextParser.BOLD_START_MARKER.Length);
				betweenMarker = TextParser.DO_NOT_SCREEN_START_MARKER + betweenMarker + TextParser.DO_NOT_SCREEN_END_MARKER;
				resS = resS.Insert(iEnd + TextParser.BOLD_END_MARKER.Length, betweenMarker);
			}
			return resS;
		}
	}

	/// <summary>
	/// DictEntrance 2 and 5 and Sentences 6 to 9 get no pattern; all others read it from
	/// TextParser. Answers are chosen by clicking, not by dragging.
	/// </summary>
	public Area1Exercise1Script(APHAConst.TargetArea aArea,int aExerciseNo,bool aNeglectRight,RectTransform aPlayAreaRT, System.Action<float, Vector2> aOnAnswerClicked, System.Action<Vector2, Vector2, bool, bool> aShowStartHint)
		: base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
	{
		if ((scriptArea == APHAConst.TargetArea.DictEntrance && (scriptExerciseNo == 2 || scriptExerciseNo == 5)) ||
			(scriptArea == APHAConst.TargetArea.Sentences && (scriptExerciseNo == 6 || scriptExerciseNo == 7 || scriptExerciseNo == 8 || scriptExerciseNo == 9)))
		{
			sPattern = null;
		}
		else
		{
			sPattern = TextParser.Instance.GetValue(areaMarker, patternMarker);
		}

		exerciseWithDragDrop = false;
	}

	/// <summary>
	/// Pool of unshown variants; ShowExercise consumes it from the front and refills it when empty.
	/// </summary>
	List<A1E1Variant> variants = new List<A1E1Variant>();
	A1E1Variant CurrentVariant { get { return (A1E1Variant)currentVariant; } }

	//fills the list above and shuffles it
	public override int FillExercises()
	{
		variants.Clear();

		var list = new List<string>();
		// Sequences 8 and 9 merge the entries stored under the "a" and "b" exercise keys.
		if (scriptArea == APHAConst.TargetArea.Sequences && (scriptExerciseNo == 8 || scriptExerciseNo == 9))
		{
			list = new List<string>(TextParser.Instance.GetValues(areaMarker, exerciseMarker + "a"));
			list.AddRange(TextParser.Instance.GetValues(areaMarker, exerciseMarker + "b"));
		}
		else
		{
			list = new List<string>(TextParser.Instance.GetValues(areaMarker, exerciseMarker));
		}
		foreach (string s in list)
		{
			try
			{
				// An entry is "text; solutions...; !; options...". Each solution becomes its own
				// variant with three randomly picked options as distractors, e.g. "T;A;B;!;X;Y;Z"
				// yields "T;A;..." and "T;B;..." each with a shuffled pick from X, Y and Z.
				if (scriptArea == APHAConst.TargetArea.Sentences && scriptExerciseNo == 6)
				{
					List<string> textPlusOptions = new List<string>(s.Split(';'));
					int i = 0;
					int iStartOfOptions = -1;
					while (i < textPlusOptions.Count)
					{
						textPlusOptions[i] = textPlusOptions[i].Trim();
						if (textPlusOptions[i].Length == 0)
						{
							textPlusOptions.RemoveAt(i);
						}
						else
						{
							// If "!" appears more than once, the last one separates solutions from
							// options.
							if (textPlusOptions[i] == "!")
								iStartOfOptions = i;
							i++;
						}
					}
					// At least six non-empty parts and at least one solution before "!" are
					// needed, otherwise the entry is skipped.
					if (textPlusOptions.Count < 6 || iStartOfOptions < 2)
					{
						Debug.LogError("Sentences exercise 6: too less options in variant: " + s);
						continue;
					}

					List<string> options = new List<string>(textPlusOptions);
					options.RemoveRange(0, iStartOfOptions + 1);

					for (int k = 0; k < iStartOfOptions - 1; k++)
					{
						options.MultiListShuffle();
						string variant = textPlusOptions[0] + ";";
						variant += textPlusOptions[k + 1] + ";";
						for (int m = 0; m < 3; m++)
						{
							variant += options[m] + ";";
						}
						variant = variant.Remove(variant.Length - 1);
						variants.Add(new A1E1Variant(variant, scriptArea, scriptExerciseNo, sPattern));
					}
				}
				else
				{
					variants.Add(new A1E1Variant(s, scriptArea, scriptExerciseNo, sPattern));
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		variants.MultiListShuffle();
		// Callers get the number of variants built, which may be lower than the number of entries.
		return variants.Count;
	}

	/// <summary>
	/// Question images are needed only for DictEntrance exercises below 6. Answer images are needed
	/// for DictEntrance, Sentences 6 to 9 and Sequences. The download coroutine runs on the
	/// TextParser instance.
	/// </summary>
	void FillNeededWordsList()
	{
		wordsNeededImagesFor = new List<string>();
		if (scriptArea == APHAConst.TargetArea.DictEntrance && scriptExerciseNo < 6)
		{
			wordsNeededImagesFor.Add(CurrentVariant.question);
			showQuestionImages = true;
		}
		else
		{
			showQuestionImages = false;
		}

		if (scriptArea == APHAConst.TargetArea.DictEntrance ||
			(scriptArea == APHAConst.TargetArea.Sentences && (scriptExerciseNo == 6 || scriptExerciseNo == 7 || scriptExerciseNo == 8 || scriptExerciseNo == 9)) ||
			scriptArea == APHAConst.TargetArea.Sequences)
		{
			foreach (string s in CurrentVariant.answers)
				wordsNeededImagesFor.Add(s);
			showAnswerImages = true;
		}
		else
		{
			showAnswerImages = false;
		}

		if (wordsNeededImagesFor.Count > 0)
		{
			TextParser.Instance.StartCoroutine(RequestImagelistForWords());
		}
	}

	public override void ShowExercise()
	{
		bool startHintHasToBeShown = false;
		// An empty pool means a first start or a finished round; only then is the start hint
		// shown.
		if (variants.Count == 0)
		{
			FillExercises();
			startHintHasToBeShown = true;
		}

		currentVariant = variants[0];
		variants.RemoveAt(0);
		FillNeededWordsList();
		Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		Debug.Log("playAreaSize = " + playAreaSize);

		GameObject group = playAreaRT.gameObject;
		// Rows as fractions of the play area height: headline 0 to 0.09, directions 0.09 to 0.34,
		// question 0.34 to 0.66, answers 0.66 to 0.98. With a height of 1000 the answers start at
		// 660.
		float minBtnHeight = 0.09f * playAreaSize.y;
		float questionHeight = 0.25f * playAreaSize.y;
		float patternBoxHeight = 0.32f * playAreaSize.y;

		bool sentences9 = scriptArea == APHAConst.TargetArea.Sentences && scriptExerciseNo == 9;
		Vector2 headLinePos = new Vector2(LEFT_RIGHT_BORDER, 0);
		Vector2 headLineSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, minBtnHeight);
		Vector2 directionsLinePos = new Vector2(LEFT_RIGHT_BORDER, minBtnHeight);
		Vector2 directionsLineSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, questionHeight);
		Vector2 questionBoxPos = new Vector2(LEFT_RIGHT_BORDER, minBtnHeight + questionHeight);
		// Sentences 9 swaps the two rows: the question moves to 0.66 and the answers up to 0.34.
		if (sentences9)
			questionBoxPos.y += patternBoxHeight;
		Vector2 questionBoxSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, patternBoxHeight);

		List<Vector2> questionBoxPositions = new List<Vector2>();
		bool withPatternBox = scriptArea == APHAConst.TargetArea.DictEntrance && (scriptExerciseNo == 1 || scriptExerciseNo == 3);
		int boxesInLine;
		int questionImageSlot;
		// The question sits in the middle of three slots, the pattern text in the right one, and
		// the left slot stays empty.
		if (withPatternBox) // 3 boxes in a line
		{
			boxesInLine = 3;
			questionImageSlot = 1;
		}
		else
		{
			boxesInLine = 1;
			questionImageSlot = 0;
		}
		Vector2 questionSize = new Vector2(questionBoxSize.x / (1f * boxesInLine) - 2f * BUTTON_BORDER, questionBoxSize.y - 2f * BUTTON_BORDER);

		float breitePerItem = questionBoxSize.x / (1f * boxesInLine);
		for (int i = 0; i < boxesInLine; i++)
		{
			Vector2 refQuestionBoxPos = questionBoxPos + new Vector2(BUTTON_BORDER + i * breitePerItem, BUTTON_BORDER);
			questionBoxPositions.Add(refQuestionBoxPos);
		}

		Vector2 answerBoxPos = new Vector2(LEFT_RIGHT_BORDER, minBtnHeight + questionHeight + patternBoxHeight);
		if (sentences9)
			answerBoxPos.y -= patternBoxHeight;
		List<Vector2> answerBoxPositions = new List<Vector2>();
		int noAnswerOption = CurrentVariant.answers.Count;
		// The row width is split evenly among the answers; with width 1000 and 4 answers each slot
		// is 250 wide, and each button is 250 minus twice BUTTON_BORDER.
		breitePerItem = questionBoxSize.x / (1f * noAnswerOption);
		Vector2 answerBoxSize = new Vector2(questionBoxSize.x / (1f * noAnswerOption) - 2f * BUTTON_BORDER, questionBoxSize.y - 2f * BUTTON_BORDER);
		for (int i = 0; i < noAnswerOption; i++)
		{
			Vector2 refPos = answerBoxPos + new Vector2(BUTTON_BORDER + i * breitePerItem, BUTTON_BORDER);
			answerBoxPositions.Add(refPos);
		}

		// Clears the previous variant's UI before the new elements are created.
		foreach (Transform child in group.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		// The headline is aligned left when neglectRight is set, otherwise right.
		headlineText = HA_UI_Helpers.CreateText(group, "HeadlineText", TextParser.Instance.GetValue(areaMarker, headlineMarker), headLinePos, headLineSize, false, false, 25, neglectRight ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, FontStyle.Normal);
		directionsText = HA_UI_Helpers.CreateText(group, "DirectionsText", TextParser.Instance.GetValue(areaMarker, directionsMarker), directionsLinePos, directionsLineSize, true, false, 30, TextAnchor.MiddleCenter, FontStyle.Normal);

		questionImage = HA_UI_Helpers.CreateImage(group, "QuestionImage", TextParser.Instance.headAppBgElements, questionBoxPositions[questionImageSlot], questionSize, Color.white);
		Vector2 padding = new Vector2(3, 3);
		questionText = HA_UI_Helpers.CreateText(questionImage.gameObject, "QuestionText", CurrentVariant.question, padding, questionSize - 2 * padding, true, showQuestionImages, 50, TextAnchor.MiddleCenter, withPatternBox ? FontStyle.Bold : FontStyle.Normal);

		if(withPatternBox)
        {
			HA_UI_Helpers.CreateText(group, "PatternText", sPattern, questionBoxPositions[2], questionSize, false, false, 30, TextAnchor.MiddleCenter, FontStyle.Normal);
		}
		

		answerButtons = new List<Button>();

		for (int btnNo = 0; btnNo < noAnswerOption; btnNo++)
		{
			// A copy per iteration, so each click handler reports its own button index and not the
			// loop's final value.
			int btnIdx = btnNo;
			Button newButton = null;
			newButton = HA_UI_Helpers.CreateHeadAppButton(group, "AnswerButton" + btnNo, CurrentVariant.answers[btnNo], answerBoxPositions[btnNo], answerBoxSize, true, showAnswerImages, 50, TextAnchor.MiddleCenter, Color.white, true, null, delegate () {
				Vector2 center = HA_UI_Helpers.GetCenterScreenCoors(newButton.gameObject);
				OnAnswerClicked(ButtonsShowErrorInfo(btnIdx), center);
			});
			answerButtons.Add(newButton);
		}

		if (startHintHasToBeShown)
		{
			try
			{
				// The hint finger moves from 100 units above the correct button down onto it; any
				// failure is only logged.
				Vector2 fingerPos = answerButtons[CurrentVariant.CorrectAnserIdx].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true);
				ShowStartHint(fingerPos - new Vector2(0, 100), fingerPos, true, true);
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
	}

	/// <summary>
	/// Locks every button so that only one answer per variant counts. The correct button turns
	/// green if hit and pale green if missed, a wrongly clicked one turns red, and all others stay
	/// white.
	/// </summary>
	float ButtonsShowErrorInfo(int clickedButton)
	{
		bool bCorrect = CurrentVariant.CorrectAnserIdx == clickedButton;
		for (int i = 0; i < answerButtons.Count; i++)
		{
			answerButtons[i].interactable = false;
			var cBlock = answerButtons[i].colors;
			cBlock.highlightedColor = Color.white; // overwrite blue after being touched
			cBlock.disabledColor = Color.white; // darkens everything if set to default colors

			if (i == CurrentVariant.CorrectAnserIdx)
			{
				if (bCorrect)
					cBlock.disabledColor = Color.green;
				else
					cBlock.disabledColor = ColorCalc.SetSaturation(Color.green, 0.25f);
			}
			if (i == clickedButton && !bCorrect)
				cBlock.disabledColor = Color.red;

			answerButtons[i].colors = cBlock;
		}

		// The score is passed to OnAnswerClicked: 100 for a correct click, 0 otherwise.
		if (bCorrect)
			return 100;
		else
			return 0;
	}
}
