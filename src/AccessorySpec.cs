/*
 * Holds the effects an accessory grants and answers queries about them. Load registers a sticker
 * getter on the object spec and keeps the spec for later lookups, while CreateData gives an object
 * an empty accessory record if it has none. The skill, capacity and talent queries scan the
 * effects list in order and return the first matching effect's amount, or 0 if none match, so an
 * earlier entry shadows later ones with the same key. Nested classes carry a talk-time conversion
 * of points into prestige and an aura thought.
 */
using System.Collections.Generic;
using UnityEngine;

public class AccessorySpec : AbstractObjectSpec {
  ObjectSpec spec;

  public List<Effect> effects;

  public TalkConvertPointsToPrestige talkConvertPointsToPrestige;

  public PrestigeAura prestigeAura;

  public float multiplyWalkSpeed;

  public class Effect {
    public IncreaseSkill increaseSkill;

    public class IncreaseSkill {
      public string id;

      public int value;
      public float valuePercent;
      public int aboveTaskDifficulty;
      public int belowTaskDifficulty;
      public string withItem;
    }

    public IncreaseCapacity increaseCapacity;

    public class IncreaseCapacity {
      public string id;
      public string tag;

      public float valuePercent;
    }

    public IncreaseTalent increaseTalent;

    public class IncreaseTalent {
      public string id;

      public int value;
    }

    public string cannotHoldItemOfClass;
  }

  public override void Load(ObjectSpec spec) {
    spec.RegisterGet<Model, List<StickerData>>(this,
      EventsSpec.GetStickers, GetStickers);
    // GetStickers reads spec.id, so this reference must be set before any sticker request arrives.
    this.spec = spec;
  }

  public override void CreateData(ObjectData o) {
    if (o.accessory == null) {
      o.accessory = new AccessoryData();
    }
  }

  List<StickerData> GetStickers(Model m) {
    // With no accessories present this returns null rather than an empty list.
    if (m.IsAccessoriesPresent()) { 
      var r = new List<StickerData>();
      r.Add(new StickerData(
        "accessoryImprovement", null,
        SS.Get(spec.id + ".effect"), 30f, 0)); 
      return r;
    }
    return null;
  }

  /// <summary>
  /// An above or below bound of 0 means no bound; otherwise the difficulty must lie in the
  /// inclusive range. A null withItem accepts any task item. The ignore flags skip those checks. A
  /// nonzero valuePercent wins over the flat value, e.g. skill 12 at 0.25 returns 3. The result is
  /// a change, not a new total.
  /// </summary>
  public int GetSkillChange(string skillId, int currrentSkill, int difficulty, string taskItem, bool ignoreDifficulty = false, bool ignoreTaskItem = false) {
    if (effects != null) {
      foreach (var e in effects) {
        if (e.increaseSkill != null) { 
          if (skillId == e.increaseSkill.id) { 
            if (ignoreDifficulty ||
                e.increaseSkill.aboveTaskDifficulty == 0 || 
                difficulty >= e.increaseSkill.aboveTaskDifficulty) {
              if (ignoreDifficulty ||
                  e.increaseSkill.belowTaskDifficulty == 0 || 
                  difficulty <= e.increaseSkill.belowTaskDifficulty) {
                if (ignoreTaskItem ||
                    e.increaseSkill.withItem == null || 
                    taskItem == e.increaseSkill.withItem) {
                  if (e.increaseSkill.valuePercent != 0) { 
                    return Mathf.RoundToInt(
                      currrentSkill * e.increaseSkill.valuePercent);
                  } else { 
                    return e.increaseSkill.value;
                  }
                } 
              } 
            }
          }
        }
      }
    }
    return 0;
  }

  public int GetCapacityChange(string item, int currentCapacity) {
    if (effects != null) {
      foreach (var e in effects) {
        if (e.increaseCapacity != null) {
          // Matches on the exact item id, or else on the tag of the item's spec in the global
          // store. For example, capacity 10 at 0.5 returns 5.
          if (e.increaseCapacity.id == item || 
              SingletonPrefab<Backbone>.instance.
              store.allObjectSpecs[item].HasTag(e.increaseCapacity.tag)) { 
            return Mathf.RoundToInt(
              currentCapacity * e.increaseCapacity.valuePercent);
          }
        }
      }
    }
    return 0;
  }

  public int GetTalentChange(string talentId) {
    if (effects != null) {
      foreach (var e in effects) {
        if (e.increaseTalent != null && e.increaseTalent.id == talentId) {
          return e.increaseTalent.value;
        }
      }
    }
    return 0;
  }

  internal bool CanHoldItemOfClass(string itemClass) {
    if (effects != null) {
      foreach (var e in effects) {
        // A single effect naming the class is enough to forbid it.
        if (e.cannotHoldItemOfClass == itemClass) return false;
      }
    }
    return true;
  }

  internal IEnumerable<string> CycleCannotHoldItemOfClass() {
    if (effects != null) {
      foreach (var e in effects) {
        // Effects without a restriction are skipped, and a class listed twice is yielded twice.
        if (e.cannotHoldItemOfClass != null) yield return
          e.cannotHoldItemOfClass;
      }
    }
  }

  public class TalkConvertPointsToPrestige {
    public float valuePercent;

    /// <summary>
    /// Ecology 40 and science 20 at 0.5 give eco 20 and sci 10. Prestige then gains RoundToInt(30 *
    /// PointRatio), and 20 and 10 are removed. Rounding each part first keeps the removed amounts
    /// equal to what was converted.
    /// </summary>
    internal void UpdateTalkStats(AnimalStats stats) {
      var eco = Mathf.RoundToInt(stats.ecology.value * valuePercent);
      var sci = Mathf.RoundToInt(stats.science.value * valuePercent);
      stats.prestige.value +=
        Mathf.RoundToInt((eco + sci) * PointValueSet.PointRatio);
      stats.ecology.value -= eco;
      stats.science.value -= sci;
    }
  }

  public class PrestigeAura {
    public int value;

    public string thoughtId;

    internal string GetThought(ObjectData o) {
      return SS.Get(thoughtId, SS.Get(o.GetModifiedId()));
    }
  }
}
