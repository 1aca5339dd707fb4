using System;
using LitJson;

/// <summary>
/// A server-side record ID (user, patient, param, result, session). It holds the ID's string
/// form; an empty string means "not saved yet" (unset). Two IDs are equal when their strings are.
/// </summary>
public class HA_DataID : IEquatable<HA_DataID>
{
    public string Val { get; private set; }

    public HA_DataID()
    {
        Val = string.Empty;
    }

    /// <summary>
    /// Reads json[key]; a missing key or a JSON null gives an unset ID.
    /// </summary>
    public HA_DataID(JsonData json, string key)
    {
        Val = string.Empty;
        if (json == null || !json.IsObject || !json.Keys.Contains(key) || json[key] == null)
            return;
        JsonData v = json[key];
        Val = v.IsString ? (string)v : v.ToJson();
    }

    public bool IsSet() { return !string.IsNullOrEmpty(Val); }
    public bool IsUnset() { return string.IsNullOrEmpty(Val); }

    /// <summary>
    /// The value written into requests and exports; "" for an unset ID.
    /// </summary>
    public string ToJsonValue() { return Val; }

    public bool EqualsToStrRepresentation(string s) { return Val == (s ?? string.Empty); }

    /// <summary>
    /// The 4-character ID a patient types for self-training and a therapist uses to find a client:
    /// the first four characters of the user ID, upper case.
    /// </summary>
    public string GetShortUserID()
    {
        return (Val.Length > 4 ? Val.Substring(0, 4) : Val).ToUpperInvariant();
    }

    public override string ToString() { return Val; }

    public bool Equals(HA_DataID other) { return !ReferenceEquals(other, null) && Val == other.Val; }
    public override bool Equals(object obj) { return Equals(obj as HA_DataID); }
    public override int GetHashCode() { return Val.GetHashCode(); }

    public static bool operator ==(HA_DataID a, HA_DataID b)
    {
        if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
        return a.Equals(b);
    }
    public static bool operator !=(HA_DataID a, HA_DataID b) { return !(a == b); }
}
