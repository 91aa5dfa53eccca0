using UnityEngine;

/// <summary>
/// The one text tooltip that follows the mouse. Each text is shown for an owner, and only that
/// owner's HideTooltip hides it again. SetPreReference claims the tooltip for an owner whose text is
/// still being worked out (on the model thread); SetTooltipLater then shows it only if no other
/// owner took the tooltip and the owner was not hidden meanwhile.
/// </summary>
public class Tooltip : LayoutPanel {
	static readonly Vector2 OffsetVector = new Vector2(-2f, 2f);

	TextWrapper textWrapper;
	object owner;
	bool allowClicks = true;

	public override void CreateUI() {
		OpenStyle(StyleSheet.TooltipStyle);
		base.CreateUI();
		// It sits beside the cursor and must not take the pointer from what is under it.
		background.raycastTarget = false;
		Vertical().Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomRight);
		Add(out textWrapper).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(9, 9, 6, 6).Finish();
		contentSizeFitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
		contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
		CloseStyle();
	}

	public override void Style() {
		OpenStyle(StyleSheet.TooltipStyle);
		base.Style();
		CloseStyle();
	}

	/// <summary>
	/// Left of x 280 it hangs to the right of the cursor, and above y 830 below it, so it stays on
	/// screen.
	/// </summary>
	void Update() {
		rectTransform.anchoredPosition = (Vector2)Input.mousePosition + OffsetVector;
		float x = rectTransform.anchoredPosition.x < 280f ? 0f : 1f;
		float y = rectTransform.anchoredPosition.y > 830f ? 1f : 0f;
		this.Pivot(x, y);
		if (x == 0f) {
			rectTransform.anchoredPosition += new Vector2(30, 0);
		}

		if (!allowClicks && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))) {
			HideTooltipAlways();
		}
	}

	/// <summary>
	/// With allowClicks false, a click hides the tooltip, for texts a click makes stale.
	/// </summary>
	public void SetTooltipNow(string text, object owner, bool fade = false, bool allowClicks = true) {
		this.owner = owner;
		this.allowClicks = allowClicks;
		Show(text, fade);
	}

	public void SetPreReference(object owner) {
		this.owner = owner;
		allowClicks = true;
	}

	public void SetTooltipLater(string text, object owner) {
		if (this.owner == owner) {
			Show(text, false);
		}
	}

	public void HideTooltip(object owner) {
		if (this.owner == owner) {
			HideTooltipAlways();
		}
	}

	public void HideTooltipAlways() {
		owner = null;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// An empty text hides the tooltip.
	/// </summary>
	void Show(string text, bool fade) {
		if (string.IsNullOrEmpty(text)) {
			gameObject.SetActive(false);
			return;
		}
		textWrapper.Text(text);
		if (!gameObject.activeSelf) {
			if (fade) {
				UITransitions.FadeIn(gameObject, 0.1f, null, 0, false);
			} else {
				gameObject.SetActive(true);
			}
		}
		Update();
	}
}
