/*
 * Holds Inspector references for a therapist-team screen: person-element and add-person prefabs, a
 * screen panel, a scroll content holder and an empty finish handler.
 */
using UnityEngine;

public class FAMYEditTherapistTeamSceneScript : MonoBehaviour
{
    [SerializeField]
    private GameObject personElementPrefab;
    [SerializeField]
    private GameObject addPersonButtonPrefab;
    [SerializeField]
    private RectTransform screenPanel;
    [SerializeField]
    private RectTransform contentHolder;
    [SerializeField]
    private RectTransform contentHolderScrollbar;

    public void OnFinishedButtonClicked()
    {
    }
}
