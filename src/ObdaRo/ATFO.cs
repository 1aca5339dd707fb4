/*
 * Connects the generic training client to the ATFO module. The name returner supplies "ATFO" for
 * AnyTrain to place in its endpoint URLs and ignores its int hint. GetTrainingContinueData fetches
 * the data needed to resume training and passes the parsed parameters, game points and puzzle
 * level stars to the callback.
 */
using LitJson;
using System.Collections;

namespace ObdaRo
{
    public class ATFOTrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "ATFO";
        }
    }

    public class ATFO : AnyTrain<HA_ATFO_Param, HA_ATFO_Result, ATFOTrainNameReturner, int>
    {
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_ATFO_Param, int, ATFO_PuzzleLevelStars> callback)
        {
            // The callback is called only from the success handler; the error handler here is
            // empty.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getATFOTrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                (JsonData jsonData) => {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    int GamePoints = (int)(jsonData["GamePoints"]);
                    JsonData PuzzleLevelStars = jsonData["PuzzleLevelStars"];

                    callback(new HA_ATFO_Param(jsonData["Param"], patient), GamePoints, new ATFO_PuzzleLevelStars(PuzzleLevelStars));
                },
                (long responseCode, string err) => { }
             );
        }
    }
}
