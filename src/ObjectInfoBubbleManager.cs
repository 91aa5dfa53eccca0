using System;
using System.Collections.Generic;
using UnityEngine;
using InfoBubbleComponents;

/// <summary>
/// The bubbles over one object. Its components are chosen once, from the object's specs; each
/// evaluation (model thread) lets them decide which bubbles the object needs, and they put those
/// up with GetInfoBubble and take them down with RemoveType on the render thread, keyed in the
/// shared infoBubbleByKey.
/// </summary>
public class ObjectInfoBubbleManager {
	ObjectData o;
	InfoBubbleManager infoBubbleManager;
	Dictionary<string, InfoBubble> infoBubbleByKey = new Dictionary<string, InfoBubble>();
	public List<AbstractInfoBubbleComponent> components = new List<AbstractInfoBubbleComponent>();

	public ObjectInfoBubbleManager(ObjectData o, InfoBubbleManager infoBubbleManager) {
		this.o = o;
		this.infoBubbleManager = infoBubbleManager;
		ObjectSpec spec = o.GetSpec();
		if (o.HasSpec(InfoBubbleComponents.Tank.specName)) {
			components.Add(new InfoBubbleComponents.Tank(infoBubbleByKey, this));
		} else if (o.HasSpec(PointGenerator.specName)) {
			// A tank shows points through its own component, which also brings them up for a held
			// animal; both on one object would take turns removing each other's bubble.
			components.Add(new PointGenerator(infoBubbleByKey, this));
		}
		// Only an object with access cells ('c' in its map) can be out of reach.
		if (o.HasSpec(Accessible.specName) && spec.map != null && spec.map.CanBeInaccessible()) {
			components.Add(new Accessible(infoBubbleByKey, this));
		}
		if (o.HasSpec(ChemistryAccessBlocked.specName)) {
			components.Add(new ChemistryAccessBlocked(infoBubbleByKey, this));
		}
		if (o.HasSpec(InfoBubbleComponents.ItemBox.specName)) {
			components.Add(new InfoBubbleComponents.ItemBox(infoBubbleByKey, this));
		}
		if (o.HasOneOfSpec(Pumped.specNames)) {
			components.Add(new Pumped(infoBubbleByKey, this));
		}
		if (o.HasSpec(InfoBubbleComponents.Guest.specName)) {
			components.Add(new InfoBubbleComponents.Guest(infoBubbleByKey, this));
		}
	}

	/// <summary>
	/// Model thread. An object out of the game world (in the hand, say) shows no bubbles.
	/// </summary>
	public void EvaluateRequiredBubbles() {
		if (!o.inGameWorld) {
			RenderThread.Do(RemoveAll);
			return;
		}
		foreach (AbstractInfoBubbleComponent component in components) {
			try {
				component.EvaluateRequiredBubbles(o);
			} catch (Exception e) {
				Debug.LogException(new Exception("Error evaluating the {0} bubbles of {1}".Insert(component.GetType().Name, o.name), e));
			}
		}
	}

	/// <summary>
	/// Render thread. A new bubble over this object, named after its type; see InfoBubble.Set for
	/// priority.
	/// </summary>
	public InfoBubble GetInfoBubble(string type, bool priority = false) {
		InfoBubble bubble = infoBubbleManager.GetBubble(o, priority);
		bubble.name = type;
		return bubble;
	}

	/// <summary>
	/// Render thread. The bubble fades out over delay seconds; its key is free again at once.
	/// </summary>
	public void RemoveType(string type, float delay = 0f) {
		InfoBubble bubble;
		if (infoBubbleByKey.TryGetValue(type, out bubble)) {
			infoBubbleByKey.Remove(type);
			infoBubbleManager.RemoveBubble(bubble, delay);
		}
	}

	public void RemoveAll() {
		foreach (InfoBubble bubble in infoBubbleByKey.Values) {
			infoBubbleManager.RemoveBubble(bubble, 0f);
		}
		infoBubbleByKey.Clear();
	}
}
