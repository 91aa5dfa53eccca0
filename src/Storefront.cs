/*
 * Routes achievements, stats, file storage and user identity through one Storefront, chosen in the
 * StorefrontManager constructor. StorefrontManager builds TWGOG and drops it if FailedToInitialise
 * reports failure. With no storefront, each call does nothing or returns null, 0 or an empty
 * string. The file, identity and check methods catch and log exceptions instead of passing them
 * on. Storefront gives do-nothing defaults for storage and identity, so TWGOG overrides only the
 * abstract members, forwarding them to GalaxyManager.Instance.StatsAndAchievements when it exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StorefrontManager
{
    Storefront currentStorefront;

    /// <summary>
    /// Stats pushed by CheckStatAchievements; side_objectives has a threshold in TWGOG but is
    /// absent here, so only CheckStat reaches it.
    /// </summary>
    static List<string> stats = new List<string> { "fully_grown", "animals_purchased", "guests", "trades" };
    /// <summary>
    /// Records every id passed to SetAchievement, even with no storefront.
    /// </summary>
    public HashSet<string> setAchievements = new HashSet<string>();

    public StorefrontManager()
    {
        // TWGOG's constructor adds a GalaxyManager component to the Backbone object, and its
        // FailedToInitialise returns false, so it is kept.
        currentStorefront = new TWGOG();
        if(currentStorefront.FailedToInitialise())
        {
            currentStorefront = null;
        }
    }

    public string GetStorefrontLanguage()
    {
        if(currentStorefront != null)
        {
            return currentStorefront.GetStorefrontLanguage();
        }
        return null;
    }

    public void ResetStatsAndAchievements()
    {
        if(currentStorefront != null)
        {
            Debug.Log("Reset all stats and achievements");
            currentStorefront.ResetStatsAndAchievements();
        }
    }

    public void SetAchievement(string aId)
    {
        setAchievements.Add(aId);
        if(currentStorefront != null)
        {
            Debug.Log("Set achievement " + aId);
            currentStorefront.SetAchievement(aId);
        }
    }

    public void SetStat(string aId, int v)
    {
        if(currentStorefront != null)
        {
            currentStorefront.SetStat(aId, v);
        }
    }

    public void ClearAchievement(string aId)
    {
        if(currentStorefront != null)
        {
            Debug.Log("Clear achievement " + aId);
            currentStorefront.ClearAchievement(aId);
        }
    }

    internal void CheckAllAchievements()
    {
        CheckLevelAchievements();
        CheckStatAchievements();
    }

    internal void CheckLevelAchievements()
    {
        try
        {
            // Progress N sets campaign_1 to campaign_N, capped at 10: progress 3 sets campaign_1,
            // campaign_2 and campaign_3.
            int campaignLevel = GlobalSave.instance.campaignProgress["campaign"];
            for (int lvl = 1; lvl <= 10; lvl++)
            {
                if (campaignLevel >= lvl)
                {
                    SetAchievement("campaign_" + lvl);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void CheckStatAchievements()
    {
        try
        {
            // The try wraps the whole loop, so a failure on one stat skips the rest.
            foreach (string s in stats)
            {
                int v = GlobalSave.instance.values[s];
                SetStat(s, v);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    internal void CheckStat(string s, int v)
    {
        try
        {
            // TWGOG indexes statNeeds with this id, so an id without a threshold throws and is
            // logged here.
            SetStat(s, v);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public virtual void WriteAllText(string name, string contents)
    {
        if(currentStorefront != null)
        {
            try
            {
                // new UTF8Encoding() writes no byte order mark, and ReadAllText decodes the same
                // way.
                UTF8Encoding encoding = new UTF8Encoding();
                WriteAllBytes(name, encoding.GetBytes(contents));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void WriteAllBytes(string name, byte[] bytes)
    {
        if(currentStorefront != null)
        {
            try
            {
                currentStorefront.WriteAllBytes(name, bytes);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void DeleteFile(string name)
    {
        if(currentStorefront != null)
        {
            try
            {
                currentStorefront.Delete(name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

    }

    public void ForgetFile(string name)
    {
        if(currentStorefront != null)
        {
            try
            {
                currentStorefront.Forget(name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
    
    internal void ReadAndWriteToCloud()
    {
        if(currentStorefront != null)
        {
            try
            {
                currentStorefront.ReadAndWriteToCloud();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public byte[] ReadAllBytes(string name, out long timestamp)
    {
        if(currentStorefront != null)
        {
            try
            {
                // On an exception, control falls through to timestamp 0 and null.
                return currentStorefront.ReadAllBytes(name, out timestamp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        timestamp = 0;
        return null;

    }

    public string ReadAllText(string name, out long timestamp)
    {
        if(currentStorefront != null)
        {
            try {
                UTF8Encoding encoding = new UTF8Encoding();
                // A null read falls through to timestamp 0, replacing any timestamp ReadAllBytes
                // set.
                byte[] b = ReadAllBytes(name, out timestamp);
                if(b != null)
                {
                    return encoding.GetString(b);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        timestamp = 0;
        return null;
    }

    internal UInt64 GetStorefrontUserId()
    {
        if(currentStorefront != null)
        {
            try {
                return currentStorefront.GetUserId();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }
        return 0;
    }

    internal string GetStorefrontUsername()
    {
        if(currentStorefront != null)
        {
            try {
                return currentStorefront.GetUserName();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return string.Empty;
            }
        }
        return string.Empty;
    }
}

public abstract class Storefront
{
    /// <summary>
    /// Checked once by StorefrontManager's constructor; true makes the manager discard the
    /// instance.
    /// </summary>
    public abstract bool FailedToInitialise();
    public abstract string GetStorefrontLanguage();
    public abstract void SetAchievement(string aId);
    public abstract void SetStat(string aId, int v);
    public abstract void ClearAchievement(string aId);
    public abstract void ResetStatsAndAchievements();
    /// <summary>
    /// Storage and identity members default to doing nothing or returning null, 0 or empty.
    /// </summary>
    public virtual void WriteAllBytes(string name, byte[] bytes) { }
    public virtual void Delete(string name) { }
    public virtual void Forget(string name) { }
    public virtual void ReadAndWriteToCloud() { }
    public virtual byte[] ReadAllBytes(string name, out long timestamp)
    {
        timestamp = 0;
        return null;
    }
    public virtual UInt64 GetUserId() { return 0; }
    public virtual string GetUserName() { return string.Empty; }
}

public class TWGOG : Storefront
{
    /// <summary>
    /// portuguese and brazilian both map to pt.
    /// </summary>
    static Dictionary<string, string> TwoLetterIsoCode = new Dictionary<string, string> {
        { "german", "de" }, { "english", "en" }, { "spanish", "es" }, { "french", "fr" }, { "polish", "pl" }, { "schinese", "zh" }, { "russian", "ru" }, { "portuguese", "pt" }, { "brazilian", "pt" }
    };

    /// <summary>
    /// Reaching a stat's threshold sets its paired achievement, e.g. guests at 1000 sets
    /// guests_1000; both maps need the same keys.
    /// </summary>
    static Dictionary<string, int> statNeeds = new Dictionary<string, int> { { "fully_grown", 50 }, { "animals_purchased", 1000 }, { "guests", 1000 }, { "trades", 5 }, { "side_objectives", 30 } };
    static Dictionary<string, string> achievementByStat = new Dictionary<string, string> { { "fully_grown", "grow_50" }, { "animals_purchased", "animals_purchased_1000" }, { "guests", "guests_1000" }, { "trades", "trades_5" }, { "side_objectives", "side_objectives_30" } };

    public TWGOG()
    {
        SingletonPrefab<Backbone>.instance.gameObject.AddComponent<GalaxyManager>();
    }

    public override bool FailedToInitialise()
    {
        return false;
    }

    public override string GetStorefrontLanguage()
    {
        // Null here makes StorefrontManager.GetStorefrontLanguage return null.
        return null;
    }

    public override void SetAchievement(string aId)
    {
        if(GalaxyManager.Instance.StatsAndAchievements != null)
        {
            GalaxyManager.Instance.StatsAndAchievements.SetAchievement(aId);
        }
    }

    public override void SetStat(string aId, int v)
    {
        if(GalaxyManager.Instance.StatsAndAchievements != null)
        {
            // The value is not forwarded; it only decides whether the achievement is set, through
            // this class's SetAchievement, so the manager's setAchievements is not updated.
            if (v >= statNeeds[aId])
            {
                SetAchievement(achievementByStat[aId]);
            }
        }
    }

    public override void ClearAchievement(string aId)
    {
        if(GalaxyManager.Instance.StatsAndAchievements != null)
        {
            GalaxyManager.Instance.StatsAndAchievements.ClearAchievement(aId);
        }
    }

    public override void ResetStatsAndAchievements()
    {
        if(GalaxyManager.Instance.StatsAndAchievements != null)
        {
            GalaxyManager.Instance.StatsAndAchievements.ResetStatsAndAchievements();
        }
    }
}
