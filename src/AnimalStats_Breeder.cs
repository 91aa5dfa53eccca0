/*
 * Decides on each PreDaySummary pass whether a grown animal breeds, and builds the matching
 * sticker and tooltip text. Load resolves the baby spec and any fry details once. After that,
 * PreDaySummary, GetTooltip and IsProblem walk the same requirement chain in the same order:
 * light, overheat, water quality, open space, land capacity, group, mate or group spawner, lone
 * pair, perch capacity, then location. Because of this, the text a player reads matches the check
 * that blocks breeding. TryBreed rolls the chance and then starts a pregnancy, pairs off a whole
 * group, or spawns one baby with a mate. Per-animal state shared across animals on one host lives
 * in autoBreedingData: mateUID, daysUntilCanBreed, skipNextTick and appearedOnTick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class AnimalStats {

    public partial class Breeder : CareRequirement {

        /// <summary>
        /// Spec id of the baby that Spawn creates. Load sets it to null when the id is not in the
        /// spec store, and Spawn then creates nothing.
        /// </summary>
        public string babySpec;
        public FindMate findMate;
        public FindLocation findLocation;
        public GroupSpawner groupSpawner;
        public NeedsLights light;
        public Overheat overheat;
        public NeedsWQ wq;
        public LonePair lonePair;
        public Group group;
        public OpenSpace openSpace;
        public LiveBearer liveBearer;
        /// <summary>
        /// Chance per pass that TryBreed uses when there is no findLocation; a group spawner scales
        /// it in GetMainBreedChance.
        /// </summary>
        public float mainBreedChance;
        /// <summary>
        /// Cooldown written to daysUntilCanBreed after a birth. PreDaySummary counts it down by one
        /// per pass before any requirement is checked.
        /// </summary>
        public int daysUntilCanBreedAgain;
        public FreePerchCapacity freePerchCapacity;
        public FreeLandCapacity freeLandCapacity;
        /// <summary>
        /// When set, Spawn locks the second parent (the object with uid f) to the new baby.
        /// </summary>
        public bool fatherLockedToBaby;
        /// <summary>
        /// Food item of the fry, shown only in the spec tooltip. It stays null when neither the
        /// baby nor what it first grows into is a fry.
        /// </summary>
        string fryEat;
        /// <summary>
        /// Aquascaping type a fry needs, shown only in the spec tooltip; Load keeps the type of the
        /// last data set that matches.
        /// </summary>
        string fryAqua;
        public override void Load(ObjectSpec spec, AnimalStats stats) {
            // Clearing an invalid id makes the lookups in the try blocks below throw on the null
            // key. Those blocks then leave fryEat and fryAqua unset, and Spawn skips creating a
            // baby.
            if (!Backbone.instance.store.allObjectSpecs.ContainsKey(babySpec)) {
                babySpec = null;
                UnityEngine.Debug.LogError("Error: 'babySpec' in 'breeder' on {0} is not a valid spec.".Insert(spec.id));
            }
            // This must run before liveBearer.Load at the end, which receives this same
            // findLocation after Load may have derived its eachAdditionalChance.
            if (findLocation != null) {
                findLocation.Load(spec);
            }
            // A baby that is a fry, or whose first stage grows into a fry, supplies the food shown
            // in the spec tooltip. The grown-into spec wins when both qualify. Any lookup failure
            // is swallowed and leaves fryEat as it was.
            try {
                ObjectSpec babySpecData = Backbone.instance.store.allObjectSpecs[babySpec];
                if (babySpecData.GetModifiedId().End(3) == "fry") {
                    fryEat = babySpecData.animal.stats.eats.item;
                }
                if (babySpecData.animal.stages[0].growsIntoSpec != null) {
                    ObjectSpec growsIntoSpecData = Backbone.instance.store.allObjectSpecs[babySpecData.animal.stages[0].growsIntoSpec];
                    if (growsIntoSpecData != null && growsIntoSpecData.GetModifiedId().End(3) == "fry") {
                        fryEat = growsIntoSpecData.animal.stats.eats.item;
                    }
                }
            } catch (Exception) { }
            // Same walk for aquascaping: every data set whose requirement for the fry's stats is
            // positive overwrites fryAqua. The tooltip therefore shows the last matching set in
            // aquascapingDataSets order, and a grown-into fry overrides the baby.
            try {
                ObjectSpec babySpecData = Backbone.instance.store.allObjectSpecs[babySpec];
                if (babySpecData.GetModifiedId().End(3) == "fry") {
                    foreach (InfoBubbleComponents.AquascapingDataSet set in InfoBubbleComponents.Type.aquascapingDataSets) {
                        if (
                            set.GetReq(babySpecData.animal.stats, default(ObjectData)) > 0
                        ) {
                            fryAqua = set.type;
                        }
                    }
                }
                if (babySpecData.animal.stages[0].growsIntoSpec != null) {
                    ObjectSpec growsIntoSpecData = Backbone.instance.store.allObjectSpecs[babySpecData.animal.stages[0].growsIntoSpec];
                    if (growsIntoSpecData.GetModifiedId().End(3) == "fry") {
                        foreach (InfoBubbleComponents.AquascapingDataSet set in InfoBubbleComponents.Type.aquascapingDataSets) {
                            if (
                                set.GetReq(growsIntoSpecData.animal.stats, default(ObjectData)) > 0
                            ) {
                                fryAqua = set.type;
                            }
                        }
                    }
                }
            } catch (Exception) { }
            // Capacity rules tied to a missing DLC are dropped, so every later null check treats
            // them as absent.
            if (!ModInfo.IsPerchDLCInstalled()) {
                freePerchCapacity = null;
            }
            if (!ModInfo.IsLandDLCInstalled()) {
                freeLandCapacity = null;
            }
            if (liveBearer != null) {
                liveBearer.Load(findLocation);
            }
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            if (ModInfo.IsBreederDLCInstalled()) {
                spec.AddSearchTag(SS.Get("searchBreeder"));
            }
        }

        public override int GetDifficulty() {
            return 0;
        }

        /// <summary>
        /// Returning null when the model has no breeding hides the sticker. The sticker id is
        /// "breeder" plus the number GetTooltip reports, so for a grown animal the image follows
        /// the first unmet step in the chain. A juvenile always gets breeder7 and the spec view
        /// breeder5.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (!ModelThread.model.IsBreedingPresent()) {
                return null;
            } else {
                int number;
                if (o != null) {
                    // Parent names come from the auto-breeding manager's record for this uid. The
                    // parents line is added only when both names exist, and it is appended to
                    // whichever tooltip is chosen below.
                    Breeding.ParentData parentData = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
                    string number99Tooltip = string.Empty;
                    if (parentData != null) {
                        if (parentData.GetParentNameA() != null && parentData.GetParentNameB() != null) {
                            number99Tooltip = SS.Get("breedingNumberOfBabiesTooltipParents", parentData.GetParentNameA(), parentData.GetParentNameB());
                        }
                    }
                    // Breeder number is entirely based on the condition of the breeder
                    if (o.animal.IsFullyGrown()) {
                        string tooltip = GetTooltip(o, spec, out number) + number99Tooltip;
                        return new StickerData("breeder" + number, null, tooltip, 99f);
                    } else {
                        return new StickerData("breeder7", null, SS.Get("breedingStickerSpecNotFullyGrown") + number99Tooltip, 99f);
                    }
                } else {
                    // With no instance, GetTooltip lists every requirement in spec form, and the
                    // number it reports is also 5 in that case.
                    return new StickerData("breeder5", null, GetTooltip(o, spec, out number), 99f);
                }
            }
        }

        /// <summary>
        /// Appends one line per requirement in PreDaySummary's order and stops at the first one
        /// whose EndHere reports a block, which usually sets number to 1. For a null object every
        /// EndHere is false, so the full spec list is built. number ends as 4 when pregnant, 1 when
        /// blocked, 2 from the mate step, 3 or 5 from the location step, or 5 or 6 from the wait
        /// step.
        /// </summary>
        string GetTooltip(ObjectData o, ObjectSpec spec, out int number) {
            StringBuilder sb = new StringBuilder();
            if (o != null) {
                sb.Append(SS.Get("breedingStickerObject"));
                if (liveBearer != null && liveBearer.IsPregnant(o)) {
                    // If pregnant only the pregnancy details are shown
                    sb.Append(liveBearer.GetTooltip(o));
                    number = 4;
                    return sb.ToString();
                }
                // Exactly 1f is required, the same threshold PreDaySummary uses; any lower health
                // ends the tooltip here.
                if (o.animal.GetPercentageHealth() == 1f) {
                    sb.Append(Utility.NewLineBulletPoint(SS.Get("breedingCareRequirements").ColoriseText(posColor)));
                } else {
                    // If an animal is hungry or damaged it is not reproducing
                    sb.Append(Utility.NewLineBulletPoint(SS.Get("breedingCareRequirementsNotMet").ColoriseText(negColor)));
                    number = 1;
                    return sb.ToString();
                }
            } else {
                sb.Append(SS.Get("breedingStickerSpec"));
            }
            if (light != null) {
                sb.Append(light.GetTooltip(o));
                if (light.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (overheat != null) {
                sb.Append(overheat.GetTooltip(o));
                if (overheat.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (wq != null) {
                sb.Append(wq.GetTooltip(o));
                if (wq.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (openSpace != null) {
                sb.Append(openSpace.GetTooltip(o));
                if (openSpace.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (freeLandCapacity != null) {
                sb.Append(freeLandCapacity.GetTooltip(o));
                if (freeLandCapacity.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (group != null) {
                sb.Append(group.GetTooltip(o));
                if (group.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            // findMate and groupSpawner are alternatives, and only one is consulted. When the mate
            // step ends the chain, its own number is kept: 2, or 1 when no candidate exists.
            // Otherwise the location or wait step below overwrites number.
            if (findMate != null) {
                sb.Append(findMate.GetTooltip(o, out number));
                if (findMate.EndHere(o)) {
                    return sb.ToString();
                }
            } else if (groupSpawner != null) {
                sb.Append(groupSpawner.GetTooltip(o));
                if (groupSpawner.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (lonePair != null) {
                sb.Append(lonePair.GetTooltip(o));
                if (lonePair.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            if (freePerchCapacity != null) {
                sb.Append(freePerchCapacity.GetTooltip(o));
                if (freePerchCapacity.EndHere(o)) {
                    number = 1;
                    return sb.ToString();
                }
            }
            // This last step always assigns number. A location rule reports the chance from free
            // locations; otherwise the wait line shows the main breed chance.
            if (findLocation != null) {
                sb.Append(findLocation.GetTooltip(o, out number));
            } else {
                sb.Append(GetWaitToBreedTooltip(o, out number));
            }
            // Pregnancy and fry details are spec-only extras; a pregnant instance already returned
            // above.
            if (liveBearer != null && o == null) {
                sb.Append(liveBearer.GetTooltip(null));
            }
            if (o == null) {
                if (fryEat != null) {
                    // Colours the food name with its own spec's item colour, so fryEat must be a
                    // spec id that has an item.
                    ObjectSpec itemSpecData = Backbone.instance.store.allObjectSpecs[fryEat];
                    sb.Append(Utility.NewLineBulletPoint(SS.Get("breedingFryEatSpec", SS.Get(fryEat).ColoriseText(itemSpecData.item.color))));
                }
                if (fryAqua != null) {
                    sb.Append(Utility.NewLineBulletPoint(SS.Get("breedingFryNeedsAquaSpec", SS.Get("aqua" + fryAqua), fryAqua)));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// number is 5 for the spec view and during cooldown, and 6 when the animal is ready and
        /// only the roll remains.
        /// </summary>
        public string GetWaitToBreedTooltip(ObjectData o, out int number) {
            if (o == null) {
                number = 5;
                return Utility.NewLineBulletPoint(SS.Get("breedingWaitSpec", groupSpawner != null ? SS.Get("breedingWaitGroupSpawnerAddOn") : string.Empty));
            }
            if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                number = 5;
                return Utility.NewLineBulletPoint(SS.Get("breedingFinished", o.animal.autoBreedingData.daysUntilCanBreed));
            }
            number = 6;
            return Utility.NewLineBulletPoint(SS.Get("breedingWaitNotMet", groupSpawner != null ? SS.Get("breedingWaitGroupSpawnerAddOn") : string.Empty, GetMainBreedChance(o).ToPercent()));
        }

        /// <summary>
        /// A group spawner adds 10% of the base chance for every qualifying animal beyond req.
        /// Example: mainBreedChance 0.2, req 3 and count 5 give 0.2 * (1 + 2 * 0.1) = 0.24. The
        /// result is not clamped; PreDaySummary only reaches this call once count is at least req.
        /// </summary>
        float GetMainBreedChance(ObjectData o) {
            if (groupSpawner != null) {
                return mainBreedChance * (1f + ((groupSpawner.GetCount(o) - groupSpawner.req) * 0.1f));
            }
            return mainBreedChance;
        }

        /// <summary>
        /// Runs the breeding chain for one animal, and every early return ends that animal's turn
        /// for this pass. Juveniles, models without breeding, and animals that appeared on the
        /// current tick are skipped entirely.
        /// </summary>
        public override void PreDaySummary(ObjectData o) {
            if (AnimalStats.IsCareRequirementsDisabled()) {
                return;
            }
            if (
                o.animal.IsFullyGrown() &&
                ModelThread.model.IsBreedingPresent() &&
                o.animal.autoBreedingData.appearedOnTick != o.model.tickNumber
            ) {
                // One-shot flag set by a partner or group member that already acted for this
                // animal. It is consumed here, so the animal takes part again on the following
                // pass.
                if (o.animal.autoBreedingData.skipNextTick) {
                    o.animal.autoBreedingData.skipNextTick = false;
                    return;
                }
                // A pregnant animal does nothing else until WaitPregnant reports that the birth is
                // due. The birth uses the mother's mateUID as the other parent and then starts the
                // cooldown.
                if (liveBearer != null && liveBearer.IsPregnant(o)) {
                    if (liveBearer.WaitPregnant(o)) {
                        Spawn(o);
                        liveBearer.SetNotPregnant(o);
                        o.animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain;
                    }
                    return;
                }
                // The countdown uses whole passes. With daysUntilCanBreedAgain 3, the animal
                // counts down on three passes and reaches the checks below on the fourth.
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                    o.animal.autoBreedingData.daysUntilCanBreed--;
                    return;
                }
                if (o.animal.GetPercentageHealth() < 1f) {
                    return;
                }
                if (light != null && !light.IsReady(o)) {
                    return;
                }
                if (overheat != null && !overheat.IsReady(o)) {
                    return;
                }
                if (wq != null && !wq.IsReady(o)) {
                    return;
                }
                if (openSpace != null && !openSpace.IsReady(o)) {
                    return;
                }
                if (freeLandCapacity != null && !freeLandCapacity.IsReady(o)) {
                    return;
                }
                if (group != null && !group.IsReady(o)) {
                    return;
                }
                // Try returns false only when a mate from an earlier pass is still on the same
                // host, so pairing and breeding never happen on the same pass. Without a mate
                // rule, a group spawner needs req qualifying animals instead.
                if (findMate != null) {
                    if (findMate.Try(o)) {
                        return;
                    }
                } else if (groupSpawner != null) {
                    if (!groupSpawner.IsReady(o)) {
                        return;
                    }
                }
                if (lonePair != null && !lonePair.IsReady(o)) {
                    return;
                }
                if (freePerchCapacity != null && !freePerchCapacity.IsReady(o)) {
                    return;
                }
                // A location rule replaces the main breed chance entirely.
                if (findLocation != null) {
                    TryBreed(o, findLocation.GetChance(o));
                } else {
                    TryBreed(o, GetMainBreedChance(o));
                }
            }
        }

        /// <summary>
        /// On success, one outcome applies, in priority order: live bearer, group spawner, then
        /// mate. On failure, the partner or the other ready group members are flagged to skip, so a
        /// pair or group rolls only once per pass.
        /// </summary>
        public void TryBreed(ObjectData o, float chance) {
            if (o.model.RandomRange(0f, 1f) < chance) {
                if (liveBearer != null) {
                    // The mother keeps her own mateUID so that Spawn at the birth still names the
                    // father. Only the partner's link is cleared, which frees it to pair again.
                    liveBearer.SetPregnant(o, findLocation);
                    if (findMate != null) {
                        try {
                            BreedingData partnerBreedingData = o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID).animal.autoBreedingData;
                            partnerBreedingData.mateUID = 0;
                            // Skip the partner's next tick to not chance them getting a mate and proceeding
                            partnerBreedingData.skipNextTick = true;
                        } catch (Exception) {
                            UnityEngine.Debug.LogError("Error: {0}. Could not reset partner's mateUID. Either it didn't exist or wasn't an animal.".Insert(o.ToString()));
                        }
                    }
                } else if (groupSpawner != null) {
                    // Walks every qualifying animal on the host, including o itself, and pairs
                    // them in order. The first of each pair is held in first, and the second
                    // spawns a baby with it. Example: five animals give pairs (1,2) and (3,4), so
                    // two babies are born and the fifth spawns nothing. Once a location rule
                    // reports no free space, spawning stops, but every member is still put on
                    // cooldown and flagged.
                    bool needsPair = false;
                    ObjectData first = null;
                    bool spaceTaken = false;
                    // ToList takes a snapshot, so babies added to the host during the loop do not
                    // disturb the enumeration.
                    foreach (ObjectData child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Where(GroupSpawner.OthersCriteria(o)).ToList()) {
                        if (!spaceTaken) {
                            if (needsPair) {
                                Spawn(child, first.uid);
                                needsPair = false;
                                if (findLocation != null && !findLocation.IsSpaceForAnotherBaby(o)) {
                                    spaceTaken = true;
                                }
                            } else {
                                needsPair = true;
                                first = child;
                            }
                        }
                        child.animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain;
                        child.animal.autoBreedingData.skipNextTick = true;
                    }
                    // o matched the criteria and was flagged in the loop, but its turn for this
                    // pass is already over, so the flag is cleared. Members whose turn is still to
                    // come use their flag to avoid rolling again.
                    o.animal.autoBreedingData.skipNextTick = false;
                } else if (findMate != null) {
                    // Without a live bearer, the baby appears at once and the partner gets one
                    // more cooldown day than o. mateUID stays set on both, so after the cooldown
                    // the same pair goes straight to the roll while both remain on the host.
                    Spawn(o);
                    o.animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain;
                    try {
                        o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID).animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain + 1;
                    } catch (Exception) {
                        UnityEngine.Debug.LogError("Error: {0}. Could not reset partner's daysUntilCanBreed. Either it didn't exist or wasn't an animal.".Insert(o.ToString()));
                    }
                }
            } else {
                // Only members still off cooldown are flagged, and o is excluded because its turn
                // is over.
                if (groupSpawner != null) {
                    foreach (ObjectData child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Where(child => { return child.specId == o.specId && child != o && child.animal.autoBreedingData.daysUntilCanBreed == 0; })) {
                        child.animal.autoBreedingData.skipNextTick = true;
                    }
                } else if (findMate != null) {
                    try {
                        o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID).animal.autoBreedingData.skipNextTick = true;
                    } catch (Exception) {
                        UnityEngine.Debug.LogError("Error: {0}. Could not make partner skip it's breed check. Either it didn't exist or wasn't an animal.".Insert(o.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// The second parent is whatever mateUID holds at the moment of the birth.
        /// </summary>
        void Spawn(ObjectData o) {
            Spawn(o, o.animal.autoBreedingData.mateUID);
        }

        /// <summary>
        /// f is the uid of the second parent. The baby is created directly on o's host and
        /// registered with both parents in the auto-breeding manager. It then unlocks its spec's
        /// tags and is logged under o together with the second parent's auto name.
        /// </summary>
        void Spawn(ObjectData o, int f) {
            if (babySpec != null) {
                Breeding.ParentData parentA = o.model.playerData.autoBreedingManager.AddParent(o);
                Breeding.ParentData parentB = o.model.playerData.autoBreedingManager.AddParent(f);
                ObjectSpec spec = Backbone.instance.store.allObjectSpecs[babySpec];
                ObjectData baby = o.model.CreatePlaceableOnHostDirect(o.hosting.hostObject, spec, true);
                Breeding.ParentData self = o.model.playerData.autoBreedingManager.AddParent(baby);
                if (spec.nameSelf) {
                    baby.animal.NameSelf();
                }
                o.model.playerData.autoBreedingManager.RegisterRelationships(self, parentA, parentB);
                ModelThread.model.playerData.unlockableManager.UnlockTags(spec, false);
                o.model.playerData.logManager.LogSpawn(o, parentB.autoName, baby);
                if (fatherLockedToBaby) {
                    o.model.GetObjectByUID(f).animal.LockToBaby(baby);
                }
            }
        }

        /// <summary>
        /// Mirrors the tooltip chain but only reports whether breeding is blocked by something the
        /// player must change. For the mate and group spawner steps, a block counts only when their
        /// own IsProblem agrees, meaning no candidate at all or fewer than req animals. If their
        /// IsProblem disagrees, the rest of the chain is not checked. The location step counts only
        /// when the host has none of that location.
        /// </summary>
        internal bool IsProblem(ObjectData o) {
            if (!o.animal.IsFullyGrown() || !ModelThread.model.IsBreedingPresent()) {
                return false;
            }
            if (light != null && light.EndHere(o)) {
                return true;
            }
            if (overheat != null && overheat.EndHere(o)) {
                return true;
            }
            if (wq != null && wq.EndHere(o)) {
                return true;
            }
            if (openSpace != null && openSpace.EndHere(o)) {
                return true;
            }
            if (freeLandCapacity != null && freeLandCapacity.EndHere(o)) {
                return true;
            }
            if (group != null && group.EndHere(o)) {
                return true;
            }
            if (findMate != null) {
                if (findMate.EndHere(o)) {
                    return findMate.IsProblem(o);
                }
            } else if (groupSpawner != null && groupSpawner.EndHere(o)) {
                return groupSpawner.IsProblem(o);
            }
            if (lonePair != null && lonePair.EndHere(o)) {
                return true;
            }
            if (freePerchCapacity != null && freePerchCapacity.EndHere(o)) {
                return true;
            }
            if (findLocation != null && findLocation.IsProblem(o)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pairs an animal with another of the same spec on the same host. The link is stored on
        /// both animals in autoBreedingData.mateUID.
        /// </summary>
        public class FindMate {
            public float baseChance;
            public float eachAdditionalChance = 0.1f;
            /// <summary>
            /// Returns false only when an existing mate is still present, which lets PreDaySummary
            /// go on to the roll. Every other path, including a successful pairing, returns true
            /// and ends the turn. A stale mateUID is cleared first. The chance grows per candidate
            /// beyond the first: base 0.3 with 3 candidates and the default 0.1 gives 0.3 * 1.1^2 =
            /// 0.363.
            /// </summary>
            public bool Try(ObjectData o) {
                if (o.animal.autoBreedingData.mateUID != 0 && CheckStillAround(o)) {
                    // If already successfully has a mate just leave it be
                    return false;
                } else {
                    o.animal.autoBreedingData.mateUID = 0;
                    int total = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o));
                    if (total < 1) {
                        // If there is no option to mate just leave it be
                        return true;
                    } else {
                        float chance = baseChance * UnityEngine.Mathf.Pow(eachAdditionalChance + 1, total - 1);
                        if (chance < 0) {
                            UnityEngine.Debug.LogError("Error: {0}. FindMate.Try() chance was less than 0.".Insert(o.ToString()));
                            return true;
                        } else {
                            if (o.model.RandomRange(0f, 1f) < chance) {
                                // Randomly pick a number within the total
                                int random = o.model.RandomRange(0, total);
                                // Get that object in a new IEnumerable
                                ObjectData target = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Where(OthersCriteria(o)).ElementAt(random);
                                // Linked back and flagged, so the target does not reach its own
                                // roll on the same pass it was paired.
                                o.animal.autoBreedingData.mateUID = target.uid;
                                target.animal.autoBreedingData.mateUID = o.uid;
                                target.animal.autoBreedingData.skipNextTick = true;
                            }
                            return true;
                        }
                    }
                }
            }
            /// <summary>
            /// number is 2, except 1 when no candidate exists. An animal on cooldown gets an empty
            /// line. The chance shown is clamped to 0–1, while Try uses the unclamped value.
            /// </summary>
            public string GetTooltip(ObjectData o, out int number) {
                number = 2;
                if (o == null) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingFindMateSpec"));
                }
                if (o.animal.autoBreedingData.mateUID != 0 && CheckStillAround(o)) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingFindMate", o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID).name).ColoriseText(posColor));
                } else if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                    return "";
                } else {
                    int total = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o));
                    if (total >= 1) {
                        float chance = Mathf.Clamp01(baseChance * Mathf.Pow(eachAdditionalChance + 1, total - 1));
                        return Utility.NewLineBulletPoint(SS.Get("breedingFindMateNotMet", total, chance.ToPercent()));
                    } else {
                        number = 1;
                        return Utility.NewLineBulletPoint(SS.Get("breedingFindMateImpossible").ColoriseText(negColor));
                    }
                }
            }
            /// <summary>
            /// True only for an instance off cooldown that has no mate present on its host.
            /// </summary>
            internal bool EndHere(ObjectData o) {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && (o.animal.breedingData.mateUID == 0 || !CheckStillAround(o));
            }
            /// <summary>
            /// A mate counts as present only while it is hosted on the same host object as o.
            /// </summary>
            static bool CheckStillAround(ObjectData o) {
                if (o.hosting.hostObject.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => { return child.uid == o.animal.autoBreedingData.mateUID; }) != null) {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// A candidate is another fully grown animal of o's spec that is unpaired or whose mate
            /// is gone, is off cooldown, and was not added on the current tick.
            /// </summary>
            static Func<ObjectData, bool> OthersCriteria(ObjectData o) {
                return child => {
                    return child.specId == o.specId && child != o && child.animal.IsFullyGrown() && (child.animal.autoBreedingData.mateUID == 0 || !CheckStillAround(child)) && child.animal.autoBreedingData.daysUntilCanBreed == 0 && child.animal.autoBreedingData.appearedOnTick != o.model.tickNumber;
                };
            }
            /// <summary>
            /// A problem only when the host holds no candidate at all.
            /// </summary>
            public bool IsProblem(ObjectData o) {
                return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o)) == 0;
            }
        }

        /// <summary>
        /// Breeding that needs free aquascaping locations of one type on the host, where free means
        /// counted locations minus those already claimed by hosted objects.
        /// </summary>
        public class FindLocation {
            public string type;
            public float baseChance;
            public float eachAdditionalChance;
            /// <summary>
            /// When no eachAdditionalChance is configured, derives it from baseChance in 0.05
            /// steps, multiplied by the type's rareness and a global factor and rounded to whole
            /// percent. Example: baseChance 0.1, rareness 1.5 and factor 5 give round(2 * 1.5 * 5)
            /// / 100 = 0.15.
            /// </summary>
            public void Load(ObjectSpec spec) {
                if (eachAdditionalChance == 0f) {
                    eachAdditionalChance = (Mathf.RoundToInt(baseChance / 0.05f * Parameters.values.aquascapingRareness[type] * Parameters.values.eachAdditionalLocationBreedingChance) / 100f);
                }
            }
            /// <summary>
            /// Free locations are the count minus the occupied ones, floored at zero, and none free
            /// gives 0. Otherwise each free location past the first adds eachAdditionalChance.
            /// Example: baseChance 0.2, eachAdditionalChance 0.05 and 4 locations with 1 occupied
            /// leave 3 free, so 0.2 + 2 * 0.05 = 0.3.
            /// </summary>
            public float GetChance(ObjectData o) {
                int occupied = GetOccupiedCount(o);
                int count = Mathf.Max(GetCount(o) - occupied, 0);
                if (count < 1) {
                    return 0f;
                } else {
                    float chance = Mathf.Clamp01(baseChance + ((count - 1) * eachAdditionalChance));
                    if (chance < 0) {
                        UnityEngine.Debug.LogError("Error: {0}. FindLocation.Try() chance was less than 0.".Insert(o.ToString()));
                        return 0;
                    }
                    return chance;
                }
            }
            /// <summary>
            /// Finds the data set named by type and lets TankData count how many such locations the
            /// host provides. An unknown type logs an error and counts as 0.
            /// </summary>
            int GetCount(ObjectData o) {
                foreach (InfoBubbleComponents.AquascapingDataSet set in InfoBubbleComponents.Type.aquascapingDataSets) {
                    if (type == set.type) {
                        TankData.CountReqHowMany(o.hosting.hostObject, set.GetReq, set.GetHowMany, out var _, out var many);
                        return many;
                    }
                }
                UnityEngine.Debug.LogError("Error: {0}. GetCount() 'type' was not recognised.".Insert(o.ToString()));
                return 0;
            }
            /// <summary>
            /// Sums each hosted object's requirement for this location type, so every occupant that
            /// needs it adds to the occupied total.
            /// </summary>
            int GetOccupiedCount(ObjectData o) {
                foreach (InfoBubbleComponents.AquascapingDataSet set in InfoBubbleComponents.Type.aquascapingDataSets) {
                    if (type == set.type) {
                        return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Sum(child => { return set.GetReq((child.Get<AnimalStats>(Events.GetAnimalStats)), child); });
                    }
                }
                UnityEngine.Debug.LogError("Error: {0}. GetCount() 'type' was not recognised.".Insert(o.ToString()));
                return 0;
            }
            /// <summary>
            /// number is 5 for the spec view and during cooldown, 3 while any location exists, and
            /// 1 only when none are free and none are occupied. occupied is capped at count, so the
            /// text never claims more occupied locations than exist.
            /// </summary>
            public string GetTooltip(ObjectData o, out int number) {
                if (o == null) {
                    number = 5;
                    return Utility.NewLineBulletPoint(SS.Get("breedingFindLocationSpec", SS.Get("aqua" + type), type, GetAvailabilityInsert(type)));
                }
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                    number = 5;
                    return Utility.NewLineBulletPoint(SS.Get("breedingFinished", o.animal.autoBreedingData.daysUntilCanBreed));
                }
                number = 3;
                int occupied = GetOccupiedCount(o);
                int count = GetCount(o);
                occupied = Mathf.Min(occupied, count);
                count = Mathf.Max(GetCount(o) - occupied, 0);
                if (count >= 1) {
                    float chance = Mathf.Clamp01(baseChance + ((count - 1) * eachAdditionalChance));
                    return Utility.NewLineBulletPoint(SS.Get("breedingFindLocationNotMet", SS.Get("aqua" + type), type, count, occupied > 0 ? SS.Get("breedingFindLocationOccupied", occupied, type) : string.Empty, chance.ToPercent()));
                } else {
                    // All locations are taken, so the animal waits for one to free up and keeps
                    // number 3.
                    if (occupied > 0) {
                        return Utility.NewLineBulletPoint(SS.Get("breedingFindLocationWaiting", SS.Get("aqua" + type), type, occupied > 0 ? SS.Get("breedingFindLocationOccupied", occupied, type) : string.Empty).ColoriseText(negColor));
                    } else {
                        number = 1;
                        return Utility.NewLineBulletPoint(SS.Get("breedingFindLocationImpossible", SS.Get("aqua" + type), type, GetAvailabilityInsert(type)).ColoriseText(negColor));
                    }
                }
            }
            /// <summary>
            /// Rank 0 means the type is not available in this scenario, and -1 means only a
            /// merchant or trade supplies it. Otherwise nothing is added once rankNumber + 1
            /// reaches the unlock rank; for example, rank 4 with rankNumber 3 adds nothing. Types
            /// missing from the table also add nothing.
            /// </summary>
            string GetAvailabilityInsert(string type) {
                if (ModelThread.model.unlockedAtRankByAquascaping.TryGetValue(type, out var rank)) {
                    if (rank == 0) {
                        return SS.Get("breedingFindLocationNotAvailableInThisScenario");
                    } else if (rank == -1) {
                        return SS.Get("breedingFindLocationAvailableViaMerchantOrTradeInThisScenario");
                    } else if (ModelThread.model.playerData.resources.rankNumber + 1 >= rank) {
                        return string.Empty;
                    } else {
                        return SS.Get("breedingFindLocationAvailableAtRank", rank);
                    }
                }
                return string.Empty;
            }
            /// <summary>
            /// Checked after each group baby. A new baby on the host adds to the occupied count if
            /// it has a requirement for this type.
            /// </summary>
            internal bool IsSpaceForAnotherBaby(ObjectData o) {
                return GetOccupiedCount(o) < GetCount(o);
            }
            /// <summary>
            /// Only a complete absence of locations is a problem; locations that exist but are full
            /// are not.
            /// </summary>
            public bool IsProblem(ObjectData o) {
                return GetCount(o) == 0;
            }
        }

        /// <summary>
        /// Breeding by group: it needs req qualifying animals of the spec on the host, and TryBreed
        /// then pairs them all off.
        /// </summary>
        public class GroupSpawner {
            public int req;
            public bool IsReady(ObjectData o) {
                return (GetCount(o) >= req);
            }
            public int GetCount(ObjectData o) {
                return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o));
            }
            /// <summary>
            /// Unlike FindMate's criteria, this includes o itself, so req counts the whole group.
            /// Animals that appeared on the current tick are left out.
            /// </summary>
            public static Func<ObjectData, bool> OthersCriteria(ObjectData o) {
                return child => { return child.specId == o.specId && child.animal.IsFullyGrown() && child.animal.autoBreedingData.daysUntilCanBreed == 0 && child.animal.autoBreedingData.appearedOnTick != o.model.tickNumber; };
            }
            public string GetTooltip(ObjectData o) {
                if (o == null) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingGroupSpawnerSpec", req));
                }
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                    return string.Empty;
                }
                int count = GetCount(o);
                if (count >= req) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingGroupSpawner", count, req).ColoriseText(posColor));
                } else {
                    return Utility.NewLineBulletPoint(SS.Get("breedingGroupSpawnerNotMet", count, req).ColoriseText(negColor));
                }
            }
            /// <summary>
            /// Blocks only an instance off cooldown; the spec view never ends the chain here.
            /// </summary>
            internal bool EndHere(ObjectData o) {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
            public bool IsProblem(ObjectData o) {
                return !IsReady(o);
            }
        }

        /// <summary>
        /// Requires the host tank's lighting to reach value.
        /// </summary>
        public class NeedsLights {
            public int value;
            public bool IsReady(ObjectData o) {
                return (GetCount(o) >= value);
            }
            public int GetCount(ObjectData o) {
                return o.hosting.hostObject.tank.GetLighting();
            }
            public string GetTooltip(ObjectData o) {
                if (o == null) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingNeedsLightsSpec", value));
                }
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                    return string.Empty;
                }
                int count = GetCount(o);
                if (count >= value) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingNeedsLights", count, value).ColoriseText(posColor));
                } else {
                    return Utility.NewLineBulletPoint(SS.Get("breedingNeedsLightsNotMet", count, value).ColoriseText(negColor));
                }
            }
            internal bool EndHere(ObjectData o) {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        /// <summary>
        /// Requires the host's heat or chill to exceed the system volume by the fraction value.
        /// </summary>
        public class Overheat {
            public float value;
            public bool IsReady(ObjectData o) {
                GetCount(o, out int heatChill, out int req);
                return (heatChill >= req);
            }
            /// <summary>
            /// heatChill is floored at 0, so a negative pool never counts. req is the pool volume
            /// scaled by 1 + value and rounded; for example, volume 100 and value 0.2 give req 120.
            /// </summary>
            public void GetCount(ObjectData o, out int heatChill, out int req) {
                SystemPool systemPool = o.model.systemManager.GetNode(o.hosting.hostObject).systemPool;
                heatChill = Mathf.Max(0, systemPool.heatChill);
                req = Mathf.RoundToInt(systemPool.volume * (1f + value));
            }
            public string GetTooltip(ObjectData o) {
                if (o == null) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingOverheatSpec", value.ToPercent()));
                }
                if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
                    return string.Empty;
                }
                GetCount(o, out int heatChill, out int req);
                if (heatChill >= req) {
                    return Utility.NewLineBulletPoint(SS.Get("breedingOverheat", value.ToPercent(), heatChill, req).ColoriseText(posColor));
                } else {
                    return Utility.NewLineBulletPoint(SS.Get("breedingOverheatNotMet", value.ToPercent(), heatChill, req).ColoriseText(negColor));
                }
            }
            internal bool EndHere(ObjectData o) {
                return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
            }
        }

        public partial class NeedsWQ {
            /// <summary>
            /// Minimum water quality of the host tank, as the system manager reports it.
            /// </summary>
            public int value;
            public bool IsReady(ObjectData o) {
                return (GetCount(o) >= value);
            }
            public int GetCount(ObjectData o) {
                return o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);
            }
        }
    }
}
