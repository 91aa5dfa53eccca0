/*
 * Works out when animals may breed, how pregnancies run, and how bred young fare. The Breeder
 * conditions (water quality, lone pair, group, open space, free perch and free land) share one
 * shape. Each has an IsReady test, a GetTooltip that gives spec text when no object is passed,
 * gives nothing while daysUntilCanBreed is above zero, and otherwise gives a positive or negative
 * bullet. Each EndHere is true once the cooldown is zero but the test fails. LiveBearer counts a
 * pregnancy down through the autoBreedingData.pregnant field, which it shares with SetPregnant,
 * SetNotPregnant and the tooltip. The remaining care requirements turn hybrid data, brood size,
 * parents, predators and companions into stickers and bonuses, and Baby thins the brood each day
 * from the animal's health.
 */
using System;
using System.Linq;
using System.Text;
using InfoBubbleComponents;
using Newtonsoft.Json;
using UnityEngine;

public partial class AnimalStats
{
    public partial class Breeder : CareRequirement
    {
        public partial class NeedsWQ
        {
            /// <summary>
            /// With no object this shows the required percentage in the water-quality colour. For a
            /// live animal the current reading from GetCount is set against value, so a reading of
            /// 72 against 80 gives the NotMet line in negColor.
            /// </summary>
            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingWQSpec", (value + "%").ColoriseText(WaterQuality.WaterQualityColor)));
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0)
                    return string.Empty;
                int wq = GetCount(o);
                if (wq >= value)
                    return Utility.NewLineBulletPoint(SS.Get("breedingWQ", wq, value + "%").ColoriseText(posColor));
                else
                    return Utility.NewLineBulletPoint(SS.Get("breedingWQNotMet", wq, value + "%").ColoriseText(negColor));
            }

            /// <summary>
            /// The null check comes first, so a null object gives false without reaching o.animal.
            /// A pending cooldown also gives false, because only an animal that could breed now is
            /// stopped by a failed condition.
            /// </summary>
            internal bool EndHere(ObjectData o)
            {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Ready only when no other fish except its mate shares the tank.
        /// </summary>
        public class LonePair
        {
            /// <summary>
            /// Any other animal whose stats set isFish, other than o itself and the mate recorded
            /// in mateUID, blocks breeding. Animals without isFish and objects without an animal
            /// are ignored, and an empty host counts as ready.
            /// </summary>
            public bool IsReady(ObjectData o)
            {
                return GetOtherHostedObjects(o).FirstOrDefault(other => other.animal != null && other != o && (other.uid != o.animal.autoBreedingData.mateUID) && CheckSatisfies(other, stats => stats.isFish != null)) == null;
            }

            /// <summary>
            /// The ready and not-ready lines take no numbers, so only the colour and wording
            /// change.
            /// </summary>
            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingLonePairSpec"));

                if (o.animal.autoBreedingData.daysUntilCanBreed > 0)
                    return string.Empty;

                if (IsReady(o))
                    return Utility.NewLineBulletPoint(SS.Get("breedingLonePair").ColoriseText(posColor));
                else
                    return Utility.NewLineBulletPoint(SS.Get("breedingLonePairNotMet").ColoriseText(negColor));
            }

            /// <summary>
            /// This follows the same rule as the other conditions: false for null or during
            /// cooldown, and true only when the lone-pair test fails.
            /// </summary>
            internal bool EndHere(ObjectData o)
            {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Class to store the group criteria.
        /// </summary>
        public class Group
        {
            /// <summary>
            /// This is the smallest number of matching adults needed on the host. Since GetCount
            /// includes o itself, a min of 2 needs one other adult besides o.
            /// </summary>
            public int min;

            public bool IsReady(ObjectData o)
            {
                return GetCount(o) >= min;
            }

            /// <summary>
            /// This counts over the host's full list of hosted objects rather than
            /// GetOtherHostedObjects, so o itself is counted when it is fully grown. For example, o
            /// plus two adults of the same spec gives 3, which meets a min of 3.
            /// </summary>
            public int GetCount(ObjectData o)
            {
                return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(Same(o));
            }

            /// <summary>
            /// The predicate captures o's specId. Juveniles of the same spec fail IsFullyGrown and
            /// are left out of the count.
            /// </summary>
            public static Func<ObjectData, bool> Same
              (ObjectData o)
            {
                return child => child.specId == o.specId && child.animal.IsFullyGrown();
            }

            /// <summary>
            /// The count is shown next to min in both the met and not-met lines, for example "needs
            /// 3, has 2".
            /// </summary>
            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingGroupSpec", min));

                int number = GetCount(o);
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0)
                    return string.Empty;
                if (IsReady(o))
                    return Utility.NewLineBulletPoint(SS.Get("breedingGroup", min, number).ColoriseText(posColor));
                else
                    return Utility.NewLineBulletPoint(SS.Get("breedingGroupNotMet", min, number).ColoriseText(negColor));
            }

            /// <summary>
            /// The group condition ends breeding here only for a real, off-cooldown animal with too
            /// few same-spec adults.
            /// </summary>
            internal bool EndHere(ObjectData o)
            {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Class to store the open space requirement.
        /// </summary>
        public class OpenSpace
        {
            /// <summary>
            /// This is the open-space amount passed to AnimalStats.OpenSpace.IsOpenSpaceHost, which
            /// tests it against o's host.
            /// </summary>
            public int value;

            public bool IsReady(ObjectData o)
            {
                return AnimalStats.OpenSpace.IsOpenSpaceHost(o.hosting.hostObject, value);
            }

            /// <summary>
            /// This gives the same answer as IsReady, through the static helper used by GetTooltip.
            /// </summary>
            private static bool IsOpenSpace(ObjectData o, int value)
            {
                return AnimalStats.OpenSpace.IsOpenSpaceHost(o.hosting.hostObject, value);
            }

            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingNeedsOpenSpaceSpec", value));

                if (o.animal.autoBreedingData.daysUntilCanBreed > 0)
                    return string.Empty;

                if (IsOpenSpace(o, value))
                    return Utility.NewLineBulletPoint(SS.Get("breedingNeedsOpenSpace", value).ColoriseText(posColor));
                else
                    return Utility.NewLineBulletPoint(SS.Get("breedingNeedsOpenSpaceNotMet", value).ColoriseText(negColor));
            }

            /// <summary>
            /// This is true only when the cooldown is over and the host fails the open-space test.
            /// </summary>
            internal bool EndHere(ObjectData o)
            {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Class to store the perch space requirements.
        /// </summary>
        public class FreePerchCapacity
        {
            /// <summary>
            /// This is the smallest number of free perch points the host must keep for breeding to
            /// go ahead.
            /// </summary>
            public int value;

            public bool IsReady(ObjectData o)
            {
                return GetCount(o) >= value;
            }

            /// <summary>
            /// Free perches are the host spec's perch capacity for this model minus the points
            /// already taken. For example, a capacity of 6 with 4 occupied leaves 2, which fails a
            /// value of 3. If more points are taken than the capacity allows, the result is
            /// negative and fails too.
            /// </summary>
            public int GetCount(ObjectData o)
            {
                int used = o.hosting.hostObject.tank.GetPerchPointsOccupied();
                return o.hosting.hostObject.GetSpec().tank.GetPerchCapacity(o.model) - used;
            }

            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingPerchSpec", value));

                if (o.animal.autoBreedingData.daysUntilCanBreed > 0)
                    return string.Empty;

                // The free count is worked out only after the cooldown check, and it is shown next
                // to the required value.
                int quantity = GetCount(o);
                if (quantity >= value)
                    return Utility.NewLineBulletPoint(SS.Get("breedingPerch", quantity, value).ColoriseText(posColor));
                else
                    return Utility.NewLineBulletPoint(SS.Get("breedingPerchNotMet", quantity, value).ColoriseText(negColor));
            }

            internal bool EndHere(ObjectData o)
            {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Class to store the land space requirements.
        /// </summary>
        public class FreeLandCapacity
        {
            /// <summary>
            /// This is the smallest free land capacity the host must keep for breeding.
            /// </summary>
            public int value;

            public bool IsReady(ObjectData o)
            {
                return GetCount(o) >= value;
            }

            /// <summary>
            /// Land capacity depends on both the model and the host object itself. The land already
            /// used by every child of the host is subtracted, so a capacity of 10 with 7 used
            /// leaves 3.
            /// </summary>
            public int GetCount(ObjectData o)
            {
                int used = o.hosting.hostObject.tank.GetLandUsageOfAllChildren();
                return o.hosting.hostObject.GetSpec().tank.GetLandCapacity(o.model, o.hosting.hostObject) - used;
            }

            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingLandSpec", value));

                if (o.animal.autoBreedingData.daysUntilCanBreed > 0)
                    return string.Empty;

                int quantity = GetCount(o);
                if (quantity >= value)
                    return Utility.NewLineBulletPoint(SS.Get("breedingLand", quantity, value).ColoriseText(posColor));
                else
                    return Utility.NewLineBulletPoint(SS.Get("breedingLandNotMet", quantity, value).ColoriseText(negColor));
            }

            /// <summary>
            /// This ends breeding here when the cooldown is over and too little land is free.
            /// </summary>
            internal bool EndHere(ObjectData o)
            {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Handles requirements for a live bearer.
        /// </summary>
        public class LiveBearer
        {
            /// <summary>
            /// This is the countdown start written into autoBreedingData.pregnant when a pregnancy
            /// begins.
            /// </summary>
            public int gestationDays;
            /// <summary>
            /// When set, SetPregnant ties the mother to a matching aquascaping object on her host.
            /// Load clears it when the breeder has no FindLocation.
            /// </summary>
            public bool motherLockedToLocation;

            /// <summary>
            /// Waits until giving birth by decrementing the days until birth.
            /// </summary>
            /// <returns>Returns true if giving birth.</returns>
            public bool WaitPregnant(ObjectData o)
            {
                // The pregnant counter reads as follows: 0 means not pregnant, above 1 means days
                // still to wait, and 1 means due.
                if (o.animal.autoBreedingData.pregnant == 0)
                {
                    Debug.LogError("Error: {0}. GiveBirth() called but wasn't pregnant.".Insert(o.ToString()));
                    return false;
                }
                else if (o.animal.autoBreedingData.pregnant > 1)
                {
                    // Each waiting call takes off a day and then rolls for loss. With
                    // gestationDays 3 the calls go 3 to 2 (false), then 2 to 1 (false), and the
                    // third call returns true without any change. The roll applies only to animals
                    // that are neither quest items nor marked cannotDie. A loss sets the counter
                    // to 0 and logs the animal's worst problem.
                    o.animal.autoBreedingData.pregnant--;
                    float lossChance = GetPregnantLossChance(o);
                    if (o.model.RandomRange(0f, 1f) < lossChance && !o.questItem && !o.animal.cannotDie)
                    {
                        o.animal.autoBreedingData.pregnant = 0;
                        o.model.playerData.logManager.LogPregnancyLoss(o, o.animal.GetWorstProblem());
                    }
                    return false;
                }
                // At 1 the counter is left alone, so repeated calls keep returning true until
                // something resets it, such as SetNotPregnant.
                return true;

            }

            /// <summary>
            /// The chance is zero at full health and rises as health falls, scaled by the global
            /// death chance plus 0.2 and by a parameter multiplier, then clamped to 0..1. For
            /// example, at health 0.6, a death chance of 0.1 and a multiplier of 1, the result is
            /// 0.4 × 0.3 = 0.12.
            /// </summary>
            private float GetPregnantLossChance(ObjectData o)
            {
                return Mathf.Clamp01((1f - o.animal.GetPercentageHealth())
                    * (o.model.gameParameters.GetGlobalDeathChance() + 0.2f)
                    * Parameters.values.pregnantLossMultiplier);
            }

            /// <summary>
            /// This is true on every waiting day and also on the due day, when the counter reads 1.
            /// </summary>
            public bool IsPregnant(ObjectData o)
            {
                return o.animal.autoBreedingData.pregnant >= 1;
            }

            /// <summary>
            /// The mate's uid is registered with the breeding manager as a parent before the
            /// pregnancy is logged. GetTooltip later reads the mate's name from that parent data.
            /// </summary>
            public void SetPregnant(ObjectData o, Breeder.FindLocation findLocation)
            {
                // Now pregnant.
                o.animal.autoBreedingData.pregnant = gestationDays;
                o.model.playerData.autoBreedingManager.AddParent(o.animal.autoBreedingData.mateUID);
                o.model.playerData.logManager.LogAnimalPregnant(o);

                // findLocation.type is read only inside this branch. A null findLocation is safe
                // only once Load has cleared the flag.
                if (motherLockedToLocation)
                {
                    ObjectData aquascapingObject = null;
                    foreach (AquascapingDataSet set in InfoBubbleComponents.Type.aquascapingDataSets)
                    {
                        // Only the first data set whose type matches is examined, because both
                        // outcomes break. Within it, the last hosted child for which GetHowMany is
                        // above zero is the one chosen.
                        if (findLocation.type == set.type)
                        {
                            foreach (var child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe())
                            {
                                if (set.GetHowMany(child.Get<AnimalStats>(Events.GetAnimalStats), child, false) > 0)
                                {
                                    aquascapingObject = child;
                                }
                            }
                            if (aquascapingObject == null)
                                break; // Not found, don't care.
                            else
                                o.animal.LockToLocation(aquascapingObject);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// The mate, the counter and any location lock are all cleared together, so the next
            /// pregnancy starts from a clean state. The lock is undone through the object found by
            /// its uid.
            /// </summary>
            public void SetNotPregnant(ObjectData o)
            {
                // Always stop all to total reset.
                o.animal.autoBreedingData.mateUID = 0;
                o.animal.autoBreedingData.pregnant = 0;
                if (o.animal.autoBreedingData.lockToObject != 0)
                    o.animal.UnlockToBreedingObject(o.model.GetObjectByUID(o.animal.autoBreedingData.lockToObject));
            }


            /// <summary>
            /// With no object, only the gestation length is shown. Otherwise the first line gives
            /// the days left, the mate's name (empty when no parent data exists for the mate) and
            /// the baby spec's display name. The second line gives the loss chance as a whole
            /// percent, for example 0.123 shows as 12. Its colour comes from GetColorFromRange
            /// across negColor, midColor and posColor, with 30 and 0 as the anchors.
            /// </summary>
            public string GetTooltip(ObjectData o)
            {
                if (o == null)
                    return Utility.NewLineBulletPoint(SS.Get("breedingPregnantSpec", gestationDays));
                int pregLoss = Mathf.RoundToInt(GetPregnantLossChance(o) * 100f);
                string mateName;
                var parentData = o.model.playerData.autoBreedingManager.GetParentData(o.animal.autoBreedingData.mateUID);
                mateName = parentData != null ? parentData.autoName : string.Empty;
                var babySpec = SS.Get(o.GetSpec().animal.stats.breeder.babySpec);
                return Utility.NewLineBulletPoint(SS.Get("breedingPregnant", o.animal.autoBreedingData.pregnant, mateName, babySpec).ColoriseText(posColor))
                    + Utility.NewLineBulletPoint(SS.Get("breedingPregnant2", pregLoss, pregLoss.GetColorFromRange(negColor, 30, midColor, 0, posColor, true).ToHex()));
            }

            /// <summary>
            /// This can only turn the lock off, so a breeder without a FindLocation never locks the
            /// mother.
            /// </summary>
            internal void Load(Breeder.FindLocation findLocation)
            {
                if (findLocation == null)
                    this.motherLockedToLocation = false;
            }
        }
    }

    /// <summary>
    /// Holds the hue and pattern variants a hybrid spec can take, along with the localisation codes
    /// used to name a given hue and pattern index.
    /// </summary>
    public class Hybridiser : CareRequirement
    {
        public string[] patterns;

        public float[] hues;

        public float[] desaturation;

        public string[] hueCodes;

        public string[] patternCodes;

        public int extraVersionPrestige;

        private string specId;

        /// <summary>
        /// specId is recorded only here and only when the breeder DLC is installed. GetDisplayName
        /// and GetDisplayId read it, so it stays null until this has run.
        /// </summary>
        public override void UpdateSearchTags(ObjectSpec spec)
        {
            if (ModInfo.IsBreederDLCInstalled())
            {
                spec.AddSearchTag(SS.Get("searchHybridiser"));
                specId = spec.id;
            }
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return null;

            return new StickerData("hybrid", null, GetHybridTooltip(o), 98, 0);

        }

        /// <summary>
        /// The text is built in order: a title naming which kinds of variation exist, this object's
        /// variant name when parent data is found for its uid, a notes heading, and then the
        /// mutation notes. More than one hue adds the colour note, plus the colour-and-pattern note
        /// when there is also more than one pattern. More than one pattern with a single hue adds
        /// only the pattern note. A single hue and a single pattern add no note.
        /// </summary>
        private string GetHybridTooltip(ObjectData o)
        {
            StringBuilder builder = new StringBuilder(SS.Get("hybridSticker", SS.Get(GetColorPatternCode())));
            if (o != null)
                builder.Append(o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out Breeding.ParentData data) ? SS.Get("hybridStickerObject", GetDisplayName(data.hue, data.pattern)) : string.Empty);
            builder.Append(SS.Get("hybridStickerNotesTitle"));
            if (hues.Length > 1)
            {
                builder.Append(SS.Get("hybridStickerColorMutation"));
                if (patterns.Length > 1)
                    builder.Append(SS.Get("hybridStickerColorAndPatternMutation"));
            }
            else if (patterns.Length > 1)
                builder.Append(SS.Get("hybridStickerPatternOnlyMutation"));
            return builder.ToString();
        }

        /// <summary>
        /// A single hue always selects the pattern-only key, even when there is also just one
        /// pattern. The colour-only key needs more than one hue and exactly one pattern.
        /// </summary>
        private string GetColorPatternCode()
        {
            return hues.Length == 1 ? "hybridStickerPatternOnly" : (patterns.Length == 1 ? "hybridStickerColorOnly" : "hybridStickerColorAndPattern");
        }

        public override int GetDifficulty()
        {
            return 0;
        }

        /// <summary>
        /// Indices wrap around the code arrays, so hueIndex 5 with 4 hue codes uses code 1. A null
        /// entry in either array leaves that part of the name empty.
        /// </summary>
        internal string GetDisplayName(int hueIndex, int patternIndex)
        {
            string hueCode = hueCodes[hueIndex % hueCodes.Length];
            string patternCode = patternCodes[patternIndex % patternCodes.Length];
            return SS.Get("hybridCode", SS.Get(specId), hueCode != null ? SS.Get(hueCode) : string.Empty, patternCode != null ? SS.Get(patternCode) : string.Empty);
        }

        /// <summary>
        /// A bred object whose hue or pattern is non-zero gets an id made from specId and both
        /// indices, for example "spec,hue2,pattern1". Hue 0 with pattern 0, or no parent data at
        /// all, falls back to GetModifiedId.
        /// </summary>
        internal string GetDisplayId(ObjectData o)
        {
            return o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out Breeding.ParentData data) && (data.hue != 0 || data.pattern != 0) ? "{0},hue{1},pattern{2}".Insert(specId, data.hue, data.pattern) : o.GetModifiedId();
        }
    }

    /// <summary>
    /// A requirement that reduces the number of fish after each day.
    /// </summary>
    public class Baby : CareRequirement
    {
        /// <summary>
        /// This is the base per-day rate before the game's breeding survival modifier is added.
        /// GetDailySurvivalRate clamps the sum to 0..1.
        /// </summary>
        public float dailySurvivalRate;
        /// <summary>
        /// This is taken from the stats in Load and scales GetBonus. GetTooltip divides by it again
        /// so the listed bonuses come out unscaled.
        /// </summary>
        private float sensitivity;

        public override bool cannotBeCauseOfDeath { get { return true; } }

        /// <summary>
        /// A non-animal spec is only logged, and the sensitivity is still read from the stats.
        /// </summary>
        public override void Load(ObjectSpec spec, AnimalStats stats)
        {
            if (spec.animal == null)
                Debug.LogError("Error: Cannot give a 'baby' stat to a non-animal.");
            this.sensitivity = stats.GetSensitivity();
        }

        /// <summary>
        /// A full daily rate gives no penalty. For example, a rate of 0.9 with no modifier and a
        /// sensitivity of 1 gives -0.1. Without breeding present the result is 0, and a non-animal
        /// returns 1 after the error is logged.
        /// </summary>
        public override float GetBonus(ObjectData o)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return 0;
            if (o.animal == null)
            {
                Debug.LogError("Error: Non-animal {0} should not have a 'baby' stat.".Insert(o.specId));
                return 1;
            }
            return (GetDailySurvivalRate() - 1) * sensitivity;
        }

        public override void PreDaySummary(ObjectData o)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return;
            if (o.animal == null)
            {
                Debug.LogError("Error: Non-animal {0} should not have a 'baby' stat.".Insert(o.specId));
                return;
            }
            // Animals created today are skipped, so the brood drawn by NumberOfBabies keeps its
            // full size on its first day.
            if (o.animal.newToday)
                return;

            // The brood count shrinks according to the animal's current health, not the daily
            // rate. Once no babies remain, the death is logged with the worst problem and the
            // object is removed.
            o.animal.autoBreedingData.numberRemaining = RemainingAfterSurvival(o);
            if (o.animal.autoBreedingData.numberRemaining <= 0)
            {
                o.model.playerData.logManager.LogDeath(o, GetWorstProblem(o));
                o.model.RemoveObject(o);
            }
        }

        public float GetDailySurvivalRate()
        {
            return Mathf.Clamp01(dailySurvivalRate + ModelThread.model.gameParameters.GetBreedingSurvivalModifier());
        }

        private int RemainingAfterSurvival(ObjectData o)
        {
            return GetSurvivingNumber(o.animal.autoBreedingData.numberRemaining,
              GetSurvivalRate(o),
                o.model.RandomRange);
        }

        /// <summary>
        /// An existing object shows its health-based survival, while the spec view shows the
        /// clamped daily rate.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return null;
            if (spec.animal == null)
            {
                Debug.LogError("Error: Non-animal {0} should not have a 'baby' stat.".Insert(spec.id));
                return null;
            }
            return (o != null) ? new StickerData("survival", this.GetSurvivalRate(o).ToPercent(),
              GetTooltip(o, spec), 100, 0) : new StickerData("survival", GetDailySurvivalRate().ToPercent(),
              GetTooltip(o, spec), 100, 0);
        }

        public override int GetDifficulty()
        {
            return 4;
        }

        private float GetSurvivalRate(ObjectData o)
        {
            return o.animal.GetPercentageHealth();
        }

        private string GetWorstProblem(ObjectData o)
        {
            return o.animal.GetWorstProblem();
        }

        /// <summary>
        /// Every other care requirement except Baby and NumberOfBabies is listed by its bonus,
        /// divided by sensitivity, rounded to hundredths and clamped to ±100%. For example, a bonus
        /// of -0.15 with a sensitivity of 0.5 shows as -30%. Non-zero bonuses that have no
        /// description are summed into one negative line and one positive line. When every bonus is
        /// zero, the noneBreeding text is shown instead.
        /// </summary>
        private string GetTooltip(ObjectData o, ObjectSpec spec)
        {
            if (o == null)
            {
                return SS.Get("breedingBabyTooltipSpec", this.GetDailySurvivalRate().ToPercent());
            }

            StringBuilder result = new StringBuilder(SS.Get("breedingBabyTooltipObject", this.GetDailySurvivalRate().ToPercent()));
            result.Append("\n");
            bool any = false;
            float positive = 0f;
            float negative = 0f;
            foreach (CareRequirement b in o.animal.GetAnimalStats().GetEnumerableCareRequirements())
            {
                if (b.GetType() != typeof(Baby)
                    && b.GetType() != typeof(NumberOfBabies))
                {
                    // Score is automatically rounded to 2 decimal places.
                    float score = Mathf.Clamp(Mathf.RoundToInt(b.GetBonus(o) * 100f / sensitivity) / 100f, -1f, 1f); // Clamp in case the GetBonus function doesn't clamp (e.g. sum).
                    if (score != 0f)
                    {
                        string description = b.GetBonusString(o);
                        if (description != null)
                        {
                            result.Append("\n{0}<indent=13em>:</indent><indent=15em>{1}</indent>".Insert(score.ToPercentWithSign(), description).ColoriseText(score < 0
                                ? negColor
                                : posColor));
                        }
                        else if (score < 0)
                            negative += score;
                        else
                            positive += score;
                        any = true;
                    }
                }
            }
            if (negative < 0)
                result.Append("\n{0}<indent=13em>:</indent><indent=15em>{1}</indent>".Insert(negative.ToPercentWithSign(), SS.Get("breedingOtherCareRequirementsNotMet")).ColoriseText(negColor));
            if (positive > 0)
                result.Append("\n{0}<indent=13em>:</indent><indent=15em>{1}</indent>".Insert(positive.ToPercentWithSign(), SS.Get("breedingOtherCareRequirements")).ColoriseText(posColor));
            if (!any)
            {
                result.Append("\n");
                result.Append(SS.Get("noneBreeding"));
            }
            result.Append("\n\n");
            // The final figure is the animal's health, which is the same value PreDaySummary uses
            // to thin the brood.
            result.Append(SS.Get("finalSurvivalRate", this.GetSurvivalRate(o).ToPercent()));
            return result.ToString();
        }

        /// <summary>
        /// This rounds the expected survivors randomly so that, on average, the count equals the
        /// original number times health. For example, with 10 babies at health 0.73: remaining is
        /// 7, minimumHealth is 0.7, addendum is 0.03 and upperRange is 0.1. The draw from 0 to 0.1
        /// falls below 0.03 thirty percent of the time, which gives 8 instead of 7.
        /// </summary>
        internal static int GetSurvivingNumber(int originalNumberRemaining, float percentageHealth, Func<float, float, float> randomRange)
        {
            int remaining = (int)(originalNumberRemaining * percentageHealth);
            float minimumHealth = (float)remaining / originalNumberRemaining; // e.g. 10 out of 10 => health is actually 100%
            float addendum = percentageHealth - minimumHealth; // e.g. health is 0.03%
            float upperRange = (remaining + 1f) / originalNumberRemaining - minimumHealth; // e.g. (11 out of 10) - 0.1 => health is actually 0.1
            if (randomRange(0f, upperRange) < addendum)
                ++remaining;
            return remaining;
        }
    }

    /// <summary>
    /// A requirement that decides the number of fish on day one.
    /// </summary>
    public class NumberOfBabies : CareRequirement
    {
        /// <summary>
        /// min and max bound the brood size. A zero in either, or max below min, leaves
        /// numberRemaining unchanged.
        /// </summary>
        public int min;
        public int max;

        public override void OnCreate(ObjectData o)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return;
            // max + 1 is passed as the upper bound of the random draw.
            if (min != 0 && max != 0 && max >= min)
                o.animal.autoBreedingData.numberRemaining = o.model.RandomRange(min, max + 1);
        }

        /// <summary>
        /// An existing object shows its current count, plus both parents' names when parent data
        /// exists. The spec view shows the range as "min-max".
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return null;
            if (o != null)
            {
                Breeding.ParentData data = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
                return new StickerData("baby", o.animal.autoBreedingData.numberRemaining, SS.Get("breedingNumberOfBabiesTooltipObject", o.animal.autoBreedingData.numberRemaining)
                    + (data != null ? SS.Get("breedingNumberOfBabiesTooltipParents", data.GetParentNameA(), data.GetParentNameB()) : string.Empty), 100);
            }
            else
                return new StickerData("baby", "{0}-{1}".Insert(min, max), SS.Get("breedingNumberOfBabiesTooltipSpec", min, max), 100, 0);
        }

        public override int GetDifficulty()
        {
            return 0;
        }
    }

    public class NeedsParent : CareRequirement
    {
        /// <summary>
        /// code prefixes every localisation key this requirement uses. In Load, code "foo" gives
        /// "fooSticker" and "fooStickerNotMet", and GetCauseOfDeath uses "fooDeath".
        /// </summary>
        public string code;
        public float effect;
        private string sticker;
        private string stickerNotMet;
        public override string notMetCode { get { return stickerNotMet; } }

        public override void Load(ObjectSpec spec, AnimalStats stats)
        {
            sticker = code + "Sticker";
            stickerNotMet = sticker + "NotMet";
        }

        /// <summary>
        /// The bonus is zero when a parent shares the host. Otherwise the full effect applies, and
        /// IsFullyMet and ShowIf are both judged from this value.
        /// </summary>
        public override float GetBonus(ObjectData o)
        {
            return IsWithParents(o) ? 0 : effect;
        }

        /// <summary>
        /// An animal with no parent data, such as one that was not bred, counts as being with its
        /// parents. Otherwise any other hosted object whose uid matches either parent is enough.
        /// </summary>
        public bool IsWithParents(ObjectData o)
        {
            var p = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
            if (p == null)
                return true;
            int parentA = p.parentA;
            int parentB = p.parentB;
            return GetOtherHostedObjects(o).FirstOrDefault(other => other.uid == parentA || other.uid == parentB) != null;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec,
          PointValueSet basicPoints)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return null;
            // The sticker shows an "x" in negColor only while the young animal is away from both
            // parents.
            return AnimalStats.GetStickerShowOnly(o, code, new Func<ObjectData, string>(Show), new Func<ObjectData, bool>(ShowIf), sticker, 56, AnimalStats.negColor);
        }

        private string Show(ObjectData o)
        {
            if (!IsWithParents(o))
                return "x".ColoriseText(AnimalStats.negColor);
            else
                return null;
        }

        public override bool IsFullyMet(ObjectData o)
        {
            return GetBonus(o) >= 0;
        }

        public bool ShowIf(ObjectData o)
        {
            return !(GetBonus(o) == 0);
        }

        public override string GetCauseOfDeath()
        {
            return SS.Get(code + "Death");
        }
    }

    public class Predation : AnimalStats.CareRequirement
    {
        public float parentProtection;
        public bool eatsOwnYoung;
        public bool landOnlyPredators;
        public bool sameSpeciesPredates = true;
        [JsonIgnore]
        private float sensitivity;
        [JsonIgnore]
        public override string notMetCode { get { return "predationStickerNotMet"; } }

        public override void Load(ObjectSpec spec, AnimalStats stats)
        {
            if (spec.animal == null)
                Debug.LogError("Error: Cannot give a 'Predation' stat to a non-animal.");
            this.sensitivity = stats.GetSensitivity();
        }

        /// <summary>
        /// The bonus is the predation penalty, reduced by parent protection when a parent is
        /// present, and then scaled by sensitivity.
        /// </summary>
        public override float GetBonus(ObjectData o)
        {
            return GetPredation(GetPredatorCount(o), IsWithParents(o)) * sensitivity;
        }

        /// <summary>
        /// The check matches the uids of the ParentData objects that GetParents returns. No parent
        /// data counts as being with the parents.
        /// </summary>
        public bool IsWithParents(ObjectData o)
        {
            Breeding.ParentData pA;
            Breeding.ParentData pB;
            GetParents(o, out pA, out pB);
            if (pA == null)
                return true;
            return GetOtherHostedObjects(o).FirstOrDefault(other => other.uid == pA.uid || other.uid == pB.uid) != null;
        }

        private void GetParents(ObjectData o, out Breeding.ParentData pA, out Breeding.ParentData pB)
        {
            Breeding.ParentData parentData = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
            if (parentData == null)
            {
                pA = null;
                pB = null;
            }
            else
            {
                pA = parentData.GetParentA();
                pB = parentData.GetParentB();
            }
        }

        /// <summary>
        /// The clamp keeps the result between -1 and 0, so parent protection can cancel predation
        /// but never gives a positive bonus. If the constant were -0.15, three predators with a
        /// protection of 0.2 would give -0.45 + 0.2 = -0.25.
        /// </summary>
        private float GetPredation(int predatorCount, bool includeParentProtection)
        {
            return Mathf.Clamp(Parameters.values.babyPredationConstant * predatorCount + (includeParentProtection ? parentProtection : 0f), -1f, 0.0f);
        }

        /// <summary>
        /// Without parent data no predators are counted. In every mode, animals whose breedingData
        /// shows they appeared on the current tick are skipped.
        /// </summary>
        private int GetPredatorCount(ObjectData o)
        {
            Breeding.ParentData pA;
            Breeding.ParentData pB;
            GetParents(o, out pA, out pB);
            if (pA == null)
                return 0;
            // Land-only predators are other animals whose stats set occupiesLand, with the two
            // parents excluded. When sameSpeciesPredates is false, animals whose modified id
            // equals parent A's autoSpec are also excluded. eatsOwnYoung has no effect in this
            // mode.
            if (landOnlyPredators)
            {
                if (sameSpeciesPredates)
                    return GetOtherHostedObjects(o).Where(child => child.animal != null && CheckSatisfies(child, stats => stats.occupiesLand != null) && (child.uid != pA.uid && child.uid != pB.uid) && (child.animal.breedingData == null || child.animal.breedingData.appearedOnTick != o.model.tickNumber)).Count();
                return GetOtherHostedObjects(o).Where(child => child.animal != null && child.GetModifiedId() != pA.autoSpec && CheckSatisfies(child, stats => stats.occupiesLand != null) && (child.uid != pA.uid && child.uid != pB.uid) && (child.animal.breedingData == null || child.animal.breedingData.appearedOnTick != o.model.tickNumber)).Count();
            }
            // In the general mode a predator is any animal sized from 1 to maxPredationSize. The
            // parents are excluded unless eatsOwnYoung is set.
            return GetOtherHostedObjects(o).Where(child => child.animal != null && (child.animal.size >= 1 && child.animal.size <= Parameters.values.maxPredationSize) && ((eatsOwnYoung || (child.uid != pA.uid && child.uid != pB.uid)) && (child.animal.breedingData == null || child.animal.breedingData.appearedOnTick != o.model.tickNumber))).Count();
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec,
          PointValueSet basicPoints)
        {
            if (!ModelThread.model.IsBreedingPresent())
                return null;
            if (o == null)
                return new StickerData("predation", null, SS.Get(landOnlyPredators ? (sameSpeciesPredates ? "predationStickerLandOnly" : "predationStickerLandOnlySameSpeciesSafe") : "predationSticker", Parameters.values.maxPredationSize), 57, 0);
            // The displayed penalty leaves out protection, is rounded to hundredths, and is then
            // combined with protection only when a parent is present. The total is shown only when
            // it is non-zero.
            int predatorCount = GetPredatorCount(o);
            float predation = Mathf.RoundToInt(GetPredation(predatorCount, false) * sensitivity * 100f / sensitivity) / 100f;
            float protection = IsWithParents(o) ? parentProtection : 0f;
            float total = Mathf.Clamp(predation + protection, -1f, 0f);
            // After the base text, notes are added in order for the parent protection amount,
            // eating own young, the current predator count with its loss, and whether a present
            // parent is offsetting that loss.
            return new StickerData("predation", total != 0 ? total.ToPercentWithSignAndColor() : null, SS.Get(landOnlyPredators ? (sameSpeciesPredates ? "predationStickerLandOnly" : "predationStickerLandOnlySameSpeciesSafe") : "predationSticker", Parameters.values.maxPredationSize) + (parentProtection > 0 ? SS.Get("predationStickerParentProtects", parentProtection.ToPercent().ColoriseText(AnimalStats.posColor)) : string.Empty) + (eatsOwnYoung ? SS.Get("predationStickerEatsOwnYoung") : string.Empty) + (predatorCount > 0 ? SS.Get("predationStickerPredation", predatorCount, (-predation).ToPercent()).ColoriseText(AnimalStats.negColor) : string.Empty) + (predatorCount > 0 && parentProtection > 0 ? (protection > 0 ? SS.Get("predationStickerPredationParentProtects", total.ToPercent()).ColoriseText(AnimalStats.midColor) : SS.Get("predationStickerPredationNoParentProtects")).ColoriseText(AnimalStats.negColor) : string.Empty), 57, 0);
        }

        private string Show(ObjectData o)
        {
            if (!IsWithParents(o))
                return "x".ColoriseText(AnimalStats.negColor);
            else
                return null;
        }

        /// <summary>
        /// When sensitivity is not negative, this holds only while the bonus is exactly zero,
        /// because GetPredation never goes above zero.
        /// </summary>
        public override bool IsFullyMet(ObjectData o)
        {
            return GetBonus(o) >= 0;
        }

        public bool ShowIf(ObjectData o)
        {
            return !(GetBonus(o) == 0);
        }

        public override string GetCauseOfDeath()
        {
            return SS.Get("predationDeath");
        }
    }

    /// <summary>
    /// This requirement adds nothing except a difficulty of zero.
    /// </summary>
    public class BreaksSurface : AnimalStats.CareRequirement
    {
        public override int GetDifficulty()
        {
            return 0;
        }
    }

    /// <summary>
    /// Fish must be with a fish of another species of at least a certain size.
    /// </summary>
    public class Wingman : AnimalStats.CareRequirement
    {
        public int value;
        /// <summary>
        /// This flat penalty applies whenever no companion of another species is large enough.
        /// </summary>
        private static float Bonus = -0.2f;

        public override float GetBonus(ObjectData o)
        {
            if (GetHowMany(o) < value)
                return Bonus;
            else
                return 0;
        }

        /// <summary>
        /// This finds the largest size among other hosted animals of a different specId, and gives
        /// 0 when there are none. For example, companions of size 1 and 2 give 2, which fails a
        /// value of 3.
        /// </summary>
        public int GetHowMany(ObjectData o)
        {
            return GetOtherHostedObjects(o).Select(otherObj => otherObj.animal != null && otherObj.specId != o.specId
                ? otherObj.animal.size
                : 0).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The sticker reports GetHowMany against the required size through the shared X-of-Y
        /// sticker helper.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec,
          PointValueSet basicPoints)
        {
            return AnimalStats.GetStickerReqXofYNew(o, "wingman", new Func<ObjectData, int>(this.GetHowMany), this.value, "wingmanSticker", this.value.ToString(), 22);
        }

        public override bool IsFullyMet(ObjectData o)
        {
            return GetBonus(o) == 0;
        }

        public override string GetCauseOfDeath()
        {
            return SS.Get("wingmanDeath");
        }

        /// <summary>
        /// Unlike the Hybridiser tag, this search tag is added whether or not the breeder DLC is
        /// installed.
        /// </summary>
        public override void UpdateSearchTags(ObjectSpec spec)
        {
            spec.AddSearchTag(SS.Get("wingmanSearch"));
        }
    }
}
