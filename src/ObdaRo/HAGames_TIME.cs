/*
 * Fetches the saved TIME training state from the user data server. TIMETrainNameReturner gives
 * AnyTrain the fixed API name "TIME". GetTrainingContinueData posts the patient request and, on
 * success, refreshes login data before passing the parameters, game points and puzzle level stars
 * to the callback.
 */
using System;
using System.Collections;

// [Step][PuzzleIndex]


namespace ObdaRo
{
    public class TIMETrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "TIME";
        }
    }


    public class TIME : AnyTrain<HA_TIME_Param, HA_TIME_Result, TIMETrainNameReturner, int>
    {
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_TIME_Param, int, TIME_PuzzleLevelStars> callback)
        {
            var requestData = new AnyTrainGetTrainingContinueDataRequestHelper(patient);

            // The failure handler is empty, so callback is never invoked when the request fails.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getTIMETrainingContinueData",
                requestData,
                (jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var gamePoints = (int)jsonData["GamePoints"];
                    var levelData = jsonData["PuzzleLevelStars"];

                    callback(
                        new HA_TIME_Param(jsonData["Param"], patient),
                        gamePoints,
                        new TIME_PuzzleLevelStars(levelData)
                        );
                },
                (ignoredA, ignoredB) =>
                {
                });
        }

    }
}
