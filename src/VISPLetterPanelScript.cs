/*
 * VISPLetterPanelScript colors one keyboard key at start: the button's Shape gets the bottom and
 * top key colors as its two fills, and the Shape on the code text's parent gets the top color.
 */
using UnityEngine;
using Shapes2D;
using TMPro;

public class VISPLetterPanelScript : MonoBehaviour
{
    public HeadAppButton letterButton;
    public TextMeshProUGUI letterText, letterCodeText;

    // Start is called before the first frame update
    void Start()
    {
        Shape buttonShape = letterButton.gameObject.GetComponent<Shape>();
        buttonShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
        buttonShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;

        var backPanel = letterCodeText.transform.parent.GetComponent<Shape>();
        backPanel.settings.fillColor = VISPConst.KEY_TOP_COLOR;
    }
}
