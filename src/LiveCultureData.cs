/*
 * Tracks a live culture's size and how much of it has been fed today. While the culture is
 * underfed, a feeding task is registered. Feed starts the worker's task for what it can
 * contribute, and TaskFinished consumes the items and adds them to fedAmount. At HomeTime the size
 * shrinks or grows by one depending on whether the culture was fully fed, the item box is refilled
 * after growth, and the count resets. Stickers report item counts, fill level and feeding
 * progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiveCultureData : ObjectDataChild {
    public int fedAmount;
    public int cultureSize;
    private LiveCultureSpec spec;
    private bool justCreated;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo<ObjectData>(this, Events.Feed, Feed);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterDo(this, Events.HomeTime, HomeTime);
        o.RegisterDo(this, Events.GenerateNewDayTask, GenerateNewDayTask);
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        o.RegisterGet<int>(this, Events.GetCustomCapacity, GetCustomCapacity);
        spec = o.GetSpec().liveCulture;
    }

    private void Create() { cultureSize = spec.GetStartingCultureSize(); }

    private void AddedToGameWorld() { UpdateTask(); }

    /// <summary>
    /// A size of 0 means none was set, so the item box capacity is used instead. The first item's
    /// count is set to match, or that item is refilled if it is not on the host.
    /// </summary>
    private void PostLoad() { // Cos the itemBox is containered after.
        if (cultureSize == 0) {
            cultureSize = o.GetSpec().itemBox.capacity;
            var item = ItemData.GetItemOnHost(o, o.GetSpec().itemBox.items[0]);
            if (item != null) item.item.howMany = cultureSize;
            else o.itemBox.RefillItem(o.GetSpec().itemBox.items[0], true, false);
        }
        UpdateTask();
    }

    private void UpdateTask() {
        // Registers a feeding task only while the culture is underfed; this runs on world entry,
        // on load and each new day.
        if (fedAmount < cultureSize) o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Feed, "feeding", Events.Feed, spec.feedItem, ChemistrySpec.GetSkillNumberFromDifficulty(spec.feedDifficulty), 1f, 'c'));
    }

    private void Feed(ObjectData taskfinder) {
        var taskItemType = taskfinder.taskfinder.currentTask.task.item;
        var count = ItemData.GetItemCountOnHost(taskfinder, taskItemType);
        if (count <= 0) {
            Debug.LogWarning("Warning: not holding any of task item. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, taskItemType, count));
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }
        // Feeds only up to the remaining need. For example, size 10, fed 7 and holding 5 gives 3,
        // passed to the task as 3 × 18 = 54.
        var amountToFeed = Mathf.Min(count, cultureSize - fedAmount);
        taskfinder.Do(Events.StartTask, FBXSpec.FeedAnimation, amountToFeed * 18, spec.feedDifficulty, "feeding", spec.feedItem);
    }

    private void TaskFinished(string taskId, ObjectData taskfinder) {
        if (taskId != Events.Feed) return;
        var taskItemType = taskfinder.taskfinder.currentTask.task.item;
        // Recounts held items at the end and caps them again at the remaining need before
        // consuming them.
        var count = Mathf.Min(ItemData.GetItemCountOnHost(taskfinder, taskItemType), cultureSize - fedAmount);
        ItemData.ConsumeItemOfTypeOnHost(taskfinder, taskItemType, count);
        fedAmount += count;
        // The task is marked complete only once the culture is fully fed; a partial feed leaves it
        // open.
        if (fedAmount >= cultureSize) o.model.tasking.MarkTaskComplete(o, taskId);
    }

    private void HomeTime() {
        // An underfed culture shrinks by one, down to the spec minimum. A fully fed one grows by
        // one, up to the maximum, and every item is refilled to the new size.
        if (fedAmount < cultureSize) cultureSize = Mathf.Max(cultureSize - 1, spec.GetMinCapacity());
        else {
            cultureSize = Mathf.Min(cultureSize + 1, spec.GetMaxCapacity());
            foreach (var item in o.GetSpec().itemBox.items) o.itemBox.RefillItem(item, false, false, cultureSize);
        }
        fedAmount = 0;
    }

    private void GenerateNewDayTask() { UpdateTask(); }

    private List<StickerData> GetStickers() {
        var addTo = new List<StickerData>();
        var i = 1;
        foreach (var itemType in o.GetSpec().itemBox.items) {
            var item = Backbone.instance.store.allObjectSpecs[itemType];
            // Fill relative to maximum size: above 0.6 it is shown in the positive colour, below
            // 0.4 in the negative one.
            var perUnit = (float)cultureSize/spec.GetMaxCapacity();
            addTo.Add(StickerData.Model(ExtensionMethods.Insert("{0}/{1}", ItemData.GetItemCountOnHost(o, item.id), cultureSize), SS.Get("itemBoxLiveCultureSticker", cultureSize, SS.Get(item.id)) + SS.Get("itemBoxLiveCultureObjectSticker", perUnit.ToPercent().ColoriseText(perUnit > 0.6f ? AnimalStats.posColor : perUnit < 0.4f ? AnimalStats.negColor : Color.white)) + SS.Get("itemBoxLiveCultureSpecSticker"), item.id, i));
            i++;
            var addToSticker = item.Get<List<StickerData>>(Events.GetStickers);
            if (addToSticker != null) addTo.AddRange(addToSticker);
        }
        // The feeding sticker shows fed over size, highlighted once fully fed, and takes the next
        // index after the item stickers.
        addTo.Add(StickerData.Model(ExtensionMethods.Insert("{0}/{1}", fedAmount, cultureSize).ColoriseText(fedAmount < cultureSize?Color.white:AnimalStats.posColor), SS.Get("liveCultureFeedSticker", SS.Get(spec.feedItem)), spec.feedItem, i));
        return addTo;
    }

    private int GetCustomCapacity() => cultureSize;
}
