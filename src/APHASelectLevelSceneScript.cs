/*
 * Builds one button for each exercise in the current module and group of APHADataSaver, taking
 * texts and the icon from the APHAConst tables. A click stores the chosen exercise index back into
 * APHADataSaver and loads the training scene. The scene therefore needs APHADataSaver to hold a
 * valid module and group.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class APHASelectLevelSceneScript : MonoBehaviour
{
    [SerializeField]
    private GameObject aPHALevelButtonPanel;
    [SerializeField]
    private Transform buttonList;

    [SerializeField]
    private Image iconImage;

    private List<APHALevelButtonScript> levelScripts;

    // Use this for initialization
    private void Start()
    {
        SceneFader.instance.ReplaceSceneToReturn("APHAStartupScene");
        TextParser.Instance.InitalizeScene("APHA", true, TextParser.TTSButtonKind.Visible);
        LoadButtons();
    }

    private void LoadButtons()
    {
        // clear levels
        foreach (Transform child in buttonList)
        {
            Destroy(child.gameObject);
        }

        levelScripts = new List<APHALevelButtonScript>();
        //add levels
        APHAConst.ExDef[] exDefs = APHAConst.APHATasks[APHADataSaver.instance.currentModuleNo][APHADataSaver.instance.currentGroup];
        for (int i = 0; i < exDefs.Length; i++)
        {
            // The text section comes from the area enum plus one, for example area value 0 gives
            // "Area1".
            string section = "Area" + (((int)exDefs[i].area) + 1).ToString();
            GameObject newButton = Instantiate(aPHALevelButtonPanel);
            // Passing false keeps the prefab's local layout instead of its world position.
            newButton.transform.SetParent(buttonList, false);
            HABranding.BrandSelectable(newButton.GetComponent<HeadAppButton>()); // brand the newly instantiated selectable if needed
            APHALevelButtonScript scr = newButton.GetComponent<APHALevelButtonScript>();
            scr.aPHALevelButton.onClick.RemoveAllListeners();
            // The loop variable is shared across iterations, so each listener needs its own copy;
            // otherwise every button would pass exDefs.Length.
            int buttonIdx = i;
            scr.aPHALevelButton.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));
            levelScripts.Add(scr);
            scr.headlineText.text = TextParser.Instance.GetValue(section, "Headline" + exDefs[i].exerciseNo.ToString());
            scr.directionsText.text = TextParser.Instance.GetValue(section, "Directions" + exDefs[i].exerciseNo.ToString());
        }
        iconImage.sprite = APHAConst.GetIconSprite(APHAConst.APHAIconName[APHADataSaver.instance.currentModuleNo][APHADataSaver.instance.currentGroup]);
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {
        // A button's index is the exercise's index within the group, because the buttons were
        // built in table order.
        APHADataSaver.instance.currentExercise = buttonIdx;

        SceneFader.instance.LoadScene("APHATrainingScene");
    }
}
