/*
 * Holds Inspector references for a relations screen: prefabs for person elements, relation buttons
 * and add-person buttons, three screen panels, a scroll content holder and a main
 * PersonElementScript, plus an empty finish handler.
 */
using UnityEngine;

public class FAMYEditRelationsSceneScript : MonoBehaviour
{
    [SerializeField]
    private GameObject personElementPrefab;
    [SerializeField]
    private GameObject relationButtonPrefab;
    [SerializeField]
    private GameObject addPersonButtonPrefab;
    [SerializeField]
    private RectTransform screenLeftPanel;
    [SerializeField]
    private RectTransform screenMiddlePanel;
    [SerializeField]
    private RectTransform screenRightPanel;
    [SerializeField]
    private RectTransform contentHolder;
    [SerializeField]
    private RectTransform contentHolderScrollbar;
    [SerializeField]
    private PersonElementScript mainPerson;

    public void OnFinishedButtonClicked()
    {
    }
}
