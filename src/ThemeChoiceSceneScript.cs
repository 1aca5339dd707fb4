/*
 * Builds a grid of 15 theme toggle buttons for the chosen user, each with an icon from Resources,
 * a localized caption and a check mark from the user's saved theme choices. A click flips the
 * check and the stored choice but keeps at least five checked; the check images' object names "on"
 * and "off" hold the toggle state. Continue loads any image pool the next scene lacks, showing a
 * loading panel meanwhile, then saves the user and loads that scene. Update keeps the grid cells
 * square within the panel, and three quick clicks on the HeadApp icon toggle a global
 * beautiful-pictures-only flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HAExtensionMethods;

public class ThemeChoiceSceneScript : MonoBehaviour {
	/// <summary>
	/// Last measured panel size; Update recalculates the cell size only when it changes.
	/// </summary>
	Vector2 panelSize = Vector2.zero;

	[SerializeField] Button themeButtonPrefab;
	[SerializeField] Button headAppIconSmall;
	[SerializeField] GameObject themeButtonsPanel;
	[SerializeField] GameObject headlinePanel;
	[SerializeField] Sprite onCheck;
	[SerializeField] Sprite offCheck;
	[SerializeField] Text beautifulPicturesText;
	[SerializeField] HeadappInputModule keyboardInput;
	RectTransform themeButtonsPanelRT;

	Button[] themeButtons;
	Image[] checkImages;

	HA_User LoggedinUser => UserDataSaver.instance.loggedinUser;
	HA_User ChoosenUser => UserDataSaver.instance.choosenUser;

	void Awake()
	{
		themeButtonsPanelRT = themeButtonsPanel.GetComponent<RectTransform>();
	}

	void Start () {
		TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

		// Deleting from last scene
		foreach(GameObject o in GameObject.FindGameObjectsWithTag("ThemeButton"))
		{
			Destroy(o);
		}

		// Fixed at 15; sprites and captions are indexed by the same i, so both need at least 15
		// entries.
		themeButtons = new Button[15];
		checkImages = new Image[15];
		
		// load sprites for buttons from file system. I dont know why it didnt work to load them directly via the exporter and insprector but it didnt worked, couldnt reference them.
		string spritePath = Path.Combine("Sprites/Main/Elements", "15_Memory_Themes_icons");
		Debug.Log("Loading theme button sprites " + spritePath);
		// Index i of this array becomes the icon of button i.
		Sprite[] themeButtonSprites = Resources.LoadAll<Sprite>(spritePath);
		Debug.Log(spritePath + "loaded, num sprites: " + themeButtonSprites.Length);

		var themeButtonCaptions = TextParser.Instance.GetValueListSplit("TrainingThemes", '\n');

		// adding buttons. Code is not optimized as i didnt want to mix stuff that has to do with buttons with stuff that assumes that there are always 15 buttons.
		for (int i = 0; i < themeButtons.Length; i++)
		{
			themeButtons[i] = Instantiate(themeButtonPrefab);
			themeButtons[i].transform.SetParent(themeButtonsPanel.transform, false);
			// The index is stored as the name; ThemeButtonClicked parses the selected object's
			// name back into this number.
			themeButtons[i].name = i.ToString();
			HABranding.BrandSelectable(themeButtons[i]);
			// The listener receives no index; the clicked button is found through the currently
			// selected GameObject instead.
			themeButtons[i].onClick.AddListener(() => ThemeButtonClicked());

			GameObject o = themeButtons[i].gameObject.FindAnObject("Theme Button Check");
			if (o != null)
			{
				checkImages[i] = o.GetComponent<Image>();
				if (checkImages != null)
				{
					if (ChoosenUser.patient.GetThemeChoice(i))
					{
						checkImages[i].sprite = onCheck;
						// The object name, not the sprite, is the toggle state that
						// ThemeButtonClicked reads.
						checkImages[i].name = "on";
					}
					else
					{
						checkImages[i].sprite = offCheck;
						checkImages[i].name = "off";
					}
				}
			}

			o = themeButtons[i].gameObject.FindAnObject("Theme Button Image");
			if (o != null)
			{
				Image image = o.GetComponent<Image>();
				if (image != null)
				{
					image.sprite = themeButtonSprites[i];
				}
			}

			o = themeButtons[i].gameObject.FindAnObject("Theme Button Text", false, true);
			if (o != null)
			{
				Text textField = o.GetComponent<Text>();
				if (textField != null)
				{
					textField.text = themeButtonCaptions[i];
				}
			}
		}

		// count how often the choice scene has been seen
		UserDataSaver.instance.choosenUser.patient.ThemeChoiceSeenCount++;

		TextParser.Instance.SpeakTextOfAllChilds(headlinePanel);
		keyboardInput.AddButtonToSkip(headAppIconSmall);
	}

	void Update()
	{
		if (themeButtonsPanelRT != null)
		{
			Vector2 panelSize = themeButtonsPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
			if (this.panelSize != panelSize)
			{
				this.panelSize = panelSize;
				GridLayoutGroup gridLayout = themeButtonsPanel.GetComponent<GridLayoutGroup>();
				int numColumns = gridLayout.constraintCount;
				float buttonWidth = panelSize.x / numColumns - gridLayout.spacing.x;
				// Integer division, e.g. 15 buttons in 5 columns give 3 rows.
				int numRows = themeButtonsPanel.transform.childCount / gridLayout.constraintCount;
				float buttonHeight = panelSize.y / numRows - gridLayout.spacing.y;

				// The smaller value keeps cells square and fitting, e.g. a 1000x450 panel with 5
				// columns and spacing 10 gives min(190, 140) = 140.
				float buttonSize = Mathf.Min(buttonWidth, buttonHeight);
				gridLayout.cellSize = new Vector2(buttonSize, buttonSize);
			}
		}
	}

	/// <summary>
	/// Checking always succeeds. Unchecking first counts the "on" names across all check images and
	/// proceeds only when more than five are on; with exactly five on, a click on a checked button
	/// changes nothing.
	/// </summary>
	public void ThemeButtonClicked()
	{
		int currentId = int.Parse(EventSystem.current.currentSelectedGameObject.name);
		if (checkImages[currentId].name == "off")
		{
			checkImages[currentId].sprite = onCheck;
			checkImages[currentId].name = "on";
			ChoosenUser.patient.SetThemeChoice(currentId, true);
		}
		else
		{
			int checkedCount = 0;
			foreach (Image checkImage in checkImages)
			{
				if (checkImage.name == "on")
				{
					checkedCount++;
				}
			}

			// at least 5 themes stay selected
			if (checkedCount > 5)
			{
				checkImages[currentId].sprite = offCheck;
				checkImages[currentId].name = "off";
				ChoosenUser.patient.SetThemeChoice(currentId, false);
			}
		}	
	}

	public void OnContinueButtonClicked()
	{
		StartCoroutine(InnerOnContinueButtonClicked());
	}

	IEnumerator InnerOnContinueButtonClicked()
	{
		// A pool is reloaded only when the next scene belongs to that module and its pool is still
		// null.
		Func<bool> ReloadATFOPoolCondition = () => (UserDataSaver.instance.sceneToShowAfterThemeChoice == "ATFOTrainingScene" || UserDataSaver.instance.sceneToShowAfterThemeChoice == "ATFOSelectLevelScene") && ATFODataSaver.instance.imgPool == null;
		Func<bool> ReloadSMEMPoolCondition = () => (UserDataSaver.instance.sceneToShowAfterThemeChoice == "SMEMTrainingScene" || UserDataSaver.instance.sceneToShowAfterThemeChoice == "SMEMSelectLevelScene") && SMEMDataSaver.instance.imgPool == null;

		List<Func<bool>> loadingConditionCheckers = new List<Func<bool>>();
		loadingConditionCheckers.Add(UserDataSaver.instance.ChoosenUserNeedsSaving);
		loadingConditionCheckers.Add(ReloadATFOPoolCondition);
		loadingConditionCheckers.Add(ReloadSMEMPoolCondition);

		// The loading panel gets all three conditions, so it stays up while the user still needs
		// saving or a needed pool is missing.
		StartCoroutine(SceneFader.instance.ShowLoadingPanelWhileAnyIsTrue(loadingConditionCheckers));

		List<string> requestedImages = null;
		// Flag toggled by OnHeadappIconClicked; when it is set, only the "beautiful" category is
		// requested, otherwise null is passed.
		if (GlobalConst.UseOnlyBeautifulPictures)
		{
			requestedImages = new List<string>() { "beautiful" };
		}

		if (ReloadATFOPoolCondition())
		{
			StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.ATFO, requestedImages, null, pool => {
				ATFODataSaver.instance.imgPool = pool;
			}));
			// Polls every 0.01 s until the pool callback assigns the pool, so the SMEM check below
			// runs only after the ATFO pool is in place.
			while (ReloadATFOPoolCondition())
			{
				yield return new WaitForSeconds(0.01f);
			}
		}
		if (ReloadSMEMPoolCondition())
		{
			StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.SMEM, requestedImages, null, pool => {
				SMEMDataSaver.instance.imgPool = pool;
			}));
			while (ReloadSMEMPoolCondition())
			{
				yield return new WaitForSeconds(0.01f);
			}
		}

		// Saving, the close timestamp and the scene change happen only once both needed pools are
		// set.
		UserDataSaver.instance.SaveChoosenUser();
		UserDataSaver.instance.themeChoiceCloseTime = DateTime.Now;
		SceneFader.instance.LoadScene(UserDataSaver.instance.sceneToShowAfterThemeChoice);
	}

	DateTime lastHeadAppClickTime = System.DateTime.MinValue;
	int headappClickCount;
	/// <summary>
	/// Each click within one second of the previously recorded time raises the count. The third
	/// such click toggles the flag: the first click resets the count to 0, the second sets it to 1
	/// and records its time, and the third reaches 2. The third click does not record its time, so
	/// a fourth quick click toggles again.
	/// </summary>
	public void OnHeadappIconClicked()
	{
		if (lastHeadAppClickTime.AddSeconds(1) < System.DateTime.Now)
		{
			lastHeadAppClickTime = System.DateTime.Now;
			headappClickCount = 0;
		}
		else
		{
			headappClickCount++;
			if (headappClickCount > 1)
			{
				GlobalConst.UseOnlyBeautifulPictures = !GlobalConst.UseOnlyBeautifulPictures;
				StartCoroutine(ShowBeautifulPicturesText());
			}
			else
			{
				lastHeadAppClickTime = System.DateTime.Now;
			}
		}
	}
	/// <summary>
	/// Fades the label in over 0.3 s and out over 1 s, then hides it after about 1.3 s of scaled
	/// time.
	/// </summary>
	IEnumerator ShowBeautifulPicturesText()
	{
		string s = "Beautiful\nPictures: ";
		if (GlobalConst.UseOnlyBeautifulPictures) s += "ON";
		else s += "OFF";

		beautifulPicturesText.text = s;
		beautifulPicturesText.gameObject.SetActive(true);

		var cr = beautifulPicturesText.gameObject.GetComponent<CanvasGroup>();
		cr.CrossFadeAlpha(1f, 0.3f, true, this, 0f);

		yield return new WaitForSeconds(0.3f);
		cr.CrossFadeAlpha(0f, 1f, true, this, -1f);

		yield return new WaitForSeconds(1f);
		beautifulPicturesText.gameObject.SetActive(false);
	}
}
