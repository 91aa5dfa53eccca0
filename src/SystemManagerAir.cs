/*
 * Groups tank and compressor objects into shared air pools. SystemManagerAir keeps serialized node
 * and pool lists plus id lookups rebuilt in Init. It links a compressor to a tank's pool, merges
 * pools, and splits off whatever is still reachable from a compressor through its connectedToUID
 * list. Each SystemNodeAir totals the air conditioning hosted on its object and marks its pool in
 * poolNeedsUpdating. Init2 and Update drain that set by calling NodeUpdated on each marked pool.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class SystemManagerAir {
	public List<SystemNodeAir> nodes = new List<SystemNodeAir>();
	public List<SystemPoolAir> pools = new List<SystemPoolAir>();
	[JsonIgnore]
	public Dictionary<int, SystemPoolAir> poolFromId = new Dictionary<int, SystemPoolAir>();
	[JsonIgnore]
	public Dictionary<int, SystemNodeAir> nodeFromId = new Dictionary<int, SystemNodeAir>();
	[JsonIgnore]
	public HashSet<SystemPoolAir> poolNeedsUpdating = new HashSet<SystemPoolAir>();
	Model m;

	/// <summary>
	/// Both id maps are filled before any Init because pools and nodes look each other up by id.
	/// Nodes whose object is gone are removed after the loop, not while iterating nodes, and
	/// chemistry is read last.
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

		var nodesToRemove = new List<SystemNodeAir>();

		foreach (var node in nodes) {
			if (!node.Init(m)) {
				nodesToRemove.Add(node);
			}
		}

		foreach (var node in nodesToRemove) {
			RemoveSystemNodeAir(node);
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

	/// <summary>
	/// Drains pools marked since the last call; a pool marked several times is recomputed once.
	/// </summary>
	public void Update() {
		foreach (var pool in poolNeedsUpdating) {
			pool.NodeUpdated();
		}
		poolNeedsUpdating.Clear();
	}

	/// <summary>
	/// Returns null for an object with no node instead of throwing.
	/// </summary>
	internal SystemNodeAir GetNode(ObjectData o) {
		if (nodeFromId.TryGetValue(o.uid, out SystemNodeAir node)) {
			return node;
		}
		return null;
	}

	/// <summary>
	/// A tank gets its own pool at once; other objects stay poolless until connected. The node must
	/// be in nodeFromId before CreateNewPool looks it up.
	/// </summary>
	public void CreateSystemNodeAir(ObjectData o) {
		var node = new SystemNodeAir(o);
		nodes.Add(node);
		nodeFromId[node.uid] = node;
		node.Init(m);
		node.UpdateChemistryData();

		if (o.tank != null) {
			CreateNewPool(o);
		}
	}

	/// <summary>
	/// Pool Init runs before the node joins, and joining detaches the node from any earlier pool.
	/// </summary>
	private SystemPoolAir CreateNewPool(ObjectData o) {
		var node = nodeFromId[o.uid];
		var pool = new SystemPoolAir(m.GetNextUID());
		pool.Init(m);
		node.AssignNewSystemPoolAir(pool);
		pools.Add(pool);
		poolFromId[pool.uid] = pool;
		return pool;
	}

	public void RemoveSystemNodeAir(ObjectData o) {
		var node = nodeFromId[o.uid];
		RemoveSystemNodeAir(node);
	}

	public void RemoveSystemNodeAir(SystemNodeAir node) {
		node.Remove();
		nodes.Remove(node);
		nodeFromId.Remove(node.uid);
	}

	public void RemoveSystemPoolAir(SystemPoolAir pool) {
		pools.Remove(pool);
		poolFromId.Remove(pool.uid);
	}

	/// <summary>
	/// The compressor leaves any pool it was in and joins the tank's pool.
	/// </summary>
	public void AddCompressorToTankPool(ObjectData compressor, ObjectData tank) {
		var compressorNode = nodeFromId[compressor.uid];
		var tankPool = nodeFromId[tank.uid].systemPoolAir;
		compressorNode.AssignNewSystemPoolAir(tankPool);
	}

	public void AddExtraTankToCompressorPool(ObjectData compressor, ObjectData tank) {
		var compressorNode = nodeFromId[compressor.uid];
		var tankNode = nodeFromId[tank.uid];
		CombinePools(compressorNode.systemPoolAir, tankNode.systemPoolAir);
	}

	/// <summary>
	/// Iterates a copy because each reassignment calls RemoveNode on the second pool while its set
	/// would otherwise be walked.
	/// </summary>
	private void CombinePools(SystemPoolAir SystemPoolAir1, SystemPoolAir SystemPoolAir2) {
		foreach (var node in new List<SystemNodeAir>(SystemPoolAir2.nodeObjects)) {
			node.AssignNewSystemPoolAir(SystemPoolAir1);
		}
	}

	/// <summary>
	/// A lone compressor just leaves the pool. Otherwise the first node opens a new pool and the
	/// rest join it, and unreached nodes stay in originalPool.
	/// </summary>
	private void SplitOffNewPool(SystemPoolAir originalPool, HashSet<SystemNodeAir> connectedNodes) {
		if (connectedNodes.Count == 1) {
			bool isCompressor = false;
			foreach (var node in connectedNodes) {
				if (node.mainObject.compressor != null) {
					isCompressor = true;
				}
			}
			if (isCompressor) {
				foreach (var node in connectedNodes) {
					node.UnassignFromSystemPoolAir();
				}
				return;
			}
		}
		SystemPoolAir newPool = null;
		foreach (var node in connectedNodes) {
			if (newPool == null) {
				newPool = CreateNewPool(node.mainObject);
			} else {
				node.AssignNewSystemPoolAir(newPool);
			}
		}
	}

	/// <summary>
	/// Example: pool {C, T1, T2} with compressor C listing only T1 reaches {C, T1}, so those two
	/// move to a new pool and T2 keeps the old one.
	/// </summary>
	public void CheckLimbStillPartOfPool(ObjectData startCompressor) {
		var origNode = nodeFromId[startCompressor.uid];
		if (origNode == null) {
			Debug.LogException(new Exception("System Node is null"));
			return;
		}
		var origPool = origNode.systemPoolAir;
		if (origPool == null) {
			Debug.LogException(new Exception("System Pool is null"));
			return;
		}
		var connectedNodes = GenerateSpiderWeb(startCompressor);
		if (connectedNodes.Count != origPool.nodeObjects.Count) {
			SplitOffNewPool(origPool, connectedNodes);
		}
	}

	/// <summary>
	/// A compressor enqueues each uid it lists; any other node enqueues compressors in its current
	/// pool that list it. HashSet.Add stops revisits.
	/// </summary>
	private HashSet<SystemNodeAir> GenerateSpiderWeb(ObjectData startCompressor) {
		var connectedNodes = new HashSet<SystemNodeAir>();
		var queue = new Queue<SystemNodeAir>();
		queue.Enqueue(nodeFromId[startCompressor.uid]);
		while (queue.Count > 0) {
			var node = queue.Dequeue();
			if (connectedNodes.Add(node)) {
				if (node.mainObject.compressor != null) {
					foreach (var conn in node.mainObject.compressor.connectedToUID) {
						queue.Enqueue(nodeFromId[conn]);
					}
				} else {
					foreach (var checkAnotherNode in node.systemPoolAir.nodeObjects) {
						if (checkAnotherNode.mainObject.compressor != null) {
							if (checkAnotherNode.mainObject.compressor.connectedToUID.Contains(node.uid)) {
								queue.Enqueue(checkAnotherNode);
							}
						}
					}
				}
			}
		}
		return connectedNodes;
	}

	internal void UpdateSystemNodeAir(ObjectData o) {
		if (nodeFromId.TryGetValue(o.uid, out SystemNodeAir systemNodeAir)) {
			systemNodeAir.UpdateChemistryData();
		}
	}

	/// <summary>
	/// The ContainsKey guard makes objects without a node a no-op. The copy keeps the loop valid if
	/// disconnecting changes membership.
	/// </summary>
	public void SystemNodeAirDisconnectedFromEverything(ObjectData o) {
		if (o.tank != null && nodeFromId.ContainsKey(o.uid)) {
			foreach (var node in new HashSet<SystemNodeAir>(nodeFromId[o.uid].systemPoolAir.nodeObjects)) {
				if (node.mainObject.compressor != null) {
					if (node.mainObject.compressor.connectedToUID.Contains(o.uid)) {
						node.mainObject.compressor.DisconnectTankFromCompressor(o);
					}
				}
			}
		}
	}

	public void DisconnectCompressorFromPool(ObjectData o) {
		var systemNodeAir = nodeFromId[o.uid];
		systemNodeAir.UnassignFromSystemPoolAir();
	}

	public void RemoveLines(ObjectData o) {
		if (m.assignedToGameUI && nodeFromId.ContainsKey(o.uid)) {
			Backbone.instance.gameUI.RemovePoolPipesModelThread(nodeFromId[o.uid]);
		}
	}

	internal SystemPoolAir GetPoolByNodeObject(ObjectData objectData) {
		if (nodeFromId.TryGetValue(objectData.uid, out SystemNodeAir systemNodeAir)) {
			return systemNodeAir.systemPoolAir;
		}
		return null;
	}

	/// <summary>
	/// True when air conditioning is present and the pool's airHeatChill is at most -2 times its
	/// airVolume. Example: airVolume 50 with airHeatChill -100 gives true, and -99 gives false. A
	/// null object or one without a pool gives false.
	/// </summary>
	public static bool IsDoubleAC(ObjectData o) {
		if (o != null && o.model.IsAirConditioningPresent()) {
			SystemPoolAir c = o.model.systemManagerAir.GetPoolByNodeObject(o);
			if (c != null && c.airHeatChill <= -2 * c.airVolume) {
				return true;
			}
		}
		return false;
	}
}


/// <summary>
/// Only uid and systemPoolAirId are serialized; an id of 0 means no pool.
/// </summary>
public class SystemNodeAir {
	public int uid;
	public int systemPoolAirId;
	[JsonIgnore]
	public ObjectData mainObject;
	[JsonIgnore]
	SystemManagerAir manager;
	[JsonIgnore]
	public SystemPoolAir systemPoolAir;
	[JsonIgnore]
	public int airVolume;
	[JsonIgnore]
	public int airHeatChill;

	public SystemNodeAir() { }

	public SystemNodeAir(ObjectData o) {
		uid = o.uid;
	}

	/// <summary>
	/// Returns false only when the object is gone; an unknown pool id is logged and leaves
	/// systemPoolAir null.
	/// </summary>
	public bool Init(Model m) {
		mainObject = m.GetObjectByUID(uid);
		if (systemPoolAirId != default) {
			try {
				systemPoolAir = m.systemManagerAir.poolFromId[systemPoolAirId];
			} catch (Exception) {
				Debug.LogException(new Exception("Could not find a SystemPoolAir with id: " + systemPoolAirId));
			}
		}

		manager = m.systemManagerAir;
		return mainObject != null;
	}

	/// <summary>
	/// Each hosted air-conditioning value lowers airHeatChill, so values of 2 and 1 on two children
	/// give -3. Only direct children count, and the pool is marked rather than recomputed.
	/// </summary>
	public void UpdateChemistryData() {
		airVolume = mainObject.Get<int>(Events.GetAirVolume);
		airHeatChill = default;
		foreach (var child in mainObject.hosting.GetObjectsHostedOnMe()) {
			if (child.chemistry != null) {
				airHeatChill -= child.chemistry.GetAirConditioning();
			}
		}
		if (systemPoolAir != null) {
			manager.poolNeedsUpdating.Add(systemPoolAir);
		}
	}

	/// <summary>
	/// The old pool is left only when it differs from the new one. The serialized id is kept in
	/// step for reloading.
	/// </summary>
	public void AssignNewSystemPoolAir(SystemPoolAir pool) {
		if (systemPoolAir == pool) {
			Debug.LogWarning("Node assigned the pool it already has assigned. No damage but suggests incorrect logic somewhere.");
		} else if (systemPoolAir != null) {
			systemPoolAir.RemoveNode(this);
		}

		systemPoolAir = pool;
		systemPoolAirId = pool.uid;
		systemPoolAir.AddNode(this);
	}

	/// <summary>
	/// Writes the id back to 0 so a reload treats the node as poolless.
	/// </summary>
	public void UnassignFromSystemPoolAir() {
		if (systemPoolAir != null) {
			systemPoolAir.RemoveNode(this);
			systemPoolAir = null;
			systemPoolAirId = default;
		}
	}

	/// <summary>
	/// Leaves systemPoolAir set; the caller drops the node.
	/// </summary>
	internal void Remove() {
		if (systemPoolAir != null) {
			systemPoolAir.RemoveNode(this);
		}
	}
}
