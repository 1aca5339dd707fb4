// Stands in for the members the built files use of classes whose own files are still on the <Compile Remove> list; delete a class here when its file comes into the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
/// EYEWDataSaver.cs (issue 12): what the login
/// scene's logout asks of them (their instance stays null until their file is built).
/// </summary>
public class EYEWDataSaver : MonoBehaviour
{
    public static EYEWDataSaver instance;
    public void HandleLogout() { }
}

namespace ObdaRo
{
    /// <summary>Names the bridged trainings below in the server's endpoint paths.</summary>
    public class BridgedTrainName : TrainApiNameReturner<string>
    {
        public string GetTrainAPIName(string name) => name;
    }

    /// <summary>
    /// ObdaRo/EYEW.cs (it waits for its module's param and result classes): the session overview
    /// UserDataSaver reads, through AnyTrain's request.
    /// </summary>
    public class EYEW { public static IEnumerator GetSessionsOverview(HA_Patient p, int n, int skip, GlobalConst.HA_TrainModule m, int hint, Action<int, List<Session_Result_Overview>> cb) => BridgedTrain.GetSessionsOverview(p, n, skip, m, "EYEW", cb); }
    public class BridgedTrain : AnyTrain<object, object, BridgedTrainName, string> { }
}
