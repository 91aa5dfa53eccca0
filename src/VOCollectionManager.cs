/*
 * Keeps one shared HighlightableVOCollection per collection name taken from a spec's fbx data,
 * creating it on first request and reusing it afterwards. A collection's shadow detail level comes
 * from the first spec that creates it. Clear destroys every cached collection object, and
 * ShadowSettingUpdated passes the setting change to each one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class VOCollectionManager
{
	Dictionary<string , HighlightableVOCollection> collections = new Dictionary<string,HighlightableVOCollection> ();

	public HighlightableVOCollection GetCollection (ObjectSpec spec)
	{
		string name = spec.fbx.voCollection;
		// A spec with no collection name gets no collection, and nothing is cached for it.
		if (name == null) {
			return null;
		}
		HighlightableVOCollection col;
		if (collections.TryGetValue (name, out col)) {
			return col;
		}
		GameObject colObj = new GameObject (name + "_voCollection");
		col = colObj.AddComponent<HighlightableVOCollection> ();
		// Only the spec that creates the collection sets its shadow level; later specs with the
		// same name reuse it unchanged.
		col.SetShadowDetailLevel (spec.fbx.shadowDetailLevel);
		collections [name] = col;
		return col;
	}

	internal void Clear ()
	{
		foreach (HighlightableVOCollection col in collections.Values) {
			col.ClearEverything ();
			UnityEngine.Object.Destroy (col.gameObject);
		}
		collections.Clear ();
	}

	internal void ShadowSettingUpdated ()
	{
		foreach (HighlightableVOCollection col in collections.Values) {
			col.ShadowSettingUpdated();
		}
	}
}
