/*
 * Mouse tool singleton for carrying an object in hand: each hover or drag redraws a ghost preview,
 * and a left click asks the model to place the object. Carried objects fall into three cases,
 * checked in the same order everywhere: mobiles that must be hosted but not on the floor,
 * free-positioned objects, and all others placed on the coord grid. Validity checks run inside
 * ModelThread.Do callbacks, and drawing is handed back through RenderThread.Do, which rechecks
 * that this tool is still current before touching visuals. Hidden tiles, hidden build-over hosts
 * and highlights are tracked in sets so they can be reshown when the preview moves or the tool is
 * deselected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using static Model;
using static RenderThread;

public class CarryTool : MouseTool {

	/// <summary>
	/// Created lazily on first access; the constructor is private.
	/// </summary>
	private static CarryTool _instance;
	public static CarryTool instance
	{
		get
		{
			if (_instance == null)
				_instance = new CarryTool();
			return _instance;
		}
	}

	/// <summary>
	/// Preview used only for hosted mobiles; grid and free previews come from voManager.
	/// </summary>
	private VisualObject ghost;

	public ObjectData currentObject;
	/// <summary>
	/// Rotation in degrees, changed in steps of 90 modulo the spec's wrap angle; reset to 0 for
	/// non-rotatable specs.
	/// </summary>
	private int angle = 0;
	
	/// <summary>
	/// Visuals of connectable objects highlighted within a pump range; replaced as a whole when the
	/// set changes.
	/// </summary>
	private HashSet<VisualObject> currentlyHighlighting = new HashSet<VisualObject>();
	/// <summary>
	/// Floor tiles hidden under a tile-hiding footprint. Each grid redraw copies these into
	/// tilesToShow, drawing removes the ones still covered, and the leftovers are reshown.
	/// </summary>
	private HashSet<VisualObject> hiddenTileVOs = new HashSet<VisualObject>();
	private HashSet<VisualObject> tilesToShow = new HashSet<VisualObject>();
	/// <summary>
	/// Same scheme as hiddenTileVOs, for host visuals hidden by a build-over placement.
	/// </summary>
	private HashSet<VisualObject> hiddenBuildOverVOs = new HashSet<VisualObject>();
	private HashSet<VisualObject> buildOverVOsToShow = new HashSet<VisualObject>();

	int currentPlaces = 0;

	/// <summary>
	/// Host currently highlighted under a hosted mobile, so it is highlighted once and
	/// unhighlighted when the hover changes.
	/// </summary>
	private VisualObject currentlyHovering;

	/// <summary>
	/// Tool restored when carrying ends; reset to NoTool after use so it is restored only once.
	/// </summary>
	public MouseTool returnTool;

	/// <summary>
	/// Holds the ghost, arrow and square visuals placed during a redraw; cleared by ResetGhost and
	/// closed with Finish after each redraw.
	/// </summary>
	private VOManager voManager = new VOManager(false);

	private CarryTool() {
	}

	/// <summary>
	/// returnTool and angle are set before the deferred tool switch runs.
	/// </summary>
	internal void SetCurrentObjectModelThread(ObjectData o, MouseTool returnTool, int angle) {
		this.returnTool = returnTool;
		this.angle = angle;
		SetCurrentObjectModelInternal(o);
	}

	/// <summary>
	/// Keeps the earlier returnTool and angle.
	/// </summary>
	internal void SetCurrentObjectModelThread(ObjectData o) {
		SetCurrentObjectModelInternal(o);
	}

	/// <summary>
	/// Deferred to the render thread. A null object ends carrying and restores returnTool;
	/// otherwise this tool becomes current. Neither switch happens while PipeConnectorTool is the
	/// current tool.
	/// </summary>
	void SetCurrentObjectModelInternal(ObjectData o) {
		RenderThread.Do(() => {
			currentObject = o;
			if (Backbone.instance.control.currentTool != PipeConnectorTool.instance) {
				if (o == null) {
					Backbone.instance.control.currentTool = returnTool;
					returnTool = NoTool.instance;
				}
				else {
					Backbone.instance.control.currentTool = this;
				}
			}
		});
	}

	/// <summary>
	/// With nothing carried, control goes back to returnTool. Otherwise the preview is chosen by
	/// case; rotation keys are read only for free and grid objects, so hosted mobiles keep their
	/// angle.
	/// </summary>
	public override void WhileHovering(Vector2 mousePos) {
		if (currentObject == null) {
			Backbone.instance.control.currentTool = returnTool;
			returnTool = NoTool.instance;
			return;
		}
		if (currentObject.immobile == null && currentObject.hosting != null && !currentObject.GetSpec().hosting.CanBeHostedOnFloor()) {
			UpdateGhostForHostedMobile(mousePos);
			return;
		}
		if (currentObject.free != null) {
			DoRotation();
			UpdateGhostForFree(mousePos, angle);
			return;
		}
		DoRotation();
		UpdateGhostForEverythingElse(GetCoordForMousePos(mousePos), angle);
	}

	/// <summary>
	/// Mirrors WhileHovering with the drag position, but does nothing when no object is carried.
	/// </summary>
	public override void WhileDragging(PointerEventData eventData) {
		base.WhileDragging(eventData);
		if (eventData == null)
			return;
		if (currentObject != null) {
			if (currentObject.immobile == null && currentObject.hosting != null && !currentObject.GetSpec().hosting.CanBeHostedOnFloor()) {
				UpdateGhostForHostedMobile(eventData.position);
				return;
			}
			if (currentObject.free != null) {
				DoRotation();
				UpdateGhostForFree(eventData.position, angle);
				return;
			}
			DoRotation();
			UpdateGhostForEverythingElse(GetCoordForMousePos(eventData.position), angle);
		}
	}

	/// <summary>
	/// Key passed with the preview requests queued on both threads.
	/// </summary>
	private static string CarryToolId = "CarryTool";

	/// <summary>
	/// Ignored while the tool is locked. Left click places using the same three-way split as
	/// hovering; right click cancels back to returnTool.
	/// </summary>
	public override void OnClick(PointerEventData eventData) {
		if (Backbone.instance.control.IsToolLocked())
			return;

		if (eventData.button == PointerEventData.InputButton.Left) {
			if (currentObject == null) {
				Backbone.instance.control.currentTool = returnTool;
				returnTool = NoTool.instance;
				return;
			}
			if (currentObject.immobile == null && currentObject.hosting != null && !currentObject.GetSpec().hosting.CanBeHostedOnFloor()) {
				PlaceHostedMobile(eventData.position);
				return;
			}
			if (currentObject.free != null) {
				PlaceFree(eventData.position);
				return;
			}
			PlaceEverythingElse(eventData.position);
		}
		if (eventData.button == PointerEventData.InputButton.Right) {
			Backbone.instance.control.currentTool = returnTool;
			returnTool = NoTool.instance;
		}
	}

	/// <summary>
	/// The hosted mobile follows the mouse as one animated ghost, offset by -25 times the
	/// camera-to-mouse vector, with 0.2 degrees of yaw added each call so it keeps turning. The
	/// raycast hit is resolved to its object on the model thread, then the host highlight is
	/// updated on the render thread.
	/// </summary>
	void UpdateGhostForHostedMobile(Vector2 mousePos) {
		// false keeps the existing ghost; only voManager visuals are cleared.
		ResetGhost(false);
		UpdateGhost(currentObject);
		ghost.DisableAllShadows();
		ghost.SetScale(Vector3.one);
		ghost.SetPositionAndAngles(Backbone.instance.worldCamera.mouseWorldPos + PlaceTool.GetVectorBetweenCameraAndMouse() * -25, ghost.transform.eulerAngles + new Vector3(0, 0.2f, 0));
		ghost.DoAnimation(AnimationData.Create(currentObject.GetSpec().fbx.GetAnimation("move")).IgnorePause());

		VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
		// Captured so the deferred check uses the object carried at hover time.
		ObjectData objectInHand = currentObject;
		if (selectVO != null) {
			ModelThread.Do(CarryToolId, () => {
				ObjectData hoverObject = selectVO.GetAssignedObjectData();
				RenderThread.Do(CarryToolId, () => {
					if (hoverObject != null && objectInHand.hosting.CanBeHostedOn(hoverObject, null))
						ShowHostedMobileHover(hoverObject, objectInHand, selectVO);
					else
						HideHostedMobileHover();
				});
			});
		}
		else
			HideHostedMobileHover();
	}

	/// <summary>
	/// Does nothing while the same visual stays hovered, and clears the highlight if another tool
	/// has become current.
	/// </summary>
	public void ShowHostedMobileHover(ObjectData hoverObject, ObjectData objectInHand, VisualObject selectVO) {
		if (Backbone.instance.control.currentTool != instance) {
			HideHostedMobileHover();
			return;
		}
		if (currentlyHovering == selectVO)
			return;
		HideHostedMobileHover();
		currentlyHovering = selectVO;
		Backbone.instance.gameUI.highlightManager.AddHighlight(currentlyHovering);
	}

	void HideHostedMobileHover() {
		if (currentlyHovering != null) {
			Backbone.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, true);
			currentlyHovering = null;
		}
	}

	/// <summary>
	/// A raycast miss, or a hit with no assigned object, does nothing.
	/// </summary>
	void PlaceHostedMobile(Vector2 mousePos) {
		VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
		if (selectVO != null) {
			ObjectData o = currentObject;
			ModelThread.Do(() => {
				ObjectData hostObject = selectVO.GetAssignedObjectData();
				if (hostObject != null) {
					ModelThread.model.PlaceFromHandOnHost(hostObject, o);
				}
			});
		}
	}

	/// <summary>
	/// Coord, object and angle are captured now so later mouse movement or rotation cannot alter
	/// the request; objects no longer alive are dropped.
	/// </summary>
	void PlaceEverythingElse(Vector2 mousePos) {
		Coord placeCoord = GetCoordForMousePos(mousePos);
		ObjectData o = currentObject;
		int a = angle;
		ModelThread.Do(() => {
			if (o.isAlive) {
				ModelThread.model.PlaceFromHand(placeCoord, o, a);
			}
		});
	}

	/// <summary>
	/// Passing false keeps the hosted-mobile ghost.
	/// </summary>
	public void ResetGhost(bool resetMobile = true) {
		if (resetMobile && ghost != null) {
			ghost.Recycle();
			ghost = null;
		}
		voManager.Clear();
	}

	/// <summary>
	/// Grid preview: one validity check for the carried object, then one for each immobile hosted
	/// on it, placed at its local coord rotated by a plus the target coord, with its own angle plus
	/// a. Internally hosted items take their floor height from the carrier's scenery height at
	/// their local coord plus the main floor height; for example, 0.5 on a floor of 2 gives 2.5.
	/// </summary>
	public void UpdateGhostForEverythingElse(Coord coord, int a) {
		ObjectData cachedObject = currentObject;
		ModelThread.Do(CarryToolId,() => {
			if (cachedObject.isAlive) {
				List<PlaceInfo> placeInfos = new List<PlaceInfo>();
				placeInfos.Add(ModelThread.model.IsPlaceValid(coord, cachedObject.GetSpec(), a, false, false, cachedObject));
				if (cachedObject.hosting != null) {
					float floorHeight = placeInfos[0].floorHeight;
					foreach (ObjectData h in cachedObject.hosting.GetObjectsHostedOnMe()) {
						if (h.immobile != null) {
							placeInfos.Add(ModelThread.model.IsPlaceValid(h.immobile.coord.Rotate(a) + coord, h.GetSpec(), h.immobile.angle + a, true, !h.hosting.IsExternallyHosted(), h));
							if (!h.hosting.IsExternallyHosted()) {
								placeInfos[placeInfos.Count - 1].floorHeight = cachedObject.Get<Coord, float>(Events.GetSceneryHeight, h.immobile.coord) + floorHeight;
								placeInfos[placeInfos.Count - 1].heightOffset = placeInfos[placeInfos.Count - 1].floorHeight;
							}
						}
					}
				}
				IEnumerable<CoordHeight> attractionCoords = null;
				if (placeInfos[0].hostObject == null)
					attractionCoords = cachedObject.GetSpec().Get<Coord, int, Model, IEnumerable<CoordHeight>>(Events.GetHighlightCoords, coord, angle, ModelThread.model);
				RenderThread.Do(CarryToolId, () => {
					if (Backbone.instance.control.currentTool != instance) {
						return;
					}
					// c lets only the first PlaceInfo, the carried object, draw the pump range.
					int c = 0;
					// Every hidden tile and build-over host is first assumed uncovered; drawing
					// removes the ones still covered, so only the rest are reshown below.
					tilesToShow.UnionWithNoAlloc(hiddenTileVOs);
					buildOverVOsToShow.UnionWithNoAlloc(hiddenBuildOverVOs);
					foreach (PlaceInfo placeInfo in placeInfos) {
						DrawPlaceableGhostAtCoord(placeInfo, c);
						c ++;
					}
					foreach (VisualObject vo in tilesToShow) {
						ShowSunkenTile(vo);
						hiddenTileVOs.Remove(vo);
					}
					tilesToShow.Clear();
					foreach (VisualObject vo in buildOverVOsToShow) {
						vo.Show();
						hiddenBuildOverVOs.Remove(vo);
					}
					buildOverVOsToShow.Clear();
					if (attractionCoords != null)
						DrawAttractionCoords(attractionCoords);
					voManager.Finish();
				});
			}
		});
	}

	void DrawAttractionCoords(IEnumerable<CoordHeight> attractionCoords) {
		ObjectSpec o = Backbone.instance.store.allObjectSpecs["attractionSquare"];
		foreach (CoordHeight c in attractionCoords) {
			voManager.PlaceVO(o, c);
		}
	}

	/// <summary>
	/// Invalid ghosts are drawn at 1.01 scale.
	/// </summary>
	static Vector3 InvalidGhostShrink = new Vector3(1.01f, 1.01f, 1.01f);

	/// <summary>
	/// Draws one PlaceInfo. Valid placements use default materials and invalid ones desaturated
	/// materials plus InvalidGhostShrink. The position is coord plus heightOffset plus any
	/// container offset rotated by the angle. Immobiles also get access arrows, footprint squares
	/// and tile hiding; only ghostCount 0 handles the pump range.
	/// </summary>
	public void DrawPlaceableGhostAtCoord(PlaceInfo placeInfo, int ghostCount) {
		VisualObject vo = voManager.GetVO(placeInfo.o);
		Vector3 containersOffset = Vector3.zero;
		if (placeInfo.o != null && placeInfo.o.contained != null) {
			containersOffset += Quaternion.Euler(0, placeInfo.angle, 0) * placeInfo.o.contained.offset[0];
		}
		ObjectSpec specOfObjectInHand = currentObject.GetSpec();
		// The carried spec's default animation name is looked up in the spec being drawn, which
		// may belong to a hosted object.
		if (specOfObjectInHand.fbx != null && placeInfo.spec.fbx != null && specOfObjectInHand.fbx.defaultAnimation != null && !specOfObjectInHand.fbx.dontPlayDefaultAnimationAutomatically) {
			vo.DoAnimation(AnimationData.Create(placeInfo.spec.fbx.GetAnimation(specOfObjectInHand.fbx.defaultAnimation)).IgnorePause());
		}
		if (placeInfo.valid) {
			vo.SwitchToDefaultMaterials();
			vo.SetPositionAndAngles(placeInfo.coord.ToVector() + new Vector3(0, placeInfo.heightOffset, 0) + containersOffset, new Vector3(0, placeInfo.angle, 0), false);
			// A valid placement over a host whose tags match buildOver hides that host; if it is
			// already hidden, it is removed from buildOverVOsToShow so it stays hidden.
			if (placeInfo.spec.hosting.buildOver != null && placeInfo.hostObject != null && Utility.ContainsOneOf<string>(placeInfo.spec.hosting.buildOver, placeInfo.hostObject.GetSpec().hosting.hostTags)) {
				VisualObject hostedVO = placeInfo.hostObject.GetVisualObject();
				if (hostedVO != null) {
					if (!hiddenBuildOverVOs.Contains(hostedVO)) {
						hostedVO.Hide();
						hiddenBuildOverVOs.Add(hostedVO);
					}
					else {
						buildOverVOsToShow.Remove(hostedVO);
					}
				}
			}
		}
		else {
			vo.SwitchToDesaturatedMaterials();
			vo.SetScale(InvalidGhostShrink, false, true);
			vo.SetPositionAndAngles(placeInfo.coord.ToVector() + new Vector3(0, placeInfo.heightOffset, 0) + containersOffset, new Vector3(0, placeInfo.angle, 0), false);
		}

		if (placeInfo.spec.immobile != null) {
			ObjectSpec o = Backbone.instance.store.allObjectSpecs["accessArrow"];
			// Cells coded 'c' each get an access arrow at their rotated angle.
			foreach (CoordAngle c in placeInfo.spec.map.CycleCoordsWithAngle(placeInfo.angle, new char[] { 'c' })) {
				voManager.PlaceVO(o, placeInfo.coord + c.coord, c.angle);
			}

			if (!placeInfo.spec.immobile.occupiesEdgeOnly) {
				// Cells coded 'x' or 's' get footprint squares at floor height and, for tile
				// hiders, hide the floor object beneath.
				HashSet<Coord> highlightTerrainCoords = placeInfo.spec.map.GetCoords(placeInfo.angle, new char[] { 'x', 's' });
				if (highlightTerrainCoords != null && highlightTerrainCoords.Count > 0) {
					ObjectSpec squareObjectSpec;
					if (placeInfo.valid)
						squareObjectSpec = Backbone.instance.store.allObjectSpecs["footprintSquareValid"];
					else
						squareObjectSpec = Backbone.instance.store.allObjectSpecs["footprintSquareInvalid"];
					foreach (Coord c2 in highlightTerrainCoords) {
						voManager.PlaceVO(squareObjectSpec, (placeInfo.coord + c2).ToVector() + new Vector3(0, placeInfo.floorHeight, 0));
					}
					if (placeInfo.spec.Get<bool>(EventsSpec.IsTileHider)) {
						foreach (Coord c3 in highlightTerrainCoords) {
							ObjectData floorObjectAtCoord;
							if (ModelThread.model.floorObjectByCoord.TryGetValue(placeInfo.coord + c3, out floorObjectAtCoord)) {
								VisualObject vo2 = floorObjectAtCoord.GetVisualObject();
								if (!hiddenTileVOs.Contains(vo2)) {
									vo2.Hide();
									hiddenTileVOs.Add(vo2);
								}
								else {
									tilesToShow.Remove(vo2);
								}
							}
						}
					}
				}
				highlightTerrainCoords.ReturnToHashSetPool();
			}
		}

		// A spec with pump range 0 clears any tank and pump highlights instead.
		if (ghostCount <= 0) {
			int pumpRange = placeInfo.spec.Get<int>(EventsSpec.GetPumpRange);
			if (pumpRange != 0) {
				ObjectSpec squareObjectSpec2 = Backbone.instance.store.allObjectSpecs["rangeSquare"];
				HashSet<Coord> pumpCoords = placeInfo.spec.map.GetCoords(placeInfo.angle, 'x');
				// Range is measured from the 'x' cells; HighlightTanksAndPumps returns rangeCoords
				// to the pool after use.
				HashSet<Coord> rangeCoords = Coord.GetCoordsWithinRange(pumpCoords, placeInfo.coord, pumpRange);
				pumpCoords.ReturnToHashSetPool();
				foreach (Coord coord in rangeCoords) {
					voManager.PlaceVO(squareObjectSpec2, coord);
				}
				HighlightTanksAndPumps(rangeCoords);
			}
			else {
				RemoveTankAndPumpHighlights();
			}
		}
	}

	void ShowSunkenTilesAndBuildOvers() {
		foreach (VisualObject vo in hiddenTileVOs) {
			ShowSunkenTile(vo);
		}
		hiddenTileVOs.Clear();
		foreach (VisualObject vo in hiddenBuildOverVOs) {
			vo.Show();
		}
		hiddenBuildOverVOs.Clear();
	}

	/// <summary>
	/// Reshows a tile only if no tile-hiding immobile still covers its coord with an 'x' or 's'
	/// cell, so tiles under placed objects stay hidden.
	/// </summary>
	void ShowSunkenTile(VisualObject vo) {
		if (vo.GetAssignedObjectData() == null)
			return;
		Coord c = vo.GetAssignedObjectData().Get<Coord>(Events.GetPositionCoord);
		if (c != null) {
			ObjectData tileObject = ModelThread.model.GetImmobileObjectAtCoord(c);
			if (tileObject == null || !tileObject.GetSpec().Get<bool>(EventsSpec.IsTileHider) || !tileObject.map.IsCoordAnyOfTheseCodes(c, new char[] { 'x', 's' })) {
				vo.Show();
			}
		}
	}

	/// <summary>
	/// Collects on the model thread the visuals of immobiles in range that the carried object can
	/// connect to. It then swaps highlights on the render thread, only when the set differs and
	/// this tool is still current.
	/// </summary>
	void HighlightTanksAndPumps(HashSet<Coord> rangeCoords) {
		ModelThread.Do(() => {
			if (currentObject != null) {
				HashSet<VisualObject> sunkenTerrainCoords = new HashSet<VisualObject>();
				foreach (Coord c in rangeCoords) {
					ObjectData o = ModelThread.model.GetImmobileObjectAtCoord(c);
					if (o != null && currentObject.Get<ObjectData, bool>(Events.CanConnectTo, o)) {
						sunkenTerrainCoords.Add(o.GetVisualObject());
					}
				}

				rangeCoords.ReturnToHashSetPool();
				RenderThread.Do(() => {
					if (Backbone.instance.control.currentTool == this && !sunkenTerrainCoords.SetEquals(currentlyHighlighting)) {
						foreach (VisualObject vo in currentlyHighlighting) {
							Backbone.instance.gameUI.highlightManager.RemoveHighlight(vo, false);
						}
						currentlyHighlighting = sunkenTerrainCoords;
						foreach (VisualObject vo in currentlyHighlighting) {
							Backbone.instance.gameUI.highlightManager.AddHighlight(vo, false, 1);
						}
					}
				});
			}
		});
	}

	void RemoveTankAndPumpHighlights() {
		foreach (VisualObject vo in currentlyHighlighting) {
			Backbone.instance.gameUI.highlightManager.RemoveHighlight(vo, false);
		}
		currentlyHighlighting.Clear();
	}

	/// <summary>
	/// Rebuilds the ghost only when none exists or the spec's visual id changed. The collider is
	/// disabled so physics raycasts pass through the ghost.
	/// </summary>
	void UpdateGhost(ObjectData o) {
		if (ghost == null || ghost.voId != o.GetSpec().Get<string>(EventsSpec.GetVOID)) {
			ResetGhost();
			ghost = MouseTool.CreateVOAt(o.GetSpec(), new Coord(0, 0), 0);
			ghost.SetIsGhost();
			ghost.boxCollider.enabled = false;
			currentObject.Do<VisualObject>(Events.EditVisualObject, ghost);
			currentObject.Do<VisualObject>(Events.PostEditVisualObject, ghost);
		}
	}

	/// <summary>
	/// Converts the mouse to a grid coord at the height of the spec's center. If the ray hits a
	/// possible host with nonzero scenery height under the cursor, the position is recomputed at
	/// that height. It is kept only if that host is the immobile at the new coord on some layer.
	/// Finally the center offset, rotated by angle and flattened, is subtracted so the spec's
	/// center follows the cursor.
	/// </summary>
	Coord GetCoordForMousePos(Vector3 mousePos) {
		Vector3 center = currentObject.GetSpec().Get<Vector3>(EventsSpec.GetCenter);
		Vector3 worldPos = Backbone.instance.control.CalculateWorldPosition(mousePos, center.y);
		Coord worldCoord = new Coord(worldPos);
		// extra handling for mobiles being able to go on top of immobiles
		ObjectData objectForBlockCoord = null;
		VisualObject vo = Backbone.instance.control.RayCastForVisualObject(mousePos);
		if (vo != null) {
			objectForBlockCoord = vo.GetAssignedObjectData();
			if (objectForBlockCoord != null && !(currentObject.GetSpec().hosting.CanBeHostedOnAtAll(objectForBlockCoord))) {
				objectForBlockCoord = null;
			}
		}

		if (objectForBlockCoord != null) {
			// Cursor coord in the host's local frame: minus the host's position, rotated back by
			// its angle.
			float heightAtWorldCoordOnRotatedFromMe = objectForBlockCoord.Get<Coord, float>(Events.GetSceneryHeight, (worldCoord - objectForBlockCoord.Get<Coord>(Events.GetPositionCoord)).Rotate(-objectForBlockCoord.Get<int>(Events.GetAngle)));
			if (heightAtWorldCoordOnRotatedFromMe != 0) {
				Vector3 newWorldPos = Backbone.instance.control.CalculateWorldPosition(mousePos, heightAtWorldCoordOnRotatedFromMe);
				worldCoord = new Coord(newWorldPos);
				// Layers are checked from highest down, and the first match wins.
				foreach (int layer in ModelThread.model.gridByLayer.Keys.OrderByDescending(i => i)) {
					ObjectData immobileObject = ModelThread.model.GetImmobileObjectAtCoord(worldCoord, layer);
					if (immobileObject == objectForBlockCoord) {
						worldPos = newWorldPos;
						break;
					}
				}
			}
		}
		return new Coord(worldPos - Quaternion.Euler(0, angle, 0) * center.SetY(0));
	}

	/// <summary>
	/// Samples 17 heights along the mouse ray, i from 10 down to -6 in steps of 0.35, and takes the
	/// first one open in pathfinding, so the highest; for example, i=4 gives heightOffset 1.4.
	/// Hosted items not originally outside the game world copy the main placement.
	/// </summary>
	public void UpdateGhostForFree(Vector2 mousePos, int a) {
		ObjectData cachedObject = currentObject;
		List<CoordHeight> worldCoords = ListPool<CoordHeight>.GetList();
		for (int i = 10; i >= -6; i--) {
			worldCoords.Add(new CoordHeight(new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos, i * 0.35f)), i));
		}
		ModelThread.Do(CarryToolId, () => {
			List<PlaceInfo> placeInfos = new List<PlaceInfo>();
			PlaceInfo mainObject = new PlaceInfo();
			mainObject.angle = a;
			mainObject.valid = false;
			mainObject.o = cachedObject;
			mainObject.spec = cachedObject.GetSpec();
			// Index 10 holds i=0, the ground sample, used when no sample is open.
			mainObject.coord = worldCoords[10].coord;
			for (int i = 0; i < worldCoords.Count; i++) {
				if (ModelThread.model.pathfinding.IsHeightOpen(worldCoords[i].coord.m, worldCoords[i].coord.n, worldCoords[i].height)) {
					mainObject.valid = true;
					mainObject.coord = worldCoords[i].coord;
					mainObject.heightOffset = worldCoords[i].height * 0.35f;
					break;
				}
			}
			placeInfos.Add(mainObject);
			if (cachedObject.hosting != null) {
				foreach (ObjectData h in cachedObject.hosting.GetObjectsHostedOnMe()) {
					if (h.item != null && !h.hosting.originallyNotInGameWorld) {
						placeInfos.Add(new PlaceInfo() {
							o = h,
							spec = h.GetSpec(),
							valid = placeInfos[0].valid,
							coord = placeInfos[0].coord,
							floorHeight = placeInfos[0].floorHeight,
							heightOffset = placeInfos[0].heightOffset,
							angle = placeInfos[0].angle,
							height = placeInfos[0].height
						});
					}
				}
			}
			RenderThread.Do(CarryToolId, () => {
				if (Backbone.instance.control.currentTool != instance) {
					return;
				}
				int c = 0;
				foreach (PlaceInfo placeInfo in placeInfos) {
					DrawPlaceableGhostAtCoord(placeInfo, c);
					c++;
				}
				voManager.Finish();
				// The pooled list is returned only here, after both thread callbacks have run.
				worldCoords.ReturnToListPool();
			});
		});
	}

	/// <summary>
	/// Same height search as UpdateGhostForFree, also storing the step; the result, valid or not,
	/// goes to PlaceFromHand.
	/// </summary>
	void PlaceFree(Vector2 mousePos) {
		ObjectData cachedObject = currentObject;
		List<CoordHeight> worldCoords = ListPool<CoordHeight>.GetList();
		for (int i = 10; i >= -6; i--) {
			worldCoords.Add(new CoordHeight(new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos, i * 0.35f)), i));
		}
		ModelThread.Do(() => {
			PlaceInfo mainObject = new PlaceInfo();
			mainObject.angle = angle;
			mainObject.valid = false;
			mainObject.o = cachedObject;
			mainObject.spec = cachedObject.GetSpec();
			mainObject.coord = worldCoords[10].coord;
			for (int i = 0; i < worldCoords.Count; i++) {
				if (ModelThread.model.pathfinding.IsHeightOpen(worldCoords[i].coord.m, worldCoords[i].coord.n, worldCoords[i].height)) {
					mainObject.valid = true;
					mainObject.coord = worldCoords[i].coord;
					mainObject.heightOffset = worldCoords[i].height * 0.35f;
					mainObject.height = worldCoords[i].height;
					break;
				}
			}
			worldCoords.ReturnToListPool();
			ModelThread.model.PlaceFromHand(mainObject, cachedObject);
		});
	}

	/// <summary>
	/// Ghost and object are cleared even without a model. The hand is returned, highlights removed
	/// and hidden tiles reshown only when a model exists.
	/// </summary>
	public override void OnDeselectTool() {
		ResetGhost();
		currentObject = null;
		if (ModelThread.model == null)
			return;
		ModelThread.model.playerData.handData.ReturnAll();
		RemoveTankAndPumpHighlights();
		ShowSunkenTilesAndBuildOvers();
		Cursor.SetCursor(null, new Vector2(6, 1), CursorMode.Auto);
		Backbone.instance.worldUI.SetBubblesInteractable(true);
	}

	/// <summary>
	/// Clears only the ghost and object, leaving hand, highlights and cursor as they are.
	/// </summary>
	public void DeselectToolExternal() {
		ResetGhost();
		currentObject = null;
	}

	public override void OnSelectTool() {
		Cursor.SetCursor(Backbone.instance.resourceManager.GetCursor("cursor_move"), new Vector2(6, 1), CursorMode.Auto);
		Backbone.instance.worldUI.SetBubblesInteractable(false);
	}

	/// <summary>
	/// A null event is passed to base. Scrolling down turns -90 and up +90, modulo the wrap angle
	/// capped at 360; for example, wrap 180 and angle 90 scrolled up gives Mod(180, 180) = 0.
	/// </summary>
	public override void OnScroll(PointerEventData eventData) {
		if (eventData == null) {
			base.OnScroll(eventData);
			return;
		}
		if (currentObject == null)
			return;
		if (!currentObject.GetSpec().Get<bool>(EventsSpec.IsRotatable)) {
			angle = 0;
			base.OnScroll(eventData);
			return;
		}
		int wrapAngle = Mathf.Min(currentObject.GetSpec().Get<int>(EventsSpec.GetWrapAngle), 360);
		if (eventData.scrollDelta.y < 0) {
			angle = Utility.Mod(angle - 90, wrapAngle);
			PlaceTool.instance.PlayRotateSound();
		}
		else if (eventData.scrollDelta.y > 0) {
			angle = Utility.Mod(angle + 90, wrapAngle);
			PlaceTool.instance.PlayRotateSound();
		}
	}

	/// <summary>
	/// Key-driven version of the OnScroll rotation, run on each hover or drag update; anticlockwise
	/// takes precedence.
	/// </summary>
	private void DoRotation() {
		if (!currentObject.GetSpec().Get<bool>(EventsSpec.IsRotatable)) {
			angle = 0;
			return;
		}
		int wrapAngle = Mathf.Min(currentObject.GetSpec().Get<int>(EventsSpec.GetWrapAngle), 360);
		if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE)) {
			PlaceTool.instance.PlayRotateSound();
			angle = Utility.Mod(angle - 90, wrapAngle);
		}
		else if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_CLOCKWISE)) {
			PlaceTool.instance.PlayRotateSound();
			angle = Utility.Mod(angle + 90, wrapAngle);
		}
	}

	/// <summary>
	/// False when nothing is carried.
	/// </summary>
	internal bool CurrentSpecHasSpec(string specName) {
		return currentObject != null && currentObject.HasSpec(specName);
	}
}
