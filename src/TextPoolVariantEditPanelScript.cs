using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Text pool variant edit panel script.
/// </summary>
public class TextPoolVariantEditPanelScript : MonoBehaviour
{
    /// <summary>
    /// The source text field.
    /// </summary>
    [SerializeField] Text sourceText;

    /// <summary>
    /// The check text field by back translation.
    /// </summary>
    [SerializeField] Text checkText;

    /// <summary>
    /// The input field for the destionation text.
    /// </summary>
    [SerializeField] InputField inputField;

    public GameObject addPanel;

    public GameObject subPanel;

    TextMarker source;
    TextMarker dest;
    int variantId;

    string sourceLang;
    string destLang;

    /// <summary>
    /// True if the input field text was changed and not yet back translated.
    /// </summary>
    bool valueHasChanged;

    void Start()
    {
        valueHasChanged = false;
        StartCoroutine(CheckTranslation());
    }


    public void FillElements(TextMarker aSource, TextMarker aDest, int aVariantId, string aSourceLang, string aDestLang)
    {
        source = aSource;
        dest = aDest;
        variantId = aVariantId;

        sourceText.text = source.variants[variantId];
        inputField.text = dest.variants[variantId];
        // Source texts starting with '@' cannot be edited.
        inputField.interactable = (sourceText.text.IndexOf('@') != 0);

        // Only the first two letters of each language name are passed to the translator.
        sourceLang = aSourceLang.Substring(0, 2);
        destLang = aDestLang.Substring(0, 2);

        checkText.text = "";
        addPanel.SetActive(false);
    }



    /// <summary>
    /// Called on pressing auto translate.
    /// </summary>
    public void OnAutoTranslateButtonClicked()
    {
        StartCoroutine(Translate.Process(sourceLang, destLang, sourceText.text, (string s) => {
            inputField.text = s;
        }));
    }

    /// <summary>
    /// Called on pressing Add variant.
    /// </summary>
    public void OnAddButtonClicked()
    {
    }

    /// <summary>
    /// Called on deleting a variant.
    /// </summary>
    public void OnSubButtonClicked()
    {
    }

    /// <summary>
    /// Called after pressing Finish.
    /// </summary>
    public void OnFinischedButtonClicked()
    {
        // The edited text is stored in the destination variant before the back translation starts.
        dest.variants[variantId] = inputField.text;
        StartCoroutine(Translate.Process(destLang, sourceLang, inputField.text, (string s) => {
            checkText.text = s;
        }));
    }

    /// <summary>
    /// The last time the text in the input field was changed.
    /// </summary>
    System.DateTime lastValueChangedTime = System.DateTime.MinValue;

    /// <summary>
    /// Called if the input field value is changed. 
    /// </summary>
    public void OnIFValueChanged(string s)
    {
        valueHasChanged = true;
        lastValueChangedTime = System.DateTime.Now;
    }

    /// <summary>
    /// Sends the text for back translation once it has not been changed for a second.
    /// Otherweise the server is called to often !
    /// </summary>
    IEnumerator CheckTranslation()
    {

        while(true)
        {
            // Real time is used so the check also runs when the time scale is changed.
            yield return new WaitForSecondsRealtime(1f); // start every second
            if(valueHasChanged)
            {
                if (lastValueChangedTime.AddSeconds(1.0) < System.DateTime.Now)
                {//no change since one second
                    // The flag is cleared before the request so edits made while it runs trigger
                    // another check.
                    valueHasChanged = false;
                    // The loop waits for the request, so at most one back translation is running
                    // at a time.
                    yield return StartCoroutine(Translate.Process(destLang, sourceLang, inputField.text, (string s) => {
                        checkText.text = s;
                    }));
                }
            }
        }
    }


}
