/*
 * Fetches the saved training state of the SMEM or CMEM memory game from the user data server.
 * SMEM_CMEMTrainNameReturner gives AnyTrain the API name for a game mode. GetTrainingContinueData
 * takes the name from a train module, posts the patient request, and passes the parsed parameters,
 * game points and level stars to the callback.
 */
using System;
using System.Collections;

// SMEM: [Step][NumCards][LetterNum]


namespace ObdaRo
{
    public class SMEM_CMEMTrainNameReturner : TrainApiNameReturner<SMEM_GameMode>
    {
        public string GetTrainAPIName(SMEM_GameMode trainAPIApiNameHint)
        {
            // Only gmStandard maps to "SMEM"; every other game mode yields "CMEM".
            if (trainAPIApiNameHint == SMEM_GameMode.gmStandard) return "SMEM";
            return "CMEM";
        }
    }

    public class SMEM_CMEM : AnyTrain<HA_SMEM_Param, HA_SMEM_Result,
        SMEM_CMEMTrainNameReturner, SMEM_GameMode>
    {

        public static IEnumerator GetTrainingContinueData(HA_Patient patient, GlobalConst.HA_TrainModule train, Action<HA_SMEM_Param, int, SMEM_PuzzleLevelStars> callback)
        {
            string api;
            if (train == GlobalConst.HA_TrainModule.CMEM)
            {
                api = "CMEM";
            }
            else if (train == GlobalConst.HA_TrainModule.SMEM)
            {
                api = "SMEM";
            }
            else
            {
                // This is an iterator, so the exception is raised on the first MoveNext, not when
                // the method is called.
                throw new ArgumentOutOfRangeException("train");
            }

            var requestData = new AnyTrainGetTrainingContinueDataRequestHelper(patient);

            // The module name is spliced into the route; for example, CMEM gives
            // "api/getCMEMTrainingContinueData". The failure handler is empty, so callback never
            // runs when the request fails.
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/get" + api + "TrainingContinueData",
                requestData,
                (jsonData) =>
                {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var gamePoints = (int)jsonData["GamePoints"];
                    var levelData = jsonData["PuzzleLevelStars"];

                    callback(
                        new HA_SMEM_Param(jsonData["Param"], HA_SMEM_Param.TrainModule2SMEMGameMode(train), patient),
                        gamePoints,
                        new SMEM_PuzzleLevelStars(levelData)
                        );
                },
                (ignoredA, ignoredB) =>
                {
                });
        }
    }
}
