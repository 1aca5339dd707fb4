/*
 * Supplies the MEMO training type: a name returner that ignores its argument and always yields
 * "MEMO", and a coroutine that posts a request built from the patient to the user data server and
 * hands back the parsed parameters and game points.
 */
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;
using ObdaRo;
using UnityEngine;

namespace ObdaRo {
  public class MEMOTrainNameReturner : TrainApiNameReturner<int> {
    public string GetTrainAPIName(int ignored) {
      return "MEMO";
    }
  };

  public class MEMO : AnyTrain<HA_MEMO_Param, HA_MEMO_Result, MEMOTrainNameReturner, int> {
    public static IEnumerator GetTrainingContinueData(
      HA_Patient patient,
      Action<HA_MEMO_Param, int> callback
    ) {
      yield return JSON.wwwJSONRequestJSONResponse(
        url: APIServerAddrs.UserDataServer() + "api/getMEMOTrainingContinueData",
        postDataJSONObj: new AnyTrainGetTrainingContinueDataRequestHelper(patient),
        successCallback: delegate (LitJson.JsonData jsonData) {
          // Runs before the values are read. On any failure, including an empty or non-JSON body,
          // callback is never called.
          General.UpdateLoginDataAfterAPICall(jsonData);
          int gamePoints = (int) jsonData["GamePoints"];
          callback(
            new HA_MEMO_Param(jsonData["Param"], patient), gamePoints
          );
        }, failCallback: delegate (long ignoredA, string ignoredB) {
    });
    }
  }

}
