/*
 * Tracks the player's money, ecology, science and prestige points, the per-day money history and
 * the current rank. Init hooks NewDay, DailyGrant and the game-UI assignment handler to model
 * events, and Update must run every tick: it releases due bubbles from queued PointChain objects,
 * steps prestige one point toward a target, and rebuilds income totals when a change has flagged
 * them. Money changes are written into the last daily bucket of moneyHistoryByType, so OnCreate
 * must have created one first. UI work is handed to RenderThread.Do rather than run inline.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;

public class ResourceData
{
    public enum MoneyType
    {
        None, EntranceTickets, StaffSalaries, Electricity, Building, AnimalFood, EquipmentParts,
        FoodAndDrinkCosts, FoodAndDrinkSales, GiftShopSales, GiftShopCosts, Gift, DailyGrant, Livestock
    }

    /// <summary>
    /// Maps each point type, the negative kinds included, to its lowercase key string.
    /// </summary>
    public static Dictionary<PointType, string> nameByPointType = new Dictionary<PointType, string>()
    {
        { PointType.Ecology, "ecology" },
        { PointType.Science, "science" },
        { PointType.Prestige, "prestige" },
        { PointType.NegPrestige, "negPrestige" },
        { PointType.NegEcology, "negEcology" },
        { PointType.NegScience, "negScience" }
    };

    /// <summary>
    /// Only the three positive types are keys, so looking up a negative type here throws
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<PointType, PointType> negPointTypeByPointType = new Dictionary<PointType, PointType>()
    {
        { PointType.Ecology, PointType.NegEcology },
        { PointType.Science, PointType.NegScience },
        { PointType.Prestige, PointType.NegPrestige }
    };

    /// <summary>
    /// Running totals per point type; prestige is written only by DoPrestigeCalc, and NegScience
    /// bubbles subtract from Science.
    /// </summary>
    public AutoPrimitiveDictionary<PointType, int> points = new AutoPrimitiveDictionary<PointType, int>();

    public HashSet<PointChain> pointChains = new HashSet<PointChain>();
    /// <summary>
    /// One bucket per day with today last; NewDay trims the list back to MoneyHistoryLimit entries.
    /// </summary>
    public List<AutoPrimitiveDictionary<MoneyType, int>> moneyHistoryByType = new List<AutoPrimitiveDictionary<MoneyType, int>>();
    public AutoPrimitiveDictionary<PointType, int> pointHistoryByType = new AutoPrimitiveDictionary<PointType, int>();
    /// <summary>
    /// Latest estimated income per generating object; the combined total is rebuilt lazily via
    /// updateAllIncomeTotals.
    /// </summary>
    Dictionary<ObjectData, PointValueSet> incomeEstimates = new Dictionary<ObjectData, PointValueSet>();
    PointValueSet lastIncomeTotal = new PointValueSet();
    /// <summary>
    /// Starts true so the first reader sees the history as changed; GetMoneyHistory clears it.
    /// </summary>
    private bool moneyHistoryChanged = true;
    const int MoneyHistoryLimit = 7;
    /// <summary>
    /// Upper cap applied on every money change; because it is below UnlimitedMoney, ordinary gains
    /// can never land on that sentinel.
    /// </summary>
    const int MaxMoney = 9999999;
    private Model model;
    public int money;
    public int rankNumber;
    public int basePrestige;
    [JsonIgnore]
    public const int UnlimitedMoney = 10000000; //just big enough to create the symbolic access to unlimited money.. enough for money numbers less than 9999999.
    /// <summary>
    /// Cached entry for rankNumber, refreshed in Init and RankUp.
    /// </summary>
    private Rank rank;
    /// <summary>
    /// Ticks left before prestige moves its next single point toward the target.
    /// </summary>
    private int prestigeMoveTimer;
    private bool updateAllIncomeTotals;
    public int firstDayOfHistory;
    /// <summary>
    /// While positive, prestige may still rise but not fall; DoPrestigeCalc decrements it once per
    /// tick.
    /// </summary>
    public int prestigeCannotDropForTicks;
    /// <summary>
    /// Guarantees at least one history bucket so CurrentMoneyHistory has an element to index, and
    /// restarts day numbering at 1.
    /// </summary>
    public void OnCreate(Model model)
    {
        if (moneyHistoryByType.Count == 0)
            moneyHistoryByType.Add(new AutoPrimitiveDictionary<MoneyType, int>());
        firstDayOfHistory = 1;
    }

    /// <summary>
    /// Must run before Update or any money or point call, since they all read model; rank is
    /// rebuilt from the stored rankNumber.
    /// </summary>
    public void Init(Model model)
    {
        this.model = model;
        model.dateAndTimeData.OnNewDay += NewDay;
        model.OnAssignToGameUI += OnAssignToGameUI;
        rank = GetRankByIndex(rankNumber);
        model.dateAndTimeData.OnPreDaySummary += DailyGrant;
    }

    /// <summary>
    /// Credits the grant at the entrance position and books it under DailyGrant; a zero or negative
    /// grant does nothing.
    /// </summary>
    private void DailyGrant()
    {
        if (model.gameParameters.dailyGrant > 0)
            ChangeMoneyAt(model.gameParameters.dailyGrant, model.GetObjectByTag("entrance").Get<Vector3>(Events.GetPosition), MoneyType.DailyGrant);
    }

    /// <summary>
    /// Refreshes income totals first so the bars initialised below show current values; the
    /// prestige bar is skipped while the rating is zero.
    /// </summary>
    void OnAssignToGameUI()
    {
        UpdateAllIncomeTotals();
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[PointType.Ecology].Init();
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[PointType.Science].Init();
            if (GetCurrentPrestigeRating() != 0)
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.prestigeBar.SetIncome(GetCurrentPrestigeRating(), IsAtMaxRank() ? 0 : rank.nextRankAt, rankNumber);
        });
    }

    /// <summary>
    /// Walks the ranks in list order and, at the first whose nextRankAt exceeds the rating,
    /// interpolates between the previous threshold and this one. Example: previous threshold 100,
    /// nextRankAt 200, rankNumber 3, rating 150 gives (150-100)/(200-100)+3-1 = 2.5. previousHigher
    /// is a float, so the division is not truncated. A rating past every threshold returns the last
    /// rank's number.
    /// </summary>
    internal float GetFractionalRankNumber()
    {
        float previousHigher = 0;
        foreach (var rank in model.gameParameters.ranks)
        {
            int prestige = GetCurrentPrestigeRating();
            if (prestige < rank.nextRankAt)
                return (prestige - previousHigher) / (rank.nextRankAt-previousHigher) + rank.rankNumber - 1;
            previousHigher = rank.nextRankAt;
        }
        return model.gameParameters.ranks[model.gameParameters.ranks.Count - 1].rankNumber;
    }

    /// <summary>
    /// Opens a new day's bucket and, once there are more than seven, drops the oldest and shifts
    /// firstDayOfHistory so day labels follow the window.
    /// </summary>
    private void NewDay()
    {
        moneyHistoryByType.Add(new AutoPrimitiveDictionary<MoneyType, int>());
        if (moneyHistoryByType.Count > MoneyHistoryLimit)
        {
            moneyHistoryByType.RemoveAt(0);
            firstDayOfHistory++;
        }
        moneyHistoryChanged = true;
        // Runs after the new bucket is added, so the check reads the day that just ended.
        CheckMoneyAchievements();
    }

    /// <summary>
    /// Base prestige counts toward the rating at once, unlike points[Prestige], which moves
    /// gradually toward its target.
    /// </summary>
    internal void AddBasePrestige(int value)
    {
        basePrestige += value;
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.prestigeBar.SetIncome(GetCurrentPrestigeRating(), IsAtMaxRank() ? 0 : rank.nextRankAt, rankNumber);
            SingletonPrefab<Backbone>.instance.gameUI.floatTextManager.FloatTextAtMouse(Utility.GetPrestigeString(value), 0, true, 0.33f);
        });
        CheckForRankUp();
    }


    /// <summary>
    /// Per-tick step: each chain emits at most one bubble per call, and a chain is dropped once its
    /// remaining points reach zero or below.
    /// </summary>
    public void Update()
    {
        int currentTickNumber = model.tickNumber;

        // Removals are collected and applied after the loop because modifying a HashSet while
        // enumerating it throws.
        HashSet<PointChain> pointChainsForDeletion = new HashSet<PointChain>();
        foreach (PointChain p in pointChains)
        {
            if (p.Update(currentTickNumber))
            {
                AddPointAt(p.GetHighestPointType(p.pointsPerBubble), p.where, p.pointsPerBubble);
                if (p.remainingPoints <= 0)
                    pointChainsForDeletion.Add(p);
            }
        }
        foreach (PointChain p in pointChainsForDeletion)
            pointChains.Remove(p);


        DoPrestigeCalc();

        // Income totals are rebuilt at most once per tick however many estimates changed.
        if(updateAllIncomeTotals)
        {
            updateAllIncomeTotals = false;
            UpdateAllIncomeTotals();
        }
    }

    /// <summary>
    /// While paused only the income refresh runs; chains and prestige stay frozen.
    /// </summary>
    public void UpdateWhilePaused()
    {
        if (updateAllIncomeTotals)
        {
            updateAllIncomeTotals = false;
            UpdateAllIncomeTotals();
        }
    }

    internal int GetPoints(PointType pointType)
    {
        return points[pointType];
    }

    internal bool HasMoney(int v)
    {
        // The sentinel value counts as enough money for any cost.
        return (money >= v) || money == UnlimitedMoney;
    }

    /// <summary>
    /// Pays out a PointValueSet as timed bubbles; each bubble goes to whichever type still has the
    /// largest remaining sum.
    /// </summary>
    public class PointChain : IComparable<PointChain>
    {
        public int nextTick;
        public int period;
        public int remainingPoints;
        public int pointsPerBubble = 1;
        public SerializableVector3 where;
        public PointValueSet pointSums;

        public PointChain() { }

        /// <summary>
        /// A zero duration defaults to 12 ticks and the total is the sum of rounded values.
        /// Example: 3 points over 12 ticks gives a period of 12/3 = 4, doubled to 8 and then 16,
        /// with 4 points per bubble.
        /// </summary>
        public PointChain(PointValueSet pointSums, Vector3 where, int startTick, int totalDuration)
        {
            if (totalDuration == 0)
                totalDuration = 12;
            nextTick = startTick;
            foreach (float v in pointSums.Values)
                remainingPoints += Mathf.RoundToInt(v);
            // The divisor is forced to 1 when the total is zero, avoiding division by zero.
            period = Mathf.Max(1, Mathf.CeilToInt(totalDuration/(remainingPoints == 0 ? 1 : remainingPoints)));
            // Keeps bubbles at least 12 ticks apart; doubling period and pointsPerBubble together
            // keeps the payout rate about the same.
            while (period < 12)
            {
                period *= 2;
                pointsPerBubble *= 2;
            }
            this.pointSums = pointSums;
            this.where = where;
        }

        /// <summary>
        /// Fires at most once per call; a chain that has fallen behind catches up one period per
        /// tick.
        /// </summary>
        public bool Update(int currentTickNumber)
        {
            if (nextTick <= currentTickNumber)
            {
                nextTick += period;
                remainingPoints -= pointsPerBubble;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Orders chains by their next due tick; equal ticks compare as equal.
        /// </summary>
        public int CompareTo(PointChain other)
        {
            if (nextTick > other.nextTick) return 1;
            if (nextTick < other.nextTick) return -1;
            return 0;
        }

        /// <summary>
        /// Values are truncated to int and the comparison is strict, so on a tie the first key
        /// enumerated wins; an empty set yields Ecology. Deducting the bubble from the chosen type
        /// spreads later bubbles across the other types.
        /// </summary>
        public PointType GetHighestPointType(int pointsPerBubble)
        {
            PointType highestPointType = PointType.Ecology;
            int max = -1;
            foreach (PointType pointType in pointSums.Keys)
            {
                int v = (int)pointSums[pointType];
                if(max == -1 || v > max)
                {
                    highestPointType = pointType;
                    max = v;
                }
            }
            pointSums[highestPointType] -= pointsPerBubble;
            return highestPointType;
        }
    }

    /// <summary>
    /// The set is cloned because GetHighestPointType deducts from it, which would otherwise change
    /// the caller's copy. Chains whose rounded total is zero are discarded.
    /// </summary>
    public void ChangePointsAt(PointValueSet pointSums, Vector3 where, int delayTicks = 0, int durationTicks = 0)
    {
        int currentTickNumber = model.tickNumber;
        PointChain chain = new PointChain(pointSums.Clone(), where, currentTickNumber + delayTicks, durationTicks);
        if (chain.remainingPoints != 0)
            pointChains.Add(chain);
    }

    /// <summary>
    /// Prestige bubbles only animate, since DoPrestigeCalc owns prestige. NegScience is booked as a
    /// negative Science change; other types are added to their own key. visualType keeps the
    /// original type so the animation matches the bubble.
    /// </summary>
    public void AddPointAt(PointType type, Vector3 where, int pointsPerBubble)
    {
        PointType visualType = type;
        if(type == PointType.Prestige || type == PointType.NegPrestige) {
            // this is now handled in DoPrestigeCalc()
        } else
        {
            if (type == PointType.NegScience)
            {
                type = PointType.Science;
                pointsPerBubble = -pointsPerBubble;
            }
            points[type] += pointsPerBubble;
            model.playerData.unlockableManager.PointEarned(type, false);
            pointHistoryByType[type] += pointsPerBubble;
        }

        // add point animation
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameScene.pointMeshByType[visualType].AddPoint(where);
        });
    }

    /// <summary>
    /// Zero changes are ignored. Gains are capped at MaxMoney, with no lower bound, and the
    /// sentinel balance is left untouched, yet the change is still booked in history. Spending also
    /// plays the purchase sound.
    /// </summary>
    internal void ChangeMoneyAt(int v, Vector3 where, MoneyType moneyType)
    {
        if (v == 0)
            return;
        if (money != UnlimitedMoney)
            money = Mathf.Min(MaxMoney, money + v);
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.UpdateMoney(money);
            SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.FloatText(Utility.GetMoneyString(v), where, 0 , v >=0);
            if(v < 0)
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("buy_anything"));
        });
        ChangeMoneyHistory(moneyType, v);
    }

    /// <summary>
    /// Unlike ChangeMoneyAt, a zero change is still shown and booked, and no sound plays.
    /// </summary>
    internal void ChangeMoneyAtMouse(int v, MoneyType moneyType, float delay = 0)
    {
        if (money != UnlimitedMoney)
            money = Mathf.Min(MaxMoney, money + v);
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.UpdateMoney(money);
            SingletonPrefab<Backbone>.instance.gameUI.floatTextManager.FloatTextAtMouse(Utility.GetMoneyString(v), delay, v >= 0, 0.5f);
        });
        ChangeMoneyHistory(moneyType, v);
    }
    /// <summary>
    /// Applies the change at once with no bubble chain and no point history entry; only gains
    /// notify the unlockable manager.
    /// </summary>
    internal void ChangePointsAtMouse(PointType type, int v, float delay = 0)
    {
        if (type == PointType.Prestige)
        {
            Debug.LogWarning("Giving prestige points directly is not currently supported.");
            return;
        }
        points[type] += v;
        if (v > 0)
            model.playerData.unlockableManager.PointEarned(type, true);
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.floatTextManager.FloatTextAtMouse(Utility.TextSprite((type).ToString().ToLowerInvariant()) + v, delay, v >= 0, 0.5f);
        });
    }

    /// <summary>
    /// Only flags a rebuild; the totals are recomputed on the next Update or UpdateWhilePaused.
    /// </summary>
    internal void RemovePointGenerator(ObjectData o)
    {
        incomeEstimates.Remove(o);
        updateAllIncomeTotals = true;
    }

    internal void UpdateEstimatedPointIncome(ObjectData o, PointValueSet pointValueSet)
    {
        incomeEstimates[o] = pointValueSet;
        updateAllIncomeTotals = true;
    }

    /// <summary>
    /// Sums every object's estimate from scratch, so removed objects drop out; the bars update only
    /// once the model is bound to the game UI.
    /// </summary>
    void UpdateAllIncomeTotals()
    {
        lastIncomeTotal.Clear();
        foreach (PointValueSet income in incomeEstimates.Values)
            lastIncomeTotal += income;

        if (model.assignedToGameUI)
        {
            RenderThread.Do(() =>
            {
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.ecologyBar.SetIncome((int)lastIncomeTotal[PointType.Ecology]);
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.scienceBar.SetIncome((int)lastIncomeTotal[PointType.Science]);
            });
        }
    }

    public int GetEstimatedIncome(PointType type)
    {
        return (int)lastIncomeTotal[type];
    }

    private void ChangeMoneyHistory(MoneyType moneyType, int v)
    {
        CurrentMoneyHistory()[moneyType] +=  v;
        moneyHistoryChanged = true;
    }

    /// <summary>
    /// Today's bucket is the last element; an empty list would throw here.
    /// </summary>
    private AutoPrimitiveDictionary<MoneyType,int> CurrentMoneyHistory()
    {
        return moneyHistoryByType[moneyHistoryByType.Count-1];
    }

    /// <summary>
    /// Reading clears the flag, so IsMoneyHistoryChanged stays true only until the next read.
    /// </summary>
    public List<AutoPrimitiveDictionary<MoneyType, int>> GetMoneyHistory()
    {
        moneyHistoryChanged = false;
        return moneyHistoryByType;
    }
    
    internal int GetFirstDayOfHistory()
    {
        return firstDayOfHistory;
    }

    internal int GetPointHistory(PointType pointType)
    {
        return pointHistoryByType[pointType];
    }

    internal bool IsMoneyHistoryChanged()
    {
        return moneyHistoryChanged;
    }

    public void ResetPointHistory(PointType pointType)
    {
        pointHistoryByType[pointType] = 0;
    }

    /// <summary>
    /// Moves prestige one point toward the target whenever the timer runs out, then waits speed /
    /// |diff|^0.3 ticks, capped at maxTicksBetweenPrestigeChange. Example: a gap of 32 gives 32^0.3
    /// ≈ 2.83, so a speed of 100 waits round(35.3) = 35 ticks, and larger gaps move faster.
    /// Prestige never goes below 0. While drops are blocked the timer is still reset and the rank
    /// check still runs.
    /// </summary>
    private void DoPrestigeCalc()
    {
        if (prestigeCannotDropForTicks > 0)
            prestigeCannotDropForTicks--;
        int diffToTargetPrestige = model.playerData.prestigeList.GetTargetPrestige() - points[PointType.Prestige];
        if (diffToTargetPrestige != 0)
        {
            prestigeMoveTimer--;
            if (prestigeMoveTimer <= 0)
            {
                if (prestigeCannotDropForTicks <= 0 || diffToTargetPrestige > 0)
                    points[PointType.Prestige] = Mathf.Max(0, points[PointType.Prestige] + Utility.Sign(diffToTargetPrestige));
                if (diffToTargetPrestige < 0)
                    prestigeMoveTimer = Mathf.Min(Parameters.values.maxTicksBetweenPrestigeChange, Mathf.RoundToInt(Parameters.values.prestigeChangeSpeedDown / Mathf.Pow(Mathf.Abs(diffToTargetPrestige), 0.3f)));
                else if (diffToTargetPrestige > 0)
                    prestigeMoveTimer = Mathf.Min(Parameters.values.maxTicksBetweenPrestigeChange, Mathf.RoundToInt(Parameters.values.prestigeChangeSpeedUp / Mathf.Pow(Mathf.Abs(diffToTargetPrestige), 0.3f)));
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.gameBar.prestigeBar.SetIncome(GetCurrentPrestigeRating(), IsAtMaxRank() ? 0 : rank.nextRankAt, rankNumber);
                });
                CheckForRankUp();
            }
        }
    }

    /// <summary>
    /// Raises no rank itself; it queues a forced rank-up pause, and the IsAlreadyRankUpForcePause
    /// guard keeps repeated calls from stacking pauses.
    /// </summary>
    private void CheckForRankUp()
    {
        if(GetCurrentPrestigeRating() >= rank.nextRankAt && !IsAtMaxRank() && !model.dateAndTimeData.IsAlreadyRankUpForcePause())
        {
            model.playerData.unlockableManager.ClearSkippedResearch();
            model.dateAndTimeData.AddForcedPausedState(new ForcedPause()
            {
                statementCode = "rankUpPrestige", image = "prestige", ignoreColorBlock = true, researchWindow = PointType.Prestige
            });
        }
        CheckForRankAchievements();
    }

    public bool IsAtMaxRank()
    {
        // maxRank-1 is treated as the last reachable rank index.
        return rankNumber >= model.gameParameters.maxRank-1;
    }

    internal int GetCurrentPrestigeRating()
    {
        return points[PointType.Prestige] + basePrestige;
    }

    public Rank GetRankByIndex(int rankNumber)
    {
        return model.gameParameters.ranks[rankNumber];
    }

    public Rank GetCurrentRank()
    {
        return rank;
    }

    /// <summary>
    /// GetRankByIndex throws if the incremented number runs past the ranks list.
    /// </summary>
    internal void RankUp()
    {
        rankNumber++;
        rank = GetRankByIndex(rankNumber);

        // Add all the unlockables which we might have met the requirements for during the Pauses,
        // so we don't show them as "New" on the Dashboard.
        model.playerData.unlockableManager.AutoUnlockStuff(false);
        model.playerData.unlockableManager.UpdateUnlockableSpecs();

        RenderThread.Do(() =>
        {
            if(SingletonPrefab<Backbone>.instance.gameUI != null)
                SingletonPrefab<Backbone>.instance.gameUI.UpdateOnRankUp();
        });
    }

    internal int GetEntrancePrice()
    {
        if (model.gameParameters.noEntrancePrice)
            return 0;
        return model.gameParameters.GetEntrancePrice(rankNumber);
    }

    /// <summary>
    /// Reads the last completed day (Count-2), adding ticket, food and drink, and gift shop
    /// entries; costs were booked with their sign, so they reduce the sum. Salaries, building and
    /// other types are left out.
    /// </summary>
    internal int GetLatestOperatingProfit()
    {
        if (moneyHistoryByType.Count < 2)
            return 0;
        var dict = moneyHistoryByType[moneyHistoryByType.Count -2];
        return dict[MoneyType.EntranceTickets] + dict[MoneyType.FoodAndDrinkSales] + dict[MoneyType.FoodAndDrinkCosts] + dict[MoneyType.GiftShopSales] + dict[MoneyType.GiftShopCosts];
    }

    private void CheckForRankAchievements()
    {
        if (model.scenarioSetup != null)
        {
            // setRankUpAchievementAlready stops this pair from being granted again by the same
            // instance.
            if (rankNumber == 11 && !setRankUpAchievementAlready)
            {
                if (model.scenarioSetup.id == "standard" && model.gameParameters.IsDifficultyOneOf(SandBox.normal.id, SandBox.hard.id, SandBox.brutal.id))
                { // Completed Standard Plan on Sandbox >= Normal and made it over Rank 12
                    SingletonPrefab<Backbone>.instance.storefront.SetAchievement("standard_sandbox_rank_12");
                    setRankUpAchievementAlready = true;
                }
                else if(model.scenarioSetup.id == "limitedSupply" && model.gameParameters.IsDifficultyOneOf(SandBox.normal.id, SandBox.hard.id, SandBox.brutal.id))
                { // Completed Tough Times on Sandbox >= Normal and made it over Rank 12
                    SingletonPrefab<Backbone>.instance.storefront.SetAchievement("limited_sandbox_rank_12");
                    setRankUpAchievementAlready = true;
                }
            }
            // The later checks skip granting by looking in the storefront's set of achievements
            // already given.
            if (rankNumber == model.gameParameters.maxRank - 1 && model.scenarioSetup.id == "quickStart" && model.gameParameters.IsDifficultyOneOf(SandBox.hard.id, SandBox.brutal.id) && model.playerData.unlockableManager.EverythingUnlocked(PointType.Ecology) && !SingletonPrefab<Backbone>.instance.storefront.setAchievements.Contains("quick_sandbox_everything_unlocked"))
            {
                SingletonPrefab<Backbone>.instance.storefront.SetAchievement("quick_sandbox_everything_unlocked");
            }
            if (model.scenarioSetup.id == "quickStart") 
                if(model.gameParameters.IsDifficultyOneOf(SandBox.hard.id, SandBox.brutal.id) && GetCurrentPrestigeRating() >= 10000 && !SingletonPrefab<Backbone>.instance.storefront.setAchievements.Contains("quick_veteran"))
                {
                    SingletonPrefab<Backbone>.instance.storefront.SetAchievement("quick_veteran");
                }
        }
    }

    /// <summary>
    /// Needs a completed day, so nothing happens until the history holds two buckets.
    /// </summary>
    private void CheckMoneyAchievements()
    {
        if (moneyHistoryByType.Count < 2)
            return;

        if (!dailyRevenueFoodDrinkGiftShop4000Set)
        {
            var dict = moneyHistoryByType[moneyHistoryByType.Count - 2];
            if (dict[MoneyType.FoodAndDrinkSales] + dict[MoneyType.FoodAndDrinkCosts] + dict[MoneyType.GiftShopSales] + dict[MoneyType.GiftShopCosts] >= 4000)
            {
                SingletonPrefab<Backbone>.instance.storefront.SetAchievement("daily_revenue_food_drink_giftshop_4000");
                dailyRevenueFoodDrinkGiftShop4000Set = true;
            }
        }
    }

    /// <summary>
    /// Static, so once granted it is not checked again by any instance for the rest of the process.
    /// </summary>
    private static bool dailyRevenueFoodDrinkGiftShop4000Set = false;
    private bool setRankUpAchievementAlready = false;
}
