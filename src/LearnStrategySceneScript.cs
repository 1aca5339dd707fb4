/*
 * Drives a paged tutorial scene in which at most one entry of pages is active, selected by
 * currentPage, with previous and next buttons, a progress strip of per-page buttons, and speech of
 * the visible page. Each navigation path (next, previous, module choice, progress button) first
 * calls WriteAnalytics to report time on the old page. It then sets currentPage and calls
 * ShowCurrentPage, which toggles page objects and runs page-specific setup. Pages split into two
 * parts, 2-12 and 13-32, each with its own progress buttons. Quiz pages 9, 11, 23, 29 and 31 hide
 * the next button until their answers are chosen in order, and tryout images open a magnified
 * overlay on click.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HAExtensionMethods;

public class LearnStrategySceneScript : MonoBehaviour {
  public GameObject prevPageButton;
  public GameObject nextPageButton;
  public GameObject progressPanel;
  public GameObject pageSpeechInfo;
  public GameObject contentPanel;
  public GameObject magnifyedImageBtn;
  public Image tvButtonImage;
  public GameObject[] pages;
  public Animator[] page05HandAnimators;
  public GameObject[] page09AnswerButtons;
  public GameObject[] page11AnswerButtons;
  public GameObject[] page23AnswerButtons;
  public GameObject[] page29AnswerImages;
  public GameObject[] page31AnswerImages;
  public GameObject[] pageImagePanel;
  public Image magnifyedImage;
  public Button endButton;

  private int currentPage;
  /// <summary>
  /// Page ranges of the two tutorial parts as {first, last}: part 0 covers pages 2-12 and part 1
  /// pages 13-32; used by the progress buttons, the module choice and back navigation.
  /// </summary>
  private int [,] pageNums = new int [2,2] { { 2, 12 }, { 13, 32 } };
  private DateTime pageOpenTime;
  private RectTransform progressPanelRT;
  private GridLayoutGroup progressPanelGLG;
  /// <summary>
  /// Animation state names indexed by TextParser.Instance.SceneLocaleIdx; an index outside this
  /// array skips the page 5 animation.
  /// </summary>
  private string [] handWritingAnimation = new string[2] { "Writing Hand EN", "Writing Hand DE" };
  /// <summary>
  /// One flag per answer button of the current quiz page, recreated by UncheckAllPageAnswerButtons
  /// each time that page is shown or answered wrongly.
  /// </summary>
  private bool [] answerButtonsChecked;
  /// <summary>
  /// Last measured progress panel size; Update recomputes cell sizes only when the measured size
  /// differs, so setting this to zero forces a recompute.
  /// </summary>
  private Vector2 progressPanelSize = Vector2.zero;
  /// <summary>
  /// Indexed by absolute page number and sized to pages.Length; only the current part's slots hold
  /// buttons, and the rest stay null.
  /// </summary>
  private Button[] pageButtons;


  void Awake()
  {
	progressPanelRT = progressPanel.GetComponent<RectTransform>();
	progressPanelGLG = progressPanel.GetComponent<GridLayoutGroup>();
  }

  void Start()
  {
    AddOnClickToAllImages();
	TextParser.Instance.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

    if (pageImagePanel != null) {
      foreach (GameObject g in pageImagePanel) {
        Resize5ImagePanel(g);
      }
    }

    // The page is set one below its target because OnNextPageClicked increments it. With speech
    // available the scene opens on page 0; without it, on -1, where no page is active and only the
    // speech info panel shows.
    if (TextParser.Instance.IsTTSAvailable) {
      currentPage = -1;
    } else {
      currentPage = -2;
    }
    pageOpenTime = DateTime.Now;
    OnNextPageClicked();
  }

  #region public methods
  public void OnEndButtonClicked() {
    WriteAnalytics(true);
    SceneFader.instance.LoadSceneBefore(endButton,true);
  }

  public void OnNextPageClicked() {
    WriteAnalytics();
    currentPage++;
    ShowCurrentPage();
  }
  public void OnPrevPageClicked() {
    WriteAnalytics();
    // Back navigation skips pages reached only by a choice: from quiz pages 9 and 11 back to 2,
    // from 12 and 32 to page 1 (where next is hidden), from 23 to 13, and from 29 and 31 to 25.
    switch (currentPage) {
      case 9:
      case 11:
        currentPage = pageNums[0, 0];
        break;
      case 12:
      case 32:
        currentPage = pageNums[0, 0] - 1;
        break;
      case 23:
        currentPage = pageNums[1, 0];
        break;
      case 29:
      case 31:
        currentPage = 25;
        break;
      default:
        currentPage--;
        break;
    }
    ShowCurrentPage();
  }
  #endregion public methods

  #region private methods
  private void ShowCurrentPage() {

    // Moving past the last page ends the scene instead of showing a page.
    if (currentPage >= pages.Length)    {
      OnEndButtonClicked();
      return;
    }
    // Values below -1 are raised to -1, the speech info state with no page active.
    currentPage = Mathf.Clamp(currentPage, -1, pages.Length - 1);

    prevPageButton.SetActive(currentPage > 0);
    nextPageButton.SetActive(currentPage < pages.Length - 1);
    nextPageButton.GetComponentInChildren<Text>().text = TextParser.Instance.GetValue("NextPage Button Text", -1);
    for (int i = 0, cnt = pages.Length; i < cnt; i++) {
      pages[i].SetActive(i == currentPage);      
    }
    pageSpeechInfo.SetActive(currentPage == -1);

    if (currentPage >= 0) {
      TextParser.Instance.ClearSpeakList();
      TextParser.Instance.SpeakTextOfAllChilds(pages[currentPage]);
    }

    // The progress strip shows only from page 2 on, where the part buttons are built.
    progressPanel.SetActive(currentPage > 1);

    switch (currentPage) {
      // Page 1 offers no next button; leaving it goes through OnModuleChoiceButtonClicked or the
      // back button.
      case 1:
        nextPageButton.SetActive(false);
        break;
      case 2:
        BuildPageButtonsPanel(0);       
        break;
      // Restarts the hand animation each time page 5 is opened; the coroutine ends by itself once
      // page 5 is no longer active.
      case 5:
        StopCoroutine(AnimateHandsOnPage05());
        StartCoroutine(AnimateHandsOnPage05());
        break;
      // Quiz pages start with all answers unmarked and keep next hidden until
      // OnPageAnswerButtonClicked accepts the last answer.
      case 9:
      case 11:
      case 23:
      case 29:
      case 31:
        UncheckAllPageAnswerButtons();
        FillPageAnswerButtons();
        nextPageButton.SetActive(false);
        break;
      case 13:
        BuildPageButtonsPanel(1);
        break;
      // Page 32 relabels the next button with the end text; ShowCurrentPage ends the scene once
      // currentPage passes the last page.
      case 32:
        nextPageButton.SetActive(true);
		nextPageButton.GetComponentInChildren<Text>().text = TextParser.Instance.GetValue("Page 32 Ende", -1);
        break;
    }
    // Enables the progress button of the page just shown, so visited pages of the current part
    // become clickable.
    MakePageBtnActive();
  }


  public void OnModuleChoiceButtonClicked() {
    WriteAnalytics();
    // The clicked object's name picks the part: Steps Button opens part 0 at page 2, and any other
    // button opens part 1 at page 13.
    if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name=="Steps Button")
      currentPage = pageNums[0, 0];
    else
      currentPage = pageNums[1, 0];
    // Decremented because OnNextPageClicked increments again. Its second analytics call usually
    // finds under half a second on the page, which rounds to 0 and sends nothing.
    currentPage--;
    OnNextPageClicked();
  }

  private IEnumerator AnimateHandsOnPage05() {
    // Exits at once if there are no animators or no animation name for the current locale.
    if (page05HandAnimators == null || page05HandAnimators.Length == 0 || !handWritingAnimation.IsInBounds(TextParser.Instance.SceneLocaleIdx))
      yield break;
    // Hands appear only after 30 seconds on the page, then animate one after another with a 1
    // second pause, looping while page 5 stays active.
    yield return new WaitForSeconds(30);
    while (pages[5].activeInHierarchy) {
      foreach (Animator anim in page05HandAnimators) {
        anim.gameObject.SetActive(true);        
        anim.Play(handWritingAnimation[TextParser.Instance.SceneLocaleIdx]);
        // wait for the animation to end        
        while (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) {
          yield return new WaitForSeconds(0.1f);
        }
        anim.gameObject.SetActive(false);
        yield return new WaitForSeconds(1);        
        // Checked after every hand, not only at the loop head, so leaving the page stops the
        // sequence after the current hand instead of finishing the round.
        if (!pages[5].activeInHierarchy) {
          yield break;
        }
      }
    }
  }


  /// <summary>
  /// Reallocating sizes the array to the current quiz page's buttons; any page other than 9, 11, 23
  /// or 29 falls to the page 31 set.
  /// </summary>
  private void UncheckAllPageAnswerButtons() {
    if (currentPage == 9) {
      answerButtonsChecked = new bool[page09AnswerButtons.Length];
    } else if (currentPage == 11) {
      answerButtonsChecked = new bool[page11AnswerButtons.Length];
    } else if (currentPage == 23) {
      answerButtonsChecked = new bool[page23AnswerButtons.Length];
    } else if (currentPage == 29) {
      answerButtonsChecked = new bool[page29AnswerImages.Length];
    } else {
      answerButtonsChecked = new bool[page31AnswerImages.Length];
    }
    for (var i = 0; i < answerButtonsChecked.Length; i++) {
      answerButtonsChecked[i] = false;
    }
  }

  /// <summary>
  /// Shows each button's mark child (Page Button Mark or BGImage) exactly when its flag is set;
  /// answerButtonsChecked must already be sized for this page, which UncheckAllPageAnswerButtons
  /// ensures.
  /// </summary>
  private void FillPageAnswerButtons() {
    GameObject[] pageAnswerButton;
    if (currentPage == 9) {
      pageAnswerButton = page09AnswerButtons;
    } else if (currentPage == 11) {
      pageAnswerButton = page11AnswerButtons;
    } else if (currentPage == 23) {
      pageAnswerButton = page23AnswerButtons;
    } else if (currentPage == 29) {
      pageAnswerButton = page29AnswerImages;
    } else {
      pageAnswerButton = page31AnswerImages;
    }

    for (var i = 0; i < pageAnswerButton.Length; i++) {
      foreach (Transform child in pageAnswerButton[i].transform) {
        if (child.gameObject.name == "Page Button Mark" || child.gameObject.name == "BGImage") {
          child.gameObject.SetActive(answerButtonsChecked[i]);
        }
      }
    }
  }

  public void OnPageAnswerButtonClicked() {
    var selectedButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
    GameObject[] pageAnswerButtons;
    if (currentPage == 9) {
      pageAnswerButtons = page09AnswerButtons;
    } else if (currentPage == 11) {
      pageAnswerButtons = page11AnswerButtons;
    } else if (currentPage == 23) {
      pageAnswerButtons = page23AnswerButtons;
    } else if (currentPage == 29) {
      pageAnswerButtons = page29AnswerImages;
    } else {
      pageAnswerButtons = page31AnswerImages;
    }

    // Pages 29 and 31 are ordering tasks: the expected answer is the BGImage sprite of the first
    // unmarked slot, and the clicked image must carry the same sprite name.
    if (currentPage == 29 || currentPage == 31) {
      var selectedSpriteName = selectedButton.GetComponent<Image>().sprite.name;
      var correctSpriteName = string.Empty;
      int correctImageIndex = -1;
      for (var i = 0; i < pageAnswerButtons.Length; i++) {
        if (!answerButtonsChecked[i]) {
          correctSpriteName = pageAnswerButtons[i].transform.Find("BGImage").GetComponent<Image>().sprite.name;
          correctImageIndex = i;
          break;
        }
      }
      // A match marks that slot, and filling slot 4, the fifth, shows next; a mismatch clears
      // every slot, so the sequence restarts from slot 0.
      if (selectedSpriteName == correctSpriteName) {
        answerButtonsChecked[correctImageIndex] = true;
        if (correctImageIndex == 4)
          nextPageButton.SetActive(true);
      } else {
        UncheckAllPageAnswerButtons();
      }
      UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    } else {
      // Other quiz pages require clicks in button order: button i is accepted only if i is 0 or
      // button i-1 is already marked. On page 11, clicking 0, 1, 2 shows next; clicking 0 then 2
      // clears all marks.
      for (var i = 0; i < pageAnswerButtons.Length; i++) {
        if (pageAnswerButtons[i] == selectedButton) {
          if (i == 0 || answerButtonsChecked[i - 1]) {
            answerButtonsChecked[i] = true;
            // Last index per page: 4 on page 9, 2 on page 11 and 6 on page 23.
            if ((currentPage == 9 && i == 4) || (currentPage == 11 && i == 2) || (currentPage == 23 && i == 6)) {
              nextPageButton.SetActive(true);
            }
          } else {
            UncheckAllPageAnswerButtons();
          }
        }
      }
    }
    // Redraws the marks after both paths so the view matches answerButtonsChecked.
    FillPageAnswerButtons();
  }

  void Update()
  {
	// Plus or keypad plus repeats the current page's speech.
	if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
	{
		TextParser.Instance.ClearSpeakList();
	    if (currentPage >= 0)
	      TextParser.Instance.SpeakTextOfAllChilds(pages[currentPage]);
	}

	// Recomputes square cells whenever the panel size changes: width split over the buttons minus
	// spacing, capped at the height. For example, width 1100, 11 buttons and spacing 10 give 90,
	// and a height of 60 caps it to 60.
	Vector2 rtSize = progressPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
	if (progressPanelSize != rtSize)
	{
		progressPanelSize = rtSize;
		Debug.Log(string.Format("progressPanel new width: {0}; childCount: {1}", progressPanelSize.x, progressPanelRT.childCount));
		float cellSize = progressPanelSize.x / progressPanelRT.childCount - progressPanelGLG.spacing.x;
		cellSize = Mathf.Min(cellSize, progressPanelSize.y);
		progressPanelGLG.cellSize = new Vector2(cellSize, cellSize);
	}
  }

  private void BuildPageButtonsPanel(int partIdx) {
    // Destroy takes effect only after the current frame's update, so DetachChildren is needed for
    // childCount in Update to count just the new buttons.
    foreach (RectTransform child in progressPanel.transform) {
      Destroy(child.gameObject);
    }
    progressPanel.transform.DetachChildren();

    pageButtons = new Button[pages.Length];
    for (int i = pageNums[partIdx,0]; i <= pageNums[partIdx,1]; i++) {            
      GameObject btnGO = new GameObject("Page Button " + i);
      btnGO.AddComponent<RectTransform>().SetParent(progressPanel.transform, false);
      Image btnImg = btnGO.AddComponent<Image>();
      btnImg.sprite = progressPanel.GetComponent<Image>().sprite;
      btnImg.color = new Color(1, 1, 1, 1);
      Button btn = btnGO.AddComponent<Button>();
      pageButtons[i] = btn;

      // Buttons start disabled; MakePageBtnActive enables each one when its page is shown.
      btn.interactable = false;
      ColorBlock cb = btn.colors;
      cb.normalColor = ColorCalc.SetAlpha(HABranding.mainColor, 160/255f);
	  cb.highlightedColor = HABranding.mainColor;
      cb.disabledColor = new Color(1, 1, 1, 160/255f);
      btn.colors = cb;
      // Copied into a local so each listener keeps its own page; the for variable is shared by all
      // iterations and would end one past the last page.
      int pageNo = i;
      btn.onClick.AddListener(delegate { OnPageBtnClicked(pageNo); });
    }
    Debug.Log("progressPanel Update forced");
    // Zeroing the cached size makes the next Update recompute cell sizes for the new button count.
    progressPanelSize = Vector2.zero;
  }

  private void OnPageBtnClicked(int pageNo) {
    WriteAnalytics();
    // Set one below the target because OnNextPageClicked increments before showing.
    currentPage = pageNo - 1;
    OnNextPageClicked();
  }

  private void MakePageBtnActive() {
	if (this.pageButtons == null)
		return;

    // Pages outside the current part have null slots and are skipped.
    Button btn = this.pageButtons[this.currentPage];
    if (btn == null)
      return;

    btn.interactable = true;
  }

  /// <summary>
  /// The pointer handlers tint the TV button: gold on hover, white on exit and light gray while
  /// pressed.
  /// </summary>
  public void OnTVButtonPointerEnter(UnityEngine.EventSystems.BaseEventData data) {
    tvButtonImage.color = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
  }

  public void OnTVButtonPointerExit(UnityEngine.EventSystems.BaseEventData data) {
    tvButtonImage.color = Color.white;
  }

  public void OnTVButtonPointerDown(UnityEngine.EventSystems.BaseEventData data) {
    tvButtonImage.color = new Color(200 / 255f, 200 / 255f, 200 / 255f, 1);
  }

  /// <summary>
  /// Sizes square grid cells so five fit per row. With 5 or 10 images (the count includes the
  /// panel's own Image if it has one), cell = (width - 4 spacing) / 5, for example (540 - 40) / 5 =
  /// 100; otherwise the cell is 100.
  /// </summary>
  private void Resize5ImagePanel(GameObject panel) {
    if (panel == null)
      return;
    Image[] images = panel.GetComponentsInChildren<Image>();
    RectTransform rt = panel.GetComponent<RectTransform>();
    if (rt == null)
      return;
    GridLayoutGroup gl = panel.GetComponent<GridLayoutGroup>();
    if (gl == null)
      return;
    float cellSize = 100;
    if (images.Length == 5 || images.Length == 10) {
      cellSize = (rt.rect.width - 4 * gl.spacing.x) / 5;
    }
    gl.cellSize = new Vector2(cellSize, cellSize);
  }

  void AddOnClickToAllImages() {
    // Inactive children are included so images on hidden pages get the handler too; only sprites
    // whose name contains tryout_images_ and that are not already on a Button are made clickable.
    Image[] allChildImages = contentPanel.GetComponentsInChildren<Image>(true);
    foreach (Image img in allChildImages) {
	  if (img.sprite != null && img.sprite.name.IndexOf("tryout_images_") > -1 && img.gameObject.GetComponent<Button>() == null) {
        EventTrigger trigger = img.gameObject.AddComponent<EventTrigger>();
        trigger.triggers.Clear();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        // The sprite is captured in a per-iteration local so each trigger passes its own image.
        Sprite localSprite = img.sprite;
        entry.callback.AddListener((eventData) => { OnImagePointerClick(localSprite); });
        trigger.triggers.Add(entry);
      }
    }
  }

  public void OnImagePointerClick(Sprite sprite) {
    // While the overlay is open, any image click closes it instead of opening another.
    if (magnifyedImageBtn.activeInHierarchy) {
      OnMagnifyedImageButtonClicked();
      return;
    }
    if (sprite == null) {
      return;
    }
    magnifyedImage.sprite = sprite;
    magnifyedImageBtn.SetActive(true);
    magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(1, 0.5f, true, this, 0);
  }

  public void OnMagnifyedImageButtonClicked() {
    magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0, 0.5f, true, this, -1);
    new WaitForSeconds(0.5f);
    magnifyedImageBtn.SetActive(false);
  }

  private void WriteAnalytics(bool exitPage = false) {
    // Seconds on the current page, rounded. Under 0.5 s gives 0, which sends nothing and keeps
    // pageOpenTime, so that time counts toward the next page.
    int timeOnPage = Mathf.RoundToInt((float)DateTime.Now.Subtract(this.pageOpenTime).TotalSeconds);
    if (timeOnPage > 0) {
      if (GlobalConst.IsInternetAvailable) {
        // Age is the difference of years only, for example 47; age_div10 uses integer division,
        // giving 4.
        int age = DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
        UnityEngine.Analytics.Analytics.CustomEvent("LERNpageView",
                                                    new System.Collections.Generic.Dictionary<string, object>
                                                    {
                                                          {"language", UserDataSaver.instance.choosenUser.patient.speech},
                                                          {"gender", UserDataSaver.instance.choosenUser.patient.gender.ToString()},
                                                          {"therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString()},
                                                          {"age", age},
                                                          {"age_div10", age/10},
                                                          {"page", this.currentPage},
                                                          {"timeOnPage", timeOnPage},
                                                          {"exitPage", exitPage},
                                                    });
      }
      // The clock restarts after every counted visit, also when no internet is available and no
      // event is sent.
      this.pageOpenTime = DateTime.Now;
    }
  }
  #endregion private methods
}
