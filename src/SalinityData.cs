/*
 * Handles per-object salinity: it supplies the spec's stickers and answers CanGoIn. Once attached
 * to a tank or pump, it switches the host's pool to the one water type the object tolerates, if it
 * tolerates only one.
 */
using System.Collections.Generic;

public class SalinityData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        o.RegisterDo(this, Events.AfterBeingAttached, AfterBeingAttached);

        spec = o.GetSpec().salinity;
    }

    private SalinitySpec spec;

    private List<StickerData> GetStickers()
    {
        return spec.GetStickers(o.model);
    }

    private void AfterBeingAttached()
    {
        if(o.hosting.hostObject != null)
        { 
            if(o.hosting.hostObject.tank != null || o.hosting.hostObject.pump != null)
            {
                // Freshwater is tried first, then saltwater (null). Exclusivity needs the other
                // flag false, so at most one of the two calls can switch.
                IfExclusiveSwitchTo(SalinitySpec.Freshwater);
                IfExclusiveSwitchTo(null);
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("No host!");
        }
    }

    private void IfExclusiveSwitchTo(string waterType)
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o.hosting.hostObject);
        // With no pool, or a pool already of that type, nothing changes and no notification
        // appears.
        if(pool != null && spec.CanGoIn(waterType, true) && pool.waterType != waterType)
        {
            o.model.systemManager.SetWaterType(o.hosting.hostObject, waterType);
            RenderThread.Do(delegate ()
            {
                // A null type reads as "saltwater" in the message key.
                SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("convertingTo" + (waterType ?? "saltwater")), null);
            });
        }
    }

    public bool CanGoIn(string waterType, bool exclusive)
    {
        return spec.CanGoIn(waterType, exclusive);
    }
}
