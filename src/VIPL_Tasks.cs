/*
 * Loads the VIPL task catalog from a text resource and builds random appointment plans from it for
 * one level. The first VIPL_Tasks constructor reads five-line blocks into VIPL_Task objects
 * numbered from 0. The second takes such a catalog and a VIPL_LevelDescription and tries, up to
 * 100 times, to fill a 14-slot plan where each slot holds EMPTY_SLOT, BLOCKED_SLOT or a task
 * number. Each call to FindTaskForEmptySlot places one unused catalog task and returns a narrowed
 * copy; linked partners are then fetched by name as copies and set next to their task.
 */
using System.Xml.Schema;
using System.Collections.Generic;
using HAExtensionMethods;
using UnityEngine;

public class VIPL_Task
{
    public int taskNo;
    public string taskName;
    private string taskNameText;
    public string connectedTaskNameDescr;

    public List<VIPL_TaskTime> taskTimes;
    public List<int> taskDurations;

    public string connectedTaskName;
    public VIPLConst.ConnectedTaskKind connectedTaskKind;

    private string imageName;
    public Sprite theSprite;

    public bool infoOpensOnce = false;

    /// <summary>
    /// Copies all fields. The two lists are new lists holding the same VIPL_TaskTime objects and
    /// ints, so reordering a copy's lists leaves the source's order alone while the time objects
    /// stay shared.
    /// </summary>
    public VIPL_Task(VIPL_Task other)
    {
        taskNo = other.taskNo;
        taskName = other.taskName;
        taskNameText = other.taskNameText;
        connectedTaskNameDescr = other.connectedTaskNameDescr;
        connectedTaskName = other.connectedTaskName;
        connectedTaskKind = other.connectedTaskKind;
        imageName = other.imageName;
        theSprite = other.theSprite;

        taskTimes = new List<VIPL_TaskTime>(other.taskTimes);
        taskDurations = new List<int>(other.taskDurations);

        infoOpensOnce = other.infoOpensOnce;
    }

    /// <summary>
    /// Copy reduced to one time, the source's entry at keepTaskTimeIdx, and one duration.
    /// FindTaskForEmptySlot passes the chosen time index and its duration, which can be -1.
    /// </summary>
    public VIPL_Task(VIPL_Task other, int keepTaskTimeIdx, int duration) :this(other)
    {
        taskTimes = new List<VIPL_TaskTime>();
        taskTimes.Add(other.taskTimes[keepTaskTimeIdx]);
        taskDurations = new List<int>();
        taskDurations.Add(duration);
    }

    // task lines: name;text;connected descr / times / durations / connection / image
    public VIPL_Task(List<string> lines, int aTaskNo, Sprite[] sprites, string aShortTimePattern, System.Globalization.CultureInfo aPatientCulture)
    {
        taskNo = aTaskNo;
        if (lines == null || lines.Count != 5)
            throw new System.ArgumentOutOfRangeException("VIPL_Task created with wrong lines");

        //line 0
        string[] taskInfo = lines[0].Split(';');
        taskName = taskInfo[0];
        if (taskInfo.Length > 1)
            taskNameText = taskInfo[1];
        if (taskInfo.Length > 2)
            connectedTaskNameDescr = taskInfo[2];

        //line 1
        taskTimes = new List<VIPL_TaskTime>();
        taskInfo = lines[1].Split(';');
        foreach (string s in taskInfo)
        {
            VIPL_TaskTime vTimeToAdd = new VIPL_TaskTime(s, aShortTimePattern, aPatientCulture);
            if (vTimeToAdd.timekind == VIPLConst.TimeKind.Connected)
                vTimeToAdd.TaskTime = connectedTaskNameDescr;
            taskTimes.Add(vTimeToAdd);
        }

        // line 2
        taskDurations = new List<int>();
        taskInfo = lines[2].Split(';');
        foreach (string s in taskInfo)
        {
            int dur = int.Parse(s);
            // Durations are minutes from 15 to 120 in steps of 15; 45 passes, while 50 or 135
            // throw.
            if (dur < 15 || dur > 120 || dur % 15 != 0)
                throw new System.ArgumentOutOfRangeException("VIPL_Task created with wrong duration");

            taskDurations.Add(dur);
        }

        // line 3
        string st = lines[3].Substring(1, 2);
        string tmp_fmt = null;
        if (st == "==")
            connectedTaskKind = VIPLConst.ConnectedTaskKind.None;
        else if (st == "<<")
        {
            connectedTaskKind = VIPLConst.ConnectedTaskKind.After;
            tmp_fmt = "BeforeAppointment";
        }
        else if (st == ">>")
        {
            connectedTaskKind = VIPLConst.ConnectedTaskKind.Before;
            tmp_fmt = "AfterAppointment";
        }
        else
            throw new System.ArgumentOutOfRangeException("VIPL_Task created with wrong connectedTaskKind");
        connectedTaskName = lines[3].Remove(0, 3).Trim();
        if ((taskTimes[0].timekind == VIPLConst.TimeKind.Connected) && (tmp_fmt != null))
        {
            connectedTaskNameDescr = string.Format(TextParser.Instance.GetValue(tmp_fmt, -1),
                TextParser.Instance.GetValue(connectedTaskName, -1));
            taskTimes[0].TaskTime = connectedTaskNameDescr;
        }
        // An empty name is stored as null, and "<<" or ">>" without a name throws. "==" may still
        // carry a name, which the catalog check then requires to exist.
        if (connectedTaskName == "")
            connectedTaskName = null;

        if (connectedTaskName == null && connectedTaskKind != VIPLConst.ConnectedTaskKind.None)
            throw new System.ArgumentOutOfRangeException("VIPL_Task created with connectedTaskName not given");

        //line 4
        imageName = lines[4];
        foreach (Sprite s in sprites)
        {
            if ("VIPLImages_" + imageName == s.name)
            {
                theSprite = s;
                return;
            }
        }
    }
    
    /// <summary>
    /// Reorders this task's time and duration lists; callers then take taskDurations[0] as the
    /// duration and try the times in the new order.
    /// </summary>
    public void ShuffeTaskTimesAndDurations()
    {
        taskTimes.MultiListShuffle();
        taskDurations.MultiListShuffle();
    }

}
public class VIPL_Tasks
{
    public VIPL_Tasks(Sprite[] spritesVIPL, string aShortTimePattern, System.Globalization.CultureInfo aPatientCulture)
    {
        // Lines are split on '\n' and later trimmed, which also strips a trailing '\r'.
        List<string> allText = new List<string>(Resources.Load<TextAsset>("Text/VIPL/plan-data").text.Split('\n'));

        // remove comments (start with ;) and empty lines
        for (int i = 0; i < allText.Count; )
        {
            allText[i] = allText[i].Trim();
            if ((string.IsNullOrEmpty(allText[i])) || (allText[i][0] == ';'))
                allText.RemoveAt(i);
            else
                i++;
        }

        VIPLTasks = new List<VIPL_Task>();
        int taskNo = 0;
        // Task numbers follow file order from 0. A leftover block of fewer than five lines is
        // ignored.
        while (allText.Count >= 5)
        {
            var lines = new List<string>();
            for (int i = 0; i < 5; i++)
                lines.Add(allText[i]);
            VIPLTasks.Add(new VIPL_Task(lines, taskNo++, spritesVIPL, aShortTimePattern, aPatientCulture));
            allText.RemoveRange(0, 5);
        }
        // Every non-null link name must match a task in the catalog, otherwise loading fails.
        foreach (VIPL_Task vt in VIPLTasks)
        {
            if ((vt.connectedTaskName != null)&&(GetTaskByName(vt.connectedTaskName) == null))
                throw new System.ArgumentException(string.Format(
                    "plan-data.txt read with errors, connected task {0} not found",
                        vt.connectedTaskName));
        }
    }

    /// <summary>
    /// Each attempt starts with 14 EMPTY_SLOT entries, blocks some random slots, then places tasks
    /// until the plan holds numDates of them. timeSlots returns the final slot list and numTrials
    /// the number of attempts used.
    /// </summary>
    public VIPL_Tasks(VIPL_Tasks source, VIPL_LevelDescription levelDescription,
        out List<int> timeSlots, out int numTrials)
    {
        if (source == null)
            throw new System.ArgumentException("can't build task from empty source");

        VIPLTasks = new List<VIPL_Task>();

        timeSlots = null;

        numTrials = 0;
        do
        {
            numTrials++;

            timeSlots = new List<int>();
            for (int i = 0; i < 14; i++)
                timeSlots.Add(VIPL_TaskTime.EMPTY_SLOT);

            int numBlocked = 0;
            if (levelDescription.numBlockedDestination > 0)
            {
                // Unity's int Random.Range excludes the upper bound, so numBlockedDestination 4
                // blocks 2 to 4 distinct slots. The inner loop redraws until it hits a slot that
                // is not yet blocked.
                numBlocked = UnityEngine.Random.Range(2, levelDescription.numBlockedDestination + 1);

                // block checks, numBlocked different destinations
                for (int i = 0; i < numBlocked; i++)
                {
                    int toBlock;
                    do
                    {
                        toBlock = UnityEngine.Random.Range(0, 14);
                    } while (timeSlots[toBlock] == VIPL_TaskTime.BLOCKED_SLOT);
                    timeSlots[toBlock] = VIPL_TaskTime.BLOCKED_SLOT;
                }
            }

            // Both the task list and timeSlots start fresh on each attempt, so nothing from a
            // failed attempt carries over.
            VIPLTasks.Clear();
            int numConnected = 0;
            if (levelDescription.numConnected > 0)
                numConnected = UnityEngine.Random.Range(levelDescription.numConnected-1, levelDescription.numConnected + 1);

            do
            {
                // Writes one unused task straight into timeSlots. Null means no catalog task fits
                // any more, which ends placing for this attempt.
                VIPL_Task toProcess = source.FindTaskForEmptySlot(timeSlots, levelDescription);
                if (toProcess == null)
                    break;
                VIPLTasks.Add(toProcess);

                if ((numConnected > 0) && (toProcess.connectedTaskKind != VIPLConst.ConnectedTaskKind.None)) // look for connected task
                {
                    // Fetched by name as a copy, so shuffling it does not reorder the catalog
                    // entry's lists.
                    VIPL_Task connectedTaskToProcess = source.GetTaskByName(toProcess.connectedTaskName);
                    if (connectedTaskToProcess != null) // shouldn't be null
                    {
                        connectedTaskToProcess.ShuffeTaskTimesAndDurations();
                        // A partner takes one slot, or two when its first shuffled duration is
                        // above 60 minutes: 90 gives 2, 60 gives 1.
                        int duration = 1; // 15 min
                        if (connectedTaskToProcess.taskDurations[0] > 60)
                            duration = 2; // 30 min

                        if (toProcess.connectedTaskKind == VIPLConst.ConnectedTaskKind.After)
                        {
                            // Searching from the end finds the task's last slot, since it may span
                            // two. Checking the first and the last of the following duration slots
                            // covers both the one-slot and the two-slot case. Failing either check
                            // ends placing for this attempt.
                            int taskIdx = timeSlots.Count;
                            for (int i = timeSlots.Count - 1; i >= 0; i--)
                            {
                                if (timeSlots[i] == toProcess.taskNo)
                                {
                                    taskIdx = i;
                                    break;
                                }
                            }

                            if ((taskIdx + duration >= timeSlots.Count) ||
                                (timeSlots[taskIdx + 1] != VIPL_TaskTime.EMPTY_SLOT) ||
                                (timeSlots[taskIdx + duration] != VIPL_TaskTime.EMPTY_SLOT))
                                break;
                            VIPLTasks.Add(connectedTaskToProcess);
                            numConnected--;

                            for (int i = 0; i < duration; i++)
                                timeSlots[taskIdx + 1 + i] = connectedTaskToProcess.taskNo;
                        }
                        else
                        {
                            // The partner goes into the duration slots just before the task's
                            // first slot, filled from nearest to farthest.
                            int taskIdx = -1;
                            for (int i = 0; i < timeSlots.Count; i++)
                            {
                                if (timeSlots[i] == toProcess.taskNo)
                                {
                                    taskIdx = i;
                                    break;
                                }
                            }
                                
                            if ((taskIdx - duration < 0) ||
                                (timeSlots[taskIdx - 1] != VIPL_TaskTime.EMPTY_SLOT) ||
                                (timeSlots[taskIdx - duration] != VIPL_TaskTime.EMPTY_SLOT))
                                break;
                            VIPLTasks.Add(connectedTaskToProcess);
                            numConnected--;

                            for (int i = 0; i < duration; i++)
                                timeSlots[taskIdx - 1 - i] = connectedTaskToProcess.taskNo;
                        }
                    }
                }
            } while (VIPLTasks.Count < levelDescription.numDates);
            // An attempt that did not reach the number of linked tasks is thrown away, even when
            // it has enough appointments; so is one whose last linked partner went past the number
            // of appointments, which the training has cards for.
            if (numConnected > 0 || VIPLTasks.Count != levelDescription.numDates)
                VIPLTasks.Clear();
        } while ((VIPLTasks.Count < levelDescription.numDates) && (numTrials < 100));
        Debug.Log(numTrials + " trial(s) to generate tasklist");
        // If all 100 attempts fail, this throws instead of returning a short plan.
        if (VIPLTasks.Count < levelDescription.numDates)
            throw new System.Exception("can't build task (more than 100 trials)");

        // mark tasks whose info opens only once
        if (levelDescription.numShowInfoOnce > 0)
        {
            // Flags random distinct tasks until numShowInfoOnce are flagged, so the loop only ends
            // if the plan holds at least that many tasks. The plan holds copies, so the catalog's
            // tasks stay unflagged.
            int nowTimesX = 0;
            do
            {
                int i2 = UnityEngine.Random.Range(0, VIPLTasks.Count);
                VIPL_Task task = VIPLTasks[i2];
                if (!task.infoOpensOnce)
                {
                    task.infoOpensOnce = true;
                    nowTimesX++;
                }
            } while (nowTimesX < levelDescription.numShowInfoOnce);
        }
    }


    /// <summary>
    /// Returns a copy of the first task with that name, or null if there is none; reordering the
    /// copy's lists leaves the catalog's order alone.
    /// </summary>
    private VIPL_Task GetTaskByName(string taskName)
    {
        if (VIPLTasks != null)
        {
            foreach (VIPL_Task vTask in VIPLTasks)
            {
                if (vTask.taskName == taskName)
                    return new VIPL_Task(vTask);
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike GetTaskByName, this returns the stored instance itself, not a copy.
    /// </summary>
    public VIPL_Task GetTaskByNo(int taskNo)
    {
        if (VIPLTasks != null)
        {
            foreach (VIPL_Task vTask in VIPLTasks)
            {
                if (vTask.taskNo == taskNo)
                    return vTask;
            }
        }
        return null;
    }

    /// <summary>
    /// Holds the whole catalog in an instance built from the resource, and the generated plan in
    /// one built for a level. FindTaskForEmptySlot reorders it in place.
    /// </summary>
    public List<VIPL_Task> VIPLTasks;

    /// <summary>
    /// Shuffles the catalog and tries tasks in that order. Tasks whose first time is Connected are
    /// kept for linking only, and tasks whose number already appears in timeSlots are skipped. The
    /// chosen catalog entry's own lists are shuffled in place.
    /// </summary>
    private VIPL_Task FindTaskForEmptySlot(List<int> timeSlots, VIPL_LevelDescription levelDescription)
    {
        VIPLTasks.MultiListShuffle();
        foreach (VIPL_Task v in VIPLTasks)
        {
            if (v.taskTimes[0].timekind == VIPLConst.TimeKind.Connected)
                continue;
            bool vTaskUsed = false;
            for (int i = 0; i < timeSlots.Count; i++)
            {
                if (timeSlots[i] == v.taskNo)
                {
                    vTaskUsed = true;
                    break;
                }
            }
            if (vTaskUsed)
                continue;
            v.ShuffeTaskTimesAndDurations();

            int duration; 
            // -1 means a one-slot placement; otherwise the first shuffled duration in minutes
            // applies, and more than 60 needs two slots.
            if (levelDescription.complexity < 3 || levelDescription.dateDuration < 2)
                duration = -1;  // 15 min
            else
                duration = v.taskDurations[0];  // flexible

            for (int i = 0; i < v.taskTimes.Count; i++)
            {
                VIPL_TaskTime vTT = v.taskTimes[i];
                // Without allTimes, only Daytime and NotDaytime times are tried.
                if ((!levelDescription.allTimes) && (vTT.timekind >= VIPLConst.TimeKind.Range))
                    continue;

                // Candidates are slots this time marks BLOCKED_SLOT that are still empty in the
                // plan; every occupied plan slot is cleared to EMPTY_SLOT in this copy.
                List<int> blockedOnly = new List<int>(vTT.TimeSlots);
                for (int j = 0; j < timeSlots.Count; j++)
                {
                    if (timeSlots[j] != VIPL_TaskTime.EMPTY_SLOT)
                        blockedOnly[j] = VIPL_TaskTime.EMPTY_SLOT;
                }

                for (int j = 0; j < blockedOnly.Count; j++ )
                {
                    if (blockedOnly[j] != VIPL_TaskTime.BLOCKED_SLOT)
                        continue;

                    // Long dates need a candidate pair j and j + 1 with j at most 11; otherwise
                    // the search moves on to the next j.
                    if (duration > 60)
                    {
                        if ((j < blockedOnly.Count - 2) && (blockedOnly[j + 1] == VIPL_TaskTime.BLOCKED_SLOT))
                        {
                            timeSlots[j] = v.taskNo;
                            timeSlots[j + 1] = v.taskNo;
                            return new VIPL_Task(v, i, duration);
                        }
                        continue;
                    }
                    timeSlots[j] = v.taskNo;

                    // Softer levels block every still-empty slot in j's daytime group from
                    // START_OF_DAYTIME. For j = 8 the group is slots 7 to 10; with complexity 2
                    // and more than 4 dates the last slot stays open, giving 7 to 9. Every j from
                    // 0 to 13 hits the break, so the defaults are always replaced.
                    if (levelDescription.complexity < 3) // block time around for softer difficulty
                    {
                        int vStartSlotStart = 0, vStartSlotStop = 5;
                        for (int vStartMax = 1; vStartMax < VIPLConst.START_OF_DAYTIME.Length; vStartMax++)
                        {
                            if (j < VIPLConst.START_OF_DAYTIME[vStartMax])
                            {
                                vStartSlotStart = VIPLConst.START_OF_DAYTIME[vStartMax - 1];
                                vStartSlotStop = VIPLConst.START_OF_DAYTIME[vStartMax];
                                break;
                            }
                        }
                        if ((levelDescription.complexity == 2)&&(levelDescription.numDates > 4))
                            vStartSlotStop--;

                        for (int vStartSlot = vStartSlotStart; vStartSlot < vStartSlotStop; vStartSlot++)
                        {
                            if (timeSlots[vStartSlot] == VIPL_TaskTime.EMPTY_SLOT)
                                timeSlots[vStartSlot] = VIPL_TaskTime.BLOCKED_SLOT;
                        }
                    }
                    // The placement is already written into timeSlots; the returned copy holds
                    // time i and the duration used.
                    return new VIPL_Task(v, i, duration);
                }
            }
        }
        // No catalog task fits, so the caller ends placing for the current attempt.
        return null;
    }
} // class VIPL_Tasks
