/*
 * Lets the player paint grid squares into or out of the selected zone with the mouse. Hovering and
 * dragging draw a preview on one lazily built mesh, while a second mesh shows the existing zones.
 * A left click commits the dragged rectangle on the model thread. Clicks that arrive while an edit
 * is still running are queued and then replayed one at a time from FinishedZone. Model reads run
 * in ModelThread.Do, with RenderThread.Do nested inside for drawing, and selecting or deselecting
 * the tool swaps the build UI for the zone UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ZoneTool : MouseTool
{
	public Zone currentZone;
	public Zone highlightedZone;
	public bool showObjectiveWindow;

	private static ZoneTool _instance;
	private static readonly Color RemoveColor = Utility.ColorFromHex(0xEA676CFF);
	private static readonly Vector3 TopOfWallOffset = new Vector3(0, 0.0f, 0.0f);
	private static string ZONE_TOOL = "ZONE_TOOL";
	/// <summary>
	/// GetClampedEndCoord keeps the drag end within this many squares of the start on each axis; a
	/// drag starting at m=10 with the mouse at m=50 is clamped to m=35.
	/// </summary>
	private static int maxSize = 25;

	/// <summary>
	/// Lazily created singleton; the constructor is private, so this getter is the only way to get
	/// an instance.
	/// </summary>
	public static ZoneTool instance {
		get {
			if (_instance == null) {
				_instance = new ZoneTool();
			}
			return _instance;
		}
	}

	List<ICollection<Coord>> addDrags = new List<ICollection<Coord>>();
	List<ICollection<Coord>> removeDrags = new List<ICollection<Coord>>();

	private SquaresMesh _newZoneMesh;
	private SquaresMesh _currentZonesMesh;
	private Coord startDrag;
	private bool adding;

	private const float SquareWidth = 1f;
	private const float SquareHeight = .1f;

	private ZoneTool()
	{
	}

	/// <summary>
	/// Preview mesh for the square or rectangle under the mouse; it is created under the game scene
	/// on first access.
	/// </summary>
	private SquaresMesh newZoneMesh {
		get {
			if (_newZoneMesh == null) {
				GameObject go = new GameObject();
				go.name = "newZonesMesh";
				go.transform.parent = Backbone.instance.gameScene.transform;
				_newZoneMesh = go.AddComponent<SquaresMesh>();
				_newZoneMesh.AddToRenderQueue(1);
				_newZoneMesh.SetEstimatedMaxSquares(676);
			}
			return _newZoneMesh;
		}
	}

	/// <summary>
	/// Mesh that shows all existing zones, or a single zone while HighlightSingleZone is in use.
	/// </summary>
	private SquaresMesh currentZonesMesh {
		get {
			if (_currentZonesMesh == null) {
				GameObject go = new GameObject();
				go.name = "currentZonesMesh";
				go.transform.parent = Backbone.instance.gameScene.transform;
				_currentZonesMesh = go.AddComponent<SquaresMesh>();
				_currentZonesMesh.SetEstimatedMaxSquares(2500);
			}
			return _currentZonesMesh;
		}
	}

	public override void WhileHovering(Vector2 mousePos)
	{
		DoHighlight(mousePos);
	}

	public override void WhileDragging(PointerEventData eventData)
	{
		base.WhileDragging(eventData);

		if (eventData == null)
			return;

		DoHighlight(eventData.position);
	}

	private Zone singleHighlightZone;

	public void DoHighlight(Vector2 mousePos)
	{
		// With no editable zone there is nothing to preview, so any stale preview is cleared.
		if (currentZone == null || !currentZone.isEditable) {
			ResetNewZoneHighlights();
			return;
		}

		Coord currentCoord = GetCoordForMousePos(mousePos);
		// During a drag the preview is the clamped rectangle. Otherwise only the hovered square is
		// shown, and adding is decided from it, so the mode stays fixed for the whole drag: a drag
		// started on a square already in the zone removes squares.
		if (startDrag != null) {
			DrawZoneHighlightsAtCoords(Coord.Between(startDrag, GetClampedEndCoord(mousePos)), adding);
		} else {
			DrawZoneHighlightsAtCoords(new HashSet<Coord> { currentCoord }, adding);
			ModelThread.Do(() => {
				if (currentZone.ContainsCoordStrict(currentCoord)) {
					adding = false;
				} else {
					adding = true;
				} });
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		// A left press only records where the drag starts; the edit itself happens in OnClick.
		if (Backbone.instance.control.IsToolLocked())
			return;

		if (currentZone == null || !currentZone.isEditable)
			return;

		if(eventData.button == PointerEventData.InputButton.Left)
			startDrag = GetCoordForMousePos(eventData.position);
	}

	public override void OnClick(PointerEventData eventData)
	{
		if (Backbone.instance.control.IsToolLocked())
			return;

		// A right click cancels a drag in progress and goes back to the single-square preview;
		// with no drag in progress it deselects the tool.
		if (eventData.button == PointerEventData.InputButton.Right) {
			if (startDrag != null) {
				startDrag = null;
				DoHighlight(eventData.position);
			} else {
				leftDrag = false;
				Backbone.instance.control.currentTool = NoTool.instance;
				Backbone.instance.PlaySound(SoundData.Create("deselect_tool"));
			}
		} else if (eventData.button == PointerEventData.InputButton.Left) {
			if (currentZone == null || !currentZone.isEditable)
				return;

			if (startDrag == null)
				return;

			// This call needs startDrag to be set, which the check above guarantees.
			ICollection<Coord> allTiles = Coord.Between(startDrag, GetClampedEndCoord(eventData.position));

			// locked stays true while an edit runs on the model thread. Rectangles drawn meanwhile
			// are queued by mode, and FinishedZone replays them.
			if (!locked) {
				locked = true;
				EditZone(allTiles, adding);
			}
			else {
				if (adding)
					addDrags.Add(allTiles);
				else
					removeDrags.Add(allTiles);
			}
			startDrag = null;
		}
	}


	/// <summary>
	/// When overlap is not allowed, adding first strips the squares from every zone, then adds them
	/// to the current one. When the model work is done, FinishedZone is posted to the render
	/// thread, which drains the queue or releases the lock.
	/// </summary>
	void EditZone(ICollection<Coord> allTiles, bool cachedAdding)
	{
		ModelThread.Do(() => {
			if (cachedAdding) {
				if (GlobalSave.instance.allowZonesToOverlap == 0)
					ModelThread.model.playerData.zoneManager.RemoveCoordsFromAllZones(allTiles);
				ModelThread.model.playerData.zoneManager.AddCoordsToZone(currentZone, allTiles);
			}
			else {
				ModelThread.model.playerData.zoneManager.RemoveCoordsFromZone(currentZone, allTiles);
			}

			RenderThread.Do(() => {
				FinishedZone();
			});
		});
	}

	/// <summary>
	/// The new Coord from GetCoordForMousePos is changed in place; startDrag must not be null.
	/// </summary>
	private Coord GetClampedEndCoord(Vector2 position)
	{
		Coord coord = GetCoordForMousePos(position);
		coord.m = Mathf.Clamp(coord.m, startDrag.m - maxSize, startDrag.m + maxSize);
		coord.n = Mathf.Clamp(coord.n, startDrag.n - maxSize, startDrag.n + maxSize);
		return coord;
	}

	public void ResetHighlight()
	{
		currentZonesMesh.Clear();
		ResetNewZoneHighlights();
	}

	public void ResetNewZoneHighlights()
	{
		newZoneMesh.Clear();
	}

	private void DrawZoneHighlightsAtCoords(ICollection<Coord> dragCoords, bool cachedAdding)
	{
		ModelThread.Do(ZONE_TOOL, () => {
			RenderThread.Do(ZONE_TOOL, () => {
				// The render step runs later than the request, so it does nothing if the tool was
				// switched away in between.
				if (Backbone.instance.control.currentTool != instance)
					return;

				ResetNewZoneHighlights();

				newZoneMesh.StartMesh();

				// Added squares use the zone's own color at full alpha, and removed squares use
				// RemoveColor.
				if (cachedAdding) {
					Color color = currentZone.GetColor().SetAlpha(1.0f);
					foreach (Coord square in dragCoords)
						newZoneMesh.AddSquare(square, SquareWidth, SquareHeight, color);
				}
				else {
					foreach (Coord square in dragCoords)
						newZoneMesh.AddSquare(square, SquareWidth, SquareHeight, RemoveColor);
				}

				newZoneMesh.FinishMesh();
			});
		});
	}

	private void UpdateCurrentZoneHighlights()
	{
		ModelThread.Do(() => {
			List<Zone> zones = ModelThread.model.playerData.zoneManager.GetZones();
			RenderThread.Do(() => {
				currentZonesMesh.StartMesh();

				// Other zones are drawn faint first, then the hovered zone and the current zone at
				// 0.8 alpha, so those two are added last.
				foreach (Zone zone in zones) {
					if (zone != currentZone && zone != highlightedZone) {
						Color color = zone.GetColor().SetAlpha(0.5f);
						foreach (Coord square in zone.coords)
							currentZonesMesh.AddSquare(square, SquareWidth, SquareHeight, color);
					}
				}
				if (highlightedZone != null) {
					Color color = highlightedZone.GetColor().SetAlpha(0.8f);
					foreach (Coord square in highlightedZone.coords)
						currentZonesMesh.AddSquare(square, SquareWidth, SquareHeight, color);
				}
				if (currentZone != null) {
					Color color = currentZone.GetColor().SetAlpha(0.8f);
					foreach (Coord square in currentZone.coords)
						currentZonesMesh.AddSquare(square, SquareWidth, SquareHeight, color);
				}

				currentZonesMesh.FinishMesh();
			});
		});
	}

	internal void HighlightCurrentZone(Zone highlightZone)
	{
		highlightedZone = highlightZone;

		UpdateCurrentZoneHighlights();
	}

	internal void UnhighlightCurrentZone(Zone unhighlightZone)
	{
		// Hover-exit events are ignored while the zone UI canvas is not blocking raycasts.
		if (!Backbone.instance.gameUI.zoneUI.canvasGroup.blocksRaycasts)
			return;

		// The highlight is cleared only when the zone leaving is the one highlighted, so a late
		// exit from another entry does not wipe the highlight.
		if(highlightedZone == unhighlightZone) {
			highlightedZone = null;
			UpdateCurrentZoneHighlights();
		}
	}

	private Coord GetCoordForMousePos(Vector3 mousePos)
	{
		return new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos, TopOfWallOffset.y) - TopOfWallOffset);
	}

	public void FinishedZone()
	{
		// Each call starts at most one queued edit, and that edit's completion calls this method
		// again. All queued adds run before any queued removes, so a remove followed by an add is
		// applied add-first.
		if (addDrags.Count > 0) {
			EditZone(addDrags[0], true);
			addDrags.RemoveAt(0);
		}
		else if (removeDrags.Count > 0) {
			EditZone(removeDrags[0], false);
			removeDrags.RemoveAt(0);
		}
		else {
			// Both queues are empty, so the next click edits directly.
			locked = false;
		}

		UpdateCurrentZoneHighlights();
	}

	public override void OnDeselectTool()
	{
		ResetHighlight();

		// Dropping startDrag means a drag left in progress does not carry over when the tool is
		// selected again.
		startDrag = null;

		UITransitions.FadeIn(Backbone.instance.gameUI.buildWindow.gameObject);
		UITransitions.FadeIn(Backbone.instance.gameUI.topRightBar.gameObject);
		IsZoningTutorial(false);

		UITransitions.FadeOut(Backbone.instance.gameUI.zoneUI.gameObject);
	}

	public override void OnSelectTool()
	{
		UITransitions.FadeOut(Backbone.instance.gameUI.buildWindow.gameObject);
		UITransitions.FadeOut(Backbone.instance.gameUI.topRightBar.gameObject);
		IsZoningTutorial(true);

		UITransitions.FadeIn(Backbone.instance.gameUI.zoneUI.gameObject);
		Backbone.instance.gameUI.zoneUI.Populate();
	}

	/// <summary>
	/// hide is true when the tool is selected. Inside the opt_zoning scenario section only the
	/// managed windows fade; otherwise the window manager and the objective toggles fade as a
	/// whole.
	/// </summary>
	private void IsZoningTutorial(bool hide)
	{
		ModelThread.Do(() => {
			bool optZoning = (ModelThread.model.playerData.scenario != null) && ModelThread.model.playerData.scenario.currentSections.Contains("opt_zoning");
			RenderThread.Do(() => {
				if (hide) {
					if (optZoning)
						Backbone.instance.gameUI.windowManager.FadeOutWindows();
					else {
						UITransitions.FadeOut(Backbone.instance.gameUI.windowManager.gameObject);
						UITransitions.FadeOut(Backbone.instance.gameUI.objectiveToggles.gameObject);
					}
				} else {
					if (optZoning)
						Backbone.instance.gameUI.windowManager.FadeInWindows();
					else {
						UITransitions.FadeIn(Backbone.instance.gameUI.windowManager.gameObject);
						UITransitions.FadeIn(Backbone.instance.gameUI.objectiveToggles.gameObject);
					}
				}
			});
		});
	}

	internal bool IsCurrentZone(int currentZoneUID)
	{
		return currentZone != null && currentZone.uid == currentZoneUID;
	}

	internal void SetCurrentZone(Zone z)
	{
		currentZone = z;
		UpdateCurrentZoneHighlights();
	}

	internal void HideSingleZone(Zone zone)
	{
		// The whole zones mesh is cleared, but only if this zone is the last one shown singly.
		if (singleHighlightZone == zone)
			currentZonesMesh.Clear();
	}

	/// <summary>
	/// Replaces the zones mesh with this one zone at full alpha, drawing directly without going
	/// through the model or render thread.
	/// </summary>
	internal void HighlightSingleZone(Zone zone)
	{
		singleHighlightZone = zone;

		currentZonesMesh.StartMesh();

		Color color = zone.GetColor().SetAlpha(1.0f);
		foreach (Coord square in zone.coords)
			currentZonesMesh.AddSquare(square, SquareWidth, SquareHeight, color);

		currentZonesMesh.FinishMesh();
	}
}
