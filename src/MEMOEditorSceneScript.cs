using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MEMO's collection editor, here only with what the camera panel (WebCam) calls: a photo taken becomes the image shown.
/// </summary>
public class MEMOEditorSceneScript : MonoBehaviour
{
    [SerializeField]
    private RawImage currentImage;

    public void SetCurrentImageTex(Texture2D tex)
    {
        currentImage.texture = tex;
    }
}
