/*
 * Parses one semicolon-separated level definition into public fields that VIPL_Tasks uses to build
 * and shape a plan.
 */
using System.Xml.Schema;
using UnityEngine;

public class VIPL_LevelDescription
{
    public int complexity;
    public int numDates;
    public bool allTimes;
    public int dateDuration;
    public int numConnected;

    public bool infoStayOpen;
    public int instructionKind;
    public int numShowInfoOnce;
    public int numBlockedDestination;

    public int gamepointsPerAppointment;
    public int repeatsUntilLevelChange;
    public int helpTextNo;

    /// <summary>
    /// Complexity 3 or more gives 2 only when dateDuration is 2; lower complexity gives 2 only with
    /// more than 4 dates. "2;06;..." gives 2, and "3;08;1;1;..." gives 1.
    /// </summary>
    public int NumDestinationsPerSlot
    {
        get 
        {
            int retValue = 1;
            if (complexity >= 3)
            {
                if (dateDuration == 2)
                    retValue = 2;
            }
            else
            {
                if (numDates > 4)
                    retValue = 2;
            }
            return retValue;
        }
    }

    // Level Info: anzahl Termine (4/6),alle zeiten auf einmal (0/1), dauer eines termins (kurz/lang), verbundene termine (0-2)
    public VIPL_LevelDescription(string s)
    {
        // Exactly 12 fields are required. Each goes through int.Parse, so a non-numeric field
        // throws, and the two flags are true for any value above 0. Levels[0] yields complexity 1,
        // numDates 4, infoStayOpen true and gamepointsPerAppointment 4.
        string[] levelSplit = s.Split(';');
        if (levelSplit.Length != 12)
            throw new System.ArgumentOutOfRangeException("VIPL_LevelDescription hasn't 12 parts");

        complexity = int.Parse(levelSplit[0]);
        numDates = int.Parse(levelSplit[1]);
        allTimes = int.Parse(levelSplit[2]) > 0 ? true : false;
        dateDuration = int.Parse(levelSplit[3]);
        numConnected = int.Parse(levelSplit[4]);

        infoStayOpen = int.Parse(levelSplit[5]) > 0 ? true : false;
        instructionKind = int.Parse(levelSplit[6]);
        numShowInfoOnce = int.Parse(levelSplit[7]);
        numBlockedDestination = int.Parse(levelSplit[8]);
        gamepointsPerAppointment = int.Parse(levelSplit[9]);
        repeatsUntilLevelChange = int.Parse(levelSplit[10]);
        helpTextNo = int.Parse(levelSplit[11]);
    }
}
