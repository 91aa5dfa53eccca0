/*
 * Draws and manages the animated pipe lines between objects and lets the player pick a connection
 * target for one chosen object. SetStartObjectAndTool must run first: it anchors the main line at
 * the chosen object and, on the model thread, finds and highlights every object in pump range that
 * the chosen object can connect to. While hovering, each raycast hit is checked on the model
 * thread and the result is drawn on the render thread, so the line snaps to a valid target or
 * follows the mouse. A left click connects, and a right click cancels and hands the object back to
 * the tool it came from. Lines for existing links are kept per source object in otherLines and
 * animated by UpdateLines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Vectrosity;

// Manages adding/deleting/resetting links between pipes.
public class PipeConnectorTool : MouseTool {
	private static PipeConnectorTool _instance;
	/// <summary>
	/// Lazily created singleton; the private constructor leaves this property as the only way to
	/// get the tool.
	/// </summary>
	public static PipeConnectorTool instance {
		get {
			if (_instance == null) {
				_instance = new PipeConnectorTool();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Key passed to ModelThread.Do and RenderThread.Do in DoHighlight, so hover jobs are tagged
	/// under one name.
	/// </summary>
	private static string PIPE_TOOL = "PIPE__CONNECTOR_TOOL";

	Vector3 startPos;

	public ObjectData currentObject;

	MouseTool returnTool;

	/// <summary>
	/// LineHeight is both the vertical lift above an object's centre and the height used for the
	/// mouse's world point, so both ends of the main line sit on one plane.
	/// </summary>
	private static float LineHeight = 0.7f;
	private static float Thickness = 15f;
	private static Vector3 LineHeightVector = new Vector3(0.0f, LineHeight, 0.0f);

	VectorLine mainLine;

	/// <summary>
	/// Lines for existing links, keyed by the object passed as the first argument to
	/// DrawLineBetween.
	/// </summary>
	AutoDictionary<object, HashSet<VectorLine>> otherLines = new AutoDictionary<object, HashSet<VectorLine>>();

	VisualObject currentlyHovering;

	private PipeConnectorTool() {
	}

	public void SetStartObjectAndTool(ObjectData o, MouseTool returnTool) {
		this.returnTool = returnTool;
		currentObject = o;

		// Anchor is position plus center plus the 0.7 lift, the same formula used for every line
		// endpoint in this class.
		startPos = currentObject.Get<Vector3>(Events.GetPosition) + currentObject.Get<Vector3>(Events.GetCenter) + LineHeightVector;

		if (mainLine != null) {
			VectorLine.Destroy(ref mainLine);
		}

		// Both points start at the anchor, giving a zero-length line until DoHighlight moves the
		// far end.
		mainLine = new VectorLine("MainLine", new List<Vector3> { startPos, startPos }, Thickness);
		mainLine.textureScale = 1.0f;
		mainLine.textureOffset = 0.0f;
		mainLine.endCap = o.Get<string>(Events.GetLineType);
		mainLine.layer = LayerMask.NameToLayer(PipeLayer);

		ObjectData cachedObject = currentObject;
		// Candidate search runs on the model thread; currentObject is copied first so the lambda
		// keeps using this object even if the field changes before it runs.
		ModelThread.Do(() => {
			otherHighlights.Clear();

			var targets = cachedObject.map.GetCoords('x');
			var validTargets = Coord.GetCoordsWithinRange(
				targets,
				cachedObject.Get<Coord>(Events.GetPositionCoord),
				cachedObject.Get<int>(Events.GetPumpRange)
			);

			// Pooled sets go back to the pool as soon as they are read; validTargets is returned
			// only after the loop has finished with it.
			targets.ReturnToHashSetPool();

			foreach(var target in validTargets) {
				ObjectData targetObject = ModelThread.model.GetImmobileObjectAtCoord(target);
				if (targetObject != null) {
					if (cachedObject.Get<ObjectData, bool>(Events.CanConnectTo, targetObject)) {
						if (targetObject.GetVisualObject() != null) {
							otherHighlights.Add(targetObject.GetVisualObject());
						}
					}
				}
			}

			validTargets.ReturnToHashSetPool();

			HighlightOthers();
		});
	}

	HashSet<VisualObject> otherHighlights = new HashSet<VisualObject>();
	private string PipeLayer = "Default";

	private void HighlightOthers() {
		RenderThread.Do(() => {
			foreach (VisualObject v in otherHighlights) {
				// Candidates get highlight level 1; the hovered target is raised to level 0 by
				// Highlight.
				Backbone.instance.gameUI.highlightManager.AddHighlight(v, false, 1);
			}
		});
	}

	public override void WhileHovering(Vector2 mousePos) {
		DoHighlight(mousePos);
		AnimateLine(mainLine);
	}

	public void DoHighlight(Vector2 mousePos) {
		// With no raycast hit, everything happens right away on the calling thread; with a hit,
		// the check hops to the model thread and the drawing back to the render thread.
		VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(mousePos);

		if (selectVO != null) {
			ModelThread.Do(PIPE_TOOL, () => {
				ObjectData o = selectVO.GetAssignedObjectData();
				if (o == null) {
					return;
				}

				ObjectData cachedObject = currentObject;
				bool canConnect = CanConnect(cachedObject, o);
	
				RenderThread.Do(PIPE_TOOL, () => {
					// By the time this render job runs the tool may have been switched, so stale
					// jobs are dropped instead of redrawing a destroyed line.
					if (Backbone.instance.control.currentTool != this) {
						return;
					}

					Vector3 endPos;
					if (o != null && canConnect) {
						endPos = o.Get<Vector3>(Events.GetPosition) + o.Get<Vector3>(Events.GetCenter) + LineHeightVector;
						Highlight(selectVO);
					} else {
						ResetHoverHighlight();
						endPos = GetPositionForMousePos(mousePos);
					}

					DrawMainLine(startPos, endPos);
				});
			});
		} else {
			ResetHoverHighlight();
			Vector3 endPos = GetPositionForMousePos(mousePos);
			DrawMainLine(startPos, endPos);
		}
	}

	public static bool CanConnect(ObjectData cachedObject, ObjectData o) {
		// Short-circuit order matters: the chosen object is null-checked and must be alive before
		// any event is sent to it. The distance test compares the target's 'x' and '.' world
		// coords with the source's 'x' coords against the source's pump range.
		return (cachedObject != null)
			&& cachedObject.isAlive
			&& cachedObject.Get<ObjectData, bool>(Events.CanConnectTo, o)
			&& o.isAlive
			&& o.map.CycleWorldCoords('x', '.').GetShortestDistanceTo(cachedObject.map.CycleWorldCoords('x')) <= cachedObject.Get<int>(Events.GetPumpRange)
			;
	}

	private void Highlight(VisualObject selectVO) {
		// Highlighting only changes when the hovered object changes, so repeated hover frames over
		// one object do no work.
		if (currentlyHovering != selectVO) {
			if (currentlyHovering != null) {
				Backbone.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, false);
			}
			currentlyHovering = selectVO;
			Backbone.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, false, 0);

			SetCurrentObjectHighlight(0);
		}
	}

	private void SetCurrentObjectHighlight(int n) {
		if (currentObject == null) {
			Debug.LogException(new Exception("Error: currentObject is null, but it shouldn't be."));
			return;
		}
		var go = currentObject.GetVisualObject();
		if (go != null) {
			// Removed before being re-added so that only the new level is applied.
			Backbone.instance.gameUI.highlightManager.RemoveHighlight(go, false);
			Backbone.instance.gameUI.highlightManager.AddHighlight(go, true, n);
		}
	}

	private void ResetHoverHighlight() {
		if (currentlyHovering != null) {
			Backbone.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, false);
			// The previously hovered object drops back to candidate level 1 rather than losing its
			// highlight.
			Backbone.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, false, 1);
			currentlyHovering = null;
		}
		// The chosen object is set to level 1 only while candidates exist; with none, it keeps
		// whatever level it had.
		if (otherHighlights.Count > 0) {
			SetCurrentObjectHighlight(1);
		}
	}

	private void ResetOtherHighlights() {
		foreach (VisualObject v in otherHighlights) {
			Backbone.instance.gameUI.highlightManager.RemoveHighlight(v, false);
		}
		otherHighlights.Clear();

		RemoveCurrentObjectHighlight();

		// Also clears the game bar context text.
		Backbone.instance.gameUI.gameBar.Context(string.Empty);
	}

	private void RemoveCurrentObjectHighlight() {
		if (currentObject != null) {
			var go = currentObject.GetVisualObject();
			if (go != null) {
				Backbone.instance.gameUI.highlightManager.RemoveHighlight(go, false);
			}
		}
	}

	public override void OnClick(PointerEventData eventData) {
		if (Backbone.instance.control.IsToolLocked()) {
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Right) {
			// Cancelling undoes how the object was started: an object coming from PlaceTool is
			// deleted, and one from CarryTool goes back into the hand.
			ModelThread.Do(() => {
				if (returnTool == PlaceTool.instance) {
					var cachedObject = currentObject;

					DeleteTool.instance.ManualDeleteModelThread(cachedObject);
				} else if (returnTool == CarryTool.instance) {
					var cachedObject = currentObject;

					ModelThread.model.playerData.handData.AddObjectToHand(cachedObject, NoTool.instance);
				}

				currentObject = null;
			});
			// The tool switch happens right away on this thread and does not wait for the model
			// job above.
			if (returnTool != CarryTool.instance && returnTool != NoTool.instance) {
				Backbone.instance.control.currentTool = returnTool;
			} else {
				Backbone.instance.control.currentTool = NoTool.instance;
			}
		} else if (eventData.button == PointerEventData.InputButton.Left) {
			VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(eventData.position);
	
			if (selectVO != null) {
				ModelThread.Do(() => {
					ObjectData target = selectVO.GetAssignedObjectData();
					var cachedObject = currentObject;
					bool canConnect = CanConnect(cachedObject, target);

					if (target != null && canConnect) {
						cachedObject.Do<ObjectData>(Events.ConnectTo, target);
						// A successful link plays a sound and returns to the previous tool on the
						// render thread; a failed check leaves this tool active.
						RenderThread.Do(() => {
							Backbone.instance.PlaySound(SoundData.Create("connect_tool"));

							Backbone.instance.control.currentTool = returnTool;
						});
					}
				});
			}
		}
	}

	private Vector3 GetPositionForMousePos(Vector2 mousePos) {
		return Backbone.instance.control.CalculateWorldPosition(mousePos, LineHeight);
	}

	public override void OnDeselectTool() {
		// Hover reset runs first because it can re-add highlights (hovered object and chosen
		// object at level 1), which ResetOtherHighlights then removes.
		ResetHoverHighlight();
		ResetOtherHighlights();
		VectorLine.Destroy(ref mainLine);
		Backbone.instance.worldUI.SetBubblesInteractable(true);
	}

	public override void OnSelectTool() {
		Backbone.instance.worldUI.SetBubblesInteractable(false);
	}

	public void DrawLineBetween(ObjectData a, ObjectData b, bool reverse = false) {
		if (a == null || b == null) {
			Debug.LogException(new Exception("Tried to draw line, but a or b was null"));
			return;
		}
		Vector3 start = a.Get<Vector3>(Events.GetPosition) + a.Get<Vector3>(Events.GetCenter) + LineHeightVector;
		Vector3 end = b.Get<Vector3>(Events.GetPosition) + b.Get<Vector3>(Events.GetCenter) + LineHeightVector;

		// reverse only swaps the point order, which flips the direction the animated texture
		// flows; the end cap still comes from a.
		VectorLine line = new VectorLine("OtherLine", reverse ? new List<Vector3> { end, start } : new List<Vector3> { start, end }, Thickness);
		line.textureScale = 1.0f;
		line.textureOffset = 0.0f;
		line.endCap = a.Get<string>(Events.GetLineType);
		line.layer = LayerMask.NameToLayer(PipeLayer);
		line.Draw3DAuto();

		// Stored under a only, so RemoveLineAssociatedWith(b) does not remove this line.
		otherLines[a].Add(line);
	}

	internal void RemoveLineAssociatedWith(ObjectData o) {
		foreach (VectorLine l in otherLines[o]) {
			// A foreach variable cannot be passed by ref, so each line is copied to a local for
			// VectorLine.Destroy.
			VectorLine ll = l;
			VectorLine.Destroy(ref ll);
		}
		otherLines.Remove(o);
	}

	internal void RemoveAllLines() {
		foreach (HashSet<VectorLine> lines in otherLines.Values) {
			foreach (VectorLine l in lines) {
				VectorLine ll = l;
				VectorLine.Destroy(ref ll);
			}
		}
		otherLines.Clear();
	}

	private void DrawMainLine(Vector3 startPos, Vector3 endPos) {
		// DrawMainLine can be called after OnDeselectTool has destroyed the line, and then does
		// nothing.
		if (mainLine == null) {
			return;
		}

		mainLine.points3 = new List<Vector3>{ startPos, endPos };
		mainLine.Draw3DAuto();
	}

	public void UpdateLines() {
		foreach (var k in otherLines.Keys) {
			foreach (VectorLine l in otherLines[k]) {
				AnimateLine(l);
			}
		}
	}

	private void AnimateLine(VectorLine l) {
		if (l != null) {
			// Shifts the texture by 0.85 per second. C# % keeps the sign of the dividend, so the
			// offset stays within (-1, 0]: for example -0.95 with deltaTime 0.1 gives -1.035 % 1 =
			// -0.035.
			l.textureOffset = (l.textureOffset - (0.85f * Time.deltaTime)) % 1;
		}
	}
}
