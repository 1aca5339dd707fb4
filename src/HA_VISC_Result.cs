/*
 * Keeps the screening results of a run and the parameter sets they were made with, and writes both
 * out as JSON through LitJson. HA_VISC_Result_Container creates each result and later walks its
 * list in a coroutine. It saves a result's param before the result itself, since the result's JSON
 * carries the param's ID. An unset HA_DataID marks a result or param as not yet saved, and the
 * save calls are handed SetIDAfterSave to store the server's ID. HA_VISC_Param keeps its
 * screenings as a ';'-separated string of enum numbers but reads and writes them in JSON as enum
 * names, while the factory and container build and look up params per patient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//##########################################################
//##########################################################
//################## HA_VISC_Result_Container

public class HA_VISC_Result_Container
{
  #region VARIABLES ********************************
  /// <summary>
  /// Results are kept in creation order and nothing ever removes them; saved ones stay in the list
  /// and are skipped by the NeedsSaving check.
  /// </summary>
  List<HA_VISC_Result> Results;
  #endregion

  #region CONSTRUCTOR ******************************
  public HA_VISC_Result_Container()  
  { 
    Results = new List<HA_VISC_Result>();
  }
  #endregion
  
  /// <summary>
  /// Every result is stored here before it is returned, so SaveAlleUnsaved picks it up on each call
  /// until it has an ID.
  /// </summary>
  public HA_VISC_Result CreateAndAppendResult(HA_Patient aPatient, HA_VISC_Param param, VISCConst.VISCScreenings aSelectedScreening)
  {
    HA_VISC_Result res = new HA_VISC_Result(aPatient, param, aSelectedScreening);
    
    Results.Add(res);
    
    return res;
  }
  
  /// <summary>
  /// When run as a Unity coroutine, saves go in list order and one request at a time, because each
  /// yield waits for the ObdaRo coroutine before the next request starts.
  /// </summary>
  public IEnumerator SaveAlleUnsaved() 
  {
    var pat = UserDataSaver.instance.choosenUser.patient;
    // The count is taken once, so results appended while saves are in flight wait for the next
    // call.
    int count = Results.Count;
    for(int i = 0; i < count; i++)
    {
      var res = Results[i];
      if (res.NeedsSaving())
      {
        var param = res.GetParam();
        // A param is saved only while its ID is unset, and always before its result, because the
        // result's exporter writes Param.ParamID. Several results sharing one param save it once,
        // provided its callback has set the ID before the next result is reached.
        if(param.NeedsSaving())
        {
          yield return ObdaRo.VISC.SaveParam(param, param.SetIDAfterSave);
        }
        // The patient sent is the currently chosen user's, read once at the start, not the
        // PatientID stored in the result.
        yield return ObdaRo.VISC.SaveResult(res, pat, res.SetIDAfterSave);
      }
    }
  }
}

//##########################################################
//##########################################################
//################## HA_VISC_Result
/// <summary>
/// The result of one screening run: which screening, with which param, when it began. It is saved
/// once; the server answers with its ResultID (a screening has no session, so SetIDAfterSave takes
/// one ID). The screening scenes that would measure more are not in the project.
/// </summary>
public class HA_VISC_Result
{
  private HA_DataID ResultID;
  private HA_DataID PatientID;
  private HA_VISC_Param Param;
  public VISCConst.VISCScreenings CurrentScreening { get; private set; }
  public DateTime StartDT { get; private set; }
  public DateTime EndDT { get; private set; }

  /// <summary>
  /// Registers the LitJson exporter once, before the type is first used. It writes ResultID,
  /// ParamID and both times in round-trip "o" format, and leaves out PatientID and
  /// CurrentScreening.
  /// </summary>
  static HA_VISC_Result()
  {
    LitJson.JsonMapper.RegisterExporter<HA_VISC_Result>(
      (res, writer) => {
        writer.WriteObjectStart();
        writer.WritePropertyName("ResultID");
        writer.Write(res.ResultID.ToJsonValue());
        writer.WritePropertyName("ParamID");
        writer.Write(res.Param.ParamID.ToJsonValue());
        writer.WritePropertyName("StartDT");
        writer.Write(res.StartDT.ToString("o"));
        writer.WritePropertyName("EndDT");
        writer.Write(res.EndDT.ToString("o"));
        writer.WriteObjectEnd();
      });
  }

  /// <summary>
  /// StartDT is taken at construction and EndDT starts equal to it; nothing in this class sets
  /// EndDT again.
  /// </summary>
  public HA_VISC_Result(HA_Patient aPatient, HA_VISC_Param aParam, VISCConst.VISCScreenings aSelectedScreening)
  {
    // A fresh HA_DataID is unset, so NeedsSaving stays true until SetIDAfterSave runs.
    ResultID = new HA_DataID();
    PatientID = aPatient.patientID;
    Param = aParam;
    CurrentScreening = aSelectedScreening;
    StartDT = DateTime.Now;
    EndDT = StartDT;
  }

  public HA_VISC_Param GetParam()
  {
    return Param;
  }

  public bool NeedsSaving()
  {
    return ResultID.IsUnset();
  }

  public void SetIDAfterSave(HA_DataID newResultID)
  {
    ResultID = newResultID;
  }
}

//##########################################################
//##########################################################
//################## HA_VISC_Param
/// <summary>
/// Parameterset used for running a game of VISC.
/// </summary>
public class HA_VISC_Param : TrainingParam<int>
{
  private HA_DataID PatientID; //just for bookkeeping...
  
  public HA_DataID ParamID { get; private set; }
  public HA_DataID GetID()
  {
    return ParamID;
  }
  
  /// <summary>
  /// Stays true until the server's ID is stored. CloneAndChangeScreeningsToUse resets the ID on its
  /// copies, so a changed copy is saved as a new param.
  /// </summary>
  public bool NeedsSaving()
  {
    return ParamID.IsUnset();
  }
  
  public void SetIDAfterSave(HA_DataID newID)
  {
    ParamID = newID;
  }

  /// <summary>
  /// Screenings to use, as defined in VISCConst.VISCScreenings, as a string; 
  /// each number corresponds to one VISCScreenings enum value that is to be used.
  /// </summary>
  /// <value>e.g: "0; 1; 4"</value>
  public string ScreeningsToUse { get; private set; }
  /// <summary>
  /// Screenings to use as a List of VISCConst.VISCScreenings.
  /// </summary>
  /// <value>New list of screenings to use</value>
  public List<VISCConst.VISCScreenings> ScreeningsToUseList
  {
    // Checks each enum number from 0 to NUM_SCREENINGS-1 for appearing as text anywhere in
    // ScreeningsToUse. For example, "0;1;4" yields values 0, 1 and 4, always in ascending order
    // whatever the order in the string.
    get
    {
      var ret = new List<VISCConst.VISCScreenings>();
      
      for(int i = 0; i < VISCConst.NUM_SCREENINGS; i++)
      {
        if (ScreeningsToUse.IndexOf(i.ToString()) >= 0)
        {
          ret.Add((VISCConst.VISCScreenings)i);
        }
      }
      
      return ret;
    }
  }
  
  public static string ScreeningsToUseDEFAULT = "0;1;2;3;4;5;6;7;8";
  public static string ScreeningsToUseDEFAULT_PAT = "0;1;2;3;4;5;6";
  /// <summary>
  /// Both the JSON and the patient constructors start here, so ParamID is unset and the whole
  /// ScreeningsToUseDEFAULT list is on until something overwrites it.
  /// </summary>
  private void SetAllValuesToDefault(HA_Patient aPatient)
  { 
    ParamID      = new HA_DataID();
    PatientID    = aPatient.patientID;
    ScreeningsToUse = ScreeningsToUseDEFAULT;
  }


  #region CONSTRUCTORS   ***************************
  /// <summary>
  /// The exporter writes ScreeningsToUse as an array of enum names, not the stored number string,
  /// and the JSON constructor reads that same form back through Enum.Parse. PatientID is not
  /// written.
  /// </summary>
  static HA_VISC_Param()
  {
    // Don't write out ignore field.
    LitJson.JsonMapper.RegisterExporter<HA_VISC_Param>(
      (param, writer) => {
        // convert param to json
        writer.WriteObjectStart();
        writer.WritePropertyName("ParamID");
        writer.Write(param.ParamID.ToJsonValue());
        writer.WritePropertyName("ScreeningsToUse");
        writer.WriteArrayStart();
        foreach (var val in param.ScreeningsToUseList)
        {
          writer.Write(val.ToString());
        }
        writer.WriteArrayEnd();
        writer.WriteObjectEnd();
      });
  }


  /// <summary>
  /// Defaults are set first, so a JSON without ScreeningsToUse keeps the default list and only
  /// ParamID comes from the JSON.
  /// </summary>
  public HA_VISC_Param(LitJson.JsonData json, HA_Patient aPatient)
  {
    SetAllValuesToDefault(aPatient);
    
    //ID/Timestamps
    ParamID      = new HA_DataID(json, "ParamID");

    if (json.Keys.Contains("ScreeningsToUse"))
    {
      var list = new List<VISCConst.VISCScreenings>();
      var jsonList = json["ScreeningsToUse"];
      for(int i = 0; i < jsonList.Count; i++)
      {
        // Each entry must be a JSON string. A name that Enum.Parse rejects is logged and skipped,
        // so the remaining entries still load.
        var string_val = (string)jsonList[i];
        try {
          var enum_val = (VISCConst.VISCScreenings)Enum.Parse(typeof(VISCConst.VISCScreenings), string_val);
          list.Add(enum_val);
        } catch (ArgumentException) {
          Debug.LogErrorFormat("Got unexpected value for VISCConst.VISCScreenings {0}", string_val);
        }
      }
      
      // The parsed values are stored back as numbers; for example, the names of enum values 0 and
      // 4 become "0;4".
      ScreeningsToUse = String.Join(";", System.Linq.Enumerable.Select(list, enumVal => ((int)enumVal).ToString()));
    }
  }
 

  public HA_VISC_Param(HA_Patient aPatient)
  {
    SetAllValuesToDefault(aPatient);
  }
  
  /// <summary>
  /// Copies both IDs and the screenings as they stand, ParamID included; a null argument throws
  /// NotImplementedException.
  /// </summary>
  public HA_VISC_Param(HA_VISC_Param other)
  {
    if (other == null)
    {
      throw new NotImplementedException();
    }

    ParamID      = other.ParamID;
    PatientID    = other.PatientID;
    ScreeningsToUse = other.ScreeningsToUse; //may be null!
  }
  #endregion
  
  #region CLONING ********************************** 
  
  /// <summary>
  /// Index i in the array stands for enum value i, so {true, false, true} becomes "0;2", which the
  /// string overload then compares as text.
  /// </summary>
  public HA_VISC_Param CloneAndChangeScreeningsToUse(bool[] newScreeningsToUse)
  {
    var ints_only = new List<int>();
    for(int i = 0; i < newScreeningsToUse.Length; i++)
    {
      if (newScreeningsToUse[i])
      {
        ints_only.Add(i);
      }
    }
    
    return CloneAndChangeScreeningsToUse(String.Join(";", System.Linq.Enumerable.Select(ints_only, i => i.ToString())));
  }

  public HA_VISC_Param CloneAndChangeScreeningsToUse(string newScreeningsToUse)
  {
    // An identical string returns this same object, so there is no new param to save; any textual
    // difference, even in spacing, makes a copy.
    if (ScreeningsToUse == newScreeningsToUse) return this;
    // The copy gets a fresh, unset ParamID, so NeedsSaving is true and it is saved as a new param;
    // the original object is left unchanged.
    return new HA_VISC_Param(this) { ScreeningsToUse = newScreeningsToUse, ParamID = new HA_DataID() };
  }
  #endregion
  
  #region BOOK-KEEPING ********************************
  /// <summary>
  /// Compares the patient's ID with the one taken at default setup or copied from another param;
  /// the int argument plays no part.
  /// </summary>
  public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
  {
    return (patient.patientID == PatientID);
  }
  #endregion
}

/// <summary>
/// Both builders ignore the int argument, and the JSON builder falls back to defaults for any field
/// the JSON lacks.
/// </summary>
public class HA_VISC_Param_Factory : TrainingParamFactory<HA_VISC_Param, int>
{
  public HA_VISC_Param BuildForPatient(HA_Patient patient, int unused)
  {
    return new HA_VISC_Param(patient);
  }
  
  public HA_VISC_Param BuildForPatientFromJSON(HA_Patient patient, int unused, LitJson.JsonData json)
  {
    return new HA_VISC_Param(json, patient);
  }
}

public class HA_VISC_Param_Container : TrainingParamContainer<HA_VISC_Param, HA_VISC_Param_Factory, int>
{
  /// <summary>
  /// VISCDataSaver calls this when no param was downloaded for the chosen patient.
  /// </summary>
  public HA_VISC_Param GetParamForPatient(HA_Patient patient)
  {
    int unused = 0; //filler parameter - should not have been part of the signature
    return GetParamForPatient(patient, unused);
  }
}
