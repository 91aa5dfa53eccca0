/*
 * A model button with two triangle badges: a bottom-right item count and a top-right order count
 * shown as a localized "plusX" string. Setting either value to zero hides its badge instead of
 * showing 0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ItemCountButton : FlatModelButton
{
	BackgroundImage countBack;
	TextWrapper countText;
	BackgroundImage orderBack;
	TextWrapper orderText;

	public override void CreateUI()
	{
		base.CreateUI();
		// The order badge is rotated 90 degrees about its centre and offset by half its 42-unit
		// size (-21, -21) to sit in the corner. Its text is rotated back by -90 so it reads
		// upright.
		OpenStyle(StyleSheet.ItemCountButton)
			.Add(out countBack)
			.Image("triangle")
			.Width(42f)
			.Height(42f, false)
			.Anchor(UIAnchor.BottomRight, false)
			.Pivot(UIAnchor.BottomRight)
			.Add(out countText)
			.Alignment(TextAlignmentOptions.Midline)
			.Anchor(new Vector2(0.4f, 0f), new Vector2(0.97f, 0.6f))
			.Finish()
			.Finish()
			.OpenStyle(StyleSheet.ItemOrder)
			.Add(out orderBack)
			.Image("triangle")
			.Width(42f)
			.Height(42f, false)
			.Anchor(UIAnchor.TopRight, false)
			.Pivot(UIAnchor.Center)
			.X(-21f)
			.Y(-21f)
			.Rotate(90f)
			.Add(out orderText)
			.Alignment(TextAlignmentOptions.Midline)
			.Anchor(new Vector2(0.4f, 0f), new Vector2(0.97f, 0.6f))
			.Pivot(UIAnchor.Center)
			.Rotate(-90f)
			.Finish()
			.Finish()
			.CloseStyle()
			.CloseStyle();
	}

	public override void Style()
	{
		base.Style();
	}

	public void SetCount(int count)
	{
		// Only exactly zero hides the badge; any other value, negatives included, is shown as
		// text.
		if (count == 0) 
		{
			HideCount();
			return;
		}

		countBack.gameObject.SetActive(true);
		countText.Text(count.ToString());
	}

	public void SetOrders(int count)
	{
		if (count == 0)
		{
			HideOrders();
			return;
		}

		orderBack.gameObject.SetActive(true);
		// The count is formatted through the localized "plusX" string rather than shown raw.
		orderText.Text(SS.Get("plusX", count.ToString()));
	}

	internal void HideCount()
	{
		countBack.gameObject.SetActive(false);
	}

	internal void HideOrders()
	{
		orderBack.gameObject.SetActive(false);
	}
}
