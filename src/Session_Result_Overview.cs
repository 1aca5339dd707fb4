/*
 * Wraps one training session's summary, either returned by the web service or copied from a
 * Session_Result_Overview_Fake, and turns its raw numbers into display values. The JSON
 * constructor averages the summed correctness and reaction time over the session's result count.
 * Getters then map Level to a difficulty label and a step for each training module, loading
 * localized label lists lazily through TextParser. Instances sort by start time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using LitJson;


/// <summary>
/// Use for fetching session result dates (DT) from a web service
/// </summary>
public class Session_Result_Overview : IComparable<Session_Result_Overview>
{
    #region properties

    public int GamePoints { get; private set; }

    public DateTime StartDT { get; private set; }

    public DateTime EndDT { get; private set; }

    private float correctPercent;
    /// <summary>
    /// Returns the correct percentage rounded to a whole number, with the average reaction time
    /// folded into the fraction and capped below 1 so the whole part is unchanged. For example,
    /// 72.6 percent with ReacTime 1500 gives 73 + 0.025 = 73.025, and without a reaction time the
    /// result is just 73.
    /// </summary>
    public float CorrectPercent
    {
        get
        {
            float retval;

            retval = Mathf.RoundToInt(correctPercent);//we do not want rounding errors, i.e. 59,9999 displays as 59%
            if (ReacTime > 0)
            {
                float percentageFromMS = ReacTime; //0-60000ms => 0-1%
                if (percentageFromMS > 59999) percentageFromMS = 59999; //no more than 59,9999 should ever be rounded
                percentageFromMS = percentageFromMS / 60000.0f;  //calc percent (absolut)
                retval = retval + percentageFromMS;
            }
            return retval;
        }
        private set
        {
            correctPercent = value;
        }
    }

    public int Level { get; private set; }

    /// <summary>
    /// Caches filled on first use for each instance: five standard labels at indices 0 to 4, and
    /// one list of group labels for each of APH0 to APH3.
    /// </summary>
    private List<string> standardDifficultyNames = null;
    private List<List<string>> aphaDifficultyNames = null;

    private void LoadStandardDifficultyNames()
    {
        if (standardDifficultyNames == null)
        {
            standardDifficultyNames = new List<string>();
            standardDifficultyNames.Add(TextParser.Instance.GetValue("ATFOStartupScene", "Easy Button"));
            standardDifficultyNames.Add(TextParser.Instance.GetValue("ATFOStartupScene", "Medium Button"));
            standardDifficultyNames.Add(TextParser.Instance.GetValue("ATFOStartupScene", "Hard Button"));
            standardDifficultyNames.Add(TextParser.Instance.GetValue("ATFOStartupScene", "Crazy Button"));
            standardDifficultyNames.Add(TextParser.Instance.GetValue("VISEStartupScene", "Basics Button"));
        }
    }

    private void LoadAPHADifficultyNames()
    {
        if (aphaDifficultyNames == null)
        {
            aphaDifficultyNames = new List<List<string>>();
            int i = 0;
            for (GlobalConst.HA_TrainModule aphaModule = GlobalConst.HA_TrainModule.APH0; aphaModule <= GlobalConst.HA_TrainModule.APH3; aphaModule++)
            {
                List<string> groupnames = new List<string>();
                aphaDifficultyNames.Add(groupnames);
                // Marker keys run from APH0Members to APH3Members. Each ';'-separated list must
                // hold exactly APHAConst.NUM_GROUPS_PER_MODULE[i] names, or the load throws.
                string markerName = "APH" + i.ToString() + "Members";
                string padString = TextParser.Instance.GetValueModule("APHAStartupScene", markerName, "APHA");
                string[] padNames = padString.Split(';');
                if (padNames.Length != APHAConst.NUM_GROUPS_PER_MODULE[i])
                {
                    throw new IndexOutOfRangeException("Element count mismatch at APHAStartupScene, marker " + markerName);
                }
                foreach (string s in padNames)
                {
                    groupnames.Add(s);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Maps Level to a label for each module. For modules that use the standard list, an index
    /// outside 0 to 4 yields null, as does any module without a case.
    /// </summary>
    public string DifficultyName
    {
				get
				{
						LoadStandardDifficultyNames();
						int l;
						string retval = null;
						switch (TrainModule)
						{
								case GlobalConst.HA_TrainModule.EYEW:
										l = Level;
										if ((l >= 0) && (l < standardDifficultyNames.Count))
										{
												retval = standardDifficultyNames[l];
										}
										break;
								case GlobalConst.HA_TrainModule.ATFO:
										// ATFO, SMEM, CMEM and VISE pack eight steps per
										// difficulty. For example, Level 19 gives index 2, the
										// third standard label, and Step 19 % 8 = 3.
										l = Level / 8;
										if ((l >= 0) && (l < standardDifficultyNames.Count))
										{
												retval = standardDifficultyNames[l];
										}
										break;
								case GlobalConst.HA_TrainModule.SMEM:
								case GlobalConst.HA_TrainModule.CMEM:
										l = this.Level / 8;
										if ((l >= 0) && (l < standardDifficultyNames.Count))
										{
												retval = standardDifficultyNames[l];
										}
										break;
								case GlobalConst.HA_TrainModule.ALER:
										// ALER packs eighteen steps per difficulty, so Level 40
										// gives index 2.
										l = this.Level / 18;
										if ((l >= 0) && (l < standardDifficultyNames.Count))
										{
												retval = standardDifficultyNames[l];
										}
										break;
								case GlobalConst.HA_TrainModule.VISE:
										l = this.Level / 8;
										// VISE is shifted by one, and its first block of eight
										// maps to index 4, the Basics label. Level 5 gives 0 - 1 =
										// -1 and thus 4, while Level 12 gives 0, the Easy label.
										l = l - 1;
										if (l == -1)
										{
												l = 4;
										}
										if ((l >= 0) && (l < standardDifficultyNames.Count))
										{
												retval = standardDifficultyNames[l];
										}
										break;
								case GlobalConst.HA_TrainModule.APH0:
								case GlobalConst.HA_TrainModule.APH1:
								case GlobalConst.HA_TrainModule.APH2:
								case GlobalConst.HA_TrainModule.APH3:
										LoadAPHADifficultyNames();
										int group;
										int exercise;
										// Enum subtraction gives 0 for APH0 up to 3 for APH3, and
										// that value indexes the group label lists and APHAConst.
										int aphaIndex = TrainModule - GlobalConst.HA_TrainModule.APH0;
										APHAConst.GroupExerciseFromLevel(aphaIndex, Level, out group, out exercise);
										if ((group >= 0) && (group < aphaDifficultyNames[aphaIndex].Count))
										{
												retval = aphaDifficultyNames[aphaIndex][group];
										}
										break;
								case GlobalConst.HA_TrainModule.TIME:
										retval = TextParser.Instance.GetValueModule("TIMESelectLevelScene", TIMEConst.LevelMarkerName(Level), "TIME");
										break;
								case GlobalConst.HA_TrainModule.MEMO:
										retval = TextParser.Instance.GetValueModule("MEMOStartTraining", MEMOConst.LevelMarkerName(Level), "MEMO");
										// A task name, when present, is added on its own line
										// under the level label.
										if (!string.IsNullOrEmpty(TaskName))
										{
												retval = retval + "\n" + TaskName;
										}
										break;
								case GlobalConst.HA_TrainModule.VIME:
								case GlobalConst.HA_TrainModule.VIPL:
								case GlobalConst.HA_TrainModule.VIAT:
								case GlobalConst.HA_TrainModule.VISA:
								case GlobalConst.HA_TrainModule.VISP:
										// These modules show the zero-based Level as a one-based
										// number, so Level 0 reads "1".
										retval = (Level +1).ToString();
										break;
								default:
										retval = null;
										break;
						}
						return retval;
				}
    }

    /// <summary>
    /// Gives the position within the difficulty block that DifficultyName uses, with the same
    /// divisors. APHA modules return the exercise part of the level, and other modules return -1.
    /// </summary>
    public int Step
    {
				get
				{
						int selectGroup;
						switch (TrainModule)
						{
								case GlobalConst.HA_TrainModule.ATFO:
										selectGroup = Level % 8;
										return selectGroup;
								case GlobalConst.HA_TrainModule.SMEM:
								case GlobalConst.HA_TrainModule.CMEM:
										selectGroup = Level % 8;
										return selectGroup;
								case GlobalConst.HA_TrainModule.ALER:
										selectGroup = Level % 18;
										return selectGroup;
								case GlobalConst.HA_TrainModule.VISE:
										selectGroup = Level % 8;
										return selectGroup;
								case GlobalConst.HA_TrainModule.APH0:
								case GlobalConst.HA_TrainModule.APH1:
								case GlobalConst.HA_TrainModule.APH2:
								case GlobalConst.HA_TrainModule.APH3:
										int group;
										int exercise;
										int aphaIndex = TrainModule - GlobalConst.HA_TrainModule.APH0;
										APHAConst.GroupExerciseFromLevel(aphaIndex, Level, out group, out exercise);
										return exercise;
								default:
										return -1;
						}
				}
    }

    /// <summary>
    /// For example, a session from 10:00:00 to 10:30:00 reports 30 minutes and 29.9 seconds.
    /// </summary>
    public TimeSpan Duration
    {
        //additional seconds so that the duration coincides with the start and end time displayed in UI
        get { return EndDT.AddSeconds(29.9) - StartDT; } 
    }

    public GlobalConst.HA_TrainModule TrainModule { get; private set; }

    public int ReacTime { get; private set; }
		public HA_DataID TaskID { get; private set; }
		public string TaskName { get; private set; }
		#endregion

		/// <summary>
		/// ReacTime is left at 0 here, so the CorrectPercent of a copied result is only the rounded
		/// percentage. TaskID gets an empty ID and TaskName is null.
		/// </summary>
		public Session_Result_Overview(Session_Result_Overview_Fake fakeData)
		{
				GamePoints = fakeData.gamePoints;
				StartDT = fakeData.startDT;
				EndDT = fakeData.endDT;
				CorrectPercent = fakeData.correctPercent;
				Level = fakeData.level;
				TrainModule = fakeData.trainModule;
				TaskID = new HA_DataID();
				TaskName = null;
		}

		/// <summary>
		/// e.g. new Session_Result_Overview(json, GlobalConst.HA_TrainModule.ATFO)
		/// </summary>
		/// <param name="json">the raw json as it is send by the web services SessionResultGetOverview() and SessionResultGetSessionOverviewEyeWFromTo()</param>
		/// <param name="aTrainModule">Train module. We need this because not all of the session result do contain the module kind</param>
		public Session_Result_Overview(JsonData json, GlobalConst.HA_TrainModule aTrainModule)
    {
        GamePoints = ObdaRo.JSON.GetInt(json, "GamePoints");
        StartDT = ObdaRo.JSON.GetDateTime(json, "StartDT");
        EndDT = ObdaRo.JSON.GetDateTime(json, "EndDT");
        var numRes = ObdaRo.JSON.GetInt(json, "NumResultsOfSession");
        double sumCorrPerc = ObdaRo.JSON.GetDouble(json, "SumCorrectPercent");
        // Averages the summed fractions over the session's results and scales them to percent, so
        // 2.4 over 3 results gives 80.
        double corrPerc = 100.0 * sumCorrPerc / numRes; 
        CorrectPercent = System.Convert.ToSingle(corrPerc);
        TrainModule = aTrainModule;
        if (json.Keys.Contains("Level"))
        {
            Level = ObdaRo.JSON.GetInt(json, "Level");
        }
        else
        {
            Level = -1;
        }
        if (json.Keys.Contains("SumMedianReactionTime"))
        {
            // Integer division truncates the average, so 3200 over 3 results gives 1066. Missing
            // data gives -1, which CorrectPercent ignores because it only adds positive times.
            ReacTime = ObdaRo.JSON.GetInt(json, "SumMedianReactionTime") / numRes;
        }
        else
        {
            ReacTime = -1;
        }
				if (json.Keys.Contains("TaskID"))
				{
						TaskID = new HA_DataID(json, "TaskID");
				}
				// A missing TaskName becomes an empty string, which DifficultyName treats as no
				// task.
				TaskName = ObdaRo.JSON.GetStringOrDefault(json, "TaskName","");

    }


    /// <summary>
    /// Sorts the list of session results by their start date time.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(Session_Result_Overview other)
    {
        return StartDT.CompareTo(other.StartDT);
    }
}
