/*
 * Builds the level selection screen and turns the chosen level, duration and direction into
 * parameters before loading the training scene. Start fills in the headings and clears the button
 * panel. Once VIATDataSaver finishes loading, it creates one button per level, restores the saved
 * controls and may jump straight into the saved level. In a non-debug build, clicking a locked
 * level shakes that button and bounces the preselected one instead. Update keeps the grid cells
 * square and fitted to the panel every frame.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class VIATSelectLevelSceneScript : MonoBehaviour
{
	public Button levelSelectButtonPrefab;
    public RectTransform levelSelectButtonsPanel;
	public HeadappInputModule keyboardInput;

	private GridLayoutGroup levelSelectButtonsPanelGLG;
	private List<Button> levelButtons;
	private List<GameObject> padLocks;
	private List<GameObject> levelTexts;

	int btnToPreselectIdx;

	public Toggle durationToggle ;
	public TextMeshProUGUI durationToggleLabel ;
	public Slider durationSlider ;

	public TextMeshProUGUI trainnameText, shortnameText, patnameText ;
	public Toggle toRightCheckbox ;
	public Toggle toLeftCheckbox ;

	public GameObject paramsPanel ;
	public GameObject centerPanelShadow ; // This panel is under the level buttons

	public InstructionPanelScript instructionPanel;

	private Color ATTENTION_COLOR = GlobalConst.HACOLOR_BLUE;

	//--------------- 

	private TextParser TP {get => TextParser.Instance ;}
	private VIATDataSaver DS {get => VIATDataSaver.instance ;}

	void Start ()
	{
		TP.InitalizeScene("VIAT") ;

		string trainnameString, shortnameString, patnameString ;
		TP.GetTrainStartupHeadlines(out trainnameString, out shortnameString, out patnameString);

		trainnameText.text = trainnameString ;
		shortnameText.text = shortnameString ;
		shortnameText.color = HABranding.mainColor ;
		patnameText.text = patnameString ;

		SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
		paramsPanel.SetActive(UserDataSaver.instance.choosenUser.patient.CanChangeParams ) ;

        // Removes any existing children before the buttons are created; Unity performs Destroy at
        // the end of the frame.
        foreach (Transform child in levelSelectButtonsPanel)
        {
			Destroy(child.gameObject);
        }

		levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

		SceneFader.instance.ShowLoadingPanel();

		// Everything that depends on saved values runs in this callback after
		// InitializeCurrentValues completes, with the loading panel shown in the meantime.
		StartCoroutine(VIATDataSaver.instance.InitializeCurrentValues(() => 
		{
			LoadButtons();
			// The sign of TrainDuration stores the toggle, and its magnitude divided by 5 gives
			// the slider value: -15 means toggle off and slider 3.
			durationToggle.isOn = DS.current_VIAT_Param.TrainDuration >0 ;
			durationSlider.value = Math.Abs(DS.current_VIAT_Param.TrainDuration)/5 ;

			int dir = DS.current_VIAT_Param.Direction;
			// A stored -1 becomes 1 for patients whose neglect side is right; any value other than
			// 1 checks the rightward box.
			if (dir == -1 && UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
				dir = 1;
			toRightCheckbox.isOn = (dir!=1) ;
			toLeftCheckbox.isOn = (dir==1) ;

			OnLimitDurationToggleChange(durationToggle.isOn);

			SceneFader.instance.HideLoadingPanel();

			// Auto-starts only when the screening recommendation is used and FirstStartTime is
			// still DateTime.MinValue.
			if (UserDataSaver.instance.UseScreeningRecommendation() && VIATDataSaver.instance.FirstStartTime == DateTime.MinValue)
			{
				StartCoroutine(StartTrainingImmediately()) ; 
			}
		})) ;
	}

	IEnumerator StartTrainingImmediately()
	{
		// Waits one frame before simulating the click on the saved level.
		yield return null ;
		OnLevelButtonClicked(VIATDataSaver.instance.level);
	}
	void LoadButtons ()
	{
		levelButtons = new List<Button>();
		padLocks = new List<GameObject>();
		levelTexts = new List<GameObject>();

		btnToPreselectIdx = -1;

		for(int buttonIdx = 0; buttonIdx < VIATConst.NUM_RESULT_LEVELS; buttonIdx++)
		{
            Button levelButton = Instantiate(levelSelectButtonPrefab);

			levelButton.transform.SetParent(levelSelectButtonsPanel, false);

			levelButton.onClick.RemoveAllListeners();

			// Copies the loop index, because a lambda capturing buttonIdx would see its final
			// value in every button.
			int levelIdx = buttonIdx;
			levelButton.onClick.AddListener(() => { OnLevelButtonClicked(levelIdx); });

			levelButtons.Add(levelButton);

			var textInButton = levelButton.GetComponentInChildren<TextMeshProUGUI>();
			textInButton.text = (buttonIdx + 1).ToString();
			levelTexts.Add(textInButton.gameObject);

			var padLock = levelButton.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
			padLock.color = HABranding.mainColor ;
			padLocks.Add(padLock.gameObject);

            bool allUnlocked = UserDataSaver.instance.TherapistCanStartAllDifficulties;
			// A level is shown when it is available or all difficulties are unlocked; otherwise
			// the padlock replaces its number. The last shown level is preselected, so at least
			// one must be shown, or index -1 is used below.
			bool isVisible = VIATDataSaver.instance.levelAvailable[buttonIdx] || allUnlocked;
			levelTexts[buttonIdx].SetActive(isVisible);
			padLocks[buttonIdx].SetActive(!isVisible);

			if(isVisible)
			{
                btnToPreselectIdx = buttonIdx;
            }
        }

		keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);

    }

    void OnLevelButtonClicked(int buttonIdx)
	{
		// Locked levels can still be started in debug builds.
		if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild )
		{
			StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx])) ;
		}
		else
		{
			VIATDataSaver.instance.level = buttonIdx ;

			// Duration is slider value × 5, negated when the limit is off: slider 3 gives 15, or
			// -15 when unlimited, matching how Start reads it back.
			int dur = Mathf.RoundToInt(durationSlider.value*5) ;
			if (!durationToggle.isOn)
				dur *= -1 ;
			HA_VIAT_Param param = VIATDataSaver.instance.current_VIAT_Param.CloneAndChangeTrainDuration(dur) ;

			// Direction 0 means rightward and 1 means leftward, the same encoding Start reads.
			int dir = toRightCheckbox.isOn ? 0 : 1;
			param = param.CloneAndChangeDirection(dir) ;
			VIATDataSaver.instance.UpdateCurrentParam(param) ;

			if (VIATDataSaver.instance.showGiftPoints )
			{
				centerPanelShadow.SetActive(false); // This panel is under the level buttons
				// With gift points pending, loading waits for the panel's continue action, which
				// also clears the flag.
				string giftPointsText = string.Format( TP.GetValueModuleGlobal("GotGiftPoints"), VIATDataSaver.instance.GiftGamePoints );

				instructionPanel.ShowInstructionText(giftPointsText,
				InstructionPanelScript.HeadlineKind.HKinformation,
				new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,
					TP.GetValueModuleGlobal("Continue Button"), 10f, 
					HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
					HeadAppButton.ButtonDescription.Branding.Branded,
					() => 
					{
						VIATDataSaver.instance.showGiftPoints = false ;
						SceneFader.instance.LoadScene("VIATTrainingScene") ;
					}), 
				 true);
			}
			else
			{
				SceneFader.instance.LoadScene("VIATTrainingScene");
			}
		}
	}

	private IEnumerator ShakeButtonAndJumpButton(Button btn)
	{
		// The grid layout is disabled so it does not reset the manual offsets, and it is
		// re-enabled after the jump.
		levelSelectButtonsPanelGLG.enabled = false;

		float moveDistance = 0.03f;
		int direction = -1;

		int numShakes = 2;
		for (int shake = 0; shake < numShakes; shake++)
		{
			// Steps 3 to 10 flip direction after steps 4 and 8, giving 2 moves left, 4 right and 2
			// left of 0.03 each, so each shake ends where it began.
			for (int step = 3; step < 11; step++)
			{
				Vector3 currentPos = btn.transform.position;
				currentPos.x = currentPos.x + moveDistance * direction;
				btn.transform.position = currentPos;

				// Waits roughly one frame per step.
				yield return new WaitForSeconds(Time.smoothDeltaTime);

				if (step % 4 == 0)
				{ 
					direction *= -1;
				}
			}
		}

		yield return JumpButton(levelButtons[btnToPreselectIdx]);
		levelSelectButtonsPanelGLG.enabled = true;
	}

	private IEnumerator JumpButton(Button btn)
	{
		float moveDistance = 0.03f;
		int direction = -1;

		int numJumps = 2;
		for (int jump = 0; jump < numJumps; jump++)
		{
			// Steps 1 to 8 flip direction after steps 4 and 8: four moves up by 0.03 then four
			// down, so the button returns to its start.
			for (int step = 1; step < 9; step++)
			{
				Vector3 currentPos = btn.transform.position;
				currentPos.y = currentPos.y - moveDistance * direction;
				btn.transform.position = currentPos;

				yield return new WaitForSeconds(Time.smoothDeltaTime);

				if (step % 4 == 0)
				{
					direction *= -1;
				}
			}
		}

		// Focus lands on the given button for both the keyboard module and standard UI selection.
		keyboardInput.SelectButton(btn);
		btn.Select();
	}

	public void OnLimitDurationToggleChange(bool isOn)
	{
		// Hiding the slider keeps its value, so turning the toggle back on restores the earlier
		// duration in the label.
		durationSlider.gameObject.SetActive(isOn);
		if (isOn)
			OnDurationSliderValueChanged(durationSlider.value);
		else 
			durationToggleLabel.text = TextParser.Instance.GetValueModule("VIPLSelectLevelScene", "Limit Duration Label", "VIPL") ;
	}

	public void OnDurationSliderValueChanged(float value)
	{
		// Shows the slider value times 5, rounded; e.g. 2.6 shows 13.
		durationToggleLabel.text = string.Format( TextParser.Instance.GetValueModule("VIPLSelectLevelScene", "Limit Duration Minutes", "VIPL"), Mathf.RoundToInt(value*5) ) ;
	}
	
	void Update ()
    {
		if(levelSelectButtonsPanel != null)
		{ 
			Vector2 levelSelectButtonsPanelSize = levelSelectButtonsPanel.GetSize();
			
			// Columns are 14 divided by the row count, rounded up: 3 rows give 5 columns.
			int numRows = levelSelectButtonsPanelGLG.constraintCount;
			int numCols = 14 / numRows;
			if(14 % numRows>0)
            {
				numCols++;
            }
			float desiredCellSizeX = levelSelectButtonsPanelSize.x / numCols;
			float desiredCellSizeY = levelSelectButtonsPanelSize.y / numRows;
			// Taking the smaller fit keeps cells square. For a 1000×300 panel with 3 rows and 5
			// columns this is min(200,100)=100, then spacing is subtracted.
			float desiredCellSize = Mathf.Min(desiredCellSizeX, desiredCellSizeY);
			levelSelectButtonsPanelGLG.cellSize = new Vector2(desiredCellSize, desiredCellSize) - levelSelectButtonsPanelGLG.spacing;
		}
    }


}
