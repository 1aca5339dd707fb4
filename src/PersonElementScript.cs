/*
 * Drives one person entry in a list of sibling entries. It shows a headline, a name and a picture,
 * moves itself among its parent's children with up and down buttons, and deletes itself after a
 * yes/no confirmation panel. Owners plug in behavior through the SetAction methods: the edit,
 * backward and forward actions become button listeners directly, while the delete and reorder
 * actions are stored and invoked by this script after it acts. Start wires the internal buttons,
 * and Update recomputes the list size every frame so the up and down buttons appear only where a
 * move is possible.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PersonElementScript : MonoBehaviour
{
    [SerializeField]
    private Text personHeadlineText;
    [SerializeField]
    private Text personNameText;
    [SerializeField]
    private Text deletePanelText;
    [SerializeField]
    private Image personImage;
    [SerializeField]
    private Button backwardButton;
    [SerializeField]
    private Button upwardButton;
    [SerializeField]
    private Button downwardButton;
    [SerializeField]
    private Button editPersonButton;
    [SerializeField]
    private Button forwardButton;
    [SerializeField]
    private Button deleteButton;
    [SerializeField]
    private Button deleteYesButton;
    [SerializeField]
    private Button deleteNoButton;
    [SerializeField]
    private GameObject deletePanel;

    /// <summary>
    /// Kept rather than added to the delete button, because that button only opens the confirmation
    /// panel; the action runs on Yes.
    /// </summary>
    private UnityAction deleteButtonAction;
    private UnityAction siblingOrderChangedAction;
    /// <summary>
    /// Number of active PersonElementScript components under the parent, refreshed in Update;
    /// OnDownwardButtonClicked uses it as the upper bound for a move.
    /// </summary>
    private int localPersonCount;
    private string personID = string.Empty;

    private void Start()
    {
        deletePanelText.text = TextParser.Instance.GetValue("FAMYEditRelationsScene", "Delete Panel Text", -1);

        // RemoveAllListeners clears only listeners added from code, so onClick entries set in the
        // Inspector would still fire alongside these.
        upwardButton.onClick.RemoveAllListeners();
        upwardButton.onClick.AddListener(OnUpwardButtonClicked);
        downwardButton.onClick.RemoveAllListeners();
        downwardButton.onClick.AddListener(OnDownwardButtonClicked);
        deleteButton.onClick.RemoveAllListeners();
        deleteButton.onClick.AddListener(OnDeleteButtonClicked);
        deleteYesButton.onClick.RemoveAllListeners();
        deleteYesButton.onClick.AddListener(OnDeleteYesButtonClicked);
        deleteNoButton.onClick.RemoveAllListeners();
        deleteNoButton.onClick.AddListener(OnDeleteNoButtonClicked);
    }

    public void BackwardButtonSetActive(bool activate)
    {
        backwardButton.gameObject.SetActive(activate);
    }

    private void UpwardButtonSetActive(bool activate)
    {
        upwardButton.gameObject.SetActive(activate);
    }

    private void DownwardButtonSetActive(bool activate)
    {
        downwardButton.gameObject.SetActive(activate);
    }

    public void EditPersonButtonSetActive(bool activate)
    {
        editPersonButton.gameObject.SetActive(activate);
    }

    public void DeletePersonButtonSetActive(bool activate)
    {
        deleteButton.gameObject.SetActive(activate);
    }

    /// <summary>
    /// Replaces any code-added listener, so calling a SetAction method twice leaves only the latest
    /// action.
    /// </summary>
    public void EditPersonButtonSetAction(UnityAction action)
    {
        editPersonButton.onClick.RemoveAllListeners();
        editPersonButton.onClick.AddListener(action);
    }

    public void BackwardButtonSetAction(UnityAction action)
    {
        backwardButton.onClick.RemoveAllListeners();
        backwardButton.onClick.AddListener(action);
    }

    public void ForwardButtonSetAction(UnityAction action)
    {
        forwardButton.onClick.RemoveAllListeners();
        forwardButton.onClick.AddListener(action);
    }

    public void DeletePersonButtonSetAction(UnityAction action)
    {
        deleteButtonAction = action;
    }

    public void OnSiblingOrderChangedSetAction(UnityAction action)
    {
        siblingOrderChangedAction = action;
    }

    public void ForwardButtonSetActive(bool activate)
    {
        forwardButton.gameObject.SetActive(activate);
    }

    public string PersonHeadlineText
    {
        get { return personHeadlineText.text; }
        set { personHeadlineText.text = value; }
    }

    public string PersonNameText
    {
        get { return personNameText.text; }
        set { personNameText.text = value; }
    }

    public Sprite PersonImageSprite
    {
        get { return personImage.sprite; }
        set { personImage.sprite = value; }
    }

    public string PersonID
    {
        get { return personID; }
    }

    /// <summary>
    /// Moves this entry one place earlier among all of its parent's children; for example index 2
    /// becomes 1 and the reorder action fires, while at index 0 nothing moves and no action is
    /// called.
    /// </summary>
    private void OnUpwardButtonClicked()
    {
        int siblingIndex = transform.GetSiblingIndex();
        if (siblingIndex > 0)
        {
            transform.SetSiblingIndex(siblingIndex - 1);
            if (siblingOrderChangedAction != null)
            {
                siblingOrderChangedAction();
            }
        }
    }

    /// <summary>
    /// Bounded by localPersonCount rather than by the parent's child count: with 3 entries, index 1
    /// moves to 2 and index 2 stays put. Other, non-entry children under the parent would make the
    /// two counts differ.
    /// </summary>
    private void OnDownwardButtonClicked()
    {
        int siblingIndex = transform.GetSiblingIndex();
        if (siblingIndex < localPersonCount - 1)
        {
            transform.SetSiblingIndex(siblingIndex + 1);
            if (siblingOrderChangedAction != null)
            {
                siblingOrderChangedAction();
            }
        }
    }

    private void OnDeleteButtonClicked()
    {
        deletePanel.SetActive(true);
    }

    /// <summary>
    /// The delete action runs before Destroy, and Destroy takes effect only at the end of the
    /// frame, so the callback still finds this object in the hierarchy.
    /// </summary>
    private void OnDeleteYesButtonClicked()
    {
        if (deleteButtonAction != null)
        {
            deleteButtonAction();
        }
        Destroy(gameObject);
    }

    private void OnDeleteNoButtonClicked()
    {
        deletePanel.SetActive(false);
    }

    private void Update()
    {
        // GetComponentsInChildren searches the parent and all of its descendants and skips
        // inactive objects, so nested or hidden entries change the count.
        PersonElementScript[] persons = gameObject.transform.parent.gameObject.GetComponentsInChildren<PersonElementScript>();
        localPersonCount = persons.Length;
        if (localPersonCount > 0)
        {
            int siblingIndex = transform.GetSiblingIndex();
            UpwardButtonSetActive(siblingIndex > 0);
            DownwardButtonSetActive(siblingIndex < localPersonCount - 1);
        }
    }
}
