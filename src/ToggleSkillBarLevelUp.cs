using UnityEngine;

/// <summary>
/// A ToggleSkillBar that can also offer a skill the staff member has not learned yet: with
/// SetLearnNewSkill the toggle and value give way to a plus button, which spends a level-up on
/// learning that skill.
/// </summary>
public class ToggleSkillBarLevelUp : ToggleSkillBar {
	FlatImageButton learnButton;
	ObjectData learner;
	string skillToLearn;

	public override void CreateUI() {
		base.CreateUI();
		OpenStyle(StyleSheet.StaffLevelUpPlusButton)
			.Add(out learnButton).Image("plus", 0.5f).OnClick(LearnSkill).OnHoverOver(ShowLearnTooltip).OnHoverOut(HideLearnTooltip)
				.Anchor(UIAnchor.MiddleLeft).Pivot(UIAnchor.MiddleLeft).Width(20).Height(20)
			.Finish()
		.CloseStyle();
		learnButton.gameObject.SetActive(false);
	}

	public new ToggleSkillBarLevelUp Label(string label) {
		base.Label(label);
		return this;
	}

	public new ToggleSkillBarLevelUp Value(int value) {
		base.Value(value);
		return this;
	}

	public new ToggleSkillBarLevelUp Max(int max) {
		base.Max(max);
		return this;
	}

	public new ToggleSkillBarLevelUp RemoveBar() {
		base.RemoveBar();
		return this;
	}

	public new ToggleSkillBarLevelUp SetupToggle(ObjectData cachedObject, int priority, string skillName) {
		base.SetupToggle(cachedObject, priority, skillName);
		learnButton.gameObject.SetActive(false);
		skillToLearn = null;
		return this;
	}

	public ToggleSkillBarLevelUp Tooltip(string tooltip) {
		skillBar.Tooltip(tooltip);
		return this;
	}

	/// <summary>
	/// Called on the render thread for a skill the staff member lacks, once a level-up is due.
	/// </summary>
	public ToggleSkillBarLevelUp SetLearnNewSkill(ObjectData staffObject, string skillName) {
		learner = staffObject;
		skillToLearn = skillName;
		skillToggle.canvasGroup.SetActive(false);
		skillBar.ShowBar(false);
		learnButton.gameObject.SetActive(true);
		return this;
	}

	void ShowLearnTooltip() {
		if (learner != null && skillToLearn != null) {
			Backbone.instance.gameUI.tooltip.SetTooltipNow(StaffDesign.GetLearnSkillTooltip(skillToLearn, learner), this);
		}
	}

	void HideLearnTooltip() {
		Backbone.instance.gameUI.tooltip.HideTooltip(this);
	}

	/// <summary>
	/// The level-up is spent on the model thread only while the staff member still has one and
	/// lacks the skill; the pending level-up message goes with it.
	/// </summary>
	void LearnSkill() {
		ObjectData staffObject = learner;
		string skillName = skillToLearn;
		if (staffObject == null || skillName == null) {
			return;
		}
		learnButton.gameObject.SetActive(false);
		Backbone.instance.gameUI.tooltip.HideTooltipAlways();
		ModelThread.Do(() => {
			if (staffObject.isAlive && staffObject.staff.experience >= 1f && !staffObject.staff.skills.ContainsKey(skillName)) {
				staffObject.staff.LevelUpSkill(skillName);
				staffObject.model.playerData.logManager.RemoveLevelUpMessage(staffObject);
			}
		});
	}
}
