/*
 * Keeps one object's side of the hosting relationship: the uid and runtime reference of its host,
 * the ordered set of objects it hosts, and the local offsets taken by immobile children.
 * RegisterCallbacks wires handlers onto the owner's event bus, and the spec flags decide whether
 * animation, pattern and mesh-visibility queries are forwarded to children. Attaching and
 * detaching update both sides: the child records or clears its host, the host's set gains or loses
 * the child, and events then fire on the child, the direct host and the top host. Adding to and
 * removing from the game world recurse through children and keep the model's per-spec counts in
 * step.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class HostingData : ObjectDataChild {
	/// <summary>
	/// Uid of the host, with 0 meaning unhosted; unlike hostObject it is saved, and PreLoad
	/// rebuilds hostObject from it.
	/// </summary>
	public int host;
	HostingSpec spec;
	/// <summary>
	/// Keyed by unrotated local map offset; IsOccupied rotates a world-oriented offset back by the
	/// object's angle before looking it up.
	/// </summary>
	Dictionary<Coord, ObjectData> hostedObjectByOffset;
	/// <summary>
	/// Created lazily by AssignChild or GetObjectsHostedOnMe, so it stays null until one of them
	/// runs.
	/// </summary>
	OrderedSet<ObjectData> objectsHostedOnMe;
	// Runtime only (is never saved)
	[JsonIgnore]
	public ObjectData hostObject;
	[JsonIgnore]
	public Func<ObjectSpec, ObjectData, Coord, string> OtherHostingChecks;
	[JsonIgnore]
	public bool originallyNotInGameWorld = false;

	public override void RegisterCallbacks()
	{
		// Cached first because the conditional registrations below read the spec flags.
		spec = o.GetSpec().hosting;

		// Data interface
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.PreLoad,	PreLoad);
		o.RegisterDo<ObjectData>(this, Events.AttachToHost, AttachToHost);

		o.RegisterDo(this, Events.AddedToGameWorld,   AddedToGameWorld);
		o.RegisterDo(this, Events.Remove,      Remove);

		if (IsExternallyHosted()) {
			o.RegisterGet<ObjectData, bool>(this,	 Events.CanConnectTo,	 CanConnectTo);
			o.RegisterGet(this,	 Events.GetPumpRange,	 GetPumpRange);
			o.RegisterDo<ObjectData>(this, Events.ConnectTo,ConnectTo);
		}

		// System update
		o.RegisterDo(this, Events.SystemUpdated, SystemUpdated);

		if (spec.passAnimationToChildren) {
			o.RegisterDo<AnimationData>(this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
		}
		if (spec.childrenCanAffectAnimation) {
			o.RegisterGet<string, string>(this, Events.ConvertAnimation, ConvertAnimation);
		}
		if (spec.childrenCanAffectPatternTextures) {
			o.RegisterGet<string, string>(this,  Events.GetPatternForMesh, GetPatternForMesh);
		}
		if (spec.childrenCanHideMeshes) {
			o.RegisterGet<string, bool>(this,  Events.IsMeshHidden, IsMeshHidden);
		}
		if (spec.hostedOnTop) {
			o.RegisterGet(this,  Events.GetAccessHeight, GetAccessHeight);
		}

		o.RegisterGet(this, Events.GetLineType, GetLineType);

		o.RegisterGet(this,  Events.HasContentsGrid, HasContentsGrid);
	}

	void Init() {
		if (o.tank != null) {
			// An object with a tank marks each map coordinate with code 'b' as occupied by itself,
			// so IsOccupied reports those cells as taken.
			foreach (Coord c in o.map.CycleCoords(new char[] { 'b' })) {
				AssignImmobileChildAtCoord(o, c);
			}
		}
		o.DeleteChecks += DeleteCheck;
	}

	object RenderThreadHostedObjectsCreateLock = new object();
	object RenderThreadHostedObjectsIterateLock = new object();
	
	/// <summary>
	/// Returns the first reason found among direct children, either a quest item or an animal that
	/// cannot be sold; null lets the delete go ahead.
	/// </summary>
	string DeleteCheck() {
		foreach (ObjectData od in GetObjectsHostedOnMe()) {
			if (od.questItem) {
				return SS.Get("cannotSellQuestItem");
			}
			AnimalStats animal = od.Get<AnimalStats>(Events.GetAnimalStats);
			if (animal != null && animal.cannotBeSoldPickedUp != null && animal.cannotBeSoldPickedUp.cannotBeSold != null) {
				return SS.Get(animal.cannotBeSoldPickedUp.cannotBeSold);
			}
		}
		return null;
	}

	void PreLoad() 
	{
		// A saved host uid that no longer resolves gets cleared and the object removed, rather
		// than leaving a child without a host.
		if (host != 0) {
			hostObject = o.model.GetObjectByUID(host);
			if (hostObject != null) {
				hostObject.hosting.AssignChild(o);
			} else {
				host = 0;
				Debug.LogWarning(o+": Host does not exist. Deleting object to avoid bad behaviour");
				o.model.RemoveObject(o);
			}
		}
	}

	void AddedToGameWorld() {
		// An adjacently hosted object placed without a host hands control to the pipe connector
		// tool, started from this object, on the render thread.
		if (spec.hostedAdjacent != null && hostObject == null) {
			RenderThread.Do(()=>{
                PipeConnectorTool.instance.SetStartObjectAndTool(o, Backbone.instance.control.currentTool);
				Backbone.instance.control.currentTool = PipeConnectorTool.instance;
			});
		}
	}
	
	void AttachToHost(ObjectData hostObject) {
		if (hostObject != null) {
			this.hostObject = hostObject;
			this.host = hostObject.uid;
			hostObject.hosting.AssignChild(o);
			o.Do(Events.AfterBeingAttached);
			// Deferred to the model thread's late pass. The host's children are told of the update
			// only when the new child reports that it does not affect system chemistry.
			ModelThread.DoLate(()=>{
				if (!o.Get<bool, bool, bool>(Events.AffectsSystemChemistry, true, true)) {
					hostObject.hosting.HostUpdated();
				}
				hostObject.Do(Events.ObjectAttachedToMeDirectly, o);
                HostingSpec.GetTopHostOf(o).Do(Events.ObjectAttachedToMeOrChild, o);
            });
		} else {
			Debug.LogWarning("Warning: AssignToHost(ObjectData hostObject) called, but null passed in.");
		}
	}
	
	void AssignChild(ObjectData child) {
		lock (RenderThreadHostedObjectsIterateLock) {
			if (objectsHostedOnMe == null) {
				objectsHostedOnMe = new OrderedSet<ObjectData>();
			}
			objectsHostedOnMe.Add(child);
		}
	}

	void SystemUpdated() {
		HostUpdated();
	}

	/// <summary>
	/// Reaches direct children only; deeper levels update only if a child's own HostUpdated handler
	/// passes it on.
	/// </summary>
	public void HostUpdated() {
			foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
				hostedObject.Do(Events.HostUpdated);
			}
	}
	
	public void AssignImmobileChildAtCoord(ObjectData child, Coord localCoord) {
		if (hostedObjectByOffset == null) {
			hostedObjectByOffset = new Dictionary<Coord, ObjectData>();
		}
		// Overwrites any child already stored at this offset.
		hostedObjectByOffset[localCoord] = child;
	}

	public void UnassignImmobileChildAtCoord(ObjectData child, Coord localCoord) {
		if (hostedObjectByOffset == null) {
			hostedObjectByOffset = new Dictionary<Coord, ObjectData>();
		}
		// Removes whatever is stored at the offset, whichever child it is.
		hostedObjectByOffset.Remove(localCoord);
	}
	
	internal bool HasNonItemChildren ()
	{
		foreach (ObjectData child in GetObjectsHostedOnMe()) {
			if (child.item == null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Order matters: BeforeBeingDetached fires while the link still holds. The old host is kept in
	/// previous so the events after the fields are cleared can still reach it and its top host.
	/// </summary>
	public void DetachFromHost() {
		if (host != 0) {
			o.Do(Events.BeforeBeingDetached);
			lock (RenderThreadHostedObjectsIterateLock) {
				hostObject.hosting.objectsHostedOnMe.Remove(o);
			}
			ObjectData previous = hostObject;
			hostObject = null;
			host = 0;
			o.Do(Events.AfterBeingDetached, previous);
			previous.Do(Events.ObjectDetachedFromMeDirectly, o);
			HostingSpec.GetTopHostOf(previous).Do(Events.ObjectDetachedFromMeOrChild, o);
			if (!o.Get<bool, bool, bool>(Events.AffectsSystemChemistry, true, true)) {
				previous.hosting.HostUpdated();
			}
		}
	}

	public bool IsExternallyHosted() 
	{
		return spec.IsExternallyHosted();
	}

	public bool HasChildren() {
		return objectsHostedOnMe != null && objectsHostedOnMe.Count > 0;
	}
	
	/// <summary>
	/// The lock only covers creating the set. Callers get the set's linked list and iterate it
	/// without holding this lock.
	/// </summary>
	public LinkedList<ObjectData> GetObjectsHostedOnMe()
	{	
		
		lock (RenderThreadHostedObjectsCreateLock) {
			if (objectsHostedOnMe == null) {
				objectsHostedOnMe = new OrderedSet<ObjectData>();
			}
			return objectsHostedOnMe.GetLinkedList();
		}
	}
	
	internal bool HostedObjectSatisfied(Func<ObjectData, bool> satisfies) {
		foreach (ObjectData obj in GetObjectsHostedOnMe()) {
			if (satisfies(obj)) {
				return true;
			}
		}
		return false;
	}
	
	public bool IsHostedOnTop() {
		return spec.hostedOnTop;
	}

	/// <summary>
	/// Returns -1 when no child is an animal. For example, children with bar values 40 and 25 give
	/// 25.
	/// </summary>
	internal int GetLowestHealth() {
		int lowestHealth = -1;
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			if (hostedObject.animal != null) {
				if (lowestHealth == -1) {
					lowestHealth = hostedObject.animal.GetBarValue();
				} else {
					lowestHealth = Mathf.Min(lowestHealth, hostedObject.animal.GetBarValue());
				}
			}
		}
		return lowestHealth;
	}

	/// <summary>
	/// On a tie the earliest child in set order is kept, because only a strictly lower value
	/// replaces it. Returns null when no child is an animal.
	/// </summary>
	internal ObjectData GetLowestHealthObject() {
		int lowestHealth = -1;
		ObjectData lowestHealthObject = null;
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			if (hostedObject.animal != null) {
				int currHealth = hostedObject.animal.GetBarValue();
				if (lowestHealthObject == null || currHealth < lowestHealth) {
					lowestHealth = currHealth;
					lowestHealthObject = hostedObject;
				}
			}
		}
		return lowestHealthObject;
	}

	/// <summary>
	/// The offset is world-oriented, relative to this object's position. With checkWithinFootprint,
	/// a cell on any occupancy layer whose immobile object is not this object counts as occupied.
	/// </summary>
	public bool IsOccupied(Coord offset, bool checkWithinFootprint=false) {
		
		if (hostedObjectByOffset != null && hostedObjectByOffset.ContainsKey(offset.Rotate(-o.Get<int>(Events.GetAngle)))) {
			return true;
		}
		if (checkWithinFootprint) {
			var layers = o.GetSpec().GetWithDefault(EventsSpec.GetOccupancyLayers, Model.MainLayer);
			foreach (int layer in layers) {
				if (o.model.GetImmobileObjectAtCoord(o.Get<Coord>(Events.GetPositionCoord)+offset, layer) != o) {
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Same test as IsOccupied, but the offset is already local. It is rotated forward only for the
	/// world lookup.
	/// </summary>
	public Boolean IsOccupiedLocal(Coord offset, bool checkWithinFootprint=false) 
	{
		if (hostedObjectByOffset != null && hostedObjectByOffset.ContainsKey(offset)) {
			return true;
		}
		if (checkWithinFootprint) {
			var layers = o.GetSpec().GetWithDefault(EventsSpec.GetOccupancyLayers, Model.MainLayer);
			foreach (int layer in layers) {
				if (o.model.GetImmobileObjectAtCoord(o.Get<Coord>(Events.GetPositionCoord)+offset.Rotate(o.Get<int>(Events.GetAngle)), layer) != o) {
					return true;
				}
			}
		}
		return false;
	}
	
	public bool CanBeHostedOn(ObjectData o, Coord c) {
		return spec.CanBeHostedOn(o, c);
	}
	
	public bool CanBeHostedOnFloor() {
		return spec.CanBeHostedOnFloor();
	}
	
	public void HandleAdditionToGameWorld() 
	{
		AddChildrenToGameWorld();
	}
	
	/// <summary>
	/// Recurses depth-first. A child is counted under its counts-as spec id unless it is tagged
	/// unselectable, and children flagged originallyNotInGameWorld are skipped together with their
	/// subtrees.
	/// </summary>
	void AddChildrenToGameWorld() 
	{
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			if (!hostedObject.hosting.originallyNotInGameWorld) {
				hostedObject.AssignToGameScene(null);
				hostedObject.PostAssignToGameScene();
				hostedObject.Do(Events.AddedToGameWorld);
				hostedObject.inGameWorld = true;
				hostedObject.hosting.AddChildrenToGameWorld();
				if (!hostedObject.HasTag("unselectable")) {
					o.model.objectsInGameWorldCounts [hostedObject.GetCountsAsSpec().GetModifiedId()]++;
				}
			}
		}
	}

	/// <summary>
	/// Second pass, run once the host is placed, covering only the children that the first pass put
	/// in the world.
	/// </summary>
	public void HandleAdditionToGameWorldPostHost() {
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			if (hostedObject.inGameWorld) {
				hostedObject.PostAssignToGameScene2();
				hostedObject.hosting.HandleAdditionToGameWorldPostHost();
			}
		}
	}
	
	public void HandleRemovalFromGameWorld(bool detachFromHost) 
	{	
		if (host != 0 && detachFromHost) {
			DetachFromHost();
		}
		RemoveChildrenFromGameWorld();
	}
	
	void RemoveChildrenFromGameWorld() 
	{
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			hostedObject.UnassignFromGameScene();
			hostedObject.Do(Events.RemovedFromGameWorld);
			// Records whether the child was already out of the world before clearing inGameWorld,
			// so the decrement below and a later re-add both skip it.
			hostedObject.hosting.originallyNotInGameWorld = !hostedObject.inGameWorld;
			hostedObject.inGameWorld = false;
			hostedObject.hosting.RemoveChildrenFromGameWorld();
			if (!hostedObject.hosting.originallyNotInGameWorld && !hostedObject.HasTag("unselectable")) {
				o.model.objectsInGameWorldCounts [hostedObject.GetCountsAsSpec().GetModifiedId()]--;
			}
		}
	}

	void Remove() {
			// Iterates a copy, so the loop is not disturbed if removing an object changes this
			// host's child list.
			HashSet<ObjectData> objects = new HashSet<ObjectData>(GetObjectsHostedOnMe());
			foreach (ObjectData o in objects) {
				this.o.model.RemoveObject(o);
			}
	}

	int GetAccessHeight() 
	{
		// Only objects sitting on top of a host inherit its access height, asked for recursively
		// up the chain; every other object reports 0.
		if (!spec.hostedOnTop || o.hosting.hostObject == null) {
			return 0;
		}
		return hostObject.Get<int>(Events.GetAccessHeight);
	}

	internal ObjectData GetChild(Func<ObjectData, bool> satisfies) {
		foreach (ObjectData obj in GetObjectsHostedOnMe()) {
			if (satisfies(obj)) {
				return obj;
			}
		}
		return null;
	}

	void AnimationHasBeenSet(AnimationData data) {
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			if (hostedObject.inGameWorld) {
				hostedObject.Do(Events.SetAnimation, data.Clone());
			}
		}
	}

	/// <summary>
	/// The first in-world child that returns a non-null id different from the input wins. Otherwise
	/// the input id comes back unchanged.
	/// </summary>
	string ConvertAnimation(string animationId) {
		string result = null;
		foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
			if (hostedObject.inGameWorld) {
				result = hostedObject.Get<string, string>(Events.ConvertAnimation, animationId);
				if (result != null && result != animationId) {
					return result;
				}
			}
		}
		return animationId;
	}

	/// <summary>
	/// Returns the first non-null pattern any child gives, or null when none does.
	/// </summary>
	string GetPatternForMesh(string mesh) {
		string result = null;
		lock(RenderThreadHostedObjectsIterateLock) {
			foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
				result = hostedObject.Get<string, string>(Events.GetPatternForMesh, mesh);
				if (result != null) {
					return result;
				}
			}
		}
		return result;
	}

	bool IsMeshHidden(string mesh) {
		lock(RenderThreadHostedObjectsIterateLock) {
			foreach (ObjectData hostedObject in GetObjectsHostedOnMe()) {
				if (hostedObject.Get<string, bool>(Events.IsMeshHidden, mesh)) {
					return true;
				}
			}
		}
		return false;
	}

	bool HasContentsGrid() {
		// Shows a contents grid when the object has children and is either unhosted or its spec
		// asks for the grid even while hosted.
		return (hostObject == null || spec.showChildObjectsInGridEvenWhenHosted) && HasChildren();
	}

	bool CanConnectTo(ObjectData other) {
		return spec.CanConnectTo(other);
	}

	int GetPumpRange() {
		return spec.GetPumpRange();
	}

	void ConnectTo(ObjectData newHost) {
		AttachToHost(newHost);
		// Re-places the object at its current coordinate and angle, so placement handlers run now
		// that it has a host.
		o.Do(Events.PlaceAtCoordWithAngle, o.immobile.coord, o.immobile.angle);
	}

	string GetLineType() {
		return "PipeLine";
	}
}
