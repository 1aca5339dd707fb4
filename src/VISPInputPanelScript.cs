/*
 * VISPInputPanelScript shows one input slot with letter texts and an underline. While Blink is
 * true, Update flips the underline's active state each time more than blinkSeconds have passed.
 * Start caches the underline's Shape and sets its first color, and SetUnderlineColor later turns
 * it green or red.
 */
using UnityEngine;
using Shapes2D;
using TMPro;
using System;

public class VISPInputPanelScript : MonoBehaviour
{
    [SerializeField] private GameObject underline;
    public TextMeshProUGUI letterText, letterCodeText, correctLetterText;

    private DateTime lastBlinkStateChange = DateTime.MinValue;
    private float blinkSeconds = 1f;

    private Shape underlineShape;
    private bool blink;
    public bool Blink {
        get
        {
            return blink;
        }
        set
        {
            blink = value;
            // Showing the underline on every set means that turning blinking off leaves it
            // visible, and turning it on starts from the visible state.
            underline.SetActive(true); //the transform will switch it off the next rame
        }
    }

    /// <summary>
    /// Needs Start to have run first, because underlineShape is only assigned there.
    /// </summary>
    public void SetUnderlineColor(bool correct)
    {
        if (correct)
        {
            underlineShape.settings.fillColor = Color.green;
        }
        else
        {
            underlineShape.settings.fillColor = Color.red;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!blink)
        {
            underline.SetActive(true);            
        }
        
        underlineShape = underline.GetComponent<Shape>();
        underlineShape.settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.7f);
    }

    // Update is called once per frame
    void Update()
    {
        if (blink)
        {
            if ((DateTime.Now - lastBlinkStateChange).TotalSeconds > blinkSeconds)
            {
                // The next state comes from activeInHierarchy, so under an inactive parent the
                // underline reads as hidden and is switched on.
                underline.SetActive(!underline.activeInHierarchy);
                lastBlinkStateChange = DateTime.Now;
            }
        }
    }
}
