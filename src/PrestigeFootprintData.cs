/*
 * Gives a placed decoration a footprint of interaction listeners, so that a guest who enters or
 * crosses it gets a prestige thought once per modified id. Listeners are registered on load or
 * when the object is added to the world, and removed when it leaves. Registration always clears
 * the previous set first. The tiles or edges used come from the spec's trigger codes, depending on
 * whether the object occupies edges only. Entering and crossing share one path, which also raises
 * PaintViewedBy for the visitor.
 */
using System.Collections.Generic;

public class PrestigeFootprintData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
        o.RegisterDo<ObjectData, bool>(this, Events.ObjectCrossed, ObjectCrossed);
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        // Cached here because the listener and prestige methods read spec.triggerCodes,
        // triggerHeight, prestige and thoughtId from it.
        spec = o.GetSpec().prestigeFootprint;
    }

    private PrestigeFootprintSpec spec;

    private void Load()
    {
        RegisterListeners();
    }

    private void AddedToGameWorld()
    {
        RegisterListeners();
    }

    private void RemovedFromGameWorld()
    {
        UnregisterListenersIfAny();
    }

    private void RegisterListeners()
    {
        // Clearing first means a Load followed by AddedToGameWorld does not leave every coord or
        // edge registered twice.
        UnregisterListenersIfAny();
        // Edge-only objects listen on angled edges, so they get crossings; all other objects
        // listen on whole tiles.
        if (!o.GetSpec().immobile.occupiesEdgeOnly)
        {
            interactionCoords = o.map.GetWorldCoords(spec.triggerCodes);
            // A height of -1 registers on the bare coord; any other value registers on that coord
            // at exactly that height.
            if(spec.triggerHeight == -1)
            {
                foreach (Coord coord in interactionCoords)
                {
                    o.model.interaction.RegisterListenerAtCoord(coord, o);
                }
            }
            else
            {
                foreach (Coord coord in interactionCoords)
                {
                    o.model.interaction.RegisterListenerAtCoord(new CoordHeight(coord, spec.triggerHeight), o);
                }
            }

        }
        else
        {
            interactionEdges = o.map.GetWorldCoordsWithAngle(spec.triggerCodes);
            foreach (CoordAngle coordAngle in interactionEdges)
            {
                o.model.interaction.RegisterListenerAtEdge(coordAngle, o);
            }
        }
    }

    private void UnregisterListenersIfAny()
    {
        if (interactionCoords != null)
        {
            foreach(Coord coord in interactionCoords)
            {
                // Must build the same key form as RegisterListeners did, or the unregister would
                // miss the listener that was added.
                if (spec.triggerHeight == -1)
                {
                    o.model.interaction.UnregisterListenerAtCoord(coord, o);
                }
                else
                {
                    o.model.interaction.UnregisterListenerAtCoord(new CoordHeight(coord, spec.triggerHeight), o);
                }
            }
            // Null marks that nothing is registered, so a second call skips this loop.
            interactionCoords = null;
        }
        if (interactionEdges != null)
        {
            foreach (CoordAngle coordAngle in interactionEdges)
            {
                o.model.interaction.UnregisterListenerAtEdge(coordAngle, o);
            }
            interactionEdges = null;
        }
    }

    /// <summary>
    /// Tile coords currently registered; null when nothing is registered or the object is
    /// edge-only.
    /// </summary>
    private HashSet<Coord> interactionCoords;

    /// <summary>
    /// Edges currently registered; null unless the object occupies edges only and is registered.
    /// </summary>
    private HashSet<CoordAngle> interactionEdges;
    
    private void ObjectEntered(ObjectData obj)
    {
        GeneratePrestige(obj);

        o.Do(Events.PaintViewedBy, obj);
    }

    /// <summary>
    /// The direction is ignored, so crossing either way gives the same result as entering.
    /// </summary>
    private void ObjectCrossed(ObjectData obj, bool forward)
    {
        GeneratePrestige(obj);

        o.Do(Events.PaintViewedBy, obj);
    }

    private void GeneratePrestige(ObjectData obj)
    {
        // The modified id keys the guest's seen.unique record, so objects sharing an id share it:
        // a guest who passes two such decorations gets one thought, not two.
        string modifiedId = o.GetModifiedId();
        // Non-guest objects get no thought, but the caller still raises PaintViewedBy for them.
        if (obj.guest != null && !obj.guest.seen.unique.ContainsKey(modifiedId))
        {
            // The thought text is thoughtId filled with the localized name of the modified id,
            // filed under "Decoration" with the counts-as spec's modified id.
            obj.guest.AddThought(spec.prestige, SS.Get(spec.thoughtId, SS.Get(modifiedId)),
                "Decoration", o.GetCountsAsSpec().GetModifiedId());
            obj.guest.seen.unique[modifiedId] = 1;
        }
    }

    public List<StickerData> GetStickers()
    {
        return spec.GetStickers(o.model);
    }
}
