/*
 * Implements a carving mouse tool. Hovering highlights the cell under the cursor. A left press
 * anchors one corner, and the left click that follows carves the clamped region by creating tiles
 * on the model thread. Highlights are built in two passes. A CARVE_TOOL job on the model thread
 * sorts the coords into walls to remove, plain floor, non-floor cells and surrounding non-floor
 * cells that would become walls. A render job then draws highlight objects and fades the affected
 * wall visuals. While one carve is running (the inherited locked flag is set), further carves wait
 * in a queue that FinishedPlace drains one at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CarveTool: MouseTool {
	/// <summary>
	/// Lazily created single instance; the constructor is private, so this getter is the only way
	/// to obtain the tool.
	/// </summary>
	private static CarveTool _instance;
	
	public static CarveTool instance {
		get {
			if (_instance == null) {
				_instance = new CarveTool();
			}
			return _instance;
		}
	}

	private HashSet<VisualObject> tileHighlights = new HashSet<VisualObject>();
	/// <summary>
	/// Pending carves in request order; only FinishedPlace removes entries, always from the front.
	/// </summary>
	private List<ICollection<Coord>> carves = new List<ICollection<Coord>>();
	/// <summary>
	/// Wall visuals currently switched to fade materials, kept so the swap is skipped when the set
	/// is unchanged.
	/// </summary>
	private HashSet<VisualObject> fadedWalls = new HashSet<VisualObject>();
	private HashSet<FadeManager.MaterialValue> fadeMaterials = new HashSet<FadeManager.MaterialValue>();
	/// <summary>
	/// Anchor corner of a drag; null when no region is being selected.
	/// </summary>
	private Coord startCarve;

	private static Vector3 TopOfWallOffset = new Vector3(0f, 0f, 0f);

	private static string CARVE_TOOL = "CARVE_TOOL";
	/// <summary>
	/// The end corner is kept within this many cells of the anchor on each axis.
	/// </summary>
	private static int maxSize = 25;

	private CarveTool() : base() {}

	public override void WhileHovering(Vector2 mousePos) {
		DoHighlight(mousePos);
	}

	public override void WhileDragging(PointerEventData eventData) {
		base.WhileDragging(eventData);
		if (eventData == null) return;

		DoHighlight(eventData.position);
	}

	public void DoHighlight(Vector2 mousePos) {
		// Don't try to highlight if we're locked to another highlight.
		if (startCarve != null) {
			// While anchored, the whole clamped region is highlighted instead of the single cell
			// under the cursor.
			AscertainCarveHighlightsAtCoords(GetAdjustedCoordsBetween(startCarve, GetClampedEndCoord(mousePos)));
		} else {
			HashSet<Coord> coords = new HashSet<Coord>();
			coords.Add(GetCoordForMousePos(mousePos));
			AscertainCarveHighlightsAtCoords(coords);
		}
	}

	private ICollection<Coord> GetAdjustedCoordsBetween(Coord startCarve, Coord coord) {
		HashSet<Coord> coordList = new HashSet<Coord>();
		foreach (Coord c in Coord.Between(startCarve, coord)) {
			// Keeps only coords whose m is strictly greater than the model's minX.m, or greater
			// than -14 when no model exists.
			if (c.m > (ModelThread.model != null ? ModelThread.model.minX.m : -14)) {
				coordList.Add(c);
			}
		}
		return coordList;
	}

	public override void OnPointerDown(PointerEventData eventData) {
		if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) return;

		if (eventData.button == PointerEventData.InputButton.Left) {
			// A press only records the anchor; the carve itself happens in OnClick.
			startCarve = GetCoordForMousePos(eventData.position);
		}
	}

	public override void OnClick(PointerEventData eventData) {
		if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) return;

		if (eventData.button == PointerEventData.InputButton.Right) {
			// Right click cancels an anchored selection and falls back to single-cell
			// highlighting; with no anchor it deselects the tool instead.
			if (startCarve != null) {
				startCarve = null;
				DoHighlight(eventData.position);
			} else {
				// No longer dragging.
				MouseTool.leftDrag = false;
				
				// Deselect the current tool.
				SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();

				SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
			}
		} else if (eventData.button == PointerEventData.InputButton.Left) {
			if (startCarve == null) return;

			ICollection<Coord> allTiles = GetAdjustedCoordsBetween(startCarve, GetClampedEndCoord(eventData.position));
			
			// When no carve is running, the carve starts at once and takes the lock; otherwise it
			// is queued until FinishedPlace reaches it.
			if (!locked) {
				locked = true;
				DoCarve(allTiles);
			} else {
				carves.Add(allTiles);
			}
			startCarve = null;
		}
	}

	private void DoCarve(ICollection<Coord> allTiles) {
		ModelThread.Do(() => {
			ModelThread.model.CreateTilesAtCoords(allTiles, true);
		});
	}

	private Coord GetClampedEndCoord(Vector2 position) {
		Coord corner = GetCoordForMousePos(position);
		// Example: with an anchor m of 10 and a cursor m of 50, m is clamped to 35.
		corner.m = Mathf.Clamp(corner.m, startCarve.m - maxSize, startCarve.m + maxSize);
		corner.n = Mathf.Clamp(corner.n, startCarve.n - maxSize, startCarve.n + maxSize);
		return corner;
	}

	public void ResetHighlight() {
		foreach (VisualObject vo in tileHighlights) vo.Recycle();
		tileHighlights.Clear();
		
		SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(string.Empty);
	}

	public void AscertainCarveHighlightsAtCoords(ICollection<Coord> coords) {
		// Collects cells that are adjacent to the selection but not inside it, i.e. a ring one
		// cell wide around it.
		HashSet<Coord> annulusCoords = new HashSet<Coord>();
		foreach (Coord c in coords) {
			foreach (Coord adjacentCoord in c.Adjacents()) {
				if (!coords.Contains(adjacentCoord)) {
					annulusCoords.Add(adjacentCoord);
				}
			}
		}
		
		ModelThread.Do(CARVE_TOOL, () => {
			List<Coord> wallsList = new List<Coord>();
			List<Coord> tileCoords = new List<Coord>();
			List<Coord> emptyCoords = new List<Coord>();

			HashSet<VisualObject> wallVOs = new HashSet<VisualObject>();
			foreach (Coord c in coords) {
				if (!ModelThread.model.IsFloor(c)) {
					emptyCoords.Add(c);
				} else {
					// A floor cell counts as a wall to remove only if its immobile object at layer
					// 0 has a wall.
					ObjectData walls = ModelThread.model.GetImmobileObjectAtCoord(c, 0);
					if (walls != null && walls.wall != null) {
						wallsList.Add(c);
						wallVOs.Add(walls.Get<VisualObject>(Events.GetVisualObject));
					} else {
						tileCoords.Add(c);
					}
				}
			}
			
			List<Coord> newWallsList = new List<Coord>();
			foreach (Coord c in annulusCoords) {
				if (!ModelThread.model.IsFloor(c)) {
					newWallsList.Add(c);
				}
			}
			
			RenderThread.Do(CARVE_TOOL, () => {
				DrawCarveHighlightsAtCoords(wallsList, tileCoords, emptyCoords, wallVOs, newWallsList);
			});
		});
	}

	public void DrawCarveHighlightsAtCoords(List<Coord> wallCoords, List<Coord> tileCoords, List<Coord> emptyCoords, HashSet<VisualObject> wallVOs, List<Coord> newWallsList) {
		// The render job can run after the tool has changed, so it draws nothing in that case.
		if (SingletonPrefab<Backbone>.instance.control.currentTool != instance) return;
		
		ResetHighlight();
		
		// Counts walls and non-floor cells only; plain floor cells get a highlight but add no
		// cost. Example: 2 walls and 1 empty cell at a tile cost of 5 give 3 tiles and a total of
		// 15.
		int worthCarving = 0;
		ObjectSpec wallSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["wallToDeleteHighlight"];
		foreach (Coord c in wallCoords) {
			VisualObject carveHighlight = CreateVOAt(wallSpec, c, 0);
			carveHighlight.SetPosition(c.ToVector(), true);
			tileHighlights.Add(carveHighlight);
			worthCarving++;
		}
		
		SetFadedWalls(wallVOs);

		ObjectSpec newTileSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["newTileHighlight"];
		foreach (Coord c in emptyCoords) {
			VisualObject newTileHighlight = CreateVOAt(newTileSpec, c, 0);
			newTileHighlight.SetPosition(c.ToVector(), true);
			tileHighlights.Add(newTileHighlight);
			worthCarving++;
		}
		foreach (Coord c in tileCoords) {
			VisualObject newTileHighlight = CreateVOAt(newTileSpec, c, 0);
			newTileHighlight.SetPosition(c.ToVector(), true);
			tileHighlights.Add(newTileHighlight);
		}
		
		ObjectSpec newWallSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["newWallHighlight"];
		foreach (Coord c in newWallsList) {
			VisualObject newWallHighlight = CreateVOAt(newWallSpec, c, 0);
			newWallHighlight.SetPosition(c.ToVector(), true);
			tileHighlights.Add(newWallHighlight);
		}

		if (worthCarving > 0) {
			SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(SS.Get("carving", Utility.GetMoneyString(ModelThread.model.costData.GetCost("tile"), 1), worthCarving, Utility.GetMoneyString(ModelThread.model.costData.GetCost("tile") * worthCarving, 1)));
		}
	}

	private void SetFadedWalls(HashSet<VisualObject> wallVOs) {
		// If the same walls are already faded, no materials are rebuilt.
		if (wallVOs.SetEquals(fadedWalls)) return;

		foreach (VisualObject vo in fadedWalls) vo.SwitchToDefaultMaterials(false);
		ClearUpFadedMaterials();

		// Whatever materials end up in the just-cleared fadeMaterials set are then made 30%
		// opaque.
		foreach (VisualObject vo in wallVOs) vo.SwitchToFadeMaterials(fadeMaterials);
		foreach (FadeManager.MaterialValue material in fadeMaterials) {
			material.m.color = material.m.color.SetAlpha(0.3f);
		}
		
		// Adopts the set built by the model-thread job as the new reference for comparison.
		fadedWalls = wallVOs;
	}

	private Coord GetCoordForMousePos(Vector3 mousePos) {
		Vector3 worldPosition = SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, TopOfWallOffset.y);
		return new Coord(worldPosition - TopOfWallOffset);
	}
	
	private void ClearUpFadedMaterials() {
		// Destroys the material objects themselves, not just the references, before emptying the
		// set.
		foreach (FadeManager.MaterialValue material in fadeMaterials) UnityEngine.Object.Destroy(material.m);
		fadeMaterials.Clear();
	}

	/// <summary>
	/// Runs the oldest queued carve, which keeps the lock held. With nothing queued it releases the
	/// lock, so the next click carves directly.
	/// </summary>
	public void FinishedPlace() {
		if (carves.Count > 0) {
			DoCarve(carves[0]);
			carves.RemoveAt(0);
		} else {
			locked = false;
		}
	}

	/// <summary>
	/// Clears the anchor, the highlights and the fade state, and reverses the camera and UI changes
	/// made in OnSelectTool.
	/// </summary>
	public override void OnDeselectTool() {
		ClearUpFadedMaterials();
		ResetHighlight();
		startCarve = null;
		foreach (VisualObject vo in fadedWalls) vo.SwitchToDefaultMaterials(false);
		fadedWalls = new HashSet<VisualObject>();
		SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(false);
		SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
		SingletonPrefab<Backbone>.instance.gameUI.buildWindow.expandTool.isOn = false;
	}

	public override void OnSelectTool() {
		SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(true);
		SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
	}
}
