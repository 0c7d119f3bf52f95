/*
 * Keeps the player's settings and counters as strings in PlayerPrefs, each under the current user
 * name, a dot and the property's name, and can mirror them all to a tab-separated file. The
 * singleton reads the saved User name once, when it is first used. After that, switchUser changes
 * the prefix for this instance only, and setting User only stores the name. saveExternalData
 * writes the user line first and then every key, and tryReadExternalData reads that back, so the
 * user is switched before the values are stored under the new prefix.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's saved values, kept in PlayerPrefs. Each value is stored under the name of the user
/// that switchUser selected, so every user keeps a balance of their own.
/// </summary>
public class SlotsPreferences
{
    private static SlotsPreferences instance;
    /// <summary>
    /// The keys that saveExternalData exports; a property whose key is not listed here is not
    /// written to the external file.
    /// </summary>
    private static readonly string[] keys = { "PlayerPrefsFirstTime", "HasLogInGplus", "Sound", "Credits", "FreeCoinsIndex", "LastTime", "RechargePeriod", "SpinCount", "NextMiniGame", "NextMiniGamePosition", "MiniGameOrder" };
    public int[] miniGameTiers = { 5, 15, 30 };
    /// <summary>
    /// The prefix of every stored key; get and set use it, while the User property reads and writes
    /// the unprefixed "User" entry.
    /// </summary>
    private string user;

    public static SlotsPreferences Instance
    {
        get
        {
            if (instance == null)
                instance = new SlotsPreferences();
            return instance;
        }
    }

    private SlotsPreferences()
    {
        // Taken once; a later change to User does not move the prefix until switchUser is called.
        user = User;
    }

    public void switchUser(string name)
    {
        user = name;
    }

    public string User
    {
        get { return PlayerPrefs.GetString("User", ""); }
        set { PlayerPrefs.SetString("User", value); }
    }

    public bool PlayerPrefsFirstTime
    {
        get { return get("PlayerPrefsFirstTime", true); }
        set { set("PlayerPrefsFirstTime", value); }
    }

    public bool HasLogInGplus
    {
        get { return get("HasLogInGplus", false); }
        set { set("HasLogInGplus", value); }
    }

    public int Sound
    {
        get { return get("Sound", 1); }
        set { set("Sound", value); }
    }

    public float Credits
    {
        get { return get("Credits", 1000f); }
        set { set("Credits", value); }
    }

    public short FreeCoinsIndex
    {
        get { return get("FreeCoinsIndex", (short)0); }
        set { set("FreeCoinsIndex", value); }
    }

    public long LastTime
    {
        get { return get("LastTime", 0L); }
        set { set("LastTime", value); }
    }

    public long RechargePeriod
    {
        get { return get("RechargePeriod", 3600000L); }
        set { set("RechargePeriod", value); }
    }

    public int SpinCount
    {
        get { return get("SpinCount", 0); }
        set { set("SpinCount", value); }
    }

    public int NextMiniGame
    {
        get { return get("NextMiniGame", 0); }
        set { set("NextMiniGame", value); }
    }

    public int NextMiniGamePosition
    {
        get { return get("NextMiniGamePosition", 0); }
        set { set("NextMiniGamePosition", value); }
    }

    // Stored as the numbers joined by commas; null until set.
    public int[] MiniGameOrder
    {
        get
        {
            string order = get("MiniGameOrder", "");
            // The text "3,1,2" gives { 3, 1, 2 }, and a missing or empty entry gives null.
            return order == "" ? null : order.Split(',').Select(int.Parse).ToArray();
        }
        set { set("MiniGameOrder", string.Join(",", value)); }
    }

    // The external file sits beside the preferences and holds the user's name and every value,
    // "key<TAB>value" a line.
    private static string ExternalDataPath
    {
        get { return Path.Combine(Application.persistentDataPath, "slots_data.txt"); }
    }

    public void saveExternalData()
    {
        // A value never set is written as an empty field, because get with a string default
        // returns "" for it.
        File.WriteAllLines(ExternalDataPath, new[] { "User\t" + user }.Concat(keys.Select(k => k + "\t" + get(k, ""))));
    }

    public void tryReadExternalData()
    {
        if (!File.Exists(ExternalDataPath))
            return;
        // Empty values are skipped, so a key that was never set keeps its default after reading.
        // Because the User line comes first, the switch happens before any value is stored.
        foreach (string[] pair in File.ReadAllLines(ExternalDataPath).Select(l => l.Split('\t')))
        {
            if (pair[0] == "User")
            {
                User = pair[1];
                switchUser(pair[1]);
            }
            else if (pair[1] != "")
                set(pair[0], pair[1]);
        }
    }

    private T get<T>(string key, T defaultValue)
    {
        string value = PlayerPrefs.GetString(user + "." + key, "");
        // The text is converted to the default's type. For example, Credits set to 1250.5 is
        // stored as "1250.5" and read back as 1250.5f; a bool is stored as "True" or "False".
        return value == "" ? defaultValue : (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    private void set(string key, object value)
    {
        PlayerPrefs.SetString(user + "." + key, System.Convert.ToString(value, CultureInfo.InvariantCulture));
    }
}
