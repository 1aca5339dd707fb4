// Stands in for the members the built files use of classes whose own files are still on the <Compile Remove> list; delete a class here when its file comes into the build.
using UnityEngine;

/// <summary>
/// UserDataSaver.cs (issue 4): the user chosen for training, read by HA_User.GetChoosen, and the
/// logged-in therapist, read by ObdaRo.General.
/// </summary>
public class UserDataSaver : MonoBehaviour
{
    public static UserDataSaver instance;
    public HA_User loggedinUser;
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

/// <summary>
/// HighScoreSceneScript.cs (issue 6): the name and points of a high-score entry (ObdaRo.General.ReadHighscoreLists).
/// </summary>
public class HighScoreSceneScript : MonoBehaviour
{
    public class NameAndPoints
    {
        public string name;
        public int points;

        public NameAndPoints(string aName, int aPoints)
        {
            name = aName;
            points = aPoints;
        }
    }
}

/// <summary>
/// PatientEditSceneScript.cs (issue 4): whether the server allows inviting a therapist (ObdaRo.General's server config).
/// </summary>
public class PatientEditSceneScript : MonoBehaviour
{
    public static bool allowTherapistInvite;
}

/// <summary>
/// TrainingRecommendation.cs (needs every module's param factory): the recommended module and its
/// merged reasons (ObdaRo.General.GetTrainingRecommendations).
/// </summary>
public class TrainingRecommendation
{
    public GlobalConst.HA_TrainModule Recommended { get; private set; }
    private readonly System.Collections.Generic.List<LitJson.JsonData> reasons = new System.Collections.Generic.List<LitJson.JsonData>();

    public TrainingRecommendation(LitJson.JsonData json)
    {
        Recommended = ObdaRo.JSON.GetEnumVal<GlobalConst.HA_TrainModule>(json, "Recommended", GlobalConst.HA_TrainModule.Unknown);
        reasons.Add(json);
    }

    public void AddMoreReasons(TrainingRecommendation other)
    {
        reasons.AddRange(other.reasons);
    }
}
