/*
 * Holds a short text form of a user ID, which stays empty until initialized. InitializeFromJSON
 * prefers a ShortUserIDOverride key over deriving it from the UserID key, while
 * InitializeFromNewUserID derives it from a given ID. ToString throws while unset, so
 * HA_User.ShortUserID fails until one initializer has run.
 */
using System;
using System.Security.Cryptography;
using LitJson;
using UnityEngine;


public class ShortUserID
{
    string data;

    public Boolean IsSet() { return !string.IsNullOrEmpty(data); }
    public Boolean IsUnset() { return string.IsNullOrEmpty(data); }


    public ShortUserID()
    {
        data = string.Empty;
    }



    public void InitializeFromJSON(JsonData json)
    {
        if (json.Keys.Contains("ShortUserIDOverride"))
        {
            data = (string)json["ShortUserIDOverride"];
            return;
        }
        HA_DataID id = new HA_DataID(json, "UserID");
        data = id.GetShortUserID();
    }


    public void InitializeFromNewUserID(HA_DataID newID)
    {
        data = newID.GetShortUserID();
    }

    public override string ToString()
    {
        if (IsUnset())
        {
            throw new Exception("usage of ininitialized ShortID");
        }
        return data;
    }
}
