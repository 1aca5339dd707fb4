/*
 * Drives one card of a memory-style game on a Unity UI canvas. InitializeImage builds either a
 * deck (stack) card that shows a group name and a deck counter, or a table card with a back
 * sprite, pointer handlers and a hidden round button. A click on a table card arms a flip by
 * setting flipDestinationSprite. Update then animates a one-second Y rotation, swaps the sprite
 * halfway through and sets the final card state. Shared state on VIMEDataSaver.instance (DS),
 * namely cardIsRotating, cardIsInEvaluation and roundBtnScript, blocks clicks while another card
 * is busy. Callbacks given at initialization report visible, clicked and round-button events back
 * to the caller.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

public class VIMECardScript : MonoBehaviour
{
    string cardDeck = "carddeck";
    string spritesDir = "Sprites/VIME/";
    Sprite backSprite;
    Sprite hoverSprite;
    Sprite stackSprite;
    Sprite emptySprite;

    /// <summary>
    /// Loaded from the roundButton resource folder; rbHover and rbUp index the hover and idle
    /// looks, and rbClicked indexes the pressed look.
    /// </summary>
    Sprite[] roundBtnSprites;
    const int rbHover = 2;
    const int rbUp = 3;
    int rbClicked;

    Sprite[] catSprites;

    RectTransform theImageRT;
    Image theImage;
    GameObject colorFrame;
    VIMECard card;
    Image colorFrameImg;
    TextMeshProUGUI groupName;
    TextMeshProUGUI deckNoText;

    /// <summary>
    /// Coroutine started by Update each time a flip ends on a face sprite, so the caller can react
    /// once the card is visible.
    /// </summary>
    Func<VIMECardScript, IEnumerator> visibleAction = null;
    Action<VIMECardScript> clickedAction = null;
    Action<VIMECardScript> roundBtnClickedAction = null;

    string[] catNames;
    /// <summary>
    /// Counts completed flips to a face; ReplaceCard resets it to zero.
    /// </summary>
    public int numTurns;

    Vector2 imgSize;
    public int deckNo;
    public int scriptPosIdx;

    public GameObject roundBtn;
    Image roundBtnImg;
    RectTransform roundBtnImgRT;
    bool pointerOnRoundBtn = false;

    const float btnSizePercent = 0.35f;
    const float btnPosPercent = 1.05f;

    Transform panelAtGLG;
    Rigidbody2D rb2D;

    /// <summary>
    /// Update resets lerpStart and lerpEnd at the start of every flip, so this initial 180 matters
    /// only before the first flip.
    /// </summary>
    float lerpEnd = 180f;   // number of degree to rotate
    const float flipDuration = 1f;    // seconds for fipping
    Sprite flipDestinationSprite;
    private float lerpStart;  // lerping will move yRotation from lerpStart to lerpEnd
    private float currentLerpTime;

    /// <summary>
    /// Loads the four card-deck sprites from Sprites/VIME/carddeck (e.g. carddeck_back) and all
    /// round-button sprites, so InitializeImage can use them later.
    /// </summary>
    void Awake()
    {
        string cardDeckDir = spritesDir + cardDeck;
        backSprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_back", cardDeckDir);
        hoverSprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_hover", cardDeckDir);
        emptySprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_empty", cardDeckDir);
        stackSprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_stack", cardDeckDir);
        roundBtnSprites = Resources.LoadAll<Sprite>(spritesDir + "roundButton");
    }

    /// <summary>
    /// The setter changes only visuals, and only when category is 0 or more: a stack card
    /// (idxAtCategory -1) gets its group name, a visible card gets its picture, and the frame
    /// colour and deck counter follow the category. The card state itself is left as it is.
    /// </summary>
    public VIMECard Card
    {
        get { return card; }
        set
        {
            card = value;

            if (card.category > -1)
            {
                if (card.idxAtCategory == -1)
                {
                    // Stack cards just get a group name
                    if (groupName != null)
                        groupName.text = catNames[card.category];
                }
                else
                {
                    // We are on a normal card - show its picture if visible
                    if (card.cardState == VIMECard.CardState.visible)
                    {
                        SetImageSprite(theImage, catSprites[card.idxAtCategory]);
                    }
                }

                if (colorFrameImg != null)
                    colorFrameImg.color = VIMEConst.GroupColors[card.category];

                // Reads like "3/8" for deckNo 3 on a level with 8 cards on the deck.
                if (deckNoText != null)
                    deckNoText.text = deckNo + "/" + DS.LevelDescription.numCardsOnDeck;
            }
        }
    }

    VIMEDataSaver DS
    {
        get { return VIMEDataSaver.instance; }
    }

    /// <summary>
    /// Stores the callbacks, reads the card size and optionally adds a coloured frame. It then
    /// branches: deck cards get the stack sprite, a group name and a counter, and return early; all
    /// other cards get their category sprites, pointer triggers and the round button.
    /// </summary>
    public void InitializeImage(VIMECard aCard, int aScriptPosIdx, int aDeckNo, Func<VIMECardScript, IEnumerator> onVisibleAction, Action<VIMECardScript> onClickedAction, Action<VIMECardScript> onRoundBtnClickedAction)
    {
        card = aCard;
        scriptPosIdx = aScriptPosIdx;
        deckNo = aDeckNo;
        visibleAction = onVisibleAction;
        clickedAction = onClickedAction;
        roundBtnClickedAction = onRoundBtnClickedAction;

        theImageRT = GetComponent<RectTransform>();
        imgSize = theImageRT.GetSize();
        // Anchors stretch at once, but size and position are applied only at the end of the frame,
        // through the coroutine.
        StartCoroutine(SetAnchorsToAlignParent(theImageRT, Vector2.zero, imgSize));

        // *** Color Frame
        float frameSzPercent = .95f;
        if (DS.LevelDescription.withFrame && card.category > -1)
        {
            // The frame is 95% of the card. A 200x300 card gets a 190x285 frame, offset 2x11.1 on
            // a stack card or 3x9.9 otherwise.
            Vector2 frameSize = imgSize * frameSzPercent;
            Vector2 framePos;
            if (card.cardState == VIMECard.CardState.deck)
                framePos = imgSize * new Vector2(0.01f, 0.037f);
            else
                framePos = imgSize * new Vector2(0.015f, 0.033f);
            colorFrameImg = HA_UI_Helpers.CreateImage(gameObject, "ColorFrame", "Frame_Pen5_Corner10", framePos, frameSize, VIMEConst.GroupColors[card.category], false);
            colorFrame = colorFrameImg.gameObject;
            StartCoroutine(SetAnchorsToAlignParent(colorFrameImg.gameObject.GetComponent<RectTransform>(), framePos, frameSize));
        }
        else
        {
            colorFrame = null;
            colorFrameImg = null;
        }

        theImage = GetComponent<Image>();
        if (card.cardState == VIMECard.CardState.deck)  // stackCard
        {
            SetImageSprite(theImage, stackSprite);

            // Get all relevant group names
            string gn = TextParser.Instance.GetValue(TextParser.markerGroupResNames, -1);
            // Needs one name per entry of VIMEConst.GroupResNames, in the same order, because
            // category indexes both arrays; a wrong count is only logged.
            catNames = gn.Split(';');
            // simple check of the number of group names
            if (catNames.Length != VIMEConst.GroupResNames.Length)
                Debug.LogError("error at textpool marker " + TextParser.markerGroupResNames + " (number of elements)");

            // StackCard is the only one with a group name
            string groupNameText = string.Empty;
            // A deck card with category -1 gets an empty group name and, through the check below,
            // an empty counter too.
            if (card.category > -1)
                groupNameText = catNames[card.category];
            // Font size is 15% of the card width, i.e. 30 for a 200-wide card; Update recomputes
            // fontSizeMax if the card is resized.
            groupName = HA_UI_Helpers.CreateTMP(gameObject, "GroupName", groupNameText, Vector2.zero, imgSize, false, false, GroupNameFontSize, TextAlignmentOptions.Center, FontStyles.Normal, false, null, true);
            groupName.margin = new Vector4(10f, 10f, 18f, 17f);
            // and a deckNo
            string deckNoString = string.Empty;
            if (groupNameText != string.Empty)
                deckNoString = deckNo + "/" + DS.LevelDescription.numCardsOnDeck;
            deckNoText = HA_UI_Helpers.CreateTMP(gameObject, "DeckNo", deckNoString, Vector2.zero, imgSize, false, false, DeckNoTextFontSize, TextAlignmentOptions.BottomRight, FontStyles.Normal, false, null, true);
            deckNoText.margin = new Vector4(0f, 0f, 15f, 15f);
            StartCoroutine(SetAnchorsToAlignParent(groupName.gameObject.GetComponent<RectTransform>(), Vector2.zero, imgSize));
            StartCoroutine(SetAnchorsToAlignParent(deckNoText.gameObject.GetComponent<RectTransform>(), Vector2.zero, imgSize));
            // Deck cards get neither pointer triggers nor a round button.
            return;
        }

        // Other cards (visible) - set back sprite to conceal card content
        if (colorFrame != null)
            colorFrame.SetActive(false);
        // Pictures for this category, indexed later by idxAtCategory.
        if (card.category > -1)
            catSprites = Resources.LoadAll<Sprite>(spritesDir + VIMEConst.GroupResNames[card.category]);
        else
            catSprites = null;

        // Memorize cards show their picture at once; all others start face down.
        if (card.cardState == VIMECard.CardState.memorize)
            SetImageSprite(theImage, catSprites[card.idxAtCategory]);
        else
            SetImageSprite(theImage, backSprite);

        EventTrigger newTrigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => OnPointerEnter((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => OnPointerExit((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => OnPointerClick((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        // *** Round button to stop a card's rotation
        AddRoundButton(gameObject);
    }

    /// <summary>
    /// Back and hover sprites get a fully saturated main colour as tint. Any other sprite,
    /// including face pictures and round-button sprites, is drawn with white, i.e. untinted.
    /// </summary>
    void SetImageSprite(Image image, Sprite sprite)
    {
        image.sprite = sprite;
        if (sprite == backSprite || sprite == hoverSprite)
            image.color = ColorCalc.SetSaturation(HABranding.mainColor, 1f);
        else
            image.color = Color.white;
    }

    /// <summary>
    /// Both font sizes scale with card width: 15% and 5% give 30 and 10 for a 200-wide card.
    /// </summary>
    int GroupNameFontSize { get { return Mathf.RoundToInt(imgSize.x * 0.15f); } }
    int DeckNoTextFontSize { get { return Mathf.RoundToInt(imgSize.x * 0.05f); } }

    /// <summary>
    /// Stretch anchors and a centred pivot are set immediately; SetSize and SetPosition wait for
    /// the end of the frame.
    /// </summary>
    IEnumerator SetAnchorsToAlignParent(RectTransform rt, Vector2 pos, Vector2 size)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        yield return new WaitForEndOfFrame();
        rt.SetSize(size);
        rt.SetPosition(pos);
    }

    #region card mouse events

    /// <summary>
    /// Swaps back for hover only. Skipped for memorize cards and while any card owns an active
    /// round button (DS.roundBtnScript set).
    /// </summary>
    void OnPointerEnter(PointerEventData data)
    {
        if (card.cardState == VIMECard.CardState.memorize || DS.roundBtnScript != null)
            return;   

        if (theImage.sprite == backSprite)
        {
            SetImageSprite(theImage, hoverSprite);
        }
    }

    void OnPointerExit(PointerEventData data)
    {
        if (card.cardState == VIMECard.CardState.memorize || DS.roundBtnScript != null)
            return;   

        if (theImage.sprite == hoverSprite)
        {
            SetImageSprite(theImage, backSprite);
        }
    }

    /// <summary>
    /// A click is ignored while the pointer is over the round button or another card owns the
    /// active button. It is also ignored if this card is memorized or away, or if any card is
    /// rotating or being evaluated. With this card's round button showing, the click goes to
    /// clickedAction instead of flipping. Otherwise a hovered back flips to the face (emptySprite
    /// when there are no category sprites), and any other sprite flips to hover.
    /// </summary>
    void OnPointerClick(PointerEventData data)
    {
        Debug.Log("OnPointerClick called.");

        if (pointerOnRoundBtn || (DS.roundBtnScript != null && DS.roundBtnScript != this))
            return;  
        if (card.cardState == VIMECard.CardState.memorize || card.cardState == VIMECard.CardState.away || DS.cardIsRotating || DS.cardIsInEvaluation)
            return;   

        DS.lastActionTime = DateTime.Now;

        if (clickedAction != null && roundBtn.activeInHierarchy)
        {
            clickedAction(this);
            return;
        }

        if (theImage.sprite == hoverSprite)
        {
            Sprite destSprite;
            if (catSprites == null)  // card on deck
                destSprite = emptySprite;
            else
                destSprite = catSprites[card.idxAtCategory];
            RotateAndChangeSprite(destSprite);
        }
        else
        {
            RotateAndChangeSprite(hoverSprite);
        }
    }
    #endregion

    #region "round button click and rotation animation" region
    /// <summary>
    /// The button is 35% of the card; its position is 105% of the card size minus the button size.
    /// A 200x300 card gives a 70x105 button at 140x210. The button starts hidden.
    /// </summary>
    void AddRoundButton(GameObject parent)
    {
        Vector2 roundBtnSize = imgSize * btnSizePercent;
        Vector2 roundBtnPos = imgSize * btnPosPercent - roundBtnSize;
        roundBtnImg = HA_UI_Helpers.CreateImage(parent, "RoundBtn", roundBtnSprites[rbUp], roundBtnPos, roundBtnSize, Color.white, true);
        roundBtn = roundBtnImg.gameObject;
        roundBtnImgRT = roundBtn.GetComponent<RectTransform>();
        StartCoroutine(SetAnchorsToRightTopParent(roundBtnImgRT, roundBtnPos, roundBtnSize));
        roundBtn.SetActive(false);
        // Clearing the shared owner here releases the round-button lock for every card whenever a
        // table card is initialized.
        DS.roundBtnScript = null;

        // set the callback routines
        EventTrigger newTrigger = roundBtnImg.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => OnRoundBtnPointerEnter((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => OnRoundBtnPointerExit((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((data) => OnRoundBtnPointerDown((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((data) => OnRoundBtnPointerUp((PointerEventData)data));
        newTrigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => OnRoundBtnPointerClick((PointerEventData)data));
        newTrigger.triggers.Add(entry);
    }

    /// <summary>
    /// Same deferred layout as SetAnchorsToAlignParent, but anchors and pivot sit at the parent's
    /// top-right corner.
    /// </summary>
    IEnumerator SetAnchorsToRightTopParent(RectTransform rt, Vector2 pos, Vector2 size)
    {
        rt.anchorMin = Vector2.one;
        rt.anchorMax = Vector2.one;
        rt.pivot = Vector2.one; 
        yield return new WaitForEndOfFrame();
        rt.SetSize(size);
        rt.SetPosition(pos);
    }

    /// <summary>
    /// pointerOnRoundBtn lets OnPointerClick ignore card clicks while the pointer is over the
    /// button.
    /// </summary>
    void OnRoundBtnPointerEnter(PointerEventData data)
    {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbHover]);
        pointerOnRoundBtn = true;
    }

    void OnRoundBtnPointerExit(PointerEventData data)
    {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbUp]);
        pointerOnRoundBtn = false;
    }

    void OnRoundBtnPointerDown(PointerEventData data)
    {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbClicked]);
    }

    void OnRoundBtnPointerUp(PointerEventData data)
    {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbHover]);
    }

    /// <summary>
    /// Forwards the click to roundBtnClickedAction unless the card has already jumped away, and
    /// stamps the last action time.
    /// </summary>
    void OnRoundBtnPointerClick(PointerEventData data)
    {
        if (roundBtnClickedAction != null && card.cardState != VIMECard.CardState.away) 
        {
            DS.lastActionTime = DateTime.Now;
            roundBtnClickedAction(this);
        }
    }
    #endregion

    #region "card turning animation" region

    /// <summary>
    /// Only arms the animation; Update performs the flip. A second call during a flip is ignored.
    /// DS.cardIsRotating makes every card refuse clicks until Update clears it.
    /// </summary>
    void RotateAndChangeSprite(Sprite destSprite)
    {
        if (card.cardState == VIMECard.CardState.rotating)
            return;

        DS.cardIsRotating = true;
        card.cardState = VIMECard.CardState.rotating;
        flipDestinationSprite = destSprite;
        currentLerpTime = 0;
    }

    // called from ui button (wrong choice)
    public void RotateToBackside()
    {
        RotateAndChangeSprite(backSprite);
    }

    /// <summary>
    /// Hides and releases the round button and resets its sprite. It then goes through
    /// OnPointerClick so the usual guards decide the flip; with the button hidden, the click does
    /// not reach clickedAction.
    /// </summary>
    public void TurnCardBack ()
    {
        roundBtn.SetActive(false);
        DS.roundBtnScript = null;
        OnRoundBtnPointerExit(null);
        OnPointerClick(null);
    }

    // called from ui button (right choice)
    public void JumpCardOutOfScreen()
    {
        // Remembers the layout parent so that ReplaceCard can return the card there. The card
        // moves to the canvas and to the last sibling so it draws on top; then a Rigidbody2D
        // pushes it up and to the right. State away blocks further clicks.
        panelAtGLG = transform.parent;
        transform.SetParent(theImageRT.GetCanvas().transform);
        theImageRT.SetAsLastSibling();
        rb2D = gameObject.AddComponent<Rigidbody2D>();
        rb2D.AddForce(new Vector2(100, 200));
        card.cardState = VIMECard.CardState.away;
    }

    /// <summary>
    /// Reuses this object for a new card: it hides the button, returns the card to its remembered
    /// parent, removes the physics body, recentres it and shows the hover sprite. It depends on
    /// JumpCardOutOfScreen having set panelAtGLG and rb2D.
    /// </summary>
    public void ReplaceCard(VIMECard newCard)
    {
        roundBtn.SetActive(false);
        DS.roundBtnScript = null;
        OnRoundBtnPointerExit(null);

        card = newCard;
        numTurns = 0;
        transform.SetParent(panelAtGLG);
        Destroy(rb2D);
        theImageRT.anchoredPosition = Vector2.zero;
        SetImageSprite(theImage, hoverSprite);
        if (card.category > -1)
            catSprites = Resources.LoadAll<Sprite>(spritesDir + VIMEConst.GroupResNames[card.category]);
        else
            catSprites = null;
    }

    void Update()
    {
        if (flipDestinationSprite != null)
        {
            // init of lerp
            if (currentLerpTime == 0f)
            {
                // On the first frame of a flip the rotation runs from 0 to 180.
                lerpStart = 0f;     // from backside
                lerpEnd = 180f;     // to frontside and via versa
            }

            currentLerpTime += Time.deltaTime;

            // At 0.5 s the sprite swaps and the range becomes 180 to 0 while perc keeps rising. So
            // rotation goes from 0 to 90 degrees, then from 90 back to 0, with no jump. The
            // lerpStart check makes the swap happen once.
            if (currentLerpTime >= flipDuration / 2f && lerpStart == 0f)
            {
                SetImageSprite(theImage, flipDestinationSprite);
                lerpStart = 180f;   // from frontside
                lerpEnd = 0f;       // to backside
                if (colorFrame != null)
                {
                    colorFrame.SetActive(theImage.sprite != hoverSprite);
                }
            }

            // Back or hover ends as covered. Any face ends as visible, raises numTurns and starts
            // visibleAction.
            if (currentLerpTime >= flipDuration)
            {
                theImageRT.rotation = Quaternion.Euler(0f, 0f, 0f);
                if (flipDestinationSprite == hoverSprite || flipDestinationSprite == backSprite)
                    card.cardState = VIMECard.CardState.covered;
                else
                {
                    card.cardState = VIMECard.CardState.visible;
                    numTurns++;
                    if (visibleAction != null)
                        StartCoroutine(visibleAction(this));
                }
                flipDestinationSprite = null;
                DS.cardIsRotating = false;
            }
            else
            {
                float perc = currentLerpTime / flipDuration;
                float zRot = Mathf.Lerp(lerpStart, lerpEnd, perc);
                theImageRT.rotation = Quaternion.Euler(0f, zRot, 0f);
            }
        }

        // check if the card size got modified - if yes, we need to change the text sizes and the round button size/position
        if (imgSize != theImageRT.GetSize())
        {
            // Same size and position formula as AddRoundButton. groupName and deckNoText are
            // created together, so checking one covers both.
            imgSize = theImageRT.GetSize();
            if (groupName != null)
            {
                groupName.fontSizeMax = GroupNameFontSize;
                deckNoText.fontSizeMax = DeckNoTextFontSize;
            }
            if (roundBtnImgRT != null)
            {
                Vector2 roundBtnSize = imgSize * btnSizePercent;
                roundBtnImgRT.SetSize(roundBtnSize);
                roundBtnImgRT.SetPosition(imgSize * btnPosPercent - roundBtnSize);
            }
        }
    }

    #endregion
}
