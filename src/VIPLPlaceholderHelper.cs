/*
 * Editor-side holder for a VIPL_Task: setting AttachedTask copies the task's name into the
 * serialized taskName, or clears it when the task is null.
 */
using UnityEngine;

public class VIPLPlaceholderHelper : MonoBehaviour
{
    [SerializeField]
    string taskName = null;      //for editor only

    VIPL_Task attachedTask;
    public VIPL_Task AttachedTask
    {
        get { return attachedTask; }

        set
        {
            attachedTask = value;
            if (attachedTask == null) { taskName = null; }
            else
            {
                taskName = attachedTask.taskName;
            }
        }
    }

    public string timeOX = "OOOOOOOOOOOOOO";
}
