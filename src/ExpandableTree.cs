/*
 * Shows a tree of IExpandableData as rows in a scrolling OnceLayout, under a fixed
 * expand-all/collapse-all row. branchList holds the visible rows in display order, and each row's
 * index should match its position there. branchById maps data ids to pooled rows, and isExpanded
 * keeps each id's expansion state across rebuilds. Expanding or collapsing runs as a coroutine
 * that inserts or removes child rows, adjusts the table height and re-lays out the rows below. All
 * rows stay non-interactable until it ends. RowHeight must be called before SetData.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;

public class ExpandableTree : UIObject {

	ObjectPoolContainer branchPool;
	/// <summary>
	/// Expansion state by data id. It is read for ids that may never have been stored, such as on
	/// the first SetData.
	/// </summary>
	AutoPrimitiveDictionary<string, bool> isExpanded;
	Dictionary<string, ExpandableBranch> branchById;
	ScrollViewWrapper scrollView;
	OnceLayout table;
	ExpandableBranch collapseAll;
	List<ExpandableBranch> branchList;

	string styleName;
	int rowHeight;
	/// <summary>
	/// Position in branchList where AddBranch inserts the next row. SetData resets it to 0, and
	/// UpdateBranch sets it to just after the branch being expanded.
	/// </summary>
	int lastIndex;
	bool interactable;

	public override void CreateUI () {
		Add<ObjectPoolContainer>(out branchPool)
			.SetCreateMethod(CreateBranch)
			.Finish();

		OpenStyle(StyleSheet.MessageListBackground)
		.Add<ScrollViewWrapper>(out scrollView).AddScrollBar(18)
		.Anchor(0, 1, 0, 1)
		.Finish()
		.CloseStyle();

		Add<OnceLayout>(out table).FixedSpacing(1).Anchor(UIAnchor.StretchLeft).Finish();

		scrollView.SetScrollableArea(table.rectTransform);

		table.Add<ExpandableBranch>(out collapseAll).SetDoAfterChange(CollapseAllHeadings).Text(SS.Get("collapseAllLabel")).Finish();

		isExpanded = new AutoPrimitiveDictionary<string, bool>();
		branchList = new List<ExpandableBranch>();
		branchById = new Dictionary<string, ExpandableBranch>();

		UpdateCollapseAllState();
	}

	public override void Style () {
		styleName = style.name;
	}

	public ExpandableTree RowHeight (int height) {
		rowHeight = height;
		// The collapse-all row is laid out first so that it holds the top slot of the table.
		collapseAll.SetHeight(rowHeight).AddToOnceLayout(table, rowHeight, false, false);
		return this;
	}

	ExpandableBranch CreateBranch () {
		OpenStyle(styleName);
		ExpandableBranch branch;
		// Pool create method. New rows are built under the style name captured in Style and report
		// their toggles to OnBranchChanged.
		Add<ExpandableBranch>(out branch).SetDoAfterChange(OnBranchChanged).SetHeight(rowHeight).Finish();
		CloseStyle();
		return branch;
	}

	public void SetData (params IExpandableData[] parentData) {
		if (rowHeight == 0) {
			throw new Exception("Exception: You must set a row height on an ExpandableTree before calling SetData().");
		}
		RenderThread.Do(() => {
			scrollView.ScrollToTop();
			branchPool.ReturnAllToPool();
			branchById.Clear();
			branchList.Clear();
			// The negated anchored y is the distance from the table top to the row's top. Adding
			// the row's height gives the bottom of the collapse-all row, where the rebuilt rows
			// begin.
			table.OverrideHeight(-collapseAll.rectTransform.anchoredPosition.y + collapseAll.rectTransform.rect.height, true);
			lastIndex = 0;
			StartCoroutine(AddDatas(parentData));
		});
	}

	void OnBranchChanged (ExpandableBranch branch, bool isNowOpen) {
		// A request that matches the stored state is ignored, with a warning.
		if (isNowOpen == isExpanded[branch.GetData().id]) {
			Debug.LogWarning("Warning: trying to {0} branch with id {1} but it's is already {2}.".Insert(isNowOpen ? "expand" : "collapse", branch.GetData().id, isNowOpen ? "expanded" : "collapsed"));
			return;
		}
		SetAllNonInteractable();
		// Cochain runs UpdateBranch to completion and only then re-enables interaction.
		StartCoroutine(new Cochain(UpdateBranch(branch, isNowOpen)).ThenAction(() => {
			SetAllInteractable();
		}));
	}

	void CollapseAllHeadings (ExpandableBranch collapseAll, bool isNowOpen) {
		SetAllNonInteractable();
		StartCoroutine(CollapseAllHeadingsCo(collapseAll, isNowOpen));
	}

	System.Collections.IEnumerator AddDatas (params IExpandableData[] parentData) {
		for (int i = 0; i < parentData.Length; i++) {
			yield return AddBranch(parentData[i], 0);
		}
		UpdateScrollSpeed();
		SetAllInteractable();
	}

	System.Collections.IEnumerator AddBranch (IExpandableData data, int indent) {
		ExpandableBranch branch;
		// An id that is already placed reuses its row, with a warning. Otherwise a row is taken
		// from the pool.
		if (!branchById.TryGetValue(data.id, out branch)) {
			branch = branchPool.GetInstance<ExpandableBranch>();
			branchById[data.id] = branch;
		} else {
			Debug.LogWarning("Reusing branch: " + data.id);
		}
		branch.SetData(data);
		branch.SetIndent(indent);
		// Inserting at lastIndex and then incrementing places rows depth-first right after their
		// parent. For example, expanding a parent at index 2 with children A and B puts A at 3,
		// then A's expanded descendants, then B.
		branchList.Insert(lastIndex, branch);
		branch.Index(lastIndex);
		lastIndex++;
		// Rows are added non-interactable. AddDatas, Cochain or CollapseAllHeadingsCo re-enables
		// them once the whole change finishes.
		branch.Interactable(false);
		branch.AddToOnceLayout(table, rowHeight, false, false);

		if (isExpanded[data.id]) {
			branch.SetPlus(false);
			yield return AddBranchChildren(branch);
		} else {
			branch.SetPlus(true);
		}
		yield return null;
	}

	System.Collections.IEnumerator AddBranchChildren (ExpandableBranch branch) {
		var data  = branch.GetData();
		if (data.children != null) {
			var i = 0;
			foreach (var child in data.children) {
				yield return AddBranch(child, branch.indent + 1);
				i++;
			}
		}
	}

	System.Collections.IEnumerator RemoveBranch (ExpandableBranch branch) {
		if (isExpanded[branch.GetData().id]) {
			yield return RemoveBranchChildren(branch);
		}
		// Descendants are removed before this row, and removal is by stored index, so the indices
		// have to be current here.
		branchList.RemoveAt(branch.index);
		branchById.Remove(branch.GetData().id);
		branchPool.ReturnToPool(branch);
		yield return null;
	}

	System.Collections.IEnumerator RemoveBranchChildren (ExpandableBranch branch) {
		var data = branch.GetData();
		if (data.children != null) {
			// Going last-to-first means RemoveAt shifts only rows already handled, so the stored
			// indices of the rows still to remove stay valid.
			foreach (var child in data.children.Reverse()) { //reversed so r children get removed first
				yield return RemoveBranch(branchById[child.id]);
			}
		}
	}

	System.Collections.IEnumerator UpdateBranch (ExpandableBranch branch, bool isNowOpen) {
		if (isNowOpen) {
			// Before any row is added, the table grows to fit this branch plus its visible
			// descendants as counted by CountTotalVisibleChildren, and the rows below are re-laid
			// out.
			table.OverrideHeight(-branch.rectTransform.anchoredPosition.y + UIKit.ScaleYDimension(rowHeight) * branch.CountTotalVisibleChildren(isExpanded), true);
			RepositionBranchesStartingAt(branch.index+1);
		}

		isExpanded[branch.GetData().id] = isNowOpen;

		//add things
		if (isNowOpen) {
			// Height is then set to end at this branch's bottom before AddBranchChildren lays the
			// children out with AddToOnceLayout.
			table.OverrideHeight(-branch.rectTransform.anchoredPosition.y + UIKit.ScaleYDimension(rowHeight), true);
			lastIndex = branch.index+1;
			yield return AddBranchChildren(branch);
		} else {
			yield return RemoveBranchChildren(branch);
		}

		//move things
		if (!isNowOpen) { //remove blank space below
			// After removal, the table is cut back to end at this branch and the rows below are
			// laid out again to close the gap.
			table.OverrideHeight(-branch.rectTransform.anchoredPosition.y + UIKit.ScaleYDimension(rowHeight), true);
			RepositionBranchesStartingAt(branch.index+1);
		}
		UpdateIndicesToMatchBranchListStartingAt(branch.indent + 1);

		UpdateCollapseAllState();
		UpdateScrollSpeed();
	}

	void RepositionBranchesStartingAt (int index) {
		for (int i = index; i < branchList.Count; i++) {
			branchList[i].AddToOnceLayout(table, rowHeight, false, false);
		}
	}

	void UpdateIndicesToMatchBranchListStartingAt (int index) {
		for (int i = index; i < branchList.Count; i++) {
			branchList[i].Index(i);
		}
	}

	System.Collections.IEnumerator CollapseAllHeadingsCo (ExpandableBranch collapseAll, bool isNowOpen) {
		for (int i = 0; i < branchList.Count; i++) { //don't use foreach because indices change
			var branch = branchList[i];
			if (isExpanded[branch.GetData().id] ^ isNowOpen) { //only change branches that aren't expanded (if isNowOpen is true) or are expanded (if isNowOpen is false)
				branch.SetPlus(!isNowOpen);
				yield return UpdateBranch(branch, isNowOpen);
			}
		}
		if (!isNowOpen) { //collapse any others that were open and so don't have ExpandableBranches
			List<string> keys = ListPool<string>.GetList();
			keys.AddRange(isExpanded.Keys);
			foreach (var key in keys) {
				if (isExpanded[key]) {
					isExpanded[key] = false;
				}
			}
			keys.ReturnToListPool();
		}
		UpdateCollapseAllState();
		UpdateScrollSpeed();
		SetAllInteractable();
	}

	void UpdateCollapseAllState () {
		if (collapseAll.gameObject.activeSelf) { //this should always be true but it was crashing on restart game
			// allCollapsed is true when no visible row is expanded. The row then shows a plus sign
			// and offers to expand all.
			var allCollapsed = branchList.FirstOrDefault(b => isExpanded[b.GetData().id]) == null;
			collapseAll.SetPlus(allCollapsed);
			collapseAll.Text(SS.Get(allCollapsed ? "expandAllLabel" : "collapseAllLabel"));
		}
	}

	void SetAllNonInteractable () {
		collapseAll.Interactable(false);
		foreach (var branch in branchList) {
			branch.Interactable(false);
		}
	}

	void SetAllInteractable () {
		collapseAll.Interactable(true);
		foreach (var branch in branchList) {
			branch.Interactable(true);
		}
	}

	void UpdateScrollSpeed () {
		// Speed is 3.3% of the larger of the content and viewport heights, rounded, then clamped
		// to the Parameters minimum and maximum. For example, a height of 1200 gives 39.6, which
		// rounds to 40 before clamping.
		scrollView.SetScrollSpeed(Mathf.Min(Mathf.Max(Parameters.values.minBuildMenuScrollSpeed, Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f)), Parameters.values.maxBuildMenuScrollSpeed));
	}
}
