using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper to animate and update points increase or decrease.
/// </summary>
public class PointsTextMover : MonoBehaviour {
	bool moveText = false;
	Text pointsText;
	Vector3 delta;

	/// <summary>
	/// Main logic.
	/// </summary>
	/// <param name="sourcePos">Position where the animation should start.</param>
	/// <param name="destPos">Position where the animation should end.</param>
	/// <param name="newPoints">New points.</param>
	/// <param name="totalPoints">Total points after adding new points.</param>
	/// <param name="animationDuration">Overall animation duration in seconds.</param>
	/// <param name="destroyOnEnd">Destroy the animated object when the animation ends.</param>
	/// <param name="totalPointsText">UI Text field with the integer amount of points. Will be updated when the animation ends.</param>
	public IEnumerator showPointsAnim(Vector3 sourcePos, Vector3 destPos, int newPoints, int totalPoints, float animationDuration, Object totalPointsText, bool destroyOnEnd = false) {
		if (newPoints != 0) {

			// Set text field first.
			if (pointsText == null) {
				pointsText = GetComponentInChildren<Text>();
			}
			if (newPoints > 0) {
				pointsText.text = "+" + newPoints.ToString();
			} else {
				pointsText.text = newPoints.ToString();
			}

            transform.localPosition = sourcePos;
            // Velocity per second, not a total offset: LateUpdate adds delta * deltaTime each
            // frame, so after animationDuration seconds the text has travelled about destPos -
            // sourcePos. A zero duration divides by zero.
            delta = (destPos - sourcePos) / animationDuration;
            gameObject.SetActive(true);

			Animator animator = GetComponent<Animator>();
			// The clip is played at 1 / duration, e.g. 0.5 for a 2 second run, which fits a clip
			// one second long to the move.
			animator.speed = 1 / animationDuration; // Make animator speed adapt to the animation duration.
			animator.Play("PointsTextShowAndHide");
			moveText = true;

			// The total is written only after the move ends, so the displayed score changes when
			// the floating text arrives.
			yield return new WaitForSeconds(animationDuration);
			// Accepts either a legacy Text or a TextMeshProUGUI; any other object leaves the total
			// unchanged.
			if (totalPointsText is Text) {
				TextParser.Instance.SetTextToValue((Text)totalPointsText, totalPoints.ToString());
			} else if (totalPointsText is TextMeshProUGUI) {
				TextParser.Instance.SetTextToValue((TextMeshProUGUI)totalPointsText, totalPoints.ToString());
			}

			moveText = false;
			gameObject.SetActive(false);
			if (destroyOnEnd) {
				Destroy(gameObject);
			}
		} else {
			yield return null;
		}
    }

    void LateUpdate() {
        if (moveText) {
			// Local position, so sourcePos and destPos must be in the parent's space.
			transform.localPosition = transform.localPosition + (delta * Time.deltaTime);
		}
    }

}
