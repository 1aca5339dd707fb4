/*
 * Stores one integer per result level, 14 in all, each starting at -100, and moves them to and
 * from a JSON array.
 */
using System;
using UnityEngine;
using LitJson;

public class VIPL_FinishedLevel
{
    int[] data;

    private void SetToDefault()
    {
        for (int i = 0; i < VIPLConst.NUM_RESULT_LEVELS; i++)
            data[i] = -100;          // not set, not changed
    }

    /// <summary>
    /// Values below -100 throw; the index is checked only by the array's own bounds.
    /// </summary>
    public int this[int diffi]
    {
        get
        {
            return data[diffi];
        }
        set
        {
            if (value < -100) 
                throw new Exception();
            data[diffi] = value;
        }
    }

    /// <summary>
    /// Copies every entry from other and returns true if at least one differed; if only entry 3
    /// changes from -100 to 2, the result is still true.
    /// </summary>
    public bool SetAllValues(VIPL_FinishedLevel other)
    {
        bool changedInfo = false;
        for (int i = 0; i < VIPLConst.NUM_RESULT_LEVELS; i++)
        {
            int vOtherData = other[i];
            if (data[i] != vOtherData)
            {
                changedInfo = true;
                data[i] = vOtherData;
            }
        }
        return changedInfo;
    }

    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int i = 0; i < VIPLConst.NUM_RESULT_LEVELS; i++)
            writer.Write(data[i]);
        writer.WriteArrayEnd();
    }

    public VIPL_FinishedLevel()
    {
        data = new int[VIPLConst.NUM_RESULT_LEVELS];
        SetToDefault();
    }

    /// <summary>
    /// Reads entries 0 to 13 by position and casts each to int, so the JSON must be an array of at
    /// least 14 integers. Values read here skip the indexer's -100 lower bound.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for (int i = 0; i < VIPLConst.NUM_RESULT_LEVELS; i++)
            data[i] = (int)jsonData[i];
    }

    public VIPL_FinishedLevel(JsonData jsonData)
    {
        data = new int[VIPLConst.NUM_RESULT_LEVELS];
        FillFromJsonData(jsonData);
    }

    public VIPL_FinishedLevel(string jsonStr)
    {
        data = new int[VIPLConst.NUM_RESULT_LEVELS];

        JsonData retData = LitJson.JsonMapper.ToObject(jsonStr);
        FillFromJsonData(retData);
    }
}
