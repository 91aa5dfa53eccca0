/// <summary>
/// A skill bar with the skill's priority toggle on its left, as ToggleSkillBarButton but with a
/// plain (unclickable) bar.
/// </summary>
public class ToggleSkillBar : OnceLayoutHorizontal {
	protected SkillToggle skillToggle;
	protected SkillBar skillBar;

	public override void CreateUI() {
		base.CreateUI();
		Pivot(UIAnchor.MiddleLeft).Height(20);
		Add(out skillToggle).Height(20).AddToOnceLayoutHorizontal(this, 30);
		Add(out skillBar).Height(20).AddToOnceLayoutHorizontal(this, 0).Anchor(AnchorPresets.StretchAll).Offset(30, 0, 0, 0);
	}

	public override void Style() {
		base.Style();
	}

	public ToggleSkillBar Label(string label) {
		skillBar.Label(label);
		return this;
	}

	public ToggleSkillBar Value(int value) {
		skillBar.Value(value);
		return this;
	}

	public ToggleSkillBar Max(int max) {
		skillBar.Max(max);
		return this;
	}

	public ToggleSkillBar RemoveBar() {
		skillBar.RemoveBar();
		return this;
	}

	/// <summary>
	/// Shows the toggle and the value, which SetLearnNewSkill hides on a bar that is reused.
	/// </summary>
	public ToggleSkillBar SetupToggle(ObjectData cachedObject, int priority, string skillName) {
		skillToggle.SetupToggle(cachedObject, priority, skillName);
		skillToggle.canvasGroup.SetActive(true);
		skillBar.ShowBar(true);
		return this;
	}
}
