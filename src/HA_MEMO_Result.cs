/*
 * Holds the outcome of one MEMO training task for a patient: counts of solved and correctly solved
 * tasks, game points, start and end times, and the IDs of the result, session, parameters and
 * image container. Setters mark the record dirty only when a value actually changes, and
 * SetIDAfterSave clears that flag once a save has assigned IDs. A static constructor registers a
 * LitJson exporter so JsonMapper writes the record as a flat JSON object. MEMO_ResultFactory
 * builds instances from a MEMO_ResultConstructorArgs bundle, and HA_MEMO_Result_Container binds
 * these types into the generic result container.
 */
using System;
using LitJson;
using ObdaRo;

public class HA_MEMO_Result : TrainingResult<HA_MEMO_Param, int> {
  private int numSolvedTasks;
  private int numCorrectSolvedTasks;
  /// <summary>
  /// Dirty flag, set by the constructor and by any setter that changes a value, and cleared only by
  /// SetIDAfterSave; NeedsSaving reads it.
  /// </summary>
  private bool DataSetChanged;
  private HA_DataID ResultID;
  private HA_DataID SessionID;
  private HA_DataID PatientID;
  private HA_MEMO_Param Param;
  private DateTime startDT;
  private DateTime endDT;
  private int gamePoints;

  /// <summary>
  /// Assigning the same count again leaves the dirty flag untouched, so repeated writes of an
  /// unchanged value do not trigger a save.
  /// </summary>
  public int NumSolvedTasks { get { return numSolvedTasks; } set { if (numSolvedTasks != value) { numSolvedTasks = value; DataSetChanged = true; } } }
  public int NumCorrectSolvedTasks { get { return numCorrectSolvedTasks; } set { if (numCorrectSolvedTasks != value) { numCorrectSolvedTasks = value; DataSetChanged = true; } } }
  /// <summary>
  /// Derived rather than stored: 10 solved with 7 correct gives 3 errors.
  /// </summary>
  public int NumErrors { get { return numSolvedTasks - numCorrectSolvedTasks; } }

  public MEMOConst.ContainerUsageElement TaskKind { get; private set; }
  public HA_DataID TaskID { get; private set; }
  public string TaskName { get; private set; }

  /// <summary>
  /// Called after a save to store the IDs it produced and clear the dirty flag, so NeedsSaving
  /// returns false until the next change.
  /// </summary>
  public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID) {
    ResultID = newResultID;
    SessionID = sessionID;
    DataSetChanged = false;
  }

  /// <summary>
  /// A different session ID also advances EndDT to now through its forward-only setter and marks
  /// the record dirty; passing the same ID changes nothing.
  /// </summary>
  public void SetSessionID(HA_DataID _sessionID) {
    if (SessionID != _sessionID)  {
      SessionID = _sessionID;
      EndDT = DateTime.Now;
      DataSetChanged = true;
    }
  }

  public HA_DataID GetPatientID() {
    return PatientID;
  }

  public HA_MEMO_Param GetParam() {
    return Param;
  }

  public DateTime StartDT {
    get { return startDT; }
    // Changing the start also pushes EndDT to the current time, through the forward-only EndDT
    // setter.
    set { if (startDT != value) { startDT = value; EndDT = DateTime.Now; DataSetChanged = true; } }
  }
  public DateTime GetStartDT() { return startDT; }

  public DateTime EndDT {
    get { return endDT; }
    // EndDT only moves forward: a value earlier than or equal to the stored one is ignored, so
    // from the initial MinValue any later time is accepted.
    set { if (endDT < value) { endDT = value; DataSetChanged = true; } }
  }

  public DateTime GetEndDT() { return endDT; }

  public int GamePoints {
    get { return gamePoints; }
    set { if (gamePoints != value) { gamePoints = value; DataSetChanged = true; } }
  }

  public int GetGamePoints() { return gamePoints; }
  /// <summary>
  /// Returns the raw enum value, which is a single bit (1, 2, 4, 8, 16, 32), not the 0-5 ordinal
  /// from GetSessionLevel: UsageSlideSort gives 8 here but 5 there.
  /// </summary>
  public int GetLevel() { return (int) TaskKind; }

  static HA_MEMO_Result() {
    // Registered in the static constructor so JsonMapper uses this writer for every
    // HA_MEMO_Result; it reads Param.ParamID, so Param must be non-null when exporting.
    JsonMapper.RegisterExporter<HA_MEMO_Result>((res, writer) => {
      writer.WriteObjectStart();
      writer.WritePropertyName("ResultID");
      writer.Write(res.ResultID.ToJsonValue());
      writer.WritePropertyName("SessionID");
      writer.Write(res.SessionID.ToJsonValue());
      writer.WritePropertyName("ParamID");
      writer.Write(res.Param.ParamID.ToJsonValue());
      writer.WritePropertyName("StartDT");
      // The round-trip format "o" writes the full date, time and kind, so the value parses back
      // unchanged.
      writer.Write(res.startDT.ToString("o"));
      writer.WritePropertyName("EndDT");
      writer.Write(res.endDT.ToString("o"));
      writer.WritePropertyName("GamePoints");
      writer.Write(res.gamePoints);
      writer.WritePropertyName("NumSolvedTasks");
      writer.Write(res.numSolvedTasks);
      writer.WritePropertyName("NumCorrectSolvedTasks");
      writer.Write(res.numCorrectSolvedTasks);
      writer.WritePropertyName("TaskKind");
      // TaskKind is written by enum name, for example UsageFindImageByTitle, not by its numeric
      // value.
      writer.Write(res.TaskKind.ToString());
      writer.WritePropertyName("TaskID");
      writer.Write(res.TaskID.ToJsonValue());
      writer.WritePropertyName("TaskName");
      writer.Write(res.TaskName);

      writer.WriteObjectEnd();
    });
  }

  /// <summary>
  /// Starts with fresh IDs, MinValue times and zero counts; the dirty flag is set, but NeedsSaving
  /// stays false until at least one task is solved.
  /// </summary>
  public HA_MEMO_Result(HA_Patient aPatient, HA_MEMO_Param aParam, MEMOConst.ContainerUsageElement aCurrentTaskKind, HA_DataID aImageContainerID, string aImageContainerName) {
    ResultID = new HA_DataID();
    SessionID = new HA_DataID();

    PatientID = aPatient.patientID;
    Param = aParam;

    startDT = DateTime.MinValue;
    endDT = DateTime.MinValue;
    gamePoints = 0;

    TaskKind = aCurrentTaskKind;
    numSolvedTasks = 0;
    numCorrectSolvedTasks = 0;
    TaskID = aImageContainerID;
    TaskName = aImageContainerName;
    
    DataSetChanged = true;
  }

  /// <summary>
  /// Zero solved tasks returns 0 instead of dividing by zero; 3 correct of 4 solved gives 100f * 3
  /// / 4 = 75.
  /// </summary>
  public float GetCorrectPercent() {
    if (numSolvedTasks == 0)
      return 0;
    return 100f * numCorrectSolvedTasks / numSolvedTasks;
  }

  /// <summary>
  /// A result with no solved tasks is not saved, even though the constructor marks it changed.
  /// </summary>
  public bool NeedsSaving() { 
    return DataSetChanged && numSolvedTasks > 0;
  }

  public bool IsAssociatedWithPatient(HA_Patient patient) {
    return PatientID == patient.patientID;
  }

  /// <summary>
  /// Maps the bit-flag task kind to a consecutive index 0-5 whose order matches
  /// MEMOConst.LEVEL_MARKER_NAMES, so the result can be passed to LevelMarkerName.
  /// </summary>
  public int GetSessionLevel() {
    switch (this.TaskKind) {      
      case MEMOConst.ContainerUsageElement.UsageSlideShow:
        return 0;
      case MEMOConst.ContainerUsageElement.UsageFindImageByTitle:
        return 1;     
      case MEMOConst.ContainerUsageElement.UsageFindTitleByImage:
        return 2; 
      case MEMOConst.ContainerUsageElement.UsageAskEasyQuestions:
        return 3;
      case MEMOConst.ContainerUsageElement.UsageAskAllQuestions:
        return 4;
      case MEMOConst.ContainerUsageElement.UsageSlideSort:
        return 5;      
      default:
        // Any value outside the six listed kinds, including combined flags, throws.
        throw new Exception();
    }
  }  
}

/// <summary>
/// Bundles the task-specific constructor values so the generic factory signature can carry them as
/// one argument.
/// </summary>
public class MEMO_ResultConstructorArgs {
  public MEMOConst.ContainerUsageElement CurrentTaskKind { get; private set; }
  public HA_DataID ImageContainerID { get; private set; }
  public string ImageContainerName { get; private set; }

  public MEMO_ResultConstructorArgs(MEMOConst.ContainerUsageElement aTaskKind, HA_DataID aImageContainerID, string aImageContainerName) {
    CurrentTaskKind = aTaskKind;
    ImageContainerID = aImageContainerID;
    ImageContainerName = aImageContainerName;
  }
}

/// <summary>
/// Copies the three fields of extraArgs into the HA_MEMO_Result constructor, so extraArgs must not
/// be null.
/// </summary>
public class MEMO_ResultFactory : TrainingResultFactory<HA_MEMO_Result, HA_MEMO_Param, MEMO_ResultConstructorArgs, int> {
  public HA_MEMO_Result BuildResult(HA_Patient aPatient, HA_MEMO_Param aParam, MEMO_ResultConstructorArgs extraArgs) {
    return new HA_MEMO_Result(aPatient, aParam, extraArgs.CurrentTaskKind, extraArgs.ImageContainerID, extraArgs.ImageContainerName);
  }
}

/// <summary>
/// Closes the generic container over the MEMO result, parameter, argument and factory types; the
/// empty body adds nothing to the base class.
/// </summary>
public class HA_MEMO_Result_Container : TrainingResultContainer<HA_MEMO_Result, HA_MEMO_Param, MEMO_ResultConstructorArgs, MEMO_ResultFactory, ObdaRo.MEMO, int, MEMOTrainNameReturner, int> {
}
