/*
 * Reads one past session of a screening from JSON: its start and end times, its repetition number,
 * and its percentile ranks keyed by norm name.
 */
using System;
using System.Collections.Generic;

//see also VISC_AllSessionsOverview
public class VISC_SessionOverview : IComparable<VISC_SessionOverview>
{
  public DateTime StartDT { get; private set; }
  public DateTime EndDT { get; private set; }
  
  public int Repetition { get; private set; } //attention: value is zero-based, _NOT_ one-based!
  
  public Dictionary<string, double> PercentileRanks { get; private set; }
  
  public VISC_SessionOverview(VISCConst.VISCScreenings screening, LitJson.JsonData json, LitJson.JsonData normNamesJson)
  {
    StartDT = ObdaRo.JSON.GetDateTime(json, "StartDT");
    EndDT = ObdaRo.JSON.GetDateTime(json, "EndDT");
    
    Repetition = (int)json["Repetition"];
    
    var names = normNamesJson[screening.ToString()];
    var val =   json["PercentageRanks"];
    PercentileRanks = new Dictionary<string, double>();
    // Names and values pair by index, so names ["a","b"] take val[0] and val[1]; a repeated name
    // makes Dictionary.Add throw.
    for(int i = 0; i < names.Count; i++)
    {
      PercentileRanks.Add((string)names[i], ObdaRo.JSON.GetDouble(val, i));
    }
  }
  
  public int CompareTo(VISC_SessionOverview other) { return EndDT.CompareTo(other.EndDT); }
}
