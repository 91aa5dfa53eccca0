/*
 * Turns a creature's trait fields into care requirements, score points, health and UI stickers.
 * Non-null public fields are either care requirements or point values, and reflection finds them.
 * AddBaseStats copies fields in from another stats object. Load then collects them into the
 * private lists and derives each point value from the total difficulty. It finishes by caching the
 * basic points that AddAdjustedPoints and the requirement stickers read. Health, cause-of-death
 * text, stickers and search tags all work from those lists. Tankmate effects reach them through
 * the host's hosted objects.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Reflection;

public partial class AnimalStats
{
    #region reqs
    /// <summary>
    /// Load sets this to true when any requirement passes the GetBonusOnOther override check, and
    /// never resets it to false. GetHealth and WorstModifierString use it to choose which tankmates
    /// to consult.
    /// </summary>
    public bool canAffectHealthOfOthers;

    /// <summary>
    /// Built by Load from the non-null public fields and null until then, so every method that
    /// loops over these lists needs Load to have run first.
    /// </summary>
    private List<CareRequirement> requirements;
    private List<AnimalPoint> points;

    /// <summary>
    /// Cached by UpdateBasicPoints and replaced, not mutated, on each rebuild.
    /// </summary>
    private PointValueSet basicPoints;
    /// <summary>
    /// Zero means "not yet computed"; GetSensitivity fills it lazily.
    /// </summary>
    private float sensitivity;

    /// <summary>
    /// A null field means the creature lacks that trait. Load and AddBaseStats find the non-null
    /// ones by reflection, so a new trait only needs a public field here.
    /// </summary>
    public EcologyValue ecology;
    public ScienceValue science;
    public PrestigeValue prestige;
    public IsTropical isTropical;
    public IsColdwater isColdwater;
    public OccupiesLand occupiesLand;
    public OccupiesPerch occupiesPerch;
    public WaterQuality waterQuality;
    public Eats eats;
    public Scavenger scavenger;
    public ReqSupplement reqSupplement;
    public ReqObservation reqObservation;
    public NeedsKreisel needsKreisel;
    public NeedsRounded needsRounded;
    public Light light;
    public DeepTankOnly deepTankOnly;
    public LikesPlants likesPlants; 
    public LikesCave likesCave;
    public LikesRocks likesRocks;
    public LikesSoftCoral likesSoftCoral;
    public LikesAnemone likesAnemone;
    public LikesBogwood likesBogwood;
    public LikesFloatingCover likesFloatingCover;
    public LikesFluffyFoliage likesFluffyFoliage;
    public LikesVerticalSurface likesVerticalSurface;
    public LikesFlatSurface likesFlatSurface;
    public Explorer explorer;
    public OpenSpace openSpace;

    public IsPlant isPlant;
    public Shoaler shoaler;
    public IsCave isCave;
    public IsCrustacean isCrustacean;
    public IsFish isFish;
    public DislikesLights dislikesLights;
    public DislikesConspecifics dislikesConspecifics;
    public Greedy greedy;
    public Wimp wimp;
    public Bully bully;
    public DislikesCongeners dislikesCongeners;
    public IsStonyCoral isStonyCoral;
    public IsSoftCoral isSoftCoral;
    public ActiveSwimmer activeSwimmer;
    public ActiveFlyer activeFlyer;
    public DislikesFoodCompetitors dislikesFoodCompetitors;
    public IsRock isRock;
    public Communal communal;
    public Armored armored;
    public IsGorgonian isGorgonian;
    public CongenersOnly congenersOnly;
    public NeedsFeedingSkill needsFeedingSkill;
    public IncreaseCoralGrowth increaseCoralGrowth;
    public IsAnemone isAnemone;
    public IsFlyingBird isFlyingBird;
    public Eater eater;
    public IsClam isClam;
    public IsStarfish isStarfish;
    public PrestigeTalk prestigeTalk;
    public Ph ph;

    public IsBogwood isBogwood;
    public IsFloatingCover isFloatingCover;
    public IsFluffyFoliage isFluffyFoliage;
    public IsFlatSurface isFlatSurface;
    public IsVerticalSurface isVerticalSurface;
    public Biter biter;
    public PlantDestroyer plantDestroyer;
    public Territorial territorial;
    public Nibbleable nibbleable;
    public Nibbler nibbler;
    public PairsOnly pairsOnly;
    public DislikesRocks dislikesRocks;
    public DislikesStonyCorals dislikesStonyCorals;
    public Expensive expensive;
    public Breeder breeder;
    public Baby baby;
    public NumberOfBabies numberOfBabies;
    public Hybridiser hybridiser;
    public NeedsParent needsParent;
    public Predation predation;
    public BreaksSurface breaksSurface;
    public Wingman wingman;
    public CanGoOnLand canGoOnLand;
    public CannotGoUnderwater cannotGoUnderwater;
    public LikesGrass likesGrass;
    public IsGrass isGrass;
    public LikesDen likesDen;
    public IsDen isDen;
    public LikesPebbles likesPebbles;
    public IsPebbles isPebbles;
    public LikesEnrichment likesEnrichment;
    public IsEnrichment isEnrichment;
    public LikesIce likesIce;
    public IsIce isIce;

    public AirConditioned airConditioned;
    public DislikesAirConditioned dislikesAirConditioned;

    public NeedsAbyssal needsAbyssal;
    public CanGoInAbyssal canGoInAbyssal;
    public CannotGoInAbyssal cannotGoInAbyssal;
    public CannotBeSoldPickedUp cannotBeSoldPickedUp;
    #endregion

    private static float Bonus;

    [JsonIgnore]
    public static Color posColor;
    [JsonIgnore]
    public static Color negColor;
    [JsonIgnore]
    public static Color goldColor;
    [JsonIgnore]
    public static Color midColor;
    [JsonIgnore]
    public static Dictionary<int, Color> colorBySkillNumber;

    /// <summary>
    /// A missing model or scenario setup makes the lifted comparison false, so requirements count
    /// as enabled unless the setup value is exactly -1.
    /// </summary>
    public static bool IsCareRequirementsDisabled ()
    {
        return ModelThread.model?.scenarioSetup?.careRequirements == -1;
    }

    /// <summary>
    /// Only public fields are scanned, and only a later Load picks up what is set here. Requirement
    /// objects are reference-assigned, so this object and baseStats share each instance. Each point
    /// gets a fresh instance of the same runtime type, which needs a parameterless constructor, and
    /// only its value is copied.
    /// </summary>
    internal  void AddBaseStats (AnimalStats baseStats)
    {
        foreach(FieldInfo fi in baseStats.GetType().GetFields())
        {
            CareRequirement cr = fi.GetValue(baseStats) as CareRequirement;
            if (cr != null)
            {
                fi.SetValue(this, cr);
            }

            AnimalPoint ap = fi.GetValue(baseStats) as AnimalPoint;
            if (ap != null)
            {
                fi.SetValue(this, System.Activator.CreateInstance(ap.GetType()));
                ((AnimalPoint)fi.GetValue(this)).value = ap.value;
            }
        }
    }

    /// <summary>
    /// Order matters here. Requirements are loaded and their difficulties summed before point
    /// values are set. UpdateBasicPoints runs last because it reads the finished points list.
    /// </summary>
    public void Load(ObjectSpec spec, int size, bool biggestStage = false)
    {
        requirements = new List<CareRequirement>();
        points = new List<AnimalPoint>();

        // Base difficulty before requirements and feeding are added.
        int pointsTotal = 2;

        // Size-based prestige floor, e.g. size 9 gives floor(10/5) = 2.
        int prestigeDefault = Mathf.FloorToInt(((float)size+1)/5);

        // Type.GetFields returns public fields only, so the private lists and cached values are
        // never treated as traits.
        foreach(FieldInfo fi in this.GetType().GetFields())
        {
            CareRequirement cr = fi.GetValue(this) as CareRequirement;
            if (cr != null)
            {
                requirements.Add(cr);
                cr.Load(spec, this);
                pointsTotal += cr.GetDifficulty();

                if (cr.GetType().GetMethod("GetBonusOnOther").IsOverride())
                {
                    canAffectHealthOfOthers = true;
                }
            }
        }

        // Feeding difficulty is added after all requirements, so it is not affected by their Load
        // calls' order.
        pointsTotal += CalculateFeedDifficulty(spec.GetModifiedId(), size, eats, needsFeedingSkill, greedy, biggestStage);

        foreach (FieldInfo fi in this.GetType().GetFields())
        {
            AnimalPoint ap = fi.GetValue(this) as AnimalPoint;

            // Prestige is skipped here; it is either provided as a field or derived below from the
            // total.
            if (ap != null && ap.GetPointType() != PointType.Prestige)
            {
                // Example: pointsTotal 5, size 9 gives 22.5 + 0.01 = 22.51, which rounds to 23.
                // Mathf.RoundToInt rounds halves to even, so without the 0.01 the result would be
                // 22.
                ap.value = Mathf.RoundToInt((float)pointsTotal * size / 2 + 0.01f);
                this.points.Add(ap);
            }
        }

        // A provided prestige field keeps its own value. Otherwise, with pointsTotal 5 and
        // prestigeDefault 2, prestige becomes floor(7/2) = 3.
        if (prestige == null)
        {
            prestige = new PrestigeValue()
            {
                value = Mathf.FloorToInt(((float)pointsTotal + prestigeDefault) / 2)
            };
        }

        // A zero or negative prestige is kept in the field but gets no sticker or basic point.
        if (prestige.value > 0)
        {
            this.points.Add(prestige);
        }

        UpdateBasicPoints();
    }

    /// <summary>
    /// Creatures below size 20 contribute nothing. So does one with no Eats trait, or whose food id
    /// is not a known spec. Size exactly 20 passes the check but yields 0 through the product.
    /// </summary>
    private int CalculateFeedDifficulty(string id, int size, Eats eats, NeedsFeedingSkill needsFeedingSkill, Greedy greedy, bool biggestStage)
    {
        float sizePerFoodEaten = ((float)size) / 20 - 1;

        if (sizePerFoodEaten < 0 || eats == null || !Backbone.instance.store.allObjectSpecs.ContainsKey(eats.item))
        {
            return 0;
        }

        // The feeding-skill multiplier is value + 1, so value 1 doubles the difficulty.
        float needsSkillMult = needsFeedingSkill == null ? 1 : needsFeedingSkill.value + 1;
        float greedyMult = greedy == null ? 1 : Greedy.Multiplier;

        int eatsDifficulty = Backbone.instance.store.allObjectSpecs[eats.item].item.animalDifficulty;
        float eatsDifficultyMult = 1;
        // Food difficulty 0–3 keeps 1, 4–7 gives 1.2 and 8 or more gives 2.5.
        if (eatsDifficulty >= 4 && eatsDifficulty <= 7)
        {
            eatsDifficultyMult = 1.2f;
        } else if (eatsDifficulty >= 8)
        {
            eatsDifficultyMult = 2.5f;
        }
        // Longer feeding intervals lower the cost, with a floor near 0.1. For example,
        // daysBetweenFeed 0 gives min(1, 1.1) = 1, 1 gives 0.6, and 3 gives 0.35.
        float daysPerFeedMult = Mathf.Min(1, 0.1f + 1f / (eats.daysBetweenFeed + 1));
        // Example: size 100 gives sizePerFoodEaten 4; with food difficulty 5 and daysBetweenFeed
        // 1, 4 × 1.2 × 0.6 × 0.35 = 1.008, which rounds to 1.
        return Mathf.RoundToInt(greedyMult * sizePerFoodEaten * needsSkillMult * eatsDifficultyMult * daysPerFeedMult * .35f);
    }

    internal void UpdateSearchTags (ObjectSpec spec)
    {
        foreach (CareRequirement cr in requirements)
        {
            cr.UpdateSearchTags(spec);
        }

        foreach (AnimalPoint ap in points)
        {
            // The lowercase point-type name is passed to SS.Get, and its result becomes the tag.
            spec.AddSearchTag(SS.Get(ap.GetPointType().ToString().ToLowerInvariant()));
        }
    }

    /// <summary>
    /// Requirement stickers come first, then one sticker per point. With no object (a spec view),
    /// point stickers use a global modifier of 1.
    /// </summary>
    public List<StickerData> GetStickers (ObjectData o, ObjectSpec spec)
    {
        List<StickerData> stickers = new List<StickerData>();

        // Summed from each requirement and handed to every point sticker. It stays 0 when care
        // requirements are disabled.
        int bonusPrestige = 0;

        if (!IsCareRequirementsDisabled())
        {
            foreach (CareRequirement cr in requirements)
            {
                StickerData s = cr.GetSticker(o, spec, basicPoints);
                if (s != null)
                {
                    stickers.Add(s);
                }
                bonusPrestige += cr.GetBonusPrestige(o, spec);
            }
        } else
        {
            // With requirements disabled, only the land, perch and abyssal placement stickers are
            // still shown.
            if (occupiesLand != null)
            {
                StickerData s = occupiesLand.GetSticker(o, spec, basicPoints);
                if (s != null)
                {
                    stickers.Add(s);
                }
            }
            if (occupiesPerch != null)
            {
                StickerData s = occupiesPerch.GetSticker(o, spec, basicPoints);
                if (s != null)
                {
                    stickers.Add(s);
                }
            }
            if (needsAbyssal != null)
            {
                StickerData s = needsAbyssal.GetSticker(o, spec, basicPoints);
                if (s != null)
                {
                    stickers.Add(s);
                }
            }
        }

        float globalPointModifier = 1;
        if (o != null)
        {
            globalPointModifier = o.Get<float>(Events.GetGlobalPointModifier);

        }

        foreach (AnimalPoint ap in points)
        {
            stickers.Add(ap.GetSticker(globalPointModifier, o, spec, bonusPrestige));
        }

        return stickers;
    }

    /// <summary>
    /// True when requirements are disabled or the list is empty; otherwise it stops at the first
    /// unmet requirement.
    /// </summary>
    public bool IsAllRequirementsMet(ObjectData o)
    {
        if (!IsCareRequirementsDisabled())
        {
            foreach (CareRequirement cr in requirements)
            {
                if (!cr.IsFullyMet(o))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public void UpdateBasicPoints ()
    {
        // A new set is built and then swapped in, so a set previously returned by GetBasicPoints
        // keeps its old contents.
        PointValueSet basicPoints = new PointValueSet
        ( );

        foreach (AnimalPoint ap in points)
        {
            PointValue basicPointValue = ap.GetBasicPointValue();
            // Points that report no basic value are left out of the set.
            if (basicPointValue != null)
            {
                basicPoints.Add(basicPointValue);
            }
        }

        this.basicPoints = basicPoints;
    }

    public void AddAdjustedPoints (PointValueSet pvs, ObjectData o)
    {
        // An object that gives no global modifier, or no object (a spec), uses a factor of 1.
        pvs.AddWithFactor(basicPoints, o == null ? 1f : o.GetWithDefault(Events.GetGlobalPointModifier, 1f));
    }

    /// <summary>
    /// Health starts at 100 and is not clamped here, so it can go above 100 or below 0. An unhosted
    /// object gets exactly 100.
    /// </summary>
    public int GetHealth (ObjectData o)
    {
        if (IsCareRequirementsDisabled())
        {
            return 100;
        }

        int health = 100;
        if (o.hosting.hostObject != null)
        {
            foreach (CareRequirement cr in requirements)
            {
                // Each bonus is scaled by 100 / sensitivity. Example: waterQuality 85 gives
                // sensitivity 0.5, so a bonus of -0.1 costs 20 health.
                health += Mathf.RoundToInt(cr.GetBonus(o) * 100 / GetSensitivity());
            }

            // Tankmates' effects are scaled by this creature's sensitivity, not theirs.
            foreach (ObjectData other in GetTankmatesThatSatisfy(o, x => x.canAffectHealthOfOthers))
            {
                AnimalStats stats = other.Get<AnimalStats>(Events.GetAnimalStats);
                if (stats != null)
                {
                    foreach (CareRequirement cr in stats.GetEnumerableCareRequirements())
                    {
                        health += Mathf.RoundToInt(cr.GetBonusOnOther(other, o) * 100 / GetSensitivity());
                    }
                }
            }
        }
        
        return health;
    }

    /// <summary>
    /// Example: waterQuality 50 gives (120 - 50) / 70 = 1, and 85 gives 0.5, so higher values make
    /// every bonus count more. If the result is 0, it is recomputed on every call because 0 also
    /// marks "not computed".
    /// </summary>
    public float GetSensitivity()
    {
        if (sensitivity == 0)
        {
            if (this.waterQuality != null)
            {
                sensitivity = ((float)(120 - this.waterQuality.value)) / 70;
            } else
            {
                sensitivity = 1;
            }
        }

        return sensitivity;
    }

    internal  void PreDaySummary(ObjectData o)
    {
        foreach (CareRequirement cr in requirements)
        {
            cr.PreDaySummary(o);
        }
    }

    internal void OnCreate(ObjectData o)
    {
        foreach (CareRequirement cr in requirements)
        {
            cr.OnCreate(o);
        }
    }

    /// <summary>
    /// Finds the lowest bonus among this creature's own requirements and the effects from
    /// tankmates. Requirements flagged cannotBeCauseOfDeath are skipped, but tankmate effects are
    /// not. Ties keep the earlier one because the comparison is strict.
    /// </summary>
    internal string WorstModifierString(ObjectData o)
    {
        float worstModifier = 0;
        CareRequirement worst = null;
        if (o.hosting.hostObject != null)
        {
            foreach (CareRequirement cr in requirements)
            {
                if (cr.cannotBeCauseOfDeath)
                {
                    continue;
                }
                float bonus = cr.GetBonus(o);
                // The first candidate is always taken whatever its value, so later ones only
                // replace it when lower.
                if (worst == null || bonus < worstModifier)
                {
                    worstModifier = bonus;
                    worst = cr;
                }
            }
        }

        // Nothing is yielded for an unhosted object, so this loop is empty in that case.
        foreach (ObjectData other in GetTankmatesThatSatisfy(o, x => x.canAffectHealthOfOthers))
        {
            AnimalStats stats = other.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null)
            {
                foreach (CareRequirement cr in stats.GetEnumerableCareRequirements())
                {
                    float effect = cr.GetBonusOnOther(other, o);
                    if (worst == null || effect < worstModifier)
                    {
                        worstModifier = effect;
                        worst = cr;
                    }
                }
            }
        }

        // No candidates leaves worst null with worstModifier 0, so this check also keeps the next
        // line from using a null requirement.
        if (worstModifier == 0)
        {
            return null;
        }
        return worst.GetCauseOfDeath();
    }

    /// <summary>
    /// Returns the live list, not a copy, and null before Load.
    /// </summary>
    public IEnumerable<AnimalStats.CareRequirement> GetEnumerableCareRequirements()
    {
        return requirements;
    }

    /// <summary>
    /// Null until UpdateBasicPoints has run.
    /// </summary>
    internal PointValueSet GetBasicPoints()
    {
        return basicPoints;
    }

#region Helpers
    #region Get
    /// <summary>
    /// Lazy: tankmates are checked only as the caller enumerates. Objects without AnimalStats are
    /// skipped because CheckSatisfies returns false for them.
    /// </summary>
    static IEnumerable<ObjectData> GetTankmatesThatSatisfy (ObjectData o, Func<AnimalStats, bool> satisfies)
    {
        foreach (ObjectData oo in GetOtherHostedObjects(o))
        {
            if (CheckSatisfies(oo, satisfies))
            {
                yield return oo;
            }
        }
    }

    /// <summary>
    /// Yields every object hosted on this object's host, or nothing when it has no host.
    /// </summary>
    static IEnumerable<ObjectData> GetOtherHostedObjects(ObjectData o)
    {
        if (o.hosting.hostObject == null)
        {
            yield break;
        }

        foreach (ObjectData other in o.hosting.hostObject.hosting.GetObjectsHostedOnMe())
        {
            yield return other;
        }
    }

    /// <summary>
    /// Unlike the AnimalStats overload, this one also reaches objects that have no AnimalStats.
    /// </summary>
    static IEnumerable<ObjectData> GetTankmatesThatSatisfy(ObjectData o, Func<ObjectData, bool> satisfies)
    {
        foreach (ObjectData oo in GetOtherHostedObjects(o))
        {
            if (satisfies(oo))
            {
                yield return oo;
            }
        }
    }

    /// <summary>
    /// Count() enumerates the whole lazy sequence each call.
    /// </summary>
    static int CountTankmatesThatSatisfy(ObjectData o, Func<AnimalStats, bool> satisfies)
    {
        return GetTankmatesThatSatisfy(o, satisfies).Count();
    }

    static int CountTankmatesThatSatisfy(ObjectData o, Func<ObjectData, bool> satisfies)
    {
        return GetTankmatesThatSatisfy(o, satisfies).Count();
    }

    internal static bool CheckSatisfies(ObjectData o, Func<AnimalStats, bool> satisfies)
    {
        AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null)
        {
            if (satisfies(stats))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Without AnimalStats the result is default(T): false, 0 or null.
    /// </summary>
    internal static T CheckSatisfiesReturn<T>(ObjectData o, Func<AnimalStats, T> satisfies)
    {
        AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null)
        {
            return satisfies(stats);
        }
        return default(T);
    }
    #endregion

    #region Stickers
    /// <summary>
    /// Three states: no object shows only the tooltip, a met count shows the earned points, and an
    /// unmet count shows the count over the requirement. The tooltip always uses the object-free
    /// points.
    /// </summary>
    static StickerData GetStickerReqXofY(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, int> GetHowMany, int req, string tooltip, int order)
    {
        if (o != null)
        {
            int x = GetHowMany(o);
            if (x >= req)
            {
                PointValueSet points = GetPoints(o, basicPoints);
                return new StickerData(icon, points.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
            }
            return new StickerData(icon, "{0}/{1}".Insert(x, req), SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
    }

    /// <summary>
    /// Same three states as the overload above, with an extra insert argument passed to the
    /// tooltip.
    /// </summary>
    static StickerData GetStickerReqXofY(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, int> GetHowMany, int req, string tooltip, string insert, int order)
    {
        if (o != null)
        {
            int x = GetHowMany(o);
            if (x >= req)
            {
                PointValueSet points = GetPoints(o, basicPoints);
                return new StickerData(icon, points.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
            }
            return new StickerData(icon, "{0}/{1}".Insert(x, req), SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
    }
    
    /// <summary>
    /// Met and unmet counts are coloured with posColor and negColor. An unmet count also appends
    /// the tooltip key with a "NotMet" suffix. With no object, the requirement itself is the label.
    /// </summary>
    static StickerData GetStickerReqXofYNew(ObjectData o, string icon, Func<ObjectData, int> GetHowMany, int req, string tooltip, string insert, int order)
    {
        if (o != null)
        {
            int x = GetHowMany(o);
            if (x >= req)
            {
                return new StickerData(icon, "{0}/{1}".Insert(x, req).ColoriseText(posColor), SS.Get(tooltip, req, insert), order);
            }
            return new StickerData(icon, "{0}/{1}".Insert(x, req).ColoriseText(negColor), SS.Get(tooltip, req, insert) + "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor), order);
        }
        return new StickerData(icon, req, SS.Get(tooltip, req, insert), order);
    }

    static StickerData GetStickerReqXofYPlusPrestige(ObjectData o, string icon, Func<ObjectData, int> GetHowMany, int req, string tooltip, string insert, PlusPrestige plusPrestige, int order)
    {
        // Built before the "Zero" suffix below is added, so this key uses the base tooltip name.
        string bonusPrestige = plusPrestige == null ? String.Empty : SS.Get(tooltip + "PlusPrestige", plusPrestige.value, plusPrestige.min);

        string img = plusPrestige == null ? icon : icon + "_plus_prestige";

        // A zero requirement switches to the "Zero" tooltip, which the "NotMet" key then also
        // carries.
        tooltip = req == 0 ? tooltip + "Zero" : tooltip;

        if (o != null)
        {
            int số = GetHowMany(o);
            // Example with req 2 and plusPrestige.min 4: a count of 1 shows "1/2" in negColor, 3
            // shows "3/4" in posColor, and 4 shows "4/4" in goldColor.
            if (số >= req)
            {
                if (plusPrestige != null)
                {
                    if (số >= plusPrestige.min)
                    {
                        return new StickerData(img, "{0}/{1}".Insert(số, plusPrestige.min).ColoriseText(goldColor), SS.Get(tooltip, req, insert) + bonusPrestige, order);
                    }
                    return new StickerData(img, "{0}/{1}".Insert(số, plusPrestige.min).ColoriseText(posColor), SS.Get(tooltip, req, insert) + bonusPrestige, order);
                }

                return new StickerData(img, "{0}/{1}".Insert(số, req).ColoriseText(posColor), SS.Get(tooltip, req, insert) + bonusPrestige, order);
            }
            // An unmet count uses the plain icon and drops the prestige bonus text.
            return new StickerData(icon, "{0}/{1}".Insert(số, req).ColoriseText(negColor), SS.Get(tooltip, req, insert) + "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor), order);
        }
        // With no object, the label is the requirement, or nothing when it is 0.
        return new StickerData(img, req == 0 ? null : req.ToString(), SS.Get(tooltip, req, insert) + bonusPrestige, order);
    }

    /// <summary>
    /// Points appear only when an object exists and fully meets the requirement; otherwise there is
    /// no label. The overloads differ only in the arguments passed to the tooltip.
    /// </summary>
    static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, bool> IsFullyMet, string tooltip, int number, int order)
    {
        if (o != null && IsFullyMet(o))
        {
            PointValueSet points = GetPoints(o, basicPoints);
            return new StickerData(icon, points.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), number), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), number), order);
    }

    static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, bool> IsFullyMet, string tooltip, int order)
    {
        if (o != null && IsFullyMet(o))
        {
            PointValueSet points = GetPoints(o, basicPoints);
            return new StickerData(icon, points.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints)), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints)), order);
    }

    static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, bool> IsFullyMet, string tooltip, string insert, int order)
    {
        if (o != null && IsFullyMet(o))
        {
            PointValueSet points = GetPoints(o, basicPoints);
            return new StickerData(icon, points.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), insert), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), insert), order);
    }

    /// <summary>
    /// ShowIf decides both the label and the negColor "NotMet" line. When it is false, or there is
    /// no object, only the tooltip remains.
    /// </summary>
    static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, int order)
    {
        if (o != null && ShowIf(o))
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert) + "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, insert), order);
    }

    static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, string insertb, int order)
    {
        if (o != null && ShowIf(o))
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + "\n" + SS.Get(tooltip + "NotMet", insert, insertb).ColoriseText(negColor), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }

    /// <summary>
    /// The explicit not-met key is formatted with insert only, not insertb.
    /// </summary>
    static StickerData GetStickerShowOnlySpecifyNotMet(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string notMetTooltip, string insert, string insertb, int order)
    {
        if (o != null && ShowIf(o))
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + "\n" + SS.Get(notMetTooltip, insert).ColoriseText(negColor), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }

    static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, int order)
    {
        if (o != null && ShowIf(o))
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip) + "\n" + SS.Get(tooltip + "NotMet").ColoriseText(negColor), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip), order);
    }

    /// <summary>
    /// Same as the plain overload, except the not-met line uses the given colour instead of
    /// negColor.
    /// </summary>
    static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, int order, Color manualColor)
    {
        if (o != null && ShowIf(o))
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip) + "\n" + SS.Get(tooltip + "NotMet").ColoriseText(manualColor), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip), order);
    }

    /// <summary>
    /// With an object, the label is always shown, and ShowIf only adds the not-met line.
    /// </summary>
    static StickerData GetStickerShowNegOnlySpecifyNotMet(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string notMetTooltip, string insert, string insertb, int order)
    {
        if (o != null)
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + (ShowIf(o) ? "\n" + SS.Get(notMetTooltip, insert).ColoriseText(negColor) : string.Empty), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }

    /// <summary>
    /// With an object, Show always supplies the label. ShowIf only controls whether the negColor
    /// "NotMet" line is appended.
    /// </summary>
    static StickerData GetStickerShowNegOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, int order)
    {
        if (o != null)
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert) + (ShowIf(o) ? "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor) : string.Empty), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, insert), order);
    }

    static StickerData GetStickerShowNegOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, string insertb, int order)
    {
        if (o != null)
        {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + (ShowIf(o) ? "\n" + SS.Get(tooltip + "NotMet", insert, insertb).ColoriseText(negColor) : string.Empty), order);
        }
        return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }

    /// <summary>
    /// A fully grown creature always gets text from the spec's fully-grown size. Otherwise the size
    /// comes from the object, or from the spec when there is none, and the result is null when min
    /// exceeds it, e.g. min 5 with size 3.
    /// </summary>
    static string GetStickerEater(ObjectData o, ObjectSpec spec, string name, float sizeRatio, bool fullyGrown, int min)
    {
        if (fullyGrown)
        {
            return SS.Get(name + "EaterSticker", min, MaxEatSizeFullyGrown(spec, sizeRatio));
        }

        int size;
        if (o == null)
        {
            size = MaxEatSize(spec, sizeRatio);
        } else
        {
            size = MaxEatSize(o, sizeRatio);
        }

        if (min > size)
        {
            return null;
        }
        return SS.Get(name + "EaterSticker", min, size);
    }
    #endregion
#endregion
}
