using System;

/// <summary>
/// A screen-wide cover for cutting between views: DoTransition fades it in over half the time,
/// runs the midpoint action while the screen is covered, and (with fadeBack) fades it out again
/// over the other half. Hidden until then.
/// </summary>
public class TransitionScreen : UIObject
{
	public override void CreateUI()
	{
		Anchor(UIAnchor.Stretch);
		OpenStyle(StyleSheet.TransitionScreen).
			Add<BackgroundImage>().Anchor(UIAnchor.Stretch).Finish().
		CloseStyle();
		gameObject.SetActive(false);
	}

	public void DoTransition(float seconds, Action midpoint, bool fadeBack)
	{
		transform.SetAsLastSibling();
		UITransitions.FadeIn(gameObject, seconds / 2f, () => {
			midpoint();
			if (fadeBack) {
				UITransitions.FadeOut(gameObject, seconds / 2f);
			}
		});
	}
}
