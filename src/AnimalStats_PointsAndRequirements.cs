/*
 * Defines the points an animal yields (prestige, ecology, science) and the care requirements it
 * can carry. Each requirement turns an animal's tank situation into a health bonus, a tooltip
 * sticker, a difficulty score, search tags and daily side effects. Point classes build stickers
 * from a value scaled by a bonus, while prestige adds bonus prestige summed over the stats'
 * requirements. Each requirement overrides only the hooks it needs from CareRequirement, whose
 * defaults give no bonus, fully met, difficulty 1 and no sticker. Static helpers at the end build
 * aquascaping stickers, count aquascaping prestige, pick colours and compute the largest prey size
 * an eater may take.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public partial class AnimalStats
{
    /// <summary>
    /// Base for one kind of point an animal yields; subclasses fix the PointType and the order
    /// value passed to every sticker they build.
    /// </summary>
    public abstract class AnimalPoint
    {
        /// <summary>
        /// Raw point count before any bonus multiplier or bonus prestige.
        /// </summary>
        public int value;

        public abstract PointType GetPointType();

        public abstract int GetOrder();

        /// <summary>
        /// Prestige takes its own path: its shown number is value plus bonusPrestige, and bonus is
        /// not applied. Other types show value times bonus, rounded, coloured by the sign of bonus
        /// minus 1. For example, value 10 with bonus 0.8 shows 8 in the negative colour, since Col
        /// receives -0.2.
        /// </summary>
        public StickerData GetSticker(float bonus, ObjectData o, ObjectSpec spec, int bonusPrestige)
        {
            if (GetPointType() == PointType.Prestige)
            {
                int prestige = value + bonusPrestige;
                // With no object, the enjoy chance comes from the spec. The hint to add more of
                // the same type appears only when the spec's host list contains "tank".
                if (o == null)
                {
                    return new StickerData("prestige", prestige.ToString("0"), SS.Get("prestigePointSticker", prestige, spec.Get<int>(EventsSpec.PrestigeEnjoyChance), string.Empty, (!spec.hosting.hostedOn.Contains("tank") ? string.Empty : SS.Get("addMoreOfSameTypeToIncrease"))), GetOrder());
                }
                // A zero dislike chance drops the negative line entirely. The add-more hint
                // appears only while the object is hosted.
                int dislikeChance = o.Get<int>(Events.PrestigeDislikeChance);
                return new StickerData("prestige", prestige.ToString("0"), SS.Get("prestigePointSticker", prestige, o.Get<int>(Events.PrestigeEnjoyChance), dislikeChance == 0 ? string.Empty : SS.Get("prestigePointStickerNegative", dislikeChance), o.hosting.hostObject != null ? SS.Get("addMoreOfSameTypeToIncrease") : string.Empty), GetOrder());
            }
            // The lower-cased enum name serves both as the sticker type and as the localisation
            // key for the type's name.
            var type = GetPointType().ToString().ToLowerInvariant();
            var mult = Mathf.RoundToInt(value * bonus);

            return new StickerData(type, mult.ToString("0").ColoriseText(Col(bonus - 1)), SS.Get("pointSticker", type.Get(), type), GetOrder());
        }

        /// <summary>
        /// Unscaled point value, with no bonus multiplier or bonus prestige applied.
        /// </summary>
        public virtual PointValue GetBasicPointValue()
        {
            return new PointValue(GetPointType(), this.value);
        }
    }

    public class ScienceValue : AnimalPoint
    {
        public override int GetOrder() { return 2; }
        public override PointType GetPointType() { return PointType.Science; }
    }
    public class EcologyValue : AnimalPoint
    {
        public override int GetOrder() { return 1; }
        public override PointType GetPointType() { return PointType.Ecology; }
    }

    public class PrestigeValue : AnimalPoint
    {
        public override int GetOrder() { return 0; }
        public override PointType GetPointType() { return PointType.Prestige; }

        public override PointValue GetBasicPointValue()
        {
            return new PointValue(GetPointType(), this.value);
        }

        /// <summary>
        /// Adds each requirement's bonus prestige for this object to the base value; requirements
        /// without one contribute 0 through the base default. o must not be null, because its spec
        /// is read before the loop.
        /// </summary>
        internal int GetAdjustedValue(ObjectData o, AnimalStats stats)
        {
            int sum = 0;
            ObjectSpec objSpec = o.GetSpec();
            foreach (var req in stats.requirements)
            {
                sum += req.GetBonusPrestige(o, objSpec);
            }
            return this.value + sum;
        }
    }

    /// <summary>
    /// Extra prestige value granted once a counted quantity reaches min; used by the shoaling and
    /// aquascaping requirements.
    /// </summary>
    public class PlusPrestige
    {
        public int min;
        public int value;
    }

    /// <summary>
    /// Base for a single care need. GetBonus is a health modifier where 0 means no effect and
    /// negatives are penalties. The defaults describe a need that is always met and never
    /// penalises.
    /// </summary>
    public abstract class CareRequirement
    {
        public virtual void Load(ObjectSpec spec, AnimalStats stats)
        {
        }

        public virtual void UpdateSearchTags(ObjectSpec spec)
        {
        }

        public virtual int GetDifficulty()
        {
            return 1;
        }

        public virtual StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return null;
        }

        public virtual int GetBonusPrestige(ObjectData o, ObjectSpec spec)
        {
            return 0;
        }

        public virtual bool IsFullyMet(ObjectData o)
        {
            return true;
        }

        public virtual float GetBonus(ObjectData o)
        {
            return 0;
        }

        public virtual float GetBonusOnOther(ObjectData o, ObjectData other)
        {
            return 0;
        }

        public virtual void PreDaySummary(ObjectData o)
        {
        }

        public virtual void OnCreate(ObjectData o)
        {
        }

        /// <summary>
        /// Requirements that can kill override this; the base logs a warning and returns null.
        /// </summary>
        public virtual string GetCauseOfDeath()
        {
            Debug.LogWarning(this.GetType().ToString() + " has no cause of death");
            return null;
        }

        /// <summary>
        /// Gives the localised not-met text when the need is unmet and has a code, or when the
        /// bonus is positive; otherwise null.
        /// </summary>
        public virtual string GetBonusString(ObjectData o)
        {
            return (((IsFullyMet(o) == false && notMetCode != null) || GetBonus(o) > 0) ? SS.Get(notMetCode) : null);
        }

        public virtual string notMetCode
        {
            get
            {
                return null;
            }
        }

        public virtual string customNameCode
        {
            get
            {
                return null;
            }
        }

        public virtual bool cannotBeCauseOfDeath
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Food requirement. Health drops by 0.2 for each day without food, capped at 20 days, so the
    /// worst bonus is -4.
    /// </summary>
    public class Eats : CareRequirement
    {
        static float BonusPerNotFedDay = -0.2f;
        public string item;
        public int daysBetweenFeed;
        /// <summary>
        /// Set only by Load from stats.needsFeedingSkill, and 0 when that is absent. A nonzero
        /// value adds a skill line to the sticker.
        /// </summary>
        int reqSkill;

        public override string notMetCode
        {
            get
            {
                return "foodTypeStickerHungry";
            }
        }

        public override void Load(ObjectSpec spec, AnimalStats stats)
        {
            if (stats.needsFeedingSkill != null)
            {
                reqSkill = stats.needsFeedingSkill.value;
            }
            else
            {
                reqSkill = 0;
            }
        }

        public override float GetBonus(ObjectData o)
        {

            // For example, 3 days without food gives -0.6. Negative day counts clamp to 0 and
            // count as met.
            return (Mathf.Clamp(o.animal.daysWithoutBeingFed, 0, 20) * BonusPerNotFedDay);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            // Reads the food item's colour from its spec, to tint the food name in the sticker
            // text.
            var itemColor = Utility.ColorFromHex(Backbone.instance.store.allObjectSpecs[item].item.color);
            var daysBetweenLabel = string.Empty;
            // The label shows daysBetweenFeed + 1, so a stored 1 displays as 2.
            if (daysBetweenFeed > 0)
            {
                daysBetweenLabel = SS.Get("daysBetweenFeed", daysBetweenFeed + 1);
            }
            var _skillLabel = string.Empty;
            if (reqSkill != 0)
            {
                _skillLabel = "\n\n" + SS.Get("skill_{0}Sticker".Insert(reqSkill), SS.Get("feedingSkill"));
            }
            // Met or catalogue view. With an object, the badge shows fedAmount/foodReq, white
            // until fedAmount reaches foodReq and then the positive colour.
            if (o == null || IsFullyMet(o))
            {

                if (o == null)
                {
                    return StickerData.Model(null, SS.Get("foodTypeSticker", Utility.ColoriseText(itemColor, item.Get()), daysBetweenLabel) + _skillLabel, item, 8, reqSkill);
                }
                return StickerData.Model("{0}/{1}".Insert(o.animal.fedAmount, o.animal.foodReq).ColoriseText(o.animal.fedAmount < o.animal.foodReq ? Color.white : posColor), SS.Get("foodTypeSticker", Utility.ColoriseText(itemColor, item.Get()), daysBetweenLabel) + _skillLabel, item, 8, reqSkill);
            }
            // Unmet: the badge shows the time without food in the negative colour, and a hungry
            // line is appended to the body.
            var label = DayTick.ToDays(o.animal.daysWithoutBeingFed);
            return StickerData.Model(label.ColoriseText(negColor), SS.Get("foodTypeSticker", Utility.ColoriseText(itemColor, item.Get()), daysBetweenLabel) + _skillLabel + "\n" + "foodTypeStickerHungry".Get().ColoriseText(negColor), item, 8, reqSkill);
        }

        public override bool IsFullyMet(ObjectData o)
        {
            // Met exactly when the clamped count of days without food is 0.
            return this.GetBonus(o) == 0;
        }

        /// <summary>
        /// Steps the feeding countdown once per day summary. A fed animal whose countdown has run
        /// out restarts it at daysBetweenFeed; otherwise a positive countdown drops by one. The fed
        /// flag is cleared only when the countdown is 0. With daysBetweenFeed 2: the feeding day
        /// sets 2, the next summary 1, the next 0, and then SetUnfed runs. With daysBetweenFeed 0,
        /// the same summary that resets the countdown also makes the animal unfed.
        /// </summary>
        public override void PreDaySummary(ObjectData o)
        {
            if (o.animal.fed && o.animal.daysUntilNextFeed <= 0)
            {
                o.animal.daysUntilNextFeed = daysBetweenFeed;
            }
            else
            if (o.animal.daysUntilNextFeed > 0)
            {
                o.animal.daysUntilNextFeed--;
            }

            if (o.animal.fed && o.animal.daysUntilNextFeed == 0)
            {
                o.animal.SetUnfed();
            }
        }

        public override int GetDifficulty()
        {
            // When the configured food is not a known spec, logs an error and overwrites item with
            // "orangePellet", so this and later lookups use that id.
            if (!Backbone.instance.store.allObjectSpecs.ContainsKey(item))
            {
                Debug.LogError("Error: \"animal.eats.item\" ({0}) does not exist. IE An animal has been assigned a food that does not exist. Reverting to Orange Pellets.".Insert(item));
                item = "orangePellet";
            }
            // Difficulty is (food animalDifficulty - 1) times min(1, 0.1 + 1/(daysBetweenFeed+1)).
            // Daily feeding (0) keeps full weight, while daysBetweenFeed 3 gives 0.35. For
            // example, animalDifficulty 5 gives 4 × 0.35 = 1.4, which rounds to 1.
            return Mathf.RoundToInt((-1 + Backbone.instance.store.allObjectSpecs[this.item].item.animalDifficulty) * Mathf.Min(1, .1f + 1.0f / (daysBetweenFeed + 1)));
        }

        public override string GetCauseOfDeath()
        {
            return "hungerDeath".Get();
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag(item.Get());
        }
    }

    /// <summary>
    /// Same hunger penalty as Eats but capped at 4 days, so the worst bonus is -0.8. It names no
    /// specific food, and its met sticker carries no badge text.
    /// </summary>
    public class Scavenger : CareRequirement
    {
        static float BonusPerNotFedDay = -0.2f;

        public override string notMetCode
        {
            get
            {
                return "scavengerStickerHungry";
            }
        }

        public override float GetBonus(ObjectData o)
        {
            return (Mathf.Clamp(o.animal.daysWithoutBeingFed, 0, 4) * BonusPerNotFedDay);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            if (o == null || IsFullyMet(o))
            {
                return new StickerData("scavenger", null, "scavengerSticker".Get(), 8);
            }
            var label = DayTick.ToDays(o.animal.daysWithoutBeingFed);
            return new StickerData("scavenger", label.ColoriseText(negColor), "scavengerSticker".Get() + "\n" + "scavengerStickerHungry".Get().ColoriseText(negColor), 8);
        }

        public override bool IsFullyMet(ObjectData o)
        {
            return this.GetBonus(o) == 0;
        }

        public override int GetDifficulty()
        {
            return 1;
        }

        public override string GetCauseOfDeath()
        {
            return "hungerDeath".Get();
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("scavenger".Get());
        }
    }

    /// <summary>
    /// Requires the host tank's water quality to reach value, a percentage.
    /// </summary>
    public class WaterQuality : AnimalStats.CareRequirement
    {
        [JsonIgnore]
        public static Color WaterQualityColor = Utility.ColorFromHex(0x65c0ffffu);

        public int value;
        /// <summary>
        /// When set, quality above value raises health instead of only removing a penalty.
        /// </summary>
        public bool aboveIncreasesHealth = false;

        public override string notMetCode
        {
            get
            {
                return "waterQualityStickerNotMet";
            }
        }

        /// <summary>
        /// Unhosted animals are unaffected. Normal mode penalises 0.01 per point below value,
        /// capped at -1 and never positive: quality 40 against 60 gives -0.2. In the above mode the
        /// slope is 0.003 and the range is ±1, so quality 80 against 60 gives 0.06 and 40 gives
        /// -0.06.
        /// </summary>
        public override float GetBonus(ObjectData o)
        {
            if (o.hosting.hostObject == null)
            {
                return 0;
            }
            var quality = o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);

            if (aboveIncreasesHealth)
            {
                return Mathf.Clamp((quality - value) * .003f, -1, 1);
            }
            return Mathf.Clamp((quality - value) * .01f, -1, 0);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            if (o == null)
            {
                return new StickerData("water", value + "%", SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%")), 7);
            }
            
            // With an object, the badge shows current quality over the requirement. The extra
            // health line appears only in the above mode, with quality strictly above value.
            var quality = o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);
            if (IsFullyMet(o))
            {
                return new StickerData("water", "{0}/{1}%".Insert(quality, value).ColoriseText(posColor), SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%")) + ((aboveIncreasesHealth && quality > value) ? "\n" + "waterQualityAboveIncreasesHealthExtra".Get().ColoriseText(posColor) : string.Empty), 7);
            }
            return new StickerData("water", "{0}/{1}%".Insert(quality, value).ColoriseText(negColor), SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%")) + "\n" + "waterQualityStickerNotMet".Get().ColoriseText(negColor), 7);
        }

        public override bool IsFullyMet(ObjectData o)
        {
            // Met while the bonus is not negative, so quality equal to value counts as met in both
            // modes.
            return this.GetBonus(o) >= 0;
        }

        public override int GetDifficulty()
        {
            // Integer (value-50)/5, floored at -2: 60 gives 2, 52 gives 0, and 30 gives -2 rather
            // than -4.
            return Mathf.Max(-2, (value - 50) / 5);
        }

        public override string GetCauseOfDeath()
        {
            return "waterDeath".Get();
        }

        /// <summary>
        /// Unlike the base, a positive bonus gives its own health-increase text rather than the
        /// not-met text.
        /// </summary>
        public override string GetBonusString(ObjectData o)
        {
            if (!IsFullyMet(o))
            {
                return SS.Get(notMetCode);
            }
            else
            if (GetBonus(o) > 0)
            {
                return SS.Get("waterQualityAboveIncreasesHealth");
            }
            return null;
        }
    }

    /// <summary>
    /// Wants the host tank's plant aquascaping satisfied, with a 0.2 penalty otherwise. value is
    /// the requirement shown on the sticker, and the optional plusPrestige rewards a counted plant
    /// total at or above its min.
    /// </summary>
    public class LikesPlants : CareRequirement
    {
        static float Bonus = -0.2f;
        public PlusPrestige plusPrestige;
        public int value = 1;

        public override float GetBonus(ObjectData o)
        {
            // The tank decides satisfaction using the two TankData plant counters. An unhosted
            // animal always takes the penalty.
            if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesPlant, TankData.CountHowManyPlant))
            {
                return 0;
            }
            return Bonus;
        }

        /// <summary>
        /// Both overloads return value; they match the object and catalogue delegate shapes that
        /// AquascapingSticker takes.
        /// </summary>
        public int CalculateReq(ObjectData o)
        {
            return value;
        }

        public int CalculateReq(ObjectSpec spec)
        {
            return value;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return AquascapingSticker("plant", spec, o, CalculateReq, CalculateReq, IsFullyMet, plusPrestige, TankData.CountLikesPlant, TankData.CountHowManyPlant, 14);
        }

        public override bool IsFullyMet(ObjectData o)
        {
            return this.GetBonus(o) == 0;
        }

        public override string GetCauseOfDeath()
        {
            return "lackOfPlantDeath".Get();
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("searchPlantLover".Get());
        }

        /// <summary>
        /// Values up to 2 map to themselves; above that the result is 1 + (value-1)^power, rounded,
        /// with the power from Parameters. For example, with a power of 1.5, value 5 gives 1 + 8 =
        /// 9.
        /// </summary>
        public override int GetDifficulty()
        {
            if (value <= 2)
            {
                return value;
            }

            return Mathf.RoundToInt(1 + Mathf.Pow(value - 1, Parameters.values.aquascapingPrestigePower));
        }

        public override int GetBonusPrestige(ObjectData o, ObjectSpec spec)
        {
            return GetBonusPrestigeAquascaping(o, plusPrestige, TankData.CountLikesPlant, TankData.CountHowManyPlant);
        }

        /// <summary>
        /// Only the unmet case has text; a met need returns null.
        /// </summary>
        public override string GetBonusString(ObjectData o)
        {
            if (!IsFullyMet(o))
            {
                return SS.Get("aquascapingNotMet", "plant");
            }
            return null;
        }
    }

    /// <summary>
    /// Marks the animal itself as a plant providing value. It has no penalty and zero difficulty.
    /// </summary>
    public class IsPlant : CareRequirement
    {
        public int value = 1;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return new StickerData("plant", "+" + value, SS.Get("isAquascapingSticker", value, "aquaplant".Get(), "plant"), 14);
        }

        public override int GetDifficulty()
        {
            return 0;
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("aquaplant".Get());
        }
    }

    /// <summary>
    /// Needs at least req tankmates of the same spec id. or1 and or2 also accept exactly one or
    /// exactly two.
    /// </summary>
    public class Shoaler : CareRequirement
    {
        static float Bonus = -0.3f;
        public int req = 4;
        public bool or1;
        public bool or2;
        public PlusPrestige plusPrestige;

        /// <summary>
        /// Below req, the -0.3 penalty applies unless or1 allows exactly one or or2 exactly two.
        /// With req 4 and or2, counts of 2 and of 4 or more are met, while 1 and 3 are not.
        /// </summary>
        public override float GetBonus(ObjectData o)
        {
            var howMany = this.GetHowMany(o);
            if (howMany < req)
            {
                if (or1 && howMany == 1)
                {
                }
                else
                if (or2 && howMany == 2)
                {
                }
                else
                {
                    return Bonus;
                }
            }
            return 0;
        }

        public int GetHowMany(ObjectData o)
        {
            // Counts tankmates whose spec id equals this animal's.
            return CountTankmatesThatSatisfy(o, (ObjectData other) => other.GetSpec().id == o.GetSpec().id);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            var pluralTypeName = spec.GetModifiedId().Get();
            var ors = ((or1 ? "shoalerStickerOr1".Get() : string.Empty) + (or2 ? "shoalerStickerOr2".Get() : string.Empty));
            var notMet = "shoalerStickerNotMet".Get(pluralTypeName);
            // The plus-prestige variant of the sticker type is used whenever plusPrestige exists.
            var typeCode = this.plusPrestige == null ? "shoaler" : "shoaler_plus_prestige";
            if (o != null)
            {
                var bonusLabel = this.plusPrestige == null ? string.Empty : SS.Get("shoalerPlusPrestigeSticker", this.plusPrestige.value, this.plusPrestige.min);
                var howMany = GetHowMany(o);
                // Accepted alternative sizes show the count over that size, in the positive
                // colour.
                if (or1 && howMany == 1)
                {
                    return new StickerData(typeCode, "{0}/1".Insert(howMany, req).ColoriseText(posColor), SS.Get("shoalerSticker", req, pluralTypeName, ors) + bonusLabel, 24);
                }
                else
                if (or2 && howMany == 2)
                {
                    return new StickerData(typeCode, "{0}/2".Insert(howMany, req).ColoriseText(posColor), SS.Get("shoalerSticker", req, pluralTypeName, ors) + bonusLabel, 24);
                }
                else
                if (howMany >= req)
                {
                    // Once req is met and plusPrestige exists, progress is shown toward
                    // plusPrestige.min instead of req, turning gold once reached.
                    if (this.plusPrestige == null)
                    {
                        return new StickerData(typeCode, "{0}/{1}".Insert(howMany, req).ColoriseText(posColor), SS.Get("shoalerSticker", req, pluralTypeName, ors) + bonusLabel, 24);
                    }
                    var isExtraShoaling = howMany >= this.plusPrestige.min;
                    var progressLabel = "{0}/{1}".Insert(howMany, this.plusPrestige.min);
                    return new StickerData(typeCode, isExtraShoaling ? progressLabel.ColoriseText(goldColor) : progressLabel, SS.Get("shoalerSticker", req, pluralTypeName, ors) + bonusLabel, 24);
                }
                else
                {
                    // Unmet always uses the plain shoaler type, even when plusPrestige is set, and
                    // appends the not-met line instead of the bonus text.
                    return new StickerData("shoaler", "{0}/{1}".Insert(howMany, req).ColoriseText(negColor), SS.Get("shoalerSticker", req, pluralTypeName, ors) + "\n" + notMet.ColoriseText(negColor), 24);
                }
            }
            // Catalogue view: for example, or1 with req 4 shows "1,4+".
            return new StickerData(typeCode, GetOr() + req + "+", SS.Get("shoalerSticker", req, pluralTypeName, ors) + (this.plusPrestige == null ? string.Empty : SS.Get("shoalerPlusPrestigeSticker", this.plusPrestige.value, this.plusPrestige.min)), 24);
        }

        /// <summary>
        /// Prefix listing the accepted alternative group sizes ahead of req.
        /// </summary>
        private string GetOr()
        {
            if (or1 && or2)
            {
                return "1-2,";
            }
            else
            if (or1)
            {
                return "1,";
            }
            else
            if (or2)
            {
                return "2,";
            }
            return string.Empty;
        }

        public override bool IsFullyMet(ObjectData o)
        {
            return GetBonus(o) == 0;
        }

        public override string GetCauseOfDeath()
        {
            return "shoalerDeath".Get();
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("shoaler".Get());
        }

        /// <summary>
        /// Solitary settings (req up to 1) add no difficulty; any real group need adds 1.
        /// </summary>
        public override int GetDifficulty()
        {
            if (req <= 1)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Adds plusPrestige.value once the same-spec count reaches plusPrestige.min, without
        /// checking req.
        /// </summary>
        public override int GetBonusPrestige(ObjectData o, ObjectSpec spec)
        {
            if (this.plusPrestige == null || o == null)
            {
                return 0;
            }
            var howMany = GetHowMany(o);
            if (howMany >= this.plusPrestige.min)
            {
                return this.plusPrestige.value;
            }
            return 0;
        }
    }

    /// <summary>
    /// Cave counterpart of LikesPlants: same penalty, difficulty curve and prestige rule, using the
    /// cave counters and sticker order 15.
    /// </summary>
    public class LikesCave : CareRequirement
    {
        static float Bonus = -0.2f;
        public PlusPrestige plusPrestige;
        public int value = 1;

        public override float GetBonus(ObjectData o)
        {
            if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesCave, TankData.CountHowManyCave))
            {
                return 0;
            }
            return Bonus;
        }

        public int CalculateReq(ObjectData o)
        {
            return value;
        }

        public int CalculateReq(ObjectSpec spec)
        {
            return value;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return AquascapingSticker("cave", spec, o, CalculateReq, CalculateReq, IsFullyMet, plusPrestige, TankData.CountLikesCave, TankData.CountHowManyCave, 15);
        }

        public override bool IsFullyMet(ObjectData o)
        {
            return this.GetBonus(o) == 0;
        }

        public override string GetCauseOfDeath()
        {
            return "lackOfCaveDeath".Get();
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("searchCaveLover".Get());
        }

        public override int GetDifficulty()
        {
            if (value <= 2)
            {
                return value;
            }

            return Mathf.RoundToInt(1 + Mathf.Pow(value - 1, Parameters.values.aquascapingPrestigePower));
        }

        public override int GetBonusPrestige(ObjectData o, ObjectSpec spec)
        {
            return GetBonusPrestigeAquascaping(o, plusPrestige, TankData.CountLikesCave, TankData.CountHowManyCave);
        }

        public override string GetBonusString(ObjectData o)
        {
            if (!IsFullyMet(o))
            {
                return SS.Get("aquascapingNotMet", "cave");
            }
            return null;
        }
    }

    /// <summary>
    /// Marks the animal itself as a cave providing value, with zero difficulty.
    /// </summary>
    public class IsCave : CareRequirement
    {
        public int value;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return new StickerData("cave", value, SS.Get("isAquascapingSticker", value, "aquacave".Get(), "cave"), 15);
        }

        public override int GetDifficulty()
        {
            return 0;
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("aquacave".Get());
        }
    }

    /// <summary>
    /// Predator that may eat one crustacean tankmate per day. It has no sticker of its own and
    /// describes itself through GetTooltip.
    /// </summary>
    public class CrustaceanEater : CareRequirement, EaterReq
    {
        public float sizeRatio = 0.4f;
        public int min;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown)
        {
            // A min of 0 is shown as 1 in the tooltip.
            return GetStickerEater(o, spec, "crustacean", this.sizeRatio, fullyGrown, min == 0 ? 1 : min);
        }

        public override void PreDaySummary(ObjectData o)
        {
            // An animal that grew today does not eat.
            if (o.animal != null && o.animal.grewToday)
            {
                return;
            }
            // Candidates have a different spec, are animals, did not grow today, and have an
            // eating size no larger than floor(own sizeBeforeFoodAmount × sizeRatio). Their size
            // must be at least min, and their stats must include isCrustacean.
            foreach (var victim in GetTankmatesThatSatisfy(o, otherObj => otherObj.specId != o.specId && otherObj.animal != null && !otherObj.animal.grewToday && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && otherObj.animal.size >= min && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isCrustacean != null)))
            {
                // Each candidate gets its own roll against the eat chance. The first success eats
                // that victim and stops the loop, so at most one animal is eaten per summary.
                if (o.model.RandomRange(0, 1f) < o.model.gameParameters.GetEatChance())
                {
                    o.Do(Events.EatObject, victim);
                    break;
                }
            }
        }

        /// <summary>
        /// Fixed difficulty weight of 1, whatever eater is passed.
        /// </summary>
        public float GetFloatDifficulty(AnimalStats.Eater eater)
        {
            return (1f);
        }

        public bool ChangesWithSize()
        {
            return true;
        }
    }

    /// <summary>
    /// Crustacean marker with a fixed difficulty of 2; it tags the spec both as crustacean and as
    /// invertebrate.
    /// </summary>
    public class IsCrustacean : CareRequirement
    {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {

            return new StickerData("crustacean", null, SS.Get("crustaceanSticker"), 25);
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("crustacean".Get());
            spec.AddSearchTag("invertebrate".Get());
        }

        public override int GetDifficulty()
        {
            return 2;
        }
    }

    /// <summary>
    /// Same daily eating logic as CrustaceanEater, with a difficulty weight of 2.
    /// </summary>
    public class FishEater : CareRequirement, AnimalStats.EaterReq
    {
        public float sizeRatio = 0.4f;
        public bool cannibal;
        public int min;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown)
        {
            return GetStickerEater(o, spec, "fish", this.sizeRatio, fullyGrown, min == 0 ? 1 : min);
        }

        public override void PreDaySummary(ObjectData o)
        {
            if (o.animal != null && o.animal.grewToday)
            {
                return;
            }
            // Victims must also have isFish set and no baby stats; the other criteria match
            // CrustaceanEater.
            foreach (var victim in GetTankmatesThatSatisfy(o, otherObj => otherObj.specId != o.specId && otherObj.animal != null && !otherObj.animal.grewToday && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && otherObj.animal.size >= min && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isFish != null && stat.baby == null)))
            {
                if (o.model.RandomRange(0, 1f) < o.model.gameParameters.GetEatChance())
                {
                    o.Do(Events.EatObject, victim);
                    break;
                }
            }
        }

        public float GetFloatDifficulty(AnimalStats.Eater eater)
        {
            return (2f);
        }

        public bool ChangesWithSize()
        {
            return true;
        }
    }

    /// <summary>
    /// Fish marker: contributes a search tag, no sticker and zero difficulty.
    /// </summary>
    public class IsFish : CareRequirement
    {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            return null;
        }

        public override int GetDifficulty()
        {
            return 0;
        }

        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag("fish".Get());
        }
    }

    public partial class DislikesLights : CareRequirement
    {
        /// <summary>
        /// Supplies a localisation key for this requirement's display name instead of the default
        /// null.
        /// </summary>
        public override string customNameCode
        {
            get
            {
                return "dislikesLightsName";
            }
        }
    }

    /// <summary>
    /// Builds the sticker shared by plant and cave lovers. In the catalogue view (o null) it shows
    /// req in white and treats the need as met; with an object, the colour follows FullyMet. When
    /// plusPrestige exists and the need is met, the type gets a "_plus_prestige" suffix. For a
    /// placed animal, the badge then shows the tank's counted total over plusPrestige.min, gold
    /// once reached: 3 against a min of 5 shows "3/5" in the positive colour.
    /// </summary>
    private static StickerData AquascapingSticker(string type, ObjectSpec spec, ObjectData o, Func<ObjectSpec, int> CalculateReq, Func<ObjectData, int> CalculateReqObject, Func<ObjectData, bool> FullyMet, PlusPrestige plusPrestige, Func<AnimalStats, ObjectData, int> CountTotalReq, Func<AnimalStats, ObjectData, bool, int> CountHowMany, int order)
    {
        int req;
        Color color = Color.white;
        bool capacityMet = true;
        if (o == null)
        {
            req = CalculateReq(spec);
        }
        else
        {
            req = CalculateReqObject(o);
            capacityMet = FullyMet(o);
            color = capacityMet ? posColor : negColor;
        }

        string bonusLabel = string.Empty;
        string label = string.Empty;
        var typeCode = type;
        if ((plusPrestige != null) && capacityMet)
        {
            bonusLabel = SS.Get("likesAquascapingPlusPrestigeSticker", plusPrestige.value, plusPrestige.min, type);
            typeCode = type + "_plus_prestige";
            if (o != null)
            {
                // CountReqHowMany fills both counts from the host tank, but only the second is
                // used here.
                TankData.CountReqHowMany(o.hosting.hostObject, CountTotalReq, CountHowMany, out int howManyCountedTotal, out int howManyCounted);
                if (howManyCounted >= plusPrestige.min)
                {
                    color = goldColor;
                }
                label = "{0}/{1}".Insert(howManyCounted, plusPrestige.min).ColoriseText(color);
            }
            else
            {
                label = req.ToString().ColoriseText(color);
            }
        }
        else
        {
            label = req.ToString().ColoriseText(color);
        }

        // The body ends with the bonus text when met, or with the not-met line otherwise.
        // bonusLabel stays empty when plusPrestige is null.
        return new StickerData(typeCode, label, SS.Get("likesAquascapingSticker", req, SS.Get(GetXLoverCode(type)), type) + (capacityMet ? bonusLabel : "\n" + SS.Get("aquascapingNotMet", type).ColoriseText(negColor)), order);
    }

    /// <summary>
    /// Uses the same threshold as the sticker: plusPrestige.value once the counted total reaches
    /// min, else 0. A null plusPrestige or null object gives 0.
    /// </summary>
    private static int GetBonusPrestigeAquascaping(ObjectData o, PlusPrestige plusPrestige, Func<AnimalStats, ObjectData, int> CountTotalReq, Func<AnimalStats, ObjectData, bool, int> CountHowMany)
    {
        if (plusPrestige == null || o == null)
        {
            return 0;
        }
        TankData.CountReqHowMany(o.hosting.hostObject, CountTotalReq, CountHowMany, out int all, out int howMany);
        if (howMany >= plusPrestige.min)
        {
            return plusPrestige.value;
        }
        return 0;
    }

    /// <summary>
    /// Plant and rock map to fixed keys; any other type becomes "likes" plus the capitalised type,
    /// so "cave" gives "likesCave". Interning lets repeated calls share one string instance.
    /// </summary>
    private static string GetXLoverCode(string type)
    {
        if (type == "plant")
        {
            return "likesPlants";
        }
        else
        if (type == "rock")
        {
            return "likesRocks";
        }
        return string.Intern("likes" + type.CapitaliseFirst());
    }

    /// <summary>
    /// Largest prey size is floor(size × ratio): sizeBeforeFoodAmount 12 with ratio 0.4 gives 4.
    /// </summary>
    public static int MaxEatSize(ObjectData o, float sizeRatio)
    {
        return Mathf.FloorToInt(o.animal.sizeBeforeFoodAmount * sizeRatio);
    }

    /// <summary>
    /// Catalogue variant based on the first growth stage.
    /// </summary>
    static int MaxEatSize(ObjectSpec spec, float sizeRatio)
    {
        return Mathf.FloorToInt(spec.animal.stages[0].GetSizeBeforeFoodAmount() * sizeRatio);
    }

    /// <summary>
    /// Catalogue variant based on the last growth stage, for the fully grown animal.
    /// </summary>
    static int MaxEatSizeFullyGrown(ObjectSpec spec, float sizeRatio)
    {
        return Mathf.FloorToInt(spec.animal.stages[spec.animal.stages.Count - 1].GetSizeBeforeFoodAmount() * sizeRatio);
    }

    /// <summary>
    /// Maps the sign of a bonus delta to the negative colour, the positive colour, or white for
    /// zero.
    /// </summary>
    private static Color Col(float value)
    {
        if (value < 0)
        {
            return negColor;
        }
        else
        if (value > 0)
        {
            return posColor;
        }
        return Color.white;
    }

    /// <summary>
    /// Any exception from the lookup, such as an index it does not hold, returns a fixed fallback
    /// colour.
    /// </summary>
    internal static Color GetColorBySkillNumber(int skillNumberInt)
    {
        try
        {
            return colorBySkillNumber[skillNumberInt];
        }
        catch (Exception)
        {
            return Utility.ColorFromHex(0xcececeffu);
        }
    }
}
