/*
 * Builds one recommended training module and its list of reasons from parallel JSON arrays, one
 * index per reason. Each reason's parameter JSON is turned into the module's own parameter object
 * by that module's factory, for the chosen user's patient. Recommendations for the same module can
 * be merged; the lowest percentile rank and the latest screening date across all reasons are found
 * lazily and cached. CompareTo orders recommendations by that lowest rank.
 */
using HAExtensionMethods;
using ObdaRo;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;

public class TrainingRecommendation
{
    public GlobalConst.HA_TrainModule Recommended{ get; private set; }


    public List<RecommedationReason> Reasons { get; private set; }

    public void AddMoreReasons(TrainingRecommendation other)
    {
        // Only reasons for the same module may be merged. The other recommendation's reason
        // objects are appended as they are, not copied.
        if (other.Recommended != Recommended)
        {
            throw new Exception("mixing of RecommedationReason is not allowed");
        }

        foreach (RecommedationReason r in other.Reasons)
        {
            Reasons.Add(r);
        }

        // Resetting both caches to their markers makes the next read of MinPercentageRank or
        // MaxScreeningDate rescan the longer list; otherwise the old values would ignore the added
        // reasons.
        minPercentageRank = Single.MaxValue;
        maxScreeningDate = DateTime.MinValue;
    }


    //caching of these values
    float minPercentageRank = Single.MaxValue;
    /// <summary>
    /// Single.MaxValue and DateTime.MinValue mark these two caches as not yet computed.
    /// </summary>
    DateTime maxScreeningDate = DateTime.MinValue;

    public float MinPercentageRank
    {
        get
        {
            // The scan runs only while the cache still holds the marker. With ranks 40, 15 and 72
            // it keeps 15, which is then cached. An empty list leaves Single.MaxValue, so the scan
            // repeats on every read.
            if (minPercentageRank == Single.MaxValue && Reasons != null)
            {
                foreach (RecommedationReason r in Reasons)
                {
                    if (minPercentageRank > r.PercentageRank)
                    {
                        minPercentageRank = r.PercentageRank;
                    }
                }
            }
            return minPercentageRank;
        }
    }

    public DateTime MaxScreeningDate
    {
        get
        {
            // Same lazy scheme: the latest ScreeningDate of all reasons is kept, and an empty list
            // returns DateTime.MinValue.
            if (maxScreeningDate == DateTime.MinValue && Reasons != null)
            {
                foreach (RecommedationReason r in Reasons)
                {
                    if (maxScreeningDate < r.ScreeningDate)
                    {
                        maxScreeningDate = r.ScreeningDate;
                    }

                }
            }
            return maxScreeningDate;
        }
    }
    
    private object ParseRecommendedParam(JsonData json, GlobalConst.HA_TrainModule tm)
    {
        // Null JSON yields null, so the reason built from it reports no recommended param.
        if (json == null)
        {
            return null;
        }

        switch (tm)
        {
            case GlobalConst.HA_TrainModule.ATFO:
                return new HA_ATFO_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient,0,json);
            case GlobalConst.HA_TrainModule.EYEW:
                return new HA_EYEW_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.SMEM:
            case GlobalConst.HA_TrainModule.CMEM:
                // SMEM and CMEM share one factory and pass the module, turned into that factory's
                // game mode, where the other modules pass 0.
                return new HA_SMEM_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, HA_SMEM_Param.TrainModule2SMEMGameMode(tm), json);
            case GlobalConst.HA_TrainModule.VISE:
                return new HA_VISE_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.ALER:
                return new HA_ALER_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.MEMO:
                return new HA_MEMO_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.APH0:
            case GlobalConst.HA_TrainModule.APH1:
            case GlobalConst.HA_TrainModule.APH2:
            case GlobalConst.HA_TrainModule.APH3:
                return new HA_APHA_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.TIME:
                return new HA_TIME_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.VISC:
                return new HA_VISC_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.VIME:
                return new HA_VIME_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.VIPL:
                return new HA_VIPL_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.VIAT:
                return new HA_VIAT_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.VISA:
                return new HA_VISA_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            case GlobalConst.HA_TrainModule.VISP:
                return new HA_VISP_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
            // Unknown yields no parameter, while a module with no case here throws.
            case GlobalConst.HA_TrainModule.Unknown:
                return null;
            default:
                throw new Exception("need implementation of param parser");


        }
    }
    

     public TrainingRecommendation(JsonData json)
    {
        Recommended = ObdaRo.JSON.GetEnumVal<GlobalConst.HA_TrainModule>(json, "Recommended", GlobalConst.HA_TrainModule.Unknown);
        Reasons = new List<RecommedationReason>();
        //assume all list equal in length
        JsonData byScreeningList = json["RecommendedByScreening"];
        JsonData byNormList = json["RecommendedByNorm"];
        JsonData prList = json["PercentageRank"];
        JsonData dateList = json["ScreeningDate"];
        JsonData paramList = json["Param"];
        JsonData startlvlList = json["StartLevel"];
        // The six fields are parallel arrays indexed by reason. Any length mismatch throws before
        // a reason is built, so the loop can read all of them with the same index.
        if (byScreeningList.Count != prList.Count || prList.Count != dateList.Count || prList.Count != startlvlList.Count || prList.Count != paramList.Count || prList.Count != byNormList.Count)
        {
            throw new Exception("byScreeningList.Count != prList.Count || prList.Count != dateList.Count || prList.Count != startlvlList.Count || prList.Count != paramList.Count || prList.Count != byNormList.Count"
                    );
        }

        //but check every time for null as this works fine

        for (int i = 0; i < byScreeningList.Count; i++)
        {           
                float pr = (float)ObdaRo.JSON.GetDouble(prList,i);
                DateTime dt = ObdaRo.JSON.GetDateTime((string)dateList[i]);
                VISCConst.VISCScreenings byScreening = ObdaRo.JSON.GetEnumVal<VISCConst.VISCScreenings>(byScreeningList, i, VISCConst.VISCScreenings.unused);
                string byNorm = (string)byNormList[i];
                List<int> lvlList = null;
                JsonData lvlListJSON = startlvlList[i];
                // A null start-level entry leaves the reason's StartLevel null rather than empty.
                // Otherwise each element of the inner array is cast to int in order.
                if(lvlListJSON != null)
                {
                    lvlList = new List<int>();
                    for (int AREAID = 0; AREAID < lvlListJSON.Count; AREAID++)
                    {
                        lvlList.Add((int)lvlListJSON[AREAID]);
                    }
                }
                // Recommended is read first because it decides which factory parses this param.
                object param = ParseRecommendedParam(paramList[i], Recommended);


                Reasons.Add(new RecommedationReason(byScreening, byNorm, pr, dt, lvlList, param));
            
        }
       
}



public int CompareTo(TrainingRecommendation other)
{
    // Only MinPercentageRank counts. A lowest rank of 12 against 30 gives -1, and equal lowest
    // ranks give 0.
    float diff= MinPercentageRank - other.MinPercentageRank;
    if (diff == 0)
    {
        return 0;
    }
    else if (diff < 0)
    {
        return -1;
    }
    return +1;
}
}
