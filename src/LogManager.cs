/*
 * Builds MessageData records for game events such as deaths, spawns, growth and staff level-ups,
 * and appends them through LogMessage. Each event method first reads its GlobalSave setting and
 * returns when it is -1, then fills an id and an ordered inserts list. LogMessage may force a
 * pause, initializes the message, stores it, and queues a message window reload and a new-message
 * count update on the render thread. The levelUpMessages set is shared with every message through
 * Init and holds staff uids that already have a level-up message; deletions remove uids from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LogManager {

    public List<MessageData> messages = new List<MessageData>();

    Model m;

    /// <summary>
    /// Staff uids that already have a level-up message; StaffLevel skips any uid found here.
    /// </summary>
    HashSet<int> levelUpMessages = new HashSet<int>();

    /// <summary>
    /// Key passed with the count update queued on the render thread.
    /// </summary>
    public static string SetNumberOfNewMessagesId = "SetNumberOfNewMessagesId";

    /// <summary>
    /// Re-initializes stored messages with the model and the shared level-up set; must run before
    /// messages are logged, since LogMessage uses the model.
    /// </summary>
    public void Init (Model m) {
        this.m = m;
        m.dateAndTimeData.OnNewDay += OnNewDay;
        m.dateAndTimeData.OnPreDaySummary += OnPreDaySummary;
        foreach (MessageData mData in messages) {
            mData.Init(m, levelUpMessages);
        }
    }

    public List<MessageData> GetMessages () {
        return messages;
    }

    void OnPreDaySummary () {
    }

    internal bool IsMessageExists (int lastSelected) {
        foreach (MessageData mData in messages) {
            if (mData.uid == lastSelected) return true;
        }
        return false;
    }
    /// <summary>
    /// Only the first message with this id decides; it counts as complete only if it has a trade
    /// marked complete.
    /// </summary>
    internal bool IsTradeComplete (string id) {
        foreach (MessageData mData in messages) {
            if (mData.id == id) {
                return mData.trade != null && mData.trade.complete;
            }
        }
        return false;
    }

    void OnNewDay () {
    }

    internal MessageData GetMessage (int messageUID) {
        foreach (MessageData mData in messages) {
            if (mData.uid == messageUID) return mData;
        }
        return null;
    }

    /// <summary>
    /// Init runs before the message is stored, and the count refresh runs after the add so the new
    /// message is counted.
    /// </summary>
    internal void LogMessage (MessageData mData) {
        if (mData.forcePause) {
            m.dateAndTimeData.AddForcedPausedState(
                new ForcedPause() { statementCode = "newMessage", image = "message", ignoreColorBlock = true, message = mData } );
        }
        mData.Init(m, levelUpMessages);
        messages.Add(mData);
        RenderThread.Do(MessageWindow.UpdateValuesId, delegate {
            SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
        });
          RefreshNewMessageCountModel();
    }

    public void RefreshNewMessageCountModel () {
        // The count is taken on the calling thread and captured, so the render-thread delegate
        // never reads the message list.
        int newMessageCount = GetNewMessageCount();
        RenderThread.Do(SetNumberOfNewMessagesId, delegate {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.SetNumberOfNewMessages(newMessageCount);
        });
    }

    private int GetNewMessageCount () {
        int count = 0;
        // The loop variable m is a message here, not the model field.
        foreach (MessageData m in messages) {
            if (m.isNew) count++;
        }
        return count;
    }

    public void LogNotFedEvent (ObjectData o) {
    }

    internal void LogDeath (ObjectData o, string cause) {
        // Eggs and fry are governed by their own autopsy setting.
        if (IsEggOrFry(o)) {
            if (GlobalSave.instance.eggFryAutopsyMessageSetting == -1) return;
        } else {
            if (GlobalSave.instance.autopsyMessageSetting == -1) return;
        }
        int lostPrestige = 0;
        // Prestige is lost only for an animal with positive prestige that is not a baby; the
        // amount is taken from basePrestige at once and reported through the fourth insert.
        if (o.animal != null) {
            AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats.prestige != null && stats.prestige.value > 0) {
                if (stats.baby == null) {// don't punish prestige for death of young child
                    lostPrestige = stats.prestige.value;
                    m.playerData.resources.basePrestige -= lostPrestige;
                }
            }
        }
        if (cause == null) cause =  SS.Get("deathNaturalCauses");
        string message = "deathEvent";
        // A scenario can replace the message id, and the prestige insert key follows it:
        // deathEvent gives deathEventInsert.
        if (o.model.playerData.scenario != null) {
            message = o.model.playerData.scenario.GetDeathMessageForObject(o, message);
        }
        MessageData mData = new MessageData() { id = message };
        // Insert order is name, cause, starred spec id, prestige text or empty, spec id, host name
        // and host.
        mData.inserts = new List<string>() { o.name, cause, "*" + o.GetSpec().id,( lostPrestige > 0) ? SS.Get(message + "Insert", new object[] { lostPrestige }) : string.Empty, o.GetSpec().id,
            o.hosting.hostObject.name, o.hosting.host.ToString() }; // info for death record
        mData.isNew = true;
        LogMessage(mData);
    }

    internal void LogPregnancyLoss (ObjectData o, string cause) {
        // Shares pregnancyMessageSetting with LogAnimalPregnant, so one setting silences both
        // pregnancy and pregnancy-loss messages.
        if (GlobalSave.instance.pregnancyMessageSetting == -1) return;
        if (cause == null) cause = SS.Get("deathNaturalCauses");
        MessageData mData = new MessageData() { id = "pregnancyLossEvent" };
        mData.inserts = new List<string>() { o.name, cause, "*" + o.GetSpec().id, o.uid.ToString(),
            o.hosting.hostObject.name, o.hosting.host.ToString() }; // info for death record
        mData.isNew = true;
        LogMessage(mData);
    }

    private bool IsEggOrFry (ObjectData o) {
        string id = o.GetModifiedId().End(3);
        return id == "egg" || id == "fry";
    }

    internal void LogDestruction (ObjectData o, string cause) {
        if (GlobalSave.instance.destructionMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "destructionEvent" };
        mData.inserts = new List<string>() { o.name, cause, "*" + o.GetSpec().id, o.GetSpec().id,
            o.hosting.hostObject.name, o.hosting.host.ToString() }; // info for destruction record
        mData.isNew = true;
        LogMessage(mData);
    }

    /// <summary>
    /// The father is passed only as a name, while the mother and child are objects.
    /// </summary>
    internal void LogSpawn (ObjectData parentA, string fatherName, ObjectData child) {
        if (GlobalSave.instance.spawnMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "spawnEvent" };
        mData.inserts = new List<string>() { parentA.name, fatherName, "*" + child.GetSpec().id, child.name, child.uid.ToString(),
            child.hosting.hostObject.name, child.hosting.host.ToString() };
        mData.isNew = true;
        LogMessage(mData);
    }

    internal void LogFryGrowth (ObjectData child, ObjectSpec grownInto, int howMany) {
        if (GlobalSave.instance.fryGrowMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "fryGrowthEvent" };
        mData.inserts = new List<string>() {child.name, GetHowManyCompound(howMany, grownInto.GetModifiedId()), "*" + grownInto.GetModifiedId(), 
            child.hosting.hostObject.name, child.hosting.host.ToString() };
        mData.isNew = true;
        LogMessage(mData);
    }

    internal void LogEggHatch (ObjectData child, ObjectSpec grownInto, int howMany) {
        if (GlobalSave.instance.eggHatchMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "eggHatchEvent" };
        mData.inserts = new List<string>() { child.name, GetHowManyCompound(howMany, grownInto.GetModifiedId()), "*" + grownInto.GetModifiedId(),
            child.hosting.hostObject.name, child.hosting.host.ToString() };
        mData.isNew = true;
        LogMessage(mData);
    }

    /// <summary>
    /// A count of exactly 1 selects the Single key; every other count, including 0, uses the other
    /// key.
    /// </summary>
    string GetHowManyCompound (int howMany, string id) {
        if (howMany == 1)
            return SS.Get("grownIntoHowManyCompoundStringSingle", new object[] { howMany, SS.Get(id) });
        return SS.Get("grownIntoHowManyCompoundString", new object[] { howMany, SS.Get(id) });
    }

    internal void LogBabyCantGrow (ObjectData child, ObjectSpec grownInto) {
        // Shares cannotGrowMessageSetting with LogAnimalCantGrow.
        if (GlobalSave.instance.cannotGrowMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "babyCannotGrowEvent" };
        mData.inserts = new List<string>() { child.name, grownInto.GetModifiedId(), "*" + child.GetModifiedId(),
            child.hosting.hostObject.name, child.hosting.host.ToString() };
        mData.isNew = true;
        LogMessage(mData);
    }

    internal void LogAnimalCantGrow (ObjectData child) {
        if (GlobalSave.instance.cannotGrowMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "animalCannotGrowEvent" };
        mData.inserts = new List<string>() { child.name, "*" + child.GetModifiedId(),
            child.hosting.hostObject.name, child.hosting.host.ToString() };
        mData.isNew = true;
        LogMessage(mData);
    }

    internal void LogAnimalPregnant (ObjectData parent) {
        if (GlobalSave.instance.pregnancyMessageSetting == -1) return;
        MessageData mData = new MessageData() { id = "pregnancyEvent" };
        mData.inserts = new List<string>() { parent.name, parent.uid.ToString(), "*" + parent.GetModifiedId(),
            parent.hosting.hostObject.name, parent.hosting.host.ToString(),  };
        mData.isNew = true;
        LogMessage(mData);
    }

    public void LogGrowthEvent (ObjectData o, int stageNumber) {
        // Immobile objects are skipped entirely; otherwise o.animal must be set. The optional
        // fourth insert is filled only when the animal eats something, and the fully_grown value
        // is recorded on the render thread even when growth messages are off.
        if (o.immobile != null) return;
        if (GlobalSave.instance.growthMessageSetting != -1) {
            MessageData mData = new MessageData() { id = "growthEvent" };
            mData.inserts = new List<string>() {
                o.name,
                o.animal.stage.size.ToString(),
                "*" + o.GetSpec().id,
                o.animal.GetAnimalStats().eater != null && o.animal.GetAnimalStats().eater.EatsSomething() ? SS.Get("growthEvent.optional", new object[] { o.name, o.animal.GetAnimalStats().eater.GetMaxEatSize(o) }) : string.Empty,
                o.uid.ToString() };
            mData.isNew = true;
            mData.animateGrowth = true;
            LogMessage(mData);
        }
        if (o.animal.IsFullyGrown()) {
            RenderThread.Do(() => {
                GlobalSave.instance.AddValue("fully_grown", false);
            });
        }
    }

    internal void LogEatenBy (ObjectData other, ObjectData eater) {
        // Routed through LogDeath, so death settings and prestige loss apply to eaten animals too.
        LogDeath(other, SS.Get("eatenDeath", new object[] { eater.name }));
    }

    internal void StaffLevel (ObjectData o) {
        // While levelUpPops is set, the first level-up is logged with a forced pause and clears
        // the flag, so later ones fall to the staffLevelMessageSetting check. With that setting
        // other than 0, nothing is logged and the uid is not recorded, so a later call for the
        // same staff member can still log.
        if (! levelUpMessages.Contains(o.uid)) {
            if (m.gameParameters.levelUpPops) {
                MessageData mData = new MessageData() { id = "levelUpStaff", levelUp = o.uid };
                mData.inserts = new List<string>() { o.name };
                mData.forcePause = true;
                LogMessage(mData);
                m.gameParameters.levelUpPops = false;
                levelUpMessages.Add(o.uid);
            } else if (GlobalSave.instance.staffLevelMessageSetting == 0) {
                MessageData mData = new MessageData() { id = "levelUpStaff", levelUp = o.uid };
                mData.inserts = new List<string>() { o.name };
                mData.isNew = true;
                LogMessage(mData);
                levelUpMessages.Add(o.uid);
            }
        }
    }

    /// <summary>
    /// Only the first message with this uid is considered; it is removed if forced, tidyable or a
    /// staff level-up, and the method returns either way. RemoveLevelUpMessage refreshes the
    /// new-message count after calling this.
    /// </summary>
    internal void DeleteMessage (int messageUID, bool force = false) {
        for (int i = 0; i < messages.Count; i++) {
            if (messages[i].uid == messageUID) {
                if (force || messages[i].IsTidyable(true) || messages[i].id == "levelUpStaff") {
                    levelUpMessages.Remove(messages[i].levelUp);
                    messages.RemoveAt(i);
                }
                return;
            }
        }
    }

    internal void DeleteMessagesOfType (string messageTypeToDelete) {
        for (int i = 0; i < messages.Count; i++) {
            if (messages[i].GetMessageType() == messageTypeToDelete) {
                levelUpMessages.Remove(messages[i].levelUp);
                // Decrementing i after removal makes the loop revisit the index the next message
                // slid into: removing at 2 sets i to 1, and the increment returns it to 2.
                messages.RemoveAt(i--);
            }
        }
        RefreshNewMessageCountModel();
    }

    internal void RemoveLevelUpMessage (ObjectData staffObject) {
        // -1 marks no match; the first message whose levelUp is this staff uid is deleted, still
        // subject to DeleteMessage's conditions.
        int messageUID = -1;
            for (int i = 0; i < messages.Count; i++) {
                if (messages[i].levelUp == staffObject.uid) {
                    messageUID = messages[i].uid;
                    break;
}
            }
        if (messageUID != -1) {
            DeleteMessage(messageUID);
            RefreshNewMessageCountModel();
        }
    }
}
