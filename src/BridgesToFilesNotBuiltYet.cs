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
/// TrainingRecommendation.cs (needs every module's param factory): the recommended module, its
/// merged reasons (ObdaRo.General.GetTrainingRecommendations) and their newest screening date.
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

    /// <summary>The reasons as the TIME, ALER, ATFO and SMEM savers read them; the bridge parses none (their params need every module's factory).</summary>
    public System.Collections.Generic.List<RecommedationReason> Reasons { get; } = new System.Collections.Generic.List<RecommedationReason>();

    /// <summary>Orders by the lowest percentage rank of the reasons, ascending (the module choice's sort).</summary>
    public int CompareTo(TrainingRecommendation other) => MinPercentageRank.CompareTo(other.MinPercentageRank);
    private float MinPercentageRank => reasons.SelectMany(j => Enumerable.Range(0, j["PercentageRank"].Count).Select(i => (float)ObdaRo.JSON.GetDouble(j["PercentageRank"], i))).DefaultIfEmpty(float.MaxValue).Min();

    /// <summary>The newest screening date of the reasons (UserDataSaver.UseScreeningRecommendation).</summary>
    public System.DateTime MaxScreeningDate
    {
        get
        {
            System.DateTime max = System.DateTime.MinValue;
            foreach (LitJson.JsonData json in reasons)
            {
                for (int i = 0; i < json["ScreeningDate"].Count; i++)
                {
                    System.DateTime date = ObdaRo.JSON.GetDateTime((string)json["ScreeningDate"][i]);
                    max = date > max ? date : max;
                }
            }
            return max;
        }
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
    /// ObdaRo/EYEW.cs and API_VISC.cs (they wait for their modules' param and result classes):
    /// the session overviews UserDataSaver reads, through AnyTrain's request.
    /// </summary>
    public class EYEW { public static IEnumerator GetSessionsOverview(HA_Patient p, int n, int skip, GlobalConst.HA_TrainModule m, int hint, Action<int, List<Session_Result_Overview>> cb) => BridgedTrain.GetSessionsOverview(p, n, skip, m, "EYEW", cb); }
    public class VISE { public static IEnumerator GetSessionsOverview(HA_Patient p, int n, int skip, GlobalConst.HA_TrainModule m, int hint, Action<int, List<Session_Result_Overview>> cb) => BridgedTrain.GetSessionsOverview(p, n, skip, m, "VISE", cb); }
    public class VISP { public static IEnumerator GetSessionsOverview(HA_Patient p, int n, int skip, GlobalConst.HA_TrainModule m, int hint, Action<int, List<Session_Result_Overview>> cb) => BridgedTrain.GetSessionsOverview(p, n, skip, m, "VISP", cb); }
    public class BridgedTrain : AnyTrain<object, object, BridgedTrainName, string> { }

    public class VISC
    {
        public static IEnumerator GetSessionsOverview(HA_Patient patient, Action<VISC_AllSessionsOverview> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/screening/getVISCSessionsOverview",
                new { PatientID = patient.patientID.ToJsonValue(), LoginToken = General.LoginToken, clientVer = ClientVer.v },
                (LitJson.JsonData jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    callback(new VISC_AllSessionsOverview(jsonData["Results"], jsonData["NormNames"], (bool)jsonData["ClientMustSort"]));
                },
                JSON.DefaultErrorHandler);
        }
    }
}
