/*
 * Groups tank and pump objects into shared water pools and keeps each pool's combined chemistry
 * and water quality current. SystemManager holds serialized node and pool lists plus id lookups
 * rebuilt by Init, and it links, merges and splits pools as pumps connect to or disconnect from
 * tanks. Each SystemNode sums the chemistry of objects hosted on its object and marks its pool in
 * poolNeedsUpdating. Init2 and Update then have each marked pool re-total its nodes, rescore water
 * quality and raise PreSystemUpdated, then SystemUpdated, on every member.
 * SystemNode.AssignNewSystemPool and UnassignFromSystemPool update a node and its pool's sets
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class SystemManager {
	public List<SystemNode> nodes = new List<SystemNode>();
	public List<SystemPool> pools = new List<SystemPool>();
	[JsonIgnore]
	public Dictionary<int, SystemPool> poolFromId = new Dictionary<int, SystemPool>();
	[JsonIgnore]
	public Dictionary<int, SystemNode> nodeFromId = new Dictionary<int, SystemNode>();
	[JsonIgnore]
	public HashSet<SystemPool> poolNeedsUpdating = new HashSet<SystemPool>();
	Model m;

	/// <summary>
	/// Both id maps are filled before any Init, because pool Init looks up its nodes by id and node
	/// Init looks up its pool by id. Nodes whose object can no longer be found are removed after
	/// the loop, not during it, since removal edits the nodes list being iterated. Chemistry is
	/// read last, once every surviving node has its pool.
	/// </summary>
	public void Init(Model m) {
		this.m = m;

		foreach (var pool in pools) {
			poolFromId[pool.uid] = pool;
		}

		foreach (var node in nodes) {
			nodeFromId[node.uid] = node;
		}

		foreach (var pool in pools) {
			pool.Init(m);
		}

		var nodesToRemove = new List<SystemNode>();

		foreach (var node in nodes) {
			if (!node.Init(m)) {
				nodesToRemove.Add(node);
			}
		}

		foreach (var node in nodesToRemove) {
			RemoveSystemNode(node);
		}

		foreach (var node in nodes) {
			node.UpdateChemistryData();
		}
	}

	internal void Init2(Model model) {
		// Update pool after all init are complete
		foreach (var pool in poolNeedsUpdating) {
			pool.NodeUpdated();
		}
		poolNeedsUpdating.Clear();
	}

	public void Update() {
		foreach (var pool in poolNeedsUpdating) {
			pool.NodeUpdated();
		}
		poolNeedsUpdating.Clear();
	}

	/// <summary>
	/// Throws KeyNotFoundException for an object with no node, unlike UpdateSystemNode and
	/// GetPoolByNodeObject, which check first.
	/// </summary>
	internal SystemNode GetNode(ObjectData o) {
		return nodeFromId[o.uid];
	}

	/// <summary>
	/// A tank gets a fresh pool of its own with no water type; other objects stay poolless until
	/// linked. The node must be in nodeFromId before CreateNewPool looks it up. The first chemistry
	/// read happens before any pool exists, so it marks nothing; joining the pool recomputes it
	/// directly.
	/// </summary>
	public void CreateSystemNode(ObjectData o) {
		var node = new SystemNode(o);
		nodes.Add(node);
		nodeFromId[node.uid] = node;
		node.Init(m);
		node.UpdateChemistryData();

		if (o.tank != null) {
			CreateNewPool(o, null);
		}
	}

	/// <summary>
	/// Init runs before the node joins, because RemoveNode relies on the model reference Init
	/// stores and AddNode recomputes at once. Joining also detaches the node from any earlier pool.
	/// </summary>
	private SystemPool CreateNewPool(ObjectData o, string waterType) {
		var node = nodeFromId[o.uid];
		var pool = new SystemPool(m.GetNextUID());
		pool.waterType = waterType;
		pool.Init(m);
		node.AssignNewSystemPool(pool);
		pools.Add(pool);
		poolFromId[pool.uid] = pool;
		return pool;
	}

	public void RemoveSystemNode(ObjectData o) {
		var node = nodeFromId[o.uid];
		RemoveSystemNode(node);
	}

	/// <summary>
	/// Remove only detaches the node from its pool, which unregisters itself if this was its last
	/// node; the manager then drops the node from its list and map.
	/// </summary>
	public void RemoveSystemNode(SystemNode node) {
		node.Remove();
		nodes.Remove(node);
		nodeFromId.Remove(node.uid);
	}

	/// <summary>
	/// Called by SystemPool.RemoveNode when a pool empties.
	/// </summary>
	public void RemoveSystemPool(SystemPool pool) {
		pools.Remove(pool);
		poolFromId.Remove(pool.uid);
	}

	/// <summary>
	/// The pump leaves any pool it was in and joins the tank's pool. A non-empty pump water type
	/// that differs from the pool's replaces it, and SetWaterType refreshes tank visuals;
	/// string.Empty leaves the pool's type alone.
	/// </summary>
	public void AddPumpToTankPool(ObjectData pump, ObjectData tank) {
		var pumpNode = nodeFromId[pump.uid];
		var tankPool = nodeFromId[tank.uid].systemPool;
		pumpNode.AssignNewSystemPool(tankPool);
		string pumpWaterType = pump.pump.GetPumpWaterType();
		if (pumpWaterType != string.Empty && pumpWaterType != tankPool.waterType) {
			tankPool.SetWaterType(pumpWaterType);
		}
	}

	/// <summary>
	/// Merges the tank's whole pool into the pump's pool, which survives.
	/// </summary>
	public void AddExtraTankToPumpPool(ObjectData pump, ObjectData tank) {
		var pumpNode = nodeFromId[pump.uid];
		var tankNode = nodeFromId[tank.uid];
		CombinePools(pumpNode.systemPool, tankNode.systemPool);
	}

	/// <summary>
	/// Iterates a copy because each AssignNewSystemPool removes the node from
	/// systemPool2.nodeObjects; when the last node leaves, systemPool2 unregisters itself. If
	/// anything now in the merged pool cannot go in systemPool2's type, systemPool1 keeps its own
	/// type, set again so tank visuals refresh. Otherwise systemPool2's type wins.
	/// </summary>
	private void CombinePools(SystemPool systemPool1, SystemPool systemPool2) {
		foreach (var node in new List<SystemNode>(systemPool2.nodeObjects)) {
			node.AssignNewSystemPool(systemPool1);
		}
		if (systemPool1.waterType != systemPool2.waterType) {
			if (systemPool1.ContainsAnyIncompatibleWithWaterType(systemPool2.waterType)) {
				systemPool1.SetWaterType(systemPool1.waterType);
			} else {
				systemPool1.SetWaterType(systemPool2.waterType);
			}
		}
	}

	/// <summary>
	/// A lone pump just leaves the pool instead of getting one to itself. Otherwise CreateNewPool
	/// moves the first node out of originalPool into a new pool carrying the original water type,
	/// and the rest follow. Nodes that were not reached stay in originalPool.
	/// </summary>
	private void SplitOffNewPool(SystemPool originalPool, HashSet<SystemNode> connectedNodes) {
		if (connectedNodes.Count == 1) {
			bool isPump = false;
			foreach (var node in connectedNodes) {
				if (node.mainObject.pump != null) {
					isPump = true;
				}
			}
			if (isPump) {
				foreach (var node in connectedNodes) {
					node.UnassignFromSystemPool();
				}
				return;
			}
		}
		SystemPool newPool = null;
		foreach (var node in connectedNodes) {
			if (newPool == null) {
				newPool = CreateNewPool(node.mainObject, originalPool.waterType);
			} else {
				node.AssignNewSystemPool(newPool);
			}
		}
	}

	/// <summary>
	/// Walks from the pump to find what is still linked to it; if the reached set differs in size
	/// from the pool, it splits off. Example: pool {P, A, B} where pump P now lists only tank A
	/// reaches {P, A}, and 2 ≠ 3, so P and A move to a new pool and B keeps the old one.
	/// </summary>
	public void CheckLimbStillPartOfPool(ObjectData startPump) {
		var origNode = nodeFromId[startPump.uid];
		if (origNode == null) {
			Debug.LogException(new Exception("System Node is null"));
			return;
		}
		var origPool = origNode.systemPool;
		if (origPool == null) {
			Debug.LogException(new Exception("System Pool is null"));
			return;
		}
		var connectedNodes = GenerateSpiderWeb(startPump);
		if (connectedNodes.Count != origPool.nodeObjects.Count) {
			SplitOffNewPool(origPool, connectedNodes);
		}
	}

	/// <summary>
	/// Edges run only between pumps and the uids in their connectedToUID. A pump enqueues each uid
	/// it lists; any other node searches its current pool for pumps that list it. HashSet.Add
	/// returning false skips nodes already visited, so cycles end.
	/// </summary>
	private HashSet<SystemNode> GenerateSpiderWeb(ObjectData startPump) {
		var connectedNodes = new HashSet<SystemNode>();
		var queue = new Queue<SystemNode>();
		queue.Enqueue(nodeFromId[startPump.uid]);
		while (queue.Count > 0) {
			var node = queue.Dequeue();
			if (connectedNodes.Add(node)) {
				if (node.mainObject.pump != null) {
					foreach (var conn in node.mainObject.pump.connectedToUID) {
						queue.Enqueue(nodeFromId[conn]);
					}
				} else {
					foreach (var checkAnotherNode in node.systemPool.nodeObjects) {
						if (checkAnotherNode.mainObject.pump != null) {
							if (checkAnotherNode.mainObject.pump.connectedToUID.Contains(node.uid)) {
								queue.Enqueue(checkAnotherNode);
							}
						}
					}
				}
			}
		}
		return connectedNodes;
	}

	/// <summary>
	/// Does nothing for objects without a node.
	/// </summary>
	internal void UpdateSystemNode(ObjectData o) {
		if (nodeFromId.TryGetValue(o.uid, out SystemNode systemNode)) {
			systemNode.UpdateChemistryData();
		}
	}

	/// <summary>
	/// For a tank, each pump in its pool that lists it is asked to disconnect it. The loop runs
	/// over a copy of the set, so it stays valid if those calls change membership.
	/// </summary>
	public void SystemNodeDisconnectedFromEverything(ObjectData o) {
		if (o.tank != null) {
			foreach (var node in new HashSet<SystemNode>(nodeFromId[o.uid].systemPool.nodeObjects)) {
				if (node.mainObject.pump != null) {
					if (node.mainObject.pump.connectedToUID.Contains(o.uid)) {
						node.mainObject.pump.DisconnectTankFromPump(o);
					}
				}
			}
		}
	}

	public void DisconnectPumpFromPool (ObjectData o) {
		var systemNode = nodeFromId[o.uid];
		systemNode.UnassignFromSystemPool();
	}

	/// <summary>
	/// Only acts when the model is attached to the game UI.
	/// </summary>
	public void RemoveLines(ObjectData o) {
		if (m.assignedToGameUI) {
			Backbone.instance.gameUI.RemovePoolPipesModelThread(nodeFromId[o.uid]);
		}
	}

	/// <summary>
	/// These host accessors expect the host to have a node in a pool; otherwise the lookup or the
	/// systemPool access throws.
	/// </summary>
	internal int GetWaterQualityOfTank(ObjectData host) {
		return Mathf.RoundToInt(nodeFromId[host.uid].systemPool.currentWaterQuality);
	}

	internal float GetPhDifferencePercentage(ObjectData host, List<string> canLiveIn) {
		return nodeFromId[host.uid].systemPool.GetPhDifferencePercentage(canLiveIn);
	}

	internal string GetWaterType(ObjectData host) {
		return nodeFromId[host.uid].systemPool.waterType;
	}

	internal void SetWaterType(ObjectData host, string setTankWaterType) {
		nodeFromId[host.uid].systemPool.SetWaterType(setTankWaterType);
	}

	/// <summary>
	/// Returns null both when the object has no node and when its node has no pool.
	/// </summary>
	internal SystemPool GetPoolByNodeObject(ObjectData objectData) {
		if (nodeFromId.TryGetValue(objectData.uid, out SystemNode systemNode)) {
			return systemNode.systemPool;
		}
		return null;
	}
}

/// <summary>
/// One object's pool membership and summed chemistry. Only uid and systemPoolId are serialized. A
/// systemPoolId of 0 (default) means no pool, so Init skips the lookup and UnassignFromSystemPool
/// writes 0 back.
/// </summary>
public class SystemNode {
	public int uid;
	public int systemPoolId;
	[JsonIgnore]
	public ObjectData mainObject;
	[JsonIgnore]
	SystemManager manager;
	[JsonIgnore]
	public SystemPool systemPool;
	[JsonIgnore]
	public int volume;
	[JsonIgnore]
	public int mechanical;
	[JsonIgnore]
	public int skimming;
	[JsonIgnore]
	public int nitrateReacting;
	[JsonIgnore]
	public int uvSterilising;
	[JsonIgnore]
	public int bioload;
	[JsonIgnore]
	public int biosize;
	[JsonIgnore]
	public int heatChill;
	[JsonIgnore]
	public int light;
	[JsonIgnore]
	public int ph;

	public SystemNode() { }

	public SystemNode(ObjectData pt) {
		uid = pt.uid;
	}

	/// <summary>
	/// Returns false only when the object is gone, which makes SystemManager.Init remove the node.
	/// An unknown pool id is only logged and leaves systemPool null.
	/// </summary>
	public bool Init(Model m) {
		mainObject = m.GetObjectByUID(uid);

		if (systemPoolId != default) {
			try {
				systemPool = m.systemManager.poolFromId[systemPoolId];
			} catch (Exception) {
				Debug.LogException(new Exception("Could not find a systemPool with id: " + systemPoolId));
			}
		}
		manager = m.systemManager;
		return mainObject != null;
	}

	/// <summary>
	/// Resets the totals, then re-sums them over objects hosted on this object and one level below,
	/// so repeated calls don't accumulate. It only marks the pool; the pool picks up the new totals
	/// at the next Init2 or Update.
	/// </summary>
	public void UpdateChemistryData() {
		volume = mainObject.Get<int>(Events.GetVolume);
		mechanical = default;
		skimming = default;
		nitrateReacting = default;
		uvSterilising = default;
		heatChill = default;
		bioload = default;
		biosize = default;
		light = default;
		ph = default;
		foreach (var child in mainObject.hosting.GetObjectsHostedOnMe()) {
			AddUpChemistryValues(child);

			if (child.hosting != null && child.hosting.HasChildren()) {
				foreach (var child2 in child.hosting.GetObjectsHostedOnMe()) {
					AddUpChemistryValues(child2);
				}
			}
		}
		if (systemPool != null) {
			manager.poolNeedsUpdating.Add(systemPool);
		}
	}

	/// <summary>
	/// Heating adds to heatChill and chilling subtracts, so heating 5 with chilling 3 gives 2. Acid
	/// pushes ph negative.
	/// </summary>
	private void AddUpChemistryValues(ObjectData child) {
		if (child.animal != null) {
			bioload += child.animal.GetBioload();
			biosize += child.animal.sizeForCapacity;
		}
		if (child.chemistry != null) {
			mechanical += child.chemistry.GetMechanical();
			skimming += child.chemistry.GetSkimming();
			nitrateReacting += child.chemistry.GetNitrateReacting();
			uvSterilising += child.chemistry.GetUVSterilising();
			heatChill += child.chemistry.GetHeating();
			heatChill -= child.chemistry.GetChilling();
			light += child.chemistry.GetLight();
			ph -= child.chemistry.GetAcid();
		}
	}

	/// <summary>
	/// Leaving the old pool can delete it if this was its last node. The serialized id is kept in
	/// step so a reload restores the link.
	/// </summary>
	public void AssignNewSystemPool(SystemPool pool) {
		if (systemPool == pool) {
			Debug.LogWarning("Node assigned the pool it already has assigned. No damage but suggests incorrect logic somewhere.");
			return;
		}
		if (systemPool != null) {
			systemPool.RemoveNode(this);
		}
		systemPool = pool;
		systemPoolId = pool.uid;
		systemPool.AddNode(this);
	}

	public void UnassignFromSystemPool() {
		if (systemPool != null) {
			systemPool.RemoveNode(this);
			systemPool = null;
			systemPoolId = default;
		}
	}

	/// <summary>
	/// Detaches from the pool but leaves systemPool set; the caller then drops the node.
	/// </summary>
	internal void Remove() {
		if (systemPool != null) {
			systemPool.RemoveNode(this);
		}
	}
}

/// <summary>
/// Only uid, currentWaterQuality, the uid set nodes and waterType are serialized. Init rebuilds
/// nodeObjects from nodes and needs the manager's nodeFromId filled first.
/// </summary>
public class SystemPool {
	public int uid;
	public float currentWaterQuality;
	public HashSet<int> nodes = new HashSet<int>();
	[JsonIgnore]
	public HashSet<SystemNode> nodeObjects = new HashSet<SystemNode>();
	[JsonIgnore]
	public float filterPower;
	[JsonIgnore]
	public int volume;
	[JsonIgnore]
	public int mechanical;
	[JsonIgnore]
	public int skimming;
	[JsonIgnore]
	public int nitrateReacting;
	[JsonIgnore]
	public int uvSterilising;
	[JsonIgnore]
	public int heatChill;
	[JsonIgnore]
	public int bioload;
	[JsonIgnore]
	public int phPower;
	public string waterType;
	Model model;

	public SystemPool() { }

	public SystemPool(int uid) {
		this.uid = uid;
		currentWaterQuality = 100;
	}

	public void Init(Model m) {
		model = m;
		foreach (var node in nodes) {
			SystemNode n = m.systemManager.nodeFromId[node];
			nodeObjects.Add(n);
		}
	}

	public void AddNode(SystemNode node) {
		nodes.Add(node.uid);
		nodeObjects.Add(node);
		NodeUpdated();
	}

	/// <summary>
	/// When the last node leaves, the pool unregisters itself and skips the recompute.
	/// </summary>
	public void RemoveNode(SystemNode node) {
		nodes.Remove(node.uid);
		nodeObjects.Remove(node);
		if (nodes.Count == 0) {
			model.systemManager.RemoveSystemPool(this);
			return;
		}
		NodeUpdated();
	}

	/// <summary>
	/// Raises PreSystemUpdated on every member before any SystemUpdated, so handlers of the second
	/// event run after all first-phase handlers.
	/// </summary>
	internal void NodeUpdated() {
		volume = 0;
		mechanical = 0;
		skimming = 0;
		nitrateReacting = 0;
		uvSterilising = 0;
		heatChill = 0;
		bioload = 0;
		phPower = 0;
		foreach (var node in nodeObjects) {
			volume += node.volume;
			mechanical += node.mechanical;
			skimming += node.skimming;
			nitrateReacting += node.nitrateReacting;
			uvSterilising += node.uvSterilising;
			heatChill += node.heatChill;
			bioload += node.bioload;
			phPower += node.ph;
		}
		currentWaterQuality = CalculateWQFour(bioload, mechanical, skimming, nitrateReacting, uvSterilising);
		foreach (var node in nodeObjects) {
			node.mainObject.Do(Events.PreSystemUpdated);
		}

		foreach (var node in nodeObjects) {
			node.mainObject.Do(Events.SystemUpdated);
		}
	}

	/// <summary>
	/// The part of mechAdd that the bio side can match counts in full, each side's excess is
	/// curved, and the total is divided by the square root of volume. Example: mechanical 0,
	/// nitrate plus skimming plus bioAdd 20, mechAdd 10 and volume 100 give same 10 and wq 0 + 7.5.
	/// That makes sqrt(13.75) / 10 * 65 ≈ 24.
	/// </summary>
	internal int GetWaterQualityWithValues(float mechAdd, float bioAdd) {
		float same = Mathf.Min(nitrateReacting + skimming + bioAdd, mechAdd);
		float wq = CurveConversion(mechanical + mechAdd - same, 30) + CurveConversion(nitrateReacting + skimming + bioAdd - same, 30);
		return (int)Math.Round(Math.Sqrt(same + (wq / 2f)) / Math.Sqrt(volume) * 65f);
	}

	/// <summary>
	/// Distance outside the acceptable range as a fraction of volume, e.g. 51 with volume 100 gives
	/// 0.51.
	/// </summary>
	internal float GetPhDifferencePercentage(List<string> canLiveIn) {
		return GetPhDifference(canLiveIn) / (float)volume;
	}

	/// <summary>
	/// Neutral allows phPower strictly between -volume and volume, Acidic anything at or below
	/// -volume, and Alkaline anything at or above volume. Halved int extremes keep phPower minus a
	/// bound inside int range. Example: volume 100 with Neutral only gives -99..99, so phPower -150
	/// returns min(249, 51) = 51. An empty list leaves the range inverted, so nothing fits.
	/// </summary>
	internal int GetPhDifference(List<string> canLiveIn) {
		int minimum = int.MaxValue / 2;
		int maximum = int.MinValue / 2;
		if (canLiveIn.Contains(AnimalStats.Ph.Neutral)) {
			minimum = -volume + 1;
			maximum = volume - 1;
		}
		if (canLiveIn.Contains(AnimalStats.Ph.Acidic)) {
			minimum = int.MinValue / 2;
			maximum = Mathf.Max(maximum, -volume);
		}
		if (canLiveIn.Contains(AnimalStats.Ph.Alkaline)) {
			maximum = int.MaxValue / 2;
			minimum = Mathf.Min(minimum, volume);
		}
		if (phPower <= maximum && phPower >= minimum) {
			return 0;
		}
		return Mathf.Min(Mathf.Abs(phPower - maximum), Mathf.Abs(phPower - minimum));
	}

	internal void SetWaterType(string setTankWaterType) {
		waterType = setTankWaterType;
		UpdateTankGraphics();
	}

	/// <summary>
	/// The closure reads nodeObjects when RenderThread.Do runs it, and only tank objects get the
	/// two visual events.
	/// </summary>
	private void UpdateTankGraphics() {
		RenderThread.Do(() => {
			foreach (var n in nodeObjects) {
				if (n.mainObject.tank != null) {
					VisualObject visualObject = n.mainObject.GetVisualObject();
					n.mainObject.Do(Events.EditVisualObject, visualObject);
					n.mainObject.Do(Events.PostEditVisualObject, visualObject);
				}
			}
		});
	}

	/// <summary>
	/// The smallest input counts in full, plus a third of the curved excesses. Example: 10, 40, 10
	/// gives 10 + CurveConversion(30, 30) / 3 = 15.
	/// </summary>
	public static float CalculateFilterPowerThree(int mechanical, int biological, float volumeSkimming) {
		float para3 = Mathf.Min(mechanical, biological, volumeSkimming);
		float wqUp3 = CurveConversion(mechanical - para3, 30) + CurveConversion(biological - para3, 30) + CurveConversion(volumeSkimming - para3, 30);
		return para3 + (wqUp3 / 3f);
	}

	/// <summary>
	/// No bioload scores 100, and no filtration with bioload scores 0. Each ratio to bioload is
	/// curved toward 2 and adds a quarter. Example: bioload 10 with 20 of each gives bestWQ 1, so
	/// 100. With 20 mechanical alone, bestWQ is 0.25, giving 0.1525 before the fourth root (about
	/// 0.625), so 62.
	/// </summary>
	public static int CalculateWQFour(int bioload, int mechanical, int skimming, int nitrateReacting, int uvSterilising) {
		if (bioload == 0) {
			return 100;
		}
		if (mechanical + skimming + nitrateReacting + uvSterilising == 0) {
			return 0;
		}
		float[] arrayPara = new float[] { mechanical, skimming, nitrateReacting, uvSterilising };
		float bestWQ = 0;
		for (int i = 0; i < arrayPara.Length; i++) {
			bestWQ += CurveConversion((arrayPara[i] / bioload), 2) / 4;
		}
		return Mathf.Clamp(Mathf.RoundToInt(100f * Mathf.Pow(Mathf.Max(bestWQ * 1.13f - 0.13f, 0), 0.25f)), 0, 100);/*Make sure can never exceed 100*/
	}

	/// <summary>
	/// Example: 10 and 40 give 10 + 15 / 2 = 17.5.
	/// </summary>
	public static float CalculateFilterPowerTwo(float para1, float para2) {
		float para3 = Mathf.Min(para2, para1);
		float wqUp3 = CurveConversion(para1 - para3, 30) + CurveConversion(para2 - para3, 30);
		return para3 + (wqUp3 / 2f);
	}

	/// <summary>
	/// Rises toward curveFactor as value grows and gives half of it when value equals it, e.g. (30,
	/// 30) gives 15; zero gives zero.
	/// </summary>
	private static float CurveConversion(float value, float curveFactor) {
		return value * curveFactor / (value + curveFactor);
	}

	/// <summary>
	/// Checks only objects hosted directly on each node, not the second level UpdateChemistryData
	/// reads.
	/// </summary>
	internal bool ContainsAnyIncompatibleWithWaterType(string waterType) {
		foreach (var sysNode in nodeObjects) {
			if (sysNode.mainObject.hosting.GetObjectsHostedOnMe().Any(child => child.salinity != null && !child.salinity.CanGoIn(waterType, false))) {
				return true;
			}
		}
		return false;
	}

	internal bool ContainsAnyWhichExclusivelyNeedWaterType(string waterType) {
		foreach (var sysNode in nodeObjects) {
			if (sysNode.mainObject.hosting.GetObjectsHostedOnMe().Any(child => child.salinity != null && child.salinity.CanGoIn(waterType, true))) {
				return true;
			}
		}
		return false;
	}
}
