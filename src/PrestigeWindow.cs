/*
 * Shows the prestige window, either with overview and recent-thought tabs or with a rank-up panel
 * when opened as a forced pause. Open slides and fades the window in and builds its content once;
 * initialised stays set until CloseFinal clears it. UpdateValues refreshes only the visible tab.
 * Model reads are queued with ModelThread.Do, and the child panels post their own UI changes.
 */
using System.Linq;
using UnityEngine;

public class PrestigeWindow : Layout {

	bool initialised;
	bool forcedPause;

	Spacer	normalStuff;
	Tabs tabs;
	RecentThoughts recentThoughts;
	Spacer overview;
	CurrentRank currentRank;
	NextRank nextRank;
	RankUp rankUp;
	TitleBar titleBar;

	public override void CreateUI() {
		base.CreateUI();
		Anchor( UIAnchor.Centre ).Pivot( UIAnchor.Centre ).ScaleBy( UIKit.ScaleType.ScreenHeight ); Vertical().Width( 880 );
		OpenStyle( StyleSheet.WindowTopLine )
		.Add().FixedHeight( 2f ).Anchor( UIAnchor.BottomFull ).Finish()
		.CloseStyle()
		.OpenStyle( StyleSheet.TitleBar )
		.Add( out titleBar ).Text( SS.Get("prestigeTitleBar") ).OnDismiss( DismissPressed ).Height( 73 ).Finish()
		.CloseStyle()

			.OpenStyle( StyleSheet.ResearchWindowBackground )
			.Add().Height( 700 )
				.Add( out normalStuff ).Anchor( UIAnchor.Stretch )
					.Add( out recentThoughts ).Anchor( 0, 1, 0, 0.94f ).Finish()
					.Add( out overview ).Anchor( 0, 1, 0, 0.94f )
						.Add( out currentRank ).Anchor( 0, 1, 0.56f, 1 ).Finish()
						.Add( out nextRank ).Anchor( 0, 1, 0, 0.56f ).Finish()
					.Finish()

					.Add( out tabs ).Horizontal().Spacing( 1 ).Pivot( 0.5f, 1f ).Anchor( UIAnchor.TopFull ).Height( 43 ).Finish()
				.Finish()
				.Add( out rankUp ).Anchor( 0, 1, 0, 1 ).Finish()
			.Finish()
			.CloseStyle();
		rankUp.gameObject.SetActive( false );
		recentThoughts.gameObject.SetActive( false );
		overview.gameObject.SetActive( false );

		OpenStyle( StyleSheet.WindowTabs );
		tabs.AddTextTab( SS.Get("overview"), overview ).AddTextTab( SS.Get("recentThoughts"), recentThoughts );
		CloseStyle();
		// Selects the overview tab, which is the first one added.
		tabs.SelectTab( 0 );
	}

	public override void Style() {
		base.Style();
	}

	public void UpdateValues() {
		// Nothing refreshes while the window is hidden or the model is paused.
		if ( gameObject.activeSelf && !ModelThread.IsPaused() ) {
			if ( recentThoughts.gameObject.activeSelf ) {
				ModelThread.Do( ()=> {
					recentThoughts.UpdateValuesModelThread();
				});
			}

			if ( currentRank.gameObject.activeSelf ) {
				ModelThread.Do( ()=> {
					currentRank.UpdateValuesModelThread();
				});
			}
		}
	}

	public void Open( bool forcedPause ) {
		if ( gameObject.activeSelf ) {
			// If the window is already open, a plain open, or any open while it is in forced mode,
			// just slides it back to centre. A forced open over a normal window falls through and
			// rebuilds it as the rank-up view.
			if ( !forcedPause || this.forcedPause ) {
				Go.to( rectTransform, 0.4f, new GoTweenConfig()
					.vector2Prop( "anchoredPosition", new Vector2( 0, 0 ) ).setEaseType( GoEaseType.QuadOut )
					);
				return;
			}
		}
		// Switching from normal to forced clears initialised, so the rank-up panel replaces the
		// normal tabs below.
		if ( forcedPause && !this.forcedPause ) {
			initialised = false;
		}

		rectTransform.anchoredPosition	= Vector2.zero;
		// With the relative flag set, the window animates from 300 scaled units below the zero
		// position set on the line above.
		Go.from( rectTransform, 0.4f, new GoTweenConfig()
			.vector2Prop( "anchoredPosition", new Vector2( 0, -UIKit.ScaleYDimension( 300 ) ), true ).setEaseType( GoEaseType.QuadOut )
			);
		UITransitions.FadeIn( gameObject, 0.4f );
		SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();

		if ( !initialised ) {
			if ( forcedPause ) {
				//Show the ranking up window
				RankUp();
				SingletonPrefab<Backbone>.instance.PlaySound( SoundData.Create( "prestige_window_ready_to_rank_up" ) );
			} else {
				//Show the normal stuff
				normalStuff.gameObject.SetActive( true );
				rankUp.gameObject.SetActive( false );
			}
			Populate();
			initialised = true;
		}

		ModelThread.Do(()=> {
			recentThoughts.UpdateValuesModelThread();
		});

		SingletonPrefab<Backbone>.instance.PlaySound( SoundData.Create( "prestige_window_open" ) );

		this.forcedPause = forcedPause;
	}

	private void Populate() {
		ModelThread.Do( ()=> {
			currentRank.UpdateValuesModelThread();
			nextRank.UpdateValuesModelThread();
		});
	}

	internal void DismissPressed() {
		// Dismissing while the newly available list is shown finishes the rank-up; any other
		// dismiss just closes the window.
		if ( rankUp.gameObject.activeSelf && rankUp.newlyAvailablescrollView.gameObject.activeSelf ) {
			FinishedRankUp();
		} else {
			Close();
		}
	}

	internal void Close() {
		UITransitions.FadeOut( gameObject );
		recentThoughts.OnDismiss();
	}

	internal void CloseFinal() {
		// Clearing initialised makes the next Open rebuild the window's content.
		initialised = false;
		Close();
	}

	internal void RankUp() {
		normalStuff.gameObject.SetActive( false );
		rankUp.gameObject.SetActive( true );
		rankUp.newlyAvailablescrollView.gameObject.SetActive( false );
		ModelThread.Do( ()=> {
			rankUp.UpdateValuesModelThread();
		});
	}

	internal void FinishedRankUp() {
		CloseFinal();
		titleBar.ShowDismiss( true );
		ModelThread.Do( ()=> {
			// Clearing the forced pause is queued to the model thread after the window has started
			// closing.
			ModelThread.model.dateAndTimeData.ClearForcedPause();
		});
	}

	internal void DisableDismiss() {
		titleBar.ShowDismiss( false );
	}

}
