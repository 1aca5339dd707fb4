using System;

using UnityEngine;

using LitJson;

using ObdaRo;

/// <summary>
/// Settings for one patient's ATFO training. Every CloneAndChange method returns this same object
/// when the value is unchanged. Otherwise it returns a copy with an unset ParamID, so NeedsSaving
/// reports true for the copy.
/// </summary>
public class
HA_ATFO_Param : TrainingParam<int>
{
	private HA_DataID PatientID;

	static HA_ATFO_Param()
	{
		// Only ParamID and the five settings are written. PatientID and filenamesDontUse are left
		// out, so the JSON constructor takes the patient from its argument.
		LitJson.JsonMapper.RegisterExporter<HA_ATFO_Param>(
			(HA_ATFO_Param param, JsonWriter writer) =>
			{
				writer.WriteObjectStart();

				writer.WritePropertyName("ParamID");
				writer.Write(param.ParamID.ToJsonValue());

				writer.WritePropertyName("TrainDuration");
				writer.Write(param.TrainDuration);

				writer.WritePropertyName("WithTimelimit");
				writer.Write(param.WithTimelimit);

				writer.WritePropertyName("AphasiaMode");
				writer.Write(param.AphasiaMode.ToString());

				writer.WritePropertyName("AuditiveMode");
				writer.Write(param.AuditiveMode);

				writer.WritePropertyName("StarsPerLevel");
				writer.Write(param.StarsPerLevel);

				writer.WriteObjectEnd();
			});
	}


	public HA_ATFO_Param(JsonData json, HA_Patient aPatient)
	{
		// Defaults come first, so any key missing from the JSON keeps its default value.
		SetAllValuesToDefault(aPatient);

		ParamID = new HA_DataID(json, "ParamID");

		filenamesDontUse = ""; //not serialized so needs to be reinitialized

		if (json.Keys.Contains( "TrainDuration" ))
			TrainDuration = JSON.GetInt(json, "TrainDuration");
		if (json.Keys.Contains("WithTimelimit"))
			WithTimelimit = JSON.GetBool(json, "WithTimelimit");


		if (json.Keys.Contains("AphasiaMode"))
		{
			// Enum.Parse throws on a name that is not in ATFO_AphasiaMode. The exporter writes
			// ToString() so that the names round-trip.
			AphasiaMode = (ATFO_AphasiaMode)System.Enum.Parse(typeof(ATFO_AphasiaMode), (string)json["AphasiaMode"]);
		}

		if (json.Keys.Contains("AuditiveMode"))
			AuditiveMode = (bool)json["AuditiveMode"];

		if (json.Keys.Contains("StarsPerLevel"))
			StarsPerLevel = JSON.GetInt(json, "StarsPerLevel");
	}

	/// <summary>
	/// Auditive mode is allowed for every aphasia mode except amUnknown and amWordImage.
	/// </summary>
	private bool AphasiaModeAllowsAuditiveMode()
	{
		return (AphasiaMode != ATFO_AphasiaMode.amUnknown) && (AphasiaMode != ATFO_AphasiaMode.amWordImage);
	}

	public HA_DataID ParamID { get; private set; }

	public HA_DataID GetID()
	{
		return ParamID;
	}

	public bool NeedsSaving()
	{
		// An unset ID means these settings were never saved, or were changed by a CloneAndChange
		// call after saving.
		return ParamID.IsUnset();
	}

	public void SetIDAfterSave( HA_DataID newID )
	{
		ParamID = newID;
	}


	public int TrainDuration { get; private set; }
	public bool WithTimelimit { get; private set; }
	public int StarsPerLevel { get; private set; }


	public HA_ATFO_Param CloneAndChangeStarsPerLevel(int newStarsPerLevel)
	{
		if (newStarsPerLevel == StarsPerLevel) // I mean here whe use the same as it is current
			return this;

		{ //block
			var res = new HA_ATFO_Param(this);//copy mostly unchanged
			res.StarsPerLevel = newStarsPerLevel;
			res.ParamID = new HA_DataID(); //because we have changed the param, this is unset
			return res;
		}
	}


	private string filenamesDontUse;//store images names we dont want to use during a training
									//so we can do a post-proceccing on the images in every level to use each image at most once per training

	public void AddFilenameDontUse(string aFileName)
	{
		// Matching is by substring, so a name contained in an earlier entry already counts as
		// present. A null name throws.
		if (filenamesDontUse.IndexOf(aFileName) < 0)
			filenamesDontUse += (aFileName + "\n");
	}

	public bool CanUseFilename(string aFileName)
	{
		return filenamesDontUse.IndexOf(aFileName) < 0;
	}



	void SetAllValuesToDefault(HA_Patient aPatient)
	{
		ParamID = new HA_DataID();
		PatientID = aPatient.patientID;
		// A value of zero or below means no time-based end: TrainingEndTime returns
		// DateTime.MaxValue for it.
		TrainDuration = -30;
		WithTimelimit = false;
		filenamesDontUse = "";
		// Number of stars needed before the level is left upwards.
		StarsPerLevel = 15;
		AphasiaMode = ATFO_AphasiaMode.amImageWord;
		AuditiveMode = false;
	}

	public HA_ATFO_Param( HA_Patient aPatient )
	{
		SetAllValuesToDefault(aPatient);
	}

	//constructor for cloning
	public HA_ATFO_Param( HA_ATFO_Param other)
	{
		if (other == null)
			throw new ArgumentNullException("other");
		// ParamID is copied as well. The CloneAndChange methods reset it afterwards.
		ParamID = other.ParamID;
		PatientID = other.PatientID;
		TrainDuration = other.TrainDuration;
		WithTimelimit = other.WithTimelimit;
		filenamesDontUse = other.filenamesDontUse;
		StarsPerLevel = other.StarsPerLevel;
		AphasiaMode = other.AphasiaMode;
		AuditiveMode = other.AuditiveMode;
	}

	public HA_ATFO_Param CloneAndChangeTrainDuration(int newTrainDuration)
	{
		if (TrainDuration == newTrainDuration) // I mean here whe use the same as it is current
			return this;

		{ //block
			var res = new HA_ATFO_Param(this);
			res.TrainDuration = newTrainDuration;
			res.ParamID = new HA_DataID(); //because we have changed the param, this is unset
			return res;
		}
	}

	public HA_ATFO_Param CloneAndChangeWithTimelimit(bool newWithTimelimit)
	{
		if (WithTimelimit == newWithTimelimit) // I mean here whe use the same as it is current
			return this;

		{ //block
			var res = new HA_ATFO_Param(this);
			res.WithTimelimit = newWithTimelimit;
			res.ParamID = new HA_DataID(); //because we have changed the param, this is unset
			return res;
		}
	}

	public ATFO_AphasiaMode AphasiaMode { get; private set; }
	public HA_ATFO_Param CloneAndChangeAphasiaMode(ATFO_AphasiaMode newAphasiaMode)
	{
		if (newAphasiaMode == AphasiaMode) // I mean here whe use the same as it is current
			return this;

		{ //block
			var res = new HA_ATFO_Param(this);
			res.AphasiaMode = newAphasiaMode;
			//keep auditive mode only if allowed by the new aphasia mode
			res.AuditiveMode = AuditiveMode && res.AphasiaModeAllowsAuditiveMode();

			res.ParamID = new HA_DataID(); //because we have changed the param, this is unset
			return res;
		}
	}

	public bool AuditiveMode { get; private set; }
	public HA_ATFO_Param CloneAndChangeAuditiveMode(bool newAuditiveMode)
	{
		//can be asked for turning auditive mode on but is not allowed
		newAuditiveMode = (newAuditiveMode && AphasiaModeAllowsAuditiveMode());

		if (newAuditiveMode == AuditiveMode) // I mean here whe use the same as it is current
			return this;

		{ //block
			var res = new HA_ATFO_Param(this);
			res.AuditiveMode = newAuditiveMode;
			res.ParamID = new HA_DataID(); //because we have changed the param, this is unset
			return res;
		}
	}

	/// <summary>
	/// Only the patient is compared; the int argument is ignored.
	/// </summary>
	public bool IsAssociatedWithPatient(HA_Patient patient, int unused) {
		return patient.patientID == PatientID;
	}
}



public class
HA_ATFO_Param_Factory : TrainingParamFactory<HA_ATFO_Param, int>
{
    public HA_ATFO_Param BuildForPatient(HA_Patient patient, int unsued) {
		return new HA_ATFO_Param(patient);
    }
    public HA_ATFO_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) {
		return new HA_ATFO_Param(json, patient);
    }
}

public class
HA_ATFO_Param_Container : TrainingParamContainer<HA_ATFO_Param, HA_ATFO_Param_Factory, int>
{
	public HA_ATFO_Param GetParamForPatient(HA_Patient patient) {
		// This container always uses 0 as its int key.
		var fourthParam = 0;
        return base.GetParamForPatient(patient, fourthParam);
	}
}
