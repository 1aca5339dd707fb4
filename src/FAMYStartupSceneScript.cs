/*
 * Unity component for a startup screen. It holds Inspector-assigned references to a message panel,
 * a parameter panel with toggles, labels and sliders, a keyboard input module, and a set of
 * difficulty buttons with their panel. It exposes three public parameterless handlers that UI
 * Button click events can target from the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class FAMYStartupSceneScript : MonoBehaviour {

	[SerializeField]
	private TMPMessagePanel messagePanel;

	[SerializeField]
	private GameObject paramsPanel;
	[SerializeField]
	private GameObject defaultsButton;
	[SerializeField]
	private Toggle limitDurationToggle;
	[SerializeField]
	private Toggle maxReactiontimeToggle;
	[SerializeField]
	private Toggle notificatonSoundToggle;
	[SerializeField]
	private Text limitDurationLabel;
	[SerializeField]
	private Text numStimLabel;	
	[SerializeField]
	private Text maxReactiontimeLabel;
	[SerializeField]
	private Text interstimDistLabel;	
	[SerializeField]
	private Text minStimDistLabel;	

	[SerializeField]
	private Slider durationSlider;
	[SerializeField]
	private Slider numStimSlider;
	[SerializeField]
	private Slider maxReactiontimeSlider;
	[SerializeField]
	private Slider interstimDistSlider;
	[SerializeField]
	private Slider minReactionTimeAdaptiveSlider;
	[SerializeField]
	private HeadappInputModule keyboardInput;
	[SerializeField]
	private Button[] difficultyButtons;
	[SerializeField]
	private RectTransform difficultyButtonsPanel;

	public void OnDifficultyButtonClicked() {
	}

	public void OnMessagePanelButtonClicked()
    {
    }

	public void OnEditPersonButtonClicked()
    {
    }

}
