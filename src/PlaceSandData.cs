/*
 * Places substrate (sand) objects on a host tank and keeps the tank's sand texture in step with
 * the object's life in the world. PlaceSandData sets the spec's texture after scene assignment and
 * clears it on removal. When added, it deletes a different sand object already hosted on the same
 * host. PlaceSandSpec holds the texture name and the floor meshes it is applied to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PlaceSandData : ObjectDataChild
{
    PlaceSandSpec spec;
    bool alreadyRemoved;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterGet(this, Events.GetStickers, GetStickers);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        spec = o.GetSpec ().placeSand;
    }

    void AddedToGameWorld()
    {
        // Searches the objects hosted on this object's host for the first one carrying sand data;
        // if that match is this object itself, nothing is deleted.
        var otherSandTank = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => child.placeSand != null);
        if (otherSandTank != null && otherSandTank != o)
        {
            // Deletion runs on the model thread; the notification is UI work, so it is queued to
            // the render thread.
            DeleteTool.instance.ManualDeleteModelThread(otherSandTank);
            RenderThread.Do(() =>
            {
                SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("overridingSubstrateNotification"));
            });
        }
    }

    void PostAssignToGameScene2()
    {
        SetSandTexture(true);
    }

    void RemovedFromGameWorld()
    {
        SetSandTexture(false);
    }

    /// <summary>
    /// true applies spec.setSandTexture and false passes null; skipped when there is no host or the
    /// host is not a tank.
    /// </summary>
    void SetSandTexture(bool addRemove)
    {
        if (o.hosting.hostObject != null)
        {
            if (o.hosting.hostObject.tank != null)
            {
                // Copied to a local so the queued lambda uses the tank found now, not whatever the
                // host is when it runs.
                TankData tankObj = o.hosting.hostObject.tank;
                RenderThread.Do(() =>
                {
                    tankObj.SetSandTextureRenderThread(addRemove ? spec.setSandTexture : null);
                });
            }
        }
    }

    /// <summary>
    /// Already on the render thread, so it sets the texture directly rather than queueing it.
    /// </summary>
    internal void RefreshSandRenderThread()
    {
        if (o.hosting.hostObject != null)
        {
            if (o.hosting.hostObject.tank != null)
            {
                o.hosting.hostObject.tank.SetSandTextureRenderThread(spec.setSandTexture);
            }
        }
    }

    List<StickerData> GetStickers()
    {
        List<StickerData> list = new List<StickerData>();
        list.Add(new StickerData("substrate", null, SS.Get("substrateTooltip"), 101));
        return list;
    }

    /// <summary>
    /// Delegates so the object's visual gets the same floor texture swap as the spec's.
    /// </summary>
    void EditVisualObject(VisualObject vo)
    {
        spec.EditVisualObject(vo);
    }
}

public class PlaceSandSpec : AbstractObjectSpec
{
    public string setSandTexture;
    public new HashSet<string> paintableFloor;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    }

    public override void CreateData(ObjectData o)
    {
        if (o.placeSand == null)
        {
            o.placeSand = new PlaceSandData();
        }
    }

    public void EditVisualObject(VisualObject vo)
    {
        if (paintableFloor != null)
        {
            // Swaps the texture on every geometry whose name is in paintableFloor.
            vo.SetDynamicPropertiesIfGeometryNameSatisfies(SatisfiesFloor, 0, setSandTexture);
        }
    }
    
    public bool SatisfiesFloor(string name)
    {
        return paintableFloor.Contains(name);
    }

    List<StickerData> GetStickers(Model m)
    {
        List<StickerData> list = new List<StickerData>();
        list.Add(new StickerData("substrate", null, SS.Get("substrateTooltip"), 101));
        return list;
    }
}
