using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Shapes2D;
using System;

/// <summary>
/// A set of functions that automatically creates UI elements.
/// </summary>
public static class HA_UI_Helpers
{
    /// <summary>
    /// Used to determine the width of the "Speak Button" or the "Download-Picture-Button"
    /// </summary>
    public const float MAX_BTN_SIZE = 50f;

    /// <summary>
    /// Should AAC-Buttons be with 'Search-Picture-Button'.
    /// Default is 'true', so AAC-Elements are splitted  and the extra button will be added.
    /// If there are more then one buttons (speak- or download) then APHA is a "torture".
    /// </summary>
    public static bool globWithPictureButton = true;

    /// <summary>
    /// Creates a RectTransform element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <returns>The created element</returns>
    public static RectTransform CreateRectTransform(
        GameObject aParent,
        string aName,
        Vector2 topLeft,
        Vector2 aSize
    )
    {
        GameObject go = new GameObject(aName);
        RectTransform rt = go.AddComponent<RectTransform>();
        go.transform.SetParent(aParent.transform, false);
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = new Vector3(topLeft.x, -topLeft.y);
        rt.sizeDelta = aSize;
        return rt;
    }

    /// <summary>
    /// Returns the coordinates of the center of a given object.
    /// </summary>
    /// <param name="go">The current element</param>
    /// <returns>The coordinates of the center</returns>
    public static Vector2 GetCenterScreenCoors(GameObject go) {
        if (go == null) {
            throw new System.ArgumentException("Parameter cannot be null", "go");
        }

        RectTransform rt = go.GetComponent<RectTransform>();

        if (rt == null) {
            throw new System.ArgumentException("Parameter has no RectTransform", "go");
        }

        Vector2 localCenter = new Vector2(rt.anchoredPosition.x + (rt.sizeDelta.x / 2), rt.anchoredPosition.y - (rt.sizeDelta.y / 2));
        RectTransform parentRt = go.transform.parent.gameObject.GetComponent<RectTransform>();

        return localCenter + new Vector2(parentRt.anchoredPosition.x, parentRt.anchoredPosition.y);
    }

    /// <summary>
    /// Creates a text element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aText">Text</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aMaxFontSize">The maximum font size</param>
    /// <param name="aAlignment">Text alignment</param>
    /// <param name="aFontStyle">Font style</param>
    /// <param name="fitContent">True, if the element should be resized based on text content</param>
    /// <param name="aPictureName">(optional) The picture name (pictureName.isNullOrEmpty())</param>
    /// <returns>The created element</returns>
    public static Text CreateText(
        GameObject aParent,
        string aName, string aText,
        Vector2 topLeft, 
        Vector2 aSize, 
        bool withSpeakButton = false,
        bool withPictureButton = false,
        int maxFontSize = 50,
        TextAnchor aAlignment = TextAnchor.MiddleCenter,
        FontStyle aFontStyle = FontStyle.Normal,
        bool fitContent = false, 
        string aPictureName = null,
        bool fitParent = false
    )
    {
        // With no markers both outputs equal the input, so the picture name falls back to the full
        // text, not to an empty string.
        DivideIntoWordAndImagepart(aText, out string wordPart, out string imagePart);
        aText = wordPart;

        // string actions
        if (aText == null) {
            aText = string.Empty;
        }

        // picture name actions
        if (string.IsNullOrEmpty(aPictureName)) {
            // An explicitly passed picture name wins over the name taken from the markers.
            aPictureName = imagePart;
        }

        // create element
        RectTransform rt = CreateRectTransform(aParent, aName, topLeft, aSize);

        // add text component
        Text txt = rt.gameObject.AddComponent<Text>();
        txt.font = TextParser.Instance.allTextsFont;
        txt.color = new Color32(50, 50, 50, 255);
        // Best-fit resizing and content fitting exclude each other: when the element grows to its
        // content the font stays at maxFontSize.
        txt.resizeTextForBestFit = !fitContent;
        txt.resizeTextMaxSize = maxFontSize;
        txt.resizeTextMinSize = 5;
        txt.fontSize = maxFontSize;
        txt.alignment = aAlignment;
        txt.supportRichText = true;
        txt.fontStyle = aFontStyle;
        txt.text = TextParser.GetScreenText(aText);

        // fit content
        if (fitContent)
        {
            txt.horizontalOverflow = HorizontalWrapMode.Overflow;
            ContentSizeFitter cs = rt.gameObject.AddComponent<ContentSizeFitter>();
            cs.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        // fit parent
        if (fitParent)
        {
            RectTransform parentRt = aParent.GetComponent<RectTransform>();
            // The anchors are changed after the size and position are set, so the size is kept as
            // the parent's rect at the moment of the call.
            rt.localPosition = new Vector2(parentRt.rect.width / 2.0f, parentRt.rect.height / 2.0f);
            rt.sizeDelta = new Vector2(parentRt.rect.width, parentRt.rect.height);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
        }

        // button size action
        float btnSize = Mathf.Min(aSize.x, aSize.y);
        btnSize = Mathf.Min(btnSize, MAX_BTN_SIZE);

        // add speak button to text
        if (withSpeakButton && aText.Trim().Length > 0) {
            AddSpeakButtonToText(txt.gameObject, btnSize);
        }

        // add picture button to text
        if (withPictureButton) {
            AddPictureButtonToText(txt.gameObject, btnSize, aPictureName);
        }

        return txt;
    }

    private static TextAlignmentOptions TextAnchor2TextAlignmentOptions(TextAnchor aTextAnchor)
    {
        switch (aTextAnchor)
        {
            case TextAnchor.UpperCenter:
                return TextAlignmentOptions.Top;
            case TextAnchor.UpperLeft:
                return TextAlignmentOptions.TopLeft;
            case TextAnchor.UpperRight:
                return TextAlignmentOptions.TopRight;
            case TextAnchor.MiddleCenter:
                return TextAlignmentOptions.Center;
            case TextAnchor.MiddleLeft:
                return TextAlignmentOptions.Left;
            case TextAnchor.MiddleRight:
                return TextAlignmentOptions.Right;
            case TextAnchor.LowerCenter:
                return TextAlignmentOptions.Bottom;
            case TextAnchor.LowerLeft:
                return TextAlignmentOptions.BottomLeft;
            case TextAnchor.LowerRight:
                return TextAlignmentOptions.BottomRight;
            default:
                return TextAlignmentOptions.Center;
        }
    }

    /// <summary>
    /// Creates a TMP text element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aText">Text</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="withSpeakButton">Should the button be added</param>
    /// <param name="withPictureButton">Should Picture-Button be added</param>
    /// <param name="aMaxFontSize">The maximum font size</param>
    /// <param name="aAlignment">Text alignment</param>
    /// <param name="aFontStyle">Font style</param>
    /// <param name="fitContent">True, if the element should be resized based on text content</param>
    /// <returns>The created element</returns>
    public static TextMeshProUGUI CreateTMP(
        GameObject aParent,
        string aName, 
        string aText,
        Vector2 topLeft, 
        Vector2 aSize, 
        bool withSpeakButton,
        bool withPictureButton,
        int maxFontSize,
        TextAlignmentOptions aAlignment,
        FontStyles aFontStyle = FontStyles.Normal,
        bool fitContent = false, 
        string aPictureName = null,
        bool fitParent = false
    )
    {
        // Any failure while building is logged and gives null, so callers of CreateTMP must handle
        // a null result.
        try
        {
            DivideIntoWordAndImagepart(aText, out string wordPart, out string imagePart);
            aText = wordPart;

            // string actions
            if (aText == null) {
                aText = string.Empty;
            }

            // picture name actions
            if (string.IsNullOrEmpty(aPictureName)) {
                aPictureName = imagePart;
            }

            // create element
            RectTransform rt = CreateRectTransform(aParent, aName, topLeft, aSize);

            // add text component
            TextMeshProUGUI txt = rt.gameObject.AddComponent<TextMeshProUGUI>();
            txt.font = TextParser.Instance.allTMPsFont;
            txt.color = new Color32(50, 50, 50, 255);
            txt.enableAutoSizing = !fitContent;
            txt.fontSizeMax = maxFontSize;
            txt.fontSizeMin = 5;
            txt.fontSize = maxFontSize;
            txt.alignment = aAlignment;
            txt.fontStyle = aFontStyle;
            txt.text = TextParser.GetScreenText(aText);

            // fit content
            if (fitContent)
            {
                txt.overflowMode = TextOverflowModes.Overflow;
                ContentSizeFitter cs = rt.gameObject.AddComponent<ContentSizeFitter>();
                cs.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                cs.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }

            // fit parent
            if (fitParent)
            {
                // The anchors are set first and the canvas is rebuilt, so the parent's size read
                // next is the current layout size.
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                Canvas.ForceUpdateCanvases();

                RectTransform parentRt = aParent.GetComponent<RectTransform>();
                rt.SetSize(parentRt.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot));
                rt.anchoredPosition = Vector3.zero;
            }

            // button size action
            float btnSize = Mathf.Min(aSize.x, aSize.y);
            btnSize = Mathf.Min(btnSize, MAX_BTN_SIZE);

            // add speak button to text
            if (withSpeakButton && aText.Trim().Length > 0) {
                AddSpeakButtonToText(txt.gameObject, btnSize);
            }

            // add picture button to text
            if (withPictureButton) {
                AddPictureButtonToText(txt.gameObject, btnSize, aPictureName);
            }

            return txt;
        }
        catch (Exception exc)
        {
            Debug.LogError(string.Format("Exception at HA_UI_Helpers.CreateTMP, text: {0}, exception: {1}", aText, exc.Message));
            return null;
        }
    }
    
    /// <summary>
    /// The resource sprite must be named "SpeechIconWhite".
    /// </summary>
    public static string SPEAK_BUTTON_NAME = "SpeakButton";

    /// <summary>
    /// The resource sprite must be named "PictureIconWhite".
    /// </summary>
    public static string PICTURE_BUTTON_NAME = "PictureButton";

    /// <summary>
    /// The resource sprite must be named "PictureIconWhite"
    /// </summary>
    public static string ENLARGED_PICTURE_BUTTON_NAME = "EnlargedPictureButton";

    /// <summary>
    /// Creates speak button on the right border of text element
    /// </summary>
    /// <param name="aText">The element to add the button</param>
    /// <param name="aBtnSize">The size of the new button</param>
    public static void AddSpeakButtonToText(GameObject aText, float aBtnSize = 50) {
        // create button
        RectTransform txtRT = aText.GetComponent<RectTransform>();
        Vector2 btnSize = new Vector2(aBtnSize, aBtnSize);
        // sizeDelta works as the element size here because CreateRectTransform uses a single point
        // anchor. Example: text 300x40 with button 40 gives x 260, the right border; y is forced
        // to the top.
        Vector2 btnPos = txtRT.sizeDelta - btnSize; // horizontal placement
        btnPos.y = 0.0f;

        string textToSpeak;
        Text simpleText = aText.GetComponent<Text>();
        if (simpleText != null) {
            textToSpeak = simpleText.text;
        } else {
            TextMeshProUGUI tmpText = aText.GetComponent<TextMeshProUGUI>();
            if (tmpText != null) {
                textToSpeak = tmpText.text;
            } else {
                return;
            }
        }

        Button speakButton = CreateButton(aText, SPEAK_BUTTON_NAME, null, btnPos, btnSize, false, false, 0,
            TextAnchor.LowerCenter, new Color32(128, 128, 128, 128), false, GetResourceSprite("SpeechIconWhite", "Sprites/Main/Elements/Buttons"), 
            () => { 
                Debug.Log("speaking " + textToSpeak);
                TextParser.Instance.Silence();
                TextParser.Instance.AddTextToSpeakList(textToSpeak, null);
            }, null);

        ColorBlock cb = speakButton.colors;
        cb.highlightedColor = GlobalConst.HACOLOR_GOLD_50ALPHA;
        speakButton.colors = cb;

        // alter text element size
        RectTransform rt = aText.GetComponent<RectTransform>();
        // Only a single-row text, lower than two buttons, is narrowed by one button width, so the
        // text does not run under the button; taller texts keep their width and the button
        // overlaps.
        if (rt.rect.height < 2 * aBtnSize)
            rt.sizeDelta -= new Vector2(aBtnSize, 0);
    }

    /// <summary>
    /// Creates picture button on the right border of text element
    /// </summary>
    /// <param name="aText">The element to add the button</param>
    /// <param name="aBtnSize">The size of the new button</param>
    public static void AddPictureButtonToText(GameObject aText, float aBtnSize = 50, string aPictureName = null) {
        if (globWithPictureButton == false)
            return;

        // button position and size
        RectTransform txtRT = aText.GetComponent<RectTransform>();
        Vector2 btnSize = new Vector2(aBtnSize, aBtnSize);
        // Here x is forced to 0 and y keeps height minus button size, so the button sits at the
        // left; because CreateRectTransform negates y, that puts it at the bottom-left corner.
        Vector2 btnPos = txtRT.sizeDelta - btnSize; // vertical placement
        btnPos.x = 0.0f;

        // picture name
        string pictureName = aPictureName;
        if (String.IsNullOrEmpty(pictureName))
            pictureName = aText.GetComponent<Text>().text;

        APHAPictureButton pictureButton = null;

        // button
        try {
            // add responsive button
            pictureButton = (APHAPictureButton)CreateButton(aText, PICTURE_BUTTON_NAME, null, btnPos, btnSize, false, false, 0, 
                TextAnchor.LowerCenter, new Color32(128, 128, 128, 128), false, GetResourceSprite("PictureIconWhite", "Sprites/Main/Elements/Buttons"), 
                () => {
                    // The lambda captures the variable pictureButton, which is assigned once
                    // CreateButton returns; clicks therefore always see the created button.
                    OnPictureButtonClickedNew(pictureName, pictureButton, aText);
                }, pictureName);
            pictureButton.pictureName = pictureName;

            ColorBlock cb = pictureButton.colors;
            cb.highlightedColor = GlobalConst.HACOLOR_GOLD_50ALPHA;
            pictureButton.colors = cb;
            
            // initial inactive ...
            pictureButton.gameObject.SetActive(false);

            // alter text element size so there is no place belated for the next button
            RectTransform rt = aText.GetComponent<RectTransform>();

            // For a single-row text the text is moved right and narrowed by one button, and the
            // picture button is shifted back by the same amount, so it stays at the parent's left
            // edge.
            if (rt.rect.height < 2 * aBtnSize) {
                // move text 1 button to the Right
                rt.anchoredPosition += new Vector2(aBtnSize, 0.0f);
                rt.sizeDelta -= new Vector2(aBtnSize, 0);

                pictureButton.GetComponent<RectTransform>().anchoredPosition -= new Vector2(aBtnSize, 0f);

                // search for another button
                foreach (RectTransform depthRT in aText.GetComponentsInChildren<RectTransform>()) {
                    GameObject depthGO = depthRT.gameObject;

                    // speak button exists
                    if (depthGO.name == SPEAK_BUTTON_NAME) {
                        // A speak button is a child of the text, so it moved along with the text;
                        // shifting it back keeps it at its old place. Only the first one found is
                        // corrected.
                        depthRT.anchoredPosition -= new Vector2(aBtnSize, 0);
                        break;
                    }
                }
            }
        }
        catch (Exception exc) {
            Debug.LogError(exc.Message);
        }
    }

    // new beginning of picture button
    private static void OnPictureButtonClickedNew(string pictureName, APHAPictureButton pictureButton, GameObject aText)
    {
        Debug.Log("picture " + pictureName);

        GameObject playArea = GameObject.Find("Play Area");
        Vector2 playAreaSize = playArea.GetComponent<RectTransform>().GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float pw = playAreaSize.x;
        float ph = playAreaSize.y;

        // shift from border
        Vector2 minShift = new Vector2(pw / 15.0f, pw / 15.0f);
        // The close button sits 3 units inside the top-right corner.
        Vector2 closeButtonPosition = new Vector2((pw - 3) - minShift.x, 3);

        // increase field to large button size
        Image bgImage = CreateImage(playArea, ENLARGED_PICTURE_BUTTON_NAME, TextParser.Instance.headAppBgElements, Vector2.zero, playAreaSize, Color.white, false);

        // result image size
        Vector2 sizeOfImageWithCloseButtonMaximalSize = playAreaSize - new Vector2(6, 6);
        Vector2 reallyUsedSizeOfTextAloneForImage = Vector2.zero;

        // Three trailing spaces are added, so the check for an empty name below is always true and
        // the headline is always built.
        string picName = aText.GetComponent<Text>().text.Trim() + "   ";
        int posStart = picName.IndexOf(TextParser.BOLD_START_MARKER);
        int posEnd = picName.IndexOf(TextParser.BOLD_END_MARKER);
        // If the text contains bold markers, only the part between the first pair is shown as the
        // headline.
        if (posStart > -1 && posEnd > posStart + TextParser.BOLD_START_MARKER.Length)
        {
            picName = picName.Substring(posStart + TextParser.BOLD_START_MARKER.Length, posEnd - posStart - TextParser.BOLD_START_MARKER.Length) + "   ";
        }

        // text
        if (!String.IsNullOrEmpty(picName))
        {
            int curFontsize = 50;

            // text does not fit and so has to be resized...
            Text bgText;
            // The font size is lowered one step at a time and the headline rebuilt until its
            // fitted width leaves room for the close button; below 11 it stops shrinking and
            // accepts the overflow.
            do
            {
                bgText = HA_UI_Helpers.CreateText(bgImage.gameObject, "Headline", picName, Vector2.zero, sizeOfImageWithCloseButtonMaximalSize,
                                true, false, curFontsize, TextAnchor.MiddleCenter, FontStyle.Normal, true);

                // A ContentSizeFitter only sets sizeDelta after a layout pass, so the canvas is
                // rebuilt before the width is read.
                Canvas.ForceUpdateCanvases();
                RectTransform bgTextRT = bgText.gameObject.GetComponent<RectTransform>();
                bgTextRT.anchoredPosition = new Vector2((sizeOfImageWithCloseButtonMaximalSize.x - bgTextRT.sizeDelta.x) / 2, 0);
                reallyUsedSizeOfTextAloneForImage = bgTextRT.sizeDelta;

                if (reallyUsedSizeOfTextAloneForImage.x > sizeOfImageWithCloseButtonMaximalSize.x - minShift.x && curFontsize > 10)
                {
                    // text does not fit and so does not have the right size
                    UnityEngine.Object.Destroy(bgText.gameObject);
                    bgText= null;
                    curFontsize--;
                }
            } while (bgText == null);

            HA_UI_Helpers.MoveButtonsToTextBorders(bgText);
        }

        // calculate real image size
        float tempQuadr = sizeOfImageWithCloseButtonMaximalSize.y - reallyUsedSizeOfTextAloneForImage.y;
        Vector2 potBtnSize = new Vector2(tempQuadr, tempQuadr);
        Vector2 potBtnPosition = new Vector2((pw - tempQuadr) / 2, reallyUsedSizeOfTextAloneForImage.y + 3);

        // inactivate picture button
        pictureButton.gameObject.SetActive(false);

        // show element
        Button enlargedPictureButton = null;

        // at least one picture found, then ...
        string waitForDownload = null;
        // With no tiles in cache a waiting text is put on the picture button; it is hidden again
        // once the first picture arrives.
        if (pictureButton.imgTiles.Count <= 0)
        {
            // show debug message
            if (Debug.isDebugBuild)
            {
                waitForDownload = "a picture of\n\n\"" + pictureName + "\"\n\nis downloaded.";
            }
            // show content message for non-debug builds
            else
            {
                waitForDownload = TextParser.Instance.GetValue("DownloadingPictures");
            }
        }

        // The common escape handler is turned off while the overlay is open; each close path must
        // turn it back on.
        SceneFader.instance.useCommonEscapeHandler = false;
        enlargedPictureButton = HA_UI_Helpers.CreateButton(bgImage.gameObject, "Inner" + HA_UI_Helpers.ENLARGED_PICTURE_BUTTON_NAME,
            waitForDownload, potBtnPosition, potBtnSize, false, false, 30, TextAnchor.MiddleCenter,
            Color.white, false, null, () => {
                // Destroying the overlay background also removes every child created on it,
                // including the paging buttons.
                GameObject.Destroy(bgImage.gameObject);
                pictureButton.gameObject.SetActive(true);
                SceneFader.instance.useCommonEscapeHandler = true;
            }, null
        );

        // inner image must be enlarged, so there is a border around
        Vector2 innerImageSize = potBtnSize - new Vector2(8, 8);

        // set picture button
        int currentImgIdx = 0;
        Sprite spritePic;
        Color spColor;
        if (pictureButton.imgTiles.Count <= 0)
        {
            // no other picture is found
            spritePic = GetResourceSprite("Icon_Wait", "Sprites/Main/Elements/Buttons");
            spColor = new Color32(255, 255, 255, 32);
        }
        else
        {
            // at least one image for APHA-Button exists
            spritePic = pictureButton.imgTiles[currentImgIdx].GetSprite();
            spColor = Color.white;

            // switch the back to black
            enlargedPictureButton.gameObject.GetComponent<Image>().color = Color.black;
        }

        Sprite mask = Resources.Load<Sprite>("Sprites/Main/Elements/RoundRectMask");
        Image pictureMask = HA_UI_Helpers.CreateImage(enlargedPictureButton.gameObject, "PictureMask", mask, (potBtnSize - innerImageSize) / 2, innerImageSize, Color.white, true);
        // Putting the mask first lets later children draw above the picture.
        pictureMask.transform.SetAsFirstSibling();
        pictureMask.gameObject.AddComponent<Mask>().showMaskGraphic = false;


        Image pictureAtButton = HA_UI_Helpers.CreateImage(pictureMask.gameObject, "PictureAtButton", spritePic, Vector2.zero, innerImageSize, spColor, true);

        RectTransform pabRT = pictureAtButton.gameObject.GetComponent<RectTransform>();
        pabRT.anchorMin = Vector2.zero;
        pabRT.anchorMax = Vector2.one;
        pabRT.pivot = new Vector2(0.5f, 0.5f);
        pabRT.offsetMin = Vector2.zero;
        pabRT.offsetMax = Vector2.zero;

        // prepare effects on larger picture button
        ColorBlock cb = enlargedPictureButton.colors;
        cb.highlightedColor = Color.white;
        enlargedPictureButton.colors = cb;

        HABranding.BrandSelectable(
            HA_UI_Helpers.CreateHeadAppButton(bgImage.gameObject, "ImgCloseBtn", "X",
                closeButtonPosition, minShift, false, false, 50, TextAnchor.MiddleCenter, Color.white, false, null, () => { 
                    GameObject.Destroy(bgImage.gameObject);
                    pictureButton.gameObject.SetActive(true);
                    SceneFader.instance.useCommonEscapeHandler = true;
                }, null)
        );

        // increase and decrease buttons
        Vector2 btnSize = new Vector2(playAreaSize.x / 14.0f, playAreaSize.x / 7.0f);
        Vector2 toLeftPosition = new Vector2(potBtnPosition.x - btnSize.x, (ph - btnSize.y) / 2);
        Vector2 toRightPosition = new Vector2(potBtnPosition.x + potBtnSize.x, (ph - btnSize.y) / 2);

        Button toLeftButton = null;
        Button toRightButton = null;

        // Despite the name and the "<" label, this button moves forward and wraps from the last
        // tile to index 0.
        toLeftButton = HA_UI_Helpers.CreateHeadAppButton(bgImage.gameObject, "ToLeftBtn", "<",
            toLeftPosition, btnSize, false, false, 70, TextAnchor.MiddleCenter, Color.white, false, null,
            () => {
                int nextImg = currentImgIdx + 1;
                // The callback always reads the tile list's current count, so tiles added after it
                // was built are included.
                if (nextImg >= pictureButton.imgTiles.Count) {
                    nextImg = 0;
                }
                currentImgIdx = nextImg;
                pictureAtButton.sprite = pictureButton.imgTiles[currentImgIdx].GetSprite();
                toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
                toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
            }, null);
        HABranding.BrandSelectable(toLeftButton);
        // Both paging buttons share this name; code that searches by name cannot tell them apart.
        toRightButton = HA_UI_Helpers.CreateHeadAppButton(bgImage.gameObject, "ToLeftBtn", ">",
            toRightPosition, btnSize, false, false, 70, TextAnchor.MiddleCenter, Color.white, false, null,
            () => {
                // Moves backward, wrapping from index 0 to the last tile.
                int prevImg = currentImgIdx - 1;
                if (prevImg < 0) {
                    prevImg = pictureButton.imgTiles.Count - 1;
                }
                currentImgIdx = prevImg;
                pictureAtButton.sprite = pictureButton.imgTiles[currentImgIdx].GetSprite();
                toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
                toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
            }, null);
        HABranding.BrandSelectable(toRightButton);

        // Paging buttons are only visible with at least two tiles.
        toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
        toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);

        GameObject bgScriptGO = GameObject.Find("APHATrainingScene Scripts");
        if (bgScriptGO != null) {
            APHATrainingSceneScript bgScript = bgScriptGO.GetComponent<APHATrainingSceneScript>();
            if (bgScript != null) {
                bgScript.StopHintAnimation();
            }
        }

        // The coroutine runs on the TextParser instance, so it keeps going after this static
        // method returns.
        TextParser.Instance.StartCoroutine(DownloadFirstPictureFromServer(pictureButton, (tile) => {
            // if user has not pressed ESC
            if (enlargedPictureButton != null) {
                // search for Text-Child and disable it
                Text text = enlargedPictureButton.GetComponentInChildren<Text>();
                if (text != null) {
                    text.gameObject.SetActive(false);
                }

                if (pictureAtButton != null) {
                    // text size
                    Vector2 newBtnSize = pictureMask.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta;
         
                    // reduce inner image shift through shadow
                    newBtnSize = newBtnSize - new Vector2(8, 8);

                    // set atbutton size
                    RectTransform pabRect = pictureMask.gameObject.GetComponent<RectTransform>();
                    // The mask is placed 4 units inside the frame, matching the 8 units taken from
                    // its size.
                    pabRect.anchoredPosition = new Vector2(4, -4);
                    pabRect.sizeDelta = newBtnSize;

                    // set first sprite
                    pictureAtButton.color = Color.white;
                    pictureAtButton.sprite = tile.GetSprite();

                    // switch the back to black
                    enlargedPictureButton.gameObject.GetComponent<Image>().color = Color.black;

                    // APHA-Image-Buttons Visible, if more then one Image
                    toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
                    toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);

                    // The remaining tiles are loaded only after the first one is shown.
                    TextParser.Instance.StartCoroutine(DownloadOtherPicturesFromServer(pictureButton, pictureAtButton, () => {
                        // APHA-Image-Buttons Visible, if more then one Image
                        if (toLeftButton != null) {
                            toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
                        }

                        if (toRightButton != null) {
                            toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
                        }
                    }));
                }
            }

        }));
    }

    private static IEnumerator DownloadFirstPictureFromServer(APHAPictureButton btn, Action<ObdaRo.ImgTile> tilesDownloadedCallback) {
        // at least one picture found or somthing went wrong, then finish
        if (btn.pictures == null) {
            yield break;
        }

        // if more then one Tile has already been downloaded, then done
        if (btn.imgTiles.Count > 0) {
            tilesDownloadedCallback(btn.imgTiles[0]);
            yield break;
        }

        // other pictures from server ...
        yield return btn.pictures.GetImageTiles(1, (imgTiles) => {
            // copy cached image tile if necessary
            if (btn.imgTiles.Count == 0) {
                btn.imgTiles.Add(imgTiles[0]);
            }
            tilesDownloadedCallback(btn.imgTiles[0]);
        });
    }

    private static IEnumerator DownloadOtherPicturesFromServer(APHAPictureButton btn, Image image, Action doneCallback) {
        // at least one picture found or somthing went wrong, then finish
        if (btn.pictures == null || btn.allPicturesDownloadedAlready) {
            yield break;
        }

        // wenn schon alle Bilder geladen sind, dann fertsch
        int alleMinusEins = btn.pictures.GetImgTileCount() - 1;
        if (alleMinusEins <= 0) {
            // marker that all pictures are downloaded
            btn.allPicturesDownloadedAlready = true;
            yield break;
        }

        // other pictures from server ...
        yield return btn.pictures.GetImageTiles(alleMinusEins, (tiles) => {
            // marker that all pictures are downloaded
            btn.allPicturesDownloadedAlready = true;

            if (tiles == null || tiles.Count == 0) {
                Debug.LogError("GetImageTiles_APHA has returned NULL for ");
                image.gameObject.SetActive(false);
                return;
            }

            btn.imgTiles.AddRange(tiles);
            doneCallback();
        });
    }

    /// <summary>
    /// Removes APHA enlarges picture buttons.
    /// </summary>
    public static void RemoveAllEnlargedPictureButtons() {
        // search for enlarged picture buttons
        GameObject playArea = GameObject.Find("Play Area");
        // Includes the Play Area itself and inactive children are skipped.
        RectTransform[] findText = playArea.GetComponentsInChildren<RectTransform>();
        RectTransform pictRT;
        GameObject deleteEnlargedBtn;

        // search for enlarged picture buttons and remove them
        for (int depthIdx = 0; depthIdx < findText.Length; ++depthIdx)
        {
            pictRT = findText[depthIdx];
            deleteEnlargedBtn = pictRT.gameObject;
            if (deleteEnlargedBtn.name == HA_UI_Helpers.ENLARGED_PICTURE_BUTTON_NAME)
            {
                UnityEngine.Object.Destroy(deleteEnlargedBtn);
            }
        }

        // search for avatar picture buttons
        APHAPictureButton[] crObjs = playArea.GetComponentsInChildren<APHAPictureButton>(true);
        APHAPictureButton crObj;
        for (int objIdx = 0; objIdx < crObjs.Length; objIdx++)
        {
            crObj = crObjs[objIdx];
            if (crObj.gameObject.name == PICTURE_BUTTON_NAME)
            {
                if (crObj.pictures != null)
                {
                    crObj.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Creates a simple image element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aSprite">The element's sprite</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aColor">The color of th element</param>
    /// <param name="simple">True, if the element should preserve its aspect ratio, false if the element should fill its container</param>
    /// <returns>The created element</returns>
    public static Image CreateImage(
        GameObject aParent,
        string aName,
        Sprite aSprite,
        Vector2 topLeft,
        Vector2 aSize,
        Color aColor,
        bool simple = false,
        Shape.UserProps shapeProps = null
    )
    {
        RectTransform rt = CreateRectTransform(aParent, aName, topLeft, aSize);
        Image img = rt.gameObject.AddComponent<Image>();

        // With shape settings the sprite, colour and image type are not applied; the Shape
        // supplies the look.
        if (shapeProps != null) {
            rt.gameObject.AddComponent<Shape>().settings = shapeProps;
        } else {
            img.sprite = aSprite;
            img.color = aColor;

            if (simple)
            {
                img.type = Image.Type.Simple;
                // Simple keeps the aspect ratio; the sliced branch needs a sprite with borders to
                // stretch correctly.
                img.preserveAspect = true;
            }
            else
            {
                img.type = Image.Type.Sliced;
                img.fillCenter = true;
            }
        }

        return img;
    }

    /// <summary>
    /// Creates a white image element that fills its container
    /// </summary>
    public static Image CreateImage(GameObject aParent, string aName, Sprite aSprite, Vector2 topLeft, Vector2 aSize)
    {
        return CreateImage(aParent, aName, aSprite, topLeft, aSize, Color.white);
    }

    /// <summary>
    /// Creates a simple image element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aResName">The resource path to the sprite used by the element</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aColor">The color of th element</param>
    /// <param name="simple">True, if the element should preserve its aspect ratio, false if the element should fill its container</param>
    /// <returns>The created element</returns>
    public static Image CreateImage(
        GameObject aParent,
        string aName,
        string aResName,
        Vector2 topLeft,
        Vector2 aSize,
        Color aColor,
        bool simple
    )
    {
        return CreateImage(aParent, aName, GetResourceSprite(aResName, "Sprites/Main/Elements/Buttons"), topLeft, aSize, aColor, simple, null);
    }

    /// <summary>
    /// Gets sprite from Prefabs/Resources or a SpriteAtlas
    /// </summary>
    /// <param name="aResName">The name of the sprite according to PROJECT/Prefabs/Resources/*aResName*</param>
    /// <param name="spriteAtlasName">If the aResName has not been found, then here the name of the SpriteAtlas can be clarified</param>
    /// <returns></returns>
    public static Sprite GetResourceSprite(string aResName, string spriteAtlasName = "Sprites/Main/Elements/Buttons")
    {
        // A top-level Resources path is tried first; otherwise all sprites under the atlas path
        // are loaded and matched by name. Returns null when neither finds it.
        Sprite retSprite = UnityEngine.Resources.Load<Sprite>(aResName);
        if (retSprite == null)
        {
            var spriteAtlasParts = UnityEngine.Resources.LoadAll<Sprite>(spriteAtlasName);
            foreach (var sp in spriteAtlasParts)
            {
                if (sp.name == aResName)
                {
                    retSprite = sp;
                    break;
                }
            }
        }
        return retSprite;
    }

    /// <summary>
    /// Creates a button element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aText">Text</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aColor">The color of th element</param>
    /// <param name="aSprite">The element's sprite</param>
    /// <param name="maxFontSize">The maximum font size</param>
    /// <param name="aAlignment">Text alignment</param>
    /// <param name="onButtonClick">Called at mousedown</param>
    /// <param name="aPictureName">if not empty, then instead of Button-Class PictureButton-Class is used</param>
    /// <returns>The created element</returns>
    public static Button CreateButton(
        GameObject aParent,
        string aName,
        string aText, 
        Vector2 topLeft, 
        Vector2 aSize, 
        bool withSpeakButton,
        bool withPictureButton,
        int maxFontSize,
        TextAnchor aAlignment,
        Color aColor, 
        bool shaddow,
        Sprite aSprite,
        UnityAction onButtonClick,
        string aPictureName
    )
    {
        if (aSprite == null) {
            // With no sprite given, the shadowed style uses the other background sprite.
            aSprite = shaddow ? TextParser.Instance.headAppBgButtonsH : TextParser.Instance.headAppBgElements;
        }

        Image bgImage = CreateImage(aParent, aName, aSprite, topLeft, aSize, 
            aColor, false);

        Button btn;

        // is added extra button, to search for alternate images?
        if (!String.IsNullOrEmpty(aPictureName))
        {
            btn = bgImage.gameObject.AddComponent<APHAPictureButton>();
            (btn as APHAPictureButton).pictureName = aPictureName;
        }
        else
        {
            btn = bgImage.gameObject.AddComponent<Button>();
        }

        ColorBlock cb = btn.colors;
        cb.normalColor = aColor;
        cb.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
        btn.colors = cb;

        if (!string.IsNullOrEmpty(aText))
        {
            Vector2 textPos = new Vector2(3, 3);
            // The text is inset 3 units on each side; the shadowed style takes another 10 from the
            // size.
            Vector2 textSize = aSize - (2 * textPos);
            if (shaddow) {
                textSize = textSize - new Vector2(10, 10);
            }

            CreateText(
                bgImage.gameObject, "ButtonText", aText, textPos, textSize,
                withSpeakButton, withPictureButton, maxFontSize, aAlignment, FontStyle.Normal, false, aPictureName
	        );
        }

        if (onButtonClick != null) {
            btn.onClick.AddListener(onButtonClick);
        }

        return btn;
    }

    /// <summary>
    /// Creates a HeadAppButton button element without BACK-Button-Color
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aText">Text</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aColor">The color of th element</param>
    /// <param name="aSprite">The element's sprite</param>
    /// <param name="maxFontSize">The maximum font size</param>
    /// <param name="aAlignment">Text alignment</param>
    /// <param name="onButtonClick">Called at mousedown</param>
    /// <param name="aPictureName">if not empty, then instead of Button-Class PictureButton-Class is used</param>
    /// <returns>The created element</returns>
    public static HeadAppButton CreateHeadAppButton(
        GameObject aParent,
        string aName,
        string aText,
        Vector2 topLeft,
        Vector2 aSize,
        bool withSpeakButton,
        bool withPictureButton,
        int maxFontSize,
        TextAnchor aAlignment,
        Color aColor,
        bool shaddow,
        Sprite aSprite,
        UnityAction onButtonClick,
        string aPictureName = null
    )
    {
        if (aSprite == null)
        {
            aSprite = shaddow ? TextParser.Instance.headAppBgButtonsH : TextParser.Instance.headAppBgElements;
        }

        // These shape settings make CreateImage skip the sprite resolved above.
        Shape.UserProps shapeProps = new Shape.UserProps();
        shapeProps.roundness = 5f;
        shapeProps.outlineSize = 2f;

        Image bgImage = CreateImage(aParent, aName, aSprite, topLeft, aSize,
            aColor, false, shapeProps);

        Button btn;

        // is added extra button, to search for alternate images?
        if (!String.IsNullOrEmpty(aPictureName))
        {
            btn = bgImage.gameObject.AddComponent<APHAPictureButton>();
            (btn as APHAPictureButton).pictureName = aPictureName;
        }
        else
        {
            btn = bgImage.gameObject.AddComponent<HeadAppButton>();
        }

        HABranding.BrandSelectable(btn);

        if (!string.IsNullOrEmpty(aText))
        {
            Vector2 textPos = new Vector2(3, 3);
            Vector2 textSize = aSize - (2 * textPos);

            CreateText(
                bgImage.gameObject, "ButtonText", aText, textPos, textSize,
                withSpeakButton, withPictureButton, maxFontSize, aAlignment, FontStyle.Normal, false, aPictureName
            );
        }

        if (onButtonClick != null)
        {
            btn.onClick.AddListener(onButtonClick);
        }

        // With a picture name the component is an APHAPictureButton, which is a HeadAppButton too.
        return (HeadAppButton)(object)btn;
    }

    /// <summary>
    /// Creates a TMP button element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aText">Text</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aColor">The color of th element</param>
    /// <param name="aSprite">The element's sprite</param>
    /// <param name="maxFontSize">The maximum font size</param>
    /// <param name="aAlignment">Text alignment</param>
    /// <param name="onButtonClick">Called at mousedown</param>
    /// <param name="aPictureName">if not empty, then instead of Button-Class PictureButton-Class is used</param>
    /// <returns>The created element</returns>
    public static Button CreateButtonTMP(
        GameObject aParent,
        string aName,
        string aText,
        Vector2 topLeft,
        Vector2 aSize,
        bool withSpeakButton,
        bool withPictureButton,
        int maxFontSize,
        TextAlignmentOptions aAlignment,
        Color aColor,
        bool shaddow,
        Sprite aSprite,
        UnityAction onButtonClick,
        string aPictureName
    )
    {
        if (aSprite == null)
        {
            aSprite = shaddow ? TextParser.Instance.headAppBgButtonsH : TextParser.Instance.headAppBgElements;
        }

        Image bgImage = CreateImage(aParent, aName, aSprite, topLeft, aSize,
            aColor, false);

        Button btn;

        // is added extra button, to search for alternate images?
        if (!String.IsNullOrEmpty(aPictureName))
        {
            btn = bgImage.gameObject.AddComponent<APHAPictureButton>();
            (btn as APHAPictureButton).pictureName = aPictureName;
        }
        else
        {
            btn = bgImage.gameObject.AddComponent<Button>();
        }

        ColorBlock cb = btn.colors;
        cb.normalColor = aColor;
        cb.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
        btn.colors = cb;

        if (!string.IsNullOrEmpty(aText))
        {
            // The layout group takes over the label's size and position, so the zero position and
            // 1x1 size passed below are placeholders that get replaced.
            VerticalLayoutGroup vertLay = bgImage.gameObject.AddComponent<VerticalLayoutGroup>();
            vertLay.childControlWidth = true;
            vertLay.childControlHeight = true;
            vertLay.padding.left = 10;
            vertLay.padding.top = 10;
            vertLay.padding.right = shaddow ? 20 : 10;
            vertLay.padding.bottom = shaddow ? 20 : 10;

            CreateTMP(
                bgImage.gameObject, "Button Text", aText, Vector2.zero, Vector2.one,
                withSpeakButton, withPictureButton, maxFontSize, aAlignment, FontStyles.Normal, false, aPictureName
            );
        }

        if (onButtonClick != null)
        {
            btn.onClick.AddListener(onButtonClick);
        }

        return btn;
    }

    /// <summary>
    /// Creates a button element based of HeadAppbutton-ButtonDescription
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aButtonDescription">The APHA description</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <returns>The created element</returns>
    public static HeadAppButton CreateHeadAppButton(
        GameObject aParent,
        string aName,
        HeadAppButton.ButtonDescription aButtonDescription,
        Vector2 topLeft,
        Vector2 aSize
    )
    {
        // Loads the button prefab from Resources; it must carry a HeadAppButton component.
        GameObject btnGo = (GameObject)GameObject.Instantiate(UnityEngine.Resources.Load("Prefabs/Main/White Button") as GameObject,
            aParent.transform);
        btnGo.name = aName;
        HeadAppButton btn = btnGo.GetComponent<HeadAppButton>();
        btn.buttonDescription = aButtonDescription;

        RectTransform rt = btnGo.GetComponent<RectTransform>();
        rt.SetPosition(topLeft);
        rt.SetSize(aSize);

        AutoContinueButton continueButton = btnGo.GetComponent<AutoContinueButton>();

        return btn;
    }

    /// <summary>
    /// Creates a input field element
    /// </summary>
    /// <param name="aParent">The element's parent</param>
    /// <param name="aName">The element's name</param>
    /// <param name="aText">Initial text</param>
    /// <param name="aPlaceholderText">Place holder text</param>
    /// <param name="topLeft">Position of the topLeft corner of the element</param>
    /// <param name="aSize">Size of the element</param>
    /// <param name="aMaxFontSize">The maximum font size</param>
    /// <returns>The created element</returns>
    public static InputField CreateInputField(
        GameObject aParent,
        string aName,
        string aText,
        string aPlaceholderText,
        Vector2 topLeft, 
        Vector2 aSize, 
        int maxFontSize
    )
    {
        Image bgImage = CreateImage(aParent, aName, TextParser.Instance.headAppBgElements, topLeft, aSize, Color.white, false);
        InputField inputField = bgImage.gameObject.AddComponent<InputField>();

        inputField.textComponent = CreateText(
            bgImage.gameObject, aName + "Text", aText, new Vector2(3, 3), aSize - new Vector2(6, 6),
            false, false, maxFontSize, TextAnchor.MiddleLeft, FontStyle.Normal, false, null
        );
        // Rich text is off so typed characters such as angle brackets are not read as tags.
        inputField.textComponent.supportRichText = false;

        inputField.placeholder = CreateText(
            bgImage.gameObject, aName + "Placeholder", aPlaceholderText, new Vector2(3, 3), aSize - new Vector2(6, 6), 
            false, false, maxFontSize, TextAnchor.MiddleLeft, FontStyle.Italic, false, null
        );
        Text inputFieldPlaceholderText = inputField.placeholder.gameObject.GetComponent<Text>();
        inputFieldPlaceholderText.color = new Color32(50, 50, 50, 128);
        inputFieldPlaceholderText.supportRichText = false;

        inputField.text = aText;
        
        return inputField;
    }

    /// <summary>
    /// //http://docs.unity3d.com/ScriptReference/Font-characterInfo.html
    /// https://docs.unity3d.com/ScriptReference/SystemFont.GetMaxCharSize.html?_ga=2.261878325.346498406.1530616721-342601879.1524312294
    /// </summary>
    /// <param name="aChar"></param>
    /// <param name="aFont"></param>
    /// <param name="aTextFontSize"></param>
    /// <param name="updatedTextFontSize"></param>
    /// <returns></returns>
    public static CharacterInfo GetCharInfo(char aChar, Font aFont, int aTextFontSize, out int updatedTextFontSize)
    {
        updatedTextFontSize = aTextFontSize;

        // Look for a char of the same font size
        foreach (CharacterInfo charInfo_2Font in aFont.characterInfo)
        {
            if ((charInfo_2Font.index == aChar) && (charInfo_2Font.size == aTextFontSize)) {
                return charInfo_2Font;
            }
        }

        // No char was found with the same font size
        // Search between 9 and (updatedTextFontSize + maxDiff) font sizes available (otherwise chars are illegible)
        for (int maxDiff = 1; aTextFontSize - maxDiff > 9; maxDiff++)
        {
            int tempFs = aTextFontSize + maxDiff;
            foreach (CharacterInfo charInfo_2Font in aFont.characterInfo)
            {
                if ((charInfo_2Font.index == aChar) && (charInfo_2Font.size == tempFs))
                {
                    updatedTextFontSize = tempFs;
                    return charInfo_2Font;
                }
            }

            tempFs = aTextFontSize - maxDiff;
            foreach (CharacterInfo charInfo_2Font in aFont.characterInfo)
            {
                if ((charInfo_2Font.index == aChar) && (charInfo_2Font.size == tempFs))
                {
                    updatedTextFontSize = tempFs;
                    return charInfo_2Font;
                }
            }
        }

        // With nothing found a default CharacterInfo is returned with advance 0, which makes the
        // letter button width 0.
        return new CharacterInfo();
    }

    /// <summary>
    /// https://answers.unity.com/questions/61784/how-to-get-the-width-and-height-of-a-ui-text.html
    /// </summary>
    /// <param name="aText"></param>
    /// <returns></returns>
    public static Vector2 GetTextDimensions(Text aText) {
        RectTransform txtRectTransform = aText.gameObject.GetComponent<RectTransform>();
        Vector2 txtRectTransformOldSize = txtRectTransform.sizeDelta;

        ContentSizeFitter csf = aText.gameObject.GetComponent<ContentSizeFitter>();
        // A fitter made only for measuring is removed again; an existing one gets its old modes
        // back.
        bool newFitter = csf == null;
        if (newFitter)
        {
            csf = aText.gameObject.AddComponent<ContentSizeFitter>();
        }

        ContentSizeFitter.FitMode oldHorFit = csf.horizontalFit;
        ContentSizeFitter.FitMode oldVerFit = csf.verticalFit;

        csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        // A forced layout pass lets the fitter write the preferred size before it is read.
        Canvas.ForceUpdateCanvases();

        Vector2 res = txtRectTransform.sizeDelta;
        csf.horizontalFit = oldHorFit;
        csf.verticalFit = oldVerFit;

        if (newFitter)
        {
            UnityEngine.Object.Destroy(csf);
        }

        // The old size is restored, so measuring leaves the layout unchanged.
        txtRectTransform.sizeDelta = txtRectTransformOldSize;
        return res;
    }

    /// <summary>
    /// Creates RectTransform, Image and Button componend for a given letter
    /// </summary>
    /// <param name="aParent">Parent component</param>
    /// <param name="aLetter">Letter to write</param>
    /// <param name="aButtonName">Button name</param>
    /// <param name="aTopLeft">Position</param>
    /// <param name="aFont">Font component</param>
    /// <param name="aTextFontSize">Font size</param>
    /// <param name="aButtonHeight">Button height</param>
    /// <param name="aButtonWidth">Returns the calculated width for the char appended to the aButtonHeight value</param>
    /// <param name="onButtonClick">Will be executed when button touched</param>
    /// <param name="newTextFontSize">The adjusted font size</param>
    /// <returns>Image component</returns>
    public static Image CreateLetterImage(GameObject aParent, char aLetter, string aButtonName, Vector2 aTopLeft, Font aFont,
        int aTextFontSize, float aButtonHeight, out int aButtonWidth, UnityAction onButtonClick, 
        out int newTextFontSize)
    {
        CharacterInfo aLetterInfo = HA_UI_Helpers.GetCharInfo(aLetter, aFont, aTextFontSize, out newTextFontSize);
        // The button width equals the glyph advance at the adjusted size.
        aButtonWidth = aLetterInfo.advance;

        Vector2 buttonSize = new Vector2(aButtonWidth, aButtonHeight);

        RectTransform bgRT = CreateRectTransform(aParent, aButtonName, aTopLeft, buttonSize);
        Image bgImage = bgRT.gameObject.AddComponent<Image>();
        bgImage.color = Color.white;

        if (onButtonClick != null)
        {
            Button btn = bgRT.gameObject.AddComponent<Button>();
            ColorBlock cb = btn.colors;
            cb.normalColor = Color.white;
            cb.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
            btn.colors = cb;
            btn.onClick.AddListener(onButtonClick);
        }
        // A space gets a blank tile without a label.
        if (aLetter != ' ')
        {
            CreateText(
                            bgImage.gameObject, "LetterButtonText", aLetter.ToString(), Vector2.zero, buttonSize,
                            false, false, newTextFontSize, TextAnchor.MiddleCenter
		    );
        }
        return bgImage;
    }

    /// <summary>
    /// Positions the Speak Button to the Right and the Pictrure-Button to the left border
    /// </summary>
    /// <param name="aText"></param>
    public static void MoveButtonsToTextBorders(Text aText) {
        // Inactive children are included because picture buttons start hidden.
        Button[] speakButtons = aText.gameObject.GetComponentsInChildren<Button>(true);
        Button speakButton = null;
        Button pictButton = null;
        for (int tmp = 0; tmp < speakButtons.Length; tmp++) {
            if(speakButtons[tmp].gameObject.name == SPEAK_BUTTON_NAME) {
                speakButton = speakButtons[tmp];
            }
            if (speakButtons[tmp].gameObject.name == PICTURE_BUTTON_NAME) {
                pictButton = speakButtons[tmp];
            }
        }

        if (speakButton != null || pictButton != null) {
            RectTransform tempRt = aText.gameObject.GetComponent<RectTransform>();
            // Both buttons are square with the text height as side, capped at MAX_BTN_SIZE.
            float speakButtonSize = tempRt.sizeDelta.y;
            if (speakButtonSize > MAX_BTN_SIZE) {
                speakButtonSize = MAX_BTN_SIZE;
            }
            if(speakButton != null) {
                RectTransform tempRt2 = speakButton.gameObject.GetComponent<RectTransform>();
                tempRt2.anchoredPosition = new Vector2(tempRt.sizeDelta.x - speakButtonSize, 0);
                tempRt2.sizeDelta = new Vector2(speakButtonSize, speakButtonSize);
            }

            if (pictButton != null) {
                RectTransform tempRt2 = pictButton.gameObject.GetComponent<RectTransform>();
                // y is negative, so this puts the picture button at the bottom-left corner of the
                // text.
                tempRt2.anchoredPosition = new Vector2(0, -tempRt.sizeDelta.y + speakButtonSize);
                tempRt2.sizeDelta = new Vector2(speakButtonSize, speakButtonSize);
            }
        }
    }

    /// <summary>
    /// Separates the word into word part and image part. The image part is placed between two (DO_NOT_SCREEN_START_MARKER, DO_NOT_SCREEN_END_MARKER).
    /// If there is a image part, then the word part is the word part in the source without the image part in between (DO_NOT_SCREEN_START_MARKER, DO_NOT_SCREEN_END_MARKER).
    /// The word's part will be dissolved.
    /// If there is no image part, then both parts contain the same as the source.
    /// </summary>
    /// <param name="textToDivide">String containing the APHA information</param>
    /// <param name="wordPart">Returns the part with dissolved dissolved image part</param>
    /// <param name="imagePart">Returns the image part</param>
    public static void DivideIntoWordAndImagepart(string textToDivide, out string wordPart, out string imagePart) {
        wordPart = textToDivide;
        imagePart = textToDivide;

        // wenn es einen Imageanteil gibt, dann steht der Imagetext immer zwischen zw.markern, der wortanteil ist dann eben der rest :-)
        if(!string.IsNullOrEmpty(textToDivide)) {
            int startM = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_START_MARKER);
            int endM = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_END_MARKER);
            // The end marker must begin at least three characters after the start, so the image
            // part is never empty; both markers are treated as two characters wide. Example:
            // "ab[[cat]]" with markers at 2 and 7 gives imagePart "cat" and wordPart "ab". Only
            // the first marker pair is used.
            if (startM > -1 && endM > startM + 2) {
                // imagepart extract
                imagePart = textToDivide.Substring(startM + 2, endM - startM - 2);

                // wordpart remove
                wordPart = textToDivide.Remove(startM, endM - startM + 2);
            }
        }
    }

    /// <summary>
    /// Informs if the word has imagepart or not.
    /// If there is a image part, then the word part is the word part in the source without the image part in between (DO_NOT_SCREEN_START_MARKER, DO_NOT_SCREEN_END_MARKER).
    /// The word's part will be dissolved.
    /// </summary>
    /// <param name="textToDivide">String containing the APHA information</param>
    /// <returns>Returns true if the word has a imagepart</returns>
    public static bool WordHasImagepart(string textToDivide) {
        if(string.IsNullOrEmpty(textToDivide))
            return false;

        int startM = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_START_MARKER);
        int endM = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_END_MARKER);
        // Must stay identical to the condition in DivideIntoWordAndImagepart, otherwise this check
        // and the split disagree about which texts have an image part.
        return startM > -1 && endM > startM + 2;
    }

    /// <summary>
    /// Adds a "Stop"-Button to the button
    /// </summary>
    /// <param name="parentBtn">The button to add the stop button</param>
    /// <param name="onStopClick">Function to execute when button is touched</param>
    /// <param name="posShift">Shifts the Stop-Button. (0, 0) ist Up-Left</param>
    /// <param name="stopAtLeftBorder">Should Stop-Button be placed left or right of button</param>
    /// <param name="stopOutside">Stop-Button will be placed at the left and not at the (parent) button</param>
    /// <param name="stopBtnSquare">Size of Stop-Button</param>
    /// <returns></returns>
    public static Button AddStopToButton(GameObject parentBtn, UnityAction onStopClick, Vector2 posShift, bool stopAtLeftBorder = true, bool stopOutside = false, int stopBtnSquare = -1)
    {
        if (parentBtn == null)
        {
            return null;
        }

        // The parent must have a child named "AutoContinue Overlay"; the stop button takes its
        // height as the side length.
        RectTransform rt = parentBtn.transform.Find("AutoContinue Overlay").GetComponent<RectTransform>();
        Vector2 stopBtnSize = new Vector2(rt.sizeDelta.y, rt.sizeDelta.y);
        if (stopBtnSize == Vector2.zero)
        {
            // A zero sizeDelta means the overlay stretches with its anchors, so its real rect
            // height is used instead.
            stopBtnSize = new Vector2(rt.rect.height, rt.rect.height);
        }
        Vector2 finalPos = Vector2.zero;

        Vector2 finalsize;
        if (stopBtnSquare == -1)
        {
            finalsize = stopBtnSize;
        }
        else
        {
            finalsize = new Vector2(stopBtnSquare, stopBtnSquare);
            // A custom size is aligned to the bottom of the overlay height.
            finalPos = new Vector2(0, stopBtnSize.y - stopBtnSquare);
        }

        // Calculations leading to stop button position
        Vector2 tempPos = Vector2.zero;
        if (stopOutside)
        {
            if (stopAtLeftBorder)
            {
                // Outside placement moves the button by its own width plus the shift, past the
                // edge.
                tempPos.x -= finalsize.x + posShift.x;
            }
            else
            {
                tempPos.x += finalsize.x + posShift.x;
            }
        }
        finalPos += posShift + tempPos;
        if (!stopAtLeftBorder)
        {
            // At the right border, the button's right edge meets the overlay's right edge.
            finalPos += new Vector2(rt.sizeDelta.x - finalsize.x, 0);
        }

        Button retButton = null;

        retButton = HA_UI_Helpers.CreateButton(parentBtn, "StopBtn", null, finalPos, finalsize, false, false, 10, TextAnchor.MiddleCenter,
            Color.white, false, GetResourceSprite("Stop_Sign", "Sprites/Main/Elements/Buttons"), () =>
            {
                // The stop button hides itself after running the callback.
                onStopClick();
                retButton.gameObject.SetActive(false);
            }, null);

        ColorBlock cb = retButton.colors;
        cb.normalColor = new Color32(0, 0, 0, 32);
        cb.highlightedColor = Color.red;
        retButton.colors = cb;

        return retButton;
    }

    /// <summary>
    /// Adds the AutoContinueButton-component at the button
    /// </summary>
    /// <param name="toBtn">The button to extend</param>
    /// <param name="fillRadial">Should radial fill overlay be shown</param>
    /// <param name="withStopBtn">Should there be stop button?</param>
    /// <param name="stopBtnSize">Size of stop-button</param>
    /// <param name="stopBtnAtLeftBorder">Should Stop-Button be placed left or right of button</param>
    /// <returns></returns>
    public static AutoContinueButton AddAutoContinueToButton(GameObject toBtn, bool fillRadial, bool withStopBtn = true, int stopBtnSize = 50, bool stopBtnAtLeftBorder = true)
    {
        AutoContinueButton autoContBtn = toBtn.GetComponent<AutoContinueButton>();
        if (autoContBtn == null)
        {
            autoContBtn = toBtn.AddComponent<AutoContinueButton>();
        }
        autoContBtn.fillRadial = fillRadial;
        autoContBtn.withStopButton = withStopBtn;
        autoContBtn.stopBtnSize = stopBtnSize;
        autoContBtn.stopAtLeftBorder = stopBtnAtLeftBorder;
        // The component is added disabled.
        autoContBtn.enabled = false;

        return autoContBtn;
    }

    /// <summary>
    /// Shakes the inputfield after a plausibility check.
    /// </summary>
    /// <param name="rtIF">Transform of the inputfield to shake</param>
    /// <returns></returns>
    public static IEnumerator ShakeInputfield(RectTransform rtIF)
    {
        // remember start position
        Vector2 startPos = rtIF.anchoredPosition;

        // Three cycles; each goes right 0 to 8, back to -8, then toward 0 in steps of 2 units, one
        // frame per step.
        for (int shakeCount = 0; shakeCount < 3; shakeCount++)
        {
            // shake around start position
            for (int shakeIdx = 0; shakeIdx < 5; shakeIdx++)
            {        
                rtIF.anchoredPosition = new Vector2(startPos.x + shakeIdx * 2, startPos.y);
                yield return new WaitForEndOfFrame();
            }
            for (int shakeIdx = 3; shakeIdx > -5; shakeIdx--)
            {
                rtIF.anchoredPosition = new Vector2(startPos.x + shakeIdx * 2, startPos.y);
                yield return new WaitForEndOfFrame();
            }
            for (int shakeIdx = -3; shakeIdx < 0; shakeIdx++)
            {                
                rtIF.anchoredPosition = new Vector2(startPos.x + shakeIdx * 2, startPos.y);
                yield return new WaitForEndOfFrame();
            }
        }
        // reset start position
        rtIF.anchoredPosition = startPos;
    }

    /// <summary>
    /// Returns a color within given range (0-1)
    /// </summary>
    /// <param name="fromColor">Start color</param>
    /// <param name="toColor">End color</param>
    /// <param name="portion">Anteil between (0-1)</param>
    /// <returns></returns>
    private static Color ColorPortionBetween(Color fromColor, Color toColor, float portion)
    {
        // Values above 1 are read as percentages. Example: 40 becomes 0.4. Values up to 1 are kept
        // as fractions.
        if (portion > 1)
        {
            portion /= 100;
        }
        portion = Mathf.Clamp01(portion);

        toColor.r = fromColor.r + ((toColor.r - fromColor.r) * portion);
        toColor.g = fromColor.g + ((toColor.g - fromColor.g) * portion);
        toColor.b = fromColor.b + ((toColor.b - fromColor.b) * portion);
        toColor.a = fromColor.a + ((toColor.a - fromColor.a) * portion);
        return toColor;
    }

    /// <summary>
    /// Creates a image not simple image with the given color gradient for the points given to symbolise progress. Its size represents relative proportion between currentPoints and max points
    /// an is ordered so that the progress is indicated;
    /// </summary>
    /// <param name="aParent">RectTransform of the Gameobject which should contain the image - MUST NOT BE NULL</param>
    /// <param name="positivePoints">the maximum of the positive points possibel to achieve; Can be set to 0 if only negative values are used - will result in two options:
    /// until current 0 all points will be red, and after that oscillating to yellow. posible values: MIN 0</param>
    /// <param name="negativePoints">the maximum of the negative points possibel to achieve; Can be set to 0 if there are no negative values - the above described will not happen. posible values: can be set as negative - where it is interpreted as the same as setted positive. min -abs(0) , max abs(0)</param>
    /// <param name="currentPoints">the current amount of points; determines progress. positive = between starting color and green when good performance</param>
    /// <param name="horizontal">direction of the indicator; defines if arrangment is changed to horizontal or vertical arrangment. horizontal = true, otherwise vertical - and above description computes respectively</param>
    public static void DrawColorGradientProgressIndicator(RectTransform aParent, int positivePoints, int negativePoints, int currentPoints, bool horizontal)
    {
        // A negative count is treated as its absolute value, so -5 and 5 mean the same.
        negativePoints = Mathf.Abs(negativePoints);

        // parameter conditions not given
        if (aParent == null || positivePoints < 0 || negativePoints < 0 || (positivePoints + negativePoints) == 0)
        {
            return;
        }

        // input plausibility in view of min & max
        if (currentPoints > positivePoints)
        {
            currentPoints = positivePoints;
        }
        if (currentPoints < -negativePoints)
        {
            currentPoints = -negativePoints;
        }

        // parameters have changed or progress has not taken place yet and there is nothing to display (same as positive == 0), now remove existing and create anew according to new/old parameters
        if (progressIndicatorLastParent != aParent || currentPoints == 0 )
        {
            progressIndicatorLastParent = aParent;
            foreach (RectTransform child in aParent)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            progressIndicatorImage = null;
        }

        // there are no points currently, so no colours at all will be displayed
        if (currentPoints == 0)
        {
            return;
        }

        Vector2 parentSize = aParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float combPoints = positivePoints + negativePoints;
        Vector2 imageSize = parentSize;
        Vector2 posDiff = Vector2.zero;
        if (horizontal)
        {
            // One point's share of the length. Example: width 300 with 10 positive and 5 negative
            // points gives 20 per point.
            imageSize.x = imageSize.x / combPoints;
        }
        else
        {
            imageSize.y = imageSize.y / combPoints;
        }

        Vector2 negativeSectionSize = (parentSize * (float)negativePoints) / combPoints;
        Vector2 positiveSectionSize = (parentSize * ((float)positivePoints)) / combPoints;

        // determine colour und sector via reached progress
        float relativeProgressPercentage;
        Color startColor;
        Color defaultTargetColor;
        
        // if current is > 0 then there will be no red
        if (currentPoints > 0)
        {
            relativeProgressPercentage = ((float)currentPoints) / (float)positivePoints;
            if (horizontal)
            {
                startColor = Color.yellow;
                defaultTargetColor = Color.green;
                imageSize.x = imageSize.x * currentPoints;
                // Positive progress grows rightward from where the negative section ends. Example:
                // 5 negative points at 20 each start at x 100.
                posDiff.x = negativeSectionSize.x;
            }
            else
            {
                startColor = Color.yellow;
                defaultTargetColor = Color.green;
                imageSize.y = imageSize.y * currentPoints;
                // Vertically, positive progress fills up from the bottom of the positive section,
                // which sits above the negative one.
                posDiff.y = positiveSectionSize.y - imageSize.y;
            }
            // The end colour moves from yellow toward green with progress; at full progress it is
            // green.
            defaultTargetColor = ColorPortionBetween(startColor, defaultTargetColor, relativeProgressPercentage);
        }
        else
        // if current is < 0 then there will be no green at all
        {
            relativeProgressPercentage = ((float)(-currentPoints)) / (float)negativePoints;
            if (horizontal)
            {
                startColor = Color.red;
                defaultTargetColor = Color.yellow;
                imageSize.x = imageSize.x * -currentPoints;
                // Negative progress grows leftward from the zero point.
                posDiff.x = negativeSectionSize.x - imageSize.x;
            }
            else
            {
                startColor = Color.red;
                defaultTargetColor = Color.yellow;
                imageSize.y = imageSize.y * -currentPoints;
                posDiff.y = positiveSectionSize.y;
            }
            // The start colour moves from yellow toward red as negative points grow.
            startColor = ColorPortionBetween(defaultTargetColor, startColor, relativeProgressPercentage);
        }

        // color determined, now determine start position via determined x, then else above
        Sprite colorMapSprite = TextureFunctions.GetSprite(
            TextureFunctions.CreateColorGradient(startColor, defaultTargetColor, horizontal));

        if (progressIndicatorImage == null)
        {
            progressIndicatorImage = CreateImage(aParent.gameObject, "ProgressIndicator",
                colorMapSprite, posDiff, imageSize, Color.white, true);
            progressIndicatorImage.preserveAspect = false;
        }
        else
        {
            RectTransform imgRT = progressIndicatorImage.gameObject.GetComponent<RectTransform>();
            imgRT.SetSize(imageSize);
            imgRT.SetPosition(posDiff);
            progressIndicatorImage.sprite = colorMapSprite;
        }
    }

    /// <summary>
    /// Static state shared by every bar: only one progress indicator can be managed at a time.
    /// </summary>
    private static RectTransform progressIndicatorLastParent = null;
    private static Image progressIndicatorImage = null;
}
