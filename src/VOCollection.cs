using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws many VisualObjects of one kind together instead of one mesh each. An object is drawn in
/// up to three passes (its own look, an outline, greyed out); it keeps its slot in each pass in
/// VisualObject.myInfos, indexed by pass, so joining and leaving a pass take constant time.
/// </summary>
public class VOCollection : MonoBehaviour
{
	protected const int DrawPass = 0;
	protected const int HighlightPass = 1;
	protected const int DesaturatedPass = 2;

	/// <summary>
	/// An object's slot in one pass: where it is in the pass's list, the outline it is drawn with
	/// (highlight pass), and the materials it is drawn with instead of the collection's own (fade
	/// copies), if any.
	/// </summary>
	public class Info
	{
		public int index;
		public int outline;
		public Material[] materials;
	}

	readonly List<VisualObject>[] passes = { new List<VisualObject>(), new List<VisualObject>(), new List<VisualObject>() };

	protected Info AddToPass(VisualObject vo, int pass)
	{
		Info info = vo.myInfos[pass];
		if (info == null) {
			info = new Info { index = passes[pass].Count };
			vo.myInfos[pass] = info;
			passes[pass].Add(vo);
		}
		return info;
	}

	/// <summary>
	/// The last object of the pass takes the freed slot.
	/// </summary>
	protected void RemoveFromPass(VisualObject vo, int pass)
	{
		Info info = vo.myInfos[pass];
		if (info == null) {
			return;
		}
		List<VisualObject> list = passes[pass];
		VisualObject last = list[list.Count - 1];
		list[info.index] = last;
		last.myInfos[pass].index = info.index;
		list.RemoveAt(list.Count - 1);
		vo.myInfos[pass] = null;
	}

	protected void ClearPasses()
	{
		for (int pass = 0; pass < passes.Length; pass++) {
			foreach (VisualObject vo in passes[pass]) {
				if (vo != null) {
					vo.myInfos[pass] = null;
				}
			}
			passes[pass].Clear();
		}
	}
}
