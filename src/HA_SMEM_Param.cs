/*
 * Holds the settings for one patient's memory-game training: duration, game mode, aphasia mode,
 * auditive mode, memorize time limit and stars per level, plus a list of file names to skip.
 * Values start from defaults, may be overridden from a JSON object, and are written back through a
 * LitJson exporter registered in the static constructor. Each CloneAndChange method returns the
 * same instance when the value is unchanged. Otherwise it returns a copy with a fresh unset
 * ParamID, so NeedsSaving reports true until SetIDAfterSave records the assigned ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObdaRo;
using LitJson;
using UnityEngine;

public class HA_SMEM_Param : TrainingParam<SMEM_GameMode> {

    static HA_SMEM_Param() {
        // Registered when the type is first used. From then on JsonMapper writes every
        // HA_SMEM_Param through this exporter, so only the properties listed here reach the JSON,
        // in this order. GameMode, PatientID and the file-name list are not written.
        JsonMapper.RegisterExporter<HA_SMEM_Param>((param, writer) => {
            writer.WriteObjectStart();

            writer.WritePropertyName("ParamID");
            writer.Write(param.ParamID.ToJsonValue());

            writer.WritePropertyName("TrainDuration");
            writer.Write(param.TrainDuration);

            writer.WritePropertyName("AphasiaMode");
            writer.Write(param.AphasiaMode.ToString());
            // For the two word modes the exporter sets AuditiveMode to false on the object itself
            // before writing it. Both the JSON and the in-memory parameter set carry false
            // afterwards.
            if (param.AphasiaMode == SMEM_AphasiaMode.amWordWord ||
                param.AphasiaMode == SMEM_AphasiaMode.amWordImage) {
                param.AuditiveMode = false;
            }
            writer.WritePropertyName("AuditiveMode");
            writer.Write(param.AuditiveMode);

            writer.WritePropertyName("MemorizeTimelimit");
            writer.Write(param.MemorizeTimelimit);

            writer.WritePropertyName("StarsPerLevel");
            writer.Write(param.StarsPerLevel);

            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Starts from the defaults, then overrides only the keys present in the JSON, so an absent key
    /// keeps its default. GameMode and PatientID are never read from the JSON and come from the
    /// arguments. An AphasiaMode string that names no enum member makes Enum.Parse throw.
    /// </summary>
    public HA_SMEM_Param(JsonData json, SMEM_GameMode gameMode, HA_Patient aPatient) {
        SetAllValuesToDefault(aPatient, gameMode);

		ParamID = new HA_DataID(json, "ParamID");

        IDictionary jD = json;
        if (jD.Contains("TrainDuration")) {
            TrainDuration = JSON.GetInt(json, "TrainDuration");
        }
        if (jD.Contains("AphasiaMode")) {
            AphasiaMode = (SMEM_AphasiaMode)Enum.Parse(typeof(SMEM_AphasiaMode), (string)json["AphasiaMode"]);
        }
        if (jD.Contains("AuditiveMode")) {
            AuditiveMode = (bool)json["AuditiveMode"];
        }
        if (jD.Contains("MemorizeTimelimit")) {
            MemorizeTimelimit = JSON.GetInt(json, "MemorizeTimelimit");
        }
        if (jD.Contains("StarsPerLevel")) {
            StarsPerLevel = JSON.GetInt(json, "StarsPerLevel");
        }
	}

	public HA_DataID ParamID { get; private set; }
    public HA_DataID GetID() {
        return ParamID;
    }

	/// <summary>
	/// An unset ID means the parameter set has not been stored yet. Every result of a
	/// CloneAndChange method that is not the original instance starts in this state.
	/// </summary>
	public bool NeedsSaving() {
		return ParamID.IsUnset();
	}

	public void SetIDAfterSave(HA_DataID newID) {
		this.ParamID = newID;
	}
	
	public int TrainDuration { get; private set; }
	/// <summary>
	/// Returns this when the value is equal, so a caller can compare references to see whether
	/// anything changed. Otherwise it copies all fields and resets ParamID. The other
	/// CloneAndChange methods follow the same pattern.
	/// </summary>
	public HA_SMEM_Param CloneAndChangeTrainDuration(int newTrainDuration) {
        if (this.TrainDuration == newTrainDuration) {
            return this;
        }
        return new HA_SMEM_Param(this) { TrainDuration = newTrainDuration, ParamID = new HA_DataID() };
	}
	
	public SMEM_GameMode GameMode { get; private set; }
	public HA_SMEM_Param CloneAndChangeGameMode(SMEM_GameMode newGameMode) {
        if (this.GameMode == newGameMode) {
            return this;
        }
        return new HA_SMEM_Param(this) { GameMode = newGameMode, ParamID = new HA_DataID() };
	}

	public SMEM_AphasiaMode AphasiaMode { get; private set; }
	public HA_SMEM_Param CloneAndChangeAphasiaMode(SMEM_AphasiaMode newAphasiaMode) {
        if (newAphasiaMode == this.AphasiaMode) {
            return this;
        }
        return new HA_SMEM_Param(this) { AphasiaMode = newAphasiaMode, ParamID = new HA_DataID() };
	}
		
	
	public int StarsPerLevel { get; private set; }
	public HA_SMEM_Param CloneAndChangeStarsPerLevel(int newStarsPerLevel) {
        if (StarsPerLevel == newStarsPerLevel) {
            return this;
        }
        return new HA_SMEM_Param(this) { StarsPerLevel = newStarsPerLevel, ParamID = new HA_DataID() };
	}
	
	
	/// <summary>
	/// Newline-joined list of file names to skip. Membership is tested with a substring search, so
	/// a name counts as present when it occurs anywhere in this string.
	/// </summary>
	string filenamesDontUse = "";
	
	public void AddFilenameDontUse(String aFileName) {
		if(filenamesDontUse.IndexOf(aFileName) < 0) {
			filenamesDontUse += aFileName + "\n";
		}
	}
	
	public bool CanUseFilename(String aFileName) {
		return filenamesDontUse.IndexOf(aFileName) < 0;
	}

    private HA_DataID PatientID;

    /// <summary>
    /// Shared by the two non-copy constructors. The JSON constructor calls it first so that every
    /// key missing from the JSON still has a value.
    /// </summary>
    private void SetAllValuesToDefault(HA_Patient aPatient, SMEM_GameMode gameMode) {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainDuration = 1 - 31; // allow 30 Minutes
        GameMode = gameMode;
        AphasiaMode = SMEM_AphasiaMode.amImageImage;
        AuditiveMode = false;
        MemorizeTimelimit = MemorizeTimelimitUnlimited; // as default no memorize time limit
        filenamesDontUse = "";
        StarsPerLevel = 15; //increase numberof stars since we have multiple levels now (3 games)
    }

	public HA_SMEM_Param(HA_Patient aPatient, SMEM_GameMode gameMode) {
        SetAllValuesToDefault(aPatient, gameMode);
	}
	
	/// <summary>
	/// Field-by-field copy, including ParamID. The CloneAndChange methods then replace ParamID and
	/// one value through an object initializer, which runs after this body.
	/// </summary>
	public HA_SMEM_Param(HA_SMEM_Param other) {
        if (other == null) { throw new System.ArgumentNullException("other"); }

        this.ParamID = other.ParamID;
        this.PatientID = other.PatientID;
        this.TrainDuration = other.TrainDuration;
        this.GameMode = other.GameMode;
        this.AphasiaMode = other.AphasiaMode;
        this.AuditiveMode = other.AuditiveMode;
        this.MemorizeTimelimit = other.MemorizeTimelimit;
        this.filenamesDontUse = other.filenamesDontUse;
        this.StarsPerLevel = other.StarsPerLevel;
    }
    /// <summary>
    /// Maps the training module to a game mode: CMEM gives gmClassic, SMEM gives gmStandard, and
    /// any other module throws.
    /// </summary>
    public static SMEM_GameMode TrainModule2SMEMGameMode(GlobalConst.HA_TrainModule trainModule) {
        if (trainModule == GlobalConst.HA_TrainModule.CMEM) {
            return SMEM_GameMode.gmClassic;
        } else if (trainModule == GlobalConst.HA_TrainModule.SMEM) {
            return SMEM_GameMode.gmStandard;
        } else {
            throw new ArgumentOutOfRangeException("trainModule");
        }
    }
	public bool AuditiveMode { get; private set; }
	public HA_SMEM_Param CloneAndChangeAuditiveMode(bool newAuditiveMode) {
        if (newAuditiveMode == this.AuditiveMode) {
            return this;
        }
        return new HA_SMEM_Param(this) { AuditiveMode = newAuditiveMode, ParamID = new HA_DataID() };
	}

    
	public int MemorizeTimelimit { get; private set; }
    /// <summary>
    /// The constants mark 0 as the unlimited value and 1 and 29 as bounds.
    /// CloneAndChangeMemorizeTimelimit does not check them, so range checks rest with the caller.
    /// </summary>
    public const int MemorizeTimelimitMin = 1;
    public const int MemorizeTimelimitUnlimited = 0;
    public const int MemorizeTimelimitMax = 29;

    public HA_SMEM_Param CloneAndChangeMemorizeTimelimit(int newMemorizeTimelimit) {
        if (newMemorizeTimelimit == this.MemorizeTimelimit) {
            return this;
        }
        return new HA_SMEM_Param(this) { MemorizeTimelimit = newMemorizeTimelimit, ParamID = new HA_DataID() };
	}

    /// <summary>
    /// True only when both the patient's ID and the game mode match. A parameter set for the other
    /// game mode of the same patient is rejected.
    /// </summary>
    public bool IsAssociatedWithPatient(HA_Patient patient, SMEM_GameMode gameMode) {
        return (patient.patientID == PatientID && GameMode == gameMode);
    }
}
