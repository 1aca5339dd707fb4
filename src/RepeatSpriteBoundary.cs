/*
 * Covers its RectTransform at startup with a grid of copies of one sprite, each spriteSize large.
 * The grid starts at the local origin and extends right and up until the rect's width and height
 * are covered. A temporary template Image is built, cloned once per cell and then destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class RepeatSpriteBoundary : MonoBehaviour
{
    public Sprite sprite;
    public Vector2 spriteSize;

    private void Awake()
    {
        // Nothing is built without a sprite or with a non-positive size, which also keeps the
        // divisions below away from zero.
        if( sprite == null || spriteSize.x <= 0 || spriteSize.y <= 0 )
            return;

        RectTransform rectTransform = GetComponent<RectTransform>();
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // Rounds, then adds one if the row falls short, e.g. a width of 1000 and a tile of 300
        // give 3, and since 900 < 1000 this becomes 4.
        int hSpriteNum = Mathf.RoundToInt(width / spriteSize.x);
        if( hSpriteNum * spriteSize.x < width )
            hSpriteNum++;

        int vSpriteNum = Mathf.RoundToInt(height / spriteSize.y);
        if( vSpriteNum * spriteSize.y < height )
            vSpriteNum++;

        GameObject imageObj = new GameObject();
        RectTransform imageRectTransform = imageObj.AddComponent<RectTransform>();
        imageRectTransform.sizeDelta = spriteSize;
        // A bottom-left pivot makes each tile's local position its lower-left corner.
        imageRectTransform.pivot = new Vector2(0, 0);
        Image image = imageObj.AddComponent<Image>();
        image.sprite = sprite;

        int i = 0; 
        for( int y = 0; y < vSpriteNum; y++ ) {
            for( int x = 0; x < hSpriteNum; x++ ) {
                GameObject go = Instantiate( imageObj );
                go.transform.parent = transform;
                go.name = "StreetImage" + i++;
                RectTransform r = go.GetComponent<RectTransform>();
                r.localPosition = new Vector3( spriteSize.x * x, spriteSize.y * y, 0 );
                r.localScale = new Vector3( 1, 1, 1 );
            }
        }

        Destroy( imageObj );
    }
}
