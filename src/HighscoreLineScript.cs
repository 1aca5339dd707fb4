/*
 * Fills in one row of a highscore table by setting its place, name and points texts. The row for
 * the current patient gets the larger font size and the caller's highlight color on this object's
 * Image. Every other row gets the normal font size and normalColor, which defaults to fully
 * transparent white.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighscoreLineScript : MonoBehaviour
{
    // Unity serialized fields
    [SerializeField]
    private int normalFontSize = 18;
    [SerializeField]
    private int highlightFontSize = 22;
    [SerializeField]
    private Color normalColor = new Color(1f, 1f, 1f, 0f);
    [SerializeField]
    private Text placeText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text pointsText;

    public void SetTexts(string aPlaceText, string aNameText, string aPointsText, bool isCurrentPatient, Color highlightColor)
    {
        placeText.text = aPlaceText;
        nameText.text = aNameText;
        pointsText.text = aPointsText;
        // Requires an Image on the same GameObject, because the color is assigned in both
        // branches.
        Image image = GetComponent<Image>();
        if (isCurrentPatient)
        {
            placeText.fontSize = highlightFontSize;
            nameText.fontSize = highlightFontSize;
            pointsText.fontSize = highlightFontSize;
            image.color = highlightColor;
        }
        else
        {
            placeText.fontSize = normalFontSize;
            nameText.fontSize = normalFontSize;
            pointsText.fontSize = normalFontSize;
            image.color = normalColor;
        }
    }
}
