/*
 * Reads a session length in minutes and converts it to seconds, then reads a correct percentage
 * and a points value. Each value whose random toggle is on is shifted up or down by a random
 * amount of up to 20 percent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ATFOStartupSimulationSceneScript : MonoBehaviour
{
    [SerializeField]
    private InputField sessionlengthInputField;
    [SerializeField]
    private InputField correctpercentInputField;
    [SerializeField]
    private InputField pointsInputField;
    [SerializeField]
    private Toggle sessionlengthRandomToggle;
    [SerializeField]
    private Toggle correctpercentRandomToggle;
    [SerializeField]
    private Toggle pointsRandomToggle;

    public void OnContinueButtonClicked()
    {
        // int.Parse throws a FormatException on empty or non-numeric text.
        int sessionlength = int.Parse(sessionlengthInputField.text) * 60;
        float correctpercent = int.Parse(correctpercentInputField.text);
        int points = int.Parse(pointsInputField.text);

        if (sessionlengthRandomToggle.isOn)
        {
            // E.g. 10 minutes becomes 600 seconds and a shift between 0 and 120, added or
            // subtracted with equal chance, since the integer Range(0, 2) yields 0 or 1.
            int random20 = System.Convert.ToInt32(UnityEngine.Random.Range(0f, sessionlength * 0.2f));
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                sessionlength += random20;
            }
            else
            {
                sessionlength -= random20;
            }
        }
        if (correctpercentRandomToggle.isOn)
        {
            // The percentage stays a float, so 80 moves by up to 16 without rounding.
            float rndPercent = UnityEngine.Random.Range(0f, correctpercent * 0.2f);
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                correctpercent += rndPercent;
            }
            else
            {
                correctpercent -= rndPercent;
            }
        }
        if (pointsRandomToggle.isOn)
        {
            int random20 = System.Convert.ToInt32(UnityEngine.Random.Range(0f, points * 0.2f));
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                points += random20;
            }
            else
            {
                points -= random20;
            }
        }
    }
}
