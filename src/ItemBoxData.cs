/*
 * Runs a box or shelf that keeps stock as hosted item objects. It fills them when first placed or
 * loaded, tops them up after home time while charging money, hands them to collectors, and shows
 * stickers with counts and prices. Stock exists only as the hosted items' howMany values, which
 * GetContents sums, spread over the spec's item positions when it has any. With a refill item set,
 * a missing item registers a refill task, and finishing the task restocks every item and uses up
 * one refill item from the worker. justCreated holds off the first fill and task until
 * PostAssignToGameScene.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ItemBoxData : ObjectDataChild
{
    /// <summary>
    /// Only its null-ness is read here: a non-null value makes Load fill the box once, and then it
    /// is cleared.
    /// </summary>
    public Dictionary<string, int> contents;
    ItemBoxSpec spec;
    /// <summary>
    /// Scratch array with one slot per item position, rebuilt on each RefillItem; stays null when
    /// the spec has no positions.
    /// </summary>
    ObjectData[] filledPositions;
    /// <summary>
    /// Set by Create and cleared in PostAssignToGameScene; UpdateTask does nothing while it is set.
    /// </summary>
    bool justCreated;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMeDirectly, ObjectAttachedToMeDirectly);
        o.RegisterDo<ObjectData>(this, Events.CollectItem, CollectItem);
        o.RegisterDo(this, Events.PostHomeTime, PostHomeTime);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData>(this, Events.RefillShelf, RefillShelf);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterGet<float>(this, Events.GetSellFactor, GetSellFactor);
        o.RegisterGet<int>(this, Events.GetAccessHeight, GetAccessHeight);
        o.RegisterDo(this, Events.Remove, Remove);

        spec = o.GetSpec().itemBox;
        // Remove takes the object back out of the "itemBox" cache.
        o.model.CacheObjectWithSpec(o, "itemBox");
    }

    void Create()
    {
        justCreated = true;
    }

    void Load()
    {
        if (contents != null)
        {
            // A full first-time fill with no charge; after this, only the hosted items hold stock.
            Refill(true, false);
            contents = null;
        }
    }

    void PostAssignToGameScene()
    {
        // The first scene assignment after Create fills the box unless arrivesEmpty. justCreated
        // is cleared before UpdateTask, because UpdateTask skips while it is set.
        if (justCreated)
        {
            if (!spec.arrivesEmpty)
            {
                Refill(true, false);
            }

            justCreated = false;
            UpdateTask();
        }
    }

    void Init()
    {
        if (spec.itemPositions != null)
        {
            // One slot per position, filled by RefillItem.
            filledPositions = new ObjectData[spec.itemPositions.Length];
        }
    }

    void AddedToGameWorld()
    {
        UpdateTask();
    }

    void PostLoad()
    {
        UpdateTask();
    }

    void PostHomeTime()
    {
        // Boxes outside the game world are not restocked.
        if (!o.inGameWorld)
        {
            return;
        }

        // Tops up consumables, unless dontRefill is set, and pays for what was added.
        Refill(false, true);
    }

    /// <summary>
    /// Serves the first hosted item the collector wants, then returns. Capacity is the pack size
    /// plus the capacity changes reported by objects hosted on the collector. Limited boxes give
    /// the lesser of stock and capacity, and unlimited ones give full capacity and charge for it.
    /// Example: pack 5, a carried object adding 5, and a stack of 3 give 3. With no match,
    /// ItemNotAvailable is sent.
    /// </summary>
    void CollectItem(ObjectData collectingObject)
    {
        foreach (var item in o.hosting.GetObjectsHostedOnMe())
        {
            if (item.item != null)
            {
                if (collectingObject.GetAny<ObjectSpec>(Events.WantsItem, item.GetSpec()))
                {
                    int pickedUp;
                    var itemSpec = Backbone.instance.store.allObjectSpecs[item.specId];
                    var capacityThemCanCarry = itemSpec.item.howManyInPack + collectingObject.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int, int>(Events.GetCapacityChange, itemSpec.id, itemSpec.item.howManyInPack));

                    if (!spec.unlimited)
                    {
                        pickedUp = Mathf.Min(item.item.howMany, capacityThemCanCarry);
                    }
                    else
                    {
                        pickedUp = capacityThemCanCarry;
                        o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(itemSpec) * pickedUp), o.Get<Vector3>(Events.GetPosition), itemSpec.item.resourceType);
                    }

                    if (ItemData.GetItemCountOnHost(o, itemSpec.id) == 0)
                    {
                        o.model.tasking.UpdateTaskAccessibility();
                    }

                    item.item.ChangeOwner(collectingObject, pickedUp);
                    UpdateTask();
                    collectingObject.Do(Events.SetAnimation, AnimationData.Create(FBXSpec.CollectItemAnimation));
                    // Holds the collector still while the collect animation plays.
                    collectingObject.free.move.SetPause(30);
                    RenderThread.Do(()=>
                            {
                            Backbone.instance.worldUI.floatTextManager.FloatModel(pickedUp.ToString(), itemSpec, o.Get<Vector3>(Events.GetPosition));
                            });
                    return;
                }
            }
        }

        collectingObject.Do(Events.ItemNotAvailable);
    }

    /// <summary>
    /// One sticker per spec item, with order numbered from 1 in spec order; null when stickers are
    /// hidden.
    /// </summary>
    List<StickerData> GetStickers()
    {
        if (spec.hideStickers)
        {
            return null;
        }

        var result = new List<StickerData>();
        int order = 1;
        foreach (var itemId in spec.items)
        {
            var itemSpec = Backbone.instance.store.allObjectSpecs[itemId];
            result.Add(GetSticker(itemSpec, order));
            order += 1;
        }

        return result;
    }

    /// <summary>
    /// Unlimited boxes show only the unit price. Others show "contents/capacity", such as "3/10",
    /// plus text naming either the refill item or the cost of a full load, which is capacity times
    /// fractional cost, rounded.
    /// </summary>
    StickerData GetSticker(ObjectSpec itemSpec, int order)
    {
        if (spec.unlimited)
        {
            return StickerData.Model(null, SS.Get("itemBoxUnlimitedSticker", SS.Get(itemSpec.id), Utility.GetMoneyString(ModelThread.model.costData.GetCost(itemSpec, null))), itemSpec.id, order, 0);
        }
        else if (spec.refillItem != null)
        {
            return StickerData.Model(ExtensionMethods.Insert("{0}/{1}", GetContents(itemSpec.id), GetCapacity()), SS.Get("itemBoxManualRefillSticker", GetCapacity(), SS.Get(itemSpec.id), SS.Get(spec.refillItem)), itemSpec.id, order, 0);
        }
        else
        {
            return StickerData.Model(ExtensionMethods.Insert("{0}/{1}", GetContents(itemSpec.id), GetCapacity()), SS.Get(itemSpec.item.nonConsumable ? "itemBoxNonConsumableSticker" : "itemBoxConsumableSticker", GetCapacity(), SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(GetCapacity() * ModelThread.model.costData.GetFractionalCost(itemSpec)))), itemSpec.id, order, 0);
        }
    }

    /// <summary>
    /// Registers at most one task per call, as soon as one listed item is missing from the host
    /// entirely.
    /// </summary>
    void UpdateTask()
    {
        if (o.inGameWorld && spec.refillItem != null && !justCreated)
        {
            foreach (var item in spec.items)
            {
                if (!ItemData.DoesHostHaveItem(o, item))
                {
                    o.model.tasking.RegisterTask(new Tasking.Task(o, Events.RefillShelf, "giftShop", Events.RefillShelf, spec.refillItem, ChemistrySpec.GetSkillNumberFromDifficulty(spec.refillDifficulty)));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Starts the worker's refill task with duration 180, the spec difficulty and the refill item.
    /// </summary>
    void RefillShelf(ObjectData taskfinder)
    {
        taskfinder.Do(Events.StartTask, FBXSpec.RefillShelfAnimation, 180, spec.refillDifficulty, "giftShop", spec.refillItem);
    }

    /// <summary>
    /// Other task ids are ignored. All items are restocked without charge, one of the worker's
    /// current task item is consumed, and the task is marked done.
    /// </summary>
    void TaskFinished(string taskId, ObjectData taskfinder)
    {
        if (taskId != Events.RefillShelf)
        {
            return;
        }
        foreach (var item in spec.items)
        {
            RefillItem(item, false, false);
        }

        if (taskfinder.taskfinder.currentTask != null)
        {
            ItemData.ConsumeItemOfTypeOnHost(taskfinder, taskfinder.taskfinder.currentTask.task.item, 1);
        }
        else
        {
            Debug.LogWarning("Warning: taskfinder has no task when finishing refill action.");
        }

        o.model.tasking.MarkTaskComplete(o, taskId);
    }

    /// <summary>
    /// Based on the fill of the first item: non-consumables sell at the fill fraction, and
    /// consumables at 0.67 plus 0.33 times it. Example: 5 of 10 gives 0.5 or 0.835. Any exception,
    /// such as an empty items list, gives 0.66.
    /// </summary>
    float GetSellFactor()
    {
        try
        {
            if (spec.IsNonConsumable())
            {
                return (float)GetContents(spec.items[0]) / GetCapacity();
            }
            else
            {
                return 0.67f + ((float)GetContents(spec.items[0]) / GetCapacity()) * 0.33f;
            }
        }
        catch (System.Exception)
        {
            return 0.66f;
        }
    }

    void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
    }

    /// <summary>
    /// Keeps each hosted item's presence in the scene matching showItem.
    /// </summary>
    void ObjectAttachedToMeDirectly(ObjectData child)
    {
        if (!spec.showItem && child.inGameWorld)
        {
            child.UnassignFromGameScene();
        }
        else if (spec.showItem && !child.inGameWorld)
        {
            child.AssignToGameScene();
        }
    }

    /// <summary>
    /// Adds back at most numberToReturn through RefillItem, with no charge; items the box doesn't
    /// stock are only logged.
    /// </summary>
    internal void ReturnItem(string item, int numberToReturn)
    {
        if (!spec.items.Contains(item))
        {
            Debug.LogWarning("Tried to return " + item + " to itemBox " + o.specId + " but it doesn't support that item.");
            return;
        }

        RefillItem(item, false, false, numberToReturn);
    }

    /// <summary>
    /// firstCreated overrides dontRefill and also fills non-consumables; later refills skip
    /// non-consumables.
    /// </summary>
    void Refill(bool firstCreated, bool chargeMoney)
    {
        if (!spec.dontRefill || firstCreated)
        {
            foreach (var item in spec.items)
            {
                if (Backbone.instance.store.allObjectSpecs[item].item.nonConsumable && !firstCreated)
                {
                    continue;
                }

                RefillItem(item, firstCreated, chargeMoney);
            }
        }
    }

    /// <summary>
    /// Adds stock of one item, capped by capacity and by limit, which counts down as units are
    /// added. With no positions, it tops up the one hosted stack of that item or creates it. With
    /// positions, it first tops up matching slots and then creates stacks in empty slots.
    /// </summary>
    public void RefillItem(string item, bool firstCreated, bool chargeMoney, int limit = int.MaxValue)
    {
        ObjectSpec itemSpec = Backbone.instance.store.allObjectSpecs[item];
        // 1 means a single stack per item, which applies when there are no positions or several
        // items. One item with 4 positions gives 4.
        int maxNumberPerPosition = (spec.itemPositions == null || spec.items.Count > 1) ? 1 : spec.itemPositions.Length;
        int quantityAdded = 0;
        int totalExistingQuantity = 0;

        if (spec.itemPositions == null)
        {
            var existingItem = o.hosting.GetChild(o => o.specId == item);
            if (existingItem != null)
            {
                totalExistingQuantity += existingItem.item.howMany;
                var amountToAdd = Mathf.Min(GetCapacity() - existingItem.item.howMany, limit);
                limit -= amountToAdd;
                existingItem.item.howMany += amountToAdd;
                quantityAdded += amountToAdd;
            }
            else
            {
                var amountToAdd = Mathf.Min(GetCapacity(), limit);
                limit -= amountToAdd;
                existingItem = o.model.CreatePlaceableOnHostDirect(o, itemSpec, spec.showItem);
                existingItem.item.howMany = amountToAdd;
                quantityAdded += amountToAdd;
            }
        }
        else
        {
            // Rebuilt from the hosted items on every call; itemPosition is read as 1-based, hence
            // the - 1.
            ExtensionMethods.Clear(filledPositions);
            foreach (var item2 in o.hosting.GetObjectsHostedOnMe())
            {
                if (item2.item != null)
                {
                    filledPositions[item2.item.itemPosition - 1] = item2;
                }
            }

            bool done = false;
            // Example: with one item, 4 positions and pack 6, each slot holds up to 6; with
            // several items, the single stack holds the full capacity.
            int perSlot = maxNumberPerPosition == 1 ? GetCapacity() : itemSpec.item.howManyInPack;

            for (int i = 0; i < spec.itemPositions.Length; i++)
            {
                var existingItem = filledPositions[i];
                if (existingItem != null && existingItem.specId == item)
                {
                    var amountToAdd = Mathf.Min(perSlot - filledPositions[i].item.howMany, limit);
                    limit -= amountToAdd;
                    totalExistingQuantity += existingItem.item.howMany;
                    filledPositions[i].item.howMany += amountToAdd;
                    quantityAdded += amountToAdd;

                    // In single-stack mode, the first matching stack ends the search and no new
                    // stack is made.
                    if (maxNumberPerPosition == 1)
                    {
                        done = true;
                        break;
                    }
                }

                if (limit <= 0)
                {
                    break;
                }
            }

            // Empty slots are filled only while some of limit remains and no stack was found in
            // single-stack mode.
            if (limit > 0 && !done)
            {
                for (int i = 0; i < spec.itemPositions.Length; i++)
                {
                    var existingItem = filledPositions[i];
                    if (existingItem == null)
                    {
                        var amountToAdd = Mathf.Min(perSlot, limit);
                        limit -= amountToAdd;
                        var created = o.model.CreatePlaceableOnHostDirect(o, itemSpec, spec.showItem);
                        created.item.howMany = amountToAdd;
                        created.item.SetPosition(i);
                        quantityAdded += amountToAdd;

                        if (maxNumberPerPosition == 1)
                        {
                            done = true;
                            break;
                        }
                    }

                    if (limit <= 0)
                    {
                        break;
                    }
                }
            }
        }

        // Task accessibility is refreshed only when the item went from no stock to some.
        if (totalExistingQuantity == 0 && quantityAdded > 0)
        {
            o.model.tasking.UpdateTaskAccessibility();
        }

        if (chargeMoney)
        {
            // Charges fractional cost times the units actually added, rounded.
            o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(itemSpec) * quantityAdded), o.Get<Vector3>(Events.GetPosition), itemSpec.item.resourceType);
        }
    }

    /// <summary>
    /// Sums howMany over all hosted items with that spec id; 0 when there are none.
    /// </summary>
    public int GetContents(string item)
    {
        var result = 0;
        foreach (var i in o.hosting.GetObjectsHostedOnMe())
        {
            if (i.item != null && i.specId == item)
            {
                result += i.item.howMany;
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the GetCustomCapacity value when one is given, else spec.capacity.
    /// </summary>
    internal int GetCapacity()
    {
        return o.GetWithDefault<int>(Events.GetCustomCapacity, spec.capacity);
    }

    void Remove()
    {
        o.model.UncacheObjectWithSpec(o, "itemBox");
    }

    /// <summary>
    /// Doubled here; ImmobileData.GetOffset halves it again for objects hosted on top of this box.
    /// </summary>
    int GetAccessHeight()
    {
        return spec.accessHeight * 2;
    }
}
