using UnityEngine;
using System.Collections;

/// <summary>
/// Controls size and position of continues scrolling background.
/// </summary>
public class BGScaler : MonoBehaviour
{
    /// <summary>
    /// Last window width.
    /// </summary>
    int lastWidth;
    /// <summary>
    /// Last window height.
    /// </summary>
    int lastHeight;

    /// <summary>
    /// Called by Unity to initialize the class.
    /// </summary>
    void Start()
    {
        calculate_rects();
        StartCoroutine(check_for_resize());
    }

    /// <summary>
    /// scales and positions the object
    /// </summary>
    void calculate_rects()
    {
        // orthographicSize is half the view height, so it is doubled for the full height.
        float cameraHeight = Camera.main.orthographicSize * 2;
        float cameraWidth = cameraHeight * (float)Screen.width / (float)Screen.height;

        if (this.gameObject.tag == "ScrollingBackground")
        {
            //*2.2222f for a 1142x640 bg; *3.5555555f for a 1920x540 bg
            float scale = 3.5555555f;
            transform.localScale = new Vector3(cameraHeight * scale, cameraHeight, 0);
        }
        else
        {
            // Other backgrounds are stretched to fill the whole camera view.
            transform.localScale = new Vector3(cameraWidth, cameraHeight, 0);
        }
    }

    /// <summary>
    /// Continuously check for screen size changes, call positions and sizes of space. Refresh, if necessary.
    /// </summary>
    IEnumerator check_for_resize()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;

        while (stay)
        {
            if (lastWidth != Screen.width || lastHeight != Screen.height)
            {
                calculate_rects();

                lastWidth = Screen.width;
                lastHeight = Screen.height;
            }
            // The size is polled every 0.3 s instead of every frame.
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Called by Unity when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        // Ends the polling loop once the object is destroyed.
        stay = false;
    }

    /// <summary>
    /// Stay in update loop.
    /// </summary>
    bool stay = true;
}
