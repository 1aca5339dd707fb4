/*
 * Wraps Unity's PlayerPrefs with pass-through getters and setters, and adds two derived types on
 * top of the int and string stores. A bool is kept as an int, and a DateTime as an invariant
 * round-trip string. Each typed getter falls back to its default value when the key is missing.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's access to PlayerPrefs. Bools are kept as ints (0/1), dates as round-trip strings.
/// </summary>
public static class HaPlayerPrefs
{
    public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

    public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }

    public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(key, defaultValue); }
    public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }

    public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
    public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }

    /// <summary>
    /// The two bool getters differ only in what a missing key yields. A stored 0 reads false in
    /// both, and any other stored int, such as 2, reads true.
    /// </summary>
    public static bool GetBoolDefaultToFalse(string key) { return PlayerPrefs.GetInt(key, 0) != 0; }
    public static bool GetBoolDefaultToTrue(string key) { return PlayerPrefs.GetInt(key, 1) != 0; }
    public static void SetBool(string key, bool value) { SetInt(key, value ? 1 : 0); }

    public static DateTime GetDateTimeOrDefaultToMinValue(string key)
    {
        DateTime res;
        // Text that does not parse yields DateTime.MinValue. RoundtripKind restores the Kind that
        // the "o" format in SetDateTime writes, so a UTC value comes back as UTC.
        if (DateTime.TryParse(GetString(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out res))
            return res;
        return DateTime.MinValue;
    }
    public static void SetDateTime(string key, DateTime value) { SetString(key, value.ToString("o", CultureInfo.InvariantCulture)); }
}
