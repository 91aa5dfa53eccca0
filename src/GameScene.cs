using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of a game's world, made when a game is entered and destroyed on leaving it. The pooled
/// visual objects hang under it (one MonoPool per spec), and it owns the render-side managers: the
/// VO collections, fades, scale animations, the debug overlays and the rising point markers. Newly
/// built floor, walls and objects get their visuals here, on the render thread, and are handed
/// back to the model.
/// </summary>
public class GameScene : MonoBehaviour
{
	const float AnimateInDuration = 0.3f;
	const float PointSpeed = 1f;
	const float PointDuration = 1.5f;
	const float PointStartHeight = 1f;
	const float PointWidth = 0.5f;

	public VOCollectionManager voCollectionManager;
	public FadeManager fadeManager;
	public TransformationManager transformationManager;
	public VisualDebugger visualDebugger;
	public Dictionary<PointType, PointMesh> pointMeshByType;

	Dictionary<ObjectSpec, MonoPool> poolBySpec = new Dictionary<ObjectSpec, MonoPool>();

	public static GameScene Create()
	{
		return new GameObject("GameScene").AddComponent<GameScene>();
	}

	/// <summary>
	/// One marker mesh per point type, drawn with the material "Point" + type (e.g. PointEcology)
	/// and popping with the sound "point_" + type (e.g. point_ecology).
	/// </summary>
	void Awake()
	{
		voCollectionManager = new VOCollectionManager();
		fadeManager = gameObject.AddComponent<FadeManager>();
		transformationManager = gameObject.AddComponent<TransformationManager>();
		visualDebugger = new VisualDebugger();
		pointMeshByType = new Dictionary<PointType, PointMesh>();
		foreach (PointType type in Enum.GetValues(typeof(PointType))) {
			GameObject go = new GameObject("PointMesh" + type);
			go.transform.SetParent(transform, false);
			PointMesh pointMesh = go.AddComponent<PointMesh>();
			pointMesh.Setup("Point" + type, PointSpeed, PointDuration, "point_" + type.ToString().ToLowerInvariant(), PointStartHeight, PointWidth);
			pointMeshByType[type] = pointMesh;
		}
	}

	/// <summary>
	/// The collections are root objects of their own, so they go with the scene here.
	/// </summary>
	void OnDestroy()
	{
		voCollectionManager.Clear();
	}

	public VisualObject GetInstance(ObjectSpec spec)
	{
		MonoPool pool;
		if (!poolBySpec.TryGetValue(spec, out pool)) {
			pool = new MonoPool(spec);
			poolBySpec[spec] = pool;
		}
		return pool.GetInstance();
	}

	/// <summary>
	/// Back to its spec's pool; an object that came from no pool is destroyed.
	/// </summary>
	public void RecycleMono(VisualObject vo)
	{
		MonoPool pool;
		if (vo.spec != null && poolBySpec.TryGetValue(vo.spec, out pool)) {
			pool.ReturnToPool(vo);
		} else {
			Destroy(vo.gameObject);
		}
	}

	public void UpdateValues()
	{
		Backbone.instance.meshControllerManager.UpdateVisualObjects();
	}

	public void SetPointFloatOff(bool off)
	{
		foreach (PointMesh pointMesh in pointMeshByType.Values) {
			pointMesh.SetVisible(!off);
		}
	}

	/// <summary>
	/// The carve tool's floor: new tiles, and a wall and skirt on each new edge tile, are made here
	/// and handed to the model, which creates their objects and removes the walls that are now
	/// inside. New walls grow up; the removed walls' visuals go with their objects. Then the tool
	/// may start its next carve.
	/// </summary>
	public void AnimateInTiles(List<Coord> newTiles, List<Coord> newWalls, List<Coord> addRemoveWalls, List<Coord> removeWalls, List<VisualObject> removeWallsVOs)
	{
		var store = Backbone.instance.store;
		List<VisualObject> newTilesVO = new List<VisualObject>();
		List<VisualObject> newWallsVO = new List<VisualObject>();
		List<VisualObject> newSkirtsVO = new List<VisualObject>();
		foreach (Coord c in newTiles) {
			newTilesVO.Add(VisualObject.CreateVOAt(store.allObjectSpecs["tile"], c));
		}
		foreach (Coord c in newWalls) {
			newWallsVO.Add(VisualObject.CreateVOAt(store.allObjectSpecs["wall"], c));
			newSkirtsVO.Add(VisualObject.CreateVOAt(store.allObjectSpecs["skirt"], c));
		}
		transformationManager.StretchIn(new List<VisualObject>(newWallsVO), AnimateInDuration, null);
		Model model = ModelThread.model;
		ModelThread.Do(() => {
			model.CreateNewTilesAndWallsAssignVisuals(newTiles, newWalls, removeWalls, newTilesVO, newWallsVO, newSkirtsVO);
		});
		CarveTool.instance.FinishedPlace();
	}

	/// <summary>
	/// The wall tool's walls: the model has made the wall and skirt objects; they get their visuals
	/// here, the walls grow up, and what the walls closed off shrinks away and goes back to its
	/// pools. Then the tool may start its next set.
	/// </summary>
	public void AnimateInWalls(HashSet<CoordVisualObject> addWalls, HashSet<Coord> addRemoveWalls, HashSet<VisualObject> vosToAnimateAway)
	{
		var store = Backbone.instance.store;
		HashSet<CoordVisualObject> newWalls = new HashSet<CoordVisualObject>();
		HashSet<CoordVisualObject> newSkirts = new HashSet<CoordVisualObject>();
		List<VisualObject> grow = new List<VisualObject>();
		foreach (CoordVisualObject cvo in addWalls) {
			VisualObject wall = VisualObject.CreateVOAt(store.allObjectSpecs["wall"], cvo.c);
			newWalls.Add(new CoordVisualObject(cvo.c, wall));
			newSkirts.Add(new CoordVisualObject(cvo.c, VisualObject.CreateVOAt(store.allObjectSpecs["skirt"], cvo.c)));
			grow.Add(wall);
		}
		transformationManager.StretchIn(grow, AnimateInDuration, null);
		Model model = ModelThread.model;
		ModelThread.Do(() => {
			model.AssignVisualObjectsToWalls(newWalls, newSkirts);
		});

		List<VisualObject> away = new List<VisualObject>();
		foreach (VisualObject vo in vosToAnimateAway) {
			if (vo != null) {
				away.Add(vo);
			}
		}
		transformationManager.ShrinkOut(new List<VisualObject>(away), AnimateInDuration, () => {
			foreach (VisualObject vo in away) {
				vo.RemoveFromVisualObjectManagerIfAppropriate();
				vo.Recycle();
			}
		});
		WallTool.instance.FinishedPlace();
	}

	/// <summary>
	/// An object placed without its visuals gets them the usual way, on the model thread, unless it
	/// has left the world (or got them) meanwhile.
	/// </summary>
	public void AnimateInPlaceable(Coord coord, ObjectData o, int angle, Model.PlaceInfo placeInfo)
	{
		ModelThread.Do(() => {
			if (o.isAlive && o.inGameWorld && !o.assignedToScene) {
				o.AssignToGameScene();
				o.PostAssignToGameScene();
				o.PostAssignToGameScene2();
			}
		});
	}
}
