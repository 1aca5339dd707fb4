/*
 * Keeps the chosen patient's current screening param, the next repetition number of each
 * screening, and the results made during play, in one object that survives scene loads.
 * InitializeCurrentValues must run for each patient first: it downloads the param to continue with
 * and the sessions overview, which seeds the repetition counters. Results are then made with
 * CreateAndAppendResult and sent by the Save_VISC_Result coroutine, while GetNextRepetitonValue
 * hands out repetition numbers. The counters and param persist until the patient changes or
 * ForceTrainingSessionRestart runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.Analytics;

/// <summary>
/// Internal storage + dispatch class for writing all training results to
///  the back-ends at once.
/// </summary>
public class VISCDataSaver : MonoBehaviour
{
  #region VARIABLES ****************************
  public static VISCDataSaver instance;
  
  private HA_VISC_Result_Container     aVISC_Result_Collection;
  public HA_VISC_Result currentResult;
  
  //----- training params:
  private HA_VISC_Param_Container aVISC_Param_Collection;
  public HA_VISC_Param current_VISC_Param { get; private set; }

  #endregion

  #region Start ****************************
  void Awake()
  {
    MakeSingleton();
  }
  #endregion
  
  #region Make this a singleton  ***************************
  /// <summary>
  /// A second copy, such as one in a scene loaded again, destroys its own GameObject, so instance
  /// stays the first one.
  /// </summary>
  void MakeSingleton()
  {
    if (instance != null)
    {
      Destroy(gameObject);
    } else {
      instance = this;
      DontDestroyOnLoad(gameObject);
    }
  }
  #endregion

  #region Initialize current values (training-session )  ***************************
  /// <summary>
  /// doneCallback is invoked on every path, including the two early exits.
  /// </summary>
  public IEnumerator InitializeCurrentValues(System.Action doneCallback)
  {
    if (HA_User.GetChoosen == null)
    {
      doneCallback();
      yield break;
    }

    HA_DataID choosen_pat = HA_User.GetChoosen.patient.patientID;
    // The param and the repetition counters are kept per patient: they are read again only when
    // the patient changes (or after ForceTrainingSessionRestart).
    if (LastPatientID == choosen_pat)
    {
      doneCallback();
      yield break;
    }
    LastPatientID = choosen_pat;
    // The counters are cleared before the download so that no value from the previous patient
    // survives for a screening missing from the new overview.
    NextRepetionValues.Clear();
    
    // Set to null so the check after the downloads can tell whether GetScreeningContinueData
    // delivered a param.
    current_VISC_Param = null;
    
    System.Action<HA_VISC_Param> downloadCallue = (downloadedParam) => {
      aVISC_Param_Collection.Add(downloadedParam);
      current_VISC_Param = downloadedParam;
    };
    yield return ObdaRo.VISC.GetScreeningContinueData(HA_User.GetChoosen.patient, downloadCallue);
    
    var freshOverview = UserDataSaver.instance.screeningResultsSummary;
    // A cached summary is reused unless it is more than two hours old; either way
    // ReadScreeningRepetitionFromLastTime fills the counters.
    if (freshOverview == null || freshOverview.IsOld())
    {
      yield return ObdaRo.VISC.GetSessionsOverview(HA_User.GetChoosen.patient, ReadScreeningRepetitionFromLastTime);
    } else {
      ReadScreeningRepetitionFromLastTime(freshOverview);
    }
    
    if (current_VISC_Param == null)
    {
      current_VISC_Param = aVISC_Param_Collection.GetParamForPatient(HA_User.GetChoosen.patient);
    }

    doneCallback();
  }
  
  /// <summary>
  /// Takes the last session in each screening's list, which is the latest by EndDT when the
  /// overview was built sorted. The overview stores only non-empty lists, so that element exists.
  /// For example, a last Repetition of 2 stores 3.
  /// </summary>
  private void ReadScreeningRepetitionFromLastTime(VISC_AllSessionsOverview downloadedResults)
  {
    foreach(var kv in downloadedResults)
    {
      var screening = kv.Key;
      var values = kv.Value;
      
      var lastVal = values[values.Count - 1];
      //write 1 larger since we need the next repetition
      var new_repetition = lastVal.Repetition + 1;
      NextRepetionValues[screening] = new_repetition;
    }
  }
  #endregion
  
  //########################################################
  #region CONSTRUCTOR  ***************************
  public VISCDataSaver() 
  {
    // The fields are set in the constructor so they exist before Awake, and a fresh LastPatientID
    // is unset, so the first InitializeCurrentValues compares against an unset ID.
    aVISC_Result_Collection = new HA_VISC_Result_Container();
    //----- all other stuff:
    aVISC_Param_Collection = new HA_VISC_Param_Container();
    LastPatientID = new HA_DataID();
    NextRepetionValues = new Dictionary<VISCConst.VISCScreenings, int>();
  }
  #endregion

  #region public functions for writing/updating current values (training-session )  ***************************
  
  private Dictionary<VISCConst.VISCScreenings, int> NextRepetionValues;
  
  /// <summary>
  /// Returns the stored number and advances it by one, while a screening with no number yet returns
  /// 0 and stores 1. A WordPairs1 call also sets WordPairs2 to the number just returned, so a
  /// following WordPairs2 call gets the same repetition. For example, with WordPairs1 at 3 the call
  /// returns 3 and leaves WordPairs1 at 4 and WordPairs2 at 3.
  /// </summary>
  public int GetNextRepetitonValue(VISCConst.VISCScreenings screening)
  {
    if (NextRepetionValues.ContainsKey(screening))
    {
      var next = NextRepetionValues[screening];
      if (screening == VISCConst.VISCScreenings.WordPairs1)
      {
        NextRepetionValues[VISCConst.VISCScreenings.WordPairs1] = next + 1;
        NextRepetionValues[VISCConst.VISCScreenings.WordPairs2] = next;
      } else {
        NextRepetionValues[screening] = NextRepetionValues[screening] + 1;
      }
      return next;
    } else {
      if (screening == VISCConst.VISCScreenings.WordPairs1)
      {
        NextRepetionValues[VISCConst.VISCScreenings.WordPairs1] = 1;
        NextRepetionValues[VISCConst.VISCScreenings.WordPairs2] = 0;
      } else {
        NextRepetionValues[screening] = 1;
      }
      return 0;
    }
  }

  /// <summary>
  /// Uses whatever current_VISC_Param holds at this moment, and records the result as currentResult
  /// for Save_VISC_Result.
  /// </summary>
  public HA_VISC_Result CreateAndAppendResult(VISCConst.VISCScreenings aSelectedScreening)
  {
    currentResult = aVISC_Result_Collection.CreateAndAppendResult(HA_User.GetChoosen.patient, current_VISC_Param, aSelectedScreening);
    return currentResult;
  }
  
  /// <summary>
  /// The analytics event is sent only when online. It names the screening of currentResult, the
  /// result made last by CreateAndAppendResult.
  /// </summary>
  public IEnumerator Save_VISC_Result()
  {
    if (GlobalConst.IsInternetAvailable)
    {
      // Age is the current year minus the year of birth, ignoring the birthday; age_div10 uses
      // integer division, so 37 gives 3.
      int age = (System.DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth);
      var customEventName = "VISCresultSave";
      var customEventData = new Dictionary<string,object>();
      customEventData.Add("language",       UserDataSaver.instance.choosenUser.patient.speech);
      customEventData.Add("gender",         UserDataSaver.instance.choosenUser.patient.gender.ToString());
      customEventData.Add("therapyReason",  UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
      customEventData.Add("age",            age);
      customEventData.Add("age_div10",      age/10);
      customEventData.Add("screening",      currentResult.CurrentScreening);

      Analytics.CustomEvent(customEventName, customEventData);
    }

    // Saves every unsaved result, not only currentResult, whether online or not.
    yield return aVISC_Result_Collection.SaveAlleUnsaved();
  }
  
  /// <summary>
  /// The new param becomes current for results made afterwards. A param from
  /// CloneAndChangeScreeningsToUse has an unset ID and is saved together with the first such
  /// result.
  /// </summary>
  public void UpdateCurrentParam(HA_VISC_Param newParam) 
  { 
    aVISC_Param_Collection.Add(newParam);
    current_VISC_Param = newParam;
  }
  #endregion
  
  //----------------------------------------------------------------------------
  #region LOGOUT HANDLING (MULTI-USER!)  ***************************
  HA_DataID LastPatientID;
    
  /// <summary>
  /// Forces a restart of the training session at the next game start
  /// </summary>
  public void ForceTrainingSessionRestart()
  {
    LastPatientID = new HA_DataID(); //new = Unset
  }
  
  public void HandleLogout()
  {
    // Logout only forgets the last patient: the counters and current param are replaced on the
    // next InitializeCurrentValues, while stored results remain.
    ForceTrainingSessionRestart();
  }
  #endregion    
}
