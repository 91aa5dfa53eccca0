/*
 * Gives an object an attraction aura. SetUpAttractionAura clears old listeners, builds the aura
 * coords from the spec, position and angle, and registers the object at each coord in the
 * interaction grid. ObjectEntered then calls an entering object to the attraction when it stands
 * on an aura coord, accepts this strength and passes IsAttractedByMe. Floor grid changes do not
 * rebuild the aura at once: FloorGridUpdated schedules a rebuild at a random tick offset, and
 * Update or GetCopyOfAttractionCoords carries it out. The coord set is taken from a pool and
 * returned when listeners are removed.
 */
using System.Collections.Generic;

public class AttractionData : ObjectDataChild
{
	private AttractionSpec spec;

	private HashSet<CoordHeight> attractionCoords;

	private int gridUpdated;

	private bool skipFirstUpdate;

	public override void RegisterCallbacks()
	{
		o.OnUpdate += Update;
		// Adds the object to the model's update list so Update runs.
		o.model.AddUpdateObject(o);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
		o.RegisterDo(this, Events.FloorGridUpdated, FloorGridUpdated);
		o.RegisterGet(this, Events.GetAttractionRange, GetAttractionRange);
		o.RegisterGet(this, Events.GetAttractionChar, GetAttractionChar);
		o.RegisterGet(this, Events.GetAttractionIgnoreHeight, GetAttractionIgnoreHeight);
		spec = o.GetSpec().attraction;
	}

	private void PostLoad()
	{
		if (o.inGameWorld)
		{
			SetUpAttractionAura();
			// The aura was just built, so the next grid-update notice is ignored instead of
			// scheduling a second rebuild.
			skipFirstUpdate = true;
		}
	}

	private void AddedToGameWorld()
	{
		SetUpAttractionAura();
	}

	private void Update()
	{
		if (!o.inGameWorld)
		{
			return;
		}
		// gridUpdated of 0 means no rebuild is pending; otherwise it holds the tick at which to
		// rebuild.
		if (gridUpdated >= 1 && o.model.tickNumber >= gridUpdated)
		{
			SetUpAttractionAura();
			gridUpdated = 0;
		}
	}

	private void SetUpAttractionAura()
	{
		UnregisterListenersIfAny();
		// Objects hosted inside another object, not externally, get no aura; the old listeners are
		// already cleared.
		if (o.hosting != null && o.hosting.hostObject != null && !o.hosting.IsExternallyHosted())
		{
			return;
		}
		Coord position = o.Get<Coord>(Events.GetPositionCoord);
		attractionCoords = HashSetPool<CoordHeight>.GetHashSet();
		attractionCoords.UnionWith(spec.GetAttractionCoordsInternal(position, o.Get<int>(Events.GetAngle), o.model, spec.attractionChar, o));
		foreach (CoordHeight attractionCoord in attractionCoords)
		{
			o.model.interaction.RegisterListenerAtCoord(attractionCoord, o);
		}
	}

	private void FloorGridUpdated()
	{
		if (skipFirstUpdate)
		{
			skipFirstUpdate = false;
		}
		else if (gridUpdated == 0)
		{
			// Schedules only when nothing is pending, so repeated notices do not push the rebuild
			// later.
			gridUpdated = o.model.RandomRange(1, 60) + o.model.tickNumber;
		}
	}

	private void ObjectEntered(ObjectData enteringObject)
	{
		Coord item = enteringObject.Get<Coord>(Events.GetPositionCoord);
		int item2 = enteringObject.Get<int>(Events.GetPositionHeight);
		if (attractionCoords.Contains(new CoordHeight(item, item2)) && enteringObject.GetWithDefault<int, bool>(Events.IsAttractable, spec.attractionStrength, false) && o.Get<ObjectData, bool>(Events.IsAttractedByMe, enteringObject))
		{
			enteringObject.Do(Events.CalledToAttraction, o);
		}
	}

	private void RemovedFromGameWorld()
	{
		UnregisterListenersIfAny();
	}

	private void UnregisterListenersIfAny()
	{
		if (attractionCoords == null)
		{
			return;
		}
		foreach (CoordHeight attractionCoord in attractionCoords)
		{
			o.model.interaction.UnregisterListenerAtCoord(attractionCoord, o);
		}
		// The set goes back to the pool and the field is nulled, so a second call does nothing.
		attractionCoords.ReturnToHashSetPool();
		attractionCoords = null;
	}

	private int GetAttractionRange()
	{
		return spec.range;
	}

	public char GetAttractionChar()
	{
		return spec.attractionChar;
	}

	private bool GetAttractionIgnoreHeight()
	{
		return spec.attractionChar == 'v';
	}

	internal int GetAttractionStrength()
	{
		return spec.attractionStrength;
	}

	internal HashSet<CoordHeight> GetCopyOfAttractionCoords()
	{
		// A pending rebuild is run now so the copy reflects the current grid. The returned pooled
		// set belongs to the caller and is empty when there is no aura.
		if (gridUpdated >= 1)
		{
			SetUpAttractionAura();
			gridUpdated = 0;
		}
		HashSet<CoordHeight> hashSet = HashSetPool<CoordHeight>.GetHashSet();
		if (attractionCoords != null && attractionCoords.Count > 0)
		{
			hashSet.UnionWithNoAlloc(attractionCoords);
		}
		return hashSet;
	}
}
