using UnityEngine;

/// <summary>
/// Root of the UI that lives in the world, on UIKit's world canvas: the bubbles over objects
/// (info bubbles and the tasks waiting for staff, stacked by one BubblePositioner) and the texts
/// floating up from places. It turns with the camera so all of it faces the player.
/// </summary>
public class WorldUI : UIObject {
	/// <summary>
	/// World units per canvas unit of a bubble at bubbleSize 1.
	/// </summary>
	const float BaseScale = 0.01f;

	public static float ScaleFactor {
		get { return BaseScale * Parameters.values.bubbleSize; }
	}

	public BubblePositioner bubblePositioner;
	public InfoBubbleManager infoBubbleManager;
	public TaskBubbleManager taskBubbleManager;
	public FloatTextManager floatTextManager;

	/// <summary>
	/// Set by the pipe toggle of the top-right bar: no pipe lines are drawn on highlight.
	/// </summary>
	public bool pipeLinesOff;

	public override void CreateUI() {
		Add(out bubblePositioner).Finish();
		Add(out infoBubbleManager).Finish();
		Add(out taskBubbleManager).Finish();
		Add(out floatTextManager).Finish();
	}

	/// <summary>
	/// Off while a building tool is in use, so clicks reach the world instead of the bubbles.
	/// </summary>
	public void SetBubblesInteractable(bool interactable) {
		bubblePositioner.canvasGroup.blocksRaycasts = interactable;
	}

	/// <summary>
	/// Render thread, every frame of a game.
	/// </summary>
	public void UpdateValues() {
		transform.rotation = backbone.worldCamera.cameraInstance.transform.rotation;
		infoBubbleManager.UpdateValues();
		taskBubbleManager.UpdateValues();
		bubblePositioner.UpdateBubbleWorldPositions();
	}
}
