/*
 * Moves this object from a source to a destination over moveDuration seconds, optionally fading a
 * CanvasGroup in on the way. It then sets Clicking for half a second and hides itself. Starting a
 * new move stops any running coroutine on this component, and the object is activated first so
 * that the coroutine can start.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A hint: a pointer image that moves from one spot to another and shows a click there.
/// </summary>
public class HintMouseMover : MonoBehaviour
{
    public float moveDuration = 1f;

    public bool Clicking { get; private set; }

    public void MoveToGameObjectAndClick(Vector3 source, Vector3 destination, bool click = true, bool fadeIn = true)
    {
        StopAllCoroutines();
        gameObject.SetActive(true);
        StartCoroutine(Move(source, destination, click, fadeIn));
    }

    private IEnumerator Move(Vector3 source, Vector3 destination, bool click, bool fadeIn)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        float start = Time.time;
        while (Time.time < start + moveDuration)
        {
            // With moveDuration 1, after 0.25 seconds the pointer is a quarter of the way along
            // and its alpha is 0.25. A moveDuration of 0 skips the loop.
            float part = (Time.time - start) / moveDuration;
            transform.position = Vector3.Lerp(source, destination, part);
            if (group != null && fadeIn)
            {
                group.alpha = part;
            }
            yield return null;
        }
        transform.position = destination;
        Clicking = click;
        yield return new WaitForSeconds(0.5f);
        Clicking = false;
        gameObject.SetActive(false);
    }
}
