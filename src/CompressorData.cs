/*
 * Links a compressor to air tanks by UID and keeps the air system's pools in step. The first tank
 * connected goes through AddCompressorToTankPool and later ones through
 * AddExtraTankToCompressorPool. RemovedFromGameWorld stashes the UIDs, disconnects the pool and
 * has each former tank rechecked. If ReturnedToPreviousPosition then fires, the next
 * AddedToGameWorld reconnects the stashed tanks; otherwise it switches to the pipe connector tool
 * with this compressor as the start. Create and Remove add and remove its air system node.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompressorData : ObjectDataChild {
	/// <summary>
	/// Order matters: GetConnectedTo reports the first entry, which is the tank that created the
	/// pool.
	/// </summary>
	public List<int> connectedToUID = new List<int>();
	private List<int> tempConnectedToUID = new List<int>();
	private CompressorSpec spec;

	/// <summary>
	/// Set by ReturnedToPreviousPosition and cleared by the next AddedToGameWorld, so that event
	/// must come between removal and re-adding.
	/// </summary>
	private bool returned = false;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo<ObjectData>(this, Events.ConnectTo, ConnectTo);
		o.RegisterGet<ObjectData, bool>(this, Events.CanConnectTo, CanConnectTo);
		o.RegisterGet<int>(this, Events.GetPumpRange, GetCompressorRange);
		o.RegisterGet<int>(this, Events.GetConnectedTo, GetConnectedTo);
		o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMeOrChild, ObjectAttachedToMeOrChild);
		o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMeOrChild, ObjectDetachedFromMeOrChild);
		o.RegisterDo(this, Events.ReturnedToPreviousPosition, ReturnedToPreviousPosition);
		o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
		o.RegisterGet<string>(this, Events.GetLineType, GetLineType);
		o.RegisterGet<List<ObjectData>>(this, Events.GetConnectedObjects, GetConnectedObjects);
		o.RegisterGet<int>(this, Events.GetConnectLimit, GetConnectLimit);
		o.RegisterGet<string>(this, Events.GetConnectLabel, GetConnectLabel);
		o.RegisterDo<ObjectData>(this, Events.DisconnectObjectFromConnector, DisconnectTankFromCompressor);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo(this, Events.Remove, Remove);
		spec = o.GetSpec().compressor;
	}

	private void Create() {
		o.model.systemManagerAir.CreateSystemNodeAir(o);
	}

	private void Load() {
		for (int i = 0; i < connectedToUID.Count; i++) {
			// Stale UIDs are dropped; if the compressor itself is not in the game world, every UID
			// is dropped.
			if (o.model.GetObjectByUID(connectedToUID[i]) == null || !o.inGameWorld) {
				connectedToUID.RemoveAt(i);
				i--;
			}
		}
	}

	private void ReturnedToPreviousPosition() {
		returned = true;
	}

	private void AddedToGameWorld() {
		// connectedToUID was emptied on removal, so ConnectTo rebuilds both the list and the
		// pools.
		if (returned && tempConnectedToUID.Count > 0) {
			foreach (int uid in tempConnectedToUID) {
				ConnectToUID(uid);
			}
		} else {
			// The tool switch is queued on the render thread and keeps the current tool so the
			// connector tool can go back to it.
			RenderThread.Do(() => {
				PipeConnectorTool.instance.SetStartObjectAndTool(o, Backbone.instance.control.currentTool);
				Backbone.instance.control.currentTool = PipeConnectorTool.instance;
			});
		}
		returned = false;
		tempConnectedToUID.Clear();
	}

	private bool CanConnectTo(ObjectData other) {
		// Needs a tank with air volume, room under tankLimit and no existing link to the same
		// tank.
		return other.tank != null && other.tank.GetAirVolume() > 0 && connectedToUID.Count < spec.tankLimit && !connectedToUID.Contains(other.uid);
	}

	private int GetCompressorRange() {
		return spec.range;
	}

	private int GetConnectedTo() {
		if (connectedToUID.Count == 0) {
			return 0;
		}
		return connectedToUID[0];
	}

	private void ConnectToUID(int uid) {
		ObjectData other = o.model.GetObjectByUID(uid);
		if (other != null) {
			ConnectTo(other);
		}
	}

	private void ConnectTo(ObjectData connectedTo) {
		if (connectedToUID.Count == 0) {
			o.model.systemManagerAir.AddCompressorToTankPool(o, connectedTo);
		} else {
			o.model.systemManagerAir.AddExtraTankToCompressorPool(o, connectedTo);
		}
		connectedToUID.Add(connectedTo.uid);
	}

	private void RemovedFromGameWorld() {
		o.model.systemManagerAir.RemoveLines(o);
		tempConnectedToUID.Clear();
		// UIDs are copied before clearing so each former tank can be rechecked after the
		// compressor has left its pool.
		tempConnectedToUID.AddRange(connectedToUID);
		connectedToUID.Clear();
		o.model.systemManagerAir.DisconnectCompressorFromPool(o);
		foreach (int uid in tempConnectedToUID) {
			o.model.systemManagerAir.CheckLimbStillPartOfPool(o.model.GetObjectByUID(uid));
		}
	}

	private void Remove() {
		o.model.systemManagerAir.RemoveSystemNodeAir(o);
	}

	internal void DisconnectTankFromCompressor(ObjectData tank) {
		if (tank == null) {
			return;
		}
		if (!connectedToUID.Contains(tank.uid)) {
			// Throws instead of ignoring an unknown tank.
			throw new System.Exception("Error: Trying to disconnect tank from compressor, but it is not connected");
		}
		connectedToUID.Remove(tank.uid);
		o.model.systemManagerAir.CheckLimbStillPartOfPool(o);
	}

	private List<StickerData> GetStickers() {
		SystemNodeAir node = o.model.systemManagerAir.GetNode(o);
		SystemPoolAir pool = node.systemPoolAir;
		List<StickerData> stickers = new List<StickerData>();
		stickers.Add(new StickerData("range", spec.range, SS.Get("rangeSticker", spec.range), 10));
		stickers.Add(new StickerData("tankLimit", spec.tankLimit, SS.Get("tankLimitSticker", spec.tankLimit), 11));
		if (connectedToUID.Count > 1) {
			ChemistrySpec.FilterSticker(stickers, "airVolume", pool.airVolume, 3);
		}
		if (pool != null) {
			// Cooling is stored as a negative airHeatChill and shown as positive, e.g. -12 shows
			// as 12.
			if (pool.airHeatChill < 0) {
				ChemistrySpec.FilterSticker(stickers, "airConditioning", -pool.airHeatChill, 12);
			}
		} else if (node.airHeatChill < 0) {
			ChemistrySpec.FilterSticker(stickers, "airConditioning", -node.airHeatChill, 12);
		}
		return stickers;
	}

	private void ObjectAttachedToMeOrChild(ObjectData child) {
		if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, false, true)) {
			o.model.systemManagerAir.UpdateSystemNodeAir(o);
		}
	}

	private void ObjectDetachedFromMeOrChild(ObjectData child) {
		if (child.Get<bool, bool, bool>(Events.AffectsSystemChemistry, false, true)) {
			o.model.systemManagerAir.UpdateSystemNodeAir(o);
		}
	}

	internal List<ObjectData> GetConnectedObjects() {
		// The list comes from ListPool rather than a new allocation.
		List<ObjectData> list = ListPool<ObjectData>.GetList();
		foreach (int uid in connectedToUID) {
			list.Add(o.model.GetObjectByUID(uid));
		}
		return list;
	}

	internal int GetConnectLimit() {
		return spec.tankLimit;
	}

	internal string GetConnectLabel() {
		return "addTank";
	}

	internal bool IsConnectedTo(ObjectData o) {
		return connectedToUID.Contains(o.uid);
	}

	private string GetLineType() {
		return "PipeLine";
	}
}
