/*
 * Runs an eight-question IADL questionnaire. Each question is an array of answer buttons, and a
 * click stores the chosen answer index for that question. Each click recomputes the score and
 * shows the finished button once every question is answered. Start lists earlier scores in a
 * message panel and decides whether a new score may be taken. Finishing saves the score and all
 * answers to the chosen patient and returns to the patient list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

public class IADLSceneScript : MonoBehaviour
{
	public Button[] Answers1;
	public Button[] Answers2;
	public Button[] Answers3;
	public Button[] Answers4;
	public Button[] Answers5;
	public Button[] Answers6;
	public Button[] Answers7;
	public Button[] Answers8;
	public GameObject finishedButton;
	public GameObject messagePanel;
	public GameObject footerText;
	public Text scoreText;

	/// <summary>
	/// Built in Start in question order, so list index i matches choosenAnswer[i] and scoring[i].
	/// </summary>
	private List<Button[]> Questions;

	// index of the choosen answer for every question or -1 if patient has not answered the question until now
	private int[] choosenAnswer = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };

	// patient may start a new score (no score yet or last score at least 3 months ago)
	bool allowNewScore = true;

	// highest answer index in each question that still gives one point
	int[] scoring = new int[] { 2, 0, 0, 3, 1, 2, 0, 1 };

	public int patientScore = -1; // -1 means patient has not been scored, otherwise it will be between 0 and 8

	private void Start()
	{
		TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

		// put all buttons in a list
		Questions = new List<Button[]>();
		Questions.Add(Answers1);
		Questions.Add(Answers2);
		Questions.Add(Answers3);
		Questions.Add(Answers4);
		Questions.Add(Answers5);
		Questions.Add(Answers6);
		Questions.Add(Answers7);
		Questions.Add(Answers8);

		foreach (Button[] btns in Questions)
		{
			foreach (Button sel in btns)
			{
				HABranding.BrandSelectable(sel);
			}
		}

		ActivateFinishedButton();

		// get all score/dates for patient
		scoreText.text = "";
		List<int> scoresOfPatient = UserDataSaver.instance.choosenUser.patient.IADLScores;

		if (scoresOfPatient.Count == 0) // no score available
		{
			messagePanel.SetActive(false);
			TextParser.Instance.AddTextToSpeakList(footerText.GetComponent<Text>().text, null);
		}
		else
		{
			messagePanel.SetActive(true);

			string scoreMessage = String.Format(TextParser.Instance.GetValue("ScoreListHeadLine"), UserDataSaver.instance.choosenUser.userCode, UserDataSaver.instance.choosenUser.patient.yearOfBirth) + "\n\n";
			List<DateTime> datesOfPatient = UserDataSaver.instance.choosenUser.patient.IADLScoreDates;

			// Reads datesOfPatient[i] for every score, so the dates list must have at least as
			// many entries as the scores list.
			for (int i = 0; i < scoresOfPatient.Count; i++)
			{
				scoreMessage += String.Format(TextParser.Instance.GetValue("ScoreListLine"), datesOfPatient[i].ToShortDateString(), scoresOfPatient[i]) + "\n";
			}

			// Only the last entry in the dates list counts. A score taken three months and one day
			// ago allows a new one, while one taken two months ago does not.
			allowNewScore = (datesOfPatient[datesOfPatient.Count - 1].AddMonths(3) <= DateTime.Now);
			if (allowNewScore)
			{
				scoreMessage += "\n" + TextParser.Instance.GetValue("ScoreListSubLineRestart");
			}
			else
			{
				scoreMessage += "\n" + TextParser.Instance.GetValue("ScoreListSubLineProhibited");
			}

			HeadAppButton.ButtonDescription[] buttonDesc = new HeadAppButton.ButtonDescription[1] { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked) };
			messagePanel.GetComponent<TMPMessagePanel>().ShowMessage(scoreMessage, true, buttonDesc, 0, 0, 0, TextAlignmentOptions.Center);
		}
	}

	public void OnAnswerButtonClicked()
	{
		// The clicked button is found through the EventSystem's selected object, so every answer
		// button can share this one parameterless handler.
		GameObject clickedOne = EventSystem.current.currentSelectedGameObject;

		for (int i = 0; i < Questions.Count; i++)
		{
			for (int j = 0; j < Questions[i].Length; j++)
			{
				if (Questions[i][j].gameObject == clickedOne)
				{
					// Answering a question again overwrites the earlier choice. The score is then
					// rebuilt from scratch, so nothing is counted twice.
					choosenAnswer[i] = j;
					CalculateScore();
					ActivateFinishedButton();

					// Highlight new answer
					for (int k = 0; k < Questions[i].Length; k++)
					{
						ColorBlock colors = Questions[i][k].colors;
						if (j == k)
						{
							colors.normalColor = GlobalConst.HACOLOR_GREEN_QUARTER;
							colors.highlightedColor = GlobalConst.HACOLOR_GREEN_QUARTER;
						}
						else
						{
							colors.normalColor = Color.white;
							colors.highlightedColor = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25f);
						}
						Questions[i][k].colors = colors;
					}
				}
			}
		}
	}

	private void ActivateFinishedButton()
	{
		// Starts in the hidden state and returns at the first unanswered question. The finished
		// button therefore appears only when all eight answers are set.
		finishedButton.SetActive(false);
		footerText.SetActive(true);
		foreach (int c in choosenAnswer)
		{
			if (c == -1)
			{
				return;
			}
		}
		finishedButton.SetActive(true);
		footerText.SetActive(false);
	}

	public void OnCancelButtonClicked()
	{
		SceneFader.instance.LoadScene("PatientListScene");
	}

	// one point for every answered question whose answer is within its scoring limit
	private void CalculateScore()
	{
		// Example with scoring {2,0,0,3,1,2,0,1} and answers {1,1,0,3,2,0,0,1}: questions 1 and 4
		// exceed their limits, so the score is 6. Unanswered questions (-1) score nothing.
		patientScore = 0;
		for (int q = 0; q < choosenAnswer.Length; q++)
		{
			if (choosenAnswer[q] > -1 && choosenAnswer[q] <= scoring[q])
			{
				patientScore = patientScore + 1;
			}
		}
		// The running score is shown only in debug builds; otherwise scoreText stays empty.
		if (Debug.isDebugBuild)
		{
			scoreText.text = patientScore.ToString();
		}
	}

	public void OnFinishedButtonClicked()
	{
		// The score comes first, then each answer index. For example, the answers above save as
		// "6;1;1;0;3;2;0;0;1".
		string patAnswer = "" + patientScore;
		foreach (int c in choosenAnswer)
		{
			patAnswer += ";" + c;
		}

		UserDataSaver.instance.choosenUser.patient.AddIADLAnswer(patAnswer);
		UserDataSaver.instance.SaveChoosenUser(null, null, null, true);
		SceneFader.instance.LoadScene("PatientListScene");
	}

	public void OnMessagePanelButtonClicked()
	{
		// If a new score is not allowed, closing the message leaves the scene instead of revealing
		// the questionnaire.
		if (allowNewScore)
		{
			messagePanel.SetActive(false);
		}
		else
		{
			OnCancelButtonClicked();
		}
	}

}
