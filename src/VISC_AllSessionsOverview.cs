/*
 * Holds each screening's sessions as downloaded, together with the download time, so callers can
 * iterate them or judge when they are stale. The constructor looks up every enum value by name in
 * the results JSON and keeps only screenings that have at least one session, optionally sorted by
 * end time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class VISC_AllSessionsOverview : IEnumerable<KeyValuePair<VISCConst.VISCScreenings, List<VISC_SessionOverview>>>
{
  public DateTime DownloadDT { get; private set; }
  private Dictionary<VISCConst.VISCScreenings, List<VISC_SessionOverview>> payload;
  
  public int Count {
    get {
      if (payload == null) return 0;
      return payload.Count;
    }
  }
  
  public IEnumerator<KeyValuePair<VISCConst.VISCScreenings, List<VISC_SessionOverview>>> GetEnumerator()
  {
    return payload.GetEnumerator();
  }
  
  IEnumerator IEnumerable.GetEnumerator()
  {
    return payload.GetEnumerator();
  }
  
  public List<VISC_SessionOverview> Get(VISCConst.VISCScreenings screening)
  {
    return payload[screening];
  }
  
  public bool ContainsKey(VISCConst.VISCScreenings screening)
  {
    return payload.ContainsKey(screening);
  }
  
  public bool HasAtLeastOneSession { get; private set; }
  
  /// <summary>
  /// Counts as old once more than two hours have passed since construction; 2.5 hours is old, while
  /// exactly 2 is not.
  /// </summary>
  public bool IsOld()
  {
    var ts = DateTime.Now - DownloadDT;
    return ts.TotalHours > 2;
  }
  
  public VISC_AllSessionsOverview(LitJson.JsonData jsonResults, LitJson.JsonData normNamesList, bool doSort)
  {
    DownloadDT = DateTime.Now;
    HasAtLeastOneSession = false;
    
    payload = new Dictionary<VISCConst.VISCScreenings, List<VISC_SessionOverview>>();
    foreach(var screening in (VISCConst.VISCScreenings[])Enum.GetValues(typeof(VISCConst.VISCScreenings)))
    {
      if (jsonResults.Keys.Contains(screening.ToString()))
      {
        var sessions = new List<VISC_SessionOverview>();
        var jsonSessions = jsonResults[screening.ToString()];
        for(int i = 0; i < jsonSessions.Count; i++)
        {
          var jsonSession = jsonSessions[i];
          
          var session = new VISC_SessionOverview(screening, jsonSession, normNamesList);
          
          sessions.Add(session);
        }
        // Empty lists are never stored, so every list in the payload has a last element, and
        // HasAtLeastOneSession is true whenever Count is above 0.
        if (sessions.Count > 0)
        {
          HasAtLeastOneSession = true;
          
          if (doSort)
          {
            // Sorts ascending by EndDT through VISC_SessionOverview.CompareTo.
            sessions.Sort();
          }
          
          payload.Add(screening, sessions);
        }
      }
    }
  }
}
