/*
 * Reads session length, correct percentage and points from three input fields, turning the minutes
 * into seconds. Each value whose toggle is on is shifted randomly by up to 20% in either
 * direction. int.Parse throws if a field is not an integer.
 */
using UnityEngine;
using UnityEngine.UI;

public class SMEMStartupSimulationSceneScript : MonoBehaviour {
  [SerializeField] InputField sessionlengthInputField;
  [SerializeField] InputField correctpercentInputField;
  [SerializeField] InputField pointsInputField;

  [SerializeField] Toggle sessionlengthRandomToggle;
  [SerializeField] Toggle correctpercentRandomToggle;
  [SerializeField] Toggle pointsRandomToggle;

  public void OnContinueButtonClicked() {
    int SessionlengthValue = (int.Parse(sessionlengthInputField.text)) * 60;
    float CorrectpercentValue = (int.Parse(correctpercentInputField.text));
    int PointsValue = (int.Parse(pointsInputField.text));

    if (sessionlengthRandomToggle.isOn) { //Sessionlength random
      // For example, 10 minutes becomes 600 s, and delta falls between 0 and 120, rounded to an
      // int.
      int delta = System.Convert.ToInt32(Random.Range(0f, SessionlengthValue * 0.2f));
      // The integer Random.Range excludes its maximum, so this is a fair choice between 0 and 1.
      if (Random.Range(0, 2) == 0) SessionlengthValue += delta;
      else SessionlengthValue -= delta;
    }
    if (correctpercentRandomToggle.isOn) { //Correctpercent Random
      float delta = Random.Range(0f, CorrectpercentValue * 0.2f);
      if (Random.Range(0, 2) == 0) CorrectpercentValue += delta;
      else CorrectpercentValue -= delta;
    }
    if (pointsRandomToggle.isOn) { //Points Random
      int delta = System.Convert.ToInt32(Random.Range(0f, PointsValue * 0.2f));
      if (Random.Range(0, 2) == 0) PointsValue += delta;
      else PointsValue -= delta;
    }
  }
}
