/*
 * Lists what the next rank brings in a scrollable grid of pooled model-and-text tiles. The data is
 * read on the model thread and handed to one render-thread action. That action returns all tiles
 * to the pool, rebuilds the header-plus-grid layout and refills the grid. At the final rank the
 * action only returns the tiles to the pool.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NextRank : BackgroundImage {

	private ObjectPoolContainer modelTextPool;

	ScrollViewWrapper scrollView;
	OnceLayout onceLayout;
	OnceGridLayout availableGrid;
	TextWrapper availableAtNextRank;

	public override void CreateUI() {
		base.CreateUI();
		// The pool builds new tiles with CreateModelText, so every tile it hands out is a child of
		// availableGrid.
		Add( out modelTextPool ).SetCreateMethod( CreateModelText ).Finish();
		OpenStyle( StyleSheet.WindowTopLine )
		.Add().FixedHeight( 2f ).Anchor( UIAnchor.BottomFull ).Finish()
		.CloseStyle()

		.OpenStyle( StyleSheet.RankUpScrollBar )
		.Add( out scrollView ).AddScrollBar( 14f ).SetMovementType( ScrollRect.MovementType.Clamped )
		.Anchor( 0.04f, 1f, 0f, 1f )
		.Add( out onceLayout ).Anchor( UIAnchor.TopFull )
			.OpenStyle( StyleSheet.AvailableAtNextRank )
			.Add( out availableAtNextRank ).Alignment( TextAlignmentOptions.Top ).Text( SS.Get("availableAtNextRank") ).Margin( 0, 0, 5, 0 ).Height( 50 ).Anchor( UIAnchor.BottomFull ).Offset( -30, 0, 0, 0 ).Pivot( UIAnchor.BottomCentre )
			.Finish()
			.CloseStyle()
			.Add( out availableGrid ).CellSize( 90, 88 ).Columns( 9 )
			.Finish()
		.Finish()
		.Finish()
		.CloseStyle();
		// The scroll view moves onceLayout's rect, which is the container that
		// PopulateNewlyAvailable clears and refills.
		scrollView.SetScrollableArea( onceLayout.rectTransform );

		availableGrid.contentSizeFitter.enabled = false;
	}

	public override void Style() {
		OpenStyle( StyleSheet.AvailableAtNextRank );
		base.Style();
		CloseStyle();
	}

	ModelTextWrapper CreateModelText() {
		OpenStyle( StyleSheet.GameUI );
		OpenStyle( StyleSheet.NewlyAvailableItems );
		ModelTextWrapper tw;
		availableGrid.Add( out tw ).Finish();
		CloseStyle();
		CloseStyle();
		// Marking tiles maskable lets the scroll view's mask clip tiles that are scrolled out of
		// view.
		tw.SetMaskable();
		return tw;
	}

	internal void UpdateValuesModelThread() {
		if ( ModelThread.model.playerData.resources.rankNumber < ( ModelThread.model.gameParameters.maxRank - 1 ) ) {
			PopulateNewlyAvailable();
		} else {
			RenderThread.Do( ()=> {
				modelTextPool.ReturnAllToPool();
			});
		}
	}

	void PopulateNewlyAvailable() {
		// Both lists are read here, before queuing, and the render action only uses the captured
		// lists, never the model.
		List<ObjectSpec> unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank( ModelThread.model.playerData.resources.rankNumber + 1, true, false );
		List<ObjectSpec> availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank( ModelThread.model.playerData.resources.rankNumber + 1, false, false );

		RenderThread.Do( ()=> {
			modelTextPool.ReturnAllToPool();
			onceLayout.ResetLayout();
			onceLayout.AddUIObject( availableAtNextRank, 50, false );
			availableGrid.ResetLayout();

			// Unlocked specs are added first, so they fill the grid ahead of the merely available
			// ones.
			foreach ( ObjectSpec spec in unlockedSpecs ) {
				AddToGrid( spec, availableGrid );
			}
			foreach ( ObjectSpec spec in availableSpecs ) {
				AddToGrid( spec, availableGrid );
			}
			onceLayout.AddUIObject( availableGrid, 0 );
			// Scroll speed scales with content height: a 600-unit layout gives 600 × 0.033 = 19.8,
			// which rounds to 20.
			scrollView.SetScrollSpeed( Mathf.RoundToInt( onceLayout.rectTransform.rect.size.y * 0.033f ) );
		});
	}

	void AddToGrid( ObjectSpec spec, OnceGridLayout grid ) {
		ModelTextWrapper tw = modelTextPool.GetInstance<ModelTextWrapper>();
		tw.Model( spec );
		tw.Text( SS.Get(spec.GetModifiedId()) );
		grid.AddUIObject( tw );
	}

}
