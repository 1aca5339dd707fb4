/*
 * Scrolls a headline endlessly to the left inside panels found by tag. Two copies of the text sit
 * side by side in a horizontal layout. The layout moves left at 50 units per second and jumps
 * right by one text width plus spacing whenever it passes the threshold, so the second copy takes
 * the first one's place. ScrollText swaps in new text and re-runs the whole setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScrollHeadline : MonoBehaviour
{
    private GameObject scrollingPanel;
    private GameObject layoutPanel;
    Text firstText;
    Text secondText;
    private RectTransform layoutRect;

    private float textWidth;
    private float scrollPanelWidth;
    private float layoutSpacing;

    private float startPos;
    private float endPos;

    // Start is called before the first frame update
    void Start()
    {
        StartScrolling();
    }

    void StartScrolling() {
        scrollingPanel = GameObject.FindWithTag( "ScrollingPanel" );
        layoutPanel = GameObject.FindWithTag( "LayoutPanel" );
        layoutRect = layoutPanel.GetComponent<RectTransform>();

        firstText = GameObject.FindWithTag( "Scrolltext1" ).GetComponent<Text>();
        secondText = GameObject.FindWithTag( "Scrolltext2" ).GetComponent<Text>();
        // The second copy mirrors the first, so the wrap in DoScroll is seamless.
        secondText.text = firstText.text;
        textWidth = firstText.preferredWidth;
        scrollPanelWidth = scrollingPanel.GetComponent<RectTransform>().rect.width;

        layoutSpacing = layoutPanel.GetComponent<HorizontalLayoutGroup>().spacing;

        startPos = textWidth + layoutSpacing - scrollPanelWidth / 2;

        Vector3 pos = layoutRect.localPosition;
        pos.x = startPos;
        layoutRect.localPosition = pos;

        // Started by name so that StopCoroutine with the same name can stop it in ScrollText.
        StartCoroutine( "DoScroll" );
    }

    public void ScrollText( string text ) {
        StopCoroutine( "DoScroll" );
        if( firstText == null ) {
            firstText = GameObject.FindWithTag( "Scrolltext1" ).GetComponent<Text>();
        }
        firstText.text = text;
        // Re-runs the full setup, which re-measures the new text's width and restarts the scroll.
        Start();

    }

    IEnumerator DoScroll() {        
        while( true ) {                        
            Vector3 pos = layoutRect.localPosition;
            pos.x -= 50 * Time.deltaTime;
            // E.g. with a 600-wide panel, 400-wide text and spacing of 20, once x drops below -300
            // the layout moves back by 420.
            if( pos.x < -scrollPanelWidth / 2 ) {
                pos.x += textWidth + layoutSpacing;
            }
            layoutRect.localPosition = pos;
            yield return 0;
        }
        
    }

}
