using TMPro;
using UnityEngine;

/// <summary>
/// One objective in the objectives window: a tick box and the objective's text, whose inserts
/// (counts and names) are read on the model thread and refreshed when they change.
/// </summary>
public class ObjectiveRow : BackgroundImage {
	const float RowHeight = 50f;

	ImageWrapper box;
	ImageWrapper tick;
	TextWrapper text;
	Objective objective;
	Color highlightColor;
	Color tickColor;

	public override void CreateUI() {
		base.CreateUI();
		OpenStyle(StyleSheet.ObjectiveRow);
		Anchor(UIAnchor.TopStretch).Pivot(UIAnchor.TopCenter).Height(RowHeight);
		Add(out box).Image("checkbox").Anchor(UIAnchor.MiddleLeft).Pivot(UIAnchor.MiddleLeft).X(12).Width(22).Height(22)
			.Add(out tick).Image("tick").Anchor(UIAnchor.Stretch).Finish()
		.Finish();
		Add(out text).Alignment(TextAlignmentOptions.MidlineLeft).Margin(46, 10, 2, 2).Anchor(UIAnchor.Stretch).Finish();
		CloseStyle();
		tick.gameObject.SetActive(false);
	}

	public override void Style() {
		OpenStyle(StyleSheet.ObjectiveRow);
		base.Style();
		highlightColor = style.backgroundColor;
		tickColor = style.toggleOnColor;
		CloseStyle();
		tick.Color(tickColor);
	}

	public void SetObjectiveRenderThread(Objective objective, bool complete) {
		this.objective = objective;
		text.Text(SS.Get(objective.id));
		SetComplete(complete);
		bool changed;
		if (objective.HasInserts(out changed)) {
			ReadInserts();
		}
	}

	/// <summary>
	/// Rereads the text only when a condition reports changed inserts.
	/// </summary>
	public void UpdateText() {
		bool changed;
		if (objective != null && objective.HasInserts(out changed) && changed) {
			ReadInserts();
		}
	}

	void ReadInserts() {
		Objective o = objective;
		ModelThread.Do(() => {
			string[] inserts = o.GetInserts(ModelThread.model);
			RenderThread.Do(() => {
				if (objective == o) {
					text.Text(SS.Get(o.id, inserts));
				}
			});
		});
	}

	public void SetComplete(bool complete) {
		tick.gameObject.SetActive(complete);
	}

	/// <summary>
	/// Rows alternate between the style's tint and no background.
	/// </summary>
	public void SetBackgroundHighlight(bool highlight) {
		image.color = highlight ? highlightColor : UnityEngine.Color.clear;
	}
}
