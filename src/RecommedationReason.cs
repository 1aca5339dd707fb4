/*
 * Holds why one training was recommended: screening, norm, percentile rank, screening date, start
 * levels, and an untyped parameter that callers read back as the type they expect.
 */
using LitJson;
using System;
using System.Collections.Generic;

public class RecommedationReason
{
    public VISCConst.VISCScreenings RecommendedByScreening { get; private set; }
    public string RecommendedByNorm { get; private set; }
    public float PercentageRank { get; private set; }
    public DateTime ScreeningDate { get; private set; }
    public List<int> StartLevel { get; private set; }
    object param;
    /// <summary>
    /// The cast is unchecked until run time, so asking for a type the stored object is not throws
    /// InvalidCastException. Check HasRecommendedParam first, since a null param cast to a value
    /// type also throws.
    /// </summary>
    public T Param<T>()
    {
        return (T)param;
    }

  
    public bool HasRecommendedParam()
    {
        return param != null;
    }

    public RecommedationReason(VISCConst.VISCScreenings _RecommendedByScreening
        , string _RecommendedByNorm
        , float _PercentageRank
        , DateTime _ScreeningDate
        , List<int> _StartLevel
        , object _Param
        )
    {
        RecommendedByScreening = _RecommendedByScreening;
        RecommendedByNorm = _RecommendedByNorm;
        PercentageRank = _PercentageRank;
        ScreeningDate = _ScreeningDate;
        StartLevel = _StartLevel;
        param = _Param;
    }

    //copy ctor
    public RecommedationReason(RecommedationReason other)
    {
        RecommendedByScreening = other.RecommendedByScreening;
        RecommendedByNorm = other.RecommendedByNorm;
        PercentageRank = other.PercentageRank;
        ScreeningDate = other.ScreeningDate;
        // The copy shares the same StartLevel list object, so changing the list through either
        // reason is seen through both.
        StartLevel = other.StartLevel;
        //no deep copy for object
        param = other.param;
    }
}
