/*
 * Reads one recommendation from a server JSON object: the screening, norm, percentile rank,
 * screening date and neglect side. The constructor throws when the orientation value is one it
 * does not map.
 */
using LitJson;
using System;

//generic recommendation for all params containing the same reason
public class HemianopsiaSettingRecommendation       
{
    public VISCConst.VISCScreenings RecommendedByScreening { get; private set; }
    public string RecommendedByNorm { get; private set; }
    public float PercentageRank { get; private set; }
    public DateTime ScreeningDate { get; private set; }
    public int NeglectSide { get; private set; }



    public HemianopsiaSettingRecommendation(JsonData json)
    {
         
        RecommendedByScreening = ObdaRo.JSON.GetEnumVal<VISCConst.VISCScreenings>(json, "RecommendedByScreening", VISCConst.VISCScreenings.unused);
        RecommendedByNorm = (string)json["RecommendedByNorm"];
        ScreeningDate = ObdaRo.JSON.GetDateTime(json,"ScreeningDate");
        PercentageRank = (float)ObdaRo.JSON.GetDouble(json, "PercentageRank");


        // Only -1 and 1 are accepted. -1 becomes NeglectSide 1 and 1 becomes NeglectSide 2; any
        // other value, 0 included, throws, so no object is left with an unmapped side.
        int OrientationFromServer = ObdaRo.JSON.GetInt(json,"Orientation");
        switch (OrientationFromServer)//must be kept in sync with php::TrainingRecommendation::NEGLECT_SIDE
        {
            case -1:
                NeglectSide = 1;
                break;
            case 1:
                NeglectSide = 2;
                break;

            default:
                throw new Exception($"HemianopsiaSettingRecommendation() ctor got a unexpected serverOrientation of {OrientationFromServer}");
        }
        

        


        }

}
