/*
 * Connects the generic training client to the EYEW module through a name returner that returns
 * "EYEW" whatever its hint. GetTrainingContinueData fetches resume data and gives the callback the
 * parsed parameters and game points. Its error handler is empty, so the callback runs only on
 * success.
 */
using LitJson;
using System.Collections;

namespace ObdaRo
{
    public class EYEWTrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "EYEW";
        }
    }

    public class EYEW : AnyTrain<HA_EYEW_Param, HA_EYEW_Result, EYEWTrainNameReturner, int>
    {
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_EYEW_Param, int> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getEYEWTrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                (JsonData jsonData) => {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    int GamePoints = (int)(jsonData["GamePoints"]);
                    callback(new HA_EYEW_Param(jsonData["Param"], patient), GamePoints);
                },
                (long responseCode, string err) => { }
             );
        }
    }
}
