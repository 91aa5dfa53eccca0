/*
 * Runs a scenario's scripted flow: a list of sections, a set of global triggers and an optional
 * side-objective manager, all driven each tick by Update. Init must run first: it builds the id
 * lookup and hands the model to every section. Update then starts the pending start section once,
 * fires any global trigger whose conditions are met, and advances one current section per call in
 * round-robin order. Triggers and sections react by passing ScenarioAction lists to Do, which
 * applies one effect per action to the model and defers UI and sound work to the render thread.
 * The sandbox setup methods generate merchant, trade and side-objective triggers ahead of time,
 * gated on prestige thresholds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;

public class ScenarioData
{
    /// <summary>
    /// Optional; Init, Update and SetForSandbox only touch it when it is non-null.
    /// </summary>
    public SideObjectiveManager sideObjectiveManager;
    /// <summary>
    /// Passed back to the menu on returnToCampaignScreen and used with campaignNumber to record
    /// progress on completeLevel.
    /// </summary>
    public string campaign;
    public int campaignNumber;
    /// <summary>
    /// Id of the section to start on the first Update; cleared after use so it starts only once.
    /// </summary>
    public string startSection;
    /// <summary>
    /// Ids of the sections that are running now; Update checks one of them per call.
    /// </summary>
    public List<string> currentSections;
    /// <summary>
    /// The serialized list of sections; sectionById is a lookup over the same objects and must be
    /// kept in step with it.
    /// </summary>
    public List<ScenarioSection> sections;
    /// <summary>
    /// Triggers that belong to no section; Do treats actions fired with a null section as global.
    /// </summary>
    public List<Trigger> globalTriggers;
    /// <summary>
    /// Per-object death message overrides keyed by object UID; see GetDeathMessageForObject.
    /// </summary>
    public Dictionary<int, string> deathMessageByUID;
    public bool didHover;
    public bool didPan;
    public bool didOrbit;
    public bool didZoom;
    public bool didHome;
    public bool didMove;

    [JsonIgnore]
    public Dictionary<string, ScenarioSection> sectionById = new Dictionary<string, ScenarioSection>();
    private Model model;
    private int counter;
    private bool initialised;
    [JsonIgnore]
    public bool objectivesAnimating;
    [JsonIgnore]
    int sectionCheckIndex;

    private static Dictionary<int, float> offsetByDifferentTypes = new Dictionary<int, float> { { 0, 0 }, { 1, 0 }, { 2, 0.5f }, { 3, 0.33f } };

    /// <summary>
    /// Must run before Update and before any lookup by section id. Indexing by sectionId means a
    /// later duplicate id replaces the earlier one in the lookup, though both stay in sections and
    /// both are initialised.
    /// </summary>
    internal void Init(Model model)
    {
        this.model = model;
        foreach (var s in sections) {
            sectionById[s.sectionId] = s;
            s.Init(model, this);
        }
        if (globalTriggers != null) {
            foreach (var t in globalTriggers) {
                // Global triggers have no owning section, so null is passed.
                t.Load(null);
            }
        }
        if (sideObjectiveManager != null) {
            sideObjectiveManager.Init(this, model);
        }
    }

    /// <summary>
    /// Called once per model tick; the order is start section, then global triggers, then one
    /// current section, then side objectives.
    /// </summary>
    internal void Update()
    {
        // Consuming startSection here rather than in Init lets sections finish Init before any of
        // them starts.
        if (startSection != null) {
            sectionById[startSection].Start();
            startSection = null;
        }

        if (globalTriggers != null) {
            // Iterates over a copy so that actions which change globalTriggers cannot break the
            // enumeration partway through.
            foreach (var t in new List<Trigger>(globalTriggers)) {
                // A trigger fires at most once: it is marked inactive right after its actions run,
                // and only ActivateGlobalTrigger can turn it back on.
                if (!t.inactive && t.IsComplete(model)) {
                    Do(t.doOnTrigger, null);
                    t.inactive = true;
                }
            }
        }

        // Only one section is checked per call, which spreads the work over several ticks. With
        // three current sections and the index at 2, a true result from the third moves the index
        // to 3. The next call resets it to 0.
        if (currentSections != null && currentSections.Count > 0) {
            // Entries can be removed between calls, which can leave the index past the end.
            if (sectionCheckIndex >= currentSections.Count) {
                sectionCheckIndex = 0;
            }
            var s = currentSections[sectionCheckIndex];
            if (sectionById.TryGetValue(s, out var section)) {
                // The index only advances when the section's Update returns true; otherwise the
                // same section is checked again on the next call.
                if (section.Update()) {
                    sectionCheckIndex++;
                }
            } else {
                //So this section has been deleted
                currentSections.RemoveAt(sectionCheckIndex);
            }
        }

        if (sideObjectiveManager != null) {
            sideObjectiveManager.Update();
        }
    }

    /// <summary>
    /// Registers a section created mid-game in both collections, then initialises it with the
    /// current model. It does not add the section to currentSections; that is left to the section's
    /// own start.
    /// </summary>
    public void AddSectionDuringGameplay(ScenarioSection section)
    {
        sections.Add(section);
        sectionById[section.sectionId] = section;
        section.Init(model, this);
    }

    /// <summary>
    /// Starts a section by id; the indexer throws KeyNotFoundException for an unknown id.
    /// </summary>
    void StartSection(string sectionId)
    {
        sectionById[sectionId].Start();
    }

    /// <summary>
    /// True when any running section has its open lock set; a single locked section is enough.
    /// </summary>
    internal bool IsOpenLocked()
    {
        foreach (var sectionId in currentSections) {
            if (sectionById[sectionId].openLock) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null list is a no-op. The actions run in array order, and each gets the same owning
    /// section.
    /// </summary>
    public void Do(ScenarioAction[] doList, ScenarioSection section)
    {
        if (doList != null) {
            foreach (var action in doList) {
                Do(action, section);
            }
        }
    }

    /// <summary>
    /// Handles exactly one effect per action. The chain of else-ifs takes the first field that is
    /// non-null, non-zero or true, in the order written here, and ignores the rest. For example, an
    /// action that has both message and money set only logs the message. Work that touches Unity
    /// objects is posted through RenderThread.Do; model state changes happen on the calling thread.
    /// </summary>
    public void Do(ScenarioAction e, ScenarioSection section)
    {
        Debug.Log("e = " + e);
        if (e.popupMessage != null) {
            // A popup is just a message with forcePause set, built from the id alone.
            model.playerData.logManager.LogMessage(new MessageData() { id= e.popupMessage, forcePause=true});
        } else if (e.message != null) {
            // Forced-pause messages are not marked new; all others are.
            if (!e.message.forcePause) {
                e.message.isNew = true;
            }
            model.playerData.logManager.LogMessage(e.message);
        } else if (e.moveOnToSection != null) {
            sectionById[e.moveOnToSection].Start();
        } else if (e.money != 0) {
            model.playerData.resources.ChangeMoneyAtMouse(e.money, ResourceData.MoneyType.Gift);
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound("rewardMoney"));
        } else if (e.setOpenLock != null) {
            // An open lock belongs to a section, so the action is logged and skipped when fired
            // from a global trigger.
            if (section == null) {
                Debug.LogError("Error: setOpenLock action done with no section supplied");
                return;
            }
            section.openLock = e.setOpenLock.value;
        } else if (e.activateTrigger != null) {
            // The owning section decides the scope: section triggers are switched on their
            // section, and global ones when no section is given.
            if (section == null) {
                ActivateGlobalTrigger(e.activateTrigger, true);
            } else {
                section.ActivateTrigger(e.activateTrigger, true);
            }
        } else if (e.deactivateTrigger != null) {
            if (section == null) {
                ActivateGlobalTrigger(e.deactivateTrigger, false);
            } else {
                section.ActivateTrigger(e.deactivateTrigger, false);
            }
        } else if (e.sideObjectiveAvailable != null) {
            // Only logs the offer message built by the section; the section starts later, through
            // a sideObjectiveStart action such as the button in GenerateSideObjective.
            model.playerData.logManager.LogMessage(sectionById[e.sideObjectiveAvailable].GenerateMessage());
        } else if (e.sideObjectiveStart != null) {
            sectionById[e.sideObjectiveStart].Start();
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("accept_objective")));
        } else if (e.maxRank != 0) {
            model.gameParameters.maxRank = e.maxRank;
            // Unlocks that depend on rank are recalculated straight after the cap changes.
            model.UpdateUnlockedAtRankByAquascaping();
        } else if (e.returnToCampaignScreen) {
            RenderThread.Do(() =>
            {
                SingletonPrefab<Backbone>.instance.ExitGameAndReturnToMenu(campaign);
            });
        } else if (e.unpause) {
            // The pause is toggled through the same control the player clicks, so it only fires
            // when the game is already paused; otherwise the click would pause it.
            if (model.isPaused) {
                RenderThread.Do(delegate
                {
                    SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.ButtonClicked();
                });
            }
        } else if (e.unlock != null) {
            model.playerData.unlockableManager.SetUnlocked(e.unlock);
        } else if (e.unlockMany != null) {
            for (int i = 0; i < e.unlockMany.Length; i++) {
                model.playerData.unlockableManager.SetUnlocked(e.unlockMany[i]);
            }
        } else if (e.basePrestige != 0) {
            model.playerData.resources.AddBasePrestige(e.basePrestige);
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound("reward_points"));
        } else if (e.grantChange != 0) {
            model.gameParameters.dailyGrant += e.grantChange;
        } else if (e.completeLevel) {
            RenderThread.Do(() =>
            {
                GlobalSave.instance.UpdateCampaignProgress(campaign, campaignNumber);
                // The day count passed on is dayNumber plus one.
                GlobalSave.instance.SaveLevelStats(model.mapName, model.gameParameters.difficulty, model.dateAndTimeData.dayTick.dayNumber + 1);
            });
        } else if (e.merchant != null) {
            model.playerData.logManager.LogMessage(GenerateMerchant(e.merchant));
        } else if (e.newStaff != null) {
            model.staffManager.GenerateSpecificStaffs(e.newStaff);
        } else if (e.available != null) {
            model.playerData.unlockableManager.SetAvailable(e.available);
        } else if (e.makeAGuest != null) {
            // Sets the named moodlet to -1 on the object found by the "guest" spec id.
            model.GetObjectBySpecId("guest").guest.moodlets[GuestData.moodletByName[e.makeAGuest]] = -1;
        } else if (e.enableMoodletAtRank != null) {
            model.gameParameters.SetMoodletAppearsAtRank(GuestData.moodletByName[e.enableMoodletAtRank.moodlet], e.enableMoodletAtRank.rank);
        } else if (e.whaleSharkCutscene) {
            SingletonPrefab<Backbone>.instance.worldCamera.DoWhaleSharkCutscene();
        } else if (e.cutscene != null) {
            SingletonPrefab<Backbone>.instance.worldCamera.DoCutscene(e.cutscene.animal, e.cutscene.musicName, false, 78);
        } else if (e.breedingEnabled) {
            model.gameParameters.breedingDisabled = false;
            // The flag is cleared before PreInit runs, and the place buttons are refreshed on the
            // render thread afterwards.
            model.playerData.autoBreedingManager.PreInit(model);
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.buildWindow.placeButtonGrid.RefreshPlaceButtons());
        } else if (e.removeEntranceLock) {
            model.GetObjectByTag("entrance").entrance.lockedClosed = false;
        } else if (e.ecology != 0) {
            model.playerData.resources.ChangePointsAtMouse(PointType.Ecology, e.ecology);
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound("reward_points"));
        } else if (e.science != 0) {
            model.playerData.resources.ChangePointsAtMouse(PointType.Science, e.science);
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound("reward_points"));
        } else if (e.deleteMessageUIDWithConfirmation != 0) {
            var message = model.playerData.logManager.GetMessage(e.deleteMessageUIDWithConfirmation);
            if (message == null) {
                return;
            }
            message.enclosed = null;
            message.enclosedCreateOne = null;
            // The delete goes to the render thread to animate and play the sound. The actual
            // removal is then posted back to the model thread with DoLate, after the animation has
            // been started.
            RenderThread.Do(() =>
            {
                SingletonPrefab<Backbone>.instance.gameUI.messageWindow.messageList.AnimateDeleteMessage(e.deleteMessageUIDWithConfirmation, true);
                ModelThread.Do(() =>
                {
                    ModelThread.DoLate(() =>
                    {
                        this.model.playerData.logManager.DeleteMessage(e.deleteMessageUIDWithConfirmation, true);
                    });
                });
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("decline_objective"));
            });
        } else if (e.deleteSection != null) {
            DeleteSection(e.deleteSection);
        } else if (e.addToCurrentStaffUIDs != null && model.playerData != null && model.playerData.staffManager != null) {
            for (int i = 0; i < e.addToCurrentStaffUIDs.Length; i++) {
                var ob = model.GetObjectByUID(e.addToCurrentStaffUIDs[i]);
                //We don't have to remove them from whatever list they were in, as they cannot have been in any as they weren't in the world before
                model.playerData.staffManager.staffUIDs.Add(e.addToCurrentStaffUIDs[i]);
                // The hire time is the current day tick converted to ticks.
                ob.staff.dayTickHired = model.dayTick.ToTicks();
                model.playerData.staffManager.staffObjects.Add(ob);
            }
            // The staff window count is refreshed on the render thread, and only when the game UI
            // exists.
            RenderThread.Do(() =>
            {
                if (SingletonPrefab<Backbone>.instance.gameUI != null) {
                    SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
                }
            });
        }
    }

    /// <summary>
    /// Lets callers check an id before using lookups that throw on a missing key.
    /// </summary>
    internal bool SectionExists(string sectionId)
    {
        return sectionById.ContainsKey(sectionId);
    }

    /// <summary>
    /// Removes the section from sections, sectionById and currentSections. A stale id still left in
    /// currentSections would be dropped by Update anyway.
    /// </summary>
    public void DeleteSection(string sectionId)
    {
        var section = sectionById[sectionId];
        sections.Remove(section);
        sectionById.Remove(sectionId);
        currentSections.Remove(sectionId);
    }

    /// <summary>
    /// Matches the first trigger with the id; value true makes it active, false makes it inactive.
    /// An unknown id is logged as an error and nothing changes.
    /// </summary>
    internal void ActivateGlobalTrigger(string triggerId, bool value)
    {
        foreach (var trigger in globalTriggers) {
            if (trigger.id == triggerId) {
                trigger.inactive = !value;
                return;
            }
        }
        Debug.LogError(("Error: global trigger with id {0} not found").Insert(triggerId));
    }

    /// <summary>
    /// Builds an offer message whose single button requires at least cost in money and subtracts
    /// cost when clicked. The animals ride along in enclosedCreateOne. Two shapes are supported.
    /// With ids, one of each listed id is enclosed and the inserts name "animals", the first id and
    /// the count. Otherwise quantity copies of id are enclosed and the inserts name that id.
    /// </summary>
    private MessageData GenerateMerchant(MerchantData merchant)
    {
        // The price is worked out once, so the button's requirement and its deduction always use
        // the same value.
        var cost = GetMerchantCost(merchant);
        MessageData message;
        List<string> inserts;
        message = new MessageData
        {
            id =merchant.messageId == null? "merchant" : merchant.messageId,
            enclosedCreateOne = new List<string>(),
            buttons = new List<MessageButton>()
                {
                    new MessageButton {
                        req = new Objective {
                            conditions= new Condition[]
                            {
                                new Condition { haveMoney = new Condition.HaveMoney { quantity=cost } }
                            }
                        },
                        doOnClick = new ScenarioAction[]
                        {
                            new ScenarioAction{ money = -cost }
                        }
                    }
                }
        };
        // A non-null ids wins over id and quantity; the first id is indexed unchecked, so ids must
        // have at least one entry.
        if (merchant.ids != null) {
            for (int i = 0; i < merchant.ids.Length; i++) {
                message.enclosedCreateOne.Add(merchant.ids[i]);
            }
            inserts = new List<string> { "animals", "*" + merchant.ids[0], merchant.ids.Length.ToString(), cost.AddThousandSeparators() };
        } else {
            for (int i = 0; i < merchant.quantity; i++) {
                message.enclosedCreateOne.Add(merchant.id);
            }
            inserts = new List<string> { merchant.id, "*" + merchant.id, merchant.quantity.ToString(), cost.AddThousandSeparators() };
        }

        message.isNew = true;
        message.inserts = inserts;
        return message;
    }

    /// <summary>
    /// Prices the offer as base cost times the merchant premium. In the ids case each item is
    /// rounded before summing; in the single case the total is rounded once. With a base cost of
    /// 105 and a premium of 1.5, two listed ids give 158 + 158 = 316, while id with quantity 2
    /// gives round(315) = 315. Any exception from the lookup is logged and the price becomes 0.
    /// </summary>
    int GetMerchantCost(MerchantData merchant)
    {
        try
        {
            if (merchant.ids != null)
            {
                int cost = 0;
                for (int i = 0; i < merchant.ids.Length; i++)
                {
                    //Do NOT round the total
                    cost += Mathf.RoundToInt(this.model.costData.GetCost(merchant.ids[i]) * this.model.gameParameters.GetMerchantPremium());
                }
                return cost;
            }
            else
            {
                return Mathf.RoundToInt(this.model.costData.GetCost(merchant.id) * merchant.quantity * this.model.gameParameters.GetMerchantPremium());
            }
        }
        catch (Exception)
        {
            // The logged text names merchant.id even when the failure came from the ids list.
            Debug.LogException(new Exception("Error: Merchant id does not match an object " + merchant.id));
            return 0;
        }
    }

    /// <summary>
    /// Passes the UI rebuild on to every section, current or not.
    /// </summary>
    internal void UIRecreated()
    {
        foreach (var s in sections) {
            s.UIRecreated();
        }
    }

    /// <summary>
    /// Sandbox setup: global triggers start empty, and a side-objective manager is created only
    /// when at least one of side objectives, trades or merchants is set above -1. The staff manager
    /// gets the model here as well.
    /// </summary>
    internal void SetForSandbox(ScenarioSetup setup, Model m)
    {
        this.model = m;

        globalTriggers = new List<Trigger>();

        if (setup.sideObjectives > -1 || setup.trades > -1 || setup.merchants > -1) {
            this.sideObjectiveManager = new SideObjectiveManager();
            this.sideObjectiveManager.Setup(setup);
        }
        m.staffManager.SetModel(m);
    }

    /// <summary>
    /// Builds every sandbox event ahead of time as a global trigger gated on a prestige threshold.
    /// The passes run in this order: merchants at odd indices, then trades, then merchants at even
    /// indices, then side objectives. Each pass excludes animals already used by the earlier ones.
    /// </summary>
    internal void SetForSandboxDeprecated(ScenarioSetup setup, Model m)
    {
        var alreadyIncluded = new HashSet<ObjectSpec>();
        globalTriggers = new List<Trigger>();

        model = m;
        // Counts the animal specs that are available or excluded, and scales the trade and
        // merchant counts from it.
        int totalAnimals = SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal").Where(spec => m.playerData.unlockableManager.IsAvailableOrExcluded(spec)).Count();

        // A setting of 0 multiplies by 1 and a setting of 1 by 2; either count is raised to at
        // least 10.
        int tradeNumber = Mathf.RoundToInt(Parameters.values.numberOfTradesRatioToTotalAnimals * totalAnimals * (setup.trades + 1));
        int merchantNumber = Mathf.RoundToInt(Parameters.values.numberOfMerchantRatioToTotalAnimals * totalAnimals * (setup.merchants + 1));
        if (tradeNumber < 10) {
            tradeNumber = 10;
        }
        if (merchantNumber < 10) {
            merchantNumber = 10;
        }

        float eventMultiplier = m.gameParameters.GetSandboxEventFrequencyConstant();

        if (setup.merchants >= 0) {
            // Each merchant sits at a fractional position. With merchantNumber 10, odd i gives
            // 0.5, 2.5, 4.5, 6.5 and 8.5 tenths of eventMultiplier, and the even pass later fills
            // 1.5 to 9.5. The two passes interleave along the prestige curve.
            for (int i = 1; i <= merchantNumber; i += 2) {
                int prestige = GetPrestigeForEvent((i - 0.5f) * eventMultiplier / merchantNumber);
                int thisRank = model.gameParameters.GetRank(prestige);
                ObjectSpec spec;
                // The availability setting picks the pool. AlwaysAvailable and AvailableNextRank
                // both pick from the next rank's available animals and differ only in
                // includeUnlocked; any other value picks an excluded animal at the current rank.
                if (setup.fishAvailability == (int)ScenarioSetup.FishAvailability.AlwaysAvailable) {
                    spec = GetRandomAvailableAnimal(thisRank + 1, alreadyIncluded, null, true);
                } else if (setup.fishAvailability == (int)ScenarioSetup.FishAvailability.AvailableNextRank) {
                    spec = GetRandomAvailableAnimal(thisRank + 1, alreadyIncluded, null, false);
                } else {
                    spec = GetRandomExcludedAnimal(thisRank, alreadyIncluded, null);
                }
                if (spec != null) {
                    // Recorded so that no later merchant, trade offer or side objective reuses
                    // this animal.
                    alreadyIncluded.Add(spec);
                    var trigger = new Trigger
                    {
                        conditions = new Condition[]
                        {
                            new Condition {havePoints= new Condition.HavePoints { id = PointType.Prestige, quantity= prestige } }
                        },
                        doOnTrigger = new ScenarioAction[]
                        {
                            new ScenarioAction
                            {
                                merchant = new MerchantData
                                {
                                    id = spec.id,
                                    quantity =  GetQuantityForAnimal(spec, m, true)
                                }
                            }
                        }
                    };
                    globalTriggers.Add(trigger);
                }
            }
        }
        var tradeWantedByThisTick = new HashSet<ObjectSpec>();
        var tradeWantedLastTick = new HashSet<ObjectSpec>();
        // Trades may not offer anything a merchant from the first pass already offered.
        var animalsInTradeListing = new HashSet<ObjectSpec>(alreadyIncluded);
        if (setup.trades >= 0) {
            for (int i = 1; i <= tradeNumber; i++) {
                int prestige = GetPrestigeForEvent(i * eventMultiplier / tradeNumber);
                int thisRank = model.gameParameters.GetRank(prestige);

                //Sometimes they could be trading for an animal that's already unlocked
                ObjectSpec spec;
                if (setup.fishAvailability == (int)ScenarioSetup.FishAvailability.AlwaysAvailable) {
                    spec = GetRandomAvailableAnimal(thisRank + 1, animalsInTradeListing, null, true);
                } else if (setup.fishAvailability == (int)ScenarioSetup.FishAvailability.AvailableNextRank) {
                    spec = GetRandomAvailableAnimal(thisRank + 1, animalsInTradeListing, null, false);
                } else {
                    spec = GetRandomExcludedAnimal(thisRank + 1, animalsInTradeListing, null);

                }
                // Fallback to an excluded animal at the current rank when the first pick came back
                // empty and the setting is zero or below.
                if (spec == null && setup.fishAvailability <= 0) {
                    spec = GetRandomExcludedAnimal(thisRank, animalsInTradeListing, null);
                }
                if (spec != null) {
                    // The wanted animal must have more than one growth stage, since trades ask for
                    // it fully grown. Three attempts are made, each relaxing something: same rank
                    // from merchant animals other than the offered one, then same rank from
                    // animals offered in earlier trades, then the next rank from merchant animals.
                    // If all three fail, a warning is logged and no trade is made.
                    ObjectSpec want = GetRandomAvailableAnimal(thisRank, tradeWantedByThisTick, delegate (ObjectSpec s)
                    {
                        return s.animal.stages.Count > 1 && s != spec;
                    }, includeUnlocked: true, includeList: alreadyIncluded);
                    if (want == null) {
                        want = GetRandomAvailableAnimal(thisRank, tradeWantedByThisTick, delegate (ObjectSpec s)
                        {
                            return s.animal.stages.Count > 1;
                        }, includeUnlocked: true, includeList: tradeWantedLastTick);
                        if (want == null) {
                            want = GetRandomAvailableAnimal(thisRank + 1, tradeWantedByThisTick, delegate (ObjectSpec s)
                            {
                                return s.animal.stages.Count > 1;
                            }, includeUnlocked: true, includeList: alreadyIncluded);
                            if (want == null) {
                                Debug.LogWarning(("Could not find a good thing to request in trade for {0}. Rank {1}").Insert(spec.id, thisRank));
                            }
                        }
                    }

                    // A trade is only kept when it would not ask for the animal it offers.
                    if (want != null && spec != want) {
                        animalsInTradeListing.Add(spec);
                        tradeWantedByThisTick.Add(want);
                        // Despite its name, this set collects the offered animals; the second
                        // attempt above draws wanted animals from it.
                        tradeWantedLastTick.Add(spec);
                        var trigger = new Trigger
                        {
                            conditions = new Condition[]
                            {
                                new Condition {havePoints= new Condition.HavePoints{ id = PointType.Prestige, quantity = prestige} }
                            },
                            doOnTrigger = new ScenarioAction[] {
                                GenerateTrader(spec, want, GetQuantityForAnimal(spec, m, true, 0.7f))
                            }
                        };
                        globalTriggers.Add(trigger);
                    }
                }
            }
        }
        // Animals offered in trades join the exclusion set before the second merchant pass, so no
        // merchant sells them too.
        alreadyIncluded.UnionWithNoAlloc(tradeWantedLastTick);
        if (setup.merchants >= 0) {
            for (int i = 2; i <= merchantNumber; i += 2) {
                int prestige = GetPrestigeForEvent((i - 0.5f) * eventMultiplier / merchantNumber);
                int thisRank = model.gameParameters.GetRank(prestige);
                ObjectSpec spec;
                if (setup.fishAvailability == (int)ScenarioSetup.FishAvailability.AlwaysAvailable) {
                    spec = GetRandomAvailableAnimal(thisRank + 1, alreadyIncluded, null, true);
                } else if (setup.fishAvailability == (int)ScenarioSetup.FishAvailability.AvailableNextRank) {
                    spec = GetRandomAvailableAnimal(thisRank + 1, alreadyIncluded, null, false);
                } else {
                    spec = GetRandomExcludedAnimal(thisRank, alreadyIncluded, null);
                }
                // Same fallback as for trades, here trying the next rank.
                if (spec == null && setup.fishAvailability <= 0) {
                    spec = GetRandomExcludedAnimal(thisRank + 1, alreadyIncluded, null);
                }
                if (spec != null) {
                    alreadyIncluded.Add(spec);
                    var trigger = new Trigger
                    {
                        conditions = new Condition[]
                        {
                            new Condition {havePoints= new Condition.HavePoints{ id = PointType.Prestige, quantity=prestige} }
                        },
                        doOnTrigger = new ScenarioAction[]
                        {
                            new ScenarioAction
                            {
                                merchant = new MerchantData
                                {
                                    id = spec.id,
                                    quantity = GetQuantityForAnimal(spec, m, true)
                                }
                            }
                        }
                    };
                    globalTriggers.Add(trigger);
                }
            }
        }

        // The same set as tradeWantedByThisTick, not a copy, so side objectives skip animals
        // already requested in trades, and adding to it grows both.
        var animalsWantedAlready = tradeWantedByThisTick;

        if (setup.sideObjectives >= 0) {
            // Ten objectives per setting step: a setting of 0 gives 10, and 1 gives 20.
            int times = (setup.sideObjectives + 1) * 10;
            for (int i = 1; i <= times; i++) {
                int prestige = GetPrestigeForEvent(i * eventMultiplier / times);
                int thisRank = model.gameParameters.GetRank(prestige * 1);
                // The base reward grows by 1000 per rank, starting at 1000 for rank 0.
                int reward = thisRank * 1000 + 1000;

                ObjectSpec spec = GetRandomAvailableAnimal(thisRank, animalsWantedAlready, null, true, alreadyIncluded);
                if (spec != null) {
                    //You'd never repeat an objective with the exact same animal
                    animalsWantedAlready.Add(spec);
                    int quantity;
                    if (alreadyIncluded.Contains(spec)) {
                        // For animals already offered by a merchant or trade, the near-zero
                        // multiplier drives the size-based cap to 0, so the quantity falls back to
                        // the minimum from GetQuantityForAnimal.
                        quantity = GetQuantityForAnimal(spec, m, false, 0.00001f, true);
                    } else {
                        quantity = GetQuantityForAnimal(spec, m, false, 0.7f, true);
                    }
                    // The reward adds a term scaled by quantity and average animal size.
                    reward += quantity * spec.animal.GetAverageSize() * 25 / 100 * 100;
                    var trigger = new Trigger
                    {
                        conditions = new Condition[]
                        {
                            new Condition {havePoints= new Condition.HavePoints{ id = PointType.Prestige, quantity=prestige } }
                        },
                        doOnTrigger = new ScenarioAction[]
                        {
                            GenerateSideObjective(setup, spec, quantity, reward)
                        }
                    };
                    globalTriggers.Add(trigger);

                }
            }
        }
        m.staffManager.SetModel(m);
    }

    /// <summary>
    /// Starting at r, steps forward through staffNumbers, wrapping around, until it finds a staff
    /// spec with a cleaning skill, and returns that position. If a full cycle finds none, it logs a
    /// warning and returns the starting position.
    /// </summary>
    int GetStaffNumberWithCleaning(List<int> staffNumbers, int r)
    {
        int rStart = r;
        while (!SingletonPrefab<Backbone>.instance.store.staffById["staff" + staffNumbers[r % staffNumbers.Count]].skills.ContainsKey("cleaning")) {
            r = (r + 1) % staffNumbers.Count;
            if (r == rStart) {
                Debug.LogWarning("Gone right through, that means there are no staff with cleaning. Could be a mod?");
                return r;
            }
        }
        Debug.Log("This staff has cleaning.");
        return r;
    }

    /// <summary>
    /// Candidate message ids for generated side objectives; the two tables below map each id to its
    /// title id and to the prefix of its first insert.
    /// </summary>
    static string[] objectiveMessageIds = { "observe", "observe_3", "wealthy_benefactor", "wealthy_benefactor_2", "sponsored_exhibit" };
    static Dictionary<string, string> objectiveTitleByMessageId = new Dictionary<string, string> {
        { "observe", "observe" },
        { "observe_3", "observe" },
        { "wealthy_benefactor", "wealthy_benefactor" },
        { "wealthy_benefactor_2", "wealthy_benefactor" },
        { "sponsored_exhibit", "sponsored_exhibit" }
    };
    static Dictionary<string, string> objectiveInsertByMessageId = new Dictionary<string, string> {
        { "observe", "objGroup" },
        { "observe_3", "objGroup" },
        { "wealthy_benefactor", "objPerson" },
        { "wealthy_benefactor_2", "objPerson" },
        { "sponsored_exhibit", "objGroup" },
    };

    /// <summary>
    /// Rounding steps for generated rewards: money to the nearest 100, prestige to the nearest 5.
    /// </summary>
    public const int roundMoneyTo = 100;
    public const int roundPrestigeTo = 5;
    public const int roundPointsTo = 100;

    /// <summary>
    /// Creates a side-objective section for spec, adds it to sections, and returns an action whose
    /// message offers it. The offer button starts the section through sideObjectiveStart, which
    /// looks it up in sectionById. The section therefore has to be registered there, which Init
    /// does for every entry in sections, before the button is used. The section id is "opt_" plus
    /// the spec id.
    /// </summary>
    private ScenarioAction GenerateSideObjective(ScenarioSetup setup, ObjectSpec spec, int quantity, int reward)
    {
        string messageId = objectiveMessageIds[model.RandomRange(0, objectiveMessageIds.Length)];
        var section = new ScenarioSection
        {
            sectionId = "opt_" + spec.id,
            titleId = objectiveTitleByMessageId[messageId],
            inserts = new List<string> { objectiveInsertByMessageId[messageId] + model.RandomRange(1, 5), spec.id , spec.id}
        };

        // The reward depends on the setup. With unlimited money the reward is prestige only, with
        // nothing paid up front. Otherwise a random roll picks between two cases: a money advance
        // on start plus prestige on completion, or a money advance on start plus money on
        // completion.
        if (setup.unlimitedMoney==1) {
            var amount = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, roundPrestigeTo);
            section.reward = new Reward
            {
                basePrestige = amount
            };

            section.doOnComplete = new ScenarioAction[] {
                        new ScenarioAction
                        {
                            basePrestige = amount
                        }
                    };
        } else if (model.RandomRange(0f, 1f) < Parameters.values.sandboxSideObjectivePrestigeRewardFrequency) {
            var moneyAdvance = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyAdvanceModifier, roundMoneyTo);
            var prestigeReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, roundPrestigeTo);
            section.reward = new Reward
            {
                basePrestige = prestigeReward
            };
            section.doOnStart = new ScenarioAction[] {
                        new ScenarioAction
                        {
                            money = moneyAdvance
                        }
                    };

            section.doOnComplete = new ScenarioAction[] {
                        new ScenarioAction
                        {
                            basePrestige = prestigeReward
                        }
                    };
        } else {
            var moneyAdvance = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyAdvanceModifier, roundMoneyTo);
            var moneyReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyRewardModifier, roundMoneyTo);

            section.reward = new Reward
            {
                money = moneyReward
            };
            section.doOnStart = new ScenarioAction[] {
                        new ScenarioAction
                        {
                            money = moneyAdvance
                        }
                    };
            section.doOnComplete = new ScenarioAction[] {

                        new ScenarioAction
                        {
                            money = moneyReward
                        }
                    };
        }

        // One host requirement is shared by the tank objective and the timer objective, so the
        // tank must keep the animals for the whole timer.
        var hostData = new Condition.Tank.HostData[] {
            new Condition.Tank.HostData
            {
                id = spec.id,
                quantity=quantity
            }
        };

        section.objectives = new List<Objective> {
            new Objective {
                id = "tankWithParameters"
            },
            new Objective {
                id = "tankWithXAnimal",
                conditions = new Condition[] {
                    new Condition {
                        tank = new Condition.Tank {
                            hostsMany = hostData,
                            insert = true
                        }
                    }
                }
            },
            new Objective {
                id = "timer",
                conditions = new Condition[] {
                    new Condition
                    {
                        tank = new Condition.Tank {
                            hostsMany = hostData
                        }
                    },
                    new Condition {
                        timer = new Condition.Timer {
                            ticksRemaining = 10800, //7.5 days
                            insert = true
                        }
                    }
                }
            }
        };

        sections.Add(section);

        var message = new MessageData
        {
            id = messageId,
            inserts = section.inserts,
            buttons = new List<MessageButton> {
                        new MessageButton
                        {
                            doOnClick = new ScenarioAction[]
                            {
                                new ScenarioAction
                                {
                                    sideObjectiveStart = section.sectionId
                                }
                            }
                        }
                    }
        };

        return new ScenarioAction
        {
            message = message
        };
    }

    /// <summary>
    /// Builds a trade offer that encloses quantity copies of spec and asks for one fully-grown want
    /// in return.
    /// </summary>
    private ScenarioAction GenerateTrader(ObjectSpec spec, ObjectSpec want, int quantity)
    {
        var message = new MessageData
        {
            id = "standard_trade",
            inserts = new List<string> { spec.id, "*" + spec.id, quantity.ToString() },
            trade = new TradeData
            {
                want = new List<TradeWant> {
                            new TradeWant {
                                id= want.id,
                                fullyGrown = true
                            }
                        }
            },
            enclosedCreateOne = new List<string> { }
        };

        for (int i = 0; i < quantity; i++) {
            message.enclosedCreateOne.Add(spec.id);
        }
        return new ScenarioAction {
            message = message
        };
    }

    /// <summary>
    /// Thin wrapper around the unlockable manager; a null result means no animal fits.
    /// </summary>
    private ObjectSpec GetRandomExcludedAnimal(int rank, HashSet<ObjectSpec> exceptList, Func<ObjectSpec, bool> Criteria)
    {
        return this.model.playerData.unlockableManager.GetRandomExcludedAnimalFromRank(rank, exceptList, Criteria);

    }

    /// <summary>
    /// includeUnlocked and includeList are passed through unchanged to the unlockable manager's
    /// picker.
    /// </summary>
    private ObjectSpec GetRandomAvailableAnimal(int rank, HashSet<ObjectSpec> exceptList, Func<ObjectSpec, bool> Criteria, bool includeUnlocked = false, HashSet<ObjectSpec> includeList = null)
    {
        return this.model.playerData.unlockableManager.GetRandomAvailableAnimal(rank, exceptList, Criteria, includeUnlocked, includeList);
    }


    /// <summary>
    /// Picks a random group size for an animal. max starts at the smaller of 7 and multiplier × 20
    /// ÷ √(average size): size 4 at multiplier 1 gives 10, capped to 7; size 25 gives 4. min starts
    /// at the shoaler requirement or 1, plus 1 when min2 is set, and breeding can raise it further.
    /// Animals that dislike their own kind cap max at 1 or 3. For pairs-only animals max is halved
    /// and the pick doubled, so the result is even. max is never below min.
    /// </summary>
    static int GetQuantityForAnimal(ObjectSpec spec, Model m, bool min2, float multiplier = 1f, bool forOptionalObjective = false)
    {
        int min = 1;
        int max = Mathf.Min(7, Mathf.RoundToInt(multiplier * 20f / Mathf.Pow(spec.animal.GetAverageSize(), 0.5f)));
        var animalStats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (animalStats.shoaler != null) {
            min = animalStats.shoaler.req;
        }
        if (min2) {
            min += 1;
        }

        // Breeding needs enough animals to spawn: the group spawner's requirement, or at least 2.
        if (!forOptionalObjective && m.IsBreedingPresent() && animalStats.breeder != null) {
            if (animalStats.breeder.groupSpawner != null) {
                min = Mathf.Max(min, animalStats.breeder.groupSpawner.req);
            } else {
                min = Mathf.Max(min, 2);
            }
        }

        if (animalStats.dislikesCongeners != null || animalStats.dislikesConspecifics != null) {
            if (forOptionalObjective) {
                max = 1;
            } else {
                max = 3;
            }
        }

        if (!forOptionalObjective && animalStats.pairsOnly != null) {
            // Halved so that doubling the pick afterwards stays within the original range; it
            // never drops below 1.
            max = Mathf.Max(1, max / 2);
        }

        max = Mathf.Max(max, min);
        int result = m.RandomRange(min, max);
        if (!forOptionalObjective && animalStats.pairsOnly != null) {
            result *= 2;
        }
        return result;
    }

    /// <summary>
    /// Maps an event position to a prestige threshold: round((1 + i + offset) ^ power × linear),
    /// with all three constants taken from the parameters. A larger power spreads later events
    /// further apart.
    /// </summary>
    private static int GetPrestigeForEvent(float i)
    {
        return Mathf.RoundToInt(Mathf.Pow(1 + i + Parameters.values.sandboxEventOffset, Parameters.values.sandboxPowerEventSpacer) * Parameters.values.sandboxLinearEventSpacer);
    }

    /// <summary>
    /// True when any section trigger or global trigger has a merchant action offering something
    /// whose stats are aquascaping of the given type. The search ignores whether the trigger has
    /// already fired.
    /// </summary>
    internal bool IsAquascapingAvailableLater(string type)
    {
        foreach (var section in sections) {
            if (section.triggers != null) {
                foreach (var trigger in section.triggers) {
                    if (trigger.doOnTrigger.Any(d => d.merchant != null && d.merchant.Contains(spec => spec.CheckStats(stats => stats.IsStatsContainsIsAquascaping(type))))) {
                        return true;
                    }
                }
            }
        }
        if (globalTriggers != null) {
            foreach (var trigger in globalTriggers) {
                if (trigger.doOnTrigger.Any(d => d.merchant != null && d.merchant.Contains(spec => spec.CheckStats(stats => stats.IsStatsContainsIsAquascaping(type))))) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the override stored for this object's UID when there is one, and falls back to the
    /// supplied default when the map is null or has no entry.
    /// </summary>
    internal string GetDeathMessageForObject(ObjectData o, string deathMessage)
    {
        if (deathMessageByUID == null || !deathMessageByUID.ContainsKey(o.uid)) {
            return deathMessage;
        }
        return deathMessageByUID[o.uid];
    }
}
