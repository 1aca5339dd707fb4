/*
 * Holds the Inspector-assigned UI references of a person-editing screen: photo and crop images,
 * crop apertures and lines, capture and finish buttons, a webcam panel, name, birth-date and
 * picture-age input fields, and gender and skin-color toggle groups. Its public methods take
 * either no argument or one string, the shapes Unity UI can bind to Button click and InputField
 * end-edit events. Their bodies are empty, so invoking them changes no state.
 */
using UnityEngine;
using UnityEngine.UI;

public class FAMYEditPersonSceneScript : MonoBehaviour
{
    /// <summary>
    /// Each field is private to code yet serialized, so it is filled by dragging objects onto it in
    /// the Inspector rather than being assigned here.
    /// </summary>
    [SerializeField]
    private RectTransform screenLeftPanel;
    [SerializeField]
    private RectTransform leftImagePanel;
    [SerializeField]
    private RectTransform rightButtonsPanel;
    [SerializeField]
    private RectTransform cutImageCenterPanel;
    [SerializeField]
    private Image photoImage;
    [SerializeField]
    private Image cutImage;
    [SerializeField]
    private Image cutPreviewImage;
    [SerializeField]
    private GameObject takePictureButton;
    [SerializeField]
    private GameObject silhouetteImage;
    [SerializeField]
    private GameObject cutImagePanel;
    [SerializeField]
    private GameObject cutPreviewButton;
    [SerializeField]
    private GameObject cutDoButton;
    [SerializeField]
    private GameObject finishedButton;
    [SerializeField]
    private GameObject webCamPanel;
    [SerializeField]
    private Text debugText;
    /// <summary>
    /// Arrays are sized in the Inspector, and an unset serialized array deserializes as empty
    /// rather than null.
    /// </summary>
    [SerializeField]
    private RectTransform[] cutApertures;
    [SerializeField]
    private Sprite eyeSprite;
    [SerializeField]
    private Sprite eyeCrossedSprite;
    [SerializeField]
    private Toggle internalUseToggle;
    [SerializeField]
    private Toggle toggleGuess;
    [SerializeField]
    private Toggle[] genderToggles;
    [SerializeField]
    private Toggle[] skinColorToggles;
    [SerializeField]
    private InputField personNameIF;
    [SerializeField]
    private InputField dayIF;
    [SerializeField]
    private InputField monthIF;
    [SerializeField]
    private InputField yearIF;
    [SerializeField]
    private InputField pictureAgeIF;
    [SerializeField]
    private Text headlineText;
    [SerializeField]
    private Image rotatePictureButtonImage;
    [SerializeField]
    private Sprite waitCursor;
    [SerializeField]
    private RectTransform[] cutLines;

    public void OnRotatePictureButtonClicked()
    {
    }

    public void OnTakePictureButtonClicked()
    {
    }

    public void OnLoadPictureButtonClicked()
    {
    }

    public void OnCutPictureButtonClicked()
    {
    }

    public void OnCutUndoButtonClicked()
    {
    }

    public void OnCutDoButtonClicked()
    {
    }

    public void OnCutPreviewButtonClicked()
    {
    }

    /// <summary>
    /// The string argument receives the edited text when this is bound as a dynamic string handler
    /// of an InputField end-edit event.
    /// </summary>
    public void OnDOBEndEdit(string value)
    {
    }

    public void OnPersonNameInputFieldEndEdit(string value)
    {
    }

    public void OnFinishedButtonClicked()
    {
    }
}
