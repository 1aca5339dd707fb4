/*
 * Models one patient's therapy profile and preferences, and tracks whether it has unsaved edits.
 * Each Set method and property setter assigns only when the new value differs, and then raises the
 * private dataSetChanged flag. Callers read that flag through GetDataSetChanged and clear it with
 * SetSaved after persisting. LoadFromJSON fills the object from a JsonData record and clears the
 * flag, while the static constructor registers a LitJson exporter that writes the same keys back
 * out. Module access is held as a semicolon-terminated name string, and IADL answers and their
 * timestamps are kept in two parallel lists.
 */
using System;
using System.Collections.Generic;

using LitJson;


public class HA_Patient : IEquatable<HA_Patient>
{
		/// <summary>
		/// Zero marks an unknown birth year. YearOfBirthIsSet treats only positive values as set,
		/// and SetYearOfBirth cannot restore zero because it lies outside the allowed range.
		/// </summary>
		public static readonly int YEAR_OF_BIRTH_UNSET = 0;

		/// <summary>
		/// Raised only by setters that see a real change. Assignments made straight to backing
		/// fields, such as the export normalization or the padding of the theme string, leave it
		/// untouched.
		/// </summary>
		private bool dataSetChanged;

		/// <summary>
		/// Not written by the exporter. LoadFromJSON replaces it with an empty list, and Equals
		/// compares it element by element.
		/// </summary>
		public List<string> therapistUserIDs;

		#region Convert to JSON

		/// <summary>
		/// Runs once for the type, so every JsonMapper export of an HA_Patient uses this
		/// hand-written layout. The property names mirror the keys LoadFromJSON reads, and dates
		/// use the round-trip "o" format so they parse back exactly.
		/// </summary>
		static HA_Patient()
		{
				JsonMapper.RegisterExporter<HA_Patient>((pat, writer) =>
				{
						writer.WriteObjectStart();

						writer.WritePropertyName("PatientID");
						writer.Write(pat.patientID.ToJsonValue());

						writer.WritePropertyName("ParentUserID");
						// Dereferences parentUser, which only the HA_User constructor and
						// LoadFromJSON assign, so one of them must have run before export.
						writer.Write(pat.parentUser.userID.ToJsonValue());

						writer.WritePropertyName("NeglectSide");
						writer.Write(pat.neglectSide.ToString());

						writer.WritePropertyName("Gender");
						writer.Write(pat.gender.ToString());

						writer.WritePropertyName("TherapyReason");
						writer.Write(pat.therapyReason.ToString());

						writer.WritePropertyName("YearOfBirth");
						writer.Write(pat.yearOfBirth);

						writer.WritePropertyName("OksSpeed");
						writer.Write(pat.oksSpeed);

						writer.WritePropertyName("MusicVolume");
						writer.Write(pat.musicVolume);

						writer.WritePropertyName("Speech");
						writer.Write(pat.speech);

						writer.WritePropertyName("LatestTherapySessionAt");
						writer.Write(pat.latestTherapySessionAt.ToString("o"));

						writer.WritePropertyName("ThemeChoice");
						writer.Write(pat.themeChoice);

						writer.WritePropertyName("ThemeChoiceSeenCount");
						writer.Write(pat.themeChoiceSeenCount);

						writer.WritePropertyName("PauseCategoryIndex");
						writer.Write(pat.pauseCategoryIndex);

						writer.WritePropertyName("CanChangeParams");
						writer.Write(pat.canChangeParams);

						writer.WritePropertyName("CanStartAllDifficulties");
						writer.Write(pat.canStartAllDifficulties);

						writer.WritePropertyName("LargeMousecursor");
						writer.Write(pat.largeMousecursor);

						writer.WritePropertyName("ShowLeaderboard");
						writer.Write(pat.showLeaderboard);

						writer.WritePropertyName("ShowMotivation");
						writer.Write(pat.showMotivation);

						writer.WritePropertyName("PersonID");
						writer.Write(pat.personID);

						writer.WritePropertyName("ICDCode");
						writer.Write(pat.iCDCode);

						writer.WritePropertyName("CanStartAllDifficulties");
						writer.Write(pat.CanStartAllDifficulties);

						// Normalizes module access while exporting, writing the fields directly so
						// dataSetChanged stays as it was. An empty list, or one naming every
						// module, means no limit, and without a limit the list is emptied. For
						// example, LimitModuleAccess true with all modules listed is exported as
						// false with an empty AccessibleModules.
						if (string.IsNullOrEmpty(pat.accessibleModules) || pat.AllModulesAccessible())
							pat.limitModuleAccess = false;

						writer.WritePropertyName("LimitModuleAccess");
						writer.Write(pat.limitModuleAccess);

						if (!pat.limitModuleAccess)
							pat.accessibleModules = string.Empty;

						writer.WritePropertyName("AccessibleModules");
						writer.Write(pat.accessibleModules);

						writer.WritePropertyName("IADLScoreDates");
						// Dates and answers are written as separate arrays of equal length, where
						// index i of one pairs with index i of the other, as AddIADLAnswer builds
						// them.
						writer.WriteArrayStart();
						for (int i = 0; i < pat.iADLScoreDates.Count; i++)
						{
								writer.Write(pat.iADLScoreDates[i].ToString("o"));
						}
						writer.WriteArrayEnd();

						writer.WritePropertyName("IADLAnswers");
						writer.WriteArrayStart();
						for (int i = 0; i < pat.iADLAnswers.Count; i++)
						{
								writer.Write(pat.iADLAnswers[i]);
						}
						writer.WriteArrayEnd();

						writer.WriteObjectEnd();
				});
		}
		#endregion

		/// <summary>
		/// Overwrites every stored field from one JSON record and attaches the given user as
		/// parent, without setting the user's patient field. Gender, NeglectSide, TherapyReason,
		/// Speech and ThemeChoice must be present, while the counters, flags, strings and IADL
		/// arrays fall back to defaults when their keys are missing.
		/// </summary>
		public void LoadFromJSON(JsonData json, HA_User user)
		{
				// Enum.Parse throws when the stored name matches no member, so an unknown gender,
				// neglect side or therapy reason stops the load partway through.
				gender = (HA_Gender)Enum.Parse(typeof(HA_Gender), (string)json["Gender"]);
				latestTherapySessionAt = ObdaRo.JSON.GetDateTime(json, "LatestTherapySessionAt");
				musicVolume = (float)ObdaRo.JSON.GetDouble(json, "MusicVolume");
				neglectSide = (HA_NeglectSide)Enum.Parse(typeof(HA_NeglectSide), (string)json["NeglectSide"]);
				oksSpeed = (float)ObdaRo.JSON.GetDouble(json, "OksSpeed");
				patientID = new HA_DataID(json, "PatientID");
				speech = (string)json["Speech"];
				themeChoice = (string)json["ThemeChoice"];
				if (json.Keys.Contains("ThemeChoiceSeenCount"))
				{
						themeChoiceSeenCount = ObdaRo.JSON.GetInt(json, "ThemeChoiceSeenCount");
				}
				else
				{
						themeChoiceSeenCount = 0;
				}
				therapyReason = (TherapyReason)Enum.Parse(typeof(TherapyReason), (string)json["TherapyReason"]);
				yearOfBirth = ObdaRo.JSON.GetInt(json, "YearOfBirth");
				if (json.Keys.Contains("PauseCategoryIndex"))
				{
						pauseCategoryIndex = ObdaRo.JSON.GetInt(json, "PauseCategoryIndex");
				}
				else
				{
						pauseCategoryIndex = 0;
				}
				canChangeParams = ObdaRo.JSON.GetBoolOrDefault(json, "CanChangeParams", true);
				largeMousecursor = ObdaRo.JSON.GetBoolOrDefault(json, "LargeMousecursor", false);
				showLeaderboard = ObdaRo.JSON.GetBoolOrDefault(json, "ShowLeaderboard", true);
				showMotivation = ObdaRo.JSON.GetBoolOrDefault(json, "ShowMotivation", true);
				personID = ObdaRo.JSON.GetStringOrDefault(json, "PersonID", string.Empty);
				iCDCode = ObdaRo.JSON.GetStringOrDefault(json, "ICDCode", string.Empty);
				limitModuleAccess = ObdaRo.JSON.GetBoolOrDefault(json, "LimitModuleAccess", false);
				accessibleModules = ObdaRo.JSON.GetStringOrDefault(json, "AccessibleModules", string.Empty);
				canStartAllDifficulties = ObdaRo.JSON.GetBoolOrDefault(json, "CanStartAllDifficulties", false);


				// Cleared first so that loading into an existing object replaces the history
				// instead of appending to it.
				iADLScoreDates.Clear();
				if (json.Keys.Contains("IADLScoreDates"))
				{
						for (int i = 0; i < json["IADLScoreDates"].Count; i++)
						{
								iADLScoreDates.Add(ObdaRo.JSON.GetDateTime((string)json["IADLScoreDates"][i]));
						}
				}
				iADLAnswers.Clear();
				if (json.Keys.Contains("IADLAnswers"))
				{
						for (int i = 0; i < json["IADLAnswers"].Count; i++)
						{
								iADLAnswers.Add((string)json["IADLAnswers"][i]);
						}
				}

				parentUser = user;

				// Therapist IDs are not part of the JSON record, so any earlier list is discarded
				// here.
				therapistUserIDs = new List<string>();

				// Cleared last, because the fields now hold exactly what was just loaded.
				dataSetChanged = false;
		}

		public bool GetDataSetChanged()
		{
				return dataSetChanged;
		}

		public void SetSaved()
		{
				dataSetChanged = false;
		}

		#region Properties
		public HA_DataID patientID
		{
				get;
				private set;
		}

		/// <summary>
		/// Rejects null with an exception. Otherwise, like the other setters, it raises
		/// dataSetChanged only when the ID differs from the current one.
		/// </summary>
		public void SetPatientID(HA_DataID newID)
		{
				if (newID == null)
						throw new Exception("null is not allwoed here");

				if (patientID != newID)
				{
						patientID = newID;
						dataSetChanged = true;
				}
		}

		public HA_User parentUser
		{
				get;
				private set;
		}

		public HA_NeglectSide neglectSide
		{
				get;
				private set;
		}

		public void SetNeglectSide(HA_NeglectSide aNeglectSide)
		{
				if (neglectSide != aNeglectSide)
				{
						neglectSide = aNeglectSide;
						dataSetChanged = true;
				}
		}

		public HA_Gender gender
		{
				get;
				private set;
		}

		public void SetGender(HA_Gender aGender)
		{
				if (gender != aGender)
				{
						gender = aGender;
						dataSetChanged = true;
				}
		}

		public enum TherapyReason
		{
				undefined = 0,
				healthy,
				geriatricPrecaution,
				geriatricIllness,
				stroke,
				trauma,
				multipleCclerosis,
				parkinsons,
				addictiveDisorder,
				skizophrenia,
				miscellaneousPsyciatricDisorder,
				adhd
		}

		public TherapyReason therapyReason
		{
				get;
				private set;
		}

		public void SetTherapyReason(TherapyReason aTherapyReason)
		{
				if (therapyReason != aTherapyReason)
				{
						therapyReason = aTherapyReason;
						dataSetChanged = true;
				}
		}

		public int yearOfBirth
		{
				get;
				private set;
		}

		/// <summary>
		/// Accepts birth years from 160 to 4 years before the current year, with both ends
		/// included. With a current year Y, the years Y-160 and Y-4 pass and Y-3 fails.
		/// </summary>
		public static bool IsAllowedYOB(int yearOfBirth)
		{
				int thisYear = DateTime.Now.Year;
				return (yearOfBirth >= thisYear - 160) && (yearOfBirth <= thisYear - 4);
		}

		public bool YearOfBirthIsSet()
		{
				return yearOfBirth > 0;
		}

		/// <summary>
		/// Validates only when the value changes, so setting the current year again never throws,
		/// even if that year would fail the range check.
		/// </summary>
		public void SetYearOfBirth(int aYearOfBirth)
		{
				if (yearOfBirth != aYearOfBirth)
				{
						if (!IsAllowedYOB(aYearOfBirth))
								throw new Exception("bad year of birth");

						yearOfBirth = aYearOfBirth;
						dataSetChanged = true;
				}
		}

		public float oksSpeed
		{
				get;
				private set;
		}

		public void SetOksSpeed(float aOksSpeed)
		{
				if (oksSpeed != aOksSpeed)
				{
						oksSpeed = aOksSpeed;
						dataSetChanged = true;
				}
		}

		public float musicVolume
		{
				get;
				private set;
		}

		public void SetMusicVolume(float aMusicVolume)
		{
				if (musicVolume != aMusicVolume)
				{
						musicVolume = aMusicVolume;
						dataSetChanged = true;
				}
		}

		public string speech
		{
				get;
				private set;
		}

		public void SetSpeech(string aSpeech)
		{
				if (speech != aSpeech)
				{
						speech = aSpeech;
						dataSetChanged = true;
				}
		}

		/// <summary>
		/// The default latestTherapySessionAt is DateTime.MinValue, which fails the year check, so
		/// a patient without a recorded session reports false.
		/// </summary>
		public bool HasDoneAtLeastOneTraining()
		{
				return latestTherapySessionAt.Year > 2016;
		}

		public DateTime latestTherapySessionAt
		{
				get;
				private set;
		}

		/// <summary>
		/// A string of '1' and '0' flags, one for each theme index from 0 to 14, where '1' means
		/// chosen. Shorter strings are padded with '1' whenever they are accessed.
		/// </summary>
		public string themeChoice
		{
				get;
				private set;
		}

		/// <summary>
		/// Pads the flag string to 15 characters before the range check, so even an ignored
		/// out-of-range index can lengthen it without raising dataSetChanged. For example, starting
		/// from the default all-'1' string, SetThemeChoice(2, false) yields "110111111111111".
		/// </summary>
		public void SetThemeChoice(int idx, bool value)
		{
				while (themeChoice.Length < 15)
				{
						themeChoice += "1";
				}

				if ((idx < 0) || (idx >= 15))
						return;

				char theVal = value ? '1' : '0';

				if (themeChoice[idx] != theVal)
				{
						char[] charArr = themeChoice.ToCharArray();
						charArr[idx] = theVal;
						themeChoice = new string(charArr);

						dataSetChanged = true;
						// A changed selection resets the seen counter, so ThemeChoiceShouldBeShown
						// returns true again.
						themeChoiceSeenCount = 0;

						//legacy branch - because theme can be loaded before user logs in
						if (ATFODataSaver.instance != null)
						{
								ATFODataSaver.instance.imgPool = null;
						}

						if (SMEMDataSaver.instance != null)
						{
								SMEMDataSaver.instance.imgPool = null;
						}
				}
		}

		/// <summary>
		/// An index outside 0 to 14 reports true, the same result as a flag that was added by
		/// padding.
		/// </summary>
		public bool GetThemeChoice(int idx)
		{
				while (themeChoice.Length < 15)
				{
						themeChoice += "1";
				}

				if ((idx < 0) || (idx >= 15))
						return true;

				return themeChoice[idx] == '1';
		}

		private int themeChoiceSeenCount;
		/// <summary>
		/// Counts how often the theme choice has been seen. The setter raises dataSetChanged only
		/// on a real change.
		/// </summary>
		public int ThemeChoiceSeenCount
		{
				get
				{
						return themeChoiceSeenCount;
				}
				set
				{
						if (themeChoiceSeenCount != value)
								dataSetChanged = true;
						themeChoiceSeenCount = value;
				}
		}

		public const int NUM_SHOW_THEME_CHOICE = 1;
		/// <summary>
		/// With NUM_SHOW_THEME_CHOICE at 1, this is true only until the counter reaches 1.
		/// </summary>
		public bool ThemeChoiceShouldBeShown()
		{
				return themeChoiceSeenCount < NUM_SHOW_THEME_CHOICE;
		}

		public int pauseCategoryIndex
		{
				get;
				private set;
		}

		public void SetPauseCategoryIndex(int aIdx)
		{
				if (pauseCategoryIndex != aIdx)
				{
						pauseCategoryIndex = aIdx;
						dataSetChanged = true;
				}
		}

		private bool canChangeParams;
		public bool CanChangeParams
		{
				get
				{
						return canChangeParams;
				}
				set
				{
						if (canChangeParams != value)
						{
								canChangeParams = value;
								dataSetChanged = true;
						}
				}
		}

		public bool LargeMousecursor
		{
			get
			{
				return largeMousecursor;
			}
			set
			{
				if (largeMousecursor != value)
				{
					largeMousecursor = value;
					dataSetChanged = true;
				}
			}
		}


		private bool largeMousecursor;

		public bool ShowLeaderboard
		{
			get
			{
				return showLeaderboard;
			}
			set
			{
				if (showLeaderboard != value)
				{
					showLeaderboard = value;
					dataSetChanged = true;
				}
			}
		}


		private bool showLeaderboard;

		public bool ShowMotivation
		{
			get
			{
				return showMotivation;
			}
			set
			{
				if (showMotivation != value)
				{
					showMotivation = value;
					dataSetChanged = true;
				}
			}
		}


		private bool showMotivation;

		public string PersonID
		{
			get
			{
				return personID;
			}
			set
			{
				if (personID != value)
				{
					personID = value;
					dataSetChanged = true;
				}
			}
		}



		private string personID;

		public string ICDCode
		{
			get
			{
				return iCDCode;
			}
			set
			{
				if (iCDCode != value)
				{
					iCDCode = value;
					dataSetChanged = true;
				}
			}
		}


		private string iCDCode;

		private List<DateTime> iADLScoreDates;
		private List<string> iADLAnswers;

		/// <summary>
		/// Appends the answer and the current time together, which keeps both IADL lists the same
		/// length. Null or empty answers are ignored and leave dataSetChanged untouched.
		/// </summary>
		public void AddIADLAnswer(string aAnswer)
		{

				if (!string.IsNullOrEmpty(aAnswer))
				{
						iADLAnswers.Add(aAnswer);
						iADLScoreDates.Add(DateTime.Now);
						dataSetChanged = true;
				}
		}

		/// <summary>
		/// Returns the score parsed from the newest answer, or -1 when there are no answers. A
		/// newest answer that cannot be parsed also yields -1.
		/// </summary>
		public int IADLScore
		{
				get
				{
						if (iADLAnswers.Count == 0)
								return -1;

						var iADLscore = IADLScores;

						return iADLscore[iADLscore.Count - 1];
				}
		}

		/// <summary>
		/// Builds a new list on each call, with one entry per stored answer in stored order. Each
		/// score is the text before the first ';', so "17;..." gives 17 and a non-numeric leading
		/// field gives -1. Split returns at least one element for any string, so the length test
		/// always passes.
		/// </summary>
		public List<int> IADLScores
		{
				get
				{
						List<int> retval = new List<int>();
						foreach (string s in iADLAnswers)
						{
								string[] resultData = s.Split(';');
								int score;
								if ((resultData.Length > 0) && (Int32.TryParse(resultData[0], out score)))
								{
										retval.Add(score);
								}
								else
								{
										retval.Add(-1);
								}
						}
						return retval;
				}
		}

		/// <summary>
		/// Timestamp of the newest answer, or DateTime.MinValue when no answer exists.
		/// </summary>
		public DateTime IADLScoreDate
		{
				get
				{
						if (iADLScoreDates.Count == 0)
								return DateTime.MinValue;

						return iADLScoreDates[iADLScoreDates.Count - 1];
				}
		}

		/// <summary>
		/// Returns the live internal list, not a copy, so changes made through it alter the patient
		/// without raising dataSetChanged.
		/// </summary>
		public List<DateTime> IADLScoreDates
		{
				get
				{
						return iADLScoreDates;

				}
		}

		private bool limitModuleAccess;
		/// <summary>
		/// Holds module names each followed by one ';', such as "ATFO;SMEM;". The remove helper
		/// deletes that trailing ';' along with the name.
		/// </summary>
		private string accessibleModules;

		public bool LimitModuleAccess
		{
				get
				{
						return limitModuleAccess;
				}
				set
				{
						if (limitModuleAccess != value)
						{
								limitModuleAccess = value;
								dataSetChanged = true;
						}
				}
		}

		public string AccessibleModules
		{
				get
				{
						return accessibleModules;
				}
				set
				{
						if (accessibleModules != value)
						{
								accessibleModules = value;
								dataSetChanged = true;
						}
				}
		}

		/// <summary>
		/// Appends the module name plus ';' through the AccessibleModules setter, so the change is
		/// tracked. A name already found anywhere in the string is not added twice.
		/// </summary>
		public void AddAccessibleModule(GlobalConst.HA_TrainModule aModule)
		{
				var s = aModule.ToString();

				if (accessibleModules.IndexOf(s) == -1)
				{
						AccessibleModules = AccessibleModules + s + ";";
				}
		}

		/// <summary>
		/// Removes the first occurrence of the name together with the character after it, the ';'.
		/// For example, removing SMEM from "ATFO;SMEM;" finds index 5 and removes 5 characters,
		/// leaving "ATFO;".
		/// </summary>
		public void SubAccessibleModule(GlobalConst.HA_TrainModule aModule)
		{
				var s = aModule.ToString();
				int index = accessibleModules.IndexOf(s); 

				if (index > -1)
				{
						AccessibleModules = accessibleModules.Remove(index, s.Length + 1);
				}
		}

		/// <summary>
		/// Does a substring search on the stored list, so the result is true wherever the name's
		/// text appears.
		/// </summary>
		public bool IsInAccessibleModules(GlobalConst.HA_TrainModule aModule)
		{
				var s = aModule.ToString();

				return accessibleModules.IndexOf(s) > -1;
		}

		/// <summary>
		/// Walks every module from ATFO up to, but not including, Unknown.
		/// </summary>
		public bool AllModulesAccessible()
		{
				for (GlobalConst.HA_TrainModule module = GlobalConst.HA_TrainModule.ATFO; module < GlobalConst.HA_TrainModule.Unknown; module++)
				{
						if (!IsInAccessibleModules(module))
								return false;
				}

				return true;
		}

		#endregion

		#region Constructor
		/// <summary>
		/// Sets the defaults: an unset birth year, an empty ID, no parent, every theme flag on, the
		/// system locale as speech and the minimum session date. Three display flags come from the
		/// new-patient preferences in GlobalConst.
		/// </summary>
		public HA_Patient()
		{
				gender = HA_Gender.gMale;
				yearOfBirth = YEAR_OF_BIRTH_UNSET;
				dataSetChanged = false;
				patientID = new HA_DataID();
				parentUser = null;
				therapistUserIDs = new List<string>();
				neglectSide = HA_NeglectSide.nsWithout;
				therapyReason = TherapyReason.undefined;
				oksSpeed = 0.0f;
				musicVolume = 0.0f;
				speech = GlobalConst.GetSystemUnityLocale();
				latestTherapySessionAt = DateTime.MinValue;
				themeChoice = "111111111111111";
				themeChoiceSeenCount = 0;
				pauseCategoryIndex = 0;
				personID = string.Empty;
				iCDCode = string.Empty;
				limitModuleAccess = false;
				accessibleModules = string.Empty;
				iADLScoreDates = new List<DateTime>();
				iADLAnswers = new List<string>();
				canChangeParams = true;
				canStartAllDifficulties = false;

				largeMousecursor = GlobalConst.Pref_New_Pat_Large_Mousecursor;
				showLeaderboard = GlobalConst.Pref_New_Pat_Show_Leaderboard;
				showMotivation = GlobalConst.Pref_New_Pat_Show_Motivation;

		}

		/// <summary>
		/// Accepts only users of kind ukPatient. The link is made both ways, so the user's patient
		/// field points at this new object.
		/// </summary>
		public HA_Patient(HA_User aParent) : this()
		{
				if (aParent.userKind != HA_UserKind.ukPatient)
						throw new Exception("you can't attach a patient object to a therapist");

				parentUser = aParent;
				aParent.patient = this;
		}

		#endregion

		#region Standard overrides - compare with Equal and calculade a HasCode

		public override bool Equals(object obj)
		{
				return Equals(obj as HA_Patient);
		}

		public override int GetHashCode()
		{
				return patientID.GetHashCode();
		}

		/// <summary>
		/// Compares the therapist lists first, either as the same list object or as equal element
		/// by element, and then compares the settings fields one by one. patientID and parentUser
		/// are not compared, and the IADL lists are compared by count only.
		/// </summary>
		public bool Equals(HA_Patient other)
		{
				if (other == null)
				{
						return false;
				}

				bool theTherapistsAreIdentical = (therapistUserIDs == other.therapistUserIDs);
				if (!theTherapistsAreIdentical && (therapistUserIDs.Count == other.therapistUserIDs.Count))
				{
						theTherapistsAreIdentical = true;
						for (int i = 0; i < therapistUserIDs.Count; i++)
						{
								theTherapistsAreIdentical = (therapistUserIDs[i] == other.therapistUserIDs[i]);
								if (!theTherapistsAreIdentical)
										break;
						}
				}

				if (theTherapistsAreIdentical)
				{
						if ((neglectSide.Equals(other.neglectSide)) &&
							  (gender.Equals(other.gender)) &&
								(therapyReason.Equals(other.therapyReason)) &&
								(yearOfBirth.Equals(other.yearOfBirth)) &&
								(oksSpeed.Equals(other.oksSpeed)) &&
								(musicVolume.Equals(other.musicVolume)) &&
								(speech == other.speech) &&
								(latestTherapySessionAt == other.latestTherapySessionAt) &&
								(themeChoice == other.themeChoice) &&
								(themeChoiceSeenCount == other.themeChoiceSeenCount) &&
								(pauseCategoryIndex == other.pauseCategoryIndex) &&
								(canChangeParams == other.canChangeParams) &&
								(canStartAllDifficulties == other.canStartAllDifficulties) &&
								(largeMousecursor == other.largeMousecursor) &&
								(showLeaderboard == other.showLeaderboard) &&
								(showMotivation == other.showMotivation) &&
								(personID == other.personID) &&
								(iCDCode == other.iCDCode) &&
								(limitModuleAccess == other.limitModuleAccess) &&
								(accessibleModules == other.accessibleModules) &&
								(iADLScoreDates.Count == other.iADLScoreDates.Count) &&
								(iADLAnswers.Count == other.iADLAnswers.Count))
						{
								return true;
						}
				}

				return false;
		}

		#endregion

		#region Other functions

		/// <summary>
		/// Counts only calendar years. With a current year Y, a birth year of Y-14 gives true and
		/// Y-15 gives false, and an unset year of zero gives false.
		/// </summary>
		public bool isChild()
		{
				return (DateTime.Today.Year - yearOfBirth) <= 14;
		}

		bool canStartAllDifficulties;
		public bool CanStartAllDifficulties
		{
				get
				{
						return canStartAllDifficulties;
				}
				set
				{
						if (canStartAllDifficulties != value)
						{
								canStartAllDifficulties = value;
								dataSetChanged = true;
						}
				}
		}

		#endregion
}
