using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Check language asset scene script.
/// </summary>
public class CheckLanguageAssetSceneScript : MonoBehaviour
{
    /// <summary>
    /// The source of the scene translation.
    /// </summary>
    [SerializeField] Text sceneList;

    /// <summary>
    /// The edit panel.
    /// </summary>
    [SerializeField] GameObject editPanel;

    /// <summary>
    /// The scene list panel.
    /// </summary>
    [SerializeField] GameObject sceneListPanel;

    /// <summary>
    /// The source languages dropdown.
    /// </summary>
    [SerializeField] Dropdown sourceSpeechDropdown;

    /// <summary>
    /// The destination languages dropdown.
    /// </summary>
    [SerializeField] Dropdown destSpeechDropdown;

    /// <summary>
    /// The source scene dropdown.
    /// </summary>
    [SerializeField] Dropdown sceneDropdown;

    /// <summary>
    /// The source marker dropdown.
    /// </summary>
    [SerializeField] Dropdown markerDropdown;

    /// <summary>
    /// The pefab to instantiate all maeker variants.
    /// </summary>
    [SerializeField] GameObject textPoolVariantEditPanelPrefab;

    /// <summary>
    /// The variant list rect transform.
    /// </summary>
    [SerializeField] RectTransform variantsList;

    /// <summary>
    /// The comment text field.
    /// </summary>
    [SerializeField] Text commentText;

    /// <summary>
    /// The move backward scene button.
    /// </summary>
    [SerializeField] GameObject prevSceneButton;

    /// <summary>
    /// The move forward scene button.
    /// </summary>
    [SerializeField] GameObject nextSceneButton;

    /// <summary>
    /// The move backward marker button.
    /// </summary>
    [SerializeField] GameObject prevMarkerButton;

    /// <summary>
    /// The move forward marker button.
    /// </summary>
    [SerializeField] GameObject nextMarkerButton;
}
