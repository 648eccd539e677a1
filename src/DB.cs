/*
 * Stores the player's saved values in PlayerPrefs as strings written with the invariant culture,
 * and parses them back into whatever type is asked for, so ints, longs and floats share one text
 * form. Keys registered by InitEncryptionField are kept as XOR-masked Base64 rather than plain
 * text. Every typed accessor goes through the private Get and Set, which do that masking. For
 * registered keys, SetInt also adds up, under the key plus "_Change", the net difference written
 * since ClearCoreResourceChange last deleted it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The player's saved data over PlayerPrefs. Every value is kept as an invariant string, so a key written in one
/// form reads in another (a long saved with SetFloat reads with GetLong). The core fields named by
/// InitEncryptionField are stored obfuscated, and each change to them since the last upload is kept in "name_Change".
/// </summary>
public static class DB
{
    const char DefaultSeparator = '|';
    static readonly byte[] s_key = Encoding.UTF8.GetBytes("Cooky.DB");
    /// <summary>
    /// Get and Set check this set on every access, so a key has to be registered before its first
    /// read or write for its stored form to match.
    /// </summary>
    static HashSet<string> s_encryptionFields = new HashSet<string>();

    public static void InitEncryptionField(params string[] names)
    {
        foreach (var name in names)
            s_encryptionFields.Add(name);
    }

    /// <summary>The changes of the core fields have been uploaded: forget them.</summary>
    public static void ClearCoreResourceChange()
    {
        // The _Change keys are not in the registered set, so they are stored plain; once deleted,
        // GetInt reads them as 0.
        foreach (var name in s_encryptionFields)
            DeleteKey(name + "_Change");
    }

    #region Raw strings
    static string Get(string key)
    {
        // An absent key gives null, which each typed getter turns into its default value.
        if (!PlayerPrefs.HasKey(key))
            return null;
        string s = PlayerPrefs.GetString(key);
        return s_encryptionFields.Contains(key) ? Encoding.UTF8.GetString(Xor(Convert.FromBase64String(s))) : s;
    }

    static void Set(string key, string value)
    {
        PlayerPrefs.SetString(key, s_encryptionFields.Contains(key) ? Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value))) : value);
    }

    static byte[] Xor(byte[] data)
    {
        for (int i = 0; i < data.Length; i++)
            data[i] ^= (byte)(s_key[i % s_key.Length] + i);
        return data;
    }

    static double GetNumber(string key, double defaultValue)
    {
        double d;
        string s = Get(key);
        // NumberStyles.Float accepts exponents, so values written with the "R" format, such as
        // 1E+20, parse.
        return s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : defaultValue;
    }
    #endregion

    public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
    public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
    public static void DeleteAll() { PlayerPrefs.DeleteAll(); }
    public static void Save() { PlayerPrefs.Save(); }

    public static int GetInt(string key, int defaultValue = 0)
    {
        long l;
        string s = Get(key);
        if (s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            return (int)l;
        // Falls back to parsing as a double and truncating, so a value saved by SetFloat as 3.7
        // reads as 3.
        return (int)GetNumber(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        if (s_encryptionFields.Contains(key))
            Set(key + "_Change", (GetInt(key + "_Change") + value - GetInt(key)).ToString(CultureInfo.InvariantCulture));
        Set(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static long GetLong(string key, long defaultValue = 0)
    {
        long l;
        string s = Get(key);
        if (s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            return l;
        return (long)GetNumber(key, defaultValue);
    }

    public static void SetLong(string key, long value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }

    public static float GetFloat(string key, float defaultValue = 0f) { return (float)GetNumber(key, defaultValue); }

    /// <summary>Kept with double precision.</summary>
    public static void SetFloat(string key, double value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }

    public static string GetString(string key, string defaultValue = "") { return Get(key) ?? defaultValue; }
    public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

    #region Arrays
    /// <summary>The saved array, or an empty one.</summary>
    public static int[] GetIntArray(string key)
    {
        return CapsConfig.ParseStringToIntArray(GetString(key));
    }

    /// <summary>The saved array made exactly count long, the missing values being defaultValue.</summary>
    public static int[] GetIntArray(string key, int defaultValue, int count)
    {
        int[] saved = GetIntArray(key);
        int[] array = new int[count];
        for (int i = 0; i < count; i++)
            array[i] = i < saved.Length ? saved[i] : defaultValue;
        return array;
    }

    public static void SetIntArray(string key, int[] array)
    {
        SetString(key, string.Join(",", array.Select(p => p.ToString(CultureInfo.InvariantCulture))));
    }

    public static string[] GetStringArray(string key) { return GetStringArray(key, DefaultSeparator); }

    public static string[] GetStringArray(string key, char separator)
    {
        string s = GetString(key);
        // An empty string yields an empty array rather than one empty element. An element
        // containing the separator reads back as several elements.
        return s.Length == 0 ? new string[0] : s.Split(separator);
    }

    public static void SetStringArray(string key, string[] array) { SetStringArray(key, DefaultSeparator, array); }

    public static void SetStringArray(string key, char separator, string[] array)
    {
        SetString(key, string.Join(separator.ToString(), array));
    }
    #endregion
}
