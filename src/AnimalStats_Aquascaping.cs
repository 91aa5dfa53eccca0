/*
 * Defines care requirements that AnimalStats holds: pH messages, aquascaping features, land and
 * perch occupancy, tankmate interactions (biting, plant eating, territory, nibbling, pairing,
 * rocks, stony corals) and a difficulty-only cost. Each class overrides CareRequirement hooks:
 * GetBonus gives a zero or negative bonus, GetSticker builds the info sticker, UpdateSearchTags
 * adds search terms, GetDifficulty scores the requirement and GetCauseOfDeath names the death
 * text. Several IsFullyMet overrides are simply GetBonus(o) == 0, so the bonus is the single
 * source of whether a need is met. Pack-specific effects and stickers are gated on the pack being
 * present in the current model, while search tags are gated on it being installed. The aquascaping
 * "Likes" classes hand their two counting methods as delegates to the host tank and to shared
 * sticker and prestige helpers, which read the matching "Is" and "Likes" values from each
 * AnimalStats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class AnimalStats {
    public partial class Ph : CareRequirement {
        private static float FixedBonus = -0.2f;
        private static float VariableBonus = -3f;

        /// <summary>
        /// These three values are the entries looked up in canLiveIn, and each is also the suffix
        /// of its "search" localisation key.
        /// </summary>
        public static string Acidic = "acidic";
        public static string Neutral = "neutral";
        public static string Alkaline = "alkaline";

        /// <summary>
        /// Each pack adds tags only for the ranges it covers; when both packs are installed, a
        /// species that can live in neutral water has the neutral tag added once from each block.
        /// </summary>
        public override void UpdateSearchTags(ObjectSpec spec) {
            if (ModInfo.IsDLCInstalled(ModInfo.DLCTagFreshwaterFrenzy)) {
                if (canLiveIn.Contains(Acidic)) {
                    spec.AddSearchTag(SS.Get("search" + Acidic));
                }
                if (canLiveIn.Contains(Neutral)) {
                    spec.AddSearchTag(SS.Get("search" + Neutral));
                }
            }
            if (ModInfo.IsDLCInstalled(ModInfo.DLCTagAlkaline)) {
                if (canLiveIn.Contains(Alkaline)) {
                    spec.AddSearchTag(SS.Get("search" + Alkaline));
                }
                if (canLiveIn.Contains(Neutral)) {
                    spec.AddSearchTag(SS.Get("search" + Neutral));
                }
            }
        }

        /// <summary>
        /// Explains an unmet pH need by walking host object, then system node, then system pool; a
        /// missing link at any step gives null, as does a fully met need.
        /// </summary>
        public override string GetBonusString(ObjectData o) {
            if (!IsFullyMet(o)) {
                if (o.hosting.hostObject == null) {
                    return null;
                }
                SystemNode n = o.model.systemManager.GetNode(o.hosting.hostObject);
                if (n == null) {
                    return null;
                }
                SystemPool pool = n.systemPool;
                if (pool == null) {
                    return null;
                }
                // Neutral is tested before the others, so a species listed for both neutral and
                // acidic is told the pool's direction rather than "insufficient acid". A phPower
                // of exactly 0 counts as the alkaline side.
                if (canLiveIn.Contains(Neutral)) {
                    if (pool.phPower >= 0) {
                        return SS.Get("tooMuchAlkaline");
                    } else {
                        return SS.Get("tooMuchAcid");
                    }
                }
                // Acidic and alkaline species get a fixed message without reading the pool's
                // value.
                if (canLiveIn.Contains(Acidic)) {
                    return SS.Get("insufficientAcid");
                }
                if (canLiveIn.Contains(Alkaline)) {
                    return SS.Get("insufficientAlkaline");
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Base for traits that mark an object as providing an aquascaping feature; it has no bonus of
    /// its own and its difficulty is 0.
    /// </summary>
    public abstract class IsAquascaping : CareRequirement {
        /// <summary>
        /// How much of the feature this object supplies; it is shown as "+value" on the sticker and
        /// is what the matching Likes class counts.
        /// </summary>
        public int value = 1;

        protected abstract string type { get; }
        protected abstract int order { get; }
        protected abstract string dlc { get; }

        /// <summary>
        /// Returns no sticker when the pack is absent from the running model, so a save without the
        /// pack shows nothing.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (!ModelThread.model.IsDLCPresent(dlc)) {
                return null;
            }
            return new StickerData(type, "+" + value, SS.Get("isAquascapingSticker", value, SS.Get("aqua" + type), type), order);
        }

        public override int GetDifficulty() {
            return 0;
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            if (ModInfo.IsDLCInstalled(dlc)) {
                spec.AddSearchTag(SS.Get("aqua" + type));
            }
        }
    }

    /// <summary>
    /// Base for needs where an animal wants a feature in its tank; a subclass supplies the feature
    /// type, the pack, the penalty and the two counting methods passed to the tank check.
    /// </summary>
    public abstract class LikesAquascaping : CareRequirement {
        /// <summary>
        /// Amount of the feature the animal wants; it drives both the requirement shown on the
        /// sticker and the difficulty curve.
        /// </summary>
        public int value = 1;
        public PlusPrestige plusPrestige;

        protected abstract string type { get; }
        protected abstract int order { get; }
        protected abstract string dlc { get; }
        protected abstract float bonus { get; }

        public abstract int CountLikesAquascaping(AnimalStats stats, ObjectData o);
        public abstract int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first);

        /// <summary>
        /// Returns 0 when the pack is absent or the host tank reports the feature satisfied from
        /// the two counters; otherwise returns the subclass penalty. An animal with no host gets
        /// the penalty whenever the pack is present.
        /// </summary>
        public override float GetBonus(ObjectData o) {
            if (!o.model.IsDLCPresent(dlc)) {
                return 0;
            }
            if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(CountLikesAquascaping, CountHowManyAquascaping)) {
                return 0;
            }
            return bonus;
        }

        /// <summary>
        /// Both overloads ignore their argument and return value; the two forms exist so each can
        /// be passed as a delegate to AquascapingSticker.
        /// </summary>
        public int CalculateReq(ObjectData o) {
            return value;
        }

        public int CalculateReq(ObjectSpec spec) {
            return value;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (!ModelThread.model.IsDLCPresent(dlc)) {
                return null;
            }
            return AquascapingSticker(type, spec, o, CalculateReq, CalculateReq, IsFullyMet, plusPrestige, CountLikesAquascaping, CountHowManyAquascaping, order);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("lackOfDeath" + type);
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            if (ModInfo.IsDLCInstalled(dlc)) {
                spec.AddSearchTag(SS.Get("searchLikes" + type));
            }
        }

        /// <summary>
        /// Up to 2 the difficulty equals value; above that it grows as a power of value minus one.
        /// With value 3: power 1 gives round(1 + 2) = 3, power 2 gives round(1 + 4) = 5.
        /// </summary>
        public override int GetDifficulty() {
            if (value <= 2) {
                return value;
            }
            return Mathf.RoundToInt(1 + Mathf.Pow(value - 1, Parameters.values.aquascapingPrestigePower));
        }

        /// <summary>
        /// Prestige comes from the shared aquascaping helper, fed with plusPrestige and the same
        /// counters the bonus uses.
        /// </summary>
        public override int GetBonusPrestige(ObjectData o, ObjectSpec spec) {
            return GetBonusPrestigeAquascaping(o, plusPrestige, CountLikesAquascaping, CountHowManyAquascaping);
        }

        /// <summary>
        /// Any unmet state, including the penalty applied for lacking a host, yields the generic
        /// aquascaping message for this feature type.
        /// </summary>
        public override string GetBonusString(ObjectData o) {
            if (!IsFullyMet(o)) {
                return SS.Get("aquascapingNotMet", type);
            }
            return null;
        }
    }

    // FRESHWATER FRENZY

    public class IsBogwood : IsAquascaping {
        /// <summary>
        /// Shared with LikesBogwood so both sides use the same key for stickers, tags and tank
        /// counting.
        /// </summary>
        public static string Type = "bogwood";
        public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;

        protected override string type { get { return Type; } }
        /// <summary>
        /// Passed as the sticker order argument; Is features use 45 to 53 and Likes features 17 to
        /// 21.
        /// </summary>
        protected override int order { get { return 45; } }
        protected override string dlc { get { return Dlc; } }
    }
    public class LikesBogwood : LikesAquascaping {
        protected override string type { get { return IsBogwood.Type; } }
        protected override int order { get { return 17; } }
        protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
        protected override float bonus { get { return -0.2f; } }

        /// <summary>
        /// Both counters delegate to static versions so the same logic can be reached without an
        /// instance.
        /// </summary>
        public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first) {
            return CountHowManyBogwood(stats, o, first);
        }

        public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
            return CountLikesBogwood(stats, o);
        }

        /// <summary>
        /// Reads only stats: the isBogwood value, or 0 when stats or that trait is null. o and
        /// first are accepted to match the delegate shape.
        /// </summary>
        public static int CountHowManyBogwood(AnimalStats stats, ObjectData o, bool first) {
            if (stats != null && stats.isBogwood != null) {
                return stats.isBogwood.value;
            }
            return 0;
        }

        /// <summary>
        /// Returns how much bogwood this animal wants, or 0 when it has no such need.
        /// </summary>
        public static int CountLikesBogwood(AnimalStats stats, ObjectData o) {
            if (stats != null && stats.likesBogwood != null) {
                return stats.likesBogwood.value;
            }
            return 0;
        }
    }
    public class IsFloatingCover : IsAquascaping {
        public static string Type = "floatingCover";
        public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;

        protected override string type { get { return Type; } }
        protected override int order { get { return 47; } }
        protected override string dlc { get { return Dlc; } }
    }
    public class LikesFloatingCover : LikesAquascaping {
        protected override string type { get { return IsFloatingCover.Type; } }
        protected override int order { get { return 18; } }
        protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
        protected override float bonus { get { return -0.2f; } }

        public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first) {
            return CountHowMany(stats, o, first);
        }

        public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
            return CountLikes(stats, o);
        }

        /// <summary>
        /// Same pattern as the bogwood counters: the isFloatingCover value or 0, ignoring o and
        /// first.
        /// </summary>
        public static int CountHowMany(AnimalStats stats, ObjectData o, bool first) {
            if (stats != null && stats.isFloatingCover != null) {
                return stats.isFloatingCover.value;
            }
            return 0;
        }

        public static int CountLikes(AnimalStats stats, ObjectData o) {
            if (stats != null && stats.likesFloatingCover != null) {
                return stats.likesFloatingCover.value;
            }
            return 0;
        }
    }
    public class IsFluffyFoliage : IsAquascaping {
        public static string Type = "fluffyFoliage";
        public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;

        protected override string type { get { return Type; } }
        protected override int order { get { return 49; } }
        protected override string dlc { get { return Dlc; } }
    }
    public class LikesFluffyFoliage : LikesAquascaping {
        protected override string type { get { return IsFluffyFoliage.Type; } }
        protected override int order { get { return 19; } }
        protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
        protected override float bonus { get { return -0.2f; } }

        public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first) {
            return CountHowMany(stats, o, first);
        }

        public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
            return CountLikes(stats, o);
        }

        /// <summary>
        /// Returns the isFluffyFoliage value, or 0 when stats or the trait is null.
        /// </summary>
        public static int CountHowMany(AnimalStats stats, ObjectData o, bool first) {
            if (stats != null && stats.isFluffyFoliage != null) {
                return stats.isFluffyFoliage.value;
            }
            return 0;
        }

        public static int CountLikes(AnimalStats stats, ObjectData o) {
            if (stats != null && stats.likesFluffyFoliage != null) {
                return stats.likesFluffyFoliage.value;
            }
            return 0;
        }
    }
    public class IsFlatSurface : IsAquascaping {
        public static string Type = "flatSurface";
        public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;

        protected override string type { get { return Type; } }
        protected override int order { get { return 51; } }
        protected override string dlc { get { return Dlc; } }
    }
    public class LikesFlatSurface : LikesAquascaping {
        protected override string type { get { return IsFlatSurface.Type; } }
        protected override int order { get { return 20; } }
        protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
        protected override float bonus { get { return -0.2f; } }

        public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first) {
            return CountHowMany(stats, o, first);
        }

        public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
            return CountLikes(stats, o);
        }

        /// <summary>
        /// Returns the isFlatSurface value, or 0 when stats or the trait is null.
        /// </summary>
        public static int CountHowMany(AnimalStats stats, ObjectData o, bool first) {
            if (stats != null && stats.isFlatSurface != null) {
                return stats.isFlatSurface.value;
            }
            return 0;
        }

        public static int CountLikes(AnimalStats stats, ObjectData o) {
            if (stats != null && stats.likesFlatSurface != null) {
                return stats.likesFlatSurface.value;
            }
            return 0;
        }
    }
    public class IsVerticalSurface : IsAquascaping {
        public static string Type = "verticalSurface";
        public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;

        protected override string type { get { return Type; } }
        protected override int order { get { return 53; } }
        protected override string dlc { get { return Dlc; } }
    }
    public class LikesVerticalSurface : LikesAquascaping {
        protected override string type { get { return IsVerticalSurface.Type; } }
        protected override int order { get { return 21; } }
        protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
        protected override float bonus { get { return -0.2f; } }

        public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o, bool first) {
            return CountHowMany(stats, o, first);
        }

        public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
            return CountLikes(stats, o);
        }

        /// <summary>
        /// Returns the isVerticalSurface value, or 0 when stats or the trait is null.
        /// </summary>
        public static int CountHowMany(AnimalStats stats, ObjectData o, bool first) {
            if (stats != null && stats.isVerticalSurface != null) {
                return stats.isVerticalSurface.value;
            }
            return 0;
        }

        public static int CountLikes(AnimalStats stats, ObjectData o) {
            if (stats != null && stats.likesVerticalSurface != null) {
                return stats.likesVerticalSurface.value;
            }
            return 0;
        }
    }

    /// <summary>
    /// Requirement for animals that take up land area in their tank; the penalty grows as the
    /// tank's land is overused.
    /// </summary>
    public class OccupiesLand : CareRequirement {
        public static float SizeMultiplier = 0.5f;

        /// <summary>
        /// Land units this animal takes; it is shown on the sticker and drives difficulty.
        /// </summary>
        public int value;
        /// <summary>
        /// When false, the spec sticker appends the half-size-in-water note.
        /// </summary>
        public bool occupyFullSizeInWater;

        /// <summary>
        /// Overuse ratio minus one, clamped to 0..1, scales Bonus. With capacity 10: usage 10 or
        /// less gives 0, usage 15 gives 0.5 × Bonus, usage 20 or more gives the full Bonus. A
        /// positive usage with capacity 0 divides to infinity, which clamps to 1.
        /// </summary>
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null || o.hosting.hostObject.tank == null) {
                return 0;
            }
            int capacity = o.hosting.hostObject.GetSpec().tank.GetLandCapacity(o.model, o.hosting.hostObject);
            return Mathf.Clamp01((o.hosting.hostObject.tank.GetLandUsageOfAllChildren() / (float)capacity) - 1) * Bonus;
        }

        /// <summary>
        /// Without land support in the model there is no sticker. With no object (a spec view) it
        /// shows the fixed value; with an object the shared helper shows it only while the land
        /// penalty applies.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (!ModelThread.model.IsLandPresent()) {
                return null;
            }
            if (o == null) {
                return new StickerData("land", value, SS.Get("occupiesLandSticker", value) + (!occupyFullSizeInWater ? SS.Get("landHalfWaterSize") : string.Empty), 6);
            }
            return GetStickerShowNegOnly(o, "land", Show, ShowIf, "occupiesLandSticker", value.ToString(), 6);
        }

        private string Show(ObjectData o) {
            // Colours the value only while a penalty applies; a null colour leaves it uncoloured.
            return value.ToString().SetColor(GetBonus(o) != 0 ? "FF614CFF" : null);
        }

        public bool ShowIf(ObjectData o) {
            return GetBonus(o) != 0;
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            if (ModInfo.IsLandDLCInstalled()) {
                spec.AddSearchTag(SS.Get("searchLand"));
            }
        }

        public override int GetDifficulty() {
            // Twice value raised to the configured power, rounded; value 1 always gives 2 whatever
            // the power.
            return Mathf.RoundToInt(Mathf.Pow(value, Parameters.values.occupiesLandPrestigePower) * 2);
        }

        public override string GetCauseOfDeath() {
            return SS.Get("occupiesLandDeath");
        }
    }
    /// <summary>
    /// Perch counterpart of OccupiesLand; here it only provides a sticker, a search tag and a
    /// difficulty, using the land difficulty power.
    /// </summary>
    public class OccupiesPerch : CareRequirement {
        public static float SizeMultiplier = 0.5f;

        public int value;
        public bool occupyFullSizeInWater;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (!ModelThread.model.IsPerchPresent()) {
                return null;
            }
            return new StickerData("perch", value, SS.Get("occupiesPerchSticker", value) + (!occupyFullSizeInWater ? SS.Get("landHalfWaterSize") : string.Empty), 6.5f);
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            if (ModInfo.IsPerchDLCInstalled()) {
                spec.AddSearchTag(SS.Get("searchPerch"));
            }
        }

        public override int GetDifficulty() {
            return Mathf.RoundToInt(Mathf.Pow(value, Parameters.values.occupiesLandPrestigePower) * 2);
        }
    }

    public class Biter : CareRequirement {
        private static float Bonus = -0.08f;

        public int minSize;

        /// <summary>
        /// Applied to another animal: that animal is penalised if it is at least minSize, of a
        /// different spec and has AnimalStats, unless it has heavy armour. Same-spec tankmates and
        /// objects without stats are never bitten.
        /// </summary>
        public override float GetBonusOnOther(ObjectData o, ObjectData other) {
            AnimalStats stats = other.Get<AnimalStats>(Events.GetAnimalStats);
            if (other.animal.size >= minSize && other.specId != o.specId && stats != null) {
                if (stats.armored == null || !stats.armored.heavy) {
                    return Bonus;
                }
            }
            return 0;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // A minSize of 0 leaves out the size clause from the sticker text.
            return new StickerData("biter", null, SS.Get("biterSticker", minSize == 0 ? string.Empty : SS.Get("biterStickerMinSize", minSize)), 53);
        }

        public override int GetDifficulty() {
            return 2;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("biterDeath");
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("biterSearch"));
        }
    }
    /// <summary>
    /// Animals that may eat plants in the tank; value weights how strongly each one counts toward
    /// the daily death chance.
    /// </summary>
    public class PlantDestroyer : CareRequirement {
        public int value = 1;

        /// <summary>
        /// The spec view shows value only when above 1. The object view shows the current death
        /// chance in the negative colour when it is positive, and lists destroyer and plant totals
        /// in the text.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (o == null) {
                return new StickerData("plantDestroyer", value > 1 ? value.ToString() : null, SS.Get("plantDestroyerSticker") + (value > 1 ? SS.Get("plantDestroyerHeavy", value) : string.Empty), 54);
            }
            int plantDestroyers = GetNumberOfPlantDestroyers(GetOtherHostedObjects(o));
            int plants = GetNumberOfPlants(GetOtherHostedObjects(o));
            int perc = CalculatePlantDeathChance(plantDestroyers, plants);
            return new StickerData("plantDestroyer", perc > 0 ? (perc + "%").ColoriseText(negColor) : value > 1 ? value.ToString() : null, SS.Get("plantDestroyerSticker") + (value > 1 ? SS.Get("plantDestroyerHeavy", value) : string.Empty) + SS.Get("plantDestroyerStickerObject", plantDestroyers, plants, CalculatePlantDeathChance(plantDestroyers, plants)), 54);
        }

        /// <summary>
        /// Computes the chance from everything hosted on a given host, for callers that start from
        /// the tank rather than an animal.
        /// </summary>
        public static int CalculatePlantDeathChanceHost(ObjectData host) {
            int plantDestroyers = GetNumberOfPlantDestroyers(host.hosting.GetObjectsHostedOnMe());
            int plants = GetNumberOfPlants(host.hosting.GetObjectsHostedOnMe());
            return CalculatePlantDeathChance(plantDestroyers, plants);
        }

        /// <summary>
        /// With no plants the chance is 0. Otherwise ceil(ratio × destroyers / plants + add),
        /// clamped to 0..100. With ratio 20, add 5, destroyers 1 and plants 4: 20 × 1 / 4 + 5 =
        /// 10%.
        /// </summary>
        private static int CalculatePlantDeathChance(int plantDestroyers, int plants) {
            if (plants == 0) {
                return 0;
            }
            return Mathf.Clamp(Mathf.CeilToInt(Parameters.values.ratioPlantDestroyChance * plantDestroyers / plants + Parameters.values.addPlantDestroyChance), 0, 100);
        }

        public override int GetDifficulty() {
            // Integer halving rounded up: value 1 or 2 gives 1, value 3 gives 2.
            return (value + 1) / 2;
        }

        /// <summary>
        /// Sums plantDestroyer values rather than counting objects, so one animal with value 3
        /// counts as three.
        /// </summary>
        private static int GetNumberOfPlantDestroyers(IEnumerable<ObjectData> others) {
            return others.Sum(otherObj => otherObj.CheckSatisfiesReturn<int>(stat => stat.plantDestroyer != null ? stat.plantDestroyer.value : 0));
        }

        /// <summary>
        /// Likewise sums isPlant values, so the count is a plant weight, not an object count.
        /// </summary>
        private static int GetNumberOfPlants(IEnumerable<ObjectData> others) {
            return others.Sum(otherObj => otherObj.CheckSatisfiesReturn<int>(stat => stat.isPlant != null ? stat.isPlant.value : 0));
        }

        /// <summary>
        /// Daily roll that may remove one plant; it does nothing while care requirements are
        /// disabled.
        /// </summary>
        public override void PreDaySummary(ObjectData o) {
            if (IsCareRequirementsDisabled()) {
                return;
            }

            int plantDestroyers = GetNumberOfPlantDestroyers(GetOtherHostedObjects(o));

            // numPlants counts plant objects for choosing a victim, while totalPlantWeight sums
            // their values and feeds the chance.
            int numPlants = 0;
            int totalPlantWeight = 0;
            foreach (ObjectData otherObj in GetOtherHostedObjects(o)) {
                AnimalStats stat = otherObj.Get<AnimalStats>(Events.GetAnimalStats);
                if (stat != null && stat.isPlant != null) {
                    numPlants++;
                    totalPlantWeight += stat.isPlant.value;
                }
            }

            // A roll below the chance picks one plant object by index among those with isPlant,
            // logs its destruction naming this animal, then removes it; at most one plant goes per
            // call.
            if (o.model.RandomRange(0, 100) < CalculatePlantDeathChance(plantDestroyers, totalPlantWeight)) {
                int index = o.model.RandomRange(0, numPlants);
                ObjectData plant = GetOtherHostedObjects(o).Where(otherObj => otherObj.CheckSatisfies(stat => stat.isPlant != null)).ElementAt(index);
                o.model.playerData.logManager.LogDestruction(plant, SS.Get("eatenDeath", o.name));
                o.model.RemoveObject(plant);
            }
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("plantDestroyerSearch"));
        }
    }
    /// <summary>
    /// Penalises an animal when same-species or listed tankmates fill too much of the tank by size.
    /// </summary>
    public class Territorial : CareRequirement {
        private static float Bonus = -0.4f;

        /// <summary>
        /// Largest allowed percentage of tank volume, 50 unless set; includeSpecs lists further
        /// specs that count as the same kind.
        /// </summary>
        public int value = 50;
        public HashSet<string> includeSpecs;

        /// <summary>
        /// No host gives 0. A lone counted tankmate is exempt; otherwise exceeding the limit gives
        /// the fixed penalty.
        /// </summary>
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                return 0;
            }
            int number;
            int percentage = GetPercentage(o, out number);
            if (number != 1 && percentage > value) {
                return Bonus;
            }
            return 0;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (o == null) {
                return new StickerData("territorial", "{0}%".Insert(value), SS.Get("territorialSticker", SS.Get(spec.GetModifiedId()), value), 55);
            }
            return GetStickerShowNegOnly(o, "territorial", Show, ShowIf, "territorialSticker", SS.Get(o.GetModifiedId()), value.ToString(), 55);
        }

        /// <summary>
        /// Sums the size of matching tankmates and returns it as an integer percentage of tank
        /// volume, truncated. With volume 200 and two matches of size 60: 100 × 120 / 200 = 60%,
        /// above the default 50.
        /// </summary>
        private int GetPercentage(ObjectData o, out int number) {
            IEnumerable<ObjectData> tankmates = GetTankmatesThatSatisfy(o, other => other.animal != null && IsSame(o, other));
            int sum = tankmates.Sum(other => other.animal.size);
            number = tankmates.Count();
            return 100 * sum / o.hosting.hostObject.tank.GetVolume();
        }

        private bool IsSame(ObjectData o, ObjectData other) {
            return other.specId == o.specId || (includeSpecs != null && includeSpecs.Contains(other.specId));
        }

        private string Show(ObjectData o) {
            int number;
            int percentage = GetPercentage(o, out number);
            // Shows current over allowed percentage, coloured positive under the same conditions
            // in which GetBonus returns 0.
            return "{0}/{1}%".Insert(percentage, value).ColoriseText(number == 1 || percentage <= value ? posColor : negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) {
            return GetBonus(o) == Bonus;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("territorialDeath");
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("territorialSearch"));
        }

    }
    /// <summary>
    /// Penalised once per tankmate that is a nibbler: three nibblers give 3 × -0.2 = -0.6.
    /// </summary>
    public class Nibbleable : CareRequirement {
        private static float Bonus = -0.2f;

        public override float GetBonus(ObjectData o) {
            return GetHowMany(o) * Bonus;
        }

        public int GetHowMany(ObjectData o) {
            return CountTankmatesThatSatisfy(o, stat => stat.nibbler != null);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "nibbleable", Show, ShowIf, "nibbleableSticker", 58);
        }

        private string Show(ObjectData o) {
            return GetHowMany(o).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) {
            return GetBonus(o) != 0;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("nibbleableDeath");
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("nibbleableSearch"));
        }
    }
    /// <summary>
    /// Marker trait with no penalty of its own; Nibbleable counts animals that have it.
    /// </summary>
    public class Nibbler : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("nibbler", null, SS.Get("nibblerSticker"), 59);
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("nibbler"));
        }
    }
    /// <summary>
    /// Penalises an odd count of same-spec tankmates: 3 gives the penalty, while 0 or 2 do not.
    /// </summary>
    public class PairsOnly : CareRequirement {
        private static float Bonus = -0.2f;

        public override float GetBonus(ObjectData o) {
            if ((GetHowMany(o) % 2) == 1) {
                return Bonus;
            }
            return 0;
        }

        public int GetHowMany(ObjectData o) {
            return CountTankmatesThatSatisfy(o, other => other.specId == o.specId);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "pairsOnly", Show, ShowIf, "pairsOnlySticker", 60);
        }

        private string Show(ObjectData o) {
            return GetHowMany(o).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) {
            return GetBonus(o) == Bonus;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("pairsOnlyDeath");
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("pairsOnlySearch"));
        }
    }
    /// <summary>
    /// Penalty scales with the summed isRock values of other hosted objects, so a rock with value 3
    /// gives 3 × -0.1 = -0.3.
    /// </summary>
    public class DislikesRocks : CareRequirement {
        private static float Bonus = -0.1f;

        public override float GetBonus(ObjectData o) {
            return GetHowMany(o) * Bonus;
        }

        public int GetHowMany(ObjectData o) {
            return GetOtherHostedObjects(o).Sum(otherObj => otherObj.CheckSatisfiesReturn<int>(stat => stat.isRock != null ? stat.isRock.value : 0));
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "dislikesRocks", Show, ShowIf, "dislikesRocksSticker", 61);
        }

        private string Show(ObjectData o) {
            return GetHowMany(o).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) {
            return GetBonus(o) != 0;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("dislikesRocksDeath");
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("dislikesRocksSearch"));
        }
    }
    /// <summary>
    /// Counts stony coral objects one each, whatever their values, at -0.1 per coral.
    /// </summary>
    public class DislikesStonyCorals : CareRequirement {
        private static float Bonus = -0.1f;

        public override float GetBonus(ObjectData o) {
            return GetHowMany(o) * Bonus;
        }

        public int GetHowMany(ObjectData o) {
            return GetOtherHostedObjects(o).Count(otherObj => otherObj.CheckSatisfiesReturn<bool>(stat => stat.isStonyCoral != null));
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "dislikesStonyCorals", Show, ShowIf, "dislikesStonyCoralsSticker", 62);
        }

        private string Show(ObjectData o) {
            return GetHowMany(o).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) {
            return GetBonus(o) != 0;
        }

        public override string GetCauseOfDeath() {
            return SS.Get("dislikesStonyCoralsDeath");
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("dislikesStonyCoralsSearch"));
        }
    }

    /// <summary>
    /// Only adds value to difficulty; it has no bonus, sticker or tag here.
    /// </summary>
    public class Expensive : CareRequirement {
        public int value;

        public override int GetDifficulty() {
            return value;
        }
    }
}
