/*
 * Fetches the saved VIME training state from the user data server. VIMETrainNameReturner gives
 * AnyTrain the fixed API name "VIME". GetTrainingContinueData posts the patient request and, on
 * success, refreshes login data before passing the parameters, game points and available levels to
 * the callback.
 */
using System;
using System.Collections;

// boolean not necessary, because tracked and visualized parameters are identical. However, change that as soon as they differ

namespace ObdaRo
{
    public class VIMETrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "VIME";
        }
    }

    public class VIME : AnyTrain<HA_VIME_Param, HA_VIME_Result, VIMETrainNameReturner, int>
    {
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_VIME_Param, int, VIME_LevelAvailable> callback)
        {
            var requestData = new AnyTrainGetTrainingContinueDataRequestHelper(patient);

            // The failure handler is empty, so callback is never invoked when the request fails.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getVIMETrainingContinueData",
                requestData,
                (jsonData) =>
                {
                    // This runs before the callback, so anything it updates is already in place
                    // when the callback runs.
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var gamePoints = ((int)jsonData["GamePoints"]);
                    var levelData = jsonData["LevelAvailable"];

                    callback(
                        new HA_VIME_Param(jsonData["Param"], patient), 
                        gamePoints,
                        new VIME_LevelAvailable(levelData)
                        );
                },
                (ignoredA, ignoredB) =>
                {
                });
        }

    }
}
