using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A line of MEMO's editor lists: the button with an image's title or a question's text, and the
/// up and down buttons beside it.
/// </summary>
public class MEMOCollectionButtonScript : MonoBehaviour
{
    public Button collectionButton;
    public Button upButton;
    public Button downButton;
    public MEMODataStructures.MEMOImageData myMEMOImageData;
    public MEMODataStructures.MEMOQuestion myMEMOQuestion;

    public void SetButtonData(MEMODataStructures.MEMOImageData data)
    {
        myMEMOImageData = data;
        collectionButton.GetComponentInChildren<Text>().text = data.ImageTitle;
    }

    public void SetButtonData(MEMODataStructures.MEMOQuestion data)
    {
        myMEMOQuestion = data;
        collectionButton.GetComponentInChildren<Text>().text = data.TheQuestion;
    }
}
