/*
 * Describes one staff type (its talents, skills, appearance indices and speeds) and holds the
 * static rules that turn a stored skill level into an effective skill value. A level first becomes
 * a base value on an exponential curve taken from game parameters. Each talent linked to that
 * skill in the boost table then adds a rounded bonus that grows with how far the talent sits above
 * or below 3. The tooltip builders repeat this arithmetic one line at a time, and also let objects
 * hosted on the staff object add text and change the total. The ordered skill and talent lists are
 * built lazily from the order dictionaries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;

public class StaffDesign : ISpec
{
    public static int MaxStaff = 42;

    public string id;
    /// <summary>
    /// Talent name to value. The boost methods index this dictionary directly for every talent a
    /// skill is linked to, so a linked talent that is missing throws KeyNotFoundException.
    /// </summary>
    public Dictionary<string, int> talents = new Dictionary<string, int>();
    /// <summary>
    /// Skill tag to level. GetSkillLevel treats a tag that is absent here as 0 whatever the talents
    /// are.
    /// </summary>
    public Dictionary<string, int> skills = new Dictionary<string, int>();
    public Model model;
    public int walkSpeed;
    public int learnSpeed;

    /// <summary>
    /// Each value is the talent's display position. The talent constants it uses are compile-time
    /// constants, so declaring them after this line is fine.
    /// </summary>
    public static Dictionary<string, int> OrderOfTalents = new Dictionary<string, int> {{Fitness, 0}, {Precision, 1}, {Empathy, 2}, {Memory, 3}, {Charisma, 4}};
    [JsonIgnore] public const string Fitness = "fitness";
    private const string Precision = "precision";
    private const string Empathy = "empathy";
    [JsonIgnore] public const string Memory = "memory";
    private const string Charisma = "charisma";
    public static Dictionary<string, int> OrderOfSkills = new Dictionary<string, int> {
            {"feeding", 0},
            {"fixing",  1},
            {"talking", 2},
            {"cleaning", 3},
            {"giftShop", 4}
        };
    /// <summary>
    /// Sorts the keys by their position value and caches the result on first read. Later edits to
    /// OrderOfSkills are not reflected in the cached list.
    /// </summary>
    public static List<string> SkillsInOrder
    {
        get
        {
            if (_SkillsInOrder == null)
            {
                _SkillsInOrder = OrderOfSkills.Keys.OrderBy(s => OrderOfSkills[s]).ToList();
            }
            return _SkillsInOrder;
        }
    }
    public static List<string> TalentsInOrder
    {
        get
        {
            if (_TalentsInOrder == null)
            {
                _TalentsInOrder = OrderOfTalents.Keys.OrderBy(t => OrderOfTalents[t]).ToList();
            }
            return _TalentsInOrder;
        }
    }
    private static List<string> _SkillsInOrder;
    private static List<string> _TalentsInOrder;

    public string GetId()
    {
        return id;
    }

    public void Load()
    {

    }

    #region contentstuff

    /// <summary>
    /// One talent's boost is weight * (talent - 3) * 0.125 * baseSkill. For example, BigBoost with
    /// talent 5 and base 20 gives 1 * 2 * 0.125 * 20 = 5. Cleaning puts TotalBoost (1.6, the same
    /// as Big plus Slight) on Fitness alone.
    /// </summary>
    const float BoostMultiplier = 0.125f;
    const float TotalBoost = 1.6f;
    const float BigBoost = 1f;
    const float SlightBoost = 0.6f;

    /// <summary>
    /// Weights of the talents that feed each skill. A tag not listed here gets no boost from
    /// GetBoostFromTalents, but it throws in GetBoostFromTalent and in the tooltips.
    /// </summary>
    private static Dictionary<string, Dictionary<string, float>> skillBoosts = new Dictionary<string, Dictionary<string, float>>
    {
        {"feeding", new Dictionary<string, float>{{Empathy, BigBoost}, {Precision, SlightBoost}}},
        {"fixing", new Dictionary<string, float>{{Precision, BigBoost}, {Memory, SlightBoost}}},
        {"talking", new Dictionary<string, float>{{Charisma, BigBoost}, {Memory, SlightBoost}}},
        {"cleaning", new Dictionary<string, float>{{Fitness, TotalBoost}}},
        {"giftShop", new Dictionary<string, float>{{Fitness, BigBoost}, {Empathy, SlightBoost}}}
    };

    internal const int MaxSkill = 10;
    public const int MaxSkillsTotal = 15;
    public const float ProgressionSpeed = 1.4349e-05f;

    /// <summary>
    /// Each talent's share is rounded before summing, so a total may differ by one from rounding
    /// the exact sum. A talent of 3 adds nothing and one below 3 subtracts.
    /// </summary>
    internal static int GetBoostFromTalents(string taskfinderTag, Dictionary<string, int> talents, int skillValue)
    {
        int sum = 0;

        if (skillBoosts.ContainsKey(taskfinderTag))
        {
            foreach (string talent in skillBoosts[taskfinderTag].Keys)
            {
                sum += Mathf.RoundToInt(skillBoosts[taskfinderTag][talent] * (talents[talent] - 3) * BoostMultiplier * SkillLevelToSkill(skillValue));
            }
        }

        return sum;
    }

    /// <summary>
    /// Same rule as the dictionary overload, but talent values come from a caller-supplied function
    /// rather than a dictionary lookup.
    /// </summary>
    internal static int GetBoostFromTalents(string taskfinderTag, System.Func<string, int> getTalent, int skillValue)
    {
        int sum = 0;

        if (skillBoosts.ContainsKey(taskfinderTag))
        {
            foreach (string talent in skillBoosts[taskfinderTag].Keys)
            {
                sum += Mathf.RoundToInt(skillBoosts[taskfinderTag][talent] * (getTalent.Invoke(talent) - 3) * BoostMultiplier * SkillLevelToSkill(skillValue));
            }
        }

        return sum;
    }

    /// <summary>
    /// Effective skill is the base from the level plus the talent boosts at that level. If the tag
    /// is absent it returns 0 and the talents are never read.
    /// </summary>
    public static int GetSkillLevel(string taskfinderTag, Dictionary<string, int> skills, Dictionary<string, int> talents)
    {
        int skillValue = 0;

        if (skills.TryGetValue(taskfinderTag, out skillValue))
        {
            return SkillLevelToSkill(skillValue) + GetBoostFromTalents(taskfinderTag, talents, skillValue);
        }

        return 0;
    }

    public static int GetSkillLevel(string taskfinderTag, Dictionary<string, int> skills, System.Func<string, int> getTalent)
    {
        int skillValue = 0;

        if (skills.TryGetValue(taskfinderTag, out skillValue))
        {
            return SkillLevelToSkill(skillValue) + GetBoostFromTalents(taskfinderTag, getTalent, skillValue);
        }

        return 0;
    }

    static int StartingSkill
    {
        get { return Parameters.values.startingSkill; }
    }

    static float SkillIncreasePerLevel
    {
        get { return Parameters.values.skillIncreasePerLevel; }
    }

    /// <summary>
    /// Level 1 gives startingSkill, and each further level multiplies by skillIncreasePerLevel. For
    /// example, with 10 and 1.2, level 3 gives 10 * 1.44 = 14.4, which rounds to 14. Level 0 gives
    /// startingSkill divided by the factor.
    /// </summary>
    static int SkillLevelToSkill(int skillLevel)
    {
        return Mathf.RoundToInt(StartingSkill * Mathf.Pow(SkillIncreasePerLevel, (skillLevel - 1)));
    }

    /// <summary>
    /// Boost from a single talent, adding that talent's entry in talentBonuses. A null dictionary
    /// or a missing key counts as 0, because TryGetValue leaves bonus at 0. Indexing skillBoosts
    /// directly throws for an unlisted skill.
    /// </summary>
    internal static int GetBoostFromTalent(string taskfinderTag, string talent, Dictionary<string, int> talents, Dictionary<string, int> talentBonuses, int skillValue)
    {
        int bonus = 0;
        if (talentBonuses != null)
            talentBonuses.TryGetValue(talent, out bonus);
        return Mathf.RoundToInt(skillBoosts[taskfinderTag][talent] * (talents[talent] + bonus - 3) * BoostMultiplier * SkillLevelToSkill(skillValue));
    }



    /// <summary>
    /// Speed is staffSpeedBase times staffSpeedIncreasePerFitness raised to the fitness value, so
    /// each fitness point scales speed by the same factor.
    /// </summary>
    internal static float CalculateFitnessSpeed(int fitness)
    {
        return Mathf.Pow((Parameters.values.staffSpeedIncreasePerFitness), fitness) * Parameters.values.staffSpeedBase;
    }

    internal static float GetLearnSpeedFromMemory(int memory)
    {
        // Memory 3.76 gives exactly 1, and memory 3 gives about 0.87. The 0.855 exponent makes
        // gains flatten as memory rises.
        return Mathf.Pow((memory + 1.24f) / 5, 0.855f);
    }

    const float SkillLearnSpeedFromCountAddOn = 5f;

    internal static float GetSpeedFromSkillCount(int skillCount)
    {
        // Learning slows as more skills are known: one skill gives 6/6 = 1, three give 6/8 = 0.75,
        // and zero give 1.2.
        return (1 + SkillLearnSpeedFromCountAddOn) / (skillCount + SkillLearnSpeedFromCountAddOn);
    }

    #region updatecalls
    /// <summary>
    /// Builds the lines in this order: base value, one colored line per linked talent, text from
    /// hosted objects, the final value, then hosted notes. Hosted GetSkillString and every
    /// GetSkillChange all see the total before any hosted change, because finalValue is only
    /// reassigned after Sum finishes. Notes see the total after the changes.
    /// </summary>
    internal static string GetSkillTooltip(string skillName, Dictionary<string, int> skillValues, Dictionary<string, int> talentValues, Dictionary<string, int> talentBonuses = null, ObjectData staffObject = null)
    {
        int finalValue = 0;

        finalValue = SkillLevelToSkill(skillValues[skillName]);

        StringBuilder result = new StringBuilder(SS.Get("skillTooltip", finalValue, SS.Get(skillName)));

        foreach (KeyValuePair<string, float> kvp in skillBoosts[skillName])
        {
            int boost = GetBoostFromTalent(skillName, kvp.Key, talentValues, talentBonuses, skillValues[skillName]);
            finalValue += boost;
            result.Append("\n" + SS.Get("talentBonus", boost.ToStringWithSign(), SS.Get(kvp.Key)).ColoriseText(boost >= 0 ? AnimalStats.posColor : AnimalStats.negColor));
        }

        if (staffObject != null)
        {
            result.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillString, skillName, finalValue)).ToArray()));
            finalValue += staffObject.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int, int, string, int>(Events.GetSkillChange, skillName, finalValue, int.MinValue, null));
        }

        result.Append("\n" + SS.Get("finalSkillValue", finalValue));

        if (staffObject != null)
        {
            result.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillNote, skillName, finalValue)).ToArray()));
        }

        return result.ToString();
    }

    /// <summary>
    /// Passes the staff's current level. The overload below previews the level one above it.
    /// </summary>
    internal static string GetLevelUpTooltip(string skillName, ObjectData staffObject)
    {
        return GetLevelUpTooltip(skillName, staffObject.staff.skills[skillName], staffObject.staff.talents, staffObject.staff.GetTalentBonuses(), staffObject);
    }

    /// <summary>
    /// Passes level 0 so the preview shows the skill at level 1.
    /// </summary>
    internal static string GetLearnSkillTooltip(string skillName, ObjectData staffObject)
    {
        return GetLevelUpTooltip(skillName, 0, staffObject.staff.talents, staffObject.staff.GetTalentBonuses(), staffObject);
    }

    internal static string GetLevelUpTooltip(string skillName, int skillValue, Dictionary<string, int> talentValues, Dictionary<string, int> talentBonuses = null, ObjectData staffObject = null)
    {
        int finalValue = 0;

        // The "nothing" choice has no tooltip, so callers must handle a null result.
        if (skillName == "nothing")
        {
            return null;
        }
        // Previews the next level, and the talent boosts below are also computed at that level.
        finalValue = SkillLevelToSkill(skillValue + 1);

        StringBuilder result = new StringBuilder(SS.Get("skillTooltip", finalValue.ToString().ColoriseText(AnimalStats.posColor), SS.Get(skillName)));

        foreach (KeyValuePair<string, float> kvp in skillBoosts[skillName])
        {
            int boost = GetBoostFromTalent(skillName, kvp.Key, talentValues, talentBonuses, skillValue + 1);
            finalValue += boost;
            result.Append("\n" + SS.Get("talentBonus", boost.ToStringWithSign(), SS.Get(kvp.Key)).ColoriseText(boost >= 0 ? AnimalStats.posColor : AnimalStats.negColor));
        }

        if (staffObject != null)
        {
            result.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillString, skillName, finalValue)).ToArray()));
            finalValue += staffObject.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int, int, string, int>(Events.GetSkillChange, skillName, finalValue, int.MinValue, null));
        }

        result.Append("\n" + SS.Get("finalSkillValue", finalValue));

        if (staffObject != null)
        {
            result.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillNote, skillName, finalValue)).ToArray()));
        }

        return result.ToString();
    }
    #endregion
    #endregion

    public void SetModInfo(ModInfo modInfo)
    {
    }



    /// <summary>
    /// Integer selections for each appearance part of the staff model.
    /// </summary>
    public class Model
    {
        public int gender;
        public int skin;
        public int cap;
        public int hair;
        public int hairTex;
        public int head;
        public int upper;
        public int lower;
        public int glasses;
        public int glassesTex;
    }
}
