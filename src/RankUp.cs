/*
 * Runs the rank-up in two presses, with the work split between threads. Rank and rating are read
 * on the model thread and shown on the render thread. The first press raises the rank on the model
 * thread, unless it is already the top rank, and collects the specs for the new rank, which
 * ShowNewlyAvailable lays out in a pooled grid after a heading. The second press hands over to the
 * prestige window. UpdateValuesModelThread must run before each rank-up, since it clears rankedUp,
 * the flag that decides which step a press takes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prestige window's rank-up page, shown while a rank-up pause is pending: the current rank
/// and rating, and a button that raises the rank. Once pressed, the rank shown goes up and the
/// things that became available at the new rank are listed; the button (or the window's dismiss)
/// then finishes the rank-up.
/// </summary>
public class RankUp : BackgroundImage {

	/// <summary>
	/// Holds the reused item wrappers; each rank-up returns them all before taking the ones it
	/// needs.
	/// </summary>
	ObjectPoolContainer modelTextPool;
	TextWrapperPanel rank;
	TextWrapper rating;
	FlatTextButton rankUpButton;
	public ScrollViewWrapper newlyAvailablescrollView;
	OnceLayout onceLayout;
	OnceGridLayout availableGrid;
	TextWrapper newlyAvailable;
	bool rankedUp;

	public override void CreateUI() {
		base.CreateUI();
		Add(out modelTextPool).SetCreateMethod(CreateModelText).Finish();
		OpenStyle(StyleSheet.RankText).OpenStyle(StyleSheet.RankTextRankUp)
			.Add(out rank).Alignment(TextAlignmentOptions.Midline).BackgroundImage("rank_cube").PreserveAspectRatio()
			.Anchor(0.35f, 0.65f, 0.66f, 0.96f)
			.Finish()
		.CloseStyle().CloseStyle()
		.OpenStyle(StyleSheet.RatingTextRankUp)
			.Add(out rating).Alignment(TextAlignmentOptions.Midline).Anchor(0.1f, 0.9f, 0.58f, 0.66f)
			.Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.HireButton).OpenStyle(StyleSheet.RankUpButton)
			.Add(out rankUpButton).OnClick(ButtonPressed).Anchor(0.38f, 0.62f, 0.5f, 0.56f)
			.Finish()
		.CloseStyle().CloseStyle()
		.OpenStyle(StyleSheet.RankUpScrollBar)
			.Add(out newlyAvailablescrollView).AddScrollBar(14f).SetMovementType(ScrollRect.MovementType.Clamped)
			.Anchor(0.04f, 1f, 0f, 0.48f)
			.Add(out onceLayout).Anchor(UIAnchor.TopFull)
				.OpenStyle(StyleSheet.AvailableAtNextRank)
				.Add(out newlyAvailable).Alignment(TextAlignmentOptions.Top).Text(SS.Get("newlyAvailable")).Margin(0, 0, 5, 0).Height(50).Anchor(UIAnchor.BottomFull).Offset(-30, 0, 0, 0).Pivot(UIAnchor.BottomCentre)
				.Finish()
				.CloseStyle()
				.Add(out availableGrid).CellSize(90, 88).Columns(9)
				.Finish()
			.Finish()
			.Finish()
		.CloseStyle();
		// The scroll view scrolls onceLayout's rect, so the heading and the grid move together.
		newlyAvailablescrollView.SetScrollableArea(onceLayout.rectTransform);
		availableGrid.contentSizeFitter.enabled = false;
	}

	public override void Style() {
		OpenStyle(StyleSheet.AvailableAtNextRank);
		base.Style();
		CloseStyle();
	}

	/// <summary>
	/// Pool factory: it builds each wrapper inside availableGrid with two styles open and closes
	/// them in reverse order.
	/// </summary>
	ModelTextWrapper CreateModelText() {
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.NewlyAvailableItems);
		ModelTextWrapper tw;
		availableGrid.Add(out tw).Finish();
		CloseStyle();
		CloseStyle();
		tw.SetMaskable();
		return tw;
	}

	/// <summary>
	/// Runs on the model thread when the page opens.
	/// </summary>
	internal void UpdateValuesModelThread() {
		ResourceData resources = ModelThread.model.playerData.resources;
		int currentRank = resources.rankNumber;
		int currentRating = resources.GetCurrentPrestigeRating();
		// Rank and rating are read here and captured as ints; setting the labels and resetting
		// rankedUp wait for the render thread.
		RenderThread.Do(() => {
			rankedUp = false;
			rank.Text("{0}".Insert(currentRank));
			rating.Text("{0}{1}".Insert(currentRating.AddThousandSeparators(), Utility.TextSprite("prestige", 0.9f)));
			rankUpButton.Text(SS.Get("rankUpButton"));
			rankUpButton.gameObject.SetActive(true);
		});
	}

	void ButtonPressed() {
		if (rankedUp) {
			Backbone.instance.gameUI.prestigeWindow.FinishedRankUp();
			return;
		}
		rankedUp = true;
		// The button stays hidden until ShowNewlyAvailable shows it again as continue; because
		// rankedUp is already true, a press in between would end the rank-up before the list
		// appears.
		rankUpButton.gameObject.SetActive(false);
		ModelThread.Do(() => {
			ResourceData resources = ModelThread.model.playerData.resources;
			// At the top rank no rank is added, so the list is built for the rank already held.
			if (!resources.IsAtMaxRank()) {
				resources.RankUp();
			}
			int newRank = resources.rankNumber;
			List<ObjectSpec> unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(newRank, true, false);
			List<ObjectSpec> availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(newRank, false, false);
			RenderThread.Do(() => ShowNewlyAvailable(newRank, unlockedSpecs, availableSpecs));
		});
	}

	void ShowNewlyAvailable(int newRank, List<ObjectSpec> unlockedSpecs, List<ObjectSpec> availableSpecs) {
		rank.Text("{0}".Insert(newRank));
		// All wrappers go back to the pool and both layouts are reset, so nothing from an earlier
		// rank-up remains; the heading is added to onceLayout before the grid.
		modelTextPool.ReturnAllToPool();
		onceLayout.ResetLayout();
		onceLayout.AddUIObject(newlyAvailable, 50, false);
		availableGrid.ResetLayout();
		// Unlocked specs come first, then the available ones; a spec that is in both lists takes
		// two cells.
		foreach (ObjectSpec spec in unlockedSpecs) {
			AddToGrid(spec);
		}
		foreach (ObjectSpec spec in availableSpecs) {
			AddToGrid(spec);
		}
		onceLayout.AddUIObject(availableGrid, 0);
		newlyAvailablescrollView.gameObject.SetActive(true);
		rankUpButton.Text(SS.Get("continue"));
		rankUpButton.gameObject.SetActive(true);
	}

	void AddToGrid(ObjectSpec spec) {
		ModelTextWrapper tw = modelTextPool.GetInstance<ModelTextWrapper>();
		tw.Model(spec);
		tw.Text(SS.Get(spec.GetModifiedId()));
		availableGrid.AddUIObject(tw);
	}
}
