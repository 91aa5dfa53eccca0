using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The info bubbles over the objects of the game world (warnings, sizes, points, needs), with the
/// display settings of the top-right bar. Assign and Unassign (model thread) keep one
/// ObjectInfoBubbleManager per object that has bubble components; every frame a batch of them
/// (bubblesToUpdatePerTick, in turn) is evaluated on the model thread, and the bubbles showing
/// read their values again.
/// </summary>
public class InfoBubbleManager : UIObject {
	const string EvaluateActionId = "InfoBubbleManager.Evaluate";

	public bool warningsAlwaysOff;
	public bool sizeBubblesAlwaysOn;
	public bool pointBubblesAlwaysOn;
	public bool viewRateOn;
	public bool needsAlwaysOff;

	/// <summary>
	/// Model thread.
	/// </summary>
	Dictionary<ObjectData, ObjectInfoBubbleManager> managerByObject = new Dictionary<ObjectData, ObjectInfoBubbleManager>();
	List<ObjectInfoBubbleManager> managers = new List<ObjectInfoBubbleManager>();
	int nextToEvaluate;

	/// <summary>
	/// Render thread.
	/// </summary>
	ObjectPoolContainer bubblePool;
	List<InfoBubble> shownBubbles = new List<InfoBubble>();

	public override void CreateUI() {
		Add(out bubblePool).SetCreateMethod(CreateBubble).Finish();
	}

	InfoBubble CreateBubble() {
		InfoBubble bubble;
		Add(out bubble).Finish();
		return bubble;
	}

	/// <summary>
	/// Model thread.
	/// </summary>
	public void Assign(ObjectData o) {
		if (managerByObject.ContainsKey(o)) {
			return;
		}
		ObjectInfoBubbleManager manager = new ObjectInfoBubbleManager(o, this);
		if (manager.components.Count > 0) {
			managerByObject[o] = manager;
			managers.Add(manager);
		}
	}

	/// <summary>
	/// Model thread.
	/// </summary>
	public void Unassign(ObjectData o) {
		ObjectInfoBubbleManager manager;
		if (managerByObject.TryGetValue(o, out manager)) {
			managerByObject.Remove(o);
			managers.Remove(manager);
			RenderThread.Do(manager.RemoveAll);
		}
	}

	void EvaluateNext() {
		int count = Mathf.Min(Parameters.values.bubblesToUpdatePerTick, managers.Count);
		for (int i = 0; i < count; i++) {
			nextToEvaluate = (nextToEvaluate + 1) % managers.Count;
			managers[nextToEvaluate].EvaluateRequiredBubbles();
		}
	}

	public void UpdateValues() {
		ModelThread.Do(EvaluateActionId, EvaluateNext);
		foreach (InfoBubble bubble in shownBubbles) {
			try {
				bubble.UpdateValues();
			} catch (Exception) {
				// A getter reads the model while its thread changes it; the next frame reads again.
			}
		}
	}

	internal InfoBubble GetBubble(ObjectData o, bool priority) {
		InfoBubble bubble = bubblePool.GetInstance<InfoBubble>();
		bubble.Set(o, priority);
		shownBubbles.Add(bubble);
		backbone.worldUI.bubblePositioner.AssignBubble(bubble);
		return bubble;
	}

	internal void RemoveBubble(InfoBubble bubble, float delay) {
		shownBubbles.Remove(bubble);
		if (delay > 0f) {
			UITransitions.FadeOut(bubble.gameObject, delay, () => ReturnBubble(bubble));
		} else {
			ReturnBubble(bubble);
		}
	}

	void ReturnBubble(InfoBubble bubble) {
		if (backbone.gameUI != null) {
			backbone.gameUI.tooltip.HideTooltip(bubble);
		}
		backbone.worldUI.bubblePositioner.RemoveBubble(bubble);
		bubble.rectTransform.SetParent(rectTransform, false);
		bubblePool.ReturnToPool(bubble);
	}
}
