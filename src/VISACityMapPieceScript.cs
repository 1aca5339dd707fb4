using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A city map piece, on the map or in the stock: shows the roads of its card, can be dragged from
/// the stock onto a map cell and out again, turned by a click, and in travel mode takes the token
/// from a neighbouring card by a click.
/// </summary>
public class VISACityMapPieceScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>Indexed by CityMapSection: centre, top, right, bottom, left.</summary>
    public Image[] whiteImages;
    public Image backgroundImage;
    public Image sightImage;
    public GameObject tokenObject;
    /// <summary>Marks the goal of the walk.</summary>
    public GameObject goalObject;
    public RectTransform dragDropPanel => GetComponent<RectTransform>();

    public CityMapCard card;
    private bool insertNeeded;
    /// <summary>The cell still needs a piece; it then shows no roads.</summary>
    public bool InsertNeeded { get { return insertNeeded; } set { insertNeeded = value; ShowRoads(); } }
    public bool AllowRotate;
    public bool isDragable;
    public bool travelMode;
    public bool dragSourceIsMap;

    private CityMapCard.ConnectionKind[] placed;
    private bool onWay;
    private Action<Vector2, VISACityMapPieceScript> onDropped;
    private Action<VISACityMapPieceScript> onRotated;
    private Action<CityMapCard, VISACityMapPieceScript> onTokenMoved;

    public bool ShowToken
    {
        get { return card.hasToken; }
        set
        {
            card.hasToken = value;
            if (tokenObject != null)
                tokenObject.SetActive(value);
        }
    }

    public void SetCard(CityMapCard aCard, Transform aDragParent,
        Action<Vector2, VISACityMapPieceScript> aOnDropped,
        Action<VISACityMapPieceScript> aOnRotated,
        Action<CityMapCard, VISACityMapPieceScript> aOnTokenMoved,
        bool onMap, bool dragable)
    {
        card = aCard;
        onDropped = aOnDropped;
        onRotated = aOnRotated;
        onTokenMoved = aOnTokenMoved;
        dragSourceIsMap = onMap;
        isDragable = dragable;
        placed = null;
        if (sightImage != null)
        {
            sightImage.gameObject.SetActive(card.sightAtPlaceIdx >= 0);
            if ((card.sightAtPlaceIdx >= 0) && (VISADataSaver.instance != null))
                sightImage.sprite = VISADataSaver.instance.GetSightSprite(card.sightAtPlaceIdx);
        }
        ShowToken = card.hasToken;
        if (goalObject != null)
            goalObject.SetActive(card.isGoalPoint);
        ShowRoads();
    }

    /// <summary>The roads shown: the placed piece's on a filled cell, none on a cell still to fill, else the card's.</summary>
    private CityMapCard.ConnectionKind[] Shown
    {
        get
        {
            if (placed != null)
                return placed;
            if (InsertNeeded)
                return new CityMapCard.ConnectionKind[4];
            return card.connections;
        }
    }

    private void ShowRoads()
    {
        if (whiteImages == null || whiteImages.Length < 5)
            return;
        CityMapCard.ConnectionKind[] shown = Shown;
        bool any = false;
        for (int side = 0; side < 4; side++)
        {
            bool road = shown[side] != CityMapCard.ConnectionKind.noConnected;
            whiteImages[side + 1].gameObject.SetActive(road);
            any |= road;
        }
        whiteImages[(int)CityMapSection.xCenter].gameObject.SetActive(any);
    }

    /// <summary>Puts a copy of the stock piece on this cell; in levels without turning it is turned to fit.</summary>
    public void DropPiece(VISACityMapPieceScript piece)
    {
        placed = (CityMapCard.ConnectionKind[])piece.card.connections.Clone();
        InsertNeeded = false;
        isDragable = true;
        bool needsToRotate = (VISADataSaver.instance == null) || VISADataSaver.instance.LevelDescription.userNeedsToRotate;
        AllowRotate = needsToRotate;
        int turns = RotationToFit();
        if (!needsToRotate && turns > 0)
        {
            for (int i = 0; i < turns; i++)
                placed = Turned(placed);
        }
        ShowRoads();
        if (!needsToRotate && (onRotated != null))
            onRotated(this);
    }

    /// <summary>Takes the placed piece off this cell, which then needs a piece again.</summary>
    public void DragPieceOut()
    {
        placed = null;
        InsertNeeded = true;
        isDragable = false;
        AllowRotate = false;
        MarkCard(Color.white);
        ShowRoads();
    }

    public void MarkCard(Color color)
    {
        onWay = color == VISAConst.WAYCOLOR;
        if (backgroundImage != null)
            backgroundImage.color = color;
    }

    public bool CardIsOnWay()
    {
        return onWay;
    }

    /// <summary>0 if the cell shows the card's roads, -1 if no turn of its piece fits, else the clockwise turns that make it fit.</summary>
    public int RotationToFit()
    {
        if (placed == null)
            return InsertNeeded ? -1 : 0;
        CityMapCard.ConnectionKind[] c = placed;
        for (int turns = 0; turns < 4; turns++)
        {
            bool fits = true;
            for (int side = 0; side < 4; side++)
                fits &= c[side] == card.connections[side];
            if (fits)
                return turns;
            c = Turned(c);
        }
        return -1;
    }

    private static CityMapCard.ConnectionKind[] Turned(CityMapCard.ConnectionKind[] c)
    {
        CityMapCard.ConnectionKind[] res = new CityMapCard.ConnectionKind[4];
        for (int side = 0; side < 4; side++)
            res[(side + 1) % 4] = c[side];
        return res;
    }

    public void ResetWaysToColor(Color color)
    {
        if (whiteImages != null)
            foreach (Image img in whiteImages)
                img.color = color;
        MarkCard(color);
    }

    /// <summary>Every road goes both ways, so no one-way arrow is shown.</summary>
    public void ShowOnewayArrows()
    {
        ShowRoads();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (travelMode)
        {
            foreach (CityMapCard neighbor in card.Neighbors)
            {
                if ((neighbor != null) && neighbor.hasToken)
                {
                    neighbor.hasToken = false;
                    card.hasToken = true;
                    if (onTokenMoved != null)
                        onTokenMoved(neighbor, this);
                    return;
                }
            }
            return;
        }
        if (!AllowRotate || (dragSourceIsMap && placed == null))
            return;
        if (placed != null)
            placed = Turned(placed);
        else
            card.connections = Turned(card.connections);
        ShowRoads();
        if (onRotated != null)
            onRotated(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isDragable && (onDropped != null))
            onDropped(eventData.position, this);
    }
}
