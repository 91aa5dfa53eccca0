/*
 * Keeps localized strings per language code, merged in by AddStrings from StringFile objects, and
 * serves lookups from the table chosen by SetLanguage. Get falls back from the current language to
 * "en" and then to the id itself, so a missing entry shows its key rather than failing.
 * SetLanguage has to run before TryGet, Get or Exists, since currentStrings starts unset.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public static class SS
{
    private static Dictionary<string, string> currentStrings;
    private static AutoDictionary<string, Dictionary<string, string>> allStrings = new AutoDictionary<string, Dictionary<string, string>>();
    private static List<string> availableLanguages = new List<string>();
    /// <summary>
    /// Mirrors availableLanguages for duplicate checks, while the list keeps the order in which
    /// languages were first added.
    /// </summary>
    private static HashSet<string> availableLanguagesSet = new HashSet<string>();

    public static void AddStrings(StringFile stringFile, string twoLetterCode)
    {
        if (!availableLanguagesSet.Contains(twoLetterCode))
        {
            availableLanguagesSet.Add(twoLetterCode);
            availableLanguages.Add(twoLetterCode);
        }
        var strings = allStrings[twoLetterCode];
        foreach (string key in stringFile.Keys)
        {
            // A key already present for this language is overwritten, so the last file added wins.
            strings[key] = stringFile[key];
        }
    }

    public static void SetLanguage(string twoLetterCode, bool updateSearchTags)
    {
        currentStrings = allStrings[twoLetterCode];
        if (updateSearchTags)
        {
            Backbone.instance.store.UpdateSearchTags();
        }
    }

    public static bool TryGet(string id, out string result)
    {
        return currentStrings.TryGetValue(id, out result);
    }

    public static string Get(string id)
    {
        string result;
        if (currentStrings.TryGetValue(id, out result))
        {
            return result;
        }
        if (allStrings["en"].TryGetValue(id, out result))
        {
            return result;
        }
        return id;
    }

    public static string GetForLanguage(string id, string languageCode)
    {
        // Any KeyNotFoundException from either index is caught, so a missing language or id yields
        // the id.
        try
        {
            return allStrings[languageCode][id];
        }
        catch (KeyNotFoundException)
        {
            return id;
        }
    }

    public static string Get(string id, params object[] inserts)
    {
        try
        {
            // Any exception from Get or Insert is logged with the id, current language and
            // inserts, and the caller gets an empty string rather than the id.
            return Get(id).Insert(inserts);
        }
        catch (Exception)
        {
            Debug.LogException(new Exception("Format exception, {X} numbers are probably wrong in string: " + id + ", current language: " + GlobalSave.instance.language + ", inserts = " + inserts.PrintArray()));
            return string.Empty;
        }
    }

    internal static bool Exists(string v)
    {
        // Uses the same current-then-"en" fallback as Get, so it is true exactly when Get would
        // not fall back to the id.
        return currentStrings.ContainsKey(v) || allStrings["en"].ContainsKey(v);
    }

    internal static bool ExistsForLanguage(string id, string languageCode)
    {
        return allStrings[languageCode].ContainsKey(id);
    }

    public static List<DropdownData> GetAvailableLanguagesForDropdown()
    {
        var list = new List<DropdownData>();
        foreach (string languageCode in availableLanguages)
        {
            list.Add(new DropdownData(languageCode, GetForLanguage("languageName", languageCode), GetForLanguage("font", languageCode)));
        }
        return list;
    }

    public static List<string> GetAvailableLanguages()
    {
        // Returns the live list, so callers see later additions and Clear.
        return availableLanguages;
    }

    internal static void Clear()
    {
        allStrings.Clear();
        currentStrings.Clear();
        availableLanguages.Clear();
        availableLanguagesSet.Clear();
    }
}
