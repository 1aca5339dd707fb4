/*
 * Holds the headline, directions and button of one level entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class APHALevelButtonScript : MonoBehaviour
{
    public Text headlineText;
    public Text directionsText;
    public Button aPHALevelButton;
}
