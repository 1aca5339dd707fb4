using System;
using System.Collections;

// each ringset can be played nominal or reverse; the program will unlock them pairwise, e.g. if user could play 1,2 on nominal 
// and 1 on reverse, current unlocked - LevelAvailable - will be 1,2,1 (not 1,1,2). !! -> this equals "HAStripeTopQuantity_Property"


namespace ObdaRo
{
    public class VISATrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "VISA";
        }
    }

    public class VISA : AnyTrain<HA_VISA_Param, HA_VISA_Result, VISATrainNameReturner, int>
    {
        /// <summary>
        /// Loads the patient's saved VISA parameters, game points and unlocked levels, stored
        /// pairwise as nominal then reverse per ring set.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_VISA_Param, int, VISA_LevelAvailable> callback)
        {
            var requestData = new AnyTrainGetTrainingContinueDataRequestHelper(patient);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getVISATrainingContinueData",
                requestData,
                (jsonData) =>
                {
                    // The login data is updated without checking for a token, so the reply must
                    // contain one.
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var gamePoints = (int)jsonData["GamePoints"];
                    var levelData = jsonData["LevelAvailable"];

                    callback(
                        new HA_VISA_Param(jsonData["Param"], patient),
                        gamePoints,
                        new VISA_LevelAvailable(levelData)
                        );
                },
                (ignoredA, ignoredB) => 
                {
                });
        }
    }
}
