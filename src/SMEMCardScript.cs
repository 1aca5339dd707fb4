/*
 * Shows one memory card that flips between a back sprite and a front side, which is either a
 * sprite or a text, and fades it in and out. Other code sets the public flags turnToFront,
 * turnToBack, fadeIn and fadeOut, and Update advances each one a little per frame until it
 * finishes and clears its own flag. The turn rotates the card to edge-on, swaps the content there,
 * then rotates it back. Awake looks up the child components, so it must run before any Set… call
 * that passes showInitial as true. Showing the front can also queue text for speech through
 * TextParser.
 */
using UnityEngine;
using UnityEngine.UI;

public class SMEMCardScript : MonoBehaviour {
  Image puzzleImage;
  Text descriptionText;
  RectTransform puzzleButtonRT;
  CanvasGroup puzzleButtonCG;

  Sprite backSideSprite;
  string frontSideText = string.Empty;
  Sprite frontSideSprite;
  string textToSpeak;

  public void SetBackSideSprite(Sprite aSprite, bool showInitial) {
    backSideSprite = aSprite;
    if (showInitial) ShowBackSide();
  }

  public string GetTextToSpeak() {
    return textToSpeak;
  }

  void ShowBackSide() {
    puzzleImage.sprite = backSideSprite;
    descriptionText.gameObject.SetActive(false);
  }

  /// <summary>
  /// Setting a sprite clears the front text, so the description text stays hidden. A null
  /// aTextToSpeak means nothing is spoken when the front is shown.
  /// </summary>
  public void SetFrontSideSprite(Sprite aSprite, bool showInitial, string aTextToSpeak = null) {
    frontSideSprite = aSprite;
    frontSideText = string.Empty;
    textToSpeak = aTextToSpeak;
    if (showInitial) ShowFrontSide();
  }

  public Sprite GetFrontSideSprite() {
    return frontSideSprite;
  }

  /// <summary>
  /// Sprite and text are exclusive on the front side. The text also becomes the speech text.
  /// </summary>
  public void SetFrontSideText(string aText, bool showInitial) {
    textToSpeak = frontSideText = aText;
    frontSideSprite = null;
    if (showInitial) ShowFrontSide();
  }

  void ShowFrontSide() {
    puzzleImage.sprite = frontSideSprite;
    descriptionText.text = frontSideText;
    // The description is visible only when there is no sprite and the text is non-empty.
    descriptionText.gameObject.SetActive(puzzleImage.sprite == null && frontSideText != string.Empty);
    if (!string.IsNullOrEmpty(textToSpeak)) {
      // Speech is queued when it is switched on globally. A front sprite named "Speaker_Button"
      // queues it regardless of that setting.
      if (SMEMDataSaver.instance.SpeechIsOn || (frontSideSprite != null && frontSideSprite.name == "Speaker_Button"))
        TextParser.Instance.AddTextToSpeakList(textToSpeak);
    }

  }

  public bool turnToFront = false;
  public bool turnToBack = false;
  const float turnDuration = 0.8f;
  /// <summary>
  /// Awake overwrites this with the saved duration, so the constant is only the initial value.
  /// </summary>
  float _turnDuration = turnDuration;

  public bool fadeIn = false;
  public bool fadeOut = false;
  const float fadeDuration = 1.0f;
  float _fadeDuration = fadeDuration;

  public bool allreadySeen = false;

  void Awake() {
    puzzleButtonRT = GetComponent<RectTransform>();
    puzzleImage = transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
    descriptionText = transform.Find("Description Text").gameObject.GetComponent<Text>();
    // The CanvasGroup is added at runtime with alpha 0, so the card stays invisible until fadeIn
    // runs.
    puzzleButtonCG = gameObject.AddComponent<CanvasGroup>(); puzzleButtonCG.alpha = 0;
    _turnDuration = _fadeDuration = SMEMDataSaver.instance.TurnFadeDuration;
  }

  bool firstHalf = false;
  bool secondHalf = false;

  void Update() {
    if (turnToFront || turnToBack) {
      if (!firstHalf && !secondHalf) {
        firstHalf = true;   // first call, start first half rotation
      }

      // The whole turn covers 180 degrees: 90 out and 90 back. For example, with 0.8 s at 60 fps
      // this is 225 degrees per second, about 3.75 degrees per frame.
      float delta = Time.deltaTime * 180 / _turnDuration;
      Vector3 euler = puzzleButtonRT.eulerAngles;
      if (firstHalf) {
        euler.y += delta;
        // At 90 degrees the card is edge-on, so swapping the content here hides the change. The
        // angle is clamped so the second half starts exactly there.
        if (euler.y > 90) {
          euler.y = 90;
          firstHalf = false;
          secondHalf = true;
          if (turnToFront)
            ShowFrontSide();
          else
            ShowBackSide();
        }
      } else {
        // The second half turns back to 0 rather than on to 180, so the new side ends up facing
        // the viewer without being mirrored.
        euler.y -= delta;
        if (euler.y < 0) {
          euler.y = 0;
          secondHalf = false;
          // Both flags are cleared together. If both were set, turnToFront decided which side was
          // shown at the midpoint.
          turnToFront = turnToBack = false;
        }
      }
      puzzleButtonRT.eulerAngles = euler;
    }
    if (fadeIn || fadeOut) {
      // Alpha moves across its full 0–1 range in _fadeDuration seconds. If both fade flags are
      // set, fadeIn wins.
      float delta = Time.deltaTime / _fadeDuration;
      float alpha = puzzleButtonCG.alpha;
      if (fadeIn) {
        alpha += delta;
        if (alpha > 1.0f) {
          alpha = 1.0f;
          fadeIn = false;
        }
      } else {
        alpha -= delta;
        if (alpha < 0) {
          alpha = 0;
          fadeOut = false;
        }
      }
      puzzleButtonCG.alpha = alpha;
    }
  }
}
