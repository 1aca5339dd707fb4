/*
 * Ties the ALER training to the shared AnyTrain types through a name returner that gives "ALER"
 * for any hint, and adds one request that fetches a patient's saved state so a training can
 * continue. That request builds the parameters, game points and finished levels from the response.
 */
using System;
using System.Collections;

namespace ObdaRo
{
    public class ALERTrainNameReturner : TrainApiNameReturner<int>
    {
        /// <summary>
        /// The hint is not read, so every caller gets the same name.
        /// </summary>
        public string GetTrainAPIName(int ignored)
        {
            return "ALER";
        }
    }

    public class ALER : AnyTrain<HA_ALER_Param, HA_ALER_Result, ALERTrainNameReturner, int>
    {
        /// <summary>
        /// Loads the patient's saved ALER parameters, game points and finished levels. Errors are
        /// swallowed, so the callback does not run on failure.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_ALER_Param, int, ALER_FinishedLevel> callback)
        {
            // The request body is built from the patient alone, and the response's Param field is
            // read together with that same patient.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getALERTrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                (jsonData) =>
                {
                    // Runs before the callback is built, so login data is refreshed first.
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    callback(
                        new HA_ALER_Param(jsonData["Param"], patient),
                        (int)jsonData["GamePoints"],
                        new ALER_FinishedLevel(jsonData["FinishedLevel"]));
                },
                (ignoredA, ignoredB) =>
                {
                });
        }
    }
}
