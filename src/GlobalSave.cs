/*
 * Keeps game-wide settings and progress in one lazily created object, stored as indented JSON in a
 * local file and mirrored to cloud storage through the storefront once the main menu has been
 * reached. Loading tries the main file, then the "_new" file, then the "_old" file, and falls back
 * to a fresh object. Every load path ends in Init, which builds the default key table and the
 * binding index and then saves. Most mutating methods call Save, which writes at most once every
 * five seconds and otherwise sets a pending flag that Update or ForceSave flushes later. Key
 * lookups check user overrides before the defaults, and some defaults depend on the chosen
 * language.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Its public fields form the persisted JSON. Private fields such as the default key table, the
/// binding index, the throttle state and modLanguage are not written, because Json.NET by default
/// serializes only public members.
/// </summary>
public class GlobalSave
{
    static GlobalSave _instance;
    /// <summary>
    /// The first access runs Load, which ends in Init and so also writes the file to disk. Every
    /// later access returns that same object until the process ends.
    /// </summary>
    public static GlobalSave instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GlobalSave.Load();
            }
            return GlobalSave._instance;
        }
    }

    /// <summary>
    /// With nulls and default values ignored, fields holding 0, false or null are left out of the
    /// file and come back as the same defaults on load. An empty key-binding list is not null, so
    /// it is still written.
    /// </summary>
    public static JsonSerializerSettings SETTINGS = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore,
    };

    /// <summary>
    /// Joins the save folder from Model.GetSavePath(false) with the file name; for example, passing
    /// New gives "&lt;save folder&gt;/global_new.data".
    /// </summary>
    public static string GetPath(string insert)
    {
        string saveName = GlobalSave.GetName(insert);
        
        return Model.GetSavePath(false) + "/" + saveName;
    }

    /// <summary>
    /// A null suffix gives "global.data"; the suffix "_old" gives "global_old.data". The same name
    /// is used for the cloud copy.
    /// </summary>
    public static string GetName(string insert)
    {
        if (insert == null)
        {
            return "global.data";
        }

        return "global" + insert + ".data";
    }

    /// <summary>
    /// Each attempt throws on a missing file, a JSON error or a null result, and that failure drops
    /// to the next candidate. The order is main, "_new", "_old", then a brand-new object. Every
    /// exception is only logged, so a corrupt file never stops startup.
    /// </summary>
    private static GlobalSave Load()
    {
        GlobalSave globalData;
        try
        {
            string path = GlobalSave.GetPath(null);

            // DeserializeObject returns null for text such as "null", so the null check below
            // turns that case into a failure as well.
            globalData = JsonConvert.DeserializeObject<GlobalSave>(File.ReadAllText(path));

            if(globalData == null)
            {
                throw new Exception(path + " was corrupt!");
            }

            // The file's write time is kept so UpgradeWithCloudSave can tell whether the cloud
            // copy is newer by more than 60.
            globalData.localTimeStampWhenLoaded = File.GetLastWriteTimeUtc(path).ToUnixTimestampSecs();

            Debug.Log("Loaded " + path);
        }
        catch (Exception e1)
        {
            Debug.Log(e1);
            try
            {
                // Save writes the "_new" file before moving it over the main file, so this copy
                // holds the latest data if the process stopped between those two steps.
                string path = GlobalSave.GetPath(GlobalSave.New);

                globalData = JsonConvert.DeserializeObject<GlobalSave>(File.ReadAllText(path));

                if(globalData == null)
                {
                    throw new Exception(path + " was corrupt!");
                }

                globalData.localTimeStampWhenLoaded = File.GetLastWriteTimeUtc(path).ToUnixTimestampSecs();

                Debug.Log("Loaded " + path);
            }
            catch (Exception e2)
            {
                Debug.Log(e2);
                try
                {
                    // Save moves the previous main file to "_old", so this is the last copy that
                    // was fully replaced.
                    string path = GlobalSave.GetPath(GlobalSave.Old);

                    globalData= JsonConvert.DeserializeObject<GlobalSave>(File.ReadAllText(path));

                    if(globalData == null)
                    {
                        throw new Exception(path + " was corrupt!");
                    }

                    globalData.localTimeStampWhenLoaded = File.GetLastWriteTimeUtc(path).ToUnixTimestampSecs();

                    Debug.Log("Loaded " + path);
                }
                catch (Exception e3)
                {
                    Debug.Log(e3);
                    // A fresh object keeps localTimeStampWhenLoaded at 0, so a later cloud merge
                    // will almost always take the cloud's last-played fields.
                    globalData = new GlobalSave();
                    Debug.Log("Created new global.data file.");
                }
            }
        }

        // Init runs on every path, including the fresh object, so the collections and key tables
        // exist before any other method uses them.
        globalData.Init();

        return globalData;
    }

    /// <summary>
    /// Merges the cloud copy into this object without saving; the caller decides when to persist.
    /// If the cloud text is missing or fails to parse, nothing changes.
    /// </summary>
    public void UpgradeWithCloudSave()
    {
        long timeStamp;
        GlobalSave cloudSave = GetCloudSave(out timeStamp);
            
        if(cloudSave == null)
        {
            return;
        }

        if(this.campaignProgress == null)
        {
            this.campaignProgress = new AutoPrimitiveDictionary<string, int>();
        }

        // For each key the higher number wins. For example, local {"a":3} with cloud {"a":5,"b":1}
        // becomes {"a":5,"b":1}, and local {"a":7} stays 7 against cloud 5.
        foreach(KeyValuePair<string, int> pair in cloudSave.campaignProgress ?? new AutoPrimitiveDictionary<string, int>())
        {
            int val;
            if(this.campaignProgress.TryGetValue(pair.Key, out val))
            {
                if(pair.Value > val)
                {
                    this.campaignProgress[pair.Key] = pair.Value;
                }
            }else
            {
                this.campaignProgress[pair.Key] = pair.Value;
            }
        }

        if(this.values == null)
        {
            this.values = new AutoPrimitiveDictionary<string, int>();
        }

        // Stat counters are merged in the same way, taking the higher count per key instead of
        // summing the two.
        foreach(KeyValuePair<string, int> pair in cloudSave.values ?? new AutoPrimitiveDictionary<string, int>())
        {
            int val;
            if(this.values.TryGetValue(pair.Key, out val))
            {
                if(pair.Value > val)
                {
                    this.values[pair.Key] = pair.Value;
                }
            }else
            {
                this.values[pair.Key] = pair.Value;
            }
        }

        if(this.levelStats == null)
        {
            this.levelStats = new Dictionary<string, LevelStats>();
        }

        // An existing local entry folds in the cloud's difficulty and days through
        // HighestDifficulty. A missing or null local entry is replaced by the cloud's object
        // itself.
        foreach(KeyValuePair<string, LevelStats> pair in cloudSave.levelStats ?? new Dictionary<string, LevelStats>())
        {
            LevelStats val;
            if(this.levelStats.TryGetValue(pair.Key, out val))
            {
                if(val != null)
                {
                    val.HighestDifficulty(pair.Value.highestDifficulty, pair.Value.days);

                    continue;
                }
            }

            //DEFAULT
            this.levelStats[pair.Key] = pair.Value;
        }

        // Only update "last played stuff" if cloud save is a moderate amount of time in the past.
        // This prevents race conditions when writing both local and cloud saves when a user clicks new game.
        // They aren't guaranteed to write in the same order, so it mixes parts of each save game, but no game-breaking bugs.
        if(timeStamp - this.localTimeStampWhenLoaded > 60)
        {
            // Example: a cloud timestamp of 1000100 against a load timestamp of 1000000 gives 100,
            // which is over 60, so these five fields are copied. A gap of 30 keeps all five local
            // values.
            this.currentCampaignDifficulty = cloudSave.currentCampaignDifficulty;
            this.sandboxCustomDifficulty = cloudSave.sandboxCustomDifficulty;
            this.sandboxLastPreset = cloudSave.sandboxLastPreset;
            this.sandboxCustomSetup = cloudSave.sandboxCustomSetup;
            this.justCompleted = cloudSave.justCompleted;
        }
    }

    /// <summary>
    /// Reads the cloud text and its timestamp through the storefront. It returns null if there is
    /// no text or if deserializing throws, and cloudTimeStamp is whatever the storefront set.
    /// </summary>
    private static GlobalSave GetCloudSave(out long cloudTimeStamp)
    {
        string text = Backbone.instance.storefront.ReadAllText(Model.GetCloudSavePath(GlobalSave.GetName(null)), out cloudTimeStamp);
        if (text != null)
        {
            try
            {
                return JsonConvert.DeserializeObject<GlobalSave>(text);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return null;
            }

        }
        return null;

    }


    /// <summary>
    /// Prepares an object that has just been deserialized or created, then saves it. Because
    /// lastSaveTime starts at 0, this first Save is never deferred.
    /// </summary>
    public void Init()
    {
        // This must run before SetupFrenchDefaults, which writes into defaultKeyById and would
        // fail on a null table.
        this.GenerateDefaultKeyCombinations();

        // A null binding list marks data that never held bindings, so the volumes get their
        // starting levels only then. Loaded files keep their stored volumes.
        if (this.keyBindings == null)
        {
            this.keyBindings = new List<GlobalSave.SavedKeyBinding>();
            this.mainVolume = 1f;
            this.musicVolume = 0.5f;
            this.interfaceVolume = 0.5f;
            this.voiceVolume = 0.5f;
            this.atmosphereVolume = 0.5f;
        }

        // The index is rebuilt from the list on every Init. If two saved bindings share an id, the
        // later one takes the slot.
        this.keyBindingsById = new Dictionary<string, GlobalSave.SavedKeyBinding>();
        foreach (GlobalSave.SavedKeyBinding kb in this.keyBindings)
        {
            this.keyBindingsById[kb.id] = kb;
        }
        if (this.campaignProgress == null)
        {
            this.campaignProgress = new AutoPrimitiveDictionary<string, int>();
        }
        if (this.levelStats == null)
        {
            this.levelStats = new Dictionary<string, LevelStats>();
        }
        if (this.values == null)
        {
            this.values = new AutoPrimitiveDictionary<string, int>();
        }

        this.Save();
    }

    /// <summary>
    /// Picks the language in this order: keep a stored language that is still available, otherwise
    /// use the storefront's language, the OS language, "en", or the first available language. A
    /// stored language that is not yet available is remembered in modLanguage so it can be restored
    /// later.
    /// </summary>
    public void DetectLanguage()
    {

        List<string> languages = SS.GetAvailableLanguages();

        // If you're using a mod that changes the language, don't reset it.
        if(this.language != null && languages.Contains(this.language))
        {
            // Nothing is saved on this path, because the stored language is unchanged; only the
            // keyboard defaults are refreshed for it.
            this.SetupFrenchDefaults();

            return;
        }

        if (this.language != null)
        {
            Debug.LogWarning("Mod language: " + this.language + ", was set. Switch to default language for now.");

            // modLanguage is not serialized, so this memory lasts only for the current run, until
            // SwitchToModLanguageIfApplicable uses it.
            this.modLanguage = this.language;
        }

        //Default to english...
        try
        {
            string localLanguage = Backbone.instance.storefront.GetStorefrontLanguage();
            if (localLanguage == null)
            {
                // The storefront is asked first; the OS culture is used only when the storefront
                // returns null.
                localLanguage = this.DetectLanguageFromOS();
            }

            Debug.Log("localLanguage = " + localLanguage);

            if (languages.Contains(localLanguage))
            {
                this.language = localLanguage;
            }
            else if(languages.Contains("en"))
            {
                this.language = "en";
            }else
            {
                this.language = languages[0];
            }
        }
        catch (Exception e)
        {
            // Any exception while detecting, such as a storefront failure, ends in the same
            // English-or-first-language choice as an unknown language.
            if(languages.Contains("en"))
            {
                this.language = "en";
            }else
            {
                this.language = languages[0];
            }

            Debug.LogException(new Exception(e.Message + ". Defaulting to " + this.language));
        }

        this.Save();

        // Runs after Save so the keyboard defaults match the final language choice.
        this.SetupFrenchDefaults();
    }

    public void AfterEverythingLoadedBeforeMainMenu()
    {
        this.SwitchToModLanguageIfApplicable();
    }

    /// <summary>
    /// Once everything has loaded, a language remembered in modLanguage can be available; it is
    /// then applied through SS and the language-dependent key defaults are refreshed. The change is
    /// not saved here.
    /// </summary>
    void SwitchToModLanguageIfApplicable()
    {
        if(this.modLanguage != null && SS.GetAvailableLanguages().Contains(this.modLanguage))
        {
            Debug.LogWarning("Switch back to mod language: " + this.modLanguage);

            SS.SetLanguage(this.modLanguage, true);

            this.language = this.modLanguage;

            GlobalSave.instance.SetupFrenchDefaults();
        }
    }

    /// <summary>
    /// Returns a code such as "fr" or "en", which is compared against the available language list.
    /// </summary>
    string DetectLanguageFromOS()
    {
        return CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
    }

    /// <summary>
    /// Time.time of the last successful write. A value of 0 means no write yet or a forced save,
    /// and either one lets the next Save run at once.
    /// </summary>
    float lastSaveTime;
    /// <summary>
    /// Set when a Save was deferred by the five-second limit. It is cleared only by a successful
    /// write or by WipeGlobalSaveFromCloud.
    /// </summary>
    bool doSaveIn5;
    /// <summary>
    /// Writes at most once every five seconds. For example, with the last save at 10.0, a call at
    /// 13.0 only sets doSaveIn5, and a call at 15.1 writes. The main file is never overwritten in
    /// place: the new data goes to "_new", the current file moves to "_old", and "_new" then takes
    /// the main name.
    /// </summary>
    void Save()
    {
        if(this.lastSaveTime == 0 || this.lastSaveTime < Time.time - 5)
        {
            try
            {
                string newGlobalDataPath = GlobalSave.GetPath(GlobalSave.New);
                string globalDataPath = GlobalSave.GetPath(null);
                string oldGlobalDataPath = GlobalSave.GetPath(GlobalSave.Old);

                // The same JSON string goes both to disk and to the cloud, so both copies match
                // this moment's state.
                string json = JsonConvert.SerializeObject(this, Formatting.Indented, SETTINGS);
                // The write goes to the side file first, so a failed write leaves the main file
                // untouched.
                File.WriteAllText(newGlobalDataPath, json);
                this.SetNotReadOnly(newGlobalDataPath, false);
                this.SetNotReadOnly(oldGlobalDataPath, true);

                // File.Move throws when the target already exists, so the old backup has to be
                // deleted before the current file can take its name. The read-only flag is cleared
                // first because a read-only file cannot be deleted or replaced.
                File.Delete(oldGlobalDataPath);
                this.SetNotReadOnly(globalDataPath, true);

                try
                {
                    // On the very first save there is no main file to move, and that exception is
                    // ignored so the new file still takes its place.
                    File.Move(globalDataPath, oldGlobalDataPath);
                }catch(Exception)
                {
                }

                File.Move(newGlobalDataPath, globalDataPath);

                // The cloud copy is uploaded only once the main menu has been reached; earlier
                // saves stay local only.
                if (Backbone.instance.storefront != null && Backbone.instance.reachedMainMenu)
                {
                    Backbone.instance.storefront.WriteAllText(Model.GetCloudSavePath(GlobalSave.GetName(null)), json);
                }

                Debug.Log("Saved file to {0}".Insert(globalDataPath));

                this.lastSaveTime = Time.time;

                this.doSaveIn5 = false;
            }catch(Exception e)
            {   
                // A failure here leaves doSaveIn5 and lastSaveTime unchanged, so a pending
                // deferred save stays pending.
                this.loadFailed = true;
                
                Debug.LogException(new Exception("Unable to save game global save file.", e));
            }

        }else
        {
            this.doSaveIn5 = true;
        }
    }

    /// <summary>
    /// Clears the read-only attribute on an existing file and only logs any failure. beforeSaving
    /// affects only the wording of the log message.
    /// </summary>
    void SetNotReadOnly(string path, bool beforeSaving)
    {
        try
        {
            if(File.Exists(path))
            { 
                FileInfo fi = new FileInfo(path);
                fi.IsReadOnly = false;
            }
        }catch(Exception e)
        {   
            if(beforeSaving)
            {
                Debug.LogException(new Exception("Before saving, unable to set read only flag to false on existing file: " + path, e));
            }else
            {
                Debug.LogException(new Exception("After saving, unable to set read only flag to false on file: " + path, e));
            }
        }
    }

    /// <summary>
    /// Zeroes the throttle and then goes through Update, so a write happens only if a deferred save
    /// is pending; without one, nothing is written.
    /// </summary>
    public void ForceSave()
    {
        this.lastSaveTime = 0;

        this.Update();
    }

    /// <summary>
    /// Flushes a deferred save once the five-second window has passed. If it is still inside the
    /// window, Save just sets doSaveIn5 again.
    /// </summary>
    public void Update()
    {
        if(this.doSaveIn5)
        {
            this.Save();
        }   
    }

    /// <summary>
    /// Checks whether the stored version is at or before v1.v2.v3. A null stored version means a
    /// first run and gives false, and so does a version that cannot be parsed.
    /// </summary>
    internal bool IsLastVersionOlderOrEqualTo(int v1, int v2, int v3)
    {
        if(this.lastVersionRun == null)
        {
            Debug.Log("First time game has been run");

            return false;//We don't know what the version was because it was null, so we can't say it was properly older.
        }

        try
        {
            // Every character except digits and dots is stripped, so "v1.2.3b" becomes "1.2.3". A
            // version with fewer than three parts throws when indexed and goes to the catch.
            string[] values = Regex.Replace(this.lastVersionRun, @"[^0-9.]", string.Empty).Split('.');

            int saveV1 = int.Parse(values[0]), saveV2 = int.Parse(values[1]), saveV3 = int.Parse(values[2]);

            // This is a lexicographic comparison: 1.2.3 against 1.2.4 gives true, 1.3.0 against
            // 1.2.9 gives false, and equal versions give true.
            return (saveV1 < v1) || (saveV1 == v1 && (saveV2 < v2 || (saveV2 == v2 && saveV3 <= v3)));
        }catch(Exception)
        {
            Debug.LogException(new Exception("Could not parse old version number " + lastVersionRun));

            return false;
        }
    }

    /// <summary>
    /// Uses the same parsing and comparison as the instance method, but a null version counts as
    /// older here and returns true; an unparseable one returns false.
    /// </summary>
    public static bool IsVersionOlderOrEqualTo(string version, int v1, int v2, int v3)
    {
        if(version == null)
        {
            return true;
        }

        try
        {
            string[] values = Regex.Replace(version, @"[^0-9.]", string.Empty).Split('.');

            int saveV1 = int.Parse(values[0]), saveV2 = int.Parse(values[1]), saveV3 = int.Parse(values[2]);

            return (saveV1 < v1) || (saveV1 == v1 && (saveV2 < v2 || (saveV2 == v2 && saveV3 <= v3)));
        }catch(Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Progress only ever rises. A new highest level records "campaign-number" in justCompleted and
    /// runs the storefront's achievement check, and every call asks for a save.
    /// </summary>
    internal void UpdateCampaignProgress(string campaign, int campaignNumber)
    {
        int oldP = this.campaignProgress[campaign];

        if (campaignNumber > oldP)
        {
            this.campaignProgress[campaign] = Mathf.Max(this.campaignProgress[campaign], campaignNumber);

            this.justCompleted = campaign + "-" + campaignNumber;

            Backbone.instance.storefront.CheckLevelAchievements();
        }

        this.Save();
    }

    /// <summary>
    /// Updates an existing entry through HighestDifficulty. A missing or null entry gets a new
    /// record with the given difficulty and days, and the result is stored back under mapName.
    /// </summary>
    internal void SaveLevelStats(string mapName, string difficulty, int days)
    {
        LevelStats stats;
        if(this.levelStats.TryGetValue(mapName, out stats))
        {
            if(stats != null)
            {
                stats.HighestDifficulty(difficulty, days);
            }else //Default as good as any other option;
            {
                stats = new LevelStats { highestDifficulty = difficulty, days = days };
            }
        }else
        {
            stats = new LevelStats { highestDifficulty = difficulty, days = days };
        }

        this.levelStats[mapName] = stats;

        this.Save();
    }

    /// <summary>
    /// Counts increments since the last save triggered from AddValue.
    /// </summary>
    int statCount;
    /// <summary>
    /// Adds one to the stat and reports the new total to the storefront. A save is requested every
    /// 20 increments or when alwaysSave is true. The counter resets even if Save was only deferred,
    /// because the deferred flag will still flush the data.
    /// </summary>
    public void AddValue(string s, bool alwaysSave = false)
    {
        try
        {
            this.values[s] += 1;

            statCount++;

            Backbone.instance.storefront.CheckStat(s, this.values[s]);

            if (statCount >= 20 || alwaysSave)
            {
                this.Save();
                this.statCount = 0;
            }
        }
        catch (Exception)
        {
            Debug.LogException(new Exception("Error trying to increment stat " + s));
        }
    }

    /// <summary>
    /// Takes names of the form "campaign-level". With campaignProgress["c"] = 2, the name "c-3"
    /// gives 2+1 &gt;= 3, which is true, and "c-4" gives false, so one level beyond the highest
    /// completed one counts as reached.
    /// </summary>
    internal bool ReachedCampaignLevel(string m)
    {
        try
        {
            string[] bits = m.Split('-');
            return this.campaignProgress[bits[0]] + 1 >= int.Parse(bits[1]);
        }catch(Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// True when the campaign's stored progress is at least the level number, so with progress 2,
    /// "c-2" counts as complete and "c-3" does not. Any parse error gives false.
    /// </summary>
    internal bool IsComplete(string mapName)
    {
        try
        {
            string[] bits = mapName.Split('-');
            return this.campaignProgress[bits[0]] >= int.Parse(bits[1]);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Only the first two hyphen-separated parts are compared, so "c-3-x" matches a justCompleted
    /// value of "c-3".
    /// </summary>
    internal bool IsJustCompleted(string mapName)
    {
        try
        {
            string[] bits = mapName.Split('-');
            return this.justCompleted == bits[0] + "-" + bits[1];
        }catch(Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A level is just unlocked when the one before it was just completed; for example, "c-4"
    /// matches a justCompleted value of "c-3".
    /// </summary>
    internal bool IsJustUnlocked(string mapName)
    {
        try
        {
            string[] bits = mapName.Split('-');
            return this.justCompleted == bits[0] + "-" + (int.Parse(bits[1]) - 1);
        }catch(Exception)
        {
            return false;
        }
    }

    internal void ResetJustCompleted()
    {
        this.justCompleted = null;

        this.Save();
    }

    /// <summary>
    /// Reads a public field by name through reflection, so the id must match a field name exactly.
    /// The cast unboxes, so T must be the field's exact type when the field is a value type.
    /// </summary>
    public T GetGenericSetting<T>(string id, T defaultValue = default(T))
    {
        T val = (T)this.GetType().GetField(id).GetValue(this);//It's not efficient to use reflection, but settings change so rarely that it won't matter at allll.

        // A stored default such as 0, false or null is treated as unset, so an int field holding 0
        // returns defaultValue.
        if(object.Equals(val, default(T)))
        {
            return defaultValue;
        }

        return val;
    }

    /// <summary>
    /// Writes a public field by name and saves. The value's type must be assignable to the field or
    /// SetValue throws.
    /// </summary>
    public void SetGenericSetting<T>(string id, T value)
    {
        this.GetType().GetField(id).SetValue(this, value);

        this.Save();//We call save immediately so that bugs can't show up where the setting needs refreshing before you leave the menu, but
        //because this only happens when you change a setting, there won't be any performance loss.
    }

    /// <summary>
    /// Any value other than "cursorModeUnconfined", including null, gives a confined cursor.
    /// </summary>
    public CursorLockMode GetCursorMode()
    {
        if(this.cursorMode == "cursorModeUnconfined")
        {
            return CursorLockMode.None;
        }

        return CursorLockMode.Confined;
    }

    /// <summary>
    /// Only the exact string "limited" turns this on; null or any other value gives false.
    /// </summary>
    internal bool GetLimitModelThread()
    {
        return this.simulationSpeed == "limited";
    }

    /// <summary>
    /// Rebuilds the built-in bindings from scratch. The inner key false is the primary binding and
    /// true is the secondary one. ToggleInfoPanel is the only entry here with a secondary default,
    /// so every other secondary lookup falls through to null.
    /// </summary>
    void GenerateDefaultKeyCombinations()
    {
        this.defaultKeyById = new Dictionary<Control.Key, Dictionary<bool, KeyCombination>>  
        {  
            {   
                Control.Key.UP, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.W) }
                } 
            }, 
            {   
                Control.Key.DOWN, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.S) }
                } 
            }, 
            {   
                Control.Key.LEFT, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.A) }
                } 
            }, 
            {   
                Control.Key.RIGHT, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.D) }
                } 
            },
            {   
                Control.Key.PanNorth, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.PageUp) }
                } 
            },
            {   
                Control.Key.PanSouth, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.PageDown) }
                } 
            },
            {   
                Control.Key.NextSelection, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.PageUp) }
                } 
            },
            {   
                Control.Key.PrevSelection, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.PageDown) }
                } 
            },
            {   
                Control.Key.ZOOM_IN, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.E) }
                } 
            },
            {   
                Control.Key.ZOOM_OUT, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Q) }
                } 
            },
            {   
                Control.Key.SaveCamera1, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad1, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera2, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad2, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera3, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad3, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera4, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad4, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera5, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad5, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera6, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad6, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera7, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad7, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera8, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad8, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera9, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad9, "control") }
                } 
            },
            {   
                Control.Key.SaveCamera0, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad0, "control") }
                } 
            },
            {   
                Control.Key.LoadCamera1, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad1) }
                } 
            },
            {   
                Control.Key.LoadCamera2, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad2) }
                } 
            },
            {   
                Control.Key.LoadCamera3, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad3) }
                } 
            },
            {   
                Control.Key.LoadCamera4, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad4) }
                } 
            },
            {   
                Control.Key.LoadCamera5, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad5) }
                } 
            },
            {   
                Control.Key.LoadCamera6, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad6) }
                } 
            },
            {   
                Control.Key.LoadCamera7, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad7) }
                } 
            },
            {   
                Control.Key.LoadCamera8, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad8) }
                } 
            },
            {   
                Control.Key.LoadCamera9, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad9) }
                } 
            },
            {   
                Control.Key.LoadCamera0, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Keypad0) }
                } 
            },
            {   
                Control.Key.PAUSE, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Space) }
                } 
            },
            {   
                Control.Key.PRINT_SCREEN, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F12) }
                } 
            },
            {   
                Control.Key.IncreaseSimSpeed, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Equals) }
                } 
            },
            {   
                Control.Key.DecreaseSimSpeed, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Minus) }
                } 
            },
            {   
                Control.Key.PrevInventory, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.LeftBracket) }
                } 
            },
            {   
                Control.Key.NextInventory, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.RightBracket) }
                } 
            },
            {   
                Control.Key.ToggleInfoPanel, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.H) },
                    { true, new KeyCombination(KeyCode.Home) }
                } 
            },
            {   
                Control.Key.ToggleInterface, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F11) }
                } 
            },
            {   
                Control.Key.OpenMenu1, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F1) }
                } 
            },
            {   
                Control.Key.OpenMenu2, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F2) }
                } 
            },
            {   
                Control.Key.OpenMenu3, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F3) }
                } 
            },
            {   
                Control.Key.OpenMenu4, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F4) }
                } 
            },
            {   
                Control.Key.OpenMenu5, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F5) }
                } 
            },
            {   
                Control.Key.OpenMenu6, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F6) }
                } 
            },
            {   
                Control.Key.OpenMenu7, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F7) }
                } 
            },
            {   
                Control.Key.OpenMenu8, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F8) }
                } 
            },
            {   
                Control.Key.ControlModifier, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.LeftControl) }
                } 
            },
            {   
                Control.Key.GetComponentAt, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.LeftShift) }
                } 
            },
            {   
                Control.Key.ReloadSelectedCreatureRenderer, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.X) }
                } 
            },
            {   
                Control.Key.DebugAction1, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Backspace, "shift") }
                } 
            },
            {   
                Control.Key.DebugAction2, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.PageDown, "shift") }
                } 
            },
            {   
                Control.Key.DebugAction3, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.End, "shift") }
                } 
            },
            {   
                Control.Key.MOVE, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.M) }
                } 
            },
            {   
                Control.Key.Rotate, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.R) }
                } 
            },
            {   
                Control.Key.RenderSelected, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.F) }
                } 
            },
            {   
                Control.Key.Target, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.T) }
                } 
            },
            {   
                Control.Key.Pick, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.P) }
                } 
            },
            {   
                Control.Key.StartEndLoop, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.L) }
                } 
            },
            {   
                Control.Key.TogglePlant, 
                new Dictionary<bool, KeyCombination>
                { 
                    { false, new KeyCombination(KeyCode.Return) }
                }
            },
        };
    }

    /// <summary>
    /// Overwrites the defaults for UP, LEFT and ZOOM_OUT to Z, Q and A when the language is "fr".
    /// For any other language it writes back the same W, A and Q that
    /// GenerateDefaultKeyCombinations sets, so switching language at runtime goes both ways.
    /// </summary>
    public void SetupFrenchDefaults()
    {
        if(this.language == "fr")
        {
            this.defaultKeyById[Control.Key.UP] = new Dictionary<bool, KeyCombination>
            { 
                { false, new KeyCombination(KeyCode.Z) }
            };
            this.defaultKeyById[Control.Key.LEFT] = new Dictionary<bool, KeyCombination>
            { 
                { false, new KeyCombination(KeyCode.Q) }
            };
            this.defaultKeyById[Control.Key.ZOOM_OUT] = new Dictionary<bool, KeyCombination>
            { 
                { false, new KeyCombination(KeyCode.A) }
            };
        }else
        {
            this.defaultKeyById[Control.Key.UP] = new Dictionary<bool, KeyCombination>
            { 
                { false, new KeyCombination(KeyCode.W) }
            };
            this.defaultKeyById[Control.Key.LEFT] = new Dictionary<bool, KeyCombination>
            { 
                { false, new KeyCombination(KeyCode.A) }
            };
            this.defaultKeyById[Control.Key.ZOOM_OUT] = new Dictionary<bool, KeyCombination>
            { 
                { false, new KeyCombination(KeyCode.Q) }
            };
        }

        // The control system reloads so the new defaults take effect for keys that have no user
        // override.
        if(Backbone.instance.control != null)
        {
            Backbone.instance.control.LoadControlSettings();
        }
    }

    /// <summary>
    /// A stored override wins even when its key is null, which makes the action unbound rather than
    /// falling back to the default. Without an override, a key or slot missing from the default
    /// table returns null.
    /// </summary>
    public KeyCombination GetKeyCombination(Control.Key k, bool secondary)
    {
        GlobalSave.SavedKeyBinding skb;
        this.keyBindingsById.TryGetValue(GlobalSave.GetIdFromControlKey(k, secondary), out skb);
        if (skb != null)
        {
            return skb.GetKeyCombination();
        }

        try
        {
            return this.defaultKeyById[k][secondary];
        } catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Updates the existing override in place, or creates one and adds it to both the list and the
    /// index so they stay in step. Passing null stores an explicit unbinding.
    /// </summary>
    public void SaveKeyCombination(Control.Key key, KeyCombination keyCombination, bool secondary)
    {
        GlobalSave.SavedKeyBinding skb;
        this.keyBindingsById.TryGetValue(GlobalSave.GetIdFromControlKey(key, secondary), out skb);
        if (skb != null)
        {
            skb.UpdateKeyCombination(keyCombination);
        } else
        {
            skb = new GlobalSave.SavedKeyBinding();
            skb.SaveKeyCombination(key, keyCombination, secondary);
            this.keyBindings.Add(skb);
            this.keyBindingsById[GlobalSave.GetIdFromControlKey(key, secondary)] = skb;
        }

        if (Backbone.instance.control != null)
        {
            Backbone.instance.control.LoadControlSettings();
        }

        this.Save();
    }

    /// <summary>
    /// Deleting the override brings the default binding back for that key. If no override exists,
    /// nothing reloads or saves.
    /// </summary>
    private void RemoveKeyCombination(Control.Key key, bool secondary)
    {
        GlobalSave.SavedKeyBinding skb;
        string id = GlobalSave.GetIdFromControlKey(key, secondary);
        this.keyBindingsById.TryGetValue(id, out skb);
        if (skb != null)
        {
            this.keyBindingsById.Remove(id);
            this.keyBindings.Remove(skb);

            if (Backbone.instance.control != null)
            {
                Backbone.instance.control.LoadControlSettings();
            }

            this.Save();
        }
    }

    /// <summary>
    /// The primary id is the enum name and the secondary id adds "_SEC", so UP gives "UP" and
    /// "UP_SEC". The name must stay stable because saved bindings are matched on it.
    /// </summary>
    private static string GetIdFromControlKey(Control.Key k, bool secondary)
    {
        if (secondary)
        {
            return k.ToString() + "_SEC";
        }
        return k.ToString();
    }

    /// <summary>
    /// Clearing both the list and the index leaves every key on its default binding.
    /// </summary>
    internal void ResetKeyBindingsToDefault()
    {
        this.keyBindings.Clear();
        this.keyBindingsById.Clear();

        if (Backbone.instance.control != null)
        {
            Backbone.instance.control.LoadControlSettings();
        }

        this.Save();
    }

    /// <summary>
    /// Cancels any deferred save so a pending write does not upload right away again; the next save
    /// that is not throttled, once past the main menu, will upload once more.
    /// </summary>
    internal void WipeGlobalSaveFromCloud()
    {
        if(Backbone.instance.storefront != null)
        {
            Backbone.instance.storefront.DeleteFile("Saves/global.data");
            this.doSaveIn5 = false;
        }
    }

    /// <summary>
    /// The persisted form of one override. The key is stored as a KeyCode name and the modifier as
    /// a string, and a null key means the action is deliberately unbound.
    /// </summary>
    public class SavedKeyBinding 
    { 
        public string id; 
        public string key;
        public string mod;

        public void SaveKeyCombination(Control.Key controlKey, KeyCombination keyCombination, bool secondary) 
        {
            this.id = GlobalSave.GetIdFromControlKey(controlKey, secondary);
            this.UpdateKeyCombination(keyCombination);
        }

        
        /// <summary>
        /// A null combination clears both key and mod, which GetKeyCombination then reads as an
        /// unbinding.
        /// </summary>
        public void UpdateKeyCombination(KeyCombination keyCombination) 
        {
            if (keyCombination != null)
            {
                this.key = keyCombination.key.ToString();
                this.mod = keyCombination.mod;
            } else
            {
                this.key = null;
                this.mod = null;
            }
        }

        public KeyCombination GetKeyCombination()
        {
            if (this.key == null)
            {
                return null;
            }

            // Enum.Parse needs an exact KeyCode member name such as "Keypad1" and throws on any
            // other text; nothing in this method catches that.
            KeyCode k = (KeyCode)System.Enum.Parse(typeof(KeyCode), this.key);

            if (this.mod == null)
            {
                return new KeyCombination(k);
            } else
            {
                return new KeyCombination(k, this.mod);
            }
        }
    }

    /// <summary>
    /// Compared by IsLastVersionOlderOrEqualTo as a dotted three-part version string.
    /// </summary>
    public string lastVersionRun;

    public string screenMode; 
    public string cursorMode; 

    //Backwards compatbility...
    public string resolution;

    public string secondTimeSelected;




    public string reloadModsButton;

    public float mainVolume;
    public float musicVolume;
    public float interfaceVolume;
    public float voiceVolume;
    public float atmosphereVolume;
    /// <summary>
    /// The persisted overrides, indexed at runtime by keyBindingsById; the two are changed together
    /// by the binding methods.
    /// </summary>
    public List<GlobalSave.SavedKeyBinding> keyBindings;
    public double keyScrollSensitivity;
    public bool disableAnimCachingToDisc;
    public int autosavePeriod;
    public bool showMissingAudioWarnings;

    //Don't change the name of this as it would require changing the serialization data because it's contained in the same save file
    public string simulationSpeed;

    public int shadowDetailLevel;
    public int generalDetailLevel;
    public int antialiasing;
    public int multiThreadedRendering;
    public string cameraMode;

    /// <summary>
    /// Holds "campaign-level" for the most recently completed level, or null after
    /// ResetJustCompleted.
    /// </summary>
    public string justCompleted;
    public bool alreadyRecommendedOriginalCampaign;

    //Defaults to 0
    public int growthMessageSetting;
    public int cannotGrowMessageSetting;
    public int staffLevelMessageSetting;
    public int autopsyMessageSetting;
    public int eggFryAutopsyMessageSetting;
    public int destructionMessageSetting;
    public int spawnMessageSetting;
    public int eggHatchMessageSetting;
    public int fryGrowMessageSetting;
    public int pregnancyMessageSetting;

    public int coldwaterToggleSetting;
    public int notInAquariumToggleSetting;
    public int alwaysShowCountSetting;
    public int allowZonesToOverlap;
    public int allowNoResearchSetting;


    public string language;

    public string currentCampaignDifficulty;
    public DifficultyPreset sandboxCustomDifficulty;
    public string sandboxLastPreset;
    public ScenarioSetup sandboxCustomSetup;


    /// <summary>
    /// Maps a campaign name to its highest completed level number, and only ever rises through
    /// UpdateCampaignProgress and the cloud merge.
    /// </summary>
    public AutoPrimitiveDictionary<string, int> campaignProgress;

    /// <summary>
    /// Counters keyed by stat name, incremented by AddValue and merged with the cloud by taking the
    /// maximum.
    /// </summary>
    public AutoPrimitiveDictionary<string, int> values;
    public Dictionary<string, LevelStats> levelStats;
    /// <summary>
    /// Built-in bindings keyed by action and then by the secondary flag; they are rebuilt on each
    /// Init and not persisted.
    /// </summary>
    Dictionary<Control.Key, Dictionary<bool, KeyCombination>> defaultKeyById;
    /// <summary>
    /// Lookup from binding id to the same objects held in keyBindings, rebuilt from that list in
    /// Init.
    /// </summary>
    Dictionary<string, GlobalSave.SavedKeyBinding> keyBindingsById;
    /// <summary>
    /// File-name suffixes for the staging and backup copies used by Save and Load.
    /// </summary>
    public static string New = "_new";
    public static string Old = "_old";

    /// <summary>
    /// Set by Load from the file's write time and excluded from JSON, so a fresh object leaves it
    /// at 0.
    /// </summary>
    [JsonIgnore]
    public long localTimeStampWhenLoaded;

    /// <summary>
    /// A stored language that was not available at startup, held so it can be applied again once
    /// everything has loaded.
    /// </summary>
    string modLanguage;

    /// <summary>
    /// Excluded from JSON; Save sets it when writing the file throws.
    /// </summary>
    [JsonIgnore]
    public bool loadFailed;
}
