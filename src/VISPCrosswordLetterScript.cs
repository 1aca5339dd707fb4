/*
 * Drives one cell of the crossword grid. It shows a letter, switches its frame between the active
 * and inactive word styles, blinks while marked, shows a green or red result tint, and can be
 * hidden. A cell may belong to several words: each owning word and letter position is registered
 * with AddShapePosition, and clicks cycle through them, passing each one to OnButtonClicked. Awake
 * caches the CanvasGroup, Button and Shape on the same object, so the properties must not be used
 * before it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using Shapes2D;
using HA;

public class VISPCrosswordLetterScript : MonoBehaviour
{
    [SerializeField]
    public TextMeshProUGUI letterText = null;

    private CanvasGroup cg;
    private Button btn;
    private Shape shape;

    private Color letterFrameColorActiveWord = Color.black;
    private Color letterFrameColorInactiveWord = Color.gray;
    private float outlineWidthActiveWord = 3.0f;
    private float outlineWidthInactiveWord = 2.0f;

    private List<HA.Tuple<int, int>> shapePosition = new List<HA.Tuple<int, int>>();

    private bool marked = false;
    private DateTime lastBlinkStateChange = DateTime.MinValue;
    private float blinkSeconds = 1.0f;

    public int row;
    public int col;

    public Action<int, int> OnButtonClicked;

    private bool isVisible = false;
    private int currentShapePosition = 0;

    /// <summary>
    /// Setting Marked either way resets the fill to white, so unmarking ends a blink in the white
    /// state.
    /// </summary>
    public bool Marked
    {
        get { return marked; }
        set
        {
            marked = value;
            shape.settings.fillColor = Color.white;
        }
    }
    public bool ActiveWord
    {
        get { return (shape.settings.outlineColor == letterFrameColorActiveWord); }
        set
        {
            shape.settings.outlineColor = value ? letterFrameColorActiveWord : letterFrameColorInactiveWord;
            shape.settings.outlineSize = value ? outlineWidthActiveWord : outlineWidthInactiveWord;
        }
    }
    /// <summary>
    /// Writes the field rather than Marked, so blinking stops and the result tint stays.
    /// </summary>
    public void SetFillColor(bool correct)
    {
        marked = false;
        if (correct)
            shape.settings.fillColor = ColorCalc.SetSaturation(Color.green, 0.25f);
        else
            shape.settings.fillColor = ColorCalc.SetSaturation(Color.red, 0.25f);
    }

    public bool Visible
    {
        get { return isVisible; }
        set
        {
            isVisible = value;
            cg.alpha = isVisible ? 1 : 0;
            btn.interactable = isVisible;
        }
    }

    private void Awake()
    {
        cg = GetComponent<CanvasGroup>();
        btn = GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        // Positions are taken round-robin. After two AddShapePosition calls the index is 1, so the
        // first click reports position 1 and the second wraps to 0.
        btn.onClick.AddListener(() =>
        {
            if (OnButtonClicked != null && shapePosition != null && shapePosition.Count > 0)
            {
                currentShapePosition %= shapePosition.Count;
                var item = shapePosition[currentShapePosition++];
                OnButtonClicked(item.a, item.b);
            }
        });
        shape = GetComponent<Shape>();
    }

    public void AddShapePosition(int wordIdx, int letterIdx)
    {
        HA.Tuple<int, int> t = new HA.Tuple<int, int>(wordIdx, letterIdx);
        shapePosition.Add(t);
        // Makes the next click report the position just added.
        currentShapePosition = shapePosition.Count - 1;
    }



    public char Letter
    {
        get
        {
            // '\0' stands for an empty cell.
            return string.IsNullOrEmpty(letterText.text) ? '\0' : letterText.text[0];
        }
        set
        {
            letterText.text = value.ToString();
            // The square icon is drawn gray and shifted by a margin of 3 in x.
            bool symbol = value == VISPConst.SQUARE_ICON[0];
            letterText.color = symbol ? Color.gray : Color.black;
            Vector4 m = Vector4.zero;
            if (symbol)
                m.x = 3;
            letterText.margin = m;
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        shape.settings.fillColor = Color.white;
        
    }

    // Update is called once per frame
    void Update()
    {
        if (marked)
        {
            // lastBlinkStateChange starts at DateTime.MinValue, so the first toggle happens on the
            // first marked frame. After that the fill switches about once per blinkSeconds.
            if ((DateTime.Now - lastBlinkStateChange).TotalSeconds > blinkSeconds)
            {
                shape.settings.fillColor = (shape.settings.fillColor == Color.white) ? ColorCalc.SetSaturation(HABranding.mainColor, 0.25f) : Color.white;
                lastBlinkStateChange = DateTime.Now;
            }
        }
    }
}
