/*
 * Draws debug views of model and pathfinding state as highlight objects and floating texts in the
 * world. Each highlight comes from GetPrefab and each text from PlotText, and both are tracked so
 * that ResetHighlights can recycle them all and ResetTexts only the texts. Some views read the
 * model on the model thread and hand a copy to a render-thread callback; others read
 * ModelThread.model directly on the calling thread. Mouse-driven views round the mouse world x and
 * z to a grid coord.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

public class VisualDebugger
{
	bool showReservedCoords;
	/// <summary>
	/// Guest whose sector visit counts are drawn; set to 0 once that object can no longer be found.
	/// </summary>
	public int guestUID;
	int timer;
	/// <summary>
	/// Every object from GetPrefab lands here so ResetHighlights can recycle it once.
	/// </summary>
	HashSet<VisualObject> occupyHighlights = new HashSet<VisualObject> ();
	/// <summary>
	/// Texts from PlotText; ResetTexts returns them to the float text manager's pool.
	/// </summary>
	HashSet<FloatText> floatTexts = new HashSet<FloatText>();

	internal void Update ()
	{
	}

	void DrawSectorVisitCounts ()
	{
		// The model is read on the model thread, and only the CloneDictionary result is handed to
		// the render thread for drawing.
		ModelThread.Do (() => {
			ObjectData guestObj = ModelThread.model.GetObjectByUID (guestUID);
			if (guestObj == null) {
				guestUID = 0;
				RenderThread.Do (() => {
					ResetTexts ();
				});
				return;
			}
			var svc = guestObj.free.move.sectorVisitCounts.CloneDictionary ();
			RenderThread.Do (() => {
				ResetTexts ();
				foreach (string sectorKey in svc.Keys) {
					int[] sides = Sector.GetTopLeftBottomRight (sectorKey);
					// Averages indices 1 and 3 for x and 0 and 2 for z. Example sides {2, 10, 6,
					// 20} put the text at x 15, z 4.
					Vector3 pos = new Vector3 ((sides [1] + sides [3]) / 2f, 0f, (sides [0] + sides [2]) / 2f);
					PlotText (pos, svc [sectorKey].ToString ());
				}
			});
		});
	}

	void DebugFloorGrid ()
	{
		ResetHighlights ();
		ulong[,] array = ModelThread.model.pathfinding.grid.GetBitArray ();
		for (int i = 0; i < array.GetLength (0); i++) {
			for (int j = 0; j < array.GetLength (1); j++) {
				// Cells whose whole value is zero are highlighted; array indices are offset by
				// minCoord, so [0,0] draws at minCoord.
				if (array [i, j] == 0L) {
					PlotCoord (new Coord (i, j) + ModelThread.model.pathfinding.grid.minCoord, "occupiedHighlight");
				}
			}
		}
	}

	void PrintHeight ()
	{
		ResetTexts ();
		Vector3 v = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int m = Mathf.RoundToInt (v.x);
		int n = Mathf.RoundToInt (v.z);
		List<int> heights = ListPool<int>.GetList ();
		// Covers a 10 by 10 window from m-5 to m+4 around the mouse. The pooled list is cleared
		// after each cell so each text shows only that cell's heights.
		for (int i = m - 5; i < m + 5; i++) {
			for (int j = n - 5; j < n + 5; j++) {
				ModelThread.model.pathfinding.grid.AddOpenHeightsToList (i, j, heights);
				PlotText (new Coord (i, j), heights.PrintArray ());
				heights.Clear ();
			}
		}
		heights.ReturnToListPool ();
	}

	void PrintLayerOccupancy ()
	{
		ResetTexts ();
		Vector3 v = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int m = Mathf.RoundToInt (v.x);
		int n = Mathf.RoundToInt (v.z);
		List<int> layers = ListPool<int>.GetList ();
		for (int i = m - 5; i < m + 5; i++) {
			for (int j = n - 5; j < n + 5; j++) {
				// Checks layers -1, 0 and 1; a cell with immobile objects on layers 0 and 1 shows
				// just those two.
				for (int k = -1; k <= 1; k++) {
					if (ModelThread.model.GetImmobileObjectAtCoord (new Coord (i, j), k) != null) {
						layers.Add (k);
					}
				}
				PlotText (new Coord (i, j), layers.PrintArray ());
				layers.Clear ();
			}
		}
		layers.ReturnToListPool ();
	}

	void PrintLayerOccupancyEdges ()
	{
		ResetTexts ();
		Vector3 v = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int m = Mathf.RoundToInt (v.x);
		int n = Mathf.RoundToInt (v.z);
		List<int> layers = ListPool<int>.GetList ();
		for (int i = m - 5; i < m + 5; i++) {
			for (int j = n - 5; j < n + 5; j++) {
				for (int k = -1; k <= 1; k++) {
					// Same window as PrintLayerOccupancy, but tests the edge at angle 0 of each
					// cell.
					if (ModelThread.model.GetImmobileObjectAtEdge (new CoordAngle (i, j, 0), k) != null) {
						layers.Add (k);
					}
				}
				PlotText (new Coord (i, j), layers.PrintArray ());
				layers.Clear ();
			}
		}
		layers.ReturnToListPool ();
	}

	void PrintCoord ()
	{
		Vector3 v = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int x = Mathf.RoundToInt (v.x);
		int z = Mathf.RoundToInt (v.z);
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow ("({0},{1})".Insert (x, z), this, false);
	}

	void DebugReservedCoords ()
	{
		ModelThread.Do (delegate {
			// Every step of the chain is checked because this runs whenever the model thread gets
			// to it.
			if (ModelThread.model != null && ModelThread.model.pathfinding != null && ModelThread.model.pathfinding.reservedTargetCoords != null) {
				// The reserved map is copied on the model thread so that the render callback
				// iterates its own dictionary; each reservation is tagged with the reserving
				// object's name.
				Dictionary<CoordHeight , ObjectData> set = new Dictionary<CoordHeight, ObjectData> (ModelThread.model.pathfinding.reservedTargetCoords);
				RenderThread.Do (delegate {
					ResetHighlights ();
					foreach (CoordHeight coord in set.Keys) {
						PlotCoord (coord.coord, coord.height, "reservedHighlight", set [coord].name);
					}
				});
			}
		});
	}

	internal void PrintPathfind (MoveData.Pathfind pathfind)
	{
		// The path is copied into a queue before drawing is deferred to the render thread.
		Queue<CoordHeight> q = new Queue<CoordHeight> (pathfind.path);
		RenderThread.Do (delegate {
			ResetHighlights ();
			foreach (CoordHeight coord in q) {
				PlotCoord (coord.coord, coord.height, "reservedHighlight");
			}
		});
	}

	void DebugSectorMapRays ()
	{
		ResetHighlights ();
		SectorMap map = ModelThread.model.pathfinding.sectorMap;
		// Max bounds are exclusive; cells carrying bit 21 get a marker at 90 degrees, bit 22 at 0
		// degrees.
		for (int i = map.minM; i < map.maxM; i++) {
			for (int j = map.minN; j < map.maxN; j++) {
				if (map.grid.ContainsFlag (i, j, 1UL << 21)) {
					PlotEdge (new Coord (i, j), "edgeSector", 90);
				}
				if (map.grid.ContainsFlag (i, j, 1UL << 22)) {
					PlotEdge (new Coord (i, j), "edgeSector", 0);
				}
			}
		}
	}

	/// <summary>
	/// Height where the next DebugSectorMap search starts, so repeated calls at one spot move on to
	/// other sectors.
	/// </summary>
	int lastHeight = -3;

	void DebugSectorMap ()
	{
		ResetHighlights ();
		SectorMap map = ModelThread.model.pathfinding.sectorMap;
		Vector3 v = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		int m = Mathf.RoundToInt (v.x);
		int n = Mathf.RoundToInt (v.z);
		Sector s = null;
		// Scans upward from lastHeight to 10 and stores (i+1)%10 on a hit. Example: start -3, hit
		// at 2, next start 3. If it reaches 10 without a hit, it rescans from -6 to 10.
		for (int i = lastHeight; i <= 10; i++) {
			s = map.GetSectorForCoord (new Coord (m, n), i);
			if (s != null) {
				lastHeight = (i + 1) % 10;
				break;
			}
			if (i >= 10) {
				for (int j = -6; j <= 10; j++) {
					s = map.GetSectorForCoord (new Coord (m, n), j);
					if (s != null) {
						lastHeight = (j + 1) % 10;
						break;
					}
				}
				break;
			}
		}
		if (s != null) {
			for (int x = s.left; x <= s.right; x++) {
				for (int z = s.top; z <= s.bottom; z++) {
					PlotCoord (x, z, s.height, "occupiedHighlight");
				}
			}
			foreach (Sector adj in s.adjacents.Keys) {
				Debug.Log ("s.adjacents[adj] = " + s.adjacents [adj]);
				// Each adjacent sector is drawn adjacents[adj] + 1 times; a value of 2 gives 3
				// copies.
				for (int r = -1; r < s.adjacents [adj]; r++) {
					for (int x = adj.left; x <= adj.right; x++) {
						for (int z = adj.top; z <= adj.bottom; z++) {
							PlotCoord (x, z, adj.height, "rangeSquare");
						}
					}
				}
			}
			Debug.Log ("Sector " + s.ToString () + " has " + s.adjacents.Count + " adjacent sectors.");
		}
	}

	void DebugEdgeMap ()
	{
		ModelThread.Do (delegate {
			// The grid is cloned on the model thread and drawn from the clone on the render
			// thread.
			Grid edgeMap = ModelThread.model.pathfinding.grid.Clone ();
			RenderThread.Do (delegate {
				ResetHighlights ();
				for (int i = edgeMap.minCoord.m; i < edgeMap.minCoord.m + edgeMap.GetMLength (); i++) {
					for (int j = edgeMap.minCoord.n; j < edgeMap.minCoord.n + edgeMap.GetNLength (); j++) {
						if (edgeMap.ContainsFlag (i, j, 524284UL) == false) {
							PlotEdge (new Coord (i, j), "emptyHighlight", 90);
						}
						// Each cell runs one chain for the 90 degree edge and one for the 0 degree
						// edge. Within a chain only the first matching flag is drawn, so blocked
						// outranks one-way, staff and sector markers. The ±2.1 variants draw the
						// marker raised or lowered.
						if (edgeMap.ContainsFlag (i, j, (1UL << 23) | (1UL << 25) | (1UL << 26))) {
							PlotEdge (new Coord (i, j), "edgeBlocked", 90);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 37)) {
							PlotEdge (new Coord (i, j), "oneWayPos", 90);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 38)) {
							PlotEdge (new Coord (i, j), "oneWayNeg", 90);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 19)) {
							PlotEdge (new Coord (i, j), "edgeStaff", 90);
						} else if (edgeMap.ContainsFlag (i, j, (1UL << 29) | (1UL << 30))) {
							PlotEdge (new Coord (i, j), 2.1f, "edgeBlocked", 90);
						} else if (edgeMap.ContainsFlag (i, j, (1UL << 33) | (1UL << 34))) {
							PlotEdge (new Coord (i, j), -2.1f, "edgeBlocked", 90);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 21)) {
							PlotEdge (new Coord (i, j), "edgeSector", 90);
						}
						if (edgeMap.ContainsFlag (i, j, (1UL << 24) | (1UL << 27) | (1UL << 28))) {
							PlotEdge (new Coord (i, j), "edgeBlocked", 0);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 39)) {
							PlotEdge (new Coord (i, j), "oneWayPos", 0);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 40)) {
							PlotEdge (new Coord (i, j), "oneWayNeg", 0);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 20)) {
							PlotEdge (new Coord (i, j), "edgeStaff", 0);
						} else if (edgeMap.ContainsFlag (i, j, (1UL << 31) | (1UL << 32))) {
							PlotEdge (new Coord (i, j), 2.1f, "edgeBlocked", 0);
						} else if (edgeMap.ContainsFlag (i, j, (1UL << 35) | (1UL << 36))) {
							PlotEdge (new Coord (i, j), -2.1f, "edgeBlocked", 0);
						} else if (edgeMap.ContainsFlag (i, j, 1UL << 22)) {
							PlotEdge (new Coord (i, j), "edgeSector", 0);
						}
					}
				}
			});
		});
	}

	//######################################### DEBUG SPAWNING ###############################################

	public void PlotCoord (Coord c, string prefab, string tag = null)
	{
		VisualObject v = GetPrefab (prefab);
		// Ground level; the tag, if any, is stored in debugString.
		v.transform.position = new Vector3 (c.m, 0f, c.n);
		if (tag != null) {
			v.debugString = tag;
		}
	}

	public void PlotCoord (Coord c, int height, string prefab, string tag = null)
	{
		VisualObject v = GetPrefab (prefab);
		// Height is scaled by 0.35 as VOManager does, so height 4 sits at y 1.4.
		v.transform.position = new Vector3 (c.m, height * 0.35f, c.n);
		if (tag != null) {
			v.debugString = tag;
		}
	}

	public void PlotCoord (int m, int n, string prefab)
	{
		Component comp = GetPrefab (prefab);
		comp.transform.position = new Vector3 (m, 0f, n);
	}

	public void PlotCoord (int m, int n, int height, string prefab)
	{
		Component comp = GetPrefab (prefab);
		comp.transform.position = new Vector3 (m, height * 0.35f, n);
	}

	public void PlotEdge (Coord c, string prefab, int angle)
	{
		Component comp = GetPrefab (prefab);
		comp.transform.position = new Vector3 (c.m, 0f, c.n);
		comp.transform.eulerAngles = new Vector3 (0f, angle, 0f);
	}

	void PlotEdge (Coord c, float height, string prefab, int angle)
	{
		Component comp = GetPrefab (prefab);
		// Unlike the PlotCoord overloads, height here is a raw world y with no scaling.
		comp.transform.position = new Vector3 (c.m, height, c.n);
		comp.transform.eulerAngles = new Vector3 (0f, angle, 0f);
	}

	void PlotText (Coord center, string v)
	{
		PlotText (center.ToVector (), v);
	}

	void PlotText (Vector3 center, string v)
	{
		FloatText ft = SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.CreateFloatText ();
		ft.Text (v);
		ft.Color (Color.black);
		// The text is lifted 0.3 above the point, parented under the manager and turned to the
		// camera's angles so it faces the view.
		ft.transform.position = center + new Vector3 (0f, 0.3f, 0f);
		ft.transform.SetParent (SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.transform);
		ft.transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
		ft.transform.localScale = new Vector3 (0.7f, 0.7f, 0.7f);
		floatTexts.Add (ft);
	}

	/// <summary>
	/// Static, so it is shared by all instances. It holds the first clicked coord between two calls
	/// of PrintLineOfSight or PrintLineOfWalk.
	/// </summary>
	static Coord first;

	void PrintLineOfSight ()
	{
		Coord c = GetMouseCoord ();
		// Works over two calls: the first stores the coord and clears highlights, the second logs
		// the result and clears the stored coord.
		if (first == null) {
			first = c;
			ResetHighlights ();
			return;
		}
		Debug.LogWarning ("Viewable: " + ModelThread.model.pathfinding.IsViewableBetweenCoords (first, c, 'v', null).ToString ());
		first = null;
	}

	void PrintLineOfWalk ()
	{
		Coord c = GetMouseCoord ();
		if (first == null) {
			first = c;
			ResetHighlights ();
			return;
		}
		// Both ends use the lowest height at their coord.
		Debug.LogWarning ("Walkable: " + ModelThread.model.pathfinding.IsWalkableBetweenCoords (new CoordHeight (first, ModelThread.model.pathfinding.GetLowestHeight (first.m, first.n)), new CoordHeight (c, ModelThread.model.pathfinding.GetLowestHeight (c.m, c.n)), false).ToString ());
		first = null;
	}

	Coord GetMouseCoord ()
	{
		Vector3 v = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		return new Coord (Mathf.RoundToInt (v.x), Mathf.RoundToInt (v.z));
	}

	public void PlotPoint (Vector3 pos)
	{
		GetPrefab ("point").transform.position = pos;
	}

	VisualObject GetPrefab (string prefab)
	{
		// Looks up the spec by the given key and gets an instance from the game scene; tracking it
		// ties its lifetime to ResetHighlights.
		var vo = SingletonPrefab<Backbone>.instance.gameScene.GetInstance (SingletonPrefab<Backbone>.instance.store.allObjectSpecs [prefab]);
		occupyHighlights.Add (vo);
		return vo;
	}

	public void ResetHighlights ()
	{
		foreach (VisualObject vo in occupyHighlights) {
			vo.Recycle ();
		}
		occupyHighlights.Clear ();
		// Clearing highlights also clears texts, while ResetTexts alone leaves highlights in
		// place.
		ResetTexts ();
	}

	void ResetTexts ()
	{
		foreach (FloatText ft in floatTexts) {
			SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.textPool.ReturnToPool (ft);
		}
		floatTexts.Clear ();
	}

	void PrintPrestigeSummary ()
	{
		System.Text.StringBuilder b = new System.Text.StringBuilder ();
		int total = 0;
		foreach (var kvp in ModelThread.model.playerData.prestigeList.GetPrestigeByCategory()) {
			// Sums each category's prestige values, adds them to the total, then appends the guest
			// count and logs it all as one warning.
			b.Append("{0} : {1}\n".Insert (kvp.Key, kvp.Value.Sum (pd => pd.value)));
			total += kvp.Value.Sum (pd => pd.value);
		}
		b.Append("Total : {0}\n".Insert (total));
		b.Append("Guests : {0}".Insert (ModelThread.model.objects.Count (o => o.guest != null)));
		Debug.LogWarning (b);
	}
}
