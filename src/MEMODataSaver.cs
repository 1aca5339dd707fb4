using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Persistent singleton holding MEMO's image collection, the parameters and points of the chosen
/// patient, the image and question being edited, and the results to save.
/// </summary>
public class MEMODataSaver : MonoBehaviour
{
    public static MEMODataSaver instance = null;

    public MEMODataStructures.MEMOImageContainer currentImageContainer;
    public MEMODataStructures.MEMOImageContainer editImageContainer;
    public MEMODataStructures.MEMOImageData currentImageData;
    public MEMODataStructures.MEMOImageData editImageData;
    public MEMODataStructures.MEMOQuestion currentQuestion;
    public MEMODataStructures.MEMOQuestion editQuestion;

    public int GamePoints { get; private set; }

    HA_MEMO_Result_Container aMEMO_Result_Collection = new HA_MEMO_Result_Container();
    HA_MEMO_Param_Container aMEMO_Param_Collection = new HA_MEMO_Param_Container();
    HA_MEMO_Param memoParam;

    /// <summary>
    /// The chosen patient's parameters (the defaults until others are downloaded).
    /// </summary>
    public HA_MEMO_Param current_MEMO_Param
    {
        get
        {
            if (memoParam == null || !memoParam.IsAssociatedWithPatient(HA_User.GetChoosen.patient, 0))
            {
                memoParam = aMEMO_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient, 0);
                aMEMO_Result_Collection.OnlyKeepResultsForThisPatient(HA_User.GetChoosen.patient);
                aMEMO_Result_Collection.ForceTrainingSessionRestart();
                GamePoints = 0;
            }
            return memoParam;
        }
    }

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        // The image collection (src/Resources/MEMO/ImageContainer.json).
        TextAsset containerText = Resources.Load<TextAsset>("MEMO/ImageContainer");
        if (containerText != null)
        {
            JsonData containerJson = JsonMapper.ToObject(containerText.text);
            currentImageContainer = new MEMODataStructures.MEMOImageContainer(containerJson);
            editImageContainer = new MEMODataStructures.MEMOImageContainer(containerJson);
        }
    }

    public HA_MEMO_Result CreateAndAppendResult(MEMOConst.ContainerUsageElement taskKind, HA_DataID imageContainerID, string imageContainerTitle)
    {
        return aMEMO_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_MEMO_Param,
            new MEMO_ResultConstructorArgs(taskKind, imageContainerID, imageContainerTitle));
    }

    /// <summary>
    /// Ends a training: its points go to the patient's points and it is saved to the server.
    /// </summary>
    public void SwitchDifficulies_SaveResult(HA_MEMO_Result currentResult)
    {
        currentResult.EndDT = System.DateTime.Now;
        GamePoints += currentResult.GamePoints;
        StartCoroutine(aMEMO_Result_Collection.SaveAlleUnsaved(GamePoints, 0));
    }

    /// <summary>
    /// Moves the element at index one place up (towards index 0) or down; at either end nothing moves.
    /// </summary>
    public static void MoveUpDown<T>(List<T> list, int index, bool up)
    {
        int other = up ? index - 1 : index + 1;
        if (index < 0 || index >= list.Count || other < 0 || other >= list.Count)
        {
            return;
        }
        T element = list[index];
        list[index] = list[other];
        list[other] = element;
    }
}
