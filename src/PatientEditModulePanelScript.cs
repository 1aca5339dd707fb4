/*
 * Shows one training module as a clickable panel that moves between an accessible and an
 * inaccessible container. Initialization names the object and button after the module, loads its
 * icon, sets localized long and short names, and shows the arrow for its current parent. Each
 * click moves the panel to the other container, swaps the arrows and reports the move through the
 * matching callback. The panel must already sit in one container before initialization, because
 * the arrows are set from its parent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PatientEditModulePanelScript : MonoBehaviour
{
    [SerializeField] private GameObject leftArrowImage;

    [SerializeField] private GameObject rightArrowImage;

    [SerializeField] private Image moduleIconImage;

    [SerializeField] private Text moduleNameText;

    [SerializeField] private Button modulePanelButton;

    public void InitializeModulePanel(GlobalConst.HA_TrainModule aTrainModule, Transform accessibleModules,
        Transform inaccessibleModules, Action<GlobalConst.HA_TrainModule> OnAddToInaccessible,
        Action<GlobalConst.HA_TrainModule> OnRemoveFromInaccessible)
    {
        string value = aTrainModule.ToString();
        this.name = value;
        this.modulePanelButton.name = value;

        if (this.moduleIconImage != null)
        {
            Sprite[] sprites;
            // Modules 13 through 18 inclusive load sprites from the second resource path, and all
            // others load from the first.
            if (aTrainModule >= (GlobalConst.HA_TrainModule)13 && aTrainModule <= (GlobalConst.HA_TrainModule)18)
                sprites = Resources.LoadAll<Sprite>(ModuleButtonScript.MODULE_SPRITE_RES_USED2);
            else
                sprites = Resources.LoadAll<Sprite>(ModuleButtonScript.MODULE_SPRITE_RES_USED);
            foreach (var iSprite in sprites)
            {
                // This is a substring match, so the first loaded sprite whose name contains the
                // module name wins. If no sprite matches, the icon stays unchanged.
                if (iSprite.name.IndexOf(value) > -1)
                {
                    this.moduleIconImage.sprite = iSprite;
                    break;
                }
            }
        }

        if (this.moduleNameText != null)
        {
            moduleNameText.text = $"{TextParser.Instance.GetValue("ModuleChoiceScene", $"{value} Module Long")}\n<size=30>{TextParser.Instance.GetValue("ModuleChoiceScene", $"{value} Module Short")}</size>";
        }

        leftArrowImage.SetActive(transform.parent == inaccessibleModules);
        rightArrowImage.SetActive(transform.parent == accessibleModules);

        if (this.modulePanelButton != null)
        {
            // Clearing the listeners first stops handlers from stacking up when a panel is
            // initialized again.
            modulePanelButton.onClick.RemoveAllListeners();
            modulePanelButton.onClick.AddListener(() =>
            {
                if (transform.parent == accessibleModules)
                {
                    // This refuses to move the last remaining accessible module.
                    if (transform.parent.childCount <= 1)
                        return;

                    transform.parent = inaccessibleModules;
                    OnAddToInaccessible(aTrainModule);
                    leftArrowImage.SetActive(true);
                    rightArrowImage.SetActive(false);
                }
                else
                {
                    // Any parent other than the accessible container, not only the inaccessible
                    // one, sends the panel to accessible.
                    transform.parent = accessibleModules;
                    OnRemoveFromInaccessible(aTrainModule);
                    leftArrowImage.SetActive(false);
                    rightArrowImage.SetActive(true);
                }
            });
        }
    }
}
