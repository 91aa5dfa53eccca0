using UnityEngine;

/// <summary>
/// Short-lived texts that rise and fade: at the mouse on the game screen (money and points gained
/// or spent), or at a place in the world (money at an object, items picked up). Gains show in the
/// style's highlighted colour and losses in its pressed colour. The texts come from a pool.
/// </summary>
public class FloatTextManager : UIObject {
	const float Duration = 1.2f;
	const float ScreenRise = 60f;
	const float ScreenFontSize = 60f;
	const float WorldRise = 1f;

	public ObjectPoolContainer textPool;
	Color positiveColor;
	Color negativeColor;

	public override void CreateUI() {
		Anchor(UIAnchor.Stretch);
		Add(out textPool).SetCreateMethod(CreateFloatText).Finish();
	}

	public override void Style() {
		OpenStyle(StyleSheet.FloatText);
		positiveColor = style.fontColorBlock.highlightedColor;
		negativeColor = style.fontColorBlock.pressedColor;
		CloseStyle();
	}

	public FloatText CreateFloatText() {
		FloatText text;
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.FloatText);
		Add(out text).Alignment(TMPro.TextAlignmentOptions.Midline).Finish();
		CloseStyle();
		CloseStyle();
		text.RaycastTarget(false);
		return text;
	}

	FloatText GetText(string s, bool positive) {
		FloatText text = textPool.GetInstance<FloatText>();
		text.rectTransform.SetParent(rectTransform, false);
		text.canvasGroup.alpha = 1f;
		text.Text(s).Color(positive ? positiveColor : negativeColor);
		return text;
	}

	/// <summary>
	/// scale sizes the text against a full-size float; delay holds it back, hidden, that long.
	/// </summary>
	public void FloatTextAtMouse(string s, float delay, bool positive, float scale) {
		FloatText text = GetText(s, positive);
		text.text.fontSize = UIKit.ScaleYDimension(ScreenFontSize * scale);
		text.Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomCenter);
		text.rectTransform.anchoredPosition = Input.mousePosition;
		Rise(text, new Vector3(0f, UIKit.ScaleYDimension(ScreenRise), 0f), delay);
	}

	/// <summary>
	/// A world-space float over where, turned to face the camera.
	/// </summary>
	public void FloatText(string s, Vector3 where, float delay, bool positive) {
		FloatText text = GetText(s, positive);
		PlaceInWorld(text, where);
		Rise(text, new Vector3(0f, WorldRise, 0f), delay);
	}

	/// <summary>
	/// Floats the number picked up with the item's name, over where.
	/// </summary>
	public void FloatModel(string s, ObjectSpec spec, Vector3 where) {
		FloatText text = GetText("{0} {1}".Insert(s, SS.Get(spec.GetModifiedId())), true);
		PlaceInWorld(text, where);
		Rise(text, new Vector3(0f, WorldRise, 0f), 0f);
	}

	void PlaceInWorld(FloatText text, Vector3 where) {
		text.transform.position = where;
		text.transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
	}

	void Rise(FloatText text, Vector3 by, float delay) {
		if (delay > 0f) {
			text.canvasGroup.alpha = 0f;
			StartCoroutine(Utility.DoWithDelay(delay, () => Rise(text, by, 0f)));
			return;
		}
		text.canvasGroup.alpha = 1f;
		Go.to(text.transform, Duration, new GoTweenConfig().localPosition(by, true).setEaseType(GoEaseType.QuadOut));
		UITransitions.FadeOut(text.gameObject, Duration / 2f, () => textPool.ReturnToPool(text), Duration / 2f);
	}
}
