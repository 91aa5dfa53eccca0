/*
 * Computes and caches a price for each object spec, and separately prices staff salaries. Init or
 * RecordCost fills two caches: one for the spec as placed and one for fully grown animals. The
 * GetCost overloads only read and round those cached values. CalculateCost scales each result by
 * the capital multiplier at the moment it runs, so SetDifficulty must come before Init for cached
 * prices to follow the difficulty. The salary and item pricing paths also read the running
 * multiplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CostData
{
    float globalCostFactor = 1;

    float perTankVolume = 2.5f;
    float abyssalCost = 1f;
    float perLandCapacity = 60f;

    float perMechanical = 1;
    float perSkimming = 2;
    float perNitrate = 3;
    float perUV = 4;
    float perHeating = 0.6f;
    float perChilling = 0.9f;
    float perAirConditioning = 1f;
    float perLight = 7;
    float perAcid = 2.5f;
    float chemPowerUp = 1.3f;
    float DifferentChemTypeMultiplier = 1.6f;
    float reliabilityPower = 0.7f;
    float linearChemistryCost = 0.6f;

    float perPumpRange = 4f;
    float perCompressorRange = 5f;
    float perCompressorTankLimit = 40f;

    /// <summary>
    /// Weights used to turn an animal's basic points into value. A PointType missing from this
    /// table throws when it is looked up.
    /// </summary>
    Dictionary<PointType, float> perPointValue = new Dictionary<PointType, float>()
    {
        { PointType.Ecology, 1 },
        { PointType.Science, 1.2f },
        { PointType.Prestige, 24f },
    };

    float animalPower = 1.2f;
    float animalLinear = 0.35f;
    float decorationPower = 1.35f;
    float decorationLinear = 0.33f;
    float decorationEnjoyChanceMultiplier = 0.06666667f;

    float expensivePower = 1.1f;
    float benchBaseCost = 10f;
    float toiletCost = 100f;
    float binCost = 25f;
    float platformCost = 5f;
    float autofeederCost = 1000f;
    float staffDoorCost = 25f;
    float oneway = 50;
    float podiumCost = 500f;

    float coralGrowthPower = 1.5f;
    float coralGrowthMultiplier = 2.5f;

    /// <summary>
    /// The keys define which skills count toward salary. Each level is multiplied by its weight.
    /// </summary>
    Dictionary<string, float> skillValue = new Dictionary<string, float>()
    {
        { "feeding", 2 },
        { "fixing", 2 },
        { "talking", 2 },
        { "cleaning", 1 },
        { "giftShop", 1 },
    };
    /// <summary>
    /// Each talent a staff member has must appear here, or the salary lookup throws.
    /// </summary>
    Dictionary<string, float> talentValue = new Dictionary<string, float>()
    {
        { "fitness", 2 },
        { "precision", 1 },
        { "empathy", 1 },
        { "memory", 1.7f },
        { "charisma", 1 },
    };
    float staffSkillPower = 0.75f;
    float globalStaffCostMultiplier = 0.029f;

    float itemBoxCost = 3;
    float vendingMachineFactor = 20;

    /// <summary>
    /// Exponents for the count of each aquascaping kind. Each kind that the aquascaping data sets
    /// report must have an entry both here and in the multiplier table.
    /// </summary>
    Dictionary<string, float> aquascapingCostsPower = new Dictionary<string, float>()
    {
        { "plant", 1.5f },
        {  "rock", 1.5f },
        {  "cave", 1.5f },
        { AnimalStats.IsBogwood.Type, 1.5f },
        { AnimalStats.IsFloatingCover.Type, 1.5f },
        { AnimalStats.IsFluffyFoliage.Type, 1.5f },
        { AnimalStats.IsFlatSurface.Type, 1.5f },
        { AnimalStats.IsVerticalSurface.Type, 1.5f },
        { AnimalStats.IsGrass.Type, 1.5f },
        { AnimalStats.IsDen.Type, 1.5f },
        { AnimalStats.IsPebbles.Type, 1.5f },
        { AnimalStats.IsEnrichment.Type, 1.4f },
        { AnimalStats.IsIce.Type, 1.5f },
    };

    Dictionary<string, float> aquascapingCostsMultiplier = new Dictionary<string, float>()
    {
        {  "plant", 5 },
        {  "rock", 3 },
        {  "cave", 8 },
        { AnimalStats.IsBogwood.Type, 3 },
        { AnimalStats.IsFloatingCover.Type, 3 },
        { AnimalStats.IsFluffyFoliage.Type, 3 },
        { AnimalStats.IsFlatSurface.Type, 3 },
        { AnimalStats.IsVerticalSurface.Type, 3 },
        { AnimalStats.IsGrass.Type, 5 },
        { AnimalStats.IsDen.Type, 5 },
        { AnimalStats.IsPebbles.Type, 5 },
        { AnimalStats.IsEnrichment.Type, 20 },
        { AnimalStats.IsIce.Type, 5 },
    };

    float capitalCostMultiplier = 1; //defaults to Regular
    float runningCostMultiplier = 1;
    private static Dictionary<int, float> CapitalCosts = new Dictionary<int, float>()
    { //index is "costs" and value is the multiplier
        { (int)DifficultyPreset.CostLevel.Easy, 0.5f },
        { (int)DifficultyPreset.CostLevel.Regular, 1f },
        { (int)DifficultyPreset.CostLevel.Challenging, 1.5f },
        { (int)DifficultyPreset.CostLevel.Hard, 2f }
    };
    private static Dictionary<int, float> RunningCosts = new Dictionary<int, float>()
    { //index is "costs" and value is the multiplier
        { (int)DifficultyPreset.CostLevel.Easy, 0.66f },
        { (int)DifficultyPreset.CostLevel.Regular, 1f },
        { (int)DifficultyPreset.CostLevel.Challenging, 1.7f },
        { (int)DifficultyPreset.CostLevel.Hard, 2.5f }
    };

    /// <summary>
    /// Price of each spec as placed. For a multi-stage animal this is the average of stage-0 and
    /// fully grown value.
    /// </summary>
    Dictionary<ObjectSpec, float> costBySpec = new Dictionary<ObjectSpec, float>();
    Dictionary<ObjectSpec, float> costBySpecFullyGrown = new Dictionary<ObjectSpec, float>();

    /// <summary>
    /// Clamps to 1..50 and returns (1/v)^0.3. For example, 1 tile gives 1, 8 tiles give about 0.54
    /// and 50 tiles give about 0.31. Zero or negative counts clamp to 1.
    /// </summary>
    private float GetPerTileDiscount(int v)
    {
        v = Mathf.Clamp(v, 1, 50);
        return Mathf.Pow(1f / v, 0.3f);
    }

    /// <summary>
    /// Records the built-in store specs first and then the dynamic ones. A dynamic spec equal to a
    /// store spec overwrites that entry.
    /// </summary>
    public void Init(IEnumerable<ObjectSpec> dynamicSpecs)
    {
        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
            RecordCost(spec);
        foreach (ObjectSpec spec in dynamicSpecs)
            RecordCost(spec);
    }

    public void RecordCost(ObjectSpec spec)
    {
        costBySpec[spec] = CalculateCost(spec);
        costBySpecFullyGrown[spec] = CalculateCost(spec, fullyGrown: true);
    }

    public int GetCost(ObjectSpec spec, ObjectData hostObject)
    {
        // Throws if the spec was never recorded. The host multiplier defaults to 1 when the spec
        // provides none.
        return Mathf.RoundToInt(costBySpec[spec] * spec.GetWithDefault(EventsSpec.GetCostMultiplierByHost, hostObject, 1f));
    }

    public int GetCost(string specId)
    {
        return Mathf.RoundToInt(costBySpec[SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId]]);
    }

    public float GetFractionalCost(ObjectSpec spec)
    {
        return costBySpec[spec];
    }

    public int GetCost(ObjectData o)
    {
        // A growing animal interpolates from its cached price to its fully grown price by percent
        // grown, which Lerp clamps to 0..1. This path skips the host multiplier.
        if (o.animal != null && o.animal.stageNumber > 0)
            return Mathf.RoundToInt(Mathf.Lerp(costBySpec[o.GetSpec()], costBySpecFullyGrown[o.GetSpec()], o.animal.GetPercentGrown()));
        else
            return GetCost(o.GetSpec(), o.hosting != null ? o.hosting.hostObject : null);
    }

    /// <summary>
    /// Adds a contribution for each component the spec has. Some later steps multiply the running
    /// total, so the order of these blocks changes the result. Any failure is rethrown with the
    /// spec id attached.
    /// </summary>
    public float CalculateCost(ObjectSpec spec, bool fullyGrown = false)
    {
        try
        {
            float value = 0;

            if (spec.id == "Staff Door")
                value += staffDoorCost;

            if (spec.id == "oneway")
                value += oneway;

            if(spec.id == "podium")
                value += podiumCost;

            if (spec.tank != null)
            {
                // Each unit of volume, rounded up, costs 2.5. For example, 10.2 becomes 11 units,
                // which cost 27.5.
                value += perTankVolume * Mathf.CeilToInt(spec.tank.volume * spec.tank.volumePerTile);

                if (ModInfo.IsLandDLCInstalled())
                {
                    value += perLandCapacity * spec.tank.landCapacity;
                }

                if (ModInfo.IsAbyssalInstalled())
                {
                    // abyssalCost is 1, so an abyssal tank doubles everything added so far.
                    value += spec.tank.isAbyssal ? value * abyssalCost : 0;
                }
            }

            if (spec.chemistry != null)
            {
                float pertileDiscount = 1;
                // Counts the 'x' cells in the spec's map and uses that count for the per-tile
                // discount.
                if (spec.map != null)
                    pertileDiscount = GetPerTileDiscount(spec.map.Count('x'));

                float chemValue = 0;
                int chemTypes = 0;

                if (spec.chemistry.heating > 0)
                {
                    chemValue += perHeating * spec.chemistry.heating;
                    chemTypes++;
                }
                if (spec.chemistry.chilling > 0)
                {
                    chemValue += perChilling * spec.chemistry.chilling;
                    chemTypes++;
                }
                if (spec.chemistry.mechanical > 0)
                {
                    chemValue += perMechanical * spec.chemistry.mechanical;
                    chemTypes++;
                }
                if (spec.chemistry.skimming > 0)
                {
                    chemValue += perSkimming * spec.chemistry.skimming;
                    chemTypes++;
                }
                if (spec.chemistry.nitrateReacting > 0)
                {
                    chemValue += perNitrate * spec.chemistry.nitrateReacting;
                    chemTypes++;
                }
                if (spec.chemistry.uvSterilising > 0)
                {
                    chemValue += perUV * spec.chemistry.uvSterilising;
                    chemTypes++;
                }
                if (spec.chemistry.light > 0)
                {
                    chemValue += perLight * spec.chemistry.light;
                    chemTypes++;
                }
                if (spec.chemistry.GetAcid(null) > 0)
                {
                    chemValue += perAcid * spec.chemistry.GetAcid(null);
                    chemTypes++;
                }
                if (spec.chemistry.airConditioning > 0)
                {
                    chemValue += perAirConditioning * spec.chemistry.airConditioning;
                    chemTypes++;
                }
                // Each extra kind of effect multiplies by 1.6. Heating 10 alone gives 6, then
                // 6^1.3 ≈ 10.3. Adding mechanical 5 gives 11*1.6 = 17.6, then ^1.3 ≈ 41.6. With no
                // effects, chemValue stays 0 and adds nothing.
                chemValue *= Mathf.Pow(DifferentChemTypeMultiplier, chemTypes - 1);

                value += Mathf.Pow(chemValue, chemPowerUp);
                // The reliability factor, the per-tile discount and the linear factor scale the
                // whole running total, including any door or tank value added above.
                if (spec.chemistry.reliability.IsBetween(0, 100))
                    value *= Mathf.Pow(ChemistryData.GetReliabilityFactor(spec.chemistry.reliability), reliabilityPower);

                value *= pertileDiscount;
                value *= linearChemistryCost;
            }

            if (spec.seat != null)
            {
                // Requires a map. For example, prestige 2 on 3 tiles gives 10*(1+4)*3 = 150.
                value += benchBaseCost * (1 + Mathf.Pow(spec.seat.prestige, 2)) * spec.map.Count('x');
            }

            if (spec.pump != null)
            {
                value += Mathf.Pow(spec.pump.range * perPumpRange, chemPowerUp);
            }

            if (spec.compressor != null)
            {
                value += Mathf.Pow(spec.compressor.range * perCompressorRange, chemPowerUp);

                value += Mathf.Pow(spec.compressor.tankLimit * perCompressorTankLimit, chemPowerUp);
            }

            if (spec.vendingMachine != null)
            {
                // A vending machine is priced from its item box, so it must also have one.
                value += vendingMachineFactor * spec.itemBox.GetItemValue();
            }
            else if (spec.itemBox != null)
            {
                // Non-consumable stock costs its value per slot. Consumable stock costs three
                // times that.
                if (spec.itemBox.IsNonConsumable())
                    value += spec.itemBox.GetItemValue() * spec.itemBox.capacity;
                else
                    value += itemBoxCost * spec.itemBox.GetItemValue() * spec.itemBox.capacity;
            }

            if (spec.walkInside != null)
            {
                value += toiletCost * (1 + spec.walkInside.prestige);
            }

            AnimalStats fullStats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStatsFullyGrown);
            AnimalStats stats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);

            if (spec.aquascaping != null)
            {
                foreach (InfoBubbleComponents.AquascapingDataSet dataSet in InfoBubbleComponents.Type.aquascapingDataSets)
                {
                    if (ModInfo.IsDLCInstalled(dataSet.dlc))
                    {
                        // Only data sets whose DLC is installed count. For example, 4 plants give
                        // 4^1.5*5 = 40.
                        value += Mathf.Pow(dataSet.GetHowMany.Invoke(fullStats, null, true), aquascapingCostsPower[dataSet.type]) * aquascapingCostsMultiplier[dataSet.type];
                    }
                }
            }

            float animalPoints = 0;
            float animalPointsStage0 = 0;

            // Points are gathered for any spec with stats, not just animals. A non-animal keeps
            // the raw sum, which the decoration step below uses.
            if (fullStats != null)
            {
                PointValueSet set = fullStats.GetBasicPoints();
                foreach (PointType pointType in set.Keys)
                    animalPoints += perPointValue[pointType] * set[pointType];

                PointValueSet set2 = stats.GetBasicPoints();
                foreach (PointType pointType in set2.Keys)
                    animalPointsStage0 += perPointValue[pointType] * set2[pointType];
            }

            if (spec.animal != null)
            {
                // For example, 10 points become 10^1.2*0.35 ≈ 5.5.
                animalPoints = Mathf.Pow(animalPoints, animalPower);
                animalPointsStage0 = Mathf.Pow(animalPointsStage0, animalPower);
                animalPoints *= animalLinear;
                animalPointsStage0 *= animalLinear;

                // While still growing, a multi-stage animal is priced at the midpoint of its
                // stage-0 and fully grown value. The fully-grown cache skips this step.
                if (spec.animal.stages.Count > 1 && !fullyGrown)
                {
                    animalPoints = (animalPoints + animalPointsStage0) / 2f;
                }

                if (fullStats != null && fullStats.expensive != null)
                {
                    animalPoints *= Mathf.Pow(expensivePower, fullStats.expensive.value);
                }

                value += animalPoints;
            }

            if (spec.aquascaping != null)
            {
                // The enjoy-chance multiplier is about 1/15, so decoration value is a small share
                // of its points.
                float decorationPoints = Mathf.Pow(animalPoints, decorationPower) * decorationLinear;
                float decorationWillEnjoyChance = spec.aquascaping.PrestigeEnjoyChance() * decorationEnjoyChanceMultiplier;
                value += decorationPoints * decorationWillEnjoyChance;

                if (fullStats.increaseCoralGrowth != null)
                {
                    value += Mathf.Pow(fullStats.increaseCoralGrowth.value, coralGrowthPower) * coralGrowthMultiplier;
                }
            }

            if (spec.item != null)
            {
                // Dividing by the capital multiplier cancels the final multiplication below. On
                // Hard, an item worth 10 ends at 10 when dontScaleCost is set. Otherwise it ends
                // at 10*2.5 = 25, scaled only by the running multiplier.
                if (spec.item.dontScaleCost)
                    value += spec.item.itemValue / capitalCostMultiplier;
                else
                    value += spec.item.itemValue / capitalCostMultiplier * runningCostMultiplier;
            }

            if (spec.bin != null)
                value += binCost;

            if (spec.platform != null)
                value += platformCost;

            if (spec.autofeeder != null)
                value += autofeederCost * (Mathf.Pow(spec.autofeeder.capacityMultiplier, 1.322f));

            if (spec.map!=null)
                value += spec.map.GetCost();

            // -1 forces the base price to 0. Any other nonzero value replaces everything computed
            // above.
            if (spec.overrideCost != 0)
            {
                if (spec.overrideCost == -1)
                    value = 0;
                else
                    value = spec.overrideCost;
            }

            // This is applied after the override, so a -1 override plus a modifier still yields
            // the modifier.
            if (spec.modifyCost != 0)
            {
                value += spec.modifyCost;
            }
            return value * globalCostFactor * capitalCostMultiplier;
        }
        catch (Exception e)
        {
            throw new Exception("Error calculating cost of " + spec.id, e);
        }
    }

    /// <summary>
    /// Salary is the product of a talent sum and a shaped skill sum. With no talents the salary is
    /// 0. For example, feeding 3 with no other skill gives 3*2+3 = 9, and 9^0.75 ≈ 5.2. Fitness 2
    /// and memory 1 give 4+2 = 6. 5.2*6*0.029 ≈ 0.9, which rounds to 1 at Regular.
    /// </summary>
    internal int CalculateRealSalary(Dictionary<string, int> skills, Dictionary<string, int> talents)
    {
        // calculate talent cost
        int talentCost = 0;
        foreach (string talent in talents.Keys)
        {
            // Each talent is rounded separately, so memory 1 counts as 2, not 1.7.
            talentCost += Mathf.RoundToInt(talentValue[talent] * talents[talent]);
        }

        // calculate skill cost
        float skillCost = 0;
        Dictionary<string, int> skillLevels = new Dictionary<string, int>();
        int maxLevel = 0;
        foreach (string skill in skillValue.Keys)
        {
            int skillLevel = StaffDesign.GetSkillLevel(skill, skills, talents);
            skillLevels[skill] = skillLevel;
            skillCost += skillLevels[skill] * skillValue[skill];

            maxLevel = Mathf.Max(maxLevel, skillLevel);
        }
        // ensure characters with a high max skill are more expensive even with lower individual skill levels
        skillCost += maxLevel * 1f;
        skillCost = Mathf.Pow(skillCost, staffSkillPower);

        return Mathf.RoundToInt(skillCost * talentCost * globalStaffCostMultiplier * runningCostMultiplier);
    }

    internal int GetSellValue(ObjectData currentObject)
    {
        // A gift that is flagged to zero its cost sells for nothing.
        AnimalStats stats = currentObject.Get<AnimalStats>(Events.GetAnimalStats);
        if(stats != null && stats.cannotBeSoldPickedUp != null && stats.cannotBeSoldPickedUp.overrideCostToZeroIfGift && currentObject.isGift)
        {
            return 0;
        }

        // GetCost already rounds, so the sell factor applies to a whole number and the product is
        // rounded again.
        int originalCost = Mathf.RoundToInt(GetCost(currentObject) * currentObject.GetWithDefault(Events.GetSellFactor, 1f));

        return originalCost;
    }

    internal ResourceData.MoneyType GetMoneyType(ObjectSpec spec)
    {
        if (spec.animal != null)
            return ResourceData.MoneyType.Livestock;
        return ResourceData.MoneyType.Building;
    }

    /// <summary>
    /// The preset's costs value must be one of the four table keys. Cached prices are not
    /// recalculated here.
    /// </summary>
    public void SetDifficulty(DifficultyPreset preset)
    {
        capitalCostMultiplier = CapitalCosts[preset.costs];
        runningCostMultiplier = RunningCosts[preset.costs];
    }
}
