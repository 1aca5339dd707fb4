using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static GlobalConst;

public class HighScoreSceneScript : MonoBehaviour
{
	[SerializeField]
	private Text headlineText;
	[SerializeField]
	private RectTransform highscorePanelRT;
	[SerializeField]
	private RectTransform screenCenterButtonlistPanel;
	[SerializeField]
	private RectTransform moduleButtonsPanel;
	[SerializeField]
	private GameObject moduleButtonPanelPrefab;
	[SerializeField]
	private GameObject highScoreLinePrefab;
	[SerializeField]
	private GameObject buttonlistScrollbar;
	[SerializeField]
	private Scrollbar scorelistScrollbar;

	private GlobalConst.HA_TrainModule currentModule = GlobalConst.HA_TrainModule.Unknown;

	private List<string> allPatNames = new List<string>();

	/// <summary>
	/// One entry per HA_TrainModule value except Unknown, in enum order, so this list only lines up
	/// with (int)module if Unknown comes first or last in the enum. Unplayed modules get a null
	/// entry.
	/// </summary>
	private List<List<NameAndPoints>> namesAndPoints = new List<List<NameAndPoints>>(); // index names AND points are given by GlobalConst.HA_TrainModule enum
	/// <summary>
	/// Filled by BuildPointsLists for every module except Unknown. Entries not written there stay
	/// 0, not -1.
	/// </summary>
	private int[] aktPatPlaceIndex = new int[19]; // -1 if patient has not played the module, otherwise his place index (0,1,...)

	public class NameAndPoints
	{
		public string name;
		public int points;

		public NameAndPoints()
		{
			name = null;
			points = -1;
		}

		public NameAndPoints(string aName, int aPoints)
		{
			name = aName;
			points = aPoints;
		}
	}

	private void Start()
	{
		TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

		// First of all build a name and score list for every module. Because this takes some time build buttons and lists after it is done
		BuildPointsLists(() =>
		{
			// remove old module buttons
			foreach (RectTransform child in moduleButtonsPanel)
			{
				Destroy(child.gameObject);
			}

			Canvas.ForceUpdateCanvases();

			// all buttons have same width and height
			float buttonWidth = moduleButtonsPanel.rect.width;
			float buttonHeight = buttonWidth / 3;
			float buttonlistHeight = 0;

			HA_TrainModule lastPlayedModul = HA_TrainModule.Unknown;
			int lastPlayedModuleIndex = int.MaxValue;

			// Draw all module buttons
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < GlobalConst.MODULE_GROUP_MEMBERS[i].Count; j++)
				{
					HA_TrainModule module = GlobalConst.MODULE_GROUP_MEMBERS[i][j];
					if (namesAndPoints[(int)module] != null)
					{
						// Create new Module Button from Prefab
						GameObject newButton = Instantiate(moduleButtonPanelPrefab);
						newButton.SetActive(true);
						newButton.transform.SetParent(moduleButtonsPanel, false);
						newButton.GetComponent<RectTransform>().sizeDelta = new Vector2(buttonWidth, buttonHeight);
						newButton.GetComponent<LayoutElement>().preferredHeight = buttonHeight;

						ModuleButtonScript newDesc = newButton.GetComponent<ModuleButtonScript>();
						newDesc.useShortModuleName = true;
						newDesc.Module = GlobalConst.MODULE_GROUP_MEMBERS[i][j];
						newDesc.SetButtonColor(GlobalConst.HA_TrainModuleColor[(int)module]);
						newDesc.OnButtonClicked = () =>
						{
							OnModuleButtonClicked(module);
						};

						// Picks the module where the patient ranks best. Modules the patient has
						// not played still get a button, and their index -1 beats any real place,
						// so such a module is preferred.
						if (lastPlayedModul == HA_TrainModule.Unknown || aktPatPlaceIndex[(int)module] < lastPlayedModuleIndex)
						{
							lastPlayedModul = module;
							lastPlayedModuleIndex = aktPatPlaceIndex[(int)module];
						}
						buttonlistHeight += buttonHeight; // for checking if scrolling is necessary
					}
				}
			}

			// Hide scrollbar for Module Buttons if unecessary
			if (buttonlistHeight <= screenCenterButtonlistPanel.rect.height)
			{
				Destroy(buttonlistScrollbar);
			}

			// Show module with the best place by default
			OnModuleButtonClicked(lastPlayedModul);

		});
	}

	public void OnModuleButtonClicked(HA_TrainModule module)
	{
		if (currentModule != module)
		{
			currentModule = module;

			// update headline text
			Debug.Log("" + currentModule + " clicked");
			headlineText.text = TextParser.Instance.GetValue("Headline Text") + "\n" + TextParser.Instance.GetValue("ModuleChoiceScene", currentModule + " Module Short");

			// Show Highscore List for this module
			DrawHighscoreList();
		}
	}

	public void OnResultButtonClicked()
	{
		SceneFader.instance.LoadScene("ShowResultsScene");
	}

	// all firstnames and famous names, alone and combined with name addons, letters and years around the year of birth
	private void CombineAllNames(GlobalConst.HA_TrainModule m)
	{
		List<string> firstnames;
		List<string> lastnames;

		if (UserDataSaver.instance.choosenUser.patient.gender == HA_Gender.gMale)
		{
			firstnames = TextParser.Instance.GetValueListSplit("CommonMaleForenames");
			lastnames = TextParser.Instance.GetValueListSplit("FamousMaleNames");
		}
		else
		{
			firstnames = TextParser.Instance.GetValueListSplit("CommonFemaleForenames");
			lastnames = TextParser.Instance.GetValueListSplit("FamousFemaleNames");
		}

		for (int i = 0; i < firstnames.Count; i++)
		{
			firstnames[i] = firstnames[i].Replace("\n", string.Empty);
		}

		for (int i = 0; i < lastnames.Count; i++)
		{
			lastnames[i] = lastnames[i].Replace("\n", string.Empty);
		}

		List<string> addons = TextParser.Instance.GetValueListSplit("NameAddons");

		// letter addons
		for (char ch = 'A'; ch <= 'Z'; ch++)
		{
			if (ch != 'Q' && ch != 'X' && ch != 'Y')
			{
				addons.Add("" + ch + ".");
			}
		}

		// year addons
		int yearOfBirth = UserDataSaver.instance.choosenUser.patient.yearOfBirth;
		// Adds ten years, from yearOfBirth - 5 up to yearOfBirth + 4, for example 1945 to 1954 for
		// 1950.
		for (int year = yearOfBirth - 5; year < yearOfBirth + 5; year++)
		{
			addons.Add("" + year);
		}

		// now create allNames
		allPatNames.Clear();
		foreach (string nm1 in firstnames)
		{
			allPatNames.Add(nm1);
			foreach (string nm2 in addons)
			{
				allPatNames.Add(nm1 + " " + nm2);
			}
		}

		foreach (string nm3 in lastnames)
		{
			allPatNames.Add(nm3);
			foreach (string nm4 in addons)
			{
				allPatNames.Add(nm3 + " " + nm4);
			}
		}

		// randomize names
		UnityEngine.Random.InitState((int)m); // every module gets the same pseudo-randomized names no matter how much often this function is called
		// Makes 2 * Count random pair swaps. This mixes the list but is not a uniform shuffle.
		for (int i = 0; i < allPatNames.Count * 2; i++)
		{
			int index1 = UnityEngine.Random.Range(0, allPatNames.Count);
			int index2 = UnityEngine.Random.Range(0, allPatNames.Count);
			if (index1 != index2)
			{
				string tmp = allPatNames[index1];
				allPatNames[index1] = allPatNames[index2];
				allPatNames[index2] = tmp;
			}
		}
		// Reseeds so that later Random users in the scene do not get the module-fixed sequence.
		// Millisecond only gives 0 to 999.
		UnityEngine.Random.InitState(System.DateTime.Now.Millisecond); // reset random initialization

	}

	/// <summary>
	/// Loads loading-panel-wrapped server highscores for modules with a positive best result. The
	/// patient's own best score is then merged into each list before doneCallback runs on the
	/// coroutine's completion.
	/// </summary>
	private void BuildPointsLists(Action doneCallback)
	{
		SceneFader.instance.ShowLoadingPanel();

		// first step is to generate all patient names
		CombineAllNames(GlobalConst.HA_TrainModule.ATFO); // create a set of patient names, on module need all of these names

		// Positive results only
		List<GlobalConst.HA_TrainModule> playedModules = new List<GlobalConst.HA_TrainModule>();
		foreach (GlobalConst.HA_TrainModule module in System.Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
		{
			if (module != GlobalConst.HA_TrainModule.Unknown && UserDataSaver.instance.trainingResultsSummary[(int)module] != null && UserDataSaver.instance.trainingResultsSummary[(int)module].HighestGamePointsAchieved > 0)
			{
				playedModules.Add(module);
			}
		}

		HA_User patient = UserDataSaver.instance.choosenUser;
		StartCoroutine(ObdaRo.General.ReadHighscoreLists(patient, playedModules, allPatNames, (highscoreLists) =>
		{
			// Add patient result data to the list. Highscore is returned from server only (it does not contain results from current patient if sent results from current game)
			foreach (GlobalConst.HA_TrainModule module in System.Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
			{
				if (module != GlobalConst.HA_TrainModule.Unknown)
				{
					if (highscoreLists.ContainsKey(module))
					{
						List<NameAndPoints> moduleHighscoreList = highscoreLists[module];
						// The patient's entry is added here because the server lists leave out the
						// current patient. Only modules in playedModules should appear in
						// highscoreLists, and for those trainingResultsSummary is non-null.
						int playerPoints = UserDataSaver.instance.trainingResultsSummary[(int)module].HighestGamePointsAchieved;
						moduleHighscoreList.Add(new NameAndPoints(patient.userCode, playerPoints));
						// Sorts by points, highest first. On a tie the current patient sorts
						// ahead, so equal scores never push the patient down.
						moduleHighscoreList.Sort(delegate (NameAndPoints a, NameAndPoints b)
						{
							int val = b.points - a.points;
							if (val == 0) // points of two patients are identical. Give preference to the currently playing patient directly.
							{
								if (b.name == patient.userCode)
								{
									val = 1;
								}

								if (a.name == patient.userCode)
								{
									val = -1;
								}
							}
							return val;
						});
						// Rival names could equal userCode. FindIndex returns the first match.
						aktPatPlaceIndex[(int)module] = moduleHighscoreList.FindIndex(nap => nap.name == patient.userCode); // -1 if list is empty
						namesAndPoints.Add(highscoreLists[module]);
					}
					else
					{
						namesAndPoints.Add(null);
						aktPatPlaceIndex[(int)module] = -1;
					}
				}
			}

			SceneFader.instance.HideLoadingPanel();
			doneCallback();

		}));

	}

	/// <summary>
	/// Rebuilds the score lines for currentModule and scrolls so the patient's line is in view.
	/// Needs namesAndPoints[currentModule] to be non-null.
	/// </summary>
	private void DrawHighscoreList()
	{
		List<NameAndPoints> highscoreList = namesAndPoints[(int)currentModule];

		// remove old lines
		foreach (RectTransform child in highscorePanelRT)
		{
			Destroy(child.gameObject);
		}
		// Forces a layout pass so highscorePanelRT.rect reflects the current size before lines are
		// sized from it.
		Canvas.ForceUpdateCanvases();

		// all lines have same width and height
		float lineWidth = highscorePanelRT.rect.width;
		float lineHeight = lineWidth / 12;
		Color lineColor = GlobalConst.HA_TrainModuleColor[(int)currentModule];
		lineColor.a = 0.4f;

		string rank = TextParser.Instance.GetValue("Place") + " ";
		string points = " " + TextParser.Instance.GetValue("Points");
		for (int i = 0; i < highscoreList.Count; i++)
		{
			// Create new Highscore Line from Prefab
			GameObject newLine = Instantiate(highScoreLinePrefab);
			newLine.SetActive(true);
			newLine.transform.SetParent(highscorePanelRT, false);
			newLine.GetComponent<RectTransform>().sizeDelta = new Vector2(lineWidth, lineHeight);
			newLine.GetComponent<LayoutElement>().preferredHeight = lineHeight;
			HighscoreLineScript newDesc = newLine.GetComponent<HighscoreLineScript>();
			bool presentPlayerLine = (i == aktPatPlaceIndex[(int)currentModule]);
			newDesc.SetTexts(rank + (i + 1), highscoreList[i].name, highscoreList[i].points + points, presentPlayerLine, lineColor);
		}

		Canvas.ForceUpdateCanvases();

		// maybe show current user place in the middle
		int showPlace = aktPatPlaceIndex[(int)currentModule];

		// but prefer top places
		if (showPlace * 2 > highscoreList.Count)
		{
			showPlace = showPlace + 1; // show one more line. This is because is top list of 30 a place 20 will look like middle. But it should be quite down because preffered upper places.
		}

		float scorelistPos = 1.0f; // look at top of the list by default
		if (highscoreList.Count > 1)
		{
			// The scrollbar value runs from 1 at the top to 0 at the bottom. For example, index 21
			// of 30 gives 1 - 21/29, which is about 0.28. An index of -1 gives a value above 1.
			scorelistPos = 1.0f - ((float)showPlace) / (highscoreList.Count - 1);
		}
		// Keeps the value just above zero rather than at exactly 0.
		if (scorelistPos <= 0) scorelistPos = 0.0001f;

		scorelistScrollbar.value = scorelistPos;
	}
}
