/*
 * Shows a live device camera feed in a RawImage and turns one frame into a Texture2D. Enabling the
 * object picks the first back-facing camera, or the first camera if there is none, and starts it;
 * disabling stops it. Update keeps the display's aspect ratio, vertical flip and rotation in step
 * with the feed, and the swap button cycles through devices. Taking a photo copies the current
 * frame to whichever editor scripts are assigned, then disables the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class WebCam : MonoBehaviour
{
    private WebCamTexture cameraTex;
    private bool camAvailable;

    [SerializeField]
    private RawImage display;
    [SerializeField]
    private GameObject swapCameraButton;
    [SerializeField]
    private MEMOEditImageDataScript aMEMOEditImageDataScriptInstance;
    [SerializeField]
    private MEMOEditorSceneScript mEMOEditorSceneScript;

    private AspectRatioFitter fit;
    /// <summary>
    /// Stays -1 until SearchBackCam runs; StartCam indexes the device list with it, so a camera
    /// must be found first.
    /// </summary>
    private int currentCamIndex = -1;

    /// <summary>
    /// Cycles to the next device with wraparound, for example index 1 of 2 becomes 0, and restarts
    /// the feed only if one was running.
    /// </summary>
    public void OnSwapCamClicked()
    {
        if (WebCamTexture.devices.Length <= 1)
        {
            return;
        }

        bool wasRunning = false;
        if (cameraTex != null)
        {
            wasRunning = true;
            StopCam();
        }

        currentCamIndex++;
        currentCamIndex %= WebCamTexture.devices.Length;

        if (wasRunning)
        {
            StartCam();
        }
    }

    private void StartCam()
    {
        fit = display.gameObject.GetComponent<AspectRatioFitter>();
        WebCamDevice device = WebCamTexture.devices[currentCamIndex];
        // Screen size is only the requested resolution; the device may deliver another, which
        // Update reads back from the texture.
        cameraTex = new WebCamTexture(device.name, Screen.width, Screen.height);
        display.texture = cameraTex;
        cameraTex.Play();
    }

    private void StopCam()
    {
        if (cameraTex != null)
        {
            display.texture = null;
            cameraTex.Stop();
            cameraTex = null;
        }
    }

    private void SearchBackCam()
    {
        WebCamDevice[] devices = WebCamTexture.devices;
        camAvailable = devices.Length != 0;
        if (camAvailable)
        {
            currentCamIndex = 0;
            for (int i = 0; i < devices.Length; i++)
            {
                if (!devices[i].isFrontFacing)
                {
                    currentCamIndex = i;
                    return;
                }
            }
        }
    }

    private void Update()
    {
        if (!camAvailable || cameraTex == null)
        {
            return;
        }

        float ratio = (float)cameraTex.width / (float)cameraTex.height;
        fit.aspectRatio = ratio;

        // Negates the Y scale when the feed arrives vertically mirrored, and rotates by the
        // opposite of the reported angle to undo the device rotation.
        float scaleY = cameraTex.videoVerticallyMirrored ? -1f : 1f;
        display.rectTransform.localScale = new Vector3(1f, scaleY, 1f);

        int orient = -cameraTex.videoRotationAngle;
        display.rectTransform.localEulerAngles = new Vector3(0f, 0f, orient);
    }

    /// <summary>
    /// SearchBackCam must run before StartCam, which reads WebCamTexture.devices at
    /// currentCamIndex.
    /// </summary>
    private void OnEnable()
    {
        if (WebCamTexture.devices.Length == 0)
        {
            return;
        }

        SearchBackCam();
        swapCameraButton.SetActive(WebCamTexture.devices.Length > 1);
        StartCam();
    }

    private void OnDisable()
    {
        StopCam();
    }

    public void OnClickCameraButtonClicked()
    {
        // Sized from display.texture, which is cameraTex while the feed runs, so the pixel count
        // matches what SetPixels32 receives.
        Texture2D photo = new Texture2D(display.texture.width, display.texture.height, TextureFormat.ARGB32, false);
        Color32[] pixels = cameraTex.GetPixels32();
        photo.SetPixels32(pixels);
        photo.Apply();

        if (aMEMOEditImageDataScriptInstance != null)
        {
            aMEMOEditImageDataScriptInstance.SetCurrentImageTex(photo);
        }
        if (mEMOEditorSceneScript != null)
        {
            mEMOEditorSceneScript.SetCurrentImageTex(photo);
        }

        // Disabling triggers OnDisable, which stops the camera.
        gameObject.SetActive(false);
    }

    public void OnCloseCameraButtonClicked()
    {
        gameObject.SetActive(false);
    }
}
