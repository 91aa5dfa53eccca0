using System;
using System.Collections.Generic;

/// <summary>
/// Shows a TaskBubble over the object of every task the game UI is given. Assign and Unassign
/// come from the model thread and are queued; each frame the queue is worked through in order,
/// with at most taskBubblesToAssignPerFrame new bubbles.
/// </summary>
public class TaskBubbleManager : UIObject {
	/// <summary>
	/// true to show the task, false to take it down.
	/// </summary>
	Queue<KeyValuePair<Tasking.Task, bool>> changes = new Queue<KeyValuePair<Tasking.Task, bool>>();

	Dictionary<Tasking.Task, TaskBubble> bubbleByTask = new Dictionary<Tasking.Task, TaskBubble>();
	ObjectPoolContainer bubblePool;

	public override void CreateUI() {
		Add(out bubblePool).SetCreateMethod(CreateBubble).Finish();
	}

	TaskBubble CreateBubble() {
		TaskBubble bubble;
		Add(out bubble).Finish();
		return bubble;
	}

	public void Assign(Tasking.Task task) {
		lock (changes) {
			changes.Enqueue(new KeyValuePair<Tasking.Task, bool>(task, true));
		}
	}

	public void Unassign(Tasking.Task task) {
		lock (changes) {
			changes.Enqueue(new KeyValuePair<Tasking.Task, bool>(task, false));
		}
	}

	public void UpdateValues() {
		int shown = 0;
		while (shown < Parameters.values.taskBubblesToAssignPerFrame) {
			KeyValuePair<Tasking.Task, bool> change;
			lock (changes) {
				if (changes.Count == 0) {
					break;
				}
				change = changes.Dequeue();
			}
			if (change.Value) {
				Show(change.Key);
				shown++;
			} else {
				Hide(change.Key);
			}
		}
		foreach (TaskBubble bubble in bubbleByTask.Values) {
			try {
				bubble.UpdateValues();
			} catch (Exception) {
				// The task is read while the model thread changes it; the next frame reads again.
			}
		}
	}

	/// <summary>
	/// A task equal to one showing (assigned again) takes over its bubble.
	/// </summary>
	void Show(Tasking.Task task) {
		TaskBubble bubble;
		if (bubbleByTask.TryGetValue(task, out bubble)) {
			bubbleByTask.Remove(task);
			bubble.task = task;
			bubbleByTask[task] = bubble;
			return;
		}
		bubble = bubblePool.GetInstance<TaskBubble>();
		bubble.SetTask(task);
		bubbleByTask[task] = bubble;
		backbone.worldUI.bubblePositioner.AssignBubble(bubble);
	}

	void Hide(Tasking.Task task) {
		TaskBubble bubble;
		if (bubbleByTask.TryGetValue(task, out bubble)) {
			bubbleByTask.Remove(task);
			if (backbone.gameUI != null) {
				backbone.gameUI.tooltip.HideTooltip(bubble);
			}
			backbone.worldUI.bubblePositioner.RemoveBubble(bubble);
			bubble.rectTransform.SetParent(rectTransform, false);
			bubblePool.ReturnToPool(bubble);
		}
	}
}
