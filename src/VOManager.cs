/*
 * Reuses a list of VisualObjects by slot across repeated passes so that redrawing avoids
 * recreating objects. Each GetVO or PlaceVO call fills the next slot, numbered by voCount. A slot
 * is reused when its object matches the spec; otherwise the object is recycled and replaced.
 * Finish must end each pass, recycling slots beyond those filled. Desaturation applies only when
 * an object is created.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VOManager
{
	/// <summary>
	/// Number of slots filled in the current pass; the next request uses index voCount.
	/// </summary>
	int voCount;
	List<VisualObject> vos = new List<VisualObject> ();
	bool desaturate;

	public VOManager (bool desaturated = false)
	{
		this.desaturate = desaturated;
	}

	public void Finish ()
	{
		// Trims from the end. Example: last pass 5 objects, this pass 3, so indices 4 and 3 are
		// recycled and the list keeps 3.
		while (vos.Count > voCount) {
			int i = vos.Count - 1;
			vos [i].Recycle ();
			vos.RemoveAt (i);
		}
		voCount = 0;
	}

	public VisualObject GetVO (ObjectData o)
	{
		return GetVO (o.GetSpec (), o, null, 0);
	}

	public VisualObject GetVO (ObjectSpec spec)
	{
		return GetVO (spec, null, null, 0);
	}

	VisualObject GetVO (ObjectSpec spec, ObjectData o, Coord c, int angle, float height = 0f)
	{
		VisualObject vo;
		if (vos.Count > voCount) {
			if (vos [voCount].Matches (spec)) {
				vo = vos [voCount];
				if (vo == null) {
					Debug.LogException (new Exception ("VO is somehow null"));
				}
				// A reused object is only repositioned, at the origin when there is no coord, with
				// height scaled by 0.35. It is not passed through the ObjectData edit events
				// again.
				vo.SetPositionAndAngles (c == null ? new Vector3 () : c.ToVector ().SetY (height * 0.35f), new Vector3 (0f, angle, 0f), true);
			} else {
				vos [voCount].Recycle ();
				vo = CreateVO (spec, o, c, angle, height);
				DesaturateIfApplicable (vo);
				vos [voCount] = vo;
			}
		} else {
			vo = CreateVO (spec, o, c, angle, height);
			DesaturateIfApplicable (vo);
			vos.Add (vo);
		}
		voCount++;
		return vo;
	}

	void DesaturateIfApplicable (VisualObject vo)
	{
		if (desaturate) {
			vo.SwitchToDesaturatedMaterials ();
			vo.boxCollider.enabled = false;
		}
	}

	public VisualObject PlaceVO (ObjectSpec spec, Coord coord, int angle = 0)
	{
		return GetVO (spec, null, coord, angle);
	}

	public VisualObject PlaceVO (ObjectSpec spec, CoordHeight ch, int angle = 0)
	{
		return GetVO (spec, null, ch.coord, angle, ch.height);
	}

	public VisualObject PlaceVO (ObjectSpec spec, Vector3 v, int angle = 0)
	{
		// Created through the coord path at (0,0) and then moved to the exact vector, so a reused
		// slot also ends at v.
		VisualObject vo = GetVO (spec, null, new Coord (0, 0), angle);
		vo.SetPosition (v);
		return vo;
	}

	VisualObject CreateVO (ObjectSpec spec, ObjectData o, Coord coord, int angle, float height = 0f)
	{
		VisualObject vo;
		if (coord == null) {
			vo = VisualObject.CreateVO (spec);
		} else {
			vo = VisualObject.CreateVOAt (spec, coord, angle, height);
		}
		// Edit and then post-edit events run only for objects built from ObjectData and only at
		// creation.
		if (o != null) {
			o.Do (Events.EditVisualObject, vo);
			o.Do (Events.PostEditVisualObject, vo);
		}
		return vo;
	}

	public void Clear ()
	{
		foreach (VisualObject vo in vos) {
			vo.Recycle ();
		}
		vos.Clear ();
		voCount = 0;
	}
}
