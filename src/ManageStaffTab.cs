using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The staff window's manage tab: one StaffRow per hired staff member, in order of hiring, in a
/// scroll view. The rows are rebuilt when staff are hired or fired and refreshed twice a second
/// while the tab shows.
/// </summary>
public class ManageStaffTab : UIObject {
	const float RowHeight = 75f;
	const float RefreshSeconds = 0.5f;

	ScrollViewWrapper scrollView;
	OnceLayout rowLayout;
	ObjectPoolContainer rowPool;
	List<StaffRow> rows = new List<StaffRow>();
	float nextRefresh;

	public override void CreateUI() {
		Add(out rowPool).SetCreateMethod(CreateRow).Finish();
		OpenStyle(StyleSheet.StaffContentBackground)
			.Add<BackgroundImage>().Anchor(UIAnchor.Stretch).Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.RankUpScrollBar)
			.Add(out scrollView).AddScrollBar(14f).SetMovementType(ScrollRect.MovementType.Clamped).Anchor(UIAnchor.Stretch)
				.Add(out rowLayout).Anchor(UIAnchor.TopFull).FixedSpacing(1)
				.Finish()
			.Finish()
		.CloseStyle();
		scrollView.SetScrollableArea(rowLayout.rectTransform);
	}

	public override void Style() {
	}

	/// <summary>
	/// The rows are filled each time the tab shows, as a loaded game has staff before any change.
	/// </summary>
	protected override void OnEnable() {
		base.OnEnable();
		if (rowPool != null && ModelThread.model != null) {
			SetNumberOfStaffUpdated();
		}
	}

	StaffRow CreateRow() {
		StaffRow row;
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.StaffRowBackground);
		rowLayout.Add(out row).Finish();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		return row;
	}

	/// <summary>
	/// Called on the render thread whenever the staff list changes.
	/// </summary>
	public void SetNumberOfStaffUpdated() {
		ModelThread.Do(() => {
			List<ObjectData> staff = ModelThread.model.playerData.staffManager.GetStaffCopyOrderedByHireTick();
			List<ObjectData> snapshot = new List<ObjectData>(staff);
			staff.ReturnToListPool();
			RenderThread.Do(() => SetRows(snapshot));
		});
	}

	void SetRows(List<ObjectData> staff) {
		while (rows.Count > staff.Count) {
			rowPool.ReturnToPool(rows[rows.Count - 1]);
			rows.RemoveAt(rows.Count - 1);
		}
		rowLayout.ResetLayout();
		for (int i = 0; i < staff.Count; i++) {
			if (rows.Count <= i) {
				rows.Add(rowPool.GetInstance<StaffRow>());
			}
			rowLayout.AddUIObject(rows[i], RowHeight);
			rows[i].SetStaffObjectRenderThread(staff[i]);
		}
	}

	public void UpdateValues() {
		if (!gameObject.activeInHierarchy || Time.unscaledTime < nextRefresh) {
			return;
		}
		nextRefresh = Time.unscaledTime + RefreshSeconds;
		foreach (StaffRow row in rows) {
			row.UpdateValuesRenderThread();
		}
	}

	public void PostDismiss() {
		Backbone.instance.gameUI.tooltip.HideTooltipAlways();
	}
}
