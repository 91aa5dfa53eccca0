/*
 * Shows the player's rank number, prestige rating and guest count in three text fields.
 * UpdateValuesModelThread reads every value from the model into locals first. It then queues one
 * RenderThread.Do action that writes those locals into the widgets, so the widgets are only
 * touched inside that action. The rating tooltip is a callback, so its numbers are read again each
 * time it is shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrentRank : UIObject {

	TextWrapperPanel rank;
	HoverTextWrapper rating;
	TextWrapper guestCount;

	public override void CreateUI() {
		OpenStyle( StyleSheet.RankText )
		.Add( out rank ).Alignment( TextAlignmentOptions.Midline ).BackgroundImage( "rank_cube" ).PreserveAspectRatio()
		.Anchor( 0.2f, 0.5f, 0.1f, 0.9f )
		.Finish()
		.CloseStyle()

		.OpenStyle( StyleSheet.RatingText )
		.Add( out rating ).Alignment( TextAlignmentOptions.Midline )
		.Anchor( 0.5f, 0.9f, 0.48f, 0.65f )
		.Finish()
		.CloseStyle()

		.OpenStyle( StyleSheet.GuestCountText )
		.Add( out guestCount ).Alignment( TextAlignmentOptions.Midline )
		.Anchor( 0.5f, 0.9f, 0.32f, 0.45f )
		.Finish()
		.CloseStyle();
	}

	public override void Style() {

	}

	public void UpdateValuesModelThread() {
		int	currentRating	= ModelThread.model.playerData.resources.GetCurrentPrestigeRating();
		Rank currentRankObj = ModelThread.model.playerData.resources.GetCurrentRank();
		int currentRank = currentRankObj.rankNumber;
		int nextRankAtRating = currentRankObj.nextRankAt;
		int nGuests = ModelThread.model.objectCounts[ "guest" ];
		// Below the second-to-last rank the rating shows progress toward the next threshold. For
		// example, with maxRank 10, rank numbers 0 to 8 show "rating/nextRankAt" and rank 9 shows
		// the rating alone.
		if ( ModelThread.model.playerData.resources.rankNumber < ( ModelThread.model.gameParameters.maxRank - 1 ) ) {
			RenderThread.Do( ()=> {
				rank.Text( "{0}".Insert( currentRank ) );
				rating.Text( "{0}/{1}{2}".Insert( currentRating.AddThousandSeparators(), nextRankAtRating.AddThousandSeparators(), Utility.TextSprite( "prestige", 0.9f ) ) );
				rating.SetTooltip( GetTooltip );
				guestCount.Text( SS.Get("guestCount", nGuests ) );
			});
		} else {
			RenderThread.Do( ()=> {
				rank.Text( "{0}".Insert( currentRank ) );
				rating.Text( "{0}{1}".Insert( currentRating.AddThousandSeparators(), Utility.TextSprite( "prestige", 0.9f ) ) );
				rating.SetTooltip( GetTooltip );
				guestCount.Text( SS.Get("guestCount", nGuests ) );
			});
		}
	}

	string GetTooltip() {
		int totalRating = ModelThread.model.playerData.resources.points[ PointType.Prestige ];
		int basePrestige = ModelThread.model.playerData.resources.basePrestige;
		// The third value passed to the text is the sum of the first two; for example, 400 and 100
		// give 500.
		return "{0}\n\n{1}".Insert( SS.Get("prestigeTooltip"), SS.Get("basePrestigeIndicator", totalRating, basePrestige, totalRating + basePrestige ) );
	}

}
