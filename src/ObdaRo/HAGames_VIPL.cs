/*
 * Fetches the saved VIPL training state from the user data server. VIPLTrainNameReturner gives
 * AnyTrain the fixed API name "VIPL". GetTrainingContinueData posts the patient request and, on
 * success, refreshes login data before passing the parameters, game points and finished levels to
 * the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// [ColorCountIndex][PatternIndex]


namespace ObdaRo
{
    public class VIPLTrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "VIPL";
        }
    }

    public class VIPL : AnyTrain<HA_VIPL_Param, HA_VIPL_Result, VIPLTrainNameReturner, int>
    {
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_VIPL_Param, int, VIPL_FinishedLevel> callback)
        {
            var requestData = new AnyTrainGetTrainingContinueDataRequestHelper(patient);

            // The failure handler is empty, so callback is never invoked when the request fails.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getVIPLTrainingContinueData",
                requestData,
                (jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var gamePoints = (int)jsonData["GamePoints"];
                    // Level data here is read from the "FinishedLevel" key and wrapped in
                    // VIPL_FinishedLevel.
                    var levelData = jsonData["FinishedLevel"];

                    callback(
                        new HA_VIPL_Param(jsonData["Param"], patient),
                        gamePoints,
                        new VIPL_FinishedLevel(levelData)
                        );
                },
                (ignoredA, ignoredB) =>
                {
                });
        }

    }
}
