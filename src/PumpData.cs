/*
 * Tracks which tanks a pump is linked to by UID and keeps the system manager's nodes and pools in
 * step with those links. Create and Remove add and drop the pump's system node. Leaving the world
 * moves the links into a temporary list and detaches the pump from its pool. Re-adding restores
 * them only after ReturnedToPreviousPosition; otherwise it opens the pipe connector tool.
 * CanConnectTo checks compatibility from pool water types, and falls back to the water type
 * implied by hosted objects when the pump has no pool. When freshwater is present, hosting also
 * runs a salinity check on objects placed on the pump.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PumpData : ObjectDataChild
{
    private PumpSpec spec;

    /// <summary>
    /// Linked tank UIDs in connection order; the first entry is what GetConnectedTo reports, and an
    /// empty list makes the next ConnectTo join the tank's pool.
    /// </summary>
    public List<int> connectedToUID = new List<int>();
    /// <summary>
    /// Holds the links between removal from the world and re-adding; AddedToGameWorld always clears
    /// it.
    /// </summary>
    private List<int> tempConnectedToUID = new List<int>();
    /// <summary>
    /// Set by ReturnedToPreviousPosition and reset at the end of AddedToGameWorld, so it only
    /// affects the next add.
    /// </summary>
    private bool returned = false;
    
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ConnectTo, ConnectTo);
        o.RegisterGet<ObjectData, bool>(this, Events.CanConnectTo, CanConnectTo);
        o.RegisterGet<int>(this, Events.GetPumpRange, GetPumpRange);
        o.RegisterGet<int>(this, Events.GetConnectedTo, GetConnectedTo);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMeOrChild, ObjectAttachedToMeOrChild);
        o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMeOrChild, ObjectDetachedFromMeOrChild);
        o.RegisterDo(this, Events.ReturnedToPreviousPosition, ReturnedToPreviousPosition);
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        o.RegisterGet<string>(this, Events.GetLineType, GetLineType);
        o.RegisterGet<List<ObjectData>>(this, Events.GetConnectedObjects, GetConnectedObjects);
        o.RegisterGet<int>(this, Events.GetConnectLimit, GetConnectLimit);
        o.RegisterGet<string>(this, Events.GetConnectLabel, GetConnectLabel);
        o.RegisterDo<ObjectData>(this, Events.DisconnectObjectFromConnector, DisconnectTankFromPump);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.Remove, Remove);


        spec = o.GetSpec().pump;
    }

    private void Create()
    {
        o.model.systemManager.CreateSystemNode(o);
    }

    private void Init()
    {
        // The hosting check is added only when the model reports freshwater, so otherwise hosted
        // objects are not checked for salinity.
        if(o.model.IsFreshwaterPresent())
        {
            o.hosting.OtherHostingChecks += CheckSalinity;
        }
    }

    private void Load()
    {
        // Drops UIDs whose object no longer exists, and drops all of them if the pump is not in
        // the world. The i-- re-checks the slot after a removal: with [5,7,9] and 7 missing,
        // removing index 1 steps i back so 9 is checked next.
        for(int i = 0; i < connectedToUID.Count; i++)
        {
            if (o.model.GetObjectByUID(connectedToUID[i]) == null || !o.inGameWorld)
            {
                connectedToUID.RemoveAt(i);
                i--;
            }
        }
    }

    private void ReturnedToPreviousPosition()
    {
        returned = true;
    }

    private void AddedToGameWorld()
    {
        // Only a return with saved links reconnects; UIDs whose object is gone are skipped by
        // ConnectToUID.
        if (returned && tempConnectedToUID.Count > 0)
        {
            foreach(int uid in tempConnectedToUID)
            {
                ConnectToUID(uid);
            }
        }
        else
        {
            // A fresh placement, or a move with no saved links, runs on the render thread: it
            // hands the current tool to the pipe connector tool before replacing it, so that value
            // is read first.
            RenderThread.Do(delegate ()
            {
                PipeConnectorTool.instance.SetStartObjectAndTool(o, SingletonPrefab<Backbone>.instance.control.currentTool);
                SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
            });
        }
        // Reset in both branches so a later add cannot replay stale links.
        returned = false;
        tempConnectedToUID.Clear();
    }

    private bool CanConnectTo(ObjectData other)
    {
        // Needs a tank, room under tankLimit, and no existing link to that tank.
        if(other.tank != null && connectedToUID.Count < spec.tankLimit && !connectedToUID.Contains(other.uid))
        {
            SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
            SystemPool otherPool = o.model.systemManager.GetPoolByNodeObject(other);
            // A pump without a pool has no water type of its own, so the type implied by its
            // hosted objects stands in.
            if (pool == null)
            {
                string waterType = GetPumpWaterType();
                // This allows us to bring tanks into a completely dry tank/pump system
                if (waterType == string.Empty || waterType == otherPool.waterType) 
                {
                    // The comparison also matches two null (saltwater) types.
                    return true;
                }
                else if (!otherPool.ContainsAnyIncompatibleWithWaterType(waterType))
                {
                    return true;
                }
            }
            else
            {
                // With its own pool: equal types connect; otherwise it connects if either pool
                // holds nothing incompatible with the other's type.
                if(pool.waterType == otherPool.waterType)
                {
                    return true;
                }
                else if(!pool.ContainsAnyIncompatibleWithWaterType(otherPool.waterType) || !otherPool.ContainsAnyIncompatibleWithWaterType(pool.waterType))
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    private int GetPumpRange()
    {
        return spec.range;
    }

    private int GetConnectedTo()
    {
        // 0 is returned when no tank is linked.
        if(connectedToUID.Count == 0)
        {
            return 0;
        }
        return connectedToUID[0];
    }

    private void ConnectToUID(int uid)
    {
        ObjectData other = o.model.GetObjectByUID(uid);
        if(other != null)
        {
            ConnectTo(other);
        }
    }

    /// <summary>
    /// The first tank pulls the pump into that tank's pool; each later tank is added to the pump's
    /// pool. The UID is appended after the call, so the count still reflects the earlier state.
    /// </summary>
    private void ConnectTo(ObjectData connectedTo)
    {
        if(connectedToUID.Count == 0)
        {
            o.model.systemManager.AddPumpToTankPool(o, connectedTo);
        }
        else
        {
            o.model.systemManager.AddExtraTankToPumpPool(o, connectedTo);
        }
        connectedToUID.Add(connectedTo.uid);
    }

    /// <summary>
    /// Lines go first, then the links are saved for a possible return, the pump leaves its pool,
    /// and only then is each former tank checked, so the check runs without the pump.
    /// </summary>
    private void RemovedFromGameWorld()
    {
        o.model.systemManager.RemoveLines(o);
        tempConnectedToUID.Clear();
        tempConnectedToUID.AddRange(connectedToUID);
        connectedToUID.Clear();
        o.model.systemManager.DisconnectPumpFromPool(o);
        foreach (int uid in tempConnectedToUID)
        {
            o.model.systemManager.CheckLimbStillPartOfPool(o.model.GetObjectByUID(uid));
        }
    }

    private void Remove()
    {
        o.model.systemManager.RemoveSystemNode(o);
    }

    /// <summary>
    /// A null tank is ignored and an unlinked tank throws. After unlinking, the pump's own limb is
    /// rechecked against its pool.
    /// </summary>
    internal void DisconnectTankFromPump(ObjectData tank)
    {
        if (tank == null)
        {
            return;
        }

        if (!connectedToUID.Contains(tank.uid))
        {
            throw new Exception("Error: Trying to disconnect tank from pump, but it is not connected");
        }
        connectedToUID.Remove(tank.uid);
        o.model.systemManager.CheckLimbStillPartOfPool(o);
    }

    /// <summary>
    /// Range and tank limit always appear; volume and water quality only with more than one tank.
    /// Chemistry values come from the pool when there is one, and from the pump's node otherwise.
    /// Acid is only added in the node branch, and only for a negative ph.
    /// </summary>
    private List<StickerData> GetStickers()
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        SystemPool pool = node.systemPool;
        List<StickerData> sticks = new List<StickerData>();

        sticks.Add(new StickerData("range", spec.range, SS.Get("rangeSticker", spec.range), 10.0f));
        sticks.Add(new StickerData("tankLimit", spec.tankLimit, SS.Get("tankLimitSticker", spec.tankLimit), 11.0f));

        if (connectedToUID.Count > 1)
        {
            ChemistrySpec.FilterSticker(sticks, "volume", pool.volume, 3);
            sticks.Add(new StickerData("water", pool.currentWaterQuality.ToString("0") + "%", TankData.GetWaterQualityTooltip(pool), 5.0f));
        }
        if (pool != null)
        {
            ChemistrySpec.FilterSticker(sticks, "mechanical", pool.mechanical, 7);
            ChemistrySpec.FilterSticker(sticks, "skimming", pool.skimming, 8);
            ChemistrySpec.FilterSticker(sticks, "nitrateReacting", pool.nitrateReacting, 9);
            ChemistrySpec.FilterSticker(sticks, "uvSterilising", pool.uvSterilising, 10);
            // Positive values show as heating; zero or negative show as chilling with the sign
            // flipped, e.g. -3 gives chilling 3.
            if (pool.heatChill > 0)
            {
                ChemistrySpec.FilterSticker(sticks, "heating", pool.heatChill, 11);
            }
            else
            {
                ChemistrySpec.FilterSticker(sticks, "chilling", -pool.heatChill, 12);
            }
        }
        else
        {
            ChemistrySpec.FilterSticker(sticks, "mechanical", node.mechanical, 7);
            ChemistrySpec.FilterSticker(sticks, "skimming", node.skimming, 8);
            ChemistrySpec.FilterSticker(sticks, "nitrateReacting", node.nitrateReacting, 9);
            ChemistrySpec.FilterSticker(sticks, "uvSterilising", node.uvSterilising, 10);
            if (node.heatChill > 0)
            {
                ChemistrySpec.FilterSticker(sticks, "heating", node.heatChill, 11);
            }
            else
            {
                ChemistrySpec.FilterSticker(sticks, "chilling", -node.heatChill, 12);
            }
            if (node.ph < 0)
            {
                ChemistrySpec.FilterSticker(sticks, "acid", -node.ph, 13);
            }
        }
        return sticks;
    }

    private void ObjectAttachedToMeOrChild(ObjectData child)
    {
        // Only children reporting that they affect system chemistry cause the node to be
        // recalculated.
        if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, true, false))
        {
            o.model.systemManager.UpdateSystemNode(o);
        }
    }

    private void ObjectDetachedFromMeOrChild(ObjectData child)
    {
        if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, true, false))
        {
            o.model.systemManager.UpdateSystemNode(o);
        }
    }

    internal List<ObjectData> GetConnectedObjects()
    {
        // Taken from ListPool; an entry is null when its UID no longer resolves to an object.
        List<ObjectData> ret = ListPool<ObjectData>.GetList();
        foreach (int uid in connectedToUID)
        {
            ret.Add(o.model.GetObjectByUID(uid));
        }
        return ret;
    }

    internal int GetConnectLimit()
    {
        return spec.tankLimit;
    }

    internal string GetConnectLabel()
    {
        return "addTank";
    }

    internal bool IsConnectedTo(ObjectData o)
    {
        return connectedToUID.Contains(o.uid);
    }

    private string GetLineType()
    {
        return "PipeLine";
    }

    /// <summary>
    /// Hosting hook: null allows the child, a string is the localized refusal. Children without
    /// salinity are always allowed. A null water type is read as saltwater for the message key.
    /// </summary>
    private string CheckSalinity(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        if (childSpec.salinity == null)
        {
            return null;
        }
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        string poolError;
        if(pool != null)
        {
            string waterType = pool.waterType;
            if(childSpec.salinity.CanGoIn(waterType, false))
            {
                return null;
            }
            else
            {
                // A mismatch only refuses when something in the pool needs that type exclusively.
                if (pool.ContainsAnyWhichExclusivelyNeedWaterType(waterType))
                {
                    string waterTypeKey = waterType ?? "saltwater";
                    poolError = SS.Get("tankSalinityCheck" + waterTypeKey);
                    return poolError;
                }
            }
        }
        else
        {
            string waterType = GetPumpWaterType();
            // string.Empty means no hosted object fixes a water type, so anything may go on.
            if (waterType == string.Empty)
            {
                return null;
            }
            else if (childSpec.salinity.CanGoIn(waterType, false))
            {
                return null;
            }

            string waterTypeKey = waterType ?? "saltwater";
            poolError = SS.Get("tankSalinityCheck" + waterTypeKey);
            return poolError;
        }

        // Reached when the pool's type rejects the child but nothing in the pool depends on that
        // type alone.
        return null;
    }

    /// <summary>
    /// Returns null for saltwater, Freshwater for freshwater, and string.Empty when undetermined.
    /// It uses the first hosted object that is exclusive to one type and skips objects that
    /// tolerate both. Example: a dual-water object followed by a saltwater-only one gives null.
    /// </summary>
    public string GetPumpWaterType()
    {
        foreach (ObjectData obj in o.hosting.GetObjectsHostedOnMe())
        {
            if(obj.salinity != null)
            {
                if(obj.salinity.CanGoIn(null, true))
                {
                    return null;
                }
                else if(obj.salinity.CanGoIn(SalinitySpec.Freshwater, true))
                {
                    return SalinitySpec.Freshwater;
                }
            }
        }
        return string.Empty;
    }
}
