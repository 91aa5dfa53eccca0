using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A task waiting over its object: the icon of its kind (feeding, fixing, cleaning...) sized by
/// the task's scale, red while something prevents it, and a progress bar while a staff member
/// works on it. Hovering tells what prevents it, or who has it.
/// </summary>
public class TaskBubble : UIObject, IBubble, IPointerEnterHandler, IPointerExitHandler {
	const float Size = 100f;
	static readonly Color preventedColor = Utility.ColorFromHex(0xFF614CFF);

	public Tasking.Task task;

	ImageWrapper icon;
	ProgressBar progressBar;

	public override void CreateUI() {
		Pivot(UIAnchor.BottomCenter);
		rectTransform.sizeDelta = new Vector2(Size, Size);
		OpenStyle(StyleSheet.TaskBubble);
		Add<BackgroundImage>().Anchor(UIAnchor.Stretch).Finish();
		Add(out icon).Anchor(0.1f, 0.9f, 0.2f, 0.9f).Finish();
		CloseStyle();
		// The fill takes the skill bars' colour, as the staff's work it shows.
		OpenStyle(StyleSheet.SkillBar).OpenStyle(StyleSheet.TaskProgressBar);
		Add(out progressBar).Anchor(0.1f, 0.9f, 0.05f, 0.15f).Finish();
		CloseStyle().CloseStyle();
	}

	public override void Style() {
	}

	public void SetTask(Tasking.Task task) {
		this.task = task;
		icon.Image(task.taskfinderTag);
		rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor * task.scale;
	}

	public void UpdateValues() {
		icon.Color(task.IsPrevented() == null ? Color.white : preventedColor);
		progressBar.gameObject.SetActive(!task.NobodyAssigned());
		progressBar.SetProgress(task.GetProgress());
	}

	public UIObject GetUIObject() {
		return this;
	}

	public ObjectData GetObjectData() {
		return task.parent;
	}

	/// <summary>
	/// Tasks sit at the bottom of their object's stack, under its info bubbles.
	/// </summary>
	public int GetHeightPriority() {
		return -1;
	}

	public void OnPointerEnter(PointerEventData eventData) {
		string text = task.IsPrevented() ?? SS.Get(task.taskfinderTag);
		if (!task.NobodyAssigned()) {
			text += "\n" + task.GetNameOfTaskfinder();
		}
		backbone.gameUI.tooltip.SetTooltipNow(text, this);
	}

	public void OnPointerExit(PointerEventData eventData) {
		backbone.gameUI.tooltip.HideTooltip(this);
	}
}
