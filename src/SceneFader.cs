/*
 * A single persistent SceneFader handles scene changes for the app. LoadScene fades the screen in,
 * records the scene being left on a list used as a back stack, loads the new scene and fades out
 * again. LoadSceneBefore pops that list to go back, and quits the app when the list is empty.
 * Going back can start from the Cancel input in Update or from the listener attached to a button
 * named "Back Button" at start and after each fade; an open message panel is closed first, and a
 * back button tagged RequestConfirmation opens a yes/no window that removes itself after a few
 * seconds. A time gate and an in-progress scene name stop repeated requests from starting
 * overlapping fades, and the stored fade speed grows with each completed fade. Calendar_Result
 * groups the session result overviews of one calendar day and filters them by training module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using Shapes2D;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// the SceneFader is (also) responsible
/// - to pass to the right scene depending on the current context (LoadScene(), LoadSceneBefore())
/// - to show loading symbol during loading time of the new scene
/// - to close modal windows (like MessagePanel) if needed on scene change (LoadSceneBefore())
/// - to quit the whole app if user presses back button on start scene
/// - to handle the "escape" keystroke like the backbutton if the right flag is set (by default it is set)
/// - for a nice fading in/out for the scene change
/// </summary>
public class SceneFader : MonoBehaviour
{
    /// <summary>
    /// Set by MakeSingleton to the first SceneFader that wakes; that object is kept across scene
    /// loads.
    /// </summary>
    public static SceneFader instance;

    [SerializeField] private GameObject fadePanel;
    [SerializeField] private Animator fadeAnim;
	[SerializeField] private GameObject[] allPanels;
	[SerializeField] private GameObject loadingPanel;
	[SerializeField] private Text loadingText;
	[SerializeField] private Sprite minimizeIcon = null;
	[SerializeField] private Sprite maximizeIcon = null;

	/// <summary>
	/// When true, a released Cancel input in any scene acts like the back button, but without the
	/// confirmation window.
	/// </summary>
	public bool useCommonEscapeHandler = true;

	/// <summary>
	/// Looked up when the confirmation window is built, then used to select its No button and to
	/// reselect the scene's initial button after the window closes.
	/// </summary>
	private HeadappInputModule inputModule;
	// need this flag to prevent double invocation of LoadSceneBefore.
	// Do not extend this mechanism to every reaction of an object or we loose responsivity
	private float allowNextReactionAtTime;

	/// <summary>
	/// Back stack whose last element is the top; MySceneStackPush keeps each scene name in it at
	/// most once.
	/// </summary>
	private List<string> scenesWhereICameFrom = new List<string>();
	/// <summary>
	/// Non-null only while the confirmation window exists; while it does, LoadSceneBefore returns
	/// at once.
	/// </summary>
	private UnityEngine.UI.Image yesNoQuestionWindow;
	/// <summary>
	/// The back button that opened the confirmation window; it stays non-interactable until the No
	/// answer or the timed fade-out enables it again.
	/// </summary>
	private UnityEngine.UI.Button fadeOutBackButton;
	/// <summary>
	/// Name of the last scene FadeSceneInOut started; it is never cleared, so asking for the same
	/// name again is ignored until another scene has been loaded through the fader.
	/// </summary>
	private string sceneToLoadInProgress = String.Empty;
    /// <summary>
    /// Player preference key under which FadeSpeed is stored.
    /// </summary>
    private const string PREF_SCENEFADERSPEED = "SceneFaderSpeedPref";

    void Awake() {
        MakeSingleton();
    }

    void MakeSingleton() {
        // A second SceneFader, such as one placed in a scene loaded later, destroys its whole
        // GameObject so the kept instance stays the only one.
        if (instance != null) {
            Destroy(this.gameObject);
        } else {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

	private void Start()
	{
		// Scene buttons present at start get their listeners here; each later scene gets them at
		// the end of FadeSceneInOut.
		AssignQuitAndBackButtonListener ();
	}

	private void Update()
	{
		if (useCommonEscapeHandler && Input.GetButtonUp("Cancel"))
		{
			// No button is passed, so an open message panel is still closed first, but otherwise
			// the fader goes straight back without asking for confirmation.
			LoadSceneBefore (backButton: null, invokeMessagePanelButton: true);
		}
	}

	public void LoadScene(string sceneToLoad)
	{
		Debug.Log("SceneFader.LoadScene () " + sceneToLoad);
		StartCoroutine (FadeSceneInOut (sceneToLoad));
	}

	// for making a logChange-Summary's backclicking opportunity
	// the backclick after a training report goes to the hi-scene
	// this makes a replace of the remebered scene to be loaded by the back-button neccessary
	public void ReplaceSceneToReturn(string replaceScene)
	{
		// Replaces the top of the stack and drops any older copy of the name first, so it stays
		// unique; e.g. [A, B, C] with "A" gives [B, A], and nothing changes when "A" is already on
		// top or the stack is empty.
		if (!string.IsNullOrEmpty (replaceScene))
			if (scenesWhereICameFrom != null && scenesWhereICameFrom.Count > 0)
				if (scenesWhereICameFrom [scenesWhereICameFrom.Count - 1] != replaceScene)
				{
					scenesWhereICameFrom.Remove (replaceScene);
					scenesWhereICameFrom [scenesWhereICameFrom.Count - 1] = replaceScene;
				}
	}

    // action for logoff to prevent the signed in user from seeing some other users data with the back button
    public void ForgetScenesToReturn()
    {
        // A fresh empty list means the next back action quits the app instead of reopening a scene
        // of the previous user.
        scenesWhereICameFrom = new List<string>();
    }

    // useful for clicking back a scene axactly once back in serenety report display mechanism
    public string SceneToReturn
    {
        get
        {
            // Gives the same result as MySceneStackPeek: the top of the stack, or null when it is
            // empty, without removing anything.
            if (scenesWhereICameFrom == null || scenesWhereICameFrom.Count == 0)
            {
                return null;
            }
            return scenesWhereICameFrom[scenesWhereICameFrom.Count - 1];
        }
    }

    // implement a stack-based sceneClick-Backward-Mechanism here (6.Feb.2018)
	private void MySceneStackPush(string oldScene)
	{
		// no entry in stack in case of ThemeChoiceScene's reload as part of a RollOver-Action
		if (oldScene == "ThemeChoiceScene") { return;}
		// prevent one scene appearing twice in the scene display batum
		scenesWhereICameFrom.Remove(oldScene);
		// Removing first moves an existing name to the top instead of storing it twice; e.g. [A,
		// B] after pushing A is [B, A].
		scenesWhereICameFrom.Add (oldScene);
	}

	private string MySceneStackPop()
	{
		if (scenesWhereICameFrom.Count == 0)
			return null;

		string result = scenesWhereICameFrom [scenesWhereICameFrom.Count - 1];
		// Removing the last element leaves the rest of the stack in order for further back steps.
		scenesWhereICameFrom.RemoveAt (index: scenesWhereICameFrom.Count - 1);
		return result;
	}

	public string MySceneStackPeek()
	{
		if (scenesWhereICameFrom.Count == 0)
			return null;

		return scenesWhereICameFrom [scenesWhereICameFrom.Count - 1];
	}

	public void LoadSceneBefore(Button backButton = null, bool invokeMessagePanelButton = true)
	{
		// hack for a switch to prevent double invocation
		if (allowNextReactionAtTime > Time.time)                { return;  }
		// hack for a switch to prevent concurrent handling of back-button and deciding message panel
		if (yesNoQuestionWindow != null)                        { return;  }
		// Closing an open message panel takes priority over leaving the scene: its button is
		// clicked and the method returns, so one back press only closes the panel.
		if (invokeMessagePanelButton)
		{
			GameObject testMessagePanel = GameObject.Find("Message Panel");
			if (testMessagePanel != null && testMessagePanel.activeInHierarchy)
			{
				GameObject testMessagePanelButton = GameObject.Find("Message Panel Button");
				if (testMessagePanelButton != null)
				{
					Button b = testMessagePanelButton.GetComponent<Button>();
					if (b != null && b.gameObject.activeInHierarchy)
					{
						b.onClick.Invoke();
						Debug.Log("MessagePanel closed");
						// Blocks further back handling for 0.3 seconds, so the same key press or
						// click does not also leave the scene.
						allowNextReactionAtTime = Time.time + 0.3f;
						return;
					}
				}
			}
		}

		// A back button tagged RequestConfirmation opens a yes/no window instead of leaving at
		// once; the button is disabled until the window goes away.
		if (backButton != null && backButton.gameObject.tag == "RequestConfirmation")
		{
			Debug.Log("request back button confirmation");
			RectTransform rtTrigger = backButton.gameObject.GetComponent<RectTransform>();
			backButton.interactable = false;
            Vector2 size = new Vector2(300, 150);
            Vector2 pos = Vector2.zero;
            Vector2 triggerPosition = rtTrigger.GetPosition(CoordinateSystem.AsChildOfCanvas);
            Vector2 triggerSize = rtTrigger.GetSize(CoordinateSystem.AsChildOfCanvas);
			Canvas[] canvases = backButton.gameObject.GetComponentsInParent<Canvas>();
			// GetComponentsInParent lists the button's own object first and then its ancestors, so
			// the last entry is the outermost canvas, whose size decides which half the button
			// lies in.
			RectTransform rtCanvas = canvases[canvases.Length - 1].gameObject.GetComponent<RectTransform>();
			float canvasWidth = rtCanvas.rect.width;
			float canvasHeight = rtCanvas.rect.height;

			// The 300 by 150 window is shifted toward the canvas centre and placed beside the
			// button on the inner side; e.g. a 100 by 50 button at (100, 50) on an 800 by 600
			// canvas gives x = 100 - (100 - 300) / 2 = 200 and y = 50 + (50 + 150) / 2 = 150.
			if (triggerPosition.x < canvasWidth / 2)
				pos.x = triggerPosition.x - (triggerSize.x - size.x) / 2;
			else
				pos.x = triggerPosition.x + (triggerSize.x - size.x) / 2;

			if (triggerPosition.y < canvasHeight / 2)
				pos.y = triggerPosition.y + (triggerSize.y + size.y) / 2;
			else
				pos.y = triggerPosition.y - (triggerSize.y + size.y) / 2;

			Debug.Log(string.Format("BtnPos X: {0} Y: {1}    Qpos X: {2} Y: {3}",
				triggerPosition.x, triggerPosition.y, pos.x, pos.y));
            Shape.UserProps yesNoWindowDesign = new Shape.UserProps ();
            yesNoWindowDesign.roundness = 1f;
            yesNoWindowDesign.outlineSize = 1f;
            yesNoWindowDesign.outlineColor = Color.gray;
            yesNoWindowDesign.fillColor = Color.white;
            // The window is a rounded white shape with a grey outline, created on the button's
            // canvas and then positioned in the same canvas-child coordinates used for the
            // calculation.
            yesNoQuestionWindow = HA_UI_Helpers.CreateImage(rtTrigger.GetCanvas().gameObject, "YesNoQuestionWindow",
                TextParser.Instance.headAppBgElements, pos, size, Color.white, simple: false, shapeProps: yesNoWindowDesign);
			yesNoQuestionWindow.gameObject.GetComponent<RectTransform>().SetPosition(pos, CoordinateSystem.AsChildOfCanvas);
			CanvasGroup cg = yesNoQuestionWindow.gameObject.AddComponent<CanvasGroup>();
			fadeOutBackButton = backButton;
			// The enumerator is kept in a variable so the No answer can stop this same fade-out
			// coroutine.
			IEnumerator faderInst = FadeOutQuestionWindow(cg);
			StartCoroutine(faderInst);

			// message
			Vector2 msgDimensions = new Vector2(size.x, size.y/2);
			pos = Vector2.zero;
			Vector2 posOffset = new Vector2 (msgDimensions.x / 2, msgDimensions.y);
			Vector2 buttonOffset = new Vector2 (5, 5);
			// The text fills the top half of the window at 300 by 75, and each button gets half of
			// the lower half minus a 5-unit margin on each side: 140 by 65 at (5, 5) for Yes and
			// (155, 5) for No.
			Vector2 buttonDimensions = posOffset - (buttonOffset * 2);
			Vector2 yesPos = Vector2.zero + buttonOffset;
			Vector2 noPos = yesPos + new Vector2 (posOffset.x, 0);
			int fontSize = 25;
			HA_UI_Helpers.CreateText(yesNoQuestionWindow.gameObject, "QuerstionText",
                TextParser.Instance.GetValueModuleGlobal("LeaveTrainingConfirmation"),
				pos, msgDimensions, false, false, fontSize);
			// yes button
			HeadAppButton.ButtonDescription buttonDescrYes = new HeadAppButton.ButtonDescription (
                                                                 0, 
                                                                 TextParser.Instance.GetValueModuleGlobal("YesAnswer"), 0,
                                                                 HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                                                                 HeadAppButton.ButtonDescription.Branding.Branded,
                                                                 () =>
				{
					// Yes goes back through the stack, or quits the app when it is empty.
					InnerLoadSceneBefore();
				});

			HA_UI_Helpers.CreateHeadAppButton (yesNoQuestionWindow.gameObject, "YesButton", buttonDescrYes, yesPos, buttonDimensions);

			inputModule = FindObjectOfType<HeadappInputModule>();
			// no button
			HeadAppButton.ButtonDescription buttonDescrNo = new HeadAppButton.ButtonDescription (
                                                                0, 
                                                                TextParser.Instance.GetValueModuleGlobal("NoAnswer"), 0,
                                                                HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, 
                                                                HeadAppButton.ButtonDescription.Branding.Branded,
                                                                () =>
				{
					// The timed fade-out is stopped before the window is destroyed, so it cannot
					// later act on the removed window or change the back button again.
					StopCoroutine(faderInst);
					Destroy(yesNoQuestionWindow.gameObject);
					yesNoQuestionWindow = null;
					backButton.interactable = true;
					if(inputModule != null)
						inputModule.ReselectInitialButton();
				});

			HeadAppButton buttonNo = HA_UI_Helpers.CreateHeadAppButton (yesNoQuestionWindow.gameObject, "NoButton", 
                buttonDescrNo, noPos, buttonDimensions);


			//select initial Button in MessagePanel
			if (inputModule != null)
			{
				// The No button is selected first, so keyboard or controller input does not leave
				// the scene by accident.
				inputModule.SelectButton(buttonNo);
			}
			else
			{
				Debug.Log("inputModule is null");
			}
		}
		else
		{
			// Without a confirmation tag, or when the call comes from the Cancel input, the fader
			// goes back at once.
			InnerLoadSceneBefore ();
		}
	}

	private void InnerLoadSceneBefore()
	{
		string sceneToLoad = null;
		// An empty stack leaves sceneToLoad null, which leads to Application.Quit below.
		if (scenesWhereICameFrom.Count > 0)
		{
			sceneToLoad = MySceneStackPop ();
		}

		if (!string.IsNullOrEmpty(sceneToLoad))
		{
			Debug.Log("SceneFader.InnerLoadSceneBefore () " + sceneToLoad);
			// memorizeOrigin is false so the scene being left is not pushed again; otherwise going
			// back twice would switch between the same two scenes.
			StartCoroutine(FadeSceneInOut (sceneToLoad, memorizeOrigin: false));
		}
		else
		{
			Application.Quit ();
		}
	}

	/// <summary>
	/// Keeps the confirmation window fully visible for 4 seconds of real time, fades its alpha to
	/// zero over 1 second, then enables the back button again and removes the window; the null
	/// checks end the coroutine if the window was destroyed during a wait.
	/// </summary>
	private IEnumerator FadeOutQuestionWindow(CanvasGroup cg)
	{
		if (cg == null) { yield break; }

		float fadeOutTime = 5;
		yield return new WaitForSecondsRealtime (fadeOutTime * 0.8f);
		if (cg == null) { yield break; }

		yield return cg.CRCrossFadeAlpha (0, fadeOutTime * 0.2f, ignoreTimeScale: true);
		if (cg == null) { yield break; }

		if (fadeOutBackButton != null)
		{
			fadeOutBackButton.interactable = true;
		}
		Destroy (cg.gameObject);
		yesNoQuestionWindow = null;

		if(inputModule != null)
			inputModule.ReselectInitialButton();
	}

	/// <summary>
	/// Waits the given number of real-time seconds by yielding once per frame, so a time scale of
	/// zero does not stop it.
	/// </summary>
	public static IEnumerator WaitForRealSecondsDontUse(float time)
	{
		float start = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < start + time)
		{
			yield return null;
		}
	}

    /// <summary>
    /// Read with a default of 100 and clamped to 100..300 when written; the fade speed therefore
    /// goes 100, 125, ... up to 300 as fades complete.
    /// </summary>
    private float FadeSpeed
    {
        get
        {
            return HaPlayerPrefs.GetFloat (PREF_SCENEFADERSPEED, 100);
        }
        set
        {
            if (value < 100f)
            {
                value = 100f;
            } else if (value > 300f)
            {
                value = 300f;
            }

            HaPlayerPrefs.SetFloat (PREF_SCENEFADERSPEED, value);
        }
    }

	/// <summary>
	/// Runs one fade in, scene load and fade out; back handling is blocked for 100 / FadeSpeed
	/// seconds, which is 1 second at the default speed and about 0.33 at 300.
	/// </summary>
	private IEnumerator FadeSceneInOut(string sceneToLoad, bool memorizeOrigin = true)
    {
		// deactivates crash-reload in Mirror-activity on mobile device only, not on rift
		if (sceneToLoadInProgress == sceneToLoad)
			yield break;
		// Requests for the same scene while this name is stored stop at the guard above, before
		// any state is changed.
		sceneToLoadInProgress = sceneToLoad;

		// hack for a switch to prevent concurrent handling several backward-clicks in a too short time
		allowNextReactionAtTime = Time.time + (100f/FadeSpeed);

		HideLoadingPanel();
		// Listed panels are made fully opaque through their Image colour, or through their
		// CanvasGroup if they have no Image.
		if (allPanels != null)
		{
			foreach (var panel in allPanels)
			{
				Image image = panel.GetComponent<Image>();
				if(image != null)
				{
					var tmp = image.color;
					tmp.a = 1;
					image.color = tmp;
				}
				else if(panel.GetComponent<CanvasGroup>() != null)
				{
					panel.GetComponent<CanvasGroup>().alpha = 1;
				}
			}
		}

		Debug.Log("FadeSceneInOut: all panels are intransparent now");

        fadePanel.SetActive(true);
        // The animator speed and each wait scale together: at 100 the animation plays at normal
        // speed with 0.5-second waits, and at 300 it plays three times as fast with waits of about
        // 0.17 seconds.
        fadeAnim.speed = FadeSpeed / 100;
        fadeAnim.Play("PanelFadeIn");

		Debug.Log("FadeSceneInOut: anim PanelFadeIn started");
		// The old scene stays visible until the fade-in has covered it.
		yield return new WaitForSeconds(50f/FadeSpeed);
		
		// The active scene is read before LoadScene, so the scene being left is the one recorded.
		if (memorizeOrigin)
		{
			string oldScene = SceneManager.GetActiveScene().name;
			MySceneStackPush (oldScene);
		}

		Debug.Log ("FadeSceneInOut: before SceneManager.LoadScene("+sceneToLoad+")");
        // The new scene replaces the current one on the next frame; this coroutine keeps running
        // because its object is kept across scene loads.
        SceneManager.LoadScene(sceneToLoad);  

        fadeAnim.Play("PanelFadeOut");

		Debug.Log("FadeSceneInOut: anim PanelFadeOut started");
		yield return new WaitForSeconds(50f/FadeSpeed);
        // Each completed fade makes the next one faster until the clamp at 300.
        FadeSpeed += 25;

        fadePanel.SetActive(false);

		Debug.Log("FadeSceneInOut: fadePanel.SetActive (false)");
		// The newly loaded scene's quit, back, message and help buttons are looked up and wired
		// here.
		AssignQuitAndBackButtonListener ();
    }

	private void AssignQuitAndBackButtonListener()
	{
        // FindObjectsOfTypeAll also returns inactive buttons, so buttons hidden at load time are
        // wired too; when several share a name, the last one found wins.
        Button[] allButtons = Resources.FindObjectsOfTypeAll<Button>();
		Button buttonAppQuit = null;
		Button buttonBack = null;
		Button buttonNext = null;
		Button buttonHelp = null;

		foreach (var b in allButtons)
		{
			if (b.name == "Application Quit Button")
				buttonAppQuit = b;
			else if (b.name == "Back Button")
				buttonBack = b;
			else if (b.name == "Message Panel Button")
				buttonNext = b;
			else if (b.name == "Help Button")
				buttonHelp = b;
		}

		// save a button object in the scene here
		if (buttonAppQuit != null && buttonAppQuit.onClick.GetPersistentEventCount () == 0)
        {
			// A listener is added in code only when none is set up in the Inspector, so
			// scene-defined behaviour takes precedence.
			buttonAppQuit.onClick.AddListener(OnApplicationQuitButtonClicked);
        }
        
		// save another button object in the scene here
		if (buttonBack != null && buttonBack.onClick.GetPersistentEventCount () == 0)
        {
            buttonBack.onClick.AddListener(() =>
            {
                LoadSceneBefore(buttonBack);
            });
        }

		// save another button object in the scene here
		if (buttonNext != null && buttonNext.onClick.GetPersistentEventCount () == 0)
        {
			buttonNext.onClick.AddListener(OnMessageButtonClicked);
        }

		// help button might not exist
		if (buttonHelp != null)
		{
			// Without a HelpButtonLink text the help button is hidden; the return is harmless
			// because this is the last step of the method.
			if (!TextParser.Instance.MarkerExists ("HelpButtonLink", null)) {
				buttonHelp.gameObject.SetActive(false);
				return;
			}
			if (buttonHelp.onClick.GetPersistentEventCount () == 0) {
				buttonHelp.onClick.AddListener(() =>
					{
						GlobalConst.OpenInNewTab(TextParser.Instance.GetValue ("HelpButtonLink", -1));
					}
				);
			} 
		}
	}
		
	public void OnApplicationQuitButtonClicked()
	{
		Application.Quit();
	}

	public void OnFullscreenPointerDown(BaseEventData data) {
	}

	// called in two scenes (LogOn and ComDevShowDevCombinVRDC)
	public void OnMessageButtonClicked()
	{
		// GameObject.Find only returns active objects, so an already hidden panel is left as it
		// is.
		GameObject go = GameObject.Find ("Message Panel");
		if (go != null) {
			go.SetActive (false);
		}
	}

	public void ShowLoadingPanel(float autoHideTime = 0f)
	{
		if(loadingPanel != null)
		{
			loadingPanel.SetActive (true);
            string key = "Loading Text";
            loadingText.text = TextParser.Instance.GetValue(TextParser.GLOBAL_SCENE_NAME, key);
            // no motivation for unlogged-in users or for logged-in users who have ShowMotivation==false
            if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && //needed for DontDestroyOnLoad objects
                (UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.ShowMotivation))
            {
                loadingText.text += "\n\n<size=30>" + TextParser.Instance.GetValueModuleGlobal("SayingOfTheDay") + "</size>";
            }

            // Any pending auto-hide from an earlier call is stopped first, so an old timer cannot
            // hide the panel that was just shown again; both calls use the coroutine name, which
            // is how a string-started coroutine is stopped.
            StopCoroutine("AutoHideLoadingPanel");
            this.StartCoroutine("AutoHideLoadingPanel", autoHideTime);
		}
	}
		
	/// <summary>
	/// The conditions are checked in order and the check stops at the first true one; if none is
	/// true at the start, including for an empty list, the panel is never shown.
	/// </summary>
	public IEnumerator ShowLoadingPanelWhileAnyIsTrue(List<Func<bool>> conditions)
	{
		bool trueFound = false;
		foreach (var c in conditions)
		{
			if ((trueFound = c.Invoke()))
				break;
		}

		if (!trueFound)
			yield break;

		ShowLoadingPanel(0);

		// The first check waits 0.04 seconds and later ones 0.01 seconds; the panel is hidden
		// after the first round in which no condition is true.
		float wait = 0.04f;
		while (trueFound)
		{
			yield return new WaitForSeconds(wait);
			wait = 0.01f;
			trueFound = false;
			foreach (var c in conditions)
			{
				if ((trueFound = c.Invoke()))
					break;
			}
		}

		HideLoadingPanel();
	}

	private IEnumerator AutoHideLoadingPanel(float autoHideTime = 0f)
	{
		// A time of zero or less, as used by ShowLoadingPanelWhileAnyIsTrue, leaves the panel up
		// until HideLoadingPanel is called.
		if (autoHideTime <= 0f) { yield break; }
		yield return new WaitForSeconds(autoHideTime);
		HideLoadingPanel();
	}

    public void HideLoadingPanel()
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }
}

/// <summary>
/// Holds the session result overviews that started on a single calendar day.
/// </summary>
public class Calendar_Result
{
	public DateTime resultDay;
	public List<Session_Result_Overview> resultList;

	public Calendar_Result(DateTime aDay)
	{
		// Only the date part is kept, so later comparisons with StartDT.Date match any time of
		// that day.
		resultDay = aDay.Date;
		resultList = new List<Session_Result_Overview>();
	}

	public int AddResult(Session_Result_Overview aResult)
	{
		if (aResult.StartDT.Date == resultDay)
		{
			resultList.Add(aResult);
		}
		// Returns the result's list index, or -1 when it started on another day and was not added;
		// a result already in the list reports its first index.
		return resultList.IndexOf(aResult);
	}

	/// <summary>
	/// Builds a new list holding the day's results for one training module, in the order they were
	/// added; the stored list is not changed.
	/// </summary>
	public List<Session_Result_Overview> GetSubset(GlobalConst.HA_TrainModule module)
	{
		List<Session_Result_Overview> subset = new List<Session_Result_Overview>();
		foreach (Session_Result_Overview res in resultList)
		{
			if (res.TrainModule == module)
			{
				subset.Add(res);
			}
		}
		return subset;
	}
}
