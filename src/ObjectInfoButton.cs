/*
 * A card for one object spec that shows its model, name, cost, a sticker grid and an optional
 * instance count. Spec stores the settings and, unless asked to populate at once, hides the card.
 * ShowIfOnScreen then calls Populate the first time the card is on screen, so long lists only fill
 * the cards that become visible. UpdateCount reads the placed-instance count on the model thread
 * and updates the label on the render thread. The hover handlers wriggle the model and can show
 * the count.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ObjectInfoButton : BasicButton {

	static readonly Color defaultHighlightColor = Utility.ColorFromHex( 0xFFB300FF );
	static readonly Color normalColor = Utility.ColorFromHex( 0x43A4E812 );
	static readonly Color selectedColor = Utility.ColorFromHex( 0x43A4E822 );

	private ModelWrapper model;
	private HoverTextWrapper title;
	private TextWrapper cost;
	private FlatImageButton info;
	private StickerGrid grid;
	private HoverTextWrapper count;

	public ObjectSpec spec;

	bool showCount;

	/// <summary>
	/// These are fractions of the button's rect used as anchor corners: X runs from 0 at the left
	/// edge to 1 at the right, and Y from 0 at the bottom to 1 at the top.
	/// </summary>
	const float StartI				= 0.02f,
				EndI				= 0.08f,
				StartTitleX			= 0.1f,
				MidTextX			= 0.74f,
				EndTextAndGridX		= 0.98f,
				StartTextY			= 0.82f,
				EndTextY			= 0.96f,

				StartModelX			= 0.01f,
				EndModelX			= 0.3f,

				StartGridX			= 0.28f,
				StartGridY			= 0.04f,
				EndGridY			= 0.81f,

				StartModelY			= 0.15f,
				EndModelY			= 0.7f,

				StartProgressX		= 0.00f,
				EndProgressX		= 1.00f,
				StartProgressY		= 0.00f,
				EndProgressY		= 0.02f;

	public override void CreateUI() {
		base.CreateUI();

		Add( out model ).Anchor( new Vector2( StartModelX, StartModelY ), new Vector2( EndModelX, EndModelY ) ).Finish();

		OpenStyle( StyleSheet.InfoButton )
		.Add( out info ).Image( "info", 0.6f ).OnHoverOver( ShowDesc ).OnHoverOut( HideDesc )
		.Anchor( new Vector2( StartI, StartTextY ), new Vector2( EndI, EndTextY ) )
		.Finish()
		.CloseStyle();

		Add( out title ).TruncateWithHover().Alignment( TextAlignmentOptions.MidlineLeft ).Anchor( new Vector2( StartTitleX, StartTextY ), new Vector2( MidTextX, EndTextY ) ).Finish();
		Add( out cost ).Alignment( TextAlignmentOptions.MidlineRight ).Anchor( new Vector2( EndModelY, StartTextY ), new Vector2( EndTextAndGridX, EndTextY ) ).Finish();
		Add( out grid ).SetCellCapAndSpacingFactor( 50, 0 ).Anchor( new Vector2( StartGridX, StartGridY ), new Vector2( EndTextAndGridX, EndGridY ) ).Finish();

		OpenStyle( StyleSheet.AnimalCount );
		Add( out count ).Alignment( TextAlignmentOptions.Midline ).Anchor( 0.07f, 0.23f, StartGridY, 0.16f ).Finish();
		CloseStyle();

		SetBorderOnlyOnHover();

		OnHoverOver( DoOnHover ).OnHoverOut( DoOnHoverOut );
	}

	public override void Style() {
		base.Style();

	}

	public void ShowIfOnScreen() {
		if ( IsOnScreen() ) {
			// The populated flag limits Populate to one run per Spec call; Spec clears the flag
			// when it defers population.
			if ( !populated ) {
				Populate();
			}
			gameObject.SetActive( true );
		} else {
			gameObject.SetActive( false );
		}
	}

	bool IsOnScreen() {
		return SingletonPrefab<Backbone>.instance.uiCamera.IsOnScreenVerticalOnly( transform.position, -0.06f, 0.03f );
	}

	bool currentlyBeingResearched	;
	bool mInteractable				;
	bool buildMenu					;
	public ObjectInfoButton Spec( ObjectSpec spec, bool currentlyBeingResearched = false, bool interactable = true, bool buildMenu = true, bool populateInstantly = false ) {
		this.currentlyBeingResearched	= currentlyBeingResearched;
		mInteractable					= interactable;
		this.buildMenu					= buildMenu;
		this.spec						= spec;
		if ( populateInstantly ) {
			Populate();
		} else {
			gameObject.SetActive( false );
			populated = false;
		}
		return this;
	}

	bool populated;
	void Populate() {
		populated = true;
		model.Model( spec );
		title.Text( SS.Get( spec.GetModifiedId() ) );
		Interactable( mInteractable );
		if ( currentlyBeingResearched ) {
			SetDisabled( selectedColor );
		} else {
			SetDisabled( normalColor );
		}
		grid.Spec( spec );
		SetHighlightColor( defaultHighlightColor );
		count.gameObject.SetActive( false );
		// showCount starts out equal to buildMenu, and the queued UpdateCount later replaces it
		// based on the actual count.
		showCount = buildMenu;

		if ( buildMenu ) {
			// Cost text cases: flagged specs show nothing. Unpainted specs show their cost, or
			// "freeCost" when the cost is 0 or less. Paints show "defaultPaint" only for the
			// model's default theme and nothing otherwise.
			if ( spec.Get<bool>( EventsSpec.DontShowCostObjectInfoButton ) ) {
				cost.Text( string.Empty );
			} else {
				if ( spec.paint == null ) {
					int c = ModelThread.model.costData.GetCost( spec, null );
					if ( c > 0 ) {
						cost.Text( Utility.GetMoneyString( c ) );
					} else {
						cost.Text( SS.Get( "freeCost" ) );
					}
				} else {
					if ( ModelThread.model.defaultTheme == spec.paint.theme ) {
						cost.Text( SS.Get( "defaultPaint" ) );
					} else {
						cost.Text( string.Empty );
					}
				}
			}

			// The tooltip callback reads the count when the tooltip is shown, not when the card
			// was populated.
			count.SetTooltip( ()=> SS.Get( "animalCountTooltip", ModelThread.model.objectsInGameWorldCounts[ spec.GetCountsAsSpec().GetModifiedId() ] ) );
			UpdateCount();
		} else {
			// Outside the build menu the card shows the unlock cost, followed by the sprite for
			// its point type.
			cost.Text( spec.unlockable.GetCost( ModelThread.model ).AddThousandSeparators() + Utility.PointSprite( spec.unlockable.type ) );
		}
	}

	public ObjectInfoButton SetMaskable() {
		model.SetMaskable( true );
		grid.SetMaskable();

		return this;
	}

	private void DoOnHover() {
		model.WriggleIfAppropriate();
		// With the setting at 0 the count appears only on hover; at 1, UpdateCount already shows
		// it permanently.
		if ( showCount && GlobalSave.instance.alwaysShowCountSetting == 0 ) {
			count.gameObject.SetActive( true );
		}
	}

	private void DoOnHoverOut() {
		model.StopWrigglingIfAppropriate();
		if ( showCount && GlobalSave.instance.alwaysShowCountSetting == 0 ) {
			count.gameObject.SetActive( false );
		}
	}

	private void ShowDesc() {
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow( spec.GetIDesc(), this );
	}

	private void HideDesc() {
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip( this );
	}

	internal void ShowPrice( bool v ) {
		cost.gameObject.SetActive( v );
	}

	internal void UpdateCount() {
		ModelThread.Do(()=> {
			// These null checks run when the queued action executes, not when UpdateCount is
			// called.
			if ( spec != null && ModelThread.model != null )  {
				int instancesCount = ModelThread.model.objectsInGameWorldCounts[ spec.GetCountsAsSpec().GetModifiedId() ];
				RenderThread.Do(()=> {
					// A count of 0 hides the label and clears showCount, so hovering does not
					// reveal it either.
					if ( instancesCount == 0 ) {
						showCount = false;
						count.gameObject.SetActive( false );
					} else {
						showCount = true;
						count.Text( SS.Get( "animalCount", instancesCount ) );
						count.gameObject.SetActive( GlobalSave.instance.alwaysShowCountSetting == 1 );
					}
				});
			}
		});
	}

}
