/*
 * Generates side objectives on a schedule from weighted random picks among the store's objectives
 * whose conditions hold. NewDay sets the next due day, and Update makes up to MaxAttempts tries,
 * one per call, in the closing ticks of the day before it. Each success adds the generated section
 * or message to the scenario and records its rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SideObjectiveManager {
    const int MaxAttempts = 20;
    const int GeneratePerDay = 1;
    public HashSet<string> rewardTracker; //track all completed quests and all rewards won so far, to automatically prevent objectives that would just give the same reward again
    public HashSet<string> objectiveTracker; //track completed
    public List<string> rewardsToUseNext; // lumping all accessible rewards from quest and message together, so objectives have a way to [access] a [reusable] reward like "workshop"
    public int nextObjectiveOnDay;
    public int lastObjectiveNumber;
    ScenarioData scenario;
    Model model;
    WeightedChoice<SideObjective> weightedChoice;
    WeightedChoice<SideObjective> weightedChoiceIgnoreRewardTracker;
    /// <summary>
    /// At or above MaxAttempts no further tries happen until a reset; InitGeneration sets it there
    /// when there is nothing to choose.
    /// </summary>
    int attemptNumber;
    int nGen;

    internal void Setup(ScenarioSetup setup) {
        rewardTracker = new HashSet<string>();
        objectiveTracker = new HashSet<string>();
        rewardsToUseNext = new List<string>();
    }

    internal void Init(ScenarioData scenarioData, Model model) {
        scenario = scenarioData;
        this.model = model;
        weightedChoice = new WeightedChoice<SideObjective>(model.RandomRange);
        weightedChoiceIgnoreRewardTracker = new WeightedChoice<SideObjective>(model.RandomRange);
        model.dateAndTimeData.OnNewDay += NewDay;
        if (rewardsToUseNext == null) rewardsToUseNext = new List<string>();
        if (objectiveTracker == null) objectiveTracker = new HashSet<string>();
        if (model.IsJustCreated()) {
            GenerateNewObjectiveInstant(Parameters.values.numberOfStartingSandboxObjectives);
            SetNextObjectiveDay();
        }
    }

    /// <summary>
    /// Both choosers get identical entries; they diverge only when a failing objective is dropped
    /// from the chooser in use.
    /// </summary>
    private void InitGeneration() {
        try {
            objectiveList.Clear();
            objectiveList.AddRange(Backbone.instance.store.objectives);
            objectiveList.RemoveAll((obj) => !obj.IsConditionsMet(model, objectiveTracker));
            weightedChoice.Clear();
            weightedChoiceIgnoreRewardTracker.Clear();
            foreach (var o in objectiveList) {
                weightedChoice.AddChoice(o, o.GetAdjustedFrequency());
                weightedChoiceIgnoreRewardTracker.AddChoice(o, o.GetAdjustedFrequency());
            }
            if (!weightedChoice.IsAnyChoices()) {
                Debug.LogWarning("Error: No valid objectives to choose from.");
                attemptNumber = MaxAttempts;
            }
        } catch (Exception e) {
            Debug.LogException(new Exception("Error: Could not collate objectives into list.", e));
            attemptNumber = MaxAttempts;
        }
    }

    internal int GetNextSideObjectiveNumber() {
        lastObjectiveNumber++;
        return lastObjectiveNumber;
    }

    List<SideObjective> objectiveList = new List<SideObjective>();

    /// <summary>
    /// Tries start on the day before the due day, within its last MaxAttempts ticks; the choosers
    /// are filled on the first try.
    /// </summary>
    public void Update() {
        if (model.dayTick.dayNumber >= nextObjectiveOnDay - 1 && nGen < GeneratePerDay && attemptNumber < MaxAttempts // (if it is the day before a new objective is supposed to appear) and not enough objectives generated for today and not ran out of time
             && model.dayTick.timeTickNumber >= DateAndTimeData.TicksInDay - MaxAttempts // by the end of the day
             ) {
            if (attemptNumber == 0) InitGeneration();
            if (GenerateNewObjective()) {
                nGen++;
                RemoveInvalidatedObjectivesFromChoosers();
            }
            attemptNumber++;
        }
    }

    /// <summary>
    /// After a success, drops from both choosers any objective whose conditions no longer hold, so
    /// later picks skip it.
    /// </summary>
    private void RemoveInvalidatedObjectivesFromChoosers() {
        foreach (var o in objectiveList) {
            if (!o.IsConditionsMet(model, objectiveTracker)) {
                weightedChoice.RemoveChoice(o);
                weightedChoiceIgnoreRewardTracker.RemoveChoice(o);
            }
        }
    }

    /// <summary>
    /// Counters reset only once the due day is reached, so no tries happen in between.
    /// </summary>
    private void NewDay() {
        if (model.dayTick.dayNumber >= nextObjectiveOnDay) {
            nGen = 0;
            attemptNumber = 0;
            SetNextObjectiveDay();
        }
    }

    /// <summary>
    /// Example: on day 10 with none of the three settings equal to 1 the due day is 12 and tries
    /// run at the end of day 11; with any equal to 1 the due day is 11 and tries run at the end of
    /// day 10.
    /// </summary>
    private void SetNextObjectiveDay() {
        int minimumWaitTime = (model.scenarioSetup.sideObjectives == 1 || model.scenarioSetup.trades == 1 || model.scenarioSetup.merchants == 1) ? 1 : 2;
        nextObjectiveOnDay = model.dayTick.dayNumber + minimumWaitTime;
    }

    /// <summary>
    /// Zeroes the counters afterwards so scheduled generation starts fresh.
    /// </summary>
    public void GenerateNewObjectiveInstant(int n) {
        nGen = 0;
        attemptNumber = 0;
        InitGeneration();
        while (nGen < n && attemptNumber < MaxAttempts) {
            if (GenerateNewObjective()) {
                nGen++;
                RemoveInvalidatedObjectivesFromChoosers();
            }
            attemptNumber++;
        }
        nGen = 0;
        attemptNumber = 0;
    }

    public bool GenerateNewObjective() {
        try {
            SideObjective o = null;
            ScenarioSection generatedSection = null;
            MessageData generatedMessage = null;
            // Tries 0 to 9 use weightedChoice; later tries use the second chooser and pass true to
            // Generate.
            int method = (attemptNumber < MaxAttempts / 2) ? 0 : 1;

            var chooser = method == 0 ? weightedChoice : weightedChoiceIgnoreRewardTracker;
            try {
                o = chooser.Choose();
            } catch (Exception) {
                return false;
            }
            try {
                o.Generate(model, scenario, this, method == 1, out generatedSection, out generatedMessage);
            } catch (Exception) {
                // Only the chooser in use drops the objective, so the other can still pick it in
                // later tries.
                chooser.RemoveChoice(o);
                return false;
            }
            if (generatedSection == null && generatedMessage == null) return false;
            if (generatedSection != null) {
                scenario.AddSectionDuringGameplay(generatedSection);
                Debug.Log("Generated objective: {0}".Insert(generatedSection.sectionId));
                AddToRewardTracker(generatedSection);
            }
            if (generatedMessage != null) {
                scenario.Do(new ScenarioAction() { message = generatedMessage }, null);
                if (generatedSection == null && o != null) Debug.Log("Generated message: {0}".Insert(o.id));
                AddToRewardTracker(generatedMessage);
            }
        } catch (Exception e) {
            Debug.LogException(new Exception("Error: Could not generate a new objective at all.", e));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Records the objects spec when the reward has objects, otherwise the unlock, never both.
    /// </summary>
    private void AddToRewardTracker(ScenarioSection generatedSection) {
        if (generatedSection.reward != null) {
            if (generatedSection.reward.objects != null) AddToRewardTracker(generatedSection.reward.objects.spec);
            else if (generatedSection.reward.unlock != null) AddToRewardTracker(generatedSection.reward.unlock);
        }
    }

    private void AddToRewardTracker(MessageData message) {
        if (message.enclosedCreateOne != null) {
            foreach (string s in message.enclosedCreateOne) {
                AddToRewardTracker(s);
            }
        }
        if (message.buttons != null) {
            foreach (var b in message.buttons) {
                if (b.doOnClick != null) {
                    // For each action an unlock takes precedence over unlockMany.
                    foreach (ScenarioAction sa in b.doOnClick) {
                        if (sa.unlock != null) AddToRewardTracker(sa.unlock);
                        else if (sa.unlockMany != null) foreach (string s in sa.unlockMany) AddToRewardTracker(s);
                    }
                }
            }
        }
        if (message.trade != null) {
            if (message.trade.doOnComplete != null) {
                foreach (ScenarioAction sa in message.trade.doOnComplete) {
                    if (sa.unlock != null) AddToRewardTracker(sa.unlock);
                    else if (sa.unlockMany != null) foreach (string s in sa.unlockMany) AddToRewardTracker(s);
                }
            }
        }
    }

    private void AddToRewardTracker(string id) {
        rewardTracker.Add(id);
    }

    public void AddToObjectivesTracker(string id) {
        objectiveTracker.Add(id);
    }
}
