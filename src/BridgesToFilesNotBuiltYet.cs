// Stands in for the members the built files use of classes whose own files are still on the <Compile Remove> list; delete a class here when its file comes into the build.
using UnityEngine;

/// <summary>
/// UserDataSaver.cs (issue 4): the user chosen for training, read by HA_User.GetChoosen.
/// </summary>
public class UserDataSaver : MonoBehaviour
{
    public static UserDataSaver instance;
    public HA_User choosenUser;
    public GlobalConst.HA_TrainModule currentTrainModule;
}

/// <summary>
/// ATFODataSaver.cs (issue 10): the image pool a theme change drops (HA_Patient.SetThemeChoice).
/// </summary>
public class ATFODataSaver : MonoBehaviour
{
    public static ATFODataSaver instance;
    public object imgPool;
}

/// <summary>
/// SMEMDataSaver.cs (issue 10): the image pool a theme change drops (HA_Patient.SetThemeChoice).
/// </summary>
public class SMEMDataSaver : MonoBehaviour
{
    public static SMEMDataSaver instance;
    public object imgPool;
}

/// <summary>
/// APHATrainingSceneScript.cs (issue 13): HA_UI_Helpers stops the training's hint animation when a
/// picture is enlarged; this stand-in has no hint running.
/// </summary>
public class APHATrainingSceneScript : MonoBehaviour
{
    public void StopHintAnimation()
    {
    }
}
