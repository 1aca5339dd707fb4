// Stands in for the members the built files use of classes whose own files are still on the <Compile Remove> list; delete a class here when its file comes into the build.
using UnityEngine;

/// <summary>
/// UserDataSaver.cs (issue 4): the user chosen for training, read by HA_User.GetChoosen.
/// </summary>
public class UserDataSaver : MonoBehaviour
{
    public static UserDataSaver instance;
    public HA_User choosenUser;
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
