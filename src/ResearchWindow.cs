/*
 * Runs the research window for one point type, where the player picks the next item to research
 * from one tab per rank. CreateUI builds the layout and three object pools, and rank tabs are
 * added once the model is assigned to the game UI. When the window is not initialised, Open asks
 * the model on its thread whether the current research finished, then on the render thread shows
 * either the newly-researched panel or the grid. Populate and PopulateRank pick a tab, fetch its
 * unlockables on the model thread and fill the grid through a coroutine. Clicks change research at
 * once or after a confirmation dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class ResearchWindow : Layout {

	private TitleBar titleBar;
	private Spacer gridParent;
	private Layout rankTabParent;
	private OnceGridLayout grid;
	private ScrollViewWrapper scrollView;
	private ObjectPoolContainer researchButtonPool;
	private ObjectPoolContainer alreadyUnlockedPool;
	private ObjectPoolContainer rankTabPool;
	private ToggleGroup rankToggleGroup;

	private List<FlatTextToggleButton> rankTabs = new List<FlatTextToggleButton>();
	private List<ObjectInfoButton> infoButtons = new List<ObjectInfoButton>();

	private BackgroundImage newlyResearchedTab;
	private TextWrapper newlyResearchedTitle;
	private ObjectInfoButton newlyResearched;
	private FlatTextButton pickNextResearch;
	private TextWrapper unlockedEverything;

	private PointType pointType;
	private bool initialised;
	private bool forcedPause;
	private bool showUnlockedAndUnavailable;
	/// <summary>
	/// Zero-based rank index of the tab whose contents were last requested; -1 means no tab is
	/// picked.
	/// </summary>
	private int lastPickedTab = -1;
	/// <summary>
	/// The grid-filling coroutine; it runs on the Backbone instance, so it is stopped there before
	/// a new fill starts.
	/// </summary>
	private Coroutine currentCoroutine;

	public override void CreateUI() {
		base.CreateUI();
		// allowSwitchOff is false so the group keeps one rank tab on; picking a tab turns the
		// previous one off.
		rankToggleGroup = gameObject.AddComponent<ToggleGroup>();
		rankToggleGroup.allowSwitchOff = false;

		Add(out researchButtonPool)
			.SetCreateMethod(CreateObjectInfoButton)
			.Finish();

		Add(out alreadyUnlockedPool)
			.SetCreateMethod(CreateAlreadyUnlocked)
			.Finish();

		Add(out rankTabPool)
			.SetCreateMethod(CreateFlatTextButton)
			.Finish();
		Anchor(UIAnchor.MiddleCenter);
		Pivot(UIAnchor.MiddleCenter);
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		Vertical()
			.Width(929)
		.OpenStyle(StyleSheet.WindowTopLine)
			.Add<BackgroundImage>()
			.FixedHeight(2)
			.Anchor(UIAnchor.HorStretchTop)
		.Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.TitleBar)
			.Add(out titleBar)
			.OnDismiss(DismissClicked)
			.Height(73)
		.OpenStyle(StyleSheet.TitleBarCheckBox)
			.Add<TextCheck>()
			.Text(SS.Get("showUnlockedAndUnavailable"))
			.OnValueChanged(ShowUnlockedAndUnavailable)
			.Anchor(UIAnchor.VertStretchCenter)
			.Pivot(UIAnchor.TopRight)
			.Width(175)
			.X(400)
		.Finish()
		.CloseStyle()
		.Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.ResearchWindowBackground)
			.Add<BackgroundImage>()
			.Height(540)
			.Add(out gridParent)
				.Anchor(UIAnchor.StretchAll)
				.Add(out rankTabParent)
					.Horizontal()
					.Spacing(1)
					.ChildAlignment(TextAnchor.UpperLeft)
					.Anchor(UIAnchor.StretchAll)
					.Offset(2, 2, 2, 506)
				.Finish()
				.OpenStyle(StyleSheet.ResearchWindowBackground)
					.Add(out scrollView)
						.AddScrollBar(12)
						.Padding(2, 2, 0, 0)
						.Pivot(UIAnchor.TopLeft)
						.Anchor(UIAnchor.HorStretchTop)
						.Height(504)
						.Y(-36)
				.Finish()
				.CloseStyle()
			.Finish()
			.Add(out newlyResearchedTab)
				.Anchor(UIAnchor.StretchAll)
				.OpenStyle(StyleSheet.AllCaps)
					.Add(out newlyResearchedTitle)
						.Alignment(TextAlignmentOptions.Midline)
						.Anchor(UIAnchor.TopCenter)
						.Pivot(UIAnchor.MiddleCenter)
						.Y(-70)
						.Width(617)
						.Height(50)
					.Finish()
				.CloseStyle()
				.OpenStyle(StyleSheet.ResearchObjectButton)
					.Add(out newlyResearched)
						.Anchor(UIAnchor.TopCenter)
						.Pivot(UIAnchor.MiddleCenter)
						.Y(-216)
						.Width(307)
						.Height(166)
						.SoundId(pointType.ToString().ToLowerInvariant() + "_research_buttons")
					.Finish()
				.CloseStyle()
				.OpenStyle(StyleSheet.BestFit)
					.Add(out unlockedEverything)
						.Text(SS.Get("unlockedEverything"))
						.Alignment(TextAlignmentOptions.Midline)
						.Anchor(UIAnchor.TopCenter)
						.Pivot(UIAnchor.MiddleCenter)
						.Y(-365)
						.Width(518)
						.Height(50)
					.Finish()
				.CloseStyle()
				.OpenStyle(StyleSheet.ResearchNextButton)
					.Add(out pickNextResearch)
						.OnClick(ProceedToPickResearchPage)
						.Anchor(UIAnchor.TopCenter)
						.Pivot(UIAnchor.MiddleCenter)
						.Y(-453)
						.Width(255)
						.Height(50)
						.SoundId("research_next_page")
					.Finish()
				.CloseStyle()
			.Finish()
		.Finish()
		.CloseStyle();

		// Rank tabs depend on the number of ranks in the game parameters, so they are built when
		// the model is assigned to the game UI; OnDestroy removes this handler.
		ModelThread.model.OnAssignToGameUI += GenerateRankButtons;

		Add(out grid)
			.CellSize(307, 166)
			.FixedSpacing(2)
			.Columns(3)
			.Anchor(UIAnchor.TopLeft)
		.Finish();
		// The scroll view scrolls the grid's rect, which grows as PopulateButtonsCo adds cells.
		scrollView.SetScrollableArea(grid.rectTransform);
	}

	/// <summary>
	/// Each frame every research button from the latest fill sets its own visibility from whether
	/// it is on screen.
	/// </summary>
	private void Update() {
		foreach (var button in infoButtons) {
			button.ShowIfOnScreen();
		}
	}

	/// <summary>
	/// Adds one toggle tab per rank on the render thread. The id keeps the zero-based index that
	/// UpdateRankTab, FindTabWithUnlockables and SelectTab parse back, while the label is
	/// one-based: with three ranks the ids are "0" to "2" and the labels show ranks 1 to 3.
	/// </summary>
	private void GenerateRankButtons() {
		RenderThread.Do(() => {
			var count = ModelThread.model.gameParameters.GetNumberOfRanks();
			for (var i = 0; i < count; i++) {
				var button = rankTabPool.GetInstance<FlatTextToggleButton>();
				button.rectTransform.SetParent(rankTabParent.rectTransform);
				button.id = i.ToString();
				button.Text(SS.Get("rank", i + 1));
				rankTabs.Add(button);
			}
		});
	}

	public override void Style() {
		base.Style();
	}

	/// <summary>
	/// A tab is usable only if the player's rank reaches it and it either still has something to
	/// unlock or unlocked items are being shown. A disabled tab that was last picked resets
	/// lastPickedTab to -1, which Populate and ShowUnlockedAndUnavailable read as "no tab picked".
	/// </summary>
	private void UpdateRankTab(FlatTextToggleButton b) {
		// The index is compared straight to rankNumber, so with rankNumber 1 the tabs with ids 0
		// and 1 can be enabled.
		var rank = int.Parse(b.id);
		if (ModelThread.model.playerData.resources.rankNumber >= rank
		    && (showUnlockedAndUnavailable || !ModelThread.model.playerData.unlockableManager.EverythingUnlockedAtRank(rank, pointType))) {
			b.textWrapper.gameObject.SetActive(true);
			b.toggle.interactable = true;
		}
		else {
			// The tab is switched off before it is made non-interactable, so a locked tab is not
			// left showing as picked.
			b.isOn = false;
			b.toggle.interactable = false;
			b.textWrapper.gameObject.SetActive(false);
			if (lastPickedTab == rank) {
				lastPickedTab = -1;
			}
		}
	}

	/// <summary>
	/// Picks the highest usable rank that still has something locked. If none qualifies, lastPickedTab is
	/// left as it was.
	/// </summary>
	private void FindTabWithUnlockables() {
		for (var i = rankTabs.Count - 1; i >= 0; i--) {
			var button = rankTabs[i];
			var rankNumber = int.Parse(button.id);
			if (button.toggle.interactable && !ModelThread.model.playerData.unlockableManager.EverythingUnlockedAtRank(rankNumber, pointType)) {
				// Switching an already-on tab off first makes setting it on a real change, so its
				// change handler SelectTab runs and PopulateRank refills the grid and sets
				// lastPickedTab.
				if (button.isOn) {
					button.isOn = false;
				}
				button.isOn = true;
				return;
			}
		}
	}

	private void ShowUnlockedAndUnavailable(bool v) {
		showUnlockedAndUnavailable = v;
		foreach (var tab in rankTabs) {
			UpdateRankTab(tab);
		}
		// Toggling the option can enable or disable tabs, and a disabled picked tab resets
		// lastPickedTab, so a new tab is searched for; otherwise the same rank is refilled to add
		// or drop the unlocked spacers.
		if (lastPickedTab == -1) {
			FindTabWithUnlockables();
		}
		else {
			PopulateRank(lastPickedTab);
		}
	}

	/// <summary>
	/// Sets the point type that every model query here uses, and the matching title; returns this
	/// for chaining.
	/// </summary>
	public ResearchWindow PointType(PointType pointType) {
		this.pointType = pointType;
		titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() + "TitleBar"));
		return this;
	}

	/// <summary>
	/// Outside a forced pause dismissing only closes. In a forced pause, if everything is unlocked
	/// the research is cleared and the pause lifted; if the no-research setting is 0 a dialog asks
	/// the player to choose now or later; otherwise the window closes and the model records the
	/// research as skipped and empty.
	/// </summary>
	internal void DismissClicked() {
		if (forcedPause) {
			if (ModelThread.model.playerData.unlockableManager.EverythingUnlocked(pointType)) {
				EverythingUnlockedDismiss();
			}
			else {
				if (GlobalSave.instance.allowNoResearchSetting == 0) {
					// The three styles opened here are closed by the three CloseStyle calls after
					// the dialog is finished.
					UIKit.OpenStyle(StyleSheet.Global);
					UIKit.OpenStyle(StyleSheet.MainMenu);
					UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
					SingletonPrefab<Backbone>.instance.gameUI
						.Add(out SingletonPrefab<Backbone>.instance.gameUI.dialog)
						.Title(SS.Get("researchLaterTitle"))
						.Text(SS.Get("researchLaterText"))
						.FlatTextButton(SS.Get("researchChooseNow"), null, false)
						.FlatTextButton(SS.Get("researchChooseLater"), () => {
							// The later choice leaves the newly-researched panel for the grid
							// before closing, so the window reopens on the picking page; the
							// choose-now button has no action.
							if (newlyResearchedTab.gameObject.activeSelf) {
								ProceedToPickResearchPage();
							}
							Close();
						}, true)
					.Finish();
					UIKit.CloseStyle();
					UIKit.CloseStyle();
					UIKit.CloseStyle();
					UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject);
				}
				else {
					// Same steps as the dialog's later choice, then the model lifts the pause and
					// records that this point type has no research.
					if (newlyResearchedTab.gameObject.activeSelf) {
						ProceedToPickResearchPage();
					}
					Close();
					ModelThread.Do(() => {
						ModelThread.model.dateAndTimeData.ClearForcedPause();
						ModelThread.model.playerData.unlockableManager.SkippedResearch(pointType);
						ModelThread.model.playerData.unlockableManager.SetResearchingNothing(pointType);
					});
				}
			}
		}
		else {
			Close();
		}
	}

	/// <summary>
	/// Fades out without resetting initialised, so the next Open reuses the current grid.
	/// </summary>
	internal void Close() {
		UITransitions.FadeOut(gameObject);
	}

	/// <summary>
	/// Clears initialised so the next Open asks the model again whether research finished.
	/// </summary>
	internal void CloseFinal() {
		initialised = false;
		Close();
	}

	/// <summary>
	/// forcedPause is stored only at the end, so checks inside compare the previous mode
	/// (this.forcedPause) with the requested one.
	/// </summary>
	public void Open(bool forcedPause) {
		// A visible window is only tweened back to the centre, unless a forced-pause open arrives
		// while it is open in normal mode; then it is rebuilt and initialised is cleared so the
		// finished-research check runs again.
		if (gameObject.activeSelf && (!forcedPause || this.forcedPause)) {
			Go.to(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, 0)).setEaseType(GoEaseType.QuadOut));
			return;
		}
		else {
			if (forcedPause && !this.forcedPause) {
				initialised = false;
			}
			rectTransform.anchoredPosition = Vector2.zero;
			// Go.from animates from 300 scaled units below the centre up to the zero position set
			// just before.
			Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true).setEaseType(GoEaseType.QuadOut));
			UITransitions.FadeIn(gameObject, 0.4f);
		}
		SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
		// Either the old or the new mode being forced shows the pick-next title; a finished
		// research overrides it below.
		if (this.forcedPause || forcedPause) {
			titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() + "TitleBarPickNext"));
		}
		else {
			titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() + "TitleBar"));
		}
		if (!initialised) {
			// Both panels stay hidden until the model answers, so neither shows stale contents in
			// the meantime.
			newlyResearchedTab.gameObject.SetActive(false);
			gridParent.gameObject.SetActive(false);
			ModelThread.Do(() => {
				// Read on the model thread; the panel switch, title, labels and sound follow on
				// the render thread.
				var finishedCurrent = ModelThread.model.playerData.unlockableManager.FinishedCurrent(pointType);
				RenderThread.Do(() => {
					newlyResearchedTab.gameObject.SetActive(finishedCurrent);
					gridParent.gameObject.SetActive(!finishedCurrent);
					if (finishedCurrent) {
						titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() + "TitleBar"));
						newlyResearchedTab.canvasGroup.alpha = 1;
						newlyResearchedTab.canvasGroup.blocksRaycasts = true;
						var currentlyResearching = ModelThread.model.playerData.unlockableManager.GetCurrentResearch(pointType);
						newlyResearchedTitle.Text(SS.Get("newlyResearched"));
						newlyResearched.Spec(currentlyResearching, false, false, false, true);
						// With everything of this type unlocked the button reads nothing-left, and
						// the unlocked-everything note appears only while the player is below max
						// rank.
						if (ModelThread.model.playerData.unlockableManager.EverythingUnlocked(pointType)) {
							pickNextResearch.Text(SS.Get("nothingLeftToResearch"));
							if (!ModelThread.model.playerData.resources.IsAtMaxRank()) {
								unlockedEverything.gameObject.SetActive(true);
							}
							else {
								unlockedEverything.gameObject.SetActive(false);
							}
						}
						else {
							pickNextResearch.Text(SS.Get("pickNextResearch"));
							unlockedEverything.gameObject.SetActive(false);
						}
						SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("research_complete_" + pointType.ToString().ToLowerInvariant()));
					}
					// initialised is set only in this callback, after the first fill has been
					// requested.
					Populate();
					initialised = true;
				});
			});
		}
		else {
			Populate();
		}
		SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("research_open_" + pointType.ToString().ToLowerInvariant()));
		this.forcedPause = forcedPause;
	}

	/// <summary>
	/// Pool factory for research buttons; the two styles are opened and closed in pairs around
	/// creation, and each button routes its click to DoOnClick with itself.
	/// </summary>
	private UIObject CreateObjectInfoButton() {
		ObjectInfoButton button;
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ResearchObjectButton);
		researchButtonPool.Add(out button)
			.SetMaskable()
		.Finish();
		button.OnClick(() => { DoOnClick(button); });
		CloseStyle();
		CloseStyle();
		return button;
	}

	/// <summary>
	/// Pool factory for the spacers that show already-unlocked items, styled the same way.
	/// </summary>
	private AlreadyUnlockedSpacer CreateAlreadyUnlocked() {
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.AlreadyUnlockedSpacer);
		AlreadyUnlockedSpacer obj;
		alreadyUnlockedPool.Add(out obj)
			.SetMaskable()
		.Finish();
		CloseStyle();
		CloseStyle();
		return obj;
	}

	/// <summary>
	/// Pool factory for rank tabs. Tabs are created under the UI canvas and reparented to
	/// rankTabParent in GenerateRankButtons; they join the group and call SelectTab on every value
	/// change.
	/// </summary>
	private FlatTextToggleButton CreateFlatTextButton() {
		FlatTextToggleButton button;
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ResearchRankTab);
		UIKit.uiCanvas.Add(out button)
			.Margin(2, 2, 0, 0)
		.Finish();
		button.SetToggleGroup(rankToggleGroup);
		button.OnValueChanged((bool b) => {
			SelectTab(button, b);
		});
		button.SetBorderOnlyOnHover();
		CloseStyle();
		CloseStyle();
		return button;
	}

	/// <summary>
	/// Only the on event fills the grid; the off event sent to the previously picked tab is
	/// ignored.
	/// </summary>
	private void SelectTab(FlatTextToggleButton button, bool b) {
		if (b) {
			var rankNumber = int.Parse(button.id);
			PopulateRank(rankNumber);
		}
	}

	/// <summary>
	/// Refreshes every tab, then refills the last picked rank or looks for one.
	/// FindTabWithUnlockables sets lastPickedTab through SelectTab and PopulateRank, so if it is
	/// still -1 afterwards no tab qualified and the grid is emptied.
	/// </summary>
	private void Populate() {
			foreach (var tab in rankTabs) {
				UpdateRankTab(tab);
			}
			if (lastPickedTab == -1) {
				FindTabWithUnlockables();
				if (lastPickedTab == -1) {
					researchButtonPool.ReturnAllToPool();
					alreadyUnlockedPool.ReturnAllToPool();
				}
			}
			else {
				PopulateRank(lastPickedTab);
			}
	}

	private void PopulateRank(int rankNumber) {
		if (currentCoroutine != null) {
			SingletonPrefab<Backbone>.instance.StopCoroutine(currentCoroutine);
		}
		// Updated at once, before the model answers, so Populate and UpdateRankTab already see the
		// new pick.
		lastPickedTab = rankNumber;
		researchButtonPool.ReturnAllToPool();
		alreadyUnlockedPool.ReturnAllToPool();
		ModelThread.Do(() => {
			var list = ModelThread.model.playerData.unlockableManager.GetUnlockablesAtRank(rankNumber, pointType);
			var currentlyResearching = ModelThread.model.playerData.unlockableManager.GetCurrentResearch(pointType);
			RenderThread.Do(() => {
				// Stopped and cleared again because another request's callback may have started a
				// coroutine after the first stop.
				if (currentCoroutine != null) {
					SingletonPrefab<Backbone>.instance.StopCoroutine(currentCoroutine);
				}
				researchButtonPool.ReturnAllToPool();
				alreadyUnlockedPool.ReturnAllToPool();
				currentCoroutine = SingletonPrefab<Backbone>.instance.StartCoroutine(PopulateButtonsCo(list, currentlyResearching));
			});
		});
	}

	/// <summary>
	/// Fills the grid in two passes. Items that are available and not unlocked become buttons, with
	/// the current research flagged, and a frame is yielded after each; when the option is on,
	/// unlocked items then follow as spacers, with a frame yielded per item.
	/// </summary>
	private IEnumerator PopulateButtonsCo(List<ObjectSpec> list, ObjectSpec currentlyResearching) {
		grid.ResetLayout();
		scrollView.ScrollToTop();
		infoButtons.Clear();
		var counter = 0;
		foreach (var spec in list)
		{
			var available = ModelThread.model.playerData.unlockableManager.IsAvailable(spec);
			var unlocked = ModelThread.model.playerData.unlockableManager.IsUnlocked(spec);
			if (available && !unlocked)
			{
				var button = researchButtonPool.GetInstance<ObjectInfoButton>();
				button.SoundId(pointType.ToString().ToLowerInvariant() + "_research_buttons");
				button.Spec(spec, spec == currentlyResearching, spec != currentlyResearching, false, false);
				grid.AddUIObject(button);
				infoButtons.Add(button);
				counter++;
				yield return null;
			}
		}
		if (showUnlockedAndUnavailable) {
			foreach (var spec in list) {
				var unlocked = ModelThread.model.playerData.unlockableManager.IsUnlocked(spec);
				if (unlocked) {
					var already = alreadyUnlockedPool.GetInstance<AlreadyUnlockedSpacer>();
					already.Spec(spec, true);
					grid.AddUIObject(already);
				}
				yield return null;
			}
		}
		grid.AddFixedYSpace(2);
		// Scroll speed is 3.3% of the larger of grid and viewport heights, rounded and clamped to
		// the build-menu minimum and maximum: a 1000-unit grid in a 504-unit view gives 33 before
		// clamping.
		scrollView.SetScrollSpeed(Mathf.Min(Mathf.Max(Parameters.values.minBuildMenuScrollSpeed, Mathf.RoundToInt(Mathf.Max(grid.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f)), Parameters.values.maxBuildMenuScrollSpeed));
		// The list from GetUnlockablesAtRank goes back to the list pool once both passes are done.
		list.ReturnToListPool();
	}

	/// <summary>
	/// On the model thread: with points of that type above zero, no forced pause and the research
	/// not skipped, the player confirms the switch in a dialog; otherwise the research changes at
	/// once and the window for that type closes.
	/// </summary>
	private void DoOnClick(ObjectInfoButton button) {
		ModelThread.Do(() => {
			var spec = button.spec;
			if (ModelThread.model.playerData.resources.GetPoints(spec.unlockable.type) > 0
			    && !ModelThread.model.dateAndTimeData.IsForcedPaused()
			    && !ModelThread.model.playerData.unlockableManager.IsSkippedResearch(spec.unlockable.type)) {
				RenderThread.Do(() => {
					ConfirmChangeResearch(spec);
				});
			}
			else {
				ChangeResearch(spec);
				RenderThread.Do(() => {
					SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[spec.unlockable.type].CloseFinal();
				});
			}
		});
	}

	/// <summary>
	/// Cancel has no action; confirm closes the window for the spec's type and changes research on
	/// the model thread. The three styles are closed after the dialog is built.
	/// </summary>
	private void ConfirmChangeResearch(ObjectSpec spec) {
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ConfirmationDialog);
		ConfirmationDialog dialog;
		SingletonPrefab<Backbone>.instance.gameUI
			.Add(out dialog)
			.Title(SS.Get("switchResearchTitle"))
			.Text(SS.Get("switchResearch", spec.unlockable.type.ToString().ToLowerInvariant()))
			.FlatTextButton(SS.Get("cancel"), null, false)
			.FlatTextButton(SS.Get("confirm"), () => {
				SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[spec.unlockable.type].CloseFinal();
				ModelThread.Do(() => {
					ChangeResearch(spec);
				});
			}, true)
		.Finish();
		CloseStyle();
		CloseStyle();
		CloseStyle();
		UITransitions.FadeIn(dialog.gameObject);
	}

	/// <summary>
	/// Touches model state, so callers run it inside ModelThread.Do.
	/// </summary>
	private void ChangeResearch(ObjectSpec spec) {
		ModelThread.model.playerData.unlockableManager.SetCurrentResearch(spec);
		ModelThread.model.dateAndTimeData.ClearForcedPause();
	}

	/// <summary>
	/// Leaves the newly-researched panel: with nothing left it closes and clears research,
	/// otherwise it fills the grid and fades the panel out before the grid fades in.
	/// </summary>
	private void ProceedToPickResearchPage() {
		if (ModelThread.model.playerData.unlockableManager.EverythingUnlocked(pointType)) {
			EverythingUnlockedDismiss();
		}
		else {
			Populate();
			UITransitions.FadeOut(newlyResearchedTab.gameObject, () => {
				UITransitions.FadeIn(gridParent.gameObject);
			});
			titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() + "TitleBarPickNext"));
		}
	}

	/// <summary>
	/// Closes this type's window through the game UI's lookup, then on the model thread clears the
	/// current research and the forced pause.
	/// </summary>
	private void EverythingUnlockedDismiss() {
		SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[pointType].CloseFinal();
		ModelThread.Do(() => {
			ModelThread.model.playerData.unlockableManager.SetResearchingNothing(pointType);
			ModelThread.model.dateAndTimeData.ClearForcedPause();
		});
	}

	/// <summary>
	/// Makes the next Open rerun the finished-research check and the panel choice.
	/// </summary>
	internal void RefreshOnNextOpen() {
		initialised = false;
	}

	protected override void OnDestroy() {
		// The model may already be gone when the window is destroyed.
		if (ModelThread.model != null) {
			ModelThread.model.OnAssignToGameUI -= GenerateRankButtons;
		}
	}
	
}
