/*
 * Builds a clickable status bar that shows the player's prestige income, a rank badge and a
 * progress bar toward the next rank, and opens the prestige window when clicked. CreateUI lays out
 * the widgets inside nested style scopes and hides the bar while the player has no prestige
 * points. SetIncome later fills in the numbers and shows the bar.
 */
using UnityEngine;
using TMPro;

public class PrestigeBar : BasicButton
{
    public static Color color = Utility.ColorFromHex(0xFFD800FF);
    private TextWrapper income;
    private TextWrapperPanel rankIcon;
    private ProgressBar progress;

    /// <summary>
    /// Anchors are fractions of the bar's own rectangle. The progress strip spans a thin bottom
    /// band, the rank icon sits at the left, and the income text fills the right.
    /// </summary>
    private const float StartModelX = 0.08f;
    private const float EndModelX = 0.4f;
    private const float EndTextX = 0.92f;
    private const float StartBarY = 0.16f;
	private const float EndBarY = 0.22f;
	private const float EndModelY = 0.84f;

    private string visibleString;

    public override void CreateUI()
    {
        this.OpenStyle(StyleSheet.ResearchBar);
        base.CreateUI();

        // Bars
        this.Add(out progress)
            .Anchor(new Vector2(StartModelX, StartBarY), new Vector2(EndTextX, EndBarY))
            .Finish();

        // Rank content
        this.OpenStyle(StyleSheet.RankText);
        // Styles are stacked, so the two CloseStyle calls below must pair with these two opens.
        // The income text is then added under the outer style only.
        this.OpenStyle(StyleSheet.RankTextSmall);
        this.Add(out rankIcon)
            .Alignment(TextAlignmentOptions.Midline)
            .BackgroundImage("rank_cube")
            .PreserveAspectRatio()
            .Anchor(StartModelX, EndModelX, 0.3f, 0.8f)
            .Finish();
        this.CloseStyle();
        this.CloseStyle();

        this.Add(out income)
            .Alignment(TextAlignmentOptions.Midline)
            .Anchor(new Vector2(EndModelX, EndBarY), new Vector2(EndTextX, EndModelY))
            .Finish();

        this.CloseStyle();

        OnClick(OpenWindow);

        visibleString = "prestigeIncome";

        // Without a loaded model the method stops here, so visibility and the gold coloring are
        // not applied.
        if(ModelThread.model == null) { return; }

        if (ModelThread.model.playerData.resources.GetPoints(PointType.Prestige) != 0)
            gameObject.SetActive(true);
        else
            gameObject.SetActive(false);

        income.Color(color);

        progress.Color(color);
        progress.ColorBackground(color.SetAlpha(0.1f));
    }

    public override void Style()
    {
        this.OpenStyle(StyleSheet.ResearchBar);
        base.Style();
        this.CloseStyle();
    }

    public PrestigeBar SetIncome(int i, int nextRankAt, int rankNumber)
    {
        gameObject.SetActive(true);
        income.Text(SS.Get(visibleString, i.AddThousandSeparators()));
        if (nextRankAt > 0)
        {
            // Gives the fraction of the next rank reached, e.g. 2,500 against 10,000 fills a
            // quarter of the bar. A nextRankAt of zero or below hides the bar instead, which also
            // avoids dividing by zero.
            progress.SetProgress((float)i / nextRankAt);
            progress.gameObject.SetActive(true);
        }
        else
        {
            progress.gameObject.SetActive(false);
        }
        // rankNumber is shown one-based, so rank 0 displays as 1.
        rankIcon.Text((rankNumber + 1).ToString());
        return this;
    }

	private void OpenWindow()
	{
        SingletonPrefab<Backbone>.instance.gameUI.prestigeWindow.Open(false);
	}
}
